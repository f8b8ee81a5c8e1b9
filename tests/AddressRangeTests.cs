/*
 * Checks how SymbolDataBase places the symbols of the priority tags into address blocks. Open
 * loads a device from semicolon lines, gives every symbol a default override and then builds the
 * range rows, usage counts and UIDs. Each test reads those rows from AddressDB.Address by type and
 * root, sets their Assign flag, runs AssignChanges or a query, and compares the resulting
 * expressions. The expected numbers show blocks of 100 addresses starting one past the highest
 * fixed address of the type, so they hold only for these sample lines.
 */
using System.Data;
using System.IO;
using ElveRo.PG5.SymbolDB;
using Xunit;

namespace ElveRo.PG5.SymbolDB.Tests
{
	public class AddressRangeTests
	{
		/// <summary>
		/// A built device's symbols: linked address, size, tags and module. The dynamic ranges are
		/// the defaults, registers 2000..4095, flags 7500..8191, timers 5..31, counters 1400..1599.
		/// </summary>
		private static readonly string[] Device =
		{
			"Reg1;R;100;100;1;;m1.src;absolute", "Reg2;R;;2000;1;;m1.src;linked",
			"Reg3;R;;2001;1;Prio1;m1.src;prio", "Reg4;R;;2002;1;Prio1;m2.src;prio",
			"Reg5;R;;4094;1;Prio1;m1.src;prio", "Reg6;R;;4095;1;Prio1;m1.src;prio",
			"Reg7;R;350;350;1;Prio2;m1.src;outside its block", "Flag1;F;10;10;1;;m1.src;absolute",
			"Flag2;F;;7500;1;Prio1;m1.src;prio", "Tmr1;T;3;3;1;;m1.src;absolute", "Tmr2;T;;5;1;;m1.src;linked",
			"Cnt1;C;1400;1400;1;;m1.src;absolute", "Cnt2;C;;1401;1;Prio2;m1.src;prio"
		};

		/// <summary>
		/// Without lines the Device sample is loaded. Each line is given the CR LF that ends the
		/// parser template so that it matches the whole pattern.
		/// </summary>
		private static SymbolDataBase Open(string dir, params string[] lines)
		{
			SymbolDataBase db = new SymbolDataBase();
			db.Init(true);
			db.SetOwner(Path.Combine(dir, "Device1.pcd"), false);
			db.SetSymbolParser("{FullName};{Type};{Expression};{Address};{Size};{Tags};{Source};{Comment}\r\n");
			foreach (string line in lines.Length > 0 ? lines : Device)
			{
				db.Insert(line + "\r\n");
			}
			db.SetInitialized();
			stOverride ov = new stOverride();
			ov.Init();
			foreach (DataRow dr in ((Symbols)db.GetDataSet()).SymbolTable.Rows)
			{
				db.SetSymbolOverride((int)dr["ID"], ov);
			}
			db.InitAddressRangeDefinition();
			db.UpdateAddressUsageFields();
			db.CreateUIDValues();
			db.DisplayRanges();
			return db;
		}

		private static string NewDirectory()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			return dir;
		}

		private static DataRow Range(SymbolDataBase db, string type, int root)
		{
			// The filter is built by concatenation, and [0] throws IndexOutOfRangeException when
			// no range row has that type and root.
			return db.AddressDB.Address.Select("Type = '" + type + "' AND Root = " + root)[0];
		}

		private static string Expressions(SymbolDataBase db, string filter)
		{
			// Gives each matching symbol as FullName=Expression plus a space, sorted by FullName,
			// so an empty expression shows as 'Reg5= '.
			return db.Select(filter, "FullName", "{FullName}={Expression} ");
		}

		[Fact]
		public void PriorityBlocksGetAddressesThatAreSavedReloadedAndListedAsChanges()
		{
			string dir = NewDirectory();
			SymbolDataBase db = Open(dir);

			// Reg7 at 350 is the highest register with a fixed expression, so the first priority
			// block starts at 351, and its 100 addresses end at 450.
			Assert.Equal(351, Range(db, "Registers", 1)["First"]);
			Assert.Equal(450, Range(db, "Registers", 1)["Last"]);
			Range(db, "Registers", 1)["Assign"] = true;
			Range(db, "Flags", 1)["Assign"] = true;
			db.AssignChanges();

			// The four Prio1 registers, linked at 2001, 2002, 4094 and 4095, fill the block from
			// 351 in the listed order. Flag2 gets 11 because Flag1 holds 10.
			Assert.Equal("Reg3=351 Reg4=352 Reg5=353 Reg6=354 ", Expressions(db, "Tags = 'Prio1' AND Type = 'R'"));
			Assert.Equal("Flag2=11 ", Expressions(db, "FullName = 'Flag2'"));
			Assert.True(db.SaveAddressDB());
			// The change list is grouped by source module: Reg4 comes from m2.src, so its new
			// value is written under that section, which the file list also names.
			Assert.True(db.SaveAddressChangeList(Path.Combine(dir, "out", "changes.ini")));
			string changes = File.ReadAllText(Path.Combine(dir, "out", "changes.ini"));
			Assert.Contains("[m2.src]\r\nReg4=@value=352", changes);
			Assert.Contains("File1=m2.src", changes);

			// A fresh database for the same device, with no symbols inserted, reads the saved
			// range definition back.
			SymbolDataBase reloaded = new SymbolDataBase();
			reloaded.Init(true);
			reloaded.SetOwner(Path.Combine(dir, "Device1.pcd"), false);
			Assert.True(reloaded.InitAddressRangeDefinition());
			Assert.Equal(351, Range(reloaded, "Registers", 1)["First"]);
			Assert.Equal(100, Range(reloaded, "Registers", 1)["BlockSize"]);

			// RestoreExpression puts back the expressions from before AssignChanges, so Reg3 is
			// empty again.
			db.RestoreExpression();
			Assert.Equal("Reg3= ", Expressions(db, "FullName = 'Reg3'"));
		}

