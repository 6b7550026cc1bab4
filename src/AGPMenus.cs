/*
 * Presents the current project's menu operations as a thin layer over it. Every method forwards
 * straight to AGPVars.PROJ, so AGPVars.PROJ must be assigned before any call. Results, checks and
 * storage all come from that project. The class holds no state of its own, so any number of
 * instances act on the same menus. DefaultMember names Item as the default member for callers that
 * use default-member access.
 */
using Newtonsoft.Json;
using System.Reflection;
using System.Xml.Serialization;

namespace DORLERO
{
	[DefaultMember( "Item" )]
	public class AGPMenus
	{
		/// <summary>
		/// Add a Menu to Project Menu
		/// </summary>
		public bool AddMenu(
					 int MenuId = -1
					, string MenuText = ""
					, int MenuParentId = -1
					, bool MenuGroup = false
					, string MenuSource = ""
					, string MenuExtUrl = ""
					, int MenuAnonymous = 0
					, string MenuSecurity = ""
					, string MenuUrl = ""
					, bool MenuCustomUrl = false
					, int MenuLevel = 0
					, bool MenuShow = true
					, int MenuDisplayOrder = -1
					, string MenuIconClass = "" )
		{
			// The default values, such as -1 for MenuId and MenuDisplayOrder, are passed through
			// unchanged. Any meaning for them lies in the project's AddMenu.
			return AGPVars.PROJ.AddMenu( MenuId, MenuText, MenuParentId, MenuGroup, MenuSource,
					MenuExtUrl, MenuAnonymous, MenuSecurity, MenuUrl, MenuCustomUrl, MenuLevel,
					MenuShow, MenuDisplayOrder, MenuIconClass );
		}

		/// <summary>
		/// Replace a project menu with new menu attributes
		/// </summary>
		public bool ChangeMenu(
					 int MenuId
					, string MenuText
					, int MenuParentId
					, bool MenuGroup
					, string MenuSource
					, string MenuExtUrl
					, int MenuAnonymous
					, string MenuSecurity
					, string MenuUrl
					, bool MenuCustomUrl
					, int MenuLevel
					, bool MenuShow
					, int MenuDisplayOrder
					, string MenuIconClass )
		{
			// Every attribute must be supplied here, since there are no defaults as in AddMenu.
			return AGPVars.PROJ.ChangeMenu( MenuId, MenuText, MenuParentId, MenuGroup, MenuSource,
					MenuExtUrl, MenuAnonymous, MenuSecurity, MenuUrl, MenuCustomUrl, MenuLevel,
					MenuShow, MenuDisplayOrder, MenuIconClass );
		}

		/// <summary>
		/// Delete a menu by menu ID
		/// </summary>
		public bool DeleteMenu( int Id )
		{
			return AGPVars.PROJ.DeleteMenu( Id );
		}

		/// <summary>
		/// Delete menu by content-type(Table or View)
		/// </summary>
		public bool DeleteMenuBySource( string Source )
		{
			return AGPVars.PROJ.DeleteMenuBySource( Source );
		}

		/// <summary>
		/// Reorders the project's menu list in place.
		/// </summary>
		public void Sort( )
		{
			AGPVars.PROJ.SortMenu( );
		}

		/// <summary>
		/// A method here, though it reads the project's MenuCount property.
		/// </summary>
		public int Count( )
		{
			return AGPVars.PROJ.MenuCount;
		}

		public bool MenuHasID( int Id )
		{
			return AGPVars.PROJ.MenuHasId( Id );
		}

		public AGPMenu GetItemByID( int Id )
		{
			return AGPVars.PROJ.GetMenuItemById( Id );
		}

		/// <summary>
		/// Source and Name are handed on as a pair.
		/// </summary>
		public bool MenuHasTable( string Source, string Name )
		{
			return AGPVars.PROJ.MenuHasTable( Source, Name );
		}

		public AGPMenu GetItemByTableName( string Source, string Name )
		{
			return AGPVars.PROJ.GetMenuItemByTableName( Source, Name );
		}

		/// <summary>
		/// Takes a menu id like GetItemByID, but forwards to the project's MenuItem rather than
		/// GetMenuItemById.
		/// </summary>
		public AGPMenu Item( int Id )
		{
			return AGPVars.PROJ.MenuItem( Id );
		}
	}
}
