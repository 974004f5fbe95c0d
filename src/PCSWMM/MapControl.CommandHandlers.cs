/*
 * Handles the map control's toolbar and menu commands: the clipboard button with its arrow region,
 * split-mode checks, the layer-properties and extent popups, the selection context menu and its
 * enable states, deleting shapes across layers, applying a coordinate system, and the edit and
 * profile toggles. Most handlers forward to mainForm and report exceptions through
 * AppHelpers.ShowErrorDialog. Both popups follow the same order: commit the grid edit, check
 * MyPopup.CanActivate, create an NPopup through mainForm.CreatePopup, host a control, call
 * Display, stamp MyPopup.lastClickTime, then dispose. BuildContextMenu creates the command fields
 * that OnSelectionMenuPopup later enables or disables, so it must run first.
 */
using PCSWMM;
using System;
using TatukGIS.NDK;
using System.Drawing;
using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;
using Nevron.Chart;
using Nevron.ChartWinForm;
using Nevron.ChartWinForm.DataBinding;
using Nevron.Data;
using Nevron.UI.WinForm.Docking;
using Nevron.Diagram.WinForm;
using Nevron.GraphicsCore;
using Nevron.ChartDataProvider;
using Nevron.Diagram;
using PCSWMM.Utility;
using Nevron.UI.WinForm.Menu;
using System.Windows.Forms;
using System.Runtime.ConstrainedExecution;
using System.CodeDom.Compiler;
using System.Text;
using Microsoft.WindowsAPICodePack.Dialogs;

    public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
    {
        /// <summary>
        /// Decides between running the clipboard action and opening the clipboard popup. In
        /// DropDown arrow style the whole button runs the action. Otherwise the cursor's X
        /// position, taken in the parent's client coordinates, is compared with the start of the
        /// arrow strip. For example, with a button Right of 120 and an ArrowWidth of 12, arrowX is
        /// 108. A click at x 100 runs the action, and a click at x 110 opens the popup at the
        /// button's left edge.
        /// </summary>
        private void OnClipboardCommandClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            try
            {
                // Moves focus to GisViewer only when the tab is not selected and this control does
                // not already contain focus, so the clipboard action that follows runs with the
                // map focused.
                if (!mainForm.draggableTab1.IsSelected && !ContainsFocus)
                    GisViewer.Focus();

                // In DropDown style the arrow is not a separate hit area, so no position test is
                // made.
                if (clipboardCommand.Properties.ShowArrowStyle == ShowArrowStyle.DropDown)
                {
                    mainForm.RunFocusedClipboardAction();
                    return;
                }
                // MousePosition is in screen coordinates and is converted to the toolbar's client
                // space so it can be compared with VisualState.Bounds.
                int cursorX = clipboardCommand.Parent.PointToClient(Control.MousePosition).X;
                int arrowX = clipboardCommand.VisualState.Bounds.Right - StyledToolbar.ArrowWidth;
                if (cursorX < arrowX)
                {
                    mainForm.RunFocusedClipboardAction();
                    return;
                }
                else if (cursorX >= arrowX)  //clicked on arrow
                {
                    ShowClipboardPopup(clipboardCommand.VisualState.Bounds.Left);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one raised by the clipboard action itself, ends in the
                // error dialog.
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        private void OnReservedCommandClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
           
        }

        private void OnUndoEditClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            mainForm.UndoLastEdit();
        }

        private void OnShapeUnionClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
           mainForm.ShowShapeUnionDialog();
        }

        private void OnSplitCommandClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            // Validation runs first, and the edit mode is set to Split only when it is accepted.
            if (ValidateSplitLayer())
                mainForm.SetEditMode(EditModes.Split);
        }



        /// <summary>
        /// Splitting needs a vector active layer with at least one selected shape whose default
        /// shape type is 16 or 32. Type 16 must also pass FormShapeSplit.CheckSplitAllowed. Every
        /// refusal unchecks closeSplitCommand and returns false.
        /// </summary>
        private bool ValidateSplitLayer()
        {
            try
            {
                TGIS_LayerVector layer = null;
                List<long> selectedIds = null;
                // A current layer that is not a vector layer leaves both layer and selectedIds
                // null, which leads to message "2300" below.
                if (mainForm.GetCurrentLayer() is TGIS_LayerVector)
                {
                    layer = mainForm.GetCurrentLayer() as TGIS_LayerVector;
                    selectedIds = AppHelpers.GetSelectedShapeIds(layer);

                }
                // An empty selection on a vector layer is refused the same way as a missing or
                // non-vector layer.
                if (layer != null && selectedIds != null && selectedIds.Count != 0)
                {
                    TGIS_ShapeType defaultShapeType = layer.DefaultShapeType;
                    // Any default shape type other than 16 or 32 is refused with message "1347".
                    if ((int)defaultShapeType != 16 && (int)defaultShapeType != 32)
                    {
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1347"), MessageBoxIcon.Hand);
                        closeSplitCommand.Checked = false;
                    }
                    else if ((int)defaultShapeType != 16 || FormShapeSplit.CheckSplitAllowed(mainForm.GetLayerNameIndex(layer.Name)))
                    {
                        // Split mode is started before the panel for the layer is shown. The true
                        // result is what lets OnSplitCommandClick set EditModes.Split.
                        mainForm.StartSplitMode();
                        ShowSplitPanel(layer);
                        return true;
                    }
                    else
                    {
                        // This refusal shows no message from this method.
                        closeSplitCommand.Checked = false;
                    }
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2300"), MessageBoxIcon.Hand);
                    closeSplitCommand.Checked = false;
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            // Reached after every refusal and after a caught exception, so the caller never enters
            // split mode in those cases.
            return false;
        }

        private void OnLayerPropertiesClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            ShowLayerPropertiesPopup();
        }

        /// <summary>
        /// Returns silently when GIStable.method_53() is false or MyPopup cannot activate. While
        /// the animation control is visible, the active layer is checked against method_236 and
        /// against the 2D cells layer. If either matches, a No answer cancels the popup, and a Yes
        /// calls UnregisterSnapShape(true) before the popup is built.
        /// </summary>
        private void ShowLayerPropertiesPopup()
        {
            // If the pending grid edit cannot be committed, the popup is not opened. This check
            // runs outside the try block.
            if (!mainForm.GIStable.TryCommitGridEdit())
            {
                return;
            }
            try
            {
                if (!MyPopup.CanActivate())
                {
                    return;
                }
                // The popup is created before the engine check, so a No answer below returns after
                // creation.
                Nevron.UI.WinForm.Controls.NPopup NPopup = mainForm.CreatePopup(this);
                if (mainForm.IsSwmmEngine() && mainForm.MapPanel.AnimateControl.Visible && mainForm.GetCurrentLayer() != null)
                {
                    // The current layer counts as the cell layer only when the mesh builder's
                    // bool_4 is set and the layer name equals "2D cells" after trimming, ignoring
                    // case.
                    bool isCellLayer = mainForm.GetMeshBuilder().bool_4 && AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.GetCurrentLayer().Name, "2D cells");
                    // The non-short-circuit | evaluates IsKnownLayerName even when isCellLayer is
                    // already true.
                    if (mainForm.IsKnownLayerName(mainForm.GetCurrentLayer().Name) | isCellLayer)
                    {
                        if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("2301"), mainForm.GetCurrentLayer().Name), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
                        {
                            return;
                        }
                        // Reached only after a Yes answer, and before the properties control is
                        // built.
                        mainForm.ToggleMeasureMode(true);
                    }
                }
                LayerProperties layerProperties = new LayerProperties();
                
                layerProperties.SetPopup(NPopup);
                // The popup opens under ncommand_36's left edge, 2 pixels above the parent's
                // reference point.
                int x = ncommand_36.VisualState.Bounds.Left;
                NPopup.PlacementTarget = ncommand_36.Parent;
                NPopup.PlacementInfo.Offset = new NPoint(x, -2);
                NPopup.HostedControl = layerProperties;
                NPopup.Size = new NSize(layerProperties.Size.Width, layerProperties.Size.Height);
                NPopup.AcceptKey = Keys.None;
                NPopup.Owner = mainForm;
                // Hooks the key filter so Alt+P applies the properties while the popup is open.
                NPopup.PreFilterMessage += new Nevron.UI.WinForm.Controls.NPreFilterMessageEventHandler(FilterPopupKeyMessage);
                NPopup.Display();
                MyPopup.lastClickTime = DateTime.Now;
                // The hosted control and the popup are disposed once Display returns, so every
                // click builds a new LayerProperties.
                layerProperties.Dispose();
                layerProperties = null;
                NPopup.Dispose();
                NPopup = null;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// Lets Alt+P press Apply in a hosted LayerProperties. Other keys, other senders and other
        /// hosted controls pass through unchanged. Any exception is swallowed, so the filter never
        /// interrupts message handling.
        /// </summary>
        private void FilterPopupKeyMessage(object sender, NFilterMessageEventArgs e)
        {
            try
            {
                NPopup NPopup = sender as NPopup;
                if (NPopup != null)
                {
                    LayerProperties layerProperties = NPopup.HostedControl as LayerProperties;
                    // Only window messages 256 and 260 are converted. All other message ids are
                    // ignored.
                    if (layerProperties != null && (e.Message.Msg == 256 || e.Message.Msg == 260))
                    {
                        // Converts the raw message into KeyEventArgs so KeyCode and the Alt
                        // modifier can be tested.
                        KeyEventArgs keyEventArgs = BuildKeyEventArgs(e.Message);
                        if (keyEventArgs.KeyCode == Keys.P && keyEventArgs.Alt)
                        {
                            layerProperties.PressApply();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds the selection menu under discardCommand and assigns each ncommand field it
        /// uses. The menu is cleared first, so repeated calls do not add duplicate entries. If
        /// discardCommand is null, nothing is rebuilt and the fields keep their previous values,
        /// which OnSelectionMenuPopup reads.
        /// </summary>
        private void BuildContextMenu()
        {
            if (discardCommand == null)
            {
                return;
            }
            discardCommand.Commands.Clear();

            ncommand_55 = new Nevron.UI.WinForm.Controls.NCommand();
            // Ctrl+F opens the select dialog.
            ncommand_55.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut(Keys.F, Keys.Control);
         
            ncommand_55.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnSelectDialogClick);
            ncommand_57 = new Nevron.UI.WinForm.Controls.NCommand();
           
            ncommand_57.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnSelectByAngleClick);
            ncommand_58 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_58.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnChooseProfileClick);
            ncommand_56 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_56.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnSelectByLocationClick);
            ncommand_59 = new Nevron.UI.WinForm.Controls.NCommand();
            // BeginGroup starts a new menu group at the display-dialog commands. ncommand_68 and
            // ncommand_72 do the same further down.
            ncommand_59.Properties.BeginGroup = true;
            ncommand_59.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnOpenDisplayDialogAllClick);
            ncommand_60 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_60.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnOpenDisplayDialogClick);
            // ncommand_61 is a submenu, with its shadow turned off, that holds the six trace
            // commands added below. Those six reach the menu only through it.
            ncommand_61 = new DefaultSizeCommand();
            ncommand_61.Properties.MenuOptions.Shadow = false;
            ncommand_62 = new Nevron.UI.WinForm.Controls.NCommand();
         
            ncommand_62.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnSelectUpstreamStepClick);
            ncommand_61.Commands.Add(ncommand_62);
            ncommand_63 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_63.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnSelectDownstreamStepClick);
            ncommand_61.Commands.Add(ncommand_63);
            ncommand_64 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_64.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnSelectUpstreamNetworkClick);
            ncommand_61.Commands.Add(ncommand_64);
            ncommand_66 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_66.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnAddConnectedNetworkClick);
            ncommand_61.Commands.Add(ncommand_66);
            ncommand_67 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_67.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnAddNeighboursClick);
            ncommand_61.Commands.Add(ncommand_67);
            ncommand_65 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_65.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnAddUpstreamNetworkClick);
            ncommand_61.Commands.Add(ncommand_65);
            ncommand_68 = new Nevron.UI.WinForm.Controls.NCommand();
            // Ctrl+A selects all shapes.
            ncommand_68.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut(Keys.A, Keys.Control);
            ncommand_68.Properties.BeginGroup = true;
            ncommand_68.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnSelectAllShapesClick);
            ncommand_69 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_69.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnDeselectShapesClick);
            ncommand_71 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_71.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnDeselectOtherLayersClick);
            ncommand_70 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_70.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnDeleteSelectedShapesClick);
            ncommand_72 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_72.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnDhglOptionsClick);
            ncommand_72.Properties.BeginGroup = true;
            ncommand_73 = new Nevron.UI.WinForm.Controls.NCommand();
            ncommand_73.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(OnSaveSelectionClick);
            // The array order is the menu order. ncommand_56 comes before ncommand_57, and
            // ncommand_70 comes before ncommand_71, whatever order they were created in.
            ListBoxExtensions.AddCommands(discardCommand.Commands, new NCommand[]
            {
                this.ncommand_55,
                
                this.ncommand_56,
                this.ncommand_57,
                this.ncommand_58,
                this.ncommand_59,
                this.ncommand_60,
                this.ncommand_61,
                this.ncommand_68,
                this.ncommand_69,
                this.ncommand_70,
                this.ncommand_71, 
                this.ncommand_72,
                this.ncommand_73,
            });
        }

        private void OnSelectByLocationClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            try
            {
                this.mainForm.method_807<FormSelectByLocation>();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        private void OnSelectByAngleClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            try
            {
                // The dialog opens only when there is an active project and gclass1_0 is set.
                // Otherwise the text from KeyStore.FirstKey is shown with a stop icon.
                if (this.mainForm.GetActiveProject() != null && this.mainForm.gclass1_0 != null)
                {
                    FormSelectByAngle formSelectByAngle = new FormSelectByAngle(this.mainForm);
                    // The dialog is modal and is disposed as soon as it closes.
                    formSelectByAngle.ShowDialog();
                    formSelectByAngle.Dispose();
                }
                else
                {
                    FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// Recomputes enable states each time the selection menu opens. isLocked starts true, so if
        /// method_452 yields no layer, every lock-dependent command is disabled.
        /// </summary>
        private void OnSelectionMenuPopup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            bool isLocked = true;
            bool hasLayer = false;
            bool hasSelection = false;
            bool isActive = false;
            
            // The network commands depend only on whether the SWMM or EPANET engine is active.
            bool hasNetwork = this.mainForm.IsSwmmEngine() || this.mainForm.IsEpanetEngine();
            TGIS_LayerVector layer;
            if (this.mainForm.method_452(out layer))
            {
                hasLayer = true;
                hasSelection = AppHelpers.GetSelectedShapeIds(layer).Count > 0;
                isActive = layer.Active;
                // The lock test uses the current layer's name, not the layer that method_452
                // returned.
                isLocked = this.mainForm.ContainsLayerName(this.mainForm.GetCurrentLayer().Name);
            }
            // & binds tighter than &&, so this reads ((!IsEmpty & hasLayer) & isActive) &&
            // !isLocked. For example, a non-empty viewer with an active, unlocked layer enables
            // Select All. The same layer, if locked, disables it.
            ncommand_68.Enabled = ((!this.GisViewer.IsEmpty & hasLayer) & isActive && !isLocked);
            // Deselect also needs a selection on an active, unlocked layer, but does not look at
            // whether the viewer is empty.
            ncommand_69.Enabled = (isActive & (hasSelection && !isLocked));
            // Delete and Deselect Other Layers always receive the same value through the chained
            // assignment.
            ncommand_70.Enabled = (ncommand_71.Enabled = (!this.GisViewer.IsEmpty & hasLayer) & isActive && !isLocked);
            ncommand_58.Enabled = hasNetwork;
            // Save Selection needs both a network engine and at least one selected shape.
            ncommand_73.Enabled = (hasNetwork && hasSelection);
            ncommand_72.Enabled = hasNetwork;
            ncommand_57.Enabled = hasNetwork;
        }

        private void OnSelectAllShapesClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            this.mainForm.SelectAllLayerShapes();
        }

        private void OnDeselectShapesClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            this.mainForm.DeselectLayerShapes();
        }

        /// <summary>
        /// Deletes selected shapes. When CollectVectorLayers finds no layers, the current vector
        /// layer from method_452 is used instead, and the handler stops if there is none. A single
        /// layer is deleted without a prompt. Several layers go through ConfirmDeleteAcrossLayers,
        /// and Cancel deletes nothing.
        /// </summary>
        private void OnDeleteSelectedShapesClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            try
            {
                List<TGIS_LayerVector> layers;
                bool deselectOthers;
                List<int> layerIndices;
                int shapeCount;
                int layerCount;
                string message;
                // Only the layer list is used here. The counts, indices and message outputs are
                // not read.
                FormDeleteShapes.CollectVectorLayers(false, out layers, out layerIndices, out shapeCount, out layerCount, out message);
                if (layers.Count == 0)
                {
                    TGIS_LayerVector layer;
                    if (mainForm.method_452(out layer))
                    {
                        layers.Add(layer);
                    }
                    else
                    {
                        return;
                    }
                }
                if (layers.Count == 1)
                {
                    mainForm.DeleteLayerShapes(layers);
                }
                else if (ConfirmDeleteAcrossLayers(out deselectOthers))
                {
                    // Choice 0 first clears selections in layers that are not protected. It then
                    // rebuilds the deletion list from the layer names mainForm reports, plus the
                    // runoff layer. The order matters, because the rebuilt list is what gets
                    // deleted.
                    if (deselectOthers)
                    {
                        DeselectUnlockedLayers(layers);
                        layers = CollectSelectedLayers();
                        mainForm.DeleteLayerShapes(layers);
                    }
                    else
                    {
                        // Choice 1 deletes from every layer CollectVectorLayers returned, keeping
                        // all their selections.
                        mainForm.DeleteLayerShapes(layers);
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// Builds a list of vector layers named by mainForm.GetLayerNames. Names with no viewer
        /// layer, or whose layer is not a vector layer, are skipped. Under SWMM, the layer yielded
        /// by imethod_10 is appended when that call returns true.
        /// </summary>
        private List<TGIS_LayerVector> CollectSelectedLayers()
        {
            List<TGIS_LayerVector> list = new List<TGIS_LayerVector>();
            foreach (string item in mainForm.GetLayerNames())
            {
                TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(GisViewer, item) as TGIS_LayerVector;
                if (layer != null)
                {
                    list.Add(layer);
                }                
            }
            TGIS_LayerVector extraLayer;
            if (mainForm.IsSwmmEngine() && mainForm.GetRunoffSettings().imethod_10(out extraLayer))
            {
                list.Add(extraLayer);
            }
            return list;
        }

        /// <summary>
        /// Clears the selection on each layer in the list except those whose name
        /// IsSubcatchmentSelected or IsKnownLayerName accepts. Those layers keep their selection.
        /// </summary>
        private void DeselectUnlockedLayers(List<TGIS_LayerVector> layers)
        {
            foreach (TGIS_LayerVector current in layers)
            {
                if (!mainForm.GetRunoffSettings().IsSubcatchmentSelected(current.Name) && !mainForm.IsKnownLayerName(current.Name))
                {
                    current.DeselectAll();
                }
            }
        }

        /// <summary>
        /// Shows a task dialog with two detailed buttons, ids 0 and 1, plus Cancel, titled with the
        /// delete command's text. It returns true for 0 or 1, and sets deselectOthers only for 0.
        /// Any other result returns false with deselectOthers still false.
        /// </summary>
        private bool ConfirmDeleteAcrossLayers(out bool deselectOthers)
        {
            deselectOthers = false;
            TaskDialog taskDialog = new TaskDialog(mainForm);
            string text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("1326"), false);
            string text2 = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("10267"), false);
            taskDialog.AddButtonWithDetail(0, null, text, text2);
            text = Localizer2.GetLocalizedString("10268");
            text2 = Localizer2.GetLocalizedString("10269");
            taskDialog.AddButtonWithDetail(1, null, text, text2);
            taskDialog.ConfigureDialog(ncommand_70.Properties.Text, null, TaskDialogButtons.Cancel, 0);
            int choice = taskDialog.ShowDialog();
            if (choice == 0)
            {
                deselectOthers = true;
            }
            return choice == 0 || choice == 1;
        }

        private void OnDeselectOtherLayersClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            // Leaves the current layer's selection and clears it on the other vector layers.
            ViewerExtensions.DeselectOtherVectorLayers(GisViewer, mainForm.GetCurrentLayer());
        }

        private void OnOpenDisplayDialogAllClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            mainForm.OpenDisplayDialogAll();
        }

        private void OnOpenDisplayDialogClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            mainForm.OpenDisplayDialog();
        }

        /// <summary>
        /// Each trace handler creates a new DisplayDialog only to call its selection method. This
        /// one passes (true, false, false). The downstream handler differs only in the first flag.
        /// </summary>
        private void OnSelectUpstreamStepClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            DisplayDialog dialog = new DisplayDialog();
            dialog.SelectTraced(true, false, false);
        }

        private void OnSelectDownstreamStepClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            DisplayDialog dialog = new DisplayDialog();
            dialog.SelectTraced(false, false, false);
        }

        private void OnAddUpstreamNetworkClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            DisplayDialog dialog = new DisplayDialog();
            // Differs from OnSelectUpstreamNetworkClick only in the third flag.
            dialog.SelectTraced(true, true, true);
        }

        private void OnAddNeighboursClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            DisplayDialog dialog = new DisplayDialog();
            // Differs from OnAddConnectedNetworkClick only in the first flag.
            dialog.SelectConnectedNetwork(false, true);
        }

        private void OnAddConnectedNetworkClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            DisplayDialog dialog = new DisplayDialog();
            dialog.SelectConnectedNetwork(true, true);
        }

        private void OnSelectUpstreamNetworkClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            DisplayDialog dialog = new DisplayDialog();
            dialog.SelectTraced(true, true, false);
        }

        private void OnChooseProfileClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            mainForm.HydraulicPanel.ShowChooseProfileDialog();
        }

        private void OnSaveSelectionClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            SelectionStore.SaveCurrentSelection();
        }

        private void OnDhglOptionsClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            // Modal, and disposed as soon as it closes.
            frmDHGLOptions dhglDlg = new frmDHGLOptions(this.mainForm);
            dhglDlg.ShowDialog();
            dhglDlg.Dispose();
        }

        private void OnExportImageClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            mainForm.ExportImage();
        }

        private void OnPreferencesClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            mainForm.ShowPreferences(true, false, false);
        }

        private void OnCoordinateSystemClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            ShowCoordinateSystemDialog();
        }

        /// <summary>
        /// Runs the full coordinate-system flow for the whole map. The result and the chosen system
        /// are discarded.
        /// </summary>
        internal void ShowCoordinateSystemDialog()
        {
            TGIS_CSCoordinateSystem coordinateSystem;
            ApplyCoordinateSystem(false, out coordinateSystem);
        }

        /// <summary>
        /// Lets the user pick a coordinate system and applies it, returning true when the flow
        /// completes. It refuses when a georeference owner exists. FormCS starts from the viewer's
        /// current CS. A layer request hides the all-layers option and asks a follow-up question. A
        /// map request may offer to save the choice as the default. The system is then applied to
        /// all layers, or only to layers without a CS. Finally the map CS and map units are
        /// updated.
        /// </summary>
        internal bool ApplyCoordinateSystem(bool isLayerRequest, out TGIS_CSCoordinateSystem coordinateSystem)
        {
            // The out value stays null on the refusal path and for any exception thrown before the
            // form's choice is read.
            coordinateSystem = null;
            bool result;
            try
            {
                if (mainForm.HasGeoreferenceOwner())
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9101"), MessageBoxIcon.Hand);
                    result = false;
                }
                else
                {
                    FormCS formCS = new FormCS(mainForm, GisViewer.CS, true);
                    if (isLayerRequest)
                    {
                        formCS.HideAllLayersOption();
                    }
                    DialogResult dialogResult = formCS.ShowDialog();


                    // The form's selections are read before it is disposed on the next lines.
                    coordinateSystem = formCS.selectedSystem;
                    FieldCatalog.MapUnitKind mapUnits = formCS.selectedUnits;
                    bool applyToAll = formCS.applyToAllLayers;
                    formCS.Dispose();
                    formCS = null;
                    // A cancelled form returns false, but coordinateSystem still holds the form's
                    // selection.
                    if (dialogResult != DialogResult.OK)
                    {
                        result = false;
                    }
                    else
                    {
                        if (isLayerRequest)
                        {
                            TaskDialog layerDialog = new TaskDialog(mainForm);
                            layerDialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("4653") + " " + Localizer2.GetLocalizedString("6210").ToLower(), string.Format(Localizer2.GetLocalizedString("886"), mainForm.GetCsDescription(coordinateSystem)));
                            layerDialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("887"), string.Format(Localizer2.GetLocalizedString("8472"), mainForm.GetCsDescription(FormDefaults.GetCoordinateSystem())));
                            layerDialog.ConfigureDialogWithDetails(null, Localizer2.GetLocalizedString("7955"), mainForm.GetCsDescription(coordinateSystem), TaskDialogButtons.Cancel, 0);
                            layerDialog.SetVerificationText(Localizer2.GetLocalizedString("2051"));

                            int choice = layerDialog.ShowDialog();
                            // The verification checkbox replaces the form's applyToAll, since a
                            // layer request hid that option in the form.
                            applyToAll = layerDialog.VerificationChecked;
                            // Choice 2 returns false. Choice 1 returns true without changing any
                            // layer or the map. Choice 0 falls through to apply the system.
                            if (choice == 2)
                            {
                                result = false;
                                return result;
                            }
                            if (choice == 1)
                            {
                                result = true;
                                return result;
                            }
                        }
                        else if (coordinateSystem.EPSG != 3785 && !coordinateSystem.IsSame(FormDefaults.GetCoordinateSystem()))
                        {
                            // The CheckCsLabel registry flag, true when absent, decides whether to
                            // ask. Once the user ticks the verification box with choice 0 or 1,
                            // the flag is written false and the answer is stored under
                            // SetDefaultCsLabel. Later calls read that stored answer instead of
                            // asking.
                            bool value = AppHelpers.ReadRegistryBool(null, "General", CheckCsLabel, true);
                            bool setAsDefault = false;
                            if (value)
                            {
                                TaskDialog defaultDialog = new TaskDialog(mainForm);
                                defaultDialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("884"), string.Format(Localizer2.GetLocalizedString("876"), mainForm.GetCsDescription(coordinateSystem)));
                                defaultDialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("7967"), string.Format(Localizer2.GetLocalizedString("877"), mainForm.GetCsDescription(FormDefaults.GetCoordinateSystem())));
                                defaultDialog.ConfigureDialogWithDetails(null, Localizer2.GetLocalizedString("879"), string.Empty, TaskDialogButtons.Cancel, 0);
                                defaultDialog.SetVerificationText(Localizer2.GetLocalizedString("62"));
                                int choice2 = defaultDialog.ShowDialog();
                                setAsDefault = (choice2 == 0);
                                // Choice 2 with the box ticked fails this test and reaches the
                                // else-if, so choice 2 always returns false.
                                if (defaultDialog.VerificationChecked && (choice2 == 0 || choice2 == 1))
                                {
                                    AppHelpers.WriteRegistryObject(null, "General", CheckCsLabel, false);
                                    AppHelpers.WriteRegistryObject(null, "General", SetDefaultCsLabel, setAsDefault);
                                }
                                else if (choice2 == 2)
                                {
                                    result = false;
                                    return result;
                                }
                            }
                            else
                            {
                                setAsDefault = AppHelpers.ReadRegistryBool(null, "General", SetDefaultCsLabel, false);
                            }
                            // Saving as the default stores the system through FormDefaults, then
                            // writes through an IniFile at the project ini path.
                            if (setAsDefault)
                            {
                                TProject progOptions = new TProject();
                                IniFile iniFile = new IniFile(ProjectFile.GetIniFilePath());
                                FormDefaults.SetCoordinateSystem(coordinateSystem);
                                iniFile.SaveIdPrefixes(progOptions);
                            }
                        }
                        // The finally block resets the cursor on every exit, including the early
                        // returns above that ran before this wait cursor was set.
                        AppHelpers.ShowWaitCursor();
                        if (applyToAll)
                        {
                            bool changed = false;
                            // Each layer whose CS differs receives the new system and is passed to
                            // LayerUtils.DisposeLayer. Layers already on that system are left
                            // alone.
                            for (int i = 0; i < this.GisViewer.Items.Count; i++)
                            {
                                TGIS_Layer layer = (TGIS_Layer)this.GisViewer.Items[i];
                                if (!layer.CS.IsSame(coordinateSystem))
                                {
                                    changed = true;
                                    layer.CS = coordinateSystem;
                                    LayerUtils.DisposeLayer(layer);
                                }
                            }
                            // The viewer is refreshed only if at least one layer changed and the
                            // viewer's CS already equals the new system.
                            if (changed && this.GisViewer.CS.IsSame(coordinateSystem))
                            {
                                mainForm.RefreshViewer();
                            }
                        }
                        else if (CoordinateHelper.IsProjectedOrGeographic(coordinateSystem))
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            for (int i = 0; i < this.GisViewer.Items.Count; i++)
                            {
                                TGIS_Layer layer = (TGIS_Layer)this.GisViewer.Items[i];
                                if (!string.IsNullOrEmpty(layer.Path))
                                {
                                    if (layer.CS == null || layer.CS is TGIS_CSUnknownCoordinateSystem)
                                    {
                                        stringBuilder.AppendLine(layer.Name);
                                    }
                                }
                            }
                            string text = stringBuilder.ToString();
                            if (!string.IsNullOrEmpty(text))
                            {
                                // The viewer is set to an unknown CS before the question is asked,
                                // whatever the answer.
                                mainForm.SetCoordinateSystem(new TGIS_CSUnknownCoordinateSystem());
                                text = Localizer2.GetLocalizedString("2312") + text + string.Format(Localizer2.GetLocalizedString("2313"), mainForm.GetCsDescription(coordinateSystem));
                                if (FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                                {
                                    // This loop checks only the CS and not the path. A Yes
                                    // therefore also assigns the system to path-less layers whose
                                    // CS is null or unknown.
                                    for (int i = 0; i < this.GisViewer.Items.Count; i++)
                                    {
                                        TGIS_Layer layer = (TGIS_Layer)this.GisViewer.Items[i];
                                        if (layer.CS == null || layer.CS is TGIS_CSUnknownCoordinateSystem)
                                        {
                                            layer.CS = coordinateSystem;
                                            LayerUtils.DisposeLayer(layer);
                                        }
                                    }
                                }
                                else
                                {
                                    // A No answer replaces the chosen system with an unknown one.
                                    // That is what the map receives below and what the out
                                    // parameter returns.
                                    coordinateSystem = new TGIS_CSUnknownCoordinateSystem();
                                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2314"), MessageBoxIcon.Asterisk);
                                }
                            }
                        }
                        mainForm.ChangeCoordinateSystem(coordinateSystem);
                        // An unknown system sets the chosen map units with the true flag. A known
                        // system first syncs the units with the CS and then sets the units with
                        // the false flag.
                        if (coordinateSystem is TGIS_CSUnknownCoordinateSystem)
                        {
                            mainForm.SetMapUnits(mapUnits, true);
                        }
                        else
                        {
                            mainForm.SyncUnitsWithCs();
                            mainForm.SetMapUnits(mapUnits, false);
                        }
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure returns false. The out value keeps whatever was assigned before the
                // exception.
                AppHelpers.ShowErrorDialog(ex, null);
                result = false;
            }
            finally
            {
                AppHelpers.ResetCursor();
            }
            return result;
        }

        private void OnTimeSeriesCommandClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            // The time-series popup, anchored to ncommand_35, opens only while the tools browser
            // is shown.
            if (!mainForm.IsToolsBrowserShown)
            {
                return;
            }
            ShowTimeSeriesPopup(ncommand_35);
        }

        private void OnSelectDialogClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            mainForm.ShowSelectDialog();
            // Each of these actions is followed by RefreshCommandStatesFromForm, so the toolbar
            // states reflect the result.
            RefreshCommandStatesFromForm();
        }

        private void OnDeleteSelectionClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            this.mainForm.DeleteSelection();
            this.RefreshCommandStatesFromForm();
        }

        private void OnPasteShapesClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            PasteClipboardShapes();
            RefreshCommandStatesFromForm();
        }

        private void OnExtentsClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            ShowExtentPopup();
        }

        /// <summary>
        /// Opens the extent manager popup under ncommand_29. Before the popup opens, the viewer's
        /// visible extent is stored in mainForm.tgis_Extent_0. The gallery height is computed from
        /// the Commands toolbar and applied before the popup is sized. After Display returns, the
        /// popup is released and disposed. Any extent the manager left pending is then restored.
        /// </summary>
        private void ShowExtentPopup()
        {
            try
            {
                if (!mainForm.GIStable.TryCommitGridEdit())
                {
                    return;
                }
                if (!MyPopup.CanActivate())
                {
                    return;
                }
                mainForm.tgis_Extent_0 = GisViewer.VisibleExtent;
                Nevron.UI.WinForm.Controls.NPopup NPopup = this.mainForm.CreatePopup(this);
                ExtentManager extentManager = new ExtentManager(this.mainForm);
                int galleryHeight = FormOpenLayer.CalculateGalleryHeight(Commands, extentManager);
                extentManager.RefreshLayoutBounds(galleryHeight);
                extentManager.SetPopup(NPopup);
                NPopup.PlacementTarget = this.ncommand_29.Parent;
                NPopup.PlacementInfo.Offset = new NPoint(this.ncommand_29.VisualState.Bounds.Left, -2);
                NPopup.HostedControl = extentManager;
                NPopup.Size = new NSize(extentManager.Size.Width, extentManager.Size.Height);
                // The Displayed handler reloads the extent list each time the popup is shown.
                NPopup.Displayed += new System.EventHandler(RefreshExtentPopupDisplayed);
                NPopup.Display();
                MyPopup.lastClickTime = System.DateTime.Now;
                extentManager.ReleasePopup();
                NPopup.Dispose();
                NPopup = null;

                if (extentManager.hasPendingExtent)
                {
                    // The pending extent is read before background work is cancelled, and it is
                    // restored only after the popup is gone.
                    TGIS_Extent tGIS_Extent = extentManager.pendingExtent;
                    extentManager.CancelBackgroundWork();
                    this.mainForm.RestoreExtent(true, tGIS_Extent);
                }
                extentManager = null;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        private void RefreshExtentPopupDisplayed(object sender, System.EventArgs e)
        {
            // The direct cast assumes the sender is an NPopup. Only an ExtentManager host is
            // reloaded.
            ExtentManager extentManager = ((Nevron.UI.WinForm.Controls.NPopup)sender).HostedControl as ExtentManager;
            if (extentManager != null)
            {
                extentManager.ReloadExtents();
            }
        }

        private void OnNextExtentClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            // Next and Previous differ only in which mainForm counter call they make. Both refresh
            // the command states afterward.
            this.mainForm.IncrementBusyDepth();
            this.RefreshCommandStatesFromForm();
        }

        private void OnPreviousExtentClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            this.mainForm.DecrementBusyDepth();
            this.RefreshCommandStatesFromForm();
        }
        private void defaultProfileCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            mainForm.RunPeriodicUpdate();
         
        }

        /// <summary>
        /// Returns the control to EditModes.Edit. It closes and hides the split, move and outlet
        /// panels, unchecks the mode commands, checks ncommand_21, and finally calls method_105.
        /// </summary>
        internal void ResetEditModes()
        {
            CloseSplitPanel();
            this.ncommand_15.Checked = false;
            this.editCommand.Checked = false;
            this.drawCommand.Checked = false;
            this.ncommand_18.Checked = false;
            this.ncommand_21.Checked = true;
            this.editMode = MapControl.EditModes.Edit;
            this.HideMovePanel();
            this.HideSplitPanel();
            this.HideOutletPanel();
            this.method_105();
        }


        /// <summary>
        /// Besides hiding the panel, moves focus back to the map and clears the edit state's
        /// candidate groups.
        /// </summary>
        internal void HideMovePanel()
        {
            this.pnlMove.Visible = false;
            this.ActiveControl = this.GisViewer;
            this.editState.ClearCandidateGroups();
        }
        private void profileGroupCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            ApplyFirstStyle();
        }

        /// <summary>
        /// ncommand_22 to ncommand_25 act as a one-of-four group shown through ncommand_21. Each
        /// handler here checks one of them, unchecks the other three, copies the checked command's
        /// image onto ncommand_21, and then runs mainForm.RunPeriodicUpdate. This method selects
        /// ncommand_22.
        /// </summary>
        internal void ApplyFirstStyle()
        {
            this.ncommand_21.Properties.ImageInfo.Image = this.ncommand_22.Properties.ImageInfo.Image;
            this.ncommand_22.Checked = true;
            this.ncommand_23.Checked = false;
            this.ncommand_24.Checked = false;
            this.ncommand_25.Checked = false;
            this.mainForm.RunPeriodicUpdate();
        }
        private void resetFlagCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            this.ncommand_21.Properties.ImageInfo.Image = this.ncommand_23.Properties.ImageInfo.Image;
            this.ncommand_22.Checked = false;
            this.ncommand_23.Checked = true;
            this.ncommand_24.Checked = false;
            this.ncommand_25.Checked = false;
            this.mainForm.RunPeriodicUpdate();
        }
        private void profileOneCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            this.ncommand_21.Properties.ImageInfo.Image = this.ncommand_24.Properties.ImageInfo.Image;
            this.ncommand_22.Checked = false;
            this.ncommand_23.Checked = false;
            this.ncommand_24.Checked = true;
            this.ncommand_25.Checked = false;
            this.mainForm.RunPeriodicUpdate();
        }
        private void profileTwoCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            this.ncommand_21.Properties.ImageInfo.Image = this.ncommand_25.Properties.ImageInfo.Image;
            this.ncommand_22.Checked = false;
            this.ncommand_23.Checked = false;
            this.ncommand_24.Checked = false;
            this.ncommand_25.Checked = true;
            this.mainForm.RunPeriodicUpdate();
        }

        /// <summary>
        /// Shows the move panel below the Commands toolbar at pnlMain's X position, 2 pixels wider
        /// than the control. Only the sub-panel that matches editMode is made visible. A mode other
        /// than Rotate, Translate, Simplify, Densify or Adjust shows none of them.
        /// </summary>
        private void ShowEditPanel()
        {
            try
            {
                this.pnlMove.Location = new System.Drawing.Point(this.pnlMain.Location.X, this.Commands.Height);
                this.pnlMove.Width = this.Width + 2;
                this.pnlMove.Visible = true;
                this.pnlRotate.Visible = (this.editMode == MapControl.EditModes.Rotate);
                this.pnlTranslate.Visible = (this.editMode == MapControl.EditModes.Translate);
                this.pnlSimplify.Visible = (this.editMode == MapControl.EditModes.Simplify);
                this.pnlDensify.Visible = (this.editMode == MapControl.EditModes.Densify);
                this.flowLayoutPanel3.Visible = (this.editMode == MapControl.EditModes.Adjust);
                // The input boxes and pick toggles are reset while the viewer is locked and
                // isProcessingMouse is true. The finally block releases the lock, clears the flag,
                // refocuses and refreshes the viewer even if a reset throws.
                ViewerLock viewerLock = new ViewerLock(this.GisViewer);
                try
                {
                    this.isProcessingMouse = true;
                    this.ResetReferenceBoxes();
                    this.ResetTranslateBoxes();
                    // The rotation angle box starts at "0" each time the panel opens.
                    this.txtDeg.Text = "0";
                    this.pickOriginCommand.Checked = false;
                    this.pickRotateCommand.Checked = false;
                    this.lineSnapCommand.Checked = false;
                }
                finally
                {
                    viewerLock.ReleaseLock();
                    this.isProcessingMouse = false;
                    this.ActiveControl = this.GisViewer;
                    this.GisViewer.Refresh();
                }
            }
            catch (Exception ex)
            {
                // Failures here are written to the console rather than shown in the error dialog
                // that other handlers use.
                Console.Write(ex.ToString());
            }
        }
    }
