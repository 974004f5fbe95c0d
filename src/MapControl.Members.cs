using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Microsoft.VisualBasic;
using Microsoft.WindowsAPICodePack.Dialogs;
using Nevron.Chart;
using Nevron.ChartDataProvider;
using Nevron.ChartWinForm;
using Nevron.ChartWinForm.DataBinding;
using Nevron.Data;
using Nevron.Diagram;
using Nevron.Diagram.WinForm;
using Nevron.GraphicsCore;
using Nevron.System;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Dialog;
using Nevron.UI.WinForm.Docking;
using Nevron.UI.WinForm.Menu;
using PCSWMM;
using PCSWMM.Animate;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using PCSWMM.Utility;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using Control = System.Windows.Forms.Control;
using Properties = PCSWMM.Properties;
using Utility = PCSWMM.Utility;

/// <summary>
/// Other names under which the map control's parts are reached.
/// </summary>
public partial class MapControl
{
	internal bool bool_1 { get { return AllowEdit; } set { AllowEdit = value; } }
	internal DateTime[] dateTime_0 { get { return TimeSteps; } set { TimeSteps = value; } }
	internal FunctionType functionType_2 { get { return activeFunction; } set { activeFunction = value; } }
	internal StyledToolbar gclass113_10 { get { return editToolbar; } set { editToolbar = value; } }
	internal StyledToolbar gclass113_8 { get { return commandToolbar; } set { commandToolbar = value; } }
	internal StyledToolbar gclass113_9 { get { return splitToolbar; } set { splitToolbar = value; } }
	internal LayerSettings[] gclass259_0 { get { return LayerSettingsItems; } set { LayerSettingsItems = value; } }
	internal LayerSettings gclass259_1 { get { return primarySettings; } set { primarySettings = value; } }
	internal LayerSettings gclass259_2 { get { return secondarySettings; } set { secondarySettings = value; } }
	internal DraggableTab gclass280_0 { get { return tab; } set { tab = value; } }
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
	internal ProfileSelector gcontrol7_0 { get { return favoriteSelector; } set { favoriteSelector = value; } }
	internal int int_20 { get { return functionCount; } set { functionCount = value; } }
	internal List<LayerStyle> list_1 { get { return tracedPointSequences; } set { tracedPointSequences = value; } }
	internal NCommand ncommand_100 { get { return command100; } set { command100 = value; } }
	internal NCommand ncommand_101 { get { return command101; } set { command101 = value; } }
	internal NCommand ncommand_102 { get { return command102; } set { command102 = value; } }
	internal NCommand ncommand_103 { get { return command103; } set { command103 = value; } }
	internal NCommand ncommand_105 { get { return command105; } set { command105 = value; } }
	internal NCommand ncommand_15 { get { return command15; } set { command15 = value; } }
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
	internal NUIPanel nuipanel_2 { get { return infoPanel; } set { infoPanel = value; } }
	internal Stack<EditOperation> stack_0 { get { return undoStack; } set { undoStack = value; } }
	internal string string_33 { get { return ShowEditBrowserKey; } }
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
	internal TGIS_Extent tgis_Extent_0 { get { return savedExtent; } set { savedExtent = value; } }
	internal TGIS_LayerVector tgis_LayerVector_0 { get { return workLayer; } set { workLayer = value; } }
	internal TGIS_Point tgis_Point_0 { get { return firstPoint; } set { firstPoint = value; } }
	internal TGIS_Point tgis_Point_1 { get { return secondPoint; } set { secondPoint = value; } }
	internal TGIS_Point tgis_Point_2 { get { return lastMapPoint; } set { lastMapPoint = value; } }
	internal System.Windows.Forms.Timer timer_1 { get { return hoverTimer; } set { hoverTimer = value; } }
}
