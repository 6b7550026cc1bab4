/*
 * Prepares a project for generation and decides what must be regenerated. ValidateProject fills in
 * missing app settings, removes master/detail pairs and menus whose tables or fields are gone, and
 * clears field lookup settings that point at missing tables or fields. It also adds system
 * generation units to non-generated tables that other tables need, and stops early with
 * Project.ProjErr set when two table or field variables differ only in case. The remaining methods
 * compare template file write times and lengths against entries in Project.GenCache and
 * Project.FileCache, following include directives found by IncludeFiles. They share FileCacheList,
 * Project.ExtControls and AGPVars.CurrentFolder across calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DORLERO {
    public partial class AGP {

        // validate project
        private void ValidateProject() {
            // validate app name and id
            string sAppName = GetV("AppName").ToString();
            // An empty AppName falls back to ProjVar, and SetV is called only when the value
            // actually changes, so an unchanged name is not written back.
            string sName = sAppName;
            if (String.IsNullOrEmpty(sName)) sName = Project.ProjVar; // set Name to Var if Name is empty
            if (sName != sAppName) SetV("AppName", sName);
            string sAppId = GetV("AppId").ToString();
            string sId = sAppId;
            // The fallback id is a fixed prefix plus the lower-cased ProjVar; the space check
            // below applies to typed and default ids alike, e.g. "my app" becomes "my_app".
            if (String.IsNullOrEmpty(sId)) sId = "com.ralmezo." + Project.ProjVar.ToLowerInvariant();  // set ID to default id if Id is empty
            if (sId.Contains(" ")) sId = sId.Replace(" ", "_"); // replace space with _
            if (sId != sAppId) SetV("AppId", sId);

            // initialize table variables
            foreach (AGPTable oTbl in Project.DB._Tables) {
                // The three generation option strings are emptied here, before the loops below
                // call AddSysGenUnits, so units added in one run do not carry over into the next.
                LoadTableVariables(oTbl);
                oTbl.TblSysGenUnits = string.Empty;
                oTbl.TblSysGenOption = string.Empty;
                oTbl.TblUserGenOption = string.Empty;
            }

            // validate master detail relation (check in case table or relation has been deleted but master detail not deleted
            bool bMstOk, bDtlOk;
            // Pairs are collected first and deleted after the loop, so Project.MasterDetails is
            // not changed while it is being enumerated.
            var oMasters = new List<Tuple<string, string>>();
            foreach (AGPMasterDetail oMD in Project.MasterDetails) {
                // A null from TableItem is treated as a deleted table, and that marks the pair for
                // removal without checking its relations.
                AGPTable oMstTbl = Project.DB.TableItem(oMD.MasterTable);
                AGPTable oDtlTbl = Project.DB.TableItem(oMD.DetailTable);
                bMstOk = (oMstTbl != null);
                bDtlOk = (oDtlTbl != null);
                if (bMstOk && bDtlOk) {
                    foreach (AGPRelation oRel in oMD.Relations) {
                        // bMstOk now also covers the master fields and bDtlOk the detail fields.
                        // One missing field on either side drops the whole master/detail pair.
                        if (!oMstTbl.FieldExist(oRel.MasterField)) bMstOk = false;
                        if (!oDtlTbl.FieldExist(oRel.DetailField)) bDtlOk = false;
                    }
                }
                // A pair is recorded by master and detail table names, which is also how
                // DeleteMasterDetail identifies it.
                if (!bMstOk || !bDtlOk) {
                    oMasters.Add(Tuple.Create(oMD.MasterTable, oMD.DetailTable));
                }
            }
            foreach (var oMaster in oMasters) Project.DeleteMasterDetail(oMaster.Item1, oMaster.Item2);

            // validate menu (check in case table has been deleted but menu not deleted
            var oMenus = new List<int>();
            // Menu ids are collected first and deleted after the loop, for the same reason as the
            // master/detail pairs.
            foreach (AGPMenu oMenu in Project._Menus) {
                // A menu is removed only when all three hold: it is not a custom URL, it has no
                // MenuSource, and its MenuUrl is not the name of an existing table.
                if (!oMenu.MenuCustomUrl && string.IsNullOrEmpty(oMenu.MenuSource) && !Project.DB.TableExist(oMenu.MenuUrl)) oMenus.Add(oMenu.MenuId);
            }
            foreach (int iId in oMenus) Project.DeleteMenu(iId);

            // check duplicate table and field variables (since they are case insensitive)
            var oNameList = new List<string>();
            // Only tables with TblGen are checked, so a non-generated table never causes a
            // duplicate error, e.g. generated "Orders" and "orders" both become "orders" and
            // abort.
            foreach (AGPTable oTbl in Project.DB._Tables) {
                if (oTbl.TblGen) {
                    if (oNameList.Contains(oTbl.TblVar.ToLowerInvariant())) {
                        Project.ProjErr = "Table variable '" + oTbl.TblVar + "' for table '" + oTbl.TblName + "' already exists. Generation aborted. Table name is case-insensitive, please rename the table name.";
                        // Returning here skips the remaining tables and the audit trail step, so
                        // callers must check Project.ProjErr rather than assume validation
                        // finished.
                        return;
                    }
                    oNameList.Add(oTbl.TblVar.ToLowerInvariant());
                    bool bFldLnk = false;
                    // The field name list is rebuilt for each table, so the same field variable in
                    // two different tables is allowed.
                    var oFldNameList = new List<string>();
                    foreach (AGPField oFld in oTbl._Fields) {
                        if (oFldNameList.Contains(oFld.FldVar.ToLowerInvariant())) {
                            Project.ProjErr = "Field variable '" + oFld.FldVar + "' for table '" + oTbl.TblName + "' / field '" + oFld.FldName + "' already exists. Generated aborted. Field name is case-insensitive, please rename the field name.";
                            return;
                        }
                        oFldNameList.Add(oFld.FldVar.ToLowerInvariant());
                        // A missing type name is derived from the numeric FldType.
                        if (string.IsNullOrEmpty(oFld.FldTypeName)) oFld.FldTypeName = common.GetFldTypeName(oFld.FldType);
                        if (!string.IsNullOrEmpty(oFld.FldTagLnkTbl)) { // if has field link
                            AGPTable oLnkTbl = Project.DB.TableItem(oFld.FldTagLnkTbl);
                            // A link is broken when the link table is missing, its key or display
                            // field is missing, or any non-empty second to fourth display field is
                            // missing; any one of these turns the field back into a plain TEXT
                            // input and clears every link setting.
                            if (oLnkTbl == null || !oLnkTbl.FieldExist(oFld.FldTagLnkFld) || !oLnkTbl.FieldExist(oFld.FldTagLnkDisplay) || (!string.IsNullOrEmpty(oFld.FldTagLnkDisp2) && !oLnkTbl.FieldExist(oFld.FldTagLnkDisp2)) || (!string.IsNullOrEmpty(oFld.FldTagLnkDisp3) && !oLnkTbl.FieldExist(oFld.FldTagLnkDisp3)) || (!string.IsNullOrEmpty(oFld.FldTagLnkDisp4) && !oLnkTbl.FieldExist(oFld.FldTagLnkDisp4))) {
                                // Nulling oLnkTbl here makes the order-by and parent-select checks
                                // below clear their values too, because they test oLnkTbl for null.
                                oLnkTbl = null;
                                oFld.FldHtmlTag = "TEXT"; oFld.FldTagLnkTbl = string.Empty;
                                oFld.FldTagLnkFld = string.Empty; oFld.FldTagLnkDisplay = string.Empty;
                                oFld.FldTagLnkDisp2 = string.Empty; oFld.FldTagLnkDisp3 = string.Empty; oFld.FldTagLnkDisp4 = string.Empty;
                            }
                            // The order-by field is cleared when the link table was rejected above
                            // or does not contain that field.
                            if (!string.IsNullOrEmpty(oFld.FldTagLnkOrderBy)) {
                                if (oLnkTbl == null || !oLnkTbl.FieldExist(oFld.FldTagLnkOrderBy)) oFld.FldTagLnkOrderBy = string.Empty;
                            }
                            // Four parent-select slots are checked; slot 0 uses the bare property
                            // names and slots 1 to 3 append the digit, e.g. ii = 2 reads
                            // "FldParentSelect2", "FldSelectFilterFld2" and "FldParentSelectTbl2".
                            for (int ii = 0; ii <= 3; ii++) {
                                string sPrpParentFld = "FldParentSelect"; string sPrpFilterFld = "FldSelectFilterFld";
                                string sPrpParentTbl = "FldParentSelectTbl";
                                if (ii > 0) { sPrpParentFld += Convert.ToString(ii); sPrpFilterFld += Convert.ToString(ii); sPrpParentTbl += Convert.ToString(ii); }
                                string sParentFld = Convert.ToString(oFld.GetV(sPrpParentFld));
                                string sFilterFld = Convert.ToString(oFld.GetV(sPrpFilterFld));
                                string sParentTbl = Convert.ToString(oFld.GetV(sPrpParentTbl));
                                // An empty parent table name means the parent field belongs to the
                                // table being validated.
                                AGPTable oParentTbl = (string.IsNullOrEmpty(sParentTbl)) ? oTbl : Project.DB.TableItem(sParentTbl);
                                // The parent and filter fields are kept only when the parent table
                                // and its field exist and the link table holds the filter field;
                                // otherwise both are cleared, while the parent table property is
                                // left as it is.
                                if (!(oParentTbl != null && oParentTbl.FieldExist(sParentFld) && oLnkTbl != null && oLnkTbl.FieldExist(sFilterFld))) {
                                    oFld.SetV(sPrpParentFld, string.Empty); oFld.SetV(sPrpFilterFld, string.Empty);
                                }
                            }
                            // A link table that is not generated itself still gets the "table_ts"
                            // unit, plus "jsdata" when the project does not use remote data.
                            if (oLnkTbl != null && !oLnkTbl.TblGen) {
                                oLnkTbl.TblSysGenUnits = AddSysGenUnits(oLnkTbl.TblSysGenUnits, "table_ts");
                                if (!Project.RemoteData) oLnkTbl.TblSysGenUnits = AddSysGenUnits(oLnkTbl.TblSysGenUnits, "jsdata");
                            }
                        }
                        if (oTbl.TblType == "REPORT" && oFld.FldHtmlTag == "FILE" && (oFld.FldType == 128 || oFld.FldType == 204 || oFld.FldType == 205)) { // binary field types
                            // The "info" unit goes to the report's source table named by
                            // TblRptSrc, and only when that table is not generated itself.
                            AGPTable oSrcTbl = Project.DB.TableItem(oTbl.TblRptSrc);
                            if (oSrcTbl != null && !oSrcTbl.TblGen) {
                                oSrcTbl.TblSysGenUnits = AddSysGenUnits(oSrcTbl.TblSysGenUnits, "info");
                            }
                        }
                        // BETWEEN in either operator slot ends as BETWEEN in the first slot and an
                        // empty second slot, e.g. "=" with "BETWEEN" becomes "BETWEEN" with "".
                        if (oFld.FldSrchOpr == "BETWEEN" || oFld.FldSrchOpr2 == "BETWEEN") {
                            if (oFld.FldSrchOpr != "BETWEEN") oFld.FldSrchOpr = "BETWEEN";
                            if (!string.IsNullOrEmpty(oFld.FldSrchOpr2)) oFld.FldSrchOpr2 = string.Empty;
                        }
                    }
                }
            }
            bool bToDB = false;
            // A missing or unparseable AuditTrailToDB value leaves bToDB false, so the audit table
            // is not marked.
            bool.TryParse(Convert.ToString(GetV("AuditTrailToDB")), out bToDB);
            if (bToDB) {
                string sAuditTbl = Convert.ToString(GetV("AuditTrailTable"));
                AGPTable oAuditTbl = Project.DB.TableItem(sAuditTbl);
                // The audit table receives the "info" unit only when it exists and is not
                // generated itself.
                if (oAuditTbl != null && !oAuditTbl.TblGen) {
                    oAuditTbl.TblSysGenUnits = AddSysGenUnits(oAuditTbl.TblSysGenUnits, "info");
                }
            }
        }

        // check if file is in cache
        private int CheckCache(string sGroup, string sKey, string sFile) {
            // Returns -1 when the file is missing; otherwise GenCache compares the file's last
            // write time and length with the entry stored under group and key.
            if (File.Exists(sFile)) {
                var fInfo = new FileInfo(sFile);
                DateTime Dt = fInfo.LastWriteTime;
                long iLen = fInfo.Length;
                return Project.GenCache.CheckCache(sGroup, sKey, Dt, iLen);
            }
            else
                return -1;
        }
        // write to cache
        private void WriteCache(string sGroup, string sKey, string sFile) {
            // A file is recorded with its real length, a directory with length 0; if neither
            // exists, nothing is recorded.
            if (File.Exists(sFile)) {
                var fInfo = new FileInfo(sFile);
                Project.GenCache.AddCache(sGroup, sKey, fInfo.LastWriteTime, fInfo.Length);
            }
            else if (Directory.Exists(sFile)) {
                var dInfo = new DirectoryInfo(sFile);
                Project.GenCache.AddCache(sGroup, sKey, dInfo.LastWriteTime, 0);
            }
        }
        // get tmp generator cache file
        private string GetTmpFileName(AGPControl Ctrl) {
            // Dots in the control id become underscores, e.g. CtrlID "a.b" with CtrlTagExt "_1"
            // gives CacheFolder\a_b_1 followed by "." and GenCacheExt.
            string sFile = Ctrl.CtrlID;
            sFile = sFile.Replace(".", "_");
            return Project.GenCache.CacheFolder + "\\" + sFile + Ctrl.CtrlTagExt + "." + Project.GenCacheExt;
        }
        // merge extension to Project.Controls
        private bool MergeExtension(string sFolder, string sExtensionName) {
            // Error code 1 covers both a missing extension and a missing control.xml; a
            // LoadControls failure below returns false without setting a code here.
            if (!Project.ExtensionExist(sExtensionName)) {
                AGPVars.p_projerrcode = 1;
                return false;
            }
            string sFile = common.ProperFolderName(sFolder) + "control.xml";
            if (!File.Exists(sFile)) {
                AGPVars.p_projerrcode = 1;
                return false;
            }
            // Controls are loaded into the shared Project.ExtControls and
            // Project.ExtControlFileMetaData, which CheckExtensionCache and WriteExtensionCache
            // also load into.
            if (!Project.LoadControls(sFile, ref Project.ExtControls, ref Project.ExtControlFileMetaData, true)) return false;
            // check version
            int iCompareResult = CheckVersion(AGPVars.ProductVersion, Project.ExtControlFileMetaData["version"]);
            // Only CheckVersion results from -1 to 1 are accepted; anything else sets error code 3
            // and keeps the extension's version string in p_projver_ext.
            if (iCompareResult < -1 || iCompareResult > 1) { AGPVars.p_projerrcode = 3; AGPVars.p_projver_ext = Project.ExtControlFileMetaData["version"]; return false; }
            // merge with main controls
            for (int ii = 0; ii < Project.ExtControls.Count; ii++) {
                AGPControl oExtCtrl = Project.ExtControls.ElementAt(ii);
                // CtrlExt is set before merging so MergeSessions can copy it onto each session,
                // and CtrlCreateScript later resolves template folders from it.
                oExtCtrl.CtrlExt = sExtensionName;  // set control's extension
                // "add" appends the control; "change" merges sessions into the first project
                // control with the same CtrlID and CtrlType and does nothing if none matches;
                // "delete" removes it; any other action is ignored.
                if (oExtCtrl.CtrlAction == "add") {
                    Project.AddControl(oExtCtrl);
                }
                else if (oExtCtrl.CtrlAction == "change") {
                    for (int k = 0; k < Project.Controls.Count; k++) {
                        AGPControl oProjCtrl = Project.Controls.ElementAt(k);
                        if (oProjCtrl.CtrlID == oExtCtrl.CtrlID && oProjCtrl.CtrlType == oExtCtrl.CtrlType) { // identical control, merge recursively
                            MergeSessions(ref oProjCtrl, ref oExtCtrl);
                            break;
                        }
                    }
                }
                else if (oExtCtrl.CtrlAction == "delete") {
                    Project.DeleteControl(oExtCtrl);
                }
            }
            return true;
        }
        // check cache for extension
        private bool CheckExtensionCache(string sExtensionName) {
            // An extension that does not exist counts as up to date, so it never forces
            // regeneration.
            if (!Project.ExtensionExist(sExtensionName)) return true;
            var oExt = Project.ExtensionItem(sExtensionName);
            int iResult = 0;
            string sTmpFolder = common.ProperFolderName(common.GetCurrentTemplateFolder(sExtensionName));
            string sFile = sTmpFolder + "control.xml";
            string sIFile = string.Empty;
            string sIFile2 = string.Empty;
            if (File.Exists(sFile)) {
                if (Project.LoadControls(sFile, ref Project.ExtControls, ref Project.ExtControlFileMetaData, true)) {
                    // Any non-zero result, meaning changed or not cached, makes the whole
                    // extension count as out of date.
                    iResult = CheckCache("extensionfiles", sExtensionName + "\\control.xml", sFile);
                    if (iResult != 0) return false;
                    for (int ii = 0; ii < Project.ExtControls.Count; ii++) {
                        AGPControl oExtCtrl = Project.ExtControls.ElementAt(ii);
                        // Controls of type "copy" are skipped, so their files never affect this
                        // check.
                        if (oExtCtrl.CtrlType.ToLowerInvariant() != "copy") {
                            sIFile = oExtCtrl.CtrlIFiles;
                            if (!string.IsNullOrEmpty(sIFile)) {  // check cache of control included file(s)
                                // The cache key is the extension name plus the path relative to
                                // the template folder, including CtrlIFolder when set;
                                // WriteExtensionCache must build the same keys.
                                if (!string.IsNullOrEmpty(oExtCtrl.CtrlIFolder)) sIFile = common.ProperFolderName(oExtCtrl.CtrlIFolder) + sIFile;
                                sIFile2 = sTmpFolder + sIFile;
                                // An included file that does not exist is skipped rather than
                                // treated as changed.
                                if (File.Exists(sIFile2)) {
                                    iResult = CheckCache("extensionfiles", sExtensionName + "\\" + sIFile, sIFile2);
                                    if (iResult != 0) return false;
                                }
                            }
                            for (int jj = 0; jj < oExtCtrl.SessionList.Count; jj++) {
                                AGPSession oSess = oExtCtrl.SessionList.ElementAt(jj);
                                sIFile = oSess.SessIFile;
                                if (!string.IsNullOrEmpty(sIFile)) {  // check cache of template(s) included by control session(s)
                                    sIFile2 = sTmpFolder + sIFile;
                                    if (File.Exists(sIFile2)) {
                                        iResult = CheckCache("extensionfiles", sExtensionName + "\\" + sIFile, sIFile2);
                                        if (iResult != 0) return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached also when control.xml is missing or fails to load, so those cases report the
            // extension as up to date.
            return true;
        }
        // write cache for extension
        private void WriteExtensionCache(string sExtensionName) {
            // Mirrors CheckExtensionCache step for step, so every key checked there has an entry
            // written here.
            if (!Project.ExtensionExist(sExtensionName)) return;
            string sTmpFolder = common.ProperFolderName(common.GetCurrentTemplateFolder(sExtensionName));
            string sFile = sTmpFolder + "control.xml";
            if (!File.Exists(sFile)) return;
            string sIFile = string.Empty;
            string sIFile2 = string.Empty;
            if (Project.LoadControls(sFile, ref Project.ExtControls, ref Project.ExtControlFileMetaData, true)) {
                WriteCache("extensionfiles", sExtensionName + "\\control.xml", sFile);
                for (int ii = 0; ii < Project.ExtControls.Count; ii++) {
                    AGPControl oExtCtrl = Project.ExtControls.ElementAt(ii);
                    if (oExtCtrl.CtrlType.ToLowerInvariant() != "copy") {
                        sIFile = oExtCtrl.CtrlIFiles;
                        if (!string.IsNullOrEmpty(sIFile)) {
                            if (!string.IsNullOrEmpty(oExtCtrl.CtrlIFolder)) sIFile = common.ProperFolderName(oExtCtrl.CtrlIFolder) + sIFile;
                            sIFile2 = sTmpFolder + sIFile;
                            if (File.Exists(sIFile2)) WriteCache("extensionfiles", sExtensionName + "\\" + sIFile, sIFile2);
                        }
                        for (int jj = 0; jj < oExtCtrl.SessionList.Count; jj++) {
                            AGPSession oSess = oExtCtrl.SessionList.ElementAt(jj);
                            sIFile = oSess.SessIFile;
                            if (!string.IsNullOrEmpty(sIFile)) {
                                sIFile2 = sTmpFolder + sIFile;
                                if (File.Exists(sIFile2)) WriteCache("extensionfiles", sExtensionName + "\\" + sIFile, sIFile2);
                            }
                        }
                    }
                }
            }
        }
        // merge session(s) recursively
        private void MergeSessions(ref AGPControl oCtrl, ref AGPControl nCtrl) {
            // Each session is stamped with the extension of the control it came from, then applied
            // by SessAction; "change" only happens when a session with the same SessValue already
            // exists, and "delete" is passed to DeleteSession by SessValue.
            for (int ii = 0; ii < nCtrl.SessionCount; ii++) {
                AGPSession nSess = nCtrl.SessionList.ElementAt(ii);
                nSess.SessExt = nCtrl.CtrlExt;
                if (nSess.SessAction == "add") {
                    oCtrl.AddSession(nSess, nSess.SessLocation, nSess.SessLocType);
                }
                else if (nSess.SessAction == "change") {
                    for (int jj = 0; jj < oCtrl.SessionCount; jj++) {
                        AGPSession oSess = oCtrl.SessionList.ElementAt(jj);
                        if (oSess.SessValue == nSess.SessValue) {
                            oCtrl.ChangeSession(nSess.SessValue, nSess);
                            break;
                        }
                    }
                }
                else if (nSess.SessAction == "delete") {
                    oCtrl.DeleteSession(nSess.SessValue);
                }
            }
        }
        // check whether control need to generate script again, returns 0-ok, 1-refresh, 2-error
        // check the control's own file first, then template included files
        private int CtrlCreateScript(ref AGPControl Ctrl) {
            // CtrlGen is reset first and set to true only on paths that return a non-zero result.
            Ctrl.CtrlGen = false;

            // process extension
            AGPVars.CurrentFolder = common.GetCurrentTemplateFolder(Ctrl.CtrlExt);
            string sFile = Ctrl.CtrlIFolder;
            if (!string.IsNullOrEmpty(sFile)) {
                string sTmpFolder1 = common.ProperFolderName(AGPVars.CurrentFolder) + sFile.Trim();
                // A missing include folder returns 2 without setting Project.ProjErr.
                if (!Directory.Exists(sTmpFolder1)) return 2;  // file not found
            }
            sFile = common.GetFileName(GetTmpFileName(Ctrl));
            // The cached date is looked up by the temp file's name; DateTime.MinValue means there
            // is no entry, so the control is generated.
            DateTime Dt = Project.GenCache.GetCacheDate(Project.GenCacheExt, sFile);  // tagging date of control
            if (Dt == DateTime.MinValue) { Ctrl.CtrlGen = true; return 1; }  // generate
            string sFile2 = GetTmpFileName(Ctrl);
            if (!File.Exists(sFile2)) { Ctrl.CtrlGen = true; return 1;  }  // generate
            sFile = Ctrl.CtrlIFiles;  // check control's own file first
            if (!string.IsNullOrEmpty(sFile)) {
                // CtrlIFiles is a comma-separated list, e.g. "a.php, b.php"; each name is trimmed
                // before use.
                string[] sFilesArray = Ctrl.CtrlIFiles.Split(',');
                foreach(string ss in sFilesArray) {
                    string sTmplFile = common.ProperFolderName(AGPVars.CurrentFolder) + ss.Trim();
                    if (File.Exists(sTmplFile)) {
                        // The cache id combines CtrlID and CtrlTagExt, so tagged variants of one
                        // control track their checked files separately in FileCacheList.
                        int iResult = CheckFileCache(Ctrl.CtrlID + Ctrl.CtrlTagExt, ss.Trim(), AGPVars.CurrentFolder, Dt);  // check file cache, fast method
                        if (iResult != 0) { Ctrl.CtrlGen = true; return iResult; } // generate
                    }
                    else { Project.ProjErr = "Missing \"" + ss + "\" in template folder \"" + AGPVars.CurrentFolder + "\". Generation aborted."; return 2; }  // exit
                }
                // Session templates are checked only inside this block, so a control with no files
                // of its own skips them.
                for (int jj = 0; jj < Ctrl.SessionList.Count; jj++) {  // check dynamic session containing template files
                    AGPSession oSess = Ctrl.SessionList.ElementAt(jj);
                    if (oSess.SessType == "key" && !string.IsNullOrEmpty(oSess.SessIFile)) {
                        string sCurrentFolder = common.GetCurrentTemplateFolder(oSess.SessExt);
                        sFile = oSess.SessIFile.Trim();
                        string sTmplFile = common.ProperFolderName(sCurrentFolder) + sFile;
                        // A session template missing from its extension's folder is looked up in
                        // the main template folder before it is reported as missing.
                        if (!File.Exists(sTmplFile)) {  // if not found in extension template folder, use main template folder
                            sCurrentFolder = AGPVars.TemplateFolder;
                            sTmplFile = common.ProperFolderName(sCurrentFolder) + sFile.Trim();
                        }
                        if (File.Exists(sTmplFile)) {
                            int iResult = CheckFileCache(Ctrl.CtrlID + Ctrl.CtrlTagExt, sFile, sCurrentFolder, Dt);  // check file cache, fast method
                            if (iResult != 0) { Ctrl.CtrlGen = true; return iResult; } // generate
                        }
                        else { Project.ProjErr = "Missing \"" + sFile + "\" in template folder \"" + sCurrentFolder + "\". Generation aborted."; return 2; }  // exit
                    }
                }
            }
            // batch controls are always generated
            if (Ctrl.CtrlType == "batch") {
                Ctrl.CtrlGen = true;
                return 1;  // generate
            }
            return 0;  // no change
        }

        // create control cache
        private void CtrlCreateCache(AGPControl Ctrl) {
            // check control file(s)
            string sFile = Ctrl.CtrlIFiles;
            // Each listed file and each key session template is passed to AddFileCache by its
            // relative name.
            if (!string.IsNullOrEmpty(sFile)) {
                string[] sFilesArray = sFile.Split(',');
                foreach(string ss in sFilesArray) {
                    sFile = ss.Trim();
                    AddFileCache(sFile);
                }
            }

            // check session template file(s)
            for (int ii = 0; ii < Ctrl.SessionCount; ii++) {  // check session template also
                AGPSession oSess = Ctrl.SessionList.ElementAt(ii);
                if (oSess.SessType == "key") {
                    if (!string.IsNullOrEmpty(oSess.SessIFile)) {
                        sFile = oSess.SessIFile.Trim();
                        AddFileCache(sFile);
                    }
                }
            }
        }

        // add file cache
        private void AddFileCache(string sController) {
            // FileCacheList holds bare names here, while CheckFileCache stores "ID|file" entries
            // in the same list; this guard also stops include cycles.
            if (FileCacheList.Contains(sController)) return;  // already in list, just exit
            FileCacheList.Add(sController);
            // Every existing copy, in the main folder and in enabled extensions, is registered
            // under the same relative name, and the includes of each copy are followed.
            List<string> sFileList = GetFileList(sController);
            foreach (string sFile in sFileList) {
                if (File.Exists(sFile)) {
                    Project.FileCache.AddFileCache(sFile, sController);  // add to cache
                    string sWkStr = common.LoadFile(sFile);
                    var oIncFiles = IncludeFiles(sWkStr);
                    foreach (string sIncFile in oIncFiles) {
                        AddFileCache(sIncFile);  // recursive
                    }
                }
            }
        }

        // get the list of files (main first then extension)
        private List<string> GetFileList(string sFile) {
            // The main template folder comes first, then enabled extensions in sequence 1 to
            // ExtensionCount; missing copies are left out, so the list can be empty.
            List<string> oList = new List<string>();
            string sMainFile = common.ProperFolderName(AGPVars.TemplateFolder) + sFile;
            if (File.Exists(sMainFile)) oList.Add(sMainFile);
            for (int jj = 1; jj <= Project.ExtensionCount; jj++) {
                AGPExtension oExt = Project.ExtensionSeq(jj);
                string sExt = oExt.Name;
                if (oExt.Enabled) {
                    string sExtFile = common.ProperFolderName(common.GetCurrentTemplateFolder(sExt)) + sFile;
                    if (File.Exists(sExtFile)) oList.Add(sExtFile);
                }
            }
            return oList;
        }
        /// <summary>
        /// Returns true only when the file exists and GenCache returns 0 for it under the module
        /// and file name; SaveSyscodeFileCache writes the entry that this reads.
        /// </summary>
        private bool CheckSyscodeFileCache(string sFile, string sFolder, string sModule) {
            string sFile2 = common.ProperFolderName(sFolder) + sFile;
            if (File.Exists(sFile2)) {
                var fInfo = new FileInfo(sFile2);
                return Project.GenCache.CheckCache(sModule, sFile, fInfo.LastWriteTime, fInfo.Length) == 0;
            }
            else return false;
        }
        private void SaveSyscodeFileCache(string sFile, string sFolder, string sModule) {
            string sFile2 = common.ProperFolderName(sFolder) + sFile;
            if (File.Exists(sFile2)) {
                var fInfo = new FileInfo(sFile2);
                Project.GenCache.AddCache(sModule, sFile, fInfo.LastWriteTime, fInfo.Length);
            }
        }

        // check file cache
        // sFile = file name
        // Dt = file data from generation cache
        // return: 0-unchanged, 1-changed, 2-error
        private int CheckFileCache(string sID, string sFile, string sFolder, DateTime Dt) {
            // Entries of the form "ID|file" record files already being checked or checked for this
            // control, so a shared include is read only once per control and files that include
            // each other end.
            if (FileCacheList.Find(s => s == sID + "|" + sFile) != null) return 0;
            // The entry is added before the file is read, so an include chain that leads back to
            // this file returns 0 instead of recursing forever.
            FileCacheList.Add(sID + "|" + sFile);
            string sFile2 = common.ProperFolderName(sFolder) + sFile;
            if (!File.Exists(sFile2)) {
                // A file missing from the given folder is looked up in the main template folder,
                // unless the given folder already is the main one.
                if (sFolder != AGPVars.TemplateFolder) sFile2 = common.ProperFolderName(AGPVars.TemplateFolder) + sFile;
            }
            if (File.Exists(sFile2)) {
                var fInfo = new FileInfo(sFile2);
                // Any file written after the control's cached date counts as changed, e.g. a
                // cached date of 10:00 and a write time of 10:05 returns 1 at once.
                if (DateTime.Compare(fInfo.LastWriteTime, Dt) > 0) return 1;  // modified
                string sWkStr = common.LoadFile(sFile2);
                var oIncFiles = IncludeFiles(sWkStr);
                foreach (string sIncFile in oIncFiles) {
                    // Includes are checked with the same folder and date as the including file,
                    // and a file that includes itself is skipped.
                    if (sIncFile != sFile && FileCacheList.Find(s => s == sID + "|" + sIncFile) == null) {
                        int iResult = CheckFileCache(sID, sIncFile, sFolder, Dt);  // recursive
                        if (iResult != 0) return iResult;
                    }
                }
                return 0;  // unchanged
            }
            else { Project.ProjErr = "Missing \"" + sFile + "\" in template folder \"" + sFolder + "\". Generation aborted."; return 2; }  // error, abort
        }

        // parse include file declaration
        private List<string> IncludeFiles(string str) {
            List<string> slist = new List<string>();
            // Group 1 is lazy, so it stops at the first "/" that can still reach "##-->"; e.g.
            // "<!--##include footer.php/x##-->" gives "footer.php". Matching ignores case.
            string pattern = "<!--##include ([\\S]*?)/([\\S]*?)##-->";
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(str, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                string sfile = m.Groups[1].Value;
                // Group 2 is not used; names are kept once each, in order of first appearance.
                if (!slist.Contains(sfile)) slist.Add(sfile);
            }
            return slist;
        }
    }
}
