/*
 * Handles map-side work for the main form: it saves and restores layer display settings, applies
 * the colour theme, copies legend items, picks field sets by engine and layer group, finds
 * timeline steps by date, names shapes by overlap, and splits the selected model objects into a
 * new model file. CaptureLayers stores one LayerSettings per layer in the gclass259 fields, and
 * SyncLayers later writes them back, so it relies on a capture having happened first. A split runs
 * from ShowSplitModelDialog through CanSplitModel, CheckNodeConnections and RunModelSplit.
 * RunModelSplit writes a copy of the project and can then remove the split objects from the open
 * model through CleanupSplitLayers.
 */
using PCSWMM;
using PCSWMM.Animate;
using PCSWMM.LyrProp;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class MapControl
{
	/// <summary>
	/// Compares characters up to the shorter length and stops at the first mismatch, then keeps
	/// only the text before the first space. For example, "Pipe A1" and "Pipe A2" share "Pipe A",
	/// which is cut to "Pipe". Null arguments throw.
	/// </summary>
	internal static string CommonPrefix(string first, string second)
	{
		string prefix = "";
		char[] firstChars = first.ToCharArray();
		char[] secondChars = second.ToCharArray();
		int length = firstChars.Length;
		if (length > secondChars.Length)
		{
			length = secondChars.Length;
		}
		for (int i = 0; i < length; i++)
		{
			if (!secondChars[i].Equals(firstChars[i]))
			{
				break;
			}
			prefix += firstChars[i];
		}
		int spaceIndex = prefix.IndexOf(' ');
		// A space at index 0 is not cut here; the final Trim removes it instead.
		if (spaceIndex > 0)
		{
			prefix = prefix.Substring(0, spaceIndex);
		}
		return prefix.Trim();
	}

	/// <summary>
	/// Walks both strings backwards from their last characters while they match. Unlike
	/// CommonPrefix it does not cut at a space, so "North Outfall" and "South Outfall" give "th
	/// Outfall". Only surrounding whitespace is trimmed.
	/// </summary>
	internal static string CommonSuffix(string first, string second)
	{
		string suffix = "";
		char[] firstChars = first.ToCharArray();
		char[] secondChars = second.ToCharArray();
		int firstIndex = firstChars.Length - 1;
		int secondIndex = secondChars.Length - 1;
		while (firstIndex >= 0 && secondIndex >= 0 && secondChars[secondIndex].Equals(firstChars[firstIndex]))
		{
			suffix = firstChars[firstIndex] + suffix;
			firstIndex--;
			secondIndex--;
		}
		suffix = suffix.Trim();
		return suffix;
	}

	/// <summary>
	/// Reports false while moveCommand has not been created, rather than throwing.
	/// </summary>
	internal bool IsCommandEnabled()
	{
		if (moveCommand == null)
		{
			return false;
		}
		return moveCommand.Enabled;
	}

	/// <summary>
	/// EPANET models use the group-name layer list. Other models snapshot each object-type layer,
	/// plus an optional mesh layer and the runoff wrapper. When a layer is missing, its slot keeps
	/// whatever it held before.
	/// </summary>
	public void CaptureLayers()
	{
		if (mainForm.IsEpanetEngine())
		{
			CaptureNamedLayers();
		}
		else
		{
			for (int i = 0; i < gclass259_0.Length; i++)
			{
				TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[i]);
				if (tGIS_LayerVector != null)
				{
					gclass259_0[i] = new LayerSettings(tGIS_LayerVector, null);
				}
			}
			// The extra mesh layer is captured only when both mesh-builder checks pass.
			// PushLayerData repeats the same test, so capture and restore stay paired.
			if (mainForm.GetMeshBuilder().bool_4 && mainForm.GetMeshBuilder().method_43(out var extraLayer))
			{
				gclass259_1 = new LayerSettings(extraLayer, null);
			}
			gclass259_2 = mainForm.GetRunoffSettings().CreateLayerWrapper();
		}
	}

	private void CaptureNamedLayers()
	{
		for (int i = 0; i < ModelConstants.ObjectGroupNames.Length; i++)
		{
			TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get(ModelConstants.ObjectGroupNames[i]);
			if (tGIS_LayerVector != null)
			{
				gclass259_0[i] = new LayerSettings(tGIS_LayerVector, null);
			}
		}
	}

	/// <summary>
	/// Writes the captured settings back with the branch that matches the engine, then redraws the
	/// viewer. Any failure, such as a slot that was never captured, is shown in an error dialog
	/// instead of being thrown.
	/// </summary>
	internal void SyncLayers()
	{
		try
		{
			if (mainForm.IsEpanetEngine())
			{
				PushNamedLayerData();
			}
			else
			{
				PushLayerData();
			}
			mainForm.RefreshViewer();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Applies gclass259_0[i] to the layer of the same index, so it depends on CaptureLayers having
	/// filled every slot for the current layer set.
	/// </summary>
	private void PushLayerData()
	{
		for (int i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
		{
			TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[i]);
			gclass259_0[i].ApplyToLayer(tGIS_LayerVector);
		}
		if (mainForm.GetMeshBuilder().bool_4 && mainForm.GetMeshBuilder().method_43(out var extraLayer))
		{
			gclass259_1.ApplyToLayer(extraLayer);
		}
		mainForm.GetRunoffSettings().ApplyLayerWrapper(gclass259_2);
	}

	private void PushNamedLayerData()
	{
		for (int i = 0; i < ModelConstants.ObjectGroupNames.Length; i++)
		{
			TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get(ModelConstants.ObjectGroupNames[i]);
			gclass259_0[i].ApplyToLayer(tGIS_LayerVector);
		}
	}

	/// <summary>
	/// The offset is measured from the left edge of AnimateControl, plus a scaled 5-pixel gap. For
	/// example, offset 100 with the control at X=40 and a gap of 5 puts the label at X=145. The
	/// vertical position is fixed at 2.
	/// </summary>
	internal void ShowLocation(string text, int offset)
	{
		lblLocation.Text = text;
		offset += AnimateControl.Location.X + AppHelpers.ScaleHorizontal(5);
		lblLocation.Location = new System.Drawing.Point(offset, 2);
	}

	/// <summary>
	/// Applies palette colours to this control and its children. The main viewer is always white.
	/// The mini viewer uses the main form's colour, or the palette control colour when there is no
	/// main form.
	/// </summary>
	public void ApplyTheme()
	{
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlDark;
		pnlMove.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		AnimateControl.ResetBackColor();
		System.Drawing.Color miniBackColor;
		if (mainForm != null)
		{
			miniBackColor = mainForm.color_3;
		}
		else
		{
			miniBackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		}
		GisViewer.BackColor = System.Drawing.Color.White;
		GisMiniViewer.BackColor = miniBackColor;
		// The "Overview" layer is recoloured only if the mini viewer has it. It is drawn in the
		// palette highlight colour with a red outline.
		TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisMiniViewer.Get("Overview");
		if (tGIS_LayerVector != null)
		{
			((TGIS_ParamsFeature)tGIS_LayerVector.Params.Area).Color = ConversionExtensions.ToTatukColor(Nevron.UI.WinForm.Controls.NUIManager.Palette.HighlightDark);
			((TGIS_ParamsFeature)tGIS_LayerVector.Params.Area).OutlineColor = TGIS_Color.Red;
		}
		// Invalidates only when the mini viewer is visible and has content, which avoids a redraw
		// of an empty or hidden map.
		if (((Control)GisMiniViewer).Visible && !GisMiniViewer.IsEmpty)
		{
			ViewerExtensions.InvalidateMapSafe(GisMiniViewer);
		}
		clipboard.RefreshTheme();
		poiPanel.ApplyTheme();
		if (shapeSplitForm != null)
		{
			shapeSplitForm.ApplyTheme();
		}
		gcontrol7_0.ResetState();
		legend.ResetBorderColor();
		snapControl.ApplyTheme();
	}

	/// <summary>
	/// Returns a new list holding the legend's items, so callers can add or remove entries without
	/// changing the legend itself.
	/// </summary>
	internal List<LayerLegendItem> GetLegendItems()
	{
		List<LayerLegendItem> list = new List<LayerLegendItem>();
		for (int i = 0; i < legend.legendItems.Count; i++)
		{
			list.Add(legend.legendItems[i]);
		}
		return list;
	}

	/// <summary>
	/// Clears the legend before the null check, so passing null leaves the legend empty.
	/// </summary>
	internal void SetLegendItems(List<LayerLegendItem> items)
	{
		legend.legendItems.Clear();
		if (items == null)
		{
			return;
		}
		for (int i = 0; i < items.Count; i++)
		{
			legend.legendItems.Add(items[i]);
		}
	}

	/// <summary>
	/// Matches the trimmed field name against each ShortName without regard to case. It returns
	/// false when GetFieldSet has no set for the group.
	/// </summary>
	public static bool ContainsFieldName(string fieldName, int groupIndex)
	{
		FieldCatalog.FieldDefinition[] array = GetFieldSet(groupIndex);
		if (array == null)
		{
			return false;
		}
		int num = 0;
		while (num < array.Length)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(array[num].ShortName, fieldName))
			{
				return true;
			}
			num++;
		}
		return false;
	}

	/// <summary>
	/// The EPANET engine delegates to LayerFieldWriter. For SWMM group 0, the choice depends on the
	/// project's SWMM version number: numbers of at least 51006 pick the evaporation series, and
	/// lower ones pick the groundwater series. With no project loaded, the version falls back to
	/// SWMM5_2_4. Other groups get the depth or velocity series, depending on the form's layer-type
	/// checks, or null.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] GetFieldSet(int groupIndex)
	{
		FormMain form = AppContext.MainForm;
		FieldCatalog.FieldDefinition[] array;
		if (form.IsEpanetEngine())
		{
			return LayerFieldWriter.SelectFieldSpecs(groupIndex);
		}
		if (groupIndex == 0 && form.IsSwmmEngine())
		{
			double num;
			if (form.gclass1_0 != null)
			{
				num = SwmmVersions.GetNumber(form.gclass1_0.swmmVersion);
			}
			else
			{
				num = SwmmVersions.GetNumber(SwmmVersions.SwmmVersion.SWMM5_2_4);
			}
			if (num >= 51006.0)
			{
				return EvapSeriesDefs();
			}
			return GroundwaterSeriesDefs();
		}
		if (form.IsLayerTypeEnabled(groupIndex))
		{
			array = DepthSeriesDefs();
		}
		else if (form.IsLayerTypeExtended(groupIndex))
		{
			array = VelocitySeriesDefs();
		}
		else
		{
			array = null;
		}
		return array;
	}

	/// <summary>
	/// FindDateIndex clamps dates outside the timeline to the first or last step. The range is
	/// applied only when both dates resolve and the end is not before the start.
	/// </summary>
	internal void ApplyDateRange(DateTime start, DateTime end)
	{
		if (TimeSteps != null)
		{
			int startIndex = FindDateIndex(start, 0, TimeSteps.Length - 1);
			int endIndex = FindDateIndex(end, 0, TimeSteps.Length - 1);
			if (startIndex >= 0 && endIndex >= 0 && endIndex >= startIndex)
			{
				AnimateControl.SetRange(startIndex, endIndex);
			}
		}
	}

	/// <summary>
	/// Moves the animation slider to the step found for the date. A failed lookup leaves the slider
	/// unchanged.
	/// </summary>
	internal void SelectDate(DateTime date)
	{
		if (TimeSteps != null)
		{
			int num = FindDateIndex(date, 0, TimeSteps.Length - 1);
			if (num >= 0)
			{
				AnimateControl.SetValueClamped(num);
			}
		}
	}

	/// <summary>
	/// Recursive bisection that treats TimeSteps as ascending. A date at or before TimeSteps[low]
	/// returns low, and one at or after TimeSteps[high] returns high. Between two steps it returns
	/// the earlier one: with steps at 0h, 1h, 2h and 3h, the date 1.5h narrows to (1,2) and returns
	/// 1. Any exception, including an empty TimeSteps, gives -1.
	/// </summary>
	private int FindDateIndex(DateTime date, int low, int high)
	{
		try
		{
			DateTime dateTime = TimeSteps[low];
			if (date <= dateTime)
			{
				return low;
			}
			dateTime = TimeSteps[high];
			if (date >= dateTime)
			{
				return high;
			}
			DateTime dateTime2;
			int num = (high - low) / 2 + low;
			dateTime = TimeSteps[num];
			if (dateTime == date)
			{
				return num;
			}
			// Once the bracket has shrunk to two adjacent steps, the midpoint equals low. The
			// lower index is returned if the date lies between them; otherwise the search fails
			// with -1.
			if (num == low)
			{
				if (num + 1 <= high)
				{
					dateTime = TimeSteps[low];
					dateTime2 = TimeSteps[num + 1];
					if (dateTime <= date && date <= dateTime2)
					{
						return num;
					}
				}
				return -1;
			}
			if (num < TimeSteps.Length)
			{
				dateTime2 = TimeSteps[num];
				if (dateTime < date && date < dateTime2)
				{
					return num;
				}
			}
			if (num > 0)
			{
				dateTime2 = TimeSteps[num];
				if (dateTime2 < date && date < dateTime)
				{
					return num;
				}
			}
			// The midpoint stays as a bound in the next call, so the bracket keeps shrinking until
			// it reaches two adjacent steps.
			if (date < dateTime)
			{
				return FindDateIndex(date, low, num);
			}
			return FindDateIndex(date, num, high);
		}
		catch
		{
			return -1;
		}
	}

	/// <summary>
	/// Sets the slider maximum and its range to the full timeline length. Errors are ignored so a
	/// bad timeline cannot break the caller.
	/// </summary>
	internal void ResetTimeline()
	{
		try
		{
			if (TimeSteps != null)
			{
				AnimateControl.SetMaximumAndClamp(TimeSteps.Length);
				AnimateControl.SetRange(0, TimeSteps.Length);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Builds a map from ShortName to CaptionText, ignoring case, for the field set that fits this
	/// layer. Runoff subcatchment layers and SWMM group 0 share gclass38_7. A duplicate short name
	/// makes Add throw; the exception is written to the console, and the entries added so far are
	/// returned.
	/// </summary>
	internal Dictionary<string, string> GetLayerFieldMap(TGIS_LayerVector layer)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		try
		{
			// The layer's name index both selects the field set and is then reused as the loop
			// counter below.
			int num = mainForm.GetLayerNameIndex(((TGIS_Layer)layer).Name);
			FieldCatalog.FieldDefinition[] array;
			if (mainForm.IsSwmmEngine() && mainForm.GetRunoffSettings().IsSubcatchmentLayer(layer))
			{
				array = gclass38_7;
			}
			else if (mainForm.IsSwmmEngine() && num == 0)
			{
				array = gclass38_7;
			}
			else if (mainForm.IsLayerTypeEnabled(num))
			{
				array = gclass38_8;
			}
			else if (mainForm.IsLayerTypeExtended(num))
			{
				array = gclass38_9;
			}
			else
			{
				array = null;
			}
			if (array != null)
			{
				num = 0;
				while (num < array.Length)
				{
					dictionary.Add(array[num].ShortName, array[num].CaptionText);
					num++;
				}
			}
		}
		catch (Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
		return dictionary;
	}

	/// <summary>
	/// Merges the three field sets in order, and the first caption seen for a short name wins. The
	/// map is empty when gclass38_8 is null. If gclass38_9 is null, the last loop throws and the
	/// map keeps only the earlier sets' entries.
	/// </summary>
	internal Dictionary<string, string> GetAllFieldMap()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		try
		{
			if (gclass38_8 == null)
			{
				return dictionary;
			}
			if (gclass38_7 != null)
			{
				for (int i = 0; i < gclass38_7.Length; i++)
				{
					if (!dictionary.ContainsKey(gclass38_7[i].ShortName))
					{
						dictionary.Add(gclass38_7[i].ShortName, gclass38_7[i].CaptionText);
					}
				}
			}
			int num = 0;
			while (num < gclass38_8.Length)
			{
				if (!dictionary.ContainsKey(gclass38_8[num].ShortName))
				{
					dictionary.Add(gclass38_8[num].ShortName, gclass38_8[num].CaptionText);
				}
				num++;
			}
			for (num = 0; num < gclass38_9.Length; num++)
			{
				if (!dictionary.ContainsKey(gclass38_9[num].ShortName))
				{
					dictionary.Add(gclass38_9[num].ShortName, gclass38_9[num].CaptionText);
				}
			}
		}
		catch (Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
		return dictionary;
	}

	/// <summary>
	/// Takes the name from the first object-type layer, and if that finds nothing, from the "ARM
	/// Subcatchments" layer when runoff is enabled. The Name attribute is written only when a name
	/// was found. Nothing happens if the first layer is missing.
	/// </summary>
	internal void UpdateShapeName(TGIS_Shape shape)
	{
		TGIS_LayerVector tGIS_LayerVector = null;
		try
		{
			if (shape == null)
			{
				return;
			}
			shape = shape.MakeEditable();
			List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Name");
			TGIS_LayerVector tGIS_LayerVector2 = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[0]);
			if (mainForm.GetRunoffSettings().IsEnabled())
			{
				tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get("ARM Subcatchments");
			}
			if (tGIS_LayerVector2 != null)
			{
				string text = FindShapeName(tGIS_LayerVector2, shape);
				if (string.IsNullOrEmpty(text) && tGIS_LayerVector != null)
				{
					text = FindShapeName(tGIS_LayerVector, shape);
				}
				if (!string.IsNullOrEmpty(text))
				{
					mainForm.SetShapeAttribute(shape, "Name", text, false, fields, false);
				}
			}
		}
		catch (Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Takes the first candidate whose intersection with the shape is longer than half the shape's
	/// length. With a shape of length 100, an overlap of 60 gives 0.6 and matches; an overlap of 50
	/// gives exactly 0.5 and does not.
	/// </summary>
	internal string FindShapeName(TGIS_LayerVector layer, TGIS_Shape shape)
	{
		string result = null;
		List<long> list = VectorLayerExtensions.FindShapesWithProgress(layer, shape, null);
		double num = shape.Length();
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape candidate = layer.GetShape(list[i]).MakeEditable();
			TGIS_Shape tGIS_Shape = AppHelpers.SharedTopology().Combine(shape, candidate, TGIS_TopologyCombineType.Intersection);
			if (tGIS_Shape != null && !(tGIS_Shape.Length() / num <= 0.5))
			{
				result = ShapeExtensions.GetName(candidate);
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// The POI panel counts as active only while it is visible and its rich-text box has focus.
	/// </summary>
	internal bool IsPoiActive()
	{
		if (!poiPanel.Visible)
		{
			return false;
		}
		return poiPanel.IsRtfFocused();
	}

	/// <summary>
	/// Only SWMM models can be split. If nothing is selected, a warning is shown. A pending shape
	/// edit must end successfully before the dialog opens. After OK, connections are checked and
	/// the split runs, unless either real-time run-manager check is true, in which case its help is
	/// shown instead. The dialog is disposed in finally on every path.
	/// </summary>
	internal void ShowSplitModelDialog()
	{
		FormSplitModel formSplitModel = null;
		try
		{
			if (!mainForm.IsSwmmEngine())
			{
				return;
			}
			if (!CanSplitModel())
			{
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("2319"), FormMain.WarningCaption(), System.Windows.Forms.MessageBoxIcon.Hand);
			}
			else
			{
				if (!mainForm.EndShapeEdit())
				{
					return;
				}
				mainForm.ShowRightDock();
				formSplitModel = new FormSplitModel(mainForm, this);
				if (formSplitModel.ShowDialog() == DialogResult.OK)
				{
					if (!mainForm.GetRealtimeRunManager().method_0() && !mainForm.GetRealtimeRunManager().method_1())
					{
						CheckNodeConnections();
						RunModelSplit();
					}
					else
					{
						mainForm.GetRealtimeRunManager().ShowHelp();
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
			if (formSplitModel != null)
			{
				formSplitModel.Dispose();
			}
		}
	}

	/// <summary>
	/// Records the names of the selected node shapes from layers 1 to 4 in a case-insensitive map,
	/// and logs duplicate names and missing layers. It then checks each selected link in layers 5
	/// to 9. Inlet or outlet nodes that are not yet recorded are looked up and selected, so the
	/// split takes them along; names that cannot be found are logged. The viewer stays locked until
	/// finally releases it.
	/// </summary>
	private void CheckNodeConnections()
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		StringBuilder stringBuilder = new StringBuilder();
		ViewerLock viewerLock = new ViewerLock(GisViewer);
		try
		{
			for (int i = 1; i <= 4; i++)
			{
				TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[i]);
				if (tGIS_LayerVector == null)
				{
					stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2320"), AppConstants.ObjectTypeNames[i]));
					continue;
				}
				List<long> list = AppHelpers.GetSelectedShapeIds(tGIS_LayerVector);
				for (int j = 0; j < list.Count; j++)
				{
					TGIS_Shape tGIS_Shape = tGIS_LayerVector.GetShape(list[j]);
					tGIS_Shape = tGIS_Shape.MakeEditable();
					string text = ShapeExtensions.GetName(tGIS_Shape);
					if (dictionary.ContainsKey(text))
					{
						stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2321"), text));
					}
					else
					{
						dictionary.Add(text, i);
					}
				}
			}
			for (int k = 5; k <= 9; k++)
			{
				TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[k]);
				if (tGIS_LayerVector == null)
				{
					stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2320"), AppConstants.ObjectTypeNames[k]));
					continue;
				}
				List<long> list = AppHelpers.GetSelectedShapeIds(tGIS_LayerVector);
				for (int j = 0; j < list.Count; j++)
				{
					TGIS_Shape tGIS_Shape = tGIS_LayerVector.GetShape(list[j]);
					tGIS_Shape = tGIS_Shape.MakeEditable();
					// The selection state is read from the editable copy, and links that are not
					// selected are skipped.
					if (!tGIS_Shape.IsSelected)
					{
						continue;
					}
					string text = AppHelpers.GetShapeFieldString(tGIS_Shape, "InletNode");
					if (!dictionary.ContainsKey(text))
					{
						TGIS_Shape tGIS_Shape2 = mainForm.gclass27_0.method_61(text);
						if (tGIS_Shape2 != null)
						{
							tGIS_Shape2.IsSelected = true;
							if (dictionary.ContainsKey(text))
							{
								stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2321"), text));
							}
							else
							{
								dictionary.Add(text, j);
							}
						}
						else
						{
							stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("1998"), text));
						}
					}
					text = AppHelpers.GetShapeFieldString(tGIS_Shape, "OutletNode");
					if (!dictionary.ContainsKey(text))
					{
						TGIS_Shape tGIS_Shape2 = mainForm.gclass27_0.method_61(text);
						if (tGIS_Shape2 == null)
						{
							stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("1998"), text));
							continue;
						}
						tGIS_Shape2.IsSelected = true;
						if (dictionary.ContainsKey(text))
						{
							stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2321"), text));
						}
						else
						{
							dictionary.Add(text, j);
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(e));
		}
		finally
		{
			viewerLock.ReleaseLock();
		}
		// The collected warnings go to the log only when something was recorded.
		string log = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(log))
		{
			mainForm.WriteLogMessage(log, FormMain.WarningCaption());
		}
	}

	/// <summary>
	/// Returns false as soon as any object-type layer is missing from the viewer, and true at the
	/// first layer with a selection. The runoff layer is checked only after all the object layers
	/// exist.
	/// </summary>
	private bool CanSplitModel()
	{
		bool result = false;
		for (int i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
		{
			TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[i]);
			if (tGIS_LayerVector == null)
			{
				return false;
			}
			if (AppHelpers.HasSelectedShapes(tGIS_LayerVector))
			{
				return true;
			}
		}
		if (mainForm.GetRunoffSettings().IsEnabled() && mainForm.GetRunoffSettings().imethod_10(out var extraLayer) && AppHelpers.HasSelectedShapes(extraLayer))
		{
			return true;
		}
		return result;
	}

	/// <summary>
	/// Asks before overwriting an existing target file. It then deletes stale output and report
	/// files, builds the per-layer map and works on a duplicate of the project, so the open model
	/// is untouched until the optional cleanup. Exceptions reach ShowSplitModelDialog; the cursor
	/// is reset in finally.
	/// </summary>
	private void RunModelSplit()
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			reportBuilder = new StringBuilder();
			if (File.Exists(modelFilePath) && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("2322"), modelFilePath), MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == DlgResult.No)
			{
				return;
			}
			ProjectFile projectFile = PrepareRunFiles();
			Dictionary<string, LayerOverrides> dictionary = BuildLayerMap();
			if (saveLayersFirst)
			{
				mainForm.gclass1_0.AddScenarioIfMissing(modelFilePath);
			}
			// Each LayerOverrides removes its entries from the duplicate's lists before the input
			// file is written from that duplicate.
			TProject tProject = (TProject)mainForm.GetProject().DuplicateModel();
			foreach (LayerOverrides value in dictionary.Values)
			{
				value.RemoveFromProjectLists(tProject);
			}
			reportBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2323"), System.DateTime.Now.ToString()));
			reportBuilder.AppendLine(Localizer2.GetLocalizedString("2324"));
			reportBuilder.AppendLine(modelFilePath);
			reportBuilder.AppendLine(Localizer2.GetLocalizedString("2325"));
			reportBuilder.AppendLine(mainForm.gclass1_0.InputFilePath);
			reportBuilder.AppendLine(Localizer2.GetLocalizedString("2326"));
			reportBuilder.AppendLine(Localizer2.GetLocalizedString("2327"));
			string lineFormat = Localizer2.GetLocalizedString("2328");
			foreach (LayerOverrides value2 in dictionary.Values)
			{
				// Layers whose list index fits the label table are counted from project list
				// index+3, the same offset CleanupSplitLayers uses. The runoff layer, which has
				// index -1, falls through to the ShapeResult branch.
				if (value2.ListIndex() >= 0 && value2.ListIndex() < AppConstants.DisplayLabels().Length)
				{
					reportBuilder.AppendLine(string.Format(lineFormat, value2.SelectedCount(), AppConstants.ToolbarLabels()[value2.ListIndex()], mainForm.GetProject().Lists[value2.ListIndex() + 3].Count));
					continue;
				}
				ShapeResult shapeResult = value2 as ShapeResult;
				if (shapeResult != null)
				{
					reportBuilder.AppendLine(string.Format(lineFormat, value2.SelectedCount(), value2.LayerName(), shapeResult.CountShapes()));
				}
			}
			if (includeReport)
			{
				// If there is no entry for object type 2, value3 stays null when it is passed on.
				dictionary.TryGetValue(AppConstants.ObjectTypeNames[2], out var value3);
				StringBuilder stringBuilder = new StringBuilder();
				RelocateOrphanNodes(tProject, value3, stringBuilder);
				reportBuilder.AppendLine(stringBuilder.ToString());
			}
			StringBuilder stringBuilder2 = new StringBuilder();
			if (hasPendingRedraw)
			{
				PurgeUnusedObjects(tProject, stringBuilder2);
				RemoveInvalidControlRules(tProject);
			}
			else
			{
				ReportObjectCounts(tProject, stringBuilder2);
			}
			new SwmmInputWriter(tProject, mainForm.gclass1_0.swmmVersion).ShouldSkipLine(modelFilePath);
			projectFile.CopyFrom(mainForm.gclass1_0);
			projectFile.SaveProject(false, dictionary, true);
			if (saveLayersFirst)
			{
				mainForm.gclass1_0.RefreshLinkedScenarios();
			}
			// The split objects are removed from the open model only after the new project has
			// been saved.
			if (exportAfterRun)
			{
				CleanupSplitLayers();
				foreach (LayerOverrides value4 in dictionary.Values)
				{
					if (value4 is ShapeResult result)
					{
						result.MakeShapesEditable();
					}
				}
			}
			mainForm.RefreshViewer();
			reportBuilder.AppendLine(Localizer2.GetLocalizedString("2329"));
			foreach (LayerOverrides value5 in dictionary.Values)
			{
				value5.WriteSelectedReport(reportBuilder);
			}
			lineFormat = reportBuilder.ToString();
			lineFormat += stringBuilder2.ToString();
			mainForm.WriteLogMessage(lineFormat, Localizer2.GetLocalizedString("2331"));
			// The new file is opened only if closing the current project succeeds.
			if (openResultsAfter && mainForm.CloseProjectInternal(true, saveLayersFirst, true, true, true, null))
			{
				mainForm.OpenProjectFile(modelFilePath);
			}
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Deleting old output and report files keeps results from a previous run from being shown
	/// against the new model. Delete failures are ignored.
	/// </summary>
	private ProjectFile PrepareRunFiles()
	{
		ProjectFile projectFile = new ProjectFile(modelFilePath, false);
		try
		{
			if (File.Exists(projectFile.OutputFilePath))
			{
				File.Delete(projectFile.OutputFilePath);
			}
			if (File.Exists(projectFile.ReportFilePath))
			{
				File.Delete(projectFile.ReportFilePath);
			}
		}
		catch
		{
		}
		return projectFile;
	}

	/// <summary>
	/// The map is keyed by layer name, with one entry per object type that carries its index. The
	/// runoff layer is added as a ShapeResult with index -1. A repeated name would make Add throw.
	/// </summary>
	private Dictionary<string, LayerOverrides> BuildLayerMap()
	{
		Dictionary<string, LayerOverrides> dictionary = new Dictionary<string, LayerOverrides>();
		for (int i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
		{
			LayerOverrides overrides = new LayerOverrides(AppConstants.ObjectTypeNames[i], i);
			dictionary.Add(overrides.LayerName(), overrides);
		}
		if (mainForm.GetRunoffSettings().IsEnabled() && mainForm.GetRunoffSettings().imethod_10(out var tGIS_LayerVector))
		{
			dictionary.Add(((TGIS_Layer)tGIS_LayerVector).Name, new ShapeResult(((TGIS_Layer)tGIS_LayerVector).Name, -1));
		}
		return dictionary;
	}

	/// <summary>
	/// Link layers, index 5 and up, are cleared first: each selected shape is deleted, its name is
	/// unregistered, and it is removed from project list 3+i. Nodes are handled afterwards, so
	/// their link counts are read after the link deletions.
	/// </summary>
	private void CleanupSplitLayers()
	{
		for (int i = 5; i < AppConstants.ObjectTypeNames.Length; i++)
		{
			TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[i]);
			List<long> list = AppHelpers.GetSelectedShapeIds(tGIS_LayerVector);
			for (int j = 0; j < list.Count; j++)
			{
				string text = ShapeExtensions.GetName(tGIS_LayerVector.GetShape(list[j]).MakeEditable());
				tGIS_LayerVector.Delete(list[j]);
				mainForm.shapeNameIndexes[i].Unregister(text);
				mainForm.GetProject().Lists[3 + i].Remove(text);
			}
			mainForm.MarkLayerDirty(i);
		}
		mainForm.gclass34_0.PrepareProject();
		for (int k = 0; k < 5; k++)
		{
			TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[k]);
			List<long> list = AppHelpers.GetSelectedShapeIds(tGIS_LayerVector);
			for (int j = 0; j < list.Count; j++)
			{
				string text = ShapeExtensions.GetName(tGIS_LayerVector.GetShape(list[j]).MakeEditable());
				// Index 0 shapes are always deleted. Selected nodes are kept if they are not found
				// in the project or still have links.
				if (k > 0)
				{
					TNode tNode = mainForm.GetProject().FindNodeById(text);
					if (tNode == null || tNode.Links.Count > 0)
					{
						continue;
					}
				}
				tGIS_LayerVector.Delete(list[j]);
				mainForm.shapeNameIndexes[k].Unregister(text);
				mainForm.GetProject().Lists[3 + k].Remove(text);
			}
			mainForm.MarkLayerDirty(k);
		}
		mainForm.RefreshStatusSafe(true);
	}
}
