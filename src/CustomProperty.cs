using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PCSWMM
{
	/// <summary>
	/// The object a PropertyGrid shows for a set of rows built at run time. Each row is a
	/// CustomPropertyItem; the grid reads and writes the rows through LayerFieldDescriptor, which
	/// asks the owner through the GetValue and SetValue events when someone listens. The
	/// descriptors are built anew each time the grid asks, so they always follow the rows.
	/// </summary>
	public class CustomProperty : ICustomTypeDescriptor
	{
		private readonly ItemList properties = new ItemList();

		public event LegendItemChangedHandler GetValue;

		public event LegendItemChangedHandler SetValue;

		public ItemList Properties
		{
			get { return properties; }
		}

		/// <summary>Called after the rows changed; the grid gets descriptors of the current rows on
		/// its next request, so there is nothing to rebuild here.</summary>
		public void RefreshProperties()
		{
		}

		public void RefreshRows()
		{
			RefreshProperties();
		}

		public void NotifyChanged()
		{
			RefreshProperties();
		}

		internal object OnGetValue(CustomPropertyItem item)
		{
			if (GetValue == null)
			{
				return item.GetCurrentValue();
			}
			PropertyEventArgs e = new PropertyEventArgs(item, null);
			GetValue(this, e);
			return e.GetValue();
		}

		internal void OnSetValue(CustomPropertyItem item, object value)
		{
			if (SetValue == null)
			{
				item.SetValue(value);
				return;
			}
			SetValue(this, new PropertyEventArgs(item, value));
		}

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			List<PropertyDescriptor> list = new List<PropertyDescriptor>();
			foreach (CustomPropertyItem item in properties)
			{
				list.Add(new LayerFieldDescriptor(this, item, attributes, list.Count));
			}
			return new PropertyDescriptorCollection(list.ToArray());
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(null);
		}

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return null;
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

		/// <summary>The rows, in the order the grid shows them within a category.</summary>
		public class ItemList : List<CustomPropertyItem>
		{
			public void InsertAt(int index, CustomPropertyItem item)
			{
				Insert(index, item);
			}
		}

		/// <summary>One grid row: name, category, description, editor and converter come from the item.</summary>
		public class LayerFieldDescriptor : PropertyDescriptor
		{
			private readonly CustomProperty owner;

			private readonly CustomPropertyItem item;

			// A row is named by its caption; a row whose caption (a localized text) is empty, by its position.
			public LayerFieldDescriptor(CustomProperty owner, CustomPropertyItem item, Attribute[] attributes, int position)
				: base(string.IsNullOrEmpty(item.GetCaption()) ? "#" + position : item.GetCaption(), BuildAttributes(item, attributes))
			{
				this.owner = owner;
				this.item = item;
			}

			private static Attribute[] BuildAttributes(CustomPropertyItem item, Attribute[] attributes)
			{
				List<Attribute> list = new List<Attribute>();
				if (attributes != null)
				{
					list.AddRange(attributes);
				}
				list.Add(new DisplayNameAttribute(item.GetDisplayName()));
				list.Add(new CategoryAttribute(item.GetCategory() ?? string.Empty));
				list.Add(new DescriptionAttribute(item.GetDescription() ?? string.Empty));
				// Either type may be an editor or a type converter; the first editor wins.
				Type[] types = { item.GetEditorType(), item.GetSecondEditorType() };
				bool hasEditor = false;
				foreach (Type type in types)
				{
					if (type == null)
					{
						continue;
					}
					if (typeof(TypeConverter).IsAssignableFrom(type))
					{
						list.Add(new TypeConverterAttribute(type));
					}
					else if (!hasEditor)
					{
						list.Add(new EditorAttribute(type, typeof(System.Drawing.Design.UITypeEditor)));
						hasEditor = true;
					}
				}
				return list.ToArray();
			}

			public CustomPropertyItem GetItem()
			{
				return item;
			}

			public override Type ComponentType
			{
				get { return typeof(CustomProperty); }
			}

			public override bool IsReadOnly
			{
				get { return item.IsReadOnly(); }
			}

			public override Type PropertyType
			{
				get { return item.GetValueType() ?? typeof(string); }
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			public override object GetValue(object component)
			{
				return owner.OnGetValue(item);
			}

			public override void ResetValue(object component)
			{
			}

			public override void SetValue(object component, object value)
			{
				owner.OnSetValue(item, value);
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}
		}
	}
}
