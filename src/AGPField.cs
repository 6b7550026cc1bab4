/*
 * Holds one table column's schema facts and the settings the generator uses for it. The persisted
 * properties mark AGPVars.IsDirty in their setters and turn null strings into empty ones. Their
 * int, long and bool values are written to XML through string "_Serialized" twins, which JSON
 * skips. The constructor applies per-user registry defaults first. LoadFld_ewDB then copies a
 * column's facts, builds the attribute flags and calls LoadFldDefault, which finishes with
 * LoadFldDataTypeDefault. GetV and SetV read and write any public property by name through
 * reflection. AGPFields carries only its table name.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	/// <summary>
	/// A field of a table: the facts of its column and the settings the generator uses.
	/// </summary>
	[Serializable]
	public class AGPField
	{
		//--------------------------------------------------------------------------
		//  FIELD STATE VARIABLES (run time only)
		//--------------------------------------------------------------------------

		// status messages
		[JsonIgnore]
		[XmlIgnore]
		public bool FldSync { get; set; }
		[JsonIgnore]
		[XmlIgnore]
		public string FldSyncMessage { get; set; }

		// sequence
		[JsonIgnore]
		[XmlIgnore]
		public int FldSeq { get; set; }

		//--------------------------------------------------------------------------
		//  NAME
		//--------------------------------------------------------------------------

		// field name
		[XmlAttribute("FldName")]
		public string FldName
		{
			get { return _FldName; }
			set
			{
				AGPVars.IsDirty = true;
				_FldName = string.IsNullOrEmpty(value) ? string.Empty : value;
				// A rename recomputes FldParm from the new name through AGPVars.strfieldName with
				// an empty second argument. FldVar is then reset to FldParm, so a FldVar that was
				// changed to avoid a clash has to be set again after each rename.
				FldParm = AGPVars.strfieldName(_FldName, "");
				FldVar = FldParm;
			}
		}
		private string _FldName = string.Empty;

		// field parameter name, derived from the name
		[XmlIgnore]
		public string FldParm { get; set; }

		// field variable; equal to FldParm unless it clashes with another name
		[XmlIgnore]
		public string FldVar { get; set; }

		//--------------------------------------------------------------------------
		//  DATABASE FACTS (copied from the database schema)
		//--------------------------------------------------------------------------

		// ADO type code
		[XmlIgnore]
		public int FldType
		{
			get { return _FldType; }
			set
			{
				// The flag is set even when the value does not change. Because XmlSerializer also
				// goes through these setters, loading a project or applying defaults marks it
				// dirty as well.
				AGPVars.IsDirty = true;
				_FldType = value;
			}
		}
		private int _FldType = 0;

		/// <summary>
		/// An empty or missing attribute reads as 0. A non-numeric one, such as "12a", makes
		/// Convert.ToInt32 throw, so the whole deserialization fails.
		/// </summary>
		[JsonIgnore]
		[XmlAttribute("FldType")]
		public string FldType_Serialized
		{
			get { return FldType.ToString(); }
			set { FldType = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		// native type name
		[XmlAttribute("FldTypeName")]
		public string FldTypeName
		{
			get { return _FldTypeName; }
			set
			{
				AGPVars.IsDirty = true;
				// Assigning null stores an empty string, so this getter and the other string
				// getters never return null.
				_FldTypeName = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldTypeName = string.Empty;

		// native type code
		[XmlIgnore]
		public int NativeDataType
		{
			get { return _NativeDataType; }
			set
			{
				AGPVars.IsDirty = true;
				_NativeDataType = value;
			}
		}
		private int _NativeDataType = 0;

		[JsonIgnore]
		[XmlAttribute("NativeDataType")]
		public string NativeDataType_Serialized
		{
			get { return NativeDataType.ToString(); }
			set { NativeDataType = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		// size
		[XmlIgnore]
		public int FldSize
		{
			get { return _FldSize; }
			set
			{
				AGPVars.IsDirty = true;
				_FldSize = value;
			}
		}
		private int _FldSize = 0;

		[JsonIgnore]
		[XmlAttribute("FldSize")]
		public string FldSize_Serialized
		{
			get { return FldSize.ToString(); }
			set { FldSize = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		// ADO field attribute flags
		[XmlIgnore]
		public long FldAttribute
		{
			get { return _FldAttribute; }
			set
			{
				AGPVars.IsDirty = true;
				_FldAttribute = value;
			}
		}
		private long _FldAttribute = 0L;

		[JsonIgnore]
		[XmlAttribute("FldAttribute")]
		public string FldAttribute_Serialized
		{
			get { return FldAttribute.ToString(); }
			// The 64-bit conversion matters here because attribute flags above the int range
			// survive the round trip, while the other numeric twins use Convert.ToInt32.
			set { FldAttribute = Convert.ToInt64(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		// the type is supported by the generator
		[XmlIgnore]
		public bool FldSupport
		{
			get { return _FldSupport; }
			set
			{
				AGPVars.IsDirty = true;
				_FldSupport = value;
			}
		}
		private bool _FldSupport = false;

		[JsonIgnore]
		[XmlAttribute("FldSupport")]
		public string FldSupport_Serialized
		{
			get { return FldSupport ? "1" : "0"; }
			// Only the exact text "1" reads as true. "true", "True" or "yes" in a project file all
			// give false, and the getter writes back "1" or "0".
			set { FldSupport = value == "1"; }
		}

		// part of the primary key (TblKey is rebuilt from it after a load)
		[XmlIgnore]
		public bool FldIsPrimaryKey
		{
			get { return _FldIsPrimaryKey; }
			set
			{
				AGPVars.IsDirty = true;
				_FldIsPrimaryKey = value;
			}
		}
		private bool _FldIsPrimaryKey = false;

		[JsonIgnore]
		[XmlAttribute("FldIsPrimaryKey")]
		public string FldIsPrimaryKey_Serialized
		{
			get { return FldIsPrimaryKey ? "1" : "0"; }
			set { FldIsPrimaryKey = value == "1"; }
		}

		// auto-increment
		[XmlIgnore]
		public bool FldAutoIncrement
		{
			get { return _FldAutoIncrement; }
			set
			{
				AGPVars.IsDirty = true;
				_FldAutoIncrement = value;
			}
		}
		private bool _FldAutoIncrement = false;

		[JsonIgnore]
		[XmlAttribute("FldAutoIncrement")]
		public string FldAutoIncrement_Serialized
		{
			get { return FldAutoIncrement ? "1" : "0"; }
			set { FldAutoIncrement = value == "1"; }
		}

		// unique index
		[XmlIgnore]
		public bool FldUniqueIdx
		{
			get { return _FldUniqueIdx; }
			set
			{
				AGPVars.IsDirty = true;
				_FldUniqueIdx = value;
			}
		}
		private bool _FldUniqueIdx = false;

		[JsonIgnore]
		[XmlAttribute("FldUniqueIdx")]
		public string FldUniqueIdx_Serialized
		{
			get { return FldUniqueIdx ? "1" : "0"; }
			set { FldUniqueIdx = value == "1"; }
		}

		// required (not nullable)
		[XmlIgnore]
		public bool FldReq
		{
			get { return _FldReq; }
			set
			{
				AGPVars.IsDirty = true;
				_FldReq = value;
			}
		}
		private bool _FldReq = false;

		[JsonIgnore]
		[XmlAttribute("FldReq")]
		public string FldReq_Serialized
		{
			get { return FldReq ? "1" : "0"; }
			set { FldReq = value == "1"; }
		}

		// string that may be empty
		[XmlIgnore]
		public bool FldZeroLen
		{
			get { return _FldZeroLen; }
			set
			{
				AGPVars.IsDirty = true;
				_FldZeroLen = value;
			}
		}
		private bool _FldZeroLen = false;

		[JsonIgnore]
		[XmlAttribute("FldZeroLen")]
		public string FldZeroLen_Serialized
		{
			get { return FldZeroLen ? "1" : "0"; }
			set { FldZeroLen = value == "1"; }
		}

		// default value
		[XmlAttribute("FldDefault")]
		public string FldDefault
		{
			get { return _FldDefault; }
			set
			{
				AGPVars.IsDirty = true;
				_FldDefault = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldDefault = string.Empty;

		// quote characters for values of the field
		[XmlAttribute("FldQuoteS")]
		public string FldQuoteS
		{
			get { return _FldQuoteS; }
			set
			{
				AGPVars.IsDirty = true;
				_FldQuoteS = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldQuoteS = string.Empty;

		// closing quote character
		[XmlAttribute("FldQuoteE")]
		public string FldQuoteE
		{
			get { return _FldQuoteE; }
			set
			{
				AGPVars.IsDirty = true;
				_FldQuoteE = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldQuoteE = string.Empty;

		//--------------------------------------------------------------------------
		//  CUSTOM FIELD AND SOURCE
		//--------------------------------------------------------------------------

		// custom field (an SQL expression)
		[XmlIgnore]
		public bool FldIsCustom
		{
			get { return _FldIsCustom; }
			set
			{
				AGPVars.IsDirty = true;
				_FldIsCustom = value;
			}
		}
		private bool _FldIsCustom = false;

		[JsonIgnore]
		[XmlAttribute("FldIsCustom")]
		public string FldIsCustom_Serialized
		{
			get { return FldIsCustom ? "1" : "0"; }
			set { FldIsCustom = value == "1"; }
		}

		// custom field expression
		[XmlAttribute("FldSQL")]
		public string FldSQL
		{
			get { return _FldSQL; }
			set
			{
				AGPVars.IsDirty = true;
				_FldSQL = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldSQL = string.Empty;

		// the field is an alias in a custom view
		[XmlIgnore]
		public bool FldAlias
		{
			get { return _FldAlias; }
			set
			{
				AGPVars.IsDirty = true;
				_FldAlias = value;
			}
		}
		private bool _FldAlias = false;

		[JsonIgnore]
		[XmlAttribute("FldAlias")]
		public string FldAlias_Serialized
		{
			get { return FldAlias ? "1" : "0"; }
			set { FldAlias = value == "1"; }
		}

		// source expression in a custom view
		[XmlAttribute("FldSourceName")]
		public string FldSourceName
		{
			get { return _FldSourceName; }
			set
			{
				AGPVars.IsDirty = true;
				_FldSourceName = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldSourceName = string.Empty;

		// source table
		[XmlAttribute("FldSourceTable")]
		public string FldSourceTable
		{
			get { return _FldSourceTable; }
			set
			{
				AGPVars.IsDirty = true;
				_FldSourceTable = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldSourceTable = string.Empty;

		// source field
		[XmlAttribute("FldSourceField")]
		public string FldSourceField
		{
			get { return _FldSourceField; }
			set
			{
				AGPVars.IsDirty = true;
				_FldSourceField = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldSourceField = string.Empty;

		//--------------------------------------------------------------------------
		//  FIELD SETTINGS
		//--------------------------------------------------------------------------

		// caption
		[XmlAttribute("FldCaption")]
		public string FldCaption
		{
			get { return _FldCaption; }
			set
			{
				AGPVars.IsDirty = true;
				_FldCaption = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldCaption = string.Empty;

		// generate the field
		[XmlIgnore]
		public bool FldGenerate
		{
			get { return _FldGenerate; }
			set
			{
				AGPVars.IsDirty = true;
				_FldGenerate = value;
			}
		}
		private bool _FldGenerate = false;

		[JsonIgnore]
		[XmlAttribute("FldGenerate")]
		public string FldGenerate_Serialized
		{
			get { return FldGenerate ? "1" : "0"; }
			set { FldGenerate = value == "1"; }
		}

		// show on the view page
		[XmlIgnore]
		public bool FldView
		{
			get { return _FldView; }
			set
			{
				AGPVars.IsDirty = true;
				_FldView = value;
			}
		}
		private bool _FldView = false;

		[JsonIgnore]
		[XmlAttribute("FldView")]
		public string FldView_Serialized
		{
			get { return FldView ? "1" : "0"; }
			set { FldView = value == "1"; }
		}

		// show on the add page
		[XmlIgnore]
		public bool FldAdd
		{
			get { return _FldAdd; }
			set
			{
				AGPVars.IsDirty = true;
				_FldAdd = value;
			}
		}
		private bool _FldAdd = false;

		[JsonIgnore]
		[XmlAttribute("FldAdd")]
		public string FldAdd_Serialized
		{
			get { return FldAdd ? "1" : "0"; }
			set { FldAdd = value == "1"; }
		}

		// show on the edit page
		[XmlIgnore]
		public bool FldEdit
		{
			get { return _FldEdit; }
			set
			{
				AGPVars.IsDirty = true;
				_FldEdit = value;
			}
		}
		private bool _FldEdit = false;

		[JsonIgnore]
		[XmlAttribute("FldEdit")]
		public string FldEdit_Serialized
		{
			get { return FldEdit ? "1" : "0"; }
			set { FldEdit = value == "1"; }
		}

		// show on the search page
		[XmlIgnore]
		public bool FldSearch
		{
			get { return _FldSearch; }
			set
			{
				AGPVars.IsDirty = true;
				_FldSearch = value;
			}
		}
		private bool _FldSearch = false;

		[JsonIgnore]
		[XmlAttribute("FldSearch")]
		public string FldSearch_Serialized
		{
			get { return FldSearch ? "1" : "0"; }
			set { FldSearch = value == "1"; }
		}

		// take part in the basic search
		[XmlIgnore]
		public bool FldBasicSearch
		{
			get { return _FldBasicSearch; }
			set
			{
				AGPVars.IsDirty = true;
				_FldBasicSearch = value;
			}
		}
		private bool _FldBasicSearch = false;

		[JsonIgnore]
		[XmlAttribute("FldBasicSearch")]
		public string FldBasicSearch_Serialized
		{
			get { return FldBasicSearch ? "1" : "0"; }
			set { FldBasicSearch = value == "1"; }
		}

		// edit tag (TEXT, TEXTAREA, CHECKBOX, FILE...)
		[XmlAttribute("FldHtmlTag")]
		public string FldHtmlTag
		{
			get { return _FldHtmlTag; }
			set
			{
				AGPVars.IsDirty = true;
				_FldHtmlTag = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldHtmlTag = string.Empty;

		// view tag (FORMAT, IMAGE...)
		[XmlAttribute("FldViewTag")]
		public string FldViewTag
		{
			get { return _FldViewTag; }
			set
			{
				AGPVars.IsDirty = true;
				_FldViewTag = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldViewTag = string.Empty;

		// view format
		[XmlAttribute("FldFormat")]
		public string FldFormat
		{
			get { return _FldFormat; }
			set
			{
				AGPVars.IsDirty = true;
				_FldFormat = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldFormat = string.Empty;

		// search operator
		[XmlAttribute("FldSrchOpr")]
		public string FldSrchOpr
		{
			get { return _FldSrchOpr; }
			set
			{
				AGPVars.IsDirty = true;
				_FldSrchOpr = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldSrchOpr = string.Empty;

		// second search operator
		[XmlAttribute("FldSrchOpr2")]
		public string FldSrchOpr2
		{
			get { return _FldSrchOpr2; }
			set
			{
				AGPVars.IsDirty = true;
				_FldSrchOpr2 = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldSrchOpr2 = string.Empty;

		// tag values ("value,caption|value,caption")
		[XmlAttribute("FldTagValues")]
		public string FldTagValues
		{
			get { return _FldTagValues; }
			set
			{
				AGPVars.IsDirty = true;
				_FldTagValues = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldTagValues = string.Empty;

		// lookup table
		[XmlAttribute("FldTagLnkTbl")]
		public string FldTagLnkTbl
		{
			get { return _FldTagLnkTbl; }
			set
			{
				AGPVars.IsDirty = true;
				_FldTagLnkTbl = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldTagLnkTbl = string.Empty;

		// lookup link field
		[XmlAttribute("FldTagLnkFld")]
		public string FldTagLnkFld
		{
			get { return _FldTagLnkFld; }
			set
			{
				AGPVars.IsDirty = true;
				_FldTagLnkFld = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldTagLnkFld = string.Empty;

		// lookup display field
		[XmlAttribute("FldTagLnkDisplay")]
		public string FldTagLnkDisplay
		{
			get { return _FldTagLnkDisplay; }
			set
			{
				AGPVars.IsDirty = true;
				_FldTagLnkDisplay = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldTagLnkDisplay = string.Empty;

		// lookup display field 2
		[XmlAttribute("FldTagLnkDisp2")]
		public string FldTagLnkDisp2
		{
			get { return _FldTagLnkDisp2; }
			set
			{
				AGPVars.IsDirty = true;
				_FldTagLnkDisp2 = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldTagLnkDisp2 = string.Empty;

		// lookup display field 3
		[XmlAttribute("FldTagLnkDisp3")]
		public string FldTagLnkDisp3
		{
			get { return _FldTagLnkDisp3; }
			set
			{
				AGPVars.IsDirty = true;
				_FldTagLnkDisp3 = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldTagLnkDisp3 = string.Empty;

		// lookup display field 4
		[XmlAttribute("FldTagLnkDisp4")]
		public string FldTagLnkDisp4
		{
			get { return _FldTagLnkDisp4; }
			set
			{
				AGPVars.IsDirty = true;
				_FldTagLnkDisp4 = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldTagLnkDisp4 = string.Empty;

		// lookup order by field
		[XmlAttribute("FldTagLnkOrderBy")]
		public string FldTagLnkOrderBy
		{
			get { return _FldTagLnkOrderBy; }
			set
			{
				AGPVars.IsDirty = true;
				_FldTagLnkOrderBy = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldTagLnkOrderBy = string.Empty;

		// upload folder
		[XmlAttribute("FldUploadPath")]
		public string FldUploadPath
		{
			get { return _FldUploadPath; }
			set
			{
				AGPVars.IsDirty = true;
				_FldUploadPath = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldUploadPath = string.Empty;

		// rank in the table's default order (1, 2, 3...; 0 none)
		[XmlIgnore]
		public int FldOrderBy
		{
			get { return _FldOrderBy; }
			set
			{
				AGPVars.IsDirty = true;
				_FldOrderBy = value;
			}
		}
		private int _FldOrderBy = 0;

		[JsonIgnore]
		[XmlAttribute("FldOrderBy")]
		public string FldOrderBy_Serialized
		{
			get { return FldOrderBy.ToString(); }
			// The number is the field's rank in the table's default order, as written in the
			// project file. For example, "2" makes it the second sort key and an empty value gives
			// 0, which means the field is not part of the order.
			set { FldOrderBy = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		// direction of that order (ASC/DESC)
		[XmlAttribute("FldOrder")]
		public string FldOrder
		{
			get { return _FldOrder; }
			set
			{
				AGPVars.IsDirty = true;
				_FldOrder = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _FldOrder = string.Empty;

		//--------------------------------------------------------------------------
		//  PROPERTY GET/SET
		//--------------------------------------------------------------------------

		// get a property
		public object GetV(string Name)
		{

			System.Reflection.PropertyInfo pi;
			// The lookup matches public properties by exact, case-sensitive name, and the
			// "_Serialized" twins count too. GetV("FldAdd") returns a boxed bool, while
			// GetV("FldAdd_Serialized") returns "1" or "0".
			pi = this.GetType().GetProperty(Name);

			if (pi != null) {
				return pi.GetValue(this, null);
			} else {
				// An unknown name, such as "fldname" in lower case, yields an empty string, so a
				// caller cannot tell a missing property from an empty string property.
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
					// Convert.ChangeType turns "12" into 12 for FldSize, and "True" into true for
					// a bool. "1" for a bool, "abc" for an int, or null for an int or bool throw
					// here, and the method returns false. A null for a string property becomes an
					// empty string in the setter.
					pi.SetValue(this, Convert.ChangeType(Value, pi.PropertyType), null);
					return true;
				} catch (Exception) {
					return false;
				}

			} else {
				return false;
			}

		}

		//--------------------------------------------------------------------------
		//  DEFAULTS
		//--------------------------------------------------------------------------

		/// <summary>
		/// Sets the defaults that depend on the field: its caption (when empty) and what is
		/// generated for it, then the defaults of its type.
		/// </summary>
		public void LoadFldDefault()
		{
			// The caption is derived from FldName only when it is empty, so a caption from the
			// registry defaults or from an earlier load is kept.
			if (string.IsNullOrEmpty(this.FldCaption))
				this.FldCaption = common.caption(this.FldName);
			// These flags follow FldSupport and overwrite whatever the constructor took from the
			// registry. A field whose type is unsupported is therefore neither generated nor
			// shown.
			this.FldGenerate = this.FldSupport;
			this.FldView = this.FldSupport;
			// an auto-increment value is made by the database
			this.FldAdd = this.FldSupport && !this.FldAutoIncrement;
			// Example: a supported auto-increment key gets FldView and FldSearch set to true but
			// FldAdd and FldEdit set to false.
			this.FldEdit = this.FldSupport && !this.FldAutoIncrement;
			this.FldSearch = this.FldSupport;
			// This runs last, so the type defaults overwrite any tags and operators from the
			// registry.
			this.LoadFldDataTypeDefault();
		}

		/// <summary>
		/// Sets the defaults that depend on the type class of the field (AGPVars.GetFieldType).
		/// </summary>
		public void LoadFldDataTypeDefault()
		{
			// This is the type class of the ADO code. LoadFld_ewDB treats class 0 as unsupported.
			int iType = AGPVars.GetFieldType(this.FldType);

			// The order of the tests decides the tag: Boolean, then Binary, then the long-text
			// codes 201 and 203, and otherwise TEXT. For example, FldType 203 in neither of the
			// first two classes gets TEXTAREA.
			if (iType == (int)AGPVars.eDBFldType.Boolean)
				this.FldHtmlTag = "CHECKBOX";
			else if (iType == (int)AGPVars.eDBFldType.Binary)
				this.FldHtmlTag = "FILE";
			else if (this.FldType == 201 || this.FldType == 203) // long text
				this.FldHtmlTag = "TEXTAREA";
			else
				this.FldHtmlTag = "TEXT";

			// Binary fields are shown as images, and every other class is shown formatted.
			this.FldViewTag = (iType == (int)AGPVars.eDBFldType.Binary) ? "IMAGE" : "FORMAT";

			// String-class fields search with LIKE and all others with "=". The second operator is
			// cleared each time, so a value saved earlier is dropped whenever these defaults are
			// reapplied.
			this.FldSrchOpr = (iType == (int)AGPVars.eDBFldType.String) ? "LIKE" : "=";
			this.FldSrchOpr2 = string.Empty;
		}

		//--------------------------------------------------------------------------
		//  EXTERNAL METHODS
		//--------------------------------------------------------------------------

		/// <summary>
		/// Takes the facts of a database column, then the defaults that follow from them.
		/// </summary>
		public void LoadFld_ewDB(ewsqlx2.ewSQLField Fld)
		{
			// These column facts overwrite any values from the registry defaults that the
			// constructor applied.
			this.FldType = Fld.Type;
			this.FldTypeName = Fld.TypeName;
			this.NativeDataType = Fld.NativeType;
			this.FldSize = Fld.Size;
			// A required field is simply a column that is not nullable. Key status and uniqueness
			// come straight from the column.
			this.FldReq = !Fld.Nullable;
			this.FldIsPrimaryKey = Fld.IsKey;
			this.FldAutoIncrement = Fld.AutoIncrement;
			this.FldUniqueIdx = Fld.Unique;
			this.FldDefault = Fld.DefaultValue;
			this.FldQuoteS = Fld.QuoteS;
			this.FldQuoteE = Fld.QuoteE;
			// A type is supported exactly when AGPVars.GetFieldType maps it to a nonzero class.
			this.FldSupport = AGPVars.GetFieldType(Fld.Type) != 0;
			// Empty strings are allowed only on nullable string-class columns. A NOT NULL text
			// column gets false.
			this.FldZeroLen = AGPVars.GetFieldType(Fld.Type) == (int)AGPVars.eDBFldType.String && Fld.Nullable;

			// ADO field attributes
			long lAttr = 0;
			// The flags start from zero and are OR-ed together. For example, a nullable, non-key,
			// non-auto-increment column of type 203 gets 0x4|0x20|0x40|0x80 = 0xE4 = 228. An
			// auto-increment, non-null integer key gets only 0x8000 = 32768.
			if (!Fld.AutoIncrement) lAttr |= 0x4;                  // updatable
			if (Fld.Nullable) lAttr |= 0x20 | 0x40;                // is nullable, may be null
			if (Fld.Type == 201 || Fld.Type == 203 || Fld.Type == 205) lAttr |= 0x80; // long
			if (Fld.IsKey) lAttr |= 0x8000;                        // key column
			// The computed value replaces the old flags rather than being merged with them.
			this.FldAttribute = lAttr;

			// Defaults come last because they read FldSupport, FldAutoIncrement and FldType, which
			// are set above. Calling them earlier would base captions, visibility and tags on
			// stale values.
			this.LoadFldDefault();
		}

		//--------------------------------------------------------------------------
		//  CONSTRUCTOR
		//--------------------------------------------------------------------------

		internal AGPField()
		{
			// The registry defaults apply before anything else, so a later column load or project
			// deserialization overwrites every property it sets.
			this.LoadDefault();
		}

		// load the defaults

		private void LoadDefault()
		{

			Microsoft.Win32.RegistryKey key;
			Microsoft.Win32.RegistryKey subkey;
			object value;
			System.Reflection.PropertyInfo pi;
			// The defaults live under HKEY_CURRENT_USER in the Field subkey of
			// common.reg_Section_Settings.
			string Path = common.reg_Section_Settings + "\\" + "Field";

			key = Microsoft.Win32.Registry.CurrentUser;
			// The key is opened read-only. When it is absent the result is null, and the field
			// keeps its initializer values.
			subkey = key.OpenSubKey(Path);

			if (subkey != null) {
				// Each value name has to equal a property name exactly. The others are ignored,
				// and a name such as "FldName" goes through its setter, so FldParm and FldVar
				// follow.
				foreach (string name in subkey.GetValueNames()) {
					value = subkey.GetValue(name);

					pi = this.GetType().GetProperty(name);
					if (pi != null) {
						try {
							// Bool, int and long values are converted. A DWORD 1 named "FldView"
							// gives true, but the string "1" makes Convert.ToBoolean throw, and
							// the catch below drops it silently. Other types are assigned as they
							// are, so a DWORD for a string property fails SetValue and is skipped,
							// while "FldAdd_Serialized" set to "1" sets FldAdd.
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
				// The key is closed only after it was opened successfully.
				subkey.Close();
			}

		}

	}

	/// <summary>
	/// The fields of a table, for the GUI; it knows the name of its table.
	/// </summary>
	public class AGPFields
	{
		/// <summary>
		/// This is the class's only member. The field list itself is not kept here.
		/// </summary>
		public string TblName { get; set; }
	}
}
