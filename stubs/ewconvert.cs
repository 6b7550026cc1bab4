// Stand-in for the outside project converter ewconvert, which is not available here.
using System;
using System.IO;
using System.Xml;

namespace ewconvert.EWConverter
{
	public class Converter
	{
		/// <summary>
		/// Writes the project file with its Version set to Version, as
		/// name_version.ext (dots in the version turned to _) beside the original; returns its path.
		/// </summary>
		public string ConvertProject(string ProjectFile, string ProductCode, string Version)
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			using (FileStream fs = new FileStream(ProjectFile, FileMode.Open, FileAccess.Read))
			{
				doc.Load(fs);
			}
			XmlElement root = doc.DocumentElement;
			if (root == null || root.Name != "Project")
				throw new Exception("Not a project file: " + ProjectFile);
			root.SetAttribute("Version", Version);

			// Insert the suffix before the extension of the file name.
			int sep = Math.Max(ProjectFile.LastIndexOf('/'), ProjectFile.LastIndexOf('\\'));
			int dot = ProjectFile.LastIndexOf('.');
			if (dot <= sep)
				dot = ProjectFile.Length;
			string newFile = ProjectFile.Substring(0, dot) + "_" + Version.Replace('.', '_') + ProjectFile.Substring(dot);
			using (FileStream fs = new FileStream(newFile, FileMode.Create, FileAccess.Write))
			{
				doc.Save(fs);
			}
			return newFile;
		}
	}
}

// The engine imports this namespace; nothing in it is called, but the compiler sees a namespace
// only through a type in it.
namespace ewConvert
{
	internal static class Namespace
	{
	}
}
