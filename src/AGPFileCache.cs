namespace DORLERO
{
	internal class AGPFileCache
	{
		internal void Clear() { }
		internal void AddFileCache(string sFile, string sController) { }
	}
}
