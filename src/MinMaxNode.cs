/*
 * Reduces several attribute expressions to their smallest value, or to their largest when
 * IsMaximum is set. TryInitialize validates every item against an object and ReadShape evaluates
 * every item on a shape; both stop at the first item with an error. GetValueAt compares the items'
 * values at one index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TatukGIS.NDK;
using PCSWMM.Enums;

internal class MinMaxNode : FieldBase
{
  internal bool IsMaximum;
  internal List<AttributeNode> Items;
  internal MinMaxNode()
  {
    Items = new List<AttributeNode>();
    IsMaximum = false;
  }

  internal override bool TryInitialize(string objectName, EntityType entityType, out string error)
  {
    base.ReadShape(null, out error);
    int i = 0;
    while (i < Items.Count)
    {
      Items[i].ValidateReferences(objectName, entityType);
      if (!Items[i].HasError())
      {
        i++;
        continue;
      }
      error = Items[i].ErrorMessage();
      return false;
    }
    return true;
  }
  internal override bool ReadShape(TGIS_Shape shape, out string error)
  {
    error = null;
    int i = 0;
    while (i < Items.Count)
    {
      Items[i].EvaluateShape(shape);
      if (!Items[i].HasError())
      {
        i++;
        continue;
      }
      error = Items[i].ErrorMessage();
      return false;
    }
    return true;
  }
  /// <summary>
  /// Values 4, -1 and 7 give 7 with IsMaximum set and -1 without; an empty Items list gives 0.0.
  /// </summary>
  internal override double GetValueAt(int index)
  {
    int i;
    double result = 0.0;
    List<double> list = new List<double>();
    for (i = 0; i < Items.Count; i++)
    {
      double item = Items[i].GetValue(index);
      list.Add(item);
    }
    if (list.Count > 0)
    {
      result = list[0];
      for (i = 1; i < list.Count; i++)
      {
        if (IsMaximum)
        {
          if (list[i] > result)
          {
            result = list[i];
          }
        }
        else if (list[i] < result)
        {
          result = list[i];
        }
      }
    }
    return result;
  }
}
