/*
 * Shows a popup gallery of color ramps, each drawn as a horizontal gradient preview, and keeps
 * that gallery in step with an XML file in the application data folder. Ramps are read and written
 * as SVG linearGradient and stop elements, and the same format is used for file import and for
 * clipboard copy and paste. Every change to the gallery (add, import, paste, delete, drag to
 * reorder) rewrites the whole file through SaveRamps, which takes each ramp back from its gallery
 * item's label Tag. Apply stores the chosen ramp in selectedRamp and sets applyRequested before
 * closing, while Close clears applyRequested. HookKeyDown needs a Parent, so it must be called
 * after the popup is hosted.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

public class ColorRampManager : MyPopup
{
    /// <summary>
    /// Height of each preview bitmap: the row height minus one control gap, so ramps do not touch
    /// between rows.
    /// </summary>
    private int rampImageHeight;

    /// <summary>
    /// Row height of a gallery item, at least 28 pixels. Used for both item sizing and the height
    /// math in UpdateLayout and ResizeItems.
    /// </summary>
    private int itemHeight;

    private StyledToolbar toolbar;

    private NCommand addCommand;

    private NCommand openCommand;

    private NCommand copyCommand;

    private NCommand pasteCommand;

    private NCommand deleteCommand;

    private NGalleryPanel galleryPanel;

    /// <summary>
    /// Read after the popup closes. It is true only when a ramp was applied by double-click or
    /// Apply, and false after Close.
    /// </summary>
    internal bool applyRequested;

    /// <summary>
    /// Serves two ways. addCommand_Click adds whatever ramp this holds to the gallery, and
    /// ApplyItem overwrites it with the applied ramp.
    /// </summary>
    internal ColorRamp2 selectedRamp;

    /// <summary>
    /// Full path of the ramp XML file, built in LoadRamps. SaveRamps and OfferDefaultRamps depend
    /// on it, so LoadRamps must run before either.
    /// </summary>
    private string rampFilePath;

    public NTooltipInfo tooltipInfo;

    /// <summary>
    /// Upper bound for the popup height passed in by the caller. UpdateLayout clamps to it, and the
    /// gallery scrolls beyond it.
    /// </summary>
    private int maxHeight;

    private System.ComponentModel.IContainer components;

    private NButton btnClose;

    private NButton btnApply;

    private System.Windows.Forms.LinkLabel lblMore;

    
    /// <summary>
    /// The order of calls matters here. InitializeComponent_1 creates the buttons that
    /// CreateGalleryPanel measures against. CreateToolbar must come before CreateGalleryPanel,
    /// which places the gallery under the toolbar, and before OnPopupShown, which fills the command
    /// tooltips. LoadRamps needs the gallery to exist, and UpdateLayout runs once Width is final.
    /// </summary>
    public ColorRampManager(NPopup parentPopup, int width, int heightLimit)
    {
        HelpIndex = 31;
        maxHeight = heightLimit;
        popup = parentPopup;
        applyRequested = false;
        tooltipInfo = new NTooltipInfo();
        tooltipInfo.InitialDelay = 200;
        InitializeComponent_1();
        // Example: with a button height of 23, itemHeight stays 28, and rampImageHeight is 28
        // minus the control gap.
        itemHeight = Math.Max(28, LayoutHelpers.ButtonHeight);
        rampImageHeight = itemHeight - LayoutHelpers.ControlGap;
        CreateToolbar();
        CreateGalleryPanel(width);
        OnPopupShown();
        lblMore.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(lblMore_LinkClicked);
        lblMore.MouseEnter += new System.EventHandler(lblMore_MouseEnter);
        FormMain.ApplyButtonTheme(this);
        btnClose.Click += new System.EventHandler(btnClose_Click);
        btnApply.Click += new System.EventHandler(btnApply_Click);
        galleryPanel.ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(galleryPanel_ItemSelectionChanged);
        galleryPanel.MouseDoubleClick += new MouseEventHandler(galleryPanel_MouseDoubleClick);
        LoadRamps();
        Width = width;
        UpdateLayout();
        NUIManager.ApplyPalette(this);
        // Palette application can change colors, so the gallery fill and the popup background are
        // reset to the palette's control color afterwards.
        galleryPanel.FillInfo.Color = (BackColor = NUIManager.Palette.Control);
        base.Load += new System.EventHandler(ColorRampManager_Load);
    }

    private void CreateGalleryPanel(int width)
    {
        // The drag-enabled panel reports reordering through the ItemMoved handler, which saves the
        // new order to disk.
        GalleryDragPanel dragPanel = new GalleryDragPanel();
        dragPanel.AddItemMovedHandler(GalleryPanel_ItemMoved);
        galleryPanel = dragPanel;
        galleryPanel.ItemLayout = GalleryPanelLayout.List;
        galleryPanel.FillInfo.Draw = false;
        galleryPanel.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
        galleryPanel.ShadowInfo.Draw = false;
        galleryPanel.ShowFocusRect = false;
        galleryPanel.StrokeInfo.Draw = true;
        // Several items can be selected at once, and copy and delete act on all of them.
        galleryPanel.SelectionMode = GalleryPanelSelectionMode.MultipleControl;
        galleryPanel.FillInfo.Color = Color.White;
        galleryPanel.BackColor = AppContext.MainForm.color_3;
        // The size set here is provisional. UpdateLayout recomputes width and height from the
        // button positions once the real height is known.
        galleryPanel.Size = new Size(width - 9 - galleryPanel.Location.X,
            btnClose.Location.Y - 7 - galleryPanel.Location.Y);
        galleryPanel.Location = new Point(LayoutHelpers.ControlGap, toolbar.Bounds.Bottom + 2);
        Controls.Add(galleryPanel);
    }

    /// <summary>
    /// Fills all user-visible text from localized strings. The open and paste tooltips get an extra
    /// shared paragraph, the same text for both.
    /// </summary>
    protected override void OnPopupShown()
    {
        string text = Localizer2.GetLocalizedString("8566");
        addCommand.Properties.TooltipHeading = false;
        addCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("37")) + Localizer2.GetLocalizedString("8567");
        openCommand.Properties.TooltipHeading = false;
        openCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("218")) + Localizer2.GetLocalizedString("8568") + "<br/><br/>" + text;
        copyCommand.Properties.TooltipHeading = false;
        copyCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("451")) + Localizer2.GetLocalizedString("8569");
        pasteCommand.Properties.TooltipHeading = false;
        pasteCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("993")) + Localizer2.GetLocalizedString("8570") + "<br/><br/>" + text;
        deleteCommand.Properties.TooltipHeading = false;
        deleteCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("244")) + Localizer2.GetLocalizedString("8571");
        tooltipInfo.ContentText = Localizer2.GetLocalizedString("8572");
        btnClose.Text = Localizer2.GetLocalizedString("199");
        btnApply.Text = Localizer2.GetLocalizedString("1285");
        lblMore.Text = Localizer2.GetLocalizedString("8573") + "...";
        Title = Localizer2.GetLocalizedString("9580");
    }

    private void CreateToolbar()
    {
        toolbar = new StyledToolbar();
        addCommand = new NCommand();
        addCommand.Properties.ImageInfo.Image = Resources._16_addShape;
        addCommand.Click += new CommandEventHandler(addCommand_Click);
        toolbar.Commands.Add(addCommand);
        openCommand = new NCommand();
        openCommand.Properties.ImageInfo.Image = Resources._16_openProject;
        openCommand.Click += new CommandEventHandler(openCommand_Click);
        toolbar.Commands.Add(openCommand);
        copyCommand = new NCommand();
        copyCommand.Properties.ImageInfo.Image = Resources._16_copy;
        copyCommand.Click += new CommandEventHandler(copyCommand_Click);
        toolbar.Commands.Add(copyCommand);
        pasteCommand = new NCommand();
        pasteCommand.Properties.ImageInfo.Image = Resources._16_paste;
        pasteCommand.Click += new CommandEventHandler(pasteCommand_Click);
        toolbar.Commands.Add(pasteCommand);
        deleteCommand = new NCommand();
        deleteCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
        deleteCommand.Click += new CommandEventHandler(deleteCommand_Click);
        toolbar.Commands.Add(deleteCommand);
        Controls.Add(toolbar);
        // Placed just below the title bar. UpdateLayout later moves it horizontally so it ends at
        // the gallery's right edge.
        toolbar.Location = new Point(0, TitleBarBottom + 2);
    }

    /// <summary>
    /// Sizes the popup to fit the items, then repositions the buttons, the link and the gallery.
    /// Example: 10 items give 10 × 28 + 5 = 285. With no items, 5 is raised to the 168 minimum. The
    /// toolbar offset, gap, button height and margin are then added, and the result is capped at
    /// maxHeight.
    /// </summary>
    private void UpdateLayout()
    {
        int galleryHeight = galleryPanel.Items.Count * itemHeight + 5;
        if (galleryHeight < 168)
        {
            galleryHeight = 168;
        }
        galleryHeight = galleryHeight + galleryPanel.Location.Y + LayoutHelpers.ControlGap + btnClose.Height + LayoutHelpers.FormMargin;
        if (galleryHeight > maxHeight)
        {
            galleryHeight = maxHeight;
        }
        // Controls are repositioned only when the height actually changes. With an unchanged
        // height, item widths and button positions stay as they are.
        if (galleryHeight != Height)
        {
            Height = galleryHeight;
            LayoutHelpers.PositionButtonCorner(btnClose, this);
            int x = btnClose.Location.X - LayoutHelpers.ControlGap - btnApply.Width;
            btnApply.Location = new Point(x, btnClose.Location.Y);
            lblMore.Location = new Point(lblMore.Location.X, btnClose.Location.Y + (btnClose.Height - lblMore.Height) / 2);
            if (Parent != null)
            {
                // The hosting parent is resized too, so the popup container matches this control.
                Parent.Height = galleryHeight;
            }           
            galleryPanel.Width = btnClose.Bounds.Right - galleryPanel.Location.X;
            galleryPanel.Height = btnClose.Location.Y - LayoutHelpers.ControlGap - galleryPanel.Location.Y;
            // Item widths are recomputed after the gallery height changes, because the scrollbar
            // allowance in ResizeItems depends on that height.
            ResizeItems();
            toolbar.Location = new Point(galleryPanel.Bounds.Right - toolbar.Width + 2, toolbar.Location.Y);
        }
    }

    private void ColorRampManager_Load(object sender, System.EventArgs e)
    {
        OfferDefaultRamps();
    }

    /// <summary>
    /// Runs on load and after a delete. LoadRamps already writes the defaults when the file is
    /// missing, so on load this prompt appears only when the file exists but yields no gradients.
    /// Confirming overwrites the file with the bundled defaults and reloads. LoadRamps does not
    /// clear items, which is fine here because the gallery is empty.
    /// </summary>
    private void OfferDefaultRamps()
    {
        if (galleryPanel.Items.Count <= 0)
        {
            if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("8574"), MessageButtons.const_1, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.OK)
            {
                File.WriteAllText(rampFilePath, Resources.defColorRamp);
                LoadRamps();
            }
        }
    }

    private void lblMore_MouseEnter(object sender, System.EventArgs e)
    {
        // No tooltip is shown when the content was never set or has been cleared.
        if (tooltipInfo == null || tooltipInfo.ContentText == null)
        {
            return;
        }
        NTooltipController.Instance.Display(lblMore, tooltipInfo);
    }

    private void lblMore_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        AppHelpers.OpenFileInBackground(HelpUrl);
    }

    /// <summary>
    /// Subscribes the parent, this control and each direct child control, so shortcuts work
    /// wherever focus sits. Controls added later are not hooked, and calling it twice doubles every
    /// shortcut.
    /// </summary>
    internal void HookKeyDown()
    {
        Parent.KeyDown += new KeyEventHandler(ColorRampManager_KeyDown);
        KeyDown += new KeyEventHandler(ColorRampManager_KeyDown);
        foreach (Control control in Controls)
        {
            control.KeyDown += new KeyEventHandler(ColorRampManager_KeyDown);
        }
    }

    /// <summary>
    /// Keyboard shortcuts: Ctrl+S adds, Ctrl+O opens, Ctrl+C copies, Ctrl+V pastes, Delete with no
    /// modifier deletes, and Ctrl+A selects all. Modifiers are compared exactly, so Ctrl+Shift+S
    /// matches nothing. F1 is handled below.
    /// </summary>
    private void ColorRampManager_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.F1)
        {
            if (e.KeyCode == Keys.S && e.Modifiers == Keys.Control)
            {
                addCommand_Click(null, null);
                return;
            }
            if (e.KeyCode == Keys.O && e.Modifiers == Keys.Control)
            {
                openCommand_Click(null, null);
                return;
            }
            if (e.KeyCode == Keys.C && e.Modifiers == Keys.Control)
            {
                CopySelectedToClipboard();
                return;
            }
            if (e.KeyCode == Keys.V && e.Modifiers == Keys.Control)
            {
                pasteCommand_Click(null, null);
                return;
            }
            if (e.KeyCode == Keys.Delete && e.Modifiers == 0)
            {
                deleteCommand_Click(null, null);
                return;
            }
            if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control && galleryPanel.Items.Count > 0)
            {
                // Selecting the range from 0 to Count - 1 selects every item. The Count check
                // avoids calling it with a range of 0 to -1 on an empty gallery.
                galleryPanel.SelectRange(0, galleryPanel.Items.Count - 1);
            }
            return;
        }
        // For F1, the mouse pointer decides, not focus. Help opens when the pointer is over the
        // Open or Paste toolbar button, or when the link label's cursor is the hand or the pointer
        // lies inside the label. Otherwise F1 does nothing.
        Point point = MousePosition;
        point = toolbar.PointToClient(point);
        if (!openCommand.VisualState.Bounds.Contains(point) && !pasteCommand.VisualState.Bounds.Contains(point))
        {
            point = lblMore.PointToClient(MousePosition);
            Rectangle rectangle = new Rectangle(0, 0, lblMore.Width, lblMore.Height);
            if (!(lblMore.Cursor != Cursors.Hand) || rectangle.Contains(point))
            {
                AppHelpers.OpenFileInBackground(HelpUrl);
            }
        }
        else
        {
            AppHelpers.OpenFileInBackground(HelpUrl);
        }
    }

    /// <summary>
    /// Appends the ramp in selectedRamp as a new item, selects it, persists and relayouts. The
    /// command is disabled after every click, even when nothing was added, and nothing in this
    /// class enables it again.
    /// </summary>
    private void addCommand_Click(object sender, CommandEventArgs e)
    {
        if (selectedRamp != null)
        {
            galleryPanel.Items.Add(CreateGalleryItem(selectedRamp, galleryPanel.ItemSize.Width));
            galleryPanel.Items[galleryPanel.Items.Count - 1].Selected = true;
            SaveRamps();
            UpdateLayout();
        }
        addCommand.Enabled = false;
    }

    private void copyCommand_Click(object sender, CommandEventArgs e)
    {
        CopySelectedToClipboard();
    }

    private void openCommand_Click(object sender, CommandEventArgs e)
    {
        // Import: the file is parsed with the same reader used for the saved ramp file and for the
        // clipboard.
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = Localizer2.GetLocalizedString("8575");
            // The dialog's owner is a new form set to TopMost, so the dialog shows in front of
            // topmost windows.
            if (openFileDialog.ShowDialog(new Form
            {
                TopMost = true
            }) != DialogResult.Cancel)
            {
                string fileName = openFileDialog.FileName;
                string xmlString = File.ReadAllText(fileName);
                // Parse errors are reported inside ParseColorRamps, which returns whatever it read
                // before the error. This catch mainly covers reading the file.
                List<ColorRamp2> list = ParseColorRamps(xmlString);
                if (list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i = i + 1)
                    {
                        galleryPanel.Items.Add(CreateGalleryItem(list[i], galleryPanel.ItemSize.Width));
                    }
                    // Only the last imported item is selected, and the gallery is saved and relaid
                    // out only when at least one gradient was found.
                    galleryPanel.Items[galleryPanel.Items.Count - 1].Selected = true;
                    SaveRamps();
                    UpdateLayout();
                }
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            openFileDialog.Dispose();
        }
    }

    /// <summary>
    /// Pastes ramp XML from the clipboard text. Empty text shows a message, and text with no
    /// linearGradient elements adds nothing silently.
    /// </summary>
    private void pasteCommand_Click(object sender, CommandEventArgs e)
    {
        string text = Clipboard.GetText();
        if (string.IsNullOrEmpty(text))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3799"), MessageBoxIcon.Hand);
            return;
        }
        List<ColorRamp2> list = ParseColorRamps(text);
        if (list.Count > 0)
        {
            for (int i = 0; i < list.Count; i = i + 1)
            {
                galleryPanel.Items.Add(CreateGalleryItem(list[i], galleryPanel.ItemSize.Width));
            }
            galleryPanel.Items[galleryPanel.Items.Count - 1].Selected = true;
            SaveRamps();
            UpdateLayout();
        }
    }

    /// <summary>
    /// Streaming parse of SVG-style ramp XML. Each linearGradient element starts a new ramp, even
    /// one with no stops, and takes its id. Each following stop element is added to the most recent
    /// ramp. Stops that come before any gradient are ignored. On any exception an error dialog
    /// appears and the ramps read so far are returned, so the last one may be missing stops.
    /// </summary>
    private List<ColorRamp2> ParseColorRamps(string xmlText)
    {
        List<ColorRamp2> list = new List<ColorRamp2>();
        try
        {
            System.IO.StringReader input = new System.IO.StringReader(xmlText);
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.IgnoreComments = true;
            xmlReaderSettings.IgnoreWhitespace = true;
            XmlReader xmlReader = XmlReader.Create(input, xmlReaderSettings);
            ColorRamp2 ramp = null;
            char[] separator = new char[] { ',' };
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "linearGradient")
                    {
                        ramp = new ColorRamp2();
                        list.Add(ramp);
                        if (xmlReader.HasAttributes)
                        {
                            while (xmlReader.MoveToNextAttribute())
                            {
                                if (xmlReader.Name == "id")
                                {
                                    ramp.gradientId = xmlReader.Value;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (xmlReader.Name == "stop" && xmlReader.HasAttributes && ramp != null)
                        {
                            int r = 0;
                            int g = 0;
                            int b = 0;
                            // Defaults for a stop: a color attribute that is missing or malformed
                            // gives black, and a missing offset gives position 0.
                            float pos2 = 0;
                            while (xmlReader.MoveToNextAttribute())
                            {
                                if (xmlReader.Name == "stop-color")
                                {
                                    // Example: "rgb(12,34,56)" is cut to "12,34,56" and split into
                                    // three parts, giving 12, 34 and 56. The paren checks use > 0,
                                    // so a value starting with "(" is left unstripped. Anything
                                    // other than exactly three parts keeps the defaults.
                                    string text = xmlReader.Value;
                                    int openParen = text.IndexOf('(');
                                    if (openParen > 0)
                                    {
                                        text = text.Substring(openParen + 1);
                                    }
                                    openParen = text.IndexOf(')');
                                    if (openParen > 0)
                                    {
                                        text = text.Substring(0, openParen);
                                    }
                                    string[] array = text.Split(separator);
                                    if (array.Length == 3)
                                    {
                                        r = AppHelpers.ToIntOrZero(array[0]);
                                        g = AppHelpers.ToIntOrZero(array[1]);
                                        b = AppHelpers.ToIntOrZero(array[2]);
                                    }
                                }
                                else if (xmlReader.Name == "offset")
                                {
                                    // Example: "25%" becomes "25" and then 25f. Offsets are kept
                                    // as percentages, matching what WriteRamps writes.
                                    string text = xmlReader.Value;
                                    int percent = text.IndexOf('%');
                                    if (percent > 0)
                                    {
                                        text = text.Substring(0, percent);
                                    }
                                    pos2 = AppHelpers.ParseFloatOrZero(text);
                                }
                            }
                            // Color.FromArgb throws for components outside 0 to 255. Such a stop
                            // ends parsing through the catch below.
                            ramp.stops.Add(new ColorStop(Color.FromArgb(r, g, b), pos2));
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return list;
    }

    /// <summary>
    /// Confirms with a singular or counted message, then removes every selected item. It goes from
    /// the end backwards so the remaining indices stay valid while items are removed.
    /// </summary>
    private void deleteCommand_Click(object sender, CommandEventArgs e)
    {
        if (galleryPanel.SelectedItems != null && galleryPanel.SelectedItems.Length != 0)
        {
            string text;
            if (galleryPanel.SelectedItems.Length == 1)
            {
                text = Localizer2.GetLocalizedString("8576");
            }
            else
            {
                text = string.Format(Localizer2.GetLocalizedString("8577"), galleryPanel.SelectedItems.Length);
            }
            if (FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.const_1, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.OK)
            {
                // The index of the first entry in SelectedItems is remembered so selection can
                // return near where the user was.
                int firstSelected = galleryPanel.SelectedItems[0].Index;
                for (int i = galleryPanel.Items.Count - 1; i >= 0; i = i - 1)
                {
                    if (galleryPanel.Items[i].Selected)
                    {
                        galleryPanel.Items.RemoveAt(i);
                    }
                }
                SaveRamps();
                if (galleryPanel.Items.Count > 0)
                {
                    // Example: with 5 items, deleting indices 3 and 4 leaves 3 items, so the
                    // remembered 3 is clamped to 2, the new last item.
                    if (firstSelected >= galleryPanel.Items.Count)
                    {
                        firstSelected = galleryPanel.Items.Count - 1;
                    }
                    galleryPanel.Items[firstSelected].Selected = true;
                }
                else
                {
                    deleteCommand.Enabled = false;
                }
                // An emptied gallery prompts for the defaults before the relayout.
                OfferDefaultRamps();
                UpdateLayout();
            }
        }
    }

    private void galleryPanel_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Double-click applies only when exactly one item is selected. Multiple or no selection is
        // ignored.
        NGalleryPanel ngalleryPanel = (NGalleryPanel)sender;
        if (ngalleryPanel.SelectedItems != null)
        {
            if (ngalleryPanel.SelectedItems.Length == 1)
            {
                NGalleryItem ngalleryItem = ngalleryPanel.SelectedItems[0];
                if (ngalleryItem == null)
                {
                    return;
                }
                ApplyItem(ngalleryItem);
            }
        }
    }

    /// <summary>
    /// Delete is enabled exactly when something is selected.
    /// </summary>
    private void galleryPanel_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
    {
        if (galleryPanel.SelectedItems != null && galleryPanel.SelectedItems.Length != 0)
        {
            deleteCommand.Enabled = true;
            return;
        }
        deleteCommand.Enabled = false;
    }

    /// <summary>
    /// Drag-reordering changes the item order, and the file stores ramps in gallery order, so the
    /// list is saved again.
    /// </summary>
    private void GalleryPanel_ItemMoved(object sender, GalleryItemEventArgs e)
    {
        SaveRamps();
    }

    /// <summary>
    /// Apply acts only with a single selection. ApplyItem returns at once for the null passed
    /// otherwise, and the popup stays open.
    /// </summary>
    private void btnApply_Click(object sender, System.EventArgs e)
    {
        NGalleryItem ngalleryItem = null;
        if (galleryPanel.SelectedItems != null && galleryPanel.SelectedItems.Length == 1)
        {
            ngalleryItem = galleryPanel.SelectedItems[0];
        }
        ApplyItem(ngalleryItem);
    }

    /// <summary>
    /// The applied ramp is the object kept in the item's label Tag. selectedRamp and applyRequested
    /// are set before ClosePopup so the caller can read them after the popup closes.
    /// </summary>
    private void ApplyItem(NGalleryItem item)
    {
        if (item == null)
        {
            return;
        }
        selectedRamp = (ColorRamp2)item.Label.Tag;
        applyRequested = true;
        ClosePopup();
    }

    /// <summary>
    /// Copies the selected ramps, in gallery order, as the same XML written to the file. WriteRamps
    /// closes the writer in its finally block, which flushes it into the builder, so the builder is
    /// read only after that call. Nothing is copied when no item is selected.
    /// </summary>
    private void CopySelectedToClipboard()
    {
        StringBuilder stringBuilder = new StringBuilder();
        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
        xmlWriterSettings.CloseOutput = true;
        xmlWriterSettings.Indent = true;
        XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings);
        List<ColorRamp2> list = new List<ColorRamp2>();
        for (int i = 0; i < galleryPanel.Items.Count; i = i + 1)
        {
            if (galleryPanel.Items[i].Selected)
            {
                ColorRamp2 ramp = (ColorRamp2)galleryPanel.Items[i].Label.Tag;
                list.Add(ramp);
            }
        }
        if (list.Count > 0)
        {
            WriteRamps(list, xmlWriter);
            if (stringBuilder.Length > 0)
            {
                Clipboard.SetText(stringBuilder.ToString());
            }
        }
    }

    /// <summary>
    /// Rewrites the whole file from the current gallery order. The file is opened at
    /// XmlWriter.Create, before the list is built. An empty gallery still produces a valid document
    /// with an empty defs element.
    /// </summary>
    private void SaveRamps()
    {
        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
        xmlWriterSettings.CloseOutput = true;
        xmlWriterSettings.Indent = true;
        XmlWriter xmlWriter = XmlWriter.Create(rampFilePath, xmlWriterSettings);
        List<ColorRamp2> list = new List<ColorRamp2>();
        for (int i = 0; i < galleryPanel.Items.Count; i = i + 1)
        {
            ColorRamp2 ramp = (ColorRamp2)galleryPanel.Items[i].Label.Tag;
            list.Add(ramp);
        }
        WriteRamps(list, xmlWriter);
    }

    /// <summary>
    /// Writes one document: an svg element holding g, then defs with one linearGradient per ramp,
    /// followed by a metadata element with creator and creation-time attributes. Every gradient
    /// gets the same fixed horizontal geometry, from 0% to 100% along x. The writer is always
    /// closed here, so callers must not use it afterwards.
    /// </summary>
    private void WriteRamps(List<ColorRamp2> ramps, XmlWriter writer)
    {
        try
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("svg");
            writer.WriteStartElement("g");
            writer.WriteStartElement("defs");
            for (int i = 0; i < ramps.Count; i = i + 1)
            {
                ColorRamp2 ramp = ramps[i];
                writer.WriteStartElement("linearGradient");
                writer.WriteAttributeString("id", ramp.gradientId);
                writer.WriteAttributeString("gradientUnits", "objectBoundingBox");
                writer.WriteAttributeString("spreadMethod", "pad");
                writer.WriteAttributeString("x1", "0%");
                writer.WriteAttributeString("x2", "100%");
                writer.WriteAttributeString("y1", "0%");
                writer.WriteAttributeString("y2", "0%");
                for (int j = 0; j < ramp.stops.Count; j = j + 1)
                {
                    writer.WriteStartElement("stop");
                    writer.WriteAttributeString("offset", ramp.stops[j].position.ToString() + "%");
                    // Only RGB is written, and stop-opacity is always 1. The parser ignores
                    // stop-opacity, so ramps read back are fully opaque.
                    writer.WriteAttributeString("stop-color", string.Format("rgb({0},{1},{2})", ramp.stops[j].color.R, ramp.stops[j].color.G, ramp.stops[j].color.B));
                    writer.WriteAttributeString("stop-opacity", "1.0000");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }            
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("metadata");
            writer.WriteStartElement("creator");
            writer.WriteAttributeString("name", "PCSWMM");
            writer.WriteAttributeString("version", FormWelcome.GetFileVersion());
            writer.WriteEndElement();
            writer.WriteStartElement("created");
            writer.WriteAttributeString("date", DateTime.Now.ToString());
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Runs in finally, so the cursor is reset and the writer closed even when writing
            // fails after the error dialog.
            AppHelpers.ResetCursor();
            if (writer != null)
            {
                writer.Close();
            }
        }
    }

    /// <summary>
    /// Clearing applyRequested makes a Close after an earlier Apply attempt count as no change.
    /// </summary>
    private void btnClose_Click(object sender, System.EventArgs e)
    {
        applyRequested = false;
        ClosePopup();
    }

    /// <summary>
    /// Builds the file path in the app data directory, adding a trailing backslash when missing. A
    /// missing file is first created from the bundled defaults. Items are appended, never cleared,
    /// so callers must reach it with an empty gallery.
    /// </summary>
    private void LoadRamps()
    {
        deleteCommand.Enabled = false;
        rampFilePath = AppHelpers.GetAppDataDirectory();
        if (!rampFilePath.EndsWith("\\"))
        {
            rampFilePath = rampFilePath + "\\";
        }
        rampFilePath = rampFilePath + "Color ramps.xml";
        if (!File.Exists(rampFilePath))
        {
            File.WriteAllText(rampFilePath, Resources.defColorRamp);
        }
        List<ColorRamp2> list = ParseColorRamps(File.ReadAllText(rampFilePath));
        // Items start at the full gallery width. ResizeItems later narrows them when a scrollbar
        // is needed.
        galleryPanel.ItemSize = new Nevron.GraphicsCore.NSize(galleryPanel.Width, itemHeight);
        for (int i = 0; i < list.Count; i = i + 1)
        {
            galleryPanel.Items.Add(CreateGalleryItem(list[i], galleryPanel.ItemSize.Width));
        }
    }

    /// <summary>
    /// Leaves 18 pixels for a vertical scrollbar when the items do not all fit. Example: a height
    /// of 300 with 28-pixel rows fits 10 items, so 11 items shrink the width by 18. Only the label
    /// image sizes change, and the existing bitmaps are not repainted.
    /// </summary>
    private void ResizeItems()
    {
        int num = galleryPanel.Width;
        if (galleryPanel.Items.Count > galleryPanel.Height / itemHeight)
        {
            num = num - 18;
        }
        galleryPanel.ItemSize = new Nevron.GraphicsCore.NSize(num, itemHeight);
        for (int i = 0; i < galleryPanel.Items.Count; i = i + 1)
        {
            galleryPanel.Items[i].Label.ImageSize = new Nevron.GraphicsCore.NSize(num, rampImageHeight);
        }
    }

    /// <summary>
    /// The ramp object goes into the label's Tag. SaveRamps, CopySelectedToClipboard and ApplyItem
    /// all read ramps back from there, so the Tag is the gallery's only link to the data.
    /// </summary>
    private NGalleryItem CreateGalleryItem(ColorRamp2 ramp, int width)
    {
        NGalleryItem ngalleryItem = new NGalleryItem();
        NLabelElement label = ngalleryItem.Label;
        label.ImageSize = new Nevron.GraphicsCore.NSize(width, rampImageHeight);
        label.ImageSizeMode = ImageSizeMode.SizeCustom;
        label.Image = CreateRampImage(ramp, width, rampImageHeight);
        label.ContentAlign = ContentAlignment.MiddleCenter;
        label.TreatAsOneEntity = false;
        label.ImageAlign = ContentAlignment.MiddleLeft;
        label.Tag = ramp;
        label.ItemStyle = ItemStyle.Button;
        // The tooltip shows the gradient id only when one was parsed.
        if (!string.IsNullOrEmpty(ramp.gradientId))
        {
            label.TooltipText = ramp.gradientId;
        }
        return ngalleryItem;
    }

    /// <summary>
    /// Renders the ramp into a new bitmap of the given size through the shared ramp painter.
    /// </summary>
    private Image CreateRampImage(ColorRamp2 ramp, int width, int height)
    {
        Bitmap bitmap = new Bitmap(width, height);
        Rectangle rectangle = new Rectangle(0, 0, width, height);
        ColorRamp.PaintRamp(Graphics.FromImage(bitmap), ramp, rectangle, 0, false);
        return bitmap;
    }

    /// <summary>
    /// The tooltip info is created in the constructor rather than in components, so it is disposed
    /// separately after the base cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
        if (tooltipInfo != null)
        {
            tooltipInfo.Dispose();
        }
    }

    /// <summary>
    /// Positions and texts set here are only initial values. UpdateLayout moves the buttons and the
    /// link, and OnPopupShown replaces the texts with localized ones.
    /// </summary>
    private void InitializeComponent_1()
    {
        btnClose = new NButton();
        btnApply = new NButton();
        lblMore = new System.Windows.Forms.LinkLabel();
        SuspendLayout();
        // Close carries the Cancel dialog result, matching btnClose_Click, which clears
        // applyRequested.
        btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnClose.Location = new System.Drawing.Point(356, 397);
        btnClose.Name = "btnClose";
        btnClose.Size = new System.Drawing.Size(75, 23);
        btnClose.TabIndex = 128;
        btnClose.Text = "&Close";
        btnClose.UseVisualStyleBackColor = false;
        btnApply.Location = new System.Drawing.Point(275, 397);
        btnApply.Name = "btnApply";
        btnApply.Size = new System.Drawing.Size(75, 23);
        btnApply.TabIndex = 127;
        btnApply.Text = "A&pply";
        btnApply.UseVisualStyleBackColor = false;
        lblMore.AutoSize = true;
        lblMore.Location = new System.Drawing.Point(6, 402);
        lblMore.Name = "lblMore";
        lblMore.Size = new System.Drawing.Size(55, 13);
        lblMore.TabIndex = 130;
        lblMore.TabStop = true;
        lblMore.Text = "linkLabel1";
        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        Controls.Add(lblMore);
        Controls.Add(btnClose);
        Controls.Add(btnApply);
        Name = "ColorRampManager";
        Size = new System.Drawing.Size(518, 478);
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Help target opened by F1 and by the link label, built once when the class is first used.
    /// </summary>
    private static string HelpUrl = "https://www.vendor.example/PCSWMMredirect.aspx?item=colorramp" + Help.GetHashParameter();
}
