/// <summary>
/// Builds one legend entry from a vector layer. It keeps the layer's name, caption, shape type and
/// visibility, and turns each of the layer's style sections into a SectionEntry copy. A
/// case-insensitive map of saved entries, filled through AddItem or AddOrReplaceItem, lets a later
/// LoadLayer restore a section's caption and visibility by matching legend text. Which sections
/// count as active depends on how many there are: a lone section follows the layer's own flag,
/// while several follow their own flags. WriteLegendXml stores the entry, and each section when
/// there are several, as numbered project records.
/// </summary>
public class LayerLegendItem
{
    private string name;
    private string caption;
    internal System.Collections.Generic.List<SectionEntry> subItems;
    internal TatukGIS.NDK.TGIS_ShapeType shapeType;
    internal StageKind stageKind;
    internal bool isVisible;
    internal bool isEmpty;

    /// <summary>
    /// Keyed by legend text, ignoring case. It starts empty in the constructor, so only LoadLayer
    /// calls made after AddItem or AddOrReplaceItem can restore anything from it.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, SectionEntry> savedItems;
    private PCSWMM.Print.BaseLegend baseLegend;

    internal string GetName() => name;

    internal void SetName(string value)
    {
        name = value;
    }

    internal string GetCaption() => caption;

    internal void SetCaption(string value)
    {
        caption = value;
    }

    internal PCSWMM.Print.BaseLegend GetBaseLegend() => baseLegend;

    internal void SetBaseLegend(PCSWMM.Print.BaseLegend value)
    {
        baseLegend = value;
    }

    internal LayerLegendItem(TatukGIS.NDK.TGIS_LayerVector layer, StageKind kind)
    {
        savedItems = new System.Collections.Generic.Dictionary<string, SectionEntry>(System.StringComparer.InvariantCultureIgnoreCase);
        stageKind = kind;
        if (layer != null)
        {
            SetName(layer.Name);
            SetCaption(layer.Caption);
            LoadLayer(layer);
            try
            {
                // A layer with no first shape is flagged empty. If the lookup throws, the error is
                // swallowed and isEmpty stays false.
                if (layer.FindFirst() == null)
                {
                    isEmpty = true;
                }
            }
            catch
            {
            }
        }
        else
        {
            isVisible = false;
        }
    }

    internal void SetCaptionText(string value)
    {
        SetCaption(value);
    }

    internal virtual void LoadLayer(TatukGIS.NDK.TGIS_Layer layer)
    {
        if (layer == null)
        {
            return;
        }

        TatukGIS.NDK.TGIS_LayerVector tGIS_LayerVector = layer as TatukGIS.NDK.TGIS_LayerVector;
        if (tGIS_LayerVector != null)
        {
            shapeType = tGIS_LayerVector.DefaultShapeType;
            // Set before the sections are added, because AddSection hides every section when the
            // layer is inactive.
            isVisible = layer.Active;
            if (subItems == null)
            {
                subItems = new System.Collections.Generic.List<SectionEntry>();
            }
            else
            {
                subItems.Clear();
            }

            // With more than one parameter section, each one gets an entry. Otherwise only the
            // layer's main Params is used, so a list of exactly one is never read from ParamsList.
            if (layer.ParamsList.Count > 1)
            {
                for (int i = 0; i < layer.ParamsList.Count; i++)
                {
                    AddSection(layer.ParamsList[i]);
                }

                return;
            }

            AddSection(layer.Params);
        }
    }

    private void AddSection(TatukGIS.NDK.TGIS_ParamsAbstract parameters)
    {
        if (parameters == null)
        {
            return;
        }

        TatukGIS.NDK.TGIS_ParamsSectionVector tGIS_ParamsSectionVector = parameters as TatukGIS.NDK.TGIS_ParamsSectionVector;
        if (tGIS_ParamsSectionVector != null)
        {
            // A section with neither legend text nor query gets a localized default legend; this
            // writes to the layer's own section before it is copied.
            if (string.IsNullOrEmpty(tGIS_ParamsSectionVector.Legend) && string.IsNullOrEmpty(tGIS_ParamsSectionVector.Query))
            {
                tGIS_ParamsSectionVector.Legend = Localizer2.GetLocalizedString("7979");
            }

            parameters = tGIS_ParamsSectionVector.CreateCopy();
            SectionEntry entry = new SectionEntry(parameters, this);
            subItems.Add(entry);
            // A saved entry with the same legend, such as "Roads" saved and "ROADS" loaded, passes
            // its caption and visibility on to the new entry.
            if (savedItems != null && savedItems.ContainsKey(entry.GetLegend()))
            {
                savedItems.TryGetValue(entry.GetLegend(), out SectionEntry value);
                entry.SetCaption(value.GetCaption());
                entry.visible = value.visible;
            }

            // Runs after the restore, so an inactive layer or a hidden section hides the entry
            // even if the saved entry was visible.
            if (isVisible && tGIS_ParamsSectionVector.Visible)
            {
                return;
            }

            entry.visible = false;
        }
    }

