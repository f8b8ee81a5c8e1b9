/*
 * Renames public symbols of m1.src and checks the change list that SaveChangeList writes: a
 * section per module path holding old=new lines. It also checks how UpdateSymbols applies such a
 * list to another module. SaveWithDialog answers the rename dialog by clicking one of its buttons.
 * SaveChangeList then returns 1 after Rename, 0 after Don't rename, and -1 after Cancel or a
 * failed write.
 */
using System.IO;
using System.Windows.Forms;
using ElveRo.PG5.SymbolDB;
using Xunit;

namespace ElveRo.PG5.SymbolDB.Tests
{
	public class RenameTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own random folder.
		/// </summary>
		private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		private SymbolDataBase Open(string module, params string[] lines)
		{
			return SymbolDataBaseTests.Open(Path.Combine(m_Dir, module), false, lines);
		}

		/// <summary> Renames three public symbols; Valve's new name has a fatal error from the assembler. </summary>
		private SymbolDataBase Renamed()
		{
			SymbolDataBase db = Open("m1.src", "Motor;F;10;1;motor", "Speed;R;20;1;speed", "Valve;O;32;1;valve");
			db.Update("FullName = 'Motor'", "FullName=Pump");
			db.Update("FullName = 'Speed'", "FullName=Velocity");
			db.Update("FullName = 'Valve'", "FullName=Tap");
			// Symbol 3 is Valve, the third line, and the error is keyed to its new name Tap.
			db.AddSymbolError(3, "Expression", "Tap", 6008);
			return db;
		}

		private static string OriginalName(SymbolDataBase db, int id)
		{
			return ((Symbols)db.GetDataSet()).SymbolTable.FindByID(id)["OriginalName"].ToString();
		}

		/// <summary> Clicks a button of the rename dialog once it is shown, and reads its rows. </summary>
		private static int SaveWithDialog(SymbolDataBase db, string file, string button, out string rows)
		{
			string shown = "";
			// A Forms timer ticks through this thread's message loop, so it can reach the dialog
			// only while that loop runs inside SaveChangeList. It polls every 200 ms and stops
			// once the form is open.
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				Form form = Application.OpenForms["RenameGlobalSymbolsForm2"];
				if (form == null)
					return;
				timer.Stop();
				foreach (ListViewItem item in ((ListView)form.Controls.Find("treeListView2", true)[0]).Items)
				{
					// Columns 2, 3 and 4 hold the old name, the new name and the error message.
					shown += item.SubItems[2].Text + "->" + item.SubItems[3].Text + ":" + item.SubItems[4].Text + "\n";
				}
				((Button)form.Controls.Find(button, true)[0]).PerformClick();
			};
			timer.Start();
			int result = db.SaveChangeList(file, false);
			rows = shown;
			return result;
		}

		[Fact]
		public void RenamedPublicSymbolsAreListedAndAppliedToAnotherModule()
		{
			SymbolDataBase db = Renamed();
			db.Options.DisplayRenameDialog = true;
			string file = Path.Combine(m_Dir, "out", "changes.ini");
			string rows;

			Assert.Equal(1, SaveWithDialog(db, file, "buttonRename", out rows));
			// Valve->Tap is shown with its error but left out of the file, which holds only the
			// two renames without an error.
			Assert.Equal("Motor->Pump:\nSpeed->Velocity:\nValve->Tap:Symbol name holds an invalid character: Tap\n", rows);
			Assert.Equal("[" + Path.Combine(m_Dir, "m1.src") + "]\r\nMotor=Pump\r\nSpeed=Velocity\r\n", File.ReadAllText(file));

			SymbolDataBase user = Open("m2.src", "Speed;R;;2;extern", "Calc;R;Speed+Other*2;0;uses it");
			// The extern Speed is renamed, and so is its use inside Calc's expression, while Other
			// is left alone.
			Assert.True(user.UpdateSymbols(file, false));
			Assert.Equal("Velocity=|Calc=Velocity+Other*2|", user.Select("", "ID", "{FullName}={Expression}|"));
		}

		[Fact]
		public void DontRenameWritesNothingAndCancelStops()
		{
			string file = Path.Combine(m_Dir, "changes.ini");
			string rows;

			SymbolDataBase db = Renamed();
			db.Options.DisplayRenameDialog = true;
			Assert.Equal(0, SaveWithDialog(db, file, "buttonDontRename", out rows));
			Assert.False(File.Exists(file));
			// After Don't rename, the original name of symbol 3 is set to Tap, while Cancel leaves
			// it as Valve.
			Assert.Equal("Tap", OriginalName(db, 3));
			db = Renamed();
			Assert.Equal(-1, SaveWithDialog(db, file, "buttonCancel", out rows));
			Assert.Equal("Valve", OriginalName(db, 3));
		}

		[Fact]
		public void ChangeListWithoutAFolderIsWrittenAndAFailedWriteStopsTheSave()
		{
			SymbolDataBase db = Open("m1.src", "Motor;F;10;1;motor");
			db.Update("FullName = 'Motor'", "FullName=Pump");
			Directory.CreateDirectory(m_Dir);
			// The relative name changes.ini is then resolved in m_Dir.
			Directory.SetCurrentDirectory(m_Dir);

			Assert.Equal(1, db.SaveChangeList("changes.ini", false));
			Assert.EndsWith("Motor=Pump\r\n", File.ReadAllText(Path.Combine(m_Dir, "changes.ini")));
			db.Update("FullName = 'Pump'", "FullName=Drive");
			// The folder itself is passed as the file name, so the write fails and -1 is returned.
			Assert.Equal(-1, db.SaveChangeList(m_Dir, false));
		}

		[Fact]
		public void ChangeListRenamesExternalsElsewhereAndSetsFieldsInItsOwnModule()
		{
			string file = Path.Combine(m_Dir, "changes.ini");
			Directory.CreateDirectory(m_Dir);
			File.WriteAllText(file, "[" + Path.Combine(m_Dir, "m1.src") + "]\r\nSpeed=Velocity\r\n" +
				"[" + Path.Combine(m_Dir, "m2.src") + "]\r\nLimit=@value=500@comment=new limit\r\nOdd=@colour=red\r\n");
			SymbolDataBase db = Open("m2.src", "Speed;R;;2;extern", "Local.Speed;R;5;0;local", "SpeedX;R;SpeedX2+1;0;similar",
				"Limit;R;100;1;limit", "Odd;R;7;1;odd");

			// Speed is in m1.src's section and renames the extern Speed here. Local.Speed and
			// SpeedX, whose names only contain it, stay as they are. The m2.src section belongs to
			// this module, so its @value and @comment fields set Limit's expression and comment,
			// while the unknown @colour field leaves Odd unchanged.
			Assert.True(db.UpdateSymbols(file, false));

			Assert.Equal("Velocity=|Local.Speed=5|SpeedX=SpeedX2+1|Limit=500|Odd=7|", db.Select("", "ID", "{FullName}={Expression}|"));
			Assert.Equal("new limit", db.Select("FullName = 'Limit'", "", "{Comment}"));
		}
	}
}
