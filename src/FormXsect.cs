using System;
using System.Windows.Forms;

// Form of the program's own, written from its callers: the catalog of conduit cross-section
// shapes (keyword and geometry labels by shape index) with its standard pipe sizes, and the
// editor entry point for street sections.
public class FormXsect : Form
{
	/// <summary>
	/// A standard pipe size in inches: rise (Geom1 of a horizontal shape) and span.
	/// </summary>
	internal struct GStruct0
	{
		private readonly double rise;

		private readonly double span;

		internal GStruct0(double rise, double span)
		{
			this.rise = rise;
			this.span = span;
		}

		/// <summary>Rise in project length units (feet or metres).</summary>
		internal double GetRise(FieldCatalog.TUnitSystem unitSystem)
		{
			return FormXsect.FromInches(this.rise, unitSystem);
		}

		/// <summary>Span in project length units (feet or metres).</summary>
		internal double GetSpan(FieldCatalog.TUnitSystem unitSystem)
		{
			return FormXsect.FromInches(this.span, unitSystem);
		}
	}

	/// <summary>
	/// A shape's names, as the sensitivity page reads them.
	/// </summary>
	internal class ShapeType
	{
		internal string[] Names;
	}

	/// <summary>Standard elliptical concrete pipe sizes (ASTM C507), rise x span in inches.</summary>
	internal static readonly GStruct0[] ellipticalSizes = new GStruct0[]
	{
		new GStruct0(14, 23), new GStruct0(19, 30), new GStruct0(22, 34), new GStruct0(24, 38),
		new GStruct0(27, 42), new GStruct0(29, 45), new GStruct0(32, 49), new GStruct0(34, 53),
		new GStruct0(38, 60), new GStruct0(43, 68), new GStruct0(48, 76), new GStruct0(53, 83),
		new GStruct0(58, 91), new GStruct0(63, 98), new GStruct0(68, 106), new GStruct0(72, 113),
		new GStruct0(77, 121), new GStruct0(82, 128), new GStruct0(87, 136), new GStruct0(92, 143),
		new GStruct0(97, 151), new GStruct0(106, 166), new GStruct0(116, 180)
	};

	/// <summary>Standard arch concrete pipe sizes (ASTM C506), rise x span in inches.</summary>
	internal static readonly GStruct0[] archSizes = new GStruct0[]
	{
		new GStruct0(11, 18), new GStruct0(13.5, 22), new GStruct0(15.5, 26), new GStruct0(18, 28.5),
		new GStruct0(22.5, 36.25), new GStruct0(26.625, 43.75), new GStruct0(31.3125, 51.125), new GStruct0(36, 58.5),
		new GStruct0(40, 65), new GStruct0(45, 73), new GStruct0(54, 88), new GStruct0(62, 102),
		new GStruct0(72, 115), new GStruct0(77.5, 122), new GStruct0(87.125, 138), new GStruct0(96.875, 154),
		new GStruct0(106.5, 168.75)
	};

	/// <summary>
	/// Shape keyword and the labels of Geom2 to Geom4 (empty when the parameter is not used), by
	/// shape index. Geom1 is always the maximum depth.
	/// </summary>
	private static readonly string[,] ShapeData = new string[,]
	{
		{ "RECT_OPEN", "Bottom Width", "", "" },
		{ "TRAPEZOIDAL", "Bottom Width", "Left Slope", "Right Slope" },
		{ "TRIANGULAR", "Top Width", "", "" },
		{ "PARABOLIC", "Top Width", "", "" },
		{ "POWER", "Top Width", "Exponent", "" },
		{ "IRREGULAR", "", "", "" },
		{ "STREET", "", "", "" },
		{ "CIRCULAR", "", "", "" },
		{ "FORCE_MAIN", "Roughness", "", "" },
		{ "FILLED_CIRCULAR", "Sediment Depth", "", "" },
		{ "RECT_CLOSED", "Width", "", "" },
		{ "HORIZ_ELLIPSE", "Max. Width", "Size Code", "" },
		{ "VERT_ELLIPSE", "Max. Width", "Size Code", "" },
		{ "ARCH", "Max. Width", "Size Code", "" },
		{ "RECT_TRIANGULAR", "Top Width", "Triangle Height", "" },
		{ "RECT_ROUND", "Top Width", "Bottom Radius", "" },
		{ "MODBASKETHANDLE", "Bottom Width", "Top Radius", "" },
		{ "EGG", "", "", "" },
		{ "HORSESHOE", "", "", "" },
		{ "GOTHIC", "", "", "" },
		{ "CATENARY", "", "", "" },
		{ "SEMIELLIPTICAL", "", "", "" },
		{ "BASKETHANDLE", "", "", "" },
		{ "SEMICIRCULAR", "", "", "" },
		{ "CUSTOM", "", "", "" },
		{ "DUMMY", "", "", "" }
	};

	private static ImportRecord[] shapes;

	private static double FromInches(double inches, FieldCatalog.TUnitSystem unitSystem)
	{
		if (unitSystem == FieldCatalog.TUnitSystem.SI)
		{
			return Math.Round(inches * 0.0254, 4);
		}
		return Math.Round(inches / 12.0, 4);
	}

	/// <summary>
	/// Clears the cached shape records so they are built again (after a language change).
	/// </summary>
	internal static void ClearShapeCache()
	{
		FormXsect.shapes = null;
	}

