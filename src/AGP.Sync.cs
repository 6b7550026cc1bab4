/*
 * Reconciles the project's table and field definitions with a freshly loaded database schema,
 * either for the whole database or for one table. A full run loads Project.DBSchema, lets the user
 * map renamed tables and then renamed fields onto their old entries through a mapping dialog, and
 * applies added, retyped and deleted tables and fields. It then refreshes custom views, link
 * tables, reports, master-detail links, menu links and the sync log. Renames, additions, type
 * changes and deletions are recorded as "A", "C" or "D" entries in SyncList through AddSyncItem.
 * Renames must come before the schema pass, because that pass deletes any project table or field
 * with no exact schema match. AGPVars.SyncType holds "ALL" or "TABLE" while a run is in progress,
 * and SyncCustom reads it to decide whether to refresh dependent reports itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace DORLERO
{
    public partial class AGP
    {
        /// <summary>
        /// Counts how far a report table has drifted from its source table. A source field missing
        /// from the report counts as new. A field present in both counts as modified when ChkField
        /// returns false and as same otherwise. Deleted is whatever is left of the report's
        /// non-custom fields after those matches. Example: 5 non-custom report fields, with 4 same,
        /// 1 modified and 1 source-only field, give deleted = 5 - (1 + 4) = 0 and a result of 1 + 1
        /// + 0 = 2. A missing table, a custom report or a missing source returns 0 without
        /// counting.
        /// </summary>
        private int ChkReport(string sTable)
        {
            int iNewField = 0;
            int iModifiedField = 0;
            int iDeletedField = 0;
            int iSameField = 0;
            AGPTable Tbl = Project.DB.TableItem(sTable);
            if (Tbl == null) return 0;

            string sSrcTbl = Tbl.TblRptSrc;
            // Custom reports are not compared with a source, so any earlier error text is cleared
            // and the report counts as unchanged.
            if(Tbl.TblReportType=="custom") // Custom view
            {
                Tbl.TblCustomError = string.Empty;
                return 0;
            }
            if (!Project.DB.TableExist(sSrcTbl))
            {
                // The error is stored on the report table rather than returned, so the caller
                // still just sees 0.
                Tbl.TblCustomError = AGPVars.ProductDispName + ": Source Table not found";
                return 0;
            }
            AGPTable SrcTbl = Project.DB.TableItem(sSrcTbl);
            int iValidFld = 0;
            // Custom fields are left out of this total because only non-custom fields are expected
            // to have a source counterpart, and the total is used to derive deletions.
            foreach (AGPField fld in Tbl._Fields)
            {
                if (!fld.FldIsCustom) iValidFld++;
            }
            foreach (AGPField SrcFld in SrcTbl._Fields)
            {
                // Fields are paired by name only; ChkField then decides whether a paired field
                // differs.
                if (Tbl.FieldExist(SrcFld.FldName))
                {
                    AGPField ReportFld = Tbl.FieldItem(SrcFld.FldName);
                    if (!ChkField(SrcFld, ReportFld))
                    {
                        iModifiedField++;
                    }
                    else
                        iSameField++;
                }
                else
                {
                    iNewField++;
                }
            }
            // Matched fields exist in both tables, so the remainder of the non-custom count had no
            // source counterpart and is treated as deleted.
            iDeletedField = iValidFld - (iModifiedField + iSameField);
            return iNewField + iModifiedField + iDeletedField;
        }
        public void SynchronizeDB(bool CheckLinkDb)
        {
            // Set before any step runs; SyncCustom sees "ALL" and leaves report refresh to
            // SyncAllReports further down.
            AGPVars.SyncType = "ALL";
            // An already loaded schema is reused; otherwise the database is loaded with an empty
            // string where SyncTable passes a single table name.
            if (Project.DBSchema == null)
            {
                Project.DBSchema = new AGPDatabase();
                Project.DBSchema.DBLoadSchema = true;
                int lErr = Project.DBSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath,
                    Project.DB.DBUseServerMapPath, Project.DB.DBConnstr, Project.DB.DBSchema,
                    Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID,
                    Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, string.Empty, string.Empty);
                // On a load failure the project error is prefixed with the database name and type,
                // the half-built schema is dropped and SyncType is cleared so no run appears to be
                // in progress.
                if (lErr != 0)
                {
                    Project.ProjErrDb = Project.DB.DBID;
                    Project.ProjErr = "Load database " + Project.DB.DBName + "(" + Project.DB.DBType + ") failed. Reason: " + Project.ProjErr;
                    Project.DBSchema = null;
                    AGPVars.SyncType = string.Empty;
                    return;
                }
            }
            // The rename dialogue must run first: it renames project tables and fields to the
            // schema names the user maps them to, so SyncSchema sees them as matches instead of
            // deleting the old entries and adding new ones.
            SyncDialogue("");

            SyncSchema("");

            // The schema is released once tables and views are synchronized, so the next full run
            // loads it afresh.
            Project.DBSchema = null;

            // Synchronize Custom View
            SyncAllCustoms();

            // Synchronize Link Tables
            if (CheckLinkDb)
                SyncAllLinkTables();

            // Synchronize Report
            SyncAllReports();

            // Synchronize Master Details
            SyncMasterDetails();

            // Synchronize Menu Link Records
            SyncMenu();

            // Write Sync Log
            WriteSyncLog();

            SetTableKey();

            // Set Database Compat Data Type
            SetDBDataTypeCompat();
            AGPVars.SyncType = string.Empty;
        }

        /// <summary>
        /// Synchronizes one table, view, custom view or link table, then refreshes the reports
        /// built on it and runs the master-detail, menu and log steps. Failures are reported
        /// through Project.ProjErr followed by an early return.
        /// </summary>
        public void SyncTable(string TableName)
        {
            if (DBCnt == 0)
                return;

            if (!Project.DB.TableExist(TableName))
            {
                Project.ProjErr = "Table not exist.";
                return;
            }
            AGPTable Tbl = Project.DB.TableItem(TableName);
            // Only these four types can be synchronized here; any other type, such as a report, is
            // rejected with an error.
            if (Tbl.TblType != "TABLE" && Tbl.TblType != "VIEW" &&
                Tbl.TblType != "CUSTOMVIEW" && Tbl.TblType != "LINKTABLE")
            {
                Project.ProjErr = "Incorrect table type.";
                return;
            }
            AGPVars.SyncType = "TABLE";
            // The change list is cleared so it holds only the entries from this table's run.
            SyncList.Clear();
            if (Tbl.TblType == "CUSTOMVIEW") // Custom View
            {
                SyncCustom(TableName);
            }
            else if (Tbl.TblType == "LINKTABLE")
            {
                SyncLinkTable(TableName);
            }
            else
            {
                // A table or view gets its own schema load, with TableName passed where
                // SynchronizeDB passes an empty string.
                Project.DBSchema = new AGPDatabase();
                Project.DBSchema.DBLoadSchema = true;
                int lErr = Project.DBSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath,
                    Project.DB.DBUseServerMapPath,
                    Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost,
                    Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID,
                    Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, TableName, String.Empty);
                // Unlike SynchronizeDB, a failed load leaves Project.ProjErr without a database
                // prefix and does not clear SyncType.
                if (lErr != 0)
                {
                    Project.ProjErrDb = Project.DB.DBID;
                    Project.DBSchema = null;
                    return;
                }
                // The dialogue can rename the project table to a schema name, so its return value,
                // not TableName, is the name SyncSchema must filter on.
                string sTable = SyncDialogue(TableName);
                SyncSchema(sTable);
                Project.DBSchema = null;
            }

            // Synchronize Report
            foreach (AGPTable RptTbl in Project.DB._Tables)
            {
                // Every report whose source is this table, by its current name, is refreshed.
                if (RptTbl.TblType == "REPORT" && RptTbl.TblRptSrc == Tbl.TblName)
                    SyncReport(RptTbl.TblName);
            }

            // Synchronize Master Details
            SyncMasterDetails();

            // Synchronize Menu Link Records
            SyncMenu();

            // Write Sync Log
            WriteSyncLog();

            SetTableKey();
            AGPVars.SyncType = string.Empty;
        }
        /// <summary>
        /// Lets the user map schema names with no project counterpart onto project names with no
        /// schema counterpart. This is done first for tables and views, then for the fields of each
        /// loaded table, and the project entries are renamed to the chosen schema names. Each
        /// rename is logged as a "C" entry and mirrored into master-detail records so those links
        /// survive. Returns TableName, changed to the new name when the filtered table itself was
        /// renamed; an empty TableName means every table.
        /// </summary>
        private string SyncDialogue(string TableName="")
        {
            // Maps each new table name to its old one, so field renames in a renamed table can be
            // logged under the table's earlier name.
            Dictionary<string, string> oldNew = new Dictionary<string, string>();
            SyncList.Clear();
            string[] tablemodes = { "TABLE", "VIEW" };

            // Tables and views are matched in separate passes, so a table is only ever mapped to a
            // table and a view only to a view.
            for (int n = 0; n < tablemodes.Length; n++)
            {
                string tablemode = tablemodes[n];
                string lowMode = tablemode.ToLowerInvariant();
                // newTableNames collects names found only in the schema (the new
                // side), and oldTableNames collects project names with no schema match (the old
                // side).
                List<string> oldTableNames = new List<string>();
                List<string> newTableNames = new List<string>();

                // Sync flags for this mode are reset, and custom fields start as synced so the
                // field pass below never offers them as old fields.
                foreach (AGPTable tbl in Project.DB._Tables)
                {
                    if (tbl.TblType == tablemode)
                    {
                        tbl.TblSync = false;
                        foreach (AGPField fld in tbl._Fields)
                        {
                            if (fld.FldIsCustom)
                                fld.FldSync = true;
                            else
                                fld.FldSync = false;
                        }
                    }
                }

                // find and record new tables 
                foreach (AGPTable SchemaTbl in Project.DBSchema._Tables)
                {
                    if (SchemaTbl.TblType == tablemode)
                    {
                        // A schema table counts as existing only when a project table has the same
                        // name and type; a same-name table of the other type still ends up in
                        // newTableNames.
                        AGPTable dt = Project.DB._Tables.Find(t => t.TblName == SchemaTbl.TblName && t.TblType == SchemaTbl.TblType);
                        if (dt == null) newTableNames.Add(SchemaTbl.TblName);
                        else dt.TblSync = true;
                    }
                }

                foreach (AGPTable dt in Project.DB._Tables)
                {
                    // Unmatched project tables are filtered by TableName, so in single-table mode
                    // only that table can be offered as an old name.
                    if (!dt.TblSync && dt.TblType == tablemode && (string.IsNullOrEmpty(TableName) || TableName == dt.TblName))
                    {
                        oldTableNames.Add(dt.TblName);
                    }
                }
                // The dialog is only shown when there are names on both sides to pair up.
                if (newTableNames.Count > 0 && oldTableNames.Count > 0)
                {
                    var caption = "New " + lowMode + " found in schema";
                    var title = "To use old settings, please select the old " + lowMode + "(s) which you would like to map to the new " + lowMode + "(s)";
                    var leftColumnCaption = "New " + lowMode;
                    var rightColumnCaption = "Old " + lowMode;

                    // The schema-only names are the dialog rows and the project-only names are the
                    // options, so matchedNames[i] is the project table the user picked for schema
                    // name newNames[i], or that same schema name when none was picked.
                    var matchedNames = MatchNewNames(caption, title, leftColumnCaption, rightColumnCaption, newTableNames, oldTableNames).ToArray();
                    var newNames = newTableNames.ToArray();
                    for (var i = 0; i < newNames.Length; i++)
                    {
                        // An unchanged entry means nothing was picked for that row, or the dialog
                        // was cancelled, so no rename happens.
                        if (matchedNames[i] != newNames[i])
                        {
                            Project.DB.ChangeTable(matchedNames[i], newNames[i]);
                            // Keeps the filter pointing at the table after its rename, so the
                            // field pass and the caller use the new name.
                            if (matchedNames[i] == TableName) TableName = newNames[i];
                            // The log entry and the oldNew mapping are added only when a table now
                            // exists under the new name.
                            if (Project.DB.TableExist(newNames[i]))
                            {
                                AddSyncItem("C", Project.DB.TableItem(newNames[i]).TblType, matchedNames[i],
                                    string.Empty, "Rename "+ matchedNames[i] + " to " +newNames[i], newNames[i], string.Empty);
                                oldNew.Add(newNames[i], matchedNames[i]);
                            }

                            // Master-detail records refer to tables by name, so both the master
                            // and the detail role are rewritten to keep the links intact.
                            foreach (AGPMasterDetail md in Project.MasterDetails)
                            {
                                if (md.MasterTable == matchedNames[i]) md.MasterTable = newNames[i];
                                if (md.DetailTable == matchedNames[i]) md.DetailTable = newNames[i];
                            }
                        }
                    }
                }
            }
            // Field matching runs after all table renames, so project tables are looked up here by
            // their schema names.
            List<string> oldFields = new List<string>();
            List<string> newFields = new List<string>();
            //按表匹配
            foreach (AGPTable SchemaTable in Project.DBSchema._Tables)
            {
                AGPTable tbl =  Project.DB.TableItem(SchemaTable.TblName);
                // Only project tables that are loaded take part, and in single-table mode only the
                // filtered one.
                if (tbl!=null && (string.IsNullOrEmpty(TableName) || TableName == SchemaTable.TblName) && tbl.TblLoaded) // table exist
                {
                    newFields.Clear();
                    oldFields.Clear();
                    foreach (AGPField SchemaField in SchemaTable._Fields)
                    {
                        // A project field with the same name as a schema field is flagged synced;
                        // the remaining schema fields become the dialog rows.
                        if (tbl.FieldExist(SchemaField.FldName)) tbl.FieldItem(SchemaField.FldName).FldSync = true;
                        else newFields.Add(SchemaField.FldName);
                    }
                    foreach (AGPField Field in tbl._Fields)
                    {
                        // Unflagged project fields become the options; custom fields of tables and
                        // views were flagged in the reset above and are left out.
                        if (!Field.FldSync) oldFields.Add(Field.FldName);
                    }
                    if (newFields.Count > 0 && oldFields.Count > 0)
                    {
                        var caption = "Table: " + tbl.TblName + " - New fields found in schema";
                        var title = "To use old settings, please select the old fields which you would like to map to the new fields";
                        var leftColumnCaption = "New field";
                        var rightColumnCaption = "Old field";


                        // Here newFields (schema-only) are the rows and oldFields (project-only)
                        // the options, so newNames holds schema names and matchedNames[i] is the
                        // project field chosen for each.
                        var matchedNames = MatchNewNames(caption, title, leftColumnCaption, rightColumnCaption, newFields, oldFields).ToArray();
                        var newNames = newFields.ToArray();

                        for (int i = 0; i < newNames.Length; i++)
                        {
                            if (matchedNames[i] != newNames[i])
                            {
                                tbl.ChangeField(matchedNames[i], newNames[i]);
                                string sTablename = tbl.TblName;
                                // The log keeps the table name from before any table rename made
                                // earlier in this run, looked up through oldNew.
                                if (oldNew.ContainsKey(sTablename))
                                        sTablename = oldNew[sTablename];
                                // The entry is logged only when a field now exists under the new
                                // name.
                                if(tbl.FieldExist(newNames[i]))
                                {
                                    AddSyncItem("C", "Field", sTablename, matchedNames[i], "Rename "+matchedNames[i]+" to "+newNames[i], tbl.TblName, newNames[i]);
                                }
                                // Relations of every master-detail record in which this table is
                                // master or detail have matching field names rewritten.
                                foreach (AGPMasterDetail md in Project.MasterDetails)
                                {
                                    if (md.MasterTable == tbl.TblName)
                                    {
                                        foreach (AGPRelation rcd in md.Relations)
                                        {
                                            if (rcd.MasterField == matchedNames[i]) rcd.MasterField = newNames[i];
                                            if (rcd.DetailField == matchedNames[i]) rcd.DetailField = newNames[i];
                                        }
                                    }
                                    if (md.DetailTable == tbl.TblName)
                                    {
                                        foreach (AGPRelation rcd in md.Relations)
                                        {
                                            if (rcd.MasterField == matchedNames[i]) rcd.MasterField = newNames[i];
                                            if (rcd.DetailField == matchedNames[i]) rcd.DetailField = newNames[i];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return TableName;
        }
        /// <summary>
        /// Runs the same field-rename dialogue as SyncDialogue for one link table against its
        /// schema table. Project fields are renamed to the mapped schema names, each rename is
        /// logged as a "C" entry, and master-detail relation fields are rewritten. Nothing happens
        /// unless both tables are given and the project table is loaded. Tbl is changed only
        /// through its members, never reassigned.
        /// </summary>
        private void SyncLinkDialogue(ref AGPTable Tbl, AGPTable SchemaTbl)
        {
            List<string> oldFields = new List<string>();
            List<string> newFields = new List<string>();
            if (Tbl != null && Tbl.TblLoaded && SchemaTbl != null)
            {
                // Custom fields start as synced so they are never offered as old fields.
                foreach (AGPField Field in Tbl._Fields)
                {
                    if (Field.FldIsCustom)
                        Field.FldSync = true;
                    else
                        Field.FldSync = false;
                }

                newFields.Clear();
                oldFields.Clear();
                // find and record any new fields
                foreach (AGPField SchemaField in SchemaTbl._Fields)
                {
                    // Name matches are flagged; the remaining schema fields become the dialog
                    // rows.
                    if (Tbl.FieldExist(SchemaField.FldName)) Tbl.FieldItem(SchemaField.FldName).FldSync = true;
                    else newFields.Add(SchemaField.FldName);
                }
                // find and record any deleted fields
                foreach (AGPField Field in Tbl._Fields)
                {
                    if (!Field.FldSync) oldFields.Add(Field.FldName);
                }

                if (newFields.Count > 0 && oldFields.Count > 0)
                {

                    var caption = "Link Table: " + Tbl.TblName + " - New fields found in schema";
                    var title = "To use old settings, please select the old fields which you would like to map to the new fields";
                    var leftColumnCaption = "New field";
                    var rightColumnCaption = "Old field";


                    // Rows are schema-only names and options are project-only names, so
                    // matchedNames[i] is the project field chosen for schema field newNames[i].
                    var matchedNames = MatchNewNames(caption, title, leftColumnCaption, rightColumnCaption, newFields, oldFields).ToArray();
                    var newNames = newFields.ToArray();

                    for (int i = 0; i < newNames.Length; i++)
                    {
                        if (matchedNames[i] != newNames[i])
                        {
                            Tbl.ChangeField(matchedNames[i], newNames[i]);
                            // Logged only when a field now exists under the new name.
                            if (Tbl.FieldExist(newNames[i]))
                            {
                                AddSyncItem("C", "Field", Tbl.TblName, matchedNames[i], "Rename " + matchedNames[i] + " to " + newNames[i], Tbl.TblName, newNames[i]);
                            }
                            foreach (AGPMasterDetail md in Project.MasterDetails)
                            {
                                if (md.MasterTable == Tbl.TblName)
                                {
                                    foreach (AGPRelation rcd in md.Relations)
                                    {
                                        if (rcd.MasterField == matchedNames[i]) rcd.MasterField = newNames[i];
                                        if (rcd.DetailField == matchedNames[i]) rcd.DetailField = newNames[i];
                                    }
                                }
                                if (md.DetailTable == Tbl.TblName)
                                {
                                    foreach (AGPRelation rcd in md.Relations)
                                    {
                                        if (rcd.MasterField == matchedNames[i]) rcd.MasterField = newNames[i];
                                        if (rcd.DetailField == matchedNames[i]) rcd.DetailField = newNames[i];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the mapping dialog with each new name as a row and each old name as an option.
        /// Returns one name per row in the order of newNameList: the option the user chose, or the
        /// row's own name when nothing was chosen. Example: rows A and B with options X and Y,
        /// where only B is mapped to X, give [A, X]. If Execute returns false, the input list
        /// itself is returned, so callers see every name unchanged and rename nothing.
        /// </summary>
        private List<string> MatchNewNames(string caption, string title, string leftColumnCaption, string rightColumnCaption, List<string> newNameList, List<string> oldNameList)
        {
            var oDialog = new ewUtils.MappingForm();
            oDialog.Caption = caption;
            oDialog.Title = title;
            oDialog.LeftColumnCaption = leftColumnCaption;
            oDialog.RightColumnCaption = rightColumnCaption;
            for(int i=0;i<newNameList.Count;i++)
                oDialog.AddItem(newNameList.ElementAt(i));
            for (int i = 0; i < oldNameList.Count; i++)
                oDialog.AddOption(oldNameList.ElementAt(i));
            if (oDialog.Execute())
            {
                var newName = new List<string>();
                for(int i=0;i<newNameList.Count;i++)
                {
                    // A null or empty selection leaves the row unmapped, so it keeps its own name.
                    string sMatch = oDialog.GetItem(newNameList.ElementAt(i));
                    if(!string.IsNullOrEmpty(sMatch))
                        newName.Add(sMatch);
                    else
                        newName.Add(newNameList.ElementAt(i));
                }
                oDialog = null;
                return newName;
                
            }
            else
            {
                oDialog = null;
                return newNameList;
            }
        }
        /// <summary>
        /// Sync table by schema
        /// </summary>
        /// <param name="TableName">table to sync, leave empty for all tables</param>
        private void SyncSchema(string TableName="")
        {
            // Applies the schema to project tables and views in scope. Matched tables have their
            // table and field settings refreshed, changed field types and keys are handled,
            // schema-only tables and fields are added, and project entries with no schema match
            // are deleted. Matching is by exact name and type, so it relies on SyncDialogue having
            // already renamed mapped entries. The host is taken from the schema only when the
            // project has none, and the DBMS version only when the schema reports one.
            if (string.IsNullOrEmpty(Project.DB.DBHost) && !string.IsNullOrEmpty(Project.DBSchema.DBHost))
                Project.DB.DBHost = Project.DBSchema.DBHost;
            if (!string.IsNullOrEmpty(Project.DBSchema.DBDBMSVer))
                Project.DB.DBDBMSVer = Project.DBSchema.DBDBMSVer;

            bool bAllTables = string.IsNullOrEmpty(TableName);
            // A full sync overwrites host, DBMS version and provider name outright and shows a
            // progress status, which is closed at the end only in this case.
            if (bAllTables)
            {
                Project.DB.DBHost = Project.DBSchema.DBHost;
                Project.DB.DBDBMSVer = Project.DBSchema.DBDBMSVer;
                Project.DB.DBProviderName = Project.DBSchema.DBProviderName;

                const string m = "Synchronizing Tables and Views";
                AGPVars.STATUS.ShowStatus(lhWnd, m);
                AGPVars.STATUS.DispStatus("Please wait...");

            }
            // Each table and view in scope starts unsynced with its messages cleared; custom
            // fields start synced, so the delete pass below never removes them.
            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if ((string.IsNullOrEmpty(TableName) || TableName == Tbl.TblName)
                    && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW"))
                {
                    Tbl.TblSync = false;
                    Tbl.TblSyncMessage = string.Empty;
                    foreach (AGPField Fld in Tbl._Fields)
                    {
                        if (Fld.FldIsCustom) Fld.FldSync = true;
                        else Fld.FldSync = false;
                        Fld.FldSyncMessage = string.Empty;
                    }
                }
            }
            // find table which exist in both project and schema
            foreach (AGPTable SchemaTbl in Project.DBSchema._Tables)
            {
                if ((string.IsNullOrEmpty(TableName) || TableName == SchemaTbl.TblName)
                    && (SchemaTbl.TblType == "TABLE" || SchemaTbl.TblType == "VIEW"))
                {
                    // A schema table matches only a project table with the same name and type;
                    // anything else goes to the type-change or add branch.
                    AGPTable dt = Project.DB._Tables.Find(t => t.TblName == SchemaTbl.TblName && t.TblType == SchemaTbl.TblType);
                    if (dt != null)
                    {
                        // find tables which exist in both project and schema
                        dt.TblSync = true;
                        // For a table that is not loaded, only the synced flag is set and its
                        // fields are left untouched.
                        if (dt.TblLoaded == true)
                        {
                            CopyTableSchema(ref dt, SchemaTbl, false);
                            // find fields which exist in both project and schema
                            foreach (AGPField SchemaFld in SchemaTbl._Fields)
                            {
                                // A field matching on name and type is refreshed without
                                // reinitializing, and a custom field that now exists in the schema
                                // stops being custom.
                                AGPField Fld = dt._Fields.Find(f => f.FldName == SchemaFld.FldName && f.FldType == SchemaFld.FldType);
                                if (Fld != null)
                                {
                                    Fld.FldSync = true;
                                    if (Fld.FldIsCustom) Fld.FldIsCustom = false;
                                    CopyFieldSchema(SchemaFld, ref Fld, false);
                                }
                                else
                                {
                                    // A same-name field with a different type is kept and retyped,
                                    // so its user settings survive.
                                    Fld = dt.FieldItem(SchemaFld.FldName);
                                    if (Fld != null)
                                    {
                                        //field name exists but the different data type
                                        if (SchemaFld.FldType != Fld.FldType)
                                        {
                                            Fld.FldSyncMessage = "Changed type from " + Fld.FldType + " to " + SchemaFld.FldType;
                                            AddSyncItem("C", "Field", dt.TblName, Fld.FldName, Fld.FldSyncMessage, "", "");
                                            Fld.FldSync = true;
                                            // The old type is saved before CopyFieldSchema
                                            // overwrites FldType. It is needed to compare
                                            // GetFieldType results, and type defaults are reloaded
                                            // only when those results differ.
                                            int iOldType = Fld.FldType;
                                            CopyFieldSchema(SchemaFld, ref Fld, false);
                                            if (AGPVars.GetFieldType(SchemaFld.FldType) != AGPVars.GetFieldType(iOldType))
                                                Fld.LoadFldDataTypeDefault();
                                        }
                                    }
                                    else
                                    {
                                        // find fields which only exist in schema
                                        if (dt.AddField(SchemaFld.FldName))
                                        {
                                            Fld = dt.FieldItem(SchemaFld.FldName);
                                            Fld.FldSyncMessage = "Added field";
                                            AddSyncItem("A", "Field", dt.TblName, Fld.FldName, Fld.FldSyncMessage, "", "");
                                            Fld.FldSync = true;
                                            CopyFieldSchema(SchemaFld, ref Fld, true);
                                        }
                                    }
                                }
                            }

                            dt.SetFieldSeq(1);

                            if (dt.TblType == "TABLE")
                            {
                                // Display a message if the keys are different
                                if(common.SortKey(dt.TblKey) != common.SortKey(SchemaTbl.TblKey))
                                {
                                    // The keys are compared after passing both through
                                    // common.SortKey. A return of 1 from ShowQuestion is handled
                                    // as Update; any other value keeps the project key.
                                    var iRet=AGPVars.STATUS.ShowQuestion("Primary key for '" + dt.TblName + "' has been modified",
                                                "Do you want to keep or update the primary key?",
                                                "Keep,Update");
                                    // update
                                    if (iRet == 1)
                                    {
                                        dt.TblSyncMessage = "Changed key from " + dt.TblKey + " to " + SchemaTbl.TblKey;
                                        AddSyncItem("C", dt.TblType, dt.TblName, string.Empty, dt.TblSyncMessage, "", "");
                                        dt.TblKey = SchemaTbl.TblKey;
                                    }                                }
                            }
                            SetFldFromTblKey(dt.TblName);
                        }
                    }
                    else
                    {
                        //table name exists but in different type.
                        bool bSetup = false;
                        // Reached when no project table has both the name and the type; TableItem
                        // then finds either a same-name table of another type or nothing.
                        dt = Project.DB.TableItem(SchemaTbl.TblName);

                        if (dt != null)
                        {
                            if (dt.TblType != SchemaTbl.TblType)
                            {
                                dt.TblSyncMessage = "Changed type from " + dt.TblType + " to " + SchemaTbl.TblType;
                                AddSyncItem("C", dt.TblType, dt.TblName, string.Empty, dt.TblSyncMessage, "", "");
                                bSetup = true;
                                // A table whose type changed loses all its fields and is rebuilt
                                // from the schema as if it were new.
                                dt._Fields.Clear();
                            }
                        } 
                        else
                        {
                            // tables which exist in schema but not in project
                            if (Project.DB.AddTable(SchemaTbl.TblName))
                            {
                                dt = Project.DB.TableItem(SchemaTbl.TblName);
                                dt.TblSyncMessage = "Add " + SchemaTbl.TblType;
                                AddSyncItem("A", SchemaTbl.TblType, dt.TblName, string.Empty, dt.TblSyncMessage, "", "");
                                dt.TblSchema = SchemaTbl.TblSchema;
                                bSetup = true;
                            }
                        }
                        if (bSetup)
                        {
                            dt.TblSync = true;
                            dt.TblType = SchemaTbl.TblType;
                            // With dynamic loading the new table is left unloaded and not
                            // generated, and its fields are not filled in now.
                            if (Project.DynamicLoadDB)
                            {
                                dt.TblLoaded = false;
                                dt.TblGen = false;
                            }
                            else
                            {
                                dt.TblLoaded = true;
                                // Otherwise the table is initialized with its type defaults, and
                                // every schema field is added as new.
                                CopyTableSchema(ref dt, SchemaTbl, true);

                                foreach (AGPField SchemaFld in SchemaTbl._Fields)
                                {
                                    if (dt.AddField(SchemaFld.FldName))
                                    {
                                        AGPField Fld = dt.FieldItem(SchemaFld.FldName);

                                        Fld.FldSyncMessage = "New field";
                                        AddSyncItem("A", "Field", dt.TblName, Fld.FldName, Fld.FldSyncMessage, "", "");
                                        CopyFieldSchema(SchemaFld, ref Fld, true);
                                        Fld.FldSync = true;
                                    }
                                }
                            }
                        }

                    }
                }

            }
            // delete old tables
            List<string> delList = new List<string>{};
            // Names are collected first and deleted after the loop, because removing items from a
            // List while enumerating it with foreach throws.
            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if ((string.IsNullOrEmpty(TableName) || Tbl.TblName==TableName) 
                    && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW" ))
                {
                    if (!Tbl.TblSync)
                    {
                        // Each field of a deleted table gets its own "D" entry in addition to the
                        // table's entry.
                        AddSyncItem("D", Tbl.TblType, Tbl.TblName, string.Empty, "Delete table", "", "");
                        foreach (AGPField Fld in Tbl._Fields)
                        {
                            AddSyncItem("D", "Field", Tbl.TblName, Fld.FldName, "Delete field", "", "");
                        }
                        delList.Add(Tbl.TblName);
                    }
                }
            }
            foreach(string str in delList)
                Project.DB.DeleteTable(str);
 
            // delete old fields
            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if ((string.IsNullOrEmpty(TableName) || Tbl.TblName==TableName) 
                    && (Tbl.TblType=="TABLE" || Tbl.TblType == "VIEW"))
                {
                    // delList is reused for each table, so it must be cleared first.
                    delList.Clear();
                    foreach (AGPField Fld in Tbl._Fields)
                    {
                        if (!Fld.FldSync)
                        {
                            AddSyncItem("D", "Field", Tbl.TblName, Fld.FldName, "Delete field", "", "");
                            delList.Add(Fld.FldName);
                        }
                    }
                    foreach (string str in delList)
                        Tbl.DeleteField(str);
                }
            }
            Project.DB.SetTableSeq(1);
            if (bAllTables)
            {
                AGPVars.STATUS.CloseStatus();
            }
        }

        /// <summary>
        /// Add sync item action
        /// </summary>
        /// <param name="Action">Add, Change, Delete</param>
        /// <param name="ItemType"></param>
        /// <param name="TableName"></param>
        /// <param name="FieldName"></param>
        /// <param name="ItemMessage"></param>
        /// <param name="NewTableName"></param>
        /// <param name="NewFieldName"></param>
        private void AddSyncItem(string Action, string ItemType, string TableName, string FieldName, string ItemMessage, string NewTableName = "", string NewFieldName = "")
        {
            // Entries are only appended, so SyncList keeps the order in which changes were made.
            // Callers here pass "A", "C" or "D" as the action and a table type or "Field" as the
            // item type.
            AGSyncItem item = new AGSyncItem();
            item.ItemAction = Action;
            item.ItemType = ItemType;
            item.ItemTableName = TableName;
            item.ItemFieldName = FieldName;
            item.ItemMessage = ItemMessage;
            item.ItemNewTableName = NewTableName;
            item.ItemNewFieldName = NewFieldName;
            SyncList.Add(item);
        }
        /// <summary>
        /// Copy Table Schema from Schema to Table
        /// </summary>
        /// <param name="Tbl">Table</param>
        /// <param name="SchemaTbl">Schema</param>
        /// <param name="bInit">Initial set Table? If yes, will load table default property for each type.</param>
        private void CopyTableSchema(ref AGPTable Tbl, AGPTable SchemaTbl, bool bInit)
        {
            // Updatability and SQL always follow the schema. On initialization the type and key
            // are also copied before LoadTableDefault runs. On a refresh the project key is kept
            // unless it is empty, because SyncSchema asks the user about key changes.
            Tbl.TblUpdatable = SchemaTbl.TblUpdatable;
            Tbl.TblSQL = SchemaTbl.TblSQL;
            if (bInit)
            {
                Tbl.TblType = SchemaTbl.TblType;
                Tbl.TblKey = SchemaTbl.TblKey;
                Tbl.LoadTableDefault();
            }
            else
            {
                if (String.IsNullOrEmpty(Tbl.TblKey)) Tbl.TblKey = SchemaTbl.TblKey;
            }
        }

        /// <summary>
        /// Copy field schema from SrcFld to DestFld 
        /// </summary>
        /// <param name="SrcFld">Source field</param>
        /// <param name="DestFld">Destition field</param>
        /// <param name="bInit">Initial set destition field? If yes, will load field default for each type</param>
        private void CopyFieldSchema(AGPField SrcFld, ref AGPField DestFld, bool bInit)
        {
            // A null field on either side makes the copy do nothing.
            if (SrcFld == null) return;
            if (DestFld == null) return;
            // Structural properties always follow the schema, and FldGenerate is set to whether
            // the field is supported.
            DestFld.FldType = SrcFld.FldType;
            DestFld.FldTypeName = SrcFld.FldTypeName;
            DestFld.NativeDataType = SrcFld.NativeDataType;
            DestFld.FldSupport = SrcFld.FldSupport;
            DestFld.FldGenerate  = DestFld.FldSupport;
            DestFld.FldIsPrimaryKey = SrcFld.FldIsPrimaryKey;
            DestFld.FldAutoIncrement = SrcFld.FldAutoIncrement;
            DestFld.FldAttribute = SrcFld.FldAttribute;
            DestFld.FldReq = SrcFld.FldReq;
            DestFld.FldSize = SrcFld.FldSize;
            DestFld.FldUniqueIdx = SrcFld.FldUniqueIdx;
            DestFld.FldZeroLen = SrcFld.FldZeroLen;
            DestFld.FldQuoteS = SrcFld.FldQuoteS;
            DestFld.FldQuoteE = SrcFld.FldQuoteE;
            // Only first-time setup takes the default value and caption from the schema, so values
            // set in the project survive later syncs.
            if (bInit)
            {
                DestFld.FldDefault = SrcFld.FldDefault;
                DestFld.FldCaption = SrcFld.FldCaption;
                DestFld.LoadFldDefault();
            }
            else
            {
                // Combine Source Table Values and Destination Table Values
                if (SrcFld.NativeDataType == 247 || SrcFld.NativeDataType == 248)
                {
                    string sTagValues = string.Empty;
                    if (!string.IsNullOrEmpty(SrcFld.FldSourceTable) && !string.IsNullOrEmpty(SrcFld.FldSourceField))
                        sTagValues = GetFldTagValues(SrcFld.FldSourceTable, SrcFld.FldSourceField);
                    else
                        sTagValues = SrcFld.FldTagValues;
                    if (!string.IsNullOrEmpty(sTagValues))
                        DestFld.FldTagValues = MergeTagValues(sTagValues, DestFld.FldTagValues);

                }
            }
        }
        /// <summary>
        /// Refreshes every custom view under one progress status and then calls SetTableSeq(1).
        /// When called from SynchronizeDB, SyncType is "ALL", so SyncCustom skips its own report
        /// refresh.
        /// </summary>
        private void SyncAllCustoms()
        {
            const string m = "Synchronizing Custom Views";

            AGPVars.STATUS.ShowStatus(lhWnd, m);
            AGPVars.STATUS.DispStatus("Please wait...");

            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if (Tbl.TblType == "CUSTOMVIEW")
                    SyncCustom(Tbl.TblName);
            }
            Project.DB.SetTableSeq(1);

            AGPVars.STATUS.CloseStatus();

        }
        // Sync custom view to generate sql
        public void SyncCustom(string sTable)
        {
            // Loads the schema of the view's custom SQL into Project.CustomViewSchema and applies
            // it to the project table's fields much as SyncSchema does, except that custom fields
            // keep their custom flag. A load error is stored on the table and logged as a "C"
            // entry, and Project.ProjErr is then cleared.
            if (DBCnt == 0)   // Empty
                return;
            AGPTable Tbl = Project.DB.TableItem(sTable);
            if (Tbl == null)
                return;
            Project.CustomViewSchema = new AGPDatabase();
            Project.CustomViewSchema.DBLoadSchema = true;
            int lErr = Project.CustomViewSchema.LoadCustomView(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath,
                    Project.DB.DBUseServerMapPath,
                    Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost,
                    Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID, 
                    Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, sTable, Tbl.TblCustomSQL);
            if (lErr != 0)
            {
                Tbl.TblCustomError = Project.ProjErr;
                Tbl.TblSyncMessage = Tbl.TblCustomError;
                AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage, "", "");
                Project.ProjErr = string.Empty;
            }
            else
            {
                Tbl.TblCustomError = string.Empty;
                // The loaded custom-view schema is read as its first table.
                AGPTable SchemaTbl = Project.CustomViewSchema.TableSeq(1);
                foreach (AGPField Fld in Tbl._Fields)
                {
                    if (Fld.FldIsCustom)
                        Fld.FldSync = true;
                    else
                        Fld.FldSync = false;
                }

                // Refresh mode keeps the project's key unless it is empty.
                CopyTableSchema(ref Tbl, SchemaTbl, false);

                foreach (AGPField SchemaFld in SchemaTbl._Fields)
                {
                    // Same three cases as SyncSchema: same name and type refreshes the field, same
                    // name with another type retypes it, and an unknown name adds it.
                    AGPField Fld = Tbl._Fields.Find(f => f.FldName == SchemaFld.FldName && f.FldType == SchemaFld.FldType);
                    if (Fld != null)
                    {
                        Fld.FldSync = true;
                        CopyFieldSchema(SchemaFld, ref Fld, false);
                    }
                    else
                    {
                        Fld = Tbl.FieldItem(SchemaFld.FldName);
                        if (Fld != null)
                        {
                            if (SchemaFld.FldType != Fld.FldType)
                            {
                                Fld.FldSyncMessage = "Change type from " + Fld.FldType + " to " + SchemaFld.FldType;
                                AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage, "", "");
                                Fld.FldSync = true;
                                int iOldType = Fld.FldType;
                                CopyFieldSchema(SchemaFld, ref Fld, false);
                                if (AGPVars.GetFieldType(SchemaFld.FldType) != AGPVars.GetFieldType(iOldType))
                                    Fld.LoadFldDataTypeDefault();
                            }
                        }
                        else
                        {
                            if (Tbl.AddField(SchemaFld.FldName))
                            {
                                Fld = Tbl.FieldItem(SchemaFld.FldName);

                                Fld.FldSyncMessage = "Add field";
                                AddSyncItem("A", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage, "", "");
                                Fld.FldSync = true;
                                CopyFieldSchema(SchemaFld, ref Fld, true);
                            }
                        }
                    }
                }
            }
            // Fields left unsynced are deleted after the loop, so the field list is not changed
            // while it is enumerated.
            List<string> delList = new List<string>();
            foreach (AGPField Fld in Tbl._Fields)
            {
                if (!Fld.FldSync)
                {
                    AddSyncItem("D", "Field", Tbl.TblName, Fld.FldName, "Delete field", "", "");
                    delList.Add(Fld.FldName);
                }
            }
            foreach (string str in delList)
                Tbl.DeleteField(str);
            // Key fields are re-flagged only when the table has a key.
            if (!string.IsNullOrEmpty(Tbl.TblKey))
                SetFldFromTblKey(Tbl.TblName);

            Tbl.ParseCustomSql();
            Tbl.SetFieldSeq(1);
            // Dependent reports are refreshed here only outside a full sync, where SyncAllReports
            // does it afterwards.
            if(AGPVars.SyncType != "ALL")
            {
                foreach (AGPTable RptTbl in Project.DB._Tables)
                {
                    if (RptTbl.TblType == "REPORT" && RptTbl.TblRptSrc == Tbl.TblName)
                    {
                        SyncReport(RptTbl.TblName);
                    }
                }
            }
            // The custom-view schema is released after each view.
            Project.CustomViewSchema = null;
           
        }
        /// <summary>
        /// Synchronizes link tables in per-database batches and then calls SetTableSeq(1). Example:
        /// tables A and B both linking "Customer" in database L1 give the L1 batch {Customer: A},
        /// while B is synchronized at once on its own, because the dictionary cannot hold the key
        /// twice.
        /// </summary>
        private void SyncAllLinkTables()
        {
            string strMessage = "Synchronizing Link Tables";
            AGPVars.STATUS.ShowStatus(lhWnd, strMessage);
            AGPVars.STATUS.DispStatus("Please wait...");

            // Split LinkTables to different databases
            Dictionary<string, Dictionary<string, string>> linkTables = new Dictionary<string, Dictionary<string, string>> { };
            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if (Tbl.TblType == "LINKTABLE")
                {
                    // Link tables are grouped by LinkDBID so each linked database is handled in
                    // one SyncLinkTables call, with LinkTableName mapped to TblName. A second
                    // project table of the same LinkTableName is synchronized on its own.
                    if (!linkTables.ContainsKey(Tbl.LinkDBID))
                        linkTables.Add(Tbl.LinkDBID, new Dictionary<string, string>());

                    // in common, TableName=LinkTableName. "Customer" links to "db1.Customer", will be the exact same name
                    // there coud be some cases we need change the TableName, for example:
                    // LinkTableName:"db1.Customer", TableName:"DB1_Customer"
                    // to support these cases, we need load database schema by LinkTableName, and save by TableName

                    if (linkTables[Tbl.LinkDBID].ContainsKey(Tbl.LinkTableName))
                        SyncLinkTables(Tbl.LinkDBID, new Dictionary<string, string>() { { Tbl.LinkTableName, Tbl.TblName } }, false, null);
                    else
                        linkTables[Tbl.LinkDBID].Add(Tbl.LinkTableName, Tbl.TblName);
                }
            }

            // Loop ALL Linked Databases
            foreach (KeyValuePair<string, Dictionary<string, string>> dbsetting in linkTables)
            {
                SyncLinkTables(dbsetting.Key,dbsetting.Value, false, null);
            }
            Project.DB.SetTableSeq(1);
            AGPVars.STATUS.CloseStatus();
        }
    }
}
