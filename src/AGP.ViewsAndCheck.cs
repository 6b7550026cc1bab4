/*
 * Loads a MySQL or PostgreSQL database into the project and then adds custom views, views and
 * reports to it. It copies table and field settings between project tables by reflection, and it
 * compares project tables with freshly loaded schemas to count their differences. Project.DB is
 * the shared model that all methods read and change. Project.ProjErr carries the error text: most
 * methods clear it on success and set it on failure, and callers read it afterwards. Every public
 * method except LoadDBMySQL returns early while DBCnt is zero, so that load has to come first.
 * CheckDB runs ChkSchema first, then the custom view, link table and report checks, and sums their
 * counts.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DORLERO
{
	public partial class AGP
	{
		/// <summary>
		/// Load database from MySql
		/// </summary>
		/// <param name="sDbName">sDB name (for mysql = database name)</param>
		/// <param name="sDbType">Mysql or PostgreSql</param>
		/// <param name="sHost">Host</param>
		/// <param name="sPort">Port</param>
		/// <param name="sUID">User ID</param>
		/// <param name="sPwd">Password</param>
		/// <param name="sSID">Oracle SID</param>
		/// <param name="sMethod">Oracle Connection Method (Network, SID or Custom)</param>
		/// <param name="sUrl">Oracle Url (Network or Custom connection method)</param>
		public void LoadDBMySQL(string sDbName, string sDbType, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl,
			string sEncoding) {
			// Status code returned by LoadewDB; zero means the load succeeded and any other value
			// rolls the identity fields back.
			int e;

			// A second load is refused while DBCnt is nonzero, so the current Project.DB is left
			// untouched and only ProjErr is set.
			if (this.DBCnt != 0) {
				Project.ProjErr = "Database already loaded.";
				return;
			}
			// The type is matched in any letter case. Any type other than mysql or postgresql
			// returns at once without touching Project.DB or ProjErr.
			switch (sDbType.ToLowerInvariant()) {
				case "mysql":
				case "postgresql":
					if (String.IsNullOrEmpty(sDbName)) {
						Project.ProjErr = "Invalid DBName specified.";
						return;
					}
					break;
				default: // Unsupported, no need to load database
					return;
			}
			Application.DoEvents(); // workaround change property lost focus
			// The identity fields are written before the load. On failure only DBID and DBName are
			// cleared again, while DBType and XMLEncoding keep the new values.
			Project.DB.DBID = "DB";
			Project.DB.DBName = sDbName;
			Project.DB.DBType = sDbType;
			Project.XMLEncoding = sEncoding;
			e = Project.DB.LoadewDB(sHost, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, "", "");
			if (e != 0) {
				Project.DB.DBID = "";
				Project.DB.DBName = "";
				// An error text already left by LoadewDB is kept; the generic message is used only
				// when none was set.
				if (String.IsNullOrEmpty(Project.ProjErr))
					Project.ProjErr = "Load Database failed.";
			} else {
				// SyncMenu runs only after a successful load, and ProjErr is then cleared to
				// signal success.
				SyncMenu();
				Project.ProjErr = String.Empty; // No error
			}
		}

		/// <summary>
		/// Load custom view
		/// </summary>
		/// <param name="sTableName">Table Name</param>
		/// <param name="sSQL">Custom SQL</param>
		/// <param name="bCopyFields">Copy fields settings from source fields</param>
		public void LoadCustomView(string sTableName, string sSQL, bool bCopyFields) {
			int e;
			string sMsg;

			// A custom view can only be added to a database that is already loaded (nonzero
			// DBCnt).
			if (this.DBCnt == 0) {
				Project.ProjErr = "Database not loaded.";
				return;
			}

			// Check the table (case-insensitive)
			if (Project.DB.TableExist(sTableName)) { // Not allow existing table (No overwrite)
				Project.ProjErr = "Table/View " + sTableName + " already exists.";
				return;
			}

			// Load new table/view
			sMsg = "Loading " + sTableName;
			// The status window wraps the load, and CloseStatus runs right after it whatever the
			// result, so failure paths below leave no window open.
			AGPVars.STATUS.ShowStatus(this.lhWnd, sMsg);
			AGPVars.STATUS.DispStatus("Please wait...");
			System.Windows.Forms.Application.DoEvents(); // force UI update
			// Every connection setting of the current Project.DB is passed along with the new name
			// and SQL; a return of zero means the view was added to Project.DB.
			e = Project.DB.LoadCustomView(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath,
				Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd,
				Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, sTableName, sSQL);
			AGPVars.STATUS.CloseStatus();
			if (e == 0) {
				// The new view is looked up again by name to fill in its fields' source links.
				AGPTable tblSrc = Project.DB.TableItem(sTableName);

				// Load missing source names if any
				for (int i = 0; i < tblSrc._Fields.Count; i++) {
					// LoadSourceNames fills in FldSourceTable and FldSourceField from a
					// "table.field" FldSourceName. This loop has to run before the copy loop,
					// because only fields with both parts set get settings copied.
					if (!String.IsNullOrEmpty(tblSrc._Fields[i].FldSourceName) && (String.IsNullOrEmpty(tblSrc._Fields[i].FldSourceTable) || String.IsNullOrEmpty(tblSrc._Fields[i].FldSourceField)))
						LoadSourceNames(tblSrc.TblName, tblSrc._Fields[i].FldName);
				}
				if (bCopyFields) {
					// Settings are copied from each field's source column to the view column with
					// the sync exception list applied, and no language phrases are copied.
					for (int i = 0; i < tblSrc._Fields.Count; i++) {
						if (!String.IsNullOrEmpty(tblSrc._Fields[i].FldSourceTable) && !String.IsNullOrEmpty(tblSrc._Fields[i].FldSourceField)) {
							_CopyFieldSettings(tblSrc._Fields[i].FldSourceTable, tblSrc._Fields[i].FldSourceField, tblSrc.TblName, tblSrc._Fields[i].FldName, true, false);
						}
					}
				}
				// The menu is refreshed only on success; on failure ProjErr keeps the loader's
				// message or the default one.
				SyncMenu();
				Project.ProjErr = String.Empty; // No error
			} else {
				if (String.IsNullOrEmpty(Project.ProjErr)) // Set default error message
					Project.ProjErr = "Load custom view failed.";
			}
		}

		/// <summary>
		/// Add new view
		/// </summary>
		public void LoadView(string sViewName, string sSQL, bool bCopyFields) {

			// Views are added only to a database that is already loaded.
			if (this.DBCnt == 0) {
				Project.ProjErr = "Database not loaded.";
				return;
			}

			// Load new view/table
			this.LoadTable(sViewName);
			// LoadTable returns nothing, so success is judged only by ProjErr being empty after
			// the call.
			if (String.IsNullOrEmpty(Project.ProjErr)) {

				// Check the table (case-insensitive)
				if (Project.DB.TableExist(sViewName)) {
					AGPTable tblView = Project.DB.TableItem(sViewName);
					// A view whose type came back empty is marked as VIEW; a type that is already
					// set is kept.
					if (String.IsNullOrEmpty(tblView.TblType))
						tblView.TblType = "VIEW";
					if (bCopyFields) {
						// TblCustomSQL is filled only so that ParseCustomSql can work out each
						// column's source table and field. It is emptied again after the loop, and
						// only TblSQL keeps the statement.
						tblView.TblSQL = sSQL;
						tblView.TblCustomSQL = sSQL; // For source names parsing
						tblView.ParseCustomSql(); // Load source names
						for (int i = 0; i < tblView._Fields.Count; i++) {
							if (!String.IsNullOrEmpty(tblView._Fields[i].FldSourceTable) && !String.IsNullOrEmpty(tblView._Fields[i].FldSourceField)) {
								_CopyFieldSettings(tblView._Fields[i].FldSourceTable, tblView._Fields[i].FldSourceField, tblView.TblName, tblView._Fields[i].FldName, true, false);
							}
							// Once the settings are copied, the source links are cleared, so the
							// view keeps the copied settings but no source mapping. This runs for
							// every field, even when no copy happened.
							tblView._Fields[i].FldAlias = false;
							tblView._Fields[i].FldSourceName = String.Empty;
							tblView._Fields[i].FldSourceTable = String.Empty;
							tblView._Fields[i].FldSourceField = String.Empty;
						}
						tblView.TblCustomSQL = String.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Change custom view to view
		/// </summary>
		public bool ChangeCustomViewToView(string SourceName, string TargetName) {

			// Check parameters
			if (String.IsNullOrEmpty(SourceName) || String.IsNullOrEmpty(TargetName))
				return false;

			// Get source table
			if (!Project.DB.TableExist(SourceName))
				return false;
			// Empty names or a missing source return false without setting ProjErr; the later
			// checks do set it.
			AGPTable tblSrc = Project.DB.TableItem(SourceName);
			if (tblSrc.TblType != "CUSTOMVIEW") {
				Project.ProjErr = "Source table is not a custom view.";
				return false;
			}
			if (!String.IsNullOrEmpty(tblSrc.TblCustomError)) {
				Project.ProjErr = "Custom view has error.";
				return false;
			}

			// Get schema of custom view
			Project.CustomViewSchema = new AGPDatabase();
			Project.CustomViewSchema.DBLoadSchema = true;
			var lErr = Project.CustomViewSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath,
				Project.DB.DBUseServerMapPath, Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID,
				Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding,
				TargetName, String.Empty);
			// Exactly one table must come back. A failed load or any other table count aborts the
			// conversion with the custom view unchanged.
			if (lErr != 0 || Project.CustomViewSchema.TableCount != 1) {
				Project.CustomViewSchema = null;
				Project.ProjErr = "Load view failed.";
				return false;
			}
			// The single loaded table is read through TableItem(1), the same access ChkCustom uses
			// for its schema.
			AGPTable tblSchema = Project.CustomViewSchema.TableItem(1);

			// Check number of fields
			if (tblSchema.FieldCount != tblSrc.FieldCount) {
				Project.CustomViewSchema = null;
				Project.ProjErr = "Fields mismatched.";
				return false;
			}
			// With equal field counts, finding every schema name in the source means no source
			// field is left unmatched, as long as the schema names are distinct. Nothing is
			// changed until this check passes.
			foreach (AGPField Fld in tblSchema._Fields) {
				if (!tblSrc.FieldExist(Fld.FldName)) { // No matching field
					Project.CustomViewSchema = null;
					Project.ProjErr = "Fields mismatched.";
					return false;
				}
			}

			// Populate settings
			foreach (AGPField Fld in tblSchema._Fields) {
				// This test always passes here, because the loop above has already returned on any
				// missing name.
				if (tblSrc.FieldExist(Fld.FldName)) { // Matching field

					// Overwrite existing field
					AGPField FldTgt = tblSrc.FieldItem(Fld.FldName);
					// The loaded schema attributes overwrite each matching custom view field, and
					// the field's alias flag and source links are then cleared.
					CopyFieldSchema(Fld, ref FldTgt, false);
					FldTgt.FldAlias = false;
					FldTgt.FldSourceName = String.Empty;
					FldTgt.FldSourceTable = String.Empty;
					FldTgt.FldSourceField = String.Empty;
				}
			}
			// The type comes from the loaded schema, so the custom view becomes whatever the
			// database reports for TargetName.
			tblSrc.TblType = tblSchema.TblType; // Restore source type
			tblSrc.TblCustomSQL = String.Empty; // Clear custom SQL
			Project.CustomViewSchema = null;
			// ChangeTable renames the project table only when the names differ, after all the
			// field updates have been applied under the old name.
			if (TargetName != SourceName) {
				Project.DB.ChangeTable(SourceName, TargetName);
			}
			return true;
		}

		/// <summary>
		/// Copy table settings
		/// </summary>
		public bool CopyTableSettings(string SourceTable, string TargetTable) {
			// The public entry point always copies language phrases as well.
			return _CopyTableSettings(SourceTable, TargetTable, true);
		}

		/// <summary>
		/// Copy table settings
		/// </summary>
		private bool _CopyTableSettings(string SourceTable, string TargetTable, bool bCopyPhrase = false) {
			// Returns false without setting ProjErr when either table is missing.
			if (!Project.DB.TableExist(SourceTable))
				return false;
			var tblSource = Project.DB.TableItem(SourceTable);
			if (!Project.DB.TableExist(TargetTable))
				return false;
			var tblTarget = Project.DB.TableItem(TargetTable);
			// Every public property of the source table is read by reflection and written to the
			// property of the same name on the target.
			var Attributes = tblSource.GetType().GetProperties();
			foreach (PropertyInfo atr in Attributes) {
				// Properties in TableSyncExceptionList and any property whose name ends in
				// "_Serialized" are never copied.
				if (!AGPVars.TableSyncExceptionList.Contains(atr.Name) && !atr.Name.EndsWith("_Serialized")) {
					PropertyInfo tblAtr = tblTarget.GetType().GetProperty(atr.Name);
					if (tblAtr != null && tblAtr.CanWrite) {
						object val = atr.GetValue(tblSource, null);
						// A null source value is skipped, so the target keeps its own value
						// instead of being nulled. Read-only or missing target properties are
						// skipped too.
						if (val != null)
							tblAtr.SetValue(tblTarget, val, null);
					}
				}
			}
			// Fields are paired by identical name. A source field with no same-named target field
			// makes _CopyFieldSettings return false, which is ignored here.
			foreach (AGPField fld in tblSource._Fields)
				_CopyFieldSettings(SourceTable, fld.FldName, TargetTable, fld.FldName, true, bCopyPhrase);
			if (bCopyPhrase) {
				// New phrases go into a separate list and are appended after the loop, because
				// adding to Project.TablePhrases while the foreach enumerates it would invalidate
				// the enumeration.
				List<AGPLanguage.AGTablePhrase> TablePhrases = new List<AGPLanguage.AGTablePhrase>();
				foreach (AGPLanguage.AGTablePhrase item in Project.TablePhrases) {
					if (!String.IsNullOrEmpty(item.Phrase)) {
						if (item.TableName == SourceTable) { // Copy same table
							AGPLanguage.AGTablePhrase item2 = new AGPLanguage.AGTablePhrase();
							item2.LanguageId = item.LanguageId;
							item2.TableName = TargetTable;
							item2.TableAttribute = item.TableAttribute;
							item2.Phrase = item.Phrase;
							TablePhrases.Add(item2);
						}
					}
				}
				// The table name is compared with ==, so only phrases whose TableName matches
				// SourceTable exactly (case-sensitive) are copied. Empty phrases are skipped.
				Project.TablePhrases.AddRange(TablePhrases);
			}
			return true;
		}

		/// <summary>
		/// Copy field settings
		/// </summary>
		public bool CopyFieldSettings(string SourceTable, string SourceField, string TargetTable, string TargetField) {
			// The public entry point applies the exception list and copies phrases.
			return _CopyFieldSettings(SourceTable, SourceField, TargetTable, TargetField, true, true);
		}

		/// <summary>
		/// Copy field settings
		/// </summary>
		private bool _CopyFieldSettings(string SourceTable, string SourceField, string TargetTable, string TargetField,
			bool bCheckException = true, bool bCopyPhrase = false) {
			// Returns false when either table or either field is missing; nothing is changed in
			// that case.
			if (!Project.DB.TableExist(SourceTable))
				return false;
			var tblSource = Project.DB.TableItem(SourceTable);
			if (!tblSource.FieldExist(SourceField))
				return false;
			var fldSource = tblSource.FieldItem(SourceField);
			if (!Project.DB.TableExist(TargetTable))
				return false;
			var tblTarget = Project.DB.TableItem(TargetTable);
			if (!tblTarget.FieldExist(TargetField))
				return false;
			var fldTarget = tblTarget.FieldItem(TargetField);
			// Each public field property is copied by reflection in the same way as in
			// _CopyTableSettings, and null values and read-only target properties are skipped.
			var Attributes = fldSource.GetType().GetProperties();
			foreach (PropertyInfo atr in Attributes) {
				// "_Serialized" properties are always skipped. FieldSyncExceptionList is honoured
				// only when bCheckException is true; LoadReport passes false so that those
				// properties are copied too.
				if (!atr.Name.EndsWith("_Serialized") && (!bCheckException || !AGPVars.FieldSyncExceptionList.Contains(atr.Name))) {
					PropertyInfo fldAtr = fldTarget.GetType().GetProperty(atr.Name);
					if (fldAtr != null && fldAtr.CanWrite) {
						object val = atr.GetValue(fldSource, null);
						if (val != null)
							fldAtr.SetValue(fldTarget, val, null);
					}
				}
			}
			// Phrases are matched on both TableName and FieldName and cloned under the target
			// names. As with tables, they are collected first and appended after the loop.
			if (bCopyPhrase) {
				List<AGPLanguage.AGFieldPhrase> FieldPhrases = new List<AGPLanguage.AGFieldPhrase>();
				foreach (AGPLanguage.AGFieldPhrase item in Project.FieldPhrases) {
					if (!String.IsNullOrEmpty(item.Phrase)) {
						if (item.TableName == SourceTable && item.FieldName == SourceField) { // Copy same table
							AGPLanguage.AGFieldPhrase item2 = new AGPLanguage.AGFieldPhrase();
							item2.LanguageId = item.LanguageId;
							item2.TableName = TargetTable;
							item2.FieldName = TargetField;
							item2.FieldAttribute = item.FieldAttribute;
							item2.Phrase = item.Phrase;
							FieldPhrases.Add(item2);
						}
					}
				}
				Project.FieldPhrases.AddRange(FieldPhrases);
			}
			return true;
		}

		/// <summary>
		/// Load missing source names
		/// </summary>
		private void LoadSourceNames(string sTableName, string sFieldName) {
			// Quiet no-op when the table, the field or its source name is missing.
			AGPTable tblSrc = Project.DB.TableItem(sTableName);
			if (tblSrc == null)
				return;
			AGPField fldSrc = tblSrc.FieldItem(sFieldName);
			if (fldSrc == null)
				return;
			string sSourceName = fldSrc.FldSourceName;
			if (String.IsNullOrEmpty(sSourceName))
				return;
			// Only a name with exactly one dot is resolved; "db.orders.id" splits into three parts
			// and is left alone.
			string[] sArray = sSourceName.Split('.');
			if (sArray.Length == 2) {
				string sTable = sArray[0].Trim();
				// Exactly one character is cut from each end when the part starts with DBQuoteS
				// and ends with DBQuoteE. For example, with backtick quotes "`orders`.`id`" gives
				// table "orders" and field "id".
				if (!String.IsNullOrEmpty(Project.DB.DBQuoteS) && sTable.StartsWith(Project.DB.DBQuoteS) && sTable.EndsWith(Project.DB.DBQuoteE))
					sTable = sTable.Substring(1, sTable.Length - 2);
				string sField = sArray[1].Trim();
				if (!String.IsNullOrEmpty(Project.DB.DBQuoteS) && sField.StartsWith(Project.DB.DBQuoteS) && sField.EndsWith(Project.DB.DBQuoteE))
					sField = sField.Substring(1, sField.Length - 2);
				// The source links are set only when that table and field exist in Project.DB;
				// otherwise the field stays unresolved.
				if (Project.DB.TableExist(sTable) && Project.DB.TableItem(sTable).FieldExist(sField)) {
					fldSrc.FldSourceTable = sTable;
					fldSrc.FldSourceField = sField;
				}
			}
		}

		/// <summary>
		/// Load report
		/// </summary>
		public bool LoadReport(string sTableName, string sFromTableName) {
			string Msg;

			// Check DB handle
			if (this.DBCnt == 0) { // Database not loaded
				Project.ProjErr = "Database not loaded.";
				return false;
			}

			// Check the table (case-insensitive)
			if (Project.DB.TableExist(sTableName)) { // Not allow existing table (No overwrite)
				Project.ProjErr = "Table/View " + sTableName + " already exists.";
				return false;
			}

			// Check the from table (case-insensitive)
			AGPTable tblSrc = null;
			// An empty sFromTableName makes a report with no fields copied; a named source must
			// exist and have TblLoaded set.
			if (!String.IsNullOrEmpty(sFromTableName)) {
				tblSrc = Project.DB.TableItem(sFromTableName);
				if (tblSrc == null || !tblSrc.TblLoaded) {
					Project.ProjErr = "Table/View " + sFromTableName + " not exist or loaded.";
					return false;
				}
			}

			// Load new report
			Msg = "Loading " + sTableName;
			AGPVars.STATUS.ShowStatus(this.lhWnd, Msg);
			AGPVars.STATUS.DispStatus("Please wait...");
			Application.DoEvents(); // force UI update
			// When AddTable fails, the status window is closed and false is returned, with ProjErr
			// left as it was.
			if (Project.DB.AddTable(sTableName)) { // Successfully added

				// Set up for report
				AGPTable tbl = Project.DB.TableItem(sTableName);
				tbl.TblType = "REPORT";
				tbl.TblRptSrc = sFromTableName;
				tbl.TblLoaded = true;
				tbl.TblGen = true;
				// The report is flagged as loaded and generated before its defaults are applied.
				tbl.LoadTableDefault();

				// Compare source table, copy fields with same name
				if (!String.IsNullOrEmpty(sFromTableName)) {
					foreach (AGPField fldSrc in tblSrc._Fields) {
						// Only fields that AddField actually adds get settings copied. The copy
						// skips the exception list, so every writable, non-null property is
						// carried over.
						if (tbl.AddField(fldSrc.FldName)) {
							AGPField fld = tbl.FieldItem(fldSrc.FldName);
							_CopyFieldSettings(tblSrc.TblName, fldSrc.FldName, tbl.TblName, fld.FldName, false, false);
							// The chained assignment sets all five page and search flags to false,
							// so the copied fields start hidden from add, view, edit and both
							// searches.
							fld.FldAdd = fld.FldView = fld.FldEdit = fld.FldSearch = fld.FldBasicSearch = false;
						}
					}
				}

				// Re-generate views
				AGPVars.STATUS.CloseStatus();
				SyncMenu();
				Project.ProjErr = String.Empty; // No error
				return true;
			} else {
				AGPVars.STATUS.CloseStatus();
				return false;
			}
		}
		/// <summary>
		///Unload Database
		/// </summary>
		public void UnLoadDB() {

			// Not yet loaded
			if (this.DBCnt == 0)
				return;

			// Every project collection tied to the database is replaced with a new empty instance
			// rather than cleared, so DBCnt-based guards see an unloaded state afterwards.
			Project.DB = null;
			Project.DB = new AGPDatabase();
			Project.LinkDBs = null;
			Project.LinkDBs = new List<AGPLinkDatabase>();
			Project._Extensions = null;
			Project._Extensions = new List<AGPExtension>();
			Project.MasterDetails = null;
			Project.MasterDetails = new List<AGPMasterDetail>();
			Project.CustomScripts = null;
			Project.CustomScripts = new List<AGPCustomScript>();
			Project._Menus = null;
			Project._Menus = new List<AGPMenu>();
			Project.ProjErr = string.Empty;
			// A full collection followed by waiting for finalizers makes the old objects'
			// finalizers run before the method returns.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		/// <summary>
		/// Check database
		/// </summary>
		public int CheckDB() {
			// Returns zero both when no database is loaded and when the whole-database schema load
			// fails; in the second case ProjErr holds the reason.
			if (this.DBCnt == 0)
				return 0;
			// Both error fields are cleared first, so a non-empty ProjErr after ChkSchema can only
			// have come from that check.
			Project.ProjErr = String.Empty;
			Project.ProjErrDb = String.Empty;
			var Cnt = ChkSchema();
			if (!String.IsNullOrEmpty(Project.ProjErr))
				return 0;
			// The custom view, link table and report counts are added even when those checks store
			// errors on individual tables.
			Cnt += ChkAllCustoms();
			Cnt += ChkAllLinkTables();
			Cnt += ChkAllReports();
			return Cnt;
		}

		/// <summary>
		/// Check table schema
		/// </summary>
		/// <param name="TableName">Table Name</param>
		public int CheckTable(string TableName) {
			if (this.DBCnt == 0)
				return 0;
			// Returns 1 with ProjErr set for a missing table or for a type other than TABLE, VIEW,
			// CUSTOMVIEW or LINKTABLE (a REPORT, for example).
			if (!Project.DB.TableExist(TableName)) {
				Project.ProjErr = "Table not exist.";
				return 1; // Table not exist
			}
			AGPTable tbl = Project.DB.TableItem(TableName);
			if (tbl.TblType != "TABLE" && tbl.TblType != "VIEW" && tbl.TblType != "CUSTOMVIEW" && tbl.TblType != "LINKTABLE") {
				Project.ProjErr = "Incorrect table type.";
				return 1; // Incorrect table type
			}
			// Custom views and link tables each have their own check. A link table is checked
			// alone through a one-entry map from its link table name to its project name.
			if (tbl.TblType == "CUSTOMVIEW")
				return ChkCustom(TableName);
			else if (tbl.TblType == "LINKTABLE")
				return ChkLinkTables(tbl.LinkDBID, new Dictionary<string, string>() { { tbl.LinkTableName, TableName } });
			return ChkSchema(TableName); // Single table
		}

		/// <summary>
		/// Check database schema
		/// </summary>
		private int ChkSchema(string TableName = "") {
			// A fresh schema database replaces any earlier Project.DBSchema. An empty TableName
			// loads and compares every table.
			if (Project.DBSchema != null)
				Project.DBSchema = null;
			Project.DBSchema = new AGPDatabase();
			Project.DBSchema.DBLoadSchema = true;

			// Update host, port if necessary (for mssql)
			if (Project.DB.DBType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER")) {
				// For a SQL Server type, host and port are taken from the connection string and
				// written back into Project.DB before the load, but only when a host was found.
				var srcvals = AGPVars.GetHostPortFromConnstr(Project.DB.DBConnstr);
				if (srcvals.Length >= 2 && !String.IsNullOrEmpty(srcvals[0])) {
					if (srcvals[0] != Project.DB.DBHost)
						Project.DB.DBHost = srcvals[0];
					if (srcvals[1] != Project.DB.DBPort)
						Project.DB.DBPort = srcvals[1];
				}
			}
			// The schema is loaded with the current connection settings; a nonzero status means
			// failure.
			var srcstat = Project.DBSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath,
				Project.DB.DBUseServerMapPath, Project.DB.DBConnstr,
				Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID,
				Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding,
				TableName, String.Empty);
			int Cnt;
			// On failure ProjErr wraps the loader's own message with the database name and type,
			// and the count stays zero so the caller does not treat the failure as a set of
			// changes.
			if (srcstat != 0) {
				Project.ProjErrDb = Project.DB.DBID;
				Project.ProjErr = "Load database " + Project.DB.DBName + "(" + Project.DB.DBType + ") failed. Reason: " + Project.ProjErr;
				Project.DBSchema = null;
				Cnt = 0; // don't update DB if not successful
			} else {
				// The status window is shown only for a whole-database check.
				bool bAllTables = String.IsNullOrEmpty(TableName);
				if (bAllTables) {
					var Msg = "Checking Database";
					AGPVars.STATUS.ShowStatus(this.lhWnd, Msg);
					AGPVars.STATUS.DispStatus("Please wait...");
				}
				// TnCnt counts changed tables and TnCntC new tables. TblFldCntM, TotFldCntC and
				// TblDelFldCntC sum new, changed and removed fields across tables. TblKeyCntC
				// counts key changes and TblDelCntC removed tables.
				int TnCnt = 0, TnCntC = 0, TblKeyCntC = 0, TblCntM = 0, TblFldCntI = 0, TblFldCntC = 0,
					TblFldCntM = 0, TblFldCntMC = 0, TblDelCntC = 0, TblDelFldCntC = 0, TotFldCntC = 0;
				// The table name is compared with ==, so in single-table mode only an exact-case
				// name match is checked.
				foreach (AGPTable TblSchema in Project.DBSchema._Tables) {
					if (String.IsNullOrEmpty(TableName) || TblSchema.TblName == TableName) {
						// The per-table counters are reset for each schema table and then added
						// into the totals at the end of the iteration.
						TblCntM = 0;
						TblFldCntC = 0;
						TblFldCntMC = 0;
						TblFldCntI = 0;
						// Project fields flagged FldIsCustom are left out of TblFldCnt, so they
						// are never counted as removed.
						bool bTbl = Project.DB.TableExist(TblSchema.TblName);
						if (bTbl) {
							AGPTable Tbl = Project.DB.TableItem(TblSchema.TblName);
							int TblFldCnt = 0;
							foreach (AGPField Fld in Tbl._Fields) {
								if (!Fld.FldIsCustom)
									TblFldCnt++;
							}
							// Only TABLE and VIEW entries that are loaded are compared field by
							// field. Other types with the same name add nothing, because bTbl is
							// true.
							if (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW") {
								Tbl.TblSchema = TblSchema.TblSchema; // Just for displaying, not applied during proj save
								if (Tbl.TblLoaded) { // Loaded table
									// Keys are compared only for TABLE entries, after both sides
									// pass through common.SortKey.
									if (Tbl.TblType == "TABLE" && common.SortKey(Tbl.TblKey) != common.SortKey(TblSchema.TblKey))
										TblKeyCntC++;
									bool bTableChanged = false;
									// A schema field counts as new when it is missing in the
									// project or collides with a custom field, and as changed when
									// ChkSchemaField fails; otherwise it counts as matched.
									foreach (AGPField FldSchema in TblSchema._Fields) {
										bool bFld = Tbl.FieldExist(FldSchema.FldName);
										if (bFld) {
											AGPField Fld = Tbl.FieldItem(FldSchema.FldName);
											if (Fld.FldIsCustom) {
												TblCntM++;
												bTableChanged = true;
											} else if (!ChkSchemaField(FldSchema, Fld)) {
												TblFldCntC++;
												bTableChanged = true;
											} else {
												TblFldCntMC++;
											}
										} else {
											TblCntM++;
											bTableChanged = true;
										}
									}

									// Check for changes
									if (TblSchema.FieldCount != TblFldCnt || bTableChanged)
										TnCnt++;
									// Non-custom project fields that are neither changed nor
									// matched are the ones no longer in the schema. For example, 5
									// project fields with 4 matched and 1 changed gives 0; with 3
									// matched and 1 changed it gives 1.
									TblFldCntI = TblFldCnt - (TblFldCntC + TblFldCntMC);
								}
							}
						}
						// A schema table absent from the project counts as one new table, and all
						// of its fields count as new.
						if (!bTbl) {
							TblCntM = TblSchema.FieldCount;
							TnCntC++;
						}
						// Worked example: 5 project fields against 6 schema fields, with 4
						// matched, 1 changed and 1 new, gives TnCnt 1, TblFldCntM 1 and TotFldCntC
						// 1, so the table adds 3 to the total.
						TblFldCntM += TblCntM;
						TblDelFldCntC += TblFldCntI;
						TotFldCntC += TblFldCntC;
					}
				}

				// Check deleted tables
				foreach (AGPTable Tbl in Project.DB._Tables) {
					// A project TABLE or VIEW with no schema table of the same name and type adds
					// one removed table plus all of its fields.
					if (String.IsNullOrEmpty(TableName) || Tbl.TblName == TableName) {
						if (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW") {
							if (Project.DBSchema._Tables.Find(t => t.TblName == Tbl.TblName && t.TblType == Tbl.TblType) == null) {
								TblDelFldCntC += Tbl.FieldCount;
								TblDelCntC++;
							}
						}
					}
				}
				if (bAllTables)
					AGPVars.STATUS.CloseStatus();

				// Get number of changes
				var i = TnCntC + TnCnt + TblDelCntC + TblKeyCntC + TblFldCntM + TotFldCntC + TblDelFldCntC;
				// With no differences the schema is dropped; otherwise it stays in
				// Project.DBSchema after the return.
				if (i == 0)
					Project.DBSchema = null;
				Cnt = i;
			} // if (srcstat != 0)
			return Cnt;
		} // ChkSchema()

		/// <summary>
		/// Compare field schema
		/// </summary>
		private bool ChkSchemaField(AGPField FldSchema, AGPField Fld, bool bCustomView = false, string sFldTagValues = "") {
			// True only when all seven listed attributes are equal; any single difference marks
			// the field as changed.
			return FldSchema.FldType == Fld.FldType && FldSchema.FldSize == Fld.FldSize &&
				FldSchema.FldUniqueIdx == Fld.FldUniqueIdx && FldSchema.FldZeroLen == Fld.FldZeroLen &&
				FldSchema.FldAutoIncrement == Fld.FldAutoIncrement && FldSchema.FldAttribute == Fld.FldAttribute &&
				FldSchema.FldReq == Fld.FldReq;
		}

		/// <summary>
		/// Compare field schema (simplified version)
		/// </summary>
		private bool ChkField(AGPField FldSchema, AGPField Fld) {
			// Performs the same seven-attribute comparison as ChkSchemaField.
			return FldSchema.FldType == Fld.FldType && FldSchema.FldSize == Fld.FldSize &&
				FldSchema.FldUniqueIdx == Fld.FldUniqueIdx && FldSchema.FldZeroLen == Fld.FldZeroLen &&
				FldSchema.FldAutoIncrement == Fld.FldAutoIncrement && FldSchema.FldAttribute == Fld.FldAttribute &&
				FldSchema.FldReq == Fld.FldReq;
		}

		/// <summary>
		/// Compare tag values
		/// </summary>
		private bool CompareTagValues(string TagVal1, string TagVal2) {
			// Two identical strings, including two nulls, match at once; otherwise both values
			// have to be splittable strings.
			if (TagVal1 == TagVal2) // Quick check
				return true;
			// Each value is a "|"-separated list of "key,label" entries, and empty entries are
			// dropped before the entries are counted.
			var arrTagVal1 = TagVal1.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
			var arrTagVal2 = TagVal2.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
			if (arrTagVal1.Length != arrTagVal2.Length) // Selection values changed
				return false;
			// Keys are compared position by position, so "1,Yes|0,No" and "1,Y|0,N" match while
			// "1,Yes|0,No" and "0,No|1,Yes" do not.
			for (int i = 0; i < arrTagVal1.Length; i++) {
				var sKV1 = arrTagVal1[i].Split(new char[] { ',' });
				var sKV2 = arrTagVal2[i].Split(new char[] { ',' });
				// Only the part before the first comma is compared, so label differences never
				// fail the check.
				if (sKV1[0] != sKV2[0]) // Selection key changed
					return false;
			}

			// Labels changed only (keep same as before)
			return true;
		}

		// Merge with table schema (not apply)
		private string MergeTagValues(string TagVal1, string TagVal2) {
			// Each entry of TagVal1 keeps its key and takes its label from the first TagVal2 entry
			// with the same key and a label.
			var arrTagVal1 = TagVal1.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
			var arrTagVal2 = TagVal2.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
			// Entries with no match stay as they are. For example, "1,Yes|0,No" merged with
			// "0,Off" gives "1,Yes|0,Off|".
			for (int i = 0; i < arrTagVal1.Length; i++) {
				var sKV1 = arrTagVal1[i].Split(new char[] { ',' });
				for (int j = 0; j < arrTagVal2.Length; j++) {
					var sKV2 = arrTagVal2[j].Split(new char[] { ',' });
					if (sKV2.Length >= 2 && sKV1[0] == sKV2[0]) {
						arrTagVal1[i] = sKV1[0] + "," + sKV2[1];
						break;
					}
				}
			}
			// The result always ends with "|" after the last entry, and it is empty when TagVal1
			// has no entries.
			string sRes = string.Empty;
			for (int i = 0; i < arrTagVal1.Length; i++)
				sRes += arrTagVal1[i] + "|";
			return sRes;
		}

		/// <summary>
		/// Check all Custom views
		/// </summary>
		private int ChkAllCustoms() {
			// The status window is shown for the whole pass and closed after every custom view has
			// been checked.
			var Msg = "Checking Custom View";
			AGPVars.STATUS.ShowStatus(this.lhWnd, Msg);
			AGPVars.STATUS.DispStatus("Please wait...");
			int Cnt = 0;
			// Only CUSTOMVIEW tables are checked, and each one's count is added to the total.
			foreach (AGPTable Tbl in Project.DB._Tables) {
				if (Tbl.TblType == "CUSTOMVIEW")
					Cnt += ChkCustom(Tbl.TblName);
			}
			AGPVars.STATUS.CloseStatus();
			return Cnt;
		}

		/// <summary>
		/// Check Custom view
		/// </summary>
		private int ChkCustom(String sTable) {
			// Cnt counts schema fields missing from the project, TblFldCntC changed fields and
			// TblFldCntM matched fields. TblFldCntI is then derived from these counts.
			int Cnt = 0, TblFldCntC = 0, TblFldCntM = 0, TblFldCntI = 0;

			// Get custom view table schema
			AGPTable Tbl = Project.DB.TableItem(sTable);
			if (Tbl == null)
				return 0;

			// Get number of fields
			int TblFldCnt = 0;
			// Fields flagged FldIsCustom are excluded, so they are never counted as removed.
			foreach (AGPField Fld in Tbl._Fields) {
				if (!Fld.FldIsCustom)
					TblFldCnt++;
			}

			// Get custom view schema
			Project.CustomViewSchema = new AGPDatabase();
			// A fresh schema database runs the stored custom SQL over the live connection.
			Project.CustomViewSchema.DBLoadSchema = true;
			// Only a positive status counts as failure. The loader's ProjErr text is stored on the
			// table as TblCustomError, and the view adds nothing to the count.
			var srcstat = Project.CustomViewSchema.LoadCustomView(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath,
				Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd,
				Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, Tbl.TblName, Tbl.TblCustomSQL);
			if (srcstat > 0) {
				Tbl.TblCustomError = Project.ProjErr;
				return 0;
			} else {
				Tbl.TblCustomError = String.Empty; // No error
			}

			// Compare schema & table, get modified fields
			AGPTable TblSchema = Project.CustomViewSchema.TableItem(1);
			// A success clears TblCustomError before the comparison, so an earlier error on the
			// view is removed.
			foreach (AGPField FldSchema in TblSchema._Fields) {
				bool bFld = Tbl.FieldExist(FldSchema.FldName);
				if (bFld) {
					AGPField Fld = Tbl.FieldItem(FldSchema.FldName);
					string sFldTagValues = String.Empty;
					// For native types 247 or 248, the tag values of the linked source field are
					// looked up and passed to the comparison.
					if (Fld.NativeDataType == 247 || Fld.NativeDataType == 248) { // Search source field tag values
						if (!String.IsNullOrEmpty(Fld.FldSourceTable) && !String.IsNullOrEmpty(Fld.FldSourceField))
							sFldTagValues = GetFldTagValues(Fld.FldSourceTable, Fld.FldSourceField);
					}
					if (!ChkSchemaField(FldSchema, Fld, true, sFldTagValues)) {
						TblFldCntC++;
					} else {
						TblFldCntM++;
					}
				} else {
					Cnt++;
				}
			}
			// The result is missing plus changed plus removed fields. For example, 4 non-custom
			// fields against a schema with 1 new, 1 changed and 2 matched fields gives 1 + 1 + (4
			// - 3) = 3.
			TblFldCntI = TblFldCnt - (TblFldCntC + TblFldCntM);
			Project.CustomViewSchema = null;
			return Cnt + TblFldCntC + TblFldCntI;
		} // ChkCustom()

		/// <summary>
		/// Check all Link Tables
		/// </summary>
		private int ChkAllLinkTables() {
			var Msg = "Checking Link Table";
			AGPVars.STATUS.ShowStatus(this.lhWnd, Msg);
			AGPVars.STATUS.DispStatus("Please wait...");
			int Cnt = 0;
			// The map goes from link database id to a map of link table name to project table
			// name.
			Dictionary<string, Dictionary<string, string>> DBs = new Dictionary<string, Dictionary<string, string>>();
			foreach (AGPTable Tbl in Project.DB._Tables) {
				if (Tbl.TblType == "LINKTABLE") {
					// Link tables are grouped by link database, so each database is loaded once
					// for all of its tables. A second project table of the same link table is
					// checked on its own.
					if (!DBs.ContainsKey(Tbl.LinkDBID))
						DBs.Add(Tbl.LinkDBID, new Dictionary<string, string>());
					if (DBs[Tbl.LinkDBID].ContainsKey(Tbl.LinkTableName))
						Cnt += ChkLinkTables(Tbl.LinkDBID, new Dictionary<string, string>() { { Tbl.LinkTableName, Tbl.TblName } });
					else
						DBs[Tbl.LinkDBID].Add(Tbl.LinkTableName, Tbl.TblName);
				}
			}
			// Groups are checked in turn, and the loop stops at the first one that leaves ProjErr
			// set, so later databases are not checked. A missing link database does not set
			// ProjErr, so it does not stop the loop.
			foreach (var item in DBs) {
				Cnt += ChkLinkTables(item.Key, item.Value);
				if (!String.IsNullOrEmpty(Project.ProjErr)) {
					break;
				}
			}
			AGPVars.STATUS.CloseStatus();
			return Cnt;
		}

		/// <summary>
		/// Set custom error for tables
		/// </summary>
		private void SetTblCustomError(Dictionary<string, string> Tables, string Msg) {
			// Values are project table names; names not present in Project.DB are skipped.
			foreach (var item in Tables) {
				if (Project.DB.TableExist(item.Value)) {
					AGPTable tbl = Project.DB.TableItem(item.Value);
					tbl.TblCustomError = Msg;
				}
			}
		}

		/// <summary>
		/// Check Link Tables
		/// </summary>
		private int ChkLinkTables(string Dbid, Dictionary<string, string> LinkTables) {
			// LinkTables maps link table names to project table names, and an empty map returns
			// zero without touching anything.
			var Cnt = 0;
			string Msg;

			// No need to check
			if (LinkTables.Count == 0)
				return 0;

			// Find database object
			if (!Project.LinkDBExist(Dbid)) {
				// A link database missing from the project marks each table's TblCustomError and
				// returns zero without setting ProjErr.
				Project.ProjErrDb = Dbid;
				Msg = "Link database not found";
				SetTblCustomError(LinkTables, Msg);
				return 0;
			}
			AGPLinkDatabase DbObj = Project.LinkDBItem(Dbid);

			// Populate tables list
			Project.LinkDBSchema = new AGPDatabase();
			// The table map is handed to the schema database before LoadDb is called with "#" for
			// both table arguments.
			Project.LinkDBSchema.DBLoadSchema = true;
			Project.LinkDBSchema.DBLinkTableList = LinkTables;
			var srcstat = Project.LinkDBSchema.LoadDb(DbObj.DBName, DbObj.DBType, DbObj.DBPath,
					DbObj.DBPhyPath, DbObj.DBUseServerMapPath, DbObj.DBConnstr, DbObj.DBSchema, DbObj.DBHost, DbObj.DBPort, DbObj.DBUID,
					DbObj.DBPwd, DbObj.DBSID, DbObj.DBConnectionMethod, DbObj.DBURL, DbObj.DBEncoding,
					"#", "#");
			// On a load failure ProjErr is wrapped with the link database name and type, and each
			// table gets the same reason prefixed with the database id.
			if (srcstat != 0) {
				Project.ProjErrDb = DbObj.DBID;
				Project.ProjErr = "Load link database " + DbObj.DBName + "(" + DbObj.DBType + ") failed. Reason: " + Project.ProjErr;
				string Msg2 = "Database (" + DbObj.DBID + "): " + Project.ProjErr;
				SetTblCustomError(LinkTables, Msg2);
				Project.LinkDBSchema = null;
				return 0;
			} else { // Compare schema & table
				// Each pair is looked up by its project table name in both the project and the
				// loaded schema.
				foreach (var item1 in LinkTables) {
					string sTableName = item1.Value;
					// A table missing on either side counts as one difference and keeps whatever
					// TblCustomError it already had.
					if (!Project.DB.TableExist(sTableName) ||
						!Project.LinkDBSchema.TableExist(sTableName)) {
						Cnt++; // Linked table must exist
						continue;
					}
					AGPTable Tbl = Project.DB.TableItem(sTableName);
					// A successful comparison clears the table's TblCustomError.
					AGPTable TblSchema = Project.LinkDBSchema.TableItem(sTableName);
					Cnt += ChkLinkTable(Tbl, TblSchema);
					Tbl.TblCustomError = String.Empty; // No error
				}
			} // if (srcstat != 0)
			Project.LinkDBSchema = null;
			return Cnt;
		} // ChkLinkTables()

		/// <summary>
		/// Compare link table schema
		/// </summary>
		private int ChkLinkTable(AGPTable Tbl, AGPTable TblSchema) {
			// Uses the same counting as ChkCustom, but compares fields without tag values.
			int Cnt = 0, TblFldCntC = 0, TblFldCntM = 0, TblFldCntI = 0;

			// Get number of fields
			int TblFldCnt = 0;
			foreach (AGPField Fld in Tbl._Fields) {
				if (!Fld.FldIsCustom)
					TblFldCnt++;
			}
			// Schema fields missing from the project add to Cnt. The others count as changed or
			// matched, depending on ChkSchemaField.
			foreach (AGPField FldSchema in TblSchema._Fields) {
				bool bFld = Tbl.FieldExist(FldSchema.FldName);
				if (bFld) {
					AGPField Fld = Tbl.FieldItem(FldSchema.FldName);
					if (!ChkSchemaField(FldSchema, Fld)) {
						TblFldCntC++;
					} else {
						TblFldCntM++;
					}
				} else {
					Cnt++;
				}
			}
			// For example, 3 non-custom fields against a schema with 1 changed and 1 matched field
			// gives 1 + (3 - 2) = 2.
			TblFldCntI = TblFldCnt - (TblFldCntC + TblFldCntM);
			return Cnt + TblFldCntC + TblFldCntI;
		}

		/// <summary>
		/// Get field tag values
		/// </summary>
		private string GetFldTagValues(string sTable, string sField) {
			// Returns an empty string when the table or the field is not found.
			AGPTable Tbl = Project.DB.TableItem(sTable);
			if (Tbl != null) {
				AGPField Fld = Tbl.FieldItem(sField);
				if (Fld != null)
					return Fld.FldTagValues;
			}
			return string.Empty;
		}

		/// <summary>
		/// Check all reports
		/// </summary>
		private int ChkAllReports() {
			// The status window covers every report check and is closed once the loop has
			// finished.
			var Msg = "Checking Report";
			AGPVars.STATUS.ShowStatus(this.lhWnd, Msg);
			AGPVars.STATUS.DispStatus("Please wait...");
			int Cnt = 0;
			// Only REPORT tables are checked, and each one's ChkReport count is added to the
			// total.
			foreach (AGPTable Tbl in Project.DB._Tables) {
				if (Tbl.TblType == "REPORT")
					Cnt += ChkReport(Tbl.TblName);
			}
			AGPVars.STATUS.CloseStatus();
			return Cnt;
		}
	}
}
