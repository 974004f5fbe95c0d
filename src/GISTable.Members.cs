using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// Other names under which the attribute table's parts are reached.
/// </summary>
public partial class GISTable
{
    internal TGIS_Layer tgis_Layer_0
    {
        get { return this.currentLayer; }
        set { this.currentLayer = value; }
    }

    private Control4 control4_0
    {
        get { return this.tabControl; }
        set { this.tabControl = value; }
    }

    private ProfileSelector gcontrol7_0
    {
        get { return this.profileSelector; }
        set { this.profileSelector = value; }
    }

    private TimedContextMenu gclass84_0
    {
        get { return this.contextMenu; }
        set { this.contextMenu = value; }
    }

    private FavoriteTable gclass44_0
    {
        get { return this.currentFavorite; }
        set { this.currentFavorite = value; }
    }

    private CollapsiblePanel gclass49_0 => this.galleryPanelHost;

    private StyledToolbar gclass113_0
    {
        get { return mainToolbar; }
        set { mainToolbar = value; }
    }

    private StyledToolbar gclass113_1
    {
        get { return secondToolbar; }
        set { secondToolbar = value; }
    }

    private StyledToolbar gclass113_2
    {
        get { return thirdToolbar; }
        set { thirdToolbar = value; }
    }

    private StyledToolbar gclass113_3
    {
        get { return fourthToolbar; }
        set { fourthToolbar = value; }
    }

    private StyledToolbar gclass113_4
    {
        get { return fifthToolbar; }
        set { fifthToolbar = value; }
    }

    internal List<ColumnInfo2> method_63(TGIS_LayerVector layer, bool includeHidden, bool includeExtra) => this.GetFieldsForLayer(layer, includeHidden, includeExtra);

    internal List<ColumnInfo2> GetColumns(TGIS_LayerVector layer, bool includeHidden, bool includeExtra) => this.GetFieldsForLayer(layer, includeHidden, includeExtra);

    internal FavoritePage method_8() => this.GetViewModel();
}
