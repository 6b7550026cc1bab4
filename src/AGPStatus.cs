using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DORLERO
{
	/// <summary>
	/// The status window shown while the engine loads, saves and generates: a title, a status
	/// line, a log and a Cancel button. It also runs the external commands and makes GUIDs.
	/// </summary>
	internal class AGPStatus
	{
		private Form m_Form = null;
		private Label m_Status = null;
		private RichTextBox m_Log = null;
		private bool m_Cancelled = false;
		private List<string> m_Lines = new List<string>();

		/// <summary>
		/// The window is made on first use, so a status object that only makes GUIDs needs no
		/// display.
		/// </summary>
		private void CreateForm()
		{
			if (m_Form == null || m_Form.IsDisposed) {
				m_Form = new Form();
				m_Form.Size = new Size(520, 360);
				m_Form.StartPosition = FormStartPosition.CenterScreen;
				m_Status = new Label();
				m_Status.Dock = DockStyle.Top;
				m_Log = new RichTextBox();
				m_Log.Dock = DockStyle.Fill;
				m_Log.ReadOnly = true;
				Button btnCancel = new Button();
				btnCancel.Text = "Cancel";
				btnCancel.Dock = DockStyle.Bottom;
				btnCancel.Click += (s, e) => m_Cancelled = true;
				m_Form.Controls.Add(m_Log);
				m_Form.Controls.Add(m_Status);
				m_Form.Controls.Add(btnCancel);
			}
		}

		internal void ShowStatus(int hWnd, string sTitle)
		{
			m_Cancelled = false;
			CreateForm();
			m_Form.Text = sTitle;
			m_Status.Text = string.Empty;
			if (!m_Form.Visible) m_Form.Show();
			Refresh();
		}

		internal void DispStatus(string sStatus)
		{
			CreateForm();
			m_Status.Text = sStatus;
			Refresh();
		}

		/// <summary>
		/// Appends to the log, showing the window if hidden; errors are shown in red. Of the
		/// colour codes (ESC[...m) in the message, ESC[32m turns the text after it green and
		/// ESC[0m back; the others are left out.
		/// </summary>
		internal void SendMessage(string sMessage, bool bError = false)
		{
			CreateForm();
			if (!m_Form.Visible) m_Form.Show();
			Color clrLog = bError ? Color.Red : m_Log.ForeColor;
			Color clrText = clrLog;
			string[] arParts = Regex.Split(sMessage, "\x1b\\[([0-9;]*)m");
			for (int i = 0; i < arParts.Length; i++) {
				if (i % 2 == 1) {
					if (arParts[i] == "32") clrText = Color.Green;
					else if (arParts[i] == "0") clrText = clrLog;
					continue;
				}
				m_Log.SelectionStart = m_Log.TextLength;
				m_Log.SelectionColor = clrText;
				m_Log.AppendText(arParts[i]);
			}
			Refresh();
		}

		internal void Refresh()
		{
			if (m_Form != null && m_Form.Visible) m_Form.Refresh();
			Application.DoEvents();
		}

		/// <summary>
		/// Asks sMessage with one button per entry of the comma-separated sButtons and returns the
		/// index of the button pressed, e.g. "Keep,Update" gives 0 or 1.
		/// </summary>
		internal int ShowQuestion(string sTitle, string sMessage, string sButtons)
		{
			int iResult = 0;
			using (Form dlg = new Form()) {
				dlg.Text = sTitle;
				dlg.Size = new Size(420, 180);
				dlg.StartPosition = FormStartPosition.CenterScreen;
				Label lbl = new Label();
				lbl.Text = sMessage;
				lbl.Dock = DockStyle.Fill;
				FlowLayoutPanel pnl = new FlowLayoutPanel();
				pnl.Dock = DockStyle.Bottom;
				pnl.Height = 36;
				string[] arButtons = sButtons.Split(',');
				for (int i = 0; i < arButtons.Length; i++) {
					Button btn = new Button();
					btn.Text = arButtons[i].Trim();
					int iButton = i;
					btn.Click += (s, e) => { iResult = iButton; dlg.Close(); };
					pnl.Controls.Add(btn);
				}
				dlg.Controls.Add(lbl);
				dlg.Controls.Add(pnl);
				dlg.ShowDialog();
			}
			return iResult;
		}

		internal bool StatusIsCancelled()
		{
			Application.DoEvents();
			return m_Cancelled;
		}

		internal void CloseStatus()
		{
			if (m_Form != null && m_Form.Visible) m_Form.Hide();
			Application.DoEvents();
		}

		internal void BringStatusToFront()
		{
			if (m_Form != null && m_Form.Visible) m_Form.BringToFront();
		}

		/// <summary>
		/// Runs sCmd through the system shell in sFolder and returns what it printed.
		/// </summary>
		internal string ExecuteCommand(string sCmd, string sFolder)
		{
			try {
				using (Process p = StartCommand(sCmd, sFolder)) {
					string sOutput = p.StandardOutput.ReadToEnd();
					p.WaitForExit();
					return sOutput;
				}
			}
			catch (Exception e) {
				SendMessage(sCmd + " failed: " + e.Message + "\r\n", true);
				return string.Empty;
			}
		}

		/// <summary>
		/// Runs sCmd and shows its output and errors in the log as they come.
		/// </summary>
		internal void ExecuteSend(string sCmd, string sFolder)
		{
			try {
				using (Process p = StartCommand(sCmd, sFolder)) {
					p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (this) m_Lines.Add(e.Data); };
					p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (this) m_Lines.Add(e.Data); };
					p.BeginOutputReadLine();
					p.BeginErrorReadLine();
					while (!p.WaitForExit(100)) ShowLines();
					p.WaitForExit();
					ShowLines();
				}
			}
			catch (Exception e) {
				SendMessage(sCmd + " failed: " + e.Message + "\r\n", true);
			}
		}

		private void ShowLines()
		{
			string[] arLines;
			lock (this) {
				arLines = m_Lines.ToArray();
				m_Lines.Clear();
			}
			foreach (string sLine in arLines) SendMessage(sLine + "\r\n");
		}

		/// <summary>
		/// Windows runs the command through cmd; other systems through sh, with the backslashes of
		/// the engine's paths turned into slashes.
		/// </summary>
		private Process StartCommand(string sCmd, string sFolder)
		{
			ProcessStartInfo psi = new ProcessStartInfo();
			if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
				psi.FileName = "cmd.exe";
				psi.Arguments = "/c " + sCmd;
			}
			else {
				psi.FileName = "/bin/sh";
				psi.Arguments = "-c \"" + sCmd.Replace("\\", "/").Replace("\"", "\\\"") + "\"";
			}
			if (Directory.Exists(sFolder)) psi.WorkingDirectory = sFolder;
			psi.UseShellExecute = false;
			psi.CreateNoWindow = true;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			return Process.Start(psi);
		}

		internal string GetGUID()
		{
			return Guid.NewGuid().ToString("B").ToUpperInvariant();
		}
	}
}
