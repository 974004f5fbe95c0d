/*
 * Reads the model's text report file to show continuity errors and a flooding or surcharge warning
 * on the main window's status bar, sizes the status bar panels, launches the program's tools, and
 * runs the main window's first-shown startup sequence. UpdateContinuityStatus drives the report
 * path: ReadContinuityErrors pulls the three continuity percentages and the flooding loss,
 * UpdateStatusPanel captions and colors each status button, and ScanReportFlags with
 * HasSummaryRows decides whether the flooding or surcharge summaries hold data rows. RunTool is
 * one dispatch point from each TToolsType to a dialog, script or helper, and each helper that uses
 * the 2D manager first checks that it is enabled and otherwise opens the 2D setup dialog.
 * FormMain_Shown finishes layout, then runs startup commands or opens the backstage view, and its
 * final block restores panel visibility and the busy and loading flags.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

public partial class FormMain : Form, IPanelHost, IProjectProvider, IProgressBar
{
    /// <summary>
    /// Refreshes the runoff, routing and groundwater continuity buttons and the single warning
    /// button from the current model's report file. The warning button shows at most one message,
    /// chosen in priority order: a positive flooding loss in error color, then data rows in the
    /// Node Flooding Summary, then rows in the Conduit Surcharge Summary, both in warning color.
    /// With none of these the button is hidden. Everything is read from disk, so the report must
    /// already be written.
    /// </summary>
    private void UpdateContinuityStatus()
    {
        // A null routing panel means the status bar panels do not exist yet, so there is nothing
        // to update.
        if (this.staRouting == null)
        {
            return;
        }
        double runoffError;
        double routingError;
        double groundwaterError;
        double floodingLoss;
        // The report is parsed only when a swmmModel is loaded and IsEpanetEngine is false;
        // otherwise the else branch just clears the button captions.
        if (this.swmmModel != null && !this.IsEpanetEngine())
        {
            // Each output keeps its starting value when the file is absent or a block is not
            // found; UpdateStatusPanel turns NoDataValue into a hidden panel.
            FormMain.ReadContinuityErrors(this.swmmModel.ReportFile, out runoffError, out routingError, out groundwaterError, out floodingLoss);
            this.UpdateStatusPanel(this.staRunoff, this.StatusButtonPrimary, this.runoffLabel, runoffError);
            this.UpdateStatusPanel(this.staRouting, this.StatusButtonSecondary, this.routingLabel, routingError);
            this.UpdateStatusPanel(this.staGW, this.StatusButtonTertiary, this.groundwaterLabel, groundwaterError);
            // Only values that were parsed are copied into the run results, as text formatted with
            // the current culture; the groundwater error is shown but not stored.
            if (runoffError != FormMain.NoDataValue)
            {
                this.swmmModel.RunResults.RunoffContinuity = runoffError.ToString();
            }
            if (routingError != FormMain.NoDataValue)
            {
                this.swmmModel.RunResults.RoutingContinuity = routingError.ToString();
            }
            // A positive flooding loss from the routing block wins and returns before the report
            // is scanned a second time.
            if (floodingLoss > 0.0)
            {
                this.ShowStatusMessage(this.floodingLabel, Localizer2.GetLocalizedString("785"), this.errorColor);
                return;
            }
            bool hasFlooding;
            bool hasSurcharge;
            // Second pass over the same file, reached only when no positive flooding loss was
            // reported.
            this.ScanReportFlags(this.swmmModel.ReportFile, out hasFlooding, out hasSurcharge);
            if (hasFlooding)
            {
                this.ShowStatusMessage(this.floodingLabel, Localizer2.GetLocalizedString("786"), this.warningColor);
                return;
            }
            if (hasSurcharge)
            {
                this.ShowStatusMessage(this.surchargeLabel, Localizer2.GetLocalizedString("787"), this.warningColor);
                return;
            }
            // No condition applies, so the warning button and its panel are hidden and the old
            // tooltip is cleared.
            this.StatusButtonWarning.Visible = false;
            this.staWarning.Visible = false;
            this.StatusButtonWarning.Tooltip.ContentText = null;
            return;
        }
        else
        {
            // Captions are emptied, but the buttons keep their visibility and hover colors.
            this.StatusButtonWarning.Text = string.Empty;
            this.StatusButtonTertiary.Text = string.Empty;
            this.StatusButtonSecondary.Text = string.Empty;
            this.StatusButtonPrimary.Text = string.Empty;
        }
    }

    /// <summary>
    /// Shows the warning button with the given caption and tooltip. The caption is also kept in
    /// Tag, as UpdateStatusPanel does with its displayed value, and the color is applied as the
    /// hover color.
    /// </summary>
    private void ShowStatusMessage(string text, string toolTipText, Color color)
    {
        this.StatusButtonWarning.Text = text;
        this.StatusButtonWarning.Tag = text;
        this.StatusButtonWarning.Tooltip.ContentText = toolTipText;
        this.staWarning.Visible = true;
        this.StatusButtonWarning.Visible = true;
        this.StatusButtonWarning.UseHoverColor = true;
        this.StatusButtonWarning.HoverColor = color;
    }

    /// <summary>
    /// Sets hasFlooding and hasSurcharge by scanning the report once, line by line, for the two
    /// summary titles. When a title is found, HasSummaryRows consumes lines from the same reader,
    /// so the scan resumes after the line it inspected. The scan stops as soon as both titles were
    /// seen. A missing file gives false for both, and an I/O error is written to the console,
    /// leaving whatever flags were set before it.
    /// </summary>
    private void ScanReportFlags(string reportPath, out bool hasFlooding, out bool hasSurcharge)
    {
        string surchargeTitle = "Conduit Surcharge Summary";
        string floodingTitle = "Node Flooding Summary";
        FileStream fileStream = null;
        bool surchargeFound = false;
        bool floodingFound = false;
        // Both out parameters are cleared before the try so they are defined on every return path.
        hasSurcharge = false;
        hasFlooding = false;
        try
        {
            if (File.Exists(reportPath))
            {
                // The file is opened read-only; the using blocks dispose the stream and reader
                // even when reading throws.
                using (fileStream = new FileStream(reportPath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader streamReader = new StreamReader(fileStream))
                    {
                        while (!streamReader.EndOfStream)
                        {
                            string item = streamReader.ReadLine();
                            // Each section is inspected at most once; the Found flags stop a later
                            // matching line from triggering another look.
                            if (!floodingFound && item.IndexOf(floodingTitle) >= 0)
                            {
                                floodingFound = true;
                                // A flooding row must split into at least seven fields and a
                                // surcharge row into at least six; fewer fields on the first line
                                // after the header means the section holds no table.
                                if (this.HasSummaryRows(streamReader, floodingTitle, 7))
                                {
                                    hasFlooding = true;
                                }
                            }
                            if (!surchargeFound && item.IndexOf(surchargeTitle) >= 0)
                            {
                                surchargeFound = true;
                                if (this.HasSummaryRows(streamReader, surchargeTitle, 6))
                                {
                                    hasSurcharge = true;
                                }
                            }
                            // Both sections seen, so the rest of the file is not read.
                            if (surchargeFound && floodingFound)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors only go to the console; callers see just the flags set so far.
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Decides whether a summary section holds a data table, reading forward from the line after
    /// its title. That line must start with an asterisk rule; the method then skips to the first
    /// dashed rule, skips the column headings up to the second dashed rule, and counts the fields
    /// on the next line. Example: with columnCount 7, a row that splits into 7 or more tokens
    /// returns true. Meeting another asterisk rule before any dashed rule, or end of file, leaves
    /// the result false.
    /// </summary>
    private bool HasSummaryRows(StreamReader reader, string sectionTitle, int columnCount)
    {
        char[] separator = new char[]
        {
            ' '
        };
        // Both prefixes begin with two spaces and lines are not trimmed here, so they match the
        // rules only at that indentation.
        string value = "  **************";
        string value2 = "  --------------------";
        bool result = false;
        string text = reader.ReadLine();
        // Without an asterisk rule right under the title, false is returned after consuming just
        // that one line.
        if (text.StartsWith(value))
        {
            bool nextSectionFound = false;
            text = reader.ReadLine();
            while (text != null && !text.StartsWith(value2))
            {
                if (text.StartsWith(value))
                {
                    nextSectionFound = true;
                    break;
                }
                text = reader.ReadLine();
            }
            if (!nextSectionFound && text != null)
            {
                // Lines between the first and second dashed rules are the column headings and are
                // skipped.
                text = reader.ReadLine();
                while (text != null && !text.StartsWith(value2))
                {
                    text = reader.ReadLine();
                }
                text = reader.ReadLine();
                // Splitting on spaces with empty entries removed collapses padding, so the count
                // is the number of columns on the first data row.
                result = (text.Split(separator, StringSplitOptions.RemoveEmptyEntries).Length >= columnCount);
            }
        }
        return result;
    }

    /// <summary>
    /// Reads the runoff, routing and groundwater continuity errors in percent and the flooding loss
    /// from the report file. The scan starts at the top and ends at the Subcatchment Runoff Summary
    /// or Node Depth Summary title. Each block is recognised by its title followed by an asterisk
    /// rule and ends at its first blank line or its Continuity Error line. Numbers are the last
    /// token of a line, parsed by ParseReportNumber; anything not found keeps its starting value.
    /// </summary>
    internal static void ReadContinuityErrors(string reportPath, out double runoffError, out double routingError, out double groundwaterError, out double floodingLoss)
    {
        string runoffTitle = "Runoff Quantity Continuity";
        string routingTitle = "Flow Routing Continuity";
        string groundwaterTitle = "Groundwater Continuity";
        string asteriskRule = "*****************";
        string subcatchmentRunoffTitle = "Subcatchment Runoff Summary";
        string nodeDepthTitle = "Node Depth Summary";
        string continuityErrorLabel = "Continuity Error (%)";
        string internalOutflowLabel = "Internal Outflow";
        string floodingLossLabel = "Flooding Loss";
        FileStream fileStream = null;
        StreamReader streamReader = null;
        char[] separator = new char[]
        {
            ' '
        };
        // Starting values returned when the file is absent, a block is not found or a token does
        // not parse.
        floodingLoss = FormMain.NoDataValue;
        groundwaterError = -999.0;
        routingError = -999.0;
        runoffError = -999.0;
        try
        {
            if (File.Exists(reportPath))
            {
                fileStream = new FileStream(reportPath, FileMode.Open, FileAccess.Read);
                streamReader = AppHelpers.CreateStreamReader(fileStream);
                string line = streamReader.ReadLine();
                while (line != null)
                {
                    // Lines are trimmed, so titles and labels match regardless of indentation.
                    line = line.Trim();
                    // Reaching either summary title ends the scan, so nothing after it is read.
                    if (line.StartsWith(subcatchmentRunoffTitle) || line.StartsWith(nodeDepthTitle))
                    {
                        break;
                    }
                    if (line.StartsWith(runoffTitle))
                    {
                        line = streamReader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        line = line.Trim();
                        // The title counts only when the very next line is an asterisk rule;
                        // otherwise the outer loop moves on.
                        if (line.StartsWith(asteriskRule))
                        {
                            // The inner loop starts on the asterisk line itself, which matches no
                            // label, and walks the block until a blank line or the Continuity
                            // Error line.
                            while (line != null)
                            {
                                line = line.Trim();
                                if (string.IsNullOrEmpty(line))
                                {
                                    break;
                                }
                                if (line.StartsWith(continuityErrorLabel))
                                {
                                    string[] array = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                    if (array.Length > 0)
                                    {
                                        // The last token holds the number. Example: "Continuity
                                        // Error (%) ..... -0.123" splits into tokens ending in
                                        // "-0.123", which parses to -0.123.
                                        runoffError = FormMain.ParseReportNumber(array[array.Length - 1]);
                                    }
                                    break;
                                }
                                line = streamReader.ReadLine();
                            }
                        }
                    }
                    else if (line.StartsWith(routingTitle))
                    {
                        line = streamReader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        line = line.Trim();
                        if (line.StartsWith(asteriskRule))
                        {
                            while (line != null)
                            {
                                line = line.Trim();
                                if (string.IsNullOrEmpty(line))
                                {
                                    break;
                                }
                                // Both labels write floodingLoss, so when both lines appear the
                                // later one in the block wins.
                                if (line.StartsWith(internalOutflowLabel) || line.StartsWith(floodingLossLabel))
                                {
                                    string[] array = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                    if (array.Length > 0)
                                    {
                                        floodingLoss = FormMain.ParseReportNumber(array[array.Length - 1]);
                                    }
                                }
                                else if (line.StartsWith(continuityErrorLabel))
                                {
                                    string[] array2 = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                    if (array2.Length > 0)
                                    {
                                        routingError = FormMain.ParseReportNumber(array2[array2.Length - 1]);
                                    }
                                    // The Continuity Error line ends the routing block; lines
                                    // after it are not examined as part of the block.
                                    break;
                                }
                                line = streamReader.ReadLine();
                            }
                        }
                    }
                    else if (line.StartsWith(groundwaterTitle))
                    {
                        line = streamReader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        line = line.Trim();
                        if (line.StartsWith(asteriskRule))
                        {
                            while (line != null)
                            {
                                line = line.Trim();
                                if (string.IsNullOrEmpty(line))
                                {
                                    break;
                                }
                                if (line.StartsWith(continuityErrorLabel))
                                {
                                    string[] array3 = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                    if (array3.Length > 0)
                                    {
                                        groundwaterError = FormMain.ParseReportNumber(array3[array3.Length - 1]);
                                    }
                                    break;
                                }
                                line = streamReader.ReadLine();
                            }
                        }
                    }
                    // A block may have read to end of file, in which case the outer loop stops
                    // instead of reading again.
                    if (line == null)
                    {
                        break;
                    }
                    line = streamReader.ReadLine();
                }
                // Closed and set to null on the normal path, so the finally block only closes
                // streams left open by an exception.
                streamReader.Close();
                streamReader = null;
                fileStream.Close();
                fileStream = null;
            }
        }
        catch (Exception ex)
        {
            // A failure leaves every value not yet parsed at its starting value.
            Console.Write(ex.ToString());
        }
        finally
        {
            if (streamReader != null)
            {
                streamReader.Close();
            }
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }
    }

    /// <summary>
    /// Applies the map favorite stored under name to the map viewer; an empty or unknown name does
    /// nothing, and any exception from the lookup or apply is shown in an error dialog.
    /// </summary>
    internal void OpenReportViewer(string name)
    {
        try
        {
            MapFavorite favorite = this.FindReportViewerItem(name);
            if (favorite != null)
            {
                favorite.ApplyToViewer(this.mapViewer);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Returns the map favorite stored under name in GetMapFavorites, or null for an empty or
    /// unknown name.
    /// </summary>
    internal MapFavorite FindReportViewerItem(string name)
    {
        MapFavorite result = null;
        if (!string.IsNullOrEmpty(name) && this.GetMapFavorites().ContainsKey(name))
        {
            this.GetMapFavorites().TryGetValue(name, out result);
        }
        return result;
    }

    /// <summary>
    /// Converts a report token to a double with the invariant culture, so a period is the decimal
    /// separator whatever the user's locale. Leading periods are removed first, so leader dots
    /// joined to a number are dropped: "...1.25" becomes "1.25". A token that still fails to parse,
    /// an empty one included, returns NoDataValue.
    /// </summary>
    private static double ParseReportNumber(string value)
    {
        double result;
        try
        {
            while (value.Length > 0 && value[0] == '.')
            {
                value = value.Substring(1);
            }
            result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
        catch
        {
            result = FormMain.NoDataValue;
        }
        return result;
    }

    /// <summary>
    /// Shows one continuity value on a status button and colors its hover state by size.
    /// NoDataValue hides the panel and collapses it to zero width, with the caption set to the
    /// label plus the not-available text. Otherwise the value is rounded to one decimal and its
    /// magnitude picks the color: above 5 error, above 1 warning, else ok. Example: -3.26 rounds to
    /// -3.3, magnitude 3.3, warning; exactly 5.0 is still a warning.
    /// </summary>
    private void UpdateStatusPanel(NStatusBarPanel panel, StatusButton button, string label, double value)
    {
        // Without a button nothing is changed, the panel included.
        if (button == null)
        {
            return;
        }
        if (value == FormMain.NoDataValue)
        {
            button.Text = label + " " + this.notAvailableText;
            button.UseHoverColor = false;
            button.Tag = this.notAvailableText;
            panel.Visible = false;
            // MinWidth and Width both go to zero so the hidden panel takes no room.
            panel.MinWidth = 0;
            panel.Width = 0;
            return;
        }
        // Math.Round rounds halves to even by default, and ToString uses the current culture, so
        // the caption may show a comma as the decimal separator.
        value = Math.Round(value, 1);
        button.Text = label + " " + value.ToString() + "%";
        button.Tag = value.ToString() + "%";
        panel.Visible = true;
        button.UseHoverColor = true;
        // The thresholds use the rounded magnitude, so negative and positive errors of the same
        // size get the same color.
        value = Math.Abs(value);
        if (value > 5.0)
        {
            button.HoverColor = this.errorColor;
            return;
        }
        if (value > 1.0)
        {
            button.HoverColor = this.warningColor;
            return;
        }
        button.HoverColor = this.okColor;
    }

    /// <summary>
    /// Resizes the run status panel to fit its current text plus padding, then lays out the status
    /// buttons. Below 400 pixels of form width nothing is resized, but the finally block still
    /// refreshes the status bar, going through Invoke when called off the UI thread.
    /// </summary>
    private void AdjustStatusBarWidth()
    {
        int width = base.Width;
        int num = 0;
        try
        {
            if (width < 400)
            {
                return;
            }
            num = AppHelpers.MeasureTextWidth(this.staRunStatus.Text, this.statusBar.Font);
            if (base.WindowState == FormWindowState.Maximized)
            {
                // Padding example: text measuring 120 in a normal window, with scaling on and
                // Chinese selected, gives 120 + 40 + 6 + 8 = 174.
                num += 28;
            }
            else
            {
                num += 40;
            }
            if (AppHelpers.ScalingEnabled)
            {
                num += 6;
            }
            if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            {
                num += 8;
            }
            this.SetPanelWidth(this.staRunStatus, num);
            this.LayoutStatusButtons();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        finally
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(this.RefreshStatusBar));
            }
            else
            {
                this.statusBar.Refresh();
            }
        }
    }

    /// <summary>
    /// Sets a panel's width, raised to at least 10. When the width is below the panel's MinWidth,
    /// the minimum is lowered to match first; example: MinWidth 50 and width 30 set both to 30.
    /// </summary>
    private void SetPanelWidth(NStatusBarPanel panel, int width)
    {
        if (width < 10)
        {
            width = 10;
        }
        if (width < panel.MinWidth)
        {
            panel.MinWidth = width;
        }
        panel.Width = width;
    }

    /// <summary>
    /// Rebuilds the project status button caption as ProjectPrefix plus ImperialLengthLabel when
    /// the settings flag is on, or ImperialAreaLabel when it is off, with hover coloring only in
    /// the first case. A project whose map units are degrees forces the flag off and writes false
    /// back through SetSettingsFlag.
    /// </summary>
    public void UpdateAutoLengthButton()
    {
        bool flag = this.GetSettingsFlag();
        TBaseProject project = this.GetActiveProject();
        try
        {
            // The caption is reset on every call so the suffix is never appended twice.
            this.projectStatusButton.Text = ProjectPrefix;
            if (project != null && project.MapDimension.Units == FieldCatalog.MapUnitKind.Degrees)
            {
                flag = false;
                this.SetSettingsFlag(false);
            }
            if (flag)
            {
                this.projectStatusButton.Text += ImperialLengthLabel;
                this.projectStatusButton.UseHoverColor = true;
            }
            else
            {
                this.projectStatusButton.Text += ImperialAreaLabel;
                this.projectStatusButton.UseHoverColor = false;
            }
            this.projectStatusButton.Refresh();
        }
        catch (Exception ex)
        {
            // A null button is reported with its own message; other failures go to the generic
            // error dialog.
            if (this.projectStatusButton == null)
            {
                FormMessage.ShowTextWithIcon("Auto length button is null.", MessageBoxIcon.Hand);
            }
            else
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
    }

    /// <summary>
    /// Returns the first owned form of type T in OwnedForms order, or null when there is none.
    /// </summary>
    internal T GetOwnedForm<T>() where T : Form
    {
        for (int i = 0; i < this.OwnedForms.Length; i++)
        {
            T form = this.OwnedForms[i] as T;
            if (form != null)
            {
                return form;
            }
        }
        return default(T);
    }

    /// <summary>
    /// Maps each tool type to the method or dialog that runs it; values with no case do nothing.
    /// Any exception while starting a tool is caught here and shown in an error dialog, so callers
    /// need no handling of their own.
    /// </summary>
    internal void RunTool(TToolsType toolType)
    {
        try
        {
            switch (toolType)
            {
                case TToolsType.Summary:
                    this.ShowSummary();
                    break;
                case TToolsType.SelectOrphans:
                    this.ShowSelectOrphansForm();
                    break;
                case TToolsType.SelectBySlope:
                    this.ShowSelectNegativeSlopeDialog();
                    break;
                case TToolsType.Validation:
                    this.ShowValidation();
                    break;
                case TToolsType.CheckOutlet:
                    this.ShowCheckOutlet();
                    break;
                case TToolsType.Distribution:
                    this.ShowAttributes();
                    break;
                case TToolsType.RemoveDeadends:
                    this.ShowRemoveDeadendsDialog();
                    break;
                case TToolsType.FindLaterals:
                    this.ShowFindLateralsForm();
                    break;
                case TToolsType.Replace:
                    this.ShowReplaceDialog(false);
                    break;
                case TToolsType.Renumber:
                    this.ShowRenumber();
                    break;
                case TToolsType.CleanPolygon:
                    this.CleanPolygon();
                    break;
                case TToolsType.AreaWeighting:
                    this.ShowAreaWeightingDialog();
                    break;
                case TToolsType.DualCreator:
                    this.ShowCreateMajorDialog();
                    break;
                case TToolsType.Groundwater:
                    this.ShowGroundwaterDialog();
                    break;
                case TToolsType.PipeSizing:
                    this.ShowPipeSizing();
                    break;
                case TToolsType.AutoConnect:
                    this.ShowAutoConnectDialog();
                    break;
                case TToolsType.Simplify:
                    this.ShowSimplifyDialog();
                    break;
                case TToolsType.FloodTransect:
                    this.RunFloodTransect();
                    break;
                case TToolsType.SA:
                    this.ShowSensitivityDialog();
                    break;
                case TToolsType.Voronoi:
                    this.ShowVoronoiDialog();
                    break;
                case TToolsType.SubSchematic:
                    this.ShowSubSchematic();
                    break;
                case TToolsType.SetDirection:
                    this.ShowSetDirectionDialog();
                    break;
                case TToolsType.AlignVertices:
                    this.ShowAlignVerticesForm();
                    break;
                case TToolsType.Delineation:
                    this.ShowDelineation();
                    break;
                case TToolsType.StorageCreator:
                    this.RunStorageCreator();
                    break;
                case TToolsType.SetAreaLength:
                    this.ShowSetArea();
                    break;
                case TToolsType.SetOutlet:
                    this.ShowSetOutlet();
                    break;
                case TToolsType.SetWidth:
                    this.ShowSetWidth();
                    break;
                case TToolsType.SetOffset:
                    this.ShowSetConduitOffset();
                    break;
                case TToolsType.AlignCrown:
                    this.ShowAlignConduit();
                    break;
                case TToolsType.SetDrop:
                    this.ShowSetDrop();
                    break;
                case TToolsType.SetInvert:
                    this.ShowSetInverts();
                    break;
                case TToolsType.SetRim:
                    this.ShowSetRim();
                    break;
                case TToolsType.SetDEM:
                    this.ShowDemElevation();
                    break;
                case TToolsType.SetSurchargeEl:
                    this.ShowSetSurcharge();
                    break;
                case TToolsType.SetSlope:
                    this.ShowSetSlopeDialog();
                    break;
                case TToolsType.SetSubSlope:
                    this.ShowDemSlope();
                    break;
                case TToolsType.GeneratePoints:
                    this.RunGeneratePointsTool();
                    break;
                case TToolsType.CreateMesh:
                    this.RunCreateMeshTool();
                    break;
                case TToolsType.CreateOut:
                    this.ShowBoundaryForm();
                    break;
                case TToolsType.Inflow2D:
                    this.RunInflow2DTool();
                    break;
                case TToolsType.RainGrid:
                    this.RunRainGridTool();
                    break;
                case TToolsType.ConnectTo2D:
                    this.ShowConnectTo2DForm();
                    break;
                case TToolsType.Contour:
                    this.RunContourTool();
                    break;
                case TToolsType.Riskmap:
                    this.RunRiskmapTool();
                    break;
                case TToolsType.HydrographTS:
                    this.RunHydrographTimeSeriesTool();
                    break;
                case TToolsType.Render2D:
                    this.RunRender2DTool();
                    break;
                case TToolsType.Gen2DRaster:
                    // Raster generation needs the 2D manager enabled; otherwise the setup dialog
                    // opens instead.
                    if (!this.Get2DManager().IsEnabled)
                    {
                        this.Show2DSetupDialog();
                    }
                    else
                    {
                        // Forms passed to ShowToolDialog are shown modally and disposed
                        // afterwards; a factory that returns null shows nothing.
                        this.ShowToolDialog(new Form2DRaster());
                    }
                    break;
                case TToolsType.Points2DEM:
                    this.ShowToolDialog(new FormPoints2DEM());
                    break;
                case TToolsType.SetDEMSlope:
                    this.ShowToolDialog(new FormDEMSlope());
                    break;
                case TToolsType.Buffer:
                    this.ShowToolDialog(FormBuffer.CreateDialog());
                    break;
                case TToolsType.ClipPolygon:
                    this.ShowToolDialog(FormClipPolygon.CreateForSelection());
                    break;
                case TToolsType.ClipDEM:
                    this.ShowToolDialog(FormClipDEM.ShowClipForm());
                    break;
                case TToolsType.EditDEM:
                    this.ShowFormOfType<FormEditDEM>();
                    break;
                case TToolsType.DEM2Points:
                    this.ShowToolDialog(new FormDEM2Points());
                    break;
                case TToolsType.DEM2Polygons:
                    this.ShowToolDialog(new FormDEM2Polygons());
                    break;
                case TToolsType.Georeference:
                    this.ShowFormOfType<FormGeoreference>();
                    break;
                case TToolsType.MergeDEM:
                    this.ShowToolDialog(new FormMergeDEM());
                    break;
                case TToolsType.DEMContour:
                    this.ShowToolDialog(new FormDEMContour());
                    break;
                case TToolsType.RasterCalculator:
                    this.ShowFormOfType<FormRasterCalculator>();
                    break;
                case TToolsType.Polygon2DEM:
                    this.ShowToolDialog(new FormPolygon2Raster());
                    break;
                case TToolsType.AddRaster:
                    this.ShowFormOfType<FormAddFeature>();
                    break;
                case TToolsType.EnergyReport:
                    this.ShowToolDialog(FormEnergyReport.OpenReport());
                    break;
                case TToolsType.ReactionReport:
                    this.ShowToolDialog(FormReactionReport.Open());
                    break;
                case TToolsType.GateSensitivity:
                    {
                        // Shown modeless, only when the factory returns a form, and not disposed
                        // here.
                        Form form = FormGateSensitivity.ShowGateSensitivity();
                        if (form != null)
                        {
                            form.Show();
                        }
                        break;
                    }
                case TToolsType.FireFlow:
                    // An existing fire flow form that is not disposed is shown and focused again
                    // instead of running the script a second time.
                    if (this.fireFlowForm != null && !this.fireFlowForm.IsDisposed)
                    {
                        this.fireFlowForm.Show();
                        this.fireFlowForm.Focus();
                    }
                    else
                    {
                        // The script creates its own form; PyForm.LastForm is read right after to
                        // keep a reference for the next call, and the main form becomes its owner.
                        ScriptToolLauncher.GetInstance().RunTool(ScriptTools.FireFlow);
                        this.fireFlowForm = PyForm.LastForm;
                        if (this.fireFlowForm != null)
                        {
                            this.fireFlowForm.Owner = this;
                        }
                    }
                    break;
                case TToolsType.CurveAnalyzer:
                    ScriptToolLauncher.GetInstance().RunTool(ScriptTools.CurveAnalyzer);
                    break;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Like the other 2D helpers below, it opens the 2D setup dialog when the 2D manager is not
    /// enabled and runs its action only when it is.
    /// </summary>
    private void RunRainGridTool()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        this.Get2DManager().RunRainGrid();
    }

    private void RunInflow2DTool()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        this.Get2DManager().RunInflow2D();
    }

    /// <summary>
    /// Shows the form modally and disposes it in finally, even when ShowDialog throws; a null form
    /// is ignored.
    /// </summary>
    private void ShowToolDialog(Form form)
    {
        try
        {
            if (form != null)
            {
                form.ShowDialog();
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        finally
        {
            if (form != null)
            {
                form.Dispose();
                form = null;
            }
        }
    }

    /// <summary>
    /// Closes every open vertex alignment form, cancels any map editing action in progress, then
    /// opens a new modeless vertex alignment form for this window.
    /// </summary>
    private void ShowAlignVerticesForm()
    {
        try
        {
            for (int i = 0; i < this.OwnedForms.Length; i++)
            {
                if (this.OwnedForms[i] is FormVertexAlignment)
                {
                    this.OwnedForms[i].Close();
                    // Closing drops the form from OwnedForms, which is read afresh on every pass,
                    // so later forms shift down one place; the index is stepped back, clamped at
                    // zero, to follow that shift.
                    i--;
                    if (i < 0)
                    {
                        i = 0;
                    }
                }
            }
            this.mapEditor.CancelCurrentAction();
            FormVertexAlignment formVertexAlignment = new FormVertexAlignment(this);
            formVertexAlignment.Show();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Opens a new laterals form only when CanEditNetwork returns true; the current map action is
    /// cancelled and open laterals forms are closed first.
    /// </summary>
    private void ShowFindLateralsForm()
    {
        try
        {
            if (!this.CanEditNetwork())
            {
                return;
            }
            this.mapEditor.CancelCurrentAction();
            for (int i = 0; i < this.OwnedForms.Length; i++)
            {
                if (this.OwnedForms[i] is FormLaterals)
                {
                    this.OwnedForms[i].Close();
                    i--;
                    if (i < 0)
                    {
                        i = 0;
                    }
                }
            }
            FormLaterals formLaterals = new FormLaterals(this);
            formLaterals.Show();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Asks through a task dialog where hydrographs should come from and runs the matching
    /// extraction on the 2D manager. Command link IDs map as follows: 0 extracts from the
    /// selection, 3 from a layer, and 1 sets hasTimeArray and calls ExtractHydrographs(false).
    /// Cancel or any other result does nothing.
    /// </summary>
    private void RunHydrographTimeSeriesTool()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        TaskDialog dialog = new TaskDialog(this);
        dialog.AddCommandLink(0, null, Localizer2.GetLocalizedString("788"), Localizer2.GetLocalizedString("789"));
        dialog.AddCommandLink(3, null, Localizer2.GetLocalizedString("6482"), Localizer2.GetLocalizedString("6480"));
        dialog.AddCommandLink(1, null, Localizer2.GetLocalizedString("790"), Localizer2.GetLocalizedString("791"));
        dialog.SetContent(Localizer2.GetLocalizedString("792"), Localizer2.GetLocalizedString("792"), Localizer2.GetLocalizedString("793"), TaskDialogButtons.Cancel, 0);
        dialog.SetWidth(180);
        int choice = dialog.Show();
        if (choice == 1)
        {
            // Set first, so it is already true when ExtractHydrographs runs.
            this.Get2DManager().hasTimeArray = true;
            this.Get2DManager().ExtractHydrographs(false);
            return;
        }
        if (choice == 0)
        {
            this.Get2DManager().ExtractHydrographsFromSelection();
            return;
        }
        if (choice == 3)
        {
            this.Get2DManager().ExtractHydrographsFromLayer();
        }
    }

    /// <summary>
    /// Shows the time series dialog modally and runs the settings it produced only when the result
    /// is OK. GetSettings is read even after Cancel, before the form is disposed in finally.
    /// </summary>
    internal void ShowCreateTimeSeriesDialog()
    {
        FormCreateTS formCreateTS = null;
        try
        {
            formCreateTS = new FormCreateTS();
            DialogResult dialogResult = formCreateTS.ShowDialog();
            BiasSettings settings = formCreateTS.GetSettings();
            if (dialogResult == DialogResult.OK)
            {
                settings.Execute();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            if (formCreateTS != null)
            {
                formCreateTS.Dispose();
            }
        }
    }

    private void RunRiskmapTool()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        this.Get2DManager().CreateRiskMap();
    }

    private void RunContourTool()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        this.Get2DManager().CreateContours();
    }

    /// <summary>
    /// Opens the point generation dialog and, after it closes, runs the script it left in
    /// generatePointsScript. The script is read before Dispose and run afterwards, so the dialog is
    /// gone while it runs; a null script skips the run. A non-empty report is written to the log.
    /// </summary>
    private void RunGeneratePointsTool()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        try
        {
            Form2DPoints form2DPoints = new Form2DPoints(this);
            form2DPoints.ShowDialog();
            Py2DGeneratePoints py2DGeneratePoints = form2DPoints.generatePointsScript;
            form2DPoints.Dispose();
            if (py2DGeneratePoints != null)
            {
                py2DGeneratePoints.Run();
            }
            string report = (py2DGeneratePoints != null) ? py2DGeneratePoints.Report : null;
            if (!string.IsNullOrEmpty(report))
            {
                this.WriteLogMessage(report, Localizer2.GetLocalizedString("1718"));
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Same flow for mesh creation; the report is logged under the program version text, and the
    /// layer gallery is refreshed in finally even when the run fails.
    /// </summary>
    private void RunCreateMeshTool()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        try
        {
            Form2DMesh form2DMesh = new Form2DMesh(this);
            form2DMesh.ShowDialog();
            Py2DCreateMesh py2DCreateMesh = form2DMesh.createMeshTool;
            form2DMesh.Dispose();
            if (py2DCreateMesh != null)
            {
                py2DCreateMesh.Run();
            }
            string report = (py2DCreateMesh != null) ? py2DCreateMesh.Report : null;
            if (!string.IsNullOrEmpty(report))
            {
                this.WriteLogMessage(report, AppConstants.ProgramVersionText);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            this.layerCtrl.LayerTree.RefreshGallery();
        }
    }

    /// <summary>
    /// Modal boundary dialog, disposed after it closes; reached only with the 2D manager enabled.
    /// </summary>
    private void ShowBoundaryForm()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        try
        {
            FormBoundary formBoundary = new FormBoundary(this);
            formBoundary.ShowDialog();
            formBoundary.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Same pattern as ShowBoundaryForm, for FormConnectTo2D.
    /// </summary>
    internal void ShowConnectTo2DForm()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        try
        {
            FormConnectTo2D formConnectTo2D = new FormConnectTo2D(this);
            formConnectTo2D.ShowDialog();
            formConnectTo2D.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    internal void RunRender2DTool()
    {
        if (!this.Get2DManager().IsEnabled)
        {
            this.Show2DSetupDialog();
            return;
        }
        this.Get2DManager().Render2D();
    }

    /// <summary>
    /// Reuses the first FormSelectOrphans among the owned forms that is not disposed, or creates a
    /// new one, and shows it modeless; nothing opens when HasEditableTarget returns false.
    /// </summary>
    private void ShowSelectOrphansForm()
    {
        try
        {
            if (!this.HasEditableTarget())
            {
                return;
            }
            FormSelectOrphans formSelectOrphans = null;
            for (int i = 0; i < this.OwnedForms.Length; i++)
            {
                FormSelectOrphans existingForm = this.OwnedForms[i] as FormSelectOrphans;
                if (existingForm != null && !this.OwnedForms[i].IsDisposed)
                {
                    formSelectOrphans = existingForm;
                    break;
                }
            }
            if (formSelectOrphans == null)
            {
                formSelectOrphans = new FormSelectOrphans(this);
            }
            formSelectOrphans.Show();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Maps each of the eight dock tabs by its editorName. Dictionary.Add throws ArgumentException
    /// on a repeated key, so the editor names must be distinct, and each tab field must be set or
    /// the loop throws.
    /// </summary>
    internal Dictionary<string, DraggableTab> BuildLayerDictionary()
    {
        Dictionary<string, DraggableTab> dictionary = new Dictionary<string, DraggableTab>();
        DraggableTab[] array = new DraggableTab[]
        {
            this.mapTab,
            this.tableTab,
            this.graphTab,
            this.profileTab,
            this.detailsTab,
            this.statusTab,
            this.reportTab,
            this.scriptsTab
        };
        for (int i = 0; i < array.Length; i++)
        {
            dictionary.Add(array[i].editorName, array[i]);
        }
        return dictionary;
    }

    /// <summary>
    /// Makes the form's font family and size the default theme font in Regular style; any failure
    /// is ignored and the earlier default stays.
    /// </summary>
    private void ApplyThemeFont()
    {
        try
        {
            NThemeFontInfo.Default = new NThemeFontInfo(this.Font.Name, this.Font.Size, FontStyleEx.Regular);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the flag that FormMain_Shown holds true for all of its startup work and clears in
    /// its last finally block.
    /// </summary>
    internal bool IsStartupComplete2()
    {
        return this.SuppressBackstageClose;
    }

    /// <summary>
    /// Runs the first-shown startup sequence. Visual setup has its own try, so a failure there
    /// still lets the window initialize; then views are built and refreshed, and the form either
    /// closes when EnsureDotNetFramework fails, runs the startup commands, or marks the backstage
    /// to open. The outer finally opens the backstage when marked, with the welcome page when
    /// allowed, then shows the main panels and resets IsBusy, isLoading and SuppressBackstageClose.
    /// </summary>
    private void FormMain_Shown(object sender, EventArgs e)
    {
        FormMain.BackstageRefreshContext context = new FormMain.BackstageRefreshContext();
        context.MainForm = this;
        context.ShowWelcome = false;
        bool showBackstage = false;
        try
        {
            // Held true until the last finally; IsStartupComplete2 reports it to other code
            // meanwhile.
            this.SuppressBackstageClose = true;
            try
            {
                this.CloseWelcomeForm();
                NUIManager.ApplyPalette(this.SplitterPanelHost);
                this.BackColor = NUIManager.Palette.Control;
                this.ApplyThemeFont();
                this.splitOuter.Visible = false;
                // When IsExitOnly is true the saved layout is dropped and the window is moved
                // twice its height above the screen top, e.g. a height of 600 gives Top -1200, so
                // it stays off screen.
                if (this.startupArguments != null && this.startupArguments.IsExitOnly())
                {
                    this.panelLayout = null;
                    base.WindowState = FormWindowState.Normal;
                    this.Top = 0 - this.Height * 2;
                }
                else if (this.panelLayout != null)
                {
                    this.panelLayout.ApplyLayout(ReportSection.Value5);
                }
                this.HideProjectPanel();
                this.LastCheckTime = DateTime.Now;
                // Example: a 1200 by 800 client area with the backstage view at Y 30 sizes the
                // view to 1202 by 771.
                int width = this.ClientSize.Width + 2;
                int height = this.ClientSize.Height - this.BackstageView.Location.Y;
                this.BackstageView.Size = new Size(width, height + 1);
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            // The welcome page is considered only when there are no startup commands and the Hide
            // Welcome registry value reads false, which is also its default.
            if (this.startupArguments == null || !this.startupArguments.HasCommands())
            {
                string registrySection = Activation.GetRegistrySection();
                bool hideWelcome = AppHelpers.ReadRegistryBool(null, "Hide Welcome", registrySection, false);
                if (!hideWelcome)
                {
                    context.ShowWelcome = true;
                }
            }
            this.InitializeMainWindow();
            this.RefreshAllViews(false);
            base.Refresh();
            this.SaveWindowHandles();
            this.layerCtrl.LayerTree.Font = this.ProjectCtrl.GalleryPanel.Font;
            // The remaining setup runs only if the form has not been disposed meanwhile.
            if (!base.IsDisposed)
            {
                this.isLoading = false;
                this.dockHost.ApplyLayout();
                this.ApplySplitterDistance();
                // In the Alternate mode, map and script panels hosted in dockHost have drawing
                // suspended while the graph and table hosted there refresh, then drawing resumes.
                if (this.dockHost.Mode == FormMain.ExportMode.Alternate)
                {
                    if (this.mapTab.HostPanel == this.dockHost)
                    {
                        this.MapPanel.SetDrawingSuspended(true);
                    }
                    if (this.scriptsTab.HostPanel == this.dockHost)
                    {
                        this.scriptsForm.SetDrawingSuspended(true);
                    }
                    if (this.graphTab.HostPanel == this.dockHost)
                    {
                        this.Graph.RefreshChart();
                    }
                    if (this.tableTab.HostPanel == this.dockHost)
                    {
                        this.GIStable.RefreshTable(true);
                    }
                    if (this.mapTab.HostPanel == this.dockHost)
                    {
                        this.MapPanel.SetDrawingSuspended(false);
                    }
                    if (this.scriptsTab.HostPanel == this.dockHost)
                    {
                        this.scriptsForm.SetDrawingSuspended(false);
                    }
                }
                this.ApplyPanelLayout(ReportSection.Value5);
                this.IsBusy = false;
                // Without the required .NET Framework the window closes; the finally below still
                // runs.
                if (!FormMain.EnsureDotNetFramework())
                {
                    this.Close();
                }
                else
                {
                    this.UpdateCsStatus();
                    // Startup commands skip both the backstage and the welcome page, and the main
                    // panels are made visible before Execute runs them.
                    if (this.startupArguments != null && this.startupArguments.HasCommands())
                    {
                        showBackstage = false;
                        context.ShowWelcome = false;
                        this.splitOuter.Visible = true;
                        this.pnlMain.Visible = true;
                        this.startupArguments.Execute();
                    }
                    else
                    {
                        showBackstage = true;
                    }
                    FormMain.ActivateControl(this.ProjectCtrl);
                }
            }
        }
        catch (Exception ex2)
        {
            Console.Write(ex2.ToString());
        }
        finally
        {
            try
            {
                // Runs even when startup threw; showBackstage is true only if the no-command
                // branch was reached, so the backstage opens only then.
                this.RefreshCurrentView();
                if (showBackstage)
                {
                    this.OpenBackstage(context.ShowWelcome);
                    this.BackstageView.Refresh();
                    if (context.ShowWelcome)
                    {
                        this.SetUpdateSuspended(true);
                        // With a license key the welcome URL is shown now; otherwise an empty page
                        // is shown and opening the welcome page is deferred through
                        // Help.pendingNavigation.
                        if (Help.HasLicenseKey())
                        {
                            this.ShowBackstageAt(Help.GetWelcomeUrl());
                        }
                        else
                        {
                            this.BackstageView.ShowPage(null);
                            Help.pendingNavigation = new Action(context.OpenWelcomePage);
                        }
                    }
                    // An already visible view is refreshed on the UI thread; a hidden one is just
                    // made visible.
                    if (this.BackstageView.Visible)
                    {
                        this.BackstageView.RefreshOnUiThread();
                    }
                    else
                    {
                        this.BackstageView.Visible = true;
                    }
                    this.ActiveControl = this.BackstageView;
                }
                this.ShowSupportExpiryIfNeeded();
                DefaultPythonInterpreter.GetInstance().RunImporterCheckAsync();
            }
            catch (Exception ex3)
            {
                Console.Write(ex3.ToString());
            }
            finally
            {
                // Whatever happened above, startup ends with the main panels visible and the busy,
                // loading and suppress flags cleared.
                this.IsBusy = false;
                this.isLoading = false;
                this.splitOuter.Visible = true;
                this.pnlMain.Visible = true;
                this.pnlRight.Visible = true;
                this.SuppressBackstageClose = false;
            }
        }
    }

    internal bool IsUpdateSuspended()
    {
        return this.updateSuspended;
    }

    internal void SetUpdateSuspended(bool value)
    {
        this.updateSuspended = value;
    }

    /// <summary>
    /// Shows the Python installer dialog on the UI thread; from another thread Invoke is used,
    /// which waits until the modal dialog is closed.
    /// </summary>
    internal void ShowPythonInstaller()
    {
        if (this.InvokeRequired)
        {
            this.Invoke(new Action(this.ShowPythonInstallerDialog));
            return;
        }
        this.ShowPythonInstallerDialog();
    }

    /// <summary>
    /// The modal dialog is owned by this form, kept on top and titled with the application title.
    /// </summary>
    private void ShowPythonInstallerDialog()
    {
        FormInstallDefaultPython formInstallDefaultPython = new FormInstallDefaultPython();
        formInstallDefaultPython.Text = Startup2.GetAppTitle();
        formInstallDefaultPython.Owner = this;
        formInstallDefaultPython.TopMost = true;
        formInstallDefaultPython.ShowDialog();
    }

    /// <summary>
    /// When the inner splitter resizes, its layout is adjusted before the right dock is refreshed.
    /// </summary>
    private void splitInner_SizeChanged(object sender, EventArgs e)
    {
        this.AdjustInnerSplitter();
        this.RefreshRightDock();
    }
}
