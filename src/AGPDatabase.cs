/*
 * Holds a database's connection settings and its table list, and loads the tables' structure from
 * the database itself. AGPDatabase_base carries the settings, which are serialized as XML
 * attributes, and most setters mark the project dirty through AGPVars.IsDirty. AGPDatabase adds
 * the tables together with a current-table cursor that lookups move. LoadDb reads file and ODBC
 * databases through an OdbcConnection, listing them with ListTables and reading their columns with
 * LoadTableSchema, and passes MySQL, PostgreSQL and Oracle to LoadewDB, which reads them through
 * ewSQL; LoadCustomView does the same for a single SQL statement.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;				// Newtonsoft.Json

namespace DORLERO
{
	[System.Serializable()]
	public class AGPDatabase_base
	{
		/// <summary>
		/// Left out of XML and JSON; when true, LoadDb reads the columns of every table even when
		/// the project loads tables dynamically.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		[XmlIgnore]
		[JsonIgnore]
		public bool DBLoadSchema { get => _DBLoadSchema; set => _DBLoadSchema = value; }
		private bool _DBLoadSchema = false;
		[XmlIgnore]
		[JsonIgnore]
		public int DBSeq { get; set; }
		/// <summary>
		/// Maps a table name in the database to the name it is stored under in the project; LoadDb
		/// reads it only when its table argument is "#". As an internal field it is left out of XML
		/// and JSON output.
		/// </summary>
		internal Dictionary<string, string> DBLinkTableList = new Dictionary<string, string>();
		
		[XmlAttribute("DBID")]
		public string DBID { get { return _DBID; } set { AGPVars.IsDirty = true; _DBID = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBID = string.Empty;

		[XmlAttribute("DBName")]
		public string DBName
		{
			get
			{
				return _DBName;
			}
			set
			{
				AGPVars.IsDirty = true;
				_DBName = string.IsNullOrEmpty(value) ? string.Empty : value;
				// DBVar is derived from the name without its last extension, e.g. "shop.db" is
				// passed on as "shop" and "a.b.sqlite" as "a.b".
				string tFileName = _DBName;
				if (tFileName.LastIndexOf(".") >= 0) tFileName = tFileName.Substring(0, tFileName.LastIndexOf("."));
				DBVar = AGPVars.strfieldName(tFileName, "");
			}
		}
		private string _DBName = string.Empty;

		[XmlIgnore]
		[JsonIgnore]
		public string Key { get { return DBID; } set { DBID = string.IsNullOrEmpty(value) ? string.Empty : value; } }

		/// <summary>
		/// Left out of XML but still written to JSON; every assignment to DBName overwrites it.
		/// </summary>
		[XmlIgnore]
		public string DBVar 
		{ 
			get; set; 
		}

		[XmlAttribute("DBType")]
		public string DBType { get { return _DBType; } set { AGPVars.IsDirty = true; _DBType = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBType = string.Empty;

		[XmlAttribute("DBPath")]
		public string DBPath { get { return _DBPath; } set { AGPVars.IsDirty = true; _DBPath = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBPath = string.Empty;

		[XmlIgnore]
		public bool DBUseServerMapPath 
		{ 
			get 
			{
				return _DBUseServerMapPath; 
			} 
			set 
			{
				AGPVars.IsDirty = true; _DBUseServerMapPath = value;
			}
		}
        private bool _DBUseServerMapPath = false;

		/// <summary>
		/// XML stores the flag as "1" or "0", and any other text reads back as false; JSON writes
		/// the bool property instead.
		/// </summary>
		[XmlAttribute("DBUseServerMapPath")]
		[JsonIgnore]
        public string DBUseServerMapPath_Serialized
        {
			get
            {
				return DBUseServerMapPath ? "1" : "0";
            }
			set
            {
				DBUseServerMapPath = (value == "1");
            }
        }

		[XmlAttribute("DBPhyPath")]
		public string DBPhyPath { get { return _DBPhyPath; } set { AGPVars.IsDirty = true; _DBPhyPath = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBPhyPath = string.Empty;

		[XmlAttribute("DBSID")]
		public string DBSID { get { return _DBSID; } set { AGPVars.IsDirty = true; _DBSID = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBSID = string.Empty;

		[XmlAttribute("DBConnectionMethod")]
		public string DBConnectionMethod { get { return _DBConnectionMethod; } set { AGPVars.IsDirty = true; _DBConnectionMethod = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBConnectionMethod = string.Empty;

		[XmlAttribute("DBURL")]
		public string DBURL { get { return _DBURL; } set { AGPVars.IsDirty = true; _DBURL = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBURL = string.Empty;

		[XmlAttribute("DBHost")]
		public string DBHost { get { return _DBHost; } set { AGPVars.IsDirty = true; _DBHost = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBHost = string.Empty;

		[XmlAttribute("DBPort")]
		public string DBPort { get { return _DBPort; } set { AGPVars.IsDirty = true; _DBPort = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBPort = string.Empty;

		[XmlAttribute("DBEncoding")]
		public string DBEncoding { get { return _DBEncoding; } set { AGPVars.IsDirty = true; _DBEncoding = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBEncoding = string.Empty;

		[XmlAttribute("DBUID")]
		public string DBUID { get { return _DBUID; } set { AGPVars.IsDirty = true; _DBUID = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBUID = string.Empty;

		[XmlAttribute("DBPwd")]
		public string DBPwd { get { return _DBPwd; } set { AGPVars.IsDirty = true; _DBPwd = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBPwd = string.Empty;

		/// <summary>
		/// The opening and closing characters that quote identifiers; SetConnection sets both from
		/// AGPVars.QuoteChr, leaving them empty when it answers "NA".
		/// </summary>
		[XmlAttribute("DBQuoteS")]
		public string DBQuoteS { get { return _DBQuoteS; } set { AGPVars.IsDirty = true; _DBQuoteS = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBQuoteS = string.Empty;

		[XmlAttribute("DBQuoteE")]
		public string DBQuoteE { get { return _DBQuoteE; } set { AGPVars.IsDirty = true; _DBQuoteE = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBQuoteE = string.Empty;

		[XmlAttribute("DBConnstr")]
		public string DBConnstr { get { return _DBConnstr; } set { AGPVars.IsDirty = true; _DBConnstr = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBConnstr = string.Empty;

		[XmlAttribute("DBADOVer")]
		public string DBADOVer { get { return _DBADOVer; } set { AGPVars.IsDirty = true; _DBADOVer = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBADOVer = string.Empty;

		[XmlAttribute("DBDBMSName")]
		public string DBDBMSName { get { return _DBDBMSName; } set { AGPVars.IsDirty = true; _DBDBMSName = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBDBMSName = string.Empty;

		[XmlAttribute("DBDBMSVer")]
		public string DBDBMSVer { get { return _DBDBMSVer; } set { AGPVars.IsDirty = true; _DBDBMSVer = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBDBMSVer = string.Empty;

		[XmlAttribute("DBOLEDBVer")]
		public string DBOLEDBVer { get { return _DBOLEDBVer; } set { AGPVars.IsDirty = true; _DBOLEDBVer = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBOLEDBVer = string.Empty;

		[XmlAttribute("DBProviderName")]
		public string DBProviderName { get { return _DBProviderName; } set { AGPVars.IsDirty = true; _DBProviderName = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBProviderName = string.Empty;

		[XmlAttribute("DBProviderVer")]
		public string DBProviderVer { get { return _DBProviderVer; } set { AGPVars.IsDirty = true; _DBProviderVer = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBProviderVer = string.Empty;

		[XmlAttribute("DBSchema")]
		public string DBSchema { get { return _DBSchema; } set { AGPVars.IsDirty = true; _DBSchema = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		private string _DBSchema = string.Empty;


		[System.Runtime.InteropServices.ComVisible(false)]
		[XmlIgnore]
		public bool DBDataTypeCompat { get; set; }
	}
	/// <summary>
	/// A database entry that keeps only the shared connection settings, with no table list of its
	/// own.
	/// </summary>
	[System.Serializable()]
	public class AGPLinkDatabase : AGPDatabase_base
	{
	}

	/// <summary>
	/// The project's database: its connection settings and its tables. The table members mirror
	/// AGPTable's field members; names are matched case-insensitively.
	/// </summary>
	[System.Serializable()]
	public class AGPDatabase : AGPDatabase_base
	{
		/// <summary>
		/// A public field so that both serializers write it: XML as repeated Table elements, JSON
		/// under the name Tables. TableItem with a number uses the list position, while TableSeq
		/// uses each table's TblSeq.
		/// </summary>
		[JsonProperty(PropertyName = "Tables")]
		[XmlElement("Table")]
		[System.Runtime.InteropServices.ComVisible(false)]
		public List<AGPTable> _Tables = new List<AGPTable>();

		/// <summary>
		/// The TblSeq of the current table; 0 means none has been chosen yet.
		/// </summary>
		private int m_CurrentTblSeq = 0;

		[XmlIgnore]
		[JsonIgnore]
		public int TableCount
		{
			get { return _Tables.Count; }
		}

		/// <summary>
		/// An exact match wins over one that differs only in case, so "Orders" finds a table named
		/// "orders" only when none is named exactly "Orders".
		/// </summary>
		private AGPTable FindTable(string Name)
		{
			return _Tables.Find(t => t.TblName == Name) ?? _Tables.Find(t => t.TblName.ToLowerInvariant() == Name.ToLowerInvariant());
		}

		/// <summary>
		/// A string is checked by name, a short or int against the range 1 to TableCount, and any
		/// other type, a long included, gives false.
		/// </summary>
		public bool TableExist(object Index)
		{
			if (Index is string) {
				return FindTable((string)Index) != null;
			} else if (Index is short || Index is int) {
				int TmpIdx = Convert.ToInt32(Index);
				return TmpIdx >= 1 && TmpIdx <= TableCount;
			} else
				return false;
		}

		[XmlIgnore]
		[JsonIgnore]
		public AGPTable CurrentTableItem
		{
			get
			{
				// An out-of-range cursor is reset to the first table; with no tables at all the
				// result is null.
				if (m_CurrentTblSeq <= 0 || m_CurrentTblSeq > TableCount) m_CurrentTblSeq = 1;
				return _Tables.Find(t => t.TblSeq == m_CurrentTblSeq);
			}
		}

		/// <summary>
		/// A string is a table name, a short or int a 1-based position; the table found becomes
		/// the current one.
		/// </summary>
		public AGPTable TableItem(object Index)
		{
			AGPTable tbl = null;
			if (Index is string)
				tbl = FindTable((string)Index);
			else if ((Index is short || Index is int) && Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= TableCount)
				tbl = _Tables.ElementAt(Convert.ToInt32(Index) - 1);
			if (tbl != null) m_CurrentTblSeq = tbl.TblSeq;
			return tbl;
		}

		public void SetTableItem(object Index)
		{
			TableItem(Index);
		}

		/// <summary>
		/// Finds the table by its TblSeq; when none matches, the cursor stays where it was.
		/// </summary>
		public AGPTable TableSeq(int Index)
		{
			AGPTable tbl = _Tables.Find(t => t.TblSeq == Index);
			if (tbl != null) m_CurrentTblSeq = tbl.TblSeq;
			return tbl;
		}

		public void SetTableSeq(int Index)
		{
			TableSeq(Index);
		}

		/// <summary>
		/// Names already present in any case are refused. The new table gets the next sequence,
		/// e.g. 4 after three tables, and becomes the current one.
		/// </summary>
		public bool AddTable(string Name)
		{
			if (string.IsNullOrEmpty(Name) || TableExist(Name)) return false;
			AGPTable tbl = new AGPTable();
			tbl.TblName = Name;
			tbl.TblSeq = TableCount + 1;
			_Tables.Add(tbl);
			m_CurrentTblSeq = tbl.TblSeq;
			return true;
		}

		/// <summary>
		/// A table may be renamed to another case of its own name, but not to another table's.
		/// </summary>
		public bool ChangeTable(string OldName, string NewName)
		{
			if (string.IsNullOrEmpty(OldName) || string.IsNullOrEmpty(NewName))
				return false;
			else if (OldName == NewName)
				return true;
			else if (TableExist(OldName) && (OldName.ToLowerInvariant() == NewName.ToLowerInvariant() || !TableExist(NewName))) {
				AGPTable tbl = TableItem(OldName);
				tbl.TblName = NewName;
				return true;
			} else
				return false;
		}

		/// <summary>
		/// Every table from the deleted sequence on moves down one, the deleted table included,
		/// before it is removed, so deleting sequence 2 of 4 leaves 1, 2 and 3.
		/// </summary>
		public bool DeleteTable(string Index)
		{
			if (string.IsNullOrEmpty(Index) || !TableExist(Index)) return false;
			AGPTable tbl = TableItem(Index);
			int deletedSeq = tbl.TblSeq;
			foreach (AGPTable TmpTbl in _Tables) {
				if (TmpTbl.TblSeq >= deletedSeq) TmpTbl.TblSeq--;
			}
			return _Tables.Remove(tbl);
		}

		/// <summary>
		/// The ODBC connection string of a database: SQLite and Access files through their ODBC
		/// drivers, server databases none (they are read through ewSQL only), every other type
		/// through the connection string given (for ODBC the "dsn=" string LoadDB builds).
		/// </summary>
		internal static string OdbcConnectionString(string sDbType, string sPhyPath, string sConnStr)
		{
			// The SQLite driver is named differently on Windows and on other systems.
			bool bWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
			switch ((sDbType ?? string.Empty).ToUpperInvariant()) {
				case "SQLITE":
					return "Driver=" + (bWindows ? "{SQLite3 ODBC Driver}" : "SQLite3") + ";Database=" + sPhyPath;
				case "ACCESS":
					return "Driver={Microsoft Access Driver (*.mdb, *.accdb)};Dbq=" + sPhyPath;
				default:
					return IsServerType(sDbType) ? string.Empty : sConnStr;
			}
		}

		/// <summary>
		/// MySQL, PostgreSQL and Oracle databases are read through ewSQL.
		/// </summary>
		private static bool IsServerType(string sDbType)
		{
			string sType = (sDbType ?? string.Empty).ToUpperInvariant();
			return sType == "MYSQL" || sType == "POSTGRESQL" || sType == "ORACLE";
		}

		internal string OdbcConnectionString()
		{
			return OdbcConnectionString(DBType, DBPhyPath, DBConnstr);
		}

		/// <summary>
		/// Keeps the connection a load was given, so that the database can be opened again.
		/// </summary>
		private void SetConnection(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding)
		{
			// A name and type already set are kept, so loading again does not rename the database;
			// an empty name falls back to the file name without extension.
			if (string.IsNullOrEmpty(DBName)) DBName = string.IsNullOrEmpty(sDbName) ? common.GetFileNameWithoutExtension(sPhyPath) : sDbName;
			if (string.IsNullOrEmpty(DBType)) DBType = sDbType;
			DBPath = sPath;
			DBPhyPath = sPhyPath;
			DBUseServerMapPath = bUseServerMapPath;
			DBConnstr = sConnStr;
			DBSchema = sSchema;
			DBHost = sHost;
			DBPort = sPort;
			DBUID = sUID;
			DBPwd = sPwd;
			DBSID = sSID;
			DBConnectionMethod = sMethod;
			DBURL = sUrl;
			DBEncoding = sEncoding;
			string sQuote = AGPVars.QuoteChr(sDbType, sMethod);
			DBQuoteS = DBQuoteE = (sQuote == "NA") ? string.Empty : sQuote;
		}

		/// <summary>
		/// Loads the database's tables and views, returning 0 or 1 with the reason in ProjErr. The
		/// last two arguments choose the tables: "","" all; name,"" that one; name,projName that one
		/// stored under projName as a link table; "@","@" the connection only; "#","#" the tables
		/// of DBLinkTableList stored under its values.
		/// </summary>
		public int LoadDb(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding, string sTableName, string sProjTableName)
		{
			string sType = (sDbType ?? string.Empty).ToUpperInvariant();
			if (IsServerType(sDbType))
				return LoadewDB(sHost, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sProjTableName);
			// A missing SQLite or Access file is reported before any connection is tried.
			if ((sType == "SQLITE" || sType == "ACCESS") && !System.IO.File.Exists(sPhyPath)) {
				AGPVars.PROJ.ProjErr = "Database file '" + sPhyPath + "' not found.";
				return 1;
			}
			// A link-table load stores one database table under a project name given by the
			// caller; "#" and "@" are markers, not names.
			bool bLinkTable = !string.IsNullOrEmpty(sProjTableName) && sProjTableName != "#" && sProjTableName != "@";
			// The table count before the load, so that tables appended by a failed load can be
			// removed again.
			int iTables = TableCount;
			try {
				using (OdbcConnection Conn = new OdbcConnection(OdbcConnectionString(sDbType, sPhyPath, sConnStr))) {
					Conn.Open();
					// Loading a link table into the project's database keeps that database's connection
					if (!bLinkTable) {
						SetConnection(sDbName, sDbType, sPath, sPhyPath, bUseServerMapPath, sConnStr, sSchema, sHost, sPort, sUID, sPwd, sSID, sMethod, sUrl, sEncoding);
						// SQLite is recognised by the driver's name, Access by the requested type;
						// any other database keeps the driver's own name.
						DBDBMSName = Conn.Driver.ToLowerInvariant().Contains("sqlite") ? "SQLite" : (sType == "ACCESS" ? sType : Conn.Driver);
						DBDBMSVer = Conn.ServerVersion;
						DBProviderName = Conn.Driver;
						AGPVars.CurrentDBMSType = AGPVars.DBMSType(DBDBMSName);
					}
					// "@" stops here, after the connection settings are stored and before any
					// table is read.
					if (sTableName == "@") return 0;
					// With dynamic loading only the table list is read; LoadTable reads the fields later
					bool bFields = DBLoadSchema || !string.IsNullOrEmpty(sTableName) || !AGPVars.PROJ.DynamicLoadDB;
					foreach (string[] Item in ListTables(Conn, sSchema)) {
						string sName = Item[0], sStoreName = sName;
						if (sTableName == "#") {
							if (!DBLinkTableList.ContainsKey(sName)) continue;
							sStoreName = DBLinkTableList[sName];
						}
						else if (!string.IsNullOrEmpty(sTableName)) {
							if (sName.ToLowerInvariant() != sTableName.ToLowerInvariant()) continue;
							if (bLinkTable) sStoreName = sProjTableName;
						}
						// An existing table is reused, so loading it again replaces its columns
						// and keeps its other settings.
						if (!TableExist(sStoreName)) AddTable(sStoreName);
						AGPTable Tbl = TableItem(sStoreName);
						Tbl.TblSchema = sSchema;
						Tbl.TblSQL = Item[2];
						// A table stored under another name, or loaded as a link table, becomes
						// LINKTABLE and keeps the database's name and type in LinkTableName and
						// LinkTableType.
						if (sStoreName != sName || bLinkTable) {
							Tbl.TblType = "LINKTABLE";
							Tbl.LinkTableName = sName;
							Tbl.LinkTableType = Item[1];
						}
						else
							Tbl.TblType = Item[1];
						if (bFields) {
							// The WHERE 0=1 condition returns no rows, so for these tables only
							// the column schema is read.
							string sTable = AGPVars.QuotedName(sName, QuoteOrDouble(), QuoteOrDouble());
							if (!string.IsNullOrEmpty(sSchema)) sTable = AGPVars.QuotedName(sSchema, QuoteOrDouble(), QuoteOrDouble()) + "." + sTable;
							Tbl.Load_ewDB(LoadTableSchema(Conn, "SELECT * FROM " + sTable + " WHERE 0=1", Item[1]));
						}
						else {
							Tbl.TblLoaded = false;
							Tbl._TblGen = false;
						}
					}
				}
				return 0;
			}
			catch (Exception e) {
				// A failed load leaves the table list as it was
				_Tables.RemoveRange(iTables, TableCount - iTables);
				AGPVars.PROJ.ProjErr = e.Message;
				return 1;
			}
		}

		/// <summary>
		/// The database's opening quote, or a double quote when it has none; it is used for both
		/// sides of a name.
		/// </summary>
		private string QuoteOrDouble()
		{
			return string.IsNullOrEmpty(DBQuoteS) ? "\"" : DBQuoteS;
		}

		/// <summary>
		/// Name, type (TABLE or VIEW) and, for SQLite views, the view's SQL of the tables in the
		/// database's catalog: sqlite_master for SQLite, INFORMATION_SCHEMA.TABLES elsewhere.
		/// </summary>
		private List<string[]> ListTables(OdbcConnection Conn, string sSchema)
		{
			List<string[]> Tables = new List<string[]>();
			OdbcCommand Cmd = Conn.CreateCommand();
			if (Conn.Driver.ToLowerInvariant().Contains("sqlite")) {
				Cmd.CommandText = "SELECT name, type, sql FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%' ORDER BY name";
			}
			else {
				// Drivers other than SQLite are asked through INFORMATION_SCHEMA, with the schema,
				// when given, passed as an ODBC parameter.
				Cmd.CommandText = "SELECT TABLE_NAME, TABLE_TYPE, '' FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE IN ('BASE TABLE', 'VIEW')";
				if (!string.IsNullOrEmpty(sSchema)) {
					Cmd.CommandText += " AND TABLE_SCHEMA = ?";
					Cmd.Parameters.AddWithValue("schema", sSchema);
				}
				Cmd.CommandText += " ORDER BY TABLE_NAME";
			}
			using (OdbcDataReader Reader = Cmd.ExecuteReader()) {
				while (Reader.Read()) {
					// INFORMATION_SCHEMA reports base tables as "BASE TABLE"; every type other
					// than VIEW becomes TABLE.
					string sType = Convert.ToString(Reader.GetValue(1)).ToUpperInvariant() == "VIEW" ? "VIEW" : "TABLE";
					string sSQL = Convert.ToString(Reader.GetValue(2));
					// A view keeps its SELECT, without the CREATE VIEW ... AS in front of it
					int iAs = (sType == "VIEW") ? System.Text.RegularExpressions.Regex.Match(sSQL, @"\sAS\s", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Index : 0;
					Tables.Add(new string[] { Convert.ToString(Reader.GetValue(0)), sType, (iAs > 0) ? sSQL.Substring(iAs + 4).Trim() : string.Empty });
				}
			}
			return Tables;
		}

		/// <summary>
		/// The columns of a query as ewSQL table data, read from the query's schema. A custom
		/// view's statement is run and its first row read: SQLite's driver checks the SQL only when
		/// it runs, and types an expression column only by its value.
		/// </summary>
		private ewsqlx2.ewSQLTable LoadTableSchema(OdbcConnection Conn, string sSQL, string sTableType)
		{
			ewsqlx2.ewSQLTable Table = new ewsqlx2.ewSQLTable();
			Table.TableType = sTableType;
			OdbcCommand Cmd = new OdbcCommand(sSQL, Conn);
			bool bRun = (sTableType == "CUSTOMVIEW");
			// Tables and views are read as schema only; a custom view is run with key information
			// so that its first row can be read.
			using (OdbcDataReader Reader = Cmd.ExecuteReader(bRun ? CommandBehavior.KeyInfo : CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly)) {
				DataTable Schema = Reader.GetSchemaTable();
				bool bRow = bRun && Reader.Read();
				for (int i = 0; i < Schema.Rows.Count; i++) {
					DataRow Row = Schema.Rows[i];
					ewsqlx2.ewSQLField Fld = new ewsqlx2.ewSQLField();
					Fld.Name = Convert.ToString(Row["ColumnName"]);
					Fld.TypeName = Reader.GetDataTypeName(i);
					Fld.NativeType = Convert.ToInt32(Row["ProviderType"]);
					Fld.Size = Convert.ToInt32(Row["ColumnSize"]);
					// A custom view's first row gives each column's type by its value; otherwise,
					// or when it has no rows, the schema's DataType is used.
					Fld.Type = AdoType(bRow ? Reader.GetFieldType(i) : (Type)Row["DataType"], (OdbcType)Fld.NativeType, Fld.TypeName, Fld.Size);
					// A column counts as nullable unless its schema says AllowDBNull is false;
					// key, auto-increment and unique hold only when the schema says true.
					Fld.Nullable = !(Row["AllowDBNull"] is bool) || (bool)Row["AllowDBNull"];
					Fld.IsKey = Row["IsKey"] is bool && (bool)Row["IsKey"];
					Fld.AutoIncrement = Row["IsAutoIncrement"] is bool && (bool)Row["IsAutoIncrement"];
					Fld.Unique = Row["IsUnique"] is bool && (bool)Row["IsUnique"];
					SetQuotes(Fld);
					Table.Fields.Add(Fld);
				}
			}
			return Table;
		}

		/// <summary>
		/// String, date and GUID values are quoted with "'".
		/// </summary>
		private static void SetQuotes(ewsqlx2.ewSQLField Fld)
		{
			int iClass = AGPVars.GetFieldType(Fld.Type);
			if (iClass == (int)AGPVars.eDBFldType.String || iClass == (int)AGPVars.eDBFldType.DateTime || iClass == (int)AGPVars.eDBFldType.GUID)
				Fld.QuoteS = Fld.QuoteE = "'";
		}

		/// <summary>
		/// The ADO type code of a column, e.g. Int32 gives 3 and a long text gives 203.
		/// </summary>
		private static int AdoType(Type DataType, OdbcType ProviderType, string sTypeName, int iSize)
		{
			// The BLOB check comes first, so a column whose type name contains BLOB is binary
			// whatever its .NET type. Among dates, the provider type separates date 133 and time
			// 134 from everything else, 135.
			if (DataType == typeof(byte[]) || sTypeName.ToUpperInvariant().Contains("BLOB")) return 205;
			if (DataType == typeof(DateTime)) return (ProviderType == OdbcType.Date) ? 133 : (ProviderType == OdbcType.Time) ? 134 : 135;
			// Text longer than 4000 characters gets the long code, e.g. size 8000 gives 203 and
			// size 255 gives 202.
			if (DataType == typeof(string)) return (iSize > 4000) ? 203 : 202;
			switch (Type.GetTypeCode(DataType)) {
				case TypeCode.Boolean: return 11;
				case TypeCode.Byte: return 17;
				case TypeCode.SByte: return 16;
				case TypeCode.Int16: return 2;
				case TypeCode.Int32: return 3;
				case TypeCode.Int64: return 20;
				case TypeCode.Single: return 4;
				case TypeCode.Double: return 5;
				case TypeCode.Decimal: return 131;
			}
			if (DataType == typeof(Guid)) return 72;
			if (DataType == typeof(TimeSpan)) return 134;
			// Any type not listed here gives 0.
			return 0;
		}

		/// <summary>
		/// Loads the result columns of sSQL as one table, sTableName, of type CUSTOMVIEW.
		/// </summary>
		public int LoadCustomView(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding, string sTableName, string sSQL)
		{
			// Only a SQLite file is checked up front; a missing Access file fails at Open, and its
			// message goes to ProjErr.
			if ((sDbType ?? string.Empty).ToUpperInvariant() == "SQLITE" && !System.IO.File.Exists(sPhyPath)) {
				AGPVars.PROJ.ProjErr = "Database file '" + sPhyPath + "' not found.";
				return 1;
			}
			try {
				ewsqlx2.ewSQLTable Table;
				// Server databases are read through ewSQL, as LoadDb reads them
				if (IsServerType(sDbType))
					Table = LoadewCustomView(sHost, sDbName, sDbType, sUID, sPwd, sPort, sMethod, sUrl, sEncoding, sSQL);
				else
					using (OdbcConnection Conn = new OdbcConnection(OdbcConnectionString(sDbType, sPhyPath, sConnStr))) {
						Conn.Open();
						Table = LoadTableSchema(Conn, sSQL, "CUSTOMVIEW");
					}
				// The table is created when it is missing; an existing one of that name becomes
				// the custom view and takes the new columns.
				if (!TableExist(sTableName)) AddTable(sTableName);
				AGPTable Tbl = TableItem(sTableName);
				Tbl.TblType = "CUSTOMVIEW";
				Tbl.TblCustomSQL = sSQL;
				Tbl.Load_ewDB(Table);
				return 0;
			}
			catch (Exception e) {
				AGPVars.PROJ.ProjErr = e.Message;
				return 1;
			}
		}

		/// <summary>
		/// Loads a server database through ewSQL, whose tables come in as ewSQL table data.
		/// </summary>
		public int LoadewDB(string sHost, string sDbName, string sDbType, string sUID, string sPwd, string sPort, string sSID, string sMethod, string sUrl, string sEncoding, string sTableName, string sProjTableName)
		{
			try {
				ewsqlx2.ewSQL SQLx = OpenewDB(sHost, sDbName, sDbType, sUID, sPwd, sPort, sMethod, sUrl, sEncoding);
				// A server database has no file path, connection string or schema, so those
				// settings are stored empty.
				SetConnection(sDbName, sDbType, string.Empty, string.Empty, false, string.Empty, string.Empty, sHost, sPort, sUID, sPwd, sSID, sMethod, sUrl, sEncoding);
				DBDBMSName = sDbType;
				AGPVars.CurrentDBMSType = AGPVars.DBMSType(DBDBMSName);
				foreach (ewsqlx2.ewSQLTable Table in SQLx.Tables) {
					if (!string.IsNullOrEmpty(sTableName) && Table.Name.ToLowerInvariant() != sTableName.ToLowerInvariant()) continue;
					// With a project table name, every matching table is stored under that one
					// name.
					string sStoreName = string.IsNullOrEmpty(sProjTableName) ? Table.Name : sProjTableName;
					if (!TableExist(sStoreName)) AddTable(sStoreName);
					AGPTable Tbl = TableItem(sStoreName);
					Tbl.TblType = Table.TableType;
					Tbl.Load_ewDB(Table);
				}
				// ewSQL is unloaded after every table has been copied into the project.
				SQLx.UnLoadDb();
				return 0;
			}
			catch (Exception e) {
				AGPVars.PROJ.ProjErr = e.Message;
				return 1;
			}
		}

		/// <summary>
		/// Connects ewSQL to a server database; ewSQL checks its licence here.
		/// </summary>
		private ewsqlx2.ewSQL OpenewDB(string sHost, string sDbName, string sDbType, string sUID, string sPwd, string sPort, string sMethod, string sUrl, string sEncoding)
		{
			ewsqlx2.ewSQL SQLx = AGPVars.EWSQL;
			SQLx.ServerType = sDbType;
			SQLx.RegPath = "Software\\" + common.ProperPathName(AGPVars.ProductName) + "\\" + AGPVars.ProductVersion + "\\Settings";
			string sQuote = AGPVars.QuoteChr(sDbType, sMethod);
			int iPort = 0;
			// A port that is not a number is passed as 0.
			int.TryParse(sPort, out iPort);
			SQLx.LoadDb(sHost, sDbName, sUID, sPwd, iPort, sMethod, sUrl, sEncoding, (sQuote == "NA") ? string.Empty : sQuote);
			return SQLx;
		}

		/// <summary>
		/// The result columns of a statement run by ewSQL's query on a server database, each typed
		/// by its value in the first row.
		/// </summary>
		private ewsqlx2.ewSQLTable LoadewCustomView(string sHost, string sDbName, string sDbType, string sUID, string sPwd, string sPort, string sMethod, string sUrl, string sEncoding, string sSQL)
		{
			ewsqlx2.ewSQL SQLx = OpenewDB(sHost, sDbName, sDbType, sUID, sPwd, sPort, sMethod, sUrl, sEncoding);
			ewsqlx2.ewSQLQuery Query = AGPVars.EWSQLQUERY;
			ewsqlx2.ewSQLTable Table = new ewsqlx2.ewSQLTable();
			Table.TableType = "CUSTOMVIEW";
			try {
				Query.SQL = sSQL;
				Query.Open();
				Query.First();
				for (int i = 0; i < Query.FieldCount; i++) {
					ewsqlx2.ewSQLField Fld = new ewsqlx2.ewSQLField();
					Fld.Name = Query.GetName(i);
					// A statement with no rows gives DBNull for every column, and those columns
					// are typed as text; otherwise e.g. an Int32 value gives 3.
					object Value = Query.Eof ? DBNull.Value : Query.GetValue(i);
					Fld.Type = AdoType((Value is DBNull) ? typeof(string) : Value.GetType(), OdbcType.NVarChar, string.Empty, 0);
					SetQuotes(Fld);
					Table.Fields.Add(Fld);
				}
			}
			finally {
				// The query is closed and ewSQL unloaded even when the statement fails.
				Query.Close();
				SQLx.UnLoadDb();
			}
			return Table;
		}
	}
}
