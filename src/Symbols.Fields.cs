using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using ElveRo.PG5.Build;
using ElveRo.PG5.Diagnostics;
using ElveRo.PG5.SymbolManager;

namespace ElveRo.PG5.SymbolDB
{
    public partial class Symbols
    {
        /// <summary> Offset of group IDs in SymbolErrorTable.SymbolID, above any symbol ID. </summary>
        public const int GROUP_OFFSET = 1000000;

        /// <summary> Media types; the values are the IDs of the built-in TypeTable rows. </summary>
        public enum Medias { Register, Flag, Input, Output, Timer, Counter, Constant, DB, Text, K, COB, PB, FB, SB, XOB, MACRO, TR, ST, Undefined, RAMDB, RAMText, RF, VOLF }

        /// <summary> Symbol scopes as stored in ScopeID. </summary>
        public enum Scopes { Internal = 0, Public = 1, External = 2, Module = 3, Temporary = 4 }

        /// <summary> Element formats as stored in FormatID. </summary>
        public enum Format { INT = 0, FLOAT = 1, BOOL = 2, DB = 3, Text = 4, Timer = 5, Counter = 6 }

        /// <summary> Parameter directions as stored in DirectionID. </summary>
        public enum Direction { IN = 0, OUT = 1, INOUT = 2 }

        /// <summary> Parameter passing as stored in ReferenceID. </summary>
        public enum Reference { Reference = 0, Value = 1 }

        /// <summary> Owning file of the set; shared tables end with ".sfc". </summary>
        public string FOwner = "";
        /// <summary> Name shown in duplicate-name messages. </summary>
        public string FDisplayName = "";
        /// <summary> The current change comes from the user and is recorded for undo. </summary>
        public bool FUserSymbol = false;
        /// <summary> Local set, not a remote copy. </summary>
        public bool FLocal = false;
        /// <summary> Backing field of Update. </summary>
        public bool FUpdate = false;
        public string m_sProject = "";
        public string m_sDevice = "";
        /// <summary> FullName before the current change. </summary>
        public string m_sOldName;
        /// <summary> Old value of the changed column. </summary>
        public string m_sOldValue;
        /// <summary> Name of the changed column. </summary>
        public string m_sColumn;
        /// <summary> Group FullName before the current change. </summary>
        public string m_sOldGroupName;

        private string m_LastGroupName;
        private int m_LastGroupID;
        /// <summary> Upper-case type spelling to type name. </summary>
        private Hashtable FMediaTypes = new Hashtable();
        /// <summary> Upper-case block type spelling to TypeTable ID. </summary>
        public Hashtable FBlockTypes = new Hashtable();
        /// <summary> Symbol ID to its stOverride edit permissions. </summary>
        public Hashtable FOverride = new Hashtable();
        /// <summary> Group lookup cache of a bulk load (filter in lower case to group ID). </summary>
        private Hashtable m_grCache;
        /// <summary> FullName to number of occurrences, for the fast duplicate check. </summary>
        public Hashtable m_LocalNames = new Hashtable();
        /// <summary> "ID:Column" to the first proposed value since the last save. </summary>
        private Hashtable m_Changes = new Hashtable();
        /// <summary> Symbol ID to the view filter in which it is edited. </summary>
        private Hashtable m_Edited = new Hashtable();
        private List<int> m_Marked = new List<int>();
        private List<int> m_MarkedGr = new List<int>();
        private bool m_bEnableClearMarked = false;
        private Dictionary<int, UndoStep> m_UndoSteps = new Dictionary<int, UndoStep>();
        private static Scanner m_scanner;
        private Semaphore _semaphore = new Semaphore(1, 1);
        private SExTraceWinListener _trace = new SExTraceWinListener();

        /// <summary>
        /// Tells whether a column of a symbol was changed since the undo list was cleared; with
        /// p_bParentGroup a name also counts as changed when the symbol moved or a parent group
        /// was renamed or moved.
        /// </summary>
        public bool IsSymbolChanged(int p_ID, string p_sColumn, bool p_bParentGroup)
        {
            string fil = String.Format("SourceTable = 'SymbolTable' AND ClientID = {0} AND ColName = '{1}'", p_ID, p_sColumn);
            if (this.UndoSymTable.Select(fil).Length > 0)
                return true;

            if (p_bParentGroup && (String.Compare(p_sColumn, "Name", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(p_sColumn, "FullName", StringComparison.OrdinalIgnoreCase) == 0))
            {
                if (IsSymbolChanged(p_ID, "GroupID", false))
                    return true;
                DataRow symbol = this.SymbolTable.FindByID(p_ID);
                if (symbol != null && (int)symbol["GroupID"] != -1)
                {
                    return IsGroupChanged((int)symbol["GroupID"], "Name", true) ||
                            IsGroupChanged((int)symbol["GroupID"], "GroupID", true);
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the value a column of a symbol had before its first recorded change.
        /// </summary>
        /// <returns>false when the column was not changed</returns>
        public bool GetOriginalValue(int p_ID, string p_sColumn, out string p_sValue)
        {
            string fil = String.Format("SourceTable = 'SymbolTable' AND ClientID = {0} AND ColName = '{1}'", p_ID, p_sColumn);
            DataRow[] rows = this.UndoSymTable.Select(fil, "timestamp ASC, ID ASC");
            p_sValue = rows.Length > 0 ? rows[0]["OldValue"].ToString() : null;
            return rows.Length > 0;
        }
    }
}
