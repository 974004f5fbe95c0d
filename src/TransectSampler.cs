/*
 * Samples DEM elevations for transect shapes, registers each as a channel section, and then drops
 * transects that split another one. StartSampling handles given shape ids, while RunSampling
 * handles either the crossing transects or every shape of a named layer. Both set the DEM and
 * transect layer fields before SampleTransects runs. SampleTransects creates the sections, lets
 * ResolveOverlaps mark losers invalid by comparing their conduits' conserved areas, and then
 * deletes the invalid transects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using PCSWMM;
using TatukGIS.NDK;

internal class TransectSampler
{
	private TGIS_LayerPixel demLayer;

	private TGIS_LayerVector transectLayer;

	private FormMain formMain;

	private TransectManager2 transectManager;

	internal TransectSampler()
	{
		this.formMain = AppContext.MainForm;
		this.transectManager = this.formMain.GetTransectManager();
	}

	/// <summary>
	/// Returns silently on an empty selection or a missing DEM. It returns with a message when the
	/// coordinate system check of the transect layer reports text.
	/// </summary>
	public void StartSampling(List<long> selectedUIDs, TGIS_LayerVector layer)
	{

		if (selectedUIDs == null || selectedUIDs.Count == 0)
			return;

		if (!this.transectManager.TryGetGridLayer(this.transectManager.DemLayerName, out this.demLayer))
			return;
		this.transectLayer = layer;

		TransectManager transects = this.transectManager.GetTransectStateForLayer(layer.Name);
		string text = this.transectManager.CheckLayerCoordinateSystem(this.transectLayer);
		if (text != null)
		{
			FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
			return;
		}

		this.SampleTransects(selectedUIDs, transects);
	}

	public bool RunSampling(bool useCrossingTransects, string layerName)
	{
		bool result;
		bool flag = false;

		TGIS_CSCoordinateSystem cs= this.formMain.ViewerWnd.CS;
		TGIS_Extent ext = this.formMain.ViewerWnd.VisibleExtent;

		// The finally block restores the viewer's coordinate system and visible extent whenever
		// PrepareLayers changed them, including on the early false returns.
		try
		{
			if (!this.PrepareLayers(layerName, out flag))
			{
				result = false;
				return result;
			}
			TransectManager transects;
			transects = this.transectManager.GetTransectStateForLayer(layerName);

			List<long> list;
			if (useCrossingTransects)
			{
				list = this.transectManager.GetCrossingTransectIds();
			}
			else
			{
				list = AppHelpers.GetAllShapeIds(this.transectLayer);
			}
			if (list != null && list.Count != 0)
			{
				// Crossing mode removes only the listed shapes' sections before resampling them;
				// otherwise all transects of the layer are cleared.
				if (useCrossingTransects)
				{
					transects.RemoveShapes(this.transectLayer, list);
				}
				else
				{
					transects.ClearTransects();
				}

				this.SampleTransects(list, transects);
			}
			else
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2019"), MessageBoxIcon.Hand);
				result = false;
				return result;
			}
		}
		finally
		{
			if (flag)
			{
				this.formMain.SetCoordinateSystem(cs);
				this.formMain.ViewerWnd.VisibleExtent = ext;
			}
		}
		return true;
	}

	private void SampleTransects(List<long> shapeIds, TransectManager transects)
	{
		TGIS_Shape shape;
		TGIS_Shape editableShape;
		ChannelSection section;
		// The DEM is switched on and the viewer refreshed for sampling. Its earlier Active state
		// is put back after overlaps are resolved.
		bool flag = this.demLayer.Active;
		if (!this.demLayer.Active)
		{
			this.demLayer.Active = true;
			this.formMain.RefreshViewer();
		}

		ProgressCounter progress = new ProgressCounter("Sampling transect elevations...", shapeIds.Count, true);
		
		this.transectManager.ClearInvalidTransects();

		List<PCSWMM.LyrProp.TField> nameFields = LayerFieldConfig.GetFieldsByAttribute(transectLayer, "Name");
		for (int num = 0; num < shapeIds.Count; num++)
		{
			shape = this.transectLayer.GetShape(shapeIds[num]);

			editableShape = shape.MakeEditable();
			this.formMain.SetShapeAttribute(editableShape, "Name", string.Empty,false, LayerFieldConfig.GetFieldsByAttribute(this.transectLayer, "Name"),false);

			double num2;
			string text;
			string text2;

			// When the transect manager can compute the transect, CreateTransect builds the
			// section. Otherwise a section is attached to the DEM directly, given the next free
			// name in its Name field, and added to the layer's transects.
			if (this.transectManager.TryComputeTransect(editableShape, out num2, out text, out text2))
			{
				this.transectManager.CreateTransect(text, num2, editableShape, this.demLayer, out section, true, transects);
			}
			else
			{
				section = new ChannelSection(editableShape);
				section.Attach(editableShape, this.demLayer);
				section.SectionId = transects.NextAvailableName();
				this.formMain.SetShapeAttribute(editableShape, "Name", section.SectionId, false, nameFields,false);
				transects.AddTransect(section);
			}
			progress.Increment(1);
		}

		// Overlaps are judged only once every section exists, and DeleteInvalidTransects then
		// removes those marked invalid.
		this.ResolveOverlaps(shapeIds);
		this.demLayer.Active = flag;
		this.transectManager.DeleteInvalidTransects(this.transectLayer);
		progress.Finish();
		this.formMain.LayerTree.RefreshGallery();
		transects.MarkDirty();
		this.formMain.RefreshAttributesAsync();
	}


	/// <summary>
	/// Shows a message and returns false for a missing DEM or transect layer. Otherwise it returns
	/// the coordinate system check's result, and csChanged tells RunSampling to restore the view.
	/// </summary>
	private bool PrepareLayers(string layerName, out bool csChanged)
	{
		csChanged = false;
		if (!this.transectManager.TryGetGridLayer(this.transectManager.DemLayerName, out this.demLayer))
		{
			string path = string.Format(TransectManager2.GetErrorPrefix(), this.transectManager.DemLayerName);
			FormMessage.ShowTextWithIcon(path, MessageBoxIcon.Hand);
			return false;
		}
		if (!this.transectManager.TryGetVectorLayer(layerName, out this.transectLayer))
		{
			string path2 = string.Format(TransectManager2.GetMissingLayerMessage(), this.transectManager.SwmmTransectLayerName);
			FormMessage.ShowTextWithIcon(path2, MessageBoxIcon.Hand);
			return false;
		}
		return this.formMain.CheckLayerCoordinateSystems(this.transectLayer, new List<TGIS_Layer>
		{
			this.demLayer
		}, out csChanged);
	}




	private void ResolveOverlaps(List<long> shapeIds)
	{
		// Conserved areas are prepared first because GetConduitArea reads them when overlaps are
		// compared. Transects already marked invalid are skipped and not counted in the progress.
		this.EnsureConservedAreas();
		TGIS_Shape shape;
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("10026") + "...", shapeIds.Count, true);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			if (!this.transectManager.IsInvalidTransect(shapeIds[i]))
			{
				shape = this.transectLayer.GetShape(shapeIds[i]);
				shape = shape.MakeEditable();
				this.ResolveOverlap(shape);
				progress.Increment(1);
			}
		}
		progress.Finish();
	}
	private void EnsureConservedAreas()
	{
		// The area calculation runs, and the areas are applied to every object type layer, only
		// when project list 3 has entries and no shape in the layer of object type 5 has a
		// positive total conserved area.
		if (this.formMain.GetProject().Lists[3].Count > 0)
		{
			string text = LayerAreaCalculator.GetTotalConservedAreaField().FieldName;
			TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.ViewerWnd.Get(AppConstants.ObjectTypeNames[5]);
			List<long> list = VectorLayerExtensions.GetShapeIdsByExpression(layer, string.Format("{0}>0", text));
			if (list == null || list.Count == 0)
			{
				LayerAreaCalculator calculator = new LayerAreaCalculator();
				calculator.RunAreaCalculation();
				for (int i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
				{
					TGIS_LayerVector objectLayer = (TGIS_LayerVector)this.formMain.ViewerWnd.Get(AppConstants.ObjectTypeNames[i]);
					calculator.ApplyConservedAreas(objectLayer, i);
				}
			}
		}
	}


	private void ResolveOverlap(TGIS_Shape transectShape)
	{
		List<long> list = VectorLayerExtensions.FindShapesWithProgress(this.transectLayer, transectShape, null);
		// With one match or none there is nothing to compare against.
		if (list.Count <= 1)
		{
			return;
		}
		double num = this.GetConduitArea(transectShape);
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != transectShape.Uid)
			{
				if (!this.transectManager.IsInvalidTransect(list[i]))
				{
					TGIS_Shape otherShape = this.transectLayer.GetShape(list[i]);
					otherShape = otherShape.MakeEditable();

					// For each other valid transect that this one splits, the larger conduit area
					// wins, and ties go to the longer line. Areas 5 against 8 mark this transect
					// invalid and stop. So do equal areas with lengths 30 against 40. Areas 8
					// against 5 mark the other invalid and the loop goes on.
					if (IsArcSplitValid(transectShape, otherShape))
					{
						double num2 = this.GetConduitArea(otherShape);
						if (num2 > num)
						{
							this.transectManager.MarkInvalidTransect(transectShape.Uid, TextAlign.Value5);
							return;
						}
						if (num2 == num && otherShape.Length() > transectShape.Length())
						{
							this.transectManager.MarkInvalidTransect(transectShape.Uid, TextAlign.Value5);
							return;
						}
						this.transectManager.MarkInvalidTransect(list[i], TextAlign.Value5);
					}
				}
			}
		}
	}

	internal static void CheckSelectedPair()
	{
		TGIS_LayerVector layer = AppContext.MainForm.GetCurrentLayer() as TGIS_LayerVector;
		if (layer != null)
		{
			List<long> list = AppHelpers.GetSelectedShapeIds(layer);
			if (list.Count == 2)
			{
				TGIS_Shape firstShape = layer.GetShape(list[0]);
				TGIS_Shape secondShape = layer.GetShape(list[1]);
				IsArcSplitValid(firstShape, secondShape);
			}
		}
	}

	// Returns true when the arc divides the other shape
	internal static bool IsArcSplitValid(TGIS_Shape arcShape, TGIS_Shape otherShape)
	{
		try
		{
			TGIS_ShapeArc arc = arcShape.AsArc();

			System.Collections.IList list = AppHelpers.SharedTopology().SplitByArc(otherShape, arc);
			if (list != null && list.Count > 1)
			{
				// Two pieces count as no split when one piece, rounded to five decimals, is as
				// long as the intersection of arc and shape; pieces 7.0 and 12.5 with an
				// intersection of 7.0 return false.
				if (list.Count == 2)
				{
					TGIS_Shape combined = AppHelpers.SharedTopology().Combine(arc, otherShape, TGIS_TopologyCombineType.Intersection);

					if (combined != null)
					{
						double num2 = Math.Round(combined.Length(), 5, MidpointRounding.ToEven);
						for (int i = 0; i < list.Count; i++)
						{
							TGIS_Shape part = list[i] as TGIS_Shape;
							if (part != null)
							{
								double num3 = Math.Round(part.Length(), 5, MidpointRounding.ToEven);
								if (num3 == num2)
								{
									return false;
								}
							}
						}
					
					}
				}
				return true;
			}

			return false;
		}
		catch
		{
			// Any exception in the topology calls is treated as a split.
			return true;
		}
	}

	private double GetConduitArea(TGIS_Shape transectShape)
	{
		TGIS_Shape conduit = this.transectManager.FindConduitForShape(transectShape);
		if (conduit != null)
		{
			string text = LayerAreaCalculator.GetTotalConservedAreaField().FieldName;
			object field = conduit.GetField(text);
			return AppHelpers.ToDoubleOrZero(field);
		}
		return 0.0;
	}
}
