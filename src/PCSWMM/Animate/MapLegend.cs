/*
 * Implements the floating legend shown over the map panel. BaseLegend measures and paints the
 * items. This class adds dragging within the parent with a 10-pixel margin and a right-click menu
 * for the options editor popup, the large-gradient toggle and hiding the legend. The constructor
 * must create the toolbar and menu before LocalizeCommands sets their text. Legend contents
 * round-trip as Layer and Section XML through SaveProps, ApplyPropsTo, ReadXml, LoadEntries and
 * DrawEntries.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PCSWMM.Animate;
using PCSWMM.Print;
using Nevron.GraphicsCore;
using Nevron.PropertyGrid;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;

namespace PCSWMM.Animate
{
    /// <summary>
    /// Adds its own mouse handling and menus on top of BaseLegend. The legendItems list inherited
    /// from the base is cleared and refilled by the reading methods below.
    /// </summary>
    internal class MapLegend : BaseLegend
    {
        private const int EdgeMargin = 10;

        internal const string MapLegendTitle = "Map Legend";

        internal const string LayerTagName = "layer";

        /// <summary>
        /// Registry value name under General that keeps the large-gradient choice between sessions;
        /// the constructor reads it and PageCommandTwo_Click writes it.
        /// </summary>
        private const string LargeGradientKey = "Large Map Gradient";

        /// <summary>
        /// Serialized legend XML produced by SaveProps and consumed by ApplyPropsTo; null or empty
        /// means nothing to apply.
        /// </summary>
        private string props;

        private FormMain formMain;

        private DpiScale dpiScale;

        private StyledToolbar toolbar;

        private NCommand optionsPopupCommand;

        /// <summary>
        /// Time the last options popup finished; CanShowPopup rejects a request made within 0.2
        /// seconds of it.
        /// </summary>
        private DateTime timeArray;

        private TimedContextMenu contextMenu;

        private NCommand pageCommandOne;

        private NCommand pageCommandTwo;

        private NCommand pageCommandThree;

        /// <summary>
        /// Set by a left press while dragging is allowed and cleared by any mouse up, so the legend
        /// moves only between those two events.
        /// </summary>
        private bool isDragging;

        private Point dragStartCursor;

        private Point dragStartLocation;

        /// <summary>
        /// This override and the five after it only attach PropertyFilter(false); their get and set
        /// pass straight to the base class.
        /// </summary>
        [PropertyFilter(false)]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        [PropertyFilter(false)]
        public override FloatPoint RealLocation
        {
            get
            {
                return base.RealLocation;
            }
            set
            {
                base.RealLocation = value;
            }
        }

        [PropertyFilter(false)]
        public override FloatSize RealSize
        {
            get
            {
                return base.RealSize;
            }
            set
            {
                base.RealSize = value;
            }
        }

        [PropertyFilter(false)]
        public override bool DropShadow
        {
            get
            {
                return base.DropShadow;
            }
            set
            {
                base.DropShadow = value;
            }
        }

        [PropertyFilter(false)]
        public override BorderSettings Border
        {
            get
            {
                return base.Border;
            }
            set
            {
                base.Border = value;
            }
        }

        [PropertyFilter(false)]
        public override PageMargins Padding
        {
            get
            {
                return base.Padding;
            }
            set
            {
                base.Padding = value;
            }
        }

        /// <summary>
        /// Setting the color also sets BackColor, which OnPaintBackground clears with and
        /// ShowOptionsPopup gives to the editor panel. A repaint is then requested.
        /// </summary>
        [PrintCategory(7)]
        public override Color BGColor
        {
            get
            {
                return base.BGColor;
            }
            set
            {
                base.BGColor = (base.BackColor = value);
                RequestRefresh();
            }
        }

        internal string Props
        {
            get
            {
                return props;
            }
            private set
            {
                props = value;
            }
        }

        /// <summary>
        /// LargeGradient must be read before CreateContextMenu seeds pageCommandTwo.Checked from
        /// it. The menus must exist before LocalizeCommands assigns their text.
        /// </summary>
        internal MapLegend()
        {
            fontScale = 96f;
            base.Size = new Size(200, 500);
            base.Location = new Point(EdgeMargin, EdgeMargin);
            base.MinimumSize = new Size(120, 50);
            formMain = AppContext.MainForm;
            dpiScale = new DpiScale(fontScale, fontScale);
            FontStyle.SetFontSize(PCSWMM.Enums.TFontSize.Medium);
            FontColor = Color.Black;
            SlantedLine = false;
            LargeGradient = AppHelpers.ReadRegistryBool(null, "General", LargeGradientKey, true);
            NumColumn = 1;
            Title.Text = null;
            CreateToolbar();
            CreateContextMenu();
            LocalizeCommands();
        }

        /// <summary>
        /// The three commands are, in order: open the options popup (this shares the toolbar's
        /// handler), toggle large gradient, and hide the legend through the map panel.
        /// </summary>
        private void CreateContextMenu()
        {
            contextMenu = new TimedContextMenu();
            pageCommandOne = new NCommand();
            pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_LayerProperties;
            pageCommandOne.Click += new CommandEventHandler(OptionsPopupCommand_Click);
            contextMenu.Commands.Add(pageCommandOne);
            pageCommandTwo = new NCommand();
            pageCommandTwo.Checked = LargeGradient;
            pageCommandTwo.Click += new CommandEventHandler(PageCommandTwo_Click);
            contextMenu.Commands.Add(pageCommandTwo);
            pageCommandThree = new NCommand();
            pageCommandThree.Click += new CommandEventHandler(PageCommandThree_Click);
            contextMenu.Commands.Add(pageCommandThree);
        }

        /// <summary>
        /// Flips the check, copies it into LargeGradient and saves it under the registry key the
        /// constructor reads. ReloadLayers then rebuilds, resizes and repaints the legend.
        /// </summary>
        private void PageCommandTwo_Click(object sender, CommandEventArgs e)
        {
            pageCommandTwo.Checked = !pageCommandTwo.Checked;
            LargeGradient = pageCommandTwo.Checked;
            AppHelpers.WriteRegistryObject(null, "General", LargeGradientKey, LargeGradient);
            ReloadLayers();
        }

        private void CreateToolbar()
        {
            toolbar = new StyledToolbar();
            Controls.Add(toolbar);
            toolbar.Dock = DockStyle.None;
            toolbar.DefaultCommandStyle = CommandStyle.StandardSmallImageAndText;
            optionsPopupCommand = new NCommand();
            optionsPopupCommand.Click += new CommandEventHandler(OptionsPopupCommand_Click);
            toolbar.Commands.Add(optionsPopupCommand);
            toolbar.MouseMove += new MouseEventHandler(Toolbar_MouseMove);
            toolbar.Visible = false;
            PositionToolbar();
        }

        private NPopup CreateOptionsPopup()
        {
            NPopup nPopup = formMain.CreatePopup(this);
            nPopup.PlacementTarget = toolbar;
            nPopup.HostedControl = Editor.GetPanel();
            nPopup.AcceptKey = Keys.None;
            nPopup.Owner = formMain;
            nPopup.HasShadow = false;
            return nPopup;
        }

        /// <summary>
        /// Restores the command icon while the pointer is over the toolbar. HideToolbarImage
        /// removes it again on legend mouse moves and after the popup.
        /// </summary>
        private void Toolbar_MouseMove(object sender, MouseEventArgs e)
        {
            toolbar.Cursor = Cursors.Default;
            if (optionsPopupCommand.Properties.ImageInfo.Image == null)
            {
                optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_LayerProperties;
                toolbar.Refresh();
            }
        }

        private void PositionToolbar()
        {
            toolbar.Location = new Point(2, 2);
        }

        private void PageCommandThree_Click(object sender, CommandEventArgs e)
        {
            formMain.MapPanel.HideMapLegend();
        }

        private void OptionsPopupCommand_Click(object sender, CommandEventArgs e)
        {
            ShowOptionsPopup();
        }

        /// <summary>
        /// Rejects one request that arrives within 0.2 seconds of the last popup. Moving timeArray
        /// back an hour lets the following request pass.
        /// </summary>
        private bool CanShowPopup()
        {
            if ((DateTime.Now - timeArray).TotalSeconds < 0.2)
            {
                timeArray = timeArray.AddHours(-1.0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any exception while building or showing the popup is reported in an error dialog instead
        /// of reaching the command handler.
        /// </summary>
        private void ShowOptionsPopup()
        {
            try
            {
                if (CanShowPopup())
                {
                    NPopup nPopup = CreateOptionsPopup();
                    // For a 200-pixel-wide legend with the command's left edge at 2, x is 197. The
                    // vertical offset is minus the toolbar height minus 2.
                    int x = base.Width - optionsPopupCommand.VisualState.Bounds.Left - 1;
                    nPopup.PlacementInfo.Offset = new NPoint(x, -2 - toolbar.Height);
                    // The tree is rebuilt before the panel size is read, so the popup is sized 4
                    // pixels larger than the current content.
                    Editor.RebuildTree();
                    Control editorControl = Editor.GetPanel();
                    nPopup.Size = new NSize(editorControl.Size.Width + 4, editorControl.Size.Height + 4);
                    Size editorSize = editorControl.Size;
                    ((NUIPanel)editorControl).FillInfo.Color = base.BackColor;
                    nPopup.Display();
                    nPopup.Dispose();
                    // The timestamp is taken after Display and Dispose return. The editor panel
                    // then gets back the size read before display.
                    timeArray = DateTime.Now;
                    editorControl.Size = editorSize;
                    HideToolbarImage();
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        private void HideToolbarImage()
        {
            if (optionsPopupCommand.Properties.ImageInfo.Image != null)
            {
                optionsPopupCommand.Properties.ImageInfo.Image = null;
                toolbar.Refresh();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keeps RealSize equal to the pixel size divided by fontScale; with 96, a 192 by 480
            // control becomes 2 by 5.
            SetRealSize = new FloatSize((float)base.Size.Width / fontScale, (float)base.Size.Height / fontScale);
        }

        /// <summary>
        /// While MapPanel's ncommand_37 is checked, no drag starts. Otherwise a left press records
        /// the screen cursor and the location, and any other button cancels dragging.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!formMain.MapPanel.ncommand_37.Checked)
            {
                if (e.Button == MouseButtons.Left)
                {
                    isDragging = true;
                    dragStartCursor = Cursor.Position;
                    dragStartLocation = base.Location;
                    base.Cursor = Cursors.SizeAll;
                }
                else
                {
                    isDragging = false;
                    base.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Any button release ends a drag; a right release also opens the context menu at the
        /// screen mouse position.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            isDragging = false;
            base.Cursor = Cursors.Default;
            if (e.Button == MouseButtons.Right)
            {
                contextMenu.Show(Control.MousePosition);
            }
        }

        /// <summary>
        /// When ncommand_37 disables dragging, only the cursor is reset. Otherwise a drag moves the
        /// legend and refreshes the parent.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            HideToolbarImage();
            if (!formMain.MapPanel.ncommand_37.Checked)
            {
                if (isDragging)
                {
                    Control parent = Parent;
                    Point position = Cursor.Position;
                    // Screen coordinates keep the offset correct while the control moves under the
                    // pointer. For example, start (10, 10) with the cursor moved by (30, -10)
                    // gives MoveTo(40, 0), and y is then clamped to 10.
                    int x = position.X - dragStartCursor.X;
                    position = Cursor.Position;
                    int y = position.Y - dragStartCursor.Y;
                    x = dragStartLocation.X + x;
                    y = dragStartLocation.Y + y;
                    MoveTo(x, y);
                    base.Cursor = Cursors.SizeAll;
                    parent.Refresh();
                }
                else
                {
                    base.Cursor = Cursors.SizeAll;
                }
            }
            else if (base.Cursor != Cursors.Default)
            {
                base.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Keeps every edge 10 pixels inside the parent. Example: parent 800 wide, legend 200, x
        /// 700 gives maxX 790 and x 590. The right and bottom checks run last, so a legend wider
        /// than the parent minus 20 ends left of 10.
        /// </summary>
        internal void MoveTo(int x, int y)
        {
            Control parent = Parent;
            int maxX = parent.Width - 10;
            int maxY = parent.Height - 10;
            if (x < 10)
            {
                x = 10;
            }
            if (y < 10)
            {
                y = 10;
            }
            if (x + base.Width > maxX)
            {
                x = maxX - base.Width;
            }
            if (y + base.Height > maxY)
            {
                y = maxY - base.Height;
            }
            base.Location = new Point(x, y);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            pevent.Graphics.Clear(base.BackColor);
        }

        /// <summary>
        /// Ignores the brush and bounds arguments. It fills the client rectangle, shrunk by 5
        /// pixels on each side, through the shared AppContext.SharedBrush set to the main form's
        /// color_3, or to the palette control color when there is no main form.
        /// </summary>
        internal override void FillBackground(Graphics graphics, RectangleF bounds, SolidBrush brush, DpiScale scale)
        {
            if (formMain != null)
            {
                AppContext.SharedBrush.Color = formMain.color_3;
            }
            else
            {
                AppContext.SharedBrush.Color = NUIManager.Palette.Control;
            }
            bounds = base.ClientRectangle;
            bounds.Inflate(-5f, -5f);
            graphics.FillRectangle(AppContext.SharedBrush, bounds);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            DrawLegend(pevent.Graphics);
        }

        /// <summary>
        /// The object is rendered first, the border over it, and the body last. The rectangle loses
        /// one pixel per side because DrawRectangle's outline extends one pixel past the width and
        /// height.
        /// </summary>
        internal void DrawLegend(Graphics graphics)
        {
            RenderObject(graphics, dpiScale);
            Rectangle clientRectangle = base.ClientRectangle;
            clientRectangle.Height--;
            clientRectangle.Width--;
            Pen pen = new Pen(Border.Color);
            graphics.DrawRectangle(pen, clientRectangle);
            pen.Dispose();
            // The body gets the client width minus one and the fixed height 8888 instead of the
            // client height.
            clientRectangle.Height = 8888;
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            DrawLegendBody(graphics, clientRectangle);
        }

        protected override MapFavorite CreateContext()
        {
            BaseFavorite baseFavorite = formMain.MapPanel.imethod_9();
            return baseFavorite as MapFavorite;
        }

        protected override void RefreshLegend()
        {
            Refresh();
        }

        internal void LocalizeCommands()
        {
            pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("2716") + "...";
            pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("8634");
            pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("9104");
            legendItems.Clear();
            Editor.UpdateHintText();
            ResizeToContent();
        }

        internal void ResetBorderColor()
        {
            Border.Color = NUIManager.Palette.ControlBorder;
        }

        internal override void ReloadLayers()
        {
            base.ReloadLayers();
            ResizeToContent();
            RequestRefresh();
        }

        /// <summary>
        /// Resizes only when both measured sides exceed 10 and differ from the current size,
        /// capping at the parent size minus 20 and then moving the control back 10 pixels inside
        /// the right and bottom. For example, measured height 700 in a 600-high parent becomes 580.
        /// </summary>
        internal void ResizeToContent()
        {
            Size size = MeasureLegend();
            if (size.Height > 10 && size.Width > 10 && (size.Height != base.Height || size.Width != base.Width))
            {
                int margin = 20;
                if (size.Width > Parent.Width - 20)
                {
                    size.Width = Parent.Width - margin;
                }
                if (size.Height > Parent.Height - margin)
                {
                    size.Height = Parent.Height - margin;
                }
                base.Size = size;
                if (base.Bounds.Right > Parent.Width - 10)
                {
                    base.Location = new Point(Parent.Width - 10 - base.Width, base.Location.Y);
                }
                if (base.Bounds.Bottom > Parent.Height - 10)
                {
                    base.Location = new Point(base.Location.X, Parent.Height - 10 - base.Height);
                }
            }
        }

        /// <summary>
        /// Wraps the WriteLayers output in a Legend element with no XML declaration and stores the
        /// text in Props, in the shape ApplyPropsTo reads.
        /// </summary>
        internal void SaveProps()
        {
            StringBuilder stringBuilder = new StringBuilder();
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.OmitXmlDeclaration = true;
            using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings))
            {
                xmlWriter.WriteStartElement("Legend");
                WriteLayers(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            Props = stringBuilder.ToString();
        }

        /// <summary>
        /// The reader must sit on a Legend start element; otherwise nothing is read, but the items
        /// are still cleared and ReloadLayers still runs. The builder argument is not used here.
        /// </summary>
        public override void ReadXml(XmlReader reader, StringBuilder builder)
        {
            LayerLegendItem currentItem = null;
            legendItems.Clear();
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Legend")
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Legend")
                        {
                            break;
                        }
                        continue;
                    }
                    string name;
                    // Layer elements start a new item. Section elements apply attributes to the
                    // latest item, which is null if a Section comes before any Layer. Other
                    // elements are skipped.
                    if ((name = reader.Name) == null || !(name == "Layer"))
                    {
                        if (name == "Section")
                        {
                            ReadLayerAttributes(currentItem, reader);
                        }
                    }
                    else
                    {
                        currentItem = ReadLayer(reader);
                    }
                }
            }
            ReloadLayers();
        }

        /// <summary>
        /// Each Legend element found in Props is handed to the target's ReadXml, which reads on
        /// from that element.
        /// </summary>
        internal void ApplyPropsTo(BaseLegend target)
        {
            if (!string.IsNullOrEmpty(Props))
            {
                StringBuilder stringBuilder = new StringBuilder();
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(Props)))
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Legend")
                        {
                            target.ReadXml(xmlReader, stringBuilder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The index passed by reference carries over from one item to the next. Any exception
        /// silently stops the loop, and items already written are kept.
        /// </summary>
        internal void DrawEntries(ProjectFile project)
        {
            int index = 0;
            if (legendItems != null && legendItems.Count != 0)
            {
                try
                {
                    for (int i = 0; i < legendItems.Count; i++)
                    {
                        legendItems[i].WriteLegendXml(project, ref index);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds items from lines whose XML follows the first '='. The current Layer carries
        /// across lines, so a Section on a later line attaches to it. This does not call
        /// ReloadLayers, and an exception silently ends loading.
        /// </summary>
        internal void LoadEntries(System.Collections.Generic.List<string> lines)
        {
            LayerLegendItem currentItem = null;
            try
            {
                legendItems.Clear();
                for (int i = 0; i < lines.Count; i++)
                {
                    // Without an '=', IndexOf gives -1, so Substring(0) parses the whole line.
                    int separator = lines[i].IndexOf('=');
                    using (XmlReader xmlReader = XmlReader.Create(new StringReader(lines[i].Substring(separator + 1))))
                    {
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                if (xmlReader.Name == "Layer")
                                {
                                    currentItem = ReadLayer(xmlReader);
                                    continue;
                                }
                                if (xmlReader.Name == "Section")
                                {
                                    ReadLayerAttributes(currentItem, xmlReader);
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
