/*
 * Tests the engine's database side through an AGP instance: loading a database with its tables,
 * views, fields and keys, the messages a failed load leaves, loading tables on demand, custom
 * fields, views, custom views and reports, and copying settings between tables and fields. Each
 * test gets its engine from Host, most often from Host.Loaded on the file Host.ShopDb writes. It
 * then calls AGP methods and reads the outcome from the AGPDatabase, AGPTable and AGPField
 * objects, or from ProjErr. ProjErr holds a message after a failure, and the tests expect it to be
 * empty after a success.
 */
using System;
using System.IO;
using DORLERO;
using Xunit;

public class DatabaseTests
{
	[Fact]
	public void LoadDBLoadsTablesViewsFieldsAndKeys()
	{
		// The counts checked below (three tables, five fields in orders, three menu items) come
		// from the schema Host.ShopDb writes. Changing that schema means changing these numbers.
		AGP agp = Host.Loaded(Host.ShopDb());
		AGPDatabase db = agp.Project.DB;
		Assert.Equal(1, agp.DBCnt);
		Assert.Equal("shop", db.DBName);
		Assert.Equal("SQLite", db.DBDBMSName);
		Assert.Equal(3, db.TableCount);
		// The table is found whether it is asked for as ORDERS here or as orders in the other
		// tests.
		AGPTable orders = db.TableItem("ORDERS");
		Assert.Equal("TABLE", orders.TblType);
		Assert.Equal("id", orders.TblKey);
		Assert.True(orders.TblLoaded && orders.TblGen);
		Assert.Equal(5, orders.FieldCount);
		Assert.True(orders.FieldItem("id").FldAutoIncrement);
		Assert.Equal(3, orders.FieldItem("id").FldType);
		Assert.True(orders.FieldItem("name").FldReq);
		Assert.Equal(135, orders.FieldItem("created").FldType);
		Assert.Equal(5, orders.FieldItem("price").FldType);
		// A key of more than one column is held in a single TblKey string, with the column names
		// joined by CR LF.
		Assert.Equal("line\r\noid", db.TableItem("items").TblKey);
		AGPTable view = db.TableItem("v_orders");
		Assert.Equal("VIEW", view.TblType);
		Assert.Equal("SELECT id, name FROM orders", view.TblSQL);
		Assert.Equal(3, agp.Project.MenuCount);

		// A second load on a project that already has a database is refused with this fixed
		// message. UnLoadDB then brings the count back to zero and empties the table list.
		agp.LoadDB("", "SQLITE", "", Host.ShopDb(), false, "", "", "", "", "", "", "", "", "", "");
		Assert.Equal("Database already loaded.", agp.ProjErr);
		agp.UnLoadDB();
		Assert.Equal(0, agp.DBCnt);
		Assert.Equal(0, agp.Project.DB.TableCount);
	}

	[Fact]
	public void LoadDBFailuresLeaveTheProjectUnloadedWithTheReason()
	{
		// Host.Start gives an engine with no database, and AddProj makes the project that the
		// following loads fill.
		AGP agp = Host.Start();
		agp.AddProj("Shop");
		agp.LoadDB("", "SQLITE", "", "/nonexistent/shop.db", false, "", "", "", "", "", "", "", "", "", "");
		Assert.Contains("not found", agp.ProjErr);
		Assert.Equal(0, agp.DBCnt);
		// An empty SQLite path and an empty connection string for an unknown type each fail with
		// their own fixed message.
		agp.LoadDB("", "SQLITE", "", "", false, "", "", "", "", "", "", "", "", "", "");
		Assert.Equal("Invalid database path.", agp.ProjErr);
		agp.LoadDB("", "FOO", "", "", false, "", "", "", "", "", "", "", "", "", "");
		Assert.Equal("Invalid connection string specified.", agp.ProjErr);
		// This failure is raised by the ODBC driver layer, so its wording is not fixed and only a
		// non-empty message is asserted.
		agp.LoadDB("", "FOO", "", "", false, "Driver=NoSuchDriver", "", "", "", "", "", "", "", "", "");
		Assert.NotEqual(string.Empty, agp.ProjErr);
		Assert.Equal(0, agp.DBCnt);
		// Mono's ODBC provider can't read BIGINT: the load fails after table "a" was read
		string file = Path.Combine(Host.TempDir(), "big.db");
		// Table a is read and then b fails. TableCount back at zero shows that a failed load drops
		// the tables it had already read, so no half-loaded database is kept.
		Host.Sqlite(file, "CREATE TABLE a (id INTEGER)", "CREATE TABLE b (id BIGINT)");
		agp.LoadDB("", "SQLITE", "", file, false, "", "", "", "", "", "", "", "", "", "");
		Assert.NotEqual(string.Empty, agp.ProjErr);
		Assert.Equal(0, agp.Project.DB.TableCount);
	}

