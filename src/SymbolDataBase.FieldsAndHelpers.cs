/*
 * Holds the state of the partial SymbolDataBase: text templates for formatting and parsing symbol
 * lines, message and check lists, search tables, and parallel per-type tables for the dynamic
 * address ranges. Beside it are three helpers. TestDataBase drives a database through init, parser
 * setup, inserts, indexing and format setup. ExpressionObject orders expression strings by their
 * first number outside brackets. stOverride is a set of edit flags and ranges.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using ElveRo.PG5.Diagnostics;
using ElveRo.PG5.SymbolManager;

#endregion

namespace ElveRo.PG5.SymbolDB
{
	#region SymbolDataBase

	public partial class SymbolDataBase : IMessageHandler
	{
		#region variables
		private SExTraceWinListener m_Trace = new SExTraceWinListener();

		/// <summary>
		/// The output formatter starts with {ID}, but the parser template has no {ID}, so parsed
		/// lines carry no ID field.
		/// </summary>
		private const string cDefaultFormatter = "{ID};{FullName};{Type};{Expression};{Size};{ScopeID};{Comment}\r\n";
		private const string cDefaultParser = "{FullName};{Type};{Expression};{Size};{ScopeID};{Comment}\r\n";

		private const string cDefaultDefValue = "BlockID=-1\r\n";
		private string m_StringFormatter = cDefaultFormatter;
		private string m_StringParser = cDefaultParser;
		private string m_DefaultValue = cDefaultDefValue;

		private ArrayList m_Exceptions = new ArrayList();

		private bool m_bAddToModule = true;

		private SEOptions m_Options = new SEOptions();
		private System.Collections.ArrayList m_Parsers = new System.Collections.ArrayList();

		private System.Guid m_iDBID = System.Guid.NewGuid();

		private ArrayList m_sFormatter = new ArrayList();
		private List<string> m_msgSend = new List<string>();
		private List<string> m_msgRemove = new List<string>();

		private List<int> m_SymbolsToCheck = new List<int>();
		private List<int> m_mSymbolsToCheck = new List<int>();

		/// <summary>
		/// The values Registers, Flags, Timers and Counters follow the order of the four-entry
		/// arrays below, which makes Last equal to 4, their length.
		/// </summary>
		private enum ATypes { Registers, Flags, Timers, Counters, Last }
		/// <summary>
		/// sValues and sColumns are parallel, so each lowercase key maps to the column at the same
		/// index, for example "name" to "FullName".
		/// </summary>
		private static string[] sValues = new string[] { "value", "type", "comment", "name", "tag" };
		private static string[] sColumns = new string[] { "Expression", "Type", "Comment", "FullName", "Tags" };


		private bool m_bEnableCloseSymbolsChanged = true;
		private bool m_bEnableUpdate = true;
		private bool m_bHandleMessage = true;

		#endregion
		#region Constructors

		public SymbolDataBase()
		{
		}

		#endregion

		#region some propertys
		private DateTime _updateTime = new DateTime(2000, 1, 1);
		#endregion

		#region globsearch
		Hashtable m_globSearch = new Hashtable();
		Hashtable m_globSearchID = new Hashtable();
		string m_sfileSearch = "";
		Hashtable m_GlobalList = new Hashtable();
		#endregion

		#region standard global symbols

		/// <summary>
		/// These arrays are parallel and indexed in R, F, T, C order. Each index ties a short type
		/// to its saved item names, its system symbol names and its default first and last values.
		/// </summary>
		string[] AShortType = { "R", "F", "T", "C" };
		string[] SavedColumns = { "First", "Last", "BlockSize" };
		Hashtable hDynStart = new Hashtable();
		string[] sItems = { "RFirst", "FFirst", "TFirst", "CFirst" };
		string[] sSysSymbol = { "FirstDynRegister", "FirstDynFlag", "FirstDynTimer", "FirstDynCounter" };
		string[] sItemDefault = { "2000", "7500", "5", "1400" };

		string[] sLastItems = { "RLast", "FLast", "TLast", "CLast" };
		string[] sLastItemDefault = { "4095", "8191", "31", "1599" };
		string[] sLastSysSymbol = { "LastDynRegister", "LastDynFlag", "LastDynTimer", "LastDynCounter" };



		#endregion

		#region smart search

		int m_iSearchPos = -1;
		#endregion smart search
		#region TestCode

		Symbols.SymbolTableDataTable m_TestTable = new Symbols.SymbolTableDataTable();

		#endregion

		#region extra lines
		List<string> m_ExtraLines = new List<string>();
		#endregion extra lines
	}
	#endregion SymbolDataBase

	#region TestDataBase
	public class TestDataBase
	{
		public TestDataBase()
		{
		}

		/// <summary>
		/// Returns false if any step throws, so a failure in Init, Insert, EvaluateIndex or the
		/// format setters is reported only as false. The steps run in the order init, parser,
		/// inserts, SetInitialized, ImportDB, indexing.
		/// </summary>
		public bool ImportTest()
		{
			try
			{
				SymbolDataBase dataBase = new SymbolDataBase();
				dataBase.Init(true);
				dataBase.SetSymbolParser("{FullName}\t{Type}\t{Expression}\t{Comment}\n");
				for (int i = 0; i < 11; i++)
				{
					// The tab-separated line matches the parser just set. The loop index replaces
					// {0} in the name, and the braced text is passed through literally as the
					// Expression field.
					dataBase.Insert(String.Format("Symbol{0}#\tR\t{1}\tComment#com\n", i, "{11*#+1}"));
				}
				dataBase.SetInitialized();
				dataBase.ImportDB = true;
				dataBase.EvaluateIndex(21);
				dataBase.SetSymbolToStringFormat("{FullName}\t{Type}\t{Expression}\t{Comment}\n");

			}
			catch
			{
				return false;
			}
			return true;
		}
	}
	#endregion

	#region ExpressionObject
	/// <summary>
	/// ExpressionObject used to sort expressions on the open variable dialog.
	/// </summary>
	public class ExpressionObject : IComparable
	{
		/// <summary>
		/// The expression text.
		/// </summary>
		private string m_sExpression;

		/// <summary>
		/// Constructor of ExpressionObject.
		/// </summary>
		/// <param name="s">Valid Expression e.g. R1000.</param>
		public ExpressionObject(string s)
		{
			m_sExpression = s;
		}

		/// <summary>
		/// overrite make a toString.
		/// </summary>
		/// <returns>The Expression as a string.</returns>
		public override string ToString()
		{
			return m_sExpression;
		}

		/// <summary>
		/// Gets or sets the Val property.
		/// </summary>
		public string Val
		{
			get { return m_sExpression; }
			set { m_sExpression = value; }
		}

		/// <summary>
		/// We use the first number outside of brackets in the Expression to sort.
		/// </summary>
		/// <param name="p_sValue">Astring containing the Expression value.</param>
		/// <returns>The number found, or -1 if there is none.</returns>
		public static int GetValue(string p_sValue)
		{
			// Once set, bIsWriting stays true, so later spaces or '[' stop the scan only after a
			// digit run has begun.
			bool bIsWriting = false;
			int iBracketCount = 0;
			int iSquareBracketCount = 0;
			StringBuilder sRead = new StringBuilder();
			int i;

			for (i = 0; i < p_sValue.Length; i++)
			{
				// Digits inside round or square brackets are skipped, so "R(5)100" yields 100.
				if (char.IsDigit(p_sValue[i]))
				{
					if ((iBracketCount == 0) && (iSquareBracketCount == 0))
					{
						sRead.Append(p_sValue[i]);
						if (!bIsWriting) { bIsWriting = true; }
					}
				}
				else
				{
					if (p_sValue[i] == '(') { iBracketCount++; }
					if (p_sValue[i] == '[') { iSquareBracketCount++; }
					if ((p_sValue[i] == ')') && (iBracketCount > 0)) { iBracketCount--; }
					if ((p_sValue[i] == ']') && (iSquareBracketCount > 0)) { iSquareBracketCount--; }
					// A space or '[' after digits ends the scan and keeps the current run, so "R12
					// 34" yields 12. Any other non-digit clears the run, so "R12+3" yields 3.
					if (bIsWriting && ((p_sValue[i] == ' ') || (p_sValue[i] == '[')))
					{
						break;
					}
					else
					{
						if (sRead.Length > 0) { sRead.Remove(0, sRead.Length); }
					}
				}
			}

			Int32 iValue;

			// Empty input, input with no digits outside brackets, or a run too large for Int32 all
			// give -1.
			if (sRead.Length > 0 && Int32.TryParse(sRead.ToString(), out iValue))
			{
				return iValue;
			}
			else
			{
				return -1;
			}
		}

		#region IComparable Members
		/// <summary>
		/// IComparable compares to object.
		/// </summary>
		/// <param name="obj"> another ExpressionObject.</param>
		/// <returns>The difference of both values: 0 equal, positive larger, negative smaller.</returns>
		public int CompareTo(object obj)
		{
			// Both sides are reduced with GetValue on ToString(), so obj may be any object whose
			// text holds a number. Expressions without one sort as -1.
			return GetValue(this.ToString()) - GetValue(obj.ToString());
		}

		#endregion
	}
	#endregion

	#region HelperStructs
	public struct stOverride
	{
		public bool EditAddress;
		public string AddressRange;
		public bool EditType;
		public string AcceptedTypes;
		public bool EditInit;
		public string InitRange;
		public bool EditComment;
		public bool EditScope;
		public bool EditName;
		public bool EditTags;

		/// <summary>
		/// Clears six of the Edit flags. It leaves EditTags, AddressRange, AcceptedTypes and
		/// InitRange as they were.
		/// </summary>
		public void Init()
		{
			EditAddress = false;
			EditType = false;
			EditInit = false;
			EditComment = false;
			EditScope = false;
			EditName = false;
		}
	}
	#endregion HelperStructs
}
