// Plays the host of the engine, the product window that is not part of this repository: it writes
// the registry values an installer would write (pointing at the maker's data in stubs/data),
// creates AGP and drives it to turn a SQLite database into an app.
using System;
using System.IO;
using System.IO.Compression;
using DORLERO;
using Microsoft.Win32;

class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 2) {
			Console.WriteLine("usage: example <database.db> <output folder>");
			return 1;
		}
		string db = Path.GetFullPath(args[0]), output = Path.GetFullPath(args[1]);
		string data = Path.Combine(Root(), "stubs", "data");

		// The installer's part
		using (RegistryKey general = Registry.CurrentUser.CreateSubKey(@"Software\DBAppMaker\1.0\Settings\General")) {
			general.SetValue("InstallPath", data, RegistryValueKind.String);
			general.SetValue("LanguageFolder", Path.Combine(data, "language"), RegistryValueKind.String);
			general.SetValue("syscode", Path.Combine(data, "syscode"), RegistryValueKind.String);
			general.SetValue("Keyword", Path.Combine(data, "keyword.xml"), RegistryValueKind.String);
			general.SetValue("PlatformFile", Path.Combine(data, "platform.xml"), RegistryValueKind.String);
			general.SetValue("CodeBase", Path.Combine(data, "codebase.xml"), RegistryValueKind.String);
		}
		// The engine reads the template as a zip
		string template = Path.Combine(Path.GetTempPath(), "dbappmaker-example", "template.zip");
		Directory.CreateDirectory(Path.GetDirectoryName(template));
		if (File.Exists(template)) File.Delete(template);
		ZipFile.CreateFromDirectory(Path.Combine(data, "template"), template);
		// The zip takes the date of the template's newest file, so that an unchanged template
		// is not taken for a changed one by the next run
		DateTime newest = DateTime.MinValue;
		foreach (string file in Directory.GetFiles(Path.Combine(data, "template"), "*", SearchOption.AllDirectories))
			if (File.GetLastWriteTime(file) > newest) newest = File.GetLastWriteTime(file);
		File.SetLastWriteTime(template, newest);

		AGP agp = new AGP();
		string name = Path.GetFileNameWithoutExtension(db);
		agp.AddProj(name);
		agp.LoadDB("", "SQLITE", "", db, false, "", "", "", "", "", "", "", "", "", "");
		if (!Report(agp, "LoadDB")) return 1;
		agp.Project.Template = template;
		agp.Project.Destination = output;
		agp.Project.DefaultLanguageFile = "english.xml";
		string project = Path.ChangeExtension(db, "amp");
		agp.Save(project);
		if (!Report(agp, "Save " + project)) return 1;

		agp.DeleteProj();
		agp.Load(project, true);
		if (!Report(agp, "Load")) return 1;
		int count = agp.GenCheck();
		if (!Report(agp, "GenCheck (" + count + ")")) return 1;
		string script = agp.GenScript();
		if (!Report(agp, "GenScript " + script)) return 1;
		agp.RunCacheScript();
		if (!Report(agp, "RunCacheScript")) return 1;
		Console.WriteLine("The app is in " + output);
		return 0;
	}

	// Prints the step and the engine's error, if any; true when the step went well
	static bool Report(AGP agp, string step)
	{
		Console.WriteLine(step + (string.IsNullOrEmpty(agp.ProjErr) ? ": ok" : ": " + agp.ProjErr));
		return string.IsNullOrEmpty(agp.ProjErr);
	}

	// The repository's root folder, the one holding stubs/
	static string Root()
	{
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}
}
