/*
 * Maps selected list view rows to map shapes, selects them in the viewer, then optionally zooms
 * and runs a callback; it also shows a profile for a single selected node or link. LayerIndex is
 * fixed from the current layer at construction, so row lookups keep using that layer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

class ShapeSelection
{
   private ListView listView;
   private bool zoomToLayers;
   private bool runCallback;
   internal int LayerIndex;
   private Action callback;
   private FormMain formMain;
   internal ShapeSelection(ListView listView, bool zoomToLayers = false, bool runCallback = false, Action callback = null)
   {
      this.listView = listView;
      this.zoomToLayers = zoomToLayers;
      this.runCallback = runCallback;
      this.callback = callback;
      this.formMain = AppContext.MainForm;
      this.LayerIndex = this.formMain.GetLayerNameIndex(this.formMain.GetCurrentLayer()?.Name);
   }

   internal TGIS_Shape GetShapeByItem(ListViewItem item)
   {
      return this.formMain.FindShapeForItem(this.LayerIndex, item);
   }

   internal TGIS_Shape GetShapeByName(ListViewItem item)
   {
      string name = item?.SubItems[0].Text;
      return this.formMain.gclass27_0.method_61(name);
   }

   internal void ProcessSelectedShapes(Func<ListViewItem, TGIS_Shape> getShape, TGIS_LayerVector layer = null, Action<ListViewItem, bool> itemCallback = null)
   {
      ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
      try
      {
         AppHelpers.ShowWaitCursor();
         formMain.ResetViewer();
         List<ListViewItem> selectedItems = GetSelectedItems(listView);
         for (int i = 0; i < selectedItems.Count; i++)
         {
            TGIS_Shape shape = getShape(selectedItems[i]);
            // A null shape is not selected, but itemCallback still runs for its row.
            if (shape != null)
            {
               ShapeExtensions.Select(shape);
               // The layer to refresh is the argument if one was given, otherwise the layer of the
               // first shape found.
               layer ??= shape.Layer;
            }
            // The flag is true only for the last selected row: with three rows, only index 2 gets
            // true.
            itemCallback?.Invoke(selectedItems[i], i == selectedItems.Count - 1);
         }
         if (layer != null)
         {
            formMain.RefreshLayerDisplay(layer);
         }
         if (zoomToLayers)
         {
            // Passes !runCallback, so the zoom gets false whenever the callback will run
            // afterward.
            formMain.ZoomToLayers(!runCallback);
         }
         if (runCallback)
         {
            callback?.Invoke();
         }
         formMain.RefreshAttributesAsync();
      }
      catch (Exception e)
      {
         // Any exception is shown in a dialog rather than rethrown; finally still restores the
         // cursor and releases the lock.
         AppHelpers.ShowErrorDialog(e, null);
      }
      finally
      {
         AppHelpers.ResetCursor();
         viewerLock.ReleaseLock();
      }
   }

   internal static List<ListViewItem> GetSelectedItems(ListView listView)
   {
      List<ListViewItem> selected = new List<ListViewItem>();
      // Walks all items in list order, so the result keeps display order.
      for (int i = 0; i < listView.Items.Count; i++)
      {
         if (listView.Items[i].Selected)
         {
            selected.Add(listView.Items[i]);
         }
      }
      return selected;
   }

   internal void SelectNode()
   {
      // A profile needs exactly one selected row; zero or several rows do nothing.
      if (listView.SelectedItems.Count != 1)
      {
         return;
      }
      string nodeName = listView.SelectedItems[0].SubItems[0].Text;
      TNode node = formMain.GetProject().GetNodeById(nodeName);
      formMain.HydraulicPanel.ShowProfileForNode(node);
   }

   internal void SelectLink()
   {
      if (listView.SelectedItems.Count != 1)
      {
         return;
      }
      string linkName = listView.SelectedItems[0].SubItems[0].Text;
      TLink link = formMain.GetProject().FindLinkInAnyList(linkName);
      formMain.HydraulicPanel.ShowProfileForLink(link);
   }
}
