/*
 * Shows the points of interest of one group in a floating panel over the map that the user can
 * drag and resize. A list on the left holds the entries, and the content area on the right shows
 * the selected entry in one of three views: a picture box, an embedded browser or a rich-text
 * editor. ShowPoi binds a group and calls LoadPoiList, and list selection changes reach
 * ShowPoiContent through lstPOI_PoiChanged. Toolbar commands, drag-and-drop and clipboard paste
 * add each new entry to both the group's Pois list and the main form's POI list, then mark the
 * documentation dirty. The mouse handlers share the resize flags and the press snapshot: MouseDown
 * sets them, MouseMove reads them and MouseUp clears them. The edge tests read innerWidth and
 * innerHeight, which PanelPOI_Resize sets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;

public class PanelPOI : UserControl
{
    /// <summary>
    /// Offset in pixels from the inner panel's corner where PanelPOI_Resize starts laying out the
    /// logo and the split container.
    /// </summary>
    private const int PanelInset = 5;

    /// <summary>
    /// General gap in pixels: the inner panel is this much smaller than pnlOut in each direction,
    /// the split is placed this far below the logo, and the placeholder label sits this far below
    /// its icon. The 10-point indent and the bullet indent in the rich-text menu also use it.
    /// </summary>
    private const int Spacing = 10;

    /// <summary>
    /// Half-width of the band that counts as a resize hit. Around the right and bottom edges it
    /// lies strictly within 3 pixels on either side of innerWidth or innerHeight. For the left and
    /// top edges only coordinates below 3 count.
    /// </summary>
    private const int GripSize = 3;

    /// <summary>
    /// The four edge flags are recomputed together on every press and hover. Their combination
    /// picks the cursor in MouseDown and the branch MouseMove takes while resizing.
    /// </summary>
    private bool resizeBottom;

    private bool resizeRight;

    private bool resizeLeft;

    private bool resizeTop;

    /// <summary>
    /// True between MouseDown and MouseUp. While it is set, MouseMove resizes or drags instead of
    /// updating the hover cursor. ShowPoi and the browser retry loops also clear it.
    /// </summary>
    private bool isMouseDown;

    /// <summary>
    /// Decided once per press: true means the press began on an edge or the corner grip, false
    /// means the press drags the whole control.
    /// </summary>
    private bool isResizing;

    /// <summary>
    /// Press position in the sender's client coordinates. Right and bottom resizes, and drags,
    /// measure e.X and e.Y against it.
    /// </summary>
    private Point mouseDownPoint;

    /// <summary>
    /// Press position in screen coordinates. Left and top resizes use screen deltas, because moving
    /// Location during the resize shifts the control's own client coordinates under the pointer.
    /// </summary>
    private Point mouseDownScreenPoint;

    /// <summary>
    /// Size at the moment of the press, so each resize step is computed from the starting size and
    /// does not add up across mouse moves.
    /// </summary>
    private Size mouseDownSize;

    /// <summary>
    /// Location at the moment of the press; left and top resizes shift it by the same delta they
    /// take from the width or height.
    /// </summary>
    private Point mouseDownLocation;

    /// <summary>
    /// Group currently shown. It stays null until ShowPoi gets a group with a non-null Pois list.
    /// Add, remove, drop and paste change its Pois list in place.
    /// </summary>
    private PoiLayerManager.PoiGroup poiGroup;

    private FormMain formMain;

    /// <summary>
    /// Browser view, created in the constructor rather than in InitializeComponent, and docked to
    /// fill Panel2 next to the editor and the picture box.
    /// </summary>
    private BrowserControl webPOI;

    /// <summary>
    /// Set only after an RTF file loads without error. Together with rtfFilePath it tells
    /// SaveRtfIfModified whether, and where, to write the editor's contents back.
    /// </summary>
    private bool isRtfFileLoaded;

    private string rtfFilePath;

    private bool isControlKeyDown;

    /// <summary>
    /// List index that LoadPoiList reselects after a reload. ShowPoi resets it to 0, and each
    /// addition sets it to the last index so the new entry ends up selected.
    /// </summary>
    private int currentIndex;

    /// <summary>
    /// Width and height of the inner bordered panel at the last layout. IsNearRightEdge and
    /// IsNearBottomEdge compare pointer positions against them.
    /// </summary>
    private int innerWidth;

    private int innerHeight;

    /// <summary>
    /// Reset to false by ShowPoi and set to true after an add, edit or remove in this panel.
    /// </summary>
    internal bool dataChanged;

    /// <summary>
    /// True from construction until the first successful ShowPoi. While it is set,
    /// PanelPOI_VisibleChanged only clears the mouse flags and does not blank the browser.
    /// </summary>
    internal bool isLoading;

    private IContainer components;

    private BorderedPanel pnlOut;

    private PictureBox picLogo;

    private Label lblPOI;

    private StyledToolbar toolBar;

    private BorderedPanel pnlPOI;

    private Label lblNoImg;

    private TimedContextMenu contextMenu;

    private NCommand undoCommand;

    private NCommand redoCommand;

    private NCommand copyCommand;

    private NCommand cutCommand;

    private NCommand pasteCommand;

    private NCommand indentCommand;

    private NCommand alignCommand;

    private NCommand bulletsCommand;

    private NCommand fontCommand;

    private NCommand selectAllCommand;

    private NCommand insertImageCommand;

    private NCommand indentNoneCommand;

    private NCommand indent5Command;

    private NCommand indent10Command;

    private NCommand indent20Command;

    private NCommand alignLeftCommand;

    private NCommand alignCenterCommand;

    private NCommand alignRightCommand;

    private NCommand boldCommand;

    private SplitContainer split;

    private PictureBox picBox;

    private POIList lstPOI;

    private NCommand underlineCommand;

    private NCommand italicCommand;

    private NCommand setFontCommand;

    private NCommand setColorCommand;

    private NCommand editPoiCommand;

    private RichTextBox txtRTF;

    private NCommand addPoiCommand;

    private NCommand removePoiCommand;

    private NButton btnClose;

    private NCommand pasteClipboardCommand;

    public PanelPOI()
    {
        // Set before InitializeComponent wires PanelPOI_VisibleChanged, so that any visibility
        // change raised during setup takes the loading branch.
        this.isLoading = true;
        this.InitializeComponent();
        // The browser joins txtRTF, picBox and lblNoImg in Panel2. ShowPoiContent picks the
        // visible view through Visible plus BringToFront or SendToBack. The browser's
        // VisibleChanged goes to the same handler as the panel's.
        this.webPOI = new BrowserControl
        {
            Location = new Point(68, 40),
            MinimumSize = new Size(20, 20),
            Size = new Size(175, 196)
        };
        this.split.Panel2.Controls.Add(this.webPOI);
        this.webPOI.AllowWebBrowserDrop = false;
        this.webPOI.Name = "webPOI";
        this.webPOI.TabIndex = 5;
        this.webPOI.VisibleChanged += this.PanelPOI_VisibleChanged;
        this.webPOI.Dock = DockStyle.Fill;
        // Replaces the English design-time captions with localized text. contextMenu_CommandClick
        // recognises a command by comparing its caption with these same localized strings, so each
        // key used here must match the key tested there.
        this.undoCommand.Properties.Text = Localizer2.GetLocalizedString("5854");
        this.redoCommand.Properties.Text = Localizer2.GetLocalizedString("6255");
        this.copyCommand.Properties.Text = Localizer2.GetLocalizedString("451");
        this.cutCommand.Properties.Text = Localizer2.GetLocalizedString("2288");
        this.pasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
        this.selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("13");
        this.indentCommand.Properties.Text = Localizer2.GetLocalizedString("8023");
        this.indentNoneCommand.Properties.Text = Localizer2.GetLocalizedString("202");
        this.indent5Command.Properties.Text = Localizer2.GetLocalizedString("8024");
        this.indent10Command.Properties.Text = Localizer2.GetLocalizedString("8025");
        this.indent20Command.Properties.Text = Localizer2.GetLocalizedString("8026");
        this.alignCommand.Properties.Text = Localizer2.GetLocalizedString("8027");
        this.alignLeftCommand.Properties.Text = Localizer2.GetLocalizedString("3214");
        this.alignCenterCommand.Properties.Text = Localizer2.GetLocalizedString("8028");
        this.alignRightCommand.Properties.Text = Localizer2.GetLocalizedString("3215");
        this.bulletsCommand.Properties.Text = Localizer2.GetLocalizedString("8029");
        this.fontCommand.Properties.Text = Localizer2.GetLocalizedString("5774");
        this.boldCommand.Properties.Text = Localizer2.GetLocalizedString("8030");
        this.underlineCommand.Properties.Text = Localizer2.GetLocalizedString("8031");
        this.italicCommand.Properties.Text = Localizer2.GetLocalizedString("8032");
        this.setFontCommand.Properties.Text = Localizer2.GetLocalizedString("8033");
        this.setColorCommand.Properties.Text = Localizer2.GetLocalizedString("8034");
        this.insertImageCommand.Properties.Text = Localizer2.GetLocalizedString("8035");
        this.lblNoImg.Text = Localizer2.GetLocalizedString("8036");
        this.pasteClipboardCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8037");
        this.addPoiCommand.Properties.TooltipText = Localizer2.GetLocalizedString("7735");
        this.removePoiCommand.Properties.TooltipText = Localizer2.GetLocalizedString("7736");
        this.editPoiCommand.Properties.TooltipText = Localizer2.GetLocalizedString("8038");
        this.lblPOI.Text = Localizer2.GetLocalizedString("7644");
        this.resizeBottom = false;
        this.resizeRight = false;
        this.split.Panel1.BackColor = Color.White;
        this.split.Panel2.BackColor = Color.White;
        this.split.BackColor = Color.White;
        // The close button's caption comes from FieldCatalog.GetLetterX, and clicking it goes to
        // btnClose_Click.
        this.btnClose.Text = FieldCatalog.GetLetterX();
        this.btnClose.Click += this.btnClose_Click;
        // ApplyTheme also docks picBox and txtRTF to fill Panel2; FitImageToBox undocks picBox
        // again when it sizes an image.
        this.ApplyTheme();
        this.pnlOut.Dock = DockStyle.Fill;
        GISTable.SetControlDoubleBuffered(this, true);
        this.lstPOI.Focus();
    }

    public void SetMainForm(FormMain mainForm)
    {
        this.formMain = mainForm;
    }

    /// <summary>
    /// Returns the key of the shown group, or an empty string when no group has been shown yet.
    /// UpdateCommandStates uses an empty result to disable remove and edit.
    /// </summary>
    public string GetEntityId()
    {
        string result = "";
        if (this.poiGroup != null)
        {
            result = this.poiGroup.GroupKey;
        }

        return result;
    }

    /// <summary>
    /// Remove and edit are enabled only when the list has entries, one is selected and the group
    /// has a key. Edit always follows remove. A selected Flickr entry disables both, which matches
    /// RemovePoiFromProject leaving Flickr entries untouched.
    /// </summary>
    private void UpdateCommandStates()
    {
        this.removePoiCommand.Enabled = this.lstPOI.GetPoiCount() > 0 && this.lstPOI.SelectedPoi != null &&
            !string.IsNullOrEmpty(this.GetEntityId());
        this.editPoiCommand.Enabled = this.removePoiCommand.Enabled;
        if (this.lstPOI.SelectedPoi != null && this.lstPOI.SelectedPoi.Source == PoiEntry.PoiSource.Flickr)
        {
            this.removePoiCommand.Enabled = false;
            this.editPoiCommand.Enabled = false;
        }
    }

    /// <summary>
    /// Snapshots the pointer, size and location, then sorts the press with the edge tests.
    /// CheckResizeGrip can force bottom-right when the press falls in the 30-pixel corner.
    /// Bottom-right or top-left gives a diagonal resize. Any press with left or right set,
    /// including top-right or bottom-left, gives a horizontal resize. Top or bottom alone gives a
    /// vertical resize, and no edge means a drag.
    /// </summary>
    private void pnlOut_MouseDown(object sender, MouseEventArgs e)
    {
        this.isMouseDown = true;
        this.mouseDownPoint = new Point(e.X, e.Y);
        this.mouseDownScreenPoint = Cursor.Position;
        this.mouseDownSize = base.Size;
        this.mouseDownLocation = base.Location;
        this.resizeBottom = this.IsNearBottomEdge(this.mouseDownPoint);
        this.resizeRight = this.IsNearRightEdge(this.mouseDownPoint);
        this.resizeLeft = this.IsNearLeftEdge(this.mouseDownPoint);
        this.resizeTop = this.IsNearTopEdge(this.mouseDownPoint);
        this.CheckResizeGrip(this.mouseDownPoint);
        if ((this.resizeBottom && this.resizeRight) || (this.resizeLeft && this.resizeTop))
        {
            Cursor.Current = Cursors.SizeNWSE;
            this.isResizing = true;
        }
        else if (!this.resizeRight && !this.resizeLeft)
        {
            if (!this.resizeBottom && !this.resizeTop)
            {
                this.isResizing = false;
            }
            else
            {
                Cursor.Current = Cursors.SizeNS;
                this.isResizing = true;
            }
        }
        else
        {
            Cursor.Current = Cursors.SizeWE;
            this.isResizing = true;
        }
    }

    /// <summary>
    /// After a resize, the layout runs once more so the inner panel, header and split follow the
    /// final size. The map panel is redrawn because this control floats over it. Any exception,
    /// such as one from the refresh, lands in the empty catch and skips the flag resets that come
    /// after it.
    /// </summary>
    private void pnlOut_MouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            if (this.isResizing)
            {
                this.PanelPOI_Resize(null, null);
            }

            this.formMain.MapPanel.Refresh();
            this.isMouseDown = false;
            this.isResizing = false;
            this.resizeRight = false;
            this.resizeBottom = false;
            this.resizeTop = false;
            this.resizeLeft = false;
            Cursor.Current = Cursors.Default;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Handles three cases: resizing or dragging while the button is held, and cursor feedback
    /// while hovering. Resizing right or down stops below the parent's width and below its height
    /// minus 20 pixels.
    /// </summary>
    private void pnlOut_MouseMove(object sender, MouseEventArgs e)
    {
        Point point = new Point(e.X, e.Y);
        Point position = Cursor.Position;
        Control parent = base.Parent;
        int width = parent.Width;
        int maxHeight = parent.Height - 20;
        if (this.isMouseDown)
        {
            // Only moves reported by the two bordered panels resize. While isResizing is set,
            // moves reported by the logo or the title label fall through to the drag branch below.
            if (this.isResizing && sender is BorderedPanel)
            {
                int deltaX;
                int deltaY;
                // Right and bottom resizes use client-coordinate deltas from the press point. For
                // example, with a start width of 400, a press at X 398 and the pointer now at X
                // 450, the delta is 52 and the width becomes 452, provided the current width plus
                // 52 is still below the parent's width.
                if (this.resizeBottom && this.resizeRight)
                {
                    deltaX = e.X - this.mouseDownPoint.X;
                    deltaY = e.Y - this.mouseDownPoint.Y;
                    if (base.Size.Width + deltaX < width)
                    {
                        base.Width = this.mouseDownSize.Width + deltaX;
                    }

                    if (base.Size.Height + deltaY < maxHeight)
                    {
                        base.Height = this.mouseDownSize.Height + deltaY;
                    }
                }
                else if (this.resizeRight)
                {
                    deltaX = e.X - this.mouseDownPoint.X;
                    if (base.Size.Width + deltaX < width)
                    {
                        base.Width = this.mouseDownSize.Width + deltaX;
                    }
                }
                else if (this.resizeBottom)
                {
                    deltaY = e.Y - this.mouseDownPoint.Y;
                    if (base.Size.Height + deltaY < maxHeight)
                    {
                        base.Height = this.mouseDownSize.Height + deltaY;
                    }
                }
                else if (this.resizeLeft && this.resizeTop)
                {
                    deltaX = position.X - this.mouseDownScreenPoint.X;
                    deltaY = position.Y - this.mouseDownScreenPoint.Y;
                    if (this.mouseDownSize.Width - deltaX < 150)
                    {
                        return;
                    }

                    base.Width = this.mouseDownSize.Width - deltaX;
                    if (this.mouseDownSize.Height - deltaY < 100)
                    {
                        return;
                    }

                    base.Height = this.mouseDownSize.Height - deltaY;
                    base.Location = new Point(this.mouseDownLocation.X + deltaX, this.mouseDownLocation.Y + deltaY);
                }
                else if (this.resizeLeft)
                {
                    deltaX = position.X - this.mouseDownScreenPoint.X;
                    if (this.mouseDownSize.Width - deltaX < 150)
                    {
                        return;
                    }

                    base.Width = this.mouseDownSize.Width - deltaX;
                    base.Location = new Point(this.mouseDownLocation.X + deltaX, this.mouseDownLocation.Y);
                }
                else if (this.resizeTop)
                {
                    deltaY = position.Y - this.mouseDownScreenPoint.Y;
                    if (this.mouseDownSize.Height - deltaY < 100)
                    {
                        return;
                    }

                    base.Height = this.mouseDownSize.Height - deltaY;
                    base.Location = new Point(this.mouseDownLocation.X, this.mouseDownLocation.Y + deltaY);
                }

                // The map panel under the floating control is redrawn after every resize step.
                this.formMain.MapPanel.Refresh();
            }
            else
            {
                // Drag: the pointer's offset from the press point is added to the current
                // location, so the point that was grabbed stays under the cursor. The result is
                // then clamped inside the parent. For example, location (100,50), press at (10,10)
                // and pointer at (25,5) give (115,45). A 500-wide control in a 600-wide parent can
                // move no further right than X 100.
                int left = e.X - this.mouseDownPoint.X;
                int top = e.Y - this.mouseDownPoint.Y;
                left = base.Location.X + left;
                top = base.Location.Y + top;
                if (left < 0)
                {
                    left = 0;
                }

                if (top < 0)
                {
                    top = 0;
                }

                if (left + base.Width > parent.Width)
                {
                    left = parent.Width - base.Width;
                }

                if (top + base.Height > parent.Height)
                {
                    top = parent.Height - base.Height;
                }

                base.Location = new Point(left, top);
                this.formMain.MapPanel.Refresh();
            }
        }
        else if (sender is BorderedPanel)
        {
            this.resizeBottom = this.IsNearBottomEdge(point);
            this.resizeRight = this.IsNearRightEdge(point);
            this.resizeLeft = this.IsNearLeftEdge(point);
            this.resizeTop = this.IsNearTopEdge(point);
            this.CheckResizeGrip(point);
            if ((this.resizeBottom && this.resizeRight) || (this.resizeLeft && this.resizeTop))
            {
                Cursor.Current = Cursors.SizeNWSE;
            }
            else if (!this.resizeRight && !this.resizeLeft)
            {
                if (!this.resizeBottom && !this.resizeTop)
                {
                    Cursor.Current = Cursors.Default;
                }
                else
                {
                    Cursor.Current = Cursors.SizeNS;
                }
            }
            else
            {
                Cursor.Current = Cursors.SizeWE;
            }
        }
    }

    private bool IsNearRightEdge(Point point)
    {
        // With innerWidth 430, X values 428 through 432 count as the right edge; 427 and 433 do
        // not.
        return this.innerWidth - GripSize < point.X && this.innerWidth + GripSize > point.X;
    }

    private bool IsNearBottomEdge(Point point)
    {
        return this.innerHeight - GripSize < point.Y && this.innerHeight + GripSize > point.Y;
    }

    private bool IsNearLeftEdge(Point point)
    {
        // Counts X values 0, 1 and 2 (and any negative X) as the left edge.
        return GripSize > point.X;
    }

    /// <summary>
    /// Sets both the bottom and right flags when the point lies in the control's lower-right corner
    /// square. X must be strictly between Width minus 30 and Width, and Height minus Y must be from
    /// 1 to 29. It measures against the whole control's size, not innerWidth. On a 600 by 400
    /// control, the point (580,390) is 10 from the bottom and turns on a corner resize.
    /// </summary>
    private void CheckResizeGrip(Point point)
    {
        int gripLeft = base.Width - 30;
        int width = base.Width;
        if (point.X > gripLeft && point.X < width)
        {
            int distanceFromBottom = base.Height - point.Y;
            if (distanceFromBottom > 0 && distanceFromBottom < 30)
            {
                this.resizeBottom = true;
                this.resizeRight = true;
            }
        }
    }

    private bool IsNearTopEdge(Point point)
    {
        return GripSize > point.Y;
    }

    /// <summary>
    /// A null group, or one whose Pois list is null, only hides the panel; Clear relies on this. A
    /// group with a key shows the label plus the key and enables adding and pasting. A group
    /// without a key shows its coordinates instead, and all four editing commands are disabled. New
    /// entries elsewhere take GroupKey as their entity id.
    /// </summary>
    public void ShowPoi(PoiLayerManager.PoiGroup group)
    {
        if (group != null && group.Pois != null)
        {
            string groupLabel = Localizer2.GetLocalizedString("8022");
            this.poiGroup = group;
            this.isMouseDown = false;
            if (!string.IsNullOrEmpty(group.GroupKey))
            {
                this.lblPOI.Text = groupLabel + " " + group.GroupKey;
                this.addPoiCommand.Enabled = true;
                this.pasteClipboardCommand.Enabled = true;
            }
            else
            {
                string coordinates = string.Format("X,Y: {0},{1}", group.Location.X,
                    group.Location.Y);
                // The entry name is shown before the coordinates only when the group has exactly
                // one entry and that entry's name is not empty.
                if (group.Pois.Count == 1 && !string.IsNullOrEmpty(group.Pois[0].Name))
                {
                    this.lblPOI.Text = groupLabel + string.Format("{0} ({1})", group.Pois[0].Name, coordinates);
                }
                else
                {
                    this.lblPOI.Text = groupLabel + coordinates;
                }

                this.addPoiCommand.Enabled = false;
                this.editPoiCommand.Enabled = false;
                this.pasteClipboardCommand.Enabled = false;
                this.removePoiCommand.Enabled = false;
            }

            // Clears per-group state: the data-changed flag, the selection index (so the first
            // entry is selected), the placeholder and picture stacking, and any page left in the
            // browser.
            this.dataChanged = false;
            this.currentIndex = 0;
            this.lblNoImg.SendToBack();
            this.picBox.SendToBack();
            this.webPOI.Url = null;
            // The list pane is collapsed for zero or one entries. LoadPoiList makes the same
            // decision again from the list's own count after loading.
            if (group.Pois.Count <= 1)
            {
                this.split.Panel1Collapsed = true;
            }
            else
            {
                this.split.Panel1Collapsed = false;
            }

            // Lays out the panel before the list loads, so that Panel2 has its final size when the
            // selected entry's content is sized to it.
            this.PanelPOI_Resize(null, null);
            this.LoadPoiList();
            if (group.Pois.Count > 1)
            {
                this.ActiveControl = this.lstPOI;
                this.lstPOI.Focus();
            }

            // From here on, hiding the browser makes PanelPOI_VisibleChanged load a blank page.
            this.isLoading = false;
        }
        else
        {
            this.HidePanel();
        }
    }

    /// <summary>
    /// Refills the list from the current group and reselects currentIndex, clamped to the last
    /// entry. For example, an index of 4 with 3 entries selects index 2. Any exception from
    /// SelectItem is swallowed.
    /// </summary>
    private void LoadPoiList()
    {
        this.lstPOI.BackColor = Color.White;
        this.lstPOI.LoadPois(this.poiGroup);
        int poiCount = this.lstPOI.GetPoiCount();
        if (poiCount > 1)
        {
            this.split.Panel1Collapsed = false;
        }
        else
        {
            this.split.Panel1Collapsed = true;
        }

        if (poiCount > 0)
        {
            try
            {
                if (this.currentIndex >= poiCount)
                {
                    this.currentIndex = poiCount - 1;
                }

                this.lstPOI.SelectItem(this.currentIndex);
            }
            catch
            {
            }
        }
        else
        {
            this.lblNoImg.Visible = true;
            this.lblNoImg.Text = string.Format(Localizer2.GetLocalizedString("8039"), this.poiGroup.GroupKey);
            this.picBox.BackgroundImage = Resources.file;
            this.picBox.BackgroundImageLayout = ImageLayout.Center;
            this.webPOI.Visible = false;
            this.txtRTF.Visible = false;
            this.picBox.BringToFront();
            this.lblNoImg.BringToFront();
            // The label is centred horizontally but never closer than 20 pixels to the left edge,
            // and it sits Spacing pixels below the lower half of the icon. In a 300 by 200 box
            // with a 120-wide label and a 48-high icon, it lands at (90, 100 + 24 + 10) = (90,
            // 134).
            int x = (this.picBox.Width - this.lblNoImg.Width) / 2;
            if (x < 20)
            {
                x = 20;
            }

            this.lblNoImg.Location = new Point(x, this.picBox.Height / 2 + this.picBox.BackgroundImage.Height / 2 + Spacing);
        }
    }

    /// <summary>
    /// Shows the newly selected entry and remembers its index so later reloads restore the same
    /// selection. A null selection hides all three views. Command states are then refreshed, and
    /// focus goes back to the list for keyboard navigation.
    /// </summary>
    private void lstPOI_PoiChanged(object sender, EventArgs e)
    {
        if (this.lstPOI.SelectedPoi != null)
        {
            this.ShowPoiContent(this.lstPOI.SelectedPoi);
            this.currentIndex = this.lstPOI.SelectedIndex;
        }
        else
        {
            this.ShowPoiContent(null);
        }

        base.Refresh();
        this.UpdateCommandStates();
        this.ActiveControl = this.lstPOI;
        this.lstPOI.Focus();
    }

    /// <summary>
    /// Prompts only when an RTF file was loaded, the editor reports edits and the path is
    /// non-empty. Yes writes the editor's contents back as RTF and shows any error in a message.
    /// After Yes, Modified is cleared whether or not the write succeeded. No leaves it set, so the
    /// next call asks again. ShowPoiContent calls this before loading another file, and the close
    /// button calls it before hiding.
    /// </summary>
    internal void SaveRtfIfModified()
    {
        if (this.isRtfFileLoaded && this.txtRTF.Modified && this.rtfFilePath != null && this.rtfFilePath != "" &&
            FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("8040"), this.rtfFilePath),
                MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
        {
            try
            {
                this.txtRTF.SaveFile(this.rtfFilePath, RichTextBoxStreamType.RichText);
            }
            catch (Exception ex)
            {
                FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
            }

            this.txtRTF.Modified = false;
        }
    }

    /// <summary>
    /// Clearing Modified on hide means unsaved note edits are dropped without a prompt unless
    /// SaveRtfIfModified has already run.
    /// </summary>
    /// <summary>Hides the panel when the project closes (a null group, see ShowPoi).</summary>
    internal void Clear()
    {
        this.ShowPoi(null);
    }

    internal void HidePanel()
    {
        base.Hide();
        this.txtRTF.Modified = false;
    }

    /// <summary>
    /// Shows an image in a picture box, using the logo resource when the image is null. The box's
    /// previous background image is disposed before the new one is assigned, and a garbage
    /// collection is forced.
    /// </summary>
    internal static void FitImageToBox(PictureBox pictureBox, Image image)
    {
        Control parent = pictureBox.Parent;
        if (image == null)
        {
            image = Resources.logo_icon_72;
        }

        Image backgroundImage = pictureBox.BackgroundImage;
        pictureBox.BackgroundImage = null;
        if (backgroundImage != null)
        {
            backgroundImage.Dispose();
        }

        GC.Collect();
        int width = image.Width;
        int height = image.Height;
        int boxWidth = pictureBox.Width;
        int boxHeight = pictureBox.Height;
        // An image that already fits is shown at its own size, centred. The box shrinks to match
        // it.
        if (width <= boxWidth && height <= boxHeight)
        {
            boxWidth = width;
            boxHeight = height;
            pictureBox.Size = new Size(boxWidth, boxHeight);
            pictureBox.BackgroundImage = image;
            pictureBox.BackgroundImageLayout = ImageLayout.Center;
        }
        else
        {
            // A larger image is scaled to fit while keeping its aspect ratio, with integer
            // division truncating. Fitting to the width is tried first. For example, 800 by 600 in
            // a 400 by 400 box gives height 300, which fits, so the box becomes 400 by 300. For
            // 600 by 900, the height would be 600, which does not fit, so the width becomes
            // 600*400/900 = 266 and the box 266 by 400.
            int scaledHeight = height * boxWidth / width;
            if (scaledHeight < boxHeight)
            {
                boxHeight = scaledHeight;
            }
            else
            {
                boxWidth = width * boxHeight / height;
            }

            if (boxWidth != width || boxHeight != height)
            {
                pictureBox.Height = boxHeight;
                pictureBox.Width = boxWidth;
            }

            pictureBox.BackgroundImage = image;
            pictureBox.BackgroundImageLayout = ImageLayout.Stretch;
        }

        // The box is centred in its parent, using Panel2's size when the parent is a
        // SplitContainer. For example, a 400 by 300 box in a 500 by 350 area goes to (50,25).
        if (parent != null)
        {
            if (parent is SplitContainer)
            {
                SplitContainer splitContainer = parent as SplitContainer;
                pictureBox.Location = new Point((splitContainer.Panel2.Width - boxWidth) / 2,
                    (splitContainer.Panel2.Height - boxHeight) / 2);
            }
            else
            {
                pictureBox.Location = new Point((parent.Width - boxWidth) / 2, (parent.Height - boxHeight) / 2);
            }
        }

        // Undocking is needed because ApplyTheme docks the box to fill, and a docked box would
        // ignore the size and location set above.
        pictureBox.Dock = DockStyle.None;
        pictureBox.Visible = true;
    }

    /// <summary>
    /// Picks one view for the entry. Before that, the picture box is reset to cover all of Panel2,
    /// so that FitImageToBox measures against the full area. Flickr entries load their medium-size
    /// photo into the picture box.
    /// </summary>
    private void ShowPoiContent(PoiEntry poi)
    {
        if (poi == null)
        {
            this.webPOI.Visible = false;
            this.picBox.Visible = false;
            this.txtRTF.Visible = false;
        }
        else
        {
            this.picBox.Visible = false;
            this.picBox.Location = new Point(0, 0);
            this.picBox.Size = new Size(this.split.Panel2.Width, this.split.Panel2.Height);
            if (poi.Source == PoiEntry.PoiSource.Flickr)
            {
                this.lblNoImg.Visible = false;
                this.webPOI.Visible = false;
                this.txtRTF.Visible = false;
                this.picBox.BringToFront();
                Image image = FormFlickr.LoadMediumImage(poi.FlickrPhoto);
                PanelPOI.FitImageToBox(this.picBox, image);
                this.isRtfFileLoaded = false;
            }
            else if (poi.Source == PoiEntry.PoiSource.Html)
            {
                this.webPOI.Visible = true;
                this.webPOI.BringToFront();
                // The entry's HTML is wrapped in a body and assigned again and again until the
                // browser reports the same DocumentText, with Application.DoEvents pumping
                // messages between tries. It stops after 101 assignments whether or not the text
                // matches.
                string text = string.Format("<html><body>{0}</body></html>", poi.HTML);
                int htmlTries = 0;
                while (this.webPOI.DocumentText != text)
                {
                    this.webPOI.DocumentText = text;
                    htmlTries++;
                    if (htmlTries > 100)
                    {
                        break;
                    }

                    Application.DoEvents();
                    this.webPOI.Update();
                }

                this.isRtfFileLoaded = false;
                this.lblNoImg.Visible = false;
                this.picBox.SendToBack();
            }
            else
            {
                // File-based entry. The extension is lower-cased, and anything from a question
                // mark on is cut off, so ".jpg?size=2" becomes ".jpg". An empty path changes
                // nothing beyond hiding the picture box above.
                string filePath = poi.FilePath.Trim();
                if (!string.IsNullOrEmpty(filePath))
                {
                    string extension = Path.GetExtension(filePath);
                    extension = extension.ToLower().Trim();
                    if (extension.IndexOf("?") > 0)
                    {
                        extension = extension.Substring(0, extension.IndexOf("?"));
                    }

                    // Offers to save edits to an RTF file that is already loaded before any other
                    // file can replace the editor's contents or clear the loaded flag.
                    this.SaveRtfIfModified();
                    if (extension == ".rtf")
                    {
                        this.txtRTF.Visible = true;
                        this.txtRTF.BringToFront();
                        try
                        {
                            // The loaded flag and path are set only after LoadFile succeeds. On
                            // failure the message is shown and the method returns before they
                            // change.
                            this.txtRTF.LoadFile(filePath, RichTextBoxStreamType.RichText);
                            this.txtRTF.Modified = false;
                            this.isRtfFileLoaded = true;
                            this.rtfFilePath = filePath;
                        }
                        catch (Exception ex)
                        {
                            FormMessage.ShowText(ex.Message);
                            return;
                        }

                        this.txtRTF.BackColor = Color.White;
                    }
                    else
                    {
                        // Anything without a web or file scheme is treated as a local path and
                        // handled in this block, which always returns. Only links reach the
                        // browser code below.
                        if (!filePath.StartsWith("http://") && !filePath.StartsWith("https://") &&
                            !filePath.StartsWith("ftp://") && !filePath.StartsWith("file://"))
                        {
                            // A local path that does not exist shows the file icon and a message
                            // naming the file. The label is centred without the 20-pixel minimum
                            // used elsewhere.
                            if (!File.Exists(filePath))
                            {
                                this.lblNoImg.Visible = true;
                                this.picBox.BringToFront();
                                this.picBox.BackgroundImage = Resources.file;
                                this.picBox.BackgroundImageLayout = ImageLayout.Center;
                                this.picBox.Dock = DockStyle.Fill;
                                this.lblNoImg.BringToFront();
                                this.lblNoImg.Text = string.Format(Localizer2.GetLocalizedString("8041"), Path.GetFileName(filePath));
                                this.lblNoImg.Location = new Point((this.picBox.Width - this.lblNoImg.Width) / 2,
                                    this.picBox.Height / 2 + this.picBox.BackgroundImage.Height / 2);
                                this.webPOI.Visible = false;
                                this.txtRTF.Visible = false;
                                this.isRtfFileLoaded = false;
                            }
                            else if (AppHelpers.IsImageFile(filePath) ||
                                     (extension == ".pdf" && this.formMain.Documentation.IsShowPdfChecked()))
                            {
                                if (AppHelpers.IsProjectFile(filePath))
                                {
                                    this.picBox.Visible = false;
                                    this.lblNoImg.Visible = false;
                                    this.webPOI.Visible = false;
                                    this.txtRTF.Visible = false;
                                    this.picBox.BringToFront();
                                    Image image = null;
                                    try
                                    {
                                        image = poi.LoadImageData();
                                    }
                                    catch
                                    {
                                        FormMessage.ShowTextWithIcon(
                                            string.Format(Localizer2.GetLocalizedString("8042"), filePath),
                                            MessageBoxIcon.Hand);
                                        image = Resources.logo_icon_72;
                                    }

                                    PanelPOI.FitImageToBox(this.picBox, image);
                                    this.isRtfFileLoaded = false;
                                }
                                else
                                {
                                    this.webPOI.Visible = true;
                                    Uri fileUri = new Uri("file:///" + filePath);
                                    this.webPOI.Navigate(fileUri);
                                    this.webPOI.Update();
                                    this.lblNoImg.Visible = false;
                                    this.webPOI.BringToFront();
                                    this.isRtfFileLoaded = false;
                                }
                            }
                            else if (AppHelpers.IsScriptFile(filePath))
                            {
                                // Script files get a page with an embedded OBJECT element:
                                // autoStart and full UI parameters, and the path as its URL. The
                                // page is assigned with the same retry loop as HTML. The mouse
                                // flags are cleared on each try, so a press delivered while
                                // DoEvents pumps messages cannot leave the panel in resize or drag
                                // mode.
                                string playerHtml = string.Format(
                                    "<table width=100% height=100%><tr><td align=\"center\"><OBJECT ID=\"WMP\" CLASSID=\"CLSID:6BF52A52-394A-11d3-B153-00C04F79FAA6\">');<PARAM name=\"autoStart\" value=\"true\"/>');<PARAM name=\"UIMode\" value=\"full\"/><PARAM name=\"URL\" value=\"{0}\"/></td></tr></table>",
                                    filePath);
                                this.webPOI.Visible = true;
                                this.webPOI.DocumentText = playerHtml;
                                int playerTries = 0;
                                while (this.webPOI.DocumentText != playerHtml)
                                {
                                    this.webPOI.DocumentText = playerHtml;
                                    this.isResizing = false;
                                    this.isMouseDown = false;
                                    playerTries++;
                                    if (playerTries > 100)
                                    {
                                        break;
                                    }

                                    Application.DoEvents();
                                }

                                this.webPOI.Refresh();
                                this.lblNoImg.Visible = false;
                                this.webPOI.BringToFront();
                                this.isRtfFileLoaded = false;
                            }
                            else if (extension != "" && AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".swf"))
                            {
                                // A .swf file is shown in an object element whose width is the
                                // browser width minus 17, with the path as the movie parameter,
                                // and loaded with the same retry loop.
                                string flashHtml = string.Format(
                                    "<table width=100% height=100%><tr><td align=\"center\"><object width=\"{0}\" type=\"application/x-shockwave-flash\" id=\"FLASH\"><param value=\"{1}\" name=\"movie\" /><param value=\"transparent\" name=\"wmode\" /><param value=\"reg\" name=\"version\" /></object></td></tr></table>",
                                    this.webPOI.Width - 17, filePath);
                                this.webPOI.Visible = true;
                                int flashTries = 0;
                                while (this.webPOI.DocumentText != flashHtml)
                                {
                                    this.webPOI.DocumentText = flashHtml;
                                    this.isResizing = false;
                                    this.isMouseDown = false;
                                    flashTries++;
                                    if (flashTries > 100)
                                    {
                                        break;
                                    }

                                    Application.DoEvents();
                                }

                                this.webPOI.Update();
                                this.lblNoImg.Visible = false;
                                this.webPOI.BringToFront();
                                this.isRtfFileLoaded = false;
                            }
                            else
                            {
                                // Any other local type gets the generic message followed by the
                                // file name. The name goes on a second line when the combined
                                // text, measured in the label's font, is wider than the picture
                                // box. The label is then centred with a 20-pixel minimum.
                                this.lblNoImg.Visible = true;
                                this.picBox.BringToFront();
                                this.lblNoImg.BringToFront();
                                this.lblNoImg.Text = Localizer2.GetLocalizedString("8043");
                                this.picBox.BackgroundImage = Resources.file;
                                this.picBox.BackgroundImageLayout = ImageLayout.Center;
                                this.picBox.Dock = DockStyle.Fill;
                                this.webPOI.Visible = false;
                                this.txtRTF.Visible = false;
                                this.picBox.Visible = true;
                                this.isRtfFileLoaded = false;
                                string label = this.lblNoImg.Text + Path.GetFileName(filePath);
                                int labelX = AppHelpers.MeasureTextWidth(label, this.lblNoImg.Font);
                                if (labelX > this.picBox.Width)
                                {
                                    this.lblNoImg.Text = this.lblNoImg.Text + "\r\n" + Path.GetFileName(filePath);
                                }
                                else
                                {
                                    this.lblNoImg.Text += Path.GetFileName(filePath);
                                }

                                labelX = (this.picBox.Width - this.lblNoImg.Width) / 2;
                                if (labelX < 20)
                                {
                                    labelX = 20;
                                }

                                this.lblNoImg.Location = new Point(labelX,
                                    this.picBox.Height / 2 + this.picBox.BackgroundImage.Height / 2);
                            }

                            return;
                        }

                        // Web and file links always use the browser. Script files get the same
                        // player page as local ones; anything else is loaded by setting Url until
                        // the browser reports that URI, after stopping any current navigation and
                        // allowing navigation. Both loops stop after 101 tries. A path that new
                        // Uri cannot parse throws out of this method.
                        this.webPOI.BringToFront();
                        this.webPOI.Visible = true;
                        if (AppHelpers.IsScriptFile(filePath))
                        {
                            string mediaHtml = string.Format(
                                "<table width=100% height=100%><tr><td align=\"center\"><OBJECT ID=\"WMP\" CLASSID=\"CLSID:6BF52A52-394A-11d3-B153-00C04F79FAA6\">');<PARAM name=\"autoStart\" value=\"true\"/>');<PARAM name=\"UIMode\" value=\"full\"/><PARAM name=\"URL\" value=\"{0}\"/></td></tr></table>",
                                filePath);
                            int mediaTries = 0;
                            while (this.webPOI.DocumentText != mediaHtml)
                            {
                                this.webPOI.DocumentText = mediaHtml;
                                this.isResizing = false;
                                this.isMouseDown = false;
                                mediaTries++;
                                if (mediaTries > 100)
                                {
                                    break;
                                }

                                Application.DoEvents();
                            }
                        }
                        else
                        {
                            this.webPOI.Stop();
                            this.webPOI.AllowNavigation = true;
                            Uri uri = new Uri(filePath);
                            int urlTries = 0;
                            while (this.webPOI.Url != uri)
                            {
                                this.webPOI.Url = uri;
                                urlTries++;
                                if (urlTries > 100)
                                {
                                    break;
                                }

                                Application.DoEvents();
                            }
                        }

                        this.isRtfFileLoaded = false;
                        this.lblNoImg.Visible = false;
                        this.picBox.SendToBack();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the shared palette, then overrides particular colours: white content areas, a white
    /// gradient toolbar, and the palette's highlight and border colours on the two bordered panels.
    /// It also docks the picture box and the editor to fill.
    /// </summary>
    public void ApplyTheme()
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = Color.Transparent;
        this.picBox.Dock = DockStyle.Fill;
        this.txtRTF.Dock = DockStyle.Fill;
        this.lblNoImg.BackColor = Color.White;
        this.picBox.BackColor = Color.White;
        this.toolBar.BackgroundType = BackgroundType.Gradient;
        this.toolBar.BackColor = Color.White;
        this.pnlOut.SetFillColor(NUIManager.Palette.HighlightDark);
        this.pnlPOI.SetBorderColor(NUIManager.Palette.ControlBorder);
    }

    /// <summary>
    /// Keeps the control at least 50 by 30. The inner panel sits 5 pixels inside pnlOut and is 10
    /// pixels smaller in each direction. Its size is stored in innerWidth and innerHeight for the
    /// edge tests, and the working area is 10 pixels smaller again. For example, pnlOut at 610 by
    /// 462 gives an inner panel of 600 by 452 and a working area of 590 by 442.
    /// </summary>
    private void PanelPOI_Resize(object sender, EventArgs e)
    {
        if (base.Width < 50)
        {
            base.Width = 50;
        }

        if (base.Height < 30)
        {
            base.Height = 30;
        }

        this.pnlPOI.Location = new Point(5, 5);
        this.pnlPOI.Size = new Size(this.pnlOut.Width - Spacing, this.pnlOut.Height - Spacing);
        int width = this.pnlPOI.Width;
        int height = this.pnlPOI.Height;
        this.innerWidth = width;
        this.innerHeight = height;
        width -= Spacing;
        height -= Spacing;
        int left = PanelInset;
        int top = PanelInset;
        if (width > 0 && height > 0)
        {
            this.BackColor = Color.Transparent;
            this.picLogo.Location = new Point(left + 1, top + 1);
            // The close button is kept square and at least one font height plus 2 pixels. It is
            // right-aligned 6 pixels inside the inner panel, with the toolbar placed directly to
            // its left.
            int closeSize = this.btnClose.Font.Height + 2;
            if (this.btnClose.Width < closeSize)
            {
                this.btnClose.Size = new Size(closeSize, closeSize);
            }

            this.lblPOI.Location = new Point(left + this.picLogo.Width, top + 1 + (this.picLogo.Height - this.lblPOI.Height) / 2);
            closeSize = this.pnlPOI.Width - 6 - this.btnClose.Width;
            this.btnClose.Location = new Point(closeSize, 7);
            closeSize -= this.toolBar.Width;
            this.toolBar.Location = new Point(closeSize, 5);
            if (this.poiGroup != null)
            {
                if (this.poiGroup.Pois.Count <= 1)
                {
                    this.split.Panel1Collapsed = true;
                }
                else
                {
                    this.split.Panel1Collapsed = false;
                }
            }

            // The split fills the working area below the logo, with a 10-pixel gap on each side.
            // With a 590 by 442 working area and a 42-pixel logo, it becomes 570 by 380 at
            // (15,57).
            this.split.Height = height - 20 - this.picLogo.Height;
            this.split.Width = width - 20;
            this.split.Location = new Point(left + Spacing, top + this.picLogo.Height + Spacing);
            this.lstPOI.BackColor = Color.White;
            // The placeholder label is positioned again: under the icon when the picture box has a
            // background image, otherwise at mid-height of Panel2, 20 pixels from the left.
            if (this.picBox.BackgroundImage != null)
            {
                closeSize = (this.picBox.Width - this.lblNoImg.Width) / 2;
                if (closeSize < 20)
                {
                    closeSize = 20;
                }

                int labelTop = this.picBox.Height / 2 + this.picBox.BackgroundImage.Height / 2;
                this.lblNoImg.Location = new Point(closeSize, labelTop);
            }
            else
            {
                this.lblNoImg.Location = new Point(20, this.split.Panel2.Height / 2);
            }

            // Project-file images are shown again so that FitImageToBox refits them to the new
            // Panel2 size. HTML entries and other files keep their current view.
            if (this.poiGroup != null && this.poiGroup.Pois != null && this.poiGroup.Pois.Count > 0 &&
                this.lstPOI.SelectedPoi != null && this.lstPOI.SelectedPoi.Source != PoiEntry.PoiSource.Html &&
                AppHelpers.IsProjectFile(this.lstPOI.SelectedPoi.FilePath))
            {
                this.ShowPoiContent(this.lstPOI.SelectedPoi);
            }
        }
    }

    /// <summary>
    /// Offers to save RTF edits, then hides the panel. If the group has no entries left,
    /// gclass35_0.RemovePoiFromGroup is called with the group key. Its out flag decides between a
    /// full RefreshViewer and a plain refresh of the viewer window.
    /// </summary>
    private void btnClose_Click(object sender, EventArgs e)
    {
        this.SaveRtfIfModified();
        this.HidePanel();
        var isEmptyPOI = false;

        if (this.poiGroup != null && this.poiGroup.Pois != null && this.poiGroup.Pois.Count == 0)
        {
            this.formMain.gclass35_0.RemovePoiFromGroup(this.poiGroup.GroupKey, null, out isEmptyPOI);
        }

        if (isEmptyPOI)
        {
            this.formMain.RefreshViewer();
        }
        else
        {
            this.formMain.tgis_ViewerWnd_0.Refresh();
        }
    }

    private void removePoiCommand_Click(object sender, CommandEventArgs e)
    {
        // While the realtime run manager's method_0 returns true, this command only shows the
        // manager's help, as do add, edit, drop and paste.
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
        else
        {
            try
            {
                if (this.lstPOI.SelectedPoi != null)
                {
                    string name = this.lstPOI.SelectedPoi.Name;
                    // After confirmation, the entry is taken out of the project and then out of
                    // the list. The index is read before the list removal so the neighbouring
                    // entry can be selected. Deleting index 2 of 3 leaves 2 entries and selects
                    // index 1. An empty group hides the main form's POI panel. Any exception goes
                    // to the error dialog.
                    if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("8044"), name),
                            MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                    {
                        PoiEntry poi = this.lstPOI.SelectedPoi;
                        this.RemovePoiFromProject(poi, out var flag);
                        int selectedIndex = this.lstPOI.SelectedIndex;
                        this.lstPOI.RemovePoi(poi);
                        if (this.poiGroup.Pois.Count > 0)
                        {
                            if (selectedIndex >= this.poiGroup.Pois.Count)
                            {
                                selectedIndex = this.poiGroup.Pois.Count - 1;
                            }

                            this.lstPOI.SelectItem(selectedIndex);
                            this.ShowPoiContent(this.lstPOI.SelectedPoi);
                        }

                        this.dataChanged = true;
                        this.formMain.Documentation.MarkDirty();
                        this.formMain.Documentation.RefreshPois();
                        if (this.poiGroup.Pois.Count == 0)
                        {
                            this.formMain.PoiPanel.Visible = false;
                            this.formMain.tgis_ViewerWnd_0.Refresh();
                        }

                        this.formMain.RefreshAttributesAsync();
                        // The flag from RemovePoiFromProject is true when a group entry or a map
                        // shape was removed. Only then is the whole viewer refreshed.
                        if (flag)
                        {
                            this.formMain.RefreshViewer();
                        }
                    }
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7768"), MessageBoxIcon.Hand);
                }
            }
            catch (Exception err)
            {
                AppHelpers.ShowErrorDialog(err, null);
            }
        }
    }

    /// <summary>
    /// Finds the entry in the main form's POI list by reference and removes only the first match.
    /// Null and Flickr entries, and entries not in the list, leave everything unchanged with the
    /// flag false.
    /// </summary>
    private void RemovePoiFromProject(PoiEntry poi, out bool flag)
    {
        flag = false;
        if (poi == null)
        {
            return;
        }
        else if (poi.Source == PoiEntry.PoiSource.Flickr)
        {
            return;
        }
        else
        {
            int index = 0;
            while (index < this.formMain.GetPOIs().Count)
            {
                if (this.formMain.GetPOIs()[index] != poi)
                {
                    index++;
                }
                else
                {
                    // An entry with an entity id is also removed from its group through
                    // gclass35_0. An entry with a coordinate has its shape deleted by Uid from the
                    // vector layer the viewer holds under the fixed POI layer name. Either change
                    // sets the flag.
                    if (!string.IsNullOrEmpty(poi.EntityID))
                    {
                        this.formMain.gclass35_0.RemovePoiFromGroup(poi.EntityID, poi, out var flag3);
                        if (flag3)
                        {
                            flag = true;
                        }
                    }

                    if (poi.HasCoordinate)
                    {
                        TatukGIS.NDK.TGIS_LayerVector layerVector =
                            (TatukGIS.NDK.TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get("__PCSWMM_POI_Layer__");
                        if (layerVector != null)
                        {
                            layerVector.Delete(poi.Uid);
                            flag = true;
                        }
                    }

                    this.formMain.GetPOIs().RemoveAt(index);
                    return;
                }
            }
        }
    }

    private void addPoiCommand_Click(object sender, CommandEventArgs e)
    {
        // Before adding, the project notes file must exist; otherwise
        // Documentation.EnsureProjectOpen runs, and a false result cancels. The new entry carries
        // the group key as its entity id. The dialog may return a different entry object, which is
        // what gets stored.
        if (!this.formMain.GetRealtimeRunManager().method_0())
        {
            if (this.poiGroup != null)
            {
                if (string.IsNullOrEmpty(this.formMain.GetNotes()) ||
                    !File.Exists(this.formMain.GetNotes()))
                {
                    if (!this.formMain.Documentation.EnsureProjectOpen())
                    {
                        return;
                    }
                }

                PoiEntry newPoi = new PoiEntry
                {
                    EntityID = this.poiGroup.GroupKey
                };
                FormAddPOI formAddPOI = new FormAddPOI(this.formMain)
                {
                    poi = newPoi
                };
                if (formAddPOI.ShowDialog() == DialogResult.OK)
                {
                    if (formAddPOI.poi != null)
                    {
                        newPoi = formAddPOI.poi;
                        this.poiGroup.Pois.Add(newPoi);
                        this.formMain.GetPOIs().Add(newPoi);
                    }

                    // After OK, the list reloads with the last entry selected and the
                    // documentation is marked dirty, even when the dialog returned no entry.
                    // Attributes refresh only when the attribute control is showing a POI group.
                    if (this.poiGroup.Pois.Count > 1)
                    {
                        this.split.Panel1Collapsed = false;
                    }

                    this.currentIndex = this.poiGroup.Pois.Count - 1;
                    this.LoadPoiList();
                    this.dataChanged = true;
                    this.formMain.Documentation.MarkDirty();
                    this.formMain.Documentation.RefreshPois();
                    if (this.formMain.attrCtrl.IsShowingPoiGroup())
                    {
                        this.formMain.RefreshAttributesAsync();
                    }
                }
            }
        }
        else
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
    }

    private void editPoiCommand_Click(object sender, CommandEventArgs e)
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
        else
        {
            // Edits the selected entry in the same dialog. The result becomes the list's selection
            // before LoadPoiList reloads and reselects by currentIndex.
            if (this.lstPOI.SelectedPoi != null)
            {
                PoiEntry selectedPoi = this.lstPOI.SelectedPoi;
                FormAddPOI formAddPOI = new FormAddPOI(this.formMain)
                {
                    poi = selectedPoi
                };
                if (formAddPOI.ShowDialog() == DialogResult.OK)
                {
                    this.lstPOI.SelectedPoi = formAddPOI.poi;
                    this.LoadPoiList();
                    this.dataChanged = true;
                    this.formMain.Documentation.MarkDirty();
                    this.formMain.Documentation.RefreshPois();
                    if (this.formMain.attrCtrl.IsShowingPoiGroup())
                    {
                        this.formMain.RefreshAttributesAsync();
                    }
                }
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7768"), MessageBoxIcon.Hand);
            }
        }
    }

    /// <summary>
    /// Wired to both a double-click on the picture box and a double-click on a list item. It opens
    /// the selected entry's FilePath through AppHelpers.OpenFileInBackground.
    /// </summary>
    private void picBox_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (this.lstPOI.SelectedPoi != null)
        {
            AppHelpers.OpenFileInBackground(this.lstPOI.SelectedPoi.FilePath);
        }
    }

    internal void txtRTF_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Control || e.KeyValue == 17)
        {
            this.isControlKeyDown = true;
        }

        if (this.isControlKeyDown)
        {
            if (e.KeyCode == Keys.B)
            {
                this.ToggleBold();
            }
            else if (e.KeyCode == Keys.I)
            {
                this.ToggleItalic();
            }
            else if (e.KeyCode == Keys.U)
            {
                this.ToggleUnderline();
            }
        }
    }

    private void txtRTF_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Control || e.KeyValue == 17)
        {
            this.isControlKeyDown = false;
        }
    }

    /// <summary>
    /// XOR flips only the bold bit and keeps the other style bits, so Bold|Italic becomes Italic
    /// and Italic becomes Bold|Italic. RichTextBox returns a null SelectionFont when the selection
    /// mixes fonts, and then nothing changes. The underline and italic toggles below follow the
    /// same pattern.
    /// </summary>
    private void ToggleBold()
    {
        Font selectionFont = this.txtRTF.SelectionFont;
        if (this.txtRTF.SelectionFont != null)
        {
            FontStyle fontStyle = this.txtRTF.SelectionFont.Style;
            fontStyle ^= FontStyle.Bold;
            this.txtRTF.SelectionFont = new Font(selectionFont.FontFamily, selectionFont.Size, fontStyle);
        }
    }

    private void ToggleUnderline()
    {
        Font selectionFont = this.txtRTF.SelectionFont;
        if (this.txtRTF.SelectionFont != null)
        {
            FontStyle fontStyle = this.txtRTF.SelectionFont.Style;
            fontStyle ^= FontStyle.Underline;
            this.txtRTF.SelectionFont = new Font(selectionFont.FontFamily, selectionFont.Size, fontStyle);
        }
    }

    private void ToggleItalic()
    {
        Font selectionFont = this.txtRTF.SelectionFont;
        if (this.txtRTF.SelectionFont != null)
        {
            FontStyle fontStyle = this.txtRTF.SelectionFont.Style;
            fontStyle ^= FontStyle.Italic;
            this.txtRTF.SelectionFont = new Font(selectionFont.FontFamily, selectionFont.Size, fontStyle);
        }
    }

    /// <summary>
    /// Works out which menu command was clicked by comparing its caption with the localized strings
    /// set in the constructor. Any exception from the editor or a dialog is shown in a message box.
    /// </summary>
    private void contextMenu_CommandClick(object sender, CommandEventArgs e)
    {
        string caption = e.Command.Properties.Text;
        try
        {
            if (caption == Localizer2.GetLocalizedString("5854"))
            {
                this.txtRTF.Undo();
            }
            else if (caption == Localizer2.GetLocalizedString("6255"))
            {
                this.txtRTF.Redo();
            }
            else if (caption == Localizer2.GetLocalizedString("451"))
            {
                this.txtRTF.Copy();
            }
            else if (caption == Localizer2.GetLocalizedString("2288"))
            {
                this.txtRTF.Cut();
            }
            else if (caption == Localizer2.GetLocalizedString("993"))
            {
                this.txtRTF.Paste();
            }
            else if (caption == Localizer2.GetLocalizedString("13"))
            {
                this.txtRTF.SelectAll();
            }
            else if (caption == Localizer2.GetLocalizedString("202"))
            {
                this.indentNoneCommand.Checked = true;
                this.indent10Command.Checked = false;
                this.indent20Command.Checked = false;
                this.indent5Command.Checked = false;
                this.txtRTF.SelectionIndent = 0;
            }
            else if (caption == Localizer2.GetLocalizedString("8024"))
            {
                this.indentNoneCommand.Checked = false;
                this.indent10Command.Checked = false;
                this.indent20Command.Checked = false;
                this.indent5Command.Checked = true;
                this.txtRTF.SelectionIndent = 5;
            }
            else if (caption == Localizer2.GetLocalizedString("8025"))
            {
                this.indentNoneCommand.Checked = false;
                this.indent10Command.Checked = true;
                this.indent20Command.Checked = false;
                this.indent5Command.Checked = false;
                this.txtRTF.SelectionIndent = Spacing;
            }
            else if (caption == Localizer2.GetLocalizedString("8026"))
            {
                this.indentNoneCommand.Checked = false;
                this.indent10Command.Checked = false;
                this.indent20Command.Checked = true;
                this.indent5Command.Checked = false;
                this.txtRTF.SelectionIndent = 20;
            }
            else if (caption == Localizer2.GetLocalizedString("3214"))
            {
                this.alignCenterCommand.Checked = false;
                this.alignLeftCommand.Checked = true;
                this.alignRightCommand.Checked = false;
                this.txtRTF.SelectionAlignment = HorizontalAlignment.Left;
            }
            else if (caption == Localizer2.GetLocalizedString("8028"))
            {
                this.alignCenterCommand.Checked = true;
                this.alignLeftCommand.Checked = false;
                this.alignRightCommand.Checked = false;
                this.txtRTF.SelectionAlignment = HorizontalAlignment.Center;
            }
            else if (caption == Localizer2.GetLocalizedString("3215"))
            {
                this.alignCenterCommand.Checked = false;
                this.alignLeftCommand.Checked = false;
                this.alignRightCommand.Checked = true;
                this.txtRTF.SelectionAlignment = HorizontalAlignment.Right;
            }
            else if (caption == Localizer2.GetLocalizedString("8029"))
            {
                // Bullets toggle their own check mark. Turning them on also sets the bullet indent
                // to Spacing; turning them off removes bullets from the selection.
                this.bulletsCommand.Checked = !this.bulletsCommand.Checked;
                if (this.bulletsCommand.Checked)
                {
                    this.txtRTF.BulletIndent = Spacing;
                    this.txtRTF.SelectionBullet = true;
                }
                else
                {
                    this.txtRTF.SelectionBullet = false;
                }
            }
            else if (caption == Localizer2.GetLocalizedString("8030"))
            {
                this.boldCommand.Checked = !this.boldCommand.Checked;
                this.ToggleBold();
            }
            else if (caption == Localizer2.GetLocalizedString("8031"))
            {
                this.underlineCommand.Checked = !this.underlineCommand.Checked;
                this.ToggleUnderline();
            }
            else if (caption == Localizer2.GetLocalizedString("8032"))
            {
                this.italicCommand.Checked = !this.italicCommand.Checked;
                this.ToggleItalic();
            }
            else if (caption == Localizer2.GetLocalizedString("8033"))
            {
                // The font dialog opens only when the selection has a single font, starting from
                // that font. The colour dialog below starts from the selection colour.
                Font selectionFont = this.txtRTF.SelectionFont;
                if (selectionFont != null)
                {
                    FontDialog fontDialog = new FontDialog
                    {
                        Font = selectionFont
                    };
                    if (fontDialog.ShowDialog() == DialogResult.OK)
                    {
                        this.txtRTF.SelectionFont = fontDialog.Font;
                    }
                }
            }
            else if (caption == Localizer2.GetLocalizedString("8034"))
            {
                ColorDialog colorDialog = new ColorDialog
                {
                    Color = this.txtRTF.SelectionColor
                };
                if (colorDialog.ShowDialog() == DialogResult.OK)
                {
                    this.txtRTF.SelectionColor = colorDialog.Color;
                }
            }
            else if (caption == Localizer2.GetLocalizedString("8035"))
            {
                this.InsertImage();
            }
        }
        catch (Exception e2)
        {
            FormMessage.ShowTextWithIcon(e2.Message, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Loads the chosen image, puts it on the system clipboard (replacing whatever was there) and
    /// pastes it into the editor as a bitmap, if the editor accepts that format. Cancelling leaves
    /// FileName empty, so nothing is inserted. The file filter comes from
    /// AppHelpers.GetApplicationTitle.
    /// </summary>
    private void InsertImage()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Title = Localizer2.GetLocalizedString("8045");
            openFileDialog.Filter = AppHelpers.GetApplicationTitle();
            openFileDialog.FilterIndex = 1;
            openFileDialog.ShowDialog();
            if (!(openFileDialog.FileName == ""))
            {
                Image image = Image.FromFile(openFileDialog.FileName);
                Clipboard.SetDataObject(image);
                DataFormats.Format format = DataFormats.GetFormat(DataFormats.Bitmap);
                if (this.txtRTF.CanPaste(format))
                {
                    this.txtRTF.Paste(format);
                }
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }
        finally
        {
            openFileDialog.Dispose();
        }
    }

    /// <summary>
    /// Sets enabled states from the editor: undo and redo availability, copy and cut from
    /// SelectedText, paste when the clipboard holds an image or text, and select-all when the
    /// editor has text. Check marks are only ever set here. Indent values other than 0, 5, 10 and
    /// 20 check no item.
    /// </summary>
    private void UpdateContextMenuStates()
    {
        this.redoCommand.Enabled = this.txtRTF.CanRedo;
        this.undoCommand.Enabled = this.txtRTF.CanUndo;
        this.copyCommand.Enabled = this.txtRTF.SelectedText != null;
        this.cutCommand.Enabled = this.copyCommand.Enabled;
        this.pasteCommand.Enabled = (Clipboard.ContainsImage() || AppHelpers.ClipboardHasText());
        this.selectAllCommand.Enabled = this.txtRTF.Text != "";
        int selectionIndent = this.txtRTF.SelectionIndent;
        if (selectionIndent <= 5)
        {
            if (selectionIndent != 0)
            {
                if (selectionIndent == 5)
                {
                    this.indent5Command.Checked = true;
                }
            }
            else
            {
                this.indentNoneCommand.Checked = true;
            }
        }
        else if (selectionIndent != 10)
        {
            if (selectionIndent == 20)
            {
                this.indent20Command.Checked = true;
            }
        }
        else
        {
            this.indent10Command.Checked = true;
        }

        switch (this.txtRTF.SelectionAlignment)
        {
            case HorizontalAlignment.Left:
                this.alignLeftCommand.Checked = true;
                break;
            case HorizontalAlignment.Right:
                this.alignRightCommand.Checked = true;
                break;
            case HorizontalAlignment.Center:
                this.alignCenterCommand.Checked = true;
                break;
        }

        if (this.txtRTF.SelectionBullet)
        {
            this.bulletsCommand.Checked = true;
        }

        Font selectionFont = this.txtRTF.SelectionFont;
        if (selectionFont != null && selectionFont.Bold)
        {
            this.boldCommand.Checked = true;
        }

        if (selectionFont != null && selectionFont.Italic)
        {
            this.italicCommand.Checked = true;
        }

        if (selectionFont != null && selectionFont.Underline)
        {
            this.underlineCommand.Checked = true;
        }
    }

    private void txtRTF_MouseUp(object sender, MouseEventArgs e)
    {
        // A right click refreshes the menu's states and opens the menu at the screen cursor
        // position.
        if (e.Button == MouseButtons.Right)
        {
            this.UpdateContextMenuStates();
            this.contextMenu.Show(Cursor.Position);
        }
    }

    /// <summary>
    /// Wired to both this control and the list. A file drop adds one entry per path. .lnk shortcuts
    /// are resolved through PathStore, and .url files are read for the URL key in the
    /// InternetShortcut section. A shortcut that resolves to an empty string is skipped.
    /// </summary>
    private void PanelPOI_DragDrop(object sender, DragEventArgs e)
    {
        if (e.Data != null)
        {
            if (this.formMain.GetRealtimeRunManager().method_0())
            {
                this.formMain.GetRealtimeRunManager().ShowHelp();
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length != 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        string text = files[i];
                        if (text != null && text != "")
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(text), ".lnk"))
                            {
                                PathStore shortcut = new PathStore(text);
                                text = shortcut.FilePath;
                                if (text == "")
                                {
                                    continue;
                                }
                            }
                            else if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(text), ".url"))
                            {
                                IniFile iniFile = new IniFile(text);
                                text = iniFile.ReadSetting("InternetShortcut", "URL", "");
                                if (text == "")
                                {
                                    continue;
                                }
                            }

                            // Duplicates are found by case-insensitive comparison with the
                            // FilePath of every entry already in the group. A duplicate shows a
                            // message and is skipped; the other dropped paths are still processed.
                            bool alreadyListed = false;
                            for (int j = 0; j < this.poiGroup.Pois.Count; j++)
                            {
                                PoiEntry existing = this.poiGroup.Pois[j];
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(existing.FilePath, text))
                                {
                                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2388"), text),
                                        MessageBoxIcon.Asterisk);
                                    alreadyListed = true;
                                    break;
                                }
                            }

                            if (!alreadyListed)
                            {
                                // Each added path's directory is stored in locationPaths slot 7.
                                // The entry is named after the file name without its extension and
                                // added to both the group and the main form's list.
                                this.formMain.locationPaths.SetPath(7, Path.GetDirectoryName(text));
                                PoiEntry newPoi = new PoiEntry(text, this.poiGroup.GroupKey, Path.GetFileNameWithoutExtension(text));
                                this.poiGroup.Pois.Add(newPoi);
                                this.formMain.GetPOIs().Add(newPoi);
                            }
                        }
                    }

                    if (this.poiGroup.Pois.Count > 1)
                    {
                        this.split.Panel1Collapsed = false;
                    }

                    this.currentIndex = this.poiGroup.Pois.Count - 1;
                    this.LoadPoiList();
                    this.formMain.Documentation.MarkDirty();
                    this.formMain.Documentation.RefreshPois();
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                string droppedText;
                try
                {
                    droppedText = (string)e.Data.GetData(DataFormats.Text);
                }
                catch (Exception ex)
                {
                    FormMessage.ShowText(ex.Message);
                    return;
                }

                if (droppedText == null)
                {
                    return;
                }

                droppedText = droppedText.Trim();
                PoiEntry newPoi = new PoiEntry
                {
                    EntityID = this.poiGroup.GroupKey
                };
                if (!droppedText.StartsWith("http://") && !droppedText.StartsWith("https://") && !droppedText.StartsWith("ftp://") &&
                    !droppedText.StartsWith("file:///"))
                {
                    if (droppedText.StartsWith("<"))
                    {
                        newPoi.Source = PoiEntry.PoiSource.Html;
                        newPoi.HTML = droppedText;
                        FormAddPOI formAddPOI = new FormAddPOI(this.formMain)
                        {
                            poi = newPoi
                        };
                        if (formAddPOI.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }

                        if (formAddPOI.poi != null)
                        {
                            newPoi = formAddPOI.poi;
                        }
                    }
                    else if (!POIControl.SaveRtfAsNewFile(newPoi, droppedText, this.txtRTF))
                    {
                        return;
                    }
                }
                else
                {
                    newPoi.Source = PoiEntry.PoiSource.File;
                    newPoi.FilePath = droppedText;
                    newPoi.Name = droppedText;
                }

                newPoi.UpdateMediaType();
                this.poiGroup.Pois.Add(newPoi);
                this.formMain.GetPOIs().Add(newPoi);
                if (this.poiGroup.Pois.Count > 1)
                {
                    this.split.Panel1Collapsed = false;
                }

                this.currentIndex = this.poiGroup.Pois.Count - 1;
                this.LoadPoiList();
                this.formMain.Documentation.MarkDirty();
                this.formMain.Documentation.RefreshPois();
            }

            // Selects the last list item. This runs on every drop that passes the realtime check,
            // including drops that carry neither files nor text.
            this.lstPOI.SelectItem(this.lstPOI.GetPoiCount() - 1);
        }
    }

    private void PanelPOI_DragEnter(object sender, DragEventArgs e)
    {
        // File lists and text are accepted as copies; any other data is refused, matching what
        // PanelPOI_DragDrop can handle.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effect = DragDropEffects.Copy;
        }
        else if (e.Data.GetDataPresent(DataFormats.Text))
        {
            e.Effect = DragDropEffects.Copy;
        }
        else
        {
            e.Effect = DragDropEffects.None;
        }
    }

    /// <summary>
    /// Shared by the panel and the browser. After loading, whenever the browser is not visible,
    /// whether because it was hidden itself or because the whole panel was hidden, it loads
    /// about:blank so the previous page is unloaded. isResizing is cleared only when no button is
    /// held.
    /// </summary>
    private void PanelPOI_VisibleChanged(object sender, EventArgs e)
    {
        if (this.isLoading)
        {
            this.isResizing = false;
            this.isMouseDown = false;
        }
        else if (!this.webPOI.Visible)
        {
            Uri uri = new Uri("about:blank");
            this.webPOI.Navigate(uri);
            this.webPOI.Refresh();
            if (!this.isMouseDown)
            {
                this.isResizing = false;
            }
        }
    }

    /// <summary>
    /// Follows the drag-and-drop logic with the clipboard as its source: a file drop list first,
    /// then text, and otherwise a message that there is nothing to paste. The documentation is
    /// marked dirty after each added file, but RefreshPois runs only on the text path.
    /// </summary>
    private void pasteClipboardCommand_Click(object sender, CommandEventArgs e)
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
        else
        {
            if (Clipboard.ContainsFileDropList())
            {
                StringCollection fileDropList = Clipboard.GetFileDropList();
                string[] files = new string[fileDropList.Count];
                for (int i = 0; i < fileDropList.Count; i++)
                {
                    files[i] = fileDropList[i];
                }

                if (files != null && files.Length != 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        string text = files[i];
                        if (text != null && text != "")
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(text), ".lnk"))
                            {
                                PathStore shortcut = new PathStore(text);
                                text = shortcut.FilePath;
                                if (text == "")
                                {
                                    continue;
                                }
                            }
                            else if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(text), ".url"))
                            {
                                IniFile iniFile = new IniFile(text);
                                text = iniFile.ReadSetting("InternetShortcut", "URL", "");
                                if (text == "")
                                {
                                    continue;
                                }
                            }

                            bool alreadyListed = false;
                            for (int j = 0; j < this.poiGroup.Pois.Count; j++)
                            {
                                PoiEntry existing = this.poiGroup.Pois[j];
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(existing.FilePath, text))
                                {
                                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2388"), text),
                                        MessageBoxIcon.Asterisk);
                                    alreadyListed = true;
                                    break;
                                }
                            }

                            if (!alreadyListed)
                            {
                                this.formMain.locationPaths.SetPath(7, Path.GetDirectoryName(text));
                                PoiEntry newPoi = new PoiEntry(text, this.poiGroup.GroupKey, Path.GetFileNameWithoutExtension(text));
                                this.poiGroup.Pois.Add(newPoi);
                                this.formMain.GetPOIs().Add(newPoi);
                                this.formMain.Documentation.MarkDirty();
                            }
                        }
                    }

                    if (this.poiGroup.Pois.Count > 1)
                    {
                        this.split.Panel1Collapsed = false;
                    }

                    this.currentIndex = this.poiGroup.Pois.Count - 1;
                    this.LoadPoiList();
                }
            }
            else if (AppHelpers.ClipboardHasText())
            {
                string clipboardText;
                try
                {
                    clipboardText = Clipboard.GetText();
                }
                catch (Exception ex)
                {
                    FormMessage.ShowText(ex.Message);
                    return;
                }

                if (clipboardText == null)
                {
                    return;
                }

                clipboardText = clipboardText.Trim();
                PoiEntry newPoi = new PoiEntry
                {
                    EntityID = this.poiGroup.GroupKey
                };
                if (!clipboardText.StartsWith("http://") && !clipboardText.StartsWith("https://") && !clipboardText.StartsWith("ftp://") &&
                    !clipboardText.StartsWith("file:///"))
                {
                    if (clipboardText.StartsWith("<"))
                    {
                        newPoi.Source = PoiEntry.PoiSource.Html;
                        newPoi.HTML = clipboardText;
                        FormAddPOI formAddPOI = new FormAddPOI(this.formMain)
                        {
                            poi = newPoi
                        };
                        if (formAddPOI.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }

                        if (formAddPOI.poi != null)
                        {
                            newPoi = formAddPOI.poi;
                        }
                    }
                    else if (!POIControl.SaveRtfAsNewFile(newPoi, clipboardText, this.txtRTF))
                    {
                        return;
                    }
                }
                else
                {
                    newPoi.Source = PoiEntry.PoiSource.File;
                    newPoi.FilePath = clipboardText;
                    // A link whose file name part is empty, such as a URL ending in a slash, is
                    // named by its full text.
                    string entryName = Path.GetFileNameWithoutExtension(clipboardText);
                    if (entryName == "")
                    {
                        entryName = clipboardText;
                    }

                    newPoi.Name = entryName;
                }

                newPoi.UpdateMediaType();
                this.poiGroup.Pois.Add(newPoi);
                this.formMain.GetPOIs().Add(newPoi);
                this.formMain.Documentation.MarkDirty();
                this.formMain.Documentation.RefreshPois();
                if (this.poiGroup.Pois.Count > 1)
                {
                    this.split.Panel1Collapsed = false;
                }

                this.currentIndex = this.poiGroup.Pois.Count - 1;
                this.LoadPoiList();
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8047"), MessageBoxIcon.Hand);
            }

            // Selects the last list item, including after the message shown when the clipboard
            // held nothing usable.
            this.lstPOI.SelectItem(this.lstPOI.GetPoiCount() - 1);
        }
    }

    internal bool IsRtfFocused()
    {
        // True only while the rich-text editor is both visible and holds the keyboard focus.
        return this.txtRTF.Visible && this.txtRTF.Focused;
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
    /// Builds the designer layout with English captions, which the constructor then replaces with
    /// localized text. The press, move and release handlers are attached to pnlOut, pnlPOI, the
    /// logo and the title label, so dragging works from any of them. The list has its own drag
    /// handlers so that drops onto it also add entries.
    /// </summary>
    private void InitializeComponent()
    {
        this.contextMenu = new TimedContextMenu();
        this.undoCommand = new NCommand();
        this.redoCommand = new NCommand();
        this.copyCommand = new NCommand();
        this.cutCommand = new NCommand();
        this.pasteCommand = new NCommand();
        this.selectAllCommand = new NCommand();
        this.indentCommand = new NCommand();
        this.indentNoneCommand = new NCommand();
        this.indent5Command = new NCommand();
        this.indent10Command = new NCommand();
        this.indent20Command = new NCommand();
        this.alignCommand = new NCommand();
        this.alignLeftCommand = new NCommand();
        this.alignCenterCommand = new NCommand();
        this.alignRightCommand = new NCommand();
        this.bulletsCommand = new NCommand();
        this.fontCommand = new NCommand();
        this.boldCommand = new NCommand();
        this.underlineCommand = new NCommand();
        this.italicCommand = new NCommand();
        this.setFontCommand = new NCommand();
        this.setColorCommand = new NCommand();
        this.insertImageCommand = new NCommand();
        this.pnlPOI = new BorderedPanel();
        this.btnClose = new NButton();
        this.picLogo = new PictureBox();
        this.split = new SplitContainer();
        this.lstPOI = new POIList();
        this.txtRTF = new RichTextBox();
        this.picBox = new PictureBox();
        this.lblNoImg = new Label();
        this.toolBar = new StyledToolbar();
        this.pasteClipboardCommand = new NCommand();
        this.addPoiCommand = new NCommand();
        this.removePoiCommand = new NCommand();
        this.editPoiCommand = new NCommand();
        this.lblPOI = new Label();
        this.pnlOut = new BorderedPanel();
        this.pnlPOI.SuspendLayout();
        ((ISupportInitialize)this.picLogo).BeginInit();
        this.split.Panel1.SuspendLayout();
        this.split.Panel2.SuspendLayout();
        this.split.SuspendLayout();
        ((ISupportInitialize)this.picBox).BeginInit();
        this.pnlOut.SuspendLayout();
        base.SuspendLayout();
        this.contextMenu.Commands.AddRange(new NCommand[]
        {
            this.undoCommand,
            this.redoCommand,
            this.copyCommand,
            this.cutCommand,
            this.pasteCommand,
            this.selectAllCommand,
            this.indentCommand,
            this.alignCommand,
            this.bulletsCommand,
            this.fontCommand,
            this.insertImageCommand
        });
        this.contextMenu.CommandClick += this.contextMenu_CommandClick;
        this.undoCommand.Properties.Text = "Undo";
        this.redoCommand.Properties.Text = "Redo";
        this.copyCommand.Properties.BeginGroup = true;
        this.copyCommand.Properties.Text = "Copy";
        this.cutCommand.Properties.Text = "Cut";
        this.pasteCommand.Properties.Text = "Paste";
        this.selectAllCommand.Properties.BeginGroup = true;
        this.selectAllCommand.Properties.Text = "Select All";
        this.indentCommand.Commands.AddRange(new NCommand[]
        {
            this.indentNoneCommand,
            this.indent5Command,
            this.indent10Command,
            this.indent20Command
        });
        this.indentCommand.Properties.BeginGroup = true;
        this.indentCommand.Properties.Text = "Indent";
        this.indentNoneCommand.Properties.Text = "None";
        this.indent5Command.Properties.Text = "5 pts";
        this.indent10Command.Properties.Text = "10 pts";
        this.indent20Command.Properties.Text = "20 pts";
        this.alignCommand.Commands.AddRange(new NCommand[]
        {
            this.alignLeftCommand,
            this.alignCenterCommand,
            this.alignRightCommand
        });
        this.alignCommand.Properties.Text = "Align";
        this.alignLeftCommand.Properties.Text = "Left";
        this.alignCenterCommand.Properties.Text = "Center";
        this.alignRightCommand.Properties.Text = "Right";
        this.bulletsCommand.Properties.BeginGroup = true;
        this.bulletsCommand.Properties.Text = "Bullets";
        this.fontCommand.Commands.AddRange(new NCommand[]
        {
            this.boldCommand,
            this.underlineCommand,
            this.italicCommand,
            this.setFontCommand,
            this.setColorCommand
        });
        this.fontCommand.Properties.BeginGroup = true;
        this.fontCommand.Properties.Text = "Font";
        this.boldCommand.Properties.Text = "Bold";
        this.underlineCommand.Properties.Text = "Underline";
        this.italicCommand.Properties.Text = "Italic";
        this.setFontCommand.Properties.BeginGroup = true;
        this.setFontCommand.Properties.Text = "Set Font...";
        this.setColorCommand.Properties.BeginGroup = true;
        this.setColorCommand.Properties.Text = "Set Color...";
        this.insertImageCommand.Properties.BeginGroup = true;
        this.insertImageCommand.Properties.Text = "Insert Image...";
        this.pnlPOI.SetBorderLine(BorderStyle.FixedSingle);
        this.pnlPOI.Controls.Add(this.btnClose);
        this.pnlPOI.Controls.Add(this.picLogo);
        this.pnlPOI.Controls.Add(this.split);
        this.pnlPOI.Controls.Add(this.toolBar);
        this.pnlPOI.Controls.Add(this.lblPOI);
        this.pnlPOI.SetCornerRadius(6);
        this.pnlPOI.Location = new Point(39, 3);
        this.pnlPOI.Name = "pnlPOI";
        this.pnlPOI.Size = new Size(443, 407);
        this.pnlPOI.TabIndex = 15;
        this.pnlPOI.MouseMove += this.pnlOut_MouseMove;
        this.pnlPOI.MouseDown += this.pnlOut_MouseDown;
        this.pnlPOI.MouseUp += this.pnlOut_MouseUp;
        this.btnClose.ButtonProperties.BorderOffset = 0;
        this.btnClose.ButtonProperties.ShowFocusRect = false;
        this.btnClose.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.btnClose.Location = new Point(414, 14);
        this.btnClose.Margin = new Padding(0);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(22, 22);
        this.btnClose.TabIndex = 56;
        this.btnClose.UseVisualStyleBackColor = false;
        this.picLogo.BackColor = Color.White;
        this.picLogo.BackgroundImage = Resources.POI_32;
        this.picLogo.BackgroundImageLayout = ImageLayout.Center;
        this.picLogo.Location = new Point(6, 6);
        this.picLogo.Name = "picLogo";
        this.picLogo.Size = new Size(42, 42);
        this.picLogo.TabIndex = 2;
        this.picLogo.TabStop = false;
        this.picLogo.MouseMove += this.pnlOut_MouseMove;
        this.picLogo.MouseDown += this.pnlOut_MouseDown;
        this.picLogo.MouseUp += this.pnlOut_MouseUp;
        this.split.BackColor = Color.Silver;
        this.split.FixedPanel = FixedPanel.Panel1;
        this.split.IsSplitterFixed = true;
        this.split.Location = new Point(25, 74);
        this.split.Name = "split";
        this.split.Panel1.Controls.Add(this.lstPOI);
        this.split.Panel1.Margin = new Padding(2, 0, 2, 0);
        this.split.Panel2.Controls.Add(this.txtRTF);
        this.split.Panel2.Controls.Add(this.picBox);
        this.split.Panel2.Controls.Add(this.lblNoImg);
        this.split.Size = new Size(393, 273);
        this.split.SplitterDistance = 135;
        this.split.SplitterWidth = 2;
        this.split.TabIndex = 13;
        this.lstPOI.AllowDrop = true;
        this.lstPOI.BackColor = SystemColors.ActiveCaptionText;
        this.lstPOI.Dock = DockStyle.Fill;
        this.lstPOI.Location = new Point(0, 0);
        this.lstPOI.Name = "lstPOI";
        this.lstPOI.Padding = new Padding(2, 0, 2, 0);
        this.lstPOI.SelectedPoi = null;
        this.lstPOI.Size = new Size(135, 273);
        this.lstPOI.TabIndex = 0;
        this.lstPOI.ItemDoubleClick += this.picBox_MouseDoubleClick;
        this.lstPOI.PoiChanged += this.lstPOI_PoiChanged;
        this.lstPOI.DragDrop += this.PanelPOI_DragDrop;
        this.lstPOI.DragEnter += this.PanelPOI_DragEnter;
        this.txtRTF.BackColor = Color.White;
        this.txtRTF.BorderStyle = BorderStyle.None;
        this.txtRTF.Location = new Point(91, 18);
        this.txtRTF.Name = "txtRTF";
        this.txtRTF.Size = new Size(137, 150);
        this.txtRTF.TabIndex = 15;
        this.txtRTF.Text = "";
        this.txtRTF.KeyDown += this.txtRTF_KeyDown;
        this.txtRTF.MouseUp += this.txtRTF_MouseUp;
        this.txtRTF.KeyUp += this.txtRTF_KeyUp;
        this.picBox.BackColor = Color.White;
        this.picBox.BackgroundImageLayout = ImageLayout.Center;
        this.picBox.Location = new Point(4, 29);
        this.picBox.Name = "picBox";
        this.picBox.Size = new Size(58, 66);
        this.picBox.TabIndex = 9;
        this.picBox.TabStop = false;
        this.picBox.MouseDoubleClick += this.picBox_MouseDoubleClick;
        this.lblNoImg.AutoSize = true;
        this.lblNoImg.BackColor = Color.White;
        this.lblNoImg.Location = new Point(65, 138);
        this.lblNoImg.Name = "lblNoImg";
        this.lblNoImg.Size = new Size(93, 13);
        this.lblNoImg.TabIndex = 8;
        this.lblNoImg.Text = "Image unavailable";
        this.toolBar.BackgroundType = BackgroundType.ColorAndBorder;
        this.toolBar.Commands.AddRange(new NCommand[]
        {
            this.pasteClipboardCommand,
            this.addPoiCommand,
            this.removePoiCommand,
            this.editPoiCommand
        });
        this.toolBar.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.toolBar.HasGripper = false;
        this.toolBar.Location = new Point(299, 14);
        this.toolBar.Name = "toolBar";
        this.toolBar.Size = new Size(92, 26);
        this.pasteClipboardCommand.Properties.ImageInfo.Image = Resources._16_paste;
        this.pasteClipboardCommand.Properties.TooltipText = "Paste from clipboard.";
        this.pasteClipboardCommand.Click += this.pasteClipboardCommand_Click;
        this.addPoiCommand.Properties.ImageInfo.Image = Resources._16_addShape;
        this.addPoiCommand.Properties.TooltipText = "Add new POI.";
        this.addPoiCommand.Click += this.addPoiCommand_Click;
        this.removePoiCommand.Properties.ImageInfo.Image = Resources._16_remove;
        this.removePoiCommand.Properties.TooltipText = "Remove selected POI.";
        this.removePoiCommand.Click += this.removePoiCommand_Click;
        this.editPoiCommand.Properties.ImageInfo.Image = Resources.edit16;
        this.editPoiCommand.Properties.TooltipText = "Edit selected POI.";
        this.editPoiCommand.Click += this.editPoiCommand_Click;
        this.lblPOI.AutoSize = true;
        this.lblPOI.BackColor = Color.White;
        this.lblPOI.Location = new Point(73, 29);
        this.lblPOI.Name = "lblPOI";
        this.lblPOI.Size = new Size(21, 13);
        this.lblPOI.TabIndex = 3;
        this.lblPOI.Text = "poi";
        this.lblPOI.MouseMove += this.pnlOut_MouseMove;
        this.lblPOI.MouseDown += this.pnlOut_MouseDown;
        this.lblPOI.MouseUp += this.pnlOut_MouseUp;
        this.pnlOut.SetBorderLine(BorderStyle.FixedSingle);
        this.pnlOut.SetBorderWidth(0);
        this.pnlOut.Controls.Add(this.pnlPOI);
        this.pnlOut.SetCornerRadius(9);
        this.pnlOut.Location = new Point(19, 12);
        this.pnlOut.Name = "pnlOut";
        this.pnlOut.Size = new Size(610, 462);
        this.pnlOut.TabIndex = 16;
        this.pnlOut.MouseMove += this.pnlOut_MouseMove;
        this.pnlOut.MouseDown += this.pnlOut_MouseDown;
        this.pnlOut.MouseUp += this.pnlOut_MouseUp;
        this.AllowDrop = true;
        base.Controls.Add(this.pnlOut);
        this.DoubleBuffered = true;
        this.ForeColor = SystemColors.WindowText;
        base.Name = "PanelPOI";
        base.Size = new Size(822, 486);
        this.VisibleChanged += this.PanelPOI_VisibleChanged;
        this.DragDrop += this.PanelPOI_DragDrop;
        base.Resize += this.PanelPOI_Resize;
        this.DragEnter += this.PanelPOI_DragEnter;
        this.pnlPOI.ResumeLayout(false);
        this.pnlPOI.PerformLayout();
        ((ISupportInitialize)this.picLogo).EndInit();
        this.split.Panel1.ResumeLayout(false);
        this.split.Panel2.ResumeLayout(false);
        this.split.Panel2.PerformLayout();
        this.split.ResumeLayout(false);
        ((ISupportInitialize)this.picBox).EndInit();
        this.pnlOut.ResumeLayout(false);
        base.ResumeLayout(false);
    }
}
