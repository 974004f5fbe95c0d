using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;

// Form of the program's own, written from its callers: the editor of the project's time
// patterns (monthly, daily, hourly, weekend), and the pattern helpers shared by other editors.
public class FormPattern : HelpAwareForm
{
	/// <summary>Hour labels of an hourly pattern; callers append AM and PM.</summary>
	internal static readonly string[] hourLabels = new string[]
	{
		"12:00 ", "1:00 ", "2:00 ", "3:00 ", "4:00 ", "5:00 ", "6:00 ", "7:00 ", "8:00 ", "9:00 ", "10:00 ", "11:00 "
	};

	private static readonly string[] TypeNames = new string[] { "MONTHLY", "DAILY", "HOURLY", "WEEKEND" };

	private static string[] monthNames;

	private static string[] dayNames;

	/// <summary>ID of the pattern selected when the form opens, and the one picked in select mode.</summary>
	internal string selectedPatternId;

	private readonly FormMain formMain;

	private readonly bool selectMode;

	private ListBox lstPatterns;

	private ComboBox cmbType;

	private DataGridView grid;

	private Pego graph;

	private Button btnOK;

	private Button btnCancel;

	private TPattern current;

	/// <summary>Copies of the patterns as the form opened, put back when it closes without OK.</summary>
	private readonly Dictionary<TPattern, TPattern> copies = new Dictionary<TPattern, TPattern>();

	private bool projectChanged;

	public FormPattern(FormMain mainForm, bool selectMode, string title, string okTooltip)
	{
		this.formMain = mainForm;
		this.selectMode = selectMode;
		this.Text = string.IsNullOrEmpty(title) ? "Time Patterns" : title;
		this.ClientSize = new Size(640, 420);
		this.StartPosition = FormStartPosition.CenterParent;
		this.lstPatterns = new ListBox { Location = new Point(8, 8), Size = new Size(150, 370), IntegralHeight = false };
		this.lstPatterns.SelectedIndexChanged += new EventHandler(this.lstPatterns_SelectedIndexChanged);
		this.cmbType = new ComboBox { Location = new Point(166, 8), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
		this.cmbType.Items.AddRange(FormPattern.TypeNames);
		this.cmbType.SelectedIndexChanged += new EventHandler(this.cmbType_SelectedIndexChanged);
		this.grid = new DataGridView { Location = new Point(166, 38), Size = new Size(170, 340), AllowUserToAddRows = false, RowHeadersVisible = false };
		this.grid.Columns.Add("Period", "Period");
		this.grid.Columns.Add("Multiplier", "Multiplier");
		this.grid.Columns[0].ReadOnly = true;
		this.grid.CellEndEdit += new DataGridViewCellEventHandler(this.grid_CellEndEdit);
		this.graph = new Pego { Location = new Point(344, 8), Size = new Size(288, 370) };
		this.btnOK = new Button { Text = "OK", Location = new Point(472, 388) };
		this.btnOK.Click += new EventHandler(this.btnOK_Click);
		this.btnCancel = new Button { Text = "Cancel", Location = new Point(554, 388), DialogResult = DialogResult.Cancel };
		this.Controls.AddRange(new Control[] { this.lstPatterns, this.cmbType, this.grid, this.graph, this.btnOK, this.btnCancel });
		this.CancelButton = this.btnCancel;
		if (selectMode)
		{
			FormPattern.FitOkButton(this.btnOK, okTooltip, this.btnCancel.Left - 6, false);
		}
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		foreach (string id in this.formMain.GetProject().Lists[23].Keys)
		{
			this.lstPatterns.Items.Add(id);
		}
		foreach (TPattern pattern in this.formMain.GetProject().Lists[23].Values)
		{
			this.copies[pattern] = (TPattern)pattern.CreateCopy();
		}
		this.projectChanged = this.formMain.GetProject().HasChanged;
		int index = string.IsNullOrEmpty(this.selectedPatternId) ? -1 : this.lstPatterns.FindStringExact(this.selectedPatternId);
		if (index < 0 && this.lstPatterns.Items.Count > 0)
		{
			index = 0;
		}
		this.lstPatterns.SelectedIndex = index;
	}

	private void lstPatterns_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.grid.EndEdit();
		this.current = this.lstPatterns.SelectedItem == null ? null : this.formMain.GetProject().FindPattern((string)this.lstPatterns.SelectedItem);
		if (this.current != null)
		{
			this.cmbType.SelectedIndex = Math.Max(0, Math.Min(3, this.current.PatternType));
			this.ShowPattern();
		}
	}

