/*
 * Changes a SQLite file under a loaded project and checks how the engine notices and applies the
 * changes: CheckDB and CheckTable report differences, SynchronizeDB, SyncTable and SyncLinkDB
 * apply them, and each sync writes a log the tests search. Reports, custom views and linked tables
 * follow the tables they depend on.
 */
using System.IO;
using System.Threading;
using DORLERO;
using Xunit;

public class SyncTests
{
	// The sync log is named by the second, so two syncs of one project need a second between them.
	private static void NextSecond()
	{
		// 1100 ms leaves a margin over one full second.
		Thread.Sleep(1100);
	}

	[Fact]
	public void CheckAndSynchronizeAChangedDatabase()
	{
		string file = Host.ShopDb();
		AGP agp = Host.Loaded(file, false, "SyncShop");
		AGPTable orders = agp.Project.DB.TableItem("orders");
		orders.FieldItem("name").FldCaption = "Customer";
		// Changing a caption is not a difference from the database.
		Assert.Equal(0, agp.CheckDB());
		Assert.Equal(0, agp.CheckTable("orders"));

		Host.Sqlite(file,
			"ALTER TABLE orders ADD COLUMN note TEXT",
			"DROP VIEW v_orders",
			"CREATE VIEW v_orders AS SELECT id, name, note FROM orders");
		Assert.NotEqual(0, agp.CheckDB());
		Assert.NotEqual(0, agp.CheckTable("orders"));
		Assert.Equal(0, agp.CheckTable("items"));
		// An unknown table gives 1.
		Assert.Equal(1, agp.CheckTable("nosuch"));
		agp.SynchronizeDB(false);
		Assert.True(orders.FieldExist("note"));
		// The recreated view now has id, name and note.
		Assert.Equal(3, agp.Project.DB.TableItem("v_orders").FieldCount);
		Assert.Contains("ADDED   : (Field) orders->note", File.ReadAllText(agp.Project.SyncLog));
		Assert.Equal(0, agp.CheckDB());

		NextSecond();
		Host.Sqlite(file, "ALTER TABLE orders DROP COLUMN price", "CREATE TABLE payments (id INTEGER PRIMARY KEY, amount REAL)");
		// This pair of changes, a dropped column and a new table, makes CheckDB return 5.
		Assert.Equal(5, agp.CheckDB());
		agp.SynchronizeDB(false);
		Assert.False(orders.FieldExist("price"));
		// Sync keeps captions edited in the project.
		Assert.Equal("Customer", orders.FieldItem("name").FldCaption);
		Assert.Contains("DELETED : (Field) orders->price", File.ReadAllText(agp.Project.SyncLog));

		NextSecond();
		Host.Sqlite(file, "CREATE TABLE customers (id INTEGER PRIMARY KEY, name TEXT)");
		agp.SynchronizeDB(false);
		Assert.True(agp.Project.DB.TableItem("customers").TblLoaded);
		Assert.Contains("ADDED   : (TABLE) customers", File.ReadAllText(agp.Project.SyncLog));

		NextSecond();
		Host.Sqlite(file, "DROP TABLE customers");
		agp.SynchronizeDB(false);
		Assert.False(agp.Project.DB.TableExist("customers"));

		File.Move(file, file + ".gone");
		agp.SynchronizeDB(false);
		// With the file gone the sync fails with a load error and clears SyncType.
		Assert.StartsWith("Load database", agp.ProjErr);
		Assert.Equal(string.Empty, AGPVars.SyncType);
	}

	[Fact]
	public void SyncTableFollowsATypeChangeAndSyncsItsReportAndCustomView()
	{
		string file = Host.ShopDb();
		AGP agp = Host.Loaded(file, false, "SyncTable");
		Assert.True(agp.LoadReport("rpt", "items"));
		agp.LoadCustomView("cv", "SELECT * FROM items", false);
		// SQLite cannot change a column's type in place, so items is rebuilt with sku as INTEGER.
		Host.Sqlite(file,
			"CREATE TABLE items2 (oid INTEGER, line INTEGER, sku INTEGER, qty INTEGER, PRIMARY KEY (oid, line))",
			"DROP TABLE items",
			"ALTER TABLE items2 RENAME TO items");
		agp.SyncTable("items");
		AGPTable items = agp.Project.DB.TableItem("items");
		Assert.Equal(3, items.FieldItem("sku").FldType);
		Assert.Equal("=", items.FieldItem("sku").FldSrchOpr);
		Assert.True(items.FieldExist("qty"));
		Assert.True(agp.Project.DB.TableItem("rpt").FieldExist("qty"));
		// The log records the old and new type codes.
		Assert.Contains("Changed type from 202 to 3", File.ReadAllText(agp.Project.SyncLog));

		NextSecond();
		agp.SyncTable("cv");
		Assert.True(agp.Project.DB.TableItem("cv").FieldExist("qty"));
		Assert.Equal(3, agp.Project.DB.TableItem("cv").FieldItem("sku").FldType);
		Assert.Equal("=", agp.Project.DB.TableItem("cv").FieldItem("sku").FldSrchOpr);
		// Syncing the custom view alone logs nothing for items.
		Assert.DoesNotContain("items->", File.ReadAllText(agp.Project.SyncLog));

		agp.SyncTable("rpt");
		// A report cannot be synced on its own.
		Assert.Equal("Incorrect table type.", agp.ProjErr);
	}

