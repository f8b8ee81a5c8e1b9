/*
 * Keeps a symbol database's main and module datasets in step with tab-separated change messages
 * from other instances, and refreshes symbol addresses and values from a global dataset and from
 * assembler output. Incoming messages are routed by the owner field to the main or module dataset,
 * and symbol and group rows are rewritten column by column while dataset events and updates are
 * switched off. Renames are raised through the symbol-changed event and carried over to
 * referencing rows and groups. The global refresh builds name lookups in m_globSearch and
 * m_globSearchID that stay valid only while m_sfileSearch names the same module, so
 * ClearUpdateCache must run before a full pass. The remaining members open the module and symbol
 * datasets, attach change handlers, copy addresses from a compiled data list, and rewrite names,
 * expressions and comments for an index value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace ElveRo.PG5.SymbolDB
{
	public partial class SymbolDataBase : IMessageHandler
	{
		#region Shared I/O handling

        /// <summary>
        /// Applies a shared update to a symbol row that already exists in the main or module
        /// dataset, passing the whole message on to UpdateDB. Field 0 of the message is the owner,
        /// field 1 the sending database ID and field 2 the row ID, and at least five fields are
        /// needed. Messages that carry this instance's own ID, name an owner matching neither
        /// dataset, have a non-numeric ID or refer to a missing row are ignored, so this path never
        /// inserts rows.
        /// </summary>
        private void SharedTableUpdateDB(string p_sUpdate)
        {
            string[] sItems = p_sUpdate.Split(new char[] { '\t' });
            string sOwner;
            int iID;

            if (sItems.Length > 4)
            {
                if (string.Compare(sItems[1], this.m_iDBID.ToString(), StringComparison.OrdinalIgnoreCase) != 0)   // exclude own messages
                {
                    sOwner = sItems[0];
                    // The main dataset is tried first. The module dataset is tried only when the
                    // owner differs, and it may be null before a module has been opened.
                    if (string.Compare(this.m_DataSet.FOwner, sOwner, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (int.TryParse(sItems[2], out iID))
                        {
                            System.Data.DataRow dr = this.m_DataSet.SymbolTable.FindByID(iID);
                            if (dr != null)
                            {
                                this.UpdateDB(this.m_DataSet, iID, p_sUpdate);
                            }
                        }
                    }
                    else
                    {
                        if (this.m_mDataSet != null && string.Compare(this.m_mDataSet.FOwner, sOwner, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (int.TryParse(sItems[2], out iID))
                            {
                                System.Data.DataRow dr = this.m_mDataSet.SymbolTable.FindByID(iID);
                                if (dr != null)
                                {
                                    this.UpdateDB(this.m_mDataSet, iID, p_sUpdate);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SharedTableUpdateSymbol(string p_sUpdate)
        {
            SharedUpdateSymbolHandler(p_sUpdate);
        }

        /// <summary>
        /// Handles a shared symbol message whose row ID sits in field 3, not in field 2 as in
        /// SharedTableUpdateDB. Unlike that method, a row that does not exist yet is created by
        /// UpdateSharedSymbol. The row is then re-checked with CheckSymbol for the main dataset or
        /// with CheckModuleSymbol for the module dataset.
        /// </summary>
        private void SharedUpdateSymbolHandler(string p_sUpdate)
        {
            string[] sItems = p_sUpdate.Split(new char[] { '\t' });
            string sOwner;
            int iID;

            if (sItems.Length > 4)
            {
                if (string.Compare(sItems[1], this.m_iDBID.ToString(), StringComparison.OrdinalIgnoreCase) != 0)   // exclude own messages
                {
                    sOwner = sItems[0];
                    if (string.Compare(this.m_DataSet.FOwner, sOwner, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (int.TryParse(sItems[3], out iID))
                        {
                            UpdateSharedSymbol(this.m_DataSet, iID, sItems);
                            // The row is looked up again after the update because
                            // UpdateSharedSymbol may have added it as a new row.
                            System.Data.DataRow drCheck = this.m_DataSet.SymbolTable.FindByID(iID);
                            if (drCheck != null)
                            {
                                CheckSymbol(drCheck, true);
                            }
                        }
                    }
                    else
                    {
                        if (this.m_mDataSet != null && string.Compare(this.m_mDataSet.FOwner, sOwner, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (int.TryParse(sItems[3], out iID))
                            {
                                UpdateSharedSymbol(this.m_mDataSet, iID, sItems);
                                System.Data.DataRow drCheck = this.m_mDataSet.SymbolTable.FindByID(iID);
                                if (drCheck != null)
                                {
                                    CheckModuleSymbol(drCheck, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the values of a shared message into one symbol row, inserting a new row when p_ID
        /// is not found. Column j takes message field j+4, so with seven fields only columns 0 to 2
        /// are touched, and columns beyond the end of the message keep their values. Only values
        /// whose text differs are written, and the finally blocks restore events, updates and
        /// m_bEnableUpdate even if SetValue throws.
        /// </summary>
        private void UpdateSharedSymbol(Symbols p_db, int p_ID, string[] p_sItems)
        {
            string sColumnName;
            string sOldName;
            System.Data.DataRow drUpdate;

            string sItem = p_sItems[2];
            drUpdate = p_db.SymbolTable.FindByID(p_ID);
            if  (drUpdate != null)
            {
                p_db.EnableEvents(false);
                p_db.SetUpdate(false);
                this.m_bEnableUpdate = false;                    
                // The old FullName is captured before any column is written, because it is needed
                // afterwards both to update referencing rows and to detect and report a rename.
                sOldName = drUpdate["FullName"].ToString();
                p_db.m_sOldName = sOldName;
                try
                {
                    for (int j = 0; j < p_db.SymbolTable.Columns.Count; ++j)
                    {
                        if (j + 4 < p_sItems.Length)
                        {
                            if (drUpdate[j].ToString() != p_sItems[j + 4])
                            {
                                sColumnName = p_db.SymbolTable.Columns[j].ColumnName;
                                try
                                {
                                    // The column name and the old value are stored on the dataset
                                    // just before each SetValue call, so they always describe the
                                    // column that is currently being written.
                                    p_db.m_sColumn    = sColumnName;
                                    p_db.m_sOldValue  = drUpdate[j].ToString();

                                    p_db.SetValue(drUpdate, sColumnName, p_sItems[j + 4]);
                                }
                                catch (Exception e)
                                {
                                    // A failure while writing FullName is swallowed and the loop
                                    // goes on with the next column. Failures on any other column
                                    // are rethrown, but the finally block still runs and restores
                                    // events and flags.
                                    if (sColumnName != "FullName")
                                    {
                                        throw e;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // When the update went into the module dataset, main-dataset rows named after
                    // the old name receive the module row's Type, FullName, Address, Expression,
                    // Tags, Comment and FormattedValue.
                    if (p_db != this.m_DataSet)
                    {
                        UpdateRefSymbol(this.m_DataSet, sOldName, drUpdate);
                    }
                    if (string.Compare(drUpdate["FullName"].ToString(), sOldName) != 0)
                    {
                        // A row that had no FullName before is reported under "Type Expression"
                        // instead. For example, Type "R" and Expression "100" give "R 100"; if
                        // either of them is empty, no rename is reported.
                        if (string.IsNullOrEmpty(sOldName))
                        {
                            if (drUpdate["Type"].ToString().Length > 0 && drUpdate["Expression"].ToString().Length > 0)
                            {
                                sOldName = string.Format("{0} {1}", drUpdate["Type"], drUpdate["Expression"]);
                            }
                        }
                        if (!string.IsNullOrEmpty(sOldName))
                        {
                            // The rename message has four tab-separated parts: the old name, the
                            // column name "FullName", the old name again as the old value, and the
                            // new name. The empty "\t\t\t" message with ID 0 follows only when
                            // m_bEnableCloseSymbolsChanged is set.
                            if (this.m_SymbolChangedEvent != null) this.m_SymbolChangedEvent(p_ID, string.Format("{0}\t{1}\t{2}\t{3}", sOldName, "FullName", sOldName, drUpdate["FullName"].ToString()));
                            if (this.m_bEnableCloseSymbolsChanged && this.m_SymbolChangedEvent != null)
                            {
                                this.m_SymbolChangedEvent(0, "\t\t\t");
                            }
                        }
                    }
                    p_db.EnableEvents(true);
                    p_db.SetUpdate(true);
                    this.m_bEnableUpdate = true;
                    // The dataset is marked modified in both branches, even when no column
                    // actually changed.
                    p_db.Modified = true;
                }
            }
            else
            {
                p_db.EnableEvents(false);
                p_db.SetUpdate(false);
                this.m_bEnableUpdate = false;
                try
                {
                    // The new row is filled with the same j+4 field mapping and is added to the
                    // table only after every column is set. If SetValue throws here, the row is
                    // never added.
                    drUpdate = p_db.SymbolTable.NewRow();
                    for (int j = 0; j < p_db.SymbolTable.Columns.Count; ++j)
                    {
                        if (j + 4 < p_sItems.Length)
                        {
                            if (drUpdate[j].ToString() != p_sItems[j + 4])
                            {
                                sColumnName = p_db.SymbolTable.Columns[j].ColumnName;
                                p_db.SetValue(drUpdate, sColumnName, p_sItems[j + 4]);
                            }
                        }
                    }
                    p_db.SymbolTable.Rows.Add(drUpdate);
                }
                finally
                {
                    p_db.EnableEvents(true);
                    p_db.SetUpdate(true);
                    this.m_bEnableUpdate = true;
                    p_db.Modified = true;
                }
            }
        }

        /// <summary>
        /// Carries a changed symbol or group over to rows of p_DataSet that refer to its old name.
        /// For a symbol row, every symbol whose FullName matches p_sOldName receives the extension
        /// fields of p_dr, and a null or empty old name does nothing. For a renamed group row, the
        /// symbols and child groups of the old group move to the group with the new name, which is
        /// created when missing, and the old group is then passed to DeleteEmptyGroup.
        /// </summary>
        private void UpdateRefSymbol(Symbols p_DataSet, string p_sOldName, System.Data.DataRow p_dr)
        {

            if  (p_dr != null)
            {
                System.Data.DataRow[] drsFound;
                System.Data.DataRow drGroup;
                System.Data.DataRow[] drsGroup;
                int iGroupID;
                System.Data.DataRow[] drsNewGroups;
                if (p_dr is Symbols.SymbolTableRow)
                {
                    if (p_sOldName != null)
                    {
                        if (p_sOldName.Length == 0)
                        {
                            return;
                        }
                        // Single quotes are doubled so the name stays one literal inside the
                        // Select filter string; for example Lamp'1 becomes 'Lamp''1'.
                        drsFound  = p_DataSet.SymbolTable.Select(string.Format("FullName LIKE '{0}'", p_sOldName.Replace("'", "''")));
                        foreach (System.Data.DataRow dr in drsFound)
                        {
                            SetExtnFields(dr, p_dr);
                        }
                        return;
                    }
                }
                else
                {
                    // This comparison is case-sensitive, so a change in letter case alone also
                    // counts as a rename.
                    if (string.Compare(p_sOldName, p_dr["FullName"].ToString()) != 0)
                    {
                        drsFound  = p_DataSet.GroupTable.Select(string.Format("FullName LIKE '{0}'", (p_sOldName ?? "").Replace("'", "''")));
                        drGroup = null;
                        if (drsFound.Length > 0)
                        {
                            // Only the first group that matches the old name is used; any later
                            // matches are ignored.
                            drGroup = drsFound[0];
                        }
                        if (drGroup != null)
                        {
                            drsGroup = p_DataSet.SymbolTable.Select(string.Format("GroupID = {0}", drGroup["ID"]));
                            // When the old group holds no symbols, nothing is moved and the old
                            // group is not deleted, even if it has child groups.
                            if (drsGroup.Length > 0)
                            {
                                iGroupID = 0;
                                drsNewGroups = p_DataSet.GroupTable.Select(string.Format("FullName LIKE '{0}'", p_dr["FullName"].ToString().Replace("'", "''")));
                                if (drsNewGroups.Length > 0)
                                {
                                    iGroupID = (int) drsNewGroups[0]["ID"];
                                }
                                else
                                {
                                    // A missing target group is created in the main dataset
                                    // through AddGroupI, and the ID it returns becomes the new
                                    // GroupID.
                                    iGroupID = this.m_DataSet.AddGroupI(p_dr["FullName"].ToString(),
                                        "",
                                        -1, 
                                        false, 
                                        false, 
                                        false,
                                        true);
                                }

                                foreach (System.Data.DataRow dr in drsGroup)
                                {
                                    dr["GroupID"] = iGroupID;

                                }
                                // Child groups point to their parent through GroupID as well, so
                                // they are moved to the new group together with the symbols.
                                drsGroup = p_DataSet.GroupTable.Select(string.Format("GroupID = {0}", drGroup["ID"]));
                                foreach (System.Data.DataRow dr in drsGroup )
                                {
                                    dr["GroupID"] = iGroupID;

                                }
                                // iGroupID is reused to hold the old group's ID for
                                // DeleteEmptyGroup once all moves are done.
                                iGroupID = (int) drGroup["ID"];
                                DeleteEmptyGroup(iGroupID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies a shared group message into one group row, inserting a new row when p_ID is not
        /// found. Column j takes field j+3, one header field fewer than for symbols, and only
        /// differing values are written while events and updates are off. When the group's FullName
        /// changes, each non-deleted symbol of the group is passed to SymbolNameChangedMessage. If
        /// m_bEnableCloseSymbolsChanged is set, a closing empty symbol-changed event follows.
        /// </summary>
        private void UpdateSharedGroup(Symbols p_db, int p_ID, string[] p_sItems)
        {
            string sColumnName;
            string sOldName;
            string[] stNameComponents;
            string[] stOldComponents;
            System.Data.DataRow[] drsChildSymbols;
            System.Text.StringBuilder sb;

            string sItem = p_sItems[1];
            System.Data.DataRow drUpdate = p_db.GroupTable.FindByID(p_ID);
            if  (drUpdate != null)
            {
                sOldName = drUpdate["FullName"].ToString();
                p_db.EnableEvents(false);
                p_db.SetUpdate(false);
                this.m_bEnableUpdate = false;
                try
                {
                    for (int j = 0; j < p_db.GroupTable.Columns.Count; ++j)
                    {
                        if (j + 3 < p_sItems.Length)
                        {
                            if (drUpdate[j].ToString() != p_sItems[j + 3])
                            {
                                sColumnName = p_db.GroupTable.Columns[j].ColumnName;
                                p_db.SetValue(drUpdate, sColumnName, p_sItems[j + 3]);
                            }
                        }
                    }
                }
                finally
                {
                    // This call runs before the rename check and always targets the main dataset,
                    // even when p_db is the module dataset.
                    UpdateRefSymbol(this.m_DataSet, sOldName, drUpdate);
                    if (string.Compare(drUpdate["FullName"].ToString(), sOldName) != 0)
                    {
                        // Each child symbol's name is rebuilt from the old group name's
                        // dot-separated parts for its leading positions and from the symbol's own
                        // parts after that. For old group "Plant.Line" and symbol
                        // "Plant.Line.Motor", Plant and Line come from the old name and Motor from
                        // the symbol, giving "Plant.Line.Motor".
                        stOldComponents = sOldName.Split(new char[] { '.' });
                        drsChildSymbols = p_db.SymbolTable.Select(string.Format("GroupID = {0} AND Deleted = 0", drUpdate["ID"].ToString()));
                        if (drsChildSymbols.Length > 0)
                        {
                            p_db.SetUpdate(false);
                            foreach (System.Data.DataRow dr in drsChildSymbols)
                            {
                                sb = new System.Text.StringBuilder();
                                stNameComponents = dr["FullName"].ToString().Split(new char[] { '.' });
                                for (int k = 0; k < stNameComponents.Length; ++k)
                                {
                                    if (k < stOldComponents.Length)
                                    {
                                        sb.Append(stOldComponents[k]);
                                        sb.Append(".");
                                    }
                                    else
                                    {
                                        sb.Append(stNameComponents[k]);
                                        // No dot is added after the last component, so the rebuilt
                                        // name has no trailing dot whenever the symbol has more
                                        // parts than the old group name.
                                        if (k < stNameComponents.Length-1)
                                        {
                                            sb.Append(".");
                                        }
                                    }
                                }
                                SymbolNameChangedMessage(dr, sb.ToString());
                            }
                            p_db.SetUpdate(true);
                            if (m_bEnableCloseSymbolsChanged)
                            {
                                if (this.m_SymbolChangedEvent != null)
                                {
                                    this.m_SymbolChangedEvent(0, "\t\t\t");
                                }
                            }
                        }
                    }
                    p_db.EnableEvents(true);
                    p_db.SetUpdate(true);
                    this.m_bEnableUpdate = true;
                }
            }
            else
            {
                p_db.EnableEvents(false);
                p_db.SetUpdate(false);
                this.m_bEnableUpdate = false;
                try
                {
                    drUpdate = p_db.GroupTable.NewRow();
                    for (int j = 0; j < p_db.GroupTable.Columns.Count; ++j)
                    {
                        if (j + 3 < p_sItems.Length)
                        {
                            if (drUpdate[j].ToString() != p_sItems[j + 3])
                            {
                                sColumnName = p_db.GroupTable.Columns[j].ColumnName;
                                p_db.SetValue(drUpdate, sColumnName, p_sItems[j + 3]);
                            }
                        }
                    }
                    p_db.GroupTable.Rows.Add(drUpdate);
                }
                finally
                {
                    p_db.EnableEvents(true);
                    p_db.SetUpdate(true);
                    this.m_bEnableUpdate = true;
                }
            }
        }

        private void SharedTableUpdateGroup(string p_sUpdate)
        {
            SharedUpdateGroupHandler(p_sUpdate);
        }

        /// <summary>
        /// Routes a shared group message by the owner in field 0, with the group ID in field 2, and
        /// needs at least four fields. Unlike the symbol handlers, it does not filter on field 1
        /// against this instance's m_iDBID.
        /// </summary>
        private void SharedUpdateGroupHandler(string p_sUpdate)
        {
            string[] sItems = p_sUpdate.Split(new char[] { '\t' });
            string sOwner;
            int iID;

            if (sItems.Length > 3)
            {
                sOwner = sItems[0];
                if (string.Compare(this.m_DataSet.FOwner, sOwner, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (int.TryParse(sItems[2], out iID))
                    {
                        UpdateSharedGroup(this.m_DataSet, iID, sItems);
                    }
                }
                else
                {
                    if (this.m_mDataSet != null && string.Compare(this.m_mDataSet.FOwner, sOwner, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (int.TryParse(sItems[2], out iID))
                        {
                            UpdateSharedGroup(this.m_mDataSet, iID, sItems);
                        }
                    }
                }
            }
        }

		#endregion

		#region Update symbols methods

		/// <summary>
		/// BCD10819 - Obtain an eventual full pathname for an assembler source file based on the project file path.
		/// Files from user modules (part of the current project) are found based on the file name.
		/// Files that are not part of the current project are returned as passed.
		/// </summary>
		/// <param name="sFile">assembler file</param>
		/// <param name="bUserModule">true if the file is in the current project</param>
		/// <returns>Full path to file or cutrrent input</returns>
		public string GetModuleName(string sFile, out bool bUserModule)
		{
			// With no main dataset, an empty file name or an empty project path, sFile is returned
			// unchanged and bUserModule stays false.
			string sProject, sRet = sFile;
			bool bSuccess;
			string[] sss;
			bUserModule = false;

			if (m_DataSet != null)
			{
				if (sFile.Length > 0)
				{
					sProject = m_DataSet.m_sProject;
					if (sProject.Length > 0)
					{
						try
						{
							bSuccess = true;
							// The project's file list is read once and cached, keyed by name
							// without extension and ignoring case; later calls reuse it even if
							// the project changes. A list that can't be read is read again next time.
							if (_moduleFiles == null)
							{
								_moduleFiles = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
								// The list is read for the project path with its extension changed
								// to saia5pc.
								bSuccess = Build.Utils.GetDeviceFilesList(Path.ChangeExtension(sProject, "saia5pc"), out sss);
								foreach (string ss in sss)
								{
									// Of two files with the same base name, the first is kept.
									if (ss != null && !_moduleFiles.ContainsKey(Path.GetFileNameWithoutExtension(ss)))
									{
										_moduleFiles.Add(Path.GetFileNameWithoutExtension(ss), Path.GetFileName(ss)); 
									}
								}
								if (!bSuccess)
								{
									_moduleFiles = null;
								}
							}

							if (bSuccess)
							{
								// -GE0801-: As this is a check for the module to display, we better compare the file name only
								if (_moduleFiles.ContainsKey(Path.GetFileNameWithoutExtension(sFile)))
								{
									bUserModule = true;
									// For a match, the stored list entry's file name with its
									// extension, without a directory, is returned. For example,
									// sFile "C:\src\Main.src" against the list entry
									// "D:\proj\main.src" returns "main.src" and sets bUserModule.
									sRet = (string) _moduleFiles[Path.GetFileNameWithoutExtension(sFile)];
								}
							}
						}
						catch
						{
							// Any exception drops the cache so that the next call rebuilds it, and
							// sRet still holds sFile.
							_moduleFiles = null;
						}
					}
				}
			}
			return sRet;
		}
		/// <summary>
		/// BCD10819 - method returns the full pathname of a file, instead of the file name only.
		/// </summary>
		/// <param name="sFile"></param>
		/// <param name="sDevice"></param>
		/// <returns></returns>
		public string GetModuleNameWithFullPath(string sFile, string sDevice)
		{
			// Unlike GetModuleName, this reads the device file list on every call without caching.
			// It returns the first entry whose base name equals sFile's, ignoring case, exactly as
			// listed, or else sFile.
			string[] sss;
			bool bSuccess;

			if (m_DataSet != null)
			{
				if (sFile.Length > 0)
				{
					sss = null;
					if (sDevice.Length > 0)
					{
						bSuccess = Build.Utils.GetDeviceFilesList(Path.ChangeExtension(sDevice, "saia5pc"), out sss);
						if (bSuccess)
						{
							foreach (string ss in sss)
							{
								if (string.Compare(Path.GetFileNameWithoutExtension(ss), Path.GetFileNameWithoutExtension(sFile), StringComparison.OrdinalIgnoreCase) == 0)
								{
									return ss;
								}
							}
						}
					}
				}
			}
			return sFile;
		}

		/// <summary>
		/// Rewrites address and value fields of every main symbol row from the global dataset,
		/// optionally under the dataset lock. The modified flag is saved and restored around the
		/// pass, and events are suppressed, so the refresh itself does not mark the document
		/// changed.
		/// </summary>
		private void UpdateFromGlobal(bool bLock)
		{
			bool bModified, bUserModule;
			string sModuleFullName;

			// Calls within three seconds of the last started pass are dropped. An empty symbol
			// table returns before _updateTime is set, so it does not start a new interval.
			if ((DateTime.Now - _updateTime).TotalSeconds < 3)
				return;

			if (m_DataSet.SymbolTable.Rows.Count == 0)
			{
				return;
			}
			if (bLock)
			{
				m_DataSet.Lock("UpdateFromGlobal");
			}
			_updateTime = DateTime.Now;


			// m_GlobalList is rebuilt from global-scope rows with a non-empty FullName; for
			// duplicate names, the first row wins.
			m_GlobalList.Clear();

			foreach (DataRow dr in m_gDataSet.SymbolTable.Rows)
			{
				if (dr["FullName"].ToString().Length > 0 && (int)dr["ScopeID"] == (int)ScopeID.Global)
				{
					if (!m_GlobalList.ContainsKey(dr["FullName"].ToString()))
					{
						m_GlobalList.Add(dr["FullName"].ToString(), dr);
					}
				}
			}

			sModuleFullName = GetModuleName(m_DataSet.FOwner, out bUserModule);

			bModified = IsModified();
			this.m_bDisableEvents = true;
			this.m_bDisableModifyEvent = true;
			
			m_sfileSearch = "";
			// Clearing the cache empties m_sfileSearch, so the first UpdateSymbolFromGlobal call
			// sees a different module and rebuilds the lookups for sModuleFullName.
			this.ClearUpdateCache();

			m_DataSet.DisableUpdateCheck = true;
			foreach (DataRow dr in m_DataSet.SymbolTable.Rows)
			{
				// bReset is false because the lookups were just cleared. Later rows reuse the
				// lookups built for the first row, since the module name stays the same.
				this.UpdateSymbolFromGlobal(dr, sModuleFullName, false);
			}
			m_DataSet.DisableUpdateCheck = false;
			this.ClearUpdateCache();
			this.SetModified(bModified);
			this.m_bDisableModifyEvent = false;
			this.m_bDisableEvents = false;

			if (bLock)
			{
				m_DataSet.UnLock("UpdateFromGlobal");
			}
		}

        /// <summary>
        /// Treats a module as assembled only when both the object file and the symbol file exist
        /// beside the PCD file. For example, sPcdFile "C:\P\dev.pcd" and filename "mod.src" require
        /// "C:\P\Obj\mod.obx" and "C:\P\Sym\mod.si".
        /// </summary>
        public bool IsFileAssembled(string sPcdFile, string filename)
        {
            if (string.IsNullOrEmpty(sPcdFile))
                return false;  // file not assembled yet

            string sPath = Path.GetDirectoryName(sPcdFile);
            string sObjPath = string.Format(@"{0}\Obj\{1}.obx", sPath, Path.GetFileNameWithoutExtension(filename));

            if (!File.Exists(sObjPath))
                return false; // file not assembled yet

            string sSymPath = string.Format(@"{0}\Sym\{1}.si", sPath, Path.GetFileNameWithoutExtension(filename));
            if (!File.Exists(sSymPath))
                return false; // file not assembled yet

            return true;
        }

        /// <summary>
        /// Copies symbol addresses of the current module from the compiled data list into the main
        /// symbol table and returns true when the list was read through. It returns false when
        /// either dataset is missing, when the list can't be opened, or when any exception occurs
        /// during processing.
        /// </summary>
        public bool UpdateSymbolAddress()
        {
            if (m_gDataSet == null)
                return false;
            if (m_DataSet == null)
                return false;
            
            m_DataSet.Lock("UpdateSymbolAddress");

            int iLinks;
            int iModuleMain = -1;
            // The data list is opened from the global owner's path, or from its .pcx sibling when
            // that file exists.
            string sPCPName = m_gDataSet.FOwner;
            if (File.Exists(Path.ChangeExtension(sPCPName, ".pcx")))
            {
                sPCPName = Path.ChangeExtension(sPCPName, ".pcx");
            }

            Hashtable phModules = new Hashtable();
            Hashtable phIsAssembled = new Hashtable();
            StringBuilder sName = new StringBuilder(20);
            StringBuilder sNameNoPre = new StringBuilder(121 + 20);
            StringBuilder sScope = new StringBuilder(20);
            StringBuilder sValue = new StringBuilder(300);
            IntPtr ptrItem = new System.IntPtr();
            Build.Sasm52.HPCDDATALIST hDataList;

            hDataList = Build.Sasm52.PcdDataListOpen(sPCPName, out iLinks);
            if (iLinks == (int) Build.Sasm52.PCDSCODE.STS_SUCCESS)
            {
                StringBuilder sModuleName;
                bool bUserModule;
                string sModuleOfInterest;
                Build.Sasm52.PCDSYM2 symInfo;
                Dictionary<string, Tuple<int, string>> adresses;

                sModuleName = new StringBuilder(300);
                // The module of interest is the base name of the main dataset's owner, resolved
                // through the project file list.
                sModuleOfInterest = Path.GetFileNameWithoutExtension(GetModuleName(m_DataSet.FOwner, out bUserModule));
                symInfo = new Build.Sasm52.PCDSYM2();
                adresses = new Dictionary<string, Tuple<int, string>>();
                try
                {
                    Build.Sasm52.PCDDATAFILTER filter = new Build.Sasm52.PCDDATAFILTER();
                    filter.scopeFlags = 0x0000000b0;
                    int iResults = Build.Sasm52.PcdDataListBuild(hDataList, ref filter, Build.Sasm52.PCDSORTBY.ITEM);
                    for (int i = 0; i < iResults; ++i)
                    {
                        iLinks = Build.Sasm52.PcdDataListGet(hDataList, ref symInfo, i);
                        if (iLinks != (int) Build.Sasm52.PCDSCODE.STS_SUCCESS)
                        {
                            // The first failed read ends the scan, and entries already collected
                            // are still applied.
                            break;
                        }

                        // Module names are looked up only until the main module is found, and each
                        // new module number is resolved once. Entries with module 255 register no
                        // module.
                        if (iModuleMain == -1 && symInfo.Module != 255)
                        {
                            if(!phModules.ContainsKey(symInfo.Module))
                            {
                                Build.Sasm52.PcdDataListGetModuleNameEx(hDataList, symInfo.Module, sModuleName);
                                phModules.Add(symInfo.Module, sModuleName);
                                phIsAssembled.Add(symInfo.Module, this.IsFileAssembled(m_gDataSet.FOwner, sModuleName.ToString()));
                                if (string.Compare(Path.GetFileNameWithoutExtension(sModuleName.ToString()), sModuleOfInterest, true) == 0)
                                {
                                    iModuleMain = symInfo.Module; // save module number
                                }
                            }
                        }
                        // If no module matches, iModuleMain stays -1 and nothing is collected, so
                        // every module-scope row with a name is reset below.
                        if (symInfo.Module == iModuleMain) // process info for module only
                        {
                            if (symInfo.SymbolName.Length > 0) // remove max symbol
                            {
                                bool bRef = (symInfo.Flags & 0x00000040) != 0 ? true : false;

                                // A symbol is kept when its value is non-zero, when its module is
                                // assembled, or when it lacks the 0x40 flag bit.
                                if (symInfo.Value != 0 || (bool)phIsAssembled[symInfo.Module] || false == bRef)
                                {
                                    Build.Sasm52.PcdSym2ToStr(hDataList, ref symInfo, sName, sNameNoPre, sScope, sValue, ref ptrItem);

                                    // Dictionary.Add throws on a duplicate symbol name. The catch
                                    // below turns that into a false result, and no rows are
                                    // written.
                                    adresses.Add(symInfo.SymbolName, new Tuple<int, string>((int)symInfo.Value, sNameNoPre.ToString()));
                                }
                            }
                        }
                    }

                    bool bModified = this.IsModified();
                    this.m_bDisableModifyEvent = true;
                    foreach (DataRow dr in m_DataSet.SymbolTable.Rows)
                    {
                        if (adresses.ContainsKey((string)dr["FullName"]))
                        {
                            Tuple<int, string> address = adresses[(string)dr["FullName"]];
                            // FormattedValue is refreshed only together with a changed or missing
                            // Address.
                            if (dr["Address"] == DBNull.Value || (int)dr["Address"] != (int)address.Item1)
                            {
                                dr["Address"] = (int)address.Item1;
                                dr["FormattedValue"] = address.Item2;
                            }
                        }
                        else if (false == string.IsNullOrEmpty((string)dr["FullName"]) && (int)dr["ScopeID"] == (int)ScopeID.Module)
                        {
                            // Module-scope symbols that are not in the list get address 0 and no
                            // formatted value.
                            dr["Address"] = 0;
                            dr["FormattedValue"] = DBNull.Value;
                        }
                    }
                    this.SetModified(bModified);
                    this.m_bDisableModifyEvent = false;
                }
                catch (Exception)
                {
                    // In both failure paths, the lock taken above is released before returning.
                    m_DataSet.UnLock("UpdateSymbolAddress");
                    return false;
                }
                m_DataSet.UnLock("UpdateSymbolAddress");
                return true;
            }
            else
            {
                m_DataSet.UnLock("UpdateSymbolAddress");
                return false;
            }
        }

		#endregion

		/// <summary>
		/// Copies Type, FullName, Address, Expression, Tags, Comment and FormattedValue from
		/// drSource to drTarget through SetRowField. Only fields whose text differs are written,
		/// and the main dataset's symbol table is always passed, whichever dataset drTarget belongs
		/// to.
		/// </summary>
		private void SetExtnFields(System.Data.DataRow drTarget, System.Data.DataRow drSource)
		{
			// 	DRQ641488: guarded SetRowField calls with checks for actual data changed before calling
			if (drTarget["Type"].ToString() != drSource["Type"].ToString())
			{
				SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref drTarget, drSource["Type"].ToString(), "Type");
			}
			if (drTarget["FullName"].ToString() != drSource["FullName"].ToString())
			{
				SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref drTarget, drSource["FullName"].ToString(), "FullName");
			}
			if (drTarget["Address"].ToString() != drSource["Address"].ToString())
			{
				SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref drTarget, drSource["Address"].ToString(), "Address");
			}
			if (drTarget["Expression"].ToString() != drSource["Expression"].ToString())
			{
				SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref drTarget, drSource["Expression"].ToString(), "Expression");
			}
			if (drTarget["Tags"].ToString() != drSource["Tags"].ToString())
			{
				SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref drTarget, drSource["Tags"].ToString(), "Tags");
			}
			if (drTarget["Comment"].ToString() != drSource["Comment"].ToString())
			{
				SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref drTarget, drSource["Comment"].ToString(), "Comment");
			}
			if (drTarget["FormattedValue"].ToString() != drSource["FormattedValue"].ToString())
			{
				SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref drTarget, drSource["FormattedValue"].ToString(), "FormattedValue");
			}
		}


		#region global search methods

		private void ClearUpdateCache()
		{
			// An empty m_sfileSearch differs from any non-empty module name, so the next
			// UpdateSymbolFromGlobal call rebuilds both lookups. With an empty module name, no
			// rebuild occurs.
			m_sfileSearch = "";
			m_globSearch.Clear();
			m_globSearchID.Clear();
		}
		
		/// <summary>
		/// BCD18941 - fixed bug of local symbol alias showing with global symbol value address after UpdateSymbolAddress
		/// BCD10819 - updated to use new GetModuleName function.
		/// </summary>
		/// <param name="dr"></param>
		/// <param name="p_Module"></param>
		private void UpdateSymbolFromGlobal(DataRow dr, string p_Module, bool bReset)
		{

			// Updates one row from the lookups, first rebuilding them when p_Module differs from
			// the cached module. The lookups hold global rows that have a name, have a Source, do
			// not start with "_", and either come from the same source base name or have global
			// scope.
			if (m_gDataSet == null)
				return;
			
			// DRQ665761: additional check for equal path, path could differ (upper versus lower case)
			if(string.Compare(this.m_sfileSearch, p_Module, StringComparison.OrdinalIgnoreCase) != 0)
			{
				m_sfileSearch = p_Module;

				// Without bReset, a rebuild for a new module adds to the existing entries instead
				// of replacing them.
				if (bReset)
				{
					m_globSearch.Clear();
					m_globSearchID.Clear();
				}
				foreach (DataRow dr2 in m_gDataSet.SymbolTable.Rows)
				{
					// BCD10819: modified to improve comparison between user modules and non-user modules
					if (dr2["FullName"].ToString().Length > 0 && dr2["Source"] != DBNull.Value && !dr2["FullName"].ToString().StartsWith("_"))
					{
						// Perform a comparison versus the file name only, as this correctly (IMO) detects relationships
						// between user modules.
						if (string.Compare(Path.GetFileNameWithoutExtension(dr2["Source"].ToString()), Path.GetFileNameWithoutExtension(p_Module), StringComparison.OrdinalIgnoreCase) == 0 || (int) dr2["ScopeID"] == (int) ScopeID.Global)
						{
							// The first row for a name takes the plain key. A later global row
							// with the same name goes under "name:p" and any other under "name:l",
							// each keeping its first row. For example, a local Cnt followed by a
							// global Cnt stores plain = local and "Cnt:p" = global.
							if (!m_globSearch.ContainsKey(dr2["FullName"].ToString()))
							{
								m_globSearch.Add(dr2["FullName"].ToString(), dr2);
							}
							else if((int)dr2["ScopeID"] == (int)ScopeID.Global)
							{
								if(!m_globSearch.ContainsKey(string.Format("{0}:p", dr2["FullName"])))
								{
									m_globSearch.Add(string.Format("{0}:p", dr2["FullName"]), dr2);
								}
							}
							else
							{
								if(!m_globSearch.ContainsKey(string.Format("{0}:l", dr2["FullName"])))
								{
									m_globSearch.Add(string.Format("{0}:l", dr2["FullName"]), dr2);
								}
							}
							// m_globSearchID maps only global-scope names to their row ID, and the
							// first ID for a name wins.
							if ((int) dr2["ScopeID"] == (int) ScopeID.Global)
							{
								if (!m_globSearchID.ContainsKey(dr2["FullName"].ToString()))
								{
									m_globSearchID.Add(dr2["FullName"].ToString(), dr2["ID"]);
								}
							}
						}
					}
				}
			}
			if(dr != null)
			{
				DataRow drSym = null;
				DataRow[] drsSym = null;

				// Rows of ScopeID.Symbol take their fields from a matching global symbol, or
				// failing that from the module dataset. All other scopes take only Address and
				// FormattedValue.
				if((int)dr["ScopeID"] == (int)ScopeID.Symbol)
				{
					bool bSymbolFound = false;
					if (m_gDataSet != null)
					{
						// 18625: match fullname as well as local:global indicator
						// 7171: match shortname (the new method is case insensitive)
						if (dr["FullName"].ToString().Length > 0 && dr["Name"].ToString().Length > 0 && false == dr["Name"].ToString().StartsWith(";"))
						{
							// Case insensitive comparison as we do not want issues with the storage of symbols in the DB
							// if someone done a build using a token file that has the symbols uppercase.
							// BCD18941: case insensitive comparison is still required, however it is speed intensive.
							foreach (object key in this.m_globSearchID.Keys)
							{
								// Every key is compared without a break, so when several keys
								// match ignoring case, drSym ends as the last one found. If that
								// lookup returns null, drSym is null even if an earlier match
								// existed.
								if (string.Compare(key.ToString(), (string) dr["FullName"], StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									drSym =this.m_gDataSet.SymbolTable.FindByID((int) m_globSearchID[key.ToString()]);
									if(drSym != null)
									{
										if(string.Compare((string) dr["Name"], (string) drSym["Name"], false) != 0)
											dr["Name"] = drSym["Name"];
									}
								}
							}
						}

						if (drSym != null)
						{
							bSymbolFound = true;
							this.SetExtnFields(dr, drSym);
						}
					}

					// The module dataset is searched only when the name appears in m_globSearch,
					// and only its first LIKE match is copied.
					if (!bSymbolFound && this.m_mDataSet != null)
					{
						// BCD18941: Perform case insensitive comparison here, even on delisted symbols, at least this does not hit the DB 10,000 times.
						if (dr["FullName"].ToString().Length > 0 && m_globSearch.ContainsKey(dr["FullName"].ToString()))
						{
							string sFullNameModule = string.Format("FullName LIKE '{0}'", dr["FullName"].ToString().Replace("'", "''"));
							drsSym = this.m_mDataSet.SymbolTable.Select(sFullNameModule);
						}

						if (drsSym != null && drsSym.Length > 0)
						{
							bSymbolFound = true;
							this.SetExtnFields(dr, drsSym[0]);
							return;
						}
					}
				}
				else
				{
					if(m_gDataSet != null)
					{
						// DRQ665761 DR P9831
						if(dr["FullName"].ToString().Length > 0)
						{
							// BCD18941: changed implementation, too many requests through SQL layer were causing exceptions
							//           m_globSearch now contains global symbol data rows
							if(m_globSearch.ContainsKey((string)dr["FullName"]))
							{
								string sFullName;

								// Besides checking the overall name hash, check for new fullname
								sFullName = (string) dr["FullName"];
								// A global-scope row prefers the "name:p" entry and any other row
								// the "name:l" entry, falling back to the plain key. This picks
								// the row of matching scope when one name occurs twice.
								if ((int) dr["ScopeID"] == (int) ScopeID.Global)
								{
									if(m_globSearch.ContainsKey(string.Format("{0}:p", dr["FullName"])))
									{
										sFullName = string.Format("{0}:p", dr["FullName"]);
									}
								}
								else
								{
									if(m_globSearch.ContainsKey(string.Format("{0}:l", dr["FullName"])))
									{
										sFullName = string.Format("{0}:l", dr["FullName"]);
									}
								}

								object olValue = ((DataRow)m_globSearch[sFullName])["Address"];
								if(dr["Address"].ToString() != olValue.ToString())
								{
									dr["Address"] = olValue;
								}
								if(dr["FormattedValue"].ToString() != ((DataRow)m_globSearch[sFullName])["FormattedValue"].ToString())
								{
									dr["FormattedValue"] = ((DataRow)m_globSearch[sFullName])["FormattedValue"];
								}
							}
							else
							{
								// Names missing from the lookup lose their address and value.
								if(dr["Address"] != DBNull.Value)
								{
									dr["Address"] = DBNull.Value;
								}
								if(dr["FormattedValue"] != DBNull.Value)
								{
									dr["FormattedValue"] = DBNull.Value;
								}
							}
						}
						else
						{
							// A row without a FullName gets its address from its own Expression.
							// For example, "100" gives Address 100 and FormattedValue "100", while
							// a non-integer expression such as "R 5" sets both to DBNull.
							if(dr["Address"].ToString() != dr["Expression"].ToString())
							{
								int iAddress;
								if(int.TryParse(dr["Expression"].ToString(), out iAddress))
								{
									dr["Address"] = iAddress;
								}
								else
								{
									dr["Address"] = DBNull.Value;
								}
							}
							if(dr["FormattedValue"].ToString() != dr["Expression"].ToString())
							{
								// DRQ666177: added ...
								int iAddress;
								if(int.TryParse(dr["Expression"].ToString(), out iAddress))
								{
									dr["FormattedValue"] = dr["Expression"].ToString();
								}
								else
								{
									dr["FormattedValue"] = DBNull.Value;
								}
							}
						}
					}
				}
			}
		}

		#endregion

		
		#region Check Symbols methods

		/// <summary>
		/// BCD18830: 
		/// Pass in a DataSet containing all the structures and user types to allow symbols to be checked
		/// Allows the user to enter symbols in the edit dialog box based on predefined types.  
		/// An error is given if the user attempts to delist the structure definition with out removing the 
		/// symbols using the structure.
		/// </summary>
		/// <param name="pDataSet"></param>
		public void SetCheckDataSet(DataSet pDataSet)
		{
			// The cast throws for a DataSet that is not a Symbols instance, and null is stored as
			// is.
			this.m_checkDataSet = (Symbols) pDataSet;
		}

		/// <summary>
		/// BCD18400 (Work Packet #10) - SETTING THE MODULE DATASET 
		/// </summary>
		/// <param name="pDataSet"></param>
		public void SetModuleDataSet(DataSet pDataSet)
		{
			// Same cast rule as SetCheckDataSet; the module dataset replaced here is the one
			// routed to by the shared update handlers.
			this.m_mDataSet = (Symbols) pDataSet;
		}

		/// <summary>
		/// BCD18400 (Work Packet #10) - GETTING THE MODULE DATASET
		/// </summary>
		/// <returns></returns>
		public DataSet GetModuleDataSet()
		{
			return m_mDataSet;
		}

		/// <summary>
		/// BCD18400 (Work Packet #10) - this method completely replaces the old implementation of UpdateModule
		/// </summary>
		/// <param name="sModule"></param>
		/// <returns></returns>
		public bool OpenModule(string sModule)
		{
			bool bRet = false;

			// Success is judged by m_mDataSet being non-null afterwards, not by the result of
			// CreateLocalCopy.
			CreateLocalCopy(ref this.m_mDataSet, sModule);
			if (m_mDataSet != null)
			{
				m_mDataSet.SetReadOnly(false);
				// The main dataset records the module name, and the module dataset records the
				// global owner as its project when a global dataset is set.
				this.m_DataSet.m_sModule = sModule;
				if (this.m_gDataSet != null)
					this.m_mDataSet.m_sProject = this.m_gDataSet.FOwner;
					
				this.m_mDataSet.FillHashTables();

				// Row changes in the module's symbol, group and error tables go to the shared
				// handlers. Deleting an error row goes to the same handler as changing one.
				m_mDataSet.SymbolTable.RowChanged  += new DataRowChangeEventHandler(this.SharedTableRowChanged);
				m_mDataSet.GroupTable.RowChanged   += new DataRowChangeEventHandler(this.SharedTableGroupRowChanged);
				m_mDataSet.SymbolErrorTable.RowChanged += new DataRowChangeEventHandler(this.SymbolErrorTableRowChanged);
				m_mDataSet.SymbolErrorTable.RowDeleting += new DataRowChangeEventHandler(this.SymbolErrorTableRowChanged);

				m_mDataSet.SetInited(true);

				bRet = true;
			}
			return bRet;
		}
		/// <summary>
		/// BCD18400 (Work Packet #10) - new symbol open method, completely replaces old implementation.
		/// </summary>
		/// <param name="sModule"></param>
		/// <returns></returns>

		public bool OpenSymbolFile(string sModule)
		{
			bool bRet = false;
			// Returns true only when CreateLocalCopy reports success and m_DataSet is non-null
			// afterwards.
			if(CreateLocalCopy(ref this.m_DataSet, sModule))
			{
				if(m_DataSet != null)
				{
					bRet = true;
				}
			}
			return bRet;
		}
		/// <summary>
		/// BCD18400 - new method to enable / disable symbol checking:
		/// </summary>
		/// <param name="p_bEnable"></param>
		public void EnableSyntaxCheck(bool p_bEnable)
		{
			if(m_DataSet != null)
			{
				this.m_DataSet.SyntaxCheck = p_bEnable;
			}
		}

		/// <summary>
		/// BCD18400 - new method to check the symbol type / expression
		/// </summary>
		/// <param name="p_sType"></param>
		/// <param name="p_sValue"></param>
		/// <returns></returns>
		public string CheckTypeValue(string p_sType, string p_sValue)
		{
			// Returns the message produced by the dataset's check, or an empty string when no main
			// dataset is set.
			string sError = "";

			if (m_DataSet != null)
			{
				m_DataSet.CheckTypeValue(p_sType, p_sValue, out sError);
			}
			return sError;
		}
		#endregion
		// end of region Check Symbols methods
		
		#region Module methods
		
        public void EnableModuleEvents(bool bEnable)
        {
            // Needs an opened module dataset. Removal works with a new delegate because delegates
            // with the same target and method compare equal, but enabling twice subscribes twice.
            if (bEnable)
            {
                m_mDataSet.SymbolTable.RowChanged += new DataRowChangeEventHandler(this.ModuleRowChanged);
            }
            else
            {
                m_mDataSet.SymbolTable.RowChanged -= new DataRowChangeEventHandler(this.ModuleRowChanged);
            }
        }

        private void ModuleRowChanged(object sender, DataRowChangeEventArgs e)
        {
            // Every row change in the module's symbol table passes the whole module dataset and
            // its owner to Update.
            this.Update(this.m_mDataSet.FOwner, this.m_mDataSet);
        }

        #endregion
        
        #region Index methods

        /// <summary>
        /// Replaces group names and symbol names, expressions and comments with their
        /// Symbols.EvaluateField result for p_iValue. Values that differ only in letter case are
        /// left unchanged.
        /// </summary>
        public void EvaluateIndex(int p_iValue)
        {
			string sExpression;
			string sOldExpression;
			// The undo step is set before any field is rewritten.
			m_DataSet.SetUndoStep(ElveRo.PG5.SymbolManager.UndoStep.Replace);
			foreach (DataRow drGroup in this.m_DataSet.GroupTable.Rows)
			{
				sExpression  = Symbols.EvaluateField(drGroup["Name"].ToString(), p_iValue);
				sOldExpression = drGroup["Name"].ToString();
				if(string.Compare(sOldExpression,sExpression, StringComparison.OrdinalIgnoreCase) != 0)
				{
					drGroup["Name"] = sExpression;
				}
			}
			foreach (DataRow drSymbol in this.m_DataSet.SymbolTable.Rows)
			{
				sExpression  = Symbols.EvaluateField(drSymbol["Name"].ToString(), p_iValue);
				sOldExpression = drSymbol["Name"].ToString();
				if(string.Compare(sOldExpression,sExpression, StringComparison.OrdinalIgnoreCase) != 0)
				{
					DataRow drTarget = drSymbol;
					// Symbol names go through SetRowField, while group names, expressions and
					// comments are assigned directly to the row.
					SetRowField(m_DataSet, this.m_DataSet.SymbolTable, ref drTarget, sExpression, "Name");		// PG-184
				}
				sExpression  = Symbols.EvaluateField(drSymbol["Expression"].ToString(), p_iValue);
				sOldExpression = drSymbol["Expression"].ToString();
				if(string.Compare(sOldExpression,sExpression, StringComparison.OrdinalIgnoreCase) != 0)
				{
					drSymbol["Expression"] = sExpression;
				}
				sExpression  = Symbols.EvaluateField(drSymbol["Comment"].ToString(), p_iValue);
				sOldExpression = drSymbol["Comment"].ToString();
				if(string.Compare(sOldExpression,sExpression, StringComparison.OrdinalIgnoreCase) != 0)
				{
					drSymbol["Comment"] = sExpression;
				}
			}
        }

        #endregion // index methods
    } 

}
