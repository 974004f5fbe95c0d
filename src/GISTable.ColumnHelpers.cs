/*
 * Gives other names to members of the table class; each forwards straight to another member,
 * passing its arguments, including the ref column list, through unchanged.
 */
using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class GISTable
{
    private Control4 contentPanel => this.tabControl;

    private void HideLidColumns() => this.HideInternalColumns();

    private void BuildStructureColumnList(TGIS_LayerVector layer, ref List<ColumnInfo2> columns, bool excludeFields) => this.CollectLayerColumns(layer, ref columns, excludeFields);

    internal static Dictionary<string, ColumnInfo2> GetRadarFieldMap(TGIS_LayerVector layer) => GetRadarColumns(layer);
}
