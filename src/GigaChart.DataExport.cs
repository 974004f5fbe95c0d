/*
 * Exports the chart's data and images, and handles the chart's zoom, search and open-file
 * commands. For image export, the extension chosen in a save dialog picks the ProEssentials
 * writer. For data export, each selected function is gathered through GetSelectedFunction into a
 * FileType and passed to SaveFileByFormat, which treats the dialog's filter index as its format
 * code. For text export, BuildDataTables groups locations whose time stamps match, FillDataTable
 * turns each group into one DataTable, and the rows are joined with tabs. BuildChartTitle supplies
 * the default file name for both save dialogs, and SaveFileByFormat pauses the refresh timer while
 * it writes.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCSWMM;

public partial class GigaChart : UserControl
{
    /// <summary>
    /// Starts an AsyncEventsLoader state machine by hand through AsyncVoidMethodBuilder, so the
    /// method returns to the caller as soon as the loader first awaits. Unhandled exceptions follow
    /// async void rules: they are raised on the captured context, not returned to the caller.
    /// </summary>
    [AsyncStateMachine(typeof(GigaChart.AsyncEventsLoader))]
    internal void LoadFileAsync(string path)
    {
        // The owner, path and state must be set before Start, because Start runs the loader's
        // first step synchronously on this thread and reads those fields straight away.
        GigaChart.AsyncEventsLoader loader = new GigaChart.AsyncEventsLoader();
        loader.Builder = AsyncVoidMethodBuilder.Create();
        loader.Owner = this;
        loader.Path = path;
        loader.State = -1;
        loader.Builder.Start<GigaChart.AsyncEventsLoader>(ref loader);
    }

    internal void ExportImage()
    {
        // An image is refused when there are no function types, unless the IDF tab is showing,
        // since that tab draws its own chart.
        if (this.functionTypes.Count == 0 && !this.IsIdfTabSelected())
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5132"), MessageBoxIcon.Asterisk);
        }
        else
        {
            string filename;
            // The title doubles as the suggested file name. A false result means a message was
            // already shown, so the export stops quietly.
            if (!this.BuildChartTitle(out filename))
                return;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            ExportDialog exportDialog = (ExportDialog)null;
            try
            {
                saveFileDialog1.Filter = Localizer2.GetLocalizedString("5214");
                saveFileDialog1.FileName = filename;
                saveFileDialog1.Title = Localizer2.GetLocalizedString("614");
                saveFileDialog1.InitialDirectory = this.mainForm.locationPaths.GetPath(GigaChart.ExportDirectoryIndex);
                // The filter index is read from the registry, falling back to 2 when no value is
                // stored. It is written back after a successful dialog so the next export offers
                // the same image format.
                int savedFilterIndex = AppHelpers.ReadRegistryInt(GigaChart.GraphSection, GigaChart.GeneralGroup, GigaChart.ImageFormatKey, 2);
                saveFileDialog1.FilterIndex = savedFilterIndex;
                if (saveFileDialog1.ShowDialog() != DialogResult.OK)
                    return;
                int filterIndex = saveFileDialog1.FilterIndex;
                AppHelpers.WriteRegistryInt(GigaChart.GraphSection, GigaChart.GeneralGroup, GigaChart.ImageFormatKey, filterIndex);
                string fileName = saveFileDialog1.FileName;
                this.mainForm.locationPaths.SetPath(GigaChart.ExportDirectoryIndex, Path.GetDirectoryName(saveFileDialog1.FileName));
                // The writer is chosen from the typed extension, not from the selected filter. For
                // example, "chart.JPEG " matches because the comparison ignores case and trims
                // spaces, while ".gif" gets the error message and the method returns.
                string extension = Path.GetExtension(fileName);
                bool isJpeg = false;
                bool isBitmap = false;
                bool isMetafile = false;
                if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpg") || AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpeg"))
                {
                    isJpeg = true;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".png"))
                {
                    isJpeg = false;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".bmp"))
                {
                    isBitmap = true;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".wmf"))
                {
                    isMetafile = true;
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("615"), MessageBoxIcon.Hand);
                    return;
                }
                // The size dialog is told whether the output is a metafile. Its exportWidth and
                // exportHeight are passed straight to the chosen ProEssentials writer.
                exportDialog = new ExportDialog(this.mainForm, isMetafile);
                if (exportDialog.ShowDialog() == DialogResult.OK)
                {
                    // GetActiveGraph picks the chart on the current tab, so the image matches what
                    // the user sees.
                    Pesgo active = this.GetActiveGraph();
                    if (isBitmap)
                    {
                        ((FunctionItems)active.PeFunction).Image.BitmapToFile(exportDialog.exportWidth, exportDialog.exportHeight, fileName);
                    }
                    else if (isMetafile)
                    {
                        ((FontItems)active.PeFont).Fixed = false;
                        ((FunctionItems)active.PeFunction).Image.MetafileToFile(exportDialog.exportWidth, exportDialog.exportHeight, fileName);
                        ((FontItems)active.PeFont).Fixed = true;
                    }
                    else if (isJpeg)
                    {
                        ((FunctionItems)active.PeFunction).Image.JpegToFile(exportDialog.exportWidth, exportDialog.exportHeight, fileName);
                    }
                    else
                    {
                        ((FunctionItems)active.PeFunction).Image.PngToFile(exportDialog.exportWidth, exportDialog.exportHeight, fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialogs or writers is reported here. The finally block still
                // disposes both dialogs.
                AppHelpers.ShowErrorDialog(ex, null);
            }
            finally
            {
                ((System.ComponentModel.Component)saveFileDialog1).Dispose();
                // exportDialog stays null when the method returns early (cancel or unknown
                // extension), so it is disposed only when it was created.
                if (exportDialog != null)
                {
                    ((System.ComponentModel.Component)exportDialog).Dispose();
                    exportDialog = (ExportDialog)null;
                }
            }
        }
    }

    /// <summary>
    /// Builds the default title or file name for the current tab and returns false only when
    /// reading the single time series fails. The scatter tab uses its trimmed main title, and only
    /// when that graph is visible. The IDF tab asks its own tab. For the time-series chart, a dated
    /// title is built only when a time range is set or zoom mode is on. Otherwise the title stays
    /// empty and the method still returns true.
    /// </summary>
    private bool BuildChartTitle(out string title)
    {
        DateTime now = DateTime.Now;
        title = "";
        if (this.IsScatterTabSelected())
        {
            if (((Control)this.graphScatter).Visible)
            {
                title = ((TextItems)this.graphScatter.PeString).MainTitle;
                title = title.Trim();
            }
        }
        else if (this.IsIdfTabSelected())
        {
            title = this.idfTab.GetChartTitle();
        }
        else
        {
            TimeSeriesType timeSeries;
            string titlePrefix = Localizer2.GetLocalizedString("4724") + " ";
            if (this.IsTimeRangeSet())
            {
                // When a range is set, the earlier of StartTime and EndTime is used, so a reversed
                // range still dates the title from its first day.
                now = this.gclass65_0.StartTime <= this.gclass65_0.EndTime ? this.gclass65_0.StartTime : this.gclass65_0.EndTime;
                title = titlePrefix;
            }
            else if (this.Graph.PeGrid.Zoom.Mode)
            {
                // Zoom.MinX is stored as an OLE Automation date, so it is converted back to a
                // DateTime for the title.
                now = DateTime.FromOADate(this.Graph.PeGrid.Zoom.MinX);
                title = titlePrefix;
            }
            // This check is true only when one of the two branches above assigned the prefix,
            // which marks that a dated title should be built.
            if (title == titlePrefix)
            {
                // With exactly one function type, the prefix is replaced by that type's name. For
                // example, type "Flow" with one series "J1" gives "Flow " + string 5216 + "J1 - "
                // + the long date. With several types, the prefix is kept.
                if (this.functionTypes.Count == 1)
                    title = this.functionTypes[0].Type + " ";
                if (this.timeSeriesTypes.Count == 1)
                {
                    try
                    {
                        timeSeries = this.timeSeriesTypes[0];
                        title = title + Localizer2.GetLocalizedString("5216") + timeSeries.ID + " ";
                    }
                    catch
                    {
                        // If reading the single series throws, the user is told and false makes
                        // both callers abort their export.
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4578"), MessageBoxIcon.Hand);
                        return false;
                    }
                }
                title = title + "- " + now.ToLongDateString();
            }
        }
        return true;
    }

    /// <summary>
    /// Exports every selected function to a file whose format comes from the save dialog's filter
    /// index. The file is opened afterwards when openAfterSave is true and the save succeeded.
    /// While the realtime run manager's method_0 reports true, only that manager's help is shown
    /// and nothing is exported.
    /// </summary>
    internal void ExportData(bool openAfterSave)
    {
        SaveFileDialog saveFileDialog = (SaveFileDialog)null;
        try
        {
            if (this.mainForm.GetRealtimeRunManager().method_0())
            {
                this.mainForm.GetRealtimeRunManager().ShowHelp();
            }
            else
            {
                if (this.functionTypes.Count == 0)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5132"), MessageBoxIcon.Asterisk);
                    return;
                }
                string defaultFileName;
                if (!this.BuildChartTitle(out defaultFileName))
                    return;
                // OverwritePrompt is off because ConfirmFileSave asks instead, and that method
                // skips the question for database and spreadsheet extensions.
                saveFileDialog = new SaveFileDialog()
                {
                    Filter = this.currentGraphTitle,
                    FileName = defaultFileName,
                    Title = Localizer2.GetLocalizedString("2537"),
                    InitialDirectory = this.mainForm.locationPaths.GetPath(25),
                    OverwritePrompt = false
                };
                DialogResult dialogResult = saveFileDialog.ShowDialog();
                // FilterIndex is 1-based and is later passed unchanged as the format code to
                // SaveFileByFormat, so the order of entries in currentGraphTitle must match the
                // codes handled there.
                int filterIndex = saveFileDialog.FilterIndex;
                string fileName = saveFileDialog.FileName;
                if (dialogResult != DialogResult.OK)
                    return;
                if (!this.ConfirmFileSave(fileName))
                    return;
                this.mainForm.locationPaths.SetPath(25, Path.GetDirectoryName(fileName));
                bool rangeOnly = false;
                // ConfirmDeleteRange can cancel the export. Its rangeOnly result limits each
                // gathered function to the chosen time range.
                if (!this.ConfirmDeleteRange(this.gclass65_0, this.timeSeriesTypes.Count, out rangeOnly))
                    return;
                bool useTimeStep = true;
                // useTimeStep is turned off for filter 7 (DSS) and 8 (SWMM interface) in all
                // cases. For filters 5 and 6 it is turned off only when at least one function is
                // rainfall.
                if (filterIndex == 7 || filterIndex == 8)
                {
                    useTimeStep = false;
                }
                else if (filterIndex == 6 || filterIndex == 5)
                {
                    int index = 0;
                    while (index < this.functionTypes.Count)
                    {
                        if (this.functionTypes[index].IsRainfall)
                        {
                            useTimeStep = false;
                            break;
                        }
                        ++index;
                    }
                }
                try
                {
                    try
                    {
                        AppHelpers.ShowWaitCursor();
                        // The FileType's kind comes from the target path. It is filled with one
                        // function per entry in functionTypes, in chart order.
                        FileType fileType = FileType.FromPath(fileName);
                        for (int index = 0; index < this.functionTypes.Count; ++index)
                        {
                            FunctionType function;
                            this.GetSelectedFunction(out function, index, useTimeStep, true, rangeOnly);
                            fileType.AddFunction(function);
                        }
                        // Both operands of the non-short-circuit & are evaluated. The file is
                        // opened only when the save returned true and the caller asked for it.
                        if (this.SaveFileByFormat(fileType, fileName, filterIndex) & openAfterSave)
                            this.OpenFile(fileName, false);
                    }
                    catch (Exception ex)
                    {
                        // Save errors are shown with the target file name formatted into string
                        // 5213, followed by the exception message. They do not go to the generic
                        // error dialog.
                        FormMessage.ShowText(string.Format(Localizer2.GetLocalizedString("5213"), (object)fileName) + ex.Message);
                    }
                }
                finally
                {
                    AppHelpers.ResetCursor();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            if (saveFileDialog != null)
            {
                ((Component)saveFileDialog).Dispose();
                saveFileDialog = (SaveFileDialog)null;
            }
        }
    }

    /// <summary>
    /// Returns false only when all three hold: the extension is not a data-file type, the file
    /// already exists, and the user answers anything but Yes. A new file, or a .dss, .mdb, .xls or
    /// .xlsx target, always passes.
    /// </summary>
    internal bool ConfirmFileSave(string fileName)
    {
        if (!this.IsDataFileExtension(fileName) && File.Exists(fileName) && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5217"), (object)Path.GetFileName(fileName)), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
            return false;
        return true;
    }

    internal bool IsDataFileExtension(string fileName)
    {
        string strA = Path.GetExtension(fileName);
        // Each comparison ignores case and surrounding spaces, so " .XLSX" counts as a data file.
        return AppHelpers.EqualsIgnoreCaseTrimmed(strA, ".dss") || AppHelpers.EqualsIgnoreCaseTrimmed(strA, ".mdb") || (AppHelpers.EqualsIgnoreCaseTrimmed(strA, ".xls") || AppHelpers.EqualsIgnoreCaseTrimmed(strA, ".xlsx"));
    }

    /// <summary>
    /// Sorts the function's locations by ID in place, using an exchange sort that swaps whenever a
    /// later ID compares lower. Example: C, A, B becomes A, C, B after the first pass and A, B, C
    /// after the second. String.CompareTo uses the current culture. If an exception occurs, the
    /// list is left partly sorted and the error is shown.
    /// </summary>
    private static void SortLocationsById(FunctionType function)
    {
        try
        {
            for (int index1 = 0; index1 < function.Locations.Count - 1; ++index1)
            {
                TimeSeriesType other = function.Locations[index1];
                for (int index2 = index1 + 1; index2 < function.Locations.Count; ++index2)
                {
                    if (other.ID.CompareTo(function.Locations[index2].ID) > 0)
                    {
                        TimeSeriesType timeSeriesType = other;
                        function.Locations[index1] = function.Locations[index2];
                        function.Locations[index2] = timeSeriesType;
                        // After a swap, the current slot's new occupant is reloaded so the
                        // following comparisons use the smaller ID.
                        other = function.Locations[index1];
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Turns the FileType into tab-separated text: one block per DataTable from BuildDataTables,
    /// each followed by a blank line. On error it shows the error dialog and returns an empty
    /// string. The finally block resets the cursor and closes the progress bar even if the loop
    /// failed part way.
    /// </summary>
    public string ExportFileToText(FileType fileType)
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            DataTable[] dataTableArray = this.BuildDataTables(fileType);
            StringBuilder stringBuilder = new StringBuilder();
            for (int index1 = 0; index1 < dataTableArray.Length; ++index1)
            {
                this.mainForm.SetProgressBar(Localizer2.GetLocalizedString("5219"), dataTableArray[index1].Rows.Count);
                int rowsSinceStep = 0;
                // Progress advances about 100 times per table. With 1000 rows rowsPerStep is 10
                // and Step runs every 11th row, and tables under 100 rows step every 2 rows.
                int rowsPerStep = dataTableArray[index1].Rows.Count / 100;
                if (rowsPerStep <= 0)
                    rowsPerStep = 1;
                for (int index2 = 0; index2 < dataTableArray[index1].Rows.Count; ++index2)
                {
                    // The first three rows of each table are the ID, type and units headers. Cells
                    // left null for excluded locations become empty fields, because string.Join
                    // writes null as an empty string.
                    string row = string.Join("\t", dataTableArray[index1].Rows[index2].ItemArray);
                    stringBuilder.AppendLine(row);
                    ++rowsSinceStep;
                    if (rowsSinceStep > rowsPerStep)
                    {
                        this.mainForm.Step(index2);
                        rowsSinceStep = 0;
                    }
                }
                stringBuilder.Append("\r\n");
                this.mainForm.CloseBar();
            }
            this.DisposeTables(dataTableArray);
            // DisposeTables has already nulled every slot; the local reference is dropped as well
            // before the text is returned.
            dataTableArray = (DataTable[])null;
            return stringBuilder.ToString();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
            this.mainForm.CloseBar();
        }
        return string.Empty;
    }

    /// <summary>
    /// Does the same as ExportFileToText for one function. The function is wrapped in a FileType
    /// made from a null path, so the same table builder and text layout are reused.
    /// </summary>
    public string ExportFunctionToText(FunctionType function)
    {
        try
        {
            AppHelpers.ShowWaitCursor();
            FileType fileType = FileType.FromPath((string)null);
            fileType.AddFunction(function);
            DataTable[] dataTableArray = this.BuildDataTables(fileType);
            StringBuilder stringBuilder = new StringBuilder();
            for (int index1 = 0; index1 < dataTableArray.Length; ++index1)
            {
                this.mainForm.SetProgressBar(Localizer2.GetLocalizedString("5219"), dataTableArray[index1].Rows.Count);
                int rowsSinceStep = 0;
                int rowsPerStep = dataTableArray[index1].Rows.Count / 100;
                if (rowsPerStep <= 0)
                    rowsPerStep = 1;
                for (int index2 = 0; index2 < dataTableArray[index1].Rows.Count; ++index2)
                {
                    string row = string.Join("\t", dataTableArray[index1].Rows[index2].ItemArray);
                    stringBuilder.AppendLine(row);
                    ++rowsSinceStep;
                    if (rowsSinceStep > rowsPerStep)
                    {
                        this.mainForm.Step(index2);
                        rowsSinceStep = 0;
                    }
                }
                stringBuilder.Append("\r\n");
                this.mainForm.CloseBar();
            }
            this.DisposeTables(dataTableArray);
            dataTableArray = (DataTable[])null;
            return stringBuilder.ToString();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
            this.mainForm.CloseBar();
        }
        return string.Empty;
    }

    /// <summary>
    /// Disposes every table and clears its slot, so the array no longer holds the disposed tables.
    /// A null element would throw here.
    /// </summary>
    internal void DisposeTables(DataTable[] tables)
    {
        for (int index = 0; index < tables.Length; ++index)
        {
            tables[index].Dispose();
            tables[index] = (DataTable)null;
        }
    }

    /// <summary>
    /// Splits all locations of all functions into groups that share identical time stamps, and
    /// builds one DataTable per group so every row has one time and a value for each member. A
    /// location joins the first group whose first member HasSameTimes with it; otherwise it starts
    /// a new group. Example: function 0 has A and B on one time base and function 1 has C on
    /// another, giving groups (0,0),(0,1) and (1,0), so two tables.
    /// </summary>
    internal DataTable[] BuildDataTables(FileType fileType)
    {
        List<List<LocationRef>> list1 = new List<List<LocationRef>>();
        StringBuilder stringBuilder = new StringBuilder();
        int count = fileType.CountLocations();
        // The progress counter counts locations, not rows, and advances once per location during
        // grouping.
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3358"), (object)Localizer2.GetLocalizedString("4292").ToLower()), count, false);
        for (int index1 = 0; index1 < fileType.Fns.Count; ++index1)
        {
            FunctionType fn = fileType.Fns[index1];
            for (int index2 = 0; index2 < fn.Locations.Count; ++index2)
            {
                TimeSeriesType location = fn.Locations[index2];
                progress.Increment(1);
                int index3;
                List<LocationRef> group;
                for (index3 = 0; index3 < list1.Count; ++index3)
                {
                    group = list1[index3];
                    // Each location is compared only against each group's first member, which
                    // stands for that group's time base.
                    if (fileType.Fns[group[0].FnIndex].Locations[group[0].LocationIndex].HasSameTimes(location))
                    {
                        group.Add(new LocationRef(index1, index2));
                        break;
                    }
                }
                if (index3 >= list1.Count)
                {
                    group = new List<LocationRef>();
                    LocationRef locationRef = new LocationRef(index1, index2);
                    group.Add(locationRef);
                    list1.Add(group);
                }
            }
        }
        progress.Finish();
        DataTable[] dataTableArray = new DataTable[list1.Count];
        for (int index = 0; index < list1.Count; ++index)
        {
            dataTableArray[index] = new DataTable();
            GigaChart.FillDataTable(dataTableArray[index], list1[index], fileType, stringBuilder);
        }
        // Messages about skipped locations from every FillDataTable call are collected in one log
        // and shown together in a text editor dialog after all tables are built.
        if (stringBuilder.Length > 0)
        {
            FormTextEditor formTextEditor = new FormTextEditor(this.mainForm, true, AppConstants.ApplicationTitle);
            formTextEditor.SetEditorText(stringBuilder.ToString());
            formTextEditor.ShowDialog();
        }
        return dataTableArray;
    }

    /// <summary>
    /// Fills one table for a group of locations that share a time base. Column 0 holds times and
    /// each location gets the next column. Three header rows come first: IDs, function types with
    /// categories as column captions, and units headed by the short date pattern. Then one row
    /// follows per time step. A location without times or values stays in the table but its cells
    /// are null, and the reason is written to log.
    /// </summary>
    internal static void FillDataTable(
        DataTable table,
        List<LocationRef> locations,
        FileType fileType,
        StringBuilder log)
    {
        GigaChart.FillContext fill = new GigaChart.FillContext();
        fill.FileType = fileType;
        fill.Locations = locations;
        fill.MainForm = AppContext.MainForm;
        table.Columns.Add();
        int index1 = 0;
        while (index1 < fill.Locations.Count)
        {
            table.Columns.Add();
            ++index1;
        }
        // One object array is reused for every row. DataRowCollection.Add copies the values into a
        // new row, so overwriting the array afterwards does not change rows already added.
        object[] objArray = new object[table.Columns.Count];
        fill.IncludeFlags = new bool[fill.Locations.Count];
        DateTime[] dateTimeArray = (DateTime[])null;
        int length = 0;
        objArray[0] = (object)"IDs:";
        int index2 = 0;
        while (index2 < fill.Locations.Count)
        {
            fill.IncludeFlags[index2] = true;
            FunctionType fn = fill.FileType.Fns[fill.Locations[index2].FnIndex];
            TimeSeriesType location = fn.Locations[fill.Locations[index2].LocationIndex];
            objArray[index2 + 1] = (object)location.ID;
            // The time column and the row count come from the longest Time array among locations
            // that have values. A location with times but a null Value array is excluded and does
            // not count toward the length.
            if (location.Time != null && location.Time.Length != 0)
            {
                if (location.Value == null)
                {
                    fill.IncludeFlags[index2] = false;
                    log.AppendLine(fn.Type + string.Format(Localizer2.GetLocalizedString("2804"), (object)location.ID));
                }
                else if (location.Time.Length > length)
                {
                    length = location.Time.Length;
                    dateTimeArray = location.Time;
                }
            }
            else
            {
                fill.IncludeFlags[index2] = false;
                log.AppendLine(fn.Type + string.Format(Localizer2.GetLocalizedString("2803"), (object)location.ID));
            }
            ++index2;
        }
        table.Rows.Add(objArray);
        objArray[0] = (object)"Date/Time";
        int index3 = 0;
        while (index3 < fill.Locations.Count)
        {
            FunctionType fn = fill.FileType.Fns[fill.Locations[index3].FnIndex];
            objArray[index3 + 1] = (object)fn.Type;
            table.Columns[index3 + 1].Caption = fn.Category;
            ++index3;
        }
        table.Rows.Add(objArray);
        // The first cell of the units row holds the current culture's short date pattern, which
        // tells the reader how the time cells are formatted.
        objArray[0] = (object)CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        string type = (string)null;
        int index4 = 0;
        while (index4 < fill.Locations.Count)
        {
            FunctionType fn = fill.FileType.Fns[fill.Locations[index4].FnIndex];
            objArray[index4 + 1] = (object)fn.DataUnits;
            // The progress caption names only the first location's function type, even when the
            // group mixes types.
            if (type == null)
                type = fn.Type;
            ++index4;
        }
        table.Rows.Add(objArray);
        string caption = string.Format(Localizer2.GetLocalizedString("2805"), (object)type, (object)string.Empty);
        fill.MainForm.SetProgressBar(caption, length);
        // Progress steps about every 1% of rows. For example, 5000 rows gives BatchSize 50, so a
        // step comes every 51 rows. Below 100 rows BatchSize is 0 and every row steps.
        fill.BatchSize = length / 100;
        fill.BatchCount = 0;
        // Small tables (at most 1000 rows and 100 locations) are filled sequentially on this
        // thread. Larger ones are built row by row in parallel by FillContext.WriteRow into
        // fill.Rows, then added to the table in time order.
        if (length <= 1000 && fill.Locations.Count <= 100)
        {
            for (fill.RowsWritten = 0; fill.RowsWritten < length; ++fill.RowsWritten)
            {
                objArray[0] = (object)dateTimeArray[fill.RowsWritten];
                int index5 = 0;
                while (index5 < fill.Locations.Count)
                {
                    FunctionType fn = fill.FileType.Fns[fill.Locations[index5].FnIndex];
                    TimeSeriesType location = fn.Locations[fill.Locations[index5].LocationIndex];
                    if (fill.IncludeFlags[index5])
                    {
                        // Values are written with the "R" round-trip format, so the text parses
                        // back to the same double.
                        objArray[index5 + 1] = (object)location.Value[fill.RowsWritten].ToString("R");
                    }
                    else
                    {
                        objArray[index5 + 1] = (object)null;
                    }
                    ++index5;
                }
                if (++fill.BatchCount > fill.BatchSize)
                {
                    fill.MainForm.Step(fill.RowsWritten + 1);
                    fill.BatchCount = 0;
                }
                table.Rows.Add(objArray);
            }
        }
        else
        {
            fill.ColumnCount = fill.Locations.Count;
            fill.Rows = new object[length][];
            fill.RowsWritten = 0;
            // Parallel.For returns only after every row index has been handed to WriteRow. That is
            // what makes it safe to read fill.Rows in the loop below.
            Parallel.For(0, length, new Action<int>(fill.WriteRow));
            for (fill.RowsWritten = 0; fill.RowsWritten < length; ++fill.RowsWritten)
            {
                table.Rows.Add(fill.Rows[fill.RowsWritten]);
                // Each buffered row is released once it has been copied into the table, which
                // lowers peak memory on large exports.
                fill.Rows[fill.RowsWritten] = (object[])null;
            }
            fill.Rows = (object[][])null;
        }
        fill.MainForm.CloseBar();
    }

    /// <summary>
    /// Converts one rainfall function from depth per interval to rate, and returns false with a
    /// message if the function is missing, is not rainfall, or has units it does not recognise.
    /// Units must match exactly: "in", "in." or "inches" become "in/hr", "mm" becomes "mm/hr", and
    /// "IN" is rejected.
    /// </summary>
    internal bool SetRainfallUnits(FileType fileType, int functionIndex)
    {
        if (functionIndex < 0)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5220"), GigaChart.RainfallHeader(), MessageBoxIcon.Hand);
            return false;
        }
        FunctionType fn = fileType.Fns[functionIndex];
        if (!fn.IsRainfall)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("5197"), GigaChart.RainfallHeader(), MessageBoxIcon.Hand);
            return false;
        }
        string rateUnits;
        switch (fn.DataUnits)
        {
            case "in":
            case "in.":
            case "inches":
                rateUnits = "in/hr";
                break;
            case "mm":
                rateUnits = "mm/hr";
                break;
            default:
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4688"), GigaChart.RainfallHeader(), MessageBoxIcon.Hand);
                return false;
        }
        for (int index = 0; index < fn.Locations.Count; ++index)
        {
            TimeSeriesType location = fn.Locations[index];
            // Each location is loaded on demand before conversion. Locations that fail to load or
            // have no times are skipped, but the function's units still change afterwards.
            if ((location.IsLoaded || location.EnsureLoaded()) && location.Time != null)
                location.VolumeToRate();
        }
        fn.DataUnits = rateUnits;
        // The tree node is rebuilt only when the project holds a file at this FileType's path, so
        // the new units show in the file tree.
        FileType fileType1 = this.GetProjectModel().FindByPath(fileType.FilePath);
        if (fileType1 != null)
            this.AddFileNode(this.fileTree, fileType1, true);
        return true;
    }

    /// <summary>
    /// Writes the FileType to path in the format given by the export dialog's filter index, and
    /// returns true on success. The refresh timer is stopped first and re-enabled in finally, so
    /// every return path restarts it. After most formats the FileType takes the new path, is marked
    /// unchanged, gets the file's write time, and replaces any project entry with the same path.
    /// Format 7 (DSS) and format 10 return before that step.
    /// </summary>
    internal bool SaveFileByFormat(FileType fileType, string path, int format)
    {
        this.StopRefreshTimer();
        try
        {
            AppHelpers.ShowWaitCursor();
            if (fileType == null)
                return false;
            // Format 10 writes one file per location only while a network is loaded. Otherwise it
            // falls to the final branch and is reported as unsupported.
            if (FormMain.IsNetworkLoaded && format == 10)
                return this.ExportLocationsSeparately(fileType, path);
            bool flag1 = false;
            string extension = Path.GetExtension(path);
            FunctionType fn = new FunctionType();
            // DSS output gets ".dss" appended when the chosen name lacks it, and its result is
            // returned directly.
            if (format == 7)
            {
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".dss"))
                    path += ".dss";
                return new DssImporter(this.mainForm).ExportSeries(fileType, path);
            }
            else if (format == 6)
            {
                // Format 6 exports the first rainfall function found; other functions in the file
                // are ignored. The placeholder FunctionType created above is replaced by the loop
                // before it is used.
                for (int index = 0; index < fileType.Fns.Count; ++index)
                {
                    fn = fileType.Fns[index];
                    if (fn.IsRainfall)
                    {
                        flag1 = true;
                        break;
                    }
                }
                if (!flag1)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5227"), MessageBoxIcon.Hand);
                    return false;
                }
                this.GetProjectModel().ExportDatFile(fn, path);
            }
            else if (format == 8)
            {
                if (!this.GetProjectModel().ExportSwmmInterface(fileType, path))
                    return false;
            }
            else if (format == 5)
            {
                if (!fileType.ImportRainfallSeries(path))
                    return false;
            }
            else if (format == 2)
            {
                if (!fileType.ExportToFile(path))
                    return false;
            }
            else if (format == 4)
            {
                // As with DSS, ".mdb" is appended when the chosen name lacks it.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".mdb"))
                    path += ".mdb";
                if (!new MdbTimeSeriesStore(this.mainForm).SaveToDatabase(path, fileType))
                    return false;
            }
            else if (format == 9)
            {
                if (!AccessDatabase.ExportSeriesToWorkbook(fileType, path))
                    return false;
            }
            else if (format == 3)
            {
                if (!this.ExportSeriesFiles(fileType, path))
                    return false;
            }
            else if (format == 1)
            {
                if (!BinaryFileStore.WriteFile(fileType, path))
                    return false;
            }
            else
            {
                if (format != 11)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5233"), (object)Path.GetExtension(path)), MessageBoxIcon.Hand);
                    return false;
                }
                if (!new ReadingsXmlFile(null).Export(fileType, path))
                    return false;
            }
            fileType.FilePath = path;
            fileType.HasChanged = false;
            // FileDate is read from disk after the write, so it reflects the new file.
            fileType.FileDate = File.GetLastWriteTime(fileType.FilePath);
            bool flag2 = false;
            int index1 = -1;
            int index2 = 0;
            // Searches the project's list_0 for an entry with the same path, ignoring case. index2
            // ends at the list count when none matches.
            while (index2 < this.GetProjectModel().list_0.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(this.GetProjectModel().list_0[index2].FilePath, fileType.FilePath))
                ++index2;
            if (index2 < this.GetProjectModel().list_0.Count)
            {
                flag2 = true;
                index1 = index2;
            }
            if (flag2)
            {
                // The existing entry's tgis_LayerVector_0 is carried over before the entry is
                // replaced, so the new FileType keeps the layer that was attached to the old one.
                fileType.tgis_LayerVector_0 = this.GetProjectModel().list_0[index1].tgis_LayerVector_0;
                this.GetProjectModel().list_0[index1] = fileType;
                this.AddFileNode(this.fileTree, fileType, true);
                this.RefreshView(true);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
        finally
        {
            AppHelpers.ResetCursor();
            this.SetRefreshTimerEnabledCore(true);
        }
        return true;
    }

    /// <summary>
    /// Writes each location of a single function to its own .stm file beside path, then shows a
    /// report listing each location as written or skipped. It returns true even when every location
    /// was skipped. It returns false only when the file holds more or fewer than one function, or
    /// the function has no locations.
    /// </summary>
    private bool ExportLocationsSeparately(FileType fileType, string path)
    {
        string singleFunctionMessage = Localizer2.GetLocalizedString("5222");
        if (fileType.Fns.Count != 1)
        {
            FormMessage.ShowTextWithIcon(singleFunctionMessage, MessageBoxIcon.Hand);
            return false;
        }
        FunctionType fn = fileType.Fns[0];
        if (fn.Locations.Count == 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5223"), MessageBoxIcon.Hand);
            return false;
        }
        StringBuilder stringBuilder = new StringBuilder();
        bool flag = false;
        double num = 0.0;
        // Example: path "out\rain.txt" and location "R1" give "out\rain-R1.stm". The original
        // extension is dropped.
        string pathPrefix = Path.GetDirectoryName(path) + "\\" + Path.GetFileNameWithoutExtension(path) + "-";
        for (int index = 0; index < fn.Locations.Count; ++index)
        {
            TimeSeriesType location = fn.Locations[index];
            // flag and num are passed by reference and are never reset inside the loop, so values
            // set for one location carry into the call for the next.
            if (!this.mainForm.radarDataManager.TryGetRainfallInterval(fn, location, ref flag, ref num, stringBuilder))
            {
                stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("5224"), (object)location.ID));
            }
            else
            {
                string stmPath = pathPrefix + location.ID + ".stm";
                this.mainForm.radarDataManager.WriteTimeseriesFile(stmPath, location, flag, num, true);
                stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("5225"), (object)location.ID, (object)stmPath));
            }
        }
        string report = stringBuilder.ToString();
        FormTextEditor formTextEditor = new FormTextEditor(this.mainForm, true, Localizer2.GetLocalizedString("5226")) { showActionButton = false };
        formTextEditor.SetEditorText(report);
        formTextEditor.ShowDialog();
        ((System.ComponentModel.Component)formTextEditor).Dispose();
        return true;
    }

    /// <summary>
    /// Writes the one function's series as time-series files. A single location goes to path as
    /// given, and several go to separate files named with each ID. It fails with a message unless
    /// the FileType holds exactly one function with a Locations list, and every location has at
    /// least one time. Exceptions are shown and make it return false.
    /// </summary>
    private bool ExportSeriesFiles(FileType fileType, string path)
    {
        GigaChart.ExportRequest request = new GigaChart.ExportRequest();
        try
        {
            bool flag = true;
            if (fileType.Fns == null || fileType.Fns.Count != 1)
                flag = false;
            else
                request.Kind = fileType.Fns[0];
            if (flag && request.Kind.Locations == null)
                flag = false;
            if (!flag)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5234"), MessageBoxIcon.Hand);
                return false;
            }
            // Every location is checked before any file is written, so one empty location stops
            // the export with nothing written.
            for (int index = 0; index < request.Kind.Locations.Count; ++index)
            {
                TimeSeriesType location = request.Kind.Locations[index];
                if (location.Time == null || location.Time.Length == 0)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4694"), (object)location.ID), MessageBoxIcon.Hand);
                    return false;
                }
            }
            if (request.Kind.Locations.Count == 1)
            {
                // The same request object is passed by reference to every write, so anything it
                // records carries from one file to the next.
                GigaChart.WriteTimeSeriesFile(request.Kind.Locations[0], path, ref request);
            }
            else
            {
                // Example: "out\flow.csv" becomes the pattern "out\flow-{0}.csv", and locations A
                // and B are written to "out\flow-A.csv" and "out\flow-B.csv".
                path = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "-{0}" + Path.GetExtension(path));
                for (int index = 0; index < request.Kind.Locations.Count; ++index)
                {
                    TimeSeriesType location = request.Kind.Locations[index];
                    GigaChart.WriteTimeSeriesFile(location, string.Format(path, (object)location.ID), ref request);
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }

    private void CommandNew_Click(object sender, CommandEventArgs e)
    {
        this.ShowSearchPopup();
    }

    /// <summary>
    /// Opens the graph search form in a popup anchored under the New command. The scatter tab is
    /// refused with a message, and MyPopup.CanActivate can veto the popup. Errors are shown in the
    /// standard error dialog.
    /// </summary>
    internal void ShowSearchPopup()
    {
        try
        {
            if (this.IsScatterTabSelected())
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5247"), MessageBoxIcon.Hand);
            }
            else
            {
                if (!MyPopup.CanActivate())
                    return;
                frmGraphSearch frmGraphSearch = new frmGraphSearch(this.mainForm);
                // The search form is filled from the chart's own file tree before it is hosted, so
                // it lists the same sources.
                frmGraphSearch.LoadSourceTree(this.fileTree);
                NPopup popupWindow = this.mainForm.CreatePopup((Control)this);
                popupWindow.PlacementTarget = (Control)this.CommandNew.Parent;
                frmGraphSearch.SetPopup(popupWindow);
                // The popup is shifted horizontally to the command's left edge and 2 pixels up,
                // and is sized to the search form.
                popupWindow.PlacementInfo.Offset = new NPoint(this.CommandNew.VisualState.Bounds.Left, -2);
                popupWindow.HostedControl = (Control)frmGraphSearch;
                popupWindow.Size = new NSize(frmGraphSearch.Size);
                popupWindow.Display();
                // The display time is recorded in MyPopup.lastClickTime after the popup is shown.
                MyPopup.lastClickTime = DateTime.Now;
                ((System.ComponentModel.Component)frmGraphSearch).Dispose();
                frmGraphSearch = (frmGraphSearch)null;
                ((System.ComponentModel.Component)popupWindow).Dispose();
                popupWindow = (NPopup)null;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void OnUndoClick(object sender, CommandEventArgs e)
    {
        this.UndoZoom2();
    }

    /// <summary>
    /// Resets zoom on whichever tab is showing. Scatter and IDF reset through ResetPesgo, with
    /// scatter also pushing an entry to the zoom history. Duration resets the secondary chart and
    /// redraws the exceedance annotations when that plot exists. The time-series chart undoes its
    /// zoom, resets the X range to 0–100, redraws and refreshes the active tab.
    /// </summary>
    public void UndoZoom2()
    {
        try
        {
            if (this.IsScatterTabSelected())
            {
                this.ResetPesgo((Pesgo)this.graphScatter);
                this.PushZoomHistory();
            }
            else if (this.IsDurationTabSelected())
            {
                this.ResetPesgo(this.SecondaryChart);
                if (this.exceedancePlot == null)
                    return;
                this.exceedancePlot.RedrawAnnotations();
            }
            else if (this.IsIdfTabSelected())
            {
                this.ResetPesgo((Pesgo)this.Graph);
            }
            else
            {
                this.Graph.PeFunction.UndoZoom();
                this.Graph.PeGrid.Zoom.MaxX = 100.0;
                this.Graph.PeGrid.Zoom.MinX = 0.0;
                this.UpdateChart();
                this.PushZoomHistory();
                this.UpdateActiveTab(false, true);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Resets the chart's zoom, repaints it and disables the reset command, since there is no zoom
    /// left to undo.
    /// </summary>
    private void ResetPesgo(Pesgo chart)
    {
        GigaChart.ResetZoomRange(chart);
        ((Control)chart).Refresh();
        this.CommandZoomReset.Enabled = false;
    }

    /// <summary>
    /// Undoes the zoom and sets both axes back to the 0–100 range.
    /// </summary>
    internal static void ResetZoomRange(Pesgo chart)
    {
        chart.PeFunction.UndoZoom();
        chart.PeGrid.Zoom.MinX = 0.0;
        chart.PeGrid.Zoom.MaxX = 100.0;
        chart.PeGrid.Zoom.MinY = 0.0;
        chart.PeGrid.Zoom.MaxY = 100.0;
    }

    /// <summary>
    /// Lets the user pick a data file and loads it through SelectEventsByName. The file's folder is
    /// remembered in location path 26. mainForm.SaveAll runs before loading, so pending changes are
    /// saved first. Cancel returns without changes, and errors are shown in the error dialog.
    /// </summary>
    internal void OpenDataFile()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = GigaChart.SectionLabelC();
            // In Chinese the two title strings are joined without a space; every other language
            // puts a space between them.
            openFileDialog.Title = Localizer2.GetLanguage() != Localizer2.Languages.Chinese ? Localizer2.GetLocalizedString("218") + " " + Localizer2.GetLocalizedString("5104") : Localizer2.GetLocalizedString("218") + Localizer2.GetLocalizedString("5104");
            // The last folder is offered only when mainForm.gclass1_0 is set; otherwise the dialog
            // uses its default location.
            if (this.mainForm.gclass1_0 != null)
                openFileDialog.InitialDirectory = this.mainForm.locationPaths.GetPath(26);
            if (openFileDialog.ShowDialog() == DialogResult.Cancel)
                return;
            string fileName = openFileDialog.FileName;
            this.mainForm.locationPaths.SetPath(26, Path.GetDirectoryName(fileName));
            this.mainForm.SaveAll();
            this.SelectEventsByName(fileName, true);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            ((Component)openFileDialog).Dispose();
        }
    }
}
