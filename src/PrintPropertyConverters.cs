using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Globalization;
using PCSWMM;
using PCSWMM.Print;

/// <summary>
/// Text property of a print object chosen from a list (the property grid shows a drop-down of
/// the standard values); the list is built each time the grid asks.
/// </summary>
public abstract class ChoiceNameConverter : StringConverter
{
	public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
	{
		return true;
	}

	public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
	{
		return true;
	}

	public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
	{
		List<string> names = new List<string>();
		try
		{
			AddNames(context, names);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return new StandardValuesCollection(names);
	}

	protected abstract void AddNames(ITypeDescriptorContext context, List<string> names);

	/// <summary>Names of the favourites of a store (saved maps, graphs, profiles).</summary>
	protected static void AddFavoriteNames(IFavoriteStore store, List<string> names)
	{
		if (store == null)
		{
			return;
		}
		List<BaseFavorite> favorites = new List<BaseFavorite>();
		store.LoadList(favorites);
		foreach (BaseFavorite favorite in favorites)
		{
			if (!string.IsNullOrEmpty(favorite.Name) && !names.Contains(favorite.Name))
			{
				names.Add(favorite.Name);
			}
		}
	}

	/// <summary>The page of the print object being edited.</summary>
	protected static PrintPage GetPage(ITypeDescriptorContext context)
	{
		object instance = context?.Instance;
		if (instance is object[] array && array.Length > 0)
		{
			instance = array[0];
		}
		return instance as PrintPage ?? (instance as TPrintObject)?.TopPage;
	}
}

/// <summary>Map of a legend or scale bar: the names of the maps on the same page.</summary>
public class MapNameConverter : ChoiceNameConverter
{
	protected override void AddNames(ITypeDescriptorContext context, List<string> names)
	{
		PrintPage page = GetPage(context);
		if (page == null)
		{
			return;
		}
		foreach (object control in page.Controls)
		{
			if (control is PrintableMap map && !string.IsNullOrEmpty(map.Name))
			{
				names.Add(map.Name);
			}
		}
	}
}

/// <summary>Saved map shown by a page map: the map favourites.</summary>
public class SavedMapConverter : ChoiceNameConverter
{
	protected override void AddNames(ITypeDescriptorContext context, List<string> names)
	{
		AddFavoriteNames(AppContext.MainForm?.MapPanel, names);
	}
}

/// <summary>Graph of a page graph: the graph favourites.</summary>
public class GraphNameConverter : ChoiceNameConverter
{
	protected override void AddNames(ITypeDescriptorContext context, List<string> names)
	{
		AddFavoriteNames(AppContext.MainForm?.Graph, names);
	}
}

/// <summary>Profile of a page profile: the live profile of the profile panel, then the saved profiles.</summary>
public class ProfileNameConverter : ChoiceNameConverter
{
	protected override void AddNames(ITypeDescriptorContext context, List<string> names)
	{
		names.Add(ProfileView.GetReservedName());
		AddFavoriteNames(AppContext.MainForm?.HydraulicPanel, names);
	}
}

/// <summary>Units of a page: the two unit system names.</summary>
public class UnitsToDisplayConverter : ChoiceNameConverter
{
	protected override void AddNames(ITypeDescriptorContext context, List<string> names)
	{
		names.AddRange(TPrintObject.UnitsNames);
	}
}

/// <summary>Printer of a page: the installed printers.</summary>
public class PrinterConverter : ChoiceNameConverter
{
	protected override void AddNames(ITypeDescriptorContext context, List<string> names)
	{
		foreach (string printer in PrinterSettings.InstalledPrinters)
		{
			names.Add(printer);
		}
	}
}

/// <summary>Paper of a page: the paper sizes of the page's printer (the default printer without one).</summary>
public class PaperConverter : ChoiceNameConverter
{
	protected override void AddNames(ITypeDescriptorContext context, List<string> names)
	{
		PrinterSettings settings = new PrinterSettings();
		string printer = GetPage(context)?.Printer;
		if (!string.IsNullOrEmpty(printer))
		{
			settings.PrinterName = printer;
		}
		foreach (PaperSize size in settings.PaperSizes)
		{
			if (!names.Contains(size.PaperName))
			{
				names.Add(size.PaperName);
			}
		}
	}
}

/// <summary>Number of a sequence link: 0 (no link) is shown empty, and an empty text gives 0.</summary>
public class NumberConverter : Int32Converter
{
	public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
	{
		if (destinationType == typeof(string) && value is int number && number == 0)
		{
			return string.Empty;
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		if (value is string text && string.IsNullOrWhiteSpace(text))
		{
			return 0;
		}
		return base.ConvertFrom(context, culture, value);
	}
}

/// <summary>FloatSize in the property grid: "width,height" text, expandable into Width and Height.</summary>
public class FloatSizeConverter : ExpandableObjectConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
	{
		return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		if (value is string text)
		{
			return new FloatSize(text);
		}
		return base.ConvertFrom(context, culture, value);
	}

	public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
	{
		return true;
	}

	public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
	{
		return new FloatSize((float)propertyValues["Width"], (float)propertyValues["Height"]);
	}
}

/// <summary>FloatPoint in the property grid: "x,y" text, expandable into X and Y.</summary>
public class FloatPointConverter : ExpandableObjectConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
	{
		return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
	}

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
	{
		if (value is string text)
		{
			return new FloatPoint(text);
		}
		return base.ConvertFrom(context, culture, value);
	}

	public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
	{
		return true;
	}

	public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
	{
		return new FloatPoint((float)propertyValues["X"], (float)propertyValues["Y"]);
	}
}
