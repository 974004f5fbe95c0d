using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

/// <summary>
/// Drop-down list editor of the property grids. The choices of the row being edited are
/// published in AppContext.string_0 by the grid's owner (its GetValue handler) before the editor
/// opens; the chosen entry becomes the value, and closing the list without a choice keeps it.
/// </summary>
public class ComboListEditor : UITypeEditor
{
	public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
	{
		return UITypeEditorEditStyle.DropDown;
	}

	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		IWindowsFormsEditorService service = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
		string[] choices = AppContext.string_0;
		if (service == null || choices == null)
		{
			return value;
		}
		ListBox listBox = new ListBox();
		listBox.BorderStyle = BorderStyle.None;
		listBox.IntegralHeight = true;
		listBox.Items.AddRange(choices);
		listBox.Height = Math.Min(choices.Length, 12) * listBox.ItemHeight + 4;
		string current = value?.ToString();
		for (int i = 0; i < choices.Length; i++)
		{
			if (string.Equals(choices[i], current, StringComparison.InvariantCultureIgnoreCase))
			{
				listBox.SelectedIndex = i;
				break;
			}
		}
		bool chosen = false;
		listBox.Click += delegate
		{
			chosen = true;
			service.CloseDropDown();
		};
		listBox.KeyDown += delegate(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				chosen = true;
				service.CloseDropDown();
			}
		};
		service.DropDownControl(listBox);
		if (chosen && listBox.SelectedItem != null)
		{
			value = ConvertChoice(context, listBox.SelectedItem.ToString(), value);
		}
		listBox.Dispose();
		return value;
	}

	/// <summary>Keeps the row's value type: a choice is converted when the row holds another type.</summary>
	protected static object ConvertChoice(ITypeDescriptorContext context, string choice, object value)
	{
		Type type = context?.PropertyDescriptor?.PropertyType;
		if (type == null || type == typeof(string) || type == typeof(object))
		{
			return choice;
		}
		try
		{
			return context.PropertyDescriptor.Converter.ConvertFromString(context, CultureInfo.CurrentCulture, choice);
		}
		catch
		{
			return value;
		}
	}
}

/// <summary>Drop-down list of choices whose value may also be typed in the grid cell.</summary>
public class ComboEditEditor : ComboListEditor
{
}

/// <summary>Drop-down list of choices (list-type fields of the layer and option grids).</summary>
public class ListEditor : ComboListEditor
{
}

/// <summary>Drop-down list of choices (list fields of the shape property grids).</summary>
public class ListEditorType : ComboListEditor
{
}

/// <summary>"..." button editor of the conduit Transect row: the transect editor in select mode.</summary>
public class ChoiceEditorType : ButtonEditor
{
	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		using (FormTransect form = new FormTransect(AppContext.MainForm, true, Title(context), null))
		{
			form.flagSettingKey = value?.ToString();
			return Picked(context, form, () => form.flagSettingKey, value);
		}
	}
}

/// <summary>Drop-down list of choices (selector rows of the shape property grids).</summary>
public class SelectorEditorType : ComboListEditor
{
}

/// <summary>Drop-down list of lookup values of a currency field.</summary>
public class CurrencyComboEditor : ComboListEditor
{
}

/// <summary>
/// "..." button editor of the property grids: opens the text editor on the row's value, and the
/// edited text becomes the value when the editor is closed with OK.
/// </summary>
public class ButtonEditor : UITypeEditor
{
	public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
	{
		return UITypeEditorEditStyle.Modal;
	}

	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		bool readOnly = context?.PropertyDescriptor != null && context.PropertyDescriptor.IsReadOnly;
		string title = context?.PropertyDescriptor?.DisplayName ?? string.Empty;
		using (FormTextEditor editor = new FormTextEditor(AppContext.MainForm, readOnly, title))
		{
			editor.SetText(value?.ToString() ?? string.Empty);
			if (editor.ShowDialog() == DialogResult.OK && !readOnly)
			{
				value = ConvertText(context, editor.GetText(), value);
			}
		}
		return value;
	}

	protected static string Title(ITypeDescriptorContext context)
	{
		return context?.PropertyDescriptor?.DisplayName ?? string.Empty;
	}

	/// <summary>Shows a picker opened in select mode; the ID it gives back with OK becomes the value.</summary>
	protected static object Picked(ITypeDescriptorContext context, Form picker, Func<string> picked, object value)
	{
		if (picker.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(picked()) && !(context?.PropertyDescriptor?.IsReadOnly ?? false))
		{
			return picked();
		}
		return value;
	}

	private static object ConvertText(ITypeDescriptorContext context, string text, object value)
	{
		Type type = context?.PropertyDescriptor?.PropertyType;
		if (type == null || type == typeof(string) || type == typeof(object))
		{
			return text;
		}
		try
		{
			return context.PropertyDescriptor.Converter.ConvertFromString(context, CultureInfo.CurrentCulture, text);
		}
		catch
		{
			return value;
		}
	}
}

