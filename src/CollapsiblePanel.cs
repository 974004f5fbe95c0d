/*
 * Shows map layers as gallery rows with lock icons, optionally with a scenario sub-panel in the
 * same gallery, on top of a base panel that lays one content control out below a header. It also
 * holds two collections that start a new inner queue or dictionary when adding throws
 * OutOfMemoryException, and a table of per-index alias and field name maps.
 * LayerGallery.RebuildItems fills rows from layer names and RefreshLayerItem updates one row.
 * Mouse moves swap a locked row's icon for a hover bitmap that ApplyTheme renders.
 * UpdateHostVisibility sizes and shows the scenario panel, and SyncSummaryPanel refills it first.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using PCSWMM.Properties;
using TatukGIS.NDK;
using System.Collections;
using WinFormsToolTip = System.Windows.Forms.ToolTip;

internal partial class LayerGallery : CollapsiblePanel
{
    // Fields
    private FormMain formMain = AppContext.MainForm;
    /// <summary>
    /// Main gallery set as this panel's content; each item's label Tag holds the layer name the
    /// item was built from.
    /// </summary>
    private NGalleryPanel layersPanel = GISTable.CreateGalleryPanel();
    /// <summary>
    /// Stays null until ApplyTheme has run RenderHoverLockImage; after that the same bitmap is
    /// reused and repainted.
    /// </summary>
    private Image hoverLockImage = null;
    /// <summary>
    /// Added as a child of layersPanel rather than of this panel, so its bounds are in layersPanel
    /// coordinates and it overlays the lower part of the gallery.
    /// </summary>
    private CollapsiblePanel scenarioPanel = null;
    private NGalleryPanel scenarioGalleryPanel = GISTable.CreateGalleryPanel();

    // Methods
    internal LayerGallery()
    {
        // Item clicks go to the GIS table's handler, so selection behaviour lives there and not in
        // this class.
        this.layersPanel.ItemClick += (new NGalleryItemEventHandler(this.formMain.GIStable.galleryPanel_ItemClick));
        this.layersPanel.MouseMove += (new MouseEventHandler(this.layersPanel_MouseMove));
        // SetContent adds layersPanel as a child and lays it out below the header right away.
        base.SetContent(this.layersPanel);
        this.scenarioGalleryPanel.SelectionMode = GalleryPanelSelectionMode.None;
        this.scenarioPanel = new CollapsiblePanel();
        this.scenarioPanel.SetContent(this.scenarioGalleryPanel);
        // BringToFront keeps the scenario panel drawn above the gallery items it overlaps.
        this.layersPanel.Controls.Add(this.scenarioPanel);
        this.scenarioPanel.BringToFront();
        this.scenarioPanel.Width = base.Width;
        // Hidden until UpdateHostVisibility finds enough free space below the items.
        this.scenarioPanel.Visible = false;
        return;
    }

    /// <summary>
    /// Paints a 16x16 hover icon: the palette's HighlightDark fill, the lock resource on top, then
    /// a dotted black border. The border is drawn at 0..15 so the whole rectangle fits inside 16
    /// pixels. Redrawing on every call picks up palette changes while keeping the same bitmap
    /// object that items may still reference.
    /// </summary>
    private void RenderHoverLockImage()
    {
        if (this.hoverLockImage == null)
        {
            this.hoverLockImage = new Bitmap(16, 0x10);
        }
        Graphics graphics = Graphics.FromImage(this.hoverLockImage);
        SolidBrush brush = new SolidBrush(NUIManager.Palette.HighlightDark);
        graphics.FillRectangle(brush, 0, 0, 0x10, 0x10);
        graphics.DrawImage(Resources._16_lock, 0, 0);
        Pen pen = new Pen(Color.Black);
        pen.DashStyle = DashStyle.Dot;
        graphics.DrawRectangle(pen, 0, 0, 15, 15);
        pen.Dispose();
        brush.Dispose();
    }

    /// <summary>
    /// Runs only while no mouse button is held, so drags and clicks do not change icons.
    /// </summary>
    private void layersPanel_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.None)
        {
            NPoint point = new NPoint((double)e.X, (double)e.Y);
            NGalleryItem[] itemArray = this.layersPanel.GetItems(ItemState.Hovered, true);
            NGalleryItem item1 = this.layersPanel.ItemFromPoint(point, true);
            // Only acts when the item under the cursor is the first item the panel reports as
            // hovered. A null or empty result means nothing is hovered.
            if ((itemArray != null) && (itemArray.Length > 0) && (itemArray[0] == item1))
            {
                // The Tag was set to the layer name in AddItem.
                string tag = ((NLabelElement)item1.Label).Tag.ToString();
                // Only layers that ContainsLayerName reports get a lock icon, so only those swap
                // between the plain and hover versions.
                if (AppContext.MainForm.ContainsLayerName(tag))
                {
                    // The bounds come from the item index and the scroll offset rather than from
                    // the item's own layout.
                    Rectangle rectangle = this.GetLockIconBounds(item1.Index);
                    if (rectangle.Contains(e.Location))
                    {
                        ((NImageAndTextItem)item1.Label).Image = this.hoverLockImage;
                    }
                    else
                    {
                        ((NImageAndTextItem)item1.Label).Image = Resources._16_lock;
                    }
                }

                // Any other row still showing the hover bitmap gets the plain lock back, so at
                // most one row shows it at a time.
                this.ResetHoverImages(item1);
            }
        }
    }

    /// <summary>
    /// Returns the lock icon rectangle in layersPanel client coordinates, assuming one item per
    /// row: y = index * itemHeight - vertical scroll + (itemHeight - 16) / 2, and x is fixed at 5.
    /// With index 2, height 24 and scroll 10, y = 48 - 10 + 4 = 42, which gives (5, 42, 16, 16).
    /// </summary>
    private System.Drawing.Rectangle GetLockIconBounds(int index)
    {
        int y = ((index * this.layersPanel.ItemSize.Height) - this.layersPanel.ScrollAmount.Height)
            + (((int)(((float)this.layersPanel.ItemSize.Height) - 16f)) / 2);
        return new System.Drawing.Rectangle(5, y, 16, 16);
    }

    /// <summary>
    /// Compares by reference, so only items whose image is this exact bitmap are reset.
    /// </summary>
    private void ResetHoverImages(NGalleryItem hoveredItem)
    {
        for (int i = 0; i < this.layersPanel.Items.Count; i++)
        {
            NGalleryItem item = this.layersPanel.Items[i];
            if ((item != hoveredItem) && (((NImageAndTextItem)item.Label).Image == this.hoverLockImage))
            {
                ((NImageAndTextItem)item.Label).Image = Resources._16_lock;
            }
        }
    }

    /// <summary>
    /// Finds the first item whose Tag equals layer.Name, then reapplies its lock state and label
    /// text. A null layer, or no matching item, leaves the gallery unchanged.
    /// </summary>
    public void RefreshLayerItem(TGIS_Layer layer)
    {
        if (layer != null)
        {
            for (int layerIndex = 0; layerIndex < this.layersPanel.Items.Count; layerIndex++)
            {
                string layerName = (string)((NLabelElement)this.layersPanel.Items[layerIndex].Label).Tag;
                if (layerName == layer.Name)
                {
                    this.ApplyLockState(this.layersPanel.Items[layerIndex], layerName);
                    LayerGalleryPanel.ApplyLayerLabel(this.layersPanel, this.layersPanel.Items[layerIndex].Label, layer, this.formMain.GetLayerDisplayName(layer));
                    LayerGalleryPanel.ConfigureLabel(this.layersPanel.Items[layerIndex].Label);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Clears the gallery and adds one item per name, in list order. A plain vector layer is added
    /// directly, and a compound vector layer adds its active sub-layer. Any other layer, a missing
    /// layer, or a compound layer with no active sub-layer adds nothing. The item size is set last,
    /// to the panel width and the given height.
    /// </summary>
    internal void RebuildItems(List<string> layerNames, int itemHeight)
    {
        // The struct carries the loop state into AddItem by reference, so AddItem reads the
        // current Index and Layer.
        RebuildState state = default(RebuildState);
        state.Owner = this;
        state.LayerNames = layerNames;
        this.layersPanel.Items.Clear();
        for (state.Index = 0; state.Index < state.LayerNames.Count; state.Index++)
        {
            // A null result is neither a TGIS_LayerVector nor a compound layer, so that name is
            // skipped.
            state.Layer = VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, state.LayerNames[state.Index]);

            if (state.Layer is TGIS_LayerVector)
            {
                this.AddItem(ref state);
            }
            else
            {
                TGIS_LayerCompoundVector compound = state.Layer as TGIS_LayerCompoundVector;
                TGIS_LayerVector subLayer;
                if ((compound != null) && VectorLayerExtensions.FindActiveSubLayer(compound, out subLayer))
                {
                    // From here the label describes the sub-layer, while the Tag still holds the
                    // requested name from the list.
                    state.Layer = subLayer;
                    this.AddItem(ref state);
                }
            }
        }

        this.layersPanel.ItemSize = new NSize((double)this.layersPanel.Width, itemHeight);
        this.layersPanel.BringToFront();
    }

    /// <summary>
    /// Lock state is decided by ContainsLayerName alone. A locked layer gets the 16x16 lock and
    /// NoCheckBoxProperty style, and any other layer has its image cleared and gets the default
    /// style.
    /// </summary>
    private void ApplyLockState(NGalleryItem item, string layerName)
    {
        if (AppContext.MainForm.ContainsLayerName(layerName))
        {
            ((NImageAndTextItem)item.Label).Image = Resources._16_lock;
            ((NImageAndTextItem)item.Label).ImageSize = new NSize(16.0, 16.0);
            ((NImageAndTextItem)item.Label).ItemStyle = ItemStyle.NoCheckBoxProperty;
        }
        else
        {
            ((NImageAndTextItem)item.Label).Image = null;
            ((NImageAndTextItem)item.Label).ItemStyle = ItemStyle.Default;
        }
    }

    /// <summary>
    /// Must run before the hover image is needed, because it creates or repaints the bitmap.
    /// </summary>
    internal void ApplyTheme()
    {
        NUIManager.ApplyPalette(this.layersPanel);
        this.layersPanel.BackColor = this.formMain.color_3;
        this.RenderHoverLockImage();
    }

    internal void ClearSelection()
    {
        this.layersPanel.DeselectAll();
    }

    /// <summary>
    /// Checks whether the current cursor, converted to gallery client coordinates, lies inside the
    /// lock icon bounds of the row at the given index, not inside the whole row.
    /// </summary>
    internal bool IsMouseOverItem(int index)
    {
        Point p = MousePosition;
        p = this.layersPanel.PointToClient(p);
        return this.GetLockIconBounds(index).Contains(p);
    }

    /// <summary>
    /// Changes only the height and keeps the current item width.
    /// </summary>
    internal void UpdateItemHeight()
    {
        this.layersPanel.ItemSize = new NSize(this.layersPanel.ItemSize.Width, (double)this.formMain.int_16);
    }

    /// <summary>
    /// Matches on the label's display Text, while RefreshLayerItem matches on Tag; only the first
    /// match is selected.
    /// </summary>
    internal void SelectLayer(TGIS_Layer layer)
    {
        if (layer != null)
        {
            for (int j = 0; (j < this.layersPanel.Items.Count); j++)
            {
                if (((NImageAndTextItem)this.layersPanel.Items[j].Label).Text == layer.Name)
                {
                    this.layersPanel.Items[j].Selected = true;
                    return;
                }
            }
        }
    }

    internal void LocalizeHeaders()
    {
        this.SetHeaderText(Localizer2.GetLocalizedString("8967"));
        this.scenarioPanel.SetHeaderText(Localizer2.GetLocalizedString("4272"));
    }

    /// <summary>
    /// Shows the scenario panel only for the SWMM engine in display mode Value2, and only when more
    /// than 100 pixels remain. Used space is (items + 1) * itemHeight + 8 + layersPanel.Y, and the
    /// free space is this panel's Height minus that. With 10 items of height 24, Y of 20 and Height
    /// 500: 11 * 24 + 8 + 20 = 292, leaving 208, so the panel is set 208 high at the bottom of
    /// layersPanel.
    /// </summary>
    internal void UpdateHostVisibility()
    {
        bool flag = false;
        if (this.formMain.IsSwmmEngine() && (this.formMain.GIStable.GetDisplayMode() == AlignMode.Value2))
        {
            int num = ((this.layersPanel.Items.Count + 1) * this.layersPanel.ItemSize.Height)
                + 8 + this.layersPanel.Location.Y;
            num = base.Height - num;
            if (num > 0x64)
            {
                int num2 = num;
                num = this.layersPanel.Height - num2;
                this.scenarioPanel.Bounds = new Rectangle(0, num, this.layersPanel.Width, num2);
                flag = true;
            }
        }
        // Visible is set only when it changes.
        if (this.scenarioPanel.Visible != flag)
        {
            this.scenarioPanel.Visible = flag;
        }
    }

    /// <summary>
    /// Refills the scenario gallery from the favorite store and gives it the same item size as the
    /// layer rows, then recomputes whether it fits.
    /// </summary>
    internal void SyncSummaryPanel()
    {
        this.formMain.ModelBridge.FavoriteStore.FillGallery(this.scenarioGalleryPanel);
        this.scenarioGalleryPanel.ItemSize = this.layersPanel.ItemSize;
        this.UpdateHostVisibility();
    }

    internal void HideHost()
    {
        this.scenarioPanel.Visible = false;
    }

    /// <summary>
    /// Builds one row: label font from this control's font, Tag set to the requested layer name,
    /// lock state and label text from state.Layer, animation off, then the item is appended.
    /// </summary>
    private void AddItem(ref RebuildState state)
    {
        state.Item = new TableGalleryItem(false);
        state.Label = state.Item.Label;
        ((NThemableElement)state.Label).Style.FontInfo = new NThemeFontInfo(this.Font.Name, (double)this.Font.Size, FontStyleEx.Regular);
        ((NUIFrameworkElement)state.Label).Tag = state.LayerNames[state.Index];
        // Uses the resolved layer's name, which for a compound layer is the sub-layer's name
        // rather than the Tag.
        this.ApplyLockState(state.Item, state.Layer.Name);
        LayerGalleryPanel.ApplyLayerLabel(this.layersPanel, state.Label, state.Layer, this.formMain.GetLayerDisplayName(state.Layer));
        LayerGalleryPanel.ConfigureLabel(state.Label);
        ((NVisualElement)state.Label).Animatable = false;
        this.layersPanel.Items.Add(state.Item);
    }

    /// <summary>
    /// Loop state shared between RebuildItems and AddItem; Item and Label are overwritten for each
    /// added row.
    /// </summary>
    private struct RebuildState
    {
        public NGalleryItem Item;
        public NLabelElement Label;
        public LayerGallery Owner;
        public List<string> LayerNames;
        public int Index;
        public TGIS_Layer Layer;
    }
}

/// <summary>
/// Panel with a header docked at the top and one content control placed by hand below it; the
/// layout is redone on each size change and on SetContent.
/// </summary>
public class CollapsiblePanel : NUIPanel
{
    // Fields
    private bool useHeaderOffset = true;
    /// <summary>
    /// Docked to the top, so its Height sets where the content starts.
    /// </summary>
    private PanelHeader header = new PanelHeader();
    /// <summary>
    /// The only control that the size-change layout places; null means nothing is laid out.
    /// </summary>
    private Control content = null;

    // Methods
    internal string GetHeaderText()
    {
        return this.header.HeaderText;
    }
    /// <summary>
    /// Refresh repaints the header at once with the new text.
    /// </summary>
    internal void SetHeaderText(string text)
    {
        this.header.HeaderText = text;
        this.header.Refresh();
    }

    internal bool GetUseHeaderOffset()
    {
        return this.useHeaderOffset;
    }

    /// <summary>
    /// Takes effect only at the next layout, which runs on the next size change or SetContent call.
    /// </summary>
    internal void SetUseHeaderOffset(bool value)
    {
        this.useHeaderOffset = value;
    }

    internal PanelHeader GetHeader()
    {
        return this.header;
    }

    internal Control GetContent()
    {
        return this.content;
    }

    /// <summary>
    /// Sets a sunken border and adds the header one row high, with layout suspended while the
    /// header is added.
    /// </summary>
    public CollapsiblePanel()
    {
        base.Border.Style = BorderStyle3D.Sunken;
        this.header.UseAccentText = true;
        base.SuspendLayout();
        this.header.Dock = DockStyle.Top;
        this.header.Location = new System.Drawing.Point(0, 0);
        this.header.Size = new System.Drawing.Size(0xbc, LayoutHelpers.RowHeight);
        base.Controls.Add(this.header);
        base.Size = new System.Drawing.Size(0xbc, 0x206);
        base.ResumeLayout(false);
        // Subscribed after the initial sizing; no content exists yet at that point anyway.
        this.SizeChanged += new System.EventHandler(this.CollapsiblePanel_SizeChanged);
        return;
    }

    /// <summary>
    /// Places the content only when it is a direct child of this panel. The graph control uses a
    /// fixed 2-pixel gap below the header and extends past the sides. Otherwise, with header offset
    /// on, the content starts one pixel left and is two pixels wider than the client area, and
    /// grids and tab controls are moved up to overlap the header. With header offset off, the
    /// content sits exactly below the header at full width.
    /// </summary>
    private void CollapsiblePanel_SizeChanged(object sender, EventArgs e)
    {
        try
        {
            if ((this.content != null) && (this.content.Parent == this))
            {
                FormMain formMain = AppContext.MainForm;
                if (((formMain != null) && (formMain.Graph != null)) && ((this.content == formMain.Graph.class194_0) && formMain.Graph.method_362()))
                {
                    this.content.Location = new System.Drawing.Point(-1, this.header.Height + 2);
                    this.content.Size = new System.Drawing.Size(base.Width + 2, base.Height - this.content.Location.Y);
                }
                else
                {
                    if (this.useHeaderOffset)
                    {
                        bool flag = false;
                        int y = this.header.Height;
                        if (this.content is ScrollableDataGridView)
                        {
                            // A flat-bordered panel inside a GISTable also makes the grid one
                            // pixel shorter.
                            if ((base.Border.Style == BorderStyle3D.Flat) && (base.Parent is GISTable))
                            {
                                flag = true;
                            }
                            // Grids overlap the header by one pixel.
                            y--;
                        }
                        else if (this.content is NTabControl)
                        {
                            // A tab control overlaps by 2 pixels when its grandparent is a
                            // GISTable, and by 3 otherwise.
                            Control control = this.content.Parent?.Parent;

                            if ((control != null) && (control is GISTable))
                            {
                                y -= 2;
                            }
                            else
                            {
                                y -= 3;
                            }
                        }
                        this.content.Location = new System.Drawing.Point(-1, y);
                        if (flag)
                        {
                            this.content.Size = new System.Drawing.Size(base.ClientSize.Width + 2, (base.Height - y) - 1);
                        }
                        else
                        {
                            this.content.Size = new System.Drawing.Size(base.ClientSize.Width + 2, base.Height - y);
                        }
                    }
                    else
                    {
                        this.content.Location = new System.Drawing.Point(0, this.header.Height);
                        this.content.Size = new System.Drawing.Size(base.Width, base.Height - this.header.Height);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // Any exception during layout is written to the console and swallowed, so a failed
            // layout leaves the old bounds in place.
            Console.Write(exception);
        }
    }

    /// <summary>
    /// Records the control and turns docking off so the manual layout applies. It then adds the
    /// control as a child, or brings it to front if it is one already, and lays it out at once.
    /// Passing null clears the content reference, and the layout then does nothing.
    /// </summary>
    internal void SetContent(Control control)
    {
        this.content = control;
        if (control != null)
        {
            control.Dock = DockStyle.None;
        }
        if ((control != null) && (control.Parent != this))
        {
            base.Controls.Add(control);
        }
        else if (control != null)
        {
            control.BringToFront();
        }
        this.CollapsiblePanel_SizeChanged(this, null);
    }
}

/// <summary>
/// Queue built from a list of inner queues; an item goes into the current (last) queue, and a new
/// queue is appended when enqueuing throws OutOfMemoryException. Dequeue drains the current queue
/// first, so order is first-in-first-out within each inner queue, but newer inner queues are
/// emptied before older ones.
/// </summary>
internal class OverflowQueue<T>
{
    private List<Queue<T>> queues;
    private Queue<T> currentQueue;
    private int currentIndex;

    /// <summary>
    /// Sums the counts of all inner queues; returns 0 before the first Enqueue.
    /// </summary>
    internal int GetCount()
    {
        if (this.queues == null)
        {
            return 0;
        }
        int num2 = 0;
        using (List<Queue<T>>.Enumerator enumerator = this.queues.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Queue<T> current = enumerator.Current;
                num2 += current.Count;
            }
        }

        return num2;
    }

    /// <summary>
    /// True before first use or when only the first queue is left and it is empty. Emptied later
    /// queues are removed by Dequeue, so more than one queue means items remain.
    /// </summary>
    internal bool IsEmpty()
    {
        if (this.queues == null || this.queues.Count <= 0)
        {
            return true;
        }
        return this.queues.Count == 1 && this.currentQueue.Count <= 0;
    }

    /// <summary>
    /// Requires at least one item: before any Enqueue currentQueue is null, and an empty Queue
    /// throws on Dequeue. When a non-first queue empties it is removed and the previous one becomes
    /// current. For example, with [A: 3 items, B: 1 item], the call returns B's item, drops B and
    /// continues with A.
    /// </summary>
    internal T Dequeue()
    {
        var obj2 = this.currentQueue.Dequeue();
        if ((this.currentQueue.Count == 0) && (this.currentIndex > 0))
        {
            this.queues.RemoveAt(this.currentIndex);
            this.currentIndex--;
            this.currentQueue = this.queues[this.currentIndex];
        }
        return obj2;
    }

    /// <summary>
    /// The first call creates the list and the first inner queue.
    /// </summary>
    internal void Enqueue(T item)
    {
        if (this.queues == null)
        {
            this.currentIndex = 0;
            this.queues = new List<Queue<T>>();
            this.currentQueue = new Queue<T>();
            this.queues.Add(this.currentQueue);
        }
        try
        {
            this.currentQueue.Enqueue(item);
        }
        catch (Exception exception)
        {
            // Any other failure is rethrown; on out-of-memory the item is retried once in a new
            // queue, and a second failure propagates.
            if (!(exception is OutOfMemoryException))
            {
                throw;
            }
            else
            {
                this.currentIndex++;
                currentQueue = new Queue<T>();
                this.queues.Add(currentQueue);
                this.currentQueue.Enqueue(item);
            }
        }
    }
}

/// <summary>
/// Dictionary split across a list of inner dictionaries; a new one is appended when Add throws
/// OutOfMemoryException. Lookups scan the inner dictionaries in order, and Add checks only the
/// current one, so a key in an earlier dictionary can be added again and the earlier entry is then
/// found first.
/// </summary>
internal class OverflowDictionary<T, U>
{
    private List<Dictionary<T, U>> dictionaries;
    private Dictionary<T, U> currentDictionary;
    private int currentIndex;

    /// <summary>
    /// Creates the list and the first dictionary on first use; every public member except GetCount
    /// goes through this.
    /// </summary>
    private List<Dictionary<T, U>> GetDictionaries()
    {
        if (this.dictionaries == null)
        {
            this.currentIndex = 0;
            this.dictionaries = new List<Dictionary<T, U>>();
            this.currentDictionary = new Dictionary<T, U>();
            this.dictionaries.Add(this.currentDictionary);
        }
        return this.dictionaries;
    }

    internal int GetCount()
    {
        if (this.dictionaries == null)
        {
            return 0;
        }
        int num2 = 0;
        using (List<Dictionary<T, U>>.Enumerator enumerator = this.dictionaries.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Dictionary<T, U> current = enumerator.Current;
                num2 += current.Count;
            }
        }
        return num2;
    }

    /// <summary>
    /// True before first use or when only the first dictionary exists and it is empty; RemoveKey
    /// never drops emptied inner dictionaries.
    /// </summary>
    internal bool IsEmpty()
    {
        if (((this.dictionaries != null) && (this.GetDictionaries().Count != 0))
            && ((this.dictionaries.Count != 1) || (this.currentDictionary.Count != 0)))
        {
            return false;
        }
        return true;
    }

    internal void Add(T key, U value)
    {
        try
        {
            this.GetDictionaries();
            // A duplicate key in the current dictionary throws ArgumentException, which is
            // rethrown by the catch below.
            this.currentDictionary.Add(key, value);
        }
        catch (Exception exception)
        {
            if (!(exception is OutOfMemoryException))
            {
                throw;
            }
            else
            {
                this.currentIndex++;
                currentDictionary = new Dictionary<T, U>();
                this.dictionaries.Add(this.currentDictionary);
                this.currentDictionary.Add(key, value);
            }
        }
    }

    internal bool ContainsKey(T key)
    {
        using (List<Dictionary<T, U>>.Enumerator enumerator = this.GetDictionaries().GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.ContainsKey(key))
                {
                    return true;
                }

            }

        }

        return false;
    }

    /// <summary>
    /// Removes the key only from the first inner dictionary that holds it.
    /// </summary>
    internal bool RemoveKey(T key)
    {
        using (List<Dictionary<T, U>>.Enumerator enumerator = this.GetDictionaries().GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Dictionary<T, U> current = enumerator.Current;
                if (current.ContainsKey(key))
                {
                    current.Remove(key);
                    return true;
                }
            }
        }
        return false;
    }

    internal bool TryGetValue(T key, out U value)
    {
        using (List<Dictionary<T, U>>.Enumerator enumerator = this.GetDictionaries().GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.TryGetValue(key, out value))
                {
                    return true;
                }
            }
        }
        value = default(U);
        return false;
    }

    /// <summary>
    /// Values are concatenated in inner-dictionary order, each in that dictionary's own enumeration
    /// order.
    /// </summary>
    internal List<U> GetValues()
    {
        List<U> list = new List<U>();
        using (List<Dictionary<T, U>>.Enumerator enumerator = this.GetDictionaries().GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                list.AddRange(enumerator.Current.Values);
            }
        }
        return list;
    }
}

/// <summary>
/// Holds, per index, a pair of string maps: aliases and fields. Every slot is null until SetMaps
/// fills it.
/// </summary>
internal class NameMapTable
{
    // Fields
    private Dictionary<string, string>[] fieldMaps;
    private Dictionary<string, string>[] aliasMaps;

    // Methods
    internal Dictionary<string, string> GetAliases(int index)
    {
        return this.aliasMaps[index];
    }

    internal Dictionary<string, string> GetFields(int index)
    {
        return this.fieldMaps[index];
    }

    /// <summary>
    /// Both arrays start with count null entries, so SetMaps must be called for an index before
    /// AddName or GetAliases use it.
    /// </summary>
    internal NameMapTable(int count)
    {
        this.aliasMaps = new Dictionary<string, string>[count];
        this.fieldMaps = new Dictionary<string, string>[count];
    }

    /// <summary>
    /// Maps the name to itself in both maps; a name already present throws ArgumentException.
    /// </summary>
    internal void AddName(int index, string name)
    {
        this.aliasMaps[index].Add(name, name);
        this.fieldMaps[index].Add(name, name);
    }

    /// <summary>
    /// Checks alias keys only and skips unset slots.
    /// </summary>
    internal bool ContainsName(string name)
    {
        for (int j = 0; j < this.aliasMaps.Length; j++)
        {
            if ((this.aliasMaps[j] != null) && this.aliasMaps[j].ContainsKey(name))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks both field and alias keys, and only at indexes where both maps are set.
    /// </summary>
    internal bool ContainsAnyName(string name)
    {
        for (int j = 0; j < this.aliasMaps.Length; j++)
        {
            if (((this.aliasMaps[j] != null) && (this.fieldMaps[j] != null))
                && (this.fieldMaps[j].ContainsKey(name) || this.aliasMaps[j].ContainsKey(name)))
            {
                return true;
            }
        }
        return false;
    }

    internal void SetMaps(int index, Dictionary<string, string> aliases, Dictionary<string, string> fields)
    {
        this.aliasMaps[index] = aliases;
        this.fieldMaps[index] = fields;
    }

    /// <summary>
    /// For each enabled index with a field map, calls FormAquifer.FindRemovedIds and records each
    /// returned key with the first index that reported it. The first argument is 7 under the EPANET
    /// engine and j + 14 otherwise, so index 2 passes 16. Keys compare case-insensitively, and
    /// enabled must be at least as long as the maps array.
    /// </summary>
    internal Dictionary<string, int> BuildNameIndex(bool[] enabled)
    {
        int j;
        Dictionary<string, int> dictionary2;
        Dictionary<string, int> dictionary3;
        bool keys = AppContext.MainForm.IsEpanetEngine();
        dictionary2 = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        j = 0;
        while (j < this.fieldMaps.Length)
        {
            if (enabled[j] && (this.fieldMaps[j] != null))
            {
                string str;
                if (keys)
                {
                    dictionary3 = FormAquifer.FindRemovedIds(7, this.fieldMaps[j], out str);
                }
                else
                {
                    dictionary3 = FormAquifer.FindRemovedIds((j + 14), this.fieldMaps[j], out str);
                }
                if (dictionary3.Count > 0)
                {
                    foreach (string str2 in dictionary3.Keys)
                    {
                        if (!dictionary2.ContainsKey(str2))
                        {
                            dictionary2.Add(str2, j);
                        }
                    }
                }
            }
            j++;
        }
        return dictionary2;
    }

    /// <summary>
    /// For each enabled alias map, entries whose key differs from their value are passed to
    /// RenameLayerItem as getType(value), the value and the key. Entries added by AddName map a
    /// name to itself, so they are skipped.
    /// </summary>
    internal void ApplyAliases(bool[] enabled, Func<string, int> getType)
    {
        for (int j = 0; j < this.aliasMaps.Length; j++)
        {
            if (((this.aliasMaps[j]) != null) && enabled[j])
            {
                foreach (KeyValuePair<string, string> current in this.aliasMaps[j])
                {
                    if (current.Key != current.Value)
                    {
                        AppContext.MainForm.GetActiveProject().RenameLayerItem(getType(current.Value), current.Value, current.Key);
                    }
                }
            }
        }
    }
}
