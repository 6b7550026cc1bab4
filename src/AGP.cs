/*
 * Exposes, as a COM-visible facade, the single shared project held in AGPVars.PROJ, so callers
 * work on project properties, scripts, the main database, link databases, tables and custom fields
 * through one object. Every AGP reads and writes that same static project, so all instances share
 * one state. Most methods report failure by writing a message to Project.ProjErr and clear it on
 * success, so callers check ProjErr after a call instead of catching exceptions. LoadDB must
 * succeed first, since the table, link-table and custom-field calls refuse to run unless DBCnt is
 * 1. Successful table changes end with SyncMenu so the project menus follow the loaded tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Data.Odbc;
using System.Windows.Forms;
using System.Windows;

using System.Runtime.InteropServices;

namespace DORLERO 
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public partial class AGP
	{
		//Properties
		public AGPProject Project
		{
			// The project lives in AGPVars rather than in this instance, so setting it here
			// replaces the project for every AGP object.
			get { return AGPVars.PROJ; }
			set { AGPVars.PROJ = value;}
		}

		public Int32 DBCnt
		{
			// A project with no name or no type for its main database counts as 0 databases, and
			// so does a missing project. LoadDB clears DBName after a failed load, which brings
			// this back to 0 and allows another LoadDB call.
			get 
			{
				if (Project == null) return 0;
				else return ((string.IsNullOrEmpty(Project.DB.DBName) || string.IsNullOrEmpty(Project.DB.DBType)) ? 0 : 1); 
			}
		}

		public bool ProjInit
		{
			get 
			{ 
				// Having a database name is not enough here; the main database must also hold at
				// least one table.
				return (Project != null && (Project.DB.TableCount > 0));
			}
		}

		//Projects Menu Collections
		public AGPMenus MenuList
		{
			// Returns null rather than throwing when there is no project, so callers must check
			// for null.
			get { return (Project == null) ? null : Project.Menus; }
		}

		public AGPExtensions Extensions
		{
			get { return (Project == null) ? null : Project.Extensions; }
		}

		/// <summary>
		/// Window handle that LoadTable hands to the status display while a table loads.
		/// </summary>
		public Int32 hwnd
		{
			get { return lhWnd; }
			set { lhWnd = value; }
		}

		public string ProjErr
		{
			// Unlike MenuList, these pass straight through to Project and throw if no project is
			// set.
			get { return Project.ProjErr; }
			set { Project.ProjErr = value; }
		}
		public bool Cancelled
		{
			get { return Project.Cancelled; }
			set { Project.Cancelled = value; }
		}
		public string ProjErrDb
		{
			get { return Project.ProjErrDb; }
			set { Project.ProjErrDb = value; }
		}

		/// <summary>
		/// Reads a GetV value as a flag. A bool is returned unchanged, and a string is true only
		/// when it is exactly "1", so "true" gives false. Any other value is turned into text and
		/// parsed with bool.TryParse, which gives false when parsing fails; for example, an int 1
		/// becomes "1", which TryParse rejects.
		/// </summary>
		internal bool GetVBoolean(string Name)
		{
			Object vv = GetV(Name);
			if (vv is bool)
				return ((bool)vv);
			else if (vv is string)
				return ((string)vv == "1");
			else
			{
				bool b;
				bool.TryParse(Convert.ToString(vv), out b);
				return b;
			}
		}

		public string StartV(string Name)
		{
			// The prefix match is case-sensitive. Example: ids "Gen1" and "Gen2" with Name "Gen"
			// give "Gen1,Gen2". The count check matters because Aggregate throws on an empty
			// sequence; with no match the result is an empty string.
			List<AGPProject.AGProperty> items = Project.Properties.FindAll(p => p.Id.StartsWith(Name));
			if (items.Count > 0)
				return items.Select(p => p.Id).Aggregate((i, j) => i + "," + j);
			else
				return ("");
		}

		//Basic Get/Set Functions
		public object GetV(string Name)
		{
			// Properties of the Project class itself take precedence over custom properties

			// Check if base property exists in Project class
            PropertyInfo mPropertyInfo = Project.GetType().GetProperty(Name);
			// The lookup order is a public property of the project object with exactly this name,
			// then an entry already in Project.Properties, then the project's saved settings. A
			// setting found in that last step is cached in Properties, so the next call stops at
			// the second step.
			if (mPropertyInfo != null)
			{
				return mPropertyInfo.GetValue(Project, null);
			}
			else
			{
				// Check if custom properties exist in Properties dictionary
				AGPProject.AGProperty prop = Project.Properties.Find(p => p.Id == Name);
				if (prop != null)
				{
					return prop.Value;
				}
				else
				{
					string typ = "Project";
					string proptype = Project.Settings.LoadSettingType(typ, Name);
					// A missing setting type defaults to String; the value is kept as the raw
					// setting text either way.
					if (string.IsNullOrEmpty(proptype)) proptype = "String";
					string propval = Project.Settings.LoadSettingValue(typ, Name);
					// An empty setting is neither cached nor returned as null, so an unknown name
					// gives an empty string and reads the settings again on every later call.
					if (!string.IsNullOrEmpty(propval))
					{
						prop = new AGPProject.AGProperty();
						prop.Id = Name;
						prop.Type = proptype;
						prop.Value = propval;
						Project.Properties.Add(prop);
						return propval;
					}
					else
					{
						return string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Follows the same precedence as GetV. For a matching project property, the value is
		/// converted with Convert.ChangeType to the property's declared type and set by reflection;
		/// a failed conversion or a throwing setter returns false. For example, "abc" for an Int32
		/// property fails ChangeType. Any other name goes to the custom property list and always
		/// returns true.
		/// </summary>
		public bool SetV(string Name, object Value)
		{
			// Properties of the Project class itself take precedence over custom properties
            PropertyInfo mPropertyInfo = Project.GetType().GetProperty(Name);

            if (mPropertyInfo != null)
            {
				try
				{
					mPropertyInfo.SetValue(Project, Convert.ChangeType(Value, mPropertyInfo.PropertyType), null);
				}
				catch(Exception)
				{
					return false;
				}
			}
            else
            {
				SetProperty(Name, Value);
			}

			return true;
		}

		/// <summary>
		/// Checks the same two sources as GetV's first steps but ignores saved settings, so a name
		/// held only in settings counts as absent.
		/// </summary>
		private bool PropertyExists(string Name)
		{
            PropertyInfo mPropertyInfo = Project.GetType().GetProperty(Name);
            if (mPropertyInfo != null) return true; 
			else
			{
				AGPProject.AGProperty prop = Project.Properties.Find(p => p.Id == Name);
				return (prop != null);
			}
		}

		/// <summary>
		/// Gives the type name stored with a new custom property when the settings give none. Types
		/// not listed here, such as decimal or DateTime, fall back to "String".
		/// </summary>
		private string GetValueType(Object Value)
		{
			if (Value is bool) return "Boolean";
			else if (Value is int) return "Integer";
			else if (Value is long) return "Long";
			else if (Value is float) return "Single";
			else if (Value is double) return "Double";
			else return "String";
		}

		/// <summary>
		/// Updates or creates an entry in Project.Properties. A saved setting type takes priority
		/// over the value's own runtime type. Type is written only when the entry is created, so an
		/// existing entry keeps its earlier Type while the new value is converted with the type
		/// resolved on this call.
		/// </summary>
		private void SetProperty(string Name, Object Value)
		{
			AGPProject.AGProperty prop = Project.Properties.Find(p => p.Id == Name);

			string typ = "Project";
			string proptype = Project.Settings.LoadSettingType(typ, Name);
			if (string.IsNullOrEmpty(proptype)) proptype = GetValueType(Value);

			if (prop == null)
			{
				prop = new AGPProject.AGProperty();
				prop.Id = Name;
				prop.Type = proptype;
				Project.Properties.Add(prop);
			}
			prop.Value = common.cDataOrEmpty(Value, proptype);
		}

		/// <summary>
		/// Same steps as SetProperty, but the entry is kept in the static AGPVars.Properties_Loaded
		/// list instead of the project's list.
		/// </summary>
		private void SetProperty_Loaded(string Name, Object Value)
		{
			AGPProject.AGProperty prop = AGPVars.Properties_Loaded.Find(p => p.Id == Name);

			string typ = "Project";
			string proptype = Project.Settings.LoadSettingType(typ, Name);
			if (string.IsNullOrEmpty(proptype)) proptype = GetValueType(Value);

			if (prop == null)
			{
				prop = new AGPProject.AGProperty();
				prop.Id = Name;
				prop.Type = proptype;
				AGPVars.Properties_Loaded.Add(prop);
			}
			prop.Value = common.cDataOrEmpty(Value, proptype);
		}

		//Read/Write Functions
		public string ReadRegValue(string sClass, string sSection, string sKey)
		{
			return common.LoadRegValue(sClass, sSection, sKey);
		}


		//Public Members
		public void AddTrace(string str)
		{
			// Trace lines build up in one static string with a newline between them, and the first
			// line has no leading separator. Example: AddTrace("a") then AddTrace("b") gives "a",
			// a newline, then "b".
			if (AGPVars.p_projtrace != "")
			{
				AGPVars.p_projtrace += System.Environment.NewLine;
			}
			AGPVars.p_projtrace += str;
		}

		public void AddProj(string strProjName)
		{
			// Replaces any current project outright; nothing from the previous project is carried
			// over. LoadDefault runs after the name is set, so it acts on the new project.
			AGPVars.PROJ = new AGPProject();
			if (!string.IsNullOrEmpty(strProjName)) AGPVars.PROJ.ProjName = strProjName;
			LoadDefault();
		}

		/// <summary>
		/// Reset project
		/// </summary>
		public void DeleteProj()
		{
			// Resets to a fresh empty project instead of leaving null, so members that use Project
			// keep working. Unlike AddProj, LoadDefault is not called.
			AGPVars.PROJ = null;
			AGPVars.PROJ = new AGPProject();
		}

		private string LoadExt(string Ext)
		{
			// An extension of "*" stands for the default held in sDefaultExt; any other value is
			// returned unchanged.
			return (Ext == "*") ? sDefaultExt : Ext;
		}

		/// <summary>
		/// An empty table name is silently ignored, and the result is always true, so the return
		/// value never tells whether a pair was added.
		/// </summary>
		public bool AddMasterDetail(string sMasterTable, string sDetailTable)
		{
			if (!string.IsNullOrEmpty(sMasterTable) && !string.IsNullOrEmpty(sDetailTable))
			{
				Project.AddMasterDetail(sMasterTable, sDetailTable);
			}
			return (true);
		}

		/// <summary>
		/// A relation is added only when all four names are given and the master/detail pair
		/// already exists. Otherwise nothing happens and true is still returned.
		/// </summary>
		public bool AddMasterDetailRelation(string sMasterTable, string sDetailTable, string sMasterField, string sDetailField)
		{
			if (!string.IsNullOrEmpty(sMasterTable) && !string.IsNullOrEmpty(sDetailTable) && !string.IsNullOrEmpty(sMasterField) && !string.IsNullOrEmpty(sDetailField))
			{
				if (Project.MasterDetailExist(sMasterTable, sDetailTable))
				{
					Project.MasterDetailItem(sMasterTable, sDetailTable).AddRelation(sMasterField, sDetailField);
				}
			}
			return (true);
		}

		public bool DeleteMasterDetail(string sMasterTable, string sDetailTable)
		{
			if (!string.IsNullOrEmpty(sMasterTable) && !string.IsNullOrEmpty(sDetailTable))
			{
				Project.DeleteMasterDetail(sMasterTable, sDetailTable);
			}
			return (true);
		}

		/// <summary>
		/// Mirrors AddMasterDetailRelation: it does nothing unless all four names are given and the
		/// pair exists, and it always returns true.
		/// </summary>
		public bool DeleteMasterDetailRelation(string sMasterTable, string sDetailTable, string sMasterField, string sDetailField)
		{
			if (!string.IsNullOrEmpty(sMasterTable) && !string.IsNullOrEmpty(sDetailTable) && !string.IsNullOrEmpty(sMasterField) && !string.IsNullOrEmpty(sDetailField))
			{
				if (Project.MasterDetailExist(sMasterTable, sDetailTable))
				{
					Project.MasterDetailItem(sMasterTable, sDetailTable).DeleteRelation(sMasterField, sDetailField);
				}
			}
			return (true);
		}

		/// <summary>
		/// The code is stored only after AddScript reports success, by looking up the new item
		/// again with the same six keys. On false nothing is stored.
		/// </summary>
		public bool AddCustomScript(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key, string sCode)
		{
			if (Project.AddScript(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key))
			{
				Project.ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key).ScriptCode = sCode;
				return (true);
			}
			else
			{
				return (false);
			}
		}

		/// <summary>
		/// Returns an empty string, not null, when no script matches the six keys.
		/// </summary>
		public string GetCustomScript(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key)
		{
			if (Project.ScriptExist(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key))
			{
				return (Project.ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key).ScriptCode);
			}
			else
			{
				return (string.Empty);
			}
		}

		/// <summary>
		/// Only changes an existing script; unlike AddCustomScript, it never creates one.
		/// </summary>
		public bool UpdateCustomScript(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key, string sCode)
		{
			if (Project.ScriptExist(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key))
			{
				Project.ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key).ScriptCode = sCode;
				return (true);
			}
			else
			{
				return (false);
			}
		}

		public bool DeleteCustomScript(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key)
		{
			return Project.DeleteScript(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key);
		}

		/// <summary>
		/// Shared code-base source is looked up by script type, code type and name only; the
		/// control and key arguments used by custom scripts play no part.
		/// </summary>
		public string LoadCodeBase(string sScriptType, string sCodeType, string sName)
		{
			return Project.CodeBase.CodeSource(sScriptType, sCodeType, sName);
		}

		public bool CodeBaseExist(string sScriptType, string sCodeType, string sName)
		{
			return Project.CodeBase.CodeExist(sScriptType, sCodeType, sName);
		}

		/// <summary>
		/// Gives the same result as GetCustomScript, but tests the looked-up item for null instead
		/// of calling ScriptExist first.
		/// </summary>
		public string LoadCustomScriptCode(string sScriptType, string sCodeType, string sName, string sCtrlID, string sL1Key, string sL2Key)
		{
			AGPCustomScript item = Project.ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key);
			if (item != null)
				return (item.ScriptCode);
			else
				return (string.Empty);
		}

		/// <summary>
		/// Load database
		/// </summary>
		public void LoadDB(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding)
		{
			// A project holds one main database, so a second call fails with a message until the
			// project is reset or the first load has failed.
			if (this.DBCnt != 0)
			{
				Project.ProjErr = "Database already loaded.";
				return;
			}

			string sDBName = string.Empty;

			// Each database type checks its own required input and picks the name the project
			// stores. File-based types take it from the file path. ODBC falls back to "ODBC". Any
			// type not listed needs a connection string and falls back to "DB".
			switch (sDbType.ToUpperInvariant())
			{
				case "MYSQL":
				case "POSTGRESQL":
				case "ORACLE":
					if (string.IsNullOrEmpty(sDbName))
					{
						Project.ProjErr = "Invalid DBName specified.";
						return;
					}
					break;
				case "ACCESS":
					if (string.IsNullOrEmpty(sPhyPath))
					{
						Project.ProjErr = "Invalid database path.";
						return;
					}
					// use filename as db name
					sDBName = common.GetFileNameWithoutExtension(sPhyPath);
					break;
				case "SQLITE":
					if (string.IsNullOrEmpty(sPhyPath))
					{
						Project.ProjErr = "Invalid database path.";
						return;
					}
					// use filename as db name
					sDBName = common.GetFileNameWithoutExtension(sPhyPath);
					break;
				case "ODBC":
					sDBName = (string.IsNullOrEmpty(sDbName) ? "ODBC" : sDbName);
					// Without a connection string, a DSN string is built from the name and
					// credentials. Example: name "Sales", uid "u" and pwd "p" give
					// "dsn=Sales;uid=u;pwd=p".
					if (string.IsNullOrEmpty(sConnStr))
						sConnStr = "dsn=" + sDBName + ";uid=" + sUID + ";pwd=" + sPwd;
					break;
				default:
					if (string.IsNullOrEmpty(sConnStr))
					{
						Project.ProjErr = "Invalid connection string specified.";
						return;
					}
					sDBName = string.IsNullOrEmpty(sDbName) ? "DB" : sDbName;
					break;
			}

			// The id, name and type are stored before the load. On failure DBID and DBName are
			// cleared again, which returns DBCnt to 0; DBType is left as set.
			Project.DB.DBID = "DB";
			Project.DB.DBName = sDBName;
			Project.DB.DBType = sDbType;

			Project.XMLEncoding = sEncoding;

			// The caller's sDbName is passed to LoadDb, while the derived sDBName is only what the
			// project stores. The last two arguments, which LoadTable and LoadLinkTable use for
			// table names, are empty here.
			int lErr = Project.DB.LoadDb(sDbName, sDbType, sPath, sPhyPath, bUseServerMapPath, sConnStr, sSchema, sHost, sPort, sUID, sPwd, sSID, sMethod, sUrl, sEncoding, "", "");
			if (lErr != 0)
			{
				Project.DB.DBID = "";
				Project.DB.DBName = "";
				// A message already set by LoadDb is kept; the generic text only fills an empty
				// ProjErr. The other load methods follow the same rule.
				if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load Database failed.";
			}
			else
			{
				SyncMenu();
				Project.ProjErr = string.Empty;
			}
		}

		/// <summary>
		/// Registers another database under a unique id and copies its loaded metadata into the new
		/// link entry. Returns the id on success. On failure it returns an empty string and removes
		/// the entry again.
		/// </summary>
		public string LoadLinkDB(string sDbName, string sDbType, string sPath, string sPhyPath, bool bDBUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding)
		{
			Project.ProjErr = string.Empty;
			string sDBID = sDbName;
			// Example: "shop.db" is cut at the first dot to "shop", passed through strfieldName,
			// and made unique by GetDBID, becoming for instance "shop1" when "shop" is taken.
			if (sDBID.IndexOf(".") >= 0) sDBID = sDBID.Substring(0, sDBID.IndexOf("."));
			sDBID = AGPVars.strfieldName(sDBID, string.Empty);
			sDBID = GetDBID(sDBID);
			this.Project.AddLinkDb(sDBID);
			// ProjErr was cleared at the start, so any text now means AddLinkDb failed.
			if (!string.IsNullOrEmpty(Project.ProjErr))
			{
				Project.ProjErr = "Add link database " + sDBID + " failed";
				return (string.Empty);
			}

			AGPLinkDatabase addlinkdb = this.Project.LinkDBItem(sDBID);
			addlinkdb.DBName = sDbName;
			addlinkdb.DBVar = sDBID;

			// For ODBC the DSN string is always rebuilt here and replaces any connection string
			// passed in, whereas LoadDB keeps one that is given.
			if (sDbType == "ODBC")
			{
				sDbName = string.IsNullOrEmpty(sDbName) ? "ODBC" : sDbName;
				sConnStr = "dsn=" + sDbName + ";uid=" + sUID + ";pwd=" + sPwd;
			}

			AGPDatabase lkdb = new AGPDatabase();
			// The metadata loads into a separate AGPDatabase, so Project.DB is not changed by this
			// call. "@" is passed for the last two arguments, where LoadDB passes empty strings.
			int lErr = lkdb.LoadDb(sDbName, sDbType, sPath, sPhyPath, bDBUseServerMapPath, sConnStr, sSchema, sHost, sPort, sUID, sPwd, sSID, sMethod, sUrl, sEncoding, "@", "@");
			if (lErr == 0)
			{
				CopyLinkDBPrps(lkdb, ref addlinkdb);
			}
			else
			{
				if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load link database " + sDBID + " failed";
				Project.DeleteLinkDb(sDBID);
			}
			lkdb = null;
			return (lErr == 0 ? sDBID : string.Empty);
		}

		/// <summary>
		/// Copies by reflection each public property of the loaded database whose name also exists
		/// as a writable property on the link entry. Names in AGPVars.LinkDbCopyExceptionList and
		/// names ending in "_Serialized" are skipped. Null values are skipped too, so they never
		/// overwrite what the link entry already holds.
		/// </summary>
		private void CopyLinkDBPrps(AGPDatabase db, ref AGPLinkDatabase linkdb)
		{
			PropertyInfo[] dbprops = db.GetType().GetProperties();
			foreach (var prp in dbprops)
			{
				if (AGPVars.LinkDbCopyExceptionList.Contains(prp.Name) || prp.Name.EndsWith("_Serialized")) continue;

				PropertyInfo dbinfo = linkdb.GetType().GetProperty(prp.Name);
				if (dbinfo != null && dbinfo.CanWrite)
				{
					object value = prp.GetValue(db, null);
					if (value != null) dbinfo.SetValue(linkdb, value, null);
				}
			}
		}

		/// <summary>
		/// Reloads every project table of type LINKTABLE whose LinkDBID is sDbID, using the
		/// connection values given. Success is judged only by whether ProjErrDb is still empty
		/// after the SyncLinkTables calls; only then is the table order renumbered from 1.
		/// </summary>
		public bool SyncLinkDB(string sDbID, string sDbName, string sDbType, string sPath, string sPhyPath, bool bDBUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding)
		{
			if (!Project.LINKDBS.DBExist(sDbID))
			{
				Project.ProjErr = "Link Database (" + sDbID + ") not found";
				return(false);
			}

			// Maps link-side table name to project table name. A second project table of the
			// same LinkTableName is synchronized on its own.
			Dictionary<string, string> linkTables = new Dictionary<string, string>();
			List<AGPTable> sameLinkTables = new List<AGPTable>();
			// Example: project tables A and B both linked to link table "T" give linkTables {T: A}
			// and sameLinkTables [B], so B gets its own one-entry call afterwards. Keys are
			// compared case-sensitively.
			foreach (AGPTable dt in Project.DB._Tables)
			{
				if (dt.TblType == "LINKTABLE" && dt.LinkDBID == sDbID)
				{
					if (linkTables.ContainsKey(dt.LinkTableName))
						sameLinkTables.Add(dt);
					else
						linkTables.Add(dt.LinkTableName, dt.TblName);
				}
			}

			Project.ProjErrDb = string.Empty ;
			// The connection values are gathered into a new AGPLinkDatabase, which is passed to
			// every SyncLinkTables call below.
			AGPLinkDatabase lDb = new AGPLinkDatabase();
			lDb.DBName = sDbName;
			lDb.DBType = sDbType;
			lDb.DBPath = sPath;
			lDb.DBPhyPath = sPhyPath;
			lDb.DBUseServerMapPath = bDBUseServerMapPath;
			lDb.DBConnstr = sConnStr;
			lDb.DBSchema = sSchema;
			lDb.DBHost = sHost;
			lDb.DBPort = sPort;
			lDb.DBUID = sUID;
			lDb.DBPwd = sPwd;
			lDb.DBSID = sSID;
			lDb.DBConnectionMethod = sMethod;
			lDb.DBURL = sUrl;
			lDb.DBEncoding = sEncoding;
			SyncLinkTables(sDbID, linkTables, true, lDb);
			foreach (AGPTable dt in sameLinkTables)
				SyncLinkTables(sDbID, new Dictionary<string, string>() { { dt.LinkTableName, dt.TblName } }, true, lDb);
			lDb = null;
			if (string.IsNullOrEmpty(Project.ProjErrDb))
			{
				Project.DB.SetTableSeq(1);
				Project.ProjErr = string.Empty;
				return (true);
			}
			else
			{
				Project.ProjErr = "Load link database (" + sDbID + ") failed.";
				return (false);
			}
		}

		/// <summary>
		/// Removes the link entry, then every project table whose LinkDBID matches, whatever its
		/// TblType. Names are collected first and deleted in a second loop, because changing
		/// _Tables while the foreach walks it would break the enumeration.
		/// </summary>
		public bool UnloadLinkDB(string sDbID)
		{
			if (!Project.LinkDBExist(sDbID))
			{
				Project.ProjErr = "Link Database with id '" + sDbID + "' not found";
				return (false);
			}

			Project.DeleteLinkDb(sDbID);
			List<string> linkTableDel = new List<string>();
			foreach (AGPTable dt in Project.DB._Tables)
			{
				if (dt.LinkDBID == sDbID) linkTableDel.Add(dt.TblName);
			}

			foreach (var tbl in linkTableDel) Project.DB.DeleteTable(tbl);

			return (true);
		}

		/// <summary>
		/// Appends 1, 2, 3 and so on to the base until the result differs from the main database's
		/// DBVar and every link database's DBID. Example: base "shop", with "shop" and "shop1"
		/// taken, yields "shop2". The comparison is exact and case-sensitive.
		/// </summary>
		private string GetDBID(string sDBID)
		{
			string wrkstr = sDBID;

			List<string> dbVars = new List<string>();
			dbVars.Add(this.Project.DB.DBVar);
			foreach (var l in this.Project.LinkDBs)
			{
				dbVars.Add(l.DBID);
			}

			int i = 1;
			while (dbVars.Find(s=> s == wrkstr) != null)
			{
				wrkstr = sDBID + i.ToString();
				i++;
			}

			return (wrkstr);
		}

		/// <summary>
		/// Loads one table of an existing link database into the main project under a new project
		/// table name. It needs the main database loaded and refuses a project table name that is
		/// already in use.
		/// </summary>
		public void LoadLinkTable(string sLinkDBID, string sTableName, string sProjTableName)
		{
			if (this.DBCnt != 1)
			{
				Project.ProjErr = "Database not loaded.";
				return;
			}
			if (string.IsNullOrEmpty(sTableName))
			{
				Project.ProjErr = "Table name is empty.";
				return;
			}
			if (string.IsNullOrEmpty(sProjTableName))
			{
				Project.ProjErr = "Project table name is empty.";
				return;
			}
			if (Project.DB.TableExist(sProjTableName))
			{
				Project.ProjErr = "Table '" + sProjTableName + "' already exists.";
				return;
			}
			if (Project.LinkDBExist(sLinkDBID))
			{
				AGPLinkDatabase db = Project.LinkDBItem(sLinkDBID);
				// The link database's stored connection values drive a load into Project.DB
				// itself, with the link table name and the project table name as the last two
				// arguments.
				int lErr = Project.DB.LoadDb(db.DBName, db.DBType, db.DBPath, db.DBPhyPath, db.DBUseServerMapPath, db.DBConnstr, db.DBSchema, db.DBHost, db.DBPort, db.DBUID, db.DBPwd, db.DBSID, db.DBConnectionMethod, db.DBURL, db.DBEncoding, sTableName, sProjTableName);
				// The load counts as done only if the project table now exists; only then are the
				// link id and link table name written onto it and the menus synced.
				if (lErr == 0 && Project.DB.TableExist(sProjTableName))
				{
					AGPTable lTbl = Project.DB.TableItem(sProjTableName);
					lTbl.LinkDBID = sLinkDBID;
					lTbl.LinkTableName = sTableName;
					SyncMenu();
					Project.ProjErr = string.Empty;
				}
				else
				{
					if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load link table '" + sTableName + "' (dbid: '" + sLinkDBID + "') failed.";
				}
			}
			else
			{
				Project.ProjErr = "Link database '" + sLinkDBID + "' not found.";
			}
		}

		/// <summary>
		/// Adds a field whose value is an SQL expression. The field is created first, then
		/// LoadCustomFieldAttr probes the database for the expression's type. If the probe fails
		/// the new field is deleted again, so a bad expression leaves the table as it was.
		/// </summary>
		public bool LoadCustomField(string sTableName, string sFieldName, string sSQL)
		{
			if (this.DBCnt != 1)
			{
				Project.ProjErr = "Database not loaded.";
				return (false);
			}
			if (string.IsNullOrEmpty(sTableName) || string.IsNullOrEmpty(sFieldName))
			{
				Project.ProjErr = "Table/field name is empty.";
				return (false);
			}
			if (!Project.DB.TableExist(sTableName))
			{
				Project.ProjErr = "Table '" + sTableName + "' not exists.";
				return (false);
			}

			AGPTable tab = Project.DB.TableItem(sTableName);
			if (tab.FieldExist(sFieldName))
			{
				Project.ProjErr = "Field '" + sFieldName + "' already exists.";
				return (false);
			}
			Project.ProjErr = string.Empty;
			if (tab.AddField(sFieldName))
			{
				AGPField fld = tab.FieldItem(sFieldName);
				fld.FldSQL = sSQL;
				fld.FldIsCustom = true;
				if (LoadCustomFieldAttr(fld, sTableName, sFieldName, sSQL))
				{
					fld.FldSupport = true;	// let generator know

					// Defaults are loaded only after the probe has filled in the field's type.
					fld.LoadFldDefault();
					Project.DB.SetTableItem(tab.TblName);
					Project.ProjErr = string.Empty;
					return (true);
				}
				else
				{
					tab.DeleteField(sFieldName);
					if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Invalid custom field SQL: '" + sSQL + "'.";
					return (false);
				}
			}
			else
			{
				if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Add custom field '" + sFieldName + "' failed.";
				return (false);
			}
		}

		/// <summary>
		/// Finds the expression's column type by running a query that returns no data rows against
		/// the table's own database, which is the link database for link tables. The field metadata
		/// reported for that column is then copied onto Fld. Fld is changed only on success.
		/// </summary>
		private bool LoadCustomFieldAttr(AGPField Fld, string sTableName, string sFieldName, string sSQL)
		{
			if (this.DBCnt != 1)
			{
				return(false);
			}
			if (!Project.DB.TableExist(sTableName))
			{
				return (false);
			}

			AGPTable tab = Project.DB.TableItem(sTableName);
			if (!tab.FieldExist(sFieldName))
			{
				return (false);
			}
			if (Fld == null)
			{
				return (false);
			}

			// Quote characters come from the database that will run the query, so link tables use
			// the link database's quoting.
			string sQS = Project.DB.DBQuoteS;
			string sQE = Project.DB.DBQuoteE;
			AGPLinkDatabase lDb = null;
			if (tab.TblType == "LINKTABLE")
			{
				lDb = Project.LinkDBItem(tab.LinkDBID);
				sQS = lDb.DBQuoteS;
				sQE = lDb.DBQuoteE;
			}

			string tmptbl = "TEMP";
			string sTable = string.Empty;
			if (tab.TblType == "CUSTOMVIEW")
			{
				// A custom view has no physical table, so its SQL becomes a derived table aliased
				// EW_TMP_TABLE.
				sTable = "(" + tab.TblCustomSQL + ") EW_TMP_TABLE";
			}
			else
			{
				// A link table is queried under its name in the link database, not its project
				// name. A schema, when set, is quoted and added in front.
				sTable = AGPVars.QuotedName(tab.TblType == "LINKTABLE" ? tab.LinkTableName : tab.TblName, sQS, sQE);
				if (!string.IsNullOrEmpty(tab.TblSchema)) sTable = AGPVars.QuotedName(tab.TblSchema, sQS, sQE) + "." + sTable;
			}

			// An empty expression becomes an empty string literal, so the SELECT stays valid.
			if (string.IsNullOrEmpty(sSQL)) sSQL = "''";
			sTable = "SELECT " + sSQL + " AS " + AGPVars.QuotedName(sFieldName, sQS, sQE) + " FROM " + sTable;
			// Example: expression "Price*Qty" for field "Total" on table Orders, with bracket
			// quoting, gives SELECT Price*Qty AS [Total] FROM [Orders] WHERE 0=1. For SQLite,
			// LIMIT 1 is appended instead of the WHERE clause.
			if (((lDb != null) ? lDb.DBType : Project.DB.DBType)?.ToUpperInvariant() == "SQLITE")
				sTable += " LIMIT 1";
			else
				sTable += " WHERE 0=1";

			AGPDatabase tmpdb = new AGPDatabase();
			int lErr = 0;
			// The query result is loaded as a custom view named TEMP into a separate AGPDatabase,
			// for link tables and main tables alike.
			if (tab.TblType == "LINKTABLE")
				lErr = tmpdb.LoadCustomView(lDb.DBName, lDb.DBType, lDb.DBPath, lDb.DBPhyPath, lDb.DBUseServerMapPath, lDb.DBConnstr, lDb.DBSchema, lDb.DBHost, lDb.DBPort, lDb.DBUID, lDb.DBPwd, lDb.DBSID, lDb.DBConnectionMethod, lDb.DBURL, lDb.DBEncoding, tmptbl, sTable);
			else
				lErr = tmpdb.LoadCustomView(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath, Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, tmptbl, sTable);
			if (lErr == 0)
			{
				if (tmpdb.TableExist(tmptbl))
				{
					AGPTable dt = tmpdb.TableItem(tmptbl);
					if (dt.FieldExist(sFieldName))
					{
						AGPField nfld = dt.FieldItem(sFieldName);
						Fld.FldType = nfld.FldType;
						Fld.FldTypeName = nfld.FldTypeName;
						Fld.NativeDataType = nfld.NativeDataType;
						Fld.FldAttribute = nfld.FldAttribute;
						// The copied attribute flags are ORed with 4 and 8 for every custom field.
						Fld.FldAttribute |= 4L | 8L;
						Fld.FldSize = nfld.FldSize;
						Fld.FldZeroLen = nfld.FldZeroLen;
						Fld.FldQuoteS = nfld.FldQuoteS;
						Fld.FldQuoteE = nfld.FldQuoteE;
						Project.ProjErr = string.Empty;
					}
					else
					{
						if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load custom field failed. Table " + tmptbl + " field " + sFieldName + " not found.";
						// A load that reported success but lacks the TEMP table or the field is
						// still turned into a failure.
						lErr = 1;
					}
				}
				else
				{
					if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load custom field failed. Table " + tmptbl + " not found.";
					lErr = 1;
				}
			}
			else
			{
				if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load custom field failed.";
			}
			tmpdb = null;
			return (lErr == 0);
		}

		/// <summary>
		/// Re-probes an existing custom field with new SQL and refuses ordinary fields. FldSQL, the
		/// type data and the defaults change only when the probe succeeds, so a failed call leaves
		/// the field unchanged.
		/// </summary>
		public bool ChangeCustomField(string sTableName, string sFieldName, string sSQL)
		{
			if (this.DBCnt != 1)
			{
				Project.ProjErr = "Database not loaded.";
				return (false);
			}
			if (string.IsNullOrEmpty(sTableName) || string.IsNullOrEmpty(sFieldName))
			{
				Project.ProjErr = "Table/field name is empty.";
				return (false);
			}
			if (!Project.DB.TableExist(sTableName))
			{
				Project.ProjErr = "Fable '" + sTableName + "' not exists.";
				return (false);
			}

			AGPTable tab = Project.DB.TableItem(sTableName);
			if (!tab.FieldExist(sFieldName))
			{
				Project.ProjErr = "Field '" + sFieldName + "' not exists.";
				return (false);
			}
			AGPField fld = tab.FieldItem(sFieldName);
			if (!fld.FldIsCustom)
			{
				Project.ProjErr = "Field '" + sFieldName + "' is not a custom field.";
				return (false);
			}
			if (LoadCustomFieldAttr(fld, sTableName, sFieldName, sSQL))
			{
				fld.FldSQL = sSQL;
				fld.LoadFldDefault();
				Project.ProjErr = string.Empty;
				Project.DB.SetTableItem(tab.TblName);
				return (true);
			}
			else
			{
				if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Invalid custom field SQL: '" + sSQL + "'.";
				return (false);
			}
		}

		/// <summary>
		/// Deletes a field only if it was added as a custom field; ordinary fields are refused with
		/// a message.
		/// </summary>
		public bool UnloadCustomField(string sTableName, string sFieldName)
		{
			if (this.DBCnt != 1)
			{
				Project.ProjErr = "Database not loaded.";
				return (false);
			}
			if (string.IsNullOrEmpty(sTableName) || string.IsNullOrEmpty(sFieldName))
			{
				Project.ProjErr = "Table/field name is empty.";
				return (false);
			}
			if (!Project.DB.TableExist(sTableName))
			{
				Project.ProjErr = "Table '" + sTableName + "' not exists.";
				return (false);
			}

			AGPTable tab = Project.DB.TableItem(sTableName);
			if (!tab.FieldExist(sFieldName))
			{
				Project.ProjErr = "Field '" + sFieldName + "' not exists.";
				return (false);
			}
			AGPField fld = tab.FieldItem(sFieldName);
			if (!fld.FldIsCustom)
			{
				Project.ProjErr = "Field '" + sFieldName + "' is not a custom field.";
				return (false);
			}
			if (tab.DeleteField(sFieldName))
			{
				Project.ProjErr = string.Empty;
				return (true);
			}
			else
			{
				if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "remove custom field '" + sFieldName + "' failed.";
				return (false);
			}
		}

		/// <summary>
		/// Loads one table of the main database. An unknown name first gets a placeholder entry
		/// marked neither generated nor loaded. If TblLoaded is still false after LoadDb, the name
		/// is reported as not found. On failure only a placeholder created by this call is removed;
		/// an entry that existed before is kept.
		/// </summary>
		public void LoadTable(string sTableName)
		{
			if (this.DBCnt != 1)
			{
				Project.ProjErr = "Database not loaded.";
			}
			else
			{
				AGPTable tab = Project.DB.TableItem(sTableName);
				bool bPlaceholder = (tab == null);
				if (tab == null)
				{
					if (Project.DB.AddTable(sTableName))
					{
						tab = Project.DB.TableItem(sTableName);
						tab.TblGen = false;
						tab.TblLoaded = false;
					}
					else
					{
						Project.ProjErr = "Table '" + sTableName + "' cannot be added.";
						return;
					}
				}
				if (tab.TblLoaded)
				{
					Project.ProjErr = "Table '" + sTableName + "' already loaded.";
				}
				else
				{
					// Pending window messages are processed before the status window opens and the
					// blocking load starts.
					System.Windows.Forms.Application.DoEvents();
					string prodmsg = "Loading " + sTableName;
					AGPVars.STATUS.ShowStatus(this.lhWnd, prodmsg);
					AGPVars.STATUS.DispStatus("Please wait...");
					
					int lErr = Project.DB.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath, Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, sTableName, string.Empty);
					AGPVars.STATUS.CloseStatus();
					// A name the database doesn't have loads nothing; its placeholder is removed again
					if (lErr == 0 && !tab.TblLoaded)
					{
						lErr = 1;
						Project.ProjErr = "Table '" + sTableName + "' not found.";
					}
					if (lErr != 0)
					{
						if (bPlaceholder) Project.DB.DeleteTable(tab.TblName);
						if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load Database failed.";
					}
					else
					{
						SyncMenu();
						Project.ProjErr = string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Keeps the table entry but clears its fields and resets TblLoaded and TblGen, so
		/// LoadTable can load it again later. Only a loaded table can be unloaded.
		/// </summary>
		public void UnLoadTable(string sTableName)
		{
			if (this.DBCnt != 1)
			{
				Project.ProjErr = "database not loaded.";
			}
			else
			{
				AGPTable tab = Project.DB.TableItem(sTableName);
				if (tab == null)
				{
					Project.ProjErr = "Table " + sTableName + " not found.";
				}
				else if (!tab.TblLoaded)
				{
					Project.ProjErr = "Table '" + sTableName + "' not loaded.";
				}
				else
				{
					tab._Fields.Clear();
					tab.TblLoaded = false;
					tab.TblGen = false;
					SyncMenu();
					Project.ProjErr = string.Empty;
				}
			}
		}

		/// <summary>
		/// Lists the databases on a server through the shared AGPVars.EWSQL object and leaves the
		/// project's databases alone. Any exception becomes the ProjErr message and an empty
		/// result.
		/// </summary>
		public string LoadDatabaseNames(string sDbType, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding)
		{
			Project.ProjErr = string.Empty;
			try
			{
				ewsqlx2.ewSQL SQLx = AGPVars.EWSQL;
				SQLx.License = "YOUR_EWSQL_LICENSE";
				// A ConnectionString type, in any letter case, is treated as the ODBC server type.
				string stype = sDbType.ToUpperInvariant() == "CONNECTIONSTRING" ? "ODBC" : sDbType;
				SQLx.ServerType = stype;
				SQLx.RegPath = "Software\\" + common.ProperPathName(AGPVars.ProductName) + "\\" + AGPVars.ProductVersion + "\\Settings";
				string sqt = AGPVars.QuoteChr(sDbType, sMethod);
				// A quote character of "NA" means none, so an empty string is passed on.
				string tstr = sqt == "NA" ? string.Empty : sqt;
				int port = 0;
				// A port that does not parse stays 0.
				int.TryParse(sPort, out port);
				SQLx.LoadDb(sHost, string.Empty, sUID, sPwd, port, sMethod, sUrl, sEncoding, tstr);
				string dbnames;
				// The connection is closed also when reading the names fails.
				try
				{
					dbnames = SQLx.DatabaseNames;
				}
				finally
				{
					SQLx.UnLoadDb();
				}
				return dbnames;
			}
			catch (Exception e)
			{
				Project.ProjErr = e.Message;
				return (string.Empty);
			}
		}
	}//class AGP
}//namespace EW
