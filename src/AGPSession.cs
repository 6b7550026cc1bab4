using System.Xml;

namespace DORLERO
{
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
		internal void Load(XmlNode node) { }
	}
}
