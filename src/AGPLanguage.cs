using System.Collections.Generic;

namespace DORLERO
{
	public class AGPLanguage
	{
		public class AGProjectPhrase { public string LanguageId { get; set; } public string Phrase { get; set; } }
		public class AGMenuPhrase { public string LanguageId { get; set; } public string Phrase { get; set; } }
		public class AGTablePhrase { public string LanguageId { get; set; } public string TableName { get; set; } public string TableAttribute { get; set; } public string Phrase { get; set; } }
		public class AGFieldPhrase { public string LanguageId { get; set; } public string TableName { get; set; } public string FieldName { get; set; } public string FieldAttribute { get; set; } public string Phrase { get; set; } }
		public bool Load(string sFile) { return false; }
		public void ResetFiles() { }
		public string GetFileId(string sFile) { return string.Empty; }
		public string GetFileDesc(string sFile) { return string.Empty; }
		public string GetProjectPhrase(string sFileId, string sAttr) { return string.Empty; }
		public string GetMenuPhrase(string sFileId, string sMenuId, string sAttr) { return string.Empty; }
		public string GetTablePhrase(string sFileId, string sTable, string sAttr) { return string.Empty; }
		public string GetFieldPhrase(string sFileId, string sTable, string sField, string sAttr) { return string.Empty; }
		public void DeleteMenuPhrase(int iMenuId) { }
	}

	public class AGPLanguagePhrases
	{
		public List<AGPLanguage.AGProjectPhrase> ProjectPhrases = new List<AGPLanguage.AGProjectPhrase>();
		public List<AGPLanguage.AGMenuPhrase> MenuPhrases = new List<AGPLanguage.AGMenuPhrase>();
		public List<AGPLanguage.AGTablePhrase> TablePhrases = new List<AGPLanguage.AGTablePhrase>();
		public List<AGPLanguage.AGFieldPhrase> FieldPhrases = new List<AGPLanguage.AGFieldPhrase>();
	}
}
