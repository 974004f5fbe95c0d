using System;

/// <summary>
/// One row of a CustomProperty: the caption shown in the grid, the field or key it stands for,
/// its value type, category, description, value and the editor and converter the grid uses.
/// The index tells the owner's GetValue/SetValue handlers which entry the row belongs to.
/// </summary>
public class CustomPropertyItem
{
	public string caption;

	public string key;

	public string categoryName;

	public string descriptionText;

	/// <summary>Units of the value, appended to the caption as given (e.g. " (m)").</summary>
	public string unitsText;

	/// <summary>Choices of a drop-down list row, or null.</summary>
	public string[] choiceList;

	public object currentValue;

	public bool isReadOnly;

	/// <summary>Set on rows of computed (expression) fields.</summary>
	public bool isComputed;

	public Type propertyType;

	/// <summary>Editor of the row, or null for the grid's own.</summary>
	public Type editor;

	/// <summary>Second editor (or a type converter) of the row, or null.</summary>
	public Type secondEditor;

	public int editStyleCode;

	public int rowIndex;

	public CustomPropertyItem(string displayName, string name, Type valueType, string category, string description, object value, bool readOnly, Type editorType, Type converterType, int editStyle, int index)
	{
		caption = displayName;
		key = name;
		propertyType = valueType;
		categoryName = category;
		descriptionText = description;
		currentValue = value;
		isReadOnly = readOnly;
		editor = editorType;
		secondEditor = converterType;
		editStyleCode = editStyle;
		rowIndex = index;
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
		get { return isComputed; }
		set { isComputed = value; }
	}

	public bool IsExpression
	{
		get { return isComputed; }
		set { isComputed = value; }
	}

	public bool Locked { get; set; }

	public Type EditorType
	{
		get { return editor; }
		set { editor = value; }
	}

	public string[] Choices
	{
		get { return choiceList; }
		set { choiceList = value; }
	}

	/// <summary>Editor used when the row is edited in the viewer.</summary>
	public Type ViewerEditorType { get; set; }

	/// <summary>Field or key name of the row.</summary>
	public string GetKey()
	{
		return key;
	}

	public void SetCategory(string category)
	{
		categoryName = category;
	}

	public void ChangeReadOnly(bool readOnly)
	{
		isReadOnly = readOnly;
	}

	public void SetReadOnly(bool readOnly)
	{
		isReadOnly = readOnly;
	}

	public int GetRowIndex()
	{
		return rowIndex;
	}

	public object GetCurrentValue()
	{
		return currentValue;
	}

	public void SetCurrentValue(object value)
	{
		currentValue = value;
	}

	/// <summary>Description of the row, shown under the grid.</summary>
	public string GetDescriptionText()
	{
		return descriptionText;
	}

	public void ChangeDescription(string description)
	{
		descriptionText = description;
	}

	public void SetDescription(string description)
	{
		descriptionText = description;
	}

	/// <summary>Caption of the row.</summary>
	public string GetCaption()
	{
		return caption;
	}

	public void ChangeDisplayName(string displayName)
	{
		caption = displayName;
	}

	public void SetDisplayName(string displayName)
	{
		caption = displayName;
	}

	public void ChangeUnits(string units)
	{
		unitsText = units;
	}

	public void SetUnits(string units)
	{
		unitsText = units;
	}

	/// <summary>Caption followed by the units, as the grid shows it.</summary>
	public string GetDisplayName()
	{
		return caption + unitsText;
	}

	public string GetCategory()
	{
		return categoryName;
	}

	public string GetDescription()
	{
		return descriptionText;
	}

	public Type GetValueType()
	{
		return propertyType;
	}

	public Type GetEditorType()
	{
		return editor;
	}

	public Type GetSecondEditorType()
	{
		return secondEditor;
	}

	public bool IsReadOnly()
	{
		return isReadOnly;
	}

	public int GetEditStyle()
	{
		return editStyleCode;
	}

	public int GetIndex()
	{
		return rowIndex;
	}

	public object GetValue()
	{
		return currentValue;
	}

	public void SetValue(object value)
	{
		currentValue = value;
	}
}
