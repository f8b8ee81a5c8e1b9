using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Data;

// Database: Symbols

namespace ElveRo.PG5.SymbolDB
{
	public partial class SymbolDataBase : IMessageHandler
	{
		#region Public interface

		/// <summary>
		/// Select rows from symbol's table depending on the specified filter.
		/// Return value - xml of the all rows.
		/// </summary>
		/// <param name="sFilter">Filter.</param>
		/// <param name="sOrder">Sort order.</param>
		public string Select(string sFilter, string sOrder)
		{
			// While adding to a module, the selection runs on the module set instead. That path
			// does not add the Deleted filter.
			if ((m_bAddToModule == true) && (m_mDataSet != null))
			{
				return ModuleSelect(sFilter, sOrder);
			}
			// restore Expressionvalue (is converted to string in view) to number for
			// proper sorting
			if (sOrder.Contains("Expression"))
			{
				CreateSortValue(m_DataSet);
				// Expression is held as text, so a plain sort would put "10" before "9". Sorting
				// on the zero-padded SortValue gives numeric order, and Expression ASC breaks ties
				// between equal values.
				sOrder = sOrder.Replace("Expression", "SortValue") + ", Expression ASC";
			}
			if (sFilter.Length > 0)
			{
				// Deleted rows are hidden unless the caller filters on Deleted itself. An empty
				// filter returns only rows with Deleted = 0.
				if (!sFilter.Contains("Deleted =") && !sFilter.Contains("Deleted=")) sFilter = "(" + sFilter + ") AND Deleted = 0";
			}
			else
			{
				sFilter = "Deleted = 0";
			}

			System.Text.StringBuilder sResult = new System.Text.StringBuilder();

			try
			{
				DataRow[] rows = m_DataSet.SymbolTable.Select(sFilter, sOrder);
				foreach (DataRow row in rows)
				{
					sResult.Append(SymbolRowToString(row));
				}
			}
			catch (Exception e)
			{
				// A bad filter or sort expression is recorded in m_Exceptions and never thrown.
				// The caller gets whatever text was built before the failure, possibly empty.
				m_Exceptions.Add(e);
			}

			return sResult.ToString();
		}

		/// <summary>
		/// Select all symbol rows from the symbol's table with specified SymbolID and return xml of the row.
		/// </summary>
		/// <param name="SymID">SymbolID.</param>
		public string SymbolFromID(int SymID)
		{
			System.Text.StringBuilder sResult = new System.Text.StringBuilder();

			try
			{
				DataRow row = m_DataSet.SymbolTable.FindByID(SymID);
				if (row != null)
				{
					sResult.Append(SymbolRowToString(row));
				}
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
			}

			return sResult.ToString();
		}

		/// <summary>
		/// Get type of symbol with specified SymbolID.
		/// </summary>
		/// <param name="SymID">SymbolID.</param>
		public string SymbolTypeFromID(int SymID)
		{
			try
			{
				DataRow row = m_DataSet.SymbolTable.FindByID(SymID);
				if (row != null)
				{
					return row["Type"].ToString();
				}
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
			}

			return string.Empty;
		}

		/// <summary>
		/// Get the row of the fullname symbol name and dataset.
		/// </summary>
		/// <param name="sName">Symbol name.</param>
		public KeyValuePair<DataRow, Symbols> FindSymbolsFromName(string sName)
		{
			// sName goes into a LIKE pattern, so wildcard characters in it match as patterns.
			string sFilter = string.Format("FullName LIKE '{0}'", sName);
			Symbols[] sSymbols = new Symbols[] { m_DataSet, m_mDataSet, m_gDataSet };
			foreach (Symbols symbol in sSymbols)
			{
				if (symbol != null)
				{
					foreach (DataRow row in symbol.SymbolTable.Select(sFilter))
					{
						// The sets are searched local, then module, then global. The first row of
						// the first set with a match wins.
						return new KeyValuePair<DataRow, Symbols>(row, symbol);
					}
				}
			}

			// When nothing matches, both the row and the set are null.
			return new KeyValuePair<DataRow, Symbols>(null, null);
		}

		/// <summary>
		/// Select rows from global symbol's table depending on the specified filter.
		/// Return value - xml of the all rows.
		/// </summary>
		/// <param name="sFilter">Filter.</param>
		/// <param name="sOrder">Sort order.</param>
		public string GlobalSelect(string sFilter, string sOrder)
		{
			System.Text.StringBuilder sResult = new System.Text.StringBuilder();

			if (m_gDataSet != null)
			{
				// A locked global set yields an empty result rather than waiting.
				if (m_gDataSet.IsLocked()) return string.Empty;
				// restore Expressionvalue (is converted to string in view) to number for
				// proper sorting
				if (sOrder.Contains("Expression"))
				{
					CreateSortValue(m_gDataSet);
					sOrder = sOrder.Replace("Expression", "SortValue");
					sOrder += ", Expression ASC";
				}
				if (sFilter.Length > 0)
				{
					// Only ScopeID 1 rows are returned unless the caller's filter already mentions
					// ScopeID.
					if (!sFilter.Contains("ScopeID")) sFilter += string.Format(" AND ScopeID = {0}", (int)Symbols.Scopes.Public);
				}
				else
				{
					sFilter = string.Format("ScopeID = {0}", (int)Symbols.Scopes.Public);
				}

				try
				{
					DataRow[] rows = m_gDataSet.SymbolTable.Select(sFilter, sOrder);
					foreach (DataRow row in rows)
					{
						sResult.Append(SymbolRowToString(row));
					}
				}
				catch (Exception e)
				{
					m_Exceptions.Add(e);
				}
			}

			return sResult.ToString();
		}

