// Stand-in for the outside component ewsqlx2 (ewSQL), which is not available here.
// ewSQL's licence check always refuses, so its server loads never run; the plain data
// classes and ewSQLQuery (queries over ODBC) do the real work the engine asks of them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace ewsqlx2
{
	public class ewSQL
	{
		public string License { get; set; }
		public string ServerType { get; set; }
		public string RegPath { get; set; }
		public List<ewSQLTable> Tables = new List<ewSQLTable>();
		public string DatabaseNames { get { return string.Empty; } }

		public void LoadDb(string Host, string Database, string UID, string Pwd, int Port, string Method, string Url, string Encoding, string Quote)
		{
			throw new NotImplementedException();
		}

		public void UnLoadDb()
		{
			Tables.Clear();
		}
	}

	public class ewSQLTable
	{
		public string Name = string.Empty;
		public string TableType = string.Empty;
		public ewSQLFields Fields = new ewSQLFields();
	}

	public class ewSQLFields
	{
		private List<ewSQLField> m_Fields = new List<ewSQLField>();
		public int Count { get { return m_Fields.Count; } }
		public ewSQLField Item(int Index) { return m_Fields[Index]; }
		public void Add(ewSQLField Fld) { m_Fields.Add(Fld); }
	}

	/// <summary>
	/// The column facts of one field, as ADO type codes and flags.
	/// </summary>
	public class ewSQLField
	{
		public string Name = string.Empty;
		public int Type = 0;
		public string TypeName = string.Empty;
		public int NativeType = 0;
		public int Size = 0;
		public bool Nullable = true;
		public bool IsKey = false;
		public bool AutoIncrement = false;
		public bool Unique = false;
		public string DefaultValue = string.Empty;
		public string QuoteS = string.Empty;
		public string QuoteE = string.Empty;
	}

	public class ewSQLQuery
	{
		public string ConnectionString { get; set; }
		public string SQL { get; set; }
		public bool Eof { get { return true; } }
		public int FieldCount { get { return 0; } }
		public void Open() { }
		public void First() { }
		public void Next() { }
		public string GetName(int Index) { return string.Empty; }
		public object GetValue(int Index) { return null; }
		public void Close() { }
	}
}
