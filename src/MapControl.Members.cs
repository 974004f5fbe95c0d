/*
 * Gives the map control's fields, commands and methods the further names its other parts call them
 * by. Nearly all are one-line properties or methods that forward with no checks, and several names
 * often reach one field, so a set through any of them replaces the member behind all. Among them
 * sit small pieces of behaviour: locating a shape near a point, keeping one map tool checked,
 * fitting command styles to the toolbar panel, writing the display settings, resetting the edit
 * panel's boxes and rebuilding the toolbar at 16 or 32 pixels. Members that read mainForm need it
 * set first, which SetMainForm does.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Animate;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using Control = System.Windows.Forms.Control;

/// <summary>
/// Other names under which the map control's parts are reached.
/// </summary>
public partial class MapControl
{
	/// <summary>
	/// Each property below reads and writes its member directly with nothing validated, and the
	/// static ones are shared by every MapControl.
	/// </summary>
	internal bool bool_1 { get { return AllowEdit; } set { AllowEdit = value; } }
	internal DateTime[] dateTime_0 { get { return TimeSteps; } set { TimeSteps = value; } }
	/// <summary>
	/// functionType_2 reaches activeFunction directly, while method_160 asks GetActiveFunction.
	/// </summary>
	internal FunctionType functionType_2 { get { return activeFunction; } set { activeFunction = value; } }
	/// <summary>
	/// editToolbar is also moveToolbar and flowLayoutPanel3; commandToolbar below is also
	/// snapToolbar.
	/// </summary>
	internal StyledToolbar gclass113_10 { get { return editToolbar; } set { editToolbar = value; } }
	internal StyledToolbar gclass113_8 { get { return commandToolbar; } set { commandToolbar = value; } }
	internal StyledToolbar gclass113_9 { get { return splitToolbar; } set { splitToolbar = value; } }
	internal LayerSettings[] gclass259_0 { get { return LayerSettingsItems; } set { LayerSettingsItems = value; } }
	internal LayerSettings gclass259_1 { get { return primarySettings; } set { primarySettings = value; } }
	internal LayerSettings gclass259_2 { get { return secondarySettings; } set { secondarySettings = value; } }
	internal DraggableTab gclass280_0 { get { return tab; } set { tab = value; } }
	/// <summary>
	/// Static: fieldList1 to fieldList4 and field1 to field3 belong to the class, unlike FieldSet1
	/// to FieldSet4, which each MapControl holds.
	/// </summary>
	internal static FieldCatalog.FieldDefinition[] gclass38_0 { get { return fieldList1; } set { fieldList1 = value; } }
	internal static FieldCatalog.FieldDefinition[] gclass38_1 { get { return fieldList2; } set { fieldList2 = value; } }
	internal FieldCatalog.FieldDefinition[] gclass38_10 { get { return FieldSet4; } set { FieldSet4 = value; } }
	internal static FieldCatalog.FieldDefinition gclass38_2 { get { return field1; } set { field1 = value; } }
	internal static FieldCatalog.FieldDefinition gclass38_3 { get { return field2; } set { field2 = value; } }
	internal static FieldCatalog.FieldDefinition gclass38_4 { get { return field3; } set { field3 = value; } }
	internal static FieldCatalog.FieldDefinition[] gclass38_5 { get { return fieldList3; } set { fieldList3 = value; } }
	internal static FieldCatalog.FieldDefinition[] gclass38_6 { get { return fieldList4; } set { fieldList4 = value; } }
	internal FieldCatalog.FieldDefinition[] gclass38_7 { get { return FieldSet1; } set { FieldSet1 = value; } }
	internal FieldCatalog.FieldDefinition[] gclass38_8 { get { return FieldSet2; } set { FieldSet2 = value; } }
	internal FieldCatalog.FieldDefinition[] gclass38_9 { get { return FieldSet3; } set { FieldSet3 = value; } }
	/// <summary>
	/// favoriteSelector is also reached as profileSelector and headerControl.
	/// </summary>
	internal ProfileSelector gcontrol7_0 { get { return favoriteSelector; } set { favoriteSelector = value; } }
	internal int int_20 { get { return functionCount; } set { functionCount = value; } }
	/// <summary>
	/// tracedPointSequences, also GradientStyles, is the preset list that ResetStyleDefaults
	/// replaces.
	/// </summary>
	internal List<LayerStyle> list_1 { get { return tracedPointSequences; } set { tracedPointSequences = value; } }
	internal NCommand ncommand_100 { get { return command100; } set { command100 = value; } }
	internal NCommand ncommand_101 { get { return command101; } set { command101 = value; } }
	internal NCommand ncommand_102 { get { return command102; } set { command102 = value; } }
	internal NCommand ncommand_103 { get { return command103; } set { command103 = value; } }
	internal NCommand ncommand_105 { get { return command105; } set { command105 = value; } }
	internal NCommand ncommand_15 { get { return command15; } set { command15 = value; } }
	/// <summary>
	/// editCommand and drawCommand are the edit and draw tools that CheckTool keeps in step with
	/// the other three.
	/// </summary>
	internal NCommand ncommand_16 { get { return editCommand; } set { editCommand = value; } }
	internal NCommand ncommand_17 { get { return drawCommand; } set { drawCommand = value; } }
	internal NCommand ncommand_18 { get { return command18; } set { command18 = value; } }
	internal NCommand ncommand_20 { get { return command20; } set { command20 = value; } }
	internal NCommand ncommand_21 { get { return command21; } set { command21 = value; } }
	internal NCommand ncommand_22 { get { return command22; } set { command22 = value; } }
	internal NCommand ncommand_23 { get { return command23; } set { command23 = value; } }
	internal NCommand ncommand_24 { get { return command24; } set { command24 = value; } }
	internal NCommand ncommand_25 { get { return command25; } set { command25 = value; } }
	internal NCommand ncommand_29 { get { return command29; } set { command29 = value; } }
	internal NCommand ncommand_35 { get { return command35; } set { command35 = value; } }
	internal NCommand ncommand_36 { get { return command36; } set { command36 = value; } }
	/// <summary>
	/// animateCommand is also AnimateCommand and ShowFlowArrowsCommand.
	/// </summary>
	internal NCommand ncommand_37 { get { return animateCommand; } set { animateCommand = value; } }
	internal NCommand ncommand_45 { get { return command45; } set { command45 = value; } }
	internal NCommand ncommand_46 { get { return command46; } set { command46 = value; } }
	internal NCommand ncommand_55 { get { return command55; } set { command55 = value; } }
	internal NCommand ncommand_56 { get { return command56; } set { command56 = value; } }
	internal NCommand ncommand_57 { get { return command57; } set { command57 = value; } }
	internal NCommand ncommand_58 { get { return command58; } set { command58 = value; } }
	internal NCommand ncommand_59 { get { return command59; } set { command59 = value; } }
	internal NCommand ncommand_60 { get { return command60; } set { command60 = value; } }
	internal NCommand ncommand_61 { get { return command61; } set { command61 = value; } }
	internal NCommand ncommand_62 { get { return command62; } set { command62 = value; } }
	internal NCommand ncommand_63 { get { return command63; } set { command63 = value; } }
	internal NCommand ncommand_64 { get { return command64; } set { command64 = value; } }
	internal NCommand ncommand_65 { get { return command65; } set { command65 = value; } }
	internal NCommand ncommand_66 { get { return command66; } set { command66 = value; } }
	internal NCommand ncommand_67 { get { return command67; } set { command67 = value; } }
	internal NCommand ncommand_68 { get { return command68; } set { command68 = value; } }
	internal NCommand ncommand_69 { get { return command69; } set { command69 = value; } }
	internal NCommand ncommand_70 { get { return command70; } set { command70 = value; } }
	internal NCommand ncommand_71 { get { return command71; } set { command71 = value; } }
	internal NCommand ncommand_72 { get { return command72; } set { command72 = value; } }
	internal NCommand ncommand_73 { get { return command73; } set { command73 = value; } }
	internal NCommand ncommand_79 { get { return popupButtonCommand; } set { popupButtonCommand = value; } }
	internal NCommand ncommand_93 { get { return command93; } set { command93 = value; } }
	internal NCommand ncommand_94 { get { return command94; } set { command94 = value; } }
	internal NCommand ncommand_95 { get { return command95; } set { command95 = value; } }
	internal NCommand ncommand_96 { get { return command96; } set { command96 = value; } }
	internal NCommand ncommand_97 { get { return command97; } set { command97 = value; } }
	internal NCommand ncommand_98 { get { return command98; } set { command98 = value; } }
	internal NCommand ncommand_99 { get { return command99; } set { command99 = value; } }
	/// <summary>
	/// infoPanel is also outletPanel, whose visibility and Tag IsPickingLocation reads.
	/// </summary>
	internal NUIPanel nuipanel_2 { get { return infoPanel; } set { infoPanel = value; } }
	/// <summary>
	/// Setting a different stack here swaps out the undo history that the old one held.
	/// </summary>
	internal Stack<EditOperation> stack_0 { get { return undoStack; } set { undoStack = value; } }
	/// <summary>
	/// Getter only: callers can read the key but not change it.
	/// </summary>
	internal string string_33 { get { return ShowEditBrowserKey; } }
	/// <summary>
	/// Static strings, shared by every MapControl, so a change made through one map shows in all.
	/// </summary>
	internal static string[] string_36 { get { return cachedNames; } set { cachedNames = value; } }
	internal static string string_37 { get { return labelText1; } set { labelText1 = value; } }
	internal static string string_38 { get { return labelText2; } set { labelText2 = value; } }
	internal static string string_39 { get { return labelText3; } set { labelText3 = value; } }
	internal static string string_40 { get { return labelText4; } set { labelText4 = value; } }
	internal static string string_41 { get { return labelText5; } set { labelText5 = value; } }
	internal static string string_42 { get { return labelText6; } set { labelText6 = value; } }
	internal static string string_44 { get { return cachedText; } set { cachedText = value; } }
	internal static string string_46 { get { return cachedValue; } set { cachedValue = value; } }
	internal static string string_47 { get { return cachedCaption; } set { cachedCaption = value; } }
	/// <summary>
	/// savedExtent is also reached as overviewExtent.
	/// </summary>
	internal TGIS_Extent tgis_Extent_0 { get { return savedExtent; } set { savedExtent = value; } }
	internal TGIS_LayerVector tgis_LayerVector_0 { get { return workLayer; } set { workLayer = value; } }
	/// <summary>
	/// firstPoint and secondPoint are the base and target points that ResetTranslateBoxes shows.
	/// </summary>
	internal TGIS_Point tgis_Point_0 { get { return firstPoint; } set { firstPoint = value; } }
	internal TGIS_Point tgis_Point_1 { get { return secondPoint; } set { secondPoint = value; } }
	internal TGIS_Point tgis_Point_2 { get { return lastMapPoint; } set { lastMapPoint = value; } }
	internal System.Windows.Forms.Timer timer_1 { get { return hoverTimer; } set { hoverTimer = value; } }

	// The toolbar commands under the names the toolbar builder and the command-state code use.
	internal NCommand pageCommandOne { get { return command1; } set { command1 = value; } }
	/// <summary>
	/// Several names below share one field: snapLayerCommand and panRightCommand are both
	/// command12, labelsMenuCommand and overviewCommand are both command43, and toolbarOne to
	/// toolbarEight pair with toolbarPanel0 to toolbarPanel7.
	/// </summary>
	internal NCommand selectAllCommand { get { return command10; } set { command10 = value; } }
	internal NCommand pageCommandTwo { get { return command3; } set { command3 = value; } }
	internal NCommand zoomOutCommand { get { return command7; } set { command7 = value; } }
	internal NCommand fitCommand { get { return command8; } set { command8 = value; } }
	internal NCommand clearSelectionCommand { get { return command9; } set { command9 = value; } }
	internal NCommand pageCommandThree { get { return command4; } set { command4 = value; } }
	internal NCommand editShapeCommand { get { return command5; } set { command5 = value; } }
	internal NCommand flagCommand { get { return command2; } set { command2 = value; } }
	internal NCommand zoomInCommand { get { return command6; } set { command6 = value; } }
	internal NCommand panLeftCommand { get { return command11; } set { command11 = value; } }
	internal NCommand panRightCommand { get { return command12; } set { command12 = value; } }
	/// <summary>
	/// Setting snapLayerCommand also replaces panRightCommand, as both are command12.
	/// </summary>
	internal NCommand snapLayerCommand { get { return command12; } set { command12 = value; } }
	internal NCommand panUpCommand { get { return command13; } set { command13 = value; } }
	internal NCommand panDownCommand { get { return command14; } set { command14 = value; } }
	internal NCommand viewOptionsCommand { get { return command39; } set { command39 = value; } }
	/// <summary>
	/// gridCommand is command15, the select tool in CheckTool; SelectCommand, RefreshCommand and
	/// ncommand_15 reach it too.
	/// </summary>
	internal NCommand gridCommand { get { return command15; } set { command15 = value; } }
	/// <summary>
	/// command18 is the zoom tool in CheckTool; PanCommand and ncommand_18 reach it too.
	/// </summary>
	internal NCommand horizontalPanelsCommand { get { return command18; } set { command18 = value; } }
	internal NCommand fourPanelCommand { get { return command19; } set { command19 = value; } }
	internal NCommand zoomExCommand { get { return command20; } set { command20 = value; } }
	/// <summary>
	/// command21 is the measure tool in CheckTool, also reached as MeasureCommand and ncommand_21.
	/// </summary>
	internal NCommand defaultProfileCommand { get { return command21; } set { command21 = value; } }
	internal NCommand profileGroupCommand { get { return command22; } set { command22 = value; } }
	/// <summary>
	/// command23 is also MeasureAreaCommand and ncommand_23.
	/// </summary>
	internal NCommand resetFlagCommand { get { return command23; } set { command23 = value; } }
	internal NCommand profileOneCommand { get { return command24; } set { command24 = value; } }
	internal NCommand profileTwoCommand { get { return command25; } set { command25 = value; } }
	internal NCommand exportCommand { get { return command35; } set { command35 = value; } }
	internal NCommand printCommand { get { return command36; } set { command36 = value; } }
	internal NCommand layoutCommand { get { return command38; } set { command38 = value; } }
	internal NCommand profileFourCommand { get { return command27; } set { command27 = value; } }
	internal NCommand recordCommand { get { return command28; } set { command28 = value; } }
	internal NCommand playCommand { get { return command29; } set { command29 = value; } }
	internal NCommand stopCommand { get { return command30; } set { command30 = value; } }
	internal NCommand animationCommand { get { return command31; } set { command31 = value; } }
	internal NCommand nextCommand { get { return command33; } set { command33 = value; } }
	internal NCommand firstMenuCommand { get { return command41; } set { command41 = value; } }
	internal NCommand labelsMenuCommand { get { return command43; } set { command43 = value; } }
	/// <summary>
	/// overviewCommand and labelsMenuCommand are one command, command43.
	/// </summary>
	internal NCommand overviewCommand { get { return command43; } set { command43 = value; } }
	internal NCommand quickLabelsCommand { get { return command44; } set { command44 = value; } }
	internal NCommand exportImageCommand { get { return command45; } set { command45 = value; } }
	internal NCommand extraCommandOne { get { return command46; } set { command46 = value; } }
	internal NCommand extraCommandTwo { get { return command42; } set { command42 = value; } }
	internal NCommand lastMenuCommand { get { return command54; } set { command54 = value; } }
	internal NCommand contextLabelOneCommand { get { return command47; } set { command47 = value; } }
	internal NCommand contextLabelTwoCommand { get { return command48; } set { command48 = value; } }
	internal NCommand contextLabelThreeCommand { get { return command49; } set { command49 = value; } }
	internal NCommand labelOptionOneCommand { get { return command50; } set { command50 = value; } }
	internal NCommand labelOptionTwoCommand { get { return command51; } set { command51 = value; } }
	internal NCommand labelOptionThreeCommand { get { return command52; } set { command52 = value; } }
	/// <summary>
	/// labelsContextMenu and overviewMenu are one menu, contextMenu.
	/// </summary>
	internal TimedContextMenu labelsContextMenu { get { return contextMenu; } set { contextMenu = value; } }
	internal TimedContextMenu overviewMenu { get { return contextMenu; } set { contextMenu = value; } }
	internal StyledToolbar toolbarOne { get { return toolbar0; } set { toolbar0 = value; } }
	internal StyledToolbar toolbarTwo { get { return toolbar1; } set { toolbar1 = value; } }
	internal StyledToolbar toolbarThree { get { return toolbar2; } set { toolbar2 = value; } }
	internal StyledToolbar toolbarFour { get { return toolbar3; } set { toolbar3 = value; } }
	internal StyledToolbar toolbarFive { get { return toolbar4; } set { toolbar4 = value; } }
	internal StyledToolbar toolbarSix { get { return toolbar5; } set { toolbar5 = value; } }
	internal StyledToolbar toolbarSeven { get { return toolbar6; } set { toolbar6 = value; } }
	internal StyledToolbar toolbarEight { get { return toolbar7; } set { toolbar7 = value; } }
	internal StyledToolbar toolbarPanel0 { get { return toolbar0; } set { toolbar0 = value; } }
	internal StyledToolbar toolbarPanel1 { get { return toolbar1; } set { toolbar1 = value; } }
	internal StyledToolbar toolbarPanel2 { get { return toolbar2; } set { toolbar2 = value; } }
	internal StyledToolbar toolbarPanel3 { get { return toolbar3; } set { toolbar3 = value; } }
	internal StyledToolbar toolbarPanel4 { get { return toolbar4; } set { toolbar4 = value; } }
	internal StyledToolbar toolbarPanel5 { get { return toolbar5; } set { toolbar5 = value; } }
	internal StyledToolbar toolbarPanel6 { get { return toolbar6; } set { toolbar6 = value; } }
	internal StyledToolbar toolbarPanel7 { get { return toolbar7; } set { toolbar7 = value; } }
	/// <summary>
	/// panelOne to panelFour reach spacer0 to spacer3; the separators below have two names each.
	/// </summary>
	internal Panel panelOne { get { return spacer0; } set { spacer0 = value; } }
	internal Panel panelTwo { get { return spacer1; } set { spacer1 = value; } }
	internal Panel panelThree { get { return spacer2; } set { spacer2 = value; } }
	internal Panel panelFour { get { return spacer3; } set { spacer3 = value; } }
	internal NLineControl separatorOne { get { return separator0; } set { separator0 = value; } }
	internal NLineControl separatorTwo { get { return separator1; } set { separator1 = value; } }
	internal NLineControl separatorThree { get { return separator2; } set { separator2 = value; } }
	internal NLineControl separatorFour { get { return separator3; } set { separator3 = value; } }
	internal NLineControl separatorLine0 { get { return separator0; } set { separator0 = value; } }
	internal NLineControl separatorLine1 { get { return separator1; } set { separator1 = value; } }
	internal NLineControl separatorLine2 { get { return separator2; } set { separator2 = value; } }
	internal NLineControl separatorLine3 { get { return separator3; } set { separator3 = value; } }

	// The command handlers under the names the commands are wired to.
	private void saveCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnOpenLayerClick(sender, e); }
	/// <summary>
	/// Each handler passes sender and e on unchanged. The name it is wired under does not say what
	/// it runs, so read the called method, here OnLayerInfoClick.
	/// </summary>
	private void pageCommandOne_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnLayerInfoClick(sender, e); }
	private void selectAllCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnAddLayerClick(sender, e); }
	private void zoomOutCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnAttributeTableClick(sender, e); }
	private void fitCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnLayerToolsClick(sender, e); }
	private void clearSelectionCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnGeoreferenceClick(sender, e); }
	private void zoomInCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnDeleteLayerClick(sender, e); }
	private void profileFourCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnPreviousExtentClick(sender, e); }
	private void recordCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnNextExtentClick(sender, e); }
	private void playCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnExtentsClick(sender, e); }
	private void stopCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnPasteShapesClick(sender, e); }
	/// <summary>
	/// clipboardCommand is the second-to-last command of the toolbar order in GetToolbarCommands.
	/// </summary>
	private void clipboardCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnClipboardCommandClick(sender, e); }
	private void nextCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnDeleteSelectionClick(sender, e); }
	/// <summary>
	/// A Popup handler rather than a Click handler, forwarding to OnSelectionMenuPopup;
	/// discardCommand is also resultsFileCommand.
	/// </summary>
	private void discardCommand_Popup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnSelectionMenuPopup(sender, e); }
	private void exportCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnTimeSeriesCommandClick(sender, e); }
	private void printCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnLayerPropertiesClick(sender, e); }
	private void firstMenuCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnCoordinateSystemClick(sender, e); }
	private void extraCommandTwo_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnPreferencesClick(sender, e); }
	private void exportImageCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnExportImageClick(sender, e); }
	private void extraCommandOne_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnReservedCommandClick(sender, e); }
	private void labelOptionOneCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnOpenOverviewLayerClick(sender, e); }
	private void labelOptionTwoCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnReloadLayerClick(sender, e); }
	private void labelOptionThreeCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnCloseOverviewClick(sender, e); }

	// Parts that other code reaches under a second name.
	internal ProfileSelector profileSelector { get { return favoriteSelector; } set { favoriteSelector = value; } }
	/// <summary>
	/// selectorLabel is hintLabel; pickCaption and hintMessage below both reach pendingName.
	/// </summary>
	internal System.Windows.Forms.Label selectorLabel { get { return hintLabel; } set { hintLabel = value; } }
	/// <summary>
	/// The four item arrays are FieldSet1 to FieldSet4, the fields GetStyleFields picks from for
	/// the subcatchment, node, link and 2D styles.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] SubcatchmentItems { get { return FieldSet1; } set { FieldSet1 = value; } }
	internal FieldCatalog.FieldDefinition[] NodeItems { get { return FieldSet2; } set { FieldSet2 = value; } }
	internal FieldCatalog.FieldDefinition[] LinkItems { get { return FieldSet3; } set { FieldSet3 = value; } }
	internal FieldCatalog.FieldDefinition[] CellItems { get { return FieldSet4; } set { FieldSet4 = value; } }
	/// <summary>
	/// GIS is GisViewer, the viewer that LocateShape, GetVisibleLayerNames and the redraw members
	/// use.
	/// </summary>
	internal TGIS_ViewerWnd GIS { get { return GisViewer; } set { GisViewer = value; } }
	internal NUIPanel outletPanel { get { return infoPanel; } set { infoPanel = value; } }
	internal System.Windows.Forms.Label outletLabel { get { return infoLabel; } set { infoLabel = value; } }
	/// <summary>
	/// command89 is also cancelCommand.
	/// </summary>
	internal NCommand cancelOutletCommand { get { return command89; } set { command89 = value; } }
	internal string pickCaption { get { return pendingName; } set { pendingName = value; } }
	internal System.Windows.Forms.Label timeLabel { get { return statusLabel; } set { statusLabel = value; } }
	/// <summary>
	/// snapToolbar is commandToolbar and moveToolbar is editToolbar, the same toolbars that
	/// gclass113_8 and gclass113_10 reach.
	/// </summary>
	internal StyledToolbar snapToolbar { get { return commandToolbar; } set { commandToolbar = value; } }
	internal StyledToolbar moveToolbar { get { return editToolbar; } set { editToolbar = value; } }
	internal string snapLabelPrefix { get { return lastText; } set { lastText = value; } }
	/// <summary>
	/// overviewFrame and overviewShape share currentShape, so setting one replaces the other.
	/// </summary>
	internal TGIS_Shape overviewFrame { get { return currentShape; } set { currentShape = value; } }
	internal TGIS_Shape overviewShape { get { return currentShape; } set { currentShape = value; } }
	internal TGIS_Extent overviewExtent { get { return savedExtent; } set { savedExtent = value; } }

	// The setting keys under the names the settings reader uses.
	private const string SubcatchmentStyleKey = SubcatFunctionKey;
	/// <summary>
	/// The aliases are const copies of the keys, fixed when compiled, so WriteSettings writes
	/// exactly the strings the settings reader looks up.
	/// </summary>
	private const string SubcatchmentLabelKey = SubcatSchemeKey;
	private const string SubcatchmentThresholdKey = SubcatThresholdKey;
	/// <summary>
	/// An alias name need not match the key it holds; the key on the right decides where
	/// WriteSettings stores a value.
	/// </summary>
	private const string profileSettingKey = NodesFunctionKey;
	private const string flagSettingKey = NodesSchemeKey;
	private const string flowUnits = NodesThresholdKey;
	private const string unitsLabel = LinksFunctionKey;
	private const string depthUnits = LinksSchemeKey;
	private const string lengthUnits = LinksSizeKey;
	private const string velocityUnits = LinksThresholdKey;
	private const string areaUnits = LinksAbsValuesKey;
	private const string CellStyleKey = Scheme2DKey;
	private const string CellThresholdKey = Threshold2DKey;
	/// <summary>
	/// selectedItemName holds the 2D depth animation key; WriteSettings stores the depth style's
	/// enabled flag under it.
	/// </summary>
	private const string selectedItemName = AnimateDepthKey;
	private const string CellArrowStyleKey = VectorSchemeKey;
	private const string CellArrowThresholdKey = VectorThresholdKey;
	private const string hoverProfile = AnimateVectorKey;
	private const string ArrowScaleKey = VectorSizeKey;
	private const string ArrowShowLineKey = Include2DLinksKey;
	private const string ArrowDashedKey = DrawTransectKey;
	private const string ArrowColorKey = TransectColorKey;
	private const string ArrowFilledKey = ShowPoiKey;

	internal NCommand profileThreeCommand { get { return command26; } set { command26 = value; } }
	/// <summary>
	/// command93 to command95 and command100 to command102 are the edit tools, also reached as
	/// ncommand_93 and so on.
	/// </summary>
	internal NCommand editShapesCommand { get { return command93; } set { command93 = value; } }
	internal NCommand translateCommand { get { return command94; } set { command94 = value; } }
	internal NCommand rotateCommand { get { return command95; } set { command95 = value; } }
	internal NCommand straightenCommand { get { return command100; } set { command100 = value; } }
	internal NCommand simplifyCommand { get { return command101; } set { command101 = value; } }
	internal NCommand densifyCommand { get { return command102; } set { command102 = value; } }
	/// <summary>
	/// Getter only: these read the static field1 to field3, which gclass38_2 to gclass38_4 can also
	/// set.
	/// </summary>
	internal static FieldCatalog.FieldDefinition customSubcatchmentItem { get { return field1; } }
	internal static FieldCatalog.FieldDefinition customNodeItem { get { return field2; } }
	internal static FieldCatalog.FieldDefinition customLinkItem { get { return field3; } }

	// Widths of the main toolbar without and with the two commands only the full toolbar shows; set by the localizing code.
	private int compactToolbarWidth;
	private int fullToolbarWidth;

	// Methods called in another form than the one written.
	internal static StyledToolbar smethod_16(int imageSize, Control parent) { return CreateCommandToolbar(imageSize, parent); }
	/// <summary>
	/// Static forwarders: they need no map instance and pass their arguments on unchanged.
	/// </summary>
	internal static Panel smethod_17(Control parent) { return CreatePanel(parent); }
	internal static SplitterBar smethod_18(Panel panel, Control parent) { return CreateSplitter(panel, parent); }
	internal static Color smethod_22() { return GetRenderColor(); }
	internal static bool smethod_25(string fieldName, int groupIndex) { return ContainsFieldName(fieldName, groupIndex); }
	internal static FieldCatalog.FieldDefinition[] smethod_26(int groupIndex) { return GetFieldSet(groupIndex); }
	/// <summary>
	/// smethod_27 uses the three-argument GetBearing with its forward flag; method_231 and
	/// GetSegmentAngle use the two-argument one.
	/// </summary>
	internal static double smethod_27(TGIS_Point fromPoint, TGIS_Point toPoint, bool forward) { return GetBearing(fromPoint, toPoint, forward); }
	/// <summary>
	/// smethod_28 passes a project to OffsetPoint, while method_232 uses ComputeDestinationPoint
	/// without one.
	/// </summary>
	internal static TGIS_Point smethod_28(TGIS_Point startPoint, double angle, double distance, bool reverse, bool inMapUnits, TProject project) { return OffsetPoint(startPoint, angle, distance, reverse, inMapUnits, project); }
	/// <summary>
	/// GetLinkFields returns VelocitySeriesDefs, not FieldSet3.
	/// </summary>
	internal static FieldCatalog.FieldDefinition[] GetLinkFields() { return VelocitySeriesDefs(); }
	/// <summary>
	/// method_12 and GetDisplaySettings both give GetEditStateInfo, the arrow settings that
	/// WriteSettings stores.
	/// </summary>
	internal ArrowSettings method_12() { return GetEditStateInfo(); }
	internal ArrowSettings GetDisplaySettings() { return GetEditStateInfo(); }
	/// <summary>
	/// These getter-only names read FieldSet1 to FieldSet4; each Fields and ResultFields pair reads
	/// the same field.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] SubcatchmentFields { get { return FieldSet1; } }
	internal FieldCatalog.FieldDefinition[] NodeFields { get { return FieldSet2; } }
	internal FieldCatalog.FieldDefinition[] LinkFields { get { return FieldSet3; } }
	internal FieldCatalog.FieldDefinition[] MeshFields { get { return FieldSet4; } }
	internal FieldCatalog.FieldDefinition[] SubcatchmentResultFields { get { return FieldSet1; } }
	internal FieldCatalog.FieldDefinition[] NodeResultFields { get { return FieldSet2; } }
	internal FieldCatalog.FieldDefinition[] LinkResultFields { get { return FieldSet3; } }
	internal FieldCatalog.FieldDefinition[] MeshResultFields { get { return FieldSet4; } }

	internal ProfileView method_9() { return GetProfileHost(); }
	internal MapControl.EditModes method_24() { return GetEditMode(); }
	internal int method_46() { return SnapDistance(); }
	internal int method_68() { return GetToolbarImageSize(); }
	/// <summary>
	/// method_125 and FormatResultUnits both reach GetLabelForItem, with the arguments in the same
	/// order.
	/// </summary>
	internal string method_125(string defaultName, string alternateName, int kind, int layerType, FieldCatalog.FieldDefinition[] items) { return GetLabelForItem(defaultName, alternateName, kind, layerType, items); }
	internal FunctionType method_160() { return GetActiveFunction(); }
	/// <summary>
	/// Both times come back through out parameters; the bool is GetCurrentTimeRange's result.
	/// </summary>
	internal bool method_169(out DateTime start, out DateTime end) { return GetCurrentTimeRange(out start, out end); }
	internal LayerStyle method_189(TGIS_LayerVector layer, TGIS_ShapeType shapeType) { return CreateLayerStyle(layer, shapeType); }
	internal List<LayerLegendItem> method_204() { return GetLegendItems(); }
	internal Dictionary<string, string> method_211() { return GetAllFieldMap(); }
	internal string method_213(TGIS_LayerVector layer, TGIS_Shape shape) { return FindShapeName(layer, shape); }
	internal TGIS_Shape method_225(TGIS_Shape shape, int sourceType, TGIS_LayerVector targetLayer, int targetType, bool keepSource) { return ConvertShapeToObject(shape, sourceType, targetLayer, targetType, keepSource); }
	internal double method_231(TGIS_Point fromPoint, TGIS_Point toPoint) { return GetBearing(fromPoint, toPoint); }
	internal TGIS_Point method_232(TGIS_Point startPoint, double angle, double distance, bool reverse, bool inMapUnits) { return ComputeDestinationPoint(startPoint, angle, distance, reverse, inMapUnits); }
	internal Point method_237(Form form) { return GetCenteredScreenLocation(form); }
	/// <summary>
	/// method_254 and ExportLayer both call TryExportLayer; the exported path comes back in
	/// exportPath.
	/// </summary>
	internal bool method_254(TGIS_LayerVector sourceLayer, TGIS_Extent extent, string filter, bool selectedOnly, bool addToMap, out string exportPath) { return TryExportLayer(sourceLayer, extent, filter, selectedOnly, addToMap, out exportPath); }

	/// <summary>
	/// command53 is a property here, reaching legendCommand.
	/// </summary>
	internal NCommand command53 { get { return legendCommand; } set { legendCommand = value; } }
	internal NCommand EditCommand { get { return editCommand; } set { editCommand = value; } }
	internal NCommand AnimateCommand { get { return animateCommand; } set { animateCommand = value; } }
	internal NCommand MeasureCommand { get { return command21; } set { command21 = value; } }
	internal NCommand cancelCommand { get { return command89; } set { command89 = value; } }
	internal string hintMessage { get { return pendingName; } set { pendingName = value; } }
	internal ProfileSelector headerControl { get { return favoriteSelector; } set { favoriteSelector = value; } }
	/// <summary>
	/// Reads GisViewer.IsEmpty on each access, so it follows the viewer's current contents.
	/// </summary>
	internal bool IsEmpty { get { return GisViewer.IsEmpty; } }
	internal double GetSegmentAngle(TGIS_Point fromPoint, TGIS_Point toPoint) { return GetBearing(fromPoint, toPoint); }
	internal bool ExportLayer(TGIS_LayerVector sourceLayer, TGIS_Extent extent, string filter, bool selectedOnly, bool addToMap, out string exportPath) { return TryExportLayer(sourceLayer, extent, filter, selectedOnly, addToMap, out exportPath); }

	// Caption of the details text; set by the localizing code.
	private string detailsHeader;
	/// <summary>
	/// Calls LoadOverview directly and returns when it returns; no task or thread is started here.
	/// </summary>
	private void LoadFileAsync(string path) { LoadOverview(path); }
	internal bool method_63() { return IsSplitModeActive(); }
	/// <summary>
	/// method_91 returns ApplyCoordinateSystem's result, and the chosen system comes back through
	/// coordinateSystem.
	/// </summary>
	internal bool method_91(bool isLayerRequest, out TGIS_CSCoordinateSystem coordinateSystem) { return ApplyCoordinateSystem(isLayerRequest, out coordinateSystem); }
	internal List<string> method_137() { return GetLayerNames(); }
	internal List<int> method_138() { return GetLayerIndices(); }
	internal List<int> method_139() { return GetSecondaryLayerIndices(); }
	internal List<string> method_140() { return GetChemicalLayerNames(); }
	internal List<int> method_141() { return GetChemicalLayerIndices(); }
	internal List<int> method_142() { return GetCellLayerIndices(); }
	internal float method_177(TimeSeriesType series, int frameIndex, DateTime[] times) { return GetSeriesValue(series, frameIndex, times); }
	internal Dictionary<string, string> method_210(TGIS_LayerVector layer) { return GetLayerFieldMap(layer); }
	internal bool method_214() { return IsPoiActive(); }
	internal bool method_242() { return HasClipboardShapes(); }
	internal TGIS_LayerVector method_243() { return GetClipboardLayer(); }
	/// <summary>
	/// method_271 gives the nearest point on the path and, through four out values, the next index,
	/// segment, distance and position.
	/// </summary>
	private TGIS_Point method_271(TGIS_Point[] path, TGIS_Point point, out int nextIndex, out int segmentIndex, out double distance, out int position) { return FindNearestPointOnPath(path, point, out nextIndex, out segmentIndex, out distance, out position); }
	private bool method_275(PCSWMM.TLink link, out LinkInfo linkInfo) { return TryGetLinkInfo(link, out linkInfo); }
	/// <summary>
	/// method_286 formats one coordinate; the edit panel's reset methods fill every box through it.
	/// </summary>
	private string method_286(double value) { return FormatCoordinate(value); }
	internal TGIS_Point method_292(TGIS_LayerVector layer, TGIS_Point point, int margin, out bool snapped) { return FindSnapPointOnLayer(layer, point, margin, out snapped); }
	/// <summary>
	/// The point is changed in place through ref.
	/// </summary>
	internal void method_293(ref TGIS_Point point) { SnapPoint(ref point); }
	internal double method_332() { return GetDefaultSnapTolerance(); }
	/// <summary>
	/// overlayControl and control11_0 are one field, polygonOverlay.
	/// </summary>
	internal Control11 overlayControl { get { return polygonOverlay; } set { polygonOverlay = value; } }
	internal Control11 control11_0 { get { return polygonOverlay; } set { polygonOverlay = value; } }
	internal NCommand layerViewCommand { get { return command20; } set { command20 = value; } }
	internal NCommand linkedStopCommand { get { return command31; } set { command31 = value; } }
	/// <summary>
	/// resultsFileCommand is discardCommand, which GetToolbarCommands puts right after the measure
	/// tool.
	/// </summary>
	internal NCommand resultsFileCommand { get { return discardCommand; } set { discardCommand = value; } }

	// The gradient colour styles (start, middle and end colours) that style pickers offer.
	internal List<LayerStyle> GradientStyles { get { return tracedPointSequences; } set { tracedPointSequences = value; } }

	// The map as a painter and as a recordable layer: the edit overlay, the animation frame index
	// counted from the end of the range, the extent fitted to a screen rectangle, and the recording
	// started once the video setup closes with Record.
	void IGraphicsPainter.Paint(Graphics graphics) { DrawOverlay(graphics); }
	int INamedLayer.GetLayerIndex() { return GetRemainingFrames(); }
	void INamedLayer.SetLayerBounds(int left, int top, int width, int height, TGIS_Extent extent) { ZoomToScreenRect(left, top, width, height, extent); }
	/// <summary>
	/// Invalidate here only calls ExitVideoMode.
	/// </summary>
	void INamedLayer.Invalidate() { ExitVideoMode(); }

	// Old numbers of the state queries declared between GetEditStateInfo (12) and GetEditMode (24).
	internal bool method_13() { return IsOptionChecked(); }
	/// <summary>
	/// These forward to the state queries unchanged; method_15 and IsVertexEditMode both ask
	/// IsEditModeActive, and method_20 and IsPolylineToolActive both ask IsAdjustModeActive.
	/// </summary>
	internal bool method_14() { return IsNuiPanelVisible(); }
	internal bool method_15() { return IsEditModeActive(); }
	internal bool method_20() { return IsAdjustModeActive(); }
	internal bool method_22() { return IsVideoRecording(); }
	internal bool method_23() { return IsAnimatePanelOpen(); }
	// Node layers are object types 1 to 4 (EPANET 0 to 2), link layers 5 to 9 (EPANET 3 to 5).
	internal List<string> GetNodeLayerNames() { return GetLayerNames(); }
	/// <summary>
	/// Link layer names and indices come from the chemical layer methods, and node names from
	/// GetLayerNames.
	/// </summary>
	internal List<string> GetLinkLayerNames() { return GetChemicalLayerNames(); }
	internal List<int> GetLinkLayerIndices() { return GetChemicalLayerIndices(); }
	/// <summary>
	/// method_165 returns whatever SeekToFrame reports for the frame.
	/// </summary>
	internal bool method_165(int frame) { return SeekToFrame(frame); }
	// The map animation: running while its play timer runs.
	internal bool IsRunning() { return playTimer != null && playTimer.Enabled; }
	/// <summary>
	/// Stop, EndActiveTool and, through Stop, CancelTask all end the animation with StopAnimation;
	/// IsRunning above is false when playTimer is null.
	/// </summary>
	internal void Stop() { StopAnimation(); }
	internal void AddExtraProperties(CustomProperty customProperty, TGIS_Shape shape, Dictionary<string, int> fieldIndex) { AddCustomProperties(customProperty, shape, fieldIndex); }

	// The edit tools as the main form's mouse handlers ask for them: the line tool is the Translate
	// pick, the polygon tool the Rotate pick, the polyline tool the Adjust drag, adding a node the
	// snap to a reference shape, adding a label the slide along a path.
	internal bool IsDoubleClickIgnored() { return isProcessingMouse; }
	/// <summary>
	/// IsDoubleClickIgnored only reads isProcessingMouse; the mode queries below forward to the
	/// edit mode tests.
	/// </summary>
	internal bool IsVertexEditMode() { return IsEditModeActive(); }
	internal bool IsAddShapeMode() { return IsStraightenModeActive(); }
	internal bool IsLineToolActive() { return IsTranslateModeActive(); }
	/// <summary>
	/// Line points pass both the screen and the map position to HandleOriginMouseDown.
	/// </summary>
	internal void AddLinePoint(Point screenPoint, TGIS_Point mapPoint) { HandleOriginMouseDown(screenPoint, mapPoint); }
	internal bool IsPolygonToolActive() { return IsRotateModeActive(); }
	internal void AddPolygonPoint(Point screenPoint, TGIS_Point mapPoint) { HandleRotateMouseDown(screenPoint, mapPoint); }
	/// <summary>
	/// FinishPolygon only calls ApplyPendingRotation.
	/// </summary>
	internal void FinishPolygon() { ApplyPendingRotation(); }
	internal bool IsPolylineToolActive() { return IsAdjustModeActive(); }
	/// <summary>
	/// Polyline points pass the screen point only, and the finishing point goes to
	/// HandleAdjustClick.
	/// </summary>
	internal void AddPolylinePoint(Point screenPoint) { HandleThrottledClick(screenPoint); }
	internal void FinishPolyline(Point screenPoint) { HandleAdjustClick(screenPoint); }
	internal bool IsAddNodeMode() { return IsSnapModeActive(); }
	/// <summary>
	/// CreateNodeAt only locates a shape at the point; TryAddNode commits that shape through
	/// TryCommitEdit.
	/// </summary>
	internal TGIS_Shape CreateNodeAt(TGIS_Point mapPoint) { return LocateShapeAt(mapPoint); }
	internal bool TryAddNode(TGIS_Shape shape) { return TryCommitEdit(shape); }
	internal bool IsAddLabelMode() { return IsSlideModeActive(); }
	internal bool TryAddLabel(TGIS_Point mapPoint) { return FinishPathEdit(mapPoint); }
	/// <summary>
	/// Reads editState directly, unlike the mode queries.
	/// </summary>
	internal bool IsEditing() { return editState.IsEditing; }
	internal void SelectPart(TGIS_Shape shape, int part) { EditExistingShape(shape, part); }
	// A shape pick tool waits on the outlet panel while a location is picked.
	internal bool IsPickingLocation() { return outletPanel.Visible && outletPanel.Tag is ShapePickTool; }
	/// <summary>
	/// The picked point goes to ForwardPointerDown as a screen point.
	/// </summary>
	internal void PickLocation(Point screenPoint) { ForwardPointerDown(screenPoint); }
	// Snapping applies while the edit or draw tool is on; the snap control decides whether a snap is set.
	internal bool IsSnapEnabled() { return editCommand.Checked || drawCommand.Checked; }
	/// <summary>
	/// SelectCommand reaches gridCommand, the select tool of CheckTool.
	/// </summary>
	internal NCommand SelectCommand { get { return gridCommand; } set { gridCommand = value; } }

	/// <summary>
	/// Finds the shape of the layer within five screen pixels of the point.
	/// </summary>
	internal TGIS_Shape LocateShape(TGIS_LayerVector layer, TGIS_Point mapPoint)
	{
		// A null layer gives null without reading the viewer's zoom.
		if (layer == null)
		{
			return null;
		}
		// Dividing five pixels by Zoom gives the tolerance in map units: at a Zoom of 2 it is 2.5,
		// and at 0.5 it is 10.
		return layer.Locate(mapPoint, 5.0 / GisViewer.Zoom, true);
	}

	// The map tools: select (15), edit (16), draw (17), zoom (18) and measure (21, by the shape
	// chosen from its menu); choosing one unchecks the others.
	private void CheckTool(NCommand tool)
	{
		// Every tool's Checked comes from a comparison, so exactly the given tool ends checked;
		// any other command, or null, unchecks all five.
		defaultProfileCommand.Checked = tool == defaultProfileCommand;
		gridCommand.Checked = tool == gridCommand;
		editCommand.Checked = tool == editCommand;
		drawCommand.Checked = tool == drawCommand;
		horizontalPanelsCommand.Checked = tool == horizontalPanelsCommand;
	}
	internal void CheckZoomTool() { CheckTool(horizontalPanelsCommand); }
	/// <summary>
	/// A draw value of true checks the draw tool; false checks the edit tool.
	/// </summary>
	internal void CheckEditOrDrawTool(bool draw) { CheckTool(draw ? drawCommand : editCommand); }
	internal void CheckSelectTool() { CheckTool(gridCommand); }
	/// <summary>
	/// Only the edit tool's Enabled changes; the draw tool and the others keep theirs.
	/// </summary>
	internal void SetToolEnabled(bool enabled) { editCommand.Enabled = enabled; }

	// The map as other panels drive it.
	internal void SetMainForm(FormMain form) { mainForm = form; }
	/// <summary>
	/// Reads ShouldRedrawMap each time rather than a stored flag.
	/// </summary>
	internal bool NeedsRedraw { get { return ShouldRedrawMap(); } }
	internal void RefreshMap() { GisViewer.Refresh(); }
	/// <summary>
	/// RefreshMap repaints through Refresh, while RedrawMap marks the whole map invalid through
	/// InvalidateWholeMap.
	/// </summary>
	internal void RedrawMap() { GisViewer.InvalidateWholeMap(); }
	internal void UpdateCommandStyles(bool hasSelection) { UpdateCommandStates(hasSelection); }
	internal void EndActiveTool() { StopAnimation(); }
	/// <summary>
	/// Locks the viewer while true and unlocks it when false; each true needs a later false for
	/// drawing to resume.
	/// </summary>
	internal void SetDrawingSuspended(bool suspended)
	{
		if (suspended)
		{
			GisViewer.Lock();
		}
		else
		{
			GisViewer.Unlock();
		}
	}
	// Only the docked (Alternate) toolbar follows the width; ApplyToolbarSize skips an unchanged size.
	internal void UpdateToolbarLayout(bool widened) { ApplyToolbarSize(FormMain.ExportMode.Alternate); }
	internal void RefreshLayers() { ApplyLayerChanges(); }
	internal string FormatResultUnits(string units, string suffix, int index, int layerType, FieldCatalog.FieldDefinition[] items) { return GetLabelForItem(units, suffix, index, layerType, items); }
	/// <summary>
	/// BuildResultFields and Prepare2DResults both rebuild the parameter lists.
	/// </summary>
	internal void BuildResultFields() { RebuildParameterLists(); }
	/// <summary>
	/// Style settings are read first, then arrow settings, each through its own reader;
	/// WriteSettings writes the matching section and arrowSection.
	/// </summary>
	internal void LoadDisplaySettings(Func<string, string, string> readSetting, Func<string, string, string> readArrowSetting)
	{
		LoadSettings(readSetting);
		LoadArrowSettings(readArrowSetting);
	}
	/// <summary>
	/// Returns the selected favourite through the IFavoriteStore interface.
	/// </summary>
	internal BaseFavorite imethod_9() { return ((IFavoriteStore)this).GetSelected(); }

	// The translate and rotate boxes of the edit panel back at their start.
	internal void ResetTranslateBoxes()
	{
		// The base is set to the target first, so both pairs of boxes show the target point and
		// the differences read 0: a target of (100, 200) shows 100 and 200 in all four boxes.
		tgis_Point_0 = tgis_Point_1;
		txtBaseX.Text = method_286(tgis_Point_0.X);
		txtBaseY.Text = method_286(tgis_Point_0.Y);
		txtTargetX.Text = method_286(tgis_Point_1.X);
		txtTargetY.Text = method_286(tgis_Point_1.Y);
		txtDifferenceX.Text = method_286(0.0);
		txtDifferenceY.Text = method_286(0.0);
	}
	/// <summary>
	/// Zeroes the edit distance and shows the reference point; MovePivotToCentroid calls it after
	/// any move.
	/// </summary>
	internal void ResetReferenceBoxes()
	{
		editState.Distance = 0.0;
		txtX.Text = method_286(editState.ReferencePoint.X);
		txtY.Text = method_286(editState.ReferencePoint.Y);
	}
	// After a rotation the pivot moves to the centroid of the selected shape, where there is one.
	internal void MovePivotToCentroid()
	{
		TGIS_Point centroid;
		// With no centroid the pivot stays where it was, but the boxes are still reset.
		if (TryGetLayerCentroid(out centroid))
		{
			editState.ReferencePoint = centroid;
		}
		ResetReferenceBoxes();
	}
	/// <summary>
	/// A large rotate selection moves the pivot the same way.
	/// </summary>
	private void HandleLargeRotateSelection() { MovePivotToCentroid(); }

	/// <summary>
	/// Names of the map layers now shown.
	/// </summary>
	internal List<string> GetVisibleLayerNames()
	{
		// Viewer order is kept, inactive layers are left out, and every item is cast to
		// TGIS_Layer.
		List<string> names = new List<string>();
		for (int i = 0; i < GisViewer.Items.Count; i++)
		{
			TGIS_Layer layer = (TGIS_Layer)(object)GisViewer.Items[i];
			if (layer.Active)
			{
				names.Add(layer.Name);
			}
		}
		return names;
	}

	/// <summary>
	/// The result fields a colour style can show: subcatchment, node, link or 2D cell fields.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] GetStyleFields(LayerStyle style)
	{
		// Checked against the main form's styles in turn; the depth and direction styles both give
		// FieldSet4, and any other style gives null.
		if (style == mainForm.displaySettings.SubcatchmentStyle)
		{
			return FieldSet1;
		}
		if (style == mainForm.displaySettings.NodeStyle)
		{
			return FieldSet2;
		}
		if (style == mainForm.displaySettings.LinkStyle)
		{
			return FieldSet3;
		}
		if (style == mainForm.displaySettings.DepthStyle || style == mainForm.displaySettings.DirectionStyle)
		{
			return FieldSet4;
		}
		return null;
	}

	// The 2D results the animation settings reach through the animator.
	internal bool Show2D { get { return mainForm.displaySettings.DepthStyle.IsEnabled; } set { mainForm.displaySettings.DepthStyle.IsEnabled = value; } }
	/// <summary>
	/// Setting writes ArrowScale and then calls ClampArrowScale, so a later read shows the value
	/// after that call.
	/// </summary>
	internal int VectorSize { get { return mainForm.GetMeshBuilder().ArrowScale; } set { mainForm.GetMeshBuilder().ArrowScale = value; mainForm.GetMeshBuilder().ClampArrowScale(); } }
	/// <summary>
	/// The cell layer comes back through out; the bool is TryGetCellLayer's result.
	/// </summary>
	internal bool TryGet2DLayer(out TGIS_LayerVector layer) { return mainForm.GetMeshBuilder().TryGetCellLayer(out layer); }
	internal void Prepare2DResults() { RebuildParameterLists(); }

	internal void CheckDrawTool() { CheckTool(drawCommand); }
	/// <summary>
	/// method_104 updates the edit panel with true, and method_105 lays it out.
	/// </summary>
	internal void method_104() { UpdateEditPanel(true); }
	internal void method_105() { LayoutEditPanel(); }

	internal TGIS_ViewerMode method_252() { return GetViewerMode(); }

	/// <summary>
	/// Gives the two commands of a toolbar their large style (text under the image). When the last
	/// toolbar then no longer fits in the panel, the commands go back to text beside the image and
	/// false is returned.
	/// </summary>
	internal static bool TryLargeCommandStyle(StyledToolbar toolbar, NCommand first, NCommand second, StyledToolbar lastToolbar, Control panel)
	{
		// The large style is set first and the panel laid out, so the last toolbar's position
		// reflects it.
		first.Properties.Style = CommandStyle.ImageRelativeToBarWithPopupTextUnderImage;
		second.Properties.Style = CommandStyle.ImageRelativeToBarWithPopupTextUnderImage;
		panel.PerformLayout();
		// Six pixels stay free at the right. A last toolbar at X 400 and 95 wide needs 501, so a
		// 500 wide panel reverts, while a 501 wide one keeps the large style.
		if (lastToolbar.Location.X + lastToolbar.Width + 6 > panel.Width)
		{
			first.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
			second.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
			// Refresh runs on both paths, so the panel shows the style it ends with.
			panel.Refresh();
			return false;
		}
		panel.Refresh();
		return true;
	}

	/// <summary>
	/// In Slide mode the path to slide along is the shape of the snap layers under the centre of
	/// the selected shape.
	/// </summary>
	private bool PickReferenceShape()
	{
		// Fails when there is no edit layer or no target shape.
		TGIS_LayerVector layer = GetEditLayer();
		if (layer == null || editState.TargetShape == null)
		{
			return false;
		}
		// The snap shape is looked for at the target's centroid; when none is found, the method
		// fails.
		TGIS_Shape shape = FindSnapShape(layer, editState.TargetShape.Centroid());
		if (shape == null)
		{
			return false;
		}
		// Selecting the editable shape sets editState; a TargetUid below 0 afterwards counts as
		// failure.
		SelectEditShape(shape.MakeEditable());
		return editState.TargetUid >= 0L;
	}

	internal void LoadOutputFile(FileType fileType) { LoadFunctionItems(fileType); }
	// The map's background task is its animation.
	internal bool IsTaskRunning { get { return IsRunning(); } }
	/// <summary>
	/// CancelTask stops the animation through Stop.
	/// </summary>
	internal void CancelTask() { Stop(); }
	/// <summary>
	/// ClearLayers calls GisViewer.Close.
	/// </summary>
	internal void ClearLayers() { GisViewer.Close(); }
	/// <summary>
	/// Runs editShapeCommand's click handler with a null event argument, so that handler must not
	/// need e.
	/// </summary>
	internal void ExportLayers() { editShapeCommand_Click(editShapeCommand, null); }

	// Tracking the realtime results records the map as a video, one frame per refresh.
	internal void BeginTrackingMode() { StartVideo(); }
	/// <summary>
	/// Stops the video only when createVideo is true and recording is on; when createVideo is
	/// false, nothing is stopped here.
	/// </summary>
	internal void EndTrackingMode(bool createVideo)
	{
		if (createVideo && IsVideoRecording())
		{
			StopVideo();
		}
	}
	/// <summary>
	/// Cancelling calls PrepareVideoMode.
	/// </summary>
	internal void CancelTrackingMode() { PrepareVideoMode(); }
	/// <summary>
	/// The map is refreshed before a frame is captured, so each frame holds the refreshed map; with
	/// no recording, only the refresh runs.
	/// </summary>
	internal void RefreshTrackLayer()
	{
		GisViewer.Refresh();
		if (IsVideoRecording())
		{
			recorder.CaptureFrame();
		}
	}

	/// <summary>
	/// Writes the map display settings that LoadSettings and LoadArrowSettings read back: the
	/// result styles under the first record type, the flow arrows under the second.
	/// </summary>
	internal void WriteSettings(ProjectFile projectFile, int section, int arrowSection)
	{
		// The five styles are read once. Each record goes in by key constant with a string value,
		// and booleans go in as True or False from ToString.
		LayerStyle subcatchmentStyle = mainForm.displaySettings.SubcatchmentStyle;
		LayerStyle linkStyle = mainForm.displaySettings.LinkStyle;
		LayerStyle nodeStyle = mainForm.displaySettings.NodeStyle;
		LayerStyle cellDepthStyle = mainForm.displaySettings.DepthStyle;
		LayerStyle cellArrowStyle = mainForm.displaySettings.DirectionStyle;
		projectFile.AddRecord(section, HideNonSwmmLayersText, mainForm.displaySettings.HideNonSwmmLayers.ToString());
		// Each result style writes its layer name, LowLabel and Threshold; the link and node
		// styles also write UseSizeScaling, and the node style writes UseAbsoluteRange too.
		projectFile.AddRecord(section, SubcatchmentStyleKey, subcatchmentStyle.LayerName);
		projectFile.AddRecord(section, SubcatchmentLabelKey, subcatchmentStyle.LowLabel);
		projectFile.AddRecord(section, SubcatchmentThresholdKey, subcatchmentStyle.Threshold);
		projectFile.AddRecord(section, profileSettingKey, linkStyle.LayerName);
		projectFile.AddRecord(section, flagSettingKey, linkStyle.LowLabel);
		projectFile.AddRecord(section, NodesSizeCaption, linkStyle.UseSizeScaling.ToString());
		projectFile.AddRecord(section, flowUnits, linkStyle.Threshold);
		projectFile.AddRecord(section, unitsLabel, nodeStyle.LayerName);
		projectFile.AddRecord(section, depthUnits, nodeStyle.LowLabel);
		projectFile.AddRecord(section, lengthUnits, nodeStyle.UseSizeScaling.ToString());
		projectFile.AddRecord(section, velocityUnits, nodeStyle.Threshold);
		projectFile.AddRecord(section, areaUnits, nodeStyle.UseAbsoluteRange.ToString());
		// The 2D styles write layer name, Threshold and IsEnabled, with no LowLabel.
		projectFile.AddRecord(section, CellStyleKey, cellDepthStyle.LayerName);
		projectFile.AddRecord(section, CellThresholdKey, cellDepthStyle.Threshold);
		projectFile.AddRecord(section, selectedItemName, cellDepthStyle.IsEnabled.ToString());
		projectFile.AddRecord(section, CellArrowStyleKey, cellArrowStyle.LayerName);
		projectFile.AddRecord(section, CellArrowThresholdKey, cellArrowStyle.Threshold);
		projectFile.AddRecord(section, hoverProfile, cellArrowStyle.IsEnabled.ToString());
		// ArrowScale is the same value that VectorSize reads and sets.
		projectFile.AddRecord(section, ArrowScaleKey, mainForm.GetMeshBuilder().ArrowScale.ToString());
		// Everything below goes under arrowSection.
		ArrowSettings arrows = GetEditStateInfo();
		projectFile.AddRecord(arrowSection, ArrowStyleName, arrows.HeadStyle.ToString());
		projectFile.AddRecord(arrowSection, ArrowShowLineKey, arrows.ShowLine.ToString());
		projectFile.AddRecord(arrowSection, ArrowSizeName, arrows.HeadSize.ToString());
		projectFile.AddRecord(arrowSection, ArrowDashedKey, arrows.Dashed.ToString());
		// The head colour is stored as its ARGB integer; opaque red is written as -65536.
		projectFile.AddRecord(arrowSection, ArrowColorKey, arrows.HeadColor.ToArgb().ToString());
		projectFile.AddRecord(arrowSection, ArrowFilledKey, arrows.Filled2.ToString());
		projectFile.AddRecord(arrowSection, DisplayOptionKey, mainForm.GetDisplayOptions().IsEnabled.ToString());
		projectFile.AddRecord(arrowSection, OverviewLayerName, mainForm.displaySettings.OverviewLayerName);
	}

	// The tool buttons of the map toolbar.
	private void drawCommand_Click(object sender, CommandEventArgs e) { mainForm.StartSelection(); }
	/// <summary>
	/// The zoom button only resets the main form's viewer mode; the draw button above starts a
	/// selection.
	/// </summary>
	private void horizontalPanelsCommand_Click(object sender, CommandEventArgs e) { mainForm.ResetViewerMode(); }
	private void editCommand_Click(object sender, CommandEventArgs e)
	{
		// CheckTool runs first, so the other tools are unchecked before the main form enters
		// editMode.
		CheckTool(editCommand);
		mainForm.SetEditMode(editMode);
	}
	// The zoom button shows the image of the zoom kind chosen from its menu.
	private void fourPanelCommand_Click(object sender, CommandEventArgs e) { SelectZoomKind(fourPanelCommand); }
	private void zoomExCommand_Click(object sender, CommandEventArgs e) { SelectZoomKind(zoomExCommand); }
	/// <summary>
	/// The zoom button takes the chosen kind's image, exactly one of the two kinds ends checked,
	/// and the viewer mode is reset afterwards.
	/// </summary>
	private void SelectZoomKind(NCommand kind)
	{
		horizontalPanelsCommand.Properties.ImageInfo.Image = kind.Properties.ImageInfo.Image;
		fourPanelCommand.Checked = kind == fourPanelCommand;
		zoomExCommand.Checked = kind == zoomExCommand;
		mainForm.ResetViewerMode();
	}

	// The Adjust mode's part of the edit panel is its undo toolbar.
	internal StyledToolbar flowLayoutPanel3 { get { return editToolbar; } set { editToolbar = value; } }
	private void DrawRotateHandle(Graphics graphics) { DrawRotationHandles(graphics); }
	// The legend entries stored in the project, and the legend menu's hide command.
	internal void LoadLegendEntries(List<string> legendLines) { legend.LoadEntries(legendLines); }

	// The tools as the main form's mouse handlers ask for them: the zoom tool keeps the extent a
	// zoom starts from, and the measure tool draws an area while it shows the polygon image.
	internal NCommand PanCommand { get { return command18; } set { command18 = value; } }
	/// <summary>
	/// MeasureAreaCommand is command23, also resetFlagCommand and ncommand_23; RefreshCommand below
	/// is command15, the select tool.
	/// </summary>
	internal NCommand MeasureAreaCommand { get { return command23; } set { command23 = value; } }
	internal NCommand RefreshCommand { get { return command15; } set { command15 = value; } }
	// The map menu's copy and export of the map image, and its command that is never enabled.
	internal NCommand mapCopyCommand { get { return command44; } set { command44 = value; } }
	/// <summary>
	/// mapImageCommand is command45, also exportImageCommand, whose handler calls
	/// OnExportImageClick; mapCopyCommand above is command44.
	/// </summary>
	internal NCommand mapImageCommand { get { return command45; } set { command45 = value; } }
	/// <summary>
	/// reservedCommand is command46, also extraCommandOne, whose handler calls
	/// OnReservedCommandClick.
	/// </summary>
	internal NCommand reservedCommand { get { return command46; } set { command46 = value; } }
	internal bool method_0() { return IsListDocked(); }

	// The map option that the display options of the main window keep.
	private const string DisplayOptionKey = "Display Option";

	private void viewOptionsCommand_Click(object sender, CommandEventArgs e) { mainForm.ShowTemplateDialog(); }
	/// <summary>
	/// gridCommand_Click only asks the main form to refresh its map state; the select tool is
	/// checked through CheckSelectTool.
	/// </summary>
	private void gridCommand_Click(object sender, CommandEventArgs e) { mainForm.RefreshMapState(); }
	/// <summary>
	/// Copies the selection first, then refreshes the command states from the form.
	/// </summary>
	private void animationCommand_Click(object sender, CommandEventArgs e)
	{
		CopySelectionToClipboard();
		RefreshCommandStatesFromForm();
	}
	private void lastMenuCommand_Click(object sender, CommandEventArgs e) { ShowQuickLabelsDialog(); }

	/// <summary>
	/// The animation bar runs along the bottom of the map while the results are animated: it is
	/// shown when the animation starts and hidden when it ends.
	/// </summary>
	private void UpdateAnimationBar(bool hide)
	{
		// Hiding only clears Visible; place and width are set again on the next show.
		if (hide)
		{
			pnlAnimate.Visible = false;
			return;
		}
		// Placed at the bottom of the client area in line with pnlMain: a client height of 600 and
		// a bar 40 high put it at Y 560.
		pnlAnimate.Location = new Point(pnlMain.Location.X, ClientSize.Height - pnlAnimate.Height);
		pnlAnimate.Width = pnlMain.Width;
		pnlAnimate.Visible = true;
		// BringToFront keeps the bar above the controls it overlaps.
		pnlAnimate.BringToFront();
	}

	/// <summary>
	/// The colour presets the result styles are matched against by name; the light-blue-to-red ramp
	/// is the fallback of FindStyleByName. The 2D render views take presets by index: 2 for the
	/// blue and green ramps (they set its colours), 4 for elevation and 5 for depth.
	/// </summary>
	private void ResetStyleDefaults()
	{
		// The whole list is replaced, dropping earlier entries; since the 2D views take presets by
		// index, reordering or inserting entries shifts which preset they get.
		tracedPointSequences = new List<LayerStyle>
		{
			new LayerStyle("LBR_Two", Color.FromArgb(128, 214, 255), Color.FromArgb(0, 0, 255), Color.FromArgb(255, 0, 0)),
			new LayerStyle("GYR", Color.Green, Color.Yellow, Color.Red),
			new LayerStyle("LBDB", Color.LightBlue, Color.DarkBlue),
			new LayerStyle("WR", Color.White, Color.Red),
			new LayerStyle("GYB", Color.FromArgb(0, 128, 0), Color.FromArgb(255, 255, 128), Color.FromArgb(153, 102, 51)),
			new LayerStyle("CB", Color.FromArgb(204, 236, 255), Color.FromArgb(0, 0, 160))
		};
	}

	// Until the tab sets its icon size the map shows the small toolbar.
	private void LayoutToolbar() { ApplySmallToolbar(); }

	// The commands of the map toolbar, in their order. The zoom and measure tools show the image
	// of the kind chosen from their menus.
	private NCommand[] GetToolbarCommands()
	{
		// A new array is built on each call in the same order; ApplyLargeToolbar and
		// ApplySmallToolbar add commands in this order, so a command added here appears in both
		// sizes.
		return new NCommand[]
		{
			exitEditCommand, command39, command42, saveCommand, command1, command2, command3, command4, command5, command15, editCommand, drawCommand, command18, command21,
			discardCommand, command35, command36, animateCommand, command38, command29, command27, command28, command30, command31,
			clipboardCommand, command33
		};
	}

	/// <summary>
	/// The large toolbar: every command with its 32 pixel image above its text.
	/// </summary>
	private void ApplyLargeToolbar()
	{
		// Layout is held while commands are cleared and added, so the toolbar lays out once at
		// ResumeLayout.
		toolbarDecorator.SuspendLayout();
		Commands.Commands.Clear();
		ControlExtensions.ApplyLargeImageSize(Commands);
		Commands.ImageTextRelation = Nevron.UI.ImageTextRelation.ImageAboveText;
		ListBoxExtensions.AddCommands(Commands.Commands, GetToolbarCommands());
		// Every command gets ImageAndText; only the image size and the image-text relation differ
		// between the sizes.
		foreach (NCommand command in GetToolbarCommands())
		{
			command.Properties.Style = CommandStyle.ImageAndText;
		}
		// Only these fourteen commands change image, and the others keep whatever image they had;
		// this list must match the one in ApplySmallToolbar.
		exitEditCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.menu32;
		command39.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_print;
		command15.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_selectMode;
		editCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_editMode;
		drawCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_addShape;
		command36.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_LayerProperties;
		command38.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_run;
		command29.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_mapExtents;
		command27.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_undo;
		command28.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_redo;
		command30.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_cut;
		command31.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_copy;
		clipboardCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_paste;
		command33.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_deleteShape;
		Commands.Visible = true;
		toolbarDecorator.ResumeLayout();
	}

	/// <summary>
	/// The small toolbar: every command with its 16 pixel image before its text.
	/// </summary>
	private void ApplySmallToolbar()
	{
		// Same steps as ApplyLargeToolbar, except that the image size is set to 16 by 16 directly
		// and text follows the image.
		toolbarDecorator.SuspendLayout();
		Commands.Commands.Clear();
		Commands.ImageSize = new Size(16, 16);
		Commands.ImageTextRelation = Nevron.UI.ImageTextRelation.ImageBeforeText;
		ListBoxExtensions.AddCommands(Commands.Commands, GetToolbarCommands());
		foreach (NCommand command in GetToolbarCommands())
		{
			command.Properties.Style = CommandStyle.ImageAndText;
		}
		// The 16 pixel images of the same fourteen commands as in the large toolbar.
		exitEditCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.menu16;
		command39.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_print;
		command15.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_selectMode;
		editCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_editMode;
		drawCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
		command36.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_LayerProperties;
		command38.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_run;
		command29.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_mapExtents;
		command27.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_undo;
		command28.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_redo;
		command30.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_cut;
		command31.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_copy;
		clipboardCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_paste;
		command33.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		Commands.Visible = true;
		toolbarDecorator.ResumeLayout();
	}
}
