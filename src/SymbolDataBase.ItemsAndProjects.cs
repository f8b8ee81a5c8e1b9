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
        public int DeleteFromTable(DataTable dt, string pWhere, bool bFirst)
        {
            int num = 0;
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
                this.m_Exceptions.Add(ex);
                num = -1 * this.m_Exceptions.Count;
            }
            return num;
        }

        public int UpdateTable(DataTable dt, string pWhere, string pSet)
        {
            int num = 0;
            try
            {
                foreach (DataRow row in dt.Select(pWhere))
                {
                    DataRow current = row;
                    this.SetFields(dt, ref current, new char[] { '=', ';' }, pSet);
                }
            }
            catch (Exception ex)
            {
                this.m_Exceptions.Add(ex);
                num = -1 * this.m_Exceptions.Count;
            }
            return num;
        }

        public void SetFields(DataTable p_Dt, ref DataRow p_Dr, char[] p_Sep, string pSet)
        {
            if (p_Sep.Length != 2)
            {
                throw new Exception("Invalid Separators");
            }
            this.m_DataSet.FUserSymbol = false;
            StringBuilder builder = new StringBuilder();
            StringBuilder builder2 = new StringBuilder();
            int num = 0;
            string columnName = "";
            string str2 = "";
            foreach (char ch in pSet)
            {
                if (ch == p_Sep[0])
                {
                    if (num == 0)
                    {
                        columnName = builder.ToString().Trim();
                        if (p_Dt.Columns.IndexOf(columnName) == -1)
                        {
                            builder2.Append(p_Sep[1]);
                            builder2.Append(builder.ToString());
                            builder2.Append(p_Sep[0]);
                            builder.Length = 0;
                            num = 1;
                        }
                        else
                        {
                            num = 1;
                            builder.Length = 0;
                            if ((builder2.Length > 0) && (str2.Length > 0))
                            {
                                this.SetRowField(this.m_DataSet, p_Dt, ref p_Dr, builder2.ToString().Trim(), str2);
                                builder2.Length = 0;
                            }
                            str2 = columnName;
                        }
                    }
                    else
                    {
                        builder2.Append(ch);
                    }
                    continue;
                }
                if (ch == p_Sep[1])
                {
                    if (num == 0)
                    {
                        builder2.Append(p_Sep[1]);
                        builder2.Append(builder.ToString());
                        builder.Length = 0;
                    }
                    num = 0;
                    continue;
                }
                if (num == 0)
                {
                    builder.Append(ch);
                }
                else
                {
                    builder2.Append(ch);
                }
            }
            if (str2.Length > 0)
            {
                if (builder.Length > 0)
                {
                    builder2.Append(p_Sep[1]);
                    builder2.Append(builder.ToString());
                }
                if (builder2.Length > 0)
                {
                    this.SetRowField(this.m_DataSet, p_Dt, ref p_Dr, builder2.ToString().Trim(), str2);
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
            return this.UpdateTable(this.m_DataSet.GroupTable, pWhere, "Deleted = 1");
        }

        public string GetGroupItems(string pWhere, string pSort)
        {
            string str = "";
            try
            {
                foreach (DataRow row in this.m_DataSet.GroupTable.Select(pWhere, pSort))
                {
                    str = str + RowToString(this.GetGroupFormatString(), row);
                }
            }
            catch (Exception ex)
            {
                this.m_Exceptions.Add(ex);
            }
            return str;
        }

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

        public static string SCreateFormattedString(string pFields, string pValues)
        {
            string str = string.Empty;
            char[] separator = new char[] { '\t' };
            string[] strArray = pFields.Split(separator);
            string[] strArray2 = pValues.Split(separator);
            if (strArray.Length != strArray2.Length)
            {
                str = string.Empty;
                throw new Exception(string.Format("Field and value list size is not equal", new object[0]));
            }
            for (int i = 0; i < strArray.Length; i++)
            {
                str = str + string.Format("{0} = {1} ;", strArray[i], strArray2[i]);
            }
            return str;
        }

        public static string RowToString(string pFormat, DataRow dr)
        {
            StringBuilder builder = new StringBuilder();
            char[] separator = new char[] { '\t' };
            string[] strArray = pFormat.Split(separator);
            foreach (string str in strArray)
            {
                builder.Append(string.Format("{0}\t", dr[str.Trim()].ToString()));
            }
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

        public int AddUserType(string pUserType)
        {
            if (!pUserType.Contains("UserType"))
            {
                string str = pUserType.Trim();
                if (!str.EndsWith(";"))
                {
                    pUserType = pUserType + string.Format("; UserType = true", new object[0]);
                }
                else
                {
                    pUserType = pUserType + string.Format("UserType = true", new object[0]);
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

        public bool SignUpProject(string sProject)
        {
            return this.OpenPcdProject(sProject, false);
        }

        public bool OpenProject(string sProject)
        {
            return this.OpenPcdProject(sProject, true);
        }

        internal bool OpenPcdProject(string sProject, bool bOpen)
        {
            bool flag = false;
            DateTime now = DateTime.Now;
            int num = 0;
            int num2 = 0;
            try
            {
                this.m_DataSet.m_sProject = sProject;
                if (this.m_DataSet.FLocal && (this.m_Comm != null))
                {
                    this.m_Comm.OpenGlobalTable(sProject);
                    TimeSpan span = (TimeSpan)(DateTime.Now - now);
                    num = (span.Seconds * 0x3e8) + span.Milliseconds;
                    flag = true;
                    if (bOpen)
                    {
                        flag = this.CreateLocalCopy(ref this.m_DataSet, sProject);
                    }
                    span = (TimeSpan)(DateTime.Now - now);
                    num2 = (span.Seconds * 0x3e8) + span.Milliseconds;
                }
            }
            catch (Exception exception)
            {
                this.m_Trace.WriteLine(exception.Message);
                return false;
            }
            this.m_Trace.WriteLine(string.Format("SymDB: OpenProject finished : {0} {1}", num.ToString(), num2.ToString()));
            return flag;
        }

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

        public object Send(string sMessage)
        {
            object memoryMappedFile = null;
            if (this.m_Comm != null)
            {
                this.m_bHandleMessage = false;
                try
                {
                    memoryMappedFile = this.m_Comm.Send(sMessage);
                }
                finally
                {
                    this.m_bHandleMessage = true;
                }
                if (sMessage.StartsWith("GETDB=") || (null == memoryMappedFile))
                {
                    return memoryMappedFile;
                }
                ArrayList rgObj = new ArrayList();
                ArrayList list2 = memoryMappedFile as ArrayList;
                for (int i = 0; i < list2.Count; i++)
                {
                    if (list2[i] is ArrayList)
                    {
                        IEnumerator enumerator = (list2[i] as ArrayList).GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            object current = enumerator.Current;
                            rgObj.Add(current);
                        }
                    }
                    else
                    {
                        rgObj.Add(list2[i]);
                    }
                }
            }
            return memoryMappedFile;
        }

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
            this.Update(this.m_DataSet.FOwner, this.m_DataSet);
        }

        public void Update(string sFile, object obj)
        {
            if (this.m_Comm != null)
            {
                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();
                formatter.Serialize(stream, obj as Symbols);
                string name = Guid.NewGuid().ToString();
                MemoryMappedFile file = MemoryMappedFile.CreateNew(name, stream.Capacity);
                MemoryMappedViewStream stream2 = file.CreateViewStream(0L, (long) stream.Capacity);
                using (BinaryWriter writer = new BinaryWriter(stream2))
                {
                    writer.Write(stream.GetBuffer());
                }
                this.m_Comm.Update(sFile, name);
            }
        }

        public bool CreateLocalCopy(ref Symbols pDataSet, string sFile)
        {
            DateTime now = DateTime.Now;
            ArrayList rgObj = null;
            object memoryMappedFile = null;
            try
            {
                rgObj = (ArrayList)this.Send(string.Format("GETDB={0}", sFile));
                TimeSpan span = (TimeSpan)(DateTime.Now - now);
                this.m_Trace.WriteLine(string.Format("GETDB : {0} ", (span.Seconds * 0x3e8) + span.Milliseconds));
            }
            catch (Exception exception)
            {
                this.SendErrorMessageString(0x18a6, exception.Message, false);
                try
                {
                    rgObj = (ArrayList)this.Send(string.Format("GETDBS={0}", sFile));
                }
                catch (Exception exception2)
                {
                    this.SendErrorMessageString(0x18a6, exception2.Message, false);
                }
            }
            if ((rgObj != null) || (memoryMappedFile != null))
            {
                if ((rgObj != null) && (rgObj.Count > 0))
                {
                    if ((rgObj[0] is ArrayList) && ((rgObj[0] as ArrayList).Count > 0))
                    {
                        memoryMappedFile = (rgObj[0] as ArrayList)[0];
                    }
                    else
                    {
                        memoryMappedFile = rgObj[0];
                    }
                    if (memoryMappedFile is string)
                    {
                        string fileName = (string)memoryMappedFile;
                        FileStream stream = null;
                        stream = File.OpenRead(fileName);
                        if (stream != null)
                        {
                            BinaryFormatter formatter = new BinaryFormatter();
                            formatter.Binder = new SymbolsBinder();
                            memoryMappedFile = formatter.Deserialize(stream);
                            stream.Close();
                        }
                        File.Delete(fileName);
                    }
                }
                if (memoryMappedFile != null)
                {
                    pDataSet = (Symbols)memoryMappedFile;
                    if (pDataSet != null)
                    {
                        pDataSet.SetReadOnly(true);
                        pDataSet.FRemote = true;
                        pDataSet.FOwner = sFile;
                        TimeSpan span2 = (TimeSpan)(DateTime.Now - now);
                        this.m_Trace.WriteLine(string.Format("GETDB : {0} ", (span2.Seconds * 0x3e8) + span2.Milliseconds));
                        return true;
                    }
                }
            }
            return false;
        }

        public bool GetEditedFileState(string sFile)
        {
            ArrayList rgObj = (ArrayList)this.Send(string.Format("GETSTATE={0}", sFile));
            if ((rgObj != null) && (rgObj.Count > 0))
            {
                object obj2 = null;
                if ((rgObj[0] is ArrayList) && ((rgObj[0] as ArrayList).Count > 0))
                {
                    obj2 = (rgObj[0] as ArrayList)[0];
                }
                else if (rgObj[0] is bool)
                {
                    obj2 = rgObj[0];
                }
                if (obj2 != null)
                {
                    return (bool)obj2;
                }
            }
            return false;
        }

        public void SetGridLayout(string newLayout)
        {
            ArrayList result = (ArrayList)this.Send(string.Format("LAYOUT={0}", newLayout));
            if (this.GridStateChangedEvent != null)
            {
                this.GridStateChangedEvent(newLayout);
            }
        }

        public int SaveChangeList(string p_sFileName, bool p_bAll)
        {
            StringBuilder builder = new StringBuilder();
            List<int> info = new List<int>();
            List<DataRow> list2 = new List<DataRow>();
            foreach (DataRow row in this.m_DataSet.SymbolTable)
            {
                if (((string.Compare(row["FullName"].ToString(), row["OriginalName"].ToString(), false) != 0) && (((int)row["Deleted"]) == 0)) && ((((int)row["Hidden"]) == 0) && (p_bAll || (((int)row["ScopeID"]) == 1))))
                {
                    list2.Add(row);
                }
            }
            bool flag = false;
            foreach (DataRow row2 in list2)
            {
                if ((row2["FullName"].ToString().Length > 0) && (row2["OriginalName"].ToString().Length > 0))
                {
                    if ((Sasm52.PcdIsSymbolValid(row2["OriginalName"].ToString(), true) == 0) && (Sasm52.PcdIsSymbolValid(row2["FullName"].ToString(), true) == 0))
                    {
                        if (p_bAll || this.WasPublicAtLoad(row2))
                        {
                            builder.Append(string.Format("{0}={1}\r\n", row2["OriginalName"].ToString(), row2["FullName"].ToString()));
                            info.Add((int)row2["ID"]);
                        }
                    }
                    if (this.SymbolHasFatalError((int)row2["ID"]) || this.IsDuplicatedSymbol((int)row2["ID"]))
                    {
                        flag = true;
                    }
                }
            }
            if ((builder.Length > 0) && (this.m_Options.DisplayRenameDialog || flag))
            {
                RenameGlobalSymbolsForm2 form = new RenameGlobalSymbolsForm2();
                form.SetList(builder.ToString(), info, this.m_DataSet);
                DialogResult result = form.ShowDialog();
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
            this.m_DataSet.SetUpdate(false);
            this.SetUpdateSharedTable(false);
            foreach (DataRow row3 in list2)
            {
                row3["OriginalName"] = row3["FullName"].ToString();
            }
            this.m_DataSet.DisableUpdateCheck = true;
            foreach (DataRow row4 in this.m_DataSet.SymbolTable.Rows)
            {
                if ((row4["NewSym"] == DBNull.Value) || (((short)row4["NewSym"]) != 0))
                {
                    row4["NewSym"] = 0;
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
                if (list2.Count > 0)
                {
                    builder.Insert(0, string.Format("[{0}]\r\n", this.GetCorrectModuleName(this.m_DataSet.FOwner)));
                }
                string directoryName = Path.GetDirectoryName(p_sFileName);
                if ((directoryName.Length > 0) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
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
                this.SendErrorMessageString(0x18a6, exception.Message, false);
            }
            return -1;
        }

        private string GetCorrectModuleName(string sModule)
        {
            if (sModule.StartsWith("_BLOCKS_"))
            {
                return sModule.Substring(8);
            }
            return sModule;
        }

        private bool WasPublicAtLoad(DataRow p_dr)
        {
            if (((short)p_dr["NewSym"]) == 1)
            {
                return false;
            }
            string filterExpression = string.Format("SourceTable = 'SymbolTable' AND ClientID = {0}", p_dr["ID"]);
            DataRow[] rowArray = this.m_DataSet.UndoSymTable.Select(filterExpression, "timestamp ASC");
            if (((rowArray.Length > 0) && (string.Compare((string)rowArray[0]["ColName"], "Deleted", StringComparison.OrdinalIgnoreCase) == 0)) && (string.Compare((string)rowArray[0]["OldValue"], "1", StringComparison.OrdinalIgnoreCase) == 0))
            {
                return false;
            }
            foreach (DataRow row in rowArray)
            {
                if (string.Compare((string)row["ColName"], "ScopeID", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (string.Compare((string)row["OldValue"], 1.ToString(), StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return true;
        }

        public bool UpdateSymbols(string p_sFileName, bool p_bUpdateMessage)
        {
            bool flag = false;
            if (File.Exists(p_sFileName))
            {
                IniFile file = new IniFile();
                file.Read(p_sFileName);
                List<int> include = new List<int>();
                List<int> ignore = new List<int>();
                for (int i = 0; i < file.GetNumSections(); i++)
                {
                    string sectionName = file.GetSectionName(i);
                    if (sectionName != "SymbolChanges")
                    {
                        bool flag2 = this.m_bDisableEvents;
                        this.m_DataSet.Lock("UpdateSymbols");
                        if (!p_bUpdateMessage)
                        {
                            this.m_bDisableEvents = true;
                        }
                        for (int j = 0; j < file.GetNumEntries(i); j++)
                        {
                            string oldname = file.GetEntryName(i, j);
                            string newname = file.GetEntryValue(i, j);
                            Hashtable values;
                            if (newname.StartsWith("@"))
                            {
                                if ((string.Compare(sectionName, this.GetCorrectModuleName(this.m_DataSet.FOwner), false) == 0) && this.GetValueList(newname, out values))
                                {
                                    foreach (DataRow match in this.m_DataSet.SymbolTable.Select(string.Format("FullName Like '{0}' AND ScopeID = {1}", oldname.Replace("'", "''"), 1.ToString())))
                                    {
                                        DataRow row = match;
                                        if (!include.Contains((int)row["ID"]))
                                        {
                                            include.Add((int)row["ID"]);
                                            foreach (string key in values.Keys)
                                            {
                                                this.SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref row, (string)values[key], key);
                                            }
                                        }
                                        flag = true;
                                    }
                                }
                            }
                            else if (string.Compare(sectionName, this.GetCorrectModuleName(this.m_DataSet.FOwner), false) != 0)
                            {
                                foreach (DataRow match in this.m_DataSet.SymbolTable.Select(string.Format("FullName Like '{0}' AND ScopeID = {1}", oldname.Replace("'", "''"), 2.ToString())))
                                {
                                    DataRow row2 = match;
                                    if (!include.Contains((int)row2["ID"]))
                                    {
                                        include.Add((int)row2["ID"]);
                                        int info2 = (int)row2["GroupID"];
                                        this.SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref row2, newname, "FullName");
                                        if (info2 != -1)
                                        {
                                            this.DeleteEmptyGroup(info2);
                                        }
                                    }
                                    flag = true;
                                }
                                flag |= this.UpdateExpression(oldname, newname, ref ignore, -1);
                            }
                        }
                        this.m_bDisableEvents = flag2;
                        this.m_DataSet.UnLock("UpdateSymbols");
                    }
                }
            }
            return flag;
        }

        public bool UpdateExpression(string sOld, string sNew, ref List<int> IgnoreList, int symbolid)
        {
            bool update = this.m_DataSet.Update;
            if (update)
            {
                this.EnableUpdate(false);
            }
            if (this.m_scanner == null)
            {
                this.m_scanner = new Scanner();
            }
            bool flag2 = false;
            string lastSymbolName = this.GetLastSymbolName(sOld);
            if (lastSymbolName != null)
            {
                foreach (DataRow match in this.m_DataSet.SymbolTable.Select(string.Format("Expression Like '*{0}*' AND ScopeID <> {1}", lastSymbolName.Replace("'", "''"), 2.ToString())))
                {
                    DataRow row = match;
                    if (!IgnoreList.Contains((int)row["ID"]))
                    {
                        IgnoreList.Add((int)row["ID"]);
                        string pValue = (string)row["Expression"];
                        StringBuilder builder = new StringBuilder();
                        bool flag3 = false;
                        this.m_scanner.StartStringScan(pValue);
                        ScannerToken token = this.m_scanner.NextToken();
                        string s = null;
                        while (token != ScannerToken.EndToken)
                        {
                            this.m_scanner.GetTokenString(ref s);
                            if ((token == ScannerToken.IdentifierToken) && (s != null))
                            {
                                // An identifier that is not renamed below is kept as it is.
                                int iLength = builder.Length;
                                int startIndex = s.IndexOf(lastSymbolName);
                                int length = lastSymbolName.Length;
                                if (((s.Length <= lastSymbolName.Length) || (startIndex <= 0) || (s[startIndex - 1] == '.')) && (((startIndex + length) >= s.Length) || (s[startIndex + length] == '.')))
                                {
                                    if (string.Compare(s, sOld, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        DataRow[] localRows = this.m_DataSet.SymbolTable.Select(string.Format("Name Like '{0}' AND GroupID = {2} AND ScopeID <> {1}", sOld.Replace("'", "''"), 2.ToString(), row["GroupID"]));
                                        DataRow[] globalRows = null;
                                        if ((this.m_gDataSet != null) && (lastSymbolName == sOld) && (((int)row["GroupID"]) != -1))
                                        {
                                            StringBuilder fullName = new StringBuilder();
                                            fullName.AppendFormat("{0}{1}", ((string)row["FullName"]).Substring(0, ((string)row["FullName"]).LastIndexOf('.') + 1), lastSymbolName);
                                            globalRows = this.m_gDataSet.SymbolTable.Select(string.Format("FullName Like '{0}' AND ScopeID = {1}", fullName.ToString().Replace("'", "''"), 1.ToString()));
                                        }
                                        if ((localRows.Length == 1) && (((int)localRows[0]["ID"]) == symbolid))
                                        {
                                            localRows = null;
                                        }
                                        if (((localRows == null) || (localRows.Length == 0)) && ((globalRows == null) || (globalRows.Length == 0)))
                                        {
                                            builder.Append(sNew);
                                            flag3 = true;
                                        }
                                    }
                                    else if (s.StartsWith(".") && (string.Compare(s.Substring(1), sOld, StringComparison.OrdinalIgnoreCase) == 0))
                                    {
                                        builder.Append(sNew);
                                        flag3 = true;
                                    }
                                    else
                                    {
                                        int num7 = sOld.LastIndexOf('.');
                                        int num8 = ((string)row["FullName"]).LastIndexOf('.');
                                        if (((num7 != -1) && (num7 == num8)) && (string.Compare((string)row["FullName"], 0, sOld, 0, num7) == 0))
                                        {
                                            if (string.Compare((string)row["FullName"], 0, sNew, 0, num7) == 0)
                                            {
                                                builder.Append(sNew.Remove(0, num7 + 1));
                                                flag3 = true;
                                            }
                                            else
                                            {
                                                builder.Append(sNew);
                                                flag3 = true;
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
                        if (flag3)
                        {
                            this.SetRowField(this.m_DataSet, this.m_DataSet.SymbolTable, ref row, builder.ToString(), "Expression");
                            flag2 = true;
                        }
                    }
                }
            }
            if (update)
            {
                this.EnableUpdate(true);
            }
            return flag2;
        }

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
            int num2 = sFullSymName.Length - 1;
            if (index == num2)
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
            string[] strArray = sNew.Split(new char[] { '@' });
            string[] strArray2 = strArray;
            for (int i = 0; i < strArray2.Length; i++)
            {
                string str = strArray2[i];
                if (str.Length > 0)
                {
                    int index = str.IndexOf('=');
                    if (index > 0)
                    {
                        string columnName = this.GetColumnName(str.Substring(0, index));
                        if (columnName == null)
                        {
                            return false;
                        }
                        htValues.Add(columnName, str.Substring(index + 1));
                    }
                }
            }
            return (htValues.Count > 0);
        }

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

        public void SetOverride(stOverride p_stInfo, bool p_bSet)
        {
            if (this.m_DataSet != null)
            {
                this.m_DataSet.m_bUseOverride = p_bSet;
                this.m_DataSet.m_st = p_stInfo;
                this.RefreshOverrides();
            }
        }

        public bool SetSymbolOverride(int SymbolID, stOverride p_stInfo)
        {
            if (this.m_DataSet != null)
            {
                DataRow row1 = this.m_DataSet.SymbolTable.FindByID(SymbolID);
                if (row1 != null)
                {
                    row1["ReadOnly"] = 1;
                    this.m_DataSet.AddOverrideInfoI(SymbolID, p_stInfo);
                    return true;
                }
            }
            return false;
        }

        public void ClearOverrides()
        {
            if (this.m_DataSet != null)
            {
                DataRow o;
                foreach (int i in this.m_DataSet.FOverride.Keys)
                {
                    o = this.m_DataSet.SymbolTable.FindByID(i);
                    if ((o != null) && (((int)o["ReadOnly"]) == 1))
                    {
                        o["ReadOnly"] = 0;
                    }
                }
                this.m_DataSet.FOverride.Clear();
            }
        }
    }
}
