/*
 * Gives the symbol database a text interface for adding, listing, editing and deleting rows in its
 * group, DB element, user type, template element and block parameter tables, and handles the
 * project exchange with a host through m_Comm. Listings return one tab-separated line per row,
 * built by RowToString from a fixed column list. Edits take 'Column = value ;' strings, which
 * SetFields splits and passes column by column to SetRowField. Opening a project asks the host for
 * the global table and can pull a read-only Symbols copy, received either as an object or as the
 * path of a file that is read and then deleted; Update pushes a serialized copy through a named
 * memory-mapped file. SaveChangeList writes renamed symbols as '[module]' sections of old=new
 * lines, and UpdateSymbols reads that layout to rename external symbols and rewrite expressions.
 * The Get, Set and Delete helpers store exceptions in m_Exceptions instead of throwing them.
 */
namespace ElveRo.PG5.SymbolDB
{
    using Microsoft.Win32;
    using ElveRo.PG5.Build;
    using ElveRo.PG5.Diagnostics;
    using ElveRo.PG5.Remotable;
    using ElveRo.PG5.SymbolManager;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Text;
    using System.Windows.Forms;

    public partial class SymbolDataBase : IMessageHandler
    {
        /// <summary>
        /// Removes the rows matched by the DataTable filter pWhere, or only the first of them when
        /// bFirst is set, and returns 0. Select copies the matches into an array before anything is
        /// removed, so removing from dt.Rows does not disturb the loop.
        /// </summary>
        public int DeleteFromTable(DataTable dt, string pWhere, bool bFirst)
        {
            int iResult = 0;
            try
            {
                DataRow[] rowArray = dt.Select(pWhere);
                foreach (DataRow row in rowArray)
                {
                    dt.Rows.Remove(row);
                    if (bFirst)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the exception is kept and the result is minus the number of stored
                // exceptions, e.g. -3 when this is the third one. Rows removed before the failure
                // stay removed.
                this.m_Exceptions.Add(ex);
                iResult = -1 * this.m_Exceptions.Count;
            }
            return iResult;
        }

        /// <summary>
        /// Applies pSet, in the 'Column = value ;' form that SetFields parses, to every row matched
        /// by pWhere. Returns 0, or a negative exception count as in DeleteFromTable. Rows updated
        /// before an exception keep their new values.
        /// </summary>
        public int UpdateTable(DataTable dt, string pWhere, string pSet)
        {
            int iResult = 0;
            try
            {
                foreach (DataRow row in dt.Select(pWhere))
                {
                    // A foreach variable cannot be passed by ref, so it is copied into a local for
                    // SetFields.
                    DataRow current = row;
                    this.SetFields(dt, ref current, new char[] { '=', ';' }, pSet);
                }
            }
            catch (Exception ex)
            {
                this.m_Exceptions.Add(ex);
                iResult = -1 * this.m_Exceptions.Count;
            }
            return iResult;
        }

        /// <summary>
        /// Parses pSet as pairs: p_Sep[0] separates a name from its value and p_Sep[1] ends a pair.
        /// Each trimmed value is written to its column with SetRowField. A name that is not a
        /// column of p_Dt is not an error: it is glued back onto the previous value together with
        /// its separators, so values can contain the separators. With '=' and ';', 'Name = Foo;
        /// Comment = x;y' writes 'Foo' to Name and 'x;y' to Comment.
        /// </summary>
        public void SetFields(DataTable p_Dt, ref DataRow p_Dr, char[] p_Sep, string pSet)
        {
            if (p_Sep.Length != 2)
            {
                throw new Exception("Invalid Separators");
            }
            // FUserSymbol stays false while the fields are written and is set back to true at the
            // end.
            this.m_DataSet.FUserSymbol = false;
            StringBuilder sbName = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();
            int iPart = 0;
            string columnName = "";
            string sColumn = "";
            foreach (char ch in pSet)
            {
                if (ch == p_Sep[0])
                {
                    // In the name part, the text collected so far is the candidate column. In the
                    // value part, the separator is kept as ordinary value text.
                    if (iPart == 0)
                    {
                        columnName = sbName.ToString().Trim();
                        // For an unknown column, the text is restored as ';name=' onto the value
                        // being collected and parsing stays in the value part. So 'A = 1;b=2',
                        // where b is no column, writes '1;b=2' to A.
                        if (p_Dt.Columns.IndexOf(columnName) == -1)
                        {
                            sbValue.Append(p_Sep[1]);
                            sbValue.Append(sbName.ToString());
                            sbValue.Append(p_Sep[0]);
                            sbName.Length = 0;
                            iPart = 1;
                        }
                        else
                        {
                            iPart = 1;
                            sbName.Length = 0;
                            // A known column closes the previous pair: its collected value goes to
                            // sColumn before sColumn moves on. A value that is entirely absent
                            // (nothing between '=' and ';') is not written.
                            if ((sbValue.Length > 0) && (sColumn.Length > 0))
                            {
                                this.SetRowField(this.m_DataSet, p_Dt, ref p_Dr, sbValue.ToString().Trim(), sColumn);
                                sbValue.Length = 0;
                            }
                            sColumn = columnName;
                        }
                    }
                    else
                    {
                        sbValue.Append(ch);
                    }
                    continue;
                }
                if (ch == p_Sep[1])
                {
                    // A ';' reached in the name part means that segment had no '='. It is added
                    // back to the value with its leading ';'.
                    if (iPart == 0)
                    {
                        sbValue.Append(p_Sep[1]);
                        sbValue.Append(sbName.ToString());
                        sbName.Length = 0;
                    }
                    iPart = 0;
                    continue;
                }
                if (iPart == 0)
                {
                    sbName.Append(ch);
                }
                else
                {
                    sbValue.Append(ch);
                }
            }
            // The last pair is written here, with any trailing segment that lacked '=' appended to
            // its value. Nothing is written if no known column was ever seen.
            if (sColumn.Length > 0)
            {
                if (sbName.Length > 0)
                {
                    sbValue.Append(p_Sep[1]);
                    sbValue.Append(sbName.ToString());
                }
                if (sbValue.Length > 0)
                {
                    this.SetRowField(this.m_DataSet, p_Dt, ref p_Dr, sbValue.ToString().Trim(), sColumn);
                }
            }
            this.m_DataSet.FUserSymbol = true;
        }

        public int AddGroupItem(string pItems)
        {
            return this.AddToTable(this.m_DataSet.GroupTable, pItems);
        }

        public int SetGroupItem(string pWhere, string pSet)
        {
            return this.UpdateTable(this.m_DataSet.GroupTable, pWhere, pSet);
        }

        public int DeleteGroupItem(string pWhere)
        {
            // Groups are not removed. Matching rows get Deleted = 1 through UpdateTable, whereas
            // the DB item, user type, template element and block parameter deletes remove their
            // rows.
            return this.UpdateTable(this.m_DataSet.GroupTable, pWhere, "Deleted = 1");
        }

        public string GetGroupItems(string pWhere, string pSort)
        {
            string sItems = "";
            try
            {
                // Each row becomes one tab-separated line in the column order of
                // GetGroupFormatString. If Select fails on a bad filter or sort, the exception is
                // stored and an empty or partial string is returned.
                foreach (DataRow row in this.m_DataSet.GroupTable.Select(pWhere, pSort))
                {
                    sItems = sItems + RowToString(this.GetGroupFormatString(), row);
                }
            }
            catch (Exception ex)
            {
                this.m_Exceptions.Add(ex);
            }
            return sItems;
        }

        /// <summary>
        /// Column list read by RowToString. Every name must be a column of GroupTable, or
        /// RowToString throws.
        /// </summary>
        public string GetGroupFormatString()
        {
            return "ID\tFullName\tName\tDescription\tBlockID\tSource\tReadOnly\tFullName\tGroupID\n";
        }

        public int AddDBItem(string pDBItems)
        {
            return this.AddToTable(this.m_DataSet.DBElementTable, pDBItems);
        }

        public string GetDBItems(string pWhere, string pSort)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                // Same output shape as GetGroupItems, using the columns of GetDBItemsFormatString.
                // Select is skipped on an empty table, so an empty table yields '' without pWhere
                // being evaluated.
                if (this.m_DataSet.DBElementTable.Rows.Count > 0)
                {
                    DataRow[] rowArray = this.m_DataSet.DBElementTable.Select(pWhere, pSort);
                    foreach (DataRow row in rowArray)
                    {
                        builder.Append(RowToString(GetDBItemsFormatString(), row));
                    }
                }
            }
            catch (Exception exception)
            {
                this.m_Exceptions.Add(exception);
            }
            return builder.ToString();
        }

