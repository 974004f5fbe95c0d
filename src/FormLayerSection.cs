/*
 * Dialog that edits a legend text and a query text. The caller sets LegendText and QueryText
 * before showing it, Load copies them into the boxes, and OK copies them back only when the
 * trimmed legend is non-empty. The closing handler turns the accepted flag into DialogResult, so
 * any close other than a successful OK yields Cancel. When columns are supplied, a toolbar bound
 * to the layer is attached to the query box. InsertSnippet is a static helper that inserts text at
 * the caret of a rich text box.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using TatukGIS.NDK;

public class FormLayerSection : HelpAwareForm
{
	/// <summary>
	/// Input before showing and output after OK; after OK it holds the trimmed legend.
	/// </summary>
	internal string LegendText;

	internal string QueryText;

	/// <summary>
	/// Set true only by a successful OK and read by the closing handler.
	/// </summary>
	private bool accepted;

	private IContainer components;

	private Label lblLegend;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private Label lblQuery;

	private CaptionTextBox txtLegend;

	private RichTextBox txtQuery;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	public FormLayerSection(bool isAddMode, List<ColumnInfo2> columns, TGIS_LayerVector layer)
	{
		HelpTopic = 34;
		accepted = false;
		InitializeComponent();
		lblLegend.Text = Localizer2.GetLocalizedString("22");
		lblQuery.Text = Localizer2.GetLocalizedString("6107") + AppConstants.ColonSeparator();
		// Add mode and edit mode differ only in the OK button caption.
		if (isAddMode)
		{
			btnOK.Text = Localizer2.GetLocalizedString("66");
		}
		else
		{
			btnOK.Text = Localizer2.GetLocalizedString("37");
		}
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		// The query toolbar is bound only when at least one column exists.
		if (columns.Count > 0)
		{
			new RichTextToolbar(txtQuery).BindLayer(layer, columns);
		}
		// Sizes the client area to the Cancel button's bottom-right corner plus a 12-pixel margin.
		ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyFormStyle);
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		FormClosing += new FormClosingEventHandler(FormLayerSection_FormClosing);
		btnOK.Click += new EventHandler(btnOK_Click);
		btnCancel.Click += new EventHandler(btnCancel_Click);
		base.Load += new EventHandler(FormLayerSection_Load);
		txtQuery.BorderStyle = BorderStyle.None;
		FormRestructure.WrapInPanel(txtQuery);
	}

	private void FormLayerSection_Load(object sender, EventArgs e)
	{
		txtLegend.Text = LegendText;
		txtQuery.Text = QueryText;
	}

	/// <summary>
	/// Maps the accepted flag to DialogResult on every close, including the title bar close button.
	/// </summary>
	private void FormLayerSection_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// A blank or whitespace-only legend is rejected and the dialog stays open with focus on
		// the legend box.
		LegendText = txtLegend.Text.Trim();
		if (string.IsNullOrEmpty(LegendText))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6316"), MessageBoxIcon.Hand);
			txtLegend.Focus();
		}
		else
		{
			// Unlike the legend, the query text is kept untrimmed.
			QueryText = txtQuery.Text;
			accepted = true;
			Close();
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		accepted = false;
		Close();
	}

	/// <summary>
	/// Pads the snippet with spaces when the neighbouring characters are not spaces or parentheses.
	/// Example: text "a=b", caret at 1, snippet "X": the character before is 'a' and the one at the
	/// caret is '=', so " X " is inserted. No trailing space is added when the caret is at the last
	/// character or the end.
	/// </summary>
	internal static void InsertSnippet(RichTextBox textBox, string snippet, bool padWithSpaces, bool replaceEnclosed)
	{
		try
		{
			if (textBox.SelectionStart >= 0)
			{
				if (padWithSpaces)
				{
					int selectionStart = textBox.SelectionStart;
					if (selectionStart > 0 && textBox.Text[selectionStart - 1] != '(' && textBox.Text[selectionStart - 1] != ' ')
					{
						snippet = " " + snippet;
					}
					if (selectionStart < textBox.Text.Length - 1 && textBox.Text[selectionStart] != ')' && textBox.Text[selectionStart] != ' ')
					{
						snippet += " ";
					}
				}
				// When the selection is directly enclosed by a pair of quotes or brackets, the
				// selection widens to include them so they are replaced too. Example: "abc" in
				// quotes with abc selected (start 1, length 3) becomes start 0, length 5.
				if (replaceEnclosed && textBox.SelectionStart > 0)
				{
					int before = textBox.SelectionStart - 1;
					int after = textBox.SelectionStart + textBox.SelectionLength;
					if (after < textBox.Text.Length)
					{
						if (textBox.Text[before] == '"' && textBox.Text[after] == '"')
						{
							textBox.SelectionStart = before;
							textBox.SelectionLength += 2;
						}
						else if (textBox.Text[before] == '[' && textBox.Text[after] == ']')
						{
							textBox.SelectionStart = before;
							textBox.SelectionLength += 2;
						}
					}
				}
				// Computed after any widening so the caret lands just past the inserted snippet.
				int caret = textBox.SelectionStart + snippet.Length;
				if (textBox.SelectionLength > 0)
				{
					textBox.Text = textBox.Text.Substring(0, textBox.SelectionStart) + snippet + textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);
				}
				else
				{
					textBox.Text = textBox.Text.Insert(textBox.SelectionStart, snippet);
				}
				// Assigning Text resets the selection, so the caret is restored afterwards.
				textBox.SelectionStart = caret;
			}
			else
			{
				// Appends at the end, adding a trailing space when padding.
				if (padWithSpaces)
				{
					textBox.Text = textBox.Text + snippet + " ";
				}
				else
				{
					textBox.Text += snippet;
				}
				textBox.SelectionStart = textBox.Text.Length;
			}
			textBox.SelectionLength = 0;
			if (!textBox.Focused)
			{
				textBox.Focus();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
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
	/// Designer layout; the captions set here are replaced by localized strings in the constructor.
	/// </summary>
	private void InitializeComponent()
	{
		this.lblLegend = new System.Windows.Forms.Label();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.lblQuery = new System.Windows.Forms.Label();
		this.txtLegend = new CaptionTextBox();
		this.txtQuery = new System.Windows.Forms.RichTextBox();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		base.SuspendLayout();
		this.lblLegend.AutoSize = true;
		this.lblLegend.Location = new System.Drawing.Point(25, 25);
		this.lblLegend.Name = "lblLegend";
		this.lblLegend.Size = new System.Drawing.Size(46, 13);
		this.lblLegend.TabIndex = 30;
		this.lblLegend.Text = "Legend:";
		this.btnCancel.Location = new System.Drawing.Point(282, 161);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 8;
		this.btnCancel.Text = "Close";
		this.lblQuery.AutoSize = true;
		this.lblQuery.Location = new System.Drawing.Point(25, 68);
		this.lblQuery.Name = "lblQuery";
		this.lblQuery.Size = new System.Drawing.Size(38, 13);
		this.lblQuery.TabIndex = 29;
		this.lblQuery.Text = "Query:";
		this.txtLegend.Caption = null;
		this.txtLegend.SetPasteFilterEnabled(false);
		this.txtLegend.Location = new System.Drawing.Point(28, 41);
		this.txtLegend.Name = "txtLegend";
		this.txtLegend.Size = new System.Drawing.Size(329, 18);
		this.txtLegend.TabIndex = 1;
		this.txtQuery.Location = new System.Drawing.Point(28, 84);
		this.txtQuery.Name = "txtQuery";
		this.txtQuery.Size = new System.Drawing.Size(329, 71);
		this.txtQuery.TabIndex = 2;
		this.txtQuery.Text = "";
		this.btnOK.Location = new System.Drawing.Point(201, 161);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 5;
		this.btnOK.Text = "OK";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(400, 196);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.txtQuery);
		base.Controls.Add(this.txtLegend);
		base.Controls.Add(this.lblLegend);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.lblQuery);
		base.Name = "FormLayerSection";
		this.Text = "FormLayerSection";
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