		[Fact]
		public void BlocksStartPastArraysAndFixedSymbolsBelowABlockStayOutOfTheAssignment()
		{
			SymbolDataBase db = Open(NewDirectory(), "F_Tab;F;10 [8];10;8;;m1.src;table", "F_P1a;F;;7500;1;Prio1;m1.src;p1",
				"R_Abs;R;260;260;1;;m1.src;abs", "R_P1fix;R;150;150;1;Prio1;m1.src;fixed", "R_P1a;R;;2000;1;Prio1;m1.src;p1",
				"R_P1b;R;;2001;1;Prio1;m1.src;p1", "R_P2a;R;;2003;1;Prio2;m1.src;p2", "R_P2b;R;;2004;1;Prio2;m1.src;p2");
			Range(db, "Flags", 1)["Assign"] = true;
			Range(db, "Registers", 1)["Assign"] = true;
			Range(db, "Registers", 2)["Assign"] = true;

			db.AssignChanges();

			// F_Tab's 8 flags take 10..17, so the flag block starts at 18. R_Abs at 260 is the
			// highest fixed register, which gives 261 and 262 to the two movable Prio1 registers.
			// R_P1fix at 150 lies below the block and keeps its address.
			Assert.Equal("F_P1a=18 ", Expressions(db, "FullName = 'F_P1a'"));
			Assert.Equal("R_P1a=261 R_P1b=262 R_P1fix=150 ", Expressions(db, "Tags = 'Prio1' AND Type = 'R'"));
			// Block 2 follows block 1 at 261+100, so its first used address, R_P2a's, is 361.
			Assert.Equal(361, Range(db, "Registers", 2)["FirstUsed"]);
			// A symbol inserted without an address must still have no LastAddress after UIDs are
			// made and expressions are restored.
			db.Insert("New1;R;;;;;m1.src;no address\r\n");
			db.CreateUIDValues();
			db.RestoreExpression();
			Assert.Equal(System.DBNull.Value, ((Symbols)db.GetDataSet()).SymbolTable.Select("FullName = 'New1'")[0]["LastAddress"]);
		}

		[Fact]
		public void CountersStartAfterTheLastTimer()
		{
			SymbolDataBase db = Open(NewDirectory());

			// The dynamic timers end at 31, so the static counters start at 32 and stop at 1399,
			// just below the dynamic counters at 1400.
			Assert.Equal(32, Range(db, "Counters", 0)["First"]);
			Assert.Equal(1399, Range(db, "Counters", 0)["Last"]);
		}

		[Fact]
		public void UsedAndFreeRowsAndSymbolsOutsideTheirBlockAreReported()
		{
			SymbolDataBase db = Open(NewDirectory());

			// Reg3..Reg6 are the four Prio1 registers. 4 used out of 100 leaves 96 free, and all
			// four are also linked in the dynamic range.
			Assert.Equal(4, Range(db, "Registers", 1)["Used"]);
			Assert.Equal(96, Range(db, "Registers", 1)["Free"]);
			Assert.Equal(4, Range(db, "Registers", 1)["Dynamic"]);
			Assert.Equal(2000, db.GetDynamicRangeStart("R"));
			Assert.Equal(4095, db.GetDynamicRangeEnd("R"));
			// Reg7 is tagged Prio2 but sits at 350, outside that block's 451..550, which the
			// message names.
			db.CheckSymbolRanges();
			DataRow error = ((Symbols)db.GetDataSet()).SymbolErrorTable.Rows[0];
			Assert.Equal((int)EditorErrors.CheckRange, error["ErrorID"]);
			Assert.Equal("'Reg7 R 350' Prio2[451..550]", error["ErrorMessage"]);
		}

