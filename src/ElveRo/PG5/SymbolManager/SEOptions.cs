/*
 * Holds the symbol editor's options, saves them through XmlSerializer attributes, and shows them
 * in a property grid through a PropertyBag that is built on first use. The bag's GetValue and
 * SetValue handlers convert between display texts from the LanguageManager and the typed
 * properties. Those properties raise Modified only when a value actually changes. A Props position
 * indexes the parallel cPropType, cPropGroup and cEnable arrays, and GetPropText adds one to a
 * position or to an Insert/SortMode value to form the message key for its text. Validate checks
 * both default names and reports a failure through the GetString callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Forms;
using Flobbster.Windows.Forms;
using System.Drawing.Design;
using ElveRo.PG5.LanguageManagement;
using ElveRo.PG5.Build;

namespace ElveRo.PG5.SymbolManager
{
	/// <summary>
	/// Options of the symbol editor, shown in a property grid and serialized as XML.
	/// </summary>
	[Serializable()]
	public class SEOptions
	{
		public enum Props
		{
			InsertSymbol,
			DefaultName,
			DefaultGroup,
			EditExternal,
			InsertAfter,
			SortMode,
			HideAddressMode,
			EnStretchOutsideOfGroup,
			StartListView,
			DisplayRename,
			Last
		}

		/// <summary>
		/// These values double as message offsets: the choice list shows the texts for keys 201 and
		/// 202. Key 201 means a plain line and key 202 (Symbol - 1, plus one) means create a
		/// symbol. First and Last serve only as bounds.
		/// </summary>
		public enum Insert
		{
			First = 200,
			Line = 201,
			Symbol = 202,
			Last = 203
		}

		public enum SortMode
		{
			First = 250,
			None = 251,
			Name = 252,
			Type = 253,
			Comment = 254,
			Tags = 255,
			Last = 256
		}

		/// <summary>
		/// Callback to get messages
		/// </summary>
		[XmlIgnore()]
		public CallbackGetString GetString;

		/// <summary>
		/// Set if modifications were made and not saved
		/// </summary>
		private bool m_bModified = false;

		/// <summary>
		/// Enable creation of a symbol for the entered line
		/// </summary>
		private bool m_bInsertCreateSymbol;

		/// <summary>
		/// Enable editing the Extern flag
		/// </summary>
		private bool m_bEnableChangeExternalName; // if true, the flag of an external symbole can be changed

		/// <summary>
		/// Create a tag group with priority when a line with tag is entered
		/// </summary>
		private bool m_bCreateTagGroupWithPriority;

		/// <summary>
		/// Displays the update dialog on rename or move of a symbol
		/// </summary>
		private bool m_bDisplayUpdateDialog; // Shows the rename dialog when renaming occurs

		/// <summary>
		/// Insert new symbols after the current one
		/// </summary>
		private bool m_bInsertAfter; // Insert new symbols after current one.

        /// <summary>
        /// Enables the visibility of the address datatypes / modes.
        /// </summary>
        private bool m_bEnAddressMode; // Hide/Show the Address Modes for Address Datatypes

        /// <summary>
        /// Enables the stretching of a group outside of the group itself.
        /// If disabled only child items of a group are stretched by dragging the group itself.
        /// </summary>
        private bool m_bEnStretchOutsideOfGroup;

        /// <summary>
        /// Start with the list view.
        /// </summary>
        public bool m_bStartListView;


		/// <summary>
		/// Default name for a symbol line
		/// </summary>
		private String m_sDefaultSymbolName = "Symbol";

		/// <summary>
		/// Default name for a group line
		/// </summary>
		private String m_sDefaultGroupName = "Group";

		/// <summary>
		/// How to sort lines.
		/// </summary>
		/// <seealso cref="SortMode"/>
		private int m_iSortMode = (int)SortMode.None;

		/// <summary>
		/// This Property Bag
		/// </summary>
		PropertyBag objPropertyBag;

		/// <summary>
		/// Language manager
		/// </summary>
		LanguageManager languageManager;

		/// <summary>
		/// Type for each Props position: "List" and "SortList" become choice lists and "YesNo"
		/// becomes a Yes/No pair. Any other string is passed to PropertySpec as the type name of a
		/// free-text entry.
		/// </summary>
		[XmlIgnore()]
		private String[] cPropType = new String[] { "List", typeof(String).ToString(), typeof(String).ToString(), "YesNo", "YesNo", "SortList", "YesNo", "YesNo", "YesNo", "YesNo", "YesNo" };

		[XmlIgnore()]
		public String[] cPropGroup = new String[] { "Editing", "Defaults", "Defaults", "Editing", "Editing", "Editing", 
			"Editing", "Editing", "Editing", "Editing" };

		/// <summary>
		/// Only positions set true here are added to the property bag; DefaultName, DefaultGroup
		/// and SortMode are false, so they get no grid entry.
		/// </summary>
		[XmlIgnore()]
		public bool[] cEnable = new bool[] { true, false, false, true, true, false, true, true, true, true };

		public SEOptions()
		{
		}

		/// <summary>
		/// Not serialized. Each property setter below sets it when a value changes, and nothing in
		/// this class clears it.
		/// </summary>
		[XmlIgnore]
		public bool Modified { get { return m_bModified; } set { m_bModified = value; } }

		/// <summary>
		/// Each setter in this class follows the same pattern: it writes the field and sets
		/// Modified only when the new value differs. Assigning an equal value, as SetDefaults may
		/// do, leaves Modified untouched.
		/// </summary>
		[XmlElement("CreateSymbol")]
		public bool InsertCreateSymbol
		{
			get { return m_bInsertCreateSymbol; } 
			set 
			{ 
				if (m_bInsertCreateSymbol != value) 
				{ 
					m_bModified = true; 
					m_bInsertCreateSymbol = value; 
				} 
			} 
		}

		[XmlElement("DefaultName")]
		public String DefaultSymbolName 
		{
			get { return m_sDefaultSymbolName; } 
			set 
			{ 
				// String.Compare here is case-sensitive, so changing only the letter case still
				// counts as a modification. A null value compares unequal to a non-null name and
				// is stored.
				if (String.Compare(m_sDefaultSymbolName, value) != 0) 
				{ 
					m_bModified = true; 
					m_sDefaultSymbolName = value; 
				} 
			} 
		}

		[XmlElement("DefaultGroup")]
		public String DefaultGroupName 
		{
			get { return m_sDefaultGroupName; } 
			set { if (String.Compare(m_sDefaultGroupName, value) != 0) { m_bModified = true; m_sDefaultGroupName = value; } } 
		}

		[XmlElement("EditExternal")]
		public bool EnableChangeExternalName 
		{ 
			get { return m_bEnableChangeExternalName; } 
			set { if (m_bEnableChangeExternalName != value) { m_bModified = true; m_bEnableChangeExternalName = value; } } 
		}

		[XmlElement("CreatePrioTag")]
		public bool CreateTagGroupWithPriority 
		{ 
			get { return m_bCreateTagGroupWithPriority; } 
			set { if (m_bCreateTagGroupWithPriority != value) { m_bModified = true; m_bCreateTagGroupWithPriority = value; } } 
		}

		[XmlElement("DisplayRename")]
		public bool DisplayRenameDialog 
		{ 
			get { return m_bDisplayUpdateDialog; } 
			set { if (m_bDisplayUpdateDialog != value) { m_bModified = true; m_bDisplayUpdateDialog = value; } } 
		}

		[XmlElement("InsertAfter")]
		public bool InsertAfter 
		{ 
			get { return m_bInsertAfter; }
			set { if (m_bInsertAfter != value) { m_bModified = true; m_bInsertAfter = value; } } 
		}

		[XmlElement("SortMode")]
		public int DefaultSortMode 
		{ 
			get { return m_iSortMode; } 
			set { if (m_iSortMode != value) { m_bModified = true; m_iSortMode = value; } } 
		}

        [XmlElement("HideAddressMode")]
        public bool EnAddressMode 
		{ 
			get { return m_bEnAddressMode; } 
			set 
            { 
                if (m_bEnAddressMode != value) 
                { 
                    m_bEnAddressMode = value;
                    m_bModified = true; 
                } 
            } 
        }

        [XmlElement("StretchOutsideOfGroup")]
        public bool EnStretchOutsideOfGroup 
        { 
            get { return m_bEnStretchOutsideOfGroup; }
            set 
            { 
                if (m_bEnStretchOutsideOfGroup != value) 
                { 
                    m_bEnStretchOutsideOfGroup = value;
                    m_bModified = true;
                }
            }
        }

        [XmlElement("StartListView")]
        public bool StartListView
        {
            get { return m_bStartListView; }
            set
            {
                if (m_bStartListView != value)
                {
                    m_bStartListView = value;
                    m_bModified = true;
                }
            }
        }


		/// <summary>
		/// Returns zero for a valid name. A non-zero result from Sasm52.PcdIsSymbolValid is shifted
		/// by 6004, turning it into the message id that Validate passes to GetString.
		/// </summary>
		private int CheckName(String sName)
		{
			int iTest = Sasm52.PcdIsSymbolValid(sName, false);
			if (iTest != 0)
			{
				iTest += 6004;
			}
			return iTest;
		}

		/// <summary>
		/// Checks the group name before the symbol name and stops at the first failure. Without a
		/// GetString callback it still returns false, but sError stays empty, so a false result may
		/// come with no message.
		/// </summary>
		public bool Validate(out String sError)
		{
			sError = String.Empty;

			int iTest = CheckName(m_sDefaultGroupName);
			if (iTest != 0)
			{
				if (GetString != null)
				{
					sError = GetString(iTest, m_sDefaultGroupName);
				}
				return false;
			}

			iTest = CheckName(m_sDefaultSymbolName);
			if (iTest != 0)
			{
				if (GetString != null)
				{
					sError = GetString(iTest, m_sDefaultSymbolName);
				}
				return false;
			}

			return true;
		}

		//
		// Handling of the property bag for the GUI
		//


		[XmlIgnore()]
		public PropertyBag Properties
		{
			// The bag is built on first access and then reused, so changes made to cEnable or the
			// other arrays after that point do not reach the grid.
			get 
			{ 
				if (objPropertyBag == null) 
				{ 
					CreateObjProperties(); 
				} 
				return objPropertyBag; 
			}
		}

		/// <summary>
		/// Computed once, when the type is initialized, from the user's local application data
		/// directory.
		/// </summary>
		public static string SEOptionFile = String.Format("{0}\\SSE52.saiaopt", LanverexLib.GetUserLocalAppDataDir());

		internal string GetPropText(int p_prop)
		{
			return languageManager.GetMessage(String.Format("@onItem{0}", (p_prop + 1).ToString()));
		}

		internal string GetPropDescription(int p_prop)
		{                
			return languageManager.GetMessage(String.Format("@odItem{0}", (p_prop + 1).ToString()));
		}

		/// <summary>
		/// Sets the static LanguageManager.Language to "en" on every build, so the grid texts come
		/// out in English whatever was set earlier. Properties calls this only while the bag is
		/// null, so the handlers are attached once per instance.
		/// </summary>
		private void CreateObjProperties()
		{
			if (languageManager == null)
			{
				languageManager = new LanguageManager(this);
			}

			// Select Language
			LanguageManager.Language = "en"; 

			// Create the PropertyBag
			objPropertyBag = new PropertyBag();

			// Add each enabled property
			for (int i = 0; i < (int)Props.Last; i++)
			{
				if (cEnable[i])
				{
					if (cPropType[i] == "List")
					{
						PropertySpecOptions prop = new PropertySpecOptions(GetPropText(i));
						prop.Category = cPropGroup[i];
						prop.Description = GetPropDescription(i);
						// For the insert choice, j takes 201 and 202, so the list reads keys
						// "@onItem201" and "@onItem202". These must match the keys the handlers
						// compare against through Insert.First and Insert.Symbol - 1.
						for (int j = (int)Insert.First + 1; j < (int)Insert.Last; j++)
						{
							prop.ValuesList.Add(GetPropText(j - 1));
						}
						objPropertyBag.Properties.Add(prop);
					}
					else if (cPropType[i] == "SortList")
					{
						PropertySpecOptions prop = new PropertySpecOptions(GetPropText(i));
						prop.Category = cPropGroup[i];
						prop.Description = GetPropDescription(i);
						// j runs from 251 to 255, so the five choices read keys "@onItem251" to
						// "@onItem255", one for each SortMode between First and Last.
						for (int j = (int)SortMode.First + 1; j < (int)SortMode.Last; j++)
						{
							prop.ValuesList.Add(GetPropText(j - 1));
						}
						objPropertyBag.Properties.Add(prop);
					}
					else if (cPropType[i] == "YesNo")
					{
						PropertySpecOptions prop = new PropertySpecOptions(GetPropText(i));
						prop.Category = cPropGroup[i];
						prop.Description = GetPropDescription(i);
						prop.ValuesList.Add("Yes");
						prop.ValuesList.Add("No");
						objPropertyBag.Properties.Add(prop);
					}
					else
					{
						// Free-text entries carry the .NET type name from cPropType and an empty
						// default value.
						PropertySpec prop = new PropertySpec(GetPropText(i), cPropType[i], cPropGroup[i], GetPropDescription(i), "");
						objPropertyBag.Properties.Add(prop);
					}
				}
			}
			// The handlers are hooked up after all specs are added.
			objPropertyBag.GetValue += new PropertySpecEventHandler(objPropertyBag_GetValue);
			objPropertyBag.SetValue += new PropertySpecEventHandler(objPropertyBag_SetValue);
		}

		/// <summary>
		/// Finds the edited property by its localized name and converts the grid's text back to the
		/// typed value. Yes/No entries are compared case-insensitively with "Yes", so any other
		/// text gives false.
		/// </summary>
		protected void objPropertyBag_SetValue(Object sender, PropertySpecEventArgs e)
		{
			if (e.Property.Name == GetPropText((int)Props.InsertSymbol))
			{
				// Only the text for key 202 sets true; the other choice (key 201) and any
				// unmatched text set false.
				InsertCreateSymbol = (String.Compare(e.Value.ToString(), GetPropText((int)Insert.Symbol - 1)) == 0);
			}
			else if (e.Property.Name == GetPropText((int)Props.EditExternal))
			{
				EnableChangeExternalName = (String.Compare(e.Value.ToString(), "Yes",true) == 0);
			}
			else if (e.Property.Name == GetPropText((int)Props.DefaultName))
			{
				DefaultSymbolName = (String)e.Value;
			}
			else if (e.Property.Name == GetPropText((int)Props.DefaultGroup))
			{
				DefaultGroupName = (String)e.Value;
			}
			else if (e.Property.Name == GetPropText((int)Props.InsertAfter))
			{
				InsertAfter = (String.Compare(e.Value.ToString(), "Yes", true) == 0);
			}
            else if (e.Property.Name == GetPropText((int)Props.HideAddressMode))
            {
                EnAddressMode = (String.Compare(e.Value.ToString(), "Yes", true) == 0);
            }
            else if (e.Property.Name == GetPropText((int)Props.EnStretchOutsideOfGroup))
            {
                EnStretchOutsideOfGroup = (String.Compare(e.Value.ToString(), "Yes", true) == 0);
            }
            else if (e.Property.Name == GetPropText((int)Props.StartListView))
            {
                StartListView = (String.Compare(e.Value.ToString(), "Yes", true) == 0);
            }
            else if (e.Property.Name == GetPropText((int)Props.DisplayRename))
			{
				DisplayRenameDialog = (String.Compare(e.Value.ToString(), "Yes",true) == 0);
			}
			else if (e.Property.Name == GetPropText((int)Props.SortMode))
			{
				// Walks i from 0 to 255 and takes the i whose key "@onItem{i}" matches the chosen
				// text. The loop does not break, so if several keys share that text the highest i
				// wins. Example: choosing the text of "@onItem253" stores 253, SortMode.Type.
				for(int i = 0; i < (int)SortMode.Last; i++)
				{
					if (String.Compare(e.Value.ToString(), GetPropText(i - 1)) == 0)
					{
						DefaultSortMode = i;
					}
				}
			}
		}

		/// <summary>
		/// Inverse of objPropertyBag_SetValue: it converts each stored value to the text the choice
		/// lists hold, so a value read here has to be one of the texts added in
		/// CreateObjProperties.
		/// </summary>
		private void objPropertyBag_GetValue(Object sender, PropertySpecEventArgs e)
		{
			if (e.Property.Name == GetPropText((int)Props.InsertSymbol))
			{
				e.Value = InsertCreateSymbol ? GetPropText((int)Insert.Symbol - 1) : GetPropText((int)Insert.First);
			}
			else if (e.Property.Name == GetPropText((int)Props.EditExternal))
			{
				e.Value = EnableChangeExternalName ? "Yes" : "No";
			}
			else if (e.Property.Name == GetPropText((int)Props.DefaultName))
			{
				e.Value = DefaultSymbolName;
			}
			else if (e.Property.Name == GetPropText((int)Props.DefaultGroup))
			{
				e.Value = DefaultGroupName;
			}
			else if (e.Property.Name == GetPropText((int)Props.InsertAfter))
			{
				e.Value = InsertAfter ? "Yes" : "No";
			}
            else if (e.Property.Name == GetPropText((int)Props.EnStretchOutsideOfGroup))
            {
                e.Value = EnStretchOutsideOfGroup ? "Yes" : "No";
            }
            else if (e.Property.Name == GetPropText((int)Props.StartListView))
            {
                e.Value = StartListView ? "Yes" : "No";
            }
            else if (e.Property.Name == GetPropText((int)Props.HideAddressMode))
			{
				e.Value = EnAddressMode ? "Yes" : "No";
			}
			else if (e.Property.Name == GetPropText((int)Props.SortMode))
			{
				// Subtracting one undoes the plus one in GetPropText, so the stored 251 (None)
				// shows the text of "@onItem251".
				e.Value = GetPropText(DefaultSortMode - 1);
			}
			else if (e.Property.Name == GetPropText((int)Props.DisplayRename))
			{
				e.Value = DisplayRenameDialog ? "Yes" : "No";
			}
		}
		/// <summary>
		/// Resets every option through its property setter, so Modified becomes true only if some
		/// option differed from its default.
		/// </summary>
		public void SetDefaults()
		{
			DefaultGroupName = "Group";
			DefaultSymbolName = "Symbol";
			InsertCreateSymbol = false;
			EnableChangeExternalName = false;
			InsertAfter = false;
            EnStretchOutsideOfGroup = false;
            StartListView = false;
			DisplayRenameDialog = false;
			DefaultSortMode = (int)SortMode.None;
			EnAddressMode = false;
			CreateTagGroupWithPriority = false;
		}
	}
}
