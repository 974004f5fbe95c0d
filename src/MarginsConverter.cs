/*
 * Converts PageMargins values to and from text for a property grid and rebuilds them from edited
 * child properties. ConvertTo writes the four sides in the current culture, joined by its list
 * separator. ConvertFrom reads back either one number for all sides or four numbers in left, top,
 * right, bottom order. CreateInstance checks the selected grid item's label on the PageSetup,
 * reached directly or through a TPrintObject, to choose between the single "All" value and the
 * four sides.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using PCSWMM.Print;

public class MarginsConverter : ExpandableObjectConverter
{
	/// <summary>
	/// Returning true lets the grid rebuild the whole value through CreateInstance after a child
	/// property is edited.
	/// </summary>
	public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
	{
		return true;
	}

	public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
	{
		// The caller's attributes are ignored and this fixed filter is passed to the base instead.
		return base.GetProperties(context, value, new Attribute[]
		{
			new BrowsableAttribute(false),
			new PropertyFilterAttribute(true)
		});
	}

	public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
	{
		string text = null;
		// Any count other than five returns null before any key is read.
		if (propertyValues.Count != 5)
		{
			return null;
		}
		PageSetup pageSetup = context.Instance as PageSetup;
		if (pageSetup != null)
		{
			text = pageSetup.propertyGrid.SelectedGridItem.Label;
		}
		else
		{
			TPrintObject pobj = context.Instance as TPrintObject;
			if (pobj != null)
			{
				text = pobj.TopPage.PageSetup.propertyGrid.SelectedGridItem.Label;
			}
		}
		// When the label equals the localized string with key "2048", only "All" is used, and a
		// negative value returns null. Otherwise, including when no label was found, the four
		// sides are read.
		if (text == Localizer2.GetLocalizedString("2048"))
		{
			float num = (float)propertyValues["All"];
			if (num >= 0f)
			{
				return new PageMargins(num);
			}
			return null;
		}
		else
		{
			float left = (float)propertyValues["Left"];
			float top = (float)propertyValues["Top"];
			float right = (float)propertyValues["Right"];
			float bottom = (float)propertyValues["Bottom"];
			return new PageMargins(left, top, right, bottom);
		}
	}

	private string FormatMargins(object value)
	{
		PageMargins margins = (PageMargins)value;
		if (margins == null)
		{
			return string.Empty;
		}
		// Shown in the current culture, split by its list separator, as ParseMargins reads it back.
		string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
		if (separator.Length != 1)
		{
			separator = ",";
		}
		return string.Format(CultureInfo.CurrentCulture, "{0}{4} {1}{4} {2}{4} {3}", margins.Left, margins.Top, margins.Right, margins.Bottom, separator);
	}

	public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
	{
		if (destinationType == typeof(string))
		{
			return true;
		}
		return base.CanConvertTo(context, destinationType);
	}

	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		if (destinationType == typeof(string))
		{
			return this.FormatMargins(value);
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}

	private PageMargins ParseMargins(object value)
	{
		string text = (string)value;
		float single;
		// Text that parses whole as one number, such as "5", gives equal margins on all sides.
		if (float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out single))
		{
			return new PageMargins(single);
		}
		string listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
		// The culture's separator is used only when it is one character, is not a comma and
		// appears in the text; otherwise the text is split on commas. For example, "1; 2; 3; 4"
		// with a semicolon separator gives four parts.
		string[] array = text.Split(new char[]
		{
			(listSeparator.Length == 1 && listSeparator != "," && text.Contains(listSeparator)) ? listSeparator[0] : ','
		});
		PageMargins result;
		if (array.Length == 1)
		{
			try
			{
				float all = Convert.ToSingle(array[0]);
				result = new PageMargins(all);
				return result;
			}
			catch
			{
				throw new ArgumentException("Could not convert values");
			}
		}
		// Only one or four parts are accepted; any other count throws.
		if (array.Length != 4)
		{
			throw new ArgumentException("Could not convert object");
		}
		try
		{
			// Convert.ToSingle uses the current culture and allows the space left after each
			// separator. Any failure is rethrown as an ArgumentException.
			float left = Convert.ToSingle(array[0]);
			float top = Convert.ToSingle(array[1]);
			float right = Convert.ToSingle(array[2]);
			float bottom = Convert.ToSingle(array[3]);
			result = new PageMargins(left, top, right, bottom);
		}
		catch
		{
			throw new ArgumentException("Could not convert values");
		}
		return result;
	}

	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
	{
		if (sourceType == typeof(string))
		{
			return true;
		}
		return base.CanConvertFrom(context, sourceType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		if (value is string)
		{
			return this.ParseMargins(value);
		}
		return base.ConvertFrom(context, culture, value);
	}
}
