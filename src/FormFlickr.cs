/*
 * Shows a dialog that searches a Flickr user's photos, optionally filtered by tag, lists the JPEG
 * ones with nonzero coordinates in a grid, and previews the selected one. The account and tag
 * choices are read from registry value lists under the POI type and written back to them. The last
 * account and tag are read through GetLastRunTime and GetLastNetworkCheck on the main form.
 * Refresh calls SearchPhotos and fills Photos, and Fill_grid writes one row per photo with the
 * photo object kept in the row's Tag. The selection and click handlers read that Tag to load
 * thumbnail or medium images through a local file cache. OK saves the state and closes with
 * DialogResult.OK, while every other way of closing gives Cancel.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;

using PCSWMM;
using PCSWMM.Properties;
using FlickrNet;

public class FormFlickr : HelpAwareForm
{
	#region Private Static Fields

	/// <summary>
	/// Registry type shared by both stored lists; strValue names the account list and strTag the
	/// tag list, each read in FormFlickr_Shown and rewritten in btnOK_Click.
	/// </summary>
	private const string                  strRegType    = "POI";
	private const string                  strValue      = "Account";
	private const string                  strTag        = "Tag";
	private const int                     FirstServiceIndex  = 0;
	private const int                     SecondServiceIndex = 1;
	/// <summary>
	/// Passed together with Secret to the Flickr client that SearchPhotos creates on each call.
	/// </summary>
	private const string                  APIKey        = "YOUR_FLICKR_API_KEY";
	private const string                  Secret        = "YOUR_FLICKR_SECRET";

	#endregion

	#region Private Fields

	private FormMain                         formMain;
	/// <summary>
	/// Photos currently listed; Fill_grid builds its rows from this list, which Refresh and the
	/// Shown handler fill and the first service entry clears.
	/// </summary>
	internal List<Photo>                     Photos;

	/// <summary>
	/// Set to true only by btnOK_Click just before it closes; FormFlickr_FormClosing turns it into
	/// the dialog result, so closing by Escape, the Close button or the window frame yields Cancel.
	/// </summary>
	private bool                               isAccepted = false;
	/// <summary>
	/// True while cmbValues_TextChanged sets the service index itself, so cmbService_TextChanged
	/// does not treat that as a user choice and clear the fields.
	/// </summary>
	private bool                               isUpdatingService = false;

	private System.ComponentModel.IContainer components = null;

	private ScrollableDataGridView grid;
	private Label lblNoImg;
	private Label label1;
	private NButton btnRefresh;
	private NButton btnOK;
	private PictureBox picBox;
	private NButton btnClose;
	private Label lblSummary;
	private Panel pnlOut;
	private ComboBoxWithDefaultText cmbAccount;
	private ComboBoxWithDefaultText cmbTag;
	private Label label2;
	private ItemGridControl cmbService;

	#endregion

	#region Constructor

	public FormFlickr(FormMain mainForm)
	{
		HelpTopic = 8;
		this.Owner = mainForm;
		formMain = mainForm;

		// The controls exist only after this call, so every assignment below must follow it.
		InitializeComponent();

		FormMain.PrepareForm(this);

		lblNoImg.Text = Localizer2.GetLocalizedString("196");
		btnRefresh.Text = Localizer2.GetLocalizedString("198");
		btnOK.Text = Localizer2.GetLocalizedString("66");
		btnClose.Text = Localizer2.GetLocalizedString("199");
		label1.Text = lblSummary.Text = Localizer2.GetLocalizedString("2881") + AppConstants.ColonSeparator();
		label2.Text = Localizer2.GetLocalizedString("200");
		this.Text = Localizer2.GetLocalizedString("201");
		lblSummary.Text = null;

		// Set before the TextChanged handlers are attached further down, so these assignments do
		// not run cmbValues_TextChanged.
		cmbAccount.Text = formMain.GetLastRunTime();
		cmbTag.Text = formMain.GetLastNetworkCheck();

		Photos = new List<Photo>();

		cmbService.items.Add(Localizer2.GetLocalizedString("202"));
		cmbService.items.Add(Localizer2.GetLocalizedString("203"));
		cmbService.SelectedIndexChanged(cmbService_TextChanged);

		this.KeyPress += FormFlickr_KeyPress;
		//
		// grid
		//

		this.grid.AllowUserToResizeRows = false;
		var headerList = new[] { Localizer2.GetLocalizedString("192"), Localizer2.GetLocalizedString("193"), Localizer2.GetLocalizedString("194"), Localizer2.GetLocalizedString("195") };
		for (int i = 0; i < headerList.Length; ++i)
		{
			var colName = "col" + i.ToString();
			grid.Columns.Add(colName, headerList[i]);       //creates a column
		}
		AppHelpers.ApplyGridStyle(grid, false, 23, true);
		grid.RowHeadersVisible = false;
		grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		grid.ScrollBars = ScrollBars.Vertical;
		grid.MultiSelect = false;
		grid.SelectionChanged += grid_SelectionChanged;

		// Splits the grid width minus 18 pixels evenly; with the designer width 619 and four
		// columns, each gets (619 - 18) / 4 = 150 by integer division.
		int int0 = (grid.Width-18) / grid.Columns.Count;
		for (int i = 0; i < grid.Columns.Count; ++i)
		{
			grid.Columns[i].Width = int0;
			grid.Columns[i].SortMode = DataGridViewColumnSortMode.Automatic;
		}
		//
		// theming
		//
		NUIManager.ApplyPalette(this);
		// Use control color
		BackColor = NUIManager.Palette.Control;
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormFlickr_FormClosing);
		cmbTag.EditControl.MouseClick += cmbTag_MouseClick;
		cmbAccount.EditControl.MouseClick += cmbAccount_MouseClick;
		picBox.MouseClick += picBox_MouseClick;
		this.Shown += new System.EventHandler(this.FormFlickr_Shown);
		cmbTag.EditControl.TextChanged += cmbValues_TextChanged;
		// Attaching handlers raises nothing, so the direct call that follows sets the initial
		// button and service state.
		cmbAccount.EditControl.TextChanged += cmbValues_TextChanged;
		// check for enables
		cmbValues_TextChanged(null, null);
	}

	#endregion

	#region Events

	private void FormFlickr_Shown(object sender, EventArgs e)
	{
		// The second entry triggers no reset in cmbService_TextChanged, which acts only on the
		// first.
		cmbService.SelectedIndex(SecondServiceIndex);
		// Repaints before the registry reads and photo loading below.
		this.Refresh();
		string[] arr;
		PoiEntry tPOI;
		object[] arrayObjects;
		// populate accounts
		arr = AppHelpers.ListRegistryValueNames(strRegType, strValue);
		// A missing or empty registry list leaves the combo items unchanged.
		if (arr != null && arr.Length > 0)
		{
			arrayObjects = arr;
		    cmbAccount.AddItems(arrayObjects);
		}
		// populate tags
		arr = AppHelpers.ListRegistryValueNames(strRegType, strTag);
		if (arr != null && arr.Length > 0)
		{
			arrayObjects = arr;
			cmbTag.AddItems(arrayObjects);
		}
		// check if already in formMain
		if (!string.IsNullOrEmpty(formMain.GetLastRunTime()) && 
			formMain.GetPOIs().Count > 0)
		{
			// Reached only with a stored account and at least one POI; only POIs whose Source is
			// Flickr and that still hold a photo object are listed again.
			for (int i = 0; i < formMain.GetPOIs().Count; ++i)
			{
				tPOI = formMain.GetPOIs()[i];
				if (tPOI.Source == PoiEntry.PoiSource.Flickr && tPOI.FlickrPhoto != null)
				{
					Photos.Add(tPOI.FlickrPhoto);
				}
			}
			// populate grid
			Fill_grid();
			// repaint figure
			grid_SelectionChanged(null, null);
		}
	}

	private void FormFlickr_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (isAccepted)
		{
			this.DialogResult = DialogResult.OK;
			return;
		}
		this.DialogResult = DialogResult.Cancel;
	}

	private void FormFlickr_KeyPress(object sender, KeyPressEventArgs e)
	{
		// Character 27 is Escape; KeyPreview, set in InitializeComponent, lets the form see it
		// before the focused control. isAccepted stays false, so the result is Cancel.
		if (e.KeyChar == (Char)27)
		{
			this.Close();
		}
	}

	/// <summary>
	/// Reads the thumbnail from a cached file named after the last segment of ThumbnailUrl,
	/// prefixed by FormMain.StartupMessage, when that file exists. Otherwise it downloads the image
	/// and saves a JPEG copy there. A null photo or any exception during read, download or save
	/// yields Resources.file, and the cursor is reset in every case.
	/// </summary>
	internal static Image LoadThumbnail(Photo photo)
	{
		Image result = Resources.file;
		try
		{
			AppHelpers.ShowWaitCursor();
			if(photo != null)
			{
				string jpg = FormMain.StartupMessage + System.IO.Path.GetFileName(photo.ThumbnailUrl);
				if(System.IO.File.Exists(jpg))
				{
					result = Image.FromFile(jpg);
				}else
				{
					WebRequest webRequest = WebRequest.Create(photo.ThumbnailUrl);
					result = Image.FromStream(webRequest.GetResponse().GetResponseStream());
					result.Save(jpg, System.Drawing.Imaging.ImageFormat.Jpeg);
				}
			}
		}
		catch
		{
			result = Resources.file;
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
		return result;
	}

	/// <summary>
	/// Same cache-or-download flow as LoadThumbnail but for MediumUrl, falling back to
	/// Resources.logo_icon_72 when the photo is null, has no medium URL, or loading fails.
	/// </summary>
	internal static Image LoadMediumImage(FlickrNet.Photo photo)
	{
		Image result = Resources.logo_icon_72;
		try
		{
			AppHelpers.ShowWaitCursor();
			if(photo != null && !string.IsNullOrEmpty(photo.MediumUrl))
			{
				string jpg = FormMain.StartupMessage + System.IO.Path.GetFileName(photo.MediumUrl);
				if(File.Exists(jpg))
				{
					result = Image.FromFile(jpg);
				}else
				{
					WebRequest webRequest = WebRequest.Create(photo.MediumUrl);
					result = Image.FromStream(webRequest.GetResponse().GetResponseStream());
					result.Save(jpg, System.Drawing.Imaging.ImageFormat.Jpeg);
				}
			}
		}
		catch
		{
			result = Resources.logo_icon_72;
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
		return result;
	}

	/// <summary>
	/// Clears the grid and Photos before searching and stops early on an empty trimmed account,
	/// clearing tag and summary; the finally block still re-enables both buttons and refreshes the
	/// preview on that early return.
	/// </summary>
	private void btnRefresh_Click(object sender, System.EventArgs e)
	{
		string text = cmbAccount.Text;
		try
		{
			btnRefresh.Enabled = false;
			btnOK.Enabled = false;
			grid.Rows.Clear();
			Photos.Clear();
			if (text != null)
			{
				text = text.Trim();
			}
			// check for account
			if (string.IsNullOrEmpty(text))
			{
				cmbTag.Text = string.Empty;
				lblSummary.Text = null;
				return;
			}
			// if new account - add it
			if (!cmbAccount.Items.Contains(text))
				cmbAccount.Items.Add(text);

			// tag
			string tag = cmbTag.Text;
			if (tag != null)
			{
				tag = tag.Trim();
			}
			if (!string.IsNullOrEmpty(tag) && !cmbTag.Items.Contains(tag))
				cmbTag.Items.Add(tag);

			// download photo collection
			List<Photo> photoCollection = FormFlickr.SearchPhotos(text, tag, true);
			if (photoCollection.Count > 0)
			{
				Photos.AddRange(photoCollection); 
			}
			else
			{
				// No matches: focus the account and select its text so it can be retyped.
				cmbAccount.Focus();
				cmbAccount.EditControl.SelectAll();
			}
			// populate grid
			Fill_grid();
		}
		finally
		{
			btnRefresh.Enabled = true;
			btnOK.Enabled = true;
			btnOK.Focus();
			grid_SelectionChanged(null, null);
		}
	}

	/// <summary>
	/// Resolves userName to a user id, then requests the first page of up to 500 of that user's
	/// photos with the given tags, asking for upload date, original format, tags and geo data.
	/// Photos past the first 500 are never scanned. With showErrors false, failures return an empty
	/// or partial list without any message.
	/// </summary>
	public static List<Photo> SearchPhotos(string userName, string tags, bool showErrors)
	{
		List<Photo> list = new List<Photo>();
		Flickr flickr;
		FormMain mainForm = AppContext.MainForm;
		try
		{
			flickr = new Flickr(APIKey,Secret);
			AppHelpers.ShowWaitCursor();
			FoundUser foundUser;
			try
			{
				// On a failed lookup, shows a message if allowed and returns the empty list; the
				// outer finally still resets the cursor and closes the progress bar.
				foundUser = flickr.PeopleFindByUserName(userName);
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
				if (showErrors)
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("204"), MessageBoxIcon.Hand);
				return list;
			}

			PhotoSearchOptions searchOptions = new PhotoSearchOptions();
			searchOptions.UserId = foundUser.UserId;
			searchOptions.Page = 1;
			searchOptions.PerPage = 500;
			searchOptions.Tags = tags;
			searchOptions.Extras |= PhotoSearchExtras.DateUploaded | PhotoSearchExtras.OriginalFormat | PhotoSearchExtras.Tags | PhotoSearchExtras.Geo;
			mainForm.SetProgressBar(Localizer2.GetLocalizedString("205"), 5);
			mainForm.Step(1);

			PhotoCollection photoCollection = flickr.PhotosSearch(searchOptions);

			// The bar is first opened with 5 steps for the search itself, then reopened sized to
			// the number of results.
			mainForm.SetProgressBar(Localizer2.GetLocalizedString("205"), photoCollection.Count);
			mainForm.Step(1);
			string extension;
			foreach (Photo photo in photoCollection)
			{
				// An exception while scanning, such as a photo with no MediumUrl making ToLower
				// fail on null, ends the loop in the outer catch, which returns the photos kept so
				// far.
				extension = System.IO.Path.GetExtension(photo.MediumUrl);
				extension = extension.ToLower();
				if (extension != ".jpg" && extension != ".jpeg")
					continue;
				// Both coordinates must be nonzero, so a photo at latitude 0, longitude 12.5 is
				// dropped just like one at 0, 0.
				if(photo.Latitude != 0 && photo.Longitude != 0)
				{
					list.Add(photo);
				}
			}
		}
		catch (Exception ex)
		{
			if (showErrors)
				AppHelpers.ShowErrorDialog(ex, null);
			return list;
		}
		finally
		{
			AppHelpers.ResetCursor();
			mainForm.CloseBar();
		}
		return list;
	}

	/// <summary>
	/// Writes title, longitude, latitude and upload date per photo, in that column order, then sets
	/// the summary to the localized count text, or to the no-result text when Photos is empty.
	/// </summary>
	private void Fill_grid()
	{
		Photo tempObj;
		object[] input = new object[grid.Columns.Count];
		grid.Rows.Clear();
		if (Photos.Count > 0)
		{
			for (int i = 0; i < Photos.Count; ++i)
			{
				tempObj = Photos[i];
				input[0] = tempObj.Title;
				input[1] = tempObj.Longitude;
				input[2] = tempObj.Latitude;
				input[3] = tempObj.DateUploaded;
				grid.Rows.Add(input);
				// The row keeps its photo in Tag because automatic column sorting can reorder rows
				// away from Photos; the preview handlers read it from there.
				grid.Rows[grid.Rows.Count-1].Tag = tempObj;
			}
			lblSummary.Text = string.Format(Localizer2.GetLocalizedString("206"), grid.Rows.Count);
		}else
		{
			lblSummary.Text = Localizer2.GetLocalizedString("207");
		}
	}

	/// <summary>
	/// Stores the trimmed account and tag on the main form and calls SaveAll only if either differs
	/// from the stored value, ignoring case and surrounding spaces. It then rewrites both registry
	/// lists and closes.
	/// </summary>
	private void btnOK_Click(object sender, System.EventArgs e)
	{
		bool isModified = false;
		// Set first so that FormFlickr_FormClosing, raised by Close at the end, returns OK.
		isAccepted = true;
		string value = cmbAccount.Text;
		if(value != null)
		{
			value = value.Trim();
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetLastRunTime(), value))
		{
			isModified = true;
		}
		formMain.SetLastRunTime(value);

		value = cmbTag.Text;
		if(value != null)
		{
			value = value.Trim();
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetLastNetworkCheck(), value))
		{
			isModified = true;
		}
		formMain.SetLastNetworkCheck(value);
		if (isModified)
		{
			formMain.SaveAll();
		}
		int j;
		// Case-insensitive keys drop duplicates: items "abc" and "ABC " trim to colliding keys, so
		// only the first, "abc", is written.
		Dictionary<string, int> dict = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		//add accounts
		for (j = 0; j < cmbAccount.Items.Count; j++)
		{
			value = cmbAccount.Items[j].Text;
			if(value != null)
			{
				value = value.Trim();
			}
			if (!string.IsNullOrEmpty(value) && !dict.ContainsKey(value))
				dict.Add(value, j);
		}
		// The whole list is deleted before writing, so names no longer in the combo do not remain;
		// each name is written as both value name and data.
		AppHelpers.DeleteRegistryKey(strRegType, strValue);
		foreach (string key in dict.Keys)
		{
			AppHelpers.WriteRegistryString(strRegType, strValue, key, key);
		}
		// Emptied so the same dictionary can collect the tags.
		dict.Clear();
		//add tags
		for (j = 0; j < cmbTag.Items.Count; j++)
		{
			value = cmbTag.Items[j].Text;
			if(value != null)
			{
				value = value.Trim();
			}
			if (!string.IsNullOrEmpty(value) && !dict.ContainsKey(value))
				dict.Add(value, j);
		}
		// remove all to avoid duplicates
		AppHelpers.DeleteRegistryKey(strRegType, strTag);
		foreach (string key in dict.Keys)
		{
			AppHelpers.WriteRegistryString(strRegType, strTag, key, key);
		}
		this.Close();
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		isAccepted = false;
		this.Close();
	}

	/// <summary>
	/// Clears the preview, then, when exactly one row is selected, loads its thumbnail or the
	/// fallback image and fits it into the picture box resized to the panel. Also called directly
	/// with nulls after loading so the preview matches the new rows.
	/// </summary>
	private void grid_SelectionChanged(object sender, EventArgs e)
	{
		picBox.BackgroundImage = null;
		if(grid.HasSingleSelectedRow())
		{
			Image image = LoadThumbnail(grid.SelectedRows[0].Tag as Photo);
			picBox.Size = pnlOut.Size;
			PanelPOI.FitImageToBox(picBox, image);
		}
	}

	void cmbAccount_MouseClick(object sender, MouseEventArgs e)
	{
		this.cmbAccount.EditControl.SelectAll();
	}

	void cmbTag_MouseClick(object sender, MouseEventArgs e)
	{
		this.cmbTag.EditControl.SelectAll();
	}

	/// <summary>
	/// Shows the selected photo's medium image in a popup placed at the thumbnail, inside an 800 by
	/// 768 box, with fade-out turned off.
	/// </summary>
	private void picBox_MouseClick(object sender, MouseEventArgs e)
	{
		if(grid.HasSingleSelectedRow())
		{
			Image image = LoadMediumImage(grid.SelectedRows[0].Tag as Photo);
			PictureBox box = new PictureBox();
			box.Size = new Size(800,768);
			PanelPOI.FitImageToBox(box, image);
			NPopup niceControl = new NPopup
			{
				HostedControl = box,
				PlacementTarget = picBox,
				Size = new NSize(box.Width,box.Height)
			};
			NPopupAnimationInfo nPopupAnimationInfo = niceControl.AnimationInfo;
			nPopupAnimationInfo.FadeOut = false;
			niceControl.AnimationInfo = nPopupAnimationInfo;
			niceControl.Display();
		}
	}

	/// <summary>
	/// Choosing the first service entry resets the dialog, clearing account, tag, photos, grid,
	/// summary and preview. Ignored while isUpdatingService is set.
	/// </summary>
	private void cmbService_TextChanged(object sender, EventArgs e)
	{
		if (isUpdatingService)
			return;
		if (cmbService.SelectedIndex() == FirstServiceIndex)
		{
			cmbAccount.Text = null;
			cmbTag.Text = null;
			Photos.Clear();
			grid.Rows.Clear();
			lblSummary.Text = null;
			picBox.BackgroundImage = null;
			btnOK.Focus();
		}
	}

	//enable or disable buttons
	private void cmbValues_TextChanged(object sender, EventArgs e)
	{
		// Without this guard, selecting the first entry below would clear cmbAccount through
		// cmbService_TextChanged and raise this handler again.
		isUpdatingService = true;
		string temp = cmbAccount.Text;
		if (!string.IsNullOrEmpty(temp))
		{
			temp = temp.Trim();
		}
		// An empty or all-space account enables OK and selects the first service entry; a
		// non-empty one disables OK and selects the second. Refresh stays enabled either way.
		btnOK.Enabled = string.IsNullOrEmpty(temp);
		btnRefresh.Enabled = true;
		if (btnOK.Enabled)
		{
			cmbService.SelectedIndex(FirstServiceIndex);
		}else
		{
			cmbService.SelectedIndex(SecondServiceIndex);
		}
		isUpdatingService = false;
	}
	#endregion

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// The designer's component container is disposed only on explicit disposal, not when
		// called from a finalizer.
		if(disposing)
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.grid = new ScrollableDataGridView();
		this.lblNoImg = new System.Windows.Forms.Label();
		this.label1 = new System.Windows.Forms.Label();
		this.btnRefresh = new Nevron.UI.WinForm.Controls.NButton();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();			
		this.picBox = new System.Windows.Forms.PictureBox();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.lblSummary = new System.Windows.Forms.Label();
		this.pnlOut = new System.Windows.Forms.Panel();			
		this.cmbAccount = new ComboBoxWithDefaultText();
		this.cmbTag = new ComboBoxWithDefaultText();
		this.label2 = new System.Windows.Forms.Label();

		this.cmbService = new ItemGridControl();
		((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picBox)).BeginInit();
		this.pnlOut.SuspendLayout();
		this.SuspendLayout();
		// 
		// grid
		// 
		this.grid.AllowUserToAddRows = false;
		this.grid.AllowUserToDeleteRows = false;
		this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		this.grid.Location = new System.Drawing.Point(12, 123);
		this.grid.Name = "grid";
		this.grid.ReadOnly = true;
		this.grid.Size = new System.Drawing.Size(619, 422);
		this.grid.TabIndex = 6;
		this.grid.TabStop = false;
		// 
		// lblNoImg
		// 
		this.lblNoImg.AutoSize = true;
		this.lblNoImg.BackColor = System.Drawing.Color.Transparent;
		this.lblNoImg.Location = new System.Drawing.Point(9, 17);
		this.lblNoImg.Name = "lblNoImg";
		this.lblNoImg.Size = new System.Drawing.Size(46, 13);
		this.lblNoImg.TabIndex = 22;
		this.lblNoImg.Text = "Service:";
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.BackColor = System.Drawing.Color.Transparent;
		this.label1.Location = new System.Drawing.Point(9, 77);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(29, 13);
		this.label1.TabIndex = 23;
		this.label1.Text = "Tag:";
		// 
		// btnRefresh
		// 
		this.btnRefresh.Location = new System.Drawing.Point(556, 13);
		this.btnRefresh.Name = "btnRefresh";
		this.btnRefresh.Size = new System.Drawing.Size(75, 23);
		this.btnRefresh.TabIndex = 4;
		this.btnRefresh.Text = "Refresh";
		this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
		// 
		// btnOK
		// 
		this.btnOK.Location = new System.Drawing.Point(556, 43);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 5;
		this.btnOK.Text = "OK";
		this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
		// 
		// picBox
		// 
		this.picBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
		this.picBox.Location = new System.Drawing.Point(17, 17);
		this.picBox.Name = "picBox";
		this.picBox.Size = new System.Drawing.Size(65, 59);
		this.picBox.TabIndex = 24;
		this.picBox.TabStop = false;
		// 
		// btnClose
		// 
		this.btnClose.Location = new System.Drawing.Point(556, 73);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 6;
		this.btnClose.Text = "Close";
		this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
		// 
		// lblSummary
		// 
		this.lblSummary.AutoSize = true;
		this.lblSummary.BackColor = System.Drawing.Color.Transparent;
		this.lblSummary.Location = new System.Drawing.Point(9, 107);
		this.lblSummary.Name = "lblSummary";
		this.lblSummary.Size = new System.Drawing.Size(29, 13);
		this.lblSummary.TabIndex = 26;
		this.lblSummary.Text = "Tag:";
		// 
		// pnlOut
		// 
		this.pnlOut.Controls.Add(this.picBox);
		this.pnlOut.Location = new System.Drawing.Point(273, 5);
		this.pnlOut.Name = "pnlOut";
		this.pnlOut.Size = new System.Drawing.Size(100, 100);
		this.pnlOut.TabIndex = 27;
		// 
		// cmbAccount
		// 
		this.cmbAccount.ListProperties.CheckBoxDataMember = "";
		this.cmbAccount.ListProperties.DataSource = null;
		this.cmbAccount.ListProperties.DisplayMember = "";
		this.cmbAccount.Editable = true;
		this.cmbAccount.Location = new System.Drawing.Point(82, 43);
		this.cmbAccount.Name = "cmbAccount";
		this.cmbAccount.Size = new System.Drawing.Size(170, 22);
		this.cmbAccount.TabIndex = 2;
		// 
		// cmbTag
		// 
		this.cmbTag.ListProperties.CheckBoxDataMember = "";
		this.cmbTag.ListProperties.DataSource = null;
		this.cmbTag.ListProperties.DisplayMember = "";
		this.cmbTag.Editable = true;
		this.cmbTag.Location = new System.Drawing.Point(82, 73);
		this.cmbTag.Name = "cmbTag";
		this.cmbTag.Size = new System.Drawing.Size(170, 22);
		this.cmbTag.TabIndex = 3;
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.BackColor = System.Drawing.Color.Transparent;
		this.label2.Location = new System.Drawing.Point(9, 47);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(50, 13);
		this.label2.TabIndex = 30;
		this.label2.Text = "Account:";
		// 			
		// cmbService
		// 
		this.cmbService.Caption(null);
		this.cmbService.PopupWidth(170);
		this.cmbService.IsActive(true);
		this.cmbService.Location = new System.Drawing.Point(82, 13);
		this.cmbService.Name = "cmbService";
		this.cmbService.Size = new System.Drawing.Size(170, 22);
		this.cmbService.TabIndex = 1;
		// 
		// FormFlickr
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(643, 557);
		this.Controls.Add(this.cmbService);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.cmbTag);
		this.Controls.Add(this.cmbAccount);
		this.Controls.Add(this.pnlOut);
		this.Controls.Add(this.lblSummary);
		this.Controls.Add(this.btnClose);
		this.Controls.Add(this.btnOK);
		this.Controls.Add(this.btnRefresh);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.lblNoImg);
		this.Controls.Add(this.grid);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		this.KeyPreview = true;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "FormFlickr";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picBox)).EndInit();
		this.pnlOut.ResumeLayout(false);
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	#endregion		
}
