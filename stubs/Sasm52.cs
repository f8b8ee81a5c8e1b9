// Stand-in for the assembler and linker library (Sasm52) of the programming tool, which can't be
// had. The symbol-name checks and the expression evaluation do the real work. A built device is
// read from plain text files that this stand-in defines (see README.md): the data list of a
// linked device and the list of the symbols that a built project uses. The cross-reference
// dialog is not rebuilt.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ElveRo.PG5.Build
{
	public static class Sasm52
	{
		/// <summary> Words of the assembler that can't name a symbol. </summary>
		private static readonly HashSet<string> s_Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"R", "F", "I", "O", "T", "C", "K", "X", "DB", "TEXT", "CONST", "COB", "PB", "FB", "SB", "XOB", "ST", "TR", "MACRO",
			"EQU", "PEQU", "EXTN", "LEQU", "DEF", "VOL", "RAM", "FLOAT"
		};

		/// <summary>
		/// Checks a symbol name: 0 when valid, else 1 empty, 2 longer than 80 characters, 3 not
		/// starting with a letter or '_', 4 a character other than a letter, digit or '_', 5 a
		/// reserved word. With bFull a name may have groups ("Plant.Motor"), each checked alike;
		/// names starting with "__" are internal ones.
		/// </summary>
		public static int PcdIsSymbolValid(string name, bool bFull)
		{
			if (string.IsNullOrEmpty(name))
				return 1;
			if (name.Length > 80)
				return 2;
			if (name.StartsWith("__"))
				return 3;
			foreach (string part in bFull ? name.Split('.') : new string[] { name })
			{
				int iError = CheckIdentifier(part);
				if (iError != 0)
					return iError;
				if (s_Reserved.Contains(part))
					return 5;
			}
			return 0;
		}

		private static int CheckIdentifier(string name)
		{
			if (name.Length == 0 || !(Char.IsLetter(name[0]) || name[0] == '_'))
				return 3;
			foreach (char c in name)
			{
				if (!(Char.IsLetterOrDigit(c) || c == '_'))
					return 4;
			}
			return 0;
		}

		/// <summary>
		/// Checks the name of an internal symbol ("__ABS_R_10", "__lequ1"): 0 when valid.
		/// </summary>
		public static int PcdIsInternalSymbolValid(string name, bool bFull)
		{
			if (name == null || !name.StartsWith("__") || name.Length == 2 || name.Length > 80)
				return 1;
			return CheckIdentifier(name);
		}

		/// <summary>
		/// Evaluates a constant integer expression such as "3+2*4".
		/// </summary>
		/// <returns>0 on success</returns>
		public static int EvaluateExpression(string expr, out int value)
		{
			value = 0;
			try
			{
				using (DataTable dt = new DataTable())
				{
					value = Convert.ToInt32(Math.Truncate(Convert.ToDouble(dt.Compute(expr, null))));
				}
				return 0;
			}
			catch (Exception)
			{
				return 1;
			}
		}

		#region Symbols used by a built project

		/// <summary>
		/// Opens the list of the symbols that the built project uses in a module: the text file
		/// "&lt;module&gt;.used" beside the project file, one name a line, public names marked
		/// with a leading '+'.
		/// </summary>
		/// <param name="error">1 when the project has not been built (no list)</param>
		public static IntPtr PcdSymUsedTableCreate(string projectFile, string moduleFile, out int error)
		{
			string sFile = Path.Combine(Path.GetDirectoryName(projectFile) ?? "", Path.GetFileNameWithoutExtension(moduleFile) + ".used");
			error = File.Exists(sFile) ? 0 : 1;
			if (error != 0)
				return IntPtr.Zero;
			HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string sLine in File.ReadAllLines(sFile))
			{
				if (sLine.Trim().Length > 0)
					used.Add(sLine.Trim());
			}
			return GCHandle.ToIntPtr(GCHandle.Alloc(used));
		}

		/// <summary> 0 when the symbol is not used. </summary>
		public static int PcdIsSymUsed(IntPtr table, string name, bool bLocal, bool bPublic)
		{
			HashSet<string> used = (HashSet<string>)GCHandle.FromIntPtr(table).Target;
			return used.Contains(name) || (bPublic && used.Contains("+" + name)) ? 1 : 0;
		}

		public static void PcdSymUsedTableDestroy(IntPtr table)
		{
			GCHandle.FromIntPtr(table).Free();
		}

		#endregion

		#region Data list of a linked device

		public enum PCDSCODE { STS_SUCCESS = 0, STS_ERROR = 1 }

		public enum PCDSORTBY { ITEM }

		public struct PCDDATAFILTER
		{
			public uint scopeFlags;
		}

		public struct PCDSYM2
		{
			public string SymbolName;
			public uint Flags;
			public int Module;
			public int Value;
			internal string Type;
		}

		/// <summary> An open data list: its entries and module names. </summary>
		public class HPCDDATALIST
		{
			internal List<PCDSYM2> m_Entries = new List<PCDSYM2>();
			internal List<string> m_Modules = new List<string>();
		}

		/// <summary>
		/// Opens the data list of a linked device: the text file "&lt;device&gt;.datalist" beside
		/// the device file, a line per symbol "Name;Type;Address;ModuleFile[;ref]" ("ref": an
		/// unresolved reference; an empty module: none).
		/// </summary>
		public static HPCDDATALIST PcdDataListOpen(string pcpFile, out int status)
		{
			HPCDDATALIST list = new HPCDDATALIST();
			string sFile = Path.ChangeExtension(pcpFile, ".datalist");
			status = (int)PCDSCODE.STS_ERROR;
			if (!File.Exists(sFile))
				return list;
			foreach (string sLine in File.ReadAllLines(sFile))
			{
				string[] fields = sLine.Split(';');
				PCDSYM2 sym = new PCDSYM2();
				if (fields.Length < 4 || !int.TryParse(fields[2].Trim(), out sym.Value))
					continue;
				sym.SymbolName = fields[0].Trim();
				sym.Type = fields[1].Trim();
				string sModule = fields[3].Trim();
				if (sModule.Length > 0 && !list.m_Modules.Contains(sModule))
					list.m_Modules.Add(sModule);
				sym.Module = sModule.Length > 0 ? list.m_Modules.IndexOf(sModule) : 255;
				sym.Flags = fields.Length > 4 && fields[4].Trim() == "ref" ? 0x40u : 0u;
				list.m_Entries.Add(sym);
			}
			status = (int)PCDSCODE.STS_SUCCESS;
			return list;
		}

		/// <returns>number of entries</returns>
		public static int PcdDataListBuild(HPCDDATALIST list, ref PCDDATAFILTER filter, PCDSORTBY sortBy)
		{
			list.m_Entries.Sort((a, b) => string.Compare(a.SymbolName, b.SymbolName, StringComparison.OrdinalIgnoreCase));
			return list.m_Entries.Count;
		}

		public static int PcdDataListGet(HPCDDATALIST list, ref PCDSYM2 sym, int index)
		{
			if (index < 0 || index >= list.m_Entries.Count)
				return (int)PCDSCODE.STS_ERROR;
			sym = list.m_Entries[index];
			return (int)PCDSCODE.STS_SUCCESS;
		}

		public static int PcdDataListGetModuleNameEx(HPCDDATALIST list, int module, StringBuilder name)
		{
			name.Length = 0;
			if (module < 0 || module >= list.m_Modules.Count)
				return (int)PCDSCODE.STS_ERROR;
			name.Append(list.m_Modules[module]);
			return (int)PCDSCODE.STS_SUCCESS;
		}

		/// <summary> Formats an entry: name, "Type Address", scope and value. </summary>
		public static int PcdSym2ToStr(HPCDDATALIST list, ref PCDSYM2 sym, StringBuilder name, StringBuilder formatted, StringBuilder scope, StringBuilder value, ref IntPtr item)
		{
			name.Length = formatted.Length = scope.Length = value.Length = 0;
			name.Append(sym.SymbolName);
			formatted.AppendFormat("{0} {1}", sym.Type, sym.Value);
			scope.Append((sym.Flags & 0x40u) != 0 ? "EXTN" : "PEQU");
			value.Append(sym.Value);
			return (int)PCDSCODE.STS_SUCCESS;
		}

		#endregion

		/// <summary>
		/// The cross-reference dialog of the tool is not rebuilt: this stand-in shows nothing.
		/// </summary>
		public static int PcdCreateXrefDlg(IntPtr hwndParent, string solution, ref PCDSYM2 sym, string buildMode)
		{
			return 0;
		}
	}
}
