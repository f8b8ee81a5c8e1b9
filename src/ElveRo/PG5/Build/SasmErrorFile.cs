using System;
using System.Collections.Generic;
using System.IO;

namespace ElveRo.PG5.Build
{
	/// <summary>
	/// The assembler's error listing of a module: "&lt;module&gt;.err" in the device's folder, one
	/// message a line ("Error NNNN: file(line): 'Symbol' text" or "Warning NNNN: ...").
	/// </summary>
	public class SasmErrorFile
	{
		public class ErrItem
		{
			public string sMsg;
		}

		private List<ErrItem> m_Items = new List<ErrItem>();

		public int NumErrors
		{
			get { return m_Items.Count; }
		}

		public ErrItem GetAt(int p_iIndex)
		{
			return m_Items[p_iIndex];
		}

		/// <summary>
		/// Reads the listing of a module of a device (a device file or its folder).
		/// </summary>
		/// <param name="p_bWarnings">warnings are read as well</param>
		/// <returns>false when the module has no listing</returns>
		public bool Read(string p_sDevice, string p_sModule, bool p_bWarnings)
		{
			m_Items.Clear();
			string sDir = Directory.Exists(p_sDevice) ? p_sDevice : Path.GetDirectoryName(p_sDevice);
			string sFile = Path.Combine(sDir ?? "", p_sModule + ".err");
			if (!File.Exists(sFile))
				return false;
			foreach (string sLine in File.ReadAllLines(sFile))
			{
				if (sLine.StartsWith("Error ") || (p_bWarnings && sLine.StartsWith("Warning ")))
				{
					ErrItem item = new ErrItem();
					item.sMsg = sLine;
					m_Items.Add(item);
				}
			}
			return true;
		}
	}
}
