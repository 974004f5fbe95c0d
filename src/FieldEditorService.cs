using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using PCSWMM.LyrProp;

/// <summary>
/// Property value UI service of a layer field row of the attribute grid (ExtendedPropertyGrid):
/// a field with a description gets an information glyph beside its value, whose tooltip is the
/// description. Handlers added by others are asked as well.
/// </summary>
internal class FieldEditorService : IPropertyValueUIService
{
	private readonly TField field;

	private PropertyValueUIHandler handlers;

	public event EventHandler PropertyUIValueItemsChanged;

	public FieldEditorService(TField field)
	{
		this.field = field;
	}

	public void AddPropertyValueUIHandler(PropertyValueUIHandler newHandler)
	{
		handlers += newHandler;
	}

	public void RemovePropertyValueUIHandler(PropertyValueUIHandler newHandler)
	{
		handlers -= newHandler;
	}

	public PropertyValueUIItem[] GetPropertyUIValueItems(ITypeDescriptorContext context, PropertyDescriptor propDesc)
	{
		System.Collections.ArrayList items = new System.Collections.ArrayList();
		if (field != null && !string.IsNullOrEmpty(field.Description))
		{
			Image image = PCSWMM.Properties.Resources.information;
			items.Add(new PropertyValueUIItem(new Bitmap(image, 12, 12), delegate { }, field.Description));
		}
		handlers?.Invoke(context, propDesc, items);
		PropertyValueUIItem[] result = new PropertyValueUIItem[items.Count];
		items.CopyTo(result);
		return result;
	}

	public void NotifyPropertyValueUIItemsChanged()
	{
		PropertyUIValueItemsChanged?.Invoke(this, EventArgs.Empty);
	}
}
