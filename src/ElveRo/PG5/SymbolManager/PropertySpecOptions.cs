/*
 * Declares a string property for a property grid whose editor offers the entries of ValuesList as
 * a fixed drop-down, through a nested StringConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Flobbster.Windows.Forms;

namespace ElveRo.PG5.SymbolManager
{
	/// <summary>
	/// A text property whose value is chosen from a drop-down list of ValuesList.
	/// </summary>
	public class PropertySpecOptions : PropertySpec
	{
		public List<string> ValuesList = new List<string>();

		public PropertySpecOptions(string name)
			: base(name, typeof(string).ToString(), null, null, null)
		{
		}

		public override TypeConverter Converter
		{
			// A new converter on each read shares the ValuesList itself, so entries added later
			// still show.
			get { return new ValuesListConverter(ValuesList); }
		}

		private class ValuesListConverter : StringConverter
		{
			private List<string> m_Values;

			public ValuesListConverter(List<string> values)
			{
				m_Values = values;
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
			/// <summary>
			/// True limits the value to the listed entries, with no free text.
			/// </summary>
			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return new StandardValuesCollection(m_Values);
			}
		}
	}
}
