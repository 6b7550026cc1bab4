/*
 * Loads keywords from XML files into a dictionary and answers whether a string is one of them.
 * Load scans for start elements named keyword, and LoadKeyword collects each element's attributes
 * into an AGKeyword through LoadKeywordAttribute. The entry is then stored under its value text.
 * The dictionary is kept between calls, so loading a second file adds to the first.
 */
using System.Collections.Generic;
using System.Xml;

namespace DORLERO
{
	public class AGPKeyword
	{
		public int Count
		{
			get { return m_keyword.Count; }
		}

		public bool IsKeyword( string k )
		{
			return m_keyword.ContainsKey( k );
		}

		public bool Load( string file )
		{
			XmlTextReader xtr = null;
			try
			{
				xtr = new XmlTextReader( file );
				xtr.WhitespaceHandling = WhitespaceHandling.None;
				// With no resolver, external references in the file are not fetched.
				xtr.XmlResolver = null;

				while ( !xtr.EOF )
				{
					// The name is compared in lower case, so Keyword and KEYWORD also match.
					while ( !xtr.EOF && ( xtr.Name.ToLowerInvariant( ) != "keyword"
							|| !xtr.IsStartElement( ) ) )
					{
						xtr.Read( );
					}

					if ( !xtr.EOF )
					{
						LoadKeyword( xtr );
						xtr.Read( );
					}
				}

				return true;
			}
			catch ( System.Exception )
			{
				// Keywords added before the failure stay in the dictionary.
				if ( AGPVars.PROJ != null )
					AGPVars.PROJ.ProjErr = "Load keyword file " + common.GetFileName( file ) + " failed.";
				return false;
			}
			finally
			{
				if ( xtr != null )
					xtr.Close( );
			}
		}

		private void LoadKeyword( XmlTextReader xtr )
		{
			if ( xtr.HasAttributes )
			{
				AGKeyword keyword = default( AGKeyword );

				xtr.MoveToFirstAttribute( );
				LoadKeywordAttribute( xtr, ref keyword );

				while ( xtr.MoveToNextAttribute( ) )
					LoadKeywordAttribute( xtr, ref keyword );

				xtr.MoveToElement( ); //Moves the reader back to the element node.

				string k = keyword.Keyword;
				// An element without a value attribute leaves Keyword null and is dropped. On a
				// repeated value the first one read is kept, and keys compare case-sensitively.
				if ( k != null && !m_keyword.ContainsKey( k ) )
					m_keyword.Add( k, keyword );
			}
		}

		private void LoadKeywordAttribute( XmlTextReader xtr, ref AGKeyword keyword )
		{
			switch ( xtr.Name.ToLowerInvariant( ) )
			{
				case "lang": keyword.Lang = xtr.Value; break;
				case "value": keyword.Keyword = xtr.Value; break;
			}
		}

		private struct AGKeyword
		{
			public string Lang;
			public string Keyword;

			public static AGKeyword CreateInstance( )
			{
				return new AGKeyword( ) { Lang = string.Empty, Keyword = string.Empty };
			}
		}

		private Dictionary<string, AGKeyword> m_keyword = new Dictionary<string, AGKeyword>( );
	}
}
