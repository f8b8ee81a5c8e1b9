/*
 * Turns one symbol definition line into a SymDecl. OpenString keeps the text, and GetNextItem
 * splits it with SymbolChecker.SplitSymbolDefinitionLine, maps the scope to the External or Public
 * flag, trims value and comment, and maps the type text to a DataType, extra flags and an item
 * kind. The text is dropped after one read, so each OpenString yields at most one item.
 */
using System;
using System.Collections.Generic;
using ElveRo.PG5.SymbolDB;

namespace ElveRo.PG5.Build
{
	/// <summary>
	/// Reads a symbol declaration such as "Motor EQU R 100 ;comment" (EQU, PEQU or EXTN) into
	/// name, type, flags, value and comment.
	/// </summary>
	public class SymReader
	{
		public enum ItemType { None, Data, GPBits, Perrypb }

		[Flags]
		public enum Flags { None = 0, External = 1, Public = 2, Retain = 4, Volatile = 8, Constant = 16, RFloat = 32 }

		public class SymDecl
		{
			public Flags Flags;
			public DataType Type = DataType.Unknown;
			public string sName = "";
			public string sExpression = "";
			public string sComment = "";
		}

		private string m_sText;

		public bool OpenString(string p_sText)
		{
			m_sText = p_sText;
			return p_sText != null;
		}

		/// <summary>
		/// Reads the declaration; there is one item in a string.
		/// </summary>
		/// <returns>false when there is no further declaration</returns>
		public bool GetNextItem(out ItemType type, out object item)
		{
			type = ItemType.None;
			item = null;
			Dictionary<SymbolChecker.SymbolFields, string> parts = SymbolChecker.SplitSymbolDefinitionLine(m_sText);
			// Dropping the text makes the next call return false, which ends a caller's read loop
			// after one item.
			m_sText = null;
			if (parts == null || !parts.ContainsKey(SymbolChecker.SymbolFields.SymbolName))
				return false;
			SymDecl decl = new SymDecl();
			string s;
			decl.sName = parts[SymbolChecker.SymbolFields.SymbolName];
			if (parts.TryGetValue(SymbolChecker.SymbolFields.Scope, out s))
			{
				Symbols.Scopes scope = SymbolChecker.StringToScope(s);
				// Any other scope adds no flag.
				decl.Flags |= scope == Symbols.Scopes.External ? Flags.External : scope == Symbols.Scopes.Public ? Flags.Public : Flags.None;
			}
			if (parts.TryGetValue(SymbolChecker.SymbolFields.AddressValue, out s))
				decl.sExpression = s.Trim();
			if (parts.TryGetValue(SymbolChecker.SymbolFields.Comment, out s))
				decl.sComment = s.Trim();
			type = ItemType.Data;
			if (!parts.TryGetValue(SymbolChecker.SymbolFields.Type, out s))
			{
				// Without a type the symbol counts as a constant; Type stays Unknown and the kind
				// stays Data.
				decl.Flags |= Flags.Constant;
			}
			else
			{
				switch (SymbolChecker.StringToMedia(s))
				{
					// RF and VOLF add their flag, then fall into the Register or Flag case for the
					// type and the kind.
					case Symbols.Medias.RF: decl.Flags |= Flags.RFloat; goto case Symbols.Medias.Register;
					case Symbols.Medias.Register: decl.Type = DataType.PerryPb; type = ItemType.Perrypb; break;
					case Symbols.Medias.VOLF: decl.Flags |= Flags.Volatile; goto case Symbols.Medias.Flag;
					case Symbols.Medias.Flag: decl.Type = DataType.Flag; type = ItemType.GPBits; break;
					case Symbols.Medias.RAMDB: decl.Flags |= Flags.Retain; decl.Type = DataType.DB; break;
					case Symbols.Medias.RAMText: decl.Flags |= Flags.Retain; decl.Type = DataType.TEXT; break;
					// Other type texts keep the kind Data; the type comes from the upper-cased
					// text.
					default: decl.Type = Symbols.GetDataType(s.ToUpper()); break;
				}
			}
			item = decl;
			return true;
		}
	}
}
