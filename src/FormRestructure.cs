/*
 * Edits the attribute structure of the map's current vector layer in a modal form. Fields are
 * grouped under category nodes in lstFields, and each field node carries a LyrProp.TField holding
 * both the stored values (Name, FieldType, Width, Decimal) and the pending ones (NewName, NewType,
 * NewWidth, NewDecimal). Selecting a node loads it into the editors on the right, and every edit
 * handler writes only into that TField, guarded by isUpdating and by TryGetEditableField, which
 * refuses fields listed in fieldConfig. The layer itself changes only in btnOK_Click, which
 * validates all categories and fields, then retypes, deletes, adds and renames fields, saves the
 * layer, recomputes changed expressions and stores field order and categories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Utility;
using TatukGIS.NDK;
using LyrProp = PCSWMM.LyrProp;

/// <summary>
/// The constructor only builds and places controls and toolbars; the field tree is filled, and most
/// edit handlers hooked, in FormRestructure_Load, so no handler that reads lstFields or fieldConfig
/// can run before then.
/// </summary>
public class FormRestructure : HelpAwareForm
{
	public const string PrimaryTag = "qZfQ";
	public const string SecondaryTag = "jZfH";

	/// <summary>
	/// Texts for cmbDataType. SelectDataType and cmbDataType_SelectedIndexChanged both work on the
	/// combo's indices 0 to 6, so a change to these names has to be matched in both methods.
	/// </summary>
	private static readonly string[] dataTypeNames = new string[]
	{
		"Boolean",
		"Date",
		"Integer",
		"Number",
		"Currency",
		"Text",
		"TextBox"
	};

	/// <summary>
	/// Static, so the last selected category and field survive between openings of the form in the
	/// same process. FormRestructure_FormClosing writes both and FormRestructure_Shown reads them;
	/// lastFieldName is null when a category node was selected at close.
	/// </summary>
	private static string lastCategoryName;

	private static string lastFieldName;

	/// <summary>
	/// Fields removed with fitCommand that already exist in the layer. New fields are never queued
	/// because they were never added to the layer. Created in FormRestructure_Load and consumed by
	/// DeleteRemovedFields when OK is pressed.
	/// </summary>
	private List<LyrProp.TField> deletedFields;

	private FormMain formMain;

	/// <summary>
	/// Set while the form fills its editors from a field, so the TextChanged and ValueChanged
	/// handlers return early instead of writing the same values back into the field or enabling OK.
	/// </summary>
	private bool isUpdating;

	private TGIS_LayerVector layer;

	/// <summary>
	/// Taken from lstFields.catalog after LoadLayerFields. Its HasField decides whether a field is
	/// built in, which makes that field read-only in most editors; ApplyFieldChanges and SaveOrder
	/// rebuild its field list, order and categories on OK.
	/// </summary>
	private LayerFieldConfig fieldConfig;

	/// <summary>
	/// Shown in place of labelName only while a category node is selected, carrying the category
	/// label's text, while txtCategory stands where txtName is.
	/// </summary>
	private Label timeLabel;

	private StyledToolbar fieldsToolbar;

	private NCommand optionsPopupCommand;

	private NCommand pageCommandOne;

	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	private NCommand editShapeCommand;

	private NCommand flagCommand;

	private NCommand zoomInCommand;

	private NCommand zoomOutCommand;

	private NCommand fitCommand;

	private StyledToolbar lookupToolbar;

	private NCommand clearSelectionCommand;

	private NCommand selectAllCommand;

	private NCommand panLeftCommand;

	private NCommand panRightCommand;

	private NCommand panUpCommand;

	private NCommand panDownCommand;

	private NCommand gridCommand;

	private StyledToolbar unitsToolbar;

	private NCommand onePanelCommand;

	private NCommand twoPanelCommand;

	private StyledToolbar expressionToolbar;

	private NCommand horizontalPanelsCommand;

	private Control expressionEditor;

	/// <summary>
	/// The four data-entry texts loaded into cmbDataEntry. cmbDataEntry_SelectedIndexChanged
	/// compares the combo text against them to get DataEntryType 1 for valueListText, 2 for
	/// expressionText, 3 for flagSettingKey and 0 for anything else.
	/// </summary>
	private string manualEntryText;

	private string valueListText;

	private string expressionText;

	private string flagSettingKey;

	/// <summary>
	/// When true, the form opens in a reduced layout with no data entry, value list or expression,
	/// and FormRestructure_Shown adds a new field as soon as the form appears.
	/// </summary>
	private bool isAddingNewField;

	/// <summary>
	/// Read only through SelectedField in FormRestructure_Shown, where it is passed to ShowField
	/// after AddNewField when IsAddingNewField is set.
	/// </summary>
	private LyrProp.TField selectedField;

	internal const int OptionZero = 0;

	internal const int OptionOne = 1;

	internal const int OptionTwo = 2;

	internal const int OptionThree = 3;

	private IContainer components;

	private System.Windows.Forms.Label labelName;

	private System.Windows.Forms.Label lblDataType;

	private System.Windows.Forms.Label labelWidth;

	private NButton btnOK;

	private NButton btnCancel;

	private NButton btnImport;

	private CaptionTextBox txtName;

	private ItemGridControl cmbDataType;

	private SkinnedUpDown numWidth;

	private FieldTree lstFields;

	private System.Windows.Forms.Label label2;

	private CaptionTextBox txtLongName;

	private System.Windows.Forms.Label lblName2;

	private CaptionTextBox txtDesc;

	private System.Windows.Forms.Label lblDesc;

	private CaptionTextBox txtUnits;

	private System.Windows.Forms.Label lblUnits;

	private ItemGridControl cmbCategory;

	private Label lblCategory;

	private DragReorderListView lstLookup;

	private CaptionTextBox txtDefault;

	private Label lblDefault;

	private CaptionTextBox txtCategory;

	private SkinnedUpDown numDecimal;

	private Label lblDecimal;

	private ItemGridControl cmbDataEntry;

	private Label lblDataEntry;

	private RichTextBox txtExpression;

	private Label lblExpression;

	private Label lblValueList;

	private ComboBoxWithDefaultText cmbCurrencyUnits;

	public bool IsAddingNewField
	{
		get
		{
			return this.isAddingNewField;
		}
		internal set
		{
			this.isAddingNewField = value;
		}
	}

	internal LyrProp.TField SelectedField
	{
		get
		{
			return this.selectedField;
		}
		set
		{
			this.selectedField = value;
		}
	}

	/// <summary>
	/// Localizes labels, sets up the single-column lookup list, lays controls that share a spot on
	/// top of each other (txtCategory on txtName, numDecimal on numWidth, timeLabel on labelName,
	/// later cmbCurrencyUnits on txtUnits) and builds the four toolbars. CreateFieldsToolbar must
	/// run before CreateLookupToolbar, which reads optionsPopupCommand and pageCommandThree for its
	/// tooltips.
	/// </summary>
	public FormRestructure(FormMain mainForm)
	{
		this.HelpTopic = 36;
		this.formMain = mainForm;
		this.Owner = mainForm;
		this.InitializeComponent();
		this.labelName.Text = Localizer2.GetLocalizedString("119") + AppConstants.ColonSeparator();
		this.lblDataType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();
		this.labelWidth.Text = Localizer2.GetLocalizedString("1159") + AppConstants.ColonSeparator();
		this.btnImport.Text = Localizer2.GetLocalizedString("1160");
		this.btnCancel.Text = Localizer2.GetLocalizedString("3");
		this.label2.Text = Localizer2.GetLocalizedString("477") + AppConstants.ColonSeparator();
		this.cmbDataType.items.AddTexts(FormRestructure.dataTypeNames);
		this.btnOK.Text = Localizer2.GetLocalizedString("1163");
		// OK starts disabled and is enabled by any edit handler. Clearing AcceptButton replaces
		// the btnOK set in InitializeComponent, so pressing Enter in a text box does not run the
		// commit in btnOK_Click.
		this.btnOK.Enabled = false;
		this.AcceptButton = null;
		this.lblName2.Text = Localizer2.GetLocalizedString("1059") + AppConstants.ColonSeparator();
		this.lblUnits.Text = Localizer2.GetLocalizedString("3191") + AppConstants.ColonSeparator();
		this.lblDesc.Text = Localizer2.GetLocalizedString("1811") + AppConstants.ColonSeparator();
		this.lblCategory.Text = Localizer2.GetLocalizedString("3863") + AppConstants.ColonSeparator();
		this.lblDefault.Text = Localizer2.GetLocalizedString("8299") + AppConstants.ColonSeparator();
		this.lblDataType.Text = Localizer2.GetLocalizedString("5452") + AppConstants.ColonSeparator();
		this.lblValueList.Text = Localizer2.GetLocalizedString("5950") + AppConstants.ColonSeparator();
		this.lblDecimal.Text = Localizer2.GetLocalizedString("1334") + AppConstants.ColonSeparator();
		this.lblDataEntry.Text = Localizer2.GetLocalizedString("6104") + AppConstants.ColonSeparator();
		this.lblExpression.Text = Localizer2.GetLocalizedString("8595");
		this.timeLabel = new Label();
		this.Controls.Add(this.timeLabel);
		this.timeLabel.Text = this.lblCategory.Text;
		this.timeLabel.Location = this.labelName.Location;
		this.timeLabel.AutoSize = true;
		this.timeLabel.Visible = false;
		this.lstLookup.TabStop = false;
		this.lstLookup.LabelEdit = true;
		this.lstLookup.Columns.Add("col");
		this.lstLookup.HeaderStyle = ColumnHeaderStyle.None;
		this.lstLookup.HideSelection = false;
		this.lstLookup.AfterLabelEdit += new LabelEditEventHandler(this.lstLookup_AfterLabelEdit);
		this.lstLookup.ItemDropped += new DragReorderListView.ItemDroppedHandler(this.lstLookup_ItemDropped);
		this.lstLookup.SelectedIndexChanged += new EventHandler(this.lstLookup_SelectedIndexChanged);
		this.lstLookup.MouseDoubleClick += new MouseEventHandler(this.lstLookup_MouseDoubleClick);
		this.txtCategory.Location = this.txtName.Location;
		this.txtCategory.Visible = false;
		this.lblDecimal.Location = this.labelWidth.Location;
		this.numDecimal.Location = this.numWidth.Location;
		// The decimal editor stays hidden until ShowFieldControls,
		// cmbDataType_SelectedIndexChanged or LoadDataEntryOptions decides it applies to the
		// selected field.
		this.lblDecimal.Visible = (this.numDecimal.Visible = false);
		this.numDecimal.ValueChanged += new EventHandler(this.numDecimal_ValueChanged);
		FormMain.ApplyButtonTheme(this);
		// Only a vector layer is edited; for any other layer, or none, layer stays null and
		// FormRestructure_Load closes the form.
		if (this.formMain.GetCurrentLayer() != null && this.formMain.GetCurrentLayer() is TGIS_LayerVector)
		{
			this.layer = (TGIS_LayerVector)this.formMain.GetCurrentLayer();
			this.Text = Localizer2.GetLocalizedString("1164") + this.layer.Name;
			if (this.layer is TGIS_LayerSHP)
			{
				// Shapefile field names are held to 10 characters in the name box; ValidateFields
				// and TruncateShapefileNames apply the same limit to names that arrive through
				// import.
				this.txtName.MaxLength = 10;
			}
		}
		AppHelpers.ResizeCheckAndRadioButtons(this);
		this.CreateFieldsToolbar();
		this.CreateLookupToolbar();
		this.CreateUnitsToolbar();
		this.CreateExpressionToolbar();
		this.manualEntryText = Localizer2.GetLocalizedString("7433");
		this.valueListText = Localizer2.GetLocalizedString("2852");
		this.expressionText = Localizer2.GetLocalizedString("1050");
		this.flagSettingKey = Localizer2.GetLocalizedString("10814");
		this.cmbDataEntry.SelectedIndexChanged(new EventHandler(this.cmbDataEntry_SelectedIndexChanged));
		// Moves lstFields into a borderless NUIPanel of the same bounds; see WrapInPanel.
		FormRestructure.WrapInPanel(this.lstFields);
		// Fits the client area to the Cancel button plus a 12 pixel margin on the right and
		// bottom, after CreateLookupToolbar may have moved the buttons.
		this.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
		// Runs after CreateUnitsToolbar so cmbCurrencyUnits copies txtUnits' final position and
		// size.
		this.InitializeCurrencyUnits();
	}

	/// <summary>
	/// Fills the editable currency combo that replaces txtUnits for currency fields. The local
	/// currency text, when non-empty and not one of the five codes, is put first: a value of GBP
	/// gives GBP, USD, CAD, EUR, CNY, KRW, while CAD gives only the five. The combo then starts on
	/// that value and stays hidden until UpdateUnitsEditor shows it.
	/// </summary>
	private void InitializeCurrencyUnits()
	{
		List<string> list = new List<string>
		{
			"USD",
			"CAD",
			"EUR",
			"CNY",
			"KRW"
		};
		this.cmbCurrencyUnits.Items.Clear();
		string text = Localizer2.GetCurrencySymbol();
		if (!string.IsNullOrEmpty(text) && !list.Contains(text))
		{
			this.cmbCurrencyUnits.Items.Add(text);
		}
		object[] items = list.ToArray();
		this.cmbCurrencyUnits.Items.AddRange(items);
		this.SelectCurrency(text);
		this.cmbCurrencyUnits.Location = this.txtUnits.Location;
		this.cmbCurrencyUnits.Size = this.txtUnits.Size;
		this.cmbCurrencyUnits.Visible = false;
		this.cmbCurrencyUnits.Editable = true;
		// Listens on the edit control, so codes typed into the combo, not only picked from it, are
		// stored as the field's Units.
		this.cmbCurrencyUnits.EditControl.TextChanged += new EventHandler(this.cmbCurrencyUnits_TextChanged);
	}

	/// <summary>
	/// Stores the trimmed combo text as Units of the selected user field; ValidateFields later
	/// requires that text to be a key of AppConstants.CurrencyCultures().
	/// </summary>
	private void cmbCurrencyUnits_TextChanged(object sender, EventArgs e)
	{
		if (this.isUpdating)
		{
			return;
		}
		try
		{
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				field.Units = this.cmbCurrencyUnits.Text.Trim();
				this.btnOK.Enabled = true;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Places control inside a new NUIPanel at the control's old location and size, docks it to
	/// fill the panel and gives the panel its TabIndex. The control must already have a parent,
	/// because the panel is added to that parent. A TreeView loses its own border, and the panel
	/// draws no fill and shows no scroll bars.
	/// </summary>
	internal static Control WrapInPanel(Control control)
	{
		Control parent = control.Parent;
		NUIPanel nUIPanel = new NUIPanel();
		if (control is TreeView)
		{
			(control as TreeView).BorderStyle = System.Windows.Forms.BorderStyle.None;
		}
		nUIPanel.Location = control.Location;
		nUIPanel.Size = control.Size;
		((NRenderInfo)nUIPanel.FillInfo).Draw = false;
		nUIPanel.HScroll.Visible = false;
		nUIPanel.VScroll.Visible = false;
		nUIPanel.Controls.Add(control);
		control.Dock = DockStyle.Fill;
		parent.Controls.Add(nUIPanel);
		nUIPanel.BringToFront();
		nUIPanel.TabIndex = control.TabIndex;
		nUIPanel.TabStop = false;
		return nUIPanel;
	}

	/// <summary>
	/// Builds the two check-style buttons beside txtUnits. Each button's Tag holds the squared or
	/// cubed text that twoPanelCommand_Click inserts, which is why both buttons share that one
	/// handler.
	/// </summary>
	private void CreateUnitsToolbar()
	{
		this.unitsToolbar = new StyledToolbar();
		this.Controls.Add(this.unitsToolbar);
		this.onePanelCommand = new NCommand();
		this.onePanelCommand.Properties.TooltipHeading = false;
		this.onePanelCommand.Properties.Text = FieldCatalog.GetLetterX() + FieldCatalog.GetSquaredText();
		this.onePanelCommand.Properties.TooltipText = Localizer2.GetLocalizedString("2772") + AppConstants.WordSpacing() + 2.ToString();
		this.onePanelCommand.Properties.Tag = FieldCatalog.GetSquaredText();
		this.onePanelCommand.Properties.Style = CommandStyle.Check;
		this.onePanelCommand.Click += new CommandEventHandler(this.twoPanelCommand_Click);
		this.unitsToolbar.Commands.Add(this.onePanelCommand);
		this.twoPanelCommand = new NCommand();
		this.twoPanelCommand.Properties.TooltipHeading = false;
		this.twoPanelCommand.Properties.Text = FieldCatalog.GetLetterX() + FieldCatalog.GetCubedText();
		this.twoPanelCommand.Properties.Tag = FieldCatalog.GetCubedText();
		this.twoPanelCommand.Properties.Style = CommandStyle.Check;
		this.twoPanelCommand.Click += new CommandEventHandler(this.twoPanelCommand_Click);
		this.twoPanelCommand.Properties.TooltipText = Localizer2.GetLocalizedString("2772") + AppConstants.WordSpacing() + 3.ToString();
		this.unitsToolbar.Commands.Add(this.twoPanelCommand);
		LayoutHelpers.AlignRightOf(this.unitsToolbar, this.txtUnits);
	}

	/// <summary>
	/// Moves the expression label and box into the value list's column, so cmbDataEntry switches
	/// between the two areas in one spot. The rich text box becomes read-only and disabled:
	/// expressions are edited only through horizontalPanelsCommand, and the other methods switch
	/// visibility and enablement on expressionEditor.
	/// </summary>
	private void CreateExpressionToolbar()
	{
		this.lblExpression.Location = new Point(this.lblValueList.Location.X, this.lblExpression.Location.Y);
		this.txtExpression.Location = new Point(this.lstLookup.Location.X, this.txtExpression.Location.Y);
		this.expressionToolbar = new StyledToolbar();
		this.Controls.Add(this.expressionToolbar);
		this.horizontalPanelsCommand = new NCommand();
		this.horizontalPanelsCommand.Properties.TooltipHeading = false;
		this.horizontalPanelsCommand.Properties.Text = Localizer2.GetLocalizedString("599");
		this.horizontalPanelsCommand.Properties.Style = CommandStyle.Standard;
		this.horizontalPanelsCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.edit16;
		this.horizontalPanelsCommand.Click += new CommandEventHandler(this.horizontalPanelsCommand_Click);
		this.horizontalPanelsCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.horizontalPanelsCommand.Properties.Text) + Localizer2.GetLocalizedString("1613");
		this.expressionToolbar.Commands.Add(this.horizontalPanelsCommand);
		LayoutHelpers.AlignAboveRight(this.expressionToolbar, this.txtExpression);
		this.expressionEditor = FormReplace.ConfigureEditor(this.txtExpression);
		this.txtExpression.ReadOnly = true;
		this.expressionEditor.BackColor = this.txtExpression.BackColor;
		this.txtExpression.Enabled = false;
	}

	/// <summary>
	/// Opens FormReplace modally for the selected field. The return value of TryGetEditableField is
	/// not checked, so built-in fields can reach this dialog too, and only a category selection
	/// (field null) is refused. The dialog receives every field in the tree and starts on NewName
	/// when the field has a pending rename. If the field has an Expression afterwards, it is shown
	/// and OK is enabled.
	/// </summary>
	private void horizontalPanelsCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			LyrProp.TField field;
			this.TryGetEditableField(out field);
			if (field != null)
			{
				List<LyrProp.TField> list = new List<LyrProp.TField>();
				// The tree has two levels only: categories at the root and fields beneath them,
				// each field node tagged with its TField.
				foreach (TreeNode treeNode in this.lstFields.Nodes)
				{
					foreach (TreeNode treeNode2 in treeNode.Nodes)
					{
						LyrProp.TField item = (LyrProp.TField)treeNode2.Tag;
						list.Add(item);
					}
				}
				FormReplace formReplace = new FormReplace(this.formMain, true);
				formReplace.fieldList = list;
				formReplace.selectedField = field;
				if (field.NewName != field.Name)
				{
					formReplace.initialAttribute = field.NewName;
				}
				else
				{
					formReplace.initialAttribute = field.Name;
				}
				formReplace.ShowDialog();
				formReplace.Dispose();
				if (field.Expression != null)
				{
					FormReplace.SetRichText(this.txtExpression, field.Expression.Expression);
					this.btnOK.Enabled = true;
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Inserts the clicked button's Tag text into txtUnits at the caret: an empty box becomes just
	/// the tag, a caret at the end appends it, a caret at 0 prepends it, and otherwise it is
	/// inserted at the caret. The caret then moves to one past its old position and focus returns
	/// to the box, whose TextChanged handler stores the units.
	/// </summary>
	private void twoPanelCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			NCommand nCommand = (NCommand)sender;
			int selectionStart = this.txtUnits.SelectionStart;
			string text = this.txtUnits.Text;
			string text2 = nCommand.Properties.Tag as string;
			if (string.IsNullOrEmpty(text))
			{
				text = text2;
			}
			else if (selectionStart >= text.Length)
			{
				text += text2;
			}
			else if (selectionStart == 0)
			{
				text = text2 + text;
			}
			else
			{
				text = text.Insert(selectionStart, text2);
			}
			this.txtUnits.Text = text;
			this.txtUnits.SelectionStart = selectionStart + 1;
			this.txtUnits.Focus();
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Builds the value-list toolbar: clearSelectionCommand adds a value, selectAllCommand is a
	/// drop-down holding the four move commands, and gridCommand removes the selected value. The
	/// list is then widened to end 2 pixels left of the toolbar's right edge, and if that no longer
	/// lines up with Cancel, Cancel, OK and Import are moved so they end at the list's edge with 6
	/// pixel gaps, and the form is refitted.
	/// </summary>
	private void CreateLookupToolbar()
	{
		this.lookupToolbar = new StyledToolbar();
		this.Controls.Add(this.lookupToolbar);
		this.clearSelectionCommand = new NCommand();
		this.clearSelectionCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
		this.clearSelectionCommand.Properties.TooltipHeading = false;
		this.clearSelectionCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		this.clearSelectionCommand.Click += new CommandEventHandler(this.clearSelectionCommand_Click);
		this.clearSelectionCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.optionsPopupCommand.Properties.Text) + Localizer2.GetLocalizedString("881");
		this.lookupToolbar.Commands.Add(this.clearSelectionCommand);
		this.selectAllCommand = new NCommand();
		this.selectAllCommand.Properties.MenuOptions.Shadow = false;
		this.selectAllCommand.Properties.ShowArrowStyle = ShowArrowStyle.ForCommandsWithImage;
		this.selectAllCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.move_up_down16;
		this.selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("5659");
		this.selectAllCommand.Properties.TooltipHeading = false;
		this.selectAllCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandThree.Properties.Text) + Localizer2.GetLocalizedString("520");
		this.lookupToolbar.Commands.Add(this.selectAllCommand);
		this.panLeftCommand = new NCommand();
		this.panLeftCommand.Properties.Text = Localizer2.GetLocalizedString("1639");
		this.panLeftCommand.Click += new CommandEventHandler(this.panLeftCommand_Click);
		// The four lookup moves, going by their handlers: panLeftCommand to the top,
		// panRightCommand one up, panUpCommand one down, panDownCommand to the bottom.
		this.selectAllCommand.Commands.Add(this.panLeftCommand);
		this.panRightCommand = new NCommand();
		this.panRightCommand.Properties.BeginGroup = true;
		this.panRightCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
		this.panRightCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.moveUp16;
		this.panRightCommand.Click += new CommandEventHandler(this.panRightCommand_Click);
		this.selectAllCommand.Commands.Add(this.panRightCommand);
		this.panUpCommand = new NCommand();
		this.panUpCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
		this.panUpCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.moveDown16;
		this.panUpCommand.Click += new CommandEventHandler(this.panUpCommand_Click);
		this.selectAllCommand.Commands.Add(this.panUpCommand);
		this.panDownCommand = new NCommand();
		this.panDownCommand.Properties.BeginGroup = true;
		this.panDownCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
		this.panDownCommand.Click += new CommandEventHandler(this.panDownCommand_Click);
		this.selectAllCommand.Commands.Add(this.panDownCommand);
		this.gridCommand = new NCommand();
		this.gridCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		this.gridCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		this.gridCommand.Properties.TooltipHeading = false;
		this.gridCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.gridCommand.Properties.Text) + Localizer2.GetLocalizedString("5691");
		this.gridCommand.Click += new CommandEventHandler(this.gridCommand_Click);
		this.lookupToolbar.Commands.Add(this.gridCommand);
		LayoutHelpers.AlignAboveRight(this.lookupToolbar, this.lstLookup);
		this.lstLookup.Width = this.lookupToolbar.Bounds.Right - 2 - this.lstLookup.Location.X;
		if (this.lstLookup.Bounds.Right != this.btnCancel.Bounds.Right)
		{
			this.btnCancel.Location = new Point(this.lstLookup.Bounds.Right - this.btnCancel.Width, this.btnCancel.Location.Y);
			this.btnOK.Location = new Point(this.btnCancel.Location.X - 6 - this.btnOK.Width, this.btnOK.Location.Y);
			this.btnImport.Location = new Point(this.btnOK.Location.X - 6 - this.btnImport.Width, this.btnImport.Location.Y);
			this.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
		}
		this.lstLookup.Columns[0].Width = this.lstLookup.Width - 22;
	}

	/// <summary>
	/// Builds the field-tree toolbar. optionsPopupCommand drops down pageCommandOne, which adds a
	/// category, and pageCommandTwo, which adds a field. pageCommandThree drops down
	/// editShapeCommand, flagCommand, zoomInCommand and zoomOutCommand, which move the selected
	/// node to the top, up one, down one and to the bottom of its level. fitCommand removes the
	/// selected node. UpdateCommandStates enables each of them for the current selection.
	/// </summary>
	private void CreateFieldsToolbar()
	{
		this.fieldsToolbar = new StyledToolbar();
		this.Controls.Add(this.fieldsToolbar);
		this.optionsPopupCommand = new NCommand();
		this.optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
		this.optionsPopupCommand.Properties.ShowArrowStyle = ShowArrowStyle.ForCommandsWithImage;
		this.optionsPopupCommand.Properties.TooltipHeading = false;
		this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		this.optionsPopupCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.optionsPopupCommand.Properties.Text) + Localizer2.GetLocalizedString("6486");
		this.fieldsToolbar.Commands.Add(this.optionsPopupCommand);
		this.pageCommandOne = new NCommand();
		this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("3863") + "...";
		this.pageCommandOne.Click += new CommandEventHandler(this.pageCommandOne_Click);
		this.optionsPopupCommand.Commands.Add(this.pageCommandOne);
		this.pageCommandTwo = new NCommand();
		this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("477");
		this.pageCommandTwo.Click += new CommandEventHandler(this.pageCommandTwo_Click);
		this.optionsPopupCommand.Commands.Add(this.pageCommandTwo);
		this.pageCommandThree = new NCommand();
		this.pageCommandThree.Properties.MenuOptions.Shadow = false;
		this.pageCommandThree.Properties.ShowArrowStyle = ShowArrowStyle.ForCommandsWithImage;
		this.pageCommandThree.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.move_up_down16;
		this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("5659");
		this.pageCommandThree.Properties.TooltipHeading = false;
		this.pageCommandThree.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandThree.Properties.Text) + Localizer2.GetLocalizedString("4822");
		this.fieldsToolbar.Commands.Add(this.pageCommandThree);
		this.editShapeCommand = new NCommand();
		this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("1639");
		this.editShapeCommand.Click += new CommandEventHandler(this.editShapeCommand_Click);
		this.pageCommandThree.Commands.Add(this.editShapeCommand);
		this.flagCommand = new NCommand();
		this.flagCommand.Properties.BeginGroup = true;
		this.flagCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
		this.flagCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.moveUp16;
		this.flagCommand.Click += new CommandEventHandler(this.flagCommand_Click);
		this.pageCommandThree.Commands.Add(this.flagCommand);
		this.zoomInCommand = new NCommand();
		this.zoomInCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
		this.zoomInCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.moveDown16;
		this.zoomInCommand.Click += new CommandEventHandler(this.zoomInCommand_Click);
		this.pageCommandThree.Commands.Add(this.zoomInCommand);
		this.zoomOutCommand = new NCommand();
		this.zoomOutCommand.Properties.BeginGroup = true;
		this.zoomOutCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
		this.zoomOutCommand.Click += new CommandEventHandler(this.zoomOutCommand_Click);
		this.pageCommandThree.Commands.Add(this.zoomOutCommand);
		this.fitCommand = new NCommand();
		this.fitCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		this.fitCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		this.fitCommand.Properties.TooltipHeading = false;
		this.fitCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.fitCommand.Properties.Text) + Localizer2.GetLocalizedString("4725");
		this.fitCommand.Click += new CommandEventHandler(this.fitCommand_Click);
		this.fieldsToolbar.Commands.Add(this.fitCommand);
		LayoutHelpers.AlignAboveRight(this.fieldsToolbar, this.lstFields);
	}

	/// <summary>
	/// Closes at once when the constructor found no vector layer. Otherwise it loads the layer's
	/// fields into the tree, takes the tree's catalog as fieldConfig, and only then hooks the edit
	/// handlers, so filling the tree raises none of them. If nothing is selected after loading,
	/// lstFields_AfterSelect is called with null arguments to disable the editors.
	/// </summary>
	private void FormRestructure_Load(object sender, EventArgs e)
	{
		if (this.layer == null)
		{
			this.Close();
			return;
		}
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		this.deletedFields = new List<LyrProp.TField>();
		this.lstFields.LoadLayerFields(this.layer);
		this.fieldConfig = this.lstFields.catalog;
		this.lstFields.HideSelection = false;
		this.lstFields.AfterSelect += new TreeViewEventHandler(this.lstFields_AfterSelect);
		this.lstFields.AddFieldChangedHandler(new ProjectTreeView.FieldChangedHandler(this.lstFields_FieldChanged));
		this.txtCategory.TextChanged += new EventHandler(this.txtCategory_TextChanged);
		this.txtName.TextChanged += new EventHandler(this.txtName_TextChanged);
		this.txtLongName.TextChanged += new EventHandler(this.txtLongName_TextChanged);
		this.txtUnits.TextChanged += new EventHandler(this.txtUnits_TextChanged);
		this.txtDesc.TextChanged += new EventHandler(this.txtDesc_TextChanged);
		this.cmbCategory.SelectedIndexChanged(new EventHandler(this.cmbCategory_SelectedIndexChanged));
		this.txtDefault.Leave += new EventHandler(this.txtDefault_Leave);
		this.txtDefault.TextChanged += new EventHandler(this.txtDefault_TextChanged);
		this.FormClosing += new FormClosingEventHandler(this.FormRestructure_FormClosing);
		if (this.lstFields.SelectedNode == null)
		{
			this.lstFields_AfterSelect(null, null);
		}
		if (this.IsAddingNewField)
		{
			this.LayoutForNewField();
		}
		// Hooked only after the early return above, so the selection restore and the new-field
		// step never run for a form that is closing.
		this.Shown += new EventHandler(this.FormRestructure_Shown);
	}

	/// <summary>
	/// Restores the selection saved at the last close: the category named lastCategoryName,
	/// expanded, and within it the field named lastFieldName if found, else the category itself.
	/// With no saved name or no match the first root node is selected. An empty tree instead
	/// disables delete and the name, type and width editors.
	/// </summary>
	private void FormRestructure_Shown(object sender, EventArgs e)
	{
		if (this.lstFields.Nodes.Count > 0)
		{
			TreeNode treeNode = this.lstFields.Nodes[0];
			if (!string.IsNullOrEmpty(FormRestructure.lastCategoryName))
			{
				foreach (TreeNode treeNode2 in this.lstFields.Nodes)
				{
					if (treeNode2.Text == FormRestructure.lastCategoryName)
					{
						treeNode = treeNode2;
						treeNode2.Expand();
						if (!string.IsNullOrEmpty(FormRestructure.lastFieldName))
						{
							foreach (TreeNode treeNode3 in treeNode2.Nodes)
							{
								if (treeNode3.Text == FormRestructure.lastFieldName)
								{
									treeNode = treeNode3;
									break;
								}
							}
							break;
						}
						break;
					}
				}
			}
			if (treeNode != null)
			{
				this.lstFields.SelectedNode = treeNode;
			}
		}
		else
		{
			this.fitCommand.Enabled = false;
			this.txtName.Enabled = false;
			this.cmbDataType.Enabled = false;
			this.numWidth.Enabled = false;
		}
		// In the new-field mode, adds a NAMEn field to the current category through AddNewField
		// and then shows SelectedField in the editors.
		if (this.IsAddingNewField && this.SelectedField != null)
		{
			this.AddNewField();
			this.ShowField(this.SelectedField);
		}
	}

	/// <summary>
	/// Reduced layout for IsAddingNewField. Data entry, expression and value list are hidden, the
	/// default-value row moves up to the data-entry row, and Cancel, OK and Import are
	/// right-aligned to the default box with 6 pixel gaps before the form is refitted with a 12
	/// pixel margin. Selecting index 0 first leaves manual entry chosen.
	/// </summary>
	private void LayoutForNewField()
	{
		this.cmbDataEntry.SelectedIndex(0);
		this.lblDataEntry.Visible = (this.cmbDataEntry.Visible = false);
		this.lblExpression.Visible = (this.txtExpression.Visible = false);
		this.lblValueList.Visible = (this.lstLookup.Visible = false);
		this.lblDefault.Location = this.lblDataEntry.Location;
		this.txtDefault.Location = this.cmbDataEntry.Location;
		Rectangle bounds = this.txtDefault.Bounds;
		int num = bounds.Right - this.btnCancel.Width;
		this.btnCancel.Location = new Point(num, this.btnCancel.Location.Y);
		num = num - 6 - this.btnOK.Width;
		this.btnOK.Location = new Point(num, this.btnOK.Location.Y);
		num = num - 6 - this.btnImport.Width;
		this.btnImport.Location = new Point(num, this.btnImport.Location.Y);
		bounds = this.btnCancel.Bounds;
		num = bounds.Right + 12;
		bounds = this.btnCancel.Bounds;
		this.ClientSize = new Size(num, bounds.Bottom + 12);
	}

	/// <summary>
	/// Runs on every close, OK or Cancel. Saves the selected node's category and field names for
	/// the next opening, with a category selection clearing lastFieldName, and rebuilds the field
	/// nodes of the layer's wrapper either way.
	/// </summary>
	private void FormRestructure_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (this.lstFields.SelectedNode != null)
		{
			TreeNode selectedNode = this.lstFields.SelectedNode;
			if (selectedNode.Level == 0)
			{
				FormRestructure.lastCategoryName = selectedNode.Text;
				FormRestructure.lastFieldName = null;
			}
			else
			{
				FormRestructure.lastCategoryName = selectedNode.Parent.Text;
				FormRestructure.lastFieldName = selectedNode.Text;
			}
		}
		if (this.layer != null)
		{
			VectorLayerExtensions.GetOrCreateLayerWrapper(this.layer).RebuildFieldNodes();
		}
	}

	/// <summary>
	/// Switches all field editors together, including the units buttons, the expression controls
	/// and the value-list controls. ShowField passes false for built-in fields, and
	/// lstFields_AfterSelect does so when nothing is selected.
	/// </summary>
	private void SetEditingEnabled(bool enabled)
	{
		this.numWidth.Enabled = (this.labelWidth.Enabled = (this.lblDataType.Enabled = (this.cmbDataType.Enabled = (this.labelName.Enabled = (this.txtName.Enabled = enabled)))));
		this.lblName2.Enabled = (this.txtLongName.Enabled = (this.lblDesc.Enabled = (this.txtDesc.Enabled = (this.lblUnits.Enabled = (this.txtUnits.Enabled = (this.onePanelCommand.Enabled = (this.twoPanelCommand.Enabled = (this.lblDefault.Enabled = (this.txtDefault.Enabled = (this.lblCategory.Enabled = (this.cmbCategory.Enabled = enabled)))))))))));
		this.horizontalPanelsCommand.Enabled = (this.expressionToolbar.Enabled = (this.expressionEditor.Enabled = enabled));
		this.lblValueList.Enabled = (this.lookupToolbar.Enabled = (this.lstLookup.Enabled = enabled));
	}

	/// <summary>
	/// Switches between the category view and the field view. For a field, the width editor shows
	/// only for String types, and the decimal editor for Float, or Number with NewDecimal above 0,
	/// never for IsResults fields; a Number field with NewDecimal 2 shows decimals and hides width.
	/// Data entry is hidden in the new-field layout. In the category view field is null, and
	/// showDecimals stays false, so field is not read on the last line.
	/// </summary>
	private void ShowFieldControls(bool visible, LyrProp.TField field)
	{
		this.timeLabel.Visible = (this.txtCategory.Visible = !visible);
		if (visible)
		{
			// Re-runs the data-entry handler so the expression area or the value-list area matches
			// the combo's current text.
			this.cmbDataEntry_SelectedIndexChanged(null, null);
		}
		else
		{
			this.lblExpression.Visible = (this.expressionToolbar.Visible = (this.expressionEditor.Visible = false));
			this.lblValueList.Visible = (this.lookupToolbar.Visible = (this.lstLookup.Visible = false));
		}
		this.labelName.Visible = (this.txtName.Visible = (this.cmbDataType.Visible = (this.lblDataType.Visible = visible)));
		this.lblName2.Visible = (this.txtLongName.Visible = (this.lblDesc.Visible = (this.txtDesc.Visible = (this.lblUnits.Visible = (this.txtUnits.Visible = (this.unitsToolbar.Visible = (this.lblDefault.Visible = (this.txtDefault.Visible = (this.lblCategory.Visible = (this.cmbCategory.Visible = visible))))))))));
		this.lblDataEntry.Visible = (this.cmbDataEntry.Visible = (visible && !this.IsAddingNewField));
		bool showDecimals = false;
		if (visible)
		{
			if (field == null)
			{
				visible = false;
			}
			else if (field.NewType != TGIS_FieldType.String)
			{
				visible = false;
				if (field.NewType == TGIS_FieldType.Float)
				{
					showDecimals = true;
				}
				else if (field.NewType == TGIS_FieldType.Number && field.NewDecimal > 0)
				{
					showDecimals = true;
				}
			}
			this.UpdateUnitsEditor(field);
		}
		this.labelWidth.Visible = (this.numWidth.Visible = visible);
		this.lblDecimal.Visible = (this.numDecimal.Visible = (showDecimals && !field.IsResults));
	}

	/// <summary>
	/// Loads the editors for the new selection under isUpdating. A category node shows only the
	/// name box, disabled when its first field is built in. A field node runs ShowField, then the
	/// data-entry options, categories and lookups in that order, since LoadLookupsAndExpression
	/// reads the list's visibility and enablement left by the earlier steps. An empty tree or null
	/// arguments disable editing. Command states are refreshed in every case, even after an error.
	/// </summary>
	private void lstFields_AfterSelect(object sender, TreeViewEventArgs e)
	{
		try
		{
			this.isUpdating = true;
			if (this.lstFields.Nodes.Count != 0 && e != null && e.Node != null)
			{
				if (e.Node.Level == 0)
				{
					this.ShowFieldControls(false, null);
					this.txtCategory.Text = e.Node.Text;
					LyrProp.TField field;
					if (e.Node.Nodes.Count > 0)
					{
						field = (LyrProp.TField)e.Node.Nodes[0].Tag;
						// Only the first field of a category decides whether the category's name
						// can be edited.
						if (this.fieldConfig.HasField(field.Name))
						{
							this.txtCategory.Enabled = false;
						}
						else
						{
							this.txtCategory.Enabled = true;
						}
					}
				}
				else
				{
					LyrProp.TField field = e.Node.Tag as LyrProp.TField;
					this.ShowField(field);
					this.LoadDataEntryOptions(field);
					this.LoadCategories(e.Node.Parent.Text);
					this.LoadLookupsAndExpression(field);
				}
			}
			else
			{
				this.SetEditingEnabled(false);
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
		finally
		{
			this.UpdateCommandStates();
			this.isUpdating = false;
		}
	}

	/// <summary>
	/// Fills the value list for a field with DataEntryType 1 and shows its expression for
	/// DataEntryType 2, clearing the expression box otherwise. A built-in field that is not new
	/// keeps a visible list but locked, with all three lookup commands disabled.
	/// </summary>
	private void LoadLookupsAndExpression(LyrProp.TField field)
	{
		bool existingField = !field.IsNew && this.fieldConfig.HasField(field.Name);
		this.lstLookup.Items.Clear();
		if (field.DataEntryType == 1 && field.Lookups.Count > 0)
		{
			this.RefreshLookupList(field);
		}
		if (this.lstLookup.Visible && this.lstLookup.Enabled && existingField)
		{
			this.lookupToolbar.Enabled = (this.lstLookup.Enabled = false);
			this.clearSelectionCommand.Enabled = (this.selectAllCommand.Enabled = (this.gridCommand.Enabled = false));
		}
		if (field.DataEntryType == 2 && field.Expression != null)
		{
			FormReplace.SetRichText(this.txtExpression, field.Expression.Expression);
			return;
		}
		this.txtExpression.Text = string.Empty;
	}

	/// <summary>
	/// Rebuilds cmbDataEntry for one field. IsResults fields get only the flagSettingKey entry and
	/// are forced to DataEntryType 0. A built-in field with a value list gets manual and value
	/// list, locked on the list. Other built-in fields get manual plus expression, unless
	/// IsProtectedField, or under the SWMM engine one of two catalog captions, locks them on
	/// manual. User fields get all four entries, chosen by DataEntryType. A field whose expression
	/// kind is not Option0 has data entry and expression editing locked.
	/// </summary>
	private void LoadDataEntryOptions(LyrProp.TField field)
	{
		this.cmbDataEntry.items.Clear();
		this.cmbDataEntry.items.AddText(this.manualEntryText);
		bool existingField = !field.IsNew && this.fieldConfig.HasField(field.Name);
		if (field.IsResults)
		{
			this.cmbDataEntry.items.Clear();
			this.cmbDataEntry.items.AddText(this.flagSettingKey);
			this.cmbDataEntry.SelectedIndex(0);
			if (field.DataEntryType != 0)
			{
				field.DataEntryType = 0;
			}
			this.lblDataEntry.Enabled = (this.cmbDataEntry.Enabled = (this.horizontalPanelsCommand.Enabled = (this.expressionToolbar.Enabled = (this.expressionEditor.Enabled = false))));
			// For results fields the decimal editor shows for any stored type other than String,
			// overriding what ShowFieldControls decided.
			this.lblDecimal.Visible = (this.numDecimal.Visible = (field.FieldType != TGIS_FieldType.String));
			return;
		}
		if (existingField && field.DataEntryType == 1)
		{
			this.cmbDataEntry.items.AddText(this.valueListText);
			this.cmbDataEntry.SelectedIndex(field.DataEntryType);
			this.lblDataEntry.Enabled = (this.cmbDataEntry.Enabled = (this.horizontalPanelsCommand.Enabled = (this.expressionToolbar.Enabled = (this.expressionEditor.Enabled = false))));
			return;
		}
		bool locked = false;
		if (existingField)
		{
			if (locked = FormRestructure.IsProtectedField(this.layer.Name, field.Name))
			{
				this.cmbDataEntry.SelectedIndex(0);
			}
			else
			{
				this.cmbDataEntry.items.AddText(this.expressionText);
				if (field.DataEntryType == 2)
				{
					this.cmbDataEntry.SelectedIndex(1);
				}
				else
				{
					this.cmbDataEntry.SelectedIndex(0);
				}
				if (this.formMain.IsSwmmEngine())
				{
					int layerIndex = this.formMain.GetLayerNameIndex(this.layer.Name);
					// Compares LongName with the caption of entry 23 of GetSubcatchmentFields()
					// when the layer index is 0, or entry 28 of ConduitFields() when it is 5; a
					// match locks the combo.
					if (layerIndex == 0)
					{
						if (field.LongName == FieldCatalog.GetSubcatchmentFields()[23].CaptionText)
						{
							locked = true;
						}
					}
					else if (layerIndex == 5 && field.LongName == FieldCatalog.ConduitFields()[28].CaptionText)
					{
						locked = true;
					}
				}
			}
		}
		else
		{
			this.cmbDataEntry.items.AddText(this.valueListText);
			this.cmbDataEntry.items.AddText(this.expressionText);
			this.cmbDataEntry.items.AddText(this.flagSettingKey);
			this.cmbDataEntry.SelectedIndex(field.DataEntryType);
		}
		// locked can only become true in the built-in branch above, so user fields always keep the
		// data-entry combo enabled here.
		this.lblDataEntry.Enabled = (this.cmbDataEntry.Enabled = !locked);
		if (field.Expression != null && field.Expression.ExprType != LevelKind.Option0)
		{
			this.horizontalPanelsCommand.Enabled = (this.expressionToolbar.Enabled = (this.expressionEditor.Enabled = false));
			this.lblDataEntry.Enabled = (this.cmbDataEntry.Enabled = false);
			return;
		}
		// The expression button and editor are enabled only when the field's data entry is 2.
		this.horizontalPanelsCommand.Enabled = (this.expressionToolbar.Enabled = (this.expressionEditor.Enabled = (field.DataEntryType == 2)));
	}

	/// <summary>
	/// Copies a field into the editors. Built-in fields that are not new get every editor disabled,
	/// type included. Under the SWMM engine, for the layer named AppConstants.ObjectTypeNames[4]
	/// with an editable tree and a SWMM version number above 51006.0, the three seepage-loss fields
	/// show a catalog caption as description, the first two with the suffix for the project's unit
	/// system, the third with empty units. A width above numWidth's maximum of 300 is cut on the
	/// field itself, so 500 becomes 300.
	/// </summary>
	private void ShowField(LyrProp.TField field)
	{
		this.ShowFieldControls(true, field);
		bool existingField = !field.IsNew && this.fieldConfig.HasField(field.Name);
		this.txtName.Text = field.NewName;
		this.SetEditingEnabled(!existingField);
		this.SelectDataType(field);
		if (field.IsNew)
		{
			this.cmbDataType.Enabled = true;
			this.lblDataType.Enabled = true;
		}
		else
		{
			this.cmbDataType.Enabled = !existingField;
			this.lblDataType.Enabled = !existingField;
		}
		string text = field.Description;
		string units = field.Units;
		if (this.formMain.IsSwmmEngine() && this.formMain.gclass1_0 != null && this.formMain.GetProject() != null && this.lstFields.IsEditable && AppHelpers.EqualsIgnoreCaseTrimmed(this.layer.Name, AppConstants.ObjectTypeNames[4]) && SwmmVersions.GetNumber(this.formMain.gclass1_0.swmmVersion) > 51006.0)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, FieldCatalog.GetSeepageLossFields()[0].ShortName))
			{
				text = FieldCatalog.GetSeepageLossCaptions()[0] + FieldCatalog.GetSeepageLossFields()[0].Suffixes[(int)this.formMain.GetProject().UnitSystem];
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, FieldCatalog.GetSeepageLossFields()[1].ShortName))
			{
				text = FieldCatalog.GetSeepageLossCaptions()[1];
				text = string.Format(text, FieldCatalog.GetSeepageLossFields()[1].Suffixes[(int)this.formMain.GetProject().UnitSystem]);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, FieldCatalog.GetSeepageLossFields()[2].ShortName))
			{
				text = FieldCatalog.GetSeepageLossCaptions()[2];
				units = string.Empty;
			}
		}
		field.ClampFracDigits();
		this.numDecimal.Value = field.FracDigits;
		if (field.NewWidth > (int)this.numWidth.Maximum)
		{
			field.NewWidth = (int)this.numWidth.Maximum;
		}
		this.numWidth.Value = field.NewWidth;
		this.txtLongName.Text = field.LongName;
		this.txtDesc.Text = text;
		if (field.IsCurrency)
		{
			this.SelectCurrency(units);
		}
		else
		{
			this.txtUnits.Text = units;
		}
		this.txtDefault.Text = field.Default;
	}

	/// <summary>
	/// Selects the matching list item if there is one and otherwise writes the text in directly, so
	/// a code missing from the list is still shown.
	/// </summary>
	private void SelectCurrency(string currency)
	{
		this.cmbCurrencyUnits.SelectMatchingItem(currency);
		if (this.cmbCurrencyUnits.Text != currency)
		{
			this.cmbCurrencyUnits.Text = currency;
		}
	}

	/// <summary>
	/// Static test used by LoadDataEntryOptions. For layer types that IsValidLayerType accepts,
	/// Name is always protected; InletNode and OutletNode are also protected when
	/// IsLayerTypeExtended accepts the type; and Outlet is protected for layer index 0 under the
	/// SWMM engine. Names compare without case after trimming, and every other case returns false.
	/// </summary>
	internal static bool IsProtectedField(string layerName, string fieldName)
	{
		FormMain formMain = AppContext.MainForm;
		int layerIndex = formMain.GetLayerNameIndex(layerName);
		if (formMain.IsValidLayerType(layerIndex))
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
			{
				return true;
			}
			if (formMain.IsLayerTypeExtended(layerIndex))
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletNode"))
				{
					return true;
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutletNode"))
				{
					return true;
				}
			}
			else if (formMain.IsSwmmEngine() && layerIndex == 0 && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Outlet"))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Maps the pending type to a combo index: String 6 with EditInViewer or 5 without, Number 2
	/// with no decimals or 3 with some, Float 4 when IsCurrency or 3 otherwise, Date 1, Boolean 0,
	/// and any other type -1 for no selection. cmbDataType_SelectedIndexChanged performs the
	/// reverse mapping.
	/// </summary>
	private void SelectDataType(LyrProp.TField field)
	{
		if (field.NewType == TGIS_FieldType.String)
		{
			if (field.EditInViewer)
			{
				this.cmbDataType.SelectedIndex(6);
				return;
			}
			this.cmbDataType.SelectedIndex(5);
			return;
		}
		else if (field.NewType == TGIS_FieldType.Number)
		{
			if (field.NewDecimal == 0)
			{
				this.cmbDataType.SelectedIndex(2);
				return;
			}
			this.cmbDataType.SelectedIndex(3);
			return;
		}
		else if (field.NewType == TGIS_FieldType.Float)
		{
			if (field.IsCurrency)
			{
				this.cmbDataType.SelectedIndex(4);
				return;
			}
			this.cmbDataType.SelectedIndex(3);
			return;
		}
		else
		{
			if (field.NewType == TGIS_FieldType.Date)
			{
				this.cmbDataType.SelectedIndex(1);
				return;
			}
			if (field.NewType == TGIS_FieldType.Boolean)
			{
				this.cmbDataType.SelectedIndex(0);
				return;
			}
			this.cmbDataType.SelectedIndex(-1);
			return;
		}
	}

	/// <summary>
	/// Fills cmbCategory with the categories a user field may move to: every root node whose first
	/// field is not built in, empty categories included, in tree order. The items are replaced only
	/// when the combo's method_2() differs from the list count or any item text differs at the same
	/// position; then category is applied as the combo text.
	/// </summary>
	private void LoadCategories(string category)
	{
		bool flag = false;
		List<string> list = new List<string>();
		foreach (TreeNode treeNode in this.lstFields.Nodes)
		{
			if (treeNode.Nodes.Count > 0)
			{
				LyrProp.TField field = (LyrProp.TField)treeNode.Nodes[0].Tag;
				if (this.fieldConfig.HasField(field.Name))
				{
					continue;
				}
			}
			list.Add(treeNode.Text);
		}
		if (this.cmbCategory.items.method_2() != list.Count)
		{
			flag = true;
		}
		else
		{
			for (int i = 0; i < this.cmbCategory.items.method_2(); i++)
			{
				if (this.cmbCategory.items.method_10(i).GetText() != list[i])
				{
					flag = true;
					break;
				}
			}
		}
		if (flag)
		{
			this.cmbCategory.items.Clear();
			this.cmbCategory.items.AddTexts(list.ToArray());
		}
		this.cmbCategory.ApplyText(category);
	}

	/// <summary>
	/// True when the category's first field is in fieldConfig; a null or empty node counts as a
	/// user category. Only the first child is checked.
	/// </summary>
	private bool IsBuiltInCategory(TreeNode categoryNode)
	{
		if (categoryNode != null && categoryNode.Nodes.Count != 0)
		{
			LyrProp.TField field = categoryNode.Nodes[0].Tag as LyrProp.TField;
			return this.fieldConfig.HasField(field.Name);
		}
		return false;
	}

	/// <summary>
	/// Commits every pending edit in a fixed order: validate categories and fields, change types
	/// and delete removed fields, save if either changed the layer, add and rename fields, save
	/// again, then recompute changed expressions, restore pending names and store the order.
	/// ApplyTypeChanges must come before ApplyFieldChanges, because on non-PCSWMM layers it leaves
	/// each retyped field under a temporary name that the rename pass moves back. Layer errors
	/// collect in stringBuilder and go to the message buffer at the end.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		bool flag = false;
		StringBuilder stringBuilder = new StringBuilder();
		try
		{
			// While method_0() of the realtime run manager returns true, the manager's help is
			// shown and nothing is committed.
			if (this.formMain.GetRealtimeRunManager().method_0())
			{
				this.formMain.GetRealtimeRunManager().ShowHelp();
				return;
			}
			this.fieldConfig.ResetCache();
			List<TreeNode> list = new List<TreeNode>();
			// These three lists are shared by both validations: ValidateCategories seeds the long
			// names of built-in fields and collects changed built-in expressions, ValidateFields
			// adds user long names and changed user expressions, and list gathers user field nodes
			// in tree order for every later step.
			Dictionary<string, int> longNames = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			List<LyrProp.TField> list2 = new List<LyrProp.TField>();
			if (!this.ValidateCategories(list, longNames, list2))
			{
				return;
			}
			if (!this.ValidateFields(list, longNames, list2))
			{
				return;
			}
			if (this.ApplyTypeChanges(list, stringBuilder))
			{
				flag = true;
			}
			if (this.DeleteRemovedFields(stringBuilder))
			{
				flag = true;
			}
			// flag2 remembers whether any pass changed the layer, since flag is reused for the add
			// and rename pass. On PCSWMM layers each of the three passes requests its own refresh
			// and returns false, so there flag2 stays false and neither save nor the refresh block
			// below runs.
			bool flag2 = flag;
			if (flag)
			{
				ProjectFile.SaveLayerSafely(this.layer);
			}
			flag = false;
			if (this.ApplyFieldChanges(list, stringBuilder))
			{
				flag = true;
			}
			if (flag)
			{
				flag2 = true;
				ProjectFile.SaveLayerSafely(this.layer);
			}
			FormMain.ResetMessageBuffer();
			// Runs after ApplyFieldChanges has added new fields and set field.Name to the new
			// names, because the results are written by field.Name.
			this.ApplyExpressions(list2);
			this.RestorePendingNames(list);
			// Stores the order using the names as they stand after RestorePendingNames.
			this.SaveOrder(list);
			// The view state is dropped only when the structure changed; the layer's properties
			// are saved on every run that gets this far.
			if (flag2)
			{
				if (this.formMain.gclass1_0 != null)
				{
					this.formMain.gclass1_0.RequestRefresh();
				}
				else if (this.formMain.radarDataManager != null)
				{
					this.formMain.radarDataManager.RequestProjectRefresh();
				}
				this.formMain.GIStable.RemoveViewState(this.layer.Name);
			}
			PcswmmVectorLayer vectorLayer = this.layer as PcswmmVectorLayer;
			if (vectorLayer != null)
			{
				this.formMain.gclass1_0.SaveLayerProperties(vectorLayer);
				vectorLayer.ClearCaches();
			}
			else
			{
				ProjectFile.SaveLayerProperties(this.layer, true);
			}
			this.Close();
			this.formMain.RefreshAttributesAsync();
			this.formMain.RefreshStableView();
		}
		catch (Exception e2)
		{
			// An exception after partial changes is reported through the message buffer rather
			// than a dialog, together with any errors logged before it.
			stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(e2));
		}
		finally
		{
			// Runs even when a validation step returned early, resetting the model page for this
			// layer type under the SWMM engine with an editable tree. A return from the try block
			// skips the message flush below.
			if (this.formMain.IsSwmmEngine() && this.lstFields.IsEditable)
			{
				int layerTypeIndex = this.formMain.GetLayerTypeIndex(this.layer);
				this.formMain.ModelBridge.ResetPage(layerTypeIndex);
			}
		}
		if (stringBuilder.Length > 0)
		{
			FormMain.AppendMessage(stringBuilder.ToString());
		}
		FormMain.FlushMessages("");
	}

	/// <summary>
	/// Writes the committed field names, in tree order, into fieldConfig.fieldOrder, then rebuilds
	/// its categories from the root node names in their current order.
	/// </summary>
	private void SaveOrder(List<TreeNode> fieldNodes)
	{
		this.fieldConfig.fieldOrder.Clear();
		for (int i = 0; i < fieldNodes.Count; i++)
		{
			LyrProp.TField field = fieldNodes[i].Tag as LyrProp.TField;
			this.fieldConfig.fieldOrder.Add(field.Name);
		}
		List<string> list = new List<string>();
		for (int j = 0; j < this.lstFields.Nodes.Count; j++)
		{
			list.Add(this.lstFields.Nodes[j].Text);
		}
		this.fieldConfig.RebuildCategories(list);
	}

	/// <summary>
	/// For each layer field whose NewName is set and differs from its Name, finds the first tree
	/// field whose Name equals that NewName, gives it the layer's Name back and clears the pending
	/// rename by setting the layer's NewName to Name.
	/// </summary>
	private void RestorePendingNames(List<TreeNode> fieldNodes)
	{
		int i = 0;
		while (i < this.layer.Fields.Count)
		{
			TGIS_FieldInfo fieldInfo = this.layer.FieldInfo(i);
			if (fieldInfo.NewName != null && !(fieldInfo.NewName == fieldInfo.Name))
			{
				int j = 0;
				while (j < fieldNodes.Count)
				{
					LyrProp.TField field = (LyrProp.TField)fieldNodes[j].Tag;
					if (!(field.Name != fieldInfo.NewName))
					{
						field.Name = fieldInfo.Name;
						fieldInfo.NewName = fieldInfo.Name;
						break;
					}
					j++;
				}
			}
			i++;
		}
	}

	/// <summary>
	/// Recomputes stored values for fields whose expressions changed; an empty list does nothing.
	/// All expressions are compiled together first. Then, per field, CollectFieldFlags fills a bool
	/// list and an int list, BuildResults evaluates the field's expression cache over every shape
	/// id in the layer, and ApplyToLayer writes the results back under field.Name.
	/// </summary>
	private void ApplyExpressions(List<LyrProp.TField> fields)
	{
		if (fields.Count > 0)
		{
			List<bool> list = new List<bool>();
			List<int> list2 = new List<int>();
			List<long> allShapes = AppHelpers.GetAllShapeIds(this.layer);
			WeightFunction.UseSelection = false;
			LayerFieldConfig.CompileExpressions(fields);
			for (int i = 0; i < fields.Count; i++)
			{
				LyrProp.TField field = fields[i];
				list.Clear();
				list2.Clear();
				FormReplace.CollectFieldFlags(this.layer, field.Name, list, list2);
				int num;
				FormReplace.ApplyToLayer(FormReplace.BuildResults(list2, list, this.layer, allShapes, field.Name, field.expressionCache, out num), list, list2, this.layer, field.Name, null);
			}
		}
	}

	/// <summary>
	/// Second pass over user fields; fieldConfig's fields are cleared and each user field is added
	/// back. A new field is added to the layer and its stored values set from the pending ones. A
	/// field of unchanged type is renamed when its name differs ignoring case or its width or
	/// decimals differ, so depth to Depth alone does nothing while a width change from 20 to 30
	/// does. On PCSWMM layers a change requests a refresh and returns false.
	/// </summary>
	private bool ApplyFieldChanges(List<TreeNode> fieldNodes, StringBuilder errors)
	{
		bool flag = false;
		bool isPcswmmLayer = this.layer is PcswmmVectorLayer;
		this.fieldConfig.ClearFields();
		for (int i = 0; i < fieldNodes.Count; i++)
		{
			LyrProp.TField field = fieldNodes[i].Tag as LyrProp.TField;
			if (field.IsNew)
			{
				this.layer.AddField(field.NewName, field.NewType, field.NewWidth, field.NewDecimal);
				flag = true;
				field.IsNew = false;
				field.Name = field.NewName;
				field.FieldType = field.NewType;
				field.Width = field.NewWidth;
				field.Decimal = field.NewDecimal;
			}
			else if (field.NewType == field.FieldType && (field.Name.ToUpper() != field.NewName.ToUpper() || field.Width != field.NewWidth || field.Decimal != field.NewDecimal) && this.RenameField(field, errors))
			{
				flag = true;
			}
			this.fieldConfig.AddFieldIfMissing(field);
		}
		if (flag && isPcswmmLayer)
		{
			this.formMain.gclass1_0.RequestRefresh();
			flag = false;
		}
		return flag;
	}

	/// <summary>
	/// Asks about each queued field until the user picks Yes to all, after which the rest are
	/// deleted without asking. No skips that field, and Cancel stops the loop while keeping
	/// deletions already made. A field is looked up first by Name, then by NewName; a field
	/// matching neither is passed over silently. On PCSWMM layers a deletion requests a refresh and
	/// the method returns false.
	/// </summary>
	private bool DeleteRemovedFields(StringBuilder errors)
	{
		bool flag = false;
		bool isPcswmmLayer = this.layer is PcswmmVectorLayer;
		bool flag3 = false;
		bool flag4 = false;
		for (int i = 0; i < this.deletedFields.Count; i++)
		{
			if (!flag3)
			{
				DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1171"), this.deletedFields[i].ToString()), MessageButtons.const_6, System.Windows.Forms.MessageBoxIcon.Question);
				if (dlgResult == DlgResult.No)
				{
					continue;
				}
				if (dlgResult == DlgResult.Cancel)
				{
					flag4 = true;
				}
				else if (dlgResult == DlgResult.Yes2All)
				{
					flag3 = true;
				}
				if (flag4)
				{
					break;
				}
			}
			if (this.layer.FindField(this.deletedFields[i].Name) >= 0)
			{
				this.DeleteField(this.layer, this.deletedFields[i].Name, errors);
				flag = true;
			}
			else if (this.layer.FindField(this.deletedFields[i].NewName) >= 0)
			{
				this.DeleteField(this.layer, this.deletedFields[i].NewName, errors);
				flag = true;
			}
		}
		if (flag && isPcswmmLayer)
		{
			this.formMain.gclass1_0.RequestRefresh();
			flag = false;
		}
		return flag;
	}

	/// <summary>
	/// Renames by the stored Name and, on PCSWMM layers, also writes the new name into the layer's
	/// FieldInfo. The TField takes its pending values even when the layer call throws, with the
	/// failure logged to errors, and the result is true only when the layer call succeeded. A Name
	/// not found in the layer leaves the field untouched and returns false.
	/// </summary>
	private bool RenameField(LyrProp.TField field, StringBuilder errors)
	{
		bool result = false;
		int fieldIndex = this.layer.FindFieldInternal(field.Name);
		if (fieldIndex >= 0)
		{
			try
			{
				this.layer.RenameField(field.Name, field.NewName, field.NewWidth, field.NewDecimal);
				if (this.layer is PcswmmVectorLayer)
				{
					this.layer.FieldInfo(fieldIndex).Name = field.NewName;
				}
				result = true;
			}
			catch
			{
				errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1172"), field.Name, field.NewName));
			}
			field.Name = field.NewName;
			field.FieldType = field.NewType;
			field.Width = field.NewWidth;
			field.Decimal = field.NewDecimal;
		}
		return result;
	}

	/// <summary>
	/// Changes a type by copying: CopyToTemporaryField adds a FldN field of the new type and copies
	/// each shape's value, the old field is deleted and FieldType becomes NewType. On PCSWMM layers
	/// FldN is renamed back at once; on others it keeps that Name until ApplyFieldChanges sees
	/// equal types and differing names. Depth changed from String to Float thus becomes Fld1, then
	/// Depth again. New fields are skipped here because ApplyFieldChanges adds them already with
	/// their new type.
	/// </summary>
	private bool ApplyTypeChanges(List<TreeNode> fieldNodes, StringBuilder errors)
	{
		bool result = false;
		bool isPcswmmLayer = this.layer is PcswmmVectorLayer;
		for (int i = 0; i < fieldNodes.Count; i++)
		{
			LyrProp.TField field = fieldNodes[i].Tag as LyrProp.TField;
			if (!field.IsNew && field.NewType != field.FieldType)
			{
				string oldName = field.Name;
				this.CopyToTemporaryField(this.layer, field);
				this.DeleteField(this.layer, oldName, errors);
				field.FieldType = field.NewType;
				if (isPcswmmLayer)
				{
					this.RenameField(field, errors);
				}
				result = true;
			}
		}
		if (result && isPcswmmLayer)
		{
			this.formMain.gclass1_0.RequestRefresh();
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Walks every category. Built-in categories skip the name check. Built-in fields are never
	/// added to fieldNodes, so they are not renamed, retyped, reordered or deleted. Only
	/// FracDigits, DataEntryType and Expression are copied onto the copy from
	/// GetFieldFromDictionary. User fields, in any category, take the trimmed category name and
	/// are collected in tree order.
	/// </summary>
	private bool ValidateCategories(List<TreeNode> fieldNodes, Dictionary<string, int> longNames, List<LyrProp.TField> changedExpressions)
	{
		string text = null;
		foreach (TreeNode treeNode in this.lstFields.Nodes)
		{
			bool isBuiltIn = this.IsBuiltInCategory(treeNode);
			// text keeps the current category's name for its user fields below.
			text = treeNode.Text.Trim();
			if (!isBuiltIn)
			{
				if (string.IsNullOrEmpty(text))
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5043"), System.Windows.Forms.MessageBoxIcon.Hand);
					this.lstFields.SelectedNode = treeNode;
					this.txtCategory.Focus();
					return false;
				}
			}
			foreach (TreeNode treeNode2 in treeNode.Nodes)
			{
				LyrProp.TField field = treeNode2.Tag as LyrProp.TField;
				// Each field is decided by itself: a built-in category (such as Other) also holds
				// the fields the user adds to it.
				if (this.fieldConfig.HasField(field.Name))
				{
					LyrProp.TField field2 = this.fieldConfig.GetFieldFromDictionary(field.Name);
					if (field2 != null)
					{
						field2.FracDigits = field.FracDigits;
						field2.DataEntryType = field.DataEntryType;
						if (field2.DataEntryType == 2)
						{
							if (field.Expression == null || string.IsNullOrEmpty(field.Expression.Expression))
							{
								FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(this.lblExpression.Text)), System.Windows.Forms.MessageBoxIcon.Hand);
								this.lstFields.SelectedNode = treeNode2;
								treeNode2.EnsureVisible();
								this.expressionToolbar.Focus();
								return false;
							}
							// Only a changed expression is queued for recomputation; the same
							// expression text is still assigned but not queued.
							if (field2.Expression == null || field2.Expression.Expression != field.Expression.Expression)
							{
								changedExpressions.Add(field2);
							}
							field2.Expression = field.Expression;
						}
					}
					// Built-in long names are seeded so ValidateFields rejects a user field using
					// one of them; the stored value 0 is never read.
					if (!string.IsNullOrEmpty(field.LongName) && !longNames.ContainsKey(field.LongName))
					{
						longNames.Add(field.LongName, 0);
					}
				}
				else
				{
					field.Category = text;
					fieldNodes.Add(treeNode2);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Checks user fields in tree order and stops at the first failure, selecting that node and
	/// focusing the editor concerned. The pending name is trimmed in place and must be non-empty,
	/// hold no space or hyphen after its first character, not be GIS_Area, GIS_Length or a built-in
	/// name, appear once ignoring case, and meet the new-name, project-list and shapefile-length
	/// rules below. Long names must be unique across all fields, and value lists, expressions and
	/// currency units must be valid.
	/// </summary>
	private bool ValidateFields(List<TreeNode> fieldNodes, Dictionary<string, int> longNames, List<LyrProp.TField> changedExpressions)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		Dictionary<string, string> dictionary2 = this.formMain.MapPanel.method_211();
		bool isShapefile = this.layer is TGIS_LayerSHP;
		for (int i = 0; i < fieldNodes.Count; i++)
		{
			TreeNode treeNode = fieldNodes[i];
			LyrProp.TField field = treeNode.Tag as LyrProp.TField;
			if (field.NewName != null)
			{
				field.NewName = field.NewName.Trim();
			}
			string text = field.NewName;
			if (string.IsNullOrEmpty(text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1165"), System.Windows.Forms.MessageBoxIcon.Hand);
				this.lstFields.SelectedNode = treeNode;
				treeNode.EnsureVisible();
				this.txtName.Focus();
				return false;
			}
			// The name was trimmed above, so a space found here lies inside the name.
			if (text.IndexOf(' ') > 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1166"), System.Windows.Forms.MessageBoxIcon.Hand);
				this.lstFields.SelectedNode = treeNode;
				treeNode.EnsureVisible();
				this.txtName.Focus();
				return false;
			}
			if (text.IndexOf('-') > 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("10584"), System.Windows.Forms.MessageBoxIcon.Hand);
				this.lstFields.SelectedNode = treeNode;
				treeNode.EnsureVisible();
				this.txtName.Focus();
				return false;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "GIS_Area") || AppHelpers.EqualsIgnoreCaseTrimmed(text, "GIS_Length"))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7788"), text), System.Windows.Forms.MessageBoxIcon.Hand);
				this.lstFields.SelectedNode = treeNode;
				treeNode.EnsureVisible();
				this.txtName.Focus();
				return false;
			}
			// Built-in names stay reserved, so a user field can neither take nor be renamed to
			// one.
			if (this.fieldConfig.HasField(text))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7788"), text), System.Windows.Forms.MessageBoxIcon.Hand);
				this.lstFields.SelectedNode = treeNode;
				treeNode.EnsureVisible();
				this.txtName.Focus();
				return false;
			}
			if (!string.IsNullOrEmpty(field.LongName))
			{
				if (longNames.ContainsKey(field.LongName))
				{
					FormMessage.ShowTextWithIcon(field.LongName + Localizer2.GetLocalizedString("122"), System.Windows.Forms.MessageBoxIcon.Hand);
					this.lstFields.SelectedNode = treeNode;
					treeNode.EnsureVisible();
					this.txtLongName.Focus();
					return false;
				}
				longNames.Add(field.LongName, i);
			}
			if (dictionary.ContainsKey(text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1168"), System.Windows.Forms.MessageBoxIcon.Hand);
				this.lstFields.SelectedNode = treeNode;
				treeNode.EnsureVisible();
				this.txtName.Focus();
				return false;
			}
			// Only new fields are checked against the keys of method_211()'s map, and only when
			// the tree is editable or selectable.
			if (field.IsNew && (this.lstFields.IsEditable || this.lstFields.IsSelectable) && dictionary2.ContainsKey(text))
			{
				string message = ModelConstants.ToLegacyTitle(string.Format(Localizer2.GetLocalizedString("1169"), text), false);
				FormMessage.ShowTextWithIcon(message, System.Windows.Forms.MessageBoxIcon.Hand);
				this.lstFields.SelectedNode = treeNode;
				treeNode.EnsureVisible();
				this.txtName.Focus();
				return false;
			}
			// Under the SWMM engine with an editable tree, names in the project's list 27 are
			// refused as well.
			if (this.formMain.IsSwmmEngine() && this.lstFields.IsEditable && this.formMain.GetProject().Lists[27].ContainsKey(text))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7788"), text), System.Windows.Forms.MessageBoxIcon.Hand);
				this.lstFields.SelectedNode = treeNode;
				treeNode.EnsureVisible();
				this.txtName.Focus();
				return false;
			}
			// CatchmentArea, with 13 characters, is refused here, and the message carries both the
			// name and its length.
			if (isShapefile && text.Length > 10)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1170"), text, text.Length), System.Windows.Forms.MessageBoxIcon.Hand);
				this.lstFields.SelectedNode = treeNode;
				treeNode.EnsureVisible();
				this.txtName.Focus();
				return false;
			}
			if (field.DataEntryType == 1)
			{
				if (field.Lookups.Count == 0)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4830"), AppHelpers.StripUnitSuffix(this.lblValueList.Text)), System.Windows.Forms.MessageBoxIcon.Hand);
					this.lstFields.SelectedNode = treeNode;
					treeNode.EnsureVisible();
					this.lstLookup.Focus();
					return false;
				}
				for (int j = 0; j < field.Lookups.Count; j++)
				{
					string text2;
					if (!field.ValidateValue(field.Lookups[j], out text2))
					{
						FormMessage.ShowTextWithIcon(text2, System.Windows.Forms.MessageBoxIcon.Hand);
						this.lstFields.SelectedNode = treeNode;
						treeNode.EnsureVisible();
						this.lstLookup.Focus();
						return false;
					}
				}
			}
			else if (field.DataEntryType == 2)
			{
				if (field.Expression == null || string.IsNullOrEmpty(field.Expression.Expression))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1719"), AppHelpers.StripUnitSuffix(this.lblExpression.Text)), System.Windows.Forms.MessageBoxIcon.Hand);
					this.lstFields.SelectedNode = treeNode;
					treeNode.EnsureVisible();
					this.expressionToolbar.Focus();
					return false;
				}
				// A user expression is queued when fieldConfig's list has no field of that name or
				// that field holds a different expression.
				LyrProp.TField field2 = this.fieldConfig.FindListField(field.Name);
				if (field2 != null)
				{
					if (field2.Expression == null || field2.Expression.Expression != field.Expression.Expression)
					{
						changedExpressions.Add(field);
					}
				}
				else
				{
					changedExpressions.Add(field);
				}
			}
			if (field.IsCurrency)
			{
				if (string.IsNullOrEmpty(field.Units))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("10851"), field.NewName), System.Windows.Forms.MessageBoxIcon.Hand);
					this.lstFields.SelectedNode = treeNode;
					treeNode.EnsureVisible();
					this.cmbCurrencyUnits.Focus();
					return false;
				}
				if (!AppConstants.CurrencyCultures().ContainsKey(field.Units))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("10851"), field.NewName), System.Windows.Forms.MessageBoxIcon.Hand);
					this.lstFields.SelectedNode = treeNode;
					treeNode.EnsureVisible();
					this.cmbCurrencyUnits.Focus();
					return false;
				}
			}
			// A name is recorded only after all its checks pass, so the duplicate check compares
			// each name only with the fields before it.
			dictionary.Add(text, i);
		}
		return true;
	}

	/// <summary>
	/// Moves the field aside. Name takes a fresh Fld name and NewName keeps the name to end up with.
	/// A field of the new type and size is then added and filled shape by shape.
	/// </summary>
	private void CopyToTemporaryField(TGIS_LayerVector vectorLayer, LyrProp.TField field)
	{
		string oldName = field.Name;
		field.Name = this.GetUniqueFieldName(vectorLayer);
		vectorLayer.AddField(field.Name, field.NewType, field.NewWidth, field.NewDecimal);
		List<long> allShapes = AppHelpers.GetAllShapeIds(vectorLayer);
		for (int i = 0; i < allShapes.Count; i++)
		{
			// A shape whose value cannot be read or set is skipped without a message, leaving its
			// new field as AddField created it.
			try
			{
				TGIS_Shape shape = vectorLayer.GetShape(allShapes[i]).MakeEditable();
				object value = shape.GetField(oldName);
				shape.SetField(field.Name, value);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Returns the first of Fld1, Fld2 and so on not used as the Name or NewName of any layer
	/// field, ignoring case; with Fld1 and FLD2 present the result is Fld3.
	/// </summary>
	private string GetUniqueFieldName(TGIS_LayerVector vectorLayer)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		int i = 0;
		while (i < vectorLayer.Fields.Count)
		{
			TGIS_FieldInfo fieldInfo = vectorLayer.FieldInfo(i);
			if (!dictionary.ContainsKey(fieldInfo.Name))
			{
				dictionary.Add(fieldInfo.Name, i);
			}
			if (!dictionary.ContainsKey(fieldInfo.NewName))
			{
				dictionary.Add(fieldInfo.NewName, i);
			}
			i++;
		}
		i = 1;
		string text = "Fld" + i.ToString();
		while (dictionary.ContainsKey(text))
		{
			i++;
			text = "Fld" + i.ToString();
		}
		return text;
	}

	/// <summary>
	/// PCSWMM layers hide the field instead of deleting it. A failure adds a localized line naming
	/// the field to errors instead of throwing, so the OK sequence goes on.
	/// </summary>
	private void DeleteField(TGIS_LayerVector vectorLayer, string fieldName, StringBuilder errors)
	{
		try
		{
			PcswmmVectorLayer pcswmmLayer = vectorLayer as PcswmmVectorLayer;
			if (pcswmmLayer != null)
			{
				pcswmmLayer.HideField(fieldName);
			}
			else
			{
				vectorLayer.DeleteField(fieldName);
			}
		}
		catch
		{
			errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1173"), fieldName));
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		this.Close();
	}

	/// <summary>
	/// Returns NAME1, NAME2 and so on, the first not used as a NewName anywhere in the tree. Unlike
	/// GetUniqueFieldName it checks the tree, not the layer.
	/// </summary>
	private string GetNewFieldName()
	{
		string text = "NAME";
		int i = 1;
		string candidate = text + i.ToString();
		while (this.FieldNameExists(candidate))
		{
			i++;
			candidate = text + i.ToString();
		}
		return candidate;
	}

	/// <summary>
	/// Writes the chosen type into the selected field's pending values, then updates the width,
	/// decimal and units editors and fills empty currency units from the combo. Outside isUpdating,
	/// the default value and lookups are checked against the new type; if the user cancels, NewType
	/// is set back and the combo reselected under isUpdating, so the re-entered handler skips this
	/// check.
	/// </summary>
	private void cmbDataType_SelectedIndexChanged(object sender, EventArgs e)
	{
		TGIS_FieldType previousType;
		TreeNode selectedNode = this.lstFields.SelectedNode;
		if (selectedNode != null && selectedNode.Level == 1)
		{
			LyrProp.TField field = selectedNode.Tag as LyrProp.TField;
			previousType = field.NewType;
			// IsCurrency is set from the index before the type branches, so choosing any index
			// other than 4 clears it.
			field.IsCurrency = (this.cmbDataType.SelectedIndex() == 4);
			if (this.cmbDataType.SelectedIndex() == 6)
			{
				field.NewType = TGIS_FieldType.String;
				field.EditInViewer = true;
			}
			else if (this.cmbDataType.SelectedIndex() == 5)
			{
				field.NewType = TGIS_FieldType.String;
				field.EditInViewer = false;
			}
			else if (this.cmbDataType.SelectedIndex() == 2)
			{
				// Index 2 on a field that is already Number returns here, before the editors are
				// updated or OK is enabled.
				if (field.NewType == TGIS_FieldType.Number)
				{
					return;
				}
				field.NewType = TGIS_FieldType.Number;
				field.NewDecimal = 0;
				field.NewWidth = 64;
			}
			else if (this.cmbDataType.SelectedIndex() == 3 || this.cmbDataType.SelectedIndex() == 4)
			{
				field.NewType = TGIS_FieldType.Float;
				// A Float needs a width of at least 20, so a field of width 10 becomes 20 while 30
				// is kept.
				if (field.NewWidth < 20)
				{
					field.NewWidth = 20;
				}
			}
			else if (this.cmbDataType.SelectedIndex() == 1)
			{
				field.NewType = TGIS_FieldType.Date;
			}
			else if (this.cmbDataType.SelectedIndex() == 0)
			{
				field.NewType = TGIS_FieldType.Boolean;
			}
			// Width shows only for String types and decimals only for Float, unlike
			// ShowFieldControls, which also shows decimals for Number fields with decimals.
			this.numWidth.Visible = (field.NewType == TGIS_FieldType.String);
			this.labelWidth.Visible = this.numWidth.Visible;
			this.lblDecimal.Visible = (this.numDecimal.Visible = (field.NewType == TGIS_FieldType.Float && !field.IsResults));
			this.UpdateUnitsEditor(field);
			// A field just switched to currency takes the combo's current code, so the units check
			// on OK does not fail on an empty value.
			if (field.IsCurrency && string.IsNullOrEmpty(field.Units))
			{
				field.Units = this.cmbCurrencyUnits.Text;
			}
			if (!this.isUpdating)
			{
				this.btnOK.Enabled = true;
				bool flag;
				this.ValidateDefaults(field, out flag);
				if (flag)
				{
					field.NewType = previousType;
					this.isUpdating = true;
					this.SelectDataType(field);
					this.isUpdating = false;
				}
				this.UpdateCommandStates();
			}
		}
	}

	/// <summary>
	/// Currency fields edit units in cmbCurrencyUnits; all other fields, and a null field, use
	/// txtUnits with the squared and cubed buttons.
	/// </summary>
	private void UpdateUnitsEditor(LyrProp.TField field)
	{
		if (field != null && field.IsCurrency)
		{
			this.cmbCurrencyUnits.Visible = true;
			this.txtUnits.Visible = false;
			this.unitsToolbar.Visible = false;
			return;
		}
		this.cmbCurrencyUnits.Visible = false;
		this.txtUnits.Visible = true;
		this.unitsToolbar.Visible = true;
	}

	/// <summary>
	/// Checks the default box's text and, for value-list fields not of Boolean type, each lookup
	/// against the field's current type, gathering every message into one dialog. cancelled becomes
	/// true only when that dialog returns Cancel; a null field or no messages leave it false.
	/// </summary>
	private void ValidateDefaults(LyrProp.TField field, out bool cancelled)
	{
		cancelled = false;
		StringBuilder stringBuilder = new StringBuilder();
		if (field == null)
		{
			return;
		}
		string text;
		if (!string.IsNullOrEmpty(this.txtDefault.Text))
		{
			if (field.NewType == TGIS_FieldType.String)
			{
				if (!string.IsNullOrEmpty(this.txtDefault.Text) && !field.ValidateValue(this.txtDefault.Text, out text))
				{
					stringBuilder.AppendLine(text);
				}
			}
			else if (!field.ValidateValue(this.txtDefault.Text, out text))
			{
				stringBuilder.AppendLine(text);
			}
		}
		if (field.DataEntryType == 1 && field.Lookups != null && field.Lookups.Count > 0 && field.NewType != TGIS_FieldType.Boolean)
		{
			for (int i = 0; i < field.Lookups.Count; i++)
			{
				if (!field.ValidateValue(field.Lookups[i], out text))
				{
					stringBuilder.AppendLine(text);
				}
			}
		}
		if (stringBuilder.Length > 0 && FormMessage.ShowTextWithKindAndIcon(stringBuilder.ToString(), MessageButtons.const_1, System.Windows.Forms.MessageBoxIcon.Hand) == DlgResult.Cancel)
		{
			cancelled = true;
		}
	}

	/// <summary>
	/// Applies to any field node, built-in fields included, since only a null field stops it. For
	/// Number fields the value also becomes NewDecimal, changing the structure; for all fields it
	/// sets FracDigits, and OK is enabled only when FracDigits actually changed.
	/// </summary>
	private void numDecimal_ValueChanged(object sender, EventArgs e)
	{
		if (this.isUpdating)
		{
			return;
		}
		LyrProp.TField field;
		this.TryGetEditableField(out field);
		if (field != null)
		{
			int decimals = (int)this.numDecimal.Value;
			if (field.NewType == TGIS_FieldType.Number)
			{
				field.NewDecimal = decimals;
			}
			if (decimals != field.FracDigits)
			{
				field.FracDigits = decimals;
				this.btnOK.Enabled = true;
			}
		}
	}

	/// <summary>
	/// Stores a new pending width for user fields and revalidates the default and lookups. On
	/// Cancel the old width goes back on the field and into the spinner, under isUpdating so the
	/// spinner's change does not run this handler again.
	/// </summary>
	private void numWidth_ValueChanged(object sender, EventArgs e)
	{
		if (this.isUpdating)
		{
			return;
		}
		LyrProp.TField field;
		if (!this.TryGetEditableField(out field))
		{
			return;
		}
		int width = (int)this.numWidth.Value;
		if (width != field.NewWidth)
		{
			int newWidth = field.NewWidth;
			field.NewWidth = width;
			this.btnOK.Enabled = true;
			bool flag;
			this.ValidateDefaults(field, out flag);
			if (flag)
			{
				field.NewWidth = newWidth;
				this.isUpdating = true;
				this.numWidth.Value = newWidth;
				this.isUpdating = false;
			}
		}
	}

	private void btnImport_MouseEnter(object sender, EventArgs e)
	{
		System.Windows.Forms.ToolTip toolTip = new System.Windows.Forms.ToolTip();
		toolTip.SetToolTip((Control)sender, Localizer2.GetLocalizedString("1174"));
	}

	/// <summary>
	/// Adds the fields checked in FormImportStructure as new fields, each under the node
	/// GetCategoryNode returns for its Category. On shapefiles names are cut to 10 characters
	/// first, and a field whose NewName already exists in the tree is dropped without a message.
	/// </summary>
	private void btnImport_Click(object sender, EventArgs e)
	{
		FormImportStructure formImportStructure = new FormImportStructure(this.formMain);
		try
		{
			if (formImportStructure.ShowDialog() == DialogResult.OK)
			{
				List<LyrProp.TField> importedFields = formImportStructure.checkedFields;
				if (importedFields != null && importedFields.Count > 0)
				{
					this.TruncateShapefileNames(importedFields);
					for (int i = 0; i < importedFields.Count; i++)
					{
						LyrProp.TField field = importedFields[i];
						field.IsNew = true;
						if (!this.FieldNameExists(field.NewName))
						{
							TreeNode categoryNode = this.lstFields.GetCategoryNode(field.Category);
							TreeNode treeNode2 = new TreeNode
							{
								Tag = field,
								Text = field.ToString()
							};
							categoryNode.Nodes.Add(treeNode2);
							this.btnOK.Enabled = true;
						}
					}
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
		finally
		{
			formImportStructure.Dispose();
		}
	}

	/// <summary>
	/// On shapefile layers shortens names over 10 characters to their first 10, keeping the full
	/// name as LongName if that is empty, else as Description if that is empty. CatchmentArea
	/// becomes CatchmentA with CatchmentArea as its long name.
	/// </summary>
	private void TruncateShapefileNames(List<LyrProp.TField> fields)
	{
		if (this.layer is TGIS_LayerSHP)
		{
			for (int i = 0; i < fields.Count; i++)
			{
				LyrProp.TField field = fields[i];
				if (field.NewName.Length > 10)
				{
					if (string.IsNullOrEmpty(field.LongName))
					{
						field.LongName = field.NewName;
					}
					else if (string.IsNullOrEmpty(field.Description))
					{
						field.Description = field.NewName;
					}
					field.NewName = field.NewName.Substring(0, 10);
				}
			}
		}
	}

	/// <summary>
	/// Compares against every field node's NewName, ignoring case and surrounding spaces.
	/// </summary>
	private bool FieldNameExists(string name)
	{
		foreach (TreeNode treeNode in this.lstFields.Nodes)
		{
			IEnumerator enumerator2 = treeNode.Nodes.GetEnumerator();
			{
				while (enumerator2.MoveNext())
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(name, ((LyrProp.TField)((TreeNode)enumerator2.Current).Tag).NewName))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Removes the selected node from the tree. Removing a category removes all its fields; only
	/// those not new are queued in deletedFields, since new ones were never added to the layer. The
	/// editors are then reloaded for whatever node the tree selects next, or disabled when the tree
	/// is empty.
	/// </summary>
	private void fitCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			TreeNode treeNode = this.lstFields.SelectedNode;
			if (treeNode != null)
			{
				if (treeNode.Level == 0)
				{
					foreach (TreeNode childNode in treeNode.Nodes)
					{
						LyrProp.TField field = (LyrProp.TField)childNode.Tag;
						if (!field.IsNew)
						{
							this.deletedFields.Add(field);
						}
					}
				}
				else
				{
					LyrProp.TField field = (LyrProp.TField)treeNode.Tag;
					if (!field.IsNew)
					{
						this.deletedFields.Add(field);
					}
				}
				treeNode.Remove();
				this.btnOK.Enabled = true;
				this.UpdateCommandStates();
				TreeViewEventArgs e2 = new TreeViewEventArgs(this.lstFields.SelectedNode);
				this.lstFields_AfterSelect(this.lstFields, e2);
			}
		}
		catch (Exception e3)
		{
			AppHelpers.ShowErrorDialog(e3, null);
		}
	}

	/// <summary>
	/// Asks for a category name and selects an existing category with that name, ignoring case, or
	/// appends a new empty category at the end. An empty name is accepted here and refused by
	/// ValidateCategories on OK.
	/// </summary>
	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		try
		{
			FormInput formInput = new FormInput(this.formMain, this.optionsPopupCommand.Properties.Text, this.lblCategory.Text);
			formInput.showCancel = true;
			if (formInput.ShowDialog() == DialogResult.OK)
			{
				bool flag = true;
				string text = formInput.ResultText.Trim();
				foreach (TreeNode treeNode in this.lstFields.Nodes)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(treeNode.Text, text))
					{
						flag = false;
						treeNode.EnsureVisible();
						this.lstFields.SelectedNode = treeNode;
						break;
					}
				}
				if (flag)
				{
					TreeNode treeNode = new TreeNode();
					treeNode.Text = text;
					this.lstFields.Nodes.Add(treeNode);
					treeNode.EnsureVisible();
					this.lstFields.SelectedNode = treeNode;
				}
			}
			formInput.Dispose();
			formInput = null;
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	private void pageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		this.AddNewField();
	}

	/// <summary>
	/// Adds a field named by GetNewFieldName, width 50, with Name equal to NewName, to the selected
	/// category or the parent of a selected field. A category whose first field is built in, or no
	/// selection, sends it to Other through GetCategoryNode; an empty category is used as it is.
	/// The new node is selected and txtName focused with its text selected.
	/// </summary>
	private void AddNewField()
	{
		try
		{
			string name = "Other";
			TreeNode treeNode = this.lstFields.SelectedNode;
			if (treeNode != null)
			{
				if (treeNode.Level == 1)
				{
					treeNode = treeNode.Parent;
				}
				if (treeNode.Nodes.Count > 0)
				{
					LyrProp.TField field = (LyrProp.TField)treeNode.Nodes[0].Tag;
					if (!this.fieldConfig.HasField(field.Name))
					{
						name = treeNode.Text;
					}
				}
				else
				{
					name = treeNode.Text;
				}
			}
			TreeNode treeNode2 = this.lstFields.GetCategoryNode(name);
			string text = this.GetNewFieldName();
			TGIS_FieldInfo fieldInfo = new TGIS_FieldInfo();
			fieldInfo.Name = (fieldInfo.NewName = text);
			fieldInfo.Width = 50;
			LyrProp.TField field2 = new LyrProp.TField(fieldInfo);
			field2.IsNew = true;
			treeNode = new TreeNode
			{
				Tag = field2,
				Text = field2.ToString()
			};
			treeNode2.Nodes.Add(treeNode);
			this.lstFields.SelectedNode = treeNode;
			treeNode.EnsureVisible();
			this.txtName.Focus();
			this.txtName.SelectAll();
			this.btnOK.Enabled = true;
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Moves the selected category or field one place up within its level; a node at index 0 is
	/// left alone. The node is reselected after reinsertion because removing it takes it out of the
	/// tree's selection.
	/// </summary>
	private void flagCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			TreeNode treeNode = this.lstFields.SelectedNode;
			if (treeNode != null)
			{
				TreeNode treeNode2 = treeNode;
				int index = treeNode.Index;
				if (index != 0)
				{
					if (treeNode.Level == 0)
					{
						treeNode.Remove();
						index--;
						this.lstFields.Nodes.Insert(index, treeNode);
						this.lstFields.SelectedNode = treeNode2;
						treeNode2.EnsureVisible();
					}
					else
					{
						TreeNode parent = treeNode.Parent;
						treeNode.Remove();
						index--;
						parent.Nodes.Insert(index, treeNode);
						this.lstFields.SelectedNode = treeNode2;
						treeNode2.EnsureVisible();
					}
					this.btnOK.Enabled = true;
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Moves the selected node one place down within its level, so a field at index 1 of 3 goes to
	/// index 2; the last node of its level is left alone.
	/// </summary>
	private void zoomInCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			TreeNode treeNode = this.lstFields.SelectedNode;
			if (treeNode != null)
			{
				TreeNode treeNode2 = treeNode;
				int index = treeNode.Index;
				if (treeNode.Level == 0)
				{
					if (index >= this.lstFields.Nodes.Count - 1)
					{
						return;
					}
					treeNode.Remove();
					index++;
					this.lstFields.Nodes.Insert(index, treeNode);
					this.lstFields.SelectedNode = treeNode2;
					treeNode2.EnsureVisible();
				}
				else if (treeNode.Level == 1)
				{
					TreeNode parent = treeNode.Parent;
					if (index >= parent.Nodes.Count - 1)
					{
						return;
					}
					treeNode.Remove();
					index++;
					parent.Nodes.Insert(index, treeNode);
					this.lstFields.SelectedNode = treeNode2;
					treeNode2.EnsureVisible();
				}
				this.btnOK.Enabled = true;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Moves the selected node to the end of its level, even when it is already last, and enables
	/// OK.
	/// </summary>
	private void zoomOutCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			TreeNode treeNode = this.lstFields.SelectedNode;
			if (treeNode != null)
			{
				TreeNode treeNode2 = treeNode;
				if (treeNode.Level == 0)
				{
					treeNode.Remove();
					this.lstFields.Nodes.Add(treeNode);
					this.lstFields.SelectedNode = treeNode2;
					treeNode2.EnsureVisible();
				}
				else if (treeNode.Level == 1)
				{
					TreeNode parent = treeNode.Parent;
					treeNode.Remove();
					parent.Nodes.Add(treeNode);
					this.lstFields.SelectedNode = treeNode2;
					treeNode2.EnsureVisible();
				}
				this.btnOK.Enabled = true;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Moves the selected node to index 0 of its level unless it is already there.
	/// </summary>
	private void editShapeCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			TreeNode treeNode = this.lstFields.SelectedNode;
			if (treeNode != null)
			{
				TreeNode treeNode2 = treeNode;
				if (treeNode.Index != 0)
				{
					if (treeNode.Level == 0)
					{
						treeNode.Remove();
						this.lstFields.Nodes.Insert(0, treeNode);
						this.lstFields.SelectedNode = treeNode2;
						treeNode2.EnsureVisible();
					}
					else if (treeNode.Level == 1)
					{
						TreeNode parent = treeNode.Parent;
						treeNode.Remove();
						parent.Nodes.Insert(0, treeNode);
						this.lstFields.SelectedNode = treeNode2;
						treeNode2.EnsureVisible();
					}
					this.btnOK.Enabled = true;
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Swaps the selected lookup with the one above it: [A, B, C] with B selected becomes [B, A,
	/// C]. RefreshLookupList reselects the value by its text, and the move commands follow the new
	/// index, so reaching the top disables both upward moves.
	/// </summary>
	private void panRightCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				if (this.lstLookup.SelectedIndices != null && this.lstLookup.SelectedIndices.Count == 1)
				{
					int selectedIndex = this.lstLookup.SelectedIndices[0];
					if (selectedIndex > 0 && selectedIndex < field.Lookups.Count)
					{
						string value = field.Lookups[selectedIndex];
						field.Lookups.RemoveAt(selectedIndex);
						selectedIndex--;
						field.Lookups.Insert(selectedIndex, value);
						this.RefreshLookupList(field);
						this.btnOK.Enabled = true;
						this.panRightCommand.Enabled = (this.panLeftCommand.Enabled = selectedIndex > 0);
						this.panUpCommand.Enabled = (this.panDownCommand.Enabled = true);
					}
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Moves the selected lookup one place down: [A, B, C] with B selected becomes [A, C, B], added
	/// at the end because index 2 equals the shortened count. Reaching the last place disables both
	/// downward moves.
	/// </summary>
	private void panUpCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				if (this.lstLookup.SelectedIndices != null && this.lstLookup.SelectedIndices.Count == 1)
				{
					int selectedIndex = this.lstLookup.SelectedIndices[0];
					if (selectedIndex < field.Lookups.Count)
					{
						string text = field.Lookups[selectedIndex];
						field.Lookups.RemoveAt(selectedIndex);
						selectedIndex++;
						if (selectedIndex >= field.Lookups.Count)
						{
							field.Lookups.Add(text);
						}
						else
						{
							field.Lookups.Insert(selectedIndex, text);
						}
						this.RefreshLookupList(field);
						this.btnOK.Enabled = true;
						this.panUpCommand.Enabled = (this.panDownCommand.Enabled = (selectedIndex < field.Lookups.Count - 1));
						this.panRightCommand.Enabled = (this.panLeftCommand.Enabled = true);
					}
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Moves the selected lookup to the end of the list, so both downward moves are disabled and
	/// both upward moves enabled.
	/// </summary>
	private void panDownCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				if (this.lstLookup.SelectedIndices != null && this.lstLookup.SelectedIndices.Count == 1)
				{
					int selectedIndex = this.lstLookup.SelectedIndices[0];
					if (selectedIndex < field.Lookups.Count)
					{
						string value = field.Lookups[selectedIndex];
						field.Lookups.RemoveAt(selectedIndex);
						field.Lookups.Add(value);
						this.RefreshLookupList(field);
						this.btnOK.Enabled = true;
						this.panUpCommand.Enabled = (this.panDownCommand.Enabled = false);
						this.panRightCommand.Enabled = (this.panLeftCommand.Enabled = true);
					}
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Moves the selected lookup to index 0, so both upward moves are disabled and both downward
	/// moves enabled.
	/// </summary>
	private void panLeftCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				if (this.lstLookup.SelectedIndices != null && this.lstLookup.SelectedIndices.Count == 1)
				{
					int selectedIndex = this.lstLookup.SelectedIndices[0];
					if (selectedIndex > 0 && selectedIndex < field.Lookups.Count)
					{
						string value = field.Lookups[selectedIndex];
						field.Lookups.RemoveAt(selectedIndex);
						field.Lookups.Insert(0, value);
						this.RefreshLookupList(field);
						this.btnOK.Enabled = true;
						this.panRightCommand.Enabled = (this.panLeftCommand.Enabled = false);
						this.panUpCommand.Enabled = (this.panDownCommand.Enabled = true);
					}
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Adds a value for user fields. If an empty item is already present it is put into editing
	/// instead, so this command never adds a second blank entry; otherwise an empty string is
	/// appended to Lookups and a new item starts label editing. lstLookup_AfterLabelEdit cancels an
	/// empty label.
	/// </summary>
	private void clearSelectionCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			for (int i = 0; i < this.lstLookup.Items.Count; i++)
			{
				if (string.IsNullOrEmpty(this.lstLookup.Items[i].Text))
				{
					ListViewItem emptyItem = this.lstLookup.Items[i];
					emptyItem.Selected = true;
					emptyItem.BeginEdit();
					return;
				}
			}
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				field.Lookups.Add(string.Empty);
				ListViewItem listViewItem = new ListViewItem
				{
					Selected = true
				};
				this.lstLookup.Items.Add(listViewItem);
				this.lstLookup.Focus();
				listViewItem.BeginEdit();
				this.btnOK.Enabled = true;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Removes the selected item, selects the item now at its index or, when it was the last, the
	/// new last item (removing the last of three selects index 1), then rebuilds Lookups from the
	/// item texts in order.
	/// </summary>
	private void gridCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (this.lstLookup.SelectedItems != null && this.lstLookup.SelectedItems.Count != 0)
			{
				LyrProp.TField field;
				if (this.TryGetEditableField(out field))
				{
					ListViewItem listViewItem = this.lstLookup.SelectedItems[0];
					int itemIndex = listViewItem.Index;
					listViewItem.Remove();
					if (itemIndex >= this.lstLookup.Items.Count)
					{
						itemIndex = this.lstLookup.Items.Count - 1;
					}
					if (itemIndex >= 0)
					{
						this.lstLookup.Items[itemIndex].Selected = true;
					}
					field.Lookups.Clear();
					itemIndex = 0;
					while (itemIndex < this.lstLookup.Items.Count)
					{
						field.Lookups.Add(this.lstLookup.Items[itemIndex].Text);
						itemIndex++;
					}
					this.UpdateCommandStates();
					this.btnOK.Enabled = true;
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Rebuilds the list from Lookups, skipping empty strings, and reselects the item whose text
	/// matches the one selected before.
	/// </summary>
	private void RefreshLookupList(LyrProp.TField field)
	{
		if (field == null)
		{
			return;
		}
		ListViewItem listViewItem = null;
		ListViewItem listViewItem2 = null;
		string text = null;
		if (this.lstLookup.SelectedIndices != null && this.lstLookup.SelectedIndices.Count == 1)
		{
			text = this.lstLookup.Items[this.lstLookup.SelectedIndices[0]].Text;
		}
		this.lstLookup.Items.Clear();
		for (int i = 0; i < field.Lookups.Count; i++)
		{
			if (!string.IsNullOrEmpty(field.Lookups[i]))
			{
				listViewItem = new ListViewItem(field.Lookups[i]);
				if (text != null && text == field.Lookups[i])
				{
					listViewItem2 = listViewItem;
				}
				this.lstLookup.Items.Add(listViewItem);
			}
		}
		if (listViewItem2 != null)
		{
			listViewItem2.Selected = true;
			listViewItem2.EnsureVisible();
		}
		this.lstLookup.UpdateHeader();
		this.lstLookup.UpdateScrollBars();
	}

	private void lstFields_FieldChanged(object sender, TreeNodeEventArgs e)
	{
		this.btnOK.Enabled = true;
	}

	/// <summary>
	/// Renames the selected category node as the user types; the name is trimmed and checked only
	/// on OK.
	/// </summary>
	private void txtCategory_TextChanged(object sender, EventArgs e)
	{
		TreeNode selectedNode = this.lstFields.SelectedNode;
		if (this.isUpdating)
		{
			return;
		}
		if (selectedNode != null && selectedNode.Level == 0)
		{
			selectedNode.Text = this.txtCategory.Text;
			this.btnOK.Enabled = true;
		}
	}

	/// <summary>
	/// Stores the trimmed text as NewName of a user field and refreshes the node's text from the
	/// field's ToString.
	/// </summary>
	private void txtName_TextChanged(object sender, EventArgs e)
	{
		TreeNode selectedNode = this.lstFields.SelectedNode;
		if (this.isUpdating)
		{
			return;
		}
		LyrProp.TField field;
		if (this.TryGetEditableField(out field))
		{
			field.NewName = this.txtName.Text.Trim();
			selectedNode.Text = field.ToString();
			this.lstFields.Refresh();
			this.btnOK.Enabled = true;
		}
	}

	/// <summary>
	/// Returns true only for a field node whose Name is not in fieldConfig. field is still set for
	/// built-in fields, so callers that ignore the result can tell a built-in field, where field is
	/// set, from a category, where it stays null.
	/// </summary>
	private bool TryGetEditableField(out LyrProp.TField field)
	{
		TreeNode selectedNode = this.lstFields.SelectedNode;
		field = null;
		if (selectedNode != null && selectedNode.Level != 0)
		{
			if (selectedNode.Tag is LyrProp.TField)
			{
				field = (selectedNode.Tag as LyrProp.TField);
				return !this.fieldConfig.HasField(field.Name);
			}
			return false;
		}
		return false;
	}

	private void txtLongName_TextChanged(object sender, EventArgs e)
	{
		TreeNode selectedNode = this.lstFields.SelectedNode;
		if (this.isUpdating)
		{
			return;
		}
		try
		{
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				field.LongName = this.txtLongName.Text.Trim();
				selectedNode.Text = field.ToString();
				this.lstFields.Refresh();
				this.btnOK.Enabled = true;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Moves the selected user field under the node GetCategoryNode returns for the chosen name and
	/// keeps it selected; the combo lists only user categories, as filled by LoadCategories.
	/// </summary>
	private void cmbCategory_SelectedIndexChanged(object sender, EventArgs e)
	{
		TreeNode selectedNode = this.lstFields.SelectedNode;
		if (this.isUpdating)
		{
			return;
		}
		try
		{
			string text = this.cmbCategory.Text;
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			TreeNode treeNode = this.lstFields.GetCategoryNode(text);
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				selectedNode.Remove();
				treeNode.Nodes.Add(selectedNode);
				selectedNode.EnsureVisible();
				this.lstFields.SelectedNode = selectedNode;
				this.btnOK.Enabled = true;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Stores the trimmed units of a user field; the squared and cubed buttons reach the field
	/// through this handler.
	/// </summary>
	private void txtUnits_TextChanged(object sender, EventArgs e)
	{
		if (this.isUpdating)
		{
			return;
		}
		try
		{
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				field.Units = this.txtUnits.Text.Trim();
				this.btnOK.Enabled = true;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Trims the text and removes CRLF pairs, since txtDesc is multiline but the description is
	/// stored on one line.
	/// </summary>
	private void txtDesc_TextChanged(object sender, EventArgs e)
	{
		if (this.isUpdating)
		{
			return;
		}
		try
		{
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				string text = this.txtDesc.Text.Trim();
				if (text.Contains("\r\n"))
				{
					text = text.Replace("\r\n", "");
				}
				field.Description = text;
				this.btnOK.Enabled = true;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Checks the default when focus leaves the box, for user fields whose text changed. An empty
	/// or valid value is stored. For an invalid one, the dialog's Cancel restores the old default
	/// under isUpdating; any other answer returns focus to the box and leaves the field unchanged.
	/// </summary>
	private void txtDefault_Leave(object sender, EventArgs e)
	{
		if (this.isUpdating)
		{
			return;
		}
		try
		{
			LyrProp.TField field;
			if (!this.TryGetEditableField(out field))
			{
				return;
			}
			string @default = field.Default;
			string text = this.txtDefault.Text.Trim();
			if (text == @default)
			{
				return;
			}
			string text2;
			if (!string.IsNullOrEmpty(text) && !field.ValidateValue(text, out text2))
			{
				if (FormMessage.ShowTextWithKindAndIcon(text2, MessageButtons.const_1, System.Windows.Forms.MessageBoxIcon.Hand) == DlgResult.Cancel)
				{
					this.isUpdating = true;
					this.txtDefault.Text = @default;
					this.isUpdating = false;
				}
				else
				{
					this.txtDefault.Focus();
				}
			}
			else
			{
				field.Default = text;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Double-clicking a value starts label editing on it; the edited text is checked in
	/// lstLookup_AfterLabelEdit.
	/// </summary>
	private void lstLookup_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		try
		{
			ListViewItem itemAt = this.lstLookup.GetItemAt(e.X, e.Y);
			if (itemAt != null)
			{
				itemAt.BeginEdit();
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// A change of selected value re-evaluates which lookup move and delete commands apply.
	/// </summary>
	private void lstLookup_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.UpdateCommandStates();
	}

	/// <summary>
	/// Sets the tree and value-list commands from the selection. A built-in field node can be
	/// neither deleted nor moved; a category is judged by its first field, so a built-in category
	/// can move but not be deleted, and an empty one can be deleted. Upward moves need an index
	/// above 0, downward moves one below the last. Value-list commands need the value-list entry
	/// and no built-in field, with move and delete also needing exactly one selected value.
	/// </summary>
	private void UpdateCommandStates()
	{
		bool flag = false;
		if (this.lstFields.Nodes.Count != 0 && this.lstFields.SelectedNode != null)
		{
			this.pageCommandThree.Enabled = true;
			TreeNode selectedNode = this.lstFields.SelectedNode;
			LyrProp.TField field = null;
			int index;
			int num;
			if (selectedNode.Level == 0)
			{
				index = selectedNode.Index;
				if (selectedNode.Nodes.Count > 0)
				{
					field = (LyrProp.TField)selectedNode.Nodes[0].Tag;
				}
				num = this.lstFields.Nodes.Count - 1;
			}
			else
			{
				index = selectedNode.Index;
				field = (selectedNode.Tag as LyrProp.TField);
				num = selectedNode.Parent.Nodes.Count - 1;
			}
			if (field == null)
			{
				this.fitCommand.Enabled = true;
			}
			else
			{
				flag = (!field.IsNew && this.fieldConfig.HasField(field.Name));
				this.fitCommand.Enabled = !flag;
			}
			if (flag && selectedNode.Level == 1)
			{
				this.flagCommand.Enabled = (this.editShapeCommand.Enabled = false);
				this.zoomInCommand.Enabled = (this.zoomOutCommand.Enabled = false);
			}
			else
			{
				this.editShapeCommand.Enabled = (this.flagCommand.Enabled = (index > 0));
				this.zoomOutCommand.Enabled = (this.zoomInCommand.Enabled = (index < num));
			}
		}
		else
		{
			this.fitCommand.Enabled = false;
			this.pageCommandThree.Enabled = false;
		}
		if (this.cmbDataEntry.Text == this.valueListText && !flag)
		{
			this.clearSelectionCommand.Enabled = true;
			this.gridCommand.Enabled = (this.selectAllCommand.Enabled = (this.lstLookup.SelectedIndices != null && this.lstLookup.SelectedIndices.Count == 1));
			if (this.selectAllCommand.Enabled)
			{
				int selectedIndex = this.lstLookup.SelectedIndices[0];
				this.panUpCommand.Enabled = (this.panDownCommand.Enabled = (selectedIndex < this.lstLookup.Items.Count - 1));
				this.panRightCommand.Enabled = (this.panLeftCommand.Enabled = (selectedIndex > 0));
				return;
			}
		}
		else
		{
			this.clearSelectionCommand.Enabled = false;
			this.selectAllCommand.Enabled = false;
			this.gridCommand.Enabled = false;
			this.lstLookup.Enabled = false;
		}
	}

	/// <summary>
	/// Checks an edited lookup for user fields. Empty labels are cancelled; an invalid value or a
	/// duplicate of another item, ignoring case, shows a message and reopens the editor on the same
	/// item. An accepted label is written into Lookups at the same index when that index is in
	/// range.
	/// </summary>
	private void lstLookup_AfterLabelEdit(object sender, LabelEditEventArgs e)
	{
		try
		{
			if (string.IsNullOrEmpty(e.Label))
			{
				e.CancelEdit = true;
			}
			else
			{
				LyrProp.TField field;
				if (this.TryGetEditableField(out field))
				{
					string text;
					if (!field.ValidateValue(e.Label, out text))
					{
						FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
						e.CancelEdit = true;
						if (e.Item >= 0 && e.Item < this.lstLookup.Items.Count)
						{
							this.lstLookup.Items[e.Item].BeginEdit();
						}
					}
					else
					{
						for (int i = 0; i < this.lstLookup.Items.Count; i++)
						{
							if (i != e.Item && AppHelpers.EqualsIgnoreCaseTrimmed(e.Label, this.lstLookup.Items[i].Text))
							{
								text = e.Label + Localizer2.GetLocalizedString("746");
								FormMessage.ShowTextWithIcon(text, System.Windows.Forms.MessageBoxIcon.Hand);
								e.CancelEdit = true;
								if (e.Item >= 0 && e.Item < this.lstLookup.Items.Count)
								{
									this.lstLookup.Items[e.Item].BeginEdit();
								}
								return;
							}
						}
						int item = e.Item;
						if (item >= 0 && item < field.Lookups.Count)
						{
							field.Lookups[item] = e.Label;
						}
						ListViewItem listViewItem = this.lstLookup.Items[e.Item];
						if (listViewItem.Text != e.Label)
						{
							listViewItem.Text = e.Label;
						}
					}
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// After a drag reorders the list, Lookups is rebuilt from the new item order, leaving out
	/// blank items.
	/// </summary>
	private void lstLookup_ItemDropped(object sender, ItemDroppedEventArgs e)
	{
		try
		{
			LyrProp.TField field;
			if (this.TryGetEditableField(out field))
			{
				field.Lookups.Clear();
				for (int i = 0; i < this.lstLookup.Items.Count; i++)
				{
					if (!string.IsNullOrEmpty(this.lstLookup.Items[i].Text))
					{
						field.Lookups.Add(this.lstLookup.Items[i].Text);
					}
				}
				this.UpdateCommandStates();
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Shows the expression area for the expression text and the value list otherwise, enabling the
	/// list only for the value-list text; does nothing in the new-field layout. Outside isUpdating
	/// the text becomes DataEntryType 1, 2, 3 or 0. A user field takes the new type directly. A
	/// built-in field keeps a value list by reselecting index 1, may switch to expression, and
	/// otherwise falls back to 0 with the combo reset.
	/// </summary>
	private void cmbDataEntry_SelectedIndexChanged(object sender, EventArgs e)
	{
		try
		{
			if (this.IsAddingNewField)
			{
				return;
			}
			if (this.cmbDataEntry.Text == this.expressionText)
			{
				this.lblExpression.Visible = (this.expressionToolbar.Visible = (this.expressionEditor.Visible = true));
				this.lblValueList.Visible = (this.lookupToolbar.Visible = (this.lstLookup.Visible = false));
				this.horizontalPanelsCommand.Enabled = (this.expressionToolbar.Enabled = (this.expressionEditor.Enabled = true));
			}
			else
			{
				this.lblExpression.Visible = (this.expressionToolbar.Visible = (this.expressionEditor.Visible = false));
				this.lblValueList.Visible = (this.lookupToolbar.Visible = (this.lstLookup.Visible = true));
				this.lookupToolbar.Enabled = (this.lstLookup.Enabled = (this.cmbDataEntry.Text == this.valueListText));
				this.UpdateCommandStates();
			}
			// The area switch above runs even during isUpdating, so selections made in code still
			// show the right area; only user changes reach the field below.
			if (this.isUpdating)
			{
				return;
			}
			int dataEntryType;
			if (this.cmbDataEntry.Text == this.valueListText)
			{
				dataEntryType = 1;
			}
			else if (this.cmbDataEntry.Text == this.expressionText)
			{
				dataEntryType = 2;
			}
			else if (this.cmbDataEntry.Text == this.flagSettingKey)
			{
				dataEntryType = 3;
			}
			else
			{
				dataEntryType = 0;
			}
			LyrProp.TField field;
			if (!this.TryGetEditableField(out field))
			{
				if (field != null && this.fieldConfig.HasField(field.Name))
				{
					if (field.DataEntryType == 1)
					{
						this.isUpdating = true;
						this.cmbDataEntry.SelectedIndex(1);
						this.isUpdating = false;
					}
					else if (dataEntryType == 2)
					{
						field.DataEntryType = 2;
						if (field.Expression != null)
						{
							FormReplace.SetRichText(this.txtExpression, field.Expression.Expression);
						}
						this.btnOK.Enabled = true;
					}
					else
					{
						this.isUpdating = true;
						if (dataEntryType != 0)
						{
							this.cmbDataEntry.SelectedIndex(0);
						}
						field.DataEntryType = 0;
						this.isUpdating = false;
						this.btnOK.Enabled = true;
					}
				}
				return;
			}
			// Choosing the type the field already has changes nothing and leaves OK as it was.
			if (field.DataEntryType == dataEntryType)
			{
				return;
			}
			field.DataEntryType = dataEntryType;
			if (field.DataEntryType == 2 && field.Expression != null)
			{
				FormReplace.SetRichText(this.txtExpression, field.Expression.Expression);
			}
			this.btnOK.Enabled = true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds and places the controls with starting values that are partly replaced at run time:
	/// the constructor clears AcceptButton, moves numDecimal onto numWidth and refits ClientSize,
	/// and CreateExpressionToolbar moves the expression box into the value-list column.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.labelName = new System.Windows.Forms.Label();
		this.lblDataType = new System.Windows.Forms.Label();
		this.labelWidth = new System.Windows.Forms.Label();
		this.btnImport = new Nevron.UI.WinForm.Controls.NButton();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.txtName = new CaptionTextBox();
		this.numWidth = new SkinnedUpDown();
		this.label2 = new System.Windows.Forms.Label();
		this.txtLongName = new CaptionTextBox();
		this.lblName2 = new System.Windows.Forms.Label();
		this.txtDesc = new CaptionTextBox();
		this.lblDesc = new System.Windows.Forms.Label();
		this.txtUnits = new CaptionTextBox();
		this.lblUnits = new System.Windows.Forms.Label();
		this.lblCategory = new System.Windows.Forms.Label();
		this.txtDefault = new CaptionTextBox();
		this.lblDefault = new System.Windows.Forms.Label();
		this.txtCategory = new CaptionTextBox();
		this.numDecimal = new SkinnedUpDown();
		this.lblDecimal = new System.Windows.Forms.Label();
		this.lblDataEntry = new System.Windows.Forms.Label();
		this.cmbDataEntry = new ItemGridControl();
		this.lstLookup = new DragReorderListView();
		this.cmbCategory = new ItemGridControl();
		this.lstFields = new FieldTree();
		this.cmbDataType = new ItemGridControl();
		this.txtExpression = new System.Windows.Forms.RichTextBox();
		this.lblExpression = new System.Windows.Forms.Label();
		this.lblValueList = new System.Windows.Forms.Label();
		this.cmbCurrencyUnits = new ComboBoxWithDefaultText();
		((System.ComponentModel.ISupportInitialize)(this.numWidth)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.numDecimal)).BeginInit();
		this.SuspendLayout();
		this.labelName.AutoSize = true;
		this.labelName.Location = new System.Drawing.Point(268, 15);
		this.labelName.Name = "labelName";
		this.labelName.Size = new System.Drawing.Size(35, 13);
		this.labelName.TabIndex = 0;
		this.labelName.Text = "Name";
		this.lblDataType.AutoSize = true;
		this.lblDataType.Location = new System.Drawing.Point(268, 273);
		this.lblDataType.Name = "lblDataType";
		this.lblDataType.Size = new System.Drawing.Size(31, 13);
		this.lblDataType.TabIndex = 1;
		this.lblDataType.Text = "Type";
		this.labelWidth.AutoSize = true;
		this.labelWidth.Location = new System.Drawing.Point(394, 273);
		this.labelWidth.Name = "labelWidth";
		this.labelWidth.Size = new System.Drawing.Size(35, 13);
		this.labelWidth.TabIndex = 2;
		this.labelWidth.Text = "Width";
		this.btnImport.Location = new System.Drawing.Point(480, 392);
		this.btnImport.Name = "btnImport";
		this.btnImport.Size = new System.Drawing.Size(76, 23);
		this.btnImport.TabIndex = 18;
		this.btnImport.Text = "&Import...";
		this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
		this.btnImport.MouseEnter += new System.EventHandler(this.btnImport_MouseEnter);
		this.btnOK.Location = new System.Drawing.Point(562, 393);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 19;
		this.btnOK.Text = "&OK";
		this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(643, 393);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 20;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
		this.txtName.Caption = null;
		this.txtName.SetPasteFilterEnabled(false);
		this.txtName.Location = new System.Drawing.Point(271, 31);
		this.txtName.Name = "txtName";
		this.txtName.Size = new System.Drawing.Size(118, 18);
		this.txtName.TabIndex = 4;
		this.numWidth.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		this.numWidth.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.numWidth.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		this.numWidth.Location = new System.Drawing.Point(397, 290);
		this.numWidth.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
		this.numWidth.Name = "numWidth";
		this.numWidth.Size = new System.Drawing.Size(72, 20);
		this.numWidth.TabIndex = 10;
		this.numWidth.ValueChanged += new System.EventHandler(this.numWidth_ValueChanged);
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(9, 15);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(54, 13);
		this.label2.TabIndex = 22;
		this.label2.Text = "Attributes:";
		this.txtLongName.Caption = null;
		this.txtLongName.SetPasteFilterEnabled(false);
		this.txtLongName.Location = new System.Drawing.Point(271, 68);
		this.txtLongName.Name = "txtLongName";
		this.txtLongName.Size = new System.Drawing.Size(198, 18);
		this.txtLongName.TabIndex = 5;
		this.lblName2.AutoSize = true;
		this.lblName2.Location = new System.Drawing.Point(268, 52);
		this.lblName2.Name = "lblName2";
		this.lblName2.Size = new System.Drawing.Size(92, 13);
		this.lblName2.TabIndex = 23;
		this.lblName2.Text = "user friendly name";
		this.txtDesc.Caption = null;
		this.txtDesc.SetPasteFilterEnabled(false);
		this.txtDesc.Location = new System.Drawing.Point(271, 144);
		this.txtDesc.Multiline = true;
		this.txtDesc.Name = "txtDesc";
		this.txtDesc.Size = new System.Drawing.Size(198, 86);
		this.txtDesc.TabIndex = 7;
		this.lblDesc.AutoSize = true;
		this.lblDesc.Location = new System.Drawing.Point(268, 128);
		this.lblDesc.Name = "lblDesc";
		this.lblDesc.Size = new System.Drawing.Size(60, 13);
		this.lblDesc.TabIndex = 25;
		this.lblDesc.Text = "Description";
		this.txtUnits.Caption = null;
		this.txtUnits.SetPasteFilterEnabled(false);
		this.txtUnits.Location = new System.Drawing.Point(271, 105);
		this.txtUnits.Name = "txtUnits";
		this.txtUnits.Size = new System.Drawing.Size(118, 20);
		this.txtUnits.TabIndex = 6;
		this.lblUnits.AutoSize = true;
		this.lblUnits.Location = new System.Drawing.Point(268, 89);
		this.lblUnits.Name = "lblUnits";
		this.lblUnits.Size = new System.Drawing.Size(31, 13);
		this.lblUnits.TabIndex = 27;
		this.lblUnits.Text = "Units";
		this.lblCategory.AutoSize = true;
		this.lblCategory.Location = new System.Drawing.Point(268, 233);
		this.lblCategory.Name = "lblCategory";
		this.lblCategory.Size = new System.Drawing.Size(52, 13);
		this.lblCategory.TabIndex = 29;
		this.lblCategory.Text = "Category:";
		this.txtDefault.Caption = null;
		this.txtDefault.SetPasteFilterEnabled(false);
		this.txtDefault.Location = new System.Drawing.Point(271, 369);
		this.txtDefault.Name = "txtDefault";
		this.txtDefault.Size = new System.Drawing.Size(198, 18);
		this.txtDefault.TabIndex = 12;
		this.lblDefault.AutoSize = true;
		this.lblDefault.Location = new System.Drawing.Point(268, 353);
		this.lblDefault.Name = "lblDefault";
		this.lblDefault.Size = new System.Drawing.Size(70, 13);
		this.lblDefault.TabIndex = 31;
		this.lblDefault.Text = "Default value";
		this.txtCategory.Caption = null;
		this.txtCategory.SetPasteFilterEnabled(false);
		this.txtCategory.Location = new System.Drawing.Point(271, 397);
		this.txtCategory.Name = "txtCategory";
		this.txtCategory.Size = new System.Drawing.Size(196, 18);
		this.txtCategory.TabIndex = 4;
		this.numDecimal.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		this.numDecimal.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.numDecimal.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		this.numDecimal.Location = new System.Drawing.Point(1056, 62);
		this.numDecimal.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
		this.numDecimal.Name = "numDecimal";
		this.numDecimal.Size = new System.Drawing.Size(72, 20);
		this.numDecimal.TabIndex = 6;
		this.lblDecimal.AutoSize = true;
		this.lblDecimal.Location = new System.Drawing.Point(1053, 45);
		this.lblDecimal.Name = "lblDecimal";
		this.lblDecimal.Size = new System.Drawing.Size(50, 13);
		this.lblDecimal.TabIndex = 32;
		this.lblDecimal.Text = "Decimals";
		this.lblDataEntry.AutoSize = true;
		this.lblDataEntry.Location = new System.Drawing.Point(268, 313);
		this.lblDataEntry.Name = "lblDataEntry";
		this.lblDataEntry.Size = new System.Drawing.Size(56, 13);
		this.lblDataEntry.TabIndex = 34;
		this.lblDataEntry.Text = "Data entry";
		this.cmbDataEntry.SetEditable(false);
		this.cmbDataEntry.SetListBackColor(System.Drawing.Color.White);
		this.cmbDataEntry.SetImageList(null);
		this.cmbDataEntry.SetDropDownWidth(198);
		this.cmbDataEntry.SetSorted(true);
		this.cmbDataEntry.Location = new System.Drawing.Point(271, 329);
		this.cmbDataEntry.Name = "cmbDataEntry";
		this.cmbDataEntry.Size = new System.Drawing.Size(198, 21);
		this.cmbDataEntry.TabIndex = 11;
		this.lstLookup.AllowDrop = true;
		this.lstLookup.AlternateRowColorBackColor = System.Drawing.Color.Empty;
		this.lstLookup.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		this.lstLookup.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		this.lstLookup.FullRowSelect = true;
		this.lstLookup.HideSelection = false;
		this.lstLookup.LabelWrap = false;
		this.lstLookup.Location = new System.Drawing.Point(480, 31);
		this.lstLookup.MultiSelect = false;
		this.lstLookup.Name = "lstLookup";
		this.lstLookup.Size = new System.Drawing.Size(238, 356);
		this.lstLookup.TabIndex = 16;
		this.lstLookup.UseCompatibleStateImageBehavior = false;
		this.lstLookup.View = System.Windows.Forms.View.Details;
		this.cmbCategory.SetEditable(false);
		this.cmbCategory.SetListBackColor(System.Drawing.Color.White);
		this.cmbCategory.SetImageList(null);
		this.cmbCategory.SetDropDownWidth(198);
		this.cmbCategory.SetSorted(true);
		this.cmbCategory.Location = new System.Drawing.Point(271, 249);
		this.cmbCategory.Name = "cmbCategory";
		this.cmbCategory.Size = new System.Drawing.Size(198, 21);
		this.cmbCategory.TabIndex = 8;
		this.lstFields.AllowDrop = true;
		this.lstFields.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
		this.lstFields.Indent = 8;
		this.lstFields.ItemHeight = 19;
		this.lstFields.Location = new System.Drawing.Point(12, 31);
		this.lstFields.Name = "lstFields";
		this.lstFields.ShowRootLines = false;
		this.lstFields.Size = new System.Drawing.Size(248, 356);
		this.lstFields.TabIndex = 1;
		this.cmbDataType.SetEditable(false);
		this.cmbDataType.SetListBackColor(System.Drawing.Color.White);
		this.cmbDataType.SetImageList(null);
		this.cmbDataType.SetDropDownWidth(118);
		this.cmbDataType.SetSorted(true);
		this.cmbDataType.Location = new System.Drawing.Point(271, 289);
		this.cmbDataType.Name = "cmbDataType";
		this.cmbDataType.Size = new System.Drawing.Size(118, 21);
		this.cmbDataType.TabIndex = 9;
		this.cmbDataType.SelectedIndexChanged(new System.EventHandler(this.cmbDataType_SelectedIndexChanged));
		this.txtExpression.Location = new System.Drawing.Point(735, 31);
		this.txtExpression.Name = "txtExpression";
		this.txtExpression.Size = new System.Drawing.Size(238, 356);
		this.txtExpression.TabIndex = 35;
		this.txtExpression.Text = "";
		this.lblExpression.AutoSize = true;
		this.lblExpression.Location = new System.Drawing.Point(732, 15);
		this.lblExpression.Name = "lblExpression";
		this.lblExpression.Size = new System.Drawing.Size(58, 13);
		this.lblExpression.TabIndex = 37;
		this.lblExpression.Text = "Expression";
		this.lblValueList.AutoSize = true;
		this.lblValueList.Location = new System.Drawing.Point(478, 15);
		this.lblValueList.Name = "lblValueList";
		this.lblValueList.Size = new System.Drawing.Size(49, 13);
		this.lblValueList.TabIndex = 38;
		this.lblValueList.Text = "Value list";
		this.cmbCurrencyUnits.DefaultText = null;
		this.cmbCurrencyUnits.ListProperties.CheckBoxDataMember = "";
		this.cmbCurrencyUnits.ListProperties.DataSource = null;
		this.cmbCurrencyUnits.ListProperties.DisplayMember = "";
		this.cmbCurrencyUnits.Location = new System.Drawing.Point(114, 397);
		this.cmbCurrencyUnits.Name = "cmbCurrencyUnits";
		this.cmbCurrencyUnits.SetDropDownOffset(0);
		this.cmbCurrencyUnits.Size = new System.Drawing.Size(118, 21);
		this.cmbCurrencyUnits.TabIndex = 39;
		this.AcceptButton = this.btnOK;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.btnCancel;
		this.ClientSize = new System.Drawing.Size(1140, 427);
		this.Controls.Add(this.cmbCurrencyUnits);
		this.Controls.Add(this.lblValueList);
		this.Controls.Add(this.lblExpression);
		this.Controls.Add(this.txtExpression);
		this.Controls.Add(this.cmbDataEntry);
		this.Controls.Add(this.lblDataEntry);
		this.Controls.Add(this.numDecimal);
		this.Controls.Add(this.lblDecimal);
		this.Controls.Add(this.txtCategory);
		this.Controls.Add(this.txtDefault);
		this.Controls.Add(this.lblDefault);
		this.Controls.Add(this.lstLookup);
		this.Controls.Add(this.cmbCategory);
		this.Controls.Add(this.lblCategory);
		this.Controls.Add(this.txtUnits);
		this.Controls.Add(this.lblUnits);
		this.Controls.Add(this.txtDesc);
		this.Controls.Add(this.lblDesc);
		this.Controls.Add(this.txtLongName);
		this.Controls.Add(this.lblName2);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.lstFields);
		this.Controls.Add(this.numWidth);
		this.Controls.Add(this.cmbDataType);
		this.Controls.Add(this.txtName);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.btnOK);
		this.Controls.Add(this.btnImport);
		this.Controls.Add(this.lblDataType);
		this.Controls.Add(this.labelWidth);
		this.Controls.Add(this.labelName);
		this.Name = "FormRestructure";
		this.Load += new System.EventHandler(this.FormRestructure_Load);
		((System.ComponentModel.ISupportInitialize)(this.numWidth)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.numDecimal)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	/// <summary>
	/// Any typing in the default box enables OK; the value itself is checked and stored in
	/// txtDefault_Leave.
	/// </summary>
	private void txtDefault_TextChanged(object sender, EventArgs e)
	{
		this.btnOK.Enabled = true;
	}
}
