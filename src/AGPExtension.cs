using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	/// <summary>
	/// A template extension used by the project, with its settings for the project, the database,
	/// and each table and field.
	/// </summary>
	[Serializable]
	public class AGPExtension
	{
		[XmlAttribute("Name")]
		public string Name
		{
			get { return _Name; }
			set { AGPVars.IsDirty = true; _Name = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _Name = string.Empty;

		[XmlIgnore]
		public int Seq
		{
			get { return _Seq; }
			set { AGPVars.IsDirty = true; _Seq = value; }
		}
		private int _Seq = 0;

		[JsonIgnore]
		[XmlAttribute("Seq")]
		public string Seq_Serialized
		{
			get { return Seq.ToString(); }
			set { Seq = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public bool Enabled
		{
			get { return _Enabled; }
			set { AGPVars.IsDirty = true; _Enabled = value; }
		}
		private bool _Enabled = false;

		[JsonIgnore]
		[XmlAttribute("Enabled")]
		public string Enabled_Serialized
		{
			get { return Enabled ? "1" : "0"; }
			set { Enabled = value == "1"; }
		}

		[XmlAttribute("Template")]
		public string Template
		{
			get { return _Template; }
			set { AGPVars.IsDirty = true; _Template = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _Template = string.Empty;

		[XmlAttribute("Folder")]
		public string Folder
		{
			get { return _Folder; }
			set { AGPVars.IsDirty = true; _Folder = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _Folder = string.Empty;

		[JsonProperty("Project")]
		[XmlElement("Project")]
		public AGPExtProj Project = new AGPExtProj();

		[JsonProperty("Database")]
		[XmlElement("Database")]
		public AGPExtDb Database = new AGPExtDb();

		[JsonProperty("Tables")]
		[XmlElement("Table")]
		public List<AGPExtTable> Tables = new List<AGPExtTable>();
	}

	/// <summary>
	/// Facade over the open project's extensions; the extensions themselves are reached through
	/// AGPProject's extension methods.
	/// </summary>
	public class AGPExtensions
	{
	}

	/// <summary>
	/// Stores the settings an extension keeps as attributes of its elements.
	/// </summary>
	public class AGPExtProperties
	{
		public void SetProperty(ref List<AGPProject.AGProperty> Properties, string Name, object Value)
		{
			AGPProject.AGProperty prop = Properties.Find(p => p.Id == Name);
			if (prop == null) {
				prop = new AGPProject.AGProperty();
				prop.Id = Name;
				prop.Type = "String";
				Properties.Add(prop);
			}
			prop.Value = Value;
			AGPVars.IsDirty = true;
		}
	}

	/// <summary>
	/// Extension settings of one level. They are read from unknown attributes and kept in the
	/// project file as one CDATA block of JSON, as AGPProject keeps its properties.
	/// </summary>
	[Serializable]
	public class AGPExtSettings
	{
		[XmlIgnore]
		[JsonIgnore]
		public AGPExtProperties ExtProperties = new AGPExtProperties();

		[XmlIgnore]
		public List<AGPProject.AGProperty> Properties = new List<AGPProject.AGProperty>();

		[JsonIgnore]
		[XmlElement("Properties")]
		public XmlCDataSection Properties_Serialized
		{
			get { return new XmlDocument().CreateCDataSection(JsonConvert.SerializeObject(Properties)); }
			set { Properties = JsonConvert.DeserializeObject<List<AGPProject.AGProperty>>(value.Value); }
		}
	}

	[Serializable]
	public class AGPExtProj : AGPExtSettings
	{
	}

	[Serializable]
	public class AGPExtDb : AGPExtSettings
	{
	}

	[Serializable]
	public class AGPExtTable : AGPExtSettings
	{
		[XmlAttribute("Name")]
		public string Name
		{
			get { return _Name; }
			set { AGPVars.IsDirty = true; _Name = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _Name = string.Empty;

		[JsonProperty("Fields")]
		[XmlElement("Field")]
		public List<AGPExtField> Fields = new List<AGPExtField>();
	}

	[Serializable]
	public class AGPExtField : AGPExtSettings
	{
		[XmlAttribute("Name")]
		public string Name
		{
			get { return _Name; }
			set { AGPVars.IsDirty = true; _Name = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _Name = string.Empty;
	}
}
