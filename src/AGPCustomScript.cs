using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	/// <summary>
	/// A piece of user code for a template, keyed by type, code type, name, control and two keys.
	/// </summary>
	[Serializable]
	public class AGPCustomScript
	{
		[JsonIgnore]
		[XmlIgnore]
		public int Seq { get; set; }

		[XmlAttribute("ScriptType")]
		public string ScriptType
		{
			get { return _ScriptType; }
			set { AGPVars.IsDirty = true; _ScriptType = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptType = string.Empty;

		[XmlAttribute("ScriptCodeType")]
		public string ScriptCodeType
		{
			get { return _ScriptCodeType; }
			set { AGPVars.IsDirty = true; _ScriptCodeType = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptCodeType = string.Empty;

		[XmlAttribute("ScriptName")]
		public string ScriptName
		{
			get { return _ScriptName; }
			set { AGPVars.IsDirty = true; _ScriptName = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptName = string.Empty;

		[XmlAttribute("ScriptCtrlID")]
		public string ScriptCtrlID
		{
			get { return _ScriptCtrlID; }
			set { AGPVars.IsDirty = true; _ScriptCtrlID = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptCtrlID = string.Empty;

		[XmlAttribute("ScriptL1Key")]
		public string ScriptL1Key
		{
			get { return _ScriptL1Key; }
			set { AGPVars.IsDirty = true; _ScriptL1Key = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptL1Key = string.Empty;

		[XmlAttribute("ScriptL2Key")]
		public string ScriptL2Key
		{
			get { return _ScriptL2Key; }
			set { AGPVars.IsDirty = true; _ScriptL2Key = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptL2Key = string.Empty;

		/// <summary>
		/// Kept as element text, so line breaks in the code survive the project file.
		/// </summary>
		[XmlElement("ScriptCode")]
		public string ScriptCode
		{
			get { return _ScriptCode; }
			set { AGPVars.IsDirty = true; _ScriptCode = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptCode = string.Empty;
	}

	/// <summary>
	/// Facade over the open project's custom scripts; the scripts themselves are reached through
	/// AGPProject's script methods.
	/// </summary>
	public class AGPCustomScripts
	{
	}
}
