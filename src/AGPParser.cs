using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace DORLERO
{
	/// <summary>
	/// Splits a template into blocks. "&lt;!--##" opens a block and "##--&gt;" closes it:
	/// "&lt;!--##=expr##--&gt;" is a function, "&lt;!--##@id##--&gt;" a language phrase,
	/// "&lt;!--##include file/session##--&gt;" the parsed text of a session of another file, and
	/// "&lt;!--##session name##--&gt;" ... "&lt;!--##/session##--&gt;" marks a session; any other
	/// block is script. Text between blocks is content. Errors go to ProjErr.
	/// </summary>
	internal class AGPParser
	{
		internal enum AGBlockType { Content, Script, Function, FunctionIndent, Language }

		private class AGBlock
		{
			internal AGBlockType BlockType = AGBlockType.Content;
			internal string BlockValue = string.Empty;
			internal string BlockName = string.Empty;
			internal string BlockIndent = string.Empty;
		}

		private const string BlockStart = "<!--##";
		private const string BlockEnd = "##-->";

		private List<AGBlock> m_Blocks = new List<AGBlock>();
		private AGBlock m_Block = new AGBlock();
		private int m_BlockID = 0;
		// The includes ("file/session") being walked, so that one including itself stops.
		private HashSet<string> m_Including = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		internal int Count { get { return m_Blocks.Count; } }

		/// <summary>
		/// 1-based; selects the block that BlockType, BlockValue, BlockName and BlockIndent
		/// describe. Any other number selects an empty content block.
		/// </summary>
		internal int BlockID
		{
			get { return m_BlockID; }
			set
			{
				m_BlockID = value;
				m_Block = (value >= 1 && value <= Count) ? m_Blocks[value - 1] : new AGBlock();
			}
		}

		internal AGBlockType BlockType { get { return m_Block.BlockType; } }

		/// <summary>
		/// The text of a content block or the code of a script block.
		/// </summary>
		internal string BlockValue { get { return m_Block.BlockValue; } }

		/// <summary>
		/// The expression of a function block or the phrase id of a language block.
		/// </summary>
		internal string BlockName { get { return m_Block.BlockName; } }

		/// <summary>
		/// The indentation before a function block that stands on its own line.
		/// </summary>
		internal string BlockIndent { get { return m_Block.BlockIndent; } }

		internal void Parse(string sSrc)
		{
			m_Blocks.Clear();
			BlockID = 0;
			string s = sSrc ?? string.Empty;
			int pos = 0;
			while (pos < s.Length) {
				int start = s.IndexOf(BlockStart, pos, StringComparison.Ordinal);
				if (start < 0) {
					AddContent(s.Substring(pos));
					break;
				}
				AddContent(s.Substring(pos, start - pos));
				int end = s.IndexOf(BlockEnd, start + BlockStart.Length, StringComparison.Ordinal);
				if (end < 0) {
					string sLine = s.Substring(start);
					int i = sLine.IndexOfAny(new char[] { '\r', '\n' });
					if (i >= 0) sLine = sLine.Substring(0, i);
					AGPVars.PROJ.ProjErr = "Unclosed block at line " + LineNumber(s, start) + ": " + sLine;
					return;
				}
				string sBlock = s.Substring(start + BlockStart.Length, end - start - BlockStart.Length);
				pos = end + BlockEnd.Length;
				if (!AddBlock(sBlock, s, pos)) return;
			}
		}

		/// <summary>
		/// The text of a session of a template file, looked up in the current folder and then in
		/// the template folder. A line break right after the opening mark is not part of it.
		/// </summary>
		internal static string GetSession(string sFile, string sSession)
		{
			string sPath = common.ProperFolderName(AGPVars.CurrentFolder) + sFile;
			if (!File.Exists(sPath)) sPath = common.ProperFolderName(AGPVars.TemplateFolder) + sFile;
			if (!File.Exists(sPath)) {
				AGPVars.PROJ.ProjErr = "Template file \"" + sFile + "\" not found.";
				return string.Empty;
			}
			string s = common.LoadFile(sPath);
			Match m = Regex.Match(s, "<!--##\\s*session\\s+" + Regex.Escape(sSession) + "\\s*##-->(?:\\r?\\n)?(.*?)<!--##\\s*/session\\s*##-->", RegexOptions.Singleline);
			if (!m.Success) {
				AGPVars.PROJ.ProjErr = "Session \"" + sSession + "\" not found in template file \"" + sFile + "\".";
				return string.Empty;
			}
			return m.Groups[1].Value;
		}

		/// <summary>
		/// Adds one block from its text between the marks; sSrc and iNext (the position after the
		/// closing mark) tell whether a function block ends its line. False on error.
		/// </summary>
		private bool AddBlock(string sBlock, string sSrc, int iNext)
		{
			string sTrim = sBlock.Trim();
			AGBlock Block = new AGBlock();
			if (sBlock.StartsWith("=")) {
				Block.BlockType = AGBlockType.Function;
				Block.BlockName = sBlock.Substring(1).Trim();
				// On its own line: the preceding content ends with a line break and indentation,
				// and a line break or the end follows. The break and indentation leave the content,
				// since CreateScript writes them again.
				AGBlock Last = (Count > 0) ? m_Blocks[Count - 1] : null;
				bool bLineEnd = (iNext >= sSrc.Length || sSrc[iNext] == '\r' || sSrc[iNext] == '\n');
				if (bLineEnd && Last != null && Last.BlockType == AGBlockType.Content) {
					Match m = Regex.Match(Last.BlockValue, "\\r?\\n([ \\t]*)$");
					if (m.Success) {
						Block.BlockType = AGBlockType.FunctionIndent;
						Block.BlockIndent = m.Groups[1].Value;
						Last.BlockValue = Last.BlockValue.Substring(0, m.Index);
						if (Last.BlockValue == string.Empty) m_Blocks.RemoveAt(Count - 1);
					}
				}
			}
			else if (sBlock.StartsWith("@")) {
				Block.BlockType = AGBlockType.Language;
				Block.BlockName = sBlock.Substring(1).Trim();
			}
			else if (Regex.IsMatch(sTrim, "^include\\s")) {
				Match m = Regex.Match(sTrim, "^include\\s+(\\S+?)/(\\S+)$");
				if (!m.Success) {
					AGPVars.PROJ.ProjErr = "Incorrect include \"" + sTrim + "\". Use <!--##include file/session##-->.";
					return false;
				}
				string sInclude = m.Groups[1].Value + "/" + m.Groups[2].Value;
				if (m_Including.Contains(sInclude)) {
					AGPVars.PROJ.ProjErr = "Session \"" + m.Groups[2].Value + "\" of template file \"" + m.Groups[1].Value + "\" includes itself.";
					return false;
				}
				string sText = GetSession(m.Groups[1].Value, m.Groups[2].Value);
				if (!string.IsNullOrEmpty(AGPVars.PROJ.ProjErr)) return false;
				AGPParser Inc = new AGPParser();
				Inc.m_Including.UnionWith(m_Including);
				Inc.m_Including.Add(sInclude);
				Inc.Parse(sText);
				if (!string.IsNullOrEmpty(AGPVars.PROJ.ProjErr)) return false;
				foreach (AGBlock IncBlock in Inc.m_Blocks) {
					if (IncBlock.BlockType == AGBlockType.Content)
						AddContent(IncBlock.BlockValue);
					else
						m_Blocks.Add(IncBlock);
				}
				return true;
			}
			else if (Regex.IsMatch(sTrim, "^(session\\s+\\S+|/session)$")) {
				// session marks produce nothing when a whole file is parsed
				return true;
			}
			else {
				Block.BlockType = AGBlockType.Script;
				Block.BlockValue = sTrim;
			}
			m_Blocks.Add(Block);
			return true;
		}

		/// <summary>
		/// Text next to content already added joins it.
		/// </summary>
		private void AddContent(string s)
		{
			if (string.IsNullOrEmpty(s)) return;
			if (Count > 0 && m_Blocks[Count - 1].BlockType == AGBlockType.Content) {
				m_Blocks[Count - 1].BlockValue += s;
				return;
			}
			AGBlock Block = new AGBlock();
			Block.BlockValue = s;
			m_Blocks.Add(Block);
		}

		private static int LineNumber(string s, int pos)
		{
			int n = 1;
			for (int i = 0; i < pos; i++) {
				if (s[i] == '\n') n++;
			}
			return n;
		}
	}
}
