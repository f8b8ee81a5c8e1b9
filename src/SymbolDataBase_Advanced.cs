/*
 * Extends the symbol database with four jobs: keeping extra header lines, giving symbols addresses
 * inside configured dynamic blocks, checking symbols against those blocks, and producing
 * statistics and export files. Header lines live in m_ExtraLines and are sent out by
 * RefreshHeaderInfo as an "EXTRALINE=" message, while UpdateExtraLines merges such a message back
 * in. Address work reads the block rows in m_AddressDB.Address together with the per-type ranges
 * in hDynStart. CreateSortedList must fill m_SortedList before IsAddressFree and InitSearchPos can
 * search it, and AddResourceStatistic sets iLastTimer, which moves the T and C ranges returned by
 * GetTypeRange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;

using ElveRo.PG5.SymbolManager;
using System.Drawing;

namespace ElveRo.PG5.SymbolDB
{
    public partial class SymbolDataBase : IMessageHandler
    {
        #region ExtraLines Functions

        /// <summary>
        /// The setter swaps in a new list reference but does not call RefreshHeaderInfo, so
        /// listeners keep the old header until the next refresh.
        /// </summary>
        public List<String> ExtraLines
        {
            get { return this.m_ExtraLines; }
            set { this.m_ExtraLines = value; }
        }

        /// <summary>
        /// With bNoIfPresent true, List.Contains does an exact, case-sensitive check and skips a
        /// duplicate; with false the line is always appended. The header is broadcast again only
        /// when a line was actually added.
        /// </summary>
        public void AddHeaderLine(String sLine, bool bNoIfPresent)
        {
            if ((bNoIfPresent == false) || (m_ExtraLines.Contains(sLine) == false))
            {
                m_ExtraLines.Add(sLine);

                RefreshHeaderInfo();
            }
        }

        /// <summary>
        /// No RefreshHeaderInfo call follows, so the cleared state is only sent out by a later add,
        /// remove or explicit refresh.
        /// </summary>
        public void ClearHeaderLines()
        {
            m_ExtraLines.Clear();
        }

        public int HeaderLineCount
        {
            get { return m_ExtraLines.Count; }
        }

        /// <summary>
        /// An out-of-range index returns String.Empty rather than throwing, so callers cannot tell
        /// a missing line from a stored empty one.
        /// </summary>
        public String GetHeaderLine(int Index)
        {
            if ((Index < 0) || (Index >= m_ExtraLines.Count))
            {
                return String.Empty;
            }

            return m_ExtraLines[Index];
        }

        /// <summary>
        /// Returns false when the index is out of range; otherwise it removes the line and
        /// broadcasts the new header.
        /// </summary>
        public bool RemoveHeaderLine(int Index)
        {
            if ((Index < 0) || (Index >= m_ExtraLines.Count))
            {
                return false;
            }

            m_ExtraLines.RemoveAt(Index);

            RefreshHeaderInfo();

            return true;
        }

        /// <summary>
        /// IndexOf finds only the first exact, case-sensitive match; a value of -1 means not found
        /// and gives false.
        /// </summary>
        public bool RemoveHeaderLine(String sLine)
        {
            int Index = m_ExtraLines.IndexOf(sLine);

            if ((Index < 0) || (Index >= m_ExtraLines.Count))
            {
                return false;
            }

            this.RemoveHeaderLine(Index);

            return true;
        }

        /// <summary>
        /// Reads text in the format RefreshHeaderInfo produces: the first line is the owner name
        /// and each later line is an extra line. It merges only when the owner matches either data
        /// set, ignoring case. New non-empty lines are added unless a case-insensitive match
        /// already exists.
        /// </summary>
        private void UpdateExtraLines(String sValue)
        {
            String[] aLines = sValue.Split('\n');

            // At least one line must follow the owner; a value with no '\n' is ignored entirely.
            if (aLines.Length > 1)
            {
                if ((String.Compare(m_DataSet.FOwner, aLines[0], true) == 0) ||
                    ((m_mDataSet != null) && (String.Compare(m_mDataSet.FOwner, aLines[0], StringComparison.OrdinalIgnoreCase) == 0)))
                {
                    for (int i = 1; i < aLines.Length; i++)
                    {
                        // A trailing "\n" makes the last split element empty, for example
                        // "a.pcd\nL1\n" gives ["a.pcd","L1",""], and this check drops it.
                        if (String.IsNullOrEmpty(aLines[i]) == false)
                        {
                            bool bFound = false;
                            foreach (String sLine in m_ExtraLines)
                            {
                                if (String.Compare(sLine, aLines[i], StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                            if (bFound == false)
                            {
                                m_ExtraLines.Add(aLines[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The owner from m_mDataSet takes precedence over m_DataSet. Each extra line is trimmed
        /// and ends with "\n", so owner "x.pcd" with the line " A " is sent as
        /// "EXTRALINE=x.pcd\nA\n".
        /// </summary>
        public void RefreshHeaderInfo()
        {
            StringBuilder sbValue = new StringBuilder();
            if (m_mDataSet != null)
            {
                sbValue.Append(m_mDataSet.FOwner);
            }
            else
            {
                sbValue.Append(m_DataSet.FOwner);
            }
            sbValue.Append("\n");

            foreach (String sLine in m_ExtraLines)
            {
                sbValue.Append(sLine.Trim());
                sbValue.Append("\n");
            }

            SendVoid("EXTRALINE=" + sbValue.ToString());
        }
        #endregion

        #region AssignChanges
        /// <summary>
        /// Works through the root rows (Root &gt; 0) of the address table whose Clear or Assign
        /// flag is set. Clear strips addresses from the rows matching the block's filter, and
        /// Assign then packs symbols without an address into the block's First..Last range. Rows
        /// holding both flags get Clear first, so Assign sees an empty block.
        /// </summary>
        public void AssignChanges()
        {
            bool bFound = false;
            for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
            {
                DataRow dr = m_AddressDB.Address.Rows[i];
                if ((int)dr["Root"] > 0)
                {
                    if ((Boolean)dr["Clear"] || (Boolean)dr["Assign"])
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            // When no root row is flagged, the method returns before calling EnableUpdate, so the
            // update state is left untouched.
            if (!bFound)
            {
                return;
            }

            // Every exit from this point restores the update state with EnableUpdate(true),
            // including the early return when a block overflows.
            this.EnableUpdate(false);
            for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
            {
                DataRow dr = m_AddressDB.Address.Rows[i];
                if ((int)dr["Root"] > 0)
                {
                    if ((Boolean)dr["Clear"] || (Boolean)dr["Assign"])
                    {
                        // Symbols already inside the type's dynamic range (hDynStart X..Y, bounds
                        // inclusive via the -1 and +1 offsets) are the candidates for reassignment,
                        // ordered by name so repeated runs assign in the same order.
                        DataRow[] FreeRow = m_DataSet.SymbolTable.Select(String.Format("{0} AND LastAddress > {1} AND LastAddress < {2}",
                                                                                        (String)dr["Filter"],
                                                                                        ((Point)hDynStart[(String)dr["Type"]]).X - 1,
                                                                                        ((Point)hDynStart[(String)dr["Type"]]).Y + 1), "FullName ASC");

                        // Symbols outside the dynamic range keep their addresses; sorted by
                        // address so the assign loop can step past them one by one.
                        DataRow[] UsedRow = m_DataSet.SymbolTable.Select(String.Format("{0} AND ( LastAddress < {1} OR LastAddress > {2})",
                                                                                        (String)dr["Filter"],
                                                                                        ((Point)hDynStart[(String)dr["Type"]]).X,
                                                                                        ((Point)hDynStart[(String)dr["Type"]]).Y), "LastAddress ASC");

                        // Clearing drops the address part of every matching symbol. Symbols
                        // outside the dynamic range also get LastAddress set to the range start X,
                        // and the count of all filter matches is stored in Dynamic.
                        if ((Boolean)dr["Clear"])
                        {
                            for (int j = 0; j < UsedRow.Length; j++)
                            {
                                UsedRow[j]["Expression"] = RemoveAddressDefinition(UsedRow[j]);
                                UsedRow[j]["LastAddress"] = ((Point)hDynStart[(String)dr["Type"]]).X;
                            }
                            for (int j = 0; j < FreeRow.Length; j++)
                            {
                                FreeRow[j]["Expression"] = RemoveAddressDefinition(FreeRow[j]);
                            }
                            // After clearing, every row that matches the filter counts as free,
                            // whatever its old address was.
                            FreeRow = m_DataSet.SymbolTable.Select(String.Format("{0}", (String)dr["Filter"]), "FullName ASC");
                            dr["Dynamic"] = FreeRow.Length;
                            dr["LastUsed"] = -1;
                            dr["FirstUsed"] = -1;
                            // An empty UsedRow means a following Assign on the same row treats the
                            // whole First..Last block as unoccupied.
                            UsedRow = new DataRow[0];
                            dr["Clear"] = false;
                        }

                        // iStart walks the block from First to Last. iMaxUsed keeps the first
                        // address that was taken or skipped, and iMinUsed the last address filled
                        // by an assignment.
                        if ((Boolean)dr["Assign"])
                        {
                            int iStart = (int)dr["First"];
                            int iEnd = (int)dr["Last"];
                            int iMaxUsed = -1;
                            int iMinUsed = -1;
                            int iUsedPos = 0;
                            // Used symbols that end before the block's start are passed over.
                            while ((UsedRow.Length > iUsedPos) && ((int)UsedRow[iUsedPos]["LastAddress"] + GetArraySize(UsedRow[iUsedPos]) <= iStart))
                            {
                                iUsedPos++;
                            }
                            for (int j = 0; j < FreeRow.Length; j++)
                            {
                                // Only rows whose expression has no defined part receive an
                                // address; rows that have one are left alone and take no space
                                // here.
                                if (IsExpressionDefined(FreeRow[j]) == false)
                                {
                                    while (true)
                                    {
                                        // Running past Last logs error 6036 against ID 0 and stops
                                        // the whole method. Addresses already assigned in this
                                        // block stay, and the Assign flag stays set.
                                        if (iStart > iEnd)
                                        {
                                            m_DataSet.FillSymErrorTable(0, "Expression", "", 6036, false);
                                            this.EnableUpdate(true);
                                            return;
                                        }
                                        // An occupied block starting exactly at iStart is skipped
                                        // over by its array size; iMaxUsed records its address
                                        // only if nothing was set yet.
                                        if ((UsedRow.Length > iUsedPos) && ((int)UsedRow[iUsedPos]["LastAddress"] == iStart))
                                        {
                                            if (iMaxUsed == -1) iMaxUsed = iStart;
                                            iStart += GetArraySize(UsedRow[iUsedPos++]);
                                        }
                                        else
                                        {
                                            int iSize = GetArraySize(FreeRow[j]);
                                            // If the next used block would overlap [iStart,
                                            // iStart+iSize-1], iStart jumps to its start, and the
                                            // equal-address branch then steps past it. Example:
                                            // First 100, a used symbol at 102 with size 2, and a
                                            // free symbol with size 3. The free symbol lands at
                                            // 104, giving FirstUsed 102 and LastUsed 106.
                                            if ((UsedRow.Length > iUsedPos) && ((int)UsedRow[iUsedPos]["LastAddress"] <= (iStart + iSize - 1)))
                                            {
                                                iStart = (int)UsedRow[iUsedPos]["LastAddress"];
                                            }
                                            else
                                            {
                                                FreeRow[j]["Expression"] = CreateAddressDefinition(FreeRow[j], iStart);
                                                FreeRow[j]["LastAddress"] = iStart;
                                                if (iMaxUsed == -1) iMaxUsed = iStart;
                                                iStart += iSize;
                                                iMinUsed = iStart - 1;

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // LastUsed is raised to the start address, not the end, of the highest
                            // used symbol when that lies beyond the last assigned address.
                            if ((UsedRow.Length > 0) && ((int)UsedRow[UsedRow.Length - 1]["LastAddress"] > iMinUsed))
                            {
                                iMinUsed = (int)UsedRow[UsedRow.Length - 1]["LastAddress"];
                            }
                            dr["Assign"] = false;
                            dr["Dynamic"] = 0;

                            dr["FirstUsed"] = iMaxUsed;
                            dr["LastUsed"] = iMinUsed;
                        }
                    }
                }
            }
            this.EnableUpdate(true);
        }

        /// <summary>
        /// Puts the address in front of the current expression, separated by a space and trimmed:
        /// 120 with "[4]" gives "120 [4]", and 120 with an empty expression gives "120".
        /// </summary>
        private String CreateAddressDefinition(DataRow dataRow, int iStartAddress)
        {
            return String.Format("{0} {1}", iStartAddress, dataRow["Expression"]).Trim();
        }
        /// <summary>
        /// Succeeds only when parsing returns false with an empty sFilter and a free address is
        /// found; sExpression is then "address expression". Parsing false with a filter part
        /// reports AlreadyExecuted, and parsing true reports SymbolWithoutExpression. Every failure
        /// resets iAddress to the row's Address column.
        /// </summary>
        public bool CreateAddressDefinition(DataRow dataRow, out int iAddress, out string sExpression)
        {
            sExpression = String.Empty;

            String sOut, sFilter, sRest;
            if (Symbols.GetAddressSizeValue((string)dataRow["Expression"], out iAddress, out sOut, out sFilter, out sRest) == false)
            {
                if (String.IsNullOrEmpty(sFilter))
                {
                    // The sorted list is rebuilt here so that GetNextFreeAddress, through
                    // IsAddressFree, searches the current table.
                    CreateSortedList();

                    if (this.GetNextFreeAddress(dataRow, out iAddress))
                    {
                        sExpression = String.Format("{0} {1}", iAddress, dataRow["Expression"]).Trim();
                        return true;
                    }
                }
                else
                {
                    SendErrorMessage((int)EditorErrors.AlreadyExecuted, (string)dataRow["FullName"], (int)dataRow["ID"]);
                }
            }
            else
            {
                SendErrorMessage((int)EditorErrors.SymbolWithoutExpression, (string)dataRow["FullName"], (int)dataRow["ID"]);
            }
            iAddress = (int)dataRow["Address"];
            return false;
        }

        /// <summary>
        /// If Select throws, the error is reported and m_SortedList keeps its previous contents;
        /// the method returns true either way.
        /// </summary>
        public bool CreateSortedList()
        {
            try
            {
                // Sorted by type then address; InitSearchPos and IsAddressFree depend on this
                // order to find neighbours. Symbols without an address take none.
                m_SortedList = m_DataSet.SymbolTable.Select("LastAddress IS NOT NULL", "Type ASC, LastAddress ASC");
            }
            catch (Exception exc)
            {
                SendErrorMessage((int)EditorErrors.FirstAddressGeSecondAddress, exc.Message, 0);
            }
            return true;
        }

        /// <summary>
        /// Sets m_iSearchPos to the last row of sType whose LastAddress is at or below
        /// iStartAddress, or to -1 if there is none. This relies on the Type-then-LastAddress sort:
        /// with F rows at 10, 20 and 30 and a start of 25, it stops at 30 and leaves the index of
        /// 20.
        /// </summary>
        private void InitSearchPos(String sType, int iStartAddress)
        {
            m_iSearchPos = -1;
            if (m_SortedList != null)
            {
                for (int i = 0; i < m_SortedList.Length; i++)
                {
                    if (((String)m_SortedList[i]["Type"] == sType) && ((int)m_SortedList[i]["LastAddress"] <= iStartAddress))
                    {
                        m_iSearchPos = i;
                    }
                    else if (m_iSearchPos != -1)
                    {
                        break;
                    }
                }
            }
        }

        // returns true if no symbol of this type occupies the address
        private bool IsAddressFree(String sType, int iAddress, int iSize)
        {
            InitSearchPos(sType, iAddress);

            if (m_iSearchPos == -1) // found no symbol of this type
            {
                return true;
            }

            if ((String)m_SortedList[m_iSearchPos]["Type"] != sType)
            {
                return true;
            }

            // The symbol found sits at or below iAddress, so an exact address match always counts
            // as occupied.
            if (iAddress == (int)m_SortedList[m_iSearchPos]["LastAddress"])
            {
                return false;
            }

            // check sizes; above the last symbol of the list, only a size that can't be read
            // leaves the address free at once.
            int iSymbolSize = 0;
            if ((m_iSearchPos == m_SortedList.Length - 1) && !Int32.TryParse(m_SortedList[m_iSearchPos]["Size"].ToString(), out iSymbolSize))
            {
                return true;
            }

            // When the symbol below ends before iAddress, the gap is free if no later symbol of
            // this type exists or if the new block ends before the next one starts. Example: a
            // symbol at 10 with size 4 ends at 13 and the next is at 20, so address 14 with size 5
            // is free because 19 < 20. An unreadable size on a row that is not last falls through
            // to occupied.
            if (Int32.TryParse(m_SortedList[m_iSearchPos]["Size"].ToString(), out iSymbolSize))
            {
                if ((int)m_SortedList[m_iSearchPos]["LastAddress"] + iSymbolSize - 1 < iAddress)
                {
                    if (m_iSearchPos == m_SortedList.Length - 1)
                    {
                        return true;
                    }
                    if ((String)m_SortedList[m_iSearchPos + 1]["Type"] != sType)
                    {
                        return true;
                    }
                    if (iAddress + iSize < (int)m_SortedList[m_iSearchPos + 1]["LastAddress"])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds an address for a symbol in two ways. A root block of the type whose filter matches
        /// the symbol is searched upward from First one address at a time. If no root block
        /// matches, the whole type range is searched, leaving out the device and system ranges. The
        /// size comes from the expression, not from the Size column.
        /// </summary>
        private bool GetNextFreeAddress(DataRow dr, out int iAddress)
        {
            iAddress = 0;

            String sType = (String)dr["Type"];
            String sFilter = this.GetTypeRangeName((String)dr["Type"]);

            Point FullRange = new Point(0, 0);
            Point dynRange = GetTypeRange(sType);
            Point RootRange = new Point(0, 0);
            RootRange.X = this.GetDynamicRangeStart(sType);
            RootRange.Y = this.GetDynamicRangeEnd(sType);
            int iSize = GetArraySizeFromExpr(dr);

            for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
            {
                DataRow drRange = m_AddressDB.Address.Rows[i];
                // Address rows are matched on the range name from GetTypeRangeName, which may
                // differ from the symbol's Type letter used for IsAddressFree.
                if (drRange["Type"].ToString() == sFilter)
                {
                    if ((int)drRange["Root"] > 0)
                    {
                        if (CheckSymbolForFilter(dr, (String)drRange["Filter"]))
                        {
                            // A matching block with BlockSize 0 has no dynamic space, so the
                            // search ends with NoDynamicRange instead of falling back to the
                            // general range.
                            if ((int)drRange["BlockSize"] > 0)
                            {
                                iAddress = (int)drRange["First"];
                                while (IsAddressFree(sType, iAddress, iSize) == false)
                                {
                                    iAddress++;
                                    if (iAddress > (int)drRange["Last"])
                                    {
                                        SendErrorMessage((int)EditorErrors.DynamicRange, (String)dr["FullName"], (int)dr["ID"]);
                                        return false;
                                    }
                                }
                                return true;
                            }
                            else // not filled -> no dynmaic Range
                            {
                                SendErrorMessage((int)EditorErrors.NoDynamicRange, (String)dr["FullName"], (int)dr["ID"]);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // Non-root rows of the type set the device range to skip in the fallback
                        // search; when there are several, the last one read wins.
                        FullRange.X = (int)drRange["First"];
                        FullRange.Y = (int)drRange["Last"];
                    }
                }
            }

            // no dynamic Range defined, so take the free parts
            iAddress = dynRange.X;
            while (iAddress <= dynRange.Y)
            {
                // check, if in device specific range
                if ((iAddress >= FullRange.X) && (iAddress <= FullRange.Y))
                {
                    iAddress++;
                    continue;
                }

                // check, if in sysDev/sim40x specific range
                if ((iAddress >= RootRange.X) && (iAddress <= RootRange.Y))
                {
                    iAddress++;
                    continue;
                }

                if (IsAddressFree(sType, iAddress, iSize))
                {
                    return true;
                }
                else
                {
                    iAddress++;
                    continue;
                }
            }

            // nothing founds, end of range
            return false;
        }

        /// <summary>
        /// T and C split the shared range 0..1599 at iLastTimer, so the value read by
        /// AddResourceStatistic moves both bounds. Unknown types get (0,0).
        /// </summary>
        private Point GetTypeRange(String sType)
        {
            switch (sType)
            {
                case "F": return new Point(0, 16383);
                case "R": return new Point(0, 16383);
                case "T": return new Point(0, this.iLastTimer);
                case "C": return new Point(this.iLastTimer + 1, 1599);
            }
            return new Point(0, 0);
        }

        /// <summary>
        /// The same four letters that GetTypeRange gives real ranges for; RemoveAddressDefinition
        /// strips addresses only for these.
        /// </summary>
        private bool IsHandledType(String sType)
        {
            switch (sType)
            {
                case "F":
                    return true;
                case "R":
                    return true;
                case "T":
                    return true;
                case "C":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// On a successful parse for a handled type, the expression is rebuilt from its size and
        /// rest parts without the address. For example, size "4" with rest "x" gives "[4] x". Any
        /// other case returns the stored expression unchanged.
        /// </summary>
        public String RemoveAddressDefinition(DataRow dataRow)
        {
            int iAddress;
            String sOut, sFilter, sRest;
            // The DBNull test comes before the cast, and && stops evaluation there, so a null Type
            // never reaches the string cast.
            if (Symbols.GetAddressSizeValue((string)dataRow["Expression"], out iAddress, out sOut, out sFilter, out sRest) &&
                (dataRow["Type"] != DBNull.Value) && (IsHandledType((string)dataRow["Type"])))
            {
                StringBuilder sbValue = new StringBuilder();

                if (sOut.Length > 0)
                {
                    sbValue.AppendFormat(" [{0}]", sOut);
                }
                if (sRest.Length > 0)
                {
                    sbValue.AppendFormat(" {0}", sRest);
                }

                return sbValue.ToString().Trim();
            }
            return (String)dataRow["Expression"];
        }

        /// <summary>
        /// An empty or non-numeric Size column counts as one address, so plain symbols take a
        /// single slot during assignment.
        /// </summary>
        private int GetArraySize(DataRow dataRow)
        {
            int iArraySize;
            if (dataRow["Size"].ToString().Length > 0 && Int32.TryParse(dataRow["Size"].ToString(), out iArraySize))
            {
                return iArraySize;
            }
            return 1;
        }

        private int GetArraySizeFromExpr(DataRow dataRow)
        {
            int iArraySize;
            String sOut, sFilter, sRest;
            // iArraySize first receives the parsed address, but TryParse always overwrites it; a
            // size part that is not numeric gives 1.
            Symbols.GetAddressSizeValue((string)dataRow["Expression"], out iArraySize, out sOut, out sFilter, out sRest);
            if (Int32.TryParse(sOut, out iArraySize))
            {
                return iArraySize;
            }
            return 1;
        }

        /// <summary>
        /// An expression counts as defined when parsing yields a non-empty filter part;
        /// AssignChanges gives addresses only to rows where this is false.
        /// </summary>
        private bool IsExpressionDefined(DataRow dataRow)
        {
            int iAddress;
            String sOut, sFilter, sRest;
            Symbols.GetAddressSizeValue((string)dataRow["Expression"], out iAddress, out sOut, out sFilter, out sRest);
            return (sFilter.Length > 0);
        }

        /// <summary>
        /// Copies the row's values for every column of m_TestTable into a single-row table and runs
        /// the filter on it, returning true only if that row matches. Any exception, such as a
        /// column missing from p_Row or bad filter syntax, gives false. The shared table is cleared
        /// on each call, so calls must not overlap.
        /// </summary>
        public bool CheckSymbolForFilter(DataRow p_Row, String sFilter)
        {
            try
            {
                m_TestTable.Rows.Clear();

                DataRow newSymbol = m_TestTable.NewRow();

                foreach (DataColumn c in m_TestTable.Columns)
                {
                    newSymbol[c.ColumnName] = p_Row[c.ColumnName];
                }

                m_TestTable.Rows.Add(newSymbol);

                DataRow[] result = m_TestTable.Select(sFilter);

                return (result.Length == 1);
            }
            catch { }
            return false;
        }

        private void SymbolRangeCheck(DataRow dr)
        {
            string sSearchType = this.GetTypeRangeName((string)dr["Type"]);
            if (sSearchType.Length == 0)
            {
                return;
            }

            // remove errors from first check
            this.m_DataSet.ClearSymErrorTableforIDAndError((int)dr["ID"], "Expression", String.Format("ErrorID > {0} AND ErrorID < {1}", (int)EditorErrors.CheckRange - 1, (int)EditorErrors.DynamicRange));
            if (this.m_DataSet.HasFieldError((int)dr["ID"], "Expression"))
            {
                return;
            }

            // forbidden system ranges are not to be used by user programs
            int iAddress;
            String sOut, sFilter, sRest;
            // An explicit address inside the type's dynamic range is flagged but not returned on,
            // so the block checks below still run. The parse also leaves sFilter set for the test
            // further down.
            if ((Symbols.GetAddressSizeValue((string)dr["Expression"], out iAddress, out sOut, out sFilter, out sRest)) &&
                  (iAddress >= this.GetDynamicRangeStart((string)dr["Type"])) && (iAddress <= this.GetDynamicRangeEnd((string)dr["Type"])))
            {
                this.m_DataSet.FillSymErrorTable((int)dr["ID"], "Expression", String.Format("'{1} {2} {0}'", dr["Expression"], (string)dr["FullName"], (string)dr["Type"]), (int)EditorErrors.DefinedButFullRange, false);
            }

            // find related PCD config block
            for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
            {
                DataRow drRange = m_AddressDB.Address.Rows[i];
                if (((int)drRange["Root"] > 0) && (drRange["Type"].ToString() == sSearchType))
                {
                    if (CheckSymbolForFilter(dr, (String)drRange["Filter"]))
                    {
                        // The first root block whose filter accepts the symbol decides the result:
                        // an empty block gives NoDynamicRange, and an address in the dynamic range
                        // or outside First..Last gives CheckRange.
                        if ((int)drRange["BlockSize"] == 0)
                        {
                            this.m_DataSet.FillSymErrorTable((int)dr["ID"], "Expression", String.Format("Type {0}-Prio{1}[{2}..{3}]", drRange["Type"], drRange["Root"], drRange["Used"], (int)drRange["Last"] - (int)drRange["First"] + 1), (int)EditorErrors.NoDynamicRange, false);
                            return;
                        }
                        else
                        {
                            if (((int)dr["LastAddress"] >= this.GetDynamicRangeStart((string)dr["Type"])) && ((int)dr["LastAddress"] <= this.GetDynamicRangeEnd((string)dr["Type"])))
                            {
                                if (Symbols.GetAddressSizeValue((string)dr["Expression"], out iAddress, out sOut, out sFilter, out sRest))
                                {
                                    this.m_DataSet.FillSymErrorTable((int)dr["ID"], "Expression", String.Format("'{4} {5} {0}' Prio{1}[{2}..{3}]", dr["LastAddress"], drRange["Root"], drRange["First"], drRange["Last"], (string)dr["FullName"], (string)dr["Type"]), (int)EditorErrors.CheckRange, false);
                                    return;
                                }
                            }
                            else if (((int)dr["LastAddress"] < (int)drRange["First"]) || ((int)dr["LastAddress"] > (int)drRange["Last"]))
                            {
                                this.m_DataSet.FillSymErrorTable((int)dr["ID"], "Expression", String.Format("'{4} {5} {0}' Prio{1}[{2}..{3}]", dr["LastAddress"], drRange["Root"], drRange["First"], drRange["Last"], (string)dr["FullName"], (string)dr["Type"]), (int)EditorErrors.CheckRange, false);
                                return;
                            }
                        }
                    }
                    else if ((((int)drRange["BlockSize"]) > 0) && (sFilter.Length == 0) &&
                        ((int)dr["LastAddress"] >= (int)drRange["First"]) && ((int)dr["LastAddress"] <= (int)drRange["Last"]))
                    {
                        this.m_DataSet.FillSymErrorTable((int)dr["ID"], "Expression", String.Format("'{4} {5} {0}' Prio{1}[{2}..{3}]", dr["LastAddress"], drRange["Root"], drRange["First"], drRange["Last"], (string)dr["FullName"], (string)dr["Type"]), (int)EditorErrors.InRangeButNotFiltered, false);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Checks every root row that has space. Symbols matching the block's filter are flagged
        /// when they sit outside both the block and the type's dynamic range, and symbols matching
        /// InvertFilter inside the block without a filter part are flagged too. The block also gets
        /// an error when its Used count is larger than the block. Rows that already carry an
        /// Expression error are skipped.
        /// </summary>
        private void SymbolRangeChecking()
        {
            for (int i = 0; i < m_AddressDB.Address.Rows.Count; i++)
            {
                DataRow drRange = m_AddressDB.Address.Rows[i];
                if (((int)drRange["Root"] > 0) && ((int)drRange["BlockSize"] > 0))
                {
                    // The -1 and +1 offsets make both address windows inclusive: First 100 and
                    // Last 149 become LastAddress > 99 AND LastAddress < 150.
                    string sFilter = String.Format("{0} AND NOT ((LastAddress > {1} AND LastAddress < {2}) OR (LastAddress > {3} AND LastAddress < {4}))",
                        (string)drRange["Filter"], (int)drRange["First"] - 1, (int)drRange["Last"] + 1,
                        ((Point)hDynStart[(string)drRange["Type"]]).X - 1, ((Point)hDynStart[(string)drRange["Type"]]).Y + 1);

                    DataRow[] dRows = m_DataSet.SymbolTable.Select(sFilter);

                    foreach (DataRow dr in dRows)
                    {
                        if (this.m_DataSet.HasFieldError((int)dr["ID"], "Expression") == false)
                        {
                            this.m_DataSet.FillSymErrorTable((int)dr["ID"], "Expression", String.Format("'{4} {5} {0}' Prio{1}[{2}..{3}]", dr["LastAddress"], drRange["Root"], drRange["First"], drRange["Last"], (string)dr["FullName"], (string)dr["Type"]), (int)EditorErrors.CheckRange, false);
                        }
                    }

                    sFilter = (string)drRange["InvertFilter"];

                    dRows = m_DataSet.SymbolTable.Select(String.Format("{0} AND LastAddress > {1} AND LastAddress < {2}", sFilter, (int)drRange["First"] - 1, (int)drRange["Last"] + 1));

                    int iDum;
                    string sDum1;
                    string sDum2;
                    string sDum3;
                    
                    foreach (DataRow dr in dRows)
                    {
                        if (this.m_DataSet.HasFieldError((int)dr["ID"], "Expression") == false)
                        {
                            Symbols.GetAddressSizeValue((string)dr["Expression"], out iDum, out sDum1, out sDum2, out sDum3);
                            
                            if (sDum2.Length == 0)
                            {
                                this.m_DataSet.FillSymErrorTable((int)dr["ID"], "Expression", String.Format("'{4} {5} {0}' Prio{1}[{2}..{3}]", dr["LastAddress"], drRange["Root"], drRange["First"], drRange["Last"], (string)dr["FullName"], (string)dr["Type"]), (int)EditorErrors.InRangeButNotFiltered, false);
                            }
                        }
                    }

                    // sum of filtered symbols need to be smaller or equal to defined range
                    if ((int)drRange["Last"] - (int)drRange["First"] + 1 < (int)drRange["Used"])
                    {
                        this.m_DataSet.FillSymErrorTable(0, "Expression", String.Format("Type {0}-Prio{1}[{2}..{3}]", drRange["Type"], drRange["Root"], drRange["Used"], (int)drRange["Last"] - (int)drRange["First"] + 1), (int)EditorErrors.DynamicRange, false); ;

                        // that's all for now (assuming half filled dynamic Range is possible)
                    }

                    if (((int)drRange["BlockSize"] == 0) && ((int)drRange["Used"] > 0)) // empty dynmaic Range and symbols
                    {
                        this.m_DataSet.FillSymErrorTable(0, "Expression", String.Format("Type {0}-Prio{1}[{2}..{3}]", drRange["Type"], drRange["Root"], drRange["Used"], (int)drRange["Last"] - (int)drRange["First"] + 1), (int)EditorErrors.NoDynamicRange, false); ;
                    }
                }
            }
        }
        #endregion

        #region Export-Import Dynamic Address Configuration
        /// <summary>
        /// Only owners ending in .pcd or .pcx, ignoring case, are saved. The file sits next to the
        /// owner under an underscore-prefixed name, so "dev.pcd" becomes "_dev.saiaddr". The return
        /// value does not depend on whether SaveAddressConfig succeeded.
        /// </summary>
        public bool SaveAddressDB()
        {
            if (m_DataSet != null)
            {
                if (String.Compare(Path.GetExtension(m_DataSet.FOwner), ".pcd", StringComparison.OrdinalIgnoreCase) == 0 ||
                    String.Compare(Path.GetExtension(m_DataSet.FOwner), ".pcx", StringComparison.OrdinalIgnoreCase) == 0) // it's a PCD
                {
                    String sAddrFile = Path.ChangeExtension(m_DataSet.FOwner, ".saiaddr");
                    sAddrFile = Path.Combine(Path.GetDirectoryName(sAddrFile), String.Format("_{0}", Path.GetFileName(sAddrFile)));

                    this.SaveAddressConfig(sAddrFile);
                    return true;
                }
            }
            return false;
        }

        public bool SaveAddressChangeList(String p_sFileName)
        {
            String sDirectory = Path.GetDirectoryName(p_sFileName);
            if (Directory.Exists(sDirectory) == false)
            {
                Directory.CreateDirectory(sDirectory);
            }
            IniFile ini = new IniFile();
            Hashtable hShortToFull = new Hashtable();
            ini.SetEntryValue("SymbolChanges", "Device", this.m_DataSet.FOwner);

            String sFile;
            List<String> FileList = new List<string>();
            foreach (DataRow dr in m_DataSet.SymbolTable.Rows)
            {
                if (m_DataSet.IsSymbolChanged((int)dr["ID"], "Expression", false))
                {
                    if (hShortToFull.ContainsKey(dr["Source"].ToString()))
                    {
                        sFile = (String)hShortToFull[dr["Source"].ToString()];
                    }
                    else
                    {
                        sFile = GetModuleNameWithFullPath(dr["Source"].ToString(), this.m_DataSet.FOwner);
                        hShortToFull.Add(dr["Source"].ToString(), sFile);
                    }
                    ini.SetEntryValue(GetCorrectModuleName(sFile), (String)dr["FullName"], String.Format("@value={0}", (String)dr["Expression"]));
                    if (!FileList.Contains(sFile))
                    {
                        FileList.Add(sFile);
                    }
                }
            }

            int iCount;
            for (iCount = 0; iCount < FileList.Count; iCount++)
            {
                ini.SetEntryValue("SymbolChanges", String.Format("File{0}", iCount), FileList[iCount]);
            }

            // The result is whatever IniFile.Write reports.
            return ini.Write(p_sFileName);
        }
        #endregion

        #region Statistic Functions
        /// <summary>
        /// Null until GenerateStatisticDB has run at least once.
        /// </summary>
        public Statistic StatisticDB
        {
            get { return this.m_StatDB; }
        }

        /// <summary>
        /// Always replaces m_StatDB and always returns true. With m_gDataSet present, statistics
        /// come from it together with per-module rows, and m_DataSet must also be set for the
        /// module name and translations. Otherwise only a PCD or PCX owner gets type statistics,
        /// and any other owner reports BuildRequired.
        /// </summary>
        public bool GenerateStatisticDB()
        {
            this.m_StatDB = new Statistic();

            this.AddStatisticData("LoadingTime", "-", "-", this.iLoadingTime.ToString(), "-", "LoadTimeDesc", "_Global");
            this.AddStatisticData("RefreshTime", "-", "-", this.iRefreshTime.ToString(), "-", "RefreshTimeDesc", "_Global");

            if (m_gDataSet != null)
            {
                this.AddStatisticData("AllSymbols", "-", "-", this.m_gDataSet.SymbolTable.Rows.Count.ToString(), "-", "CPUAll", "_Global");

                Boolean bFound;
                string sShortModuleName = GetModuleName(m_DataSet.FOwner, out bFound);

                this.AddStatisticData(sShortModuleName, "-", "-", this.m_DataSet.SymbolTable.Rows.Count.ToString(), "-", "ModuleAll", "_Global");

                // AddResourceStatistic also updates iLastTimer, which the T and C ranges depend
                // on.
                this.AddResourceStatistic(m_gDataSet);

                this.AddLocalResourceStatistic();
            }
            else if (m_DataSet != null)
            {
                if (String.Compare(Path.GetExtension(m_DataSet.FOwner), ".pcd", StringComparison.OrdinalIgnoreCase) == 0 ||
                    String.Compare(Path.GetExtension(m_DataSet.FOwner), ".pcx", StringComparison.OrdinalIgnoreCase) == 0) // it's a PCD
                {
                    this.AddStatisticData("AllSymbols", "-", "-", this.m_DataSet.SymbolTable.Rows.Count.ToString(), "-", "CPUAll", "_Global");

                    this.AddResourceStatistic(m_DataSet);
                }
                else
                {
                    SendErrorMessageString((int)EditorErrors.BuildRequired, m_DataSet.m_languageManager.GetMessage("@" + EditorErrors.BuildRequired));
                }
            }

            return true;
        }

        /// <summary>
        /// For each of the four short types, counts the symbols in m_gDataSet whose Source begins
        /// with this module's file name followed by a dot; in DataTable LIKE, * is the wildcard.
        /// The first and last addresses come from the ascending Address sort, and the free column
        /// is always "-".
        /// </summary>
        private void AddLocalResourceStatistic()
        {
            DataRow[] drAll;
            String sFilter;

            Boolean bFound;
            string sShortModuleName = GetModuleName(m_DataSet.FOwner, out bFound);
            string sFile = Path.GetFileNameWithoutExtension(m_DataSet.FOwner);

            for (int iType = 0; iType < 4; iType++)
            {
                sFilter = String.Format("Type = '{0}' AND Source LIKE '{1}.*'", AShortType[iType], sFile);
                drAll = this.m_gDataSet.SymbolTable.Select(sFilter, "Address ASC");

                Point fullRange = this.GetTypeRange(AShortType[iType]);

                if (drAll.Length > 0)
                {
                    this.AddStatisticData(sShortModuleName, drAll[0]["Address"].ToString(), drAll[drAll.Length - 1]["Address"].ToString(), drAll.Length.ToString(), "-", "LocalUsed", AShortType[iType]);
                }
                else
                {
                    this.AddStatisticData(sShortModuleName, "-", "-", drAll.Length.ToString(), "-", "LocalUsed", AShortType[iType]);
                }
            }
        }

        /// <summary>
        /// Adds up to three rows per type: All, Static (outside the system start..last range) and
        /// Dynamic (inside it). A type with no symbols at all adds none. The index i selects both
        /// the system symbol names and AShortType, so these arrays must line up. Counts are row
        /// counts, not sizes.
        /// </summary>
        private void AddResourceStatistic(Symbols DataSet)
        {
            if (DataSet != null)
            {
                Hashtable hSystemStart = new Hashtable();
                Hashtable hSystemLast = new Hashtable();

                DataRow[] drLastTimer = DataSet.SymbolTable.Select("FullName LIKE 'S.CPU.LastTimer'");

                // iLastTimer changes only when exactly one S.CPU.LastTimer symbol exists; LIKE
                // without a wildcard acts as equality here.
                if (drLastTimer.Length == 1)
                {
                    this.iLastTimer = (int)drLastTimer[0]["Address"];
                }

                for (int i = 0; i < 4; i++)
                {
                    int iStart;
                    int iLast;

                    drLastTimer = DataSet.SymbolTable.Select(String.Format("FullName LIKE 'S.CPU.{0}'", this.sSysSymbol[i]));

                    if (drLastTimer.Length == 1)
                    {
                        iStart = (int)drLastTimer[0]["Address"];
                        hSystemStart.Add(i, drLastTimer[0]["Address"].ToString());
                    }
                    else
                    {
                        hSystemStart.Add(i, this.sItemDefault[i]);
                        // If the default string is not numeric, TryParse leaves iStart at 0.
                        Int32.TryParse(this.sItemDefault[i], out iStart);
                    }

                    drLastTimer = DataSet.SymbolTable.Select(String.Format("FullName LIKE 'S.CPU.{0}'", this.sLastSysSymbol[i]));

                    if (drLastTimer.Length == 1)
                    {
                        iLast = (int)drLastTimer[0]["Address"];
                        hSystemLast.Add(i, drLastTimer[0]["Address"].ToString());
                    }
                    else
                    {
                        hSystemLast.Add(i, this.sLastItemDefault[i]);
                        Int32.TryParse(this.sLastItemDefault[i], out iLast);
                    }

                    Point fullRange = this.GetTypeRange(AShortType[i]);
                    int iRange = fullRange.Y - fullRange.X + 1;

                    String sData = String.Format("Type = '{0}' ", AShortType[i]);
                    DataRow[] drAll = DataSet.SymbolTable.Select(sData, "Address ASC");

                    if (drAll.Length > 0)
                    {
                        this.AddStatisticData("All", drAll[0]["Address"].ToString(), drAll[drAll.Length - 1]["Address"].ToString(), drAll.Length.ToString(), (iRange - drAll.Length).ToString(), "TypeAll", AShortType[i]);

                        sData = String.Format("Type = '{0}' AND (Address < {1} OR Address > {2})", AShortType[i], iStart, iLast);
                        DataRow[] drStatic = DataSet.SymbolTable.Select(sData, "Address ASC");

                        if (drStatic.Length > 0)
                        {
                            // Example for F: the range 0..16383 has 16384 addresses. With a
                            // dynamic range of 1000..1999 and 300 static symbols, free is 16384 -
                            // 1000 - 300 = 15084.
                            this.AddStatisticData("Static", drStatic[0]["Address"].ToString(), drStatic[drStatic.Length - 1]["Address"].ToString(), drStatic.Length.ToString(), (iRange - (iLast - iStart + 1) - drStatic.Length).ToString(), "TypeSta", AShortType[i]);
                        }
                        else
                        {
                            this.AddStatisticData("Static", "-", "-", drStatic.Length.ToString(), (iRange - (iLast - iStart + 1) - drStatic.Length).ToString(), "TypeSta", AShortType[i]);
                        }

                        sData = String.Format("Type = '{0}' AND Address > {1} AND Address < {2}", AShortType[i], iStart - 1, iLast + 1);
                        DataRow[] drDyn = DataSet.SymbolTable.Select(sData, "Address ASC");

                        if (drDyn.Length > 0)
                        {
                            this.AddStatisticData("Dynamic", drDyn[0]["Address"].ToString(), drDyn[drDyn.Length - 1]["Address"].ToString(), drDyn.Length.ToString(), (iLast - iStart + 1 - drDyn.Length).ToString(), "TypeDyn", AShortType[i]);
                        }
                        else
                        {
                            this.AddStatisticData("Dynamic", "-", "-", drDyn.Length.ToString(), (iLast - iStart + 1 - drDyn.Length).ToString(), "TypeDyn", AShortType[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Name, description and group are looked up as "@"-prefixed messages in m_DataSet's
        /// language manager, even when the data comes from m_gDataSet. The values are added in
        /// column order, with sFree placed last.
        /// </summary>
        private void AddStatisticData(String sName, String sFirst, String sLast, String sUsed, String sFree, String sDescription, String sGroup)
        {
            this.m_StatDB.TableStatistic.Rows.Add(new object[] { 
                        this.m_DataSet.m_languageManager.GetMessage("@" + sName), 
                        sFirst,
                        sLast,
                        sUsed,
                        this.m_DataSet.m_languageManager.GetMessage("@" + sDescription),
                        this.m_DataSet.m_languageManager.GetMessage("@" + sGroup),
                        sFree});
        }
        #endregion
    }

}
