/*
 * Holds one generator project: scalar settings, a linked-database list, extensions, master/detail
 * pairs, custom scripts, menus, template controls, app settings and phrase lists. XmlSerializer
 * writes scalars as attributes on a Project root and lists as repeated elements. Json.NET
 * serializes the typed members and skips the XML-only string mirrors. Every scalar setter raises
 * the shared AGPVars.IsDirty flag. Collection entries carry 1-based sequence numbers, which the
 * delete methods renumber to keep contiguous. Lookup methods such as LinkDBItem, ExtensionItem,
 * MasterDetailItem, ScriptItem and ControlItem also move a per-collection "current" cursor that
 * the cur* properties read back.
 */
using System;

using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Runtime.InteropServices;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DORLERO
{
	/// <summary>
	/// Root object of the project file. Bool and int settings are mirrored by string *_Serialized
	/// properties so the XML keeps them as "1"/"0" or digit attributes. Json.NET ignores those
	/// mirrors and writes the typed properties instead.
	/// </summary>
	[Serializable()]
	[XmlRoot("Project")]
	public class AGPProject
	{
		/// <summary>
		/// Backing fields start as empty strings or fixed defaults. The matching setters turn null
		/// or empty input into string.Empty, so after any assignment the getters never return null.
		/// </summary>
		private string _Product = string.Empty;
		private string _Version = string.Empty;
		private string _ProjID = string.Empty;
		private string _ProjName = string.Empty;
		private bool _MultiLanguage = false;
		private string _DefaultLanguageFile = string.Empty;
		private string _LanguageFiles = string.Empty;
		private string _SQLQuote = string.Empty;
		private bool _Cache = true;
		private string _OutputNameType = string.Empty;
		private string _OutputNameExt = string.Empty;
		private bool _OutputNameLCase = true;
		private string _BodyTitle = string.Empty;
		private string _FooterText = string.Empty;
		private string _Template = string.Empty;
		private string _Destination = string.Empty;
		private string _SecType = string.Empty;
		private string _SecLoginID = string.Empty;
		private string _SecPasswd = string.Empty;
		private string _SecTbl = string.Empty;
		private string _SecLoginIDFld = string.Empty;
		private string _SecPasswdFld = string.Empty;
		private string _DefaultDateFormat = string.Empty;
		private string _StartPage = string.Empty;
		private string _XMLEncoding = string.Empty;
		private string _UploadPath = string.Empty;
		private bool _UseCss = true;
		private string _CssStyles = string.Empty;
		private bool _AutoSync = true;
		private string _AutoBrowseURL = string.Empty;
		private bool _AutoBrowse = false;
		private string _OtherGenList = string.Empty;
		private bool _OtherGen = true;
		private bool _OtherExpanded = false;
		private bool _DynamicLoadDB = false;
		private int _RecPerPage = 0;
		private string _RecPerPageList = string.Empty;
		private int _RecPerRow = 0;
		private int _SortType = 0;
		private int _PagerStyle = 0;
		private bool _TopPageLink = false;
		private bool _BottomPageLink = true;
		private string _AppRootFolder = string.Empty;
		private string _RootRelativePath = string.Empty;
		/// <summary>
		/// Default platform for a new project. Assigning an empty value through the setter stores
		/// string.Empty and does not restore this default.
		/// </summary>
		private string _Platform = "Android";
		private string _Icon = string.Empty;
		private int _VersionCode = 0;
		private string _Keystore = string.Empty;
		private string _KeystorePassword = string.Empty;
		private string _DName_OU = string.Empty;
		private string _DName_O = string.Empty;
		private string _DName_L = string.Empty;
		private string _DName_S = string.Empty;
		private string _DName_C = string.Empty;
		private bool _JsonLinkBreaks = false;
		private string _RemoteDataUrl = string.Empty;
		private bool _RemoteData = false;
		private string _UserFileFolder = string.Empty;
		/// <summary>
		/// These two have no initializer, so their getters return null until the setter is called
		/// once. The setter then normalizes null to string.Empty.
		/// </summary>
		private string _JavaScripts;
		private string _StyleSheets;

		/// <summary>
		/// Runtime-only flag, excluded from both XML and JSON.
		/// </summary>
		[JsonIgnore()]
		[XmlIgnore()]
		public bool Cancelled {
			get; set; }

		/// <summary>
		/// Text of the last failure from AddLinkDb or LoadControls. AddLinkDb clears it on success;
		/// LoadControls only sets it on failure and never clears it.
		/// </summary>
		[JsonIgnore()]
		[XmlIgnore()]
		public string ProjErr {
			get; set; }

		/// <summary>
		/// Like every scalar setter below, this marks the project dirty even when the value does
		/// not change. Loading a file through XmlSerializer therefore also sets the flag.
		/// </summary>
		[XmlAttribute("Product")]
		public string Product {
			get { return _Product; }
			set {
				AGPVars.IsDirty = true;
				_Product = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("Version")]
		public string Version {
			get { return _Version; }
			set {
				AGPVars.IsDirty = true;
				_Version = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("ProjID")]
		public string ProjID {
			get { return _ProjID; }
			set {
				AGPVars.IsDirty = true;
				_ProjID = string.IsNullOrEmpty(value)? string.Empty : value;
			}
		}

		[XmlAttribute("ProjName")]
		public string ProjName {
			get { return _ProjName; }
			set {
				AGPVars.IsDirty = true;
				_ProjName = string.IsNullOrEmpty(value) ? string.Empty : value;
				// ProjVar is recomputed from the stored name on every assignment, so it stays in
				// step with ProjName. It is not serialized to XML, but JSON still includes it.
				ProjVar = AGPVars.strfieldName(_ProjName,"");
			}
		}

		/// <summary>
		/// Derived from ProjName, with no dirty flag of its own. Json.NET writes it because only
		/// XmlIgnore is applied.
		/// </summary>
		[XmlIgnore()]
		public string ProjVar { get; set; } 

		[XmlIgnore()]
		public bool MultiLanguage {
			get { return _MultiLanguage; }
			set {
				AGPVars.IsDirty = true;

				_MultiLanguage = value;
			}
		}

		/// <summary>
		/// XML form of MultiLanguage. Only the exact string "1" reads as true: "true", "True" or "
		/// 1" all give false. Setting it goes through MultiLanguage and so marks the project dirty.
		/// </summary>
		[JsonIgnore()]
		[XmlAttribute("MultiLanguage")]
		public string MultiLanguage_Serialized {
			get { return MultiLanguage ? "1" : "0"; }
			set { MultiLanguage = value == "1"; }
		}

		[XmlAttribute("DefaultLanguageFile")]
		public string DefaultLanguageFile {
			get { return _DefaultLanguageFile; }
			set {
				AGPVars.IsDirty = true;

				_DefaultLanguageFile = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("LanguageFiles")]
		public string LanguageFiles {
			get { return _LanguageFiles; }
			set {
				AGPVars.IsDirty = true;

				_LanguageFiles = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}


		/// <summary>
		/// These language members are XML-ignored but keep JSON output. SyncLog is excluded from
		/// both serializers.
		/// </summary>
		[XmlIgnore()]
		public string LanguageIds {get; set; }
		[XmlIgnore()]
		public string DefaultLanguage {get; set; }
		[XmlIgnore()]
		public string LanguageJson { get; set; }
		[JsonIgnore()]
		[XmlIgnore()]
		public string SyncLog { get; set; }


		[XmlAttribute("SQLQuote")]
		public string SQLQuote {
			get { return _SQLQuote; }
			set {
				AGPVars.IsDirty = true;

				_SQLQuote = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlIgnore()]
		public bool Cache {
			get { return _Cache; }
			set {
				AGPVars.IsDirty = true;

				_Cache = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("Cache")]
		public string Cache_Serialized {
			get { return Cache ? "1" : "0"; }
			set { Cache = value == "1"; }
		}

		[XmlAttribute("OutputNameType")]
		public string OutputNameType {
			get { return _OutputNameType; }
			set {
				AGPVars.IsDirty = true;

				_OutputNameType = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("OutputNameExt")]
		public string OutputNameExt {
			get { return _OutputNameExt; }
			set {
				AGPVars.IsDirty = true;

				_OutputNameExt = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlIgnore()]
		public bool OutputNameLCase {
			get { return _OutputNameLCase; }
			set {
				AGPVars.IsDirty = true;

				_OutputNameLCase = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("OutputNameLCase")]
		public string OutputNameLCase_Serialized {
			get { return OutputNameLCase ? "1" : "0"; }
			set { OutputNameLCase = value == "1"; }
		}

		[XmlAttribute("BodyTitle")]
		public string BodyTitle {
			get { return _BodyTitle; }
			set {
				AGPVars.IsDirty = true;

				_BodyTitle = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("FooterText")]
		public string FooterText {
			get { return _FooterText; }
			set {
				AGPVars.IsDirty = true;

				_FooterText = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("Template")]
		public string Template {
			get { return _Template; }
			set {
				AGPVars.IsDirty = true;

				_Template = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("Destination")]
		public string Destination {
			get { return _Destination; }
			set {
				AGPVars.IsDirty = true;

				_Destination = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("SecType")]
		public string SecType {
			get { return _SecType; }
			set {
				AGPVars.IsDirty = true;

				_SecType = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("SecLoginID")]
		public string SecLoginID {
			get { return _SecLoginID; }
			set {
				AGPVars.IsDirty = true;

				_SecLoginID = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("SecPasswd")]
		public string SecPasswd {
			get { return _SecPasswd; }
			set {
				AGPVars.IsDirty = true;

				_SecPasswd = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("SecTbl")]
		public string SecTbl {
			get { return _SecTbl; }
			set {
				AGPVars.IsDirty = true;

				_SecTbl = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("SecLoginIDFld")]
		public string SecLoginIDFld {
			get { return _SecLoginIDFld; }
			set {
				AGPVars.IsDirty = true;

				_SecLoginIDFld = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("SecPasswdFld")]
		public string SecPasswdFld {
			get { return _SecPasswdFld; }
			set {
				AGPVars.IsDirty = true;

				_SecPasswdFld = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}


		[XmlAttribute("DefaultDateFormat")]		
		public string DefaultDateFormat {
			get { return _DefaultDateFormat; }
			set {
				AGPVars.IsDirty = true;

				_DefaultDateFormat = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("StartPage")]
		public string StartPage {
			get { return _StartPage; }
			set {
				AGPVars.IsDirty = true;

				_StartPage = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("XMLEncoding")]
		public string XMLEncoding {
			get { return _XMLEncoding; }
			set {
				AGPVars.IsDirty = true;

				_XMLEncoding = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("UploadPath")]
		public string UploadPath {
			get { return _UploadPath; }
			set {
				AGPVars.IsDirty = true;

				_UploadPath = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}


		[XmlIgnore()]
		public bool UseCss {
			get { return _UseCss; }
			set {
				AGPVars.IsDirty = true;

				_UseCss = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("UseCss")]
		public string UseCss_Serialized {
			get { return UseCss ? "1" : "0"; }
			set { UseCss = value == "1"; }
		}

		[XmlAttribute("CssStyles")]
		public string CssStyles {
			get { return _CssStyles; }
			set {
				AGPVars.IsDirty = true;

				_CssStyles = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlIgnore()]
		public bool AutoSync {
			get { return _AutoSync; }
			set {
				AGPVars.IsDirty = true;

				_AutoSync = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("AutoSync")]
		public string AutoSync_Serialized {
			get { return AutoSync ? "1" : "0"; }
			set { AutoSync = value == "1"; }
		}


		[XmlAttribute("AutoBrowseURL")]
		public string AutoBrowseURL {
			get { return _AutoBrowseURL; }
			set {
				AGPVars.IsDirty = true;

				_AutoBrowseURL = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlIgnore()]
		public bool AutoBrowse {
			get { return _AutoBrowse; }
			set {
				AGPVars.IsDirty = true;

				_AutoBrowse = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("AutoBrowse")]
		public string AutoBrowse_Serialized {
			get { return AutoBrowse ? "1" : "0"; }
			set { AutoBrowse = value == "1"; }
		}


		[XmlAttribute("OtherGenList")]
		public string OtherGenList {
			get { return _OtherGenList; }
			set {
				AGPVars.IsDirty = true;

				_OtherGenList = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlIgnore()]
		public bool OtherGen {
			get { return _OtherGen; }
			set {
				AGPVars.IsDirty = true;

				_OtherGen = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("OtherGen")]
		public string OtherGen_Serialized {
			get { return OtherGen ? "1" : "0"; }
			set { OtherGen = value == "1"; }
		}


		[XmlIgnore()]
		public bool OtherExpanded {
			get { return _OtherExpanded; }
			set {
				AGPVars.IsDirty = true;

				_OtherExpanded = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("OtherExpanded")]
		public string OtherExpanded_Serialized {
			get { return OtherExpanded ? "1" : "0"; }
			set { OtherExpanded = value == "1"; }
		}


		[XmlIgnore()]
		public bool DynamicLoadDB {
			get { return _DynamicLoadDB; }
			set {
				AGPVars.IsDirty = true;

				_DynamicLoadDB = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("DynamicLoadDB")]
		public string DynamicLoadDB_Serialized {
			get { return DynamicLoadDB ? "1" : "0"; }
			set { DynamicLoadDB = value == "1"; }
		}


		[XmlIgnore()]
		public int RecPerPage {
			get { return _RecPerPage; }
			set {
				AGPVars.IsDirty = true;

				_RecPerPage = value;
			}
		}

		/// <summary>
		/// Empty or null attributes load as 0. Any other non-numeric text makes Convert.ToInt32
		/// throw a FormatException, which aborts the deserialization. The same applies to
		/// RecPerRow, SortType, PagerStyle and VersionCode.
		/// </summary>
		[JsonIgnore()]
		[XmlAttribute("RecPerPage")]
		public string RecPerPage_Serialized {
			get { return RecPerPage.ToString(); }
			set { RecPerPage = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("RecPerPageList")]
		public string RecPerPageList {
			get { return _RecPerPageList; }
			set {
				AGPVars.IsDirty = true;

				_RecPerPageList = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}


		[XmlIgnore()]
		public int RecPerRow {
			get { return _RecPerRow; }
			set {
				AGPVars.IsDirty = true;

				_RecPerRow = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("RecPerRow")]
		public string RecPerRow_Serialized {
			get { return RecPerRow.ToString(); }
			set { RecPerRow = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}


		[XmlIgnore()]
		public int SortType {
			get { return _SortType; }
			set {
				AGPVars.IsDirty = true;

				_SortType = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("SortType")]
		public string SortType_Serialized {
			get { return SortType.ToString(); }
			set { SortType = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}


		[XmlIgnore()]
		public int PagerStyle {
			get { return _PagerStyle; }
			set {
				AGPVars.IsDirty = true;

				_PagerStyle = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("PagerStyle")]
		public string PagerStyle_Serialized {
			get { return PagerStyle.ToString(); }
			set { PagerStyle = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}


		[XmlIgnore()]
		public bool TopPageLink {
			get { return _TopPageLink; }
			set {
				AGPVars.IsDirty = true;

				_TopPageLink = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("TopPageLink")]
		public string TopPageLink_Serialized {
			get { return TopPageLink ? "1" : "0"; }
			set { TopPageLink = value == "1"; }
		}


		[XmlIgnore()]
		public bool BottomPageLink {
			get { return _BottomPageLink; }
			set {
				AGPVars.IsDirty = true;

				_BottomPageLink = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("BottomPageLink")]
		public string BottomPageLink_Serialized {
			get { return BottomPageLink ? "1" : "0"; }
			set { BottomPageLink = value == "1"; }
		}

		[XmlAttribute("AppRootFolder")]
		public string AppRootFolder {
			get { return _AppRootFolder; }
			set {
				AGPVars.IsDirty = true;

				_AppRootFolder = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("RootRelativePath")]
		public string RootRelativePath {
			get { return _RootRelativePath; }
			set {
				AGPVars.IsDirty = true;

				_RootRelativePath = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		/// <summary>
		/// Runtime-only value, excluded from both serializers.
		/// </summary>
		[JsonIgnore()]
		[XmlIgnore()]
		public int MainFormHandle { get; set; }

		[XmlAttribute("Platform")]
		public string Platform {
			get { return _Platform; }
			set {
				AGPVars.IsDirty = true;

				_Platform = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("Icon")]
		public string Icon {
			get { return _Icon; }
			set {
				AGPVars.IsDirty = true;

				_Icon = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlIgnore()]
		public int VersionCode {
			get { return _VersionCode; }
			set {
				AGPVars.IsDirty = true;

				_VersionCode = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("VersionCode")]
		public string VersionCode_Serialized {
			get { return VersionCode.ToString(); }
			set { VersionCode = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("Keystore")]
		public string Keystore {
			get { return _Keystore; }
			set {
				AGPVars.IsDirty = true;

				_Keystore = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("KeystorePassword")]
		public string KeystorePassword {
			get { return _KeystorePassword; }
			set {
				AGPVars.IsDirty = true;

				_KeystorePassword = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("DName_OU")]
		public string DName_OU {
			get { return _DName_OU; }
			set {
				AGPVars.IsDirty = true;

				_DName_OU = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
  
		[XmlAttribute("DName_O")]
		public string DName_O {
			get { return _DName_O; }
			set {
				AGPVars.IsDirty = true;

				_DName_O = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
  
		[XmlAttribute("DName_L")]
		public string DName_L {
			get { return _DName_L; }
			set {
				AGPVars.IsDirty = true;

				_DName_L = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
  
		[XmlAttribute("DName_S")]
		public string DName_S {
			get { return _DName_S; }
			set {
				AGPVars.IsDirty = true;

				_DName_S = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
  
		[XmlAttribute("DName_C")]
		public string DName_C {
			get { return _DName_C; }
			set {
				AGPVars.IsDirty = true;

				_DName_C = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlIgnore()]
		public bool JsonLinkBreaks {
			get { return _JsonLinkBreaks; }
			set {
				AGPVars.IsDirty = true;

				_JsonLinkBreaks = value;
			}
		}

		[JsonIgnore()]
		[XmlAttribute("JsonLinkBreaks")]
		public string JsonLinkBreaks_Serialized {
			get { return JsonLinkBreaks ? "1" : "0"; }
			set { JsonLinkBreaks = value == "1"; }
		}

		[XmlAttribute("RemoteDataUrl")]
		public string RemoteDataUrl {
			get { return _RemoteDataUrl; }
			set {
				AGPVars.IsDirty = true;

				_RemoteDataUrl = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlIgnore()]
		public bool RemoteData {
			get { return _RemoteData; }
			set {
				AGPVars.IsDirty = true;

				_RemoteData = value;
			}
		}
		[JsonIgnore()]
		[XmlAttribute("RemoteData")]
		public string RemoteData_Serialized {
			get { return RemoteData ? "1" : "0"; }
			set { RemoteData = value == "1"; }
		}

		[XmlAttribute("UserFileFolder")]
		public string UserFileFolder {
			get { return _UserFileFolder; }
			set {
				AGPVars.IsDirty = true;

				_UserFileFolder = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("JavaScripts")]
		public string JavaScripts {
			get { return _JavaScripts; }
			set {
				AGPVars.IsDirty = true;

				_JavaScripts = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		[XmlAttribute("StyleSheets")]
		public string StyleSheets {
			get { return _StyleSheets; }
			set {
				AGPVars.IsDirty = true;

				_StyleSheets = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}

		/// <summary>
		/// Loose key/value entry. Value is typed as object, so after a JSON round trip it comes
		/// back as whatever Json.NET produces for the stored token.
		/// </summary>
		[ComVisible(false)]
		public class AGProperty
		{
			public string Id;
			public string Type;
			public Object Value;
			public AGProperty() {}
		}

		/// <summary>
		/// Serialized to XML only through Properties_Serialized, which wraps it as JSON. Json.NET
		/// writes this list directly.
		/// </summary>
		[XmlIgnore()]
		[ComVisible(false)]
		public List<AGProperty> Properties = new List<AGProperty>();


		/// <summary>
		/// Stores the Properties list as a JSON string inside a CDATA element of the XML file. Each
		/// read builds a fresh XmlDocument just to create the section. The setter replaces the
		/// whole list with the deserialized one.
		/// </summary>
		[JsonIgnore()]
		[XmlElement("Properties")]
		[ComVisible(false)]
		public XmlCDataSection Properties_Serialized
		{
		    get
			    {
				XmlDocument xdoc = new XmlDocument();
				return xdoc.CreateCDataSection(JsonConvert.SerializeObject(Properties));
			    }
		    set { this.Properties = JsonConvert.DeserializeObject<List<AGProperty>>( value.Value ); }
		}

		/// <summary>
		/// Returns the first entry whose Id equals Name exactly (case-sensitive), or null.
		/// </summary>
		internal AGProperty PropertyItem(string Name) {
			return Properties.Find(p => p.Id == Name);
		}

		/// <summary>
		/// Main database definition, written as the Database element.
		/// </summary>
		[XmlElement("Database")]
		public AGPDatabase DB = new AGPDatabase();

		/// <summary>
		/// Schema holders that are never serialized. All three start as null, so callers must check
		/// them before use.
		/// </summary>
		[JsonIgnore()]
		[XmlIgnore()]
		internal AGPDatabase DBSchema = null;

		[JsonIgnore()]
		[XmlIgnore()]
		internal AGPDatabase LinkDBSchema = null;

		[JsonIgnore()]
		[XmlIgnore()]
		internal AGPDatabase CustomViewSchema = null;

		/// <summary>
		/// Link databases in list order. The JSON key LINKDBS belongs to this list, not to the
		/// LINKDBS field below, which is excluded from both serializers.
		/// </summary>
		[JsonProperty(PropertyName="LINKDBS")]
		[XmlElement("LinkDatabase")]
		[ComVisible(false)]
		public List<AGPLinkDatabase> LinkDBs = new List<AGPLinkDatabase>();

		[JsonIgnore()]
		[XmlIgnore()]
		public AGPDatabases LINKDBS = new AGPDatabases();

		[JsonIgnore()]
		[XmlIgnore()]
		public string ProjErrDb = string.Empty;

		/// <summary>
		/// DBSeq of the current link database, set by LinkDBItem and LinkDBSeq. curLinkDBName
		/// returns empty when no entry has this sequence, as with the initial 0.
		/// </summary>
		private int m_curDBSeq = 0;
		[JsonIgnore()]
		[XmlIgnore]
		public string curLinkDBName {
			get {
				AGPLinkDatabase Db = LinkDBs.Find(Db => Db.DBSeq == m_curDBSeq);
				return Db != null ? Db.DBID : string.Empty;
			}
		}

		[JsonIgnore()]
		[XmlIgnore]
		public string curLinkDBSeq {
			get {
				return m_curDBSeq.ToString();
			}
		}

		[JsonIgnore()]
		[XmlIgnore]
		public int LinkDBCount {
			get {
				return LinkDBs.Count;
			}
		}

		/// <summary>
		/// Exact, case-sensitive match on DBID.
		/// </summary>
		public bool LinkDBExist(string Index) 
		{
			return LinkDBs.Exists(Db => Db.DBID == Index);
		}

		/// <summary>
		/// Looks up by name. On a hit it also makes that entry current; on a miss the cursor keeps
		/// its old value.
		/// </summary>
		public AGPLinkDatabase LinkDBItem(string Index)
		{
			AGPLinkDatabase li = LinkDBs.Find(Db => Db.DBID == Index);
			if (li != null) {
				m_curDBSeq = li.DBSeq;
				return li;
			}
			else
				return null;
		}

		/// <summary>
		/// Looks up by the stored DBSeq, not by list position. A hit moves the current cursor.
		/// </summary>
		public AGPLinkDatabase LinkDBSeq(int Index)
		{
			foreach (AGPLinkDatabase li in LinkDBs)
			{
				if (li.DBSeq == Index)
				{
					m_curDBSeq = li.DBSeq;
					return li;
				}
			}
			return null;
		}


		/// <summary>
		/// Duplicate names are refused and reported through ProjErr. A new entry gets DBSeq = count
		/// + 1, so with sequences 1 and 2 the next one is 3. The cursor is set from the main DB's
		/// DBSeq, not from the new entry.
		/// </summary>
		public void AddLinkDb(string Name) {
			AGPLinkDatabase li = new AGPLinkDatabase();
			if (LinkDBExist(Name)) ProjErr = "database '" + Name + "' already exists!";
			else {
				ProjErr = "";
				li.DBID = Name;
				li.DBSeq = LinkDBs.Count + 1;
				m_curDBSeq = DB.DBSeq;
				LinkDBs.Add(li);
			}
		}

		/// <summary>
		/// Every entry at or above the removed sequence, the removed one included, drops by one
		/// before removal. For sequences 1,2,3, deleting 2 gives 1,1,2 and then 1,2 after Remove.
		/// An unknown name does nothing.
		/// </summary>
		public void DeleteLinkDb(string Index) {
			AGPLinkDatabase li = LinkDBs.Find(Db => Db.DBID == Index);
			if (li != null) {
				int Seq = li.DBSeq;
				foreach (AGPLinkDatabase item in LinkDBs) {
					if (item.DBSeq >= Seq) item.DBSeq--;
				}
				LinkDBs.Remove(li);
			}
		}

		/// <summary>
		/// Serialized list of extensions, named Extensions in JSON and Extension elements in XML.
		/// The Extensions field below has the same JSON name but is excluded from both serializers.
		/// </summary>
		[JsonProperty(PropertyName="Extensions")]
		[XmlElement("Extension")]
		[ComVisible(false)]
		public List<AGPExtension> _Extensions = new List<AGPExtension>();

		[JsonIgnore()]
		[XmlIgnore()]
		public AGPExtensions Extensions = new AGPExtensions();

		/// <summary>
		/// Name and Seq of the current extension. Set by ExtensionItem, ExtensionSeq and
		/// AddExtension.
		/// </summary>
		private string m_CurrentExtName = string.Empty;
		private int m_CurrentExtSeq = 0;
		[JsonIgnore()]
		[XmlIgnore]
		public string CurrentExtensionName {
			get {
				return m_CurrentExtName;
			}
		}

		[JsonIgnore()]
		[XmlIgnore]
		public int CurrentExtensionSequence {
			get {
				return m_CurrentExtSeq;
			}
		}

		[JsonIgnore()]
		[XmlIgnore]
		public int ExtensionCount
		{
			get {
				return _Extensions.Count;
			}
		}

		/// <summary>
		/// Exact, case-sensitive match on Name.
		/// </summary>
		public bool ExtensionExist(string Index) => _Extensions.Exists(Ext => Ext.Name == Index);

		/// <summary>
		/// Name lookup. A hit makes the entry current.
		/// </summary>
		public AGPExtension ExtensionItem(string Index)
		{
			AGPExtension li = _Extensions.Find(Ext => Ext.Name == Index);
			if (li != null) {
				m_CurrentExtName = li.Name;
				m_CurrentExtSeq = li.Seq;
				return li;
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Positional lookup: Index 1 is the first list element, whatever its Seq. Indexes outside
		/// 1..count return null without touching the cursor.
		/// </summary>
		public AGPExtension ExtensionItem(int Index)
		{
			if (Index >= 1 && Index <= _Extensions.Count) {
				AGPExtension li = _Extensions.ElementAt(Index - 1);
				m_CurrentExtName = li.Name;
				m_CurrentExtSeq = li.Seq;
				return li;
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Looks up by the Seq value rather than by position.
		/// </summary>
		public AGPExtension ExtensionSeq(int Index)
		{
			AGPExtension li = _Extensions.Find(Ext => Ext.Seq == Index);
			if (li != null) {
				m_CurrentExtName = li.Name;
				m_CurrentExtSeq = li.Seq;
				return li;
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Returns false only for an empty name; a null name is not caught here. An existing name
		/// is made current and counts as success. A new entry gets Seq = count + 1 and becomes
		/// current.
		/// </summary>
		public bool AddExtension(string Name) 
		{
			if (Name == string.Empty) return false;
			if (ExtensionExist(Name)) {
				AGPExtension extension = ExtensionItem(Name);
				m_CurrentExtName = extension.Name;
				m_CurrentExtSeq = extension.Seq;
				return true;
			}
			AGPExtension li = new AGPExtension();
			li.Name = Name;
			li.Seq = _Extensions.Count + 1;
			m_CurrentExtName = li.Name;
			m_CurrentExtSeq = li.Seq;
			_Extensions.Add(li);
			return true;
		}

		/// <summary>
		/// Shifts down every Seq at or above the removed one, the removed one included, then
		/// removes the entry. ExtensionItem has just made the removed entry current, and nothing
		/// resets the current name or sequence afterwards.
		/// </summary>
		public bool DeleteExtension(string Index) 
		{
			if (string.IsNullOrEmpty(Index)) return false;
			if (!(ExtensionExist(Index))) return false;
			AGPExtension li = ExtensionItem(Index);
			int Seq = li.Seq;
			foreach (AGPExtension item in _Extensions)
			{
				if (item.Seq >= Seq) item.Seq--;
			}
			return _Extensions.Remove(li);
		}

		/// <summary>
		/// Master/detail pairs, written as MasterDetail elements in XML and under the field name in
		/// JSON.
		/// </summary>
		[XmlElement("MasterDetail")]
		[ComVisible(false)]
		public List<AGPMasterDetail> MasterDetails = new List<AGPMasterDetail>();

		/// <summary>
		/// Seq of the current pair, read by curMasterTable and curDetailTable.
		/// </summary>
		private int m_curMdSeq = 0;
		[JsonIgnore()]
		[XmlIgnore]
		public int curMasterDetailSeq {
			get {
				return m_curMdSeq;
			}
		}

		[JsonIgnore()]
		[XmlIgnore]
		public int MasterDetailCount {
			get {
				return MasterDetails.Count;
			}
		}

		/// <summary>
		/// Pair match, exact and case-sensitive on both table names. The order matters: (A,B) and
		/// (B,A) are different pairs.
		/// </summary>
		public bool MasterDetailExist(string MasterTable, string DetailTable) 
		{
			foreach(AGPMasterDetail item in MasterDetails)
			{
				if (item.MasterTable == MasterTable && item.DetailTable == DetailTable) return true;
			}
			return false;
		}

		/// <summary>
		/// A hit makes the pair current.
		/// </summary>
		public AGPMasterDetail MasterDetailItem(string MasterTable, string DetailTable)
		{
			foreach (AGPMasterDetail li in MasterDetails)
			{
				if (li.MasterTable == MasterTable && li.DetailTable == DetailTable)
				{
					m_curMdSeq = li.Seq;
					return li;
				}
			}
			return null;
		}

		/// <summary>
		/// Seq lookup that leaves the current cursor unchanged.
		/// </summary>
		public AGPMasterDetail MasterDetailSeq(int Index)
		{
			foreach (AGPMasterDetail li in MasterDetails)
			{
				if (li.Seq == Index) return li;
			}
			return null;
		}

		/// <summary>
		/// Scans for the pair whose Seq equals the cursor and returns empty when there is none.
		/// </summary>
		[JsonIgnore()]
		[XmlIgnore]
		public string curMasterTable {
			get {
				foreach(AGPMasterDetail item in MasterDetails) {
					if (item.Seq == curMasterDetailSeq) return item.MasterTable;
				}
				return string.Empty;
			}
		}

		[JsonIgnore()]
		[XmlIgnore]
		public string curDetailTable {
			get {
				foreach(AGPMasterDetail item in MasterDetails) {
					if (item.Seq == curMasterDetailSeq) return item.DetailTable;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Both names are required. An existing pair is made current and returns true. A new pair
		/// gets Seq = count + 1 before being added, and then the whole list is renumbered.
		/// </summary>
		public bool AddMasterDetail(string MasterTable, string DetailTable) 
		{
			if (string.IsNullOrEmpty(MasterTable) || string.IsNullOrEmpty(DetailTable)) return false;
			if (MasterDetailExist(MasterTable, DetailTable)) {
				AGPMasterDetail md = MasterDetailItem(MasterTable, DetailTable);
				m_curMdSeq = md.Seq;
				return true;
			}
			
			AGPMasterDetail item = new AGPMasterDetail();
			item.MasterTable = MasterTable;
			item.DetailTable = DetailTable;
			item.Seq = MasterDetailCount + 1;
			m_curMdSeq = item.Seq;

			MasterDetails.Add(item);

			// Renumbers by list position, so a Seq out of step in a loaded file is corrected here.
			CheckMasterDetailSequence();
			
			return true;
		}

		/// <summary>
		/// MasterDetailItem first makes the removed pair current. Afterwards the list is renumbered
		/// 1..n by position.
		/// </summary>
		public bool DeleteMasterDetail(string MasterTable, string DetailTable) 
		{
			if (string.IsNullOrEmpty(MasterTable) || string.IsNullOrEmpty(DetailTable)) return false;
			if (MasterDetailExist(MasterTable, DetailTable)) {
				AGPMasterDetail li = MasterDetailItem(MasterTable, DetailTable);
				int Seq = li.Seq;
				foreach (AGPMasterDetail item in MasterDetails) {
					if (item.Seq >= Seq)
						li.Seq--;
				}
				MasterDetails.Remove(li);
				CheckMasterDetailSequence();
				// Keeps the cursor in range. With three pairs and the current one at 3, deleting
				// it leaves the count at 2 and the cursor at 2. With no pairs left, the cursor
				// becomes 0.
				if (m_curMdSeq > MasterDetailCount) m_curMdSeq = MasterDetailCount;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Sets each entry's Seq to its 1-based list position, so the order of MasterDetails
		/// decides the numbering.
		/// </summary>
		public void CheckMasterDetailSequence() 
		{
			for(int i=0; i<MasterDetailCount; i++)
			{
				AGPMasterDetail li = MasterDetails[i];
				if (li.Seq != i+1) li.Seq = i+1;
			}
		}


		/// <summary>
		/// Custom scripts keyed by type, code type, name, control id and two extra keys.
		/// </summary>
		[XmlElement("CustomScript")]
		[ComVisible(false)]
		public List<AGPCustomScript> CustomScripts = new List<AGPCustomScript>();

		private int m_curScriptSeq = 0;
		[JsonIgnore()]
		[XmlIgnore]
		public int curScriptSeq
		{
			get {
				return m_curScriptSeq;
			}
		}

		[JsonIgnore()]
		[XmlIgnore]
		public int ScriptCount
		{
			get {
				return CustomScripts.Count;
			}
		}

		/// <summary>
		/// Null arguments and null item fields are compared as empty strings.
		/// </summary>
		public bool ScriptExist(string ScriptType, string CodeType, string Name, string CtrlID, string L1Key, string L2Key) 
		{
			string sScriptType = ScriptType ?? string.Empty;
			string sCodeType = CodeType ?? string.Empty;
			string sName = Name ?? string.Empty;
			string sCtrlID = CtrlID ?? string.Empty;
			string sL1Key = L1Key ?? string.Empty;
			string sL2Key = L2Key ?? string.Empty;
			foreach(AGPCustomScript item in CustomScripts)
			{
				string sItemType = item.ScriptType ?? string.Empty;
				string sItemCodeType = item.ScriptCodeType ?? string.Empty;
				string sItemName = item.ScriptName ?? string.Empty;
				string sItemCtrlID = item.ScriptCtrlID ?? string.Empty;
				string sItemL1Key = item.ScriptL1Key ?? string.Empty;
				string sItemL2Key = item.ScriptL2Key ?? string.Empty;
				// Type, code type, name and control id are compared case-insensitively. L1Key and
				// L2Key must match exactly.
				if (sItemType.ToLowerInvariant() == sScriptType.ToLowerInvariant()  && sItemCodeType.ToLowerInvariant() == sCodeType.ToLowerInvariant()
					&& sItemName.ToLowerInvariant() == sName.ToLowerInvariant() && sItemCtrlID.ToLowerInvariant() == sCtrlID.ToLowerInvariant()
					&& sItemL1Key == sL1Key && sItemL2Key == sL2Key) return true;
				// Special case for a template script asked for with empty name and control id. It
				// then matches any item with the same type, code type and keys, whatever that
				// item's name or control id. ScriptItem has no such fallback.
				if (sScriptType.ToLowerInvariant() == "template" && sName == string.Empty && sCtrlID == string.Empty) {
					if (sItemType.ToLowerInvariant() == sScriptType.ToLowerInvariant()  && sItemCodeType.ToLowerInvariant() == sCodeType.ToLowerInvariant()
						&& sItemL1Key == sL1Key && sItemL2Key == sL2Key) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same rules as the first test in ScriptExist. A hit makes the script current.
		/// </summary>
		public AGPCustomScript ScriptItem(string ScriptType, string CodeType, string Name, string CtrlID, string L1Key, string L2Key)
		{
			string sScriptType = ScriptType ?? string.Empty;
			string sCodeType = CodeType ?? string.Empty;
			string sName = Name ?? string.Empty;
			string sCtrlID = CtrlID ?? string.Empty;
			string sL1Key = L1Key ?? string.Empty;
			string sL2Key = L2Key ?? string.Empty;
			foreach (AGPCustomScript li in CustomScripts)
			{
				string sItemType = li.ScriptType ?? string.Empty;
				string sItemCodeType = li.ScriptCodeType ?? string.Empty;
				string sItemName = li.ScriptName ?? string.Empty;
				string sItemCtrlID = li.ScriptCtrlID ?? string.Empty;
				string sItemL1Key = li.ScriptL1Key ?? string.Empty;
				string sItemL2Key = li.ScriptL2Key ?? string.Empty;
				if (sItemType.ToLowerInvariant() == sScriptType.ToLowerInvariant() && sItemCodeType.ToLowerInvariant() == sCodeType.ToLowerInvariant() && sItemName.ToLowerInvariant() == sName.ToLowerInvariant()
					&& sItemCtrlID.ToLowerInvariant() == sCtrlID.ToLowerInvariant() && sItemL1Key == sL1Key && sItemL2Key == sL2Key)
				{
					m_curScriptSeq = li.Seq;
					return li;
				}
			}
			return null;
		}


		/// <summary>
		/// Seq lookup that leaves the current cursor unchanged.
		/// </summary>
		public AGPCustomScript ScriptSeq(int Index)
		{
			foreach (AGPCustomScript li in CustomScripts)
			{
				if (li.Seq == Index) return li;
			}
			return null;
		}

		/// <summary>
		/// Type, code type and name are required; control id and keys may be empty. An existing
		/// match becomes current. A new script gets Seq = count + 1 and becomes current. This
		/// method does not set the dirty flag.
		/// </summary>
		public bool AddScript(string ScriptType, string CodeType, string Name, string CtrlID, string L1Key, string L2Key) 
		{
			string sScriptType = ScriptType ?? string.Empty;
			string sCodeType = CodeType ?? string.Empty;
			string sName = Name ?? string.Empty;
			string sCtrlID = CtrlID ?? string.Empty;
			string sL1Key = L1Key ?? string.Empty;
			string sL2Key = L2Key ?? string.Empty;
			if (sScriptType == string.Empty || sCodeType == string.Empty || sName == string.Empty)
				return false;
			// ScriptItem is called without a null check. A name-bearing call always has a
			// non-empty name, so ScriptExist's template fallback cannot apply here and the first
			// test is the one that matched.
			if (ScriptExist(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key)) {
				m_curScriptSeq = ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key).Seq;
				return true;
			}
			
			AGPCustomScript item = new AGPCustomScript();
			item.ScriptType = sScriptType;
			item.ScriptCodeType = sCodeType;
			item.ScriptName = sName;
			item.ScriptCtrlID = sCtrlID;
			item.ScriptL1Key = sL1Key;
			item.ScriptL2Key = sL2Key;
			item.Seq = ScriptCount + 1;
			m_curScriptSeq = item.Seq;
			
			CustomScripts.Add(item);
			return true;
		}

		/// <summary>
		/// Renames the L1Key on every script whose key equals OldName exactly. It returns true even
		/// when no script matched.
		/// </summary>
		public bool ChangeScript(string OldName, string NewName)
		{
			if (string.IsNullOrEmpty(OldName) || string.IsNullOrEmpty(NewName))
				return false;
			foreach (AGPCustomScript li in CustomScripts)
			{
				if (li.ScriptL1Key == OldName) li.ScriptL1Key = NewName;
			}
			return true;
		}

		/// <summary>
		/// Same match rules and required fields as AddScript.
		/// </summary>
		public bool DeleteScript(string ScriptType, string CodeType, string Name, string CtrlID, string L1Key, string L2Key)
		{
			string sScriptType = ScriptType ?? string.Empty;
			string sCodeType = CodeType ?? string.Empty;
			string sName = Name ?? string.Empty;
			string sCtrlID = CtrlID ?? string.Empty;
			string sL1Key = L1Key ?? string.Empty;
			string sL2Key = L2Key ?? string.Empty;
			if (sScriptType == string.Empty || sCodeType == string.Empty || sName == string.Empty)
				return false;
			if (ScriptExist(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key))
			{
				AGPCustomScript li = ScriptItem(sScriptType, sCodeType, sName, sCtrlID, sL1Key, sL2Key);
				int Seq = li.Seq;
				foreach (AGPCustomScript item in CustomScripts)
				{
					if (item.Seq >= Seq)
						item.Seq--;
				}
				CustomScripts.Remove(li);
				// Unlike AddScript, deleting a script raises the dirty flag itself.
				AGPVars.IsDirty = true;
				return true;
			}
			else
				return false;
		}




		/// <summary>
		/// Serialized menu list: Menus in JSON, Menu elements in XML. The Menus field below is
		/// runtime-only.
		/// </summary>
		[JsonProperty(PropertyName="Menus")]
		[XmlElement("Menu")]
		[ComVisible(false)]
		public List<AGPMenu> _Menus = new List<AGPMenu>();

		[JsonIgnore()]
		[XmlIgnore()]
		public AGPMenus Menus = new AGPMenus();

		[JsonIgnore()]
		[XmlIgnore]
		public int MenuCount {
			get { return _Menus.Count; }
		}

		/// <summary>
		/// Highest MenuId in the list, or 0 when the list is empty, so the first generated id is 1.
		/// </summary>
		[XmlIgnore()]
		private int MaxMenuId {
			get {
				int i = 0;
				foreach (AGPMenu item in _Menus)
				{
					if (item.MenuId > i) i = item.MenuId;
				}
				return i;
			}
		}

		/// <summary>
		/// Positional lookup (1-based), independent of MenuId.
		/// </summary>
		public AGPMenu MenuItem(int Id) {
			if (Id >= 1 && Id <= _Menus.Count)
				return _Menus.ElementAt(Id - 1);
			else
				return null;
		}

		public bool MenuHasId(int Id)
		{
			return _Menus.Exists(Menu => Menu.MenuId == Id);
		}

		public AGPMenu GetMenuItemById(int Id)
		{
			return _Menus.Find(Menu => Menu.MenuId == Id);
		}

		/// <summary>
		/// A table menu is identified by its source and URL, both compared exactly. Custom-URL
		/// menus are never matched here.
		/// </summary>
		public bool MenuHasTable(string Source, string Name)
		{
			return _Menus.Exists(Menu => (Menu.MenuSource == Source && Menu.MenuUrl == Name && !(Menu.MenuCustomUrl)));
		}

		public AGPMenu GetMenuItemByTableName(string Source, string Name)
		{
			return _Menus.Find(Menu => (Menu.MenuSource == Source && Menu.MenuUrl == Name && !(Menu.MenuCustomUrl)));
		}

		/// <summary>
		/// For table menus (MenuCustomUrl false), the URL is required and must not already be used
		/// with the same source. Custom-URL menus skip both checks and may repeat.
		/// </summary>
		public bool AddMenu(int MenuId = -1, string MenuText = "", int MenuParentId = -1, bool MenuGroup = false,
		string MenuSource = "", string MenuExtUrl = "", int MenuAnonymous = 0, string MenuSecurity = "",
		string MenuUrl = "", bool MenuCustomUrl = false, int MenuLevel = 0, bool MenuShow = true, int MenuDisplayOrder = -1,
		string MenuIconClass = ""
		)
		{
			if (!(MenuCustomUrl))
			{
				if (string.IsNullOrEmpty(MenuUrl)) return false;
				if (MenuHasTable(MenuSource, MenuUrl)) return false;
			}

			int iNewMenuId = 0;
			// An id that is missing (-1 or below) or already taken is replaced by max + 1. With
			// ids 3 and 7, a request for 3 yields 8. A free id such as 5 is kept as given.
			if (MenuId <= -1 || MenuHasId(MenuId))
			{
				iNewMenuId = MaxMenuId + 1;
			}
			else
			{
				iNewMenuId = MenuId;
			}

			AGPMenu Menu = new AGPMenu();
			Menu.MenuId = iNewMenuId;
			Menu.MenuText = MenuText;
			Menu.MenuParentId = MenuParentId;
			Menu.MenuGroup = MenuGroup;
			Menu.MenuSource = MenuSource;
			Menu.MenuExtUrl = MenuExtUrl;
			Menu.MenuAnonymous = MenuAnonymous;
			Menu.MenuSecurity = MenuSecurity;
			Menu.MenuUrl = MenuUrl;
			Menu.MenuCustomUrl = MenuCustomUrl;
			Menu.MenuLevel = MenuLevel;
			Menu.MenuShow = MenuShow;
			Menu.MenuDisplayOrder = MenuDisplayOrder;
			Menu.MenuIconClass = MenuIconClass;

			_Menus.Add(Menu);
			return true;
		}

		/// <summary>
		/// Updates every field except MenuId. The menu must exist, and its custom-URL flag cannot
		/// be switched.
		/// </summary>
		public bool ChangeMenu(int MenuId, string MenuText, int MenuParentId, bool MenuGroup,
		string MenuSource, string MenuExtUrl, int MenuAnonymous, string MenuSecurity,
		string MenuUrl, bool MenuCustomUrl, int MenuLevel, bool MenuShow, int MenuDisplayOrder,
		string MenuIconClass
		)
		{
			if (!(MenuCustomUrl))
			{
				if (string.IsNullOrEmpty(MenuUrl)) return false;
			}
			
			AGPMenu Menu = GetMenuItemById(MenuId);
			if (Menu == null) return false;
			if (!(MenuCustomUrl == Menu.MenuCustomUrl)) return false;
			// A table menu may not take a source/URL already used by a different menu. Matching
			// itself is allowed, so re-saving unchanged values succeeds.
			if (!(Menu.MenuCustomUrl)) 
			{
				AGPMenu mi = GetMenuItemByTableName(MenuSource, MenuUrl);
				if (mi != null) {
					if (!(mi.MenuId == MenuId)) return false;
				}
			}

			Menu.MenuText = MenuText;
			Menu.MenuParentId = MenuParentId;
			Menu.MenuGroup = MenuGroup;
			Menu.MenuSource = MenuSource;
			Menu.MenuExtUrl = MenuExtUrl;
			Menu.MenuAnonymous = MenuAnonymous;
			Menu.MenuSecurity = MenuSecurity;
			Menu.MenuUrl = MenuUrl;
			Menu.MenuCustomUrl = MenuCustomUrl;
			Menu.MenuLevel = MenuLevel;
			Menu.MenuShow = MenuShow;
			Menu.MenuDisplayOrder = MenuDisplayOrder;
			Menu.MenuIconClass = MenuIconClass;
			
			return true;
		}

		public bool DeleteMenu(int Id)
		{
			AGPMenu Menu = GetMenuItemById(Id);
			if (Menu == null) return false;
			int currentMenuId = Menu.MenuId;
			// Phrase removal uses the language object of the project held in AGPVars.PROJ, not
			// this instance's Language field. Only direct children are re-rooted (parent set to
			// -1); grandchildren keep their parent.
			if (_Menus.Remove(Menu)) {
					// delete any menu language phrases associated with the deleted menu
					AGPVars.PROJ.Language.DeleteMenuPhrase(currentMenuId);
					// remove any associations to this menu
					foreach (AGPMenu m in _Menus) {
						// remove parent id if the deleted menu was a parent
						if (m.MenuParentId == currentMenuId) m.MenuParentId = -1;
					}
					return true;
			}
			else
				return false;
		}

		/// <summary>
		/// FindAll returns a separate list, so DeleteMenu can change _Menus inside the loop. The
		/// match is exact, so a null source only matches menus whose source is null.
		/// </summary>
		public bool DeleteMenuBySource(string Source)
		{
			List<AGPMenu> Ms = _Menus.FindAll(m => m.MenuSource == Source);
			if (Ms.Count == 0) return false; 
			foreach (AGPMenu M in Ms) DeleteMenu(M.MenuId);
			return true;
		}

		/// <summary>
		/// Removes table menus for this URL that have no source. Menus from other sources with the
		/// same URL stay.
		/// </summary>
		public bool DeleteMenuByTableName(string TableName)
		{
			List<AGPMenu> Ms = _Menus.FindAll(m => { return ((!m.MenuCustomUrl) && m.MenuUrl == TableName && (string.IsNullOrEmpty(m.MenuSource))); });
			if (Ms.Count == 0) return false; 
			foreach (AGPMenu M in Ms) DeleteMenu(M.MenuId);
			return true;
		}

		/// <summary>
		/// Orders _Menus depth-first: each root (MenuParentId -1) by MenuDisplayOrder, each
		/// followed by its children, then theirs. Children are pushed in reverse order so the
		/// lowest display order pops first. A menu whose parent id is neither -1 nor an existing
		/// MenuId is sorted as a root.
		/// </summary>
		public void SortMenu()
		{
		    var menuStack = new Stack<AGPMenu>();
		    // Roots are sorted ascending and then reversed before pushing, so the lowest order
		    // ends up on top. For roots with orders 2 and 1, the push order is 2 then 1, and the
		    // menu with order 1 pops first.
		    foreach (var mnu in _Menus.Where(x => x.MenuParentId == -1 || !MenuHasId(x.MenuParentId)).OrderBy(y=>y.MenuDisplayOrder).Reverse())
		        menuStack.Push(mnu);

		    // Parent must be in result before any of its children
		    var result = new List<AGPMenu>();
		    while (menuStack.Any())
		    {
		        var currentMenu = menuStack.Pop();

		        // Children are pushed after their parent is popped. The whole subtree is emitted
		        // before the parent's next sibling is popped.
		        foreach (var mnu in _Menus.Where(x => x.MenuParentId == currentMenu.MenuId).OrderBy(y=>y.MenuDisplayOrder).Reverse())
		            menuStack.Push(mnu);

		        result.Add(currentMenu);
		    }
		    // Replaces the list with the ordered result. Only menus reached from a root or orphan
		    // start are kept.
		    _Menus = result;
		}

		/// <summary>
		/// Active template controls. XmlSerializer skips them, but Json.NET writes them.
		/// </summary>
		[XmlIgnore()]
		[ComVisible(false)]
		public List<AGPControl> Controls = new List<AGPControl>();

		/// <summary>
		/// Metadata from the last LoadControls call on the main controls. The Ext* pair below holds
		/// the same for extension controls.
		/// </summary>
		[JsonIgnore()]
		[XmlIgnore()]
		internal Dictionary<string, string> ControlFileMetaData = new Dictionary<string, string>();

		[JsonIgnore()]
		[XmlIgnore()]
		internal List<AGPControl> ExtControls = new List<AGPControl>();

		[JsonIgnore()]
		[XmlIgnore()]
		internal Dictionary<string, string> ExtControlFileMetaData = new Dictionary<string, string>();

		[JsonIgnore()]
		[XmlIgnore]
		internal int ControlCount {
			get { return Controls.Count; }
		}

		[JsonIgnore()]
		[XmlIgnore()]
		public AGControlItems ControlList = new AGControlItems();

		/// <summary>
		/// 1-based position of the current control, set by ControlItem. 0 means none.
		/// </summary>
		private int m_CurrentControlIndex = 0;

		/// <summary>
		/// Exact, case-sensitive match on CtrlID.
		/// </summary>
		internal bool ControlExist(string sId)
		{
			return Controls.Find(c => c.CtrlID == sId) != null;
		}

		/// <summary>
		/// Returns null when the cursor is 0 or past the end, for example after the list has
		/// shrunk.
		/// </summary>
		internal AGPControl CurrentControl()
		{
			if (m_CurrentControlIndex >= 1 && m_CurrentControlIndex <= ControlCount) return Controls.ElementAt(m_CurrentControlIndex - 1);
			else return null;
		}

		/// <summary>
		/// A string is looked up as a control id. A short or int is taken as a 1-based position.
		/// Either kind of hit moves the cursor. Any other type, such as long, returns null.
		/// </summary>
		internal AGPControl ControlItem(object Index) {
			if (Index is string)
			{ // Control ID
				string sId = (string)Index;
				int i = Controls.FindIndex(c => c.CtrlID == sId);
				if (i >= 0)
				{
					m_CurrentControlIndex = i + 1;
					return Controls.ElementAt(i);
				}
			}
			else if (Index is short || Index is int) // By Sequence
			{
				int iIndex = Convert.ToInt32(Index);
				if (iIndex >= 1 && iIndex <= ControlCount)
				{
					m_CurrentControlIndex = iIndex;
					return Controls.ElementAt(iIndex - 1);
				}
			}
			return null;
		}

		/// <summary>
		/// Both lists are passed by ref and filled in place, so the caller's list objects are
		/// reused. Returns false with ProjErr set on a bad root name or on any exception.
		/// </summary>
		internal bool LoadControls(string Filename, ref List<AGPControl> Ctrls, ref Dictionary<string, string> MetaData, bool Validate = true) {
			XmlDocument xd = new XmlDocument();
			// With no resolver, the XmlDocument does not fetch external DTDs or entities while
			// loading.
			xd.XmlResolver = null;
			try {
				xd.Load(Filename);
				XmlNode xNode = xd.DocumentElement;
				// Only the root name's prefix is checked, ignoring case. With a product name
				// "Abc", a root named "ABCcontrols" is cut to "ABC" and passes. A failed check
				// returns before either list is touched, so both keep their old contents.
				if (Validate) {
					// validate root name
					string s = xNode.Name;
					if (s.Length > AGPVars.ProductName.Length) s = s.Substring(0, AGPVars.ProductName.Length);
					if (s.ToLowerInvariant() != AGPVars.ProductName.ToLowerInvariant()) {
						ProjErr = "Incorrect control file (root name = " + s + ") found. Please check if you are using the correct template file.";
						return false;
					}
				}

				// get meta data
				MetaData.Clear();

				// Cleared first, because Dictionary.Add throws on a duplicate key.
				MetaData.Add("date", common.GetNodeAtt(xNode,"date"));
				MetaData.Add("version", common.GetNodeAtt(xNode,"version"));
				MetaData.Add("desc", common.GetNodeAtt(xNode,"desc"));
				MetaData.Add("author", common.GetNodeAtt(xNode,"author"));

				XmlNodeList xNodeList = xd.DocumentElement.SelectNodes("control");
				// Cleared before loading. If Ctrl.Load throws part-way, the list keeps the
				// controls already read, and the method returns false.
				Ctrls.Clear();
	 			foreach(XmlNode xn in xNodeList) {
					AGPControl Ctrl = new AGPControl();
					Ctrl.Load(xn);
					Ctrls.Add(Ctrl);
				}
			}
			catch (Exception ex) {
				// Any failure, from a missing file to malformed XML, ends up here.
				ProjErr = "Load control file failed. Error: " + ex.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Refuses a control whose id is already present. Otherwise it copies the fields into a new
		/// instance, so the stored control is not the one passed in.
		/// </summary>
		internal bool AddControl(AGPControl Ctrl)
		{
			if (ControlExist(Ctrl.CtrlID)) return false;
			AGPControl Item = new AGPControl();
			Item.CtrlID = Ctrl.CtrlID;
			Item.CtrlType = Ctrl.CtrlType;
			Item.CtrlIFiles = Ctrl.CtrlIFiles;
			Item.CtrlIFolder = Ctrl.CtrlIFolder;
			Item.CtrlOFile = Ctrl.CtrlOFile;
			Item.CtrlOExt = Ctrl.CtrlOExt;
			Item.CtrlOFolder = Ctrl.CtrlOFolder;
			Item.CtrlOFolderID = Ctrl.CtrlOFolderID;
			Item.CtrlCond = Ctrl.CtrlCond;
			Item.CtrlTagExt = Ctrl.CtrlTagExt;
			Item.CtrlParm = Ctrl.CtrlParm;
			Item.CtrlSpace = Ctrl.CtrlSpace;
			Item.CtrlExt = Ctrl.CtrlExt;
			Item.CtrlAction = Ctrl.CtrlAction;
			Item.CtrlOverwrite = Ctrl.CtrlOverwrite;
			// Sessions are 1-based. Each session of the passed control has its SessExt overwritten
			// with the control's CtrlExt before being added. This also changes the caller's
			// object.
			for (int i = 1; i <= Ctrl.SessionCount; i++) {
				Ctrl.SessionItem(i).SessExt = Ctrl.CtrlExt;
				Item.AddSession(Ctrl.SessionItem(i), "", "");
			}
			Controls.Add(Item);
			return true;
		}

		/// <summary>
		/// Matches on both id and type, while AddControl checks the id alone.
		/// </summary>
		internal bool DeleteControl(AGPControl Ctrl)
		{
			AGPControl li = Controls.Find(c => c.CtrlID == Ctrl.CtrlID && c.CtrlType == Ctrl.CtrlType);
			if (li != null) {
				Controls.Remove(li);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Project, menu and table phrases are written to XML only. Field phrases below go to both
		/// XML and JSON.
		/// </summary>
		[XmlElement("ProjectPhrase")]
		[ComVisible(false)]
		[JsonIgnore()]
		public List<AGPLanguage.AGProjectPhrase> ProjectPhrases = new List<AGPLanguage.AGProjectPhrase>();

		[XmlElement("MenuPhrase")]
		[ComVisible(false)]
		[JsonIgnore()]
		public List<AGPLanguage.AGMenuPhrase> MenuPhrases = new List<AGPLanguage.AGMenuPhrase>();

		[XmlElement("TablePhrase")]
		[ComVisible(false)]
		[JsonIgnore()]
		public List<AGPLanguage.AGTablePhrase> TablePhrases = new List<AGPLanguage.AGTablePhrase>();

		[JsonProperty(PropertyName="FieldPhrases")]
		[XmlElement("FieldPhrase")]
		[ComVisible(false)]
		public List<AGPLanguage.AGFieldPhrase> FieldPhrases = new List<AGPLanguage.AGFieldPhrase>();


		/// <summary>
		/// Internal and without attributes, so neither XmlSerializer nor Json.NET, which take
		/// public members by default, writes it.
		/// </summary>
		internal List<AGProjectCommit> _ProjectCommits = new List<AGProjectCommit>();

		[JsonIgnore()]
		[XmlIgnore]
		public int CommitCount {
			get {
				return _ProjectCommits.Count;
			}
		}

		/// <summary>
		/// Positional lookup, 1-based; out-of-range indexes return null.
		/// </summary>
		public AGProjectCommit CommitItem(int Index)
		{
			if (Index >= 1 && Index <= CommitCount)
				return _ProjectCommits.ElementAt(Index - 1);
			else
				return null;
		}

		/// <summary>
		/// Included in JSON but not in XML.
		/// </summary>
		[XmlIgnore()]
		[ComVisible(false)]
		public AGPCodeBase CodeBase = new AGPCodeBase();

		[JsonIgnore()]
		[XmlIgnore()]
		public AGPLanguage Language = new AGPLanguage();

		[JsonIgnore()]
		[XmlIgnore()]
		public AGPKeyword Keyword = new AGPKeyword();

		/// <summary>
		/// Null until something assigns it. GenCacheExt defaults to "js".
		/// </summary>
		[JsonIgnore()]
		[XmlIgnore()]
		internal AGPCache GenCache = null;

		[JsonIgnore()]
		[XmlIgnore()]
		internal string GenCacheExt = "js";

		[JsonIgnore()]
		[XmlIgnore()]
		internal AGPFileCache FileCache = new AGPFileCache();

		[JsonIgnore()]
		[XmlIgnore()]
		internal AGPSettings Settings = new AGPSettings();

		/// <summary>
		/// App settings, unique by AppSettingID with exact matching.
		/// </summary>
		[JsonProperty(PropertyName="AppSettings")]
		[XmlElement("AppSetting")]
		[ComVisible(false)]
		public List<AGPAppSetting> AppSettings = new List<AGPAppSetting>();

		/// <summary>
		/// Fails on a duplicate id and otherwise appends. No validation is done on the other
		/// values.
		/// </summary>
		public bool AddAppSetting(string sId, string sName, string sType, string sValues, string sDefaultValue, string sTemplate, string sAttributes)
		{
			if (AppSettingExist(sId)) return false;
			AGPAppSetting item = new AGPAppSetting();
			item.AppSettingID = sId;
			item.AppSettingName = sName;
			item.AppSettingType = sType;
			item.AppSettingValues = sValues;
			item.AppSettingDefaultValue = sDefaultValue;
			item.AppSettingTemplate = sTemplate;
			item.AppSettingAttributes = sAttributes;
			AppSettings.Add(item);
			return true;
		}
		
		/// <summary>
		/// Removes the first entry with this exact id; returns false if none.
		/// </summary>
		public bool DeleteAppSetting(string sId)
		{
			AGPAppSetting li = AppSettings.Find(s => s.AppSettingID == sId);
			if (li == null) return false;
			AppSettings.Remove(li);
			return true;
		}

		public bool AppSettingExist(string Id)
		{
			return AppSettings.Exists(s => s.AppSettingID == Id);
		}

		[JsonIgnore()]
		[XmlIgnore]
		public int AppSettingCount {
			get {
				return AppSettings.Count;
			}
		}

		/// <summary>
		/// Dispatcher for callers that hold an untyped index. A string goes to the private id
		/// lookup and a short or int to the 1-based positional lookup. Anything else gives null.
		/// </summary>
		public AGPAppSetting AppSettingItem(object Index) {
			if (Index is string) return AppSettingItem((string)Index);
			else
 			if (Index is short || Index is int) return AppSettingItem(Convert.ToInt32(Index));
			else
				return null;
		}

		private AGPAppSetting AppSettingItem(string Index)
		{
			return AppSettings.Find(Item => Item.AppSettingID == Index);
		}

		private AGPAppSetting AppSettingItem(int Index)
		{
			if (Index >= 1 && Index <= AppSettings.Count)
				return AppSettings.ElementAt(Index - 1);
			else
				return null;
		}

		/// <summary>
		/// Field initializers have already created the empty lists and helpers when this runs.
		/// Setting ProjID, Product and Version through their setters raises AGPVars.IsDirty, so a
		/// new project starts out dirty.
		/// </summary>
		public AGPProject()
		{
			ProjID = AGPVars.STATUS.GetGUID();
			Product = AGPVars.ProductName;
			Version = AGPVars.ProductFullVersion;
			// Properties is passed by ref, so Settings.Load may fill it or swap in a different
			// list.
			Settings.Load(ref Properties);
			// The default keyword source is read through common.LoadRegDefault under the name
			// "Keyword" and handed to Keyword.Load.
			string strDefaultKeyword = common.LoadRegDefault("Keyword");
			Keyword.Load(strDefaultKeyword);
		}

	}
}
