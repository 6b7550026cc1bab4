/*
 * Prepares and checks a code-generation run, and keeps versions and backups of project files.
 * GenCheck gets the template ready, either by copying changed files from a git working folder or
 * by checking a zip-based cache. It then loads control.xml, validates the project, its language
 * files and tables, and runs GenerateScript as a test to build the generation list. Failures are
 * written to Project.ProjErr, the status window is closed and 0 is returned. Project versioning
 * keeps a LibGit2Sharp repository in the backup folder: CommitProject stores the project file
 * there, GetProjectCommits lists its history and ResetProjectToCommit copies an older version
 * back.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using LibGit2Sharp;

namespace DORLERO
{
    public partial class AGP
    {
        /// <summary>
        /// Returns the credit count from a test run of GenerateScript, or 0 when any step stops the
        /// run. Most early exits also leave a message in Project.ProjErr.
        /// </summary>
        public int GenCheck()
        {
            // Later steps detect failure by testing ProjErr after calls such as new AGPCache,
            // CopyGitSource and ValidateProject, so a message left from an earlier run would abort
            // this one at the first check.
            Project.ProjErr = string.Empty;
            if (string.IsNullOrEmpty(Project.Destination))
            {
                Project.ProjErr = "Destination folder is empty. Please check.";
                return 0;
            }
            if (string.IsNullOrEmpty(Project.AppRootFolder))
                Project.AppRootFolder = Project.Destination;
            AGPVars.GenAllFiles = GetVBoolean("GenAll");
            string sStatus = "Preparing for generation";
            AGPVars.STATUS.ShowStatus(lhWnd, sStatus);
            AGPVars.STATUS.DispStatus("Please wait...");
            SetDefaultLogo();
            /* setup git */
            bool bUsingGit = common.UseGitSource();
            string sGitCache = string.Empty;
            string sTemplate = Project.Template;
            /* get template cache folder name */
            string sTemplateName = common.GetFileNameWithoutExtension(sTemplate);
            // The cache is rebuilt for each run and keyed by the template's base name. ProjErr is
            // checked right after, so any message set while the cache is being created stops the
            // run.
            if (Project.GenCache != null)
                Project.GenCache = null;
            Project.GenCache = new AGPCache(sTemplateName);
            if (!string.IsNullOrEmpty(Project.ProjErr))
            {
                AGPVars.STATUS.CloseStatus();
                return 0;
            }
            string sGitCacheFile = string.Empty;
            // Git mode reads the commit recorded after the last successful run, turns the template
            // into a folder under GitPath when one exists, and then copies only the files that
            // changed since that commit. p_bKeep is forced true so that existing cached files stay
            // in place.
            if (bUsingGit)
            {
                // commit.txt sits in the template's cache folder. SaveGitCache rewrites it at the
                // end of a successful run.
                sGitCacheFile = common.ProperFolderName(Project.GenCache.CacheFolder) + "commit.txt";
                sGitCache = LoadGitCache(sGitCacheFile);
                sTemplate = LoadTemplateDefault(sTemplate);
                AGPVars.TemplateFolder = GetTemplateFolder(sTemplate, "Script", false, true, true, true);
                if (string.IsNullOrEmpty(AGPVars.TemplateFolder))
                {
                    Project.ProjErr = "Create git cache folder for " + sTemplate + " failed. Delete template cache and try again.";
                    AGPVars.STATUS.CloseStatus();
                    return 0;
                }
                AGPVars.p_bKeep = true;
                // sGitCache is empty on a first run or when no commit was recorded. CopyGitSource
                // then copies the whole template folder instead of only the changed files.
                CopyGitSource(sGitCache, sTemplate, AGPVars.TemplateFolder);
                if (!string.IsNullOrEmpty(Project.ProjErr))
                {
                    AGPVars.STATUS.CloseStatus();
                    return 0;
                }
            }
            else
            {
                // In zip mode, CheckCache's result picks the case. Below 0 means the template is
                // missing, 0 keeps the cached files, and 1 asks the user. Any other value
                // overwrites the cached files without asking.
                AGPVars.p_UserKeep = false;
                int iChk = CheckCache("template", "template", sTemplate);
                if (iChk < 0)
                {
                    Project.ProjErr = "Template file " + common.GetFileName(sTemplate) + " not found! Generation aborted!";
                    AGPVars.STATUS.CloseStatus();
                    return 0;
                }
                AGPVars.p_bKeep = (iChk == 0);
                if (iChk == 1)
                {
                    // The answer is a button index, and index 0 is treated as Keep. Only this
                    // answer sets p_UserKeep, which stops the template entry from being written to
                    // the cache below.
                    int iAns = AGPVars.STATUS.ShowQuestion("Template changed", "Do you want to keep the existing files in the template folder or overwrite from the zip file?", "Keep,Overwrite");
                    AGPVars.p_bKeep = (iAns == 0);
                    AGPVars.p_UserKeep = AGPVars.p_bKeep;
                }
                // This differs from the git-mode call only in the last two arguments. The fifth
                // argument follows the keep decision.
                AGPVars.TemplateFolder = GetTemplateFolder(sTemplate, "Script", false, true, !AGPVars.p_bKeep, false);
                if (string.IsNullOrEmpty(AGPVars.TemplateFolder))
                {
                    Project.ProjErr = "Create script folder for " + sTemplate + " failed. Delete template cache and try again.";
                    AGPVars.STATUS.CloseStatus();
                    return 0;
                }
                // If the user chose to keep the existing files, the stored template entry is left
                // as it was and the cache file is not rewritten.
                if (!AGPVars.p_UserKeep)
                {
                    WriteCache("template", "template", sTemplate);
                    Project.GenCache.WriteCacheFile();
                }
                // When the files are not kept, every cache file with GenCacheExt in the cache
                // folder is deleted, with an empty exception list, and its cache group is dropped.
                // This stops entries from the old template from carrying over.
                if (!AGPVars.p_bKeep)
                {
                    DelFiles(Project.GenCache.CacheFolder, Project.GenCacheExt, new System.Collections.Generic.List<string>());
                    Project.GenCache.DeleteCacheGroup(Project.GenCacheExt);
                }
            }
            /* load controls */
            AGPVars.STATUS.DispStatus("Loading control.xml...");
            // control.xml must be in the template folder prepared above. A load failure returns 0,
            // and only LoadControls can have set ProjErr here.
            if (!Project.LoadControls(AGPVars.TemplateFolder + @"\control.xml", ref Project.Controls, ref Project.ControlFileMetaData, true))
            {
                AGPVars.STATUS.CloseStatus();
                return 0;
            }
            System.Collections.Generic.Dictionary<string, string> objTemp = new System.Collections.Generic.Dictionary<string, string>();
            Project.CheckMasterDetailSequence();
            // The generation list is emptied here and rebuilt by BuildGenerateList after the test
            // run of GenerateScript.
            ClearGenerateList();
            AGPVars.SyscodeFileName = "dbappmaker.js";
            AGPVars.SyscodeFile = LoadSyscodeFile(AGPVars.SyscodeFileName);
            AGPVars.STATUS.DispStatus("Validating project...");
            ValidateProject();
            if (!string.IsNullOrEmpty(Project.ProjErr))
            {
                AGPVars.STATUS.CloseStatus();
                return 0;
            }
            AGPVars.STATUS.DispStatus("Loading codebase file...");
            string sDefaultCodeBaseFile = common.LoadRegDefault("CodeBase");
            // A codebase file is optional. A registry path to a file that does not exist is
            // skipped without any error.
            if (System.IO.File.Exists(sDefaultCodeBaseFile))
                Project.CodeBase.Load(sDefaultCodeBaseFile);
            AGPVars.STATUS.DispStatus("Validating language file...");
            Project.Language.ResetFiles();
            // In multi-language mode this is a comma-separated list of language files. Otherwise
            // it is the single default file.
            string sSelectedLF = Project.MultiLanguage ? Project.LanguageFiles : Project.DefaultLanguageFile;
            if (!string.IsNullOrEmpty(sSelectedLF))
            {
                string[] arrSelectedLF = sSelectedLF.Split(',');
                AGPVars.LanguageFolder = common.LoadRegDefault("LanguageFolder");
                foreach (string sLF in arrSelectedLF)
                {
                    string sDQ_LF = AGPVars.doublequote(sLF, 0);
                    // If a file fails to load, the default file from the HKCU project settings is
                    // tried. The dialog appears only when that default loads. Otherwise dlgRes
                    // stays No and the run aborts.
                    if (!Project.Language.Load(AGPVars.LanguageFolder + "\\" + sDQ_LF))
                    {
                        // language file contains error
                        System.Windows.Forms.DialogResult dlgRes = System.Windows.Forms.DialogResult.No;
                        string sDefaultLF = DORLERO.common.LoadRegValue("HKCU",DORLERO.common.reg_Section_Settings_Project, "DefaultLanguageFile");
                        if (Project.Language.Load(AGPVars.LanguageFolder + "\\" + sDefaultLF))
                        {
                            if (Project.MultiLanguage)
                                dlgRes = System.Windows.Forms.MessageBox.Show("Load language file '" + sDQ_LF + "' failed. Do you want to use the default language file to continue generation? The multi-language setting will be reset.", AGPVars.ProductDispName, System.Windows.Forms.MessageBoxButtons.YesNo);
                            else
                                dlgRes = System.Windows.Forms.MessageBox.Show("Load language file '" + sDQ_LF + "' failed. Do you want to use the default language file to continue generation?", AGPVars.ProductDispName, System.Windows.Forms.MessageBoxButtons.YesNo);
                        }
                        if (dlgRes != System.Windows.Forms.DialogResult.Yes)
                        {
                            Project.ProjErr = AGPVars.ProductDispName + ": Error in loading the language file '" + sDQ_LF + "'. Generation aborted.";
                            AGPVars.STATUS.CloseStatus();
                            return 0;
                        }
                        // Accepting the fallback turns off multi-language and makes the default
                        // file the only selected file. The foreach still walks the array split
                        // above, so later entries in it are still loaded, but only sSelectedLF is
                        // used for the ids below.
                        Project.MultiLanguage = false;
                        Project.ProjErr = string.Empty;
                        Project.DefaultLanguageFile = sDefaultLF;
                        sSelectedLF = sDefaultLF;
                    }
                }
            }
            if (string.IsNullOrEmpty(sSelectedLF))
            {
                Project.ProjErr = "No language file specified in project. Generation aborted.";
                AGPVars.STATUS.CloseStatus();
                return 0;
            }
            string sLang = string.Empty;
            // Builds a comma-separated list of file ids in the same order as the files. For
            // example, two files give "id1,id2" in Project.LanguageIds.
            string[] sArrLF = sSelectedLF.Split(',');
            foreach (string sLF in sArrLF)
            {
                if (!string.IsNullOrEmpty(sLang))
                    sLang += ",";
                sLang += Project.Language.GetFileId(sLF);
            }
            Project.LanguageIds = sLang;
            AGPVars.STATUS.DispStatus("Sorting menu...");
            Project.SortMenu();
            string sDefaultLanguage = Project.Language.GetFileId(Project.DefaultLanguageFile);
            // This is recomputed because MultiLanguage may have been reset by the fallback above.
            // In that case only the default file is listed.
            string sJLs = Project.MultiLanguage ? Project.LanguageFiles : Project.DefaultLanguageFile;
            // Builds a JSON object keyed by file id. For example, one file with id X gives { "X":
            // { "file": "X.json", "description": "..." } }. Each value is passed through JsEncode2
            // before it is placed between the quotes.
            string sLanguageJson = "{ ";
            if (!string.IsNullOrEmpty(sJLs))
            {
                string[] sArrJls = sJLs.Split(',');
                for (int i = 0; i < sArrJls.Length; i++)
                {
                    if (i > 0) sLanguageJson += ", ";
                    string curLF = sArrJls[i];
                    curLF = AGPVars.doublequote(curLF, 0);
                    string curId = Project.Language.GetFileId(curLF);
                    sLanguageJson += "\"" + AGPVars.JsEncode2(curId) + "\": { \"file\": \"" + AGPVars.JsEncode2(curId + ".json") + "\", \"description\": \"" + AGPVars.JsEncode2(Project.Language.GetFileDesc(curLF)) + "\" }";
                }
            }
            sLanguageJson += " }";
            Project.DefaultLanguage = sDefaultLanguage;
            Project.LanguageJson = sLanguageJson;
            // The null-conditional means a null DBType matches neither type. File-based databases
            // take their path from the ServerDatabaseFolder project variable, or an empty path
            // when that variable is missing.
            if (Project.DB.DBType?.ToUpperInvariant() == "ACCESS" || Project.DB.DBType?.ToUpperInvariant() == "SQLITE")
            {
                Project.DB.DBPath = GetV("ServerDatabaseFolder")?.ToString() ?? string.Empty;
            }
            // Tables are only checked against live data when the project does not use remote data.
            // Only tables, views and custom views marked for generation are checked.
            if (!Project.RemoteData)
            {
                // validate tables
                AGPVars.STATUS.DispStatus("Validating tables...");
                AGPConvert objConv = new AGPConvert();
                foreach (AGPTable objTbl in Project.DB._Tables)
                {
                    if (((objTbl.TblType == "TABLE") || (objTbl.TblType == "VIEW") || (objTbl.TblType == "CUSTOMVIEW")) && objTbl.TblGen)
                    {
                        // TblError is set here and later copied to the table's jsdata control
                        // remark after the generation list is built.
                        if (objConv.TableIsEmpty(objTbl))
                            objTbl.TblError = "No data in table.";
                        else
                            objTbl.TblError = string.Empty;
                        // TableIsEmpty reports problems through Project.ProjErr. Answering Yes
                        // disables the table and continues with ProjErr cleared.
                        if (!string.IsNullOrEmpty(Project.ProjErr))
                        {
                            System.Windows.Forms.DialogResult dlgRes = System.Windows.Forms.MessageBox.Show("Validate table '" + objTbl.TblName + "' failed. Reason: " + Project.ProjErr + "\r\n\r\nTable is disabled. Do you want to continue?", AGPVars.ProductDispName, System.Windows.Forms.MessageBoxButtons.YesNo);
                            if (dlgRes != System.Windows.Forms.DialogResult.Yes)
                            {
                                AGPVars.STATUS.CloseStatus();
                                return 0;
                            }
                            objTbl.TblGen = false;
                            Project.ProjErr = string.Empty;
                        }
                    }
                }
            }
            // Tables are put in sequence order before generation, because GenerateScript walks
            // them by TableSeq index. The script and exception lists are emptied before
            // SetupNodeJsScript fills them again.
            SortSeq();
            objNodeJsScript.Clear();
            ExceptionFileList.Clear();
            SetupNodeJsScript();
            AGPVars.STATUS.DispStatus("Preparing generation list...");
            // This is a test run. Its credit count becomes GenCheck's result, and errors it hits
            // are cleared inside GenerateScript rather than stopping the run.
            int iCredits = GenerateScript(true);
            AGPVars.STATUS.DispStatus("Building generation list...");
            BuildGenerateList();
            // Reset error on jsdata
            foreach (AGPTable objTbl in Project.DB._Tables)
            {
                // After the list is built, each checked table's error moves into its jsdata
                // control's ItemRemark and TblError is cleared. For example, "No data in table."
                // then exists only as the remark.
                if (((objTbl.TblType == "TABLE") || (objTbl.TblType == "VIEW") || (objTbl.TblType == "CUSTOMVIEW")) && objTbl.TblGen)
                {
                    string sKey = "jsdata";
                    if (objTbl.ControlList.ItemExist(sKey))
                        objTbl.ControlList.Item(sKey).ItemRemark = objTbl.TblError;
                    if (!string.IsNullOrEmpty(objTbl.TblError))
                        objTbl.TblError = string.Empty;
                }
            }
            // The current commit is recorded only when the run reaches this point. Every early
            // return leaves commit.txt as it was, so the next run diffs against the older commit
            // again.
            if (bUsingGit)
                SaveGitCache(sGitCacheFile);
            AGPVars.STATUS.CloseStatus();
            // Only this path releases the cache object. Early returns leave Project.GenCache set
            // until the next GenCheck replaces it.
            Project.GenCache = null;
            return iCredits;
        }
        /// <summary>
        /// Runs "cordova --version" through cmd in the system directory and trims trailing CR and
        /// LF characters from the output. Empty output gives an empty string.
        /// </summary>
        private string GetCordovaVersion()
        {
            string sSysDir = System.Environment.SystemDirectory;
            string sCmd = "cmd /c cordova --version";
            string sVersion = AGPVars.STATUS.ExecuteCommand(sCmd, sSysDir);
            if (!string.IsNullOrEmpty(sVersion))
                return sVersion.TrimEnd(new char[] { '\r', '\n' });
            return string.Empty;
        }
        /// <summary>
        /// With GitPath set, the template is looked up as a folder named after the template's base
        /// name under the Template path of GitPath. For example, ...\foo.zip becomes &lt;template
        /// path&gt;\foo. If that folder does not exist, or GitPath is not set, the template is
        /// returned unchanged.
        /// </summary>
        private string LoadTemplateDefault(string sTemplate)
        {
            string sValue = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
            if (!string.IsNullOrEmpty(sValue))
            {
                string sFolder = common.LoadPathName(sValue, "Template");
                string sName = common.GetFileNameWithoutExtension(sTemplate);
                sFolder = common.ProperFolderName(sFolder) + sName;
                if (System.IO.Directory.Exists(sFolder))
                    return sFolder;
            }
            return sTemplate;
        }
        /// <summary>
        /// Returns the changes since the recorded commit, or an empty string when commit.txt is
        /// missing or holds no "commit &lt;id&gt;" text. The empty string makes CopyGitSource do a
        /// full copy.
        /// </summary>
        private string LoadGitCache(string sGitCacheFile)
        {
            string sResult = string.Empty;
            if (System.IO.File.Exists(sGitCacheFile))
            {
                string sData = System.IO.File.ReadAllText(sGitCacheFile);
                // SaveGitCache writes the output of "git log -1", which starts with "commit " and
                // the hash. For "commit abc123\nAuthor: ..." the group holds "abc123".
                var m = System.Text.RegularExpressions.Regex.Match(sData, "\\s*commit\\s+(\\w+)\\s*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (m.Success)
                    sData = m.Groups[1].Value;
                else
                    sData = string.Empty;
                if (!string.IsNullOrEmpty(sData))
                {
                    string sGitPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
                    string sCmd = "git diff --stat " + sData;
                    // The diff runs in the GitPath working folder and lists changed files as "path
                    // | n +-" lines.
                    sResult = AGPVars.STATUS.ExecuteCommand(sCmd, sGitPath);
                    if (string.IsNullOrEmpty(sResult))
                        sResult = "\r\n";
                    string t1 = sCmd + "\r\n" + sResult + "\r\n";
                    sCmd = "git ls-files -o";
                    // Untracked files from "git ls-files -o" are appended, so new files are copied
                    // too. Both commands and their outputs are written to gitcache.txt in the
                    // cache folder.
                    string sResult2 = AGPVars.STATUS.ExecuteCommand(sCmd, sGitPath);
                    string t2 = sCmd + "\r\n" + sResult2 + "\r\n";
                    if (!string.IsNullOrEmpty(sResult2))
                        sResult += "\r\n" + sResult2 + "\r\n";
                    SaveDataToFile(common.ProperFolderName(Project.GenCache.CacheFolder) + "gitcache.txt", t1 + t2, false);
                }
            }
            return sResult;
        }
        /// <summary>
        /// Replaces commit.txt with the output of "git log -1" run in GitPath, so the next
        /// LoadGitCache diffs against the commit current at the end of this run.
        /// </summary>
        private void SaveGitCache(string sGitCacheFile)
        {
            if (System.IO.File.Exists(sGitCacheFile))
                System.IO.File.Delete(sGitCacheFile);
            string sGitPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
            string sCmd = "git log -1";
            string sResult = AGPVars.STATUS.ExecuteCommand(sCmd, sGitPath);
            SaveDataToFile(sGitCacheFile, sResult, false);
        }
        private void CopyGitSource(string sGitCache, string sSourceFolder, string sDestFolder)
        {
            // A full copy is made when there is no change list, the destination folder is missing,
            // or the destination has no control.xml. This covers a first run or a cache folder
            // that was deleted.
            if (string.IsNullOrEmpty(sGitCache) || !System.IO.Directory.Exists(sDestFolder) || !System.IO.File.Exists(common.ProperFolderName(sDestFolder) + "control.xml"))
            {
                CopyAllFilesAndFolders(sSourceFolder, sDestFolder, true);
            }
            else
            {

                string sGitPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
                sGitPath = common.ProperFolderName(sGitPath);
                // The relative folder is cut from the source by GitPath's length alone, so the
                // source must be longer than GitPath and must exist.
                if (!System.IO.Directory.Exists(sSourceFolder) || sSourceFolder.Length <= sGitPath.Length)
                {
                    Project.ProjErr = "Incorrect source folder: " + sSourceFolder + ". Copy failed.";
                }
                else
                {
                    // Example: with GitPath C:\git\ and source C:\git\Templates\foo, this gives
                    // "Templates/foo", which matches the form git uses for paths in its output.
                    string sRelFolder = sSourceFolder.Substring(sGitPath.Length);
                    sRelFolder = sRelFolder.Replace(@"\", "/");
                    // Each occurrence of the relative folder is captured up to the next '|' or CR.
                    // For example, " Templates/foo/js/app.js | 4 ++--" gives "/js/app.js ", which
                    // is trimmed and turned into \js\app.js below.
                    var matches = System.Text.RegularExpressions.Regex.Matches(sGitCache, EscapeRegEx(sRelFolder) + "([\\s\\S]*?)[\\||\\r]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    foreach (System.Text.RegularExpressions.Match m in matches)
                    {
                        string sFile = m.Groups[1].Value.Trim();
                        sFile = sFile.Replace("/", @"\");
                        string sFilePath = sSourceFolder + sFile;
                        string sNewFilePath = sDestFolder + sFile;
                        // The old copy is deleted first. If the file no longer exists in the
                        // source, it is then removed from the destination and nothing is copied,
                        // so deletions in git carry over.
                        if (System.IO.File.Exists(sNewFilePath))
                        {
                            try
                            {
                                System.IO.File.Delete(sNewFilePath);
                            }
                            catch (UnauthorizedAccessException e1)
                            {
                                Project.ProjErr = "Delete file " + sFile + " from GitPath failed. UnauthorizedAccessException: " + e1.Message;
                                // The first failure stops the loop with ProjErr set. Files handled
                                // before that point stay updated.
                                return;
                            }
                            catch (System.IO.IOException e1)
                            {
                                Project.ProjErr = "Delete file " + sFile + " from GitPath failed. IOException: " + e1.Message;
                                return;
                            }
                            catch (System.Exception e1)
                            {
                                Project.ProjErr = "Delete file " + sFile + " from GitPath failed. Exception: " + e1.Message;
                                return;
                            }
                        }
                        if (System.IO.File.Exists(sFilePath))
                        {
                            try
                            {
                                string sFolder = common.GetFilePath(sNewFilePath);
                                // Missing subfolders are created so that files in new folders of
                                // the template can be copied.
                                if (!System.IO.Directory.Exists(sFolder))
                                    common.ForceFolder(sFolder);
                                System.IO.File.Copy(sFilePath, sNewFilePath, true);
                            }
                            catch (UnauthorizedAccessException e2)
                            {
                                Project.ProjErr = "Copy file " + sFile + " to GitPath failed. UnauthorizedAccessException: " + e2.Message;
                                return;
                            }
                            catch (System.IO.IOException e2)
                            {
                                Project.ProjErr = "Copy file " + sFile + " to GitPath failed. IOException: " + e2.Message;
                                return;
                            }
                            catch (System.Exception e2)
                            {
                                Project.ProjErr = "Copy file " + sFile + " to GitPath failed. Exception: " + e2.Message;
                                return;
                            }
                        }
                    }
                }
            }
        }
        private string EscapeRegEx(string sPattern)
        {
            // Only backslashes are doubled. Every other character in the text is taken as regex
            // syntax.
            return sPattern.Replace(@"\", @"\\");
        }
        /// <summary>
        /// Returns an empty string for an empty template name. An extension folder is made only
        /// when ExtensionRootFolder is already set, and that root is set only by a non-extension
        /// call. So an extension call returns an empty string until a non-extension call has run.
        /// </summary>
        private string AddFolder(string TemplateName, string ItemName, bool IsExtension)
        {
            if (string.IsNullOrEmpty(TemplateName))
                return string.Empty;
            if (IsExtension)
            {
                if (!string.IsNullOrEmpty(AGPVars.ExtensionRootFolder))
                {
                    string sFolder = AGPVars.ExtensionRootFolder + "\\" + ItemName;
                    common.ForceFolder(sFolder);
                    return sFolder;
                }
            }
            else
            {
                // Add to AGP root folder
                AGPVars.TemplateRootFolder = AGPVars.RootFolder + "\\Templates\\" + TemplateName;
                common.ForceFolder(AGPVars.TemplateRootFolder);
                // Extension Root is one level below DB_Template_Name
                AGPVars.ExtensionRootFolder = AGPVars.TemplateRootFolder + "\\extensions";
                common.ForceFolder(AGPVars.ExtensionRootFolder);
                // Then folder for the extension
                string sFolder = AGPVars.TemplateRootFolder + "\\" + ItemName;
                common.ForceFolder(sFolder);
                return sFolder;
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns 0 when versioning is off, the file is missing, no repository exists yet, or an
        /// exception occurs. In the last case the message goes to ProjErr. Otherwise
        /// Project._ProjectCommits is refilled with up to cnt commits that touched this project's
        /// file, and Project.CommitCount is returned.
        /// </summary>
        public int GetProjectCommits(string projFile, int cnt)
        {
            if (!UseProjectVersioning())
                return 0;
            if (!System.IO.File.Exists(projFile))
                return 0;
            try
            {
                if (cnt <= 0)
                    cnt = 20;
                string sStatus = "Getting project versions";
                AGPVars.STATUS.ShowStatus(lhWnd, sStatus);
                AGPVars.STATUS.DispStatus("Please wait...");
                string sProjName = common.GetFileNameWithoutExtension(projFile);
                string sProjExt = common.GetFileExtension(projFile);
                string sProjDir = common.GetFilePath(projFile);
                // The repository path goes to LibGit2Sharp's native code with the system's separator.
                string sBkupDir = AGPVars.BackupFolder.Replace('\\', System.IO.Path.DirectorySeparatorChar);
                // The repository path is normally "<name>_<GetMD5Hash of projFile>". A project
                // whose folder sits directly inside the backup folder uses that folder's name
                // instead. The file's repository path joins these with '/', for example
                // "Shop_<hash>/Shop.<ext>".
                string sRelPath = GetGitRelPath(projFile);
                if (IsSubDir(sBkupDir, sProjDir))
                {
                    sRelPath = sProjDir.Substring(common.ProperFolderName(sBkupDir).Length);
                }
                string sProjFileName = sProjName + "." + sProjExt;
                string sGitRepoPath = sRelPath + "/" + sProjFileName;
                string sRepo = common.ProperFolderName(sBkupDir) + ".git";
                // A missing .git folder means CommitProject has never saved a version, so there is
                // no history to list.
                if (!System.IO.Directory.Exists(sRepo))
                {
                    AGPVars.STATUS.CloseStatus();
                    return 0;
                }
                using (var repo = new Repository(sBkupDir))
                {
                    // The list is cleared before it is filled, so it never mixes entries from two
                    // projects.
                    Project._ProjectCommits.Clear();
                    // The history is walked in topological order; walked by time, two versions
                    // saved within one second make LibGit2Sharp fail.
                    foreach (var c in repo.Commits.QueryBy(sGitRepoPath, new CommitFilter { SortBy = CommitSortStrategies.Topological }).Select(x => x.Commit).Take(cnt))
                    {
                        AGProjectCommit objCommit = new AGProjectCommit();
                        objCommit.CommitId = c.Id.ToString();
                        objCommit.Author = c.Author.Name;
                        objCommit._CommitDate = c.Author.When;
                        objCommit.Message = c.MessageShort;
                        Project._ProjectCommits.Add(objCommit);
                    }
                }
                AGPVars.STATUS.CloseStatus();
                return Project.CommitCount;
            }
            catch (Exception e)
            {
                Project.ProjErr = e.Message;
                AGPVars.STATUS.CloseStatus();
                return 0;
            }
        }
        /// <summary>
        /// True only when dir2's direct parent is dir1, compared by full path. A folder two or more
        /// levels below dir1 gives false.
        /// </summary>
        private bool IsSubDir(string dir1, string dir2)
        {
            var di1 = new System.IO.DirectoryInfo(dir1);
            var di2 = new System.IO.DirectoryInfo(dir2);
            return di2.Parent?.FullName == di1.FullName;
        }
        /// <summary>
        /// Copies one historical version of the project file over projFile. Passing "head" (any
        /// case) restores the latest version on the first branch. A commit id that did not touch
        /// the file returns false without setting ProjErr. The other failures set ProjErr.
        /// </summary>
        public bool ResetProjectToCommit(string projFile, string commitId)
        {
            if (!UseProjectVersioning())
            {
                Project.ProjErr = "Project versioning is not enabled";
                return false;
            }
            if (!System.IO.File.Exists(projFile))
            {
                Project.ProjErr = "Project file '" + projFile + "' does not exist";
                return false;
            }
            try
            {
                string sProjName = common.GetFileNameWithoutExtension(projFile);
                string sProjExt = common.GetFileExtension(projFile);
                string sProjDir = common.GetFilePath(projFile);
                string sBkupDir = AGPVars.BackupFolder.Replace('\\', System.IO.Path.DirectorySeparatorChar);
                string sRelPath = GetGitRelPath(projFile);
                if (IsSubDir(sBkupDir, sProjDir))
                {
                    sRelPath = sProjDir.Substring(common.ProperFolderName(sBkupDir).Length);
                }
                string sGitLocalDir = common.ProperFolderName(sBkupDir) + sRelPath;
                string sProjFileName = sProjName + "." + sProjExt;
                string sGitRepoPath = sRelPath + "/" + sProjFileName;
                // set git path
                string sLocalPath = common.ProperFolderName(sGitLocalDir) + sProjFileName;
                string sRepo = common.ProperFolderName(sBkupDir) + ".git";
                if (!System.IO.Directory.Exists(sRepo))
                {
                    Project.ProjErr = "GitPath '" + sRepo + "' does not exist";
                    return false;
                }
                string sStatus = "Restoring project";
                AGPVars.STATUS.ShowStatus(lhWnd, sStatus);
                AGPVars.STATUS.DispStatus("Please wait...");
                using (var repo = new Repository(sBkupDir))
                {
                    // The first branch in the repository's list is taken as the branch to return
                    // to after an older commit has been checked out.
                    var currentBranch = repo.Branches.ElementAt(0);
                    if (commitId?.ToLower() == "head")
                    {
                        LibGit2Sharp.Commands.Checkout(repo, currentBranch);
                    }
                    else
                    {
                        Commit cmt = null;
                        // Only commits that touched this project's file are searched, compared by
                        // their full hash text.
                        foreach (var c in repo.Commits.QueryBy(sGitRepoPath, new CommitFilter { SortBy = CommitSortStrategies.Topological }).Select(x => x.Commit))
                        {
                            if (c.Id.ToString() == commitId)
                            {
                                cmt = c;
                                break;
                            }
                        }
                        if (cmt == null)
                        {
                            AGPVars.STATUS.CloseStatus();
                            return false;
                        }
                        LibGit2Sharp.Commands.Checkout(repo, cmt);
                    }
                    // The historical file is copied out while its commit is checked out, and then
                    // the branch is restored, also when the copy fails. Doing this in the other
                    // order would copy the current version.
                    try
                    {
                        System.IO.File.Copy(sLocalPath, projFile, true);
                    }
                    finally
                    {
                        if (commitId?.ToLower() != "head")
                            LibGit2Sharp.Commands.Checkout(repo, currentBranch);
                    }
                }
                AGPVars.STATUS.CloseStatus();
                return true;
            }
            catch (Exception e)
            {
                if (string.IsNullOrEmpty(e.Message))
                    Project.ProjErr = "Restore failed";
                else
                    Project.ProjErr = "Restore failed. Error: " + e.Message;
                AGPVars.STATUS.CloseStatus();
                return false;
            }
        }
        /// <summary>
        /// Copies the project file into the backup repository and commits it only when git sees it
        /// as new or changed. Returns true only when a commit was made. An unchanged file returns
        /// false with no error, and exceptions go to ProjErr.
        /// </summary>
        internal bool CommitProject(string projFile)
        {
            if (!UseProjectVersioning())
                return false;
            if (!System.IO.File.Exists(projFile))
                return false;
            try
            {
                string sStatus = "Saving project version";
                AGPVars.STATUS.ShowStatus(lhWnd, sStatus);
                AGPVars.STATUS.DispStatus("Please wait...");
                string sBkupDir = AGPVars.BackupFolder.Replace('\\', System.IO.Path.DirectorySeparatorChar);
                common.ForceFolder(sBkupDir);
                string sProjName = common.GetFileNameWithoutExtension(projFile);
                string sProjExt = common.GetFileExtension(projFile);
                string sRelPath = GetGitRelPath(projFile);
                /* make sure destination path exists */
                string sGitLocalDir = common.ProperFolderName(sBkupDir) + sRelPath;
                common.ForceFolder(sGitLocalDir);
                /* copy project file to git folder */
                string sProjFileName = sProjName + "." + sProjExt;
                string sGitRepoPath = sRelPath + "/" + sProjFileName;
                string sLocalPath = common.ProperFolderName(sGitLocalDir) + sProjFileName;
                System.IO.File.Copy(projFile, sLocalPath, true);
                /* setup git repo */
                string sRepo = common.ProperFolderName(sBkupDir) + ".git";
                // The repository is created in the backup folder the first time a version is
                // saved.
                if (!System.IO.Directory.Exists(sRepo))
                {
                    Repository.Init(sBkupDir);
                }
                using (var repo = new Repository(sBkupDir))
                {
                    var status = repo.RetrieveStatus(sGitRepoPath);
                    // A first save gives an untracked, new status, which is neither Nonexistent
                    // nor Unaltered, so it is committed too. A copy identical to the last commit
                    // is Unaltered and is skipped.
                    if (status != FileStatus.Nonexistent && status != FileStatus.Unaltered)
                    {
                        LibGit2Sharp.Commands.Stage(repo, sGitRepoPath);
                        var now = DateTime.Now;
                        // The author and committer are the same signature, built from the Windows
                        // user name, with the domain name in the e-mail field. The commit message
                        // holds the file name and the local date and time.
                        var author = new Signature(System.Environment.UserName, System.Environment.UserDomainName, now);
                        var committer = author;
                        repo.Commit(sProjFileName + " saved on " + now.ToLongDateString() + " " + now.ToLongTimeString(), author, committer);
                        AGPVars.STATUS.CloseStatus();
                        return true;
                    }
                }
                AGPVars.STATUS.CloseStatus();
                return false;
            }
            catch (Exception e)
            {
                Project.ProjErr = e.Message;
                AGPVars.STATUS.CloseStatus();
                return false;
            }
        }
        /// <summary>
        /// For example, project Shop gives "Shop_" followed by GetMD5Hash of the projFile argument.
        /// This keeps each project's versions in its own folder inside the shared repository.
        /// </summary>
        private string GetGitRelPath(string projFile)
        {
            string sProjName = common.GetFileNameWithoutExtension(projFile);
            string sMD5Hash = common.GetMD5Hash(projFile);
            return sProjName + "_" + sMD5Hash;
        }
        public bool UseProjectVersioning()
        {
            // The HKCU setting is read again on every call, so changing it takes effect on the
            // next version operation.
            string sVal = DORLERO.common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "UseProjectVersioning");
            return DORLERO.common.ConvertToBoolean(sVal);
        }
        /// <summary>
        /// Keeps numbered copies name(1), name(2) and so on, with (1) the newest. Any exception is
        /// swallowed after the status window is closed.
        /// </summary>
        private void BackupProject(string projFile, string backupFolder, int maxCount)
        {
            try
            {
                if (System.IO.File.Exists(projFile))
                {
                    string sStatus = "Backing up project " + common.GetFileName(projFile);
                    AGPVars.STATUS.ShowStatus(lhWnd, sStatus);
                    AGPVars.STATUS.DispStatus("Please wait...");
                    common.ForceFolder(backupFolder);
                    // rename existing backups
                    string sProjName = common.GetFileNameWithoutExtension(projFile);
                    string sProjExt = common.GetFileExtension(projFile);
                    int i = 1;
                    string sBkFile = common.ProperFolderName(backupFolder) + BackupFileName(sProjName, sProjExt, i);
                    // This finds the first missing index, so only copies numbered without a gap
                    // from (1) upward are counted and shifted.
                    while (System.IO.File.Exists(sBkFile))
                    {
                        i += 1;
                        sBkFile = common.ProperFolderName(backupFolder) + BackupFileName(sProjName, sProjExt, i);
                    }
                    i -= 1;
                    // Copies are shifted from the highest number down so that each slot is moved
                    // before it is overwritten. For example, with maxCount 3 and copies (1) to
                    // (3): (3) is deleted, (2) goes to (3), (1) goes to (2), and the project
                    // becomes (1).
                    for (int j = i; j >= 1; j--)
                    {
                        sBkFile = common.ProperFolderName(backupFolder) + BackupFileName(sProjName, sProjExt, j);
                        if (j < maxCount)
                        {
                            string sNewBkFile = common.ProperFolderName(backupFolder) + BackupFileName(sProjName, sProjExt, j + 1);
                            if (System.IO.File.Exists(sBkFile))
                                System.IO.File.Copy(sBkFile, sNewBkFile, true);
                        }
                        else
                        {
                            if (System.IO.File.Exists(sBkFile))
                                System.IO.File.Delete(sBkFile);
                        }
                    }
                    sBkFile = common.ProperFolderName(backupFolder) + BackupFileName(sProjName, sProjExt, 1);
                    System.IO.File.Copy(projFile, sBkFile, true);
                    AGPVars.STATUS.CloseStatus();
                }
            }
            catch (Exception)
            {
                AGPVars.STATUS.CloseStatus();
            }
        }
        private string BackupFileName(string FileName, string FileExt, int Index)
        {
            // For example, "Shop", "xyz", 2 gives "Shop(2).xyz". An empty extension gives
            // "Shop(2)".
            return FileName + "(" + Index.ToString() + ")" + (string.IsNullOrEmpty(FileExt) ? string.Empty : "." + FileExt);
        }
        /// <summary>
        /// Deletes files in Folder matching "*.&lt;Ext&gt;" unless their bare file name, without
        /// the path, is in ExceptionList. Subfolders are not searched.
        /// </summary>
        private void DelFiles(string Folder, string Ext, System.Collections.Generic.List<string> ExceptionList)
        {
            string[] arrFiles = System.IO.Directory.GetFiles(Folder, "*." + Ext);
            foreach (string sFile in arrFiles)
            {
                string sName = common.GetFileName(sFile);
                if (!ExceptionList.Contains(sName))
                    System.IO.File.Delete(sFile);
            }
        }
        /// <summary>
        /// In a test run errors are cleared and generation goes on. In a real run the first error
        /// or cancel returns the credits counted so far. A test run stops walking tables at the
        /// first table that brings the total above 0.
        /// </summary>
        private int GenerateScript(bool testrun)
        {
            int iCredits = 0;
            CheckProjectID();
            LoadProjectVariables();
            AGPVars.gen_count_all = 0;
            foreach (AGPTable objTbl in Project.DB._Tables)
            {
                // Custom reports start with their error cleared, so the check below never disables
                // them.
                if (objTbl.TblReportType == "custom" && !string.IsNullOrEmpty(objTbl.TblCustomError))
                    objTbl.TblCustomError = string.Empty;
                // A table with no fields that is not a custom report is never generated.
                if (objTbl.TblReportType != "custom" && objTbl.FieldCount <= 0)
                    objTbl.TblGen = false;
                if (!string.IsNullOrEmpty(objTbl.TblCustomError))
                {
                    // A custom view or report with an error is disabled. Any other table just
                    // drops its custom SQL and the error.
                    if (objTbl.TblType == "CUSTOMVIEW" || objTbl.TblType == "REPORT")
                        objTbl.TblGen = false;
                    else
                    {
                        objTbl.TblCustomError = string.Empty;
                        objTbl.TblCustomSQL = string.Empty;
                    }
                }
                // Every table gets its variables loaded, including tables that will not be
                // generated.
                Project.DB.SetTableItem(objTbl.TblName);
                LoadTableVariables(objTbl);
            }
            AGPVars.gen_count_all = GetGenCount();
            AGPVars.gen_count = 0;
            // bForTest is a local constant set to true, so both of its blocks always run.
            bool bForTest = true;
            if (bForTest)
            {
                iCredits += GenDB(Project.DB, testrun);
                if (testrun)
                {
                    iCredits += CopySource(testrun, 0);
                }
                else
                {
                    // A real run first counts the source files with a test pass and passes that
                    // count to the real copy.
                    int iTestCnt = CopySource(true, 0);
                    iCredits += CopySource(testrun, iTestCnt);
                    ShowProgress(0);
                }
                if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())
                {
                    if (testrun)
                        Project.ProjErr = string.Empty;
                    else
                        return iCredits;
                }
            }
            for (int i = 1; i <= Project.DB.TableCount; i++)
            {
                AGPTable objTbl = Project.DB.TableSeq(i);
                // Tables with system generation units get their table script even when TblGen is
                // false. Their fields are still handled only when TblGen is true.
                if (objTbl.TblGen || !string.IsNullOrEmpty(objTbl.TblSysGenUnits))
                {
                    Project.DB.SetTableSeq(i);
                    LoadTableVariables(objTbl);
                    iCredits += GenTableScript(objTbl, testrun);
                    if (testrun && iCredits > 0)
                    {
                        // The total includes the credits from GenDB and CopySource, so when those
                        // are above 0 the loop stops at the first generated table. GenMisc and
                        // GenOtherScript below still run.
                        break; // exit if testrun returns > 0
                    }
                    else
                    {
                        if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
                            return iCredits; // returns on first error
                    }
                }
                if (objTbl.TblGen)
                {
                    for (int j = 1; j <= objTbl.FieldCount; j++)
                    {
                        AGPField objFld = objTbl.FieldSeq(j);
                        if (objFld.FldGenerate)
                        {
                            Project.DB.SetTableSeq(i);
                            objTbl.SetFieldSeq(j);
                            // The table and field cursors are set before each call, so the field
                            // script sees the current table and field.
                            iCredits += GenFieldScript(objFld, testrun);
                            if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
                            {
                                return iCredits; // returns on first error
                            }
                        }
                    }
                }
            }
            if (bForTest)
            {
                iCredits += GenMisc(testrun);
                if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
                {
                    return iCredits; // returns on first error
                }
                /* meta files like settings, system files, etc */
                iCredits += GenOtherScript(testrun, "other,simple,system", true);
                if (!testrun && (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()))
                {
                    return iCredits; // returns on first error
                }
            }
            return iCredits;
        }
    }
}
