/*
 * Finds depressions in a DEM raster and adds each one as a polygon to a storage layer, with depth,
 * elevation, area and volume attributes. GenerateStorages runs the whole pipeline. It loads the
 * DEM and an optional polygon mask, processes the DEM with RasterStrip, clears old storages, turns
 * positive differences into a depth grid, groups connected depth cells into regions, filters them
 * and writes shapes. TrySetStorageLayer must succeed first, since every later step writes to the
 * layer it stores. The grids, the unit factor and the name dictionary are instance state shared by
 * these steps during one run.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using PCSWMM;
using PCSWMM.Properties;
using TatukGIS.NDK;
using PCSWMM.LyrProp;

internal class StorageGenerator
{
	/// <summary>
	/// Built lazily once and then shared statically. StorageCurveBuilder also reads this list by
	/// index.
	/// </summary>
	internal static FieldCatalog.FieldDefinition[] GetFieldDefinitions()
	{
		if (StorageGenerator.fieldDefinitions == null)
		{
			StorageGenerator.BuildFieldDefinitions();
		}
		return StorageGenerator.fieldDefinitions;
	}

	private static void BuildFieldDefinitions()
	{
		string str;
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			str = " Elev.";
		}
		else
		{
			str = AppConstants.WordSpacing() + Localizer2.GetLocalizedString("459");
		}
		// Array order is fixed: 0 Name, 1 MinElev, 2 MaxElev, 3 Depth, 4 Area, 5 Volume. Callers
		// address fields by these indexes.
		StorageGenerator.fieldDefinitions = new FieldCatalog.FieldDefinition[]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4733") + str, "MinElev"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4732") + str, "MaxElev"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("458"), "Depth"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1827"), "Area"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1828"), "Volume")
		};
		foreach (FieldCatalog.FieldDefinition field in StorageGenerator.fieldDefinitions)
		{
			// Keeps the bare caption so that units added later by SetUnits can be told apart from
			// it.
			field.DefaultCaption = field.Caption;
		}
	}

	/// <summary>
	/// Accepts only polygon layers. It returns false when the user declines adding the missing
	/// fields, in which case storageLayer stays unchanged.
	/// </summary>
	internal bool TrySetStorageLayer(TGIS_LayerVector layer)
	{
		if (layer == null)
		{
			return false;
		}
		if (layer.DefaultShapeType != TGIS_ShapeType.Polygon)
		{
			return false;
		}
		if (!VectorLayerExtensions.AddMissingFieldsWithPrompt(layer, StorageGenerator.GetFieldDefinitions()))
		{
			return false;
		}
		this.storageLayer = layer;
		return true;
	}

	/// <summary>
	/// True only when every definition's field name is present in the layer.
	/// </summary>
	internal static bool HasRequiredFields(TGIS_LayerVector layer)
	{
		if (layer == null)
		{
			return false;
		}
		Dictionary<string, int> fieldIndexMap = VectorLayerExtensions.GetFieldIndexMap(layer);
		for (int i = 0; i < StorageGenerator.GetFieldDefinitions().Length; i++)
		{
			if (!fieldIndexMap.ContainsKey(StorageGenerator.GetFieldDefinitions()[i].FieldName))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Indexes 1 to 3 get the length unit, 4 gets its square and 5 gets its cube.
	/// </summary>
	internal static void UpdateFieldCaptions()
	{
		string unitSystemUserLabel = FormStorageCreator.GetCurrentUnitLabel();
		string format = " ({0})";
		StorageGenerator.GetFieldDefinitions()[2].SetUnits(string.Format(format, unitSystemUserLabel));
		StorageGenerator.GetFieldDefinitions()[1].SetUnits(string.Format(format, unitSystemUserLabel));
		StorageGenerator.GetFieldDefinitions()[3].SetUnits(string.Format(format, unitSystemUserLabel));
		StorageGenerator.GetFieldDefinitions()[4].SetUnits(string.Format(format, unitSystemUserLabel + Resources.strSuper2));
		StorageGenerator.GetFieldDefinitions()[5].SetUnits(string.Format(format, unitSystemUserLabel + Resources.strSuper3));
	}

	/// <summary>
	/// factor converts grid units to output units: lengths are multiplied by it, areas by its
	/// square and volumes by its cube. A missing DEM layer ends the run silently.
	/// </summary>
	internal void GenerateStorages(double factor)
	{
		this.unitFactor = factor;
		this.formMain = AppContext.MainForm;
		TGIS_LayerPixel demLayer;
		if (!this.formMain.Layers().TryGetPixelLayer(this.storageLayerName, out demLayer))
		{
			return;
		}
		this.LoadMaskLayer();
		TGIS_CSCoordinateSystem cs = this.formMain.Viewer.CS;
		TGIS_Extent visibleExtent = this.formMain.Viewer.VisibleExtent;
		List<TGIS_Layer> list = new List<TGIS_Layer>();
		list.Add(this.storageLayer);
		list.Add(this.maskLayer);
		bool flag;
		// flag reports whether the layer coordinate systems were changed, so the viewer can be
		// restored afterwards.
		this.formMain.CheckLayerCoordinateSystems(demLayer, list, out flag);
		try
		{
			this.demGrid = new FloatGrid(demLayer);
			this.BuildMaskGrid();
			RasterStrip strip = new RasterStrip(this.demGrid);
			// Depth is later the amount by which this processed grid exceeds the DEM, so only
			// cells it raises become candidates.
			this.filledGrid = strip.Process(null, false);
			// Old storages are deleted before new ones are added. With a mask, only those related
			// to mask polygons are removed.
			this.ClearExistingStorages();
			this.ComputeDepths();
			// Regions are saved only when at least one is found.
			List<RegionShape> list2 = this.LabelRegions().BuildRegions(Localizer2.GetLocalizedString("10101") + "...");
			if (list2.Count > 0)
			{
				this.AddStorages(list2);
				this.formMain.RefreshViewer();
				this.formMain.SaveAll();
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			// Runs even after an error, so the viewer's coordinate system and visible extent
			// always return to what they were before the run.
			if (flag)
			{
				this.formMain.SetCoordinateSystem(cs);
				this.formMain.Viewer.VisibleExtent = visibleExtent;
			}
		}
	}

	private void ClearExistingStorages()
	{
		if (this.maskGrid == null)
		{
			VectorLayerExtensions.DeleteAllShapes(this.storageLayer);
			return;
		}
		this.DeleteStoragesInMask();
	}

	private void DeleteStoragesInMask()
	{
		TGIS_LayerVector lyr;
		if (!this.formMain.Layers().TryGetVectorLayer(this.cellLayerName, out lyr))
		{
			return;
		}
		List<long> list = AppHelpers.GetAllShapeIds(lyr);
		if (list.Count == 0)
		{
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape maskShape = lyr.GetShape(list[i]).MakeEditable();
			this.DeleteStoragesNear(maskShape);
		}
	}

	private void DeleteStoragesNear(TGIS_Shape maskShape)
	{
		// Deletes every storage shape that FindRelatedShapes reports for the mask polygon under
		// SearchScope.Value0.
		List<long> list = VectorLayerExtensions.FindRelatedShapes(this.storageLayer, maskShape, SearchScope.Value0, null);
		for (int i = 0; i < list.Count; i++)
		{
			this.storageLayer.Delete(list[i]);
		}
	}

	/// <summary>
	/// Field names are resolved once, before the loop. Existing names are gathered so that new
	/// names do not clash with them.
	/// </summary>
	private void AddStorages(List<RegionShape> regions)
	{
		List<TField> list = LayerFieldConfig.GetCachedFields(this.storageLayer);
		string fieldName = StorageGenerator.GetFieldDefinitions()[3].GetAttributeName();
		string fieldName2 = StorageGenerator.GetFieldDefinitions()[1].GetAttributeName();
		string fieldName3 = StorageGenerator.GetFieldDefinitions()[2].GetAttributeName();
		string fieldName4 = StorageGenerator.GetFieldDefinitions()[4].GetAttributeName();
		string fieldName5 = StorageGenerator.GetFieldDefinitions()[5].GetAttributeName();
		this.CollectExistingNames();
		for (int i = 0; i < regions.Count; i++)
		{
			if (regions[i] != null && regions[i].Points != null)
			{
				// Region area: cell area × cell count × factor². Example: 4 cells of 25 square
				// units with factor 1 give 100, which just passes the default minVolume threshold.
				double num = this.demGrid.CellArea() * (double)regions[i].Points.Count * this.unitFactor * this.unitFactor;
				double num2;
				double num3;
				double num4;
				double num5;
				// Area is compared against minVolume, and depth against minDepth. A region must
				// pass both to be added.
				if (num >= this.minVolume && this.ComputeRegionStats(regions[i], out num2, out num3, out num4, out num5))
				{
					if (num2 >= this.minDepth)
					{
						TGIS_Shape tgis_Shape = this.storageLayer.AddShape(regions[i].GetShape());
						if (tgis_Shape != null)
						{
							tgis_Shape.SetField("Name", this.CreateStorageName(tgis_Shape));
							this.formMain.SetShapeAttribute(tgis_Shape, fieldName, num2, false, null, false);
							this.formMain.SetShapeAttribute(tgis_Shape, fieldName2, num3, false, null, false);
							this.formMain.SetShapeAttribute(tgis_Shape, fieldName3, num4, false, null, false);
							this.formMain.SetShapeAttribute(tgis_Shape, fieldName4, num, false, null, false);
							this.formMain.SetShapeAttribute(tgis_Shape, fieldName5, num5, false, null, false);
							ShapeExtensions.ApplyExpressionFields(tgis_Shape, list);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Example: factor 1 and cell area 1, with DEM values 10 and 11 and a processed value of 12 at
	/// the first point. max rises from 11 to 12, volume is 2 + 1 = 3, and depth is 12 − 10 = 2.
	/// This method always returns true.
	/// </summary>
	private bool ComputeRegionStats(RegionShape region, out double depth, out double minElev, out double maxElev, out double volume)
	{
		double num = this.demGrid.CellArea() * this.unitFactor * this.unitFactor * this.unitFactor;
		region.GetMinMax(this.demGrid, out minElev, out maxElev);
		// Only the first point's processed value is used to raise the top.
		double num2 = this.filledGrid.GetValue(region.Points[0].X, region.Points[0].Y);
		if (num2 > maxElev)
		{
			maxElev = num2;
		}
		volume = 0.0;
		for (int i = 0; i < region.Points.Count; i++)
		{
			num2 = this.demGrid.GetValue(region.Points[i].X, region.Points[i].Y);
			if (maxElev > num2)
			{
				volume += (maxElev - num2) * num;
			}
		}
		maxElev *= this.unitFactor;
		minElev *= this.unitFactor;
		depth = maxElev - minElev;
		return true;
	}

	/// <summary>
	/// Case-insensitive, so "sp1" and "SP1" count as the same name. The counter restarts at zero on
	/// each run.
	/// </summary>
	private void CollectExistingNames()
	{
		this.nameCounter = 0;
		if (this.usedNames == null)
		{
			this.usedNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		}
		else
		{
			this.usedNames.Clear();
		}
		List<long> list = AppHelpers.GetAllShapeIds(this.storageLayer);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape tgis_Shape = this.storageLayer.GetShape(list[i]).MakeEditable();
			string text = (tgis_Shape != null) ? ShapeExtensions.GetName(tgis_Shape) : null;
			if (!string.IsNullOrEmpty(text) && !this.usedNames.ContainsKey(text))
			{
				this.usedNames.Add(text, i);
			}
		}
	}

	/// <summary>
	/// Prefers an unused name from a related shape in another layer. Otherwise it tries SP1, SP2
	/// and so on, skipping names already taken. Example: if SP1 exists, the first generated name is
	/// SP2.
	/// </summary>
	private string CreateStorageName(TGIS_Shape storageShape)
	{
		string text;
		if (this.TryGetNodeName(storageShape, out text))
		{
			this.usedNames.Add(text, 0);
			return text;
		}
		string text2 = "SP";
		do
		{
			this.nameCounter++;
			text = text2 + this.nameCounter.ToString();
		}
		while (this.usedNames.ContainsKey(text));
		this.usedNames.Add(text, 0);
		return text;
	}

	/// <summary>
	/// Takes the first shape that FindRelatedShapes returns under SearchScope.Value1. It fails if
	/// that shape's name is empty or already used.
	/// </summary>
	private bool TryGetNodeName(TGIS_Shape shape, out string name)
	{
		name = null;
		TGIS_LayerVector tgis_LayerVector = this.formMain.Viewer.Get(AppConstants.ObjectTypeNames[4]) as TGIS_LayerVector;
		if (tgis_LayerVector != null)
		{
			List<long> list = VectorLayerExtensions.FindRelatedShapes(tgis_LayerVector, shape, SearchScope.Value1, null);
			if (list.Count > 0)
			{
				shape = tgis_LayerVector.GetShape(list[0]);
				shape = shape.MakeEditable();
				name = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
				if (!string.IsNullOrEmpty(name) && !this.usedNames.ContainsKey(name))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Region IDs start at 1, and -99999 marks cells with no region. A region can start only where
	/// depth exceeds minDepth in grid units. Example: minDepth 6 with factor 2 gives a seed
	/// threshold of 3.
	/// </summary>
	private FloatGrid LabelRegions()
	{
		FloatGrid regionGrid = new FloatGrid(this.demGrid, -99999f);
		int num = this.demGrid.Columns();
		int num2 = this.demGrid.Rows();
		double num3 = this.minDepth / this.unitFactor;
		this.regionCount = 1;
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j < num2; j++)
			{
				// Skips cells already labelled, so each connected area is filled once and gets one
				// ID.
				if (!this.depthGrid.IsNoData(i, j) && !(regionGrid.GetValue(i, j) > 0f) && this.depthGrid.GetValue(i, j) > num3)
				{
					this.FloodFill(regionGrid, i, j, this.regionCount);
					this.regionCount++;
				}
			}
		}
		return regionGrid;
	}

	/// <summary>
	/// Uses an explicit stack rather than recursion, so large regions cannot overflow the call
	/// stack. Once seeded, a region grows through any 8-neighbour with positive depth, even below
	/// the seed threshold.
	/// </summary>
	private void FloodFill(FloatGrid regionGrid, int column, int row, int regionId)
	{
		Point point = new Point(column, row);
		Stack<Point> stack = new Stack<Point>();
		stack.Push(point);
		while (stack.Count > 0)
		{
			point = stack.Pop();
			regionGrid.SetValue(point.X, point.Y, (float)regionId);
			for (int i = 1; i <= 8; i++)
			{
				int num = point.X + RasterStrip.DeltaX[i];
				int num2 = point.Y + RasterStrip.DeltaY[i];
				// Checks happen when a cell is pushed, so a cell can be pushed twice before it is
				// labelled. Labelling it again with the same ID is harmless.
				if (this.depthGrid.IsInside(num, num2) && !this.depthGrid.IsNoData(num, num2) && !(regionGrid.GetValue(num, num2) > 0f) && this.depthGrid.GetValue(num, num2) > 0f)
				{
					stack.Push(new Point(num, num2));
				}
			}
		}
	}

	/// <summary>
	/// Cells stay at -99999 unless the processed value exceeds the DEM there. Cells the mask grid
	/// reports as no-data are skipped.
	/// </summary>
	private void ComputeDepths()
	{
		this.depthGrid = new FloatGrid(this.demGrid, -99999f);
		int num = this.demGrid.Columns();
		int num2 = this.demGrid.Rows();
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j < num2; j++)
			{
				if (!this.demGrid.IsNoData(i, j) && (this.maskGrid == null || !this.maskGrid.IsNoData(i, j)))
				{
					float num3 = this.filledGrid.GetValue(i, j) - this.demGrid.GetValue(i, j);
					if (num3 > 0f)
					{
						this.depthGrid.SetValue(i, j, num3);
					}
				}
			}
		}
	}

	/// <summary>
	/// A layer named cellLayerName that is not a polygon layer is ignored, which leaves maskLayer
	/// as it was.
	/// </summary>
	private void LoadMaskLayer()
	{
		TGIS_LayerVector tgis_LayerVector;
		if (this.formMain.Layers().TryGetVectorLayer(this.cellLayerName, out tgis_LayerVector))
		{
			if (tgis_LayerVector.DefaultShapeType != TGIS_ShapeType.Polygon)
			{
				return;
			}
			this.maskLayer = tgis_LayerVector;
		}
	}

	/// <summary>
	/// The mask is reset to null on each run, and stays null when there is no mask layer or it has
	/// no shapes. In that case depths are computed everywhere and all old storages are deleted.
	/// </summary>
	private void BuildMaskGrid()
	{
		this.maskGrid = null;
		if (this.maskLayer == null)
		{
			return;
		}
		List<long> list = AppHelpers.GetAllShapeIds(this.maskLayer);
		if (list.Count == 0)
		{
			return;
		}
		// Starts at 0 on the DEM's grid. Each cell inside a mask polygon is then set to 1.
		this.maskGrid = new FloatGrid(this.demGrid, 0f);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape shape = this.maskLayer.GetShape(list[i]);
			TGIS_Shape tgis_Shape = shape.MakeEditable();
			List<SamplePoint> list2 = InverseDistanceSampler.CollectPointsInside(tgis_Shape.AsPolygon(), this.demGrid, false);
			this.MarkMaskCells(list2);
		}
	}

	private void MarkMaskCells(List<SamplePoint> points)
	{
		for (int i = 0; i < points.Count; i++)
		{
			this.maskGrid.SetValue(points[i].index.X, points[i].index.Y, 1f);
		}
	}

	/// <summary>
	/// minDepth is in output units and is compared with region depth. minVolume is compared with
	/// region area.
	/// </summary>
	internal double minDepth = 6.0;

	internal double minVolume = 100.0;

	private static FieldCatalog.FieldDefinition[] fieldDefinitions;

	/// <summary>
	/// Each column constant is one greater than the matching index in the field definitions array.
	/// </summary>
	internal const int NameColumn = 1;

	internal const int MinElevColumn = 2;

	internal const int MaxElevColumn = 3;

	internal const int DepthColumn = 4;

	internal const int AreaColumn = 5;

	internal string storageLayerName;

	internal string cellLayerName;

	internal string extraLayerName;

	private FormMain formMain;

	private TGIS_LayerVector storageLayer;

	private TGIS_LayerVector maskLayer;

	private FloatGrid demGrid;

	private FloatGrid filledGrid;

	private FloatGrid maskGrid;

	private FloatGrid depthGrid;

	private int regionCount;

	private double unitFactor;

	private int nameCounter;

	private Dictionary<string, int> usedNames;
}