	[Fact]
	public void LoadDBReadsOdbcDataSourcesAndConnectionStrings()
	{
		string file = Host.ShopDb();
		// unixODBC reads user data sources from the file ODBCINI names, not from $HOME
		string ini = Path.Combine(Path.GetDirectoryName(file), "odbc.ini");
		File.WriteAllText(ini, "[shopdsn]\nDriver=SQLite3\nDatabase=" + file + "\n");
		// The variable is set for the whole process, so any ODBC use later in the same test run
		// also reads this file.
		Environment.SetEnvironmentVariable("ODBCINI", ini);
		AGP agp = Host.Start();
		agp.AddProj("Shop");
		// With type ODBC the first argument is the data source name. The stored connection string
		// is built from it with an empty uid and pwd.
		agp.LoadDB("shopdsn", "ODBC", "", "", false, "", "", "", "", "", "", "", "", "", "");
		Assert.Equal(string.Empty, agp.ProjErr);
		Assert.Equal("dsn=shopdsn;uid=;pwd=", agp.Project.DB.DBConnstr);
		Assert.Equal(3, agp.Project.DB.TableCount);

		agp.UnLoadDB();
		// With type CONNECTIONSTRING the sixth argument is passed as it stands. No database name
		// is given, so the name comes out as DB.
		agp.LoadDB("", "CONNECTIONSTRING", "", "", false, "Driver=SQLite3;Database=" + file, "", "", "", "", "", "", "", "", "");
		Assert.Equal("DB", agp.Project.DB.DBName);
		Assert.Equal(3, agp.Project.DB.TableCount);
	}

	[Fact]
	public void LoadTableAndUnLoadTableWithDynamicLoading()
	{
		// The second argument true turns on dynamic loading: tables are listed, but a table's
		// fields are read only when LoadTable is called for it.
		AGP agp = Host.Loaded(Host.ShopDb(), true);
		AGPTable orders = agp.Project.DB.TableItem("orders");
		Assert.False(orders.TblLoaded);
		Assert.Equal(0, orders.FieldCount);
		agp.LoadTable("orders");
		Assert.Equal(string.Empty, agp.ProjErr);
		Assert.True(orders.TblLoaded);
		Assert.Equal(5, orders.FieldCount);
		// Loading a table twice, or unloading one that is not loaded, leaves a message and does
		// not throw. An unknown table is not added to the list.
		agp.LoadTable("orders");
		Assert.Equal("Table 'orders' already loaded.", agp.ProjErr);
		agp.UnLoadTable("orders");
		Assert.False(orders.TblLoaded);
		Assert.Equal(0, orders.FieldCount);
		agp.UnLoadTable("orders");
		Assert.Equal("Table 'orders' not loaded.", agp.ProjErr);
		agp.LoadTable("nosuch");
		Assert.Equal("Table 'nosuch' not found.", agp.ProjErr);
		Assert.False(agp.Project.DB.TableExist("nosuch"));
	}

	[Fact]
	public void CustomFieldsAreProbedChangedAndRemoved()
	{
		AGP agp = Host.Loaded(Host.ShopDb());
		AGPTable orders = agp.Project.DB.TableItem("orders");
		// The expression is checked against the database. Its field type comes out as 5, the same
		// code as the price column it multiplies by.
		Assert.True(agp.LoadCustomField("orders", "total", "qty*price"));
		AGPField total = orders.FieldItem("total");
		Assert.True(total.FldIsCustom);
		Assert.Equal(5, total.FldType);
		Assert.Equal("qty*price", total.FldSQL);
		// FldAttribute is a bit set. Masking with 12 checks that both of those bits are set,
		// whatever the other bits hold.
		Assert.Equal(12L, total.FldAttribute & 12L);
		Assert.False(agp.LoadCustomField("orders", "total", "qty"));
		Assert.Equal("Field 'total' already exists.", agp.ProjErr);

		// A change whose expression fails keeps the old SQL; a valid change replaces it.
		Assert.False(agp.ChangeCustomField("orders", "total", "nosuchcolumn + 1"));
		Assert.NotEqual(string.Empty, agp.ProjErr);
		Assert.Equal("qty*price", total.FldSQL);
		Assert.True(agp.ChangeCustomField("orders", "total", "qty"));
		Assert.Equal("qty", total.FldSQL);

		// Only custom fields can be unloaded. A LoadCustomField that fails adds nothing to the
		// table.
		Assert.False(agp.UnloadCustomField("orders", "name"));
		Assert.Equal("Field 'name' is not a custom field.", agp.ProjErr);
		Assert.True(agp.UnloadCustomField("orders", "total"));
		Assert.False(orders.FieldExist("total"));
		Assert.False(agp.LoadCustomField("orders", "bad", "no such thing("));
		Assert.False(orders.FieldExist("bad"));
	}

