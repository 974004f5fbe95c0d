/*
 * Builds a pre-run confirmation dialog that shows the active project's simulation period, routing
 * method and timesteps, and offers two gallery items: one to run and one to cancel. The
 * constructor localizes the captions and widens the layout to fit them. The Load handler reads the
 * project's option values, which differ between the EPANET engine and the other engine. It then
 * builds the items, each with an int Tag. A click, or Enter on the selected item, copies that Tag
 * into SelectedAction and closes the form. Escape closes it without a choice.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;

public class FormRunConfirm : Form
{
	private FormMain formMain;

	/// <summary>
	/// Stays -1 when the form closes without a choice. Otherwise it holds the chosen item's Tag: 1
	/// for the run item, 2 for the cancel item.
	/// </summary>
	internal int SelectedAction;

	private IContainer components;

	private Label lblDuration1;

	private Label lblEndDate1;

	private Label lblStartDate1;

	private Label lblDuration;

	private Label lblEndDate;

	private Label lblStartDate;

	private NGalleryPanel lstButtons;

	private Label lblReportTS1;

	private Label lblRoutingTS1;

	private Label lblRoutingMethod1;

	private Label lblReportTS;

	private Label lblRoutingTS;

	private Label lblRoutingMethod;

	private Label lblTitle;

	public FormRunConfirm(FormMain mainForm)
	{
		SelectedAction = -1;
		formMain = mainForm;
		base.Owner = mainForm;
		InitializeComponent();
		lblDuration1.Text = Localizer2.GetLocalizedString("4301") + AppConstants.ColonSeparator();
		lblEndDate1.Text = Localizer2.GetLocalizedString("1431") + AppConstants.ColonSeparator();
		lblStartDate1.Text = Localizer2.GetLocalizedString("1430") + AppConstants.ColonSeparator();
		lblReportTS1.Text = Localizer2.GetLocalizedString("1178");
		lblRoutingTS1.Text = Localizer2.GetLocalizedString("1179");
		lblRoutingMethod1.Text = Localizer2.GetLocalizedString("1180");
		base.Load += FormRunConfirm_Load;
		base.KeyUp += FormRunConfirm_KeyUp;
		// Must run after the captions above get their localized text, because the AutoSize
		// captions may have grown wider than the designer text.
		AlignValueLabels();
	}

	/// <summary>
	/// Only the right column is adjusted. For example, if the captions end at 360 and the value
	/// labels start at 348, the value labels move to 360 and the gallery and the form each grow by
	/// 12 pixels.
	/// </summary>
	private void AlignValueLabels()
	{
		int captionRight = AppHelpers.GetMaxRightEdge(lblRoutingMethod1, lblReportTS1, lblRoutingTS1);
		if (captionRight > lblReportTS.Location.X)
		{
			int widening = captionRight - lblReportTS.Location.X;
			AppHelpers.AlignControlsLeft(new Control[3] { lblRoutingMethod, lblReportTS, lblRoutingTS }, captionRight, false);
			lstButtons.Width += widening;
			base.Width += widening;
		}
	}

	private void FormRunConfirm_KeyUp(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Escape)
		{
			Close();
		}
		else if (e.KeyCode == Keys.Return && lstButtons.SelectedItems != null && lstButtons.SelectedItems.Length == 1)
		{
			NGalleryItemEventArgs e2 = new NGalleryItemEventArgs(lstButtons.SelectedItems[0]);
			lstButtons_ItemClick(lstButtons, e2);
		}
	}

	private void FormRunConfirm_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		string text = Localizer2.GetLocalizedString("1181");
		TBaseProject tBaseProject = formMain.GetActiveProject();
		DateTime dateTime = tBaseProject.GetSimulationStart();
		DateTime endDate = tBaseProject.GetSimulationEnd();
		lblStartDate.Text = dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
		lblEndDate.Text = endDate.ToShortDateString() + " " + endDate.ToShortTimeString();
		// Picks the largest unit whose total exceeds 1. For example, 36 hours is 1.5 days and
		// shows as "1.5" plus the day suffix, while exactly 24 hours is not above 1 day, so it
		// shows as 24 hours.
		TimeSpan timeSpan = endDate - dateTime;
		if (timeSpan.TotalDays > 1.0)
		{
			lblDuration.Text = Math.Round(timeSpan.TotalDays, 2) + Localizer2.GetLocalizedString("1183");
		}
		else if (timeSpan.TotalHours > 1.0)
		{
			lblDuration.Text = Math.Round(timeSpan.TotalHours, 2) + Localizer2.GetLocalizedString("1184");
		}
		else if (timeSpan.TotalMinutes > 1.0)
		{
			lblDuration.Text = Math.Round(timeSpan.TotalMinutes, 2) + Localizer2.GetLocalizedString("1185");
		}
		else
		{
			lblDuration.Text = Math.Round(timeSpan.TotalSeconds, 2) + Localizer2.GetLocalizedString("1186");
		}
		string text2 = Localizer2.GetLocalizedString("1182");
		// In the EPANET case, "SWMM" in both templates is replaced and the routing method is
		// hidden. The routing and reporting timesteps then come from option indexes 24 and 28
		// instead of 15 and 12.
		if (formMain.IsEpanetEngine())
		{
			text2 = text2.Replace("SWMM", "EPANET");
			text = text.Replace("SWMM", "EPANET");
			text = string.Format(text, EngineWrapper.GetVersionName(formMain.gclass1_0.vepanet_0));
			lblTitle.Text = text;
			lblRoutingMethod.Text = string.Empty;
			lblRoutingMethod1.Visible = false;
			text = tBaseProject.Options.Data[24];
			lblReportTS.Text = tBaseProject.Options.Data[28];
		}
		else
		{
			text = string.Format(text, SwmmVersions.GetName(formMain.gclass1_0.tswmm_0));
			lblTitle.Text = text;
			// The comparison ignores case and surrounding spaces. Any value other than STEADY or
			// DYNWAVE gets the third string.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(tBaseProject.Options.Data[2], "STEADY"))
			{
				lblRoutingMethod.Text = Localizer2.GetLocalizedString("1187");
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(tBaseProject.Options.Data[2], "DYNWAVE"))
			{
				lblRoutingMethod.Text = Localizer2.GetLocalizedString("1188");
			}
			else
			{
				lblRoutingMethod.Text = Localizer2.GetLocalizedString("1189");
			}
			text = tBaseProject.Options.Data[15];
			lblReportTS.Text = tBaseProject.Options.Data[12];
		}
		// text2 still holds the caption template here, before it is overwritten with the elapsed
		// time further down.
		Text = text2 + ": " + formMain.gclass1_0.string_124;
		// A value that does not parse as a plain number goes through ParseDayFraction. Either way
		// the result is rounded to 5 decimals and given the seconds suffix.
		if (!AppHelpers.TryParseDouble(text, out var routingStep))
		{
			routingStep = AppHelpers.ParseDayFraction(text);
		}
		text = Math.Round(routingStep, 5).ToString() ?? "";
		lblRoutingTS.Text = text + Localizer2.GetLocalizedString("1186");
		string textColor = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		lstButtons.ItemLayout = GalleryPanelLayout.OneColumn;
		// Two items split the panel height. With the designer height of 128, each item is 63
		// pixels tall.
		lstButtons.ItemSize = new NSize(lstButtons.Width, lstButtons.Height / 2 - 1);
		NGalleryItem nGalleryItem = new NGalleryItem();
		NLabelElement label = nGalleryItem.Label;
		label.ImageSize = new NSize(48.0, 48.0);
		label.Image = Resources.run48;
		label.ContentAlign = ContentAlignment.MiddleCenter;
		label.TreatAsOneEntity = false;
		label.ImageAlign = ContentAlignment.MiddleLeft;
		label.TextAlign = ContentAlignment.MiddleLeft;
		label.Tag = 1;
		// The extracted text is stored on the main form's object and also shown in the label. "<"
		// is escaped because the label text below is rendered as markup.
		formMain.gclass1_0.gclass312_0.string_4 = (text2 = ReadLastLine(formMain.gclass1_0.string_111));
		if (text2.Contains("<"))
		{
			text2 = text2.Replace("<", "&lt;");
		}
		text2 = string.Format(Localizer2.GetLocalizedString("1190"), text2);
		label.Text = string.Format("<font size='11' color='{0}'>{1}</font><br/><font color='{0}'>{2}</font>", textColor, lblTitle.Text, text2);
		label.Animatable = false;
		lstButtons.Items.Add(nGalleryItem);
		nGalleryItem = new NGalleryItem();
		NLabelElement label2 = nGalleryItem.Label;
		label2.ImageSize = new NSize(48.0, 48.0);
		label2.Image = Resources.cancel48;
		label2.ContentAlign = ContentAlignment.MiddleCenter;
		label2.TreatAsOneEntity = false;
		label2.ImageAlign = ContentAlignment.MiddleLeft;
		label2.TextAlign = ContentAlignment.MiddleLeft;
		label2.Tag = 2;
		label2.Text = string.Format(Localizer2.GetLocalizedString("1191"), textColor);
		label2.Animatable = false;
		lstButtons.Items.Add(nGalleryItem);
		lstButtons.ShowFocusRect = false;
		lstButtons.DeselectAllButOne(null);
		// The run item is preselected, so pressing Enter right away chooses it.
		lstButtons.Items[0].Selected = true;
		lstButtons.ItemClick += lstButtons_ItemClick;
	}

	private void lstButtons_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		NGalleryItem item = e.Item;
		if (item == null)
		{
			return;
		}
		NLabelElement label = item.Label;
		// An item without an int Tag is ignored and the dialog stays open.
		if (label.Tag is int)
		{
			SelectedAction = (int)label.Tag;
			Close();
		}
	}

	/// <summary>
	/// Reads only the last 100 bytes, or the whole file if it is shorter, splits them on CRLF, and
	/// passes the last piece to ExtractElapsedTime. If the file ends with CRLF, that last piece is
	/// empty and the default string 500 comes back. A missing file or any exception also gives
	/// string 500.
	/// </summary>
	internal static string ReadLastLine(string path)
	{
		string text = Localizer2.GetLocalizedString("500");
		FileStream fileStream = null;
		StreamReader streamReader = null;
		string[] separator = new string[1] { "\r\n" };
		try
		{
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
				streamReader = new StreamReader(fileStream, AppHelpers.DefaultEncoding());
				streamReader.BaseStream.Seek(-Math.Min(100L, streamReader.BaseStream.Length), SeekOrigin.End);
				string[] array = streamReader.ReadToEnd().Split(separator, StringSplitOptions.None);
				if (array != null && array.Length != 0)
				{
					text = ExtractElapsedTime(array[array.Length - 1]);
				}
				streamReader.Close();
				// Cleared after closing so the finally block does not close them again.
				streamReader = null;
				fileStream = null;
			}
		}
		catch
		{
		}
		finally
		{
			// Closing the reader also closes its stream. The stream is closed on its own only when
			// the reader was never created.
			if (streamReader != null)
			{
				streamReader.Close();
			}
			else if (fileStream != null)
			{
				fileStream.Close();
			}
			AppHelpers.ResetCursor();
		}
		return text;
	}

	/// <summary>
	/// Returns everything after the exact marker, including any leading space. For example, "Total
	/// elapsed time: 00:00:05" gives " 00:00:05". A null line or a line without the marker gives
	/// string 500.
	/// </summary>
	public static string ExtractElapsedTime(string line)
	{
		string result = Localizer2.GetLocalizedString("500");
		if (line != null)
		{
			string marker = "Total elapsed time:";
			int markerIndex = line.IndexOf(marker);
			if (markerIndex >= 0)
			{
				result = line.Substring(markerIndex + marker.Length);
			}
		}
		return result;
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
	/// The value labels start at x 89 and x 348. AlignValueLabels compares the caption edges
	/// against the second of these.
	/// </summary>
	private void InitializeComponent()
	{
		this.lblDuration1 = new System.Windows.Forms.Label();
		this.lblEndDate1 = new System.Windows.Forms.Label();
		this.lblStartDate1 = new System.Windows.Forms.Label();
		this.lblDuration = new System.Windows.Forms.Label();
		this.lblEndDate = new System.Windows.Forms.Label();
		this.lblStartDate = new System.Windows.Forms.Label();
		this.lstButtons = new Nevron.UI.WinForm.Controls.NGalleryPanel();
		this.lblReportTS1 = new System.Windows.Forms.Label();
		this.lblRoutingTS1 = new System.Windows.Forms.Label();
		this.lblRoutingMethod1 = new System.Windows.Forms.Label();
		this.lblReportTS = new System.Windows.Forms.Label();
		this.lblRoutingTS = new System.Windows.Forms.Label();
		this.lblRoutingMethod = new System.Windows.Forms.Label();
		this.lblTitle = new System.Windows.Forms.Label();
		((System.ComponentModel.ISupportInitialize)(this.lstButtons)).BeginInit();
		base.SuspendLayout();
		this.lblDuration1.AutoSize = true;
		this.lblDuration1.Location = new System.Drawing.Point(13, 94);
		this.lblDuration1.Name = "lblDuration1";
		this.lblDuration1.Size = new System.Drawing.Size(50, 13);
		this.lblDuration1.TabIndex = 21;
		this.lblDuration1.Text = "Duration:";
		this.lblEndDate1.AutoSize = true;
		this.lblEndDate1.Location = new System.Drawing.Point(13, 73);
		this.lblEndDate1.Name = "lblEndDate1";
		this.lblEndDate1.Size = new System.Drawing.Size(67, 13);
		this.lblEndDate1.TabIndex = 20;
		this.lblEndDate1.Text = "Ending date:";
		this.lblStartDate1.AutoSize = true;
		this.lblStartDate1.Location = new System.Drawing.Point(13, 52);
		this.lblStartDate1.Name = "lblStartDate1";
		this.lblStartDate1.Size = new System.Drawing.Size(70, 13);
		this.lblStartDate1.TabIndex = 19;
		this.lblStartDate1.Text = "Starting date:";
		this.lblDuration.AutoSize = true;
		this.lblDuration.Location = new System.Drawing.Point(89, 94);
		this.lblDuration.Name = "lblDuration";
		this.lblDuration.Size = new System.Drawing.Size(0, 13);
		this.lblDuration.TabIndex = 18;
		this.lblEndDate.AutoSize = true;
		this.lblEndDate.Location = new System.Drawing.Point(89, 73);
		this.lblEndDate.Name = "lblEndDate";
		this.lblEndDate.Size = new System.Drawing.Size(0, 13);
		this.lblEndDate.TabIndex = 17;
		this.lblStartDate.AutoSize = true;
		this.lblStartDate.Location = new System.Drawing.Point(89, 52);
		this.lblStartDate.Name = "lblStartDate";
		this.lblStartDate.Size = new System.Drawing.Size(0, 13);
		this.lblStartDate.TabIndex = 16;
		this.lstButtons.FillInfo.Draw = false;
		this.lstButtons.Location = new System.Drawing.Point(12, 126);
		this.lstButtons.Name = "lstButtons";
		this.lstButtons.ShadowInfo.Draw = false;
		this.lstButtons.Size = new System.Drawing.Size(434, 128);
		this.lstButtons.StrokeInfo.Draw = false;
		this.lstButtons.TabIndex = 22;
		this.lstButtons.Text = "nGalleryPanel1";
		this.lblReportTS1.AutoSize = true;
		this.lblReportTS1.Location = new System.Drawing.Point(244, 94);
		this.lblReportTS1.Name = "lblReportTS1";
		this.lblReportTS1.Size = new System.Drawing.Size(98, 13);
		this.lblReportTS1.TabIndex = 29;
		this.lblReportTS1.Text = "Reporting timestep:";
		this.lblRoutingTS1.AutoSize = true;
		this.lblRoutingTS1.Location = new System.Drawing.Point(244, 73);
		this.lblRoutingTS1.Name = "lblRoutingTS1";
		this.lblRoutingTS1.Size = new System.Drawing.Size(89, 13);
		this.lblRoutingTS1.TabIndex = 28;
		this.lblRoutingTS1.Text = "Routing timestep:";
		this.lblRoutingMethod1.AutoSize = true;
		this.lblRoutingMethod1.Location = new System.Drawing.Point(244, 52);
		this.lblRoutingMethod1.Name = "lblRoutingMethod1";
		this.lblRoutingMethod1.Size = new System.Drawing.Size(85, 13);
		this.lblRoutingMethod1.TabIndex = 27;
		this.lblRoutingMethod1.Text = "Routing method:";
		this.lblReportTS.AutoSize = true;
		this.lblReportTS.Location = new System.Drawing.Point(348, 94);
		this.lblReportTS.Name = "lblReportTS";
		this.lblReportTS.Size = new System.Drawing.Size(0, 13);
		this.lblReportTS.TabIndex = 26;
		this.lblRoutingTS.AutoSize = true;
		this.lblRoutingTS.Location = new System.Drawing.Point(348, 73);
		this.lblRoutingTS.Name = "lblRoutingTS";
		this.lblRoutingTS.Size = new System.Drawing.Size(0, 13);
		this.lblRoutingTS.TabIndex = 25;
		this.lblRoutingMethod.AutoSize = true;
		this.lblRoutingMethod.Location = new System.Drawing.Point(348, 52);
		this.lblRoutingMethod.Name = "lblRoutingMethod";
		this.lblRoutingMethod.Size = new System.Drawing.Size(0, 13);
		this.lblRoutingMethod.TabIndex = 24;
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		this.lblTitle.Location = new System.Drawing.Point(13, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new System.Drawing.Size(100, 18);
		this.lblTitle.TabIndex = 30;
		this.lblTitle.Text = "place holder";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(458, 265);
		base.Controls.Add(this.lblTitle);
		base.Controls.Add(this.lblReportTS1);
		base.Controls.Add(this.lblRoutingTS1);
		base.Controls.Add(this.lblRoutingMethod1);
		base.Controls.Add(this.lblReportTS);
		base.Controls.Add(this.lblRoutingTS);
		base.Controls.Add(this.lblRoutingMethod);
		base.Controls.Add(this.lstButtons);
		base.Controls.Add(this.lblDuration1);
		base.Controls.Add(this.lblEndDate1);
		base.Controls.Add(this.lblStartDate1);
		base.Controls.Add(this.lblDuration);
		base.Controls.Add(this.lblEndDate);
		base.Controls.Add(this.lblStartDate);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.KeyPreview = true;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormRunConfirm";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "FormRunConfirm";
		((System.ComponentModel.ISupportInitialize)(this.lstButtons)).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