    internal virtual bool IsActive()
    {
        bool result = false;
        // No sections means inactive. One section follows the layer's flag rather than the
        // entry's, and several are active if any entry is visible.
        if (subItems != null && subItems.Count != 0)
        {
            if (subItems.Count == 1)
            {
                return isVisible;
            }

            for (int i = 0; i < subItems.Count; i++)
            {
                if (subItems[i].visible)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        return false;
    }

    internal System.Collections.Generic.List<SectionEntry> GetActiveItems()
    {
        System.Collections.Generic.List<SectionEntry> list = new System.Collections.Generic.List<SectionEntry>();
        if (subItems == null || subItems.Count == 0)
        {
            return list;
        }

        if (subItems.Count == 1)
        {
            if (isVisible)
            {
                list.Add(subItems[0]);
            }

            return list;
        }

        for (int i = 0; i < subItems.Count; i++)
        {
            if (subItems[i].visible)
            {
                list.Add(subItems[i]);
            }
        }

        return list;
    }

    public override string ToString()
    {
        return string.Format("{0} ({1})", GetCaption(), GetName());
    }

    internal TatukGIS.NDK.TGIS_LayerVector FindViewerLayer()
    {
        FormMain formMain = AppContext.MainForm;
        TatukGIS.NDK.TGIS_LayerVector result = null;
        try
        {
            // A failed lookup and a layer that is not a vector layer both throw into the empty
            // catch, so either one yields null.
            result = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(GetName());
        }
        catch
        {
        }

        return result;
    }

    internal System.Drawing.Pen CreatePen(TatukGIS.NDK.TGIS_ParamsSectionVector section)
    {
        System.Drawing.Pen result;
        // The first flag that matches, in the order Arc, MultiPoint, Point, Polygon, picks the
        // outline color from the line, marker or area style; anything else gets black. The pen is
        // new, and the caller must dispose it.
        if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TatukGIS.NDK.TGIS_ShapeType.Arc))
        {
            result = new System.Drawing.Pen(ConversionExtensions.ToDrawingColor(((TatukGIS.NDK.TGIS_ParamsFeature)section.Line).OutlineColor));
        }
        else if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TatukGIS.NDK.TGIS_ShapeType.MultiPoint))
        {
            result = new System.Drawing.Pen(ConversionExtensions.ToDrawingColor(((TatukGIS.NDK.TGIS_ParamsFeature)section.Marker).OutlineColor));
        }
        else if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TatukGIS.NDK.TGIS_ShapeType.Point))
        {
            result = new System.Drawing.Pen(ConversionExtensions.ToDrawingColor(((TatukGIS.NDK.TGIS_ParamsFeature)section.Marker).OutlineColor));
        }
        else if (VectorLayerExtensions.HasShapeTypeFlags(shapeType, TatukGIS.NDK.TGIS_ShapeType.Polygon))
        {
            result = new System.Drawing.Pen(ConversionExtensions.ToDrawingColor(((TatukGIS.NDK.TGIS_ParamsFeature)section.Area).OutlineColor));
        }
        else
        {
            result = new System.Drawing.Pen(System.Drawing.Color.Black);
        }

        return result;
    }

    internal string GetDisplayName()
    {
        if (string.IsNullOrEmpty(GetCaption()))
        {
            return GetName();
        }

        return GetCaption();
    }

    internal void AddItem(string legend, string itemCaption, bool visible)
    {
        // The first saved item for a legend wins and later calls with the same legend are ignored,
        // unlike AddOrReplaceItem where the last one wins.
        if (savedItems.ContainsKey(legend))
        {
            return;
        }

        SectionEntry value = new SectionEntry(null, this);
        value.SetCaption(itemCaption);
        value.SetLegend(legend);
        value.visible = visible;
        savedItems.Add(legend, value);
    }

    internal bool HasMultipleItems()
    {
        // Only entries of StageKind.Option0 can report several items, counted by the
        // GetActiveItems rules.
        return stageKind == StageKind.Option0 && GetActiveItems().Count > 1;
    }

    /// <summary>
    /// Each record key is "layer" plus the running index, which is shared across calls. For
    /// example, index 3 with two sections writes layer3 for the layer and layer4 and layer5 for the
    /// sections, leaving index at 6. A single section gets no record of its own.
    /// </summary>
    internal void WriteLegendXml(ProjectFile project, ref int index)
    {
        if (stageKind != StageKind.Option0)
        {
            return;
        }

        project.SaveRecord("layer" + index, CreateLayerXml());
        index++;
        if (subItems != null && subItems.Count > 1)
        {
            for (int i = 0; i < subItems.Count; i++)
            {
                project.SaveRecord("layer" + index, CreateSectionXml(subItems[i]));
                index++;
            }
        }
    }

    private string CreateLayerXml()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        System.Xml.XmlWriterSettings xmlWriterSettings = new System.Xml.XmlWriterSettings();
        xmlWriterSettings.OmitXmlDeclaration = true;
        using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(sb, xmlWriterSettings))
        {
            PCSWMM.Print.BaseLegend.WriteLayer(xmlWriter, this);
            // An end element is written here after WriteLayer, whereas CreateSectionXml adds none.
            xmlWriter.WriteEndElement();
        }

        return sb.ToString();
    }

    private string CreateSectionXml(SectionEntry entry)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        System.Xml.XmlWriterSettings xmlWriterSettings = new System.Xml.XmlWriterSettings();
        xmlWriterSettings.OmitXmlDeclaration = true;
        using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(sb, xmlWriterSettings))
        {
            PCSWMM.Print.BaseLegend.WriteSection(xmlWriter, entry);
        }

        return sb.ToString();
    }

    internal void SetActive(bool active)
    {
        isVisible = active;
        // The choice is also passed to the base legend under the layer's name, when a base legend
        // is set.
        GetBaseLegend()?.RememberVisibility(GetName(), active);
    }

    internal void AddOrReplaceItem(SectionEntry entry)
    {
        if (entry == null)
        {
            return;
        }

        if (savedItems.ContainsKey(entry.GetLegend()))
        {
            savedItems[entry.GetLegend()] = entry;
        }
        else
        {
            savedItems.Add(entry.GetLegend(), entry);
        }
    }
}
