/*
 * Turns the loaded project and its template into Node.js scripts that are later run to produce the
 * output files, and saves project settings back to the registry. GenScript checks the database and
 * the template's control file and refreshes the generation cache. It merges the enabled
 * extensions, writes the project JSON and builds two script buffers: objNodeJsScript for ordinary
 * controls and objNodeJsBatchScript for batch controls. SetupNodeJsScript fills the main buffer's
 * header, ScriptFileName names every cache file, and RunCacheScript later runs the saved batch
 * script first and the main script second with node. ParseBatchParms expands brace placeholders in
 * batch commands.
 */
using Microsoft.Win32;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;



namespace DORLERO
{
    public partial class AGP
    {
        /// <summary>
        /// Only registry values that already exist are refreshed: each value name under the Project
        /// (and, with a database loaded, Database) settings key is looked up as a public property
        /// of the matching object, and the property's current value is written back under the same
        /// name and registry kind.
        /// </summary>
        public void SaveDefault()
        {
            //Save setting values defined by External
            RegistryKey reg_key = Registry.CurrentUser;
            // The key is relative to HKEY_CURRENT_USER; if it is missing, OpenSubKey returns null
            // and the whole Project block is skipped.
            string key = common.reg_Section_Settings + "\\" + "Project";
            RegistryKey subkey = reg_key.OpenSubKey(key);
            if (subkey != null)
            {
                foreach (string keyname in subkey.GetValueNames())
                {
                    object value = subkey.GetValue(keyname);
                    RegistryValueKind valuekind = subkey.GetValueKind(keyname);
                    // GetProperty is case-sensitive, so a value name that differs from a property
                    // only in case is not written.
                    PropertyInfo pi = Project.GetType().GetProperty(keyname);
                    if (pi != null)
                    {
                        object pivalue = pi.GetValue(Project, null);
                        // A property that holds null is skipped, so the old registry value stays
                        // as it was.
                        if (pivalue != null) common.SaveRegValue("HKCU", key, keyname, valuekind, pivalue);
                    }
                }
                subkey.Close();
            }
            // The Database block runs only when DBCnt is non-zero, because it reads from
            // Project.DB.
            if (DBCnt != 0)
            {
                key = common.reg_Section_Settings + "\\" + "Database";
                subkey = reg_key.OpenSubKey(key);
                if (subkey != null)
                {
                    foreach (string keyname in subkey.GetValueNames())
                    {
                        object value = subkey.GetValue(keyname);
                        RegistryValueKind valuekind = subkey.GetValueKind(keyname);
                        PropertyInfo pi = Project.DB.GetType().GetProperty(keyname);
                        if (pi != null)
                        {
                            object pivalue = pi.GetValue(Project.DB, null);
                            if (pivalue != null) common.SaveRegValue("HKCU", key, keyname, valuekind, pivalue);
                        }

                    }
                    subkey.Close();
                }
            }
            // This writes the sUserfile member of this class; the local of the same name in
            // SetupNodeJsScript is a separate variable.
            common.SaveRegValue("HKCU", common.reg_Section_Settings_General, "UserCode", RegistryValueKind.String, sUserfile);
        }

        #region Dynamic Generating Functions

        /// <summary>
        /// Gives the operator choices for a search field as CRLF-separated lines, headed by a "USER
        /// SELECT" line.
        /// </summary>
        public string FldSrchOprs(int ftype)
        {
            string sNewLine = "\r\n";
            return "USER SELECT" + sNewLine + FldSrchOprsList(ftype);
        }

        /// <summary>
        /// The operators depend on the mapped field type. DateTime gives only "=" and "&lt;&gt;".
        /// String gives those plus the comparisons, BETWEEN, LIKE, NOT LIKE and STARTS WITH. Any
        /// other type gets "=", "&lt;&gt;" and the comparisons with BETWEEN.
        /// </summary>
        private string FldSrchOprsList(int ftype)
        {
            string sNewLine = "\r\n";
            string sOperators = "=" + sNewLine + "<>";
            string sCompareOperators = "<" + sNewLine + "<=" + sNewLine + ">" + sNewLine + ">=" + sNewLine + "BETWEEN";
            string sLikeOperators = "LIKE" + sNewLine + "NOT LIKE" + sNewLine + "STARTS WITH";

            // GetFieldType turns the raw ftype into an eDBFldType value before the comparison.
            if (AGPVars.GetFieldType(ftype) == (int)AGPVars.eDBFldType.DateTime)
            {
            }
            else if (AGPVars.GetFieldType(ftype) == (int)AGPVars.eDBFldType.String)
            {
                sOperators = sOperators + sNewLine + sCompareOperators + sNewLine + sLikeOperators;
            }
            else
            {
                sOperators = sOperators + sNewLine + sCompareOperators;
            }
            return sOperators;
        }

        void SetDefaultLogo()
        {
        }

        #endregion Dynamic Generating Functions

        #region Script Gen Functions

