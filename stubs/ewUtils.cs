// Stand-in for the outside utility library ewUtils, which is not available here.
using System;

namespace ewUtils
{
	public class Unzip
	{
		public string ZipName { get; set; }
		public string DestDir { get; set; }
		public int OverwriteMode { get; set; }
		public bool RecreateDirs { get; set; }
		public bool RetainAttributes { get; set; }
	}

	public static class UnzipExtensions
	{
		public static void Unzip(this Unzip Zip) { }
	}

	public class MappingForm
	{
		public string Caption { get; set; }
		public string Title { get; set; }
		public string LeftColumnCaption { get; set; }
		public string RightColumnCaption { get; set; }
		public void AddItem(string Item) { }
		public void AddOption(string Option) { }
		public bool Execute() { return false; }
		public string GetItem(string Item) { return string.Empty; }
	}

	public interface ISQLParser2
	{
		bool ParseSQL(string SQL, int DBMSType);
	}

	public class SQLParser2 : ISQLParser2
	{
		public bool ParseSQL(string SQL, int DBMSType) { return false; }
		public void GetScript(string Name, ref string SourceName, ref string SourceTable, ref string SourceField, ref bool IsAlias) { }
	}

	public class ImageResize
	{
		public int GetImageWidth(string File) { return 0; }
		public int GetImageHeight(string File) { return 0; }
		public void Resize(string FromFile, string ToFile, int Width, int Height) { }
		public void Crop(string FromFile, string ToFile, int X, int Y, int X2, int Y2) { }
	}
}
