/*
 * Builds a fake compiled device in a temporary folder and checks how a module's database takes
 * linked addresses, unused symbols and assembler errors from the build files. MakeDevice writes a
 * project file listing m1 and m2, build outputs for m1 only, the linker data list, m1's list of
 * used symbols and its error listing. OpenModule creates the device database, opens m1.src, signs
 * it up to the project and reads the device's symbols before each test runs.
 */
using System.Data;
using System.IO;
using ElveRo.PG5.SymbolDB;
using Xunit;

namespace ElveRo.PG5.SymbolDB.Tests
{
	public class DeviceBuildTests
	{
		/// <summary>
		/// A built device: project file, two modules of which m1 is assembled, the linker's data
		/// list, the used symbols of m1 and its error listing.
		/// </summary>
		private static string MakeDevice()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(dir, "Obj"));
			Directory.CreateDirectory(Path.Combine(dir, "Sym"));
			File.WriteAllText(Path.Combine(dir, "Device1.saia5pc"), "[Files]\nFile0=m1.src\nFile1=m2.src\n");
			File.WriteAllText(Path.Combine(dir, "Obj", "m1.obx"), "");
			File.WriteAllText(Path.Combine(dir, "Sym", "m1.si"), "");
			File.WriteAllText(Path.Combine(dir, "Device1.datalist"),
				"Motor;F;120;m1.src\nSpeed;R;2005;m1.src\nValve;O;32;m2.src\nLevel;R;0;m1.src;ref\n");
			// Motor, Speed and the fixed flag 50 are the used names, and the asserts treat every
			// other symbol of m1 as unused.
			File.WriteAllText(Path.Combine(dir, "m1.used"), "Motor\n+Speed\n__abs__F_50\n");
			File.WriteAllText(Path.Combine(dir, "m1.err"),
				"Error 2001: m1.src(3): 'Speed' undefined symbol\nWarning 3002: m1.src(4): 'Ghost' unused\n");
			return dir;
		}

		private static SymbolDataBase OpenModule(string dir)
		{
			string device = Path.Combine(dir, "Device1.pcd");
			SymbolDataBaseTests.Open(device, true, "Pub1;R;2100;1;public of the device");
			SymbolDataBase db = SymbolDataBaseTests.Open(Path.Combine(dir, "m1.src"), true,
				"Motor;F;;3;motor", "Speed;R;;1;speed", "Level;R;;2;external", "Spare;F;;3;unused",
				";F;50;3;used absolute", ";F;51;3;unused absolute", "Extra;F;;3;not linked");
			Assert.True(db.SignUpProject(device));
			db.OpenAndUpdateSymbolsFromGlobal(device);
			db.SetDevice(device);
			return db;
		}

		[Fact]
		public void LinkedAddressesUnusedSymbolsAndAssemblerErrorsOfAModule()
		{
			SymbolDataBase db = OpenModule(MakeDevice());

			// Motor and Speed take their data-list addresses, while the two unnamed flags keep 50
			// and 51 as expressions with no address.
			Assert.True(db.UpdateSymbolAddress());
			Assert.Equal("Motor=120 Speed=2005 Level=0 Spare=0 =50 =51 Extra=0 ",
				db.Select("", "ID", "{FullName}={Address}{Expression} "));
			db.SetModified(false);
			// Level is in the data list but not in m1.used, so it is reported together with Spare,
			// Extra and the flag at 51.
			string unused = string.Join(",", db.GetDeleteUnusedSymbols());
			Assert.Equal("Level= Spare= =51 Extra= ", db.Select("ID IN (" + unused + ")", "ID", "{FullName}={Expression} "));
			// Only the Speed line of m1.err names a symbol of the module, so the Ghost warning
			// yields no row.
			Assert.True(db.LoadSymbolErrors());
			DataRow error = ((Symbols)db.GetDataSet()).SymbolErrorTable.Rows[0];
			Assert.Equal("Speed", db.Select("ID = " + error["SymbolID"], "", "{FullName}"));
			Assert.Equal(2001, error["ErrorID"]);
			Assert.Single(((Symbols)db.GetDataSet()).SymbolErrorTable.Rows);
		}

		[Fact]
		public void OpenProjectCopiesTheDeviceTable()
		{
			string dir = MakeDevice();
			string device = Path.Combine(dir, "Device1.pcd");
			SymbolDataBaseTests.Open(device, true, "Pub1;R;2100;1;public of the device");
			SymbolDataBase db = SymbolDataBaseTests.Open(Path.Combine(dir, "other.src"), true, "X1;R;1;0;x");

			// Opening the project replaces what other.src showed: only the device's Pub1 is
			// listed, not X1.
			Assert.True(db.OpenProject(device));
			Assert.Equal("Pub1", db.Select("", "", "{FullName}"));
		}

		[Fact]
		public void ModulesAreFoundThroughTheProjectFileAndAssembledOnlyWithTheirBuildFiles()
		{
			string dir = MakeDevice();
			SymbolDataBase db = OpenModule(dir);
			bool bUserModule;

			// A module named in the project file is a user module and keeps its file name. x.src
			// is not listed and comes back unchanged.
			Assert.Equal("m1.src", db.GetModuleName(Path.Combine(dir, "m1.src"), out bUserModule));
			Assert.True(bUserModule);
			Assert.Equal("x.src", db.GetModuleName("x.src", out bUserModule));
			Assert.False(bUserModule);
			Assert.Equal(Path.Combine(dir, "m2.src"), db.GetModuleNameWithFullPath("m2", Path.Combine(dir, "Device1.pcd")));
			// Only m1 has Obj and Sym outputs, so only m1 counts as assembled.
			Assert.True(db.IsFileAssembled(Path.Combine(dir, "Device1.pcd"), "m1.src"));
			Assert.False(db.IsFileAssembled(Path.Combine(dir, "Device1.pcd"), "m2.src"));
		}

		[Fact]
		public void WithoutADataListNoAddressIsTaken()
		{
			string dir = MakeDevice();
			File.Delete(Path.Combine(dir, "Device1.datalist"));
			SymbolDataBase db = OpenModule(dir);

			Assert.False(db.UpdateSymbolAddress());
			Assert.Equal("", db.Select("Address IS NOT NULL", "", "{FullName}"));
		}
	}
}
