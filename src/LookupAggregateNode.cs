/*
 * Implements LLOOKUP: it takes the current shape's key, finds rows in another vector layer with
 * the same key, and returns their value field, either the first match or a total, average, maximum
 * or minimum. The constructor only splits the argument text. TryInitialize must then succeed,
 * resolving the layer and fields and building a key-to-shape-id index, before GetText or
 * GetValueAt run. GetText reads the key from Parser.CurrentShape itself, which is why ReadShape
 * does nothing.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class LookupAggregateNode : FunctionNode
{
  private TGIS_LayerVector lookupLayer;

  private string valueField;

  private string keyField;

  /// <summary>
  /// Key field in lookupLayer; it is matched against keyField on the layer being evaluated.
  /// </summary>
  private string lookupKeyField;

  private bool valueIsNumeric;

  private bool keyIsNumeric;

  /// <summary>
  /// 0 first match, 1 total, 2 average, 3 maximum, 4 minimum.
  /// </summary>
  private int aggregateMode;

  /// <summary>
  /// Maps each key to the ids of every lookup shape holding it, in GetAllShapeIds order. Only the
  /// index matching keyIsNumeric is built.
  /// </summary>
  private Dictionary<double, List<long>> numericIndex;

  private Dictionary<string, List<long>> textIndex;

  /// <summary>
  /// Splits on every comma and drops empty pieces, so an argument cannot itself contain a comma;
  /// each piece is trimmed and unquoted.
  /// </summary>
  internal LookupAggregateNode(string arguments, ExpressionParser parser)
  {
    Parser = parser;
    foreach (string text in arguments.Split(new char[]
    {
      ','
    }, StringSplitOptions.RemoveEmptyEntries))
    {
      string text2 = text.Trim();
      text2 = this.Unquote(text2);
      AttributeTerm item = new AttributeTerm(null)
      {
        RawText = text2
      };
      this.Arguments.Add(item);
    }
  }

  internal bool TryInitialize(out string error)
  {
    error = null;
    // The arguments, in order, are lookup layer name, value field, key field on the current layer,
    // key field on the lookup layer, and an optional mode.
    if (this.Arguments.Count != 4 && this.Arguments.Count != 5)
    {
      error = string.Format(Localizer2.GetLocalizedString("8275"),4);
      return false;
    }
    this.aggregateMode = 0;
    if (this.Arguments.Count == 5)
    {
      try
      {
        this.aggregateMode = Convert.ToInt32(this.Arguments[4].RawText);
        if (this.aggregateMode < 0 || this.aggregateMode > 4)
        {
          // Forcing a FormatException sends an out-of-range mode to the same catch as a
          // non-integer.
          Convert.ToInt32("bad value");
        }
      }
      catch
      {
        error = "Invalid value type: " + this.Arguments[4].RawText +
          "\r\n\trequires 0 - 4: 0-First (default); 1-Total; 2-Average; 3-Max; 4-Min";
        bool result = false;
        return result;
      }
    }

    this.lookupLayer = AppContext.MainForm.GisViewer.Get(this.Arguments[0].RawText) as TGIS_LayerVector;
    if (this.lookupLayer == null)
    {
      error = string.Format(Localizer2.GetLocalizedString("1924"), this.Arguments[0].RawText);
      return false;
    }
    this.valueField = this.Arguments[1].RawText;
    this.keyField = this.Arguments[2].RawText;
    this.lookupKeyField = this.Arguments[3].RawText;
    // Field names are passed by ref, so the stored names are whatever FindFieldInfo leaves in
    // them.
    TGIS_FieldInfo fieldInfo = FormReplace.FindFieldInfo(this.lookupLayer, ref this.lookupKeyField);
    if (fieldInfo == null)
    {
      error = string.Format(Localizer2.GetLocalizedString("1108"), this.lookupKeyField, this.lookupLayer.Name);
      return false;
    }
    TGIS_LayerVector currentLayer = ExpressionParser.CurrentLayer;
    if (currentLayer == null)
    {
      error = string.Format(Localizer2.GetLocalizedString("1924"), Localizer2.GetLocalizedString("6140"));
      return false;
    }
    TGIS_FieldInfo fieldInfo2 = FormReplace.FindFieldInfo(currentLayer, ref this.keyField);
    if (fieldInfo2 == null)
    {
      error = string.Format(Localizer2.GetLocalizedString("1108"), this.keyField, currentLayer.Name);
      return false;
    }
    // Both key fields must share one field type so that the single index type chosen below fits
    // both sides.
    if (fieldInfo.FieldType != fieldInfo2.FieldType)
    {
      error = string.Format(Localizer2.GetLocalizedString("1109"), this.keyField, currentLayer.Name);
      return false;
    }
    fieldInfo = FormReplace.FindFieldInfo(this.lookupLayer, ref this.valueField);
    if (fieldInfo == null)
    {
      error = string.Format(Localizer2.GetLocalizedString("1108"), this.valueField, this.lookupLayer.Name);
      return false;
    }
    // Only Float and Number value fields can be aggregated; other types use the first match's
    // text.
    if (fieldInfo.FieldType == TGIS_FieldType.Float || fieldInfo.FieldType == TGIS_FieldType.Number)
    {
      this.valueIsNumeric = true;
    }
    else
    {
      this.valueIsNumeric = false;
    }
    if (fieldInfo2.FieldType == TGIS_FieldType.Number || fieldInfo2.FieldType == TGIS_FieldType.Float)
    {
      this.keyIsNumeric = true;
      this.BuildNumericIndex();
    }
    else
    {
      this.keyIsNumeric = false;
      this.BuildTextIndex();
    }
    return true;
  }

  /// <summary>
  /// Keys are read as text and parsed; empty or unparseable keys are skipped. Shared keys collect
  /// into one list, so keys 7, 7, 9 give {7: [id1, id2], 9: [id3]}.
  /// </summary>
  private void BuildNumericIndex()
  {
    List<long> shape_UIDs = AppHelpers.GetAllShapeIds(this.lookupLayer);
    this.numericIndex = new Dictionary<double, List<long>>();
    for (int i = 0; i < shape_UIDs.Count; i++)
    {
      string text = AppHelpers.GetShapeFieldString(this.lookupLayer.GetShape(shape_UIDs[i]).MakeEditable(), this.lookupKeyField);
      double key;
      if (!string.IsNullOrEmpty(text) && AppHelpers.TryParseDouble(text, out key))
      {
        if (this.numericIndex.ContainsKey(key))
        {
          List<long> list;
          this.numericIndex.TryGetValue(key, out list);
          list.Add(shape_UIDs[i]);
        }
        else
        {
          List<long> list = new List<long>();
          list.Add(shape_UIDs[i]);
          this.numericIndex.Add(key, list);
        }
      }
    }
  }

  private void BuildTextIndex()
  {
    List<long> shape_UIDs = AppHelpers.GetAllShapeIds(this.lookupLayer);
    // Keys ignore case, so "Main" and "MAIN" share one entry.
    this.textIndex = new Dictionary<string, List<long>>(StringComparer.InvariantCultureIgnoreCase);
    for (int i = 0; i < shape_UIDs.Count; i++)
    {
      string text = AppHelpers.GetShapeFieldString(this.lookupLayer.GetShape(shape_UIDs[i]).MakeEditable(), this.lookupKeyField);
      if (!string.IsNullOrEmpty(text))
      {
        if (this.textIndex.ContainsKey(text))
        {
          List<long> list;
          this.textIndex.TryGetValue(text, out list);
          list.Add(shape_UIDs[i]);
        }
        else
        {
          List<long> list = new List<long>();
          list.Add(shape_UIDs[i]);
          this.textIndex.Add(text, list);
        }
      }
    }
  }

  internal override bool ReadShape(TGIS_Shape shape, out string error)
  {
    error = null;
    return true;
  }

  /// <summary>
  /// On no match, returns empty and sets errorMessage with a filter such as ID = 7 or Name = 'Main'
  /// and the lookup layer's caption.
  /// </summary>
  internal override string GetText()
  {
    string text = string.Empty;
    this.errorMessage = null;
    string text2 = AppHelpers.GetShapeFieldString(this.Parser.CurrentShape, this.keyField);
    List<long> list = this.FindMatches(text2);
    if (list != null && list.Count > 0)
    {
      if (this.aggregateMode > 0 && this.aggregateMode <= 4 && this.valueIsNumeric)
      {
        List<double> list2 = new List<double>();
        for (int i = 0; i < list.Count; i++) {
          TGIS_Shape shape = this.lookupLayer.GetShape(list[i]);
          shape = shape.MakeEditable();
          // A value that does not convert counts as 0 in the total, average, maximum and minimum.
          list2.Add(AppHelpers.ToDoubleOrZero(shape.GetField(this.valueField)));
        }

        double num;
        switch (this.aggregateMode)
        {
          default:
            text = list2[0].ToString();
            break;
          // For matched values 2, 5 and 3: mode 1 gives 10, mode 2 gives 3.333..., mode 3 gives 5,
          // and mode 4 gives 2.
          case 1:
            num = 0.0;
            for (int i = 0; i < list2.Count; i++) 
            {
              num += list2[i];
            }
            text = num.ToString();
            break;
          case 2:
            if (list2.Count == 1)
            {
              num = list2[0];
            }
            else
            {
              num = 0.0;
              for (int i = 0; i < list2.Count; i++) 
              {
                num += list2[i];
              }
              num /= (double)list2.Count;
            }
            text = num.ToString();
            break;
          case 3:
            {
              double num2 = list2[0];
              for (int i = 1; i < list2.Count; i++) 
              {
                if (list2[i] > num2)
                {
                  num2 = list2[i];
                }
              }
              text = num2.ToString();
              break;
            }
          case 4:
            {
              double num2 = list2[0];
              for (int i = 1; i < list2.Count; i++) 
              {
                if (list2[i] < num2)
                {
                  num2 = list2[i];
                }
              }
              text = num2.ToString();
              break;
            }

        }
      }
      else
      {
        // Mode 0, or a non-numeric value field, returns the first matching shape's value as text.
        TGIS_Shape shape = this.lookupLayer.GetShape(list[0]);
        shape = shape.MakeEditable();
        text = AppHelpers.GetShapeFieldString(shape, this.valueField);
      }
    }
    else
    {
      string filter;
      if (this.keyIsNumeric)
      {
        filter = string.Format("{0} = {1}", this.lookupKeyField, text2);
      }
      else
      {
        filter = string.Format("{0} = '{1}'", this.lookupKeyField, text2);
      }
      this.errorMessage = string.Format(Localizer2.GetLocalizedString("3671"), filter, this.lookupLayer.Caption);
    }
    return text;
  }

  /// <summary>
  /// Returns null when a numeric key does not parse, a text key is empty, or the key is absent.
  /// </summary>
  private List<long> FindMatches(string key)
  {
    List<long> result = null;
    if (this.keyIsNumeric)
    {
      double number;
      if (AppHelpers.TryParseDouble(key, out number) && this.numericIndex.ContainsKey(number))
      {
        this.numericIndex.TryGetValue(number, out result);
      }
    }
    else if (!string.IsNullOrEmpty(key) && this.textIndex.ContainsKey(key))
    {
      this.textIndex.TryGetValue(key, out result);
    }
    return result;
  }

  /// <summary>
  /// index is not used; empty text, including the no-match case, gives 0.0.
  /// </summary>
  internal override double GetValueAt(int index)
  {
    string text = this.GetText();
    if (string.IsNullOrEmpty(text))
    {
      return 0.0;
    }
    return AppHelpers.ParseDoubleOrZero(text);
  }
}
