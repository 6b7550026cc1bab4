namespace DORLERO
{
	internal class AGPParser
	{
		internal enum AGBlockType { Content, Script, Function, FunctionIndent, Language }
		internal int Count { get { return 0; } }
		internal int BlockID { get; set; }
		internal AGBlockType BlockType { get { return AGBlockType.Content; } }
		internal string BlockValue { get { return string.Empty; } }
		internal string BlockName { get { return string.Empty; } }
		internal string BlockIndent { get { return string.Empty; } }
		internal void Parse(string sSrc) { }
		internal static string GetSession(string sFile, string sSession) { return string.Empty; }
	}
}
