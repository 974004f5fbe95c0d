using System;

/// <summary>
/// One row of a CustomProperty: the caption shown in the grid, the field or key it stands for,
/// its value type, category, description, value and the editor and converter the grid uses.
/// The index tells the owner's GetValue/SetValue handlers which entry the row belongs to.
/// </summary>
public class CustomPropertyItem
{
	public string string_0;

	public string string_1;

	public string string_2;

	public string string_3;

	/// <summary>Units of the value, appended to the caption as given (e.g. " (m)").</summary>
	public string string_4;

	/// <summary>Choices of a drop-down list row, or null.</summary>
	public string[] string_5;

	public object object_0;

	public bool bool_0;

	/// <summary>Set on rows of computed (expression) fields.</summary>
	public bool bool_1;

	public Type type_0;

	/// <summary>Editor of the row, or null for the grid's own.</summary>
	public Type type_1;

	/// <summary>Second editor (or a type converter) of the row, or null.</summary>
	public Type type_2;

	public int int_0;

	public int int_1;

	public CustomPropertyItem(string displayName, string name, Type valueType, string category, string description, object value, bool readOnly, Type editorType, Type converterType, int editStyle, int index)
	{
		string_0 = displayName;
		string_1 = name;
		type_0 = valueType;
		string_2 = category;
		string_3 = description;
		object_0 = value;
		bool_0 = readOnly;
		type_1 = editorType;
		type_2 = converterType;
		int_0 = editStyle;
		int_1 = index;
	}

	public CustomPropertyItem(string displayName, Type valueType, string category, string description, object value, bool readOnly, Type editorType, Type converterType, int editStyle, int index)
		: this(displayName, displayName, valueType, category, description, value, readOnly, editorType, converterType, editStyle, index)
	{
	}

	public CustomPropertyItem(string displayName, string name, Type valueType, string category, string description, object value, bool readOnly)
		: this(displayName, name, valueType, category, description, value, readOnly, null, null, 0, 0)
	{
	}

	public CustomPropertyItem(string displayName, Type valueType, string category, string description, object value, bool readOnly)
		: this(displayName, displayName, valueType, category, description, value, readOnly, null, null, 0, 0)
	{
	}

	/// <summary>Field definition of the layer field the row shows, when it shows one.</summary>
	internal PCSWMM.LyrProp.TField Field { get; set; }

	public bool IsComputed
	{
		get { return bool_1; }
		set { bool_1 = value; }
	}

	public bool IsExpression
	{
		get { return bool_1; }
		set { bool_1 = value; }
	}

	public bool Locked { get; set; }

	public Type EditorType
	{
		get { return type_1; }
		set { type_1 = value; }
	}

	public string[] Choices
	{
		get { return string_5; }
		set { string_5 = value; }
	}

	/// <summary>Editor used when the row is edited in the viewer.</summary>
	public Type ViewerEditorType { get; set; }

	/// <summary>Field or key name of the row.</summary>
	public string method_7()
	{
		return string_1;
	}

	public void method_6(string category)
	{
		string_2 = category;
	}

	public void method_10(bool readOnly)
	{
		bool_0 = readOnly;
	}

	public void SetReadOnly(bool readOnly)
	{
		bool_0 = readOnly;
	}

	public int method_13()
	{
		return int_1;
	}

	public object method_14()
	{
		return object_0;
	}

	public void method_15(object value)
	{
		object_0 = value;
	}

	/// <summary>Description of the row, shown under the grid.</summary>
	public string method_16()
	{
		return string_3;
	}

	public void method_17(string description)
	{
		string_3 = description;
	}

	public void SetDescription(string description)
	{
		string_3 = description;
	}

	/// <summary>Caption of the row.</summary>
	public string method_18()
	{
		return string_0;
	}

	public void method_19(string displayName)
	{
		string_0 = displayName;
	}

	public void SetDisplayName(string displayName)
	{
		string_0 = displayName;
	}

	public void method_23(string units)
	{
		string_4 = units;
	}

	public void SetUnits(string units)
	{
		string_4 = units;
	}

	/// <summary>Caption followed by the units, as the grid shows it.</summary>
	public string GetDisplayName()
	{
		return string_0 + string_4;
	}

	public string GetCategory()
	{
		return string_2;
	}

	public string GetDescription()
	{
		return string_3;
	}

	public Type GetValueType()
	{
		return type_0;
	}

	public Type GetEditorType()
	{
		return type_1;
	}

	public Type GetSecondEditorType()
	{
		return type_2;
	}

	public bool IsReadOnly()
	{
		return bool_0;
	}

	public int GetEditStyle()
	{
		return int_0;
	}

	public int GetIndex()
	{
		return int_1;
	}

	public object GetValue()
	{
		return object_0;
	}

	public void SetValue(object value)
	{
		object_0 = value;
	}
}