        /// <summary>
        /// Returns the full path of the main generated script in the cache folder, or an empty
        /// string. On a checked failure Project.ProjErr holds the reason. A cancel from the status
        /// window also returns empty, but may leave ProjErr empty. The steps run in a fixed order:
        /// validate the DB, load the template, check the cache and versions, merge extensions,
        /// write the JSON, build the script buffers, create per-control caches and save the
        /// scripts.
        /// </summary>
        public string GenScript()
        {

            #region INITIALIZE

            //Check Database loaded
            if (Project.DB == null)
            {
                Project.ProjErr = "Database not loaded. Generation aborted.";
                return string.Empty;
            }
            //Check table(s) available
            else if (Project.DB.TableCount <= 0)
            {
                // A database with zero tables aborts before any status message, folder or cache
                // work.
                Project.ProjErr = "No tables found in the Database. Generation aborted.";
                return string.Empty;
            }

            AGPVars.STATUS.SendMessage("Initializing generation...\r\n", false);

            //Set Project Error = EMPTY, not cancelled
            Project.Cancelled = false;
            // Clearing ProjErr here matters, because later checkpoints treat any non-empty ProjErr
            // as a reason to stop.
            Project.ProjErr = string.Empty;

            bool bGitSource = common.UseGitSource();

            //Load template default value
            string CurrTmpl = LoadTemplateDefault(Project.Template);
            // The cache is keyed by the template's file name without extension, so every project
            // using the same template shares one cache folder.
            string sTmplName = common.GetFileNameWithoutExtension(CurrTmpl);

            //Load generation cache
            Project.GenCache = new AGPCache(sTmplName);

            //Check for template folder
            AGPVars.TemplateFolder = GetTemplateFolder(CurrTmpl, "Script", false, true, !AGPVars.p_bKeep, bGitSource);
            // GetTemplateFolder returns an empty string when the script folder cannot be made, and
            // generation stops here.
            if (string.IsNullOrEmpty(AGPVars.TemplateFolder))
            {
                Project.ProjErr = "Create script folder for " + CurrTmpl + " failed. Delete template cache and try again.";
                return string.Empty;
            }
            #region Reset cache under the certain conditions

            /*
             * Reset cache will be done under the following conditions:
             * . User selected Reset mode = YES
             * . Control file version > cache file version
             * . Differences found in any extension (including rename of extension) between project and cache
             */

            int cache_status = 0;
            // Reset is set only when the enabled extensions no longer match the cached extension
            // group. That later forces the template cache to be deleted and the extension cache
            // entries to be rewritten.
            bool Reset = false;

            //Get list of extensions in project
            List<string> extensionList = new List<string>();
            // Only enabled extensions that name a template count, so an enabled extension with an
            // empty Template does not cause a reset.
            foreach (AGPExtension eRow in Project._Extensions)
            {
                if (eRow.Enabled == true && !string.IsNullOrEmpty(eRow.Template))
                    extensionList.Add(eRow.Name);
            }

            //Determine whether project vs cache extensions are match
            if (Project.GenCache.MatchCacheGroup("extension", extensionList) == false)
            {
                // The stale extension group is removed at once, so the rebuild under Reset starts
                // from an empty group.
                Project.GenCache.DeleteCacheGroup("extension");
                Reset = true;
            }

            SaveControlList();
            SetDefaultLogo();

            #endregion Reset cache under the certain conditions

            #endregion INITIALIZE

            //Abort if user clicked ABORT button
            if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

            #region CHECK CONTROL FILE VERSION
            AGPVars.STATUS.SendMessage("Checking control file...\r\n", false);

            //read control file and update cache
            cache_status = CheckCache("control", "control", AGPVars.TemplateFolder + "\\control.xml");
            // CheckCache returns a negative value when control.xml is missing, 0 when the cached
            // copy is current, and any other value when the control file changed.
            if (cache_status < 0)
            {
                Project.ProjErr = AGPVars.ProductDispName + ": control file not found. Generation aborted.";
                return string.Empty;
            }
            bool update = cache_status != 0;
            // LoadControls fills Project.Controls and the control file metadata. The version read
            // just below comes from that metadata, so this must run first.
            if (!Project.LoadControls(AGPVars.TemplateFolder + "\\control.xml", ref Project.Controls, ref Project.ControlFileMetaData, true))
            {
                return string.Empty;
            }
            //Check version
            int check_version = CheckVersion(Project.ControlFileMetaData["version"], AGPVars.TemplateVersion);

            //Abort if Template version newer than software version
            if (check_version == 2)
            {
                // A CheckVersion result of 2 means the template is newer than this program can
                // handle.
                Project.ProjErr = AGPVars.ProductDispName + ": Template version (" + Project.ControlFileMetaData["version"] + ") newer than software version (" + AGPVars.ProductFullVersion + "). Generation aborted.";
                return string.Empty;
            }
            //Abort if Template version older than minimum required
            else if (check_version <= -1)
            {
                // A result of -1 or lower means the template is older than the minimum template
                // version.
                Project.ProjErr = AGPVars.ProductDispName + ": Template version (" + Project.ControlFileMetaData["version"] + ") older than minimum required (" + AGPVars.TemplateVersion + "). Generation aborted.";
                return string.Empty;
            }
            #endregion CHECK CONTROL FILE VERSION

            //Abort if user clicked ABORT button
            if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

            #region LOAD AND CHECK CODEBASE DEFINITION

            AGPVars.STATUS.SendMessage("Loading codebase file...\r\n", false);
            // The CodeBase registry default names a file; it is loaded only if that file exists,
            // and nothing is reported otherwise.
            string codebase = common.LoadRegDefault("CodeBase");
            if (File.Exists(codebase)) Project.CodeBase.Load(codebase);

            #endregion LOAD AND CHECK CODEBASE DEFINITION

            #region DELETE TEMPLATE CACHE

            // With p_bKeep set, the cache is only touched after a reset or a control file change.
            // Without it, the block always runs, but the inner deletion is skipped for a git
            // source unless Reset or update is true.
            if (!AGPVars.p_bKeep || Reset || update)
            {
                //Delete template cache for template/extension beginning with 2.2.0
                if (Reset || update || (AGPVars.p_bKeep == false && bGitSource == false))
                {

                    //Abort if user clicked ABORT button
                    if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

                    AGPVars.STATUS.SendMessage("Deleting template cache...\r\n", false);
                    // ExceptionFileList is passed to DelFiles as its exception list, which is why
                    // the syscode, function module and user code file names are added to it
                    // elsewhere.
                    DelFiles(Project.GenCache.CacheFolder, Project.GenCacheExt, ExceptionFileList);
                    Project.GenCache.DeleteCacheGroup(Project.GenCacheExt);
                }

                #region UPDATE EXTENSION CACHE

                //Add cache file if the extension resides in git or cache does not match project

                if (Reset)
                {
                    //Abort if user clicked ABORT button
                    if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

                    AGPVars.STATUS.SendMessage("Updating extension cache...\r\n", false);
                    // Extension cache entries are rewritten only for enabled extensions that name
                    // a template whose source still exists.
                    foreach (AGPExtension eRow in Project._Extensions)
                    {
                        if (eRow.Enabled)
                        {
                            string CurrExt = eRow.Name;
                            string sExt = eRow.Template;

                            if (!string.IsNullOrEmpty(sExt))
                            {
                                bool check = false;
                                // The source path is the extension's folder plus its template
                                // file, for example folder "C:\ext" and template "maps.zip" give
                                // "C:\ext\maps.zip".
                                sExt = common.ProperFolderName(eRow.Folder) + eRow.Template;
                                if (bGitSource)
                                {
                                    // For a git source the template is a folder named like the
                                    // file without its last extension, so "C:\ext\maps.zip" is
                                    // checked as the directory "C:\ext\maps".
                                    int pos = sExt.LastIndexOf(".");
                                    if (pos >= 0)
                                        sExt = sExt.Substring(0, pos);
                                    check = Directory.Exists(sExt);
                                }
                                else
                                {
                                    check = File.Exists(sExt);
                                }
                                if (check)
                                {
                                    // The extension's cache entry points at the checked path: the
                                    // folder for git sources, the template file otherwise.
                                    WriteCache("extension", CurrExt, sExt);
                                    WriteExtensionCache(CurrExt);
                                }
                            }
                        }
                    }
                }
                #endregion UPDATE EXTENSION CACHE

                #region UPDATE CONTROL FILE CACHE

                if (update)
                {
                    //Abort if user clicked ABORT button
                    if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

                    AGPVars.STATUS.SendMessage("Updating control file cache...\r\n", false);
                    // The control file is recorded in the cache only after it passed the version
                    // checks above.
                    WriteCache("control", "control", AGPVars.TemplateFolder + "\\control.xml");
                }

                #endregion UPDATE CONTROL FILE CACHE
            }

            #endregion DELETE TEMPLATE CACHE

            //Abort if user clicked ABORT button
            if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

            #region CHECK MASTER/DETAIL SEQUENCE
            //Check NON-DYNAMIC Sub Table
            AGPVars.STATUS.SendMessage("Checking master/detail relationship...\r\n", false);
            // CheckMasterDetailSequence can set ProjErr, which the checkpoint after the output
            // folder is created reads.
            Project.CheckMasterDetailSequence();

            #endregion CHECK MASTER/DETAIL SEQUENCE

            #region CREATE OUTPUT FOLDER

            // The destination folder is created before any script that writes into it is built.
            common.ForceFolder(Project.Destination);

            #endregion CREATE OUTPUT FOLDER

            //Abort if project error OR user clicked ABORT button
            if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

            #region OVERWRITE EXTENSION CONTROLS WITH PROJECT EXTENSION CONTROLS

            AGPVars.STATUS.SendMessage("Merging extensions...\r\n", false);
            // okExt and notokExt collect every extension that failed to merge, so the user is
            // asked once for all of them.
            bool okExt = true;
            List<string> notokExt = new List<string>();

            #region MERGE EXTENSIONS - LOOP THRU PROJECT EXTENSIONS

            foreach (AGPExtension eRow in Project._Extensions)
            {
                if (eRow.Enabled)
                {
                    string sExt = eRow.Template;
                    if (!string.IsNullOrEmpty(sExt))
                    {
                        string ext = eRow.Name;

                        //Merge extension with Project CODE
                        if (!MergeExtension(common.GetCurrentTemplateFolder(ext), ext))
                        {
                            // A failed extension is disabled and its cache entry removed, so the
                            // next run sees a changed extension list and resets.
                            eRow.Enabled = false;
                            Project.GenCache.DeleteCache("extension", ext);
                            notokExt.Add(ext);
                            okExt = false;
                        }
                    }
                }
            }

            if (!okExt)
            {
                //Prompt user whether to continue
                int result = AGPVars.STATUS.ShowQuestion("Error in loading extensions", "Extensions " + String.Join(", ", notokExt) + " are disabled due to error in loading the extensions. Do you want to continue generation?", "Yes,No");
                // Any answer other than 0 stops generation. The cache file is written first so the
                // removed extension entries persist.
                if (result != 0)
                {
                    Project.ProjErr = "Error in loading extensions. Generation aborted.";
                    Project.GenCache.WriteCacheFile();
                    Project.GenCache = null;
                    return string.Empty;
                }
            }

            #endregion MERGE EXTENSIONS - LOOP THRU PROJECT EXTENSIONS

            #endregion OVERWRITE EXTENSION CONTROLS WITH PROJECT EXTENSION CONTROLS

            #region OUTPUT INITIAL JAVASCRIPT SCRIPT

            // The JSON and copied modules go into the cache folder, next to the scripts that
            // require them with "./" paths.
            string sCacheFolder = Project.GenCache.CacheFolder;
            // With no key and the "json" extension this is the lower-case project variable plus
            // ".json", for example ProjVar "Demo" gives "demo.json". The batch header below
            // requires the same name.
            string cache_file = ScriptFileName(string.Empty, "json");

            AGPVars.STATUS.DispStatus("Generating " + cache_file + "...");

            cache_file = common.ProperFolderName(sCacheFolder) + cache_file;

            //Save project settings in json format file
            SaveToJsonFile(cache_file);

            //Copy control module(s)
            AGPVars.STATUS.DispStatus("Copying modules...");
            // ControlItem is 1-based, so the loops in this method run from 1 to ControlCount
            // inclusive.
            for (int i = 1; i <= Project.ControlCount; i++)
            {
                AGPControl tCtrl = Project.ControlItem(i);
                if (tCtrl.CtrlID != "syscode" && tCtrl.CtrlType == "function" && !string.IsNullOrEmpty(tCtrl.CtrlIFiles))
                {
                    // Function controls other than syscode have their included file copied from
                    // their own template folder into the cache, overwriting an older copy. A
                    // missing source is skipped.
                    string sSource = common.ProperFolderName(common.GetCurrentTemplateFolder(tCtrl.CtrlExt)) + tCtrl.CtrlIFiles;
                    if (File.Exists(sSource)) File.Copy(sSource, common.ProperFolderName(Project.GenCache.CacheFolder) + tCtrl.CtrlIFiles, true);
                }
            }

            #region NATIVE NODE SCRIPT/BATCH

            // Both buffers are cleared before reuse, because they are members and would otherwise
            // keep lines from an earlier run.
            objNodeJsScript.Clear();
            SetupNodeJsScript();

            string sSyscodeModule = "syscode.min.js";
            foreach (AGPControl tCtrl in Project.Controls)
            {
                if (tCtrl.CtrlID == "syscode" && !string.IsNullOrEmpty(tCtrl.CtrlIFiles))
                {
                    sSyscodeModule = tCtrl.CtrlIFiles;
                    break;
                }
            }

            // This header is counted further down by iBatchHeader. Only lines added beyond it show
            // that some batch control needs regenerating.
            objNodeJsBatchScript.Clear();
            objNodeJsBatchScript.Add("// File system\r\n");
            objNodeJsBatchScript.Add("var fs = require(\'fs\');\r\n");
            objNodeJsBatchScript.Add("// Util\r\n");
            objNodeJsBatchScript.Add("var util = require(\'util\');\r\n");
            objNodeJsBatchScript.Add("// Project json\r\n");
            // The batch script exposes the system module under AGPVars.SystemObjectName, while the
            // main script only requires it.
            objNodeJsBatchScript.Add("var json = require(\'./" + Project.ProjVar.ToLowerInvariant() + ".json\');\r\n");
            objNodeJsBatchScript.Add("// Set up global objects\r\n");
            objNodeJsBatchScript.Add("global.InstallPath = \"" + AGPVars.JsEncode2(common.GetInstallPath()) + "\";\r\n");
            objNodeJsBatchScript.Add("global.PROJ = json;\r\n");
            objNodeJsBatchScript.Add("global.DB = PROJ.DB;\r\n");
            objNodeJsBatchScript.Add("global.SETTINGS = PROJ.AppSettings;\r\n");
            objNodeJsBatchScript.Add("global.CONTROLS = json.Controls;\r\n");
            objNodeJsBatchScript.Add("// System module\r\n");
            // An empty SyscodeFileName means the system module lives under the install path.
            // Otherwise it is a file in the cache folder and is kept out of cache deletion.
            if (string.IsNullOrEmpty(AGPVars.SyscodeFileName))
            {
                objNodeJsBatchScript.Add("var " + AGPVars.SystemObjectName + " = require(global.InstallPath + \'" + AGPVars.JsEncode(AGPVars.SyscodeFile) + "\');\r\n");
            }
            else
            {
                objNodeJsBatchScript.Add("var " + AGPVars.SystemObjectName + " = require(\'./" + AGPVars.SyscodeFileName + "\');\r\n");
                if (!ExceptionFileList.Contains(AGPVars.SyscodeFileName)) ExceptionFileList.Add(AGPVars.SyscodeFileName);
            }
            #endregion NATIVE NODE SCRIPT/BATCH

            #endregion OUTPUT INITIAL JAVASCRIPT SCRIPT

            //Abort if project error OR user clicked ABORT button
            if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

            #region CtrlCreateScript

            AGPVars.STATUS.SendMessage("Validating control.xml...\r\n", false);

            // script_cnt_all reaches zero only when CtrlCreateScript returned 1 for no control,
            // and then the template loading and cache file steps below are skipped.
            script_cnt = 0;
            script_cnt_all = 0;
            FileCacheList.Clear();
            for (int ctrl_index = 1; ctrl_index <= Project.ControlCount; ctrl_index++)
            {
                AGPControl tCtrl = Project.ControlItem(ctrl_index);
                // Copy, folder, system and function controls produce no script. A result of 2 from
                // CtrlCreateScript aborts the whole generation, and 1 adds the control's session
                // count, or 1 for a control without sessions.
                if (tCtrl.CtrlType.ToLowerInvariant() != "copy" && tCtrl.CtrlType.ToLowerInvariant() != "folder" && tCtrl.CtrlType.ToLowerInvariant() != "system" && tCtrl.CtrlType.ToLowerInvariant() != "function")
                {
                    int res = CtrlCreateScript(ref tCtrl);
                    if (res == 1)
                        script_cnt_all = script_cnt_all + Math.Max(tCtrl.SessionList.Count, 1);
                    else if (res == 2)
                        return string.Empty;
                }
            }

            #endregion CtrlCreateScript

            #region OUTPUT CONTROLS SCRIPT

            // Template loading and cache files are only worked on when at least one control
            // changed, with or without sessions.
            if (script_cnt_all > 0)
            {

                //Abort if project error OR user clicked ABORT button
                if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

                #region CtrlTmplCache

                AGPVars.STATUS.SendMessage("Loading template...\r\n", false);

                // FileCache and FileCacheList are cleared again so CtrlCreateCache starts from
                // empty lists.
                Project.FileCache.Clear();
                FileCacheList.Clear();

                int rCount = 0;
                int GenCount = 0;
                // Unlike the CtrlCreateScript loop, this one includes function controls. GenCount
                // counts those that CtrlCreateCache left with CtrlGen set.
                for (int i = 1; i <= Project.ControlCount; i++)
                {
                    AGPControl tCtrl = Project.ControlItem(i);
                    if (tCtrl.CtrlType.ToLowerInvariant() != "copy" && tCtrl.CtrlType.ToLowerInvariant() != "folder" && tCtrl.CtrlType.ToLowerInvariant() != "system")
                    {

                        CtrlCreateCache(tCtrl);
                        if (tCtrl.CtrlGen) GenCount++;
                    }
                }

                #endregion CtrlTmplCache

                //Abort if project error OR user clicked ABORT button
                if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

                // ShowProgress(0) is called only when at least one control will produce a cache
                // file.
                if (GenCount > 0)
                {
                    AGPVars.STATUS.SendMessage("Creating cache files...\r\n", false);

                    ShowProgress(0);
                }

                for (int rInt = 1; rInt <= Project.ControlCount; rInt++)
                {
                    AGPControl tCtrl = Project.ControlItem(rInt);
                    if (tCtrl.CtrlType.ToLowerInvariant() != "copy" && tCtrl.CtrlType.ToLowerInvariant() != "folder" && tCtrl.CtrlType.ToLowerInvariant() != "system")
                    {
                        // DoEvents lets the status window process clicks, so a cancel can be seen
                        // by the check inside the loop.
                        System.Windows.Forms.Application.DoEvents();

                        if (tCtrl.CtrlGen)
                        {
                            rCount++;
                            // Percent is rounded from the number done so far, for example 3 of 8
                            // gives 38. GenCount is above zero whenever this runs, because only
                            // CtrlGen controls reach this line.
                            ShowProgress(Convert.ToInt32(Math.Round((double)rCount * 100 / GenCount)));

                            // The tag shown in messages is the control ID, with CtrlTagExt in
                            // parentheses when present, for example "list(grid)".
                            string tTag = tCtrl.CtrlID;
                            if (!string.IsNullOrEmpty(tCtrl.CtrlTagExt))
                                tTag = tTag + "(" + tCtrl.CtrlTagExt + ")";

                            //Abort if project error OR user clicked ABORT button
                            if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

                            AGPVars.STATUS.SendMessage("Creating cache file for '" + tTag + "'...\r\n", false);

                            //Output as tmp files
                            string tmp_file;

                            // MergePhase writes the control's merged template to the same
                            // temporary file name that is later required by the scripts.
                            tmp_file = GetTmpFileName(tCtrl);

                            MergePhase(tCtrl, tmp_file);
                        }
                    }
                }

                //Abort if project error OR user clicked ABORT button
                if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

                #region ADD TO GENERATED CACHE LIST ----------------------------

                AGPVars.STATUS.SendMessage("Updating cache...\r\n", false);
                // Every file in the cache folder except .xml and .txt files is recorded under the
                // GenCacheExt group with its last write time and size. The cache file is then
                // saved.
                foreach (string FilePath in Directory.GetFiles(Project.GenCache.CacheFolder))
                {
                    string FileName = common.GetFileName(FilePath);
                    string Ext = common.GetFileExtension(FilePath);

                    if (Ext.ToLowerInvariant() != "xml" && Ext.ToLowerInvariant() != "txt")
                    {
                        FileInfo f = new FileInfo(FilePath);
                        Project.GenCache.AddCache(Project.GenCacheExt, FileName, f.LastWriteTime, f.Length);
                    }
                }
                Project.GenCache.WriteCacheFile();

                #endregion ADD TO GENERATED CACHE LIST ----------------------------
            }

            #region INCLUDE CONTROL FILES IN JAVASCRIPT SCRIPT

            #region ADD BATCHES TO CONTROLS SCRIPT
            // bRegen is recomputed for each batch control. A control is regenerated when
            // ControlList does not know it, when its ItemGen is true, or when its output file is
            // missing from the cache folder.
            bool bRegen = true;
            // The number of header lines, so a larger count after the loop means at least one
            // batch control was added.
            int iBatchHeader = objNodeJsBatchScript.Count;
            for (int rInt = 1; rInt <= Project.ControlCount; rInt++)
            {
                AGPControl tCtrl = Project.ControlItem(rInt);
                if (tCtrl.CtrlType.ToLowerInvariant() != "copy" && tCtrl.CtrlType.ToLowerInvariant() != "folder" && tCtrl.CtrlType.ToLowerInvariant() != "system" && tCtrl.CtrlType.ToLowerInvariant() != "function")
                {
                    string temp_file = GetTmpFileName(tCtrl);
                    string temp_name = common.GetFileNameWithoutExtension(temp_file);
                    temp_file = common.GetFileName(temp_file);
                    if (tCtrl.CtrlType == "batch")
                    {
                        // A batch control's output is written into the cache folder under the name
                        // GetFileNameByCtrlID gives for its ID.
                        string batch_file = common.ProperFolderName(Project.GenCache.CacheFolder) + GetFileNameByCtrlID(tCtrl.CtrlID);
                        if (Project.ControlList.ItemExist(tCtrl.CtrlID))
                        {
                            bRegen = Project.ControlList.Item(tCtrl.CtrlID).ItemGen;
                            if (!File.Exists(batch_file))
                                bRegen = true;
                        }
                        else
                        {
                            bRegen = true;
                        }
                        if (bRegen)
                        {
                            string outfilename = common.GetFileName(batch_file);
                            // For each regenerated batch control the script requires its temporary
                            // module, sets global.CTRL, logs the output name and writes the
                            // module's returned text to the batch file.
                            objNodeJsBatchScript.Add("var " + temp_name + " = require('./" + temp_file + "');\r\n");
                            objNodeJsBatchScript.Add("// Set up CTRL objects\r\n");
                            objNodeJsBatchScript.Add("global.CTRL = getCtrlObj(\"" + AGPVars.JsEncode2(tCtrl.CtrlID) + "\");\r\n");
                            objNodeJsBatchScript.Add("console.log(\"Generating " + AGPVars.JsEncode2(outfilename) + "...\");\r\n");
                            // Backslashes become the platform separator; on Windows that is the
                            // backslash itself, so the path is unchanged there.
                            objNodeJsBatchScript.Add("fs.writeFileSync('" + AGPVars.JsEncode(batch_file.Replace('\\', Path.DirectorySeparatorChar)) + "', " + temp_name + "());\r\n");
                        }
                    }
                    else
                    {
                        // Non-batch controls are exposed as globals named after their temporary
                        // file, for use by the generated main script.
                        objNodeJsScript.Add("global." + temp_name + " = require('./" + temp_file + "');\r\n");
                    }
                }
            }
            #endregion ADD BATCHES TO CONTROLS SCRIPT

            #endregion INCLUDE CONTROL FILES IN JAVASCRIPT SCRIPT

            #region OUTPUT GENERATE SCRIPT
            string sFile = string.Empty;

            // Output folders are created before GenerateScript, whose error or cancel decides
            // whether the scripts are saved.
            CreateOutputFolders();
            GenerateScript(false);
            if (string.IsNullOrEmpty(Project.ProjErr) && !AGPVars.STATUS.StatusIsCancelled())
            {
                // The call that starts generation is appended last, after every module the script
                // requires.
                objNodeJsScript.Add("generateAllFiles();\r\n");

                sFile = common.ProperFolderName(Project.GenCache.CacheFolder) + ScriptFileName();
                SaveDataToFile(sFile, string.Join(string.Empty, objNodeJsScript.ToArray()), false);
                // The batch script is saved beside it while a batch control is to be made.
                string sBatchFile = common.ProperFolderName(Project.GenCache.CacheFolder) + ScriptFileName("batch");
                // If no batch control was added, any batch script left from an earlier run is
                // deleted, so RunCacheScript will not run it. File.Delete does not fail when the
                // file is absent.
                if (objNodeJsBatchScript.Count > iBatchHeader) SaveDataToFile(sBatchFile, string.Join(string.Empty, objNodeJsBatchScript.ToArray()), false);
                else File.Delete(sBatchFile);
            }

            #endregion OUTPUT GENERATE SCRIPT

            //--- Release variable memory used
            Project.GenCache = null;
            //---

            #endregion OUTPUT CONTROLS SCRIPT

            //Return JAVASCRIPT or BATCH path\file
            if (string.IsNullOrEmpty(Project.ProjErr))
            {
                // sFile is still empty when GenerateScript set an error or the user cancelled, so
                // a cancel also returns an empty string.
                return sFile;

            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the header of the main Node.js script into objNodeJsScript: the fs and util
        /// modules, the project JSON, globals, the system module, function modules and user code.
        /// It must run after Project.GenCache is set, because the user code copy goes into its
        /// folder.
        /// </summary>
        internal void SetupNodeJsScript()
        {
            bool bSkip = GetVBoolean("NodeWriteFileSync");

            // gen_file_count is reset here so each new main script starts counting from zero.
            gen_file_count = 0;

            objNodeJsScript.Add("// File system\r\n");
            objNodeJsScript.Add("var fs = require(\'fs\');\r\n");
            objNodeJsScript.Add("// Util\r\n");
            objNodeJsScript.Add("var util = require(\'util\');\r\n");
            objNodeJsScript.Add("// Project json\r\n");

            // The JSON is required by the same name SaveToJsonFile wrote it under in GenScript.
            objNodeJsScript.Add("var json = require(\'./" + ScriptFileName(string.Empty, "json") + "\');\r\n");
            objNodeJsScript.Add("// Set up global objects\r\n");
            objNodeJsScript.Add("global.InstallPath = \"" + AGPVars.JsEncode2(common.GetInstallPath()) + "\";\r\n");

            //Add git path to global
            if (common.UseGitSource())
            {
                objNodeJsScript.Add("global.GitPath = \"" + AGPVars.JsEncode2(common.GetGitPath()) + "\";\r\n");
            }

            objNodeJsScript.Add("global.PROJ = json;\r\n");
            objNodeJsScript.Add("global.DB = PROJ.DB;\r\n");
            objNodeJsScript.Add("global.CONTROLS = json.Controls;\r\n");
            objNodeJsScript.Add("// System module\r\n");
            // This mirrors the batch header: a system module from the install path when
            // SyscodeFileName is empty, otherwise a local copy kept out of cache deletion.
            if (string.IsNullOrEmpty(AGPVars.SyscodeFileName))
            {
                objNodeJsScript.Add("require(global.InstallPath + \'" + AGPVars.JsEncode(AGPVars.SyscodeFile) + "\');\r\n");
            }
            else
            {
                objNodeJsScript.Add("require(\'./" + AGPVars.SyscodeFileName + "\');\r\n");
                if (!ExceptionFileList.Contains(AGPVars.SyscodeFileName)) ExceptionFileList.Add(AGPVars.SyscodeFileName);
            }

            // The count is written as a JavaScript expression. For example, GetGenCount returning
            // 5 gives "totalFileCount = 5*2, fileCount = 0;".
            objNodeJsScript.Add("totalFileCount = " + GetGenCount() + "*2" + ", fileCount = 0;\r\n");

            #region Include Controls

            // Each function control other than syscode becomes a variable named by its CtrlID that
            // requires its copied module. Its file name is kept out of cache deletion.
            for (int i = 1; i <= Project.ControlCount; i++)
            {
                AGPControl tCtrl = Project.ControlItem(i);
                if (tCtrl.CtrlID != "syscode" && tCtrl.CtrlType == "function" && !string.IsNullOrEmpty(tCtrl.CtrlIFiles))
                {
                    objNodeJsScript.Add("var " + tCtrl.CtrlID + " = require(\'./" + tCtrl.CtrlIFiles + "\');\r\n");
                    if (!ExceptionFileList.Contains(tCtrl.CtrlIFiles)) ExceptionFileList.Add(tCtrl.CtrlIFiles);
                }
            }
            #endregion Include Controls

            #region Include UserCode

            // The UserCode registry default names a file that is copied into the cache folder and
            // required as usercode. File.Copy throws if that file does not exist.
            string sUserfile = common.LoadRegDefault("UserCode");
            if (!String.IsNullOrEmpty(sUserfile))
            {
                string FileName = common.GetFileName(sUserfile);
                if (!ExceptionFileList.Contains(FileName)) ExceptionFileList.Add(FileName);
                string cache_file = common.ProperFolderName(Project.GenCache.CacheFolder) + FileName;
                File.Copy(sUserfile, cache_file, true);
                objNodeJsScript.Add("var usercode = require(\'./" + FileName + "\');\r\n");

            }
            #endregion
        }
        #endregion Script Gen Functions

        #region Script Run Functions

        /// <summary>
        /// Builds a cache file name from the lower-case project variable, an optional key with dots
        /// turned into underscores, and an extension. For example, ProjVar "Demo" with key "batch"
        /// gives "demo_batch.js", and key "a.b" gives "demo_a_b.js".
        /// </summary>
        internal string ScriptFileName(string sKey = "", string sExt = "js")
        {
            return Project.ProjVar.ToLowerInvariant() + ((string.IsNullOrEmpty(sKey)) ? string.Empty : "_" + sKey.Replace(".", "_")) + "." + sExt;
        }

        public string RunScriptFunction(string sName)
        {
            return string.Empty;
        }

        /// <summary>
        /// The batch script runs before the main script.
        /// </summary>
        public void RunCacheScript()
        {
            RunTempScript("batch");
            RunTempScript("");
        }

        /// <summary>
        /// An empty id selects the main script, and "batch" selects the batch script GenScript
        /// saves beside it.
        /// </summary>
        private void RunTempScript(string id = "")
        {
            // GenCache is null after GenScript, so a temporary cache object is made only to find
            // the folder and is then dropped again.
            bool GenCacheNull = Project.GenCache == null;
            if (GenCacheNull)
            {
                //Create or refresh generation cache
                string sTmplName = common.GetFileNameWithoutExtension(Project.Template);
                Project.GenCache = new AGPCache(sTmplName);

            }
            string script_temp = common.ProperFolderName(Project.GenCache.CacheFolder) + ScriptFileName(id);
            if (GenCacheNull) Project.GenCache = null;

            if (File.Exists(script_temp))
            {
                // Runs the script with node through the status window's ExecuteSend and passes it
                // the install's node folder. If no script file exists, nothing is run.
                string nodePath = common.GetInstallPath() + "\\node";
                string pathcmd = "node \"" + script_temp + "\"";
                AGPVars.STATUS.ExecuteSend(pathcmd, nodePath);
            }
        }

        #endregion Script Run Functions

        #region Functions

        /// <summary>
        /// Replaces each {...} placeholder in a command string. Placeholders it does not recognise,
        /// or whose PROJ property is not found, stay in the text with their braces.
        /// </summary>
        private string ParseBatchParms(string commands)
        {
            return Regex.Replace(commands, @"{([^}]*)}", m =>
            {
                // m.Value includes the braces, so the dotted name is split from the text between
                // them: "{PROJ.Name}" gives "PROJ" and "Name".
                string key = m.Value;
                if (key.Contains('.'))
                {
                    // Only the first two dotted parts are used, so "{PROJ.A.B}" reads property A.
                    // A prefix other than PROJ leaves the placeholder as it is.
                    string[] cat = m.Groups[1].Value.Split('.');
                    string sObjName = cat[0].Trim().ToUpperInvariant();
                    string sPrpName = cat[1].Trim();
                    // The prefix is compared after upper-casing, so "{proj.Name}" also works, but
                    // the property name must match its case.
                    if (sObjName == "PROJ")
                    {
                        PropertyInfo pi = Project.GetType().GetProperty(sPrpName);
                        // A property that exists but holds null gives an empty value.
                        if (pi != null) key = (pi.GetValue(Project, null) ?? string.Empty).ToString();
                    }
                }
                else if (key.ToLowerInvariant() == "{unalignapk}")
                {
                    // The registry-style settings give the folder and file of the unsigned apk
                    // under the destination, with fixed fallbacks when either is empty.
                    string unalignpath = Convert.ToString(GetV("UnalignApkPath"));
                    if (string.IsNullOrEmpty(unalignpath)) unalignpath = "platforms/android/build/outputs/apk";
                    string unalignfile = Convert.ToString(GetV("UnalignApkFile"));
                    if (string.IsNullOrEmpty(unalignfile)) unalignfile = "android-release-unsigned.apk";
                    key = common.ProperFolderName(common.ProperFolderName(Project.Destination) + unalignpath) + unalignfile;

                    //Alternative way to get the unalign apk full path/name - check for file existence from cca 1.1.0 or so
                    string searchpath = "platforms/android";
                    // If the destination has a platforms/android folder, the first matching apk
                    // found by GetApkFile replaces the path built from the settings.
                    searchpath = Path.Combine(Project.Destination, common.ProperFolderName(searchpath));
                    if (Directory.Exists(searchpath))
                    {
                        string apk = GetApkFile(searchpath);
                        if (!string.IsNullOrEmpty(apk)) key = apk;
                    }

                }
                else if (key.ToLowerInvariant() == "{alignapk}")
                {
                    // The aligned apk is the project variable plus ".apk" in the destination
                    // folder, for example "Demo.apk".
                    key = common.ProperFolderName(Project.Destination) + Project.ProjVar + ".apk";
                }
                else if (key.ToLowerInvariant() == "{androidbuildtoolspath}")
                {
                    // The result stays empty when no control has the ID @androidbuildtoolspath or
                    // its folder does not exist.
                    key = string.Empty;
                    int iMaxMajor = 0;

                    foreach (AGPControl ctrlrow in Project.Controls)
                    {
                        if (ctrlrow.CtrlID.ToLowerInvariant() == "@androidbuildtoolspath")
                        {
                            string sDir = ctrlrow.CtrlIFolder;
                            // If the folder is missing, the same path with "Program Files (x86)"
                            // replaced by "Program Files" is tried.
                            if (!Directory.Exists(sDir)) sDir = sDir.Replace("Program Files (x86)", "Program Files");
                            if (Directory.Exists(sDir))
                            {
                                DirectoryInfo ParentDirectory = new DirectoryInfo(sDir);
                                DirectoryInfo[] Dir = ParentDirectory.GetDirectories();
                                // The subfolder with the highest integer before its first dot
                                // wins. For example, "27.0.3" and "28.0.1" give the "28.0.1"
                                // folder. Names that do not start with a number throw in Convert
                                // and are skipped by the empty catch.
                                foreach (DirectoryInfo SubDir in Dir)
                                {
                                    string[] vBuild = SubDir.Name.Split('.');
                                    try
                                    {
                                        int iMajor = Convert.ToInt32(vBuild[0]);
                                        // Because the comparison is strictly greater, the first
                                        // folder read with a given major number is kept over later
                                        // ones with the same major.
                                        if (string.IsNullOrEmpty(key) || iMajor > iMaxMajor)
                                        {
                                            key = common.ProperFolderName(sDir) + common.ProperFolderName(SubDir.Name);
                                            iMaxMajor = iMajor;
                                        }
                                    }
                                    catch { }
                                }
                            }
                            // Only the first control with this ID is used, even if its folder does
                            // not exist.
                            break;
                        }
                    }

                }

                return key;

            }, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Depth-first search for an apk: the files of a folder are checked before its subfolders,
        /// and the first hit ends the whole search. An empty string means none was found.
        /// </summary>
        private string GetApkFile(string folder)
        {
            if (Directory.Exists(folder))
            {
                DirectoryInfo dirs = new DirectoryInfo(folder);

                FileInfo[] Files = dirs.GetFiles();
                foreach (FileInfo file in Files)
                {
                    string ext = common.GetFileExtension(file.Name);
                    if (ext.ToLowerInvariant() == "apk")
                    {
                        // The name checks are case-sensitive: the name must contain "release" and
                        // must not contain "x86".
                        if (file.Name.Contains("release") && !file.Name.Contains("x86"))
                        {
                            return common.ProperFolderName(folder) + file.Name;
                        }
                    }
                }

                DirectoryInfo[] SubDirs = dirs.GetDirectories();
                foreach (DirectoryInfo dir in SubDirs)
                {
                    string path = Path.Combine(folder, dir.Name);
                    string found = GetApkFile(path);
                    if (!string.IsNullOrEmpty(found)) return found;

                }

            }
            return string.Empty;
        }

        /// <summary>
        /// Tries to copy the system module into the cache folder first. A failure that set ProjErr
        /// returns empty. Otherwise it falls back to the module shipped under the install's node
        /// folder.
        /// </summary>
        string LoadSyscodeFile(string sSyscodeFileName)
        {
            string CopyTo = common.ProperFolderName(Project.GenCache.CacheFolder) + sSyscodeFileName;
            // CopyTo is the full path in the cache folder, and it is returned as is when the copy
            // succeeds.
            if (CreateSyscodeFile(CopyTo, false))
                return CopyTo;
            else if (!string.IsNullOrEmpty(Project.ProjErr))
            { return string.Empty; }
            else //Last possible option, get it from node_modules of app installation - should not be use as it does not represent version for specific template
            {
                // The fallback path is relative to the install path and starts with a backslash.
                // The scripts prepend global.InstallPath to it when SyscodeFileName is empty,
                // which is why that name is cleared here.
                string syscodemodulefile = "\\node\\node_modules\\" + AGPVars.ProductName.ToLowerInvariant() + "\\" + AGPVars.ProductName.ToLowerInvariant() + ".js";
                if (File.Exists(common.GetInstallPath() + syscodemodulefile))
                {
                    // Clearing SyscodeFileName makes SetupNodeJsScript and the batch header
                    // require the module from the install path instead of the cache folder.
                    AGPVars.SyscodeFileName = string.Empty;
                    return syscodemodulefile;
                }
                else
                {
                    Project.ProjErr = "Load node module " + AGPVars.ProductName.ToLowerInvariant() + ".js failed. Please check.";
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// Reads the "syscode" registry default as the source folder and passes it to the overload
        /// below.
        /// </summary>
        public bool CreateSyscodeFile(string SyscodeFile, bool IsBatch = true)
        {
            string SysFileFolder = common.LoadRegDefault("syscode");
            return CreateSyscodeFile(SyscodeFile, IsBatch, SysFileFolder, "syscode");
        }

        /// <summary>
        /// Copies a file with the same name as SyscodeFile from the folder in the "syscode"
        /// registry default, which this overload reads itself, onto SyscodeFile and overwrites it.
        /// It returns false when no folder is set or the file is not there.
        /// </summary>
        bool CreateSyscodeFile(string SyscodeFile, bool IsBatch, string SysFileFolder, string Module)
        {

            string sSyscodeFolder = common.LoadRegDefault("syscode");
            if (!string.IsNullOrEmpty(sSyscodeFolder))
            {
                string sFileName = common.GetFileName(SyscodeFile);
                string sCopyFrom = common.ProperFolderName(sSyscodeFolder) + sFileName;
                if (File.Exists(sCopyFrom))
                {
                    File.Copy(sCopyFrom, SyscodeFile, true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns parsed template text into JavaScript. Content blocks become "ewOut += ...;" lines,
        /// script blocks are copied as they are, and function blocks append "ewOut += name;". If
        /// parsing sets ProjErr, the source is returned unchanged.
        /// </summary>
        private string CreateSyscodeScript(string sSrc, bool bMultiLine, bool bIndent, string sFunc)
        {
            string sSrcVar = "ewOut";
            string Str = string.Empty;
            string sScr = string.Empty;

            AGPParser ps = new AGPParser();
            ps.Parse(sSrc);
            // ProjErr is read right after Parse because a parse error is reported there, not as a
            // return value.
            if (!string.IsNullOrEmpty(Project.ProjErr)) return sSrc;

            // Parser blocks are 1-based, and setting BlockID selects the block that BlockType,
            // BlockValue and BlockName then read.
            for (int i = 1; i <= ps.Count; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                ps.BlockID = i;
                switch (ps.BlockType)
                {
                    case AGPParser.AGBlockType.Content:
                        Str = ps.BlockValue;
                        // When bMultiLine is false, every CRLF is removed, so the content becomes
                        // one line.
                        if (!bMultiLine) Str = Str.Replace("\r\n", string.Empty);

                        string sIndent = (bIndent) ? "ew_IndentWrk" : string.Empty;
                        if (!string.IsNullOrEmpty(Str))
                        {
                            // With a function name, ContentString splits the content, optionally
                            // marked for indenting with "ew_IndentWrk". Each piece is added to
                            // ewOut on its own line. Without a function name, the result is set to
                            // the raw content.
                            if (!string.IsNullOrEmpty(sFunc))
                            {
                                List<string> str = AGPVars.ContentString(Str, sIndent);
                                foreach (string s in str) sScr = sScr + sSrcVar + " += " + s + ";\r\n";
                            }
                            else sScr = Str;
                        }
                        break;
                    case AGPParser.AGBlockType.Script:
                        Str = ps.BlockValue;

                        // Script blocks are copied as they are, each followed by CRLF.
                        sScr = sScr + Str + "\r\n";
                        break;
                    case AGPParser.AGBlockType.Function:
                        string sFuncName = ps.BlockName;
                        // A function block adds its name to ewOut, so the generated code appends
                        // whatever that name evaluates to.
                        sScr = sScr + sSrcVar + " += " + sFuncName + ";\r\n";
                        break;
                }
            }
            // The result is an empty string when the source parses into no blocks or only empty
            // content.
            return sScr;
        }

        #endregion Functions
    }
}
