/*
 * Tests the engine's project-wide services: the folders made at start, registry defaults, creating
 * and deleting projects, reading and writing properties by name, the trace, registry access,
 * search operators by field type and the status window. Registry values are set through Host
 * before Host.Start, because the project takes its defaults from the registry as the engine
 * starts.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DORLERO;
using Microsoft.Win32;
using Xunit;

public class EngineTests
{
	[Fact]
	public void StartCreatesFoldersAndAProjectWithRegistryDefaults()
	{
		Host.SetReg(Host.ProjectKey, "AutoBrowseURL", "http://localhost/app");
		AGP agp = Host.Start();
		string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DBAppMaker");
		Assert.True(Directory.Exists(Path.Combine(root, "Backup")));
		Assert.True(Directory.Exists(Path.Combine(root, "Report")));
		Assert.Equal("http://localhost/app", agp.Project.AutoBrowseURL);
		Assert.Equal(2, agp.Project.PagerStyle);
		Assert.StartsWith("{", agp.Project.ProjID);
		Assert.Equal("1.0.0", agp.Project.Version);
	}

	[Fact]
	public void AddProjAndDeleteProjReplaceTheProject()
	{
		AGP agp = Host.Start();
		agp.AddProj("My Shop");
		Assert.Equal("My Shop", agp.Project.ProjName);
		// The space in the project name becomes an underscore in ProjVar, and the name var gets a
		// leading underscore.
		Assert.Equal("My_Shop", agp.Project.ProjVar);
		agp.AddProj("var");
		Assert.Equal("_var", agp.Project.ProjVar);
		agp.DeleteProj();
		Assert.Equal(string.Empty, agp.Project.ProjName);
	}

	[Fact]
	public void GetVAndSetVReachProjectAndCustomProperties()
	{
		AGP agp = Host.Start();
		Assert.True(agp.SetV("ProjName", "Shop"));
		Assert.Equal("Shop", agp.GetV("ProjName"));
		// A value that cannot be converted to the property's type is refused. An unknown name
		// becomes a custom property and keeps the type of the value it was given.
		Assert.False(agp.SetV("RecPerPage", "many"));
		Assert.True(agp.SetV("MyCount", 5));
		Assert.Equal(5, agp.GetV("MyCount"));
		// a setting of the platform file, typed there
		Assert.True(agp.SetV("ThumbnailWidth", "120"));
		Assert.Equal(120, agp.GetV("ThumbnailWidth"));
		Assert.Equal(false, agp.GetV("GenAll"));
		// An unknown name reads back as an empty string. StartV joins with commas the names that
		// start with the given prefix, and returns empty when none match.
		Assert.Equal(string.Empty, agp.GetV("NoSuchSetting"));
		Assert.Equal("ThumbnailWidth,ThumbnailHeight", agp.StartV("Thumbnail"));
		Assert.Equal(string.Empty, agp.StartV("Nothing"));
	}

	[Fact]
	public void AddTraceJoinsEntriesWithNewLines()
	{
		AGP agp = Host.Start();
		AGPVars.p_projtrace = string.Empty;
		agp.AddTrace("one");
		agp.AddTrace("two");
		Assert.Equal("one" + Environment.NewLine + "two", AGPVars.p_projtrace);
	}

	[Fact]
	public void ReadRegValueAndSaveDefaultUseTheRegistry()
	{
		Host.SetReg(Host.ProjectKey, "OutputNameExt", "_");
		AGP agp = Host.Start();
		Assert.Equal("_", agp.Project.OutputNameExt);
		Assert.Equal(Host.Data("platform.xml"), agp.ReadRegValue("HKCU", Host.General, "PlatformFile"));
		agp.Project.OutputNameExt = "-";
		agp.SaveDefault();
		Assert.Equal("-", agp.ReadRegValue("HKCU", Host.ProjectKey, "OutputNameExt"));
		// The registry value outlives the test, so it is put back for the tests that follow.
		Host.SetReg(Host.ProjectKey, "OutputNameExt", "_");
	}

	[Fact]
	public void FldSrchOprsDependOnTheFieldTypeClass()
	{
		AGP agp = Host.Start();
		// Operators come back joined by CR LF. Type 135 gets only the equality pair after USER
		// SELECT, while type 202 also gets the LIKE forms.
		Assert.Equal("USER SELECT\r\n=\r\n<>", agp.FldSrchOprs(135));
		Assert.EndsWith("BETWEEN\r\nLIKE\r\nNOT LIKE\r\nSTARTS WITH", agp.FldSrchOprs(202));
		Assert.EndsWith(">=\r\nBETWEEN", agp.FldSrchOprs(3));
	}

	[Fact]
	public void StatusWindowOpensShowsTextAndCloses()
	{
		AGP agp = Host.Start();
		AGPVars.STATUS.ShowStatus(0, "Loading test");
		AGPVars.STATUS.DispStatus("Please wait...");
		AGPVars.STATUS.SendMessage("first line\r\n");
		agp.BringToFront();
		// The status window is the last form opened. Its control 0 is the log that SendMessage
		// writes to, and control 1 shows the DispStatus text.
		Form form = Application.OpenForms[Application.OpenForms.Count - 1];
		Assert.True(form.Visible);
		Assert.Equal("Loading test", form.Text);
		Assert.Contains("first line", form.Controls[0].Text);
		Assert.Contains("Please wait...", form.Controls[1].Text);
		// The escape codes are removed from the text. The 32 code turns 50% green, the reset
		// returns to the default colour, and the 1 code leaves the colour unchanged.
		AGPVars.STATUS.SendMessage("\x1b[32m50%\x1b[0m\x1b[1m done\r\n");
		RichTextBox log = (RichTextBox)form.Controls[0];
		Assert.EndsWith("first line\n50% done\n", log.Text.Replace("\r", ""));
		log.Select(log.Text.IndexOf("50%"), 3);
		Assert.Equal(Color.Green.ToArgb(), log.SelectionColor.ToArgb());
		log.Select(log.Text.IndexOf(" done"), 5);
		Assert.Equal(log.ForeColor.ToArgb(), log.SelectionColor.ToArgb());
		AGPVars.STATUS.CloseStatus();
		Assert.False(form.Visible);
		// ExecuteCommand runs a shell command in the given folder and returns what it printed.
		Assert.Equal("hello", AGPVars.STATUS.ExecuteCommand("echo hello", Path.GetTempPath()).Trim());
	}
}
