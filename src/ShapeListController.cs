/*
 * Keeps a list view of map shapes in which column 0 holds a shape's name or ID, column 1 its layer
 * name, and Tag its Uid. SelectedIndexChanged only raises a flag, and the mouse-up and key-up
 * handlers then call ApplySelection once per user action rather than once per index change.
 * ApplySelection passes the list and both checkbox states to ShapeSelection, with GetShape as the
 * item resolver and ShowSelectedInPanel as the callback. The zoom checkbox fits the map view to
 * the selected shapes, and the properties checkbox shows a single selected item in the hydraulic
 * panel. Call SetColumnLayout before adding rows from CreateListItem, because both rely on the
 * name-then-layer column order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;

internal class ShapeListController
{
	private const int NameColumnIndex = 0;

	private const int LayerColumnIndex = 1;

	private FormMain formMain;

	private NListView listView;

	private NCheckBox zoomCheckBox;

	private NCheckBox showPropertiesCheckBox;

	/// <summary>
	/// Set by SelectedIndexChanged and cleared by ApplySelection, so a burst of index changes leads
	/// to a single apply.
	/// </summary>
	private bool selectionChanged;

	/// <summary>
	/// Header pairs for ID mode and name mode; their order matches the item and sub-item order
	/// built by CreateListItem.
	/// </summary>
	private readonly string[] idColumnHeaders = new string[2]
	{
		Localizer2.GetLocalizedString("1282"),
		Localizer2.GetLocalizedString("1072")
	};

	private readonly string[] nameColumnHeaders = new string[2]
	{
		Localizer2.GetLocalizedString("119"),
		Localizer2.GetLocalizedString("1072")
	};

	internal ShapeListController(NListView shapeListView, NCheckBox zoomToSelectionCheckBox, NCheckBox showSelectedCheckBox)
	{
		formMain = AppContext.MainForm;
		listView = shapeListView;
		shapeListView.HeaderHeight = LayoutHelpers.RowHeight;
		zoomCheckBox = zoomToSelectionCheckBox;
		showPropertiesCheckBox = showSelectedCheckBox;
		zoomCheckBox.CheckedChanged += zoomCheckBox_CheckedChanged;
		showPropertiesCheckBox.CheckedChanged += showPropertiesCheckBox_CheckedChanged;
		listView.SelectedIndexChanged += listView_SelectedIndexChanged;
		listView.KeyUp += listView_KeyUp;
		listView.MouseUp += listView_MouseUp;
	}

	internal void SelectAllItems()
	{
		for (int i = 0; i < listView.Items.Count; i++)
		{
			listView.Items[i].Selected = true;
		}
		listView.Refresh();
		// ApplySelection runs only if the flag was set, so an empty list with no reported change
		// applies nothing.
		if (selectionChanged)
		{
			ApplySelection();
		}
		listView.Focus();
	}

	internal void ShowReport(string title, System.Windows.Forms.Form owner)
	{
		try
		{
			BuildAndShowReport(title, owner);
			listView.Focus();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void BuildAndShowReport(string title, System.Windows.Forms.Form owner)
	{
		StringBuilder report = new StringBuilder();
		// When the realtime run manager's check returns true, it shows help instead and no report
		// is built.
		if (formMain.GetRealtimeRunManager().method_0())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		report.AppendLine(title);
		report.AppendLine();
		if (listView.Items.Count > 0)
		{
			// Pads the column 0 header to a width of 10 and uses a tab to separate it from the
			// layer column.
			string value = AppHelpers.PadWithSpaces(10, listView.Columns[0].Text) + "\t" + listView.Columns[1].Text;
			report.AppendLine(value);
			report.AppendLine("------------------------------");
			for (int i = 0; i < listView.Items.Count; i++)
			{
				value = AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[0].Text) + "\t" + AppHelpers.PadWithSpaces(10, listView.Items[i].SubItems[1].Text);
				report.AppendLine(value);
			}
		}
		string input = report.ToString();
		FormTextEditor formTextEditor = new FormTextEditor(owner, true, Localizer2.GetLocalizedString("1312"))
		{
			showActionButton = false
		};
		formTextEditor.SetEditorText(input);
		formTextEditor.ShowDialog();
		// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
		formTextEditor.Dispose();
	}

	private void listView_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			// Mouse-ups on a hidden list are ignored, and the pending flag stays set.
			if (!listView.Visible)
			{
				return;
			}
			if (selectionChanged)
			{
				ApplySelection();
			}
		}
		catch (Exception value)
		{
			// Errors here go only to the console, not to an error dialog.
			Console.Write(value);
		}
	}

	private void listView_KeyUp(object sender, KeyEventArgs e)
	{
		if (selectionChanged)
		{
			ApplySelection();
		}
	}

	private void listView_SelectedIndexChanged(object sender, EventArgs e)
	{
		selectionChanged = true;
	}

	private void ApplySelection()
	{
		// Clears the flag before processing, so a repeated mouse-up or key-up does not reapply the
		// same selection.
		selectionChanged = false;
		ShapeSelection selection = new ShapeSelection(listView, zoomCheckBox.Checked, showPropertiesCheckBox.Checked, ShowSelectedInPanel);
		selection.ProcessSelectedShapes(GetShape, null, null);
		listView.Focus();
	}

	private TGIS_Shape GetShape(ListViewItem item)
	{
		// Column 1 holds the layer name, and a layer that is not found gives null. Tag must hold a
		// boxed long, which is what CreateListItem stores.
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(item.SubItems[1].Text);
		if (layer == null)
		{
			return null;
		}
		long uid = (long)item.Tag;
		return layer.GetShape(uid);
	}

	private void zoomCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		TGIS_LayerVector layer = null;
		// Starts from the current view. The first item's extent replaces it, and later items widen
		// it through GisMaxExtent.
		TGIS_Extent zoomExtent = formMain.tgis_ViewerWnd_0.Extent;
		List<ListViewItem> selectedItems = ShapeSelection.GetSelectedItems(listView);
		try
		{
			if (selectedItems.Count != 0 && zoomCheckBox.Checked)
			{
				// Sets the bar maximum to the item count and then divides by 100. For example, 250
				// items give 2, so Step runs on every third resolved item; below 100 items the
				// divisor is 0 and Step runs on each item.
				int progressStep = selectedItems.Count;
				formMain.SetProgressBar(Localizer2.GetLocalizedString("1307"), progressStep);
				progressStep /= 100;
				int counter = 0;
				for (int i = 0; i < selectedItems.Count; i++)
				{
					string layerName = selectedItems[i].SubItems[1].Text;
					// Looks up the layer again only when the layer name changes, so consecutive
					// items on the same layer reuse it.
					if (layer == null || layer.Name != layerName)
					{
						layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
					}
					if (layer != null)
					{
						long uid = (long)selectedItems[i].Tag;
						TGIS_Shape shape = layer.GetShape(uid);
						shape = shape.MakeEditable();
						// Uses the raw extent when the layer shares the viewer's coordinate
						// system, and the projected extent otherwise.
						TGIS_Extent extent = (layer.CS.Equals(formMain.tgis_ViewerWnd_0.CS) ? shape.Extent : shape.ProjectedExtent);
						zoomExtent = ((i != 0) ? TGIS_Utils.GisMaxExtent(zoomExtent, extent) : extent);
						counter++;
						if (counter > progressStep)
						{
							counter = 0;
							formMain.Step(i + 1);
						}
					}
				}
				formMain.CloseBar();
				// Adds a quarter-extent margin. The first argument is the inverse of the
				// properties checkbox.
				formMain.RestoreExtent(!showPropertiesCheckBox.Checked, formMain.AddQuarterExtentPadding(zoomExtent));
				listView.Focus();
			}
			else
			{
				listView.Focus();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void showPropertiesCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		if (showPropertiesCheckBox.Checked)
		{
			ShowSelectedInPanel();
		}
		listView.Focus();
	}

	private void ShowSelectedInPanel()
	{
		// The panel can show only one object, so zero or several selected rows do nothing.
		if (listView.SelectedItems.Count != 1)
		{
			return;
		}
		string objectId = listView.SelectedItems[0].SubItems[0].Text;
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(listView.SelectedItems[0].SubItems[1].Text);
		if (layer == null)
		{
			return;
		}
		int layerIndex = formMain.GetLayerNameIndex(layer.Name);
		int key = formMain.AdjustTypeIndex(layerIndex);
		// Extended layer types are looked up as links and enabled types as nodes, both by the
		// adjusted key. With no active project, null is passed to the panel.
		if (formMain.IsLayerTypeExtended(layerIndex))
		{
			TLink value = (formMain.GetActiveProject())?.FindLinkInList(key, objectId);
			formMain.HydraulicPanel.ShowProfileForLink(value);
		}
		else if (formMain.IsLayerTypeEnabled(layerIndex))
		{
			TBaseNode value2 = (formMain.GetActiveProject())?.LookupNode(key, objectId);
			formMain.HydraulicPanel.ShowProfileForNode(value2);
		}
	}

	internal void SetColumnLayout(bool showNames)
	{
		string[] headers = (showNames ? nameColumnHeaders : idColumnHeaders);
		listView.Columns.Clear();
		listView.ExtendedColumns.Clear();
		for (int i = 0; i < headers.Length; i++)
		{
			string header = headers[i];
			listView.Columns.Add("col" + i.ToString(), header);
			// Only the first column in ID mode gets SortMode.Both, and every other column gets
			// SortMode.IntegerValue.
			if (i == 0 && !showNames)
			{
				listView.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(listView.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.Both, true));
			}
			else
			{
				listView.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(listView.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.IntegerValue, true));
			}
		}
		// Reserves 22 pixels and splits the rest evenly. For example, a width of 422 gives 200 per
		// column.
		int columnWidth = (listView.Width - 22) / 2;
		listView.Columns[0].Width = columnWidth;
		listView.Columns[1].Width = columnWidth;
	}

	internal ListViewItem CreateListItem(TGIS_Shape shape, bool showNames)
	{
		ListViewItem listViewItem;
		// Only the first cell differs between modes: the shape name or the Uid as text. The layer
		// sub-item and the Uid tag are the same.
		if (showNames)
		{
			listViewItem = new ListViewItem(ShapeExtensions.GetName(shape));
			listViewItem.SubItems.Add(shape.Layer.Name);
			listViewItem.Tag = shape.Uid;
		}
		else
		{
			listViewItem = new ListViewItem(shape.Uid.ToString());
			listViewItem.SubItems.Add(shape.Layer.Name);
			listViewItem.Tag = shape.Uid;
		}
		return listViewItem;
	}
}
