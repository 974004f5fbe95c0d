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
        TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, PoiLayerName);
        TGIS_Shape tGIS_Shape = tGIS_LayerVector.CreateShape(TGIS_ShapeType.Point);
        tGIS_Shape.Reset();
        tGIS_Shape.Lock(TGIS_Lock.Extent);
        tGIS_Shape.AddPart();
        tGIS_Shape.AddPoint(new TGIS_Point(254499.67, 5014601.063));
        tGIS_Shape.Unlock();
        TGIS_Shape tGIS_Shape2 = tGIS_LayerVector.CreateShape(TGIS_ShapeType.Point).MakeEditable();
        tGIS_Shape2.SetField(PoiTypeField, "1");
        tGIS_Shape2.Reset();
        tGIS_Shape2.Lock(TGIS_Lock.Extent);
        tGIS_Shape2.AddPart();
        TGIS_Point ptg = new TGIS_Point(254391.053, 5014822.887);
        tGIS_Shape2.AddPoint(ptg);
        tGIS_Shape2.Unlock();
        tGIS_LayerVector.RecalcExtent();
        tGIS_LayerVector.Active = true;
        tGIS_LayerVector.PaintShapeEvent += OnPaintShape;
        formMain.tgis_ViewerWnd_0.FullExtent();
        formMain.tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Select;
        tGIS_LayerVector.Params.Marker.Symbol.AutoCenter = true;
    }

    private void OnPaintShape(object sender, TGIS_ShapeEventArgs e)
    {
        TGIS_Shape shape = e.Shape;
        TGIS_LayerVector layer = e.Shape.Layer;
        TGIS_SymbolAbstract symbol = layer.Params.Marker.Symbol;
        TGIS_ParamsMarker marker = layer.Params.Marker;
        symbol.Prepare(layer.Viewer.Ref, marker.Size, marker.Color, marker.OutlineColor, 0.0, 0, TGIS_LabelPosition.MiddleRight, true, layer.Renderer);
        TGIS_Point point2 = shape.Centroid();
        Point point3 = layer.Viewer.Ref.MapToScreen(point2);
        DrawOutlinedSymbol(marker, layer.Renderer, point3.X, point3.Y);
        e.Shape.Draw();
    }

    private void DrawOutlinedSymbol(TGIS_ParamsMarker marker, object renderer, int x, int y)
    {
        TGIS_RendererAbstract tGIS_RendererAbstract = renderer as TGIS_RendererAbstract;
        tGIS_RendererAbstract.CanvasBrush.Style = TGIS_BrushStyle.Clear;
        int num;
        int num2;
        TGIS_SymbolAbstract symbol = marker.Symbol;
        num = x - symbol.Width / 2;
        num2 = y - symbol.Height / 2;
        string txt = new string(((TGIS_SymbolFont)symbol).Char, 1);
        int ppi = tGIS_RendererAbstract.PPI;
        int num3 = ((ppi != 96) ? (ppi / 96) : 1);
        tGIS_RendererAbstract.CanvasFont.Color = marker.OutlineColor;
        int num4 = num3;
        for (int i = 1; i <= num4; i++)
        {
            Rectangle cr = global::TatukGIS.RTL.__Global.Rect(num - i, num2, num - i + symbol.Width, num2 + symbol.Height);
            tGIS_RendererAbstract.CanvasDrawText(cr, txt);
            cr = global::TatukGIS.RTL.__Global.Rect(num + i, num2, num + i + symbol.Width, num2 + symbol.Height);
            tGIS_RendererAbstract.CanvasDrawText(cr, txt);
            cr = global::TatukGIS.RTL.__Global.Rect(num, num2 - i, num + symbol.Width, num2 - i + symbol.Height);
            tGIS_RendererAbstract.CanvasDrawText(cr, txt);
            cr = global::TatukGIS.RTL.__Global.Rect(num, num2 + i, num + symbol.Width, num2 + i + symbol.Height);
            tGIS_RendererAbstract.CanvasDrawText(cr, txt);
        }
        tGIS_RendererAbstract.CanvasFont.Color = marker.Color;
        Rectangle cr2 = global::TatukGIS.RTL.__Global.Rect(num, num2, num + symbol.Width, num2 + symbol.Height);
        tGIS_RendererAbstract.CanvasDrawText(cr2, txt);
    }

    public void CreateLayer()
    {
        formMain.RemoveLayerIfPresent(PoiLayerName);
        TGIS_LayerVector tGIS_LayerVector = new TGIS_LayerVector();
        tGIS_LayerVector.AddField(PoiTypeField, TGIS_FieldType.String, 5, 0);
        tGIS_LayerVector.Name = PoiLayerName;
        tGIS_LayerVector.UseConfig = false;
        tGIS_LayerVector.DefaultShapeType = TGIS_ShapeType.Point;
        ((TGIS_Layer)tGIS_LayerVector).TagInternal = 1;
        tGIS_LayerVector.Params.Marker.Style = TGIS_MarkerStyle.Circle;
        tGIS_LayerVector.Active = formMain.MapPanel.method_12().Filled2;
        tGIS_LayerVector.CS = formMain.GetCommonCoordinateSystem(out var sameSystem);
        formMain.AddLayerWithRefresh(tGIS_LayerVector, false);
        ApplySymbology();
    }

    private void ApplySymbology()
    {
        if (!(VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, PoiLayerName) is TGIS_LayerVector tGIS_LayerVector))
        {
            return;
        }
        TGIS_SymbolList tGIS_SymbolList = new TGIS_SymbolList();
        tGIS_LayerVector.ParamsList.Add();
        TGIS_ParamsSectionVector obj = (TGIS_ParamsSectionVector)tGIS_LayerVector.ParamsList[0];
        obj.Query = null;
        obj.Legend = null;
        obj.Marker.Size = 240;
        obj.Marker.OutlineWidth = 2;
        obj.Marker.OutlineColor = TGIS_Color.White;
        obj.Marker.Color = TGIS_Color.FromRGB(0, 128, 255);
        obj.Marker.Symbol = tGIS_SymbolList.Prepare("Wingdings:113");
        TGIS_ParamsSectionVector obj2 = (TGIS_ParamsSectionVector)tGIS_LayerVector.ParamsList[1];
        obj2.Query = "POIType = '1'";
        obj2.Marker.Size = 240;
        obj2.Marker.OutlineWidth = 2;
        obj2.Marker.OutlineColor = TGIS_Color.White;
        obj2.Marker.Color = TGIS_Color.FromRGB(0, 128, 255);
        obj2.Marker.Symbol = tGIS_SymbolList.Prepare("Webdings:105");
    }

    private void ClearLayer(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return;
        }
        List<long> list = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < list.Count; i++)
        {
            layer.Delete(list[i]);
        }
        groups.Clear();
    }

    public void PlaceAllPois()
    {
        StringBuilder stringBuilder = new StringBuilder();
        TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(PoiLayerName);
        if (tGIS_LayerVector == null)
        {
            return;
        }
        try
        {
            ClearLayer(tGIS_LayerVector);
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
                TGIS_Shape tGIS_Shape = FindShapeByEntityId(poi.EntityID);
                if (tGIS_Shape != null)
                {
                    TGIS_Point ptg = tGIS_Shape.Centroid();
                    if (!(tGIS_Shape.Layer.CS is TGIS_CSUnknownCoordinateSystem) && !(tGIS_LayerVector.CS is TGIS_CSUnknownCoordinateSystem) && !tGIS_Shape.Layer.CS.IsSame(tGIS_LayerVector.CS))
                    {
                        ptg = tGIS_Shape.Layer.CS.ToCS(tGIS_LayerVector.CS, ptg);
                    }
                    AddPoiToGroup(poi.EntityID, poi, ptg);
                }
                else
                {
                    stringBuilder.AppendLine(poi.Name + ": " + string.Format(Localizer2.GetLocalizedString("2874"), string.Empty, poi.EntityID));
                }
            }
            tGIS_LayerVector.RecalcExtent();
            string text = stringBuilder.ToString();
            if (!string.IsNullOrEmpty(text))
            {
                formMain.WriteLogMessage(Localizer2.GetLocalizedString("2875") + "\r\n\r\n" + text, AppConstants.ApplicationTitle);
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    private TGIS_Shape FindShapeByEntityId(string entityId)
    {
        string[] array = formMain.GetLayerNames();
        int i;
        for (i = 0; i < array.Length; i++)
        {
            TGIS_Shape tGIS_Shape = formMain.FindShape(i, entityId);
            if (tGIS_Shape != null)
            {
                return tGIS_Shape;
            }
        }
        for (i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            if (!(formMain.tgis_ViewerWnd_0.Items[i] is TGIS_LayerVector tGIS_LayerVector) || !RadarDataManager.TryFindIdField(tGIS_LayerVector, out var idField))
            {
                continue;
            }
            string expression = string.Format("{0}='{1}'", idField, entityId.Replace("'", "''"));
            TGIS_Shape tGIS_Shape2 = tGIS_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld(), expression);
            if (tGIS_Shape2 != null)
            {
                tGIS_Shape2 = tGIS_Shape2.MakeEditable();
                return tGIS_Shape2;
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
        if (!(formMain.tgis_ViewerWnd_0.Get(PoiLayerName) is TGIS_LayerVector tGIS_LayerVector))
        {
            return;
        }
        for (int num = formMain.GetPOIs().Count - 1; num >= 0; num--)
        {
            PoiEntry poi = formMain.GetPOIs()[num];
            if (poi.Source == PoiEntry.PoiSource.Flickr)
            {
                formMain.GetPOIs().RemoveAt(num);
                tGIS_LayerVector.Delete(poi.Uid);
            }
        }
        formMain.attrCtrl.method_44(null);
    }

    public void RemovePoiFromGroup(string key, PoiEntry poi, out bool groupRemoved)
    {
        TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(PoiLayerName);
        groupRemoved = false;
        if (tGIS_LayerVector == null)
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
                    tGIS_LayerVector.Delete(value.Uid);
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
                TGIS_Shape tGIS_Shape = tGIS_LayerVector.CreateShape(TGIS_ShapeType.Point);
                tGIS_Shape.Reset();
                tGIS_Shape.Lock(TGIS_Lock.Extent);
                tGIS_Shape.AddPart();
                tGIS_Shape.AddPoint(point);
                tGIS_Shape.Unlock();
                tGIS_Shape.SetField(PoiTypeField, "1");
                poi.Uid = tGIS_Shape.Uid;
                PoiGroup value2 = new PoiGroup(tGIS_Shape.Uid, key, poi);
                groups.Add(key, value2);
            }
        }
    }

    public void PlaceCoordinatePoi(PoiEntry poi)
    {
        if (!(formMain.tgis_ViewerWnd_0.Get(PoiLayerName) is TGIS_LayerVector tGIS_LayerVector))
        {
            return;
        }
        if (poi != null && poi.HasCoordinate)
        {
            TGIS_Point tGIS_Point = new TGIS_Point(poi.Longitude, poi.Latitude);
            if (tGIS_LayerVector.CS is TGIS_CSProjectedCoordinateSystem tGIS_CSProjectedCoordinateSystem)
            {
                tGIS_Point = tGIS_CSProjectedCoordinateSystem.FromGeocs(tGIS_Point);
            }
            TGIS_Shape tGIS_Shape = AppHelpers.CreatePointShape(tGIS_LayerVector, tGIS_Point);
            tGIS_Shape.SetField(PoiTypeField, "2");
            poi.Uid = tGIS_Shape.Uid;
            formMain.RefreshViewer();
        }
    }

    public static void LoadPoiFile(string path)
    {
        FileStream fileStream = null;
        StreamReader streamReader = null;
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
                streamReader = new StreamReader(fileStream);
                bool sectionStarted = false;
                string text = streamReader.ReadLine();
                if (text == VersionLine)
                {
                    streamReader.Close();
                    streamReader = null;
                    fileStream = null;
                    LoadPoiCsvFile(path);
                    return;
                }
                for (; text != null; text = streamReader.ReadLine())
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }
                    text = text.Trim();
                    int num2 = text.IndexOf("=");
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(text, PoiSectionHeader))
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
                        html = html + "\r\n" + text;
                    }
                    else if (num2 > 0)
                    {
                        string text2 = text.Substring(0, num2);
                        text = text.Substring(num2 + 1);
                        text2 = text2.Trim();
                        if (text2 == NameKey)
                        {
                            name = text;
                            continue;
                        }
                        if (text2 == HtmlKey)
                        {
                            html = text;
                            inHtml = true;
                            continue;
                        }
                        if (text2 == EntityIdKey)
                        {
                            entityId = text;
                            hasEntity = !string.IsNullOrEmpty(entityId);
                            continue;
                        }
                        if (text2 == LongitudeKey)
                        {
                            longitude = AppHelpers.ParseDoubleOrZero(text);
                            hasEntity = false;
                            continue;
                        }
                        if (text2 == LatitudeKey)
                        {
                            latitude = AppHelpers.ParseDoubleOrZero(text);
                            hasEntity = false;
                            continue;
                        }
                        if (text2 == FileKey)
                        {
                            fileName = text;
                        }
                    }
                }
                if (sectionStarted)
                {
                    PoiEntry item2;
                    if (inHtml)
                    {
                        item2 = (hasEntity ? new PoiEntry(name, html, entityId, true) : new PoiEntry(name, html, "", true));
                    }
                    else
                    {
                        item2 = (hasEntity ? new PoiEntry(fileName, entityId, name) : new PoiEntry(fileName, latitude, longitude, name));
                    }
                    if (item2.Latitude == 0.0 && item2.Longitude == 0.0)
                    {
                        item2.HasCoordinate = false;
                    }
                    else
                    {
                        item2.HasCoordinate = true;
                    }
                    formMain.GetPOIs().Add(item2);
                }
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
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
        string[] array2;
        try
        {
            if (formMain == null || !File.Exists(path))
            {
                return;
            }
            formMain.GetPOIs().Clear();
            formMain.SetProgressBar(Localizer2.GetLocalizedString("2876"), 100);
            string[] array = AppHelpers.ReadTextLines(path);
            int num = array.Length;
            formMain.SetProgressBar(Localizer2.GetLocalizedString("2876"), num);
            num /= 100;
            int num2 = 0;
            PoiEntry poi = null;
            for (int i = 3; i < array.Length; i++)
            {
                num2++;
                if (num2 > num)
                {
                    formMain.Step(i);
                    num2 = 0;
                }
                string text = array[i];
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }
                if (text == NameTag)
                {
                    poi = new PoiEntry();
                    i++;
                    text = array[i].Trim();
                    poi.Name = text;
                    if (!string.IsNullOrEmpty(text))
                    {
                        formMain.GetPOIs().Add(poi);
                    }
                }
                else if (text == DateTag)
                {
                    i++;
                    text = array[i].Trim();
                    double result = AppHelpers.ParseDoubleOrZero(text);
                    poi.DateReceived = DateTime.FromOADate(result);
                }
                else if (text == EntityIdTag)
                {
                    i++;
                    text = array[i].Trim();
                    poi.EntityID = text;
                }
                else if (text == EntityTypeTag)
                {
                    i++;
                    text = array[i];
                }
                else if (text == FilePathTag)
                {
                    i++;
                    poi.FilePath = array[i];
                    poi.Source = PoiEntry.PoiSource.File;
                    poi.UpdateMediaType();
                }
                else if (text == LatitudeTag)
                {
                    i++;
                    poi.Latitude = AppHelpers.ParseDoubleOrZero(array[i]);
                    poi.HasCoordinate = true;
                }
                else if (text == LongitudeTag)
                {
                    i++;
                    poi.Longitude = AppHelpers.ParseDoubleOrZero(array[i]);
                    poi.HasCoordinate = true;
                }
                else if (text == HtmlStartTag)
                {
                    poi.Source = PoiEntry.PoiSource.Html;
                    poi.MediaType = PoiEntry.MediaKind.Unknown;
                    i++;
                    poi.HTML = array[i];
                    i++;
                    for (text = array[i]; !(text == HtmlEndTag); text = array[i])
                    {
                        i++;
                        poi.HTML = poi.HTML + "\r\n" + text;
                    }
                }
                else if (text == TagsTag)
                {
                    i++;
                    text = array[i];
                    array2 = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < array2.Length; j++)
                    {
                        array2[j] = array2[j].Trim();
                        if (!poi.Tags.ContainsKey(array2[j]))
                        {
                            poi.Tags.Add(array2[j], j);
                        }
                    }
                }
                else
                {
                    if (text != CommentsStartTag)
                    {
                        continue;
                    }
                    i++;
                    poi.Comments = array[i];
                    i++;
                    for (text = array[i]; !(text == CommentsEndTag); text = array[i])
                    {
                        i++;
                        poi.Comments = poi.Comments + "\r\n" + text;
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
        StreamWriter streamWriter = null;
        try
        {
            FormMain formMain = AppContext.MainForm;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            streamWriter = new StreamWriter(fileStream, AppHelpers.DefaultEncoding());
            DateTime now = DateTime.Now;
            streamWriter.WriteLine(VersionLine);
            streamWriter.WriteLine("* PCSWMM generated Point of Interest file (please do not edit)");
            streamWriter.WriteLine("* Updated by PCSWMM on " + now);
            streamWriter.WriteLine();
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
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine(NameTag);
                stringBuilder.AppendLine(poi.Name);
                if (!string.IsNullOrEmpty(poi.EntityID))
                {
                    stringBuilder.AppendLine(EntityIdTag);
                    stringBuilder.AppendLine(poi.EntityID);
                }
                stringBuilder.AppendLine(DateTag);
                stringBuilder.AppendLine(poi.DateReceived.ToOADate().ToString());
                if (!string.IsNullOrEmpty(poi.FilePath))
                {
                    string text = poi.FilePath;
                    if (relocateFiles && poi.IsLocalFile())
                    {
                        if (alternateFiles != null && alternateFiles.ContainsKey(text))
                        {
                            text = alternateFolder + Path.GetFileName(text);
                        }
                        else
                        {
                            text = targetFolder + Path.GetFileName(text);
                        }
                    }
                    stringBuilder.AppendLine(FilePathTag);
                    stringBuilder.AppendLine(text);
                }
                if (poi.Latitude != 0.0)
                {
                    stringBuilder.AppendLine(LatitudeTag);
                    stringBuilder.AppendLine(poi.Latitude.ToString());
                }
                if (poi.Longitude != 0.0)
                {
                    stringBuilder.AppendLine(LongitudeTag);
                    stringBuilder.AppendLine(poi.Longitude.ToString());
                }
                if (!string.IsNullOrEmpty(poi.HTML))
                {
                    stringBuilder.AppendLine(HtmlStartTag);
                    stringBuilder.AppendLine(poi.HTML);
                    stringBuilder.AppendLine(HtmlEndTag);
                }
                if (poi.Tags != null && poi.Tags.Count > 0)
                {
                    stringBuilder.AppendLine(TagsTag);
                    stringBuilder.AppendLine(poi.GetTagsText());
                }
                if (!string.IsNullOrEmpty(poi.Comments))
                {
                    stringBuilder.AppendLine(CommentsStartTag);
                    stringBuilder.AppendLine(poi.Comments);
                    stringBuilder.AppendLine(CommentsEndTag);
                }
                streamWriter.WriteLine(stringBuilder.ToString());
            }
        }
        finally
        {
            if (streamWriter != null)
            {
                streamWriter.Close();
                streamWriter = null;
            }
            else if (fileStream != null)
            {
                fileStream.Close();
            }
        }
    }
}
