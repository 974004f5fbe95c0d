/*
 * Gives a property grid a fixed drop-down of coordinate unit names, each the WKT text of a unit
 * from the TatukGIS units list. Both standard-value overrides return true, so only values from the
 * list can be chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.ComponentModel;

namespace PCSWMM.GUI.Components
{
  public class CoordinateUnitsConverter: StringConverter
  {
    private string[] unitNames;

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
      return true;
    }

    public override StandardValuesCollection GetStandardValues(
      ITypeDescriptorContext context)
    {
      // The list is built once per converter instance and then cached. Null entries from the units
      // list are skipped, so positions in unitNames need not match unit indexes.
      if (this.unitNames == null)
      {
        TatukGIS.NDK.TGIS_CSUnitsList tgis_CsUnitsList = new TatukGIS.NDK.TGIS_CSUnitsList();
        int length = tgis_CsUnitsList.Count();
        List<string> stringList = new List<string>();
        for (int index = 0; index < length; ++index)
        {
          TatukGIS.NDK.TGIS_CSUnits units = tgis_CsUnitsList.get_Units(index);
          if (units != null)
            stringList.Add(units.WKT);
        }
        this.unitNames = stringList.ToArray();
      }
      return new StandardValuesCollection((ICollection) this.unitNames);
    }
  }
}