		[Fact]
		public void FullBlockStopsTheAssignment()
		{
			SymbolDataBase db = Open(NewDirectory());
			DataRow block = Range(db, "Registers", 1);
			// Shrinking the block to 351..352 leaves room for two of the four Prio1 registers.
			// Reg3 and Reg4 are placed, Reg5 and Reg6 stay empty, and one error row with ID 6036
			// is expected.
			block["Last"] = 352;
			block["Assign"] = true;

			db.AssignChanges();

			Assert.Equal("Reg3=351 Reg4=352 Reg5= Reg6= ", Expressions(db, "Tags = 'Prio1' AND Type = 'R'"));
			Assert.Single(((Symbols)db.GetDataSet()).SymbolErrorTable.Select("ErrorID = 6036"));
		}

		[Fact]
		public void NoAddressIsGivenInsideAUsedArrayOrOverAUsedAddress()
		{
			SymbolDataBase db = Open(NewDirectory(), "R_Abs;R;260;260;1;;m1.src;abs", "R_Fix;R;262;262;1;Prio1;m1.src;fixed",
				"R_Arr;R;;2000;2;Prio1;m1.src;array");
			// With the block starting at 261, the two-register array cannot take 261..262 because
			// R_Fix holds 262, so the first fit is 263.
			Range(db, "Registers", 1)["First"] = 261;
			Range(db, "Registers", 1)["Assign"] = true;

			db.AssignChanges();

			Assert.Equal("R_Arr=263 ", Expressions(db, "FullName = 'R_Arr'"));

			db = Open(NewDirectory(), "R_Abs;R;260;260;1;;m1.src;abs", "R_Tab;R;264 [3];264;3;Prio1;m1.src;table",
				"R_New;R;;;;Prio1;m1.src;new");
			// 265 falls inside R_Tab's 264..266, so the proposal skips to 267.
			Range(db, "Registers", 1)["First"] = 265;
			int address;
			string expression;
			Assert.True(db.CreateAddressDefinition(((Symbols)db.GetDataSet()).SymbolTable.Select("FullName = 'R_New'")[0], out address, out expression));
			Assert.Equal("267", expression);
		}

		[Fact]
		public void AddressIsProposedOnlyForASymbolWithoutOne()
		{
			SymbolDataBase db = Open(NewDirectory());
			Symbols set = (Symbols)db.GetDataSet();
			int address;
			string expression;

			// Reg3 has no expression, so a definition is proposed from the block's first address.
			// Reg1 already has 100, so the call returns false and only reports that address.
			Assert.True(db.CreateAddressDefinition(set.SymbolTable.Select("FullName = 'Reg3'")[0], out address, out expression));
			Assert.Equal("351", expression);
			Assert.False(db.CreateAddressDefinition(set.SymbolTable.Select("FullName = 'Reg1'")[0], out address, out expression));
			Assert.Equal(100, address);
		}

		[Fact]
		public void InAddressModeTwoSymbolsOfATypeMayNotShareAnAddress()
		{
			SymbolDataBase db = Open(NewDirectory());
			db.AddressMode = true;

			// Giving Reg2 the address of Reg1 clashes, while Flag2 at 100 does not, because flags
			// and registers are counted apart; hence a single error, on Reg2.
			db.Update("FullName = 'Reg2'", "Expression=100");
			db.Update("FullName = 'Flag2'", "Expression=100");

			Assert.Single(((Symbols)db.GetDataSet()).SymbolErrorTable.Select("ErrorID = 6025"));
			Assert.Equal("Reg2", db.Select("ID = " + ((Symbols)db.GetDataSet()).SymbolErrorTable.Select("ErrorID = 6025")[0]["SymbolID"], "", "{FullName}"));
			// The type is passed as lower-case r, and the assert still expects a clash with Reg7
			// at 350.
			db.AddSymbol("Reg8", "r", "350", "", "", 0, 0, false);
			Assert.Equal(2, ((Symbols)db.GetDataSet()).SymbolErrorTable.Select("ErrorID = 6025").Length);
		}

		[Fact]
		public void StatisticCountsSymbolsPerTypeAndRange()
		{
			SymbolDataBase db = Open(NewDirectory());

			Assert.True(db.GenerateStatisticDB());

			// Statistic values are strings. The R group counts all seven registers, and the row of
			// the dynamic range from 2000 counts Reg2..Reg6. 16377 free with 7 used means 16384
			// register addresses. The static row leaves out the 2096 dynamic ones, 2000..4095, and
			// the two fixed registers Reg1 and Reg7: 16384-2096-2 = 14286.
			DataRow[] registers = db.StatisticDB.TableStatistic.Select("Group = 'R'");
			Assert.Equal("7", registers[0]["Used"]);
			Assert.Equal("5", db.StatisticDB.TableStatistic.Select("Group = 'R' AND First = '2000'")[0]["Used"]);
			Assert.Equal("16377", registers[0]["Free"]);
			Assert.Equal("14286", db.StatisticDB.TableStatistic.Select("Group = 'R' AND Name = 'Static'")[0]["Free"]);
		}
	}
}
