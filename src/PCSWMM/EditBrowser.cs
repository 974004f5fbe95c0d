/*
 * Shows a popup that lists map edit modes as gallery items, and turns a click on an enabled item
 * into a call to the map panel's SetEditMode. The constructor builds the designer controls,
 * localizes the texts, wires the events and adds one toolbar command. It then calls PopulateModes,
 * which fills the list, sizes it to its items and places the close button and toolbar under it.
 * FitToPopup is called later by the owner: it records the owning popup and shrinks the layout to a
 * maximum height. Snap, Relocate, Insert and Slide are added only when the SWMM or EPANET engine
 * is active.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;

namespace PCSWMM
{
	public class EditBrowser : MyPopup
	{
		/// <summary>
		/// Taken from AppContext.MainForm; used for the engine checks in PopulateModes and by both
		/// click handlers, and the item click handler does nothing while it is null.
		/// </summary>
		private FormMain formMain;

		private StyledToolbar toolbar;

		private NCommand pageCommandTwo;

		private IContainer components;

		private CloseableGalleryPanel lstModes;

		private NButton btnClose;

		public EditBrowser()
		{
			HelpIndex = 39;
			toolbar = new StyledToolbar();
			formMain = AppContext.MainForm;
			InitializeComponent();
			((Control)btnClose).Text = Localizer2.GetLocalizedString("168");
			Title = Localizer2.GetLocalizedString("1958");
			Load += EditBrowser_Load;
			((Control)btnClose).Click += btnClose_Click;
			lstModes.ItemClick += lstModes_ItemClick;
			// PopulateModes later sets ItemLayout back to 0, so this value does not last past the
			// constructor.
			lstModes.ItemLayout = (GalleryPanelLayout)3;
			lstModes.ShowFocusRect = false;
			// Width follows the list's right edge plus 9, e.g. designer location 5 and width 420
			// give a right edge of 425 and a width of 434.
			Width = ((Control)lstModes).Bounds.Right + 9;
			// The toolbar is added here but given its location only in PopulateModes, next to the
			// close button.
			Controls.Add((Control)toolbar);
			pageCommandTwo = new NCommand();
			pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("1959");
			pageCommandTwo.Properties.Style = (CommandStyle)2;
			pageCommandTwo.Click += pageCommandTwo_Click;
			((NCommandParent)toolbar).Commands.Add(pageCommandTwo);
			btnClose.Renderer = new ButtonThemeRenderer(btnClose);
			// Runs last, so item width and layout use the list width already fixed by
			// InitializeComponent.
			PopulateModes();
		}

		private void EditBrowser_Load(object sender, EventArgs e)
		{
			NUIManager.ApplyPalette(this);
			BackColor = NUIManager.Palette.Control;
			((Control)lstModes).TabStop = false;
		}

		private void PopulateModes()
		{
			lstModes.ItemLayout = (GalleryPanelLayout)0;
			lstModes.FillInfo.Color = AppContext.MainForm.GalleryFillColor;
			lstModes.FillInfo.FillStyle = (FillStyle)1;
			lstModes.SelectionMode = (GalleryPanelSelectionMode)0;
			// Items span the list width minus 4 (416 at the designer width of 420), and the 50
			// pixel height is scaled for the display.
			lstModes.ItemSize = new NSize(((Control)lstModes).Width - 4, AppHelpers.ScaleVertical(50));
			string title = Localizer2.GetLocalizedString("599");
			string description = Localizer2.GetLocalizedString("1960");
			string label = toolsBrowser.FormatToolLabel(title, description);
			// The enum value passed as tag is what lstModes_ItemClick reads back from the label to
			// choose the mode; the last argument goes to IndexedGalleryItem.
			AddModeItem(lstModes, Resources.editMode32, label, MapControl.EditModes.Edit, 40);
			title = Localizer2.GetLocalizedString("1961");
			description = Localizer2.GetLocalizedString("1962");
			label = toolsBrowser.FormatToolLabel(title, description);
			AddModeItem(lstModes, Resources.translate32, label, MapControl.EditModes.Translate, 41);
			title = Localizer2.GetLocalizedString("1963");
			description = Localizer2.GetLocalizedString("1964");
			label = toolsBrowser.FormatToolLabel(title, description);
			AddModeItem(lstModes, Resources.rotate32, label, MapControl.EditModes.Rotate, 42);
			title = Localizer2.GetLocalizedString("1965");
			description = Localizer2.GetLocalizedString("1966");
			label = toolsBrowser.FormatToolLabel(title, description);
			AddModeItem(lstModes, Resources.adjust32, label, MapControl.EditModes.Adjust, 43);
			if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
			{
				title = Localizer2.GetLocalizedString("1967");
				description = Localizer2.GetLocalizedString("1968");
				label = toolsBrowser.FormatToolLabel(title, description);
				AddModeItem(lstModes, Resources.snap32, label, MapControl.EditModes.Snap, 44);
				title = Localizer2.GetLocalizedString("1969");
				description = Localizer2.GetLocalizedString("1970");
				// Relocate is still added without a loaded network, but its label is built with
				// FormatGrayToolLabel instead of FormatToolLabel.
				label = ((!FormMain.IsNetworkLoaded) ? toolsBrowser.FormatGrayToolLabel(title, description) : toolsBrowser.FormatToolLabel(title, description));
				AddModeItem(lstModes, Resources.relocate32, label, MapControl.EditModes.Relocate, 45);
				title = Localizer2.GetLocalizedString("1971");
				description = Localizer2.GetLocalizedString("1972");
				label = toolsBrowser.FormatToolLabel(title, description);
				AddModeItem(lstModes, Resources.insert32, label, MapControl.EditModes.Insert, 46);
			}
			title = Localizer2.GetLocalizedString("8892");
			description = Localizer2.GetLocalizedString("8893");
			label = toolsBrowser.FormatToolLabel(title, description);
			AddModeItem(lstModes, Resources.straighten32, label, MapControl.EditModes.Straighten, 47);
			title = Localizer2.GetLocalizedString("592");
			description = Localizer2.GetLocalizedString("10635");
			label = toolsBrowser.FormatToolLabel(title, description);
			AddModeItem(lstModes, Resources.simplify32, label, MapControl.EditModes.Simplify, 260);
			title = Localizer2.GetLocalizedString("10636");
			description = Localizer2.GetLocalizedString("10637");
			label = toolsBrowser.FormatToolLabel(title, description);
			AddModeItem(lstModes, Resources.densify32, label, MapControl.EditModes.Densify, 261);
			if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
			{
				title = Localizer2.GetLocalizedString("1973");
				description = Localizer2.GetLocalizedString("1974");
				label = toolsBrowser.FormatToolLabel(title, description);
				AddModeItem(lstModes, Resources.slide32, label, MapControl.EditModes.Slide, 48);
			}
			title = Localizer2.GetLocalizedString("2877");
			description = Localizer2.GetLocalizedString("2285");
			label = toolsBrowser.FormatToolLabel(title, description);
			AddModeItem(lstModes, Resources._32_split, label, MapControl.EditModes.Split, 49);
			title = Localizer2.GetLocalizedString("2286");
			description = Localizer2.GetLocalizedString("2287");
			label = toolsBrowser.FormatToolLabel(title, description);
			AddModeItem(lstModes, Resources._32_union, label, MapControl.EditModes.Union, 50);
			((Control)lstModes).Height = lstModes.ItemSize.Height * lstModes.Items.Count + 4;
			// Right-aligns the close button with the list and puts it 6 scaled pixels below it.
			int x = ((Control)lstModes).Bounds.Right - ((Control)btnClose).Width;
			int y = ((Control)lstModes).Bounds.Bottom + AppHelpers.ScaleVertical(6);
			((Control)btnClose).Location = new Point(x, y);
			((Control)toolbar).Location = new Point(((Control)lstModes).Location.X - 2, ((Control)btnClose).Location.Y - 2);
			LayoutHelpers.FitClientToButton(btnClose, this);
		}

		/// <summary>
		/// Builds one gallery item whose label shows the image on the left of the text and carries
		/// the tag; the label is suspended while its properties are set and resumed before the item
		/// is added, and ImageSize is set only when an image is given.
		/// </summary>
		public static void AddModeItem(NGalleryPanel galleryPanel, Image image, string text, object tag, int index)
		{
			NGalleryItem item = new IndexedGalleryItem(index);
			NLabelElement label = item.Label;
			((NUINode)label).Suspend();
			if (image != null)
			{
				((NImageAndTextItem)label).ImageSize = new NSize(image.Width, image.Height);
			}
			((NImageAndTextItem)label).Image = image;
			((NImageAndTextItem)label).ContentAlign = ContentAlignment.MiddleCenter;
			((NImageAndTextItem)label).TreatAsOneEntity = false;
			((NImageAndTextItem)label).ImageAlign = ContentAlignment.MiddleLeft;
			((NImageAndTextItem)label).TextAlign = ContentAlignment.MiddleLeft;
			((NImageAndTextItem)label).Text = text;
			((NImageAndTextItem)label).ImageTextRelation = (ImageTextRelation)2;
			((NImageAndTextItem)label).ImageTextSpacing = 9;
			((NVisualElement)label).Animatable = false;
			((NUIFrameworkElement)label).Tag = tag;
			((NUINode)label).Resume(false);
			galleryPanel.Items.Add(item);
		}

		private void lstModes_ItemClick(object sender, NGalleryItemEventArgs e)
		{
			NGalleryItem item = e.Item;
			// Clicks on empty space or with no main form are ignored.
			if (item == null || formMain == null)
			{
				return;
			}
			NLabelElement label = item.Label;
			// Disabled labels neither close the popup nor change the mode; enabled ones close the
			// popup before the mode switch.
			if (((NInputElement)label).Enabled)
			{
				ClosePopup();
				object tag = ((NUIFrameworkElement)label).Tag;
				// Items whose tag is not an EditModes value only close the popup.
				if (tag is MapControl.EditModes mode)
				{
					formMain.MapPanel.SetEditMode(mode);
				}
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			ClosePopup();
		}

		/// <summary>
		/// Only shrinks, never grows: e.g. maxHeight 300, a scaled margin of 9 and a button height
		/// of 23 put the button at 268, and the list, starting at 30, ends 6 above at 262, so its
		/// height is 232.
		/// </summary>
		internal void FitToPopup(NPopup owner, int maxHeight)
		{
			popup = owner;
			if (Height > maxHeight)
			{
				Height = maxHeight;
				int y = maxHeight - AppHelpers.ScaleVertical(9) - ((Control)btnClose).Height;
				((Control)btnClose).Location = new Point(((Control)btnClose).Location.X, y);
				y -= AppHelpers.ScaleVertical(6);
				((Control)lstModes).Height = y - ((Control)lstModes).Location.Y;
				((Control)toolbar).Location = new Point(((Control)lstModes).Location.X - 2, ((Control)btnClose).Location.Y - 2);
			}
			// Gives the list focus whether or not the layout was shrunk.
			ActiveControl = (Control)lstModes;
		}

		/// <summary>
		/// The second toolbar command closes the popup and hands drop-down handling back to the map
		/// panel.
		/// </summary>
		private void pageCommandTwo_Click(object sender, CommandEventArgs e)
		{
			ClosePopup();
			formMain.MapPanel.ResetDropDownBehavior();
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
		/// Designer layout; PopulateModes later replaces the list's item size and height and the
		/// button's location, and the last SetChildIndex leaves the list in front of the button.
		/// </summary>
		private void InitializeComponent()
		{
			lstModes = new CloseableGalleryPanel();
			btnClose = new NButton();
			((ISupportInitialize)lstModes).BeginInit();
			SuspendLayout();
			lstModes.EnableElementTooltips = false;
			lstModes.EnableSkinning = false;
			lstModes.HideSelection = true;
			lstModes.HScrollVisibility = (ScrollVisibility)0;
			lstModes.ItemLayout = (GalleryPanelLayout)0;
			lstModes.ItemSize = new NSize(128, 24);
			((Control)lstModes).Location = new Point(5, 30);
			((Control)lstModes).Name = "lstModes";
			lstModes.ShadowInfo.Draw = false;
			lstModes.ShadowInfo.OffsetX = 0;
			lstModes.ShadowInfo.OffsetY = 0;
			((Control)lstModes).Size = new Size(420, 418);
			((Control)lstModes).TabIndex = 8;
			((Button)btnClose).DialogResult = DialogResult.Cancel;
			((Control)btnClose).Location = new Point(401, 454);
			((Control)btnClose).Name = "btnClose";
			((Control)btnClose).Size = new Size(75, 23);
			((Control)btnClose).TabIndex = 9;
			((Control)btnClose).Text = "&Close";
			((ButtonBase)btnClose).UseVisualStyleBackColor = false;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add((Control)lstModes);
			Controls.Add((Control)btnClose);
			Name = "EditBrowser";
			Size = new Size(527, 488);
			Controls.SetChildIndex((Control)btnClose, 0);
			Controls.SetChildIndex((Control)lstModes, 0);
			((ISupportInitialize)lstModes).EndInit();
			ResumeLayout(false);
		}
	}
}
