using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using TatukGIS.NDK;
using PCSWMM.LyrProp;

class TransectManager
{
    // Fields
    private string sourcePath;
    private string dataFilePath;
    private bool isDirty;
    private Dictionary<string, ChannelSection> transects;
    private int nameCounter;

    private string layerName;
    internal string LayerName
    {
        get
        {
            return layerName;
        }
        private set
        {
            layerName = value;
        }
    }

    internal string SourcePath
    {
        get
        {
            return this.sourcePath;
        }
    }

    internal int Count
    {
        get
        {
            return this.transects.Count;
        }
    }

    internal bool IsDirty
    {
        get
        {
            return this.isDirty;
        }
    }

    internal Dictionary<string, ChannelSection> Transects
    {
        get
        {
            return this.transects;
        }
    }

    internal TransectManager(string path, string name)
    {
        this.nameCounter = 1;
        this.isDirty = false;
        this.transects = new Dictionary<string, ChannelSection>(StringComparer.InvariantCultureIgnoreCase);
        this.sourcePath = path;
        this.LayerName = name;
        if (!string.IsNullOrEmpty(path))
        {
            this.dataFilePath = Path.ChangeExtension(path, ".txt");
        }
    }

    internal void MarkDirty()
    {
        this.isDirty = true;
    }

