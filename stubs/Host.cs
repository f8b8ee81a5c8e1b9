// Stand-ins for the programming tool's installation and its help viewer, which are not rebuilt:
// the tool's folders are the running application's folder and the user's local application data;
// window placements are kept for the running process; a help topic is written to the trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ElveRo.PG5
{
	public static class LanverexLib
	{
		private static readonly Dictionary<string, Rectangle> s_Placements = new Dictionary<string, Rectangle>();

		public static string GetUserLocalAppDataDir()
		{
			string sDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
			Directory.CreateDirectory(sDir);
			return sDir;
		}

		public static string GetLanverexPG5ApplicationDirectory()
		{
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		public static void RestoreWindowPlacement(Form form, string appName, string formName, bool bSize)
		{
			Rectangle bounds;
			if (s_Placements.TryGetValue(appName + "/" + formName, out bounds))
			{
				form.StartPosition = FormStartPosition.Manual;
				form.Location = bounds.Location;
				if (bSize)
					form.Size = bounds.Size;
			}
		}

		public static void SaveWindowPlacement(Form form, string appName, string formName)
		{
			s_Placements[appName + "/" + formName] = form.Bounds;
		}
	}

	public static class SaiaLib
	{
		public static string GetSaiaPG5ApplicationDirectory()
		{
			return LanverexLib.GetLanverexPG5ApplicationDirectory();
		}

		public static void SPGGetAppsDir(StringBuilder path)
		{
			path.Append(LanverexLib.GetLanverexPG5ApplicationDirectory());
		}
	}
}

namespace ElveRo.PG5.HelpManagement
{
	public class HelpManager
	{
		public string HelpFiles { get; set; }

		public void ShowTopic(string topic)
		{
			Trace.WriteLine(string.Format("Help: {0} in {1}", topic, HelpFiles));
		}
	}
}
