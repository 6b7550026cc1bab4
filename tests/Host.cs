using System;
using System.Data.Odbc;
using System.IO;
using Microsoft.Win32;
using DORLERO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does what the installer and the product window do before the engine runs: writes the
/// registry values that point at the maker's data in stubs/, then creates AGP.
/// </summary>
static class Host
{
	internal const string General = @"Software\DBAppMaker\1.0\Settings\General";
	internal const string ProjectKey = @"Software\DBAppMaker\1.0\Settings\Project";

	internal static string Root
	{
		get
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}
	}

	internal static string Data(string name)
	{
		return Path.Combine(Root, "stubs", "data", name);
	}

	internal static void SetReg(string key, string name, object value)
	{
		using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
			k.SetValue(name, value, (value is int) ? RegistryValueKind.DWord : RegistryValueKind.String);
	}

	internal static AGP Start()
	{
		SetReg(General, "InstallPath", Data(""));
		SetReg(General, "LanguageFolder", Data("language"));
		SetReg(General, "syscode", Data("syscode"));
		SetReg(General, "Keyword", Data("keyword.xml"));
		SetReg(General, "PlatformFile", Data("platform.xml"));
		SetReg(General, "CodeBase", Data("codebase.xml"));
		SetReg(General, "UseProjectVersioning", "0");
		AGP agp = new AGP();
		// AGP's finalizer clears the shared project, so no engine may be finalized while
		// another is in use.
		GC.SuppressFinalize(agp);
		return agp;
	}

	/// <summary>
	/// Runs the statements on a SQLite file, which the driver creates when missing.
	/// </summary>
	internal static void Sqlite(string file, params string[] statements)
	{
		using (OdbcConnection conn = new OdbcConnection("Driver=SQLite3;Database=" + file)) {
			conn.Open();
			foreach (string sql in statements)
				new OdbcCommand(sql, conn).ExecuteNonQuery();
		}
	}

	/// <summary>
	/// A shop database: two tables with keys (one auto-increment), text, number and date
	/// columns, some rows and a view.
	/// </summary>
	internal static string ShopDb()
	{
		string file = Path.Combine(TempDir(), "shop.db");
		Sqlite(file,
			"CREATE TABLE orders (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL, qty INTEGER, price REAL, created DATETIME)",
			"CREATE TABLE items (oid INTEGER, line INTEGER, sku VARCHAR(20), PRIMARY KEY (oid, line))",
			"CREATE VIEW v_orders AS SELECT id, name FROM orders",
			"INSERT INTO orders (name, qty, price, created) VALUES ('Ann', 2, 1.5, '2024-03-05 14:07:09')",
			"INSERT INTO orders (name, qty, price, created) VALUES ('Bob', 0, 3, '2024-03-06 09:00:00')",
			"INSERT INTO items VALUES (1, 1, 'A-1')");
		return file;
	}

	/// <summary>
	/// An engine with a project whose database is the SQLite file, loaded as the host does.
	/// </summary>
	internal static AGP Loaded(string file, bool dynamic = false, string project = "Shop")
	{
		AGP agp = Start();
		agp.AddProj(project);
		agp.Project.DynamicLoadDB = dynamic;
		agp.LoadDB("", "SQLITE", "", file, false, "", "", "", "", "", "", "", "", "", "");
		Assert.Equal(string.Empty, agp.ProjErr);
		return agp;
	}

	/// <summary>
	/// A column as ewSQL describes it.
	/// </summary>
	internal static ewsqlx2.ewSQLField Column(string name, int type, bool nullable = true, bool key = false, bool auto = false)
	{
		ewsqlx2.ewSQLField f = new ewsqlx2.ewSQLField();
		f.Name = name;
		f.Type = type;
		f.Nullable = nullable;
		f.IsKey = key;
		f.AutoIncrement = auto;
		return f;
	}

	/// <summary>
	/// A new empty folder under the system's temporary folder.
	/// </summary>
	internal static string TempDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "agp-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}
}