		public string ModuleSelect(string sFilter, string sOrder)
		{
			System.Text.StringBuilder sResult = new System.Text.StringBuilder();
			// restore Expressionvalue (is converted to string in view) to number for
			// proper sorting
			if (sOrder.Contains("Expression"))
			{
				CreateSortValue(m_mDataSet);
				sOrder = sOrder.Replace("Expression", "SortValue");
				sOrder += ", Expression ASC";
			}
			if (m_mDataSet != null)
			{
				// The set stays locked during the select. Exceptions are caught inside, so UnLock
				// is always reached.
				m_mDataSet.Lock("Select");

				try
				{
				  DataRow[] rows = m_mDataSet.SymbolTable.Select(sFilter, sOrder);
				  foreach (DataRow row in rows)
				  {
					sResult.Append(SymbolRowToString(row) );
				  }
				}
				catch (Exception e)
				{
					m_Exceptions.Add(e);
				}

				m_mDataSet.UnLock("Select");
			}
			return sResult.ToString();
		}
		private void CreateSortValue(Symbols pDataSet)
		{
			if (pDataSet != null)
			{
				pDataSet.BeginInit();
				// Updates are switched off and BeginInit is called before SortValue is written for
				// every row, so the tree and list views are not refreshed once per row.
				pDataSet.FUpdate = false; // disable updates else tree/list will be updated
				foreach (DataRow row in pDataSet.SymbolTable.Rows)
				{
					if (row["Expression"] != System.DBNull.Value)
					{
						// Padding to eight digits makes text order match numeric order. For
						// example, 42 becomes "00000042" and 1234 becomes "00001234", so 42 sorts
						// first.
						row["SortValue"] =  ExpressionObject.GetValue((string)(row["Expression"])).ToString("00000000");
					}
					else
					{
						// Rows with no Expression get an empty SortValue, which sorts before any
						// padded number.
						row["SortValue"] = "";  
					}
				}
				// EndInit runs before FUpdate is set back to true, so the bulk write has finished
				// before updates are allowed again.
				pDataSet.EndInit();
				pDataSet.FUpdate = true;
			}
		}
		/// <summary>
		/// Get row with SymbolID, if row not exist in module_dataset then check and return ID symbol in global_dataset.
		/// </summary>
		/// <param name="p_ID">SymbolID.</param>
		public int GetModuleSymbol(int p_ID)
		{
			int iResult = 0;
			DataRow symbol = m_DataSet.SymbolTable.FindByID(p_ID);
	
			if ((symbol != null) && (m_mDataSet != null))
			{
				// Only ScopeID 2 symbols with a non-empty FullName are looked up by name in the
				// module set. The result is 0 when there is no match.
				if ((int)symbol["ScopeID"] == (int)Symbols.Scopes.External && symbol["FullName"] != System.DBNull.Value && symbol["FullName"].ToString().Length > 0)
				{
					DataRow[] rows = m_mDataSet.SymbolTable.Select(string.Format("FullName LIKE '{0}'",symbol["FullName"].ToString()) );
					if (rows.Length > 0) iResult = (int)(rows[0]["ID"]);
				}
			}
			else if ((symbol == null) && (m_mDataSet != null))
			{
				// An ID that is not local but exists in the module set is returned unchanged.
				symbol = m_mDataSet.SymbolTable.FindByID(p_ID);
				
				if (symbol != null)
				{
					return p_ID;
				}
			}
			return iResult;
		}

		/// <summary>
		/// Get row with SymbolID, if row exist in global_dataset and check and return ID symbol.
		/// </summary>
		/// <param name="p_ID">SymbolID.</param>
		public int GetGlobalSymbol(int p_ID)
		{
			int iResult = 0;
			DataRow symbol = m_DataSet.SymbolTable.FindByID(p_ID);
			if (symbol != null)
			{
				if (m_gDataSet != null && (int)symbol["ScopeID"] == (int)Symbols.Scopes.External && symbol["FullName"] != System.DBNull.Value && symbol["FullName"].ToString().Length > 0)
				{
					// The global lookup matches by name and is limited to ScopeID 1. It returns 0
					// when the symbol is not ScopeID 2, has no name, or has no global match.
					DataRow[] rows = m_gDataSet.SymbolTable.Select(string.Format("FullName LIKE '{0}' AND ScopeID = {1}",symbol["FullName"].ToString(),(int)Symbols.Scopes.Public) );

					if (rows.Length > 0) iResult = (int)(rows[0]["ID"]);
				}
			}

			return iResult;
		}

		public string BlockSelect(string sFilter, string sOrder)
		{
			DataRow[] blocks = m_DataSet.SymbolTable.Select(sFilter, sOrder);
			string sResult = "";
			foreach (DataRow dr in blocks)
			{
				sResult += BlockToString(dr);
			}
			return sResult;
		}
		private string BlockToString(DataRow dr)
		{
			// The output is tab-separated, with a ';' in front of the comment field, a line a block.
			return String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t;{5}\n"
				, dr["ID"].ToString()
				, dr["FullName"].ToString()
				, dr["Type"].ToString()
				, dr["ScopeID"].ToString()
				, dr["Expression"].ToString()
				, dr["Comment"].ToString()
				);
		}

		/// <summary>
		/// Set readonly mode to the database. Return true if symbols database was modified.
		/// </summary>
		/// <param name="bReadOnly">Setup readonly mode.</param>
		public bool SetReadOnly(bool bReadOnly)
		{
			// The value returned is the read-only state before the call.
			bool bOldState = m_DataSet.ReadOnly;
			m_DataSet.SetReadOnly(bReadOnly);
			return bOldState;
		}

		public bool IsReadOnly()
		{
			return m_DataSet.ReadOnly;
		}
  
