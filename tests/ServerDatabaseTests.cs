/*
 * Checks that database access to server types goes through ewSQL, whose licence refuses them,
 * while tables described by ewSQL still load into the project. One test also turns a loaded SQLite
 * project into one tagged as a server type and shows neither a custom view nor table data is read
 * around that check.
 */
using DORLERO;
using ewsqlx2;
using Xunit;

public class ServerDatabaseTests
{
	[Fact]
	public void ServerDatabasesAreRefusedByTheEwSqlLicence()
	{
		AGP agp = Host.Start();
		agp.AddProj("Shop");
		// Listing names fails with an empty result and a licence message in ProjErr.
		Assert.Equal(string.Empty, agp.LoadDatabaseNames("MYSQL", "localhost", "3306", "root", "", "", "", "", ""));
		Assert.Contains("licence", agp.ProjErr);
		agp.LoadDBMySQL("shop", "MYSQL", "localhost", "3306", "root", "", "", "", "", "");
		Assert.Contains("licence", agp.ProjErr);
		// A refused load adds no database.
		Assert.Equal(0, agp.DBCnt);
		agp.LoadDB("shop", "POSTGRESQL", "", "", false, "", "", "localhost", "5432", "u", "p", "", "", "", "");
		Assert.Contains("licence", agp.ProjErr);
		Assert.Equal(0, agp.DBCnt);
		agp.LoadDBMySQL("", "MYSQL", "localhost", "3306", "root", "", "", "", "", "");
		// An empty database name gives its own message instead of the licence one, so the name is
		// checked first.
		Assert.Equal("Invalid DBName specified.", agp.ProjErr);
	}

	[Fact]
	public void AServerProjectIsNotReadAroundEwSql()
	{
		// A server project opened without sync, with a connection string ODBC could open
		AGP agp = Host.Loaded(Host.ShopDb());
		// The connection string still opens the SQLite file through ODBC; only the type says
		// server.
		agp.Project.DB.DBType = "MYSQL";
		agp.Project.DB.DBConnstr = "Driver=SQLite3;Database=" + agp.Project.DB.DBPhyPath;
		agp.LoadCustomView("cv", "SELECT name FROM orders", false);
		Assert.Contains("licence", agp.ProjErr);
		Assert.False(agp.Project.DB.TableExist("cv"));
		// TableIsEmpty reports no rows, so the data was not read over that connection either.
		Assert.True(new AGPConvert().TableIsEmpty(agp.Project.DB.TableItem("orders")));
		Assert.StartsWith("Load SQL failed.", agp.ProjErr);
	}

	[Fact]
	public void EwSqlTablesLoadIntoTheProjectBehindTheCheck()
	{
		AGP agp = Host.Start();
		agp.AddProj("Shop");
		ewSQLTable t = new ewSQLTable();
		t.Name = "orders";
		t.TableType = "TABLE";
		t.Fields.Add(Host.Column("id", 3, false, true, true));
		t.Fields.Add(Host.Column("line", 3, false, true));
		t.Fields.Add(Host.Column("name", 200));
		t.Fields.Add(Host.Column("created", 135));
		agp.Project.DB.AddTable("orders");
		AGPTable orders = agp.Project.DB.TableItem("orders");
		orders.Load_ewDB(t);
		Assert.Equal(4, orders.FieldCount);
		// A composite key is stored as the key field names joined with CRLF.
		Assert.Equal("id\r\nline", orders.TblKey);
		Assert.True(orders.TblLoaded && orders.TblGen);
		Assert.True(orders.FieldItem("id").FldAutoIncrement);
		Assert.True(orders.FieldItem("line").FldReq);
		Assert.Equal(135, orders.FieldItem("created").FldType);
		Assert.Equal("LIKE", orders.FieldItem("name").FldSrchOpr);
		Assert.Equal("orders", orders.TblCaption);

		ewSQLTable cv = new ewSQLTable();
		cv.Name = "recent";
		cv.TableType = "CUSTOMVIEW";
		cv.Fields.Add(Host.Column("customer", 200));
		agp.Project.DB.AddTable("recent");
		AGPTable recent = agp.Project.DB.TableItem("recent");
		// The custom SQL must be set before Load_ewDB, which takes the source table and field of
		// the aliased column from it.
		recent.TblCustomSQL = "SELECT o.name AS customer FROM orders o";
		recent.Load_ewDB(cv);
		Assert.Equal("orders", recent.FieldItem("customer").FldSourceTable);
		Assert.Equal("name", recent.FieldItem("customer").FldSourceField);
		Assert.True(recent.FieldItem("customer").FldAlias);
	}
}
