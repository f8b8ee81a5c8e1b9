using System;
using System.Text;
using System.Text.RegularExpressions;

namespace ElveRo.PG5.SymbolDB
{
	/// <summary>
	/// EvaluatorItems are used to evaluate special numeric user functions
	/// </summary>
	public class EvaluatorItem
	{
		/// <summary>
		/// Datatype of the result
		/// </summary>
		public Type ReturnType;
		/// <summary>
		/// Name of the evaluator function
		/// </summary>
		public String Name;
		/// <summary>
		/// Expression of the funcition
		/// </summary>
		public String Expression;
		/// <summary>
		/// Construct new EvaluatorItem
		/// </summary>
		/// <param name="returnType">Datatype of the result</param>
		/// <param name="expression">Expression of the funcition</param>
		/// <param name="name">Name of the evaluator function</param>
		public EvaluatorItem(Type returnType, String expression, String name)
		{
			ReturnType = returnType;
			Expression = expression;
			Name = name;
		}
	}

	#region Search/Replace classes

  /// <summary>
  /// Simple search/replace class using wildcards for search and replace
  /// </summary>
  public class SearchClass
  {
	  #region private attributes

    private String sSearchString;
    private String sSearchReplace;
    private bool IgnoreCase;
		private bool WholeWord;

    private Regex sChecker;

	  #endregion


		#region public members
		/// <summary>
    /// Constructor
    /// </summary>
    /// <param name="sSearch">Search pattern</param>
    /// <param name="sReplace">Replace pattern</param>
    /// <param name="bIgnoreCase">should the pattern be matches case sensitive?</param>
    /// <param name="bWholeWord">should the pattern match whole words only?</param>
    public SearchClass(String sSearch, String sReplace, bool bIgnoreCase, bool bWholeWord)
    {
      sSearchString = sSearch;
      sSearchReplace = sReplace;
      IgnoreCase = bIgnoreCase;
			WholeWord = bWholeWord;

      // GetRegex reads IgnoreCase and WholeWord, so both must be set before this call.
      sChecker = GetRegex(sSearch);
    }

    /// <summary>
    /// Check if the class matches the text
    /// </summary>
    /// <param name="sText">Text to check</param>
    /// <returns>if true, the text matches</returns>
    public bool CheckStr(String sText)
    {
      // The pattern is not anchored, so a match anywhere in sText counts; WholeWord only adds word
      // boundaries at its ends.
      return sChecker.IsMatch(sText);
    }

    /// <summary>
    /// Replace the string sText
    /// </summary>
    /// <param name="sText">text to replace if the SearchClass matches</param>
    /// <returns>The replaced string</returns>
    public String ReplaceString(String sText)
    {
      return sChecker.Replace(sText, GenerateText);
    }

		/// <summary>
		/// Test method
		/// </summary>
		public void Test()
		{
			String sSearch = "Sima(*)";
			String sReplace = "Symbol";

			sSearchString = sSearch;
			sSearchReplace = sReplace;
			
			Regex ch = GetRegex(sSearch);
			const String sText = "Sima1,Sima2,sima3";

			ch.Matches(sText);
			ch.Replace(sText, GenerateText);
		}
	
		#endregion
		#region static members
	  
		#region Regular Expression methods

		/// <summary>
		/// Replace the digit placeholders of an expression with a value
		/// </summary>
		/// <param name="sReplace">Expression to change</param>
		/// <param name="iValue">Value to insert</param>
		/// <param name="digits">Number of digits given by the '#' placeholders</param>
		/// <returns>new strings (sReplace where all $ values are replaced)</returns>
		public static string ReplaceNumeric(String sReplace, int iValue, out int digits)
		{
			// Every '$' and every run of '#' becomes iValue. digits gets the length of the last
			// '#' run, or 0 if there is none. Example: "##+1" with 7 gives "7+1" and digits 2.
			StringBuilder sTemp = new StringBuilder();

			int iDigitCount = 0;
			digits = 0;

			iDigitCount = 0;

			for (int i = 0; i < sReplace.Length; i++)
			{
				if (sReplace[i] == '#')
				{
					iDigitCount++;
				}
				else
				{
					if (sReplace[i] == '$')
					{
						sTemp.Append(iValue.ToString());
					}
					else
					{
						if (iDigitCount > 0)
						{
							digits = iDigitCount;
							iDigitCount = 0;
							sTemp.Append(iValue.ToString());
						}
						sTemp.Append(sReplace[i]);
					}
				}
			}
			if (iDigitCount > 0)
			{
				digits = iDigitCount;
				iDigitCount = 0;
				sTemp.Append(iValue.ToString());
			}

			return sTemp.ToString();
		}