		/// <summary>
		/// Eneble or disable update to database.
		/// </summary>
		/// <param name="bEnable">Eneble (true) or disable (false) update.</param>
		public bool EnableUpdate(bool bEnable)
		{
			bool bOldState = m_DataSet.Update;
			// Disables nest. Each disable adds one to the counter, and each enable removes one but
			// never goes below zero. Updates come back only when the counter reaches zero: two
			// disables need two enables.
			if ((bEnable == true) && (m_iUpdateCounter > 0)) m_iUpdateCounter--;
			else if (bEnable == false) m_iUpdateCounter++;

			if ((bEnable == true) && (m_iUpdateCounter == 0)) m_DataSet.SetUpdate(true);
			else if ((bOldState == true) && (bEnable == false)) m_DataSet.SetUpdate(false);
			return bOldState;
		}

		/// <summary>
		/// Set the format used to convert symbol rows to strings.
		/// </summary>
		/// <param name="sFormat">The format string.</param>
		/// <returns>true if the format was accepted.</returns>
		public bool SetSymbolToStringFormat(string sFormat)
		{
			bool bResult = true;
			string sOldValue = m_StringFormatter;
			m_StringFormatter = sFormat;

			// Each format is tested once by formatting the first row. Formats that pass are
			// cached, and a failing format is undone and false is returned. With an empty table
			// the format is accepted without any test.
			if (m_sFormatter.Contains(m_StringFormatter) == false)
			{
 				try
				{
					DataRow[] rows = m_DataSet.SymbolTable.Select("");
					if (rows.Length > 0)
					{
						SymbolRowToString(rows[0]);
					}
   					m_sFormatter.Add(m_StringFormatter);

				}
				catch (Exception)
				{
					m_StringFormatter = sOldValue;
					bResult = false;
				}
 			}

			return bResult;
		}

		public void SetInitialized()
		{
			System.DateTime dt = DateTime.Now;
			if (m_gDataSet != null) // check for resolving global symbols
			{
				UpdateFromGlobal(true);
			}

			// Error messages raised while checking are collected and sent in one batch when
			// CollectEvents is set back to false.
			CollectEvents = true;
			if (m_DataSet.ReadOnly == false)
			{
				// Tables with 30000 rows or more skip the load-time checks and group checks.
				if (m_DataSet.SymbolTable.Rows.Count < 30000)
				{
					// Each FullName is counted so CheckSymbol can spot duplicate names from this
					// table while fast checking is on. The table is cleared afterwards.
					foreach (DataRow row in m_DataSet.SymbolTable.Rows)
					{
						// old naming
						row["NewSym"] = 0;
						// fill local hash
						if (row["FullName"].ToString().Length > 0)
						{
							if (m_DataSet.m_LocalNames.ContainsKey(row["FullName"].ToString()))
							{
								m_DataSet.m_LocalNames[row["FullName"].ToString()] = (int)m_DataSet.m_LocalNames[row["FullName"].ToString()] + 1;
							}
							else
							{
								m_DataSet.m_LocalNames.Add(row["FullName"].ToString(), 1);
							}
						}
					}
					m_DataSet.m_bFastNameCheck = true;
					foreach (DataRow row in m_DataSet.SymbolTable.Rows)
					{
						CheckSymbol(row, true);
					}
					m_DataSet.m_bFastNameCheck = false;
					m_DataSet.m_LocalNames.Clear();
					CheckGroups();
				}
			}
			CollectEvents = false;

			// Any earlier disables are discarded, and updates are forced on after loading.
			m_iUpdateCounter = 0;
			m_DataSet.SetUpdate(true);

			m_DataSet.SetInited(true);
			SetInitedState(true);

			TimeSpan sp = DateTime.Now - dt;
			iLoadingTime = (int)sp.TotalMilliseconds;
		}

		public void SubscribeEvents(bool state)
		{
			if (state)
			{
				m_DataSet.SymbolTable.RowChanged += new DataRowChangeEventHandler(this.SymbolTable_RowChanged);
				m_DataSet.GroupTable.RowChanged += new DataRowChangeEventHandler(this.GroupTable_RowChanged);

				m_DataSet.SymbolErrorTable.RowChanged += new DataRowChangeEventHandler(this.SymbolErrorTableRowChanged);
				m_DataSet.SymbolErrorTable.RowDeleting += new DataRowChangeEventHandler(this.SymbolErrorTableRowChanged);
				IgnoreRowChange = false;
			}
			else
			{
				// IgnoreRowChange is set before the handlers are removed and cleared only after
				// they are added.
				IgnoreRowChange = true;
				m_DataSet.SymbolTable.RowChanged -= new DataRowChangeEventHandler(this.SymbolTable_RowChanged);
				m_DataSet.GroupTable.RowChanged -= new DataRowChangeEventHandler(this.GroupTable_RowChanged);

				m_DataSet.SymbolErrorTable.RowChanged -= new DataRowChangeEventHandler(this.SymbolErrorTableRowChanged);
				m_DataSet.SymbolErrorTable.RowDeleting -= new DataRowChangeEventHandler(this.SymbolErrorTableRowChanged);
			}
		}
		/// <summary>
		/// initialized ?
		/// </summary>
		/// <returns>true if the state was changed</returns>
		public bool SetInitedState( bool state)
		{
			// Handlers are attached or removed only when the state really changes, so they are
			// never added twice.
			if (_dbinited != state)
			{
				_dbinited = state;
				SubscribeEvents(state);
				return true;
			}
			return false;
		}
		#endregion

