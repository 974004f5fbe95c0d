using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using FunctionType = PCSWMM.FunctionType;

/// <summary>
/// Holds mutable export state between calls, so each export path resets the fields it depends on
/// (kmlSettings at entry, viewerParams and shapeStyles per layer, labelParser per layer) before
/// writing.
/// </summary>
public class KmlExporter
{
  /// <summary>
  /// KML element names; the write calls below spell these same names as string literals, so
  /// changing a constant here does not change the output.
  /// </summary>
  private const string KmlTag = "kml";
  private const string DocumentTag = "Document";
  private const string PlacemarkTag = "Placemark";
  private const string NameTag = "name";
  private const string DescriptionTag = "description";
  private const string FolderTag = "Folder";
  private const string TimeSpanTag = "TimeSpan";
  private const string BeginTag = "begin";
  private const string EndTag = "end";
  private const string NetworkLinkTag = "NetworkLink";
  private const string LinkTag = "Link";
  private const string FlyToViewTag = "flyToView";
  private const string StyleTag = "Style";
  private const string LineStyleTag = "LineStyle";
  private const string ColorTag = "color";
  private const string WidthTag = "width";
  private const string PolyStyleTag = "PolyStyle";
  private const string IconStyleTag = "IconStyle";
  private const string ScaleTag = "scale";
  private const string IconTag = "Icon";
  private const string HrefTag = "href";
  private const string LabelStyleTag = "LabelStyle";
  private const string BalloonStyleTag = "BalloonStyle";
  private const string BgColorTag = "bgColor";
  private const string ListStyleTag = "ListStyle";
  private const string ListItemTypeTag = "listItemType";
  private const string MultiGeometryTag = "MultiGeometry";
  private const string PolygonTag = "Polygon";
  private const string ExtrudeTag = "extrude";
  private const string TessellateTag = "tessellate";
  private const string AltitudeModeTag = "altitudeMode";
  private const string OuterBoundaryTag = "outerBoundaryIs";
  private const string InnerBoundaryTag = "innerBoundaryIs";
  private const string LinearRingTag = "LinearRing";
  private const string CoordinatesTag = "coordinates";
  private const string LineStringTag = "LineString";
  private const string StyleUrlTag = "styleUrl";
  private const string PointTag = "Point";
  private const string GroundOverlayTag = "GroundOverlay";
  /// <summary>
  /// OpenKmlWriter writes the root element with this same URI given as a literal.
  /// </summary>
  private const string KmlNamespace = "http://www.opengis.net/kml/2.2";
  /// <summary>
  /// Prefix of every style id written for animation; the "#ani_" styleUrl strings in the frame
  /// writers must match the ids written by the animation style writers.
  /// </summary>
  private const string AnimationStylePrefix = "ani_";
  /// <summary>
  /// Icon scale written as the literal "3" for highlighted markers in WritePointShape,
  /// WriteNodeFrame and WriteFvaMarker.
  /// </summary>
  private const string HighlightIconScale = "3";
  /// <summary>
  /// Per-layer-type animation exports, indexed by GetLayerNameIndex or layerTypeIndex; slot 0 is
  /// written as subcatchment areas when the SWMM engine is active. The array has 10 slots, so any
  /// index of 10 or more would throw.
  /// </summary>
  private KmlExporter.ExportLayer[] layerExports;
  /// <summary>
  /// Built by PrepareTransectExports when ModelBridge.bool_2 is set; supplies opacity and area
  /// styling for the flood profile frames.
  /// </summary>
  private KmlExporter.ExportLayer hglExport;
  /// <summary>
  /// Built by PrepareTransectExports when DifferenceStyle is enabled; its marker params and opacity
  /// style the FVA frames.
  /// </summary>
  private KmlExporter.ExportLayer fvaExport;
  /// <summary>
  /// Built by PrepareCellsExport; holds one item per 2D cell whose JunName field matches a
  /// time-series location.
  /// </summary>
  private KmlExporter.ExportLayer cellsExport;
  /// <summary>
  /// Built by PrepareArmExport only when runoff settings are enabled and a matching function
  /// exists; stays null otherwise.
  /// </summary>
  private KmlExporter.ExportLayer armExport;
  /// <summary>
  /// Result file chosen in BuildAnimation; its TimeArray defines the frame times and its Fns list
  /// supplies the functions searched by TryFindFunction.
  /// </summary>
  private FileType outputFile;
  /// <summary>
  /// Created by CreateRadarExport; its Render params drive GetRadarColor and its Opacity is the
  /// alpha for radar fills and balloons.
  /// </summary>
  private KmlExporter.ExportLayer radarExport;
  /// <summary>
  /// Params of the same-named layer in the main viewer, set by CaptureShapeStyles and reset to null
  /// at the start of WriteLayer; the layer writers prefer it over the exported layer's own params.
  /// </summary>
  private TGIS_ParamsSectionVector viewerParams;
  /// <summary>
  /// Layer transparency as a percentage; writers turn it into a 0-255 alpha with transparency * 255
  /// / 100 in integer arithmetic.
  /// </summary>
  private int transparency;
  /// <summary>
  /// Style of each shape keyed by shape Uid, filled by OnPaintShape or TryCaptureGridStyles and
  /// cleared at the start of each layer.
  /// </summary>
  private Dictionary<long, KmlExporter.ShapeStyle> shapeStyles;
  /// <summary>
  /// Set during radar and animation exports so per-layer progress bars stay hidden while an outer
  /// progress display runs.
  /// </summary>
  private bool suppressProgress;
  private FormMain formMain;
  /// <summary>
  /// Both exports set this to false, and the layer writers show their own progress bar only when it
  /// is true and the layer has more than 100 shapes.
  /// </summary>
  private bool showLayerProgress;
  /// <summary>
  /// Chooses radar fill colors: true reads the COLORINDEX field into RadarDataManager.LabelColors,
  /// false interpolates with GetRadarColor from the Rainfall field.
  /// </summary>
  private bool useColorIndex;
  /// <summary>
  /// Compiled label expression for the current layer; when null or failing, WriteShapeName falls
  /// back to the shape Uid.
  /// </summary>
  private FunctionParser labelParser;
  /// <summary>
  /// Path of the file most recently opened by OpenKmlWriter, read later by CompressToKmz,
  /// AddImagesToPackage and ExportAnimation.
  /// </summary>
  private string currentFileName;
  /// <summary>
  /// Viewer coordinate system when it is projected; every coordinate written is first converted to
  /// geographic through it when isProjected is true.
  /// </summary>
  private TGIS_CSProjectedCoordinateSystem projectedCs;
  /// <summary>
  /// Determined once in the constructor, so a coordinate system change made to the viewer later is
  /// not seen by this instance.
  /// </summary>
  private bool isProjected;
  private KmlSettings kmlSettings;
  private const string DocFileName = "doc.kml";
  private const string UtcTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
  /// <summary>
  /// System temporary folder where the frame files and the renamed main animation document are
  /// written before packaging.
  /// </summary>
  private string tempFolder;
  /// <summary>
  /// Path of the main animation document, remembered because frame writers opened later overwrite
  /// currentFileName.
  /// </summary>
  private string animationFileName;
  /// <summary>
  /// Files to package for an animation; entry 0 starts as the placeholder "doc.kml" and
  /// PackageAnimation replaces it with the real temporary path.
  /// </summary>
  private List<string> animationFiles;
  /// <summary>
  /// Writer of the main document, left open by ExportVisibleLayers so BuildAnimation can append
  /// styles and NetworkLinks to it.
  /// </summary>
  private XmlWriter animationWriter;
  private List<KMLOptions.KmlOptionSet> animationOptions;
  /// <summary>
  /// Function looked up in BuildAnimation whose per-location values at each frame fill
  /// TransectManager.elevationByName for the flood and FVA frames.
  /// </summary>
  private FunctionType hglFunction;
  /// <summary>
  /// Minutes between the first two result times, used as the duration of every NetworkLink
  /// TimeSpan.
  /// </summary>
  private double timeStepMinutes;

  static KmlExporter() => KmlExporter.InitializeStatics();

  public static void InitializeStatics()
  {
  }

  /// <summary>
  /// The array size fixes the maximum layer type index at 9, and the projection lookup reads the
  /// main viewer's CS, so the form's viewer must exist before construction.
  /// </summary>
  public KmlExporter(FormMain mainForm)
  {
    this.formMain = mainForm;
    this.shapeStyles = new Dictionary<long, KmlExporter.ShapeStyle>();
    this.layerExports = new KmlExporter.ExportLayer[10];
    this.isProjected = this.TryGetProjectedCs(out this.projectedCs);
  }

  /// <summary>
  /// Writes one vector layer into the open writer inside a Folder the caller opened. Inactive
  /// layers return true with nothing written, unsupported shape types show a message and return
  /// false, and exceptions are appended to log when one is given or shown in a dialog otherwise,
  /// also returning false.
  /// </summary>
  private bool WriteLayer(
    TGIS_LayerVector layer,
    XmlWriter writer,
    KMLOptions.KmlOptionSet options,
    StringBuilder log)
  {
    bool result = false;
    try
    {
      // Clears the previous layer's viewer params so that a layer absent from the main viewer
      // falls back to its own Params.
      this.viewerParams = (TGIS_ParamsSectionVector) null;
      if (!layer.Active)
        return true;
      // Must run before the writers because it sets transparency, viewerParams and shapeStyles,
      // which they all read.
      this.CaptureShapeStyles(layer);
      // Runs before writing so BuildMarkerOutline sees the latitude-corrected degree ratio.
      this.AdjustDegreeRatio(layer.Extent);
      switch (layer.DefaultShapeType)
      {
        case TGIS_ShapeType.Point:
        case TGIS_ShapeType.MultiPoint:
          result = this.WritePointLayer(layer, writer, options);
          break;
        case TGIS_ShapeType.Polygon:
          result = this.WriteAreaLayer(layer, writer, options);
          break;
        case TGIS_ShapeType.Arc:
          result = this.WriteLineLayer(layer, writer, options);
          break;
        default:
          // Layers of the fourth kind under the SWMM engine can hold mixed shape types;
          // WritePointLayer sends their polygons to WriteAreaShape and everything else to
          // WritePointShape.
          if (this.formMain.IsSwmmEngine() && this.formMain.IsKindFourLayer(layer.Name))
          {
            result = this.WritePointLayer(layer, writer, options);
            break;
          }
          FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2120") + layer.DefaultShapeType.ToString(), MessageBoxIcon.Hand);
          break;
      }
    }
    catch (Exception ex)
    {
      // The log string builder is used in batch report runs; without it the error is reported to
      // the user.
      if (log != null)
        log.AppendLine(ex.Message + "\r\n" + ex.StackTrace);
      else
        AppHelpers.ShowErrorDialog(ex, null);
    }
    return result;
  }

  /// <summary>
  /// Exports every active vector layer of the given viewer. In single-file mode all layers go as
  /// Folders into one document at fileName; in custom mode each layer gets its own KMZ beside its
  /// source path. Layers flagged for animation are collected and handed to ExportAnimation after
  /// the loop. The main viewer's visible extent is swapped for the export extent and restored in
  /// finally. Returns true when the loop completes, false when a layer fails or an exception is
  /// caught.
  /// </summary>
  internal bool ExportVisibleLayers(
    ReportItem reportItem,
    string fileName,
    TGIS_ViewerWnd viewer,
    StringBuilder log)
  {
    bool result = false;
    TGIS_Extent visibleExtent = this.formMain.tgis_ViewerWnd_0.VisibleExtent;
    try
    {
      AppHelpers.ShowWaitCursor();
      // A report item's own time-series configuration takes precedence over the form's current KML
      // settings.
      this.kmlSettings = reportItem?.TimeseriesConfig ?? this.formMain.GetKmlSettings();
      // Interactive calls pass no log and are forced into single-file mode whatever the stored
      // settings say.
      if (log == null)
        this.kmlSettings.IsCustom = false;
      // Changes what the main viewer paints, which matters because CaptureShapeStyles records
      // styles from the shapes that get painted.
      this.formMain.tgis_ViewerWnd_0.VisibleExtent = KMLOptions.GetExportExtent(this.kmlSettings);
      XmlWriter xmlWriter = (XmlWriter) null;
      // In custom mode no writer exists yet; one is opened per layer below and, for animation,
      // once more after the loop.
      if (!this.kmlSettings.IsCustom)
        this.OpenKmlWriter(fileName, out xmlWriter);
      this.showLayerProgress = false;
      // The bar's maximum counts every viewer item, but Step is called only for non-pixel items
      // that reach the end of the loop body.
      this.formMain.SetProgressBar(Localizer2.GetLocalizedString("2126"), viewer.Items.Count);
      List<KMLOptions.KmlOptionSet> animatedOptions = new List<KMLOptions.KmlOptionSet>();
      for (int index = 0; index < viewer.Items.Count; ++index)
      {
        // Pixel (raster) layers are skipped and do not advance the progress bar.
        if (!(viewer.Items.get_Items(index) is TGIS_LayerPixel))
        {
          if (viewer.Items.get_Items(index) is TGIS_LayerVector layer)
          {
            KMLOptions.KmlOptionSet options;
            // TryGetValue leaves options null when the layer has no stored entry, so defaults are
            // built from the layer itself.
            this.kmlSettings.LayerOptions.TryGetValue(layer.Name, out options);
            if (options == null)
              options = new KMLOptions.KmlOptionSet(layer);
            if (options.exportLayer)
            {
              options.BindLayer(layer);
              // Threshold mode needs no value range; otherwise the range for ScaleExtrusion is
              // computed here, and this may switch extrusion off.
              if (!options.useThreshold)
                this.ComputeExtrusionRange(layer, options);
              // Layers with bool_3 and exportLabels set are deferred to the animation pass;
              // continue also skips the progress step for this item.
              if (options.bool_3 && options.exportLabels)
              {
                animatedOptions.Add(options);
                continue;
              }
              if (this.kmlSettings.IsCustom)
              {
                // Example: a layer whose path is roads.shp is written to roads.shp.kmz, unless a
                // report item redirects the path.
                string kmzPath = layer.Path + ".kmz";
                if (log != null && reportItem != null)
                  kmzPath = reportItem.GetOutputPath(kmzPath);
                this.OpenKmlWriter(kmzPath, out xmlWriter);
              }
              xmlWriter.WriteStartElement("Folder");
              xmlWriter.WriteStartElement("name");
              xmlWriter.WriteString(layer.Name);
              xmlWriter.WriteEndElement();
              // A failed layer ends the whole export with false; the finally block still restores
              // the cursor and the viewer extent.
              if (!this.WriteLayer(layer, xmlWriter, options, log))
                return false;
              xmlWriter.WriteEndElement();
              if (this.kmlSettings.IsCustom)
              {
                // Closing flushes the file first, then CompressToKmz repackages the file named by
                // currentFileName, which OpenKmlWriter just set.
                this.CloseKmlWriter(xmlWriter);
                this.CompressToKmz(this.currentFileName, log);
              }
            }
          }
          this.formMain.Step(index + 1);
        }
      }
      this.formMain.CloseBar();
      // In single-file mode the shared writer still needs closing, unless the animation pass takes
      // ownership of it below.
      bool closeWriter = !this.kmlSettings.IsCustom;
      if (animatedOptions.Count > 0)
      {
        // Custom mode puts the animation into its own file named from gclass1_0.string_124 plus "
        // Animation.kmz" inside the folder in gclass1_0.string_104.
        if (this.kmlSettings.IsCustom)
        {
          string folder = this.formMain.gclass1_0.string_104;
          if (!folder.EndsWith("\\"))
            folder += "\\";
          string animationPath = folder + this.formMain.gclass1_0.string_124 + " Animation.kmz";
          if (log != null && reportItem != null)
            animationPath = reportItem.GetOutputPath(animationPath);
          this.OpenKmlWriter(animationPath, out xmlWriter);
        }
        // ExportAnimation returns true only when it wrote at least one frame, and in that case it
        // has already closed and packaged the writer.
        if (this.ExportAnimation(xmlWriter, animatedOptions))
          closeWriter = false;
      }
      // Reached in single-file mode without a completed animation, and in custom mode when an
      // animation writer was opened but produced no frames.
      if (closeWriter)
      {
        this.CloseKmlWriter(xmlWriter);
        this.CompressToKmz(this.currentFileName, log);
      }
      return true;
    }
    catch (Exception ex)
    {
      if (log != null)
        log.AppendLine(ex.Message + "\r\n" + ex.StackTrace);
      else
        AppHelpers.ShowErrorDialog(ex, null);
    }
    finally
    {
      // Runs on every exit path, including the early return after a failed layer.
      AppHelpers.ResetCursor();
      this.formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
    }
    return result;
  }

  /// <summary>
  /// Creates the file at fileName (or truncates an existing one) and writes the kml root, an open
  /// Document named after the file, an open flag of 1 and an optional LookAt. The kml and Document
  /// elements stay open for CloseKmlWriter. Because CloseOutput is true, closing the writer also
  /// releases the file, which CompressToKmz needs before it can move it.
  /// </summary>
  private void OpenKmlWriter(string fileName, out XmlWriter writer)
  {
    XmlWriterSettings settings = new XmlWriterSettings();
    settings.CloseOutput = true;
    settings.Indent = true;
    // Recorded before the file is created so that the follow-up CompressToKmz or
    // AddImagesToPackage call works on this path.
    this.currentFileName = fileName;
    writer = XmlWriter.Create(fileName, settings);
    writer.WriteStartDocument();
    writer.WriteStartElement("kml", "http://www.opengis.net/kml/2.2");
    writer.WriteStartElement("Document");
    writer.WriteStartElement("name");
    writer.WriteString(Path.GetFileName(fileName));
    writer.WriteEndElement();
    writer.WriteStartElement("open");
    writer.WriteString("1");
    writer.WriteEndElement();
    // Reads kmlSettings, so the settings must be assigned before any writer is opened.
    this.WriteLookAt(writer);
  }

  /// <summary>
  /// Ends the Document and kml elements opened by OpenKmlWriter and then ends the document, which
  /// closes any element still open. A null writer is ignored, which covers paths where no writer
  /// was opened.
  /// </summary>
  private void CloseKmlWriter(XmlWriter writer)
  {
    if (writer == null)
      return;
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndDocument();
    writer.Flush();
    writer.Close();
  }

