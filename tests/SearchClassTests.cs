/*
 * Checks SearchClass patterns: $ in the search text matches a number, ## a run of exactly two
 * digits, and a parenthesised term in the replacement is computed from the matched numbers.
 */
using ElveRo.PG5.SymbolDB;
using Xunit;

namespace ElveRo.PG5.SymbolDB.Tests
{
	public class SearchClassTests
	{
		[Fact]
		public void ReplacesNumberedNamesWithComputedNumbers()
		{
			SearchClass search = new SearchClass("Sima$", "Symbol(##+10)", false, false);

			Assert.True(search.CheckStr("Sima2"));
			// Case counts here, so sima3 is left as it is, while 1+10 and 2+10 give 11 and 12.
			Assert.Equal("Symbol11,Symbol12,sima3", search.ReplaceString("Sima1,Sima2,sima3"));
		}

		[Fact]
		public void NestedParenthesesBeforeAPartOnlyChangeTheDepth()
		{
			SearchClass search = new SearchClass("A$B$", "((#*2))_($)", false, false);

			// # takes the first number, 3*2 = 6, and $ the second, 5. The extra parentheses only
			// change the nesting depth.
			Assert.Equal("6_5", search.ReplaceString("A3B5"));
		}

		[Fact]
		public void IgnoreCaseMatchesOtherCase()
		{
			SearchClass search = new SearchClass("Sima$", "Symbol(##+10)", true, false);

			Assert.Equal("Symbol11,Symbol12,Symbol13", search.ReplaceString("Sima1,Sima2,sima3"));
		}

		[Fact]
		public void DigitRunIsMatchedWhereItStandsAndPadsTheResult()
		{
			SearchClass search = new SearchClass("Sym##.x", "New(##-10).y", false, false);

			Assert.True(search.CheckStr("Sym15.x"));
			Assert.False(search.CheckStr("Sym.15x"));
			Assert.False(search.CheckStr("Sym5.x"));
			// Only two digits in that place match, and 15-10 = 5 is padded to two digits as 05.
			Assert.Equal("New05.y", search.ReplaceString("Sym15.x"));
		}

		[Fact]
		public void DigitRunIsOnePartWhateverFollowsIt()
		{
			// In both cases the digit run 05 and the trailing number 7 are separate parts,
			// whatever literal text stands between them.
			Assert.Equal("P05ab7", new SearchClass("M##x$", "P##ab$", false, false).ReplaceString("M05x7"));
			Assert.Equal("P057", new SearchClass("M##_$", "P##$", false, false).ReplaceString("M05_7"));
		}

		[Fact]
		public void WholeWordMatchesOnlyWholeWords()
		{
			SearchClass search = new SearchClass("Sym$", "Q($)", false, true);

			// xSym2 is inside a word, so only Sym1 is replaced.
			Assert.Equal("Q1 xSym2", search.ReplaceString("Sym1 xSym2"));
			Assert.False(search.CheckStr("MySym1"));
		}

		[Fact]
		public void TextWithoutMatchStaysUnchanged()
		{
			SearchClass search = new SearchClass("Sima$", "Symbol($)", false, false);

			Assert.False(search.CheckStr("Motor"));
			Assert.Equal("Motor", search.ReplaceString("Motor"));
		}
	}
}
