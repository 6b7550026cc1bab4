using System.Reflection;

namespace DORLERO
{
	/// <summary>
	/// Facade over the open project's link databases, like AGPMenus over its menus. Every member
	/// requires AGPVars.PROJ to be set.
	/// </summary>
	[DefaultMember("Item")]
	public class AGPDatabases
	{
		public bool DBExist(string Index)
		{
			return AGPVars.PROJ.LinkDBExist(Index);
		}

		public AGPLinkDatabase Item(string Index)
		{
			return AGPVars.PROJ.LinkDBItem(Index);
		}
	}
}