		#region sendmessages
		private void OnShowStatusMsgEvent(string ids, bool bError)
		{
			SendToStatusBar(ids, bError);
		}

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <param name="iError">Index error.</param>
		/// <param name="sParam">Parameter.</param>
		/// <returns>Error message.</returns>
		public string GetErrorMessage(int iError, string sParam)
		{
			return string.Format(m_DataSet.m_languageManager.GetMessage(string.Format("@{0}",iError)), sParam);
		}
		/// <summary>
		/// Displays the status message.
		/// </summary>
		/// <param name="ids">Parameter.</param>
		/// <param name="bError">Error state.</param>
		public void SendToStatusBar(string ids,bool bError)
		{
			if (m_ShowStatusMsgEvent != null)
			{
				m_ShowStatusMsgEvent(bError ? "E" : "M" , m_DataSet.m_languageManager.GetMessage(string.Format("@{0}",ids)));
			}
		}
		/// <summary>
		/// Shows the error message.
		/// </summary>
		/// <param name="p_Error">Index error.</param>
		/// <param name="sParam">Parameter.</param>
		/// <param name="p_SymID">SymbolID.</param>
		public void SendErrorMessage(int p_Error,string sParam,int p_SymID)
		{
			if (m_ShowErrorMsgEvent != null)
			{
				string sUnique = p_Error.ToString();
				// get error message
				// sParam string will eventually replace a token in error message
				string sMsg = string.Format(m_DataSet.m_languageManager.GetMessage(string.Format("@{0}",sUnique)), sParam);
				// Error numbers above 6499 set the last field to 1, all others to 0.
				m_ShowErrorMsgEvent(sUnique , string.Format("{2}\t0\t{0}\tName\t{1}\t{3}",sParam,sMsg,p_SymID,p_Error>6499 ? 1:0));
			}

		}
		/// <summary>
		/// Shows the information message.
		/// </summary>
		/// <param name="msgID">Identifier message.</param>
		/// <param name="sParam">Parameter.</param>
		public void SendInfoMessage(string msgID,string sParam)
		{
			if (m_ShowErrorMsgEvent != null)
			{
				// get error message
				// sParam string will eventually replace a token in error message
				string sMsg = string.Format(m_DataSet.m_languageManager.GetMessage(string.Format("@{0}",msgID)), sParam);
				m_ShowErrorMsgEvent("0" , string.Format("{2}\t600\t{0}\tName\t{1}\t{3}",sParam,sMsg,0,2));
			}
		}
		/// <summary>
		/// Removes the information message.
		/// </summary>
		public void RemoveInfoMessage()
		{
			if (m_DeleteErrorMsgEvent != null) m_DeleteErrorMsgEvent("0","0\t600");
		}

		/// <summary>
		/// Shows the error message string.
		/// </summary>
		/// <param name="p_Error">Index error.</param>
		/// <param name="sMsg">The message.</param>
		public void SendErrorMessageString(int p_Error,string sMsg)
		{
			SendErrorMessageString(p_Error, sMsg, false);
		}

		/// <summary>
		/// Shows the error message string.
		/// </summary>
		/// <param name="p_Error">Index error.</param>
		/// <param name="sMsg">The message.</param>
		/// <param name="bDisplay">Show window when it is closed.</param>
		public void SendErrorMessageString(int p_Error, string sMsg, bool bDisplay)
		{
			if (m_ShowErrorMsgEvent != null)
			{
				string sUnique = p_Error.ToString();
				m_ShowErrorMsgEvent(sUnique, string.Format("0\t0\t\t\t{0}\t{1}", sMsg, (bDisplay == true) ? 3 : 0));
				if ((bDisplay == true) && (m_DisplayErrorWnd != null)) m_DisplayErrorWnd();
			}
		}
		#endregion sendmessages

