using FlickrNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using TatukGIS.NDK;
using PCSWMM;

public class PoiLayerManager
{
    public class PoiGroup
    {
        internal long Uid;

        internal string GroupKey;

        internal List<PoiEntry> Pois;

        internal TGIS_Point Location;

        public PoiGroup(long uid, string groupKey, PoiEntry poi)
        {
            Uid = uid;
            GroupKey = groupKey;
            Pois = new List<PoiEntry>();
            if (poi != null)
            {
                Pois.Add(poi);
            }
        }

        public PoiGroup(long uid, string groupKey)
        {
            Uid = uid;
            GroupKey = groupKey;
            Pois = new List<PoiEntry>();
        }

        public bool HasPois()
        {
            return Pois.Count > 0;
        }

        public void AddPoi(PoiEntry poi)
        {
            if (Pois == null)
            {
                Pois = new List<PoiEntry>();
            }
            if (poi != null)
            {
                Pois.Add(poi);
            }
        }

        public void RemovePoi(PoiEntry poi)
        {
            if (Pois == null)
            {
                return;
            }
            int i = 0;
            while (i < Pois.Count)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(poi.EntityID, Pois[i].EntityID) && AppHelpers.EqualsIgnoreCaseTrimmed(poi.FilePath, Pois[i].FilePath))
                {
                    break;
                }
                i++;
            }
            if (i < Pois.Count)
            {
                Pois.RemoveAt(i);
            }
        }
    }

    internal const string PoiLayerName = "__PCSWMM_POI_Layer__";

    private const double DefaultCoordinate = 0.0;

    private const string PoiSectionHeader = "[POI]";

    private const string NameKey = "Name";

    private const string EntityIdKey = "EntityID";

    private const string FileKey = "File";

    private const string LatitudeKey = "Latitude";

    private const string LongitudeKey = "Longitude";

    private const string HtmlKey = "HTML";

    private const string NameTag = "[Name]";

    private const string DateTag = "[Date]";

    private const string EntityIdTag = "[EntityID]";

    private const string EntityTypeTag = "[EntityType]";

    private const string FilePathTag = "[FilePath]";

    private const string LatitudeTag = "[Latitude]";

    private const string LongitudeTag = "[Longitude]";

    private const string HtmlStartTag = "[HTML]";

    private const string HtmlEndTag = "[/HTML]";

    private const string TagsTag = "[Tag]";

    private const string CommentsStartTag = "[Comments]";

    private const string CommentsEndTag = "[/Comments]";

    private const string VersionLine = "[Version]=2";

    private const string PoiTypeField = "POIType";

    internal const string PoiTypeLocal = "1";

    internal const string PoiTypeGeocoded = "2";

    private FormMain formMain;

    private Dictionary<string, PoiGroup> groups;

    public PoiLayerManager(FormMain mainForm)
    {
        formMain = mainForm;
        groups = new Dictionary<string, PoiGroup>(StringComparer.InvariantCultureIgnoreCase);
    }

    internal PoiGroup FindGroupByUid(long uid)
    {
        using (Dictionary<string, PoiGroup>.Enumerator enumerator = groups.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                PoiGroup value = enumerator.Current.Value;
                if (uid == value.Uid)
                {
                    return value;
                }
            }
        }
        return null;
    }

    internal PoiGroup FindGroupByKey(string key)
    {
        if (groups != null && groups.Count != 0)
        {
            if (groups.ContainsKey(key))
            {
                groups.TryGetValue(key, out var value);
                return value;
            }
            return null;
        }
        return null;
    }

    internal void AddSamplePoints()
    {
        CreateLayer();
        TGIS_LayerVector poiLayer = (TGIS_LayerVector)VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, PoiLayerName);
        TGIS_Shape firstPoint = poiLayer.CreateShape(TGIS_ShapeType.Point);
        firstPoint.Reset();
        firstPoint.Lock(TGIS_Lock.Extent);
        firstPoint.AddPart();
        firstPoint.AddPoint(new TGIS_Point(254499.67, 5014601.063));
        firstPoint.Unlock();
        TGIS_Shape secondPoint = poiLayer.CreateShape(TGIS_ShapeType.Point).MakeEditable();
        secondPoint.SetField(PoiTypeField, "1");
        secondPoint.Reset();
        secondPoint.Lock(TGIS_Lock.Extent);
        secondPoint.AddPart();
        TGIS_Point ptg = new TGIS_Point(254391.053, 5014822.887);
        secondPoint.AddPoint(ptg);
        secondPoint.Unlock();
        poiLayer.RecalcExtent();
        poiLayer.Active = true;
        poiLayer.PaintShapeEvent += OnPaintShape;
        formMain.tgis_ViewerWnd_0.FullExtent();
        formMain.tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Select;
        poiLayer.Params.Marker.Symbol.AutoCenter = true;
    }

    private void OnPaintShape(object sender, TGIS_ShapeEventArgs e)
    {
        TGIS_Shape shape = e.Shape;
        TGIS_LayerVector layer = e.Shape.Layer;
        TGIS_SymbolAbstract symbol = layer.Params.Marker.Symbol;
        TGIS_ParamsMarker marker = layer.Params.Marker;
        symbol.Prepare(layer.Viewer.Ref, marker.Size, marker.Color, marker.OutlineColor, 0.0, 0, TGIS_LabelPosition.MiddleRight, true, layer.Renderer);
        TGIS_Point center = shape.Centroid();
        Point screenPoint = layer.Viewer.Ref.MapToScreen(center);
        DrawOutlinedSymbol(marker, layer.Renderer, screenPoint.X, screenPoint.Y);
        e.Shape.Draw();
    }

    private void DrawOutlinedSymbol(TGIS_ParamsMarker marker, object renderer, int x, int y)
    {
        TGIS_RendererAbstract canvas = renderer as TGIS_RendererAbstract;
        canvas.CanvasBrush.Style = TGIS_BrushStyle.Clear;
        int left;
        int top;
        TGIS_SymbolAbstract symbol = marker.Symbol;
        left = x - symbol.Width / 2;
        top = y - symbol.Height / 2;
        string txt = new string(((TGIS_SymbolFont)symbol).Char, 1);
        int ppi = canvas.PPI;
        int outlineWidth = ((ppi != 96) ? (ppi / 96) : 1);
        canvas.CanvasFont.Color = marker.OutlineColor;
        int outlineSteps = outlineWidth;
        for (int i = 1; i <= outlineSteps; i++)
        {
            Rectangle cr = global::TatukGIS.RTL.__Global.Rect(left - i, top, left - i + symbol.Width, top + symbol.Height);
            canvas.CanvasDrawText(cr, txt);
            cr = global::TatukGIS.RTL.__Global.Rect(left + i, top, left + i + symbol.Width, top + symbol.Height);
            canvas.CanvasDrawText(cr, txt);
            cr = global::TatukGIS.RTL.__Global.Rect(left, top - i, left + symbol.Width, top - i + symbol.Height);
            canvas.CanvasDrawText(cr, txt);
            cr = global::TatukGIS.RTL.__Global.Rect(left, top + i, left + symbol.Width, top + i + symbol.Height);
            canvas.CanvasDrawText(cr, txt);
        }
        canvas.CanvasFont.Color = marker.Color;
        Rectangle cr2 = global::TatukGIS.RTL.__Global.Rect(left, top, left + symbol.Width, top + symbol.Height);
        canvas.CanvasDrawText(cr2, txt);
    }

    public void CreateLayer()
    {
        formMain.RemoveLayerIfPresent(PoiLayerName);
        TGIS_LayerVector poiLayer = new TGIS_LayerVector();
        poiLayer.AddField(PoiTypeField, TGIS_FieldType.String, 5, 0);
        poiLayer.Name = PoiLayerName;
        poiLayer.UseConfig = false;
        poiLayer.DefaultShapeType = TGIS_ShapeType.Point;
        ((TGIS_Layer)poiLayer).TagInternal = 1;
        poiLayer.Params.Marker.Style = TGIS_MarkerStyle.Circle;
        poiLayer.Active = formMain.MapPanel.method_12().Filled2;
        poiLayer.CS = formMain.GetCommonCoordinateSystem(out var sameSystem);
        formMain.AddLayerWithRefresh(poiLayer, false);
        ApplySymbology();
    }

    private void ApplySymbology()
    {
        if (!(VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, PoiLayerName) is TGIS_LayerVector poiLayer))
        {
            return;
        }
        TGIS_SymbolList symbols = new TGIS_SymbolList();
        poiLayer.ParamsList.Add();
        TGIS_ParamsSectionVector defaultSection = (TGIS_ParamsSectionVector)poiLayer.ParamsList[0];
        defaultSection.Query = null;
        defaultSection.Legend = null;
        defaultSection.Marker.Size = 240;
        defaultSection.Marker.OutlineWidth = 2;
        defaultSection.Marker.OutlineColor = TGIS_Color.White;
        defaultSection.Marker.Color = TGIS_Color.FromRGB(0, 128, 255);
        defaultSection.Marker.Symbol = symbols.Prepare("Wingdings:113");
        TGIS_ParamsSectionVector typeOneSection = (TGIS_ParamsSectionVector)poiLayer.ParamsList[1];
        typeOneSection.Query = "POIType = '1'";
        typeOneSection.Marker.Size = 240;
        typeOneSection.Marker.OutlineWidth = 2;
        typeOneSection.Marker.OutlineColor = TGIS_Color.White;
        typeOneSection.Marker.Color = TGIS_Color.FromRGB(0, 128, 255);
        typeOneSection.Marker.Symbol = symbols.Prepare("Webdings:105");
    }

    private void ClearLayer(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return;
        }
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < ids.Count; i++)
        {
            layer.Delete(ids[i]);
        }
        groups.Clear();
    }

    public void PlaceAllPois()
    {
        StringBuilder messages = new StringBuilder();
        TGIS_LayerVector poiLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(PoiLayerName);
        if (poiLayer == null)
        {
            return;
        }
        try
        {
            ClearLayer(poiLayer);
            for (int i = 0; i < formMain.GetPOIs().Count; i++)
            {
                PoiEntry poi = formMain.GetPOIs()[i];
                if (poi.HasCoordinate)
                {
                    PlaceCoordinatePoi(poi);
                    continue;
                }
                if (string.IsNullOrEmpty(poi.EntityID))
                {
                    continue;
                }
                TGIS_Shape entityShape = FindShapeByEntityId(poi.EntityID);
                if (entityShape != null)
                {
                    TGIS_Point ptg = entityShape.Centroid();
                    if (!(entityShape.Layer.CS is TGIS_CSUnknownCoordinateSystem) && !(poiLayer.CS is TGIS_CSUnknownCoordinateSystem) && !entityShape.Layer.CS.IsSame(poiLayer.CS))
                    {
                        ptg = entityShape.Layer.CS.ToCS(poiLayer.CS, ptg);
                    }
                    AddPoiToGroup(poi.EntityID, poi, ptg);
                }
                else
                {
                    messages.AppendLine(poi.Name + ": " + string.Format(Localizer2.GetLocalizedString("2874"), string.Empty, poi.EntityID));
                }
            }
            poiLayer.RecalcExtent();
            string messageText = messages.ToString();
            if (!string.IsNullOrEmpty(messageText))
            {
                formMain.WriteLogMessage(Localizer2.GetLocalizedString("2875") + "\r\n\r\n" + messageText, AppConstants.ApplicationTitle);
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    private TGIS_Shape FindShapeByEntityId(string entityId)
    {
        string[] layerNames = formMain.GetLayerNames();
        int i;
        for (i = 0; i < layerNames.Length; i++)
        {
            TGIS_Shape shape = formMain.FindShape(i, entityId);
            if (shape != null)
            {
                return shape;
            }
        }
        for (i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            if (!(formMain.tgis_ViewerWnd_0.Items[i] is TGIS_LayerVector vectorLayer) || !RadarDataManager.TryFindIdField(vectorLayer, out var idField))
            {
                continue;
            }
            string expression = string.Format("{0}='{1}'", idField, entityId.Replace("'", "''"));
            TGIS_Shape match = vectorLayer.FindFirst(TGIS_Utils.GisWholeWorld(), expression);
            if (match != null)
            {
                match = match.MakeEditable();
                return match;
            }
        }
        return null;
    }

    public void SearchFlickrPhotos()
    {
        try
        {
            if (formMain.GetLastRunTime() != null)
            {
                formMain.SetLastRunTime(formMain.GetLastRunTime().Trim());
            }
            if (string.IsNullOrEmpty(formMain.GetLastRunTime()))
            {
                return;
            }
            if (formMain.GetLastNetworkCheck() != null)
            {
                formMain.SetLastNetworkCheck(formMain.GetLastNetworkCheck().Trim());
            }
            List<Photo> list = FormFlickr.SearchPhotos(formMain.GetLastRunTime(), formMain.GetLastNetworkCheck(), false);
            for (int i = 0; i < list.Count; i++)
            {
                PoiEntry item = new PoiEntry(list[i]);
                formMain.GetPOIs().Add(item);
            }
        }
        catch (Exception ex)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            Console.Write(ex.ToString());
        }
    }

    public void RemoveDeletedPois()
    {
        if (!(formMain.tgis_ViewerWnd_0.Get(PoiLayerName) is TGIS_LayerVector poiLayer))
        {
            return;
        }
        for (int index = formMain.GetPOIs().Count - 1; index >= 0; index--)
        {
            PoiEntry poi = formMain.GetPOIs()[index];
            if (poi.Source == PoiEntry.PoiSource.Flickr)
            {
                formMain.GetPOIs().RemoveAt(index);
                poiLayer.Delete(poi.Uid);
            }
        }
        formMain.attrCtrl.ShowShapeFields(null);
    }

    public void RemovePoiFromGroup(string key, PoiEntry poi, out bool groupRemoved)
    {
        TGIS_LayerVector poiLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(PoiLayerName);
        groupRemoved = false;
        if (poiLayer == null)
        {
            return;
        }
        if (groups == null)
        {
            return;
        }
        if (groups.ContainsKey(key))
        {
            groups.TryGetValue(key, out var value);
            if (value != null)
            {
                try
                {
                    if (poi != null)
                    {
                        value.RemovePoi(poi);
                    }
                }
                catch
                {
                }
                if (!value.HasPois())
                {
                    poiLayer.Delete(value.Uid);
                    groups.Remove(key);
                    groupRemoved = true;
                }
            }
        }
    }

    public void AddPoiToGroup(string key, PoiEntry poi, TGIS_Point point)
    {
        if (formMain.tgis_ViewerWnd_0.Get(PoiLayerName) is TGIS_LayerVector tGIS_LayerVector && poi != null)
        {
            if (groups == null)
            {
                return;
            }
            if (groups.ContainsKey(key))
            {
                groups.TryGetValue(key, out var value);
                if (value != null)
                {
                    poi.Uid = value.Uid;
                    value.AddPoi(poi);
                }
            }
            else
            {
                TGIS_Shape shape = tGIS_LayerVector.CreateShape(TGIS_ShapeType.Point);
                shape.Reset();
                shape.Lock(TGIS_Lock.Extent);
                shape.AddPart();
                shape.AddPoint(point);
                shape.Unlock();
                shape.SetField(PoiTypeField, "1");
                poi.Uid = shape.Uid;
                PoiGroup group = new PoiGroup(shape.Uid, key, poi);
                groups.Add(key, group);
            }
        }
    }

    public void PlaceCoordinatePoi(PoiEntry poi)
    {
        if (!(formMain.tgis_ViewerWnd_0.Get(PoiLayerName) is TGIS_LayerVector poiLayer))
        {
            return;
        }
        if (poi != null && poi.HasCoordinate)
        {
            TGIS_Point location = new TGIS_Point(poi.Longitude, poi.Latitude);
            if (poiLayer.CS is TGIS_CSProjectedCoordinateSystem projectedCs)
            {
                location = projectedCs.FromGeocs(location);
            }
            TGIS_Shape shape = AppHelpers.CreatePointShape(poiLayer, location);
            shape.SetField(PoiTypeField, "2");
            poi.Uid = shape.Uid;
            formMain.RefreshViewer();
        }
    }

    public static void LoadPoiFile(string path)
    {
        FileStream fileStream = null;
        StreamReader reader = null;
        FormMain formMain = AppContext.MainForm;
        string empty = string.Empty;
        string entityId = empty;
        string name = empty;
        string html = empty;
        string fileName = empty;
        bool inHtml = false;
        bool hasEntity = false;
        double num = 0.0;
        double longitude = 0f;
        double latitude = num;
        formMain.GetPOIs().Clear();
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        if (File.Exists(path))
        {
            try
            {
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                reader = new StreamReader(fileStream);
                bool sectionStarted = false;
                string line = reader.ReadLine();
                if (line == VersionLine)
                {
                    reader.Close();
                    reader = null;
                    fileStream = null;
                    LoadPoiCsvFile(path);
                    return;
                }
                for (; line != null; line = reader.ReadLine())
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }
                    line = line.Trim();
                    int equalsIndex = line.IndexOf("=");
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(line, PoiSectionHeader))
                    {
                        if (sectionStarted)
                        {
                            PoiEntry item;
                            if (inHtml)
                            {
                                item = (hasEntity ? new PoiEntry(name, html, entityId, true) : new PoiEntry(name, html, "", true));
                                inHtml = false;
                            }
                            else
                            {
                                item = (hasEntity ? new PoiEntry(fileName, entityId, name) : new PoiEntry(fileName, latitude, longitude, name));
                            }
                            if (item.Latitude == 0.0 && item.Longitude == 0.0)
                            {
                                item.HasCoordinate = false;
                            }
                            else
                            {
                                item.HasCoordinate = true;
                            }
                            formMain.GetPOIs().Add(item);
                            entityId = (name = (html = (fileName = string.Empty)));
                            inHtml = false;
                            hasEntity = false;
                            latitude = (longitude = 0.0);
                        }
                        else
                        {
                            sectionStarted = true;
                        }
                    }
                    else if (inHtml)
                    {
                        html = html + "\r\n" + line;
                    }
                    else if (equalsIndex > 0)
                    {
                        string key = line.Substring(0, equalsIndex);
                        line = line.Substring(equalsIndex + 1);
                        key = key.Trim();
                        if (key == NameKey)
                        {
                            name = line;
                            continue;
                        }
                        if (key == HtmlKey)
                        {
                            html = line;
                            inHtml = true;
                            continue;
                        }
                        if (key == EntityIdKey)
                        {
                            entityId = line;
                            hasEntity = !string.IsNullOrEmpty(entityId);
                            continue;
                        }
                        if (key == LongitudeKey)
                        {
                            longitude = AppHelpers.ParseDoubleOrZero(line);
                            hasEntity = false;
                            continue;
                        }
                        if (key == LatitudeKey)
                        {
                            latitude = AppHelpers.ParseDoubleOrZero(line);
                            hasEntity = false;
                            continue;
                        }
                        if (key == FileKey)
                        {
                            fileName = line;
                        }
                    }
                }
                if (sectionStarted)
                {
                    PoiEntry entry;
                    if (inHtml)
                    {
                        entry = (hasEntity ? new PoiEntry(name, html, entityId, true) : new PoiEntry(name, html, "", true));
                    }
                    else
                    {
                        entry = (hasEntity ? new PoiEntry(fileName, entityId, name) : new PoiEntry(fileName, latitude, longitude, name));
                    }
                    if (entry.Latitude == 0.0 && entry.Longitude == 0.0)
                    {
                        entry.HasCoordinate = false;
                    }
                    else
                    {
                        entry.HasCoordinate = true;
                    }
                    formMain.GetPOIs().Add(entry);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                else if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
    }

    public static void LoadPoiCsvFile(string path)
    {
        FormMain formMain = AppContext.MainForm;
        char[] separator = new char[2] { ';', ',' };
        string[] tags;
        try
        {
            if (formMain == null || !File.Exists(path))
            {
                return;
            }
            formMain.GetPOIs().Clear();
            formMain.SetProgressBar(Localizer2.GetLocalizedString("2876"), 100);
            string[] lines = AppHelpers.ReadTextLines(path);
            int stepInterval = lines.Length;
            formMain.SetProgressBar(Localizer2.GetLocalizedString("2876"), stepInterval);
            stepInterval /= 100;
            int stepCounter = 0;
            PoiEntry poi = null;
            for (int i = 3; i < lines.Length; i++)
            {
                stepCounter++;
                if (stepCounter > stepInterval)
                {
                    formMain.Step(i);
                    stepCounter = 0;
                }
                string line = lines[i];
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                if (line == NameTag)
                {
                    poi = new PoiEntry();
                    i++;
                    line = lines[i].Trim();
                    poi.Name = line;
                    if (!string.IsNullOrEmpty(line))
                    {
                        formMain.GetPOIs().Add(poi);
                    }
                }
                else if (line == DateTag)
                {
                    i++;
                    line = lines[i].Trim();
                    double result = AppHelpers.ParseDoubleOrZero(line);
                    poi.DateReceived = DateTime.FromOADate(result);
                }
                else if (line == EntityIdTag)
                {
                    i++;
                    line = lines[i].Trim();
                    poi.EntityID = line;
                }
                else if (line == EntityTypeTag)
                {
                    i++;
                    line = lines[i];
                }
                else if (line == FilePathTag)
                {
                    i++;
                    poi.FilePath = lines[i];
                    poi.Source = PoiEntry.PoiSource.File;
                    poi.UpdateMediaType();
                }
                else if (line == LatitudeTag)
                {
                    i++;
                    poi.Latitude = AppHelpers.ParseDoubleOrZero(lines[i]);
                    poi.HasCoordinate = true;
                }
                else if (line == LongitudeTag)
                {
                    i++;
                    poi.Longitude = AppHelpers.ParseDoubleOrZero(lines[i]);
                    poi.HasCoordinate = true;
                }
                else if (line == HtmlStartTag)
                {
                    poi.Source = PoiEntry.PoiSource.Html;
                    poi.MediaType = PoiEntry.MediaKind.Unknown;
                    i++;
                    poi.HTML = lines[i];
                    i++;
                    for (line = lines[i]; !(line == HtmlEndTag); line = lines[i])
                    {
                        i++;
                        poi.HTML = poi.HTML + "\r\n" + line;
                    }
                }
                else if (line == TagsTag)
                {
                    i++;
                    line = lines[i];
                    tags = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < tags.Length; j++)
                    {
                        tags[j] = tags[j].Trim();
                        if (!poi.Tags.ContainsKey(tags[j]))
                        {
                            poi.Tags.Add(tags[j], j);
                        }
                    }
                }
                else
                {
                    if (line != CommentsStartTag)
                    {
                        continue;
                    }
                    i++;
                    poi.Comments = lines[i];
                    i++;
                    for (line = lines[i]; !(line == CommentsEndTag); line = lines[i])
                    {
                        i++;
                        poi.Comments = poi.Comments + "\r\n" + line;
                    }
                }
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        formMain.CloseBar();
    }

    public static void SavePoiFile(string path, bool relocateFiles, string targetFolder, Dictionary<string, int> alternateFiles = null, string alternateFolder = null)
    {
        FileStream fileStream = null;
        StreamWriter writer = null;
        try
        {
            FormMain formMain = AppContext.MainForm;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            writer = new StreamWriter(fileStream, AppHelpers.DefaultEncoding());
            DateTime now = DateTime.Now;
            writer.WriteLine(VersionLine);
            writer.WriteLine("* PCSWMM generated Point of Interest file (please do not edit)");
            writer.WriteLine("* Updated by PCSWMM on " + now);
            writer.WriteLine();
            if (targetFolder != null && !targetFolder.EndsWith("\\"))
            {
                targetFolder += "\\";
            }
            if (formMain == null || formMain.GetPOIs() == null)
            {
                return;
            }
            for (int i = 0; i < formMain.GetPOIs().Count; i++)
            {
                PoiEntry poi = formMain.GetPOIs()[i];
                if (poi.Source == PoiEntry.PoiSource.Flickr)
                {
                    continue;
                }
                StringBuilder record = new StringBuilder();
                record.AppendLine(NameTag);
                record.AppendLine(poi.Name);
                if (!string.IsNullOrEmpty(poi.EntityID))
                {
                    record.AppendLine(EntityIdTag);
                    record.AppendLine(poi.EntityID);
                }
                record.AppendLine(DateTag);
                record.AppendLine(poi.DateReceived.ToOADate().ToString());
                if (!string.IsNullOrEmpty(poi.FilePath))
                {
                    string filePath = poi.FilePath;
                    if (relocateFiles && poi.IsLocalFile())
                    {
                        if (alternateFiles != null && alternateFiles.ContainsKey(filePath))
                        {
                            filePath = alternateFolder + Path.GetFileName(filePath);
                        }
                        else
                        {
                            filePath = targetFolder + Path.GetFileName(filePath);
                        }
                    }
                    record.AppendLine(FilePathTag);
                    record.AppendLine(filePath);
                }
                if (poi.Latitude != 0.0)
                {
                    record.AppendLine(LatitudeTag);
                    record.AppendLine(poi.Latitude.ToString());
                }
                if (poi.Longitude != 0.0)
                {
                    record.AppendLine(LongitudeTag);
                    record.AppendLine(poi.Longitude.ToString());
                }
                if (!string.IsNullOrEmpty(poi.HTML))
                {
                    record.AppendLine(HtmlStartTag);
                    record.AppendLine(poi.HTML);
                    record.AppendLine(HtmlEndTag);
                }
                if (poi.Tags != null && poi.Tags.Count > 0)
                {
                    record.AppendLine(TagsTag);
                    record.AppendLine(poi.GetTagsText());
                }
                if (!string.IsNullOrEmpty(poi.Comments))
                {
                    record.AppendLine(CommentsStartTag);
                    record.AppendLine(poi.Comments);
                    record.AppendLine(CommentsEndTag);
                }
                writer.WriteLine(record.ToString());
            }
        }
        finally
        {
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }
            else if (fileStream != null)
            {
                fileStream.Close();
            }
        }
    }
}
