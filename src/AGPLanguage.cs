/*
 * Holds the translated phrases of the project, menus, tables and fields, and the ids and
 * descriptions of loaded language files. The four phrase classes are serialized as XML attributes,
 * and AGPLanguagePhrases lists them as repeated elements. The getters search the matching lists of
 * AGPVars.PROJ by language id and attribute keys. Load fills a table keyed by file name that
 * ResetFiles empties and GetFileId and GetFileDesc read, so a file must be loaded before its id or
 * description can be found.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	/// <summary>
	/// The language phrases of the project and the language files of a generation.
	/// </summary>
	public class AGPLanguage
	{
		//--------------------------------------------------------------------------
		//  PHRASES (kept in the project file)
		//--------------------------------------------------------------------------

		// a project attribute in one language
		[Serializable]
		public class AGProjectPhrase
		{
			[XmlAttribute("LanguageId")]
			public string LanguageId
			{
				get { return _LanguageId; }
				// Every setter of these phrase classes sets AGPVars.IsDirty, including the
				// assignments XmlSerializer makes while reading, and stores null as an empty
				// string, so the getters never return null.
				set { AGPVars.IsDirty = true; _LanguageId = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _LanguageId = string.Empty;

			[XmlAttribute("ProjectAttribute")]
			public string ProjectAttribute
			{
				get { return _ProjectAttribute; }
				set { AGPVars.IsDirty = true; _ProjectAttribute = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _ProjectAttribute = string.Empty;

			[XmlAttribute("Phrase")]
			public string Phrase
			{
				get { return _Phrase; }
				set { AGPVars.IsDirty = true; _Phrase = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _Phrase = string.Empty;
		}

		// a menu attribute in one language
		[Serializable]
		public class AGMenuPhrase
		{
			[XmlAttribute("LanguageId")]
			public string LanguageId
			{
				get { return _LanguageId; }
				set { AGPVars.IsDirty = true; _LanguageId = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _LanguageId = string.Empty;

			[XmlIgnore]
			public int MenuId
			{
				get { return _MenuId; }
				// MenuId itself is left out of XML, where MenuId_Serialized carries it; JSON
				// writes this integer directly.
				set { AGPVars.IsDirty = true; _MenuId = value; }
			}
			private int _MenuId = 0;

			[JsonIgnore]
			[XmlAttribute("MenuId")]
			public string MenuId_Serialized
			{
				// Writes the number as text, e.g. 7 gives "7".
				get { return MenuId.ToString(); }
				// An empty or missing attribute becomes 0, and any other text must be a whole
				// number or Convert.ToInt32 throws. The value goes through MenuId, so reading it
				// also sets IsDirty.
				set { MenuId = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
			}

			[XmlAttribute("MenuAttribute")]
			public string MenuAttribute
			{
				get { return _MenuAttribute; }
				set { AGPVars.IsDirty = true; _MenuAttribute = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _MenuAttribute = string.Empty;

			[XmlAttribute("Phrase")]
			public string Phrase
			{
				get { return _Phrase; }
				set { AGPVars.IsDirty = true; _Phrase = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _Phrase = string.Empty;
		}

		// a table attribute in one language
		[Serializable]
		public class AGTablePhrase
		{
			[XmlAttribute("LanguageId")]
			public string LanguageId
			{
				get { return _LanguageId; }
				set { AGPVars.IsDirty = true; _LanguageId = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _LanguageId = string.Empty;

			[XmlAttribute("TableName")]
			public string TableName
			{
				get { return _TableName; }
				set { AGPVars.IsDirty = true; _TableName = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _TableName = string.Empty;

			[XmlAttribute("TableAttribute")]
			public string TableAttribute
			{
				get { return _TableAttribute; }
				set { AGPVars.IsDirty = true; _TableAttribute = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _TableAttribute = string.Empty;

			[XmlAttribute("Phrase")]
			public string Phrase
			{
				get { return _Phrase; }
				set { AGPVars.IsDirty = true; _Phrase = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _Phrase = string.Empty;
		}

		// a field attribute in one language
		[Serializable]
		public class AGFieldPhrase
		{
			[XmlAttribute("LanguageId")]
			public string LanguageId
			{
				get { return _LanguageId; }
				set { AGPVars.IsDirty = true; _LanguageId = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _LanguageId = string.Empty;

			[XmlAttribute("TableName")]
			public string TableName
			{
				get { return _TableName; }
				set { AGPVars.IsDirty = true; _TableName = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _TableName = string.Empty;

			[XmlAttribute("FieldName")]
			public string FieldName
			{
				get { return _FieldName; }
				set { AGPVars.IsDirty = true; _FieldName = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _FieldName = string.Empty;

			[XmlAttribute("FieldAttribute")]
			public string FieldAttribute
			{
				get { return _FieldAttribute; }
				set { AGPVars.IsDirty = true; _FieldAttribute = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _FieldAttribute = string.Empty;

			[XmlAttribute("Phrase")]
			public string Phrase
			{
				get { return _Phrase; }
				set { AGPVars.IsDirty = true; _Phrase = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _Phrase = string.Empty;
		}

		//--------------------------------------------------------------------------
		//  PHRASES OF THE OPEN PROJECT
		//--------------------------------------------------------------------------

		// each getter gives the phrase of the language id, or empty when there is none

		public string GetProjectPhrase(string sFileId, string sAttr)
		{
			// List.Find returns the first match, so when two phrases share the same language id
			// and attribute the earlier one wins; all comparisons are case-sensitive.
			AGProjectPhrase item = AGPVars.PROJ.ProjectPhrases.Find(p => p.LanguageId == sFileId && p.ProjectAttribute == sAttr);
			return (item != null) ? item.Phrase : string.Empty;
		}

		public string GetMenuPhrase(string sFileId, string sMenuId, string sAttr)
		{
			// The menu id is compared as text, so sMenuId "7" matches MenuId 7 but "07" does not.
			AGMenuPhrase item = AGPVars.PROJ.MenuPhrases.Find(p => p.LanguageId == sFileId && p.MenuId.ToString() == sMenuId && p.MenuAttribute == sAttr);
			return (item != null) ? item.Phrase : string.Empty;
		}

		public string GetTablePhrase(string sFileId, string sTable, string sAttr)
		{
			AGTablePhrase item = AGPVars.PROJ.TablePhrases.Find(p => p.LanguageId == sFileId && p.TableName == sTable && p.TableAttribute == sAttr);
			return (item != null) ? item.Phrase : string.Empty;
		}

		public string GetFieldPhrase(string sFileId, string sTable, string sField, string sAttr)
		{
			AGFieldPhrase item = AGPVars.PROJ.FieldPhrases.Find(p => p.LanguageId == sFileId && p.TableName == sTable && p.FieldName == sField && p.FieldAttribute == sAttr);
			return (item != null) ? item.Phrase : string.Empty;
		}

		// remove the phrases of a deleted menu
		public void DeleteMenuPhrase(int iMenuId)
		{
			// Removes the phrases of that menu in every language and attribute; a menu id with no
			// phrases leaves the list unchanged.
			AGPVars.PROJ.MenuPhrases.RemoveAll(p => p.MenuId == iMenuId);
		}

		//--------------------------------------------------------------------------
		//  LANGUAGE FILES
		//--------------------------------------------------------------------------

		// id and description of each loaded file, by file name
		private Dictionary<string, string[]> m_Files = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Reads the id and description of a language file (&lt;ew-language id="en" desc="English"&gt;).
		/// False when the file cannot be read or has no id.
		/// </summary>
		public bool Load(string sFile)
		{
			try {
				XmlDocument xd = new XmlDocument();
				// No external resources such as DTDs are fetched while the file is read.
				xd.XmlResolver = null;
				xd.Load(sFile);
				// Only a root element named ew-language counts. Any other root gives a null node,
				// so the id is empty and Load returns false.
				XmlNode Node = xd.SelectSingleNode("ew-language");
				string sId = common.GetNodeAtt(Node, "id");
				if (string.IsNullOrEmpty(sId)) return false;
				// The key is the file name without its folder, compared case-insensitively, so a
				// second file with the same name replaces the first. The desc attribute may be
				// empty.
				m_Files[common.GetFileName(sFile)] = new string[] { sId, common.GetNodeAtt(Node, "desc") };
				return true;
			}
			catch (Exception) {
				// A missing file and malformed XML both end here, leaving the table unchanged.
				return false;
			}
		}

		public void ResetFiles()
		{
			// Until files are loaded again, GetFileId and GetFileDesc return empty.
			m_Files.Clear();
		}

		// file names may come quoted, e.g. "\"english.xml\""
		private string[] FileItem(string sFile)
		{
			string[] item;
			// The name is reduced to its last path segment before the lookup, as Load stored it;
			// null means no loaded file has that name.
			return m_Files.TryGetValue(common.GetFileName(AGPVars.doublequote(sFile, 0)), out item) ? item : null;
		}

		public string GetFileId(string sFile)
		{
			string[] item = FileItem(sFile);
			// Empty only when the file was not loaded, since Load stores no entry without an id.
			return (item != null) ? item[0] : string.Empty;
		}

		public string GetFileDesc(string sFile)
		{
			string[] item = FileItem(sFile);
			// Can be empty even for a loaded file, when that file had no desc attribute.
			return (item != null) ? item[1] : string.Empty;
		}
	}

	/// <summary>
	/// The phrase lists of a project, as SaveLanguagePhrasesToFile writes them.
	/// </summary>
	public class AGPLanguagePhrases
	{
		/// <summary>
		/// XmlElement on a list writes each item as its own ProjectPhrase element, with no wrapping
		/// list element; the other three lists are written the same way.
		/// </summary>
		[XmlElement("ProjectPhrase")]
		public List<AGPLanguage.AGProjectPhrase> ProjectPhrases = new List<AGPLanguage.AGProjectPhrase>();
		[XmlElement("MenuPhrase")]
		public List<AGPLanguage.AGMenuPhrase> MenuPhrases = new List<AGPLanguage.AGMenuPhrase>();
		[XmlElement("TablePhrase")]
		public List<AGPLanguage.AGTablePhrase> TablePhrases = new List<AGPLanguage.AGTablePhrase>();
		[XmlElement("FieldPhrase")]
		public List<AGPLanguage.AGFieldPhrase> FieldPhrases = new List<AGPLanguage.AGFieldPhrase>();
	}
}
