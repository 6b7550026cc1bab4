/*
 * Keeps program-wide state in static fields and provides static helpers used while generating
 * output. The helpers cover image resizing, JavaScript and SQL-name escaping, identifier cleanup,
 * field-type and database-type classification, and connection-string parsing. strfieldName and
 * QuoteChr read AGPVars.PROJ, so the current project must be assigned before they run. STATUS,
 * m_Extensions, m_MenuList and m_CustomScripts are created on first read. Assigning null to one of
 * them makes the next read build a fresh instance. Every caller in the process reads and changes
 * the same values.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using ewsqlx2;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ewUtils;
using System.Windows.Forms;

namespace DORLERO
{
	// Global variables

	static class AGPVars
	{
		static AGPStatus _STATUS = null;

		internal static AGPStatus STATUS
		{
			get
			{
				if ( _STATUS == null ) _STATUS = new AGPStatus();
				return _STATUS;
			}
			set { _STATUS = value;}
		}
		internal static bool GenAllFiles = false;
		internal static AGPProject PROJ = null;

		/// <summary>
		/// Set by every AGPMenu property setter; no member of AGPVars clears it.
		/// </summary>
		internal static bool IsDirty = false;
		internal static bool LoadExtensionException = false;
		internal static int    CodePage = 0;
		internal static string CharSet = string.Empty;

		private static AGPExtensions _m_Extensions = null;

		internal static AGPAppSetting AppSetting = null;
		private static AGPMenus _m_MenuList = null;
		private static AGPCustomScripts _m_CustomScripts = null;

		internal static List<AGPProject.AGProperty>  Properties_Loaded = null;
		internal static ewSQL EWSQL = null;
		internal static ewSQLQuery EWSQLQUERY = null;

		internal static string[] LinkDbCopyExceptionList = {
				"DBSeq", "DBID", "Key"
		};
		internal static string[] TableSyncExceptionList = {
				"TblSync", "TblSyncMessage", "TblSeq", "TblSchema", "TblName", "TblType",
				"TblKey", "TblGen", "TblGenList", "TblIsMaster", "TblIsDetail", "TblVar",
				"TblUpdatable", "TblSQL", "TblError", "TblFilter", "TblSysGenUnits",
				"TblSysGenOption", "TblUserGenOption", "TblCustomSQL", "TblCustomError",
				"FldQuoteE", "FldOrderBy", "FldOrder", "Key", "LinkDBID", "LinkTableName", "LinkTableType"
		};

		internal static string[] FieldSyncExceptionList = {
				"FldSync", "FldSyncMessage", "FldSeq", "FldName", "FldAlias",
				"FldSourceName", "FldSourceTable", "FldSourceField", "FldType",
				"FldTypeName", "NativeDataType", "FldSupport", "FldSize", "FldUniqueIdx",
				"FldZeroLen", "FldReq", "FldIsPrimaryKey", "FldAutoIncrement",
				"FldAttribute", "FldVar", "FldQuoteS", "FldQuoteE", "FldOrderBy",
				"FldOrder", "Key"
		};

		public static string SystemObjectName = "";
		public static string StringBuilderName = "";
		public static AGPDatabase p_CurrentDb = null;

		public static string p_Destination = "";
		public static bool p_UserKeep = false;
		public static string SyncType = "";
		public static bool p_ProfilerLog = false;
		public static string p_ProfilerLogFile = "";
		public static string p_ProfilerText = "";

		public static string PersonalFolder = "";
		public static string RootFolder = "";
		public static string TemplateRootFolder = "";

		public static int p_RepeatColumns = 0;
		public static string TemplateFolder = "";
		public static string ExtensionRootFolder = "";
		public static string CurrentFolder = "";
		public static string SyscodeFile = "";
		public static string SyscodeFileName = "";
		public static int p_MenuId = 0;
		public static string BackupFolder = string.Empty;
		public static string LanguageFolder = string.Empty;
		public static string ReportFolder = string.Empty;
		public static string ExtensionName = "";
		public static bool p_bOverwrite = false;
		public static string p_sOverwriteAll = "";
		public static string p_sFolderName = "";
		public static string p_sFileName = "";
		public static bool p_bKeep = false;
		public static string[] arrSchemaList = null;
		public static string p_Schema = "";
		public static string sCurFile = "";
		public static string sId = "";
		public static string sTagExt = "";
		public static int gen_count_all = 0;
		public static int gen_count = 0;
		public static string sDBConnstr_Ora_Blob = "";
		public static string p_selectType = "";
		public static string p_tableName = "";
		public static string p_newName = "";
		public static string p_oldNames = "";
		public static string p_selectedName = "";
		public static object p_dbvar = null;

		public static string ProjectType = string.Empty;

		public static string ProductMetaVersion = string.Empty;
		public static string ProductMajorVersion = string.Empty;
		public static string ProductMinorVersion = string.Empty;
		public static string ProductRevisionVersion = string.Empty;
		public static string ProductName = string.Empty;
		public static string ProductDispName = string.Empty;

		public static string ProjectFileName = string.Empty;
		public static string ProjectExt = string.Empty;
		public static string ProjectFileVersion = string.Empty;
		public static string TemplateVersion = string.Empty;

		public static string ProductCode = string.Empty;

		public static object p_DbName = null;
		public static object p_Host = null;
		public static object p_Port = null;
		public static object p_Pwd = null;
		public static object p_UID = null;

		public static int p_projerrcode = 0;
		public static string p_projver_ext = "";
		public static string p_projtrace = "";

		public static int p_RecPerPage = 0;
		public static string p_RecPerPageList = "";
		public static bool p_ExportHtml = false;
		public static bool p_ExportWord = false;
		public static bool p_ExportExcel = false;
		public static bool p_ExportXml = false;
		public static bool p_ExportCsv = false;
		public static int p_RecPerRow = 0;
		public static bool p_MultiDelete = false;
		public static int p_SortType = 0;
		public static int p_PagerStyle = 0;
		public static bool p_TopPageLink = false;
		public static bool p_BottomPageLink = false;
		public static bool p_LinkOnLeft = false;
		public static string p_msg = "";
		public static string p_UploadPath = null;
		/// <summary>
		/// One shared ImageResize instance serves both resize helpers.
		/// </summary>
		public static ewUtils.ImageResize m_image = new ewUtils.ImageResize();

		internal static void ResizeAndCropImage( string sFromFile, string sToFile, string oWidth, string oHeight, bool bDelete )
		{
			// Forward slashes become backslashes, so the same-path test and the path helpers see
			// one form.
			string fromfile = sFromFile.Replace( "/", "\\" );
			string tofile = sToFile.Replace( "/", "\\" );
			string destpath = "", destfilename = "";

			if ( System.IO.File.Exists( fromfile ) )
			{
				// When the source and destination paths are the same, the source is first renamed
				// with a "_" prefix, in place of a copy an earlier run left there. That frees the
				// original path for the output. With bDelete, the renamed copy is what gets removed
				// at the end.
				if ( fromfile == tofile )
				{
					destpath = common.GetFilePath( fromfile );
					destfilename = common.GetFileName( fromfile );
					fromfile = common.ProperFolderName( destpath ) + "_" + destfilename;
					if ( System.IO.File.Exists( fromfile ) ) System.IO.File.Delete( fromfile );
					System.IO.File.Move( tofile, fromfile );
				}

				// Sizes that fail to parse become 0. A dimension of 0 or less is derived from the
				// other to keep the source ratio, and with both missing the source size is used.
				// For an 800x600 source with width "400" and height "", the height becomes
				// 600*400/800 = 300.
				int iWidth = 0, iHeight = 0;
				int.TryParse( oWidth, out iWidth );
				int.TryParse( oHeight, out iHeight );

				destpath = common.GetFilePath( tofile );
				destfilename = common.GetFileName( tofile );
				// The intermediate resize goes to a "_tmp__" file in the destination folder, which
				// is deleted before and after use.
				string newtofile = common.ProperFolderName( destpath ) + "_tmp__" + destfilename;

				int w = m_image.GetImageWidth( fromfile );
				int h = m_image.GetImageHeight( fromfile );

				if ( iWidth <= 0 && iHeight <= 0 ) { iWidth = w; iHeight = h; }
				else if ( iWidth <= 0 ) iWidth = ( w * iHeight ) / h;
				else if ( iHeight <= 0 ) iHeight = ( h * iWidth ) / w;

				if ( System.IO.File.Exists( tofile ) ) System.IO.File.Delete( tofile );

				// r1 is the target width-to-height ratio and r2 the source's. Comparing them
				// decides which side is fitted and which is cropped.
				double r1 = (double)iWidth / iHeight;
				double r2 = (double)w / h;
				// The target is wider than the source, so the width is fitted and the height
				// cropped. Source 800x600 to 400x100 gives r1 4 > r2 1.33 and a scaled height of
				// 600*400/800 = 300. That gives iCropY (300-100)/2 = 100 and iCropH 100+100-1 =
				// 199, so Crop gets (1, 100, 400, 199).
				if ( r1 > r2 )
				{
					if ( System.IO.File.Exists( newtofile ) ) System.IO.File.Delete( newtofile );

					m_image.Resize( fromfile, newtofile, iWidth, 0 );
					int iCropW, iCropH, iCropX, iCropY;
					iCropX = 1;
					iCropY = ( ( ( h * iWidth ) / w ) - iHeight ) / 2;
					iCropW = iWidth;
					iCropH = iCropY + iHeight - 1;
					m_image.Crop( newtofile, tofile, iCropX, iCropY, iCropW, iCropH );

					if ( System.IO.File.Exists( newtofile ) ) System.IO.File.Delete( newtofile );
				}
				else if ( r1 < r2 )
				{
					if ( System.IO.File.Exists( newtofile ) ) System.IO.File.Delete( newtofile );

					m_image.Resize( fromfile, newtofile, 0, iHeight );
					int iCropW, iCropH, iCropX, iCropY;
					iCropX = ( ( ( w * iHeight ) / h ) - iWidth ) / 2;
					iCropY = 1;
					iCropW = iCropX + iWidth - 1;
					iCropH = iHeight;
					m_image.Crop( newtofile, tofile, iCropX, iCropY, iCropW, iCropH );

					if ( System.IO.File.Exists( newtofile ) ) System.IO.File.Delete( newtofile );
				}
				else
				{
					m_image.Resize( fromfile, tofile, iWidth, 0 );
				}

				if ( bDelete ) System.IO.File.Delete( fromfile );
			}
		}

		internal static void ResizeImage( string sFromFile, string sToFile, string oWidth, string oHeight, bool bDelete )
		{
			string fromfile = sFromFile.Replace( "/", "\\" );
			string tofile = sToFile.Replace( "/", "\\" );
			string destpath = "", destfilename = "";

			if ( System.IO.File.Exists( fromfile ) )
			{
				// The same in-place handling as ResizeAndCropImage: the source moves to a
				// "_"-prefixed name so the output can take the original path.
				if ( fromfile == tofile )
				{
					destpath = common.GetFilePath( fromfile );
					destfilename = common.GetFileName( fromfile );
					fromfile = common.ProperFolderName( destpath ) + "_" + destfilename;
					if ( System.IO.File.Exists( fromfile ) ) System.IO.File.Delete( fromfile );
					System.IO.File.Move( tofile, fromfile );
				}

				int iWidth = 0, iHeight = 0;
				int.TryParse( oWidth, out iWidth );
				int.TryParse( oHeight, out iHeight );

				int w = m_image.GetImageWidth( fromfile );
				int h = m_image.GetImageHeight( fromfile );

				if ( iWidth <= 0 && iHeight <= 0 ) { iWidth = w; iHeight = h; }
				else if ( iWidth <= 0 ) iWidth = ( w * iHeight ) / h;
				else if ( iHeight <= 0 ) iHeight = ( h * iWidth ) / w;

				if ( System.IO.File.Exists( tofile ) ) System.IO.File.Delete( tofile );

				// The image is scaled only when the source is larger than the target in both
				// dimensions, and then to exactly iWidth by iHeight; otherwise the file is copied
				// unchanged. An 800x600 source with target 400x300 is resized. A 300x200 source
				// with width 400 gets height 266 and is copied.
				if ( w > iWidth && h > iHeight )
					m_image.Resize( fromfile, tofile, iWidth, iHeight );
				else
					System.IO.File.Copy( fromfile, tofile, true );

				if ( bDelete ) System.IO.File.Delete( fromfile );
			}
		}

		/// <summary>
		/// Escapes text for a single-quoted JavaScript string. Backslashes are doubled first so
		/// that the backslashes added by later steps are not doubled again. CR is dropped and LF
		/// becomes the escape pair \r\n, so a CRLF line end yields one \r\n. For example, O'Neil,
		/// CRLF, x becomes O\'Neil\r\nx.
		/// </summary>
		internal static string JsEncode( string val )
		{
			val = val.Replace( "\\", "\\\\" );
			val = val.Replace( "'", "\\'" );
			val = val.Replace( "\r", "" );
			val = val.Replace( "\n", "\\r\\n" );
			val = val.Replace( "\t", "\\t" );
			return val;
		}

		/// <summary>
		/// Same steps as JsEncode but for double-quoted strings: it escapes " and leaves ' as it
		/// is.
		/// </summary>
		internal static string JsEncode2( string val )
		{
			val = val.Replace( "\\", "\\\\" );
			val = val.Replace( "\"", "\\\"" );
			val = val.Replace( "\r", "" );
			val = val.Replace( "\n", "\\r\\n" );
			val = val.Replace( "\t", "\\t" );
			return val;
		}

		// Field classes returned by GetFieldType
		internal enum eDBFldType
		{
			Integer = 1,
			DateTime = 2,
			String = 3,
			Boolean = 4,
			GUID = 5,
			Binary = 6,
			Float = 7
		}

		// Return field classification for field types
		internal static int GetFieldType( int ftype )
		{
			// Codes are checked group by group. Any code not listed returns 0, which is no
			// eDBFldType member. For example, 131 returns 7 (Float) and 11 returns 4 (Boolean).
			switch ( ftype )
			{
				case 2: return (int)eDBFldType.Integer;
				case 3: return (int)eDBFldType.Integer;
				case 16: return (int)eDBFldType.Integer;
				case 17: return (int)eDBFldType.Integer;
				case 18: return (int)eDBFldType.Integer;
				case 19: return (int)eDBFldType.Integer;
				case 20: return (int)eDBFldType.Integer;
				case 21: return (int)eDBFldType.Integer;
			}

			switch ( ftype )
			{
				case 4: return (int)eDBFldType.Float;
				case 5: return (int)eDBFldType.Float;
				case 6: return (int)eDBFldType.Float;
				case 131: return (int)eDBFldType.Float;
				case 139: return (int)eDBFldType.Float;
			}

			switch ( ftype )
			{
				case 7: return (int)eDBFldType.DateTime;
				case 133: return (int)eDBFldType.DateTime;
				case 134: return (int)eDBFldType.DateTime;
				case 135: return (int)eDBFldType.DateTime;
				case 145: return (int)eDBFldType.DateTime;
				case 146: return (int)eDBFldType.DateTime;
			}


			switch ( ftype )
			{
				case 129: return (int)eDBFldType.String;
				case 130: return (int)eDBFldType.String;
				case 141: return (int)eDBFldType.String;
				case 200: return (int)eDBFldType.String;
				case 201: return (int)eDBFldType.String;
				case 202: return (int)eDBFldType.String;
				case 203: return (int)eDBFldType.String;
			}

			switch ( ftype )
			{
				case 11: return (int)eDBFldType.Boolean;
			}

			switch ( ftype )
			{
				case 72: return (int)eDBFldType.GUID;
			}

			switch ( ftype )
			{
				case 128: return (int)eDBFldType.Binary;
				case 204: return (int)eDBFldType.Binary;
				case 205: return (int)eDBFldType.Binary;
			}

			return 0;
		}

		internal static string QuotedName( string Name, string QuoteS, string QuoteE )
		{
			// Only the closing quote is escaped, by doubling it. For example, ("a]b", "[", "]")
			// gives "[a]]b]". Without quote characters the name is returned as it is.
			return QuoteS + ( string.IsNullOrEmpty( QuoteE ) ? Name : Name.Replace( QuoteE, QuoteE + QuoteE ) ) + QuoteE;
		}

		/// <summary>
		/// Turns a name into an identifier. Underscores are prefixed while PROJ.Keyword still
		/// reports the name as a keyword. Then '.', ' ' and '-' become '_', ASCII letters, digits
		/// and '_' are kept, and any other character becomes its code in uppercase hex. A result
		/// not starting with a letter or '_' gets an underscore, and pfx goes in front last. For
		/// example, "2nd-item#", if not a keyword, with pfx "x_" gives "x__2nd_item23".
		/// </summary>
		internal static string strfieldName( string str, string pfx )
		{
			string newField = string.Empty;
			string firstChars = string.Empty;
			string validChars = string.Empty;
			string tmp = str;

			// An empty name returns before PROJ is touched; str must not be null.
			if ( str.Length == 0 ) return str;

			string underscore = "_";

			while ( PROJ.Keyword.IsKeyword( tmp ) )
				tmp = underscore + tmp;

			firstChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
			validChars = firstChars + "0123456789 _";

			for ( int i = 0; i < tmp.Length; i++ )
			{
				char letter = tmp[i];
				if ( letter == '.' || letter == ' ' || letter == '-' )
					newField += "_";
				else if ( validChars.IndexOf( letter ) >= 0 )
					newField += letter.ToString();
				else
					newField += ( (int)letter ).ToString( "X" );
			}

			firstChars += underscore;

			if ( firstChars.IndexOf( newField.Substring( 0, 1 ) ) < 0 )
				newField = underscore + newField;

			return pfx + newField;
		}

		/// <summary>
		/// Left-pads m with zeros to width t, so ("7", 3) gives "007". m must not be longer than t,
		/// since a negative count makes the string constructor throw.
		/// </summary>
		internal static string ewZeroPad( string m, int t )
		{
			return new string( '0', t - m.Length ) + m;
		}

		/// <summary>
		/// Strips any number of matching outer quote pairs, trimming between rounds, so "' abc '"
		/// becomes abc. With cnt &gt; 0 the text is wrapped in cnt double quotes and inner ones are
		/// doubled, so a"b with cnt 1 gives "a""b". With cnt of 0 or less, doubled quotes collapse
		/// to single ones. Null or blank input gives an empty string, or just the quotes when cnt
		/// &gt; 0.
		/// </summary>
		internal static string doublequote( string str, int cnt )
		{
			string s = string.IsNullOrEmpty( str ) ? string.Empty : str.Trim( );

			bool bexit = false;
			while ( !bexit )
			{
				bexit = true;
				if ( s.Length > 1 )
				{
					if ( ( s.StartsWith( "\"" ) && s.EndsWith( "\"" ) ) ||
							( s.StartsWith( "'" ) && s.EndsWith( "'" ) ) )
					{
						s = s.Substring( 1, s.Length - 2 );
						s = s.Trim( );
						bexit = false;
					}
				}
			}

			if ( cnt > 0 )
			{
				return new string( '"', cnt ) + s.Replace( "\"", "\"\"" )
					+ new string( '"', cnt );
			}
			else
			{
				return s.Replace( "\"\"", "\"" );
			}
		}

		/// <summary>
		/// Turns multi-line text into a concatenation of quoted string literals. Each line has
		/// backslashes and double quotes escaped and is wrapped in quotes. Every line but the last
		/// is followed by +"\r\n" and, when given, by + and sIndent as raw expression text. So
		/// "ab\ncd" gives "ab"+"\r\n"+"cd". Once a piece passes 512 characters it becomes its own
		/// list entry, and the next entry starts without a leading +.
		/// </summary>
		internal static List<string> ContentString( string sSrc, string sIndent )
		{
			int MAX_WIDTH = 512;
			// CRLF is folded to LF so each line break splits once; a lone CR stays inside its
			// line.
			sSrc = sSrc.Replace( "\r\n", "\n" );
			string[] lines = sSrc.Split( new string[] { "\n" }, StringSplitOptions.None );
			List<string> result = new List<string>( );
			int j = 0;
			string s = string.Empty;
			foreach ( string str in lines )
			{
				j = j + 1;
				string temp = str.Replace( "\\", "\\\\" );
				temp = temp.Replace( "\"", "\\\"" );
				if ( !string.IsNullOrEmpty( s ) )
					s += "+";
				s = s + "\"" + temp + "\"";
				if ( j < lines.Length )
				{
					s += "+\"\\r\\n\"";
					if ( !string.IsNullOrEmpty( sIndent ) )
						s = s + "+" + sIndent;
				}
				if ( s.Length > MAX_WIDTH )
				{
					result.Add( s );
					s = string.Empty;
				}
			}
			if ( !string.IsNullOrEmpty( s ) )
				result.Add( s );
			return result;
		}

		/// <summary>
		/// 0 matches none of the codes DBMSType returns.
		/// </summary>
		internal static int CurrentDBMSType = 0;

		/// <summary>
		/// The order of tests matters: a name containing both SQL and Microsoft returns 2 before
		/// the MySQL test. SQLite reaches 6 only because ORA and PostgreSql do not occur in it.
		/// Matching is by substring, so Oracle gives 4. Only the exact names ACCESS or MS Jet give
		/// 1, and anything unmatched gives 99.
		/// </summary>
		internal static int DBMSType( string DBMSName )
		{
			if ( DBMSName == "ACCESS" || DBMSName == "MS Jet" )
				return 1;
			else if ( (DBMSName.IndexOf( "SQL", StringComparison.CurrentCultureIgnoreCase ) >= 0)
					&& (DBMSName.IndexOf( "Microsoft", StringComparison.CurrentCultureIgnoreCase ) >= 0) )
				return 2;
			else if ( DBMSName.IndexOf( "MySQL", StringComparison.CurrentCultureIgnoreCase ) >= 0 )
				return 3;
			else if ( DBMSName.IndexOf( "ORA", StringComparison.CurrentCultureIgnoreCase ) >= 0 )
				return 4;
			else if ( DBMSName.IndexOf( "PostgreSql", StringComparison.CurrentCultureIgnoreCase ) >= 0 )
				return 5;
			else if ( DBMSName.IndexOf( "SQLITE", StringComparison.CurrentCultureIgnoreCase ) >= 0 )
				return 6;
			else
				return 99;
		}

		internal static string QuoteChr( string sDbType, string sMethod )
		{
			// A missing database type counts as MYSQL and a missing method as DIRECT.
			string sDBType = string.IsNullOrEmpty( sDbType ) ? "MYSQL" : sDbType;
			string sMtd = string.IsNullOrEmpty( sMethod ) ? "DIRECT" : sMethod;

			string qc = string.Empty;
			if ( sMtd == "JDBC" )
			{
				qc = "NA";
			}
			else
			{
				// "*" marks that no quote has been chosen yet. The project's SQLQuote, compared in
				// lower case, may pick a backquote, a double quote or none; other text keeps "*".
				// PROJ must be set on this path.
				qc = "*";
				string qcMethod = PROJ.SQLQuote ?? string.Empty;
				switch ( qcMethod.ToLowerInvariant( ) )
				{
					case "backquote":
						qc = "`";
						break;
					case "double quote":
						qc = "\"";
						break;
					case "none":
						qc = "";
						break;
				}

				// The database type then settles the choice. MySQL fills an unset choice with a
				// backquote. PostgreSql and Oracle turn an unset or backquote choice into a double
				// quote. Others drop an unset choice to an empty string. For example, "backquote"
				// with "Oracle" gives a double quote, and unset with "MSSQL" gives an empty
				// string.
				if ( sDBType.IndexOf( "MySQL", StringComparison.InvariantCultureIgnoreCase ) >= 0 )
				{ if ( qc == "*" ) qc = "`"; }
				else if ( sDBType.IndexOf( "PostgreSql", StringComparison.InvariantCultureIgnoreCase ) >= 0 )
				{ if ( qc == "*" || qc == "`" ) qc = "\""; }
				else if ( sDBType.IndexOf( "Oracle", StringComparison.InvariantCultureIgnoreCase ) >= 0 )
				{ if ( qc == "*" || qc == "`" ) qc = "\""; }
				else
				{ if ( qc == "*" ) qc = string.Empty; }
			}
			return qc;
		}

		/// <summary>
		/// Reads only the Data Source key, taking the text before the first comma as host and the
		/// text after it as port. "Data Source=db1, 1433" gives ["db1", "1433"]. Without a comma
		/// the port stays empty, and an empty string or a missing key gives two empty entries.
		/// </summary>
		internal static string[] GetHostPortFromConnstr( string sConnstr )
		{
			string[] hp = { string.Empty, string.Empty };
			if ( !string.IsNullOrEmpty( sConnstr ) )
			{
				System.Data.Common.DbConnectionStringBuilder cb = new System.Data.Common.DbConnectionStringBuilder( );
				cb.ConnectionString = sConnstr;
				object val = null;

				if ( cb.TryGetValue( "Data Source", out val ) )
				{
					if ( System.Convert.ToString( val ).Contains( "," ) )
					{
						String[] arr = System.Convert.ToString( val ).Split( new string[] { "," }, StringSplitOptions.None );
						if ( arr.Length >= 1 ) hp[0] = arr[0].Trim( );
						if ( arr.Length >= 2 ) hp[1] = arr[1].Trim( );
					}
					else
					{
						hp[0] = System.Convert.ToString( val ).Trim( );
					}
				}
			}
			return hp;
		}

		public static string ProductVersion
		{
			get
			{
				return ProductMajorVersion + "." + ProductMinorVersion;
			}
		}

		public static string ProductFullVersion
		{
			get
			{
				return ProductMajorVersion + "." + ProductMinorVersion + "." + ProductRevisionVersion;
			}
		}

		public static string ProductFullMetaVersion
		{
			get
			{
				// Built like ProductFullVersion but with ProductMetaVersion as the first part.
				return ProductMetaVersion + "." + ProductMinorVersion + "." + ProductRevisionVersion;
			}
		}

		internal static AGPExtensions m_Extensions
		{
			get
			{
				if ( _m_Extensions == null )
					_m_Extensions = new AGPExtensions( );
				return _m_Extensions;
			}
			set { _m_Extensions = value; }
		}

		internal static AGPMenus m_MenuList
		{
			get
			{
				if ( _m_MenuList == null )
					_m_MenuList = new AGPMenus( );
				return _m_MenuList;
			}
			set { _m_MenuList = value; }
		}

		internal static AGPCustomScripts m_CustomScripts
		{
			get
			{
				if ( _m_CustomScripts == null )
					_m_CustomScripts = new AGPCustomScripts( );
				return _m_CustomScripts;
			}
			set { _m_CustomScripts = value; }
		}
	}
}
