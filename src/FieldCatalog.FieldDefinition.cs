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
		/// When set, layers use the short attribute name (ShortName) even where a long one exists.
		/// Set by default: LayerFieldMigrator renames the long names to these on every open.
		/// </summary>
		public static bool UseShortNames = true;

		/// <summary>Caption shown in the property editors and table headers.</summary>
		public string CaptionText;

		/// <summary>Short attribute name (at most 10 characters, the shape-file limit).</summary>
		public string ShortName;

		/// <summary>Long attribute name, used instead of ShortName unless UseShortNames is set.</summary>
		public string LongFieldName;

		/// <summary>Name of the model object the field stands for (a pollutant, a LID, a land use).</summary>
		public string ModelObjectName;

		/// <summary>Description shown under the property grid.</summary>
		public string DescriptionText;

		/// <summary>Unit suffixes, indexed by TUnitSystem (US, SI).</summary>
		public string[] Suffixes = new string[2] { string.Empty, string.Empty };

		/// <summary>Group (category) the field is shown under, or null to keep the current one.</summary>
		public string CategoryName;

		/// <summary>Choices of a combo-list field.</summary>
		public string[] Choices;

		public TEditStyle Style;

		public TGIS_FieldType LayerFieldType;

		/// <summary>Width of the layer field.</summary>
		public int FieldWidth;

		/// <summary>Decimals of the layer field.</summary>
		public int FieldDecimals;

		/// <summary>Position of the field in its list (and in the object's Data array); set by Register.</summary>
		public int Position;

		/// <summary>Digits shown for the value.</summary>
		public int ShownDigits;

		/// <summary>Numeric input that takes part in uncertainty and sensitivity analysis.</summary>
		public bool IsAnalysed;

		/// <summary>Editor type used by the property grid for button fields, or null.</summary>
		public Type EditorType;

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
			IsAnalysed = analysed;
		}

		public FieldDefinition(string caption, string name, string longName, TEditStyle style, TGIS_FieldType fieldType)
			: this(caption, name, longName, style, fieldType, DefaultWidth(fieldType))
		{
		}

		public FieldDefinition(string caption, string name, string longName, TEditStyle style, TGIS_FieldType fieldType, int width)
		{
			CaptionText = caption;
			ShortName = name;
			LongFieldName = longName;
			Style = style;
			LayerFieldType = fieldType;
			FieldWidth = width;
			FieldDecimals = (fieldType == TGIS_FieldType.Float) ? 6 : 0;
			ShownDigits = (fieldType == TGIS_FieldType.Float) ? 2 : 0;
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
			get { return CaptionText; }
			set { CaptionText = value; }
		}

		public string caption => CaptionText;

		public string Label => CaptionText;

		public string Title => CaptionText;

		public string LongName => CaptionText;

		public string name => CaptionText;

		public string DisplayName
		{
			get { return CaptionText; }
			set { CaptionText = value; }
		}

		/// <summary>Caption as it was first given, kept where a caller changes Caption.</summary>
		public string DefaultCaption { get; set; }

		/// <summary>Attribute name of the field in a layer.</summary>
		public string Name
		{
			get { return GetLayerFieldName(); }
			set { ShortName = value; LongFieldName = string.Empty; }
		}

		public string FieldName
		{
			get { return GetLayerFieldName(); }
			set { ShortName = value; LongFieldName = string.Empty; }
		}

		public string Key => GetLayerFieldName();

		public string ObjectName => ModelObjectName;

		public string PollutantName => ModelObjectName;

		public string Description
		{
			get { return DescriptionText; }
			set { DescriptionText = value; }
		}

		public string TypeName => DescriptionText;

		public string[] Units => Suffixes;

		public string[] UnitSuffixes => Suffixes;

		public string[] UnitLabels => Suffixes;

		public string[] Formats => Suffixes;

		public string Category => CategoryName;

		public string Default => DefaultValue;

		public string[] Lookups => ListItems;

		public TEditStyle EditStyle => Style;

		public TGIS_FieldType FieldType => LayerFieldType;

		public int Width => FieldWidth;

		public int Decimals
		{
			get { return FieldDecimals; }
			set { FieldDecimals = value; }
		}

		public int Digits => ShownDigits;

		public int Index
		{
			get { return Position; }
			set { Position = value; }
		}

		public int DataIndex => Position;

		public int DecimalPlaces => Position;

		/// <summary>
		/// A result field whose caption is a function wrapped in bars, |f|, takes the absolute value.
		/// </summary>
		public bool IsAbsoluteValue()
		{
			return CaptionText != null && CaptionText.Length > 1 && CaptionText[0] == '|' && CaptionText[CaptionText.Length - 1] == '|';
		}

		public bool IsReadOnlyStyle()
		{
			return Style == TEditStyle.esReadOnly;
		}

		public bool IsReadOnly()
		{
			return IsReadOnlyStyle();
		}

		public bool IsResult()
		{
			return Style == TEditStyle.esEAResult;
		}

		/// <summary>Type of the value: text for string fields, else a number.</summary>
		public Type GetDataType()
		{
			switch (LayerFieldType)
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
			return GetDataType();
		}

		public Type GetKey()
		{
			return GetDataType();
		}

		/// <summary>Editor of the property grid for this field, or null for the grid's own.</summary>
		public Type GetEditorType()
		{
			return EditorType;
		}

		public Type GetIsNumeric()
		{
			return GetEditorType();
		}

		/// <summary>Attribute name used in layers: the long name unless short names are asked for.</summary>
		public string GetLayerFieldName()
		{
			if (!UseShortNames && !string.IsNullOrEmpty(LongFieldName))
			{
				return LongFieldName;
			}
			return ShortName;
		}

		public string GetFieldName()
		{
			return GetLayerFieldName();
		}

		public string GetAttributeName()
		{
			return GetLayerFieldName();
		}

		public string GetShapeFieldName()
		{
			return GetLayerFieldName();
		}

		public string GetName()
		{
			return GetLayerFieldName();
		}

		public string GetExpression()
		{
			return GetLayerFieldName();
		}

		public string GetLabel()
		{
			return CaptionText;
		}

		public FieldDefinition WithDescriptionText(string description)
		{
			DescriptionText = description;
			return this;
		}

		public FieldDefinition WithDescription(string description)
		{
			return WithDescriptionText(description);
		}

		public FieldDefinition SetDescription(string description)
		{
			return WithDescriptionText(description);
		}

		public FieldDefinition WithHint(string hint)
		{
			return WithDescriptionText(hint);
		}

		/// <summary>Sets the description of a field shown indented under a heading.</summary>
		public FieldDefinition WithIndentedDescription(string description)
		{
			return WithDescriptionText(description);
		}

		public int GetEditStyleValue()
		{
			return (int)Style;
		}

		/// <summary>Sets the unit suffixes for US and SI units.</summary>
		public FieldDefinition WithUnitSuffixes(string usUnits, string siUnits)
		{
			Suffixes = new string[2] { usUnits, siUnits };
			return this;
		}

		public FieldDefinition SetUnits(string usUnits, string siUnits)
		{
			return WithUnitSuffixes(usUnits, siUnits);
		}

		public FieldDefinition WithDependency(string usUnits, string siUnits)
		{
			return WithUnitSuffixes(usUnits, siUnits);
		}

		public FieldDefinition SetUnitOptions(string usUnits, string siUnits)
		{
			return WithUnitSuffixes(usUnits, siUnits);
		}

		public FieldDefinition WithUnits(string usUnits, string siUnits)
		{
			return WithUnitSuffixes(usUnits, siUnits);
		}

		/// <summary>Sets one unit suffix for both unit systems.</summary>
		public FieldDefinition WithSameUnits(string units)
		{
			return WithUnitSuffixes(units, units);
		}

		public FieldDefinition SetUnits(string units)
		{
			return WithSameUnits(units);
		}

		public FieldDefinition SetUnitsText(string units)
		{
			return WithSameUnits(units);
		}

		public FieldDefinition WithSuffix(string units)
		{
			return WithSameUnits(units);
		}

		public FieldDefinition WithUnit(string units)
		{
			return WithSameUnits(units);
		}

		/// <summary>Sets the digits shown for the value.</summary>
		public FieldDefinition WithDigits(int digits)
		{
			ShownDigits = digits;
			return this;
		}

		public string GetUnitSuffixAt(int unitSystem)
		{
			return Suffixes[unitSystem];
		}

		public string GetUnitSuffix(TUnitSystem unitSystem)
		{
			return GetUnitSuffixAt((int)unitSystem);
		}

		public string GetUnits(TUnitSystem unitSystem)
		{
			return GetUnitSuffixAt((int)unitSystem);
		}

		public string GetUnitLabel(TUnitSystem unitSystem)
		{
			return GetUnitSuffixAt((int)unitSystem);
		}

		/// <summary>The unit alone, without the brackets of the suffix.</summary>
		public string GetUnitName(TUnitSystem unitSystem)
		{
			return GetUnitSuffixAt((int)unitSystem).Trim().TrimStart('(').TrimEnd(')').Trim();
		}

		public string GetCaption()
		{
			return CaptionText;
		}

		/// <summary>Type converter of the property grid: none for these fields.</summary>
		public Type GetTypeConverter(int index)
		{
			return null;
		}

		/// <summary>Adds this field's attribute name, with its caption and position, to the lookups.</summary>
		public void AddToLookups(Dictionary<string, string> fields, Dictionary<string, int> fieldIndices)
		{
			string fieldName = GetLayerFieldName();
			if (!string.IsNullOrEmpty(fieldName) && !fields.ContainsKey(fieldName))
			{
				fields.Add(fieldName, CaptionText);
				fieldIndices[fieldName] = Position;
			}
		}

		public FieldDefinition WithCategory(string category)
		{
			CategoryName = category;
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
