/*
 * Keeps a per-template record of files seen before, persisted as XML. Each entry is keyed by a
 * group and a key and stores a timestamp and a size. The constructor builds a folder chain under
 * the user's documents folder and loads cache.xml if it exists; callers then add, remove and test
 * entries in memory. Nothing is written back until WriteCacheFile is called. Group and key
 * matching ignores case, and construction errors are reported through AGPVars.PROJ.ProjErr, which
 * the constructor clears first, instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DORLERO
{
    internal class AGPCache
    {
        private string CacheFile;
        /// <summary>
        /// Assigned only at the end of a successful constructor, so an empty value after
        /// construction means the folders or the existing file could not be prepared, and ProjErr
        /// holds the message.
        /// </summary>
        internal string CacheFolder = String.Empty;
        private List<AGCache> CacheList = new List<AGCache>();
        private class AGCache
        {
            internal string Group = String.Empty;
            internal string Key = String.Empty;
            internal DateTime TimeStamp = DateTime.MinValue;
            internal long FileSize = 0;
        }
        internal AGPCache(string TemplateName)
        {
            AGPVars.PROJ.ProjErr = String.Empty;
            try
            {
                CacheList.Clear();

                // get user documents folder
                AGPVars.PersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                // create product root folder
                String FolderName = common.ProperFolderName(AGPVars.PersonalFolder) + common.ProperPathName(AGPVars.ProductName);
                // Each level is created only if it is missing, giving
                // Personal\Product\Templates\Template\cache once the names have passed through the
                // common path helpers.
                if (System.IO.Directory.Exists(FolderName) == false) System.IO.Directory.CreateDirectory(FolderName);

                // create \templates folder
                FolderName = FolderName + @"\Templates";
                if (System.IO.Directory.Exists(FolderName) == false) System.IO.Directory.CreateDirectory(FolderName);

                // create \TemplateName folder
                FolderName = FolderName + @"\" + common.ProperPathName(TemplateName);
                if (System.IO.Directory.Exists(FolderName) == false) System.IO.Directory.CreateDirectory(FolderName);

                // create \cache folder
                FolderName = FolderName + @"\cache";
                if (System.IO.Directory.Exists(FolderName) == false) System.IO.Directory.CreateDirectory(FolderName);

                CacheFile = FolderName + @"\cache.xml";
                // A LoadCache failure is rethrown into the catch below, which leaves CacheFolder
                // empty even though CacheFile is already set.
                if (System.IO.File.Exists(CacheFile)) LoadCache();

                CacheFolder = FolderName;
            }
            catch (Exception ex)
            {
                AGPVars.PROJ.ProjErr = ex.Message;
            }
        }
        /// <summary>
        /// Inserts or updates: an entry with the same group and key gets the new date and size in
        /// place, otherwise a new entry is appended. The result is true either way.
        /// </summary>
        internal bool AddCache(string Group, string Key, DateTime Dt, long Filesize)
        {
            // CheckCache applies the same clamping, so a clamped date stored here still compares
            // equal later.
            Dt = ConvertDate(Dt);
            AGCache Cache = CacheList.Find(c => (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()) && (c.Key.ToLowerInvariant() == Key.ToLowerInvariant()));
            if (Cache != null)
            {
                // Item already exists in cache
                Cache.TimeStamp = Dt;
                Cache.FileSize = Filesize;
                return true;
            }

            AGCache CacheItem = new AGCache();
            CacheItem.Group = Group;
            CacheItem.Key = Key;
            CacheItem.TimeStamp = Dt;
            CacheItem.FileSize = Filesize;
            CacheList.Add(CacheItem);
            return true;
        }
        internal bool DeleteCache(string Group, string Key)
        {
            AGCache Cache = CacheList.Find(c => (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()) && (c.Key.ToLowerInvariant() == Key.ToLowerInvariant()));
            if (Cache != null)
            {
                // delete the item 
                CacheList.Remove(Cache);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns false only when the group has no entries; otherwise every entry of that group is
        /// removed.
        /// </summary>
        internal bool DeleteCacheGroup(string Group)
        {
            List<AGCache> List = CacheList.FindAll(c => (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()));
            if (List.Count > 0)
            {
                // delete the items 
                CacheList.RemoveAll(c => (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()));
                return true; 
            }

            return false;
        }
        internal bool DeleteAllCache()
        {
            // delete the entire cache
            CacheList.Clear();
            return true;
        }
        /// <summary>
        /// Returns 0 when the entry exists with the same date and size, 1 when it exists but either
        /// value differs, and 2 when there is no entry. Dates are compared in their default string
        /// form, which has no fractional seconds, so two times within the same second count as
        /// equal.
        /// </summary>
        internal int CheckCache(string Group, string Key, DateTime Dt, long Filesize)
        {
            Dt = ConvertDate(Dt);
            AGCache Cache = CacheList.Find(c => (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()) && (c.Key.ToLowerInvariant() == Key.ToLowerInvariant()));
            if (Cache != null)
            {
                return (Cache.TimeStamp.ToString() == Dt.ToString() && Cache.FileSize == Filesize) ? 0 : 1;
            }

            return 2;
        }
        internal DateTime GetCacheDate(string Group, string Key)
        {
            AGCache Cache = CacheList.Find(c => (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()) && (c.Key.ToLowerInvariant() == Key.ToLowerInvariant()));
            if (Cache != null)
            {
                return Cache.TimeStamp;
            }

            return DateTime.MinValue;
        }
        /// <summary>
        /// True when the group holds exactly as many entries as KeyList and every listed key is
        /// found among them; a missing group with an empty list also matches, since both counts are
        /// zero.
        /// </summary>
        internal bool MatchCacheGroup(string Group, List<string> KeyList)
        {
            List<AGCache> List = CacheList.FindAll(c => (c.Group.ToLowerInvariant() == Group.ToLowerInvariant()));
            if (List.Count != KeyList.Count) return false;

            foreach (string Key in KeyList)
            {
                if (List.Find(c => (c.Key.ToLowerInvariant() == Key.ToLowerInvariant())) == null) return false;
            }
            
            return true;
        }
        internal void WriteCacheFile()
        {
            // Rebuilds the whole file from the in-memory list: a Cache root tagged with the
            // product name and version, holding one CacheEntry per item. A save error propagates
            // to the caller.
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(docNode);

            XmlNode thisNode = doc.CreateElement("Cache");
            XmlAttribute thisAtt = doc.CreateAttribute("Product");
            thisAtt.Value = AGPVars.ProductName;
            thisNode.Attributes.Append(thisAtt);
            thisAtt = doc.CreateAttribute("Version");
            thisAtt.Value = AGPVars.ProductVersion;
            thisNode.Attributes.Append(thisAtt);
            doc.AppendChild(thisNode);

            foreach (AGCache Item in CacheList)
            {
                XmlNode childNode = doc.CreateElement("CacheEntry");
                XmlAttribute childAtt = doc.CreateAttribute("Group");
                childAtt.Value = Item.Group;
                childNode.Attributes.Append(childAtt);
                childAtt = doc.CreateAttribute("Key");
                childAtt.Value = Item.Key;
                childNode.Attributes.Append(childAtt);
                childAtt = doc.CreateAttribute("DateTime");
                childAtt.Value = FormatDateTime(Item.TimeStamp);
                childNode.Attributes.Append(childAtt);
                childAtt = doc.CreateAttribute("Size");
                childAtt.Value = Item.FileSize.ToString();
                childNode.Attributes.Append(childAtt);
                thisNode.AppendChild(childNode);
            }

            try
            {
                doc.Save(CacheFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Keeps dates within 50 years of the current year; anything further out becomes midnight
        /// on January 1 of the current year. With current year Y, a date in year Y-50 is kept and
        /// one in Y-51 is replaced.
        /// </summary>
        private DateTime ConvertDate(DateTime dt)
        {
            int maxYears = 50;

            int y = DateTime.Now.Year;
            return (dt.Year - y > maxYears || y - dt.Year > maxYears) ? new DateTime(y, 1, 1, 0, 0, 0) : dt;
        }
        /// <summary>
        /// Writes a fixed zero-padded year/month/day 24-hour layout, whatever the culture; seconds
        /// are the finest unit stored, and LoadCache reads the text back through
        /// Convert.ToDateTime.
        /// </summary>
        private string FormatDateTime(DateTime dt)
        {
            return common.ZeroPad(dt.Year, 4) + @"/" + common.ZeroPad(dt.Month, 2) + @"/" + common.ZeroPad(dt.Day, 2) + " " + common.ZeroPad(dt.Hour, 2) + ":" + common.ZeroPad(dt.Minute, 2) + ":" + common.ZeroPad(dt.Second, 2);
        }
        private void LoadCache()
        {
            XmlDocument pDoc = new XmlDocument();
            try
            {
                pDoc.Load(CacheFile);
                XmlNodeList childList = pDoc.SelectNodes("/Cache/CacheEntry");

                // The list is cleared only after the file has loaded, so a file that fails to
                // parse leaves the existing entries in place. An entry missing an attribute stops
                // the loop part way, keeping the entries already added.
                CacheList.Clear();

                foreach (XmlNode node in childList)
                {
                    AGCache Cache = new AGCache();
                    Cache.Group = node.Attributes.GetNamedItem("Group").Value;
                    Cache.Key = node.Attributes.GetNamedItem("Key").Value;
                    Cache.TimeStamp = Convert.ToDateTime(node.Attributes.GetNamedItem("DateTime").Value);
                    Cache.FileSize = Convert.ToInt64(node.Attributes.GetNamedItem("Size").Value);
                    CacheList.Add(Cache);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