		/// <summary>
		/// Replace a part of the pattern with a new string
		/// </summary>
		/// <param name="sReplace">Original pattern</param>
		/// <param name="index">Index of part to replace</param>
		/// <param name="sValue">new value</param>
		/// <returns>new pattern</returns>
		public static String ReplacePart(String sReplace, int index, String sValue)
		{
			int iFirst;
			int iLast;

			StringBuilder sTemp = new StringBuilder();

			if (FindPart(sReplace, index, out iFirst, out iLast))
			{
				sTemp.Append(sReplace.Substring(0, iFirst));
				sTemp.Append(sValue);

				// Always true once found. Substring(Length) yields an empty string, so a part at
				// the end of the pattern needs no special case.
				if (iLast < sReplace.Length)
				{
					sTemp.Append(sReplace.Substring(iLast + 1));
				}
				return sTemp.ToString();
			}
			return sReplace;
		}

		/// <summary>
		/// Find the location of a part in a pattern
		/// </summary>
		/// <param name="sReplace">Pattern</param>
		/// <param name="index">Index of the part (1 for the first)</param>
		/// <param name="iFirst">Position of the first character of the part</param>
		/// <param name="iLast">Position of the last character of the part</param>
		/// <returns>true if the part was found</returns>
		public static bool FindPart(String sReplace, int index, out int iFirst, out int iLast)
		{
			int iIndex = 0;
			int iBeginExpression = 0;

			iFirst = iLast = 0;
			for (int i = 0; i < sReplace.Length; i++)
			{
				// First scan: only top-level parentheses are numbered, from 1. Nested ones only
				// change the depth, so the matching ')' is found.
				if (sReplace[i] == '(')
				{
					if (iBeginExpression == 0)
					{
						iIndex++;
						if (iIndex == index)
						{
							iFirst = i;
						}
					}
					iBeginExpression++;
				}
				else
				{
					if (sReplace[i] == ')')
					{
						iBeginExpression--;
						if (iBeginExpression == 0 && iIndex == index)
						{
							iLast = i;
							return true;
						}
					}
				}
			}
			// This scan keeps the count from the group scan, so wildcards are numbered after all
			// parenthesised groups. '*', '?' and '$' are one-character parts; a run of '#' is one
			// part, closed by the next other character.
			for (int i = 0; i < sReplace.Length; i++)
			{
				if (sReplace[i] != '#' && iBeginExpression == 1)
				{
					iIndex++;
					if (iIndex == index)
					{
						iLast=i-1;
						return true;
					}
					iBeginExpression = 0;
				}
				if (sReplace[i] == '*' || sReplace[i] == '?' || sReplace[i] == '$')
				{
					
					iIndex++;
					if (iIndex == index)
					{
						iFirst = i;
						iLast = i;
						return true;
					}
				}
				else if (sReplace[i] == '#')
				{
					if (iBeginExpression == 0)
					{
						iFirst=i;
						iBeginExpression = 1;
					}
				}
			}
			if (iBeginExpression == 1)
			{
				iIndex++;
				if (iIndex == index)
				{
					iLast=sReplace.Length-1;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Retrun the contents of the expression
		/// </summary>
		/// <param name="sReplace">expression (group)</param>
		/// <param name="index">index to expression</param>
		/// <returns>contents of the expression, empty if not found</returns>
		public static string GetExpressionPart(String sReplace, int index)
		{
			int iFirst;
			int iLast;

			if (FindPart(sReplace, index, out iFirst, out iLast))
			{
				// A group is returned without its parentheses, e.g. "(##+10)" gives "##+10"; a
				// wildcard part returns its own characters.
				if (sReplace[iFirst] == '(')
				{
					return sReplace.Substring(iFirst + 1, iLast - iFirst - 1);
				}
				else
				{
					return sReplace.Substring(iFirst, iLast - iFirst + 1);
				}
			}
			return "";
		}

		/// <summary>
		/// Callback to generate new string for a matching pattern
		/// </summary>
		/// <param name="m">Match to replace</param>
		/// <returns>replacement text</returns>
    public String GenerateText(Match m)
    {
			String sNewGroup;
			String sTest = m.ToString();
			int i;

			int iDigitCount = 1;
			String sReplace = sSearchReplace;

			for (int j = 1; j < m.Groups.Count; j++)
			{
				sNewGroup = m.Groups[j].ToString();
				// Only groups that parse as int are recomputed; any other captured text replaces
				// the part unchanged.
				if (int.TryParse(sNewGroup, out i))
				{
					String expr = GetExpressionPart(sSearchReplace, j);

					// Example: replace pattern "Symbol(##+10)" and captured "5" give expression
					// "5+10" with two digits. A result of 7 then prints as "07".
					expr = ReplaceNumeric(expr, i, out iDigitCount);
					i = Evaluator.EvaluateToInteger(expr);

					StringBuilder sFormat = new StringBuilder();

					// Without '#' in the expression digits stays 0, so the format is empty and the
					// number is printed unpadded.
					while (iDigitCount-- > 0)
					{
						sFormat.Append("0");
					}
					sNewGroup = i.ToString(sFormat.ToString());
				}
				// Always part 1: each pass replaces the first part still left in sReplace, so the
				// next group becomes part 1. The expression, however, is read from the unchanged
				// sSearchReplace at index j.
				sReplace = ReplacePart(sReplace, 1, sNewGroup);
			}
			return sReplace;
    }

		/// <summary>
		/// Generate a pattern out of the wildcard
		/// </summary>
		/// <param name="wildcard">wildcard value</param>
		/// <returns>the internally used regex class</returns>
    private Regex GetRegex(String wildcard)
    {
      // '?' is one character, '*' a lazy run, '$' a captured digit run, and n '#' exactly n
      // captured digits. Other characters are copied unescaped, so parentheses form regex groups.
      // Example: "Sima$" becomes "Sima([0-9]+)".
      StringBuilder sPattern = new StringBuilder();

			if (WholeWord)
			{
				sPattern.Append("\\b");
			}

      int iDigit = 0;

      for (int i = 0; i < wildcard.Length; i++)
      {
        // A '#' run is closed by the next other character or by the end of the wildcard.
        if (wildcard[i] != '#' && iDigit > 0)
        {
          sPattern.Append("([0-9]{" + iDigit.ToString() + "})");
          iDigit = 0;
        }
        if (wildcard[i] == '.')
        {
          sPattern.Append(@"\.");
        }
        else
        {
          if (wildcard[i] == '?')
          {
            sPattern.Append(".");
          }
          else
          {
            if (wildcard[i] == '*')
            {
              sPattern.Append(".*?");
            }
            else
            {
							if (wildcard[i] == '$')
							{
								sPattern.Append("([0-9]+)");
							}
							else
							{
								if (wildcard[i] == '#')
								{
									iDigit++;
								}
								else
								{
									sPattern.Append(wildcard[i]);
								}
							}
            }
          }
        }
      }
			if (iDigit > 0)
			{
				sPattern.Append("([0-9]{" + iDigit.ToString() + "})");
			}

			if (WholeWord)
			{
				sPattern.Append("\\b");
			}

      return new Regex(sPattern.ToString(), RegexOptions.Compiled | (IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
    }

		#endregion
	 
	  #endregion
  }
	#endregion
}
