/*
 * Runs the layer list panel with its right-click layer menu. Below it sits a one-button toolbar
 * that picks a web tile background layer for the main form's map viewer. The constructor builds
 * the gallery, the layer commands, the built-in tile sources and the custom tile sources read from
 * an ini-style file, then fills the drop-down menu. A tile choice flows ActivateTileCommand →
 * BusyTimer_Tick (while the viewer is busy) → ApplyTileCommand, which swaps the one web tiles
 * layer and keeps the visible extent; ResetWebTiles takes it away again. The methods share state
 * through formMain, whose viewer, map panel and coordinate system they read and change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class LayerControl : UserControl
{
    internal const int LayerCode = 3785;

    /// <summary>
    /// Layer name of the built-in tile source. SelectTileLayer compares incoming names against it
    /// with a case-sensitive ==.
    /// </summary>
    internal const string OsmTilesKey = "osm_tiles";

    internal const string BingMapTilesKey = "bingMap_tiles";

    /// <summary>
    /// Besides naming the layer, CreateBuiltInTiles puts this key in place of BingMapTilesKey
    /// inside the copied source string.
    /// </summary>
    private const string BingMapAerialTilesKey = "bingMapAR_tiles";

    private const string BingMapRoadTilesKey = "bingMapRoad_tiles";

    private FormMain formMain;

    internal LayerGalleryPanel layerGallery;

    private TimedContextMenu layerContextMenu;

    private NCommand removeLayerCommand;

    private NCommand saveLayerCommand;

    private NCommand lockCommand;

    private NCommand orderCommand;

    private NCommand moveToTopCommand;

    private NCommand moveUpCommand;

    private NCommand moveDownCommand;

    private NCommand moveToBottomCommand;

    private NCommand restructureCommand;

    private NCommand reprojectCommand;

    private NCommand georeferenceCommand;

    private NCommand exportLayerCommand;

    private NCommand openFolderCommand;

    private NCommand openDocumentCommand;

    private StyledToolbar tilesToolbar;

    /// <summary>
    /// The single owner-drawn drop-down button on the tiles toolbar. Its Tag holds the
    /// WebTileLayerInfo now shown (null for the "no tiles" face), and several methods read that Tag
    /// to learn the current choice.
    /// </summary>
    private NCommand webTilesCommand;

    private NCommand osmCommand;

    private NCommand bingCommand;

    private NCommand bingHybridCommand;

    private NCommand bingRoadsCommand;

    private NCommand customTilesCommand;

    private NCommand noTilesCommand;

    private WebTileLayerInfo osmTiles;

    private WebTileLayerInfo bingTiles;

    private WebTileLayerInfo bingHybridTiles;

    private WebTileLayerInfo bingRoadTiles;

    /// <summary>
    /// User-defined tile sources keyed by LayerName. Keys compare case-insensitively, so "Topo" and
    /// "topo" count as one entry.
    /// </summary>
    private Dictionary<string, WebTileLayerInfo> customTiles;

    private NCommand exportTilesCommand;

    /// <summary>
    /// Polls every 200 ms while the viewer is busy. Its Tag holds the tile command waiting to be
    /// applied.
    /// </summary>
    private Timer busyTimer;

    private System.ComponentModel.IContainer components;

    private NUIPanel pnlMain;

    internal PanelHeader layerHeader;

    private NUIPanel pnlBottom;

    /// <summary>
    /// The order of steps matters. The built-in tile infos must exist before CreateTileCommands
    /// puts their references into command Tags. formMain must be set before CreateTileCommands
    /// writes windowColor and draws the no-tiles image. ApplyLocalizedText reads commands made by
    /// CreateLayerCommands and CreateTileCommands. Any exception is only written to the console, so
    /// the control can be left half built.
    /// </summary>
    public LayerControl()
    {
        try
        {
            InitializeComponent();
            CreateLayerCommands();
            layerGallery = new LayerGalleryPanel();
            pnlMain.Controls.Add(layerGallery);
            // The gallery is not docked. LayerControl_Resize sizes it by hand to 2 pixels less
            // than pnlMain on each axis.
            layerGallery.Dock = DockStyle.None;
            layerGallery.Location = new Point(0, 0);
            layerGallery.StrokeInfo.Draw = false;
            layerGallery.ItemLayout = GalleryPanelLayout.List;
            layerGallery.BringToFront();
            layerGallery.AddLayerSelected(new LayerGalleryPanel.LayerSelectedHandler(LayerGallery_LayerSelected));
            layerGallery.MouseUp += LayerGallery_MouseUp;
            Resize += LayerControl_Resize;
            tilesToolbar = new StyledToolbar()
            {
                HasPadding = true
            };
            pnlBottom.Controls.Add(tilesToolbar);
            tilesToolbar.Dock = DockStyle.Top;
            pnlBottom.Border.Style = BorderStyle3D.Flat;
            formMain = AppContext.MainForm;
            // Runs after the gallery and the toolbar are added, so both get the focus hook.
            // Controls added later do not.
            HookMouseDown(this);
            pnlBottom.BackColor = Color.White;
            CreateBuiltInTiles();
            CreateTileCommands();
            LoadCustomTiles();
            RebuildTileMenu();
            exportTilesCommand = new NCommand();
            exportTilesCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.exportImg16;
            exportTilesCommand.Click += ExportTilesCommand_Click;
            ApplyLocalizedText();
            // The button starts on the "no tiles" face. It has no tile tag and is unchecked until
            // a source is chosen.
            ShowTileCommand(noTilesCommand);
            busyTimer = new Timer();
            busyTimer.Interval = 200;
            busyTimer.Tick += BusyTimer_Tick;
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// A missing file leaves the dictionary empty. If parsing throws, the exception is only logged,
    /// and entries added before the failing line stay in the dictionary.
    /// </summary>
    private void LoadCustomTiles()
    {
        customTiles = new Dictionary<string, WebTileLayerInfo>(StringComparer.InvariantCultureIgnoreCase);
        string path = GetCustomTilesPath();
        if (File.Exists(path))
        {
            try
            {
                ParseTileLines(File.ReadAllLines(path), customTiles);
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Reads an ini-style list. Each trimmed line of the form "[...]" starts a new section, and the
    /// text inside the brackets is ignored. Later lines feed that section's ParseLine. Lines before
    /// the first bracket line feed a separate header entry. Lines shorter than 3 characters after
    /// trimming are skipped. A section is stored when the next bracket line arrives or at the end,
    /// and only if IsComplete.
    /// </summary>
    internal static void ParseTileLines(string[] lines, Dictionary<string, WebTileLayerInfo> tiles)
    {
        WebTileLayerInfo section = null;
        WebTileLayerInfo header = new WebTileLayerInfo();
        int i = 0;
        while (i < lines.Length)
        {
            string text = lines[i];
            if (!string.IsNullOrEmpty(text))
            {
                text = text.Trim();
                if (text.Length >= 3)
                {
                    // A trimmed line needs at least 3 characters here, so "[]" is too short to
                    // start a section.
                    if (text[0] == '[' && text[text.Length - 1] == ']')
                    {
                        AddTileInfo(section, tiles);
                        section = new WebTileLayerInfo();
                    }
                    else if (section != null)
                    {
                        section.ParseLine(text);
                    }
                    else
                    {
                        header.ParseLine(text);
                    }
                }
            }
            i++;
        }
        // The header entry is added after every section except the last one, so if names clash the
        // header can get the numbered name.
        AddTileInfo(header, tiles);
        AddTileInfo(section, tiles);
    }

    /// <summary>
    /// Null or incomplete infos are dropped without notice. If the name clashes, the info's own
    /// LayerName is rewritten before insertion, so the key and the LayerName always match.
    /// </summary>
    private static void AddTileInfo(WebTileLayerInfo info, Dictionary<string, WebTileLayerInfo> tiles)
    {
        if (info != null && info.IsComplete())
        {
            if (tiles.ContainsKey(info.LayerName))
            {
                info.LayerName = MakeUniqueKey(tiles, info.LayerName);
            }
            tiles.Add(info.LayerName, info);
        }
    }

    /// <summary>
    /// Always adds a numeric suffix, starting at 1, and never returns the bare key. Example: with
    /// "Topo" and "Topo1" present, "Topo1" is taken, the suffix goes to 2, and "Topo2" is returned.
    /// The check uses the dictionary's own comparer, so for customTiles it ignores case.
    /// </summary>
    internal static string MakeUniqueKey(Dictionary<string, WebTileLayerInfo> tiles, string key)
    {
        string baseKey = key;
        int suffix = 1;
        key = baseKey + suffix.ToString();
        while (tiles.ContainsKey(key))
        {
            suffix++;
            key = baseKey + suffix.ToString();
        }
        return key;
    }

    /// <summary>
    /// Overwrites the whole file from the dictionary in its enumeration order. Any write exception
    /// goes to the caller.
    /// </summary>
    private void SaveCustomTiles()
    {
        string path = GetCustomTilesPath();
        List<WebTileLayerInfo> list = new List<WebTileLayerInfo>();
        foreach (var keyValuePair in customTiles)
        {
            list.Add(keyValuePair.Value);
        }
        File.WriteAllText(path, BuildTileFileText(list));
    }

    /// <summary>
    /// Each entry becomes a numbered header such as "[Web tiles 1]", then one line joining Source,
    /// ToDescriptionLine() and ToOpacityLine(), then a blank line. ParseTileLines reads this layout
    /// back, because each bracket line starts a new section. An empty list gives an empty string.
    /// </summary>
    internal static string BuildTileFileText(List<WebTileLayerInfo> tiles)
    {
        StringBuilder stringBuilder = new StringBuilder();
        string captionFormat = "[Web tiles {0}]";
        int lastIndex = tiles.Count - 1;
        for (int i = 0; i <= lastIndex; i++)
        {
            WebTileLayerInfo info = tiles[i];
            stringBuilder.AppendLine(string.Format(captionFormat, i + 1));
            stringBuilder.AppendLine(info.Source + info.ToDescriptionLine() + info.ToOpacityLine());
            stringBuilder.AppendLine();
        }
        string result = stringBuilder.ToString();
        stringBuilder.Length = 0;
        return result;
    }

    private string GetCustomTilesPath()
    {
        // The file name is joined to the directory by plain concatenation, with no separator
        // added.
        return AppHelpers.GetAppDataDirectory() + "Custom web tiles.ini";
    }

    private void CreateTileCommands()
    {
        webTilesCommand = new NCommand();
        webTilesCommand.Properties.TooltipHeading = false;
        // OwnMeasure and OwnPaint send sizing and drawing to WebTilesCommand_Measure and
        // WebTilesCommand_Paint. Those let the button fill the panel width and show its text
        // beside the image.
        webTilesCommand.OwnMeasure = true;
        webTilesCommand.OwnPaint = true;
        webTilesCommand.Measure += WebTilesCommand_Measure;
        webTilesCommand.Paint += WebTilesCommand_Paint;
        webTilesCommand.Click += WebTilesCommand_Click;
        webTilesCommand.Properties.DropDownBehavior = DropDownBehavior.CustomMenuWindow;
        webTilesCommand.Properties.ShowArrowStyle = ShowArrowStyle.Never;
        webTilesCommand.Properties.MenuOptions.Shadow = false;
        webTilesCommand.Properties.MenuWindowType = typeof(BorderedMenuWindow);
        tilesToolbar.Commands.Add(webTilesCommand);
        tilesToolbar.MouseClick += TilesToolbar_MouseClick;
        osmCommand = new NCommand();
        osmCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.OSM16;
        // The Tag holds the same WebTileLayerInfo object as osmTiles. SelectTileLayer and
        // ApplyTileCommand find a tile source through this reference.
        osmCommand.Properties.Tag = osmTiles;
        osmCommand.Click += TileCommand_Click;
        bingCommand = new NCommand();
        bingCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.Bing16;
        bingCommand.Properties.Tag = bingTiles;
        bingCommand.Click += TileCommand_Click;
        bingHybridCommand = new NCommand();
        bingHybridCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.BingHybrid;
        bingHybridCommand.Properties.Tag = bingHybridTiles;
        bingHybridCommand.Click += TileCommand_Click;
        bingRoadsCommand = new NCommand();
        bingRoadsCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.BingRoads;
        bingRoadsCommand.Properties.Tag = bingRoadTiles;
        bingRoadsCommand.Click += TileCommand_Click;
        customTilesCommand = new NCommand();
        // BeginGroup puts a separator above the custom-tiles entry at the bottom of the menu.
        customTilesCommand.Properties.BeginGroup = true;
        customTilesCommand.Click += CustomTilesCommand_Click;
        noTilesCommand = new NCommand();
        // This command gets no Tag, so ApplyTileCommand does nothing for it. Choosing it calls
        // ResetWebTiles instead.
        noTilesCommand.Click += NoTilesCommand_Click;
        // windowColor is set here so that CreateNoTilesImage and ApplyTheme read white as the
        // background of the "no tiles" icon.
        formMain.windowColor = Color.White;
        noTilesCommand.Properties.ImageInfo.Image = CreateNoTilesImage();
    }

    /// <summary>
    /// Copies image, text and tag from a menu command onto the drop-down button, so the button
    /// shows the current choice. Built-in sources use DisplayDescription as the tooltip. Custom
    /// sources add a localized line through SetCustomTileTooltip. The no-tiles command leaves the
    /// tooltip null.
    /// </summary>
    private void ShowTileCommand(NCommand command)
    {
        webTilesCommand.Properties.ImageInfo.Image = command.Properties.ImageInfo.Image;
        webTilesCommand.Properties.Text = command.Properties.Text;
        webTilesCommand.Properties.Tag = command.Properties.Tag;
        webTilesCommand.Properties.TooltipText = null;
        WebTileLayerInfo info = webTilesCommand.Properties.Tag as WebTileLayerInfo;
        if (info != null)
        {
            if (info.UseCustomDescription)
            {
                webTilesCommand.Properties.TooltipText = info.DisplayDescription;
                return;
            }
            SetCustomTileTooltip(info);
        }
    }

    /// <summary>
    /// Draws a 16×16 square filled with formMain.color_3, with a 1-pixel border in the palette's
    /// ControlBorder color. The 15×15 rectangle is used because DrawRectangle spans width+1 pixels,
    /// which fills 0..15 exactly. ApplyTheme redraws it because the fill color is baked into the
    /// image.
    /// </summary>
    private Image CreateNoTilesImage()
    {
        Bitmap bitmap = new Bitmap(16, 16);
        Graphics graphics = Graphics.FromImage(bitmap);
        graphics.Clear(formMain.color_3);
        Pen pen = new Pen(NUIManager.Palette.ControlBorder);
        Rectangle rectangle = new Rectangle(0, 0, 15, 15);
        graphics.DrawRectangle(pen, rectangle);
        return bitmap;
    }

    private void NoTilesCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            ResetWebTiles();
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Custom tiles are saved to disk only when the dialog is accepted, but the menu is always
    /// rebuilt from customTiles. If the button showed a custom source whose name is gone from the
    /// dictionary, the layer is removed and the button face switches to the first built-in source.
    /// That source is not added to the map.
    /// </summary>
    private void CustomTilesCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            FormWebTiles formWebTiles = new FormWebTiles()
            {
                Tiles = customTiles
            };
            formWebTiles.ShowDialog();
            if (formWebTiles.IsAccepted())
            {
                SaveCustomTiles();
            }
            RebuildTileMenu();
            WebTileLayerInfo info = webTilesCommand.Properties.Tag as WebTileLayerInfo;
            if (info != null && !info.UseCustomDescription && !customTiles.ContainsKey(info.LayerName))
            {
                ResetWebTiles();
                ShowTileCommand(osmCommand);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Toggle behaviour. A checked button removes the tiles. An unchecked button becomes checked
    /// and re-applies whatever source its Tag holds.
    /// </summary>
    private void WebTilesCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (webTilesCommand.Checked)
            {
                ResetWebTiles();
            }
            else
            {
                webTilesCommand.Checked = true;
                ActivateTileCommand(webTilesCommand);
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }
    }

    private void TileCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            NCommand command = sender as NCommand;
            if (command != null)
            {
                ActivateTileCommand(command);
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Each built-in source sets UseCustomDescription. Code elsewhere uses that flag to tell
    /// built-ins from user-defined sources.
    /// </summary>
    private void CreateBuiltInTiles()
    {
        osmTiles = new WebTileLayerInfo
        {
            Source = PCSWMM.Properties.Resources.OpenStreetMaps,
            LayerName = OsmTilesKey,
            UseCustomDescription = true
        };
        string bingSource = PCSWMM.Properties.Resources.BingMaps;
        bingTiles = new WebTileLayerInfo
        {
            Source = bingSource,
            LayerName = BingMapTilesKey,
            UseCustomDescription = true
        };
        // The hybrid and road sources are built from the aerial template by text replacement. For
        // example, "...a{quads}...bingMap_tiles..." becomes "...h{quads}...bingMapAR_tiles..." for
        // hybrid. If a substring is missing, Replace leaves the text unchanged.
        string hybridSource = bingSource.Replace("a{quads}", "h{quads}");
        bingHybridTiles = new WebTileLayerInfo
        {
            Source = hybridSource.Replace(BingMapTilesKey, BingMapAerialTilesKey),
            LayerName = BingMapAerialTilesKey,
            UseCustomDescription = true
        };
        hybridSource = bingSource.Replace("a{quads}", "r{quads}");
        bingRoadTiles = new WebTileLayerInfo
        {
            Source = hybridSource.Replace(BingMapTilesKey, BingMapRoadTilesKey),
            LayerName = BingMapRoadTilesKey,
            UseCustomDescription = true
        };
    }

    /// <summary>
    /// Turns a stored layer name back into its menu command and applies it. Built-in names must
    /// match exactly in case, while custom names are looked up ignoring case. The menu search
    /// compares object references against each command's Tag. A name that resolves to nothing can
    /// match the untagged no-tiles command, which ApplyTileCommand then ignores.
    /// </summary>
    internal void SelectTileLayer(string layerName)
    {
        WebTileLayerInfo info = null;
        if (layerName == OsmTilesKey)
        {
            info = osmTiles;
        }
        else if (layerName == BingMapTilesKey)
        {
            info = bingTiles;
        }
        else if (layerName == BingMapAerialTilesKey)
        {
            info = bingHybridTiles;
        }
        else if (layerName == BingMapRoadTilesKey)
        {
            info = bingRoadTiles;
        }
        else if (customTiles.ContainsKey(layerName))
        {
            customTiles.TryGetValue(layerName, out info);
        }
        for (int i = 0; i < webTilesCommand.Commands.Count; i++)
        {
            if ((object)info == webTilesCommand.Commands[i].Properties.Tag)
            {
                ActivateTileCommand(webTilesCommand.Commands[i]);
                return;
            }
        }
    }

    /// <summary>
    /// If the viewer is busy, the command is deferred to the 200 ms timer. Only the most recent
    /// command is kept, because each call overwrites busyTimer.Tag.
    /// </summary>
    private void ActivateTileCommand(NCommand command)
    {
        if (formMain.tgis_ViewerWnd_0.IsBusy)
        {
            busyTimer.Tag = command;
            busyTimer.Start();
            return;
        }
        ApplyTileCommand(command);
    }

    private void BusyTimer_Tick(object sender, EventArgs e)
    {
        if (!formMain.tgis_ViewerWnd_0.IsBusy)
        {
            busyTimer.Stop();
            NCommand ncommand = busyTimer.Tag as NCommand;
            if (ncommand != null)
            {
                ApplyTileCommand(ncommand);
            }
        }
    }

    /// <summary>
    /// Extent, coordinate system and emptiness are captured before the layer swap, because adding
    /// the tiles layer can change the viewer's projection. If the same source is already loaded, it
    /// is only re-activated. Otherwise the old tiles layer is removed and the new one is added,
    /// selected, moved to the top and projected. Then the old extent is restored, or the full
    /// extent is shown when the map had no other content.
    /// </summary>
    private void ApplyTileCommand(NCommand command)
    {
        bool wasEmpty = formMain.tgis_ViewerWnd_0.IsEmpty;
        TGIS_Extent extent = formMain.tgis_ViewerWnd_0.VisibleExtent;
        TGIS_CSCoordinateSystem cs = formMain.tgis_ViewerWnd_0.CS;
        WebTileLayerInfo info = command.Properties.Tag as WebTileLayerInfo;
        if (info != null)
        {
            TGIS_LayerWebTiles layerWebTiles = FindWebTilesLayer();
            // Sources are compared by exact Path string. Two infos with the same Source count as
            // one layer.
            if (layerWebTiles != null && layerWebTiles.Path == info.Source)
            {
                layerWebTiles.Active = true;
                ShowTileCommand(command);
                webTilesCommand.Checked = true;
                return;
            }
            bool enabled = webTilesCommand.Enabled;
            // The finally block releases the lock, refreshes the viewer and restores the button's
            // Enabled state on every exit path, including the early returns below.
            ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
            try
            {
                webTilesCommand.Enabled = false;
                RemoveWebTilesLayer(layerWebTiles);
                // An empty Source only removes the old layer. The button is then neither checked
                // nor updated.
                if (string.IsNullOrEmpty(info.Source))
                {
                    return;
                }
                layerWebTiles = info.CreateLayer();
                formMain.tgis_ViewerWnd_0.Add(layerWebTiles);
                // The added layer is looked up again by name. If the viewer did not keep it, the
                // method stops with the old layer already removed.
                TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, layerWebTiles.Name);
                if (layer == null)
                {
                    return;
                }
                layerWebTiles = (TGIS_LayerWebTiles)layer;
                layerWebTiles.Caption = info.Caption;
                formMain.layerCtrl.layerGallery.SelectLayer(layerWebTiles);
                LayerGalleryPanel.MoveWebTilesToTop();
                formMain.ApplyMercatorProjection();
                formMain.MapPanel.RefreshCommandStatesFromForm();
                // When the new tiles layer is the only item, or the viewer was empty beforehand,
                // there is no earlier view to keep, so the full extent is shown.
                if (formMain.tgis_ViewerWnd_0.Items.Count == 1 | wasEmpty)
                {
                    formMain.tgis_ViewerWnd_0.FullExtent();
                }
                else
                {
                    // The saved extent is in the old coordinate system. After
                    // ApplyMercatorProjection it may need converting before it can be compared or
                    // assigned.
                    if (!AppHelpers.SameCoordinateSystem(cs, formMain.tgis_ViewerWnd_0.CS))
                    {
                        extent = cs.ExtentToCS(formMain.tgis_ViewerWnd_0.CS, extent);
                    }
                    // The saved extent is reassigned only when it is not empty and
                    // TGIS_Utils.GisIsCommonExtent does not report it in common with the current
                    // view.
                    if (!TGIS_Utils.GisIsCommonExtent(formMain.tgis_ViewerWnd_0.VisibleExtent, extent) && !TGIS_Utils.GisIsEmptyExtent(extent))
                    {
                        formMain.tgis_ViewerWnd_0.VisibleExtent = extent;
                    }
                }
                ShowTileCommand(command);
                webTilesCommand.Checked = true;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            finally
            {
                viewerLock.ReleaseLock();
                formMain.RefreshViewer();
                webTilesCommand.Enabled = enabled;
            }
        }
    }

    /// <summary>
    /// The renderer draws the button background and image first. The text is then drawn 6 pixels to
    /// the right of the image and centered vertically. Example: bounds height 25 and font height 13
    /// give a vertical offset of (25 − 13) / 2 = 6.
    /// </summary>
    private void WebTilesCommand_Paint(object sender, DrawCommandEventArgs e)
    {
        NCommand command = (NCommand)sender;
        ((NCommandRenderer)tilesToolbar.Renderer).DrawCommand(command, e.Graphics);
        int x = command.VisualState.Bounds.X + tilesToolbar.ImageSize.Width + 6;
        int y = command.VisualState.Bounds.Y + ((command.VisualState.Bounds.Height - tilesToolbar.Font.Height) / 2);
        e.Graphics.DrawString(command.Properties.Text, tilesToolbar.Font, Brushes.Black, (float)x, (float)y);
    }

    private void WebTilesCommand_Measure(object sender, MeasureCommandEventArgs e)
    {
        // The button spans the bottom panel less 2 pixels and is 12 pixels taller than the font. A
        // 13-pixel font gives a height of 25.
        e.Size = new Size(pnlBottom.Width - 2, tilesToolbar.Font.Height + 12);
    }

    /// <summary>
    /// Menu order: the four built-in sources, then one new command per custom source in dictionary
    /// order, then "no tiles", then the custom-tiles dialog entry. Custom commands are rebuilt on
    /// every call. Their Tag is the dictionary's info object, so SelectTileLayer's reference
    /// comparison still finds them.
    /// </summary>
    private void RebuildTileMenu()
    {
        List<NCommand> list = new List<NCommand>
        {
            osmCommand,
            bingHybridCommand,
            bingRoadsCommand,
            bingCommand
        };
        foreach (var keyValuePair in customTiles)
        {
            NCommand ncommand = new NCommand();
            ncommand.Properties.Text = keyValuePair.Value.Caption;
            ncommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_world;
            ncommand.Properties.Tag = keyValuePair.Value;
            ncommand.Click += TileCommand_Click;
            list.Add(ncommand);
        }
        list.Add(noTilesCommand);
        list.Add(customTilesCommand);
        webTilesCommand.Commands.Clear();
        ListBoxExtensions.AddCommands(webTilesCommand.Commands, list.ToArray());
    }

    private void ExportTilesCommand_Click(object sender, EventArgs e)
    {
        try
        {
            TGIS_Layer layer = FindWebTilesLayer();
            if (layer != null)
            {
                formMain.SetCurrentLayer(layer);
                formMain.ExportActiveLayer();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// The right-click menu is a context menu on the main form, shared with other code. It is
    /// cleared and refilled with only the export command, and shown only while a web tiles layer
    /// exists.
    /// </summary>
    private void TilesToolbar_MouseClick(object sender, MouseEventArgs e)
    {
        try
        {
            if (e.Button == MouseButtons.Right)
            {
                Point pos = tilesToolbar.PointToScreen(e.Location);
                if (FindWebTilesLayer() != null)
                {
                    formMain.gclass84_6.Commands.Clear();
                    formMain.gclass84_6.Commands.Add(exportTilesCommand);
                    formMain.gclass84_6.Show(pos);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Must run after the command and tile objects exist, because every line dereferences them.
    /// Built-in captions and menu texts are set together by chained assignment. Tooltip
    /// descriptions are assembled with &lt;b&gt; and &lt;br/&gt; markup. The button face text is
    /// refreshed only for built-in sources; custom sources keep their own Caption.
    /// </summary>
    internal void ApplyLocalizedText()
    {
        layerHeader.HeaderText = Localizer2.GetLocalizedString("7961");
        orderCommand.Properties.Text = Localizer2.GetLocalizedString("5659");
        moveToTopCommand.Properties.Text = Localizer2.GetLocalizedString("1639");
        moveUpCommand.Properties.Text = Localizer2.GetLocalizedString("1397");
        moveDownCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
        moveToBottomCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
        reprojectCommand.Properties.Text = Localizer2.GetLocalizedString("2236");
        georeferenceCommand.Properties.Text = Localizer2.GetLocalizedString("7779") + "...";
        restructureCommand.Properties.Text = Localizer2.GetLocalizedString("2235");
        restructureCommand.Properties.TooltipText = "<b>" + restructureCommand.Properties.Text + "</b><br/><br/>" + Localizer2.GetLocalizedString("7970");
        exportLayerCommand.Properties.Text = Localizer2.GetLocalizedString("165") + "/" + Localizer2.GetLocalizedString("4608") + "...";
        openFolderCommand.Properties.Text = Localizer2.GetLocalizedString("2483");
        openDocumentCommand.Properties.Text = Localizer2.GetLocalizedString("8927");
        removeLayerCommand.Properties.Text = Localizer2.GetLocalizedString("199");
        saveLayerCommand.Properties.Text = Localizer2.GetLocalizedString("1163");
        lockCommand.Properties.Text = Localizer2.GetLocalizedString("2233");
        exportTilesCommand.Properties.Text = Localizer2.GetLocalizedString("2295");
        osmTiles.Caption = osmCommand.Properties.Text = Localizer2.GetLocalizedString("9254");
        bingTiles.Caption = bingCommand.Properties.Text = Localizer2.GetLocalizedString("9255");
        bingHybridTiles.Caption = bingHybridCommand.Properties.Text = Localizer2.GetLocalizedString("9256");
        bingRoadTiles.Caption = bingRoadsCommand.Properties.Text = Localizer2.GetLocalizedString("9257");
        customTilesCommand.Properties.Text = Localizer2.GetLocalizedString("2390") + "...";
        noTilesCommand.Properties.Text = Localizer2.GetLocalizedString("202");
        // OSM description: a bold heading, then three localized paragraphs separated by blank
        // lines.
        osmTiles.CustomDescription = "<b>" + Localizer2.GetLocalizedString("7965") + "</b><br/><br/>" + Localizer2.GetLocalizedString("7962") + Localizer2.GetLocalizedString("7963") + "<br/><br/>" + Localizer2.GetLocalizedString("7964") + "<br/><br/>" + Localizer2.GetLocalizedString("7966");
        // The three built-in tile sources share one body text, and each gets its own bold caption
        // as a heading.
        string bingDescription = Localizer2.GetLocalizedString("9006") + "<br/>" + Localizer2.GetLocalizedString("7963") + "<br/><br/>" + Localizer2.GetLocalizedString("9007") + AppConstants.SentenceEnd() + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("9008");
        bingTiles.CustomDescription = "<b>" + bingTiles.Caption + "</b><br/><br/>" + bingDescription;
        bingHybridTiles.CustomDescription = "<b>" + bingHybridTiles.Caption + "</b><br/><br/>" + bingDescription;
        bingRoadTiles.CustomDescription = "<b>" + bingRoadTiles.Caption + "</b><br/><br/>" + bingDescription;
        WebTileLayerInfo info = webTilesCommand.Properties.Tag as WebTileLayerInfo;
        if (info != null)
        {
            if (info.UseCustomDescription)
            {
                webTilesCommand.Properties.Text = info.Caption;
                webTilesCommand.Properties.TooltipText = info.DisplayDescription;
            }
            else
            {
                SetCustomTileTooltip(info);
            }
        }
    }

    private void SetCustomTileTooltip(WebTileLayerInfo info)
    {
        webTilesCommand.Properties.TooltipText = info.DisplayDescription + "<br/><br/>" + Localizer2.GetLocalizedString("718");
    }

    /// <summary>
    /// Converts the screen mouse position into bottom-panel client coordinates. As a side effect,
    /// it closes any open tooltip when the mouse is inside the panel.
    /// </summary>
    internal bool IsMouseOverBottomPanel()
    {
        Point position = MousePosition;
        position = pnlBottom.PointToClient(position);
        if (pnlBottom.ClientRectangle.Contains(position))
        {
            NTooltipController.Instance.Close();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The background uses formMain.color_3 when a main form is set, otherwise the palette's
    /// Control color. The no-tiles icon is redrawn so its fill matches.
    /// </summary>
    public void ApplyTheme()
    {
        NUIManager.ApplyPalette(this);
        layerGallery.RenderIcons();
        Color color;
        if (formMain != null)
        {
            color = formMain.color_3;
        }
        else
        {
            color = NUIManager.Palette.Control;
        }
        pnlMain.BackColor = color;
        pnlBottom.BackColor = color;
        BackColor = color;
        noTilesCommand.Properties.ImageInfo.Image = CreateNoTilesImage();
    }

    /// <summary>
    /// Manual layout. pnlMain starts one pixel above the header's bottom edge, at x = −1 and 2
    /// pixels wider, so its side borders fall outside the client area. Example: client 300×465,
    /// header height 26 and toolbar height 29 give mainTop 25. pnlMain is then 302×411, the gallery
    /// 300×409, and pnlBottom sits at y = 25 + 411 − 1 = 435. The two branches below differ only in
    /// pnlBottom's x offset.
    /// </summary>
    private void LayerControl_Resize(object sender, EventArgs e)
    {
        // Every resize sets the background back to the palette Control color.
        BackColor = NUIManager.Palette.Control;
        int mainTop = layerHeader.Location.Y + layerHeader.Height - 1;
        pnlMain.Location = new Point(-1, mainTop);
        pnlBottom.Height = tilesToolbar.Height;
        pnlMain.Size = new Size(ClientSize.Width + 2, ClientSize.Height - mainTop - pnlBottom.Height);
        layerGallery.Width = pnlMain.Width - 2;
        layerGallery.Height = pnlMain.Height - 2;
        if (formMain != null && formMain.MapPanel.method_0())
        {
            pnlBottom.Location = new Point(1, mainTop + pnlMain.Height - 1);
            pnlBottom.Size = new Size(ClientSize.Width - 3, pnlBottom.Height);
        }
        else
        {
            pnlBottom.Location = new Point(2, mainTop + pnlMain.Height - 1);
            pnlBottom.Size = new Size(ClientSize.Width - 3, pnlBottom.Height);
        }
        tilesToolbar.UpdateCommands(true, true);
    }

    /// <summary>
    /// Walks the child tree depth-first and hooks MouseDown on every control that exists at call
    /// time.
    /// </summary>
    private void HookMouseDown(Control control)
    {
        if (control != null)
        {
            control.MouseDown += Control_MouseDown;
            int lastIndex = control.Controls.Count - 1;
            for (int i = 0; i <= lastIndex; i++)
            {
                HookMouseDown(control.Controls[i]);
            }
        }
    }

    /// <summary>
    /// Clicking anywhere in the panel gives the user control focus, unless focus is already inside
    /// it.
    /// </summary>
    private void Control_MouseDown(object sender, MouseEventArgs e)
    {
        if (!ContainsFocus)
        {
            Focus();
        }
    }

    private void LayerGallery_MouseUp(object sender, MouseEventArgs e)
    {
        // The layer context menu is suppressed while the map panel's ncommand_37 is checked.
        bool suppressMenu = formMain != null && formMain.MapPanel != null && formMain.MapPanel.ncommand_37 != null && formMain.MapPanel.ncommand_37.Checked;
        if (e.Button == MouseButtons.Right && !suppressMenu)
        {
            Point point = MousePosition;
            Screen screen = Screen.FromControl(layerGallery);
            // Estimates the menu height so it is not cut off at the screen bottom. Example: 10
            // commands at height 22 give 10 × 26 + 9 = 269. With a working area 1040 high and the
            // mouse at y = 900, 1040 − 269 − 900 = −129, so the menu is raised to y = 771.
            int menuHeight = (layerContextMenu.Commands.Count * (layerContextMenu.MenuOptions.CommandSize.Height + 4)) + 9;
            if ((screen.WorkingArea.Height - menuHeight - point.Y) < 0)
            {
                point = new Point(point.X, point.Y + (screen.WorkingArea.Height - menuHeight - point.Y));
            }
            if (AppHelpers.GetPrivateFieldValue(layerContextMenu.MenuWindow, "l1llIIIll", typeof(NMenuWindow)) != null)
            {
                AppHelpers.SetPrivateFieldValue(layerContextMenu.MenuWindow, "l1llIIIll", typeof(NMenuWindow), null);
            }
            // Per-click state is set here, before the menu shows. Save is forced off for
            // PcswmmVectorLayer and forced on when MustSave is true. Otherwise it keeps the value
            // set by UpdateCommandStates.
            openDocumentCommand.Enabled = layerGallery.GetCurrentLayer() != null && !string.IsNullOrEmpty(layerGallery.GetCurrentLayer().Path);
            TGIS_LayerVector vectorLayer = layerGallery.GetCurrentLayer() as TGIS_LayerVector;
            if (vectorLayer != null)
            {
                if (vectorLayer is PcswmmVectorLayer)
                {
                    saveLayerCommand.Enabled = false;
                }
                else if (vectorLayer.MustSave())
                {
                    saveLayerCommand.Enabled = true;
                }
            }
            layerContextMenu.Show(point);
        }
    }

    /// <summary>
    /// Deletes the tiles layer by name. If the saved coordinate system cannot be restored, the
    /// viewer adopts the first layer's system. This happens only when every later layer shares it,
    /// and layers with TagInternal == 1 and an empty path are left out of the check. A null
    /// argument does nothing.
    /// </summary>
    private void RemoveWebTilesLayer(TGIS_LayerWebTiles layerWebTiles)
    {
        if (layerWebTiles != null)
        {
            formMain.DeleteLayerByName(layerWebTiles.Name);
            formMain.MapPanel.RefreshCommandStatesFromForm();
            if (!formMain.RestoreSavedCoordinateSystem() && formMain.tgis_ViewerWnd_0.Items.Count > 0)
            {
                TGIS_Layer tGIS_Layer = (TGIS_Layer)formMain.tgis_ViewerWnd_0.Items.get_Items(0);
                TGIS_CSCoordinateSystem tGIS_CSCoordinateSystem = tGIS_Layer.CS;
                for (int i = 1; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
                {
                    tGIS_Layer = (TGIS_Layer)formMain.tgis_ViewerWnd_0.Items.get_Items(i);
                    if ((tGIS_Layer.TagInternal != 1 || !string.IsNullOrEmpty(tGIS_Layer.Path)) && !tGIS_CSCoordinateSystem.IsSame(tGIS_Layer.CS))
                    {
                        tGIS_CSCoordinateSystem = null;
                        break;
                    }
                }
                if (tGIS_CSCoordinateSystem != null)
                {
                    formMain.SetCoordinateSystem(tGIS_CSCoordinateSystem);
                }
            }
            formMain.RefreshViewer();
        }
    }

    /// <summary>
    /// The button is reset before the layer goes away. The view and coordinate system are captured
    /// first, so RestoreExtent can carry the extent across a projection change. The method also
    /// works when no tiles layer exists.
    /// </summary>
    internal void ResetWebTiles()
    {
        webTilesCommand.Checked = false;
        ShowTileCommand(noTilesCommand);
        TGIS_Extent visibleExtent = formMain.tgis_ViewerWnd_0.VisibleExtent;
        TGIS_CSCoordinateSystem cs = formMain.tgis_ViewerWnd_0.CS;
        TGIS_LayerWebTiles tGIS_LayerWebTiles = FindWebTilesLayer();
        RemoveWebTilesLayer(tGIS_LayerWebTiles);
        RestoreExtent(cs, visibleExtent);
        Refresh();
    }

    /// <summary>
    /// If the systems differ and cannot be converted, the extent is left alone. Otherwise the two
    /// corners are converted separately and rebuilt into a new extent. The view is reassigned only
    /// when GisIsCommonExtent does not report the two extents in common.
    /// </summary>
    private void RestoreExtent(TGIS_CSCoordinateSystem previousCs, TGIS_Extent extent)
    {
        TGIS_CSCoordinateSystem cS = formMain.tgis_ViewerWnd_0.CS;
        if (!AppHelpers.SameCoordinateSystem(previousCs, cS))
        {
            if (!previousCs.CanConvert(cS))
            {
                return;
            }
            TGIS_Point xMax = new TGIS_Point(extent.XMax, extent.YMax);
            TGIS_Point xMin = new TGIS_Point(extent.XMin, extent.YMin);
            xMax = previousCs.ToCS(cS, xMax);
            xMin = previousCs.ToCS(cS, xMin);
            extent = new TGIS_Extent(xMin.X, xMin.Y, xMax.X, xMax.Y);
        }
        if (!TGIS_Utils.GisIsCommonExtent(extent, formMain.tgis_ViewerWnd_0.VisibleExtent))
        {
            formMain.tgis_ViewerWnd_0.VisibleExtent = extent;
        }
    }

    /// <summary>
    /// A web tile layer changed from elsewhere is taken out entirely, and the button returns to "no
    /// tiles".
    /// </summary>
    internal void OnLayerChanged(TGIS_Layer layer)
    {
        if (VectorLayerExtensions.IsWebTileLayer(layer))
        {
            ResetWebTiles();
        }
    }

    public void SetMainForm(FormMain mainForm)
    {
        formMain = mainForm;
    }

    private void CreateLayerCommands()
    {
        orderCommand = new DefaultSizeCommand();
        moveToTopCommand = new NCommand();
        moveUpCommand = new NCommand();
        moveDownCommand = new NCommand();
        moveToBottomCommand = new NCommand();
        reprojectCommand = new NCommand();
        georeferenceCommand = new NCommand();
        ListBoxExtensions.AddCommands(orderCommand.Commands, new NCommand[] { moveToTopCommand, moveUpCommand, moveDownCommand, moveToBottomCommand });
        orderCommand.Properties.BeginGroup = true;
        moveUpCommand.Properties.BeginGroup = true;
        moveUpCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.moveUp16;
        moveDownCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.moveDown16;
        moveToBottomCommand.Properties.BeginGroup = true;
        reprojectCommand.Properties.BeginGroup = false;
        restructureCommand = new NCommand();
        restructureCommand.Properties.BeginGroup = true;
        restructureCommand.Properties.TooltipHeading = false;
        restructureCommand.Click += RestructureCommand_Click;
        exportLayerCommand = new NCommand();
        exportLayerCommand.Properties.BeginGroup = true;
        exportLayerCommand.Properties.TooltipHeading = false;
        exportLayerCommand.Click += ExportLayerCommand_Click;
        restructureCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_restructure;
        exportLayerCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_exportLyr;
        openDocumentCommand = new NCommand();
        openDocumentCommand.Properties.BeginGroup = true;
        openDocumentCommand.Click += OpenDocumentCommand_Click;
        openFolderCommand = new NCommand();
        openFolderCommand.Click += OpenFolderCommand_Click;
        moveToTopCommand.Click += MoveToTopCommand_Click;
        moveUpCommand.Click += MoveUpCommand_Click;
        moveDownCommand.Click += MoveDownCommand_Click;
        moveToBottomCommand.Click += MoveToBottomCommand_Click;
        reprojectCommand.Click += ReprojectCommand_Click;
        georeferenceCommand.Click += GeoreferenceCommand_Click;
        layerContextMenu = new TimedContextMenu();
        removeLayerCommand = new NCommand();
        removeLayerCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_removeLayer;
        removeLayerCommand.Click += RemoveLayerCommand_Click;
        saveLayerCommand = new NCommand();
        saveLayerCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_save;
        saveLayerCommand.Click += SaveLayerCommand_Click;
        lockCommand = new NCommand();
        lockCommand.Properties.TooltipHeading = false;
        lockCommand.Click += LockCommand_Click;
        orderCommand.Properties.MenuOptions.Shadow = false;
        ListBoxExtensions.AddCommands(layerContextMenu.Commands, new NCommand[] { lockCommand, saveLayerCommand, removeLayerCommand, orderCommand, restructureCommand, reprojectCommand, georeferenceCommand, exportLayerCommand, openDocumentCommand, openFolderCommand });
    }

    private void OpenDocumentCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (!(layerGallery.GetCurrentLayer() is PcswmmVectorLayer))
            {
                string sourcePath = VectorLayerExtensions.GetLayerSourcePath(layerGallery.GetCurrentLayer(), true);
                if (layerGallery.GetCurrentLayer() != null && !string.IsNullOrEmpty(sourcePath))
                {
                    formMain.Documentation.AddPoiFromFile(sourcePath);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void OpenFolderCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            string path;
            if (layerGallery.GetCurrentLayer() is PcswmmVectorLayer && formMain.gclass1_0 != null)
            {
                path = formMain.gclass1_0.string_108;
            }
            else
            {
                path = VectorLayerExtensions.GetLayerSourcePath(layerGallery.GetCurrentLayer(), true);
            }
            if (layerGallery.GetCurrentLayer() != null && !string.IsNullOrEmpty(path))
            {
                AppHelpers.OpenInExplorer(path);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void ExportLayerCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.ExportActiveLayer();
    }

    private void RemoveLayerCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.ApplyLayerOnUiThread(formMain.GetCurrentLayer());
        formMain.RefreshCurrentView();
    }

    private void RestructureCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.ShowRestructureDialog(false, null);
    }

    private void SaveLayerCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.OpenLayerProperties();
        formMain.RefreshCurrentView();
    }

    private void MoveToTopCommand_Click(object sender, CommandEventArgs e)
    {
        layerGallery.RemoveCurrentLayer(true);
        layerGallery.RefreshGallery();
        formMain.RefreshCurrentView();
        if (formMain.gclass1_0 != null)
        {
            formMain.gclass1_0.method_115();
        }
        else
        {
            formMain.radarDataManager.RequestProjectRefresh();
        }
    }

    private void MoveUpCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.MoveLayerUp(true);
        formMain.RefreshCurrentView();
        if (formMain.gclass1_0 != null)
        {
            formMain.gclass1_0.method_115();
        }
        else
        {
            formMain.radarDataManager.RequestProjectRefresh();
        }
    }

    private void MoveDownCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.MoveLayerDown();
        formMain.RefreshCurrentView();
        if (formMain.gclass1_0 != null)
        {
            formMain.gclass1_0.method_115();
        }
        else
        {
            formMain.radarDataManager.RequestProjectRefresh();
        }
    }

    private void MoveToBottomCommand_Click(object sender, CommandEventArgs e)
    {
        layerGallery.DeleteCurrentLayer(true);
        layerGallery.RefreshGallery();
        formMain.RefreshCurrentView();
        if (formMain.gclass1_0 != null)
        {
            formMain.gclass1_0.method_115();
        }
        else
        {
            formMain.radarDataManager.RequestProjectRefresh();
        }
    }

    private void ReprojectCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.ShowReprojectDialog();
    }

    private void GeoreferenceCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.ShowFormOfType<FormGeoreference>();
        formMain.RefreshCurrentView();
    }

    /// <summary>
    /// Maps the caller's flags onto menu states. Reproject, restructure, export, document, folder
    /// and lock states are worked out from the current layer. Nothing is changed when no main form
    /// is set. The lock command's text and icon switch between the lock and unlock forms according
    /// to isLocked.
    /// </summary>
    public void UpdateCommandStates(bool canRemove, bool isLocked, bool canMoveUp, bool canMoveDown, bool canSave)
    {
        if (formMain == null)
        {
            return;
        }
        TGIS_Layer tGIS_Layer = formMain.GetCurrentLayer();
        removeLayerCommand.Enabled = canRemove;
        saveLayerCommand.Enabled = canSave;
        moveToBottomCommand.Enabled = canMoveDown;
        moveToTopCommand.Enabled = canMoveUp;
        moveUpCommand.Enabled = canMoveUp;
        moveDownCommand.Enabled = canMoveDown;
        reprojectCommand.Enabled = FormReproject.IsExportableLayer(formMain.GetCurrentLayer());
        restructureCommand.Enabled = tGIS_Layer != null & (tGIS_Layer is TGIS_LayerVector) && !isLocked;
        exportLayerCommand.Enabled = !formMain.tgis_ViewerWnd_0.IsEmpty && tGIS_Layer != null;
        openDocumentCommand.Enabled = tGIS_Layer != null && !formMain.IsKnownLayerName(tGIS_Layer.Name) && !formMain.GetRunoffSettings().IsSubcatchmentLayer(tGIS_Layer);
        openFolderCommand.Enabled = tGIS_Layer != null;
        lockCommand.Enabled = tGIS_Layer is TGIS_LayerVector;
        if (isLocked)
        {
            lockCommand.Properties.Text = Localizer2.GetLocalizedString("7973");
            lockCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_unlock;
        }
        else
        {
            lockCommand.Properties.Text = Localizer2.GetLocalizedString("2233");
            lockCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_lock;
        }
    }

    private void LockCommand_Click(object sender, CommandEventArgs e)
    {
        formMain.RegisterLayer(formMain.GetCurrentLayer(), formMain.bool_8);
        formMain.RefreshCurrentView();
    }

    /// <summary>
    /// formMain is filled lazily here in case the selection event fires before it was set.
    /// </summary>
    private void LayerGallery_LayerSelected(object sender, EventArgs e)
    {
        if (formMain == null)
        {
            formMain = AppContext.MainForm;
        }
        formMain.ReloadLayerState();
    }

    /// <summary>
    /// Returns the first viewer item that is a TGIS_LayerWebTiles and passes IsWebTileLayer. Any
    /// exception during the scan is swallowed and gives null.
    /// </summary>
    internal TGIS_LayerWebTiles FindWebTilesLayer()
    {
        try
        {
            int lastIndex = formMain.tgis_ViewerWnd_0.Items.Count - 1;
            for (int i = 0; i <= lastIndex; i++)
            {
                TGIS_LayerWebTiles layerWebTiles = formMain.tgis_ViewerWnd_0.Items.get_Items(i) as TGIS_LayerWebTiles;
                if (layerWebTiles != null && VectorLayerExtensions.IsWebTileLayer(layerWebTiles))
                {
                    return layerWebTiles;
                }
            }
        }
        catch (Exception)
        {
        }
        return null;
    }

    /// <summary>
    /// Returns true only when the mouse is over the drop-down button, so the caller knows the click
    /// was handled here. The OSM source opens the attribution dialog. Other sources with custom
    /// descriptions open the terms page. Remaining sources open the web tiles help page.
    /// </summary>
    internal bool TryHandleBottomClick()
    {
        WebTileLayerInfo info = null;
        Point point = MousePosition;
        point = tilesToolbar.PointToClient(point);
        if (webTilesCommand.VisualState.Bounds.Contains(point))
        {
            if (webTilesCommand.Properties.Tag is WebTileLayerInfo)
            {
                info = (WebTileLayerInfo)webTilesCommand.Properties.Tag;
            }
            if (info == null)
            {
                info = new WebTileLayerInfo();
            }
        }
        if (info == null)
        {
            return false;
        }
        if (info == osmTiles)
        {
            ShowOsmAttribution();
        }
        else if (info.UseCustomDescription)
        {
            AppHelpers.OpenFileInBackground("https://www.mapvendor.example/PCSWMMredirect.aspx?item=BingTerms");
        }
        else
        {
            OpenWebTilesHelp();
        }
        return true;
    }

    internal static void OpenWebTilesHelp()
    {
        AppHelpers.OpenFileInBackground("https://www.mapvendor.example/PCSWMMredirect.aspx?item=WebTiles" + Help.GetHashParameter());
    }

    /// <summary>
    /// The dialog is laid out for a 500×280 form: the button is centered 12 pixels above the
    /// bottom, and the label fills the space above it. After the palette is applied, the label's
    /// measured text bounds are checked. If the text overflows, the label grows, the button moves 6
    /// pixels below it, and the form is resized with margins of 18 on the right and 12 at the
    /// bottom.
    /// </summary>
    private void ShowOsmAttribution()
    {
        Form form = new Form
        {
            Size = new Size(500, 280)
        };
        NButton nButton = new NButton
        {
            Text = Localizer2.GetLocalizedString("66"),
            Size = new Size(75, 25)
        };
        nButton.Location = new Point((form.ClientRectangle.Width - nButton.Width) / 2, form.ClientSize.Height - 12 - nButton.Height);
        NRichTextLabel nRichTextLabel = new NRichTextLabel
        {
            Location = new Point(22, 12),
            Size = new Size(form.ClientSize.Width - 36, nButton.Location.Y - 18)
        };
        nRichTextLabel.ShadowInfo.Draw = false;
        nRichTextLabel.FillInfo.Draw = false;
        nRichTextLabel.StrokeInfo.Draw = false;
        nRichTextLabel.Text = Localizer2.GetLocalizedString("640") + "<br/><br/>" + Localizer2.GetLocalizedString("641") + "<br/><br/>" + Localizer2.GetLocalizedString("642") + "<br/><br/>" + Localizer2.GetLocalizedString("643");
        // Hyperlinks in the localized text are opened through FormMain.OpenHyperLink.
        nRichTextLabel.Item.HyperLinkClick += FormMain.OpenHyperLink;
        form.Text = Localizer2.GetLocalizedString("7960");
        form.Controls.Add(nRichTextLabel);
        form.Controls.Add(nButton);
        AppHelpers.ConfigureDialog(form, nButton, nButton, FormMain.ApplyButtonTheme);
        NUIManager.ApplyPalette(form);
        form.BackColor = NUIManager.Palette.Control;
        NRectangle elementBounds = nRichTextLabel.ElementBounds;
        int labelHeight = elementBounds.Height + 12;
        int labelWidth = elementBounds.Width;
        if (labelWidth > nRichTextLabel.Width || labelHeight > nRichTextLabel.Height)
        {
            nRichTextLabel.Size = new Size(labelWidth, labelHeight);
            labelHeight = nRichTextLabel.Bounds.Bottom + 6;
            nButton.Location = new Point(nButton.Location.X, labelHeight);
            form.ClientSize = new Size(nRichTextLabel.Bounds.Right + 18, labelHeight + nButton.Height + 12);
        }
        form.Shown += AttributionForm_Shown;
        form.ShowDialog();
        form.Dispose();
        form = null;
    }

    /// <summary>
    /// Repeats the overflow check after the form is shown, when text measurement reflects the final
    /// layout. It adds 28 pixels for CJK languages. It expects the label at Controls[0] and the
    /// button at Controls[1], the order ShowOsmAttribution adds them. The type checks skip resizing
    /// if that order differs.
    /// </summary>
    private void AttributionForm_Shown(object sender, EventArgs e)
    {
        if (sender is Form)
        {
            NButton nButton = null;
            Form form = (Form)sender;
            if (form.Controls[1] is NButton)
            {
                nButton = (NButton)form.Controls[1];
            }
            if (form.Controls[0] is NRichTextLabel && nButton != null)
            {
                NRichTextLabel nRichTextLabel = (NRichTextLabel)form.Controls[0];
                NRectangle elementBounds = nRichTextLabel.ElementBounds;
                int labelHeight = elementBounds.Height + 12;
                if (Localizer2.IsCjkLanguage())
                {
                    labelHeight += 28;
                }
                int labelWidth = elementBounds.Width;
                if (labelWidth > nRichTextLabel.Width || labelHeight > nRichTextLabel.Height)
                {
                    nRichTextLabel.Size = new Size(labelWidth, labelHeight);
                    labelHeight = nRichTextLabel.Bounds.Bottom + 6;
                    nButton.Location = new Point(nButton.Location.X, labelHeight);
                    form.ClientSize = new Size(nRichTextLabel.Bounds.Right + 18, labelHeight + nButton.Height + 12);
                }
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-style defaults. Positions and sizes of pnlMain and pnlBottom are replaced by
    /// LayerControl_Resize. layerHeader is the only docked control.
    /// </summary>
    private void InitializeComponent()
    {
        pnlMain = new NUIPanel();
        pnlBottom = new NUIPanel();
        layerHeader = new PanelHeader();
        SuspendLayout();
        pnlMain.FillInfo.Draw = false;
        pnlMain.Location = new Point(13, 29);
        pnlMain.Name = "pnlMain";
        pnlMain.Size = new Size(284, 315);
        pnlMain.TabIndex = 30;
        pnlMain.Text = "nuiPanel1";
        pnlBottom.FillInfo.Draw = false;
        pnlBottom.Location = new Point(16, 350);
        pnlBottom.Name = "pnlBottom";
        pnlBottom.Size = new Size(284, 29);
        pnlBottom.TabIndex = 31;
        pnlBottom.Text = "nuiPanel1";
        layerHeader.Dock = DockStyle.Top;
        layerHeader.Location = new Point(0, 0);
        layerHeader.Name = "layerHeader";
        layerHeader.Size = new Size(300, 26);
        layerHeader.TabIndex = 32;
        layerHeader.HeaderText = "Layers";
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(pnlBottom);
        Controls.Add(layerHeader);
        Controls.Add(pnlMain);
        Name = "LayerControl";
        Size = new Size(300, 465);
        ResumeLayout(false);
    }
}
