/*
 * Shows a rename dialog that lists symbol renames with a checkbox for each row and hands back the
 * checked ones as text. The caller must call SetList with a text list, a list of symbol IDs and
 * the Symbols database before the form loads. OnLoad builds one row per usable ID from
 * SymbolTable, checks both names with Sasm52.PcdIsSymbolValid and looks in SymbolErrorTable for
 * duplicate or fatal errors on the symbol and its enclosing groups. A row that fails these checks
 * is pink and cannot be checked. Rename joins the "old=new" tags of the checked rows into the list
 * that GetList returns and sets DialogResult to Yes; Don't Rename sets No and Cancel sets Cancel.
 */
namespace ElveRo.PG5.SymbolDB
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using ElveRo.PG5.LanguageManagement;
	using ElveRo.PG5.HelpManagement;
	using System.Text;
	using ElveRo.PG5.Build;

	/// <summary>
	/// Implements ILanguage so that LanguageManager can fill in the control texts.
	/// </summary>
	public class RenameGlobalSymbolsForm2 : System.Windows.Forms.Form, ILanguage
	{
		/// <summary>
		/// Width in pixels of the checkbox column. OnResizeEnd also subtracts it before sharing out
		/// the rest of the list width.
		/// </summary>
		const int CheckboxColWidth = 22;
		private HelpManager helpMan = new HelpManager();
		/// <summary>
		/// Set by SetList. OnLoad, the error lookups and Show Reference all read it, so it must be
		/// set before the form is shown.
		/// </summary>
		private Symbols m_DB;
		private LanguageManager languageManager;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.Button buttonRename;
		private System.Windows.Forms.Button buttonDontRename;
		private System.Windows.Forms.Button buttonCancel;
		private TreeListView treeListView2;
		private System.Windows.Forms.ContextMenuStrip cmRename;
		private System.Windows.Forms.ToolStripMenuItem showReferenceToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;

		public RenameGlobalSymbolsForm2()
		{
			InitializeComponent();
			// Runs after InitializeComponent so that the controls it translates already exist.
			SetLanguage();
		}

        /// <summary>
        /// Takes language phrases from the language manager
        /// </summary>
        public void SetLanguage()
        {
            // The manager is created once, and later calls reuse it.
            if (languageManager == null)
                languageManager = new LanguageManager(this);
            languageManager.SetControlLanguage(this);
        }

		private string GetAppName()
		{
  			// Returns the assembly's full display name. Load and FormClosing both use it as the
  			// key for window placement, so they restore and save the same entry.
  			return System.Reflection.Assembly.GetExecutingAssembly().GetName().ToString();
		}

		//======================= Public methods =======================
		string m_sList;
		/// <summary>
		/// OnLoad iterates this list, so it must not be null when the form loads.
		/// </summary>
		List<int> m_IDList;
		public void SetList(string s, List<int> idList, Symbols pDB)
		{
			m_sList = s;
			m_IDList = idList;
			m_DB = pDB;
		}
		/// <summary>
		/// Returns the caller's original string until Rename is pressed. After that it holds the
		/// CRLF-terminated "old=new" lines, or an empty string if no row was checked.
		/// </summary>
		public string GetList()
		{
			return m_sList;
		}
		//======================= End public methods =======================

		bool bLoaded = false;

		/// <summary>
		/// Restores placement, builds the columns and rows, sorts, then sizes the columns. bLoaded
		/// is set last so that OnResize leaves the columns alone until they exist.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			// Restore window placement
			LanverexLib.RestoreWindowPlacement(this, GetAppName(), this.Name , true);

			helpMan.HelpFiles = ElveRo.PG5.SymbolDB.Properties.Settings.Default.HelpFile;

			// Create list columns
			String[] sCols = null;
			// sCols is null at this point, so the three titles come from the fixed text split at
			// ';'.
			if (sCols == null || sCols.Length != 4)
			{
				string s = "Old Name;New Name;Messages";
				sCols = s.Split(';');
			}
			treeListView2.Columns.Add("", CheckboxColWidth);
			treeListView2.Columns.Add(sCols[0], 250);
			treeListView2.Columns.Add(sCols[1], 250);
			treeListView2.Columns.Add(sCols[2], 250);

			// Use list control to draw checkboxes in the first column
			treeListView2.SetColumnProperties(1, true, CheckboxColWidth, CheckboxColWidth);

			foreach (int id in m_IDList)
				AddRenamedSymbolID(id);

			SortBy(ColumnNum.OldName);

			// If no ID gave a row (missing row, empty name or unchanged name), the dialog closes
			// itself with No.
			if (treeListView2.Nodes.Count == 0)
			{
				this.DialogResult = DialogResult.No;
				this.Close();
				return;
			}

			// Selects the first row and focuses the list so that Space toggles checkboxes at once.
			treeListView2.Nodes[0].Selected = true;
			treeListView2.Select();

			// Raises ResizeEnd, which runs OnResizeEnd(object, EventArgs) to size the columns for
			// the current width.
			OnResizeEnd(EventArgs.Empty);
			bLoaded = true;
		}

		private string CheckSymbolValid(string sName)
		{
			int nChars = Sasm52.PcdIsSymbolValid(sName, true);
			if (nChars != 0) 
			{
				nChars += 6004;
				return String.Format(languageManager.GetMessage("@" + nChars.ToString()), sName);
			}
			return null;
		}

		/// <summary>
		/// An error ID of 0 gives an empty string, so the Messages cell stays blank. Other IDs are
		/// looked up as "@" plus the ID, with sParam filling {0}.
		/// </summary>
		public string GetErrorMessage(int iError, string sParam)
		{
			if (iError == 0)
				return string.Empty;

			return String.Format(m_DB.m_languageManager.GetMessage("@" + iError.ToString()), sParam);
		}

		/// <summary>
		/// Returns 6002 if any error row for this symbol has ErrorID 6002, and 0 otherwise.
		/// </summary>
		private int IsDuplicateSymbol(int pID)
		{
			System.Data.DataRow[] rows = m_DB.SymbolErrorTable.Select(string.Format("SymbolID = {0} AND ErrorID = {1}", pID, 6002));
			if (rows.Length > 0)
				return 6002;
			return 0;
		}

		/// <summary>
		/// Scans the symbol's own error rows and then each enclosing group, following GroupID until
		/// it reaches -1 or a missing group row. Group errors are stored under Symbols.GROUP_OFFSET
		/// + groupID. Returns the first fatal error ID found, or 0.
		/// </summary>
		public int SymbolHasFatalError(int ID)
		{
			// Look for symbol errors - stop at the first
			System.Data.DataRow[] rows = m_DB.SymbolErrorTable.Select(string.Format("SymbolID = {0}", ID.ToString()));
			// Only the error IDs listed in the switch count as fatal. Rows with other IDs are
			// skipped, and the first fatal row ends the search.
			bool bFatal = false;
			foreach (System.Data.DataRow row in rows)
			{
				switch ((int)row["ErrorID"])
				{
				case 6000:
				case 6001:
				case 6004:
				case 6005:
				case 6006:
				case 6007:
				case 6008:
				case 6009:
				case 6027:
					bFatal = true;
					break;
				}
				if (bFatal)
					return (int)row["ErrorID"];
			}

			// Look for a symbol with the same name in a group, with
			// a symbol error - stop at the first

			System.Data.DataRow symbolrow = m_DB.SymbolTable.FindByID(ID);
			if (symbolrow != null)
			{
				// Example: a symbol in group 5 whose group row has GroupID 2, which in turn has
				// GroupID -1, is checked under its own ID, then GROUP_OFFSET+5, then
				// GROUP_OFFSET+2.
				int groupID = (int)symbolrow["GroupID"];
				while (groupID != -1)  // go to the outer group
				{
					System.Data.DataRow groupRow = m_DB.GroupTable.FindByID(groupID);
					if (groupRow == null)
						break;

					// symbol has an error
					rows = m_DB.SymbolErrorTable.Select(string.Format("SymbolID = {0}", (Symbols.GROUP_OFFSET + groupID).ToString()));
					bool bGroupFatal = false;
					foreach (System.Data.DataRow row in rows)
					{
						int error = (int)row["ErrorID"];
						switch (error)
						{
						case 6000:
						case 6001:
						case 6004:
						case 6005:
						case 6006:
						case 6007:
						case 6008:
						case 6009:
						case 6027:
							bGroupFatal = true;
							break;
						}
						if (bGroupFatal)
							return error;
					}
					groupID = (int)groupRow["GroupID"];
				}
			}

			return 0;
		}

		/// <summary>
		/// Builds a row from the symbol's OriginalName and FullName. No row is added if the ID is
		/// missing, if either name is empty, or if the names match under string.Compare, which is
		/// case-sensitive, so "abc" to "ABC" still gets a row.
		/// </summary>
		private void AddRenamedSymbolID(int id)
		{
			System.Data.DataRow idRow = m_DB.SymbolTable.FindByID(id);
			if (idRow == null)
				return;

			string sOldName = idRow["OriginalName"].ToString();
			string sNewName = idRow["FullName"].ToString();
			if (string.IsNullOrEmpty(sOldName)) return;
			if (string.IsNullOrEmpty(sNewName)) return;
			if (string.Compare(sOldName, sNewName) == 0) return;

			string sMsgOld = CheckSymbolValid(sOldName);
			string sMsgNew = CheckSymbolValid(sNewName);

			// The validity messages only decide whether the row can be checked. The Messages cell
			// shows the error-table message instead.
			bool bCanRename = sMsgOld == null && sMsgNew == null;

			// The duplicate check comes first, and the group walk runs only when there is no
			// duplicate. So error holds at most one ID, and 6002 wins.
			int error = IsDuplicateSymbol(id);
			if (error == 0)
				error = SymbolHasFatalError(id);
			if (error > 0)
				bCanRename = false;

			TreeListView.Node nodeNew = treeListView2.Nodes.Add("");
			// This "old=new" tag is exactly the text OnRename writes out for a checked row.
			nodeNew.Tag = string.Format("{0}={1}", sOldName, sNewName);

			// Set the checkbox
			TreeListView.Node.ButtBox box = new TreeListView.Node.ButtBox();
			box.Type = TreeListView.Node.ButtBox.ButtBoxType.Checkbox;
			// Checked and Enabled both follow bCanRename. A blocked row therefore starts unchecked
			// and stays that way, because OnKeyDown skips disabled boxes.
			box.Checked = bCanRename;
			box.Enabled = bCanRename;
			box.Left = true;
			box.ShowAlways = true;
			nodeNew.Cells[sc_Checkbox].ButtBox = box;

			// Old Name
			TreeListView.Node.Cell cell = nodeNew.Cells.Add(sOldName);
			nodeNew.ForeBrush = System.Drawing.Brushes.Blue;

			// Set color for read-only entries
			if (!bCanRename)
				nodeNew.BackBrush = System.Drawing.Brushes.LightPink;

			cell = nodeNew.Cells.Add(sNewName);
			cell.ForeBrush = System.Drawing.Brushes.Blue;

			string sErrorMsg = GetErrorMessage(error, sNewName);
			cell = nodeNew.Cells.Add(sErrorMsg);
			cell.ForeBrush = System.Drawing.Brushes.Red;
		}

		/// <summary>
		/// Splits at the first '=' only, so " A = B=C" gives old "A" and new "B=C". The Tag keeps
		/// the raw string, and OnRename trims only its ends. This path validates the names but does
		/// not check the error table and adds no Messages cell.
		/// </summary>
		private void AddRenamedSymbol(string sSym)
		{
			// Parse
			
			int iPos = sSym.IndexOf('=');
			if (iPos == -1)
				return;
			
			string sOldName = sSym.Substring(0, iPos).Trim();
			string sNewName = sSym.Substring(iPos + 1).Trim();
			if (string.IsNullOrEmpty(sOldName)) return;
			if (string.IsNullOrEmpty(sNewName)) return;
			if (string.Compare(sOldName, sNewName) == 0) return;
			
			string sMsgOld = CheckSymbolValid(sOldName);
			string sMsgNew = CheckSymbolValid(sNewName);

			bool bCanRename = sMsgOld == null && sMsgNew == null;

			TreeListView.Node nodeNew = treeListView2.Nodes.Add("");
			nodeNew.Tag = sSym;

			// Set the checkbox
			TreeListView.Node.ButtBox box = new TreeListView.Node.ButtBox();
			box.Type = TreeListView.Node.ButtBox.ButtBoxType.Checkbox;
			box.Checked = bCanRename;
			box.Enabled = bCanRename;
			box.Left = true;
			box.ShowAlways = true;
			nodeNew.Cells[sc_Checkbox].ButtBox = box;
            
			// Old Name
			TreeListView.Node.Cell cell = nodeNew.Cells.Add(sOldName);
			nodeNew.ForeBrush = System.Drawing.Brushes.Blue;

			// Set color for read-only entries
			if (!bCanRename)
				nodeNew.BackBrush = System.Drawing.Brushes.LightPink;

			cell = nodeNew.Cells.Add(sNewName);
			cell.ForeBrush = System.Drawing.Brushes.Blue;
		}

		/// <summary>
		/// Reloads the help file setting on each call before showing the topic.
		/// </summary>
		private void OnHelp(object sender, System.EventArgs e)
		{
			helpMan.HelpFiles = ElveRo.PG5.SymbolDB.Properties.Settings.Default.HelpFile;
			helpMan.ShowTopic("Rename_Symbols");
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// Save window placement
			LanverexLib.SaveWindowPlacement(this, GetAppName(), this.Name);
		}
		
		private void OnHelpRequested(object sender, HelpEventArgs hlpevent)
		{
			OnHelp(sender, EventArgs.Empty);
			// Marking the event handled stops it from passing on to parent controls.
			hlpevent.Handled = true;
		}

		#region User Interface

		/// <summary>
		/// These constants are cell indices within a row: 1 holds the checkbox, 2 the old name and
		/// 3 the new name.
		/// </summary>
		private const int sc_Checkbox = 1;
		private const int sc_OldName = 2;
		private const int sc_NewName = 3;

		/// <summary>
		/// The state that the last Space press applied.
		/// </summary>
		protected bool bChecked = true;

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Toggle checkboxes
			if (e.KeyCode == Keys.Space)
			{
				// The state is first flipped blindly. If the focused row has an enabled checkbox,
				// the new state becomes the inverse of that box, so every selected box ends up
				// with one shared value. For example, a focused unchecked row makes all selected
				// enabled boxes checked.
				bChecked = !bChecked;
				if (treeListView2.SelectedItems.Count > 0)
				{
					// Get the state from the focused node
					TreeListView.Node focused = treeListView2.FocusedNode;
					if (focused != null && focused.Cells.Count > sc_Checkbox)
					{
						TreeListView.Node.Cell cell = focused.Cells[sc_Checkbox];
						if (cell.ButtBox != null && cell.ButtBox.Type == TreeListView.Node.ButtBox.ButtBoxType.Checkbox && cell.ButtBox.Enabled)
							bChecked = !cell.ButtBox.Checked;
					}

					// Each selected ListViewItem carries its node in Tag. Disabled or missing
					// checkboxes are left untouched.
					foreach (ListViewItem item in treeListView2.SelectedItems)
					{
						focused = item.Tag as TreeListView.Node;
						if (focused != null && focused.Cells.Count > sc_Checkbox)
						{
							TreeListView.Node.Cell cell = focused.Cells[sc_Checkbox];
							if (cell.ButtBox != null && cell.ButtBox.Type == TreeListView.Node.ButtBox.ButtBoxType.Checkbox && cell.ButtBox.Enabled)
							{
								// Set checkbox value
								cell.ButtBox.Checked = bChecked;
								cell.Invalidate();	
							}
						}
					}
				}
				// Stops the list from also handling Space itself.
				e.SuppressKeyPress = true;
			}
		}

		/// <summary>
		/// The old-name column gets a third of the space left after the checkbox column; for
		/// example, (533 - 22) / 3 = 170. A width of -2 lets the ListView stretch the last column
		/// to fill the rest.
		/// </summary>
		private void OnResizeEnd(object sender, EventArgs e)
		{
			treeListView2.Columns[sc_Checkbox].Width = CheckboxColWidth;
			int w = (treeListView2.ClientRectangle.Width - CheckboxColWidth) / 3;
			treeListView2.Columns[2].Width = w;
			treeListView2.Columns[3].Width = -2;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Resize fires during a drag, so the columns follow the window continuously once the
			// form has loaded.
			if (bLoaded)
				OnResizeEnd(this, e);
		}

		private void OnCancel(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void OnDontRename(object sender, EventArgs e)
		{
			DialogResult = DialogResult.No;
		}

		/// <summary>
		/// DialogResult is Yes even when no row is checked; in that case m_sList is empty. Checked
		/// rows "A=B" and "C=D" give "A=B\r\nC=D\r\n", in the list's current row order.
		/// </summary>
		private void OnRename(object sender, System.EventArgs e)
		{
			int iChecked = CountCheckedSymbols();

			m_sList = "";
			if (iChecked > 0)
			{
				StringBuilder str = new StringBuilder();
				for (int i=0; i < treeListView2.Nodes.Count; ++i)
				{
					TreeListView.Node node = treeListView2.Nodes[i];
					// Every row gets a ButtBox in the add methods, so this cell is not null.
					if (node.Cells[sc_Checkbox].ButtBox.Checked)
					{
                        str.AppendFormat("{0}\r\n", node.Tag.ToString().Trim());
					}
				}
				m_sList = str.ToString();
			}
			DialogResult = DialogResult.Yes;
		}

		protected int CountCheckedSymbols()
		{
			// Count checked items
			int iCountChecked = 0;
			for (int i=0; i < treeListView2.Nodes.Count; ++i)
			{
				TreeListView.Node node = treeListView2.Nodes[i];
				if (node.Cells[sc_Checkbox].ButtBox.Checked)
					++iCountChecked;
			}
			return iCountChecked;
		}

		/// <summary>
		/// These values double as cell indices in ListViewItemComparer.Compare and as column
		/// indices in SortBy. OnColumnClick casts the clicked column index to this type directly.
		/// </summary>
		protected enum ColumnNum
		{
			Unused,
			Checkbox,
			OldName,
			NewName,
			Messages
		}

		protected class ListViewItemComparer : System.Collections.IComparer
		{
			// Members
			private ColumnNum m_column;

			// constructor
			public ListViewItemComparer() { m_column = ColumnNum.OldName; }
			public ListViewItemComparer(ColumnNum column) { m_column = column; }

			/// <summary>
			/// Compares in natural order. Runs of digits are compared as numbers, so "R2" sorts
			/// before "R10" (2 - 10 = -8). Other characters are compared upper-cased, with '_'
			/// treated as ' '. When either string runs out, the result is the difference of the
			/// full lengths, so "AB" vs "ABC" gives -1.
			/// </summary>
			public static int OrdinalCompare(string sa, string sb)
			{
				int iResult = 0;
				int ia = 0;
				int ib = 0;
				while (true)
				{
					if (ia >= sa.Length || ib >= sb.Length)
						return sa.Length - sb.Length;

					char ca = sa[ia];
					char cb = sb[ib]; 
					if (Char.IsDigit(ca) && Char.IsDigit(cb))
					{
						// Extract numbers and compare
						int na = 0;
						do
						{
							na = na * 10 + ca - '0';
							if (++ia >= sa.Length)
								break;
							ca = sa[ia];
						}
						while (Char.IsDigit(ca) && (na < 0x0FFFFFFF));

						int nb = 0;
						do
						{
							nb = nb * 10 + cb - '0';
							if (++ib >= sb.Length)
								break;
							cb = sb[ib];
						}
						while (Char.IsDigit(cb) && (nb < 0x0FFFFFFF));

						iResult = na - nb;
						if (iResult != 0)
							return iResult;
					}
					else
					{
						// Parse
						if (ca == '_')	// Treat underline as space
							ca = ' ';
						if (cb == '_')	// Treat underline as space
							cb = ' ';
						iResult = Char.ToUpper(ca) - Char.ToUpper(cb);
						if (iResult != 0)
							return iResult;
						++ia; ++ib;
					}
				}
			}

			/// <summary>
			/// Tags that are not nodes compare as equal.
			/// </summary>
			public int Compare(object a, object b)
			{
				var pNodeA = ((System.Windows.Forms.ListViewItem)a).Tag as TreeListView.Node;
				var pNodeB = ((System.Windows.Forms.ListViewItem)b).Tag as TreeListView.Node;
				if (pNodeA == null || pNodeB == null)
					return 0;

				int iResult = 0;
				string sA = null, sB = null;
				if (m_column == ColumnNum.Checkbox)
				{
					// Sort checked/unchecked
					int nA = pNodeA.Cells[sc_Checkbox].ButtBox.Checked ? 1 : 0;
					int nB = pNodeB.Cells[sc_Checkbox].ButtBox.Checked ? 1 : 0;
					// Checked rows sort first. If A is checked and B is not, 0 - 1 = -1 puts A
					// ahead.
					iResult = nB - nA;
				}
				else
				{
					sA = pNodeA.Cells[(int)m_column].Text;
					sB = pNodeB.Cells[(int)m_column].Text;
					iResult = OrdinalCompare(sA, sB);
				}

				// Duplicate symbols may have the same OldName.
				if (iResult == 0 && m_column == ColumnNum.Checkbox)
				{
					sA = pNodeA.Cells[sc_OldName].Text;
					sB = pNodeB.Cells[sc_OldName].Text;
					iResult = OrdinalCompare(sA, sB);
					if (iResult == 0)
					{
						// Compare new names
						sA = pNodeA.Cells[sc_NewName].Text;
						sB = pNodeB.Cells[sc_NewName].Text;
						iResult = OrdinalCompare(sA, sB);
					}
				}

				return iResult;
			}
		}

		protected ColumnNum sortColumn;

		private void OnColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			SortBy((ColumnNum)e.Column);
		}

		/// <summary>
		/// Moves the "^ " marker to the chosen header and assigns a new sorter, which re-sorts the
		/// list. The order is always ascending; sorting the same column again gives the same order.
		/// </summary>
		protected void SortBy(ColumnNum column)
		{
			Cursor.Current = Cursors.WaitCursor;
			treeListView2.BeginUpdate();

			sortColumn = column;

			// Remove all sort tags
			for (int i=0; i < treeListView2.Columns.Count; ++i)
			{
				string sTag = treeListView2.Columns[i].Text;
				if (sTag.Contains("^ "))
					treeListView2.Columns[i].Text = sTag.Replace("^ ", "");
			}

			// Insert sort order indicator in column header tag text
			if ((int)column > (int)ColumnNum.Checkbox)
				treeListView2.Columns[(int)column].Text = treeListView2.Columns[(int)column].Text.Insert(0, "^ ");

			// Construct an instance of the new ListViewItemComparer.
			treeListView2.ListViewItemSorter = new ListViewItemComparer(column);

			// Keep the selected item in view
			if (treeListView2.FocusedItem != null)
				treeListView2.EnsureVisible(treeListView2.FocusedItem.Index);

			treeListView2.EndUpdate();
			Cursor.Current = Cursors.Default;
		}

		protected void DisableSort()
		{
			// With no sorter, rows keep their current order.
			treeListView2.ListViewItemSorter = null;
		}

		private void showReferenceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Looks up references for the focused row's old name, using cell 2.
			var selectedNode = treeListView2.FocusedNode;
			if (selectedNode == null)
				return;

			Sasm52.PCDSYM2 syminfo = new Sasm52.PCDSYM2();
			syminfo.SymbolName = selectedNode.Cells[2].Text;

			// Show reference with same build mode and processor as Cross Reference
			string sBuildMode = m_DB.FOwner;
			string sSolutionName = m_DB.m_sProject;
			// The project name is used, or the device name if it is empty. If both are empty, no
			// dialog opens.
			if (string.IsNullOrEmpty(sSolutionName))
				sSolutionName = m_DB.m_sDevice;
			if (string.IsNullOrEmpty(sSolutionName))
				return;

			// Sets the lowest flag bit, then opens the cross-reference dialog owned by this form's
			// window handle.
			syminfo.Flags |= 1u;
			Sasm52.PcdCreateXrefDlg(Handle, sSolutionName, ref syminfo, sBuildMode);
		}

		private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Selects every row. The menu item also carries the Ctrl+A shortcut.
			for (int i = 0; i < treeListView2.Nodes.Count; i++)
			{
				var node = treeListView2.Nodes[i];
				node.Selected = true;
			}

		}

		#endregion

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Wires Load, ResizeEnd, FormClosing, HelpRequested and the list's ColumnClick and KeyDown
		/// events to the handlers above. AcceptButton and CancelButton are both the Cancel button,
		/// so Enter and Escape both end the dialog with Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RenameGlobalSymbolsForm2));
			this.label1 = new System.Windows.Forms.Label();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonRename = new System.Windows.Forms.Button();
			this.buttonDontRename = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.treeListView2 = new TreeListView();
			this.cmRename = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.showReferenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cmRename.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(14, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(533, 53);
			this.label1.TabIndex = 0;
			this.label1.Text = resources.GetString("label1.Text");
			// 
			// buttonHelp
			// 
			this.buttonHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonHelp.Location = new System.Drawing.Point(13, 438);
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Size = new System.Drawing.Size(75, 23);
			this.buttonHelp.TabIndex = 5;
			this.buttonHelp.Text = "Help";
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new System.EventHandler(this.OnHelp);
			// 
			// buttonRename
			// 
			this.buttonRename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonRename.Location = new System.Drawing.Point(238, 438);
			this.buttonRename.Name = "buttonRename";
			this.buttonRename.Size = new System.Drawing.Size(100, 23);
			this.buttonRename.TabIndex = 2;
			this.buttonRename.Text = "Rename";
			this.buttonRename.UseVisualStyleBackColor = true;
			this.buttonRename.Click += new System.EventHandler(this.OnRename);
			// 
			// buttonDontRename
			// 
			this.buttonDontRename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDontRename.Location = new System.Drawing.Point(344, 438);
			this.buttonDontRename.Name = "buttonDontRename";
			this.buttonDontRename.Size = new System.Drawing.Size(100, 23);
			this.buttonDontRename.TabIndex = 3;
			this.buttonDontRename.Text = "Don't Rename";
			this.buttonDontRename.UseVisualStyleBackColor = true;
			this.buttonDontRename.Click += new System.EventHandler(this.OnDontRename);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(473, 438);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.OnCancel);
			// 
			// treeListView2
			// 
			this.treeListView2.AllowDrop = true;
			this.treeListView2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.treeListView2.CellImageList = null;
			this.treeListView2.ContextMenuStrip = this.cmRename;
			this.treeListView2.DropHighlightBackBrush = System.Drawing.Color.MistyRose;
			this.treeListView2.DropHighlightCell = null;
			this.treeListView2.FocusRectangleColor = System.Drawing.Color.Black;
			this.treeListView2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.treeListView2.FullRowSelect = true;
			this.treeListView2.GridColor = System.Drawing.SystemColors.ButtonShadow;
			this.treeListView2.ListMode = true;
			this.treeListView2.Location = new System.Drawing.Point(13, 64);
			this.treeListView2.Name = "treeListView2";
			this.treeListView2.NoButtonColumn = true;
			this.treeListView2.OwnerDraw = true;
			this.treeListView2.SelectAllEnabled = true;
			this.treeListView2.SelectedCellFocusedBackColor = System.Drawing.Color.White;
			this.treeListView2.SelectedCellNotFocusedBackColor = System.Drawing.Color.LightBlue;
			this.treeListView2.SelectedEditableCellBackColor = System.Drawing.Color.White;
			this.treeListView2.SelectionBackColor = System.Drawing.Color.DodgerBlue;
			this.treeListView2.SelectionForeColor = System.Drawing.Color.White;
			this.treeListView2.ShowItemToolTips = true;
			this.treeListView2.Size = new System.Drawing.Size(535, 360);
			this.treeListView2.TabExits = true;
			this.treeListView2.TabIndex = 6;
			this.treeListView2.TextFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.treeListView2.TreeColor = System.Drawing.Color.Black;
			this.treeListView2.UseCompatibleStateImageBehavior = false;
			this.treeListView2.View = System.Windows.Forms.View.Details;
			this.treeListView2.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
			this.treeListView2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			// 
			// cmRename
			// 
			this.cmRename.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.showReferenceToolStripMenuItem,
			this.toolStripMenuItem1,
			this.selectAllToolStripMenuItem});
			this.cmRename.Name = "cmRename";
			this.cmRename.Size = new System.Drawing.Size(165, 54);
			// 
			// showReferenceToolStripMenuItem
			// 
			this.showReferenceToolStripMenuItem.Name = "showReferenceToolStripMenuItem";
			this.showReferenceToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.showReferenceToolStripMenuItem.Text = "&Show Reference";
			this.showReferenceToolStripMenuItem.Click += new System.EventHandler(this.showReferenceToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(161, 6);
			// 
			// selectAllToolStripMenuItem
			// 
			this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
			this.selectAllToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
			this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.selectAllToolStripMenuItem.Text = "Select &All";
			this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
			// 
			// RenameGlobalSymbolsForm2
			// 
			this.AcceptButton = this.buttonCancel;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(560, 471);
			this.Controls.Add(this.treeListView2);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonDontRename);
			this.Controls.Add(this.buttonRename);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.label1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(460, 500);
			this.Name = "RenameGlobalSymbolsForm2";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Rename Public Symbol References";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResizeEnd += new System.EventHandler(this.OnResizeEnd);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.OnHelpRequested);
			this.cmRename.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
}
}
