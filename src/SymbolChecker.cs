/*
 * Parses and checks symbol definition lines. Case-insensitive keyword tables map text to media,
 * scopes and type flags. SplitSymbolDefinitionLine tokenizes a line with a shared Scanner and
 * fills a field dictionary. ValidateSymbolDefinition builds on that, and for an indexed reference
 * it looks up the base symbol in a SymbolDataBase to range-check the index.
 * SplitAddressDefinitionString and CreateAddressDefinitionString split the address text into
 * address or expression, array size and init value, and join those parts back together. The static
 * tables and the single lazily created scanner are shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using System.Xml.Schema;
using System.Reflection;

using ElveRo.PG5.Build;
using Medias = ElveRo.PG5.SymbolDB.Symbols.Medias;
using ElveRo.PG5.SymbolDB;
using Helper = ElveRo.PG5.SymbolDB.SymbolChecker;

namespace ElveRo.PG5.SymbolDB {
  public class SymbolChecker {
    /// <summary>
    /// Created on the first call to SplitSymbolDefinitionLine and reused afterwards; each call
    /// restarts it with StartStringScan, so scan state carries over between calls only through this
    /// one instance.
    /// </summary>
    private static Scanner _scanner = null;
    public enum CheckResult {
      Ok, EmptyDefinition, IndexedSymbol, InternalSymbol, InvalidDefinition,
      InvalidName, NameExistsInGlobal, NameExistsInShared,
      IndexOutOfRange, InvalidIndexedDefinition, ReferencedSymbolNotDefined,
      InvalidExpression, ResourceExists, ValueIsOutOfRange,
      Comment          
    }
    public enum SDataType { Integer, Bool, Const, Data, Block, Float, Undefined }

    /// <summary>
    /// The lookup ignores case because _symbolmedias uses an ignore-case comparer, so "rf" and "RF"
    /// both give RF; unknown text gives Undefined rather than throwing.
    /// </summary>
    public static Symbols.Medias StringToMedia(string sType)
    {
      if ( _symbolmedias.ContainsKey(sType) == false ) return Symbols.Medias.Undefined;
      return _symbolmedias[sType];
    }
    

    /// <summary>
    /// Reverse lookup by linear scan. Several keys share one media (RF has "R FLOAT", "RF" and
    /// "FLOAT R"), so the result is whichever matching key the enumeration yields first. A media
    /// with no key gives null, and Undefined gives the empty string.
    /// </summary>
    public static string MediaToString(Symbols.Medias media)
    {
      return _symbolmedias.Where(keyvalue => keyvalue.Value == media)
                          .Select(keyvalue => keyvalue.Key)
                          .FirstOrDefault();
    }
    

    /// <summary>
    /// Unknown scope text falls back to Module, the same value "equ" maps to, so the caller cannot
    /// tell an unknown word from "equ".
    /// </summary>
    public static Symbols.Scopes StringToScope(string sValue)
    {
      if ( _scopes.ContainsKey(sValue) == false ) return Symbols.Scopes.Module;
      return _scopes[sValue];
    }
    
    public enum TypeFlags { Volatile, Ram, Float, Undefined }
    public static TypeFlags StringToTypeFlag(string sType)
    {
      if ( _typeflags.ContainsKey(sType) == false ) return TypeFlags.Undefined;
      return _typeflags[sType];
    }

    public static string TypeFlagToString(TypeFlags flag)
    {
      return _typeflags.Where(keyvalue => keyvalue.Value == flag)
                          .Select(keyvalue => keyvalue.Key)
                          .FirstOrDefault();
    }

    /// <summary>
    /// Goes from text to media, then from media to data type. Unknown text becomes
    /// Medias.Undefined, which _sdatatypes maps to Const, so "xyz" gives Const. SDataType.Undefined
    /// comes only from a known media missing from that table, such as "MACRO".
    /// </summary>
    public static SDataType StringToDataType(string smedia)
    {
      Medias media = SymbolChecker.StringToMedia(smedia);
      if ( _sdatatypes.ContainsKey(media) == false ) return SDataType.Undefined;
      return _sdatatypes[media];
    }
    public enum SymbolAddressField { Address, Expression, ArraySize, InitValue }
    /// <summary>
    /// Worked example "100 [10] := 5": ":=" is at 9, so InitValue is " 5" (untrimmed) and defLen
    /// becomes 9. "[" is at 4 and "]" at 7, so ArraySize is "10" and defLen becomes 4. "100" parses
    /// as an int and is stored as Address. A null result, unlike an empty dictionary, means a "["
    /// had no closing "]".
    /// </summary>
    public static Dictionary<SymbolAddressField, string> SplitAddressDefinitionString(string sDef)
    {
      Dictionary<SymbolAddressField, string> fields = new Dictionary<SymbolAddressField,string>();
      if ( string.IsNullOrEmpty(sDef) ) return fields;
      int defLen = sDef.Length;

      // Somewhere there's an init value: ":=" can occur in an expression as well 
      int iInitIndex = sDef.IndexOf(":=", StringComparison.InvariantCultureIgnoreCase);
      if ( iInitIndex > -1)
      {
        // InitValue is stored only when text follows ":="; "x:=" yields no InitValue entry.
        if ( iInitIndex < sDef.Length - 2 )
        {
          fields.Add(SymbolAddressField.InitValue,sDef.Substring(iInitIndex + 2));
        }
        if ( iInitIndex == 0 ) return fields; // The expression is empty...
        // Limits the bracket search and the address text to what comes before ":=", so brackets in
        // the init value are ignored.
        defLen = iInitIndex;
      }

      // Somewhere there's an array definition, before any ":="
      int i = sDef.IndexOf("[", 0, defLen, StringComparison.InvariantCultureIgnoreCase);
      if ( i > -1 )
      {
        // The "]" search covers only the span from "[" up to defLen; a bracket past ":=" counts as
        // missing and makes the method return null.
        defLen = sDef.IndexOf("]", i, defLen - i, StringComparison.InvariantCultureIgnoreCase);
        if ( defLen == -1 || defLen < i ) return null;
        // An empty "[]" adds no ArraySize entry.
        if (  i < defLen - 1 )
        {
          fields.Add(SymbolAddressField.ArraySize,sDef.Substring(i + 1, defLen - i - 1));
        }
        if ( i == 0 ) return fields; // The expression is empty...
        defLen = i;
      }
      int n;
      // Only text that int.TryParse accepts becomes Address; hex or symbolic text becomes
      // Expression. Text that is only spaces before "[" gives an empty Expression.
      if ( int.TryParse(sDef.Substring(0, defLen).Trim(), out n) )
      {
        fields.Add(SymbolAddressField.Address, sDef.Substring(0, defLen).Trim());
      }
      else
      {
        fields.Add(SymbolAddressField.Expression, sDef.Substring(0, defLen).Trim());
      }
      return fields;
    }

    /// <summary>
    /// Joins the present fields in the fixed order Address, Expression, ArraySize, InitValue with
    /// single spaces. The result need not equal the split input: the example above comes back as
    /// "100 [10] :=  5" because InitValue keeps its leading space.
    /// </summary>
    public static string CreateAddressDefinitionString(Dictionary<SymbolAddressField, string> fields)
    {
      SymbolAddressField[] order = { SymbolAddressField.Address, SymbolAddressField.Expression, 
                                     SymbolAddressField.ArraySize, SymbolAddressField.InitValue };
      StringBuilder sDef = new StringBuilder();
      foreach ( SymbolAddressField field in order)
      {
        if ( fields.ContainsKey(field) == true)
        {
          if ( sDef.Length > 0) sDef.Append(" ");
          switch ( field )
          {
            case SymbolAddressField.Address: sDef.Append(fields[field]); break;
            case SymbolAddressField.Expression: sDef.AppendFormat("{0}", fields[field]); break;
            case SymbolAddressField.ArraySize: sDef.AppendFormat("[{0}]", fields[field]); break;
            case SymbolAddressField.InitValue: sDef.AppendFormat(":={0}", fields[field]); break;
          }
        }
      }
      return sDef.ToString();
    }

    public enum SymbolFields { SymbolName, Scope, Type, AddressValue, Comment, TypeFlag, Index, Unhandled }
    /// <summary>
    /// Scanner-driven state machine. codeFlow holds the field expected next; when a token does not
    /// fit, "goto case" passes it on to a later state. Returns null for an empty line or a
    /// malformed index, and returns the fields gathered so far when the scanner reports ERROR.
    /// </summary>
    public static Dictionary<SymbolFields, string> SplitSymbolDefinitionLine(string sLine)
    {
      if ( string.IsNullOrEmpty(sLine) ) return null;

      Dictionary<SymbolFields, string> parts = new Dictionary<SymbolFields,string>();
      int iCommentStart = sLine.IndexOf(';');
      if (iCommentStart > -1)
      {
        // The comment starts after the first ';' and is kept untrimmed; the rest of the line is
        // trimmed before scanning.
        if ( iCommentStart < sLine.Length - 1) parts.Add(SymbolFields.Comment, sLine.Substring(iCommentStart + 1));
        sLine = sLine.Remove(iCommentStart).Trim();
        // A line that begins with ';' yields only the Comment entry.
        if ( iCommentStart == 0 ) return parts; 
      }

      if (_scanner == null) _scanner = new Scanner();

      _scanner.StartStringScan(sLine);
      ScannerToken token = _scanner.NextToken();
      string sToken = null;
      bool bDone = false;

      SymbolFields codeFlow = SymbolFields.SymbolName;
      while ( token != ScannerToken.EOL && token != ScannerToken.ERROR )
      {
        _scanner.GetTokenString(ref  sToken);
        switch ( codeFlow )
        {
          case SymbolFields.SymbolName:
            if (token == ScannerToken.NAME)
            {
              // In "R 100" no symbol name is taken: "R" becomes the Type and "100" the
              // AddressValue.
              if (_symbolmedias.ContainsKey(sToken) == true)
              { // A leading media is taken as the type.
                goto case SymbolFields.Type;
              }
              else
              {
                // PcdIsSymbolValid returns 0 for an accepted name, as it does in the other
                // validators here; a valid name moves the scan to the Index state.
                if (Sasm52.PcdIsSymbolValid(sToken, true) == 0)
                {
                  parts.Add(SymbolFields.SymbolName, sToken);
                  codeFlow = SymbolFields.Index;
                  break;
                }
              }
            }
            // Any token that is neither a media nor a valid name is tried as a type flag, then as
            // a type, then as an address value.
            goto case SymbolFields.TypeFlag;

					// Two index forms are accepted right after the name: the index operator
					// followed by a number, or a number between index brackets. Either form must
					// end the line, otherwise null is returned. A non-number in the index position
					// adds no Index entry.
					case SymbolFields.Index:
						if ( token == ScannerToken.INDXOP )
						{
							token = _scanner.NextToken();
							if ( token == ScannerToken.EOL ) return null;
							if ( token == ScannerToken.NUMBER )
							{
								_scanner.GetTokenString (ref sToken);
								parts.Add(codeFlow, sToken);
							}
							token = _scanner.NextToken();
							if ( token != ScannerToken.EOL ) return null;
							return parts;
						}
						if ( token == ScannerToken.INDXSTART )
						{
							token = _scanner.NextToken();
							if ( token == ScannerToken.EOL ) return null;
							if ( token == ScannerToken.NUMBER )
							{
								_scanner.GetTokenString (ref sToken);
								parts.Add(codeFlow, sToken);
							}
							token = _scanner.NextToken();
							if ( token == ScannerToken.EOL ) return null;
							if ( token != ScannerToken.INDXEND ) return null;
							token = _scanner.NextToken();
							if ( token != ScannerToken.EOL ) return null;
							return parts;
						}
						goto case SymbolFields.Scope;

					case SymbolFields.Scope:
            // Only equ, pequ or extn are taken as a scope; after a scope the scan expects a type
            // flag.
            if ( token == ScannerToken.NAME)
            {
              if ( _scopes.ContainsKey(sToken) == true)
              {
                parts.Add(SymbolFields.Scope, sToken);
                codeFlow = SymbolFields.TypeFlag;
                break;
              }
            }
            goto case SymbolFields.TypeFlag;

          case SymbolFields.TypeFlag:
            if ( token == ScannerToken.NAME )
            {
              // After a flag the scan expects a type. A non-flag name that comes after a type is
              // already stored is the start of the address, such as a symbolic expression.
              if ( _typeflags.ContainsKey(sToken) == true )
              {
                parts.Add(SymbolFields.TypeFlag, sToken);
                codeFlow = SymbolFields.Type;
                break;
              }
              else if (parts.ContainsKey(SymbolFields.Type))
								goto case SymbolFields.AddressValue;
            }
            goto case SymbolFields.Type;

          case SymbolFields.Type:
            if ( token == ScannerToken.NAME && _symbolmedias.ContainsKey(sToken) == true )
            {
              parts.Add(SymbolFields.Type, sToken);
              // Jumping back to TypeFlag when no flag has been seen yet lets a flag follow the
              // type, as in "R float". With both a flag and a type present, the rest is address.
              if ( parts.ContainsKey(SymbolFields.TypeFlag))
              {
                codeFlow = SymbolFields.AddressValue;
              }
              else
              {
                codeFlow = SymbolFields.TypeFlag;
              }
              break;
            }
            goto case SymbolFields.AddressValue;

          case SymbolFields.AddressValue:
            // A comma in the address position is recorded as Unhandled, which
            // ValidateSymbolDefinition rejects.
            if (token == ScannerToken.COMMA)
					{
						parts.Add (SymbolFields.Unhandled, ",");
					}
            // Everything from the current token's start to the end of the trimmed line becomes
            // AddressValue in one piece, so the scanner does not need to read any further.
            parts.Add(SymbolFields.AddressValue, sLine.Substring(_scanner.StartIndex));
            bDone = true;
            break;

        }
        if ( bDone == true ) break;
				token = _scanner.NextToken();
      }
      // Convert R FLOAT to RF, F VOL to VOLF.
      if ( parts.ContainsKey(SymbolFields.TypeFlag) && parts.ContainsKey(SymbolFields.Type))
      {
        Medias media = SymbolChecker.StringToMedia(parts[SymbolFields.Type]);
        SymbolChecker.TypeFlags typeFlag = SymbolChecker.StringToTypeFlag(parts[SymbolFields.TypeFlag]);
        // The flag entry is removed whenever both flag and type are present, even when no rule
        // below applies; "vol R" keeps "R" and loses the flag.
        parts.Remove(SymbolFields.TypeFlag);
        if ( typeFlag == TypeFlags.Float  && media == Medias.Register ) parts[SymbolFields.Type] = Helper.MediaToString(Medias.RF);
        if ( typeFlag == TypeFlags.Ram    && media == Medias.DB) parts[SymbolFields.Type] = Helper.MediaToString(Medias.RAMDB);
        if ( typeFlag == TypeFlags.Ram    && media == Medias.Text) parts[SymbolFields.Type] = Helper.MediaToString(Medias.RAMText);
        if ( typeFlag == TypeFlags.Volatile && media == Medias.Flag)  parts[SymbolFields.Type] = Helper.MediaToString(Medias.VOLF);
      }
      return parts;
    }
    
    /// <summary>
    /// symparts is null only for empty input or a line the splitter rejects. IndexedSymbol means a
    /// valid forward reference into an array symbol.
    /// </summary>
    public static CheckResult ValidateSymbolDefinition(string sDef, out Dictionary<SymbolFields, string> symparts, SymbolDataBase symdb)
    {
      symparts = null;
      if ( string.IsNullOrEmpty(sDef) ) return CheckResult.EmptyDefinition;
      symparts = Helper.SplitSymbolDefinitionLine(sDef);
      if ( symparts == null ) return CheckResult.InvalidDefinition;
			if ( symparts.ContainsKey (SymbolFields.Unhandled) ) return CheckResult.InvalidDefinition;
			if ( symparts.ContainsKey(SymbolFields.Index))
      {
        string sIndex = symparts[SymbolFields.Index];
        // Only the name and the index may be present, so Count must be 2. A trailing comment
        // counts as a third entry and also makes the definition invalid.
        if ( symparts.ContainsKey(SymbolFields.SymbolName) == false || symparts.Count > 2 ) 
        { // Forward index definition must have no type or scope.
          return CheckResult.InvalidIndexedDefinition;          
        }
        // Without a database the index cannot be range-checked, so it is accepted as an indexed
        // symbol.
        if ( symdb == null ) return CheckResult.IndexedSymbol;
        KeyValuePair<DataRow, Symbols> sym = symdb.FindSymbolsFromName(symparts[SymbolFields.SymbolName]);
        if ( sym.Key == null ) return CheckResult.ReferencedSymbolNotDefined;
        DataRow symdef = sym.Key;
        int iStart;
        string sSize;
        string _baseindex;
        string _baseoffset;
        // The base symbol's size comes from the "Expression" column of its row; an empty size
        // means it is not an array.
        if ( Symbols.GetAddressSizeValue((string)symdef["Expression"], out iStart, out sSize, out _baseoffset, out _baseindex) == false) return CheckResult.InvalidExpression;
        if ( string.IsNullOrEmpty(sSize) == true ) return CheckResult.IndexOutOfRange; // Indexing a simple types is always illegal.
        int iSize;
        int iIndex;
        // Example: size "10" with index 3 gives IndexedSymbol, and index 10 gives IndexOutOfRange.
        // If either value does not parse as an int, the method falls through to Ok.
        if ( int.TryParse(sSize, out iSize) == true && int.TryParse(sIndex, out iIndex) == true)
        {
          if ( iIndex < iSize && iIndex > -1) return CheckResult.IndexedSymbol;
          return CheckResult.IndexOutOfRange;
        }
      }
      return CheckResult.Ok;
    }
    
    public static CheckResult ValidateExpression(string symExpression, string sType, SymbolDataBase symdb)
    {
      // An empty expression is accepted; otherwise the structure is checked first and the value
      // range second.
      if ( string.IsNullOrEmpty(symExpression) == true) return Helper.CheckResult.Ok;
      int iStart;
      string sSizeExpr;
      string _baseindex;
      string _baseoffset;
      if ( Symbols.GetAddressSizeValue(symExpression, out iStart, out sSizeExpr, out _baseoffset, out _baseindex) == false) return CheckResult.InvalidExpression;

      string sError;
      if ( CheckAddressIsOutOfRange(sType, symExpression, out sError) == false ) return CheckResult.ValueIsOutOfRange;
      return CheckResult.Ok;
    }

    /// <summary>
    /// Returns true when the value is acceptable or the type is unknown to Symbols.GetDataType.
    /// Returns false when Utils.CheckAddressValue reports an error text or when an exception other
    /// than NullReferenceException occurs.
    /// </summary>
    public static bool CheckAddressIsOutOfRange(string sType, string sExpr, out string sError)
    {
      sError = null;
      try
      {
        DataType dataType = Symbols.GetDataType(sType);
        if ( dataType != DataType.Unknown)
        {
          sError = Utils.CheckAddressValue(dataType, sExpr);
          if ( sError != null && dataType == DataType.Float ) 
          {
            sError = Utils.CheckAddressValue(DataType.Float, sExpr);
          }
          if ( sError != null ) return false;
        }
      }
      catch (Exception e)
      {
        // A NullReferenceException is treated as passing and reaches the final true.
        if (e.GetType().Name != "NullReferenceException") return false;
      }
      return true;
    }

    public static CheckResult ValidateSymbolName(string sFullName, SymbolDataBase symdb)
    {
      // A name the normal check rejects is checked again with the internal-symbol rule; passing
      // that check gives InternalSymbol, not Ok.
      int ires = Sasm52.PcdIsSymbolValid(sFullName, true);
      if (ires != 0)
      {
        if (Sasm52.PcdIsInternalSymbolValid(sFullName, false) != 0)
        {
          return CheckResult.InvalidName;
        }
        return CheckResult.InternalSymbol;
      }
			return Helper.CheckResult.Ok;      
    }

    public static CheckResult ValidateTagName(string sName)
    {
      if ( String.IsNullOrEmpty(sName) ) return Helper.CheckResult.Ok; // User may delete a name
      // Surrounding whitespace is trimmed before the check.
      if ( Sasm52.PcdIsSymbolValid(sName.Trim(), false) == 0) return Helper.CheckResult.Ok;
      return Helper.CheckResult.InvalidName; 
    }

    // Variables declared for Symbols
    public static Dictionary<string, Symbols.Scopes> _scopes = new Dictionary<string,Symbols.Scopes>(StringComparer.InvariantCultureIgnoreCase)
            {
                {"equ", Symbols.Scopes.Module}, 
                {"pequ", Symbols.Scopes.Public}, 
                {"extn", Symbols.Scopes.External}
            };

    /// <summary>
    /// Type-flag keywords are matched ignoring case; the splitter folds them into combined media
    /// and then removes them.
    /// </summary>
    public static Dictionary<string, TypeFlags> _typeflags = new Dictionary<string,TypeFlags>(StringComparer.InvariantCultureIgnoreCase)
            {
                { "vol", TypeFlags.Volatile }, 
                { "ram", TypeFlags.Ram }, 
                { "float", TypeFlags.Float }
            };

    /// <summary>
    /// Lists several spellings for each media, including two-word forms. The empty key maps to
    /// Undefined. The combined medias written by the splitter are rendered back through
    /// MediaToString.
    /// </summary>
    public static Dictionary<string, Symbols.Medias> _symbolmedias = new Dictionary<string, Symbols.Medias>(StringComparer.InvariantCultureIgnoreCase)
            {
                {"R", Medias.Register},
                {"R FLOAT", Medias.RF}, {"RF", Medias.RF}, {"FLOAT R", Medias.RF},
                {"F", Medias.Flag},
                {"F VOL", Medias.VOLF}, {"VOL F", Medias.VOLF}, {"VOLF", Medias.VOLF},
                {"I", Medias.Input},
                {"O", Medias.Output},
                {"T", Medias.Timer},
                {"C", Medias.Counter},
                {"DB", Medias.DB},
                {"DB RAM", Medias.RAMDB}, {"RAM DB", Medias.RAMDB}, {"DBRAM", Medias.RAMDB}, {"RAMDB", Medias.RAMDB}, {"RDB", Medias.RAMDB},
                {"TEXT", Medias.Text},{"X", Medias.Text},
                {"TEXT RAM", Medias.RAMText}, {"RAM TEXT", Medias.RAMText}, {"XRAM", Medias.RAMText}, {"RAMTEXT", Medias.RAMText}, {"TEXTRAM", Medias.RAMText}, {"RAMX", Medias.RAMText}, {"RTEXT", Medias.RAMText},
                {"CONST", Medias.Constant},
                {"K", Medias.K},
                {"", Medias.Undefined}, 
                {"MACRO", Medias.MACRO},
                {"COB", Medias.COB}, {"XOB", Medias.XOB}, {"PB", Medias.PB}, {"FB", Medias.FB}, {"SB", Medias.SB}, {"TR", Medias.TR}, {"ST", Medias.ST}
            };

    /// <summary>
    /// Medias.Undefined maps to Const, so unknown media strings are classed as constants; MACRO has
    /// no entry.
    /// </summary>
    public static Dictionary<Medias, SDataType> _sdatatypes = new Dictionary<Medias,SDataType>()
                {
                  { Medias.Input, SDataType.Bool}, {Medias.Output, SDataType.Bool}, {Medias.Flag, SDataType.Bool}, {Medias.VOLF, SDataType.Bool},
                  { Medias.Register, SDataType.Integer}, {Medias.Timer, SDataType.Integer}, {Medias.Counter, SDataType.Integer},
                  { Medias.RF, SDataType.Float},
                  { Medias.DB, SDataType.Data}, {Medias.RAMDB, SDataType.Data}, {Medias.Text, SDataType.Data}, {Medias.RAMText, SDataType.Data},
                  { Medias.COB, SDataType.Block}, {Medias.PB, SDataType.Block}, {Medias.FB, SDataType.Block}, {Medias.XOB, SDataType.Block}, 
                  {Medias.ST, SDataType.Block},  {Medias.TR, SDataType.Block}, {Medias.SB, SDataType.Block},
                  {Medias.Constant, SDataType.Const}, {Medias.K, SDataType.Const}, {Medias.Undefined, SDataType.Const}
                };
  }
}
