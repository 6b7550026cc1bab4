using System;
using System.Collections.Generic;
using System.Xml;

namespace DORLERO
{
	/// <summary>
	/// The code base: ready-made code that custom scripts start from. The file holds
	/// &lt;codebase&gt;&lt;code type="" codetype="" name=""&gt;source&lt;/code&gt;...&lt;/codebase&gt;.
	/// </summary>
	public class AGPCodeBase
	{
		private class AGCode
		{
			internal string ScriptType = string.Empty;
			internal string CodeType = string.Empty;
			internal string Name = string.Empty;
			internal string Source = string.Empty;
		}
		private List<AGCode> m_Codes = new List<AGCode>();
		private bool m_Loaded = false;

		/// <summary>
		/// Replaces the loaded code with the file's; a file that fails to load leaves none.
		/// </summary>
		public bool Load(string sFile)
		{
			m_Codes.Clear();
			m_Loaded = true;
			try {
				XmlDocument xd = new XmlDocument();
				xd.XmlResolver = null;
				xd.Load(sFile);
				foreach (XmlNode Node in xd.SelectNodes("codebase/code")) {
					AGCode Code = new AGCode();
					Code.ScriptType = common.GetNodeAtt(Node, "type");
					Code.CodeType = common.GetNodeAtt(Node, "codetype");
					Code.Name = common.GetNodeAtt(Node, "name");
					Code.Source = Node.InnerText;
					m_Codes.Add(Code);
				}
				return true;
			}
			catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Type, code type and name are matched case-insensitively. Until a code base is loaded,
		/// the default one of the settings is.
		/// </summary>
		private AGCode CodeItem(string sScriptType, string sCodeType, string sName)
		{
			if (!m_Loaded) Load(common.LoadRegDefault("CodeBase"));
			return m_Codes.Find(c => string.Equals(c.ScriptType, sScriptType, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(c.CodeType, sCodeType, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(c.Name, sName, StringComparison.OrdinalIgnoreCase));
		}

		public bool CodeExist(string sScriptType, string sCodeType, string sName)
		{
			return CodeItem(sScriptType, sCodeType, sName) != null;
		}

		public string CodeSource(string sScriptType, string sCodeType, string sName)
		{
			AGCode Code = CodeItem(sScriptType, sCodeType, sName);
			return (Code != null) ? Code.Source : string.Empty;
		}
	}
}
