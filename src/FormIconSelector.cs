/*
 * Shows a borderless grid of icons loaded from the application's resources and reports the one the
 * user clicks. The constructor sizes the gallery from the mode and the Load handler fills it. A
 * click stores the chosen IconEntry in SelectedIcon, sets Accepted and closes the form, whose
 * FormClosed handler then closes whichever host it was given: an editor-service drop-down or an
 * NPopup. In sequence mode the grid starts with a row of five colour-palette markers, followed by
 * numbered sequence icons; in regular mode it holds 28 icon slots, each with a resize mode.
 * FindIcon rebuilds one entry from a stored key using the same key scheme and name lists, which
 * stay cached statically until ClearCaches runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Windows.Forms.Design;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;
using Nevron.UI;

public class FormIconSelector : Form
{
    /// <summary>
    /// Starts with both name caches empty, so the first lookup reads the localized strings.
    /// </summary>
    static FormIconSelector()
    {
        FormIconSelector.ClearCaches();
    }

    /// <summary>
    /// Either editorService or popup may be null; on close the editor drop-down is closed if
    /// present, otherwise the popup. sequenceMode picks the layout and content for the form's whole
    /// life.
    /// </summary>
    public FormIconSelector(IWindowsFormsEditorService editorService, Nevron.UI.WinForm.Controls.NPopup popup, IconEntry selectedIcon, bool sequenceMode)
    {
        this.popup = popup;
        this.sequenceMode = sequenceMode;
        this.SelectedIcon = selectedIcon;
        this.editorService = editorService;
        this.InitializeComponent();
        int rows;
        int columns;
        // In sequence mode there is one more layout row than the three icon rows Load builds,
        // because the five palette markers fill an extra row of five; regular mode is the 7 by 4
        // grid.
        if (sequenceMode)
        {
            rows = 4;
            columns = 5;
        }
        else
        {
            rows = 7;
            columns = 4;
        }
        this.itemSize = AppHelpers.ScaleHorizontal(48);
        this.lstIcons.ItemSize = new Nevron.GraphicsCore.NSize(this.itemSize, this.itemSize);
        // Each cell gets two extra pixels. With itemSize 48, the sequence list is 50*5 = 250 wide
        // and 50*4 = 200 high, and the regular list is 200 wide and 350 high.
        this.lstIcons.Width = (this.lstIcons.ItemSize.Width + 2) * columns;
        this.lstIcons.Height = (this.lstIcons.ItemSize.Height + 2) * rows;
        this.lstIcons.StrokeInfo.Draw = false;
        this.lstIcons.ShowFocusRect = false;
        // Replaces the designer's client size so the form fits the gallery exactly.
        this.ClientSize = this.lstIcons.Size;
        base.Load += this.FormIconSelector_Load;
    }

    private void FormIconSelector_Load(object sender, EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        string selectedKey;
        // The selected key is matched against the generated resource keys below; palette entries
        // are matched by colour instead.
        if (this.SelectedIcon != null)
        {
            selectedKey = this.SelectedIcon.IconKey;
        }
        else
        {
            selectedKey = null;
        }
        this.ControlBox = false;
        this.ShowInTaskbar = false;
        this.lstIcons.Items.Clear();
        this.lstIcons.ItemLayout = GalleryPanelLayout.WrapHorizontally;
        bool sequence = this.sequenceMode;
        System.Drawing.Image image;
        IconEntry entry;
        NGalleryItem galleryItem;
        object resource;
        System.Resources.ResourceManager resourceManager;
        int rows;
        int columns;
        string keyFormat;
        string[] names;
        // These choices must match FindIcon's, so that a key and its name index mean the same
        // thing in both.
        if (sequence)
        {
            rows = 3;
            columns = 5;
            keyFormat = "seqr{0}c{1}";
            names = FormIconSelector.GetSequenceIconNames();
        }
        else
        {
            rows = 7;
            columns = 4;
            keyFormat = "r{0}c{1}";
            names = FormIconSelector.GetRegularIconNames();
        }
        NGalleryItem selectedItem = null;
        // One marker is reused for every palette and sequence item, and its Text2 is rewritten
        // before each drawing.
        SequenceMarker marker = new SequenceMarker();
        if (this.sequenceMode)
        {
            IconPalette[] palettes = FormIconSelector.CreatePalettes();
            marker.Size = AppHelpers.ScaleDimensions(41, 41);
            marker.Location = new Point(1, 1);
            float scale = AppHelpers.baseScale * 0.4f;
            marker.SetRealSize = new FloatSize(scale, scale);
            scale = AppHelpers.scaleY * 18f;
            marker.Font = new Font(marker.Font.FontFamily, scale, marker.Font.Style);
            // All palettes share one localized name, so IconKey does not tell them apart and
            // selection relies on HasSameColors.
            for (int i = 0; i < palettes.Length; i++)
            {
                entry = new IconEntry(null);
                entry.IconKey = palettes[i].Name;
                entry.DisplayText = palettes[i].Name;
                entry.Palette = palettes[i];
                marker.Text2 = (i + 1).ToString() ?? "";
                marker.ApplyStyle(palettes[i]);
                marker.SelectedStyle = entry;
                // Fills entry.Picture with the marker showing the number i+1; that picture becomes
                // the item image.
                this.RenderMarkerImages(marker, this.itemSize);
                galleryItem = new NGalleryItem();
                // This test runs before the grid loop, so a later key match in that loop replaces
                // this choice.
                if (this.SelectedIcon != null && palettes[i].HasSameColors(this.SelectedIcon.Palette))
                {
                    selectedItem = galleryItem;
                }
                NLabelElement label = galleryItem.Label;
                label.Tag = entry;
                label.Suspend();
                label.ImageSize = new NSize(this.itemSize, this.itemSize);
                label.Image = entry.Picture;
                label.ContentAlign = ContentAlignment.MiddleCenter;
                label.TreatAsOneEntity = false;
                label.ImageAlign = ContentAlignment.MiddleCenter;
                label.Text = null;
                label.TooltipText = entry.DisplayText;
                label.Animatable = false;
                label.Resume(false);
                this.lstIcons.Items.Add(galleryItem);
            }
        }
        resourceManager = PCSWMM.Properties.Resources.ResourceManager;
        marker.FontColor = Color.Black;
        // index counts cells row by row from 0, so cell (row, column) reads
        // names[row*columns+column]. In regular mode it is also the resizeModes index: row 2,
        // column 3 (key r3c4) is 2*4+3 = 11.
        int index = -1;
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                galleryItem = new NGalleryItem();
                string key = string.Format(keyFormat, row + 1, column + 1);
                index++;
                image = null;
                // A missing resource or a failing GetObject leaves image null, and the item is
                // still added. The selected-key match is inside the try, so it is skipped when
                // GetObject throws.
                try
                {
                    resource = resourceManager.GetObject(key);
                    if (resource is System.Drawing.Image)
                    {
                        image = (System.Drawing.Image)resource;
                    }
                    if (selectedKey == key)
                    {
                        selectedItem = galleryItem;
                    }
                }
                catch
                {
                }
                entry = new IconEntry(image);
                entry.IconKey = key;
                entry.DisplayText = names[index];
                if (!sequence)
                {
                    entry.ResizeMode = FormIconSelector.resizeModes[index];
                }
                // RenderLabeledImage draws this column number onto the sequence preview, so each
                // row is numbered 1 to 5.
                marker.Text2 = (column + 1).ToString() ?? "";
                if (this.sequenceMode)
                {
                    // Returns null when the image is null or cannot be cloned, leaving the item
                    // without a picture.
                    entry.PreviewPicture = FormIconSelector.RenderLabeledImage(image, marker, false);
                }
                else
                {
                    entry.PreviewPicture = entry.Picture;
                }
                NLabelElement label2 = galleryItem.Label;
                label2.Tag = entry;
                label2.Suspend();
                label2.ImageSize = new NSize(this.itemSize, this.itemSize);
                label2.Image = entry.PreviewPicture;
                label2.ContentAlign = ContentAlignment.MiddleCenter;
                label2.TreatAsOneEntity = false;
                label2.ImageAlign = ContentAlignment.MiddleCenter;
                label2.Text = null;
                label2.TooltipText = entry.DisplayText;
                label2.Animatable = false;
                label2.Resume(false);
                this.lstIcons.Items.Add(galleryItem);
            }
        }
        // Clears every other selection before marking the matched item, if there is one.
        this.lstIcons.DeselectAllButOne(selectedItem);
        if (selectedItem != null)
        {
            selectedItem.Selected = true;
        }
        // Handlers are attached at the end of Load, after all items exist.
        this.lstIcons.ItemClick += this.lstIcons_ItemClick;
        base.FormClosed += this.FormIconSelector_FormClosed;
    }

    /// <summary>
    /// Returns null for a null or empty key, or for a key outside the chosen mode's grid; a seqr
    /// key is only found with sequence true. Otherwise it returns an entry with the resource image
    /// (null if unavailable) and the name at the same index Load uses, for example r2c1 in regular
    /// mode gets names[4]. Unlike Load, it sets no ResizeMode, Palette or PreviewPicture.
    /// </summary>
    public static IconEntry FindIcon(string iconKey, bool sequence)
    {
        IconEntry result = null;
        int index = -1;
        int rows;
        int columns;
        string keyFormat;
        string[] names;
        if (sequence)
        {
            rows = 3;
            columns = 5;
            keyFormat = "seqr{0}c{1}";
            names = FormIconSelector.GetSequenceIconNames();
        }
        else
        {
            rows = 7;
            columns = 4;
            keyFormat = "r{0}c{1}";
            names = FormIconSelector.GetRegularIconNames();
        }
        if (!string.IsNullOrEmpty(iconKey))
        {
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    string key = string.Format(keyFormat, row + 1, column + 1);
                    index++;
                    if (key == iconKey)
                    {
                        System.Resources.ResourceManager resourceManager = PCSWMM.Properties.Resources.ResourceManager;
                        System.Drawing.Image image = null;
                        try
                        {
                            object resource = resourceManager.GetObject(key);
                            if (resource is System.Drawing.Image)
                            {
                                image = (System.Drawing.Image)resource;
                            }
                        }
                        catch
                        {
                        }
                        result = new IconEntry(image);
                        result.IconKey = key;
                        result.DisplayText = names[index];
                        // The break leaves only the column loop. Later rows still run but cannot
                        // match again, because every row and column gives a different key.
                        break;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// When both hosts are set, the editor service takes precedence and only it is closed.
    /// </summary>
    private void FormIconSelector_FormClosed(object sender, FormClosedEventArgs e)
    {
        if (this.editorService != null)
        {
            this.editorService.CloseDropDown();
            return;
        }
        if (this.popup != null)
        {
            this.popup.Close();
        }
    }

    /// <summary>
    /// Items without an IconEntry tag are ignored and the form stays open. Close raises FormClosed,
    /// which closes the host.
    /// </summary>
    private void lstIcons_ItemClick(object sender, Nevron.UI.WinForm.Controls.NGalleryItemEventArgs e)
    {
        NGalleryItem item = e.Item;
        if (item != null && item.Label != null && item.Label.Tag is IconEntry)
        {
            this.Accepted = true;
            this.SelectedIcon = (IconEntry)item.Label.Tag;
            this.Close();
        }
    }

    /// <summary>
    /// Draws marker.Text2 in black over a copy of image, using a pixel font half the image height
    /// (a 48-pixel-high image gives a 24-pixel font). When useSampleNumber is true, Text2 is
    /// overwritten with 2 and stays 2 on the marker afterwards. Exceptions are caught: the result
    /// is null if cloning failed, or the copy as drawn so far if drawing failed.
    /// </summary>
    public static System.Drawing.Image RenderLabeledImage(System.Drawing.Image image, SequenceMarker marker, bool useSampleNumber)
    {
        System.Drawing.Image result = null;
        try
        {
            result = (Image)image.Clone();
            Graphics graphics = Graphics.FromImage(result);
            Font font = new Font(marker.Font.FontFamily, (float)(result.Height / 2), marker.Font.Style, GraphicsUnit.Pixel);
            RectangleF rect = new RectangleF(0f, 0f, (float)result.Width, (float)result.Height);
            if (useSampleNumber)
            {
                marker.Text2 = "2";
            }
            marker.FontColor = Color.Black;
            marker.DrawText(graphics, font, rect, false, graphics.DpiX, 1f);
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Builds five palettes by pairing the fill, border and text colour arrays by index, so the
    /// three arrays must keep the same length. Every palette gets the same localized name.
    /// </summary>
    public static IconPalette[] CreatePalettes()
    {
        string paletteName = Localizer2.GetLocalizedString("5604");
        System.Drawing.Color[] fillColors = new Color[]
        {
            System.Drawing.Color.FromArgb(255, 165, 0),
            System.Drawing.Color.FromArgb(70, 130, 180),
            System.Drawing.Color.FromArgb(205, 92, 92),
            System.Drawing.Color.FromArgb(143, 188, 139),
            System.Drawing.Color.FromArgb(255, 255, 255)
        };
        System.Drawing.Color[] borderColors = new System.Drawing.Color[]
        {
            System.Drawing.Color.FromArgb(25, 25, 112),
            System.Drawing.Color.FromArgb(0, 0, 205),
            System.Drawing.Color.FromArgb(128, 0, 0),
            System.Drawing.Color.FromArgb(0, 0, 0),
            System.Drawing.Color.FromArgb(128, 128, 128)
        };
        System.Drawing.Color[] textColors = new System.Drawing.Color[]
        {
            System.Drawing.Color.FromArgb(25, 25, 112),
            System.Drawing.Color.FromArgb(255, 255, 255),
            System.Drawing.Color.FromArgb(255, 255, 255),
            System.Drawing.Color.FromArgb(0, 0, 0),
            System.Drawing.Color.FromArgb(0, 0, 0)
        };
        IconPalette[] palettes = new IconPalette[fillColors.Length];
        for (int i = 0; i < fillColors.Length; i++)
        {
            palettes[i] = new IconPalette
            {
                Name = paletteName,
                BackColor = fillColors[i],
                BorderColor = borderColors[i],
                TextColor = textColors[i]
            };
        }
        return palettes;
    }

    /// <summary>
    /// Requires marker.SelectedStyle to be set. Creates a size-by-size 96-dpi bitmap as its
    /// Picture, draws the marker shape once, then copies it to PreviewPicture before any text is
    /// drawn. The current Text2 is drawn on Picture; then Text2 is set to 2 and drawn on the
    /// preview, so the marker keeps Text2 as 2 afterwards. Exceptions are caught and can leave
    /// either picture unset or partly drawn.
    /// </summary>
    private void RenderMarkerImages(SequenceMarker marker, int size)
    {
        try
        {
            marker.SelectedStyle.Picture = new System.Drawing.Bitmap(size, size);
            ((System.Drawing.Bitmap)marker.SelectedStyle.Picture).SetResolution(96f, 96f);
            Graphics graphics = Graphics.FromImage(marker.SelectedStyle.Picture);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            DpiScale dpiScale = new DpiScale(graphics.DpiX, graphics.DpiY);
            marker.VerticalAlign = PCSWMM.Enums.VAlign.Middle;
            marker.HorizontalAlign = HorizontalAlignment.Center;
            float width = (float)marker.Size.Width;
            float left = 1f;
            float top = 3f;
            float textOffset;
            float textHeight;
            // width is passed by ref, and the returned textOffset shifts the text bounds
            // horizontally below.
            marker.DrawTextAligned(graphics, dpiScale, left, top, ref width, out textOffset, out textHeight);
            marker.SelectedStyle.PreviewPicture = (Image)marker.SelectedStyle.Picture.Clone();
            RectangleF bounds = marker.GetBoundsFor(dpiScale);
            // Moves the text bounds by the returned offset horizontally and by the same top margin
            // of 3 used for the shape.
            bounds = new RectangleF(bounds.X + textOffset, bounds.Y + top, bounds.Width, bounds.Height);
            marker.DrawText(graphics, marker.Font, bounds, true, dpiScale.DpiX(), 1f);
            marker.Text2 = "2";
            graphics = Graphics.FromImage(marker.SelectedStyle.PreviewPicture);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            marker.DrawText(graphics, marker.Font, bounds, true, dpiScale.DpiX(), 1f);
        }
        catch
        {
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
    /// Cached after the first call. The 28 names are in row-major grid order and must stay aligned
    /// with the keys r1c1 to r7c4 and with resizeModes.
    /// </summary>
    internal static string[] GetRegularIconNames()
    {
        if (FormIconSelector.regularIconNames == null)
        {
            FormIconSelector.regularIconNames = new string[]
            {
                Localizer2.GetLocalizedString("5562"),
                Localizer2.GetLocalizedString("5563"),
                Localizer2.GetLocalizedString("5564"),
                Localizer2.GetLocalizedString("5565"),
                Localizer2.GetLocalizedString("5566"),
                Localizer2.GetLocalizedString("5567"),
                Localizer2.GetLocalizedString("5568"),
                Localizer2.GetLocalizedString("5569"),
                Localizer2.GetLocalizedString("5570"),
                Localizer2.GetLocalizedString("5571"),
                Localizer2.GetLocalizedString("5572"),
                Localizer2.GetLocalizedString("5573"),
                Localizer2.GetLocalizedString("5574"),
                Localizer2.GetLocalizedString("5575"),
                Localizer2.GetLocalizedString("5576"),
                Localizer2.GetLocalizedString("5577"),
                Localizer2.GetLocalizedString("5578"),
                Localizer2.GetLocalizedString("5579"),
                Localizer2.GetLocalizedString("5580"),
                Localizer2.GetLocalizedString("5581"),
                Localizer2.GetLocalizedString("5582"),
                Localizer2.GetLocalizedString("5583"),
                Localizer2.GetLocalizedString("182"),
                Localizer2.GetLocalizedString("5584"),
                Localizer2.GetLocalizedString("5585"),
                Localizer2.GetLocalizedString("5586"),
                Localizer2.GetLocalizedString("5587"),
                Localizer2.GetLocalizedString("5588")
            };
        }
        return FormIconSelector.regularIconNames;
    }

    /// <summary>
    /// Cached after the first call; 15 names for the 3 by 5 sequence grid, keys seqr1c1 to seqr3c5,
    /// in row-major order.
    /// </summary>
    private static string[] GetSequenceIconNames()
    {
        if (FormIconSelector.sequenceIconNames == null)
        {
            FormIconSelector.sequenceIconNames = new string[]
            {
                Localizer2.GetLocalizedString("5589"),
                Localizer2.GetLocalizedString("5590"),
                Localizer2.GetLocalizedString("5591"),
                Localizer2.GetLocalizedString("5592"),
                Localizer2.GetLocalizedString("5593"),
                Localizer2.GetLocalizedString("5594"),
                Localizer2.GetLocalizedString("5595"),
                Localizer2.GetLocalizedString("5596"),
                Localizer2.GetLocalizedString("5597"),
                Localizer2.GetLocalizedString("5598"),
                Localizer2.GetLocalizedString("5599"),
                Localizer2.GetLocalizedString("5600"),
                Localizer2.GetLocalizedString("5601"),
                Localizer2.GetLocalizedString("5602"),
                Localizer2.GetLocalizedString("5603")
            };
        }
        return FormIconSelector.sequenceIconNames;
    }

    /// <summary>
    /// Drops both caches, so the next lookup reads the localized strings again.
    /// </summary>
    public static void ClearCaches()
    {
        FormIconSelector.regularIconNames = null;
        FormIconSelector.sequenceIconNames = null;
    }

    /// <summary>
    /// The sizes set here are replaced in the constructor once the scaled item size is known.
    /// </summary>
    private void InitializeComponent()
    {
        this.lstIcons = new Nevron.UI.WinForm.Controls.NGalleryPanel();
        this.lstIcons.BeginInit();
        base.SuspendLayout();
        this.lstIcons.Location = new System.Drawing.Point(0, 0);
        this.lstIcons.Name = "lstIcons";
        this.lstIcons.ShadowInfo.Draw = false;
        this.lstIcons.Size = new System.Drawing.Size(300, 488);
        this.lstIcons.TabIndex = 0;
        this.lstIcons.Text = "nGalleryPanel1";
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(365, 602);
        base.Controls.Add(this.lstIcons);
        this.FormBorderStyle = FormBorderStyle.None;
        base.Name = "FormIconSelector";
        this.Text = "FormIconSelector";
        this.lstIcons.EndInit();
        base.ResumeLayout(false);
    }

    private IWindowsFormsEditorService editorService;

    /// <summary>
    /// Holds the initial selection passed to the constructor and, after a click, the clicked entry.
    /// </summary>
    public IconEntry SelectedIcon;

    private bool sequenceMode;

    private Nevron.UI.WinForm.Controls.NPopup popup;

    /// <summary>
    /// Set true when an item is clicked; closing the form any other way leaves it unchanged.
    /// </summary>
    public bool Accepted;

    /// <summary>
    /// Scaled edge length, in pixels, of each gallery cell and of the palette marker bitmaps.
    /// </summary>
    private int itemSize;

    private const int RegularRows = 7;

    private const int RegularColumns = 4;

    private const int SequenceRows = 3;

    private const int SequenceColumns = 5;

    private IContainer components;

    private static string[] regularIconNames;

    private static string[] sequenceIconNames;

    private NGalleryPanel lstIcons;

    /// <summary>
    /// One resize mode per regular cell, indexed row-major, so its 28 entries must stay in step
    /// with the regular name list and the 7 by 4 grid.
    /// </summary>
    private static readonly PCSWMM.Enums.TResize[] resizeModes = new PCSWMM.Enums.TResize[]
    {
        PCSWMM.Enums.TResize.UpperLeft,
        PCSWMM.Enums.TResize.UpperLeft,
        PCSWMM.Enums.TResize.All,
        PCSWMM.Enums.TResize.All,
        PCSWMM.Enums.TResize.Lower,
        PCSWMM.Enums.TResize.Lower,
        PCSWMM.Enums.TResize.Lower,
        PCSWMM.Enums.TResize.LowerLeft,
        PCSWMM.Enums.TResize.Left,
        PCSWMM.Enums.TResize.Left,
        PCSWMM.Enums.TResize.Left,
        PCSWMM.Enums.TResize.UpperLeft,
        PCSWMM.Enums.TResize.Right,
        PCSWMM.Enums.TResize.Right,
        PCSWMM.Enums.TResize.Right,
        PCSWMM.Enums.TResize.LowerRight,
        PCSWMM.Enums.TResize.Upper,
        PCSWMM.Enums.TResize.Upper,
        PCSWMM.Enums.TResize.Upper,
        PCSWMM.Enums.TResize.UpperRight,
        PCSWMM.Enums.TResize.All,
        PCSWMM.Enums.TResize.All,
        PCSWMM.Enums.TResize.All,
        PCSWMM.Enums.TResize.All,
        PCSWMM.Enums.TResize.All,
        PCSWMM.Enums.TResize.All,
        PCSWMM.Enums.TResize.LowerLeft,
        PCSWMM.Enums.TResize.All
    };
}
