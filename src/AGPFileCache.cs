using System.Collections.Generic;

namespace DORLERO
{
	/// <summary>
	/// The template files read for a generation, each with the template file (controller) it
	/// was found for: the file itself or one that includes it.
	/// </summary>
	internal class AGPFileCache
	{
		private class AGFileCache
		{
			internal string File = string.Empty;
			internal string Controller = string.Empty;
		}

		private List<AGFileCache> FileCacheList = new List<AGFileCache>();

		internal void Clear()
		{
			FileCacheList.Clear();
		}

		internal void AddFileCache(string sFile, string sController)
		{
			AGFileCache Item = new AGFileCache();
			Item.File = sFile;
			Item.Controller = sController;
			FileCacheList.Add(Item);
		}
	}
}
