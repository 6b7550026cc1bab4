/*
 * Synchronizes the in-memory project metadata with live link databases and report source tables.
 * It also saves and loads the project as XML, exports it as JSON, and reads and writes a separate
 * language-phrase file. Link tables are refreshed in three steps: a schema is loaded into
 * Project.LinkDBSchema, its fields are merged into each project table through FldSync flags, and
 * any field left unmarked is deleted; dependent reports are then resynced the same way. Load
 * applies defaults, deserializes the file, replays unmapped root attributes as properties,
 * converts older files and can resync the database before syncing menus. Failures are reported
 * through Project.ProjErr instead of being thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DORLERO
{
	public partial class AGP
	{
		//
		// SyncLinkTables function
		//
		private void SyncLinkTables(string Dbid, Dictionary<string, string> LinkTables, bool CopySchema = false, AGPLinkDatabase SrcLinkDb = null)
		{
			// Unknown link database ids are ignored silently: no sync items are logged and the
			// link tables keep their current fields.
			if (!Project.LinkDBExist(Dbid))
				return;

			// Get source database
			AGPLinkDatabase DbItem = SrcLinkDb != null ? SrcLinkDb : Project.LinkDBItem(Dbid);

			// Process link database only
			Project.LinkDBSchema = new AGPDatabase();
			// A fresh schema object is created on every call, and DBLoadSchema and DBLinkTableList
			// are set on it before LoadDb runs.
			Project.LinkDBSchema.DBLoadSchema = true;
			Project.LinkDBSchema.DBLinkTableList = LinkTables;

			// Build filter
			string TableFilter = "#";
			// Both filters start as "#" and are passed to LoadDb as its table and exclusion
			// filters; they change only when the dictionary is empty.
			string ExceptFilter = "#";
			if (LinkTables.Count == 0) { // No link tables to sync, skip reading all tables
				TableFilter = "@"; // Filter None
				ExceptFilter = "@"; // Filter None
			}
			// LoadDb returns 0 on success. Any other value counts as failure, and the message
			// below is built from whatever Project.ProjErr holds after the call.
			int res = Project.LinkDBSchema.LoadDb(DbItem.DBName, DbItem.DBType, DbItem.DBPath, DbItem.DBPhyPath, DbItem.DBUseServerMapPath, DbItem.DBConnstr, DbItem.DBSchema,
				DbItem.DBHost, DbItem.DBPort, DbItem.DBUID, DbItem.DBPwd, DbItem.DBSID, DbItem.DBConnectionMethod, DbItem.DBURL, DbItem.DBEncoding, TableFilter, ExceptFilter);
			if (res != 0) { // Error
				// ProjErrDb records which database failed; Load compares it with the main database
				// id to decide whether to offer aborting the load.
				Project.ProjErrDb = Dbid;
				Project.ProjErr = "Load link database " + DbItem.DBName + "(" + DbItem.DBType + ") failed. Reason: " + Project.ProjErr;

				// Format error message
				string sMsg = "Database (" + Dbid + "): " + Project.ProjErr;

				// Set global error
				SetTblCustomError(LinkTables, sMsg);

				// Log error
				foreach (KeyValuePair<string,string> link in LinkTables) {
					// Each requested link table gets its own change entry with the same message,
					// so one failed database load flags all of its tables at once.
					AddSyncItem("C", "LINKTABLE", link.Value, string.Empty, sMsg);
				}
				// ProjErr is cleared once its text has been copied into the table errors and sync
				// items; ProjErrDb stays set to Dbid.
				Project.ProjErr = string.Empty;
			}
			else {
				// With CopySchema, properties of the loaded schema are copied back into the
				// project's own link database entry. That entry is fetched by id, not taken from
				// SrcLinkDb, which may be a different object.
				if (CopySchema) {
					AGPLinkDatabase SrcDb = Project.LinkDBItem(Dbid);
					CopyLinkDBPrps(Project.LinkDBSchema, ref SrcDb);
				}
				// Loop table in LinkTables
				foreach (KeyValuePair<string,string> tbls in LinkTables) {

					// Get link table item
					string LinkTableName = tbls.Value;
					// Dictionary values are project table names; entries naming tables that are no
					// longer in the project are skipped without any message.
					if (!Project.DB.TableExist(LinkTableName)) // Table not exists
						continue;
					AGPTable LinkTbl = Project.DB.TableItem(LinkTableName);

					// Get link table schema item
					if (!Project.LinkDBSchema.TableExist(LinkTableName)) { // Table not exists in link db
						// A table missing from the link database keeps its existing fields; only
						// its error and sync message are set.
						LinkTbl.TblCustomError = "Table not found in link database (" + DbItem.DBName + ")";
						LinkTbl.TblSyncMessage = LinkTbl.TblCustomError;
						AddSyncItem("C", LinkTbl.TblType, LinkTbl.TblName, string.Empty, LinkTbl.TblSyncMessage);
						continue;
					}
					AGPTable LinkTblSchema = Project.LinkDBSchema.TableItem(LinkTableName);

					// Synchronize the link table
					SyncLinkTable(ref LinkTbl, LinkTblSchema);
				} // for Values
				// Project.LinkDBSchema is set back to null once every listed table has been
				// merged.
				Project.LinkDBSchema = null;
			} // else
		} // SyncLinkTables

		//
		// SyncLinkTable function
		//
		private void SyncLinkTable(ref AGPTable Tbl, AGPTable TblSchema)
		{
			// Clear error
			Tbl.TblCustomError = string.Empty;

			// Sync link table
			SyncLinkDialogue(ref Tbl, TblSchema);

			// Update the fields from link table schema
			foreach (AGPField FldItem in Tbl._Fields) { // Reset FldSync to false
				// Custom fields start marked as synced so the deletion pass keeps them. Every
				// other field must be matched by a schema field below, or it is deleted.
				if (FldItem.FldIsCustom)
					FldItem.FldSync = true;
				else
					FldItem.FldSync = false;
			}
			CopyTableSchema(ref Tbl, TblSchema, false); // Copy table properies but keeps fields

			// Loop Field
			foreach (AGPField FldSchema in TblSchema._Fields) {

				// Get equal field
				AGPField FldItem = Tbl._Fields.Find(f => f.FldName == FldSchema.FldName && f.FldType == FldSchema.FldType);
				// A field with the same name and type is an unchanged column: it is marked and
				// merged without logging any sync item.
				if (FldItem != null) { // Found field, process merge
					FldItem.FldSync = true;
					CopyFieldSchema(FldSchema, ref FldItem, false);
					continue;
				}

				// Not equal field, check & get same name field
				FldItem = Tbl.FieldItem(FldSchema.FldName);
				// A non-null result here means the name matched but the type did not, so the type
				// change is logged as a change item.
				if (FldItem != null) { // Field exists, update
					if (FldSchema.FldType != FldItem.FldType) { // Type not the same, update it
						FldItem.FldSyncMessage = "Change type from " + FldItem.FldType + " to " + FldSchema.FldType;
						AddSyncItem("C", "Field", Tbl.TblName, FldItem.FldName, FldItem.FldSyncMessage);
						FldItem.FldSync = true;
						int iOldType = FldItem.FldType;
						CopyFieldSchema(FldSchema, ref FldItem, false);
						// LoadFldDataTypeDefault runs only when the old and new type codes fall
						// into different AGPVars.GetFieldType groups; a change within one group
						// keeps the field's other settings.
						if (AGPVars.GetFieldType(FldSchema.FldType) != AGPVars.GetFieldType(iOldType))
							FldItem.LoadFldDataTypeDefault();
					}
				}
				else { // Add field
					// When AddField reports failure, the schema field is skipped and no sync item
					// is written.
					if (Tbl.AddField(FldSchema.FldName)) {
						FldItem = Tbl.FieldItem(FldSchema.FldName);
						FldItem.FldSyncMessage = "Add field";
						AddSyncItem("A", "Field", Tbl.TblName, FldItem.FldName, FldItem.FldSyncMessage);
						FldItem.FldSync = true; // Do not delete
						CopyFieldSchema(FldSchema, ref FldItem, true);
					}
				}
			} // foreach Field

			// Delete unmatched fields
			List<string> sList = new List<string>();
			// Example: project fields A, B and custom C against schema fields A and D. B stays
			// unmarked and is deleted, D has been added, and C survives because custom fields
			// start marked.
			foreach (AGPField FldItem in Tbl._Fields) {
				if (!FldItem.FldSync) {
					AddSyncItem("D", "Field", Tbl.TblName, FldItem.FldName, "Delete field");
					sList.Add(FldItem.FldName);
				}
			}
			// Deletion runs after the scan because removing items from _Fields while a foreach
			// walks it would throw.
			foreach (string s in sList)
				Tbl.DeleteField(s);

			// Update TblKey field
			if (!string.IsNullOrEmpty(Tbl.TblKey))
				SetFldFromTblKey(Tbl.TblName);

			// Resequence fields
			Tbl.SetFieldSeq(1);

		} // SyncLinkTable

		//
		// SyncLinkTable function
		//
		public void SyncLinkTable(string sTable)
		{
			// Does nothing when no database is open, when the table name is unknown, or when the
			// table's link database id is not registered.
			if (DBCnt == 0)
				return;
			AGPTable SrcTable = Project.DB.TableItem(sTable);
			if (SrcTable == null)
				return;
			if (!Project.LinkDBExist(SrcTable.LinkDBID))
				return;

			// Get link database
			AGPLinkDatabase DbItem = Project.LinkDBItem(SrcTable.LinkDBID);

			// Process link database only
			Project.LinkDBSchema = new AGPDatabase();
			Project.LinkDBSchema.DBLoadSchema = true;
			// The table's name in the link database and its project name fill LoadDb's two filter
			// parameters, which is why the first loaded table is taken as the schema below.
			int res = Project.LinkDBSchema.LoadDb(DbItem.DBName, DbItem.DBType, DbItem.DBPath, DbItem.DBPhyPath, DbItem.DBUseServerMapPath, DbItem.DBConnstr, DbItem.DBSchema,
				DbItem.DBHost, DbItem.DBPort, DbItem.DBUID, DbItem.DBPwd, DbItem.DBSID, DbItem.DBConnectionMethod, DbItem.DBURL, DbItem.DBEncoding, SrcTable.LinkTableName, sTable);
			if (res != 0) { // Error
				// Unlike the multi-table sync, only this table's error is set, and ProjErrDb is
				// left untouched.
				Project.ProjErr = "Load link database " + DbItem.DBName + "(" + DbItem.DBType + ") failed. Reason: " + Project.ProjErr;

				// Format error message
				SrcTable.TblCustomError = "Database (" + SrcTable.LinkDBID + "): " + Project.ProjErr;		
				SrcTable.TblSyncMessage = SrcTable.TblCustomError;
				AddSyncItem("C", SrcTable.TblType, SrcTable.TblName, string.Empty, SrcTable.TblSyncMessage);

				Project.ProjErr = string.Empty;
			}
			else if (Project.LinkDBSchema.TableCount < 1) { // Table not found in link db
				SrcTable.TblCustomError = "Table not found in link database (" + DbItem.DBName + ")";
				SrcTable.TblSyncMessage = SrcTable.TblCustomError;
				AddSyncItem("C", SrcTable.TblType, SrcTable.TblName, string.Empty, SrcTable.TblSyncMessage);
			}
			else { 

				// There should be only 1 link table in the project database
				AGPTable TblSchema = Project.LinkDBSchema.TableSeq(1);

				// Synchronize the link table
				SyncLinkTable(ref SrcTable, TblSchema);

				// Update the reports that use this link table as source
				if (AGPVars.SyncType != "ALL") {
					// After the merge, every report whose source is this table is resynced so its
					// fields follow the new columns; this step is skipped when AGPVars.SyncType is
					// "ALL".
					foreach (AGPTable TblItem in Project.DB._Tables) {
						if (TblItem.TblType == "REPORT" && TblItem.TblRptSrc == SrcTable.TblName)
							SyncReport(TblItem.TblName);
					}
				}
				Project.LinkDBSchema = null;
			} // else
		} // SyncLinkTable

		//
		// SyncAllReports function
		//
		private void SyncAllReports()
		{
			string sStatusTitle = "Synchronizing Reports";
			// The status window stays open while every report is merged and the tables are
			// renumbered.
			AGPVars.STATUS.ShowStatus(lhWnd, sStatusTitle);
			AGPVars.STATUS.DispStatus("Please wait...");
			foreach (AGPTable TblItem in Project.DB._Tables) {
				if (TblItem.TblType == "REPORT")
					SyncReport(TblItem.TblName);
			}		
			// Tables are renumbered from 1 after all reports have been merged.
			Project.DB.SetTableSeq(1);
			AGPVars.STATUS.CloseStatus();
		} // SyncAllReports

		//
		// SyncReport function
		//
		public void SyncReport(string sTable)
		{
			// Check error
			if (DBCnt == 0)
				return;
			AGPTable RptItem = Project.DB.TableItem(sTable);
			if (RptItem == null)
				return;
			// Reports whose TblReportType is "custom" are left untouched, including their fields
			// and error state.
			if (RptItem.TblReportType == "custom") // Do not sync custom
				return;

			// A missing source ends the merge early with an error on the report, and the report's
			// fields stay as they were.
			if (!Project.DB.TableExist(RptItem.TblRptSrc)) {
				RptItem.TblCustomError = "Source Table not found";
				RptItem.TblSyncMessage = RptItem.TblCustomError;
				AddSyncItem("C", RptItem.TblType, RptItem.TblName, string.Empty, RptItem.TblSyncMessage);
				return;
			}

			// Get source table
			AGPTable SrcTable = Project.DB.TableItem(RptItem.TblRptSrc);
			// A source table that still carries TblCustomError, for example from a failed link
			// sync, is not used as a template, so a broken link table does not strip fields from
			// its reports.
			if (!string.IsNullOrEmpty(SrcTable.TblCustomError)) {
				RptItem.TblCustomError = "Source Table Error";
				RptItem.TblSyncMessage = RptItem.TblCustomError;
				AddSyncItem("C", RptItem.TblType, RptItem.TblName, string.Empty, RptItem.TblSyncMessage);
				return;
			}

			// Copy table properties but not fields
			CopyTableSchema(ref RptItem, SrcTable, false);

			// Update the fields from source table
			foreach (AGPField FldItem in RptItem._Fields) { // Reset FldSync to false
				// Report fields are reset as in the link-table merge: custom ones are kept, and
				// the rest must be matched by name below.
				if (FldItem.FldIsCustom)
					FldItem.FldSync = true;
				else
					FldItem.FldSync = false;
			}
			// Source flags are reset too because matched source fields are marked during the
			// merge; the deletion pass reads only the report's flags.
			foreach (AGPField FldItem in SrcTable._Fields) { // Reset FldSync to false
				if (FldItem.FldIsCustom)
					FldItem.FldSync = true;
				else
					FldItem.FldSync = false;
			}

			// Loop source table field
			foreach (AGPField SrcField in SrcTable._Fields) {

				// Get report field
				AGPField RptField = RptItem.FieldItem(SrcField.FldName);
				// Report fields match on name alone, so a type change in the source is copied into
				// the existing report field without a change entry.
				if (RptField != null) { // Found field, process merge
					CopyFieldSchema(SrcField, ref RptField, false);

					// Copy report custom properties
					RptField.FldAlias = SrcField.FldAlias;
					RptField.FldSourceName = SrcField.FldSourceName;
					RptField.FldSourceTable = SrcField.FldSourceTable;
					RptField.FldSourceField = SrcField.FldSourceField;
					RptField.FldSync = true;
					SrcField.FldSync = true;
				}
				else { // Add field
					if (RptItem.AddField(SrcField.FldName)) {
						RptField = RptItem.FieldItem(SrcField.FldName);
						RptField.FldSyncMessage = "Add field";
						AddSyncItem("A", "Field", RptItem.TblName, RptField.FldName, RptField.FldSyncMessage);
						RptField.FldSync = true; // Do not delete
						CopyFieldSchema(SrcField, ref RptField, true);
					}
				}
			} // foreach Field

			// Delete unmatched fields
			List<string> sList = new List<string>();
			// Example: a report with fields X and Y over a source with X and Z ends with X merged,
			// Z added and Y deleted, unless Y is custom.
			foreach (AGPField Fld in RptItem._Fields) {
				if (!Fld.FldSync) {
					AddSyncItem("D", "Field", RptItem.TblName, Fld.FldName, "Delete field");
					sList.Add(Fld.FldName);
				}
			}
			foreach (string s in sList)
				RptItem.DeleteField(s);

			// Resequence fields & Reset error
			RptItem.SetFieldSeq(1);
			// The error is cleared only after a complete merge; the early returns above set it
			// instead.
			RptItem.TblCustomError = string.Empty;

		} // SyncReport

		//
		// SyncMasterDetails function
		//
		private void SyncMasterDetails()
		{
			// Delete MD if no such tables or master fields in meta DB
			Dictionary<string, string> MDs = new Dictionary<string, string>();
			foreach (AGPMasterDetail MDItem in Project.MasterDetails) {
				// An entry is invalid when either of its tables is gone, or when any relation
				// field is missing from its table.
				bool bMDValid = Project.DB.TableExist(MDItem.MasterTable) && Project.DB.TableExist(MDItem.DetailTable);
				if (bMDValid) {
					AGPTable MTable = Project.DB.TableItem(MDItem.MasterTable);
					AGPTable DTable = Project.DB.TableItem(MDItem.DetailTable);
					foreach (AGPRelation RelItem in MDItem.Relations) {
						if (!MTable.FieldExist(RelItem.MasterField) || !DTable.FieldExist(RelItem.DetailField)) {
							bMDValid = false;
							break;
						}
					}
				}
				// Entries are keyed by master table, so when several invalid entries share a
				// master, only the first one's detail table is collected in this pass; the key
				// check also keeps Dictionary.Add from throwing.
				if (!bMDValid && !MDs.ContainsKey(MDItem.MasterTable)) // Not valid and not added
					MDs.Add(MDItem.MasterTable, MDItem.DetailTable);
			}
			// Deletion runs after the scan so Project.MasterDetails is not changed while it is
			// being enumerated.
			foreach (KeyValuePair<string, string> MDItem in MDs)
				Project.DeleteMasterDetail(MDItem.Key, MDItem.Value);
		} // SyncMasterDetails

		//
		// SyncMenu function
		//
		private void SyncMenu()
		{
			// Delete menu if no such tables in meta DB
			string sUrl = string.Empty;

			// Delete table menus
			List<int> MenuDeleted = new List<int>(); // Store menu ids to be deleted
			foreach (AGPMenu MenuItem in Project._Menus) {
				// Only menus with no MenuSource and no custom URL are checked here; for these,
				// MenuUrl is looked up as a table name.
				if (string.IsNullOrEmpty(MenuItem.MenuSource) && !MenuItem.MenuCustomUrl) {
					sUrl = MenuItem.MenuUrl;
					// Such a menu is removed when its table is gone or is not loaded.
					if (!Project.DB.TableExist(sUrl) || !Project.DB.TableItem(sUrl).TblLoaded)
						MenuDeleted.Add(MenuItem.MenuId); // Store menu id
				}
			}
			// Ids are collected first so _Menus is not modified during the scan.
			foreach (int MenuId in MenuDeleted)
				Project.DeleteMenu(MenuId);

			// Add all other tables if not found in menu
			foreach (AGPTable Tbl in Project.DB._Tables) {
				// Every loaded table without a menu entry gets one with its caption; unloaded
				// tables get none, matching the removal rule above.
				if (Tbl.TblLoaded) {
					if (!Project.MenuHasTable(string.Empty, Tbl.TblName)) 
						Project.AddMenu (-1, Tbl.TblCaption, -1, false, string.Empty, string.Empty, 0, string.Empty, Tbl.TblName, false, 0, Tbl.TblList && Tbl.TblGen, -1, "");					
				}
			} // For tables		
		} // SyncMenu

		//
		// SaveToJsonFile function
		//
		public void SaveToJsonFile(string jsonFile)
		{
			XmlSerializer projSerializer = new XmlSerializer(typeof(AGPProject));
			try {

				// Save vars
				Dictionary<int, string> SavedMenuUrls = new Dictionary<int, string>();

				// Store MenuUrl as Name
				foreach (AGPMenu MenuItem in Project._Menus) {

					// Different set different url with VAR
					if (!MenuItem.MenuCustomUrl && Project.DB.TableExist(MenuItem.MenuUrl)) {
						AGPTable Tbl = Project.DB.TableItem(MenuItem.MenuUrl);
						// While the file is written, a menu whose table has a TblVar different
						// from its name stores the TblVar in MenuUrl; the name is kept in
						// SavedMenuUrls by MenuId. Example: table "Order Details" with TblVar
						// "Order_Details" is written as "Order_Details".
						if (Tbl.TblVar != Tbl.TblName) {
							if (!SavedMenuUrls.ContainsKey(MenuItem.MenuId))
								SavedMenuUrls.Add(MenuItem.MenuId, Tbl.TblName);
							MenuItem.MenuUrl = Tbl.TblVar;
						}
					}
				}

				// Create file
				string sFormatJson = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "FormatJson");
				// The FormatJson value from the current user's registry settings chooses indented
				// or compact JSON.
				bool bFormat = common.ConvertToBoolean(sFormatJson);
                // The whole Project graph is serialized to a string before the file is opened, so
                // an exception during serialization leaves an existing file untouched.
                string result = JsonConvert.SerializeObject(Project, bFormat ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
				using (TextWriter writer = new StreamWriter(jsonFile)) {
					writer.Write(result);
					writer.Close();
				}

				// Restore MenuUrl
				foreach (AGPMenu MenuItem in Project._Menus) {
					// Only menus recorded in SavedMenuUrls get their table name back, looked up by
					// MenuId.
					if (!MenuItem.MenuCustomUrl && SavedMenuUrls.ContainsKey(MenuItem.MenuId)) {
						MenuItem.MenuUrl = SavedMenuUrls[MenuItem.MenuId];
					}
				}

			}
			catch (Exception e) {
				// Failures are reported through Project.ProjErr and not rethrown.
				Project.ProjErr = e.Message;
			}
		}

		//
		// Save function
		//
		public void Save(string projFile)
		{
			// Before save, proj ok
			ValidateProject();
			// Sorting by Seq happens before serialization, so master/detail entries, tables and
			// fields are written in Seq order.
			SortSeq();

			// Always backup before save
			string sMaxProjectBackupCount = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "MaxProjectBackupCount");
			int iMaxProjectBackupCount = 10;
			// TryParse sets the count to 0 on failure, so a missing or non-numeric value reaches
			// the <= 0 check and becomes 10. For example, "abc" and "-3" give 10, and "25" gives
			// 25.
			Int32.TryParse(sMaxProjectBackupCount, out iMaxProjectBackupCount);
			if (iMaxProjectBackupCount <= 0)
				iMaxProjectBackupCount = 10;
			// The backup of the existing file is made before StreamWriter truncates it below.
			BackupProject(projFile, AGPVars.BackupFolder, iMaxProjectBackupCount);

			XmlSerializer projSerializer = new XmlSerializer(typeof(AGPProject));
			try {
				string TitleStr = "Saving project";
				AGPVars.STATUS.ShowStatus(lhWnd, TitleStr);
				AGPVars.STATUS.DispStatus("Please wait...");

				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				// Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
				// xsi and xsd namespace declarations to the root element.
				ns.Add(string.Empty, string.Empty);
				using (TextWriter writer = new StreamWriter(projFile)) {
					projSerializer.Serialize(writer, Project, ns);
					writer.Close();
				}

				// Reset dirty flag in memory
				ResetDirtyFlag();

				// The dirty flag is cleared only after the file has been written; CommitProject
				// and the ProjectFileName update follow once the status window closes.
				AGPVars.STATUS.CloseStatus();

				// Commit project
				CommitProject(projFile);

				// update current working project
				AGPVars.ProjectFileName = projFile;
			}
			catch (Exception e) {
				// When serialization fails, the status window is closed, ProjErr holds the
				// message, and the dirty flag and ProjectFileName keep their previous values.
				AGPVars.STATUS.CloseStatus();
				Project.ProjErr = e.Message;
			}
		}

		//
		// DeleteFile function
		//
		private void DeleteFile(string fn)
		{
			// Checks for the file first, so a missing file is simply ignored.
			if (File.Exists(fn))
				File.Delete(fn);
		}

		//
		// Save Language phrases to File
		//
		public bool SaveLanguagePhrasesToFile(string FileName)
		{
			// Get language phrases
			AGPLanguagePhrases pLang = new AGPLanguagePhrases();
			// Only the four phrase collections are placed in a separate AGPLanguagePhrases object,
			// so the file holds phrases without the rest of the project.
			pLang.ProjectPhrases = Project.ProjectPhrases;
			pLang.MenuPhrases = Project.MenuPhrases;
			pLang.TablePhrases = Project.TablePhrases;
			pLang.FieldPhrases = Project.FieldPhrases;

			// Serialize
			XmlSerializer langSerializer = new XmlSerializer(typeof(AGPLanguagePhrases));
			try {
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				ns.Add(string.Empty, string.Empty);
				using (TextWriter writer = new StreamWriter(FileName)) {
					langSerializer.Serialize(writer, pLang, ns);
					writer.Close();
				}
				// Returns true once the file is written; on failure it returns false and leaves
				// the reason in Project.ProjErr.
				return true;
			}
			catch (Exception e) {
				Project.ProjErr = e.Message;
				return false;
			}
			finally {
				pLang = null;
			}
		} // SaveLanguagePhrasesToFile

		//
		// Load Language Phrases From File
		//
		public bool LoadLanguagePhrasesFromFile(string FileName)
		{
			// Serialize
			XmlSerializer langSerializer = new XmlSerializer(typeof(AGPLanguagePhrases));
			XmlTextReader reader = new XmlTextReader(FileName);
			// Clearing XmlResolver stops the reader from fetching external DTDs or entities
			// referenced by the file.
			reader.XmlResolver = null;
			try {
				AGPLanguagePhrases Lang = (AGPLanguagePhrases)langSerializer.Deserialize(reader);
				// The four collections are replaced only after the whole file has deserialized, so
				// a failed load leaves the current phrases in place.
				Project.ProjectPhrases = Lang.ProjectPhrases;
				Project.MenuPhrases = Lang.MenuPhrases;
				Project.TablePhrases = Lang.TablePhrases;
				Project.FieldPhrases = Lang.FieldPhrases;
				Lang = null;
			}
			catch (Exception e) {
				Project.ProjErr = e.Message;
				return false;
			}
			finally {
				// The reader is closed on both the success and the failure path.
				reader.Close();
			}
			return true;
		} // LoadLanguagePhrasesFromFile

		//
		// IsDirty function
		//
		public bool IsDirty()
		{
			// The dirty flag lives in AGPVars, not on the project object, so it is shared by all
			// code that uses AGPVars.
			return AGPVars.IsDirty;
		}

		//
		// ResetDirtyFlag function
		//
		private void ResetDirtyFlag()
		{
			AGPVars.IsDirty = false;
		}

		//
		// SaveDataToFile function
		//
		private void SaveDataToFile(string sFile, string sData, bool bAscii)
		{
			try {
				if (File.Exists(sFile)) {
					File.Delete(sFile);
				}
				if (bAscii) {
					// Encoding.ASCII writes a '?' in place of any character outside the ASCII
					// range.
					using (var outfile = new StreamWriter(sFile, false, Encoding.ASCII)) {
						outfile.Write(sData);
					}
				}
				else { // Write UTF8 with BOM
					using (var outfile = new StreamWriter(sFile, false, Encoding.UTF8)) {
						outfile.Write(sData);
					}
				}
			}
			catch (Exception e) {
				// The failure is left in ProjErr for the caller.
				Project.ProjErr = e.Message;
			}
		} // SaveDataToFile

		//
		// ConvertBoolean function
		//
		private string ConvertBoolean(object v)
		{
			try {
				// Gives "1" for true, nonzero numbers and the string "True" in any case. Null
				// gives "0", and strings such as "1" or "yes" make Convert.ToBoolean throw, which
				// also gives "0".
				return System.Convert.ToBoolean(v) ? "1" : "0";
			}
			catch {
				return "0";
			}
		}

		//
		// SaveAttribute function
		//
		private void SaveAttribute(XmlElement elem, string Name, string Value)
		{
			// Save Value as attribute
			XmlAttribute attr = elem.OwnerDocument.CreateAttribute(Name);
			// The attribute is created from the element's owner document because nodes from
			// another document cannot be attached. SetNamedItem replaces any existing attribute
			// with the same name.
			attr.InnerText = Value;
			elem.Attributes.SetNamedItem(attr);
		}

		//
		// SaveCData function
		//
		private void SaveCData(XmlElement elem, string val)
		{
			// Save Value in CDATA
			XmlCDataSection cdata = elem.OwnerDocument.CreateCDataSection(val);
			// Each call appends another CDATA section, so two calls on one element leave two
			// sections side by side.
			elem.AppendChild(cdata);
		}

		//
		// UpdateProjectSettings function
		//
		private void UpdateProjectSettings()
		{
			// Order matters after this check: platform defaults fill only ids not yet present,
			// saved properties from the file then overwrite them, and custom settings load last.
			// Without a DB, none of these are applied.
			if (Project.DB == null) // No DB
				return;

			// Load Default Settings
			LoadPlatformDefault(true);

			// Load saved properties (include dbid, prpids)
			foreach (AGPProject.AGProperty Prp in AGPVars.Properties_Loaded)
				SetV(Prp.Id, Prp.Value);

			// Load custom properties
			Project.Settings.Load(ref Project.Properties);

			// Table 
			int nTbl = 0;
			// Seq values are rewritten from list order, so three tables become 1, 2 and 3 whatever
			// Seq values the file stored.
			foreach (AGPTable TblItem in Project.DB._Tables) {
				nTbl += 1;
				TblItem.TblSeq = nTbl;

				// Field 
				int nFld = 0;
				foreach (AGPField FldItem in TblItem._Fields) {
					nFld += 1;
					FldItem.FldSeq = nFld;
				}
				// A table counts as loaded when the project does not load tables dynamically, or
				// when the file stored at least one field for it; with DynamicLoadDB and no
				// fields, it stays unloaded.
				if (!TblItem.TblLoaded && (!Project.DynamicLoadDB || nFld > 0))
					TblItem.TblLoaded = true; // Loaded in saved project
			}

			// LinkDB
			int nDb = 0;
			foreach (AGPLinkDatabase LinkDbItem in Project.LinkDBs) {
				nDb += 1;
				LinkDbItem.DBSeq = nDb;
				LinkDbItem.DBVar = LinkDbItem.DBID;
			}

			// MasterDetail
			int nMD = 0;
			foreach (AGPMasterDetail MDItem in Project.MasterDetails) {
				nMD += 1;
				MDItem.Seq = nMD;
			}

			// CustomScript
			int nCS = 0;
			foreach (AGPCustomScript CsItem in Project.CustomScripts) {
				nCS += 1;
				CsItem.Seq = nCS;
			}

		}


		//
		// SortSeq function
		//
		private void SortSeq()
		{
			if (Project.DB == null)
				return;

			// MasterDetail
			Project.MasterDetails.Sort(
				delegate (AGPMasterDetail x, AGPMasterDetail y)
				{
					// List.Sort is not stable, so entries that share a Seq value may swap places.
					return x.Seq.CompareTo(y.Seq);
				}
			);

			// DB.Tables.Fields
			foreach (AGPTable TblItem in Project.DB._Tables) {
				// Fields are sorted inside each table before the table list itself is sorted; the
				// two sorts do not affect each other.
				TblItem._Fields.Sort(
					delegate (AGPField x, AGPField y)
					{
						return x.FldSeq.CompareTo(y.FldSeq);
					}
				);
			}

			// DB.Tables
			Project.DB._Tables.Sort(
				delegate (AGPTable x, AGPTable y)
				{
					return x.TblSeq.CompareTo(y.TblSeq);
				}
			);

		} // SortSeq

		//
		// Load function
		//
		public void Load(string projFile, bool Sync)
		{
			// When ProjInit is already true, the call only records an error and loads nothing.
			if (ProjInit) {
				Project.ProjErr = "Project already loaded.";
				return;
			}

			LoadDefault();

			// Load project file
			string sProjFile = projFile; 
			try {
				string sVersion = string.Empty;
				Project.ProjErr = string.Empty;

				// Load project
				string TitleStr = "Loading " + common.GetFileName(sProjFile);
				AGPVars.STATUS.ShowStatus(lhWnd, TitleStr);
				AGPVars.STATUS.DispStatus("Please wait...");
				// LoadProject reports its own failure through Project.ProjErr, so a false result
				// simply returns here.
				bool bSuccess = LoadProject(sProjFile);
				AGPVars.STATUS.CloseStatus();					

				// Load project error
				if (!bSuccess)
					return;

				sVersion = Project.Version;
				bool bChanged = false;

				// Convert project (old version)
				int iVersion = CheckVersion(sVersion, AGPVars.ProjectFileVersion);
				// CheckVersion returns -2 only for an older major version, so only such files are
				// converted. A newer major (2) is rejected, and minor differences (-1, 0, 1) load
				// as they are. Example: a 15.3 file against 16.0 gives -2.
				if (iVersion < -1) {
					TitleStr = "Converting project file to new version (" + AGPVars.ProductFullMetaVersion + ")";
					AGPVars.STATUS.ShowStatus(lhWnd, TitleStr);
					AGPVars.STATUS.DispStatus("Please wait...");
					ewconvert.EWConverter.Converter cvrt = new ewconvert.EWConverter.Converter();
					string convFile = cvrt.ConvertProject(sProjFile, AGPVars.ProductCode, AGPVars.ProductFullVersion);
					// If the converted file fails to load, the original file is loaded again, so
					// the session continues with the unconverted project and sProjFile unchanged.
					bSuccess = LoadProject(convFile);
					AGPVars.STATUS.CloseStatus();
					if (!bSuccess) { // Not converted
						bSuccess = LoadProject(sProjFile); // Restore to old version project
					}
					else {
						sProjFile = convFile; // Load and set to new version project
						// A successful conversion switches sProjFile to the converted file and
						// marks the project dirty.
						bChanged = true;
					}
					cvrt = null;
				}
				else if (iVersion == 2) {
					Project.ProjErr = "Project file version (" + sVersion + ") newer than software (" + AGPVars.ProductFullVersion + "). Please check.";
					return;
				}

				// Dirty since changed version
				AGPVars.IsDirty = bChanged;

				// Check ID
				CheckProjectID();

				// Set latest version
				if (Project.Version != AGPVars.ProductFullVersion)
					Project.Version = AGPVars.ProductFullVersion;

				// Template
				if (!File.Exists(Project.Template)) {
					// A template path that no longer exists is replaced with the user's default
					// template from the registry.
					common.reg_ValueKey = "Template";
					Project.Template = common.LoadRegValue("HKCU", common.reg_Section_Settings_Project, common.reg_ValueKey);
				}

				// Sync DB and Menus
				if (Project.DB != null) {						
					// Sync
					if (Project.AutoSync & Sync) {

						// Check DB
						int R = CheckDB();
						// ShowQuestion returns the index of the chosen button, so 0 means Keep;
						// only choosing Update runs SynchronizeDB.
						if (R != 0) { // DB Changed, ask user to sync
							AGPVars.p_bKeep = (AGPVars.STATUS.ShowQuestion("Database changed", "Do you want to keep old definition or update to new definition?", "Keep,Update")==0);
							if (!AGPVars.p_bKeep) {
								SynchronizeDB(true);
							}
						}

						// Load database error, ask user continue
						if (!string.IsNullOrEmpty(Project.ProjErr)) {
							// Only a failure of the main database, where ProjErrDb equals its
							// DBID, prompts the user. Answering No (index 1) discards the project
							// and returns with the message in ProjErrDb; any other failure is
							// cleared and loading continues.
							if (Project.DB.DBID == Project.ProjErrDb) {
								if (AGPVars.STATUS.ShowQuestion("Load database failed", Project.ProjErr + "\r\n\r\nDo you want to continue loading project?", "Yes,No")==1) {
									DeleteProj();
									Project.ProjErrDb = Project.ProjErr;
									return;
								}
							}
							Project.ProjErrDb = string.Empty;
							Project.ProjErr = string.Empty;
						}
					}
					// Note: Always sync menu after DB synced
					SyncMenu();
				} // DB != null
				else {
					Project.ProjErr = "No Database Information in Project File.";
				}

				// DataType Compat
				SetDBDataTypeCompat();

				// update current working project
				AGPVars.ProjectFileName = sProjFile;
			}
			catch (Exception e) {
				// Any other exception ends the load with its message in ProjErr.
				Project.ProjErr = e.Message;
			}
		} // Load

		//
		// SetDBDataTypeCompat function
		//
		private void SetDBDataTypeCompat()
		{
			// Check database DataType Compat
			bool IsMsSql = true;
			bool DBTypeOk = false;
			// All flags are reset first, so a flag from an earlier load does not carry over.
			Project.DB.DBDataTypeCompat = false;
			foreach (AGPLinkDatabase linkdb in Project.LinkDBs) {
				linkdb.DBDataTypeCompat = false;
			}
			foreach (AGPTable Tbl in Project.DB._Tables) {
				if (Tbl.TblLoaded) {
					if (Tbl.TblType == "TABLE" ||
						Tbl.TblType == "VIEW" || Tbl.TblType == "CUSTOMVIEW") { // Real table/view
						IsMsSql = Project.DB.DBType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER");
						DBTypeOk = Project.DB.DBDataTypeCompat;
						// Once a database's flag is true, later tables skip the field scan. The
						// flag ends true when any loaded table or view of a Microsoft SQL Server
						// database has a field whose type is in GetDataTypeCompat's list.
						if (IsMsSql && !DBTypeOk)
							Project.DB.DBDataTypeCompat = GetDataTypeCompat(Tbl);
					}
					else if (Tbl.TblType == "LINKTABLE") { // Linked table
						string linkdbid = Tbl.LinkDBID;
						// Link tables whose link database id is unknown are ignored.
						if (Project.LINKDBS.DBExist(linkdbid)) {
							AGPLinkDatabase linkdb = Project.LINKDBS.Item(linkdbid);
							IsMsSql = linkdb.DBType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER");
							DBTypeOk = linkdb.DBDataTypeCompat;
							if (IsMsSql && !DBTypeOk)
								linkdb.DBDataTypeCompat = GetDataTypeCompat(Tbl);
						}
					}
				}
			}

		}

		//
		// GetDataTypeCompat function
		//
		private bool GetDataTypeCompat(AGPTable Tbl)
		{
			// Returns true at the first field with one of the three listed type codes; an empty
			// field list gives false.
			foreach (AGPField FldItem in Tbl._Fields) {
				if (FldItem.FldType == 141 ||
					FldItem.FldType == 145 ||
					FldItem.FldType == 146)
					return true;
			}
			return false;
		}

		//
		// LoadProject function
		//
		private bool LoadProject(string sProjFile)
		{		
			XmlSerializer projSerializer = new XmlSerializer(typeof(AGPProject));
			// Properties_Loaded is emptied before deserializing because LoadUnknownAttribute fills
			// it with root attributes, which UpdateProjectSettings then replays through SetV.
			AGPVars.Properties_Loaded = new List<AGPProject.AGProperty>(); // Clear
			// A new serializer is built on each call, so the handler is attached once per load.
			projSerializer.UnknownAttribute += new XmlAttributeEventHandler(LoadUnknownAttribute);	
			XmlTextReader reader = new XmlTextReader(sProjFile);
			// As with the phrase file, external resources referenced by the project file are not
			// resolved.
			reader.XmlResolver = null;
			try {
				AGPVars.LoadExtensionException = false;
				// The deserialized project is stored in AGPVars.PROJ before the settings pass, the
				// table-key setup and the selection of table 1 run.
				AGPVars.PROJ = (AGPProject)projSerializer.Deserialize(reader);

				// Update project settings
				UpdateProjectSettings();

				// Set TblKey/TkbView fields and private fields flag
				SetTableKey();

				// Set initial table
				AGPVars.PROJ.DB.SetTableItem(1);
			}
			catch (InvalidOperationException e) {
				// XmlSerializer wraps read and mapping errors in InvalidOperationException, so the
				// message, inner exception, source and stack trace all go into ProjErr. Other
				// exception types propagate to the caller.
				Project.ProjErr = " Message: " + e.Message + ", Inner exception: " + e.InnerException + ", Source: " + e.Source + ", Stack trace: " + e.StackTrace;
				return false;
			}
			finally {
				reader.Close();
			} // try
			return true;
		} // LoadProject

		//
		// LoadUnknownAttribute function
		//
		private void LoadUnknownAttribute(object sender, XmlAttributeEventArgs e)
		{
			// Attributes the serializer cannot map are kept: on the project root they become
			// loaded properties, and on extension objects they go into that object's property
			// collection.
			if (e.ObjectBeingDeserialized is AGPProject) {
				SetProperty_Loaded(e.Attr.Name, e.Attr.Value);
			}
			else if (e.ObjectBeingDeserialized is AGPExtProj) {
				// LoadExtensionException is set for any unmapped attribute on an extension object;
				// LoadProject resets it to false before each deserialization.
				AGPVars.LoadExtensionException = true;
				AGPExtProj ExtProj = (AGPExtProj)e.ObjectBeingDeserialized;
				ExtProj.ExtProperties.SetProperty(ref ExtProj.Properties, e.Attr.Name, e.Attr.Value);
			}
			else if (e.ObjectBeingDeserialized is AGPExtDb) {
				AGPVars.LoadExtensionException = true;
				AGPExtDb ExtDb = (AGPExtDb)e.ObjectBeingDeserialized;
				ExtDb.ExtProperties.SetProperty(ref ExtDb.Properties, e.Attr.Name, e.Attr.Value);
			}
			else if (e.ObjectBeingDeserialized is AGPExtTable) {
				AGPVars.LoadExtensionException = true;
				AGPExtTable ExtTbl = (AGPExtTable)e.ObjectBeingDeserialized;
				ExtTbl.ExtProperties.SetProperty(ref ExtTbl.Properties, e.Attr.Name, e.Attr.Value);
			}
			else if (e.ObjectBeingDeserialized is AGPExtField) {
				AGPVars.LoadExtensionException = true;
				AGPExtField ExtFld = (AGPExtField)e.ObjectBeingDeserialized;
				ExtFld.ExtProperties.SetProperty(ref ExtFld.Properties, e.Attr.Name, e.Attr.Value);
			}
		}

		//
		// CheckProjectID function
		//
		private void CheckProjectID()
		{
			// A new GUID is assigned only when the file had no project id.
			if (string.IsNullOrEmpty(Project.ProjID))
				Project.ProjID = AGPVars.STATUS.GetGUID();
		}

		//
		// CheckVersion function
		//
		private int CheckVersion(string s1, string s2)
		{
			try {
				// Compares dot-separated versions by major number, then minor: 2 when s1's major
				// is higher, -2 when it is lower, and with equal majors 1, -1 or 0 by minor.
				// Example: 16.2 against 16.5 gives -1. Any parse or index failure returns 0.
				string[] s1s = s1.Split(new char[] { '.' });
				string[] s2s = s2.Split(new char[] { '.' });
				int n = s1s.Length;
				if (n > s2s.Length)
					n = s2s.Length;
				if (n >= 0) {
					if (System.Convert.ToInt32(s1s[0]) > System.Convert.ToInt32(s2s[0])) // New version
						return 2;
					else if (System.Convert.ToInt32(s1s[0]) == System.Convert.ToInt32(s2s[0])) { // Same version
						if (n >= 1) {
							if (System.Convert.ToInt32(s1s[1]) > System.Convert.ToInt32(s2s[1]))
								return 1;
							else if (System.Convert.ToInt32(s1s[1]) < System.Convert.ToInt32(s2s[1]))
								return -1; // May support <
							else
								return 0; // Support <= >=
						}
						else
							return 0;
					}
					else // Old version
						return -2;
				}				
			}
			catch (Exception) {
				return 0;
			}
			return 0;
		}

		//
		// LoadDefault function
		//
		public void LoadDefault()
		{
			common.GetInfo();

			// Load project default settings
			RegistryKey UserKey = Registry.CurrentUser;
			string sKey = common.reg_Section_Settings + "\\Project";
			// Each value under the Settings\Project key whose name matches a public Project
			// property is assigned by reflection. It is converted to bool, int or Int64 when the
			// property has that type, and values that fail to convert are skipped silently.
			RegistryKey SubKey = UserKey.OpenSubKey(sKey);
			if (SubKey != null) {
				string[] valueNames = SubKey.GetValueNames();
				foreach (string valueName in valueNames) {
					object value = SubKey.GetValue(valueName);
					RegistryValueKind valueKind = SubKey.GetValueKind(valueName);
					var tp = Project.GetType();
					var pi = tp.GetProperty(valueName);
					if (pi != null) {
						try {
							if (pi.PropertyType == typeof(bool))
								pi.SetValue(Project, System.Convert.ToBoolean(value), null);
							else if (pi.PropertyType == typeof(int))
								pi.SetValue(Project, System.Convert.ToInt32(value), null);
							else if (pi.PropertyType == typeof(Int64))
								pi.SetValue(Project, System.Convert.ToInt64(value), null);
							else
								pi.SetValue(Project, value, null);
						}
						catch (Exception) {
						}
					}
				}
			}

			// Load default user file
			sUserfile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "UserCode");

			// Load default settings
			Project.AutoSync = true;
			// These assignments come after the registry pass, so they override registry values
			// with the same names. LoadPlatformDefault then applies every platform setting without
			// the add-only limit.
			Project.AutoBrowse = false;
			Project.OtherGen = true;
			Project.PagerStyle = 2;

			// Load from default settings xml file
			LoadPlatformDefault(false);

		} // LoadDefault

		//
		// LoadPlatformDefault function
		//
		private void LoadPlatformDefault(bool addonly)
		{
			// The platform file path comes from the registry defaults; each setting element under
			// ew-setting/section supplies its id and value attributes.
			string xmlFile = common.LoadRegDefault("PlatformFile");
			// Any exception, such as a missing or malformed file, ends the pass silently, and
			// settings applied before it stay applied.
			try {
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(xmlFile);
				XmlNodeList xmlSections = xmlDoc.SelectNodes("ew-setting/section");
				foreach (XmlNode NodeSec in xmlSections) {
					XmlNodeList xmlSettings = NodeSec.SelectNodes("setting");
					foreach (XmlNode Node in xmlSettings) { // properties
						string sId = common.GetNodeAtt(Node, "id");
						string sType = common.GetNodeAtt(Node, "type");
						string sValue = common.GetNodeAtt(Node, "value");
						// With addonly true, ids that already exist keep their values; with false,
						// every setting is applied.
						if (!addonly || !PropertyExists(sId))
							SetV(sId, sValue);
					}
				}
				xmlDoc = null;
			}
			catch {
			}
		} // LoadPlatformDefault

		//
		// CopyFromLocalMachine function
		//
		private void CopyFromLocalMachine()
		{
			// AdvancedFilters
			string sKey = common.reg_Section_AdvancedFilters;
			// Copies three machine-wide sections into the current user's hive: advanced filters,
			// settings and extensions, each with all of its subkeys.
			CopySectionFromLocalMachine(sKey);

			// Settings
			sKey = common.reg_Section_Settings;
			CopySectionFromLocalMachine(sKey);

			// Extensions
			sKey = common.reg_Section_Extensions;
			CopySectionFromLocalMachine(sKey);
		}

		//
		// CopySectionFromLocalMachine function
		//
		private void CopySectionFromLocalMachine(string sSectionKey)
		{
			// Any registry error stops the copy of this section and its remaining subsections, and
			// nothing is reported.
			try {
				
				RegistryKey LocalMachineKey = Registry.LocalMachine;
				RegistryKey CurrentUserKey = Registry.CurrentUser;
				RegistryKey sourceKey = LocalMachineKey.OpenSubKey(sSectionKey);
				// A missing key is retried under WOW6432Node, where 64-bit Windows places keys
				// written by 32-bit programs. Every "Software\" in the path is replaced, so
				// Software\A\B becomes Software\WOW6432Node\A\B.
				if (sourceKey == null)
					sourceKey = LocalMachineKey.OpenSubKey(sSectionKey.Replace("Software\\", "Software\\WOW6432Node\\"));
				if (sourceKey == null)
					return;

				// CreateSubKey opens the user key if it already exists, so user values with the
				// same names are overwritten and all others are kept.
				RegistryKey targetKey = CurrentUserKey.CreateSubKey(sSectionKey);
				string[] valueNames = sourceKey.GetValueNames();
				foreach (string valueName in valueNames) {
					object value = sourceKey.GetValue(valueName);
					RegistryValueKind valueKind = sourceKey.GetValueKind(valueName);
					// Each value keeps its registry kind; a DWORD, for example, stays a DWORD.
					targetKey.SetValue(valueName, value, valueKind);
				}
				targetKey.Close();

				// Recursive copy sub sections
				string[] subSectionNames = sourceKey.GetSubKeyNames();
				// Subkey names are read before the source key is closed, and each subkey is then
				// copied by a recursive call on the extended path.
				sourceKey.Close();
				foreach (string subSectionName in subSectionNames) {
					CopySectionFromLocalMachine(sSectionKey + "\\" + subSectionName);
				}

			}
			catch (Exception) {
				// Nothing
			}
		} // CopySectionFromLocalMachine

	} // AGP class

} // namespace EW
