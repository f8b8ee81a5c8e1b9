using System;

namespace ElveRo.PG5.Build
{
	/// <summary>
	/// Token kinds of the Scanner. Names that stand for the same kind share its value, so each
	/// caller can use its own vocabulary.
	/// </summary>
	public enum ScannerToken
	{
		TOK_EOF, EndToken = TOK_EOF, EOL = TOK_EOF,
		TOK_SYMBOL, IdentifierToken = TOK_SYMBOL, NAME = TOK_SYMBOL,
		TOK_INT_NUMBER, NUMBER = TOK_INT_NUMBER,
		TOK_HEX_NUMBER,
		TOK_BIN_NUMBER,
		TOK_FLOAT_NUMBER,
		TOK_LBRACKET, INDXSTART = TOK_LBRACKET,
		TOK_RBRACKET, INDXEND = TOK_RBRACKET,
		TOK_OPEN_BRACE,
		TOK_CLOSE_BRACE,
		TOK_MULTIPLY,
		TOK_DIVIDE,
		TOK_PLUS, INDXOP = TOK_PLUS,
		COMMA,
		TOK_STRING,
		TOK_OTHER,
		ERROR
	}

	/// <summary>
	/// Tokenizer of symbol lines and expressions. Identifiers may hold dots and start with one
	/// ("Plant.Motor", ".Motor"). Blanks are skipped before a token; the text of a token that is
	/// not an identifier also holds the blanks around it, so joining the token texts gives the
	/// expression back.
	/// </summary>
	public class Scanner
	{
		private string m_sText = "";
		private int m_iPos;
		private int m_iStart;
		private string m_sToken;

		/// <summary> Offset of the current token in the scanned text. </summary>
		public int StartIndex
		{
			get { return m_iStart; }
		}

		public void StartStringScan(string p_sText)
		{
			m_sText = p_sText ?? "";
			m_iPos = 0;
			m_iStart = 0;
			m_sToken = null;
		}

		public void GetTokenString(ref string p_sToken)
		{
			p_sToken = m_sToken;
		}

		private static bool IsIdentStart(char c)
		{
			return Char.IsLetter(c) || c == '_';
		}

		private static bool IsIdentPart(char c)
		{
			return Char.IsLetterOrDigit(c) || c == '_' || c == '.';
		}

		private int SkipBlanks(int i)
		{
			while (i < m_sText.Length && Char.IsWhiteSpace(m_sText[i]))
				i++;
			return i;
		}

		public ScannerToken NextToken()
		{
			int iBlank = m_iPos;
			int i = m_iStart = SkipBlanks(m_iPos);
			if (i >= m_sText.Length)
			{
				m_sToken = m_sText.Substring(iBlank);
				m_iPos = i;
				return ScannerToken.TOK_EOF;
			}
			char c = m_sText[i];
			ScannerToken token;
			if (IsIdentStart(c) || (c == '.' && i + 1 < m_sText.Length && IsIdentStart(m_sText[i + 1])))
			{
				while (++i < m_sText.Length && IsIdentPart(m_sText[i])) { }
				m_sToken = m_sText.Substring(m_iStart, i - m_iStart);
				m_iPos = i;
				return ScannerToken.TOK_SYMBOL;
			}
			if (Char.IsDigit(c))
			{
				token = ScanNumber(ref i);
			}
			else if (c == '\'' || c == '"')
			{
				int iEnd = m_sText.IndexOf(c, i + 1);
				token = iEnd < 0 ? ScannerToken.ERROR : ScannerToken.TOK_STRING;
				i = iEnd < 0 ? m_sText.Length : iEnd + 1;
			}
			else
			{
				i++;
				switch (c)
				{
					case '[': token = ScannerToken.TOK_LBRACKET; break;
					case ']': token = ScannerToken.TOK_RBRACKET; break;
					case '{': token = ScannerToken.TOK_OPEN_BRACE; break;
					case '}': token = ScannerToken.TOK_CLOSE_BRACE; break;
					case '*': token = ScannerToken.TOK_MULTIPLY; break;
					case '/': token = ScannerToken.TOK_DIVIDE; break;
					case '+': token = ScannerToken.TOK_PLUS; break;
					case ',': token = ScannerToken.COMMA; break;
					default: token = ScannerToken.TOK_OTHER; break;
				}
			}
			m_iPos = SkipBlanks(i);
			m_sToken = m_sText.Substring(iBlank, m_iPos - iBlank);
			return token;
		}

		/// <summary>
		/// Decimal, hexadecimal (0x1F), binary (0b101) or float (1.5, 2e3) number.
		/// </summary>
		private ScannerToken ScanNumber(ref int i)
		{
			string s = m_sText;
			if (s[i] == '0' && i + 2 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X') && Uri.IsHexDigit(s[i + 2]))
			{
				for (i += 2; i < s.Length && Uri.IsHexDigit(s[i]); i++) { }
				return ScannerToken.TOK_HEX_NUMBER;
			}
			if (s[i] == '0' && i + 2 < s.Length && (s[i + 1] == 'b' || s[i + 1] == 'B') && (s[i + 2] == '0' || s[i + 2] == '1'))
			{
				for (i += 2; i < s.Length && (s[i] == '0' || s[i] == '1'); i++) { }
				return ScannerToken.TOK_BIN_NUMBER;
			}
			ScannerToken token = ScannerToken.TOK_INT_NUMBER;
			while (i < s.Length && Char.IsDigit(s[i]))
				i++;
			if (i + 1 < s.Length && s[i] == '.' && Char.IsDigit(s[i + 1]))
			{
				token = ScannerToken.TOK_FLOAT_NUMBER;
				for (i++; i < s.Length && Char.IsDigit(s[i]); i++) { }
			}
			if (i + 1 < s.Length && (s[i] == 'e' || s[i] == 'E') && (Char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
			{
				token = ScannerToken.TOK_FLOAT_NUMBER;
				for (i += 2; i < s.Length && Char.IsDigit(s[i]); i++) { }
			}
			return token;
		}
	}
}
