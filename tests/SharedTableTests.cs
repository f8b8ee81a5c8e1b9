/*
 * Opens the same table file, common.sfc, in several SymbolDataBase instances and in modules that
 * attach it through OpenModule. Each test checks that changes made in one reach the others through
 * the server's messages. Names lists a set as FullName=Comment in ID order, so one assert can
 * compare a whole table. The class also acts as an IMessageHandler, which lets it capture a
 * message and replay it by hand.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using ElveRo.PG5.Remotable;
using ElveRo.PG5.SymbolDB;
using Xunit;

namespace ElveRo.PG5.SymbolDB.Tests
{
	public class SharedTableTests : IMessageHandler
	{
		/// <summary>
		/// A random folder per instance lets the handler keep only the messages about this test's
		/// files.
		/// </summary>
		private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly List<string> m_Heard = new List<string>();

		/// <summary> Listens to the server as one more editor, keeping the messages about this test's files. </summary>
		public object SendMessageHandler(string p_sMessage)
		{
			if (p_sMessage.Contains(m_Dir))
				m_Heard.Add(p_sMessage);
			return null;
		}

		public void UpdateMessageHandler(string p_sFile, object p_obj)
		{
		}

		private SymbolDataBase Open(string file, params string[] lines)
		{
			return SymbolDataBaseTests.Open(Path.Combine(m_Dir, file), true, lines);
		}

		private static DataRow Row(DataSet set, string fullName)
		{
			return ((Symbols)set).SymbolTable.Select("FullName = '" + fullName + "'")[0];
		}

		private static string Names(DataSet set)
		{
			return string.Join(",", System.Array.ConvertAll(((Symbols)set).SymbolTable.Select("", "ID"), r => r["FullName"] + "=" + r["Comment"]));
		}

		[Fact]
		public void ChangesOfASharedTableReachTheModulesThatUseIt()
		{
			SymbolDataBase shared = Open("common.sfc", "Plant.Motor;F;100;1;motor", "Plant.Speed;R;200;1;speed");
			SymbolDataBase module = Open("m1.src", "Plant.Motor;F;;2;extern motor");
			Assert.True(module.OpenModule(Path.Combine(m_Dir, "common.sfc")));
			List<string> changes = new List<string>();
			module.SymbolChangedEvent += (id, info) => changes.Add(info);
			DataSet set = shared.GetDataSet();

			// Changing Name renames the symbol under its group Plant, so the module sees
			// Plant.Pump.
			Row(set, "Plant.Motor")["Name"] = "Pump";
			Row(set, "Plant.Speed")["Comment"] = "new speed";
			shared.AddGroup("Area", "", "", -1, false);
			int data = shared.AddSymbol("Data", "DB", "4000", "", "", 1, -1, false);
			shared.AddDBItem("SymbolID=" + data + ";Name=e1;Index=0;Format=INT;InitValue=5");
			shared.UpdateDBItems(false, data);
			// The module's insert goes the other way and lands in the shared table.
			module.Insert("Plant.Level;R;300;1;level\r\n");

			Assert.Equal("Plant.Pump=motor,Plant.Speed=new speed,Data=,Plant.Level=level", Names(module.GetModuleDataSet()));
			Assert.Equal("Plant.Pump", Row(module.GetDataSet(), "Plant.Pump")["FullName"]);
			// Each change event carries, separated by tabs, the old full name, the field, the old
			// value and the new value.
			Assert.Contains("Plant.Motor\tFullName\tPlant.Motor\tPlant.Pump", changes);
			Assert.Single(((Symbols)module.GetModuleDataSet()).GroupTable.Select("FullName = 'Area'"));
			Assert.Contains("\te1\t0\tINT\t5", module.GetModuleDBItems("", ""));
			Assert.Equal("300", Row(set, "Plant.Level")["Expression"]);
			// The module's insert marks common.sfc as edited.
			Assert.True(module.GetEditedFileState(Path.Combine(m_Dir, "common.sfc")));
			((Symbols)set).GroupTable.Select("FullName = 'Plant'")[0]["Name"] = "Works";
			// Renaming the group rewrites the full names of its symbols in the module's own set as
			// well.
			Assert.Single(((Symbols)module.GetDataSet()).SymbolTable.Select("FullName = 'Works.Pump'"));
		}

		[Fact]
		public void ErrorsOfTheMainSetAreShownAndSelectedWhileAModuleSetIsOpen()
		{
			Open("common.sfc", "Shared1;F;100;1;a");
			SymbolDataBase module = Open("m1.src", "1bad;F;;3;bad");
			module.OpenModule(Path.Combine(m_Dir, "common.sfc"));
			string shown = null;
			int selected = 0;
			module.ShowErrorMsgEvent += (ids, msg) => shown = msg;
			module.SelectSymbolEvent += (id, column) => selected = id;

			// The bad name is in m1.src's main set, yet its errors are shown while common.sfc is
			// open as the module set. The message begins with two fields of 1 and then the name
			// 1bad, separated by tabs.
			module.ShowSymbolErrors();

			Assert.StartsWith("1\t1\t1bad\t", shown);
			Assert.True(module.SelectFirstSymbolError());
			Assert.Equal(1, selected);
		}

		[Fact]
		public void RenamingAGroupOfTheModuleSetLeavesItsUpdatesOn()
		{
			SymbolDataBase shared = Open("common.sfc", "Plant.Motor;F;100;1;motor");
			SymbolDataBase module = Open("m1.src", "Plant.Motor;F;;2;extern");
			module.OpenModule(Path.Combine(m_Dir, "common.sfc"));
			Symbols set = (Symbols)module.GetModuleDataSet();
			// With user symbols and updates switched on, the group rename must leave Update set
			// and still rename the symbol in common.sfc.
			set.FUserSymbol = true;
			set.SetUpdate(true);

			set.GroupTable.Select("FullName = 'Plant'")[0]["Name"] = "Works";

			Assert.True(set.Update);
			Assert.Equal("Works.Motor=motor", Names(shared.GetDataSet()));
		}

		[Fact]
		public void ARenameReachesEveryEditorAlsoPastOneWithoutAChangeHandler()
		{
			SymbolDataBase shared = Open("common.sfc", "Motor;F;100;1;motor");
			SymbolDataBase quiet = Open("common.sfc", "Motor;F;100;1;motor");
			SymbolDataBase last = Open("common.sfc", "Motor;F;100;1;motor");
			// Only the last editor has a handler on SymbolChangedEvent; quiet has none and must
			// still be updated.
			last.SymbolChangedEvent += (id, info) => { };

			Row(shared.GetDataSet(), "Motor")["Name"] = "Pump";

			Assert.Equal("Pump=motor", Names(quiet.GetDataSet()));
			Assert.Equal("Pump=motor", Names(last.GetDataSet()));
		}

		[Fact]
		public void AnnouncedDatabaseReplacesTheCopiesOfItsFile()
		{
			SymbolDataBase old = Open("common.sfc", "Old;R;1;1;old");
			SymbolDataBase module = Open("m1.src", "Old;R;;2;extern");
			module.OpenModule(Path.Combine(m_Dir, "common.sfc"));
			SymbolDataBase current = Open("common.sfc", "New1;R;5;1;new", "New2;F;6;1;new");

			// current holds other content for the same file, and announcing it replaces the sets
			// of old and of the module.
			current.SendUpdateMessage();

			Assert.Equal("New1=new,New2=new", Names(old.GetDataSet()));
			Assert.Equal("New1=new,New2=new", Names(module.GetModuleDataSet()));
		}

		[Fact]
		public void MessagesAreAppliedToTheSetOfTheirOwnerAndNotBackToTheSender()
		{
			SymbolDataBase shared = Open("common.sfc", "Speed;R;200;1;speed");
			SymbolDataBase copy = Open("common.sfc", "Speed;R;200;1;speed");
			SymbolDataBase module = Open("m1.src", "Speed;R;;2;extern");
			module.OpenModule(Path.Combine(m_Dir, "common.sfc"));
			// Registers this class as one more listener, so the UPDATESYM message for the comment
			// change can be caught.
			new RemoteClass(this);

			Row(shared.GetDataSet(), "Speed")["Comment"] = "changed";
			string message = m_Heard.Find(m => m.StartsWith("UPDATESYM="));
			Assert.Equal("Speed=changed", Names(copy.GetDataSet()));
			foreach (SymbolDataBase db in new SymbolDataBase[] { shared, copy })
			{
				// The local comment is set with shared updates off, so nothing is sent. A message
				// for other.sfc must then change nothing, while the real message is applied to
				// copy only, because shared sent it.
				db.EnableSharedUpdate = false;
				Row(db.GetDataSet(), "Speed")["Comment"] = "local";
				db.EnableSharedUpdate = true;
				db.SendMessageHandler(message.Replace("common.sfc", "other.sfc"));
				Assert.Equal("Speed=local", Names(db.GetDataSet()));
				db.SendMessageHandler(message);
			}

			Assert.Equal("Speed=local", Names(shared.GetDataSet()));
			Assert.Equal("Speed=changed", Names(copy.GetDataSet()));
			Assert.Equal("Speed=changed", Names(module.GetModuleDataSet()));
			// The module's own row keeps the scope 2 from its extern line; only the module set
			// takes the new comment.
			Assert.Equal(2, Row(module.GetDataSet(), "Speed")["ScopeID"]);
		}
	}
}
