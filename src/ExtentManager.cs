/*
 * Shows a popup for choosing a map extent. On the left is a list of fixed and per-layer extents;
 * on the right is a gallery of saved, named extents with thumbnails. The constructor fills the
 * layer list. RefreshLayoutBounds loads the saved extents from ExtentThumbnailCache and sizes the
 * popup. ReloadExtents then rebuilds the gallery and starts a BackgroundWorker that renders each
 * thumbnail by marshalling every viewer call onto the UI thread with Invoke. Choosing an item does
 * not move the map: ApplySelectedExtent closes the popup and leaves hasPendingExtent and
 * pendingExtent for the caller to read. The cancelRequested flag is shared between the UI thread
 * and the worker and is polled between thumbnails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

using Nevron.UI.WinForm.Controls;

public class ExtentManager : MyPopup
{
	/// <summary>
	/// Pixel size of every thumbnail. It sets both the off-screen render target and the image size
	/// of each gallery label.
	/// </summary>
	private const int ThumbnailWidth = 128;

	private const int ThumbnailHeight = 128;

	/// <summary>
	/// Owner form. Its tgis_ViewerWnd_0 supplies the coordinate system and extents, and the
	/// thumbnail worker temporarily resizes and hides it.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// Saved extents behind the gallery, kept in the same order as lstSavedExtents.Items by
	/// RebuildSavedExtents. The worker reads this list by index, and RefreshLayoutBounds replaces
	/// it.
	/// </summary>
	private List<ExtentThumbnail> extents;

	private BackgroundWorker thumbnailWorker;

	/// <summary>
	/// Set on the UI thread and polled by the worker before and after each render. Only
	/// RebuildSavedExtents clears it, just before it restarts the worker.
	/// </summary>
	private bool cancelRequested;

	/// <summary>
	/// Written together with pendingExtent after the popup is closed. pendingExtent is already
	/// converted to the viewer's coordinate system.
	/// </summary>
	internal bool hasPendingExtent;

	internal TGIS_Extent pendingExtent;

	/// <summary>
	/// Clamp limits for the client height computed in ResizeForItemCount. RefreshLayoutBounds sets
	/// both of them.
	/// </summary>
	private int minClientHeight;

	private int maxClientHeight;

	private int layerRowHeight;

	/// <summary>
	/// Centered placeholder inside the gallery. It is visible only while the gallery has no items.
	/// </summary>
	private Label timeLabel;

	private TGIS_ViewerBmp viewerBmp;

	/// <summary>
	/// Toolbar command wired to delete the selected saved extent. UpdateCommandStates enables it,
	/// like pageCommandThree (rename), only when exactly one saved extent is selected.
	/// </summary>
	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	private NCommand editShapeCommand;

	private IContainer components = null;

	private NGalleryPanel lstSavedExtents;

	private NButton btnApply;

	private StyledToolbar barExtent;

	private NButton btnClose;

	private Label lblExtents;

	private Label lblLayers;

	private NGalleryPanel lstLayers;

	/// <summary>
	/// Localized display names, looked up on first use and then cached for the process lifetime.
	/// </summary>
	private static string initialExtentName;

	private static string secondaryExtentName;

	private static string fullExtentName;

	private static string currentExtentName;

	private static string defaultExtentName;

	/// <summary>
	/// Names a user may not give a new saved extent. AddCurrentExtent compares against them
	/// ignoring case and surrounding spaces.
	/// </summary>
	private static string[] reservedNames;

	/// <summary>
	/// Clears every cached name so the next accessor call repeats the Localizer2 lookup. It also
	/// clears reservedNames, so that array is rebuilt from the fresh names.
	/// </summary>
	public static void ResetStaticCache()
	{
		initialExtentName = null;
		secondaryExtentName = null;
		fullExtentName = null;
		currentExtentName = null;
		defaultExtentName = null;
		reservedNames = null;
	}

	/// <summary>
	/// Each name accessor caches the first non-null lookup result. A null result is looked up again
	/// on the next call.
	/// </summary>
	internal static string InitialExtentName()
	{
		if (initialExtentName == null)
		{
			initialExtentName = Localizer2.GetLocalizedString("7781");
		}
		return initialExtentName;
	}

	internal static string SecondaryExtentName()
	{
		if (secondaryExtentName == null)
		{
			secondaryExtentName = Localizer2.GetLocalizedString("6985");
		}
		return secondaryExtentName;
	}

	internal static string FullExtentName()
	{
		if (fullExtentName == null)
		{
			fullExtentName = Localizer2.GetLocalizedString("997");
		}
		return fullExtentName;
	}

	internal static string CurrentExtentName()
	{
		if (currentExtentName == null)
		{
			currentExtentName = Localizer2.GetLocalizedString("6808");
		}
		return currentExtentName;
	}

	internal static string DefaultExtentName()
	{
		if (defaultExtentName == null)
		{
			defaultExtentName = Localizer2.GetLocalizedString("1147");
		}
		return defaultExtentName;
	}

	/// <summary>
	/// Builds the five-entry array once from the individual accessors, so it picks up their cached
	/// values.
	/// </summary>
	internal static string[] ReservedNames()
	{
		if (reservedNames == null)
		{
			reservedNames = new string[5] { DefaultExtentName(), InitialExtentName(), FullExtentName(), SecondaryExtentName(), CurrentExtentName() };
		}
		return reservedNames;
	}

	static ExtentManager()
	{
		ResetStaticCache();
	}

	/// <summary>
	/// Builds the controls, adds the three toolbar commands, and fills the layer list. The list
	/// gets an initial entry (engine-dependent), a full extent, a current extent when available,
	/// and then one row per qualifying layer. The gallery of saved extents stays empty until
	/// RefreshLayoutBounds and ReloadExtents run.
	/// </summary>
	public ExtentManager(FormMain mainForm)
	{
		HelpIndex = 32;
		cancelRequested = false;
		formMain = mainForm;
		InitializeComponent();
		Title = Localizer2.GetLocalizedString("2283");
		btnApply.Text = Localizer2.GetLocalizedString("2144");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		lblExtents.Text = Localizer2.GetLocalizedString("8655");
		lblLayers.Text = Localizer2.GetLocalizedString("8656");
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		extents = new List<ExtentThumbnail>();
		FormMain.ApplyButtonTheme(this);
		btnApply.Click += btnApply_Click;
		lstSavedExtents.ItemLayout = GalleryPanelLayout.ListView;
		// Radio-button selection keeps at most one saved extent selected, which the exactly-one
		// checks elsewhere expect.
		lstSavedExtents.SelectionMode = GalleryPanelSelectionMode.RadioButton;
		lstSavedExtents.EnableElementTooltips = true;
		lstSavedExtents.UseCustomScrollbars = true;
		lstSavedExtents.VScrollVisibility = Nevron.UI.ScrollVisibility.Visible;
		lstSavedExtents.ShadowInfo.Draw = false;
		lstSavedExtents.FillInfo.FillStyle = FillStyle.Solid;
		lstSavedExtents.FillInfo.Color = mainForm.color_3;
		lstSavedExtents.ItemSize = new Nevron.GraphicsCore.NSize(150, 160);
		lstSavedExtents.ShowFocusRect = false;
		lstSavedExtents.MouseDoubleClick += lstSavedExtents_MouseDoubleClick;
		lstSavedExtents.ItemSelectionChanged += lstSavedExtents_ItemSelectionChanged;
		timeLabel = new Label
		{
			Text = Localizer2.GetLocalizedString("7782"),
			AutoSize = true,
			BackColor = Color.Transparent
		};
		lstSavedExtents.Controls.Add(timeLabel);
		// Centers the placeholder in the gallery using the designer size. RebuildSavedExtents and
		// the delete command re-center it later.
		timeLabel.Location = new Point((lstSavedExtents.Width - timeLabel.Width) / 2, (lstSavedExtents.Height - timeLabel.Height) / 2);
		timeLabel.Visible = false;
		thumbnailWorker = new BackgroundWorker
		{
			WorkerSupportsCancellation = true
		};
		thumbnailWorker.DoWork += thumbnailWorker_DoWork;
		thumbnailWorker.RunWorkerCompleted += thumbnailWorker_RunWorkerCompleted;
		editShapeCommand = new NCommand();
		editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("7785");
		editShapeCommand.Properties.TooltipHeading = false;
		editShapeCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", editShapeCommand.Properties.Text) + Localizer2.GetLocalizedString("7786");
		editShapeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
		editShapeCommand.Properties.Style = CommandStyle.Image;
		editShapeCommand.Click += editShapeCommand_Click;
		barExtent.Commands.Add(editShapeCommand);
		pageCommandThree = new NCommand();
		pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("111");
		pageCommandThree.Properties.TooltipHeading = false;
		pageCommandThree.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", pageCommandThree.Properties.Text) + Localizer2.GetLocalizedString("7783");
		pageCommandThree.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.renameProject16;
		pageCommandThree.Click += pageCommandThree_Click;
		barExtent.Commands.Add(pageCommandThree);
		pageCommandTwo = new NCommand();
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("35");
		pageCommandTwo.Properties.TooltipHeading = false;
		pageCommandTwo.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", pageCommandTwo.Properties.Text) + Localizer2.GetLocalizedString("7784");
		pageCommandTwo.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		pageCommandTwo.Click += pageCommandTwo_Click;
		barExtent.Commands.Add(pageCommandTwo);
		barExtent.BringToFront();
		barExtent.Location = new Point(ClientSize.Width - 6 - barExtent.Width, barExtent.Location.Y);
		Resize += ExtentManager_Resize;
		// Overrides the placement just above: the toolbar's right edge aligns 2 px past the
		// gallery's right edge, just under the title bar.
		barExtent.Location = new Point(lstSavedExtents.Bounds.Right - barExtent.Width + 2, TitleBarBottom + 2);
		// Bottom-aligns both headings with the toolbar and starts the lists 3 px below them. For
		// example, a toolbar bottom of 64 and a 13 px label put the labels at 51 and the lists at
		// 67.
		int top = barExtent.Bounds.Bottom - lblLayers.Height;
		lblLayers.Location = new Point(lblLayers.Location.X, top);
		lblExtents.Location = new Point(lblExtents.Location.X, top);
		top = top + lblExtents.Height + 3;
		lstLayers.Location = new Point(lstLayers.Location.X, top);
		lstSavedExtents.Location = new Point(lstSavedExtents.Location.X, top);
		lstLayers.ShowFocusRect = false;
		lstLayers.FillInfo.FillStyle = FillStyle.Solid;
		lstLayers.FillInfo.Color = mainForm.color_3;
		lstLayers.ItemSelectionChanged += lstLayers_ItemSelectionChanged;
		lstLayers.ItemClick += lstLayers_ItemClick;
		layerRowHeight = AppHelpers.ScaleVertical(22);
		TGIS_Extent extent;
		ExtentThumbnail thumbnail;
		// EPSG 0 stands in when the viewer has no coordinate system.
		int epsg = (mainForm.tgis_ViewerWnd_0.CS != null) ? mainForm.tgis_ViewerWnd_0.CS.EPSG : 0;
		// The initial-extent entry is added only when one of the two engine checks passes and
		// TryGetLayersExtent succeeds.
		if (formMain.IsSwmmEngine() || mainForm.IsEpanetEngine())
		{
			if (formMain.TryGetLayersExtent(out extent, false, true))
			{
				thumbnail = new ExtentThumbnail(extent, epsg, null)
				{
					ThumbName = ModelConstants.ToLegacyTitle(InitialExtentName(), false)
				};
				AddLayerItem(thumbnail, null, isActive: false);
			}
		}
		// The full-extent entry is added unconditionally, whatever ComputeLayersExtent left in
		// extent.
		formMain.ComputeLayersExtent(out extent, false);
		thumbnail = new ExtentThumbnail(extent, epsg, null)
		{
			ThumbName = FullExtentName()
		};
		AddLayerItem(thumbnail, null, isActive: false);
		if (formMain.GetLayersExtent(out extent))
		{
			thumbnail = new ExtentThumbnail(extent, epsg, null)
			{
				ThumbName = CurrentExtentName()
			};
			AddLayerItem(thumbnail, null, isActive: false);
		}
		bool isFirst = true;
		// Walks the viewer's layers in reverse index order. It skips internal-tagged and web tile
		// layers, and layers whose extent has zero width and zero height. A single-point layer is
		// therefore skipped, while a vertical line (YMax > YMin) is kept.
		for (int i = formMain.tgis_ViewerWnd_0.Items.Count - 1; i >= 0; i--)
		{
			TGIS_Layer layer = (TGIS_Layer)formMain.tgis_ViewerWnd_0.Items.get_Items(i);
			if (layer.TagInternal != 0 || VectorLayerExtensions.IsWebTileLayer(layer))
			{
				continue;
			}
			if (layer.Extent.XMax > layer.Extent.XMin || layer.Extent.YMax > layer.Extent.YMin)
			{
				// A layer in a different coordinate system contributes its ProjectedExtent rather
				// than its native Extent.
				if (layer.CS != mainForm.tgis_ViewerWnd_0.CS)
				{
					thumbnail = new ExtentThumbnail(layer.ProjectedExtent, epsg, null);
				}
				else
				{
					thumbnail = new ExtentThumbnail(layer.Extent, epsg, null);
				}
				thumbnail.ThumbName = mainForm.GetLayerDisplayName(layer);
				// Only the first listed layer gets isActive, which draws a divider that separates
				// the layer rows from the fixed entries above.
				if (isFirst)
				{
					AddLayerItem(thumbnail, layer, isActive: true);
					isFirst = false;
				}
				else
				{
					AddLayerItem(thumbnail, layer, isActive: false);
				}
			}
		}
		lstLayers.ItemSize = new Nevron.GraphicsCore.NSize(lstLayers.Width, layerRowHeight);
	}

	/// <summary>
	/// Runs after the worker ends and repaints the gallery so that the images the worker assigned
	/// become visible.
	/// </summary>
	private void thumbnailWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		try
		{
			lstSavedExtents.Refresh();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Adds one row to the layer list. Its label element is built here and installed into the item
	/// through AppHelpers.SetPrivateFieldValue. The row is pre-selected, before being added, when
	/// its layer is the form's current layer. The label text and Tag are filled only after the item
	/// is in the list.
	/// </summary>
	private void AddLayerItem(ExtentThumbnail savedLayer, TGIS_Layer layer, bool isActive)
	{
		NGalleryItem nGalleryItem = new NGalleryItem();
		GalleryLabelElement element = new GalleryLabelElement(lstLayers);
		element.ContentAlign = ContentAlignment.MiddleCenter;
		element.TreatAsOneEntity = false;
		element.TextAlign = ContentAlignment.MiddleLeft;
		element.Animatable = false;
		element.ShowDivider = isActive;
		AppHelpers.SetPrivateFieldValue(nGalleryItem, "lIl11l1I1", typeof(NGalleryItem), element);
		if (layer != null && layer == formMain.GetCurrentLayer())
		{
			SelectGalleryItem(lstLayers, nGalleryItem);
		}
		lstLayers.Items.Add(nGalleryItem);
		SetLayerItemLabel(savedLayer, element);
	}

	/// <summary>
	/// Marks the item selected in three places: the public Selected property, the item's private
	/// state field, and the panel's private ArrayList. Nothing checks for duplicates, so selecting
	/// the same item twice adds it to that list twice.
	/// </summary>
	internal static void SelectGalleryItem(NGalleryPanel panel, NGalleryItem item)
	{
		item.Selected = true;
		AppHelpers.SetPrivateFieldValue(item, "m_State", typeof(NGalleryItem), Nevron.UI.ItemState.Selected);
		((ArrayList)AppHelpers.GetPrivateFieldValue(panel, "lI1llIlI1", typeof(NGalleryPanel))).Add(item);
	}

	/// <summary>
	/// Truncates the label when its measured width exceeds the panel width minus 18 px. It stores
	/// the thumbnail in Tag, which ApplySelectedExtent later reads, and writes the four bounds,
	/// converted to the viewer's CS, into the tooltip.
	/// </summary>
	private void SetLayerItemLabel(ExtentThumbnail thumbnail, GalleryLabelElement element)
	{
		string label = thumbnail.ThumbName;
		Graphics graphics = Graphics.FromHwnd(Handle);
		Font font = lstLayers.Font;
		int maxWidth = lstLayers.Width - 18;
		if (graphics.MeasureString(label, font).Width > maxWidth)
		{
			label = Backstage.TruncateText(label, maxWidth, graphics, font);
		}
		element.Tag = thumbnail;
		if (thumbnail == null)
		{
			element.Text = label;
			element.TextColor = Color.Gray;
			return;
		}
		element.Text = label;
		element.TextColor = Color.Black;
		TGIS_Extent tGIS_Extent = thumbnail.GetExtentForCs(formMain.tgis_ViewerWnd_0.CS);
		element.TooltipText = string.Format(Localizer2.GetLocalizedString("7789"), thumbnail.ThumbName, tGIS_Extent.XMin, tGIS_Extent.XMax, tGIS_Extent.YMin, tGIS_Extent.YMax);
	}

	/// <summary>
	/// The minimum height fits one gallery row plus the buttons. For example, a list top of 67,
	/// item height 160 and button height 23 give 67+6+160+6+23+6 = 268. The maximum is the larger
	/// of maxHeight and the current height. The popup is then resized for the number of extents
	/// just loaded from the cache.
	/// </summary>
	internal void RefreshLayoutBounds(int maxHeight)
	{
		minClientHeight = lstSavedExtents.Location.Y + 6 + lstSavedExtents.ItemSize.Height + 6 + btnApply.Height + 6;
		if (maxHeight > ClientSize.Height)
		{
			maxClientHeight = maxHeight;
		}
		else
		{
			maxClientHeight = ClientSize.Height;
		}
		extents = ExtentThumbnailCache.GetThumbnailsForView(true);
		ResizeForItemCount(extents.Count);
	}

	/// <summary>
	/// Keeps the buttons at the bottom margin and stretches both lists down to just above them. The
	/// layer rows lose 18 px more width once their total height reaches the list height. For
	/// example, 10 rows of 22 px plus 2 is 222, which is less than 488, so rows are 4 px narrower
	/// than the list.
	/// </summary>
	private void ExtentManager_Resize(object sender, EventArgs e)
	{
		try
		{
			int buttonTop = ClientRectangle.Size.Height - LayoutHelpers.ButtonMargin - btnClose.Height;
			btnClose.Location = new Point(btnClose.Location.X, buttonTop);
			btnApply.Location = new Point(btnClose.Location.X - LayoutHelpers.ControlGap - btnApply.Width, buttonTop);
			lstSavedExtents.Height = buttonTop - LayoutHelpers.ControlGap - lstSavedExtents.Location.Y;
			lstLayers.Height = lstSavedExtents.Height;
			// buttonTop is reused here to hold the total height of all layer rows.
			buttonTop = lstLayers.Items.Count * layerRowHeight + 2;
			if (buttonTop < lstLayers.Height)
			{
				lstLayers.ItemSize = new Nevron.GraphicsCore.NSize(lstLayers.Width - 4, layerRowHeight);
			}
			else
			{
				lstLayers.ItemSize = new Nevron.GraphicsCore.NSize(lstLayers.Width - 22, layerRowHeight);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void editShapeCommand_Click(object sender, CommandEventArgs e)
	{
		AddCurrentExtent();
	}

	private void btnApply_Click(object sender, EventArgs e)
	{
		ApplySelectedExtent();
	}

	/// <summary>
	/// Selecting a saved extent clears the layer list, so at most one of the two lists holds a
	/// selection when ApplySelectedExtent runs.
	/// </summary>
	private void lstSavedExtents_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		if (lstSavedExtents.SelectedItems != null && lstSavedExtents.SelectedItems.Length != 0)
		{
			lstLayers.DeselectAll();
		}
		UpdateCommandStates();
	}

	private void lstSavedExtents_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		ApplySelectedExtent();
	}

	/// <summary>
	/// A single click on a layer row applies it at once, after clearing the saved selection so that
	/// ApplySelectedExtent falls through to the layer list.
	/// </summary>
	private void lstLayers_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		if (e.Item != null)
		{
			lstSavedExtents.DeselectAll();
			ApplySelectedExtent();
		}
	}

	private void lstLayers_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		if (lstLayers.SelectedItems != null && lstLayers.SelectedItems.Length != 0)
		{
			// A row whose label has no Tag cannot stay selected.
			if (e.Item.Label.Tag == null)
			{
				lstLayers.DeselectAll();
			}
			else
			{
				lstSavedExtents.DeselectAll();
			}
		}
	}

	/// <summary>
	/// Uses the saved gallery when exactly one item is selected there, otherwise a single selected
	/// layer row. Zero or several selections do nothing. The popup is closed before the pending
	/// extent is stored, and the extent is converted into the viewer's current coordinate system.
	/// </summary>
	private void ApplySelectedExtent()
	{
		try
		{
			ExtentThumbnail thumbnail = null;
			if (lstSavedExtents.SelectedItems != null && lstSavedExtents.SelectedItems.Length == 1)
			{
				thumbnail = (ExtentThumbnail)lstSavedExtents.SelectedItems[0].Label.Tag;
				ClosePopup();
				hasPendingExtent = true;
				pendingExtent = thumbnail.GetExtentForCs(formMain.tgis_ViewerWnd_0.CS);
			}
			else if (lstLayers.SelectedItems != null && lstLayers.SelectedItems.Length == 1)
			{
				NGalleryItem nGalleryItem = lstLayers.SelectedItems[0];
				if (nGalleryItem.Label.Tag != null && nGalleryItem.Label.Tag is ExtentThumbnail layerThumbnail)
				{
					thumbnail = layerThumbnail;
				}
				if (thumbnail != null)
				{
					ClosePopup();
					hasPendingExtent = true;
					pendingExtent = thumbnail.GetExtentForCs(formMain.tgis_ViewerWnd_0.CS);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Waits for the worker with no time limit. Messages are pumped while waiting because the
	/// worker blocks in Control.Invoke until the UI thread runs its delegate; sleeping alone would
	/// leave both threads waiting on each other.
	/// </summary>
	internal void CancelBackgroundWork()
	{
		cancelRequested = true;
		thumbnailWorker.CancelAsync();
		if (viewerBmp != null)
		{
			viewerBmp.Interrupt();
		}
		while (thumbnailWorker.IsBusy)
		{
			Thread.Sleep(100);
			Application.DoEvents();
		}
	}

	/// <summary>
	/// Rebuilds the gallery and then leaves no saved extent selected: all but one are deselected,
	/// and the remaining one is cleared.
	/// </summary>
	internal void ReloadExtents()
	{
		try
		{
			RebuildSavedExtents();
			lstSavedExtents.Focus();
			lstSavedExtents.DeselectAllButOne(null);
			if (lstSavedExtents.SelectedItems != null && lstSavedExtents.SelectedItems.Length == 1)
			{
				lstSavedExtents.SelectedItems[0].Selected = false;
			}
			UpdateCommandStates();
			Refresh();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Runs on the worker thread, so every viewer access goes through Invoke. TakeSnapshot covers
	/// the viewer with a picture of itself and shrinks it to 128x128. RenderExtentAt then prints
	/// each extent into the shared bitmap, and RestoreViewer in finally puts the viewer back even
	/// after an exception.
	/// </summary>
	private void thumbnailWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		ThumbnailCapture capture = new ThumbnailCapture();
		capture.owner = this;
		capture.parentControl = formMain.tgis_ViewerWnd_0.Parent;
		capture.snapshotBox = null;
		capture.viewer = formMain.tgis_ViewerWnd_0;
		capture.originalDock = capture.viewer.Dock;
		capture.originalBounds = capture.viewer.Bounds;
		capture.originalExtent = capture.viewer.VisibleExtent;
		capture.captureBounds = new Rectangle(0, 0, ThumbnailWidth, ThumbnailHeight);
		capture.viewer.Invoke(new Action(capture.TakeSnapshot));
		// Replaces the full-size snapshot bitmap with a thumbnail-sized render target that every
		// item reuses.
		capture.bitmap = new TGIS_Bitmap(ThumbnailWidth, ThumbnailHeight);
		try
		{
			ThumbnailTask task = new ThumbnailTask();
			task.capture = capture;
			// The index lives on the task object so that the delegate passed to Invoke reads the
			// current item. This works because Invoke returns only after the delegate has run.
			for (task.itemIndex = 0; task.itemIndex < extents.Count; task.itemIndex++)
			{
				int i = task.itemIndex;
				if (IsDisposed || cancelRequested)
				{
					break;
				}
				if (extents[i] == null)
				{
					continue;
				}
				// A missing or disposed gallery item stops the whole run, not just the current
				// item.
				if (extents[i].GalleryItem == null || extents[i].GalleryItem.IsDisposed)
				{
					break;
				}
				capture.viewer.Invoke(new Action(task.RenderExtentAt));
				if (!(capture.bitmap.NativeBitmap is Bitmap bitmap))
				{
					continue;
				}
				// The shared bitmap is overwritten on the next item, so each thumbnail keeps its
				// own clone.
				capture.capturedImage = bitmap.Clone() as Image;
				// Cancellation and disposal are checked again because they can happen while the
				// render is in progress.
				if (IsDisposed || cancelRequested)
				{
					break;
				}
				if (extents[i] == null || extents[i].GalleryItem == null || extents[i].GalleryItem.IsDisposed)
				{
					break;
				}
				// SetImage is called only for an item that had no image yet, while the image field
				// and the gallery label always take the newest capture.
				if (extents[i].image == null)
				{
					extents[i].SetImage(capture.capturedImage);
				}
				extents[i].image = capture.capturedImage;
				extents[i].GalleryItem.Label.Image = capture.capturedImage;
			}
		}
		catch (Exception ex)
		{
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			Console.Write(ex);
		}
		finally
		{
			capture.viewer.Invoke(new Action(capture.RestoreViewer));
		}
	}

	/// <summary>
	/// Renders one thumbnail synchronously on the calling thread by undocking the viewer and
	/// printing the extent fitted to 128x128. The viewer's visible extent and dock are restored in
	/// finally. It returns an empty 128x128 bitmap when the thumbnail is null, no native bitmap is
	/// produced, or rendering throws.
	/// </summary>
	private Image RenderThumbnail(ExtentThumbnail thumbnail)
	{
		TGIS_Bitmap tGIS_Bitmap = new TGIS_Bitmap(ThumbnailWidth, ThumbnailHeight);
		TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
		TGIS_Extent visibleExtent = viewer.VisibleExtent;
		DockStyle dock = viewer.Dock;
		try
		{
			if (thumbnail != null)
			{
				Rectangle rectangle = new Rectangle(0, 0, tGIS_Bitmap.Width, tGIS_Bitmap.Height);
				viewer.Dock = DockStyle.None;
				viewer.Size = rectangle.Size;
				viewer.VisibleExtent = AppContext.MainForm.FitExtentToAspect(thumbnail.GetExtentForCs(viewer.CS), rectangle);
				viewer.PrintBmp(ref tGIS_Bitmap);
				if (tGIS_Bitmap.NativeBitmap is Bitmap result)
				{
					return result;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			viewer.VisibleExtent = visibleExtent;
			viewer.Dock = dock;
		}
		return new Bitmap(ThumbnailWidth, ThumbnailHeight);
	}

	/// <summary>
	/// Tries the localized prefix followed by 1, 2, 3 and so on, returning the first candidate that
	/// matches no saved name ignoring case and spacing. For example, with "P 1" and "P 2" already
	/// saved, the result is "P 3".
	/// </summary>
	private string GetUniqueExtentName()
	{
		string prefix = Localizer2.GetLocalizedString("84");
		int number = 1;
		string candidate = prefix + " " + number;
		while (true)
		{
			int i;
			for (i = 0; i < extents.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(extents[i].ThumbName, candidate); i++)
			{
			}
			if (i >= extents.Count)
			{
				break;
			}
			number++;
			candidate = prefix + " " + number;
		}
		return candidate;
	}

	/// <summary>
	/// Asks for a name and re-prompts after rejecting a reserved name, but stops on invalid
	/// file-name characters. It stores the visible extent, renders its thumbnail synchronously, and
	/// appends it to the cache, the extents list and the gallery. The cache is loaded before the
	/// add and saved after it, so the stored list is extended rather than replaced.
	/// </summary>
	private void AddCurrentExtent()
	{
		try
		{
			FormInput formInput = new FormInput(formMain, Title, Localizer2.GetLocalizedString("7787"))
			{
				bool_1 = true,
				Owner = formMain,
				string_0 = GetUniqueExtentName()
			};
			if (formInput.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			formInput.Dispose();
			string name = formInput.string_0;
			for (int i = 0; i < ReservedNames().Length; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(name, ReservedNames()[i]))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7788"), name), MessageBoxIcon.Hand);
					AddCurrentExtent();
					return;
				}
			}
			if (AppHelpers.HasInvalidFileNameChars(name))
			{
				FormMessage.ShowTextWithIcon(string.Format(KeyStore.ThirdKey, name), MessageBoxIcon.Hand);
				return;
			}
			int epsg = ((formMain.tgis_ViewerWnd_0.CS != null) ? formMain.tgis_ViewerWnd_0.CS.EPSG : 0);
			TGIS_Extent extent = formMain.tgis_ViewerWnd_0.VisibleExtent;
			// When the viewer CS can convert to the form's shared coordinate system, the extent is
			// stored in that system and tagged with EPSG 4326 instead of the viewer's code.
			if (formMain.tgis_ViewerWnd_0.CS.CanConvertEx(FormMain.tgis_CSCoordinateSystem_0))
			{
				extent = formMain.tgis_ViewerWnd_0.CS.ExtentToCS(FormMain.tgis_CSCoordinateSystem_0, extent);
				epsg = 4326;
			}
			ExtentThumbnailCache cache = new ExtentThumbnailCache();
			ExtentThumbnail thumbnail = new ExtentThumbnail(extent, epsg, cache);
			thumbnail.ThumbName = name;
			thumbnail.image = RenderThumbnail(thumbnail);
			cache.Load();
			cache.AddThumbnail(thumbnail);
			cache.Save();
			// Resizes for the count after the add, before the new item exists.
			ResizeForItemCount(lstSavedExtents.Items.Count + 1);
			extents.Add(thumbnail);
			AddSavedExtentItem(thumbnail);
			timeLabel.Visible = false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Builds a gallery item with the image above the text and the bounds in the tooltip. Tag
	/// points to the thumbnail, and the thumbnail's GalleryItem points back, so the worker can
	/// later replace the item's image.
	/// </summary>
	private void AddSavedExtentItem(ExtentThumbnail thumbnail)
	{
		if (thumbnail == null)
		{
			return;
		}
		NGalleryItem nGalleryItem = new NGalleryItem();
		Nevron.UI.NLabelElement label = nGalleryItem.Label;
		label.Suspend();
		label.ImageSize = new Nevron.GraphicsCore.NSize(ThumbnailWidth, ThumbnailHeight);
		label.Image = thumbnail.image;
		label.ContentAlign = ContentAlignment.MiddleCenter;
		label.TreatAsOneEntity = false;
		label.ImageAlign = ContentAlignment.TopCenter;
		label.TextAlign = ContentAlignment.BottomCenter;
		label.ImageTextRelation = Nevron.UI.ImageTextRelation.TextBelowImage;
		label.Text = thumbnail.ThumbName;
		TGIS_Extent tGIS_Extent = thumbnail.GetExtentForCs(AppContext.MainForm.tgis_ViewerWnd_0.CS);
		label.TooltipText = string.Format(Localizer2.GetLocalizedString("7789"), thumbnail.ThumbName, tGIS_Extent.XMin, tGIS_Extent.XMax, tGIS_Extent.YMin, tGIS_Extent.YMax);
		label.Tag = thumbnail;
		label.Resume(false);
		label.Animatable = false;
		thumbnail.GalleryItem = nGalleryItem;
		lstSavedExtents.Items.Add(nGalleryItem);
	}

	/// <summary>
	/// With no extents, the gallery is left as is and only the placeholder is updated. Otherwise
	/// every item is recreated, and the previous selection (matched by label text) and the vertical
	/// scroll are restored. The thumbnail worker is then restarted.
	/// </summary>
	private void RebuildSavedExtents()
	{
		try
		{
			if (extents.Count > 0)
			{
				string selectedName = null;
				if (lstSavedExtents.SelectedItems != null && lstSavedExtents.SelectedItems.Length == 1)
				{
					selectedName = lstSavedExtents.SelectedItems[0].Label.Text;
				}
				int height = lstSavedExtents.ScrollAmount.Height;
				lstSavedExtents.SuspendLayout();
				lstSavedExtents.Items.Clear();
				for (int i = 0; i < extents.Count; i++)
				{
					ExtentThumbnail savedLayer = extents[i];
					AddSavedExtentItem(savedLayer);
				}
				lstSavedExtents.ScrollAmount = new Nevron.GraphicsCore.NSize(0, height);
				lstSavedExtents.ResumeLayout();
				lstSavedExtents.Refresh();
				lstSavedExtents.Focus();
				if (!string.IsNullOrEmpty(selectedName))
				{
					int index = -1;
					for (int num = 0; num < lstSavedExtents.Items.Count; num++)
					{
						if (lstSavedExtents.Items[num].Label.Text == selectedName)
						{
							index = num;
							break;
						}
					}
					if (index >= 0)
					{
						lstSavedExtents.DeselectAllButOne(null);
						lstSavedExtents.Items[index].Selected = true;
					}
				}
				if (thumbnailWorker.IsBusy)
				{
					cancelRequested = true;
					thumbnailWorker.CancelAsync();
				}
				// Waits at most 20 × 100 ms, about 2 s, for the old run to stop. If it is still
				// busy after that, no new run is started.
				int waits = 0;
				while (thumbnailWorker.IsBusy)
				{
					Thread.Sleep(100);
					Application.DoEvents();
					waits++;
					if (waits >= 20)
					{
						break;
					}
				}
				if (!thumbnailWorker.IsBusy)
				{
					cancelRequested = false;
					thumbnailWorker.RunWorkerAsync();
				}
			}
			if (lstSavedExtents.Items.Count == 0)
			{
				timeLabel.Location = new Point((lstSavedExtents.Width - timeLabel.Width) / 2, (lstSavedExtents.Height - timeLabel.Height) / 2);
			}
			timeLabel.Visible = lstSavedExtents.Items.Count == 0;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Picks 3 columns for more than 2 items and 2 columns otherwise, adding 18 px more width above
	/// 6 items. For example, 7 items of 150×160 give a width of 472 and 3 rows, so the list is 3 ×
	/// 163 = 489 px tall. The list is never shorter than the layer rows.
	/// </summary>
	private void ResizeForItemCount(int itemCount)
	{
		int width;
		if (itemCount > 6)
		{
			width = lstSavedExtents.ItemSize.Width * 3 + 22;
		}
		else if (itemCount > 2)
		{
			width = lstSavedExtents.ItemSize.Width * 3 + 4;
		}
		else
		{
			width = lstSavedExtents.ItemSize.Width * 2 + 4;
		}
		width = Math.Max(width, lblExtents.Width + LayoutHelpers.FormMargin + barExtent.Width);
		width = Math.Max(width, lstLayers.Width);
		lstSavedExtents.Suspend();
		lstSavedExtents.Width = width;
		barExtent.Location = new Point(lstSavedExtents.Bounds.Right - barExtent.Width + 2, barExtent.Location.Y);
		btnClose.Location = new Point(lstSavedExtents.Bounds.Right - btnClose.Width, btnClose.Location.Y);
		btnApply.Location = new Point(btnClose.Location.X - LayoutHelpers.ControlGap - btnApply.Width, btnApply.Location.Y);
		int clientWidth = lstSavedExtents.Bounds.Right + LayoutHelpers.ButtonMargin;
		int columns = ((itemCount <= 2) ? 2 : 3);
		int rows = itemCount / columns;
		if (itemCount % columns > 0)
		{
			rows++;
		}
		if (rows < 1)
		{
			rows = 1;
		}
		int listHeight = rows * (lstSavedExtents.ItemSize.Height + 3);
		int layersHeight = lstLayers.Items.Count * layerRowHeight + 2;
		if (listHeight < layersHeight)
		{
			listHeight = layersHeight;
		}
		int clientHeight = lstSavedExtents.Location.Y;
		clientHeight = clientHeight + 3 + listHeight;
		clientHeight = clientHeight + LayoutHelpers.ControlGap + btnApply.Height + LayoutHelpers.ButtonMargin;
		// The maximum is applied first and the minimum last, so the minimum wins if the two limits
		// conflict.
		if (clientHeight > maxClientHeight)
		{
			clientHeight = maxClientHeight;
		}
		if (clientHeight < minClientHeight)
		{
			clientHeight = minClientHeight;
		}
		if (clientHeight != ClientSize.Height || clientWidth != ClientSize.Width)
		{
			ClientSize = new Size(clientWidth, clientHeight);
			// The hosting popup is resized as well, so the visible popup grows or shrinks with the
			// client area.
			if (popup != null)
			{
				popup.Size = new Nevron.GraphicsCore.NSize(clientWidth, clientHeight);
			}
		}
		lstSavedExtents.Resume(true);
	}

	/// <summary>
	/// Asks the worker to stop without waiting for it. It disposes and nulls every thumbnail, which
	/// the worker's null checks tolerate, then disposes this control and the worker, swallowing any
	/// exception.
	/// </summary>
	internal override void ReleasePopup()
	{
		try
		{
			cancelRequested = true;
			if (thumbnailWorker.IsBusy)
			{
				thumbnailWorker.CancelAsync();
			}
			for (int i = 0; i < extents.Count; i++)
			{
				extents[i].DisposeImage();
				extents[i] = null;
			}
			CloseViewerBmp();
			Dispose();
			thumbnailWorker.Dispose();
		}
		catch
		{
		}
	}

	private void CloseViewerBmp()
	{
		try
		{
			if (viewerBmp != null)
			{
				lock (viewerBmp)
				{
					viewerBmp.Close();
					viewerBmp = null;
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Rename and delete both need exactly one selected saved extent.
	/// </summary>
	private void UpdateCommandStates()
	{
		if (lstSavedExtents.SelectedItems != null && lstSavedExtents.SelectedItems.Length == 1)
		{
			pageCommandThree.Enabled = true;
			pageCommandTwo.Enabled = true;
		}
		else
		{
			pageCommandTwo.Enabled = false;
			pageCommandThree.Enabled = false;
		}
	}

	/// <summary>
	/// Renames the selected saved extent: the gallery label, the cache entry and ThumbName are all
	/// updated, but only when the new name differs ignoring case and spacing.
	/// </summary>
	private void pageCommandThree_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (lstSavedExtents.SelectedItems == null || lstSavedExtents.SelectedItems.Length != 1)
			{
				return;
			}
			NGalleryItem nGalleryItem = lstSavedExtents.SelectedItems[0];
			ExtentThumbnail savedLayer = (ExtentThumbnail)nGalleryItem.Label.Tag;
			string oldName = nGalleryItem.Label.Text;
			if (PromptForExtentName(out var newName, oldName, Localizer2.GetLocalizedString("7790"), Localizer2.GetLocalizedString("2072")))
			{
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(newName, oldName))
				{
					nGalleryItem.Label.Text = newName;
					lstSavedExtents.Update();
					lstSavedExtents.Refresh();
					ExtentThumbnailCache.SetLayerName(savedLayer, newName);
					savedLayer.ThumbName = newName;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Returns false when the dialog is cancelled, the trimmed name is empty, another saved extent
	/// already uses it, or it has invalid file-name characters. Returns true straight away when it
	/// equals the current name. newName comes back trimmed.
	/// </summary>
	private bool PromptForExtentName(out string newName, string currentName, string caption, string prompt)
	{
		newName = null;
		FormInput formInput = new FormInput(formMain, caption, prompt)
		{
			bool_1 = true,
			string_0 = currentName,
			Owner = formMain
		};
		if (formInput.ShowDialog() != DialogResult.OK)
		{
			return false;
		}
		newName = formInput.string_0.Trim();
		if (string.IsNullOrEmpty(newName))
		{
			return false;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(newName, currentName))
		{
			return true;
		}
		bool exists = false;
		for (int i = 0; i < extents.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(extents[i].ThumbName, newName))
			{
				exists = true;
				break;
			}
		}
		if (exists)
		{
			FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("7791"), newName), caption, MessageBoxIcon.Hand);
			return false;
		}
		if (AppHelpers.HasInvalidFileNameChars(newName))
		{
			FormMessage.ShowTextWithIcon(string.Format(KeyStore.ThirdKey, newName), MessageBoxIcon.Hand);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Removes the selected item and then selects the item now at the same index, or the new last
	/// one. For example, deleting index 2 of 3 selects index 1. The thumbnail is dropped from
	/// extents by index when the lists still line up, or by search otherwise, and is then removed
	/// from the cache.
	/// </summary>
	private void pageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (lstSavedExtents.SelectedItems == null || lstSavedExtents.SelectedItems.Length != 1)
			{
				return;
			}
			NGalleryItem nGalleryItem = lstSavedExtents.SelectedItems[0];
			ExtentThumbnail thumbnail = (ExtentThumbnail)nGalleryItem.Label.Tag;
			int index = nGalleryItem.Index;
			lstSavedExtents.Items.RemoveAt(index);
			timeLabel.Visible = lstSavedExtents.Items.Count == 0;
			if (timeLabel.Visible)
			{
				timeLabel.Location = new Point((lstSavedExtents.Width - timeLabel.Width) / 2, (lstSavedExtents.Height - timeLabel.Height) / 2);
				Refresh();
			}
			int selectIndex = ((index >= lstSavedExtents.Items.Count) ? (lstSavedExtents.Items.Count - 1) : index);
			if (selectIndex >= 0)
			{
				lstSavedExtents.Items[selectIndex].Selected = true;
			}
			if (index >= 0 && index < extents.Count && thumbnail == extents[index])
			{
				extents.RemoveAt(index);
			}
			else
			{
				for (int i = 0; i < extents.Count; i++)
				{
					if (thumbnail == extents[i])
					{
						extents.RemoveAt(i);
						break;
					}
				}
			}
			ExtentThumbnailCache.RemoveThumbnailFor(thumbnail);
			UpdateCommandStates();
			ResizeForItemCount(lstSavedExtents.Items.Count);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		ClosePopup();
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
	/// Designer layout. The constructor and the resize logic later move most of these positions.
	/// </summary>
	private void InitializeComponent()
	{
		lstSavedExtents = new NGalleryPanel();
		btnApply = new NButton();
		barExtent = new StyledToolbar();
		btnClose = new NButton();
		lblExtents = new Label();
		lblLayers = new Label();
		lstLayers = new NGalleryPanel();
		lstSavedExtents.BeginInit();
		lstLayers.BeginInit();
		SuspendLayout();
		lstSavedExtents.Location = new Point(180, 69);
		lstSavedExtents.Name = "lstSavedExtents";
		lstSavedExtents.ShadowInfo.Draw = false;
		lstSavedExtents.Size = new Size(305, 488);
		lstSavedExtents.TabIndex = 5;
		lstSavedExtents.Text = "nGalleryPanel1";
		btnApply.Location = new Point(329, 563);
		btnApply.Name = "btnApply";
		btnApply.Size = new Size(75, 23);
		btnApply.TabIndex = 6;
		btnApply.Text = "View";
		barExtent.BackgroundType = BackgroundType.Custom;
		barExtent.HasGripper = false;
		barExtent.Location = new Point(445, 44);
		barExtent.Name = "barExtent";
		barExtent.Size = new Size(20, 20);
		barExtent.Text = "nToolbar1";
		btnClose.DialogResult = DialogResult.Cancel;
		btnClose.Location = new Point(410, 563);
		btnClose.Name = "btnClose";
		btnClose.Size = new Size(75, 23);
		btnClose.TabIndex = 7;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		btnClose.Click += btnClose_Click;
		lblExtents.AutoSize = true;
		lblExtents.Location = new Point(177, 27);
		lblExtents.Name = "lblExtents";
		lblExtents.Size = new Size(35, 13);
		lblExtents.TabIndex = 28;
		lblExtents.Text = "label1";
		lblLayers.AutoSize = true;
		lblLayers.Location = new Point(3, 27);
		lblLayers.Name = "lblLayers";
		lblLayers.Size = new Size(35, 13);
		lblLayers.TabIndex = 29;
		lblLayers.Text = "label1";
		lstLayers.Location = new Point(6, 55);
		lstLayers.Name = "lstLayers";
		lstLayers.ShadowInfo.Draw = false;
		lstLayers.Size = new Size(168, 488);
		lstLayers.TabIndex = 30;
		lstLayers.Text = "nGalleryPanel1";
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(lstLayers);
		Controls.Add(lblLayers);
		Controls.Add(lblExtents);
		Controls.Add(btnClose);
		Controls.Add(barExtent);
		Controls.Add(btnApply);
		Controls.Add(lstSavedExtents);
		Name = "ExtentManager";
		Size = new Size(493, 596);
		Controls.SetChildIndex(lstSavedExtents, 0);
		Controls.SetChildIndex(btnApply, 0);
		Controls.SetChildIndex(barExtent, 0);
		Controls.SetChildIndex(btnClose, 0);
		Controls.SetChildIndex(lblExtents, 0);
		Controls.SetChildIndex(lblLayers, 0);
		Controls.SetChildIndex(lstLayers, 0);
		lstSavedExtents.EndInit();
		lstLayers.EndInit();
		ResumeLayout(performLayout: false);
		PerformLayout();
	}

	/// <summary>
	/// State shared between the worker loop and the delegates it runs on the UI thread. It holds
	/// the viewer's original dock, bounds and extent so they can be restored, plus the snapshot
	/// overlay.
	/// </summary>
	private sealed class ThumbnailCapture
	{
		public TGIS_Bitmap bitmap;

		public TGIS_ViewerWnd viewer;

		public Image capturedImage;

		public PictureBox snapshotBox;

		public Rectangle originalBounds;

		public Control parentControl;

		public Rectangle captureBounds;

		public ExtentManager owner;

		public DockStyle originalDock;

		public TGIS_Extent originalExtent;

		/// <summary>
		/// Prints the viewer at its current size and places that image in a picture box with the
		/// viewer's original bounds on the same parent. The viewer is then hidden and shrunk to the
		/// capture rectangle so that thumbnail renders do not show on screen.
		/// </summary>
		internal void TakeSnapshot()
		{
			bitmap = new TGIS_Bitmap(viewer.Width, viewer.Height);
			viewer.PrintBmp(ref bitmap);
			if (bitmap.NativeBitmap is Bitmap snapshot)
			{
				capturedImage = snapshot.Clone() as Image;
				snapshotBox = new PictureBox();
				snapshotBox.Bounds = originalBounds;
				parentControl.Controls.Add(snapshotBox);
				snapshotBox.BackgroundImage = capturedImage;
				snapshotBox.BackgroundImageLayout = ImageLayout.None;
			}
			viewer.Visible = false;
			viewer.Dock = DockStyle.None;
			viewer.Bounds = captureBounds;
		}

		/// <summary>
		/// Restores the viewer's bounds, dock, extent and visibility first, then removes and
		/// disposes the snapshot overlay if one was created.
		/// </summary>
		internal void RestoreViewer()
		{
			viewer.Bounds = originalBounds;
			viewer.Dock = originalDock;
			viewer.VisibleExtent = originalExtent;
			viewer.Visible = true;
			viewer.Refresh();
			if (snapshotBox != null)
			{
				parentControl.Controls.Remove(snapshotBox);
				snapshotBox.Dispose();
			}
		}
	}

	private sealed class ThumbnailTask
	{
		public int itemIndex;

		public ThumbnailCapture capture;

		/// <summary>
		/// Fits the current item's extent to the 128x128 capture rectangle and prints it into the
		/// shared bitmap, overwriting the previous item's image.
		/// </summary>
		internal void RenderExtentAt()
		{
			capture.viewer.VisibleExtent = AppContext.MainForm.FitExtentToAspect(capture.owner.extents[itemIndex].GetExtentForCs(capture.viewer.CS), capture.captureBounds);
			capture.viewer.PrintBmp(ref capture.bitmap);
		}
	}
}
