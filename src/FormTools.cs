/*
 * Shows a popup list of graph tools and switches the main form's graph to the tool the user
 * clicks. GetEntries builds the tool list once into a static cache shared by every instance, and
 * ResetEntries clears that cache so the next call rebuilds it. The constructor fills the list
 * through setupTools, then places the close button and toolbar under the list and sizes the form
 * from them; ResizeToolList later refits the list to the popup. Clicking an item, the close button
 * or the toolbar command each closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using System.Drawing;
using Nevron.UI;
using Nevron.GraphicsCore;
using PCSWMM.Enums;
using System.Linq;

public class FormTools : MyPopup
{
    /// <summary>
    /// Row height for list items, scaled for the display; setupTools resets it for the current
    /// language.
    /// </summary>
    private static int sc_IMAGE_SMALL_HEIGHT = 38;
    /// <summary>
    /// Cached tool list; null makes GetEntries build it on its next call.
    /// </summary>
    private static ToolDescriptor[] tools;
    private System.ComponentModel.IContainer components = null;
    private StyledToolbar bar;
    private NButton btnClose;
    private CloseableGalleryPanel lstTools;
    private NCommand pageCommandTwo;

    /// <summary>
    /// After this, the next GetEntries call reads IsNetworkLoaded and the language again and
    /// re-localizes the captions.
    /// </summary>
    public static void ResetEntries() {
        tools = null;
    }
    private FormMain formMain;
    static FormTools() {
        sc_IMAGE_SMALL_HEIGHT = AppHelpers.ScaleVertical(38);
        ResetEntries();
    }
    /// <summary>
    /// Builds eleven fixed tools, plus three more when a network is loaded, and caches the array.
    /// The localized captions and their title casing stay fixed until ResetEntries.
    /// </summary>
    internal static ToolDescriptor[] GetEntries()
    {
        if (tools == null)
        {
            List<ToolDescriptor> entries = new List<ToolDescriptor>();
            entries.AddRange(new ToolDescriptor[]
            {
                new ToolDescriptor(Localizer2.GetLocalizedString("6738"), Localizer2.GetLocalizedString("8926"), GraphToolsTypes.Data, 16),
                new ToolDescriptor(Localizer2.GetLocalizedString("4976"), Localizer2.GetLocalizedString("5051"), GraphToolsTypes.ObjectiveFn, 23),
                new ToolDescriptor(Localizer2.GetLocalizedString("4977"), Localizer2.GetLocalizedString("5052"), GraphToolsTypes.ErrorFn, 20),
                new ToolDescriptor(Localizer2.GetLocalizedString("5053"), Localizer2.GetLocalizedString("5054"), GraphToolsTypes.StorageFn, 26),
                new ToolDescriptor(Localizer2.GetLocalizedString("5061"), Localizer2.GetLocalizedString("5062"), GraphToolsTypes.TimePatternCreator, 27),
                new ToolDescriptor(Localizer2.GetLocalizedString("3774"), Localizer2.GetLocalizedString("5058"), GraphToolsTypes.EditTimeseries, 19),
                new ToolDescriptor(String.Format(Localizer2.GetLocalizedString("8451"), Localizer2.GetLocalizedString("8455")), Localizer2.GetLocalizedString("5238"), GraphToolsTypes.Derive, 17),
                new ToolDescriptor(Localizer2.GetLocalizedString("4818"), Localizer2.GetLocalizedString("5239"), GraphToolsTypes.Audit, 15),
                new ToolDescriptor(Localizer2.GetLocalizedString("5104"), Localizer2.GetLocalizedString("5060"), GraphToolsTypes.EventAnalysis, 21),
                new ToolDescriptor(Localizer2.GetLocalizedString("5063"), Localizer2.GetLocalizedString("5064"), GraphToolsTypes.ScatterPlots, 25),
                new ToolDescriptor(Localizer2.GetLocalizedString("5067"), Localizer2.GetLocalizedString("5068"), GraphToolsTypes.Duration, 18),
            });
            if (FormMain.IsNetworkLoaded)
            {
                entries.Add(new ToolDescriptor(Localizer2.GetLocalizedString("4852"), Localizer2.GetLocalizedString("5069"), GraphToolsTypes.RainfallDisaggregation, 24));
                entries.Add(new ToolDescriptor(Localizer2.GetLocalizedString("4932"), Localizer2.GetLocalizedString("5070"), GraphToolsTypes.FrequencyAnalysis, 22));
                entries.Add(new ToolDescriptor(Localizer2.GetLocalizedString("819"), Localizer2.GetLocalizedString("4308"), GraphToolsTypes.CreateTS, 14));
            }
            if (Localizer2.GetLanguage() == Localizer2.Languages.English)
            {
                // Only the captions at these indexes are title-cased. Indexes 11 and 13 exist only
                // when the three network tools are added, giving 14 entries; without them the list
                // has 11, and the bound check skips both.
                foreach (int i in new int[] { 1, 2, 5, 6, 7, 11, 13 })
                {
                    if (i < entries.Count)
                        entries[i].Caption = AppHelpers.TitleCaseWords(entries[i].Caption);
                }
            }
            tools = entries.ToArray();
        }
        return tools;
    }
    /// <summary>
    /// setupTools must run before the location code below, because positions and the form size are
    /// taken from the list's bounds after setupTools sets its height.
    /// </summary>
    public FormTools(FormMain form)
    {
        HelpIndex = 13;
        formMain = form;
        InitializeComponent();
        Title = Localizer2.GetLocalizedString("5057");
        btnClose.Text = Localizer2.GetLocalizedString("168");
        // Style the "toolbar" for styled dropdown buttons
        bar.BackgroundType = BackgroundType.ControlBackground;
        // The toolbar command closes the popup and then has FormMain hide the tools browser.
        pageCommandTwo = new NCommand();
        pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("1959");
        pageCommandTwo.Properties.Style = CommandStyle.ImageAndText;
        pageCommandTwo.Click += ncUpdate_Click;
        bar.Commands.Add(pageCommandTwo);
        // Button events
        btnClose.Click += btnClose_Click;
        lstTools.ItemClick += lstTools_ItemClick;

        btnClose.Renderer = new ButtonThemeRenderer(btnClose);

        // Setup 
        setupTools();

        // For lstTools
        lstTools.ItemLayout = GalleryPanelLayout.OneColumn;
        lstTools.ShowFocusRect = false;
        lstTools.FillInfo.Color = AppContext.MainForm.color_3;
        lstTools.FillInfo.FillStyle = FillStyle.Solid;
        lstTools.SelectionMode = GalleryPanelSelectionMode.OnlyOneWithReselect;

        // Locations
        int x = this.lstTools.Bounds.Right - this.btnClose.Width;
        int y = this.lstTools.Bounds.Bottom + AppHelpers.ScaleVertical(6);
        this.btnClose.Location = new Point(x, y);
        this.bar.Location = new Point(3, this.btnClose.Location.Y - 2);
        this.Width = this.lstTools.Bounds.Right + AppHelpers.ScaleVertical(9);
        this.Height = this.btnClose.Bounds.Bottom + AppHelpers.ScaleVertical(9);

        // Handle further events
        this.Load += FormTools_Load;
    }

    private void FormTools_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        bar.TabStop = false;
    }
    
    /// <summary>
    /// Each gallery item carries its entry's DisplayOrder, a label formatted from the caption and
    /// description, and the tool type as its Tag, which lstTools_ItemClick parses back.
    /// </summary>
    private void setupTools()
    {
        NGalleryItem item = null;

        // Clear out items
        lstTools.Items.Clear();

        // Create items
        for (int i = 0; i < GetEntries().Length; ++i)
        {
            item = new IndexedGalleryItem(GetEntries()[i].DisplayOrder);
            // Setup column
            var column = item.Label;
            column.ContentAlign = ContentAlignment.MiddleCenter;
            column.TreatAsOneEntity = false;
            column.Image = null;
            column.TextAlign = ContentAlignment.MiddleLeft;
            column.Text = toolsBrowser.FormatToolLabel(GetEntries()[i].Caption, GetEntries()[i].Description);
            column.Tag = GetEntries()[i].ToolType;
            // Add item to list
            lstTools.Items.Add(item);
        }

        // Resize Control
        if (Localizer2.GetLanguage() != Localizer2.Languages.English && Localizer2.GetLanguage() != Localizer2.Languages.Chinese)
            sc_IMAGE_SMALL_HEIGHT = AppHelpers.ScaleVertical(46);
        else
            sc_IMAGE_SMALL_HEIGHT = AppHelpers.ScaleVertical(38);
        // Makes the list tall enough for every row plus 4 pixels; for example, 14 rows of 38 give
        // 536.
        lstTools.Height = sc_IMAGE_SMALL_HEIGHT * lstTools.Items.Count + 4;
        // Set width of items
        int width;
        if (sc_IMAGE_SMALL_HEIGHT * lstTools.Items.Count < lstTools.Height)
            width = lstTools.Width - 4;
        else
            width = lstTools.Width - 22;
        lstTools.ItemSize = new NSize(width, sc_IMAGE_SMALL_HEIGHT);

        // Deselect all items
        lstTools.DeselectAllButOne(item);
        item.Selected = false;
    }
    private void lstTools_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        try
        {
            // Check for null item
            NGalleryItem item = e.Item;
            if (item == null) return;

            // get object from item
            NLabelElement column = item.Label;
            // The Tag is turned into text and parsed back by enum name; a missing or unknown Tag
            // throws and is reported by the catch below.
            GraphToolsTypes graphToolsTypes = (GraphToolsTypes)Enum.Parse(typeof(GraphToolsTypes), column.Tag.ToString());
            // The popup closes before the graph switches tools.
            ClosePopup();

            formMain.Graph.SetGraphToolType(graphToolsTypes);
        }
        catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        ClosePopup();
    }

    private void ncUpdate_Click(object sender, CommandEventArgs e)
    {
        ClosePopup();
        formMain.SetToolsBrowserVisible(false, false, true);
    }

    /// <summary>
    /// Refits the list so that it, a 15 scaled pixel margin and the close button fill the popup's
    /// height. Controls move only when the height changes, but the list always gets focus. Returns
    /// at once when no popup is set.
    /// </summary>
    internal void ResizeToolList()
    {
        if (popup == null) return;
        int y = popup.Size.Height - this.lstTools.Location.Y - AppHelpers.ScaleVertical(15) - this.btnClose.Height;
        if (this.lstTools.Height != y)
        {
            this.lstTools.Height = y;
            y = this.lstTools.Bounds.Bottom + AppHelpers.ScaleVertical(6);
            this.btnClose.Location = new Point(this.btnClose.Location.X, y);
            this.bar.Location = new Point(3, this.btnClose.Location.Y - 2);
            lstTools.ItemSize = new NSize(this.lstTools.Width - 22, sc_IMAGE_SMALL_HEIGHT);
        }
        this.ActiveControl = this.lstTools;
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
    /// The constructor and setupTools later replace several values set here: the bar and button
    /// locations, the list's layout, height and item size, and the form's size.
    /// </summary>
    private void InitializeComponent()
    {
        this.bar = new StyledToolbar();
        this.btnClose = new NButton();
        this.lstTools = new CloseableGalleryPanel();
        ((System.ComponentModel.ISupportInitialize)(this.lstTools)).BeginInit();
        this.SuspendLayout();
        // 
        // bar
        // 
        this.bar.BackgroundType = BackgroundType.ControlBackground;
        this.bar.HasGripper = false;
        this.bar.Location = new Point(4, 640);
        this.bar.Name = "bar";
        this.bar.Size = new Size(20, 20);
        this.bar.Text = "nToolbar1";
        // 
        // btnClose
        // 
        this.btnClose.DialogResult = DialogResult.Cancel;
        this.btnClose.Location = new Point(288, 640);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(75, 23);
        this.btnClose.TabIndex = 6;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        // 
        // lstTools
        // 
        this.lstTools.EnableElementTooltips = false;
        this.lstTools.EnableSkinning = false;
        this.lstTools.HideSelection = true;
        this.lstTools.HScrollVisibility = ScrollVisibility.Never;
        this.lstTools.ItemLayout = GalleryPanelLayout.Flow;
        this.lstTools.ItemSize = new NSize(128, 24);
        this.lstTools.Location = new Point(5, 30);
        this.lstTools.Name = "lstTools";
        this.lstTools.ShadowInfo.Draw = false;
        this.lstTools.ShadowInfo.OffsetX = 0;
        this.lstTools.ShadowInfo.OffsetY = 0;
        this.lstTools.Size = new Size(415, 404);
        this.lstTools.TabIndex = 39;
        // 
        // FormTools
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.lstTools);
        this.Controls.Add(this.bar);
        this.Controls.Add(this.btnClose);
        this.Name = "FormTools";
        this.Size = new Size(437, 666);
        this.Controls.SetChildIndex(this.btnClose, 0);
        this.Controls.SetChildIndex(this.bar, 0);
        this.Controls.SetChildIndex(this.lstTools, 0);
        ((System.ComponentModel.ISupportInitialize)(this.lstTools)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}

/// <summary>
/// Describes one tool entry. DisplayOrder defaults to -1 and is handed to each gallery item in
/// setupTools.
/// </summary>
internal class ToolDescriptor
{
    internal string Caption;
    internal string Description;
    internal GraphToolsTypes ToolType;
    int displayOrder;

    internal ToolDescriptor(string name, string description, GraphToolsTypes toolType, int value = -1)
    {
        Caption = name;
        Description = description;
        ToolType = toolType;
        DisplayOrder = value;
    }

    public int DisplayOrder
    {
        get { return displayOrder; }
        internal set { displayOrder = value; }
    }
}