    // Access the elevation data file
    internal void ImportTransects()
    {
        FormMain formMain = AppContext.MainForm;
        ViewStateSnapshot waitCursor = new ViewStateSnapshot();
        char[] separators = new char[] { '\t' };
        StringBuilder warningStrings = new StringBuilder();

        try
        {
            waitCursor.ActivateLayers(this.LayerName, new string[] { AppConstants.ObjectTypeNames[1] });

            // Is there a data file path?
            if (string.IsNullOrEmpty(this.dataFilePath)) return;

            // Keep the current transects when there is no data file
            if (!File.Exists(this.dataFilePath) && (this.transects.Count > 0)) return;

            // Clear the dictionary 
            this.transects.Clear();

            if (string.IsNullOrEmpty(this.LayerName)) return;

            // Create default transects from the layer shapes
            TatukGIS.NDK.TGIS_LayerVector person = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(this.LayerName);
            if (person == null) return;

            TatukGIS.NDK.TGIS_Shape persShp = person.FindFirst(TGIS_Utils.GisWholeWorld());
            while (persShp != null)
            {
                persShp = persShp.MakeEditable();
                // Check for duplicate and empty names
                string uname1 = ShapeExtensions.GetName(persShp);
                if (this.transects.ContainsKey(uname1))
                {
                    warningStrings.AppendLine(string.Format(Localizer2.GetLocalizedString("2002"), uname1, persShp.Uid));
                }
                else if (string.IsNullOrEmpty(uname1))
                {
                    warningStrings.AppendLine("Empty Name." + persShp.Uid.ToString());
                }
                else
                {
                    ChannelSection section = new ChannelSection(persShp);
                    section.SectionId = uname1;
                    section.Slope = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(persShp, "Distance"));
                    section.LoadShapeBounds(persShp);

                    this.transects.Add(uname1, section);
                }
                persShp = person.FindNext();
            }

            if (this.transects.Count == 0) return;


            // Does the file exist?
            if (!File.Exists(this.dataFilePath))
            {
                // The file does not exist.
                if (formMain.GetTransectManager().bool_0)
                {
                    if ((this.LayerName == formMain.GetTransectManager().TransectLayerName) || (this.LayerName == formMain.GetTransectManager().SwmmTransectLayerName))
                    {
                        FormMessage.ShowText(Localizer2.GetLocalizedString("2003") + "\r\n\r\n" + this.dataFilePath);
                    }
                }

                return;
            }

            // Array containing each line in the file as a array element
            string[] lines = AppHelpers.ReadTextLines(this.dataFilePath);

            // Progress bar
            ProgressCounter progressBox = new ProgressCounter(Localizer2.GetLocalizedString("2004"), lines.Length, false);
            string errorMsg = Localizer2.GetLocalizedString("2005") + "\r\n\t{1}";


            for (int index = 0; index < lines.Length; index++)
            {
                string line = lines[index];

                // skip blank lines and comments
                if (string.IsNullOrEmpty(line) || line.StartsWith(";;")) continue;

                // Flag lines that cannot be read
                bool failed = false;

                try
                {

                    string[] values = line.Split(separators);
                    if (values.Length == 3)
                    {
                        // Is the transect in our transect list? The transect may have been deleted
                        string name = values[0].Trim();

                        if (this.transects.ContainsKey(name))
                        {
                            this.transects.TryGetValue(name, out ChannelSection section);

                            double station = Convert.ToDouble(values[1].Trim());
                            double elevation = Convert.ToDouble(values[2].Trim());

                            // Don't duplicate stations
                            if ((section.Stations.Count > 0) && (station < section.Stations[section.Stations.Count - 1])) continue;

                            // Add the data to each transects list property
                            section.Stations.Add(station);
                            section.Elevations.Add(elevation);

                            // We have elevation data so we don't need to auto calculate the transects list values
                            section.IsValid = true;
                        }
                        else
                        {
                            failed = true;
                        }
                    }
                }
                catch
                {
                    failed = true;
                }

                if (failed)
                {
                    warningStrings.AppendLine(string.Format(errorMsg, index + 1, line));
                }

                progressBox.Increment(0);
            }


            // Process the manual updates to ensure the data is updated correctly
            foreach (ChannelSection transect in this.transects.Values)
            {
                // Calculate the width and length of the transect
                transect.UpdateElevationRange();

                persShp = person.GetShape(transect.Uid);

                if (persShp != null)
                {
                    string conduitName = AppHelpers.GetShapeFieldString(persShp, "Conduit");
                    formMain.GetTransectManager().UpdateTransectGeometry(transect, persShp, conduitName);
                }
            }

            progressBox.Finish();
        }
        catch (Exception ee)
        {
            AppHelpers.ShowErrorDialog(ee, null);
        }
        finally
        {
            waitCursor.RestoreView();
        }
    }

    internal void SaveTransects()
    {
        FileStream fileStream = null;
        StreamWriter streamWriter = null;

        string text;
        try
        {

            if (string.IsNullOrEmpty(this.dataFilePath)) return;
            if (!this.isDirty) return;

            fileStream = new FileStream(this.dataFilePath, FileMode.Create, FileAccess.Write);
            streamWriter = new StreamWriter(fileStream);

            // Create the progress bar
            ProgressCounter progressBox = new ProgressCounter(Localizer2.GetLocalizedString("2001"), this.transects.Count, false);

            // Write the header
            text = ";;PCSWMM.NET floodplain transect data\r\n" + ";;Please do not edit.\r\n\r\n" + ";;Transect Name \t Station \t Elevation";
            streamWriter.WriteLine(text);

            StringBuilder sb = new StringBuilder();
            // Loop through each transect
            foreach (ChannelSection transect in this.transects.Values)
            {
                // Loop through each station 
                sb.Length = 0;
                for (int index = 0; index < transect.Stations.Count; index++)
                {
                    if (index == 0)
                    {
                        sb.Append(string.Format("{0}\t{1}\t{2}\r\n", AppHelpers.PadWithSpaces(16, transect.SectionId), transect.Stations[index], transect.Elevations[index]));
                    }
                    else
                    {
                        // Check for a decreasing Station
                        if (transect.Stations[index] < transect.Stations[index - 1])
                        {
                            break;
                        }

                        sb.Append(string.Format("{0}\t{1}\t{2}\r\n", AppHelpers.PadWithSpaces(16, transect.SectionId), transect.Stations[index], transect.Elevations[index]));
                    }
                }

                text = sb.ToString();
                streamWriter.Write(text);
                progressBox.Increment(0);
            }

            progressBox.Finish();

        }
        catch (Exception ee)
        {
            AppHelpers.ShowErrorDialog(ee, null);
        }
        finally
        {
            if (streamWriter != null)
            {
                streamWriter.Close();
                fileStream = null;
            }
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }
    }

    internal bool TryGetTransect(string name, out ChannelSection section)
    {
        section = null;
        if (this.transects.ContainsKey(name))
        {
            this.transects.TryGetValue(name, out section);
        }
        return section != null;
    }

    internal bool HasIncompleteTransects()
    {
        bool warnTransect = false;
        foreach (ChannelSection transect in this.transects.Values)
        {
            if (transect.IsValid == false)
            {
                warnTransect = true;
                break;
            }
        }
        return warnTransect;
    }

    internal void RemoveTransect(string name)
    {
        if (this.transects.ContainsKey(name))
        {
            this.transects.Remove(name);
            this.isDirty = true;
        }
    }

    // A transect has been added. Add the transect data to the dictionary
    internal void AddTransect(ChannelSection section)
    {
        this.transects.Add(section.SectionId, section);
        this.isDirty = true;
    }

    // A transect has been added. Add the transect data to the dictionary
    internal ChannelSection CreateTransect(TGIS_Shape shape)
    {
        // Create a new floodplain transect
        ChannelSection transect = new ChannelSection(shape);

        // Make sure the name is not empty and is unique.
        if (string.IsNullOrEmpty(transect.SectionId) || (this.transects.ContainsKey(transect.SectionId)))
        {
            transect.SectionId = this.NextAvailableName();

            //Update GIS
            shape = shape.MakeEditable();
            AppContext.MainForm.SetShapeAttribute(shape, "Name", transect.SectionId, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Name"), false);
        }

        this.AddTransect(transect);
        return transect;
    }

    // Reset the counter used for new names
    internal void ResetNameCounter()
    {
        nameCounter = 1;
    }

    internal string NextAvailableName()
    {
        string name = nameCounter.ToString();
        while (this.transects.ContainsKey(name))
        {
            nameCounter++;
            name = nameCounter.ToString();
        }
        return name;
    }

    internal void ClearTransects()
    {
        if (this.transects.Count > 0)
        {
            this.transects.Clear();
            this.isDirty = true;
        }
        nameCounter = 1;
    }

    internal void RemoveShapes(TatukGIS.NDK.TGIS_LayerVector layer, System.Collections.Generic.List<long> shapeIds)
    {
        for (int i = 0; i < shapeIds.Count; i++)
        {
            string stationService = ShapeExtensions.GetName(layer.GetShape(shapeIds[i]).MakeEditable());
            if (this.transects.ContainsKey(stationService))
            {
                this.transects.Remove(stationService);
            }
        }
        this.isDirty = true;
        this.nameCounter = 1;
    }

    internal void RenameTransect(string oldName, string newName)
    {
        if (string.IsNullOrEmpty(newName))
        {
            return;
        }
        if (oldName == newName)
        {
            return;
        }
        if (this.transects.ContainsKey(oldName))
        {
            ChannelSection section;
            this.transects.TryGetValue(oldName, out section);
            transects.Remove(oldName);


            this.isDirty = true;
            if (!this.transects.ContainsKey(newName))
            {
                section.SectionId = newName;
                this.transects.Add(newName, section);
            }
            else
            {
                this.transects.Add(oldName, section);
            }

        }
    }

    internal void ApplyRenames(TatukGIS.NDK.TGIS_LayerVector layer, ObjectEntry[] entries)
    {
        FormMain formMain = AppContext.MainForm;
        System.Collections.Generic.List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, "Name");
        for (int i = 0; i < entries.Length; i++)
        {
            if (!string.IsNullOrEmpty(entries[i].Text))
            {
                TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(entries[i].Handle);
                shape = shape.MakeEditable();
                formMain.SetShapeAttribute(shape, "Name", entries[i].Text, false, fields, false);
                this.RenameTransect(entries[i].Key, entries[i].Text);
            }
        }
    }
}