/// <summary>"..." button editor of the aquifer, seasonal and inflow pattern rows: the pattern editor in select mode.</summary>
public class ButtonEditor2 : ButtonEditor
{
	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		using (FormPattern form = new FormPattern(AppContext.MainForm, true, Title(context), null))
		{
			form.selectedPatternId = value?.ToString();
			return Picked(context, form, () => form.selectedPatternId, value);
		}
	}
}

/// <summary>"..." button editor of the time series rows: the time series editor in select mode.</summary>
public class ButtonEditor3 : ButtonEditor
{
	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		using (FormTSEditor form = new FormTSEditor(AppContext.MainForm, true, Title(context), null))
		{
			form.InitialSeriesId = value?.ToString();
			return Picked(context, form, () => form.InitialSeriesId, value);
		}
	}
}

/// <summary>"..." button editor of the layer fields that are edited in the viewer.</summary>
public class ButtonEditorType : ButtonEditor
{
}

/// <summary>
/// "..." button editor of the curve rows: the curve editor in select mode, on the kind of the row's
/// field (the fields below, in the order of FormCurve's kinds from Diversion; another field opens
/// the kind used last).
/// </summary>
public class CurveEditorType : ButtonEditor
{
	private static readonly string[] CurveFields = { "DivCurve", "PumpCurve", "RatingCurv", "ShapeCurve", "CurveName", "TidalCurve", "CoeffCurve" };

	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		int kind = Array.IndexOf(CurveFields, (context?.PropertyDescriptor as PCSWMM.CustomProperty.LayerFieldDescriptor)?.GetItem().GetKey());
		using (FormCurve form = new FormCurve(AppContext.MainForm, true, Title(context), null))
		{
			form.CurrentObjectType = kind < 0 ? 0 : 15 + kind;
			form.SelectedCurveId = value?.ToString();
			return Picked(context, form, () => form.SelectedCurveId, value);
		}
	}
}

/// <summary>"..." button editor of the conduit Street row: the street editor in select mode.</summary>
public class PatternEditorType : ButtonEditor
{
	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		using (FormStreetEditor form = new FormStreetEditor(AppContext.MainForm, true))
		{
			form.SelectedStreetIds = value?.ToString();
			return Picked(context, form, () => form.SelectedStreetIds, value);
		}
	}
}

/// <summary>"..." button editor of free text rows.</summary>
public class StringEditor : ButtonEditor
{
}

/// <summary>File name editor of the file rows: the open-file dialog.</summary>
public class FileEditor : FileNameEditor
{
}

/// <summary>File name editor of the file fields of the shape grids.</summary>
public class FileEditorType : FileNameEditor
{
}

/// <summary>File name editor of the image path of the print objects.</summary>
public class FilePathEditor : FileNameEditor
{
}

/// <summary>Colour editor of the colour rows.</summary>
public class ColorEditor : System.Drawing.Design.ColorEditor
{
}

/// <summary>Colour editor of the location styles of the graph.</summary>
public class ColorEditor2 : System.Drawing.Design.ColorEditor
{
}

/// <summary>Date and time drop-down of the date fields: the date editor form.</summary>
public class DateEditor : UITypeEditor
{
	public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
	{
		return UITypeEditorEditStyle.DropDown;
	}

	public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
	{
		IWindowsFormsEditorService service = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
		if (service == null)
		{
			return value;
		}
		FormDateEditor form = new FormDateEditor(service);
		form.TopLevel = false;
		DateTime start = value is DateTime ? (DateTime)value : default(DateTime);
		form.SelectedDate = start;
		service.DropDownControl(form);
		// Year 1 means the form was closed without OK (it starts from now in that case).
		if (form.SelectedDate.Year != 1 && form.SelectedDate != start)
		{
			value = form.SelectedDate;
		}
		form.Dispose();
		return value;
	}
}

/// <summary>
/// Currency fields: shown with the currency format of the current culture, read back with or
/// without the currency sign.
/// </summary>
public class CurrencyEditor : DoubleConverter
{
	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		if (destinationType == typeof(string) && value is double)
		{
			return ((double)value).ToString("C", culture ?? CultureInfo.CurrentCulture);
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		string text = value as string;
		if (text != null && double.TryParse(text, NumberStyles.Currency, culture ?? CultureInfo.CurrentCulture, out double result))
		{
			return result;
		}
		return base.ConvertFrom(context, culture, value);
	}
}

/// <summary>Style of a print text box; the property is not browsable, so nothing is edited here.</summary>
public class StyleEditor : UITypeEditor
{
}
