/*
 * Edits SEOptions through the property descriptors of its Properties object, as a property grid
 * would, finding each row by its display name. The Yes/No strings set there map onto boolean
 * options, which SaveOptions writes to SEOptionFile and LoadOptions reads into another database.
 */
using System.ComponentModel;
using System.IO;
using ElveRo.PG5.SymbolDB;
using ElveRo.PG5.SymbolManager;
using Xunit;

namespace ElveRo.PG5.SymbolDB.Tests
{
	public class SEOptionsTests
	{
		private static PropertyDescriptor Row(SEOptions options, string name)
		{
			return TypeDescriptor.GetProperties(options.Properties)[name];
		}

		[Fact]
		public void OptionsEditedInTheGridAreSavedAndLoaded()
		{
			SymbolDataBase db = new SymbolDataBase();
			db.Init(true);
			db.LoadOptions();
			SEOptions options = db.Options;
			PropertyDescriptor rename = Row(options, "Rename dialog");

			Assert.Equal(new object[] { "Yes", "No" }, new System.Collections.ArrayList(rename.Converter.GetStandardValues(null)).ToArray());
			rename.SetValue(options.Properties, "Yes");
			Row(options, "Insert").SetValue(options.Properties, "Symbol");
			db.SaveOptions();

			Assert.True(File.Exists(SEOptions.SEOptionFile));
			SymbolDataBase other = new SymbolDataBase();
			other.Init(true);
			other.LoadOptions();
			Assert.True(other.Options.DisplayRenameDialog);
			Assert.True(other.Options.InsertCreateSymbol);
			Assert.Equal("Yes", Row(other.Options, "Rename dialog").GetValue(other.Options.Properties));
			// Sets the rename dialog back to No and saves, so the option file does not keep Yes.
			rename.SetValue(options.Properties, "No");
			db.SaveOptions();
		}

		[Fact]
		public void ModifiedFollowsARealChangeOnly()
		{
			SEOptions options = new SEOptions();
			PropertyDescriptor after = Row(options, "Insert after");

			// No matches the default, so Modified stays false; only Yes changes the value.
			after.SetValue(options.Properties, "No");
			Assert.False(options.Modified);
			after.SetValue(options.Properties, "Yes");
			Assert.True(options.Modified);
			Assert.True(options.InsertAfter);
		}

		[Fact]
		public void ValidateChecksTheGroupNameFirstAndGivesTheMessage()
		{
			SymbolDataBase db = new SymbolDataBase();
			db.Init(true);
			db.LoadOptions();
			SEOptions options = db.Options;
			string error;

			options.DefaultSymbolName = "Sym A";
			options.DefaultGroupName = "9G";
			// Both names are invalid and the error names the group first. Once the group is fixed,
			// the symbol name is reported.
			Assert.False(options.Validate(out error));
			Assert.Contains("9G", error);
			options.DefaultGroupName = "Group";
			Assert.False(options.Validate(out error));
			Assert.Contains("Sym A", error);
			options.DefaultSymbolName = "Pump";
			Assert.True(options.Validate(out error));
			Assert.Equal("", error);
		}
	}
}