		#region errorchecking
		/// <summary>
		/// Test if database can be saved (no global errors).
		/// </summary>
		public bool CanSave()
		{
			foreach (DataRow dr in m_DataSet.SymbolErrorTable.Rows)
			{
				int iErr = (int)dr["ErrorID"];
				// Any of these error IDs blocks saving.
				if ((iErr == 6000) || (iErr == 6001) || (iErr == 6006) || (iErr == 6007)
					 || (iErr == 6009) || (iErr == 6008))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Test if database contains errors.
		/// </summary>
		public bool HasErrors()
		{
			foreach (DataRow dr in m_DataSet.SymbolErrorTable.Rows)
			{
				int iErr = (int)dr["ErrorID"];
				// only "real" symbol errors (name and expression)
				if ((iErr > 5999) && (iErr < 6045))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Select first error symbol.
		/// </summary>
		public bool SelectFirstSymbolError()
		{
			if (HasErrors() == true)
			{
				return SelectSymbolError((int)m_DataSet.SymbolErrorTable.Rows[0]["ID"]);
			}
			return false;
		}

		/// <summary>
		/// Determines whether [has fatal error] [the specified ID].
		/// </summary>
		/// <param name="ID">Symbol ID.</param>
		/// <returns>
		/// <c>true</c> if [has fatal error] [the specified ID]; otherwise, <c>false</c>.
		/// </returns>
		public bool SymbolHasFatalError(int ID)
		{
			bool bResult = false;

			DataRow[] symbErrors = (this.GetDataSet() as ElveRo.PG5.SymbolDB.Symbols).SymbolErrorTable.Select(string.Format("SymbolID = {0}", ID.ToString()));
			foreach (DataRow dr in symbErrors)
			{
				int iErr = (int)dr["ErrorID"];
				if (iErr == 6001 || iErr == 6006 || iErr == 6007 || iErr == 6004 || iErr == 6005
					|| iErr == 6000	|| iErr == 6009 || iErr == 6027 || iErr == 6008)
				{
					bResult = true;
					break;
				}
			}

			// check parent folders
			DataRow symbol = (this.GetDataSet() as ElveRo.PG5.SymbolDB.Symbols).SymbolTable.FindByID(ID);

			if (symbol != null)
			{
				int iGroupID = (int)symbol["GroupID"];
				// The loop climbs the parent groups until it reaches GroupID -1 or a missing
				// group. Group errors are stored under GROUP_OFFSET + group ID.
				while (iGroupID != -1)
				{
					DataRow row = (this.GetDataSet() as ElveRo.PG5.SymbolDB.Symbols).GroupTable.FindByID(iGroupID);
					if (row == null) break;

					// get errors of group
					symbErrors = (this.GetDataSet() as ElveRo.PG5.SymbolDB.Symbols).SymbolErrorTable.Select(string.Format("SymbolID = {0}", (Symbols.GROUP_OFFSET + iGroupID).ToString()));

					foreach (DataRow dr in symbErrors)
					{
						int iErr = (int)dr["ErrorID"];
						if (iErr == 6001 || iErr == 6006 || iErr == 6007 || iErr == 6004 || iErr == 6005 || iErr == 6000 || iErr == 6009 || iErr == 6027 || iErr == 6008)
						{
							bResult = true;
							// This break leaves only the error loop; the climb through the parents
							// still goes on.
							break;
						}
					}
					iGroupID = (int)row["GroupID"];
				}
			}
			return bResult;
		}

		/// <summary>
		/// Controls the collecting of events.
		/// </summary>
		/// <value>Collect events flag.</value>
		public bool CollectEvents
		{
			get { return m_bCollectEvents; }
			set
			{
				m_bCollectEvents = value;
				if (m_bCollectEvents == false)
				{
					SendCollectedMessages();
				}
			}
		}

		/// <summary>
		/// Send the collected messages.
		/// </summary>
		private void SendCollectedMessages()
		{
			if (m_ShowErrorMsgEvent != null)
			{
				System.Collections.Generic.List<string> matchingErrors = new System.Collections.Generic.List<string>();

				// A collected removal and a collected send whose second field (the error row ID)
				// is the same cancel each other, and neither is sent. A row changed while
				// collecting therefore produces no message.
				foreach (string sEvent in m_msgRemove)
				{
					string[] data = sEvent.Split('\n');
					if (data.Length == 2)
					{
						string match = null;

						string[] line = data[1].Split('\t');
						foreach (string sSend in m_msgSend)
						{
							string[] sendContent = sSend.Split('\n');
							if (sendContent.Length == 2)
							{
								string[] lineContent = sendContent[1].Split('\t');
								if (lineContent.Length > 1 && line.Length > 1 && lineContent[1] == line[1])
								{
									matchingErrors.Add(sEvent);
									match = sSend;
									break;
								}
							}
						}

						if (match != null)
						{
							m_msgSend.Remove(match);
						}
					}
				}

				foreach (string sRemove in matchingErrors)
				{
					if (m_msgRemove.Contains(sRemove))
					{
						m_msgRemove.Remove(sRemove);
					}
				}

				// Removals are sent before new messages.
				foreach (string sEvent in m_msgRemove)
				{
					string[] anEvent = sEvent.Split('\n');
					if (m_DeleteErrorMsgEvent != null) m_DeleteErrorMsgEvent(anEvent[0], anEvent[1]);
				}
				m_msgRemove.Clear();

				foreach (string sEvent in m_msgSend)
				{
					string[] anEvent = sEvent.Split('\n');
					m_ShowErrorMsgEvent(anEvent[0], anEvent[1]);
				}
				m_msgSend.Clear();
			}
		}

		/// <summary>
		/// Symbol error row changed.
		/// </summary>
		private void SymbolErrorTableRowChanged(object sender, System.Data.DataRowChangeEventArgs e)
		{
			if (m_ShowErrorMsgEvent != null)
			{
				string sMsg = CreateMessage(e.Row);
				string sError = e.Row["ErrorID"].ToString();
				if (sMsg.Length > 0)
				{
					if (e.Action == System.Data.DataRowAction.Add)
					{
						if (m_bCollectEvents == true)
						{
							m_msgSend.Add(string.Format("{0}\n{1}", sError, sMsg));
						}
						else
						{
							m_ShowErrorMsgEvent(sError, sMsg);
						}
					}
					else if (e.Action == System.Data.DataRowAction.Change)
					{
						if (m_bCollectEvents == true)
						{
							// A change is sent as a removal followed by a fresh send of the same
							// text.
							m_msgRemove.Add(string.Format("{0}\n{1}", sError, sMsg));
						}
						else
						{
							if (m_DeleteErrorMsgEvent != null) m_DeleteErrorMsgEvent(sError, sMsg);
						}

						if (m_bCollectEvents == true)
						{
							m_msgSend.Add(string.Format("{0}\n{1}", sError, sMsg));
						}
						else
						{
							m_ShowErrorMsgEvent(sError, sMsg);
						}
					}
					else if (e.Action == System.Data.DataRowAction.Delete)
					{
						if (m_bCollectEvents == true)
						{
							string sToRemove = string.Format("{0}\n{1}", sError, sMsg);
							// Deleting a row whose add is still waiting just drops the waiting
							// send.
							if (m_msgSend.Contains(sToRemove))
							{
								m_msgSend.Remove(sToRemove);
							}
							else
							{
								m_msgRemove.Add(sToRemove);
							}
						}
						else
						{
							if (m_DeleteErrorMsgEvent != null) m_DeleteErrorMsgEvent(sError, sMsg);
						}
					}
				}
			}
		}
		#endregion errorchecking

		#region SymbolError


		private string CreateMessage(DataRow p_error)
		{
			DataRow symbol;
			bool bGroup = false;
			// first find the symbol
			if ((int)p_error["SymbolID"] >= Symbols.GROUP_OFFSET)
			{
				bGroup = true;
				symbol = ((Symbols)p_error.Table.DataSet).GroupTable.FindByID((int)p_error["SymbolID"] - Symbols.GROUP_OFFSET);
			}
			else
			{
				symbol = ((Symbols)p_error.Table.DataSet).SymbolTable.FindByID((int)p_error["SymbolID"]);
			}

			string msgdisp = "";
			if (symbol != null)
			{
				msgdisp = symbol["FullName"].ToString();
				if (msgdisp.Length == 0 && bGroup == false)
				{
					msgdisp = string.Format("{0} {1}",symbol["Type"].ToString(),symbol["Expression"].ToString());
				}

				// get message id
				string sMessage = m_DataSet.m_languageManager.GetMessage(string.Format("@{0}",p_error["ErrorID"].ToString()));
				// When the message lookup gives back the bare error number, there is no text for
				// it, so "{0}" is used and the raw ErrorMessage is shown.
				if (string.Compare(sMessage, p_error["ErrorID"].ToString(), StringComparison.OrdinalIgnoreCase) == 0)
				{
					sMessage = "{0}";
				}

				// format it with message to display
				string sStatMsg = string.Format(sMessage,p_error["ErrorMessage"].ToString());

				// format with error row
				return string.Format("{0}\t{4}\t{1}\tSymbol Editor\t{3}"
					, (int)p_error["SymbolID"] ,msgdisp ,  p_error["ColName"].ToString(),sStatMsg,p_error["ID"]) ;
			}
			else if ((int)p_error["SymbolID"] == 0)
			{
				// SymbolID 0 means the error belongs to no symbol, so ErrorMessage is shown
				// unformatted.
				return string.Format("{0}\t{4}\t{1}\tSymbol Editor\t{3}"
					, (int)p_error["SymbolID"] ,msgdisp,  p_error["ColName"].ToString(), p_error["ErrorMessage"].ToString(),p_error["ID"]) ;
			}
			// symbol is not found
			// get description
			string sSFMsg = m_DataSet.m_languageManager.GetMessage(string.Format("@{0}",p_error["ErrorID"].ToString()));
			string sFrmMsg = string.Format(sSFMsg,p_error["ErrorMessage"].ToString());
			// then build message
			sSFMsg = m_DataSet.m_languageManager.GetMessage(string.Format("@{0}",6031));

			sFrmMsg = string.Format(sSFMsg,sFrmMsg);
			return string.Format("{0}\t{4}\t{1}\tSymbol Editor\t{3}", 0, "" , p_error["ColName"].ToString(),  sFrmMsg,6031) ;
		}


		/// <summary>
		/// Shows the symbol errors.
		/// </summary>
		public void ShowSymbolErrors()
		{
			StringBuilder sID = new StringBuilder();
			StringBuilder sMsg = new StringBuilder();

			foreach (DataRow dr in m_DataSet.SymbolErrorTable.Rows)
			{
				sID.Append(dr["ErrorID"].ToString());
				sID.Append("\t");
				sMsg.Append(CreateMessage(dr));
				sMsg.Append("\n");
			}

			if (m_mDataSet != null)
			{
				foreach (DataRow dr in m_mDataSet.SymbolErrorTable.Rows)
				{
					sID.Append(dr["ErrorID"].ToString());
					sID.Append("\t");
					sMsg.Append(CreateMessage(dr));
					sMsg.Append("\n");
				}
			}
			if (sID.Length > 0)
			{
				sID.Remove(sID.Length - 1, 1);
				if (m_ShowErrorMsgEvent != null) m_ShowErrorMsgEvent(sID.ToString(), sMsg.ToString());
			}
		}


		/// <summary>
		/// Adds the symbol error.
		/// </summary>
		/// <param name="p_SymbolID">Symbol ID.</param>
		/// <param name="p_sColumn">Symbol column.</param>
		/// <param name="p_sMsg">Message.</param>
		/// <param name="p_ErrorID">Index error.</param>
		public void AddSymbolError(int p_SymbolID, string p_sColumn, string p_sMsg, int p_ErrorID)
		{
			m_DataSet.FillSymErrorTable(p_SymbolID, p_sColumn, p_sMsg.Trim(), p_ErrorID,false);

		}

		/// <summary>
		/// Loads the symbol errors.
		/// </summary>
		public bool LoadSymbolErrors()
		{
			if (m_DataSet != null && m_DataSet.m_sDevice.Length>0)
			{

				ElveRo.PG5.Build.SasmErrorFile sasmFile = new ElveRo.PG5.Build.SasmErrorFile();
				if (sasmFile.Read(m_DataSet.m_sDevice, System.IO.Path.GetFileNameWithoutExtension(m_DataSet.FOwner),true))
				{
					for (int i = 0; i < sasmFile.NumErrors; i++)
					{
						ElveRo.PG5.Build.SasmErrorFile.ErrItem err = sasmFile.GetAt(i);
						// only check self symbols
						string[] sParts = err.sMsg.Split(new char[] { ':' });
						if (sParts.Length > 2)
						{
							string sName = sParts[2].Trim();
							// search symbol
							if (sName.StartsWith("'"))
							{
								int j = 1;
								while (j < sName.Length && sName[j] != '\'')
								{
									j++;
								}
								if (j < sName.Length)
								{
									// 6022 is kept when the text has neither prefix. A number that
									// fails to parse leaves 0, because TryParse sets its output on
									// failure.
									int intError = 6022;
									if (sParts[0].StartsWith("Error "))
									{
										int.TryParse(sParts[0].Substring(6), out intError);
									}
									else if (sParts[0].StartsWith("Warning "))
									{
										int.TryParse(sParts[0].Substring(8), out intError);
									}
									// Only the first symbol with that name gets the error.
									DataRow[] syms = m_DataSet.SymbolTable.Select(String.Format("FullName Like '{0}'", sName.Substring(1, j - 1)));
									if (syms.Length > 0)
									{
										m_DataSet.FillSymErrorTable((int)syms[0]["ID"], "Name", sName, intError, false);
									}
								}
							}
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Deletes all external symbol errors.
		/// </summary>
		public void ClearExternalErrors()
		{
			DataRow[] rows = m_DataSet.SymbolErrorTable.Select("Internal = False");
			foreach (DataRow dataRow in rows)
			{
				m_DataSet.SymbolErrorTable.Rows.Remove(dataRow);
			}
		}


		/// <summary>
		/// Symbols the selected handler.
		/// </summary>
		/// <param name="ID">Symbol ID.</param>
		public void SymbolSelectedHandler(int ID)
		{
			if (SymbolSelectedEvent != null)
			{
				SymbolSelectedEvent(ID, 0);
			}
		}

		/// <summary>
		/// Select symbol error row.
		/// </summary>
		/// <param name="p_ErrorID">Index error symbol.</param>
		public bool SelectSymbolError(int p_ErrorID)
		{
			bool bResult = false;
			try
			{
				// The main set's errors come first, as in ShowSymbolErrors, then the module set's.
				Symbols dataSet = m_DataSet;
				DataRow[] syms = dataSet.SymbolErrorTable.Select(string.Format("ID = {0}", p_ErrorID.ToString()));
				if (syms.Length == 0 && m_mDataSet != null)
				{
					dataSet = m_mDataSet;
					syms = dataSet.SymbolErrorTable.Select(string.Format("ID = {0}", p_ErrorID.ToString()));
				}
				if (syms.Length > 0)
				{
					bResult = true;
					if ((int)syms[0]["ErrorID"] == 6021)
					{
						// special case hidden folders and symbols 
						// 1) make folders and symbols visible
						// 2) handle error again
						DataRow symbol = dataSet.SymbolTable.FindByID((int)syms[0]["SymbolID"]);

						if (symbol != null)
						{
							System.Collections.ArrayList Folders = new System.Collections.ArrayList();
							int iGroupID = (int)symbol["GroupID"];
							// Deleted parent folders are collected up to the first one that is not
							// deleted, outermost first. They are then shown again together with
							// the symbol, and the 6021 error is removed.
							while (iGroupID != -1)
							{
								DataRow row = dataSet.GroupTable.FindByID(iGroupID);
								if (row != null)
								{
									if ((int)row["Deleted"] == 1)
									{
										Folders.Insert(0, row);
										iGroupID = (int)row["GroupID"];
									}
									else iGroupID = -1;
								}
								else iGroupID = -1;
							}
							foreach (DataRow row in Folders)
							{
								row["Deleted"] = 0;
							}

							symbol["Deleted"] = 0;

							dataSet.SymbolErrorTable.Rows.Remove(syms[0]);
						}
					}
					else if (m_SelectSymbolEvent != null)
					{
						m_SelectSymbolEvent((int)syms[0]["SymbolID"], 0);
					}
				}
			}
			catch( Exception )
			{}
			return bResult;
		}

		/// <summary>
		/// Get symbol error symbol by ID symbol.
		/// </summary>
		public int GetSymbolError(int p_ID)
		{
			// An ID of -1 asks for the first error of any symbol. The result is -1 when there are
			// no errors.
			if (p_ID == -1) // first error
			{
				if (m_DataSet.SymbolErrorTable.Rows.Count > 0)
				{
					return (int)m_DataSet.SymbolErrorTable.Rows[0]["ID"];
				}
				else
				{
					return -1;
				}
			}
			DataRow[] syms = m_DataSet.SymbolErrorTable.Select(string.Format("SymbolID = {0}", p_ID.ToString()));
			if (syms.Length > 0)
			{
				return (int)syms[0]["ID"];
			}
			return -1;
		}
		#endregion

		#region filechangedlisteners
		/// <summary>
		/// Check if SymbolDataBase is modified
		/// </summary>
		public bool IsModified()
		{
			// if database or error messages modified
			return (m_DataSet.Modified || m_bModified);
		}

		public bool DisableModifyEvent
		{
			get
			{
				return m_bDisableModifyEvent;
			}
			set
			{
				m_bDisableModifyEvent = value;
			}
		}
		public void HireModifiedEvent()
		{
			// Both arguments carry the current flag.
			if (m_DataSet.Modified && m_ModifiedEvent != null) m_ModifiedEvent(m_bModified, m_bModified);
		}
		/// <summary>
		/// Change modify flag.
		/// </summary>
		/// <param name="bState">The modify state.</param>
		/// <returns>
		/// Previous state of database.
		/// </returns>
		public bool SetModified(bool bState)
		{
			bool bOldState = m_bModified;
			if (m_bModified != bState)
			{
				m_bModified = bState;
				// The data set's flag is kept equal to this one. The event is not raised while
				// DisableModifyEvent is true.
				if (m_DataSet.Modified != m_bModified) m_DataSet.Modified = m_bModified;
				if ((bOldState != m_bModified) && m_ModifiedEvent != null && !m_bDisableModifyEvent) m_ModifiedEvent(m_bModified, bOldState);
			}
			return bOldState;
		}

		/// <summary>
		/// Get symbol count.
		/// </summary>
		public int GetSymbolCount()
		{
			DataRow[] list = m_DataSet.SymbolTable.Select("Deleted = 0");
			return list.Length;
		}
		#endregion
		#region groups
		public string GetGroupList()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();

			if (m_DataSet != null)
			{
				foreach (DataRow row in m_DataSet.GroupTable)
				{
					if (builder.Length > 0) builder.Append(" ");
					builder.Append((string)row["FullName"]);
				}
			}
			return builder.ToString();
		}
		public void CheckGroups()
		{
			m_DataSet.CheckGroups();
		}
		#endregion
		// cross reference stuff
		#region xref
		/// <summary>
		/// Adds a reference to the xref table.
		/// A new reference row is added with unique ID and marked as "new" for the project manager.
		/// @param pRef is the reference to add in the same format
		/// delivered by GetReference()
		/// returns the ID of new row if successful -1 on Error
		/// </summary>
		/// <param name="pRef">The reference.</param>
		public int AddReference(string pRef)
		{
			return AddToTable(m_DataSet.XRefTable, pRef);
		}

		/// <summary>
		/// Gets the reference.
		/// </summary>
		/// <param name="pFilter">The filter.</param>
		/// <param name="pSort">The sort.</param>
		public string GetReference(string pFilter, string pSort)
		{
			string sResult = "";

			try
			{
				DataRow[] rows = m_DataSet.XRefTable.Select(pFilter, pSort);
				foreach (DataRow row in rows)
				{
					sResult += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\n"
					, row["ID"].ToString()
					, row["SymbolID"].ToString()
					, row["BlockID"].ToString()
					, row["Position"].ToString()
					, row["Source"].ToString()
					, row["Direction"].ToString()
					, row["Usage"].ToString()
				);
				}
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
			}
			return sResult;
		}

		public int GetReferenceCount(string pFilter)
		{
			// -1 is returned only when Select throws.
			int iResult = -1;

			try
			{
				DataRow[] rows = m_DataSet.XRefTable.Select(pFilter);

				if (rows == null) return 0;
				 
				return rows.Length;						
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
			}

			return iResult;
		}
		/// <summary>
		/// Updates the reference table.
		/// Will look for all rows that match @c pWhere, multiple rows could be concerned by
		/// such an update. Example: "SymbolID=f(addr,datatask)=17" could match several rows and update them all.
		/// If no row is found, call AddReference()
		/// @param pWhere : What to look for in the reference table
		/// @param pSet : What to update
		/// @return It returns the number of rows affected (could be 0 if @c pWhere not found) or -1 on error
		/// </summary>
		/// <param name="pWhere">The p where.</param>
		/// <param name="pSet">The p set.</param>
		public int UpdateReference(string pWhere, string pSet)
		{
			return UpdateTable(m_DataSet.XRefTable, pWhere, pSet);
		}

		/// <summary>
		/// Delete all unreferenced symbols.
		/// </summary>
		/// <returns>Number deleted symbols.</returns>
		public int DeleteUnreferencedSymbols()
		{
			System.Collections.Generic.List<DataRow> toDelete = new System.Collections.Generic.List<DataRow>();

			// check symbols
			foreach (DataRow symbol in m_DataSet.SymbolTable.Rows)
			{
				// Rows with ScopeID 1 are kept. Rows are marked Deleted = 1 rather than removed,
				// so the count also includes rows that were already marked.
				if ((int)symbol["ScopeID"] != (int)Symbols.Scopes.Public && GetReferenceCount(string.Format("SymbolID = {0}", symbol["ID"])) == 0)
				{
					// add symbol to delete all errors in this symbol
					toDelete.Add(symbol);
				}
			}

			for (int i = 0; i < toDelete.Count; i++)
			{
				toDelete[i]["Deleted"] = 1;
			}

			return toDelete.Count;
		}
		/// <summary>
		/// Delete all unreferenced symbols of any scope.
		/// </summary>
		/// <returns>Number deleted symbols.</returns>
		public int DeleteAllUnreferencedSymbols()
		{
			System.Collections.Generic.List<DataRow> toDelete = new System.Collections.Generic.List<DataRow>();

			// check symbols
			foreach (DataRow symbol in m_DataSet.SymbolTable.Rows)
			{
				if (GetReferenceCount(string.Format("SymbolID = {0}", symbol["ID"])) == 0)
				{
					// add symbol to delete all errors in this symbol
					toDelete.Add(symbol);
				}
			}

			// The update check is switched off only while the rows are being marked.
			m_DataSet.DisableUpdateCheck = true;

			for (int i = 0; i < toDelete.Count; i++)
			{
				toDelete[i]["Deleted"] = 1;
			}

			m_DataSet.DisableUpdateCheck = false;

			return toDelete.Count;
		}

		/// <summary>
		/// Delete reference.
		/// </summary>
		public int DeleteReference(string pWhere, bool bFirst)
		{
			return DeleteFromTable(m_DataSet.XRefTable, pWhere, bFirst);
		}
		#endregion

		#region datatable functions
		//// generic table access functions
		// AddToTable should not accept column "ID" , the function itself provides unique id accordingly
		/// <summary>
		/// Adds to table.
		/// </summary>
		/// <param name="dt">The object dt.</param>
		/// <param name="pItems">The object p items.</param>
		public int AddToTable(DataTable dt, string pItems)
		{
			int iRow = -1;
			DataRow newrow = dt.NewRow();
			try
			{
				// iterate the arguments
				char[] splitter = { '=', ';' };
				bool bName = true;
				string sName = "";
				// The input has the form "Name=Value;Name=Value" and is split on both '=' and ';'
				// in turn. For example, "SymbolID=17;Usage=2" sets two columns. A value that
				// contains '=' or ';' shifts every pair after it.
				string[] sPairs = pItems.Split(splitter);
				foreach (string sPair in sPairs)
				{
					if (bName) sName = sPair.Trim(); else
					{
						string sValue = sPair.Trim();
						if (dt.Columns.IndexOf(sName) == -1)
						{
							throw(new Exception(string.Format("Invalid Column name : {0}",sName)));
						}
						SetRowField(m_DataSet, dt, ref newrow, sValue, sName);
					}
					bName = !bName; 
				}
				// In a table with a SymbolID, the new row is added only when that symbol exists, so
				// the items must set SymbolID.
				if (!dt.Columns.Contains("SymbolID") || m_DataSet.SymbolTable.Rows.Find((int)newrow["SymbolID"]) != null)
				{
					dt.Rows.Add(newrow);
					iRow = (int)newrow["ID"];
				}
				else throw(new Exception(string.Format("Symbol ID not exists : {0}",newrow["SymbolID"].ToString())));
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
				// On failure the result is minus the number of recorded exceptions, for example
				// -3, so every error result is negative.
				iRow = -1 * m_Exceptions.Count;
			}
			return iRow;
		}
		#endregion
	}
}
