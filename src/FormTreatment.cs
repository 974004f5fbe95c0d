/*
 * Dialog for editing per-pollutant treatment expressions on the nodes selected in the current
 * vector layer. On load it matches each selected shape to a project node and builds a grid with
 * one row per key of project list 26. Each row shows an expression only when every selected node
 * has that same expression. An edit in a cell, or through the "..." button that opens FormReplace,
 * sets isModified. OK then rewrites every selected node's Treatment from the grid and writes the
 * shape fields, and FormClosing turns isAccepted into the DialogResult.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

public class FormTreatment : HelpAwareForm
{
	private FormMain formMain;

	/// <summary>
	/// Set by ApplyTreatments to "YES" if any expression was stored and "NO" otherwise; it stays
	/// null when OK is pressed with no changes.
	/// </summary>
	internal string TreatmentFlag;

	private bool isAccepted;

	/// <summary>
	/// Set by an ended cell edit or a changed "..." result; OK writes nothing while it is false.
	/// </summary>
	private bool isModified;

	/// <summary>
	/// Nodes resolved from the selected shapes; Load keeps the grid only when at least one is
	/// found, so the code after it can index nodes[0].
	/// </summary>
	private List<TNode> nodes;

	private IContainer components;

	private NButton btnOK;

	private NButton btnCancel;

	private ScrollableDataGridView grid;

	private CaptionTextBox txtHint;
	public FormTreatment()
	{
		formMain = AppContext.MainForm;
		HelpTopic = 154;
		InitializeComponent();
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		base.Owner = formMain;
		txtHint.Text = Localizer2.GetLocalizedString("4489") + "\r\n  R = f(P, R_P, V) \r\n" + Localizer2.GetLocalizedString("8362") + "\r\n  C = f(P, R_P, V) \r\n" + Localizer2.GetLocalizedString("4490") + "\r\n" + Localizer2.GetLocalizedString("4491") + "\r\n" + Localizer2.GetLocalizedString("4492") + "\r\n" + Localizer2.GetLocalizedString("4493") + "\r\n" + Localizer2.GetLocalizedString("4494") + "\r\n" + Localizer2.GetLocalizedString("4495") + "\r\n" + Localizer2.GetLocalizedString("4496") + "\r\n        (FLOW, DEPTH, HRT, DT, AREA).\r\n" + Localizer2.GetLocalizedString("4497") + "\r\n  C = BOD * exp(-0.05*HRT)\r\n  R = 0.75 * R_TSS";
		int maxHeight = Screen.GetWorkingArea(formMain).Height;
		maxHeight = maxHeight * 3 / 4;
		// Grid height allows one row per list key plus one for the header; with 4 keys this is 23
		// + 5*21 + 21 + 36 + 228 + 23 = 436, capped at three quarters of the screen's working
		// area.
		int height = formMain.GetProject().Lists[26].Count + 1;
		height = 23 + height * 21 + grid.Location.Y + 36 + txtHint.Height + btnCancel.Height;
		if (height > maxHeight)
		{
			height = maxHeight;
		}
		base.ClientSize = new Size(base.ClientSize.Width, height);
		// Controls are laid out from the bottom up with 12px gaps; with 436 the buttons go to 401,
		// the hint to 161 and the grid gets height 128.
		height = height - 12 - btnCancel.Height;
		btnOK.Location = new Point(btnOK.Location.X, height);
		btnCancel.Location = new Point(btnCancel.Location.X, height);
		height = height - 12 - txtHint.Height;
		txtHint.Location = new Point(txtHint.Location.X, height);
		height = height - 12 - grid.Location.Y;
		grid.Height = height;
		FormMain.ApplyButtonTheme(this);
	}

	private void FormTreatment_Load(object sender, System.EventArgs e)
	{
		nodes = new List<TNode>();
		if (formMain.GetCurrentLayer() != null && !(formMain.GetCurrentLayer() is TGIS_LayerPixel))
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)formMain.GetCurrentLayer();
			int layerIndex = formMain.GetLayerNameIndex(layer.Name);
			List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layer);
			// The dialog closes if this layer type is disabled or nothing is selected.
			if (formMain.IsLayerTypeEnabled(layerIndex) && shapeIds.Count != 0)
			{
				// The shifted index is used for the node lookup, and the title subtracts 3 again
				// to pick the toolbar label.
				layerIndex += 3;
				for (int i = 0; i < shapeIds.Count; i++)
				{
					string name = ShapeExtensions.GetName(layer.GetShape(shapeIds[i]).MakeEditable());
					TNode node = formMain.GetProject().GetNodeInList(layerIndex, name);
					// A shape with no matching node is reported and skipped, not added.
					if (node == null)
					{
						FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1881"), name), MessageBoxIcon.Hand);
					}
					else
					{
						nodes.Add(node);
					}
				}
				if (nodes.Count == 0)
				{
					Close();
					return;
				}
				NUIManager.ApplyPalette(this);
				BackColor = NUIManager.Palette.Control;
				string nameColumn = Localizer2.GetLocalizedString("4069");
				string expressionColumn = Localizer2.GetLocalizedString("4488");
				grid.Columns.Add(nameColumn, nameColumn);
				grid.Columns.Add(expressionColumn, expressionColumn);
				foreach (string item in formMain.GetProject().Lists[26].Keys)
				{
					grid.Rows.Add(item, string.Empty);
				}
				AppHelpers.ApplyGridStyle(grid, false, 23, false);
				grid.ScrollBars = ScrollBars.Both;
				AddEditButtonColumn();
				grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.ColumnHeader);
				grid.CellContentClick += grid_CellContentClick;
				grid.Columns[0].Width = 100;
				// The expression column takes the width left after the 100px name column, the
				// button column and 18px.
				grid.Columns[1].Width = grid.Width - 100 - grid.Columns[2].Width - 18;
				grid.RowHeadersVisible = false;
				grid.Columns[0].ReadOnly = true;
				grid.AllowUserToResizeColumns = true;
				for (int j = 0; j < grid.Rows.Count; j++)
				{
					grid.Rows[j].Cells[0].Style = grid.ColumnHeadersDefaultCellStyle;
				}
				Text = Localizer2.GetLocalizedString("4487");
				if (nodes.Count == 1)
				{
					// A single node shows its ID in the title; several nodes show the layer's
					// toolbar label instead.
					Text = Text + AppConstants.ColonSeparator() + nodes[0].ID;
				}
				else
				{
					Text = Text + Localizer2.GetLocalizedString("8320") + AppConstants.ToolbarLabels()[layerIndex - 3];
				}
				ShowCommonTreatments();
			}
			else
			{
				Close();
			}
		}
		else
		{
			Close();
		}
	}

	private void AddEditButtonColumn()
	{
		DataGridViewButtonColumn buttonColumn = GISTable.CreateButtonColumn(GISTable.GetDefaultName(), GISTable.GetDefaultName());
		buttonColumn.Text = "...";
		buttonColumn.UseColumnTextForButtonValue = true;
		grid.Columns.Add(buttonColumn);
	}

	private void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
	{
		try
		{
			// Clicks on the header or row header, and clicks made while gclass38_2 is null, are
			// ignored.
			if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && formMain.gclass27_0.gclass38_2 != null)
			{
				if (!(grid.Columns[e.ColumnIndex] is DataGridViewButtonColumn))
				{
					return;
				}
				TField field = null;
				TGIS_LayerVector layer = (TGIS_LayerVector)AppContext.MainForm.GetCurrentLayer();
				string pollutant = grid.Rows[e.RowIndex].Cells[0].Value.ToString();
				// The row key is matched case-insensitively, after trimming, to a ModelObjectName;
				// on a match the field name from GetLayerFieldName replaces it, and if nothing
				// matches the key is used as the field name.
				for (int i = 0; i < formMain.gclass27_0.gclass38_2.Length; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(pollutant, formMain.gclass27_0.gclass38_2[i].ModelObjectName))
					{
						pollutant = formMain.gclass27_0.gclass38_2[i].GetLayerFieldName();
						break;
					}
				}
				field = TField.FindField(layer, pollutant);
				string oldExpression = ((grid.Rows[e.RowIndex].Cells[1].Value != null) ? grid.Rows[e.RowIndex].Cells[1].Value.ToString() : string.Empty);
				FormReplace formReplace = new FormReplace(AppContext.MainForm, true)
				{
					isRestricted = true,
					Expression = oldExpression,
					selectedField = field,
					initialAttribute = pollutant
				};
				formReplace.ShowDialog();
				string newExpression = formReplace.Expression;
				formReplace.Dispose();
				// isModified is set only when the returned expression differs from the one shown.
				if (newExpression != oldExpression)
				{
					grid.Rows[e.RowIndex].Cells[1].Value = newExpression;
					isModified = true;
				}
			}
		}
		catch (System.Exception exception)
		{
			// Any exception is written to the console and the dialog stays open.
			System.Console.Write(exception.ToString());
		}
	}

	public void ShowCommonTreatments()
	{
		// The first node's values are the starting point, and a key it lacks gives null.
		string[] values = new string[grid.Rows.Count];
		TNode node = nodes[0];
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			string key = grid.Rows[i].Cells[0].Value.ToString();
			string value;
			node.Treatment.TryGetValue(key, out value);
			values[i] = value;
		}
		for (int i = 0; i < values.Length; i++)
		{
			string key = grid.Rows[i].Cells[0].Value.ToString();
			// A value that differs in any other node blanks the row; for example A{TSS:"0.5"} and
			// B{TSS:"0.5"} show 0.5, while A{BOD:"x"} and B{} show a blank cell.
			for (int j = 1; j < nodes.Count; j++)
			{
				string value;
				nodes[j].Treatment.TryGetValue(key, out value);
				if (values[i] != value)
				{
					values[i] = null;
					break;
				}
			}
		}
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			grid.Rows[i].Cells[1].Value = values[i];
		}
		// Values loaded here are the baseline, so they do not count as changes.
		isModified = false;
	}

	private void ApplyTreatments()
	{
		bool hasTreatment = false;
		for (int i = 0; i < nodes.Count; i++)
		{
			// Clearing first means a blank row removes that key from every node, and that includes
			// a row left blank because the nodes disagreed.
			nodes[i].Treatment.Clear();
		}
		for (int i = 0; i < grid.Rows.Count; i++)
		{
			if (grid.Rows[i].Cells[1].Value != null)
			{
				string expression = grid.Rows[i].Cells[1].Value.ToString();
				string key = grid.Rows[i].Cells[0].Value.ToString();
				expression = expression.Trim();
				// Expressions that are empty or only whitespace are skipped; each kept one,
				// trimmed, goes to every node.
				if (!string.IsNullOrEmpty(expression))
				{
					for (int j = 0; j < nodes.Count; j++)
					{
						nodes[j].Treatment.Add(key, expression);
					}
					hasTreatment = true;
				}
			}
		}
		if (hasTreatment)
		{
			TreatmentFlag = "YES";
		}
		else
		{
			TreatmentFlag = "NO";
		}
		for (int i = 0; i < nodes.Count; i++)
		{
			TNode node = nodes[i];
			TGIS_Shape shape = node?.GetShape();
			if (node != null)
			{
				node.WriteTreatmentFields(shape, null, null);
			}
		}
		formMain.RefreshAttributesAsync();
	}

	private void btnOK_Click(object sender, System.EventArgs e)
	{
		isAccepted = true;
		// Without changes OK closes without writing to any node.
		if (isModified)
		{
			ApplyTreatments();
			formMain.RefreshStatusSafe(true);
		}
		Close();
	}

	private void FormTreatment_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Any close other than OK, including Esc or the title bar button, gives Cancel.
		if (isAccepted)
		{
			base.DialogResult = DialogResult.OK;
		}
		else
		{
			base.DialogResult = DialogResult.Cancel;
		}
		base.Owner = null;
	}

	private void btnCancel_Click(object sender, System.EventArgs e)
	{
		isAccepted = false;
		Close();
	}

	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		// Any ended edit counts as a change, even if the value stayed the same.
		isModified = true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.grid = new ScrollableDataGridView();
		this.txtHint = new CaptionTextBox();
		((System.ComponentModel.ISupportInitialize)this.grid).BeginInit();
		base.SuspendLayout();
		this.btnOK.Location = new System.Drawing.Point(211, 416);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 2;
		this.btnOK.Text = "&OK";
		this.btnOK.Click += new System.EventHandler(btnOK_Click);
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(292, 416);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 3;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.Click += new System.EventHandler(btnCancel_Click);
		this.grid.AllowUserToAddRows = false;
		this.grid.AllowUserToDeleteRows = false;
		this.grid.AllowUserToResizeColumns = false;
		this.grid.AllowUserToResizeRows = false;
		this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		this.grid.Location = new System.Drawing.Point(13, 21);
		this.grid.Name = "grid";
		this.grid.Size = new System.Drawing.Size(552, 119);
		this.grid.TabIndex = 0;
		this.grid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(grid_CellEndEdit);
		this.txtHint.Font = new System.Drawing.Font("Courier New", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		this.txtHint.Location = new System.Drawing.Point(13, 146);
		this.txtHint.Multiline = true;
		this.txtHint.Name = "txtHint";
		this.txtHint.ReadOnly = true;
		this.txtHint.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		this.txtHint.Size = new System.Drawing.Size(552, 228);
		this.txtHint.TabIndex = 1;
		this.txtHint.TabStop = false;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(578, 463);
		base.Controls.Add(this.grid);
		base.Controls.Add(this.txtHint);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnOK);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormTreatment";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "FormTreatment";
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormTreatment_FormClosing);
		base.Load += new System.EventHandler(FormTreatment_Load);
		((System.ComponentModel.ISupportInitialize)this.grid).EndInit();
		base.ResumeLayout(false);
	}
}