	[Fact]
	public void LoadWithSyncChecksAnUnchangedDatabaseWithoutAsking()
	{
		string file = Host.ShopDb();
		AGP agp = Host.Loaded(file);
		string proj = Path.Combine(Host.TempDir(), "shop.amp");
		agp.Save(proj);
		AGP agp2 = Host.Start();
		agp2.Load(proj, true);
		Assert.Equal(string.Empty, agp2.ProjErr);
		// The three tables are orders, items and the view v_orders.
		Assert.Equal(3, agp2.Project.DB.TableCount);
		Assert.Equal(1, agp2.DBCnt);
	}

	[Fact]
	public void LinkDatabasesAndTables()
	{
		AGP agp = Host.Loaded(Host.ShopDb());
		string sales = Path.Combine(Host.TempDir(), "sales.db");
		Host.Sqlite(sales, "CREATE TABLE customers (id INTEGER PRIMARY KEY, name TEXT)");
		Assert.Equal("sales", agp.LoadLinkDB("sales.db", "SQLITE", "", sales, false, "", "", "", "", "", "", "", "", "", ""));
		Assert.Equal(sales, agp.Project.LinkDBItem("sales").DBPhyPath);
		// The link name comes from the file name without extension; a name already in use gets a
		// number.
		Assert.Equal("sales1", agp.LoadLinkDB("sales.db", "SQLITE", "", sales, false, "", "", "", "", "", "", "", "", "", ""));
		Assert.Equal(string.Empty, agp.LoadLinkDB("gone.db", "SQLITE", "", "/nonexistent/gone.db", false, "", "", "", "", "", "", "", "", "", ""));
		// The missing file returned empty and was not added, leaving 2.
		Assert.Equal(2, agp.Project.LinkDBCount);

		agp.LoadLinkTable("sales", "customers", "sales_customers");
		Assert.Equal(string.Empty, agp.ProjErr);
		AGPTable link = agp.Project.DB.TableItem("sales_customers");
		Assert.Equal("LINKTABLE", link.TblType);
		Assert.Equal("customers", link.LinkTableName);
		Assert.Equal(2, link.FieldCount);
		Assert.Equal("id", link.TblKey);
		Assert.True(agp.LoadCustomField("sales_customers", "label", "name || '!'"));
		Assert.Equal(0, agp.CheckTable("sales_customers"));

		Host.Sqlite(sales, "ALTER TABLE customers ADD COLUMN city TEXT");
		Assert.NotEqual(0, agp.CheckTable("sales_customers"));
		Assert.True(agp.SyncLinkDB("sales", "sales.db", "SQLITE", "", sales, false, "", "", "", "", "", "", "", "", "", ""));
		Assert.True(link.FieldExist("city"));

		// The table is rebuilt so name changes type and zip is new.
		Host.Sqlite(sales, "DROP TABLE customers", "CREATE TABLE customers (id INTEGER PRIMARY KEY, name INTEGER, city TEXT, zip TEXT)");
		agp.SyncTable("sales_customers");
		Assert.True(link.FieldExist("zip"));
		Assert.Equal("=", link.FieldItem("name").FldSrchOpr);
		// city came in with SyncLinkDB already, so this sync does not log it.
		Assert.DoesNotContain("->city", File.ReadAllText(agp.Project.SyncLog));

		Assert.True(agp.UnloadLinkDB("sales"));
		Assert.False(agp.Project.DB.TableExist("sales_customers"));
		Assert.False(agp.Project.LinkDBExist("sales"));
		// Unloading an unknown link returns false.
		Assert.False(agp.UnloadLinkDB("sales"));
	}
}
