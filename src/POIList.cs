/*
 * Shows a group of points of interest as a vertical strip of tiles, each a 100 by 75 thumbnail
 * above a wrapped caption, scrolled by a separate vertical scroll bar. LoadPois, AddPoi, RemovePoi
 * and the reorder commands change the group's Pois list and call BuildItems, which recreates every
 * tile. Entries with no preview image get a generic icon and are passed to a BackgroundWorker that
 * loads thumbnails through a cache. The worker and UI thread share cancelRequested and
 * pendingThumbnails: a cancelled run is restarted from RunWorkerCompleted with the queued list.
 * The scroll bar counts in two-pixel units, so its value times two is the strip's upward offset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using PCSWMM;

public class POIList : UserControl
{
    /// <summary>
    /// Tile thumbnail size in pixels; BuildItems and CreateThumbnail lay out and scale to this same
    /// 100 by 75 size.
    /// </summary>
    private const int ThumbnailWidth = 100;

    private const int ThumbnailHeight = 75;

    /// <summary>
    /// Index of the item last selected through SelectItem or a move; it can go stale when the list
    /// changes, so SyncSelectedIndex rechecks it against SelectedPoi before any reorder.
    /// </summary>
    public int SelectedIndex;

    /// <summary>
    /// Group whose Pois list is shown and edited in place; null until LoadPois, and while null
    /// AddPoi, RemovePoi, RemovePoiAt and GetPoiCount do nothing or return zero.
    /// </summary>
    private PoiLayerManager.PoiGroup group;

    private PoiEntry selectedPoi;

    /// <summary>
    /// Parallel to thumbnailBoxes and itemPanels: index i in each array belongs to Pois[i] as it
    /// stood at the last BuildItems.
    /// </summary>
    private Label[] timeLabel;

    private PictureBox[] thumbnailBoxes;

    private Panel[] itemPanels;

    /// <summary>
    /// Loads thumbnails for entries that had no preview image, off the UI thread.
    /// </summary>
    private BackgroundWorker thumbnailWorker;

    /// <summary>
    /// Polled by DoWork between entries; set before each CancelAsync and cleared before each new
    /// run.
    /// </summary>
    private bool cancelRequested;

    /// <summary>
    /// List to process once the running worker finishes; filled by BuildItems when the worker is
    /// busy and consumed by RunWorkerCompleted.
    /// </summary>
    private List<PoiEntry> pendingThumbnails;

    /// <summary>
    /// Icon fields are static, so one cached image per kind serves every instance; each getter
    /// recreates its image when IsImageValid rejects the cached one.
    /// </summary>
    private static System.Drawing.Image fileImage;

    private static System.Drawing.Image htmlImage;

    private static System.Drawing.Image textImage;

    private static System.Drawing.Image wordImage;

    private static System.Drawing.Image excelImage;

    private static System.Drawing.Image powerPointImage;

    private static System.Drawing.Image pdfImage;

    private IContainer components;

    private SplitContainer splitContainer1;

    private Nevron.UI.WinForm.Controls.NVScrollBar nscrollBar;

    private Panel pnlPOI;

    private TimedContextMenu contextMenu;

    private Nevron.UI.WinForm.Controls.NCommand optionsPopupCommand;

    private Nevron.UI.WinForm.Controls.NCommand pageCommandOne;

    private Nevron.UI.WinForm.Controls.NCommand pageCommandTwo;

    private Nevron.UI.WinForm.Controls.NCommand pageCommandThree;

    public event PoiChangedHandler PoiChanged;

    /// <summary>
    /// Raised by the SelectedPoi setter whenever the selected entry changes.
    /// </summary>
    protected virtual void OnPoiChanged(EventArgs eventArgs)
    {
        this.PoiChanged(this, eventArgs);
    }

    public event PoiDoubleClickHandler ItemDoubleClick;

    /// <summary>
    /// Raised on a double click of any tile's thumbnail or caption, passing that control's mouse
    /// arguments with this list as sender.
    /// </summary>
    protected virtual void OnItemDoubleClick(MouseEventArgs mouseEventArgs)
    {
        this.ItemDoubleClick(this, mouseEventArgs);
    }

    /// <summary>
    /// The setter raises PoiChanged only when the reference changes, so assigning the current entry
    /// again, or null when nothing is selected, raises nothing. It does not change tile
    /// highlighting; SelectItem and DeselectPoi do that.
    /// </summary>
    public PoiEntry SelectedPoi
    {
        get
        {
            return selectedPoi;
        }
        set
        {
            PoiEntry previous = selectedPoi;
            selectedPoi = value;
            if (previous != selectedPoi)
            {
                this.OnPoiChanged(new EventArgs());
            }
        }
    }

    /// <summary>
    /// Generic icon used as the placeholder while a thumbnail is pending and as the fallback of
    /// GetFileIcon.
    /// </summary>
    internal static System.Drawing.Image GetFileImage()
    {
        if (!FormOpenLayer.IsImageValid(fileImage))
        {
            fileImage = (System.Drawing.Image)global::PCSWMM.Properties.Resources.@file.Clone();
        }
        return fileImage;
    }

    /// <summary>
    /// Icon for htm and html extensions and for http paths that have no extension.
    /// </summary>
    internal static System.Drawing.Image GetHtmlImage()
    {
        if (!FormOpenLayer.IsImageValid(htmlImage))
        {
            htmlImage = (System.Drawing.Image)global::PCSWMM.Properties.Resources.html.Clone();
        }
        return htmlImage;
    }

    private static System.Drawing.Image GetTextImage()
    {
        if (!FormOpenLayer.IsImageValid(textImage))
        {
            textImage = (System.Drawing.Image)global::PCSWMM.Properties.Resources.TxtIcon.Clone();
        }
        return textImage;
    }

    private static System.Drawing.Image GetWordImage()
    {
        if (!FormOpenLayer.IsImageValid(wordImage))
        {
            wordImage = (System.Drawing.Image)global::PCSWMM.Properties.Resources.DocIcon.Clone();
        }
        return wordImage;
    }

    private static System.Drawing.Image GetExcelImage()
    {
        if (!FormOpenLayer.IsImageValid(excelImage))
        {
            excelImage = (System.Drawing.Image)global::PCSWMM.Properties.Resources.XlsIcon.Clone();
        }
        return excelImage;
    }

    private static System.Drawing.Image GetPowerPointImage()
    {
        if (!FormOpenLayer.IsImageValid(powerPointImage))
        {
            powerPointImage = (System.Drawing.Image)global::PCSWMM.Properties.Resources.PptIcon.Clone();
        }
        return powerPointImage;
    }

    private static System.Drawing.Image GetPdfImage()
    {
        if (!FormOpenLayer.IsImageValid(pdfImage))
        {
            pdfImage = (System.Drawing.Image)global::PCSWMM.Properties.Resources.PdfIcon.Clone();
        }
        return pdfImage;
    }

    /// <summary>
    /// The localized texts replace the English defaults set in InitializeComponent;
    /// contextMenu_CommandClick identifies commands by these same localized strings, so both places
    /// must use the same keys.
    /// </summary>
    public POIList()
    {
        this.InitializeComponent();
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("1639");
        this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("1397");
        this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("1398");
        this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("1640");
        this.thumbnailWorker = new BackgroundWorker();
        this.thumbnailWorker.WorkerSupportsCancellation = true;
        this.thumbnailWorker.DoWork += this.thumbnailWorker_DoWork;
        this.thumbnailWorker.RunWorkerCompleted += this.thumbnailWorker_RunWorkerCompleted;
    }

    /// <summary>
    /// One wheel notch reports a Delta of 120; with 3 scroll lines that gives -120 * 3 / 30 = -12
    /// units, which is 24 pixels. Rolling up (positive Delta) lowers the value and moves the strip
    /// down. BuildItems attaches this handler.
    /// </summary>
    private void POIList_MouseWheel(object sender, MouseEventArgs e)
    {
        int num = -e.Delta * SystemInformation.MouseWheelScrollLines / 30;
        this.nscrollBar.Value += num;
    }

    /// <summary>
    /// Amount is in scroll-bar units of two pixels each.
    /// </summary>
    public void ScrollBy(int amount)
    {
        this.nscrollBar.Value += amount;
    }

    public int GetPoiCount()
    {
        if (this.group == null)
        {
            return 0;
        }
        return this.group.Pois.Count;
    }

    /// <summary>
    /// Returns null for an index at or past the end of the list.
    /// </summary>
    public PoiEntry GetPoiAt(int index)
    {
        if (index >= this.group.Pois.Count)
        {
            return null;
        }
        return this.group.Pois[index];
    }

    /// <summary>
    /// Switching groups first stops any thumbnail run, then polls up to 21 times at 100 ms. If the
    /// worker is still busy after about 2.1 seconds the method returns with group already changed
    /// but the old tiles still shown.
    /// </summary>
    public void LoadPois(PoiLayerManager.PoiGroup poiGroup)
    {
        this.group = poiGroup;
        if (this.thumbnailWorker.IsBusy)
        {
            // Clearing the queue before cancelling keeps RunWorkerCompleted from restarting work
            // for the old group.
            this.pendingThumbnails = null;
            this.cancelRequested = true;
            this.thumbnailWorker.CancelAsync();
        }
        int num = 0;
        while (this.thumbnailWorker.IsBusy)
        {
            System.Threading.Thread.Sleep(100);
            // IsBusy only turns false once the worker's completion is dispatched on this UI
            // thread, so pumping messages here is what lets the loop end early.
            Application.DoEvents();
            num++;
            if (num > 20)
            {
                break;
            }
        }
        if (this.thumbnailWorker.IsBusy)
        {
            return;
        }
        // After the rebuild the strip returns to the top, and clearing the selection raises
        // PoiChanged only if something was selected.
        this.BuildItems();
        this.nscrollBar.Value = 0;
        this.pnlPOI.Location = new Point(0, 0);
        this.SelectedPoi = null;
    }

    public void AddPoi(PoiEntry poi)
    {
        if (this.group == null)
        {
            return;
        }
        // Every add rebuilds all tiles, which also restarts thumbnail loading for entries without
        // previews.
        this.group.AddPoi(poi);
        this.BuildItems();
    }

    public void RemovePoi(PoiEntry poi)
    {
        if (this.group == null)
        {
            return;
        }
        this.group.RemovePoi(poi);
        // Clearing the selection before the rebuild makes PoiChanged fire while the removed
        // entry's tile still exists.
        if (this.SelectedPoi == poi)
        {
            this.SelectedPoi = null;
        }
        this.BuildItems();
    }

    /// <summary>
    /// Removes straight from the Pois list; an out-of-range index is ignored, and unlike RemovePoi
    /// the selection is left as it is.
    /// </summary>
    public void RemovePoiAt(int index)
    {
        if (this.group == null)
        {
            return;
        }
        if (index < 0 || index >= this.group.Pois.Count)
        {
            return;
        }
        this.group.Pois.RemoveAt(index);
        this.BuildItems();
    }

    private void nscrollBar_ValueChanged(object sender, Nevron.UI.WinForm.Controls.ScrollBarEventArgs e)
    {
        // Each unit is two pixels: a value of 50 places the strip at y = -100. Refresh repaints at
        // once so scrolling tracks the bar.
        int num = this.nscrollBar.Value;
        num *= 2;
        this.pnlPOI.Location = new Point(0, -num);
        base.Refresh();
    }

    /// <summary>
    /// The bar is shown only when the strip is taller than the control. Example: height 374 and
    /// strip 1000 give Maximum 500 and LargeChange 374 * 500 / 1000 = 187 units.
    /// </summary>
    private void POIList_Resize(object sender, EventArgs e)
    {
        this.nscrollBar.Height = base.Height;
        if (this.nscrollBar.Height < this.pnlPOI.Height)
        {
            this.splitContainer1.Panel2Collapsed = false;
            this.nscrollBar.Maximum = this.pnlPOI.Height / 2;
            int num = this.nscrollBar.Height * this.nscrollBar.Maximum / this.pnlPOI.Height;
            this.nscrollBar.LargeChange = num;
            // Setting a different value and then the original makes the value change twice, so
            // ValueChanged runs again and repositions the strip against the new range.
            num = this.nscrollBar.Value;
            if (num == 0)
            {
                this.nscrollBar.Value = 1;
            }
            else
            {
                this.nscrollBar.Value = 0;
            }
            this.nscrollBar.Value = num;
        }
        else
        {
            this.splitContainer1.Panel2Collapsed = true;
        }
    }

    /// <summary>
    /// Highlights the tile and scrolls it into view but does not clear an earlier highlight;
    /// Item_MouseClick calls DeselectPoi first, and the move methods rebuild the tiles before
    /// calling here.
    /// </summary>
    public void SelectItem(int index)
    {
        if (index < 0 || index >= this.group.Pois.Count)
        {
            return;
        }
        this.timeLabel[index].BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Highlight;
        this.timeLabel[index].ForeColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightText;
        this.itemPanels[index].BorderStyle = BorderStyle.FixedSingle;
        this.timeLabel[index].Refresh();
        // The tile's top and bottom in visible coordinates; it is scrolled only when either edge
        // lies outside the visible height.
        int num = this.itemPanels[index].Location.Y + this.pnlPOI.Location.Y;
        int num2 = this.itemPanels[index].Location.Y + this.itemPanels[index].Height + this.pnlPOI.Location.Y;
        if (num < 0 || num2 > this.nscrollBar.Height)
        {
            // Aims to put the tile's bottom at the bottom edge. Example: top 300, height 115, view
            // 374 gives 415 - 374 = 41 pixels, value 20. If the result is negative the tile's top
            // is used instead.
            int num3 = this.itemPanels[index].Location.Y + this.itemPanels[index].Height;
            num3 -= this.nscrollBar.Height;
            if (num3 < 0)
            {
                num3 = this.itemPanels[index].Location.Y;
            }
            this.nscrollBar.Value = num3 / 2;
        }
        // SelectedIndex is set before SelectedPoi so PoiChanged handlers already see the new
        // index.
        this.SelectedIndex = index;
        this.SelectedPoi = this.group.Pois[index];
    }

    /// <summary>
    /// Finds the entry's tile by reference and restores the unselected look; the length check skips
    /// entries added to the group since the last BuildItems.
    /// </summary>
    private void DeselectPoi(PoiEntry poi)
    {
        if (this.group == null || this.group.Pois == null)
        {
            return;
        }
        for (int i = 0; i < this.group.Pois.Count; i++)
        {
            if (this.group.Pois[i] == poi)
            {
                if (i < this.timeLabel.Length)
                {
                    this.timeLabel[i].BackColor = System.Drawing.Color.White;
                    this.timeLabel[i].ForeColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.WindowText;
                    this.itemPanels[i].BorderStyle = BorderStyle.None;
                }
                break;
            }
        }
    }

    public static System.Drawing.Image CreateThumbnail(System.Drawing.Image image)
    {
        // Scales into the 100 by 75 tile without a white background.
        return POIList.ResizeImage(image, 100, 75, false);
    }

    /// <summary>
    /// Keeps the aspect ratio and only shrinks: an 80 by 60 image is returned as it is. An image
    /// that exactly fills one bound is centered on a full-size canvas, transparent unless fillWhite
    /// is set.
    /// </summary>
    public static System.Drawing.Image ResizeImage(System.Drawing.Image image, int maxWidth, int maxHeight, bool fillWhite = false)
    {
        if (image == null)
        {
            return null;
        }
        int width = image.Width;
        int height = image.Height;
        int num = maxWidth;
        int num2 = maxHeight;
        if (width > num || height > num2)
        {
            // Height the image would have at full maximum width. Example: 400 by 200 into 100 by
            // 75 gives 50, which is below 75, so the target is 100 by 50. A 400 by 300 image gives
            // 75, so the width is recomputed as 400 * 75 / 300 = 100.
            int num3 = height * num / width;
            if (num3 < num2)
            {
                num2 = num3;
            }
            else
            {
                num = width * num2 / height;
            }
            if (num != width || num2 != height)
            {
                try
                {
                    // If GetThumbnailImage throws, the original image stays and falls through to
                    // the high-quality redraw below.
                    image = image.GetThumbnailImage(num, num2, null, System.IntPtr.Zero);
                }
                catch
                {
                }
            }
        }
        if (image.Width <= maxWidth && image.Height <= maxHeight)
        {
            // Width-bound result: 100 by 50 is drawn at y = (75 - 50) / 2 = 12 on a 100 by 75
            // bitmap.
            if (image.Width == maxWidth && image.Height < maxHeight)
            {
                Bitmap bitmap = new Bitmap(maxWidth, maxHeight);
                Rectangle destRect = new Rectangle(0, (maxHeight - image.Height) / 2, image.Width, image.Height);
                Rectangle srcRect = new Rectangle(0, 0, image.Width, image.Height);
                Graphics graphics2 = System.Drawing.Graphics.FromImage(bitmap);
                if (fillWhite)
                {
                    graphics2.Clear(System.Drawing.Color.White);
                }
                graphics2.DrawImage(image, destRect, srcRect, GraphicsUnit.Pixel);
                graphics2.Dispose();
                image = bitmap;
            }
            else if (image.Height == maxHeight && image.Width < maxWidth)
            {
                Bitmap bitmap2 = new Bitmap(maxWidth, maxHeight);
                Rectangle destRect = new Rectangle((maxWidth - image.Width) / 2, 0, image.Width, image.Height);
                Rectangle srcRect = new Rectangle(0, 0, image.Width, image.Height);
                Graphics graphics2 = System.Drawing.Graphics.FromImage(bitmap2);
                if (fillWhite)
                {
                    graphics2.Clear(System.Drawing.Color.White);
                }
                graphics2.DrawImage(image, destRect, srcRect, GraphicsUnit.Pixel);
                graphics2.Dispose();
                image = bitmap2;
            }
        }
        else
        {
            // Reached only when the image still exceeds the bounds, so it is redrawn at the
            // computed size with high-quality settings.
            System.Drawing.Image image2 = new Bitmap(num, num2);
            Graphics graphics2;
            using (graphics2 = System.Drawing.Graphics.FromImage(image2))
            {
                if (fillWhite)
                {
                    graphics2.Clear(System.Drawing.Color.White);
                }
                graphics2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics2.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics2.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics2.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics2.DrawImage(image, 0, 0, image2.Width, image2.Height);
                image = image2;
            }
        }
        return image;
    }

    /// <summary>
    /// Recreates every tile from the group's current Pois order and reports progress on the main
    /// form. The padding is 5 pixels, so a tile is min(strip width - 1, 112) wide and its caption
    /// starts at y = 85. Example: font height 13 and two caption lines give a label of 13 * 2 + 5 =
    /// 31 and a tile of 75 + 15 + 31 = 121 pixels. Tiles are stacked at running y offsets.
    /// </summary>
    private void BuildItems()
    {
        int num = 10;
        List<PoiEntry> list = new List<PoiEntry>();
        int num2 = 5;
        if (this.group != null && this.group.Pois != null)
        {
            int num3 = this.group.Pois.Count;
            this.timeLabel = new Label[num3];
            this.thumbnailBoxes = new PictureBox[num3];
            this.itemPanels = new Panel[num3];
            int num4 = 0;
            // Disposing a child removes it from Controls, so walking backwards keeps the remaining
            // indexes valid.
            for (int j = this.pnlPOI.Controls.Count - 1; j >= 0; j--)
            {
                this.pnlPOI.Controls[j].Dispose();
            }
            this.pnlPOI.Controls.Clear();
            FormMain formMain_ = AppContext.MainForm;
            formMain_.SetProgressBar(Localizer2.GetLocalizedString("8079"), num3);
            int num5 = System.Math.Min(this.pnlPOI.Width - 1, 100 + 2 * num2 + 2);
            for (int i = 0; i < num3; i++)
            {
                this.timeLabel[i] = new Label();
                this.thumbnailBoxes[i] = new PictureBox();
                this.itemPanels[i] = new Panel();
                this.itemPanels[i].Controls.Add(this.thumbnailBoxes[i]);
                this.itemPanels[i].Controls.Add(this.timeLabel[i]);
                this.itemPanels[i].Location = new Point(0, num4);
                this.itemPanels[i].Width = num5;
                this.pnlPOI.Controls.Add(this.itemPanels[i]);
                this.thumbnailBoxes[i].Location = new Point(num2, num2);
                this.thumbnailBoxes[i].Size = new System.Drawing.Size(100, 75);
                this.thumbnailBoxes[i].MouseClick += new MouseEventHandler(this.Item_MouseClick);
                this.thumbnailBoxes[i].MouseDoubleClick += new MouseEventHandler(this.Item_MouseDoubleClick);
                this.thumbnailBoxes[i].BackgroundImageLayout = ImageLayout.Center;
                // The preview is first loaded synchronously; entries still without one show the
                // generic icon and are queued for the worker.
                if (this.group.Pois[i].PreviewImage == null)
                {
                    this.group.Pois[i].LoadImage();
                }
                if (this.group.Pois[i].PreviewImage == null)
                {
                    list.Add(this.group.Pois[i]);
                    this.thumbnailBoxes[i].BackgroundImage = POIList.GetFileImage();
                }
                else
                {
                    this.thumbnailBoxes[i].BackgroundImage = this.group.Pois[i].PreviewImage;
                }
                // Stores each entry's picture box on the entry itself.
                this.group.Pois[i].ThumbnailBox = this.thumbnailBoxes[i];
                int num6 = 0;
                string text = this.group.Pois[i].Name;
                // Wrapping to the 100-pixel label width returns the line count, which sets the
                // label height below.
                text = POIList.WrapText(text, 100, this.timeLabel[i].Font, ref num6);
                text = text.Trim();
                this.timeLabel[i].Text = text;
                this.timeLabel[i].TextAlign = ContentAlignment.TopCenter;
                this.timeLabel[i].ForeColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.WindowText;
                this.timeLabel[i].Location = new Point(num2, 75 + 2 * num2);
                this.timeLabel[i].MouseClick += new MouseEventHandler(this.Item_MouseClick);
                this.timeLabel[i].MouseDoubleClick += new MouseEventHandler(this.Item_MouseDoubleClick);
                this.timeLabel[i].Width = 100;
                this.timeLabel[i].Height = System.Math.Max(13, this.timeLabel[i].Font.Height) * num6 + num2;
                this.itemPanels[i].Height = 75 + 3 * num2 + this.timeLabel[i].Height;
                num4 += this.itemPanels[i].Height;
                formMain_.Step(i + 1);
            }
            formMain_.CloseBar();
            // A busy worker is cancelled and the new list queued for RunWorkerCompleted to start.
            // An idle worker starts at once, even with an empty list, in which case it only loads
            // and perhaps saves the cache.
            if (this.thumbnailWorker.IsBusy)
            {
                this.pendingThumbnails = list;
                this.cancelRequested = true;
                this.thumbnailWorker.CancelAsync();
            }
            else
            {
                this.cancelRequested = false;
                this.thumbnailWorker.RunWorkerAsync(list);
            }
            this.pnlPOI.Height = num4;
            // Removing before adding leaves exactly one wheel handler after any number of
            // rebuilds.
            this.MouseWheel -= new MouseEventHandler(this.POIList_MouseWheel);
            this.MouseWheel += new MouseEventHandler(this.POIList_MouseWheel);
            // Sets the same scroll range as POIList_Resize; the current value is left unchanged
            // here.
            if (num4 > this.nscrollBar.Height)
            {
                this.nscrollBar.Maximum = num4 / 2;
                num = this.nscrollBar.Height * this.nscrollBar.Maximum / this.pnlPOI.Height;
                this.nscrollBar.LargeChange = num;
                this.splitContainer1.Panel2Collapsed = false;
                return;
            }
            this.splitContainer1.Panel2Collapsed = true;
        }
    }

    /// <summary>
    /// Picks an icon by the lower-cased extension without its dot. Example: "report.DOCX" becomes
    /// "docx", then "doc", giving the Word icon. Unknown extensions are looked up as a resource of
    /// that name, and the generic icon is returned when nothing is found or any step throws.
    /// </summary>
    public static System.Drawing.Image GetFileIcon(string path)
    {
        System.Drawing.Image result = null;
        try
        {
            result = POIList.GetFileImage();
            if (string.IsNullOrEmpty(path))
            {
                return result;
            }
            string extension = System.IO.Path.GetExtension(path);
            extension = extension.ToLower();
            if (string.IsNullOrEmpty(extension))
            {
                if (path.StartsWith("http", true, null))
                {
                    extension = "htm";
                }
            }
            else
            {
                extension = extension.Substring(1);
            }
            // Folds aspx to asp, which is then looked up as a resource name further down.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, "aspx"))
            {
                extension = "asp";
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, "docx"))
            {
                extension = "doc";
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, "xlsx"))
            {
                extension = "xls";
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, "pptx"))
            {
                extension = "ppt";
            }
            if (extension == "txt")
            {
                return POIList.GetTextImage();
            }
            if (!(extension == "htm") && !(extension == "html"))
            {
                if (extension == "doc")
                {
                    return POIList.GetWordImage();
                }
                if (extension == "pdf")
                {
                    return POIList.GetPdfImage();
                }
                if (extension == "xls")
                {
                    return POIList.GetExcelImage();
                }
                if (extension == "ppt")
                {
                    return POIList.GetPowerPointImage();
                }
                // A resource of that name that is not a Bitmap throws on the cast and ends in the
                // catch, which returns the generic icon.
                result = (Bitmap)new ResourceManager("PCSWMM.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly()).GetObject(extension);
                if (result == null)
                {
                    result = POIList.GetFileImage();
                }
                return result;
            }
            return POIList.GetHtmlImage();
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Greedy wrap of the words from AppHelpers.SplitWords into CRLF-separated lines under maxWidth
    /// pixels. Every line written, including the last, adds one to lineCount, so even empty text
    /// gives a count of 1 and ends with a trailing CRLF that callers trim.
    /// </summary>
    internal static string WrapText(string text, int maxWidth, System.Drawing.Font font, ref int lineCount)
    {
        int wordCount = 0;
        List<string> list = new List<string>();
        string result = "";
        AppHelpers.SplitWords(text, ref list, ref wordCount);
        string line = "";
        lineCount = 0;
        for (int i = 0; i < wordCount; i++)
        {
            string word = list[i];
            int width = AppHelpers.MeasureTextWidth(word, font);
            if (width > maxWidth)
            {
                int charWidth = AppHelpers.MeasureTextWidth("a", font);
                // A word wider than a line is cut into chunks. Example: 250 pixels against 100
                // gives 3 pieces; with "a" 7 pixels wide a chunk is 14 characters, at most 2
                // chunks are written here, and the rest goes through the normal fit check below.
                int pieces = width / maxWidth;
                if (width % maxWidth != 0)
                {
                    pieces++;
                }
                // The pending line is written out first so the cut word starts on its own line.
                if (line != "")
                {
                    result += line;
                    result += "\r\n";
                    lineCount++;
                    line = "";
                }
                int charsPerLine = System.Math.Min(maxWidth / charWidth, word.Length - 1);
                for (int j = 0; j < pieces - 1; j++)
                {
                    result = result + word.Substring(0, charsPerLine) + "\r\n";
                    lineCount++;
                    if (charsPerLine < word.Length)
                    {
                        word = word.Substring(charsPerLine);
                    }
                    if (word.Length <= charsPerLine)
                    {
                        break;
                    }
                }
            }
            string candidate = line + word;
            width = AppHelpers.MeasureTextWidth(candidate, font);
            // A candidate that reaches maxWidth, not only one that exceeds it, ends the line, and
            // the word starts the next one.
            if (width >= maxWidth)
            {
                result += line;
                result += "\r\n";
                lineCount++;
                line = word;
            }
            else
            {
                line = candidate;
            }
        }
        result += line;
        result += "\r\n";
        lineCount++;
        return result;
    }

    private void Item_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        this.OnItemDoubleClick(e);
    }

    /// <summary>
    /// Clears the old highlight, finds the clicked tile by reference among the captions or
    /// thumbnails, and selects it. A right click selects first, so the menu acts on the clicked
    /// tile.
    /// </summary>
    private void Item_MouseClick(object sender, MouseEventArgs e)
    {
        if (this.SelectedPoi != null)
        {
            this.DeselectPoi(this.SelectedPoi);
        }
        Label label = sender as Label;
        if (label != null)
        {
            for (int i = 0; i < this.timeLabel.Length; i++)
            {
                if (label == this.timeLabel[i])
                {
                    this.SelectItem(i);
                    break;
                }
            }
        }
        else
        {
            PictureBox pictureBox = sender as PictureBox;
            if (pictureBox != null)
            {
                for (int j = 0; j < this.thumbnailBoxes.Length; j++)
                {
                    if (pictureBox == this.thumbnailBoxes[j])
                    {
                        this.SelectItem(j);
                        break;
                    }
                }
            }
        }
        if (e.Button == MouseButtons.Right)
        {
            // Command enabled states are refreshed before each showing because they depend on the
            // selected position.
            this.UpdateMenuCommands();
            this.contextMenu.Show(System.Windows.Forms.Cursor.Position);
        }
    }

    /// <summary>
    /// Commands are matched by their localized text, the same keys used in the constructor; nothing
    /// happens without a selection.
    /// </summary>
    private void contextMenu_CommandClick(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        if (this.SelectedPoi == null)
        {
            return;
        }
        if (e.Command.Properties.Text == Localizer2.GetLocalizedString("1639"))
        {
            this.MoveToTop();
            return;
        }
        if (e.Command.Properties.Text == Localizer2.GetLocalizedString("1397"))
        {
            this.MoveUp();
            return;
        }
        if (e.Command.Properties.Text == Localizer2.GetLocalizedString("1398"))
        {
            this.MoveDown();
            return;
        }
        if (e.Command.Properties.Text == Localizer2.GetLocalizedString("1640"))
        {
            this.MoveToBottom();
            return;
        }
    }

    private void UpdateMenuCommands()
    {
        // Move Down and Move Bottom need an entry after the selection, and Move Top and Move Up
        // need one before it. With no selection all four are disabled.
        bool flag = this.SelectedIndex < this.group.Pois.Count - 1;
        bool flag2 = this.SelectedIndex > 0;
        if (this.SelectedPoi == null)
        {
            flag2 = false;
            flag = false;
        }
        this.pageCommandThree.Enabled = flag;
        this.pageCommandTwo.Enabled = flag;
        this.optionsPopupCommand.Enabled = flag2;
        this.pageCommandOne.Enabled = flag2;
    }

    /// <summary>
    /// Returns false with no selection or fewer than two entries. Otherwise a stale SelectedIndex
    /// is corrected by searching for SelectedPoi by reference, and the result says whether the
    /// index now points at it.
    /// </summary>
    private bool SyncSelectedIndex()
    {
        if (this.SelectedPoi == null || this.group.Pois.Count < 2)
        {
            return false;
        }
        if (this.SelectedIndex < 0 || this.SelectedIndex >= this.group.Pois.Count || this.SelectedPoi != this.group.Pois[this.SelectedIndex])
        {
            for (int i = 0; i < this.group.Pois.Count; i++)
            {
                if (this.SelectedPoi == this.group.Pois[i])
                {
                    this.SelectedIndex = i;
                    break;
                }
            }
        }
        return this.SelectedPoi == this.group.Pois[this.SelectedIndex];
    }

    /// <summary>
    /// Shifts the entries before the selection down one place. Example: [A, B, C, D] with C
    /// selected becomes [C, A, B, D]. The tiles are then rebuilt and index 0 reselected.
    /// </summary>
    private void MoveToTop()
    {
        if (!this.SyncSelectedIndex())
        {
            return;
        }
        if (this.SelectedIndex == 0)
        {
            return;
        }
        PoiEntry tPOI = this.SelectedPoi;
        for (int i = this.SelectedIndex; i > 0; i--)
        {
            this.group.Pois[i] = this.group.Pois[i - 1];
        }
        this.group.Pois[0] = tPOI;
        this.SelectedIndex = 0;
        this.BuildItems();
        this.SelectItem(0);
    }

    /// <summary>
    /// Swaps the selection with the entry before it, then rebuilds and reselects at the new index.
    /// </summary>
    private void MoveUp()
    {
        if (!this.SyncSelectedIndex())
        {
            return;
        }
        if (this.SelectedIndex == 0)
        {
            return;
        }
        PoiEntry tPOI = this.SelectedPoi;
        this.group.Pois[this.SelectedIndex] = this.group.Pois[this.SelectedIndex - 1];
        this.group.Pois[this.SelectedIndex - 1] = tPOI;
        this.SelectedIndex--;
        this.BuildItems();
        this.SelectItem(this.SelectedIndex);
    }

    /// <summary>
    /// Swaps the selection with the entry after it; the menu disables this command when the last
    /// entry is selected.
    /// </summary>
    private void MoveDown()
    {
        if (!this.SyncSelectedIndex())
        {
            return;
        }
        if (this.SelectedIndex >= this.group.Pois.Count)
        {
            return;
        }
        PoiEntry tPOI = this.SelectedPoi;
        this.group.Pois[this.SelectedIndex] = this.group.Pois[this.SelectedIndex + 1];
        this.group.Pois[this.SelectedIndex + 1] = tPOI;
        this.SelectedIndex++;
        this.BuildItems();
        this.SelectItem(this.SelectedIndex);
    }

    /// <summary>
    /// Shifts the entries after the selection up one place. Example: [A, B, C, D] with B selected
    /// becomes [A, C, D, B].
    /// </summary>
    private void MoveToBottom()
    {
        if (!this.SyncSelectedIndex())
        {
            return;
        }
        if (this.SelectedIndex >= this.group.Pois.Count)
        {
            return;
        }
        PoiEntry tPOI = this.SelectedPoi;
        for (int i = this.SelectedIndex; i < this.group.Pois.Count - 1; i++)
        {
            this.group.Pois[i] = this.group.Pois[i + 1];
        }
        this.group.Pois[this.group.Pois.Count - 1] = tPOI;
        this.SelectedIndex = this.group.Pois.Count - 1;
        this.BuildItems();
        this.SelectItem(this.SelectedIndex);
    }

    /// <summary>
    /// Runs on the worker thread. The cache is loaded once, each entry's thumbnail is loaded from
    /// it, and cancelRequested is checked between entries. The cache is saved when dirty even after
    /// a cancel, and any exception is written to the console and swallowed, so every run completes
    /// normally.
    /// </summary>
    private void thumbnailWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        List<PoiEntry> list = e.Argument as List<PoiEntry>;
        try
        {
            ThumbnailCache cache = ThumbnailCache.CreatePoiCache();
            cache.Load();
            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (this.cancelRequested)
                    {
                        break;
                    }
                    list[i].LoadThumbnail(cache);
                }
            }
            if (cache.IsDirty())
            {
                cache.Save();
            }
        }
        catch (System.Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Runs on the UI thread once a run ends; a list queued by BuildItems during the run is started
    /// here with the cancel flag cleared first.
    /// </summary>
    private void thumbnailWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        List<PoiEntry> pending = this.pendingThumbnails;
        this.pendingThumbnails = null;
        if (pending != null)
        {
            this.cancelRequested = false;
            this.thumbnailWorker.RunWorkerAsync(pending);
        }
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
    /// Puts the tile strip in the fixed left panel of a split container and the scroll bar in the
    /// right panel, whose collapse state shows or hides the bar.
    /// </summary>
    private void InitializeComponent()
    {
        this.splitContainer1 = new SplitContainer();
        this.pnlPOI = new Panel();
        this.nscrollBar = new Nevron.UI.WinForm.Controls.NVScrollBar();
        this.contextMenu = new TimedContextMenu();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
        this.pageCommandTwo = new Nevron.UI.WinForm.Controls.NCommand();
        this.pageCommandThree = new Nevron.UI.WinForm.Controls.NCommand();
        this.splitContainer1.Panel1.SuspendLayout();
        this.splitContainer1.Panel2.SuspendLayout();
        this.splitContainer1.SuspendLayout();
        base.SuspendLayout();
        this.splitContainer1.Dock = DockStyle.Fill;
        this.splitContainer1.FixedPanel = FixedPanel.Panel1;
        this.splitContainer1.Location = new Point(2, 0);
        this.splitContainer1.Margin = new Padding(0);
        this.splitContainer1.Name = "splitContainer1";
        this.splitContainer1.Panel1.Controls.Add(this.pnlPOI);
        this.splitContainer1.Panel2.Controls.Add(this.nscrollBar);
        this.splitContainer1.Panel2MinSize = 9;
        this.splitContainer1.Size = new Size(131, 374);
        this.splitContainer1.SplitterDistance = 112;
        this.splitContainer1.SplitterWidth = 1;
        this.splitContainer1.TabIndex = 0;
        this.pnlPOI.Location = new Point(0, 0);
        this.pnlPOI.Name = "pnlPOI";
        this.pnlPOI.Size = new Size(110, 500);
        this.pnlPOI.TabIndex = 0;
        this.nscrollBar.Font = new Font("Microsoft Sans Serif", 5.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.nscrollBar.LargeChange = 1;
        this.nscrollBar.Location = new Point(0, 0);
        this.nscrollBar.Maximum = 10;
        this.nscrollBar.Name = "nscrollBar";
        this.nscrollBar.Size = new Size(17, 374);
        this.nscrollBar.TabIndex = 0;
        this.nscrollBar.ValueChanged += new Nevron.UI.WinForm.Controls.ScrollBarEventHandler(this.nscrollBar_ValueChanged);
        this.contextMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[]
        {
            this.optionsPopupCommand,
            this.pageCommandOne,
            this.pageCommandTwo,
            this.pageCommandThree
        });
        this.contextMenu.MenuOptions.ColumnOnLeft = false;
        this.contextMenu.MenuOptions.ImageSpace = false;
        this.contextMenu.CommandClick += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.contextMenu_CommandClick);
        this.optionsPopupCommand.Properties.ImageInfo.Image = null;
        this.optionsPopupCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Text;
        this.optionsPopupCommand.Properties.Text = "Move Top";
        this.pageCommandOne.Properties.BeginGroup = true;
        this.pageCommandOne.Properties.ImageInfo.Image = null;
        this.pageCommandOne.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Text;
        this.pageCommandOne.Properties.Text = "Move Up";
        this.pageCommandTwo.Properties.ImageInfo.Image = null;
        this.pageCommandTwo.Properties.Text = "Move Down";
        this.pageCommandThree.Properties.BeginGroup = true;
        this.pageCommandThree.Properties.ImageInfo.Image = null;
        this.pageCommandThree.Properties.Text = "Move Bottom";
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.splitContainer1);
        base.Name = "POIList";
        base.Padding = new Padding(2, 0, 2, 0);
        base.Size = new Size(135, 374);
        base.Resize += new EventHandler(this.POIList_Resize);
        this.splitContainer1.Panel1.ResumeLayout(false);
        this.splitContainer1.Panel2.ResumeLayout(false);
        this.splitContainer1.ResumeLayout(false);
        base.ResumeLayout(false);
    }

    /// <summary>
    /// Handler type for PoiChanged.
    /// </summary>
    public delegate void PoiChangedHandler(object sender, EventArgs e);

    /// <summary>
    /// Handler type for ItemDoubleClick, carrying the clicked control's mouse arguments.
    /// </summary>
    public delegate void PoiDoubleClickHandler(object sender, MouseEventArgs e);
}
