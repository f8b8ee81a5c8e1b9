/*
 * Handles edits to the Symbols DataSet. It turns user-entered text into typed column values,
 * checks values against override ranges and DB sizes, and records per-column errors in
 * SymbolErrorTable. SetRowField applies rules for specific SymbolTable and GroupTable columns and
 * otherwise delegates to SetValue for the generic conversion. Column and row events keep derived
 * data in step: the IsBlock flag, tag links, the m_Changes record, and the FullName of hidden
 * child rows after a rename. Deleting is a soft delete that sets Deleted = 1 and recurses through
 * subgroups. Read-only and lock checks walk the GroupID parent chain up to -1.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace ElveRo.PG5.SymbolDB
{
#pragma warning disable CS0436
	public partial class Symbols : DataSet
	{
        #region coding

        /// <summary>
        /// Builds a comma-separated list of the InitValue of every DBElementTable row with this
        /// SymbolID, in ascending Index order, and inserts "0" for each missing Index. Example:
        /// rows at Index 0 (5) and Index 3 (7) give "5" and then ",0,0,7", so the result is
        /// "5,0,0,7". When skip is true, p_row itself is left out, so its slot is padded with 0 if
        /// a later row follows. Any exception gives "".
        /// </summary>
        public string CalculatesymbolInitVal(ref DataRow p_row, bool skip)
        {
            try
            {
                int startindex = -1;
                int nr = 0;
                int realstart = 0;

                StringBuilder cresult = new StringBuilder();
                // SymbolID is compared as quoted text here.
                string fil = String.Format("SymbolID = '{0}'", p_row["SymbolID"].ToString());
                DataRow[] rows = DBElementTable.Select(fil, "Index ASC");
                foreach (DataRow symdecl in rows)
                {
                    if ((skip == false) || (symdecl != p_row))
                    {
                        realstart = startindex + 1;
                        // A non-numeric Index is appended without padding, and TryParse resets
                        // startindex to 0, so the next row is padded as if it followed Index 0.
                        if (Int32.TryParse(symdecl["Index"].ToString(), out startindex))
                        {
                            if (startindex != realstart)
                            {
                                // Pads one ",0" per skipped index. A first row at Index 2 with
                                // value 9 yields ",0,0,9", which becomes "0,0,9" after the leading
                                // comma is dropped.
                                for (int i = 0; i < startindex - realstart; i++)
                                {
                                    cresult.Append(",0");
                                }
                                cresult.Append(',');
                                cresult.Append(symdecl["InitValue"].ToString());
                            }
                            else
                            {
                                cresult.Append(',');
                                cresult.Append(symdecl["InitValue"].ToString());
                            }
                        }
                        else
                        {
                            cresult.Append(',');
                            cresult.Append(symdecl["InitValue"].ToString());
                        }

                        // we need to remove first comma
                        if (nr == 0)
                        {
                            // Every appended item starts with a separator, so only the first
                            // item's leading comma is removed; nr counts the rows actually taken.
                            cresult.Remove(0, 1);
                        }
                        nr++;

                    }
                }
                return cresult.ToString();
            }
            catch
            {
            }
            return "";
        }
        private void DBElementTable_RowDeleting(object sender, System.Data.DataRowChangeEventArgs e)
        {
            DataRow rowu;
            rowu = e.Row;
        }
		
        private void DBElementTable_RowChanged(object sender, System.Data.DataRowChangeEventArgs e)
        {
            DataRow rowu;
            rowu = e.Row;
        }

        private void CheckTypeIntegrity(DataRow rowu)
        {
        }

        /// <summary>
        /// Only rows whose Type contains "DB", such as "DB" or "DB RAM", are checked. A parsable
        /// Size smaller than the highest Index among the symbol's DBElementTable rows records error
        /// 6014 on column "Size". Example: Size 3 with a highest Index of 5 gives the message
        /// "3&lt;5". An unparsable Size, or a symbol with no elements, records nothing.
        /// </summary>
        private void CheckDBSizeIntegrity(DataRow rowu)
        {
            if (!rowu["Type"].ToString().Contains("DB"))
            {
                return;
            }
            int iSize;
            if (Int32.TryParse(rowu["Size"].ToString(), out iSize))
            {
                // Takes the highest Index of this symbol's elements.
                DataRow[] allrows = this.DBElementTable.Select("SymbolID = " + rowu["ID"], "Index DESC");
                if (allrows.Length == 0)
                {
                    return;
                }
                // The rows are sorted by Index DESC, so the first row holds the largest index; the
                // column is read as int.
                int MinSize = (int)allrows[0]["Index"];
                if (iSize < MinSize)
                {
                    string msg = String.Format("{0}<{1}", iSize, MinSize);
                    FillSymErrorTable((int)rowu["ID"], "Size", msg, 6014, true);
                }
            }
        }

        /// <summary>
        /// Runs the checks for symbols that have an FOverride entry keyed by their ID. Each check
        /// runs only if its Edit flag is set and its rule text is non-empty. Expression is checked
        /// against AddressRange (error 6011), Type against AcceptedTypes (6012) and InitValue
        /// against InitRange (6013). Values that do not parse as integers skip the range checks,
        /// and the error message is the rule text itself.
        /// </summary>
        private void CheckOverrideValue(DataRow rowu)
        {
            if (FOverride.ContainsKey((int)rowu["ID"]))
            {
                stOverride ovr = (stOverride)FOverride[(int)rowu["ID"]];
                // Check Address
                if (ovr.EditAddress && ovr.AddressRange != null && ovr.AddressRange.Length > 0)
                {
                    try
                    {
                        int iValue;
                        // Only integer expressions are checked; symbolic or formatted addresses
                        // pass without an error.
                        if (Int32.TryParse(rowu["Expression"].ToString(), out iValue))
                        {
                            if (!CheckRangeInValue(ovr.AddressRange, iValue))
                            {
                                string msg = String.Format("{0}", ovr.AddressRange);
                                FillSymErrorTable((int)rowu["ID"], "Expression", msg, 6011, true);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Check Type
                if (ovr.EditType && ovr.AcceptedTypes != null && ovr.AcceptedTypes.Length > 0)
                {
                    if (!ovr.AcceptedTypes.Contains(rowu["Type"].ToString()))
                    {
                        string msg = String.Format("{0}", ovr.AcceptedTypes);
                        FillSymErrorTable((int)rowu["ID"], "Type", msg, 6012, true);
                    }
                }
                if (ovr.EditInit && ovr.InitRange != null && ovr.InitRange.Length > 0)
                {
                    try
                    {
                        int iValue;
                        if (Int32.TryParse(rowu["InitValue"].ToString(), out iValue))
                        {
                            if (!CheckRangeInValue(ovr.InitRange, iValue))
                            {
                                string msg = String.Format("{0}", ovr.InitRange);
                                FillSymErrorTable((int)rowu["ID"], "InitValue", msg, 6013, true);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// sRange is a ':'-separated list of items. An item is either an inclusive "from..to" range
        /// or a single value, and the first match returns true. Example: "0..9:15" accepts 4 and 15
        /// but rejects 12. Single values are compared as text, so "015" does not match 15.
        /// </summary>
        bool CheckRangeInValue(string sRange, int iValue)
        {
            string[] ranges = sRange.Split(new char[] { ':' });
            foreach (string range in ranges)
            {
                if (range.Contains(".."))
                {
                    string s = range.Replace("..", ";");
                    string[] numbers = s.Split(new char[] { ';' });
                    // A range with more than one ".." splits into more than two parts and is
                    // ignored.
                    if (numbers.Length == 2)
                    {
                        try
                        {
                            int fromvalue;
                            int tovalue;
                            if (Int32.TryParse(numbers[0], out fromvalue))
                            {
                                if (Int32.TryParse(numbers[1], out tovalue))
                                {
                                    if (iValue >= fromvalue && iValue <= tovalue)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                    if (range == iValue.ToString())
                    {
                        return true;
                    }
            }
            return false;
        }
        #endregion

        #region Public
        /// <summary>
        /// Writes p_sValue into p_sColumn after converting it to the column's type. Returns false
        /// only when the column is read-only or the text is longer than a positive MaxLength. Text
        /// that cannot be converted changes nothing but still returns true. Each write happens only
        /// when the value differs, so no column-change event fires for an unchanged value.
        /// </summary>
        public bool SetValue(DataRow p_dr, string p_sColumn, string p_sValue)
        {
            if (p_dr.Table.Columns[p_sColumn].ReadOnly)
                return false;
            if (p_dr.Table.Columns[p_sColumn].DataType == typeof(int))
            {
                if (p_sValue.Length > 0)
                {
                    String val=p_sValue;
                    int val2;
                    // Besides plain integers, an int column accepts the relative form "<column> +
                    // n" or "<column> - n". Example: for column "Index" holding 5, "Index + 2"
                    // stores 7. A null current value counts as 0.
                    if (!Int32.TryParse(val, out val2))
                    {
                        // Check +1 and -1 values
                        string[] val3=val.Split(new char[]{' '});
                        if (val3.Length == 3 && val3[0] == p_sColumn)
                        {
                            int start_value = 0;
                            if (p_dr[p_sColumn] != DBNull.Value)
                                start_value = (int)p_dr[p_sColumn];
                            int number = 1;
                            // If the step does not parse, TryParse sets number to 0, so the stored
                            // value stays the same.
                            Int32.TryParse(val3[2], out number);
                            if (val3[1] == "+")
                                start_value += number;
                            else if (val3[1] == "-")
                                start_value -= number;
                            val = start_value.ToString();
                        }
                    }
                    int newValue = -1;
                    if (Int32.TryParse(val, out newValue))
                    {
                        // Only one write
                        if (p_dr[p_sColumn] == DBNull.Value || (int)p_dr[p_sColumn]!=newValue)
                        {
                            p_dr[p_sColumn] = newValue;
                        }
                    }
                    else
                    {
                        // check if we ar on ScopeID
                        if (p_sColumn == "ScopeID")
                        {
                            if (String.Compare(val, "Public", StringComparison.OrdinalIgnoreCase) == 0)
                                newValue = 1;
                            else
                                if (String.Compare(val, "External", StringComparison.OrdinalIgnoreCase) == 0)
                                    newValue = 2;
                                else if (String.Compare(val, "Local", StringComparison.OrdinalIgnoreCase) == 0)
                                    newValue = 3;
                            if (newValue > -1 && (int)p_dr[p_sColumn]!=newValue)
                            {
                                p_dr[p_sColumn] = newValue;
                            }
                        }
                    }
                }
                else
                {
                    // Empty input sets ScopeID to 3 only when FLocal is set; for any other int
                    // column it clears the value to DBNull.
                    if (p_sColumn == "ScopeID")
                    {
                        if (FLocal == true)
                        {
                            p_dr[p_sColumn] = 3;
                        }
                    }
                    else
                        if (p_dr[p_sColumn] != DBNull.Value)
                        {
                            p_dr[p_sColumn] = DBNull.Value;
                        }
                }
            }
            else
                if (p_dr.Table.Columns[p_sColumn].DataType == typeof(string))
                {
                    // A MaxLength of zero or less means no limit here.
                    if (p_dr.Table.Columns[p_sColumn].MaxLength>0 && p_dr.Table.Columns[p_sColumn].MaxLength < p_sValue.Length)
                    {
                        return false;
                    }
                    if (p_dr[p_sColumn].ToString() != p_sValue)
                    {
                        // A Type is stored in upper case and only if FMediaTypes has that key. An
                        // unknown type is ignored without writing anything.
                        if (p_sColumn == "Type")
                        {
                            if (FMediaTypes.ContainsKey(p_sValue.ToUpper()))
                            {
                                p_dr[p_sColumn] = p_sValue.ToUpper();
                            }
                        }
                        else
                        {
                            p_dr[p_sColumn] = p_sValue;
                        }
                    }
                }
                else
                {
                    // Columns that are neither int nor string get the raw string, and DataRow
                    // converts it to the column type.
                    if (p_dr[p_sColumn].ToString() != p_sValue)
                    {
                        p_dr[p_sColumn] = p_sValue;
                    }
                }
            return true;
        }

        /// <summary>
        /// Deletes the error rows for one symbol and column. ColName is matched with LIKE, so a
        /// pattern can clear several columns at once. An empty column name clears every error of
        /// the symbol.
        /// </summary>
        internal void ClearSymErrorTableforID(int p_ID, string p_sColumn)
        {
            string fil = String.Format("SymbolID = {0} AND ColName LIKE '{1}'", p_ID.ToString(), p_sColumn);
            if (p_sColumn.Length == 0)
                fil = String.Format("SymbolID = {0}", p_ID.ToString());

            DataRow[] row = this.SymbolErrorTable.Select(fil);
            foreach (DataRow errorRow in row)
            {
                this.SymbolErrorTable.Rows.Remove(errorRow);
            }
        }

        /// <summary>
        /// Same as ClearSymErrorTableforID, but sFilter is appended as an extra raw filter term.
        /// With an empty column name, sFilter is not used and all of the symbol's errors are
        /// removed.
        /// </summary>
        internal void ClearSymErrorTableforIDAndError(int p_ID, string p_sColumn, string sFilter)
        {
            string fil = String.Format("SymbolID = {0}  AND ColName LIKE '{1}' AND {2}", p_ID.ToString(), p_sColumn, sFilter);
            if (p_sColumn.Length == 0)
                fil = String.Format("SymbolID = {0}", p_ID.ToString());

            DataRow[] row = this.SymbolErrorTable.Select(fil);
            foreach (DataRow errorRow in row)
            {
                this.SymbolErrorTable.Rows.Remove(errorRow);
            }
        }

        /// <summary>
        /// True if SymbolErrorTable has a row for this symbol and column pattern; an empty column
        /// name asks about any column.
        /// </summary>
        internal bool HasFieldError(int p_ID, string p_sColumn)
        {
            string fil = String.Format("SymbolID = {0} AND ColName LIKE '{1}'", p_ID.ToString(), p_sColumn);
            if (p_sColumn.Length == 0)
                fil = String.Format("SymbolID = {0}", p_ID.ToString());

            DataRow[] row = this.SymbolErrorTable.Select(fil);
            return row.Length > 0;
        }

        /// <summary>
        /// Keeps a single error entry per symbol and column. Existing matching rows get the new
        /// ErrorID and message, but their Internal flag is kept. Otherwise a new row is added, and
        /// a failed add is ignored.
        /// </summary>
        public void FillSymErrorTable(int p_ID, string p_column, string p_msg, long p_ErrorID, bool p_bInternal)
        {
            string fil = String.Format("SymbolID = {0} AND ColName LIKE '{1}'", p_ID.ToString(), p_column);
            DataRow[] row = this.SymbolErrorTable.Select(fil);
            bool bNewEntry = true;
            foreach (DataRow errorRow in row)
            {
                bNewEntry = false;
                if ((int)errorRow["ErrorID"] != p_ErrorID)
                {
                    errorRow["ErrorID"] = p_ErrorID;
                }
                if (errorRow["ErrorMessage"].ToString() != p_msg)
                {
                    errorRow["ErrorMessage"] = p_msg;
                }
            }
            if (bNewEntry)
            {
                try
                {
                    DataRow dr = this.SymbolErrorTable.NewRow();
                    dr["SymbolID"] = p_ID;
                    dr["ColName"] = p_column;
                    dr["ErrorMessage"] = p_msg;
                    dr["ErrorID"] = p_ErrorID;
                    dr["Internal"] = p_bInternal;
                    this.SymbolErrorTable.Rows.Add(dr);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// While true, SymbolTable_RowChanged returns at once. The rename propagation sets it to
        /// stop its own FullName writes from starting another pass.
        /// </summary>
        public bool DisableUpdateCheck
        {
            get { return m_bDisableUpdateCheck; }
            set { m_bDisableUpdateCheck = value; }
        }

        /// <summary>
        /// For rows created while FUserSymbol is set, Source is set to "local" and SortIndex to the
        /// new ID, with events switched off so these writes are not handled as user edits.
        /// rowunderInsertion is set for every new row.
        /// </summary>
        private void SymbolTable_TableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            if (this.FUserSymbol)
            {
                this.EnableEvents(false);
                // allways updated for us
                e.Row["Source"] = "local";
                // otherwise sorting may be bad
                e.Row["SortIndex"] = e.Row["ID"];
                this.EnableEvents(true);
            }
            rowunderInsertion = true;
        }

        /// <summary>
        /// After a change to Name or FullName (tracked in m_sColumn), hidden rows whose FullName
        /// starts with the previous name (m_sOldName) followed by "[" or "+" get the new name as
        /// their prefix. Example: renaming "A.B" to "A.C" turns "A.B[2]" into "A.C[2]". The suffix
        /// check keeps "A.BC" unchanged.
        /// </summary>
        private void SymbolTable_RowChanged(Object sender, DataRowChangeEventArgs e)
        {
            if (DisableUpdateCheck)
            {
                return;
            }

            if (m_sColumn != "Name" && m_sColumn != "FullName")
            {
                return;
            }

            // Change values on all childrens
            if (m_sOldName != null && m_sOldName.Length > 0 && m_sOldName!= e.Row["FullName"].ToString())
            {
                try
                {
                    // Old names containing a space are not propagated.
                    if (!m_sOldName.Contains(" "))
                    {
                        string sSearch = m_sOldName;
                        this.DisableUpdateCheck = true;
                        // Single quotes are doubled so that the name can be used in the RowFilter
                        // literal; '*' makes the match a prefix match.
                        string fil = String.Format("Hidden = 1 AND FullName LIKE '{0}*'", sSearch.Replace("'", "''"));
                        foreach (DataRow row in this.SymbolTable.Select(fil))
                        {
                            DataRow rowu = row;
                            if (rowu["FullName"].ToString().Substring(sSearch.Length).StartsWith("[") || rowu["FullName"].ToString().Substring(sSearch.Length).StartsWith("+"))
                            {
                                string s = String.Format("{0}{1}", e.Row["FullName"].ToString(), rowu["FullName"].ToString().Substring(sSearch.Length));
                                SetRowField(this.SymbolTable, ref rowu, s, "FullName");
                            }
                        }
                        this.DisableUpdateCheck = false;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Converts between a comment row and a text declaration. A Name starting with ";" that
        /// still has a Type, Expression, Comment or a ScopeID other than 5 has those fields folded
        /// into the comment text. The row then gets ScopeID 5 and empty fields. In the other
        /// direction, a Name containing EQU, PEQU or EXTN is parsed back into separate fields.
        /// </summary>
        public void UpdateCommentSymbol(DataRow p_Row)
        {
            if (p_Row["Name"].ToString().StartsWith(";"))
            {
                if (p_Row["Type"].ToString().Length > 0 ||
                    p_Row["Expression"].ToString().Length > 0 ||
                    p_Row["Comment"].ToString().Length > 0 ||
                    (int)p_Row["ScopeID"]!=5)
                {
                    string Name = p_Row["Name"].ToString();
                    if ((int)p_Row["ScopeID"] == (int)Symbols.Scopes.External)
                    {
                        if (p_Row["Name"].ToString().Length > 1)
                        {
                            // External symbols become ";EXTN name type ;comment". The ";" before
                            // the comment text is added only when a comment exists.
                            Name = String.Format(";EXTN {0} {1} {2}{3}", p_Row["Name"].ToString().Substring(1),
                                                        p_Row["Type"].ToString(),
                                                        p_Row["Comment"].ToString().Length > 0 ? ";" : "",
                                                        p_Row["Comment"].ToString());
                        }
                    }
                    else
                    {
                        if (p_Row["Name"].ToString().Length > 1)
                        {
                            // Other scopes become ";name PEQU|EQU type expression ;comment", with
                            // PEQU used for Public. Example: ";Motor", Public, Type "O",
                            // Expression "32", no comment gives ";Motor PEQU O 32 ".
                            Name = String.Format(";{0} {1} {2} {3} {4}{5}", p_Row["Name"].ToString().Substring(1),
                                                        (int)p_Row["ScopeID"] == (int)Symbols.Scopes.Public ? "PEQU" : "EQU",
                                                        p_Row["Type"].ToString(),
                                                        p_Row["Expression"].ToString(),
                                                        p_Row["Comment"].ToString().Length > 0 ? ";" : "",
                                                        p_Row["Comment"].ToString());
                        }
                        else
                        {
                            // A bare ";" name has no symbol name to keep, so the fields are
                            // written as a ";DOC" line.
                            Name = String.Format(";DOC {0} {1} {2}{3}",
                                                        p_Row["Type"].ToString(),
                                                        p_Row["Expression"].ToString(),
                                                        p_Row["Comment"].ToString().Length > 0 ? ";" : "",
                                                        p_Row["Comment"].ToString());
                        }

                    }
                    // Name is written last, after the other fields are cleared.
                    p_Row["ScopeID"] = 5;
                    p_Row["Type"] = string.Empty;
                    p_Row["Expression"] = string.Empty;
                    p_Row["Comment"] = string.Empty;
                    p_Row["Name"] = Name;
                }
            }
            else if (p_Row["Name"].ToString().Length > 0)
            {
                string name = p_Row["Name"].ToString().ToUpper();
                // The test uses upper case with surrounding spaces, so "equ" is matched in any
                // case but only as a separate word.
                if (name.Contains(" EQU ") ||
                    name.Contains(" PEQU ") ||
                    name.Contains(" EXTN "))
                {
                    PG5.Build.SymReader sr = new PG5.Build.SymReader();
                    PG5.Build.SymReader.ItemType type;
                    Object var;
                    // Only the first item from SymReader is used, and only Data, GPBits and
                    // Perrypb items are applied; other item kinds leave the row unchanged.
                    if (sr.OpenString(p_Row["Name"].ToString()) && sr.GetNextItem(out type, out var))
                    {
                        switch (type)
                        {
                            case PG5.Build.SymReader.ItemType.Data:
                            case PG5.Build.SymReader.ItemType.GPBits:
                            case PG5.Build.SymReader.ItemType.Perrypb:
                                PG5.Build.SymReader.SymDecl symDecl = (PG5.Build.SymReader.SymDecl)var;
                                // The scope defaults to Module; the External flag wins over the
                                // Public flag.
                                Scopes sc = Scopes.Module;
                                // Ist es 'external', 'global' oder 'local'?
                                if ((symDecl.Flags & PG5.Build.SymReader.Flags.External) != 0)
                                    sc = Scopes.External;
                                else if ((symDecl.Flags & PG5.Build.SymReader.Flags.Public) != 0)
                                    sc = Scopes.Public;
                                
                                // Flags refine the type string: Retain turns "DB" into "DB RAM"
                                // and "TEXT" into "TEXT RAM". Volatile on a Flag gives "F VOL",
                                // Constant on an unknown type gives "CONST", and RFloat on PerryPb
                                // gives "R FLOAT".
                                string sType = (symDecl.Type == PG5.Build.DataType.Unknown) ? "" : PG5.Build.Utils.GetDataTypeString(symDecl.Type);
                                // Ist es ein 'retain Daten Block'?
                                if ((symDecl.Flags & PG5.Build.SymReader.Flags.Retain) != 0)
                                {
                                    if (sType == "DB")
                                        sType = "DB RAM";
                                    else if (sType == "TEXT")
                                        sType = "TEXT RAM";
                                }
                                else if ((symDecl.Flags & PG5.Build.SymReader.Flags.Volatile) != 0 &&
                                            symDecl.Type == PG5.Build.DataType.Flag)
                                {
                                    sType = "F VOL";
                                }
                                else
                                    if ((symDecl.Flags & PG5.Build.SymReader.Flags.Constant) != 0 &&
                                                symDecl.Type == PG5.Build.DataType.Unknown)
                                        sType = "CONST";
                                    else
                                        if ((symDecl.Flags & PG5.Build.SymReader.Flags.RFloat) != 0 &&
                                                    symDecl.Type == PG5.Build.DataType.PerryPb)
                                            sType = "R FLOAT";
                                p_Row["ScopeID"] = (int)sc;
                                p_Row["Type"] = sType;
                                p_Row["Comment"] = symDecl.sComment;
                                p_Row["Expression"] = symDecl.sExpression;
                                p_Row["Name"] = symDecl.sName;

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the tag links of one symbol from its comma-separated Tags text. All
        /// TagListTable rows of the symbol are removed, and a link is then added for each non-blank
        /// entry. Example: "a, b,," links "a" and " b" and skips the empty entries. When FInited is
        /// set, the tag table handlers are detached during the rebuild and attached again
        /// afterwards.
        /// </summary>
        private bool UpdateTagAssignment(DataRow p_dr)
        {
            bool bOldInited = FInited;
            if (bOldInited)
            {
                TagListTable.RowChanged -= new DataRowChangeEventHandler(TagListTable_RowChanged);
                TagListTable.RowDeleted -= new DataRowChangeEventHandler(TagListTable_RowDeleted);
                TagListTable.RowDeleting -= new DataRowChangeEventHandler(TagListTable_RowDeleting);
                TagTable.RowChanged -= new DataRowChangeEventHandler(TagTable_RowChanged);
                TagTable.RowDeleted -= new DataRowChangeEventHandler(TagTable_RowDeleted);
                TagTable.RowDeleting -= new DataRowChangeEventHandler(TagTable_RowDeleting);
            }
            string sTags = p_dr["Tags"].ToString().Trim();

            string fil = string.Format("SymbolID = {0}", p_dr["ID"].ToString());
            DataRow[] rows = TagListTable.Select(fil);

            foreach (DataRow row in rows)
            {
                TagListTable.Rows.Remove(row);
            }

            if (sTags.Length > 0)
            {
                string[] tags = sTags.Split(new char[] { ',' });
                foreach (string sTag in tags)
                {
                    if (sTag.Trim().Length > 0)
                    {
                        int ID = AddTagI(sTag, "", false);
                        // AddTagI returns -1 when it gives no tag ID; no link is added then.
                        if (ID>-1)
                            AddSymbolToTagGroupI((int)p_dr["ID"], ID);
                    }
                }
            }

            if (bOldInited)
            {
                TagListTable.RowChanged += new DataRowChangeEventHandler(TagListTable_RowChanged);
                TagListTable.RowDeleted += new DataRowChangeEventHandler(TagListTable_RowDeleted);
                TagListTable.RowDeleting += new DataRowChangeEventHandler(TagListTable_RowDeleting);
                TagTable.RowChanged += new DataRowChangeEventHandler(TagTable_RowChanged);
                TagTable.RowDeleted += new DataRowChangeEventHandler(TagTable_RowDeleted);
                TagTable.RowDeleting += new DataRowChangeEventHandler(TagTable_RowDeleting);
            }
            return true;
        }

		// Dynamically fill columns
        private void SymbolTable_ColumnChanged(object sender, System.Data.DataColumnChangeEventArgs e)
        {
            // A Type change sets IsBlock to 1 for types in FBlockTypes and to 0 otherwise. A Tags
            // change rebuilds the symbol's tag links.
            System.Data.DataRow rowu;
            rowu = e.Row;
            if (e.Column.ColumnName == "Type")
            {
                string sType = e.Row["Type"].ToString();
                if (FBlockTypes.ContainsKey(sType))
                {
                    if ((int)e.Row["IsBlock"] != 1)
                    {
                        e.Row["IsBlock"] = 1;
                    }
                }
                else
                {
                    if ((int)e.Row["IsBlock"] != 0)
                    {
                        e.Row["IsBlock"] = 0;
                    }
                }
            }
            else if (e.Column.ColumnName == "Tags")
            {
                this.UpdateTagAssignment(rowu);
            }
            // m_Changes is keyed by "ID:Column", for example "12:Type". Only the first proposed
            // value for each key is kept, and later changes to the same column are not recorded.
            string ChangeKey = String.Format("{0}:{1}", e.Row["ID"].ToString(), e.Column.ColumnName);
            if (!m_Changes.ContainsKey(ChangeKey) && e.ProposedValue!=null)
            {
                m_Changes.Add(ChangeKey, e.ProposedValue.ToString());
            }
        }

        /// <summary>
        /// Writes a value with rules for specific SymbolTable columns: FullName, Type, Comment,
        /// Deleted, Tags, ID, Expression and ScopeID. The other columns, and the GroupTable
        /// FullName, go through the generic part at the end. The Comment branch, and the Deleted
        /// branch when it is not restoring, do not return. They continue into the generic write
        /// below, which calls SetValue with the current p_sValue. Modified is set whenever a write
        /// is made.
        /// </summary>
        internal bool SetRowField(DataTable p_dt, ref DataRow p_dr, String p_sValue, String p_sColumn)
        {
            bool bRV = true;
            if (p_dt == this.SymbolTable)
            {
                if (p_sColumn == "FullName")
                {
                    if (p_dr[p_sColumn].ToString() != p_sValue)
                    {
                        // The name part ends at the first '+' or '[' (an index or offset suffix),
                        // and the group path is whatever comes before the last '.' in that name
                        // part. Example: "Plant.Motor.Speed[2]" gives group "Plant.Motor" and Name
                        // "Speed[2]". Without a dot, Name is the whole text and GroupID becomes
                        // -1.
                        int i = p_sValue.IndexOfAny(new char[] { '+', '[' });
                        if (i == -1)
                            i = p_sValue.Length;
                        int j = p_sValue.Substring(0, i).LastIndexOf('.');
                        int iGroupID = -1;
                        if ( j > -1)
                        {
                            string sGroup = p_sValue.Remove(j);

                            // AddGroupI is given the group path and the row's BlockID, and its
                            // result becomes the new GroupID.
                            iGroupID = AddGroupI(sGroup, "", (int)p_dr["BlockID"], false, false, false, true);
                         }
                        p_dr["Name"] = p_sValue.Substring(j + 1);

                        try
                        {
                            // OriginalName is filled only once, with the first FullName given.
                            if (p_dr["OriginalName"] == DBNull.Value || p_dr["OriginalName"].ToString().Length==0)
                            {
                                p_dr["OriginalName"] = p_sValue;
                                Modified = true;
                            }
                            // FullName is written only when it is not an expression column,
                            // because a computed column cannot be assigned.
                            if (this.SymbolTable.Columns["FullName"].Expression == null || this.SymbolTable.Columns["FullName"].Expression.Length == 0)
                            {
                                p_dr["FullName"] = p_sValue;
                                Modified = true;
                            }
                            bRV = true;
                        }
                        catch
                        {
                        }

                        try
                        {
                            p_dr["GroupID"] = iGroupID;
                            Modified = true;
                        }
                        catch
                        {
                        }
                    }
                    return bRV;
                }
                else
                    if (p_sColumn == "Type")
                    {
                        if (p_dr[p_sColumn].ToString() != p_sValue)
                        {
                            // Known media types are stored as FMediaTypes gives them; other text
                            // goes through SetValue, which stores a Type only for an FMediaTypes
                            // key.
                            if (this.FMediaTypes.ContainsKey(p_sValue.ToUpper()))
                            {
                                p_dr["Type"] = FMediaTypes[p_sValue.ToUpper()];
                                bRV = true;
                            }
                            else
                            {
                                bRV = SetValue(p_dr, p_sColumn, p_sValue);
                            }
                            Modified = true;
                        }
                        return bRV;
                    }
                    else
                        if (p_sColumn == "Comment")
                        {
                            // Comments are cut to 80 characters.
                            if (p_sValue != null && p_sValue.Length>80)
                            {
                                p_sValue = p_sValue.Remove(80);
                            }
                            bRV = SetValue(p_dr, p_sColumn, p_sValue);
                            Modified = true;
                        }
                        else if (p_sColumn == "Deleted")
                        {
                            // Only undeleting with "0" is handled here. The deleted parent groups
                            // are restored first so that the symbol is not left inside a deleted
                            // group.
                            if (p_dr[p_sColumn].ToString() != p_sValue && p_sValue.Trim()=="0")
                            {
                               RestoreGroup((int)p_dr["GroupID"]);
                               bRV = SetValue(p_dr, p_sColumn, p_sValue);
                               Modified = true;                               
                               return bRV;
                            }
                        }
                        else if (p_sColumn == "Tags")
                        {
                            if (p_dr[p_sColumn].ToString() != p_sValue)
                            {
                                string[] tags = p_sValue.Split(new char[] { ',' });
                                foreach (string tag in tags)
                                {
                                    // Ensure, that all tags are assigned
                                    AddTagI(tag.Trim(), "", false);
                                }
                                p_dr["Tags"] = p_sValue;
                                Modified = true;
                            }
                            return true;
                        }
                        else
                            if (p_sColumn == "ID")
                            {
                                int id;
                                if (p_dr[p_sColumn].ToString() != p_sValue && Int32.TryParse(p_sValue, out id) && id>0)
                                {
                                    // ID is kept read-only, so the flag is lifted just for this
                                    // write. Only positive integers are accepted.
                                    p_dr.Table.Columns["ID"].ReadOnly = false;
                                    p_dr[p_sColumn] = id;                                    
                                    Modified = true;
                                    p_dr.Table.Columns["ID"].ReadOnly = true;
                                }
                                return true;
                            }
                            else
                                if (p_sColumn == "Expression")
                                {
                                    string sExp;
                                    // An expression that FormatAddressValue accepts is stored in
                                    // its formatted form; anything else is stored as typed.
                                    if (PG5.Build.Utils.FormatAddressValue(p_sValue, out sExp))
                                    {
                                        bRV = SetValue(p_dr, p_sColumn, sExp);
                                        Modified = true;
                                    }
                                    else
                                    {
                                        bRV = SetValue(p_dr, p_sColumn, p_sValue);
                                        Modified = true;
                                    }
                                    return bRV;
                                }
                                else
                                    if (p_sColumn == "ScopeID")
                                    {
                                        if (p_dr[p_sColumn].ToString() != p_sValue)
                                        {
                                            int val;
                                            // A positive number is stored directly. Other text
                                            // maps by name, and unknown names default to 3, which
                                            // is the value used for Local. SetValue instead leaves
                                            // unknown names unchanged.
                                            if (Int32.TryParse(p_sValue, out val) && val>0)
                                            {
                                                p_dr[p_sColumn] = val;
                                                Modified = true;
                                            }
                                            else
                                            {
                                                val = 3;
                                                if (String.Compare(p_sValue, "Public", StringComparison.OrdinalIgnoreCase) == 0)
                                                    val = 1;
                                                else
                                                    if (String.Compare(p_sValue, "External", StringComparison.OrdinalIgnoreCase) == 0)
                                                        val = 2;
                                                    else if (String.Compare(p_sValue, "Local", StringComparison.OrdinalIgnoreCase) == 0)
                                                        val = 3;
                                                p_dr[p_sColumn] = val;                                                
                                                Modified = true;
                                            }
                                        }
                                        return true;
                                    }
            }
            // A column the table does not have is not written, and bRV is returned as is.
            if (p_dt.Columns.IndexOf(p_sColumn) > -1)
            {
                if (p_dt == this.GroupTable && p_sColumn == "FullName")
                {
                    if (p_dr[p_sColumn].ToString() != p_sValue)
                    {
                        try
                        {
                            int iGroupID = -1;
                            // For groups, every '.' separates a level, and the text before the
                            // last '.' is created or found as the parent group. Example: "A.B.C"
                            // gives parent "A.B" and Name "C"; a name without a dot gets GroupID
                            // -1.
                            string[] sParts = p_sValue.Split(new char[] { '.' });
                            string sFileName = "";
                            if (sParts.Length > 1)
                            {
                                sFileName = p_sValue.Remove(p_sValue.Length - sParts[sParts.Length-1].Length - 1);
                                iGroupID = AddGroupI(sFileName, "", -1, false, false, false, true);
                            }

                            // Sets FUserSymbol, which makes SymbolTable_TableNewRow mark later new
                            // symbol rows as local.
                            this.FUserSymbol = true;
                            p_dr["Name"] = sParts[sParts.Length-1];
                            p_dr["GroupID"] = iGroupID;
                            Modified = true;
                            bRV = true;
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    bRV = SetValue(p_dr, p_sColumn, p_sValue);
                    Modified = true;
                }
            }
            return bRV;
        }

		/// <summary>
		/// Walks from the given group up through GroupID links until -1 or a missing group,
		/// collecting the deleted groups. It then clears their Deleted flag from the outermost
		/// ancestor inwards.
		/// </summary>
		private void RestoreGroup(int p_ParentID)
		{
			if (p_ParentID != -1)
			{
				List<DataRow> search = new List<DataRow>();
				int p_ID = p_ParentID;
				while (p_ID != -1)
				{
					DataRow grow = GroupTable.FindByID(p_ID);
					if (grow==null)
						break;
					if ((int)grow["Deleted"] == 1)
						search.Add(grow);
					p_ID = (int)grow["GroupID"];
				}
				for (int index = search.Count-1; index>-1;index--)
				{
                    search[index]["Deleted"] = 0;
				}
			}	
		}
		#endregion

		#region Database handling
        public bool LoadSettings(string p_sFile)
        {
            Settings.Load(p_sFile);
            return true;
        }

        /// <summary>
        /// Writes Settings to p_sFile as indented XML; the null encoding gives UTF-8.
        /// </summary>
        public bool SaveSettings(string p_sFile)
        {
            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(p_sFile, null);
            writer.Formatting = System.Xml.Formatting.Indented;
            Settings.Save(writer);
            writer.Close();
            return true;
        }

        /// <summary>
        /// Replaces the contents of every table with copies of the rows of p_db. It does nothing,
        /// returning false, when p_db is null or has the same BuildUpdateID (compared
        /// case-insensitively). Update and init state are switched off and a lock named "SetDBFrom"
        /// is held around the copy. Columns are copied by position, so tables with the same name
        /// must have the same column order in both datasets.
        /// </summary>
        internal bool SetDBFrom(Symbols p_db)
        {
            if (p_db == null)
            {
                return false;
            }
            if (BuildUpdateID != null && String.Compare(BuildUpdateID, p_db.BuildUpdateID, true) == 0)
            {
                return false;
            }

            BuildUpdateID = p_db.BuildUpdateID;

            SetUpdate(false);
            SetInited(false);

            Lock("SetDBFrom");

            foreach (DataTable dt in this.Tables)
            {
                // BeginLoadData suspends notifications, index maintenance and constraints until
                // EndLoadData runs for the table.
                dt.BeginLoadData();
                dt.Clear();
                foreach (DataRow row in p_db.Tables[dt.TableName].Rows)
                {
                    DataRow newRow = dt.NewRow();
                    for (int index = 0; index < dt.Columns.Count; index++)
                    {
                        newRow[index] = row[index];
                    }
                    dt.Rows.Add(newRow);
                }
                dt.EndLoadData();
            }


            UnLock("SetDBFrom");
            SetUpdate(true);
            SetInited(true);

            return true;
        }

        /// <summary>
        /// Refuses with false when GroupIsLocked reports the group or any of its content as locked.
        /// Otherwise it soft-deletes the whole subtree and then calls RecheckSymbols.
        /// </summary>
        public bool DeleteGroup(int p_ID)
        {
            if (!GroupIsLocked(p_ID))
            {
                DeleteGroupSymbols(p_ID);
                RecheckSymbols();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works depth-first: the group's symbols, then each subgroup, then the group itself, and
        /// finally CheckGroup on it. An unknown ID does nothing.
        /// </summary>
        private void DeleteGroupSymbols(int p_ID)
		{
            DataRow grow = this.GroupTable.FindByID(p_ID);
            if (grow != null)
            {
				// Check symbols
				DataRow[] rows = this.SymbolTable.Select(String.Format("GroupID = {0}", p_ID));
                foreach (DataRow row in rows)
				{
                    if ((int)row["Deleted"] != 1)
                    {
                        row["Deleted"] = 1;
                    }
				}
				// Check Subfolder
                rows = this.GroupTable.Select(String.Format("GroupID = {0}", p_ID));
                foreach (DataRow row in rows)
				{
					DeleteGroupSymbols((int)row["ID"]);
				}
                if ((int)grow["Deleted"] != 1)
                {
                    grow["Deleted"] = 1;
                }
				CheckGroup(p_ID);
			}
		}

		/// <summary>
		/// Returns true only if the symbol existed, was not read-only, and was changed from not
		/// deleted to deleted.
		/// </summary>
		public bool DeleteSymbol(int p_ID)
		{
			if (!SymbolIsReadOnly(p_ID, false, true))
			{
				DataRow row = this.SymbolTable.FindByID(p_ID);
				if (row != null && (int)row["Deleted"] != 1)
				{
					row["Deleted"] = 1;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks in order: the whole database read-only, the symbol being edited (IsEdited), a
		/// missing row or null ReadOnly (counted as read-only), and ReadOnly == 1. If none of these
		/// applies, the answer is inherited from the group chain.
		/// </summary>
		public bool SymbolIsReadOnly(int p_ID, bool p_bEnableOverride, bool bCheckUsage)
		{
			if (this.ReadOnly)
				return true;

            if (IsEdited(p_ID))
			    return true;

			bool bValue = false;

			DataRow row = SymbolTable.FindByID(p_ID);
            if (row != null && row["ReadOnly"]!=DBNull.Value)
			{
                if ((int)row["ReadOnly"] == 1)
				{
                    bValue = true;
				}
				else
				{
					if ((int)row["GroupID"] != -1)
					{
						bValue = GroupIsReadOnly((int)row["GroupID"]);
					}
				}
			}
			else
			{
				bValue = true;
			}
			return bValue;
		}

		/// <summary>
		/// Import mode (m_bImportDB) bypasses the database-wide read-only flag. A group is
		/// read-only if its bool ReadOnly is set on it or on any ancestor. An unknown group counts
		/// as not read-only.
		/// </summary>
		public bool GroupIsReadOnly(int p_ID)
        {
            if (this.ReadOnly && !m_bImportDB)
				return true;

            DataRow row = this.GroupTable.FindByID(p_ID);
			if (row != null)
			{
                if ((bool)row["ReadOnly"])
				{
					return true;
				}
                if ((int)row["GroupID"] != -1)
				{
                    return GroupIsReadOnly((int)row["GroupID"]);
				}
			}
			return false;
		}

        /// <summary>
        /// A group is locked if the database is read-only, the group is unknown or read-only, any
        /// of its direct symbols is read-only, or any subgroup is locked (checked recursively).
        /// </summary>
        public bool GroupIsLocked(int p_ID)
        {
            if (this.ReadOnly)
                return true;
            
            DataRow group = this.GroupTable.FindByID(p_ID);
            if (group != null)
            {
                if ((bool)group["ReadOnly"])
                    return true;

                DataRow[] rows = SymbolTable.Select(String.Format("GroupID = {0}", p_ID));
                foreach (DataRow row in rows)
                {
                    if (SymbolIsReadOnly((int)row["ID"], false, true))
                        return true;
                }

                rows = GroupTable.Select(String.Format("GroupID = {0}", p_ID));
                foreach (DataRow row in rows)
                {
                    if (GroupIsLocked((int)row["ID"]))
                        return true;
                }
            }
            else
                return true;
            return false;
        }

		/// <summary>
		/// True if UndoSymTable holds an entry for this group and column. With p_bParentGroup, a
		/// Name or FullName question also counts a change of the group's own GroupID, or a change
		/// of the same column or the GroupID link on any ancestor. Example: if group 7 sits under
		/// group 3 and group 3 was renamed, IsGroupChanged(7, "FullName", true) is true.
		/// </summary>
		public bool IsGroupChanged(int p_ID, string p_sColumn, bool p_bParentGroup)
		{
            string fil = String.Format("SourceTable = 'GroupTable' AND ClientID = {0} AND ColName = '{1}'",p_ID,p_sColumn);
            DataRow[] rows = this.UndoSymTable.Select(fil);
			if (rows.Length > 0)
				return true;

			if (p_bParentGroup)
			{
                if (String.Compare(p_sColumn, "Name", StringComparison.OrdinalIgnoreCase)==0 || String.Compare(p_sColumn, "FullName", StringComparison.OrdinalIgnoreCase)==0)
                {
                    if (IsGroupChanged(p_ID, "GroupID", p_bParentGroup))
                        return true;

                    DataRow group = this.GroupTable.FindByID(p_ID);
                    if (group != null)
                    {
                        if ((int)group["GroupID"] != -1)
                        {
                            return IsGroupChanged((int)group["GroupID"], p_sColumn, p_bParentGroup) ||
                                    IsGroupChanged((int)group["GroupID"], "GroupID", p_bParentGroup);
                        }
                    }
                }
			}
			return false;
		}
		#endregion
    }
#pragma warning restore CS0436
}
