/*
 * Builds the per-project language files and the generation lists that drive a generation run,
 * along with a sync log writer and a template unpacker. CreateLangFile loads an XML phrase file
 * and rebuilds its project section from language lookups or from object properties named in
 * registry settings. It then saves the result either as XML or, through SaveLangToJson and its
 * helpers, as one JSON object. Locale script files are found and copied through a folder control
 * with id _locale, and table and field units are either counted in a test run or queued as
 * generateFile script calls. Project.ControlList and each table's ControlList link the steps: test
 * runs and BuildGenerateList fill them, and their ItemGen flags decide what real runs write, copy
 * and count. Several methods report errors through Project.ProjErr or STATUS messages instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ewConvert;
using ewUtils;

using System.Runtime.InteropServices;  // For COM Visible
using System.Data;
using System.Xml;
using System.IO;  // Text streaming
using System.Text.RegularExpressions;

using System.Windows.Forms;

namespace DORLERO
{
    public partial class AGP
    {
        #region Language File Support

        /// <summary>
        /// Returns false when infile is empty or missing, or when building or saving throws;
        /// otherwise it returns the item's generate flag, so a skipped item also yields false. A
        /// test run never reads the input: it only registers the item as generated in
        /// Project.ControlList and returns true.
        /// </summary>
        private bool CreateLangFile(string ItemId, string ItemMsg, string ItemRemark, 
            string infile, string outfolder, string outfile, 
            bool testrun, bool IsMultiLanguage, bool UseJson)
        {
            if (string.IsNullOrEmpty(infile) || !System.IO.File.Exists(infile))
                return false;
            // OutDSN is given the testrun flag, but its result is only used on the branch that
            // actually writes the file.
            string outdsn = OutDSN(outfolder, outfile, testrun);
            if (testrun)
            {
                // The item is added with its generate flag on and the given remark, so a later
                // real run generates it unless that flag is switched off in between.
                Project.ControlList.Add(ItemId, outfile, true, ItemRemark);
                return true;
            }
            else
            {
                // An item missing from the control list defaults to being generated. A listed item
                // follows its ItemGen flag, and when that flag is off nothing is written and the
                // method returns false.
                bool gen = true;
                if (Project.ControlList.ItemExist(ItemId))
                    gen = Project.ControlList.Item(ItemId).ItemGen;
                if (gen)  // Only generate if flag <> N
                {
                    AGPVars.STATUS.SendMessage(ItemMsg + "\r\n", false);

                    try
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.Load(infile);
                        XmlElement root = xmldoc.DocumentElement;

                        // fileid keys every Project.Language lookup below; it comes from the input
                        // file name with its folder removed.
                        string fileid = Project.Language.GetFileId(common.GetFileName(infile));
                        // The stamp is year/month/day with no zero padding, so single-digit months
                        // and days stay one digit long.
                        root.SetAttribute("date", DateTime.Now.Year.ToString() +"/"+ DateTime.Now.Month.ToString() +"/"+ DateTime.Now.Day.ToString());

                        // Convert id attribute of all <global> elements to lower case
                        XmlNodeList xmlglobalnodes = xmldoc.SelectNodes("//global/phrase");
                        // For JSON the id keeps its case because the JSON keys are written from
                        // it; for XML it is stored in lower case.
                        foreach (XmlNode node in xmlglobalnodes)
                        {
                            string v = common.GetNodeAtt(node, "id");
                            if (UseJson)
                                ((XmlElement)node).SetAttribute("id", v);
                            else
                                ((XmlElement)node).SetAttribute("id", v.ToLowerInvariant());
                            // Check if imageurl need to be converted
                            string v2 = common.GetNodeAtt(node, "imageurl");
                            // Placeholders in braces inside imageurl are replaced through
                            // ConvertImageUrl; phrases with no imageurl are left alone.
                            if (!string.IsNullOrEmpty(v2))
                            {
                                v2 = ConvertImageUrl(v2);
                                ((XmlElement)node).SetAttribute("imageurl", v2);
                            }
                        }

                        // Remove existing project node
                        XmlNodeList xmllangnodes = xmldoc.SelectNodes("//project");
                        // Every project element already in the input is dropped, wherever it sits,
                        // so the one built below is the only project section and no phrases are
                        // duplicated.
                        foreach (XmlNode xmllangnode in xmllangnodes)
                        {
                            xmllangnode.ParentNode.RemoveChild(xmllangnode);
                        }

                        // Create project node
                        XmlNode projnode = xmldoc.CreateElement("project");
                        // The project element is always added under the root, even when every
                        // registry list below is empty, so the output always has a project
                        // section, possibly an empty one.
                        root.AppendChild(projnode);

                        // Get project attributes from registry
                        string ProjAtt = common.LoadRegValue("HKCU", 
                            common.reg_Section_Settings_General, 
                            "LanguageProjectAttributes");
                        // LanguageProjectAttributes is a comma-separated list of property names
                        // and each name is trimmed, so "A, B" gives the names A and B. An empty or
                        // missing setting adds no project phrases.
                        if (!string.IsNullOrEmpty(ProjAtt))
                        {
                            string[] attnames = ProjAtt.Split(',');
                            foreach (string attname in attnames)
                            {
                                string v = attname.Trim();
                                string projval = string.Empty;
                                // In multi-language mode the language data wins, and the property
                                // value on the project object is only a fallback for names that
                                // have no phrase there.
                                if (IsMultiLanguage)
                                    projval = Project.Language.GetProjectPhrase(fileid, v);
                                if (string.IsNullOrEmpty(projval))
                                {
                                    // The property lookup by name is case sensitive, and a name
                                    // with no matching property is skipped. A property whose value
                                    // is null gives no phrase.
                                    System.Reflection.PropertyInfo pi = AGPVars.PROJ.GetType().GetProperty(v);
                                    if (pi != null)
                                        projval = (pi.GetValue(AGPVars.PROJ, null) ?? string.Empty).ToString();
                                }
                                // Empty values add no phrase element, so absent attributes just do
                                // not appear. Reflected values pass through ToString, so a bool
                                // property gives True or False.
                                if (!string.IsNullOrEmpty(projval))
                                {
                                    XmlNode projattnode = xmldoc.CreateElement("phrase");
                                    projnode.AppendChild(projattnode);
                                    if (UseJson)
                                        ((XmlElement)projattnode).SetAttribute("id", v);
                                    else
                                        ((XmlElement)projattnode).SetAttribute("id", v.ToLowerInvariant());
                                    ((XmlElement)projattnode).SetAttribute("value", projval);
                                }
                            }
                        }
                        
                        // Get menu attributes from registry
                        ProjAtt = common.LoadRegValue("HKCU", 
                            common.reg_Section_Settings_General, 
                            "LanguageMenuAttributes");
                        // Menus are written only when LanguageMenuAttributes is set.
                        if (!string.IsNullOrEmpty(ProjAtt))
                        {
                            string[] attnames = ProjAtt.Split(',');
                            // Menus are addressed by a 1-based index up to MenuCount. Every menu
                            // gets a menu element with its numeric MenuId as id, even one that
                            // ends up with no phrases.
                            for (int i = 1; i <= Project.MenuCount; i++)
                            {
                                AGPMenu mnu = Project.MenuItem(i);
                                XmlNode mnunode = xmldoc.CreateElement("menu");
                                ((XmlElement)mnunode).SetAttribute("id", mnu.MenuId.ToString());
                                projnode.AppendChild(mnunode);
                                foreach (string attname in attnames)
                                {
                                    string v = attname.Trim();
                                    string projval = string.Empty;
                                    if (IsMultiLanguage)
                                        projval = Project.Language.GetMenuPhrase(fileid, mnu.MenuId.ToString(), v);
                                    if (string.IsNullOrEmpty(projval))
                                    {
                                        System.Reflection.PropertyInfo pi = mnu.GetType().GetProperty(v);
                                        if (pi != null)
                                            projval = (pi.GetValue(mnu, null) ?? string.Empty).ToString();
                                    }
                                    if (!string.IsNullOrEmpty(projval))
                                    {
                                        XmlNode mnuattnode = xmldoc.CreateElement("phrase");
                                        mnunode.AppendChild(mnuattnode);
                                        if (UseJson)
                                            ((XmlElement)mnuattnode).SetAttribute("id", v);
                                        else
                                            ((XmlElement)mnuattnode).SetAttribute("id", v.ToLowerInvariant());
                                        ((XmlElement)mnuattnode).SetAttribute("value", projval);
                                    }
                                }
                            }
                        }
                        
                        // Get table attributes from registry
                        ProjAtt = common.LoadRegValue("HKCU", 
                            common.reg_Section_Settings_General, 
                            "LanguageTableAttributes");
                        // The field list is read once and reused for every table. Fields are only
                        // written inside the table loop, so with no table attributes configured no
                        // fields are written either.
                        string FldAtt = common.LoadRegValue("HKCU", 
                            common.reg_Section_Settings_General, 
                            "LanguageFieldAttributes");
                        if (!string.IsNullOrEmpty(ProjAtt))
                        {
                            string[] attnames = ProjAtt.Split(',');
                            foreach (AGPTable tbl in Project.DB._Tables)
                            {
                                // Tables that are not loaded are left out completely, including
                                // their fields.
                                if (!tbl.TblLoaded)
                                    continue;
                                XmlNode tblnode = xmldoc.CreateElement("table");
                                // The element id is TblVar, while the language lookup below is
                                // keyed by TblName.
                                if (UseJson)
                                    ((XmlElement)tblnode).SetAttribute("id", tbl.TblVar);
                                else
                                    ((XmlElement)tblnode).SetAttribute("id", tbl.TblVar.ToLowerInvariant());
                                projnode.AppendChild(tblnode);
                                foreach (string attname in attnames)
                                {
                                    string v = attname.Trim();
                                    string projval = string.Empty;
                                    // A tblpagecaptions entry, in any letter case, is accepted in
                                    // the list but never produces a phrase.
                                    if (v.ToLowerInvariant() == "tblpagecaptions") {
                                        // do nothing
                                    } else
                                    {
                                        if (IsMultiLanguage)
                                            projval = Project.Language.GetTablePhrase(fileid, tbl.TblName, v);
                                        if (string.IsNullOrEmpty(projval))
                                        {
                                            System.Reflection.PropertyInfo pi = tbl.GetType().GetProperty(v);
                                            if (pi != null)
                                                projval = (pi.GetValue(tbl, null) ?? string.Empty).ToString();
                                        }
                                        if (!string.IsNullOrEmpty(projval))
                                        {
                                            XmlNode projattnode = xmldoc.CreateElement("phrase");
                                            tblnode.AppendChild(projattnode);
                                            if (UseJson)
                                                ((XmlElement)projattnode).SetAttribute("id", v);
                                            else
                                                ((XmlElement)projattnode).SetAttribute("id", v.ToLowerInvariant());
                                            ((XmlElement)projattnode).SetAttribute("value", projval);
                                        }
                                    }
                                }
                                
                                if (!string.IsNullOrEmpty(FldAtt))
                                {
                                    string[] fldattnames = FldAtt.Split(',');
                                    // Every field of a loaded table gets a field element
                                    // identified by FldParm, even when none of its attributes
                                    // yields a value.
                                    foreach (AGPField fld in tbl._Fields)
                                    {
                                        XmlNode projfldnode = xmldoc.CreateElement("field");
                                        if (UseJson)
                                            ((XmlElement)projfldnode).SetAttribute("id", fld.FldParm);
                                        else
                                            ((XmlElement)projfldnode).SetAttribute("id", fld.FldParm.ToLowerInvariant());
                                        tblnode.AppendChild(projfldnode);
                                        foreach (string attname in fldattnames)
                                        {
                                            string v = attname.Trim();
                                            string projval = string.Empty;
                                            // FldTagValues is not read as one property. Instead it
                                            // becomes a numbered FldTagValueN and FldTagCaptionN
                                            // pair for each entry.
                                            if (v.ToLowerInvariant() == "fldtagvalues")
                                            {
                                                // If FldTagValues is translated, the value needs to be split
                                                if (!string.IsNullOrEmpty(fld.FldTagValues))
                                                {
                                                    // Entries are separated by | and each holds
                                                    // value,caption. For "Y,Yes|N,No" this gives
                                                    // FldTagValue1 from Y with FldTagCaption1 from Yes,
                                                    // and FldTagValue2 from N with FldTagCaption2 from
                                                    // No. Empty entries are dropped before numbering,
                                                    // but an entry without a comma keeps its number and
                                                    // is skipped, so "Y,Yes|X|N,No" yields only the
                                                    // numbers 1 and 3.
                                                    string[] tags = fld.FldTagValues.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                                                    for (int tagindex = 0; tagindex < tags.Length; tagindex++)
                                                    {
                                                        string[] taglist = tags[tagindex].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                                        if (taglist.Length >= 2)
                                                        {
                                                            string fldtagvalueid = "FldTagValue" + Convert.ToString(tagindex + 1);
                                                            // The stored value is never looked up in the
                                                            // language data; only the caption below can be
                                                            // translated.
                                                            projval = AGPVars.doublequote(taglist[0], 0);
                                                            XmlNode projfldtagvaluenode = xmldoc.CreateElement("phrase");
                                                            projfldnode.AppendChild(projfldtagvaluenode);
                                                            if (UseJson)
                                                                ((XmlElement)projfldtagvaluenode).SetAttribute("id", fldtagvalueid);
                                                            else
                                                                ((XmlElement)projfldtagvaluenode).SetAttribute("id", fldtagvalueid.ToLowerInvariant());
                                                            ((XmlElement)projfldtagvaluenode).SetAttribute("value", projval);
                                                            fldtagvalueid = "FldTagCaption" + Convert.ToString(tagindex + 1);
                                                            projval = string.Empty;
                                                            // The caption lookup uses the generated id, such as
                                                            // FldTagCaption2, as the attribute name, and falls
                                                            // back to the caption part of the entry.
                                                            if (IsMultiLanguage)
                                                                projval = Project.Language.GetFieldPhrase(fileid, tbl.TblName, fld.FldName, fldtagvalueid);
                                                            if (string.IsNullOrEmpty(projval))
                                                                projval = AGPVars.doublequote(taglist[1], 0);
                                                            projfldtagvaluenode = xmldoc.CreateElement("phrase");
                                                            projfldnode.AppendChild(projfldtagvaluenode);
                                                            if (UseJson)
                                                                ((XmlElement)projfldtagvaluenode).SetAttribute("id", fldtagvalueid);
                                                            else
                                                                ((XmlElement)projfldtagvaluenode).SetAttribute("id", fldtagvalueid.ToLowerInvariant());
                                                            ((XmlElement)projfldtagvaluenode).SetAttribute("value", projval);

                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // All other field attributes follow the same pattern
                                                // as tables: language lookup by table name, field
                                                // name and attribute, then the field object's
                                                // property as fallback.
                                                if (IsMultiLanguage)
                                                    projval = Project.Language.GetFieldPhrase(fileid, tbl.TblName, fld.FldName, v);
                                                if (string.IsNullOrEmpty(projval))
                                                {
                                                    System.Reflection.PropertyInfo pi = fld.GetType().GetProperty(v);
                                                    if (pi != null)
                                                        projval = (pi.GetValue(fld, null) ?? string.Empty).ToString();
                                                }
                                                if (!string.IsNullOrEmpty(projval))
                                                {
                                                    XmlNode projfldattnode = xmldoc.CreateElement("phrase");
                                                    projfldnode.AppendChild(projfldattnode);
                                                    if (UseJson)
                                                        ((XmlElement)projfldattnode).SetAttribute("id", v);
                                                    else
                                                        ((XmlElement)projfldattnode).SetAttribute("id", v.ToLowerInvariant());
                                                    ((XmlElement)projfldattnode).SetAttribute("value", projval);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        
                        // The XML document is fully built before this point. JSON output re-reads
                        // it through SaveLangToJson, while XML output saves it with its lower-case
                        // ids.
                        if (UseJson)
                        {
                            SaveLangToJson(outdsn, xmldoc);
                        }
                        else
                        {
                            xmldoc.Save(outdsn);
                        }

                        // Progress advances only after a successful save.
                        UpdateProgress();
                    }
                    catch (Exception e)
                    {
                        // Any failure in loading, building or saving lands here, including
                        // exceptions passed on by SaveLangToJson, and the file is reported and
                        // counted as failed.
                        AGPVars.STATUS.SendMessage("Create language file " + outfile + " failed: " + e.Message + "\r\n", true);
                        return false;
                    }
                }
                return gen;
            }
        }
        
        /// <summary>
        /// Builds the JSON text as a list of pieces and joins them at the end, so the file is only
        /// opened once the whole text exists. The root element must be named ew-language in any
        /// case; otherwise nothing is written and no error is raised. The result is one object:
        /// root attributes as __name keys, global phrases as top-level keys, then project, __menu
        /// and __tables objects.
        /// </summary>
        private void SaveLangToJson(string langFile, XmlDocument xmldoc)
        {
            try
            {
                List<string> objStream = new List<string>();
                XmlElement root = xmldoc.DocumentElement;
                if (root.Name.ToLowerInvariant() == "ew-language")
                {
                    // Write root attributes
                    objStream.Add("{ ");
                    // Root attributes come first, with no comma after the last one. CreateLangFile
                    // always sets date on the root, so at least one pair exists before the ", "
                    // that precedes each global phrase.
                    SaveLangNodeToJson(ref objStream, root, true);
                    
                    // global node
                    XmlNodeList xmlgenericnodes = root.SelectNodes("global/phrase");
                    int nodecount = 0;
                    // Global phrases go straight into the top-level object. Phrases lacking an id
                    // or a value return an empty string and are skipped together with their comma.
                    foreach (XmlNode genericnode in xmlgenericnodes)
                    {
                        string strnodeJson = LangPhraseToJson(genericnode);
                        if (!string.IsNullOrEmpty(strnodeJson))
                        {
                            objStream.Add(", ");
                            objStream.Add(strnodeJson);
                        }
                    }
                    
                    // project node
                    XmlNodeList xmlnodes = root.SelectNodes("project/phrase");
                    // The project object holds only the phrases written directly under project;
                    // the menu and table children are handled in the sections after it.
                    objStream.Add(",\r\n");
                    objStream.Add("\"project\": {");
                    nodecount = 0;
                    foreach (XmlNode xmlnode in xmlnodes)
                    {
                        string strnodeJson = LangPhraseToJson(xmlnode);
                        if (!string.IsNullOrEmpty(strnodeJson))
                        {
                            // nodecount counts only the phrases actually written, so the first one
                            // gets no leading comma and the others each get one.
                            if (nodecount > 0)
                                objStream.Add(", ");
                            nodecount += 1;
                            objStream.Add(strnodeJson);
                        }
                    }
                    objStream.Add("},\r\n");
                    
                    // menu node
                    xmlnodes = root.SelectNodes("project/menu");
                    // __menu maps each menu id to a title. The title is the first phrase under the
                    // menu, which is its first non-empty attribute in LanguageMenuAttributes
                    // order; menus with no phrase are left out.
                    objStream.Add("\"__menu\": {");
                    nodecount = 0;
                    foreach (XmlNode xmlnode in xmlnodes)
                    {
                        string menuid = common.GetNodeAtt(xmlnode, "id");
                        XmlNode xmlphrase = xmlnode.SelectSingleNode("phrase");
                        if (xmlphrase != null)
                        {
                            string menutitle = common.GetNodeAtt(xmlphrase, "value");
                            if (!string.IsNullOrEmpty(menuid) && !string.IsNullOrEmpty(menutitle))
                            {
                                // JSON keys that start with a digit get an underscore, so menu id
                                // 12 becomes _12. The empty-id case is excluded by the check
                                // above, so Substring always has a character to read.
                                if (Regex.IsMatch(menuid.Substring(0, 1), @"[0-9]"))
                                    menuid = "_" + menuid;
                                if (nodecount > 0)
                                    objStream.Add(", ");
                                nodecount += 1;
                                objStream.Add("\"" + AGPVars.JsEncode2(menuid) + "\": \"" + AGPVars.JsEncode2(menutitle) + "\"");
                            }
                        }
                    }
                    objStream.Add("},\r\n");

                    // table node
                    xmlnodes = root.SelectNodes("project/table");
                    // __tables holds one object per table element, keyed by the table id and
                    // holding an optional caption and a fields object.
                    objStream.Add("\"__tables\": {");
                    nodecount = 0;
                    foreach (XmlNode xmlnode in xmlnodes)
                    {
                        string tableid = common.GetNodeAtt(xmlnode, "id");
                        // Every table is written, even one with no phrases or fields, so nodecount
                        // counts them all. The comma closing each table is added while nodecount
                        // is below the table count: with three tables, the first two get one and
                        // the last does not.
                        nodecount += 1;
                        objStream.Add("\"" + AGPVars.JsEncode2(tableid) + "\": {");
                        // The caption is the value of the first phrase under the table, whatever
                        // its id, so the order of LanguageTableAttributes decides which value
                        // becomes the caption.
                        XmlNode xmlphrase = xmlnode.SelectSingleNode("phrase");
                        if (xmlphrase != null)
                        {
                            string tablect = common.GetNodeAtt(xmlphrase, "value");
                            if (!string.IsNullOrEmpty(tablect))
                                objStream.Add("\"caption\": \"" + AGPVars.JsEncode2(tablect) + "\", ");
                        }

                        // field node
                        objStream.Add("\"fields\": {");
                        XmlNodeList fldnodes = xmlnode.SelectNodes("field");
                        // A field is written only when it has at least one mapped phrase, and
                        // only the fields written are counted, so the comma goes before each one
                        // but the first.
                        int fldnodecount = 0;
                        foreach (XmlNode fldnode in fldnodes)
                        {
                            string fldid = common.GetNodeAtt(fldnode, "id");

                            XmlNodeList fldphrases = fldnode.SelectNodes("phrase");
                            string fldjson = string.Empty;
                            foreach (XmlNode fldphrase in fldphrases)
                            {
                                string phraseid = common.GetNodeAtt(fldphrase, "id");
                                string phrasect = common.GetNodeAtt(fldphrase, "value");
                                string jsonid = string.Empty;
                                if (!string.IsNullOrEmpty(phraseid) && !string.IsNullOrEmpty(phrasect))
                                {
                                    // Ids are compared in lower case, so this matches both the
                                    // kept-case ids of JSON runs and lowered ones. Only the
                                    // caption and the four link display attributes are mapped; any
                                    // other phrase, such as the tag values and captions, is not
                                    // written to JSON.
                                    if (phraseid.ToLowerInvariant() == "fldcaption")
                                        jsonid = "caption";
                                    else if (phraseid.ToLowerInvariant() == "fldtaglnkdisplay")
                                        jsonid = "linkDisplay1";
                                    else if (phraseid.ToLowerInvariant() == "fldtaglnkdisp2")
                                        jsonid = "linkDisplay2";
                                    else if (phraseid.ToLowerInvariant() == "fldtaglnkdisp3")
                                        jsonid = "linkDisplay3";
                                    else if (phraseid.ToLowerInvariant() == "fldtaglnkdisp4")
                                        jsonid = "linkDisplay4";
                                    else
                                        jsonid = string.Empty;

                                    if (!string.IsNullOrEmpty(jsonid))
                                    {
                                        // Commas inside one field object come only between mapped
                                        // phrases, so a single mapped phrase gives a single pair.
                                        if (!string.IsNullOrEmpty(fldjson))
                                            fldjson += ", ";
                                        fldjson += "\"" + jsonid + "\": \"" + AGPVars.JsEncode2(phrasect) + "\"";
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(fldjson))
                                objStream.Add((fldnodecount++ > 0 ? ", " : string.Empty) +
                                    "\"" + AGPVars.JsEncode2(fldid) + "\": {" + fldjson + "}");
                        }
                        // This closes the fields object, which stays empty when no field has a
                        // mapped phrase.
                        objStream.Add("}");
                        // End field node
                        objStream.Add("}" + (nodecount < xmlnodes.Count ? "," : string.Empty) + "\r\n");
                    }
                    // These two pieces close __tables and then the root object.
                    objStream.Add("}\r\n");
                    // End table node
                    // End root
                    objStream.Add("}\r\n");

                    // The file is overwritten, not appended to, and is written in UTF-8 with the
                    // byte order mark that Encoding.UTF8 emits.
                    using (var outfile = new StreamWriter(langFile, false, Encoding.UTF8))
                    {
                        outfile.Write(string.Join(string.Empty, objStream.ToArray()));
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are recorded in ProjErr and passed on to the caller, which reports the
                // file as failed. A partially built file may already exist.
                Project.ProjErr = e.Message;
                throw;
            }
        }
        /// <summary>
        /// Writes the node's attributes in document order as JSON pairs, marking the last one so no
        /// trailing comma follows it. A node with no attributes adds nothing.
        /// </summary>
        private void SaveLangNodeToJson(ref List<string> objStream, XmlNode node, bool isRoot = false)
        {
            int attrcount = node.Attributes.Count;
            int attrindex = 0;
            foreach (XmlAttribute attr in node.Attributes)
            {
                attrindex += 1;
                bool blnLast = (attrindex == attrcount);
                SaveAttributeToJson(ref objStream, attr, blnLast, false, isRoot);
            }
        }
        /// <summary>
        /// Only the exact lowercase texts true and false are written bare as JSON booleans;
        /// anything else, True included, is encoded and quoted. With isRoot the key gets a double
        /// underscore prefix, so the root date attribute becomes "__date". isLast leaves out the
        /// trailing comma.
        /// </summary>
        private void SaveAttributeToJson(ref List<string> objStream, XmlAttribute attr, 
            bool isLast, bool valueOnly, bool isRoot = false)
        {
            // Check if boolean
            string strVal = attr.Value;
            if (strVal == "true" || strVal == "false") {
                // No need to change value
            } else {
                strVal = "\"" + AGPVars.JsEncode2(strVal) + "\"";
            }

            if (valueOnly)
            {
                objStream.Add(strVal + (isLast ? "" : ","));
            }
            else
            {
                string propname = attr.Name;
                if (isRoot)
                    propname = "__" + propname;
                objStream.Add("\"" + AGPVars.JsEncode2(propname) + "\":" + strVal +
                    (isLast ? "" : ","));
            }
        }
        /// <summary>
        /// Turns a phrase element into one "id": "value" pair, prefixing ids that start with a
        /// digit with an underscore. An empty string comes back when either the id or the value is
        /// missing, and callers use that to skip the phrase.
        /// </summary>
        private string LangPhraseToJson(XmlNode node)
        {
            string id = common.GetNodeAtt(node, "id");
            if (!string.IsNullOrEmpty(id) && Regex.IsMatch(id.Substring(0, 1), @"[0-9]"))
                id = "_" + id;
            string ct = common.GetNodeAtt(node, "value");
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(ct))
                return "\"" + AGPVars.JsEncode2(id) + "\": \"" + AGPVars.JsEncode2(ct) + "\"";
            else
                return string.Empty;
        }
        #endregion

        #region Copy Support

        /// <summary>
        /// Finds the locale script file name for a language through the folder control with id
        /// _locale. The {LanguageId} token in its input file pattern is replaced by the lower-case
        /// language id. When that file is missing from the template folder, the en file is tried
        /// instead. The result is the file name relative to the control's input folder, not a full
        /// path.
        /// </summary>
        private string GetLangJsFile(string Lang)
        {
            string LangId = Lang.ToLowerInvariant();
            
            foreach (var ctrl in Project.Controls)
            {
                if (ctrl.CtrlType.ToLowerInvariant() == "folder" 
                        && ctrl.CtrlID.ToLowerInvariant() == "_locale")
                {
                    string fn = ctrl.CtrlIFiles;
                    string srcfolder = ctrl.CtrlIFolder;
                    // For an input file pattern such as x.{LanguageId}.js, Lang "FR" gives
                    // x.fr.js, and the fallback gives x.en.js.
                    string fldFile = fn.Replace("{LanguageId}", LangId);
                    string srcDsn = common.ProperFolderName(AGPVars.TemplateFolder + "\\" + srcfolder) + fldFile;
                    if (File.Exists(srcDsn))
                    {
                        return fldFile;
                    }
                    else
                    {
                        // If neither file exists, the loop goes on to any later _locale control
                        // instead of giving up.
                        fldFile = fn.Replace("{LanguageId}", "en");
                        srcDsn = common.ProperFolderName(AGPVars.TemplateFolder + "\\" + srcfolder) + fldFile;
                        if (File.Exists(srcDsn))
                            return fldFile;
                    }
                }
            }
            
            // Empty means no _locale control has a file for the language or for en.
            return string.Empty;
        }
        
        /// <summary>
        /// Copies the locale script file for a language, using the same _locale lookup and en
        /// fallback as GetLangJsFile. Unlike GetLangJsFile, when neither file exists it returns
        /// false at once instead of trying another matching control.
        /// </summary>
        private bool CopyLangJsFile(string Lang, bool testrun)
        {
            string LangId = Lang.ToLowerInvariant();
            foreach (var ctrl in Project.Controls)
            {
                if (ctrl.CtrlType.ToLowerInvariant() == "folder" 
                        && ctrl.CtrlID.ToLowerInvariant() == "_locale")
                {
                    string fn = ctrl.CtrlIFiles;
                    string srcfolder = ctrl.CtrlIFolder;
                    string outfolder = ctrl.CtrlOFolder;
                    string fldFile = fn.Replace("{LanguageId}", LangId);
                    string srcDsn = common.ProperFolderName(AGPVars.TemplateFolder + "\\" + srcfolder) + fldFile;
                    if (!File.Exists(srcDsn))
                    {
                        fldFile = fn.Replace("{LanguageId}", "en");
                        srcDsn = common.ProperFolderName(AGPVars.TemplateFolder + "\\" + srcfolder) + fldFile;
                        if (!File.Exists(srcDsn))
                            return false;
                    }
                    // The control list key is @langjs_ followed by the lower-case language id, so
                    // each language is listed separately.
                    string ItemId = "@langjs_" + LangId;
                    string outDsn = OutDSN(outfolder, fldFile, testrun);
                    // A test run copies nothing: it registers the item as generated and records
                    // its destination path in ItemDest.
                    if (testrun)
                    {
                        Project.ControlList.Add(ItemId, fldFile, true, string.Empty);
                        if (Project.ControlList.ItemExist(ItemId))
                            Project.ControlList.Item(ItemId).ItemDest = outDsn;
                        return true;
                    }
                    else
                    {
                        // As in CreateLangFile, an unlisted item is copied, and a listed item
                        // whose flag is off is skipped, which ends in false after the loop.
                        bool gen = true;
                        if (Project.ControlList.ItemExist(ItemId))
                            gen = Project.ControlList.Item(ItemId).ItemGen;
                        if (gen)  // Only copy if flag <> N
                        {
                            AGPVars.STATUS.SendMessage("Copying language file " + fldFile + "...\r\n", false);
                            // An existing destination is overwritten. Copy errors are not caught
                            // here and reach the caller.
                            File.Copy(srcDsn, outDsn, true);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Replaces every {id} placeholder in the URL with the folder that GetFolderByID returns
        /// for the trimmed id. For "{ images }/a.png" the id is images, and its folder replaces the
        /// whole braced text. Matches are found in the original URL and all the replacements are
        /// applied to the working copy.
        /// </summary>
        private string ConvertImageUrl(string url)
        {
            string s = url;
            if (!string.IsNullOrEmpty(url))
            {
                string pattern = @"{([^}]*)}";
                foreach (Match m in Regex.Matches(url, pattern))
                {
                    string id = m.Groups[1].Value.Trim();
                    id = GetFolderByID(id);
                    s = s.Replace(m.Groups[0].Value, id);
                }
            }
            return s;
        }

        /// <summary>
        /// Outside a test run it returns 0 at once. In a test run it checks every control against
        /// the table and counts the output files that OutputFile reports for it.
        /// </summary>
        private int GenTableScript(AGPTable Tbl, bool testrun)
        {
            int NoOfFilesCreated = 0;
            if (!testrun)
                return NoOfFilesCreated;
            
            for (int i = 1; i <= Project.ControlCount; i++)
            {
                AGPControl ctrl = Project.ControlItem(i);
                // GenTableUnit decides whether the control applies to this table; the control with
                // id jsdata, matched case-sensitively, is always left out.
                bool chk = GenTableUnit(Tbl, ctrl.CtrlID, ctrl.CtrlType, ctrl.CtrlCond);
                if (ctrl.CtrlID == "jsdata")
                    chk = false;
                if (chk)
                {
                    // Check project flag
                    string ItemId = CtrlItemId(ctrl);
                    // The table's own control list overrides the decision: a listed item whose
                    // flag is off is skipped, and an unlisted item goes ahead.
                    if (Tbl.ControlList.ItemExist(ItemId))
                    {
                        chk = Tbl.ControlList.Item(ItemId).ItemGen;
                    }
                }

                if (chk)  // Only generate if project flag is set
                {
                    string outfolderid = ctrl.CtrlOFolderID;
                    string outfolder = ctrl.CtrlOFolder;

                    if (testrun)
                    {
                        // The file name comes from the control and the table variable, and only
                        // files for which OutputFile returns true are counted.
                        string fn = GetFileNameByCtrl(ctrl, Tbl.TblVar, string.Empty);
                        string sOutputFolder = GetFolder(outfolderid, outfolder);
                        string outdsn = OutDSN(sOutputFolder, fn, testrun);
                        if (OutputFile(outdsn, true, true, testrun))
                            NoOfFilesCreated += 1;
                    }
                    else
                    {
                        // Generate the output file
                        string fn = GetFileNameByCtrl(ctrl, Tbl.TblVar, string.Empty);
                        string fin = GetTmpFileName(ctrl);
                        if (!string.IsNullOrEmpty(Project.ProjErr))
                            return NoOfFilesCreated;

                        if (AGPVars.STATUS.StatusIsCancelled())
                            break;

                        AGPVars.STATUS.SendMessage("Preparing generation for file " + fn + "...\r\n", false);

                        string sOutputFolder = GetFolder(outfolderid, outfolder);
                        string outdsn = OutDSN(sOutputFolder, fn, testrun);
                        WriteGenLog(outdsn);

                        string funcName = common.GetFileNameWithoutExtension(fin);
                        string filename = common.GetFileName(outdsn);
                        objNodeJsScript.Add("generateFile('" +
                            AGPVars.JsEncode(outdsn) + "', '" +
                            AGPVars.JsEncode(filename) + "', " +
                            funcName + ", '" +
                            AGPVars.JsEncode(ctrl.CtrlID) + "', '" +
                            AGPVars.JsEncode(Tbl.TblName) + "');\r\n");

                        gen_file_count += 1;
                        
                        if (!string.IsNullOrEmpty(Project.ProjErr))
                        {
                            Project.ProjErr = AGPVars.ProductDispName + ": Generate Table " + Tbl.TblName + " " + ctrl.CtrlID +
                                " page error\r\n" + Project.ProjErr;
                            return NoOfFilesCreated;
                        }
                    }
                }
            }
            return NoOfFilesCreated;
        }

        private int GenFieldScript(AGPField Fld, bool testrun)
        {
            // Works on Project.DB.CurrentTableItem, so the caller has to make the field's table
            // current first. A field whose FldGenerate is false produces nothing.
            int NoOfFilesCreated = 0;
            
            bool chk = Fld.FldGenerate;
            if (chk)
            {
                string strTable = Project.DB.CurrentTableItem.TblName;
                string strTableVar = Project.DB.CurrentTableItem.TblVar;
                for (int i = 1; i <= Project.ControlCount; i++)
                {
                    AGPControl ctrl = Project.ControlItem(i);
                    // Only controls whose type is exactly field, matched case-sensitively, and
                    // whose condition holds are used.
                    if (ctrl.CtrlType == "field")  // Field specific ?
                    {
                        if (CheckCond(ctrl.CtrlCond, null))  // Check control condition
                        {
                            if (testrun)
                            {
                                string fn = GetFileNameByCtrl(ctrl, strTableVar, Fld.FldParm);
                                string outfolder = GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder);
                                string outdsn = OutDSN(outfolder, fn, testrun);
                                // The returned count grows only on test runs; a real run queues
                                // script calls and returns 0.
                                if (OutputFile(outdsn, true, true, testrun))
                                    NoOfFilesCreated += 1;
                            }
                            else
                            {
                                // Generate the output file
                                string fn = GetFileNameByCtrl(ctrl, strTableVar, Fld.FldParm);
                                AGPVars.STATUS.SendMessage("Preparing generation for file " + fn + "...\r\n", false);

                                string fin = GetTmpFileName(ctrl);

                                // Output
                                string outfolder = GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder);
                                string outdsn = OutDSN(outfolder, fn, testrun);
                                WriteGenLog(outdsn);
                                // The base name of the control's temp file is inserted without
                                // quotes, so the script receives it as a bare identifier rather
                                // than a string. All the other arguments are JS-encoded string
                                // literals.
                                string funcName = common.GetFileNameWithoutExtension(fin);
                                string filename = common.GetFileName(outdsn);
                                objNodeJsScript.Add("generateFile('" +
                                    AGPVars.JsEncode(outdsn) + "', '" +
                                    AGPVars.JsEncode(filename) + "', " +
                                    funcName + ", '" +
                                    AGPVars.JsEncode(ctrl.CtrlID) + "', '" +
                                    AGPVars.JsEncode(strTable) + "', '" +
                                    AGPVars.JsEncode(Fld.FldName) + "');\r\n");
                                // gen_file_count counts every queued file across all calls.
                                gen_file_count += 1;
                            }
                        }
                    }
                }
            }
            return NoOfFilesCreated;
        }

        private void WriteGenLog(string fn)
        {
        }

        /// <summary>
        /// Writes a UTF-8 report of the sync items to ReportFolder, grouped by table, and records
        /// its path in Project.SyncLog.
        /// </summary>
        private void WriteSyncLog()
        {
            string DateStr = DateTime.Now.Year +"-"+ common.ZeroPad(DateTime.Now.Month,2) +"-"+ common.ZeroPad(DateTime.Now.Day,2) +" "+
                                    common.ZeroPad(DateTime.Now.Hour,2) +":"+ common.ZeroPad(DateTime.Now.Minute,2) +":"+ common.ZeroPad(DateTime.Now.Second,2);
            // The name is ProjVar, an underscore, then the timestamp with its separators removed,
            // which leaves fourteen digits of date and time.
            string fn = AGPVars.ReportFolder + @"\" + Project.ProjVar + "_" + DateStr.Replace("-","").Replace(":","").Replace(" ","") + ".log";

            // Sorting by table and then by field puts all of a table's items together, so each
            // table heading below is printed once.
            var list = SyncList.OrderBy(s => s.ItemTableName).ThenBy(s => s.ItemFieldName).ToList();

            // CreateNew makes the open throw an IOException if a log with the same name already
            // exists, as happens when two runs fall in the same second.
            using (StreamWriter outfile = new StreamWriter(System.IO.File.Open(fn, System.IO.FileMode.CreateNew), Encoding.UTF8))
            {
                string str = "# Software: " + AGPVars.ProductDispName;
                outfile.WriteLine(str);
                str = "# Version: " + AGPVars.ProductFullMetaVersion;
                outfile.WriteLine(str);
                str = "# Date: " + DateStr;
                outfile.WriteLine(str);

                string lasttablename = string.Empty;
                for (int i = 0; i < list.Count; i++)
                {
                    AGSyncItem item = list.ElementAt(i);
                    
                    string actionstr = string.Empty;
                    // Labels are padded to seven characters so the columns line up, and unknown
                    // action codes print as asterisks.
                    switch (item.ItemAction)
                    {
                        case "A": actionstr = "ADDED  "; break;
                        case "C": actionstr = "CHANGED"; break;
                        case "D": actionstr = "DELETED"; break;
                        default: actionstr = "*******"; break;
                    }

                    string stritem = string.Empty;
                    switch(item.ItemType.ToLowerInvariant())
                    {
                        case "field":
                            stritem = item.ItemTableName + "->" + item.ItemFieldName;
                            break;
                        default:
                            stritem = item.ItemTableName;
                            break;
                    }

                    str = actionstr + " : (" + item.ItemType + ") " + stritem;
                    // Only changed items carry their message.
                    if (item.ItemAction == "C")
                        str = str + " - " + item.ItemMessage;

                    // A heading block is written whenever the table name differs from the previous
                    // item's.
                    if (lasttablename != item.ItemTableName)
                    {
                        lasttablename = item.ItemTableName;
                        outfile.WriteLine(string.Empty);
                        outfile.WriteLine("#");
                        outfile.WriteLine("#" + lasttablename);
                        outfile.WriteLine("#");
                    }
                    outfile.WriteLine(str);
                }
            }

            // The file is written even with no items, but SyncLog points to it only when there was
            // something to report.
            if (list.Count > 0)
                Project.SyncLog = fn;
            else
                Project.SyncLog = string.Empty;
        }

        // Support functions
        private string GetTemplateFolder(string TemplateFile, string ItemName, bool IsExtension, bool Unzip, bool ForceUnzip, bool bUseGitSource)
        {
            // Returns the working folder for a template package, or an empty string when
            // TemplateFile is empty or anything throws, in which case the message goes to
            // Project.ProjErr. The folder comes from AddFolder, and is then replaced by the
            // template root that GetTemplateRoot finds inside it, when there is one.
            string sTemplateFolder = string.Empty;
            if (!string.IsNullOrEmpty(TemplateFile))
            {
                try
                {
                    string sTemplateName = common.GetFileNameWithoutExtension(TemplateFile);

                    // Create folders
                    sTemplateFolder = AddFolder(sTemplateName, ItemName, IsExtension);

                    // With a Git source the folder from AddFolder is returned as it is, without
                    // unzipping or any root lookup.
                    if (bUseGitSource)
                    {
                        // Do nothing
                    }
                    else
                    {
                        // Unzip
                        if (Unzip)
                        {
                            // Unless unzipping is forced, a folder that already has a template
                            // root is reused and the package is not extracted again.
                            bool doUnzip = ForceUnzip;
                            if (!doUnzip)
                            {
                                string templateroot = common.GetTemplateRoot(sTemplateFolder);
                                if (string.IsNullOrEmpty(templateroot))
                                    doUnzip = true;
                                else
                                    sTemplateFolder = templateroot;
                            }
                            
                            if (doUnzip)
                            {
                                // If the package file is missing, nothing is extracted and the
                                // folder from AddFolder is returned.
                                if (File.Exists(TemplateFile))
                                {
                                    // The path is converted to backslashes for the Directory calls
                                    // below.
                                    string fn = sTemplateFolder.Replace("/", @"\");
                                    if (fn.Substring(fn.Length) == @"\")
                                        fn = fn.Substring(0, fn.Length - 1);
                                    // The old folder is deleted first so no stale files from an
                                    // earlier extraction remain next to the new ones.
                                    if (Directory.Exists(fn))
                                        Directory.Delete(fn, true);

                                    // Unzip template file
                                    m_cUnzip.ZipName = TemplateFile;
                                    m_cUnzip.RetainAttributes = true;
                                    m_cUnzip.RecreateDirs = true;
                                    m_cUnzip.OverwriteMode = 1;
                                    m_cUnzip.DestDir = sTemplateFolder;
                                    m_cUnzip.Unzip();
                                    
                                    // After extraction the root is looked up again; without one,
                                    // the extraction folder itself is returned.
                                    string templateroot = common.GetTemplateRoot(sTemplateFolder);
                                    if (!string.IsNullOrEmpty(templateroot))
                                        sTemplateFolder = templateroot;
                                }
                            }
                        }
                    }
                    return sTemplateFolder;
                }
                catch (Exception e)
                {
                    Project.ProjErr = e.Message;
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        #region Generate List

        /// <summary>
        /// Counts the list items marked for generation that match a control by id and whose control
        /// condition holds, first for the project list and then for each table's list. A list item
        /// matching several controls with the same id is counted once per control.
        /// </summary>
        private int GetGenCount()
        {
            int res = 0;

            // For global
            for (int i = 1; i <= Project.ControlList.Count(); i++)
            {
                AGControlItem itm = Project.ControlList.Item(i);
                if (itm.ItemGen)
                {
                    foreach (AGPControl ctrl in Project.Controls)
                    {
                        if (ctrl.CtrlID == itm.ItemId)
                        {
                            if (CheckCond(ctrl.CtrlCond, null))
                                res += 1;
                        }
                    }
                }
            }

            // For tables
            foreach (AGPTable tbl in Project.DB._Tables)
            {
                // Each table is made the current table before its items are checked, and the last
                // table stays current when the loop ends.
                Project.DB.SetTableItem(tbl.TblName);
                for (int i = 1; i <= tbl.ControlList.Count(); i++)
                {
                    AGControlItem itm = tbl.ControlList.Item(i);
                    if (itm.ItemGen)
                    {
                        foreach (AGPControl ctrl in Project.Controls)
                        {
                            if (ctrl.CtrlID == itm.ItemId)
                            {
                                if (CheckCond(ctrl.CtrlCond, null))
                                    res += 1;
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Empties the project list and every table's list, including tables that are not loaded.
        /// </summary>
        private void ClearGenerateList()
        {
            Project.ControlList.Clear();
            foreach (AGPTable tbl in Project.DB._Tables)
            {
                tbl.ControlList.Clear();
            }
        }

        /// <summary>
        /// Fills the project and table control lists from all controls, then merges them. Table and
        /// report controls, and jsdata when data is not remote, are listed per table; other
        /// controls, apart from skipped types, are listed once for the project. Every item is added
        /// with its generate flag on.
        /// </summary>
        private void BuildGenerateList()
        {
            for (int i = 0; i < Project.Controls.Count; i++)
            {
                AGPControl ctrl = Project.Controls.ElementAt(i);
                string ctrlremark = ctrl.CtrlRemark;
                // The control's extension is appended to the remark in parentheses: a remark R
                // with extension E gives "R (E)", and an empty remark gives "(E)".
                if (!string.IsNullOrEmpty(ctrl.CtrlExt))
                {
                    if (ctrlremark != string.Empty)
                        ctrlremark = ctrlremark + " ";
                    ctrlremark = ctrlremark + "(" + ctrl.CtrlExt + ")";
                }

                // Function, folder and field controls, in any case, are never listed here.
                if (ctrl.CtrlType.ToLowerInvariant() == "function" || ctrl.CtrlType.ToLowerInvariant() == "folder"
                        || ctrl.CtrlType.ToLowerInvariant() == "field")
                    continue;  // Not support at this stage
                else if (ctrl.CtrlType.ToLowerInvariant() == "table" || ctrl.CtrlType.ToLowerInvariant() == "report"
                        || (ctrl.CtrlID.ToLowerInvariant() == "jsdata" && !Project.RemoteData))
                {
                    // Tables are visited in sequence order from 1 to TableCount.
                    for (int j = 1; j <= Project.DB.TableCount; j++)
                    {
                        AGPTable tbl = Project.DB.TableSeq(j);
                        // A table counts when its generate flag is on or when it has system
                        // generation units, even if its flag is off.
                        if (tbl.TblGen || !string.IsNullOrEmpty(tbl.TblSysGenUnits))  // Allow table level generation switching
                        {
                            bool chk = GenTableUnit(tbl, ctrl.CtrlID, ctrl.CtrlType, ctrl.CtrlCond);
                            if (chk)
                            {
                                string ItemId = CtrlItemId(ctrl);
                                tbl.ControlList.Add(ItemId, GetFileNameByCtrl(ctrl, tbl.TblVar, ""), true, ctrlremark);
                            }
                        }
                    }
                }
                else
                {
                    // Chart controls are skipped, and when data is remote the jsdata control falls
                    // through to this project-level branch.
                    if (ctrl.CtrlType.ToLowerInvariant() == "chart")  // No support for chart at the moment
                        continue;
                    
                    if (CheckCond(ctrl.CtrlCond, null))  // Check control condition
                    {
                        string ItemId = CtrlItemId(ctrl);
                        string fn = GetFileNameByCtrl(ctrl, "", "");
                        // A wildcard file name lists the whole folder instead: the input folder
                        // name is used, or the control id when there is none.
                        if (fn == "*" || fn == "*.*")
                        {
                            if (!string.IsNullOrEmpty(ctrl.CtrlIFolder))
                                fn = ctrl.CtrlIFolder;
                            else
                                fn = ctrl.CtrlID;
                            // One trailing slash is removed, so images/ becomes images.
                            if (fn.EndsWith("/") || fn.EndsWith("\\"))
                                fn = fn.Substring(0, fn.Length - 1);
                        }
                        
                        // Controls whose file name comes out empty are not listed.
                        if (!string.IsNullOrEmpty(fn))
                        {
                            Project.ControlList.Add(ItemId, fn, true, ctrlremark);
                        }
                    }
                }
            }

            AGPVars.STATUS.DispStatus("Merging generation list...");
            // The merge runs once, after both the project list and all the table lists are built.
            MergeControlList();
        }
        #endregion
    }
}
