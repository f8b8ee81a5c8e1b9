/*
 * Keeps the symbol tables' error state and their shared copies in step with row edits. Row-change
 * handlers on the symbol and group tables of the main data set (m_DataSet) and the module data set
 * (m_mDataSet) run syntax checks and turn group or name edits into rename notifications through
 * SymbolNameChangedMessage. When m_bEnableUpdate is set, they also send each change through
 * SendVoid as a tab-separated UPDATESYM or UPDATEGR message; for the main data set this happens
 * only if its owner has a .sfc extension. Checks can be queued while CollectSyntaxChecking is true
 * and run in one pass when it is set back to false, or run over a snapshot of all rows on a
 * background worker. UpdateDB rebuilds a symbol's DBElementTable rows from newline- and
 * tab-separated text.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.Text;
using System.Diagnostics;

using ElveRo.PG5.Build;
using ElveRo.PG5.SymbolManager;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;

namespace ElveRo.PG5.SymbolDB
{
    public partial class SymbolDataBase : IMessageHandler
    {
		#region Events

		/// <summary>
		/// Each public event keeps its handlers in a matching private delegate field. The code here
		/// raises through the field after a null check, because the field stays null until a
		/// handler subscribes.
		/// </summary>
		public event ModifiedDelegate ModifiedEvent
		{
			add { m_ModifiedEvent += value; }
			remove { m_ModifiedEvent -= value; }
		}

		public event SymbolChangedDelegate SymbolChangedEvent
		{
			add { m_SymbolChangedEvent += value; }
			remove { m_SymbolChangedEvent -= value; }
		}

		public event SymbolChangedDelegate UpdateSymbolEvent
		{
			add { m_UpdateSymbolEvent += value; }
			remove { m_UpdateSymbolEvent -= value; }
		}

		public event ShowErrorMsgDelegate ShowErrorMsgEvent
		{
			add { m_ShowErrorMsgEvent += value; }
			remove { m_ShowErrorMsgEvent -= value; }
		}

        public event MethodInvoker DisplayErrorWnd
		{
			add { m_DisplayErrorWnd += value; }
			remove { m_DisplayErrorWnd -= value; }
		}

		public event DeleteErrorMsgDelegate DeleteErrorMsgEvent
		{
			add { m_DeleteErrorMsgEvent += value; }
			remove { m_DeleteErrorMsgEvent -= value; }
		}

		public event SelectSymbolDelegate SelectSymbolEvent
		{
			add { m_SelectSymbolEvent += value; }
			remove { m_SelectSymbolEvent -= value; }
		}

		public event ShowStatusMsgDelegate ShowStatusMsgEvent
		{
			add { m_ShowStatusMsgEvent += value; }
			remove { m_ShowStatusMsgEvent -= value; }
		}

		#endregion // Events

		#region Private Members

		/// <summary>
		/// Rebuilds FOverride from scratch on each call, and only clears it when m_bUseOverride is
		/// off. In address mode a row gets override info only if it is public, named, not a system
		/// symbol and of a handled type, and its source is a PLC module with a .fup or .src
		/// extension whose file name does not start with "_". Outside address mode every row gets
		/// it.
		/// </summary>
		private void RefreshOverrides()
		{
			if (m_DataSet.m_bUseOverride)
			{
				m_DataSet.FOverride.Clear();
				foreach (DataRow dr in m_DataSet.SymbolTable.Rows)
				{
					if (m_bAddressMode)
					{
						// The DBNull test on Type must come before the cast to string; the &&
						// short-circuit keeps rows with no type from reaching the cast.
						if ((int)dr["ScopeID"] == (int)Symbols.Scopes.Public && dr["Name"].ToString().Length > 0 && !SystemSymbol(dr)
							&& dr["Type"] != System.DBNull.Value && IsHandledType((string)dr["Type"]))
						{
							bool bPlc;
							string moduleName = GetModuleName((string)dr["Source"], out bPlc);
							if (moduleName != null && bPlc)
							{
								string sExt = Path.GetExtension(moduleName);
								if ((String.Compare(sExt, ".fup", StringComparison.OrdinalIgnoreCase) == 0 ||
									String.Compare(sExt, ".src", StringComparison.OrdinalIgnoreCase) == 0) &&
									!Path.GetFileName(moduleName).StartsWith("_"))
									m_DataSet.AddOverrideInfoI((int)dr["ID"], m_DataSet.m_st);
							}
						}
					}
					else
						m_DataSet.AddOverrideInfoI((int)dr["ID"], m_DataSet.m_st);
				}
			}
			else
				m_DataSet.FOverride.Clear();
		}

		/// <summary>
		/// The Length &gt; 2 test also guards the index into position 1. Example: "a.b" in a group
		/// gives true, while "ab.c" gives false, and so does any row with GroupID -1.
		/// </summary>
		private bool SystemSymbol(DataRow dr)
		{
			string sFullName = (string)dr["FullName"];
			return (sFullName.Length > 2 && (int)dr["GroupID"] != -1 && sFullName[1] == '.');
		}

		/// <summary>
		/// Expands m_StringFormatter by splitting on both braces and alternating between literal
		/// and column name, starting with a literal. Example: "{Name} = {Type}" splits into "",
		/// "Name", " = ", "Type", "" and yields the row's Name, then " = ", then its Type. A name
		/// that is not a column of SymbolTable adds nothing.
		/// </summary>
		private string SymbolRowToString(DataRow pDrow)
		{
			bool IsString = false;
			StringBuilder sRet = new StringBuilder();

			char[] separator = {'{','}'};
			string[] sSubStrings = m_StringFormatter.Split(separator);
			foreach(string str in sSubStrings)
			{
				if (IsString)
				{
					if (m_DataSet.SymbolTable.Columns.IndexOf(str) > -1)
						sRet.Append(pDrow[str].ToString());
				}
				else
					sRet.Append(str);
				
				// Every brace flips the toggle, so literal text in the format cannot itself
				// contain a brace.
				IsString = !IsString;
			}

			return sRet.ToString();
		}

		/// <summary>
		/// Unlike UPDATESYM, the UPDATEGR message carries only the owner and the change string,
		/// with no m_iDBID field.
		/// </summary>
		private void GroupTable_RowChanged(object sender, System.Data.DataRowChangeEventArgs e)
		{	
			if (IsSharedDataSet(m_DataSet) && m_bEnableUpdate)
			{
				StringBuilder sMsg = new StringBuilder();
				sMsg.Append(m_DataSet.FOwner);
				sMsg.Append("\t");

				sMsg.Append(ConvertChangeToString(e));
				sMsg.Append("\t");
				Trace.WriteLine(string.Format("UPDATEGR={0}", sMsg.ToString()));
                SendVoid(string.Format("UPDATEGR={0}", sMsg.ToString()));
			}

			CheckGroup(e.Row);
            // On a group change, m_sOldGroupName holds the previous group path. Each non-deleted
            // member symbol is then reported as renamed.
            if (!m_bDisableEvents && m_DataSet.Update &&
				e.Action == DataRowAction.Change)
			{
                //rename symbol as well
                if (m_DataSet.m_sOldGroupName != null)
                {
                    string[] wOldGroups = m_DataSet.m_sOldGroupName.Split(new char[] { '.' });
                    string[] wNewGroups;

                    DataRow[] drs = m_DataSet.SymbolTable.Select(string.Format("GroupID = {0} AND Deleted = 0", 
                        e.Row["ID"].ToString()));
                    if (drs.Length > 0)
                    {
                        // Updates on the data set are switched off while the member symbols are
                        // processed and switched back on after the loop.
                        m_DataSet.SetUpdate(false);
                        foreach (DataRow dr in drs)
                        {
                            StringBuilder sb = new StringBuilder();
                            wNewGroups = dr["FullName"].ToString().Split(new char[] { '.' });
                            // Rebuilds the symbol's previous full name by putting the old group
                            // segments in place of its leading segments. Example: old group "A.B"
                            // and FullName "C.D.x" give "A.B." and then "x", so "A.B.x" is passed
                            // as the old name.
                            for (int i = 0; i < wNewGroups.Length; ++i)
                            {
                                if (i < wOldGroups.Length)
                                {
                                    sb.Append(wOldGroups[i]);
                                    sb.Append(".");
                                }
                                else
                                {
                                    sb.Append(wNewGroups[i]);
                                    if (i < wNewGroups.Length - 1)
                                        sb.Append(".");
                                }
                            }
                            SymbolNameChangedMessage(dr, sb.ToString());
                        }
                        m_DataSet.SetUpdate(true);
                        if (m_bEnableCloseSymbolsChanged)
                        {
                            // An ID of 0 with four empty tab fields is raised after a batch of
                            // change notifications whenever m_bEnableCloseSymbolsChanged is set.
                            if (m_SymbolChangedEvent != null)
                                m_SymbolChangedEvent(0, "\t\t\t");
                        }
                    }
                }
            }
		}

        /// <summary>
        /// The duplicate state is read before CheckSymbolName runs. While the new name fails the
        /// check, the first old name is stored in PreviousName. When the name becomes valid again,
        /// the stored name is used as the old name and then cleared. Example: renaming "x" to
        /// "1bad" stores "x"; a later rename from "1bad" to "y" is reported as x to y.
        /// </summary>
        private void SymbolNameChangedMessage(DataRow p_dr, string p_sOld)
        {
            bool bIsDuplicate = IsDuplicatedSymbol((int)p_dr["ID"]);
            if (!m_DataSet.CheckSymbolName(p_dr, false))
            {
                if (m_DataSet.IsArrayElementSymbol(p_dr))
                {
                    if (m_SymbolChangedEvent != null)
                        m_SymbolChangedEvent((int)p_dr["ID"], string.Format("{0}\t{1}\t{2}\t{3}",
                            p_sOld, "FullName", p_sOld, p_dr["FullName"].ToString()));
                }

                if (p_dr["PreviousName"] == System.DBNull.Value ||
                    p_dr["PreviousName"].ToString().Length == 0)
                    p_dr["PreviousName"] = p_sOld;
            }
            else
            {
                if (p_dr["PreviousName"] != System.DBNull.Value &&
                    p_dr["PreviousName"].ToString().Length > 0)
                {
                    p_sOld = p_dr["PreviousName"].ToString();
                    p_dr["PreviousName"] = "";
                }

                // A rename is only reported, and expressions are only rewritten, when the old name
                // is a valid symbol according to Sasm52 (result 0) and the symbol has no
                // duplicate-name error.
                int iSymbolResult = Sasm52.PcdIsSymbolValid(p_sOld, true);
                if (iSymbolResult == 0 && !bIsDuplicate)
                {
                    if (m_SymbolChangedEvent != null)
                        m_SymbolChangedEvent((int)p_dr["ID"], string.Format("{0}\t{1}\t{2}\t{3}",
                            p_sOld, "FullName", p_sOld, p_dr["FullName"].ToString()));
                    List<int> wDelInfo = new List<int>();
                    UpdateExpression(p_sOld, (string)p_dr["FullName"], ref wDelInfo, (int)p_dr["ID"]);
                }
                // Raised for every symbol whose new name passes the check, even when no rename was
                // reported.
                if (m_UpdateSymbolEvent != null)
                    m_UpdateSymbolEvent((int)p_dr["ID"], "");
            }
        }

		/// <summary>
		/// 6002 is the error code that CheckForUsedSymbolName writes when the same full name exists
		/// in m_checkDataSet.
		/// </summary>
		private bool IsDuplicatedSymbol(int pID)
		{
            DataRow[] drs = m_DataSet.SymbolErrorTable.Select(string.Format("SymbolID = {0} AND ErrorID = {1}",
                pID, 6002));

			return (drs.Length > 0);
		}

		public void CheckSymbols()
		{
			// If a worker is still busy, the call does nothing. Otherwise a new worker is created
			// and handed a snapshot array of all rows.
			if (bw == null || !bw.IsBusy)
			{
				bw = new BackgroundWorker();
				bw.DoWork += new DoWorkEventHandler(bw_DoWork);
				bw.RunWorkerAsync(m_DataSet.SymbolTable.Select());
			}
		}

		void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			if (m_DataSet != null)
			{
				// The rows are taken when the check starts, so the UI thread can still change
				// SymbolTable while the worker goes through them.
				foreach (DataRow dr in (DataRow[])e.Argument)
					CheckSymbol(dr, true);
			}
		}

		private void CheckGroup(DataRow dr)
		{
			// All groups are rechecked first, then the changed group by its ID.
			if (m_DataSet.SyntaxCheck)
			{
				m_DataSet.RecheckGroups();
				m_DataSet.CheckGroup((int)dr["ID"]);
			}
		}

        /// <summary>
        /// Escapes a value for a DataTable LIKE filter. Single quotes are doubled and the
        /// characters *, %, [ and ] are wrapped in brackets. Example: "a*b'c" becomes "a[*]b''c".
        /// Null becomes "".
        /// </summary>
        private static string EscapeLikeValue(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return sValue ?? "";

            StringBuilder sb = new StringBuilder();
            foreach (char c in sValue)
            {
                if (c == '\'')
                    sb.Append("''");
                else if (c == '*' || c == '%' || c == '[' || c == ']')
                    sb.Append('[').Append(c).Append(']');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private void CheckForUsedSymbolName(DataRow dr)
        {
            if (dr["FullName"].ToString().Length > 0 && m_checkDataSet != null)
            {
                // Removes from m_checkDataSet every Name error whose message starts with this data
                // set's display name followed by " : ". These are the messages that the code below
                // writes there.
                string sFilter = string.Format("ErrorMessage LIKE '{0} : *' AND ColName LIKE 'Name'",
                                           EscapeLikeValue(m_DataSet.FDisplayName));
                DataRow[] drs = m_checkDataSet.SymbolErrorTable.Select(sFilter);
                for (int i = 0; i < drs.Length; ++i)
                    m_checkDataSet.SymbolErrorTable.Rows.Remove(drs[i]);

                // With its wildcards escaped, the LIKE filter matches only the exact full name.
                sFilter = string.Format("FullName LIKE '{0}'", EscapeLikeValue(dr["FullName"].ToString()));
                DataRow[] drs1 = m_checkDataSet.SymbolTable.Select(sFilter);
                if (drs1.Length > 0)
                {
                    // The error on this row names the other table's display name. If there is
                    // exactly one match, that row also gets error 6002, naming this table.
                    m_DataSet.FillSymErrorTable((int)dr["ID"], "Name",
                        string.Format("{0} : {1}", m_checkDataSet.FDisplayName, dr["FullName"].ToString()),
                        6002, true);
                    //also update duplicated entry: 
                    if (drs1.Length == 1)
                        m_checkDataSet.FillSymErrorTable((int)drs1[0]["ID"], "Name",
                            string.Format("{0} : {1}", m_DataSet.FDisplayName, dr["FullName"].ToString()),
                            6002, true);
                }
            }
        }

        private void CheckSymbolInGlobals(DataRow dr)
        {
        }

		/// <summary>
		/// Setting this to true makes CheckSymbol and CheckModuleSymbol queue IDs instead of
		/// checking them. Setting it to false runs the queued checks once, with CollectEvents on so
		/// the per-symbol error recheck is skipped, and then runs RecheckErrors a single time.
		/// </summary>
		public bool CollectSyntaxChecking
		{
			get { return m_bCollectSyntaxChecking; }
			set
			{
				// The flag must be stored before the loops; otherwise the CheckSymbol calls below
				// would only queue the IDs again.
				m_bCollectSyntaxChecking = value;
				if (!m_bCollectSyntaxChecking && m_SymbolsToCheck.Count > 0 && m_DataSet != null)
				{
					// For a read-only main data set without overrides or address mode, the queue
					// is left as it is, and a later set to false tries again.
					if (!m_DataSet.ReadOnly || m_DataSet.m_bUseOverride || m_bAddressMode)
					{
						CollectEvents = true;
						foreach (int iID in m_SymbolsToCheck)
						{
							DataRow dr = m_DataSet.SymbolTable.FindByID(iID);
							// IDs whose rows no longer exist are skipped.
							if (dr != null)
								CheckSymbol(dr, true);
						}
						RecheckErrors();
						CollectEvents = false;
						m_SymbolsToCheck.Clear();
					}
				}

				if (!m_bCollectSyntaxChecking && m_mSymbolsToCheck.Count > 0 && m_mDataSet != null && !m_mDataSet.ReadOnly)
				{
					CollectEvents = true;
					foreach (int iID in m_mSymbolsToCheck)
					{
						DataRow dr = m_mDataSet.SymbolTable.FindByID(iID);
						if (dr != null)
							CheckModuleSymbol(dr, true);
					}
					RecheckErrors();
					CollectEvents = false;
					m_mSymbolsToCheck.Clear();
				}
			}
		}

		private void CheckSymbol(DataRow dr, bool bForce)
		{
			// Deleted and hidden rows, and names starting with ";", are never checked or queued.
			if ((int)dr["Deleted"] == 1
                || (int)dr["Hidden"] == 1)
				return;
				
			if (dr["Name"].ToString().StartsWith(";")) return;

			if (m_bCollectSyntaxChecking)
			{
				if (m_DataSet.SyntaxCheck)
				{
					if (!m_SymbolsToCheck.Contains((int)dr["ID"]))
						m_SymbolsToCheck.Add((int)dr["ID"]);
				}
				return;
			}

			if(m_DataSet.SyntaxCheck || bForce)
			{
				// Unless events are being collected, every symbol that currently has an error is
				// rechecked before this one is checked.
				if (!m_bCollectEvents)
					RecheckErrors();
				m_DataSet.CheckSymbol((int)dr["ID"], m_bAddressMode);
			
				CheckForUsedSymbolName(dr);
                CheckSymbolInGlobals(dr);
                if (m_bAddressMode)
                    SymbolRangeCheck(dr);
			}
		}

		/// <summary>
		/// The distinct symbol IDs are copied out of SymbolErrorTable first. The checks below add
		/// and remove error rows, which would break a direct enumeration of Rows.
		/// </summary>
		private void RecheckErrors()
		{
			ArrayList SymIDList = new ArrayList();
			foreach(DataRow drErr in m_DataSet.SymbolErrorTable.Rows)
			{
				if (SymIDList.Contains((int)drErr["SymbolID"]) == false)
					SymIDList.Add((int)drErr["SymbolID"]);
			}
			foreach (int iID in SymIDList)
			{
				m_DataSet.CheckSymbol(iID, m_bAddressMode);
				DataRow dr = m_DataSet.SymbolTable.FindByID(iID);
				if (dr != null)
				{
					CheckForUsedSymbolName(dr);
                    CheckSymbolInGlobals(dr);
                    if (m_bAddressMode)
                        SymbolRangeCheck(dr);
				}
			}
		}

		/// <summary>
		/// Works like CheckSymbol for the module data set, but its queue accepts repeats regardless
		/// of SyntaxCheck, and it runs no duplicate-name or range check.
		/// </summary>
		private void CheckModuleSymbol(DataRow dr, bool bForce)
		{
			if (m_mDataSet == null) return;

			if (m_bCollectSyntaxChecking)
			{
				m_mSymbolsToCheck.Add((int)dr["ID"]);
				return;
			}

			if(m_mDataSet.SyntaxCheck || bForce) 
			{
				if (!m_bCollectEvents)
				{
					ArrayList SymIDList = new ArrayList();
					foreach(DataRow drErr in m_mDataSet.SymbolErrorTable.Rows)
					{
						if (SymIDList.Contains((int)drErr["SymbolID"]) == false)
							SymIDList.Add((int)drErr["SymbolID"]);
					}
					foreach (int iID in SymIDList)
					{
						m_mDataSet.CheckSymbol(iID, m_bAddressMode);
						DataRow dr1 = m_mDataSet.SymbolTable.FindByID(iID);
						if (dr1 != null)
							CheckSymbolInGlobals(dr1);
					}
				}

				m_mDataSet.CheckSymbol((int)dr["ID"], m_bAddressMode);
                CheckSymbolInGlobals(dr);
			}
		}

        /// <summary>
        /// Sends UPDATEDB with the owner, m_iDBID, the symbol ID and that symbol's DB items, each
        /// followed by a tab. When bShared is true, the owner and items come from the module data
        /// set.
        /// </summary>
        public void UpdateDBItems(bool bShared, int SymID)
        {
            if (m_bEnableUpdate)
            {
                StringBuilder strID = new StringBuilder();
                if (bShared)
                    strID.Append(m_mDataSet.FOwner);
                else
                    strID.Append(m_DataSet.FOwner);
                strID.Append("\t");
                strID.Append(m_iDBID.ToString());
                strID.Append("\t");
                strID.Append(SymID.ToString());
                strID.Append("\t");
                string s;
                if (bShared)
                    s = GetModuleDBItems(string.Format("SymbolID={0}", SymID), "");
                else
                    s = GetDBItems(string.Format("SymbolID={0}", SymID), "");
                strID.Append(s);
                strID.Append("\t");
                SendVoid(string.Format("UPDATEDB={0}", strID.ToString()));
            }
        }
		#endregion // Private Members

		private void SymbolTable_RowChanged(object sender, System.Data.DataRowChangeEventArgs e)
		{
			// IgnoreRowChange suppresses the broadcast, the checks and the notifications for this
			// change.
			if (IgnoreRowChange) return;
			if (IsSharedDataSet(m_DataSet) && m_bEnableUpdate)
			{
				StringBuilder sMsg = new StringBuilder();
				sMsg.Append(m_DataSet.FOwner);
				sMsg.Append("\t");
				sMsg.Append(m_iDBID.ToString());
				sMsg.Append("\t");
				sMsg.Append(ConvertChangeToString(e));
				sMsg.Append("\t");
				SendVoid(string.Format("UPDATESYM={0}", sMsg.ToString()));
			}

			CheckSymbol(e.Row, false);
            // External symbols are refreshed from the global module of the owner on every row
            // event, not only on Change.
            if ((int)e.Row["ScopeID"] == (int)Symbols.Scopes.External
                && !m_DataSet.DisableUpdateCheck)
			{
                bool bPlc;
                string moduleName = GetModuleName(m_DataSet.FOwner, out bPlc);
                UpdateSymbolFromGlobal(e.Row, moduleName, true);
			}

			if (!m_bDisableEvents && m_DataSet.m_sOldName != null &&
				e.Action == DataRowAction.Change)	
			{
				if (m_DataSet.Update || m_bEnableUpdate)
				{
					// Group and name edits become rename notifications. Type, Expression, ScopeID
					// and Comment edits are reported as single-column changes.
					if (m_DataSet.m_sColumn == "GroupID" || m_DataSet.m_sColumn == "Name")//Group or Name changed
					{
						if (!string.IsNullOrEmpty(m_DataSet.m_sOldName))
						{
                            if ((int)e.Row["ScopeID"] != (int)Symbols.Scopes.External)
                            {
                                bool bPlc;
                                string moduleName = GetModuleName(m_DataSet.FOwner, out bPlc);
                                // m_sOldName is saved and restored around UpdateSymbolFromGlobal
                                // so that the rename notification below still gets the name from
                                // before the edit.
                                string sTemp = m_DataSet.m_sOldName;
                                UpdateSymbolFromGlobal(e.Row, moduleName, true);
                                m_DataSet.m_sOldName = sTemp;
                            }
							SymbolNameChangedMessage(e.Row, m_DataSet.m_sOldName);
							if (m_bEnableCloseSymbolsChanged)
							{
								if (m_SymbolChangedEvent != null)
									m_SymbolChangedEvent(0, "\t\t\t");
							}
						}
					}
					else if (m_DataSet.m_sColumn == "Type" || m_DataSet.m_sColumn == "Expression" ||
						m_DataSet.m_sColumn == "ScopeID" || m_DataSet.m_sColumn == "Comment")
					{
						if (m_SymbolChangedEvent != null)
							m_SymbolChangedEvent((int)e.Row["ID"], string.Format("{0}\t{1}\t{2}\t{3}",
								m_DataSet.m_sOldName, m_DataSet.m_sColumn, m_DataSet.m_sOldValue, e.Row[m_DataSet.m_sColumn].ToString()));
						if (m_bEnableCloseSymbolsChanged)
						{
							if (m_SymbolChangedEvent != null)
								m_SymbolChangedEvent(0, "\t\t\t");
						}
					}
				}
			}
		}

		#region Shared Data handling - events, enable(disable) messages etc (for triggering change in all open tables:

		/// <summary>
		/// Only an owner path with a .sfc extension, compared case-insensitively, counts as shared.
		/// A null data set gives false.
		/// </summary>
		public bool IsSharedDataSet(Symbols p_ds)
		{
			if (p_ds != null)
			{
				string sExt = Path.GetExtension(p_ds.FOwner);
				if (String.Compare(sExt, ".sfc", StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			return false;
		}

		public bool EnableCloseSymbolChanged
		{
			get { return m_bEnableCloseSymbolsChanged; }
			// The broadcast carries "True" or "False". Turning the flag on also raises the closing
			// ID-0 event right away.
			set 
			{
				m_bEnableCloseSymbolsChanged = value;
				if (IsSharedDataSet(m_DataSet))
				{
					Trace.WriteLine(string.Format("ENABLECLOSEMSG={0}", value.ToString()));
					SendVoid(string.Format("ENABLECLOSEMSG={0}", value.ToString()));
				}
				if (m_bEnableCloseSymbolsChanged && m_SymbolChangedEvent != null)
					m_SymbolChangedEvent(0, "\t\t\t");
			}
		}

		public bool EnableSharedUpdate
		{
			get { return m_bEnableUpdate; }
			set { m_bEnableUpdate = value; }
		}

		public bool IgnoreMessage
		{
			get { return m_bIgnoreMessage; }
			set { m_bIgnoreMessage = value; }
		}

		/// <summary>
		/// Sends SETUPDATE with the owner and 1 or 0, whether or not the data set is shared or
		/// updates are enabled.
		/// </summary>
		public void SetUpdateSharedTable(bool bEnable)
		{
			StringBuilder sMsg = new StringBuilder();
			sMsg.Append(m_DataSet.FOwner);
			sMsg.Append("\t");

			sMsg.Append(bEnable ? "1" : "0");
			sMsg.Append("\t");
            SendVoid(string.Format("SETUPDATE={0}", sMsg.ToString()));
		}

		/// <summary>
		/// Everything here, including the module symbol check, runs only while m_bEnableUpdate is
		/// set.
		/// </summary>
		private void SharedTableRowChanged(object sender, System.Data.DataRowChangeEventArgs e)
		{
			if (m_bEnableUpdate)
			{
				StringBuilder sMsg = new StringBuilder();
				sMsg.Append(m_mDataSet.FOwner);
				sMsg.Append("\t");
				sMsg.Append(m_iDBID.ToString());
				sMsg.Append("\t");

				sMsg.Append(ConvertChangeToString(e));
				sMsg.Append("\t");
                SendVoid(string.Format("UPDATESYM={0}", sMsg.ToString()));
				if (e.Action == DataRowAction.Change && !m_bIgnoreMessage)
				{
					// A rename is reported only when FullName differs from the module data set's
					// recorded old name. UpdateRefSymbol still runs for every Change.
					if (string.Compare(e.Row["FullName"].ToString(), 
                        m_mDataSet.m_sOldName) != 0)
					{
						if (m_SymbolChangedEvent != null)
							m_SymbolChangedEvent((int)e.Row["ID"], string.Format("{0}\t{1}\t{2}\t{3}",
								m_mDataSet.m_sOldName, "FullName", m_mDataSet.m_sOldName, e.Row["FullName"].ToString()));
						if (m_bEnableCloseSymbolsChanged && m_SymbolChangedEvent != null)
						{
							m_SymbolChangedEvent(0, "\t\t\t");
						}
					}
                    UpdateRefSymbol(m_DataSet, m_mDataSet.m_sOldName, e.Row);
				}


				CheckModuleSymbol(e.Row, false);
			}
		}

		/// <summary>
		/// Produces the action name, the row ID and then every column value, each followed by a
		/// tab. Example: a changed row with ID 5 gives "Change\t5\t" followed by all its values,
		/// including the ID again if ID is one of the columns. DBNull values become empty fields.
		/// </summary>
		private string ConvertChangeToString(System.Data.DataRowChangeEventArgs e)
		{
			StringBuilder sRow = new StringBuilder();
			sRow.Append(e.Action.ToString());
			sRow.Append("\t");
			sRow.Append(e.Row["ID"].ToString());
			sRow.Append("\t");
			foreach (object o in e.Row.ItemArray)
			{
				sRow.Append(o.ToString());
				sRow.Append("\t");
			}
			return sRow.ToString();
		}
		/// <summary>
		/// This mirrors GroupTable_RowChanged for the module data set. Here UpdateRefSymbol runs
		/// before the group check, and nothing runs while m_bEnableUpdate is off.
		/// </summary>
		private void SharedTableGroupRowChanged(object sender, System.Data.DataRowChangeEventArgs e)
		{
			if (m_bEnableUpdate)
			{
				StringBuilder sMsg = new StringBuilder();
				sMsg.Append(m_mDataSet.FOwner);
				sMsg.Append("\t");

				sMsg.Append(ConvertChangeToString(e));
				sMsg.Append("\t");
                SendVoid(string.Format("UPDATEGR={0}", sMsg.ToString()));

                UpdateRefSymbol(m_DataSet, m_mDataSet.m_sOldGroupName, e.Row);

                CheckGroup(e.Row);
                if (!m_bDisableEvents && m_mDataSet.Update && e.Action == DataRowAction.Change &&
                    m_mDataSet.m_sOldGroupName != null)
                {
                    string[] wOldGroups = m_mDataSet.m_sOldGroupName.Split(new char[] { '.' });
                    string[] wNewGroups;
                    //rename symbol as well
                    DataRow[] drs = m_mDataSet.SymbolTable.Select(string.Format("GroupID = {0} AND Deleted = 0", e.Row["ID"].ToString()));
                    if (drs.Length > 0)
                    {
                        m_mDataSet.SetUpdate(false);
                        foreach (DataRow dr in drs)
                        {
                            StringBuilder sb = new StringBuilder();
                            wNewGroups = dr["FullName"].ToString().Split(new char[] { '.' });
                            for (int i = 0; i < wNewGroups.Length; ++i)
                            {
                                if (i < wOldGroups.Length)
                                {
                                    sb.Append(wOldGroups[i]);
                                    sb.Append(".");
                                }
                                else
                                {
                                    sb.Append(wNewGroups[i]);
                                    if (i < wNewGroups.Length - 1)
                                        sb.Append(".");
                                }
                            }
                            SymbolNameChangedMessage(dr, sb.ToString());
                        }
                        m_mDataSet.SetUpdate(true);
                        if (m_bEnableCloseSymbolsChanged && m_SymbolChangedEvent != null)
                            m_SymbolChangedEvent(0, "\t\t\t");
                    }
                }
			}
		}

        /// <summary>
        /// Nothing changes when the symbol ID is not in SymbolTable. Otherwise all of the symbol's
        /// existing DB element rows are removed before the new ones are added.
        /// </summary>
        private void UpdateDB(Symbols pSyms, int SymID, string sItem)
        {
            DataRow dr = pSyms.SymbolTable.FindByID(SymID);
            if (dr == null)
                return;

            string sFilter = string.Format("SymbolID = {0}", SymID.ToString());
            DataRow[] drs = pSyms.DBElementTable.Select(sFilter);

            foreach (DataRow dr1 in drs)
                pSyms.DBElementTable.Rows.Remove(dr1);

            string[] sElements = sItem.Split('\n');
            // iOffs starts at 3 for the first element line and is reset to 0 after the first row
            // is added, so later lines read Name, Index, Format, InitValue and Comment from fields
            // 2, 3, 4, 5 and 6 instead of 5, 6, 7, 8 and 9.
            int iOffs = 3; //if 4 = Operand, if 3 = Element ... insertoperand relation 'has many' so no difference for elements!!!
            int iTemp = -1;
            foreach (string s in sElements)
            {
                string[] s1 = s.Split('\t');
                // Lines with too few tab-separated fields for their offset are skipped, including
                // the empty piece after a trailing newline.
                if (s1.Length > iOffs + 6)//  s1 = ["InsertOperands",	"2",	"LadderBranchGroup",	"2",	"BUCHSTABE2",	"255)",	"comment2"
                {
                    DataRow dr1 = pSyms.DBElementTable.NewRow();
                    dr1["Name"] = s1[iOffs + 2];
                    iTemp = -1;
                    // TryParse writes 0 on failure, so an index that is not numeric is stored as 0
                    // rather than -1.
                    int.TryParse(s1[iOffs + 3], out iTemp);
                    dr1["Index"] = iTemp;
                    dr1["Format"] = s1[iOffs + 4];
                    dr1["Comment"] = s1[iOffs + 6];
                    dr1["InitValue"] = s1[iOffs + 5];
                    dr1["SymbolID"] = SymID;
                    iOffs = 0;
                    pSyms.DBElementTable.Rows.Add(dr1);
                }
            }
        }

		#endregion
	}
}
