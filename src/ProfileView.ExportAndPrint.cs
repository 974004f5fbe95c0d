/*
 * Handles the profile view's theming, toolbar icon sizing, highlight and hover state, the copy
 * popup, favourites, styles, and rendering profiles to PNG files or to a caller's Graphics. Most
 * members read or write gclass96_1, the array of ProfileRenderer panels that layout, painting, hit
 * testing and highlighting all walk. ExportPanelImages and PrintProfile swap that array for a
 * temporary one and put the old state back in a finally block, so the on-screen view survives a
 * failed render. RestoreProfileState, which PrintProfile calls last, puts back what
 * SaveProfileState stored in gclass96_2 and gclass215_0, so a print sequence relies on
 * SaveProfileState having run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using Properties = PCSWMM.Properties;

public partial class ProfileView : UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{
    #region  Properties

    /// <summary>
    /// Puts the control and splitter on white and the lower panel on the palette's control colour,
    /// then resets gcontrol7_0 and repaints so the new colours show at once.
    /// </summary>
    public void ApplyTheme()
    {
        BackColor = Color.White;
        AnimateControl.ResetBackColor();
        spltMain.BackColor = Color.White;
        spltMain.Panel2.BackColor = NUIManager.Palette.Control;

        gcontrol7_0.ResetState();
        RefreshProfilePanel();
    }
    /// <summary>
    /// Places lblLocation just right of AnimateControl and keeps lblTime clear of it by moving
    /// lblTime vertically.
    /// </summary>
    internal void ShowLocation(String location, int offset)
    {
        lblLocation.Text = location;
        // The caller's offset is measured from AnimateControl, so its X position and a scaled
        // 5-pixel gap are added to get a position in the label's parent.
        offset = offset + AnimateControl.Location.X + AppHelpers.ScaleHorizontal(5);
        lblLocation.Location = new Point(offset, 2);

        int top;
        // When the location label's right edge passes lblTime's left edge the two would overlap,
        // so lblTime drops to 2 pixels below lblLocation.
        if (lblLocation.Right > lblTime.Left)
        {
            top = lblLocation.Bottom + 2;
            if (top != lblTime.Location.Y)
            {
                lblTime.Location = new Point(lblTime.Location.X, top);
                lblTime.Refresh();
            }
        }
        else
        {
            // Otherwise lblTime is centred vertically; for example, a parent 30 high and a label
            // 14 high give top = (30 - 14) / 2 = 8.
            top = (lblTime.Parent.Height - lblTime.Height) / 2;
            // lblTime is moved and refreshed only when its Y actually changes, which avoids a
            // redraw on every call.
            if (top != lblTime.Location.Y)
            {
                lblTime.Location = new Point(lblTime.Location.X, top);
                lblTime.Refresh();
            }
        }
    }
    /// <summary>
    /// Removes links captioned with the given name from every node whose label is visible, matching
    /// with case and surrounding spaces ignored. At most one link is removed per node, the first
    /// match, and the panel repaints only when something was removed. Any exception is written to
    /// the console and otherwise ignored.
    /// </summary>
    internal void RemoveFromPanels(String name)
    {
        try
        {
            Boolean removed = false;
            for (int i = 0; i < gclass96_1.Length; i++)
            {
                if (gclass96_1[i] != null && gclass96_1[i].Nodes != null)
                {
                    for (int j = 0; j < gclass96_1[i].Nodes.Count; j++)
                    {
                        NodeElevationData node = gclass96_1[i].Nodes[j];
                        if (node != null && !node.IsLabelHidden() && gclass96_1[i].Nodes[j].Links != null)
                        {
                            Int32 linkIndex;
                            // If no caption matches, the loop leaves linkIndex equal to Count,
                            // which the next test uses to skip this node.
                            for (linkIndex = 0; linkIndex < gclass96_1[i].Nodes[j].Links.Count; linkIndex++)
                            {
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[i].Nodes[j].Links[linkIndex].Caption, name))
                                {
                                    break;
                                }
                            }
                            if (linkIndex >= gclass96_1[i].Nodes[j].Links.Count)
                            {
                                continue;
                            }
                            gclass96_1[i].Nodes[j].Links.RemoveAt(linkIndex);
                            removed = true;
                        }
                    }
                }
            }
            if (removed)
            {
                RefreshProfilePanel();
            }
        }
        catch (Exception ex)
        { Console.Write(ex.ToString()); }
    }

    /// <summary>
    /// Switches the toolbar to large images shown with text and shows BusyLabel. Layout is
    /// suspended while every command changes, so the toolbar is rearranged once at ResumeLayout.
    /// </summary>
    private void UseLargeToolbarIcons()
    {
        toolbarDecorator.SuspendLayout();
        BusyLabel.Visible = true;
        ControlExtensions.ApplyLargeImageSize(barOptions);

        for (int itemIndex = 0; itemIndex < barOptions.Commands.Count; itemIndex++)
        {
            barOptions.Commands[itemIndex].Properties.Style = CommandStyle.ImageAndText;
        }
        CommandOverview.Properties.ImageInfo.Image = Properties.Resources._32_scenario;
        CommandSaveAs.Properties.ImageInfo.Image = Properties.Resources._32_LayerProperties;
        CommandOpenFile.Properties.ImageInfo.Image = Properties.Resources._32_copy;
        CommandDescribe.Properties.ImageInfo.Image = Properties.Resources._32_selectMode;
        CommandPreview.Properties.ImageInfo.Image = Properties.Resources._32_editMode;
        CommandRefresh.Properties.ImageInfo.Image = Properties.Resources._32_Zoom;
        CommandPrint.Properties.ImageInfo.Image = Properties.Resources._32_print;
        CommandInfo.Properties.ImageInfo.Image = Properties.Resources.menu32;
        CommandHelp.Properties.ImageInfo.Image = Properties.Resources._32_fullExtent;
        CommandSettings.Properties.ImageInfo.Image = Properties.Resources._32_undo;

        // The layout button's icon follows genum16_0; any value other than the three listed falls
        // back to the single-panel image.
        switch (this.genum16_0)
        {
            case SortOrder2.Value1:
                CommandAbout.Properties.ImageInfo.Image = Properties.Resources.two32;
                break;
            case SortOrder2.Value2:
                CommandAbout.Properties.ImageInfo.Image = Properties.Resources.horiz_32;
                break;
            case SortOrder2.Value3:
                CommandAbout.Properties.ImageInfo.Image = Properties.Resources.four32;
                break;
            default:
                CommandAbout.Properties.ImageInfo.Image = Properties.Resources.one32;
                break;
        }
        toolbarDecorator.ResumeLayout();
    }
    /// <summary>
    /// Mirror of UseLargeToolbarIcons: 16×16 images without text, with BusyLabel hidden and the
    /// same genum16_0 rule choosing the layout icon.
    /// </summary>
    private void UseSmallToolbarIcons()
    {
        toolbarDecorator.SuspendLayout();

        BusyLabel.Visible = false;
        barOptions.ImageSize = new Size(16, 16);
        for (int itemIndex = 0; itemIndex < barOptions.Commands.Count; itemIndex++)
        {
            barOptions.Commands[itemIndex].Properties.Style = CommandStyle.Image;
        }
        CommandOverview.Properties.ImageInfo.Image = Properties.Resources._16_scenario;
        CommandSaveAs.Properties.ImageInfo.Image = Properties.Resources._16_LayerProperties;
        CommandOpenFile.Properties.ImageInfo.Image = Properties.Resources._16_copy;
        CommandDescribe.Properties.ImageInfo.Image = Properties.Resources._16_selectMode;
        CommandPreview.Properties.ImageInfo.Image = Properties.Resources._16_editMode;
        CommandRefresh.Properties.ImageInfo.Image = Properties.Resources._16_Zoom;
        CommandPrint.Properties.ImageInfo.Image = Properties.Resources._16_print;
        CommandInfo.Properties.ImageInfo.Image = Properties.Resources.menu16;
        CommandHelp.Properties.ImageInfo.Image = Properties.Resources._16_fullExtent;
        CommandSettings.Properties.ImageInfo.Image = Properties.Resources._16_undo;

        switch (this.genum16_0)
        {
            case SortOrder2.Value1:
                CommandAbout.Properties.ImageInfo.Image = Properties.Resources.twoPanel16;
                break;
            case SortOrder2.Value2:
                CommandAbout.Properties.ImageInfo.Image = Properties.Resources.horiz_16;
                break;
            case SortOrder2.Value3:
                CommandAbout.Properties.ImageInfo.Image = Properties.Resources.fourPanel16;
                break;
            default:
                CommandAbout.Properties.ImageInfo.Image = Properties.Resources.onePanel16;
                break;
        }
        toolbarDecorator.ResumeLayout();
    }

    /// <summary>
    /// Renders each profile named in the report to a full-size PNG in folder, plus a thumbnail with
    /// its title when the report asks for one. A single fresh renderer replaces the panel array
    /// while this runs, and the previous panels, current profile, list selection and Rendering flag
    /// are put back in the finally block. Failures are gathered and added to log under a localized
    /// heading only if there were any.
    /// </summary>
    internal void ExportPanelImages(ReportItem report, StringBuilder log, String folder, Action<String> onFileSaved, IExporter exporter = null)
    {
        StringBuilder errors = new StringBuilder();
        int thumbWidth;
        int thumbHeight;
        int width;
        int height;

        Boolean atFirst;
        ProfileRenderer[] savedRenderers;
        ProfileRenderer savedProfile;//选中Panle 可能为空
        int TblLayers;

        //初始化
        thumbWidth = report.ProfileThumbWidth;
        thumbHeight = report.ProfileThumbHeight;
        width = report.ProfileWidth;
        height = report.ProfileHeight;
        // The current panels, the current profile and the list selection are captured here so the
        // finally block can restore the view exactly.
        savedRenderers = gclass96_1;
        savedProfile = GetCurrentProfile();
        TblLayers = gcontrol7_0.SelectedIndex();
        // Rendering stays true for the whole export and is cleared in the finally block.
        Rendering = true;
        atFirst = true;

        try
        {
            // Returning here still runs the finally block, so a missing folder leaves the view
            // unchanged.
            if (!Directory.Exists(folder))
            {
                return;
            }
            if (report.ProfileNames != null && report.ProfileNames.Count != 0)
            {
                // All favourites are loaded into one renderer, which is selected so it is the
                // current profile while each one renders.
                gclass96_1 = new ProfileRenderer[1];
                gclass96_1[0] = new ProfileRenderer(this, false);
                SelectPanel(gclass96_1[0]);
                for (int j = 0; j < report.ProfileNames.Count; j++)
                {
                    // Each profile has its own try block, so a failure for one name is logged and
                    // the loop moves on to the next name.
                    try
                    {
                    string text = report.ProfileNames[j];

                    bool isReadSucess = mainForm.gclass34_0.LoadFavoriteProfile(text, true, null);

                    if (isReadSucess)
                    {
                        // The full-size image is drawn without preview segments and the thumbnail
                        // with them, so the flag is set before each paint.
                        gclass96_1[0].HasPreviewSegments = false;
                        RectangleF rectangleF = new RectangleF(0f, 0f, (float)width, (float)height);
                        // Layout runs against the target bitmap's rectangle, not the screen panel,
                        // so the image is laid out for its own width and height.
                        LayoutProfile(null, rectangleF, false);
                        Bitmap bitmap = new Bitmap(width, height);
                        Graphics graphics = Graphics.FromImage(bitmap);
                        graphics.Clear(this.pnlProfile.BackColor);
                        PaintProfile(graphics, rectangleF, false);
                        // The folder string is joined straight to the file name, so it has to end
                        // with a path separator for the file to land inside it.
                        string text2 = folder + GetImageFileName(text);
                        bitmap.Save(text2, System.Drawing.Imaging.ImageFormat.Png);
                        if (onFileSaved != null)
                        {
                            onFileSaved(text2);
                        }
                        // The heading text goes to the exporter once, just before the first image
                        // that rendered successfully; a run with no successful loads sends no
                        // heading.
                        if (atFirst)
                        {
                            atFirst = false;
                            if (exporter != null)
                            {
                                exporter.ExportText(Localizer2.GetLocalizedString("5879"), true);
                            }
                        }
                        if (exporter != null)
                        {
                            exporter.ExportFile(text2, report.ProfileNames[j]);
                        }
                        bitmap.Dispose();

                        // The thumbnail is painted into its own bitmap at the report's thumbnail
                        // size, and the profile name is drawn as a title over it.
                        if (report.ProfileThumbnail)
                        {
                            gclass96_1[0].HasPreviewSegments = true;
                            rectangleF = new RectangleF(0f, 0f, (float)thumbWidth, (float)thumbHeight);
                            Bitmap bitmap2 = new Bitmap(thumbWidth, thumbHeight);
                            graphics = Graphics.FromImage(bitmap2);
                            graphics.Clear(this.pnlProfile.BackColor);
                            PaintProfile(graphics, rectangleF, true);
                            this.DrawPanelTitle(graphics, report.ProfileNames[j], rectangleF);
                            string string56th_nameOut_filewithPath = folder + GetThumbnailFileName(text);
                            bitmap2.Save(string56th_nameOut_filewithPath, System.Drawing.Imaging.ImageFormat.Png);
                            if (onFileSaved != null)
                            {
                                onFileSaved(string56th_nameOut_filewithPath);
                            }
                            bitmap2.Dispose();
                        }
                    }
                    else
                    {
                        // A failed load records the localized format filled with the profile name,
                        // followed by the messages gclass34_0 collected during the load.
                        errors.AppendLine(string.Format(Localizer2.GetLocalizedString("5899"), report.ProfileNames[j]));
                        errors.AppendLine(mainForm.gclass34_0.GetMessages());
                    }
                    }
                    catch (Exception ex)
                    {
                        errors.AppendLine(ex.Message);
                        errors.AppendLine(ex.StackTrace);
                    }
                }

            }
        }
        catch (Exception ex)
        {
            errors.AppendLine(ex.Message);
            errors.AppendLine(ex.StackTrace);
        }
        finally
        {
            // Runs on every path, including the early return, so the live view always gets its own
            // panels and selection back.
            gclass96_1 = savedRenderers;
            SetCurrentProfile(savedProfile);
            Rendering = false;
            RefreshProfilePanel();
            gcontrol7_0.SelectedIndex(TblLayers);
        }
        // Errors from every profile go out together after the localized heading, separated from it
        // by a blank line.
        if (errors.Length > 0)
        {
            log.AppendLine(Localizer2.GetLocalizedString("5900"));
            log.AppendLine();
            log.AppendLine(errors.ToString());
        }
    }

    /// <summary>
    /// Builds the full-size image file name by turning apostrophes into underscores and adding
    /// ".png", so "Main 'A'" becomes "Main _A_.png". No other characters are changed.
    /// </summary>
    internal static String GetImageFileName(String name)
    {
        if (name.IndexOf('\'') >= 0)
        {
            name = name.Replace('\'', '_');
        }
        return name + ".png";
    }
    /// <summary>
    /// Same rule as GetImageFileName with a "_TH.png" suffix, so "Main 'A'" becomes "Main
    /// _A_TH.png" and thumbnails sit next to their full images.
    /// </summary>
    internal static String GetThumbnailFileName(String name)
    {
        if (name.IndexOf('\'') >= 0)
        {
            name = name.Replace('\'', '_');
        }
        return name + "_TH.png";
    }
    /// <summary>
    /// Draws the title centred at the top of bounds, inset by PanelMargin on each side; for
    /// example, bounds of 200×100 with a margin of 5 give a layout box at (5, 5) sized 190×90.
    /// LineLimit keeps only lines that fit whole. Antialias settings are left on the Graphics
    /// afterwards. A failure is drawn on the image as an error message rather than thrown.
    /// </summary>
    private void DrawPanelTitle(Graphics graphics, String title, RectangleF bounds)
    {
        try
        {
            if (!String.IsNullOrEmpty(title) && graphics != null)
            {
                SolidBrush solidBrush = new SolidBrush(NUIManager.Palette.WindowText);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                graphics.TextContrast = 12;
                StringFormat stringFormat = new StringFormat(StringFormatFlags.LineLimit);
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Near;
                RectangleF layout = new RectangleF(bounds.X + this.PanelMargin, bounds.Y + this.PanelMargin, bounds.Width - this.PanelMargin * 2f, bounds.Height - this.PanelMargin * 2f);
                graphics.DrawString(title, TitleFont, solidBrush, layout, stringFormat);
            }
        }
        catch (Exception ex)
        {
            if (graphics != null)
            {
                DrawErrorMessage(graphics, ex.Message, "drawTitle");
            }
        }
    }


    /// <summary>
    /// Pauses playback, shows the template dialog modally, then resumes playback and lays out and
    /// repaints the view. When no profile links exist it shows a localized message and returns
    /// before the dialog opens.
    /// </summary>
    public void ShowTemplateDialog()
    {
        if (IsPlaying)
        {
            PlaybackTimer.Enabled = false;
        }
        if (!HasAnyProfileLinks())
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5901"), MessageBoxIcon.Hand);
            return;
        }
        try
        {
            FormTemplate formTemplate = new FormTemplate(FormTemplate.TemplateMode.SecondOption);
            formTemplate.ShowDialog();
            formTemplate.Dispose();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message.ToString());
        }
        if (IsPlaying)
        {
            PlaybackTimer.Enabled = true;
        }
        ResetLayout();
        RefreshProfilePanel();
    }

    /// <summary>
    /// Returns the current profile, or makes the first panel current and returns it when none is
    /// set. Returns null when no profile is current and the array is empty.
    /// </summary>
    internal ProfileRenderer GetActivePanel()
    {
        ProfileRenderer panel = GetCurrentProfile();
        if (panel == null && gclass96_1.Length != 0)
        {
            panel = gclass96_1[0];
            SetCurrentProfile(panel);
        }
        return panel;
    }

    /// <summary>
    /// Stores the current panel array in gclass96_2 and wraps the list text and current renderer in
    /// gclass215_0 for RestoreProfileState to use later. Any exception is swallowed.
    /// </summary>
    internal void SaveProfileState()
    {
        try
        {
            gclass96_2 = gclass96_1;
            this.gclass215_0 = new ProfileObject(null, gcontrol7_0.Text);
            gclass215_0.SetProfileSource(this.GetCurrentProfile());
        }
        catch
        {
        }
    }
    /// <summary>
    /// Puts back the array, current profile and list text saved by SaveProfileState, then lays out
    /// and repaints. isLoadingProfile is true only while ApplyText runs, the same pattern
    /// SelectProfile uses around its own selection change.
    /// </summary>
    private void RestoreProfileState()
    {
        gclass96_1 = gclass96_2;
        SetCurrentProfile(gclass215_0.GetProfileSource());
        Rendering = false;
        isLoadingProfile = true;
        gcontrol7_0.ApplyText(this.gclass215_0.ProfileName);
        isLoadingProfile = false;
        ResetLayout();
        RefreshProfilePanel();
    }
    /// <summary>
    /// Draws one saved profile into a caller-supplied Graphics, such as a printer page, within
    /// bounds. Nothing is drawn and error stays null when the object, its source renderer or the
    /// Graphics is null. On failure, error receives the exception details instead of the exception
    /// being thrown.
    /// </summary>
    public void PrintProfile(Graphics graphics, ProfileObject profileObject, RectangleF bounds, out String error)
    {
        gclass215_1 = null;
        error = null;
        if (profileObject != null && profileObject.GetProfileSource() != null && graphics != null)
        {
            SmoothingMode smoothingMode = graphics.SmoothingMode;
            TextRenderingHint textRenderingHint = graphics.TextRenderingHint;
            int textContrast = graphics.TextContrast;
            // The renderer's own bounds are saved because they are replaced with the target bounds
            // while drawing and put back in the finally block.
            RectangleF rectangleF = profileObject.GetProfileSource().bounds;
            bool render = true;
            try
            {
                // The source renderer becomes the only panel, no panel is current, and IsExporting
                // and gclass215_1 mark the print in progress until the finally block clears them.
                SetCurrentProfile(null);
                IsExporting = true;
                gclass215_1 = profileObject;
                gclass96_1 = new ProfileRenderer[] { profileObject.GetProfileSource() };
                profileObject.GetProfileSource().bounds = bounds;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                graphics.TextContrast = 12;
                // Animation data is refreshed before layout, so the printed image reflects the
                // current animation state.
                RefreshAnimationData();
                Rendering = render;
                LayoutProfile(graphics, bounds, false);
                PaintProfile(graphics, bounds, false);
            }
            catch (Exception ex)
            {
                error = AppHelpers.GetExceptionDetails(ex);
            }
            finally
            {
                gclass215_1 = null;
                IsExporting = false;
                // The caller's smoothing, contrast and text hint are restored, so the print leaves
                // the Graphics as it received it.
                graphics.SmoothingMode = smoothingMode;
                graphics.TextContrast = textContrast;
                graphics.TextRenderingHint = textRenderingHint;
                profileObject.GetProfileSource().bounds = rectangleF;
                RestoreProfileState();
            }
        }
    }

    /// <summary>
    /// Highlights the node with the given caption, ignoring case and surrounding spaces, and clears
    /// any link highlight. Repeating the current name does nothing. A name matching no visible node
    /// label clears all highlights.
    /// </summary>
    internal void SetPanelHighlight(String name)
    {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(name, LastNodeId))
        {
            return;
        }
        bool found = false;
        for (int i = 0; i < gclass96_1.Length && !found; i++)
        {
            // A panel with no nodes ends the whole method here, so the highlight state stays as it
            // was.
            if (gclass96_1[i].Nodes == null || gclass96_1[i].Nodes.Count == 0)
            {
                return;
            }
            for (int j = 0; j < gclass96_1[i].Nodes.Count; j++)
            {
                if (!gclass96_1[i].Nodes[j].IsLabelHidden() && AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[i].Nodes[j].Caption, name))
                {
                    found = true;
                    break;
                }
            }
        }
        if (!found)
        {
            ClearHighlights();
            return;
        }
        LastElementId = string.Empty;
        LastNodeId = name;
        RefreshProfilePanel();
    }
    /// <summary>
    /// Mirror of SetPanelHighlight for conduit captions: it sets LastElementId and clears
    /// LastNodeId, so only one kind of highlight is active at a time.
    /// </summary>
    internal void SetLinkHighlight(String name)
    {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(name, LastElementId))
        {
            return;
        }
        bool found = false;
        for (int i = 0; i < gclass96_1.Length && !found; i++)
        {
            if (gclass96_1[i].Conduits == null || gclass96_1[i].Conduits.Count == 0)
            {
                return;
            }
            for (int j = 0; j < gclass96_1[i].Conduits.Count; j++)
            {
                if (!gclass96_1[i].Conduits[j].IsLabelHidden() && AppHelpers.EqualsIgnoreCaseTrimmed(gclass96_1[i].Conduits[j].Caption, name))
                {
                    found = true;
                    break;
                }
            }
        }
        if (!found)
        {
            ClearHighlights();
            return;
        }
        LastNodeId = string.Empty;
        LastElementId = name;
        RefreshProfilePanel();
    }
    /// <summary>
    /// Clears whichever highlight is set and repaints. The link highlight is checked first; because
    /// the two setters clear each other, at most one is normally set.
    /// </summary>
    internal void ClearHighlights()
    {
        if (!String.IsNullOrEmpty(LastElementId))
        {
            LastElementId = string.Empty;
            RefreshProfilePanel();
            return;
        }
        if (!String.IsNullOrEmpty(LastNodeId))
        {
            LastNodeId = string.Empty;
            RefreshProfilePanel();
        }
    }
    /// <summary>
    /// Returns the first non-null panel whose bounds contain the point, or null when the array is
    /// null or no panel contains it.
    /// </summary>
    private ProfileRenderer GetPanelAt(Point point)
    {
        ProfileRenderer panel = null;
        if (gclass96_1 != null)
        {
            int i;
            for (i = 0; i < gclass96_1.Length; i++)
            {
                if (gclass96_1[i] != null && gclass96_1[i].bounds.Contains(point))
                {
                    break;
                }
            }
            if (i < gclass96_1.Length)
            {
                panel = gclass96_1[i];
            }
        }
        return panel;
    }
    /// <summary>
    /// Recomputes the hover item and cursor for the panel under the mouse. HoverItemName is reset
    /// before the panel is asked, and the finally block repaints when the hovered name or
    /// HoverState changed or the panel reported a change, including when the mouse is over no
    /// panel.
    /// </summary>
    private void UpdateHoverCursor(MouseEventArgs mouseEventArgs)
    {
        string oldStatus = HoverItemName;
        bool oldShowCoord = HoverState;
        bool needUpdate = false;
        ProfileRenderer panle = null;
        try
        {
            Point point = new Point(mouseEventArgs.X, mouseEventArgs.Y);
            panle = GetPanelAt(point);
            HoverItemName = null;
            if (panle == null)
            {
                return;
            }
            Cursor cursor;
            needUpdate = panle.UpdateHoverCursor(point, HoverCursor, out cursor);
            this.pnlProfile.Cursor = cursor;
        }
        finally
        {
            if (oldStatus != HoverItemName || HoverState != oldShowCoord || needUpdate)
            {
                RefreshProfilePanel();
            }
        }
    }
    /// <summary>
    /// Opens the copy form in a popup anchored to the toolbar at the copy command's left edge and 2
    /// pixels up, and copies the panel to the clipboard when the popup closes with OK. It does
    /// nothing when gclass1_0 is null or MyPopup cannot activate. Errors are shown in a dialog.
    /// </summary>
    private void ShowCopyPopup()
    {
        try
        {
            if (mainForm.gclass1_0 == null)
            {
                return;
            }
            if (!MyPopup.CanActivate())
            {
                return;
            }

            FormCopy formCopy = new FormCopy(this);
            NPopup nPopup = mainForm.CreatePopup(this);
            nPopup.PlacementTarget = barOptions;
            formCopy.popup = nPopup;
            nPopup.PlacementInfo.Offset = new NPoint(CommandOpenFile.VisualState.Bounds.Left, -2);
            nPopup.HostedControl = formCopy;
            nPopup.Size = new NSize(formCopy.Size);
            nPopup.Closing += OnCopyPopupClosing;
            nPopup.Displayed += OnCopyPopupDisplayed;

            nPopup.Display();
            MyPopup.lastClickTime = DateTime.Now;
            // Display returns once the popup has closed, so CloseResult holds the user's choice by
            // this point.
            if (nPopup.CloseResult == PopupCloseResult.OK)
            {
                formCopy.CopyPanelToClipboard();
            }
            formCopy.Dispose();
            formCopy = null;
            nPopup.Dispose();
            nPopup = null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Gives the hosted form keyboard focus as soon as the popup appears, so it can take key input
    /// without a click.
    /// </summary>
    private void OnCopyPopupDisplayed(object sender, EventArgs e)
    {
        FormCopy formCopy = (FormCopy)((NPopup)sender).HostedControl;
        formCopy.Focus();
        formCopy.TabStop = true;
    }


    /// <summary>
    /// Clears the rendering flag and lays out and repaints the view when the popup closes.
    /// </summary>
    private void OnCopyPopupClosing(object sender, CancelEventArgs e)
    {
        Rendering = false;
        ResetLayout();
        RefreshProfilePanel();
    }

    /// <summary>
    /// Builds a favourite from the current profile and returns false when there is no current
    /// profile or it has no conduits. The name comes from the list text, else the profile's
    /// ExportName. The visible conduit captions are joined with carriage returns, so C1 and C2
    /// become "C1\rC2". When no conduit label is visible, ProfileLineName is set from ExportName
    /// instead.
    /// </summary>
    private bool TryGetFavorite(out PCSWMM.User_Controls.TProfileFavorite favorite)
    {

        favorite = null;
        if (GetCurrentProfile() != null && GetCurrentProfile().Conduits != null && GetCurrentProfile().Conduits.Count != 0)
        {

            List<string> list = new List<string>();
            for (int i = 0; i < GetCurrentProfile().Conduits.Count; i++)
            {
                if (!GetCurrentProfile().Conduits[i].IsLabelHidden())
                {
                    list.Add(GetCurrentProfile().Conduits[i].Caption);
                }
            }
            string text = gcontrol7_0.Text;
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(GetCurrentProfile().ExportName))
            {
                text = GetCurrentProfile().ExportName;
            }
            favorite = new PCSWMM.User_Controls.TProfileFavorite(text);
            if (list.Count > 0)
            {
                // With no name yet, one is formatted from the captions of the nodes at the first
                // and last entries of Indices.
                if (string.IsNullOrEmpty(favorite.Name))
                {
                    favorite.Name = string.Format(Localizer2.GetLocalizedString("5902"), GetCurrentProfile().Nodes[GetCurrentProfile().Indices[0]].Caption, GetCurrentProfile().Nodes[GetCurrentProfile().Indices[GetCurrentProfile().Indices.Count - 1]].Caption);
                }
                favorite.ProfileLinks = string.Join("\r", list);
            }
            else
            {
                favorite.ProfileLineName = GetCurrentProfile().ExportName;
            }
            favorite.Properties.CopySettingsFrom(GetCurrentProfile().GetProfile(), true, true);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Lays out the profile into the given pixel rectangle and repaints.
    /// </summary>
    public void SetLayerBounds(int left, int top, int width, int height, TGIS_Extent extent)
    {
        Rectangle rectOverview = new Rectangle(left, top, width, height);
        LayoutProfile(null, rectOverview, false);
        RefreshProfilePanel();
    }
    /// <summary>
    /// True only while the control is visible, the layout command is disabled and the mouse is over
    /// that command's bounds in toolbar coordinates.
    /// </summary>
    internal bool IsOverPanelLayoutButton()
    {
        Point point = Control.MousePosition;
        if (Visible)
        {
            point = barOptions.PointToClient(point);
            if (!CommandAbout.Enabled)
            {
                if (CommandAbout.VisualState.Bounds.Contains(point))
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Selects the list item matching name, ignoring case and surrounding spaces, but only when the
    /// current profile's settings equal those of the project's stored favourite with that name.
    /// Otherwise the selection is cleared to -1. The list text is emptied afterwards in either
    /// case.
    /// </summary>
    internal void SelectProfile(String name)
    {
        int selectLayout = -1;
        if (!String.IsNullOrEmpty(name))
        {
            int i = 0;
            for (; i < gcontrol7_0.items.method_2(); i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(gcontrol7_0.items.method_10(i).ToString(), name))
                {
                    break;
                }
            }
            if (i < gcontrol7_0.items.method_2())
            {
                PCSWMM.User_Controls.TProfileFavorite favorite;
                if (GetCurrentProfile() != null && mainForm.GetActiveProject().Profiles.TryGetValue(name, out favorite) && GetCurrentProfile().GetProfile().Equals(favorite.Properties))
                {
                    selectLayout = i;
                }
            }
        }
        isLoadingProfile = true;
        gcontrol7_0.SelectedIndex(selectLayout);
        gcontrol7_0.Text = null;
        gcontrol7_0.Refresh();
        isLoadingProfile = false;
    }

    internal StyleInfo[] GetStyles()
    {
        return gclass222_0;
    }

    private void SetStyles(StyleInfo[] styles)
    {
        gclass222_0 = styles;
    }

    /// <summary>
    /// Stores a copy of the list as an array, or null for a null list, then renames each entry by
    /// position so the keys and names become Style1, Style2, and so on.
    /// </summary>
    internal void LoadStyles(List<StyleInfo> styles)
    {
        SetStyles((styles != null) ? styles.ToArray() : null);
        for (int i = 0; GetStyles() != null && i < GetStyles().Length; i++)
        {
            GetStyles()[i].key = "Style" + (i + 1).ToString();
            GetStyles()[i].SetName(GetStyles()[i].key);
        }
    }


    #endregion

    /// <summary>
    /// Disposes the designer components and the base control, then the four fonts this view holds.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);



        if (NoteFont != null) NoteFont.Dispose();
        if (FooterFont != null) FooterFont.Dispose();
        if (TitleFont != null) TitleFont.Dispose();
        if (LabelFont != null) LabelFont.Dispose();
    }
}
