/*
 * Exercises the engine's project model through AGP: Shop builds a small two-table project in
 * memory, and most tests change it, save it to a temporary .amp file, open that file in a second
 * engine from Host.Start and compare what comes back. Other tests cover dirty tracking, JSON
 * export read back by Node, version handling on load, editing master/details, custom scripts,
 * menus, extensions and app settings, language phrase files, and the defaults fields take from
 * ewSQL column descriptions. Tests that add registry values under the current user remove them in
 * finally blocks, since those values outlive the test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using DORLERO;
using Xunit;

/// <summary>
/// The project and its file: save, open, master/details, custom scripts, phrases, menus,
/// extensions and app settings, driven through AGP as the host drives it.
/// </summary>
public class ProjectFileTests
{
	/// <summary>
	/// An engine with the project "Shop": tables orders (id, name, created) and items (oid, sku),
	/// each with its menu, as a host could build them.
	/// </summary>
	static AGP Shop()
	{
		// Host.Start writes the registry values before AGP is created, so the engine finds its
		// data files under stubs/data.
		AGP agp = Host.Start();
		agp.AddProj("Shop");
		// an existing template file, so that Load has nothing to put right
		agp.Project.Template = Host.Data("codebase.xml");
		AGPDatabase db = agp.Project.DB;
		// Tables are added by name only; fields follow in the order the load test expects back
		// (id, name, created).
		db.AddTable("orders");
		db.AddTable("items");
		AGPTable orders = db.TableItem("orders");
		orders.AddField("id");
		orders.AddField("name");
		orders.AddField("created");
		AGPTable items = db.TableItem("items");
		items.AddField("oid");
		items.AddField("sku");
		// Each table is marked as a loaded, generated TABLE with its name as caption and gets one
		// menu whose MenuUrl is the table name. These two menus take the first ids, which is why a
		// menu added later is found by id 3 in the JSON test.
		foreach (AGPTable t in db._Tables) {
			t.TblType = "TABLE";
			t.TblLoaded = true;
			t.TblGen = true;
			t.TblCaption = t.TblName;
			agp.Project.AddMenu(MenuText: t.TblName, MenuUrl: t.TblName);
		}
		// TblKey is never set here; after a save and load it reads "id", so the key comes from
		// this primary-key flag.
		AGPField id = orders.FieldItem("id");
		id.FldType = 3;
		id.FldIsPrimaryKey = true;
		id.FldAutoIncrement = true;
		return agp;
	}

	static string ProjectFile()
	{
		// The GUID keeps file names distinct across tests and calls, which matters because backups
		// are named after the file name.
		return Path.Combine(Host.TempDir(), "shop" + Guid.NewGuid().ToString("N") + ".amp");
	}

	/// <summary>
	/// Saves the project and opens the file in a new engine.
	/// </summary>
	static AGP SaveAndLoad(AGP agp)
	{
		string file = ProjectFile();
		// Each ProjErr check passes the error text as the assertion message, so a failure shows
		// why the engine refused.
		agp.Save(file);
		Assert.True(string.IsNullOrEmpty(agp.ProjErr), agp.ProjErr);
		AGP agp2 = Host.Start();
		// false opens without the database sync that
		// LoadWithSyncChecksAnUnchangedDatabaseWithoutAsking turns on; this project has no
		// database file behind it.
		agp2.Load(file, false);
		Assert.True(string.IsNullOrEmpty(agp2.ProjErr), agp2.ProjErr);
		return agp2;
	}

	[Fact]
	public void SaveWritesTheFileAndKeepsAtMostTheSetNumberOfBackups()
	{
		// The limit must be in the registry before Shop creates the engine; the finally block
		// removes it again.
		Host.SetReg(Host.General, "MaxProjectBackupCount", "2");
		try {
			AGP agp = Shop();
			string file = ProjectFile();
			string name = Path.GetFileNameWithoutExtension(file);
			// Backups go to DBAppMaker\Backup under the user's Personal folder, named after the
			// project file with "(n).amp".
			string backup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DBAppMaker", "Backup");
			// With a limit of 2 and four saves: save 2 backs up save 1 as (1); save 3 shifts it to
			// (2); save 4 leaves (1) = save 3, (2) = save 2, drops save 1, and never writes (3).
			for (int i = 1; i <= 4; i++) {
				agp.Project.BodyTitle = "save " + i;
				agp.Save(file);
			}
			Assert.Contains("BodyTitle=\"save 4\"", File.ReadAllText(file));
			Assert.Contains("BodyTitle=\"save 3\"", File.ReadAllText(Path.Combine(backup, name + "(1).amp")));
			Assert.Contains("BodyTitle=\"save 2\"", File.ReadAllText(Path.Combine(backup, name + "(2).amp")));
			Assert.False(File.Exists(Path.Combine(backup, name + "(3).amp")));
			// The backup folder lies outside the test's temporary folder, so the two backups are
			// removed here.
			File.Delete(Path.Combine(backup, name + "(1).amp"));
			File.Delete(Path.Combine(backup, name + "(2).amp"));
		}
		finally {
			// DeleteValue with false does not throw when the value is missing, so cleanup works
			// even if the test failed early.
			using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Host.General))
				k.DeleteValue("MaxProjectBackupCount", false);
		}
	}

	[Fact]
	public void LoadGivesBackTablesFieldsMasterDetailsScriptsAndProperties()
	{
		AGP agp = Shop();
		// SetV stores named project properties; a string and an int are stored to check how each
		// comes back.
		agp.SetV("AppName", "My Shop");
		agp.SetV("MyCount", 7);
		AGPTable orders = agp.Project.DB.TableItem("orders");
		orders.TblCaption = "Orders";
		orders.TblRecPerPage = 20;
		AGPField name = orders.FieldItem("name");
		name.FldCaption = "Customer";
		name.FldType = 202;
		name.FldSize = 50;
		name.FldAttribute = 0x8000000004L;
		name.FldReq = true;
		name.FldHtmlTag = "TEXTAREA";
		name.FldOrderBy = 1;
		name.FldOrder = "DESC";
		// The pair must exist before a relation is added to it; a relation for a missing pair is
		// ignored, as the master/detail test shows.
		agp.AddMasterDetail("orders", "items");
		agp.AddMasterDetailRelation("orders", "items", "id", "oid");
		// A custom script is keyed by type, code type, name, control, table and one more value,
		// here empty; the CRLF in the code must survive the file unchanged.
		agp.AddCustomScript("Table", "Client", "RowRendered", "list", "orders", "", "var a = 1;\r\nvar b = 2;");

		AGP agp2 = SaveAndLoad(agp);
		AGPProject p = agp2.Project;
		Assert.Equal("Shop", p.ProjName);
		Assert.Equal("My Shop", agp2.GetV("AppName"));
		// properties come back as JSON values
		Assert.Equal(7, Convert.ToInt32(agp2.GetV("MyCount")));
		Assert.Equal(2, p.DB.TableCount);
		AGPTable t = p.DB.TableItem("orders");
		Assert.Equal("Orders", t.TblCaption);
		Assert.Equal(20, t.TblRecPerPage);
		Assert.Equal("id", t.TblKey);
		// Field order survives the round trip.
		Assert.Equal(new[] { "id", "name", "created" }, t._Fields.ConvertAll(f => f.FldName));
		AGPField f2 = t.FieldItem("name");
		// FldSeq is 1-based: name is the second field added in Shop.
		Assert.Equal(2, f2.FldSeq);
		Assert.Equal("Customer", f2.FldCaption);
		Assert.Equal(202, f2.FldType);
		Assert.Equal(50, f2.FldSize);
		Assert.Equal(0x8000000004L, f2.FldAttribute);
		Assert.True(f2.FldReq);
		Assert.False(f2.FldIsPrimaryKey);
		Assert.Equal("TEXTAREA", f2.FldHtmlTag);
		Assert.Equal(1, f2.FldOrderBy);
		Assert.Equal("DESC", f2.FldOrder);
		// Set in Shop and not touched here, so this checks an unchanged flag also round-trips.
		Assert.True(t.FieldItem("id").FldAutoIncrement);
		// Assert.Single also fails if the relation were written or read twice.
		AGPRelation r = Assert.Single(p.MasterDetailItem("orders", "items").Relations);
		Assert.Equal("id", r.MasterField);
		Assert.Equal("oid", r.DetailField);
		Assert.Equal("var a = 1;\r\nvar b = 2;", agp2.GetCustomScript("Table", "Client", "RowRendered", "list", "orders", ""));
	}

	[Fact]
	public void FieldNamesThatAreNotIdentifiersKeepTheirParameterNameThroughSaveAndLoad()
	{
		AGP agp = Shop();
		AGPTable orders = agp.Project.DB.TableItem("orders");
		orders.AddField("unit price");
		// AddField derives the parameter name by replacing the space with an underscore.
		Assert.Equal("unit_price", orders.FieldItem("unit price").FldParm);
		AGPField f = SaveAndLoad(agp).Project.DB.TableItem("orders").FieldItem("unit price");
		Assert.Equal("unit_price", f.FldParm);
		// After the load, FldVar carries the same underscored name as FldParm.
		Assert.Equal("unit_price", f.FldVar);
	}

	[Fact]
	public void IsDirtyFollowsChangesAndIsClearedBySaveAndByLoad()
	{
		AGP agp = Shop();
		// A new project counts as changed before its first save.
		Assert.True(agp.IsDirty());
		string file = ProjectFile();
		agp.Save(file);
		Assert.False(agp.IsDirty());
		// Changing a single field property makes the project dirty again.
		agp.Project.DB.TableItem("items").FieldItem("sku").FldSize = 20;
		Assert.True(agp.IsDirty());
		agp.Save(file);
		Assert.False(agp.IsDirty());

		AGP agp2 = Host.Start();
		agp2.Load(file, false);
		// A freshly loaded project starts clean; the change below shows tracking also works after
		// Load.
		Assert.False(agp2.IsDirty());
		agp2.Project.DB.TableItem("items").FieldItem("sku").FldUploadPath = "files/";
		Assert.True(agp2.IsDirty());
	}

	[Fact]
	public void SaveToJsonFileWritesJsonThatNodeLoadsWithTableVariablesAsMenuUrls()
	{
		AGP agp = Shop();
		// A table and field whose names contain spaces, to see how the JSON export names them.
		agp.Project.DB.AddTable("order lines");
		agp.Project.DB.TableItem("order lines").AddField("line no");
		agp.Project.AddMenu(MenuText: "Lines", MenuUrl: "order lines");
		string file = Path.Combine(Host.TempDir(), "project.json");
		agp.SaveToJsonFile(file);
		Assert.True(string.IsNullOrEmpty(agp.ProjErr), agp.ProjErr);

		// Node loads the JSON with require and prints the third table's first field parameter, the
		// third menu's URL and the first table's first-field key flag. The expected "line_no
		// order_lines true" shows spaces become underscores in both places and the flag is written
		// as a JSON boolean. node must be on the PATH, or Process.Start throws.
		ProcessStartInfo psi = new ProcessStartInfo("node", "-e \"var p = require(process.argv[1]); "
			+ "console.log(p.DB.Tables[2].Fields[0].FldParm + ' ' + p.Menus[2].MenuUrl + ' ' + p.DB.Tables[0].Fields[0].FldIsPrimaryKey)\" \"" + file + "\"");
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = true;
		psi.RedirectStandardError = true;
		using (Process node = Process.Start(psi)) {
			string output = node.StandardOutput.ReadToEnd();
			string error = node.StandardError.ReadToEnd();
			node.WaitForExit();
			// Standard error becomes the failure message when node exits with a non-zero code.
			Assert.True(node.ExitCode == 0, error);
			Assert.Equal("line_no order_lines true", output.Trim());
		}
		// the project itself keeps the table name
		Assert.Equal("order lines", agp.Project.GetMenuItemById(3).MenuUrl);
	}

	[Fact]
	public void LoadConvertsAnOlderMajorVersionAndRefusesANewerOne()
	{
		AGP agp = Shop();
		string file = ProjectFile();
		agp.Save(file);
		string xml = File.ReadAllText(file);
		// The saved root carries Version="1.0.0"; the copies below only rewrite that attribute.
		Assert.Contains("Version=\"1.0.0\"", xml);

		string older = ProjectFile();
		File.WriteAllText(older, xml.Replace("Version=\"1.0.0\"", "Version=\"0.9.0\""));
		AGP agp2 = Host.Start();
		agp2.Load(older, false);
		Assert.True(string.IsNullOrEmpty(agp2.ProjErr), agp2.ProjErr);
		// After converting an older file, the project file name is no longer the older file, the
		// version is raised to 1.0.0 and the project is dirty, so the converted form is only
		// written by a later save.
		Assert.NotEqual(older, AGPVars.ProjectFileName);
		Assert.Equal("1.0.0", agp2.Project.Version);
		Assert.True(agp2.IsDirty());
		Assert.Equal(2, agp2.Project.DB.TableCount);

		string newer = ProjectFile();
		File.WriteAllText(newer, xml.Replace("Version=\"1.0.0\"", "Version=\"99.0.0\""));
		AGP agp3 = Host.Start();
		agp3.Load(newer, false);
		// A newer version stops the load with this exact message in ProjErr.
		Assert.Equal("Project file version (99.0.0) newer than software (1.0.0). Please check.", agp3.ProjErr);
	}

	[Fact]
	public void MasterDetailsAndTheirRelationsAreAddedAndDeleted()
	{
		AGP agp = Shop();
		AGPProject p = agp.Project;
		Assert.True(agp.AddMasterDetail("orders", "items"));
		// The reverse pair counts as a separate master/detail.
		Assert.True(agp.AddMasterDetail("items", "orders"));
		agp.AddMasterDetailRelation("orders", "items", "id", "oid");
		// Adding the same relation twice still leaves one entry, as the count of 2 below shows.
		agp.AddMasterDetailRelation("orders", "items", "id", "oid");
		agp.AddMasterDetailRelation("orders", "items", "name", "sku");
		// a relation of a pair that does not exist is ignored
		agp.AddMasterDetailRelation("orders", "nothing", "id", "oid");
		Assert.Equal(2, p.MasterDetailCount);
		Assert.Equal(2, p.MasterDetailItem("orders", "items").Relations.Count);

		agp.DeleteMasterDetailRelation("orders", "items", "name", "sku");
		Assert.Equal("id", Assert.Single(p.MasterDetailItem("orders", "items").Relations).MasterField);

		agp.DeleteMasterDetail("orders", "items");
		Assert.False(p.MasterDetailExist("orders", "items"));
		// Deleting the first pair renumbers the remaining one to Seq 1.
		Assert.Equal(1, p.MasterDetailItem("items", "orders").Seq);
	}

	[Fact]
	public void CustomScriptsAreAddedReadUpdatedAndDeleted()
	{
		AGP agp = Shop();
		Assert.True(agp.AddMasterDetail("orders", "items"));
		Assert.True(agp.AddCustomScript("Global", "Client", "Startup", "", "", "", "one"));
		Assert.True(agp.AddCustomScript("Table", "Client", "RowRendered", "list", "orders", "", "two"));
		// the script added is the current one; the current master/detail stays
		Assert.Equal("orders", agp.Project.curMasterTable);
		// The second script added gets Seq 2.
		Assert.Equal(2, agp.Project.curScriptSeq);
		// A script with an empty name is refused.
		Assert.False(agp.AddCustomScript("Table", "Client", "", "list", "orders", "", "no name"));
		// type, code type, name and control match in any case; the keys do not
		Assert.Equal("two", agp.GetCustomScript("table", "CLIENT", "rowrendered", "LIST", "orders", ""));
		// A missing script gives an empty string, not null.
		Assert.Equal(string.Empty, agp.GetCustomScript("Table", "Client", "RowRendered", "list", "Orders", ""));
		Assert.True(agp.UpdateCustomScript("Global", "Client", "Startup", "", "", "", "one more"));
		// Updating a script that does not exist returns false.
		Assert.False(agp.UpdateCustomScript("Global", "Client", "Shutdown", "", "", "", "x"));
		Assert.Equal("one more", agp.LoadCustomScriptCode("Global", "Client", "Startup", "", "", ""));

		Assert.True(agp.DeleteCustomScript("Global", "Client", "Startup", "", "", ""));
		// A second delete of the same script returns false.
		Assert.False(agp.DeleteCustomScript("Global", "Client", "Startup", "", "", ""));
		Assert.Equal(string.Empty, agp.LoadCustomScriptCode("Global", "Client", "Startup", "", "", ""));
		// After the delete, the remaining script is renumbered to Seq 1.
		Assert.Equal(1, agp.Project.ScriptItem("Table", "Client", "RowRendered", "list", "orders", "").Seq);
	}

	[Fact]
	public void TheCodeBaseGivesTheSourceOfKnownCode()
	{
		AGP agp = Shop();
		// The code base is read from codebase.xml in stubs/data, as Host.Start points the registry
		// there; the lookup ignores case.
		Assert.True(agp.CodeBaseExist("global", "client", "startup"));
		Assert.False(agp.CodeBaseExist("Global", "Client", "Shutdown"));
		// The stored code uses a bare "\n" line break, which comes back unchanged; unknown code
		// gives an empty string.
		Assert.Equal("// Runs when the app starts\nconsole.log(\"started\");", agp.LoadCodeBase("Global", "Client", "Startup"));
		Assert.Equal(string.Empty, agp.LoadCodeBase("Global", "Client", "Shutdown"));
	}

	/// <summary>
	/// Menu ids are ints here, while GetMenuPhrase takes the id as a string.
	/// </summary>
	static AGPLanguage.AGMenuPhrase MenuPhrase(string lang, int menuId, string attr, string phrase)
	{
		AGPLanguage.AGMenuPhrase m = new AGPLanguage.AGMenuPhrase();
		m.LanguageId = lang;
		m.MenuId = menuId;
		m.MenuAttribute = attr;
		m.Phrase = phrase;
		return m;
	}

	[Fact]
	public void LanguagePhrasesSavedToAFileComeBackAndAreFoundByLanguage()
	{
		AGP agp = Shop();
		AGPProject p = agp.Project;
		AGPLanguage.AGProjectPhrase pp = new AGPLanguage.AGProjectPhrase();
		pp.LanguageId = "fr";
		pp.ProjectAttribute = "BodyTitle";
		pp.Phrase = "Boutique";
		// Phrases are added straight to the project's lists rather than through Language.
		p.ProjectPhrases.Add(pp);
		p.MenuPhrases.Add(MenuPhrase("fr", 12, "MenuText", "Commandes"));
		p.MenuPhrases.Add(MenuPhrase("de", 12, "MenuText", "Bestellungen"));
		AGPLanguage.AGTablePhrase tp = new AGPLanguage.AGTablePhrase();
		tp.LanguageId = "fr";
		tp.TableName = "orders";
		tp.TableAttribute = "TblCaption";
		tp.Phrase = "Commandes";
		p.TablePhrases.Add(tp);
		AGPLanguage.AGFieldPhrase fp = new AGPLanguage.AGFieldPhrase();
		fp.LanguageId = "fr";
		fp.TableName = "orders";
		fp.FieldName = "name";
		fp.FieldAttribute = "FldCaption";
		fp.Phrase = "Nom";
		p.FieldPhrases.Add(fp);
		string file = Path.Combine(Host.TempDir(), "phrases.xml");
		Assert.True(agp.SaveLanguagePhrasesToFile(file));

		AGP agp2 = Host.Start();
		// The phrases load into a project with another name, so they are not tied to the project
		// they were saved from.
		agp2.AddProj("Other");
		Assert.True(agp2.LoadLanguagePhrasesFromFile(file));
		AGPLanguage lang = agp2.Project.Language;
		Assert.Equal("Boutique", lang.GetProjectPhrase("fr", "BodyTitle"));
		Assert.Equal("Commandes", lang.GetMenuPhrase("fr", "12", "MenuText"));
		Assert.Equal("Bestellungen", lang.GetMenuPhrase("de", "12", "MenuText"));
		Assert.Equal("Commandes", lang.GetTablePhrase("fr", "orders", "TblCaption"));
		Assert.Equal("Nom", lang.GetFieldPhrase("fr", "orders", "name", "FldCaption"));
		// Lookups with no match, such as the missing German field phrase, return an empty string.
		Assert.Equal(string.Empty, lang.GetFieldPhrase("de", "orders", "name", "FldCaption"));
		Assert.Equal(string.Empty, lang.GetProjectPhrase("fr", "FooterText"));
	}

	[Fact]
	public void LanguageFilesAreKnownByTheirFileNameQuotedOrNot()
	{
		// No AddProj: agp.Project.Language can be used straight after Host.Start.
		AGP agp = Host.Start();
		string dir = Host.TempDir();
		File.WriteAllText(Path.Combine(dir, "french.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n"
			+ "<ew-language id=\"fr\" desc=\"Français\"><global><phrase id=\"Add\" value=\"Ajouter\"/></global></ew-language>");
		// This file lacks the id attribute, so Load refuses it.
		File.WriteAllText(Path.Combine(dir, "broken.xml"), "<ew-language desc=\"no id\"/>");
		AGPLanguage lang = agp.Project.Language;
		// the engine joins folder and file with a backslash
		Assert.True(lang.Load(dir + "\\french.xml"));
		Assert.False(lang.Load(dir + "\\broken.xml"));
		Assert.False(lang.Load(dir + "\\missing.xml"));
		Assert.Equal("fr", lang.GetFileId("french.xml"));
		// GetFileId ignores spaces and quotes around the file name.
		Assert.Equal("fr", lang.GetFileId(" \"french.xml\""));
		Assert.Equal("Français", lang.GetFileDesc("french.xml"));
		// A file that failed to load is not known afterwards.
		Assert.Equal(string.Empty, lang.GetFileId("broken.xml"));
		// ResetFiles forgets every loaded language file.
		lang.ResetFiles();
		Assert.Equal(string.Empty, lang.GetFileId("french.xml"));
	}

	[Fact]
	public void MenusAddedChangedAndDeletedSurviveSaveAndLoad()
	{
		AGP agp = Shop();
		AGPProject p = agp.Project;
		// Explicit ids: 10 is a group, and 11 and 12 are its children.
		Assert.True(p.AddMenu(MenuId: 10, MenuText: "Links", MenuGroup: true, MenuCustomUrl: true));
		Assert.True(p.AddMenu(MenuId: 11, MenuText: "Home", MenuParentId: 10, MenuCustomUrl: true, MenuExtUrl: "index.html", MenuDisplayOrder: 2));
		Assert.True(p.AddMenu(MenuId: 12, MenuText: "Help", MenuParentId: 10, MenuCustomUrl: true, MenuExtUrl: "help.html"));
		// a second table menu for the same table is refused
		Assert.False(p.AddMenu(MenuText: "again", MenuUrl: "orders"));
		// The assertions after the reload show where these values land: text "Help!", URL
		// "help2.html", display order 3, hidden, and icon class "fa-help".
		Assert.True(p.ChangeMenu(12, "Help!", 10, false, "", "help2.html", 1, "", "", true, 1, false, 3, "fa-help"));
		p.MenuPhrases.Add(MenuPhrase("fr", 10, "MenuText", "Liens"));
		p.MenuPhrases.Add(MenuPhrase("fr", 12, "MenuText", "Aide"));
		// deleting a menu drops its phrases and makes its children roots
		Assert.True(p.DeleteMenu(10));
		Assert.Equal(string.Empty, p.Language.GetMenuPhrase("fr", "10", "MenuText"));

		AGPProject p2 = SaveAndLoad(agp).Project;
		// Shop's two table menus plus 10, 11 and 12 make 5; deleting 10 leaves 4.
		Assert.Equal(4, p2.MenuCount);
		Assert.False(p2.MenuHasId(10));
		Assert.Equal("Aide", p2.Language.GetMenuPhrase("fr", "12", "MenuText"));
		AGPMenu help = p2.GetMenuItemById(12);
		Assert.Equal("Help!", help.MenuText);
		// With its parent deleted, the menu's parent id becomes -1.
		Assert.Equal(-1, help.MenuParentId);
		Assert.Equal("help2.html", help.MenuExtUrl);
		Assert.Equal(1, help.MenuAnonymous);
		Assert.True(help.MenuCustomUrl);
		Assert.False(help.MenuShow);
		Assert.Equal(3, help.MenuDisplayOrder);
		Assert.Equal("fa-help", help.MenuIconClass);
		Assert.Equal("orders", p2.GetMenuItemByTableName("", "orders").MenuText);
		// a menu whose parent is not there is kept by the sort
		Assert.True(p2.AddMenu(MenuId: 20, MenuText: "Orphan", MenuParentId: 99, MenuCustomUrl: true));
		p2.SortMenu();
		Assert.True(p2.MenuHasId(20));
	}

	[Fact]
	public void ExtensionsAndTheirSettingsSurviveSaveAndLoadWithUnknownAttributesRead()
	{
		AGP agp = Shop();
		AGPProject p = agp.Project;
		Assert.True(p.AddExtension("Charts"));
		Assert.True(p.AddExtension("Maps"));
		// Old is added only to be deleted, to check the remaining extensions' order afterwards.
		Assert.True(p.AddExtension("Old"));
		AGPExtension charts = p.ExtensionItem("Charts");
		charts.Enabled = true;
		charts.Template = "charts.zip";
		// SetProperty takes the property list by ref and sets Theme in it.
		charts.Project.ExtProperties.SetProperty(ref charts.Project.Properties, "Theme", "dark");
		AGPExtTable et = new AGPExtTable();
		et.Name = "orders";
		AGPExtField ef = new AGPExtField();
		ef.Name = "name";
		ef.ExtProperties.SetProperty(ref ef.Properties, "Width", "200");
		et.Fields.Add(ef);
		charts.Tables.Add(et);
		Assert.True(p.DeleteExtension("Old"));
		string file = ProjectFile();
		agp.Save(file);
		// an older file keeps extension settings as attributes of the extension's elements
		File.WriteAllText(file, Regex.Replace(File.ReadAllText(file),
			"(<Extension Name=\"Maps\"[^>]*>\\s*)<Project>\\s*<Properties><!\\[CDATA\\[\\[\\]\\]\\]></Properties>\\s*</Project>",
			"$1<Project Legend=\"bottom\" />"));

		// The pattern expects Maps to be saved with an empty JSON array in a CDATA Properties
		// block; if the saved form differs, nothing is replaced and the Legend assertion fails.
		AGP agp2 = Host.Start();
		agp2.Load(file, false);
		Assert.True(string.IsNullOrEmpty(agp2.ProjErr), agp2.ProjErr);
		AGPProject p2 = agp2.Project;
		// Old was deleted before the save, leaving 2.
		Assert.Equal(2, p2.ExtensionCount);
		AGPExtension c2 = p2.ExtensionItem("Charts");
		Assert.True(c2.Enabled);
		Assert.Equal("charts.zip", c2.Template);
		// Seq follows the order of the remaining extensions: Charts 1, Maps 2.
		Assert.Equal(1, c2.Seq);
		Assert.Equal(2, p2.ExtensionItem("Maps").Seq);
		Assert.Equal("dark", c2.Project.Properties.Find(x => x.Id == "Theme").Value);
		// The attribute of the older form is read back as a property named Legend.
		Assert.Equal("bottom", p2.ExtensionItem("Maps").Project.Properties.Find(x => x.Id == "Legend").Value);
		// Reading that attribute sets the static LoadExtensionException flag.
		Assert.True(AGPVars.LoadExtensionException);
		Assert.Equal("200", c2.Tables[0].Fields[0].Properties.Find(x => x.Id == "Width").Value);
	}

	[Fact]
	public void AppSettingsAddedChangedAndDeletedSurviveSaveAndLoad()
	{
		AGP agp = Shop();
		AGPProject p = agp.Project;
		Assert.True(p.AddAppSetting("theme", "Theme", "select", "light|dark", "light", "", ""));
		Assert.True(p.AddAppSetting("sound", "Sound", "checkbox", "", "1", "", ""));
		// An app setting with an id that already exists is refused.
		Assert.False(p.AddAppSetting("theme", "Theme again", "text", "", "", "", ""));
		p.AppSettingItem("theme").AppSettingDefaultValue = "dark";
		Assert.True(p.DeleteAppSetting("sound"));

		AGPProject p2 = SaveAndLoad(agp).Project;
		// Single, because sound was deleted before the save.
		AGPAppSetting s = Assert.Single(p2.AppSettings);
		Assert.Equal("theme", s.AppSettingID);
		Assert.Equal("select", s.AppSettingType);
		Assert.Equal("light|dark", s.AppSettingValues);
		Assert.Equal("dark", s.AppSettingDefaultValue);
	}

	[Fact]
	public void FieldsLoadedFromTheDatabaseTakeTheirFactsAndTheDefaultsOfTheirType()
	{
		// The Field key is ProjectKey with "Project" swapped for "Field"; its FldUploadPath value
		// becomes the upload path of fields loaded afterwards.
		Host.SetReg(Host.ProjectKey.Replace("Project", "Field"), "FldUploadPath", "uploads/");
		try {
			AGP agp = Host.Start();
			agp.AddProj("Shop");
			// The table is built by hand as ewSQL would describe it; Column takes name, type,
			// nullable, key and auto-increment.
			ewsqlx2.ewSQLTable tbl = new ewsqlx2.ewSQLTable();
			tbl.Name = "orders";
			tbl.TableType = "TABLE";
			tbl.Fields.Add(Host.Column("id", 3, false, true, true));
			ewsqlx2.ewSQLField name = Host.Column("customer_name", 202);
			name.Size = 50;
			name.TypeName = "VARCHAR";
			name.QuoteS = "'";
			name.QuoteE = "'";
			tbl.Fields.Add(name);
			tbl.Fields.Add(Host.Column("note", 203, false));
			tbl.Fields.Add(Host.Column("paid", 11));
			tbl.Fields.Add(Host.Column("photo", 205));
			tbl.Fields.Add(Host.Column("shape", 136));
			agp.Project.DB.AddTable("orders");
			AGPTable t = agp.Project.DB.TableItem("orders");
			t.Load_ewDB(tbl);

			Assert.Equal("id", t.TblKey);
			AGPField id = t.FieldItem("id");
			Assert.Equal(0x8000L, id.FldAttribute);
			Assert.True(id.FldReq);
			Assert.True(id.FldView);
			// The id column, a non-null auto-increment key, is shown but not in add or edit forms,
			// and searches with "=".
			Assert.False(id.FldAdd);
			Assert.False(id.FldEdit);
			Assert.Equal("=", id.FldSrchOpr);
			Assert.Equal("TEXT", id.FldHtmlTag);

			AGPField n = t.FieldItem("customer_name");
			Assert.Equal(0x4L | 0x20L | 0x40L, n.FldAttribute);
			// The caption is the column name with the underscore turned into a space.
			Assert.Equal("customer name", n.FldCaption);
			Assert.Equal("VARCHAR", n.FldTypeName);
			Assert.Equal(50, n.FldSize);
			Assert.Equal("'", n.FldQuoteS);
			// Zero-length strings are allowed for the nullable text column; note, which is not
			// nullable, below does not allow them.
			Assert.True(n.FldZeroLen);
			Assert.True(n.FldAdd);
			Assert.Equal("LIKE", n.FldSrchOpr);
			Assert.Equal("uploads/", n.FldUploadPath);

			AGPField note = t.FieldItem("note");
			Assert.Equal(0x4L | 0x80L, note.FldAttribute);
			Assert.False(note.FldZeroLen);
			Assert.Equal("TEXTAREA", note.FldHtmlTag);
			Assert.Equal("CHECKBOX", t.FieldItem("paid").FldHtmlTag);
			Assert.Equal("FILE", t.FieldItem("photo").FldHtmlTag);
			Assert.Equal(0x4L | 0x20L | 0x40L | 0x80L, t.FieldItem("photo").FldAttribute);

			AGPField shape = t.FieldItem("shape");
			// A column of type 136 is marked unsupported, and is neither generated nor shown.
			Assert.False(shape.FldSupport);
			Assert.False(shape.FldGenerate);
			Assert.False(shape.FldView);
		}
		finally {
			using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Host.ProjectKey.Replace("Project", "Field")))
				k.DeleteValue("FldUploadPath", false);
		}
	}
}