	[Fact]
	public void ViewsCustomViewsAndReports()
	{
		string file = Host.ShopDb();
		AGP agp = Host.Loaded(file, true);
		// orders must be loaded by hand under dynamic loading before its caption can be set. The
		// view then takes that caption for its name field but records no source table for it.
		agp.LoadTable("orders");
		agp.Project.DB.TableItem("orders").FieldItem("name").FldCaption = "Customer";
		agp.LoadView("v_orders", "SELECT id, name FROM orders", true);
		Assert.Equal(string.Empty, agp.ProjErr);
		AGPTable view = agp.Project.DB.TableItem("v_orders");
		Assert.Equal("VIEW", view.TblType);
		Assert.Equal("Customer", view.FieldItem("name").FldCaption);
		Assert.Equal(string.Empty, view.FieldItem("name").FldSourceTable);

		// The alias o is traced back to orders and the column alias customer back to name, so the
		// custom view field gets its source table, source field and caption from orders.name.
		agp.LoadCustomView("big", "SELECT o.id, o.name AS customer, qty*price AS total FROM orders o WHERE qty > 0", true);
		Assert.Equal(string.Empty, agp.ProjErr);
		AGPTable big = agp.Project.DB.TableItem("big");
		Assert.Equal("CUSTOMVIEW", big.TblType);
		Assert.Equal(3, big.FieldCount);
		Assert.Equal(5, big.FieldItem("total").FldType);
		AGPField customer = big.FieldItem("customer");
		Assert.Equal("orders", customer.FldSourceTable);
		Assert.Equal("name", customer.FldSourceField);
		Assert.Equal("Customer", customer.FldCaption);
		// A name already in use and SQL the database refuses both leave a message, and the bad
		// view is not added.
		agp.LoadCustomView("big", "SELECT 1", false);
		Assert.Equal("Table/View big already exists.", agp.ProjErr);
		agp.LoadCustomView("bad", "SELEC name FRM orders", false);
		Assert.Contains("syntax error", agp.ProjErr);
		Assert.False(agp.Project.DB.TableExist("bad"));
		// No quote characters for SQLite: names are taken as they stand
		agp.LoadCustomView("named", "SELECT orders.name, o.price * 2 AS p FROM orders, orders o", false);
		Assert.Equal("orders", agp.Project.DB.TableItem("named").FieldItem("name").FldSourceTable);

		// The view is created in the database file itself so the conversion has a real view to
		// switch to. Afterwards big is gone and v_big stands as a VIEW.
		Host.Sqlite(file, "CREATE VIEW v_big AS SELECT o.id, o.name AS customer, qty*price AS total FROM orders o WHERE qty > 0");
		Assert.True(agp.ChangeCustomViewToView("big", "v_big"));
		Assert.False(agp.Project.DB.TableExist("big"));
		Assert.Equal("VIEW", agp.Project.DB.TableItem("v_big").TblType);
		Assert.False(agp.ChangeCustomViewToView("orders", "v_big"));
		Assert.Equal("Source table is not a custom view.", agp.ProjErr);

		// The report copies all five fields of orders as read-only, keeping their captions. items
		// was never loaded under dynamic loading, so a report on it is refused.
		Assert.True(agp.LoadReport("rpt", "orders"));
		AGPTable rpt = agp.Project.DB.TableItem("rpt");
		Assert.Equal("REPORT", rpt.TblType);
		Assert.Equal(5, rpt.FieldCount);
		Assert.False(rpt.FieldItem("name").FldEdit);
		Assert.Equal("Customer", rpt.FieldItem("name").FldCaption);
		Assert.False(agp.LoadReport("rpt2", "items"));
		Assert.Equal("Table/View items not exist or loaded.", agp.ProjErr);
		// the check counts a source field the report lacks, then a report field the source lacks
		int changes = agp.CheckDB();
		// changes is a baseline, because the project may already differ from the database. Each
		// mismatch made after it adds exactly one to the count.
		rpt.DeleteField("qty");
		Assert.Equal(changes + 1, agp.CheckDB());
		rpt.AddField("extra");
		Assert.Equal(changes + 2, agp.CheckDB());
	}

	[Fact]
	public void CopyTableAndFieldSettings()
	{
		AGP agp = Host.Loaded(Host.ShopDb());
		AGPTable orders = agp.Project.DB.TableItem("orders");
		orders.TblCaption = "All orders";
		orders.FieldItem("name").FldCaption = "Customer";
		// Copying table settings carries the caption and the field captions, but v_orders keeps
		// its own type, VIEW.
		Assert.True(agp.CopyTableSettings("orders", "v_orders"));
		AGPTable view = agp.Project.DB.TableItem("v_orders");
		Assert.Equal("All orders", view.TblCaption);
		Assert.Equal("VIEW", view.TblType);
		Assert.Equal("Customer", view.FieldItem("name").FldCaption);
		// The field copy carries the caption but not the field type: sku keeps its own type code,
		// 202. An unknown source field makes the copy return false.
		Assert.True(agp.CopyFieldSettings("orders", "name", "items", "sku"));
		AGPField sku = agp.Project.DB.TableItem("items").FieldItem("sku");
		Assert.Equal("Customer", sku.FldCaption);
		Assert.Equal(202, sku.FldType);
		Assert.False(agp.CopyFieldSettings("orders", "nosuch", "items", "sku"));
	}
}
