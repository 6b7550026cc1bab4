/*
 * Describes one generation control read from an XML node: input files and folder, output file,
 * extension and folder, a condition, flags and an ordered list of sessions. The output file,
 * output folder and input folder keep their raw text, which is exposed unchanged for JSON. Their
 * public getters expand {...} placeholders through ParseValue against the current project,
 * database and table, then strip leading slashes; controls of type setting skip this step.
 * Sessions are matched by SessValue and addressed by 1-based position.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DORLERO
{
    public class AGPControl
    {
        public string CtrlID = String.Empty;
        public string CtrlType = String.Empty;
        /// <summary>
        /// Serialized under the plain name, so JSON carries the unexpanded template text while the
        /// expanding CtrlOFile property is ignored.
        /// </summary>
        [JsonProperty("CtrlOFile")]
        public string CtrlOFileJson { get { return _CtrlOFile; } }
        [JsonIgnore]
        string _CtrlOFile = String.Empty;
        [JsonIgnore]
        public string CtrlOFile
        {
            get
            {
                // The type test is exact and case-sensitive, so only setting returns the stored
                // text unchanged.
                if (CtrlType == "setting")
                {
                    return _CtrlOFile;
                }
                else
                {
                    // parse any outfile variables e.g. {PROJ.ProjName}.vb and remove any leading separators
                    return RemoveLeadingSeparator(ParseValue(_CtrlOFile, AGPVars.PROJ.OutputNameLCase));
                }
            }
            set
            {
                _CtrlOFile = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        public string CtrlOExt = String.Empty;
        [JsonProperty("CtrlOFolder")]
        public string CtrlOFolderJson { get { return _CtrlOFolder; } }
        [JsonIgnore]
        string _CtrlOFolder = String.Empty;
        [JsonIgnore]
        public string CtrlOFolder
        {
            get
            {
                if (CtrlType == "setting")
                {
                    return _CtrlOFolder;
                }
                else
                {
                    // parse any folder variables e.g. {PROJ.Db.DbName} and remove any leading separators
                    return RemoveLeadingSeparator(ParseValue(_CtrlOFolder, AGPVars.PROJ.OutputNameLCase));
                }
            }
            set
            {
                _CtrlOFolder = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        public string CtrlOFolderID = String.Empty;
        public string CtrlIFiles = String.Empty;
        [JsonProperty("CtrlIFolder")]
        public string CtrlIFolderJson { get { return _CtrlIFolder; } }
        [JsonIgnore]
        string _CtrlIFolder = String.Empty;
        [JsonIgnore]
        public string CtrlIFolder
        {
            // Unlike the output paths, the input folder is expanded without the lowercase option,
            // so substituted values keep their case.
            get
            {
                if (CtrlType == "setting")
                {
                    return _CtrlIFolder;
                }
                else
                {
                    // parse any folder variables e.g. {PROJ.Db.DbName} and remove any leading separators
                    return RemoveLeadingSeparator(ParseValue(_CtrlIFolder));
                }
            }
            set
            {
                _CtrlIFolder = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        public string CtrlCond = String.Empty;
        public string CtrlTagExt = String.Empty;
        public string CtrlParm = String.Empty;
        public bool CtrlSpace = true;
        public bool CtrlGen = false;
        public string CtrlExt = String.Empty;
        public string CtrlAction = String.Empty;
        public bool CtrlOverwrite = true;
        public string CtrlRemark = String.Empty;
        internal List<AGPSession> SessionList = new List<AGPSession>();
        
        internal void Load(XmlNode node)
        {
            CtrlID = common.GetNodeAtt(node, "id");
            CtrlType = common.GetNodeAtt(node, "type");
            CtrlIFiles = common.GetNodeAtt(node, "ifiles");
            // ProperFolder normalises the input folder before it is stored, so /src/app is kept as
            // src\app\ with backslashes and a trailing separator.
            CtrlIFolder = ProperFolder(common.GetNodeAtt(node, "ifolder"));
            CtrlOFile = common.GetNodeAtt(node, "ofile");
            CtrlOExt = common.GetNodeAtt(node, "oext");
            CtrlOFolder = common.GetNodeAtt(node, "ofolder");
            CtrlOFolderID = common.GetNodeAtt(node, "ofolderid");
            CtrlCond = common.GetNodeAtt(node, "cond");
            CtrlTagExt = common.GetNodeAtt(node, "tagext");
            CtrlParm = common.GetNodeAtt(node, "parm");
            string val = common.GetNodeAtt(node, "space");
            // Only the text true, in any case, enables spacing; any other text, including an empty
            // one, turns it off even though the field starts as true. Overwrite below works the
            // other way round and is off only for false.
            CtrlSpace = val.ToLowerInvariant() == "true";
            CtrlExt = common.GetNodeAtt(node, "extension");
            CtrlAction = common.GetNodeAtt(node, "action");
            val = common.GetNodeAtt(node, "overwrite");
            CtrlOverwrite = val.ToLowerInvariant() != "false";
            CtrlRemark = common.GetNodeAtt(node, "remark");

            // Sessions are appended to whatever the list already holds, so loading a node twice
            // repeats its sessions.
            LoadSessions(node);
        }
        internal void LoadSessions(XmlNode node)
        {
            XmlNodeList childList = node.SelectNodes("session");
            foreach (XmlNode child in childList)
            {
                AGPSession Session = new AGPSession();
                Session.Load(child);
                SessionList.Add(Session);
            }
        }
        internal int SessionCount { get { return SessionList.Count; } }

        /// <summary>
        /// Inserts before the first session whose SessValue equals loc, or just after it when
        /// loctype is after; with no match the session goes to the end. For A, B, C with loc B and
        /// after, Index becomes 2, so the session lands between B and C.
        /// </summary>
        internal bool AddSession(AGPSession session, string loc, string loctype)
        {
            int Index = SessionCount;
            for (int i = 0; i < SessionCount; i++)
            {
                if (SessionList[i].SessValue == loc)
                {
                    Index = i;
                    if (loctype == "after") Index++;
                    break;
                }
            }
            SessionList.Insert(Index, session);
            return true;
        }

        internal bool ChangeSession(string sValue, AGPSession session)
        {
            for (int i = 0; i < SessionCount; i++)
            {
                AGPSession Session = SessionList[i];
                if (Session.SessValue == sValue)
                {
                    // Input file and condition change only when the incoming values are non-empty,
                    // but extension and action are always copied, so an empty incoming extension
                    // clears the old one. Only the first match is updated.
                    if (!String.IsNullOrEmpty(session.SessIFile)) Session.SessIFile = session.SessIFile;
                    if (!String.IsNullOrEmpty(session.SessCond)) Session.SessCond = session.SessCond;
                    Session.SessExt = session.SessExt;
                    Session.SessAction = session.SessAction;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes only the first session with a matching value; false means none matched.
        /// </summary>
        internal bool DeleteSession(string sValue)
        {
            int Index = -1;
            for (int i = 0; i < SessionCount; i++)
            {
                if (SessionList[i].SessValue == sValue)
                {
                    Index = i;
                    break;
                }
            }
            if (Index >= 0)
            {
                SessionList.RemoveAt(Index);
                return true;
            }
            else
            {
                return false;
            }
        }
        internal bool SessionExist(string sValue)
        {
            return SessionList.Find(s => s.SessValue == sValue) != null;
        }
        internal AGPSession SessionItem(int Index)
        {
            // Positions are 1-based; 0 or any position past the count gives null.
            return ((Index >= 1) && (Index <= SessionCount)) ? SessionList.ElementAt(Index - 1) : null;
        }

        private string ProperFolder(string f)
        {
            if (String.IsNullOrEmpty(f)) return f ?? String.Empty;

            // Only one leading backslash is removed here; for controls that are not of type
            // setting, the getters' RemoveLeadingSeparator removes any further ones.
            string r = f.Replace("/", "\\");
            // remove any leading backslash
            if (r.StartsWith("\\")) r = r.Substring(1);
            // add tailing backslash if missing
            if (!r.EndsWith("\\")) r = r + "\\";
            return r;
        }
        private string RemoveLeadingSeparator(string v)
        {
            if (String.IsNullOrEmpty(v)) return v;

            string result = v;
            // Strips every leading slash or backslash in any mix; a value made only of separators
            // ends up empty.
            while (result.Length > 0 && (result.Substring(0, 1) == "/" || result.Substring(0, 1) == @"\"))
            {
                // remove the separator chars from the foldername
                result = result.Substring(1);
            }
            return result;
        }

        /// <summary>
        /// Expands placeholders in three passes: the literal {PROJ.ProjVar} token, a registry-path
        /// token, then every remaining {...} token resolved by reflection. With lcase set, only
        /// substituted values are lowercased, so {PROJ.ProjName}.VB with ProjName Shop gives
        /// shop.VB.
        /// </summary>
        private string ParseValue(string v, bool lcase = false)
        {
            string result = v;
            string ProjVar = AGPVars.PROJ.ProjVar;
            if (lcase) ProjVar = String.IsNullOrEmpty(ProjVar) ? String.Empty : ProjVar.ToLowerInvariant();
            result = System.Text.RegularExpressions.Regex.Replace(result, "{PROJ\\.ProjVar}", ProjVar);
            // The presence check is case-sensitive, although the replacement ignores case. The
            // machine-wide registry value is tried first, then the 32-bit view under WOW6432Node.
            if (result.Contains("{AndroidSdkToolsPath}"))
            {
                // get the system path
                string val = common.LoadRegValue("HKLM", @"Software\Android SDK Tools", "Path");
                // 64-bit pc
                if (String.IsNullOrEmpty(val)) val = common.LoadRegValue("HKLM", @"Software\WOW6432Node\Android SDK Tools", "Path");
                result = System.Text.RegularExpressions.Regex.Replace(result, "{AndroidSdkToolsPath}", val, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            System.Text.RegularExpressions.MatchCollection mC = System.Text.RegularExpressions.Regex.Matches(result, "{([^}]*)}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in mC)
            {
                string MatchVal = m.Groups[1].Value.Trim();

                string rVal = string.Empty;
                if (MatchVal.Contains("."))
                {

                    // Only the first two dot segments count. Proj, db or table, in any case, picks
                    // the project, its database or its current table. The second segment is a
                    // property name matched in exact case; an unknown prefix, a null object or a
                    // missing property leaves the value empty.
                    string DotType = MatchVal.Split('.')[0];
                    string DotObj = MatchVal.Split('.')[1];

                    object sObj = null;
                    if (DotType.ToLowerInvariant() == "proj")
                    {
                        sObj = AGPVars.PROJ;
                    }
                    else if (DotType.ToLowerInvariant() == "db")
                    {
                        sObj = AGPVars.PROJ?.DB;
                    }
                    else if (DotType.ToLowerInvariant() == "table")
                    {
                        sObj = AGPVars.PROJ?.DB?.CurrentTableItem;
                    }
                    if (sObj != null)
                    {
                        System.Reflection.PropertyInfo pInfo = sObj.GetType().GetProperty(DotObj);
                        // A property that exists but holds null gives an empty value.
                        if (pInfo != null) rVal = (pInfo.GetValue(sObj, null) ?? string.Empty).ToString();
                    }

                }
                else
                {
                    // A name without a dot is tried as a project property, then as a user-defined
                    // project property, and becomes empty if neither exists.
                    System.Reflection.PropertyInfo pInfo = AGPVars.PROJ.GetType().GetProperty(MatchVal);
                    if (pInfo != null)
                    {
                        rVal = (pInfo.GetValue(AGPVars.PROJ, null) ?? string.Empty).ToString();
                    }
                    else
                    {
                        // could be a user defined property of the project
                        // e.g. AndroidSdkToolsPath
                        AGPProject.AGProperty prop = AGPVars.PROJ.PropertyItem(MatchVal);
                        rVal = (prop != null && prop.Value != null) ? prop.Value.ToString() : String.Empty;

                    }
                }
                if (lcase) rVal = String.IsNullOrEmpty(rVal) ? String.Empty : rVal.ToLowerInvariant();
                // Every occurrence of the whole token, braces and any inner spaces included, is
                // replaced, so a repeated token is filled on its first match.
                result = result.Replace(m.Groups[0].Value, rVal);
            }

            return result;
        }
    }

}
