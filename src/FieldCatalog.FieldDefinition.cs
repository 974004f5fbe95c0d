using System;
using System.Collections.Generic;
using TatukGIS.NDK;

public static partial class FieldCatalog
{
	/// <summary>
	/// One field of a model object: its caption, attribute names, edit style, layer field type,
	/// description and units (one suffix per unit system, US first). Headings (esHeading) carry a
	/// caption only and start a new group of fields.
	/// </summary>
	public class FieldDefinition
	{
		/// <summary>
		/// When set, layers use the short attribute name (string_1) even where a long one exists.
		/// Set by default: LayerFieldMigrator renames the long names to these on every open.
		/// </summary>
		public static bool bool_0 = true;

		/// <summary>Caption shown in the property editors and table headers.</summary>
		public string string_0;

		/// <summary>Short attribute name (at most 10 characters, the shape-file limit).</summary>
		public string string_1;

		/// <summary>Long attribute name, used instead of string_1 unless bool_0 is set.</summary>
		public string string_2;

		/// <summary>Name of the model object the field stands for (a pollutant, a LID, a land use).</summary>
		public string string_3;

		/// <summary>Description shown under the property grid.</summary>
		public string string_4;

		/// <summary>Unit suffixes, indexed by TUnitSystem (US, SI).</summary>
		public string[] string_5 = new string[2] { string.Empty, string.Empty };

		/// <summary>Group (category) the field is shown under, or null to keep the current one.</summary>
		public string string_6;

		/// <summary>Choices of a combo-list field.</summary>
		public string[] string_8;

		public TEditStyle teditStyle_0;

		public TGIS_FieldType tgis_FieldType_0;

		/// <summary>Width of the layer field.</summary>
		public int int_0;

		/// <summary>Decimals of the layer field.</summary>
		public int int_1;

		/// <summary>Position of the field in its list (and in the object's Data array); set by Register.</summary>
		public int int_2;

		/// <summary>Digits shown for the value.</summary>
		public int int_3;

		/// <summary>Numeric input that takes part in uncertainty and sensitivity analysis.</summary>
		public bool bool_1;

		/// <summary>Editor type used by the property grid for button fields, or null.</summary>
		public Type type_0;

		public string[] ListItems;

		public string DefaultValue;

		public int MinimumValue;

		public int Group;

		public bool IsEditable = true;

		public FieldDefinition(string caption, string name)
			: this(caption, name, TEditStyle.esReadOnly, TGIS_FieldType.Float)
		{
		}

		public FieldDefinition(string caption, TEditStyle style, TGIS_FieldType fieldType)
			: this(caption, string.Empty, style, fieldType)
		{
		}

		public FieldDefinition(string caption, string name, TEditStyle style, TGIS_FieldType fieldType)
			: this(caption, name, string.Empty, style, fieldType)
		{
		}

		public FieldDefinition(string caption, string name, TEditStyle style, TGIS_FieldType fieldType, int width)
			: this(caption, name, string.Empty, style, fieldType, width)
		{
		}

		public FieldDefinition(string caption, string name, TEditStyle style, TGIS_FieldType fieldType, bool analysed)
			: this(caption, name, string.Empty, style, fieldType)
		{
			bool_1 = analysed;
		}

		public FieldDefinition(string caption, string name, string longName, TEditStyle style, TGIS_FieldType fieldType)
			: this(caption, name, longName, style, fieldType, DefaultWidth(fieldType))
		{
		}

		public FieldDefinition(string caption, string name, string longName, TEditStyle style, TGIS_FieldType fieldType, int width)
		{
			string_0 = caption;
			string_1 = name;
			string_2 = longName;
			teditStyle_0 = style;
			tgis_FieldType_0 = fieldType;
			int_0 = width;
			int_1 = (fieldType == TGIS_FieldType.Float) ? 6 : 0;
			int_3 = (fieldType == TGIS_FieldType.Float) ? 2 : 0;
		}

		private static int DefaultWidth(TGIS_FieldType fieldType)
		{
			switch (fieldType)
			{
			case TGIS_FieldType.String:
				return 64;
			case TGIS_FieldType.Number:
				return 10;
			case TGIS_FieldType.Float:
				return 20;
			default:
				return 10;
			}
		}

		public string Caption
		{
			get { return string_0; }
			set { string_0 = value; }
		}

		public string caption => string_0;

		public string Label => string_0;

		public string Title => string_0;

		public string LongName => string_0;

		public string name => string_0;

		public string DisplayName
		{
			get { return string_0; }
			set { string_0 = value; }
		}

		/// <summary>Caption as it was first given, kept where a caller changes Caption.</summary>
		public string DefaultCaption { get; set; }

		/// <summary>Attribute name of the field in a layer.</summary>
		public string Name
		{
			get { return method_7(); }
			set { string_1 = value; string_2 = string.Empty; }
		}

		public string FieldName
		{
			get { return method_7(); }
			set { string_1 = value; string_2 = string.Empty; }
		}

		public string Key => method_7();

		public string ObjectName => string_3;

		public string PollutantName => string_3;

		public string Description
		{
			get { return string_4; }
			set { string_4 = value; }
		}

		public string TypeName => string_4;

		public string[] Units => string_5;

		public string[] UnitSuffixes => string_5;

		public string[] UnitLabels => string_5;

		public string[] Formats => string_5;

		public string Category => string_6;

		public string Default => DefaultValue;

		public string[] Lookups => ListItems;

		public TEditStyle EditStyle => teditStyle_0;

		public TGIS_FieldType FieldType => tgis_FieldType_0;

		public int Width => int_0;

