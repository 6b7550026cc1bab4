/*
 * Sets up product identity, registry paths and working folders for the AGP generator, then
 * supplies the steps that turn templates into output files. MergePhase reads a control's template
 * files and feeds them through CreateScript, either whole or section by section. It then writes a
 * Node.js module whose exported function rebuilds the text with a string builder. MergePhase and
 * CreateScript share objContent, objScript and iArIdx, which MergePhase resets for each output
 * file. CopySource copies static files and folders, and GenOtherScript records destinations for
 * matching controls, using GetFileNameByCtrl, OutDSN and OutputFile to name and place targets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;

using LibGit2Sharp;
using ewUtils;
using Newtonsoft.Json;

namespace DORLERO
{
    public partial class AGP
    {
        /// <summary>
        /// Holds an identifier, a default message and script text as three public strings.
        /// </summary>
        public struct AGJSScript
        {
            public string JSID;
            public string JSDefaultMsg;
            public string JSScript;

            /// <summary>
            /// Returns an instance whose three strings are empty. A plain default value of this
            /// struct would leave them null.
            /// </summary>
            public static AGJSScript CreateInstance()
            {
                AGJSScript aJSScript = new AGJSScript();
                aJSScript.JSID = String.Empty;
                aJSScript.JSDefaultMsg = String.Empty;
                aJSScript.JSScript = String.Empty;
                return aJSScript;
            }
        }

        /// <summary>
        /// Product names and versions are fixed first because the registry section paths built
        /// below embed ProductName and ProductVersion. The project object is created before
        /// LoadDefault runs, and the SQL helpers are created last.
        /// </summary>
        public AGP()
        {
            AGPVars.SystemObjectName = "dbam";
            AGPVars.StringBuilderName = "stringBuilder";

            // Get Product Version
            var VersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            int MajorVersion = VersionInfo.FileMajorPart;
            int MinorVersion = VersionInfo.FileMinorPart;
            int BuildVersion = VersionInfo.FileBuildPart;

            // ProductMetaVersion is set only when the major part is below 13. For 13 and up it
            // keeps whatever value it already had.
            if ( MajorVersion < 13) {
                AGPVars.ProductMetaVersion = MajorVersion.ToString();
            }
            AGPVars.ProductMajorVersion = MajorVersion.ToString();
            AGPVars.ProductMinorVersion = MinorVersion.ToString();
            AGPVars.ProductRevisionVersion = BuildVersion.ToString();
            // ProjectFileVersion and TemplateVersion copy AGPVars.ProductVersion, which is read
            // only after the three version parts above have been stored.
            AGPVars.ProjectFileVersion = AGPVars.ProductVersion;
            AGPVars.TemplateVersion = AGPVars.ProductVersion;
            m_cUnzip = new Unzip();

            AGPVars.ProjectType = "DBAPP";
            AGPVars.ProjectExt = "amp";
            AGPVars.ProductCode = "DBAPP";
            AGPVars.ProductName = "DBAppMaker";
            AGPVars.ProductDispName = "DB AppMaker";

            // The default page is index.html, built from the default extension.
            sDefaultExt = "html";
            sDefaultPage = "index." + sDefaultExt;

            // Every settings section hangs under Software, then the product name, then the
            // version, then Settings, so the General section ends in Settings\General below that
            // version key. The ODBC sections are fixed paths that do not depend on the product.
            common.reg_Section_Settings = @"Software\" + AGPVars.ProductName + @"\" + AGPVars.ProductVersion + @"\Settings";
            common.reg_Section_Settings_General = common.reg_Section_Settings + @"\General";
            common.reg_Section_Settings_Project = common.reg_Section_Settings + @"\Project";
            common.reg_Section_Settings_Database = common.reg_Section_Settings + @"\Database";
            common.reg_Section_Settings_Table = common.reg_Section_Settings + @"\Table";
            common.reg_Section_Settings_Chart = common.reg_Section_Settings + @"\Chart";
            common.reg_Section_Settings_Trendline = common.reg_Section_Settings + @"\Trendline";
            common.reg_Section_Settings_Field = common.reg_Section_Settings + @"\Field";
            common.reg_Section_AdvancedFilters = @"Software\" + AGPVars.ProductName + @"\" + AGPVars.ProductVersion + @"\AdvancedFilters";
            common.reg_Section_Extensions = @"Software\" + AGPVars.ProductName + @"\" + AGPVars.ProductVersion + @"\Extensions";
            common.reg_Section_ODBC = @"Software\ODBC\ODBC.INI";
            common.reg_Section_ODBCINST = @"Software\ODBC\ODBCINST.INI";

            // An empty or missing InstallPath under the current user's General section makes the
            // constructor call CopyFromLocalMachine before the template setting is read.
            string sLocalMachineData = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "InstallPath");
            if (String.IsNullOrEmpty(sLocalMachineData))
            {
                this.CopyFromLocalMachine();
            }

            common.reg_ValueKey = "Template";
            string sTemplate = common.LoadRegValue("HKCU", common.reg_Section_Settings_Project, common.reg_ValueKey);

            // Working folders live under the user's Documents folder. The root is that folder plus
            // the product name passed through ProperPathName, with Backup and Report inside it,
            // and ForceFolder is called on each.
            AGPVars.PersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            AGPVars.RootFolder = AGPVars.PersonalFolder;

            AGPVars.RootFolder = AGPVars.RootFolder.Trim() + "\\" + common.ProperPathName(AGPVars.ProductName);
            common.ForceFolder(AGPVars.RootFolder);

            AGPVars.BackupFolder = AGPVars.RootFolder + "\\Backup";
            common.ForceFolder(AGPVars.BackupFolder);

            AGPVars.ReportFolder = AGPVars.RootFolder + "\\Report";
            common.ForceFolder(AGPVars.ReportFolder);

            // A fresh project object is stored before LoadDefault is called.
            AGPVars.PROJ = new AGPProject();

            LoadDefault();

            AGPVars.EWSQL = new ewsqlx2.ewSQL();
            AGPVars.EWSQLQUERY = new ewsqlx2.ewSQLQuery();
        }
        /// <summary>
        /// When the garbage collector finalizes this instance, AGPVars.PROJ is set to null,
        /// dropping the project created by the constructor.
        /// </summary>
        ~AGP()
        {
            AGPVars.PROJ = null;
        }

        /******************************************************************
        *	   Common Properties / Functions
        ******************************************************************/
        private string CtrlItemId(AGPControl Ctrl)
        {
            // Builds the key used to look a control up in ControlList. It is the control ID alone,
            // or the ID, an underscore and the tag extension, so ID list with extension 2 gives
            // list_2.
            string sCtrlItemId = Ctrl.CtrlID;
            if (!String.IsNullOrEmpty(Ctrl.CtrlTagExt))
            {
                sCtrlItemId = sCtrlItemId + "_" + Ctrl.CtrlTagExt;
            }
            return sCtrlItemId;
        }

        /// <summary>
        /// Applies saved generate flags to the controls. The project's OtherGenList covers the
        /// general controls and each table's TblGenList covers that table's controls; both hold
        /// comma-separated id=flag entries read by MergeControlItem. An empty list leaves the flags
        /// unchanged.
        /// </summary>
        private void MergeControlList()
        {
            // General Controls
            string sOtherGenList = Project.OtherGenList;
            if (!String.IsNullOrEmpty(sOtherGenList))
            {
                sOtherGenList = sOtherGenList.Trim();
                // Only the whole list is trimmed. A space after a comma stays at the start of that
                // entry and keeps it from matching any item.
                string[] ar = sOtherGenList.Split(new String[] {","}, StringSplitOptions.None);

                // ControlList is indexed from 1 up to its count, inclusive.
                for (int iCtl = 1; iCtl <= Project.ControlList.Count(); iCtl++)
                {
                    AGControlItem Ctrl = Project.ControlList.Item(iCtl);
                    this.MergeControlItem(ref Ctrl, ar);
                }
            }
            // Table Controls
            for (int iTbl = 1; iTbl <= Project.DB.TableCount; iTbl++)
            {
                AGPTable Tbl = Project.DB.TableSeq(iTbl);
                sOtherGenList = Tbl.TblGenList;
                if (!String.IsNullOrEmpty(sOtherGenList))
                {
                    sOtherGenList = sOtherGenList.Trim();
                    string[] ar = sOtherGenList.Split(new String[] {","}, StringSplitOptions.None);

                    for (int iCtl = 1; iCtl <= Tbl.ControlList.Count(); iCtl++)
                    {
                        AGControlItem Ctrl = Tbl.ControlList.Item(iCtl);
                        this.MergeControlItem(ref Ctrl, ar);
                    }
                }
            }
        }

        /// <summary>
        /// Works in the reverse direction to MergeControlList, writing each control's flag back as
        /// id=0 or id=1 joined by commas. Items a and b with only b set give a=0,b=1. A stored list
        /// is replaced only when the text differs.
        /// </summary>
        private void SaveControlList()
        {
            // General Controls
            string sOtherGenList = string.Empty;
            for (int iCtl = 1; iCtl <= Project.ControlList.Count(); iCtl++)
            {
                AGControlItem Ctrl = Project.ControlList.Item(iCtl);
                if (sOtherGenList != string.Empty) {
                    sOtherGenList += ",";
                }
                sOtherGenList += Ctrl.ItemId + "=";
                int iGen = 0;
                // Bit 1 is the only flag written, and MergeControlItem reads the same bit.
                if (Ctrl.ItemGen) {
                    iGen = iGen | 1;
                }
                sOtherGenList += iGen.ToString();
            }
            if (Project.OtherGenList != sOtherGenList)
            {
                Project.OtherGenList = sOtherGenList;
            }
            // Table Controls
            for (int iTbl = 1; iTbl <= Project.DB.TableCount; iTbl++)
            {
                AGPTable Tbl = Project.DB.TableSeq(iTbl);
                // Tables that are not generated and have no TblSysGenUnits keep their existing
                // TblGenList untouched.
                if (Tbl.TblGen || !String.IsNullOrEmpty(Tbl.TblSysGenUnits)) {
                    sOtherGenList = string.Empty;
                    for (int iCtl = 1; iCtl <= Tbl.ControlList.Count(); iCtl++)
                    {
                        AGControlItem Ctrl = Tbl.ControlList.Item(iCtl);
                        if (sOtherGenList != string.Empty) {
                            sOtherGenList += ",";
                        }
                        sOtherGenList += Ctrl.ItemId + "=";
                        int iGen = 0;
                        if (Ctrl.ItemGen) {
                            iGen = iGen | 1;
                        }
                        sOtherGenList += iGen.ToString();
                    }
                    if (Tbl.TblGenList != sOtherGenList)
                    {
                        Tbl.TblGenList = sOtherGenList;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first entry that starts with the item ID plus an equals sign and reads the
        /// single character after it as a number. For ID list, entry list=1 sets ItemGen true and
        /// list=0 sets it false.
        /// </summary>
        private void MergeControlItem(ref AGControlItem item, string[] ar)
        {
            foreach (var s in ar)
            {
                string sItemId = item.ItemId + "=";
                // Including the equals sign in the prefix keeps ID list from matching an entry
                // such as listing=1. An entry that is only list= is too short, so it is skipped
                // and ItemGen keeps its value.
                if (s.Length > sItemId.Length && sItemId == s.Substring(0, sItemId.Length))
                {
                    try
                    {
                        // Only one character is read, so list=10 is read as 1. A non-digit makes
                        // Convert.ToInt32 throw, and the catch moves on to the next entry instead
                        // of stopping.
                        int iGen = Convert.ToInt32(s.Substring(sItemId.Length, 1));
                        item.ItemGen = ((iGen & 1) == 1);
                    }
                    catch
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Turns a control's input file name into a full path under the template folder. It gives
        /// an empty string when the control has no input file, is not found, or the file is
        /// missing.
        /// </summary>
        private string GetInputFileNameByCtrlID(string CtrlID)
        {
            string s = this.GetCtrlIFiles(CtrlID);
            if (!String.IsNullOrEmpty(s))
            {
                s = common.ProperFolderName(AGPVars.TemplateFolder) + s;
                if (!File.Exists(s)) {
                    s = String.Empty;
                }
            }
            return s;
        }

        private string GetCtrlIFiles(string CtrlID)
        {
            // The ID comparison ignores case, and the first control that matches wins.
            foreach (var Ctrl in Project.Controls)
            {
                if (Ctrl.CtrlID.ToLowerInvariant() == CtrlID.ToLowerInvariant()) {
                    return Ctrl.CtrlIFiles;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Looks up a control by ID, ignoring case, and returns GetFileNameByCtrl with no table
        /// variable or field parameter. An unknown ID gives an empty string.
        /// </summary>
        private string GetFileNameByCtrlID(string CtrlID)
        {
            foreach (var Ctrl in Project.Controls)
            {
                if (Ctrl.CtrlID.ToLowerInvariant() == CtrlID.ToLowerInvariant()) {
                    return GetFileNameByCtrl(Ctrl);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Builds the output file name for a control. Copy controls without an output name return
        /// their input files or their ID unchanged. Other, field, table and report controls and the
        /// jsdata control pass the output name through DynamicFileName with the table variable and
        /// field parameter; simple and web.config use the output name as it is.
        /// </summary>
        private string GetFileNameByCtrl(AGPControl Ctrl, string TblVar = "", string FldParm = "")
        {
            string s = String.Empty;
            string sOutputName = Ctrl.CtrlOFile;
            string sOutputExt = LoadExt(Ctrl.CtrlOExt);

            // Type checks ignore case. The jsdata test on the control ID is reached only when the
            // type is none of simple, web.config, copy or other.
            if (Ctrl.CtrlType.ToLowerInvariant() == "simple" || Ctrl.CtrlType.ToLowerInvariant() == "web.config")
            {
            }
            else if (Ctrl.CtrlType.ToLowerInvariant() == "copy")
            {
                // A copy control that has an output name falls through to the general
                // name-and-extension path at the end.
                if (String.IsNullOrEmpty(Ctrl.CtrlOFile))
                {
                    if (!String.IsNullOrEmpty(Ctrl.CtrlIFiles))
                    {
                        s = Ctrl.CtrlIFiles;
                    }
                    else
                    {
                        s = Ctrl.CtrlID;
                    }
                }
            }
            else if (Ctrl.CtrlType.ToLowerInvariant() == "other")
            {
                sOutputName = DynamicFileName("", "", sOutputName);
            }
            else if (Ctrl.CtrlID.ToLowerInvariant() == "jsdata")
            {
                sOutputName = DynamicFileName(TblVar, "", sOutputName);
            }
            else if (Ctrl.CtrlType.ToLowerInvariant() == "table" || Ctrl.CtrlType.ToLowerInvariant() == "report")
            {
                // The custom table control is named after the current table, with hyphens turned
                // into underscores and the raw CtrlOExt appended. Table Order-Items with
                // lower-casing on and extension html gives order_items.html.
                if (Ctrl.CtrlID == "custom")
                {
                    s = Project.DB.CurrentTableItem.TblName;
                    if (Project.OutputNameLCase) {
                        s = s.ToLowerInvariant();
                    }
                    s = s.Replace("-", "_");
                    if (Ctrl.CtrlOExt != string.Empty) {
                        s += "." + Ctrl.CtrlOExt;
                    }
                }
                else {
                    sOutputName = DynamicFileName(TblVar, "", sOutputName);
                }
            }
            else if (Ctrl.CtrlType.ToLowerInvariant() == "field")
            {
                sOutputName = DynamicFileName(TblVar, FldParm, sOutputName);
            }

            // A name built in s is returned as it stands, without the lower-casing or the LoadExt
            // extension applied below.
            if (!String.IsNullOrEmpty(s))
            {
                return s;
            }
            else
            {
                // Lower-casing applies to every type except system. The extension is added only
                // when LoadExt gave a non-empty value.
                if (Project.OutputNameLCase && Ctrl.CtrlType.ToLowerInvariant() != "system") {
                    sOutputName = sOutputName.ToLowerInvariant();
                    sOutputExt = sOutputExt.ToLowerInvariant();
                }
                s = sOutputName;
                if (!String.IsNullOrEmpty(sOutputExt)) {
                    s += "." + sOutputExt;
                }
                return s;
            }
        }

        /// <summary>
        /// With original set, the project's naming options are ignored and DynamicFileNameEx just
        /// joins the parts. Otherwise the project's name type, affix and lower-case setting are
        /// passed on.
        /// </summary>
        private string DynamicFileName(string sTblVar, string sFldParm, string sCtrlFn, bool original = false)
        {
            if (original)
                return DynamicFileNameEx (sTblVar, sFldParm, sCtrlFn);
            else
                return DynamicFileNameEx (sTblVar, sFldParm, sCtrlFn, Project.OutputNameType, Project.OutputNameExt, Project.OutputNameLCase);
        }

        /// <summary>
        /// Joins the table variable, an optional field parameter and the control file name, then
        /// places the affix according to the name type. With table orders, field date, file list
        /// and affix X: prefix gives Xorders_datelist, infix gives orders_dateXlist, suffix gives
        /// orders_datelistX, and any other type gives orders_datelist.
        /// </summary>
        private string DynamicFileNameEx(string sTblVar, string sFldParm, string sCtrlFn,
            string sOutputNameType = "", string sOutputNameExt = "", bool bOutputNameLCase = false)
        {
            string s = sTblVar;
            if (!String.IsNullOrEmpty(sFldParm)) {
                s += "_" + sFldParm;
            }

            if (sOutputNameType.ToLowerInvariant() == "prefix")
            {
                s = sOutputNameExt + s + sCtrlFn;
            }
            else if (sOutputNameType.ToLowerInvariant() == "infix")
            {
                // Infix with no table or field part drops the affix, since there is nothing for it
                // to sit between. An empty table with file list gives just list.
                if (!String.IsNullOrEmpty(s)) {
                    s = s + sOutputNameExt + sCtrlFn;
                }
                else {
                    s += sCtrlFn;
                }
            }
            else if (sOutputNameType.ToLowerInvariant() == "suffix")
            {
                s = s + sCtrlFn + sOutputNameExt;
            }
            else
            {
                s += sCtrlFn;
            }

            if (bOutputNameLCase) {
                s = s.ToLowerInvariant();
            }
            return s;
        }

        /// <summary>
        /// Joins folder and name with Path.Combine, so a rooted name replaces the folder. When
        /// neither a file nor a folder exists there, the status window is closed and an empty
        /// string is returned, which callers treat as not found.
        /// </summary>
        private string indsn (string Folder, string infile)
        {
            string s = Path.Combine(Folder, infile);

            if (!File.Exists(s) && !Directory.Exists(s))
            {
                AGPVars.STATUS.CloseStatus();
                return string.Empty;
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Maps a configured output folder to a full path. Names starting with a tilde and a slash
        /// are placed under AppRootFolder, everything else under Destination, and forward slashes
        /// become backslashes. For ~/js and app.js the result is ProperFolderName of AppRootFolder,
        /// then ProperFolderName of js, then app.js.
        /// </summary>
        private string OutDSN (string outfolder, string outfile = "", bool testrun = false)
        {
            string folder = string.Empty;
            string subfolder = string.Empty;
            if (outfolder.StartsWith ("~\\") || outfolder.StartsWith ("~/"))
            {
                folder = common.ProperFolderName (Project.AppRootFolder);
                subfolder = outfolder.Substring (2);
            }
            else
            {
                folder = common.ProperFolderName (Project.Destination);
                subfolder = outfolder;
            }
            subfolder = subfolder.Replace ("/", "\\");

            string s = folder;
            // The subfolder is created only when one was given and this is not a test run. An
            // empty subfolder returns the base folder plus the file name, with no folder created.
            if (subfolder != "")
            {
                s += common.ProperFolderName (subfolder);
                if (!testrun)
                {
                    common.ForceFolder (s);
                }
            }
            return s + outfile;
        }

        /// <summary>
        /// Generates one output script for a control. Without sessions, the whole template text
        /// goes through CreateScript. With sessions, each is handled in order: key sessions take a
        /// named section when their condition holds, and include sessions emit an include
        /// directive. The collected pieces are then wrapped in an exported function and saved to
        /// outfile.
        /// </summary>
        private void MergePhase (AGPControl Ctrl, string outfile)
        {
            string content = GetFileContent(Ctrl.CtrlIFiles, Ctrl.CtrlExt);
            // The array index and both lists are shared with CreateScript and must be reset here.
            // Otherwise pieces from the previous output file would be written again into this one.
            iArIdx = 0;
            objContent.Clear ();
            objScript.Clear ();

            if (Ctrl.SessionCount <= 0)
            {
                AGPVars.STATUS.Refresh();
                CreateScript(content);
                // On a parser error, the raw template text plus the error is saved to outfile, the
                // error is prefixed with the input file names, and no function is written.
                if (!String.IsNullOrEmpty(Project.ProjErr))
                {
                    content = content + Project.ProjErr + "\r\n";
                    SaveDataToFile(outfile, content, false);
                    Project.ProjErr = Ctrl.CtrlIFiles + ": " + Project.ProjErr;
                    return;
                }
            }
            else
            {
                for (int i = 0; i < Ctrl.SessionCount; i++ )
                {
                    AGPSession Session = Ctrl.SessionList.ElementAt(i);
                    AGPVars.STATUS.Refresh();

                    String SessContent = String.Empty;
                    String SessFile = String.Empty;
                    // A key session whose condition fails, or a session of any other type, yields
                    // empty text, but its start and end marker comments are still added.
                    if (Session.SessType == "key" && CheckCond(Session.SessCond))
                    {
                        if (!String.IsNullOrEmpty(Session.SessIFile))
                        {
                            SessFile = Session.SessIFile;
                            SessContent = AGPParser.GetSession(SessFile, Session.SessValue);
                        }
                        else
                        {
                            // With no session file given, the section is taken from the control's
                            // own template files. CurrentFolder is first pointed at the template
                            // folder for the control's extension.
                            AGPVars.CurrentFolder = common.GetCurrentTemplateFolder (Ctrl.CtrlExt);
                            SessFile = Ctrl.CtrlIFiles;
                            SessContent = AGPParser.GetSession(SessFile, Session.SessValue);
                        }
                    }
                    else if (Session.SessType == "include")
                    {
                        // An include session becomes a template directive that calls IncludeFile
                        // on the system object with the session value and parameter. CreateScript
                        // then parses it like any other template text.
                        SessContent = "<!--##=" + AGPVars.SystemObjectName + ".IncludeFile(\"" + Session.SessValue + "\",\"" + Session.SessParm + "\")##-->\r\n";
                    }
                    objScript.Add("// *** Start Session " + Session.SessValue + " (" + Session.SessType + ", " + DateTime.Now.ToString() + ")\r\n");
                    AGPVars.STATUS.Refresh();
                    CreateScript(SessContent);
                    objScript.Add ("// *** End Session " + Session.SessValue + " (" + Session.SessType + ", " + DateTime.Now.ToString () + ")\r\n");

                    // A session error saves the script gathered so far plus the error, prefixes
                    // the error with that session's file name, and stops, so later sessions are
                    // not run.
                    if (!String.IsNullOrEmpty(Project.ProjErr))
                    {
                        objScript.Add ( Project.ProjErr + "\r\n");
                        SessContent = String.Join ("", objScript.ToArray());
                        SaveDataToFile(outfile, SessContent, false);
                        Project.ProjErr = SessFile + ": " + Project.ProjErr;
                        return;
                    }
                    // script_cnt counts processed sessions and is not reset in this method.
                    script_cnt = script_cnt + 1;
                }
                AGPVars.STATUS.Refresh();
            }

            string sFuncName = ScriptFunctionName(Ctrl);

            // The generated function declares the array, assigns every element from objContent
            // first, then runs the objScript statements that append them in template order, and
            // returns the built string.
            objScriptOut.Clear();
            objScriptOut.Add("function " + sFuncName + "() {\r\n");
            objScriptOut.Add("try {\r\n");
            objScriptOut.Add("var " + sArName + " = new Array();\r\n");
            objScriptOut.Add("var ewSB = new " + AGPVars.StringBuilderName + "();\r\n");
            objScriptOut.Add (String.Join (String.Empty, objContent.ToArray()) + "\r\n");
            objScriptOut.Add (String.Join (String.Empty, objScript.ToArray()) + "\r\n");
            objScriptOut.Add("return ewSB.ToString();\r\n");
            // Inside the generated script, an error is logged and process.exit(1) ends the Node.js
            // process with a failing exit code.
            objScriptOut.Add("} catch (err) {\r\n");
            objScriptOut.Add("console.log(err);\r\n");
            objScriptOut.Add("process.exit(1);\r\n");
            objScriptOut.Add("return null;\r\n");
            objScriptOut.Add("}\r\n");            
            objScriptOut.Add("}\r\n");
            objScriptOut.Add("module.exports = " + sFuncName + ";\r\n");

            string sContent = string.Join ( string.Empty, objScriptOut.ToArray());
            SaveDataToFile (outfile, sContent, false);
        }

        /// <summary>
        /// Makes the generated function's name from ewEx, the control ID and the tag extension.
        /// Dots are replaced because they cannot appear in a JavaScript identifier, so ID
        /// web.config with no extension gives ewExweb_config.
        /// </summary>
        private string ScriptFunctionName(AGPControl Ctrl)
        {
            string sStrPrefix = "ewEx";
            string sTheStr = sStrPrefix + Ctrl.CtrlID + Ctrl.CtrlTagExt;
            return sTheStr.Replace(".", "_");
        }

        /// <summary>
        /// Converts parsed template blocks into JavaScript lines appended to the shared lists.
        /// Literal text goes into numbered array elements in objContent, with matching append
        /// statements in objScript. Script blocks are copied as they are, and function and language
        /// blocks become append calls. A parser error leaves both lists unchanged.
        /// </summary>
        private void CreateScript (string sSrc)
        {
            string s = string.Empty;
            sArName = "ewAr";
            string ewIndent = "dbam.indentWrk";

            string sxBegin = "[";
            string sxEnd = "]";

            string sStmntEnd = ";";
            // sQuote holds a backslash followed by a double quote. For a language block named
            // Title, the emitted call therefore appends the text Title surrounded by double quote
            // characters.
            string sQuote = "\\\"";
            string sSpCmd = "+";
            string sCrLf = "\"\\r\\n\"";

            AGPParser objPrsr = new AGPParser();
            objPrsr.Parse(sSrc);
            if (!String.IsNullOrEmpty(AGPVars.PROJ.ProjErr))
            {
                return;
            }

            // Blocks are numbered from 1. BlockID is set before BlockType, BlockValue, BlockName
            // and BlockIndent are read, so that those values describe block i.
            for (int i = 1; i <= objPrsr.Count; i++)
            {
                // Application.DoEvents lets the window process its messages while long templates
                // are converted.
                Application.DoEvents();
                objPrsr.BlockID = i;
                switch (objPrsr.BlockType)
                {
                    case AGPParser.AGBlockType.Content:
                        s = objPrsr.BlockValue;
                        List<string> ar = AGPVars.ContentString(s, string.Empty);
                        foreach (var v in ar)
                        {
                            // iArIdx is incremented before use and reset only by MergePhase, so
                            // indexes start at 1 and keep rising across sessions. A first block
                            // split into two pieces uses ewAr[1] and ewAr[2], and the next content
                            // block continues at ewAr[3].
                            iArIdx = iArIdx + 1;
                            objContent.Add(sArName + sxBegin + iArIdx.ToString() + sxEnd + " = " + v + sStmntEnd + "\r\n");
                            objScript.Add("ewSB.Append(" + sArName + sxBegin + iArIdx.ToString() + sxEnd + ")" + sStmntEnd + "\r\n");
                        }
                        break;
                    case AGPParser.AGBlockType.Script:
                        s = objPrsr.BlockValue;
                        objScript.Add (s + "\r\n");
                        break;
                    case AGPParser.AGBlockType.Function:
                    case AGPParser.AGBlockType.FunctionIndent:
                        // An indented function block first stores the block's indent in
                        // dbam.indentWrk and appends a line break followed by that indent. It then
                        // appends the block's expression like a plain function block.
                        if (objPrsr.BlockType == AGPParser.AGBlockType.FunctionIndent)
                        {
                            s = ewIndent + " = \"" + objPrsr.BlockIndent + "\"" + sStmntEnd;
                            objScript.Add (s + "\r\n");
                            objScript.Add ("ewSB.Append(" + sCrLf + sSpCmd + ewIndent + ")" + sStmntEnd + "\r\n");
                        }
                        s = objPrsr.BlockName;
                        objScript.Add("ewSB.Append(" + s + ")" + sStmntEnd + "\r\n");
                        break;
                    case AGPParser.AGBlockType.Language:
                        s = objPrsr.BlockName;
                        s = sQuote + s + sQuote;
                        objScript.Add("ewSB.Append(\"" + s + "\")" + sStmntEnd + "\r\n");
                        break;
                }
            }
        }

        /// <summary>
        /// Joins the listed template files in order, with nothing between them. Names are
        /// trimmed, and names that are missing or are folders are skipped.
        /// </summary>
        private string GetFileContent(string filelist, string sExtension)
        {
            // CurrentFolder is switched to the template folder for the extension and stays set
            // after return. Each name that is not found also makes indsn close the status window.
            AGPVars.CurrentFolder = common.GetCurrentTemplateFolder (sExtension);
            string[] ar = { filelist };
            if (filelist.IndexOf(",") >= 0)
            {
                ar = filelist.Split(',');
            }

            string content = String.Empty;
            foreach (var filename in ar)
            {
                string sInputFilePath = indsn( AGPVars.CurrentFolder, filename.Trim());
                if (!String.IsNullOrEmpty(sInputFilePath))
                {
                    if (File.Exists(sInputFilePath))
                    {
                        content = content + common.LoadFile(sInputFilePath);
                    }
                }
            }

            return content;
        }

        /******************************************************************
        *				GENERATING SCRIPTS
        ******************************************************************/
        private void UpdateProgress ()
        {
            // Adds one to the shared generated-file counter.
            AGPVars.gen_count = AGPVars.gen_count + 1;
        }

        public void BringToFront()
        {
            AGPVars.STATUS.BringStatusToFront();
        }

        private XmlDocument m_extXml = new XmlDocument();
        private void LoadTableVariables (AGPTable Tbl)
        {
            if (Tbl == null)
            {
                return;
            }

            string TblName = Tbl.TblName;
            string sCaption = Tbl.TblCaption;
            string sTblType = Tbl.TblType;
            string sPrvId = Tbl.TblVar;

            string sTblVar = sPrvId;
            string sTblFilter = Tbl.TblFilter;
            string sTblKey = Tbl.TblKey;
        }

        private void SetTableKey ()
        {
            // Lets every table recompute its key through SetTblKey.
            foreach (AGPTable Tbl in Project.DB._Tables) {
                Tbl.SetTblKey ();
            }
        }

        /// <summary>
        /// Marks each field of the named table as a primary key exactly when its name appears in
        /// TblKey, which holds one field name per CRLF-separated line; a key of id and code marks
        /// those two fields. Matching is case-sensitive, a null key clears every flag, and an
        /// unknown table changes nothing.
        /// </summary>
        private void SetFldFromTblKey(string TblName)
        {
            AGPTable objTable = Project.DB.TableItem(TblName);
            if (objTable != null)
            {
                string sTblKey = objTable.TblKey ?? String.Empty;
                List<string> aTblKey = sTblKey.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                foreach (var objField in objTable._Fields)
                {
                    objField.FldIsPrimaryKey = aTblKey.Contains(objField.FldName);
                }
            }
        }

        private List<string> objNodeJsScript = new List<string>();
        private List<string> ExceptionFileList = new List<string>();
        private List<string> objNodeJsBatchScript = new List<string>();
        /// <summary>
        /// Holds one sync entry as plain strings: the action, item type, table and field names, a
        /// message, and new table and field names, all starting empty.
        /// </summary>
        private class AGSyncItem
        {
            public string ItemAction = string.Empty;
            public string ItemType = string.Empty;
            public string ItemTableName = string.Empty;
            public string ItemFieldName = string.Empty;
            public string ItemMessage = string.Empty;
            public string ItemNewTableName = string.Empty;
            public string ItemNewFieldName = string.Empty;
        };
        private List<AGSyncItem> SyncList = new List<AGSyncItem>();

        private string sDBConnStr = "";
        private Object sDb = null;
        private Object sHost = null;
        private Object sPass = null;
        private Object sUser = null;
        private string sPort = "";
        private string sDefaultUrl = "";
        private string sDefaultPage = "";
        private string sDefaultExt = "";
        private string sUserfile = "";

        /// <summary>
        /// These fields are shared between MergePhase and CreateScript: the array name, the last
        /// array index used, the element assignments, the append statements and the final function
        /// text.
        /// </summary>
        private string sArName = "";
        private int iArIdx = 0;
        private List<string> objContent = new List<string>();
        private List<string> objScript = new List<string>();
        private List<string> objScriptOut = new List<string>();
        /// <summary>
        /// script_cnt is incremented for each processed session in MergePhase.
        /// </summary>
        private int script_cnt = 0;
        private int script_cnt_all = 0;
        private int gen_file_count = 0;

        public int lhWnd = 0;
        private Unzip m_cUnzip = null;
        private string sKeywordFile = "";
        private int m_JSCount = 0;
        private AGJSCtrl[] m_JSCtrl = null;
        private List<string> FileCacheList = new List<string>();
        
        /// <summary>
        /// Copies static assets for each copy-type control whose condition holds and whose
        /// ControlList entry, if any, is flagged for generation, and returns how many controls
        /// qualified. A test run only counts them. The method returns 0 as soon as the status
        /// window reports cancellation.
        /// </summary>
        private int CopySource (bool testrun, int totalcnt = 0)
        {
            int iGen = 0;
            for (int iCnt = 1; iCnt <= Project.ControlCount; iCnt++)
            {
                AGPControl Ctrl = Project.ControlItem(iCnt);

                // This type test is case-sensitive, unlike the comparisons in GenOtherScript and
                // GetFileNameByCtrl.
                if (Ctrl.CtrlType != "copy") {
                    continue;
                }

                bool blnOutput = this.CheckCond(Ctrl.CtrlCond);
                if (blnOutput)
                {
                    // A ControlList entry overrides the condition with its generate flag. A
                    // control with no entry keeps the condition's result.
                    if (Project.ControlList.ItemExist (Ctrl.CtrlID)) {
                        blnOutput = Project.ControlList.Item(Ctrl.CtrlID).ItemGen;
                    }
                }
                if (!blnOutput)
                {
                    continue;
                }
                iGen = iGen + 1;
                if (testrun)
                {
                } else {
                    AGPVars.CurrentFolder = common.GetCurrentTemplateFolder(Ctrl.CtrlExt);
                    // Percent done is the qualifying count over totalcnt, rounded, so the 3rd of
                    // 12 shows 25. totalcnt must be positive on a real run, because zero makes the
                    // division infinite and Convert.ToInt32 then throws.
                    this.ShowProgress(Convert.ToInt32(Math.Round((double)(iGen * 100) / (double)(totalcnt))));
                    string sCopyFolder = Ctrl.CtrlIFolder.Trim ();
                    // A trailing slash is trimmed from this folder name, which is used only in
                    // status messages.
                    if (sCopyFolder.EndsWith ("\\") || sCopyFolder.EndsWith ("/")) {
                        sCopyFolder = sCopyFolder.Substring(0, sCopyFolder.Length - 1);
                    }

                    if (!String.IsNullOrEmpty(Ctrl.CtrlIFiles))
                    {
                        string sInputFilePath = this.indsn(AGPVars.CurrentFolder, Ctrl.CtrlIFolder);
                        string sOutputFolder = this.GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
                        // The wildcard *.* replaces the top-level files of the output folder with
                        // the top-level files of the input folder; subfolders are neither cleared
                        // nor copied. A failed delete is reported and the copy still goes on.
                        if (Ctrl.CtrlIFiles == "*.*")
                        {
                            if (AGPVars.STATUS.StatusIsCancelled())
                            {
                                return 0;
                            }
                            AGPVars.STATUS.SendMessage("Copying files from folder " + sCopyFolder + "...\r\n");
                            string sOutputFolderPath = this.OutDSN(sOutputFolder, string.Empty, testrun);
                            if (Directory.Exists(sOutputFolderPath))
                            {
                                try
                                {
                                    foreach (string filename in Directory.GetFiles(sOutputFolderPath)) {
                                        File.Delete(filename);
                                    }
                                }
                                catch (System.Exception e) {
                                    AGPVars.STATUS.SendMessage("Deleting files from folder " + sCopyFolder + " failed: " + e.Message + "\r\n", true);
                                }
                            }
                            else {
                                common.ForceFolder(sOutputFolderPath);
                            }
                            if (Directory.Exists(sInputFilePath)) {
                                foreach (string filepath in Directory.GetFiles(sInputFilePath))
                                {
                                    File.Copy(filepath, Path.Combine (sOutputFolderPath, Path.GetFileName (filepath)), true);
                                }
                            }
                        }
                        else if (Ctrl.CtrlIFiles == "*")
                        {
                            // Copy a Folder
                            if (AGPVars.STATUS.StatusIsCancelled())
                            {
                                return 0;
                            }
                            // A single * copies the whole input folder tree through
                            // CopyAllFilesAndFolders, merging it into the output folder without
                            // clearing it. The trailing backslash is removed from the target
                            // first.
                            AGPVars.STATUS.SendMessage ("Copying folder " + sCopyFolder + "...\r\n");
                            string sOutputFolderPath = this.OutDSN(sOutputFolder, string.Empty, testrun);
                            if (sOutputFolderPath.EndsWith("\\")) {
                                sOutputFolderPath = sOutputFolderPath.Substring(0, sOutputFolderPath.Length - 1);
                            }
                            if (Directory.Exists(sInputFilePath)) {
                                CopyAllFilesAndFolders(sInputFilePath, sOutputFolderPath);
                            }
                        }
                        else
                        {
                            // Any other value is a comma-separated list of files relative to the
                            // input folder, and names that are not found are skipped.
                            string[] aCopyFiles = Ctrl.CtrlIFiles.Split(new char[] { ',' } );
                            foreach (var fn in aCopyFiles)
                            {
                                string filepath = this.indsn(sInputFilePath, fn.Trim());
                                string ofn = fn.Trim();
                                // When an output folder is configured, slashes become backslashes
                                // and the name is reduced through common.GetFileName. Otherwise
                                // the name is kept as listed, so a relative path stays a path
                                // under Destination.
                                if (Ctrl.CtrlOFolderID != string.Empty || Ctrl.CtrlOFolder != string.Empty)
                                {
                                    ofn = ofn.Replace("/", "\\");
                                    ofn = common.GetFileName(ofn);
                                }
                                if (!String.IsNullOrEmpty(filepath))
                                {
                                    string OutFileName = ofn;
                                    // Renaming through CtrlOFile applies only when the list holds
                                    // a single file.
                                    if (aCopyFiles.Length == 1)
                                    {
                                        if (!String.IsNullOrEmpty(Ctrl.CtrlOFile))
                                        {
                                            OutFileName = GetFileNameByCtrl(Ctrl);
                                        }
                                    }
                                    sOutputFolder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
                                    string sOutputFile = OutDSN(sOutputFolder, OutFileName, testrun);
                                    // The destination is recorded on the ControlList entry for
                                    // every file, so with several files it ends up holding the
                                    // last one.
                                    if (Project.ControlList.ItemExist(Ctrl.CtrlID)) {
                                        Project.ControlList.Item(Ctrl.CtrlID).ItemDest = sOutputFile;
                                    }
                                    bool bOverwrite = Ctrl.CtrlOverwrite;
                                    // An existing target is replaced only when the control allows
                                    // overwriting. The existing file is deleted before File.Copy,
                                    // and a failure is reported before the next file is tried.
                                    if (this.OutputFile(sOutputFile, bOverwrite, false, testrun))
                                    {
                                        if (AGPVars.STATUS.StatusIsCancelled())
                                        {
                                            return 0;
                                        }
                                        AGPVars.STATUS.SendMessage ("Copying file " + fn + "...\r\n");
                                        try
                                        {
                                            if (File.Exists(sOutputFile)) {
                                                File.Delete(sOutputFile);
                                            }
                                            File.Copy(filepath, sOutputFile, true);
                                        }
                                        catch ( System.Exception e)
                                        {
                                            AGPVars.STATUS.SendMessage ("Copying file " + fn + " failed:" + e.Message + "\r\n", true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (!String.IsNullOrEmpty(Ctrl.CtrlIFolder))
                    {
                        // With no file list, the input folder is copied as a whole to the
                        // configured output folder, or, when none is set, to the same relative
                        // path under Destination. Trailing slashes are removed from both paths,
                        // and an existing target is left alone unless overwriting is allowed.
                        string sInputFolder = this.indsn(AGPVars.CurrentFolder, Ctrl.CtrlIFolder);
                        if (!String.IsNullOrEmpty(sInputFolder))
                        {
                            string sOutputFolder = string.Empty;
                            if (!String.IsNullOrEmpty(Ctrl.CtrlOFolderID) || !String.IsNullOrEmpty(Ctrl.CtrlOFolder))
                            {
                                string of = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
                                sOutputFolder = OutDSN(of, string.Empty, testrun);
                            }
                            else
                            {
                                sOutputFolder = OutDSN(Ctrl.CtrlIFolder, string.Empty, testrun);
                            }

                            if (sInputFolder.EndsWith("\\") || sInputFolder.EndsWith("/")) {
                                sInputFolder = sInputFolder.Substring(0, sInputFolder.Length - 1);
                            }
                            if (sOutputFolder.EndsWith("\\") || sOutputFolder.EndsWith("/")) {
                                sOutputFolder = sOutputFolder.Substring(0, sOutputFolder.Length - 1);
                            }
                            bool bOverwrite = Ctrl.CtrlOverwrite;
                            if (this.OutputFolder(sOutputFolder, bOverwrite, false, testrun)) {
                                if (AGPVars.STATUS.StatusIsCancelled())
                                {
                                    return 0;
                                }
                                AGPVars.STATUS.SendMessage("Copying folder " + sCopyFolder + "...\r\n");
                                CopyAllFilesAndFolders(sInputFolder, sOutputFolder);
                            }
                        }
                    }
                }
            }
            return iGen;
        }

        /// <summary>
        /// Sends the percentage wrapped in ANSI escape codes that show it in green and then reset
        /// the colour.
        /// </summary>
        private void ShowProgress (int pct)
        {
            AGPVars.STATUS.SendMessage (String.Format ("\x1b[32m{0}%\x1b[0m", pct.ToString()));
        }

        /// <summary>
        /// Copies a folder's files and, when copySubDirs is set, its subfolders recursively,
        /// creating target folders as needed and overwriting files. A missing source or a failed
        /// create or copy sets Project.ProjErr and stops only the current folder level. The
        /// caller's loop goes on with the remaining subfolders, and a later error replaces the
        /// message.
        /// </summary>
        private void CopyAllFilesAndFolders ( string infolder, string outfolder, bool copySubDirs = true)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(infolder);
            if (!dir.Exists)
            {
                Project.ProjErr = "Copy folder " + infolder + " failed. Folder not exists.";
                return;
            }

            // The subfolder list is read before the destination is created, so a destination made
            // here inside the source is not copied into itself at this level.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(outfolder))
            {
                try
                {
                    Directory.CreateDirectory(outfolder);
                }
                catch (UnauthorizedAccessException e)
                {
                    Project.ProjErr = "Create directory " + outfolder + " failed. UnauthorizedAccessException: " + e.Message;
                    return;
                }
                catch (IOException e)
                {
                    Project.ProjErr = "Create directory " + outfolder + " failed. IOException: " + e.Message;
                    return;
                }
                catch (System.Exception e)
                {
                    Project.ProjErr = "Create directory " + outfolder + " failed. Exception: " + e.Message;
                    return;
                }
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(outfolder, file.Name);
                try
                {
                    file.CopyTo(temppath, true);
                }
                catch (UnauthorizedAccessException e)
                {
                    Project.ProjErr = "Copy file to " + temppath + " failed. UnauthorizedAccessException: " + e.Message;
                    return;
                }
                catch (IOException e)
                {
                    Project.ProjErr = "Copy file to " + temppath + " failed. IOException: " + e.Message;
                    return;
                }
                catch (System.Exception e)
                {
                    Project.ProjErr = "Copy file to " + temppath + " failed. Exception: " + e.Message;
                    return;
                }
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(outfolder, subdir.Name);
                    CopyAllFilesAndFolders(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        
        /// <summary>
        /// Walks the controls whose type is in the comma-separated CtrlType list, ignoring case,
        /// whose condition holds, and whose ControlList entry allows generation. A test run records
        /// each destination and counts it. A real run records destinations only for system controls
        /// and counts nothing, so it returns 0.
        /// </summary>
        private int GenOtherScript (bool testrun, string CtrlType, bool Overwrite)
        {
            string OutFile;
            bool blnOutput;
            int iGen = 0;
            string[] aCtrl = CtrlType.Split(new char[] { ',' });
            for (int iCnt = 1; iCnt <= Project.ControlCount; iCnt++)
            {
                AGPControl oCtrl = Project.ControlItem(iCnt);

                blnOutput = false;
                foreach (var ct in aCtrl) {
                    if (ct.ToLowerInvariant() == oCtrl.CtrlType.ToLowerInvariant()) {
                        blnOutput = true;
                        break;
                    }
                }
                if (blnOutput) {
                    blnOutput = CheckCond(oCtrl.CtrlCond);
                }
                if (blnOutput) {
                    string sCtrlItemId = CtrlItemId(oCtrl);
                    // The generate flag is looked up by CtrlItemId, while the destination below is
                    // stored under the plain CtrlID.
                    if (Project.ControlList.ItemExist(sCtrlItemId))
                    {
                        blnOutput = Project.ControlList.Item(sCtrlItemId).ItemGen;
                    }
                }
                if (blnOutput) {
                    if (testrun) {
                        OutFile = GetFileNameByCtrl(oCtrl);
                        string sOutputFolder = GetFolder(oCtrl.CtrlOFolderID, oCtrl.CtrlOFolder);
                        string sOutputFile = OutDSN(sOutputFolder, OutFile, testrun);
                        if (Project.ControlList.ItemExist(oCtrl.CtrlID)) {
                            Project.ControlList.Item(oCtrl.CtrlID).ItemDest = sOutputFile;
                        }
                        // OutputFile always answers true in a test run, so every qualifying
                        // control is counted.
                        if (OutputFile(sOutputFile, true, true, testrun)) {
                            iGen = iGen + 1;
                        }
                    } else {
                        if (oCtrl.CtrlType == "system")
                        {
                            string sOutFile = GetFileNameByCtrl(oCtrl);
                            {
                                string sOutputFolder = GetFolder(oCtrl.CtrlOFolderID, oCtrl.CtrlOFolder);
                                string sOutputFile = OutDSN(sOutputFolder, sOutFile, testrun);
                                if (Project.ControlList.ItemExist(oCtrl.CtrlID)) {
                                    Project.ControlList.Item(oCtrl.CtrlID).ItemDest = sOutputFile;
                                }
                            }
                        }
                    }
                }
            }

            return iGen;
        }

        /// <summary>
        /// Decides whether a file may be written. The answer is true in a test run or when the file
        /// is missing, and otherwise true only if overwriting is allowed. If the existence check
        /// throws, the answer is true.
        /// </summary>
        private bool OutputFile(string FileName, bool Overwrite, bool prompt, bool testrun)
        {
            try
            {
                if (testrun) {
                    return true;
                }
                if (!File.Exists(FileName)) {
                    return true;
                }
                if (!(Overwrite)) {
                    return false;
                }
                return true;
            }
            catch (System.Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Applies the same decision as OutputFile to a folder's existence.
        /// </summary>
        private bool OutputFolder(string foldername, bool Overwrite, bool prompt, bool testrun)
        {
            try
            {
                if (testrun) {
                    return true;
                }
                if (!Directory.Exists(foldername)) {
                    return true;
                }
                if (!(Overwrite)) {
                    return false;
                }
                return true;
            }
            catch (System.Exception)
            {
                return true;
            }
        }
    }
}
