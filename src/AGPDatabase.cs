using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;				// Newtonsoft.Json

namespace DORLERO
{
	[System.Serializable()]
	public class AGPDatabase_base
	{
		/// <summary>
		/// Runtime flag only, kept out of the XML and JSON.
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
		/// Not serialised; built at run time.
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
				string tFileName = _DBName;
				// DBVar is derived from the name without its last extension, e.g. "shop.db" gives
				// strfieldName("shop").
				if (tFileName.LastIndexOf(".") >= 0) tFileName = tFileName.Substring(0, tFileName.LastIndexOf("."));
				DBVar = AGPVars.strfieldName(tFileName, "");
			}
		}
		private string _DBName = string.Empty;

		[XmlIgnore]
		[JsonIgnore]
		public string Key { get { return DBID; } set { DBID = string.IsNullOrEmpty(value) ? string.Empty : value; } }

		/// <summary>
		/// DBVar is left out of the XML because setting DBName rebuilds it on load.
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
		/// XML stores the flag as "1" or "0"; any other value reads as false.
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
	/// Inherits all connection settings; no members of its own.
	/// </summary>
	[System.Serializable()]
	public class AGPLinkDatabase : AGPDatabase_base
	{
	}
}
namespace DORLERO
{
	/// <summary>
	/// The project's database: its connection settings and its tables. The table members mirror
	/// AGPTable's field members; names are matched case-insensitively.
	/// </summary>
	[System.Serializable()]
	public class AGPDatabase : AGPDatabase_base
	{
		[JsonProperty(PropertyName = "Tables")]
		[XmlElement("Table")]
		[System.Runtime.InteropServices.ComVisible(false)]
		public List<AGPTable> _Tables = new List<AGPTable>();

		private int m_CurrentTblSeq = 0;

		[XmlIgnore]
		[JsonIgnore]
		public int TableCount
		{
			get { return _Tables.Count; }
		}

		private AGPTable FindTable(string Name)
		{
			return _Tables.Find(t => t.TblName == Name) ?? _Tables.Find(t => t.TblName.ToLowerInvariant() == Name.ToLowerInvariant());
		}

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

		public int LoadDb(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding, string sTableName, string sProjTableName)
		{
			return 1;
		}

		public int LoadCustomView(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding, string sTableName, string sSQL)
		{
			return 1;
		}

		public int LoadewDB(string sHost, string sDbName, string sDbType, string sUID, string sPwd, string sPort, string sSID, string sMethod, string sUrl, string sEncoding, string sTableName, string sProjTableName)
		{
			return 1;
		}
	}
}
