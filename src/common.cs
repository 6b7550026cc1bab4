using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace DORLERO
{
	/// <summary>
	/// Registry, path, XML and value helpers shared by the engine.
	/// </summary>
	internal static class common
	{
		internal static string reg_Section_Settings = string.Empty;
		internal static string reg_Section_Settings_General = string.Empty;
		internal static string reg_Section_Settings_Project = string.Empty;
		internal static string reg_Section_Settings_Database = string.Empty;
		internal static string reg_Section_Settings_Table = string.Empty;
		internal static string reg_Section_Settings_Chart = string.Empty;
		internal static string reg_Section_Settings_Trendline = string.Empty;
		internal static string reg_Section_Settings_Field = string.Empty;
		internal static string reg_Section_AdvancedFilters = string.Empty;
		internal static string reg_Section_Extensions = string.Empty;
		internal static string reg_Section_ODBC = string.Empty;
		internal static string reg_Section_ODBCINST = string.Empty;
		internal static string reg_ValueKey = string.Empty;

		//
		// Registry
		//

		private static RegistryKey RootKey(string sClass)
		{
			return (sClass.ToUpperInvariant() == "HKLM") ? Registry.LocalMachine : Registry.CurrentUser;
		}

		/// <summary>
		/// Returns the value as text, or an empty string when the key or value is missing.
		/// </summary>
		internal static string LoadRegValue(string sClass, string sSection, string sKey)
		{
			try {
				using (RegistryKey key = RootKey(sClass).OpenSubKey(sSection)) {
					if (key == null) return string.Empty;
					return Convert.ToString(key.GetValue(sKey, string.Empty));
				}
			}
			catch (Exception) {
				return string.Empty;
			}
		}

		internal static void SaveRegValue(string sClass, string sSection, string sKey, RegistryValueKind Kind, object Value)
		{
			using (RegistryKey key = RootKey(sClass).CreateSubKey(sSection)) {
				if (Kind == RegistryValueKind.DWord)
					key.SetValue(sKey, Convert.ToInt32(Value), Kind);
				else if (Kind == RegistryValueKind.QWord)
					key.SetValue(sKey, Convert.ToInt64(Value), Kind);
				else
					key.SetValue(sKey, Convert.ToString(Value), RegistryValueKind.String);
			}
		}

		/// <summary>
		/// A value under the General settings, such as InstallPath or PlatformFile.
		/// </summary>
		internal static string LoadRegDefault(string sKey)
		{
			return LoadRegValue("HKCU", reg_Section_Settings_General, sKey);
		}

		internal static string GetInstallPath()
		{
			return LoadRegDefault("InstallPath");
		}

		internal static string GetGitPath()
		{
			return LoadRegDefault("GitPath");
		}

		/// <summary>
		/// Templates come from the git folder only when UseGitSource is on and GitPath is set.
		/// </summary>
		internal static bool UseGitSource()
		{
			return ConvertToBoolean(LoadRegDefault("UseGitSource")) && !string.IsNullOrEmpty(GetGitPath());
		}

		/// <summary>
		/// Keeps the system code page and character set for the generated files.
		/// </summary>
		internal static void GetInfo()
		{
			AGPVars.CodePage = Encoding.Default.CodePage;
			AGPVars.CharSet = Encoding.Default.WebName;
		}

		//
		// Paths and files
		//

		/// <summary>
		/// Adds the trailing backslash, e.g. "C:\out" gives "C:\out\". An empty name stays empty.
		/// </summary>
		internal static string ProperFolderName(string sFolder)
		{
			if (string.IsNullOrEmpty(sFolder)) return string.Empty;
			if (sFolder.EndsWith("\\") || sFolder.EndsWith("/")) return sFolder;
			return sFolder + "\\";
		}

		/// <summary>
		/// Replaces the characters a Windows file name cannot hold with "_".
		/// </summary>
		internal static string ProperPathName(string sName)
		{
			string s = sName ?? string.Empty;
			foreach (char c in "\\/:*?\"<>|")
				s = s.Replace(c, '_');
			return s.Trim();
		}

		internal static string LoadPathName(string sPath, string sName)
		{
			return ProperFolderName(sPath) + sName;
		}

		internal static void ForceFolder(string sFolder)
		{
			if (!string.IsNullOrEmpty(sFolder) && !Directory.Exists(sFolder))
				Directory.CreateDirectory(sFolder);
		}

		private static int LastSeparator(string sPath)
		{
			return Math.Max(sPath.LastIndexOf('\\'), sPath.LastIndexOf('/'));
		}

		internal static string GetFileName(string sPath)
		{
			string s = sPath ?? string.Empty;
			return s.Substring(LastSeparator(s) + 1);
		}

		/// <summary>
		/// The folder part without its trailing separator, e.g. "C:\a\b.amp" gives "C:\a".
		/// </summary>
		internal static string GetFilePath(string sPath)
		{
			string s = sPath ?? string.Empty;
			int i = LastSeparator(s);
			return (i >= 0) ? s.Substring(0, i) : string.Empty;
		}

		internal static string GetFileNameWithoutExtension(string sPath)
		{
			string s = GetFileName(sPath);
			int i = s.LastIndexOf('.');
			return (i >= 0) ? s.Substring(0, i) : s;
		}

		/// <summary>
		/// The extension without the dot, e.g. "a.tar.gz" gives "gz".
		/// </summary>
		internal static string GetFileExtension(string sPath)
		{
			string s = GetFileName(sPath);
			int i = s.LastIndexOf('.');
			return (i >= 0) ? s.Substring(i + 1) : string.Empty;
		}

		internal static string LoadFile(string sFile)
		{
			return File.ReadAllText(sFile);
		}

		/// <summary>
		/// The template folder, or the folder of the named extension.
		/// </summary>
		internal static string GetCurrentTemplateFolder(string sExtension)
		{
			if (string.IsNullOrEmpty(sExtension))
				return AGPVars.TemplateFolder;
			return ProperFolderName(AGPVars.ExtensionRootFolder) + sExtension;
		}

		/// <summary>
		/// The folder holding control.xml: the folder itself or one of its subfolders. Empty when
		/// there is none.
		/// </summary>
		internal static string GetTemplateRoot(string sFolder)
		{
			if (!Directory.Exists(sFolder)) return string.Empty;
			if (File.Exists(ProperFolderName(sFolder) + "control.xml")) return sFolder;
			foreach (string sDir in Directory.GetDirectories(sFolder)) {
				if (File.Exists(ProperFolderName(sDir) + "control.xml")) return sDir;
			}
			return string.Empty;
		}

		//
		// XML and values
		//

		internal static string GetNodeAtt(XmlNode Node, string sName)
		{
			XmlAttribute att = (Node == null || Node.Attributes == null) ? null : Node.Attributes[sName];
			return (att == null) ? string.Empty : att.Value;
		}

		/// <summary>
		/// "1", "true" and "yes" in any case are true; anything else is false.
		/// </summary>
		internal static bool ConvertToBoolean(object Value)
		{
			string s = Convert.ToString(Value).Trim().ToLowerInvariant();
			return (s == "1" || s == "true" || s == "yes");
		}

		/// <summary>
		/// The short type name of a .NET type, e.g. "System.Int32" gives "Integer".
		/// </summary>
		internal static string getTypeName(string sFullName)
		{
			switch (sFullName) {
				case "System.Boolean": return "Boolean";
				case "System.Int16":
				case "System.Int32": return "Integer";
				case "System.Int64": return "Long";
				case "System.Single": return "Single";
				case "System.Double": return "Double";
				default: return "String";
			}
		}

		/// <summary>
		/// Converts Value to the named type; a value that does not convert throws.
		/// </summary>
		internal static object cData(object Value, string sType)
		{
			switch ((sType ?? string.Empty).ToLowerInvariant()) {
				case "boolean": return (Value is bool) ? Value : ConvertToBoolean(Value);
				case "integer": return Convert.ToInt32(Value);
				case "long": return Convert.ToInt64(Value);
				case "single": return Convert.ToSingle(Value);
				case "double": return Convert.ToDouble(Value);
				default: return Convert.ToString(Value);
			}
		}

		/// <summary>
		/// As cData, but a value that does not convert gives the type's empty value.
		/// </summary>
		internal static object cDataOrEmpty(object Value, string sType)
		{
			try {
				return cData(Value, sType);
			}
			catch (Exception) {
				return cData("0", sType);
			}
		}

		internal static string NoQuote(string sValue)
		{
			return AGPVars.doublequote(sValue, 0);
		}

		internal static string ZeroPad(int iValue, int iLength)
		{
			return AGPVars.ewZeroPad(iValue.ToString(), iLength);
		}

		/// <summary>
		/// A caption from a table or field name, e.g. "order_items" gives "order items".
		/// </summary>
		internal static string caption(string sName)
		{
			return (sName ?? string.Empty).Replace("_", " ");
		}

		/// <summary>
		/// Sorts the lines of a key, so that "b\r\na" and "a\r\nb" compare equal.
		/// </summary>
		internal static string SortKey(string sKey)
		{
			if (string.IsNullOrEmpty(sKey)) return string.Empty;
			var keys = sKey.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).OrderBy(k => k, StringComparer.Ordinal);
			return string.Join("\r\n", keys);
		}

		/// <summary>
		/// The ADO name of a field type code, e.g. 3 gives "Integer".
		/// </summary>
		internal static string GetFldTypeName(int iType)
		{
			switch (iType) {
				case 2: return "SmallInt";
				case 3: return "Integer";
				case 4: return "Single";
				case 5: return "Double";
				case 6: return "Currency";
				case 7: return "Date";
				case 11: return "Boolean";
				case 16: return "TinyInt";
				case 17: return "UnsignedTinyInt";
				case 18: return "UnsignedSmallInt";
				case 19: return "UnsignedInt";
				case 20: return "BigInt";
				case 21: return "UnsignedBigInt";
				case 72: return "GUID";
				case 128: return "Binary";
				case 129: return "Char";
				case 130: return "WChar";
				case 131: return "Numeric";
				case 133: return "DBDate";
				case 134: return "DBTime";
				case 135: return "DBTimeStamp";
				case 139: return "VarNumeric";
				case 200: return "VarChar";
				case 201: return "LongVarChar";
				case 202: return "VarWChar";
				case 203: return "LongVarWChar";
				case 204: return "VarBinary";
				case 205: return "LongVarBinary";
				default: return string.Empty;
			}
		}

		internal static string GetMD5Hash(string sText)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create()) {
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(sText ?? string.Empty));
				return string.Concat(hash.Select(b => b.ToString("x2")));
			}
		}
	}
}
