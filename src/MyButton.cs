/*
 * A breadcrumb segment that sizes itself to its text and can split into a text area and a
 * drop-arrow strip on its right edge. A click on the text asks Owner to navigate; a click on the
 * strip opens a Nevron popup listing subfolders, computers, shares or drives, chosen by Directory,
 * Text and Tag. The static CurrentPopup is shared by every button, and painting and hover check
 * it. Picking a popup entry closes it, navigates, then opens a self-closing popup for
 * Owner.ActiveButton's folder. The Text setter reads Tag and the current arrow state, so set Tag
 * and Directory before Text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

#region MyButton

public class MyButton : UserControl
{
    /// <summary>
    /// Row height of every popup entry; rows are stacked up to 15 high when sizing the popup.
    /// </summary>
    internal static int ItemHeight = AppHelpers.ScaleVertical(24);
    /// <summary>
    /// Width of the drop-arrow strip; used for sizing, hit testing, painting and placing the popup.
    /// </summary>
    static int Arrow_Width = AppHelpers.ScaleVertical(15);
    /// <summary>
    /// One popup slot shared by all buttons; each populate method overwrites it, and OnPaint and
    /// OnMouseEnter read IsDisplayed from whatever it last held.
    /// </summary>
    static NPopup CurrentPopup;
    string myText;
    public override string Text
    {
        get { return myText; }
        set
        {
            myText = value;
            // Minimum width for empty text; the measured case adds 10, giving 5 px padding each
            // side of text drawn at x = 5.
            int sx = 15;

            /* We need to get the length of the text  */
            if (!string.IsNullOrEmpty(Text))
            {
                // Example: text 60 px wide gives 70; with the arrow and an Arrow_Width of 15, the
                // control becomes 85 wide.
                sx = AppHelpers.MeasureTextWidth(Text, Font) + 10;
            }

            // None of these branches clears drawArrow, so when none matches, the value set earlier
            // by the Directory setter is kept.
            if (myText == BreadCrumb.NetworkLabel)
            {
                drawArrow = true;
            }
            else if (Tag is ItemBatch)
                drawArrow = true;
            else if (Tag is DriveInfo[] drives)
            {
                // An empty drive array gives no arrow.
                drawArrow = drives.Length > 0;
            }

            if (drawArrow)
                sx += Arrow_Width;

            // Height is fixed to the bar height regardless of font; only the width follows the
            // text.
            Size = new Size(sx, BreadCrumb.BarHeight);
        }
    }
    bool drawArrow = false;
    DirectoryInfo mydirinfo = null;
    /// <summary>
    /// Needs a non-null directory that can be listed, since GetDirectories runs at once and its
    /// exceptions reach the caller. It only switches the arrow and does not resize, so Text must be
    /// set afterwards for the width to include the arrow.
    /// </summary>
    public DirectoryInfo Directory { get { return mydirinfo; } set { mydirinfo = value; var dirs = mydirinfo.GetDirectories(); if (dirs != null && dirs.Length > 0) drawArrow = true; else drawArrow = false; } }

    /// <summary>
    /// Receives every NavigateTo call and supplies FolderIcon, FormatDriveName and ActiveButton; it
    /// must be set before the user clicks.
    /// </summary>
    public BreadCrumb Owner;
    /// <summary>
    /// Side of the split the pointer was last on, so OnMouseMove repaints only when the pointer
    /// crosses it.
    /// </summary>
    bool pointerOverText;
    /// <summary>
    /// Popup entries whose text equals this crumb's Text are shown wrapped in bold markup.
    /// </summary>
    public MyButton SelectedCrumb;
    /// <summary>
    /// Auto-close timer, created only for popups opened after a navigation; container_MouseEnter
    /// disposes it and sets it to null.
    /// </summary>
    System.Windows.Forms.Timer playTimer;
    private IContainer components;

    public MyButton()
        : base()
    {
        InitializeComponent();

        drawArrow = false;
        // OnMouseMove and the mouse-enter and mouse-leave handlers repaint often, so double
        // buffering keeps those redraws from flickering.
        DoubleBuffered = true;

    }

    /* Work around to make sure buttons created with directories have no wasted space */
    public void FitTextToWidth(int width)
    {
        // Budget is width minus 10 padding, the ellipsis width and the arrow. Example: width 100,
        // ellipsis 12, arrow 15 gives 63. Characters are added one at a time until the prefix
        // measures over the budget. The Text setter then resizes to the shortened text, so the
        // width set below only stays when nothing is cut.
        int sx;

        if (string.IsNullOrEmpty(Text))
        {
            // Same empty-text width rule as the Text setter.
            sx = 15;

            if (drawArrow) sx += Arrow_Width;

            Width = sx;

            return;
        }

        string ellipsis;
        ellipsis = "...";
        sx = width - 10 - AppHelpers.MeasureTextWidth(ellipsis, Font);
        if (drawArrow)
            sx -= Arrow_Width;

        Width = width;
        // Too little room for any character, so the whole text becomes the ellipsis.
        if (sx <= 10)
        {
            Text = ellipsis;
            return;
        }

        char[] txtArray;
        string s;
        txtArray = Text.ToCharArray();
        // Text is known to be non-empty here. The loop measures from two characters on, so a
        // one-character text is never shortened.
        s = txtArray[0].ToString();
        for (int i = 1; i < txtArray.Length; i++)
        {
            s += txtArray[i].ToString();
            if (AppHelpers.MeasureTextWidth(s, Font) <= sx)
                continue;

            // The character that made the prefix overflow stays in the result, ahead of the
            // ellipsis.
            Text = s + ellipsis;
            return;
        }
    }

    protected override void OnMouseEnter(EventArgs e)
    {

        base.OnMouseEnter(e);
        // While any popup is open, the parent is not repainted on hover, so the popup's target
        // keeps its highlight.
        if (CurrentPopup != null && CurrentPopup.IsDisplayed)
        {
            return;
        }
        else
        {
            /* This should stop flickering when hovering over a button.  */
            if (Parent != null)
                Parent.Refresh();

            return;
        }

    }
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (Parent != null)
            Parent.Refresh();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        if (drawArrow)
        {
            int dropArrow;
            dropArrow = Width - Arrow_Width;

            // Reads the live cursor position rather than e.Location; the split is at Width -
            // Arrow_Width.
            bool overText = PointToClient(Control.MousePosition).X < dropArrow;
            if (overText != pointerOverText)
                Refresh();

            pointerOverText = overText;
        }
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);

        if (drawArrow)
        {
            int drop;
            int left;

            // Points at or right of this split count as the arrow strip; anything left of it
            // counts as the text.
            drop = Width - Arrow_Width;
            left = PointToClient(Control.MousePosition).X;
            if (left >= drop)
            {  /* Show Drop down menu  */

                // Directory is checked first, so a folder button always opens the folder list
                // whatever its Text or Tag.
                if (Directory != null)
                {
                    LoadPopupImages(Directory, this, false);

                    return;
                }
                else if (Text == BreadCrumb.NetworkLabel && Tag is List<ItemBatch>)
                {
                    // The Network crumb opens a popup only when Tag holds the computer list.
                    Populatecomputers();

                    return;
                }
                else if (Tag is ItemBatch)
                {
                    PopulateFileShares(Tag as ItemBatch);

                    return;
                }
                else if (Text == BreadCrumb.ComputerLabel && Tag is DriveInfo[])
                {
                    // The Computer crumb opens its popup only when Tag holds a drive array.
                    Populatecomputer_drives();

                    return;
                }

            }
            else
            {  /* set Directory  */
                string directoryInfo;
                if (Directory != null)
                {
                    directoryInfo = Directory.FullName;
                    // Navigates to the folder's full path; the false flag is passed the same way
                    // on every navigation here.
                    Owner.NavigateTo(directoryInfo, false);
                    return;
                }
                else if (Text == BreadCrumb.NetworkLabel)
                {
                    SelectedCrumb = null;
                    // The label text itself is the navigation target for the Network and Computer
                    // crumbs, and the bold selection is dropped.
                    Owner.NavigateTo(Text, false);
                    return;
                }
                else if (Text == BreadCrumb.ComputerLabel)
                {
                    SelectedCrumb = null;
                    Owner.NavigateTo(Text, false);
                    return;
                }
                else if (Tag is ItemBatch v)
                {
                    // A computer crumb navigates to its UNC root, for example \\NAME.
                    Owner.NavigateTo(@"\\" + v.Name, false);

                    return;
                }

            }

        }
    }

    private void LoadPopupImages(DirectoryInfo parent, MyButton mybutton, bool autoClose)
    {

        // Does nothing unless both arguments are set. Handlers are attached to this instance even
        // when mybutton is another button.
        if (parent != null && mybutton != null)
        {

            DirectoryInfo[] dirs = parent.GetDirectories();

            NGalleryItem galleryItem;
            NLabelElement item;
            NGalleryPanel container = new NGalleryPanel();

            // Shows at most 15 rows; at 15 or more the entries are 19 px narrower than the button.
            // The count includes folders that the loop later skips.
            int NumberToDisplay = 15;
            if (dirs.Length < NumberToDisplay)
            {
                NumberToDisplay = dirs.Length;


                container.ItemSize = new Nevron.GraphicsCore.NSize(mybutton.Width, ItemHeight);
            }
            else
            {

                container.ItemSize = new Nevron.GraphicsCore.NSize(mybutton.Width - 19, ItemHeight);
            }

            // Example: 4 subfolders with ItemHeight 24 give a height of 4 * 24 + 10 = 106.
            container.Size = new Size(AppHelpers.ScaleHorizontal(300), NumberToDisplay * container.ItemSize.Height + 10);


            container.Items.Clear();
            container.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.Grid;
            container.ShadowInfo.Draw = false;



            for (int i = 0; i < dirs.Length; i++)
            {
                // Leaf project folders are left out of the list.
                if (AppHelpers.IsLeafProjectFolder(dirs[i]) == false)
                {

                    galleryItem = new NGalleryItem();
                    item = galleryItem.Label;

                    item.Suspend();

                    item.Image = BreadCrumb.GetFileIcon(dirs[i].FullName);

                    item.ImageSize = new Nevron.GraphicsCore.NSize(16, 16);
                    item.ImageSizeMode = Nevron.UI.ImageSizeMode.CenterAlign;
                    item.ImageTextSpacing = 6;
                    item.ContentAlign = ContentAlignment.MiddleLeft;
                    item.TreatAsOneEntity = true;
                    item.ImageAlign = ContentAlignment.MiddleLeft;
                    item.TextAlign = ContentAlignment.MiddleLeft;
                    if (mybutton.SelectedCrumb != null && (mybutton.SelectedCrumb.Text == dirs[i].Name))
                    {
                        item.Text = string.Format("<b>{0}</b>", dirs[i].Name); // Bold Text
                    }
                    else
                    {
                        item.Text = dirs[i].Name;  // Normal Text
                    }

                    // The full path is stored in Tag; container_ItemClick uses any string Tag
                    // directly as the navigation target.
                    item.Tag = dirs[i].FullName;


                    item.ClipText = false;
                    item.Animatable = false;

                    item.Resume(false);
                    container.Items.Add(galleryItem);
                }

            }
            // If every subfolder was filtered out, the arrow is removed from this button for good
            // and no popup opens.
            if (container.Items.Count == 0)
            {
                mybutton.drawArrow = false;
                mybutton.Refresh();
                return;
            }
            CurrentPopup = new NPopup();
            CurrentPopup.PlacementTarget = mybutton;
            // Horizontal offset lines the popup up with the left edge of the arrow strip; the
            // default vertical offset is kept.
            CurrentPopup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(mybutton.Width - Arrow_Width, CurrentPopup.PlacementInfo.Offset.Y);
            CurrentPopup.HostedControl = container;
            // The animation settings are read into a local, changed and assigned back, so the fade
            // settings take effect even if the property hands out a copy.
            var _ani = CurrentPopup.AnimationInfo;
            _ani.FadeOut = false;
            _ani.FadeIn = false;
            CurrentPopup.AnimationInfo = _ani;
            CurrentPopup.TopMost = true;
            CurrentPopup.Size = new Nevron.GraphicsCore.NSize(container.Size);
            // container_ItemClick closes the popup it finds in this Tag.
            container.Tag = CurrentPopup;



            container.ItemClick += new NGalleryItemEventHandler(container_ItemClick);
            CurrentPopup.Displayed += new EventHandler(CurrentPopup_Displayed);
            CurrentPopup.Closed += new EventHandler(CurrentPopup_Closed);
            // Used after navigation: the popup closes after 1.5 s unless the pointer enters it
            // first.
            if (autoClose)
            {
                playTimer = new System.Windows.Forms.Timer();
                playTimer.Interval = 1500;
                // The timer carries its own popup, so the tick closes that popup even if
                // CurrentPopup has since been replaced.
                playTimer.Tag = CurrentPopup;
                playTimer.Tick += new EventHandler(playTimer_Tick);
                playTimer.Start();
                container.MouseEnter += new EventHandler(container_MouseEnter);
            }
            CurrentPopup.Display();
            return;
        }
    }

    private void container_MouseEnter(object sender, EventArgs e)
    {
        try
        {
            // Disposing and clearing the timer means its tick never fires, so the popup stays open
            // once the pointer has reached it; any exception is ignored.
            if (playTimer == null)
                return;

            playTimer.Stop();
            playTimer.Enabled = false;
            playTimer.Dispose();
            playTimer = null;
        }
        catch { }
    }

    private void playTimer_Tick(object sender, EventArgs e)
    {
        try
        {
            // Disabled first so the timer ticks once. The placement target is read before Close,
            // then repainted to drop its highlight. Exceptions are ignored.
            System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)sender;
            timer.Enabled = false;
            if (timer.Tag != null && timer.Tag is NPopup)
            {
                NPopup popup = (NPopup)timer.Tag;
                Control target = popup.PlacementTarget;
                popup.Close();
                if (target != null)
                    target.Refresh();
            }
            timer.Dispose();
        }
        catch { }
    }

    private void CurrentPopup_Closed(object sender, EventArgs e)
    {
        // OnPaint highlights the popup's target while the popup is open, so a repaint after
        // closing removes that highlight.
        Refresh();
    }

    private void CurrentPopup_Displayed(object sender, EventArgs e)
    {
        NPopup a = sender as NPopup;
        if (a != null)
        {
            // Gives focus to the gallery, then repaints the target and this button so the
            // open-popup highlight shows.
            a.HostedControl.Focus();
            if (a.PlacementTarget != null)
                a.PlacementTarget.Refresh();
            Refresh();
        }
    }

    private void Populatecomputers()
    {

        NGalleryItem galleryItem;
        NLabelElement item;
        NGalleryPanel container = new NGalleryPanel();

        int NumberToDisplay = 15;
        List<ItemBatch> computers = null;
        // Only a List<ItemBatch> in Tag is used; anything else opens nothing. An empty list still
        // opens a popup 10 px tall.
        if (Tag is List<ItemBatch>)
        {
            computers = Tag as List<ItemBatch>;
        }
        if (computers == null) return;
        if (computers.Count < NumberToDisplay)
        {
            NumberToDisplay = computers.Count;

            container.ItemSize = new Nevron.GraphicsCore.NSize(Width, ItemHeight);
        }
        else
        {

            container.ItemSize = new Nevron.GraphicsCore.NSize(Width - 19, ItemHeight);
        }

        // Uses the same row and width rules as the folder popup, but with a fixed unscaled width
        // of 300.
        container.Size = new Size(300, NumberToDisplay * container.ItemSize.Height + 10);

        container.Items.Clear();
        container.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.Grid;
        container.ShadowInfo.Draw = false;
        for (int i = 0; i < computers.Count; i++)
        {

            galleryItem = new NGalleryItem();
            item = galleryItem.Label;

            item.Suspend();

            item.Image = PCSWMM.Properties.Resources.computer16;

            item.ImageSize = new Nevron.GraphicsCore.NSize(16, 16);
            item.ImageSizeMode = Nevron.UI.ImageSizeMode.CenterAlign;
            item.ImageTextSpacing = 6;
            item.ContentAlign = ContentAlignment.MiddleLeft;
            item.TreatAsOneEntity = true;
            item.ImageAlign = ContentAlignment.MiddleLeft;
            item.TextAlign = ContentAlignment.MiddleLeft;
            if (SelectedCrumb != null && (SelectedCrumb.Text == computers[i].Name))
            {
                item.Text = string.Format("<b>{0}</b>", computers[i].Name); // Bold Text
            }
            else
            {
                item.Text = computers[i].Name;  // Normal Text
            }

            // The ItemBatch itself goes in Tag; container_ItemClick turns it into \\name.
            item.Tag = computers[i];


            item.ClipText = false;
            item.Animatable = false;
            item.Resume(false);
            container.Items.Add(galleryItem);

        }
        CurrentPopup = new NPopup();
        CurrentPopup.PlacementTarget = this;
        CurrentPopup.HostedControl = container;
        CurrentPopup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(Width - Arrow_Width, CurrentPopup.PlacementInfo.Offset.Y);
        CurrentPopup.TopMost = true;
        CurrentPopup.Size = new Nevron.GraphicsCore.NSize(container.Size);
        container.Tag = CurrentPopup;

        container.ItemClick += new NGalleryItemEventHandler(container_ItemClick);
        CurrentPopup.Displayed += new EventHandler(CurrentPopup_Displayed);
        CurrentPopup.Closed += new EventHandler(CurrentPopup_Closed);
        CurrentPopup.Display();
        return;
    }

    private void PopulateFileShares(ItemBatch computer_and_drives)
    {

        string rootname;
        NGalleryItem galleryItem;
        NLabelElement item;
        NGalleryPanel container = new NGalleryPanel();

        int NumberToDisplay = 15;
        // A null batch or one without items opens no popup.
        if (computer_and_drives != null && computer_and_drives.Items != null && computer_and_drives.Items.Count > 0)
        {
            if (computer_and_drives.Items.Count < NumberToDisplay)
            {
                NumberToDisplay = computer_and_drives.Items.Count;


                container.ItemSize = new Nevron.GraphicsCore.NSize(Width, ItemHeight);
            }
            else
            {

                container.ItemSize = new Nevron.GraphicsCore.NSize(Width - 19, ItemHeight);
            }

            container.Size = new Size(300, NumberToDisplay * container.ItemSize.Height + 10);

            container.Items.Clear();
            container.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.Grid;
            container.ShadowInfo.Draw = false;
            for (int i = 0; i < computer_and_drives.Items.Count; i++)
            {

                rootname = computer_and_drives.Items[i].ShareName;
                galleryItem = new NGalleryItem();
                item = galleryItem.Label;

                item.Suspend();

                item.Image = Owner.FolderIcon;



                item.ImageSize = new Nevron.GraphicsCore.NSize(16, 16);
                item.ImageSizeMode = Nevron.UI.ImageSizeMode.CenterAlign;
                item.ImageTextSpacing = 6;
                item.ContentAlign = ContentAlignment.MiddleLeft;
                item.TreatAsOneEntity = true;
                item.ImageAlign = ContentAlignment.MiddleLeft;
                item.TextAlign = ContentAlignment.MiddleLeft;


                if (SelectedCrumb != null && SelectedCrumb.Text == rootname)
                {
                    item.Text = string.Format("<b>{0}</b>", rootname); // Bold Text
                }
                else
                {
                    item.Text = rootname;  // Normal Text
                }

                // Example: computer SRV1 and share data give \\SRV1\data.
                item.Tag = $@"\\{computer_and_drives.Name}\{rootname}";


                item.ClipText = false;
                item.Animatable = false;
                item.Resume(false);
                container.Items.Add(galleryItem);

            }

            CurrentPopup = new NPopup();
            CurrentPopup.PlacementTarget = this;
            CurrentPopup.HostedControl = container;
            CurrentPopup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(Width - Arrow_Width, CurrentPopup.PlacementInfo.Offset.Y);
            CurrentPopup.TopMost = true;
            CurrentPopup.Size = new Nevron.GraphicsCore.NSize(container.Size);
            container.Tag = CurrentPopup;

            container.ItemClick += new NGalleryItemEventHandler(container_ItemClick);
            CurrentPopup.Displayed += new EventHandler(CurrentPopup_Displayed);
            CurrentPopup.Closed += new EventHandler(CurrentPopup_Closed);
            CurrentPopup.Display();
            return;
        }
    }

    void Populatecomputer_drives()
    {

        string rootname;
        NGalleryItem galleryItem;
        NLabelElement item;
        NGalleryPanel container = new NGalleryPanel();

        int NumberToDisplay = 15;
        DriveInfo[] drives = null;
        if (Tag is DriveInfo[])
        {
            drives = (DriveInfo[])Tag;
        }
        if (drives != null)
        {
            if (drives.Length > 0)
            {
                if (drives.Length < NumberToDisplay)
                {
                    NumberToDisplay = drives.Length;


                    container.ItemSize = new Nevron.GraphicsCore.NSize(Width, ItemHeight);
                }
                else
                {

                    container.ItemSize = new Nevron.GraphicsCore.NSize(Width - 19, ItemHeight);
                }

                container.Size = new Size(300, NumberToDisplay * container.ItemSize.Height + 10);

                container.Items.Clear();
                container.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.Grid;
                container.ShadowInfo.Draw = false;
                for (int i = 0; i < drives.Length; i++)
                {

                    var drive = drives[i];

                    // The formatted name is used both for display and for the bold match against
                    // SelectedCrumb.Text.
                    rootname = Owner.FormatDriveName(drive);
                    galleryItem = new NGalleryItem();
                    item = galleryItem.Label;

                    item.Suspend();

                    item.Image = Owner.FolderIcon;



                    item.ImageSize = new Nevron.GraphicsCore.NSize(16, 16);
                    item.ImageSizeMode = Nevron.UI.ImageSizeMode.CenterAlign;
                    item.ImageTextSpacing = 6;
                    item.ContentAlign = ContentAlignment.MiddleLeft;
                    item.TreatAsOneEntity = true;
                    item.ImageAlign = ContentAlignment.MiddleLeft;
                    item.TextAlign = ContentAlignment.MiddleLeft;


                    if (SelectedCrumb != null && SelectedCrumb.Text == rootname)
                    {
                        item.Text = string.Format("<b>{0}</b>", rootname); // Bold Text
                    }
                    else
                    {
                        item.Text = rootname;  // Normal Text
                    }

                    // The drive's root path, such as C:\, becomes the navigation target.
                    item.Tag = drive.RootDirectory.FullName;


                    item.ClipText = false;
                    item.Animatable = false;
                    item.Resume(false);
                    container.Items.Add(galleryItem);

                }

                CurrentPopup = new NPopup();
                CurrentPopup.PlacementTarget = this;
                CurrentPopup.HostedControl = container;
                CurrentPopup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(Width - Arrow_Width, CurrentPopup.PlacementInfo.Offset.Y);
                CurrentPopup.TopMost = true;
                CurrentPopup.Size = new Nevron.GraphicsCore.NSize(container.Size);
                container.Tag = CurrentPopup;

                container.ItemClick += new NGalleryItemEventHandler(container_ItemClick);
                CurrentPopup.Displayed += new EventHandler(CurrentPopup_Displayed);
                CurrentPopup.Closed += new EventHandler(CurrentPopup_Closed);
                CurrentPopup.Display();
                return;
            }
        }
    }

    void container_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        string cp;

        // A string Tag (a folder, share or drive path) is used as is; an ItemBatch becomes \\name.
        // Any other Tag makes the click do nothing.
        if (e.Item.Label.Tag is string ss)
            cp = ss;
        else
        {
            if (!(e.Item.Label.Tag is ItemBatch batch))
                return;

            cp = @"\\" + batch.Name;
        }

        NGalleryPanel gal = sender as NGalleryPanel;

        if (gal != null)
        {
            // The popup is closed before navigating, so it is gone when NavigateTo rebuilds the
            // crumbs.
            if (gal.Tag != null && gal.Tag is NPopup)
            {
                (gal.Tag as NPopup).Close();
            }
        }

        Owner.NavigateTo(cp, false);

        try
        {
            // After navigating, this opens the auto-closing folder list for Owner.ActiveButton so
            // the next level can be picked. Failures are ignored.
            MyButton b = Owner.ActiveButton;
            if (b != null && b.Directory != null)
            {
                LoadPopupImages(b.Directory, b, true);
            }
        }
        catch { }
    }

    protected override void OnPaint(PaintEventArgs pevent)
    {

        Graphics g = pevent.Graphics;
        g.SmoothingMode = SmoothingMode.HighQuality;
        base.OnPaint(pevent);
        Color drawcolor;
        Color border;
        border = NUIManager.Palette.ControlBorder;


        Pen borderpen = new Pen(border);


        SolidBrush highlight;
        LinearGradientBrush highlightdark;

        int dropArrow;


        // Cursor position is taken from the live mouse, not the paint event, so hover state
        // matches OnMouseMove.
        Point mousepos = PointToClient(Control.MousePosition);

        dropArrow = Width - Arrow_Width;
        bool currentButton = false;
        bool popDisplayed = false;
        // While a popup is open, only its placement target is highlighted; hover is ignored on
        // every other button.
        if (CurrentPopup != null && CurrentPopup.IsDisplayed)
        {
            popDisplayed = true;
            if (CurrentPopup.PlacementTarget == this)
            {
                currentButton = true;
            }

        }
        if ((!popDisplayed && ClientRectangle.Contains(mousepos)) || currentButton)
        {

            Rectangle rect;
            int halfwayPoint;

            halfwayPoint = Height / 2;


            // With the pointer on the arrow strip, the text part gets the plain control colours
            // and the strip gets the highlight colours.
            if (drawArrow && mousepos.X >= dropArrow)
            {
                /* Draw the Text */
                rect = new Rectangle(0, 0, dropArrow, Height);
                drawcolor = NUIManager.Palette.ControlLight;
                highlight = new SolidBrush(drawcolor);
                g.FillRectangle(highlight, rect);

                // Lower half gradient. Example: Height 24 gives halfwayPoint 12, so the band
                // starts at y = 11 and is 12 px tall.
                rect = new Rectangle(0, halfwayPoint - 1, dropArrow, halfwayPoint);

                var dray2 = NUIManager.Palette.ControlDark;
                var drails = NUIManager.Palette.ControlLight;
                highlightdark = new LinearGradientBrush(rect, dray2, drails, 90.0f);
                g.FillRectangle(highlightdark, rect);


                /* Draw Drop Button */

                rect = new Rectangle(dropArrow, 0, Arrow_Width, Height);
                drawcolor = NUIManager.Palette.HighlightLight;

                highlight = new SolidBrush(drawcolor);
                g.FillRectangle(highlight, rect);

                rect = new Rectangle(dropArrow, halfwayPoint, Arrow_Width, halfwayPoint);
                drawcolor = NUIManager.Palette.HighlightDark;
                var drails2 = NUIManager.Palette.HighlightLight;
                highlightdark = new LinearGradientBrush(rect, drawcolor, drails2, 90.0f);
                g.FillRectangle(highlightdark, rect);
            }
            else
            {

                /* Draw the text */
                drawcolor = NUIManager.Palette.HighlightLight;

                highlight = new SolidBrush(drawcolor);
                g.FillRectangle(highlight, this.ClientRectangle);

                rect = new Rectangle(0, halfwayPoint - 1, Width, halfwayPoint);
                drawcolor = NUIManager.Palette.HighlightDark;
                var drails2 = NUIManager.Palette.HighlightLight;
                highlightdark = new LinearGradientBrush(rect, drawcolor, drails2, 90.0f);
                g.FillRectangle(highlightdark, rect);

            }

            // A full border is drawn only when highlighted, plus a divider at the split when there
            // is an arrow.
            g.DrawRectangle(borderpen, new Rectangle(0, 0, Width - 1, Height - 1));
            if (drawArrow)
                g.DrawLine(borderpen, new Point(dropArrow, 1), new Point(dropArrow, Height - 2));
        }
        else
        {
            // When not highlighted, only the top and bottom lines are drawn, so neighbouring
            // crumbs read as one continuous bar.
            g.DrawLine(borderpen, new Point(0, 0), new Point(Width - 1, 0));
            g.DrawLine(borderpen, new Point(0, Height - 1), new Point(Width - 1, Height - 1));
        }


        if (!string.IsNullOrEmpty(Text))
        {

            var fgcolor = NUIManager.Palette.ControlText;
            SolidBrush foreground = new SolidBrush(fgcolor);
            // Drawn at x = 5, matching the 10 px padding added to the measured width.
            g.DrawString(Text, Font, foreground, new PointF(5, 4));
        }


        if (drawArrow)
        {
            // A right-pointing arrow is drawn in the strip whether or not the button is
            // highlighted.
            Rectangle r = CommandToolbarRenderer.GetNarrowArrowBounds(new Rectangle(dropArrow, 0, Arrow_Width, Height));


            Nevron.UI.WinForm.Controls.NUIRenderer.DrawArrow(g, r, Nevron.UI.Direction.Right, NUIManager.Palette.ControlText, true);
        }

    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            // Only the designer container is disposed here.
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.SuspendLayout();
        // 
        // MyButton
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Name = "MyButton";
        this.Size = new System.Drawing.Size(229, 48);
        this.ResumeLayout(false);

    }

    #endregion


}

#endregion
