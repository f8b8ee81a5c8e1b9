// Stand-in for the public PropertyBag library (Flobbster.Windows.Forms), which no registry serves:
// a bag of property specifications that a PropertyGrid shows and edits; values are read and
// written through the bag's GetValue and SetValue events.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Flobbster.Windows.Forms
{
	/// <summary> One property of a PropertyBag. </summary>
	public class PropertySpec
	{
		public string Name;
		public string TypeName;
		public string Category;
		public string Description;
		public object DefaultValue;

		public PropertySpec(string name, string type, string category, string description, object defaultValue)
		{
			Name = name;
			TypeName = type;
			Category = category;
			Description = description;
			DefaultValue = defaultValue;
		}

		/// <summary> Converter of the value in the grid; null for the type's own. </summary>
		public virtual TypeConverter Converter
		{
			get { return null; }
		}
	}

	public class PropertySpecEventArgs : EventArgs
	{
		private PropertySpec m_Property;

		public PropertySpecEventArgs(PropertySpec property, object value)
		{
			m_Property = property;
			Value = value;
		}

		public PropertySpec Property
		{
			get { return m_Property; }
		}

		public object Value { get; set; }
	}

	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);

	/// <summary> Properties that a PropertyGrid shows as those of one object. </summary>
	public class PropertyBag : ICustomTypeDescriptor
	{
		private List<PropertySpec> m_Properties = new List<PropertySpec>();

		public event PropertySpecEventHandler GetValue;
		public event PropertySpecEventHandler SetValue;

		public List<PropertySpec> Properties
		{
			get { return m_Properties; }
		}

		private class SpecDescriptor : PropertyDescriptor
		{
			private PropertyBag m_Bag;
			private PropertySpec m_Spec;

			public SpecDescriptor(PropertyBag bag, PropertySpec spec)
				: base(spec.Name, new Attribute[] { new CategoryAttribute(spec.Category), new DescriptionAttribute(spec.Description) })
			{
				m_Bag = bag;
				m_Spec = spec;
			}

			public override Type ComponentType { get { return typeof(PropertyBag); } }
			public override bool IsReadOnly { get { return false; } }
			public override Type PropertyType { get { return Type.GetType(m_Spec.TypeName ?? "") ?? typeof(string); } }
			public override TypeConverter Converter { get { return m_Spec.Converter ?? base.Converter; } }
			/// <summary>
			/// Reset and serialization are always off in this stub, so the grid cannot reset a
			/// value to DefaultValue; the library's descriptor allows a reset when DefaultValue is
			/// not null and the current value differs from it, and resetting sets DefaultValue back
			/// through SetValue.
			/// </summary>
			public override bool CanResetValue(object component) { return false; }
			public override void ResetValue(object component) { }
			public override bool ShouldSerializeValue(object component) { return false; }

			public override object GetValue(object component)
			{
				PropertySpecEventArgs e = new PropertySpecEventArgs(m_Spec, m_Spec.DefaultValue);
				if (m_Bag.GetValue != null)
					m_Bag.GetValue(m_Bag, e);
				return e.Value;
			}

			public override void SetValue(object component, object value)
			{
				if (m_Bag.SetValue != null)
					m_Bag.SetValue(m_Bag, new PropertySpecEventArgs(m_Spec, value));
			}
		}

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			return GetProperties();
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return new PropertyDescriptorCollection(m_Properties.ConvertAll<PropertyDescriptor>(spec => new SpecDescriptor(this, spec)).ToArray());
		}

		public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
		public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
		public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
		public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
		public EventDescriptor GetDefaultEvent() { return null; }
		public PropertyDescriptor GetDefaultProperty() { return null; }
		public object GetEditor(Type editorBaseType) { return null; }
		public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
		public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
		public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
	}
}
