/*
 * Holds one table's settings in a generated project together with its list of field definitions.
 * Most setters turn null to an empty string and set the shared AGPVars.IsDirty flag. Several
 * setters also reach into the project's menu list. Each bool and int property is written to XML
 * through a companion "_Serialized" string property, while the real property is XmlIgnore'd.
 * Fields are kept in _Fields in 1-based sequence order, and a current-field cursor moves on each
 * successful lookup. Load_ewDB fills the fields from a schema table, then builds the key, parses
 * any custom view SQL and applies the table defaults.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace DORLERO
{
	/// <summary>
	/// Persisted both by XmlSerializer, through the XmlAttribute and XmlElement markers, and by
	/// Newtonsoft.Json; members marked JsonIgnore and XmlIgnore, such as TblSync, TblSyncMessage
	/// and TblSeq, are left out of both formats.
	/// </summary>
	[System.Serializable]
	public class AGPTable
	{
		//--------------------------------------------------------------------------
		//  TABLE STATE VARIABLES
		//--------------------------------------------------------------------------
		
		//  status messages

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public bool TblSync { get; set; }
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public string TblSyncMessage { get; set; }

		// sequence
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public int TblSeq { get; set; }

		//--------------------------------------------------------------------------
		//  TABLE CUSTOM PROPERTIES
		//--------------------------------------------------------------------------

		#region "Table Attributes"

		//  new attributes

		// schema name
		[System.Xml.Serialization.XmlAttribute("TblSchema")]
		public string TblSchema
		{
			get
			{
				return _TblSchema;
			}

			set
			{
				// Any assignment marks the project dirty, even when the value is unchanged; this
				// also happens while values are loaded from the registry in LoadDefault.
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblSchema = string.Empty;
				else
					this._TblSchema = value;
			}

		}

		private string _TblSchema = string.Empty; //  table schema

		// table name
		[System.Xml.Serialization.XmlAttribute("TblName")]
		public string TblName
		{
			get
			{
				return _TblName;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblName = string.Empty;
				else
					this._TblName = value;

				// TblVar is recomputed from the name on every set, so it always follows TblName.
				// It is XmlIgnore'd, but still goes into JSON because it has no JsonIgnore.
				TblVar = AGPVars.strfieldName(this._TblName, "");

				//fld var
				Fields.TblName = this._TblName;
			}
		}
		private string _TblName = string.Empty; // property stored value
		
		// table var
		[System.Xml.Serialization.XmlIgnore]
		public string TblVar { get; set; }

		/// <summary>
		/// Alias for TblName that goes through the TblName setter. As a result, setting Key also
		/// refreshes TblVar and Fields.TblName and marks the project dirty.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public string Key
		{
			get
			{
				return TblName;
			}

			set
			{
				if (string.IsNullOrEmpty(value))
					TblName = string.Empty;
				else
					TblName = value;
			}
		}

		// table type
		[System.Xml.Serialization.XmlAttribute("TblType")]
		public string TblType
		{
			get
			{
				return _TblType;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblType = string.Empty;
				else
					this._TblType = value;
			}
		}
		private string _TblType = string.Empty; // table type

		// table primary key
		[System.Xml.Serialization.XmlIgnore]
		public string TblKey { get; set; }

		/// <summary>
		/// Builds TblKey from every field flagged FldIsPrimaryKey, taken in _Fields list order and
		/// joined with CRLF. For example, fields Id and Code give "Id\r\nCode" before sorting. With
		/// no key fields, an empty string is passed.
		/// </summary>
		public void SetTblKey()
		{
			string key = string.Empty;
			foreach (AGPField fld in this._Fields) {
				if (fld.FldIsPrimaryKey) {
					if (!string.IsNullOrEmpty(key))
						key += "\r\n";
					key += fld.FldName;
				}
			}
			// The joined names are handed to common.SortKey, and its result is stored as TblKey.
			this.TblKey = common.SortKey(key);
		}

		// generate the table
		[System.Xml.Serialization.XmlIgnore]
		public bool TblGen
		{
			get
			{
				return _TblGen;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblGen = value;
				this._TblGenList = string.Empty;
				// Only menu entries that point to this table by name are touched: not custom URLs
				// and with an empty MenuSource. Their visibility follows TblGen. TblGenList is
				// also cleared on every set.
				foreach (AGPMenu e in AGPVars.PROJ._Menus) {
					if (!e.MenuCustomUrl && string.IsNullOrEmpty(e.MenuSource)) {
						if (e.MenuUrl == this._TblName) {
							e.MenuShow = this._TblGen;
						}
					}
				}
			}
		}
		internal bool _TblGen = false; // property stored value

		/// <summary>
		/// The XML form of TblGen is "1" or "0". On read, only "1" means true.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblGen")]
		public string TblGen_Serialized {
			get {
				return this.TblGen ? "1" : "0";
			}
			set {
				// Writes the backing field directly, so deserialization does not show or hide
				// menus and does not mark the project dirty. This differs from the other
				// "_Serialized" setters, which go through their property.
				this._TblGen = value == "1";
			}
		}

		// generate the list page
		[System.Xml.Serialization.XmlAttribute("TblGenList")]
		public string TblGenList
		{
			get
			{
				return _TblGenList;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblGenList = string.Empty;
				else
					this._TblGenList = value;
			}
		}
		private string _TblGenList = string.Empty; // property stored value

		// list table on project page

		[System.Xml.Serialization.XmlIgnore]
		public bool TblList
		{
			get
			{
				return _TblList;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblList = value;
			}
		}
		private bool _TblList = false; // property stored value

		/// <summary>
		/// Same pattern as every bool "_Serialized" property in this class: the getter emits "1" or
		/// "0", and the setter treats any value other than exactly "1", including "true", as false.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblList")]
		public string TblList_Serialized
		{
			get
			{
				return this.TblList ? "1" : "0";
			}
			set
			{
				this.TblList = value=="1";
			}
		}

		// view the record
		[System.Xml.Serialization.XmlIgnore]
		public bool TblView
		{
			get
			{
				return _TblView;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblView = value;
			}
		}
		private bool _TblView = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblView")]
		public string TblView_Serialized
		{
			get
			{
				return this.TblView ? "1" : "0";
			}
			set
			{
				this.TblView = value == "1";
			}
		}

		// table caption
		[System.Xml.Serialization.XmlAttribute("TblCaption")]
		public string TblCaption
		{
			get
			{
				return _TblCaption;
			}

			set
			{
				AGPVars.IsDirty = true;

				// The old caption is kept so that menus can be matched against it after the field
				// changes.
				var TblOldCaption = this._TblCaption;
				if (string.IsNullOrEmpty(value))
					this._TblCaption = string.Empty;
				else
					this._TblCaption = value;
				// A linked menu's text is replaced only if it still equals the old caption. For
				// example, a caption change from "Orders" to "Sales" renames a menu reading
				// "Orders" but leaves "My Orders" untouched, so hand-edited menu text survives.
				foreach (AGPMenu e in AGPVars.PROJ._Menus) {
					if (!e.MenuCustomUrl && string.IsNullOrEmpty(e.MenuSource) && e.MenuUrl == this._TblName) {
						if (TblOldCaption == e.MenuText)
							e.MenuText = this._TblCaption;
					}
				}
			
			}
		}
		private string _TblCaption = string.Empty; // property stored value

		// can the table be updated
		[System.Xml.Serialization.XmlIgnore]
		public bool TblUpdatable
		{
			get
			{
				return _TblUpdatable;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblUpdatable = value;
			}
		}
		private bool _TblUpdatable = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblUpdatable")]
		public string TblUpdatable_Serialized
		{
			get
			{
				return this.TblUpdatable ? "1" : "0";
			}
			set
			{
				this.TblUpdatable = value=="1";
			}
		}

		// table query sql
		[System.Xml.Serialization.XmlAttribute("TblSQL")]
		public string TblSQL
		{
			get
			{
				return _TblSQL;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblSQL = string.Empty;
				else
					this._TblSQL = value;
			}
		}
		private string _TblSQL = string.Empty; // property stored value

		// table query error
		[System.Xml.Serialization.XmlAttribute("TblError")]
		public string TblError
		{
			get
			{
				return _TblError;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblError = string.Empty;
				else
					this._TblError = value;
			}
		}
		private string _TblError = string.Empty; // property stored value

		// multi line search text box prompt
		[System.Xml.Serialization.XmlAttribute("TblSrchType")]
		public string TblSrchType
		{
			get
			{
				return _TblSrchType;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblSrchType = string.Empty;
				else
					this._TblSrchType = value;
			}
		}
		private string _TblSrchType = string.Empty; // property stored value


		// title field
		[System.Xml.Serialization.XmlAttribute("TitleField")]
		public string TitleField
		{
			get
			{
				return _TitleField;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TitleField = string.Empty;
				else
					this._TitleField = value;
			}
		}
		private string _TitleField = string.Empty; // property stored value

		// thumbnail file name field

		[System.Xml.Serialization.XmlAttribute("ThumbnailField")]
		public string ThumbnailField
		{
			get
			{
				return _ThumbnailField;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._ThumbnailField = string.Empty;
				else
					this._ThumbnailField = value;
			}
		}
		private string _ThumbnailField = string.Empty; // property stored value

		// list thumbnail file name field

		[System.Xml.Serialization.XmlAttribute("ThumbnailListField")]
		public string ThumbnailListField
		{
			get
			{
				return _ThumbnailListField;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._ThumbnailListField = string.Empty;
				else
					this._ThumbnailListField = value;
			}
		}
		private string _ThumbnailListField = string.Empty; // property stored value

		[System.Xml.Serialization.XmlIgnore]
		public bool ThumbnailAvatar
		{
			get
			{
				return _ThumbnailAvatar;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._ThumbnailAvatar = value;
			}
		}
		private bool _ThumbnailAvatar = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("ThumbnailAvatar")]
		public string ThumbnailAvatar_Serialized {
			get {
				return this.ThumbnailAvatar ? "1" : "0";
			}
			set {
				this.ThumbnailAvatar = value == "1";
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool ThumbnailOnRight
		{
			get
			{
				return _ThumbnailOnRight;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._ThumbnailOnRight = value;
			}
		}
		private bool _ThumbnailOnRight = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("ThumbnailOnRight")]
		public string ThumbnailOnRight_Serialized {
			get {
				return this.ThumbnailOnRight ? "1" : "0";
			}
			set {
				this.ThumbnailOnRight = value == "1";
			}
		}

		// allow table searches
		[System.Xml.Serialization.XmlIgnore]
		public bool TblSearch
		{
			get
			{
				return _TblSearch;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblSearch = value;
			}
		}
		private bool _TblSearch = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblSearch")]
		public string TblSearch_Serialized
		{
			get
			{
				return this.TblSearch ? "1" : "0";
			}
			set
			{
				this.TblSearch = value=="1";
			}
		}

		// default view menu
		[System.Xml.Serialization.XmlIgnore]
		public bool TblDefault
		{
			get
			{
				return _TblDefault;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblDefault = value;
			}
		}
		private bool _TblDefault = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblDefault")]
		public string TblDefault_Serialized
		{
			get
			{
				return this.TblDefault ? "1" : "0";
			}
			set
			{
				this.TblDefault = value=="1";
			}
		}

		// table filter
		[System.Xml.Serialization.XmlAttribute("TblFilter")]
		public string TblFilter
		{
			get
			{
				return _TblFilter;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblFilter = string.Empty;
				else
					this._TblFilter = value;
			}
		}
		private string _TblFilter = string.Empty; // property stored value

		// user id field
		[System.Xml.Serialization.XmlAttribute("TblUserIDFld")]
		public string TblUserIDFld
		{
			get
			{
				return _TblUserIDFld;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblUserIDFld = string.Empty;
				else
					this._TblUserIDFld = value;
			}
		}
		private string _TblUserIDFld = string.Empty; // property stored value

		// strong password field
		[System.Xml.Serialization.XmlAttribute("TblSecurity")]
		public string TblSecurity
		{
			get
			{
				return _TblSecurity;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblSecurity = string.Empty;
				else
					this._TblSecurity = value;
			}
		}
		private string _TblSecurity = string.Empty; // property stored value

		//--------------------------------------------------------------------------
		//  SYSTEM GENERATED PROPERTIES
		//--------------------------------------------------------------------------
		//
		// These properties are generated by the generator - they will
		// not be saved in the edj

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public string TblSysGenUnits = string.Empty;//system use

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public string TblSysGenOption = string.Empty;//system use

		//--------------------------------------------------------------------------
		//  USER GENERATED PROPERTIES
		//--------------------------------------------------------------------------
		//
		// These properties are called by the generator and will provide
		// the means by which users can customise the application without changing
		// the core files.

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public string TblUserGenOption = string.Empty;//user use

		#endregion

		#region "Storage Attributes"

		//  These properties will not be saved but can be referenced by any task

		// expanded
		[System.Xml.Serialization.XmlIgnore]
		public bool TblExpanded
		{
			get
			{
				return _TblExpanded;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblExpanded = value;
			}
		}
		private bool _TblExpanded = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblExpanded")]
		public string TblExpanded_Serialized
		{
			get
			{
				return this.TblExpanded ? "1" : "0";
			}
			set
			{
				this.TblExpanded = value == "1";
			}
		}

		// loaded
		[System.Xml.Serialization.XmlIgnore]
		public bool TblLoaded
		{
			get
			{
				return _TblLoaded;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblLoaded = value;
			}
		}
		private bool _TblLoaded = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblLoaded")]
		public string TblLoaded_Serialized
		{
			get
			{
				return this.TblLoaded ? "1" : "0";
			}
			set
			{
				this.TblLoaded = value == "1";
			}
		}

		// output folder
		[System.Xml.Serialization.XmlAttribute("OutputFolder")]
		public string OutputFolder
		{
			get
			{
				return _OutputFolder;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._OutputFolder = string.Empty;
				else
					this._OutputFolder = value;
			}
		}
		private string _OutputFolder = string.Empty; // property stored value

		// update files
		[System.Xml.Serialization.XmlIgnore]
		public bool IncludeFiles {
			get {
				return _IncludeFiles;
			}
			set {
				AGPVars.IsDirty = true;
				_IncludeFiles = value;
			}
		}
		/// <summary>
		/// Unlike most bools here, this one defaults to true. TblUseGlobal, TblBottomPageLink and
		/// TblInfiniteScroll also default to true.
		/// </summary>
		private bool _IncludeFiles = true;

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("IncludeFiles")]
		public string IncludeFiles_Serialized {
			get {
				return this.IncludeFiles ? "1" : "0";
			}
			set {
				this.IncludeFiles = value == "1";
			}
		}

		// report style
		[System.Xml.Serialization.XmlAttribute("TblReportType")]
		public string TblReportType
		{
			get
			{
				return _TblReportType;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblReportType = string.Empty;
				else
					this._TblReportType = value;
			}
		}
		private string _TblReportType = string.Empty; // property stored value

		[System.Xml.Serialization.XmlAttribute("TblCustomSQL")]
		public string TblCustomSQL
		{
			get
			{
				return _TblCustomSQL;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblCustomSQL = string.Empty;
				else
					this._TblCustomSQL = value;
			}
		}
		private string _TblCustomSQL = string.Empty; // property stored value

		[System.Xml.Serialization.XmlAttribute("TblCustomError")]
		public string TblCustomError
		{
			get
			{
				return _TblCustomError;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblCustomError = string.Empty;
				else
					this._TblCustomError = value;
			}
		}
		private string _TblCustomError = string.Empty; // property stored value

		[System.Xml.Serialization.XmlAttribute("TblRptSrc")]
		public string TblRptSrc
		{
			get
			{
				return _TblRptSrc;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblRptSrc = string.Empty;
				else
					this._TblRptSrc = value;
			}
		}
		private string _TblRptSrc = string.Empty; // property stored value

		[System.Xml.Serialization.XmlIgnore]
		public bool TblUseGlobal
		{
			get
			{
				return _TblUseGlobal;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblUseGlobal = value;
			}
		}
		private bool _TblUseGlobal = true; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblUseGlobal")]
		public string TblUseGlobal_Serialized
		{
			get
			{
				return this.TblUseGlobal ? "1" : "0";
			}
			set
			{
				this.TblUseGlobal = value == "1";
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public int TblRecPerPage
		{
			get
			{
				return _TblRecPerPage;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblRecPerPage = value;
			}
		}
		private int _TblRecPerPage = 0; // property stored value

		/// <summary>
		/// Int properties use a string XML form. A missing or empty attribute becomes 0. A
		/// non-numeric string makes Convert.ToInt32 throw during deserialization.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblRecPerPage")]
		public string TblRecPerPage_Serialized
		{
			get
			{
				return this.TblRecPerPage.ToString();
			}
			set
			{
				this.TblRecPerPage = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value);
			}
		}

		[System.Xml.Serialization.XmlAttribute("TblRecPerPageList")]
		public string TblRecPerPageList
		{
			get
			{
				return _TblRecPerPageList;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._TblRecPerPageList = string.Empty;
				else
					this._TblRecPerPageList = value;
			}
		}
		private string _TblRecPerPageList = string.Empty; // property stored value

		[System.Xml.Serialization.XmlIgnore]
		public int TblRecPerRow
		{
			get
			{
				return _TblRecPerRow;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblRecPerRow = value;
			}
		}
		private int _TblRecPerRow = 0; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblRecPerRow")]
		public string TblRecPerRow_Serialized
		{
			get
			{
				return this.TblRecPerRow.ToString();
			}
			set
			{
				this.TblRecPerRow = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value);
			}
		}


		[System.Xml.Serialization.XmlIgnore]
		public int TblSortType
		{
			get
			{
				return _TblSortType;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblSortType = value;
			}
		}
		private int _TblSortType = 0; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblSortType")]
		public string TblSortType_Serialized
		{
			get
			{
				return this.TblSortType.ToString();
			}
			set
			{
				this.TblSortType = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public int TblPagerStyle
		{
			get
			{
				return _TblPagerStyle;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblPagerStyle = value;
			}
		}
		private int _TblPagerStyle = 0; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblPagerStyle")]
		public string TblPagerStyle_Serialized
		{
			get
			{
				return this.TblPagerStyle.ToString();
			}
			set
			{
				this.TblPagerStyle = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool TblTopPageLink
		{
			get
			{
				return _TblTopPageLink;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblTopPageLink = value;
			}
		}
		private bool _TblTopPageLink = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblTopPageLink")]
		public string TblTopPageLink_Serialized
		{
			get
			{
				return this.TblTopPageLink ? "1" : "0";
			}
			set
			{
				this.TblTopPageLink = value=="1";
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool TblBottomPageLink
		{
			get
			{
				return _TblBottomPageLink;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblBottomPageLink = value;
			}
		}
		private bool _TblBottomPageLink = true; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblBottomPageLink")]
		public string TblBottomPageLink_Serialized
		{
			get
			{
				return this.TblBottomPageLink ? "1" : "0";
			}
			set
			{
				this.TblBottomPageLink = value == "1";
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool TblShowBlankListPage
		{
			get
			{
				return _TblShowBlankListPage;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblShowBlankListPage = value;
			}
		}
		private bool _TblShowBlankListPage = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblShowBlankListPage")]
		public string TblShowBlankListPage_Serialized
		{
			get
			{
				return this.TblShowBlankListPage ? "1" : "0";
			}
			set
			{
				this.TblShowBlankListPage = value=="1";
			}
		}

		[System.Xml.Serialization.XmlAttribute("LinkDBID")]
		public string LinkDBID
		{
			get
			{
				return _LinkDBID;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._LinkDBID = string.Empty;
				else
					this._LinkDBID = value;
			}
		}
		private string _LinkDBID = string.Empty; // property stored value

		[System.Xml.Serialization.XmlAttribute("LinkTableName")]
		public string LinkTableName
		{
			get
			{
				return _LinkTableName;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._LinkTableName = string.Empty;
				else
					this._LinkTableName = value;
			}
		}
		private string _LinkTableName = string.Empty; // property stored value

		[System.Xml.Serialization.XmlAttribute("LinkTableType")]
		public string LinkTableType
		{
			get
			{
				return _LinkTableType;
			}

			set
			{
				AGPVars.IsDirty = true;
				if (string.IsNullOrEmpty(value))
					this._LinkTableType = string.Empty;
				else
					this._LinkTableType = value;
			}
		}
		private string _LinkTableType = string.Empty; // property stored value

		//allow remote datasource
		[System.Xml.Serialization.XmlIgnore]
		public bool TblRemoteData
		{
			get
			{
				return _TblRemoteData;
			}

			set
			{
				AGPVars.IsDirty = true;
				this._TblRemoteData = value;
			}
		}
		private bool _TblRemoteData = false; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblRemoteData")]
		public string TblRemoteData_Serialized
		{
			get
			{
				return this.TblRemoteData ? "1" : "0";
			}
			set
			{
				this.TblRemoteData = value == "1";
			}
		}

		// Infinite scroll
		[System.Xml.Serialization.XmlIgnore]
		public bool TblInfiniteScroll {
			get {
				return _TblInfiniteScroll;
			}
			set {
				AGPVars.IsDirty = true;
				this._TblInfiniteScroll = value;
			}
		}
		private bool _TblInfiniteScroll = true; // property stored value

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlAttribute("TblInfiniteScroll")]
		public string TblInfiniteScroll_Serialized {
			get {
				return this.TblInfiniteScroll ? "1" : "0";
			}
			set {
				this.TblInfiniteScroll = value == "1";
			}
		}

		#endregion

		#region "Field Collection"
		//--------------------------------------------------------------------------
		//  FIELD COLLECTION
		//--------------------------------------------------------------------------

		#region "Implementation"

		[Newtonsoft.Json.JsonProperty(PropertyName = "Fields")]
		[System.Xml.Serialization.XmlElement("Field")]
		[ComVisible(false)]
		public List<AGPField> _Fields = new List<AGPField>();

		/// <summary>
		/// A GUI-facing collection kept apart from _Fields. Its only link here is that the TblName
		/// setter copies the table name into it.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public AGPFields Fields = new AGPFields(); //for GUI

		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public AGControlItems ControlList = new AGControlItems();

		private string m_TblName = "";

		#endregion

		#region "Properties"

		//current field
		private string m_CurrentFldName = string.Empty;
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public string CurrentFieldName {
			get {
				return this.m_CurrentFldName;
			}
		}

		/// <summary>
		/// 1-based sequence of the current field. 0 means nothing has been selected yet.
		/// </summary>
		private int m_CurrentFldSeq = 0;
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public int CurrentFieldSequence {
			get {
				return this.m_CurrentFldSeq;
			}
		}

		// count of fields
		[Newtonsoft.Json.JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public int FieldCount {
			get {
				return this._Fields.Count;
			}
		}

		/// <summary>
		/// A string is matched exactly and case-sensitively against FldName. A short or int is only
		/// range-checked against the count, from 1 to FieldCount. Any other type, such as long,
		/// yields false.
		/// </summary>
		public bool FieldExist(object Index)
		{
			if ((Index is string)) {
				return _Fields.Exists((AGPField Fld) => Fld.FldName == (string)Index);
			} else if ((Index is short) || (Index is int)) {
				int TmpIdx = Convert.ToInt32(Index);
				return ((TmpIdx >= 1) && (TmpIdx <= this.FieldCount));
			} else
				return false;
		}

		// current item
		[Newtonsoft.Json.JsonIgnore]
		public AGPField CurrentFieldItem {
			get {
				// An out-of-range cursor is reset to 1 before the search. The search then matches
				// on FldSeq, not list position, so the result is null if no field carries that
				// sequence.
				if (this.m_CurrentFldSeq <= 0 || this.m_CurrentFldSeq > this.FieldCount) this.m_CurrentFldSeq = 1;
				return _Fields.Find((AGPField Fld) => Fld.FldSeq == m_CurrentFldSeq);
			}
		}

		/// <summary>
		/// Dispatches on the runtime type to the name or position overloads. Any type other than
		/// string, short or int returns null and leaves the cursor alone.
		/// </summary>
		public AGPField FieldItem(object Index)
		{
			if ((Index is string)) {
				return FieldItem((string) Index);
			} else if ((Index is short)) {
				return FieldItem(Convert.ToInt32(Index));
			} else if ((Index is int)) {
				return FieldItem((int) Index);
			} else
				return null;
		}

		//item by name
		private AGPField FieldItem(string Index)
		{

			// Exact, case-sensitive name match. On success the cursor moves to the found field; on
			// failure it stays where it was.
			AGPField fld = _Fields.Find((AGPField Fld) => Fld.FldName == Index);

			if (fld != null) {
				m_CurrentFldName = fld.FldName;
				m_CurrentFldSeq = fld.FldSeq;
				return fld;
			} else {
				return null;
			}

		}

		private AGPField FieldItem(int Index)
		{

			// Looks up by 1-based position in the list, not by FldSeq. The two give the same field
			// only while sequences match list order.
			if (Index >= 1 && Index <= _Fields.Count) {
				AGPField fld = _Fields.ElementAt(Index - 1);
				m_CurrentFldName = fld.FldName;
				m_CurrentFldSeq = fld.FldSeq;
				return fld;
			} else {
				return null;
			}

		}

		//set current item
		public void SetFieldItem(object Index)
		{
			// Moves the cursor only, discarding the found field. An unknown name or an index out
			// of range leaves the cursor unchanged.
			if ((Index is string)) {
				SetFieldItem((string) Index);
			} else if ((Index is short) || (Index is int)) {
				SetFieldItem(Convert.ToInt32(Index));
			}
		}

		private void SetFieldItem(string Index)
		{
			this.FieldItem(Index);
		}

		private void SetFieldItem(int Index)
		{
			this.FieldItem(Index);
		}

		// item by sequence
		public AGPField FieldSeq(int Index)
		{

			// Looks up by the stored FldSeq value rather than by list position, and moves the
			// cursor on a match.
			AGPField fld = _Fields.Find((AGPField Fld) => Fld.FldSeq == Index);

			if (fld != null) {
				m_CurrentFldName = fld.FldName;
				m_CurrentFldSeq = fld.FldSeq;
				return fld;
			} else {
				return null;
			}

		}

		//set current item
		public void SetFieldSeq(int Index)
		{
			this.FieldSeq(Index);
		}

		#endregion

		#region "Modification"

		/// <summary>
		/// Returns false for an empty name or an exact duplicate. A name that differs only in case
		/// renames the existing field instead of adding a second one.
		/// </summary>
		public bool AddField(string Name)
		{
			if (String.IsNullOrEmpty(Name)) {
				return false;
			} else if (this.FieldExist(Name)) {
				return false;
			} else {
				// For example, with "CustomerId" present, AddField("customerid") renames it
				// through ChangeField and returns that call's result.
				string tmpFldName = this.FieldExistWithDifferentCase(Name);
				if (!string.IsNullOrEmpty(tmpFldName)) {
					return this.ChangeField(tmpFldName, Name);
				} else {
					AGPField TmpAGPField = new AGPField();
					TmpAGPField.FldName = Name;
					// The new field takes the next sequence number, count + 1, and becomes the
					// current field. This assumes the existing sequences run 1..Count.
					TmpAGPField.FldSeq = this._Fields.Count + 1;
					_Fields.Add(TmpAGPField);
					m_CurrentFldName = TmpAGPField.FldName;
					m_CurrentFldSeq = TmpAGPField.FldSeq;
					return true;
				}
			}

		}

		private string FieldExistWithDifferentCase(string Index)
		{

			// Both sides are lowercased with invariant culture, so the comparison does not depend
			// on the user's locale. The first match in list order wins.
			AGPField fld = _Fields.Find((AGPField Fld) => Fld.FldName.ToLowerInvariant() == Index.ToLowerInvariant());

			if (fld != null) {
				return fld.FldName;
			} else {
				return string.Empty;
			}

		}

		//change a field
		public bool ChangeField(string OldName, string NewName)
		{
			// Empty names fail, and identical names succeed with no change. Otherwise the old name
			// must exist exactly. The new name may differ only in case, or else must not already
			// exist; that check is case-sensitive.
			if (String.IsNullOrEmpty(OldName) || String.IsNullOrEmpty(NewName))
				return false;
			else if (OldName == NewName)
				return true;
			else if (FieldExist(OldName) && ((OldName.ToLowerInvariant() == NewName.ToLowerInvariant()) || ((OldName.ToLowerInvariant() != NewName.ToLowerInvariant()) && !this.FieldExist(NewName)))) {
				// FieldItem already moves the cursor to the old name. The two lines below then
				// point it at the new name.
				AGPField fld = this.FieldItem(OldName);
				fld.FldName = NewName;
				m_CurrentFldName = NewName;
				m_CurrentFldSeq = fld.FldSeq;
				return true;
			} else {
				return false;
			}

		}

		//delete a field
		public bool DeleteField(string Index)
		{
			if (String.IsNullOrEmpty(Index)) {
				return false;
			} else if (!FieldExist(Index)) {
				return false;
			} else {
				AGPField fld = FieldItem(Index);
				// Every sequence at or above the deleted one is decremented, including the deleted
				// field itself before removal. For example, seqs 1,2,3 with 2 deleted leave 1,2 in
				// the list.
				int deletedSeq = fld.FldSeq;
				//shuffle other fields in the list up one
				foreach (AGPField TmpFld in _Fields) {
					if (TmpFld.FldSeq >= deletedSeq) TmpFld.FldSeq--;
				}
				// Returns the result of List.Remove, which is true here because the field was just
				// found.
				return _Fields.Remove(fld);
			}

		}

		#endregion

		#endregion

		#region "Property Get/Set"

		// get a property
		public object GetV(string Name)
		{

			System.Reflection.PropertyInfo pi;
			// Reflection reaches public instance properties only. Public fields such as _Fields or
			// TblSysGenUnits are not found this way.
			pi = this.GetType().GetProperty(Name);

			if (pi != null) {
				return pi.GetValue(this, null);
			} else {
				// A missing property returns an empty string, so callers cannot tell it apart from
				// a property whose value is empty.
				return string.Empty;
			}

		}

		// set a property
		public bool SetV(string Name, object Value)
		{

			System.Reflection.PropertyInfo pi;
			pi = this.GetType().GetProperty(Name);

			if (pi != null) {

				try {
					// The value is converted to the property's type first, and the property setter
					// runs afterwards, with its dirty flag and menu side effects. Conversion
					// failures and setter exceptions both end in false.
					pi.SetValue(this, Convert.ChangeType(Value, pi.PropertyType), null);
					return true;
				} catch (Exception) {
					return false;
				}

			} else {
				return false;
			}

		}

		#endregion

		#region "External Methods"

		/// <summary>
		/// The argument must be an ewsqlx2.ewSQLTable; any other type makes the cast throw.
		/// </summary>
		public void Load_ewDB(object Tbl) //object == ewsqlx2.ewSQLTable
		{

			ewsqlx2.ewSQLTable TmpTbl = (ewsqlx2.ewSQLTable)Tbl;

			ewsqlx2.ewSQLFields ewsTmpFields = (ewsqlx2.ewSQLFields)TmpTbl.Fields;

			for (int i = 0; i < ewsTmpFields.Count; i++) {

				object TmpFld = ewsTmpFields.Item(i);

				ewsqlx2.ewSQLField ewsFld = (ewsqlx2.ewSQLField)TmpFld;

				string ewsFldName = ewsFld.Name;

				// Fields already present under the exact same name are skipped and not reloaded. A
				// case-only match is renamed by AddField and then reloaded under the new spelling.
				if (AddField(ewsFldName)) {
					AGPField TmpField = FieldItem(ewsFldName);
					TmpField.LoadFld_ewDB(ewsFld);
				}

			}

			// Sets the backing field rather than TblGen, so loading does not show or hide menus or
			// clear TblGenList.
			_TblGen = true;
			TblLoaded = true;

			// Runs after all fields are loaded, since it reads FldIsPrimaryKey from each one.
			SetTblKey();                                    //table key

			// Only custom views get their columns traced back to source tables, and any previous
			// custom SQL error is cleared.
			if (TmpTbl.TableType == "CUSTOMVIEW") {
				this.ParseCustomSql();
				TblCustomError = string.Empty;
			}

			// Runs last, so caption, list, view, default and updatable settings are always reset
			// to defaults by a load.
			this.LoadTableDefault();

		}

		//get the source table and field from the custom query
		public void ParseCustomSql()
		{

			int custSql_intDBMSType = AGPVars.CurrentDBMSType;
			// DBMS types 1 to 5 pass through unchanged, and anything else, including 0, falls back
			// to 1. For example, 3 stays 3 and 0 becomes 1.
			int nativeSql_intDBMSType = custSql_intDBMSType >= 1 && custSql_intDBMSType <= 5 ? custSql_intDBMSType : 1; //same enum indexes except the ewSQL DBMSTYPE enum does not have a 0 base

			string sql = TblCustomSQL;
			ewUtils.SQLParser2 parser = new ewUtils.SQLParser2();

			// If the SQL fails to parse, no field's source information is changed.
			if (((ewUtils.ISQLParser2)parser).ParseSQL(sql, nativeSql_intDBMSType)) {

				foreach (AGPField fld in this._Fields) {

					var fldSrcName = string.Empty;
					var fldSrcTable = string.Empty;
					var fldSrcField = string.Empty;
					bool isAlias = false;

					// The bare field name is tried first. If that yields no source name, the name
					// wrapped in the project database's quote characters is tried.
					parser.GetScript(fld.FldName, ref fldSrcName, ref fldSrcTable, ref fldSrcField, ref isAlias);

					if (string.IsNullOrEmpty(fldSrcName)) {
						parser.GetScript(AGPVars.PROJ.DB.DBQuoteS + fld.FldName + AGPVars.PROJ.DB.DBQuoteE, ref fldSrcName, ref fldSrcTable, ref fldSrcField, ref isAlias);
					}

					// These four values are written for every field, even when both lookups found
					// nothing, so earlier source data is overwritten.
					fld.FldAlias = isAlias;
					fld.FldSourceName = fldSrcName;
					fld.FldSourceTable = fldSrcTable;
					fld.FldSourceField = fldSrcField;
				}

			}

		}

		//set the default properties
		public void LoadTableDefault()
		{
			//table
			this.TblCaption = common.caption(TblName);
			// TblCaption above goes through its setter, which also renames linked menus still
			// showing the old caption.
			this.TblDefault = false;
			this.TblList = true;
			this.TblView = true;

			//table type
			if (this.TblType == "REPORT") {
				// Only the exact type string "REPORT" makes the table non-updatable; every other
				// type, including empty, is updatable.
				this.TblUpdatable = false;
			} else {
				this.TblUpdatable = true;
			}
		}

		#endregion

		#region "Constructor/Destructor"

		//--------------------------------------------------------------------------
		//  CONSTRUCTOR
		//--------------------------------------------------------------------------

		internal AGPTable()
		{
			// Field initializers have already set the built-in defaults, so registry values
			// override them.
			this.LoadDefault();
		}

		// load the defaults

		private void LoadDefault()
		{

			Microsoft.Win32.RegistryKey key;
			Microsoft.Win32.RegistryKey subkey;
			object value;
			Microsoft.Win32.RegistryValueKind valuekind;
			System.Reflection.PropertyInfo pi;
			// Defaults are read from HKEY_CURRENT_USER under the settings section path plus
			// "\Table".
			string Path = common.reg_Section_Settings + "\\" + "Table";

			key = Microsoft.Win32.Registry.CurrentUser;
			// OpenSubKey returns null when the key is absent, in which case the built-in defaults
			// stay.
			subkey = key.OpenSubKey(Path);

			if (subkey != null) {
				foreach (string name in subkey.GetValueNames()) {
					value = subkey.GetValue(name);
					valuekind = subkey.GetValueKind(name);

					// Each registry value name must equal a public property name exactly, since
					// GetProperty is case-sensitive. Names with no matching property are ignored.
					pi = this.GetType().GetProperty(name);
					if (pi != null) {
						try {
							// Bool, int and long targets are converted with Convert. Any other
							// type, such as string, gets the raw registry object. Any exception
							// leaves that property at its prior value and moves on to the next
							// name.
							if (pi.PropertyType == typeof(bool))
								pi.SetValue(this, Convert.ToBoolean(value), null);
							else if (pi.PropertyType == typeof(int))
								pi.SetValue(this, Convert.ToInt32(value), null);
							else if (pi.PropertyType == typeof(long))
								pi.SetValue(this, Convert.ToInt64(value), null);
							else
								pi.SetValue(this, value, null);
						} catch (Exception) {
						}
					}
				}
				// Closed only on the path where the key was opened.
				subkey.Close();
			}

		}

		//destructor
		~AGPTable()
		{
		}

		#endregion

	}
}
