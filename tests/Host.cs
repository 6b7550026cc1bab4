using System;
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
	/// A new empty folder under the system's temporary folder.
	/// </summary>
	internal static string TempDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "agp-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}
}