	private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (this.current != null && this.current.PatternType != this.cmbType.SelectedIndex)
		{
			this.current.PatternType = this.cmbType.SelectedIndex;
			this.formMain.GetProject().SetHasChanged(true);
			this.ShowPattern();
		}
	}

	private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		if (this.current == null || e.RowIndex < 0 || e.RowIndex >= this.current.Data.Length)
		{
			return;
		}
		object value = this.grid.Rows[e.RowIndex].Cells[1].Value;
		try
		{
			if (value != null)
			{
				Convert.ToDouble(value.ToString());
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("99"), (object)value) + ex.Message, MessageBoxIcon.Hand);
			this.grid.Rows[e.RowIndex].Cells[1].Value = this.current.Data[e.RowIndex];
			return;
		}
		this.current.Data[e.RowIndex] = value == null ? "1.0" : value.ToString();
		this.formMain.GetProject().SetHasChanged(true);
		this.PlotCurrent();
	}

	private void ShowPattern()
	{
		int count = this.current.GetPeriodCount();
		string[] labels = FormPattern.PeriodLabels(this.current.PatternType);
		this.grid.Rows.Clear();
		for (int i = 0; i < count; i++)
		{
			this.grid.Rows.Add(labels[i], this.current.Data[i]);
		}
		this.PlotCurrent();
	}

	private void PlotCurrent()
	{
		bool showNumbers = true;
		double average = 0.0;
		FormPattern.PlotPattern(this.formMain, this.current, this.graph, this.grid, ref showNumbers, ref average);
	}

	/// <summary>Without OK, the patterns get back their values, and the project its changed state.</summary>
	protected override void OnFormClosed(FormClosedEventArgs e)
	{
		base.OnFormClosed(e);
		if (this.DialogResult != DialogResult.OK)
		{
			foreach (KeyValuePair<TPattern, TPattern> copy in this.copies)
			{
				copy.Key.PatternType = copy.Value.PatternType;
				copy.Value.Data.CopyTo(copy.Key.Data, 0);
			}
			this.formMain.GetProject().HasChanged = this.projectChanged;
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		this.grid.EndEdit();
		if (this.lstPatterns.SelectedItem != null)
		{
			this.selectedPatternId = (string)this.lstPatterns.SelectedItem;
		}
		if (this.selectMode && this.lstPatterns.SelectedItem == null)
		{
			return;
		}
		this.DialogResult = DialogResult.OK;
	}

	/// <summary>
	/// Clears the cached month and day names so they are built again (after a language change).
	/// </summary>
	internal static void ResetPeriodNames()
	{
		FormPattern.monthNames = null;
		FormPattern.dayNames = null;
	}

	/// <summary>Month names, the periods of a monthly pattern.</summary>
	internal static string[] GetMonthNames()
	{
		if (FormPattern.monthNames == null)
		{
			string[] names = CultureInfo.CurrentCulture.DateTimeFormat.MonthNames;
			FormPattern.monthNames = new string[12];
			Array.Copy(names, FormPattern.monthNames, 12);
		}
		return FormPattern.monthNames;
	}

	/// <summary>Day names from Sunday, the periods of a daily pattern.</summary>
	internal static string[] GetDayNames()
	{
		if (FormPattern.dayNames == null)
		{
			FormPattern.dayNames = (string[])CultureInfo.CurrentCulture.DateTimeFormat.DayNames.Clone();
		}
		return FormPattern.dayNames;
	}

	private static string[] PeriodLabels(int patternType)
	{
		if (patternType == 0)
		{
			return FormPattern.GetMonthNames();
		}
		if (patternType == 1)
		{
			return FormPattern.GetDayNames();
		}
		string[] labels = new string[24];
		for (int i = 0; i < 24; i++)
		{
			labels[i] = i < 12 ? FormPattern.hourLabels[i] + "AM" : FormPattern.hourLabels[i - 12] + "PM";
		}
		return labels;
	}

	/// <summary>
	/// Shows the OK button of an editor in select mode: the text names the action, the button
	/// grows to fit it (at most maxWidth) and keeps its right edge.
	/// </summary>
	internal static void FitOkButton(ButtonBase button, string text, int maxWidth, bool keepImage)
	{
		if (!string.IsNullOrEmpty(text))
		{
			button.Text = text;
		}
		if (!keepImage)
		{
			button.Image = null;
		}
		int right = button.Right;
		int width = TextRenderer.MeasureText(button.Text, button.Font).Width + 24 + (button.Image != null ? button.Image.Width + 4 : 0);
		if (maxWidth > 0)
		{
			width = Math.Min(width, maxWidth);
		}
		width = Math.Max(width, button.Width);
		button.Width = width;
		button.Left = right - width;
	}

	/// <summary>
	/// A lighter copy of the button's image, shown while the mouse is over it.
	/// </summary>
	internal static Image CreateHoverImage(ButtonBase button)
	{
		Image image = button.Image;
		if (image == null)
		{
			return null;
		}
		Bitmap bitmap = new Bitmap(image.Width, image.Height);
		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			System.Drawing.Imaging.ColorMatrix matrix = new System.Drawing.Imaging.ColorMatrix();
			matrix.Matrix40 = matrix.Matrix41 = matrix.Matrix42 = 0.2f;
			System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
			attributes.SetColorMatrix(matrix);
			graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
		}
		return bitmap;
	}

	/// <summary>
	/// Gives a chart the program's text settings (smoothed text and lines).
	/// </summary>
	internal static void ApplyChartTextSettings(PEBase chart)
	{
		chart.PeConfigure.AntiAliasGraphics = true;
		chart.PeConfigure.AntiAliasText = true;
		chart.PeFunction.ReinitializeResetImage();
	}

	/// <summary>
	/// Plots a pattern's multipliers as bars, one per period, and returns their average.
	/// </summary>
	internal static void PlotPattern(FormMain mainForm, TPattern pattern, Pego graph, DataGridView grid, ref bool showNumbers, ref double average)
	{
		int count = pattern.GetPeriodCount();
		string[] labels = FormPattern.PeriodLabels(pattern.PatternType);
		graph.PeData.Subsets = 1;
		graph.PeData.Points = count;
		graph.PePlot.Method = GraphPlottingMethod.Bar;
		double sum = 0.0;
		for (int i = 0; i < count; i++)
		{
			double value = AppHelpers.ParseDoubleOrZero(pattern.Data[i]);
			sum += value;
			graph.PeData.Y[0, i] = (float)value;
			graph.PeString.PointLabels[i] = labels[i].Trim();
		}
		average = count > 0 ? sum / count : 0.0;
		graph.PeString.MainTitle = pattern.ID;
		graph.PeString.SubTitle = "Average = " + Math.Round(average, 3).ToString(CultureInfo.CurrentCulture);
		FormPattern.ApplyChartTextSettings(graph);
	}

	/// <summary>
	/// Scales a pattern's multipliers so that their average is 1.
	/// </summary>
	internal static void NormalizePattern(TPattern pattern)
	{
		int count = pattern.GetPeriodCount();
		double sum = 0.0;
		for (int i = 0; i < count; i++)
		{
			sum += AppHelpers.ParseDoubleOrZero(pattern.Data[i]);
		}
		if (sum <= 0.0)
		{
			return;
		}
		double average = sum / count;
		for (int i = 0; i < count; i++)
		{
			pattern.Data[i] = Math.Round(AppHelpers.ParseDoubleOrZero(pattern.Data[i]) / average, 4).ToString();
		}
	}

	/// <summary>
	/// True when the pattern is used: by a node's dry-weather inflow, a node's direct inflow, or a
	/// subcatchment's seasonal patterns.
	/// </summary>
	internal static bool IsPatternUsed(TProject project, TPattern pattern)
	{
		string id = pattern.ID;
		for (int listIndex = 4; listIndex <= 7; listIndex++)
		{
			foreach (KeyValuePair<string, TObject> entry in project.Lists[listIndex])
			{
				TNode node = (TNode)entry.Value;
				foreach (KeyValuePair<string, TInflow> inflow in node.DWInflow)
				{
					for (int i = 2; i < inflow.Value.Data.Length; i++)
					{
						if (AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Value.Data[i], id))
						{
							return true;
						}
					}
				}
				foreach (KeyValuePair<string, TInflow> inflow in node.DXInflow)
				{
					if (inflow.Value.Data.Length > 6 && AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Value.Data[6], id))
					{
						return true;
					}
				}
			}
		}
		foreach (KeyValuePair<string, TObject> entry in project.Lists[3])
		{
			TSubcatch subcatch = (TSubcatch)entry.Value;
			if (subcatch.SeasonPatts != null)
			{
				foreach (string name in subcatch.SeasonPatts)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(name, id))
					{
						return true;
					}
				}
			}
		}
		return false;
	}
}
