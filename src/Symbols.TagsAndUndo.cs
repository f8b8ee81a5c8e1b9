using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.IO;
using ElveRo.PG5.SymbolManager;


namespace ElveRo.PG5.SymbolDB
{
    public partial class Symbols
    {
        /// <summary>
        /// Implementation of the AddGroup method. AddGroup is called when a symbol is added to the SymbolTable from the settings.
        /// </summary>
        /// <param name="p_sName">the (relative or absolute) group name.</param>
        /// <param name="p_Parent">the group that should act as 'parent' group.</param>
        /// <param name="p_bIndexing">indexing allowed property.</param>
        /// <returns>-1 if the group could not be added, or the id of the inserted/opdated group</returns>
        public int AddGroupTo(string p_sName, int p_Parent, bool p_bIndexing)
        {
            // The replacement map is created on first use and then kept, so a top-level name
            // renamed once is renamed the same way on every later call.
            if (m_sGroupReplace == null)
            {
                m_sGroupReplace = new Hashtable();
            }

            DataRow drParent = GroupTable.FindByID(p_Parent);

            // A parent of -1 means the group goes at the root; any other parent id must exist,
            // otherwise the method returns -1.
            if (drParent != null || p_Parent == -1)
            {
                // A single trailing dot is dropped, so "A.B." is handled as "A.B".
                if (p_sName.EndsWith("."))
                {
                    p_sName = p_sName.Remove(p_sName.Length - 1);
                }

                // Only the first segment is checked for a clash; the remaining segments are
                // appended unchanged below it.
                string[] sGroups = p_sName.Split(new char[] { '.' });

                string sFullName = p_Parent == -1 ? sGroups[0] : string.Format("{0}.{1}", drParent["FullName"].ToString(), sGroups[0]);
                string sFilter = string.Format("FullName = '{0}'", sFullName);
                DataRow[] drFound = GroupTable.Select(sFilter);

                // The first segment already exists under this parent, so either it is renamed
                // (indexing) or the existing group is reused (no indexing).
                if (drFound.Length > 0)
                {
                    if (p_bIndexing)
                    {
                        string DBName = sGroups[0];
                        // This top-level name was renamed earlier, so the same replacement is
                        // reused and the rest of the path is kept. Example: if "Motor" was mapped
                        // to "Motor1", then "Motor.Speed" becomes "Motor1.Speed".
                        if (m_sGroupReplace.ContainsKey(DBName))
                        {
                            System.Text.StringBuilder bbuilder = new System.Text.StringBuilder();
                            bbuilder.Append(p_Parent == -1 ? m_sGroupReplace[DBName].ToString() : string.Format("{0}.{1}", drParent["FullName"].ToString(), m_sGroupReplace[DBName].ToString()));

                            for (int i = 1; i < sGroups.Length; ++i)
                            {
                                bbuilder.Append(string.Format(".{0}", sGroups[i]));
                            }

                            sFullName = bbuilder.ToString();
                        }
                        else
                        {
                            // Trailing digits are split off the name and the counter starts one
                            // above them. For "Motor3" this gives the base "Motor" and a counter
                            // of 4. A name with no trailing digits keeps a counter of 0, so "Pump"
                            // is tried first as "Pump0".
                            int ext = 0;
                            Int32 c = -1;
                            // The loop stops before index 0, so the first character always stays
                            // in the base name. For "12" the base is "1" and the counter starts at
                            // 3.
                            for (int j = DBName.Length - 1; j > 0; --j)
                            {
                                if (!Char.IsDigit(DBName[j]))
                                {
                                    break;
                                }
                                c = j;
                            }

                            if (c > -1)
                            {
                                // If the digit run does not fit in an Int32, the counter is left
                                // at 0, but the digits are still removed.
                                if (Int32.TryParse(DBName.Substring(c), out ext))
                                {
                                    ++ext;
                                }
                                DBName = DBName.Remove(c);
                            }

                            string sParent;
                            if (p_Parent == -1)
                            {
                                sParent = "";
                            }
                            else
                            {
                                sParent = string.Format("{0}.", drParent["FullName"].ToString());
                            }

                            // The counter goes up until the full name is free. Example: if
                            // "Motor4" is taken and "Motor5" is free, the result is "Motor5".
                            while (true)
                            {
                                sFullName = string.Format("{0}{1}{2}", sParent, DBName, ext.ToString());
                                sFilter = string.Format("FullName = '{0}'", sFullName);
                                drFound = GroupTable.Select(sFilter);
                                if (drFound.Length == 0)
                                {
                                    break;
                                }
                                ++ext;
                            }

                            // The original first segment is mapped to the new name without the
                            // parent prefix, so later paths that start with it are redirected.
                            m_sGroupReplace.Add(sGroups[0], string.Format("{0}{1}", DBName, ext.ToString()));

                            System.Text.StringBuilder builder = new System.Text.StringBuilder();
                            builder.Append(sFullName);

                            for (int i = 1; i < sGroups.Length; ++i)
                            {
                                builder.Append(string.Format(".{0}", sGroups[i]));
                            }

                            sFullName = builder.ToString();
                        }
                    }
                    else
                    {
                        // Without indexing, the clashing name is used as given, and AddGroupI
                        // returns the existing group instead of creating a duplicate.
                        sFullName = p_Parent == -1 ? p_sName : string.Format("{0}.{1}", drParent["FullName"].ToString(), p_sName);
                    }

                    // The group is created with the deleted flag and p_bSetState set.
                    // ResetGroupDeleted then clears the flag on the group and on all of its
                    // parents.
                    int nID = AddGroupI(sFullName, "", -1, false, false, true, false);
                    ResetGroupDeleted(nID);
                    return nID;
                }
                else
                {
                    // The name is recorded as mapping to itself, so later calls know this
                    // top-level name has already been handled; a name handled under another
                    // parent keeps its mapping.
                    if (!m_sGroupReplace.ContainsKey(sGroups[0]))
                    {
                        m_sGroupReplace.Add(sGroups[0], sGroups[0]);
                    }

                    sFullName = p_Parent == -1 ? p_sName : string.Format("{0}.{1}", drParent["FullName"].ToString(), p_sName);
                    int nID = AddGroupI(sFullName, "", -1, false, false, true, false);
                    ResetGroupDeleted(nID);
                    return nID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Implementation of the AddGroup method with 3 overloads: AddGroup is called from the compiler when a group is needed.
        /// </summary>
        /// <param name="p_sName">the relative or absolute group name.</param>
        /// <param name="p_sComment">a group comment. Normally this will be empty. However some groups don't have their own symbol. In this case the group comment can be the comment of the parent group or from the "GrComment" symbol.</param>
        /// <param name="p_iBlock">the parser block where the group was found.</param>
        /// <param default="p_bReadOnly">group is read only</param>
        /// <returns>-1 if the group could not be added, or the id of the inserted/opdated group</returns>
        public int AddGroupI(string p_sName, string p_sComment, int p_iBlock, bool p_bReadOnly, bool p_bHidden, bool p_bDeleted, bool p_bSetState)
        {
            // A trailing dot is stripped before the lookup so that "A.B." and "A.B" resolve to the
            // same group.
            if (p_sName.EndsWith("."))
            {
                p_sName = p_sName.Remove(p_sName.Length - 1);
            }

            // The full path is looked up first. If it already exists, only its deleted flag is
            // reset in the else branch.
            int sGroup = GetGroupI(p_sName, "", p_iBlock, p_bHidden);

            try
            {
                //Adding new group (if necessary)
                if (sGroup == -1)
                {
                    string[] sGroups = p_sName.Split(new char[] { '.' });
                    if (p_sName.EndsWith("."))
                    {
                        return -1;
                    }

                    //check groupnames
                    string s;
                    // Any empty segment, as in "A..B" or ".A", rejects the whole name, so no
                    // partial chain is created.
                    foreach (string group in sGroups)
                    {
                        if (string.IsNullOrEmpty(group))
                        {
                            //empty or wrong groupname, return to avoid symboldb system poluted with rubish
                            return -1;
                        }
                    }

                    s = "";
                    int groupId = -1;

                    // Each prefix of the path is resolved or created in turn ("A", then "A.B",
                    // then "A.B.C"). Each new row gets the previous level's id as its GroupID.
                    foreach (string name in sGroups)
                    {
                        if (name.Length > 0)
                        {
                            if (s.Length > 0)
                            {
                                s = s + "." + name;
                            }
                            else
                            {
                                s = name;
                            }

                            // With one segment, the full-path lookup already answered, so it is
                            // not repeated.
                            if (sGroups.Length > 1)
                            {
                                sGroup = GetGroupI(s, "", p_iBlock, p_bHidden);
                            }

                            if (sGroup == -1)
                            {
                                DataRow DT = GroupTable.NewRow();
                                DT["Name"] = name;
                                DT["BlockID"] = p_iBlock;
                                DT["Source"] = "";
                                DT["Description"] = p_sComment;
                                DT["GroupID"] = groupId;
                                DT["ReadOnly"] = p_bReadOnly;
                                // When system groups are locked, a root group with a one-letter
                                // name is always created read-only, whatever p_bReadOnly says.
                                if (m_bLockSystemGroups == true && groupId == -1 && name.Length == 1)
                                {
                                    DT["ReadOnly"] = true; //block adding of default F, C, T, etc. system groups
                                }
                                DT["FullName"] = s;
                                // With p_bSetState, the row is added with the opposite deleted
                                // flag and then set to p_bDeleted after it is attached. The final
                                // value is the same, but the change happens on a row in the table,
                                // so the table's column and row change events fire for it.
                                if (p_bSetState == true)
                                {
                                    DT["Deleted"] = p_bDeleted ? 0 : 1;
                                }
                                else
                                {
                                    DT["Deleted"] = p_bDeleted ? 1 : 0;
                                }
                                DT["Hidden"] = p_bHidden;
                                GroupTable.Rows.Add(DT);
                                if (p_bSetState == true)
                                {
                                    DT["Deleted"] = p_bDeleted ? 1 : 0;
                                }

                                //Update all variables
                                sGroup = (int)DT["ID"];
                                // While events are off and a cache exists, new groups must go into
                                // the cache, because GetGroupI then answers only from the cache.
                                // The key must match the filter string built in GetGroupI, in
                                // lower case.
                                if (FInited == false && m_grCache != null)
                                {
                                    string key = string.Format("FullName='{0}' AND Hidden={1}", s, p_bHidden.ToString()).ToLower();
                                    if (m_grCache.ContainsKey(key) == false)
                                    {
                                        m_grCache.Add(key, sGroup);
                                    }
                                }
                            }

                            // The id of this level becomes the parent of the next segment.
                            groupId = sGroup;
                        }
                    }
                }
                else
                {
                    //Reset deleted flag
                    DataRow groupRow = GroupTable.FindByID(sGroup);
                    if (groupRow != null)
                    {
                        // Only the group named by the full path is undeleted here, not its
                        // parents.
                        if ((int)groupRow["Deleted"] == 1)
                        {
                            groupRow["Deleted"] = 0;
                        }
                    }
                }
            }
            catch
            {
            }

            return sGroup;
        }

        /// <summary>
        /// Implementation of the GetGroup method.
        /// </summary>
        /// <param name="p_sName">the group full name.</param>
        /// <param name="p_sSource">the block source.</param>
        /// <param name="p_iBlock">the block id.</param>
        /// <returns>-1 if the group not exists, or the group id</returns>
        public int GetGroupI(string p_sName, string p_sSource, int p_iBlock, bool p_bHidden)
        {
            // This string is both the Select filter and, in lower case, the cache key. AddGroupI
            // builds the same format, so the two must stay identical.
            string sFilter = string.Format("FullName='{0}' AND Hidden={1}", p_sName, p_bHidden.ToString());

            // While events are off and a cache exists, the cache is the only source. A miss
            // returns -1 without querying the table.
            if ((FInited == false) && (m_grCache != null))
            {
                if (m_grCache.ContainsKey(sFilter.ToLower()))
                {
                    return (int)m_grCache[sFilter.ToLower()];
                }

                return -1;
            }

            try
            {
                DataRow[] DRW;
                DRW = GroupTable.Select(sFilter);
                if (DRW.Length > 0)
                {
                    return (int)DRW[0]["ID"];
                }
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Resets the deleted flag of the specified group and of its parents
        /// </summary>
        /// <param name="p_GrID">group to reset</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool ResetGroupDeleted(int p_GrID)
        {
            // Deleted rows are collected first, so a broken parent chain returns false before any
            // flag is changed.
            List<DataRow> aDeletedRows = new List<DataRow>();

            int iID = p_GrID;
            // The walk follows GroupID up to the root, whose GroupID is -1.
            while (iID != -1)
            {
                DataRow DR = GroupTable.FindByID(iID);
                if (DR != null)
                {
                    if ((int)DR["Deleted"] != 0)
                    {
                        aDeletedRows.Add(DR);
                    }
                }
                else
                {
                    return false;
                }
                iID = (int)DR["GroupID"];
            }

            // The flags are cleared from the topmost ancestor down to the group itself.
            for (int i = aDeletedRows.Count - 1; i >= 0; --i)
            {
                aDeletedRows[i]["Deleted"] = 0;
            }

            return true;
        }

          /// <summary>
          /// Implementation of the AddTag function. AddTag is called when a tag is used in the symbol comment.
          /// </summary>
          /// <param name="p_sName">the tag name.</param>
          /// <param name="p_sCmt">the tag comment.</param>
          /// <param name="p_bReadOnly">tag is read only</param>
          /// <returns>The tag ID or -1 if tag not exists and the tag could not  be added</returns>
        public int AddTagI(string p_sName, string p_sCmt, bool p_bReadOnly)
        {
            int TagId = -1;

            // The name is trimmed, so an empty or whitespace-only name returns -1 and adds
            // nothing.
            string tagName = p_sName.Trim();
            if (tagName.Length > 0)
            {
                try
                {
                    // If a tag with this name exists, its id is returned and the given comment and
                    // read-only flag are ignored.
                    DataRow[] DRW = TagTable.Select(string.Format("Name = '{0}'", tagName));
                    if (DRW.Length == 0)
                    {
                        DataRow DR = TagTable.NewRow();
                        DR["Name"] = tagName;
                        DR["Description"] = p_sCmt;
                        DR["ReadOnly"] = p_bReadOnly;
                        TagTable.Rows.Add(DR);
                        TagId = (int)DR["ID"];
                    }
                    else
                    {
                        TagId = (int)DRW[0]["ID"];
                    }
                }
                catch
                {
                }
            }

            return TagId;
        }

        /// <summary>
        /// Implementation of the AddSymbolToTagGroup function.
        /// </summary>
        /// <param name="p_iSymbol">the id of symbol to be added to the tag group</param>
        /// <param name="p_iTag">the id of the tag group</param>
        /// <returns>Returns true if the symbol has been added to the tag group, otherwise false.</returns>
        public bool AddSymbolToTagGroupI(int p_iSymbol, int p_iTag)
        {
            // The check prevents duplicate links between the same symbol and tag.
            if (IsSymbolPartOfTagGroup(p_iSymbol, p_iTag) == false)
            {
                CreateSymbolTagLink(p_iSymbol, p_iTag);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Link the symbol to the tag
        /// </summary>
        /// <param name="p_iSymbol">The symbol id</param>
        /// <param name="p_iTag">The tag id</param>
        public void CreateSymbolTagLink(int p_iSymbol, int p_iTag)
        {
            // No duplicate check here; callers that need one go through AddSymbolToTagGroupI.
            DataRow DR = TagListTable.NewRow();
            DR["SymbolID"] = p_iSymbol;
            DR["TagID"] = p_iTag;
            TagListTable.Rows.Add(DR);
        }

        /// <summary>
        /// Implementation of the RemoveSymbolFromTagGroup function.
        /// </summary>
        /// <param name="p_iSymbol">the id of symbol removed from the tag group</param>
        /// <param name="p_iTag">the id of the tag group</param>
        /// <returns>Returns true if the symbol has been removed, otherwise false.</returns>
        public bool RemoveSymbolFromTagGroupI(int p_iSymbol, int p_iTag)
        {
            if (IsSymbolPartOfTagGroup(p_iSymbol, p_iTag) == true)
            {
                DataRow[] DR = TagListTable.Select(string.Format("SymbolID = {0} AND TagID = {1}", p_iSymbol, p_iTag));
                foreach (DataRow element in DR)
                {
                    TagListTable.Rows.Remove(element);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the symbol from all tag groups.
        /// </summary>
        /// <param name="p_iSymbol">the id of symbol removed from the tag group</param>
        /// <returns>Returns true if the symbol has been removed, otherwise false.</returns>
        public bool RemoveSymbolFromAllTagGroup(int p_iSymbol)
        {
            // Link ids are collected first and each row is then found by primary key before
            // removal. This relies on ID being the key of TagListTable.
            DataRow[] aDr = TagListTable.Select(string.Format("SymbolID = {0}", p_iSymbol));
            List<int> aIDs = new List<int>();
            foreach (DataRow element in aDr)
            {
                aIDs.Add((int)element["ID"]);
            }

            foreach (int id in aIDs)
            {
                DataRow DR = TagListTable.Rows.Find(id);
                if (DR != null)
                {
                    TagListTable.Rows.Remove(DR);
                }
            }

            // Returns false when the symbol had no tag links.
            return aIDs.Count > 0;
        }

        /* helper functions for combo box databinding */
        /// <summary>
        /// Helper function. Returns the format table.
        /// </summary>
        /// <returns>The format table.</returns>
        [ComVisible(false)]
        public DataView GetFormatTable()
        {
            // The format table pairs display text with fixed ids for combo box binding. The ids
            // are the stored values, so their order must not change.
            DataTable dt = new DataTable("FormatTable");

            dt.Columns.Add(new DataColumn("Format"));
            dt.Columns.Add(new DataColumn("FormatID"));

            dt.Rows.Add(new object[] { "INT", 0 });
            dt.Rows.Add(new object[] { "FLOAT", 1 });
            dt.Rows.Add(new object[] { "BOOL", 2 });
            dt.Rows.Add(new object[] { "DB", 3 });
            dt.Rows.Add(new object[] { "Text", 4 });
            dt.Rows.Add(new object[] { "Timer", 5 });
            dt.Rows.Add(new object[] { "Counter", 6 });

            return dt.DefaultView;
        }

        /// <summary>
        /// Helper function. Returns the direction table.
        /// </summary>
        /// <returns>The data direction table.</returns>
        [ComVisible(false)]
        public DataView GetDirectionTable()
        {
            // Direction ids 0 to 2 are bound values, so their order must not change.
            DataTable dt = new DataTable("DirectionTable");

            dt.Columns.Add(new DataColumn("Dir"));
            dt.Columns.Add(new DataColumn("DirID"));

            dt.Rows.Add(new object[] { "IN", 0 });
            dt.Rows.Add(new object[] { "OUT", 1 });
            dt.Rows.Add(new object[] { "INOUT", 2 });

            return dt.DefaultView;
        }

        /// <summary>
        /// Helper function. Returns the reference table.
        /// </summary>
        /// <returns>The reference table.</returns>
        [ComVisible(false)]
        public DataView GetReferenceTable()
        {
            // REF is 0 and VAL is 1. These are bound values, so they must not be swapped.
            DataTable dt = new DataTable("ReferenceTable");

            dt.Columns.Add(new DataColumn("Ref"));
            dt.Columns.Add(new DataColumn("RefID"));

            dt.Rows.Add(new object[] { "REF", 0 });
            dt.Rows.Add(new object[] { "VAL", 1 });

            return dt.DefaultView;
        }

        /// <summary>
        /// Inserts the (SBCompiler defined) types into the type table.
        /// </summary>
        [ComVisible(false)]
        public void FillDefaultTypes()
        {
            // Each row gives the media, display name, an empty field, comma-separated accepted
            // spellings, two flags and then the lower and upper limits. For example, registers
            // span 0 to 16383.
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.Register, "R", "", "R", false, false, 0, 16383 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.Flag, "F", "", "F", false, false, 0, 16383 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.Input, "I", "", "I", false, false, 0, 8191 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.Output, "O", "", "O", false, false, 0, 8191 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.Timer, "T", "", "T", false, false, 0, 1599 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.Counter, "C", "", "C", false, false, 0, 1599 });
            // Constants accept the full Int32 range as their limits.
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.Constant, "CONST", "", "CONST", false, false, int.MinValue, int.MaxValue });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.DB, "DB", "", "DB", false, false, 0, 7999 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.Text, "TEXT", "", "X,TEXT", false, false, 0, 7999 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.K, "K", "", "K", false, false, 0, 32767 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.COB, "COB", "", "COB", false, true, 0, 15 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.PB, "PB", "", "PB", false, true, 0, 299 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.FB, "FB", "", "FB", false, true, 0, 999 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.SB, "SB", "", "SB", false, true, 0, 95 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.XOB, "XOB", "", "XOB", false, true, 0, 31 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.MACRO, "MACRO", "", "MACRO", false, true, 0, 16384 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.TR, "TR", "", "TR", false, true, 0, 5999 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.ST, "ST", "", "ST", false, true, 0, 5999 });
            // The Undefined media uses an empty name and an empty spelling list.
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.Undefined, "", "", "", false, false, 0, 32767 });
            // The spelling lists may hold spaces after commas, as in " DBRAM", so anything that
            // splits them must account for that.
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.RAMDB, "DB RAM", "", "RAM DB,DB RAM, DBRAM,RAMDB,RDB", false, false, 0, 7999 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.RAMText, "TEXT RAM", "", "RAM TEXT,TEXT RAM,RAMTEXT,TEXTRAM,RAMX,RTEXT", false, false, 0, 7999 });            
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.RF, "R FLOAT", "", "RF, R FLOAT, FLOAT R", false, false, 0, 16383 });
            this.TypeTable.Rows.Add(
                        new object[] { 
                            Symbols.Medias.VOLF, "F VOL", "", "VOL F, VOLF,F VOL,F VOLATILE", false, false, 0, 16383 });
        }

        /// <summary>
        /// Reads tag list from XML file and adds them in the TagTable
        /// </summary>
        [ComVisible(false)]
        public void AddTags()
        {
            // If the file is missing, nothing happens. If it is present, its rows are read into
            // the tag table on top of the existing ones.
            string strFilePath = Path.Combine(SaiaLib.GetSaiaPG5ApplicationDirectory(), sTagCfg);

            if (File.Exists(strFilePath) == true)
            {
                this.tableTagTable.ReadXml(strFilePath);
            }
        }

        /// <summary>
        /// Turns on and off symbol update events
        /// </summary>
        /// <param name="state">On or off</param>
        public void EnabledUpdateTagString(bool state)
        {
            // The handler is attached or detached only while events are on, matching the state
            // EnableEvents manages.
            if (FInited == true)
            {
                if (state == true)
                {
                    this.TagListTable.RowChanged += new System.Data.DataRowChangeEventHandler(this.TagListTable_RowChanged);
                }
                else
                {
                    this.TagListTable.RowChanged -= new System.Data.DataRowChangeEventHandler(this.TagListTable_RowChanged);
                }
            }
        }

        /// <summary>
        /// Builds a comma seperated tags string from the TagListTable.
        /// The Meta-Key SymbolID is the unique symbol ID.
        /// </summary>
        /// <param name="ID">The SymbolID to build the tag string for</param>
        /// <returns>Returns true if the symbol was found, otherwise false.</returns>
        [ComVisible(false)]
        public bool BuildTagString(int ID)
        {
            bool retVal = false;
            bool f = FInited;

            if (f == true)
            {
                // Symbol change handlers are detached while Tags is written, so rebuilding the
                // string does not start a symbol update or an undo record. They are reattached
                // only if they were attached on entry.
                this.SymbolTable.RowChanged -= new System.Data.DataRowChangeEventHandler(SymbolTable_RowChanged);
                this.SymbolTable.ColumnChanged -= new System.Data.DataColumnChangeEventHandler(this.SymbolTable_ColumnChanged);
            }

            DataRow aSymbolDataRow = SymbolTable.FindByID(ID);
            if (aSymbolDataRow != null)
            {
                int nTagId;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Tag names are joined with commas in the order of the link rows.
                foreach (DataRow element in this.TagListTable.Select(string.Format("SymbolID={0}", ID)))
                {
                    nTagId = (int)element["TagId"];
                    foreach (DataRow aTag in this.TagTable.Select(string.Format("ID={0}", nTagId)))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(",");
                        }
                        sb.Append(aTag["Name"]);
                    }
                }

                // Tags is written only when the text differs ignoring case, so a change of case
                // alone leaves the row untouched.
                if (string.Compare(sb.ToString(), aSymbolDataRow["Tags"].ToString(), StringComparison.OrdinalIgnoreCase) != 0)
                {
                    aSymbolDataRow["Tags"] = sb.ToString();
                }

                retVal = true;
            }

            if (f == true)
            {
                this.SymbolTable.RowChanged += new System.Data.DataRowChangeEventHandler(SymbolTable_RowChanged);
                this.SymbolTable.ColumnChanged += new System.Data.DataColumnChangeEventHandler(this.SymbolTable_ColumnChanged);
            }

            return retVal;
        }

        /// <summary>
        /// Add override info to Symboldb
        /// </summary>
        /// <param name="p_sSymbol">group symbol</param>
        /// <param name="p_stInfo">override info</param>
        /// <returns>true if success, false otherwise</returns>
        public bool AddOverrideInfoI(int p_sSymbol, stOverride p_stInfo)
        {
            // The first info stored for a symbol wins; a second add returns false and leaves it
            // unchanged.
            if (FOverride.ContainsKey(p_sSymbol) == false)
            {
                FOverride.Add(p_sSymbol, p_stInfo);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the override info for the specified symbol id.
        /// </summary>
        /// <param name="p_ID">The symbol id to get the override info for.</param>
        /// <returns>Returns null if not found. Otherwise the stored override info.</returns>
        [ComVisible(false)]
        public object GetOverrideInfo(int p_ID)
        {
            if (FOverride.ContainsKey(p_ID) == true)
            {
                return FOverride[p_ID];
            }

            return null;
        }

        /// <summary>
        /// Gets the group comment for the specified symbol
        /// This function avoids copy of group hierarchy which occurs
        /// when merging group information.
        /// </summary>
        /// <param name="p_ID">the id of the symbol</param>
        /// <returns>Returns the condensed group comment</returns>
        public string GetGroupComment(int p_ID)
        {
            // Group comments are held as symbols in the group whose names start with ";G ". The
            // text after these three characters is the comment, so ";G Pumps" gives "Pumps".
            string filter = string.Format("Name LIKE ';G *' AND GroupID = {0} AND Deleted = 0", p_ID);
            DataRow[] DR = this.SymbolTable.Select(filter);
            if (DR.Length > 0)
            {
                string comment = DR[0]["Name"].ToString();
                // A name of exactly ";G " has no text, so the search falls through to the
                // GrComment symbol.
                if (comment.Length > 3)
                {
                    return DR[0]["Name"].ToString().Substring(3);
                }
            }

            // not found? then search for legacy GrComment symbol
            filter = string.Format("Name LIKE 'GrComment' AND GroupID = {0} AND Deleted = 0", p_ID);
            DR = this.SymbolTable.Select(filter);
            if (DR.Length > 0)
            {
                return DR[0]["Comment"].ToString();
            }

            // An empty string means the group has neither kind of comment symbol.
            return string.Empty;
        }

        /// <summary>
        /// Checks if the specified symbol name is declared in an external file.
        /// </summary>
        /// <param name="p_sFullName">The full symbol name</param>
        /// <returns></returns>
        [ComVisible(false)]
        public bool IsExternal(string p_sFullName)
        {
            // The name is used as a LIKE pattern, so any wildcard characters in it match other
            // names. Only the first match is checked.
            string filter = string.Format("FullName LIKE '{0}'", p_sFullName);
            DataRow[] aRow = this.SymbolTable.Select(filter);
            if (aRow.Length > 0)
            {
                if ((int)aRow[0]["ScopeID"] == (int)Symbols.Scopes.External)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the specified symbol is part of the group tag.
        /// </summary>
        /// <param name="p_iSymbol">the id of symbol</param>
        /// <param name="p_iTag">the id of the tag</param>
        /// <returns></returns>
        [ComVisible(false)]
        public bool IsSymbolPartOfTagGroup(int p_iSymbol, int p_iTag)
        {
            string filter = string.Format("SymbolID = {0} AND TagID = {1}", p_iSymbol, p_iTag);
            DataRow[] DR = TagListTable.Select(filter);
            return DR.Length > 0;
        }

        /// <summary>
        /// Checks whether undo entries exist.
        /// </summary>
        /// <returns>Returns a true if UndoSymTable contains any row.otherwise false.</returns>
        public bool HasUndo(){
            
            if (this.UndoSymTable.Rows.Count > 0){
                return true;
            }
            return false;
        } 

        /// <summary>
        /// Checks whether redo entries exist.
        /// </summary>
        /// <returns>Returns a true if RedoSymTable contains any row otherwise false.</returns>
        public bool HasRedo(){
            if (this.RedoSymTable.Rows.Count > 0){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Implementation of the UndoRedo function. 
        /// </summary>
        /// <param name="p_bUndo">whether undo or redo. true for undo, false for redo.</param>
        public void UndoRedo(bool p_bUndo)
        {
            // When undo is disabled, neither undo nor redo does anything.
            if (m_bDisableUndo == true)
            {
                return;
            }
            // This flag tells the change handlers not to record the changes made while replaying.
            m_bUndoRedo = true;
            DataTable aDT;
            if (p_bUndo == true)
            {
                aDT = this.UndoSymTable;
            }
            else
            {                    
                aDT = this.RedoSymTable;
            }           
            // FUserSymbol is inserted as "True" or "False", so only entries recorded under the
            // current user flag are replayed.
            string filter = "User = '" + FUserSymbol + "'";
            DataRow[] aRows = aDT.Select(filter, "timestamp DESC");
            if (aRows.Length > 0)
            {
                string action = aRows[0]["Action"].ToString();//last changed action
                int session = (int)aRows[0]["SessionID"];
                string sourcetbl = aRows[0]["SourceTable"].ToString();
                bool bSyntaxCheck = m_bEnableSyntaxCheck;
                m_bEnableSyntaxCheck = true;
                // Entries are taken newest first, as long as they share the action and session of
                // the newest entry. The first entry that differs ends the step, so one call
                // replays one session's run of a single action.
                foreach (DataRow aRow in aRows)
                {
                    sourcetbl = aRow["SourceTable"].ToString();
                    if (action.CompareTo(aRow["Action"].ToString()) == 0 && session == (int)aRow["SessionID"])
                    {
                        switch (action)
                        {
                            case "DELETE":
                                this.RestoreLastDeletedRow(ref aDT);
                                break;
                            case "INSERT":                                
                                this.RestoreLastInsertedRow(ref aDT);
                                break;
                            case "UPDATE":
                                this.RestoreLastUpdate(ref aDT, sourcetbl, aRow);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        break;
                    }                   
                }

                m_bEnableSyntaxCheck = bSyntaxCheck;
            }
            m_bUndoRedo = false;           
        }

        /// <summary>
        /// Shifts the symbol table index for a group of symbols that have a index greater than the specified
        /// </summary>
        /// <param name="iStart">the index to start from</param>
        /// <param name="iValue">the number of steps the index is shifted</param>
        /// <param name="iGroup">the group for which to change the symbol index</param>
        /// <returns>true if there were modifications, false otherwise</returns>
        public bool OffsetSortIndex(int iStart, int iValue, int iGroup)
        {
            // Only symbols in the given group whose index is strictly greater than iStart are
            // moved. For example, with iStart 5 and iValue 1, indexes 6 and 7 become 7 and 8.
            string strFilter = string.Format("SortIndex > {0} AND GroupID = {1}", iStart, iGroup);
            DataRow[] aRows = SymbolTable.Select(strFilter);

            // Updates and events are switched off around the loop and both are switched back on
            // afterwards, whatever state they were in before.
            SetUpdate(false);
            SetInited(false);

            foreach (DataRow row in aRows)
            {
                // The user flag is cleared during each write, so the change handler stores no old
                // values and records no undo entry for the shift.
                if (FUserSymbol)
                {
                    FUserSymbol = false;
                    row["SortIndex"] = (int)row["SortIndex"] + iValue;
                    FUserSymbol = true;
                }
                else
                {
                    row["SortIndex"] = (int)row["SortIndex"] + iValue;
                }
            }

            SetInited(true);
            SetUpdate(true);

            return aRows.Length > 0;
        }


        #region UNDO
        private void DisplayUNDORow(DataRow dr, string UpdatedCol, int session)
        {
            if (DisplayUndoEvent != null)
            {
                DisplayUndoEvent(dr, UpdatedCol, session);
            }           
        }

        /// <summary>
        /// Symbols.SymbolTable_ColumnChanging Method handler. This method is called when any column of (symbol) row changed.
        /// The handler adds an entry in the undosymtable with the data of the comprimised row.  
        /// </summary>
        public void SymbolTable_ColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            // Old value, name and column are captured only for user edits; otherwise they are
            // cleared, so later handlers do not see stale values.
            if (this.FUserSymbol == true)
            {    
                m_sOldValue = e.Row[e.Column.ColumnName].ToString();

                m_sOldName = e.Row["FullName"].ToString();
                // A row with no full name is identified by its type and expression, for example "R
                // 100".
                if (m_sOldName.Length == 0 && e.Row["Type"] != DBNull.Value && e.Row["Expression"] != DBNull.Value && ((string)e.Row["Type"]).Length > 0 && ((string)e.Row["Expression"]).Length > 0)
                {
                    m_sOldName = string.Format("{0} {1}", e.Row["Type"], e.Row["Expression"]);
                }

                m_sColumn = e.Column.ColumnName;

                this.Modified = true;

                // During replay, nothing is recorded, so undoing a change does not push a new undo
                // entry.
                if (m_bUndoRedo == false)
                {
                    if (m_bDisableUndo == true)
                    {
                        return;
                    }
                    DataRowState aState = e.Row.RowState;
                    // A detached row is not yet in the table, so changing its columns records
                    // nothing.
                    if (aState == DataRowState.Detached)
                    {
                        return;
                    }
                    DisplayUNDORow(e.Row, e.Column.ColumnName,m_SessionID);
                    this.AddUndoRow(e.Row, e.Column.ColumnName, e.Row[e.Column], e.ProposedValue);
                }
            }
            else
            {
                m_sOldValue = string.Empty;
                m_sOldName = string.Empty;
                m_sColumn = string.Empty;
            }       
        }

        /// <summary>
        /// Implementation of AddUndoRow method. Add an entry in the undosymtable. This method is called by the ColumnChanging(delegate) handler.  
        /// </summary>
        /// <param name="p_dr">the changed row itself.</param>
        /// <param name="sColumn">name of the changed column.</param>
        /// <param name="sOldValue">the value of the column before changeing.</param>
        /// <param name="sNewValue">the proposed value of the column after changing</param>
        public void AddUndoRow(DataRow p_dr,string sColumn,object sOldValue,object sNewValue){
            rowunderInsertion = false;
            System.DateTime CurTime = System.DateTime.Now;
            string pattern = "M/d/yyyy hh:mm:ss:ms";
            CurTime.ToString(pattern);
            long timestamp;
            // The performance counter value orders the entries; UndoRedo sorts on it, newest
            // first.
            Symbols.QueryPerformanceCounter(out timestamp);

            DataRow aDR = this.UndoSymTable.NewRow();

            // The id is the row count plus one. This assumes rows are only ever added at the end.
            aDR["ID"] = this.UndoSymTable.Rows.Count + 1;
            aDR["timestamp"] = timestamp.ToString();//for sorting of table
            aDR["ClientID"] = p_dr["ID"];
            aDR["ColName"] = sColumn;
            aDR["OldValue"] = sOldValue;
            aDR["NewValue"] = sNewValue;
            aDR["Action"] = "UPDATE";
            aDR["User"] = true;
            aDR["SourceTable"] = "SymbolTable";
            aDR["SessionID"] = this.m_SessionID;
            this.UndoSymTable.Rows.Add(aDR);
            // Any new user edit clears the matching redo entries, so an old redo cannot be applied
            // after a fresh change.
            this.ClearRedo(p_dr["ID"].ToString());
        }

        /// <summary>
        /// Symbols.SymbolTable_RowChanging Method handler. This method is called before a change has been made on one or more columns and this method is connected after the insert
        /// </summary>
        private void SymbolTable_RowChanging(object sender, DataRowChangeEventArgs e)
        {
            if (this.FUserSymbol == true)
            {
                this.Modified = true;

                // For a newly inserted row, an update of Deleted from 1 to 0 is recorded, so undo
                // marks the row deleted again. The flag is then cleared, so this happens once per
                // insertion.
                if (this.FUserSymbol && this.rowunderInsertion)
                {
                    if (m_bDisableUndo == true)
                    {
                        return;
                    }
                    DisplayUNDORow(e.Row, "Entire row",m_SessionID);
                    System.DateTime CurTime = System.DateTime.Now;
                    string pattern = "M/d/yyyy hh:mm:ss:ms";
                    CurTime.ToString(pattern);
                    long timestamp;
                    Symbols.QueryPerformanceCounter(out timestamp);
                    int rowindex = this.UndoSymTable.Rows.Count;
                    DataRow aDR = this.UndoSymTable.NewRow();

                    aDR["ID"] = rowindex + 1;
                    aDR["timestamp"] = timestamp.ToString();//for sorting of table
                    aDR["ClientID"] = e.Row["ID"];
                    aDR["ColName"] = "Deleted";
                    aDR["OldValue"] = 1;
                    aDR["NewValue"] = 0;
                    aDR["Action"] = "UPDATE";
                    aDR["User"] = true;
                    aDR["SourceTable"] = "SymbolTable";
                    aDR["SessionID"] = this.m_SessionID;
                    this.UndoSymTable.Rows.Add(aDR);
                    this.ClearRedo(e.Row["ID"].ToString());
                    this.rowunderInsertion = false;
                }
            }          
        }

        /// <summary>
        /// This method is called from add undo. It deletes all the corresponding rows in redosymtable afer the corresponding action is done.
        /// Here corresponding row means the action is done for the same row(symbol).
        /// </summary>
        /// <param name="p_id">the unique id of the row. It corresponds to clientid, the column in undo-redo table.</param>
        private void ClearRedo(string p_id)
        {
            
            if (m_bDisableUndo == true)
            {
                return;
            }
            // The filter matches entries for this row and also every entry with the current user
            // flag, so in practice all of that user's redo history is dropped.
            string filter = "ClientID = '" + p_id.ToString() + "' OR User = '" + FUserSymbol + "'";
            DataRow[] aRows = this.RedoSymTable.Select(filter);
            foreach (DataRow aRow in aRows)
            {
                this.RedoSymTable.Rows.Remove(aRow);
            }
        }

        /// <summary>
        /// When the most recent action was insert then this method is called by UndoRedo method.
        /// </summary>
        /// <param name="UndoRedotable">if undo row them it is the undo table if it is redo then redotable will be in that reference variable.</param>
        private void RestoreLastInsertedRow(ref DataTable UndoRedotable)
        {           
            if (m_bDisableUndo == true)
            {
                return;
            }
            // Events are off while the row is restored, so the restore itself is not recorded as a
            // new edit.
            this.EnableEvents(false);//turn off events so that clardify not invoked again. 
            string filter="Action = 'INSERT' AND User = '" + FUserSymbol + "'";
            DataRow[] aRows = UndoRedotable.Select(filter,"timestamp DESC");

            int id = 0;
            // Undoing an insert does not remove the row; it marks it deleted, so its id stays
            // valid for redo.
            if (UndoRedotable == this.UndoSymTable)
            {
                id = (int)aRows[0]["ClientID"];
                filter = "ID = '" + id.ToString() + "'";
                DataRow[] FoundRows = this.SymbolTable.Select(filter);
                if (FoundRows.Length != 1)
                {
                    this.EnableEvents(true);
                    return;
                }
                FoundRows[0]["Deleted"] = 1;//mark as deleted and hide from user
            }
            else
            {
                DataRow newRow = this.SymbolTable.NewRow();
                for (int i = 0; i < this.SymbolTable.Columns.Count; ++i)
                {
                    // The code expects one entry per column, with the newest-first order matching
                    // the column order.
                    newRow[i] = aRows[i]["NewValue"];
                }
                this.SymbolTable.Rows.Add(newRow);
            }

            System.DateTime CurTime = System.DateTime.Now;
            string pattern = "M/d/yyyy hh:mm:ss:ms";
            CurTime.ToString(pattern);
            long timestamp;
            Symbols.QueryPerformanceCounter(out timestamp);
            // One entry per column is moved to the opposite table with a fresh timestamp, so it
            // sorts as the newest there.
            for (int i = 0; i < this.SymbolTable.Columns.Count; ++i)
            {   
                aRows[i]["timestamp"] = timestamp.ToString();
                this.UR_RUTransfer(ref UndoRedotable, aRows[i]);
                UndoRedotable.Rows.Remove(aRows[i]);
            }

            this.EnableEvents(true);//turn on events again.    
        }

        /// <summary>
        /// When the most recent action was update then this method is called by UndoRedo method.
        /// </summary>
        /// <param name="UndoRedotable">if undo row them it is the undo table if it is redo then redotable will be in that reference variable.</param>
        /// <param name="sourcetbl">refer to the datatable the row belongs to.</param>
        private void RestoreLastUpdate(ref DataTable UndoRedotable,string sourcetbl,DataRow dr)
        {
            if (m_bDisableUndo == true)
            {
                return;
            }
            this.EnableEvents(false); //turn off events so that clardify not invoked again
            string colName = dr["ColName"].ToString();
            string value;
            // Undo applies the old value and redo applies the new one.
            if (UndoRedotable == this.UndoSymTable)
            {
                value = dr["OldValue"].ToString();
            }
            else
            {
                value = dr["NewValue"].ToString();
            }

            long timestamp;
            Symbols.QueryPerformanceCounter(out timestamp);

            string filter = string.Format("ID = {0}", dr["ClientID"].ToString());
            DataTable sourcetable = new DataTable();
            if (sourcetbl.CompareTo("SymbolTable")==0)
            {
                sourcetable = this.SymbolTable;
            }
            if (sourcetbl.CompareTo("GroupTable")==0)
            {
                sourcetable = this.GroupTable;
            }

            DataRow[] FoundRows = sourcetable.Select(filter);
            // The entry is moved to the opposite table only when the target row is found;
            // otherwise it stays where it is.
            if (FoundRows.Length > 0)//Should be greater than 0 optimal should be ==1
            {
                dr["timestamp"] = timestamp.ToString();
                this.UR_RUTransfer(ref UndoRedotable, dr);
                UndoRedotable.Rows.Remove(dr);

                FoundRows[0].BeginEdit();
                // Values were stored as text, so an empty string is treated as "no value" and the
                // column default is restored.
                if (value.Length == 0)//as value.length == 0 then  FoundRows[0] value is null. so restore default
                {
                    foreach(DataColumn aColumn in SymbolTable.Columns)
                    {
                        if (aColumn.ColumnName == colName)
                        {
                            FoundRows[0][colName] = aColumn.DefaultValue;
                            // A restored Tags value must also be reflected in the tag link table.
                            if (string.Compare(colName, "Tags", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                UpdateTagAssignment(FoundRows[0]);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // A value that cannot be converted back to the column type is dropped silently
                    // and the row stays as it was.
                    try
                    {
                        FoundRows[0][colName] = value;
                        if (string.Compare(colName, "Tags", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            UpdateTagAssignment(FoundRows[0]);
                        }
                    }
                    catch
                    {
                    }
                }
                FoundRows[0].EndEdit();
            }
            this.EnableEvents(true); //turn on events again
         }

        public void EnableEvents(bool bEnable)
        {
            // The FInited check keeps the handlers from being attached twice or removed when not
            // attached.
            if (FInited != bEnable)
            {
                if (bEnable == true)
                {
                    // During undo/redo, the recording handlers are left as they are. This keeps
                    // them attached across the EnableEvents(false) and EnableEvents(true) calls
                    // made by the restore methods.
                    if (m_bUndoRedo == false)
                    {
                        this.SymbolTable.ColumnChanging += new System.Data.DataColumnChangeEventHandler(this.SymbolTable_ColumnChanging);
                        this.GroupTable.ColumnChanging += new System.Data.DataColumnChangeEventHandler(this.GroupTable_ColumnChanging);
                        this.SymbolTable.RowChanged += new System.Data.DataRowChangeEventHandler(this.SymbolTable_RowChanged);
                    }

                    this.SymbolTable.RowChanging += new System.Data.DataRowChangeEventHandler(this.SymbolTable_RowChanging);
                    this.SymbolTable.TableNewRow += new System.Data.DataTableNewRowEventHandler(this.SymbolTable_TableNewRow);
                    this.SymbolTable.ColumnChanged += new System.Data.DataColumnChangeEventHandler(this.SymbolTable_ColumnChanged);                    
                    FInited = true;
                }
                else
                {
                    if (m_bUndoRedo == false)
                    {
                        this.SymbolTable.ColumnChanging -= new System.Data.DataColumnChangeEventHandler(this.SymbolTable_ColumnChanging);
                        this.GroupTable.ColumnChanging -= new System.Data.DataColumnChangeEventHandler(this.GroupTable_ColumnChanging);
                        this.SymbolTable.RowChanged -= new System.Data.DataRowChangeEventHandler(this.SymbolTable_RowChanged);
                    }

                    this.SymbolTable.RowChanging -= new System.Data.DataRowChangeEventHandler(this.SymbolTable_RowChanging);
                    this.SymbolTable.TableNewRow -= new System.Data.DataTableNewRowEventHandler(this.SymbolTable_TableNewRow);
                    this.SymbolTable.ColumnChanged -= new System.Data.DataColumnChangeEventHandler(this.SymbolTable_ColumnChanged);
                    FInited = false;
                }
            }
        }

        /// <summary>
        /// When the most recent action was delete then this method is called by UndoRedo method.
        /// </summary>
        /// <param name="UndoRedotable">if undo row them it is the undo table if it is redo then redotable will be in that reference variable.</param>
        private void RestoreLastDeletedRow(ref DataTable UndoRedotable)
        {
            if (m_bDisableUndo == true)
            {
                return;
            }
            // Events are off while the deleted row is rebuilt, so the rebuild is not recorded as
            // an edit.
            this.EnableEvents(false);

            string filter = "Action = 'DELETE' AND User = '" + FUserSymbol + "'";
            string sort = "timestamp DESC";
            DataRow[] undoRows = UndoRedotable.Select(filter,sort);
            int i = 0;
    
            System.DateTime CurTime = System.DateTime.Now;
            string pattern = "M/d/yyyy hh:mm:ss:ms";
            CurTime.ToString(pattern);
            long timestamp;
            Symbols.QueryPerformanceCounter(out timestamp);

            DataRow newRow = this.SymbolTable.NewRow();
            int ncol = this.SymbolTable.Columns.Count;
            // Entries fill the new row column by column in newest-first order, stopping after one
            // full row.
            foreach (DataRow undorow in undoRows)
            {
                newRow[i] = undorow["OldValue"];               
       
                undorow["timestamp"] = timestamp;//change in timestamp so the selected rows would be next time picked up in next session
                this.UR_RUTransfer(ref UndoRedotable, undorow);
                UndoRedotable.Rows.Remove(undorow);
                ++i;
                if (i == ncol)
                {
                    break;
                }
            }
            
            // Undo puts the deleted row back. Redo removes the row whose id is in the first
            // column.
            if (UndoRedotable == this.UndoSymTable)
            {
                this.SymbolTable.Rows.Add(newRow);
            }
            else //if redo then remove the embeded row
            {
                DataRow[] rows = this.SymbolTable.Select("ID = '" + newRow[0] + "'");
                this.SymbolTable.Rows.Remove(rows[0]);
            }
            
            this.EnableEvents(true);
        }
    
        /// <summary>
        /// This method is called by UndoRedoMethod to transfer rows between UndoTable to RedoTable and vice versa.
        /// </summary>
        /// <param name="dt">table containing the row.</param>
        /// <param name="p_dr">row to be transfered.</param>
        private void UR_RUTransfer(ref DataTable dt,DataRow p_dr)
        {
            if (m_bDisableUndo == true)
            {
                return;
            }
            DataRow aDR;
            if (dt == this.UndoSymTable)
            {
                aDR=this.RedoSymTable.NewRow();
            }
            else
            {
                aDR = this.UndoSymTable.NewRow();
            }
            
            // Values are copied by column position, so the undo and redo tables must keep the same
            // column layout.
            int ncol = dt.Columns.Count;
            for (int i = 0; i < ncol; ++i)
            {
                aDR[i] = p_dr[i];
            }

            if (dt == this.UndoSymTable)
            {
                this.RedoSymTable.Rows.Add(aDR);
            }
            else
            {
                this.UndoSymTable.Rows.Add(aDR);
            }
        }
        #endregion
    }
}

#pragma warning restore 1591
