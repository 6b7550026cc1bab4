/*
 * Generates an app end to end on a small SQLite shop database. Each test zips a copy of the
 * template, edited first if needed, and ShopProject builds a project on it. The test then calls
 * GenCheck to validate the project and name the output files, GenScript to write a Node script
 * into the cache folder, and RunCacheScript to run that script, and finally checks the files
 * written under the destination's www folder. Every folder the tests make is recorded in m_Folders
 * and deleted in Dispose. This includes each template's unzip folder under the user's documents.
 * Failures are read from Project.ProjErr after GenCheck returns 0 or GenScript returns an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DORLERO;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Generating the app as the host does it: GenCheck, GenScript, RunCacheScript, with the
/// template of stubs/data zipped and a SQLite database made here.
/// </summary>
public class GenerateTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so this list holds only the folders of the test
	/// that is running.
	/// </summary>
	private List<string> m_Folders = new List<string>();

	public void Dispose()
	{
		foreach (string dir in m_Folders) {
			// The existence check is needed because a template unzip folder is recorded before the
			// engine creates it, and a test may stop before it does.
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
		}
	}

	private string TempDir()
	{
		string dir = Host.TempDir();
		m_Folders.Add(dir);
		return dir;
	}

	/// <summary>
	/// Zips a copy of the template, changed first by change. Each zip has its own name, and so
	/// its own folder under ~/DBAppMaker/Templates.
	/// </summary>
	private string ZipTemplate(Action<string> change = null)
	{
		string dir = TempDir();
		string tmpl = Path.Combine(dir, "template");
		CopyFolder(Host.Data("template"), tmpl);
		if (change != null) change(tmpl);
		// The random name gives each test a fresh unzip folder, so it never reuses one left behind
		// by another test.
		string name = "tmpl" + Guid.NewGuid().ToString("N").Substring(0, 12);
		m_Folders.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DBAppMaker", "Templates", name));
		string zip = Path.Combine(dir, name + ".zip");
		ZipFile.CreateFromDirectory(tmpl, zip);
		return zip;
	}

	private static void CopyFolder(string from, string to)
	{
		Directory.CreateDirectory(to);
		// File.Copy throws if the target exists; the target folder here is always newly made, so
		// it does not.
		foreach (string file in Directory.GetFiles(from))
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		foreach (string dir in Directory.GetDirectories(from))
			CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
	}

	/// <summary>
	/// A SQLite file with two tables.
	/// </summary>
	private string CreateShopDb()
	{
		string path = Path.Combine(TempDir(), "shop.db");
		// orders has three columns and two rows, and products has two columns and one row. The
		// tests below assert these counts and values.
		Host.Sqlite(path,
			"CREATE TABLE orders (id INTEGER PRIMARY KEY, customer VARCHAR(50), amount DOUBLE)",
			"INSERT INTO orders VALUES (1, 'Ann', 12.5)",
			"INSERT INTO orders VALUES (2, 'Bob', 7.25)",
			"CREATE TABLE products (id INTEGER PRIMARY KEY, name VARCHAR(50))",
			"INSERT INTO products VALUES (1, 'Tea')");
		return path;
	}

	/// <summary>
	/// A project named Shop on the SQLite database, generating the given template into a new
	/// folder.
	/// </summary>
	private AGP ShopProject(string zip)
	{
		AGP agp = Host.Start();
		agp.AddProj("Shop");
		agp.LoadDB("shop", "SQLITE", "", CreateShopDb(), false, "", "", "", "", "", "", "", "", "", "");
		// The load is checked here so that a later failure cannot come from the database.
		Assert.Equal(string.Empty, agp.Project.ProjErr);
		agp.Project.Template = zip;
		agp.Project.Destination = Path.Combine(TempDir(), "app");
		agp.Project.DefaultLanguageFile = "english.xml";
		return agp;
	}

	private static string NodePath(string path)
	{
		// Backslashes become forward slashes before a path from the engine is passed to node or
		// opened as a file.
		return path.Replace('\\', '/');
	}

	[Fact]
	public void GenCheckReturnsTheCountWithNoError()
	{
		// an output name with placeholders of project properties that are not set
		AGP agp = ShopProject(ZipTemplate(tmpl => {
			string file = Path.Combine(tmpl, "control.xml");
			// Inserting before the closing root tag adds the new control as the last one.
			File.WriteAllText(file, File.ReadAllText(file).Replace("</DBAppMaker>", "<control id=\"notice\" type=\"other\" ifiles=\"notice.html\" ofile=\"notice{JavaScripts}{PROJ.StyleSheets}\" oext=\"html\" ofolderid=\"_www\"/></DBAppMaker>"));
		}));
		int count = agp.GenCheck();
		Assert.Equal(string.Empty, agp.Project.ProjErr);
		Assert.True(count > 0);
		// the generate lists name the files to come
		Assert.Equal("index.html", agp.Project.ControlList.Item("index").ItemFn);
		Assert.Equal("notice.html", agp.Project.ControlList.Item("notice").ItemFn);
		Assert.Equal("orderslist.html", agp.Project.DB.TableItem("orders").ControlList.Item("list").ItemFn);
		Assert.Equal("orders.json", agp.Project.DB.TableItem("orders").ControlList.Item("jsdata").ItemFn);
		// The language id en is derived from the default language file english.xml.
		Assert.Equal("en", agp.Project.LanguageIds);
	}

	[Fact]
	public void GenScriptReturnsAScriptThatNodeRuns()
	{
		AGP agp = ShopProject(ZipTemplate());
		agp.GenCheck();
		string script = agp.GenScript();
		Assert.Equal(string.Empty, agp.Project.ProjErr);
		// the status window shows the log it was given
		Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Visible && f.Controls[0].Text.Contains("Validating control.xml..."));
		Assert.EndsWith("shop.js", script);
		Assert.True(File.Exists(script));
		string text = File.ReadAllText(script);
		Assert.Contains("require('./dbappmaker.js');", text);
		Assert.Contains("global.index = require('./index.js');", text);
		Assert.Contains("global.list = require('./list.js');", text);
		Assert.EndsWith("generateAllFiles();\r\n", text);

		// Standard error is read asynchronously while standard output is read to its end. Because
		// both are drained at once, neither pipe can fill up and stall node before it exits.
		ProcessStartInfo psi = new ProcessStartInfo("node", "\"" + NodePath(script) + "\"");
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = true;
		psi.RedirectStandardError = true;
		using (Process p = Process.Start(psi)) {
			string error = string.Empty;
			p.ErrorDataReceived += (s, e) => { if (e.Data != null) error += e.Data + "\n"; };
			p.BeginErrorReadLine();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			// Node must print nothing on standard error and exit with 0.
			Assert.Equal(string.Empty, error);
			Assert.Equal(0, p.ExitCode);
			Assert.Contains("Generating index.html...", output);
			Assert.Contains("Generating orderslist.html...", output);
		}
	}

	[Fact]
	public void RunCacheScriptWritesPagesDataAndLanguage()
	{
		// on a system that writes numbers with a decimal comma, with project, table and field
		// phrases in the language file
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		// With de-DE as the current culture, numbers would be written with a decimal comma. The
		// culture and the three registry values are restored in finally so that no other test sees
		// them.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		Host.SetReg(Host.General, "LanguageProjectAttributes", "BodyTitle,JavaScripts");
		Host.SetReg(Host.General, "LanguageTableAttributes", "TblCaption");
		Host.SetReg(Host.General, "LanguageFieldAttributes", "FldCaption");
		try {
			RunCacheScript();
		}
		finally {
			Thread.CurrentThread.CurrentCulture = culture;
			using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Host.General)) {
				// Passing false makes DeleteValue skip a value that is missing instead of
				// throwing.
				k.DeleteValue("LanguageProjectAttributes", false);
				k.DeleteValue("LanguageTableAttributes", false);
				k.DeleteValue("LanguageFieldAttributes", false);
			}
		}
	}

	private void RunCacheScript()
	{
		// with a batch control, whose file the batch script writes to the cache folder
		AGP agp = ShopProject(ZipTemplate(tmpl => {
			string file = Path.Combine(tmpl, "control.xml");
			// The batch control's file holds only an expression block. It lists every table's
			// TblVar joined by commas, and its output lands in the cache folder as pages.txt.
			File.WriteAllText(file, File.ReadAllText(file).Replace("</DBAppMaker>", "<control id=\"pages\" type=\"batch\" ifiles=\"pages.txt\" ofile=\"pages\" oext=\"txt\"/></DBAppMaker>"));
			File.WriteAllText(Path.Combine(tmpl, "pages.txt"), "<!--##=DB.Tables.map(function (t) { return t.TblVar; }).join(\",\")##-->");
		}));
		agp.Project.BodyTitle = "My Shop";
		// the last field has no phrase
		agp.Project.DB.TableItem("orders").FieldItem("amount").FldCaption = string.Empty;
		agp.GenCheck();
		// The cache folder is the folder that holds the generated script.
		string cache = Path.GetDirectoryName(NodePath(agp.GenScript()));
		agp.RunCacheScript();
		Assert.Equal("orders,products", File.ReadAllText(Path.Combine(cache, "pages.txt")));
		string www = Path.Combine(agp.Project.Destination, "www");

		// the home page: its key sessions, the header session they include, and at the end the
		// file of the include session, with script and expression blocks evaluated
		string index = File.ReadAllText(Path.Combine(www, "index.html"));
		Assert.StartsWith("<!DOCTYPE html>", index);
		Assert.Contains("<title>Shop</title>", index);
		Assert.Contains("<header><h1>Shop</h1></header>", index);
		Assert.Contains("<p>Tables: 2</p>", index);
		Assert.Contains("<li>orders (3 fields)</li>", index);
		Assert.Contains("<li>products (2 fields)</li>", index);
		Assert.Contains("<footer>Made with DB AppMaker</footer>", index);
		// The footer comes from the include session and must land before the closing body tag.
		Assert.True(index.IndexOf("<footer>") < index.IndexOf("</body>"));
		Assert.DoesNotContain("<!--##", index);

		// one page per table; the field list stands on its own line, so each line it adds keeps
		// the indentation of that line
		string list = File.ReadAllText(Path.Combine(www, "orderslist.html"));
		Assert.Contains("<title>orders - Shop</title>", list);
		Assert.Contains("data-src=\"data/orders.json\" data-control=\"list\"", list);
		// The field list's block stands on a line indented by three tabs, so each header row it
		// adds starts with CR LF and the same three tabs.
		Assert.Contains("<tr>\r\n\t\t\t<th>id</th>\r\n\t\t\t<th>customer</th>\r\n\t\t\t<th>amount</th>\r\n\t\t</tr>", list);
		Assert.Contains("<title>products - Shop</title>", File.ReadAllText(Path.Combine(www, "productslist.html")));

		// one data file per table, holding its rows
		JArray orders = JArray.Parse(File.ReadAllText(Path.Combine(www, "data", "orders.json")));
		Assert.Equal(2, orders.Count);
		Assert.Equal("Ann", (string)orders[0]["customer"]);
		// Reading 7.25 back shows the number was written with a decimal point even under de-DE.
		Assert.Equal(7.25, (double)orders[1]["amount"]);
		JArray products = JArray.Parse(File.ReadAllText(Path.Combine(www, "data", "products.json")));
		Assert.Equal("Tea", (string)products[0]["name"]);

		// the language file, under the name the project gives it
		string name = (string)JObject.Parse(agp.Project.LanguageJson)["en"]["file"];
		string text = File.ReadAllText(Path.Combine(www, "lang", name));
		// no comma before a closing brace, which JSON.parse refuses
		Assert.DoesNotMatch(",\\s*}", text);
		JObject lang = JObject.Parse(text);
		Assert.Equal("en", (string)lang["__id"]);
		Assert.Equal("No records found", (string)lang["NoRecord"]);
		Assert.Equal("My Shop", (string)lang["project"]["BodyTitle"]);
		Assert.Equal("customer", (string)lang["__tables"]["orders"]["fields"]["customer"]["caption"]);
		Assert.Null(lang["__tables"]["orders"]["fields"]["amount"]);
	}

	[Fact]
	public void PagesAreNamedAsTheEngineListsThem()
	{
		AGP agp = ShopProject(ZipTemplate());
		// With the infix type and the separator _, the list page of orders is named
		// orders_list.html.
		agp.Project.OutputNameType = "infix";
		agp.Project.OutputNameExt = "_";
		agp.GenCheck();
		string name = agp.Project.DB.TableItem("orders").ControlList.Item("list").ItemFn;
		Assert.Equal("orders_list.html", name);
		// the pages switched off are not written
		agp.Project.ControlList.Item("index").ItemGen = false;
		agp.Project.DB.TableItem("products").ControlList.Item("list").ItemGen = false;
		// GenScript still returns a script when some pages are switched off; only those pages are
		// skipped when it runs.
		Assert.NotEqual(string.Empty, agp.GenScript());
		agp.RunCacheScript();
		Assert.True(File.Exists(Path.Combine(agp.Project.Destination, "www", name)));
		Assert.False(File.Exists(Path.Combine(agp.Project.Destination, "www", "products_list.html")));
		Assert.False(File.Exists(Path.Combine(agp.Project.Destination, "www", "index.html")));
	}

	[Fact]
	public void AnEditedPageWithoutSessionsIsMadeAgain()
	{
		// the page is made of two files, listed with a space after the comma, and two template
		// files include each other; the home page is made again when only its include changed
		AGP agp = ShopProject(ZipTemplate(tmpl => {
			string file = Path.Combine(tmpl, "control.xml");
			File.WriteAllText(file, File.ReadAllText(file).Replace("ifiles=\"list.html\"", "ifiles=\"notice.html, list.html\""));
			File.AppendAllText(Path.Combine(tmpl, "common.html"), "<!--##session nav##-->\n<!--##include index.html/foot##-->\n<!--##/session##-->\n");
		}));
		agp.GenCheck();
		agp.GenScript();
		// the next generation keeps the unzipped template, where the page is edited
		File.AppendAllText(NodePath(Path.Combine(AGPVars.TemplateFolder, "list.html")), "<p>edited</p>");
		string common = NodePath(Path.Combine(AGPVars.TemplateFolder, "common.html"));
		// index.html takes its header from common.html, so this change alone must cause the home
		// page to be made again.
		File.WriteAllText(common, File.ReadAllText(common).Replace("<header>", "<header class=\"top\">"));
		agp.GenCheck();
		Assert.NotEqual(string.Empty, agp.GenScript());
		agp.RunCacheScript();
		string page = File.ReadAllText(Path.Combine(agp.Project.Destination, "www", "orderslist.html"));
		Assert.Contains("<footer>Made with DB AppMaker</footer>", page);
		// list.html is the last of the page's two files, so the edited text ends the page.
		Assert.EndsWith("<p>edited</p>", page);
		Assert.Contains("<header class=\"top\">", File.ReadAllText(Path.Combine(agp.Project.Destination, "www", "index.html")));
	}

	[Fact]
	public void ATableThatFailsValidationIsDisabledWhenTheUserGoesOn()
	{
		AGP agp = ShopProject(ZipTemplate());
		// Dropping products makes its validation fail, which makes GenCheck ask the user whether
		// to go on.
		Host.Sqlite(agp.Project.DB.DBPhyPath, "DROP TABLE products");
		int asked = 0;
		// A Windows Forms timer ticks on the UI thread while the message box's modal loop runs
		// inside GenCheck, so its handler can answer the box.
		using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer()) {
			answer.Interval = 100;
			answer.Tick += (s, e) => {
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()) {
					asked++;
					// Setting DialogResult on a modal form closes it and returns Yes to the
					// engine.
					f.DialogResult = DialogResult.Yes;
				}
			};
			answer.Start();
			Assert.True(agp.GenCheck() > 0);
		}
		Assert.Equal(1, asked);
		Assert.Equal(string.Empty, agp.Project.ProjErr);
		Assert.False(agp.Project.DB.TableItem("products").TblGen);
		Assert.True(agp.Project.DB.TableItem("orders").TblGen);
	}

	[Fact]
	public void AnImageResizedInPlaceTwiceTakesTheNewSize()
	{
		string file = Path.Combine(TempDir(), "icon.png");
		using (Bitmap bmp = new Bitmap(80, 40))
			bmp.Save(file, ImageFormat.Png);
		// The same file is both source and target, twice: 80x40 to 20x20, then to 10x10. The
		// second call must read the size the first one wrote.
		AGPVars.ResizeAndCropImage(file, file, "20", "20", false);
		AGPVars.ResizeAndCropImage(file, file, "10", "10", false);
		using (FileStream fs = File.OpenRead(file))
		using (Image img = Image.FromStream(fs)) {
			Assert.Equal(10, img.Width);
			Assert.Equal(10, img.Height);
		}
	}

	[Fact]
	public void GenCheckWithoutDestinationStops()
	{
		AGP agp = ShopProject(ZipTemplate());
		agp.Project.Destination = string.Empty;
		// An empty destination makes GenCheck return 0 with this message.
		Assert.Equal(0, agp.GenCheck());
		Assert.Equal("Destination folder is empty. Please check.", agp.Project.ProjErr);
	}

	[Fact]
	public void GenCheckWithTemplateWithoutControlFileStops()
	{
		// The template has no control.xml, so GenCheck stops with a message that names the file.
		AGP agp = ShopProject(ZipTemplate(tmpl => File.Delete(Path.Combine(tmpl, "control.xml"))));
		Assert.Equal(0, agp.GenCheck());
		Assert.StartsWith("Load control file failed.", agp.Project.ProjErr);
		Assert.Contains("control.xml", agp.Project.ProjErr);
	}

	[Fact]
	public void UnclosedBlockStopsGenScript()
	{
		// The error gives the template file and a line number counted in its own lines, so the 16
		// moves if list.html changes.
		AGP agp = ShopProject(ZipTemplate(tmpl => File.AppendAllText(Path.Combine(tmpl, "list.html"), "<p><!--##=TABLE.TblName</p>\n")));
		Assert.NotEqual(0, agp.GenCheck());
		Assert.Equal(string.Empty, agp.GenScript());
		Assert.Equal("list.html: Unclosed block at line 16: <!--##=TABLE.TblName</p>", agp.Project.ProjErr);
	}

	/// <summary>
	/// One case includes a session that does not exist; the other makes index.html's body session
	/// include itself.
	/// </summary>
	[Theory]
	[InlineData("common.html/menu", "Session \"menu\" not found in template file \"common.html\".")]
	[InlineData("index.html/body", "Session \"body\" of template file \"index.html\" includes itself.")]
	public void BadIncludeStopsGenScript(string include, string error)
	{
		AGP agp = ShopProject(ZipTemplate(tmpl => {
			string file = Path.Combine(tmpl, "index.html");
			File.WriteAllText(file, File.ReadAllText(file).Replace("common.html/header", include));
		}));
		Assert.NotEqual(0, agp.GenCheck());
		Assert.Equal(string.Empty, agp.GenScript());
		Assert.Equal("index.html: " + error, agp.Project.ProjErr);
	}

	[Fact]
	public void ParserSplitsBlocks()
	{
		AGP agp = Host.Start();
		// ProjErr is cleared first because the parser reports its errors there.
		agp.Project.ProjErr = string.Empty;
		AGPParser ps = new AGPParser();
		// The session markers make no blocks of their own, so eight blocks remain, numbered from
		// 1. The expression on its own line becomes FunctionIndent with its tab as BlockIndent,
		// and the CR LF before it is left out of the block before.
		ps.Parse("<ul>\r\n\t<!--##=items()##-->\r\n</ul><!--##session x##--><!--## var a = 1; ##--><b><!--##=a##--></b><!--##@Save##--><!--##/session##-->");
		Assert.Equal(string.Empty, agp.Project.ProjErr);
		Assert.Equal(8, ps.Count);
		// Setting BlockID picks the block that BlockType, BlockValue, BlockName and BlockIndent
		// then read.
		ps.BlockID = 1;
		Assert.Equal(AGPParser.AGBlockType.Content, ps.BlockType);
		Assert.Equal("<ul>", ps.BlockValue);
		ps.BlockID = 2;
		Assert.Equal(AGPParser.AGBlockType.FunctionIndent, ps.BlockType);
		Assert.Equal("items()", ps.BlockName);
		Assert.Equal("\t", ps.BlockIndent);
		ps.BlockID = 3;
		Assert.Equal("\r\n</ul>", ps.BlockValue);
		ps.BlockID = 4;
		Assert.Equal(AGPParser.AGBlockType.Script, ps.BlockType);
		Assert.Equal("var a = 1;", ps.BlockValue);
		ps.BlockID = 6;
		Assert.Equal(AGPParser.AGBlockType.Function, ps.BlockType);
		Assert.Equal("a", ps.BlockName);
		ps.BlockID = 7;
		Assert.Equal("</b>", ps.BlockValue);
		ps.BlockID = 8;
		Assert.Equal(AGPParser.AGBlockType.Language, ps.BlockType);
		Assert.Equal("Save", ps.BlockName);
	}
}