        public string GetModuleDBItems(string pWhere, string pSort)
        {
            StringBuilder builder = new StringBuilder();
            // m_mDataSet may be null, and then the result is empty. Otherwise this works like
            // GetDBItems on that data set's DBElementTable.
            if (this.m_mDataSet != null)
            {
                try
                {
                    if (this.m_mDataSet.DBElementTable.Rows.Count > 0)
                    {
                        DataRow[] rowArray = this.m_mDataSet.DBElementTable.Select(pWhere, pSort);
                        foreach (DataRow row in rowArray)
                        {
                            builder.Append(RowToString(GetDBItemsFormatString(), row));
                        }
                    }
                }
                catch (Exception exception)
                {
                    this.m_Exceptions.Add(exception);
                }
            }
            return builder.ToString();
        }

        public static string GetDBItemsFormatString()
        {
            return "ID\tSymbolID\tName\tIndex\tFormat\tInitValue\tComment\n";
        }

        /// <summary>
        /// Instance wrapper: any exception from SCreateFormattedString is stored in m_Exceptions
        /// and an empty string is returned.
        /// </summary>
        public string CreateFormattedString(string pFields, string pValues)
        {
            try
            {
                return SCreateFormattedString(pFields, pValues);
            }
            catch (Exception exception)
            {
                this.m_Exceptions.Add(exception);
            }
            return string.Empty;
        }

        /// <summary>
        /// Pairs a tab-separated field list with a tab-separated value list into the assignment
        /// form SetFields parses. For example, 'Name\tComment' and 'X\tY' give 'Name = X ;Comment =
        /// Y ;'. Unequal counts throw.
        /// </summary>
        public static string SCreateFormattedString(string pFields, string pValues)
        {
            string sResult = string.Empty;
            char[] separator = new char[] { '\t' };
            string[] fields = pFields.Split(separator);
            string[] values = pValues.Split(separator);
            if (fields.Length != values.Length)
            {
                throw new Exception("Field and value list size is not equal");
            }
            for (int i = 0; i < fields.Length; i++)
            {
                sResult = sResult + string.Format("{0} = {1} ;", fields[i], values[i]);
            }
            return sResult;
        }

        /// <summary>
        /// Writes the row's values in the order of the tab-separated column list pFormat, joined by
        /// tabs and ended with '\n'. The format strings end in '\n', so the last name arrives as
        /// e.g. 'Comment\n', and Trim removes that before the lookup. The format 'ID\tName\n' on a
        /// row with ID 7 and Name 'X' gives '7\tX\n'.
        /// </summary>
        public static string RowToString(string pFormat, DataRow dr)
        {
            StringBuilder builder = new StringBuilder();
            char[] separator = new char[] { '\t' };
            string[] columns = pFormat.Split(separator);
            foreach (string sColumn in columns)
            {
                builder.Append(string.Format("{0}\t", dr[sColumn.Trim()].ToString()));
            }
            // Drops the tab after the last value.
            builder.Remove(builder.Length - 1, 1);
            return string.Format("{0}\n", builder.ToString());
        }

