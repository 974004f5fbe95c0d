/*
 * Collects the inputs for a street cross-section, draws a live preview of it and builds a
 * TTransect from the plotted points when the user confirms. Each edit of a numeric box and each
 * full/half toggle runs UpdatePreview, which rewrites the description and calls DrawStreet.
 * DrawStreet computes the profile, loads it into the Pesgo chart and colours it through
 * AddAnnotations. btnCreate_Click then reads the points back from the chart, so the chart holds
 * the geometry between preview and creation. The result is left in Transect and streetCreated, and
 * FormClosing turns these into the dialog result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;
using Nevron.UI.WinForm.Controls;
public class FormStreet : HelpAwareForm
{
	private const string DefaultCurbHeightUS = "0.5";

	private const string DefaultCurbHeightSI = "0.15";

	private const string DefaultFullWidthUS = "30";

	private const string DefaultHalfWidthUS = "15";

	private const string DefaultFullWidthSI = "10";

	private const string DefaultHalfWidthSI = "5";

	private const string DefaultSlope = "0.02";

	private const string DefaultOverbankHeightUS = "0.75";

	private const string DefaultOverbankHeightSI = "0.23";

	private const string DefaultStreetRoughness = "0.014";

	private const string DefaultOverbankRoughness = "0.02";

	private FormMain formMain;

	/// <summary>
	/// Set only by btnCreate_Click after a transect is built. FormClosing maps it to OK or Cancel
	/// on every close path.
	/// </summary>
	private bool streetCreated;

	/// <summary>
	/// Unit text used inside slope units ("unit/unit") and appended to the values in the
	/// description.
	/// </summary>
	private string lengthUnit;

	/// <summary>
	/// Unit text appended to the width, curb height, overbank height and Y-axis labels.
	/// </summary>
	private string lengthUnitLabel;

	/// <summary>
	/// Result read by the caller. It is null until btnCreate_Click succeeds.
	/// </summary>
	internal TTransect Transect;

	private Pesgo graph;

	private System.ComponentModel.IContainer components;

	private CaptionTextBox txtRoughness;

	private Label label6;

	private CaptionTextBox txtOverbankRoughness;

	private Label label5;

	private CaptionTextBox txtOverbankHeight;

	private Label lblOverbankHeight;

	private CaptionTextBox txtOverBankSlope;

	private Label lblOverBankSlope;

	private NButton btnEditStreet;

	private CaptionTextBox txtStreetDesc;

	private Label label4;

	private NButton btnCreate;

	private Panel pnlGraph;

	private NRadioButton optHalf;

	private NRadioButton optFull;

	private CaptionTextBox txtSlope;

	private Label lblStSlope;

	private CaptionTextBox txtHeight;

	private Label lblCurbHeight;

	private CaptionTextBox txtWidth;

	private Label lblStWidth;

	private CaptionTextBox txtStName;

	private Label lblStName;

	private NButton btnCancel;

public FormStreet(FormMain mainForm)
{
	// The chart is created here rather than in InitializeComponent, and it fills pnlGraph.
	HelpTopic = 147;
	InitializeComponent();
	graph = new Pesgo();
	graph.Dock = DockStyle.Fill;
	pnlGraph.Controls.Add(graph);
	label6.Text = Localizer2.GetLocalizedString("4426");
	label5.Text = Localizer2.GetLocalizedString("4427");
	label4.Text = Localizer2.GetLocalizedString("1811") + AppConstants.ColonSeparator();
	btnCreate.Text = Localizer2.GetLocalizedString("598");
	optHalf.Text = Localizer2.GetLocalizedString("4429");
	optFull.Text = Localizer2.GetLocalizedString("4430");
	lblStWidth.Text = Localizer2.GetLocalizedString("4432");
	lblStName.Text = Localizer2.GetLocalizedString("4433");
	btnCancel.Text = Localizer2.GetLocalizedString("3");
	Text = Localizer2.GetLocalizedString("4434");
	formMain = mainForm;
	streetCreated = false;
	base.FormClosing += FormStreet_FormClosing;
	// The unit system picks the unit texts and the default heights and half-width. The width is
	// overwritten again by optFull_CheckedChanged below.
	if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
	{
		lengthUnit = AppConstants.ApplyLabel;
		lengthUnitLabel = AppConstants.WarningCaption;
		txtHeight.Text = "0.15";
		txtWidth.Text = "5";
		txtOverbankHeight.Text = DefaultOverbankHeightSI;
	}
	else
	{
		lengthUnit = AppConstants.CancelLabel;
		lengthUnitLabel = AppConstants.QuestionCaption;
		txtHeight.Text = DefaultCurbHeightUS;
		txtWidth.Text = DefaultHalfWidthUS;
		txtOverbankHeight.Text = DefaultOverbankHeightUS;
	}
	lblCurbHeight.Text = Localizer2.GetLocalizedString("4419") + lengthUnitLabel + AppConstants.ColonSeparator();
	lblStSlope.Text = Localizer2.GetLocalizedString("4424") + " (" + lengthUnit + "/" + lengthUnit + ")" + AppConstants.ColonSeparator();
	lblOverBankSlope.Text = Localizer2.GetLocalizedString("4422") + " (" + lengthUnit + "/" + lengthUnit + ")" + AppConstants.ColonSeparator();
	lblOverbankHeight.Text = Localizer2.GetLocalizedString("4423") + lengthUnitLabel + AppConstants.ColonSeparator();
	txtSlope.Text = "0.02";
	txtOverBankSlope.Text = "0.02";
	txtStName.Text = GetUniqueStreetName();
	txtRoughness.Text = DefaultStreetRoughness;
	txtOverbankRoughness.Text = "0.02";
	// Runs before Load attaches the change handlers, so the text assignments above draw nothing.
	// This call sets the width label and width for the initial half-street mode and draws the
	// first preview.
	optFull_CheckedChanged(null, null);
	CancelButton = btnCancel;
	AcceptButton = btnCreate;
	btnEditStreet.Click += btnEditStreet_Click;
	FormMain.ApplyFormScaling(this);
	AppHelpers.ResizeCheckAndRadioButtons(optFull.Parent);
}

private void FormStreet_FormClosing(object sender, FormClosingEventArgs e)
{
	// Runs for Cancel, Create and the window close box alike, so the dialog result depends only on
	// whether a street was built.
	if (streetCreated)
	{
		base.DialogResult = System.Windows.Forms.DialogResult.OK;
	}
	else
	{
		base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	}
}

private void FormStreet_Load(object sender, EventArgs e)
{
	base.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
	Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
	// The two slope boxes use a different key filter from the other numeric boxes. The name and
	// description boxes have none.
	txtRoughness.KeyPress += AppHelpers.HandleDecimalKeyPress;
	txtOverbankRoughness.KeyPress += AppHelpers.HandleDecimalKeyPress;
	txtOverbankHeight.KeyPress += AppHelpers.HandleDecimalKeyPress;
	txtOverBankSlope.KeyPress += AppHelpers.HandleNumericKeyPress;
	txtSlope.KeyPress += AppHelpers.HandleNumericKeyPress;
	txtHeight.KeyPress += AppHelpers.HandleDecimalKeyPress;
	txtWidth.KeyPress += AppHelpers.HandleDecimalKeyPress;
	// Handlers are attached here, after the constructor, so the defaults set there cause no
	// redraws. From now on every numeric edit redraws through UpdatePreview.
	txtRoughness.TextChanged += txtWidth_TextChanged;
	txtOverbankRoughness.TextChanged += txtWidth_TextChanged;
	txtOverbankHeight.TextChanged += txtWidth_TextChanged;
	txtOverBankSlope.TextChanged += txtWidth_TextChanged;
	txtSlope.TextChanged += txtWidth_TextChanged;
	txtHeight.TextChanged += txtWidth_TextChanged;
	txtWidth.TextChanged += txtWidth_TextChanged;
	optHalf.CheckedChanged += optFull_CheckedChanged;
	optFull.CheckedChanged += optFull_CheckedChanged;
	btnCreate.Click += btnCreate_Click;
	btnCancel.Click += btnCancel_Click;
	// Redraws once now that the form is loaded.
	txtWidth_TextChanged(null, null);
}

private void btnCancel_Click(object sender, EventArgs e)
{
	streetCreated = false;
	Close();
}

private void UpdatePreview()
{
	// The description is regenerated on every input change, so text typed into it or set through
	// the editor is replaced by the next change.
	UpdateDescription();
	FormTransect.ConfigureGraph(graph);
	graph.PeString.YAxisLabel = Localizer2.GetLocalizedString("3103") + lengthUnitLabel;
	graph.PeString.XAxisLabel = lblStWidth.Text;
	graph.PeString.MainTitle = "";
	graph.PeString.SubTitle = Localizer2.GetLocalizedString("4425") + " " + txtStName.Text;
	DrawStreet(graph);
}

private void UpdateDescription()
{
	string slopeUnit = lengthUnit + "/" + lengthUnit;
	string description;
	if (optFull.Checked)
	{
		description = optFull.Text;
	}
	else
	{
		description = optHalf.Text;
	}
	// The localized format takes six values in order: mode text, width, curb height, street slope,
	// overbank slope and overbank height, each with its unit.
	description = string.Format(Localizer2.GetLocalizedString("4418"), description, txtWidth.Text + lengthUnit, txtHeight.Text + lengthUnit, txtSlope.Text + slopeUnit, txtOverBankSlope.Text + slopeUnit, txtOverbankHeight.Text + lengthUnit);
	txtStreetDesc.Text = description;
}

private void DrawStreet(Pesgo chart)
{
	float width;
	float curbHeight;
	float slope;
	float baseElevation = 0f;
	bool hasOverbank = true;
	bool isValid = true;
	// Empty required boxes, or a width or curb height that is zero or less, leave the chart empty.
	// They do not disable btnCreate; btnCreate_Click does that on its own check.
	if (string.IsNullOrEmpty(txtStName.Text))
	{
		isValid = false;
	}
	if (string.IsNullOrEmpty(txtWidth.Text))
	{
		isValid = false;
	}
	if (string.IsNullOrEmpty(txtHeight.Text))
	{
		isValid = false;
	}
	if (string.IsNullOrEmpty(txtSlope.Text))
	{
		isValid = false;
	}
	// Unparsable text becomes 0, which the width and curb checks then reject. Slopes and overbank
	// height may stay 0.
	width = AppHelpers.ParseFloatOrZero(txtWidth.Text);
	curbHeight = AppHelpers.ParseFloatOrZero(txtHeight.Text);
	slope = AppHelpers.ParseFloatOrZero(txtSlope.Text);
	float overbankSlope = AppHelpers.ParseFloatOrZero(txtOverBankSlope.Text);
	float overbankHeight = AppHelpers.ParseFloatOrZero(txtOverbankHeight.Text);
	if (width <= 0f || curbHeight <= 0f)
	{
		isValid = false;
	}
	// The chart is cleared before the validity return, so invalid input shows an empty chart and
	// btnCreate_Click then sees fewer than 5 points.
	chart.PeData.X.Clear();
	chart.PeData.Y.Clear();
	GigaChart.ClearGraphAnnotations(chart);
	if (!isValid)
	{
		chart.Refresh();
		return;
	}
	List<float> xValues = new List<float>();
	List<float> yValues = new List<float>();
	if (optFull.Checked)
	{
		// In full mode the entered width covers both sides, so each side from the crown at x=0
		// gets half. For example, 30 becomes 15.
		width /= 2f;
	}
	// Overbank rise above the curb, run out over the overbank slope. With 0.75, 0.5 and 0.02 this
	// gives 0.25 / 0.02 = 12.5 of width.
	float overbankTop = overbankHeight - curbHeight;
	float overbankWidth;
	// With a zero overbank slope the overbank is flat at curb height and half a side-width wide,
	// which avoids dividing by zero.
	if (overbankSlope == 0f)
	{
		overbankTop = 0f;
		overbankWidth = width / 2f;
	}
	else
	{
		overbankWidth = overbankTop / overbankSlope;
	}
	// The sign is dropped when the overbank height is below the curb or the slope is negative, so
	// the overbank always extends outward.
	if (overbankWidth < 0f)
	{
		overbankWidth = 0f - overbankWidth;
	}
	overbankTop = overbankTop + curbHeight + baseElevation;
	float minX;
	float maxX;
	// In full mode the left side is added first: a 1-unit pad, the overbank edge, then the curb
	// top, with the overbank mirrored to the right side.
	if (optFull.Checked)
	{
		if (hasOverbank)
		{
			minX = (0f - overbankWidth) - width - 1f;
			xValues.Add(minX);
			yValues.Add(overbankTop);
			xValues.Add(0f - overbankWidth - width);
			yValues.Add(overbankTop);
		}
		else
		{
			minX = 0f - width - 1f;
			xValues.Add(minX);
			yValues.Add(curbHeight);
		}
		xValues.Add(0f - width);
		curbHeight += baseElevation;
		yValues.Add(curbHeight);
	}
	else
	{
		// A half street is drawn with the left window at -1, so the first point at -width lies
		// outside the view. With US defaults the points are (-15,0) (0,0.3) (15,0) (15,0.5)
		// (27.5,0.75) (28.5,0.75).
		minX = -1f;
	}
	xValues.Add(0f - width);
	yValues.Add(baseElevation);
	xValues.Add(0f);
	// The crown rises by width * slope from the gutter, so 15 * 0.02 = 0.3, rounded to 3 decimals.
	float crownElevation = baseElevation + width * slope;
	crownElevation = (float)Math.Round(crownElevation, 3);
	yValues.Add(crownElevation);
	xValues.Add(width);
	yValues.Add(baseElevation);
	xValues.Add(width);
	yValues.Add(curbHeight);
	if (hasOverbank)
	{
		float rightEnd = overbankWidth + width + 1f;
		xValues.Add(overbankWidth + width);
		yValues.Add(overbankTop);
		xValues.Add(rightEnd);
		yValues.Add(overbankTop);
		maxX = rightEnd;
	}
	else
	{
		float rightEnd = width + 1f;
		xValues.Add(rightEnd);
		yValues.Add(curbHeight);
		maxX = rightEnd;
	}
	// A negative second x means the full-mode left side, and everything is shifted so that point
	// sits at 0. With US defaults -27.5 moves to 0, giving x from -1 to 56 and curbs at 12.5 and
	// 42.5. In half mode xValues[1] is the crown at 0, so nothing moves.
	float offset = xValues[1];
	if (offset < 0f)
	{
		offset = 0f - offset;
		for (int i = 0; i < xValues.Count; i++)
		{
			xValues[i] += offset;
		}
		minX += offset;
		maxX += offset;
	}
	float[] xArray = xValues.ToArray();
	float[] yArray = yValues.ToArray();
	chart.PeData.Points = xArray.Length;
	chart.PeData.Subsets = 1;
	chart.PeColor.SubsetColors[0] = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlDark;
	// The X and Y arrays are loaded into the chart in one call each. btnCreate_Click reads these
	// points back from graph.PeData.
	Api.PEvsetW(chart.PeSpecial.HObject, 2135, xArray, xArray.Length);
	Api.PEvsetW(chart.PeSpecial.HObject, 2140, yArray, yArray.Length);
	AddAnnotations(xArray, yArray, chart);
	// The 0.01 inset keeps the X window just inside the padded ends.
	chart.PeGrid.Configure.ManualMaxX = (double)maxX - 0.01;
	chart.PeGrid.Configure.ManualMinX = (double)minX + 0.01;
	chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
	// minX and maxX are reused for the Y range. The loop skips the last point, which repeats the
	// one before it. The range is then widened by its own size on each side, so Y values 0 to 0.75
	// give an axis from -0.75 to 1.5.
	maxX = (minX = yArray[1]);
	for (int j = 0; j < yArray.Length - 1; j++)
	{
		if (yArray[j] > maxX)
		{
			maxX = yArray[j];
		}
		if (yArray[j] < minX)
		{
			minX = yArray[j];
		}
	}
	float range = maxX - minX;
	maxX += range;
	minX -= range;
	chart.PeGrid.Configure.ManualMaxY = maxX;
	chart.PeGrid.Configure.ManualMinY = minX;
	chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
	chart.PeFunction.ReinitializeResetImage();
	chart.Refresh();
	// Re-enables Create after btnCreate_Click may have disabled it.
	btnCreate.Enabled = true;
}

/// <summary>
/// Annotations are written in two passes over consecutive slots. The first pass traces runs for the
/// left overbank (brown), the street (blue) and the right overbank (brown); runs that meet share
/// their boundary point. The second pass adds one type-6 marker per point, with red at the two
/// curb-top indices. A full street (9 points) uses 20 slots and a half street (6 points) uses 13.
/// Any exception is written to the console and the remaining annotations are skipped.
/// </summary>
private void AddAnnotations(float[] xValues, float[] yValues, Pesgo chart)
{
	int index;
	int leftEnd;
	int rightStart;
	int annotation;
	int startIndex;
	int endIndex;
	Color overbankColor = Color.Brown;
	Color streetColor = Color.Blue;
	try
	{
		// Index 2 is the left curb top in full mode. Half mode has no left overbank.
		if (optFull.Checked)
		{
			leftEnd = 2;
		}
		else
		{
			leftEnd = 0;
		}
		// The last three points are the right curb top and the two overbank points. For example,
		// index 6 of 9 in full mode or index 3 of 6 in half mode.
		rightStart = xValues.Length - 3;
		annotation = 0;
		if (leftEnd > 0)
		{
			for (index = 0; index <= leftEnd; index++)
			{
				chart.PeAnnotation.Graph.X[annotation] = xValues[index];
				chart.PeAnnotation.Graph.Y[annotation] = yValues[index];
				// The first point of each run gets a different type code from the points after it.
				if (index == 0)
				{
					chart.PeAnnotation.Graph.Type[annotation] = 38;
				}
				else
				{
					chart.PeAnnotation.Graph.Type[annotation] = 45;
				}
				chart.PeAnnotation.Graph.Color[annotation] = overbankColor;
				chart.PeAnnotation.Graph.Text[annotation] = "";
				annotation++;
			}
		}
		if (leftEnd > 0)
		{
			startIndex = leftEnd;
		}
		else
		{
			startIndex = 0;
		}
		if (rightStart > 0 && rightStart > leftEnd)
		{
			endIndex = rightStart + 1;
		}
		else
		{
			endIndex = xValues.Length;
		}
		// In full mode this runs over indices 2 to 6; in half mode it runs over 0 to 3.
		for (index = startIndex; index < endIndex; index++)
		{
			chart.PeAnnotation.Graph.X[annotation] = xValues[index];
			chart.PeAnnotation.Graph.Y[annotation] = yValues[index];
			if (index == startIndex)
			{
				chart.PeAnnotation.Graph.Type[annotation] = 38;
			}
			else
			{
				chart.PeAnnotation.Graph.Type[annotation] = 45;
			}
			chart.PeAnnotation.Graph.Color[annotation] = streetColor;
			chart.PeAnnotation.Graph.Text[annotation] = "";
			annotation++;
		}
		if (rightStart > 0 && rightStart > leftEnd)
		{
			for (index = rightStart; index < yValues.Length; index++)
			{
				chart.PeAnnotation.Graph.X[annotation] = xValues[index];
				chart.PeAnnotation.Graph.Y[annotation] = yValues[index];
				if (index == rightStart)
				{
					chart.PeAnnotation.Graph.Type[annotation] = 38;
				}
				else
				{
					chart.PeAnnotation.Graph.Type[annotation] = 45;
				}
				chart.PeAnnotation.Graph.Color[annotation] = overbankColor;
				chart.PeAnnotation.Graph.Text[annotation] = "";
				annotation++;
			}
		}
		// This second pass restarts at point 0. The left curb index gets a red marker, and index
		// advances past it so the street loop begins after it.
		index = 0;
		if (leftEnd > 0)
		{
			for (; index < leftEnd; index++)
			{
				chart.PeAnnotation.Graph.Axis[annotation] = 0;
				chart.PeAnnotation.Graph.X[annotation] = xValues[index];
				chart.PeAnnotation.Graph.Y[annotation] = yValues[index];
				chart.PeAnnotation.Graph.Type[annotation] = 6;
				chart.PeAnnotation.Graph.Color[annotation] = overbankColor;
				chart.PeAnnotation.Graph.Text[annotation] = "";
				annotation++;
			}
			chart.PeAnnotation.Graph.Axis[annotation] = 0;
			chart.PeAnnotation.Graph.X[annotation] = xValues[leftEnd];
			chart.PeAnnotation.Graph.Y[annotation] = yValues[leftEnd];
			chart.PeAnnotation.Graph.Type[annotation] = 6;
			chart.PeAnnotation.Graph.Color[annotation] = System.Drawing.Color.Red;
			chart.PeAnnotation.Graph.Text[annotation] = "";
			annotation++;
			index++;
		}
		// The street markers stop before rightStart, which gets its own red marker below.
		endIndex = xValues.Length;
		if (rightStart > 0)
		{
			endIndex = rightStart;
		}
		while (index < endIndex)
		{
			chart.PeAnnotation.Graph.Axis[annotation] = 0;
			chart.PeAnnotation.Graph.X[annotation] = xValues[index];
			chart.PeAnnotation.Graph.Y[annotation] = yValues[index];
			chart.PeAnnotation.Graph.Type[annotation] = 6;
			chart.PeAnnotation.Graph.Color[annotation] = streetColor;
			chart.PeAnnotation.Graph.Text[annotation] = "";
			annotation++;
			index++;
		}
		if (rightStart > 0 && rightStart > leftEnd)
		{
			chart.PeAnnotation.Graph.Axis[annotation] = 0;
			chart.PeAnnotation.Graph.X[annotation] = xValues[rightStart];
			chart.PeAnnotation.Graph.Y[annotation] = yValues[rightStart];
			chart.PeAnnotation.Graph.Type[annotation] = 6;
			chart.PeAnnotation.Graph.Color[annotation] = System.Drawing.Color.Red;
			chart.PeAnnotation.Graph.Text[annotation] = "";
			annotation++;
			for (index = rightStart + 1; index < yValues.Length; index++)
			{
				chart.PeAnnotation.Graph.Axis[annotation] = 0;
				chart.PeAnnotation.Graph.X[annotation] = xValues[index];
				chart.PeAnnotation.Graph.Y[annotation] = yValues[index];
				chart.PeAnnotation.Graph.Type[annotation] = 6;
				chart.PeAnnotation.Graph.Color[annotation] = overbankColor;
				chart.PeAnnotation.Graph.Text[annotation] = "";
				annotation++;
			}
		}
	}
	catch (Exception ex)
	{
		Console.Write(ex.ToString());
	}
}

private void txtWidth_TextChanged(object sender, EventArgs e)
{
	UpdatePreview();
}

private void optFull_CheckedChanged(object sender, EventArgs e)
{
	// Each toggle raises CheckedChanged on both radio buttons, so this runs twice. Both runs read
	// optFull.Checked and agree. Switching modes replaces any typed width with the default for
	// that mode and unit system.
	if (optFull.Checked)
	{
		lblStWidth.Text = Localizer2.GetLocalizedString("4420") + lengthUnitLabel;
		if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			txtWidth.Text = "10";
		}
		else
		{
			txtWidth.Text = "30";
		}
	}
	else
	{
		lblStWidth.Text = Localizer2.GetLocalizedString("4421") + lengthUnitLabel;
		if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			txtWidth.Text = "5";
		}
		else
		{
			txtWidth.Text = "15";
		}
	}
	UpdatePreview();
}

private void btnCreate_Click(object sender, EventArgs e)
{
	// Nothing is built while the run controller reports a run or busy state.
	if (formMain.GetRunController().IsRunning() || formMain.GetRunController().IsBusy())
	{
		formMain.GetRunController().ShowBusyMessage();
		return;
	}
	// A valid preview has 6 points (half) or 9 (full). Fewer than 5 means an empty chart, so
	// Create is disabled until the next successful draw.
	int pointCount = graph.PeData.X.Length();
	if (!string.IsNullOrEmpty(txtStName.Text) && pointCount >= 5)
	{
		string description = string.Empty;
		string streetName = txtStName.Text.Trim();
		if (AppHelpers.ContainsSeparatorChars(streetName))
		{
			AppHelpers.ShowFailureMessage();
			txtStName.Focus();
			txtStName.SelectAll();
			return;
		}
		TTransect transect = new TTransect();
		transect.ID = streetName;
		// The transect starts from the catalog defaults, and the roughness slots and curb
		// positions are then overwritten.
		AppHelpers.CopyStringArray(FieldCatalog.TransectDefaults, transect.Data);
		description = txtStreetDesc.Text;
		transect.Comment = description;
		// If IsStreetTransect rejects the transect with the current comment, the description is
		// regenerated from the inputs and used instead.
		if (!FormCreateMajor.IsStreetTransect(transect))
		{
			UpdateDescription();
			transect.Comment = txtStreetDesc.Text;
		}
		transect.Data[2] = txtRoughness.Text;
		transect.Data[0] = txtOverbankRoughness.Text;
		transect.Data[1] = txtOverbankRoughness.Text;
		// The first and last plotted points are dropped and the rest are rounded to 2 decimals.
		// With full US defaults this saves x = 0, 12.5, 12.5, 27.5, 42.5, 42.5, 55.
		int index = 1;
		for (; index < pointCount - 1; index++)
		{
			transect.Xdata.Add(Math.Round(graph.PeData.X[0, index], 2));
			transect.Ydata.Add(Math.Round(graph.PeData.Y[0, index], 2));
		}
		if (optFull.Checked)
		{
			// Only full mode sets Data[3], from the left curb x; this is 12.5 in the example.
			index = 1;
			if (1 < transect.Xdata.Count)
			{
				transect.Data[3] = transect.Xdata[index].ToString();
			}
		}
		// The second-to-last saved x is the right curb: 42.5 in full mode, or 15 for a half street
		// with US defaults.
		index = transect.Xdata.Count - 2;
		if (index > 0)
		{
			transect.Data[4] = transect.Xdata[index].ToString();
		}
		streetCreated = true;
		Transect = transect;
		// The close runs FormClosing, which turns streetCreated into an OK result.
		Close();
	}
	else
	{
		btnCreate.Enabled = false;
	}
}

private void btnEditStreet_Click(object sender, EventArgs e)
{
	// The description is edited in a modal editor and replaced only when that editor returns OK.
	FormTextEditor formTextEditor = new FormTextEditor(this, false, "");
	formTextEditor.SetText(txtStreetDesc.Text);
	if (formTextEditor.ShowDialog() == System.Windows.Forms.DialogResult.OK)
	{
		txtStreetDesc.Text = formTextEditor.GetText();
	}
	formTextEditor.Dispose();
}

private string GetUniqueStreetName()
{
	// Tries "Street1", "Street2" and so on, and returns the first name that is not a key in
	// project list 24.
	int number = 1;
	string prefix = "Street";
	string name = prefix + number.ToString();
	while (formMain.GetProject().Lists[24].ContainsKey(name))
	{
		number++;
		name = prefix + number.ToString();
	}
	return name;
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
/// The design-time texts here are replaced by localized strings in the constructor. optHalf starts
/// checked, so the form opens in half-street mode. The Load handler is attached at the end.
/// </summary>
private void InitializeComponent()
{
	this.txtRoughness = new CaptionTextBox();
	this.label6 = new Label();
	this.txtOverbankRoughness = new CaptionTextBox();
	this.label5 = new Label();
	this.txtOverbankHeight = new CaptionTextBox();
	this.lblOverbankHeight = new Label();
	this.txtOverBankSlope = new CaptionTextBox();
	this.lblOverBankSlope = new Label();
	this.btnEditStreet = new NButton();
	this.txtStreetDesc = new CaptionTextBox();
	this.label4 = new Label();
	this.btnCreate = new NButton();
	this.pnlGraph = new Panel();
	this.optHalf = new NRadioButton();
	this.optFull = new NRadioButton();
	this.txtSlope = new CaptionTextBox();
	this.lblStSlope = new Label();
	this.txtHeight = new CaptionTextBox();
	this.lblCurbHeight = new Label();
	this.txtWidth = new CaptionTextBox();
	this.lblStWidth = new Label();
	this.txtStName = new CaptionTextBox();
	this.lblStName = new Label();
	this.btnCancel = new NButton();
	base.SuspendLayout();
	this.txtRoughness.Caption = null;
	this.txtRoughness.SetPasteFilterEnabled(false);
	this.txtRoughness.Location = new System.Drawing.Point(15, 236);
	this.txtRoughness.Name = "txtRoughness";
	this.txtRoughness.Size = new System.Drawing.Size(92, 18);
	this.txtRoughness.TabIndex = 9;
	this.label6.AutoSize = true;
	this.label6.Location = new System.Drawing.Point(12, 220);
	this.label6.Name = "label6";
	this.label6.Size = new System.Drawing.Size(90, 13);
	this.label6.TabIndex = 81;
	this.label6.Text = "Street roughness:";
	this.txtOverbankRoughness.Caption = null;
	this.txtOverbankRoughness.SetPasteFilterEnabled(false);
	this.txtOverbankRoughness.Location = new System.Drawing.Point(162, 236);
	this.txtOverbankRoughness.Name = "txtOverbankRoughness";
	this.txtOverbankRoughness.Size = new System.Drawing.Size(92, 18);
	this.txtOverbankRoughness.TabIndex = 10;
	this.label5.AutoSize = true;
	this.label5.Location = new System.Drawing.Point(159, 220);
	this.label5.Name = "label5";
	this.label5.Size = new System.Drawing.Size(109, 13);
	this.label5.TabIndex = 79;
	this.label5.Text = "Overbank roughness:";
	this.txtOverbankHeight.Caption = null;
	this.txtOverbankHeight.SetPasteFilterEnabled(false);
	this.txtOverbankHeight.Location = new System.Drawing.Point(162, 162);
	this.txtOverbankHeight.Name = "txtOverbankHeight";
	this.txtOverbankHeight.Size = new System.Drawing.Size(92, 18);
	this.txtOverbankHeight.TabIndex = 6;
	this.lblOverbankHeight.AutoSize = true;
	this.lblOverbankHeight.Location = new System.Drawing.Point(159, 146);
	this.lblOverbankHeight.Name = "lblOverbankHeight";
	this.lblOverbankHeight.Size = new System.Drawing.Size(37, 13);
	this.lblOverbankHeight.TabIndex = 77;
	this.lblOverbankHeight.Text = "Slope:";
	this.txtOverBankSlope.Caption = null;
	this.txtOverBankSlope.SetPasteFilterEnabled(false);
	this.txtOverBankSlope.Location = new System.Drawing.Point(162, 199);
	this.txtOverBankSlope.Name = "txtOverBankSlope";
	this.txtOverBankSlope.Size = new System.Drawing.Size(92, 18);
	this.txtOverBankSlope.TabIndex = 8;
	this.lblOverBankSlope.AutoSize = true;
	this.lblOverBankSlope.Location = new System.Drawing.Point(159, 183);
	this.lblOverBankSlope.Name = "lblOverBankSlope";
	this.lblOverBankSlope.Size = new System.Drawing.Size(37, 13);
	this.lblOverBankSlope.TabIndex = 75;
	this.lblOverBankSlope.Text = "Slope:";
	this.btnEditStreet.ImageIndex = 0;
	this.btnEditStreet.Location = new System.Drawing.Point(257, 273);
	this.btnEditStreet.Margin = new System.Windows.Forms.Padding(0);
	this.btnEditStreet.Name = "btnEditStreet";
	this.btnEditStreet.Size = new System.Drawing.Size(19, 16);
	this.btnEditStreet.TabIndex = 12;
	this.btnEditStreet.Text = "...";
	this.btnEditStreet.UseVisualStyleBackColor = false;
	this.txtStreetDesc.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
	this.txtStreetDesc.Caption = null;
	this.txtStreetDesc.SetPasteFilterEnabled(false);
	this.txtStreetDesc.Location = new System.Drawing.Point(15, 273);
	this.txtStreetDesc.Multiline = true;
	this.txtStreetDesc.Name = "txtStreetDesc";
	this.txtStreetDesc.Size = new System.Drawing.Size(239, 117);
	this.txtStreetDesc.TabIndex = 11;
	this.label4.AutoSize = true;
	this.label4.Location = new System.Drawing.Point(12, 257);
	this.label4.Name = "label4";
	this.label4.Size = new System.Drawing.Size(63, 13);
	this.label4.TabIndex = 72;
	this.label4.Text = "Description:";
	this.btnCreate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
	this.btnCreate.Location = new System.Drawing.Point(570, 411);
	this.btnCreate.Name = "btnCreate";
	this.btnCreate.Size = new System.Drawing.Size(75, 23);
	this.btnCreate.TabIndex = 20;
	this.btnCreate.Text = "Create";
	this.btnCreate.UseVisualStyleBackColor = false;
	this.pnlGraph.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
	this.pnlGraph.Location = new System.Drawing.Point(302, 23);
	this.pnlGraph.Name = "pnlGraph";
	this.pnlGraph.Size = new System.Drawing.Size(424, 367);
	this.pnlGraph.TabIndex = 13;
	this.optHalf.ButtonProperties.BorderOffset = 2;
	this.optHalf.Checked = true;
	this.optHalf.Location = new System.Drawing.Point(16, 85);
	this.optHalf.Name = "optHalf";
	this.optHalf.Size = new System.Drawing.Size(91, 17);
	this.optHalf.TabIndex = 3;
	this.optHalf.TabStop = true;
	this.optHalf.Text = "Half street";
	this.optFull.ButtonProperties.BorderOffset = 2;
	this.optFull.Location = new System.Drawing.Point(16, 62);
	this.optFull.Name = "optFull";
	this.optFull.Size = new System.Drawing.Size(91, 17);
	this.optFull.TabIndex = 2;
	this.optFull.Text = "Full street";
	this.txtSlope.Caption = null;
	this.txtSlope.SetPasteFilterEnabled(false);
	this.txtSlope.Location = new System.Drawing.Point(15, 199);
	this.txtSlope.Name = "txtSlope";
	this.txtSlope.Size = new System.Drawing.Size(92, 18);
	this.txtSlope.TabIndex = 7;
	this.lblStSlope.AutoSize = true;
	this.lblStSlope.Location = new System.Drawing.Point(12, 183);
	this.lblStSlope.Name = "lblStSlope";
	this.lblStSlope.Size = new System.Drawing.Size(37, 13);
	this.lblStSlope.TabIndex = 66;
	this.lblStSlope.Text = "Slope:";
	this.txtHeight.Caption = null;
	this.txtHeight.SetPasteFilterEnabled(false);
	this.txtHeight.Location = new System.Drawing.Point(15, 162);
	this.txtHeight.Name = "txtHeight";
	this.txtHeight.Size = new System.Drawing.Size(92, 18);
	this.txtHeight.TabIndex = 5;
	this.lblCurbHeight.AutoSize = true;
	this.lblCurbHeight.Location = new System.Drawing.Point(12, 146);
	this.lblCurbHeight.Name = "lblCurbHeight";
	this.lblCurbHeight.Size = new System.Drawing.Size(64, 13);
	this.lblCurbHeight.TabIndex = 64;
	this.lblCurbHeight.Text = "Curb height:";
	this.txtWidth.Caption = null;
	this.txtWidth.SetPasteFilterEnabled(false);
	this.txtWidth.Location = new System.Drawing.Point(15, 125);
	this.txtWidth.Name = "txtWidth";
	this.txtWidth.Size = new System.Drawing.Size(92, 18);
	this.txtWidth.TabIndex = 4;
	this.lblStWidth.AutoSize = true;
	this.lblStWidth.Location = new System.Drawing.Point(12, 109);
	this.lblStWidth.Name = "lblStWidth";
	this.lblStWidth.Size = new System.Drawing.Size(66, 13);
	this.lblStWidth.TabIndex = 62;
	this.lblStWidth.Text = "Street width:";
	this.txtStName.Caption = null;
	this.txtStName.SetPasteFilterEnabled(false);
	this.txtStName.Location = new System.Drawing.Point(16, 38);
	this.txtStName.Name = "txtStName";
	this.txtStName.Size = new System.Drawing.Size(194, 18);
	this.txtStName.TabIndex = 1;
	this.lblStName.AutoSize = true;
	this.lblStName.Location = new System.Drawing.Point(12, 23);
	this.lblStName.Name = "lblStName";
	this.lblStName.Size = new System.Drawing.Size(67, 13);
	this.lblStName.TabIndex = 60;
	this.lblStName.Text = "Street name:";
	this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
	this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	this.btnCancel.Location = new System.Drawing.Point(651, 411);
	this.btnCancel.Name = "btnCancel";
	this.btnCancel.Size = new System.Drawing.Size(75, 23);
	this.btnCancel.TabIndex = 21;
	this.btnCancel.Text = "&Cancel";
	this.btnCancel.UseVisualStyleBackColor = false;
	this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
	this.AutoScaleMode = AutoScaleMode.Font;
	base.ClientSize = new System.Drawing.Size(738, 446);
	base.Controls.Add(this.pnlGraph);
	base.Controls.Add(this.btnCancel);
	base.Controls.Add(this.txtRoughness);
	base.Controls.Add(this.label6);
	base.Controls.Add(this.txtOverbankRoughness);
	base.Controls.Add(this.label5);
	base.Controls.Add(this.txtOverbankHeight);
	base.Controls.Add(this.lblOverbankHeight);
	base.Controls.Add(this.txtOverBankSlope);
	base.Controls.Add(this.lblOverBankSlope);
	base.Controls.Add(this.btnEditStreet);
	base.Controls.Add(this.txtStreetDesc);
	base.Controls.Add(this.label4);
	base.Controls.Add(this.btnCreate);
	base.Controls.Add(this.optHalf);
	base.Controls.Add(this.optFull);
	base.Controls.Add(this.txtSlope);
	base.Controls.Add(this.lblStSlope);
	base.Controls.Add(this.txtHeight);
	base.Controls.Add(this.lblCurbHeight);
	base.Controls.Add(this.txtWidth);
	base.Controls.Add(this.lblStWidth);
	base.Controls.Add(this.txtStName);
	base.Controls.Add(this.lblStName);
	base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
	base.MinimumSize = new System.Drawing.Size(728, 485);
	base.Name = "FormStreet";
	this.Text = "Street Creator";
	base.Load += new System.EventHandler(FormStreet_Load);
	base.ResumeLayout(false);
	base.PerformLayout();
}
}
