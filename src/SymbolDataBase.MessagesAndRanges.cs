/*
 * Validates symbol rows before saving, answers string commands sent by other editors, and merges
 * data sets pushed by them into the local (m_DataSet), global (m_gDataSet) or module (m_mDataSet)
 * symbol set. It also works out address-range usage for the address table held in m_AddressDB.
 * InitAddressRangeDefinition creates m_AddressDB and loads its rows, so it must run before
 * UpdateAddressUsageFields, DisplayRanges, CreateUIDValues and CheckSymbolRanges, which read those
 * rows. UpdateAddressUsageFields fills hDynStart, which GetDynamicRangeStart and
 * GetDynamicRangeEnd read later. Replacements pushed from outside hold m_bEnableUpdate false while
 * SetDBFrom runs and restore it to true afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.IO;
using System.IO.MemoryMappedFiles; 
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using ElveRo.PG5.Diagnostics;
using ElveRo.PG5.Build;
using System.Drawing;

namespace ElveRo.PG5.SymbolDB
{
    /// <summary>
    ///  The SymbolDataBase Class is a wrapper-class.
    ///  It encapsulates the database (dataset) class Symbols.
    ///  The dataset class Symbols is responsible for
    ///  - serialization
    ///  - "All by itself" name and type checking (validation)
    ///  - caches the type information as a class member
    ///  - Contains the derived logic how to create or update all dependent fields
    ///    in the case of changed input fields.
    ///
    ///  The wrapper class
    ///  - implements the above mentioned logic
    ///  - provides an interface to access the dataset class
    /// </summary>
    public partial class SymbolDataBase : IMessageHandler
    {
        /// <summary>
        /// Records at most one error per symbol row through FillSymErrorTable, because every branch
        /// that reports an error ends with continue. Deleted and hidden rows are never checked, and
        /// neither are rows whose name starts with ';'.
        /// </summary>
        public void CheckSymbolsBySave()
        {
            // Handle the case, that in .pcd/.pcx there are no symbols and there is raised the discrepancy
            // with the symbol reference table in PCD - a meaningless discrepancy.
            if (m_DataSet.FOwner.EndsWith(".pcd", StringComparison.OrdinalIgnoreCase) || m_DataSet.FOwner.EndsWith(".pcx", StringComparison.OrdinalIgnoreCase))
            {
                // The owner test ignores case, so "Main.PCD" returns here as well, and no row is
                // checked.
                return;
            }
            foreach (DataRow dr in m_DataSet.SymbolTable.Rows)
            {
                // Each row has its own try, so an exception on one row stops checking that row
                // only, for example a Deleted column that doesn't unbox to int. The loop then goes
                // on with the next row.
                try
                {
                    if (dr["Name"].ToString().StartsWith(";"))
                    {
                        continue;
                    }
                    if ((int)dr["Deleted"] == 0 && (int)dr["Hidden"] == 0)
                    {
                        // A row with empty name, type and expression is an error only if the
                        // cross-reference table still points at its ID. An unreferenced empty row
                        // passes with no error.
                        if (dr["Name"].ToString().Length == 0 && dr["Type"].ToString().Length == 0 && dr["Expression"].ToString().Length == 0)
                        {
                            DataRow[] aRef = m_DataSet.XRefTable.Select(string.Format("SymbolID = {0}", dr["ID"]));
                            if (aRef != null && aRef.Length > 0)
                            {
                                m_DataSet.FillSymErrorTable((int)dr["ID"], "Name", "", 6030, true);
                                continue;
                            }
                        }
                        int fAdr;
                        string fTyp;
                        string fExpr;
                        string fSize;
                        // Only the bool result and fExpr are used below. Together they tell
                        // whether the expression yields an address or leaves some other expression
                        // text.
                        bool fEx = Symbols.GetAddressSizeValue(dr["Expression"].ToString(), out fAdr, out fTyp, out fExpr, out fSize);
                        // A nameless row that has a type is an error only when the expression
                        // gives neither an address nor any leftover expression text.
                        if (dr["Name"].ToString().Length == 0 && !fEx && fExpr.Length == 0 && dr["Type"].ToString().Length > 0)
                        {
                            m_DataSet.FillSymErrorTable((int)dr["ID"], "Name", "", 6028, true);
                            continue;
                        }
                        // A named row with neither type nor expression is reported against the
                        // Expression column, using FullName as the shown name.
                        if (dr["Name"].ToString().Length > 0 && dr["Type"].ToString().Length == 0 && dr["Expression"].ToString().Length == 0)
                        {
                            m_DataSet.FillSymErrorTable((int)dr["ID"], "Expression", dr["FullName"].ToString(), 6040, true);

                            continue;
                        }
                        if (dr["Name"].ToString().Length > 0)
                        {
                            // The type test ignores case, so "const" and "k" also match. For
                            // example, a row named "Max" with type "k", empty expression and
                            // Public scope is reported with 6044, while the same row in External
                            // scope passes.
                            if (string.Compare(dr["Type"].ToString(), "CONST", true) == 0 || string.Compare(dr["Type"].ToString(), "K", true) == 0)
                            {
                                if (dr["Expression"].ToString().Length == 0 && (int)dr["ScopeID"] != (int)Symbols.Scopes.External)
                                {
                                    m_DataSet.FillSymErrorTable((int)dr["ID"], "Expression", dr["FullName"].ToString(), 6044, true);
                                    continue;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                }

            }
        }

        /// <summary>
        /// Does nothing when no local data set exists.
        /// </summary>
        public void ClearUndoRedoList()
        {
            if (m_DataSet != null)
            {
                m_DataSet.UndoSymTable.Clear();
                m_DataSet.RedoSymTable.Clear();
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for a DataSet that isn't a Symbols. A null argument
        /// clears the global set and changes nothing else. A non-null set is marked non-local,
        /// read-only and remote, and its owner becomes the local set's project path.
        /// </summary>
        public void SetGlobalDataSet(DataSet pDataSet)
        {
            m_gDataSet = (Symbols)pDataSet;
            if (m_gDataSet != null)
            {
                m_DataSet.m_sProject = m_gDataSet.FOwner;
                m_gDataSet.FLocal = false;
                m_gDataSet.SetReadOnly(true);
                m_gDataSet.FRemote = true;

                // The local set is merged from the global set only once it is already initialised.
                // Otherwise this call leaves the local rows unchanged.
                if (m_DataSet.Inited)
                    UpdateFromGlobal(true);
            }
        }

        public DataSet GetGlobalDataSet()
        {
            return m_gDataSet;
        }

        /// <summary>
        /// Has no effect while no global set is attached.
        /// </summary>
        public void SetAutoUpdated(bool value)
        {
            if (m_gDataSet != null)
            {
                m_gDataSet.AutoUpdated = value;
            }
        }

        /// <summary>
        /// Returns the IDs of local rows in Public, Module or External scope that are neither
        /// deleted nor hidden, have no cross-reference, and that PcdIsSymUsed reports as unused. It
        /// shows a warning and returns null when the project can't be found, when the local set is
        /// modified, when the module name has no extension, or when the used-table handle can't be
        /// created. An empty list means the check ran and found nothing.
        /// </summary>
        public List<int> GetDeleteUnusedSymbols()
        {
            // The project comes from the local set first and falls back to the global set's owner.
            // The warning is shown only when both are missing or empty.
            string sProject = m_DataSet.m_sProject;
            if (sProject == null || sProject.Length == 0)
            {
                if (m_gDataSet != null)
                    sProject = m_gDataSet.FOwner;
                if (sProject == null || sProject.Length == 0)
                {
                    MessageBox.Show(m_DataSet.m_languageManager.GetMessage(string.Format("@{0}", 6304)), "Symbol Editor",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }
            }

            // Only the extension of the project path changes. The directory and file name stay as
            // they are.
            sProject = Path.ChangeExtension(sProject, ".saia5pc");
            // The check refuses to run on a set with unsaved edits and shows message 6303.
            if (m_DataSet.Modified)
            {
                MessageBox.Show(m_DataSet.m_languageManager.GetMessage(string.Format("@{0}", 6303)), "Symbol Editor",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            bool bModuleAc;
            string sModName = GetModuleName(m_DataSet.FOwner, out bModuleAc);
            // A module name without an extension is refused with the same message 6303 as a
            // modified set.
            if (sModName == null || sModName.Length == 0 || Path.GetExtension(sModName).Length == 0)
            {
                MessageBox.Show(m_DataSet.m_languageManager.GetMessage(string.Format("@{0}", 6303)), "Symbol Editor",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            int iError;
            // The handle is released by PcdSymUsedTableDestroy after the loop. The loop has no
            // early return, so the release is reached unless an exception is thrown.
            IntPtr handle = Sasm52.PcdSymUsedTableCreate(sProject, sModName, out iError);
            if (handle == IntPtr.Zero)
            {
                // The error code shifts the message number, so an iError of 2 shows message 6307.
                MessageBox.Show(m_DataSet.m_languageManager.GetMessage(string.Format("@{0}", 6305 + iError)), "Symbol Editor",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            List<DataRow> aUnusedRows = null;
            foreach (DataRow dr in m_DataSet.SymbolTable.Rows)
            {
                Symbols.Scopes eScope = (Symbols.Scopes)dr["ScopeID"];
                // Rows in any other scope are never proposed for deletion.
                if (eScope != Symbols.Scopes.Public && eScope != Symbols.Scopes.Module && eScope != Symbols.Scopes.External)
                {
                    continue;
                }
                // Only rows with no reference (count of 0 or less) are passed to the native usage
                // query.
                if ((int)dr["Deleted"] == 0 && (int)dr["Hidden"] == 0 && GetReferenceCount(string.Format("SymbolID = {0}", dr["ID"])) <= 0)
                {
                    string sName = (string)dr["FullName"];
                    // A row without a FullName can still be checked only in Module scope, where a
                    // name is built from its absolute address. Nameless Public and External rows
                    // are skipped.
                    if (sName == null || sName.Length == 0)
                    {
                        if (eScope != Symbols.Scopes.Module)
                        {
                            continue;
                        }
                        sName = CreateAbsSymbol(dr); // will be made for module symbols only
                        if (sName == null)
                        {
                            continue;
                        }
                    }
                    bool bPublic = eScope == Symbols.Scopes.Public;
                    int iResult = Sasm52.PcdIsSymUsed(handle, sName, false, bPublic);
                    // Only a result of 0 marks the row as unused. Any other value keeps it.
                    if (iResult == 0)
                    {
                        // The list is created on the first unused row found, so it stays null when
                        // nothing is unused.
                        if (aUnusedRows == null)
                        {
                            aUnusedRows = new List<DataRow>();
                        }
                        aUnusedRows.Add(dr);
                    }
                }
            }

            Sasm52.PcdSymUsedTableDestroy(handle);

            List<int> aSelectedIDs = new List<int>();
            // Returning an empty list instead of null lets the caller tell "nothing unused" apart
            // from the warning cases above, which return null.
            if (aUnusedRows == null)
            {
                return aSelectedIDs;
            }

            foreach (DataRow dr in aUnusedRows)
            {
                aSelectedIDs.Add((int)dr["ID"]);
            }
            return aSelectedIDs;
        }

        /// <summary>
        /// Builds a name for a nameless symbol from its type and absolute address. Flag, register,
        /// SDB and XFLAG types are shortened to "F", "R", "DB" and "X". The other listed types keep
        /// their type text exactly as written in the row. Any other type gives null.
        /// </summary>
        public string CreateAbsSymbol(DataRow dr)
        {
            string sType = dr["Type"].ToString();
            DataType eType = Symbols.GetDataType(sType);
            switch (eType)
            {
                case DataType.S_FLAG:
                    sType = "F";
                    break;
                case DataType.S_REGISTER:
                    sType = "R";
                    break;
                case DataType.S_SDB:
                    sType = "DB";
                    break;
                case DataType.S_XFLAG:
                    sType = "X";
                    break;
                case DataType.S_DB:
                case DataType.S_TDB:
                case DataType.S_BOOL:
                case DataType.S_BYTE:
                case DataType.S_SREGISTER:
                case DataType.S_UDINT:
                case DataType.S_UINT:
                case DataType.S_USINT:
                case DataType.S_LREAL:
                case DataType.S_REAL:
                case DataType.S_INT:
                case DataType.S_SINT:
                case DataType.S_DINT:
                    break;
                default:
                    return null;
            }
            string sAdr;
            int iAdr;
            sAdr = (string)dr["Expression"];
            // The expression must be a plain integer. For an S_REGISTER row, "120" gives
            // "__abs__R_120", while "R 120" fails to parse and gives null.
            if (!int.TryParse(sAdr, out iAdr))
                return null;

            // Negative addresses give null, so only addresses of 0 or more produce a name.
            if (iAdr < 0)
                return null;
            return string.Format("__abs__{0}_{1}", sType, iAdr);
        }

        /// <summary>
        /// The parameter is "owner&lt;TAB&gt;flag". It applies only when a module set exists and
        /// its owner matches the first field, ignoring case. The flag "1" enables updates, any
        /// other text disables them, and fields after the second are ignored.
        /// </summary>
        private void SetEnableUpdate(string p_sValue)
        {
            string[] array = p_sValue.Split('\t');
            if (array.Length > 1 && m_mDataSet != null && string.Compare(m_mDataSet.FOwner, array[0], StringComparison.OrdinalIgnoreCase) == 0)
            {
                EnableUpdate(array[1] == "1" ? true : false);
            }
        }
        /// <summary>
        /// Connection message handling.
        ///  
        ///  Symbol Editor Only
        ///  -------------------
        /// "ID"        - The editor will be asked for its ID via this command.
        ///               returns m_DataSet.FOwner
        ///               Use: Check if the symboldataset is already loaded. 
 				///                    The name inclusive path will be compared.
        /// "GETDB"     - The editor will be asked for its symbol database, which will
        ///               be transferred.
		///               returns an object of type "Symbols"
        /// "GETSTATE"  - The editor returns the dataset state (modified or not)
        ///
        /// "LAYOUT"    - other symbol editors will be informed that the layout of the symbol database has changed,
        ///               the parameter passed is the symboldb path.
        ///                    
        /// "UPDATE"    - The editor will be informed that the database has changed
        ///               the new symboldatabse will be passed as param.
        ///  
        /// PCD Only
        /// -------------------
        /// "LIST", "LIST"
        /// "NEXT", "NEXT"
        /// "SHOW", symbol
        /// "CLOSE", symbol
        /// "DBLCLK", symbol
        /// "GOTOADR", address
        /// 
        /// First to "symbol": the filename of the symbol file
        ///                    specified by "ID"
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public object ConnMessageReceived(string message)
        {
            // The result stays null for unknown commands, for commands whose owner doesn't match,
            // and whenever m_bHandleMessage is false. m_bInMessageHandling is true while a command
            // is dispatched.
            object oResult = null;
            if (m_bHandleMessage)
            {
                m_bInMessageHandling = true;

                // The message splits at the first '='. Because pos must be greater than 0, a
                // message with no '=' or one that starts with '=' is ignored, so "ID" alone does
                // nothing while "ID=" returns the owner. For example, "GETSTATE=a=b" gives the
                // command GETSTATE and the parameter "a=b".
                int pos = message.IndexOf('=');
                string cmd = null, parm = null;
                if (pos > 0)
                {
                    cmd = message.Substring(0, pos);
                    parm = message.Substring(pos + 1);
                }

                if (cmd != null)
                {
                    if (cmd == "GETDB" && parm != null)
                    {
                        // PCD asks for a dataset
                        if (!m_DataSet.FRemote && string.Compare(parm, m_DataSet.FOwner, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                // The live local data set object is returned, and only when the
                                // set is not remote and the owner matches the parameter, ignoring
                                // case.
                                oResult = m_DataSet; 
                            }
                            catch (Exception e)
                            {
                                m_Trace.WriteLine(e.Message);
                            }
                        }
                    }
                    else if (cmd == "GETDBS" && parm != null)
                    {
                        // PCD asks for a dataset
                        if (!m_DataSet.FRemote && string.Compare(parm, m_DataSet.FOwner, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Unlike GETDB, this command writes the local set to a new temporary
                            // file with BinaryFormatter and returns the file's path instead of the
                            // object.
                            string fileName = Path.GetTempFileName();
                            Stream streamToSave = File.Open(fileName, FileMode.Create);

                            BinaryFormatter bf = new BinaryFormatter();
                            bf.Serialize(streamToSave, m_DataSet);
                            streamToSave.Close();
                            oResult = fileName;
                            System.GC.Collect();
                        }
                    }
                    else if (cmd == "GETSTATE" && parm != null)
                    {
                        // PCD asks for dataset's modification
                        if (string.Compare(parm, m_DataSet.FOwner, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The modified flag is returned boxed as a bool. No remote check
                            // applies, unlike GETDB and GETDBS.
                            oResult = m_DataSet.Modified;
                        }
                    }
                    else if (cmd == "TEST")
                    {
                        // The reply is the same for any parameter.
                        oResult = 101;
                    }
                    else if (cmd == "ID")
                    {
                        // PCD asks for file name
                        oResult = m_DataSet.FOwner;
                    }
                    else if (cmd == "LAYOUT" && parm != null)
                    {
                        // PCD calls this to nkow which symbol database has changed.
                        if (GridStateChangedEvent != null)
                        {
                            // The parameter is passed on unchanged to whoever subscribes to
                            // GridStateChangedEvent. Without subscribers nothing happens.
                            GridStateChangedEvent(parm);
                        }
                    }
                    else if (cmd == "UPDATEDB" && parm != null)
                    {
                        SharedTableUpdateDB(parm);
                    }
                    else if (cmd == "UPDATESYM" && parm != null)
                    {
                        SharedTableUpdateSymbol(parm);
                    }
                    else if (cmd == "UPDATEGR" && parm != null)
                    {
                        SharedTableUpdateGroup(parm);
                    }
                    else if (cmd == "SETUPDATE" && parm != null)
                    {
                        SetEnableUpdate(parm);
                    }
                    else if (cmd == "ENABLECLOSEMSG" && parm != null)
                    {
                        // Only the text "true", in any case, enables the flag, and any other text
                        // disables it. The symbol-changed event is raised only when the flag
                        // becomes enabled, with ID 0 and a string of three tab characters.
                        m_bEnableCloseSymbolsChanged = (0 == string.Compare(parm, "true", StringComparison.OrdinalIgnoreCase));
                        if (m_bEnableCloseSymbolsChanged && m_SymbolChangedEvent != null)
                        {
                            m_SymbolChangedEvent(0, "\t\t\t");
                        }
                    }
                    else if (cmd == "EXTRALINE" && parm != null)
                    {
                        UpdateExtraLines(parm);
                    }
                }
                m_bInMessageHandling = false;
            }
            return oResult;
        }


        /// <summary>
        /// Takes a data set pushed by another editor, either as a Symbols object or as the name of
        /// an existing memory-mapped file that holds one serialized with BinaryFormatter. sFile is
        /// compared with the owners of the local, global and module sets in that order, ignoring
        /// case, and only the first match is replaced. The time taken, deserialisation included, is
        /// stored in iRefreshTime in milliseconds.
        /// </summary>
        public void ConnUpdateMessageReceived(string sFile, object obj)
        {
            // Pushes that arrive before the database is initialised are dropped, and iRefreshTime
            // is not updated for them.
            if (!_dbinited)
                return;

            DateTime dt1 = DateTime.Now;
            // An empty file name skips all work, but the elapsed time is still recorded.
            if (sFile.Length > 0)
            {
                if (obj is string)
                {
                    using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting(obj as string))
                    {
                        using (MemoryMappedViewStream stream = mmf.CreateViewStream())
                        {
                            BinaryFormatter bf = new BinaryFormatter();
                            // SymbolsBinder lets the stream name only the Symbols and Version
                            // types. Any other type stops Deserialize with a
                            // SerializationException.
                            bf.Binder = new SymbolsBinder();
                            string id = obj as string;
                            obj = (Symbols)bf.Deserialize(stream);
                            (obj as Symbols).BuildUpdateID = id;
                        }
                    }
                }
                // Objects of any other type are ignored.
                if (obj is Symbols)
                {

                    if (string.Compare(sFile, m_DataSet.FOwner, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (obj != null)
                        {
                            m_DataSet.SaveStates(true);

                            m_bEnableUpdate = false;
                            m_DataSet.SetDBFrom((Symbols)obj);
                            m_bEnableUpdate = true;

                            // PCB-1500: Show AUTO enabled for remote resources as well
                            m_DataSet.FRemote = ((Symbols)obj).FLocal;
                            // The owner is set to sFile because the match ignored case. This can
                            // change the owner's letter case to the one the sender used.
                            m_DataSet.FOwner = sFile;

                            m_DataSet.SaveStates(false);
                        }
                    }
                    else if (m_gDataSet != null && string.Compare(sFile, m_gDataSet.FOwner, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The global set is replaced only when AutoUpdated is false. While the
                        // global set is replaced and merged into the local set, initialisation and
                        // updates of the local set are switched off, and both are switched back on
                        // afterwards.
                        if (obj != null && !m_gDataSet.AutoUpdated)
                        {
                            try
                            {
                                m_DataSet.SetInited(false);
                                m_DataSet.SetUpdate(false);
                                m_bEnableUpdate = false;

                                m_gDataSet.SetDBFrom((Symbols)obj);

                                m_gDataSet.FOwner = sFile;

                                UpdateFromGlobal(true);

                                m_bEnableUpdate = true;

                                m_DataSet.SetUpdate(true);
                                m_DataSet.SetInited(true);

                            }
                            catch (Exception e)
                            {
                            }
                        }
                    }
                    else if (m_mDataSet != null && string.Compare(sFile, m_mDataSet.FOwner, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (obj != null)
                        {
                            // Module events stay off while the module set is replaced. The local
                            // set is merged from the global set afterwards, and only if a global
                            // set exists.
                            EnableModuleEvents(false);
                            m_bEnableUpdate = false;
                            m_mDataSet.SetDBFrom((Symbols)obj);
                            m_bEnableUpdate = true;

                            m_mDataSet.FOwner = sFile;
                            m_DataSet.SetInited(false);
                            m_DataSet.SetUpdate(false);
                            if (m_gDataSet != null)
                                UpdateFromGlobal(false);
                            EnableModuleEvents(true);
                            m_DataSet.SetUpdate(true);
                            m_DataSet.SetInited(true);
                        }
                    }
                }
            }

            DateTime dt2 = DateTime.Now;
            TimeSpan ts2 = dt2 - dt1;
            // Elapsed wall-clock time, for example 0.25 s gives 250.
            iRefreshTime = (int)ts2.TotalMilliseconds;
        }
        // 
        // for auto update of running symbol editors
        // update one record
        // only sent by PCD
        // only remote symboldb !!!
        private void UpdateSymbolRow(Symbols ds, DataRow dr)
        {
            // Finds the target row by ID, or appends a new row when none matches. Each target
            // column name is looked up in the source row, so a source row without one of those
            // columns makes the indexer throw.
            if (dr != null && ds != null)
            {
                int iID = (int)dr["ID"];
                DataRow ddr = ds.SymbolTable.FindByID(iID);
                if (ddr != null)
                {
                    // take only those fields with a different value
                    // (assume that search row contains less fields than target row)
                    foreach (DataColumn dc in ddr.Table.Columns)
                    {
                        // Values are compared by their string form, so DBNull and an empty string
                        // count as equal and that change is not copied.
                        if (dr[dc.ColumnName].ToString() != ddr[dc.ColumnName].ToString())
                        {
                            ddr[dc.ColumnName] = dr[dc.ColumnName];
                        }
                    }
                }
                else
                {
                    // create    
                    // (assume that search row contains less (or equal) fields than target row)
                    ddr = ds.SymbolTable.NewRow();
                    foreach (DataColumn dc in ddr.Table.Columns)
                        ddr[dc.ColumnName] = dr[dc.ColumnName];
                    ds.SymbolTable.Rows.Add(ddr);
                }
 
            }
        }

        public uint cPCDCONN
        {
                get
                {
                    // Returns the value last stored by SetOnline, which is 0 until the first call.
                    return m_PCDCONN;
                }
        }

        public void SetOnline(bool p_bState, uint p_PCDCONN)
        {
            // The connection value is stored even when the state is false. The online flag is then
            // set on each of the three data sets that exists.
            m_PCDCONN = p_PCDCONN;
            if (m_DataSet != null)
            {
                m_DataSet.Online = p_bState;
            }
            if (m_gDataSet != null)
            {
                m_gDataSet.Online = p_bState;
            }

            if (m_mDataSet != null)
            {
                m_mDataSet.Online = p_bState;
            }
        }

        public AddressDB AddressDB
        {
            get
            {
                return m_AddressDB;
            }
            set
            {
                m_AddressDB = value;
            }
        }

        public bool AddressMode
        {
            get
            {
                return m_bAddressMode;
            }
            set
            {
                m_bAddressMode = value;
            }
        }

        /// <summary>
        /// Works only for owners ending in .pcd or .pcx and returns false for any other. A fresh
        /// AddressDB replaces the old one even when false is returned. Range definitions are loaded
        /// from SRMDB52.saiaddr in the applications directory. When that file is missing, message
        /// 6314 is sent and the table stays empty.
        /// </summary>
        public bool InitAddressRangeDefinition()
        {
            bool bRs = false;
            if (m_DataSet != null)
            {
                if (string.Compare(Path.GetExtension(m_DataSet.FOwner), ".pcd", StringComparison.OrdinalIgnoreCase) == 0 || 
                     string.Compare(Path.GetExtension(m_DataSet.FOwner), ".pcx", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    m_AddressDB = new AddressDB();

                    // The buffer capacity of 260 is the most that SPGGetAppsDir can write back.
                    StringBuilder strPath = new StringBuilder(260);
                    SaiaLib.SPGGetAppsDir(strPath);
                    string sDefPath = Path.Combine(strPath.ToString(), "SRMDB52.saiaddr");
                    if (File.Exists(sDefPath))
                    {
                        m_AddressDB.Address.ReadXml(sDefPath);
                    }
                    else
                    {
                        SendErrorMessageString(6314, 
                                                         m_DataSet.m_languageManager.GetMessage("@" + 6314),
                                                         true);
                    }
                    string sSavePath = Path.ChangeExtension(m_DataSet.FOwner, ".saiaddr");
                    // The per-project file sits next to the owner with a "_" prefix and the
                    // .saiaddr extension, for example "D:\p\Cpu.pcd" gives "D:\p\_Cpu.saiaddr".
                    // True is returned only when this file exists and has been loaded.
                    sSavePath = Path.Combine(Path.GetDirectoryName(sSavePath), string.Format("_{0}", Path.GetFileName(sSavePath)));
                    if (File.Exists(sSavePath))
                    {
                        LoadAddressConfig(sSavePath);
                        return true;
                    }
                    else
                    {
                        SendErrorMessageString(6313,
                                                         m_DataSet.m_languageManager.GetMessage("@" + 6313),
                                                         true);
                        return false;
                    }
                }
            }
            return bRs;
        }

        /// <summary>
        /// Writes one INI section per address row, named by the row's ID, with one entry for each
        /// column in SavedColumns. LoadAddressConfig reads the same layout back.
        /// </summary>
        private void SaveAddressConfig(string sFile)
        {
            IniFile ini = new IniFile();
            for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
            {
                string sID = m_AddressDB.Address.Rows[i]["ID"].ToString();
                ini.AddSection(sID);
                for (int j = 0; j < SavedColumns.Length; j++)
                {
                    ini.SetEntryValue(sID, SavedColumns[j], m_AddressDB.Address.Rows[i][SavedColumns[j]].ToString());
                }
            }
            ini.Write(sFile);
        }

        /// <summary>
        /// Only updates rows that already exist, matched by ID, so it must run after the
        /// definitions are loaded. A missing section or entry, or a value that isn't an integer,
        /// leaves the current value unchanged.
        /// </summary>
        private void LoadAddressConfig(string sFile)
        {
            if (File.Exists(sFile))
            {
                IniFile ini =  new IniFile();
                ini.Read(sFile);
                for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
                {
                    string sID = m_AddressDB.Address.Rows[i]["ID"].ToString();
                    for (int j = 0; j < SavedColumns.Length; j++)
                    {
                        string sValue = ini.GetEntryValue(sID, SavedColumns[j]);
                        int iValue;
                        if (int.TryParse(sValue, out iValue))
                        {
                            m_AddressDB.Address.Rows[i][SavedColumns[j]] = iValue;
                        }
                    }
                }
            }
        }

        public void UpdateAddressUsageFields()
        {
            hDynStart.Clear();
            int iTmp;
            Hashtable htStart = new Hashtable();
            Hashtable htEnd = new Hashtable();
            // iLastTimer is set only when exactly one symbol matches. Otherwise it keeps the value
            // from an earlier call.
            DataRow[] aRows = m_DataSet.SymbolTable.Select(string.Format("FullName LIKE '{0}'", "S.CPU.LastTimer"));
            if (aRows.Length == 1)
            {
                iLastTimer = (int)aRows[0]["Address"];
            }
            // The four start and end addresses of the dynamic ranges come from the system symbols
            // S.CPU.<sSysSymbol[i]> and S.CPU.<sLastSysSymbol[i]>. A default text is used when the
            // symbol is not matched exactly once.
            for (int i = 0; i < 4; i++)
            {
                aRows = m_DataSet.SymbolTable.Select(string.Format("FullName LIKE '{0}'", "S.CPU." + sSysSymbol[i]));
                if (aRows.Length == 1)
                {
                    htStart.Add(i, aRows[0]["Address"].ToString());
                }
                else
                {
                    htStart.Add(i, sItemDefault[i]);
                }

                aRows = m_DataSet.SymbolTable.Select(string.Format("FullName LIKE '{0}'", "S.CPU." + sLastSysSymbol[i]));
                if (aRows.Length == 1)
                {
                    htEnd.Add(i, aRows[0]["Address"].ToString());
                }
                else
                {
                    htEnd.Add(i, sLastItemDefault[i]);
                }
            }

            int iDefaultBlockSize = 100;
            int iStart = 0;
            int iUStart = 0;
            int iUEnd = 0;
            bool bMinusOne = false;

            // Root rows (Root 0) consume the four start/end pairs in table order, so the first
            // root row gets pair 0 and so on. Each following non-root row uses the iUStart and
            // iUEnd of the last root row before it, so it must come after its root row. A fifth
            // root row finds no entry, TryParse fails on null, and it keeps the previous pair.
            for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
            {
                DataRow dr = m_AddressDB.Address.Rows[i];
                string sFilter = dr["Filter"].ToString();
                DataRow[] aFilteredRows = m_DataSet.SymbolTable.Select(sFilter);
                dr["Used"] = aFilteredRows.Length;
                if ((int)dr["Root"] == 0)
                {
                    string sA = (string)htStart[iStart];
                    if (int.TryParse(sA, out iTmp))
                    {
                        iUStart = iTmp;
                    }

                    sA = (string)htEnd[iStart];
                    if (int.TryParse(sA, out iTmp))
                    {
                        iUEnd = iTmp;
                    }
                    // hDynStart is cleared at the start of the method, so the same Type can be
                    // added again on each call. Two root rows with the same Type in one pass would
                    // make Add throw.
                    hDynStart.Add(dr["Type"], new Point(iUStart, iUEnd));
                    if (dr["Last"] == System.DBNull.Value || (int)dr["Last"] == -1)
                    {
                        bMinusOne = true;
                        // For example, with a dynamic range starting at 1000, Last becomes 999.
                        // bMinusOne then makes InitAddressRanges run once every row is done.
                        dr["Last"] = iUStart - 1;
                        // All absolute symbols will be in range [First..Last]
                        // So we have to define the first unused element. Therfore iUStart - 1 is used
                    }
                    if (dr["First"] == System.DBNull.Value || (int)dr["First"] == -1)
                    {
                        // First is set after the highest used address outside the dynamic range,
                        // plus its array size. For example, with a range of 1000..1999 and the
                        // highest symbol at 200 with an array size of 10, First becomes 210. With
                        // no such symbol, First becomes 0.
                        sFilter = string.Format("{0} AND (Address < {1} OR Address > {2})",
                                                dr["InvertFilter"].ToString(), iUStart, iUEnd);
                        DataRow[] aUsedRows = m_DataSet.SymbolTable.Select(sFilter, "Address DESC");
                        if (aUsedRows.Length > 0)
                        {
                            dr["First"] = (int)aUsedRows[0]["Address"] + GetArraySize(aUsedRows[0]);
                        }
                        else
                        {
                            dr["First"] = 0;
                        }
                    }
                    // The fourth root row must start after the last timer. With iLastTimer at 31
                    // and First at 20, First becomes 32.
                    if (iStart == 3)
                    {
                        if ((int)dr["First"] <= iLastTimer)
                        {
                            dr["First"] = iLastTimer + 1;
                        }
                    }
                    dr["LastUsed"] = iUStart;
                    // First is capped at Last, so a range never starts after it ends.
                    if ((int)dr["First"] > (int)dr["Last"])
                    {
                        dr["First"] = dr["Last"];
                    }
                    iStart++;
                }
                else
                {
                    // A BlockSize of 0 becomes the default 100 when the filter matches any symbol.
                    // Otherwise the row is reduced to First = Last = 0.
                    if ((int)dr["BlockSize"] == 0)
                    {
                        if ((int)dr["Used"] > 0)
                        {
                            dr["BlockSize"] = iDefaultBlockSize;
                        }
                        else
                        {
                            dr["First"] = 0;
                            dr["Last"] = 0;
                        }
                    }
                    // Counts filter matches inside the dynamic range, bounds included. With
                    // iUStart 1000 and iUEnd 1999 the test is Address > 999 AND Address < 2000.
                    sFilter = string.Format("{0} AND Address > {1} AND Address < {2}",
                                                dr["Filter"].ToString(), iUStart - 1, iUEnd + 1);
                    aFilteredRows = m_DataSet.SymbolTable.Select(sFilter);
                    dr["Dynamic"] = aFilteredRows.Length;
                    sFilter = string.Format("{0} AND (Address < {1} OR Address > {2})",
                                                dr["Filter"].ToString(), iUStart, iUEnd);
                    // FirstUsed and LastUsed are the lowest and highest matching addresses outside
                    // the dynamic range, or -1 when there are none.
                    aFilteredRows = m_DataSet.SymbolTable.Select(sFilter, "Address ASC");
                    if (aFilteredRows.Length > 0)
                    {
                        dr["FirstUsed"] = (int)aFilteredRows[0]["Address"];
                        dr["LastUsed"] = (int)aFilteredRows[aFilteredRows.Length - 1]["Address"];
                    }
                    else
                    {
                        dr["FirstUsed"] = -1;
                        dr["LastUsed"] = -1;
                    }
                    int iTmpFirst = -1;
                    int iTmpLast = -1;
                    // A DBNull First or Last is written back as -1, so later casts to int succeed.
                    if (dr["First"] != System.DBNull.Value)
                    {
                        iTmpFirst = (int)dr["First"];
                    }
                    else
                    {
                        dr["First"] = -1;
                    }

                    if (dr["Last"] != System.DBNull.Value)
                    {
                        iTmpLast = (int)dr["Last"];
                    }
                    else
                    {
                        dr["Last"] = -1;
                    }
                    // When First equals Last no Illegal count is made, and the old Illegal value
                    // stays. Otherwise Illegal counts the InvertFilter symbols whose LastAddress
                    // falls inside First..Last.
                    if (iTmpFirst != iTmpLast)
                    {
                        string sInvFilter = dr["InvertFilter"].ToString();
                        sFilter = string.Format("{0} AND (LastAddress > {1} AND LastAddress < {2})",
                                                    sInvFilter, iTmpFirst - 1, iTmpLast + 1);
                        aFilteredRows = m_DataSet.SymbolTable.Select(sFilter);
                        dr["Illegal"] = aFilteredRows.Length;
                    }
                }
            }
            if (bMinusOne)
            {
                InitAddressRanges();
            }
            // For example, First 100, Last 199 and Used 30 give Free = 199 - 100 - 30 + 1 = 70.
            m_AddressDB.Address.Columns["Free"].Expression = "Last - First - Used + 1";
        }

        /// <summary>
        /// Sets every symbol's UID to "99" and copies Address into LastAddress. Then each non-root
        /// address row writes its Root number, as text, into the UID of the symbols its filter
        /// matches, so a later row overwrites an earlier one for the same symbol. Modify events and
        /// row-change handling are off throughout, and SetModified(false) keeps these writes from
        /// counting as edits.
        /// </summary>
        public void CreateUIDValues()
        {
            DisableModifyEvent = true;
            IgnoreRowChange = true;
            for (int i = 0; i < m_DataSet.SymbolTable.Rows.Count; i++)
            {
                m_DataSet.SymbolTable.Rows[i]["UID"] = "99";
                m_DataSet.SymbolTable.Rows[i]["LastAddress"] = m_DataSet.SymbolTable.Rows[i]["Address"];
            }
            for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
            {
                DataRow dr = m_AddressDB.Address.Rows[i];
                if ((int)dr["Root"] != 0)
                {
                    DataRow[] aRows = m_DataSet.SymbolTable.Select(dr["Filter"].ToString());
                    foreach (DataRow rowSymbol in aRows)
                    {
                        rowSymbol["UID"] = (string)dr["Root"].ToString();
                    }
                }
            }
            IgnoreRowChange = false;
            SetModified(false);
            DisableModifyEvent = false;
        }

        /// <summary>
        /// Only rows whose ID is in FOverride change. Expression is restored only when an original
        /// value is found, but LastAddress is reset to Address in both cases. As in
        /// CreateUIDValues, these writes don't mark the set as modified.
        /// </summary>
        public void RestoreExpression()
        {
            DisableModifyEvent = true;
            IgnoreRowChange = true;
            for (int i = 0; i < m_DataSet.SymbolTable.Rows.Count; i++)
            {
                if (m_DataSet.FOverride.ContainsKey((int)m_DataSet.SymbolTable.Rows[i]["ID"]))
                {
                    string sOldValue;
                    if (m_DataSet.GetOriginalValue((int)m_DataSet.SymbolTable.Rows[i]["ID"], "Expression", out sOldValue))
                    {
                        m_DataSet.SymbolTable.Rows[i]["Expression"] = sOldValue;
                    }
                    m_DataSet.SymbolTable.Rows[i]["LastAddress"] = m_DataSet.SymbolTable.Rows[i]["Address"];
                }
            }
            IgnoreRowChange = false;
            SetModified(false);
            DisableModifyEvent = false;
        }

        /// <summary>
        /// A root row selects the short type used by the non-root rows after it. If its Type
        /// matches none of the four ATypes names, the previous short type stays in use, and before
        /// any match it is empty. Each non-root row with a BlockSize above 0 sends a "RANGE"
        /// message such as "&lt;short type&gt; Prio2 [100..199]".
        /// </summary>
        public void DisplayRanges()
        {
            RemoveInfoMessage();
            string shortType = string.Empty;
            for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
            {
                DataRow dr = m_AddressDB.Address.Rows[i];
                if ((int)dr["Root"] == 0)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (string.Compare(((SymbolDataBase.ATypes)j).ToString(), (string)dr["Type"], StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            shortType = AShortType[j];
                            break;
                        }
                    }
                }
                else
                {
                    if ((int)dr["BlockSize"] > 0)
                    {
                        int iTmpFirst = -1;
                        int iTmpLast = -1;
                        if (dr["First"] != System.DBNull.Value)
                        {
                            iTmpFirst = (int)dr["First"];
                        }
                        else
                        {
                            dr["First"] = -1;
                        }

                        if (dr["Last"] != System.DBNull.Value)
                        {
                            iTmpLast = (int)dr["Last"];
                        }
                        else
                        {
                            dr["Last"] = -1;
                        }
                        SendInfoMessage("RANGE", string.Format("{0} Prio{1} [{2}..{3}]", shortType, (int)dr["Root"],
                                        iTmpFirst, iTmpLast));
                    }
                }
            }
        }

        /// <summary>
        /// Recalculates the ranges once for each root row's Type.
        /// </summary>
        private void InitAddressRanges()
        {
            DataRow[] aRows = m_AddressDB.Address.Select("Root = 0");
            foreach (DataRow dr in aRows)
            {
                m_AddressDB.CalculateRanges(dr["Type"].ToString());
            }
        }

        /// <summary>
        /// Maps a short type, ignoring case, to the ATypes name at the same index, so AShortType
        /// and the first four ATypes members must be in the same order. An unknown short type gives
        /// an empty string.
        /// </summary>
        private string GetTypeRangeName(string sType)
        {
            for (int i = 0; i < 4; i++)
            {
                if (string.Compare(AShortType[i], sType, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return ((SymbolDataBase.ATypes)i).ToString();
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Reads the start stored by UpdateAddressUsageFields under the root row's Type. The key
        /// used here is the ATypes name, so the root row's Type must be stored as that same key. An
        /// unknown short type gives 0.
        /// </summary>
        public int GetDynamicRangeStart(string sType)
        {
            string s = GetTypeRangeName(sType);
            if (!string.IsNullOrEmpty(s))
            {
                return ((Point)hDynStart[s]).X;
            }

            return 0;
        }

        public int GetDynamicRangeEnd(string sType)
        {
            string s = GetTypeRangeName(sType);
            if (!string.IsNullOrEmpty(s))
            {
                // Y holds the end of the dynamic range, the counterpart of X in
                // GetDynamicRangeStart. An unknown short type gives 0.
                return ((Point)hDynStart[s]).Y;
            }
            return 0;
        }

        public void CheckSymbolRanges()
        {
            // The error table is cleared first, so only the errors found by this range check
            // remain.
            m_DataSet.SymbolErrorTable.Clear();
            SymbolRangeChecking();
        }

        /// <summary>
        /// Reads back a data set that another editor shares, and refuses every other type.
        /// </summary>
        private sealed class SymbolsBinder : SerializationBinder
        {
            /// <summary>
            /// Ignores the assembly name and resolves only type names equal to the full name of
            /// Symbols or Version. Any other name throws a SerializationException that carries the
            /// name, which ends the deserialisation.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type type in new Type[] { typeof(Symbols), typeof(Version) })
                {
                    if (type.FullName == typeName)
                    {
                        return type;
                    }
                }
                throw new SerializationException(typeName);
            }
        }
    }
}
