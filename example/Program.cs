using System;
using System.IO;

namespace ElveRo.PG5.SymbolDB.Example
{
	/// <summary>
	/// Loads a symbol text file as the symbol editor does, checks it, and prints its errors and
	/// its symbols. Arguments: the file, and optionally its line format, such as
	/// "{FullName};{Type};{Expression};{Comment}" (a line end follows the last field).
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: ElveRo.PG5.SymbolDB.Example <symbol file> [format]");
				return 2;
			}
			SymbolDataBase db = new SymbolDataBase();
			db.Init(true);
			db.SetOwner(Path.GetFullPath(args[0]), false);
			if (args.Length > 1)
			{
				int code = db.SetSymbolParser(args[1] + "\r\n");
				if (code < 0)
				{
					Console.Error.WriteLine("format: " + db.GetErrorDesc(code));
					return 2;
				}
			}
			foreach (string line in File.ReadAllLines(args[0]))
			{
				int id = db.Insert(line + "\r\n");
				if (id < 0)
					Console.WriteLine("not inserted: {0}: {1}", line, db.GetErrorDesc(id));
				else if (id == 0)
					Console.WriteLine("does not fit the format: {0}", line);
			}
			db.SetInitialized();

			// Each message is "symbol ID, error ID, symbol, source, text", a line an error.
			db.ShowErrorMsgEvent += delegate(string ids, string messages)
			{
				foreach (string message in messages.Split('\n'))
				{
					string[] fields = message.Split('\t');
					if (fields.Length > 4)
						Console.WriteLine("error at {0}: {1}", fields[2], fields[4]);
				}
			};
			db.ShowSymbolErrors();
			Console.Write(db.Select("", "", "{FullName}\t{Type}\t{Expression}\t{Comment}\r\n"));
			return db.HasErrors() ? 1 : 0;
		}
	}
}
