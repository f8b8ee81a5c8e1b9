/*
 * A typed DataSet holds a symbol database: symbols, groups, tags, types, cross references,
 * undo/redo and error rows. Init loads types and lookup tables and puts every table into bulk-load
 * mode, which lasts until SetInited(true) ends loading, attaches the change handlers and sets the
 * FullName expression. After that, user edits to groups write UPDATE rows into UndoSymTable
 * stamped with the current session ID, and name changes rewrite FullName down the group tree. Tag
 * and tag-list changes rebuild the tag string of every symbol they touch. A semaphore lock,
 * read-only and online flags, and marked or edited ID sets gate editing, and static helpers split
 * and validate address and array-dimension text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using ElveRo.PG5.Diagnostics;
using ElveRo.PG5.Build;
using ElveRo.PG5.SymbolManager;
using ElveRo.PG5.LanguageManagement;

namespace ElveRo.PG5.SymbolDB {
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.ToolboxItem(true)]
    [System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [System.Xml.Serialization.XmlRootAttribute("Symbols")]
    [System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class Symbols : System.Data.DataSet {

        #region Language/Configuration
        /// <summary>
        /// File name of the type list. Init looks for it in the application directory and falls
        /// back to FillDefaultTypes when it is absent.
        /// </summary>
        const string sTypeCfg = "SRM52TypeList.xml";
        const string sTagCfg = "SRM52TagList.xml";

        #endregion

		#region High resolution timer
		/// <summary>
		/// The high resolution timer. Stopwatch reads Kernel32's QueryPerformanceCounter on Windows
		/// and the system's monotonic clock where Kernel32.dll is missing (Mono).
		/// </summary>
		public static bool QueryPerformanceCounter(out long lpPerformanceCount)
		{
			// The value is in Stopwatch ticks, so it only compares with other GetTimestamp
			// readings. The method returns true on every call.
			lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp();
			return true;
		}
		#endregion

        #region ThreadLock

        /// <summary>
        /// A plain flag that Lock sets and UnLock clears. It does not count holders, so after two
        /// Lock calls one UnLock already reports unlocked.
        /// </summary>
        private bool _locked = false;

        /// <summary>
        /// // lock semaphore
        /// </summary>
        public void Lock(string caller) {
            // Blocks until the semaphore grants entry. The trace and the flag are written only
            // after entry is granted.
            _semaphore.WaitOne();
            _trace.WriteLine(string.Format("SRMEditor : DB {0} locked by {1}", FOwner, caller));
            _locked = true;
        }

        /// <summary>
        /// // unlock semaphore
        /// </summary>
        public void UnLock(string caller) {
            // Releases one count before tracing. The flag drops to false whatever number of Lock
            // calls came before.
            _semaphore.Release();
            _trace.WriteLine(string.Format("SRMEditor : DB {0} unlocked by {1}", FOwner, caller));
            _locked = false;
        }

        public bool IsLocked() {
            return _locked;
        }
        #endregion


        #region Session ID
		public bool GroupTableColumnChgangingTest = false;
        private bool rowunderInsertion = false;
        /// <summary>
        /// Undo rows carry this value, so rows sharing one ID form one undo unit. SetNewSession and
        /// SetUndoStep each move it up by one.
        /// </summary>
        private int m_SessionID = 0;
        /// <summary> starts session due to changes in SRM tables, e.g. after delete or insert symbols
        /// The following edited modifications shall be undone or redone at the same time 
        /// </summary>
        public void SetNewSession() {
            m_SessionID++;
        }

        public void SetIsInsertion(bool p_var)
        {
            rowunderInsertion = p_var;
        }
        #endregion

        /// <summary>
        /// is the Database a SRM local, remote or fup-file
        /// </summary>
        public bool FRemote = false;

        #region Lock/Unlock
        /// <summary> Variable telling whether the system groups should be protected (R/O). </summary>
        private bool m_bLockSystemGroups = true;

        /// <summary> Variable telling whether the system groups should be protected (R/O). </summary>
        public bool LockSystemGroups
        {
            get { return m_bLockSystemGroups; }
            set { m_bLockSystemGroups = value; }
        }
        #endregion Lock/Unlock

        /// <summary> Variable telling whether the syntax check should be done. </summary>
        private bool m_bEnableSyntaxCheck = true;

        /// <summary> Variable telling whether the syntax check should be done. </summary>
        public bool SyntaxCheck
        {
            get { return m_bEnableSyntaxCheck; }
            set { m_bEnableSyntaxCheck = value; }
        }

        /// <summary> Shall do Undo and Redo be enforced? </summary>
        private bool m_bUndoRedo = false;

        /// <summary> is Undo and Redo possible for last action? </summary>
        private bool m_bDisableUndo = false;

        /// <summary> Disable Undo for next symbol action. </summary>
        public bool DisableUndo
        {
            // When true, GroupTable_ColumnChanging still sets Modified but writes no undo row.
            get { return m_bDisableUndo; }
            set { m_bDisableUndo = value; }
        }

        public string m_sModule;


        private bool m_Modified;

        /// <summary>
        /// The event runs only on a real change and gets (new, old) before the field is stored. For
        /// example, going from true to false calls ModifiedEvent(false, true) and then empties the
        /// change list.
        /// </summary>
        public bool Modified { 
            get {
                return m_Modified;
            }
            set {
                if (m_Modified != value) {
                    if ( ModifiedEvent != null ) {
                        ModifiedEvent(value, m_Modified);
                    }
                    m_Modified= value;
                    if ( ! m_Modified ) {
                        ClearChangeList() ;
                    }
                }
            }
        }

        /// <summary> Variable telling if Row under Insertion. </summary>
        private int m_RowID = -1;

        /// <summary> Variable telling if Tag under Insertion. </summary>
        private int m_TagID = -1;

        #region ReadOnly
        /// <summary> Variable telling up the User set this DB to R/O. </summary>
        private bool FReadOnly = false;

        /// <summary> Variable telling if this DB is 'online' with SRM. </summary>
        private bool m_bOnline = false;

        /// <summary>  Variable telling if SRM is in ReadOnly state. </summary>
        public bool ReadOnly {
            // SetReadOnly changes only the user part, so an online database stays read-only even
            // after SetReadOnly(false).
            get {
                return FReadOnly || m_bOnline;
            }
         }

        /// <summary> sets the ReadOnly property. </summary>
        public void SetReadOnly(bool bState) {
            FReadOnly = bState;
            // Subscribers hear about a read-only change only once loading is done. While not
            // inited the flag changes silently.
            if (UpdateRequiredEvent != null && Inited) {
                UpdateRequiredEvent(false);
            }
        }

        /// <summary> Variable telling if this DB is 'online' with SRM. </summary>
        public bool Online {
            get {
                return m_bOnline;
            }
            set {
                m_bOnline = value;
            }
        }
        #endregion ReadOnly

        private bool m_AutoUpdated = false;

		/// <summary> Variable telling if this old SRM version and the DB can't be modified with SRM. </summary>
		public bool AutoUpdated {
			get {
				return m_AutoUpdated;
			}
			set {
				m_AutoUpdated = value;
			}
		}

        /// <summary> Variable telling if this DB is updated and the grid valid. </summary>
        public bool Update {
            get {
                return FUpdate;
            }
        }

        /// <summary> set the Update property. </summary>
        public void SetUpdate(bool bState) {
            // Nothing happens when the state is unchanged. UpdateRequiredEvent(true) fires only on
            // the change to true, but EnabledUpdateTagString runs on both transitions.
            if (FUpdate != bState) {
                FUpdate = bState;
                if (bState && UpdateRequiredEvent != null) {
                    UpdateRequiredEvent(true);
                }
                // save the time and get the update information for tags only if enabled
                EnabledUpdateTagString(bState);
            }
        }

        private bool FInited = false;

        public bool Inited {
            get {
                return FInited;
            }
        }
        #region Undo/Redo
        public event DisplayUndoRow DisplayUndoEvent;
        public event StoreCurrentState StoreCurrentStateEvent;

        /// <summary> Save the current if editable state. </summary>
        public void SaveStates(bool bState) {
            // Forwards the flag to StoreCurrentStateEvent subscribers and does nothing when there
            // are none.
            if (StoreCurrentStateEvent != null) {
                StoreCurrentStateEvent(bState);
            }
        }

        public void SetUndoStep(UndoStep p_Step) {
            // The session is moved up first, so the step is stored under a fresh ID and not under
            // the one current group edits are stamped with.
            m_SessionID++;
            m_UndoSteps.Add(m_SessionID, p_Step);
        }
        #endregion Undo/Redo

        /// <summary>
        /// Acts only on a real change. Going to inited ends bulk loading, drops the group cache,
        /// attaches handlers and sets the FullName expression. Going back detaches handlers and
        /// restarts bulk loading.
        /// </summary>
        public void SetInited(bool bInit) {
            if (FInited != bInit) {
                if (!FInited) {
                    try {
                        foreach (DataTable table in this.Tables) {
                            table.EndLoadData();
                        }
                    }
                    catch (Exception e) {
                        // An EndLoadData failure, for example a constraint broken by loaded rows,
                        // becomes error row 6401 under symbol ID 0, and initialisation carries on.
                        FillSymErrorTable(0, "General", e.Message, 6401, true);
                    }
                    // clear the ref group cache 
                    if ( m_grCache!=null ) {
                        m_grCache.Clear();
                        m_grCache = null;
                    }
                    // Handlers are attached only after loading ends, so rows loaded while not
                    // inited produce no undo rows or tag rebuilds.
                    EnableEventHandlers(true);
					
                    FInited = true;
                    // A SetUpdate(true) made during loading raised its event already. This repeats
                    // it now that the data is usable.
                    if (FUpdate && UpdateRequiredEvent != null) {
                        UpdateRequiredEvent(true);
                    }
					// FullName is the owning group's FullName plus "." plus Name, or just Name
					// when the parent's is empty. For example, group "Plant.Line" and symbol
					// "Valve" give "Plant.Line.Valve".
					SymbolTable.Columns["FullName"].Expression = "IIF((LEN(Parent(OwnerGroup).FullName)>0),Parent(OwnerGroup).FullName+'.'+Name,Name)";
                }
                else {
                    if (!bInit) {
                        EnableEventHandlers(false);
                        FInited = false;
                        foreach (DataTable table in this.Tables) {
                            table.BeginLoadData();
                        }
                    }
                }
            }
        }

        #region Event Handlers
        
        /// <summary>
        /// Adds or removes the same set of handlers. Subscriptions stack, so two true calls without
        /// a false make each handler run twice per event.
        /// </summary>
        public void EnableEventHandlers(bool state) {
            if (state) {
                this.SymbolTable.TableNewRow += new DataTableNewRowEventHandler(this.SymbolTable_TableNewRow);
                this.SymbolTable.RowChanging += new DataRowChangeEventHandler(this.SymbolTable_RowChanging);
                this.SymbolTable.ColumnChanged += new DataColumnChangeEventHandler(this.SymbolTable_ColumnChanged);
                this.SymbolTable.RowChanged += new DataRowChangeEventHandler(this.SymbolTable_RowChanged);
                this.DBElementTable.RowChanged += new DataRowChangeEventHandler(this.DBElementTable_RowChanged);
                this.DBElementTable.RowDeleting += new DataRowChangeEventHandler(this.DBElementTable_RowDeleting);
                this.TagListTable.RowChanged += new DataRowChangeEventHandler(this.TagListTable_RowChanged);
				this.TagListTable.RowDeleted +=new DataRowChangeEventHandler(this.TagListTable_RowDeleted);
				this.TagListTable.RowDeleting += new DataRowChangeEventHandler(this.TagListTable_RowDeleting);
                this.TagTable.RowChanged += new DataRowChangeEventHandler(this.TagTable_RowChanged);
                this.TagTable.RowDeleted += new DataRowChangeEventHandler(this.TagTable_RowDeleted);
                this.TagTable.RowDeleting += new DataRowChangeEventHandler(this.TagTable_RowDeleting);
                this.GroupTable.ColumnChanged += new DataColumnChangeEventHandler(this.GroupTable_ColumnChanged);
                this.SymbolTable.ColumnChanging += new DataColumnChangeEventHandler(this.SymbolTable_ColumnChanging);
				this.GroupTable.ColumnChanging += new DataColumnChangeEventHandler(this.GroupTable_ColumnChanging);
   		  }
            else {
                this.SymbolTable.TableNewRow -= new DataTableNewRowEventHandler(this.SymbolTable_TableNewRow);
                this.SymbolTable.RowChanging -= new DataRowChangeEventHandler(this.SymbolTable_RowChanging);
                this.SymbolTable.ColumnChanged -= new DataColumnChangeEventHandler(this.SymbolTable_ColumnChanged);
                this.SymbolTable.RowChanged -= new DataRowChangeEventHandler(this.SymbolTable_RowChanged);
                this.DBElementTable.RowChanged -= new DataRowChangeEventHandler(this.DBElementTable_RowChanged);
                this.DBElementTable.RowDeleting -= new DataRowChangeEventHandler(this.DBElementTable_RowDeleting);
                this.TagListTable.RowChanged -= new DataRowChangeEventHandler(this.TagListTable_RowChanged);
				this.TagListTable.RowDeleted -= new DataRowChangeEventHandler(this.TagListTable_RowDeleted);
				this.TagListTable.RowDeleting -= new DataRowChangeEventHandler(this.TagListTable_RowDeleting);
                this.TagTable.RowChanged -= new DataRowChangeEventHandler(this.TagTable_RowChanged);
                this.TagTable.RowDeleting -= new DataRowChangeEventHandler(this.TagTable_RowDeleting);
                this.TagTable.RowDeleted -= new DataRowChangeEventHandler(this.TagTable_RowDeleted);
                this.GroupTable.ColumnChanged -= new DataColumnChangeEventHandler(this.GroupTable_ColumnChanged);
                this.SymbolTable.ColumnChanging -= new DataColumnChangeEventHandler(this.SymbolTable_ColumnChanging);
                this.GroupTable.ColumnChanging -= new DataColumnChangeEventHandler(this.GroupTable_ColumnChanging);
            }
        }

        /// <summary>
        /// Lets group columns change without undo recording or the old-name capture. It pairs with
        /// EnableGroupTableColumnChanging.
        /// </summary>
        public void DisableGroupTableColumnChanging() {
            this.GroupTable.ColumnChanging -= new DataColumnChangeEventHandler(this.GroupTable_ColumnChanging);
        }

        public void EnableGroupTableColumnChanging() {
            this.GroupTable.ColumnChanging += new DataColumnChangeEventHandler(this.GroupTable_ColumnChanging);
        }

        /// <summary>
        /// Sets every column except ID and then reads ID back after Add, so the table itself
        /// supplies the ID. When inited, Add also raises DBElementTable_RowChanged.
        /// </summary>
        public int AddDBElementI(int p_iSym, string p_sName, int p_iIndex, string p_sFormat, string p_sValue, string p_sComment) {
            DataRow row = this.DBElementTable.NewRow();
            row["SymbolID"] = p_iSym;
            row["Name"]= p_sName;
            row["Index"] = p_iIndex;
            row["Format"] = p_sFormat;
            row["Comment"] = p_sComment;
            row["InitValue"] = p_sValue;
            this.DBElementTable.Rows.Add(row);

            return (int)row["ID"];
        }

        /// <summary>
        /// Removes every element of the symbol, and returns false when it had none.
        /// </summary>
        public bool DeleteDBElements(int p_iSym) {
            DataRow[] rows = DBElementTable.Select(string.Format("SymbolID = {0}", p_iSym));
            foreach (DataRow row in rows) {
                DBElementTable.Rows.Remove(row);
            }
            return rows.Length > 0;
        }

		#region Grouping and Tags
        /// <summary>
        /// Runs before a group column takes its new value, and only for user edits. It keeps the
        /// old FullName and marks the database modified. Unless undo/redo is replaying or undo is
        /// disabled, it records old and proposed values as an UPDATE undo row.
        /// </summary>
        private void GroupTable_ColumnChanging(object sender, DataColumnChangeEventArgs e) {
            if (FUserSymbol) {
                m_sOldGroupName = e.Row["FullName"].ToString();
                Modified = true;
                if (!m_bUndoRedo) {
                    if (m_bDisableUndo)
                        return;
                    System.Data.DataRowState rowstate = e.Row.RowState;
                    // A detached row is not yet in GroupTable, so there is nothing to undo for it.
                    if (rowstate == System.Data.DataRowState.Detached)

                        return;
                    DisplayUNDORow(e.Row, e.Column.ColumnName, m_SessionID);
                    rowunderInsertion = false;	// every ColumnChange signals the end of a insertion
                    long perfcount;
                    Symbols.QueryPerformanceCounter(out perfcount);

                    // The undo ID is one past the current row count. For example, with 3 undo rows
                    // the new one gets ID 4.
                    int pos = UndoSymTable.Rows.Count; // last position in the datatable

                    // enter the row in the UndoSymtable
                    DataRow UndoRow = UndoSymTable.NewRow();
                    UndoRow["ID"] = pos + 1;
                    UndoRow["timestamp"] = perfcount.ToString();
                    UndoRow["ClientID"] = e.Row["ID"];
                    UndoRow["ColName"] = e.Column.ColumnName;
                    UndoRow["OldValue"] = e.Row[e.Column];
                    // ProposedValue is the value being written, and Row[Column] still holds the
                    // old one during ColumnChanging.
                    UndoRow["NewValue"] = e.ProposedValue;
                    UndoRow["Action"] = "UPDATE";
                    UndoRow["User"] = true;
                    UndoRow["SourceTable"] = "GroupTable";
                    UndoRow["SessionID"]= m_SessionID;
                    UndoSymTable.Rows.Add(UndoRow);
                    // A fresh edit makes older redo entries for this group ID stale, so they are
                    // cleared.
                    ClearRedo(e.Row["ID"].ToString());
                }
            }
        }

        private void GroupTable_ColumnChanged(object sender, DataColumnChangeEventArgs e) {
            // Only Name and GroupID affect FullName. Both group handlers are detached while
            // FullName is rewritten, so those writes neither re-enter here nor record undo rows.
            if (e.Column.ColumnName == "Name" || e.Column.ColumnName == "GroupID") {
                GroupTable.ColumnChanged -= new DataColumnChangeEventHandler(this.GroupTable_ColumnChanged);
                this.GroupTable.ColumnChanging -= new DataColumnChangeEventHandler(this.GroupTable_ColumnChanging);
                // Make sure the fullname is updated when any editor changes something
                string filter;
                DataRow[] rows;
                string text;
                int iGroupId = -1;
                // An empty GroupID (DBNull gives "") marks a root group, kept as -1.
                if ( e.Row["GroupID"].ToString().Length > 0 ) {
                    iGroupId = (int)e.Row["GroupID"];
                }
                if (iGroupId == -1) {
                    // A root group's FullName is its Name.
                    e.Row["FullName"] = e.Row["Name"];
                }
                else {
                    filter = string.Format("ID = {0}", e.Row["GroupID"]);
                    // The parent group must exist, or rows[0] throws. For example, parent FullName
                    // "Plant" and Name "Pump" give "Plant.Pump".
                    rows = GroupTable.Select(filter);
                    text = string.Concat(rows[0]["FullName"], ".", e.Row["Name"]);
                    e.Row["FullName"] = text;
                }
                text = e.Row["FullName"].ToString();

                // update group children as well
                int parentID = (int)e.Row["ID"];
                // Every descendant's FullName embeds this one, so the whole subtree is rewritten.
                UpdateGroupChildrenFullName( parentID , text);

                // Reattaches the handlers once the subtree is consistent.
                this.GroupTable.ColumnChanged += new DataColumnChangeEventHandler(this.GroupTable_ColumnChanged);
                this.GroupTable.ColumnChanging += new DataColumnChangeEventHandler(this.GroupTable_ColumnChanging);
            }
        }

        /// <summary>
        /// Walks the subtree depth-first, so each child is rewritten before its own children. For
        /// example, "Plant.Pump" with child "Motor" gives "Plant.Pump.Motor", and then Motor's
        /// children follow. GroupID links must not form a cycle, or the recursion never ends.
        /// </summary>
        private void UpdateGroupChildrenFullName(int ID, string fullname) {
            string filter = string.Format("GroupID = {0}", ID);
            DataRow[] rows = GroupTable.Select(filter);
            foreach (DataRow dr in rows) {
                string text = string.Concat(fullname, ".", dr["Name"]);
                dr["FullName"] = text;
                int id = (int)dr["ID"];
                UpdateGroupChildrenFullName(id, text);
            }
        }

        private void TagListTable_RowDeleting(object sender, DataRowChangeEventArgs e) {
            // A deleted row's current values can no longer be read, so the SymbolID is captured
            // here for the RowDeleted handler.
            m_RowID = (int)e.Row["SymbolID"];
        }

        private void TagListTable_RowDeleted(object sender, DataRowChangeEventArgs e) {
            // Rebuilds the tag string of the symbol captured in RowDeleting.
            BuildTagString(m_RowID);
        }

        private void TagListTable_RowChanged(object sender, DataRowChangeEventArgs e) {
            int SymID = (int)e.Row["SymbolID"];
            // Any change to a tag-list row rebuilds the tag string of the symbol it belongs to.
            BuildTagString(SymID);
        }

        private void TagTable_RowChanged(object sender, DataRowChangeEventArgs e) {
            int TagID = (int)e.Row["ID"];
			// A changed tag, such as a renamed one, alters the tag string of every symbol linked
			// to it, so each of them is rebuilt.
			DataRow[] rows = TagListTable.Select(string.Format("TagID = {0}", TagID));
			int iSymbolID;
			foreach (DataRow row in rows) {
				iSymbolID = (int)row["SymbolID"];
				BuildTagString(iSymbolID);
			}
        }

        private void TagTable_RowDeleting(object sender, DataRowChangeEventArgs e) {
            // Captured before deletion for the same reason as in TagListTable_RowDeleting.
            m_TagID = (int)e.Row["ID"];
        }

        private void TagTable_RowDeleted(object sender, DataRowChangeEventArgs e) {
            int TagID = m_TagID;
            int iSymbolID;
            // Removes each link row to the deleted tag, then rebuilds the tag string of that
            // link's symbol.
            DataRow[] rows = TagListTable.Select(string.Format("TagID = {0}", TagID));
            foreach (DataRow row in rows) {
                iSymbolID = (int)row["SymbolID"];
                TagListTable.Rows.Remove(row);
				BuildTagString(iSymbolID);
			}
        }
        #endregion Grouping and Tags

        #endregion
        /// <summary> UpdateRequired Event</summary>
        public event UpdateRequiredDelegate UpdateRequiredEvent;

        /// <summary> Modified Event </summary>
        public event ModifiedDelegate ModifiedEvent;

        public LanguageManager m_languageManager;
        public void SetLanguage() {
            // Creates the manager once; later calls keep the existing instance.
            if (m_languageManager == null) {
                m_languageManager = new LanguageManager(this);
            }
        }

        public void Init() {
            // Types come from the XML file beside the application when it exists, otherwise from
            // built-in defaults.
            string s = Path.Combine(LanverexLib.GetLanverexPG5ApplicationDirectory(), sTypeCfg);
            if (File.Exists(s)) {
                TypeTable.ReadXml(s);
            } else {
                FillDefaultTypes();
            }
            
            AddTags();
            // Must follow the type load, because the hashtables are built from TypeTable rows.
            FillHashTables();
            // Each Init replaces Settings with an empty document.
            Settings = new XmlDocument();
            // Sets the static language before the manager instance is created.
            LanguageManager.Language = "en";
            SetLanguage();
            // Tables stay in bulk-load mode until SetInited(true) calls EndLoadData.
            foreach (DataTable table in this.Tables) {
                table.BeginLoadData();
            }
        }

        /// <summary>
        /// Each comma-separated entry of TypeString, trimmed, becomes an upper-case key; a repeated
        /// entry across rows makes Add throw.
        /// </summary>
        public void FillHashTables() {
            DataRow[] rows = TypeTable.Select();
            foreach (DataRow row in rows) {
                string typeString = row["TypeString"].ToString();
                // For example, TypeString "Ab, cd" in a row named "T" adds keys "AB" and "CD",
                // both mapping to "T". When BlockType is true, the same keys also map to the row
                // ID.
                string[] types = typeString.Split( new char[]{','} );
                foreach (string type in types) {
                    FMediaTypes.Add(type.Trim().ToUpper(), row["Name"].ToString());
                    if ((bool)row["BlockType"]) {
                        FBlockTypes.Add(type.Trim().ToUpper(), (int)row["ID"]);
                    }
                }
            }
        }
        #region Edited Marked Symbols
        /// <summary>
        /// An ID already present keeps its first filter. Removing an absent ID does nothing.
        /// </summary>
        public void SetEdited(int p_id, string p_filter, bool p_value) {
            if (p_value) {
                if (!IsEdited(p_id)) {
                    this.m_Edited.Add(p_id, p_filter);
                }
            }
            else {
                if (IsEdited(p_id)) {
                    this.m_Edited.Remove(p_id);
                }
            }
        }
		
		public bool EnClearMarked
		{
			get { return m_bEnableClearMarked; }
			set { m_bEnableClearMarked = value; }
		}
		
		public void ClearMarkedItems()
		{
			m_Marked.Clear();
			m_MarkedGr.Clear();
		}

		/// <summary>
		/// Runs only when clearing is enabled: marked symbols are deleted first, then marked
		/// groups, then both sets are emptied.
		/// </summary>
		public void DeleteMarkedItems()
		{
			if (m_bEnableClearMarked) {
				foreach (int i in m_Marked) {
					DeleteSymbol(i);
				}
				foreach (int i in m_MarkedGr) {
					DeleteGroup(i);
				}
				ClearMarkedItems();
			}
		}

        /// <summary>
        /// Returns true only when membership actually changed. Marking an already marked ID returns
        /// false.
        /// </summary>
        public bool SetMarked(int p_id, bool p_value) {
            if (p_value) {
                if (!IsMarked(p_id)) {
                    this.m_Marked.Add(p_id);
                    return true;
                }
            }
            else {
                if (IsMarked(p_id)) {
                    this.m_Marked.Remove(p_id);
                    return true;
                }
            }
            return false;
        }

        public void SetGroupMarked(int p_id, bool p_value) {
            if (p_value) {
                if (!IsGroupMarked(p_id)) {
                    this.m_MarkedGr.Add(p_id);
                }
            }
            else {
                if (IsGroupMarked(p_id)) {
                    this.m_MarkedGr.Remove(p_id);
                }
            }
        }

        /// <summary>
        /// Scans every edited entry and reports whether any was registered with exactly this filter
        /// string.
        /// </summary>
        public bool IsViewLocked(string p_filter) {
            foreach ( Object obj in m_Edited.Keys ) {
                if ((string)m_Edited[obj] == p_filter) {
                    return true;
                }
            }
            return false;
        }

        public bool IsEdited(int p_id) {
            return m_Edited.ContainsKey(p_id);
        }

        /// <summary>
        /// A missing row counts as unused. Otherwise a symbol can be unused only when the owner
        /// ends in ".fup", its scope is Module, it has no address, this is not an import database,
        /// and its type is none of the listed ones. Then it is unused exactly when XRefTable has no
        /// row for it.
        /// </summary>
        public bool IsNotUsed(int p_id) {
            System.Data.DataRow row = SymbolTable.FindByID(p_id);
            if (row == null) {
                return true;
            }
            if (!FOwner.EndsWith(".fup")) {
                return false;
            }
            if ((int)row["ScopeID"] != (int)Symbols.Scopes.Module) {
                return false;
            }
            if (row["Address"] != DBNull.Value) {
                return false;
            };
			if( m_bImportDB )
			{
				return false;
			}
            DataType type = GetDataType(row["Type"].ToString());
            if (
                (type == DataType.I) ||
                (type == DataType.MW) ||
                (type == DataType.C) ||
                (type == DataType.BIT) ||
                (type == DataType.MF) ||
                (type == DataType.REAL) ||
                (type == DataType.MD)
            ) {
                return false;
            }
            // For example, a module-scope symbol of a ".fup" owner with no address, a type outside
            // the list and zero XRef rows gives true.
            DataRow[] ParRows = XRefTable.Select(string.Format("SymbolID = {0}", p_id));
            if (ParRows == null || ParRows.Length == 0) {
                return true;
            }
            return false;
        }

        public bool IsMarked(int p_id) {
            return m_Marked.Contains(p_id);
        }

        public bool IsGroupMarked(int p_id) {
            return m_MarkedGr.Contains(p_id);
        }
        #endregion

        /// <summary> Clear the change list. </summary>
        private void ClearChangeList( ) {
            m_Changes.Clear( );
        }

        /// <summary>
        /// Empties every table except TypeTable, so the type list and the hashtables built from it
        /// stay valid.
        /// </summary>
        public void ClearTables() {
            ClearChangeList();
            m_Edited.Clear();
            // Do not clear the Type Table!!
            foreach (DataTable table in this.Tables) {
                if (table.TableName != "TypeTable") {
                    table.BeginLoadData();
                    table.Clear();
                    table.EndLoadData();
                }
            } 
            // Toggling read-only makes every subscriber refresh twice. When inited, SetReadOnly
            // adds UpdateRequiredEvent(false) calls too. The database always ends writable,
            // whatever its earlier state.
            SetReadOnly(true);
            if (UpdateRequiredEvent != null) {
                UpdateRequiredEvent(true);
            }
            SetReadOnly(false);
            if (UpdateRequiredEvent!= null) {
                UpdateRequiredEvent(true);
            }
        }

        /// <summary> 
        /// Test an expression that its valid for use with array dimensions in sasm5.2 or a PCD8.
        /// </summary>
        public static bool EvaluateDBItem(string sItem)
        {
            // An empty or null dimension counts as valid.
            if (string.IsNullOrEmpty(sItem))
                return true;

            // One scanner instance is shared by all calls and created on first use.
            if (m_scanner == null)
                m_scanner = new Scanner();

            m_scanner.StartStringScan(sItem);
            ScannerToken token = m_scanner.NextToken();
            string mytext = null;
            // A flag and not a depth count, so the first closing brace ends the skipped region
            // even inside nested braces.
            bool bInBracket = false;
            // Inside braces any token is accepted. Outside them only brackets, integer, hex and
            // binary numbers, * and /, valid symbols and floats not starting with "0x" are
            // accepted, and any other token returns false.
            while (token != ScannerToken.TOK_EOF)
            {
                m_scanner.GetTokenString(ref mytext);
                switch (token)
                {
                    case ScannerToken.TOK_OPEN_BRACE:
                        bInBracket = true;
                        break;
                    case ScannerToken.TOK_CLOSE_BRACE:
                        bInBracket = false;
                        break;
                    case ScannerToken.TOK_LBRACKET:
                    case ScannerToken.TOK_RBRACKET:
                    case ScannerToken.TOK_INT_NUMBER:
                    case ScannerToken.TOK_HEX_NUMBER:
                    case ScannerToken.TOK_BIN_NUMBER:
                    case ScannerToken.TOK_MULTIPLY:
                    case ScannerToken.TOK_DIVIDE:
                        break;
                    case ScannerToken.TOK_SYMBOL:
                        int iConversion;
                        if (!bInBracket) {
                            // A nonzero result from the symbol check rejects the whole expression.
                            iConversion = Sasm52.PcdIsSymbolValid(mytext, true);
                            if (iConversion != 0) {
                                return false;
                            }
                        }
                        break;
                    case ScannerToken.TOK_FLOAT_NUMBER: 
                        if (!bInBracket && mytext.StartsWith("0x"))
                            return false;
                        break;
                    default:
                        if (!bInBracket)
                            return false;
                        break;
                }
                token = m_scanner.NextToken();
            }

            return true;
        }

        /// <summary>
        /// get Address , Size , Expression and Initvalue from an expression
        /// </summary>
        /// <param name="p_sValue">Expression</param>
        /// <param name="p_iAddress">Out: Address</param>
        /// <param name="p_sSize">Out: Size</param>
        /// <param name="p_sExpression">Out: Expression</param>
        /// <param name="p_sInit">Out: Init-Value</param>
        /// <returns>true (has Address); false (has no Address)</returns>
        public static bool GetAddressSizeValue(string p_sValue, out int p_iAddress ,out string p_sSize , out string p_sExpression, out string p_sInit) {
            // Stays -1 only when no top-level text exists. When the top-level text is not an
            // integer, TryParse sets it to 0.
            p_iAddress = -1;
            bool Conversion = false;
            int iBrackets = 0;
            int iSquareBrackets = 0;
            int iCurBrackets = 0;
            StringBuilder sHelpAddress = new StringBuilder();
            StringBuilder sHelpStringSize = new StringBuilder();
            String sHelpStringInit = "";
            StringBuilder sHelpStringExpression = new StringBuilder();

            // Single pass: top-level characters form the address, characters inside one
            // square-bracket level form the size, and characters inside parentheses or braces form
            // the expression. Square brackets themselves are dropped.
            for (int i = 0; i < p_sValue.Length; i++) {
                if (p_sValue[i] == '(') {
                    sHelpStringExpression.Append(p_sValue[i]);
                    iBrackets += 1;
                }
                else if (p_sValue[i] == '{') {
                    sHelpStringExpression.Append(p_sValue[i]);
                    iCurBrackets += 1;
                }
                else if (p_sValue[i] == '[') {
                    iSquareBrackets += 1;
                }
                else if ((p_sValue[i] == ')' && iBrackets > 0)) {
                    sHelpStringExpression.Append(p_sValue[i]);
                    iBrackets -= 1;
                }
                else if ((p_sValue[i] == '}' && iCurBrackets > 0)) {
                    sHelpStringExpression.Append(p_sValue[i]);
                    iCurBrackets -= 1;
                }
                else if (p_sValue[i] == ']') {
                    iSquareBrackets -= 1;
                }
                else {
                    // The check runs before any depth test, so ":=" ends the scan even inside
                    // brackets. The init value keeps the ":=".
                    if (((p_sValue[i] == ':') && (i + 1 < p_sValue.Length) && (p_sValue[i + 1] == '='))) {
                            sHelpStringInit = p_sValue.Substring(i);
                            break;
                        }
                    else if (iBrackets == 0 && iSquareBrackets == 0 && iCurBrackets == 0) {
                        sHelpAddress.Append(p_sValue[i]);
                    }
                    else
                        if (iSquareBrackets == 1) {
                            sHelpStringSize.Append(p_sValue[i]);
                        }
                        else if ((iBrackets > 0 || iCurBrackets > 0)) {
                            sHelpStringExpression.Append(p_sValue[i]);
                        }
                }
            }
            if (sHelpAddress.ToString().Length > 0) {
                // For example, "100[8] := 5" gives address 100, size "8", no expression and init
                // ":= 5". "(A+1)[4]" gives no address, expression "(A+1)" and size "4".
                Conversion = int.TryParse(sHelpAddress.ToString().Trim() , out p_iAddress);
                if (Conversion == false) {
                    // Non-numeric top-level text, such as a symbol name, is appended to the
                    // expression after any bracket content.
                    sHelpStringExpression.Append(sHelpAddress.ToString());
                }
            }
            p_sSize = sHelpStringSize.ToString().Trim();
            p_sExpression = sHelpStringExpression.ToString().Trim();
            p_sInit = sHelpStringInit.Trim();

            return Conversion; // has a adress
        }

        public void RecheckSymbols() {
            // The distinct IDs are copied out before any check runs, so the checks do not iterate
            // the live error rows. Group entries at or above GROUP_OFFSET are passed to
            // CheckSymbol too.
            ArrayList aList = new System.Collections.ArrayList();
            foreach (DataRow row in SymbolErrorTable.Rows) {
                if (!aList.Contains((int)row["SymbolID"])) {
                    aList.Add((int)row["SymbolID"]);
                }
            }
            foreach (object obj in aList) {
                CheckSymbol((int)obj,false);
            }
        }

        public void RecheckGroups() {
            ArrayList aList = new System.Collections.ArrayList();
            foreach (DataRow row in SymbolErrorTable.Rows) {
                int iSymID = (int)row["SymbolID"];
                // Group errors are stored under group ID plus GROUP_OFFSET. For example,
                // GROUP_OFFSET+7 is rechecked as group 7.
                if (iSymID >= GROUP_OFFSET) {
                    if (!aList.Contains(iSymID)) {
                        aList.Add(iSymID);
                    }
                }
            }
            foreach (object obj in aList) {
                CheckGroup((int)obj - GROUP_OFFSET);
            }
        }

        public void CheckGroups() {
            foreach (DataRow row in GroupTable.Rows) {
                // Checks every group, with or without a recorded error.
                CheckGroup((int)row["ID"]);
            }
        }

        internal bool m_bFastNameCheck = false;
        private Hashtable m_sGroupReplace;
        /// <summary>
        /// When set, IsNotUsed never reports a found symbol as unused.
        /// </summary>
        public bool m_bImportDB = false;
        public bool m_bTemplateDB = false;
        public string BuildUpdateID { get; set; }
        /// <summary>
        /// Replaced with an empty document by each Init.
        /// </summary>
        public XmlDocument Settings;

        /// <summary>
        /// Hilfsstruktur für Override Symbole.
        /// </summary>
        public stOverride m_st;

        /// <summary>
        /// Override Flag (Build Override Informationen).
        /// </summary>
        public bool m_bUseOverride = false;

        private bool m_bDisableUpdateCheck = false;

        string sExportPath;

        private SymbolTableDataTable tableSymbolTable;

        private TagTableDataTable tableTagTable;

        private TypeTableDataTable tableTypeTable;

        private OverrideInfoTableDataTable tableOverrideInfoTable;

        private TagListTableDataTable tableTagListTable;

        private XRefTableDataTable tableXRefTable;

        private ParameterTableDataTable tableParameterTable;

        private TemplateElementTableDataTable tableTemplateElementTable;

        private DBElementTableDataTable tableDBElementTable;

        private GroupTableDataTable tableGroupTable;

        private UndoSymTableDataTable tableUndoSymTable;

        private RedoSymTableDataTable tableRedoSymTable;

        private SymbolErrorTableDataTable tableSymbolErrorTable;

        private BlockTableDataTable tableBlockTable;

        private DataRelation relationSymbolTable_DBElementTable;

        /// <summary>
        /// The FullName expression set in SetInited reaches a symbol's group through a relation
        /// named OwnerGroup.
        /// </summary>
        private DataRelation relationOwnerGroup;

        private DataRelation relationTypeTable_TemplateElementTable;

        private DataRelation relationSymbolTable_BlockTable;
    }
}
