using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ElveRo.PG5.SymbolDB;

namespace ElveRo.PG5.Build
{
	/// <summary>
	/// Helpers for the values of symbols and the files of a project.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Checks the value of a symbol of the given type: the part before "[size]" or ":=" must be
		/// empty, a number or an arithmetic expression of symbols and numbers. Only constants and
		/// floats may be non-integer numbers; an address may not be negative.
		/// </summary>
		/// <returns>null when valid, else "number: text"</returns>
		public static string CheckAddressValue(DataType type, string expression)
		{
			Dictionary<SymbolChecker.SymbolAddressField, string> fields = SymbolChecker.SplitAddressDefinitionString(expression);
			if (fields == null)
				return "2100: missing ']'";
			string sValue;
			if (fields.TryGetValue(SymbolChecker.SymbolAddressField.Address, out sValue))
			{
				bool bConst = type == DataType.CONST || type == DataType.K_CONST || type == DataType.Float;
				return (!bConst && int.Parse(sValue) < 0) ? "2101: negative address" : null;
			}
			if (!fields.TryGetValue(SymbolChecker.SymbolAddressField.Expression, out sValue))
				return null;
			if (type != DataType.CONST && type != DataType.Float && Regex.IsMatch(sValue, @"^[+-]?\d*\.\d+([eE][+-]?\d+)?$"))
				return "2102: integer value expected";
			int iDepth = 0;
			bool bOperand = false;
			Scanner scanner = new Scanner();
			scanner.StartStringScan(sValue);
			string sToken = null;
			for (ScannerToken token = scanner.NextToken(); token != ScannerToken.TOK_EOF; token = scanner.NextToken())
			{
				scanner.GetTokenString(ref sToken);
				sToken = sToken.Trim();
				if (token == ScannerToken.TOK_SYMBOL || token == ScannerToken.TOK_INT_NUMBER || token == ScannerToken.TOK_HEX_NUMBER ||
					token == ScannerToken.TOK_BIN_NUMBER || token == ScannerToken.TOK_FLOAT_NUMBER)
				{
					if (bOperand)
						return "2103: operator expected";
					if (token == ScannerToken.TOK_SYMBOL && Sasm52.PcdIsSymbolValid(sToken.TrimStart('.'), true) != 0 && Sasm52.PcdIsInternalSymbolValid(sToken, false) != 0)
						return "2104: invalid symbol '" + sToken + "'";
					bOperand = true;
				}
				else if (sToken == "(")
				{
					if (bOperand)
						return "2103: operator expected";
					iDepth++;
				}
				else if (sToken == ")")
				{
					if (!bOperand || --iDepth < 0)
						return "2105: unexpected ')'";
				}
				else if (token == ScannerToken.TOK_PLUS || sToken == "-" || token == ScannerToken.TOK_MULTIPLY || token == ScannerToken.TOK_DIVIDE)
				{
					// '+' and '-' may also stand before an operand
					if (!bOperand && token != ScannerToken.TOK_PLUS && sToken != "-")
						return "2106: operand expected";
					bOperand = false;
				}
				else
				{
					return "2107: invalid character '" + sToken + "'";
				}
			}
			if (iDepth != 0 || !bOperand)
				return "2106: operand expected";
			return null;
		}

		/// <summary>
		/// Normalises an address value: fields split and joined again in their fixed order.
		/// </summary>
		/// <returns>false when the value can't be split</returns>
		public static bool FormatAddressValue(string value, out string formatted)
		{
			Dictionary<SymbolChecker.SymbolAddressField, string> fields = SymbolChecker.SplitAddressDefinitionString(value);
			formatted = fields == null ? value : SymbolChecker.CreateAddressDefinitionString(fields);
			return fields != null;
		}

		/// <summary>
		/// Type text of a data type, as the symbol editor shows it.
		/// </summary>
		public static string GetDataTypeString(DataType type)
		{
			switch (type)
			{
				case DataType.Flag: case DataType.VOLATILE_FLOAT: return "F";
				case DataType.PerryPb: case DataType.RAM_FLOAT: return "R";
				case DataType.INPUT: return "I";
				case DataType.OUTPUT: return "O";
				case DataType.TIMER: return "T";
				case DataType.COUNTER: return "C";
				case DataType.K_CONST: return "K";
				case DataType.TRIGGER: return "TR";
				case DataType.DB_SPLIT: return "DBX";
				default: return type.ToString();
			}
		}

		/// <summary>
		/// Lists the files of a device: its project file, an INI file, names them in the section
		/// [Files] as File0, File1, ..., relative to the project file's folder.
		/// </summary>
		/// <returns>false when the project file does not exist</returns>
		public static bool GetDeviceFilesList(string saia5pcFile, out string[] files)
		{
			List<string> list = new List<string>();
			IniFile ini = new IniFile();
			bool bRead = ini.Read(saia5pcFile);
			string sFile = ini.GetEntryValue("Files", "File0");
			while (!string.IsNullOrEmpty(sFile))
			{
				list.Add(Path.Combine(Path.GetDirectoryName(saia5pcFile), sFile));
				sFile = ini.GetEntryValue("Files", "File" + list.Count);
			}
			files = list.ToArray();
			return bRead;
		}
	}
}
