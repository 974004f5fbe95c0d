/*
 * Builds and runs a popup tool browser: a section list on the left, a gallery of tools on the
 * right, and a close button and small toolbar below. BuildSections assembles localized tool
 * specifications into sections whose makeup depends on the engine checks, on whether a network is
 * loaded and on whether results exist. The constructor binds those sections and sizes the popup
 * from the longest one. On load, a script section is appended asynchronously, and the last section
 * and tool choice, kept in static fields, are restored. Choosing a section fills the gallery;
 * clicking an item closes the popup and runs either a built-in tool or a script, while a static
 * helper copies any list view to the clipboard as tab-separated text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Scripts;
using PCSWMM;
using PCSWMM.Enums;
using Nevron.Presentation;


/// <summary>
/// Popup whose constructor fixes its layout once and whose static fields remember the last selected
/// section and tool across instances; BuildSections, LoadScriptCommandsAsync, the label formatters
/// and CopyListViewToClipboard can all be used without an instance.
/// </summary>
public class toolsBrowser : MyPopup
{
    /// <summary>
    /// Main form passed to the constructor; used to run built-in tools and to hide the browser.
    /// When it is null, gallery clicks do nothing.
    /// </summary>
    private FormMain formMain;
    /// <summary>
    /// Toolbar command added to bar in the constructor; clicking it closes the popup and calls
    /// SetToolsBrowserVisible on the main form.
    /// </summary>
    private NCommand pageCommandTwo;
    /// <summary>
    /// Script list fetched in BindSectionsPython; the same list object becomes the script section
    /// item's Tag, and lstSection_SelectedIndexChanged recognises that item by reference equality
    /// with this field.
    /// </summary>
    private List<ScriptFile> scripts;
    /// <summary>
    /// Rebuilt on every BuildSections call from sectionNames[5] and four tools; it is put at the
    /// front of the returned list only when filtering is on and IsEpanetEngine returns true.
    /// </summary>
    internal static ToolSection scriptSection;
    private System.ComponentModel.IContainer components;
    private NButton btnClose;
    /// <summary>
    /// Holds one item per ToolSection from BindSectionGroups, followed by the script section item
    /// added on load.
    /// </summary>
    private ThemedListBox lstSection;
    /// <summary>
    /// Gallery that is cleared and refilled on every section change, with items sized by
    /// UpdateItemSize.
    /// </summary>
    private CloseableGalleryPanel lstTools;
    private StyledToolbar bar;

	public toolsBrowser(FormMain mainForm, int maxHeight)
	{
        this.HelpIndex = 196;
		InitializeComponent();
        formMain = mainForm;
		this.Title = Localizer2.GetLocalizedString("5057");

		btnClose.Text = Localizer2.GetLocalizedString("168");

		// Palette colors, the selection handler and the script section are set up in
		// toolsBrowser_Load, after this constructor has already sized the popup.
		this.Load +=new EventHandler(toolsBrowser_Load);
		btnClose.Click += new EventHandler(btnClose_Click);

		btnClose.Renderer = new ButtonThemeRenderer(btnClose);

		// Clicking an item runs its tool or script; hovering the gallery gives it focus.
		lstTools.ItemClick += new NGalleryItemEventHandler(lstTools_ItemClick);
		lstTools.MouseEnter += new EventHandler(lstTools_MouseEnter);

		lstSection.ItemHeight = AppHelpers.ScaleVertical(28) ;
        lstSection.Font = mainForm.Font;
		this.bar.BackgroundType = (BackgroundType)2;
		// A single toolbar command with a localized caption; see pageCommandTwo_Click for what it
		// does.
		pageCommandTwo = new NCommand();
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("1959");
		pageCommandTwo.Properties.Style = (CommandStyle)2;
		pageCommandTwo.Click +=new CommandEventHandler(pageCommandTwo_Click);
		this.bar.Commands.Add(pageCommandTwo);
      int iToolHeight, iHeight;


        // Filtered build, so the sections shown depend on the engine checks; see BuildSections for
        // which sections survive.
        List<ToolSection> groupList = BuildSections(true);
        BindSectionGroups(groupList);
         
        // The longest section sets the height that would show every tool without scrolling.
        int iMaxTools = 0;
      
        for (int i = 0; i < groupList.Count; i++)
        {
            if ((groupList[i].Items.Length) > iMaxTools)
                iMaxTools = groupList[i].Items.Length;
           
        }

        // Gallery top, a scaled 20-pixel margin and the button height are added to the tool rows.
        // If ScaleVertical returns its argument, 15 tools give 15 * 50 + 30 + 20 + 23 = 823 with
        // the designer positions.
        iHeight = iMaxTools * toolsBrowser.toolItemHeight + lstTools.Location.Y + AppHelpers.ScaleVertical(20) + btnClose.Height;
        // When everything fits within maxHeight, maxHeight is lowered to that full height, so the
        // check on the second section below can no longer change iHeight.
        if (maxHeight > iHeight)
        {
            maxHeight = iHeight;
        }
        else
        {
           
            // When the full list does not fit, the start is seven eighths of the allowed height,
            // e.g. maxHeight 600 gives 525.
            iHeight = maxHeight * 7 / 8;
        }
        


		// The second section's length is a secondary target; with a single section, the first
		// section's length is used.
		if(groupList.Count > 1) 
			iToolHeight = groupList[1].Items.Length;
		else
			iToolHeight = groupList[0].Items.Length;

        iToolHeight = iToolHeight * toolsBrowser.toolItemHeight + lstTools.Location.Y + AppHelpers.ScaleVertical(20) + btnClose.Height;

		// Only takes effect in the seven-eighths case. With maxHeight 600 and iHeight 525, a
		// second section of 10 tools gives 573, which lies between the two and becomes the height;
		// 12 tools give 673, which is too tall, so 525 stays.
		if(iToolHeight > iHeight && iToolHeight < maxHeight) iHeight = iToolHeight;
                       
    
		// The popup only grows here; a computed height below the current height leaves it
		// unchanged.
		if(iHeight > this.Height)
			this.Height = iHeight;


        // Layout starts from the current size with a 9-pixel margin: the gallery stretches to the
        // right edge and down to 6 scaled pixels above the close button.
        int iWidth = this.Width - 9;
        int iBottom = this.Height - 9 - btnClose.Height;
        lstTools.Width = iWidth - lstTools.Location.X;

        
        iBottom = iBottom - AppHelpers.ScaleVertical(6);


        lstTools.Height = iBottom - lstTools.Location.Y ;
		lstTools.ItemLayout = (GalleryPanelLayout)3;
		lstTools.ShowFocusRect = false;

        // With IntegralHeight off, the section list takes exactly the gallery's bottom edge
        // instead of a whole number of rows.
        lstSection.IntegralHeight = false;
        lstSection.Height = iBottom - lstSection.Location.Y;


		// location
		iWidth = lstTools.Bounds.Right - btnClose.Width;
		// The close button is right-aligned with the gallery and sits 6 scaled pixels below it;
		// the toolbar goes on the same row at x 3, 2 pixels higher.
		iBottom = lstTools.Bounds.Bottom + AppHelpers.ScaleVertical(6);
		btnClose.Location = new Point(iWidth, iBottom);
        bar.Location = new Point(3, btnClose.Location.Y - 2);

        // The popup is then set to wrap the gallery's right edge and the button's bottom with a
        // scaled 9-pixel margin, so the earlier Height change only served to size the gallery.
        this.Width = lstTools.Bounds.Right + AppHelpers.ScaleVertical(9);
		this.Height =  btnClose.Bounds.Bottom + AppHelpers.ScaleVertical(9);

		lstTools.TabStop = false;
		bar.TabStop = false;

 
 
    }

   



    /// <summary>
    /// Adds one list item per section in the given order, with the ToolSection in Tag;
    /// lstSection_SelectedIndexChanged depends on that Tag to fill the gallery. Items are appended,
    /// so a second call would list every section twice.
    /// </summary>
    private void BindSectionGroups(List<ToolSection> sections)
    {
 
        NListBoxItem newItem;
        for (int i = 0; i < sections.Count; i++)
        {
            newItem = new NListBoxItem(sections[i]);
            newItem.Text = sections[i].SectionName;
            newItem.Tag = sections[i];
            lstSection.Items.Add(newItem);  
        }
 
      

    }
    

    /// <summary>
    /// Creates every tool specification, groups them into indexed arrays paired with localized
    /// section names, then picks sections. The lists are parallel: list[i] goes with
    /// sectionNames[i] for 0 to 9, and index 10 exists in both only when FormMain.HasResults is
    /// true. With filterByEngine false, all sections are returned with the analysis section in
    /// front. With it true, only sections 8 and 9 are kept when IsSwmmEngine is false, and all
    /// otherwise; the analysis section and then scriptSection go in front when IsEpanetEngine is
    /// true.
    /// </summary>
    internal static List<ToolSection> BuildSections(bool filterByEngine)
    {
        ToolSection section;
        // This engine check picks alternative descriptions for two tools, retitles the Renumber
        // specification, and changes the contents of section 9.
        bool flag = AppContext.MainForm.IsEpanetEngine();
        List<ToolSpecification[]> list = new List<ToolSpecification[]>();
        List<ToolSection> list2 = new List<ToolSection>();
        // Each specification takes a localized caption, a localized description, the TToolsType
        // that formMain.RunTool later receives, and an integer passed through unchanged here.
        ToolSpecification treeItemsType = new ToolSpecification(Localizer2.GetLocalizedString("7252"), Localizer2.GetLocalizedString("7253"), PCSWMM.Enums.TToolsType.Summary, 91);
        ToolSpecification selectOrphans;
        ToolSpecification tool2 = new ToolSpecification(Localizer2.GetLocalizedString("803"), Localizer2.GetLocalizedString("7255"), PCSWMM.Enums.TToolsType.FindLaterals, 74);
        ToolSpecification treeItemsType2 = new ToolSpecification(Localizer2.GetLocalizedString("6862"), Localizer2.GetLocalizedString("7256"), PCSWMM.Enums.TToolsType.SelectBySlope, 73);
        ToolSpecification tool4 = new ToolSpecification(Localizer2.GetLocalizedString("6571"), Localizer2.GetLocalizedString("7257"), PCSWMM.Enums.TToolsType.CheckOutlet, 59);
        ToolSpecification treeItemsType3 = new ToolSpecification(Localizer2.GetLocalizedString("7197"), Localizer2.GetLocalizedString("7258"), PCSWMM.Enums.TToolsType.Validation, 56);
        ToolSpecification treeItemsType4 = new ToolSpecification(Localizer2.GetLocalizedString("6517"), Localizer2.GetLocalizedString("7259"), PCSWMM.Enums.TToolsType.Distribution, 55);
        ToolSpecification treeItemsType5 = new ToolSpecification(Localizer2.GetLocalizedString("6801"), Localizer2.GetLocalizedString("7260"), PCSWMM.Enums.TToolsType.RemoveDeadends, 70);
        ToolSpecification tool6 = new ToolSpecification(Localizer2.GetLocalizedString("6834"), Localizer2.GetLocalizedString("7262"), PCSWMM.Enums.TToolsType.Renumber, 72);
        ToolSpecification treeItemsType6 = new ToolSpecification(Localizer2.GetLocalizedString("6582"), Localizer2.GetLocalizedString("7263"), PCSWMM.Enums.TToolsType.CleanPolygon, 60);
        // The Simplify description goes through FormSetArea.ReplaceOutletTerm before it is used.
        string areaDescription = FormSetArea.ReplaceOutletTerm(Localizer2.GetLocalizedString("7264"));
        ToolSpecification treeItemsType7 = new ToolSpecification(Localizer2.GetLocalizedString("7130"), areaDescription, PCSWMM.Enums.TToolsType.Simplify, 88);
        ToolSpecification treeItemsType8 = new ToolSpecification(Localizer2.GetLocalizedString("7265"), Localizer2.GetLocalizedString("7266"), PCSWMM.Enums.TToolsType.Voronoi, 93);
        ToolSpecification treeItemsType9 = new ToolSpecification(Localizer2.GetLocalizedString("7169"), Localizer2.GetLocalizedString("7267"), PCSWMM.Enums.TToolsType.SubSchematic, 90);
        ToolSpecification treeItemsType10 = new ToolSpecification(Localizer2.GetLocalizedString("10368"), Localizer2.GetLocalizedString("10375"), PCSWMM.Enums.TToolsType.AreaWeighting, 241);
        ToolSpecification treeItemsType11 = new ToolSpecification(Localizer2.GetLocalizedString("6600"), Localizer2.GetLocalizedString("7269"), PCSWMM.Enums.TToolsType.DualCreator, 64);
        ToolSpecification treeItemsType12 = new ToolSpecification(Localizer2.GetLocalizedString("6720"), Localizer2.GetLocalizedString("7270"), PCSWMM.Enums.TToolsType.Groundwater, 66);
        ToolSpecification treeItemsType13 = new ToolSpecification(Localizer2.GetLocalizedString("6767"), Localizer2.GetLocalizedString("7271"), PCSWMM.Enums.TToolsType.PipeSizing, 68);
        ToolSpecification treeItemsType14 = new ToolSpecification(Localizer2.GetLocalizedString("6546"), Localizer2.GetLocalizedString("7272"), PCSWMM.Enums.TToolsType.AutoConnect, 57);
        ToolSpecification tool17 = new ToolSpecification(Localizer2.GetLocalizedString("6669"), Localizer2.GetLocalizedString("7273"), PCSWMM.Enums.TToolsType.FloodTransect, 92);
        ToolSpecification treeItemsType15 = new ToolSpecification(Localizer2.GetLocalizedString("7274"), Localizer2.GetLocalizedString("7275"), PCSWMM.Enums.TToolsType.SA, 89);
        ToolSpecification treeItemsType16 = new ToolSpecification(Localizer2.GetLocalizedString("6936"), Localizer2.GetLocalizedString("7276"), PCSWMM.Enums.TToolsType.SetDirection, 79);
        ToolSpecification treeItemsType17 = new ToolSpecification(Localizer2.GetLocalizedString("818"), Localizer2.GetLocalizedString("7277"), PCSWMM.Enums.TToolsType.AlignVertices, 53);
        ToolSpecification treeItemsType18 = new ToolSpecification(Localizer2.GetLocalizedString("8861"), Localizer2.GetLocalizedString("8862"), PCSWMM.Enums.TToolsType.Delineation,94);
        ToolSpecification treeItemsType19 = new ToolSpecification(Localizer2.GetLocalizedString("10077"), Localizer2.GetLocalizedString("10102"), PCSWMM.Enums.TToolsType.StorageCreator, 232);
        ToolSpecification treeItemsType20;
        // Under the engine check, SelectOrphans and SetAreaLength get other descriptions, and
        // SetAreaLength also gets another caption.
        if (flag)
        {         
            selectOrphans = new ToolSpecification(Localizer2.GetLocalizedString("6886"), Localizer2.GetLocalizedString("10104"), PCSWMM.Enums.TToolsType.SelectOrphans, 75);
            treeItemsType20 = new ToolSpecification(Localizer2.GetLocalizedString("6917"), Localizer2.GetLocalizedString("10105"), PCSWMM.Enums.TToolsType.SetAreaLength, 76);
            // Only the Renumber description is rewritten, through ModelConstants.ToLegacyTitle.
            tool6.Specification = ModelConstants.ToLegacyTitle(tool6.Specification, false);
        }
        else
        {
            selectOrphans = new ToolSpecification(Localizer2.GetLocalizedString("6886"), Localizer2.GetLocalizedString("7254"), PCSWMM.Enums.TToolsType.SelectOrphans, 75);
            treeItemsType20 = new ToolSpecification(Localizer2.GetLocalizedString("6910"), Localizer2.GetLocalizedString("7278"), PCSWMM.Enums.TToolsType.SetAreaLength, 76);
        }
        ToolSpecification tool12 = new ToolSpecification(Localizer2.GetLocalizedString("7023"), Localizer2.GetLocalizedString("7279"), PCSWMM.Enums.TToolsType.SetOutlet, 84);
        ToolSpecification treeItemsType21 = new ToolSpecification(Localizer2.GetLocalizedString("7110"), Localizer2.GetLocalizedString("7280"), PCSWMM.Enums.TToolsType.SetWidth, 81);
        ToolSpecification treeItemsType22 = new ToolSpecification(Localizer2.GetLocalizedString("6923"), Localizer2.GetLocalizedString("7281"), PCSWMM.Enums.TToolsType.SetOffset, 83);
        ToolSpecification tool7 = new ToolSpecification(Localizer2.GetLocalizedString("6408"), Localizer2.GetLocalizedString("7282"), PCSWMM.Enums.TToolsType.AlignCrown, 52);
        ToolSpecification tool20 = new ToolSpecification(Localizer2.GetLocalizedString("6951"), Localizer2.GetLocalizedString("7283"), PCSWMM.Enums.TToolsType.SetDrop, 80);
        ToolSpecification tool19 = new ToolSpecification(Localizer2.GetLocalizedString("6992"), Localizer2.GetLocalizedString("7284"), PCSWMM.Enums.TToolsType.SetInvert, 82);
        ToolSpecification tool8 = new ToolSpecification(Localizer2.GetLocalizedString("7045"), Localizer2.GetLocalizedString("7285"), PCSWMM.Enums.TToolsType.SetRim, 85);
        ToolSpecification tool18 = new ToolSpecification(Localizer2.GetLocalizedString("10245"), Localizer2.GetLocalizedString("10247"), PCSWMM.Enums.TToolsType.SetDEM, 77);
        ToolSpecification treeItemsType23 = new ToolSpecification(Localizer2.GetLocalizedString("7091"), Localizer2.GetLocalizedString("7287"), PCSWMM.Enums.TToolsType.SetSurchargeEl, 87);
        ToolSpecification tool22 = new ToolSpecification(Localizer2.GetLocalizedString("7062"), Localizer2.GetLocalizedString("7288"), PCSWMM.Enums.TToolsType.SetSlope, 86);
        ToolSpecification treeItemsType24 = new ToolSpecification(Localizer2.GetLocalizedString("1718"), Localizer2.GetLocalizedString("7289"), PCSWMM.Enums.TToolsType.GeneratePoints, 174);
        ToolSpecification treeItemsType25 = new ToolSpecification(Localizer2.GetLocalizedString("7290"), Localizer2.GetLocalizedString("7291"), PCSWMM.Enums.TToolsType.CreateMesh, 175);
        // CreateOut takes its caption from MeshBuilder.AreaLabel rather than from a localized
        // string.
        ToolSpecification treeItemsType26 = new ToolSpecification(MeshBuilder.AreaLabel(), Localizer2.GetLocalizedString("7292"), PCSWMM.Enums.TToolsType.CreateOut, 176);
        ToolSpecification treeItemsType48 = new ToolSpecification(Localizer2.GetLocalizedString("10879"), Localizer2.GetLocalizedString("10880"), PCSWMM.Enums.TToolsType.RainGrid, 269);
        ToolSpecification treeItemsType35 = new ToolSpecification(Localizer2.GetLocalizedString("10875"), Localizer2.GetLocalizedString("10876"), PCSWMM.Enums.TToolsType.Inflow2D, 268);
        ToolSpecification treeItemsType27 = new ToolSpecification(Localizer2.GetLocalizedString("837"), Localizer2.GetLocalizedString("7293"), PCSWMM.Enums.TToolsType.ConnectTo2D, 177);
        ToolSpecification treeItemsType28 = new ToolSpecification(Localizer2.GetLocalizedString("838"), Localizer2.GetLocalizedString("1792"), PCSWMM.Enums.TToolsType.Contour, 178);
        ToolSpecification treeItemsType29 = new ToolSpecification(Localizer2.GetLocalizedString("839"), Localizer2.GetLocalizedString("1805"), PCSWMM.Enums.TToolsType.Riskmap, 179);
        ToolSpecification treeItemsType30 = new ToolSpecification(Localizer2.GetLocalizedString("792"), Localizer2.GetLocalizedString("7294"), PCSWMM.Enums.TToolsType.HydrographTS, 180);
        ToolSpecification treeItemsType31 = new ToolSpecification(Localizer2.GetLocalizedString("840"), Localizer2.GetLocalizedString("7295"), PCSWMM.Enums.TToolsType.Render2D, 181);
        ToolSpecification treeItemsType32 = new ToolSpecification(Localizer2.GetLocalizedString("10146"), Localizer2.GetLocalizedString("10257"), PCSWMM.Enums.TToolsType.Gen2DRaster, 243);
        ToolSpecification treeItemsType33 = new ToolSpecification(Localizer2.GetLocalizedString("9175"), Localizer2.GetLocalizedString("9176"), PCSWMM.Enums.TToolsType.Points2DEM, 69);
        ToolSpecification treeItemsType34 = new ToolSpecification(Localizer2.GetLocalizedString("10319"), Localizer2.GetLocalizedString("10320"), PCSWMM.Enums.TToolsType.Polygon2DEM, 239);
        ToolSpecification treeItemsType36 = new ToolSpecification(Localizer2.GetLocalizedString("10298"), Localizer2.GetLocalizedString("10299"), PCSWMM.Enums.TToolsType.AddRaster, 240);
        string demSlopeTitle = Localizer2.GetLocalizedString("10246");
        ToolSpecification treeItemsType37 = new ToolSpecification(demSlopeTitle, Localizer2.GetLocalizedString("9195"), PCSWMM.Enums.TToolsType.SetDEMSlope, 78);
        ToolSpecification treeItemsType38 = new ToolSpecification(Localizer2.GetLocalizedString("9118"), Localizer2.GetLocalizedString("9119"), PCSWMM.Enums.TToolsType.Buffer, 58);
        ToolSpecification treeItemsType39 = new ToolSpecification(Localizer2.GetLocalizedString("9135"), Localizer2.GetLocalizedString("9136"), PCSWMM.Enums.TToolsType.ClipPolygon, 62);
        ToolSpecification treeItemsType40 = new ToolSpecification(Localizer2.GetLocalizedString("9126"), Localizer2.GetLocalizedString("9127"), PCSWMM.Enums.TToolsType.ClipDEM, 61);
        ToolSpecification treeItemsType41 = new ToolSpecification(Localizer2.GetLocalizedString("9146"), Localizer2.GetLocalizedString("9147"), PCSWMM.Enums.TToolsType.EditDEM, 71);
        ToolSpecification treeItemsType42 = new ToolSpecification(Localizer2.GetLocalizedString("9137"), Localizer2.GetLocalizedString("9138"), PCSWMM.Enums.TToolsType.DEM2Points, 63);
        ToolSpecification treeItemsType43 = new ToolSpecification(Localizer2.GetLocalizedString("10725"), Localizer2.GetLocalizedString("10726"), PCSWMM.Enums.TToolsType.DEM2Polygons, 63);
        ToolSpecification treeItemsType44 = new ToolSpecification(Localizer2.GetLocalizedString("9163"), Localizer2.GetLocalizedString("9206"), PCSWMM.Enums.TToolsType.Georeference, 65);
        ToolSpecification treeItemsType45 = new ToolSpecification(Localizer2.GetLocalizedString("9169"), Localizer2.GetLocalizedString("9207"), PCSWMM.Enums.TToolsType.MergeDEM, 67);
        ToolSpecification treeItemsType46 = new ToolSpecification(Localizer2.GetLocalizedString("10128"), Localizer2.GetLocalizedString("10129"), PCSWMM.Enums.TToolsType.DEMContour, 236);
        ToolSpecification treeItemsType47= new ToolSpecification(Localizer2.GetLocalizedString("10161"), Localizer2.GetLocalizedString("10224"), PCSWMM.Enums.TToolsType.RasterCalculator, 235);
        // Scratch list reused to build the arrays for sections 3, 4 and 5. Each is copied out with
        // ToArray before Clear, so clearing does not empty the arrays already taken.
        List<ToolSpecification> list3 = new List<ToolSpecification>();
        list3.AddRange(new ToolSpecification[]
        {
            selectOrphans,
            treeItemsType2,
            treeItemsType7,
            treeItemsType10,
            treeItemsType11,
            treeItemsType13,
            treeItemsType14
        });

        // FloodTransect is offered in sections 3, 4 and 5 only when a network is loaded, so those
        // sections are one item shorter otherwise.
        if (FormMain.IsNetworkLoaded)
        {
            list3.Add(tool17);
        }

        list3.AddRange(new ToolSpecification[]
        {
            treeItemsType20,
            treeItemsType22,
            tool7,
            tool20,
            tool22,
            tool6
        });
        // Section 3 array: twelve or thirteen tools depending on IsNetworkLoaded.
        ToolSpecification[] array = list3.ToArray();
        list3.Clear();
        list3.Add(treeItemsType2);
        if (FormMain.IsNetworkLoaded)
        {
            list3.Add(tool17);
        }

        list3.AddRange(new ToolSpecification[]
        {
            treeItemsType19,
            treeItemsType22,
            tool7,
            tool20,
            tool19,
            tool8,
            tool18,
            treeItemsType23,
            tool22
        });
        ToolSpecification[] array2 = list3.ToArray();
        list3.Clear();
        list3.AddRange(new ToolSpecification[]
        {
            treeItemsType38,
            treeItemsType39,
            treeItemsType6,
            treeItemsType7,
            treeItemsType18,
            treeItemsType8,
            treeItemsType17,
            treeItemsType9,
            treeItemsType10,
            treeItemsType14
        });

        if (FormMain.IsNetworkLoaded)
        {
            list3.Add(tool17);
        }

        list3.AddRange(new ToolSpecification[]
        {
            treeItemsType20,
            tool12,
            treeItemsType21,
            treeItemsType44
        });
        ToolSpecification[] array3 = list3.ToArray();
        // Section 0, at index 0 of list; it pairs with sectionNames[0].
        list.Add(new ToolSpecification[]
        {
            treeItemsType,
            selectOrphans,
            treeItemsType2,
            tool2,
            tool4,
            treeItemsType3,
            treeItemsType4
        });

        // Section 1, fifteen tools.
        list.Add(new ToolSpecification[]
        {
            tool4,
            treeItemsType39,
            treeItemsType6,
            treeItemsType18,
            treeItemsType8,
            treeItemsType17,
            treeItemsType9,
            treeItemsType10,
            treeItemsType12,
            treeItemsType15,
            treeItemsType20,
            tool12,
            treeItemsType21,
            treeItemsType37,
            tool6
        });

        // Section 2, twelve tools.
        list.Add(new ToolSpecification[]
        {
            selectOrphans,
            treeItemsType5,
            treeItemsType7,
            treeItemsType10,
            treeItemsType11,
            treeItemsType19,
            tool19,
            tool8,
            tool18,
            treeItemsType23,
            tool22,
            tool6
        });

        // Sections 3, 4 and 5 come from the scratch-built arrays, in that order.
        list.Add(array);
        list.Add(array2);
        list.Add(array3);
        // Section 6.
        list.Add(new ToolSpecification[]
        {
            selectOrphans,
            tool4,
            treeItemsType7,
            treeItemsType18,
            treeItemsType9,
            treeItemsType14,
            treeItemsType16,
            tool12
        });

        // Section 7, the shortest at two tools.
        list.Add(new ToolSpecification[]
        {
            treeItemsType13,
            treeItemsType15
        });

        // Section 8; it is one of the two sections kept when filtering without IsSwmmEngine.
        list.Add(new ToolSpecification[] 
        {
            treeItemsType4,
            treeItemsType6,
            treeItemsType8,
            treeItemsType17,
            treeItemsType10,
            treeItemsType38,
            treeItemsType39,
            treeItemsType44
        });

        // Section 9 has eleven tools under the engine check, leaving out SetDEMSlope and
        // StorageCreator, and thirteen otherwise.
        if (flag)
        {
            list.Add(new ToolSpecification[]
            {
            tool18,
            treeItemsType46,
            treeItemsType43,
            treeItemsType42,
            treeItemsType33,
            treeItemsType34,
            treeItemsType36,
            treeItemsType41,
            treeItemsType40,
            treeItemsType45,
            treeItemsType47
            });
        }
        else
        {
            list.Add(new ToolSpecification[]
            {
            tool18,
            treeItemsType37,
            treeItemsType19,
            treeItemsType46,
            treeItemsType43,
            treeItemsType42,
            treeItemsType33,
            treeItemsType34,
            treeItemsType36,
            treeItemsType41,
            treeItemsType40,
            treeItemsType45,
            treeItemsType47
            });
        }

        // Section 10 exists only with results, matching the extra name added further down.
        if (FormMain.HasResults)
        {
            list.Add(new ToolSpecification[]
           {
             treeItemsType24,
             treeItemsType25,
             treeItemsType35,
             treeItemsType26,
             treeItemsType27,
             treeItemsType48,
             treeItemsType28,
             treeItemsType29,
             treeItemsType32,
             treeItemsType30,
             treeItemsType31
           });

        }

        // For English only, the captions of thirteen specifications are title-cased; this runs
        // after the section arrays have been built.
        if (Localizer2.GetLanguage() == Localizer2.Languages.English)
        {
            treeItemsType2.Caption = AppHelpers.TitleCaseWords(treeItemsType2.Caption);
            treeItemsType6.Caption = AppHelpers.TitleCaseWords(treeItemsType6.Caption);
            treeItemsType18.Caption = AppHelpers.TitleCaseWords(treeItemsType18.Caption);
            tool6.Caption = AppHelpers.TitleCaseWords(tool6.Caption);
            treeItemsType7.Caption = AppHelpers.TitleCaseWords(treeItemsType7.Caption);
            tool7.Caption = AppHelpers.TitleCaseWords(tool7.Caption);
            treeItemsType31.Caption = AppHelpers.TitleCaseWords(treeItemsType31.Caption);
            treeItemsType39.Caption = AppHelpers.TitleCaseWords(treeItemsType39.Caption);
            treeItemsType44.Caption = AppHelpers.TitleCaseWords(treeItemsType44.Caption);
            treeItemsType42.Caption = AppHelpers.TitleCaseWords(treeItemsType42.Caption);
            treeItemsType37.Caption = AppHelpers.TitleCaseWords(treeItemsType37.Caption);
            treeItemsType40.Caption = AppHelpers.TitleCaseWords(treeItemsType40.Caption);
            treeItemsType41.Caption = AppHelpers.TitleCaseWords(treeItemsType41.Caption);
        }

        // Ten names in the same order as list indices 0 to 9.
        List<string> sectionNames = new List<string>();
        sectionNames.AddRange(new string[]
        {
            Localizer2.GetLocalizedString("7246"),
            Localizer2.GetLocalizedString("135"),
            Localizer2.GetLocalizedString("276"),
            Localizer2.GetLocalizedString("6418"),
            Localizer2.GetLocalizedString("7247"),
            Localizer2.GetLocalizedString("7248"),
            Localizer2.GetLocalizedString("7249"),
            Localizer2.GetLocalizedString("7250"),
            Localizer2.GetLocalizedString("7251"),
            Localizer2.GetLocalizedString("9208")
        });
        // The eleventh name is added under the same condition as list[10], so the loop below never
        // reads past the end of list.
        if (FormMain.HasResults)
        {
            sectionNames.Add(Localizer2.GetLocalizedString("832"));
        }

        // Filtering without IsSwmmEngine keeps only sections 8 and 9.
        if (filterByEngine && !AppContext.MainForm.IsSwmmEngine())
        {
            section = new ToolSection(sectionNames[8], list[8], DirectionKind.Option0);
            list2.Add(section);
            section = new ToolSection(sectionNames[9], list[9], DirectionKind.Option0);
            list2.Add(section);
        }
        else
        {
            for (int i = 0; i < sectionNames.Count; i++)
            {
                // Sections 8 and 9 always use DirectionKind.Option0, whichever branch builds them;
                // every other section uses Option2.
                if (i == 8 || i == 9)
                    section = new ToolSection(sectionNames[i], list[i], DirectionKind.Option0);
                else
                    section = new ToolSection(sectionNames[i], list[i], DirectionKind.Option2);
                list2.Add(section);
            }
        }



        // The script section reuses four specifications that are also listed in other sections.
        ToolSpecification[] array4 = new ToolSpecification[]
        {
            selectOrphans,
            treeItemsType14,
            treeItemsType20,
            tool6
        };
        // Assigned as a side effect of every call, even when the returned list leaves it out.
        toolsBrowser.scriptSection = new ToolSection(sectionNames[5], array4, DirectionKind.Option1);


        // True when not filtering, or when filtering with IsEpanetEngine true. The
        // non-short-circuit & evaluates both operands and gives the same result as && here.
        if (!filterByEngine || (AppContext.MainForm.IsEpanetEngine() & filterByEngine))
        {
            AddAnalysisSection(list2, treeItemsType33, treeItemsType4);
            if (AppContext.MainForm.IsEpanetEngine() & filterByEngine)
            {
                // Inserted after the analysis section, so it ends up at index 0 and the analysis
                // section moves to index 1, e.g. [script, analysis, section 8, section 9].
                list2.Insert(0, toolsBrowser.scriptSection);
            }
        }
        return list2;
    }


    /// <summary>
    /// Builds the analysis section from the given distribution tool plus five report and analysis
    /// tools, two of them with the integer -1. With two or more sections already present, it goes
    /// to the front, otherwise to the end. From BuildSections the front is always taken, because
    /// list2 then holds either two sections or at least ten.
    /// </summary>
    private static void AddAnalysisSection(List<ToolSection> sections, ToolSpecification pointsTool, ToolSpecification distributionTool)
		{
			ToolSpecification tool = new ToolSpecification(Localizer2.GetLocalizedString("9481"), Localizer2.GetLocalizedString("9512"), PCSWMM.Enums.TToolsType.EnergyReport, 208);
			ToolSpecification tool2 = new ToolSpecification(Localizer2.GetLocalizedString("9491"), Localizer2.GetLocalizedString("9513"), PCSWMM.Enums.TToolsType.ReactionReport, 209);
			// FireFlow's caption is title-cased in every language, unlike the English-only
			// captions in BuildSections.
			ToolSpecification tool3 = new ToolSpecification(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("9909")), Localizer2.GetLocalizedString("9989"), PCSWMM.Enums.TToolsType.FireFlow, 225);
			ToolSpecification tool4 = new ToolSpecification(Localizer2.GetLocalizedString("10963"), Localizer2.GetLocalizedString("10964"), TToolsType.CurveAnalyzer, -1);
			ToolSpecification tool5 = new ToolSpecification(Localizer2.GetLocalizedString("9540"), Localizer2.GetLocalizedString("9587"), TToolsType.GateSensitivity, -1);
			ToolSpecification[] array = new ToolSpecification[]
			{
				distributionTool,
				tool,
				tool2,
				tool3,
				tool4,
                tool5
			};
			ToolSection item = new ToolSection(Localizer2.GetLocalizedString("9514"), array, DirectionKind.Option1);
			if (sections.Count < 2)
			{
				sections.Add(item);
			}
			else
			{
				sections.Insert(0, item);
			}
		}

		/// <summary>
		/// Gives the gallery focus as soon as the pointer enters it, so keyboard input reaches it
		/// without a click.
		/// </summary>
		private void lstTools_MouseEnter(object sender, EventArgs e)
		{
			this.ActiveControl = this.lstTools;
		}

		 /// <summary>
		 /// Runs after construction: applies palette colors, switches the section list to single
		 /// selection, attaches the selection handler, then starts loading the script section.
		 /// </summary>
		 private void toolsBrowser_Load(object sender, EventArgs e)
		{
			NUIManager.ApplyPalette(this);

			this.BackColor = NUIManager.Palette.Control;
			lstSection.ForeColor = NUIManager.Palette.ControlText;

            // Replaces the designer's MultiExtended mode, because the selection handler reads a
            // single SelectedIndex.
            lstSection.SelectionMode = SelectionMode.One;
            // Selection is cleared before the handler is attached, so this change does not fill
            // the gallery; the first fill comes from RestoreSelection.
            lstSection.SelectedIndex = -1;
            this.lstSection.SelectedIndexChanged += new EventHandler(lstSection_SelectedIndexChanged);

            this.lstTools.FillInfo.Color = AppContext.MainForm.color_3;
            this.lstTools.FillInfo.FillStyle = FillStyle.SolidFill;    
			lstTools.SelectionMode = (GalleryPanelSelectionMode)0;
            // Not awaited: Load returns while scripts are still being fetched.
            BindSectionsPython();

		 }

        /// <summary>
        /// Adds the script section item at once with a null Tag, then awaits the script list. Until
        /// the fetch completes, scripts is also null, so selecting that item matches Tag == scripts
        /// and shows an empty gallery. Afterwards the Tag and the field refer to the same list, and
        /// RestoreSelection reapplies the remembered choice, which may be this last item.
        /// </summary>
        private async void BindSectionsPython() 
        {
            string tag = "MapTools";
            NListBoxItem pythonSection = new Nevron.UI.WinForm.Controls.NListBoxItem();
            pythonSection.Text = Localizer2.GetLocalizedString("10248");
            this.lstSection.Items.Add(pythonSection);
            // Scripts are chosen by the fixed tag and the current engine name, the same query that
            // LoadScriptCommandsAsync uses.
            scripts = await PCSWMM.Scripts.CodeExplorer.GetScriptsByTagAsync(tag, AppContext.MainForm.GetEngineName());
            pythonSection.Tag = scripts;
            RestoreSelection();
        }

        /// <summary>
        /// Fills another command's submenu with one command per script for the same tag and engine
        /// name; each command's Tag is the module name that ScriptCommand_Click runs. Old commands
        /// are cleared only after the fetch, so the previous menu stays until the new list arrives,
        /// and each call replaces rather than appends.
        /// </summary>
        internal static async void LoadScriptCommandsAsync(NCommand pageCommandThree)
        {
            string tag = "MapTools";
            List<ScriptFile> list = await PCSWMM.Scripts.CodeExplorer.GetScriptsByTagAsync(tag, AppContext.MainForm.GetEngineName());
            pageCommandThree.Commands.Clear();
            NCommand newCmd;
            foreach (ScriptFile tmp in list)
            {
                newCmd = new NCommand();
                newCmd.Properties.Text = tmp.ToolName;
                newCmd.Properties.Tag = tmp.GetModuleName();
                newCmd.Click += new CommandEventHandler(ScriptCommand_Click);
                pageCommandThree.Commands.Add(newCmd);

            }
        }
        /// <summary>
        /// Runs the module named by the command's Tag; clicks from other senders or with a
        /// non-string Tag do nothing.
        /// </summary>
        private static void ScriptCommand_Click(object sender, CommandEventArgs e)
        {
             
            NCommand tmpCmd = sender as NCommand;
            if (tmpCmd != null && tmpCmd.Properties.Tag is string)
            {

                PCSWMM.Scripts.CodeExplorer.RunScript( tmpCmd.Properties.Tag as string);          
            }
        }



        /// <summary>
        /// Reapplies the static section and tool indices once the script section exists. Setting
        /// SelectedIndex raises lstSection_SelectedIndexChanged, which rebuilds the gallery, so the
        /// tool index is checked against the new gallery count. A saved section index of -1 clears
        /// the selection. Exceptions here are discarded without a dialog.
        /// </summary>
        private void RestoreSelection()
        {
            try
            {
                // The await in BindSectionsPython can finish after the popup has been closed and
                // disposed; then nothing is restored.
                if (lstSection.IsDisposed ) return ;
                // An index saved from a longer section list, e.g. from a different engine filter,
                // can exceed this list's count and is then skipped.
                if (selectedSectionIndex < lstSection.Items.Count)
                {
                    lstSection.SelectedIndex = selectedSectionIndex;
                }

                NGalleryItem gItem = null;
                // The tool index is checked against the gallery as rebuilt by the selection change
                // just made.
                if (selectedToolIndex >= 0 && selectedToolIndex < lstTools.Items.Count )
                {
                    gItem = lstTools.Items[selectedToolIndex];
                }

                lstTools.DeselectAllButOne(gItem);
                if (gItem != null)
                {
                    gItem.Selected = false;
                    this.ActiveControl = this.lstTools;
                }
            }
            catch
            {
 
            }
          
        }

		private void btnClose_Click(object sender, EventArgs e)
		{
            ClosePopup() ;
		}


        /// <summary>
        /// Records the new index in the static field first, so a later popup reopens this section,
        /// even when the index is -1. The gallery is emptied on every change, including
        /// deselection.
        /// </summary>
        private void lstSection_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                selectedSectionIndex = lstSection.SelectedIndex ;
                this.lstTools.Items.Clear();
                if (this.lstSection.SelectedIndex < 0)
                {
                    return;
                }
                else if (selectedSectionIndex >= 0 && selectedSectionIndex < lstSection.Items.Count)
                {
                    NListBoxItem listBoxItem = lstSection.Items[selectedSectionIndex];
                    // Section items carry a ToolSection; the script item carries the scripts list
                    // or, before loading finishes, null.
                    ToolSection toolSection = listBoxItem.Tag as ToolSection;
                    if (toolSection != null)
                    {
                        ShowSection(toolSection);
                    }
                    else if (listBoxItem.Tag == scripts)
                    {
                        ShowScripts();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while filling the gallery are reported in the application's error
                // dialog rather than thrown.
                AppHelpers.ShowErrorDialog(ex, null);
            }

        }

        /// <summary>
        /// Creates one gallery item per script, with the python icon and the module name as a
        /// string Tag; lstTools_ItemClick treats any string Tag as a script to run. With scripts
        /// null the gallery stays empty, but item width is still updated.
        /// </summary>
        private void ShowScripts()
        {
            lstTools.Items.Clear();
            if (scripts != null)
            {
                List<ScriptFile>.Enumerator enumerator;
                NGalleryItem newGItem;
                NLabelElement labelElement;
               
                enumerator = this.scripts.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    
                    ScriptFile script = enumerator.Current;
                    newGItem = new NGalleryItem();
                    labelElement = newGItem.Label;
                    FormatLabel(labelElement);
                    labelElement.Text = FormatToolLabel(script.ToolName, script.GetDescription());
                    labelElement.Tag = script.GetModuleName();
                    labelElement.Image = PCSWMM.Properties.Resources.python32;
                    labelElement.ImageAlign = ContentAlignment.MiddleLeft ;
                    lstTools.Items.Add(newGItem);
                }
              
            }
            UpdateItemSize();
        }

        /// <summary>
        /// Items are IndexedGalleryItem objects built from each specification's sort order, and
        /// each label's Tag holds the TToolsType value. The last item is passed to
        /// DeselectAllButOne and then unselected, which needs the section to be non-empty; every
        /// array built in BuildSections has at least two items.
        /// </summary>
        private void ShowSection(ToolSection section)
        {
            IndexedGalleryItem galleryItem = null;
            this.lstTools.Items.Clear();

            for (int i = 0; i < section.Items.Length; i++)
            {
                galleryItem = new IndexedGalleryItem(section.Items[i].GetSortOrder());

                NLabelElement labelElement = galleryItem.Label;
                FormatLabel(labelElement);
                labelElement.Text = FormatToolLabel(section.Items[i].Caption, section.Items[i].Specification);
                labelElement.Tag = section.Items[i].ToolsType;
                this.lstTools.Items.Add(galleryItem);
            }
            UpdateItemSize();
            this.lstTools.DeselectAllButOne(galleryItem) ;
             galleryItem.Selected = false;
        }
        /// <summary>
        /// Shared label layout for script and tool items: image at top left in a 40 by 32 box and
        /// left-aligned text. The image is reset to null, so ShowScripts sets its icon after this
        /// call.
        /// </summary>
        private void FormatLabel(NLabelElement label)
        {
            label.ContentAlign = System.Drawing.ContentAlignment.MiddleCenter;
            label.TreatAsOneEntity = false;
            label.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            label.Image = null;
            label.ImageTextRelation = (ImageTextRelation)2;

            label.ImageSize = new Nevron.GraphicsCore.NSize(40, 32);

            label.ImageSizeMode = (ImageSizeMode)5;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        }

        /// <summary>
        /// Items fill the gallery width less 4 pixels while they all fit, and less 22 once they
        /// overflow, which is when a vertical scroll bar appears. With a 500-pixel gallery and
        /// 50-pixel items, 9 items (450) get the wider size and 10 (500) get the narrower one.
        /// </summary>
        private void UpdateItemSize()
        {
            int itemWidth;
            if ((toolsBrowser.toolItemHeight * this.lstTools.Items.Count) < this.lstTools.Height)
            {
                itemWidth = this.lstTools.Width - 4;
            }
            else
            {
                itemWidth = this.lstTools.Width - 22;
            }
            this.lstTools.ItemSize = new Nevron.GraphicsCore.NSize (itemWidth, toolsBrowser.toolItemHeight);
        }

        /// <summary>
        /// Returns markup for a gallery label: bold title, a transparent shape as a spacer, then
        /// the description in the main form's dark gray. Chinese uses the localizer's font name at
        /// size 10; other languages use Arial at size 8. Title and description are inserted as-is,
        /// so any markup characters in them are read as markup.
        /// </summary>
        public static string FormatToolLabel(string title, string description)
		{
			string str = AppHelpers.ColorToHex(FormMain.darkGrayColor);
            string str2;
			if(Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
				str2 = string.Format("<font face='{3}' size='10' ><b>{0}</b><br/><shape shape='0' size='2000,3' color='transparent'></shape><font face='{3}' color='{1}'>{2}</font></font>", new object[]
				{
					title,
					str,
					description,
                    Localizer2.GetFontName()
				});
			else
				str2 = string.Format("<font size='8' face='Arial'><b>{0}</b><br/><shape shape='0' size='2000,3' color='transparent'></shape><font color='{1}'>{2}</font></font>", title, str, description);
			return str2;
		}

		/// <summary>
		/// Same layout as FormatToolLabel, but title and description share one color, a grayscale
		/// of the palette's control text.
		/// </summary>
		public static string FormatGrayToolLabel(string title, string description)
		{
			string str = AppHelpers.ColorToHex(NColorHelper.ToGrayScale(NUIManager.Palette.ControlText));
			string str2;
			if(Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
				str2 = string.Format("<font face='{3}' size='10' color='{0}'><b>{1}</b><br/><shape shape='0' size='2000,3' color='transparent'></shape>{2}</font>", new object[]
					{
						str,
						title,
						description,
                        Localizer2.GetFontName()
					});
			else
				str2 = string.Format("<font size='8' face='Arial' color='{0}'><b>{1}</b><br/><shape shape='0' size='2000,3' color='transparent'></shape>{2}</font>", str, title, description);
			return str2;
		}

		/// <summary>
		/// Remembers the clicked index in the static field, closes the popup, then runs either the
		/// script path held in a string Tag or the tool named by the Tag's text. In both branches
		/// the popup closes before the action starts.
		/// </summary>
		private void lstTools_ItemClick(object sender, NGalleryItemEventArgs e)
		{
			try
			{
                NGalleryItem gItem = e.Item;
                if (gItem != null && this.formMain != null)
                {
                    
                    NLabelElement labelElement = gItem.Label;

                    selectedToolIndex = gItem.Index;


                    string pythonFilePath = labelElement.Tag as string;
                    if (pythonFilePath != null)
                    {
                        ClosePopup();
                        PCSWMM.Scripts.CodeExplorer.RunScript(pythonFilePath);
                    }
                    else
                    {
                        // The Tag holds a TToolsType value; ToString gives its name and Enum.Parse
                        // maps it back, e.g. "Renumber" to TToolsType.Renumber. Any other text
                        // makes Parse throw, which ends in the error dialog.
                        TToolsType result = (TToolsType)Enum.Parse(typeof(TToolsType), ((labelElement.Tag).ToString()));
                        ClosePopup();
                        formMain.RunTool(result);
                    }
                    return;
                }
                   

			}
			catch(Exception e2)
			{
                AppHelpers.ShowErrorDialog(e2, null);

			}
		}

        /// <summary>
        /// Closes this popup and then asks the main form to hide the tools browser.
        /// </summary>
        private void pageCommandTwo_Click(object sender, CommandEventArgs e)
        {
            ClosePopup();
            formMain.SetToolsBrowserVisible(false, false, false);
        }

		//
		// NPopup
		//
        internal void ResizeToolPanel()
        {
            // Nothing is resized until the hosting popup exists.
            if (this.popup == null)
            {
                return;
            }
            // The available gallery height comes from the popup's height. For example, a 600-pixel
            // popup, the gallery at y 30, a scaled 15-pixel margin and a 23-pixel button give 532.
            int iTool = this.popup.Size.Height - this.lstTools.Location.Y - AppHelpers.ScaleVertical(15) - this.btnClose.Height;
            // Only when the height has changed do the gallery and section list take the new height
            // together. The section list matches the gallery because both start at y 30 in the
            // designer layout, and the button and toolbar move to stay 6 scaled pixels below the
            // gallery.
            if (this.lstTools.Height != iTool)
            {
                this.lstTools.Height = iTool;
                this.lstSection.Height = iTool;
                iTool = this.lstTools.Bounds.Bottom + AppHelpers.ScaleVertical(6);
                this.btnClose.Location = new Point(this.btnClose.Location.X, iTool);
                this.bar.Location = new Point(3, this.btnClose.Location.Y - 2);

            }
		}
 
        


        /// <summary>
        /// Copies a list view as tab-separated text: a header line of column texts, then one line
        /// per item with its sub-item texts, each ending with a newline. When
        /// mainForm.GetRealtimeRunManager().method_0() returns true, that manager's help is shown
        /// instead and nothing is copied. Errors, including clipboard failures, go to the error
        /// dialog.
        /// </summary>
        internal static void CopyListViewToClipboard (NListView listView)
        {
            StringBuilder builder = new StringBuilder();
            string line = null;
            FormMain mainForm = AppContext.MainForm;
            try
            {
                //copy to clipboard
                if (mainForm != null  && mainForm.GetRealtimeRunManager().method_0() )
                {
                    mainForm.GetRealtimeRunManager().ShowHelp() ;
                    return;
                }

                // line is reset at column 0 and extended with a tab before each later column, e.g.
                // columns Name and Depth give "Name\tDepth".
                for (int col = 0; col < listView.Columns.Count; col++)
                {
                    if (col == 0)
                        line = listView.Columns[col].Text;
                    else
                        line += "\t" + listView.Columns[col].Text;
                }
                builder.AppendLine(line);


                // Rows use sub-item counts rather than the column count, so a row's field count
                // follows its own sub-items.
                for (int row = 0; row < listView.Items.Count; row++)
                {
                    for (int col = 0; col < listView.Items[row].SubItems.Count; col++)
                    {
                        if (col == 0)
                            line = listView.Items[row].SubItems[col].Text;
                        else
                            line += "\t" + listView.Items[row].SubItems[col].Text;
                    }
                    builder.AppendLine(line);
                }

                line = builder.ToString();
                Clipboard.SetText(line);

                // Focus goes back to the list view after copying.
                listView.Focus();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        } 


		/// <summary>
		/// Scaled once when the type is first used; shared by the constructor's height sums and
		/// UpdateItemSize.
		/// </summary>
		internal static int toolItemHeight = AppHelpers.ScaleVertical(50);
 

		/// <summary>
		/// Static, so the last chosen section outlives the popup and is reapplied by
		/// RestoreSelection in the next instance.
		/// </summary>
		private static int selectedSectionIndex = 0;

		/// <summary>
		/// Static index of the last clicked gallery item, restored only when it is below the item
		/// count of the restored section.
		/// </summary>
		private static int selectedToolIndex = 0;

        



        /// <summary>
        /// When disposing, releases the designer component container before the base popup's own
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
		

			if (disposing) 
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{			
			this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
			this.lstSection = new ThemedListBox();
			this.lstTools = new CloseableGalleryPanel();
			this.bar = new StyledToolbar();
			((System.ComponentModel.ISupportInitialize)(this.lstTools)).BeginInit();
			this.SuspendLayout();

			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(507, 463);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 35;
			this.btnClose.Text = "&Close";
			this.btnClose.UseVisualStyleBackColor = false;
 
            
            this.lstSection.CheckBoxDataMember = "";
            this.lstSection.Location = new System.Drawing.Point(5, 30);
            this.lstSection.Name = "lstSection";
            this.lstSection.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstSection.Size = new System.Drawing.Size(153, 424);
            this.lstSection.TabIndex = 37;

            this.lstTools.EnableElementTooltips = false;
            this.lstTools.EnableSkinning = false;
            this.lstTools.HideSelection = true;

            this.lstTools.HScrollVisibility = ((Nevron.UI.ScrollVisibility)(0));
			this.lstTools.ItemLayout = ((Nevron.UI.WinForm.Controls.GalleryPanelLayout)(0));
			this.lstTools.ItemSize = new Nevron.GraphicsCore.NSize (128, 24);
			this.lstTools.Location = new System.Drawing.Point(164, 30);
			this.lstTools.Name = "lstTools";
			this.lstTools.ShadowInfo.Draw = false;
			this.lstTools.ShadowInfo.OffsetX = 0;
			this.lstTools.ShadowInfo.OffsetY = 0;
			this.lstTools.Size = new System.Drawing.Size(361, 404);
			this.lstTools.TabIndex = 38;

			this.bar.BackgroundType = ((Nevron.UI.WinForm.Controls.BackgroundType)(2));
			this.bar.HasGripper = false;
			this.bar.Location = new System.Drawing.Point(4, 466);
			this.bar.Name = "bar";
			this.bar.Size = new System.Drawing.Size(20, 20);
			this.bar.Text = "nToolbar1";

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.bar);
			this.Controls.Add(this.lstTools);
			this.Controls.Add(this.lstSection);
			this.Controls.Add(this.btnClose);
			this.Name = "toolsBrowser";
			this.Size = new System.Drawing.Size(550, 500);

			this.Controls.SetChildIndex(this.btnClose, 0);
			this.Controls.SetChildIndex(this.lstSection, 0);
			this.Controls.SetChildIndex(this.lstTools, 0);
			this.Controls.SetChildIndex(this.bar, 0);
			((System.ComponentModel.ISupportInitialize)(this.lstTools)).EndInit();
			this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
    }