        public int SetDBItem(string pWhere, string pSet)
        {
            return this.UpdateTable(this.m_DataSet.DBElementTable, pWhere, pSet);
        }

        public int DeleteDBItem(string pWhere)
        {
            return this.DeleteFromTable(this.m_DataSet.DBElementTable, pWhere, false);
        }

        /// <summary>
        /// Appends a UserType = true pair unless the string contains 'UserType' anywhere. A ';' is
        /// inserted only if the trimmed input does not already end in one. So 'Name = T1' becomes
        /// 'Name = T1; UserType = true', and 'Name = T1;' becomes 'Name = T1;UserType = true'.
        /// </summary>
        public int AddUserType(string pUserType)
        {
            if (!pUserType.Contains("UserType"))
            {
                string sUserType = pUserType.Trim();
                if (!sUserType.EndsWith(";"))
                {
                    pUserType = pUserType + "; UserType = true";
                }
                else
                {
                    pUserType = pUserType + "UserType = true";
                }
            }
            return this.AddToTable(this.m_DataSet.TypeTable, pUserType);
        }

        public string GetUserType(string pWhere, string pSort)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                foreach (DataRow row in this.m_DataSet.TypeTable.Select(pWhere, pSort))
                {
                    builder.Append(RowToString(GetUserTypeFormatString(), row));
                }
            }
            catch (Exception exception)
            {
                this.m_Exceptions.Add(exception);
            }
            return builder.ToString();
        }

        public int SetUserType(string pWhere, string pSet)
        {
            return this.UpdateTable(this.m_DataSet.TypeTable, pWhere, pSet);
        }

        public int DeleteUserType(string pWhere)
        {
            return this.DeleteFromTable(this.m_DataSet.TypeTable, pWhere, false);
        }

        public string GetUserTypeFormatString()
        {
            return "ID\tName\tTypeString\tDescription\n";
        }

        public int AddTemplateElement(string pElem)
        {
            return this.AddToTable(this.m_DataSet.TemplateElementTable, pElem);
        }

        public string GetTemplateElement(string pWhere, string pSort)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                foreach (DataRow row in this.m_DataSet.TemplateElementTable.Select(pWhere, pSort))
                {
                    builder.Append(RowToString(GetTemplateElementFormatString(), row));
                }
            }
            catch (Exception exception)
            {
                this.m_Exceptions.Add(exception);
            }
            return builder.ToString();
        }

        public int SetTemplateElement(string pWhere, string pSet)
        {
            return this.UpdateTable(this.m_DataSet.TemplateElementTable, pWhere, pSet);
        }

        public int DeleteTemplateElement(string pWhere)
        {
            return this.DeleteFromTable(this.m_DataSet.TemplateElementTable, pWhere, false);
        }

        public string GetTemplateElementFormatString()
        {
            return "ID\tTemplateID\tName\tIndex\tFormatID\tInitValue\tDirectionID\tComment\n";
        }

        public int AddBlockParameter(string pParam)
        {
            return this.AddToTable(this.m_DataSet.ParameterTable, pParam);
        }

        public string GetBlockParameter(string pWhere, string pSort)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                foreach (DataRow row in this.m_DataSet.ParameterTable.Select(pWhere, pSort))
                {
                    builder.Append(RowToString(GetBlockParameterFormatString(), row));
                }
            }
            catch (Exception exception)
            {
                this.m_Exceptions.Add(exception);
            }
            return builder.ToString();
        }

        public int SetBlockParameter(string pWhere, string pSet)
        {
            return this.UpdateTable(this.m_DataSet.ParameterTable, pWhere, pSet);
        }

        public int DeleteBlockParameter(string pWhere)
        {
            return this.DeleteFromTable(this.m_DataSet.ParameterTable, pWhere, false);
        }

        public string GetBlockParameterFormatString()
        {
            return "ID\tBlockID\tName\tIndex\tFormatID\tInitValue\tDirectionID\tReferenceID\tComment\n";
        }

        /// <summary>
        /// Has the host open the project's global table without copying its symbols. OpenProject
        /// also fetches a local copy.
        /// </summary>
        public bool SignUpProject(string sProject)
        {
            return this.OpenPcdProject(sProject, false);
        }

        public bool OpenProject(string sProject)
        {
            return this.OpenPcdProject(sProject, true);
        }

        /// <summary>
        /// Records the project name. Only for a local data set with a channel does it ask the host
        /// to open the global table and, if bOpen is set, replace m_DataSet with the host's
        /// read-only copy through CreateLocalCopy. Without FLocal or m_Comm it returns false. Any
        /// exception is traced and also returns false.
        /// </summary>
        internal bool OpenPcdProject(string sProject, bool bOpen)
        {
            bool bResult = false;
            DateTime now = DateTime.Now;
            int iOpenTime = 0;
            int iCopyTime = 0;
            try
            {
                this.m_DataSet.m_sProject = sProject;
                if (this.m_DataSet.FLocal && (this.m_Comm != null))
                {
                    this.m_Comm.OpenGlobalTable(sProject);
                    TimeSpan span = DateTime.Now - now;
                    // Timing for the trace line, built from the span's seconds and milliseconds
                    // parts. The second value is measured from the same start, so it includes the
                    // first.
                    iOpenTime = (span.Seconds * 1000) + span.Milliseconds;
                    bResult = true;
                    if (bOpen)
                    {
                        bResult = this.CreateLocalCopy(ref this.m_DataSet, sProject);
                    }
                    span = DateTime.Now - now;
                    iCopyTime = (span.Seconds * 1000) + span.Milliseconds;
                }
            }
            catch (Exception exception)
            {
                this.m_Trace.WriteLine(exception.Message);
                return false;
            }
            this.m_Trace.WriteLine(string.Format("SymDB: OpenProject finished : {0} {1}", iOpenTime.ToString(), iCopyTime.ToString()));
            return bResult;
        }

        /// <summary>
        /// Reloads the host's global symbols into m_gDataSet, the set UpdateExpression searches for
        /// public symbols. Events stay suppressed during the reload, and the modified state of this
        /// database is put back afterwards. The update cache is cleared before the reload.
        /// </summary>
        public void OpenAndUpdateSymbolsFromGlobal(string sProject)
        {
            if ((this.m_Comm != null) && (sProject != null))
            {
                this.m_bDisableEvents = true;
                this.m_bDisableModifyEvent = true;
                bool modificationValue = this.IsModified();
                this.m_DataSet.m_sProject = sProject;
                this.ClearUpdateCache();
                this.m_Comm.OpenGlobalTable(sProject);
                this.CreateLocalCopy(ref this.m_gDataSet, sProject);
                this.SetModified(modificationValue);
                this.m_bDisableEvents = false;
                this.m_bDisableModifyEvent = false;
            }
        }

        /// <summary>
        /// Sends a command string over m_Comm and returns the host's reply, or null when there is
        /// no channel. m_bHandleMessage is false during the call, and finally restores it even when
        /// Send throws; the exception still reaches the caller.
        /// </summary>
        public object Send(string sMessage)
        {
            object answer = null;
            if (this.m_Comm != null)
            {
                this.m_bHandleMessage = false;
                try
                {
                    answer = this.m_Comm.Send(sMessage);
                }
                finally
                {
                    this.m_bHandleMessage = true;
                }
                // GETDB= replies and null replies are returned before the reply is treated as an
                // ArrayList.
                if (sMessage.StartsWith("GETDB=") || (null == answer))
                {
                    return answer;
                }
                ArrayList rgObj = new ArrayList();
                ArrayList answers = answer as ArrayList;
                for (int i = 0; i < answers.Count; i++)
                {
                    if (answers[i] is ArrayList)
                    {
                        IEnumerator enumerator = (answers[i] as ArrayList).GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            rgObj.Add(enumerator.Current);
                        }
                    }
                    else
                    {
                        rgObj.Add(answers[i]);
                    }
                }
            }
            return answer;
        }

        /// <summary>
        /// Like Send, but with no reply. Exceptions from the channel are swallowed, and
        /// m_bHandleMessage is set back afterwards.
        /// </summary>
        public void SendVoid(string sMessage)
        {
            if (this.m_Comm != null)
            {
                this.m_bHandleMessage = false;
                try
                {
                    this.m_Comm.SendVoid(sMessage);
                }
                catch (Exception)
                {
                }
                this.m_bHandleMessage = true;
            }
        }

        public void SendUpdateMessage()
        {
            // Pushes the whole m_DataSet to the host under its owner name.
            this.Update(this.m_DataSet.FOwner, this.m_DataSet);
        }

        /// <summary>
        /// Serializes obj as Symbols with BinaryFormatter and copies the bytes into a new
        /// memory-mapped file named by a fresh GUID. Only sFile and that mapping name are passed to
        /// the host.
        /// </summary>
        public void Update(string sFile, object obj)
        {
            if (this.m_Comm != null)
            {
                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();
                formatter.Serialize(stream, obj as Symbols);
                string name = Guid.NewGuid().ToString();
                MemoryMappedFile file = MemoryMappedFile.CreateNew(name, stream.Capacity);
                // The view is as long as the stream's Capacity, which is the length of the array
                // GetBuffer returns. So the whole buffer fits, including any unused tail after the
                // serialized data.
                MemoryMappedViewStream stream2 = file.CreateViewStream(0L, stream.Capacity);
                using (BinaryWriter writer = new BinaryWriter(stream2))
                {
                    writer.Write(stream.GetBuffer());
                }
                this.m_Comm.Update(sFile, name);
            }
        }

        /// <summary>
        /// Fetches the symbol data for sFile from the host and stores it in pDataSet, replacing the
        /// caller's field through ref; returns true on success. If the GETDB= request throws, error
        /// 6310 is reported and GETDBS= is tried. A failure there is also reported, and the method
        /// returns false.
        /// </summary>
        public bool CreateLocalCopy(ref Symbols pDataSet, string sFile)
        {
            DateTime now = DateTime.Now;
            ArrayList rgObj = null;
            object answer = null;
            try
            {
                rgObj = (ArrayList)this.Send(string.Format("GETDB={0}", sFile));
                TimeSpan span = DateTime.Now - now;
                this.m_Trace.WriteLine(string.Format("GETDB : {0} ", (span.Seconds * 1000) + span.Milliseconds));
            }
            catch (Exception exception)
            {
                this.SendErrorMessageString(6310, exception.Message, false);
                try
                {
                    rgObj = (ArrayList)this.Send(string.Format("GETDBS={0}", sFile));
                }
                catch (Exception exception2)
                {
                    this.SendErrorMessageString(6310, exception2.Message, false);
                }
            }
            if ((rgObj != null) || (answer != null))
            {
                if ((rgObj != null) && (rgObj.Count > 0))
                {
                    // The first element of the reply is used, unwrapped one level if it is itself
                    // a non-empty list.
                    if ((rgObj[0] is ArrayList) && ((rgObj[0] as ArrayList).Count > 0))
                    {
                        answer = (rgObj[0] as ArrayList)[0];
                    }
                    else
                    {
                        answer = rgObj[0];
                    }
                    // A string reply is the path of a BinaryFormatter file. It is deserialized
                    // with SymbolsBinder resolving the types, and the file is deleted afterwards.
                    if (answer is string)
                    {
                        string fileName = (string)answer;
                        FileStream stream = File.OpenRead(fileName);
                        if (stream != null)
                        {
                            BinaryFormatter formatter = new BinaryFormatter();
                            formatter.Binder = new SymbolsBinder();
                            answer = formatter.Deserialize(stream);
                            stream.Close();
                        }
                        File.Delete(fileName);
                    }
                }
                if (answer != null)
                {
                    // The copy is marked read-only and remote, with sFile recorded as its owner.
                    pDataSet = (Symbols)answer;
                    if (pDataSet != null)
                    {
                        pDataSet.SetReadOnly(true);
                        pDataSet.FRemote = true;
                        pDataSet.FOwner = sFile;
                        TimeSpan span = DateTime.Now - now;
                        this.m_Trace.WriteLine(string.Format("GETDB : {0} ", (span.Seconds * 1000) + span.Milliseconds));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the host with GETSTATE= whether sFile is being edited. The answer is the first
        /// reply element, unwrapped one level if it is nested. The result is false when there is no
        /// reply, or when a top-level first element is neither a non-empty list nor a bool.
        /// </summary>
        public bool GetEditedFileState(string sFile)
        {
            ArrayList rgObj = (ArrayList)this.Send(string.Format("GETSTATE={0}", sFile));
            if ((rgObj != null) && (rgObj.Count > 0))
            {
                object state = null;
                if ((rgObj[0] is ArrayList) && ((rgObj[0] as ArrayList).Count > 0))
                {
                    state = (rgObj[0] as ArrayList)[0];
                }
                else if (rgObj[0] is bool)
                {
                    state = rgObj[0];
                }
                if (state != null)
                {
                    return (bool)state;
                }
            }
            return false;
        }

        public void SetGridLayout(string newLayout)
        {
            // The host gets the layout before GridStateChangedEvent is raised locally.
            this.Send(string.Format("LAYOUT={0}", newLayout));
            if (this.GridStateChangedEvent != null)
            {
                this.GridStateChangedEvent(newLayout);
            }
        }

        /// <summary>
        /// Collects renamed symbols, lets the user confirm the list when needed, resets the rename
        /// baseline and writes the list as an INI-style file. Returns 1 when the file is written, 0
        /// when there is nothing to write, and -1 on Cancel or on a write error.
        /// </summary>
        public int SaveChangeList(string p_sFileName, bool p_bAll)
        {
            StringBuilder builder = new StringBuilder();
            List<int> renamedIDs = new List<int>();
            List<DataRow> renamed = new List<DataRow>();
            foreach (DataRow row in this.m_DataSet.SymbolTable)
            {
                // A row counts as renamed when FullName differs from OriginalName
                // (case-sensitive), it is neither Deleted nor Hidden, and it is public unless
                // p_bAll is set.
                if (((string.Compare(row["FullName"].ToString(), row["OriginalName"].ToString(), false) != 0) && (((int)row["Deleted"]) == 0)) && ((((int)row["Hidden"]) == 0) && (p_bAll || (((int)row["ScopeID"]) == (int)Symbols.Scopes.Public))))
                {
                    renamed.Add(row);
                }
            }
            bool bFatal = false;
            foreach (DataRow row in renamed)
            {
                if ((row["FullName"].ToString().Length > 0) && (row["OriginalName"].ToString().Length > 0))
                {
                    // Only pairs where both names pass PcdIsSymbolValid with result 0 are listed.
                    // Without p_bAll, the symbol must also have been public at load. Each listed
                    // rename adds a line such as 'Motor=Drive\r\n', old name first.
                    if ((Sasm52.PcdIsSymbolValid(row["OriginalName"].ToString(), true) == 0) && (Sasm52.PcdIsSymbolValid(row["FullName"].ToString(), true) == 0))
                    {
                        if (p_bAll || this.WasPublicAtLoad(row))
                        {
                            builder.Append(string.Format("{0}={1}\r\n", row["OriginalName"].ToString(), row["FullName"].ToString()));
                            renamedIDs.Add((int)row["ID"]);
                        }
                    }
                    // A fatal error or a duplicate among these rows forces the dialog even when
                    // DisplayRenameDialog is off. This check does not depend on whether the row
                    // was listed.
                    if (this.SymbolHasFatalError((int)row["ID"]) || this.IsDuplicatedSymbol((int)row["ID"]))
                    {
                        bFatal = true;
                    }
                }
            }
            if ((builder.Length > 0) && (this.m_Options.DisplayRenameDialog || bFatal))
            {
                RenameGlobalSymbolsForm2 form = new RenameGlobalSymbolsForm2();
                form.SetList(builder.ToString(), renamedIDs, this.m_DataSet);
                DialogResult result = form.ShowDialog();
                // Cancel leaves everything unchanged. Yes takes the possibly edited list from the
                // form. Any other result empties the list: nothing is written, but the baseline is
                // still reset below.
                if (result == DialogResult.Cancel)
                {
                    return -1;
                }
                if (result == DialogResult.Yes)
                {
                    builder.Length = 0;
                    builder.Append(form.GetList());
                }
                else
                {
                    builder.Length = 0;
                }
            }
            // With update tracking off, the current names become the new baseline and every NewSym
            // flag is cleared. The next call therefore sees only renames made after this one.
            this.m_DataSet.SetUpdate(false);
            this.SetUpdateSharedTable(false);
            foreach (DataRow row in renamed)
            {
                row["OriginalName"] = row["FullName"].ToString();
            }
            this.m_DataSet.DisableUpdateCheck = true;
            foreach (DataRow row in this.m_DataSet.SymbolTable.Rows)
            {
                if ((row["NewSym"] == DBNull.Value) || (((short)row["NewSym"]) != 0))
                {
                    row["NewSym"] = 0;
                }
            }
            this.m_DataSet.DisableUpdateCheck = false;
            this.SetUpdateSharedTable(true);
            this.m_DataSet.SetUpdate(true);
            if (builder.Length <= 0)
            {
                return 0;
            }
            try
            {
                if (renamed.Count > 0)
                {
                    // The list starts with a '[module]' section header holding the owner name
                    // without its _BLOCKS_ prefix, e.g. '[Main]' for owner '_BLOCKS_Main'.
                    builder.Insert(0, string.Format("[{0}]\r\n", this.GetCorrectModuleName(this.m_DataSet.FOwner)));
                }
                string directoryName = Path.GetDirectoryName(p_sFileName);
                // For a bare file name, Path.GetDirectoryName gives an empty string, and no folder
                // is created.
                if ((directoryName.Length > 0) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                // Written with Encoding.Default, overwriting any existing file.
                using (TextWriter writer = new StreamWriter(p_sFileName, false, System.Text.Encoding.Default, builder.ToString().Length))
                {
                    writer.Write(builder.ToString());
                    writer.Flush();
                }
                return 1;
            }
            catch (Exception exception)
            {
                // The save stops, as on Cancel, and the error is shown.
                this.SendErrorMessageString(6310, exception.Message, false);
            }
            return -1;
        }

        private string GetCorrectModuleName(string sModule)
        {
            // Strips the 8-character '_BLOCKS_' prefix, so section names match in both
            // SaveChangeList and UpdateSymbols.
            if (sModule.StartsWith("_BLOCKS_"))
            {
                return sModule.Substring(8);
            }
            return sModule;
        }

        /// <summary>
        /// Uses the undo history to tell whether the symbol was public when the data set was
        /// loaded. Rows with NewSym 1 count as not public.
        /// </summary>
        private bool WasPublicAtLoad(DataRow p_dr)
        {
            if (((short)p_dr["NewSym"]) == 1)
            {
                return false;
            }
            string filterExpression = string.Format("SourceTable = 'SymbolTable' AND ClientID = {0}", p_dr["ID"]);
            // Undo rows for this symbol, oldest first. The oldest change to a column holds the
            // value that column had at load.
            DataRow[] undoRows = this.m_DataSet.UndoSymTable.Select(filterExpression, "timestamp ASC");
            // If the very first change was to Deleted with old value 1, the symbol was deleted at
            // load time, so it was not public then.
            if (((undoRows.Length > 0) && (string.Compare((string)undoRows[0]["ColName"], "Deleted", StringComparison.OrdinalIgnoreCase) == 0)) && (string.Compare((string)undoRows[0]["OldValue"], "1", StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }
            // The first ScopeID change gives the scope at load. A symbol made public after loading
            // has a non-public OldValue and returns false. With no ScopeID change, the current
            // scope is taken as the scope at load.
            foreach (DataRow row in undoRows)
            {
                if (string.Compare((string)row["ColName"], "ScopeID", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (string.Compare((string)row["OldValue"], ((int)Symbols.Scopes.Public).ToString(), StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies a change file in the layout SaveChangeList writes: each section is a module and
        /// each entry is old=new. Entries from other modules rename matching external symbols here
        /// and rewrite expressions that use the old name. Entries in this module's own section
        /// whose value starts with '@' set columns of matching public symbols instead. Returns
        /// whether anything matched or changed.
        /// </summary>
        public bool UpdateSymbols(string p_sFileName, bool p_bUpdateMessage)
        {
            bool bChanged = false;
            if (File.Exists(p_sFileName))
            {
                IniFile ini = new IniFile();
                ini.Read(p_sFileName);
                List<int> include = new List<int>();
                List<int> ignore = new List<int>();
                for (int i = 0; i < ini.GetNumSections(); i++)
                {
                    string sectionName = ini.GetSectionName(i);
                    // A section named SymbolChanges is skipped.
                    if (sectionName != "SymbolChanges")
                    {
                        // Each section runs under the data set lock, with events suppressed unless
                        // p_bUpdateMessage is set. The previous event flag is restored when the
                        // section ends.
                        bool bDisableEvents = this.m_bDisableEvents;
                        this.m_DataSet.Lock("UpdateSymbols");
                        if (!p_bUpdateMessage)
                        {
                            this.m_bDisableEvents = true;
                        }
                        for (int j = 0; j < ini.GetNumEntries(i); j++)
                        {
                            string oldname = ini.GetEntryName(i, j);
                            string newname = ini.GetEntryValue(i, j);
                            Hashtable values;
                            if (newname.StartsWith("@"))
                            {
                                // '@' entries apply only in this module's own section, and only
                                // when the whole value list parses.
                                if ((string.Compare(sectionName, this.GetCorrectModuleName(this.m_DataSet.FOwner), false) == 0) && this.GetValueList(newname, out values))
                                {
                                    // Quotes in the name are doubled so it stays one string
                                    // literal. Like wildcards in the name still act as wildcards.
                                    foreach (DataRow match in this.m_DataSet.SymbolTable.Select(string.Format("FullName Like '{0}' AND ScopeID = {1}", oldname.Replace("'", "''"), (int)Symbols.Scopes.Public)))
                                    {
                                        DataRow row = match;
                                        // include holds the IDs already changed by an earlier
                                        // entry of the file, so for each symbol the first matching
                                        // entry wins. bChanged is set even when a row is skipped.
                                        if (!include.Contains((int)row["ID"]))
                                        {
                                            include.Add((int)row["ID"]);
                                            foreach (string key in values.Keys)
                                            {
                                                this.SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref row, (string)values[key], key);
                                            }
                                        }
                                        bChanged = true;
                                    }
                                }
                            }
                            else if (string.Compare(sectionName, this.GetCorrectModuleName(this.m_DataSet.FOwner), false) != 0)
                            {
                                foreach (DataRow match in this.m_DataSet.SymbolTable.Select(string.Format("FullName Like '{0}' AND ScopeID = {1}", oldname.Replace("'", "''"), (int)Symbols.Scopes.External)))
                                {
                                    DataRow row = match;
                                    if (!include.Contains((int)row["ID"]))
                                    {
                                        include.Add((int)row["ID"]);
                                        // The group ID is read before FullName changes, so that
                                        // group can be handed to DeleteEmptyGroup after the
                                        // rename.
                                        int iGroupID = (int)row["GroupID"];
                                        this.SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref row, newname, "FullName");
                                        if (iGroupID != -1)
                                        {
                                            this.DeleteEmptyGroup(iGroupID);
                                        }
                                    }
                                    bChanged = true;
                                }
                                // Expressions are rewritten for every other-module entry, whether
                                // or not an external symbol matched. ignore is shared across the
                                // whole file, so each expression row is processed at most once.
                                bChanged |= this.UpdateExpression(oldname, newname, ref ignore, -1);
                            }
                        }
                        this.m_bDisableEvents = bDisableEvents;
                        this.m_DataSet.UnLock("UpdateSymbols");
                    }
                }
            }
            return bChanged;
        }

        /// <summary>
        /// Rewrites the Expression column of non-external symbols so references to sOld point to
        /// sNew, and returns whether any expression changed. Update tracking is off during the work
        /// and switched back on only if it was on before. symbolid is ignored when looking for a
        /// same-named local symbol; UpdateSymbols passes -1.
        /// </summary>
        public bool UpdateExpression(string sOld, string sNew, ref List<int> IgnoreList, int symbolid)
        {
            bool bUpdate = this.m_DataSet.Update;
            if (bUpdate)
            {
                this.EnableUpdate(false);
            }
            // One Scanner is created on first use and kept for later calls.
            if (this.m_scanner == null)
            {
                this.m_scanner = new Scanner();
            }
            bool bChanged = false;
            // Rows are preselected by the last dotted segment, so 'Grp.Motor' searches for
            // '*Motor*'. A null segment (empty sOld or a trailing dot) leaves every expression
            // untouched.
            string lastSymbolName = this.GetLastSymbolName(sOld);
            if (lastSymbolName != null)
            {
                foreach (DataRow match in this.m_DataSet.SymbolTable.Select(string.Format("Expression Like '*{0}*' AND ScopeID <> {1}", lastSymbolName.Replace("'", "''"), (int)Symbols.Scopes.External)))
                {
                    DataRow row = match;
                    // Each row goes into IgnoreList as soon as it is examined, even if nothing in
                    // it is renamed.
                    if (!IgnoreList.Contains((int)row["ID"]))
                    {
                        IgnoreList.Add((int)row["ID"]);
                        string sExpression = (string)row["Expression"];
                        StringBuilder builder = new StringBuilder();
                        bool bRenamed = false;
                        this.m_scanner.StartStringScan(sExpression);
                        ScannerToken token = this.m_scanner.NextToken();
                        string s = null;
                        // The expression is rebuilt token by token. Every token that is not
                        // renamed is copied with its own text.
                        while (token != ScannerToken.EndToken)
                        {
                            this.m_scanner.GetTokenString(ref s);
                            if ((token == ScannerToken.IdentifierToken) && (s != null))
                            {
                                // An identifier that is not renamed below is kept as it is.
                                int iLength = builder.Length;
                                int startIndex = s.IndexOf(lastSymbolName);
                                int length = lastSymbolName.Length;
                                // The segment must sit between dots or the token's ends. For
                                // 'Motor', the token 'Grp.Motor' passes (dot before it, end after
                                // it), while 'Motors' fails because 's' follows it.
                                if (((s.Length <= lastSymbolName.Length) || (startIndex <= 0) || (s[startIndex - 1] == '.')) && (((startIndex + length) >= s.Length) || (s[startIndex + length] == '.')))
                                {
                                    // A token equal to sOld is renamed only when both searches
                                    // below find nothing. The first looks for a non-external
                                    // symbol named sOld in the row's group, other than symbolid
                                    // alone. The second applies to an unqualified sOld in a
                                    // grouped row and looks for a public global symbol with the
                                    // row's group prefix, e.g. 'Pump.Motor' for row 'Pump.Speed'.
                                    if (string.Compare(s, sOld, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        DataRow[] localRows = this.m_DataSet.SymbolTable.Select(string.Format("Name Like '{0}' AND GroupID = {2} AND ScopeID <> {1}", sOld.Replace("'", "''"), (int)Symbols.Scopes.External, row["GroupID"]));
                                        DataRow[] globalRows = null;
                                        if ((this.m_gDataSet != null) && (lastSymbolName == sOld) && (((int)row["GroupID"]) != -1))
                                        {
                                            StringBuilder fullName = new StringBuilder();
                                            fullName.AppendFormat("{0}{1}", ((string)row["FullName"]).Substring(0, ((string)row["FullName"]).LastIndexOf('.') + 1), lastSymbolName);
                                            globalRows = this.m_gDataSet.SymbolTable.Select(string.Format("FullName Like '{0}' AND ScopeID = {1}", fullName.ToString().Replace("'", "''"), (int)Symbols.Scopes.Public));
                                        }
                                        if ((localRows.Length == 1) && (((int)localRows[0]["ID"]) == symbolid))
                                        {
                                            localRows = null;
                                        }
                                        if (((localRows == null) || (localRows.Length == 0)) && ((globalRows == null) || (globalRows.Length == 0)))
                                        {
                                            builder.Append(sNew);
                                            bRenamed = true;
                                        }
                                    }
                                    else if (s.StartsWith(".") && (string.Compare(s.Substring(1), sOld, StringComparison.OrdinalIgnoreCase) == 0))
                                    {
                                        // A token made of '.' plus sOld is replaced whole by sNew,
                                        // leading dot included, so '.Grp.Motor' becomes
                                        // 'Grp.Drive'.
                                        builder.Append(sNew);
                                        bRenamed = true;
                                    }
                                    else
                                    {
                                        // Otherwise the token is taken as sOld written relative to
                                        // the row's own group. This needs sOld to be qualified,
                                        // with its last dot where the row's FullName has one, and
                                        // the same text before it. If sNew keeps that prefix, only
                                        // its last segment is written; otherwise the full sNew is
                                        // written. For sOld 'Grp.Motor' and row 'Grp.Speed', the
                                        // token 'Motor' becomes 'Drive' for 'Grp.Drive' and
                                        // 'Line.Drive' for 'Line.Drive'.
                                        int iOldDot = sOld.LastIndexOf('.');
                                        int iRowDot = ((string)row["FullName"]).LastIndexOf('.');
                                        if (((iOldDot != -1) && (iOldDot == iRowDot)) && (string.Compare((string)row["FullName"], 0, sOld, 0, iOldDot) == 0))
                                        {
                                            if (string.Compare((string)row["FullName"], 0, sNew, 0, iOldDot) == 0)
                                            {
                                                builder.Append(sNew.Remove(0, iOldDot + 1));
                                                bRenamed = true;
                                            }
                                            else
                                            {
                                                builder.Append(sNew);
                                                bRenamed = true;
                                            }
                                        }
                                    }
                                }
                                if (builder.Length == iLength)
                                {
                                    builder.Append(s);
                                }
                            }
                            else
                            {
                                builder.Append(s);
                            }
                            token = this.m_scanner.NextToken();
                        }
                        // The row is written back only if some token changed.
                        if (bRenamed)
                        {
                            this.SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref row, builder.ToString(), "Expression");
                            bChanged = true;
                        }
                    }
                }
            }
            if (bUpdate)
            {
                this.EnableUpdate(true);
            }
            return bChanged;
        }

        /// <summary>
        /// Returns the part after the last dot: 'A.B.C' gives 'C', and 'C' gives 'C'. Null, empty
        /// or 'A.' give null.
        /// </summary>
        private string GetLastSymbolName(string sFullSymName)
        {
            if (string.IsNullOrEmpty(sFullSymName))
            {
                return null;
            }
            int index = sFullSymName.LastIndexOf('.');
            if (index == -1)
            {
                return sFullSymName;
            }
            if (index == sFullSymName.Length - 1)
            {
                return null;
            }
            return sFullSymName.Substring(index + 1);
        }

        private void TestValueListFunction()
        {
        }

        private bool GetValueList(string sNew, out Hashtable htValues)
        {
            htValues = new Hashtable();
            string[] parts = sNew.Split(new char[] { '@' });
            for (int i = 0; i < parts.Length; i++)
            {
                string sPart = parts[i];
                if (sPart.Length > 0)
                {
                    int index = sPart.IndexOf('=');
                    if (index > 0)
                    {
                        string columnName = this.GetColumnName(sPart.Substring(0, index));
                        if (columnName == null)
                        {
                            return false;
                        }
                        htValues.Add(columnName, sPart.Substring(index + 1));
                    }
                }
            }
            return (htValues.Count > 0);
        }

        /// <summary>
        /// Case-insensitive lookup of sField in sValues, returning the sColumns entry at the same
        /// index, or null when it is not found.
        /// </summary>
        private string GetColumnName(string sField)
        {
            for (int i = 0; i < sValues.Length; i++)
            {
                if (string.Compare(sValues[i], sField, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return sColumns[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the override switch and info on the data set, then reapplies the overrides
        /// through RefreshOverrides. Does nothing without a data set.
        /// </summary>
        public void SetOverride(stOverride p_stInfo, bool p_bSet)
        {
            if (this.m_DataSet != null)
            {
                this.m_DataSet.m_bUseOverride = p_bSet;
                this.m_DataSet.m_st = p_stInfo;
                this.RefreshOverrides();
            }
        }

        /// <summary>
        /// Marks one symbol ReadOnly = 1 and records its override info. Returns false if there is
        /// no data set or no symbol with that ID.
        /// </summary>
        public bool SetSymbolOverride(int SymbolID, stOverride p_stInfo)
        {
            if (this.m_DataSet != null)
            {
                DataRow row = this.m_DataSet.SymbolTable.FindByID(SymbolID);
                if (row != null)
                {
                    row["ReadOnly"] = 1;
                    this.m_DataSet.AddOverrideInfoI(SymbolID, p_stInfo);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every symbol listed in FOverride that is still ReadOnly = 1 is set back to 0, and then
        /// the list is emptied.
        /// </summary>
        public void ClearOverrides()
        {
            if (this.m_DataSet != null)
            {
                DataRow row;
                foreach (int i in this.m_DataSet.FOverride.Keys)
                {
                    row = this.m_DataSet.SymbolTable.FindByID(i);
                    if ((row != null) && (((int)row["ReadOnly"]) == 1))
                    {
                        row["ReadOnly"] = 0;
                    }
                }
                this.m_DataSet.FOverride.Clear();
            }
        }
    }
}
