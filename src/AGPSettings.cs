using System;
using System.Collections.Generic;
using System.Xml;

namespace DORLERO
{
	/// <summary>
	/// The typed setting defaults of the platform/settings file (ew-setting/section/setting with
	/// id, type and value). A section is found by its name, e.g. "Project".
	/// </summary>
	internal class AGPSettings
	{
		private XmlDocument m_Doc = null;

		/// <summary>
		/// Read on first use; without a settings file every lookup finds nothing.
		/// </summary>
		private XmlDocument Doc
		{
			get
			{
				if (m_Doc == null) {
					m_Doc = new XmlDocument();
					m_Doc.XmlResolver = null;
					try {
						m_Doc.Load(common.LoadRegDefault("PlatformFile"));
					}
					catch (Exception) {
					}
				}
				return m_Doc;
			}
		}

		/// <summary>
		/// The settings of the sections named sSection, in any case.
		/// </summary>
		private List<XmlNode> SectionSettings(string sSection)
		{
			List<XmlNode> Nodes = new List<XmlNode>();
			foreach (XmlNode Node in Doc.SelectNodes("ew-setting/section/setting")) {
				if (common.GetNodeAtt(Node.ParentNode, "name").ToLowerInvariant() == sSection.ToLowerInvariant())
					Nodes.Add(Node);
			}
			return Nodes;
		}

		private XmlNode SettingNode(string sSection, string sId)
		{
			return SectionSettings(sSection).Find(n => common.GetNodeAtt(n, "id") == sId);
		}

		internal string LoadSettingType(string sSection, string sId)
		{
			return common.GetNodeAtt(SettingNode(sSection, sId), "type");
		}

		internal string LoadSettingValue(string sSection, string sId)
		{
			return common.GetNodeAtt(SettingNode(sSection, sId), "value");
		}

		/// <summary>
		/// Adds the project settings that are not properties of the project class and not yet in
		/// Properties, each with its typed default value.
		/// </summary>
		internal void Load(ref List<AGPProject.AGProperty> Properties)
		{
			foreach (XmlNode Node in SectionSettings("Project")) {
				string sId = common.GetNodeAtt(Node, "id");
				if (typeof(AGPProject).GetProperty(sId) != null || Properties.Exists(p => p.Id == sId)) continue;
				AGPProject.AGProperty prop = new AGPProject.AGProperty();
				prop.Id = sId;
				prop.Type = string.IsNullOrEmpty(common.GetNodeAtt(Node, "type")) ? "String" : common.GetNodeAtt(Node, "type");
				prop.Value = common.cDataOrEmpty(common.GetNodeAtt(Node, "value"), prop.Type);
				Properties.Add(prop);
			}
		}
	}
}
