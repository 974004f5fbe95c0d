/*
 * Builds the HTML balloon description for the shapes of a vector layer, with the layer's visible
 * fields grouped into named categories. The constructor classifies the layer and seeds the
 * categories in the configured order. It then sets the row colors and filters the layer's field
 * names through one of three sources: the radar saved list, the model saved list, or the layer's
 * .bln settings file. Each remaining field is filed under its category. BuildDescriptionHtml then
 * fills each field's Value from one shape and writes a header row per non-empty category and a
 * striped row per field. Values are stored on the TField objects themselves, so each call
 * overwrites those of the previous shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

internal class ShapeInfoBuilder
{

    /// <summary>
    /// Set only when the engine check passes and IsValidLayerType accepts the layer index. It
    /// decides whether fields are filtered by the saved model list and whether Descript is shown as
    /// a separate paragraph.
    /// </summary>
    private bool isModelLayer;

    /// <summary>
    /// True only for layer index 5 under the SWMM engine. It enables the cross-section relabelling
    /// and hiding of the Geom1-4, Transect and ShapeCurve rows.
    /// </summary>
    private bool isConduitLayer;

    private bool isRunoffLayer;

    private LayerFieldConfig fieldConfig;

    private string evenRowColor;

    private string oddRowColor;

    private string headerColor;

    internal List<FieldCategory> Categories;

    internal ShapeInfoBuilder(TGIS_LayerVector layer)
    {
        // Categories must exist before GetOrAddCategory is called below.
        this.Categories = new List<FieldCategory>();
        this.fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
        // Stays -1 when neither engine is active, and is then passed on to LoadFields unchanged.
        int layerIndex = -1;
        this.isConduitLayer = false;
        this.isModelLayer = false;
        FormMain mainForm = AppContext.MainForm;
        if (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine())
        {
            layerIndex = mainForm.GetLayerNameIndex(layer.Name);
            this.isConduitLayer = layerIndex == 5 && mainForm.IsSwmmEngine();
            this.isModelLayer = mainForm.IsValidLayerType(layerIndex);
        }
        this.isRunoffLayer = mainForm.GetRunoffSettings().IsSubcatchmentLayer(layer);
        // The category index is built before categoryOrder is read, so the seeded categories
        // follow the configured order. Categories found later are appended after them.
        this.fieldConfig.BuildCategoryIndex();
        for (int i = 0; i < this.fieldConfig.categoryOrder.Count; i++)
        {
            this.GetOrAddCategory(this.fieldConfig.categoryOrder[i]);
        }
        this.InitializeColors();
        // Runs last because AddField depends on the layer flags and fieldConfig set above.
        this.LoadFields(layer, layerIndex);
    }

    private void LoadFields(TGIS_LayerVector layer, int layerIndex)
    {
        FormMain mainForm = AppContext.MainForm;
        // Keys are matched case-insensitively, so the filters below match saved names regardless
        // of case.
        Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        FieldCatalog.GetLayerFieldNames(layer, ref fields, false);
        // Only one filter applies, chosen in this order: radar, then model, then .bln settings.
        // The subcatchment removal below runs in addition to whichever filter was chosen.
        if (mainForm.radarDataManager.IsRadarLayer(layer))
        {
            this.FilterRadarFields(fields);
        }
        else if (this.isModelLayer)
        {
            this.FilterModelFields(fields, layer.Name, layerIndex);
        }
        else
        {
            this.FilterByBalloonSettings(fields, layer);
        }
        if (mainForm.GetRunoffSettings().IsSubcatchmentLayer(layer))
        {
            this.RemoveExcludedFields(fields);
            fields.Remove(RunoffOptions.FieldDefinitions()[18].CaptionText);
        }
        this.AddFieldsToCategories(fields);
    }

    private void FilterModelFields(Dictionary<string, string> fields, string layerName, int layerIndex)
    {
        try
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            string[] savedNames = AppHelpers.ListRegistryValueNames("Google", layerName);
            // When no names are saved yet, the default visibility keys are written back with true
            // regardless of their default value. On the first run every default field therefore
            // shows.
            if (savedNames == null)
            {
                Dictionary<string, bool> defaults = FormPrefers.GetDefaultFieldVisibility(layerIndex);
                List<string> list = new List<string>();
                foreach (string item in defaults.Keys)
                {
                    list.Add(item);
                }
                savedNames = list.ToArray();
                for (int index = 0; index < savedNames.Length; index++)
                {
                    AppHelpers.WriteRegistryObject("Google", layerName, savedNames[index], true);
                }
            }
            // The two excluded junction fields are removed before the saved list is applied, so
            // they stay hidden even if flagged true.
            this.RemoveExcludedFields(fields);
            for (int i = 0; i < savedNames.Length; i++)
            {
                if (fields.ContainsKey(savedNames[i]) && AppHelpers.ReadRegistryBool("Google", layerName, savedNames[i], false))
                {
                    string value;
                    fields.TryGetValue(savedNames[i], out value);
                    dictionary.Add(savedNames[i], value);
                }
            }
            // Fields are cleared only after the kept set is complete. An exception earlier leaves
            // the dictionary as it stood, and it is only written to the console.
            fields.Clear();
            foreach (KeyValuePair<string, string> field in dictionary)
            {
                fields.Add(field.Key, field.Value);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private void RemoveExcludedFields(Dictionary<string, string> fields)
    {
        string key = FieldCatalog.GetJunctionFields()[0].CaptionText;
        if (fields.ContainsKey(key))
        {
            fields.Remove(key);
        }
        key = FieldCatalog.GetJunctionFields()[3].CaptionText;
        if (fields.ContainsKey(key))
        {
            fields.Remove(key);
        }
    }

    private void FilterRadarFields(Dictionary<string, string> fields)
    {
        try
        {
            string radarLayerName = "Radar Layer";
            List<string> list = new List<string>();
            string[] savedNames = AppHelpers.ListRegistryValueNames("Google", radarLayerName);
            // With no saved list, the radar layer keeps all its fields.
            if (savedNames == null)
            {
                return;
            }
            for (int i = 0; i < savedNames.Length; i++)
            {
                if (fields.ContainsKey(savedNames[i]) && AppHelpers.ReadRegistryBool("Google", radarLayerName, savedNames[i], false))
                {
                    list.Add(savedNames[i]);
                }
            }
            fields.Clear();
            for (int j = 0; j < list.Count; j++)
            {
                // Key and value are both the field name, and AddFieldsToCategories looks fields up
                // by the value.
                fields.Add(list[j], list[j]);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private void FilterByBalloonSettings(Dictionary<string, string> fields, TGIS_LayerVector layer)
    {
        try
        {
            List<string> list = new List<string>();
            // The settings file sits next to the layer file as "<path>.bln". If either file is
            // missing, all fields stay visible.
            if (layer != null && File.Exists(layer.Path))
            {
                string blnPath = layer.Path + ".bln";
                IniFile iniFile;
                if (File.Exists(blnPath))
                {
                    iniFile = new IniFile(blnPath);
                    foreach (string item in fields.Keys)
                    {
                        // A missing setting defaults to "true", so only fields explicitly set
                        // false are hidden.
                        if (!AppHelpers.ToBoolOrFalse(iniFile.ReadSetting("Google", item, "true")))
                        {
                            list.Add(item);
                        }
                    }
                    // Removal happens in a second pass because the dictionary cannot be changed
                    // while its keys are being enumerated.
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (fields.ContainsKey(list[i]))
                        {
                            fields.Remove(list[i]);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private void InitializeColors()
    {
        try
        {
            // A temporary tree list is built only to read the even and odd row fill colors the
            // current palette gives it. If that fails, white and light blue are used instead.
            NTreeList nTreeList = new NTreeList();
            nTreeList.Palette = NUIManager.Palette;
            this.evenRowColor = this.ToHtmlColor(nTreeList.EvenRowFillInfo.Color);
            this.oddRowColor = this.ToHtmlColor(nTreeList.OddRowFillInfo.Color);
            this.headerColor = this.ToHtmlColor(NUIManager.Palette.ControlDark);
        }
        catch
        {
            this.evenRowColor = this.ToHtmlColor(System.Drawing.Color.White);
            this.oddRowColor = this.ToHtmlColor(System.Drawing.Color.LightBlue);
            this.headerColor = this.ToHtmlColor(NUIManager.Palette.ControlDark);
        }
    }

    private string ToHtmlColor(System.Drawing.Color color)
    {
        // Each channel is padded to two hex digits so the result is always "#" plus six digits.
        // For example, a red of 5 gives a single digit and becomes "05".
        StringBuilder hex = new StringBuilder();
        string component = KmlExporter.ToHexByte((int)color.R);
        if (component.Length == 1)
        {
            component = "0" + component;
        }
        hex.Append(component);
        component = KmlExporter.ToHexByte((int)color.G);
        if (component.Length == 1)
        {
            component = "0" + component;
        }
        hex.Append(component);
        component = KmlExporter.ToHexByte((int)color.B);
        if (component.Length == 1)
        {
            component = "0" + component;
        }
        hex.Append(component);
        return "#" + hex.ToString();
    }

    private FieldCategory GetOrAddCategory(string name)
    {
        // A null or empty category goes to "Other". Names are trimmed, and the comparison below is
        // exact and case-sensitive, so "Flow " and "Flow" merge but "flow" does not.
        if (string.IsNullOrEmpty(name))
        {
            name = "Other";
        }
        else
        {
            name = name.Trim();
        }
        for (int i = 0; i < this.Categories.Count; i++)
        {
            if (this.Categories[i].Name == name)
            {
                return this.Categories[i];
            }
        }
        // New categories are appended, so categories not in the configured order appear after the
        // seeded ones.
        FieldCategory item = new FieldCategory(name);
        this.Categories.Add(item);
        return item;
    }

    internal void AddFieldsToCategories(Dictionary<string, string> fields)
    {
        foreach (KeyValuePair<string, string> field in fields)
        {
            // On a runoff layer, a RainGage field also brings in RunoffType, placed just before it
            // in the same pass.
            if (this.isRunoffLayer && AppHelpers.EqualsIgnoreCaseTrimmed(field.Value, "RainGage"))
            {
                this.AddField("RunoffType");
            }
            this.AddField(field.Value);
        }
    }

    private void AddField(string fieldName)
    {
        TField field = this.fieldConfig.FindFieldAny(fieldName);
        // Names with no matching TField in the layer config are dropped silently.
        if (field == null)
        {
            return;
        }
        if (this.isModelLayer || this.isRunoffLayer)
        {
            // On model and runoff layers, Descript is left out of the table because
            // BuildDescriptionHtml writes it as its own paragraph above the table.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(field.Name, "Descript"))
            {
                return;
            }
        }
        this.GetOrAddCategory(field.Category).Fields.Add(field);
    }

    private void LoadShapeValues(TGIS_Shape shape)
    {
        // Writes the shape's value into each collected TField, replacing the values from any
        // earlier shape.
        foreach (FieldCategory category in this.Categories)
        {
            if (category.Fields.Count != 0)
            {
                for (int i = 0; i < category.Fields.Count; i++)
                {
                    category.Fields[i].Value = AppHelpers.GetShapeFieldString(shape, category.Fields[i].Name);
                }
            }
        }
    }

    internal string BuildDescriptionHtml(TGIS_Shape shape, KmlSettings settings)
    {
        // Seeded categories count here, so a layer whose categories all have no fields still gets
        // an empty table and the logo.
        if (this.Categories.Count == 0)
        {
            return string.Empty;
        }
        Dictionary<string, string> geometryFields;
        Dictionary<string, string> geometryLabels;
        if (this.isConduitLayer)
        {
            // The names whose rows depend on the cross-section labels. Such a row is shown only
            // when GetXsectionLabels returns a key for it.
            geometryFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            geometryFields.Add("Geom1", string.Empty);
            geometryFields.Add("Geom2", string.Empty);
            geometryFields.Add("Geom3", string.Empty);
            geometryFields.Add("Geom4", string.Empty);
            geometryFields.Add("Transect", string.Empty);
            geometryFields.Add("ShapeCurve", string.Empty);
            geometryLabels = this.GetXsectionLabels(shape);
        }
        else
        {
            geometryLabels = null;
            geometryFields = null;
        }
        this.LoadShapeValues(shape);
        StringBuilder html = new StringBuilder();
        if (!this.isModelLayer && !this.isRunoffLayer)
        {
            html.AppendLine("    <p><table width=260 cellspacing=0>");
        }
        else
        {
            string description = AppHelpers.GetShapeFieldString(shape, "Descript");
            if (!string.IsNullOrEmpty(description))
            {
                description = WebUtility.HtmlEncode(description);
                // The match is on the literal backslash-r-backslash-n text, not a real line break.
                // That text becomes an HTML break after encoding.
                if (description.Contains("\\r\\n"))
                {
                    description = description.Replace("\\r\\n", "<br/>");
                }
                html.AppendLine(string.Format("<p><b>Description:</b><br/>{0}</p>", description));
                html.AppendLine("    <table width=260 cellspacing=0>");
            }
            else
            {
                html.AppendLine("    <p></p><table width=260 cellspacing=0>");
            }
        }
        // Counts only field rows, across all categories, so the striping continues from one
        // category to the next and header rows do not shift it.
        int rowIndex = 0;
        for (int i = 0; i < this.Categories.Count; i++)
        {
            if (this.Categories[i].Fields.Count != 0)
            {
                html.AppendLine(string.Format("        <tr bgcolor=\"{0}\">", this.headerColor));
                html.AppendLine(string.Format("            <td  colspan=2><b>{0}</b></td>", this.Categories[i].Name));
                html.AppendLine("        </tr>");
                for (int j = 0; j < this.Categories[i].Fields.Count; j++)
                {
                    TField field = this.Categories[i].Fields[j];
                    string label;
                    if (string.IsNullOrEmpty(field.LongName))
                    {
                        label = field.Name;
                    }
                    else
                    {
                        label = field.LongName;
                    }
                    if (this.isConduitLayer && geometryFields.ContainsKey(field.Name))
                    {
                        // A geometry field with no label entry is skipped entirely. Skipping it
                        // does not advance rowIndex, so the striping stays even.
                        if (!geometryLabels.ContainsKey(field.Name))
                        {
                            continue;
                        }
                        string geometryLabel;
                        geometryLabels.TryGetValue(field.Name, out geometryLabel);
                        // An empty label keeps the field's own name or long name. ShapeCurve and
                        // Transect are added with empty labels so they show under their default
                        // names.
                        if (geometryLabel != null && geometryLabel.Length > 0)
                        {
                            label = geometryLabel;
                        }
                    }
                    if (rowIndex % 2 == 0)
                    {
                        html.AppendLine(string.Format("        <tr bgcolor=\"{0}\">", this.evenRowColor));
                    }
                    else
                    {
                        html.AppendLine(string.Format("        <tr bgcolor=\"{0}\">", this.oddRowColor));
                    }
                    html.AppendLine(string.Format("            <td>{0}</td>", label));
                    // The field value is HTML-encoded before units, if any, are appended after a
                    // word spacing.
                    string value = WebUtility.HtmlEncode(field.Value);
                    if (!string.IsNullOrEmpty(field.Units))
                    {
                        value = value + AppConstants.WordSpacing() + field.Units;
                    }
                    html.AppendLine(string.Format("            <td>{0}</td>", value));
                    html.AppendLine("        </tr>");
                    rowIndex++;
                }
            }
        }
        // The closing tag matches the opening form chosen earlier: "</table></p>" when the table
        // opened its own paragraph.
        if (!this.isModelLayer && !this.isRunoffLayer)
        {
            html.AppendLine("</table></p>");
        }
        else
        {
            html.AppendLine("</table>");
        }
        this.AppendLogo(html, settings);
        return html.ToString();
    }

    private Dictionary<string, string> GetXsectionLabels(TGIS_Shape shape)
    {
        // Returns the geometry rows to show for the shape's XSection value, keyed
        // case-insensitively. An empty result hides every geometry row.
        Dictionary<string, string> labels = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        string xsection = AppHelpers.GetShapeFieldString(shape, "XSection");
        // A match with entry 25's title leaves the dictionary empty, so every geometry row is
        // hidden.
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(xsection, FormXsect.GetShapes()[25].GetTitle()))
        {
            // Entry 24 shows Geom1 with a localized label and ShapeCurve under its own name.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(xsection, FormXsect.GetShapes()[24].GetTitle()))
            {
                string value = Localizer2.GetLocalizedString("1788");
                labels.Add("Geom1", value);
                labels.Add("ShapeCurve", string.Empty);
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(xsection, FormXsect.GetShapes()[5].GetTitle()))
            {
                // Entry 5 shows only Transect.
                labels.Add("Transect", string.Empty);
            }
            else
            {
                // Any other value is looked up as a shape record. Geom1 always shows, and Geom2-4
                // show only when the record's values 1-3 are non-empty, taking those values as
                // labels. An unknown value returns no labels.
                ImportRecord shapeRecord = FormXsect.FindShapeRecord(xsection);
                if (shapeRecord != null)
                {
                    string value = Localizer2.GetLocalizedString("1788");
                    labels.Add("Geom1", value);
                    string label;
                    if (!string.IsNullOrEmpty(shapeRecord.values[1]))
                    {
                        label = shapeRecord.values[1];
                        labels.Add("Geom2", label);
                    }
                    if (!string.IsNullOrEmpty(shapeRecord.values[2]))
                    {
                        label = shapeRecord.values[2];
                        labels.Add("Geom3", label);
                    }
                    if (!string.IsNullOrEmpty(shapeRecord.values[3]))
                    {
                        label = shapeRecord.values[3];
                        labels.Add("Geom4", label);
                    }
                }
            }
        }
        return labels;
    }

    private void AppendLogo(StringBuilder builder, KmlSettings settings)
    {
        // With a logo set, an image tag for it is written before the resource text. Otherwise only
        // a break and the resource text are written.
        if (!string.IsNullOrEmpty(settings.KmlLogo))
        {
            builder.AppendLine(string.Format("<br/><img src=\"{0}\">", settings.KmlLogo));
            builder.AppendLine(Resources.zenmeVanStr);
            return;
        }
        builder.AppendLine("<br/>" + Resources.zenmeVanStr);
    }
}
