/*
 * Validates rows of the symbol and group tables of a symbol database and keeps a per-row,
 * per-field error table in step with them, writing entries through FillSymErrorTable and removing
 * them through ClearSymErrorTableforID. CheckSymbol is the entry point for one symbol. In normal
 * mode it runs the name, expression, tag and comment checks; in address mode it runs only the
 * expression check, which then also looks for other symbols of the same type at the same address.
 * CheckGroup does the matching job for one group. When the import or template flag is set,
 * placeholder characters and brace expressions are first resolved by EvaluateField, and syntax
 * questions are handed to Sasm52. The same class also builds small DataViews of types, scopes and
 * blocks, copies groups and symbols recursively, and adds symbols while deriving their group from
 * a dotted name; the adding methods clear FUserSymbol while a row is inserted and set it back
 * afterwards.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using ElveRo.PG5.Build;
using ElveRo.PG5.LanguageManagement;
using ElveRo.PG5.SymbolManager;

namespace ElveRo.PG5.SymbolDB
{
    public partial class Symbols
    {
        /// <summary>
        /// Checks one group and stops at the first rule it breaks, writing the error under key
        /// GROUP_OFFSET + ID on the "Name" field and returning false. It returns true when the ID
        /// is not found, when the group is deleted, or when every rule passes; in the last two
        /// cases the "Name" error for that key is cleared first.
        /// </summary>
        internal bool CheckGroup(int p_ID)
        {
            // A missing row gets no error entry and nothing is cleared; the method simply reports
            // true.
            DataRow drGrp = GroupTable.FindByID(p_ID);
            if (drGrp != null)
            {
                // Deleted groups skip every rule and fall through to the clearing step, so a stale
                // name error from before the deletion disappears.
                if ((int)drGrp["Deleted"] == 0)
                {
                    // The length limit is applied to the hierarchical full name, not to the
                    // group's own name, and it is tested before the empty-name rule.
                    if (drGrp["FullName"].ToString().Length > 80)
                    {
                        FillSymErrorTable(Symbols.GROUP_OFFSET + (int)drGrp["ID"],
                            "Name", drGrp["FullName"].ToString(), (uint)SymbolErrors.GroupTooLong, true);
                        return false;
                    }

                    // An empty own name is rejected even if the full name is not empty.
                    if (drGrp["Name"].ToString().Length == 0)
                    {
                        FillSymErrorTable(Symbols.GROUP_OFFSET + (int)drGrp["ID"],
                            "Name", drGrp["FullName"].ToString(), (uint)SymbolErrors.GroupNameRequired, true);
                        return false;
                    }

                    // A one-character name on a group that is not read-only must be a letter after
                    // upper-casing, so "b" passes as 'B' and "3" or "_" fail. Read-only
                    // one-character groups skip this rule and drop into the branches below.
                    if (drGrp["Name"].ToString().Length == 1 &&
                        (bool)drGrp["ReadOnly"] == false)
                    {
                        // Indexing at 0 is safe here because the length was just checked to be
                        // exactly 1.
                        char c = drGrp["Name"].ToString().ToUpper()[0];
                        if (c < 'A' || c > 'Z')
                        {
                            FillSymErrorTable(Symbols.GROUP_OFFSET + (int)drGrp["ID"],
                                "Name", drGrp["FullName"].ToString(), (uint)SymbolErrors.GroupNameInvalid, true);
                            return false;
                        }
                    }
                    else if (((string)drGrp["FullName"]).Length > 2 && ((string)drGrp["FullName"]).IndexOf('.') == 1)
                    {
                    }
                    else
                    {
                        // This branch runs for longer names, and for read-only one-character
                        // names, whose full name does not have a dot at index 1. Full names such
                        // as "X.Motor" land in the empty branch above and skip both the syntax
                        // check and the duplicate check.
                        string sName = drGrp["Name"].ToString();
                        // In import or template databases, '#' and '$' are replaced with 0 and
                        // brace expressions are evaluated before the name is validated, so "Grp#"
                        // is checked as "Grp0".
                        if (m_bImportDB || m_bTemplateDB)
                            sName = EvaluateField(sName, 0);
                        int result = 0;
                        // The name is validated with the fixed suffix ".AA" appended and the
                        // second argument true. Any nonzero return is treated as invalid, subject
                        // to the three placeholder names allowed below.
                        result = Sasm52.PcdIsSymbolValid(sName + ".AA", true);
                        // The three names compared below are accepted even when Sasm52 rejects
                        // them. The comparison ignores case, so "_arraysize_" is allowed too.
                        if (result != 0)                  // check for valid name
                        {
                            // Exceptions for Import and Templates 
                            if (string.Compare(sName, "_ArraySize_", StringComparison.OrdinalIgnoreCase) != 0 &&
                                string.Compare(sName, "_TextSize_", StringComparison.OrdinalIgnoreCase) != 0 &&
                                string.Compare(sName, "_DBSize_", StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                // Only the first failing rule is recorded for a group, so fixing
                                // it can reveal a later rule that was not reported yet.
                                FillSymErrorTable(Symbols.GROUP_OFFSET + (int)drGrp["ID"],
                                    "Name", drGrp["FullName"].ToString(), (uint)SymbolErrors.GroupNameInvalid, true);
                                return false;
                            }
                        }

                        // Groups with an empty full name skip the duplicate search entirely.
                        if (drGrp["FullName"].ToString().Length != 0)
                        {
                            // Single quotes are doubled so that a name containing an apostrophe
                            // still forms a valid DataTable filter literal. Deleted and hidden
                            // groups are excluded from the count.
                            string sFilter = string.Format("FullName LIKE '{0}' AND Deleted = 0 AND Hidden = 0", drGrp["FullName"].ToString().Replace("'", "''"));
                            DataRow[] drsGrp = GroupTable.Select(sFilter);
                            // The select also returns this group, so more than one hit means at
                            // least one other live, visible group shares the full name.
                            if (drsGrp.Length > 1)
                            {
                                // Every group in the clash is flagged, not just the one being
                                // checked. As a result, correcting one of them does not clear the
                                // others until each is checked again.
                                foreach (DataRow dr in drsGrp)
                                {
                                    FillSymErrorTable(Symbols.GROUP_OFFSET + (int)dr["ID"],
                                        "Name", dr["FullName"].ToString(), (uint)SymbolErrors.GroupDuplicate, true);
                                }
                                return false;
                            }
                        }
                    }
                }

                // Reached when every rule passed or the group is deleted; both cases clear the
                // same key that the errors above were written under.
                ClearSymErrorTableforID(Symbols.GROUP_OFFSET + (int)drGrp["ID"], "Name");
            }
            return true;
        }

        /// <summary>
        /// Generate all Error entries
        /// </summary>
        public void CheckSymbol(int p_ID, bool bAddressMode)
        {
            // Nothing happens for an unknown ID. For a known one, checks run only when the
            // database is writable, when override mode is on, or in address mode.
            DataRow drSym = SymbolTable.FindByID(p_ID);
            if (drSym != null)
            {
                if (ReadOnly == false || m_bUseOverride || bAddressMode)
                {
                    // Only live, visible symbols are validated; deleted or hidden ones go to the
                    // clearing branch below.
                    if ((int)drSym["Deleted"] == 0 && (int)drSym["Hidden"] == 0)
                    {
                        // In normal mode, External symbols get only the name and comment checks;
                        // their expression and tags are not validated.
                        if (!bAddressMode)
                        {
                            // The name check runs with error recording on. Its return value is
                            // ignored here, so the expression, tag and comment checks below still
                            // run after a name error.
                            CheckSymbolName(drSym, true);                   // <- Address mode
                            if ((int)drSym["ScopeID"] != (int)Symbols.Scopes.External)
                            {
                                CheckExpression(drSym, bAddressMode);
                                CheckSymbolTags(drSym);
                            }

                            CheckComment(drSym);                            // <= Address Mode 
                        }
                        else
                        {
                            // In address mode only the expression is checked, and that check also
                            // compares this symbol's address with other symbols of the same type.
                            CheckExpression(drSym, bAddressMode);
                        }
                    }
                    else
                    {
                        // Passes an empty field name instead of a specific column, so the clear is
                        // not tied to the Name, Expression, Tags or Comment field.
                        ClearSymErrorTableforID(p_ID, "");

                        // Deleted Symbols with reference, e.g. usage can never be checked because they are out of the overview
                        if ((int)drSym["Deleted"] == 1 &&
                            XRefTable.Select(String.Format("SymbolID = {0}", p_ID.ToString())).Length > 0)
                        {
                            // The error text is the full name when there is one. For an unnamed
                            // symbol it is type and expression joined by a space, for example Type
                            // "COB" and Expression "3" give "COB 3".
                            if (drSym["FullName"].ToString().Length > 0)
                                FillSymErrorTable((int)drSym["ID"],
                                    "Name", drSym["FullName"].ToString(), (uint)SymbolErrors.DeletedSymbolHasReference, true);  // Can't use Deleted Symbol, still used 
                            else
                                FillSymErrorTable((int)drSym["ID"],
                                    "Name", drSym["Type"].ToString() + " " + drSym["Expression"].ToString(), (uint)SymbolErrors.DeletedSymbolHasReference, true);  // Can't use Deleted Symbol, still used 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check Symbol Comment
        /// </summary>
        private bool CheckComment(DataRow p_dr)
        {
            // The comment is limited to 80 characters. The error string is empty, so only the
            // error code identifies the problem.
            if (p_dr["Comment"].ToString().Length > 80)
            {
                string sErrorString = "";
                FillSymErrorTable((int)p_dr["ID"], "Comment", sErrorString, (uint)SymbolErrors.CommentTooLong, true);
                return false;
            }
            // A comment within the limit removes any earlier CommentTooLong entry for this symbol.
            ClearSymErrorTableforID((int)p_dr["ID"], "Comment");

            return true;
        }

        /// <summary>
        /// Expands template text for one index value. Every '#' and every '$' becomes the decimal
        /// value of p_iValue, then brace groups outside single quotes are evaluated innermost first
        /// and replaced by their integer result. With value 0, "Sym#_{#+1}" becomes "Sym0_{0+1}"
        /// and, if Sasm52.EvaluateExpression yields 1 for "0+1", then "Sym0_1".
        /// </summary>
        public static string EvaluateField(string p_sValue, int p_iValue)
        {
            string res = p_sValue;

            int iBrackets = 0;
            int iLastOpen = 0;

            // Text with no '#' or '$' is returned unchanged, even if it contains braces.
            if (res.Contains("#") || res.Contains("$"))
            {
                res = res.Replace("#", p_iValue.ToString());
                res = res.Replace("$", p_iValue.ToString());

                if (res.Contains("{"))
                {
                    // The quote state toggles on each apostrophe, so a brace inside '...' is not
                    // treated as an expression.
                    bool bIsQuote = false;
                    bool bIsLookingForEnd = true;

                    // Each successful substitution breaks out of the for loop and starts a new
                    // pass from index 0. A pass that reaches the end without a substitution leaves
                    // bIsLookingForEnd false and ends the loop.
                    while (bIsLookingForEnd)
                    {
                        for (int i = 0; i < res.Length; i++)
                        {
                            // Cleared on every character, so only a break that sets it back to
                            // true can keep the while loop going.
                            bIsLookingForEnd = false;
                            if (res[i] == '\'') bIsQuote = !bIsQuote;
                            if (!bIsQuote)
                            {
                                if (res[i] == '{')
                                {
                                    iBrackets++;
                                    // Keeps the position of the most recent '{', so the first '}'
                                    // found closes the innermost open group. In "{1+{2}}", "2" is
                                    // evaluated before "1+...".
                                    iLastOpen = i;
                                }
                                else if (res[i] == '}' && iBrackets > 0)
                                {
                                    // Takes the text strictly between the braces, excluding both
                                    // brace characters.
                                    string sVal = res.Substring(iLastOpen + 1, i - iLastOpen - 1);
                                    int iVal;
                                    // A brace group that Sasm52 cannot evaluate is left in place
                                    // with its braces, and scanning continues to the right of it.
                                    if (Sasm52.EvaluateExpression(sVal, out iVal) == 0)
                                    {
                                        // Rebuilds the string with the whole "{...}" group
                                        // replaced by the number, so the string usually gets
                                        // shorter before the next pass.
                                        res = String.Format("{0}{1}{2}", res.Substring(0, iLastOpen), iVal.ToString(), res.Substring(i + 1));
                                        bIsLookingForEnd = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            // Returns the input itself when nothing was substituted.
            return res;
        }

        /// <summary>
        /// Check Symbol Name           <= Address Mode
        /// </summary>
        public bool CheckSymbolName(DataRow p_dr, bool bAddError)
        {
            // Returns true only when every rule passes and no scope rule fired. With bAddError
            // false nothing is written to or cleared from the error table, so the method works as
            // a plain test. Rows whose name starts with ';' are treated as comment lines and
            // accepted at once, without clearing any error.
            string sErrorString;
            bool bScopeForced = false;

            if (p_dr != null)
            {
                // Allow comments 
                if (p_dr["Name"].ToString().Length > 0 && p_dr["Name"].ToString()[0] == ';')
                    return true;

                // For import and template databases the name is resolved through EvaluateField
                // before any syntax check, so placeholders do not cause false errors.
                string sName = p_dr["Name"].ToString();
                if (m_bImportDB || m_bTemplateDB)
                    sName = EvaluateField(sName, 0);
                if (sName.Length > 0)
                {
                    int iPos;
                    string sPrefix;

                    // We catch names that looks like a range definition which is not evaluable by the assembler
                    if (sName.Contains(".."))
                    {
                        // Splits at the first "..", so for "Val..Max" the prefix is "Val". Only a
                        // prefix that Sasm52 accepts as a symbol raises SymbolNameRange; an
                        // invalid prefix falls through to the other name checks.
                        iPos = sName.IndexOf("..");
                        sPrefix = sName.Substring(0, iPos);

                        if (Sasm52.PcdIsSymbolValid(sPrefix, false) == 0)
                        {
                            sErrorString = sName;
                            if (bAddError)
                                FillSymErrorTable((int)p_dr["ID"], "Name", sErrorString, (uint)SymbolErrors.SymbolNameRange, true);
                            return false;
                        }
                    }

                    /* We have to check the valid length of the heirarchical name and the real name */
                    /* Valid GFullName would be less than the possible maximum */
                    if (p_dr["FullName"].ToString().Length > 80)
                    {
                        // The 80-character limit is applied to the stored, unevaluated full name.
                        sErrorString = p_dr["FullName"].ToString();
                        if (bAddError)
                            FillSymErrorTable((int)p_dr["ID"], "Name",
                                sErrorString, (uint)SymbolErrors.SymbolNameTooLong, true);
                        return false;
                    }

                    // A name Sasm52 rejects as a normal symbol can still be accepted as an
                    // internal symbol. Only when both checks fail is it an error.
                    int iError = Sasm52.PcdIsSymbolValid(sName, false);
                    if (iError != 0)                      /* Invalid symbol (SNAME too long for example)  */
                    {
                        // The error code is SymbolNameRequired plus Sasm52's return value, so
                        // different failure kinds map to consecutive error codes. A return of 3
                        // gives SymbolNameRequired + 3.
                        if (Sasm52.PcdIsInternalSymbolValid(sName, false) != 0)
                        {
                            sErrorString = p_dr["FullName"].ToString();
                            if (bAddError)
                                FillSymErrorTable((int)p_dr["ID"], "Name",
                                    sErrorString, (uint)SymbolErrors.SymbolNameRequired + (uint)iError, true);
                            return false;

                        }

                        // Internal symbols on the Symbol Table  -> add Scope External
                        if ((int)p_dr["ScopeID"] != (int)Symbols.Scopes.External &&
                            sName.StartsWith("__ABS_", StringComparison.OrdinalIgnoreCase) == false)
                        {
                            // An internal-style name that is not External and does not start with
                            // "__ABS_" (case ignored) is reported as a wrong scope. Checking
                            // continues, but bScopeForced makes the method return false at the end
                            // and keeps the Name error in place.
                            bScopeForced = true;
                            sErrorString = p_dr["FullName"].ToString();
                            if (bAddError)
                                FillSymErrorTable((int)p_dr["ID"], "Name", sErrorString, (uint)SymbolErrors.InternalSymbolWithWrongScope, true);
                        }
                    }

                    /* 
                     * Because the scope does not define if a symbol is local or not, but the group
                     * (How to create symbols in Editor????), as soon as the FullName is local,  
                     * the scope is automatically set to external (changes to internal/pubilc are refused.
                     */
                    String sFullName = p_dr["FullName"].ToString();
                    // A full name whose second character is a dot, such as "L.Motor", requires
                    // External scope. Any other scope is reported and marks the result as forced,
                    // as above.
                    if (sFullName.Length > 2 && sFullName[1] == '.' && (int)p_dr["ScopeID"] != (int)Symbols.Scopes.External)
                    {
                        bScopeForced = true;
                        if (bAddError)
                            FillSymErrorTable((int)p_dr["ID"], "Name", sFullName, (uint)SymbolErrors.ForcedExternalScope, true);
                    }

                    if (m_bImportDB == false && m_bTemplateDB == false)
                    {
                        // Outside import and template mode the full name is validated with the
                        // second argument true. If it is invalid both as a normal and as an
                        // internal symbol, the method returns false without writing a new error
                        // entry, and any existing entries are kept.
                        iError = Sasm52.PcdIsSymbolValid(sFullName, true);
                        if (iError != 0 && Sasm52.PcdIsInternalSymbolValid(sFullName, false) != 0)                      /* Invalid Internal symbol (SNAME too long for example)  */
                            return false;
                    }

                    if (m_bImportDB || m_bTemplateDB)
                    {
                        // In import and template mode the full name is resolved first. An
                        // internal-style result with non-External scope and no "__ABS_" prefix is
                        // recorded on the "Scope" field, with type and expression as the text.
                        sFullName = EvaluateField(sFullName, 0);
                        iError = Sasm52.PcdIsSymbolValid(sFullName, true);
                        if (iError != 0)
                        {
                            if (Sasm52.PcdIsInternalSymbolValid(sFullName, false) == 0)
                            {
                                // Internal symbols on the Symbol Table  -> add Scope External
                                if ((int)p_dr["ScopeID"] != (int)Symbols.Scopes.External &&
                                    sFullName.StartsWith("__ABS_", StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    bScopeForced = true;
                                    sErrorString = String.Format("{0} {1}", p_dr["Type"].ToString(), p_dr["Expression"].ToString());
                                    if (bAddError)
                                        FillSymErrorTable((int)p_dr["ID"], "Scope", sErrorString, (uint)SymbolErrors.ForcedExternalScopeImport, true);
                                }
                            }
                        }
                    }

                }
                // else Empty Name 
                else if (p_dr["Type"].ToString().Length == 0 && p_dr["Expression"].ToString().Length == 0 &&
                    p_dr["Comment"].ToString().Length == 0)
                {
                    // A row with empty name, type, expression and comment is a blank line. It is
                    // rejected only when its scope is External; blank rows with any other scope
                    // continue to the duplicate and clearing steps.
                    if ((int)p_dr["ScopeID"] == (int)Symbols.Scopes.External)
                    {
                        sErrorString = "";
                        if (bAddError)
                            FillSymErrorTable((int)p_dr["ID"], "Name", sErrorString, (uint)SymbolErrors.SymbolNameRequiredForExternal, true);
                        return false;
                    }
                }
                else
                {
                    // Rows with no name but some type, expression or comment are treated as
                    // block-like entries. A row that sits inside a group and has a type must have
                    // a name.
                    String sFullName = p_dr["FullName"].ToString();
                    if ((int)p_dr["GroupID"] != -1 && p_dr["Type"].ToString().Length > 0)
                    {
                        sErrorString = sFullName;
                        if (bAddError)
                            FillSymErrorTable((int)p_dr["ID"], "Name", sErrorString, (uint)SymbolErrors.DefineMustHaveName, true);
                        return false;
                    }

                    // Not a block symbol : I.e. must have an address 
                    int iAddr = 0;
                    String sSize, sInit, sScope;
                    GetAddressSizeValue(p_dr["Expression"].ToString(), out iAddr, out sSize, out sInit, out sScope);

                    // A nameless entry may not be External or Public. A DBNull scope skips this
                    // rule instead of failing the cast.
                    if (p_dr["ScopeID"] != DBNull.Value)
                    {
                        if ((int)p_dr["ScopeID"] == (int)Symbols.Scopes.External || (int)p_dr["ScopeID"] == (int)Symbols.Scopes.Public)
                        {
                            sErrorString = String.Format("{0} {1}", p_dr["Type"].ToString(), p_dr["Expression"].ToString());
                            if (bAddError)
                                FillSymErrorTable((int)p_dr["ID"], "Name", sErrorString, (uint)SymbolErrors.BlockScopeInvalid, true);
                            return false;
                        }
                    }

                    // A nameless entry needs a type. The error text is just the expression, for
                    // example "5" for an untyped expression 5.
                    if (p_dr["Type"].ToString().Length == 0)
                    {
                        sErrorString = String.Format("{0}", p_dr["Expression"].ToString());
                        if (bAddError)
                            FillSymErrorTable((int)p_dr["ID"], "Name", sErrorString, (uint)SymbolErrors.BlockTypeRequired, true);
                        return false;
                    }
                }

                // The duplicate check runs only for rows with both a name and a full name. Blank
                // and block-like rows never reach it because their name is empty.
                if (p_dr["Name"].ToString().Length > 0 && p_dr["FullName"].ToString().Length != 0)
                {
                    // Fast mode depends on m_LocalNames having been filled beforehand with a count
                    // per full name. Only this row is flagged when its count is above 1.
                    if (m_bFastNameCheck)
                    {
                        if (m_LocalNames.ContainsKey(p_dr["FullName"].ToString()) &&
                            (int)m_LocalNames[p_dr["FullName"].ToString()] > 1// More than one occurence
                            )
                        {
                            sErrorString = p_dr["FullName"].ToString();
                            if (bAddError)
                                FillSymErrorTable((int)p_dr["ID"], "Name",
                                    sErrorString, (uint)SymbolErrors.SymbolNameDuplicate, true);
                            return false;
                        }
                    }
                    else
                    {
                        String sFullName = (String)p_dr["FullName"];
                        // Full names with '*' or '?' skip the duplicate search; '*' acts as a
                        // wildcard in DataTable LIKE filters and would match unrelated names. Only
                        // live, visible rows are counted.
                        if (sFullName.IndexOfAny(new char[] { '*', '?' }) < 0)
                        {
                            string sFilter = "";
                            sFilter = string.Format("FullName LIKE '{0}' AND Deleted = 0 AND Hidden = 0", sFullName.Replace("'", "''"));
                            DataRow[] drsSym = SymbolTable.Select(sFilter);
                            if (drsSym.Length > 1)
                            {
                                // Each row in the clash gets SymbolNameDuplicate, but all entries
                                // carry the full name of the row being checked as their text.
                                foreach (DataRow dr in drsSym)
                                {
                                    sErrorString = p_dr["FullName"].ToString();
                                    if (bAddError)
                                        FillSymErrorTable((int)dr["ID"], "Name",
                                            sErrorString, (uint)SymbolErrors.SymbolNameDuplicate, true);
                                }
                                return false;
                            }
                        }
                    }
                }

                // Errors are cleared only when no scope rule fired. A forced scope leaves the
                // recorded warning and returns false through the final line.
                if (bScopeForced == false)
                {
                    if (bAddError)
                        ClearSymErrorTableforID((int)p_dr["ID"], "Name");
                    return true;
                }
            }
            // Reached for a null row or when a scope rule fired.
            return false;
        }

        /// <summary>
        /// A row is an array element only if it is hidden and its full name contains '+', or
        /// contains both '[' and ']'. So a hidden "Arr[2]" or "Arr+4" qualifies, and a visible
        /// "Arr[2]" does not.
        /// </summary>
        public bool IsArrayElementSymbol(DataRow p_dr)
        {
            if (p_dr != null)
            {
                String sFullName;
                if ((int)p_dr["Hidden"] == 1)
                {
                    sFullName = p_dr["FullName"].ToString();
                    if (sFullName.Contains("+") || (sFullName.Contains("[") && (sFullName.Contains("]"))))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a hidden array-element row to its base symbol by cutting the full name at the first
        /// '+' or '[', so "Arr[2]" and "Arr+4" both look up "Arr". Returns -1 when the ID is
        /// unknown, the row is not an element, the cut position is 0, or the lookup does not give
        /// exactly one match.
        /// </summary>
        public int GetArraySymbol(int ID)
        {
            DataRow dataRow = SymbolTable.FindByID(ID);
            if (dataRow != null)
            {
                if (IsArrayElementSymbol(dataRow))
                {
                    string sFullName = dataRow["FullName"].ToString();
                    int pos = sFullName.IndexOfAny(new char[] { '+', '[' });
                    if (pos > 0)
                    {
                        sFullName = sFullName.Remove(pos);
                        // The lookup ignores the Hidden flag and skips only deleted rows. A second
                        // live symbol with the same base name makes the result -1.
                        DataRow[] drsSym = SymbolTable.Select(string.Format("FullName LIKE '{0}' AND Deleted = 0", sFullName.Replace("'", "''")));
                        if (drsSym != null && drsSym.Length == 1)
                        {
                            return (int)drsSym[0]["ID"];
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Checks if Symbol address and length is outside bounds. All types of memory
        /// </summary>
        /// <param name="p_Address">Address of the symbol, invalid BP for Constants</param>
        /// <param name="p_sSize">Size of the symbol in optional brackets []</param>
        /// <param name="p_sType">Type of the symbol, default is CONST</param>
        /// <param name="p_sError">Error Text</param>
        /// <returns>True if out of range</returns>
        public bool CheckSymbolAddressIsOutOfRange(int p_Address, string p_sSize, string p_sType, out string p_sError)
        {
            // The size defaults to one unit when the size text is empty.
            int iAddrSize = 1;
            p_sError = "";

            // The size is read without its brackets. If it does not parse, TryParse leaves
            // iAddrSize at 0. The end check then uses p_Address - 1.
            if (p_sSize.Length > 0)
                Int32.TryParse(p_sSize.Trim().Trim('[', ']'), out iAddrSize);

            // An empty type is checked against the "CONST" row of the type table.
            if (p_sType.Length == 0)
                p_sType = "CONST";

            // Needs exactly one type row with this exact name. Zero or several matches count as a
            // type error, except for "DBX", which is reported as in range.
            DataRow[] drTypes = TypeTable.Select(String.Format("Name = '{0}'", p_sType.Replace("'", "''")));
            if (drTypes.Length != 1)
            {
                if (p_sType == "DBX")       // Can have address 8000 - 9fff
                    return false;
                // The localized TypeError message receives the type name as its only format
                // argument.
                p_sError = String.Format(m_languageManager.GetMessage(String.Format("@{0}", SymbolErrors.TypeError)), p_sType);
                return true;
            }

            // The first address must be at least MinValue, and the last one, address + size - 1,
            // at most MaxValue. With MinValue 0, MaxValue 100, address 95 and size "[10]", the
            // last address is 104, so it is out of range and the text is "95 [0..100]".
            if (((int)drTypes[0]["MinValue"] > p_Address) ||
                        (p_Address + iAddrSize - 1) > (int)drTypes[0]["MaxValue"])
            {
                p_sError = String.Format("{2} [{0}..{1}]", drTypes[0]["MinValue"], drTypes[0]["MaxValue"], p_Address);
                return true;
            }
            return false;
        }


        public Int32 CheckAdressOverlapping(string fullAddress, int Id)
        {
            string filter = "Address < " + fullAddress + " AND " + "LastAddress > " + fullAddress + " AND ID <> " + Id;
            return 0;
        }


        /// <summary>
        /// Checks a symbol's expression and, in address mode, looks for a clash with another
        /// symbol's address. Each failure is written on the "Expression" field and returns false.
        /// An empty expression passes and clears the field's errors, and a null row returns false.
        /// </summary>
        private bool CheckExpression(DataRow p_dr, bool bAddressMode)
        {
            int iAddr;
            String sErrorString, sExpression;
            String sSize;                   /*< Size-field */
            String sInit;                   /*< Initial value field */
            String sScope;                  /*< ("R") read only for export and subroutines */
            String sType;


            if (p_dr != null)
            {
                // In import and template mode placeholders are resolved first, so "#" in an
                // address expression is checked as 0.
                sExpression = p_dr["Expression"].ToString();
                if (m_bImportDB || m_bTemplateDB)
                    sExpression = EvaluateField(sExpression, 0);
                iAddr = 0;
                sType = p_dr["Type"].ToString();
                if (sExpression.Length > 0)
                {
                    // During import, a "K" symbol whose value fails the "K" check is changed to
                    // "CONST" in the data row itself, then checked again below as a CONST. This
                    // change persists in the table.
                    if (m_bImportDB && sType == "K")
                    {
                        if (CheckTypeValue(sType, sExpression, out sErrorString) == false)
                        {
                            p_dr["Type"] = "CONST";
                            sType = "CONST";
                        }
                    }

                    // The error string from CheckTypeValue is already a formatted, localized
                    // message and is stored as the entry text.
                    if (CheckTypeValue(sType, sExpression, out sErrorString) == false)
                    {
                        // expression contains errors
                        FillSymErrorTable((int)p_dr["ID"], "Expression", sErrorString, (uint)SymbolErrors.SymbolExpressionError, true);
                        return false;
                    }

                    // Only expressions that GetAddressSizeValue reports as having a location get
                    // the range and duplicate checks; pure values stop here and pass.
                    bool bHasLocation = GetAddressSizeValue(sExpression, out iAddr, out sSize, out sInit, out sScope);
                    if (bHasLocation)
                    {
                        // Check address and length for validity. err is invalid.
                        if (CheckSymbolAddressIsOutOfRange(iAddr, sSize, sType, out sErrorString))
                        {
                            FillSymErrorTable((int)p_dr["ID"], "Expression", sErrorString, (uint)SymbolErrors.SymbolLocationError, true);
                            return false;
                        }

                        // The duplicate scan goes over every row of SymbolTable, including deleted
                        // and hidden ones, and compares only rows whose Type equals this row's
                        // Type. The first match flags this row alone and stops.
                        if (bAddressMode)
                        {
                            int iAdr = 0;
                            String sSiz, sIn, sSc;

                            foreach (DataRow dataRow in SymbolTable.Rows)
                            {
                                if ((dataRow != p_dr) && p_dr["Type"].Equals(dataRow["Type"]))
                                {
                                    // Symbols with override information are compared by the
                                    // address parsed from their current expression. All others are
                                    // compared by the stored Address column.
                                    if (FOverride.ContainsKey((int)dataRow["ID"]))
                                    {
                                        if (GetAddressSizeValue((String)dataRow["Expression"], out iAdr, out sSiz, out sIn, out sSc) && iAdr == iAddr)
                                        {
                                            FillSymErrorTable((int)p_dr["ID"], "Expression", String.Format("{0} {1}", sType, iAddr.ToString()),
                                                (uint)SymbolErrors.SymbolLocationDuplicate, true);
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        if ((int)dataRow["Address"] == iAddr)
                                        {
                                            FillSymErrorTable((int)p_dr["ID"], "Expression", String.Format("{0} {1}", sType, iAddr.ToString()),
                                                (uint)SymbolErrors.SymbolLocationDuplicate, true);
                                            return false;
                                        }

                                    }
                                }
                            }
                        }
                    }

                }

                // Reached when every check passed or the expression is empty.
                ClearSymErrorTableforID((int)p_dr["ID"], "Expression");

                return true;

            }

            return false;
        }

        /// <summary>
        /// Formats a row for display: with an expression, "Type Expression [FullName]", or "Type
        /// Expression" when unnamed. Type "COB", Expression "3" and FullName "Main" give "COB 3
        /// [Main]". Without an expression the result is "Type FullName" with a trailing space, and
        /// a null row gives an empty string.
        /// </summary>
        public string BlockToDisplayString(DataRow p_dr)
        {
            if (p_dr != null)
            {
                if (p_dr["Expression"].ToString().Length > 0)
                {
                    if (p_dr["FullName"].ToString().Length > 0)
                        return String.Format("{0} {1} [{2}]", p_dr["Type"].ToString(), p_dr["Expression"].ToString(), p_dr["FullName"].ToString());
                    else
                        return String.Format("{0} {1}", p_dr["Type"].ToString(), p_dr["Expression"].ToString());
                }
                else
                    return String.Format("{0} {1} ", p_dr["Type"].ToString(), p_dr["FullName"].ToString());
            }
            return "";
        }

        public bool CheckTagName(string p_sName)
        {
            // Surrounding spaces are trimmed before the Sasm52 check, but the length test uses the
            // untrimmed text.
            return p_sName.Length > 0 && Sasm52.PcdIsSymbolValid(p_sName.Trim(), false) == 0;
        }

        /// <summary>
        /// Tags are a comma-separated list, and each tag is trimmed and validated as a symbol name.
        /// The first bad tag is recorded under its untrimmed text and stops the check. An empty
        /// segment, as in "a,,b", fails because its trimmed text has length 0.
        /// </summary>
        private bool CheckSymbolTags(DataRow p_dr)
        {
            if (p_dr != null)
            {
                /* If there are tags, all must be syntactically correct */
                if (p_dr["Tags"].ToString().Length > 0)
                {
                    string[] dummy = p_dr["Tags"].ToString().Split(new char[] { ',' });
                    foreach (string s in dummy)
                    {
                        if (CheckTagName(s.Trim()) == false)
                        {
                            FillSymErrorTable((int)p_dr["ID"], "Tags", s,
                                (uint)SymbolErrors.InvalidTag, true);  // Can't use symbol with incorrect tag 
                            return false;
                        }
                    }
                }
                // Also clears tag errors when the Tags field is empty.
                ClearSymErrorTableforID((int)p_dr["ID"], "Tags");
            }
            return true;
        }

        /// <summary>
        /// Function checks symbol type and value with respect to sasm PM Build
        /// </summary>
        /// <param name="p_sType">Type of symbol string (as seen in the symbol editor)</param>
        /// <param name="p_sValue">RAW expression (unevaluated string) without additional fields</param>
        /// <param name="p_sError">Error String as returned by the assembler</param> 
        /// <returns>True if a PM compatible type and value</returns>
        public bool CheckTypeValue(string p_sType, string p_sValue, out string p_sError)
        {
            // Validates a raw expression against the type's rules through Utils.CheckAddressValue,
            // where a null result means valid. Types whose DataType value is negative skip the
            // check and pass. Any error text is rewritten into the localized "@INVALIDEXPRESSION"
            // message built from the raw value and the error detail.
            p_sError = "";       // No error 
            try
            {
                // The type string is mapped with GetDataType, so aliases such as "RF" and "R
                // FLOAT" are checked under the same rules.
                DataType dType = GetDataType(p_sType);
                if ((int)dType >= 0)
                {
                    p_sError = Utils.CheckAddressValue(dType, p_sValue);
                    if (p_sError != null && dType == DataType.CONST)
                        p_sError = Utils.CheckAddressValue(DataType.CONST, p_sValue);

                    if (p_sError != null)
                    {
                        int iErr = 0;
                        string sErrmsg = p_sError;
                        // Digits before the first colon are collected into iErr, and the message
                        // becomes the trimmed text after that colon. "E12: bad value" gives 12 and
                        // "bad value". Without a colon, the full error text is kept as the
                        // message.
                        for (int j = 0; j < p_sError.Length; j++)
                        {
                            if (Char.IsNumber(p_sError[j]))
                                iErr = iErr * 10 + (int)(p_sError[j] - '0');
                            if (p_sError[j] == ':')
                            {
                                sErrmsg = p_sError.Substring(j + 1).Trim();
                                break;
                            }
                        }

                        p_sError = String.Format(m_languageManager.GetMessage("@INVALIDEXPRESSION"),
                                                       p_sValue, sErrmsg);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception type is matched by name: a NullReferenceException is not reported
                // and the method returns true. Any other exception's message becomes the error
                // text and the result is false.
                if (ex.GetType().Name != "NullReferenceException")
                {
                    p_sError = ex.Message;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a type string to DataType by exact, case-sensitive comparison. "RAM DB" and "DB
        /// RAM" both give DB, the empty string gives CONST, and anything unmatched, such as
        /// lowercase "db", gives NOT_VALID.
        /// </summary>
        public static DataType GetDataType(string p)
        {
            if (p == "F") return DataType.VOLATILE_FLOAT;
            else if (p == "R") return DataType.RAM_FLOAT;
            else if (p == "I") return DataType.INPUT;
            else if (p == "O") return DataType.OUTPUT;
            else if (p == "T") return DataType.TIMER;
            else if (p == "C") return DataType.COUNTER;
            else if (p == "TEXT") return DataType.TEXT;
            else if (p == "CONST") return DataType.CONST;
            else if (p == "K") return DataType.K_CONST;
            else if (p == "COB") return DataType.COB;
            else if (p == "PB") return DataType.PB;
            else if (p == "FB") return DataType.FB;
            else if (p == "ST") return DataType.ST;
            else if (p == "SB") return DataType.SB;
            else if (p == "XOB") return DataType.XOB;
            else if (p == "TR") return DataType.TRIGGER;
            else if (p == "RAM DB" || p == "DB RAM") return DataType.DB;
            else if (p == "DB") return DataType.DB;
            else if (p == "RAM TEXT" || p == "TEXT RAM") return DataType.TEXT;
            else if (p == "RF" || p == "R FLOAT") return DataType.RAM_FLOAT;
            else if (p == "VOL F" || p == "VOLF" || p == "F VOL") return DataType.VOLATILE_FLOAT;
            else if (p == "DBX") return DataType.DB_SPLIT;
            else if (p == "") return DataType.CONST;    // Possible for 0 or NULL  

            return DataType.NOT_VALID;
        }

        /// <summary>
        /// Builds a new two-column table from the type rows flagged as block types, with the type
        /// name in both Name and TypeString. The returned view belongs to this new table, not to
        /// TypeTable.
        /// </summary>
        public DataView GetBlockTable()
        {
            DataTable dataTable = new DataTable("BlockTypeTable");
            dataTable.Columns.Add("Name");
            dataTable.Columns.Add("TypeString");
            DataRow[] dataRows = TypeTable.Select();
            foreach (DataRow dr in dataRows)
            {
                if ((bool)dr["BlockType"] == true)
                {
                    dataTable.Rows.Add(new object[] { dr["Name"].ToString(), dr["Name"].ToString() });
                }
            }
            return dataTable.DefaultView;
        }

        /// <summary>
        /// Builds a fixed scope list: Local 3, Public 1 and External 2, plus Internal 0 and
        /// Temporary 4 when p_bBlock is true. Both columns are added without a type, so they
        /// default to string and ScopeID holds "3", not the integer 3.
        /// </summary>
        [ComVisible(false)] 
        public DataView GetScopeTable(bool p_bBlock)
        {
            DataTable dataTable = new DataTable("ScopeTable");
            dataTable.Columns.Add("Scope");
            dataTable.Columns.Add("ScopeID");
            dataTable.Rows.Add(new object[] { "Local", 3 });
            dataTable.Rows.Add(new object[] { "Public", 1 });
            dataTable.Rows.Add(new object[] { "External", 2 });
            if (p_bBlock)
            {
                dataTable.Rows.Add(new object[] { "Internal", 0 });
                dataTable.Rows.Add(new object[] { "Temporary", 4 });
            }
            return dataTable.DefaultView;
        }

        /// <summary>
        /// Lists type names in a new one-column table. With bBlocks true the filter keeps only rows
        /// whose BlockType is False; with false the empty filter returns every type.
        /// </summary>
        public DataView GetTypeTable(bool bBlocks)
        {
            DataTable dataTable = new DataTable("TypesTable");
            dataTable.Columns.Add("Name");
            string sFilter = "";
            if (bBlocks)
                sFilter = "BlockType = False";
            DataRow[] dataRows = TypeTable.Select( sFilter );
            foreach (DataRow dr in dataRows)
            {
                dataTable.Rows.Add(new object[] { dr["Name"].ToString() });
            }
            return dataTable.DefaultView;
        }

        /// <summary>
        /// Creates an exact copy of a group and it's containing symbols 
        /// </summary>
        /// <param name="p_ID">ID of the group to copy</param>
        /// <param name="p_iOwner">Owning parent group for the new group</param>
        public bool CreateGroupFrom(int p_ID, int p_iOwner)
        {
            // Both the source group and the new owner must exist; otherwise nothing is created and
            // the result is false. The new group is added first, and its ID then becomes the
            // target for copying the whole subtree.
            bool bRes = false;

            DataRow grp = GroupTable.FindByID(p_ID);
            DataRow grpParent = GroupTable.FindByID(p_iOwner);

            if (grp != null && grpParent != null)
            {
                int nGID = AddGroupFrom(p_ID, p_iOwner);
                bRes = CopyContent(p_ID, nGID);
            }

            return bRes;
        }

        /// <summary>
        /// Copy complete content from source to target
        /// Symbols as well as groups
        /// </summary>
        public bool CopyContent(int p_Source, int p_Target)
        {
            // Copies the source group's live, visible symbols into the target, then copies each
            // live, visible child group and recurses into it. The same filter works on both tables
            // because each has GroupID, Deleted and Hidden columns. An exception makes the result
            // false, but rows added before it stay in the tables.
            bool bRes = true;

            string sFilter = String.Format("GroupID = {0} AND Deleted = 0 AND Hidden = 0", p_Source.ToString());
            try
            {
                DataRow[] drs = SymbolTable.Select(sFilter);
                foreach (DataRow dr in drs)
                {
                    // Each symbol copy is renamed with a "_copy" suffix, while copied groups keep
                    // their names.
                    AddSymbolFrom((int)dr["ID"], p_Target);
                }

                drs = GroupTable.Select(sFilter);
                foreach (DataRow dr in drs)
                {
                    int iCreated = AddGroupFrom((int)dr["ID"], p_Target);
                    // The recursion follows the source tree; the result of each nested call is not
                    // combined into bRes.
                    CopyContent((int)dr["ID"], iCreated);
                }

            }
            catch
            {
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Creates a new group which is a copy of a given group.
        /// </summary>
        /// <param name="p_ID">The group to be copied</param>
        /// <param name="p_iOwner">Owner Group for the copy</param>
        public int AddGroupFrom(int p_ID, int p_iOwner)
        {
            // Returns 0 when either group is missing. Otherwise a new group row is created with
            // the source's Name, BlockID and Source, placed under p_iOwner, and marked not deleted
            // and not hidden.
            int result = 0;
            DataRow grp = GroupTable.FindByID(p_ID);
            DataRow grpParent = GroupTable.FindByID(p_iOwner);

            if (grp != null && grpParent != null)
            {
                // FUserSymbol is false only while the row is added and is restored right after
                // Rows.Add.
                FUserSymbol = false;
                DataRow dataRow = GroupTable.NewRow();
                dataRow["Name"] = grp["Name"];
                dataRow["GroupID"] = p_iOwner;
                dataRow["BlockID"] = grp["BlockID"];
                dataRow["Source"] = grp["Source"];
                dataRow["Deleted"] = 0;
                dataRow["Hidden"] = 0;

                GroupTable.Rows.Add(dataRow);
                FUserSymbol = true;
                // The ID is read after Rows.Add, which is when the table assigns it.
                result = (int)dataRow["ID"];
            }

            return result;
        }

        /// <summary>
        /// Creates a new symbol which is a copy of a given symbol.
        /// </summary>
        /// <param name="p_ID">The symbol to be copied</param>
        /// <param name="p_iGroup">Target group of the copy</param>
        public int AddSymbolFrom(int p_ID, int p_iGroup)
        {
            // Copies one symbol into p_iGroup with "_copy" appended to its name, so "Motor"
            // becomes "Motor_copy". The copy is writable and has SortIndex one above the original.
            // It returns the new ID, or 0 when the source ID is unknown.
            int iSymbolID = 0;
            DataRow sym = SymbolTable.FindByID(p_ID);

            if (sym != null)
            {
                FUserSymbol = false;
                DataRow row = SymbolTable.NewRow();
                row["Name"] = sym["Name"] + "_copy";
                row["Comment"] = sym["Comment"];
                row["Expression"] = sym["Expression"];
                row["Type"] = sym["Type"];
                row["ScopeID"] = sym["ScopeID"];
                row["GroupID"] = p_iGroup;
                row["BlockID"] = sym["BlockID"];
                row["ReadOnly"] = false;
                row["Size"] = sym["Size"];
                row["SortIndex"] = (int)sym["SortIndex"] + 1;
                row["Source"] = sym["Source"];
                row["Deleted"] = 0;

                SymbolTable.Rows.Add(row);
                FUserSymbol = true;
                iSymbolID = (int)row["ID"];
            }
            return iSymbolID;
        }

        /// <summary>
        /// Add a symbol to the symbol table
        /// </summary>
        /// <param name="p_sName">Symbol namer</param>
        /// <param name="p_sType">Symbol type</param>
        /// <param name="p_sExpr">Symbol expression (location or value</param>
        /// <param name="p_sInit">Symbol initial value</param>
        /// <param name="p_sCmt">Symbol user comment</param>
        /// <param name="p_iScope">Symbol scope (gloabal, local, external...)</param>
        /// <param name="p_iBlock">Id of containg block symbol( not group)</param>
        /// <param name="p_bReadOnly">Symbol is read only</param>
        /// <param name="p_Module">Name of source file or module</param>
        /// <param name="p_Address">Numerical representation of location</param>
        /// <param name="p_Size">Size of the symbol (evaluated if in name)</param>
        /// <param name="bSetAddress">The address should be set even if p_Size == 0</param>
        public int AddSymbolI(string p_sName, string p_sType, string p_sExpr, string p_sInit, string p_sCmt,
            int p_iScope, int p_iBlock, bool p_bReadOnly, string p_Module, int p_Address, int p_Size, bool bSetAddress)
        {
            // Adds one symbol row and returns its new ID. A dotted name is split at its last dot:
            // the part before becomes a group through AddGroupI and the rest becomes Name, so
            // "Plant.Line.Motor" gives group "Plant.Line" and name "Motor". Names starting with
            // "__lequ" or ';', and names without a dot, stay ungrouped with the name unchanged.
            int iGroupID = -1;                  // <= No group
            string sSymbolName = p_sName;

            FUserSymbol = false;

            // The row is filled completely before Rows.Add, so the table assigns the ID only once
            // all columns are set.
            DataRow drNewSym = SymbolTable.NewRow();

            // If type is a block, fill in IsBlock for SDB compatibility (without block table for the moment)
            if (FBlockTypes.ContainsKey(p_sType))
                drNewSym["IsBlock"] = 1;

            if (p_sName.StartsWith("__lequ"))
            {
                iGroupID = -1;
            }
            else if (p_sName.StartsWith(";") == false && p_sName.Contains("."))
            {

                int iDotPos = p_sName.LastIndexOf('.');
                string sGroup = p_sName.Substring(0, iDotPos);

                // Remember last group for speed
                if (FInited == false && string.Compare(sGroup, m_LastGroupName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The last group name and ID are reused only while FInited is false, and the
                    // comparison ignores case. This skips a repeated AddGroupI call when
                    // consecutive symbols share a group.
                    iGroupID = m_LastGroupID;
                }
                else
                {
                    // The cache is updated only when AddGroupI returns an ID of 0 or higher, so a
                    // failed lookup does not replace a good cache entry.
                    iGroupID = AddGroupI(sGroup, "", p_iBlock, false, false, false, true);
                    if (iGroupID > -1)
                    {
                        m_LastGroupName = sGroup;
                        m_LastGroupID = iGroupID;
                    }
                }

                // If no group could be created, the full dotted text stays as the symbol's name.
                if (iGroupID != -1)
                    sSymbolName = p_sName.Substring(iDotPos + 1);      // <= Group added, remove group from name
                else
                    sSymbolName = p_sName;
            }
            else
            {
                sSymbolName = p_sName;
            }

            drNewSym["Name"] = sSymbolName;

            // If Expression exists, don't touch 
            if (SymbolTable.Columns["FullName"].ReadOnly == false)
                if (SymbolTable.Columns["FullName"].Expression == null || SymbolTable.Columns["FullName"].Expression.Length == 0)
                    drNewSym["FullName"] = p_sName;           // Full name of the symbol, e.g DB.x or DB

            /*
            * The name is the name without the group name.
            * If it's a group, the name and the group name is the same
            * Therefore we dont' ever show it in the symbol editor.
            * If we use it in descript(i) we don't want to interfer with the base name
            * that means we add it as well as the normal name (e.g. iQuery)
            */
            drNewSym["OriginalName"] = p_sName;

            // Comment, expression and initial value are stored exactly as given, without
            // evaluation.
            drNewSym["Comment"] = p_sCmt;
            drNewSym["Expression"] = p_sExpr;
            drNewSym["InitValue"] = p_sInit;

            /* We force uppercase, so CLASS names are always correct for VB */
            drNewSym["Type"] = p_sType.ToUpper();
            // Scope is stored as given, without checking it against the scope list.
            drNewSym["ScopeID"] = p_iScope;
            drNewSym["GroupID"] = iGroupID;
            drNewSym["BlockID"] = p_iBlock;
            drNewSym["ReadOnly"] = p_bReadOnly;
            // Address should only be set when created with address and size, which may also be 0 
            if (bSetAddress)
                drNewSym["Address"] = p_Address;
            // Size is stored as text, so 0 becomes "0".
            drNewSym["Size"] = p_Size.ToString();
            /*
            * Added member p_Sort in order to keep descript.i ordering intact.
            * This is very important because some symbols like DB.GLOBAL and DB
            * depend on each into memory (the database supports REMA unlike assembler).
            * We add the Symbol table auto-increment ID afterwards (descendently)
            * since it is always increasing.
            */
            drNewSym["SortIndex"] = 0;
            // Every new symbol starts live: Deleted and UseLocalDecl are set to 0.
            drNewSym["Source"] = p_Module;
            drNewSym["Deleted"] = 0;
            drNewSym["UseLocalDecl"] = 0;

            // FUserSymbol is set back to true once the row is in the table.
            SymbolTable.Rows.Add(drNewSym);
            FUserSymbol = true;
            int iSymbolID = (int)drNewSym["ID"];

            // Override information is attached only when override mode is on, using the current
            // value of m_st.
            if (m_bUseOverride)
                AddOverrideInfoI(iSymbolID, m_st);

            // SortIndex starts at 0 and is replaced by the new ID once the row exists. Because the
            // ID increases with each insert, sorting by SortIndex keeps insertion order.
            drNewSym["SortIndex"] = iSymbolID;
            return iSymbolID;
        }

        /// <summary>
        /// Recreate Block Table Symbols
        /// </summary>
        public void CreateBlockTable()
        {
            // Rebuilds the block list from scratch. Its first entry has BlockID -1 and an empty
            // name as a "no block" choice, followed by one entry per symbol with IsBlock = 1. That
            // filter does not exclude deleted or hidden symbols.
            BlockTable.Clear();
            DataRow[] drs = SymbolTable.Select("IsBlock = 1");
            DataRow dr = BlockTable.NewRow();		// Add empty item 
            dr["BlockID"] = -1;
            dr["FullName"] = "";
            BlockTable.Rows.Add(dr);
            foreach (DataRow drS in drs)
            {
                dr = BlockTable.NewRow();
                dr["BlockID"] = (int)drS["ID"];
                // A block without a full name is shown as "Type Expression", for example "COB 3".
                if (drS["FullName"].ToString().Length > 0)
                    dr["FullName"] = drS["FullName"];
                else
                    dr["FullName"] = String.Format("{0} {1}", drS["Type"].ToString(), drS["Expression"].ToString());
                BlockTable.Rows.Add(dr);
            }
        }


        /// <summary>
        /// Clears GroupNameList 
        /// </summary>
        public void ClearGroupNameList()
        {
            // Does nothing while m_sGroupReplace is null.
            if (m_sGroupReplace != null)
                m_sGroupReplace.Clear();
        }

    }
}