	/// <summary>
	/// The cross-section shapes by index. values[0] is the keyword, values[1..3] the labels of
	/// Geom2 to Geom4; the elliptical and arch shapes carry their index as status (size codes).
	/// </summary>
	internal static ImportRecord[] GetShapes()
	{
		if (FormXsect.shapes == null)
		{
			int count = FormXsect.ShapeData.GetLength(0);
			ImportRecord[] records = new ImportRecord[count];
			for (int i = 0; i < count; i++)
			{
				records[i] = new ImportRecord(FormXsect.ShapeData[i, 0], FormXsect.ShapeData[i, 1], FormXsect.ShapeData[i, 2], FormXsect.ShapeData[i, 3]).WithTitle(FormXsect.ShapeData[i, 0]);
				if (i == 11 || i == 12 || i == 13)
				{
					records[i].ApplyStatus(i);
				}
			}
			FormXsect.shapes = records;
		}
		return FormXsect.shapes;
	}

	internal static ShapeType[] GetShapeTypes()
	{
		ImportRecord[] records = FormXsect.GetShapes();
		ShapeType[] result = new ShapeType[records.Length];
		for (int i = 0; i < records.Length; i++)
		{
			result[i] = new ShapeType();
			result[i].Names = new string[] { records[i].values[0] };
		}
		return result;
	}

	/// <summary>
	/// Index of the shape of the given keyword, ignoring case; -1 when unknown.
	/// </summary>
	internal static int FindShapeIndex(string shapeName)
	{
		ImportRecord[] records = FormXsect.GetShapes();
		for (int i = 0; i < records.Length; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(records[i].values[0], shapeName))
			{
				return i;
			}
		}
		return -1;
	}

	internal static int GetShapeIndex(string shapeName)
	{
		return FormXsect.FindShapeIndex(shapeName);
	}

	/// <summary>
	/// The shape record of the given keyword, or null.
	/// </summary>
	internal static ImportRecord FindShapeRecord(string shapeName)
	{
		int index = FormXsect.FindShapeIndex(shapeName);
		return index < 0 ? null : FormXsect.GetShapes()[index];
	}

	internal static ImportRecord GetOption(string shapeName)
	{
		return FormXsect.FindShapeRecord(shapeName);
	}

	internal static string GetShapeKeyword(int index)
	{
		return FormXsect.GetShapes()[index].values[0];
	}

	internal static string GetShapeName(int index)
	{
		return FormXsect.GetShapeKeyword(index);
	}

	/// <summary>
	/// Turns Geom1 into the section's open depth: a filled circular pipe loses its sediment depth
	/// (Geom2).
	/// </summary>
	internal static void SubtractSedimentDepth(string shapeName, double geom2, FieldCatalog.TUnitSystem unitSystem, ref double geom1)
	{
		if (FormXsect.FindShapeIndex(shapeName) == 9)
		{
			geom1 = Math.Max(0.0, geom1 - geom2);
		}
	}

	internal static void ComputeMaxDepth(string shapeName, double geom2, FieldCatalog.TUnitSystem unitSystem, ref double geom1)
	{
		FormXsect.SubtractSedimentDepth(shapeName, geom2, unitSystem, ref geom1);
	}

	private static int FindSize(GStruct0[] sizes, double rise, double span, FieldCatalog.TUnitSystem unitSystem)
	{
		for (int i = 0; i < sizes.Length; i++)
		{
			double r = sizes[i].GetRise(unitSystem);
			double s = sizes[i].GetSpan(unitSystem);
			if (Math.Abs(r - rise) <= 0.01 * r && Math.Abs(s - span) <= 0.01 * s)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Index of the standard elliptical size of the given rise and span; -1 for a size of its own.
	/// </summary>
	internal static int FindEllipticalSize(double rise, double span, FieldCatalog.TUnitSystem unitSystem)
	{
		return FormXsect.FindSize(FormXsect.ellipticalSizes, rise, span, unitSystem);
	}

	/// <summary>
	/// Index of the standard arch size of the given rise and span; -1 for a size of its own.
	/// </summary>
	internal static int FindArchSize(double rise, double span, FieldCatalog.TUnitSystem unitSystem)
	{
		return FormXsect.FindSize(FormXsect.archSizes, rise, span, unitSystem);
	}

	/// <summary>
	/// For the elliptical (11, 12) and arch (13) shapes: when width and height are a standard size,
	/// sets them to the table's values and names the size in note.
	/// </summary>
	internal static bool TryApplyStandardSize(int shapeIndex, ref double width, ref double height, ref string note, FieldCatalog.TUnitSystem unitSystem)
	{
		GStruct0[] sizes = shapeIndex == 13 ? FormXsect.archSizes : FormXsect.ellipticalSizes;
		bool vertical = shapeIndex == 12;
		double rise = vertical ? width : height;
		double span = vertical ? height : width;
		int index = FormXsect.FindSize(sizes, rise, span, unitSystem);
		if (index < 0)
		{
			return false;
		}
		rise = sizes[index].GetRise(unitSystem);
		span = sizes[index].GetSpan(unitSystem);
		width = vertical ? rise : span;
		height = vertical ? span : rise;
		note = "Size code " + (index + 1);
		return true;
	}

	/// <summary>
	/// Opens the street editor to pick the section of the combo box, and selects the picked one.
	/// </summary>
	internal static void EditXSect(ComboBoxWithDefaultText combo, bool streets)
	{
		FormMain mainForm = AppContext.MainForm;
		FormStreetEditor form = new FormStreetEditor(mainForm, true);
		form.SelectedStreetIds = combo.Text;
		if (form.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(form.SelectedStreetIds))
		{
			string id = form.SelectedStreetIds;
			combo.Items.Clear();
			foreach (string key in mainForm.GetProject().Lists[35].Keys)
			{
				combo.Items.Add(key);
			}
			combo.SelectMatchingItem(id);
		}
		form.Dispose();
	}
}
