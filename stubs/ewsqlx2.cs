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

		/// <summary>
		/// Refuses every licence, so no database is ever loaded.
		/// </summary>
		public void LoadDb(string Host, string Database, string UID, string Pwd, int Port, string Method, string Url, string Encoding, string Quote)
		{
			throw new Exception("ewSQL: the licence is not valid.");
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

	/// <summary>
	/// Runs SQL over ODBC. Open reads all rows into memory, so First can start over.
	/// </summary>
	public class ewSQLQuery
	{
		private OdbcConnection m_Conn = null;
		private List<string> m_Names = new List<string>();
		private List<object[]> m_Rows = new List<object[]>();
		private int m_Row = 0;

		public string ConnectionString { get; set; }
		public string SQL { get; set; }
		public bool Eof { get { return m_Row >= m_Rows.Count; } }
		public int FieldCount { get { return m_Names.Count; } }

		/// <summary>
		/// Connects, runs SQL and reads the result. Errors throw with the driver's message.
		/// </summary>
		public void Open()
		{
			Close();
			try
			{
				m_Conn = new OdbcConnection(ConnectionString);
				m_Conn.Open();
				using (OdbcCommand cmd = new OdbcCommand(SQL, m_Conn))
				using (OdbcDataReader reader = cmd.ExecuteReader())
				{
					for (int i = 0; i < reader.FieldCount; i++)
						m_Names.Add(reader.GetName(i));
					while (reader.Read())
					{
						object[] values = new object[reader.FieldCount];
						reader.GetValues(values);
						m_Rows.Add(values);
					}
				}
			}
			catch
			{
				Close();
				throw;
			}
		}

		public void First()
		{
			m_Row = 0;
		}

		public void Next()
		{
			if (m_Row < m_Rows.Count)
				m_Row++;
		}

		public string GetName(int Index)
		{
			return m_Names[Index];
		}

		/// <summary>
		/// The value in the current row, DBNull.Value for NULL.
		/// </summary>
		public object GetValue(int Index)
		{
			return m_Rows[m_Row][Index];
		}

		/// <summary>
		/// Releases the connection and the rows.
		/// </summary>
		public void Close()
		{
			if (m_Conn != null)
			{
				m_Conn.Dispose();
				m_Conn = null;
			}
			m_Names.Clear();
			m_Rows.Clear();
			m_Row = 0;
		}
	}
}