		public int Decimals
		{
			get { return int_1; }
			set { int_1 = value; }
		}

		public int Digits => int_3;

		public int Index
		{
			get { return int_2; }
			set { int_2 = value; }
		}

		public int DataIndex => int_2;

		public int DecimalPlaces => int_2;

		/// <summary>
		/// A result field whose caption is a function wrapped in bars, |f|, takes the absolute value.
		/// </summary>
		public bool method_0()
		{
			return string_0 != null && string_0.Length > 1 && string_0[0] == '|' && string_0[string_0.Length - 1] == '|';
		}

		public bool method_3()
		{
			return teditStyle_0 == TEditStyle.esReadOnly;
		}

		public bool IsReadOnly()
		{
			return method_3();
		}

		public bool IsResult()
		{
			return teditStyle_0 == TEditStyle.esEAResult;
		}

		/// <summary>Type of the value: text for string fields, else a number.</summary>
		public Type method_4()
		{
			switch (tgis_FieldType_0)
			{
			case TGIS_FieldType.Float:
				return typeof(double);
			case TGIS_FieldType.Number:
				return typeof(int);
			default:
				return typeof(string);
			}
		}

		public Type GetValueType()
		{
			return method_4();
		}

		public Type GetKey()
		{
			return method_4();
		}

		/// <summary>Editor of the property grid for this field, or null for the grid's own.</summary>
		public Type method_5()
		{
			return type_0;
		}

		public Type GetIsNumeric()
		{
			return method_5();
		}

		/// <summary>Attribute name used in layers: the long name unless short names are asked for.</summary>
		public string method_7()
		{
			if (!bool_0 && !string.IsNullOrEmpty(string_2))
			{
				return string_2;
			}
			return string_1;
		}

		public string GetFieldName()
		{
			return method_7();
		}

		public string GetAttributeName()
		{
			return method_7();
		}

		public string GetShapeFieldName()
		{
			return method_7();
		}

		public string GetName()
		{
			return method_7();
		}

		public string GetExpression()
		{
			return method_7();
		}

		public string GetLabel()
		{
			return string_0;
		}

		public FieldDefinition method_9(string description)
		{
			string_4 = description;
			return this;
		}

		public FieldDefinition WithDescription(string description)
		{
			return method_9(description);
		}

		public FieldDefinition SetDescription(string description)
		{
			return method_9(description);
		}

		public FieldDefinition WithHint(string hint)
		{
			return method_9(hint);
		}

		/// <summary>Sets the description of a field shown indented under a heading.</summary>
		public FieldDefinition method_10(string description)
		{
			return method_9(description);
		}

		public int method_11()
		{
			return (int)teditStyle_0;
		}

		/// <summary>Sets the unit suffixes for US and SI units.</summary>
		public FieldDefinition method_12(string usUnits, string siUnits)
		{
			string_5 = new string[2] { usUnits, siUnits };
			return this;
		}

		public FieldDefinition SetUnits(string usUnits, string siUnits)
		{
			return method_12(usUnits, siUnits);
		}

		public FieldDefinition WithDependency(string usUnits, string siUnits)
		{
			return method_12(usUnits, siUnits);
		}

		public FieldDefinition SetUnitOptions(string usUnits, string siUnits)
		{
			return method_12(usUnits, siUnits);
		}

		public FieldDefinition WithUnits(string usUnits, string siUnits)
		{
			return method_12(usUnits, siUnits);
		}

		/// <summary>Sets one unit suffix for both unit systems.</summary>
		public FieldDefinition method_13(string units)
		{
			return method_12(units, units);
		}

		public FieldDefinition SetUnits(string units)
		{
			return method_13(units);
		}

		public FieldDefinition SetUnitsText(string units)
		{
			return method_13(units);
		}

		public FieldDefinition WithSuffix(string units)
		{
			return method_13(units);
		}

		public FieldDefinition WithUnit(string units)
		{
			return method_13(units);
		}

		/// <summary>Sets the digits shown for the value.</summary>
		public FieldDefinition method_17(int digits)
		{
			int_3 = digits;
			return this;
		}

		public string method_14(int unitSystem)
		{
			return string_5[unitSystem];
		}

		public string method_14(TUnitSystem unitSystem)
		{
			return method_14((int)unitSystem);
		}

		public string GetUnits(TUnitSystem unitSystem)
		{
			return method_14((int)unitSystem);
		}

		public string GetUnitLabel(TUnitSystem unitSystem)
		{
			return method_14((int)unitSystem);
		}

		/// <summary>The unit alone, without the brackets of the suffix.</summary>
		public string method_15(TUnitSystem unitSystem)
		{
			return method_14((int)unitSystem).Trim().TrimStart('(').TrimEnd(')').Trim();
		}

		public string method_18()
		{
			return string_0;
		}

		/// <summary>Type converter of the property grid: none for these fields.</summary>
		public Type method_18(int index)
		{
			return null;
		}

		/// <summary>Adds this field's attribute name, with its caption and position, to the lookups.</summary>
		public void method_19(Dictionary<string, string> fields, Dictionary<string, int> fieldIndices)
		{
			string fieldName = method_7();
			if (!string.IsNullOrEmpty(fieldName) && !fields.ContainsKey(fieldName))
			{
				fields.Add(fieldName, string_0);
				fieldIndices[fieldName] = int_2;
			}
		}

		public FieldDefinition WithCategory(string category)
		{
			string_6 = category;
			return this;
		}

		public FieldDefinition WithGroup(string category)
		{
			return WithCategory(category);
		}

		public FieldDefinition WithDefault(string defaultValue)
		{
			DefaultValue = defaultValue;
			return this;
		}
	}
}
