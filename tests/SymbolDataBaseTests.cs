/*
 * Exercises the symbol database through xunit facts, each building fresh databases from
 * semicolon-separated text lines and asserting on their tables, selected text and error rows. Most
 * facts load through Load, which fixes an owner path under the temp directory and parses with the
 * five-field Format. Open asserts that the parser accepts the format and that every line inserts,
 * then marks loading done. Set, Row and Errors read the underlying Symbols dataset so facts can
 * check rows and error IDs directly. Facts share no state.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using ElveRo.PG5.Remotable;
using ElveRo.PG5.SymbolDB;
using Xunit;

namespace ElveRo.PG5.SymbolDB.Tests
{
	public class SymbolDataBaseTests
	{
		/// <summary>
		/// Fields are full name, type, expression, scope ID and comment, separated by ';' and
		/// ending in CRLF, which is why Open appends "\r\n" to each line.
		/// </summary>
		private const string Format = "{FullName};{Type};{Expression};{ScopeID};{Comment}\r\n";

		/// <summary>
		/// Every loaded database gets the same owner, mod1.src; the facts that need two distinct
		/// files move one of them to mod2.src afterwards with SetOwner.
		/// </summary>
		private static SymbolDataBase Load(params string[] lines)
		{
			return Open(Path.Combine(Path.GetTempPath(), "proj", "dev", "mod1.src"), false, lines);
		}

		/// <summary>
		/// A database of a file, loaded from the lines as the editor does it; with bServer it is
		/// connected to the message server.
		/// </summary>
		internal static SymbolDataBase Open(string owner, bool bServer, params string[] lines)
		{
			SymbolDataBase db = new SymbolDataBase();
			db.Init(true);
			db.SetOwner(owner, false);
			if (bServer)
			{
				db.SetCommObject(new RemoteClass(db));
			}
			// A return of 0 means the format was accepted; a rejected format gives a negative
			// code, as InsertBuilds... shows, so the test stops here instead of inserting with no
			// parser.
			Assert.Equal(0, db.SetSymbolParser(Format));
			foreach (string line in lines)
			{
				// Insert counts as successful only above 0; the line is the assertion message, so
				// a failing input is named in the test output.
				Assert.True(db.Insert(line + "\r\n") > 0, line);
			}
			// SetInitialized comes after all inserts; the fact that inserts without Open calls it
			// itself before EvaluateIndex.
			db.SetInitialized();
			return db;
		}

		private static Symbols Set(SymbolDataBase db)
		{
			return (Symbols)db.GetDataSet();
		}

		private static DataRow Row(SymbolDataBase db, string fullName)
		{
			// Indexing [0] throws when no row matches, so pass only existing names; with duplicate
			// names, as in the "Twice" rows, the first match is used.
			return Set(db).SymbolTable.Select("FullName = '" + fullName + "'")[0];
		}

		private static List<int> Errors(SymbolDataBase db, string fullName)
		{
			List<int> ids = new List<int>();
			// The error rows are matched by the one row's ID, so errors on other rows with the
			// same name are not collected.
			foreach (DataRow dr in Set(db).SymbolErrorTable.Select("SymbolID = " + Row(db, fullName)["ID"]))
			{
				ids.Add((int)dr["ErrorID"]);
			}
			return ids;
		}

		[Fact]
		public void DefaultParserReadsLinesAndKnowsEverySpellingOfTheBuiltInTypes()
		{
			SymbolDataBase db = new SymbolDataBase();
			db.Init(true);

			// Without SetSymbolParser the default parser takes these six-field lines.
			Assert.True(db.Insert("Speed;FLOAT R;100;;0;speed\r\n") > 0);
			Assert.True(db.Insert("Level;DBRAM;10;;0;level\r\n") > 0);

			// Both spellings are normalised: "FLOAT R" reads back as "R FLOAT" and "DBRAM" as "DB
			// RAM".
			Assert.Equal("R FLOAT", db.SymbolTypeFromID((int)Row(db, "Speed")["ID"]));
			Assert.Equal("DB RAM", db.SymbolTypeFromID((int)Row(db, "Level")["ID"]));
		}

		[Fact]
		public void InsertBuildsTheGroupChainAndRejectsLinesAndFormatsThatDoNotFit()
		{
			SymbolDataBase db = Load("Plant.Line1.Motor;F;10;0;motor");

			// The dotted name yields the groups "Plant" and "Plant.Line1", listed space-separated,
			// while Name keeps only the last part.
			Assert.Equal("Plant Plant.Line1", db.GetGroupList());
			Assert.Equal("Motor", Row(db, "Plant.Line1.Motor")["Name"]);
			// A line with no ';' inserts nothing and returns 0.
			Assert.Equal(0, db.Insert("no separators\r\n"));
			// Adjacent fields without a separator give a negative code, which GetErrorDesc turns
			// into text; an unknown field name is also rejected.
			int code = db.SetSymbolParser("{FullName}{Type}");
			Assert.True(code < 0);
			Assert.Equal("Missing separator", db.GetErrorDesc(code));
			Assert.True(db.SetSymbolParser("{FullName};{Nothing};") < 0);
		}

		[Fact]
		public void DefaultValuesAndIndexPlaceholdersAreFilledInAndClearEmpties()
		{
			SymbolDataBase db = new SymbolDataBase();
			db.Init(true);
			db.SetSymbolParser(Format);
			db.SetDefaultValue("Comment=default");

			db.Insert("Sig_#;F;{10+#};0;x\r\n");
			db.SetInitialized();
			// Each '#' becomes 3, so "Sig_#" gives Sig_3 and "{10+#}" evaluates 10+3 to 13; the
			// comment reads "default", not the "x" of the line.
			db.EvaluateIndex(3);

			Assert.Equal("Sig_3;13;default\n", db.Select("", "", "{FullName};{Expression};{Comment}\n"));
			db.Clear();
			Assert.Equal(0, db.GetSymbolCount());
		}

		[Fact]
		public void CommentWithPriorityAddsThePriorityTag()
		{
			SymbolDataBase db = new SymbolDataBase();
			db.Init(true);
			// The sixth field takes a tag list, and SetCreateTag(true) lets inserts create tags
			// that don't exist yet.
			db.SetSymbolParser("{FullName};{Type};{Expression};{ScopeID};{Comment};{Tags}\r\n");
			db.SetCreateTag(true);

			// The "(3)" comment prefix adds a Prio3 tag linked to the new ID, appended after the
			// listed Safety tag, giving "Safety,Prio3".
			int id = db.Insert("Pump;F;10;0;(3) pump;Safety\r\n");
			db.Insert("Valve;F;11;0;(2) valve;\r\n");

			DataRow tag = Set(db).TagTable.Select("Name = 'Prio3'")[0];
			Assert.Single(Set(db).TagListTable.Select("SymbolID = " + id + " AND TagID = " + tag["ID"]));
			Assert.Equal("Safety,Prio3", Row(db, "Pump")["Tags"]);
			// Valve has an empty tag field, yet its "(2)" prefix still gives it Prio2, which the
			// LIKE filter finds.
			Assert.Equal("Valve\n", db.Select("Tags LIKE '%Prio2%'", "", "{FullName}\n"));
		}

		[Fact]
		public void SelectSortsExpressionsAsNumbersAndFormatsEachRow()
		{
			SymbolDataBase db = Load("A;R;100;0;a", "B;R;20;0;b", "C;R;3;0;c");

			// Sorting by Expression gives 3, 20, 100, a numeric order; a text sort would give 100,
			// 20, 3.
			Assert.Equal("C=3\nB=20\nA=100\n", db.Select("", "Expression", "{FullName}={Expression}\n"));
			Assert.Equal(3, db.GetSymbolCount());
		}

		[Fact]
		public void DeleteMarksAndCompactRemoves()
		{
			SymbolDataBase db = Load("A;R;100;0;a");
			// The fourth argument lands in InitValue, which the Select below reads back as 5.
			int id = db.AddSymbol("B", "R", "101", "5", "b", 0, -1, false);

			// Update returns 0 on success; the expression "102[4]" reads back with a space as "102
			// [4]".
			Assert.Equal(0, db.Update("FullName = 'B'", "Comment=changed;Expression=102[4]"));
			Assert.Equal("B;102 [4];5;changed\n", db.Select("ID = " + id, "", "{FullName};{Expression};{InitValue};{Comment}\n"));
			// Delete only marks the row: the count drops to 1 while the table still holds 2 rows,
			// until Compact removes the marked one.
			db.Delete("FullName = 'A'");
			Assert.Equal(1, db.GetSymbolCount());
			Assert.Equal(2, Set(db).SymbolTable.Rows.Count);
			db.Compact();
			Assert.Equal(1, Set(db).SymbolTable.Rows.Count);
		}

		[Fact]
		public void UpdateThatDeletesOrHidesClearsTheErrorsButAReferencedSymbolIsStillUsed()
		{
			SymbolDataBase db = Load("Used;R;1;0;u", "4bad;R;4;0;bad name");
			Assert.True(db.AddReference("SymbolID=" + Row(db, "Used")["ID"] + ";Usage=1") > 0);

			// Used still carries 6014 after being marked deleted, since a reference points at it,
			// while hiding 4bad clears its name error.
			db.Update("FullName = 'Used'", "Deleted=1");
			db.Update("FullName = '4bad'", "Hidden=1");

			Assert.Equal(new List<int> { 6014 }, Errors(db, "Used"));
			Assert.Empty(Errors(db, "4bad"));
		}

		[Fact]
		public void EmptyGroupsAreDeletedUpTheChainAndGroupItemsCanBeAddedAndRead()
		{
			SymbolDataBase db = Load("Plant.Motor;F;10;0;motor");
			// This creates the chain Plant, Plant.Line1 and Plant.Line1.Cell; DeleteEmptyGroup
			// removes Cell and the then empty Line1, and stops at Plant, which still holds Motor.
			db.AddGroup("Plant.Line1.Cell", "", "", -1, false);

			Assert.True(db.DeleteEmptyGroup("Plant.Line1.Cell"));
			Assert.Equal("Plant", Assert.Single(Set(db).GroupTable.Select("Deleted = 0"))["FullName"]);
			int id = db.AddGroupItem("Name=Extra;Description=x");
			Assert.True(id > 0);
			Assert.Equal(0, db.SetGroupItem("ID = " + id, "Description=y"));
			// GetGroupItems returns tab-separated columns, so the new description shows as
			// "\ty\t".
			Assert.Contains("\ty\t", db.GetGroupItems("ID = " + id, ""));
			// Deleting Plant's last symbol with its group leaves no undeleted Plant row.
			Assert.Equal(0, db.DeleteSymbolWithGroup("FullName = 'Plant.Motor'"));
			Assert.Equal("", db.GetGroupItems("Deleted = 0 AND Name = 'Plant'", ""));
			int area1 = Set(db).AddGroupTo("Area1", -1, true);
			// The same name "Cell" is accepted under two different parents, Area1 and Area2.
			Assert.True(Set(db).AddGroupTo("Cell", area1, true) > 0);
			Assert.True(Set(db).AddGroupTo("Cell", Set(db).AddGroupTo("Area2", -1, true), true) > 0);
		}

		[Fact]
		public void TagsTextFollowsTheTagLinks()
		{
			SymbolDataBase db = Load("Pump;F;10;0;pump");
			int id = (int)Row(db, "Pump")["ID"];

			// AddTag returns the tag ID; the Tags column follows the links in the order added,
			// joined by commas, and RemoveSymbolTags empties it.
			db.AddSymbolToTagGroup(id, db.AddTag("Safety", "", false));
			db.AddSymbolToTagGroup(id, db.AddTag("Water", "", false));
			Assert.Equal("Safety,Water", Row(db, "Pump")["Tags"]);
			db.RemoveSymbolTags(id);
			Assert.Equal("", Row(db, "Pump")["Tags"]);
		}

		[Fact]
		public void DBItemsTemplatesUserTypesAndParametersAreAddedFromTheirItemText()
		{
			SymbolDataBase db = Load("Data;DB;4000;0;data", "Block;FB;10;0;block");
			int data = (int)Row(db, "Data")["ID"];
			int block = (int)Row(db, "Block")["ID"];

			Assert.True(db.AddDBElement(data, "e1", 0, "INT", "5", "first") > 0);
			Assert.True(db.AddDBItem("SymbolID=" + data + ";Name=e2;Index=1;InitValue=7") > 0);
			// An item for the unknown symbol 999 is refused with a negative result.
			Assert.True(db.AddDBItem("SymbolID=999;Name=e3") < 0);
			Assert.Equal(0, db.SetDBItem("Name = 'e2'", "InitValue=8"));
			// The row reads name e2, index 1, an empty column and init value 8, the value
			// SetDBItem replaced.
			Assert.Contains("\te2\t1\t\t8\t", db.GetDBItems("", "Index"));
			db.DeleteDBItem("Name = 'e1'");
			Assert.DoesNotContain("e1", db.GetDBItems("", ""));
			int template = db.AddDBTemplate("Valve", "a template");
			Assert.True(db.AddTemplateElement("TemplateID=" + template + ";Name=open;Index=0") > 0);
			Assert.True(db.AddUserType("Name=UT;TypeString=UT;Description=user") > 0);
			Assert.True(db.AddBlockParameter("BlockID=" + block + ";Name=p;Index=0") > 0);
			Assert.True(db.AddBlockParameter(block, "q", 1, "INT", "0", "") > 0);
			Assert.Contains("\tUT\tUT\tuser\n", db.GetUserType("UserType = true", ""));
			// Rows end in '\n', so Split yields one extra empty element, hence the -1: two rows,
			// Data and Block.
			Assert.Equal(2, db.BlockSelect("IsBlock = 1 OR Type = 'DB'", "ID").Split('\n').Length - 1);
		}

		[Fact]
		public void UnreferencedSymbolsAreDeletedButPublicOnesOnlyByTheAllCall()
		{
			SymbolDataBase db = Load("Used;R;1;0;u", "Free;R;2;0;f", "Pub;R;3;1;p");
			int used = (int)Row(db, "Used")["ID"];

			Assert.True(db.AddReference("SymbolID=" + used + ";Usage=1") > 0);
			db.UpdateReference("SymbolID = " + used, "Usage=2");
			Assert.EndsWith("\t2\n", db.GetReference("SymbolID = " + used, ""));
			Assert.Equal(1, db.GetReferenceCount("SymbolID = " + used));
			// Only Free goes: Used has a reference and Pub has scope 1.
			Assert.Equal(1, db.DeleteUnreferencedSymbols());
			Assert.Equal(2, db.GetSymbolCount());
			db.DeleteReference("SymbolID = " + used, true);
			// With the reference gone, the call that includes public symbols returns 3.
			Assert.Equal(3, db.DeleteAllUnreferencedSymbols());
		}

		[Fact]
		public void UndoAndRedoAnEditAndKeepTheSyntaxCheck()
		{
			SymbolDataBase db = Load("Valve;O;32;0;valve");
			Symbols set = Set(db);

			// A direct row edit is recorded for undo; undo and redo switch the comment back and
			// forth while SyntaxCheck stays on.
			Row(db, "Valve")["Comment"] = "edited";
			Assert.True(set.HasUndo());
			set.UndoRedo(true);
			Assert.Equal("valve", Row(db, "Valve")["Comment"]);
			Assert.True(set.SyntaxCheck);
			set.UndoRedo(false);
			Assert.Equal("edited", Row(db, "Valve")["Comment"]);
			db.ClearUndoRedoList();
			Assert.False(set.HasUndo());
		}

		[Fact]
		public void ChecksFindInvalidDuplicateAndOutOfRangeSymbols()
		{
			SymbolDataBase db = Load("1bad;R;1;0;a", "Twice;R;2;0;b", "Twice;R;3;0;c", "High;R;99999999;0;d", "Good;R;4;0;e");

			Assert.Equal(new List<int> { 6007 }, Errors(db, "1bad"));
			Assert.Equal(new List<int> { 6002 }, Errors(db, "Twice"));
			Assert.Equal(new List<int> { 6024 }, Errors(db, "High"));
			Assert.Empty(Errors(db, "Good"));
			string error;
			// Address 16380 with "[8]" for type R is reported as out of range.
			Assert.True(Set(db).CheckSymbolAddressIsOutOfRange(16380, "[8]", "R", out error));
			Assert.True(db.HasErrors());
			// Any error row makes the set unsaveable.
			Assert.False(db.CanSave());
		}

		[Fact]
		public void ClearingExternalErrorsKeepsTheCheckersOwn()
		{
			SymbolDataBase db = Load("2bad;R;1;0;a", "Good;R;2;0;b");
			// 6022 is added from outside; clearing external errors drops it but keeps the
			// checker's own 6007 on 2bad.
			db.AddSymbolError((int)Row(db, "Good")["ID"], "Line", "line 12: undefined", 6022);

			db.ClearExternalErrors();

			Assert.Equal(new List<int> { 6007 }, Errors(db, "2bad"));
			Assert.Empty(Errors(db, "Good"));
		}

		[Fact]
		public void EachCallOfCheckSymbolsChecksAgain()
		{
			SymbolDataBase db = Load("Alpha;R;1;0;a", "Beta;R;2;0;b");
			// With the syntax check off, the rename records no error at once; the loop calls
			// CheckSymbols every 50 ms, at most 100 times (about 5 s), until the error shows, and
			// does so for each name in turn.
			db.EnableSyntaxCheck(false);
			foreach (string name in new string[] { "Alpha", "Beta" })
			{
				Row(db, name)["Name"] = "1" + name;
				for (int i = 0; i < 100 && Errors(db, "1" + name).Count == 0; i++)
				{
					db.CheckSymbols();
					System.Threading.Thread.Sleep(50);
				}
				Assert.Equal(new List<int> { 6007 }, Errors(db, "1" + name));
			}
		}

		[Fact]
		public void ErrorsAreShownAndSelectedThroughTheEventsOrQuietlyWithoutThem()
		{
			SymbolDataBase db = Load("1bad;R;1;0;a", "Twice;R;2;0;b", "Twice;R;3;0;c");
			// With no handlers attached, the call must pass without raising anything.
			db.ShowSymbolErrors();
			// The rename clears 1bad's error, so only the two Twice rows remain: their IDs arrive
			// tab-joined as "6002\t6002".
			db.Update("FullName = '1bad'", "FullName=Good");

			string shown = null;
			int selected = 0;
			db.ShowErrorMsgEvent += (ids, msg) => shown = ids;
			db.SelectSymbolEvent += (id, column) => selected = id;
			db.ShowSymbolErrors();
			Assert.Equal("6002\t6002", shown);
			// The selected ID is the SymbolID of the first error row.
			Assert.True(db.SelectFirstSymbolError());
			Assert.Equal((int)Set(db).SymbolErrorTable.Rows[0]["SymbolID"], selected);
		}

		[Fact]
		public void NameDefinedInTheCheckSetIsADuplicate()
		{
			SymbolDataBase other = Load("Pub;R;300;1;other");
			// The second set is moved to mod2.src so the two sets have different owners.
			other.SetOwner(Path.Combine(Path.GetTempPath(), "proj", "dev", "mod2.src"), false);
			SymbolDataBase db = Load("Pub;R;200;1;mine");

			// After linking, an edit rechecks the name, and the duplicate is marked in both sets;
			// a later Update keeps it.
			db.SetCheckDataSet(other.GetDataSet());
			Row(db, "Pub")["Comment"] = "changed";

			Assert.Equal(new List<int> { 6002 }, Errors(db, "Pub"));
			Assert.Equal(new List<int> { 6002 }, Errors(other, "Pub"));
			db.Update("FullName = 'Pub'", "Comment=again");
			Assert.Equal(new List<int> { 6002 }, Errors(db, "Pub"));
		}

		[Fact]
		public void RenameToANameOfTheCheckSetIsADuplicateUntilRenamedAgain()
		{
			SymbolDataBase other = Load("Shared;R;300;1;other", "Common;R;301;1;other");
			other.SetOwner(Path.Combine(Path.GetTempPath(), "proj", "dev", "mod2.src"), false);
			SymbolDataBase db = Load("Arr;R;200;1;mine", "Brr;R;201;1;mine");
			db.SetCheckDataSet(other.GetDataSet());

			// Renaming through the Name column and through Update are both caught; a further
			// rename to a free name clears the error.
			Row(db, "Arr")["Name"] = "Shared";
			db.Update("FullName = 'Brr'", "FullName=Common");
			Assert.Equal(new List<int> { 6002 }, Errors(db, "Shared"));
			Assert.Equal(new List<int> { 6002 }, Errors(db, "Common"));
			db.Update("FullName = 'Shared'", "FullName=Free");
			Assert.Empty(Errors(db, "Free"));
		}

		[Fact]
		public void ModifiedEventTellsNewAndOldState()
		{
			SymbolDataBase db = Load("A;R;1;0;a");
			// The flag is reset before subscribing so the first edit reports the change as
			// "True/False".
			db.SetModified(false);
			List<string> events = new List<string>();
			db.ModifiedEvent += (state, old) => events.Add(state + "/" + old);

			Row(db, "A")["Comment"] = "b";

			Assert.True(db.IsModified());
			Assert.Equal(new List<string> { "True/False" }, events);
		}

		[Fact]
		public void OverridesOnlineAndImportModeMakeTheSetReadOnly()
		{
			SymbolDataBase db = Load("A;R;1;0;a");
			int id = (int)Row(db, "A")["ID"];
			stOverride ov = new stOverride();
			ov.Init();

			// An override marks the row ReadOnly 1, and ClearOverrides resets it to 0; online mode
			// and ImportDB make the whole set read-only.
			Assert.True(db.SetSymbolOverride(id, ov));
			Assert.Equal(1, Row(db, "A")["ReadOnly"]);
			db.ClearOverrides();
			Assert.Equal(0, Row(db, "A")["ReadOnly"]);
			db.SetOnline(true, 1);
			Assert.True(db.IsReadOnly());
			db.SetOnline(false, 0);
			Assert.False(db.IsReadOnly());
			db.ImportDB = true;
			Assert.True(db.IsReadOnly());
		}

		[Fact]
		public void HeaderLinesAreKeptInOrderOnce()
		{
			SymbolDataBase db = Load();
			db.AddHeaderLine("; one", false);
			db.AddHeaderLine("; two", false);
			// Re-adding "; one" keeps a single copy, so the list stays "; one", "; two", and index
			// 2 reads "".
			db.AddHeaderLine("; one", true);

			Assert.Equal("; two", db.GetHeaderLine(1));
			Assert.Equal("", db.GetHeaderLine(2));
			Assert.True(db.RemoveHeaderLine(0));
			Assert.Equal("; two", db.GetHeaderLine(0));
			db.ClearHeaderLines();
			Assert.Equal("", db.GetHeaderLine(0));
		}

		[Fact]
		public void SettingsRoundTripAndLock()
		{
			Symbols set = Set(Load());
			string file = Path.GetTempFileName();
			// After the round trip the file holds the element in the writer's form, with a space
			// before "/>".
			File.WriteAllText(file, "<Settings><Grid Width=\"5\"/></Settings>");

			Assert.True(set.LoadSettings(file));
			Assert.True(set.SaveSettings(file));
			Assert.Contains("<Grid Width=\"5\" />", File.ReadAllText(file));
			// Lock and UnLock use the same key string.
			set.Lock("test");
			Assert.True(set.IsLocked());
			set.UnLock("test");
			Assert.False(set.IsLocked());
		}
	}
}
