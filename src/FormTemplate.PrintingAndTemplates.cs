/*
 * Implements the template editor's placement tools, printing and template saving. Each tool
 * command carries a Cursor in its Tag, and that cursor's Tag holds the object or style to place.
 * The icon and style popups rewrite this pair and then call OnToolCommandClick with null event
 * args, so the tool becomes the single checked one. Printing paints the current page into one
 * bitmap at the chosen resolution and hands it to DrawTiledBitmap, which cuts it into strips
 * through CropBitmap and draws them onto the printer surface. Template saving keeps the file list,
 * the recent-name list and the page gallery in step, inserting each new template after the current
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using PCSWMM.Print;
using PCSWMM.Scripts;

public partial class FormTemplate : Form, INamedForm
{
    /// <summary>
    /// Opens the icon picker under the objects toolbar for the command's current tool. The cursor
    /// stored in the command's Tag carries either a SequenceMarker or an IconItem, and its selected
    /// icon seeds the picker. On acceptance a new cursor is built for the chosen icon, the matching
    /// default is remembered, and the tool is activated again. markerMode selects the marker
    /// branch; without a matching marker or icon item nothing changes.
    /// </summary>
    private void ShowIconSelector(int offsetX, bool markerMode, NCommand command)
    {
        NPopup popup = new NPopup();
        Cursor cursor = null;
        IconEntry iconEntry = null;
        SequenceMarker marker = null;
        IconItem iconItem = null;
        if (command.Properties.Tag != null && command.Properties.Tag is Cursor)
        {
            cursor = (Cursor)command.Properties.Tag;
            if (cursor.Tag is SequenceMarker)
            {
                marker = (SequenceMarker)cursor.Tag;
                if (marker != null)
                {
                    iconEntry = marker.SelectedStyle;
                }
            }
            else if (cursor.Tag is IconItem)
            {
                iconItem = (IconItem)cursor.Tag;
                if (iconItem != null)
                {
                    iconEntry = iconItem.SelectedIcon;
                }
            }
        }
        // The selector is hosted inside the popup rather than shown as its own window, which in
        // WinForms requires TopLevel to be off.
        FormIconSelector formIconSelector = new FormIconSelector(null, popup, iconEntry, markerMode);
        formIconSelector.TopLevel = false;
        popup.PlacementTarget = objectsToolbar;
        popup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(offsetX, -2);
        popup.HostedControl = formIconSelector;
        popup.Owner = this;
        // The popup is made slightly smaller than the hosted form: by 4 by 2 pixels in marker
        // mode, and by 2 by 8 pixels otherwise.
        if (markerMode)
        {
            popup.Size = new Nevron.GraphicsCore.NSize(formIconSelector.Size.Width - 4, formIconSelector.Size.Height - 2);
        }
        else
        {
            popup.Size = new Nevron.GraphicsCore.NSize(formIconSelector.Size.Width - 2, formIconSelector.Size.Height - 8);
        }
        // AnimationInfo is read, changed and written back in full, so both fade settings take
        // effect together.
        NPopupAnimationInfo animationInfo = popup.AnimationInfo;
        animationInfo.FadeIn = false;
        animationInfo.FadeOut = false;
        popup.AnimationInfo = animationInfo;
        popup.Padding = new NPadding(0);
        popup.TopMost = false;
        popup.ActivateOnDisplay = true;
        popup.Display();
        // Accepted and SelectedIcon are read once Display returns; a cancelled picker leaves the
        // tool as it was.
        if (formIconSelector.Accepted)
        {
            iconEntry = formIconSelector.SelectedIcon;
            Image image = null;
            if (markerMode && iconEntry.Picture != null)
            {
                if (marker != null)
                {
                    // An entry with both a palette and a preview uses a copy of its preview; any
                    // other picture is rendered with the marker's label drawn on it.
                    if (iconEntry.Palette != null && iconEntry.PreviewPicture != null)
                    {
                        image = new Bitmap(iconEntry.PreviewPicture);
                    }
                    else
                    {
                        image = FormIconSelector.RenderLabeledImage(iconEntry.Picture, marker, true);
                    }
                    cursor = CreateObjectCursor(null, image, 10, 10);
                    marker.SelectedStyle = iconEntry;
                    defaultSequenceIcon = iconEntry;
                    cursor.Tag = marker;
                    // The old toolbar image is disposed here, and the new marker image replaces it
                    // further down.
                    if (command.Properties.ImageInfo.Image != null)
                    {
                        command.Properties.ImageInfo.Image.Dispose();
                        command.Properties.ImageInfo.Image = null;
                    }
                }
            }
            else if (iconItem != null)
            {
                // The icon item's picture is assigned by reference, so the toolbar shows the same
                // Image object that the entry holds.
                image = iconEntry.Picture;
                cursor = CreateObjectCursor(null, image, 10, 10);
                iconItem.SelectedIcon = iconEntry;
                defaultIcon = iconEntry;
                cursor.Tag = iconItem;
            }
            // Only a built image commits the change: the toolbar is refreshed, the new cursor is
            // stored and the tool is activated. Null event args make OnToolCommandClick check the
            // command even when it was already checked.
            if (image != null)
            {
                command.Properties.ImageInfo.Image = image;
                objectsToolbar.Refresh();
                command.Properties.Tag = cursor;
                OnToolCommandClick(command, null);
            }
        }
    }

    /// <summary>
    /// Treats the report command as a split button. A click left of the arrow strip, which is the
    /// last StyledToolbar.ArrowWidth pixels of the command's bounds, toggles the tool. A click on
    /// the arrow opens the style picker aligned with the command. Errors are shown in a dialog.
    /// </summary>
    private void ReportCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            int x;
            // The mouse position is converted to toolbar client coordinates so it can be compared
            // with the command's bounds.
            Point point = objectsToolbar.PointToClient(Control.MousePosition);
            x = point.X;
            int arrowLeft = ReportCommand.VisualState.Bounds.Right - StyledToolbar.ArrowWidth;
            if (x < arrowLeft)
            {
                OnToolCommandClick(ReportCommand, e);
            }
            else if (x >= arrowLeft)
            {
                ShowStyleSelector(ReportCommand.VisualState.Bounds.X);
            }
        }
        catch (Exception error)
        {
            AppHelpers.ShowErrorDialog(error, null);
        }
    }

    /// <summary>
    /// Opens the style picker for the report tool. The current style is taken from the
    /// TextBoxObject or TArrow stored in the tool cursor's Tag. An accepted style that has both a
    /// thumbnail and a print object becomes the tool. Its border width and shape are copied onto
    /// the print object, a new cursor is built from the thumbnail, and the tool is activated.
    /// </summary>
    private void ShowStyleSelector(int offsetX)
    {
        NPopup popup = new NPopup();
        StyleInfo styleInfo = null;
        Cursor cursor;
        TextBoxObject textBoxObject;
        TArrow arrow;
        if (ReportCommand.Properties.Tag != null && ReportCommand.Properties.Tag is Cursor)
        {
            cursor = (Cursor)ReportCommand.Properties.Tag;
            textBoxObject = cursor.Tag as TextBoxObject;
            if (textBoxObject != null)
            {
                textBoxObject = (TextBoxObject)cursor.Tag;
                if (textBoxObject != null)
                {
                    styleInfo = textBoxObject.Style;
                }
            }
            else
            {
                arrow = cursor.Tag as TArrow;
                if (arrow != null)
                {
                    styleInfo = arrow.Style;
                }
            }
        }
        FormStyleSelector formStyleSelector = new FormStyleSelector(null, popup, styleInfo, 7, 4);
        formStyleSelector.TopLevel = false;
        popup.PlacementTarget = objectsToolbar;
        popup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(offsetX, -2);
        popup.HostedControl = formStyleSelector;
        popup.Owner = this;
        popup.Size = new Nevron.GraphicsCore.NSize(formStyleSelector.Size.Width - 4, formStyleSelector.Size.Height);
        NPopupAnimationInfo animationInfo = popup.AnimationInfo;
        animationInfo.FadeIn = false;
        animationInfo.FadeOut = false;
        popup.AnimationInfo = animationInfo;
        popup.Padding = new NPadding(0);
        popup.TopMost = false;
        popup.ActivateOnDisplay = true;
        popup.Display();
        if (!formStyleSelector.Accepted)
        {
            return;
        }
        styleInfo = formStyleSelector.SelectedStyle;
        // A style without a thumbnail or a print object cannot produce a cursor, so the current
        // tool is kept.
        if (styleInfo.Thumbnail == null || styleInfo.PrintObject == null)
        {
            return;
        }
        // Only text boxes keep a reference to their StyleInfo; arrows receive just the border
        // width and the shape type.
        textBoxObject = styleInfo.PrintObject as TextBoxObject;
        if (textBoxObject != null)
        {
            textBoxObject.Border.Width = styleInfo.BorderWidth;
            textBoxObject.ShapeType = styleInfo.GetShapeType();
            textBoxObject.Style = styleInfo;
            cursor = CreateObjectCursor(textBoxObject, styleInfo.Thumbnail, 10, 10);
        }
        else
        {
            arrow = styleInfo.PrintObject as TArrow;
            // A print object that is neither a text box nor an arrow leaves everything unchanged.
            if (arrow == null)
            {
                return;
            }
            arrow.Border.Width = styleInfo.BorderWidth;
            arrow.ShapeType = styleInfo.GetShapeType();
            cursor = CreateObjectCursor(arrow, styleInfo.Thumbnail, 10, 10);
        }
        // The previous toolbar image is disposed and replaced by a copy of the thumbnail, so the
        // style keeps its own bitmap.
        if (ReportCommand.Properties.ImageInfo.Image != null)
        {
            ReportCommand.Properties.ImageInfo.Image.Dispose();
            ReportCommand.Properties.ImageInfo.Image = null;
        }
        ReportCommand.Properties.ImageInfo.Image = new Bitmap(styleInfo.Thumbnail);
        objectsToolbar.Refresh();
        cursor.Tag = styleInfo.PrintObject;
        defaultTextStyle = styleInfo;
        ReportCommand.Properties.Tag = cursor;
        OnToolCommandClick(ReportCommand, null);
    }

    /// <summary>
    /// Prints the current page after the user picks a printer. The page's paper size is converted
    /// to hundredths of an inch, the unit of System.Drawing paper sizes, and compared with the
    /// printer's sizes within a tolerance of 3. Switching to another printer requires a matching
    /// paper on it; otherwise the page's printer name is restored and nothing prints. If the
    /// printer's default paper still differs, the user decides whether the page takes that paper or
    /// the printer is set to the page's paper.
    /// </summary>
    private void PrintCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (currentPage == null)
            {
                return;
            }
            if (new PrintDialog
            {
                Document = printDocument
            }.ShowDialog() == DialogResult.OK)
            {
                string paperName = null;
                string printer = currentPage.Printer;
                float paperWidth = currentPage.PageSetup.PaperSize.Width;
                float paperHeight = currentPage.PageSetup.PaperSize.Height;
                // SI pages hold the paper size in millimetres, other pages in inches. Example: A4
                // at 210 x 297 mm becomes 8.27 x 11.69 in, then 826 x 1169 hundredths after
                // truncation.
                if (currentPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
                {
                    paperWidth /= 25.4f;
                    paperHeight /= 25.4f;
                }
                paperWidth *= 100f;
                paperHeight *= 100f;
                int widthHundredths = (int)paperWidth;
                int heightHundredths = (int)paperHeight;
                // A different printer is accepted only if one of its paper sizes is within 2
                // hundredths on both sides; the first match supplies the paper name stored on the
                // page.
                if (printer != printDocument.PrinterSettings.PrinterName)
                {
                    // The enumerator is walked by hand and disposed in finally when it implements
                    // IDisposable, the same steps a foreach over PaperSizes would take.
                    IEnumerator sizes = printDocument.PrinterSettings.PaperSizes.GetEnumerator();
                    try
                    {
                        PaperSize paperSize;
                        while (sizes.MoveNext())
                        {
                            paperSize = (PaperSize)sizes.Current;
                            if (Math.Abs(paperSize.Width - widthHundredths) < 3 && Math.Abs(paperSize.Height - heightHundredths) < 3)
                            {
                                paperName = paperSize.PaperName;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        IDisposable disposable = sizes as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    if (paperName == null)
                    {
                        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5669"), printDocument.PrinterSettings.PrinterName, currentPage.PageSetup.Paper, currentPage.PageSetup.ToString()), MessageBoxIcon.Hand);
                        // Puts the print document back on the page's own printer before giving up.
                        printDocument.PrinterSettings.PrinterName = printer;
                        return;
                    }
                    // The page records only the new printer and paper names, the property grid
                    // shows the change, and the page is marked as modified.
                    currentPage.SetPrinterNameOnly(printDocument.PrinterSettings.PrinterName);
                    currentPage.PageSetup.SetPaperName(paperName);
                    propGrid.Refresh();
                    currentPage.MarkDirty();
                }
                PaperSize defaultPaperSize = printDocument.DefaultPageSettings.PaperSize;
                // A printer default paper that differs by more than 3 hundredths on either side
                // triggers the revert question.
                if (Math.Abs(defaultPaperSize.Width - widthHundredths) > 3 || Math.Abs(defaultPaperSize.Height - heightHundredths) > 3)
                {
                    // Cancel, or a failure in the dialog, stops printing.
                    if (!ConfirmPaperRevert(out bool revert))
                    {
                        return;
                    }
                    // Without revert, the page adopts the printer's default paper name and
                    // printing stops with no output.
                    if (!revert)
                    {
                        currentPage.PageSetup.Paper = defaultPaperSize.PaperName;
                        propGrid.Refresh();
                        currentPage.MarkDirty();
                        return;
                    }
                    // Reverting searches the printer for a paper that matches the page and makes
                    // it the default page size; with no match an error is shown and nothing
                    // prints.
                    bool paperFound = false;
                    IEnumerator revertSizes = printDocument.PrinterSettings.PaperSizes.GetEnumerator();
                    try
                    {
                        PaperSize revertSize;
                        while (revertSizes.MoveNext())
                        {
                            revertSize = (PaperSize)revertSizes.Current;
                            if (Math.Abs(revertSize.Width - widthHundredths) < 3 && Math.Abs(revertSize.Height - heightHundredths) < 3)
                            {
                                paperFound = true;
                                printDocument.DefaultPageSettings.PaperSize = revertSize;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        IDisposable disposable2 = revertSizes as IDisposable;
                        if (disposable2 != null)
                        {
                            disposable2.Dispose();
                        }
                    }
                    if (!paperFound)
                    {
                        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5669"), printDocument.PrinterSettings.PrinterName, currentPage.PageSetup.Paper, currentPage.PageSetup.ToString()), MessageBoxIcon.Hand);
                        return;
                    }
                }
                // Only valid printer settings lead to printing, after which the page gallery is
                // synchronised.
                if (printDocument.PrinterSettings.IsValid)
                {
                    printDocument.Print();
                    SyncPageGallery();
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5670") + printDocument.PrinterSettings.PrinterName, MessageBoxIcon.Hand);
                }
            }
        }
        catch (Exception error)
        {
            AppHelpers.ShowErrorDialog(error, null);
        }
    }

    /// <summary>
    /// Asks whether to keep the page's paper or switch to the printer's paper. Returns false on
    /// Cancel, on any other dialog result, or on an error. Otherwise it returns true, and revert is
    /// set only for the command link with id 1, which the caller treats as restoring the page's
    /// paper on the printer.
    /// </summary>
    private bool ConfirmPaperRevert(out bool revert)
    {
        revert = false;
        try
        {
            TaskDialog taskDialog = new TaskDialog(this);
            taskDialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("5671"), Localizer2.GetLocalizedString("5672"), Localizer2.GetLocalizedString("5673"), TaskDialogButtons.Cancel, 0);
            taskDialog.AddCommandLink(1, PCSWMM.Properties.Resources.revert48, Localizer2.GetLocalizedString("5674"), string.Format(Localizer2.GetLocalizedString("5675"), currentPage.PageSetup.Paper, currentPage.PageSetup.ToString()));
            taskDialog.AddCommandLink(0, PCSWMM.Properties.Resources.refresh48, Localizer2.GetLocalizedString("5676"), Localizer2.GetLocalizedString("5677"));
            int choice = taskDialog.ShowTaskDialog();
            if (choice == 0)
            {
                return true;
            }
            if (choice == 1)
            {
                revert = true;
                return true;
            }
        }
        catch (Exception error)
        {
            AppHelpers.ShowErrorDialog(error, null);
        }
        return false;
    }

    /// <summary>
    /// Creates a toolbar tool that places printObject. A cursor built from image carries the object
    /// in its Tag, and the command carries that cursor. The command is added both to the toolbar
    /// and to toolCommands, which OnToolCommandClick uses to keep only one tool checked. With
    /// attachHandler false, no click handler is attached here.
    /// </summary>
    private NCommand AddPrintCommand(TPrintObject printObject, Image image, string text, bool attachHandler)
    {
        Cursor cursor = CreateObjectCursor(null, image, 10, 10);
        cursor.Tag = printObject;
        NCommand command = new NCommand();
        command.Properties.ImageInfo.Image = image;
        command.Properties.Text = text;
        command.Properties.Style = CommandStyle.ImageAndText;
        command.Properties.Tag = cursor;
        command.Properties.TooltipHeading = false;
        if (attachHandler)
        {
            command.Click += OnToolCommandClick;
        }
        objectsToolbar.Commands.Add(command);
        toolCommands.Add(command);
        return command;
    }

    /// <summary>
    /// Activates or deactivates a placement tool. Edit mode is left first and the canvas mode is
    /// cleared. Among toolCommands, only the clicked command can stay checked. A user click
    /// (non-null e) on an already checked command unchecks it, restores the default cursor and
    /// stops dragging; any other call checks it, shows its cursor and starts dragging. Commands
    /// whose Tag is not a Cursor only clear the canvas mode.
    /// </summary>
    private void OnToolCommandClick(object sender, CommandEventArgs e)
    {
        NCommand command = (NCommand)sender;
        if (EditModeCommand.Checked)
        {
            SetSelectMode();
        }
        pageCanvas.Mode = ImageViewer.ViewMode2.None;
        if (command != null && command.Properties.Tag is Cursor)
        {
            for (int i = 0; i < toolCommands.Count; i++)
            {
                if (command == toolCommands[i])
                {
                    if (command.Checked && e != null)
                    {
                        command.Checked = false;
                        SetCanvasCursor(Cursors.Default);
                        pageCanvas.IsDragging = false;
                    }
                    else
                    {
                        command.Checked = true;
                        Cursor cursor = (Cursor)command.Properties.Tag;
                        SetCanvasCursor(cursor);
                        pageCanvas.IsDragging = true;
                    }
                }
                else
                {
                    toolCommands[i].Checked = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first checked tool command, or null when none is checked.
    /// </summary>
    internal NCommand GetCheckedCommand()
    {
        int index = 0;
        while (index < toolCommands.Count)
        {
            if (toolCommands[index].Checked)
            {
                return toolCommands[index];
            }
            index++;
        }
        return null;
    }

    /// <summary>
    /// Renders the current page as one printed page. The page is painted into an offscreen bitmap
    /// the size of the printable area at the chosen resolution, then drawn in strips onto the
    /// printer graphics. While painting, the page margins are shifted by the printer's hard
    /// margins. The finally block restores them, together with the cursor and the progress bar, on
    /// success and on failure alike.
    /// </summary>
    private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
    {
        Bitmap bitmap = null;
        Graphics graphics = e.Graphics;
        SizeF sizeF = new SizeF(0f, 0f);
        // Without a fixed resolution setting, the device's horizontal DPI is used.
        float dpi = e.Graphics.DpiX;
        switch (currentPage.PrintResolution)
        {
        case TPrintResolution.Low_150dpi:
            dpi = 150f;
            break;
        case TPrintResolution.Medium_300dpi:
            dpi = 300f;
            break;
        case TPrintResolution.High_600dpi:
            dpi = 600f;
            break;
        }
        float left = currentPage.PageSetup.Margins.Left;
        float top = currentPage.PageSetup.Margins.Top;
        try
        {
            AppHelpers.ShowWaitCursor();
            float printableWidth;
            float printableHeight;
            // PrintableArea is in hundredths of an inch and always reported for portrait, so the
            // sides are swapped for landscape. The values become inches here. Mono reports no
            // printable area: there the whole paper is printable.
            RectangleF printable = printDocument.DefaultPageSettings.PrintableArea;
            if (printable.IsEmpty)
            {
                printable = new RectangleF(0f, 0f, printDocument.DefaultPageSettings.PaperSize.Width, printDocument.DefaultPageSettings.PaperSize.Height);
            }
            if (printDocument.DefaultPageSettings.Landscape)
            {
                printableWidth = printable.Height / 100f;
                printableHeight = printable.Width / 100f;
            }
            else
            {
                printableWidth = printable.Width / 100f;
                printableHeight = printable.Height / 100f;
            }
            // Example: a printable area of 8.0 x 10.5 in at 300 dpi gives a 2400 x 3150 pixel
            // bitmap.
            float bitmapWidth = printableWidth * dpi;
            float bitmapHeight = printableHeight * dpi;
            // When the device surface is not in bitmap pixels, the scale transform maps the bitmap
            // onto the visible clip so the whole page fills it. Mono's printer graphics report no
            // clip and place images in points: there the clip is the printable area in points.
            RectangleF clip = graphics.VisibleClipBounds;
            if (clip.IsEmpty)
            {
                clip = new RectangleF(0f, 0f, printableWidth * 72f, printableHeight * 72f);
            }
            // Only the widths are compared, but when they differ both the width and the height
            // ratios are applied.
            if (clip.Width != bitmapWidth)
            {
                IntPtr hdc = graphics.GetHdc();
                graphics.ReleaseHdc(hdc);
                graphics.ScaleTransform(clip.Width / bitmapWidth, clip.Height / bitmapHeight);
            }
            // sizeF keeps the bitmap size for the error handler; it stays 0 x 0 if an exception
            // happens earlier.
            sizeF = new SizeF(bitmapWidth, bitmapHeight);
            bitmap = new Bitmap((int)bitmapWidth, (int)bitmapHeight);
            bitmap.SetResolution(dpi, dpi);
            // For a real print, not a preview, the hard margins are taken off the page margins in
            // the page's units (mm for SI, inches otherwise). bitmapWidth and bitmapHeight are
            // reused to hold those hard margins. A margin smaller than the hard margin is raised
            // to it; otherwise it is reduced by it. Example: a 1 in left margin with a 0.25 in
            // hard margin paints at 0.75 in.
            if (!printDocument.PrintController.IsPreview)
            {
                bitmapWidth = printDocument.DefaultPageSettings.HardMarginX / 100f;
                if (currentPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
                {
                    bitmapWidth *= 25.4f;
                }
                if (bitmapWidth > 0f)
                {
                    if (currentPage.PageSetup.Margins.Left < bitmapWidth)
                    {
                        currentPage.PageSetup.Margins.Left = bitmapWidth;
                    }
                    else
                    {
                        currentPage.PageSetup.Margins.Left -= bitmapWidth;
                    }
                }
                bitmapHeight = printDocument.DefaultPageSettings.HardMarginY / 100f;
                if (currentPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
                {
                    bitmapHeight *= 25.4f;
                }
                if (bitmapHeight > 0f)
                {
                    if (currentPage.PageSetup.Margins.Top < bitmapHeight)
                    {
                        currentPage.PageSetup.Margins.Top = bitmapHeight;
                    }
                    else
                    {
                        currentPage.PageSetup.Margins.Top -= bitmapHeight;
                    }
                }
            }
            // The bitmap is cleared to white and the page objects are painted with anti-aliasing
            // at the chosen DPI; the bitmap graphics is disposed before the strips are drawn.
            graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            Rectangle rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            graphics.FillRectangle(Brushes.White, rectangle);
            DpiScale dpiScale = new DpiScale(dpi, dpi);
            currentPage.PaintObjects(graphics, dpiScale);
            graphics.Dispose();
            graphics = null;
            // DrawTiledBitmap disposes the bitmap it is given.
            DrawTiledBitmap(e.Graphics, bitmap, rectangle);
        }
        catch (Exception error)
        {
            // The print job is cancelled. Resolutions above 300 dpi get a message naming the dpi,
            // and bitmaps over 6000 pixels on a side get another message. Any other error gets the
            // general error dialog.
            e.Cancel = true;
            if (dpi > 300f)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5679"), dpi), MessageBoxIcon.Hand);
            }
            else if (!(sizeF.Width > 6000f) && !(sizeF.Height > 6000f))
            {
                AppHelpers.ShowErrorDialog(error, null);
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5680"), MessageBoxIcon.Hand);
            }
        }
        finally
        {
            // The margins are restored from the values saved before the try, which undoes the
            // hard-margin shift.
            currentPage.PageSetup.Margins.Left = left;
            currentPage.PageSetup.Margins.Top = top;
            if (bitmap != null)
            {
                // The bitmap graphics is still set here only if painting stopped before it was
                // released.
                graphics?.Dispose();
                bitmap.Dispose();
                GC.Collect();
            }
            // The canvas's page image is invalidated after every print attempt.
            currentPage.Canvas?.InvalidatePageImage();
            AppHelpers.ResetCursor();
            mainForm.CloseBar();
        }
    }

    /// <summary>
    /// Draws source onto graphics in 18 vertical strips, each cut out by CropBitmap and offset by
    /// the top-left of bounds. Every strip but the last is 8 pixels wider than the step, so
    /// neighbouring strips overlap, and the last strip takes the remaining width. Example: a 5100
    /// pixel wide source gives a step of 283 and strips of 291 pixels, with a last strip of 289
    /// pixels starting at 4811. The source is disposed after cutting, and the progress bar advances
    /// once per strip.
    /// </summary>
    internal static void DrawTiledBitmap(Graphics graphics, Bitmap source, Rectangle bounds)
    {
        int stripCount = 18;
        int stripStep = source.Width / stripCount;
        List<ImageSnapshot> list = new List<ImageSnapshot>();
        FormMain formMain = AppContext.MainForm;
        formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("5678"), string.Empty), stripCount);
        for (int i = 0; i < stripCount; i++)
        {
            Rectangle clippingRect = new Rectangle(i * stripStep, 0, stripStep, source.Height);
            if (i == stripCount - 1)
            {
                clippingRect.Width = source.Width - stripStep * i;
            }
            else
            {
                clippingRect.Width += 8;
            }
            Bitmap bitmap = CropBitmap(source, clippingRect);
            if (bitmap != null)
            {
                clippingRect.Offset(bounds.Left, bounds.Top);
                ImageSnapshot item = new ImageSnapshot(bitmap, clippingRect);
                list.Add(item);
            }
            formMain.Step(i + 1);
        }
        source.Dispose();
        GC.Collect();
        // Each strip is restored from its snapshot, drawn into its recorded bounds and disposed at
        // once.
        for (int j = 0; j < list.Count; j++)
        {
            ImageSnapshot snapshot = list[j];
            Image image = snapshot.RestoreImage();
            if (image != null)
            {
                graphics.DrawImage(image, snapshot.Bounds, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                image.Dispose();
            }
        }
        GC.Collect();
    }

    /// <summary>
    /// Copies the pixels of region out of source into a new bitmap with the same pixel format and
    /// resolution. Both bitmaps are locked and the rows are copied byte by byte, each row copying
    /// one full target stride. Rows are read from the top of source, and region.Y is not read.
    /// Errors are written to the console and the bitmap is returned anyway; both locks are released
    /// in finally.
    /// </summary>
    internal static Bitmap CropBitmap(Bitmap source, Rectangle region)
    {
        System.Drawing.Imaging.BitmapData sourceData = null;
        System.Drawing.Imaging.BitmapData targetData = null;
        Bitmap bitmap = new Bitmap(region.Width, region.Height, source.PixelFormat);
        try
        {
            bitmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, source.PixelFormat);
            targetData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
            unsafe
            {
                byte* sourcePtr = (byte*)sourceData.Scan0.ToPointer();
                byte* targetPtr = (byte*)targetData.Scan0.ToPointer();
                // The byte offset of the region's left edge comes from the target's bytes per row
                // divided by its width. Example: a 32-bit target 291 pixels wide has a stride of
                // 1164, so a region at x = 283 begins 1132 bytes into each source row.
                int rowOffset = region.X * targetData.Stride / targetData.Width;
                int targetStride = targetData.Stride;
                int sourceStride = sourceData.Stride;
                int targetIndex = 0;
                for (int i = 0; i < bitmap.Height; i++)
                {
                    int sourceIndex = i * sourceStride + rowOffset;
                    for (int j = 0; j < targetStride; j++)
                    {
                        targetPtr[targetIndex++] = sourcePtr[sourceIndex++];
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        finally
        {
            if (sourceData != null)
            {
                source.UnlockBits(sourceData);
            }
            if (targetData != null)
            {
                bitmap.UnlockBits(targetData);
            }
        }
        return bitmap;
    }

    private void NewPageCommand_Click(object sender, CommandEventArgs e)
    {
        ShowNewPagePopup();
    }

    /// <summary>
    /// Shows the new-page panel as a popup under the extra toolbar, aligned with the New Page
    /// command. The NewPage control receives a reference to the popup, and its system gallery is
    /// filled once the popup is displayed.
    /// </summary>
    private void ShowNewPagePopup()
    {
        NPopup menuPopup = new NPopup();
        NewPage newPage = new NewPage(mainForm, this, currentPage);
        menuPopup.PlacementTarget = extraToolbar;
        menuPopup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(NewPageCommand.VisualState.Bounds.Left, -2);
        menuPopup.HostedControl = newPage;
        menuPopup.Owner = this;
        newPage.popup = menuPopup;
        menuPopup.Size = new Nevron.GraphicsCore.NSize(newPage.Size.Width - 2, newPage.Size.Height + 4);
        NPopupAnimationInfo animationInfo = menuPopup.AnimationInfo;
        animationInfo.FadeIn = false;
        animationInfo.FadeOut = false;
        menuPopup.AnimationInfo = animationInfo;
        menuPopup.Padding = new NPadding(0);
        menuPopup.TopMost = false;
        menuPopup.ActivateOnDisplay = true;
        menuPopup.AcceptKey = Keys.None;
        menuPopup.Displayed += OnNewPagePopupDisplayed;
        menuPopup.Display();
    }

    /// <summary>
    /// Fills the hosted NewPage's system gallery after the popup appears.
    /// </summary>
    private void OnNewPagePopupDisplayed(object sender, EventArgs e)
    {
        ((NewPage)((NPopup)sender).HostedControl).PopulateSystemGallery();
    }

    /// <summary>
    /// Saves the current page as a new named template. After the name prompt and the optional close
    /// confirmation, the window title, object list and selection are updated. The name is set on
    /// the page before it is saved, and the new .tpl file goes to the front of fileItems. A gallery
    /// item with the same label is reused, or a new one is added at the top, and it is made the
    /// only selection. Cancelling the prompt or the confirmation changes nothing.
    /// </summary>
    private void SaveTemplate(bool confirmClose)
    {
        string prompt = Localizer2.GetLocalizedString("5681");
        try
        {
            if (!currentPage.PromptNewTemplateName(out string templateName, null, false, prompt, Localizer2.GetLocalizedString("5682")))
            {
                return;
            }
            if (confirmClose && !currentPage.ConfirmClose())
            {
                return;
            }
            SavePageCommand.Enabled = false;
            SetTitle(templateName);
            RebuildObjectList();
            SelectObject(currentPage);
            currentPage.SetTemplateName(templateName);
            pageCanvas.InvalidatePageImage();
            currentPage.SaveTemplate();
            ScriptFile templateFile = new ScriptFile(PrintPage.GetPagesFolder() + templateName + ".tpl", null);
            if (fileItems.Count == 0)
            {
                fileItems.Add(templateFile);
            }
            else
            {
                fileItems.Insert(0, templateFile);
            }
            SyncPageGallery();
            NGalleryItem pageItem = null;
            // The gallery is searched by label text, so a template saved under an existing name
            // reuses its item.
            for (int i = 0; i < galPages.Items.Count; i++)
            {
                if (galPages.Items[i].Label.Text == templateName)
                {
                    pageItem = galPages.Items[i];
                    break;
                }
            }
            if (pageItem == null)
            {
                pageItem = CreateGalleryItem(templateFile.Icon, templateName, ConfigureGalleryLabel);
                if (galPages.Items.Count == 0)
                {
                    galPages.Items.Add(pageItem);
                }
                else
                {
                    galPages.Items.Insert(0, pageItem);
                }
            }
            galPages.DeselectAllButOne(pageItem);
            pageItem.Selected = true;
            ResizePageItems();
            UpdateCommandStates();
            Refresh();
        }
        catch (Exception error)
        {
            AppHelpers.ShowErrorDialog(error, null);
        }
    }

    /// <summary>
    /// Adds a gallery item for a saved template at the top of the gallery, using its .thm thumbnail
    /// from the pages folder. Empty names and templates without a thumbnail file are ignored.
    /// </summary>
    internal void LoadTemplate(string templateName)
    {
        if (string.IsNullOrEmpty(templateName))
        {
            return;
        }
        string thumbnailPath = PrintPage.GetPagesFolder() + templateName + ".thm";
        if (File.Exists(thumbnailPath))
        {
            NGalleryItem item = CreateGalleryItem(PrintPage.LoadThumbnail(thumbnailPath), templateName, ConfigureGalleryLabel);
            if (galPages.Items.Count < 1)
            {
                galPages.Items.Add(item);
            }
            else
            {
                galPages.Items.Insert(0, item);
            }
            ResizePageItems();
            SyncPageGallery();
        }
    }

    /// <summary>
    /// Saves the current page under a new template name and inserts it after the current template
    /// in the file list, the recent-file names and the gallery. The gallery is resized and the
    /// commands are updated only when a template was added.
    /// </summary>
    private void SaveAsTemplateCommand_Click(object sender, CommandEventArgs e)
    {
        string prompt = Localizer2.GetLocalizedString("5683");
        if (TryAddTemplate(galPages, fileItems, prompt, currentPage.GetTemplateName(), AddPageToList, ConfigureGalleryLabel, CreateTemplateFile))
        {
            ResizePageItems();
            UpdateCommandStates();
            Refresh();
        }
    }

    /// <summary>
    /// Supplies the new template file for TryAddTemplate. A modified page is not copied: without a
    /// name it goes through SaveTemplate instead, and with a name the user sees a message. Both
    /// cases return null, so nothing is inserted. A clean page is saved under the prompted name,
    /// which is proposed from the current one; a cancelled prompt or a failed save also returns
    /// null.
    /// </summary>
    private ScriptFile CreateTemplateFile(string caption)
    {
        if (currentPage.GetIsDirty())
        {
            if (string.IsNullOrEmpty(currentPage.GetTemplateName()))
            {
                SaveTemplate(false);
                return null;
            }
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5684"), caption, MessageBoxIcon.Hand);
            return null;
        }
        if (!currentPage.PromptNewTemplateName(out string templateName, currentPage.GetTemplateName(), false, caption, Localizer2.GetLocalizedString("5682")))
        {
            return null;
        }
        if (!currentPage.SaveTemplateAs(templateName))
        {
            return null;
        }
        SetTitle(templateName);
        return new ScriptFile(PrintPage.GetPagesFolder() + templateName + ".tpl", null);
    }

    /// <summary>
    /// Creates a file item through createItem. When one results, it is inserted after currentName
    /// in items, both names are passed to addName, and a gallery item is added whose label's Tag
    /// holds the file item. A null item returns false with nothing changed; exceptions are shown
    /// and return false.
    /// </summary>
    internal static bool TryAddTemplate(NGalleryPanel galleryPanel, List<IFileItem> items, string caption, string currentName, Action<string, string> addName, Action<NLabelElement> configureLabel, Func<string, IFileItem> createItem)
    {
        try
        {
            IFileItem iFileItem = createItem(caption);
            if (iFileItem == null)
            {
                return false;
            }
            InsertFileItem(items, iFileItem, currentName);
            addName(currentName, iFileItem.Name);
            NGalleryItem galleryItem = CreateGalleryItem(iFileItem.Icon, iFileItem.Name, configureLabel);
            ((NUIFrameworkElement)galleryItem.Label).Tag = iFileItem;
            InsertGalleryItem(galleryPanel, galleryItem);
            return true;
        }
        catch (Exception error)
        {
            AppHelpers.ShowErrorDialog(error, null);
            return false;
        }
    }

    /// <summary>
    /// Inserts galleryItem right after the single selected item, or at index 2 when none or several
    /// are selected, then selects only that item. Example: with the item at index 3 selected, the
    /// new one goes to index 4. A gallery with exactly one item, or an index past the end, gets the
    /// item appended.
    /// </summary>
    private static void InsertGalleryItem(NGalleryPanel galleryPanel, NGalleryItem galleryItem)
    {
        if (galleryPanel.Items.Count == 1)
        {
            galleryPanel.Items.Add(galleryItem);
        }
        else
        {
            int insertIndex = 1;
            if (galleryPanel.SelectedItems != null && galleryPanel.SelectedItems.Length == 1)
            {
                insertIndex = galleryPanel.SelectedItems[0].Index;
            }
            insertIndex++;
            if (insertIndex < galleryPanel.Items.Count)
            {
                galleryPanel.Items.Insert(insertIndex, galleryItem);
            }
            else
            {
                galleryPanel.Items.Add(galleryItem);
            }
        }
        galleryPanel.DeselectAllButOne(galleryItem);
        galleryItem.Selected = true;
    }

    /// <summary>
    /// Inserts fileItem right after the first item named afterName, appending when that item is
    /// last. Example: for A, B, C with afterName B, the result is A, B, new, C. An unmatched name
    /// puts the item at the front, and an empty list just receives it. Names are compared exactly,
    /// unlike in InsertPageName.
    /// </summary>
    private static void InsertFileItem(List<IFileItem> items, IFileItem fileItem, string afterName)
    {
        int i;
        for (i = 0; i < items.Count && items[i].Name != afterName; i++)
        {
        }
        if (i < items.Count)
        {
            i++;
            if (i >= items.Count)
            {
                items.Add(fileItem);
            }
            else
            {
                items.Insert(i, fileItem);
            }
        }
        else if (items.Count == 0)
        {
            items.Add(fileItem);
        }
        else
        {
            items.Insert(0, fileItem);
        }
    }

    /// <summary>
    /// Records the new template name after the current one in the main form's recent files.
    /// </summary>
    private void AddPageToList(string afterName, string newName)
    {
        InsertPageName(mainForm.GetRecentFiles(), afterName, newName);
    }

    /// <summary>
    /// Inserts newName after the first entry that matches afterName under
    /// AppHelpers.EqualsIgnoreCaseTrimmed, appending when that entry is last. Without a match it
    /// goes to the front, and a null list is left alone.
    /// </summary>
    internal static void InsertPageName(List<string> names, string afterName, string newName)
    {
        if (names == null)
        {
            return;
        }
        int i;
        for (i = 0; i < names.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(afterName, names[i]); i++)
        {
        }
        if (i < names.Count)
        {
            i++;
            if (i >= names.Count)
            {
                names.Add(newName);
            }
            else
            {
                names.Insert(i, newName);
            }
        }
        else if (names.Count > 0)
        {
            names.Insert(0, newName);
        }
        else
        {
            names.Add(newName);
        }
    }
}
