using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ElveRo.PG5.LanguageManagement
{
	/// <summary>
	/// An object whose texts come from the language manager.
	/// </summary>
	public interface ILanguage
	{
		void SetLanguage();
	}

	/// <summary>
	/// Gives the texts of messages and controls in the current language. The texts of a language
	/// are the lines "@id=text" of the library's resource Messages.&lt;language&gt;.txt; English
	/// stands in for a language without texts.
	/// </summary>
	public class LanguageManager
	{
		private static string s_sLanguage = "en";
		private static Dictionary<string, Dictionary<string, string>> s_Texts = new Dictionary<string, Dictionary<string, string>>();
		/// <param name="p_Owner">object whose texts are given</param>
		public LanguageManager(object p_Owner)
		{
		}

		/// <summary> Language of the texts, e.g. "en". </summary>
		public static string Language
		{
			get { return s_sLanguage; }
			set { s_sLanguage = value; }
		}

		private static Dictionary<string, string> GetTexts(string p_sLanguage)
		{
			lock (s_Texts)
			{
				Dictionary<string, string> texts;
				if (!s_Texts.TryGetValue(p_sLanguage, out texts))
				{
					texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ElveRo.PG5.LanguageManagement.Messages." + p_sLanguage + ".txt");
					if (stream != null)
					{
						using (StreamReader reader = new StreamReader(stream))
						{
							string sLine;
							while ((sLine = reader.ReadLine()) != null)
							{
								int i = sLine.IndexOf('=');
								if (sLine.StartsWith("@") && i > 0)
									texts[sLine.Substring(0, i)] = sLine.Substring(i + 1).Replace("\\n", "\n");
							}
						}
					}
					s_Texts.Add(p_sLanguage, texts);
				}
				return texts;
			}
		}

		private static bool TryGetText(string p_sID, out string p_sText)
		{
			return GetTexts(s_sLanguage).TryGetValue(p_sID, out p_sText) || GetTexts("en").TryGetValue(p_sID, out p_sText);
		}

		/// <summary>
		/// Text of a message id such as "@6002"; an id without text comes back without its "@".
		/// </summary>
		public string GetMessage(string p_sID)
		{
			string sText;
			if (TryGetText(p_sID, out sText))
				return sText;
			return p_sID.StartsWith("@") ? p_sID.Substring(1) : p_sID;
		}

		/// <summary>
		/// Sets the texts of a control and of all its children and menu items that have one,
		/// under the id "@&lt;form name&gt;.&lt;control name&gt;".
		/// </summary>
		public void SetControlLanguage(Control p_Control)
		{
			Form form = p_Control.FindForm() ?? p_Control as Form;
			string sPrefix = "@" + (form != null ? form.Name : p_Control.Name) + ".";
			SetText(p_Control, sPrefix);
		}

		private void SetText(Control p_Control, string p_sPrefix)
		{
			string sText;
			if (TryGetText(p_sPrefix + p_Control.Name, out sText))
				p_Control.Text = sText;
			if (p_Control.ContextMenuStrip != null)
			{
				foreach (ToolStripItem item in p_Control.ContextMenuStrip.Items)
				{
					if (TryGetText(p_sPrefix + item.Name, out sText))
						item.Text = sText;
				}
			}
			foreach (Control child in p_Control.Controls)
				SetText(child, p_sPrefix);
		}
	}
}
