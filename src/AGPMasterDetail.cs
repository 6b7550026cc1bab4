/*
 * Describes one master/detail link between two tables as an XML element with MasterTable and
 * DetailTable attributes and one Relation element per joined field pair. Every setter sets
 * AGPVars.IsDirty and stores null as empty. AddRelation and DeleteRelation keep the pair list free
 * of repeats.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	/// <summary>
	/// A master/detail pair of tables with the field relations that join them.
	/// </summary>
	[Serializable]
	public class AGPMasterDetail
	{
		/// <summary>
		/// Ignored by both serializers, so Seq exists only in memory and is 0 after reading.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		public int Seq { get; set; }

		[XmlAttribute("MasterTable")]
		public string MasterTable
		{
			get { return _MasterTable; }
			set
			{
				AGPVars.IsDirty = true;
				_MasterTable = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _MasterTable = string.Empty;

		[XmlAttribute("DetailTable")]
		public string DetailTable
		{
			get { return _DetailTable; }
			set
			{
				AGPVars.IsDirty = true;
				_DetailTable = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DetailTable = string.Empty;

		[JsonProperty("Relations")]
		[XmlElement("Relation")]
		public List<AGPRelation> Relations = new List<AGPRelation>();

		/// <summary>
		/// An existing relation is not added twice; it still reports success.
		/// </summary>
		public bool AddRelation(string MasterField, string DetailField)
		{
			// If either field is empty, it returns false and adds nothing. Names are matched
			// case-sensitively, e.g. AddRelation("id", "order_id") called twice leaves one
			// relation and returns true both times.
			if (string.IsNullOrEmpty(MasterField) || string.IsNullOrEmpty(DetailField)) return false;
			if (!Relations.Exists(r => r.MasterField == MasterField && r.DetailField == DetailField)) {
				AGPRelation item = new AGPRelation();
				item.MasterField = MasterField;
				item.DetailField = DetailField;
				Relations.Add(item);
			}
			return true;
		}

		public bool DeleteRelation(string MasterField, string DetailField)
		{
			// True when at least one matching pair was removed, false when none matched.
			return Relations.RemoveAll(r => r.MasterField == MasterField && r.DetailField == DetailField) > 0;
		}
	}

	[Serializable]
	public class AGPRelation
	{
		[XmlAttribute("MasterField")]
		public string MasterField
		{
			get { return _MasterField; }
			set
			{
				AGPVars.IsDirty = true;
				_MasterField = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _MasterField = string.Empty;

		[XmlAttribute("DetailField")]
		public string DetailField
		{
			get { return _DetailField; }
			set
			{
				AGPVars.IsDirty = true;
				_DetailField = string.IsNullOrEmpty(value) ? string.Empty : value;
			}
		}
		private string _DetailField = string.Empty;
	}
}