  /// <summary>
  /// Writes the layer-level Style, whose id is the layer name and which every Placemark references
  /// as "#" plus that name, then one Placemark per shape that is neither hidden on the shape nor
  /// listed in the hidden-shape map. Radar layers are written with reversed ring order.
  /// </summary>
  private bool WriteAreaLayer(
    TGIS_LayerVector layer,
    XmlWriter writer,
    KMLOptions.KmlOptionSet options)
  {
    // Radar polygons have their vertices written last to first; every other layer keeps the source
    // order.
    bool reversePoints = this.formMain.radarDataManager.IsRadarLayer(layer);
    TGIS_ParamsSectionVector paramsSectionVector;
    if (this.viewerParams == null)
      paramsSectionVector = layer.Params;
    else
      paramsSectionVector = this.viewerParams;
    // Example: transparency 70 gives 70 * 255 / 100 = 178 in integer arithmetic, written as b2 in
    // hex.
    int opacity = this.transparency * (int) byte.MaxValue / 100;
    options?.LoadStoredSettings(layer);
    writer.WriteStartElement("Style");
    // The id must stay equal to the layer name, because every shape's styleUrl is built from its
    // layer's name.
    writer.WriteAttributeString((string) null, "id", (string) null, layer.Name);
    writer.WriteStartElement("IconStyle");
    // Scale 0 hides the default placemark icon, so only the polygon geometry is visible.
    writer.WriteStartElement("scale");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteEndElement();
    this.WriteLabelStyle(writer, options);
    writer.WriteStartElement("BalloonStyle");
    writer.WriteStartElement("bgColor");
    // The balloon background follows the UI palette's control color, with the layer's alpha.
    string kmlColor = this.FormatKmlColor(ConversionExtensions.ToTatukColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control), opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LineStyle");
    double width = this.ToKmlWidth(((TGIS_ParamsFeature) paramsSectionVector.Area).OutlineWidth);
    // Outline color is written only for a positive width; a width of 0 is still written so the
    // outline has no thickness.
    if (width > 0.0)
    {
      writer.WriteStartElement("color");
      writer.WriteString(this.FormatKmlColor(((TGIS_ParamsFeature) paramsSectionVector.Area).OutlineColor, opacity));
      writer.WriteEndElement();
    }
    writer.WriteStartElement("width");
    writer.WriteString(width.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
    // Progress is shown only for layers of more than 100 shapes; the step becomes count / 100, so
    // 2500 shapes give 25, and Step fires after every 26th written shape because the counter must
    // exceed the step.
    List<long> shapeUidList = AppHelpers.GetAllShapeIds(layer);
    bool showProgress = false;
    int progressStep = shapeUidList.Count;
    if (progressStep > 100)
      showProgress = true;
    if (this.suppressProgress || !this.showLayerProgress)
      showProgress = false;
    if (showProgress)
    {
      this.formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2127"), (object) layer.Name), progressStep);
      progressStep /= 100;
    }
    // Prepared per layer, because every Placemark name below is produced by evaluating this parser
    // against its shape.
    this.PrepareLabelParser(layer);
    // Shapes listed in this map, keyed by Uid, are left out just like shapes with IsHidden set.
    Dictionary<long, int> hiddenShapes = AppHelpers.GetHiddenShapeLayerMap(layer);
    int counter = 0;
    for (int index = 0; index < shapeUidList.Count; ++index)
    {
      TGIS_Shape mutableShape = layer.GetShape(shapeUidList[index]);
      // Each shape is made editable before its params and points are read.
      TGIS_Shape tgisShape = mutableShape.MakeEditable();
      if (!tgisShape.IsHidden && !hiddenShapes.ContainsKey(tgisShape.Uid))
      {
        this.WriteAreaShape(writer, tgisShape, opacity, options, reversePoints);
        if (showProgress)
        {
          ++counter;
          if (counter > progressStep)
          {
            counter = 0;
            this.formMain.Step(index);
          }
        }
      }
    }
    if (showProgress)
      this.formMain.CloseBar();
    return true;
  }

  /// <summary>
  /// Chooses the label expression for Placemark names: first the layer's own label setting, then
  /// [Name] for layers the form knows by name or layers that have a Name field, otherwise none. The
  /// fallback parser is not checked for errors here; WriteShapeName checks HasError after each
  /// evaluation and falls back to the Uid.
  /// </summary>
  private void PrepareLabelParser(TGIS_LayerVector layer)
  {
    this.labelParser = this.CreateLabelParser(layer);
    if (this.labelParser != null)
      return;
    string labelExpression;
    // Known layer names get [Name] without checking that the field exists.
    if (this.formMain.IsKnownLayerName(layer.Name))
      labelExpression = string.Format("[{0}]", (object) "Name");
    else if (layer.FindFieldInternal("Name") >= 0)
      labelExpression = string.Format("[{0}]", (object) "Name");
    else
      labelExpression = (string) null;
    string expression = labelExpression;
    if (expression == null)
      return;
    this.labelParser = new FunctionParser();
    this.labelParser.ParseText(expression);
  }

  /// <summary>
  /// Turns the layer's label text into a parser expression: text starting with ":" uses the tag
  /// syntax, anything else the brace syntax. Returns null when the layer or text is missing, or
  /// when the converted expression fails to parse, so the caller's fallback applies.
  /// </summary>
  private FunctionParser CreateLabelParser(TGIS_LayerVector layer)
  {
    if (layer != null)
    {
      string labelText = layer.Params.Labels.Value;
      if (!string.IsNullOrEmpty(labelText))
      {
        string expression = !labelText.StartsWith(":") ? this.ConvertBraceLabel(labelText) : this.ConvertTagLabel(labelText);
        FunctionParser parser = new FunctionParser();
        parser.ParseText(expression);
        return !parser.HasError() ? parser : (FunctionParser) null;
      }
    }
    return (FunctionParser) null;
  }

  /// <summary>
  /// Converts tag-style label text into a concatenation expression: literal text becomes quoted
  /// strings and each &lt;:Field&gt; becomes [Field]. Example: ":&lt;:Name&gt; m" loses its colon,
  /// the tag at position 0 adds "[", the field up to '&gt;' adds "Name]", and the tail " m" is
  /// appended quoted, giving [Name]+" m". Text with no tags is returned without its colon and
  /// without quotes.
  /// </summary>
  private string ConvertTagLabel(string label)
  {
    StringBuilder stringBuilder = new StringBuilder();
    // Drops the leading colon that selected this syntax.
    label = label.Substring(1);
    string tagStart = "<:";
    int position = label.IndexOf(tagStart);
    while (position >= 0)
    {
      if (position > 0)
      {
        string literal = label.Substring(0, position);
        stringBuilder.Append(string.Format("+\"{0}\"", (object) literal));
      }
      if (stringBuilder.Length == 0)
        stringBuilder.Append("[");
      else
        stringBuilder.Append("+[");
      // Skips the two characters of the tag opener so the search for '>' starts at the field name.
      label = label.Substring(position + 2);
      position = label.IndexOf('>');
      // A missing '>' or an empty field name ends the conversion, and the remaining text is
      // appended as a literal below.
      if (position > 0)
      {
        string field = label.Substring(0, position);
        stringBuilder.Append(field);
        stringBuilder.Append("]");
        label = label.Substring(position + 1);
        position = label.IndexOf(tagStart);
      }
      else
        break;
    }
    // Trailing text after the last tag is added as a quoted literal, or bare when nothing else was
    // written.
    if (!string.IsNullOrEmpty(label))
    {
      if (stringBuilder.Length == 0)
        stringBuilder.Append(label);
      else
        stringBuilder.Append(string.Format("+\"{0}\"", (object) label));
    }
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Converts brace-style label text into a concatenation expression. Text without '{' becomes one
  /// quoted literal, so Pipe gives "Pipe". Example: "{Name} ft" has '{' at 0, so no literal is
  /// written, "[" starts the field, "Name]" closes it at the '}', and " ft" is appended quoted,
  /// giving [Name]+" ft".
  /// </summary>
  private string ConvertBraceLabel(string label)
  {
    int position = label.IndexOf('{');
    if (position < 0)
      return string.Format("\"{0}\"", (object) label);
    StringBuilder stringBuilder = new StringBuilder();
    string rest = label;
    while (position >= 0)
    {
      if (position > 0)
      {
        label = rest.Substring(0, position);
        stringBuilder.Append(string.Format("+\"{0}\"", (object) label));
      }
      if (stringBuilder.Length == 0)
        stringBuilder.Append("[");
      else
        stringBuilder.Append("+[");
      // Steps past the '{' so the field name starts the remaining text.
      rest = rest.Substring(position + 1);
      position = rest.IndexOf('}');
      // A missing '}' or an empty field ends the loop, and the rest is appended as a literal.
      if (position > 0)
      {
        label = rest.Substring(0, position);
        stringBuilder.Append(label);
        stringBuilder.Append("]");
        rest = rest.Substring(position + 1);
        position = rest.IndexOf('{');
      }
      else
        break;
    }
    if (!string.IsNullOrEmpty(rest))
      stringBuilder.Append(string.Format("+\"{0}\"", (object) rest));
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Writes one polygon shape as a Placemark: name, optional description, a styleUrl to the layer
  /// style, an inline Style overriding outline and fill, then a MultiGeometry holding an optional
  /// centroid Point and one Polygon per outer ring with the holes that follow it. The options
  /// argument must not be null, since its extrusion settings are read without a check.
  /// </summary>
  private void WriteAreaShape(
    XmlWriter writer,
    TGIS_Shape shape,
    int opacity,
    KMLOptions.KmlOptionSet options,
    bool reversePoints)
  {
    int numParts = shape.GetNumParts();
    writer.WriteStartElement("Placemark");
    this.WriteShapeName(writer, shape);
    if (options != null && options.exportLegend)
    {
      writer.WriteStartElement("description");
      writer.WriteCData(options.GetInfoBuilder().BuildDescriptionHtml(shape, this.kmlSettings));
      writer.WriteEndElement();
    }
    writer.WriteStartElement("styleUrl");
    writer.WriteString("#" + ((TGIS_Layer) shape.Layer).Name);
    writer.WriteEndElement();
    KmlExporter.ShapeStyle style;
    // A style captured while painting takes precedence over the shape's own params for width, fill
    // color and pattern; the outline color always comes from the shape params.
    if (this.shapeStyles.ContainsKey(shape.Uid))
      this.shapeStyles.TryGetValue(shape.Uid, out style);
    else
      style = (KmlExporter.ShapeStyle) null;
    writer.WriteStartElement("Style");
    double width;
    if (style == null)
      width = this.ToKmlWidth(((TGIS_ParamsFeature) shape.Params.Area).OutlineWidth);
    else
      width = this.ToKmlWidth(style.OutlineWidth);
    if (width > 0.0)
    {
      writer.WriteStartElement("LineStyle");
      writer.WriteStartElement("color");
      // Outline alpha comes from the shape's layer transparency, not from the opacity argument
      // used for fill.
      writer.WriteString(this.FormatKmlColor(((TGIS_ParamsFeature) shape.Params.Area).OutlineColor, ((TGIS_Layer) shape.Layer).Transparency * (int) byte.MaxValue / 100));
      writer.WriteEndElement();
      writer.WriteStartElement("width");
      writer.WriteString(width.ToString());
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    writer.WriteStartElement("PolyStyle");
    writer.WriteStartElement("color");
    string fillColor;
    if (style != null)
      fillColor = this.FormatKmlColor(style.FillColor, opacity);
    else
      fillColor = this.FormatKmlColor(((TGIS_ParamsFeature) shape.Params.Area).Color, opacity);
    writer.WriteString(fillColor);
    writer.WriteEndElement();
    // Without a visible outline, the outline flag is switched off so no edge is drawn.
    if (width <= 0.0)
    {
      writer.WriteStartElement("outline");
      writer.WriteString("0");
      writer.WriteEndElement();
    }
    // A Clear brush pattern disables fill; without a captured style the pattern checked is the
    // layer's, not the shape's.
    if (style == null)
    {
      if (((TGIS_ParamsFeature) shape.Layer.Params.Area).Pattern == TGIS_BrushStyle.Clear)
      {
        writer.WriteStartElement("fill");
        writer.WriteString("0");
        writer.WriteEndElement();
      }
    }
    else if (style.Pattern == TGIS_BrushStyle.Clear)
    {
      writer.WriteStartElement("fill");
      writer.WriteString("0");
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
    double height = 0.0;
    int altitudeMode = 0;
    bool extrude = false;
    // Extrusion height: on a 2D cells layer with GetMeshBuilder().bool_4, MaxWSE values are
    // absolute heights and MaxDepth values are heights above ground, both unscaled. Other fields
    // use threshold mode, where with threshold 10, extrudeHeight 50 and minExtrude 5 a value of 12
    // gives 55 and 8 gives 5, or ScaleExtrusion.
    if (options.extrudeShapes && options.useFill)
    {
      // With extrusion on but no value field, height stays 0 and no altitude elements are written.
      if (!string.IsNullOrEmpty(options.valueField))
      {
        double value = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, options.valueField));
        if (this.formMain.GetMeshBuilder().bool_4 && AppHelpers.EqualsIgnoreCaseTrimmed(((TGIS_Layer) shape.Layer).Name, "2D cells") && AppHelpers.EqualsIgnoreCaseTrimmed(options.valueField, "MaxWSE"))
        {
          altitudeMode = 2;
          extrude = true;
          height = value;
        }
        else if (this.formMain.GetMeshBuilder().bool_4 && AppHelpers.EqualsIgnoreCaseTrimmed(((TGIS_Layer) shape.Layer).Name, "2D cells") && AppHelpers.EqualsIgnoreCaseTrimmed(options.valueField, "MaxDepth"))
        {
          altitudeMode = 1;
          extrude = true;
          height = value;
        }
        else
        {
          height = options.useThreshold ? (value >= options.threshold ? (double) options.extrudeHeight + options.minExtrude : options.minExtrude) : this.ScaleExtrusion(value, options);
          altitudeMode = 1;
          extrude = true;
        }
      }
    }
    else
    {
      // Without extrusion the fixed altitude, altitude mode and extend-to-ground settings from the
      // options apply.
      height = (double) options.altitudeValue;
      altitudeMode = options.altitudeMode;
      extrude = options.extendToGround;
    }
    writer.WriteStartElement("MultiGeometry");
    // The centroid Point gives the animated label a place to sit; it is written only when strictly
    // inside -180..180 longitude and -90..90 latitude, so coordinates that failed to convert are
    // dropped.
    if (options.exportAnimation)
    {
      TGIS_Point tgisPoint = shape.Centroid();
      if (this.isProjected)
        tgisPoint = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(tgisPoint);
      if (tgisPoint.X > -180.0 && tgisPoint.X < 180.0 && tgisPoint.Y > -90.0 && tgisPoint.Y < 90.0)
      {
        writer.WriteStartElement("Point");
        writer.WriteStartElement("coordinates");
        writer.WriteString(string.Format("\r\n              {0},{1},0", (object) tgisPoint.X, (object) tgisPoint.Y));
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }
    for (int index = 0; index < numParts; ++index)
    {
      writer.WriteStartElement("Polygon");
      // Altitude elements appear only for a positive height; at height 0 the polygon uses KML's
      // default placement.
      if (height > 0.0)
      {
        if (extrude)
        {
          writer.WriteStartElement("extrude");
          writer.WriteString("1");
          writer.WriteEndElement();
          writer.WriteStartElement("tessellate");
          writer.WriteString("1");
          writer.WriteEndElement();
        }
        writer.WriteStartElement("altitudeMode");
        // Altitude mode 0 maps to clampToGround, 1 to relativeToGround and any other value to
        // absolute.
        if (altitudeMode == 0)
          writer.WriteString("clampToGround");
        else if (altitudeMode == 1)
          writer.WriteString("relativeToGround");
        else
          writer.WriteString("absolute");
        writer.WriteEndElement();
      }
      List<TGIS_Point> pointList = this.GetPartPoints(shape, reversePoints, index);
      this.WriteOuterBoundary(writer, pointList, height);
      // Consecutive holes after an outer part (IsPartOutside is true for a hole) are written as
      // inner boundaries of the same Polygon.
      // The loop index is advanced here so those parts are not written again as polygons.
      while (index + 1 < numParts && ShapeExtensions.IsPartOutside(shape, index + 1))
      {
        ++index;
        List<TGIS_Point> innerPoints = this.GetPartPoints(shape, reversePoints, index);
        this.WriteInnerBoundary(writer, innerPoints, height);
      }
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Wraps a ring as an innerBoundaryIs (a hole) of the Polygon currently open.
  /// </summary>
  private void WriteInnerBoundary(XmlWriter writer, List<TGIS_Point> points, double height)
  {
    writer.WriteStartElement("innerBoundaryIs");
    this.WriteLinearRing(writer, points, height);
    writer.WriteEndElement();
  }

  /// <summary>
  /// Returns one part's vertices, last to first when reverse is set, each converted to geographic
  /// coordinates when the viewer is projected.
  /// </summary>
  private List<TGIS_Point> GetPartPoints(TGIS_Shape shape, bool reverse, int part)
  {
    List<TGIS_Point> tgisPointList = new List<TGIS_Point>();
    int partSize = shape.GetPartSize(part);
    if (reverse)
    {
      for (int index = partSize - 1; index >= 0; --index)
      {
        TGIS_Point point = shape.GetPoint(part, index);
        if (this.isProjected)
          point = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(point);
        tgisPointList.Add(point);
      }
    }
    else
    {
      for (int index = 0; index < partSize; ++index)
      {
        TGIS_Point point = shape.GetPoint(part, index);
        if (this.isProjected)
          point = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(point);
        tgisPointList.Add(point);
      }
    }
    return tgisPointList;
  }

  /// <summary>
  /// Writes a line layer the same way as WriteAreaLayer: a layer Style (hidden icon, label style,
  /// balloon color, line width from viewer or layer params) followed by one Placemark per visible
  /// shape. Line color is not written here; each Placemark's own style sets it.
  /// </summary>
  private bool WriteLineLayer(
    TGIS_LayerVector layer,
    XmlWriter writer,
    KMLOptions.KmlOptionSet options)
  {
    TGIS_ParamsSectionVector paramsSectionVector;
    if (this.viewerParams == null)
      paramsSectionVector = layer.Params;
    else
      paramsSectionVector = this.viewerParams;
    int opacity = this.transparency * (int) byte.MaxValue / 100;
    options?.LoadStoredSettings(layer);
    writer.WriteStartElement("Style");
    writer.WriteAttributeString((string) null, "id", (string) null, layer.Name);
    writer.WriteStartElement("IconStyle");
    writer.WriteStartElement("scale");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteEndElement();
    this.WriteLabelStyle(writer, options);
    writer.WriteStartElement("BalloonStyle");
    writer.WriteStartElement("bgColor");
    string kmlColor = this.FormatKmlColor(ConversionExtensions.ToTatukColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control), opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LineStyle");
    writer.WriteStartElement("width");
    // The layer-level width comes from the line params; a shape with a captured style writes its
    // own width as well.
    double width = this.ToKmlWidth(paramsSectionVector.Line.Width);
    writer.WriteString(width.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
    List<long> shapeUidList = AppHelpers.GetAllShapeIds(layer);
    bool showProgress = false;
    int progressStep = shapeUidList.Count;
    if (progressStep > 100)
      showProgress = true;
    if (this.suppressProgress || !this.showLayerProgress)
      showProgress = false;
    if (showProgress)
    {
      this.formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2127"), (object) layer.Name), progressStep);
      progressStep /= 100;
    }
    this.PrepareLabelParser(layer);
    Dictionary<long, int> hiddenShapes = AppHelpers.GetHiddenShapeLayerMap(layer);
    int counter = 0;
    for (int index = 0; index < shapeUidList.Count; ++index)
    {
      TGIS_Shape mutableShape = layer.GetShape(shapeUidList[index]);
      TGIS_Shape tgisShape = mutableShape.MakeEditable();
      if (!tgisShape.IsHidden && !hiddenShapes.ContainsKey(tgisShape.Uid))
      {
        this.WriteLineShape(writer, tgisShape, opacity, options);
        if (showProgress)
        {
          ++counter;
          if (counter > progressStep)
          {
            counter = 0;
            this.formMain.Step(index);
          }
        }
      }
    }
    if (showProgress)
      this.formMain.CloseBar();
    return true;
  }

  /// <summary>
  /// Writes one line shape as a Placemark with an inline LineStyle and a MultiGeometry of one
  /// LineString per part. The color comes from the captured style (for arcs OnPaintShape stores the
  /// line color in FillColor) together with its width, or else from the shape's line params with
  /// the layer width. Every vertex gets the same height as its third coordinate.
  /// </summary>
  private void WriteLineShape(
    XmlWriter writer,
    TGIS_Shape shape,
    int opacity,
    KMLOptions.KmlOptionSet options)
  {
    int numParts = shape.GetNumParts();
    writer.WriteStartElement("Placemark");
    this.WriteShapeName(writer, shape);
    if (options != null && options.exportLegend)
    {
      writer.WriteStartElement("description");
      writer.WriteCData(options.GetInfoBuilder().BuildDescriptionHtml(shape, this.kmlSettings));
      writer.WriteEndElement();
    }
    writer.WriteStartElement("styleUrl");
    writer.WriteString("#" + ((TGIS_Layer) shape.Layer).Name);
    writer.WriteEndElement();
    writer.WriteStartElement("Style");
    writer.WriteStartElement("LineStyle");
    writer.WriteStartElement("color");
    string color;
    if (this.shapeStyles.ContainsKey(shape.Uid))
    {
      KmlExporter.ShapeStyle style;
      this.shapeStyles.TryGetValue(shape.Uid, out style);
      color = this.FormatKmlColor(style.FillColor, opacity);
      writer.WriteString(color);
      writer.WriteEndElement();
      double width = this.ToKmlWidth(style.OutlineWidth);
      writer.WriteStartElement("width");
      writer.WriteString(width.ToString());
      writer.WriteEndElement();
    }
    else
    {
      color = this.FormatKmlColor(((TGIS_ParamsFeature) shape.Params.Line).Color, opacity);
      writer.WriteString(color);
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("MultiGeometry");
    // The optional centroid Point is written before the LineStrings, inside the same
    // MultiGeometry.
    if (options.exportAnimation)
    {
      TGIS_Point tgisPoint = shape.Centroid();
      if (this.isProjected)
        tgisPoint = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(tgisPoint);
      if (tgisPoint.X > -180.0 && tgisPoint.X < 180.0 && tgisPoint.Y > -90.0 && tgisPoint.Y < 90.0)
      {
        writer.WriteStartElement("Point");
        writer.WriteStartElement("coordinates");
        writer.WriteString(string.Format("\r\n              {0},{1},0", (object) tgisPoint.X, (object) tgisPoint.Y));
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }
    double height = 0.0;
    int altitudeMode;
    bool extrude;
    // In extrusion mode the altitude mode is relativeToGround and extrude is set even when no
    // value field exists, but the altitude elements below still need a positive height.
    if (options.extrudeShapes && options.useFill)
    {
      if (!string.IsNullOrEmpty(options.valueField))
      {
        double value = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, options.valueField));
        height = !options.useThreshold ? this.ScaleExtrusion(value, options) : (value >= options.threshold ? (double) options.extrudeHeight + options.minExtrude : options.minExtrude);
      }
      altitudeMode = 1;
      extrude = true;
    }
    else
    {
      height = (double) options.altitudeValue;
      altitudeMode = options.altitudeMode;
      extrude = options.extendToGround;
    }
    for (int index = 0; index < numParts; ++index)
    {
      writer.WriteStartElement("LineString");
      if (height > 0.0)
      {
        if (extrude)
        {
          writer.WriteStartElement("extrude");
          writer.WriteString("1");
          writer.WriteEndElement();
        }
        writer.WriteStartElement("altitudeMode");
        if (altitudeMode == 0)
          writer.WriteString("clampToGround");
        else if (altitudeMode == 1)
          writer.WriteString("relativeToGround");
        else
          writer.WriteString("absolute");
        writer.WriteEndElement();
      }
      writer.WriteStartElement("coordinates");
      StringBuilder coordinates = new StringBuilder();
      coordinates.AppendLine();
      int partSize = shape.GetPartSize(index);
      for (int pointIndex = 0; pointIndex < partSize; ++pointIndex)
      {
        TGIS_Point point = shape.GetPoint(index, pointIndex);
        if (this.isProjected)
          point = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(point);
        // Each vertex is written as longitude,latitude,height on its own line.
        coordinates.AppendLine(string.Format("               {0},{1},{2}", (object) point.X, (object) point.Y, (object) height));
      }
      writer.WriteString(coordinates.ToString());
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Writes a point layer: a layer Style with icon scale, label style, balloon color and marker
  /// outline, then one Placemark per visible shape. On mixed layers of the fourth kind under the
  /// SWMM engine, polygon shapes are written as areas with source vertex order.
  /// </summary>
  private bool WritePointLayer(
    TGIS_LayerVector layer,
    XmlWriter writer,
    KMLOptions.KmlOptionSet options)
  {
    TGIS_ParamsSectionVector paramsSectionVector;
    if (this.viewerParams == null)
      paramsSectionVector = layer.Params;
    else
      paramsSectionVector = this.viewerParams;
    int opacity = this.transparency * (int) byte.MaxValue / 100;
    options?.LoadStoredSettings(layer);
    writer.WriteStartElement("Style");
    writer.WriteAttributeString((string) null, "id", (string) null, layer.Name);
    writer.WriteStartElement("IconStyle");
    writer.WriteStartElement("scale");
    if (options.showIcons)
    {
      // Maps iconSize 1..1000 linearly onto scale 0.1..2.0 rounded to one decimal: 1 gives 0.1,
      // 1000 gives 2.0, and 500 gives 0.1 + 1.9 * 499 / 999 = 1.049, written as 1.
      double scale = 0.1 + 1.9 * (double) (options.iconSize - 1) / 999.0;
      double roundedScale = Math.Round(scale, 1);
      writer.WriteString(roundedScale.ToString());
    }
    else
      writer.WriteString("0");
    writer.WriteEndElement();
    if (options.showIcons)
    {
      writer.WriteStartElement("Icon");
      writer.WriteStartElement("href");
      writer.WriteString("https://images.example/node.png");
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    this.WriteLabelStyle(writer, options);
    writer.WriteStartElement("BalloonStyle");
    writer.WriteStartElement("bgColor");
    string kmlColor = this.FormatKmlColor(ConversionExtensions.ToTatukColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control), opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LineStyle");
    double width = this.ToKmlWidth(((TGIS_ParamsFeature) paramsSectionVector.Marker).OutlineWidth);
    // A missing outline is widened to 1 when extruding with fill, so extruded markers keep a
    // visible edge.
    if (width <= 0.0 && options.extrudeShapes && options.useFill)
      width = 1.0;
    writer.WriteStartElement("color");
    writer.WriteString(this.FormatKmlColor(((TGIS_ParamsFeature) paramsSectionVector.Marker).OutlineColor, opacity));
    writer.WriteEndElement();
    writer.WriteStartElement("width");
    writer.WriteString(width.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
    List<long> shapeUidList = AppHelpers.GetAllShapeIds(layer);
    int count = shapeUidList.Count;
    // The count doubles as the progress step: it holds the bar's maximum, then becomes count / 100
    // when a bar is shown.
    bool showProgress = count > 100;
    if (this.suppressProgress || !this.showLayerProgress)
      showProgress = false;
    if (showProgress)
    {
      this.formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2127"), (object) layer.Name), count);
      count /= 100;
    }
    this.PrepareLabelParser(layer);
    Dictionary<long, int> hiddenShapes = AppHelpers.GetHiddenShapeLayerMap(layer);
    // Computed once per layer; true sends the polygon shapes of this mixed layer to the area
    // writer.
    bool mixedLayer = this.formMain.IsSwmmEngine() && this.formMain.IsKindFourLayer(layer.Name);
    int counter = 0;
    for (int index = 0; index < shapeUidList.Count; ++index)
    {
      TGIS_Shape mutableShape = layer.GetShape(shapeUidList[index]);
      TGIS_Shape tgisShape = mutableShape.MakeEditable();
      if (!tgisShape.IsHidden && !hiddenShapes.ContainsKey(tgisShape.Uid))
      {
        if (mixedLayer && tgisShape.ShapeType == TGIS_ShapeType.Polygon)
          this.WriteAreaShape(writer, tgisShape, opacity, options, false);
        else
          this.WritePointShape(writer, tgisShape, opacity, options);
        if (showProgress)
        {
          ++counter;
          if (counter > count)
          {
            counter = 0;
            this.formMain.Step(index);
          }
        }
      }
    }
    if (showProgress)
      this.formMain.CloseBar();
    return true;
  }

  /// <summary>
  /// Writes one point shape as a Placemark. Color and marker size come from the captured style,
  /// else from the shape's marker params halved, else yellow at size 40. The MultiGeometry holds a
  /// Point for every vertex of every part, and when icons are off also a polygon outline of the
  /// marker drawn around the centroid, optionally extruded.
  /// </summary>
  private void WritePointShape(
    XmlWriter writer,
    TGIS_Shape shape,
    int opacity,
    KMLOptions.KmlOptionSet options)
  {
    writer.WriteStartElement("Placemark");
    this.WriteShapeName(writer, shape);
    if (options != null && options.exportLegend)
    {
      writer.WriteStartElement("description");
      writer.WriteCData(options.GetInfoBuilder().BuildDescriptionHtml(shape, this.kmlSettings));
      writer.WriteEndElement();
    }
    writer.WriteStartElement("styleUrl");
    writer.WriteString("#" + ((TGIS_Layer) shape.Layer).Name);
    writer.WriteEndElement();
    writer.WriteStartElement("Style");
    string color;
    double markerSize;
    if (this.shapeStyles.ContainsKey(shape.Uid))
    {
      KmlExporter.ShapeStyle style;
      this.shapeStyles.TryGetValue(shape.Uid, out style);
      color = this.FormatKmlColor(style.FillColor, opacity);
      markerSize = (double) style.MarkerSize;
    }
    else if (shape.Params.Marker.Size != TGIS_Utils.GIS_RENDER_SIZE())
    {
      color = this.FormatKmlColor(((TGIS_ParamsFeature) shape.Params.Marker).Color, opacity);
      markerSize = (double) (shape.Params.Marker.Size / 2);
    }
    else
    {
      color = this.FormatKmlColor(TGIS_Color.Yellow, opacity);
      markerSize = 40.0;
    }
    bool aboveThreshold = false;
    // Threshold highlighting needs both useThreshold and useFill; a missing or non-numeric value
    // parses as 0.
    if (options.useThreshold && options.useFill)
    {
      double value = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, options.valueField));
      if (value >= options.threshold)
        aboveThreshold = true;
    }
    // Highlighted shapes get an icon scale of 3 when icons are shown; other shapes keep the layer
    // style's scale.
    if (options.showIcons & aboveThreshold)
    {
      writer.WriteStartElement("IconStyle");
      writer.WriteStartElement("scale");
      writer.WriteString("3");
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    // The same color is used for the marker edge and fill.
    writer.WriteStartElement("LineStyle");
    writer.WriteStartElement("color");
    writer.WriteString(color);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("PolyStyle");
    writer.WriteStartElement("color");
    writer.WriteString(color);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("MultiGeometry");
    int numParts = shape.GetNumParts();
    for (int index = 0; index < numParts; ++index)
    {
      writer.WriteStartElement("Point");
      writer.WriteStartElement("coordinates");
      StringBuilder coordinates = new StringBuilder();
      coordinates.AppendLine();
      int partSize = shape.GetPartSize(index);
      for (int pointIndex = 0; pointIndex < partSize; ++pointIndex)
      {
        TGIS_Point point = shape.GetPoint(index, pointIndex);
        if (this.isProjected)
          point = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(point);
        coordinates.AppendLine(string.Format("               {0},{1},0", (object) point.X, (object) point.Y));
      }
      writer.WriteString(coordinates.ToString());
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    // Without icons the marker is drawn as a polygon, whose size follows markerSize and iconSize
    // through BuildMarkerOutline.
    if (!options.showIcons)
    {
      TGIS_Point tgisPoint = shape.Centroid();
      if (this.isProjected)
        tgisPoint = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(tgisPoint);
      // The outline shape follows the marker style in viewerParams, which CaptureShapeStyles sets
      // from the main viewer's layer of the same name.
      List<TGIS_Point> outline = this.BuildMarkerOutline(this.viewerParams.Marker.Style, tgisPoint, (int) markerSize, options);
      double height = 0.0;
      int altitudeMode = 0;
      bool extrude = false;
      if (options.extrudeShapes && options.useFill)
      {
        if (!string.IsNullOrEmpty(options.valueField))
        {
          double value = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, options.valueField));
          height = options.useThreshold ? (value >= options.threshold ? (double) options.extrudeHeight + options.minExtrude : options.minExtrude) : this.ScaleExtrusion(value, options);
          altitudeMode = 1;
          extrude = true;
        }
      }
      else
      {
        height = (double) options.altitudeValue;
        altitudeMode = options.altitudeMode;
        extrude = options.extendToGround;
      }
      writer.WriteStartElement("Polygon");
      if (height > 0.0)
      {
        if (extrude)
        {
          writer.WriteStartElement("extrude");
          writer.WriteString("1");
          writer.WriteEndElement();
          writer.WriteStartElement("tessellate");
          writer.WriteString("1");
          writer.WriteEndElement();
        }
        writer.WriteStartElement("altitudeMode");
        if (altitudeMode == 0)
          writer.WriteString("clampToGround");
        else if (altitudeMode == 1)
          writer.WriteString("relativeToGround");
        else
          writer.WriteString("absolute");
        writer.WriteEndElement();
      }
      this.WriteOuterBoundary(writer, outline, height);
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Builds a KML color in aabbggrr order, each byte as two lowercase hex digits. Example: red
  /// (255,0,0) with alpha 178 gives b20000ff. Callers pass alpha values from 0 to 255.
  /// </summary>
  private string FormatKmlColor(TGIS_Color color, int alpha)
  {
    StringBuilder stringBuilder = new StringBuilder();
    string alphaHex = KmlExporter.ToHexByte(alpha);
    if (alphaHex.Length == 1)
      alphaHex = "0" + alphaHex;
    stringBuilder.Append(alphaHex);
    string blueHex = KmlExporter.ToHexByte((int) color.B);
    if (blueHex.Length == 1)
      blueHex = "0" + blueHex;
    stringBuilder.Append(blueHex);
    string greenHex = KmlExporter.ToHexByte((int) color.G);
    if (greenHex.Length == 1)
      greenHex = "0" + greenHex;
    stringBuilder.Append(greenHex);
    string redHex = KmlExporter.ToHexByte((int) color.R);
    if (redHex.Length == 1)
      redHex = "0" + redHex;
    stringBuilder.Append(redHex);
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Same aabbggrr formatting for a System.Drawing.Color; the color's own alpha is ignored in favor
  /// of the alpha argument.
  /// </summary>
  private string FormatKmlDrawingColor(Color color, int alpha)
  {
    StringBuilder stringBuilder = new StringBuilder();
    string alphaHex = KmlExporter.ToHexByte(alpha);
    if (alphaHex.Length == 1)
      alphaHex = "0" + alphaHex;
    stringBuilder.Append(alphaHex);
    string blueHex = KmlExporter.ToHexByte((int) color.B);
    if (blueHex.Length == 1)
      blueHex = "0" + blueHex;
    stringBuilder.Append(blueHex);
    string greenHex = KmlExporter.ToHexByte((int) color.G);
    if (greenHex.Length == 1)
      greenHex = "0" + greenHex;
    stringBuilder.Append(greenHex);
    string redHex = KmlExporter.ToHexByte((int) color.R);
    if (redHex.Length == 1)
      redHex = "0" + redHex;
    stringBuilder.Append(redHex);
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Converts a value to lowercase hex without padding; negative inputs are turned positive first
  /// and 0 returns "0". Example: 178 gives digit 2 (178 % 16) then 11, which becomes 'b' inserted
  /// in front, so "b2".
  /// </summary>
  internal static string ToHexByte(int value)
  {
    List<char> charList = new List<char>();
    if (value < 0)
      value = -value;
    if (value == 0)
      return "0";
    do
    {
      int digit = value % 16;
      value /= 16;
      switch (digit)
      {
        case 0:
          charList.Insert(0, '0');
          break;
        case 1:
          charList.Insert(0, '1');
          break;
        case 2:
          charList.Insert(0, '2');
          break;
        case 3:
          charList.Insert(0, '3');
          break;
        case 4:
          charList.Insert(0, '4');
          break;
        case 5:
          charList.Insert(0, '5');
          break;
        case 6:
          charList.Insert(0, '6');
          break;
        case 7:
          charList.Insert(0, '7');
          break;
        case 8:
          charList.Insert(0, '8');
          break;
        case 9:
          charList.Insert(0, '9');
          break;
        case 10:
          charList.Insert(0, 'a');
          break;
        case 11:
          charList.Insert(0, 'b');
          break;
        case 12:
          charList.Insert(0, 'c');
          break;
        case 13:
          charList.Insert(0, 'd');
          break;
        case 14:
          charList.Insert(0, 'e');
          break;
        case 15:
          charList.Insert(0, 'f');
          break;
      }
    }
    while (value > 0);
    return new string(charList.ToArray());
  }

  /// <summary>
  /// Prepares styling for one layer. It takes the layer's transparency, clears the captured styles
  /// and, when the main viewer has a layer of the same name, switches to that layer's params and
  /// transparency, hooks OnPaintShape and redraws so that painted shapes record their styles. When
  /// nothing is recorded it tries the radar grid styles, and if that fails too it redraws once
  /// more. The handler is removed at the end so later redraws leave shapeStyles alone.
  /// </summary>
  private void CaptureShapeStyles(TGIS_LayerVector layer)
  {
    if (layer == null)
      return;
    this.transparency = layer.Transparency;
    this.shapeStyles.Clear();
    TGIS_LayerVector viewerLayer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(layer.Name);
    if (viewerLayer == null)
      return;
    this.viewerParams = viewerLayer.Params;
    this.transparency = viewerLayer.Transparency;
    // The tab holding the map is activated before the redraw when it is not visible.
    if (!this.formMain.draggableTab1.Visible)
      this.formMain.draggableTab1.Activate();
    viewerLayer.PaintShapeEvent += new TGIS_ShapeEvent(this.OnPaintShape);
    ViewerExtensions.InvalidateMapSafe(this.formMain.tgis_ViewerWnd_0);
    // shapeStyles is checked right after the redraw, so only styles recorded during that call
    // count.
    if (this.shapeStyles.Count == 0 && !this.TryCaptureGridStyles(viewerLayer))
      ViewerExtensions.InvalidateMapSafe(this.formMain.tgis_ViewerWnd_0);
    viewerLayer.PaintShapeEvent -= new TGIS_ShapeEvent(this.OnPaintShape);
  }

  /// <summary>
  /// When the layer is the current default-styled radar grid product, fills shapeStyles from the
  /// radar station's brush selection instead of from painting. Returns true on success; any
  /// exception is swallowed and gives false.
  /// </summary>
  private bool TryCaptureGridStyles(TGIS_LayerVector layer)
  {
    try
    {
      RadarDataManager radarManager = this.formMain.radarDataManager;
      if (radarManager.HasShapeFile() && radarManager.IsGridFormat && radarManager.ProductFileName == layer.Name && radarManager.IsGridDefault())
      {
        RadarStation station = radarManager.LayerStyleInstance;
        BrushCache brushCache = new BrushCache();
        brushCache.Build(this.transparency, radarManager.RainfallStyle, false);
        station.SelectShapes(layer, brushCache);
        station.FillBrushMap(this.shapeStyles, layer.Params);
        return true;
      }
    }
    catch
    {
    }
    return false;
  }

  /// <summary>
  /// Paint handler used during CaptureShapeStyles: draws the shape itself, then stores its final
  /// params under its Uid, replacing any earlier entry from a repaint. Points keep fill color and
  /// half the marker size, polygons keep fill, outline width and pattern, arcs keep line color and
  /// width; other layer types record nothing.
  /// </summary>
  private void OnPaintShape(object sender, TGIS_ShapeEventArgs e)
  {
    TGIS_Shape shape = e.Shape;
    shape.Draw();
    if (this.shapeStyles.ContainsKey(shape.Uid))
      this.shapeStyles.Remove(shape.Uid);
    KmlExporter.ShapeStyle style = new KmlExporter.ShapeStyle();
    switch (shape.Layer.DefaultShapeType)
    {
      case TGIS_ShapeType.Point:
      case TGIS_ShapeType.MultiPoint:
        style.FillColor = ((TGIS_ParamsFeature) shape.Params.Marker).Color;
        // Halved to match the halving WritePointShape applies to uncaptured marker sizes.
        style.MarkerSize = shape.Params.Marker.Size / 2;
        break;
      case TGIS_ShapeType.Polygon:
        style.FillColor = ((TGIS_ParamsFeature) shape.Params.Area).Color;
        style.OutlineWidth = ((TGIS_ParamsFeature) shape.Params.Area).OutlineWidth;
        style.Pattern = ((TGIS_ParamsFeature) shape.Params.Area).Pattern;
        break;
      case TGIS_ShapeType.Arc:
        style.FillColor = ((TGIS_ParamsFeature) shape.Params.Line).Color;
        style.OutlineWidth = shape.Params.Line.Width;
        break;
      default:
        return;
    }
    this.shapeStyles.Add(shape.Uid, style);
  }

  /// <summary>
  /// Converts a renderer size into a KML width. A size equal to GIS_RENDER_SIZE() gives 1. Positive
  /// sizes are divided by 20 and rounded to one decimal, so 30 gives 1.5. Negative sizes are used
  /// as their absolute value, so -3 gives 3. Zero gives 0, and any other size that rounds to 0 is
  /// raised to 1.
  /// </summary>
  private double ToKmlWidth(int size)
  {
    double width = TGIS_Utils.GIS_RENDER_SIZE();
    if (width == (double) size)
      return 1.0;
    width = size >= 0 ? Math.Round((double) size * 1.0 / 20.0, 1) : (double) -size;
    if (size != 0 && width == 0.0)
      width = 1.0;
    return width;
  }

  /// <summary>
  /// Builds a closed ring of geographic points shaped like the marker style around center. Its half
  /// size is ToKmlWidth(size) * iconSize / 10 / 2, and it is turned into degrees by dividing by the
  /// project's per-degree lengths or, without a project, the radar manager's. Example: size 400 and
  /// iconSize 10 give width 20, scaled 20, half 10. A zero half size returns an empty list. In each
  /// shape the first and last points coincide.
  /// </summary>
  private List<TGIS_Point> BuildMarkerOutline(
    TGIS_MarkerStyle markerStyle,
    TGIS_Point center,
    int size,
    KMLOptions.KmlOptionSet options)
  {
    TGIS_Point[] points;
    List<TGIS_Point> tgisPointList = new List<TGIS_Point>();
    double width = this.ToKmlWidth(size);
    double scaled = width * (double) options.iconSize / 10.0;
    double half = scaled / 2.0;
    if (half == 0.0)
      return tgisPointList;
    double xOffset;
    double yOffset;
    if (this.formMain.GetActiveProject() != null)
    {
      // The X offset divides by YperDeg and the Y offset by XperDeg; after AdjustDegreeRatio,
      // YperDeg can be XperDeg times the cosine of the mid latitude.
      xOffset = half / this.formMain.GetActiveProject().MapDimension.YperDeg;
      yOffset = half / this.formMain.GetActiveProject().MapDimension.XperDeg;
    }
    else
    {
      xOffset = half / this.formMain.radarDataManager.DegreeLengthCache;
      yOffset = half / this.formMain.radarDataManager.DegreeLengthMeters;
    }
    double step;
    double radius;
    double dx;
    double dy;
    switch (markerStyle)
    {
      // Circle: 24 points around the center plus a closing copy of the first. Angles are multiples
      // of pi/12, and the radius moves between xOffset and yOffset, so unequal offsets give an
      // ellipse-like ring.
      case TGIS_MarkerStyle.Circle:
        points = new TGIS_Point[25];
        step = (xOffset - yOffset) / 3.0;
        points[0] = new TGIS_Point(center.X - xOffset, center.Y);
        points[24] = new TGIS_Point(center.X - xOffset, center.Y);
        points[18] = new TGIS_Point(center.X, center.Y + yOffset);
        points[12] = new TGIS_Point(center.X + xOffset, center.Y);
        points[6] = new TGIS_Point(center.X, center.Y - yOffset);
        radius = xOffset - step;
        dx = Math.Cos(0.5235987755982988) * radius;
        dy = Math.Sin(0.5235987755982988) * radius;
        points[22] = new TGIS_Point(center.X - dx, center.Y + dy);
        points[14] = new TGIS_Point(center.X + dx, center.Y + dy);
        points[10] = new TGIS_Point(center.X + dx, center.Y - dy);
        points[2] = new TGIS_Point(center.X - dx, center.Y - dy);
        radius -= step;
        dx = Math.Cos(1.0471975511965976) * radius;
        dy = Math.Sin(1.0471975511965976) * radius;
        points[20] = new TGIS_Point(center.X - dx, center.Y + dy);
        points[16] = new TGIS_Point(center.X + dx, center.Y + dy);
        points[8] = new TGIS_Point(center.X + dx, center.Y - dy);
        points[4] = new TGIS_Point(center.X - dx, center.Y - dy);
        step = (xOffset - yOffset) / 6.0;
        radius = xOffset - step;
        dx = Math.Cos(0.2617993877991494) * radius;
        dy = Math.Sin(0.2617993877991494) * radius;
        points[23] = new TGIS_Point(center.X - dx, center.Y + dy);
        points[13] = new TGIS_Point(center.X + dx, center.Y + dy);
        points[11] = new TGIS_Point(center.X + dx, center.Y - dy);
        points[1] = new TGIS_Point(center.X - dx, center.Y - dy);
        radius = yOffset + step;
        dx = Math.Cos(1.3089969389957472) * radius;
        dy = Math.Sin(1.3089969389957472) * radius;
        points[19] = new TGIS_Point(center.X - dx, center.Y + dy);
        points[17] = new TGIS_Point(center.X + dx, center.Y + dy);
        points[7] = new TGIS_Point(center.X + dx, center.Y - dy);
        points[5] = new TGIS_Point(center.X - dx, center.Y - dy);
        step = (xOffset - yOffset) / 2.0;
        radius = xOffset - step;
        dx = Math.Cos(0.7853981633974483) * radius;
        dy = Math.Sin(0.7853981633974483) * radius;
        points[21] = new TGIS_Point(center.X - dx, center.Y + dy);
        points[15] = new TGIS_Point(center.X + dx, center.Y + dy);
        points[9] = new TGIS_Point(center.X + dx, center.Y - dy);
        points[3] = new TGIS_Point(center.X - dx, center.Y - dy);
        tgisPointList.AddRange((IEnumerable<TGIS_Point>) points);
        break;
      // Cross: a 12-corner plus sign whose arms are two fifths of the offsets wide, closed by
      // repeating the first point.
      case TGIS_MarkerStyle.Cross:
        points = new TGIS_Point[13];
        dx = xOffset / 5.0;
        dy = yOffset / 5.0;
        points[0] = new TGIS_Point(center.X - xOffset, center.Y + dy);
        points[12] = new TGIS_Point(center.X - xOffset, center.Y + dy);
        points[11] = new TGIS_Point(center.X - dx, center.Y + dy);
        points[10] = new TGIS_Point(center.X - dx, center.Y + yOffset);
        points[9] = new TGIS_Point(center.X + dx, center.Y + yOffset);
        points[8] = new TGIS_Point(center.X + dx, center.Y + dy);
        points[7] = new TGIS_Point(center.X + xOffset, center.Y + dy);
        points[6] = new TGIS_Point(center.X + xOffset, center.Y - dy);
        points[5] = new TGIS_Point(center.X + dx, center.Y - dy);
        points[4] = new TGIS_Point(center.X + dx, center.Y - yOffset);
        points[3] = new TGIS_Point(center.X - dx, center.Y - yOffset);
        points[2] = new TGIS_Point(center.X - dx, center.Y - dy);
        points[1] = new TGIS_Point(center.X - xOffset, center.Y - dy);
        tgisPointList.AddRange((IEnumerable<TGIS_Point>) points);
        break;
      // Diagonal cross: inner corners sit one fifth of the offset times the square root of two
      // from the center, and the arm ends are offset diagonally by three fifths of the offset
      // times the square root of two.
      case TGIS_MarkerStyle.DiagCross:
        points = new TGIS_Point[13];
        step = xOffset / 5.0;
        dx = Math.Sqrt(step * step + step * step);
        step = yOffset / 5.0;
        dy = Math.Sqrt(step * step + step * step);
        points[0] = new TGIS_Point(center.X, center.Y + dy);
        points[12] = new TGIS_Point(center.X, center.Y + dy);
        points[9] = new TGIS_Point(center.X + dx, center.Y);
        points[6] = new TGIS_Point(center.X, center.Y - dy);
        points[3] = new TGIS_Point(center.X - dx, center.Y);
        step = xOffset * 3.0 / 5.0;
        dx = Math.Sqrt(step * step + step * step);
        step = yOffset * 3.0 / 5.0;
        dy = Math.Sqrt(step * step + step * step);
        points[11] = new TGIS_Point(points[0].X + dx, points[0].Y + dy);
        points[10] = new TGIS_Point(points[9].X + dx, points[9].Y + dy);
        points[8] = new TGIS_Point(points[9].X + dx, points[9].Y - dy);
        points[7] = new TGIS_Point(points[6].X + dx, points[6].Y - dy);
        points[5] = new TGIS_Point(points[6].X - dx, points[6].Y - dy);
        points[4] = new TGIS_Point(points[3].X - dx, points[3].Y - dy);
        points[2] = new TGIS_Point(points[3].X - dx, points[3].Y + dy);
        points[1] = new TGIS_Point(points[0].X - dx, points[0].Y + dy);
        tgisPointList.AddRange((IEnumerable<TGIS_Point>) points);
        break;
      // Triangle pointing up: the apex is yOffset above the center and the base corners sit at cos
      // and sin of pi/6 times yOffset; the last point repeats the apex.
      case TGIS_MarkerStyle.TriangleUp:
        points = new TGIS_Point[4];
        dx = Math.Cos(0.5235987755982988) * yOffset;
        dy = Math.Sin(0.5235987755982988) * yOffset;
        points[0] = new TGIS_Point(center.X, center.Y + yOffset);
        points[3] = new TGIS_Point(center.X, center.Y + yOffset);
        points[2] = new TGIS_Point(center.X + dx, center.Y - dy);
        points[1] = new TGIS_Point(center.X - dx, center.Y - dy);
        tgisPointList.AddRange((IEnumerable<TGIS_Point>) points);
        break;
      case TGIS_MarkerStyle.TriangleDown:
        points = new TGIS_Point[4];
        dx = Math.Cos(0.5235987755982988) * yOffset;
        dy = Math.Sin(0.5235987755982988) * yOffset;
        points[0] = new TGIS_Point(center.X, center.Y - yOffset);
        points[3] = new TGIS_Point(center.X, center.Y - yOffset);
        points[1] = new TGIS_Point(center.X + dx, center.Y + dy);
        points[2] = new TGIS_Point(center.X - dx, center.Y + dy);
        tgisPointList.AddRange((IEnumerable<TGIS_Point>) points);
        break;
      // Left and right triangles use pi/3 and mix xOffset for the horizontal extent with yOffset
      // for the vertical one.
      case TGIS_MarkerStyle.TriangleLeft:
        points = new TGIS_Point[4];
        dx = Math.Cos(1.0471975511965976) * xOffset;
        dy = Math.Sin(1.0471975511965976) * yOffset;
        points[0] = new TGIS_Point(center.X - xOffset, center.Y);
        points[3] = new TGIS_Point(center.X - xOffset, center.Y);
        points[2] = new TGIS_Point(center.X + dx, center.Y + dy);
        points[1] = new TGIS_Point(center.X + dx, center.Y - dy);
        tgisPointList.AddRange((IEnumerable<TGIS_Point>) points);
        break;
      case TGIS_MarkerStyle.TriangleRight:
        points = new TGIS_Point[4];
        dx = Math.Cos(1.0471975511965976) * xOffset;
        dy = Math.Sin(1.0471975511965976) * yOffset;
        points[0] = new TGIS_Point(center.X + xOffset, center.Y);
        points[3] = new TGIS_Point(center.X + xOffset, center.Y);
        points[1] = new TGIS_Point(center.X - dx, center.Y + dy);
        points[2] = new TGIS_Point(center.X - dx, center.Y - dy);
        tgisPointList.AddRange((IEnumerable<TGIS_Point>) points);
        break;
      // Any other marker style is drawn as a square with five points, the last closing the ring.
      default:
        tgisPointList.Add(new TGIS_Point(center.X - xOffset, center.Y - yOffset));
        tgisPointList.Add(new TGIS_Point(center.X + xOffset, center.Y - yOffset));
        tgisPointList.Add(new TGIS_Point(center.X + xOffset, center.Y + yOffset));
        tgisPointList.Add(new TGIS_Point(center.X - xOffset, center.Y + yOffset));
        tgisPointList.Add(new TGIS_Point(center.X - xOffset, center.Y - yOffset));
        break;
    }
    return tgisPointList;
  }

  /// <summary>
  /// Writes the Placemark name from the label parser when it evaluates without error, otherwise the
  /// shape's Uid.
  /// </summary>
  private void WriteShapeName(XmlWriter writer, TGIS_Shape shape)
  {
    bool useUid = true;
    writer.WriteStartElement("name");
    if (this.labelParser != null)
    {
      this.labelParser.EvaluateShape(shape);
      if (!this.labelParser.HasError())
      {
        string label = this.labelParser.GetLabel();
        writer.WriteString(label);
        useUid = false;
      }
    }
    if (useUid)
      writer.WriteString(shape.Uid.ToString());
    writer.WriteEndElement();
  }

  /// <summary>
  /// Labels are visible only when the options ask for animation export: the color comes from
  /// labelColor fully opaque and the scale is 0.6. Otherwise a scale of 0 hides them.
  /// </summary>
  private void WriteLabelStyle(XmlWriter writer, KMLOptions.KmlOptionSet options)
  {
    bool showLabels = options != null && options.exportAnimation;
    writer.WriteStartElement("LabelStyle");
    if (showLabels)
    {
      writer.WriteStartElement("color");
      string kmlColor = this.FormatKmlColor(ConversionExtensions.ToTatukColor(options.labelColor), (int) byte.MaxValue);
      writer.WriteString(kmlColor);
      writer.WriteEndElement();
    }
    writer.WriteStartElement("scale");
    writer.WriteString(showLabels ? "0.6" : "0");
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Succeeds only when the main viewer's coordinate system is a projected one; geographic or
  /// missing systems leave coordinates unconverted.
  /// </summary>
  private bool TryGetProjectedCs(
    out TGIS_CSProjectedCoordinateSystem coordinateSystem)
  {
    coordinateSystem = (TGIS_CSProjectedCoordinateSystem) null;
    bool found = false;
    if (this.formMain.tgis_ViewerWnd_0.CS != null && this.formMain.tgis_ViewerWnd_0.CS is TGIS_CSProjectedCoordinateSystem projected)
    {
      found = true;
      coordinateSystem = projected;
    }
    return found;
  }

  /// <summary>
  /// Extrusion for animation frames: extruded and relative to ground, without the tessellate flag
  /// that the static writers add.
  /// </summary>
  private void WriteExtrudeRelative(XmlWriter writer)
  {
    writer.WriteStartElement("extrude");
    writer.WriteString("1");
    writer.WriteEndElement();
    writer.WriteStartElement("altitudeMode");
    writer.WriteString("relativeToGround");
    writer.WriteEndElement();
  }

  /// <summary>
  /// Wraps a ring as the outerBoundaryIs of the Polygon currently open.
  /// </summary>
  private void WriteOuterBoundary(XmlWriter writer, List<TGIS_Point> points, double height)
  {
    writer.WriteStartElement("outerBoundaryIs");
    this.WriteLinearRing(writer, points, height);
    writer.WriteEndElement();
  }

  /// <summary>
  /// Writes every point as longitude,latitude,height on its own line; the ring is closed only if
  /// the caller's list repeats its first point.
  /// </summary>
  private void WriteLinearRing(XmlWriter writer, List<TGIS_Point> points, double height)
  {
    writer.WriteStartElement("LinearRing");
    writer.WriteStartElement("coordinates");
    StringBuilder coordinates = new StringBuilder();
    coordinates.AppendLine();
    for (int index = 0; index < points.Count; ++index)
      coordinates.AppendLine(string.Format("               {0},{1},{2}", (object) points[index].X, (object) points[index].Y, (object) height));
    writer.WriteString(coordinates.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Finds the minimum and maximum over all loaded location values of the function and passes them
  /// to the style widened slightly: 5e-6 is added to the maximum and subtracted from the minimum
  /// before rounding to five decimals, so a maximum of 2.3456781 becomes 2.34568. Unloaded
  /// locations are skipped.
  /// </summary>
  private void UpdateFunctionRange(LayerStyle style, FunctionType function)
  {
    double min = 0.0;
    double max = 0.0;
    bool first = true;
    for (int locationIndex = 0; locationIndex < function.Locations.Count; ++locationIndex)
    {
      TimeSeriesType location = function.Locations[locationIndex];
      if (location.IsLoaded)
      {
        for (int valueIndex = 0; valueIndex < location.Value.Length; ++valueIndex)
        {
          double value = (double) location.Value[valueIndex];
          if (first)
          {
            max = value;
            min = value;
            first = false;
          }
          else
          {
            if (value > max)
              max = value;
            if (value < min)
              min = value;
          }
        }
      }
    }
    max += 5E-06;
    max = Math.Round(max, 5);
    min -= 5E-06;
    min = Math.Round(min, 5);
    style.SetRange(max, min);
  }

  /// <summary>
  /// Interpolates a radar fill color from the radar render params. Values below MinValEx or not at
  /// most MaxVal (including NaN) get ColorDefault. Below MinVal the ramp runs StartColorEx to
  /// StartColor, otherwise StartColor to EndColor. Example with the default 75..1600 range and Blue
  /// to Red as (0,0,255) to (255,0,0): 837.5 is halfway, giving red 128, green 0 and blue 127 after
  /// rounding.
  /// </summary>
  private Color GetRadarColor(double value, KMLOptions.KmlOptionSet options)
  {
    Color color = ConversionExtensions.ToDrawingColor(this.radarExport.Params.Render.ColorDefault);
    if (value < this.radarExport.Params.Render.MinValEx || !(value <= this.radarExport.Params.Render.MaxVal))
      return color;
    Color startColor;
    Color endColor;
    double low;
    double high;
    if (value < this.radarExport.Params.Render.MinVal)
    {
      startColor = ConversionExtensions.ToDrawingColor(this.radarExport.Params.Render.StartColorEx);
      endColor = ConversionExtensions.ToDrawingColor(this.radarExport.Params.Render.StartColor);
      low = this.radarExport.Params.Render.MinValEx;
      high = this.radarExport.Params.Render.MinVal;
    }
    else
    {
      startColor = ConversionExtensions.ToDrawingColor(this.radarExport.Params.Render.StartColor);
      endColor = ConversionExtensions.ToDrawingColor(this.radarExport.Params.Render.EndColor);
      low = this.radarExport.Params.Render.MinVal;
      high = this.radarExport.Params.Render.MaxVal;
    }
    // In log mode the interpolation uses base-10 logarithms of the bounds and the value.
    if (options.logScale)
    {
      low = Math.Log10(low);
      high = Math.Log10(high);
      value = Math.Log10(value);
    }
    int delta = (int) Math.Round((value - low) * (double) (endColor.R - startColor.R) / (high - low), 0);
    int red = startColor.R + delta;
    delta = (int) Math.Round((value - low) * (double) (endColor.G - startColor.G) / (high - low), 0);
    int green = startColor.G + delta;
    delta = (int) Math.Round((value - low) * (double) (endColor.B - startColor.B) / (high - low), 0);
    int blue = startColor.B + delta;
    return Color.FromArgb(red, green, blue);
  }

  /// <summary>
  /// Corrects the project's Y-per-degree length for latitude the first time: it runs only while
  /// YperDeg still equals XperDeg, and sets YperDeg to XperDeg times the cosine of the extent's mid
  /// latitude. Example: latitudes 40 to 50 give a mid of 45 and a factor of about 0.707. Empty or
  /// inverted extents and spans of 180 degrees or more are ignored.
  /// </summary>
  private void AdjustDegreeRatio(TGIS_Extent extent)
  {
    if (this.formMain.GetActiveProject() == null || this.formMain.GetActiveProject().MapDimension.YperDeg != this.formMain.GetActiveProject().MapDimension.XperDeg)
      return;
    double yMin;
    double yMax;
    if (!this.isProjected)
    {
      yMin = extent.YMin;
      yMax = extent.YMax;
    }
    else
    {
      // For projected views both corners on the east edge are converted to find the geographic
      // latitude span.
      TGIS_Point topPoint = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(new TGIS_Point(extent.XMax, extent.YMax));
      yMax = topPoint.Y;
      TGIS_Point bottomPoint = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(new TGIS_Point(extent.XMax, extent.YMin));
      yMin = bottomPoint.Y;
    }
    double span = yMax - yMin;
    if (yMax <= yMin || span >= 180.0)
      return;
    this.formMain.GetActiveProject().MapDimension.YperDeg = this.formMain.GetActiveProject().MapDimension.XperDeg * Math.Cos(AppHelpers.DegreesToRadians((yMin + yMax) / 2.0));
  }

  /// <summary>
  /// Writes one radar frame's shapefile as Placemarks. The file is loaded into a private viewer
  /// that is closed in finally. A layer Style and a check-hide-children ListStyle are written
  /// first, so the frame's contents appear as a single entry in the list. Names fall back to Uids
  /// because the label parser is cleared, and fill colors come from COLORINDEX or from Rainfall.
  /// Returns false after showing the error on failure.
  /// </summary>
  private bool WriteRadarShapes(
    string fileName,
    XmlWriter writer,
    KMLOptions.KmlOptionSet options,
    int frameIndex)
  {
    TGIS_ViewerWnd viewer = new TGIS_ViewerWnd();
    try
    {
      string layerName = Path.GetFileNameWithoutExtension(fileName);
      TGIS_Layer layer = TGIS_Utils.GisCreateLayer(layerName, fileName);
      viewer.Add((TGIS_LayerAbstract) layer);
      TGIS_LayerVector vectorLayer = (TGIS_LayerVector) viewer.Get(layer.Name);
      options?.LoadStoredSettings(vectorLayer);
      writer.WriteStartElement("Style");
      writer.WriteAttributeString((string) null, "id", (string) null, vectorLayer.Name);
      writer.WriteStartElement("IconStyle");
      writer.WriteStartElement("scale");
      writer.WriteString("0");
      writer.WriteEndElement();
      writer.WriteEndElement();
      writer.WriteStartElement("LabelStyle");
      writer.WriteStartElement("scale");
      string labelScale = "0";
      writer.WriteString(labelScale);
      writer.WriteEndElement();
      writer.WriteEndElement();
      writer.WriteStartElement("BalloonStyle");
      writer.WriteStartElement("bgColor");
      string balloonColor = this.FormatKmlColor(ConversionExtensions.ToTatukColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control), this.radarExport.Opacity);
      writer.WriteString(balloonColor);
      writer.WriteEndElement();
      writer.WriteEndElement();
      writer.WriteStartElement("LineStyle");
      writer.WriteStartElement("width");
      writer.WriteString("0");
      writer.WriteEndElement();
      writer.WriteEndElement();
      writer.WriteEndElement();
      writer.WriteStartElement("Style");
      writer.WriteAttributeString((string) null, "id", (string) null, "check-hide-children");
      writer.WriteStartElement("ListStyle");
      writer.WriteStartElement("listItemType");
      writer.WriteString("checkHideChildren");
      writer.WriteEndElement();
      writer.WriteEndElement();
      writer.WriteEndElement();
      writer.WriteStartElement("styleUrl");
      writer.WriteString("#check-hide-children");
      writer.WriteEndElement();
      this.labelParser = (FunctionParser) null;
      List<long> shapeUidList = AppHelpers.GetAllShapeIds(vectorLayer);
      for (int shapeIndex = 0; shapeIndex < shapeUidList.Count; ++shapeIndex)
      {
        TGIS_Shape mutableShape = vectorLayer.GetShape(shapeUidList[shapeIndex]);
        TGIS_Shape editableShape = mutableShape.MakeEditable();
        writer.WriteStartElement("Placemark");
        this.WriteShapeName(writer, editableShape);
        // When KmlExportEnabled is set, descriptions go only into the first frame, keeping
        // repeated frames small.
        if (options != null && options.exportLegend && (!this.formMain.radarDataManager.KmlExportEnabled || this.formMain.radarDataManager.KmlExportEnabled && frameIndex == 0))
        {
          writer.WriteStartElement("description");
          writer.WriteCData(options.GetInfoBuilder().BuildDescriptionHtml(editableShape, this.kmlSettings));
          writer.WriteEndElement();
        }
        writer.WriteStartElement("styleUrl");
        writer.WriteString("#" + ((TGIS_Layer) editableShape.Layer).Name);
        writer.WriteEndElement();
        writer.WriteStartElement("Style");
        writer.WriteStartElement("PolyStyle");
        writer.WriteStartElement("color");
        string fillColor;
        double rainfall;
        Color color;
        if (this.useColorIndex)
        {
          // COLORINDEX is one-based: 1 selects LabelColors[0], and 0 or values beyond the table
          // give transparent.
          int colorIndex = AppHelpers.ToIntOrZero(editableShape.GetField("COLORINDEX")) - 1;
          if (colorIndex >= 0 && colorIndex < RadarDataManager.LabelColors.Length)
            color = RadarDataManager.LabelColors[colorIndex];
          else
            color = Color.Transparent;
          rainfall = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(editableShape, "Rainfall"));
        }
        else
        {
          rainfall = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(editableShape, "Rainfall"));
          color = this.GetRadarColor(rainfall, options);
        }
        fillColor = this.FormatKmlColor(ConversionExtensions.ToTatukColor(color), this.radarExport.Opacity);
        writer.WriteString(fillColor);
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        double height = 0.0;
        int altitudeMode = 0;
        bool extrude = false;
        // Extrusion heights scale the rainfall value with ScaleExtrusion.
        if (options?.extrudeShapes == true)
        {
          height = this.ScaleExtrusion(rainfall, options);
          altitudeMode = 1;
          extrude = true;
        }
        else
        {
          height = (double) options.altitudeValue;
          altitudeMode = options.altitudeMode;
          extrude = options.extendToGround;
        }
        writer.WriteStartElement("MultiGeometry");
        TGIS_Point tgisPoint = editableShape.Centroid();
        if (tgisPoint.X > -180.0 && tgisPoint.X < 180.0 && tgisPoint.Y > -90.0 && tgisPoint.Y < 90.0)
        {
          writer.WriteStartElement("Point");
          writer.WriteStartElement("coordinates");
          writer.WriteString(string.Format("\r\n              {0},{1},0", (object) tgisPoint.X, (object) tgisPoint.Y));
          writer.WriteEndElement();
          writer.WriteEndElement();
        }
        int numParts = editableShape.GetNumParts();
        for (int partIndex = 0; partIndex < numParts; ++partIndex)
        {
          writer.WriteStartElement("Polygon");
          if (height > 0.0)
          {
            if (extrude)
            {
              writer.WriteStartElement("extrude");
              writer.WriteString("1");
              writer.WriteEndElement();
              writer.WriteStartElement("tessellate");
              writer.WriteString("1");
              writer.WriteEndElement();
            }
            writer.WriteStartElement("altitudeMode");
            if (altitudeMode == 0)
              writer.WriteString("clampToGround");
            else if (altitudeMode == 1)
              writer.WriteString("relativeToGround");
            else
              writer.WriteString("absolute");
            writer.WriteEndElement();
          }
          // Radar rings are always written in reverse vertex order and without holes.
          List<TGIS_Point> points = this.GetPartPoints(editableShape, true, partIndex);
          this.WriteOuterBoundary(writer, points, height);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
      return true;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    finally
    {
      viewer.Close();
    }
    return false;
  }

  /// <summary>
  /// Exports radar rainfall together with the other layers selected in the KML settings. It first
  /// writes each selected static layer, then the radar either as an animation of time-stamped
  /// frames (PNG GroundOverlays for grid and Grib2 data, shapefile Folders otherwise) or as a
  /// single static layer. Output goes into one KMZ named after the radar output path, or into
  /// separate KMZs in custom mode. finally restores progress, cursor, extent and the layers hidden
  /// for rendering. Returns true on success.
  /// </summary>
  internal bool ExportRadarLayers(ReportItem reportItem, StringBuilder log)
  {
    XmlWriter xmlWriter = (XmlWriter) null;
    List<string> hiddenLayers = new List<string>();
    TGIS_Extent visibleExtent = this.formMain.tgis_ViewerWnd_0.VisibleExtent;
    try
    {
      string folder;
      if (reportItem == null)
        folder = Path.GetDirectoryName(this.formMain.radarDataManager.OutputPath);
      else
        folder = reportItem.ReportFolder;
      this.kmlSettings = reportItem?.TimeseriesConfig ?? this.formMain.GetKmlSettings();
      // Ensures the folder ends in a backslash before the file name is appended.
      if (!folder.EndsWith("\\"))
        folder += "\\";
      string kmzFile = folder + Path.GetFileNameWithoutExtension(this.formMain.radarDataManager.OutputPath) + ".kmz";
      // The path is stored on the radar manager before any writing starts.
      this.formMain.radarDataManager.ReportPath = kmzFile;
      this.suppressProgress = true;
      AppHelpers.ShowWaitCursor();
      // Returning here still runs finally, which refreshes the viewer and restores state.
      if (!this.formMain.radarDataManager.HasShapeFile())
        return false;
      if (log == null)
        this.kmlSettings.IsCustom = false;
      // Each row describes one frame: column 0 its name, column 1 its start time and, for grid
      // data, column 3 the frame's data blob.
      DataTable table = this.formMain.radarDataManager.LoadTable();
      // The extent is changed only when radar labels are off; finally checks the same flag before
      // restoring.
      if (!this.formMain.radarDataManager.KmlOptions.exportLabels)
        this.formMain.tgis_ViewerWnd_0.VisibleExtent = KMLOptions.GetExportExtent(this.kmlSettings);
      this.CreateRadarExport(out this.radarExport);
      string productFolder = this.formMain.radarDataManager.GetProductFolder();
      if (!this.kmlSettings.IsCustom)
        this.OpenKmlWriter(kmzFile, out xmlWriter);
      this.showLayerProgress = false;
      // Grid and Grib2 radar are rendered to images; other radar types are written from per-frame
      // shapefiles.
      bool isGrid = this.formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid || this.formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2;
      TGIS_LayerVector radarLayer = (TGIS_LayerVector) null;
      if (isGrid)
      {
        // For grid data the radar animation stays off unless a grid layer in the options with
        // labels enabled switches it back on below.
        this.formMain.radarDataManager.KmlOptions.exportLayer = false;
        this.formMain.radarDataManager.KmlOptions.exportLabels = false;
        if (this.formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2)
          RadarRainfall.TryGetRadarLayer(out radarLayer);
        else
          GridHelper.TryFindGridLayer(out radarLayer);
        if (radarLayer == null)
          return false;
      }
      foreach (KeyValuePair<string, KMLOptions.KmlOptionSet> layerOption in this.kmlSettings.LayerOptions)
      {
        KMLOptions.KmlOptionSet options = layerOption.Value;
        if (options.exportLayer)
        {
          TGIS_LayerVector layer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(options.layerName);
          if (layer != null)
          {
            // A grid radar layer with labels is not written as a static layer; its name and
            // altitude are copied into the radar options so it becomes the animation source.
            if (isGrid && GridHelper.IsRadarGridLayer(layer) && options.exportLabels)
            {
              this.formMain.radarDataManager.KmlOptions.exportLayer = true;
              this.formMain.radarDataManager.KmlOptions.exportLabels = true;
              this.formMain.radarDataManager.KmlOptions.layerName = options.layerName;
              this.formMain.radarDataManager.KmlOptions.altitudeValue = options.altitudeValue;
            }
            else
            {
              if (this.kmlSettings.IsCustom)
              {
                string kmzPath = layer.Path + ".kmz";
                // Custom-mode files are placed beside each layer's source, redirected by the
                // report item when one exists.
                if (reportItem != null)
                  kmzPath = reportItem.GetOutputPath(kmzPath);
                this.OpenKmlWriter(kmzPath, out xmlWriter);
              }
              xmlWriter.WriteStartElement("Folder");
              xmlWriter.WriteStartElement("name");
              xmlWriter.WriteString(options.layerName);
              xmlWriter.WriteEndElement();
              if (!this.WriteLayer(layer, xmlWriter, options, log))
                return false;
              xmlWriter.WriteEndElement();
              if (this.kmlSettings.IsCustom)
              {
                this.CloseKmlWriter(xmlWriter);
                this.CompressToKmz(this.currentFileName, log);
              }
            }
          }
        }
      }
      string path = (string) null;
      List<string> imageFiles = new List<string>();
      if (this.formMain.radarDataManager.KmlOptions.exportLayer)
      {
        // Extruded grid radar needs the maximum rainfall refreshed before frames are written.
        if (this.formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid && this.formMain.radarDataManager.KmlOptions.extrudeShapes)
          this.formMain.radarDataManager.UpdateMaxRainfall();
        // Read from the registry with a default of true; WriteRadarShapes then writes descriptions
        // only into frame 0.
        this.formMain.radarDataManager.KmlExportEnabled = AppHelpers.ReadRegistryBool("Google", "Radar Layer", "Export Once", true);
        if (this.formMain.radarDataManager.KmlOptions.exportLabels)
        {
          // Grid radar decides here between COLORINDEX colors and interpolated rainfall colors.
          if (this.formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
            this.UpdateColorIndexMode();
          this.formMain.ShowRadarProgress(Localizer2.GetLocalizedString("2130"), table.Rows.Count);
          // Custom mode writes the animation to "Radar Animation.kmz" beside the radar output.
          if (this.kmlSettings.IsCustom)
          {
            path = Path.GetDirectoryName(this.formMain.radarDataManager.OutputPath);
            if (!path.EndsWith("\\"))
              path += "\\";
            path += "Radar Animation.kmz";
            if (reportItem != null)
              path = reportItem.GetOutputPath(path);
            this.OpenKmlWriter(path, out xmlWriter);
          }
          string overlayColor = (string) null;
          TGIS_LayerVector animatedLayer = (TGIS_LayerVector) null;
          int savedTransparency = -1;
          BrushCache brushCache = (BrushCache) null;
          Point origin = default(Point);
          float scaleX = 0.0f;
          float scaleY = 0.0f;
          bool drawDirect = false;
          if (isGrid)
          {
            animatedLayer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(this.formMain.radarDataManager.KmlOptions.layerName);
            // The view is fitted to the animated layer, so each printed image covers the visible
            // extent that WriteGroundOverlay later writes as the image bounds.
            this.formMain.tgis_ViewerWnd_0.VisibleExtent = animatedLayer.Extent;
            // A partly transparent layer is rendered fully opaque and its transparency moved into
            // the overlay color instead. Example: transparency 60 gives 153, formatted as
            // 99FFFFFF.
            if (animatedLayer.Transparency < 100)
            {
              overlayColor = string.Format("{0:X}FFFFFF", (object) (animatedLayer.Transparency * (int) byte.MaxValue / 100));
              savedTransparency = animatedLayer.Transparency;
              animatedLayer.Transparency = 100;
            }
            // Every other active layer is deactivated so that only the radar layer appears in the
            // images; the names are kept for reactivation in finally.
            for (int index = 0; index < this.formMain.tgis_ViewerWnd_0.Items.Count; ++index)
            {
              TGIS_Layer item = (TGIS_Layer) this.formMain.tgis_ViewerWnd_0.Items.get_Items(index);
              if (!object.ReferenceEquals((object) item, (object) animatedLayer) && item.Active)
              {
                hiddenLayers.Add(item.Name);
                item.Active = false;
              }
            }
            // For single-hour percent grids, cells can be drawn straight onto a bitmap; the scales
            // are screen pixels per grid cell, and direct drawing is used only when both exceed
            // 0.1.
            if (this.formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid && this.formMain.radarDataManager.GridTypeSetting == RadarDataManager.TGridType.PercentSingleHour && this.formMain.radarDataManager.IsGridFormat)
            {
              brushCache = new BrushCache();
              brushCache.Build((int) byte.MaxValue, this.formMain.radarDataManager.RainfallStyle, false);
              RadarStation station = this.formMain.radarDataManager.LayerStyleInstance;
              TGIS_Point lowerLeft = new TGIS_Point(animatedLayer.Extent.XMin, animatedLayer.Extent.YMin);
              origin = this.formMain.tgis_ViewerWnd_0.MapToScreen(lowerLeft);
              TGIS_Point upperRight = new TGIS_Point(animatedLayer.Extent.XMax, animatedLayer.Extent.YMax);
              Point screen = this.formMain.tgis_ViewerWnd_0.MapToScreen(upperRight);
              scaleX = (float) (screen.X - origin.X) * 1f / (float) station.GetWidth();
              scaleY = (float) (origin.Y - screen.Y) * 1f / (float) station.GetHeight();
              if ((double) scaleX > 0.10000000149011612 && (double) scaleY > 0.10000000149011612)
                drawDirect = true;
            }
          }
          // Grid animations fly to the last frame; shapefile animations keep index 0 and fly to
          // the first.
          int flyToIndex = 0;
          if (isGrid)
          {
            xmlWriter.WriteStartElement("Folder");
            xmlWriter.WriteStartElement("name");
            xmlWriter.WriteString("Radar animation");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("open");
            xmlWriter.WriteString("1");
            xmlWriter.WriteEndElement();
            flyToIndex = table.Rows.Count - 1;
          }
          for (int rowIndex = 0; rowIndex < table.Rows.Count; ++rowIndex)
          {
            string frameName = table.Rows[rowIndex].ItemArray[0].ToString();
            bool hasFrame = false;
            string imageFile = (string) null;
            if (isGrid)
            {
              hasFrame = true;
              // For grid data every row counts as a frame and its blob is applied to the radar
              // layer before the image is made.
              byte[] fromDataBaseBlob = (byte[]) table.Rows[rowIndex].ItemArray[3];
              if (this.formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grib2)
                RadarRainfall.ApplyRainfallValues(fromDataBaseBlob, radarLayer);
              else
                GridHelper.ShowFrame(fromDataBaseBlob, drawDirect, radarLayer);
              imageFile = this.formMain.radarDataManager.InputFolder2 + "\\" + frameName + ".png";
              Bitmap bitmap;
              if (drawDirect)
              {
                // Direct drawing renders the cells into a new ARGB bitmap through the native
                // graphics handle, obtained by reflection on the non-public NativeGraphics
                // property.
                Bitmap image = new Bitmap(this.formMain.tgis_ViewerWnd_0.Width, this.formMain.tgis_ViewerWnd_0.Height, PixelFormat.Format32bppArgb);
                Graphics graphics = Graphics.FromImage((Image) image);
                graphics.SmoothingMode = SmoothingMode.None;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                IntPtr nativeGraphics = (IntPtr) graphics.GetType().GetProperty("NativeGraphics", BindingFlags.Instance | BindingFlags.NonPublic).GetValue((object) graphics, (object[]) null);
                HandleRef hdc = new HandleRef((object) graphics, nativeGraphics);
                GridHelper.DrawFrameCells(origin, scaleX, scaleY, hdc, this.formMain.radarDataManager.LayerStyleInstance, brushCache, image.Width + 5, image.Height + 5);
                bitmap = image;
              }
              else
              {
                // Otherwise the viewer prints itself into a bitmap and the viewer's background
                // color is made transparent; if no native bitmap comes back, an empty ARGB bitmap
                // is saved instead.
                TGIS_Bitmap bmp = new TGIS_Bitmap(this.formMain.tgis_ViewerWnd_0.Width, this.formMain.tgis_ViewerWnd_0.Height);
                this.formMain.tgis_ViewerWnd_0.PrintBmp(ref bmp);
                if (bmp.NativeBitmap is Bitmap nativeBitmap)
                {
                  bitmap = nativeBitmap;
                  bitmap.MakeTransparent(this.formMain.tgis_ViewerWnd_0.BackColor);
                }
                else
                  bitmap = new Bitmap(this.formMain.tgis_ViewerWnd_0.Width, this.formMain.tgis_ViewerWnd_0.Height, PixelFormat.Format32bppArgb);
              }
              bitmap.Save(imageFile, ImageFormat.Png);
              bitmap.Dispose();
              // A frame whose image could not be saved is left out of the document.
              if (File.Exists(imageFile))
                imageFiles.Add(imageFile);
              else
                hasFrame = false;
            }
            else if (this.formMain.radarDataManager.TryGetOutputFile(productFolder, frameName + ".shp", ref path) && File.Exists(path))
              hasFrame = true;
            if (hasFrame)
            {
              // A frame lasts until the next row's start; the last frame gets 10 minutes, so a
              // last start of 12:00 ends at 12:10.
              DateTime frameStart = (DateTime) table.Rows[rowIndex].ItemArray[1];
              DateTime frameEnd;
              if (rowIndex < table.Rows.Count - 1)
                frameEnd = (DateTime) table.Rows[rowIndex + 1].ItemArray[1];
              else
                frameEnd = frameStart.AddMinutes(10.0);
              // Times are written in UTC with a trailing Z.
              string beginText = frameStart.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
              if (isGrid)
                xmlWriter.WriteStartElement("GroundOverlay");
              else
                xmlWriter.WriteStartElement("Folder");
              xmlWriter.WriteStartElement("name");
              xmlWriter.WriteString(frameName);
              xmlWriter.WriteEndElement();
              if (rowIndex == flyToIndex)
              {
                xmlWriter.WriteStartElement("flyToView");
                xmlWriter.WriteString("1");
                xmlWriter.WriteEndElement();
              }
              xmlWriter.WriteStartElement("TimeSpan");
              xmlWriter.WriteStartElement("begin");
              xmlWriter.WriteString(beginText);
              xmlWriter.WriteEndElement();
              xmlWriter.WriteStartElement("end");
              DateTime universalTime = frameEnd.ToUniversalTime();
              string endText = universalTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
              xmlWriter.WriteString(endText);
              xmlWriter.WriteEndElement();
              xmlWriter.WriteEndElement();
              if (isGrid)
                this.WriteGroundOverlay(xmlWriter, imageFile, this.formMain.tgis_ViewerWnd_0.VisibleExtent, overlayColor);
              else
                this.WriteRadarShapes(path, xmlWriter, this.formMain.radarDataManager.KmlOptions, rowIndex);
              // Closes the GroundOverlay or Folder opened for this frame.
              xmlWriter.WriteEndElement();
            }
            this.formMain.SetRadarProgressValue(rowIndex + 1);
          }
          // Closes the "Radar animation" folder opened before the loop.
          if (isGrid)
            xmlWriter.WriteEndElement();
          // Restores the transparency that was replaced by the overlay color.
          if (savedTransparency > 0)
            animatedLayer.Transparency = savedTransparency;
          if (this.kmlSettings.IsCustom)
          {
            this.CloseKmlWriter(xmlWriter);
            this.CompressToKmz(this.currentFileName, log);
            // Images are added after compression because AddImagesToPackage opens the finished KMZ
            // as a package.
            this.AddImagesToPackage(imageFiles, log);
          }
          this.formMain.HideRadarProgress();
        }
        else
        {
          // Static radar export writes the first viewer vector layer that the radar manager
          // recognizes as a radar file.
          KMLOptions.KmlOptionSet options = this.formMain.radarDataManager.KmlOptions;
          TGIS_LayerVector layer = (TGIS_LayerVector) null;
          for (int index = 0; index < this.formMain.tgis_ViewerWnd_0.Items.Count; ++index)
          {
            if (this.formMain.tgis_ViewerWnd_0.Items.get_Items(index) is TGIS_LayerVector candidate && this.formMain.radarDataManager.IsRadarFile(candidate.Name))
            {
              layer = candidate;
              break;
            }
          }
          if (layer != null)
          {
            if (this.kmlSettings.IsCustom)
            {
              path = Path.GetDirectoryName(this.formMain.radarDataManager.OutputPath);
              if (!path.EndsWith("\\"))
                path += "\\";
              path += "Radar.kmz";
              if (reportItem != null)
                path = reportItem.GetOutputPath(path);
              this.OpenKmlWriter(path, out xmlWriter);
            }
            xmlWriter.WriteStartElement("Folder");
            xmlWriter.WriteStartElement("name");
            xmlWriter.WriteString(options.layerName);
            xmlWriter.WriteEndElement();
            if (!this.WriteLayer(layer, xmlWriter, options, log))
              return false;
            xmlWriter.WriteEndElement();
            if (this.kmlSettings.IsCustom)
            {
              this.CloseKmlWriter(xmlWriter);
              this.CompressToKmz(this.currentFileName, log);
            }
          }
        }
      }
      // Single-file mode closes the shared document once, after all layers and the radar part.
      if (!this.kmlSettings.IsCustom)
      {
        this.CloseKmlWriter(xmlWriter);
        this.CompressToKmz(this.currentFileName, log);
        this.AddImagesToPackage(imageFiles, log);
      }
      // Interactive exports open the finished KMZ when it exists.
      if (log == null && File.Exists(kmzFile))
        AppHelpers.OpenFileInBackground(kmzFile);
      return true;
    }
    catch (Exception ex)
    {
      if (log != null)
        log.AppendLine(ex.Message + "\r\n" + ex.StackTrace);
      else
        AppHelpers.ShowErrorDialog(ex, null);
    }
    finally
    {
      this.suppressProgress = false;
      AppHelpers.ResetCursor();
      // Restores the extent only under the same condition that changed it.
      if (!this.formMain.radarDataManager.KmlOptions.exportLabels)
        this.formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
      // Reactivates the layers hidden for image rendering, looked up by name in case the viewer's
      // items changed.
      for (int index = 0; index < hiddenLayers.Count; ++index)
      {
        TGIS_Layer hiddenLayer = VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, hiddenLayers[index]);
        if (hiddenLayer != null)
          hiddenLayer.Active = true;
      }
      this.formMain.RefreshViewer();
    }
    return false;
  }

  /// <summary>
  /// Adds the rendered frame images to the KMZ at currentFileName. Each source image is deleted
  /// after being added, whether or not the add reported an error. Errors are appended to log when
  /// one is given. Nothing happens when there are no images or the package file is missing.
  /// </summary>
  private void AddImagesToPackage(List<string> imageFiles, StringBuilder log)
  {
    string packageFile = this.currentFileName;
    if (imageFiles.Count > 0 && File.Exists(packageFile))
    {
      Package package = Package.Open(packageFile, FileMode.Open);
      try
      {
        List<string> errors = new List<string>();
        for (int index = 0; index < imageFiles.Count; ++index)
        {
          string fileName = imageFiles[index];
          ProjectPackager.AddFileToPackage(package, fileName, new Action<string>(errors.Add));
          File.Delete(fileName);
        }
        if (errors.Count > 0 && log != null)
        {
          for (int index = 0; index < errors.Count; ++index)
            log.AppendLine(errors[index]);
        }
      }
      finally
      {
        if (package != null)
          ((IDisposable) package).Dispose();
      }
    }
  }

  /// <summary>
  /// Fills the GroundOverlay element the caller opened: an optional tint color, an absolute
  /// altitude when the radar altitude is positive, the image referenced by bare file name (so it
  /// resolves to the copy stored in the same package) and a LatLonBox taken unconverted from the
  /// extent.
  /// </summary>
  private void WriteGroundOverlay(
    XmlWriter writer,
    string imageFile,
    TGIS_Extent extent,
    string overlayColor)
  {
    if (overlayColor != null)
    {
      writer.WriteStartElement("color");
      writer.WriteString(overlayColor);
      writer.WriteEndElement();
    }
    if (this.formMain.radarDataManager.KmlOptions.altitudeValue > 0)
    {
      writer.WriteStartElement("altitudeMode");
      writer.WriteString("absolute");
      writer.WriteEndElement();
      writer.WriteStartElement("altitude");
      writer.WriteString(this.formMain.radarDataManager.KmlOptions.altitudeValue.ToString());
      writer.WriteEndElement();
    }
    writer.WriteStartElement("Icon");
    writer.WriteStartElement("href");
    writer.WriteString(Path.GetFileName(imageFile));
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LatLonBox");
    writer.WriteStartElement("north");
    writer.WriteString(extent.YMax.ToString());
    writer.WriteEndElement();
    writer.WriteStartElement("south");
    writer.WriteString(extent.YMin.ToString());
    writer.WriteEndElement();
    writer.WriteStartElement("east");
    writer.WriteString(extent.XMax.ToString());
    writer.WriteEndElement();
    writer.WriteStartElement("west");
    writer.WriteString(extent.XMin.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Writes a LookAt camera built from the settings' target point, heading, tilt and range. It is
  /// skipped when RangeType is 0, and skipped when the converted point falls outside geographic
  /// bounds.
  /// </summary>
  private void WriteLookAt(XmlWriter writer)
  {
    if (this.kmlSettings.RangeType == 0)
      return;
    TGIS_Point lookAt = new TGIS_Point(this.kmlSettings.LookAtX, this.kmlSettings.LookAtY);
    if (this.isProjected)
      lookAt = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(lookAt);
    if (!this.formMain.IsPointWithinGeographicBounds(lookAt))
      return;
    writer.WriteStartElement("LookAt");
    writer.WriteStartElement("longitude");
    writer.WriteString(lookAt.X.ToString());
    writer.WriteEndElement();
    writer.WriteStartElement("latitude");
    writer.WriteString(lookAt.Y.ToString());
    writer.WriteEndElement();
    writer.WriteStartElement("altitude");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteStartElement("heading");
    writer.WriteString(this.kmlSettings.Heading.ToString());
    writer.WriteEndElement();
    writer.WriteStartElement("tilt");
    writer.WriteString(this.kmlSettings.Tilt.ToString());
    writer.WriteEndElement();
    writer.WriteStartElement("range");
    writer.WriteString(this.kmlSettings.Range.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Prepares linear or log extrusion for a layer by recording the minimum and maximum of its value
  /// field over all shapes, plus ln(x + 1) of each where positive. Extrusion is switched off when
  /// the field is missing, not Float or Number, or the layer has no shapes. The FVA layer is left
  /// untouched. Example: values 0, 9 and 99 give min 0, max 99, log min 0 and log max ln 100, about
  /// 4.6.
  /// </summary>
  private void ComputeExtrusionRange(TGIS_LayerVector layer, KMLOptions.KmlOptionSet options)
  {
    if (layer == null || options == null)
      return;
    if (!options.extrudeShapes)
      return;
    if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, this.formMain.GetTransectManager().FvaLayerName))
      return;
    string fieldName = options.valueField;
    int fieldIndex = layer.FindField(fieldName);
    if (fieldIndex < 0 || fieldIndex >= layer.Fields.Count)
    {
      options.extrudeShapes = false;
    }
    else
    {
      TGIS_FieldType fieldType = layer.FieldInfo(fieldIndex).FieldType;
      if (fieldType != TGIS_FieldType.Float && fieldType != TGIS_FieldType.Number)
      {
        options.extrudeShapes = false;
      }
      else
      {
        options.valueField = fieldName;
        List<long> shapeUidList = AppHelpers.GetAllShapeIds(layer);
        if (shapeUidList.Count == 0)
        {
          options.extrudeShapes = false;
        }
        else
        {
          // Seeds the range with the first shape, so values that fail to parse count as 0.
          double firstValue = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(layer.GetShape(shapeUidList[0]).MakeEditable(), fieldName));
          double max;
          double min = max = firstValue;
          for (int index = 1; index < shapeUidList.Count; ++index)
          {
            double value = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(layer.GetShape(shapeUidList[index]).MakeEditable(), fieldName));
            if (value > max)
              max = value;
            if (value < min)
              min = value;
          }
          options.maxValue = max;
          options.minValue = min;
          options.logMaxValue = max <= 0.0 ? 0.0 : Math.Log(max + 1.0);
          options.logMinValue = min <= 0.0 ? 0.0 : Math.Log(min + 1.0);
        }
      }
    }
  }

  /// <summary>
  /// Maps a value onto the extrusion height range. The range runs from minExtrude to minExtrude
  /// plus extrudeHeight when minExtrude is positive, otherwise from 0 to extrudeHeight. Example:
  /// minExtrude 10, extrudeHeight 100, data range 0..50 and value 25 give 100 * 0.5 + 10 = 60. A
  /// flat data range gives the top height. Values outside the data range extrapolate past the ends.
  /// The result is rounded to two decimals.
  /// </summary>
  private double ScaleExtrusion(double value, KMLOptions.KmlOptionSet options)
  {
    if (options == null)
      return 0.0;
    double low;
    double high;
    if (options.minExtrude > 0.0)
    {
      low = options.minExtrude;
      high = options.minExtrude + (double) options.extrudeHeight;
    }
    else
    {
      low = 0.0;
      high = (double) options.extrudeHeight;
    }
    double height;
    if (options.logScale)
    {
      if (options.logMaxValue == options.logMinValue)
      {
        height = high;
      }
      else
      {
        // In log mode the value is replaced by ln(value + 1), with 0 for values at or below zero,
        // so it matches logMinValue and logMaxValue.
        height = value <= 0.0 ? 0.0 : Math.Log(value + 1.0);
        height = (high - low) * (height - options.logMinValue) / (options.logMaxValue - options.logMinValue) + low;
      }
    }
    else if (options.maxValue == options.minValue)
      height = high;
    else
      height = (high - low) * (value - options.minValue) / (options.maxValue - options.minValue) + low;
    double rounded = Math.Round(height, 2);
    return rounded;
  }

  /// <summary>
  /// Builds the radar render settings: built-in defaults, replaced field by field by the render
  /// folder's layer configuration when a matching .ini file exists, in which case opacity also
  /// comes from that layer's transparency.
  /// </summary>
  private void CreateRadarExport(out KmlExporter.ExportLayer export)
  {
    int sourceIndex = this.formMain.radarDataManager.GetSourceIndex();
    string path = this.formMain.radarDataManager.GetRenderFolder(sourceIndex);
    TGIS_ParamsSectionVector sectionVector = new TGIS_ParamsSectionVector();
    export = new KmlExporter.ExportLayer((TGIS_LayerVector) null);
    export.Opacity = 178;
    sectionVector.Render.ColorDefault = TGIS_Color.White;
    sectionVector.Render.EndColor = TGIS_Color.Red;
    sectionVector.Render.EndColorEx = TGIS_Color.Blue;
    sectionVector.Render.EndSize = 480;
    sectionVector.Render.EndSizeEx = 480;
    sectionVector.Render.Expression = "Rainfall";
    sectionVector.Render.MaxVal = 1600.0;
    sectionVector.Render.MaxValEx = 75.0;
    sectionVector.Render.MinVal = 75.0;
    sectionVector.Render.MinValEx = 0.04;
    sectionVector.Render.Round = 0;
    sectionVector.Render.SizeDefault = 120;
    sectionVector.Render.StartColor = TGIS_Color.Blue;
    sectionVector.Render.StartColorEx = TGIS_Color.FromRGB((byte) 196, byte.MaxValue, byte.MaxValue);
    sectionVector.Render.StartSize = 2;
    sectionVector.Render.StartSizeEx = 2;
    sectionVector.Render.Zones = -5;
    sectionVector.Render.ZonesEx = -5;
    TGIS_LayerVector layer = new TGIS_LayerVector();
    if (File.Exists(path + ".ini"))
    {
      ((TGIS_Layer) layer).ConfigName = path;
      ((TGIS_Layer) layer).ReadConfig();
      export.Opacity = ((TGIS_Layer) layer).Transparency * (int) byte.MaxValue / 100;
      sectionVector.Render.ColorDefault = layer.Params.Render.ColorDefault;
      sectionVector.Render.EndColor = layer.Params.Render.EndColor;
      sectionVector.Render.EndColorEx = layer.Params.Render.EndColorEx;
      sectionVector.Render.EndSize = layer.Params.Render.EndSize;
      sectionVector.Render.EndSizeEx = layer.Params.Render.EndSizeEx;
      sectionVector.Render.Expression = layer.Params.Render.Expression;
      sectionVector.Render.MaxVal = layer.Params.Render.MaxVal;
      sectionVector.Render.MaxValEx = layer.Params.Render.MaxValEx;
      sectionVector.Render.MinVal = layer.Params.Render.MinVal;
      sectionVector.Render.MinValEx = layer.Params.Render.MinValEx;
      sectionVector.Render.Round = layer.Params.Render.Round;
      sectionVector.Render.SizeDefault = layer.Params.Render.SizeDefault;
      sectionVector.Render.StartColor = layer.Params.Render.StartColor;
      sectionVector.Render.StartColorEx = layer.Params.Render.StartColorEx;
      sectionVector.Render.StartSize = layer.Params.Render.StartSize;
      sectionVector.Render.StartSizeEx = layer.Params.Render.StartSizeEx;
      sectionVector.Render.Zones = layer.Params.Render.Zones;
      sectionVector.Render.ZonesEx = layer.Params.Render.ZonesEx;
    }
    export.Params = sectionVector;
  }

  /// <summary>
  /// Radar colors come from COLORINDEX unless a render configuration exists and describes the
  /// default rainfall layer, in which case rainfall interpolation is used.
  /// </summary>
  private void UpdateColorIndexMode()
  {
    int sourceIndex = this.formMain.radarDataManager.GetSourceIndex();
    string path = this.formMain.radarDataManager.GetRenderFolder(sourceIndex);
    TGIS_LayerVector layer = new TGIS_LayerVector();
    this.useColorIndex = true;
    if (!File.Exists(path + ".ini"))
      return;
    ((TGIS_Layer) layer).ConfigName = path;
    ((TGIS_Layer) layer).ReadConfig();
    if (!RadarDataManager.IsDefaultRainfallLayer(layer))
      return;
    this.useColorIndex = false;
  }

  /// <summary>
  /// Turns the XML file written at fileName into a KMZ at the same path: the file is renamed to the
  /// .kml extension, a package is created at the original path containing it, and the .kml file is
  /// deleted on success. Example: roads.shp.kmz is moved to roads.shp.kml and repackaged as
  /// roads.shp.kmz. Returns false when the file is missing or any error occurs; errors are appended
  /// to log when one is given.
  /// </summary>
  private bool CompressToKmz(string fileName, StringBuilder log)
  {
    List<string> errors = new List<string>();
    try
    {
      if (!File.Exists(fileName))
        return false;
      string kmlFile = Path.ChangeExtension(fileName, ".kml");
      // A stale .kml file from an earlier run is removed first, so the move below does not fail.
      if (File.Exists(kmlFile))
        File.Delete(kmlFile);
      File.Move(fileName, kmlFile);
      using (Package package = Package.Open(fileName, FileMode.Create))
        ProjectPackager.AddFileToPackage(package, kmlFile, new Action<string>(errors.Add));
      if (errors.Count == 0 && File.Exists(fileName))
      {
        File.Delete(kmlFile);
        return true;
      }
    }
    catch (Exception ex)
    {
      errors.Add(ex.Message);
    }
    finally
    {
      if (errors.Count > 0 && log != null)
      {
        for (int index = 0; index < errors.Count; ++index)
          log.AppendLine(errors[index]);
      }
    }
    return false;
  }

  /// <summary>
  /// Runs the animation pass on the already open main writer. The main file name is remembered
  /// before frame writers overwrite currentFileName, and it is restored afterwards. The result is
  /// true only when more than the placeholder entry was added, that is when at least one frame link
  /// was written; in that case the writer has already been closed and packaged.
  /// </summary>
  private bool ExportAnimation(XmlWriter writer, List<KMLOptions.KmlOptionSet> options)
  {
    this.animationFileName = this.currentFileName;
    this.animationWriter = writer;
    this.animationOptions = options;
    this.animationFiles = new List<string>();
    this.tempFolder = Path.GetTempPath();
    this.BuildAnimation();
    if (this.animationFiles.Count > 1)
      this.FinishAnimation();
    this.currentFileName = this.animationFileName;
    return this.animationFiles.Count > 1;
  }

  private void FinishAnimation()
  {
    this.CloseKmlWriter(this.animationWriter);
    this.PackageAnimation();
  }

  /// <summary>
  /// Packages the animation. The main document is moved to doc.kml in the temporary folder and
  /// replaces the placeholder at entry 0, a package is created at the main file's path holding that
  /// document and every frame file, and all temporary files are then deleted. Returns true only
  /// when every file was added without error.
  /// </summary>
  private bool PackageAnimation()
  {
    List<string> errors = new List<string>();
    try
    {
      if (File.Exists(this.animationFileName))
      {
        string docFile = Path.Combine(this.tempFolder, "doc.kml");
        if (File.Exists(docFile))
          File.Delete(docFile);
        File.Move(this.animationFileName, docFile);
        this.animationFiles[0] = docFile;
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("2807"), (object) "KML"), this.animationFiles.Count, false);
        using (Package package = Package.Open(this.animationFileName, FileMode.Create))
        {
          for (int index = 0; index < this.animationFiles.Count; ++index)
          {
            ProjectPackager.AddFileToPackage(package, this.animationFiles[index], new Action<string>(errors.Add));
            progress.Increment(0);
          }
        }
        this.DeleteAnimationFiles();
        progress.Finish();
        if (errors.Count == 0)
          return true;
      }
    }
    catch (Exception ex)
    {
      errors.Add(ex.Message);
    }
    return false;
  }

  /// <summary>
  /// Deletes each packaged temporary file that still exists; missing files are skipped.
  /// </summary>
  private void DeleteAnimationFiles()
  {
    foreach (string path in this.animationFiles)
    {
      if (File.Exists(path))
        File.Delete(path);
    }
  }

  /// <summary>
  /// Builds the animation. When any result style is enabled and animated options exist, it prepares
  /// the transect, layer and cell exports, writes the animation styles and one time-stamped
  /// NetworkLink per frame into the main document, then writes each frame file, either one after
  /// another or in parallel. Errors are shown in a dialog, and the cursor and progress flag are
  /// reset in finally.
  /// </summary>
  private void BuildAnimation()
  {
    KmlExporter.FrameExportState state = new KmlExporter.FrameExportState();
    state.Exporter = this;
    try
    {
      this.suppressProgress = true;
      AppHelpers.ShowWaitCursor();
      if ((this.formMain.ModelBridge.FirstStyle.IsEnabled || this.formMain.ModelBridge.SecondStyle.IsEnabled || this.formMain.ModelBridge.ThirdStyle.IsEnabled || this.formMain.ModelBridge.bool_2 || this.formMain.ModelBridge.DifferenceStyle.IsEnabled || this.formMain.ModelBridge.FifthStyle.IsEnabled) && this.animationOptions != null && this.animationOptions.Count != 0)
      {
        this.outputFile = this.formMain.GetContext().GetSelectedFile();
        // Nothing is written without a selected result file with functions and valid transect
        // layers.
        if (this.outputFile != null && this.outputFile.Fns != null && this.PrepareTransectExports())
        {
          if (this.formMain.ModelBridge.bool_2 || this.formMain.ModelBridge.DifferenceStyle.IsEnabled)
            this.formMain.GetTransectManager().ProjectCoordinates();
          // Returning here still runs finally.
          if (!this.PrepareLayerExports())
            return;
          this.ApplyRendererRanges(this.animationOptions);
          // At least two result times are needed, because the frame duration is the gap between
          // the first two.
          if (this.outputFile.TimeArray != null && this.outputFile.TimeArray.Length >= 2)
          {
            this.WriteAnimationStyles(this.animationWriter, this.animationOptions);
            this.timeStepMinutes = (this.outputFile.TimeArray[1] - this.outputFile.TimeArray[0]).TotalMinutes;
            this.hglFunction = this.outputFile.GetOrAddFunctionByCategory(AppConstants.SaveMenuLabel, AppConstants.MessageTitleText);
            // Placeholder for the main document, kept at entry 0 and replaced by PackageAnimation.
            this.animationFiles.Add("doc.kml");
            int firstFrame;
            int lastFrame;
            this.GetFrameRange(this.outputFile, out firstFrame, out lastFrame);
            // Links are written before the frame files exist; they reference bare file names,
            // which match the entries packaged beside doc.kml.
            this.WriteFrameLinks(firstFrame, lastFrame);
            state.Progress = new ProgressCounter(Localizer2.GetLocalizedString("2121"), lastFrame - firstFrame, false);
            // Flood and FVA frames clear and refill the shared TransectManager.elevationByName
            // dictionary for each frame, so those exports run one frame at a time; all other
            // exports run frames in parallel, each with its own writer.
            if (this.RequiresSequentialExport())
            {
              for (int frame = firstFrame; frame < lastFrame; ++frame)
              {
                string frameFile = this.GetFrameFileName(frame);
                this.ExportFrame(frame, frameFile);
                state.Progress.Increment(0);
              }
            }
            else
              Parallel.For(firstFrame, lastFrame, new Action<int>(state.ExportFrameInParallel));
            state.Progress.Finish();
          }
        }
      }
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    finally
    {
      AppHelpers.ResetCursor();
      this.suppressProgress = false;
    }
  }

  /// <summary>
  /// Example: frame 12 is written to File12.kml.
  /// </summary>
  private string GetFrameFileName(int frame) => "File" + frame.ToString() + ".kml";

  /// <summary>
  /// For each frame in the exclusive range, opens a NetworkLink with the frame's TimeSpan, adds its
  /// Link, closes the element and records the frame file's temporary path for packaging.
  /// </summary>
  private void WriteFrameLinks(int firstFrame, int lastFrame)
  {
    for (int frame = firstFrame; frame < lastFrame; ++frame)
    {
      this.WriteNetworkLinkHeader(this.animationWriter, this.outputFile.TimeArray[frame]);
      string frameFile = this.GetFrameFileName(frame);
      this.WriteFrameLink(frameFile);
      this.animationWriter.WriteEndElement();
      string path = Path.Combine(this.tempFolder, frameFile);
      this.animationFiles.Add(path);
    }
  }

  /// <summary>
  /// True when any animated layer is the flood layer or the FVA layer, compared trimmed and without
  /// case.
  /// </summary>
  private bool RequiresSequentialExport()
  {
    for (int index = 0; index < this.animationOptions.Count; ++index)
    {
      if (AppHelpers.EqualsIgnoreCaseTrimmed(this.animationOptions[index].layerName, this.formMain.GetTransectManager().FloodLayerName) || AppHelpers.EqualsIgnoreCaseTrimmed(this.animationOptions[index].layerName, this.formMain.GetTransectManager().FvaLayerName))
        return true;
    }
    return false;
  }

  /// <summary>
  /// Adds the Link child with a relative href inside the NetworkLink currently open on the main
  /// writer.
  /// </summary>
  private void WriteFrameLink(string frameFile)
  {
    this.animationWriter.WriteStartElement("Link");
    this.animationWriter.WriteStartElement("href");
    this.animationWriter.WriteString(frameFile);
    this.animationWriter.WriteEndElement();
    this.animationWriter.WriteEndElement();
  }

  /// <summary>
  /// Opens a NetworkLink named by the frame's UTC time, with a TimeSpan from that time to one time
  /// step later; for example 10:00 with a 15-minute step ends at 10:15. The element is left open
  /// for the caller to add the Link.
  /// </summary>
  private void WriteNetworkLinkHeader(XmlWriter writer, DateTime time)
  {
    DateTime universalTime = time.ToUniversalTime();
    writer.WriteStartElement("NetworkLink");
    writer.WriteStartElement("name");
    string beginText = universalTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
    writer.WriteString(beginText);
    writer.WriteEndElement();
    writer.WriteStartElement("TimeSpan");
    writer.WriteStartElement("begin");
    writer.WriteString(beginText);
    writer.WriteEndElement();
    writer.WriteStartElement("end");
    string endText = universalTime.AddMinutes(this.timeStepMinutes).ToString("yyyy-MM-ddTHH:mm:ssZ");
    writer.WriteString(endText);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("refreshVisibility");
    writer.WriteString("1");
    writer.WriteEndElement();
  }

  /// <summary>
  /// Writes one frame file in the temporary folder. Each frame file carries its own copy of the
  /// animation styles, because its Placemarks reference them with local "#ani_" URLs. Each animated
  /// layer is dispatched by the same rules as WriteAnimationStyles, and the first matching rule
  /// wins.
  /// </summary>
  private void ExportFrame(int frame, string frameFile)
  {
    XmlWriter writer = this.CreateFrameWriter(frameFile);
    this.WriteAnimationStyles(writer, this.animationOptions);
    for (int index = 0; index < this.animationOptions.Count; ++index)
    {
      KMLOptions.KmlOptionSet options = this.animationOptions[index];
      int layerIndex = options.layerTypeIndex;
      if (layerIndex == 0 && this.formMain.IsSwmmEngine())
        this.WriteAreaFrame(writer, this.layerExports[layerIndex], frame, options);
      else if (this.formMain.GetRunoffSettings().IsEnabled() && options.layerName == "ARM Subcatchments")
        this.WriteAreaFrame(writer, this.armExport, frame, options);
      else if (this.formMain.IsLayerTypeEnabled(layerIndex))
        this.WriteNodeFrame(layerIndex, writer, frame, options);
      else if (this.formMain.IsLayerTypeExtended(layerIndex))
        this.WriteLinkFrame(layerIndex, writer, frame, options);
      else if (AppHelpers.EqualsIgnoreCaseTrimmed(options.layerName, this.formMain.GetTransectManager().FloodLayerName) || AppHelpers.EqualsIgnoreCaseTrimmed(options.layerName, this.formMain.GetTransectManager().FvaLayerName))
      {
        // Elevations are rebuilt for this frame, which is why these layers force sequential
        // export.
        this.formMain.GetTransectManager().elevationByName.Clear();
        if (this.hglFunction != null && this.hglFunction.Locations != null)
        {
          this.FillElevations(this.hglFunction, frame);
          if (AppHelpers.EqualsIgnoreCaseTrimmed(options.layerName, this.formMain.GetTransectManager().FloodLayerName))
            this.WriteHglFrame(writer);
          else if (AppHelpers.EqualsIgnoreCaseTrimmed(options.layerName, this.formMain.GetTransectManager().FvaLayerName))
            this.WriteFvaFrame(writer, options);
        }
      }
      else if (options.IsCellLayer())
        this.WriteCellsFrame(writer, frame, options);
    }
    this.CloseKmlWriter(writer);
  }

  /// <summary>
  /// Opens a frame writer through OpenKmlWriter, so each frame file gets the same header and LookAt
  /// as the main document.
  /// </summary>
  private XmlWriter CreateFrameWriter(string frameFile)
  {
    string path = Path.Combine(this.tempFolder, frameFile);
    XmlWriter writer;
    this.OpenKmlWriter(path, out writer);
    return writer;
  }

  /// <summary>
  /// Validates the transect-based exports before animating. When bool_2 is set, the flood layer and
  /// the function matching SaveMenuLabel and MessageTitleText must exist. When the difference style
  /// is enabled, the FVA layer and the same function must exist. A missing item shows a message and
  /// returns false. The function is loaded when needed, and the export layers take their opacity
  /// from the layer transparency.
  /// </summary>
  private bool PrepareTransectExports()
  {
    if (this.formMain.ModelBridge.bool_2)
    {
      if (!this.formMain.GetTransectManager().HasValidLayers())
      {
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2122"), MessageBoxIcon.Hand);
        return false;
      }
      TGIS_LayerVector layer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(this.formMain.GetTransectManager().FloodLayerName);
      if (layer == null)
      {
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2123"), MessageBoxIcon.Hand);
        return false;
      }
      int functionIndex;
      for (functionIndex = 0; functionIndex < this.outputFile.Fns.Count; ++functionIndex)
      {
        FunctionType function = this.outputFile.Fns[functionIndex];
        if (function.CategoryIs(AppConstants.SaveMenuLabel) && function.TypeIs(AppConstants.MessageTitleText))
        {
          if (!function.Loaded)
            function.Load(functionIndex);
          break;
        }
      }
      if (functionIndex >= this.outputFile.Fns.Count)
      {
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2124"), MessageBoxIcon.Hand);
        return false;
      }
      this.hglExport = new KmlExporter.ExportLayer(layer);
      this.hglExport.Opacity = layer.Transparency * (int) byte.MaxValue / 100;
    }
    if (this.formMain.ModelBridge.DifferenceStyle.IsEnabled)
    {
      if (string.IsNullOrEmpty(this.formMain.GetTransectManager().FvaLayerName))
      {
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2125"), MessageBoxIcon.Hand);
        return false;
      }
      TGIS_LayerVector layer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(this.formMain.GetTransectManager().FvaLayerName);
      if (layer == null)
      {
        FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetFvaLayerMessage(), (object) this.formMain.GetTransectManager().FvaLayerName), MessageBoxIcon.Hand);
        return false;
      }
      int functionIndex;
      for (functionIndex = 0; functionIndex < this.outputFile.Fns.Count; ++functionIndex)
      {
        FunctionType function = this.outputFile.Fns[functionIndex];
        if (function.CategoryIs(AppConstants.SaveMenuLabel) && function.TypeIs(AppConstants.MessageTitleText))
        {
          if (!function.Loaded)
            function.Load(functionIndex);
          break;
        }
      }
      if (functionIndex >= this.outputFile.Fns.Count)
      {
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2124"), MessageBoxIcon.Hand);
        return false;
      }
      this.fvaExport = new KmlExporter.ExportLayer(layer);
      this.fvaExport.Opacity = layer.Transparency * (int) byte.MaxValue / 100;
    }
    return true;
  }

  /// <summary>
  /// Prepares the per-layer animation exports: subcatchments only under the SWMM engine, nodes and
  /// links when their styles are enabled. Any failed preparation returns false. Each cell-layer
  /// option then gets a cells export. Exceptions are shown in a dialog and return false.
  /// </summary>
  private bool PrepareLayerExports()
  {
    try
    {
      if (this.formMain.ModelBridge.FirstStyle.IsEnabled && this.formMain.IsSwmmEngine() && !this.PrepareSubcatchmentExport() || this.formMain.ModelBridge.SecondStyle.IsEnabled && !this.PrepareNodeExports() || this.formMain.ModelBridge.ThirdStyle.IsEnabled && !this.PrepareLinkExports())
        return false;
      foreach (KMLOptions.KmlOptionSet options in this.animationOptions)
      {
        if (options.IsCellLayer())
          this.PrepareCellsExport(options);
      }
      return true;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    return false;
  }

  /// <summary>
  /// Fills slot 0 from the first layer type name with the function found for FirstStyle under
  /// OpenMenuLabel, builds its color ramp from the function's range and gives the runoff export the
  /// same range when it exists.
  /// </summary>
  private bool PrepareSubcatchmentExport()
  {
    int layerIndex = 0;
    int functionIndex;
    if (!this.TryFindFunction(this.formMain.ModelBridge.FirstStyle, AppConstants.OpenMenuLabel, this.outputFile, out functionIndex))
      return false;
    FunctionType function = this.outputFile.Fns[functionIndex];
    string layerName = AppConstants.ObjectTypeNames[layerIndex];
    TGIS_LayerVector layer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(layerName);
    this.layerExports[layerIndex] = this.CreateExportLayer(layer, function, false);
    this.layerExports[layerIndex].ApplyColorRamp(this.formMain.ModelBridge.FirstStyle, function.Min, function.Max, false);
    this.PrepareArmExport();
    if (this.armExport != null)
      this.armExport.ApplyColorRamp(this.formMain.ModelBridge.FirstStyle, function.Min, function.Max, false);
    return true;
  }

  /// <summary>
  /// Builds the runoff export from the file at gclass1_0.string_114 when runoff settings are
  /// enabled and imethod_10 yields a layer. Every function matching OpenMenuLabel and the first
  /// style's LowLabel is loaded and replaces the export, so the last match wins; a match without
  /// locations ends the search.
  /// </summary>
  private void PrepareArmExport()
  {
    if (!this.formMain.GetRunoffSettings().IsEnabled())
      return;
    FileType fileType = this.formMain.GetContext().FindByPath(this.formMain.gclass1_0.string_114);
    TGIS_LayerVector armLayer;
    if (fileType == null || !this.formMain.GetRunoffSettings().imethod_10(out armLayer))
      return;
    for (int index = 0; index < fileType.Fns.Count; ++index)
    {
      FunctionType function = fileType.Fns[index];
      if (function.CategoryIs(AppConstants.OpenMenuLabel) && function.TypeIs(this.formMain.ModelBridge.FirstStyle.LowLabel))
      {
        if (function.Locations == null || function.Locations.Count == 0)
          return;
        this.LoadAllLocations(function);
        this.armExport = this.CreateExportLayer(armLayer, function, false);
      }
    }
  }

  /// <summary>
  /// Loads each location's time series that is not loaded yet, so frame writers can index values
  /// directly.
  /// </summary>
  private void LoadAllLocations(FunctionType function)
  {
    for (int index = 0; index < function.Locations.Count; ++index)
    {
      TimeSeriesType location = function.Locations[index];
      if (!location.IsLoaded)
        location.EnsureLoaded();
    }
  }

  /// <summary>
  /// Builds node exports for every layer name from MapPanel.method_137, placed in layerExports by
  /// GetLayerNameIndex. Only centroids are kept, since nodes are drawn as markers.
  /// </summary>
  private bool PrepareNodeExports()
  {
    int functionIndex;
    if (!this.TryFindFunction(this.formMain.ModelBridge.SecondStyle, AppConstants.SaveMenuLabel, this.outputFile, out functionIndex))
      return false;
    FunctionType function = this.outputFile.Fns[functionIndex];
    foreach (string name in this.formMain.MapPanel.method_137())
    {
      TGIS_LayerVector layer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(name);
      int layerIndex = this.formMain.GetLayerNameIndex(name);
      this.layerExports[layerIndex] = this.CreateExportLayer(layer, function, true);
      this.layerExports[layerIndex].ApplyColorRamp(this.formMain.ModelBridge.SecondStyle, function.Min, function.Max, false);
    }
    return true;
  }

  /// <summary>
  /// Builds link exports for every layer name from MapPanel.method_140, keeping the full vertex
  /// list of each shape's first part.
  /// </summary>
  private bool PrepareLinkExports()
  {
    int functionIndex;
    if (!this.TryFindFunction(this.formMain.ModelBridge.ThirdStyle, AppConstants.PrintMenuTitle, this.outputFile, out functionIndex))
      return false;
    FunctionType function = this.outputFile.Fns[functionIndex];
    foreach (string name in this.formMain.MapPanel.method_140())
    {
      TGIS_LayerVector layer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(name);
      int layerIndex = this.formMain.GetLayerNameIndex(name);
      this.layerExports[layerIndex] = this.CreateExportLayer(layer, function, false);
      this.layerExports[layerIndex].ApplyColorRamp(this.formMain.ModelBridge.ThirdStyle, function.Min, function.Max, false);
    }
    return true;
  }

  /// <summary>
  /// Builds an export for a layer and function by matching each shape's name to a location ID.
  /// Unmatched shapes are dropped. Each item keeps its time series, its centroid, a prebuilt
  /// description and optionally the first part's vertices. ExportOnce is read from the registry,
  /// defaulting to true, and projected coordinates are converted to geographic at the end.
  /// </summary>
  private KmlExporter.ExportLayer CreateExportLayer(
    TGIS_LayerVector layer,
    FunctionType function,
    bool centroidOnly)
  {
    KmlExporter.ExportLayer export = new KmlExporter.ExportLayer(layer);
    export.ExportOnce = AppHelpers.ReadRegistryBool("Google", layer.Name, "Export Once", true);
    Dictionary<string, int> locationIndex = function.BuildIdIndex();
    KMLOptions.KmlOptionSet options = new KMLOptions.KmlOptionSet(layer);
    options.LoadStoredSettings(layer);
    List<long> shapeUidList = AppHelpers.GetAllShapeIds(layer);
    for (int index = 0; index < shapeUidList.Count; ++index)
    {
      TGIS_Shape mutableShape = layer.GetShape(shapeUidList[index]);
      TGIS_Shape tgisShape = mutableShape.MakeEditable();
      string name = ShapeExtensions.GetName(tgisShape);
      if (locationIndex.ContainsKey(name))
      {
        int position;
        locationIndex.TryGetValue(name, out position);
        KmlExporter.ExportItem item = new KmlExporter.ExportItem(name);
        item.TimeSeries = function.Locations[position];
        item.Centroid = tgisShape.Centroid();
        item.Description = options.GetInfoBuilder().BuildDescriptionHtml(tgisShape, this.kmlSettings);
        if (!centroidOnly)
          item.CopyShapePoints(tgisShape);
        export.Items.Add(item);
      }
    }
    if (this.isProjected)
      export.ConvertToGeographic(this.projectedCs);
    return export;
  }

  /// <summary>
  /// Writes the style for each animated layer, choosing the writer by the same precedence used in
  /// ExportFrame, so each frame's styleUrl references resolve.
  /// </summary>
  private void WriteAnimationStyles(XmlWriter writer, List<KMLOptions.KmlOptionSet> optionsList)
  {
    for (int index = 0; index < optionsList.Count; ++index)
    {
      KMLOptions.KmlOptionSet options = optionsList[index];
      int layerIndex = options.layerTypeIndex;
      if (layerIndex == 0 && this.formMain.IsSwmmEngine())
        this.WriteAreaStyle(writer, this.layerExports[0], options);
      else if (this.formMain.GetRunoffSettings().IsEnabled() && options.layerName == "ARM Subcatchments")
        this.WriteAreaStyle(writer, this.armExport, options);
      else if (this.formMain.IsLayerTypeEnabled(layerIndex))
        this.WriteNodeStyle(writer, this.layerExports[layerIndex], options);
      else if (this.formMain.IsLayerTypeExtended(layerIndex))
        this.WriteLinkStyle(writer, this.layerExports[layerIndex], options);
      else if (AppHelpers.EqualsIgnoreCaseTrimmed(options.layerName, this.formMain.GetTransectManager().FloodLayerName))
        this.WriteHglStyle(writer);
      else if (AppHelpers.EqualsIgnoreCaseTrimmed(options.layerName, this.formMain.GetTransectManager().FvaLayerName))
        this.WriteFvaStyle(writer, options);
      else if (options.IsCellLayer())
        this.WriteCellsStyle(writer, options);
    }
  }

  /// <summary>
  /// Skipped when there are no cells; the id "ani_2D cells" is the one WriteCellsFrame references.
  /// </summary>
  private void WriteCellsStyle(XmlWriter writer, KMLOptions.KmlOptionSet options)
  {
    if (this.cellsExport == null || this.cellsExport.Items.Count <= 0)
      return;
    writer.WriteStartElement("Style");
    writer.WriteAttributeString((string) null, "id", (string) null, "ani_2D cells");
    writer.WriteStartElement("IconStyle");
    writer.WriteStartElement("scale");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteEndElement();
    this.WriteLabelStyle(writer, options);
    writer.WriteStartElement("BalloonStyle");
    writer.WriteStartElement("bgColor");
    string kmlColor = this.FormatKmlDrawingColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control, this.cellsExport.Opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LineStyle");
    writer.WriteStartElement("width");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Node style id is "ani_" plus the export name; icons at scale 1 when shown, and a marker
  /// outline widened to 1 when extruding with fill.
  /// </summary>
  private void WriteNodeStyle(
    XmlWriter writer,
    KmlExporter.ExportLayer export,
    KMLOptions.KmlOptionSet options)
  {
    writer.WriteStartElement("Style");
    writer.WriteAttributeString((string) null, "id", (string) null, "ani_" + export.Name);
    writer.WriteStartElement("IconStyle");
    writer.WriteStartElement("scale");
    if (options.showIcons)
      writer.WriteString("1");
    else
      writer.WriteString("0");
    writer.WriteEndElement();
    if (options.showIcons)
    {
      writer.WriteStartElement("Icon");
      writer.WriteStartElement("href");
      writer.WriteString("https://images.example/node.png");
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    this.WriteLabelStyle(writer, options);
    writer.WriteStartElement("BalloonStyle");
    writer.WriteStartElement("bgColor");
    string kmlColor = this.FormatKmlDrawingColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control, export.Opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LineStyle");
    double width = this.ToKmlWidth(((TGIS_ParamsFeature) export.Params.Marker).OutlineWidth);
    if (width <= 0.0 && options.extrudeShapes && options.useFill)
      width = 1.0;
    if (width > 0.0)
    {
      writer.WriteStartElement("color");
      writer.WriteString(this.FormatKmlColor(((TGIS_ParamsFeature) export.Params.Marker).OutlineColor, export.Opacity));
      writer.WriteEndElement();
    }
    writer.WriteStartElement("width");
    writer.WriteString(width.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Link style id is "ani_" plus the export name; frames override color and width per Placemark.
  /// </summary>
  private void WriteLinkStyle(
    XmlWriter writer,
    KmlExporter.ExportLayer export,
    KMLOptions.KmlOptionSet options)
  {
    writer.WriteStartElement("Style");
    writer.WriteAttributeString((string) null, "id", (string) null, "ani_" + export.Name);
    writer.WriteStartElement("IconStyle");
    writer.WriteStartElement("scale");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteEndElement();
    this.WriteLabelStyle(writer, options);
    writer.WriteStartElement("BalloonStyle");
    writer.WriteStartElement("bgColor");
    string kmlColor = this.FormatKmlDrawingColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control, export.Opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LineStyle");
    writer.WriteStartElement("width");
    double width = this.ToKmlWidth(export.Params.Line.Width);
    writer.WriteString(width.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Written only when the flood export is enabled; the polygon outline and fill colors come from
  /// the flood layer's area params with its opacity.
  /// </summary>
  private void WriteHglStyle(XmlWriter writer)
  {
    if (!this.formMain.ModelBridge.bool_2)
      return;
    writer.WriteStartElement("Style");
    writer.WriteAttributeString((string) null, "id", (string) null, "ani_" + this.formMain.GetTransectManager().FloodLayerName);
    writer.WriteStartElement("IconStyle");
    writer.WriteStartElement("scale");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LabelStyle");
    writer.WriteStartElement("scale");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("BalloonStyle");
    writer.WriteStartElement("bgColor");
    string kmlColor = this.FormatKmlDrawingColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control, this.hglExport.Opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LineStyle");
    double width = this.ToKmlWidth(((TGIS_ParamsFeature) this.hglExport.Params.Area).OutlineWidth);
    if (width > 0.0)
    {
      writer.WriteStartElement("color");
      writer.WriteString(this.FormatKmlColor(((TGIS_ParamsFeature) this.hglExport.Params.Area).OutlineColor, this.hglExport.Opacity));
      writer.WriteEndElement();
    }
    writer.WriteStartElement("width");
    writer.WriteString(width.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("PolyStyle");
    writer.WriteStartElement("color");
    writer.WriteString(this.FormatKmlColor(((TGIS_ParamsFeature) this.hglExport.Params.Area).Color, this.hglExport.Opacity));
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Written only when the difference style is enabled and the FVA layer exists in the viewer; the
  /// balloon is fully opaque and the outline follows the FVA marker params.
  /// </summary>
  private void WriteFvaStyle(XmlWriter writer, KMLOptions.KmlOptionSet options)
  {
    TGIS_LayerVector layer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(this.formMain.GetTransectManager().FvaLayerName);
    if (!this.formMain.ModelBridge.DifferenceStyle.IsEnabled || layer == null)
      return;
    writer.WriteStartElement("Style");
    writer.WriteAttributeString((string) null, "id", (string) null, "ani_" + this.formMain.GetTransectManager().FvaLayerName);
    writer.WriteStartElement("IconStyle");
    writer.WriteStartElement("scale");
    if (options.showIcons)
      writer.WriteString("1");
    else
      writer.WriteString("0");
    writer.WriteEndElement();
    if (options.showIcons)
    {
      writer.WriteStartElement("Icon");
      writer.WriteStartElement("href");
      writer.WriteString("https://images.example/node.png");
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteStartElement("LabelStyle");
    writer.WriteStartElement("scale");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("BalloonStyle");
    writer.WriteStartElement("bgColor");
    string kmlColor = this.FormatKmlDrawingColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control, (int) byte.MaxValue);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LineStyle");
    double width = this.ToKmlWidth(((TGIS_ParamsFeature) this.fvaExport.Params.Marker).OutlineWidth);
    if (width > 0.0)
    {
      writer.WriteStartElement("color");
      writer.WriteString(this.FormatKmlColor(((TGIS_ParamsFeature) this.fvaExport.Params.Marker).OutlineColor, this.fvaExport.Opacity));
      writer.WriteEndElement();
    }
    writer.WriteStartElement("width");
    writer.WriteString(width.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Skipped when the export has no items, which WriteAreaFrame also checks before writing.
  /// </summary>
  private void WriteAreaStyle(
    XmlWriter writer,
    KmlExporter.ExportLayer export,
    KMLOptions.KmlOptionSet options)
  {
    if (export.Items.Count <= 0)
      return;
    writer.WriteStartElement("Style");
    writer.WriteAttributeString((string) null, "id", (string) null, "ani_" + export.Name);
    writer.WriteStartElement("IconStyle");
    writer.WriteStartElement("scale");
    writer.WriteString("0");
    writer.WriteEndElement();
    writer.WriteEndElement();
    this.WriteLabelStyle(writer, options);
    writer.WriteStartElement("BalloonStyle");
    writer.WriteStartElement("bgColor");
    string kmlColor = this.FormatKmlDrawingColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control, export.Opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("LineStyle");
    double width = this.ToKmlWidth(((TGIS_ParamsFeature) export.Params.Area).OutlineWidth);
    if (width > 0.0)
    {
      writer.WriteStartElement("color");
      writer.WriteString(this.FormatKmlColor(((TGIS_ParamsFeature) export.Params.Area).OutlineColor, export.Opacity));
      writer.WriteEndElement();
    }
    writer.WriteStartElement("width");
    writer.WriteString(width.ToString());
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Chooses the exclusive frame range [firstFrame, lastFrame). It defaults to every result time,
  /// and is narrowed by binary search when MapPanel.method_169 supplies a time window that starts
  /// after the first time or ends before the last. One is added to the end index so the frame found
  /// for the end time is included, unless that index already equals the total.
  /// </summary>
  private void GetFrameRange(FileType fileType, out int firstFrame, out int lastFrame)
  {
    firstFrame = 0;
    lastFrame = fileType.NumPoints;
    DateTime startTime;
    DateTime endTime;
    if (!this.formMain.MapPanel.method_169(out startTime, out endTime))
      return;
    TimeSeriesType series = new TimeSeriesType();
    series.Time = fileType.TimeArray;
    DateTime boundary = series.Time[0];
    if (startTime > boundary)
      firstFrame = series.BinarySearchIndex(startTime, 0, series.Time.Length);
    boundary = series.Time[series.Time.Length - 1];
    if (!(endTime < boundary))
      return;
    int endIndex = series.BinarySearchIndex(endTime, firstFrame, series.Time.Length);
    if (endIndex < lastFrame)
      ++endIndex;
    lastFrame = endIndex;
  }

  /// <summary>
  /// Copies each subcatchment, node or link style's value range into the option's extrusion range
  /// fields, together with ln(x + 1) versions for positive values. Options of other layer types
  /// keep their own range.
  /// </summary>
  private void ApplyRendererRanges(List<KMLOptions.KmlOptionSet> optionsList)
  {
    if (optionsList == null || optionsList.Count <= 0)
      return;
    for (int index = 0; index < optionsList.Count; ++index)
    {
      KMLOptions.KmlOptionSet options = optionsList[index];
      int layerIndex = this.formMain.GetLayerNameIndex(options.layerName);
      LayerStyle style;
      if (layerIndex == 0 && this.formMain.IsSwmmEngine())
        style = this.formMain.ModelBridge.FirstStyle;
      else if (this.formMain.IsLayerTypeEnabled(layerIndex))
        style = this.formMain.ModelBridge.SecondStyle;
      else if (this.formMain.IsLayerTypeExtended(layerIndex))
        style = this.formMain.ModelBridge.ThirdStyle;
      else
        continue;
      options.maxValue = style.GetMinValue();
      options.minValue = style.GetMaxValue();
      options.logMaxValue = style.GetMinValue() <= 0.0 ? 0.0 : Math.Log(style.GetMinValue() + 1.0);
      options.logMinValue = style.GetMaxValue() <= 0.0 ? 0.0 : Math.Log(style.GetMaxValue() + 1.0);
    }
  }

  /// <summary>
  /// Writes a Folder of Placemarks for a node layer at one frame, using each item's value at that
  /// frame index. The color comes from the two-range split or the color ramp. The marker size may
  /// follow the value. When icons are off, a marker outline polygon is extruded by the scaled
  /// value. Items without a time series are skipped.
  /// </summary>
  private void WriteNodeFrame(
    int layerIndex,
    XmlWriter writer,
    int frame,
    KMLOptions.KmlOptionSet options)
  {
    KmlExporter.ExportLayer export = this.layerExports[layerIndex];
    if (export.Items.Count == 0)
      return;
    writer.WriteStartElement("Folder");
    writer.WriteStartElement("name");
    writer.WriteString(export.Name);
    writer.WriteEndElement();
    for (int index = 0; index < export.Items.Count; ++index)
    {
      KmlExporter.ExportItem item = export.Items[index];
      if (item.TimeSeries != null)
      {
        float value = item.TimeSeries.Value[frame];
        writer.WriteStartElement("Placemark");
        writer.WriteStartElement("name");
        writer.WriteString(item.Id);
        writer.WriteEndElement();
        // With ExportOnce set, descriptions are written only in frame 0, so later frames stay
        // small.
        if (options != null && options.exportLegend && (!export.ExportOnce || export.ExportOnce && frame == 0))
        {
          writer.WriteStartElement("description");
          writer.WriteCData(item.Description);
          writer.WriteEndElement();
        }
        writer.WriteStartElement("styleUrl");
        writer.WriteString("#ani_" + export.Name);
        writer.WriteEndElement();
        writer.WriteStartElement("Style");
        writer.WriteStartElement("PolyStyle");
        writer.WriteStartElement("color");
        int markerSize = export.Params.Marker.Size;
        Color color;
        bool highlight = false;
        // Two-range mode: values below Scale use the start color with marker size 140, other
        // values use the end color with size 400 and are highlighted.
        if (this.formMain.ModelBridge.SecondStyle.IsTwoRange)
        {
          if ((double) value < this.formMain.ModelBridge.SecondStyle.Scale)
          {
            color = this.formMain.ModelBridge.SecondStyle.StartColor;
            markerSize = 140;
          }
          else
          {
            color = this.formMain.ModelBridge.SecondStyle.EndColor;
            markerSize = 400;
            highlight = true;
          }
        }
        else
        {
          color = this.layerExports[layerIndex].ColorRamp.GetColor((double) value);
          // Size scaling maps the value linearly across the style's range onto marker sizes from
          // 140 to 400.
          if (this.formMain.ModelBridge.SecondStyle.UseSizeScaling)
            markerSize = (int) (((double) value - this.formMain.ModelBridge.SecondStyle.GetMaxValue()) * 260.0 / (this.formMain.ModelBridge.SecondStyle.GetMinValue() - this.formMain.ModelBridge.SecondStyle.GetMaxValue())) + 140;
        }
        string kmlColor = this.FormatKmlDrawingColor(color, export.Opacity);
        writer.WriteString(kmlColor);
        writer.WriteEndElement();
        writer.WriteEndElement();
        if (options.showIcons & highlight)
        {
          writer.WriteStartElement("IconStyle");
          writer.WriteStartElement("scale");
          writer.WriteString("3");
          writer.WriteEndElement();
          writer.WriteEndElement();
        }
        writer.WriteStartElement("LineStyle");
        writer.WriteStartElement("color");
        writer.WriteString(kmlColor);
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteStartElement("MultiGeometry");
        // Centroids were already converted to geographic in CreateExportLayer.
        TGIS_Point tgisPoint = item.Centroid;
        if (tgisPoint.X > -180.0 && tgisPoint.X < 180.0 && tgisPoint.Y > -90.0 && tgisPoint.Y < 90.0)
        {
          writer.WriteStartElement("Point");
          writer.WriteStartElement("coordinates");
          writer.WriteString(string.Format("\r\n              {0},{1},0", (object) tgisPoint.X, (object) tgisPoint.Y));
          writer.WriteEndElement();
          writer.WriteEndElement();
        }
        if (!options.showIcons)
        {
          double height = options == null || !options.extrudeShapes || !options.useFill ? 0.0 : this.ScaleExtrusion((double) value, options);
          writer.WriteStartElement("Polygon");
          if (options != null && options.extrudeShapes && (options.useFill && height > 0.0))
            this.WriteExtrudeRelative(writer);
          List<TGIS_Point> outline = this.BuildMarkerOutline(export.Params.Marker.Style, tgisPoint, markerSize, options);
          this.WriteOuterBoundary(writer, outline, height);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }
    writer.WriteEndElement();
  }

  /// <summary>
  /// Writes a Folder of Placemarks for a link layer at one frame. Color and width follow the value:
  /// widths 40 or 120 in two-range mode, or scaled linearly from 40 to 120, which ToKmlWidth turns
  /// into 2 to 6. Each LineString is extruded by the scaled value when enabled.
  /// </summary>
  private void WriteLinkFrame(
    int layerIndex,
    XmlWriter writer,
    int frame,
    KMLOptions.KmlOptionSet options)
  {
    KmlExporter.ExportLayer export = this.layerExports[layerIndex];
    if (export.Items.Count == 0)
      return;
    writer.WriteStartElement("Folder");
    writer.WriteStartElement("name");
    writer.WriteString(export.Name);
    writer.WriteEndElement();
    for (int index = 0; index < export.Items.Count; ++index)
    {
      KmlExporter.ExportItem item = export.Items[index];
      if (item.TimeSeries != null)
      {
        float value = item.TimeSeries.Value[frame];
        writer.WriteStartElement("Placemark");
        writer.WriteStartElement("name");
        writer.WriteString(item.Id);
        writer.WriteEndElement();
        if (options != null && options.exportLegend && (!export.ExportOnce || export.ExportOnce && frame == 0))
        {
          writer.WriteStartElement("description");
          writer.WriteCData(item.Description);
          writer.WriteEndElement();
        }
        writer.WriteStartElement("styleUrl");
        writer.WriteString("#ani_" + export.Name);
        writer.WriteEndElement();
        writer.WriteStartElement("Style");
        writer.WriteStartElement("LineStyle");
        int lineWidth = export.Params.Line.Width;
        Color color;
        if (this.formMain.ModelBridge.ThirdStyle.IsTwoRange)
        {
          if ((double) value < this.formMain.ModelBridge.ThirdStyle.Scale)
          {
            color = this.formMain.ModelBridge.ThirdStyle.StartColor;
            if (this.formMain.ModelBridge.ThirdStyle.UseSizeScaling)
              lineWidth = 40;
          }
          else
          {
            color = this.formMain.ModelBridge.ThirdStyle.EndColor;
            if (this.formMain.ModelBridge.ThirdStyle.UseSizeScaling)
              lineWidth = 120;
          }
        }
        else
        {
          color = this.layerExports[5].ColorRamp.GetColor((double) value);
          if (this.formMain.ModelBridge.ThirdStyle.UseSizeScaling)
            lineWidth = (int) (((double) value - this.formMain.ModelBridge.ThirdStyle.GetMaxValue()) * 80.0 / (this.formMain.ModelBridge.ThirdStyle.GetMinValue() - this.formMain.ModelBridge.ThirdStyle.GetMaxValue())) + 40;
        }
        double width = this.ToKmlWidth(lineWidth);
        // Color is written only when the computed width is positive.
        if (width > 0.0)
        {
          string kmlColor = this.FormatKmlDrawingColor(color, export.Opacity);
          writer.WriteStartElement("color");
          writer.WriteString(kmlColor);
          writer.WriteEndElement();
        }
        writer.WriteStartElement("width");
        writer.WriteString(width.ToString());
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteStartElement("MultiGeometry");
        if (options.exportAnimation)
        {
          TGIS_Point tgisPoint = item.Centroid;
          if (tgisPoint.X > -180.0 && tgisPoint.X < 180.0 && tgisPoint.Y > -90.0 && tgisPoint.Y < 90.0)
          {
            writer.WriteStartElement("Point");
            writer.WriteStartElement("coordinates");
            writer.WriteString(string.Format("\r\n              {0},{1},0", (object) tgisPoint.X, (object) tgisPoint.Y));
            writer.WriteEndElement();
            writer.WriteEndElement();
          }
        }
        double height = options == null || !options.extrudeShapes || !options.useFill ? 0.0 : this.ScaleExtrusion((double) value, options);
        writer.WriteStartElement("LineString");
        if (options != null && options.extrudeShapes && (options.useFill && height > 0.0))
          this.WriteExtrudeRelative(writer);
        writer.WriteStartElement("coordinates");
        StringBuilder coordinates = new StringBuilder();
        coordinates.AppendLine();
        for (int pointIndex = 0; pointIndex < item.Points.Count; ++pointIndex)
          coordinates.AppendLine(string.Format("               {0},{1},{2}", (object) item.Points[pointIndex].X, (object) item.Points[pointIndex].Y, (object) height));
        writer.WriteString(coordinates.ToString());
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }
    writer.WriteEndElement();
  }

  /// <summary>
  /// Writes a Folder of subcatchment or runoff Placemarks for one frame. Each value comes from
  /// MapPanel.method_177 at the frame time, the color from the two-range split or the color ramp,
  /// and the polygon is the item's stored outline, extruded by the scaled value.
  /// </summary>
  private void WriteAreaFrame(
    XmlWriter writer,
    KmlExporter.ExportLayer export,
    int frame,
    KMLOptions.KmlOptionSet options)
  {
    if (export == null || export.Items.Count == 0)
      return;
    writer.WriteStartElement("Folder");
    writer.WriteStartElement("name");
    writer.WriteString(options.caption);
    writer.WriteEndElement();
    for (int index = 0; index < export.Items.Count; ++index)
    {
      KmlExporter.ExportItem item = export.Items[index];
      if (item.TimeSeries != null)
      {
        float value = this.formMain.MapPanel.method_177(item.TimeSeries, frame, this.outputFile.TimeArray);
        writer.WriteStartElement("Placemark");
        writer.WriteStartElement("name");
        writer.WriteString(item.Id);
        writer.WriteEndElement();
        if (options != null && options.exportLegend && (!export.ExportOnce || export.ExportOnce && frame == 0))
        {
          writer.WriteStartElement("description");
          writer.WriteCData(item.Description);
          writer.WriteEndElement();
        }
        writer.WriteStartElement("styleUrl");
        writer.WriteString("#ani_" + options.layerName);
        writer.WriteEndElement();
        writer.WriteStartElement("Style");
        writer.WriteStartElement("PolyStyle");
        writer.WriteStartElement("color");
        Color color;
        if (this.formMain.ModelBridge.FirstStyle.IsTwoRange)
        {
          if ((double) value < this.formMain.ModelBridge.FirstStyle.Scale)
            color = this.formMain.ModelBridge.FirstStyle.StartColor;
          else
            color = this.formMain.ModelBridge.FirstStyle.EndColor;
        }
        else
          color = export.ColorRamp.GetColor((double) value);
        string kmlColor = this.FormatKmlDrawingColor(color, export.Opacity);
        writer.WriteString(kmlColor);
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteStartElement("MultiGeometry");
        if (options.exportAnimation)
        {
          TGIS_Point tgisPoint = item.Centroid;
          if (tgisPoint.X > -180.0 && tgisPoint.X < 180.0 && tgisPoint.Y > -90.0 && tgisPoint.Y < 90.0)
          {
            writer.WriteStartElement("Point");
            writer.WriteStartElement("coordinates");
            writer.WriteString(string.Format("\r\n              {0},{1},0", (object) tgisPoint.X, (object) tgisPoint.Y));
            writer.WriteEndElement();
            writer.WriteEndElement();
          }
        }
        double height = options != null ? (!options.extrudeShapes || !options.useFill ? 0.0 : this.ScaleExtrusion((double) value, options)) : 0.0;
        writer.WriteStartElement("Polygon");
        if (options != null && options.extrudeShapes && (options.useFill && height > 0.0))
          this.WriteExtrudeRelative(writer);
        this.WriteOuterBoundary(writer, item.Points, height);
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }
    writer.WriteEndElement();
  }

  /// <summary>
  /// Finds the first function of the file with the given category and the style's LowLabel type. It
  /// is loaded when needed, and the style's range is updated only on that first load. A missing
  /// function shows a message and returns false.
  /// </summary>
  private bool TryFindFunction(
    LayerStyle style,
    string category,
    FileType fileType,
    out int functionIndex)
  {
    functionIndex = -1;
    int index;
    for (index = 0; index < fileType.Fns.Count; ++index)
    {
      FunctionType function = fileType.Fns[index];
      if (function.CategoryIs(category) && function.TypeIs(style.LowLabel))
      {
        if (!function.Loaded)
        {
          function.Load(index);
          this.UpdateFunctionRange(style, function);
        }
        break;
      }
    }
    if (index >= fileType.Fns.Count)
    {
      FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2129"), (object) style.LowLabel), MessageBoxIcon.Hand);
      return false;
    }
    functionIndex = index;
    return true;
  }

  /// <summary>
  /// Writes one hydraulic grade profile Placemark per conduit chain, and nothing when there are no
  /// chains.
  /// </summary>
  private void WriteHglFrame(XmlWriter writer)
  {
    if (this.formMain.GetTransectManager().conduitChains == null || this.formMain.GetTransectManager().conduitChains.Count == 0)
      return;
    writer.WriteStartElement("Folder");
    writer.WriteStartElement("name");
    writer.WriteString(this.formMain.GetTransectManager().FloodLayerName);
    writer.WriteEndElement();
    for (int index = 0; index < this.formMain.GetTransectManager().conduitChains.Count; ++index)
      this.WriteHglProfile(writer, this.formMain.GetTransectManager().conduitChains[index]);
    writer.WriteEndElement();
  }

  /// <summary>
  /// Builds the 2D cells export from the mesh layer returned by GetMeshBuilder().method_43. Cells
  /// join the result locations through their JunName field, compared without case. Each item keeps
  /// the first part's vertices, its centroid, its Area and a description. The color ramp spans the
  /// lowest minimum and highest maximum over matched cells, each multiplied by Area when
  /// MapPanel.int_20 is 2.
  /// </summary>
  private void PrepareCellsExport(KMLOptions.KmlOptionSet options)
  {
    Dictionary<string, int> locationIndex = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
    TGIS_LayerVector layer;
    if (!this.formMain.GetMeshBuilder().method_43(out layer))
      return;
    options?.LoadStoredSettings(layer);
    this.cellsExport = new KmlExporter.ExportLayer(layer);
    this.cellsExport.Opacity = layer.Transparency * (int) byte.MaxValue / 100;
    this.cellsExport.ExportOnce = AppHelpers.ReadRegistryBool("Google", layer.Name, "Export Once", true);
    FunctionType function = this.formMain.MapPanel.method_160();
    if (function == null || function.Locations == null)
      return;
    for (int index = 0; index < function.Locations.Count; ++index)
    {
      TimeSeriesType location = function.Locations[index];
      // Dictionary.Add throws on a location ID already present (ignoring case);
      // PrepareLayerExports catches that and stops the animation.
      locationIndex.Add(location.ID, index);
    }
    double minValue = double.MaxValue;
    double maxValue = double.MinValue;
    List<long> shapeUidList = AppHelpers.GetAllShapeIds(layer);
    for (int index = 0; index < shapeUidList.Count; ++index)
    {
      TGIS_Shape mutableShape = layer.GetShape(shapeUidList[index]);
      TGIS_Shape tgisShape = mutableShape.MakeEditable();
      string junctionName = AppHelpers.GetShapeFieldString(tgisShape, "JunName");
      if (locationIndex.ContainsKey(junctionName))
      {
        int position;
        locationIndex.TryGetValue(junctionName, out position);
        string name = ShapeExtensions.GetName(tgisShape);
        KmlExporter.ExportItem item = new KmlExporter.ExportItem(name);
        item.TimeSeries = function.Locations[position];
        item.Area = AppHelpers.ToDoubleOrZero(tgisShape.GetField("Area"));
        int partSize = tgisShape.GetPartSize(0);
        for (int pointIndex = 0; pointIndex < partSize; ++pointIndex)
        {
          TGIS_Point point = tgisShape.GetPoint(0, pointIndex);
          if (this.isProjected)
            point = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(point);
          item.Points.Add(point);
        }
        TGIS_Point tgisPoint = tgisShape.Centroid();
        if (this.isProjected)
          tgisPoint = ((TGIS_CSCoordinateSystem) this.projectedCs).ToGeocs(tgisPoint);
        item.Centroid = tgisPoint;
        item.Description = options?.GetInfoBuilder()?.BuildDescriptionHtml(tgisShape, this.kmlSettings);
        this.cellsExport.Items.Add(item);
        TimeSeriesType series = function.Locations[position];
        // The series' min and max are computed on demand before they are read.
        if (!series.MaxMinSet)
          series.UpdateMinMax();
        double low = series.MinValue;
        if (this.formMain.MapPanel.int_20 == 2)
          low *= item.Area;
        if (low < minValue)
          minValue = low;
        double high = series.MaxValue;
        if (this.formMain.MapPanel.int_20 == 2)
          high *= item.Area;
        if (high > maxValue)
          maxValue = high;
      }
    }
    // The final argument is true here, while every other ramp is built with false.
    this.cellsExport.ApplyColorRamp(this.formMain.ModelBridge.FifthStyle, minValue, maxValue, true);
  }

  /// <summary>
  /// Writes one frame of 2D cells. In ramp mode, cells whose value is 0.001 or less get no
  /// Placemark; two-range mode writes every cell. A value is multiplied by the cell area when
  /// MapPanel.int_20 is 2, and unloaded series count as 0.
  /// </summary>
  private void WriteCellsFrame(XmlWriter writer, int frame, KMLOptions.KmlOptionSet options)
  {
    if (this.formMain.MapPanel.functionType_2 == null || this.cellsExport == null)
      return;
    writer.WriteStartElement("Folder");
    writer.WriteStartElement("name");
    writer.WriteString("2D cells");
    writer.WriteEndElement();
    for (int index = 0; index < this.cellsExport.Items.Count; ++index)
    {
      KmlExporter.ExportItem item = this.cellsExport.Items[index];
      if (item.TimeSeries != null)
      {
        TimeSeriesType timeSeries = item.TimeSeries;
        double value;
        if (timeSeries.IsLoaded && timeSeries.Value != null)
        {
          value = (double) timeSeries.Value[frame];
          if (this.formMain.MapPanel.int_20 == 2)
            value *= item.Area;
        }
        else
          value = 0.0;
        Color color;
        if (this.formMain.ModelBridge.FifthStyle.IsTwoRange)
        {
          if (value < this.formMain.ModelBridge.FifthStyle.Scale)
            color = this.formMain.ModelBridge.FifthStyle.StartColor;
          else
            color = this.formMain.ModelBridge.FifthStyle.EndColor;
        }
        else
        {
          if (value <= 0.001)
            continue;
          color = this.cellsExport.ColorRamp.GetColor(value);
        }
        writer.WriteStartElement("Placemark");
        writer.WriteStartElement("name");
        writer.WriteString(item.Id);
        writer.WriteEndElement();
        if (options != null && options.exportLegend && (!this.cellsExport.ExportOnce || this.cellsExport.ExportOnce && frame == 0))
        {
          writer.WriteStartElement("description");
          writer.WriteCData(item.Description);
          writer.WriteEndElement();
        }
        writer.WriteStartElement("styleUrl");
        writer.WriteString("#ani_2D cells");
        writer.WriteEndElement();
        writer.WriteStartElement("Style");
        writer.WriteStartElement("PolyStyle");
        writer.WriteStartElement("color");
        string kmlColor = this.FormatKmlDrawingColor(color, this.cellsExport.Opacity);
        writer.WriteString(kmlColor);
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteStartElement("MultiGeometry");
        if (options.exportAnimation)
        {
          TGIS_Point tgisPoint = item.Centroid;
          if (tgisPoint.X > -180.0 && tgisPoint.X < 180.0 && tgisPoint.Y > -90.0 && tgisPoint.Y < 90.0)
          {
            writer.WriteStartElement("Point");
            writer.WriteStartElement("coordinates");
            writer.WriteString(string.Format("\r\n              {0},{1},0", (object) tgisPoint.X, (object) tgisPoint.Y));
            writer.WriteEndElement();
            writer.WriteEndElement();
          }
        }
        // The value variable is reused as the extrusion height from here on.
        if (options != null && options.extrudeShapes && options.useFill)
          value = this.ScaleExtrusion(value, options);
        else
          value = 0.0;
        writer.WriteStartElement("Polygon");
        if (options != null && options.extrudeShapes && (options.useFill && value > 0.0))
          this.WriteExtrudeRelative(writer);
        this.WriteOuterBoundary(writer, item.Points, value);
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }
    writer.WriteEndElement();
  }

  /// <summary>
  /// Writes the FVA samples for one frame. Each transect's water level is interpolated from its
  /// upstream and downstream elevations and lowered by each sample's offset. Example: upstream 100,
  /// downstream 90, Distance3 25, transect offset 50 and sample Offset 2 give 100 - 10 * 0.5 - 2 =
  /// 93. Names missing from the elevation map count as 0. Polygon FVA layers are written as shapes,
  /// other layers as markers.
  /// </summary>
  private void WriteFvaFrame(XmlWriter writer, KMLOptions.KmlOptionSet options)
  {
    if (this.formMain.GetTransectManager().conduitsWithSamples == null || this.formMain.GetTransectManager().conduitsWithSamples.Count == 0)
      return;
    writer.WriteStartElement("Folder");
    writer.WriteStartElement("name");
    writer.WriteString(this.formMain.GetTransectManager().FvaLayerName);
    writer.WriteEndElement();
    TGIS_LayerVector layer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(this.formMain.GetTransectManager().FvaLayerName);
    bool isPolygonLayer = layer != null && layer.DefaultShapeType == TGIS_ShapeType.Polygon;
    foreach (Transect transect in this.formMain.GetTransectManager().conduitsWithSamples.Values)
    {
      if (transect.sections != null && transect.sections.Count != 0)
      {
        double upstreamElevation;
        this.formMain.GetTransectManager().elevationByName.TryGetValue(transect.upstreamShapeName, out upstreamElevation);
        double downstreamElevation;
        this.formMain.GetTransectManager().elevationByName.TryGetValue(transect.downstreamShapeName, out downstreamElevation);
        for (int index = 0; index < transect.sections.Count; ++index)
        {
          double drop = upstreamElevation - downstreamElevation;
          double level = Math.Round(upstreamElevation - drop * transect.sections[index].Distance3 / transect.offset - transect.sections[index].Offset, 3);
          if (isPolygonLayer)
            this.WriteFvaPolygon(writer, transect.sections[index], level, layer);
          else
            this.WriteFvaMarker(writer, options, transect.sections[index], level);
        }
      }
    }
    writer.WriteEndElement();
  }

  /// <summary>
  /// Writes one FVA sample marker. Levels below the difference style's Offset use the start color,
  /// small size and minimum height. Levels from Offset to Scale use the mid color, and higher
  /// levels the end color, both at large size, full height and highlighted.
  /// </summary>
  private void WriteFvaMarker(
    XmlWriter writer,
    KMLOptions.KmlOptionSet options,
    TransectManager2.TransectSample sample,
    double level)
  {
    if (writer == null || sample == null)
      return;
    writer.WriteStartElement("Placemark");
    writer.WriteStartElement("styleUrl");
    writer.WriteString("#ani_" + this.formMain.GetTransectManager().FvaLayerName);
    writer.WriteEndElement();
    writer.WriteStartElement("Style");
    writer.WriteStartElement("PolyStyle");
    writer.WriteStartElement("color");
    Color color;
    int markerSize;
    string kmlColor;
    double height;
    bool highlight;
    if (level < this.formMain.ModelBridge.DifferenceStyle.Offset)
    {
      color = this.formMain.ModelBridge.DifferenceStyle.StartColor;
      markerSize = 140;
      height = options.minExtrude;
      highlight = false;
    }
    else if (level >= this.formMain.ModelBridge.DifferenceStyle.Offset && level <= this.formMain.ModelBridge.DifferenceStyle.Scale)
    {
      color = this.formMain.ModelBridge.DifferenceStyle.MidColor;
      markerSize = 400;
      height = (double) options.extrudeHeight + options.minExtrude;
      highlight = true;
    }
    else
    {
      color = this.formMain.ModelBridge.DifferenceStyle.EndColor;
      markerSize = 400;
      height = (double) options.extrudeHeight + options.minExtrude;
      highlight = true;
    }
    kmlColor = this.FormatKmlDrawingColor(color, this.fvaExport.Opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    if (options.showIcons & highlight)
    {
      writer.WriteStartElement("IconStyle");
      writer.WriteStartElement("scale");
      writer.WriteString("3");
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteStartElement("MultiGeometry");
    writer.WriteStartElement("Point");
    writer.WriteStartElement("coordinates");
    writer.WriteString(string.Format("\r\n              {0},{1},0", (object) sample.Location.X, (object) sample.Location.Y));
    writer.WriteEndElement();
    writer.WriteEndElement();
    if (!options.showIcons)
    {
      writer.WriteStartElement("Polygon");
      // Unlike WriteExtrudeRelative, this extrusion also writes the tessellate flag.
      if (options != null && options.extrudeShapes && (options.useFill && height > 0.0))
      {
        writer.WriteStartElement("extrude");
        writer.WriteString("1");
        writer.WriteEndElement();
        writer.WriteStartElement("tessellate");
        writer.WriteString("1");
        writer.WriteEndElement();
        writer.WriteStartElement("altitudeMode");
        writer.WriteString("relativeToGround");
        writer.WriteEndElement();
      }
      List<TGIS_Point> outline = this.BuildMarkerOutline(this.fvaExport.Params.Marker.Style, sample.Location, markerSize, options);
      this.WriteOuterBoundary(writer, outline, height);
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Writes the FVA layer shape of one sample as a Placemark colored by the same three level bands
  /// as WriteFvaMarker. Its rings keep the source vertex order, holes are grouped under each outer
  /// ring, and everything sits at height 0. Samples whose shape is missing are skipped.
  /// </summary>
  private void WriteFvaPolygon(
    XmlWriter writer,
    TransectManager2.TransectSample sample,
    double level,
    TGIS_LayerVector layer)
  {
    if (writer == null || sample == null || layer == null)
      return;
    TGIS_Shape mutableShape = layer.GetShape(sample.Uid);
    if (mutableShape == null)
      return;
    TGIS_Shape tgisShape = mutableShape.MakeEditable();
    writer.WriteStartElement("Placemark");
    writer.WriteStartElement("styleUrl");
    writer.WriteString("#ani_" + this.formMain.GetTransectManager().FvaLayerName);
    writer.WriteEndElement();
    writer.WriteStartElement("Style");
    double width = this.ToKmlWidth(((TGIS_ParamsFeature) tgisShape.Params.Area).OutlineWidth);
    if (width > 0.0)
    {
      writer.WriteStartElement("LineStyle");
      writer.WriteStartElement("color");
      writer.WriteString(this.FormatKmlColor(((TGIS_ParamsFeature) tgisShape.Params.Area).OutlineColor, ((TGIS_Layer) tgisShape.Layer).Transparency * (int) byte.MaxValue / 100));
      writer.WriteEndElement();
      writer.WriteStartElement("width");
      writer.WriteString(width.ToString());
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    writer.WriteStartElement("PolyStyle");
    writer.WriteStartElement("color");
    Color color;
    if (level < this.formMain.ModelBridge.DifferenceStyle.Offset)
      color = this.formMain.ModelBridge.DifferenceStyle.StartColor;
    else if (level >= this.formMain.ModelBridge.DifferenceStyle.Offset && level <= this.formMain.ModelBridge.DifferenceStyle.Scale)
      color = this.formMain.ModelBridge.DifferenceStyle.MidColor;
    else
      color = this.formMain.ModelBridge.DifferenceStyle.EndColor;
    string kmlColor = this.FormatKmlDrawingColor(color, this.fvaExport.Opacity);
    writer.WriteString(kmlColor);
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.WriteStartElement("MultiGeometry");
    writer.WriteStartElement("Point");
    writer.WriteStartElement("coordinates");
    writer.WriteString(string.Format("\r\n              {0},{1},0", (object) sample.Location.X, (object) sample.Location.Y));
    writer.WriteEndElement();
    writer.WriteEndElement();
    int numParts = tgisShape.GetNumParts();
    for (int index = 0; index < numParts; ++index)
    {
      writer.WriteStartElement("Polygon");
      List<TGIS_Point> points = this.GetPartPoints(tgisShape, false, index);
      this.WriteOuterBoundary(writer, points, 0.0);
      while (index + 1 < numParts && ShapeExtensions.IsPartOutside(tgisShape, index + 1))
      {
        ++index;
        List<TGIS_Point> innerPoints = this.GetPartPoints(tgisShape, false, index);
        this.WriteInnerBoundary(writer, innerPoints, 0.0);
      }
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Adds each location's value at the frame into elevationByName; the caller clears the map first,
  /// and a location ID repeated within the function would make Add throw.
  /// </summary>
  private void FillElevations(FunctionType function, int frame)
  {
    for (int index = 0; index < function.Locations.Count; ++index)
    {
      TimeSeriesType location = function.Locations[index];
      this.formMain.GetTransectManager().elevationByName.Add(location.ID, (double) location.Value[frame]);
    }
  }

  /// <summary>
  /// Writes a profile's grade line as one ground-level Polygon, skipping profiles that yield no
  /// points.
  /// </summary>
  private void WriteHglProfile(XmlWriter writer, HydraulicProfile profile)
  {
    List<TGIS_Point> tgisPointList = profile.BuildHglProfile(true).GetGeoPoints();
    if (tgisPointList.Count <= 0)
      return;
    writer.WriteStartElement("Placemark");
    writer.WriteStartElement("styleUrl");
    writer.WriteString("#ani_" + this.formMain.GetTransectManager().FloodLayerName);
    writer.WriteEndElement();
    writer.WriteStartElement("Polygon");
    this.WriteOuterBoundary(writer, tgisPointList, 0.0);
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// One layer prepared for animation: name, params, alpha, per-shape items and a color ramp built
  /// from a layer style.
  /// </summary>
  internal class ExportLayer
  {
    internal string Name;
    internal TGIS_ParamsSectionVector Params;
    internal int Opacity;
    internal List<KmlExporter.ExportItem> Items;
    internal bool ExportOnce;
    internal BrushCache ColorRamp;

    /// <summary>
    /// A null layer leaves Name and Params null and Opacity 0, which CreateRadarExport then fills
    /// in.
    /// </summary>
    internal ExportLayer(TGIS_LayerVector layer)
    {
      if (layer != null)
      {
        this.Name = layer.Name;
        this.Params = layer.Params;
        this.Opacity = layer.Transparency * (int) byte.MaxValue / 100;
      }
      this.Items = new List<KmlExporter.ExportItem>();
      this.ColorRamp = new BrushCache();
    }

    /// <summary>
    /// Sets the style range and then builds the ramp with the current Opacity, so Opacity must hold
    /// its final value before this call.
    /// </summary>
    internal void ApplyColorRamp(LayerStyle style, double min, double max, bool flag)
    {
      style.SetRange(max, min);
      this.ColorRamp.Build(this.Opacity, style, flag);
    }

    /// <summary>
    /// Converts each item's centroid and points from projected to geographic coordinates in place;
    /// calling it twice would convert twice.
    /// </summary>
    internal void ConvertToGeographic(TGIS_CSProjectedCoordinateSystem coordinateSystem)
    {
      for (int itemIndex = 0; itemIndex < this.Items.Count; ++itemIndex)
      {
        this.Items[itemIndex].Centroid = ((TGIS_CSCoordinateSystem) coordinateSystem).ToGeocs(this.Items[itemIndex].Centroid);
        for (int pointIndex = 0; pointIndex < this.Items[itemIndex].Points.Count; ++pointIndex)
          this.Items[itemIndex].Points[pointIndex] = ((TGIS_CSCoordinateSystem) coordinateSystem).ToGeocs(this.Items[itemIndex].Points[pointIndex]);
      }
    }
  }

  /// <summary>
  /// One shape matched to a result location, with the data each frame writer needs.
  /// </summary>
  internal class ExportItem
  {
    internal string Id;
    internal TGIS_Point Centroid;
    internal List<TGIS_Point> Points;
    internal string Description;
    internal TimeSeriesType TimeSeries;
    internal double Area;

    internal ExportItem(string id)
    {
      this.Id = id;
      this.Points = new List<TGIS_Point>();
    }

    /// <summary>
    /// Copies only the first part's vertices, in projected coordinates; CreateExportLayer converts
    /// them afterwards.
    /// </summary>
    internal void CopyShapePoints(TGIS_Shape shape)
    {
      int partSize = shape.GetPartSize(0);
      for (int index = 0; index < partSize; ++index)
      {
        TGIS_Point point = shape.GetPoint(0, index);
        this.Points.Add(point);
      }
    }
  }

  /// <summary>
  /// Style recorded while painting: point shapes fill FillColor and MarkerSize, polygons FillColor,
  /// OutlineWidth and Pattern, arcs FillColor (the line color) and OutlineWidth.
  /// </summary>
  internal class ShapeStyle
  {
    internal TGIS_Color FillColor;
    internal int OutlineWidth;
    internal int MarkerSize;
    internal TGIS_BrushStyle Pattern;
  }

  /// <summary>
  /// Carries the exporter and the shared progress counter into the Parallel.For delegate, which
  /// writes one frame file per call.
  /// </summary>
  private sealed class FrameExportState
  {
    public KmlExporter Exporter;
    public ProgressCounter Progress;

    internal void ExportFrameInParallel(int frame)
    {
      string frameFile = this.Exporter.GetFrameFileName(frame);
      this.Exporter.ExportFrame(frame, frameFile);
      this.Progress.Increment(0);
    }
  }
}
