// Stand-in for the outside project converter ewconvert, which is not available here.
namespace ewconvert.EWConverter
{
	public class Converter
	{
		public string ConvertProject(string ProjectFile, string ProductCode, string Version)
		{
			return ProjectFile;
		}
	}
}

// The engine imports this namespace; nothing in it is called.
namespace ewConvert
{
	internal static class Namespace
	{
	}
}
