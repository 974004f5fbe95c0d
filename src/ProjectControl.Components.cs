/*
 * Code for a radar project panel and a popup that names and saves raster expressions.
 * GalleryItemInfo turns a list-kind number into an item count for the active engine's project, and
 * GalleryCallback binds a gallery item and key so that a two-integer callback reaches
 * UpdateItemState. ProjectControl's designer code builds the radar panel, and SyncHostLayout fits
 * the command host to the control. RasterExpression shows an expression read-only and, on Save,
 * either returns a chosen name or writes a named .txt file and raises Saved. Its static helpers
 * list, rename and delete those files in a folder created on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Utility;
using TatukGIS.NDK;

public partial class ProjectControl : UserControl, ITabHost
{
	/// <summary>
	/// One gallery entry: a display label, the list-kind number that GetCount resolves, and a
	/// visibility flag that is true unless the constructor is given false.
	/// </summary>
	private class GalleryItemInfo
	{
		internal string Label;

		/// <summary>
		/// For any kind without its own case, this number is used directly as an index into the
		/// project's Lists, so it must lie within that collection or GetCount fails.
		/// </summary>
		internal int ListKind;

		internal bool IsVisible;

		internal GalleryItemInfo(string label, int listKind, bool isVisible = true)
		{
			Label = label;
			ListKind = listKind;
			IsVisible = isVisible;
		}

		/// <summary>
		/// Item count for a gallery entry; which kinds count as a single item depends on whether
		/// the EPANET engine is active, and all other kinds index the project Lists directly.
		/// </summary>
		internal int GetCount()
		{
			// The main form is read on every call, so the count always reflects the project loaded
			// at that moment.
			FormMain formMain = AppContext.MainForm;
			// The engine is checked first, so one kind number can mean different things: kind 9
			// counts SimpleControls when IsEpanetEngine is true but Lists[9] otherwise.
			if (formMain.IsEpanetEngine())
			{
				switch (ListKind)
				{
				case 8:
				case 12:
					return 1;
				case 9:
					return formMain.GetEpanetProject().SimpleControls.Count;
				case 10:
					return formMain.GetEpanetProject().ControlRules.Count;
				case 13:
					// In EPANET mode kind 13 reports the size of Lists[0].
					return formMain.GetEpanetProject().Lists[0].Count;
				default:
					return formMain.GetEpanetProject().Lists[ListKind].Count;
				}
			}
			// Kinds 1 and 30 count as one item, kind 29 counts ControlRules, and kind 14 uses
			// CountCurveEntries instead of Lists[14].
			switch (ListKind)
			{
			case 1:
			case 30:
				return 1;
			case 29:
				return formMain.GetProject().ControlRules.Count;
			case 14:
				return formMain.GetProject().CountCurveEntries();
			default:
				return formMain.GetProject().Lists[ListKind].Count;
			}
		}
	}

	/// <summary>
	/// Fixes the owner, item and key, so Invoke can serve as a two-int callback that forwards those
	/// values together with the two ints it receives.
	/// </summary>
	private sealed class GalleryCallback
	{
		public ProjectControl Owner;

		public NGalleryItem Item;

		public string Key;

		internal void Invoke(int first, int second)
		{
			Owner.UpdateItemState(Item, Key, first, second);
		}
	}

	private delegate void CompletedHandler();

	private delegate void AddFileDelegate(string fileName, double value, object tag);

	private delegate void RefreshHandler();

	private delegate void LayerAddedHandler(string name, TGIS_LayerVector layer, List<AreaBasedShape> shapes, bool flag);

	private delegate void LayerUpdatedHandler(string name, TGIS_LayerVector layer, List<AreaBasedShape> shapes);

	private delegate bool RadarOptionDelegate(bool value);

	/// <summary>
	/// Resumes the host layout and matches its width to this control and its height to commandBar
	/// before repainting.
	/// </summary>
	internal void SyncHostLayout()
	{
		// The bar height is read before ResumeLayout, so the value used is the one from before any
		// layout that resuming might start.
		int height = this.commandBar.Height;
		commandHost.ResumeLayout();
		commandHost.Width = Width;
		// Only the height is guarded by a comparison; the width is assigned on every call.
		if (commandHost.Height != height)
		{
			commandHost.Height = height;
		}
		// Refresh then invalidates this control and repaints it at once, along with its children.
		commandHost.Invalidate();
		Refresh();
	}

	/// <summary>
	/// The timers were created with this container, so disposing it also disposes refreshTimer and
	/// refreshTimer2.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Layout is suspended while the controls are created and resumed without an immediate pass.
	/// The timers get 50 ms and 60000 ms intervals but are not started, and ImportWorker is made
	/// cancellable.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.pnlRadarProject = new Nevron.UI.WinForm.Controls.NUIPanel();
		this.lblStationLbl = new System.Windows.Forms.Label();
		this.lblRadar = new System.Windows.Forms.Label();
		this.btnSelect = new Nevron.UI.WinForm.Controls.NButton();
		this.lblDateRange = new System.Windows.Forms.Label();
		this.lblTracking2 = new System.Windows.Forms.Label();
		this.lblTracking = new System.Windows.Forms.Label();
		this.chkComponentVectors = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkShowVelocity = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.lblStation = new System.Windows.Forms.Label();
		this.lstFiles = new ScrollableDataGridView();
		this.btnOptions = new Nevron.UI.WinForm.Controls.NButton();
		this.btnProperty = new Nevron.UI.WinForm.Controls.NButton();
		this.label18 = new System.Windows.Forms.Label();
		this.cmbProduct = new ComboBoxWithDefaultText();
		this.lblProduct = new System.Windows.Forms.Label();
		this.lblFiles = new System.Windows.Forms.Label();
		this.barPlay = new StyledToolbar();
		this.playCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.stopCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.chkOverLayST = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkVelocityVector = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.refreshTimer = new System.Windows.Forms.Timer(this.components);
		this.refreshTimer2 = new System.Windows.Forms.Timer(this.components);
		this.ImportWorker = new System.ComponentModel.BackgroundWorker();
		this.gclass84_0 = new TimedContextMenu();
		this.prevStepCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.nextStepCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.pnlRadarProject.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.lstFiles).BeginInit();
		base.SuspendLayout();
		this.pnlRadarProject.Controls.Add(this.lblStationLbl);
		this.pnlRadarProject.Controls.Add(this.lblRadar);
		this.pnlRadarProject.Controls.Add(this.btnSelect);
		this.pnlRadarProject.Controls.Add(this.lblDateRange);
		this.pnlRadarProject.Controls.Add(this.lblTracking2);
		this.pnlRadarProject.Controls.Add(this.lblTracking);
		this.pnlRadarProject.Controls.Add(this.chkComponentVectors);
		this.pnlRadarProject.Controls.Add(this.chkShowVelocity);
		this.pnlRadarProject.Controls.Add(this.lblStation);
		this.pnlRadarProject.Controls.Add(this.lstFiles);
		this.pnlRadarProject.Controls.Add(this.btnOptions);
		this.pnlRadarProject.Controls.Add(this.btnProperty);
		this.pnlRadarProject.Controls.Add(this.label18);
		this.pnlRadarProject.Controls.Add(this.cmbProduct);
		this.pnlRadarProject.Controls.Add(this.lblProduct);
		this.pnlRadarProject.Controls.Add(this.lblFiles);
		this.pnlRadarProject.Controls.Add(this.barPlay);
		this.pnlRadarProject.Controls.Add(this.chkOverLayST);
		this.pnlRadarProject.Controls.Add(this.chkVelocityVector);
		this.pnlRadarProject.FillInfo.Draw = false;
		this.pnlRadarProject.Location = new System.Drawing.Point(3, 40);
		this.pnlRadarProject.Name = "pnlRadarProject";
		this.pnlRadarProject.Size = new System.Drawing.Size(331, 638);
		this.pnlRadarProject.TabIndex = 4;
		this.lblStationLbl.AutoSize = true;
		this.lblStationLbl.Location = new System.Drawing.Point(8, 30);
		this.lblStationLbl.Name = "lblStationLbl";
		this.lblStationLbl.Size = new System.Drawing.Size(73, 13);
		this.lblStationLbl.TabIndex = 120;
		this.lblStationLbl.Text = "Radar station:";
		this.lblRadar.AutoSize = true;
		this.lblRadar.Location = new System.Drawing.Point(8, 8);
		this.lblRadar.Name = "lblRadar";
		this.lblRadar.Size = new System.Drawing.Size(73, 13);
		this.lblRadar.TabIndex = 118;
		this.lblRadar.Text = "Radar station:";
		this.btnSelect.ButtonProperties.BorderOffset = 0;
		this.btnSelect.ButtonProperties.ImageSize = new System.Drawing.Size(24, 24);
		this.btnSelect.Image = Resources.DateRange;
		this.btnSelect.Location = new System.Drawing.Point(284, 105);
		this.btnSelect.Margin = new System.Windows.Forms.Padding(0);
		this.btnSelect.Name = "btnSelect";
		this.btnSelect.Size = new System.Drawing.Size(28, 28);
		this.btnSelect.TabIndex = 116;
		this.btnSelect.UseVisualStyleBackColor = false;
		this.lblDateRange.AutoSize = true;
		this.lblDateRange.Location = new System.Drawing.Point(8, 111);
		this.lblDateRange.Name = "lblDateRange";
		this.lblDateRange.Size = new System.Drawing.Size(31, 13);
		this.lblDateRange.TabIndex = 114;
		this.lblDateRange.Text = "Files:";
		this.lblTracking2.AutoSize = true;
		this.lblTracking2.Location = new System.Drawing.Point(166, 536);
		this.lblTracking2.Name = "lblTracking2";
		this.lblTracking2.Size = new System.Drawing.Size(0, 13);
		this.lblTracking2.TabIndex = 112;
		this.lblTracking.AutoSize = true;
		this.lblTracking.Location = new System.Drawing.Point(166, 514);
		this.lblTracking.Name = "lblTracking";
		this.lblTracking.Size = new System.Drawing.Size(0, 13);
		this.lblTracking.TabIndex = 95;
		this.chkComponentVectors.ButtonProperties.BorderOffset = 2;
		this.chkComponentVectors.Location = new System.Drawing.Point(47, 559);
		this.chkComponentVectors.Name = "chkComponentVectors";
		this.chkComponentVectors.Size = new System.Drawing.Size(153, 19);
		this.chkComponentVectors.TabIndex = 110;
		this.chkComponentVectors.Text = "Component vectors";
		this.chkShowVelocity.ButtonProperties.BorderOffset = 2;
		this.chkShowVelocity.Location = new System.Drawing.Point(14, 515);
		this.chkShowVelocity.Name = "chkShowVelocity";
		this.chkShowVelocity.Size = new System.Drawing.Size(261, 19);
		this.chkShowVelocity.TabIndex = 107;
		this.chkShowVelocity.Text = "WSR-88D PPS vector";
		this.lblStation.AutoSize = true;
		this.lblStation.Location = new System.Drawing.Point(88, 30);
		this.lblStation.Name = "lblStation";
		this.lblStation.Size = new System.Drawing.Size(73, 13);
		this.lblStation.TabIndex = 93;
		this.lblStation.Text = "Radar station:";
		this.lstFiles.AllowUserToAddRows = false;
		this.lstFiles.AllowUserToDeleteRows = false;
		this.lstFiles.AllowUserToResizeColumns = false;
		this.lstFiles.AllowUserToResizeRows = false;
		this.lstFiles.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		this.lstFiles.Location = new System.Drawing.Point(14, 152);
		this.lstFiles.MultiSelect = false;
		this.lstFiles.Name = "lstFiles";
		this.lstFiles.ReadOnly = true;
		this.lstFiles.RowHeadersVisible = false;
		this.lstFiles.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		this.lstFiles.Size = new System.Drawing.Size(298, 282);
		this.lstFiles.TabIndex = 91;
		this.btnOptions.Location = new System.Drawing.Point(237, 30);
		this.btnOptions.Name = "btnOptions";
		this.btnOptions.Size = new System.Drawing.Size(75, 23);
		this.btnOptions.TabIndex = 88;
		this.btnOptions.Text = "Options";
		this.btnOptions.UseVisualStyleBackColor = false;
		this.btnProperty.Location = new System.Drawing.Point(237, 458);
		this.btnProperty.Name = "btnProperty";
		this.btnProperty.Size = new System.Drawing.Size(75, 23);
		this.btnProperty.TabIndex = 87;
		this.btnProperty.Text = "Properties";
		this.btnProperty.UseVisualStyleBackColor = false;
		this.label18.AutoSize = true;
		this.label18.Location = new System.Drawing.Point(8, 92);
		this.label18.Name = "label18";
		this.label18.Size = new System.Drawing.Size(63, 13);
		this.label18.TabIndex = 82;
		this.label18.Text = "Date range:";
		this.cmbProduct.ListProperties.CheckBoxDataMember = "";
		this.cmbProduct.ListProperties.DataSource = null;
		this.cmbProduct.ListProperties.DisplayMember = "";
		this.cmbProduct.Location = new System.Drawing.Point(11, 68);
		this.cmbProduct.Name = "cmbProduct";
		this.cmbProduct.Size = new System.Drawing.Size(301, 21);
		this.cmbProduct.TabIndex = 78;
		this.lblProduct.AutoSize = true;
		this.lblProduct.Location = new System.Drawing.Point(8, 52);
		this.lblProduct.Name = "lblProduct";
		this.lblProduct.Size = new System.Drawing.Size(78, 13);
		this.lblProduct.TabIndex = 81;
		this.lblProduct.Text = "Radar product:";
		this.lblFiles.AutoSize = true;
		this.lblFiles.Location = new System.Drawing.Point(8, 131);
		this.lblFiles.Name = "lblFiles";
		this.lblFiles.Size = new System.Drawing.Size(31, 13);
		this.lblFiles.TabIndex = 80;
		this.lblFiles.Text = "Files:";
		this.barPlay.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[]
		{
			this.playCommand,
			this.stopCommand
		});
		this.barPlay.CommandSize = new System.Drawing.Size(24, 24);
		this.barPlay.HasGripper = false;
		this.barPlay.ImageSize = new System.Drawing.Size(24, 24);
		this.barPlay.Location = new System.Drawing.Point(7, 458);
		this.barPlay.Name = "barPlay";
		this.barPlay.Size = new System.Drawing.Size(64, 34);
		this.playCommand.Properties.ImageInfo.Image = Resources.Play24;
		this.playCommand.Properties.Text = "Play";
		this.playCommand.Properties.TooltipText = "Play the animation";
		this.stopCommand.Properties.ImageInfo.Image = Resources.Stop24;
		this.stopCommand.Properties.Text = "Stop";
		this.stopCommand.Properties.TooltipText = "Stop the animation";
		this.chkOverLayST.ButtonProperties.BorderOffset = 2;
		this.chkOverLayST.Location = new System.Drawing.Point(14, 493);
		this.chkOverLayST.Name = "chkOverLayST";
		this.chkOverLayST.Size = new System.Drawing.Size(248, 19);
		this.chkOverLayST.TabIndex = 106;
		this.chkOverLayST.Text = "WSR-88D PPS storm tracking";
		this.chkVelocityVector.ButtonProperties.BorderOffset = 2;
		this.chkVelocityVector.Location = new System.Drawing.Point(14, 537);
		this.chkVelocityVector.Name = "chkVelocityVector";
		this.chkVelocityVector.Size = new System.Drawing.Size(248, 19);
		this.chkVelocityVector.TabIndex = 109;
		this.chkVelocityVector.Text = "PCSWMM velocity vector";
		this.refreshTimer.Interval = 50;
		this.refreshTimer2.Interval = 60000;
		this.ImportWorker.WorkerSupportsCancellation = true;
		this.gclass84_0.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[]
		{
			this.prevStepCommand,
			this.nextStepCommand
		});
		this.prevStepCommand.Properties.Text = "Set as start date";
		this.nextStepCommand.Properties.Text = "Set as stop date";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
		base.Controls.Add(this.pnlRadarProject);
		base.Name = "ProjectControl";
		base.Size = new System.Drawing.Size(401, 688);
		this.pnlRadarProject.ResumeLayout(false);
		this.pnlRadarProject.PerformLayout();
		((System.ComponentModel.ISupportInitialize)this.lstFiles).EndInit();
		base.ResumeLayout(false);
	}

	private void EnableLoadCommand()
	{
		// currentCommand must already be set when this runs.
		currentCommand.Enabled = true;
	}
}
/// <summary>
/// Callers construct the popup and then call LoadPopup, which records the owner popup and fills the
/// name list.
/// </summary>
public class RasterExpression : MyPopup
{
	/// <summary>
	/// Backing store for the Saved event, changed only through add_Saved and remove_Saved; it is
	/// null while there are no subscribers.
	/// </summary>
	private EventHandler savedHandler;

	private const string FileExtension = ".txt";

	/// <summary>
	/// This stored text, not the box contents, is what Save writes and what LoadPopup scans for
	/// bracketed names.
	/// </summary>
	private string expressionText;

	/// <summary>
	/// Chooses the title and whether Save writes a file or only sets SelectedName.
	/// </summary>
	private bool isNameOnly;

	/// <summary>
	/// Set only by a successful Save in name-only mode; otherwise it keeps its prior value, which
	/// is null unless a caller set it.
	/// </summary>
	internal string SelectedName;

	private IContainer components;

	private NButton btnSave;

	private NButton btnClose;

	private RichTextBox txtExpression;

	private Label lblExpression;

	private ComboBoxWithDefaultText cmbName;

	private Label lblName;

	[SpecialName]
	internal void add_Saved(EventHandler handler)
	{
		// Lock-free add: retry the combine until no other thread has swapped the handler list
		// between the read and the compare-exchange.
		EventHandler eventHandler = this.savedHandler;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref this.savedHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	[SpecialName]
	internal void remove_Saved(EventHandler handler)
	{
		// Same compare-exchange loop as the add accessor; removing a handler that was never added
		// leaves the list as it was.
		EventHandler eventHandler = this.savedHandler;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref this.savedHandler, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public RasterExpression(string expression, bool nameOnly)
	{
		expressionText = expression;
		isNameOnly = nameOnly;
		// This must run before any control is touched, because it creates every control used
		// below.
		InitializeComponent_1();
		FormMain.ApplyButtonTheme(this);
		lblName.Text = Localizer2.GetLocalizedString("22");
		lblExpression.Text = Localizer2.GetLocalizedString("8595");
		btnSave.Text = Localizer2.GetLocalizedString("6314");
		btnClose.Text = Localizer2.GetLocalizedString("3");
		Title = nameOnly ? Localizer2.GetLocalizedString("5952") : Localizer2.GetLocalizedString("324");
		// Lays the buttons out from the right edge of the name box: Close flush right, Save 6 px
		// to its left, both 6 px below the text box, with a 9 px client margin right and below.
		int buttonY = txtExpression.Bounds.Bottom + 6;
		int buttonX = cmbName.Bounds.Right;
		buttonX -= btnClose.Width;
		btnClose.Location = new Point(buttonX, buttonY);
		buttonX -= btnSave.Width + 6;
		btnSave.Location = new Point(buttonX, buttonY);
		// With the designer sizes, the name box ends at x 276 and the text box at y 336. Close
		// therefore spans 201–276 at y 342, Save starts at 120, and the client area becomes 285 by
		// 374.
		int width = btnClose.Bounds.Right + 9;
		ClientSize = new Size(width, btnClose.Bounds.Bottom + 9);
		btnSave.Click += btnSave_Click;
		btnClose.Click += btnClose_Click;
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		// After wrapping, the text box sits 8 px in from the panel top with 16 px less height, so
		// the panel colour shows as a border; the panel colour is set again at the end because the
		// text box colour can change once it is disabled.
		FormRestructure.WrapInPanel(txtExpression);
		Control parent = txtExpression.Parent;
		parent.BackColor = txtExpression.BackColor;
		// Wrap lines 8 px short of the box width.
		txtExpression.RightMargin = txtExpression.Width - 8;
		txtExpression.BorderStyle = BorderStyle.None;
		txtExpression.Dock = DockStyle.None;
		txtExpression.Location = new Point(0, 8);
		txtExpression.Height = parent.Height - 16;
		txtExpression.Font = new Font("Courier New", 9f);
		txtExpression.ReadOnly = true;
		FormReplace.SetRichText(txtExpression, expression);
		// The text is loaded while the box is still enabled; after this the box can take neither
		// input nor focus.
		txtExpression.Enabled = false;
		parent.BackColor = txtExpression.BackColor;
	}

	/// <summary>
	/// Returns the folder with a trailing backslash and creates it on first use, so callers can
	/// append a name plus ".txt" directly.
	/// </summary>
	private static string GetExpressionDirectory()
	{
		string text = AppHelpers.GetAppDataDirectory() + "RasterExpressions\\";
		if (!Directory.Exists(text))
		{
			Directory.CreateDirectory(text);
		}
		return text;
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		ClosePopup();
	}

	private void btnSave_Click(object sender, EventArgs e)
	{
		// The checks run in order (empty name, then characters not allowed in file names); each
		// failure refocuses the name box and keeps the popup open. An exception from saving goes
		// to the error dialog, and ClosePopup is not reached.
		try
		{
			string text = cmbName.Text;
			if (string.IsNullOrEmpty(text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6316"), MessageBoxIcon.Hand);
				cmbName.Focus();
			}
			else if (0 <= text.IndexOfAny(Path.GetInvalidFileNameChars()))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3417"), text), MessageBoxIcon.Hand);
				cmbName.Focus();
			}
			else
			{
				// In name-only mode the name is only handed back through SelectedName; nothing is
				// written and Saved is not raised.
				if (isNameOnly)
				{
					SelectedName = text;
				}
				else
				{
					string path = GetExpressionDirectory() + text + ".txt";
					// An existing file is overwritten only after the user answers Yes; any other
					// answer keeps the popup open.
					if (File.Exists(path) && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5217"), text), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
					{
						cmbName.Focus();
						return;
					}
					// The saved object pairs the stored expression text with the typed name.
					RasterExpression2 rasterExpression = new RasterExpression2(expressionText, text);
					rasterExpression.SaveToFile(path);
					// Saved fires only after the file is written, and carries the new expression
					// object as its payload.
					savedHandler?.Invoke(this, new PayloadEventArgs(rasterExpression));
				}
				ClosePopup();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal void LoadPopup(NPopup ownerPopup, RasterExpression2 current)
	{
		// Assigned before the try block, so the owner is recorded even if listing the folder
		// throws.
		popup = ownerPopup;
		try
		{
			// Every .txt file in the expression folder becomes one name in the list, shown without
			// its extension.
			string[] files = Directory.GetFiles(GetExpressionDirectory(), "*.txt");
			foreach (string text in files)
			{
				string item = Path.GetFileNameWithoutExtension(text);
				// Names are appended to whatever the list already holds; nothing is cleared first.
				cmbName.Items.Add(item);
			}
			// Bracketed names are keyed case-insensitively, so "[Depth]" and "[depth]" count once;
			// each key keeps the index of its first "[", e.g. "[a]+[b]*[a]" gives a=0, b=4.
			Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			string expression = expressionText;
			if (expression != null)
			{
				int openIndex = expression.IndexOf('[');
				// A "[" with no closing "]" after it ends the whole method here, so the combo text
				// is then not set from the current expression.
				while (0 <= openIndex)
				{
					int closeIndex = expression.IndexOf(']', openIndex + 1);
					// IndexOf returns -1 when no "]" follows, and -1 is always below openIndex,
					// which is at least 0 inside the loop.
					if (closeIndex < openIndex)
					{
						return;
					}
					// The key is the text between the brackets, so "[]" produces an empty key.
					string key = expression.Substring(openIndex + 1, closeIndex - openIndex - 1);
					if (!names.ContainsKey(key))
					{
						names.Add(key, openIndex);
					}
					// The next search starts one past the previous "[", not past its "]", so
					// "[x[y]]" yields keys "x[y" and "y".
					openIndex = expression.IndexOf('[', openIndex + 1);
				}
			}
			if (current != null)
			{
				// Runs only when the scan finished without an unclosed bracket.
				cmbName.Text = current.GetLabel();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Appends to the caller's list without clearing it; failures are reported in a dialog instead
	/// of being thrown.
	/// </summary>
	internal static void LoadSavedExpressions(List<RasterExpression2> expressions)
	{
		try
		{
			string[] files = Directory.GetFiles(GetExpressionDirectory(), "*.txt");
			// One exception stops the loop, so files after a failing one are not loaded, though
			// the ones already added stay in the list.
			foreach (string fileName in files)
			{
				RasterExpression2 rasterExpression = new RasterExpression2();
				rasterExpression.LoadFromFile(fileName);
				// Files that load with no expression are skipped rather than added.
				if (rasterExpression.GetExpression() != null)
				{
					expressions.Add(rasterExpression);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Both names are bare names; the folder path and ".txt" are added here. A missing source file
	/// makes File.Move throw, which shows the error dialog and returns false.
	/// </summary>
	internal static bool RenameExpression(string oldName, string newName)
	{
		try
		{
			string text = GetExpressionDirectory();
			oldName = text + oldName + ".txt";
			newName = text + newName + ".txt";
			// Refuses to overwrite an existing target; File.Move would also throw if the target
			// existed.
			if (File.Exists(newName))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2388"), newName), MessageBoxIcon.Hand);
				return false;
			}
			File.Move(oldName, newName);
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
	}

	internal static bool DeleteExpression(string name)
	{
		try
		{
			string text = GetExpressionDirectory() + name + ".txt";
			// A missing file is reported to the user and returns false instead of throwing.
			if (File.Exists(text))
			{
				File.Delete(text);
				return true;
			}
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("376"), name), MessageBoxIcon.Hand);
			return false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Each SetChildIndex(…, 0) call brings that control to the front, so after the last call
	/// txtExpression is frontmost and btnClose is at the back.
	/// </summary>
	private void InitializeComponent_1()
	{
		this.btnSave = new Nevron.UI.WinForm.Controls.NButton();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.txtExpression = new System.Windows.Forms.RichTextBox();
		this.lblExpression = new System.Windows.Forms.Label();
		this.cmbName = new ComboBoxWithDefaultText();
		this.lblName = new System.Windows.Forms.Label();
		base.SuspendLayout();
		this.btnSave.Location = new System.Drawing.Point(120, 342);
		this.btnSave.Name = "btnSave";
		this.btnSave.Size = new System.Drawing.Size(75, 23);
		this.btnSave.TabIndex = 8;
		// The constructor overwrites these label and button texts with localized strings.
		this.btnSave.Text = "View";
		// Close also has a Click handler, which calls ClosePopup.
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(201, 342);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 9;
		this.btnClose.Text = "&Close";
		this.btnClose.UseVisualStyleBackColor = false;
		this.txtExpression.Location = new System.Drawing.Point(18, 97);
		this.txtExpression.Name = "txtExpression";
		this.txtExpression.Size = new System.Drawing.Size(258, 239);
		this.txtExpression.TabIndex = 2;
		this.txtExpression.Text = "";
		this.lblExpression.AutoSize = true;
		this.lblExpression.Location = new System.Drawing.Point(15, 81);
		this.lblExpression.Name = "lblExpression";
		this.lblExpression.Size = new System.Drawing.Size(61, 13);
		this.lblExpression.TabIndex = 43;
		this.lblExpression.Text = "Expression:";
		this.cmbName.DefaultText = null;
		this.cmbName.Editable = true;
		this.cmbName.ListProperties.CheckBoxDataMember = "";
		this.cmbName.ListProperties.DataSource = null;
		this.cmbName.ListProperties.DisplayMember = "";
		this.cmbName.Location = new System.Drawing.Point(18, 47);
		this.cmbName.Name = "cmbName";
		this.cmbName.Size = new System.Drawing.Size(258, 21);
		this.cmbName.TabIndex = 1;
		this.lblName.AutoSize = true;
		this.lblName.Location = new System.Drawing.Point(15, 31);
		this.lblName.Name = "lblName";
		this.lblName.Size = new System.Drawing.Size(56, 13);
		this.lblName.TabIndex = 42;
		this.lblName.Text = "Operation:";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.txtExpression);
		base.Controls.Add(this.lblExpression);
		base.Controls.Add(this.cmbName);
		base.Controls.Add(this.lblName);
		base.Controls.Add(this.btnSave);
		base.Controls.Add(this.btnClose);
		base.Name = "RasterExpression";
		base.Size = new System.Drawing.Size(334, 391);
		base.Controls.SetChildIndex(this.btnClose, 0);
		base.Controls.SetChildIndex(this.btnSave, 0);
		base.Controls.SetChildIndex(this.lblName, 0);
		base.Controls.SetChildIndex(this.cmbName, 0);
		base.Controls.SetChildIndex(this.lblExpression, 0);
		base.Controls.SetChildIndex(this.txtExpression, 0);
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
