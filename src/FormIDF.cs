/*
 * Edits a library of IDF curves in a resizable dialog. A list box on the left holds one IdfCurve
 * per item in the item's Tag. Selecting exactly one item copies that curve into the name, units,
 * description and fitting-equation controls, a grid and a ProEssentials graph. The curve being
 * edited lives in grid.Tag, and every edit calls Pause, which marks both the curve and the list as
 * changed. SaveCurrent writes the controls back into the curve before another curve is shown or
 * added, or the dialog closes. Clipboard text can be parsed into a DataTable and bound to the
 * grid, and grid edits refit per-row power curves. On OK or close, CommitChanges offers to delete
 * files of curves no longer listed and to save calculated curves, and in picker mode OK also
 * records the chosen curve, duration and fit in internal fields.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

public class FormIDF : HelpAwareForm, IWorkflow
{
	/// <summary>
	/// Bounds saved when any instance closes; FormIDF_Load restores them only if they are larger
	/// than the new form in both width and height, so a smaller saved window never shrinks the
	/// dialog.
	/// </summary>
	private static System.Drawing.Rectangle lastBounds;

	/// <summary>
	/// Static, so it survives between dialog instances; FillList reselects this index and
	/// overwrites it when a curve's name equals selectedName, and lstIDF_MouseUp updates it
	/// whenever one item is selected.
	/// </summary>
	private static int lastSelectedIndex;

	internal const int DefaultMode = 0;

	internal const int AltMode = 1;

	/// <summary>
	/// Taken from AppContext at construction; used as the dialog owner, for the graph-scale
	/// setting, for a fallback row height in LayoutControls, and for the GetRealtimeRunManager
	/// checks that gate saving, adding and importing.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// Set by Pause and cleared by SaveCurrent, ShowIdf, btnCancel_Click and DeleteSelected; while
	/// true, switching curves, recalculating, adding or closing first calls SaveCurrent and stops
	/// if it fails.
	/// </summary>
	private bool isDirty;

	/// <summary>
	/// Set by Pause and DeleteSelected; CommitChanges runs the delete-files and save prompts only
	/// while this is true, then clears it.
	/// </summary>
	private bool isListChanged;

	/// <summary>
	/// Created after the grid and event handlers exist; it owns clipboard reading, delimiter
	/// detection, data binding and the grid's context commands, and ShowIdf appends four commands
	/// of this form to it.
	/// </summary>
	private GridCommandHandler gridCommands;

	private StyledToolbar graphToolbar;

	/// <summary>
	/// Root popup on the graph toolbar holding pageCommandOne, pageCommandTwo, zoomInCommand and
	/// flagCommand in that order.
	/// </summary>
	private NCommand optionsPopupCommand;

	/// <summary>
	/// Checkable toggle; when it is checked and enabled, RefreshGraph overlays fitted curves on
	/// tabular ones. ShowIdf enables it only for curves that use a rainfall table.
	/// </summary>
	private NCommand pageCommandOne;

	/// <summary>
	/// Parent of pageCommandThree and editShapeCommand, which axisScale_Click keeps mutually
	/// exclusive; pageCommandThree's checked state is passed to PlotIdfCurves as logScale.
	/// </summary>
	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	private NCommand editShapeCommand;

	private NCommand flagCommand;

	/// <summary>
	/// Radio-style parent of the four color-scheme commands built in CreateColorSchemeCommands;
	/// UncheckColorSchemes clears its children whenever a curve is shown.
	/// </summary>
	private NCommand zoomInCommand;

	private NCommand zoomOutCommand;

	private NCommand fitCommand;

	private NCommand clearSelectionCommand;

	private NCommand selectAllCommand;

	private NCommand panLeftCommand;

	private NCommand panRightCommand;

	private NCommand panUpCommand;

	private NCommand panDownCommand;

	private NCommand gridCommand;

	private NCommand onePanelCommand;

	private NCommand twoPanelCommand;

	private NCommand horizontalPanelsCommand;

	private NCommand fourPanelCommand;

	private NCommand addDurationCommand;

	private NCommand defaultProfileCommand;

	private NCommand profileGroupCommand;

	private NCommand resetFlagCommand;

	/// <summary>
	/// Right-click menu on the graph with a single command that undoes zoom, shown by
	/// graph_MouseUp.
	/// </summary>
	private TimedContextMenu graphContextMenu;

	private NCommand profileOneCommand;

	/// <summary>
	/// Two-way picker value: before the dialog opens, FillList preselects the curve with this name,
	/// and after OK, AcceptSelection overwrites it with the chosen curve's name.
	/// </summary>
	internal string selectedName;

	/// <summary>
	/// Two-way picker value: on open, SelectDurationRow selects the first row whose column 0
	/// converts to this integer value, and on OK, AcceptSelection replaces it with the selected
	/// row's duration.
	/// </summary>
	internal double selectedDuration;

	/// <summary>
	/// Set only by EnableSelection; when true, OK also requires exactly one selected curve, and in
	/// row mode one selected row, before closing.
	/// </summary>
	private bool selectionEnabled;

	/// <summary>
	/// When true, the dialog selects a row on open and OK requires one selected grid row, whose
	/// duration and fitted curve are then stored.
	/// </summary>
	private bool selectRowOnOpen;

	/// <summary>
	/// Set on OK to whether the time-units combo is at index 1, the "hr" entry added by
	/// AddTimeUnitItems.
	/// </summary>
	internal bool useHourUnits;

	/// <summary>
	/// Fitted power curve read from the row selected at OK; it stays null when no row selection is
	/// required.
	/// </summary>
	internal PowerCurveFit selectedCurve;

	/// <summary>
	/// Backs GetAccepted and SetAccepted; the constructor clears it, and btnOK_Click sets it only
	/// after CommitChanges and, in picker mode, AcceptSelection have both succeeded.
	/// </summary>
	private bool isPlaying;

	private Control graphPanel;

	private Control gridPanel;

	/// <summary>
	/// Smallest top coordinate the grid panel may take, fixed in the constructor at 8 pixels below
	/// the description box; LayoutControls never moves the grid above it.
	/// </summary>
	private int minGridTop;

	/// <summary>
	/// True only inside ShowIdf's try block; it stops the equation radio handler entirely and stops
	/// unit-combo changes from recalculating, while ShowIdf clears isDirty itself at its end.
	/// </summary>
	private bool isLoading;

	/// <summary>
	/// Built lazily on the first hover over OK and reused afterwards; normalImage keeps the
	/// original image so MouseLeave can restore it.
	/// </summary>
	private Image hoverImage;

	private Image normalImage;

	/// <summary>
	/// Lazily built palette shared by all instances; StandardColors returns this same array on
	/// every call.
	/// </summary>
	private static System.Drawing.Color[] standardColors;

	private IContainer components;

	private ThemedListBox lstIDF;

	private Label lblList;

	private ComboBoxWithDefaultText cmbTimeUnits;

	private Label lblTimeUnits;

	private Label lblRainUnits;

	private CaptionTextBox txtName;

	private ComboBoxWithDefaultText cmbRainUnits;

	private Label lblName;

	private ScrollableDataGridView grid;

	private Gigasoft.ProEssentials.Pesgo graph;

	private NButton btnCancel;

	private StyledToolbar barCommands;

	private NButton btnOK;

	private Label lblDesc;

	private CaptionTextBox txtDesc;

	private NRadioButton optEquationAC;

	private NRadioButton optEquationABC;

	private Label lblFittingEquation;

	private PictureBox picEquationABC;

	private PictureBox picEquationAC;

	/// <summary>
	/// Reports whether the dialog closed through OK after its commit and, in picker mode, its
	/// selection checks succeeded.
	/// </summary>
	internal bool GetAccepted()
	{
		return this.isPlaying;
	}

	private void SetAccepted(bool value)
	{
		this.isPlaying = value;
	}

	/// <summary>
	/// The order matters. Controls must exist before the list and graph commands are created, and
	/// those commands must exist before setText assigns their texts. InitializeDialog fills the
	/// unit combos before minGridTop is read from the description box. The grid and graph are then
	/// wrapped in panels that LayoutControls later sizes.
	/// </summary>
	public FormIDF()
	{
		this.SetAccepted(false);
		this.HelpTopic = 216;
		this.formMain = AppContext.MainForm;
		this.InitializeComponent();
		this.CreateListCommands();
		this.CreateGraphToolbar();
		this.CreateGraphContextMenu();
		this.setText();
		this.InitializeDialog();
		this.minGridTop = this.txtDesc.Bounds.Bottom + 8;
		this.attachEventHandlers();
		this.gridCommands = new GridCommandHandler(this.grid, this);
		this.gridCommands.ApplyCommandTexts();
		this.grid.AllowUserToAddRows = true;
		// From here on, layout moves the returned wrapper panels rather than the graph and grid
		// directly; the grid is undocked and offset to (-1,-1) inside its panel.
		this.graphPanel = FormRestructure.WrapInPanel(this.graph);
		this.gridPanel = FormRestructure.WrapInPanel(this.grid);
		this.graphPanel.Location = new System.Drawing.Point(this.txtName.Bounds.Right + 8, this.txtName.Location.Y);
		this.gridPanel.Location = new System.Drawing.Point(this.txtName.Location.X, this.txtDesc.Bounds.Bottom + 8);
		this.grid.Dock = DockStyle.None;
		this.grid.Location = new System.Drawing.Point(-1, -1);
		// Sizes the client area to end 12 pixels past the Cancel button. With the designer values,
		// Cancel at (921,658) and 75x23 gives a client area of 1008x693.
		this.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
		base.MinimumSize = new System.Drawing.Size(1010, 730);
		this.AlignUnitCombos();
		// KeyPreview lets FormIDF_KeyPress see keys before the focused child control, so a paste
		// can be redirected to the grid.
		base.KeyPreview = true;
		base.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormIDF_KeyPress);
	}

	private void FormIDF_KeyPress(object sender, KeyPressEventArgs e)
	{
		if (e.KeyChar == '\u0016')
		{
			if (this.txtName.Focused)
			{
				string text = System.Windows.Forms.Clipboard.GetText();
				if (text != null && (text.IndexOf('\r') >= 0 || text.IndexOf('\n') >= 0))
				{
					e.Handled = true;
					this.PasteIntoGrid();
					return;
				}
			}
			else if (!this.txtDesc.Focused && !this.grid.Focused)
			{
				e.Handled = true;
				this.PasteIntoGrid();
			}
		}
	}

	/// <summary>
	/// Focus moves to the grid first, then Finish parses the clipboard, binds it and recalculates.
	/// </summary>
	private void PasteIntoGrid()
	{
		this.grid.Focus();
		this.Finish();
	}

	/// <summary>
	/// Moves both unit combos right to the widest label's right edge, and only when a label reaches
	/// past the rain combo's current X; the combos never move left.
	/// </summary>
	private void AlignUnitCombos()
	{
		int labelRight = AppHelpers.GetMaxRightEdge(new Control[]
		{
			this.lblRainUnits,
			this.lblTimeUnits
		});
		if (labelRight > this.cmbRainUnits.Location.X)
		{
			this.cmbRainUnits.Location = new System.Drawing.Point(labelRight, this.cmbRainUnits.Location.Y);
			this.cmbTimeUnits.Location = new System.Drawing.Point(labelRight, this.cmbTimeUnits.Location.Y);
		}
	}

	/// <summary>
	/// Switches the dialog into picker mode with row selection. Title and OK text come from
	/// attrCtrl.GetPickerTexts, keyed by the caption of RunoffOptions field definition 14. An empty
	/// title keeps the existing one.
	/// </summary>
	internal void LoadFromAttributes()
	{
		string defaultValue = RunoffOptions.FieldDefinitions()[14].CaptionText;
		string title;
		string okText;
		this.formMain.attrCtrl.GetPickerTexts(defaultValue, out title, out okText);
		if (!string.IsNullOrEmpty(title))
		{
			this.Text = title;
		}
		FormPattern.FitOkButton(this.btnOK, okText, this.GetOkButtonMaxWidth(), true);
		this.EnableSelection();
		this.selectRowOnOpen = true;
	}

	/// <summary>
	/// Picker mode without the forced row selection when selectRow is false; OK then stores only
	/// the curve name and time units.
	/// </summary>
	internal void SetSelectOnOpen(bool selectRow)
	{
		this.EnableSelection();
		this.selectRowOnOpen = selectRow;
	}

	/// <summary>
	/// The text is set before FitOkButton so the button can size itself to it within the width left
	/// of Cancel.
	/// </summary>
	internal void SetOkButtonText(string text)
	{
		this.btnOK.Text = text;
		FormPattern.FitOkButton(this.btnOK, text, this.GetOkButtonMaxWidth(), false);
	}

	/// <summary>
	/// Full-row selection lets AcceptSelection read one whole row. The hover handlers are attached
	/// only in picker mode, so the OK hover image exists only there.
	/// </summary>
	private void EnableSelection()
	{
		this.selectionEnabled = true;
		this.grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		this.btnOK.MouseEnter += new System.EventHandler(this.btnOK_MouseEnter);
		this.btnOK.MouseLeave += new System.EventHandler(this.btnOK_MouseLeave);
	}

	/// <summary>
	/// Width available to OK: Cancel's X minus two 6-pixel gaps, so a Cancel at X 921 gives 909.
	/// </summary>
	private int GetOkButtonMaxWidth()
	{
		return this.btnCancel.Location.X - 6 - 6;
	}

	private void CreateGraphContextMenu()
	{
		this.graphContextMenu = new TimedContextMenu();
		this.graphContextMenu.MenuOptions.ColumnOnLeft = false;
		this.profileOneCommand = new NCommand();
		this.profileOneCommand.Click += new CommandEventHandler(this.undoZoom_Click);
		this.graphContextMenu.Commands.Add(this.profileOneCommand);
	}

	/// <summary>
	/// zoomInCommand is created here, before CreateColorSchemeCommands adds its children and before
	/// CreateOptionsCommands puts it into the options popup, so these three steps must run in this
	/// order.
	/// </summary>
	private void CreateGraphToolbar()
	{
		this.graphToolbar = new StyledToolbar();
		this.zoomInCommand = new NCommand();
		this.zoomInCommand.Properties.Style = CommandStyle.Radio;
		this.optionsPopupCommand = new NCommand();
		this.graphToolbar.Commands.Add(this.optionsPopupCommand);
		ObjFunction.ConfigureOptionsCommand(this.optionsPopupCommand);
		this.optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.menu16;
		this.Controls.Add(this.graphToolbar);
		this.CreateColorSchemeCommands();
		this.CreateOptionsCommands();
	}

	/// <summary>
	/// The four scheme commands share colorScheme_Click; GetColorScheme decides the palette by
	/// which of them is checked.
	/// </summary>
	private void CreateColorSchemeCommands()
	{
		this.zoomOutCommand = new NCommand();
		this.zoomOutCommand.Click += new CommandEventHandler(this.colorScheme_Click);
		this.fitCommand = new NCommand();
		this.fitCommand.Click += new CommandEventHandler(this.colorScheme_Click);
		this.clearSelectionCommand = new NCommand();
		this.clearSelectionCommand.Click += new CommandEventHandler(this.colorScheme_Click);
		this.selectAllCommand = new NCommand();
		this.selectAllCommand.Click += new CommandEventHandler(this.colorScheme_Click);
		this.zoomInCommand.Commands.AddRange(new NCommand[]
		{
			this.zoomOutCommand,
			this.fitCommand,
			this.clearSelectionCommand,
			this.selectAllCommand
		});
	}

	/// <summary>
	/// Acts as a radio group: all schemes are unchecked, the clicked one is checked, its palette is
	/// written into column 1 of the grid rows, and the graph is redrawn with the new colors.
	/// </summary>
	private void colorScheme_Click(object sender, CommandEventArgs e)
	{
		this.UncheckColorSchemes();
		NCommand nCommand = sender as NCommand;
		if (nCommand != null)
		{
			nCommand.Checked = true;
		}
		this.ApplyColorScheme();
		this.RefreshGraph();
	}

	private void UncheckColorSchemes()
	{
		for (int i = 0; i < this.zoomInCommand.Commands.Count; i++)
		{
			this.zoomInCommand.Commands[i].Checked = false;
		}
	}

	/// <summary>
	/// The initial scale option follows formMain.Graph.method_22(): true checks pageCommandThree,
	/// otherwise editShapeCommand.
	/// </summary>
	private void CreateOptionsCommands()
	{
		this.pageCommandOne = new NCommand();
		this.pageCommandOne.Click += new CommandEventHandler(this.showFitted_Click);
		this.pageCommandTwo = new NCommand();
		this.pageCommandThree = new NCommand();
		this.pageCommandThree.Click += new CommandEventHandler(this.axisScale_Click);
		this.editShapeCommand = new NCommand();
		this.editShapeCommand.Click += new CommandEventHandler(this.axisScale_Click);
		this.pageCommandTwo.Commands.Add(this.pageCommandThree);
		this.pageCommandTwo.Commands.Add(this.editShapeCommand);
		if (this.formMain.Graph.method_22())
		{
			this.pageCommandThree.Checked = true;
		}
		else
		{
			this.editShapeCommand.Checked = true;
		}
		this.flagCommand = new NCommand();
		this.flagCommand.Properties.BeginGroup = true;
		this.flagCommand.Click += new CommandEventHandler(this.undoZoom_Click);
		this.optionsPopupCommand.Commands.AddRange(new NCommand[]
		{
			this.pageCommandOne,
			this.pageCommandTwo,
			this.zoomInCommand,
			this.flagCommand
		});
	}

	private void undoZoom_Click(object sender, CommandEventArgs e)
	{
		this.graph.PeFunction.UndoZoom();
	}

	/// <summary>
	/// Checks only the clicked child, then hands pageCommandThree's state to
	/// formMain.Graph.SetIdfActive before redrawing with that scale.
	/// </summary>
	private void axisScale_Click(object sender, CommandEventArgs e)
	{
		for (int i = 0; i < this.pageCommandTwo.Commands.Count; i++)
		{
			this.pageCommandTwo.Commands[i].Checked = (this.pageCommandTwo.Commands[i] == sender);
		}
		this.formMain.Graph.SetIdfActive(this.pageCommandThree.Checked);
		this.RefreshGraph();
	}

	/// <summary>
	/// Toggles the fitted-curve overlay; RefreshGraph honours it only while the command is also
	/// enabled.
	/// </summary>
	private void showFitted_Click(object sender, CommandEventArgs e)
	{
		this.pageCommandOne.Checked = !this.pageCommandOne.Checked;
		this.RefreshGraph();
	}

	/// <summary>
	/// Images are touched only if OK has one. The hover image is created once from the button, and
	/// the original is captured at that moment for MouseLeave.
	/// </summary>
	private void btnOK_MouseEnter(object sender, System.EventArgs e)
	{
		if (this.btnOK.Image != null)
		{
			if (this.hoverImage == null)
			{
				this.normalImage = this.btnOK.Image;
				this.hoverImage = FormPattern.CreateHoverImage(this.btnOK);
			}
			this.btnOK.Image = this.hoverImage;
		}
	}

	private void btnOK_MouseLeave(object sender, System.EventArgs e)
	{
		if (this.btnOK.Image != null)
		{
			this.btnOK.Image = this.normalImage;
		}
	}

	/// <summary>
	/// Marks both the current curve and the list as changed; grid edits, unit changes, color
	/// changes, additions and duration changes all call it.
	/// </summary>
	public void Pause()
	{
		this.isDirty = true;
		this.isListChanged = true;
	}

	/// <summary>
	/// Only redraws the graph from the current curve and grid.
	/// </summary>
	public void Begin()
	{
		this.RefreshGraph();
	}

	/// <summary>
	/// Reloads the grid through gridCommands with header-including copy mode while column 2 is
	/// hidden. The finally block shows column 2 again even when the reload throws, and any
	/// exception is ignored.
	/// </summary>
	public void Resume()
	{
		try
		{
			this.grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
			this.grid.Columns[2].Visible = false;
			this.gridCommands.ReloadData();
			this.grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
		}
		catch
		{
		}
		finally
		{
			this.grid.Columns[2].Visible = true;
		}
	}

	/// <summary>
	/// A clipboard table with at least one row is bound from column 0; otherwise gridCommands
	/// pastes the raw clipboard. Recalculation and layout follow because values and row count may
	/// have changed.
	/// </summary>
	public void Finish()
	{
		DataTable dataTable = this.ReadClipboardTable();
		if (dataTable != null && dataTable.Rows.Count > 0)
		{
			this.gridCommands.BindDataTable(0, dataTable);
		}
		else
		{
			this.gridCommands.PasteFromClipboard();
		}
		this.Recalculate();
		this.LayoutControls();
	}

	/// <summary>
	/// Picks a parser from how the clipboard starts. Text starting with the grid's first header up
	/// to its ')' or with the literal "Duration" goes to the header parser, and anything else goes
	/// to ReadClipboardValues. On a header-prefix match, the first column's caption is replaced by
	/// the grid's exact header.
	/// </summary>
	private DataTable ReadClipboardTable()
	{
		string text = System.Windows.Forms.Clipboard.GetText();
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		string headerPrefix = this.GetDurationHeaderPrefix();
		bool hasPrefix;
		DataTable dataTable;
		if (!(hasPrefix = text.StartsWith(headerPrefix)) && !text.StartsWith("Duration"))
		{
			dataTable = this.ReadClipboardValues();
		}
		else
		{
			dataTable = this.ReadClipboardTableWithHeader();
			if (hasPrefix && dataTable != null && dataTable.Columns.Count > 0)
			{
				dataTable.Columns[0].Caption = this.grid.Columns[0].HeaderText;
			}
		}
		return dataTable;
	}

	/// <summary>
	/// Cuts the first grid header just before its first ')', so "Period (y)" gives "Period (y". A
	/// header with no ')' or starting with one is returned whole.
	/// </summary>
	private string GetDurationHeaderPrefix()
	{
		string prefix = this.grid.Columns[0].HeaderText;
		int closeParen = prefix.IndexOf(')');
		if (closeParen > 0)
		{
			prefix = prefix.Substring(0, closeParen);
		}
		return prefix;
	}

	/// <summary>
	/// Parses clipboard lines whose first line may be data or headers. If every first-line token is
	/// numeric it also becomes the first row; otherwise headerOnly is true and the clipboard's own
	/// normalized headers are kept as captions. Any later line with a different token count rejects
	/// the whole paste with null. Without a year suffix on the first token, a key column copied
	/// from the grid is put in front. Empty placeholder columns may be inserted at 1 and 2.
	/// </summary>
	private DataTable ReadClipboardValues()
	{
		string[] array;
		if (!this.gridCommands.TryGetClipboardLines(out array))
		{
			return null;
		}
		char[] separators = this.gridCommands.DetectDelimiter(array[0]);
		string[] array2 = array[0].Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
		bool hasDuration;
		DataTable dataTable = this.CreateTableFromHeader(array2, out hasDuration);
		bool headerOnly = dataTable != null && dataTable.Rows.Count == 0;
		if (dataTable != null && dataTable.Columns.Count != 0 && this.TryAddRows(dataTable, array, separators))
		{
			if (!hasDuration)
			{
				this.InsertDurationColumn(dataTable);
			}
			this.InsertMissingColumns(dataTable);
			if (!headerOnly)
			{
				this.ApplyGridCaptions(dataTable);
			}
			return dataTable;
		}
		return null;
	}

	/// <summary>
	/// Copies header texts by position, over only as many columns as both the table and the grid
	/// have.
	/// </summary>
	private void ApplyGridCaptions(DataTable table)
	{
		int count = System.Math.Min(table.Columns.Count, this.grid.Columns.Count);
		for (int i = 0; i < count; i++)
		{
			table.Columns[i].Caption = this.grid.Columns[i].HeaderText;
		}
	}

	/// <summary>
	/// Fewer than two tokens gives null. Columns are named from the tokens before the year suffix
	/// is stripped. For the line "10-yr 120 80", the columns are "10-yr", "120" and "80",
	/// hasDuration becomes true, and the row [10, 120, 80] is added because all three values are
	/// then numeric.
	/// </summary>
	private DataTable CreateTableFromHeader(string[] values, out bool hasDuration)
	{
		hasDuration = false;
		if (values != null && values.Length >= 2)
		{
			DataTable result = this.CreateTable(values);
			string firstValue = this.StripYearSuffix(values[0]);
			if (values[0].Length > firstValue.Length)
			{
				values[0] = firstValue;
				hasDuration = true;
			}
			if (this.AreAllNumeric(values))
			{
				object[] array = values;
				result.Rows.Add(array);
			}
			return result;
		}
		return null;
	}

	private bool AreAllNumeric(string[] values)
	{
		for (int i = 0; i < values.Length; i++)
		{
			try
			{
				System.Convert.ToDouble(values[i]);
			}
			catch
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Positions 1 and 2 match the grid's color and visibility columns, which clipboard data does
	/// not carry.
	/// </summary>
	private void InsertMissingColumns(DataTable table)
	{
		this.InsertColumnIfNumeric(table, 1);
		this.InsertColumnIfNumeric(table, 2);
	}

	/// <summary>
	/// If every row's value at columnIndex parses as a number, that value must be data, so an empty
	/// column is inserted there and the data shifts right. With zero rows the loop never fails, so
	/// the column is always inserted.
	/// </summary>
	private void InsertColumnIfNumeric(DataTable table, int columnIndex)
	{
		bool allParse = true;
		for (int i = 0; i < table.Rows.Count; i++)
		{
			try
			{
				System.Convert.ToDouble(table.Rows[i].ItemArray[columnIndex]);
			}
			catch
			{
				allParse = false;
			}
		}
		if (allParse)
		{
			table.Columns.Add().SetOrdinal(columnIndex);
			table.Columns[columnIndex].Caption = this.grid.Columns[columnIndex].HeaderText;
		}
	}

	/// <summary>
	/// The new first column takes the grid's first header and is filled from grid column 0 row by
	/// row; table rows beyond the grid's row count keep empty keys.
	/// </summary>
	private void InsertDurationColumn(DataTable table)
	{
		table.Columns.Add(this.grid.Columns[0].HeaderText).SetOrdinal(0);
		int count = System.Math.Min(table.Rows.Count, this.grid.Rows.Count);
		for (int i = 0; i < count; i++)
		{
			table.Rows[i][0] = this.grid.Rows[i].Cells[0].Value;
		}
	}

	private bool TryAddRows(DataTable table, string[] lines, char[] separators)
	{
		int count = table.Columns.Count;
		for (int i = 1; i < lines.Length; i++)
		{
			string[] array = lines[i].Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
			if (array != null && array.Length != 0)
			{
				array[0] = this.StripYearSuffix(array[0]);
				if (array.Length != count)
				{
					return false;
				}
				object[] array2 = array;
				table.Rows.Add(array2);
			}
		}
		return true;
	}

	/// <summary>
	/// Unlike ReadClipboardValues, rows with the wrong number of tokens are padded or cut by
	/// AddPaddedRow instead of failing the paste, and blank lines are skipped.
	/// </summary>
	private DataTable ReadClipboardTableWithHeader()
	{
		string[] array;
		if (!this.gridCommands.TryGetClipboardLines(out array))
		{
			return null;
		}
		char[] separator = this.gridCommands.DetectDelimiter(array[0]);
		DataTable dataTable = this.CreateTable(array[0].Split(separator, System.StringSplitOptions.RemoveEmptyEntries));
		for (int i = 1; i < array.Length; i++)
		{
			string[] array2 = array[i].Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
			if (array2 != null && array2.Length != 0)
			{
				array2[0] = this.StripYearSuffix(array2[0]);
				if (array2.Length == dataTable.Columns.Count)
				{
					object[] array3 = array2;
					dataTable.Rows.Add(array3);
				}
				else
				{
					this.AddPaddedRow(dataTable, array2);
				}
			}
		}
		return dataTable;
	}

	/// <summary>
	/// A case-sensitive "-yr" ending is removed first, so "100-yr" gives "100". Otherwise the first
	/// "-y" in any case cuts the value, so "5-Year" gives "5". A value starting with "-y", such as
	/// "-yr" itself, is returned unchanged.
	/// </summary>
	private string StripYearSuffix(string value)
	{
		if (value.EndsWith("-yr") && value.Length > 3)
		{
			value = value.Substring(0, value.Length - 3);
		}
		else
		{
			int suffixIndex = value.ToLower().IndexOf("-y");
			if (suffixIndex > 0)
			{
				value = value.Substring(0, suffixIndex);
			}
		}
		return value;
	}

	/// <summary>
	/// An exact "Duration" token takes the grid's first header, and all other tokens are
	/// normalized. Since "1-hr" and "60-min" both normalize to "60 mins", such a pair makes
	/// DataTable.Columns.Add throw DuplicateNameException.
	/// </summary>
	private DataTable CreateTable(string[] headers)
	{
		DataTable dataTable = new DataTable();
		for (int i = 0; i < headers.Length; i++)
		{
			string header = headers[i];
			if (header == "Duration")
			{
				header = this.grid.Columns[0].HeaderText;
			}
			else
			{
				header = this.NormalizeDurationHeader(header);
			}
			dataTable.Columns.Add(header);
		}
		return dataTable;
	}

	/// <summary>
	/// "1-hr" is checked before the general "-hr" rule so that it becomes "60 mins" rather than "1
	/// hrs". "15-min" gives "15 mins" and "2-hr" gives "2 hrs". Other forms go to the regex
	/// helpers, and anything unmatched is returned unchanged.
	/// </summary>
	private string NormalizeDurationHeader(string header)
	{
		if (header == "1-hr")
		{
			header = "60 mins";
		}
		else if (header.EndsWith("-min") && header.Length > 4)
		{
			header = header.Substring(0, header.Length - 4) + " mins";
		}
		else if (header.EndsWith("-hr") && header.Length > 3)
		{
			header = header.Substring(0, header.Length - 3) + " hrs";
		}
		else
		{
			string normalized;
			if (this.TryNormalizeMinutes(header, out normalized))
			{
				header = normalized;
			}
			else if (this.TryNormalizeHours(header, out normalized))
			{
				header = normalized;
			}
		}
		return header;
	}

	/// <summary>
	/// The regex tests the trimmed lower-case text, but the cut uses a case-sensitive search of the
	/// original. "10 minutes" gives "10 " then "10 mins", while "10 Min" matches the regex but has
	/// no lower-case "min", so it returns false unchanged. Only one trailing non-digit separator is
	/// removed.
	/// </summary>
	private bool TryNormalizeMinutes(string header, out string result)
	{
		Regex regex = new Regex("^\\d+[ -]?min");
		Match match = regex.Match(header?.Trim().ToLower());
		result = header;
		if (match.Success)
		{
			int unitIndex = header.IndexOf("min");
			if (unitIndex > 0)
			{
				result = header.Substring(0, unitIndex);
				if (!char.IsDigit(result[result.Length - 1]))
				{
					result = result.Substring(0, result.Length - 1);
				}
				result += " mins";
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Works like TryNormalizeMinutes for "hr": "24hr" gives "24 hrs", and "1 hr" is turned into
	/// "60 mins" to match the one-hour form used elsewhere. "2 hours" fails the regex and returns
	/// false.
	/// </summary>
	private bool TryNormalizeHours(string header, out string result)
	{
		Regex regex = new Regex("^\\d+[ -]?hr");
		Match match = regex.Match(header?.Trim().ToLower());
		result = header;
		if (match.Success)
		{
			int unitIndex = header.IndexOf("hr");
			if (unitIndex > 0)
			{
				result = header.Substring(0, unitIndex);
				if (!char.IsDigit(result[result.Length - 1]))
				{
					result = result.Substring(0, result.Length - 1);
				}
				result += " hrs";
				if (result == "1 hrs")
				{
					result = "60 mins";
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Copies at most the column count, so with three columns a five-value line keeps its first
	/// three values and a two-value line leaves the third cell null.
	/// </summary>
	private void AddPaddedRow(DataTable table, string[] values)
	{
		string[] array = new string[table.Columns.Count];
		System.Array.Copy(values, array, System.Math.Min(array.Length, values.Length));
		object[] array2 = array;
		table.Rows.Add(array2);
	}

	/// <summary>
	/// The add dropdown, copy and delete commands go on the list toolbar. The last four commands
	/// are only created here; ShowIdf appends them to the grid's context commands each time a curve
	/// is shown.
	/// </summary>
	private void CreateListCommands()
	{
		this.CreateAddCommands();
		this.barCommands.Commands.Add(this.panLeftCommand);
		this.horizontalPanelsCommand = new NCommand();
		this.horizontalPanelsCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_copy;
		this.horizontalPanelsCommand.Properties.TooltipHeading = false;
		this.horizontalPanelsCommand.Click += new CommandEventHandler(this.copyIdf_Click);
		this.barCommands.Commands.Add(this.horizontalPanelsCommand);
		this.fourPanelCommand = new NCommand();
		this.fourPanelCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		this.fourPanelCommand.Properties.TooltipHeading = false;
		this.fourPanelCommand.Click += new CommandEventHandler(this.deleteIdf_Click);
		this.barCommands.Commands.Add(this.fourPanelCommand);
		this.addDurationCommand = new NCommand();
		this.addDurationCommand.Properties.BeginGroup = true;
		this.addDurationCommand.Click += new CommandEventHandler(this.addDuration_Click);
		this.defaultProfileCommand = new NCommand();
		this.defaultProfileCommand.Click += new CommandEventHandler(this.removeDurations_Click);
		this.profileGroupCommand = new NCommand();
		this.profileGroupCommand.Properties.BeginGroup = true;
		this.profileGroupCommand.Click += new CommandEventHandler(this.showAll_Click);
		this.resetFlagCommand = new NCommand();
		this.resetFlagCommand.Click += new CommandEventHandler(this.hideAll_Click);
	}

	private void hideAll_Click(object sender, CommandEventArgs e)
	{
		this.SetAllVisible(false);
	}

	private void showAll_Click(object sender, CommandEventArgs e)
	{
		this.SetAllVisible(true);
	}

	/// <summary>
	/// Writes the flag into column 2, the visibility checkbox column, for every row, then redraws
	/// so only checked rows are plotted.
	/// </summary>
	private void SetAllVisible(bool visible)
	{
		for (int i = 0; i < this.grid.Rows.Count; i++)
		{
			this.grid.Rows[i].Cells[2].Value = visible;
		}
		this.RefreshGraph();
	}

	/// <summary>
	/// The column label comes from the minutes entered in FormAddIDFDuration. An existing header
	/// matching case-insensitively and ignoring surrounding spaces is rejected with a message.
	/// Otherwise the curve's InsertDuration decides the grid index for the new double-typed column,
	/// named after the current column count.
	/// </summary>
	private void addDuration_Click(object sender, CommandEventArgs e)
	{
		try
		{
			FormAddIDFDuration formAddIDFDuration = new FormAddIDFDuration();
			formAddIDFDuration.Owner = this;
			formAddIDFDuration.Text = this.addDurationCommand.Properties.Text;
			if (formAddIDFDuration.ShowDialog() == DialogResult.OK)
			{
				string durationLabel = IdfCurve.FormatDurationLabel(formAddIDFDuration.durationMinutes);
				int columnIndex;
				if (this.FindColumn(durationLabel, out columnIndex))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4876"), durationLabel), System.Windows.Forms.MessageBoxIcon.Hand);
				}
				else if (this.TryInsertDuration(durationLabel, out columnIndex))
				{
					DataGridViewTextBoxColumn dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
					dataGridViewTextBoxColumn.Name = "col" + this.grid.Columns.Count;
					dataGridViewTextBoxColumn.HeaderText = durationLabel;
					dataGridViewTextBoxColumn.ValueType = typeof(double);
					this.grid.Columns.Insert(columnIndex, dataGridViewTextBoxColumn);
					IdfCurve.AutoSizeColumns(this.grid);
					this.Pause();
				}
			}
		}
		catch (System.Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// After the dialog closes, whatever ColumnNames it then holds are passed to
	/// RemoveDurationColumns.
	/// </summary>
	private void removeDurations_Click(object sender, CommandEventArgs e)
	{
		try
		{
			FormIDFRemoveColumns formIDFRemoveColumns = new FormIDFRemoveColumns
			{
				Text = this.defaultProfileCommand.Properties.Text,
				ColumnNames = this.GetRemovableColumns()
			};
			formIDFRemoveColumns.ShowDialog();
			List<string> list = formIDFRemoveColumns.ColumnNames;
			formIDFRemoveColumns.Dispose();
			this.RemoveDurationColumns(list);
		}
		catch (System.Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Each name is found in the grid first, and a missing name shows a message and stops the loop
	/// with earlier removals kept. A grid column is removed only when the curve also removes the
	/// matching duration. One refit runs at the end if anything was removed.
	/// </summary>
	private void RemoveDurationColumns(List<string> names)
	{
		bool removed = false;
		for (int i = 0; i < names.Count; i++)
		{
			string name = names[i];
			int columnIndex;
			if (!this.FindColumn(name, out columnIndex))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4877"), name), System.Windows.Forms.MessageBoxIcon.Hand);
				return;
			}
			if (this.RemoveDurationColumn(name))
			{
				this.grid.Columns.RemoveAt(columnIndex);
				IdfCurve.AutoSizeColumns(this.grid);
				removed = true;
			}
		}
		if (removed)
		{
			this.Pause();
			this.RecalculateFit();
		}
	}

	/// <summary>
	/// Offers the headers of columns 3 up to FixedColumnCount - 1, the duration columns between the
	/// leading key, color and visibility columns and the fit columns; indexes past the grid's
	/// column count are skipped.
	/// </summary>
	private List<string> GetRemovableColumns()
	{
		List<string> list = new List<string>();
		IdfCurve idf;
		this.GetCurrentIdf(out idf);
		if (idf != null)
		{
			for (int i = 3; i < idf.FixedColumnCount; i++)
			{
				if (i < this.grid.Columns.Count)
				{
					list.Add(this.grid.Columns[i].HeaderText);
				}
			}
		}
		return list;
	}

	private bool RemoveDurationColumn(string header)
	{
		IdfCurve idf;
		this.GetCurrentIdf(out idf);
		if (idf != null)
		{
			double minutes = IdfCurve.ParseDurationMinutes(header);
			return idf.RemoveDuration(minutes);
		}
		return false;
	}

	/// <summary>
	/// On a miss, columnIndex is the column count, one past the last column.
	/// </summary>
	private bool FindColumn(string header, out int columnIndex)
	{
		columnIndex = this.grid.Columns.Count;
		for (int i = 0; i < this.grid.Columns.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(this.grid.Columns[i].HeaderText, header))
			{
				columnIndex = i;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The header text is turned back into minutes so the curve can store the duration and report
	/// where its column belongs; without a current curve it returns false.
	/// </summary>
	private bool TryInsertDuration(string header, out int columnIndex)
	{
		columnIndex = this.grid.Columns.Count;
		IdfCurve idf;
		this.GetCurrentIdf(out idf);
		if (idf != null)
		{
			double minutes = IdfCurve.ParseDurationMinutes(header);
			return idf.InsertDuration(minutes, out columnIndex);
		}
		return false;
	}

	/// <summary>
	/// Builds the add dropdown: ABC, AB and tabular curves, then, after separators, the NOAA and
	/// Canada readers and the build-from-rainfall command.
	/// </summary>
	private void CreateAddCommands()
	{
		this.panLeftCommand = new NCommand();
		this.panLeftCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
		this.panLeftCommand.Properties.DropDownBehavior = DropDownBehavior.ShowButtons;
		this.panLeftCommand.Properties.ShowArrowStyle = ShowArrowStyle.Always;
		this.panLeftCommand.Properties.TooltipHeading = false;
		this.panRightCommand = new NCommand();
		this.panRightCommand.Click += new CommandEventHandler(this.addAbc_Click);
		this.panLeftCommand.Commands.Add(this.panRightCommand);
		this.panUpCommand = new NCommand();
		this.panUpCommand.Click += new CommandEventHandler(this.addAb_Click);
		this.panLeftCommand.Commands.Add(this.panUpCommand);
		this.panDownCommand = new NCommand();
		this.panDownCommand.Click += new CommandEventHandler(this.addTabular_Click);
		this.panLeftCommand.Commands.Add(this.panDownCommand);
		this.gridCommand = new NCommand();
		this.gridCommand.Properties.BeginGroup = true;
		this.gridCommand.Click += new CommandEventHandler(this.addNoaa_Click);
		this.panLeftCommand.Commands.Add(this.gridCommand);
		this.onePanelCommand = new NCommand();
		this.onePanelCommand.Click += new CommandEventHandler(this.addCanada_Click);
		this.panLeftCommand.Commands.Add(this.onePanelCommand);
		this.twoPanelCommand = new NCommand();
		this.twoPanelCommand.Properties.BeginGroup = true;
		this.twoPanelCommand.Click += new CommandEventHandler(this.buildFromRainfall_Click);
		this.panLeftCommand.Commands.Add(this.twoPanelCommand);
	}

	/// <summary>
	/// Saves pending edits first; IdfCurveBuilder supplies the curve, and a null result is ignored
	/// by AddToList.
	/// </summary>
	private void buildFromRainfall_Click(object sender, CommandEventArgs e)
	{
		if (!this.CanAddIdf())
		{
			return;
		}
		IdfCurveBuilder builder = new IdfCurveBuilder();
		IdfCurve idf = builder.BuildCurve();
		this.AddToList(idf);
	}

	private void addCanada_Click(object sender, CommandEventArgs e)
	{
		this.AddIdf(IDFType.Canada);
	}

	private void addNoaa_Click(object sender, CommandEventArgs e)
	{
		this.AddIdf(IDFType.NOAA);
	}

	private void addTabular_Click(object sender, CommandEventArgs e)
	{
		this.AddIdf(IDFType.Tabular);
	}

	private void addAbc_Click(object sender, CommandEventArgs e)
	{
		this.AddIdf(IDFType.ABC);
	}

	private void addAb_Click(object sender, CommandEventArgs e)
	{
		this.AddIdf(IDFType.AB);
	}

	/// <summary>
	/// Needs exactly one selected list item and a current curve. The copy is a new IdfCurve loaded
	/// from a temporary file written by the original, so it is not the same object. Its name is the
	/// original plus " - Copy", made unique against the list.
	/// </summary>
	private void copyIdf_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (!this.CanAddIdf())
			{
				return;
			}
			IdfCurve idf;
			this.GetCurrentIdf(out idf);
			if (this.lstIDF.SelectedItems.Count <= 1 && this.lstIDF.SelectedItems.Count != 0 && idf != null)
			{
				string copyName = idf.Name + " - Copy";
				string tempPath = System.IO.Path.GetTempFileName();
				idf.SaveToFile(tempPath);
				idf = new IdfCurve();
				idf.Load(tempPath);
				idf.Name = this.GetUniqueName(copyName);
				this.AddToList(idf);
				System.IO.File.Delete(tempPath);
				return;
			}
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9651"), System.Windows.Forms.MessageBoxIcon.Hand);
		}
		catch (System.Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void deleteIdf_Click(object sender, CommandEventArgs e)
	{
		this.DeleteSelected();
	}

	/// <summary>
	/// Saves pending edits first. Curves that use a rainfall table are refit from their table, and
	/// other curves have their rows recomputed from coefficients.
	/// </summary>
	private void Recalculate()
	{
		if (this.isDirty && !this.SaveCurrent())
		{
			return;
		}
		IdfCurve idf;
		this.GetCurrentIdf(out idf);
		if (idf == null)
		{
			return;
		}
		if (idf.UsesRainfallTable)
		{
			this.RecalculateFit();
			return;
		}
		this.RecalculateFromCoefficients();
	}

	/// <summary>
	/// Only AB and ABC curves: each row's coefficients are read and its computed cells are written
	/// starting at FixedColumnCount + 3. Setting IsCalculated is what makes GetModified offer the
	/// curve for saving.
	/// </summary>
	private void RecalculateFromCoefficients()
	{
		if (this.isDirty && !this.SaveCurrent())
		{
			return;
		}
		IdfCurve idf;
		this.GetCurrentIdf(out idf);
		if (idf != null && (idf.Kind == IDFType.AB || idf.Kind == IDFType.ABC))
		{
			PowerCurveFit curve = new PowerCurveFit();
			for (int i = 0; i < this.grid.Rows.Count; i++)
			{
				curve.ReadFromRow(this.grid.Rows[i], idf);
				curve.WriteCells(this.grid.Rows[i], idf.FixedColumnCount + 3, idf.IsHourly);
			}
			idf.IsCalculated = true;
			this.RefreshGraph();
		}
	}

	/// <summary>
	/// Non-AB/ABC curves run their own calculations and then rebuild the whole grid, which replaces
	/// any per-row fit values.
	/// </summary>
	private void RecalculateFit()
	{
		if (this.isDirty && !this.SaveCurrent())
		{
			return;
		}
		IdfCurve idf;
		this.GetCurrentIdf(out idf);
		if (idf != null && idf.Kind != IDFType.AB && idf.Kind != IDFType.ABC)
		{
			idf.RunCalculations();
			idf.RefreshGrid(this.grid);
			idf.IsCalculated = true;
			this.RefreshGraph();
		}
	}

	/// <summary>
	/// Must run after all commands exist. The two radio buttons get blank two-space texts because
	/// the equation pictures beside them act as labels, and ResizeCheckAndRadioButtons runs after
	/// those texts are set.
	/// </summary>
	protected override void setText()
	{
		this.lblList.Text = Localizer2.GetLocalizedString("9630") + AppConstants.ColonSeparator();
		this.lblName.Text = Localizer2.GetLocalizedString("22");
		this.lblRainUnits.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("4273")) + AppConstants.ColonSeparator();
		this.lblTimeUnits.Text = Localizer2.GetLocalizedString("9631") + AppConstants.ColonSeparator();
		this.lblDesc.Text = Localizer2.GetLocalizedString("1811") + AppConstants.ColonSeparator();
		this.lblFittingEquation.Text = Localizer2.GetLocalizedString("9816") + AppConstants.ColonSeparator();
		this.btnOK.Text = Localizer2.GetLocalizedString("4");
		this.btnCancel.Text = Localizer2.GetLocalizedString("3");
		this.optEquationABC.Text = (this.optEquationAC.Text = "  ");
		this.Text = Localizer2.GetLocalizedString("9632");
		this.panLeftCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		this.panLeftCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.panLeftCommand.Properties.Text) + Localizer2.GetLocalizedString("9633");
		this.fourPanelCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		this.fourPanelCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.fourPanelCommand.Properties.Text) + Localizer2.GetLocalizedString("9634");
		this.horizontalPanelsCommand.Properties.Text = Localizer2.GetLocalizedString("4608");
		this.horizontalPanelsCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.horizontalPanelsCommand.Properties.Text) + Localizer2.GetLocalizedString("9774");
		this.panRightCommand.Properties.Text = Localizer2.GetLocalizedString("9635");
		this.panUpCommand.Properties.Text = Localizer2.GetLocalizedString("9636");
		this.panDownCommand.Properties.Text = Localizer2.GetLocalizedString("9637");
		this.gridCommand.Properties.Text = Localizer2.GetLocalizedString("9638") + "...";
		this.onePanelCommand.Properties.Text = Localizer2.GetLocalizedString("9639") + "...";
		this.twoPanelCommand.Properties.Text = Localizer2.GetLocalizedString("9640") + "...";
		this.addDurationCommand.Properties.Text = Localizer2.GetLocalizedString("9641");
		this.defaultProfileCommand.Properties.Text = Localizer2.GetLocalizedString("9642");
		this.profileGroupCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("325"));
		this.resetFlagCommand.Properties.Text = Localizer2.GetLocalizedString("1934");
		AppHelpers.ResizeCheckAndRadioButtons(this);
		this.zoomInCommand.Properties.Text = Localizer2.GetLocalizedString("9643");
		this.zoomOutCommand.Properties.Text = Localizer2.GetLocalizedString("462");
		this.fitCommand.Properties.Text = Localizer2.GetLocalizedString("9644");
		this.clearSelectionCommand.Properties.Text = Localizer2.GetLocalizedString("9645");
		this.selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("9646");
		this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("9647");
		this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("9648");
		this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("9649");
		this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("9650");
		this.flagCommand.Properties.Text = (this.profileOneCommand.Properties.Text = Localizer2.GetLocalizedString("5150"));
	}

	/// <summary>
	/// grid.Tag is still null here, so FillRainUnits lists all four units.
	/// </summary>
	private void InitializeDialog()
	{
		this.Owner = formMain;
		AppHelpers.ConfigureDialog(this, null, this.btnCancel, FormMain.ApplyButtonTheme);
		this.FormBorderStyle = FormBorderStyle.Sizable;
		FormIDF.AddTimeUnitItems(this.cmbTimeUnits);
		this.FillRainUnits();
	}

	/// <summary>
	/// The order is relied on: index 1, "hr", is what RefreshGraph and AcceptSelection treat as
	/// hourly.
	/// </summary>
	internal static void AddTimeUnitItems(ComboBoxWithDefaultText comboBox)
	{
		comboBox.Items.Add("min");
		comboBox.Items.Add("hr");
	}

	/// <summary>
	/// AB and ABC curves get only the two intensity units; other curves, and the no-curve case,
	/// also get the two depth units.
	/// </summary>
	private void FillRainUnits()
	{
		IdfCurve idf;
		this.GetCurrentIdf(out idf);
		this.cmbRainUnits.Items.Clear();
		this.cmbRainUnits.Items.Add("mm/hr");
		this.cmbRainUnits.Items.Add("in/hr");
		if (idf != null && (idf.Kind == IDFType.AB || idf.Kind == IDFType.ABC))
		{
			return;
		}
		this.cmbRainUnits.Items.Add("mm");
		this.cmbRainUnits.Items.Add("in");
	}

	/// <summary>
	/// Name, description and both unit combos share one change handler, which marks the curve dirty
	/// and redraws or recalculates depending on the sender.
	/// </summary>
	protected override void attachEventHandlers()
	{
		base.Load += new System.EventHandler(this.FormIDF_Load);
		base.Shown += new System.EventHandler(this.FormIDF_Shown);
		base.FormClosing += new FormClosingEventHandler(this.FormIDF_FormClosing);
		base.SizeChanged += new System.EventHandler(this.FormIDF_SizeChanged);
		this.txtName.TextChanged += new System.EventHandler(this.cmbTimeUnits_SelectedIndexChanged);
		this.txtDesc.TextChanged += new System.EventHandler(this.cmbTimeUnits_SelectedIndexChanged);
		this.cmbRainUnits.SelectedIndexChanged += new System.EventHandler(this.cmbTimeUnits_SelectedIndexChanged);
		this.cmbTimeUnits.SelectedIndexChanged += new System.EventHandler(this.cmbTimeUnits_SelectedIndexChanged);
		this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
		this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
		this.lstIDF.KeyUp += new KeyEventHandler(this.lstIDF_KeyUp);
		this.lstIDF.MouseUp += new MouseEventHandler(this.lstIDF_MouseUp);
		this.grid.CellEndEdit += new DataGridViewCellEventHandler(this.grid_CellEndEdit);
		this.grid.CellContentClick += new DataGridViewCellEventHandler(this.grid_CellContentClick);
		this.grid.CellContentDoubleClick += new DataGridViewCellEventHandler(this.grid_CellContentDoubleClick);
		this.grid.DataError += new DataGridViewDataErrorEventHandler(this.grid_DataError);
		this.picEquationABC.Click += new System.EventHandler(this.picEquationABC_Click);
		this.picEquationAC.Click += new System.EventHandler(this.picEquationAC_Click);
		this.optEquationABC.CheckedChanged += new System.EventHandler(this.optEquationAC_CheckedChanged);
		this.optEquationAC.CheckedChanged += new System.EventHandler(this.optEquationAC_CheckedChanged);
		this.graph.MouseDoubleClick += new MouseEventHandler(this.graph_MouseDoubleClick);
		this.graph.MouseUp += new MouseEventHandler(this.graph_MouseUp);
		this.graph.PeDataHotSpot += new Gigasoft.ProEssentials.Pesgo.DataHotSpotEventHandler(this.graph_PeDataHotSpot);
	}

	/// <summary>
	/// Turns the clicked subset's label back into return-period text and selects the grid row with
	/// that name.
	/// </summary>
	private void graph_PeDataHotSpot(object sender, Gigasoft.ProEssentials.EventArg.DataHotSpotEventArgs e)
	{
		string name = IDFTab.GetReturnPeriodText(this.graph.PeString.SubsetLabels[e.SubsetIndex]);
		EventsManager.SelectRowByName(this.grid, name);
	}

	private void graph_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		this.undoZoom_Click(null, null);
	}

	/// <summary>
	/// Both radios share this handler. Each switch raises it for the one being unchecked and the
	/// one being checked, and only the checked one marks dirty and refits. The handler is silent
	/// while ShowIdf is loading.
	/// </summary>
	private void optEquationAC_CheckedChanged(object sender, System.EventArgs e)
	{
		if (this.isLoading)
		{
			return;
		}
		NRadioButton nRadioButton = sender as NRadioButton;
		if (nRadioButton != null && nRadioButton.Checked)
		{
			this.Pause();
			this.RecalculateFit();
		}
	}

	private void picEquationAC_Click(object sender, System.EventArgs e)
	{
		this.optEquationAC.Checked = true;
	}

	private void picEquationABC_Click(object sender, System.EventArgs e)
	{
		this.optEquationABC.Checked = true;
	}

	/// <summary>
	/// A bad value in a checkbox column is reset to 0. Any other bad value shows its message and
	/// cancels the edit without rethrowing.
	/// </summary>
	private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
	{
		if (this.grid.Columns[e.ColumnIndex] is System.Windows.Forms.DataGridViewCheckBoxColumn)
		{
			this.grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = 0;
			return;
		}
		FormMessage.ShowTextWithIcon(e.Exception.Message, System.Windows.Forms.MessageBoxIcon.Hand);
		e.Cancel = true;
		e.ThrowException = false;
		this.grid.CancelEdit();
	}

	private void FormIDF_SizeChanged(object sender, System.EventArgs e)
	{
		this.LayoutControls();
	}

	/// <summary>
	/// Sizes everything from the buttons up. With a 1000x700 client area, Cancel lands at (913,665)
	/// and OK at (832,665). The grid wants header height plus rows times row height, at least 100,
	/// so 35 + 10 x 22 = 255. Its top is max(665 - 8 - 255, minGridTop) = 402, and the graph fills
	/// the space down to 8 pixels above that.
	/// </summary>
	private void LayoutControls()
	{
		int buttonY = this.ClientSize.Height - 12 - this.btnCancel.Height;
		int buttonX = this.ClientSize.Width - 12 - this.btnCancel.Width;
		this.btnCancel.Location = new System.Drawing.Point(buttonX, buttonY);
		buttonX = buttonX - 6 - this.btnOK.Width;
		this.btnOK.Location = new System.Drawing.Point(buttonX, buttonY);
		this.lstIDF.Height = buttonY - 8 - this.lstIDF.Location.Y;
		this.gridPanel.Width = this.btnCancel.Bounds.Right - this.gridPanel.Location.X;
		int height;
		if (this.grid.Rows.Count > 0)
		{
			height = this.grid.Rows[0].Height;
		}
		else
		{
			// With no rows, the main form's default row height is used.
			height = this.formMain.int_16;
		}
		height = System.Math.Max(this.grid.ColumnHeadersHeight + this.grid.Rows.Count * height, 100);
		buttonY = System.Math.Max(buttonY - 8 - height, this.minGridTop);
		this.gridPanel.Location = new System.Drawing.Point(this.gridPanel.Location.X, buttonY);
		this.gridPanel.Height = this.btnCancel.Location.Y - 8 - this.gridPanel.Location.Y;
		this.graphPanel.Size = new System.Drawing.Size(this.btnCancel.Bounds.Right - this.graphPanel.Location.X, buttonY - 8 - this.graphPanel.Location.Y);
		this.grid.Size = new System.Drawing.Size(this.gridPanel.Width, this.gridPanel.Height);
		this.txtDesc.Height = this.graphPanel.Bounds.Bottom - this.txtDesc.Location.Y;
		LayoutHelpers.AlignAboveRight(this.graphToolbar, this.graphPanel);
	}

	/// <summary>
	/// Column 1 opens the color picker helper and redraws only when the color changed. Column 2
	/// commits the checkbox at once so its value is current. Exceptions are written to the console.
	/// </summary>
	private void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
	{
		try
		{
			if (e.ColumnIndex == 1)
			{
				if (FormDesignStormScenario.HandleColorCellClick(this.grid, e))
				{
					this.Pause();
					this.RefreshGraph();
				}
			}
			else if (e.ColumnIndex == 2)
			{
				this.grid.EndEdit();
			}
		}
		catch (System.Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// A double click on the visibility checkbox commits it and redraws immediately.
	/// </summary>
	private void grid_CellContentDoubleClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
	{
		try
		{
			if (e.ColumnIndex == 2)
			{
				this.grid.EndEdit();
				this.RefreshGraph();
			}
		}
		catch (System.Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Visibility edits are ignored. Any other edit marks dirty and, for duration columns beyond 2,
	/// recomputes that row. Table curves have their four fit cells zeroed and refit. AB and ABC
	/// rows are recomputed from coefficients. A graph refresh error is written to the console.
	/// </summary>
	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		if (e.ColumnIndex != 2)
		{
			this.Pause();
			if (e.ColumnIndex > 2)
			{
				IdfCurve idf;
				this.GetCurrentIdf(out idf);
				idf.TimeUnits = this.cmbTimeUnits.Text;
				if (idf.Kind != IDFType.AB && idf.Kind != IDFType.ABC)
				{
					if (idf.UsesRainfallTable)
					{
						DataGridViewRow editedRow = this.grid.Rows[e.RowIndex];
						editedRow.Cells[idf.FixedColumnCount].Value = 0;
						editedRow.Cells[idf.FixedColumnCount + 1].Value = 0;
						editedRow.Cells[idf.FixedColumnCount + 2].Value = 0;
						editedRow.Cells[idf.FixedColumnCount + 3].Value = 0;
						// The row fit runs on the UI thread, which owns the grid, so the graph
						// refreshes only after the fit has written its four cells.
						this.FitRow(editedRow, idf);
					}
				}
				else
				{
					DataGridViewRow dataGridViewRow = this.grid.Rows[e.RowIndex];
					PowerCurveFit curve = new PowerCurveFit();
					curve.ReadFromRow(dataGridViewRow, idf);
					curve.WriteCells(dataGridViewRow, idf.FixedColumnCount + 3, idf.IsHourly);
				}
			}
			try
			{
				this.RefreshGraph();
			}
			catch (System.Exception ex)
			{
				System.Console.Write(ex.Message);
			}
		}
	}

	/// <summary>
	/// IsValueTypeColumn tells the curve whether column 0 holds a numeric key. The fit's
	/// coefficient, offset, exponent and intercept are written in that order into the four cells
	/// starting at FixedColumnCount.
	/// </summary>
	private void FitRow(DataGridViewRow row, IdfCurve idf)
	{
		bool isValueType = FormIDF.IsValueTypeColumn(this.grid);
		CurveSeries series = idf.CreateRowFromGridRow(row, isValueType);
		series.Fit(null);
		row.Cells[idf.FixedColumnCount].Value = series.Curve.Coefficient;
		row.Cells[idf.FixedColumnCount + 1].Value = series.Curve.Offset;
		row.Cells[idf.FixedColumnCount + 2].Value = series.Curve.Exponent;
		row.Cells[idf.FixedColumnCount + 3].Value = series.Curve.Intercept;
	}

	/// <summary>
	/// Disabling also redraws; enabling does not, because ShowIdf redraws on its own.
	/// </summary>
	private void SetEditorEnabled(bool enabled)
	{
		this.txtName.Enabled = enabled;
		this.cmbRainUnits.Enabled = enabled;
		this.cmbTimeUnits.Enabled = enabled;
		this.grid.Enabled = enabled;
		this.graph.Enabled = enabled;
		if (!enabled)
		{
			this.RefreshGraph();
		}
	}

	/// <summary>
	/// The graph is hidden first, and stays hidden when no curve is current. Column 1 (time units)
	/// at index 1 means hours. The rain-units text is pushed into the curve before plotting so its
	/// display units match. The fitted overlay needs pageCommandOne both checked and enabled.
	/// </summary>
	private void RefreshGraph()
	{
		this.graph.Visible = false;
		IdfCurve idf;
		this.GetCurrentIdf(out idf);
		if (idf != null)
		{
			bool hourly = this.cmbTimeUnits.SelectedIndex == 1;
			idf.IntensityUnits = this.cmbRainUnits.Text;
			this.graph.PeString.MainTitle = string.Empty;
			this.graph.PeString.SubTitle = string.Empty;
			this.graph.PeLegend.Show = false;
			FormIDF.PlotIdfCurves(idf, this.graph, this.grid, hourly, idf.DisplayIntensityUnits, this.pageCommandOne.Checked && this.pageCommandOne.Enabled, this.pageCommandThree.Checked, false, Gigasoft.ProEssentials.Enums.LineType.DotLine2);
			this.graph.PeUserInterface.Cursor.PromptStyle = Gigasoft.ProEssentials.Enums.CursorPromptStyle.None;
			this.graph.PeConfigure.ImageAdjustTop = 150;
			this.graph.PeFont.FontSize = Gigasoft.ProEssentials.Enums.FontSize.Medium;
			this.graph.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.HorzAndVert;
			this.graph.Refresh();
		}
	}

	/// <summary>
	/// Colors go to rows in order; rows past the palette's length keep their colors. A null palette
	/// changes nothing and does not mark dirty.
	/// </summary>
	private void ApplyColorScheme()
	{
		System.Drawing.Color[] array = this.GetColorScheme();
		if (array == null)
		{
			return;
		}
		int count = System.Math.Min(array.Length, this.grid.Rows.Count);
		for (int i = 0; i < count; i++)
		{
			this.grid.Rows[i].Cells[1].Value = array[i];
		}
		this.Pause();
	}

	/// <summary>
	/// Checked commands are tested in a fixed priority: mixed, blue, orange, then standard; with
	/// none checked the result is null.
	/// </summary>
	private System.Drawing.Color[] GetColorScheme()
	{
		if (this.fitCommand.Checked)
		{
			return this.GetMixedColors();
		}
		if (this.clearSelectionCommand.Checked)
		{
			return this.GetBlueGradient();
		}
		if (this.selectAllCommand.Checked)
		{
			return this.GetOrangeGradient();
		}
		if (this.zoomOutCommand.Checked)
		{
			return FormIDF.StandardColors();
		}
		return null;
	}

	/// <summary>
	/// Six colors, created on first call and returned as the same static array each time.
	/// </summary>
	internal static System.Drawing.Color[] StandardColors()
	{
		if (FormIDF.standardColors == null)
		{
			FormIDF.standardColors = new System.Drawing.Color[]
			{
				System.Drawing.Color.FromArgb(255, 204, 0),
				System.Drawing.Color.FromArgb(204, 102, 0),
				System.Drawing.Color.FromArgb(153, 51, 0),
				System.Drawing.Color.FromArgb(102, 51, 102),
				System.Drawing.Color.FromArgb(102, 102, 153),
				System.Drawing.Color.FromArgb(51, 102, 204)
			};
		}
		return FormIDF.standardColors;
	}

	private System.Drawing.Color[] GetBlueGradient()
	{
		System.Drawing.Color color = System.Drawing.Color.FromArgb(151, 202, 253);
		System.Drawing.Color color2 = System.Drawing.Color.FromArgb(51, 102, 203);
		return this.CreateGradient(color, color2);
	}

	/// <summary>
	/// Counts rows, leaving out a last row whose key is null. Fewer than 3 rows gives just the two
	/// end colors. Otherwise the per-channel steps are (end - start) / (n - 1) with integer
	/// division. For 6 blue rows the steps are (-20,-20,-10), giving (151,202,253), (131,182,243) …
	/// (71,122,213), then the exact end color.
	/// </summary>
	private System.Drawing.Color[] CreateGradient(System.Drawing.Color startColor, System.Drawing.Color endColor)
	{
		List<System.Drawing.Color> list = new List<System.Drawing.Color>();
		int num = this.grid.Rows.Count - 1;
		if (num >= 0 && this.grid.Rows[num].Cells[0].Value == null)
		{
			num = this.grid.Rows.Count - 1;
		}
		else
		{
			num = this.grid.Rows.Count;
		}
		if (num < 3)
		{
			list.Add(startColor);
			list.Add(endColor);
		}
		else
		{
			num--;
			int redStep = (int)(endColor.R - startColor.R) / num;
			int greenStep = (int)(endColor.G - startColor.G) / num;
			int blueStep = (int)(endColor.B - startColor.B) / num;
			System.Drawing.Color current = startColor;
			for (int i = 0; i < num; i++)
			{
				list.Add(current);
				current = System.Drawing.Color.FromArgb(this.ClampColor((int)current.R + redStep), this.ClampColor((int)current.G + greenStep), this.ClampColor((int)current.B + blueStep));
			}
			list.Add(endColor);
		}
		return list.ToArray();
	}

	/// <summary>
	/// Keeps stepped channels within 0..255 so Color.FromArgb accepts them.
	/// </summary>
	private int ClampColor(int value)
	{
		if (value < 0)
		{
			value = 0;
		}
		else if (value > 255)
		{
			value = 255;
		}
		return value;
	}

	private System.Drawing.Color[] GetOrangeGradient()
	{
		System.Drawing.Color color = System.Drawing.Color.FromArgb(253, 151, 100);
		System.Drawing.Color color2 = System.Drawing.Color.FromArgb(153, 51, 0);
		return this.CreateGradient(color, color2);
	}

	/// <summary>
	/// Ten colors in a new array each call; CreateIdf also applies this palette to curves read by
	/// the NOAA and Canada readers.
	/// </summary>
	private System.Drawing.Color[] GetMixedColors()
	{
		return new System.Drawing.Color[]
		{
			System.Drawing.Color.FromArgb(153, 204, 51),
			System.Drawing.Color.FromArgb(255, 204, 0),
			System.Drawing.Color.FromArgb(204, 102, 0),
			System.Drawing.Color.FromArgb(153, 51, 0),
			System.Drawing.Color.FromArgb(102, 51, 102),
			System.Drawing.Color.FromArgb(102, 102, 153),
			System.Drawing.Color.FromArgb(51, 102, 204),
			System.Drawing.Color.FromArgb(51, 153, 255),
			System.Drawing.Color.FromArgb(102, 204, 204),
			System.Drawing.Color.FromArgb(102, 102, 102)
		};
	}

	/// <summary>
	/// A null curve is checked before list.Count, so the null list never gets dereferenced, and no
	/// selected rows also hides the graph. Each subset gets one point per standard duration, with x
	/// in hours. AB and ABC curves plot fitted curves only. Table curves plot table values, plus
	/// fitted copies when showFitted is on. Because subsetIndex is passed by reference, three table
	/// curves with the overlay use subsets 0-2 for the table and 3-5 for " (fitted)".
	/// </summary>
	internal static void PlotIdfCurves(IdfCurve idf, Gigasoft.ProEssentials.Pesgo pesgo, DataGridView dataGridView, bool hourly, string units, bool showFitted, bool logScale, bool transparent, Gigasoft.ProEssentials.Enums.LineType lineType = Gigasoft.ProEssentials.Enums.LineType.DotLine2)
	{
		List<PowerCurveFit> list = idf?.ReadSelectedPoints(dataGridView);
		if (idf == null || list.Count == 0)
		{
			pesgo.Visible = false;
			return;
		}
		pesgo.PeData.Points = FormEventDurationAnalysis.DurationMinutes.Length;
		pesgo.PeFunction.UndoZoom();
		int subsetIndex = 0;
		int num = list.Count;
		List<float> list2 = new List<float>();
		List<float> list3 = new List<float>();
		if (idf.Kind == IDFType.AB || idf.Kind == IDFType.ABC)
		{
			pesgo.PeData.Subsets = num;
			FormIDF.PlotFittedCurves(pesgo, list, hourly, list2, list3, string.Empty, ref subsetIndex, lineType, transparent);
		}
		else if (idf.UsesRainfallTable)
		{
			int[] array = idf.MapDurationColumns(dataGridView);
			if (showFitted)
			{
				pesgo.PeData.Subsets = num * 2;
				FormIDF.PlotTabularCurves(pesgo, list, dataGridView, array, list2, list3, string.Empty, ref subsetIndex, lineType, idf.NeedsHourSuffix, transparent);
				FormIDF.PlotFittedCurves(pesgo, list, hourly, list2, list3, " (fitted)", ref subsetIndex, Gigasoft.ProEssentials.Enums.LineType.WideDashLine, transparent);
			}
			else
			{
				pesgo.PeData.Subsets = num;
				FormIDF.PlotTabularCurves(pesgo, list, dataGridView, array, list2, list3, string.Empty, ref subsetIndex, lineType, idf.NeedsHourSuffix, transparent);
			}
		}
		FormEventDurationAnalysis.PlotSeries(pesgo, true, list2.ToArray(), list3.ToArray(), units, logScale);
	}

	/// <summary>
	/// columns[j] greater than 0 means the grid has a column for standard duration j; durations
	/// without one get -99999 instead of a grid value. With convertDepth, a depth becomes a
	/// per-hour rate, so 30 over 120 minutes gives 30 x 60 / 120 = 15.
	/// </summary>
	private static void PlotTabularCurves(Gigasoft.ProEssentials.Pesgo pesgo, List<PowerCurveFit> curves, DataGridView dataGridView, int[] columns, List<float> xValues, List<float> yValues, string labelSuffix, ref int subsetIndex, Gigasoft.ProEssentials.Enums.LineType lineType, bool convertDepth, bool transparent)
	{
		string labelFormat = FormIDF.GetLabelFormat();
		for (int i = 0; i < curves.Count; i++)
		{
			for (int j = 0; j < FormEventDurationAnalysis.DurationMinutes.Length; j++)
			{
				xValues.Add((float)FormEventDurationAnalysis.DurationMinutes[j] / 60f);
				if (columns[j] > 0)
				{
					float value = AppHelpers.ToFloatOrZero(dataGridView.Rows[curves[i].Ordinal].Cells[columns[j]].Value);
					if (convertDepth)
					{
						value = value * 60f / (float)FormEventDurationAnalysis.DurationMinutes[j];
					}
					yValues.Add(value);
				}
				else
				{
					yValues.Add(-99999f);
				}
			}
			pesgo.PeColor.SubsetColors[subsetIndex] = FormIDF.GetSubsetColor(curves[i].Color, transparent);
			pesgo.PePlot.SubsetLineTypes[subsetIndex] = lineType;
			pesgo.PeString.SubsetLabels[subsetIndex] = string.Format(labelFormat, curves[i].Year) + labelSuffix;
			subsetIndex++;
		}
	}

	/// <summary>
	/// Transparency keeps the RGB and sets alpha to 128.
	/// </summary>
	private static System.Drawing.Color GetSubsetColor(System.Drawing.Color color, bool transparent)
	{
		if (transparent)
		{
			color = System.Drawing.Color.FromArgb(128, (int)color.R, (int)color.G, (int)color.B);
		}
		return color;
	}

	/// <summary>
	/// Evaluates coefficient / (t + offset)^exponent, with t in hours when hourly and in minutes
	/// otherwise. For coefficient 1000, offset 10, exponent 0.8 and 50 minutes, that is 1000 /
	/// 60^0.8 ≈ 1000 / 26.45 ≈ 37.8.
	/// </summary>
	private static void PlotFittedCurves(Gigasoft.ProEssentials.Pesgo pesgo, List<PowerCurveFit> curves, bool hourly, List<float> xValues, List<float> yValues, string labelSuffix, ref int subsetIndex, Gigasoft.ProEssentials.Enums.LineType lineType, bool transparent)
	{
		string labelFormat = FormIDF.GetLabelFormat();
		for (int i = 0; i < curves.Count; i++)
		{
			for (int j = 0; j < FormEventDurationAnalysis.DurationMinutes.Length; j++)
			{
				float hours = (float)FormEventDurationAnalysis.DurationMinutes[j] / 60f;
				xValues.Add(hours);
				if (hourly)
				{
					yValues.Add((float)(curves[i].Coefficient / System.Math.Pow((double)hours + curves[i].Offset, curves[i].Exponent)));
				}
				else
				{
					yValues.Add((float)(curves[i].Coefficient / System.Math.Pow((double)FormEventDurationAnalysis.DurationMinutes[j] + curves[i].Offset, curves[i].Exponent)));
				}
			}
			pesgo.PeColor.SubsetColors[subsetIndex] = FormIDF.GetSubsetColor(curves[i].Color, transparent);
			pesgo.PePlot.SubsetLineTypes[subsetIndex] = lineType;
			pesgo.PeString.SubsetLabels[subsetIndex] = string.Format(labelFormat, curves[i].Year) + labelSuffix;
			subsetIndex++;
		}
	}

	/// <summary>
	/// Language 0 uses "{0} y", so year 100 gives the label "100 y"; other languages take the
	/// format from localized string 8530.
	/// </summary>
	internal static string GetLabelFormat()
	{
		if (Localizer2.GetLanguage() == 0)
		{
			return "{0} y";
		}
		return Localizer2.GetLocalizedString("8530");
	}

	/// <summary>
	/// After any key, Ctrl+A or Delete included, the mouse-up selection logic runs with null event
	/// args, which it does not read.
	/// </summary>
	private void lstIDF_KeyUp(object sender, KeyEventArgs e)
	{
		bool ctrlDown = System.Windows.Forms.Control.ModifierKeys == Keys.Control;
		if (e.KeyCode == Keys.A && ctrlDown)
		{
			this.lstIDF.SelectAll();
		}
		else if (e.KeyCode == Keys.Delete)
		{
			this.DeleteSelected();
		}
		this.lstIDF_MouseUp(sender, null);
	}

	/// <summary>
	/// Central selection handler. If the current curve is dirty and fails to save, the selection
	/// goes back to that curve by reference, or else by its name or last index. Exactly one
	/// selected item shows its curve. No selection or multiple selections disable the editor.
	/// </summary>
	private void lstIDF_MouseUp(object sender, MouseEventArgs e)
	{
		IdfCurve idf = null;
		if (this.isDirty)
		{
			string text = null;
			if (this.grid.Tag is IdfCurve)
			{
				idf = (IdfCurve)this.grid.Tag;
				text = idf.Name;
			}
			if (!this.SaveCurrent())
			{
				this.lstIDF.ClearSelected();
				if (!this.SelectIdf(idf))
				{
					AppHelpers.SelectListBoxItem(this.lstIDF, text, FormIDF.lastSelectedIndex);
				}
				return;
			}
		}
		if (this.lstIDF.SelectedItems.Count <= 1 && this.lstIDF.SelectedItems.Count != 0)
		{
			if (this.lstIDF.SelectedItems.Count == 1)
			{
				this.SetEditorEnabled(true);
				FormIDF.lastSelectedIndex = this.lstIDF.SelectedIndex;
				if (this.lstIDF.SelectedIndex >= 0)
				{
					idf = (IdfCurve)this.lstIDF.Items[this.lstIDF.SelectedIndex].Tag;
					this.ShowIdf(idf);
					return;
				}
				this.SetEditorEnabled(false);
			}
			return;
		}
		this.SetEditorEnabled(false);
		this.lstIDF.Refresh();
	}

	/// <summary>
	/// Matches by reference, not by name, so it finds the curve even after its name text changed.
	/// </summary>
	private bool SelectIdf(IdfCurve idf)
	{
		if (idf == null)
		{
			return false;
		}
		for (int i = 0; i < this.lstIDF.Items.Count; i++)
		{
			if (this.lstIDF.Items[i].Tag == idf)
			{
				this.lstIDF.SelectedIndex = i;
				return true;
			}
		}
		return false;
	}

	private void AddIdf(IDFType kind)
	{
		if (!this.CanAddIdf())
		{
			return;
		}
		IdfCurve idf = this.CreateIdf(kind);
		this.AddToList(idf);
	}

	/// <summary>
	/// ShowIdf makes the new curve current before it is added to the list. Pause then marks it
	/// unsaved so CommitChanges will consider it, and focus goes to the name box for renaming.
	/// </summary>
	private void AddToList(IdfCurve idf)
	{
		if (idf == null)
		{
			return;
		}
		this.ShowIdf(idf);
		FormAquifer.AddListItem(this.lstIDF, idf, idf.Name);
		this.Pause();
		this.SetEditorEnabled(true);
		this.txtName.Focus();
	}

	/// <summary>
	/// Refused, with help shown, while either run-manager check is true. Otherwise pending edits
	/// must save before a new curve may replace them in the editor.
	/// </summary>
	private bool CanAddIdf()
	{
		if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
		{
			if (this.isDirty && !this.SaveCurrent())
			{
				return false;
			}
			return true;
		}
		else
		{
			this.formMain.GetRealtimeRunManager().ShowHelp();
		}
		return false;
	}

	/// <summary>
	/// A drop in item count is how a deletion is detected. The current curve is then dropped from
	/// the grid without saving its edits, and the selection logic runs again.
	/// </summary>
	private void DeleteSelected()
	{
		int count = this.lstIDF.Items.Count;
		FormAquifer.DeleteSelectedAquifers(this.lstIDF, null, null);
		if (count > this.lstIDF.Items.Count)
		{
			this.grid.Tag = null;
			this.isDirty = false;
			this.isListChanged = true;
			this.lstIDF_MouseUp(null, null);
		}
	}

	/// <summary>
	/// Loads the chosen file into the current curve object itself, keeping its existing name, then
	/// shows and redraws it and marks it dirty.
	/// </summary>
	private void ImportFromFile(object sender, System.EventArgs e)
	{
		if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			try
			{
				openFileDialog.Title = this.Text;
				openFileDialog.Filter = IdfCurve.GetFileFilter();
				openFileDialog.CheckFileExists = true;
				openFileDialog.AddExtension = true;
				if (openFileDialog.ShowDialog() != DialogResult.Cancel)
				{
					IdfCurve idf;
					this.GetCurrentIdf(out idf);
					if (idf != null)
					{
						string text = idf.Name;
						if (idf.Load(openFileDialog.FileName))
						{
							idf.Name = text;
							this.ShowIdf(idf);
							this.Pause();
							this.RefreshGraph();
						}
					}
				}
			}
			catch (System.Exception exception)
			{
				AppHelpers.ShowErrorDialog(exception, null);
			}
			finally
			{
				openFileDialog.Dispose();
				openFileDialog = null;
			}
			return;
		}
		this.formMain.GetRealtimeRunManager().ShowHelp();
	}

	/// <summary>
	/// Both flags are cleared before Close, so FormClosing's CommitChanges finds nothing to save or
	/// delete.
	/// </summary>
	private void btnCancel_Click(object sender, System.EventArgs e)
	{
		this.isListChanged = false;
		this.isDirty = false;
		base.Close();
	}

	/// <summary>
	/// Text boxes only mark dirty. NComboBox senders also redraw, and the two unit combos
	/// recalculate as well, unless ShowIdf is loading.
	/// </summary>
	private void cmbTimeUnits_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		this.Pause();
		if (sender is NComboBox)
		{
			this.RefreshGraph();
		}
		if (sender == this.cmbRainUnits || sender == this.cmbTimeUnits)
		{
			if (!this.isLoading)
			{
				this.Recalculate();
			}
		}
	}

	/// <summary>
	/// A failed commit, such as a rejected name or a cancelled prompt, keeps the dialog open.
	/// Otherwise the bounds are stored for the next instance and the menus are released.
	/// </summary>
	private void FormIDF_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (!this.CommitChanges())
		{
			e.Cancel = true;
			return;
		}
		this.Owner = null;
		FormIDF.lastBounds = this.Bounds;
		this.gridCommands.ConfigureContextMenu();
		AppHelpers.DisposeContextMenu(this.graphContextMenu);
	}

	private void graph_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (e != null && e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				this.graphContextMenu.Show(sender, System.Windows.Forms.Cursor.Position);
			}
		}
		catch (System.Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Loading runs after the form is shown and painted. A row is preselected only in row-picker
	/// mode with a positive duration.
	/// </summary>
	private void FormIDF_Shown(object sender, System.EventArgs e)
	{
		this.Refresh();
		this.LoadIdfList();
		if (this.selectRowOnOpen && this.selectedDuration > 0.0)
		{
			this.SelectDurationRow();
		}
	}

	/// <summary>
	/// Compares the integer conversion of column 0 with the double, so a selectedDuration of 2.5
	/// never matches; only the first matching row is selected.
	/// </summary>
	private void SelectDurationRow()
	{
		this.grid.ClearSelection();
		for (int i = 0; i < this.grid.Rows.Count; i++)
		{
			if (AppHelpers.ToIntOrZero(this.grid.Rows[i].Cells[0].Value) == this.selectedDuration)
			{
				this.grid.Rows[i].Selected = true;
				return;
			}
		}
	}

	private void LoadIdfList()
	{
		try
		{
			List<IdfCurve> curves = IdfCurve.LoadAll();
			this.FillList(curves);
			this.lstIDF_MouseUp(this.lstIDF, null);
			this.ActiveControl = this.lstIDF;
		}
		catch (System.Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// If several curves carry selectedName, the last wins; an out-of-range saved index leaves
	/// nothing selected. The passed list is emptied afterwards, and the list items keep the curves.
	/// </summary>
	private void FillList(List<IdfCurve> curves)
	{
		this.lstIDF.Items.Clear();
		if (curves.Count > 0)
		{
			List<NListBoxItem> list = new List<NListBoxItem>();
			foreach (IdfCurve current in curves)
			{
				if (this.selectedName != null && this.selectedName == current.Name)
				{
					FormIDF.lastSelectedIndex = list.Count;
				}
				NListBoxItem nListBoxItem = new NListBoxItem(current.Name);
				nListBoxItem.Tag = current;
				list.Add(nListBoxItem);
			}
			object[] items = list.ToArray();
			this.lstIDF.AddItems(items);
			if (FormIDF.lastSelectedIndex < this.lstIDF.Items.Count)
			{
				this.lstIDF.SelectedIndex = FormIDF.lastSelectedIndex;
			}
		}
		curves.Clear();
	}

	/// <summary>
	/// The saved bounds are applied only if they exceed the current size in both directions. The
	/// list toolbar is placed just above the list's top-right corner.
	/// </summary>
	private void FormIDF_Load(object sender, System.EventArgs e)
	{
		this.BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
		AppHelpers.ApplyGridStyle(this.grid, false, 46, false);
		this.grid.ScrollBars = ScrollBars.Both;
		this.grid.TabStop = false;
		this.grid.AllowUserToResizeColumns = true;
		this.grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
		this.graph.Visible = false;
		if (FormIDF.lastBounds.Width > this.Width && FormIDF.lastBounds.Height > this.Height)
		{
			this.Bounds = FormIDF.lastBounds;
		}
		this.barCommands.Location = new System.Drawing.Point(this.lstIDF.Bounds.Right - this.barCommands.Width + 2, this.lstIDF.Location.Y - this.barCommands.Height);
		this.picEquationABC.BackgroundImageLayout = ImageLayout.Stretch;
		this.picEquationAC.BackgroundImageLayout = ImageLayout.Stretch;
	}

	/// <summary>
	/// NOAA and Canada curves come from readers that are themselves IdfCurve objects, so a
	/// successful read returns the reader with its calculations run and the mixed palette applied;
	/// a failed read returns null. Other kinds start as default curves named uniquely from "IDF".
	/// </summary>
	private IdfCurve CreateIdf(IDFType kind)
	{
		IdfCurve idf;
		if (kind != IDFType.NOAA && kind != IDFType.Canada)
		{
			idf = new IdfCurve();
			idf.Kind = kind;
			idf.Name = this.GetUniqueName("IDF");
			idf.InitializeDefaults();
			return idf;
		}
		NoaaIdfReader reader;
		if (kind != IDFType.NOAA)
		{
			reader = new CanadaIdfReader();
		}
		else
		{
			reader = new NoaaIdfReader();
		}
		if (!reader.ReadFile())
		{
			idf = null;
		}
		else
		{
			idf = reader;
			if (idf != null)
			{
				idf.RunCalculations();
			}
			reader.ApplyColors(this.GetMixedColors());
		}
		return idf;
	}

	/// <summary>
	/// All current list names serve as both name collections for MakeUniqueId.
	/// </summary>
	private string GetUniqueName(string baseName = "IDF")
	{
		Dictionary<string, IdfCurve> dictionary = this.GetIdfsByName(null);
		Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
		foreach (string current in dictionary.Keys)
		{
			dictionary2.Add(current, current);
		}
		return FormAquifer.MakeUniqueId(baseName, dictionary2, dictionary2);
	}

	/// <summary>
	/// isLoading suppresses handlers while the controls are filled and is cleared in finally even
	/// on error. The description label sits under the equation pictures for table curves and takes
	/// the fitting label's place otherwise. The grid commands are rebuilt and the four commands
	/// appended, then the graph is redrawn and the curve marked clean.
	/// </summary>
	private void ShowIdf(IdfCurve idf)
	{
		try
		{
			this.isLoading = true;
			this.grid.Tag = idf;
			this.txtName.Text = idf.Name;
			this.txtDesc.Text = idf.Notes;
			idf.RefreshGrid(this.grid);
			this.SelectRainUnits(idf.IntensityUnits);
			FormIDF.SelectUnitsForIdf(this.cmbTimeUnits, idf);
			if (idf.UsesRainfallTable)
			{
				if (idf.UseAbc)
				{
					this.optEquationABC.Checked = true;
				}
				else
				{
					this.optEquationAC.Checked = true;
				}
				this.SetFittingVisible(true);
				this.lblDesc.Location = new System.Drawing.Point(this.lblDesc.Location.X, this.picEquationAC.Bounds.Bottom + 3);
			}
			else
			{
				this.SetFittingVisible(false);
				this.lblDesc.Location = this.lblFittingEquation.Location;
			}
			this.txtDesc.Location = new System.Drawing.Point(this.txtDesc.Location.X, this.lblDesc.Bounds.Bottom + 6);
			this.LayoutControls();
			this.gridCommands.RefreshCommands();
			this.addDurationCommand.Enabled = (this.defaultProfileCommand.Enabled = idf.UsesRainfallTable);
			this.gridCommands.AddCommandAt(this.addDurationCommand, -1);
			this.gridCommands.AddCommandAt(this.defaultProfileCommand, -1);
			this.gridCommands.AddCommandAt(this.profileGroupCommand, -1);
			this.gridCommands.AddCommandAt(this.resetFlagCommand, -1);
			this.pageCommandOne.Enabled = idf.UsesRainfallTable;
			this.UncheckColorSchemes();
		}
		finally
		{
			this.isLoading = false;
		}
		this.RefreshGraph();
		this.isDirty = false;
	}

	private void SetFittingVisible(bool visible)
	{
		this.lblFittingEquation.Visible = visible;
		this.optEquationABC.Visible = (this.picEquationABC.Visible = visible);
		this.optEquationAC.Visible = (this.picEquationAC.Visible = visible);
	}

	/// <summary>
	/// Empty units select nothing. Units not in the list select index 0 and overwrite the curve's
	/// TimeUnits with that item's text.
	/// </summary>
	internal static void SelectUnitsForIdf(ComboBoxWithDefaultText comboBox, IdfCurve idf)
	{
		if (string.IsNullOrEmpty(idf.TimeUnits))
		{
			comboBox.SelectedIndex = -1;
			return;
		}
		for (int i = 0; i < comboBox.Items.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(comboBox.Items[i].Text, idf.TimeUnits))
			{
				comboBox.SelectedIndex = i;
				comboBox.Refresh();
				return;
			}
		}
		comboBox.SelectedIndex = 0;
		idf.TimeUnits = comboBox.Items[0].Text;
	}

	/// <summary>
	/// The list is refilled first because its entries depend on the curve kind; units not offered
	/// clear the selection.
	/// </summary>
	private void SelectRainUnits(string units)
	{
		this.FillRainUnits();
		if (!string.IsNullOrEmpty(units))
		{
			for (int i = 0; i < this.cmbRainUnits.Items.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(this.cmbRainUnits.Items[i].Text, units))
				{
					this.cmbRainUnits.SelectedIndex = i;
					this.cmbRainUnits.Refresh();
					return;
				}
			}
		}
		this.cmbRainUnits.SelectedIndex = -1;
		this.cmbRainUnits.Refresh();
	}

	/// <summary>
	/// Refused, with help shown, while either run-manager check is true. The name is validated and,
	/// if it differs ignoring case and spaces, applied through TrySetName and the list item. Only
	/// then are the notes, units, equation choice and grid values copied in. Any failure returns
	/// false and leaves isDirty set.
	/// </summary>
	private bool SaveCurrent()
	{
		if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
		{
			IdfCurve idf;
			this.GetCurrentIdf(out idf);
			if (idf == null)
			{
				return true;
			}
			string text;
			if (!this.ValidateName(idf, out text))
			{
				return false;
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(idf.Name, text))
			{
				string text2;
				if (!idf.TrySetName(text, out text2))
				{
					FormMessage.ShowTextWithCaptionAndIcon(text2, this.Text, System.Windows.Forms.MessageBoxIcon.Hand);
					this.txtName.Focus();
					this.txtName.SelectAll();
					return false;
				}
				this.RenameListItem(idf);
			}
			idf.Notes = this.txtDesc.Text;
			idf.IntensityUnits = this.cmbRainUnits.Text;
			idf.TimeUnits = this.cmbTimeUnits.Text;
			idf.UseAbc = this.optEquationABC.Checked;
			idf.ReadFromGrid(this.grid);
			idf.IsCalculated = true;
			this.isDirty = false;
			return true;
		}
		else
		{
			this.formMain.GetRealtimeRunManager().ShowHelp();
		}
		return false;
	}

	private void RenameListItem(IdfCurve idf)
	{
		for (int i = 0; i < this.lstIDF.Items.Count; i++)
		{
			IdfCurve item = this.lstIDF.Items[i].Tag as IdfCurve;
			if (item != null && idf == item)
			{
				this.lstIDF.Items[i].Text = idf.Name;
				this.lstIDF.Refresh();
				return;
			}
		}
	}

	/// <summary>
	/// The trimmed text must be non-empty and must not equal another listed curve's name under the
	/// dictionary's case-sensitive default comparer.
	/// </summary>
	private bool ValidateName(IdfCurve idf, out string name)
	{
		name = this.txtName.Text.Trim();
		if (string.IsNullOrEmpty(name))
		{
			FormMessage.ShowTextWithCaptionAndIcon(AppHelpers.FormatCaption(this.lblName.Text), this.Text, System.Windows.Forms.MessageBoxIcon.Hand);
			this.txtName.Focus();
			return false;
		}
		Dictionary<string, IdfCurve> dictionary = this.GetIdfsByName(idf);
		if (dictionary.ContainsKey(name))
		{
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4942"), this.Text, System.Windows.Forms.MessageBoxIcon.Hand);
			this.txtName.Focus();
			this.txtName.SelectAll();
			return false;
		}
		return true;
	}

	/// <summary>
	/// The excluded curve is skipped by reference. Two listed curves with the same name make
	/// Dictionary.Add throw ArgumentException.
	/// </summary>
	private Dictionary<string, IdfCurve> GetIdfsByName(IdfCurve excluded)
	{
		Dictionary<string, IdfCurve> dictionary = new Dictionary<string, IdfCurve>();
		for (int i = 0; i < this.lstIDF.Items.Count; i++)
		{
			IdfCurve idf = this.lstIDF.Items[i].Tag as IdfCurve;
			if (idf != null && excluded != idf)
			{
				dictionary.Add(idf.Name, idf);
			}
		}
		return dictionary;
	}

	private void GetCurrentIdf(out IdfCurve idf)
	{
		idf = null;
		if (this.grid.Tag is IdfCurve)
		{
			idf = (IdfCurve)this.grid.Tag;
		}
	}

	/// <summary>
	/// Close raises FormClosing, which calls CommitChanges again; by then both flags are normally
	/// clear, so the second pass does nothing.
	/// </summary>
	private void btnOK_Click(object sender, System.EventArgs e)
	{
		if (!this.CommitChanges())
		{
			return;
		}
		if (this.selectionEnabled && !this.AcceptSelection())
		{
			return;
		}
		this.SetAccepted(true);
		base.Close();
	}

	/// <summary>
	/// Needs exactly one selected curve. In row mode it also needs one selected row with a non-null
	/// key, whose duration and coefficients are captured before the name and hour flag are stored.
	/// </summary>
	private bool AcceptSelection()
	{
		IdfCurve idf;
		this.GetCurrentIdf(out idf);
		if (this.lstIDF.SelectedItems.Count <= 1 && this.lstIDF.SelectedItems.Count != 0 && idf != null)
		{
			if (this.selectRowOnOpen)
			{
				DataGridViewSelectedRowCollection selectedRows = this.grid.SelectedRows;
				if (selectedRows != null && selectedRows.Count == 1 && selectedRows[0].Cells[0].Value != null)
				{
					this.selectedDuration = this.GetRowDuration(selectedRows[0]);
					this.selectedCurve = new PowerCurveFit();
					this.selectedCurve.ReadFromRow(selectedRows[0], idf);
				}
				else
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9653"), System.Windows.Forms.MessageBoxIcon.Hand);
					return false;
				}
			}
			this.selectedName = idf.Name;
			this.useHourUnits = (this.cmbTimeUnits.SelectedIndex == 1);
			return true;
		}
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9651"), System.Windows.Forms.MessageBoxIcon.Hand);
		return false;
	}

	private double GetRowDuration(DataGridViewRow row)
	{
		bool valueType = FormIDF.IsValueTypeColumn(this.grid);
		return FormIDF.ReadRowDuration(row, valueType);
	}

	/// <summary>
	/// A value-typed column 0 is read as the number itself; otherwise the row index looks up the
	/// static return-period table, so row 0 maps to its first entry.
	/// </summary>
	internal static double ReadRowDuration(DataGridViewRow row, bool valueType)
	{
		if (valueType)
		{
			return AppHelpers.ToDoubleOrZero(row.Cells[0].Value);
		}
		return (double)FormEventDurationAnalysis.ReturnPeriods[row.Index];
	}

	/// <summary>
	/// A column without a ValueType counts as not value-typed.
	/// </summary>
	internal static bool IsValueTypeColumn(DataGridView dataGridView)
	{
		bool result = false;
		if (dataGridView.Columns[0].ValueType != null)
		{
			result = dataGridView.Columns[0].ValueType.IsValueType;
		}
		return result;
	}

	/// <summary>
	/// The form is disabled during the prompts and file work and re-enabled in finally unless it
	/// was disposed. Deletion is handled before saving. An exception is shown and returns false,
	/// leaving isListChanged set.
	/// </summary>
	private bool CommitChanges()
	{
		if (this.isDirty && !this.SaveCurrent())
		{
			return false;
		}
		try
		{
			this.Enabled = false;
			if (this.isListChanged)
			{
				if (!this.DeleteRemovedFiles())
				{
					return false;
				}
				if (!this.SaveModified())
				{
					return false;
				}
			}
			this.isListChanged = false;
			return true;
		}
		catch (System.Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			if (!this.IsDisposed)
			{
				this.Enabled = true;
			}
		}
		return false;
	}

	/// <summary>
	/// Offers every curve flagged IsCalculated. Cancel aborts the commit, Yes saves them all, and
	/// No continues without saving.
	/// </summary>
	private bool SaveModified()
	{
		List<IdfCurve> list = this.GetModified();
		if (list.Count > 0)
		{
			DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("9654") + "\r\n\r\n" + this.JoinNames(list), MessageButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
			if (dlgResult == DlgResult.Cancel)
			{
				return false;
			}
			if (dlgResult == DlgResult.Yes)
			{
				this.SaveAll(list);
			}
		}
		return true;
	}

	private void SaveAll(List<IdfCurve> curves)
	{
		for (int i = 0; i < curves.Count; i++)
		{
			curves[i].Save();
		}
	}

	/// <summary>
	/// Names are separated by CRLF; an empty list would give null, which SaveModified avoids by
	/// calling this only for a non-empty list.
	/// </summary>
	private string JoinNames(List<IdfCurve> curves)
	{
		string text = null;
		for (int i = 0; i < curves.Count; i++)
		{
			if (text == null)
			{
				text = curves[i].Name;
			}
			else
			{
				text = text + "\r\n" + curves[i].Name;
			}
		}
		return text;
	}

	private List<IdfCurve> GetModified()
	{
		List<IdfCurve> list = new List<IdfCurve>();
		for (int i = 0; i < this.lstIDF.Items.Count; i++)
		{
			IdfCurve idf = this.lstIDF.Items[i].Tag as IdfCurve;
			if (idf != null && idf.IsCalculated)
			{
				list.Add(idf);
			}
		}
		return list;
	}

	/// <summary>
	/// A single Yes/No confirms the whole batch, and No aborts the commit. Each file deletion that
	/// fails is skipped silently.
	/// </summary>
	private bool DeleteRemovedFiles()
	{
		List<string> list = this.GetRemovedFiles();
		if (list.Count > 0)
		{
			if (FormMessage.ShowTextWithKindCaption(this.FormatDeletePrompt(list), this.Text, MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != DlgResult.Yes)
			{
				return false;
			}
			for (int i = 0; i < list.Count; i++)
			{
				try
				{
					System.IO.File.Delete(list[i]);
				}
				catch
				{
				}
			}
		}
		return true;
	}

	/// <summary>
	/// A file is removed if no listed curve has its base name and none was loaded from that path.
	/// IsRenamedFile deletes a renamed curve's old file as a side effect, so that file is never
	/// listed or confirmed.
	/// </summary>
	private List<string> GetRemovedFiles()
	{
		List<string> list = new List<string>();
		Dictionary<string, IdfCurve> dictionary = this.GetIdfsByName(null);
		List<string> list2 = IdfCurve.ListFiles();
		for (int i = 0; i < list2.Count; i++)
		{
			string text = System.IO.Path.GetFileNameWithoutExtension(list2[i]);
			if (!dictionary.ContainsKey(text) && !this.IsRenamedFile(list2[i], dictionary))
			{
				list.Add(list2[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// A match on SourcePath means the file belongs to a curve whose name changed; that file is
	/// deleted here at once and reported as handled.
	/// </summary>
	private bool IsRenamedFile(string path, Dictionary<string, IdfCurve> curves)
	{
		foreach (IdfCurve current in curves.Values)
		{
			if (current.SourcePath == path)
			{
				try
				{
					System.IO.File.Delete(path);
				}
				catch
				{
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// One file uses a single-name message; several get a count line followed by one name per line.
	/// </summary>
	private string FormatDeletePrompt(List<string> paths)
	{
		if (paths.Count == 1)
		{
			return string.Format(Localizer2.GetLocalizedString("1303"), System.IO.Path.GetFileNameWithoutExtension(paths[0]));
		}
		string text = string.Format(Localizer2.GetLocalizedString("9655"), paths.Count) + "\r\n";
		for (int i = 0; i < paths.Count; i++)
		{
			text = text + "\r\n" + System.IO.Path.GetFileNameWithoutExtension(paths[i]);
		}
		return text;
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
	/// Designer layout; the constructor and LayoutControls later move and resize most of these
	/// controls, and the client size set here is replaced in the constructor.
	/// </summary>
	private void InitializeComponent()
	{
		DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
		this.lstIDF = new ThemedListBox();
		this.lblList = new Label();
		this.cmbTimeUnits = new ComboBoxWithDefaultText();
		this.lblTimeUnits = new Label();
		this.lblRainUnits = new Label();
		this.txtName = new CaptionTextBox();
		this.cmbRainUnits = new ComboBoxWithDefaultText();
		this.lblName = new Label();
		this.grid = new ScrollableDataGridView();
		this.graph = new Gigasoft.ProEssentials.Pesgo();
		this.btnCancel = new NButton();
		this.barCommands = new StyledToolbar();
		this.btnOK = new NButton();
		this.lblDesc = new Label();
		this.txtDesc = new CaptionTextBox();
		this.optEquationAC = new NRadioButton();
		this.optEquationABC = new NRadioButton();
		this.lblFittingEquation = new Label();
		this.picEquationABC = new PictureBox();
		this.picEquationAC = new PictureBox();
		((System.ComponentModel.ISupportInitialize)this.grid).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.picEquationABC).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.picEquationAC).BeginInit();
		base.SuspendLayout();
		this.lstIDF.CheckBoxDataMember = "";
		this.lstIDF.IntegralHeight = false;
		this.lstIDF.Location = new System.Drawing.Point(12, 29);
		this.lstIDF.Name = "lstIDF";
		this.lstIDF.SelectionMode = SelectionMode.MultiExtended;
		this.lstIDF.Size = new System.Drawing.Size(158, 324);
		this.lstIDF.TabIndex = 5;
		this.lblList.AutoSize = true;
		this.lblList.Location = new System.Drawing.Point(9, 13);
		this.lblList.Name = "lblList";
		this.lblList.Size = new System.Drawing.Size(48, 13);
		this.lblList.TabIndex = 4;
		this.lblList.Text = "IDF Files";
		this.cmbTimeUnits.DefaultText = null;
		this.cmbTimeUnits.ListProperties.CheckBoxDataMember = "";
		this.cmbTimeUnits.ListProperties.DataSource = null;
		this.cmbTimeUnits.ListProperties.DisplayMember = "";
		this.cmbTimeUnits.Location = new System.Drawing.Point(270, 84);
		this.cmbTimeUnits.Name = "cmbTimeUnits";
		this.cmbTimeUnits.Size = new System.Drawing.Size(66, 21);
		this.cmbTimeUnits.TabIndex = 13;
		this.lblTimeUnits.AutoSize = true;
		this.lblTimeUnits.Location = new System.Drawing.Point(175, 88);
		this.lblTimeUnits.Name = "lblTimeUnits";
		this.lblTimeUnits.Size = new System.Drawing.Size(55, 13);
		this.lblTimeUnits.TabIndex = 14;
		this.lblTimeUnits.Text = "Time units";
		this.lblRainUnits.AutoSize = true;
		this.lblRainUnits.Location = new System.Drawing.Point(175, 58);
		this.lblRainUnits.Name = "lblRainUnits";
		this.lblRainUnits.Size = new System.Drawing.Size(67, 13);
		this.lblRainUnits.TabIndex = 15;
		this.lblRainUnits.Text = "Rainfall units";
		this.txtName.Caption = null;
		this.txtName.SetPasteFilterEnabled(false);
		this.txtName.Location = new System.Drawing.Point(178, 29);
		this.txtName.Name = "txtName";
		this.txtName.Size = new System.Drawing.Size(236, 18);
		this.txtName.TabIndex = 10;
		this.cmbRainUnits.DefaultText = null;
		this.cmbRainUnits.ListProperties.CheckBoxDataMember = "";
		this.cmbRainUnits.ListProperties.DataSource = null;
		this.cmbRainUnits.ListProperties.DisplayMember = "";
		this.cmbRainUnits.Location = new System.Drawing.Point(270, 55);
		this.cmbRainUnits.Name = "cmbRainUnits";
		this.cmbRainUnits.Size = new System.Drawing.Size(66, 21);
		this.cmbRainUnits.TabIndex = 12;
		this.lblName.AutoSize = true;
		this.lblName.Location = new System.Drawing.Point(175, 13);
		this.lblName.Name = "lblName";
		this.lblName.Size = new System.Drawing.Size(38, 13);
		this.lblName.TabIndex = 11;
		this.lblName.Text = "Name:";
		this.grid.AllowUserToAddRows = false;
		this.grid.AllowUserToDeleteRows = false;
		this.grid.AllowUserToResizeColumns = false;
		this.grid.AllowUserToResizeRows = false;
		dataGridViewCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
		dataGridViewCellStyle.BackColor = System.Drawing.SystemColors.Control;
		dataGridViewCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		dataGridViewCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
		dataGridViewCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
		dataGridViewCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
		dataGridViewCellStyle.WrapMode = DataGridViewTriState.True;
		this.grid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
		this.grid.ColumnHeadersHeight = 35;
		this.grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
		this.grid.Location = new System.Drawing.Point(176, 425);
		this.grid.Name = "grid";
		this.grid.RowHeadersVisible = false;
		this.grid.Size = new System.Drawing.Size(158, 80);
		this.grid.TabIndex = 16;
		this.graph.Location = new System.Drawing.Point(420, 29);
		this.graph.Name = "graph";
		this.graph.Size = new System.Drawing.Size(477, 324);
		this.graph.TabIndex = 18;
		this.graph.Text = "pesgo1";
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(921, 658);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 20;
		this.btnCancel.Text = "&Cancel";
		this.barCommands.BackgroundType = BackgroundType.Flat;
		this.barCommands.CommandSize = new System.Drawing.Size(16, 16);
		this.barCommands.HasGripper = false;
		this.barCommands.ImageTextRelation = ImageTextRelation.TextBeforeImage;
		this.barCommands.Location = new System.Drawing.Point(109, 10);
		this.barCommands.Name = "barCommands";
		this.barCommands.Size = new System.Drawing.Size(16, 16);
		this.btnOK.Location = new System.Drawing.Point(840, 658);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 23;
		this.btnOK.Text = "OK";
		this.lblDesc.AutoSize = true;
		this.lblDesc.Location = new System.Drawing.Point(175, 178);
		this.lblDesc.Name = "lblDesc";
		this.lblDesc.Size = new System.Drawing.Size(55, 13);
		this.lblDesc.TabIndex = 25;
		this.lblDesc.Text = "Time units";
		this.txtDesc.Caption = null;
		this.txtDesc.SetPasteFilterEnabled(false);
		this.txtDesc.Location = new System.Drawing.Point(179, 194);
		this.txtDesc.Multiline = true;
		this.txtDesc.Name = "txtDesc";
		this.txtDesc.Size = new System.Drawing.Size(235, 159);
		this.txtDesc.TabIndex = 26;
		this.optEquationAC.ButtonProperties.BorderOffset = 2;
		this.optEquationAC.ButtonProperties.ShowFocusRect = false;
		this.optEquationAC.Location = new System.Drawing.Point(313, 145);
		this.optEquationAC.Name = "optEquationAC";
		this.optEquationAC.Size = new System.Drawing.Size(59, 18);
		this.optEquationAC.TabIndex = 97;
		this.optEquationAC.Text = "Fitting1";
		this.optEquationABC.ButtonProperties.BorderOffset = 2;
		this.optEquationABC.ButtonProperties.ShowFocusRect = false;
		this.optEquationABC.Checked = true;
		this.optEquationABC.Location = new System.Drawing.Point(198, 146);
		this.optEquationABC.Name = "optEquationABC";
		this.optEquationABC.Size = new System.Drawing.Size(100, 18);
		this.optEquationABC.TabIndex = 96;
		this.optEquationABC.TabStop = true;
		this.optEquationABC.Text = "Fitting";
		this.lblFittingEquation.AutoSize = true;
		this.lblFittingEquation.BackColor = System.Drawing.Color.Transparent;
		this.lblFittingEquation.Cursor = Cursors.Default;
		this.lblFittingEquation.ForeColor = System.Drawing.SystemColors.ControlText;
		this.lblFittingEquation.Location = new System.Drawing.Point(175, 118);
		this.lblFittingEquation.Name = "lblFittingEquation";
		this.lblFittingEquation.RightToLeft = RightToLeft.No;
		this.lblFittingEquation.Size = new System.Drawing.Size(82, 13);
		this.lblFittingEquation.TabIndex = 98;
		this.lblFittingEquation.Text = "Fitting equation:";
		this.picEquationABC.BackgroundImage = PCSWMM.Properties.Resources.fittingABC;
		this.picEquationABC.Location = new System.Drawing.Point(222, 136);
		this.picEquationABC.Name = "picEquationABC";
		this.picEquationABC.Size = new System.Drawing.Size(68, 36);
		this.picEquationABC.TabIndex = 99;
		this.picEquationABC.TabStop = false;
		this.picEquationAC.BackgroundImage = PCSWMM.Properties.Resources.fittingAC;
		this.picEquationAC.Location = new System.Drawing.Point(337, 136);
		this.picEquationAC.Name = "picEquationAC";
		this.picEquationAC.Size = new System.Drawing.Size(43, 36);
		this.picEquationAC.TabIndex = 100;
		this.picEquationAC.TabStop = false;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(1041, 552);
		base.Controls.Add(this.picEquationAC);
		base.Controls.Add(this.picEquationABC);
		base.Controls.Add(this.optEquationAC);
		base.Controls.Add(this.optEquationABC);
		base.Controls.Add(this.lblFittingEquation);
		base.Controls.Add(this.txtDesc);
		base.Controls.Add(this.lblDesc);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.graph);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.cmbTimeUnits);
		base.Controls.Add(this.lblTimeUnits);
		base.Controls.Add(this.lblRainUnits);
		base.Controls.Add(this.txtName);
		base.Controls.Add(this.cmbRainUnits);
		base.Controls.Add(this.lblName);
		base.Controls.Add(this.grid);
		base.Controls.Add(this.lstIDF);
		base.Controls.Add(this.lblList);
		base.Controls.Add(this.barCommands);
		base.Name = "FormIDF";
		this.Text = "FormIDF";
		((System.ComponentModel.ISupportInitialize)this.grid).EndInit();
		((System.ComponentModel.ISupportInitialize)this.picEquationABC).EndInit();
		((System.ComponentModel.ISupportInitialize)this.picEquationAC).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
