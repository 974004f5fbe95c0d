/*
 * Builds and shows the map's right-click context menu. The constructor creates every command once
 * and wires its click handler, UpdateCommandTexts fills in localized captions and the owner's
 * font, and ShowMenuAt rebuilds the command list from the current layer and its selection before
 * showing it, so enabled and checked states match the moment of the click. Each click handler
 * reads the owner form's current layer or selection and hands the work to the form or to a helper
 * tool. The controller itself holds only the menu and its commands; all other state lives in the
 * form.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Drawing;

internal class MapMenuController
{
    /// <summary>
    /// Owner form; BuildMenuCommands reads its current layer, engine and layer-type state, and
    /// every click handler forwards to it.
    /// </summary>
    private FormMain formMain;

    /// <summary>
    /// Refilled on each show by BuildMenuCommands; its isRecentlyShown flag gates
    /// optionsPopupCommand_Click.
    /// </summary>
    private TimedContextMenu contextMenu;

    /// <summary>
    /// Its click calls the form's SyncShapeToProject, at most once per showing of the menu.
    /// </summary>
    private NCommand optionsPopupCommand;

    /// <summary>
    /// Its click collects linked layers and rebuilds the graph.
    /// </summary>
    private NCommand pageCommandOne;

    /// <summary>
    /// Its click opens the map panel's quick labels dialog; it is listed only when one of the
    /// engine checks is true.
    /// </summary>
    private NCommand pageCommandTwo;

    /// <summary>
    /// Its click opens the field picker.
    /// </summary>
    private NCommand pageCommandThree;

    /// <summary>
    /// Its submenu is filled by the map panel on every build; its click starts shape editing.
    /// </summary>
    private NCommand editShapeCommand;

    /// <summary>
    /// Its click opens the push changes dialog.
    /// </summary>
    private NCommand flagCommand;

    /// <summary>
    /// Its click commits the selected links; while it is enabled, the caption is chosen from the
    /// layer state.
    /// </summary>
    private NCommand zoomInCommand;

    /// <summary>
    /// Its click opens the edit parts dialog.
    /// </summary>
    private NCommand zoomOutCommand;

    /// <summary>
    /// Check item showing whether the selected shape's GeoRef value matches
    /// AppConstants.FooterLabel; each click flips that value.
    /// </summary>
    private NCommand fitCommand;

    /// <summary>
    /// Parent submenu holding panRightCommand and panUpCommand; it has no click handler.
    /// </summary>
    private NCommand clearSelectionCommand;

    /// <summary>
    /// Has no click handler; its items come from the form's PopulateContextMenu.
    /// </summary>
    private NCommand selectAllCommand;

    /// <summary>
    /// Its click deletes the current selection.
    /// </summary>
    private NCommand panLeftCommand;

    /// <summary>
    /// Its click asks the form to pick an outlet name for the selected shapes.
    /// </summary>
    private NCommand panRightCommand;

    /// <summary>
    /// Its click starts a ShapePickTool on the Outlet field.
    /// </summary>
    private NCommand panUpCommand;

    /// <summary>
    /// Parent submenu holding gridCommand and onePanelCommand, captioned from outfall field entry
    /// 9.
    /// </summary>
    private NCommand panDownCommand;

    /// <summary>
    /// Its click confirms a lookup on outfall field entry 9 for the selection.
    /// </summary>
    private NCommand gridCommand;

    /// <summary>
    /// Its click starts a pick on outfall field entry 9 for the selection.
    /// </summary>
    private NCommand onePanelCommand;

    /// <summary>
    /// Commands are created here, so UpdateCommandTexts and ShowMenuAt can rely on every command
    /// field being set.
    /// </summary>
    internal MapMenuController(FormMain owner)
    {
        this.formMain = owner;
        this.CreateCommands();
    }

    /// <summary>
    /// Can be called again at any time to reapply captions, but only after CreateCommands has run.
    /// The zoomInCommand caption set here is replaced in BuildMenuCommands whenever that command is
    /// enabled.
    /// </summary>
    internal void UpdateCommandTexts()
    {
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("654");
        this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("655");
        this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("10918") + "...";
        this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("599");
        this.zoomInCommand.Properties.Text = Localizer2.GetLocalizedString("651");
        this.selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("498");
        this.panLeftCommand.Properties.Text = Localizer2.GetLocalizedString("35");
        // This caption is the form's ActiveLayerName with an ellipsis, not a localized string.
        this.zoomOutCommand.Properties.Text = FormMain.ActiveLayerName + "...";
        this.fitCommand.Properties.Text = Localizer2.GetLocalizedString("657");
        this.flagCommand.Properties.Text = Localizer2.GetLocalizedString("8507") + "...";
        this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("1467") + "...";
        this.clearSelectionCommand.Properties.Text = Localizer2.GetLocalizedString("7023");
        // These chained assignments give the first items of the clearSelection and panDown
        // submenus one shared caption, and the second items another.
        this.panRightCommand.Properties.Text = this.gridCommand.Properties.Text = Localizer2.GetLocalizedString("7812");
        this.panUpCommand.Properties.Text = this.onePanelCommand.Properties.Text = Localizer2.GetLocalizedString("7907") + "...";
        // Uses entry 9 of OutfallFields, the same entry whose ShortName the gridCommand and
        // onePanelCommand handlers act on.
        this.panDownCommand.Properties.Text = FieldCatalog.OutfallFields()[9].CaptionText;
        // For language index 0 only, the caption is passed through TitleCaseWords after the
        // ellipsis has been appended.
        if (Localizer2.GetLanguage() == 0)
        {
            this.pageCommandThree.Properties.Text = AppHelpers.TitleCaseWords(this.pageCommandThree.Properties.Text);
        }
        this.contextMenu.MenuOptions.Font = this.formMain.Font;
    }

    /// <summary>
    /// Rebuilding before Show makes the enabled states reflect the selection now, not at the
    /// previous show.
    /// </summary>
    internal void ShowMenuAt(Point location)
    {
        this.BuildMenuCommands();
        this.contextMenu.Show(location);
    }

    /// <summary>
    /// editShape, selectAll and clearSelection use DefaultSizeCommand with shadows turned off;
    /// BeginGroup set true on editShape, panLeft and fit starts a new menu group at each of them.
    /// </summary>
    private void CreateCommands()
    {
        this.contextMenu = new TimedContextMenu();
        this.optionsPopupCommand = new NCommand();
        this.optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_Profile;
        this.optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.optionsPopupCommand_Click);
        this.pageCommandOne = new NCommand();
        this.pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_Graph;
        this.pageCommandOne.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pageCommandOne_Click);
        this.pageCommandTwo = new NCommand();
        this.pageCommandTwo.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pageCommandTwo_Click);
        this.editShapeCommand = new DefaultSizeCommand();
        this.editShapeCommand.Properties.MenuOptions.Shadow = false;
        this.editShapeCommand.Properties.BeginGroup = true;
        this.editShapeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_editMode;
        this.editShapeCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.editShapeCommand_Click);
        this.zoomInCommand = new NCommand();
        this.zoomInCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.zoomInCommand_Click);
        this.selectAllCommand = new DefaultSizeCommand();
        this.selectAllCommand.Properties.MenuOptions.Shadow = false;
        // selectAllCommand gets Tag 9999 and no Click handler.
        this.selectAllCommand.Properties.Tag = 9999;
        this.panLeftCommand = new NCommand();
        this.panLeftCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
        this.panLeftCommand.Properties.BeginGroup = true;
        this.panLeftCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.panLeftCommand_Click);
        this.zoomOutCommand = new NCommand();
        this.zoomOutCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.zoomOutCommand_Click);
        this.fitCommand = new NCommand();
        this.fitCommand.Properties.BeginGroup = true;
        this.fitCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.fitCommand_Click);
        this.flagCommand = new NCommand();
        this.flagCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.flagCommand_Click);
        this.pageCommandThree = new NCommand();
        this.pageCommandThree.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.pageCommandThree_Click);
        this.clearSelectionCommand = new DefaultSizeCommand();
        this.clearSelectionCommand.Properties.MenuOptions.Shadow = false;
        this.panRightCommand = new NCommand();
        this.panRightCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.panRightCommand_Click);
        this.panUpCommand = new NCommand();
        this.panUpCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.panUpCommand_Click);
        // These two commands become the submenu of clearSelectionCommand.
        this.clearSelectionCommand.Commands.Add(this.panRightCommand);
        this.clearSelectionCommand.Commands.Add(this.panUpCommand);
        this.panDownCommand = new NCommand();
        this.panDownCommand.Properties.MenuOptions.Shadow = false;
        this.gridCommand = new NCommand();
        this.gridCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.gridCommand_Click);
        this.onePanelCommand = new NCommand();
        this.onePanelCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.onePanelCommand_Click);
        // These two commands become the submenu of panDownCommand.
        this.panDownCommand.Commands.Add(this.gridCommand);
        this.panDownCommand.Commands.Add(this.onePanelCommand);
    }

    private void pageCommandTwo_Click(object sender, CommandEventArgs e)
    {
        this.formMain.MapPanel.ShowQuickLabelsDialog();
    }

    /// <summary>
    /// Clearing first keeps repeated shows from stacking duplicate commands. Every flag starts
    /// false except isProjectLayer, which starts true, so when no vector layer is current, the
    /// commands that need a non-project layer stay disabled.
    /// </summary>
    private void BuildMenuCommands()
    {
        this.contextMenu.Commands.Clear();
        TatukGIS.NDK.TGIS_LayerVector layer;
        bool hasSingleShape = false;
        bool hasSelection = false;
        bool isProjectLayer = true;
        bool isExtendedType = false;
        bool isEnabledType = false;
        bool isPolygonLayer = false;
        bool isLinked = false;
        bool canPickOutlet = false;
        bool isLookupLayer = false;
        bool isPolygonShape = false;
        int partCount = 0;
        int layerType = -1;
        TatukGIS.NDK.TGIS_Shape selectedShape = null;
        if (this.formMain.GetCurrentLayer() != null && this.formMain.GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerVector)
        {
            layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
            // layerType drives the enabled flags; the lookup (type 2), outlet and transect link
            // checks run only when IsSwmmEngine is true.
            layerType = this.formMain.GetLayerTypeIndex(layer);
            isEnabledType = this.formMain.IsLayerTypeEnabled(layerType);
            isExtendedType = this.formMain.IsLayerTypeExtended(layerType);
            if (this.formMain.IsSwmmEngine())
            {
                isLookupLayer = layerType == 2;
                isLinked = (!this.formMain.GetTransectManager().bool_0 ? false : this.formMain.GetTransectManager().method_16(layer));
                // canPickOutlet is true for a layer the runoff settings call a subcatchment layer,
                // and otherwise only for layer type 0.
                canPickOutlet = (!this.formMain.GetRunoffSettings().IsSubcatchmentLayer(layer) ? layerType == 0 : true);
            }
            hasSelection = AppHelpers.HasSelectedShapes(layer);
            // The part count and polygon flag are read only when exactly one shape is selected;
            // isPolygonShape also needs IsSwmmEngine and the mesh builder's bool_4.
            if (AppHelpers.HasSingleSelectedShape(layer))
            {
                TatukGIS.NDK.TGIS_Shape shape = null;
                AppHelpers.TryGetSingleSelectedShape(layer, out shape);
                selectedShape = shape;
                partCount = shape.GetNumParts();
                if ((!this.formMain.IsSwmmEngine() ? false : this.formMain.GetMeshBuilder().bool_4))
                {
                    isPolygonShape = shape.ShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon;
                }
                hasSingleShape = true;
            }
            isProjectLayer = this.formMain.ContainsLayerName(layer.Name);
            isPolygonLayer = layer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon;
        }
        // Needs one selected shape together with the enabled type, extended type or polygon shape
        // flag.
        this.optionsPopupCommand.Enabled = ((isEnabledType ? true : isExtendedType) ? true : isPolygonShape) & hasSingleShape;
        this.pageCommandOne.Enabled = this.formMain.attrCtrl.IsShowingShape();
        this.pageCommandThree.Enabled = hasSingleShape & isExtendedType;
        this.formMain.MapPanel.PopulateCommandGroup(this.editShapeCommand, false);
        // Enabled for a polygon layer with a selection whose name ContainsLayerName does not find.
        // The caption then follows the first match among extended type, linked, and neither.
        this.zoomInCommand.Enabled = isPolygonLayer & hasSelection & !isProjectLayer;
        if (this.zoomInCommand.Enabled)
        {
            if (isExtendedType)
            {
                this.zoomInCommand.Properties.Text = Localizer2.GetLocalizedString("651");
            }
            else if (isLinked)
            {
                this.zoomInCommand.Properties.Text = Localizer2.GetLocalizedString("652");
            }
            else
            {
                this.zoomInCommand.Properties.Text = Localizer2.GetLocalizedString("653");
            }
        }
        // Same pattern as optionsPopupCommand but with canPickOutlet in place of the polygon shape
        // flag, plus the selection and non-project layer checks.
        this.selectAllCommand.Enabled = ((isEnabledType ? true : isExtendedType) ? true : canPickOutlet) & hasSelection & !isProjectLayer;
        this.panLeftCommand.Enabled = (!hasSelection ? false : !isProjectLayer);
        // Needs one selected shape with more than one part: 3 parts enables it, 1 part disables
        // it.
        this.zoomOutCommand.Enabled = (!hasSingleShape ? false : partCount > 1);
        // Requires a single shape, an enabled layer type and a GeoRef field on the shape's layer,
        // as reported by LayerSynchronizer.
        this.fitCommand.Enabled = (((!hasSingleShape ? false : isEnabledType) == false || selectedShape == null ? false : this.formMain.LayerSynchronizer.LayerHasField(selectedShape.Layer, "GeoRef")));
        // Checked is updated only while the command is enabled, so a disabled fitCommand keeps the
        // state from an earlier build.
        if (this.fitCommand.Enabled)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(selectedShape, "GeoRef"), AppConstants.FooterLabel))
            {
                this.fitCommand.Checked = true;
            }
            else
            {
                this.fitCommand.Checked = false;
            }
        }
        this.contextMenu.Commands.Add(this.optionsPopupCommand);
        this.contextMenu.Commands.Add(this.pageCommandOne);
        if (this.formMain.IsSwmmEngine() || this.formMain.IsEpanetEngine())
        {
            this.contextMenu.Commands.Add(this.pageCommandTwo);
        }
        this.contextMenu.Commands.Add(this.pageCommandThree);
        this.contextMenu.Commands.Add(this.editShapeCommand);
        // flagCommand needs an engine check and a non-null gclass1_0; HasSelectionInOtherLayers
        // reads gclass1_0, and it is only called inside this branch.
        if (((this.formMain.IsSwmmEngine() ? true : this.formMain.IsEpanetEngine()) ? this.formMain.gclass1_0 != null : false))
        {
            this.contextMenu.Commands.Add(this.flagCommand);
            this.flagCommand.Enabled = this.HasSelectionInOtherLayers();
        }
        this.contextMenu.Commands.Add(this.zoomInCommand);
        this.contextMenu.Commands.Add(this.zoomOutCommand);
        this.contextMenu.Commands.Add(this.fitCommand);
        // At most one submenu is added: the outlet submenu when canPickOutlet holds, otherwise the
        // lookup submenu, and that only for a lookup layer.
        if (hasSelection)
        {
            if (canPickOutlet)
            {
                this.contextMenu.Commands.Add(this.clearSelectionCommand);
            }
            else if (isLookupLayer)
            {
                this.contextMenu.Commands.Add(this.panDownCommand);
            }
        }
        this.contextMenu.Commands.Add(this.selectAllCommand);
        this.contextMenu.Commands.Add(this.panLeftCommand);
        // selectAllCommand is added to the menu before the form fills it.
        this.formMain.PopulateContextMenu(this.selectAllCommand);
    }

    /// <summary>
    /// True only when gclass1_0.list_0 holds more than one entry and at least one layer named by
    /// method_148(false) has selected shapes; it returns at the first such layer.
    /// </summary>
    private bool HasSelectionInOtherLayers()
    {
        bool result;
        if (this.formMain.gclass1_0.list_0.Count > 1)
        {
            List<string> layerNames = this.formMain.gclass1_0.method_148(false);
            int index = 0;
            while (index < layerNames.Count)
            {
                if (!AppHelpers.HasSelectedShapes((TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerNames[index])))
                {
                    index++;
                }
                else
                {
                    result = true;
                    return result;
                }
            }
            result = false;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Like the three handlers below it, this does nothing unless the current layer is a vector
    /// layer, and then works on the IDs of that layer's selected shapes.
    /// </summary>
    private void panUpCommand_Click(object sender, CommandEventArgs e)
    {
        TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector;
        if (layer != null)
        {
            List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layer);
            // ShapePickTool is given the Outlet field name, and BeginPick starts the pick; nothing
            // else happens in this handler.
            ShapePickTool pickTool = new ShapePickTool(layer, shapeIds, "Outlet");
            pickTool.BeginPick();
        }
    }

    private void panRightCommand_Click(object sender, CommandEventArgs e)
    {
        TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector;
        if (layer != null)
        {
            List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layer);
            this.formMain.PickOutletName(layer, shapeIds);
        }
    }

    /// <summary>
    /// The attribute view is refreshed only after ConfirmSelection has run.
    /// </summary>
    private void gridCommand_Click(object sender, CommandEventArgs e)
    {
        TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector;
        if (layer != null)
        {
            string fieldName = FieldCatalog.OutfallFields()[9].ShortName;
            List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layer);
            ShapeLookupProvider lookupProvider = new ShapeLookupProvider(layer, shapeIds, fieldName);
            lookupProvider.ConfirmSelection();
            this.formMain.RefreshAttributesAsync();
        }
    }

    /// <summary>
    /// Unlike gridCommand_Click, this only starts a pick and does not refresh attributes here.
    /// </summary>
    private void onePanelCommand_Click(object sender, CommandEventArgs e)
    {
        TatukGIS.NDK.TGIS_LayerVector layer = this.formMain.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector;
        if (layer != null)
        {
            List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layer);
            string fieldName = FieldCatalog.OutfallFields()[9].ShortName;
            ShapeLookupProvider lookupProvider = new ShapeLookupProvider(layer, shapeIds, fieldName);
            lookupProvider.BeginPick();
        }
    }

    /// <summary>
    /// Exceptions from the picker are shown in an error dialog instead of escaping the click
    /// handler.
    /// </summary>
    private void pageCommandThree_Click(object sender, CommandEventArgs e)
    {
        try
        {
            FieldPickerEditor.ShowFieldPicker();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Linked layers are collected first. The graph tab is activated only if it is hidden, its
    /// selected tab is reset, and the graph is rebuilt asynchronously from those links; any
    /// exception goes to an error dialog.
    /// </summary>
    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        try
        {
            List<LayerLinks> layerLinks = LinkToSelection.CollectLinkedLayers();
            if (!this.formMain.draggableTab3.Visible)
            {
                this.formMain.draggableTab3.Activate();
            }
            this.formMain.Graph.ResetSelectedTab();
            this.formMain.Graph.RebuildGraphAsync(layerLinks);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void flagCommand_Click(object sender, CommandEventArgs e)
    {
        this.formMain.ShowPushChangesDialog(null, true);
    }

    /// <summary>
    /// Needs a vector current layer whose type, found by name through GetLayerNameIndex, is
    /// enabled, plus exactly one selected shape; otherwise it returns without changing anything.
    /// </summary>
    private void fitCommand_Click(object sender, CommandEventArgs e)
    {
        if ((this.formMain.GetCurrentLayer() == null ? false : this.formMain.GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerVector))
        {
            TatukGIS.NDK.TGIS_Shape shape = null;
            TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
            if (!this.formMain.IsLayerTypeEnabled(this.formMain.GetLayerNameIndex(layer.Name)))
            {
                return;
            }
            if ((!AppHelpers.TryGetSingleSelectedShape(layer, out shape) ? false : shape != null))
            {
                shape = shape.MakeEditable();
                List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, "GeoRef");
                // The value written depends on Checked as set by the last build: checked writes
                // NoteLabel and unchecked writes FooterLabel, so each click flips the GeoRef value
                // that BuildMenuCommands tests.
                if (this.fitCommand.Checked)
                {
                    this.formMain.SetShapeAttribute(shape, "GeoRef", AppConstants.NoteLabel, false, fields, false);
                }
                else
                {
                    this.formMain.SetShapeAttribute(shape, "GeoRef", AppConstants.FooterLabel, false, fields, false);
                }
                // Attributes and status are refreshed only after the attribute has been written.
                this.formMain.RefreshAttributesAsync();
                this.formMain.RefreshStatusSafe(false);
            }
            else
            {
                return;
            }
        }
    }

    private void panLeftCommand_Click(object sender, CommandEventArgs e)
    {
        this.formMain.DeleteSelection();
    }

    private void zoomInCommand_Click(object sender, CommandEventArgs e)
    {
        this.formMain.CommitSelectedLinks();
    }

    private void editShapeCommand_Click(object sender, CommandEventArgs e)
    {
        this.formMain.BeginShapeEdit();
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        // Acts only while isRecentlyShown is true, and clears the flag before syncing, so any
        // further click does nothing until the flag is set true again.
        if (!this.contextMenu.isRecentlyShown)
        {
            return;
        }
        this.contextMenu.isRecentlyShown = false;
        this.formMain.SyncShapeToProject();
    }

    private void zoomOutCommand_Click(object sender, CommandEventArgs e)
    {
        this.formMain.ShowEditPartsDialog();
    }
}
