/*
 * Base type for computed fields: a caller initializes a field from text, hands it each shape
 * through ReadShape, then asks GetValueAt for a value at a position. The base versions accept
 * everything and return 0.0 or an empty string, so derived types override only what they need. A
 * failure is kept in errorMessage and read back through GetErrorMessage.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class FieldBase
{
	protected string errorMessage;

	internal int index;

	internal AttributeTerm sourceTable;

	internal double numericValue;

	internal string displayName;

	/// <summary>
	/// Four child slots, all left null by the constructor until a derived type fills them.
	/// </summary>
	internal FieldBase firstChild;

	internal FieldBase secondChild;

	internal FieldBase thirdChild;

	internal FieldBase fourthChild;

    internal PCSWMM.LyrProp.TField TargetField;

    internal string GetErrorMessage()
	{
		return errorMessage;
	}

	internal FieldBase()
		: base()
	{
		sourceTable = null;
		index = 0;
		firstChild = null;
		secondChild = null;
		thirdChild = null;
		fourthChild = null;
	}

	/// <summary>
	/// Splits on commas and trims each piece; a null text gives an empty array. A comma at position
	/// 0 stops the split, so ",a,b" comes back as the single item ",a,b".
	/// </summary>
	protected string[] SplitList(string text)
	{
		char c = ',';
		int num = 0;
		string item = null;
		List<string> list = new List<string>();
		if (text != null)
		{
			num = text.IndexOf(c);
			while (num > 0)
			{
				item = text.Substring(0, num).Trim();
				list.Add(item);
				text = text.Substring(num + 1).Trim();
				num = text.IndexOf(c);
			}
			if (text.Length > 0)
			{
				list.Add(text);
			}
		}
		return list.ToArray();
	}

	protected string Unquote(string value)
	{
		string text = value;
		if (ExpressionParser.IsBracketed(text))
		{
			text = text.Substring(1, text.Length - 2);
		}
		else if (text.StartsWith("\"") && text.EndsWith("\""))
		{
			text = text.Substring(1, text.Length - 2);
		}
		else if (text.StartsWith("'") && text.EndsWith("'"))
		{
			text = text.Substring(1, text.Length - 2);
		}
		return text;
	}

	internal virtual double GetValueAt(int position)
	{
		return 0.0;
	}

	internal virtual bool TryInitialize(string text, PCSWMM.Enums.EntityType entityType, out string message)
	{
		errorMessage = null;
		message = null;
		return true;
	}

	internal virtual string GetText()
	{
		return string.Empty;
	}

	internal virtual bool ReadShape(TGIS_Shape shape, out string message)
	{
		errorMessage = null;
		message = null;
		return true;
	}

	internal void ClearError()
	{
		errorMessage = null;
	}
}
