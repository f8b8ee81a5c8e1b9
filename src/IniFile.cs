using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ElveRo.PG5.SymbolDB
{
	/// <summary>
	/// An INI file ("[Section]" lines, then "Key=Value" lines) whose sections and entries keep
	/// the order of the file.
	/// </summary>
	public class IniFile
	{
		private List<string> m_Sections = new List<string>();
		private List<List<KeyValuePair<string, string>>> m_Entries = new List<List<KeyValuePair<string, string>>>();

		/// <summary>
		/// Reads a file; lines before the first section and lines without '=' are skipped.
		/// </summary>
		public bool Read(string sFile)
		{
			m_Sections.Clear();
			m_Entries.Clear();
			if (!File.Exists(sFile))
				return false;
			int iSection = -1;
			foreach (string sRaw in File.ReadAllLines(sFile))
			{
				string sLine = sRaw.Trim();
				int iPos = sLine.IndexOf('=');
				if (sLine.StartsWith("[") && sLine.EndsWith("]"))
				{
					iSection = AddSection(sLine.Substring(1, sLine.Length - 2).Trim());
				}
				else if (iSection >= 0 && iPos > 0)
				{
					m_Entries[iSection].Add(new KeyValuePair<string, string>(sLine.Substring(0, iPos).Trim(), sLine.Substring(iPos + 1).Trim()));
				}
			}
			return true;
		}

		public bool Write(string sFile)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < m_Sections.Count; i++)
			{
				sb.AppendFormat("[{0}]\r\n", m_Sections[i]);
				foreach (KeyValuePair<string, string> entry in m_Entries[i])
					sb.AppendFormat("{0}={1}\r\n", entry.Key, entry.Value);
			}
			try
			{
				File.WriteAllText(sFile, sb.ToString());
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary> Adds a section unless it exists. </summary>
		/// <returns>index of the section</returns>
		public int AddSection(string sSection)
		{
			int i = m_Sections.FindIndex(s => string.Compare(s, sSection, StringComparison.OrdinalIgnoreCase) == 0);
			if (i < 0)
			{
				m_Sections.Add(sSection);
				m_Entries.Add(new List<KeyValuePair<string, string>>());
				i = m_Sections.Count - 1;
			}
			return i;
		}

		/// <summary> Sets an entry, adding the section and the entry as needed. </summary>
		public void SetEntryValue(string sSection, string sKey, string sValue)
		{
			List<KeyValuePair<string, string>> entries = m_Entries[AddSection(sSection)];
			int i = entries.FindIndex(e => string.Compare(e.Key, sKey, StringComparison.OrdinalIgnoreCase) == 0);
			if (i < 0)
				entries.Add(new KeyValuePair<string, string>(sKey, sValue));
			else
				entries[i] = new KeyValuePair<string, string>(sKey, sValue);
		}

		/// <returns>the value, or null when there is no such entry</returns>
		public string GetEntryValue(string sSection, string sKey)
		{
			int iSection = m_Sections.FindIndex(s => string.Compare(s, sSection, StringComparison.OrdinalIgnoreCase) == 0);
			if (iSection < 0)
				return null;
			int i = m_Entries[iSection].FindIndex(e => string.Compare(e.Key, sKey, StringComparison.OrdinalIgnoreCase) == 0);
			return i < 0 ? null : m_Entries[iSection][i].Value;
		}

		public int GetNumSections()
		{
			return m_Sections.Count;
		}

		public string GetSectionName(int iSection)
		{
			return m_Sections[iSection];
		}

		public int GetNumEntries(int iSection)
		{
			return m_Entries[iSection].Count;
		}

		public string GetEntryName(int iSection, int iEntry)
		{
			return m_Entries[iSection][iEntry].Key;
		}

		public string GetEntryValue(int iSection, int iEntry)
		{
			return m_Entries[iSection][iEntry].Value;
		}
	}
}
