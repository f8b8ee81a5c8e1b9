/*
 * Wraps a Symbols data set (symbols, groups, tags, type templates, parameters) behind an API that
 * mostly returns integer codes: a row ID or Ok on success, a negative index into the exception
 * list on failure. Text symbols enter through Insert, which hands them to ParseSymbol. ParseSymbol
 * cuts the line into columns using the field layout set by SetSymbolParser, and it can also apply
 * default values and tags and refresh external symbols from the global database. Deletion is soft:
 * rows are flagged Deleted and Compact removes them later. Init must run before the other members,
 * because they use m_DataSet without checking it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.ComponentModel;
using ElveRo.PG5.Build;
using System.Windows.Forms;
using ElveRo.PG5.SymbolManager;
using System.Xml.Serialization;
using System.Windows.Forms.Design;
using System.IO;
using System.Drawing.Design;
using ElveRo.PG5.Remotable;

namespace ElveRo.PG5.SymbolDB
{
	[Serializable, CLSCompliant(true)]
	public partial class SymbolDataBase : IMessageHandler
	{
		public event GridStateChangedDelegate GridStateChangedEvent;
		public event ModuleNameChangedDelegate ModuleNameChangedEvent;
		public event SymbolChangedDelegate SymbolReferenceEvent;
		public event SymbolSelectedDelegate SymbolSelectedEvent;
		private bool m_bModified;

		public Symbols m_DataSet;
        private Symbols m_gDataSet;
        private Symbols m_mDataSet;
        private Symbols m_checkDataSet;
		/// <summary>
		/// Splitting a "{Field}sep{Field}sep" layout on braces gives alternating entries: even
		/// indexes are literal separators and odd indexes are column names. ParseSymbol depends on
		/// that alternation.
		/// </summary>
		private string[] m_ParserFields = cDefaultParser.Split(new char[] { '{', '}' });
        private bool m_bAddToGlobal;
        private bool CreateTagGroupWithPriority;
        private RemoteClass m_Comm;
        private int m_iUpdateCounter;
        const int iLastTimerDefault = 31;
        private bool _dbinited;
        private bool m_bCollectEvents;
        private bool m_bDisableModifyEvent;
        private Scanner m_scanner;
        private ModifiedDelegate m_ModifiedEvent;
        private SymbolChangedDelegate m_UpdateSymbolEvent;
        private SymbolChangedDelegate m_SymbolChangedEvent;
        /// <summary>
        /// Setting this marks the data set as an import database and makes it read-only. It then
        /// turns on override permissions so that comment, name, scope, tags and address stay
        /// editable but the type does not.
        /// </summary>
        public bool ImportDB
        {
            get
            {
                if (m_DataSet == null) return false;
                return m_DataSet.m_bImportDB;
            }
            set 
            {
                if (m_DataSet == null) return;
                m_DataSet.m_bImportDB = value;
                m_DataSet.SetReadOnly(true);
                stOverride ov = new stOverride();
                ov.EditComment = true;
                ov.EditName = true;
                ov.EditScope = true;
                ov.EditType = false;
                ov.EditTags = true;
                ov.EditAddress = true;
                SetOverride(ov,true);
            }
        }
        public bool TemplateDB
        {
            get
            {
                if (m_DataSet == null) return false;
                return m_DataSet.m_bTemplateDB;
            }
            set
            {
                if (m_DataSet == null) return;
                m_DataSet.m_bTemplateDB = value;
            }
        }
        public bool LockSystemGroups
        {
            get
            {
                if (m_DataSet == null) return false;
                return m_DataSet.LockSystemGroups;
            }
            set
            {
                if (m_DataSet == null) return;
                m_DataSet.LockSystemGroups = value;
            }
        }
        public bool AddToModule
        {
            get { return m_bAddToModule; }
            set
            {
                m_bAddToModule = value;
            }
        }
        public bool AddToGlobal
        {
            get { return m_bAddToGlobal; }
            set
            {
                m_bAddToGlobal = value;
            }
        }
        private ShowErrorMsgDelegate m_ShowErrorMsgEvent;
        private MethodInvoker m_DisplayErrorWnd;
        private DeleteErrorMsgDelegate m_DeleteErrorMsgEvent;
        private SelectSymbolDelegate m_SelectSymbolEvent;
        private ShowStatusMsgDelegate m_ShowStatusMsgEvent;
        private bool m_bDisableEvents;

        [NonSerialized]
        private BackgroundWorker bw;
        private bool m_bCollectSyntaxChecking;
        private bool IgnoreRowChange;
        private bool m_bIgnoreMessage;
        private Hashtable _moduleFiles;
        public SEOptions Options
        {
            get
            {
                return m_Options;
            }
            set
            {
                m_Options = value;
            }
        }

        /// <summary>
        /// Options are replaced by the deserialized file when it exists. The GetString callback is
        /// attached afterwards because the new object does not carry it, and Modified is cleared so
        /// a fresh load counts as unchanged.
        /// </summary>
        public void LoadOptions()
        {
            if (SEOptions.SEOptionFile != null && System.IO.File.Exists(SEOptions.SEOptionFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SEOptions));
                if (serializer != null)
                {
                    using (TextReader tr = new StreamReader(SEOptions.SEOptionFile))
                    {
                        m_Options = (SEOptions)serializer.Deserialize(tr);
                    }
                }
                m_Options.GetString = new CallbackGetString(this.GetErrorMessage);
                m_Options.Modified = false;
            }
            else
            {
                m_Options.GetString = new CallbackGetString(this.GetErrorMessage);
            }
        }

        public bool HasReferenceHandler()
        {
            return SymbolReferenceEvent != null;
        }

        public void ShowReference(int iID)
        {
            if (SymbolReferenceEvent != null)
            {
                SymbolReferenceEvent(iID, iID.ToString());
            }
        }

        /// <summary>
        /// Serialization failures are swallowed. Because Modified is reset only after a successful
        /// write, a failed save leaves the options flagged as modified.
        /// </summary>
        public void SaveOptions()
        {
            if (SEOptions.SEOptionFile != null)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SEOptions));
                    if (serializer != null)
                    {
                        using (TextWriter tw = new StreamWriter(SEOptions.SEOptionFile))
                        {
                            serializer.Serialize(tw, m_Options);
                        }
                    }
                    m_Options.Modified = false;
                }
                catch (Exception)
                {
                    //do nothing
                }
            }
        }

        public void SetCreateTag(bool bEnable)
        {
            this.CreateTagGroupWithPriority = bEnable;
        }

        /// <summary>
        /// Both message handlers pass straight through to the connection handlers, which is how the
        /// IMessageHandler contract is met.
        /// </summary>
        public object SendMessageHandler(string p_sMessage)
        {
            return ConnMessageReceived(p_sMessage);
        }

        public void UpdateMessageHandler(string p_sFile, object p_obj)
        {
            ConnUpdateMessageReceived(p_sFile, p_obj);
        }

        /// <summary>
        /// Null clears the connection. A non-null object that is not a RemoteClass leaves the
        /// current connection unchanged.
        /// </summary>
        public void SetCommObject(object p_remote)
        {
            if (p_remote != null &&
                p_remote is RemoteClass)
            {
                m_Comm = p_remote as RemoteClass;
            }
            else if (p_remote == null)
            {
                m_Comm = null;
            }
        }

        public object GetCommObject()
        {
            return m_Comm;
        }
		/// <summary>
		/// When module insertion is on and a module set exists, the module path is used and the
		/// main set's flags are not touched. Otherwise, update checks and user-symbol tracking are
		/// turned off for the parse and turned back on afterwards. The returned code is the new
		/// row's ID, Ok if the line did not match the layout, or -n after the n-th recorded
		/// exception.
		/// </summary>
		public int Insert(string pSymbol)
		{
            if (m_bAddToModule && m_mDataSet != null)
                return InsertToModule(pSymbol);
            m_DataSet.DisableUpdateCheck = true;
            int retCode = (int)SymbolErrors.Ok;

            m_DataSet.FUserSymbol = false;
            try
            {
                // External symbols are refreshed from the global database only when this object
                // and its data set have both finished initialising. Before that, rows are added as
                // they were parsed.
                bool bUpdate = _dbinited && m_DataSet.Inited;

                DataRow dr = ParseSymbol(m_DataSet, pSymbol, true, bUpdate);
                if (dr != null)
                {
                    retCode = (int)dr["ID"];
                }
            }
            catch (Exception e)
            {
                m_Exceptions.Add(e);
                retCode = -1 * m_Exceptions.Count;
            }

            if (m_DataSet.m_bUseOverride)
            {
                m_DataSet.AddOverrideInfoI(retCode, m_DataSet.m_st);
            }

            m_DataSet.DisableUpdateCheck = false;
            m_DataSet.FUserSymbol = true;

            return retCode;
		}
        /// <summary>
        /// Module inserts never request the external-symbol update, and they skip the update-check
        /// and override handling that the main-set path does.
        /// </summary>
        public int InsertToModule(string pSymbol)
        {
            int retCode = (int)SymbolErrors.Ok;
            if (m_mDataSet != null)
            {
                m_mDataSet.FUserSymbol = false;
                try
                {
                    DataRow dr = ParseSymbol(m_mDataSet, pSymbol, true, false);
                    if (dr != null)
                    {
                        retCode = (int)dr["ID"];
                    }
                }
                catch (Exception e)
                {
                    m_Exceptions.Add(e);
                    retCode = -1 * m_Exceptions.Count;
                }
                m_mDataSet.FUserSymbol = true;
            }
            return retCode;
        }

        /// <summary>
        /// Walks the layout fields in order and consumes pSymbol from the left. For each separator
        /// it takes the text before the separator's first occurrence as the value of the preceding
        /// column. Example: with layout "{FullName};{Type};" the input "Motor.Speed;R;" gives
        /// FullName "Motor.Speed" and Type "R". If any separator is missing from the remaining
        /// text, the method returns null and adds nothing.
        /// </summary>
        public DataRow ParseSymbol(Symbols p_pDataSet, string pSymbol, bool p_bAddToTable, bool p_bUpdate)
        {
            p_pDataSet.FUserSymbol = false;
            DataRow dr = p_pDataSet.SymbolTable.NewRow();
            // The ID that NewRow assigned automatically is saved so it can be restored if the
            // parsed ID collides with an existing row.
            int value = (int)dr["ID"];
            bool bField = false;
            string sField = "";
            string valueString = "";
            string fullName = "";
            // Failed column sets are stored as column/value pairs. Only the first pair is written
            // to the error table.
            List<string> strErrs = new List<string>();
            foreach (string s in m_ParserFields)
            {
                if (bField)
                {
                    sField = s.Trim();
                }
                else
                {
                    // The leading literal entry has no preceding field (sField is still empty) and
                    // is skipped. So are empty separators.
                    if (s.Length > 0 && sField.Length > 0)
                    {
                        int pos = pSymbol.IndexOf(s);
                        if (pos > -1)
                        {
                            valueString = pSymbol.Substring(0, pos);
                            pSymbol = pSymbol.Remove(0, pos + s.Length);
                            // FullName is held back and applied after the other columns, so name
                            // handling can use the Type and ID parsed later in the line.
                            if (sField == "FullName")
                            {
                                // A name starting with "__ABS_" in any case is treated as no name,
                                // which leads to the hidden-row rule further down.
                                if (valueString.StartsWith("__ABS_",StringComparison.OrdinalIgnoreCase))
                                {
                                    valueString = string.Empty;
                                }
                                fullName = valueString;
                            }
                            else
                            {
                                // In an import database, a Size above 1 rewrites the already
                                // parsed Expression as "{bit or unit} [size] {type}". Expression
                                // must therefore come before Size in the layout to be rewritten.
                                if (p_pDataSet.m_bImportDB && (string.Compare(sField, "Size", true) == 0))
                                {
                                    int mul;
                                    if (int.TryParse(valueString, out mul) && mul > 1)
                                    {
                                        string addr = dr["Expression"].ToString();
                                        int bit;
                                        string mem, unit, type;
                                        if (Symbols.GetAddressSizeValue(addr, out bit, out mem, out unit, out type))
                                        {
                                            dr["Expression"] = string.Format("{0} [{1}] {2}", bit.ToString(), mul.ToString(), type).Trim();
                                        }
                                        else
                                        {
                                            dr["Expression"] = string.Format("{0} [{1}] {2}", unit, mul.ToString(), type).Trim();
                                        }
                                    }
                                }
                                if (!SetRowField(p_pDataSet, p_pDataSet.SymbolTable, ref dr, valueString, sField))
                                {
                                    strErrs.Add(sField);
                                    strErrs.Add(valueString);
                                }
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                bField = !bField;
            }
            // Default values in "Column=Value;..." form are applied after the parsed columns.
            dr["BlockID"] = -1; //all new symbols are global if parsing not includes block
            if (m_DefaultValue.Length > 0)
            {
                char[] delimiters = new char[] { '=', ';' };
                SetFields(p_pDataSet.SymbolTable, ref dr, delimiters, m_DefaultValue);
            }
            string symbolType = dr["Type"].ToString();
            if (p_pDataSet.FBlockTypes.ContainsKey(symbolType))
            {
                dr["IsBlock"] = 1;
            }
            // The position is the row count before the add plus one, so the first symbol in an
            // empty table gets 1.
            dr["SortIndex"] = p_pDataSet.SymbolTable.Rows.Count+1;
			dr["SortID"] = p_pDataSet.SymbolTable.Rows.Count+1;
            if (fullName.Length > 0)
            {
                // When adding to the table, the name goes through the data set's column setter so
                // its checks apply. Otherwise it is written directly, and Name becomes the last
                // dot-separated segment: "Motor.Speed" gives "Speed".
                if (p_bAddToTable)
                {
                    if (!SetRowField(p_pDataSet, p_pDataSet.SymbolTable, ref dr, fullName, "FullName"))
                    {
                        strErrs.Add("FullName");
                        strErrs.Add(fullName);
                    }
                    if(!SetRowField(p_pDataSet, p_pDataSet.SymbolTable, ref dr, fullName, "OriginalName"))
                    {
                        strErrs.Add("OriginalName");
                        strErrs.Add(fullName);
                    }
                }
                else
                {
                    string[] tokens = fullName.Split('.');
                    dr["FullName"] = fullName;
                    dr["Name"] = tokens[tokens.Length - 1];
                    dr["OriginalName"] = fullName;
                }
            }
            else
            {
                // A row with neither a name nor a type is kept but marked hidden.
                if (dr["Type"]==DBNull.Value || string.IsNullOrEmpty((string)dr["Type"]))
                    dr["Hidden"] = 1;
            }
            // A parsed ID that already exists in the table is replaced by the automatically
            // assigned one, so the add does not clash on the key.
            if (dr["ID"] != DBNull.Value &&
                ((int)dr["ID"] != value) &&
                (p_pDataSet.SymbolTable.FindByID((int)dr["ID"]) != null))
            {
                dr["ID"] = value;
            }
            // Symbols loaded before initialisation finishes are not flagged as new.
            if (!p_pDataSet.Inited)
            {
                dr["NewSym"] = 0;
            }
            if (p_bAddToTable)
            {
                string strPriority = string.Empty;
                p_pDataSet.SymbolTable.Rows.Add(dr);
				// With priority tagging on, a comment such as "(3) Pump" adds the tag "Prio3". The
				// length check above 3 keeps the index-2 read in range.
				if (CreateTagGroupWithPriority && dr["Comment"].ToString().Length > 3)
                {
                    string comment = (string)dr["Comment"];
                    if (comment[0] == '(' && comment[2] == ')' && Char.IsNumber(comment[1]))
                    {
                        strPriority = string.Format("Prio{0}", comment[1]);
                    }
                }
                string strTag = dr["Tags"].ToString();
                if (strPriority.Length > 0)
                {
                    strTag = strTag + "," + strPriority;
                }
                if (strTag.Length > 0)
                {
                    // Tags are comma-separated and trimmed, and empty entries are skipped. A tag
                    // ID of -1 means the tag could not be obtained, and that tag is not linked.
                    // The tag string is rebuilt once, after all links are made.
                    string[] tags = strTag.Split(',');
                    foreach (string t in tags)
                    {
                        if (t.Trim().Length > 0)
                        {
                            int tagid = AddTag(t.Trim(),string.Empty,false);
                            if (tagid != -1)
                            {
                                p_pDataSet.AddSymbolToTagGroupI((int)dr["ID"], tagid);
                            }
                        }
                    }
                    p_pDataSet.BuildTagString((int)dr["ID"]);
                }
                // The module name is taken from the main set's owner, even when parsing into
                // another set.
                if (p_bUpdate && (int)dr["ScopeID"] == (int)Symbols.Scopes.External)
                {
                    bool bAdd;
                    string sName = GetModuleName(m_DataSet.FOwner, out bAdd);
                    UpdateSymbolFromGlobal(dr, sName, true);
                }
                if (strErrs.Count > 0)
                {
                    p_pDataSet.FillSymErrorTable((int)dr["ID"], strErrs[0],
                        string.Format("Column set error on '{0}' {1}:{2}",
                        fullName, strErrs[0], strErrs[1]),
                        6031, true);
                }
            }
            p_pDataSet.FUserSymbol = true;
            
			return dr;
		}
        public bool SetRowField(Symbols p_ds, DataTable dt, ref DataRow dr, string pValue, string sColumn)
        {
            return p_ds.SetRowField(dt, ref dr, pValue, sColumn);
        }

		/// <summary>
		/// Re-selecting the current layout, compared without regard to case, is a no-op. A new
		/// layout is checked before it is adopted: each field must be an existing column, and each
		/// field must be followed by a non-empty separator. So "{A}{B}" and "{A},{B}" both fail
		/// with "Missing separator". On failure the previous layout name is restored. Layouts that
		/// already passed are cached in m_Parsers and re-split without being checked again.
		/// </summary>
		public int SetSymbolParser(string pFormat)
		{
			int retCode = (int)SymbolErrors.Ok;
			if (string.Compare(m_StringParser, pFormat, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return retCode;
			}
			string oldp = m_StringParser;
			m_StringParser = pFormat;

			if (!m_Parsers.Contains(m_StringParser))
			{
				try
				{
					bool bField = false;
					char[] del = new char[] { '{', '}' };
					string[] strParserFields = m_StringParser.Split(del);
					string sField = "";
					foreach (string s in strParserFields)
					{
						if (bField)
						{
							sField = s.Trim();
							if(m_DataSet.SymbolTable.Columns.IndexOf(sField)==-1)
								throw new Exception(string.Format("Invalid Column name : {0}",sField));
						}
						else
						{
							if ((s.Length == 0) && (sField.Length > 0))
							{
								throw new Exception("Missing separator");
							}
						}
						bField = !bField;
					}
					m_ParserFields = strParserFields;
                    m_Parsers.Add(m_StringParser);
				}
				catch (System.Exception e)
				{
					m_Exceptions.Add(e);
					retCode = -1 * m_Exceptions.Count;
					m_StringParser = oldp;
				}
			}
			else
			{
				char[] del = new char[] { '{', '}' };
				string[] strParserFields = m_StringParser.Split(del);
                m_ParserFields = strParserFields;
			}
			return retCode;
		}
		public int SetDefaultValue(string pSet)
		{
			m_DefaultValue = pSet;
			return (int)SymbolErrors.Ok;
		}
		public void Clear()
		{
            EnableUpdate(false);
            m_DataSet.ClearTables();
            EnableUpdate(true);
		}
		/// <summary>
		/// Rows are only flagged as deleted, which keeps them available to Compact. An invalid
		/// filter expression is recorded as an exception.
		/// </summary>
		public int Delete(string pCondition)
		{
		
			int retCode = (int)SymbolErrors.Ok;
			m_DataSet.FUserSymbol = false;
			try
			{
				DataRow[] drArray = m_DataSet.SymbolTable.Select(pCondition);
				foreach (DataRow dr in drArray)
				{
					dr["Deleted"] = 1;
				}
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
				retCode = -1 * m_Exceptions.Count;
			}

			m_DataSet.FUserSymbol = true;

			return retCode;
			
		}
		/// <summary>
		/// After flagging the symbols, each distinct owning group is pruned once, and pruning
		/// continues up through its parent groups while they are empty. Group -1 means no group.
		/// </summary>
		public int DeleteSymbolWithGroup(string pCondition)
		{

			int retCode = (int)SymbolErrors.Ok;

			List<int> groups = new List<int>();

			m_DataSet.FUserSymbol = false;
			try
			{
				DataRow[] drArray = m_DataSet.SymbolTable.Select(pCondition);
				foreach (DataRow dr in drArray)
				{
					dr["Deleted"] = 1;
					if ((int)dr["GroupID"] != -1
						&& !groups.Contains((int)dr["GroupID"]))
						groups.Add((int)dr["GroupID"]);
				}
				foreach (int i in groups)
				{
					DeleteEmptyGroup(i);
				}
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
				retCode = -1 * m_Exceptions.Count;
			}

			m_DataSet.FUserSymbol = true;

			return retCode;

		}


		public int GetGroupOfSymbol(int id)
		{
			DataRow dr = m_DataSet.SymbolTable.FindByID(id);
			if (dr == null)
				return -1;
			return (int)dr["GroupID"];
		}
		/// <summary>
		/// Returns null for an unknown group. Otherwise it returns a list, possibly empty, of
		/// unreferenced symbols in the group and all of its subgroups.
		/// </summary>
		public List<int> GetUnusedSymbolsInGroup(int grid)
		{
			DataRow d = m_DataSet.GroupTable.FindByID(grid);
			if (d == null) return null;
			List<int> ids = new List<int>();
			getUnusedSymbolsOfGroup(grid, ref ids);
			return ids;
		}
        /// <summary>
        /// The name is used as a LIKE pattern with quotes doubled, so wildcard characters in it
        /// still match. Only the first undeleted match is pruned.
        /// </summary>
        public bool DeleteEmptyGroup(string sGroupName)
        {
            DataRow[] dr1Array = m_DataSet.GroupTable.Select(string.Format("FullName LIKE '{0}' AND Deleted = 0",
                (sGroupName ?? string.Empty).Replace("'", "''")));
            if (dr1Array == null || dr1Array.Length < 1)
                return false;
            return DeleteEmptyGroup((int)dr1Array[0]["ID"]);
        }
        /// <summary>
        /// Flags the group as deleted only if it is empty, then tries its parent the same way.
        /// Example: if C is inside B inside A and C becomes empty, C is flagged, and then B is
        /// tested.
        /// </summary>
        public bool DeleteEmptyGroup(int id)
		{
			DataRow d = m_DataSet.GroupTable.FindByID(id);
			if (d == null)
				return false;
			if (!IsGroupEmpty(d))
				return false;
			d["Deleted"] = 1;
			if (((int)d["GroupID"]) != -1)
				DeleteEmptyGroup((int)d["GroupID"]);
			return true;
		}
		/// <summary>
		/// Deletes each unreferenced symbol and prunes its group. The group itself is pruned last,
		/// after its subgroups may have emptied.
		/// </summary>
		private bool deleteUnusedSymbolsOfGroup(int id)
		{
			DataRow dr = m_DataSet.GroupTable.FindByID(id);
			if (dr == null) return false;
			if (IsGroupEmpty(dr)) return true;
			List<int> ids = new List<int>();
			getUnusedSymbolsOfGroup((int)dr["ID"], ref ids);
			foreach (int i in ids)
			{
				DataRow r = m_DataSet.SymbolTable.FindByID(i);
				int gid = (int)r["GroupID"];
				m_DataSet.DeleteSymbol(i);
				DeleteEmptyGroup(gid);
			}
			DeleteEmptyGroup(id);
			return true;
		}
		/// <summary>
		/// Symbols count as unused when their reference count is zero. Deleted and hidden symbols
		/// are not considered. Results are appended to syms, recursing depth-first into subgroups.
		/// </summary>
		private bool getUnusedSymbolsOfGroup(int groupid, ref List<int> syms)
		{

			DataRow[] drArray = m_DataSet.SymbolTable.Select(string.Format("GroupID = {0} AND Deleted = 0 AND Hidden = 0", groupid));
			foreach (DataRow dr in drArray)
			{
				if (GetReferenceCount(string.Format("SymbolID = {0}", dr["ID"])) == 0)
				{
					syms.Add((int)dr["ID"]);
				}
			}
			drArray = m_DataSet.GroupTable.Select(string.Format("GroupID = {0} AND Deleted = 0", groupid));
			foreach (DataRow d in drArray)
			{
				getUnusedSymbolsOfGroup((int)d["ID"], ref syms);
			}
			return true;
		}
		/// <summary>
		/// A group is empty when it has no visible, undeleted symbols and every undeleted subgroup
		/// is empty. Hidden symbols do not keep a group alive, and a null row is not empty.
		/// </summary>
		private bool IsGroupEmpty(DataRow p_grRow)
		{
			if (p_grRow == null)
				return false;
			DataRow[] symArray = m_DataSet.SymbolTable.Select(string.Format("GroupID = {0} AND Deleted = 0 AND Hidden = 0", p_grRow["ID"]));
			if (symArray.Length > 0)
				return false;
			DataRow[] grArray=m_DataSet.GroupTable.Select(string.Format("GroupID = {0} AND Deleted = 0", p_grRow["ID"]));
			foreach (DataRow d in grArray)
			{
				if (IsGroupEmpty(d))
					continue;
				else
					return false;
			}
			return true;
		}
		/// <summary>
		/// Physically removes rows previously flagged by Delete.
		/// </summary>
		public int Compact()
		{
			int retCode = (int)SymbolErrors.Ok;
			m_DataSet.FUserSymbol = false;
			try
			{
				DataRow[] drArray = m_DataSet.SymbolTable.Select("Deleted = 1");
				foreach (DataRow dr in drArray)
				{
					m_DataSet.SymbolTable.Rows.Remove(dr);
				}
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
				retCode = -1 * m_Exceptions.Count;
			}
			m_DataSet.FUserSymbol = true;
			return retCode;
		}
		public int Update(string pCondition, string pSet)
		{
			m_DataSet.FUserSymbol = false;
			int retCode = (int)SymbolErrors.Ok;
            try
			{
				DataRow[] drArray = m_DataSet.SymbolTable.Select(pCondition);
				foreach (DataRow dr1 in drArray)
				{
					DataRow dr = dr1;
					char[] delimiters = new char[] { '=', ';' };
					// Applies "Column=Value;..." to each matching row. A symbol check runs only
					// after the data set has been initialised: the set's own check, which also
					// handles deleted and hidden symbols, then the editor's (check set, ranges).
					SetFields(m_DataSet.SymbolTable, ref dr, delimiters, pSet);
                    if (m_DataSet.Inited)
                    {
                        m_DataSet.CheckSymbol((int)dr["ID"], m_bAddressMode);
                        CheckSymbol(dr, true);
                    }
				}
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
				retCode = -1 * m_Exceptions.Count;
			}
			m_DataSet.FUserSymbol = true;

			return retCode;
		}
		/// <summary>
		/// The new ID is routed through the data set's column setter so its checks apply. An
		/// unknown old ID changes nothing and still returns Ok.
		/// </summary>
		public int UpdateID(long pOld, long pNew)
		{
			m_DataSet.FUserSymbol = false;
			int retCode = (int)SymbolErrors.Ok;
            try
			{
                DataRow dr = m_DataSet.SymbolTable.FindByID((int)pOld);
				if (dr != null)
				{
                    SetRowField(m_DataSet, m_DataSet.SymbolTable, ref dr, pNew.ToString(), "ID");
				}
			}
			catch (Exception e)
			{
				m_Exceptions.Add(e);
				retCode = -1 * m_Exceptions.Count;
			}
			m_DataSet.FUserSymbol = true;

			return retCode;
		}
        

		/// <summary>
		/// Reverses the -Count encoding: code -3 reads exception index 2. Zero, positive and
		/// out-of-range codes return an empty string.
		/// </summary>
		public string GetErrorDesc(int pErrorCode)
		{
			string strError = "";
			if (m_Exceptions.Count >= -pErrorCode && pErrorCode < 0)
			{
				strError = ((Exception)m_Exceptions[-pErrorCode - 1]).Message;
			}
			return strError;
		}
		/// <summary>
		/// Returns the number of recorded exceptions, which equals the magnitude of the most recent
		/// error code.
		/// </summary>
		public int GetLastError()
		{
			return m_Exceptions.Count;
		}
		/// <summary>
		/// After clearing, earlier negative codes no longer map to their messages.
		/// </summary>
		public void ClearErrorList()
		{
			m_Exceptions.Clear();
		}


		public string GetBlockFormID(int pID)
		{
            string strFromID = "";
			Symbols.SymbolTableRow row = m_DataSet.SymbolTable.FindByID(pID);

			return strFromID;
		}

        private bool m_bInMessageHandling;
        private uint m_PCDCONN;
        private AddressDB m_AddressDB;
        private bool m_bAddressMode;
        private int iLastTimer = iLastTimerDefault;
        private DataRow[] m_SortedList;
        private Statistic m_StatDB;
        private int iLoadingTime;
        private int iRefreshTime;


        /// <summary>
        /// Creates a new data set each time and forwards its modified notifications to SetModified,
        /// so changes made inside the set mark this database as modified.
        /// </summary>
        public void Init(bool bLocal)
        {
            m_DataSet = new Symbols();
            m_DataSet.FLocal = bLocal;
            m_DataSet.Init();
            m_DataSet.ModifiedEvent += new ModifiedDelegate(m_DataSet_ModifiedEvent);
        }


        void m_DataSet_ModifiedEvent(bool p_bState, bool p_bOldState)
        {
            SetModified(p_bState);
        }
       

        public int AddGroup(string p_sName, string p_sComment, string p_sSource, int p_iBlock, bool p_bReadOnly)
        {
            int retCode = m_DataSet.AddGroupI(p_sName, p_sComment, p_iBlock, p_bReadOnly, false, false, true); 
            return retCode;
        }
		public int AddSymbol(string p_sName, string p_sType, string p_sExpr, string p_sInit, string p_sCmt, int p_iScope, int p_iBlock, bool p_bReadOnly)
		{
            int retCode = m_DataSet.AddSymbolI(p_sName, p_sType, p_sExpr, p_sInit, p_sCmt, p_iScope, p_iBlock, p_bReadOnly, "local", 0, 0, false); 
			return retCode;
		}
        public int AddDBElement(int p_iSym, string p_sName, int p_iIndex, string p_sFormat, string p_sValue, string p_sComment)
        {
            int retCode = m_DataSet.AddDBElementI(p_iSym, p_sName, p_iIndex, p_sFormat, p_sValue, p_sComment);
            return retCode;
        }
        public int AddDBTemplate(string p_sName, string p_sDesc)
        {
            int retCode = AddDBTemplateI(m_DataSet, p_sName, p_sDesc);
            return retCode;
        }
		/// <summary>
		/// The template is added as a user type whose TypeString is its name. The ID returned is
		/// the one the table assigned when the row was created.
		/// </summary>
		private int AddDBTemplateI(Symbols pDataSet, string p_sName, string p_sDesc)
		{
			DataRow dr = pDataSet.TypeTable.NewRow();
			dr["Name"] = p_sName;
			dr["Description"] = p_sDesc;
			dr["TypeString"] = p_sName;
			dr["UserType"] = true;
			pDataSet.TypeTable.Rows.Add(dr);
			return (int)dr["ID"];
		}
		public int AddDBTemplateElement(int p_iTemp, string p_sName, int p_iIndex, string p_sFormat, string p_sInitValue, string p_sCmt)
		{
			return AddDBTemplateElementI(m_DataSet,p_iTemp, p_sName, p_iIndex, p_sFormat, p_sInitValue, p_sCmt);
		}
		/// <summary>
		/// Elements are created as INT inputs. Parameters below are created as INOUT by reference.
		/// </summary>
		public int AddDBTemplateElementI(Symbols pDataSet, int p_iTemp, string p_sName, int p_iIndex, string p_sFormat, string p_sInitValue, string p_sCmt)
		{
            DataRow dr = pDataSet.TemplateElementTable.NewRow();
			dr["TemplateID"] = p_iTemp;
			dr["Name"] = p_sName;
			dr["Index"] = p_iIndex;
			dr["FormatID"] = Symbols.Format.INT;
			dr["InitValue"] = p_sInitValue;
			dr["Comment"] = p_sCmt;
			dr["DirectionID"] = Symbols.Direction.IN;
			pDataSet.TemplateElementTable.Rows.Add(dr);
			return (int)dr["ID"];
		}
		public int AddBlockParameter(int p_iBlock, string p_sName, int p_iIndex, string p_sFormat, string p_sInitValue, string p_sCmt)
		{
			return AddBlockParameterI(m_DataSet,p_iBlock, p_sName, p_iIndex, p_sFormat, p_sInitValue, p_sCmt);
		}
		private int AddBlockParameterI(Symbols pDataSet, int p_iBlock, string p_sName, int p_iIndex, string p_sFormat, string p_sInitValue, string p_sCmt)
		{
            DataRow dr = pDataSet.ParameterTable.NewRow();
			dr["BlockID"] = p_iBlock;
			dr["Name"] = p_sName;
			dr["Index"] = p_iIndex;
			dr["FormatID"] = Symbols.Format.INT;
			dr["InitValue"] = p_sInitValue;
			dr["Comment"] = p_sCmt;
			dr["DirectionID"] = Symbols.Direction.INOUT;
			dr["ReferenceID"] = Symbols.Reference.Reference;
			pDataSet.ParameterTable.Rows.Add(dr);
			return (int)dr["ID"];
		}

        public int AddTag(string p_sName, string p_sCmt, bool p_bReadOnly)
        {
            return m_DataSet.AddTagI(p_sName, p_sCmt, p_bReadOnly);
        }
        public bool AddSymbolToTagGroup(int p_iSymbol, int p_iTag)
        {
            return m_DataSet.AddSymbolToTagGroupI(p_iSymbol, p_iTag);
        }
        public bool RemoveSymbolTags(int p_iSymbol)
        {
            return m_DataSet.RemoveSymbolFromAllTagGroup(p_iSymbol);
        }
        public bool RemoveDBItems(int p_iSymbol)
        {
            return m_DataSet.DeleteDBElements(p_iSymbol);
        }
        

        public DataSet GetDataSet()
        {
            return m_DataSet;
        }
        /// <summary>
        /// The module-name event fires after the owner is set, so handlers see the new name. A
        /// shared owner is also recorded as the project.
        /// </summary>
        public void SetOwner(string sOwner, bool bShared)
        {
            if (m_DataSet != null)
            {
                m_DataSet.FOwner = sOwner;
                if (ModuleNameChangedEvent != null)
                {
                    ModuleNameChangedEvent();
                }
                if (bShared)
                    m_DataSet.m_sProject = sOwner;
            }
        }
        public void SetDisplayName(string sName)
        {
            if (m_DataSet != null)
            {
                m_DataSet.FDisplayName = sName;
            }
        }
        public void SetDevice(string p_sDevice)
        {
            if (m_DataSet != null)
            {
                m_DataSet.m_sDevice = p_sDevice;
            }
        }
        public string GetOwner()
        {
            return m_DataSet.FOwner;
        }

        public void CloseTable()
        {
        }
        /// <summary>
        /// The string formatter is swapped in only for this query and restored in finally, so an
        /// exception during the select does not leave the format changed.
        /// </summary>
        public string Select(string sFilter, string sOrder, string sFormat)
        {
            string strRes = string.Empty;
            string oldformat = m_StringFormatter;
            try
            {
                SetSymbolToStringFormat(sFormat);
                strRes = this.Select(sFilter, sOrder);
            }
            finally
            {
                SetSymbolToStringFormat(oldformat);
            }

            return strRes;
        }
	}

}
