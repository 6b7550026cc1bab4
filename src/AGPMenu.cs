/*
 * Holds one menu entry's settings and maps them onto XML attributes for XmlSerializer. Every
 * setter sets the global AGPVars.IsDirty flag, even when the new value equals the old one, so
 * deserializing or assigning any property marks the project changed. Each int and bool property is
 * XmlIgnore and reaches XML through a string companion ending in _Serialized. Those companions are
 * JsonIgnore, so JSON output carries the typed values rather than their string forms. String
 * setters store null as an empty string.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	[Serializable]
	public class AGPMenu
	{
		private int _MenuId = 0;

		[XmlIgnore]
		public int MenuId
		{
			get
			{
				return _MenuId;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuId = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute( "MenuID" )]
		public string MenuId_Serialized
		{
			get { return MenuId.ToString( ); }
			// An empty or missing attribute reads as 0, while other non-numeric text makes
			// Convert.ToInt32 throw FormatException.
			set { MenuId = Convert.ToInt32( string.IsNullOrEmpty( value ) ? "0" : value ); }
		}

		private string _MenuText = string.Empty;

		[XmlAttribute( "MenuText" )]
		public string MenuText
		{
			get
			{
				return _MenuText;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuText = string.IsNullOrEmpty( value ) ? string.Empty : value;
			}
		}

		/// <summary>
		/// The field starts at -1, the same default AGPMenus.AddMenu passes.
		/// </summary>
		private int _MenuParentId = -1;

		[XmlIgnore]
		public int MenuParentId
		{
			get
			{
				return _MenuParentId;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuParentId = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute( "MenuParentID" )]
		public string MenuParentId_Serialized
		{
			get { return MenuParentId.ToString( ); }
			// An empty MenuParentID attribute reads back as 0, not the field's default of -1.
			set { MenuParentId = Convert.ToInt32( string.IsNullOrEmpty( value ) ? "0" : value ); }
		}

		private bool _MenuGroup = false;

		[XmlIgnore]
		public bool MenuGroup
		{
			get
			{
				return _MenuGroup;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuGroup = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute( "MenuGroup" )]
		public string MenuGroup_Serialized
		{
			get { return MenuGroup ? "1" : "0"; }
			// Only the exact text "1" reads as true; "true", "True" or an empty value all give
			// false.
			set { MenuGroup = ( value == "1" ); }
		}

		private string _MenuSource = string.Empty;

		[XmlAttribute( "MenuSource" )]
		public string MenuSource
		{
			get
			{
				return _MenuSource;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuSource = string.IsNullOrEmpty( value ) ? string.Empty : value;
			}
		}

		private string _MenuExtUrl = string.Empty;

		[XmlAttribute( "MenuExtUrl" )]
		public string MenuExtUrl
		{
			get
			{
				return _MenuExtUrl;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuExtUrl = string.IsNullOrEmpty( value ) ? string.Empty : value;
			}
		}

		private int _MenuAnonymous = 0;

		[XmlIgnore]
		public int MenuAnonymous
		{
			get
			{
				return _MenuAnonymous;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuAnonymous = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute( "MenuAnonymous" )]
		public string MenuAnonymous_Serialized
		{
			get { return MenuAnonymous.ToString( ); }
			set { MenuAnonymous = Convert.ToInt32( string.IsNullOrEmpty( value ) ? "0" : value ); }
		}

		private string _MenuSecurity = string.Empty;

		[XmlAttribute( "MenuSecurity" )]
		public string MenuSecurity
		{
			get
			{
				return _MenuSecurity;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuSecurity = string.IsNullOrEmpty( value ) ? string.Empty : value;
			}
		}

		private string _MenuUrl = string.Empty;

		[XmlAttribute( "MenuUrl" )]
		public string MenuUrl
		{
			get
			{
				return _MenuUrl;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuUrl = string.IsNullOrEmpty( value ) ? string.Empty : value;
			}
		}

		private bool _MenuCustomUrl = false;

		[XmlIgnore]
		public bool MenuCustomUrl
		{
			get
			{
				return _MenuCustomUrl;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuCustomUrl = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute( "MenuCustomUrl" )]
		public string MenuCustomUrl_Serialized
		{
			get { return MenuCustomUrl ? "1" : "0"; }
			// Same "1"/"0" mapping as MenuGroup_Serialized.
			set { MenuCustomUrl = ( value == "1" ); }
		}

		private int _MenuLevel = 0;

		[XmlIgnore]
		public int MenuLevel
		{
			get
			{
				return _MenuLevel;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuLevel = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute( "MenuLevel" )]
		public string MenuLevel_Serialized
		{
			get { return MenuLevel.ToString( ); }
			set { MenuLevel = Convert.ToInt32( string.IsNullOrEmpty( value ) ? "0" : value ); }
		}

		/// <summary>
		/// Menus show by default, so an entry created without this attribute writes MenuShow="1".
		/// </summary>
		private bool _MenuShow = true;

		[XmlIgnore]
		public bool MenuShow
		{
			get
			{
				return _MenuShow;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuShow = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute( "MenuShow" )]
		public string MenuShow_Serialized
		{
			get { return MenuShow ? "1" : "0"; }
			// A missing MenuShow attribute leaves the default true, because the setter is not
			// called. An empty value gives false.
			set { MenuShow = ( value == "1" ); }
		}

		private int _MenuDisplayOrder = 0;

		[XmlIgnore]
		public int MenuDisplayOrder
		{
			get
			{
				return _MenuDisplayOrder;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuDisplayOrder = value;
			}
		}

		[JsonIgnore]
		[XmlAttribute( "MenuDisplayOrder" )]
		public string MenuDisplayOrder_Serialized
		{
			get { return MenuDisplayOrder.ToString( ); }
			// An empty attribute gives 0 here, while AddMenu passes -1 as its display order
			// default.
			set { MenuDisplayOrder = Convert.ToInt32( string.IsNullOrEmpty( value ) ? "0" : value ); }
		}

		private string _MenuIconClass = string.Empty;

		[XmlAttribute( "MenuIconClass" )]
		public string MenuIconClass
		{
			get
			{
				return _MenuIconClass;
			}
			set
			{
				AGPVars.IsDirty = true;
				_MenuIconClass = string.IsNullOrEmpty( value ) ? string.Empty : value;
			}
		}
	}
}
