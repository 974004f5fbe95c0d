/*
 * Describes one attribute field, formats it as tab-separated text, and combines a list of float
 * values into one number using FormAreaWeighting helpers chosen by AggregateKind.
 */
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;
internal struct FieldSpec
  {
    internal string Description;

    internal string Tag;

    internal string Details;

    internal string Name;

    /// <summary>
    /// Picks the combination used by Aggregate: 0 sum, 1 maximum, 2 minimum, 3 most frequent, 4
    /// mean.
    /// </summary>
    internal int AggregateKind;

    internal TGIS_FieldType FieldType;

    internal int Decimals;

    internal string Category;

    internal bool IsNumber
    {
      get
      {
        return this.FieldType == TGIS_FieldType.Float || this.FieldType == TGIS_FieldType.Number;
      }
    }

    /// <summary>
    /// For example, Name "Pop", Category "Census" and Details "x" give "Pop\tCensus\tx".
    /// </summary>
    internal string ToText(bool includeCategory)
    {
      if (includeCategory)
        return this.Name + "\t" + this.Category + "\t" + this.Details;
      return this.Name + "\t" + this.Details;
    }

    public override string ToString()
    {
      return this.ToText(true);
    }

    internal float Aggregate(List<float> values, StringBuilder errors)
    {
      float result = 0.0f;
      // A null or empty list returns 0 and writes nothing to errors.
      if (values != null && values.Count != 0)
      {
        switch (this.AggregateKind)
        {
          case 0:
            result = FormAreaWeighting.GetSum(values);
            break;
          case 1:
            result = FormAreaWeighting.GetMaximum(values);
            break;
          case 2:
            result = FormAreaWeighting.GetMinimum(values);
            break;
          case 3:
            result = FormAreaWeighting.GetMostFrequent(values);
            break;
          case 4:
            result = FormAreaWeighting.GetMean(values);
            break;
          // An unknown kind returns 0 and appends a localized message followed by the kind number,
          // so errors must not be null here.
          default:
            errors.Append(Localizer2.GetLocalizedString("6462") + this.AggregateKind.ToString());
            break;
        }
        return result;
      }
      return result;
    }
  }
