/*
 * Provides a drop-down extent picker for a property grid, backed by one list box shared by every
 * editor instance. Populate must run first: it creates the list box on its first call and fills it
 * with a leading entry whose Tag is null, followed by the extents from BuildExtentList. Until the
 * list box exists, EditValue returns the value unchanged. BuildExtentList reads the main map
 * window and also refreshes the static view and full extent items that the getters hand out.
 * TryFindExtent searches the filled list by extent, and EditValue searches it by id.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Collections.Generic;

using TatukGIS.NDK;

using Nevron.UI;
using Nevron.UI.WinForm.Controls;

  public class ExtentSelectorEditor: UITypeEditor
  {
    /// <summary>
    /// Both thumbnails are set only by BuildExtentList, so GetViewExtentItem returns null until
    /// that has run.
    /// </summary>
    private static ExtentThumbnail viewExtentItem;
    private static ExtentThumbnail fullExtentItem;
    private static ThemedListBox listBox;

    internal static ExtentThumbnail GetViewExtentItem()
    {
      return ExtentSelectorEditor.viewExtentItem;
    }

    internal static ExtentThumbnail GetFullExtentItem()
    {
      // Rebuilding the whole list is the only way this item is created, so after
      // ClearFullExtentItem the next call recomputes it from the current layers.
      if (ExtentSelectorEditor.fullExtentItem == null)
        ExtentSelectorEditor.BuildExtentList();
      return ExtentSelectorEditor.fullExtentItem;
    }

    internal static void ClearFullExtentItem()
    {
      ExtentSelectorEditor.fullExtentItem = (ExtentThumbnail) null;
    }

    public static void Populate(int width, int height)
    {
      // Size, selection mode and the handler are set only when the list box is first created.
      // Later calls with another width or height only refill the items.
      if (ExtentSelectorEditor.listBox == null)
      {
        ExtentSelectorEditor.listBox = new ThemedListBox();
        ExtentSelectorEditor.listBox.Size = new Size(width, height);
        ExtentSelectorEditor.listBox.SelectionMode = SelectionMode.One;
        ExtentSelectorEditor.listBox.Border.Style = BorderStyle3D.Flat1;
        ExtentSelectorEditor.listBox.SelectedIndexChanged += new EventHandler(ExtentSelectorEditor.OnSelectedIndexChanged);
      }
      ExtentSelectorEditor.listBox.Items.Clear();
      NListBoxItem nListBoxItem1 = new NListBoxItem();
      nListBoxItem1.Text = Localizer2.GetLocalizedString("202");
      nListBoxItem1.Tag = (object) null;
      ExtentSelectorEditor.listBox.Items.Add((object) nListBoxItem1);
      List<ExtentThumbnail> extentList = ExtentSelectorEditor.BuildExtentList();
      for (int index = 0; index < extentList.Count; ++index)
      {
        NListBoxItem nListBoxItem2 = new NListBoxItem();
        nListBoxItem2.Text = extentList[index].ThumbName;
        nListBoxItem2.Tag = (object) extentList[index];
        ExtentSelectorEditor.listBox.Items.Add((object) nListBoxItem2);
      }
    }

    private static void OnSelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        NListBox modalListBox = (NListBox) sender;
        // EditValue stores the current value in Tag while it preselects an item, so that
        // programmatic selection does nothing here. A user selection made while Tag is null closes
        // the hosting form.
        if (modalListBox.Tag != null || modalListBox.Parent == null || !(modalListBox.Parent is Form))
          return;
        ((Form) modalListBox.Parent).Close();
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, (string) null);
      }
    }

    private static List<ExtentThumbnail> BuildExtentList()
    {
      FormMain mainForm = AppContext.MainForm;
      // EPSG 0 is used when the viewer has no coordinate system.
      int epsg = mainForm.tgis_ViewerWnd_0.CS == null ? 0 : mainForm.tgis_ViewerWnd_0.CS.EPSG;
      ExtentSelectorEditor.viewExtentItem = new ExtentThumbnail(mainForm.tgis_ViewerWnd_0.VisibleExtent, epsg, (ExtentThumbnailCache) null);
      List<ExtentThumbnail> extentList = new List<ExtentThumbnail>();
      ExtentSelectorEditor.GetViewExtentItem().ThumbName = ExtentManager.DefaultExtentName();
      // Built-in extents get fixed negative ids: -1 view, -2 initial, -3 full, -4 active layer.
      // EditValue matches against these ids, and cached thumbnails follow them in the list.
      ExtentSelectorEditor.GetViewExtentItem().SetId(-1);
      extentList.Add(ExtentSelectorEditor.GetViewExtentItem());
      TatukGIS.NDK.TGIS_Extent extent;
      ExtentThumbnail initialItem;
      if (mainForm.TryGetLayersExtent(out extent, true, true))
      {
        initialItem = new ExtentThumbnail(extent, epsg, (ExtentThumbnailCache) null);
        initialItem.ThumbName = ModelConstants.ToLegacyTitle(ExtentManager.InitialExtentName(), false);
        initialItem.SetId(-2);
        extentList.Add(initialItem);
      }
      else
        initialItem = (ExtentThumbnail) null;
      // The full extent is always added. The initial and active-layer extents appear only when
      // their Try calls succeed.
      mainForm.ComputeLayersExtent(out extent, true);
      ExtentThumbnail fullItem = new ExtentThumbnail(extent, epsg, (ExtentThumbnailCache) null);
      fullItem.ThumbName = ExtentManager.FullExtentName();
      fullItem.SetId(-3);
      extentList.Add(fullItem);
      if (mainForm.TryGetActiveLayerExtent(out extent))
      {
        ExtentThumbnail activeItem = new ExtentThumbnail(extent, epsg, (ExtentThumbnailCache) null);
        activeItem.ThumbName = ExtentManager.SecondaryExtentName();
        activeItem.SetId(-4);
        extentList.Add(activeItem);
      }
      TatukGIS.NDK.TGIS_Extent fullExtent = fullItem.Extent();
      // fullExtentItem is a separate object built over the same extent as the listed full item.
      ExtentSelectorEditor.fullExtentItem = new ExtentThumbnail(fullExtent, epsg, (ExtentThumbnailCache) null);
      List<ExtentThumbnail> collection = ExtentThumbnailCache.GetThumbnailsForView(false);
      if (collection.Count > 0)
        extentList.AddRange((IEnumerable<ExtentThumbnail>) collection);
      return extentList;
    }

    internal static bool TryFindExtent(
      TatukGIS.NDK.TGIS_Extent extent,
      out ExtentThumbnail match)
    {
      match = (ExtentThumbnail) null;
      if (ExtentSelectorEditor.listBox != null)
      {
        // Index 0 is the entry whose Tag is null, so the search starts at 1. The first item whose
        // extent AppHelpers.SameExtent accepts is returned.
        for (int index = 1; index < ExtentSelectorEditor.listBox.Items.Count; ++index)
        {
          ExtentThumbnail tag = (ExtentThumbnail) ExtentSelectorEditor.listBox.Items[index].Tag;
          if (AppHelpers.SameExtent(extent, tag.Extent()))
          {
            match = tag;
            return true;
          }
        }
      }
      return false;
    }

    public override UITypeEditorEditStyle GetEditStyle(
      ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(
      ITypeDescriptorContext context,
      IServiceProvider provider,
      object value)
    {
      IWindowsFormsEditorService service = provider.GetService(typeof (IWindowsFormsEditorService)) as IWindowsFormsEditorService;
      if (service != null && ExtentSelectorEditor.listBox != null)
      {
        ExtentThumbnail current = (ExtentThumbnail) value;
        if (current != null)
        {
          ExtentSelectorEditor.listBox.Tag = (object) current;
          // Preselects the item whose id equals the current value's id. If none matches, the loop
          // runs past the end and the selection is cleared to -1.
          int selectedIndex1 = 0;
          for (; selectedIndex1 < ExtentSelectorEditor.listBox.Items.Count; ++selectedIndex1)
          {
            if (ExtentSelectorEditor.listBox.Items[selectedIndex1].Tag is ExtentThumbnail tag && tag.GetId() == current.GetId())
            {
              ExtentSelectorEditor.listBox.SelectedIndex = selectedIndex1;
              break;
            }
          }
          if (selectedIndex1 >= ExtentSelectorEditor.listBox.Items.Count)
            ExtentSelectorEditor.listBox.SelectedIndex = -1;
        }
        else
          ExtentSelectorEditor.listBox.ClearSelected();
        ExtentSelectorEditor.listBox.Tag = (object) null;
        // Blocks until the drop-down closes. Ending with index 0 or no selection yields null
        // rather than a thumbnail.
        service.DropDownControl((Control) ExtentSelectorEditor.listBox);
        int selectedIndex2 = ExtentSelectorEditor.listBox.SelectedIndex;
        value = selectedIndex2 <= 0 ? (object) null : ExtentSelectorEditor.listBox.Items[selectedIndex2].Tag as ExtentThumbnail;
      }
      return value;
    }
  }
