// Stand-in for the outside utility library ewUtils, which is not available here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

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
		/// <summary>
		/// Extracts ZipName into DestDir. OverwriteMode 1 overwrites existing files; any other
		/// value keeps them.
		/// </summary>
		public static void Unzip(this Unzip Zip)
		{
			Directory.CreateDirectory(Zip.DestDir);
			using (ZipArchive archive = ZipFile.OpenRead(Zip.ZipName))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					string name = entry.FullName.Replace('\\', '/').TrimStart('/');
					bool isDir = name.EndsWith("/");
					if (!Zip.RecreateDirs)
					{
						if (isDir)
							continue;
						name = name.Substring(name.LastIndexOf('/') + 1);
					}
					string target = Path.Combine(Zip.DestDir, name.Replace('/', Path.DirectorySeparatorChar));
					if (isDir)
					{
						Directory.CreateDirectory(target);
						continue;
					}
					string dir = Path.GetDirectoryName(target);
					if (!string.IsNullOrEmpty(dir))
						Directory.CreateDirectory(dir);
					if (File.Exists(target) && Zip.OverwriteMode != 1)
						continue;
					using (Stream input = entry.Open())
					using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
					{
						input.CopyTo(output);
					}
					if (Zip.RetainAttributes)
						File.SetLastWriteTime(target, entry.LastWriteTime.DateTime);
				}
			}
		}
	}

	/// <summary>
	/// A dialog that maps each new name (left) to one of the old names (right, or none).
	/// </summary>
	public class MappingForm
	{
		private List<string> m_Items = new List<string>();
		private List<string> m_Options = new List<string>();
		private Dictionary<string, string> m_Matches = new Dictionary<string, string>();

		public string Caption { get; set; }
		public string Title { get; set; }
		public string LeftColumnCaption { get; set; }
		public string RightColumnCaption { get; set; }

		public void AddItem(string Item)
		{
			m_Items.Add(Item);
		}

		public void AddOption(string Option)
		{
			m_Options.Add(Option);
		}

		/// <summary>
		/// Shows the dialog modally; true when OK was pressed.
		/// </summary>
		public bool Execute()
		{
			using (Form form = new Form())
			{
				form.Text = Caption ?? string.Empty;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				form.ShowInTaskbar = false;
				form.ClientSize = new Size(480, 360);

				Label title = new Label();
				title.Text = Title ?? string.Empty;
				title.Dock = DockStyle.Top;
				title.Height = 48;
				title.Padding = new Padding(8);

				TableLayoutPanel grid = new TableLayoutPanel();
				grid.Dock = DockStyle.Fill;
				grid.AutoScroll = true;
				grid.ColumnCount = 2;
				grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
				grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
				grid.Padding = new Padding(8, 0, 8 + SystemInformation.VerticalScrollBarWidth, 0);
				// Header, one auto-sized row per item, then a filler row for the rest.
				grid.RowCount = m_Items.Count + 2;
				for (int i = 0; i <= m_Items.Count; i++)
					grid.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				grid.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
				grid.Controls.Add(HeaderLabel(LeftColumnCaption), 0, 0);
				grid.Controls.Add(HeaderLabel(RightColumnCaption), 1, 0);

				// One row per item: the new name and a drop-down of old names ("" = no mapping).
				List<ComboBox> combos = new List<ComboBox>();
				for (int i = 0; i < m_Items.Count; i++)
				{
					Label name = new Label();
					name.Text = m_Items[i];
					name.AutoSize = true;
					name.Anchor = AnchorStyles.Left;
					ComboBox combo = new ComboBox();
					combo.DropDownStyle = ComboBoxStyle.DropDownList;
					combo.Dock = DockStyle.Fill;
					combo.Items.Add(string.Empty);
					foreach (string option in m_Options)
						combo.Items.Add(option);
					combo.SelectedIndex = 0;
					grid.Controls.Add(name, 0, i + 1);
					grid.Controls.Add(combo, 1, i + 1);
					combos.Add(combo);
				}

				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.Location = new Point(form.ClientSize.Width - 176, 8);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.Location = new Point(form.ClientSize.Width - 92, 8);
				Panel buttons = new Panel();
				buttons.Dock = DockStyle.Bottom;
				buttons.Height = 40;
				buttons.Controls.Add(ok);
				buttons.Controls.Add(cancel);
				form.AcceptButton = ok;
				form.CancelButton = cancel;

				// The last control added is docked first, so the fill panel goes in first.
				form.Controls.Add(grid);
				form.Controls.Add(title);
				form.Controls.Add(buttons);

				if (form.ShowDialog() != DialogResult.OK)
					return false;
				m_Matches.Clear();
				for (int i = 0; i < m_Items.Count; i++)
					m_Matches[m_Items[i]] = combos[i].SelectedItem as string ?? string.Empty;
				return true;
			}
		}

		/// <summary>
		/// The old name chosen for the item, or "" when none was chosen.
		/// </summary>
		public string GetItem(string Item)
		{
			string match;
			if (Item != null && m_Matches.TryGetValue(Item, out match))
				return match;
			return string.Empty;
		}

		private static Label HeaderLabel(string Text)
		{
			Label label = new Label();
			label.Text = Text ?? string.Empty;
			label.AutoSize = true;
			label.Font = new Font(label.Font, FontStyle.Bold);
			return label;
		}
	}

	public interface ISQLParser2
	{
		bool ParseSQL(string SQL, int DBMSType);
	}

	/// <summary>
	/// Parses the select list and FROM clause of a SELECT statement and tells, for each output
	/// column, its source expression and (for plain column references) its source table and field.
	/// </summary>
	public class SQLParser2 : ISQLParser2
	{
		private enum TokenKind { Word, Quoted, String, Number, Symbol }

		private class Token
		{
			public TokenKind Kind;
			public string Text;
			public int Start;
			public int End; // one past the last character
		}

		private class Column
		{
			public string Source = string.Empty; // the expression as written
			public string Alias = null;          // as written, quotes kept
			public List<string> Parts = null;    // parts of a plain column reference, quotes kept
			public bool Star = false;            // * or t.*
		}

		private class TableRef
		{
			public string Name = string.Empty;   // real name, quotes stripped ("" for a subquery)
			public string Alias = string.Empty;  // quotes stripped
		}

		private static readonly HashSet<string> m_FromEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "WHERE", "GROUP", "ORDER", "HAVING", "LIMIT", "UNION" };
		private static readonly HashSet<string> m_JoinWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "NATURAL" };
		private static readonly HashSet<string> m_NotAlias = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "END", "NULL", "ON", "USING", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "NATURAL", "WHERE", "GROUP", "ORDER", "HAVING", "LIMIT", "UNION" };

		private string m_SQL = string.Empty;
		private List<Column> m_Columns = new List<Column>();
		private List<TableRef> m_Tables = new List<TableRef>();

		public bool ParseSQL(string SQL, int DBMSType)
		{
			m_SQL = SQL ?? string.Empty;
			m_Columns.Clear();
			m_Tables.Clear();
			List<Token> tokens = Tokenize(m_SQL);
			if (tokens == null || tokens.Count < 2 || !IsWord(tokens[0], "SELECT"))
				return false;

			// Find the top-level FROM and the end of the FROM clause.
			int depth = 0, from = -1, end = tokens.Count;
			for (int i = 0; i < tokens.Count; i++)
			{
				Token t = tokens[i];
				if (IsSymbol(t, "("))
					depth++;
				else if (IsSymbol(t, ")"))
				{
					if (--depth < 0)
						return false;
				}
				else if (depth == 0 && from < 0 && IsWord(t, "FROM"))
					from = i;
				else if (depth == 0 && (IsSymbol(t, ";") || (t.Kind == TokenKind.Word && m_FromEnd.Contains(t.Text))))
				{
					end = i;
					break;
				}
			}
			if (depth > 0 && end == tokens.Count)
				return false;

			// Select list: skip DISTINCT/ALL/TOP n, then split at top-level commas.
			int pos = 1;
			while (pos < tokens.Count && (IsWord(tokens[pos], "DISTINCT") || IsWord(tokens[pos], "ALL")))
				pos++;
			if (pos < tokens.Count && IsWord(tokens[pos], "TOP"))
			{
				pos++;
				if (pos < tokens.Count && IsSymbol(tokens[pos], "("))
					pos = SkipParens(tokens, pos);
				else
					pos++;
				if (pos < tokens.Count && IsWord(tokens[pos], "PERCENT"))
					pos++;
			}
			int listEnd = from >= 0 ? from : end;
			if (pos >= listEnd)
				return false;
			int itemStart = pos;
			depth = 0;
			for (int i = pos; i <= listEnd; i++)
			{
				if (i == listEnd || (depth == 0 && IsSymbol(tokens[i], ",")))
				{
					if (i == itemStart)
						return false;
					m_Columns.Add(ParseColumn(tokens, itemStart, i));
					itemStart = i + 1;
				}
				else if (IsSymbol(tokens[i], "("))
					depth++;
				else if (IsSymbol(tokens[i], ")"))
					depth--;
			}

			if (from >= 0)
				ParseFrom(tokens, from + 1, end);
			return true;
		}

		/// <summary>
		/// Finds the output column called Name (quoted or not) and gives its source.
		/// </summary>
		public void GetScript(string Name, ref string SourceName, ref string SourceTable, ref string SourceField, ref bool IsAlias)
		{
			SourceName = string.Empty;
			SourceTable = string.Empty;
			SourceField = string.Empty;
			IsAlias = false;
			if (string.IsNullOrEmpty(Name))
				return;
			string bare = Unquote(Name);

			// Named columns first, then * and t.*.
			foreach (Column col in m_Columns)
			{
				if (col.Star)
					continue;
				string outName = col.Alias ?? (col.Parts != null ? col.Parts[col.Parts.Count - 1] : col.Source);
				if (!SameName(outName, Name) && !SameName(Unquote(outName), bare))
					continue;
				SourceName = col.Source;
				string field = col.Parts != null ? Unquote(col.Parts[col.Parts.Count - 1]) : string.Empty;
				if (col.Parts != null)
				{
					string table = ResolveTable(col.Parts.Count > 1 ? col.Parts[col.Parts.Count - 2] : null);
					if (!string.IsNullOrEmpty(table))
					{
						SourceTable = table;
						SourceField = field;
					}
				}
				IsAlias = col.Alias != null && !SameName(Unquote(col.Alias), field);
				return;
			}
			foreach (Column col in m_Columns)
			{
				if (!col.Star)
					continue;
				// Without the tables' columns, a star is only resolved with a single FROM table.
				if (m_Tables.Count != 1 || string.IsNullOrEmpty(m_Tables[0].Name))
					continue;
				string qualifier = col.Parts.Count > 1 ? col.Parts[col.Parts.Count - 2] : null;
				string table = m_Tables[0].Name;
				SourceName = qualifier != null ? qualifier + "." + bare : bare;
				SourceTable = table;
				SourceField = bare;
				return;
			}
		}

		// One select item: tokens[start..end). Splits off "AS alias" or a trailing bare alias.
		private Column ParseColumn(List<Token> tokens, int start, int end)
		{
			Column col = new Column();
			int exprEnd = end;
			if (end - start >= 3 && IsWord(tokens[end - 2], "AS") && IsName(tokens[end - 1]))
			{
				col.Alias = tokens[end - 1].Text;
				exprEnd = end - 2;
			}
			else if (end - start >= 2 && IsName(tokens[end - 1]) && !m_NotAlias.Contains(tokens[end - 1].Text))
			{
				Token prev = tokens[end - 2];
				if (prev.Kind == TokenKind.Word || prev.Kind == TokenKind.Quoted || prev.Kind == TokenKind.String || prev.Kind == TokenKind.Number || IsSymbol(prev, ")"))
				{
					col.Alias = tokens[end - 1].Text;
					exprEnd = end - 1;
				}
			}
			col.Source = m_SQL.Substring(tokens[start].Start, tokens[exprEnd - 1].End - tokens[start].Start);

			// A plain column reference is name(.name)*, and may end in * (t.*).
			List<string> parts = new List<string>();
			bool star = false;
			for (int i = start; i < exprEnd; i++)
			{
				bool partPos = (i - start) % 2 == 0;
				Token t = tokens[i];
				if (partPos && IsName(t) && !star)
					parts.Add(t.Text);
				else if (partPos && IsSymbol(t, "*") && i == exprEnd - 1)
				{
					parts.Add("*");
					star = true;
				}
				else if (!partPos && IsSymbol(t, ".") && i < exprEnd - 1)
					continue;
				else
				{
					parts = null;
					break;
				}
			}
			if (parts != null)
			{
				col.Parts = parts;
				col.Star = star;
			}
			return col;
		}

		// The FROM clause: tokens[start..end). Collects tables and their aliases.
		private void ParseFrom(List<Token> tokens, int start, int end)
		{
			bool expectTable = true;
			int i = start;
			while (i < end)
			{
				Token t = tokens[i];
				if (expectTable)
				{
					if (IsSymbol(t, "("))
					{
						if (i + 1 < end && IsWord(tokens[i + 1], "SELECT"))
						{
							// A subquery: its real table is unknown.
							TableRef sub = new TableRef();
							i = ReadAlias(tokens, SkipParens(tokens, i), end, sub);
							m_Tables.Add(sub);
							expectTable = false;
						}
						else
							i++; // grouping parenthesis (Access joins)
						continue;
					}
					if (IsName(t))
					{
						TableRef tbl = new TableRef();
						tbl.Name = Unquote(t.Text);
						i++;
						while (i + 1 < end && IsSymbol(tokens[i], ".") && IsName(tokens[i + 1]))
						{
							tbl.Name = Unquote(tokens[i + 1].Text);
							i += 2;
						}
						i = ReadAlias(tokens, i, end, tbl);
						m_Tables.Add(tbl);
						expectTable = false;
						continue;
					}
					i++;
					continue;
				}
				if (IsSymbol(t, ",") || IsWord(t, "JOIN"))
					expectTable = true;
				else if (IsWord(t, "ON"))
				{
					// Skip the join condition up to the next join, comma or closing group.
					int depth = 0;
					i++;
					while (i < end)
					{
						Token c = tokens[i];
						if (IsSymbol(c, "("))
							depth++;
						else if (IsSymbol(c, ")"))
						{
							if (--depth < 0)
								break;
						}
						else if (depth == 0 && (IsSymbol(c, ",") || (c.Kind == TokenKind.Word && m_JoinWords.Contains(c.Text))))
							break;
						i++;
					}
					continue;
				}
				else if (IsWord(t, "USING") && i + 1 < end && IsSymbol(tokens[i + 1], "("))
				{
					i = SkipParens(tokens, i + 1);
					continue;
				}
				i++;
			}
		}

		// Reads "[AS] alias" at tokens[i] into tbl; returns the index after it.
		private int ReadAlias(List<Token> tokens, int i, int end, TableRef tbl)
		{
			if (i + 1 < end && IsWord(tokens[i], "AS") && IsName(tokens[i + 1]))
			{
				tbl.Alias = Unquote(tokens[i + 1].Text);
				return i + 2;
			}
			if (i < end && IsName(tokens[i]) && !m_NotAlias.Contains(tokens[i].Text))
			{
				tbl.Alias = Unquote(tokens[i].Text);
				return i + 1;
			}
			return i;
		}

		// The real table for a qualifier (alias or table name); with no qualifier, the only table.
		private string ResolveTable(string Qualifier)
		{
			if (Qualifier == null)
				return m_Tables.Count == 1 ? m_Tables[0].Name : string.Empty;
			string q = Unquote(Qualifier);
			foreach (TableRef tbl in m_Tables)
			{
				if (tbl.Alias.Length > 0 ? SameName(tbl.Alias, q) : SameName(tbl.Name, q))
					return tbl.Name;
			}
			return q;
		}

		// Index after the parenthesis that closes the one at tokens[i].
		private static int SkipParens(List<Token> tokens, int i)
		{
			int depth = 0;
			for (; i < tokens.Count; i++)
			{
				if (IsSymbol(tokens[i], "("))
					depth++;
				else if (IsSymbol(tokens[i], ")") && --depth == 0)
					return i + 1;
			}
			return i;
		}

		// Splits the text into tokens; null when a string, quoted name or comment is not closed.
		private static List<Token> Tokenize(string s)
		{
			List<Token> tokens = new List<Token>();
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				if (char.IsWhiteSpace(c))
				{
					i++;
					continue;
				}
				if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
				{
					while (i < s.Length && s[i] != '\n')
						i++;
					continue;
				}
				if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
				{
					int close = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
					if (close < 0)
						return null;
					i = close + 2;
					continue;
				}
				Token t = new Token();
				t.Start = i;
				if (c == '\'' || c == '"' || c == '`' || c == '[')
				{
					char q = c == '[' ? ']' : c;
					int j = i + 1;
					while (true)
					{
						if (j >= s.Length)
							return null;
						if (s[j] == q)
						{
							if (j + 1 < s.Length && s[j + 1] == q)
							{
								j += 2;
								continue;
							}
							break;
						}
						j++;
					}
					t.Kind = c == '\'' ? TokenKind.String : TokenKind.Quoted;
					i = j + 1;
				}
				else if (char.IsLetter(c) || c == '_' || c == '@' || c == '$')
				{
					while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '$' || s[i] == '#'))
						i++;
					t.Kind = TokenKind.Word;
				}
				else if (char.IsDigit(c))
				{
					while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.'))
						i++;
					t.Kind = TokenKind.Number;
				}
				else
				{
					i++;
					t.Kind = TokenKind.Symbol;
				}
				t.End = i;
				t.Text = s.Substring(t.Start, t.End - t.Start);
				tokens.Add(t);
			}
			return tokens;
		}

		// Strips one pair of "", ``, or [] quotes around a whole name.
		private static string Unquote(string Name)
		{
			if (Name.Length >= 2)
			{
				char first = Name[0], last = Name[Name.Length - 1];
				if ((first == '"' && last == '"') || (first == '`' && last == '`'))
					return Name.Substring(1, Name.Length - 2).Replace(new string(first, 2), new string(first, 1));
				if (first == '[' && last == ']')
					return Name.Substring(1, Name.Length - 2).Replace("]]", "]");
			}
			return Name;
		}

		private static bool SameName(string A, string B)
		{
			return string.Equals(A, B, StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsName(Token t)
		{
			return t.Kind == TokenKind.Word || t.Kind == TokenKind.Quoted;
		}

		private static bool IsWord(Token t, string Word)
		{
			return t.Kind == TokenKind.Word && SameName(t.Text, Word);
		}

		private static bool IsSymbol(Token t, string Symbol)
		{
			return t.Kind == TokenKind.Symbol && t.Text == Symbol;
		}
	}

	public class ImageResize
	{
		public int GetImageWidth(string File)
		{
			using (FileStream fs = OpenRead(File))
			using (Image img = Image.FromStream(fs))
			{
				return img.Width;
			}
		}

		public int GetImageHeight(string File)
		{
			using (FileStream fs = OpenRead(File))
			using (Image img = Image.FromStream(fs))
			{
				return img.Height;
			}
		}

		/// <summary>
		/// Scales FromFile to Width x Height into ToFile; a 0 width or height keeps the aspect ratio.
		/// </summary>
		public void Resize(string FromFile, string ToFile, int Width, int Height)
		{
			using (FileStream fs = OpenRead(FromFile))
			using (Image img = Image.FromStream(fs))
			{
				if (Width <= 0 && Height <= 0)
				{
					Width = img.Width;
					Height = img.Height;
				}
				else if (Width <= 0)
					Width = Math.Max(1, img.Width * Height / img.Height);
				else if (Height <= 0)
					Height = Math.Max(1, img.Height * Width / img.Width);
				using (Bitmap bmp = new Bitmap(Width, Height))
				{
					using (Graphics g = Graphics.FromImage(bmp))
					{
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
						g.PixelOffsetMode = PixelOffsetMode.HighQuality;
						using (ImageAttributes attr = new ImageAttributes())
						{
							// Tile mode stops the edges fading into the transparent outside.
							attr.SetWrapMode(WrapMode.TileFlipXY);
							g.DrawImage(img, new Rectangle(0, 0, Width, Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attr);
						}
					}
					Save(bmp, ToFile);
				}
			}
		}

		/// <summary>
		/// Copies the area between the 1-based, inclusive corners (X, Y) and (X2, Y2) into ToFile.
		/// </summary>
		public void Crop(string FromFile, string ToFile, int X, int Y, int X2, int Y2)
		{
			int width = X2 - X + 1;
			int height = Y2 - Y + 1;
			// The caller can pass 0 for a first row or column; the area then starts at the edge.
			int left = Math.Max(0, X - 1);
			int top = Math.Max(0, Y - 1);
			using (FileStream fs = OpenRead(FromFile))
			using (Image img = Image.FromStream(fs))
			using (Bitmap bmp = new Bitmap(width, height))
			{
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.DrawImage(img, new Rectangle(0, 0, width, height), new Rectangle(left, top, width, height), GraphicsUnit.Pixel);
				}
				Save(bmp, ToFile);
			}
		}

		private static string FixPath(string Path)
		{
			return System.IO.Path.DirectorySeparatorChar == '\\' ? Path : Path.Replace('\\', '/');
		}

		private static FileStream OpenRead(string File)
		{
			return new FileStream(FixPath(File), FileMode.Open, FileAccess.Read);
		}

		// Saves in the format given by the file's extension (PNG when it is not known).
		private static void Save(Image Img, string File)
		{
			string path = FixPath(File);
			ImageFormat format;
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".jpg":
				case ".jpeg":
					format = ImageFormat.Jpeg;
					break;
				case ".gif":
					format = ImageFormat.Gif;
					break;
				case ".bmp":
					format = ImageFormat.Bmp;
					break;
				case ".tif":
				case ".tiff":
					format = ImageFormat.Tiff;
					break;
				default:
					format = ImageFormat.Png;
					break;
			}
			using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				Img.Save(fs, format);
			}
		}
	}
}
