using System.Xml;

namespace DORLERO
{
	/// <summary>
	/// One &lt;session&gt; of a template control: a "key" session is a named part of a template
	/// file, an "include" session inserts a file when the app is generated.
	/// </summary>
	public class AGPSession
	{
		public string SessType = string.Empty;
		public string SessValue = string.Empty;
		public string SessIFile = string.Empty;
		public string SessCond = string.Empty;
		public string SessParm = string.Empty;
		public string SessExt = string.Empty;
		public string SessAction = string.Empty;
		public string SessLocation = string.Empty;
		public string SessLocType = string.Empty;

		internal void Load(XmlNode node)
		{
			SessType = common.GetNodeAtt(node, "type");
			SessValue = common.GetNodeAtt(node, "value");
			SessIFile = common.GetNodeAtt(node, "ifile");
			SessCond = common.GetNodeAtt(node, "cond");
			SessParm = common.GetNodeAtt(node, "parm");
			SessExt = common.GetNodeAtt(node, "extension");
			SessAction = common.GetNodeAtt(node, "action");
			SessLocation = common.GetNodeAtt(node, "location");
			SessLocType = common.GetNodeAtt(node, "loctype");
		}
	}
}
