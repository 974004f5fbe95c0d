/*
 * A fixed list of four named regions, each paired with an integer annualTotal, built on first use
 * and shared through a static array. GetDefaultRegion returns the first entry, "east". FindByName
 * compares names with AppHelpers.EqualsIgnoreCaseTrimmed and returns null when none matches.
 */
using TatukGIS.NDK;
using TatukGIS.RTL;

/// <summary>
/// CaPA: Canadian Precipitation Analysis
/// http://dd.weather.gc.ca/analysis/precip/
/// </summary>
class Region2
{
  internal const string SourceTag = "CaPA";
  /// <summary>
  /// DefaultIndex and PrairiesIndex match the positions of "east" and "prairies" in the order
  /// GetAllRegions builds.
  /// </summary>
  internal const int DefaultIndex = 0;
  internal const int PrairiesIndex = 3;

  private static Region2[] regions;

  private string name;
  private int annualTotal;

  public static Region2 GetDefaultRegion()
  {
    return Region2.GetAllRegions()[0];
  }

  internal static Region2[] GetAllRegions()
  {
    if (Region2.regions == null)
    {
      // The name and number arrays are parallel: entry i of one pairs with entry i of the other,
      // so both must keep the same length and order.
      string[] array = new string[]
      {
          "east",
          "west",
          "maritimes",
          "prairies"
      };
      int[] array2 = new int[]
      {
          436050,
          332225,
          268345,
          373350
      };
      Region2.regions = new Region2[array.Length];
      for (int i = 0; i < array.Length; i++)
      {
        Region2.regions[i] = new Region2(array[i], array2[i]);
      }
    }
    return Region2.regions;
  }

  internal string GetName()
  {
    return this.name;
  }

  /// <summary>
  /// The setters change the shared instance, so every later GetAllRegions or FindByName call sees
  /// the new value.
  /// </summary>
  internal void SetName(string value)
  {
    this.name = value;
  }

  internal int GetAnnualTotal()
  {
    return this.annualTotal;
  }

  internal void SetAnnualTotal(int value)
  {
    this.annualTotal = value;
  }

  public Region2(string name, int annualTotal)
  {
    this.SetName(name);
    this.SetAnnualTotal(annualTotal);
  }

  internal static Region2 FindByName(string name)
  {
    int num = 0;
    while (num < Region2.GetAllRegions().Length)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(name, Region2.GetAllRegions()[num].GetName()))
      {
        return Region2.GetAllRegions()[num];
      }
      num++;
    }
    return null;
  }

  public override string ToString()
  {
    return this.GetName();
  }
}
