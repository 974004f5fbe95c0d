/*
 * Splits the selected shapes of a vector layer along a cutting arc, adds the resulting pieces back
 * to the layer and removes each original it replaced. Run checks the inputs, and SplitShapes walks
 * the shape ids and hands the pieces either to AddSplitParts, for model or managed layers that
 * need unique names, areas and registration, or to CopyFieldValues, which fills plain layers'
 * attributes. SetAnchor must be called before Run for its two modes to take effect, since
 * CopyFieldValues reads them. GetNamePrefix and GetUniqueName build names such as "S1_2" by
 * counting upward until an id is free.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

internal class ArcSplitTask
{
	private TGIS_LayerVector layer;

	private List<long> shapeIds;

	private TGIS_ShapeArc splitArc;

	/// <summary>
	/// Chosen through SetAnchor: 0 copies numeric fields, 1 scales them by area or length, and any
	/// other value writes "0".
	/// </summary>
	private int numericMode;

	/// <summary>
	/// Chosen through SetAnchor: 0 copies non-numeric fields, and any other value clears them to an
	/// empty string.
	/// </summary>
	private int textMode;

	private FormMain formMain;

	internal ArcSplitTask(TGIS_LayerVector layer, List<long> shapeIds, TGIS_ShapeArc splitArc)
	{
		this.layer = layer;
		this.shapeIds = shapeIds;
		this.splitArc = splitArc;
		this.formMain = AppContext.MainForm;
	}

	/// <summary>
	/// The point only carries the two modes: X sets the numeric-field mode and Y the text-field
	/// mode.
	/// </summary>
	internal void SetAnchor(Point anchor)
	{
		this.numericMode = anchor.X;
		this.textMode = anchor.Y;
	}

	internal void Run()
	{
		// Only polygon layers reach SplitShapes; an arc layer passes this check but the method
		// then returns without acting.
		if (this.layer != null && this.shapeIds != null && this.splitArc != null && (this.layer.DefaultShapeType == TGIS_ShapeType.Polygon || this.layer.DefaultShapeType == TGIS_ShapeType.Arc))
		{
			if (this.layer.DefaultShapeType != TGIS_ShapeType.Arc)
			{
				this.SplitShapes();
				return;
			}
		}
		else
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1347"), MessageBoxIcon.Hand);
		}
	}

	private void SplitShapes()
	{
		string text = "";
		// Case-insensitive, so two field names differing only in case map to one entry, and the
		// first one found wins.
		Dictionary<string, TGIS_FieldType> fieldTypes = new Dictionary<string, TGIS_FieldType>(StringComparer.InvariantCultureIgnoreCase);
		bool isManagedLayer = this.formMain.GetRunoffSettings().IsSubcatchmentLayer(this.layer);
		TGIS_Topology topology = new TGIS_Topology();
		List<TField> fields = LayerFieldConfig.GetCachedFields(this.layer);
		// Saved here and restored in the finally block, so the map view does not move, even when
		// an error or the early return ends the split.
		TGIS_Extent visibleExtent = this.formMain.tgis_ViewerWnd_0.VisibleExtent;
		ViewerLock viewerLock = new ViewerLock(this.layer.Viewer.Ref);
		try
		{
			for (int i = 0; i < this.layer.Fields.Count; i++)
			{
				TGIS_FieldInfo fieldInfo = this.layer.FieldInfo(i);
				if (!fieldInfo.Deleted && !fieldTypes.ContainsKey(fieldInfo.Name))
				{
					fieldTypes.Add(fieldInfo.Name, fieldInfo.FieldType);
				}
			}
			bool isExcluded = AppHelpers.IsExcludedLayer(this.layer);
			bool isModelLayer = isExcluded && this.formMain.IsSwmmEngine();
			int layerIndex = this.formMain.GetLayerNameIndex(this.layer.Name);
			bool useModelNaming = false;
			// On a model layer under the SWMM engine, only layer index 0 is split; any other index
			// returns at once.
			if (this.formMain.GetProject() != null && this.formMain.IsSwmmEngine() && isModelLayer)
			{
				if (layerIndex != 0)
				{
					return;
				}
				useModelNaming = true;
			}
			for (int j = 0; j < this.shapeIds.Count; j++)
			{
				TGIS_Shape shape = this.layer.GetShape(this.shapeIds[j]);
				if (shape != null)
				{
					shape = shape.MakeEditable();
					shape.Lock(TGIS_Lock.Extent);
					// The extent is locked only around the split and unlocked right after, before
					// the pieces are added or the original is removed.
					ArrayList parts = (ArrayList)topology.SplitByArc(shape, this.splitArc, true);
					shape.Unlock();
					// A null result or a single piece leaves the shape untouched; any other count
					// replaces the original with the pieces.
					if (parts != null && parts.Count != 1)
					{
						if (useModelNaming || isManagedLayer)
						{
							this.AddSplitParts(shape, parts, isManagedLayer);
						}
						else
						{
							for (int k = 0; k < parts.Count; k++)
							{
								TGIS_Shape part = (TGIS_Shape)parts[k];
								part = this.layer.AddShape(part);
								part = part.MakeEditable();
								this.CopyFieldValues(fieldTypes, part, shape);
								ShapeExtensions.ApplyExpressionFields(part, fields);
								ShapeExtensions.Select(part);
								parts[k] = part;
							}
							text = null;
						}
						// The original is removed through whichever owner registered it: the model
						// object for model layers, the runoff settings for managed layers, or the
						// layer itself.
						if (isModelLayer)
						{
							if (shape != null)
							{
								ShapeExtensions.GetName(shape);
							}
							this.formMain.gclass27_0.DeleteShape(shape);
						}
						else if (isManagedLayer)
						{
							this.formMain.GetRunoffSettings().DeleteShape(shape);
						}
						else
						{
							this.layer.Delete(shape.Uid);
						}
					}
				}
			}
			this.formMain.RefreshStableView();
			if (!string.IsNullOrEmpty(text))
			{
				this.formMain.WriteLogMessage(text, AppConstants.ProgramVersionText);
			}
			this.formMain.RefreshAttributesAsync();
			this.formMain.RefreshStatusSafe(isModelLayer);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			this.formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
			viewerLock.ReleaseLock();
		}
	}

	/// <summary>
	/// Adds each piece to the layer, copies the source attributes, then overwrites Area, Name, X
	/// and Y before registering the piece with its owner and selecting it.
	/// </summary>
	private void AddSplitParts(TGIS_Shape sourceShape, ArrayList parts, bool isManagedLayer)
	{
		string areaText = AppHelpers.GetShapeFieldString(sourceShape, "Area");
		double sourceArea = AppHelpers.ParseDoubleOrZero(areaText);
		string baseName;
		if (sourceShape != null)
		{
			baseName = ShapeExtensions.GetName(sourceShape);
		}
		else
		{
			baseName = null;
		}
		for (int i = 0; i < parts.Count; i++)
		{
			TGIS_Shape part = (TGIS_Shape)parts[i];
			part = this.layer.AddShape(part);
			part = part.MakeEditable();
			VectorLayerExtensions.CopyShapeAttributes(this.layer, sourceShape, part);
			double area;
			if (this.formMain.GetSettingsFlag())
			{
				area = AppHelpers.ParseDoubleOrZero(ShapeMeasures.FormatArea(part));
			}
			else
			{
				// Shares the source's stored area by geometric share: a stored area of 10 and a
				// piece with 300 of the source's 1200 map units gives 2.5.
				area = sourceArea * part.Area() / sourceShape.Area();
			}
			this.formMain.SetShapeAttribute(part, "Area", area, true, null, false);
			if (isManagedLayer)
			{
				// Names are generated per piece from the source name, so a source "S1_4" yields
				// pieces "S1_1", "S1_2" and so on, skipping ids already in use.
				areaText = this.GetUniqueManagedName(baseName);
			}
			else
			{
				areaText = ArcSplitTask.GetUniqueName(this.formMain.GetProject(), baseName, 3);
			}
			this.formMain.SetShapeAttribute(part, "Name", areaText, false, null, false);
			this.formMain.SetShapeAttribute(part, "X", part.Centroid().X, false, null, false);
			this.formMain.SetShapeAttribute(part, "Y", part.Centroid().Y, false, null, false);
			if (this.formMain.MapPanel.method_13())
			{
				this.formMain.AssignOutlet(part, null);
			}
			if (isManagedLayer)
			{
				this.formMain.GetRunoffSettings().AddShape(part, false, null);
			}
			else
			{
				this.formMain.gclass27_0.method_13(part, false, null, null);
			}
			ShapeExtensions.Select(part);
		}
	}

	/// <summary>
	/// Same counting as GetUniqueName, but checks the runoff settings' ids instead of the
	/// project's.
	/// </summary>
	private string GetUniqueManagedName(string name)
	{
		string prefix = ArcSplitTask.GetNamePrefix(name);
		int suffix = 1;
		while (this.formMain.GetRunoffSettings().IdExists(prefix + suffix.ToString()))
		{
			suffix++;
		}
		return prefix + suffix.ToString();
	}

	internal void CopyFieldValues(Dictionary<string, TGIS_FieldType> fieldTypes, TGIS_Shape targetShape, TGIS_Shape sourceShape)
	{
		TGIS_LayerVector lay = targetShape.Layer;
		foreach (KeyValuePair<string, TGIS_FieldType> keyValuePair in fieldTypes)
		{
			// Number and Float fields follow the numeric mode; every other field type follows the
			// text mode.
			if (keyValuePair.Value == TGIS_FieldType.Number || keyValuePair.Value == TGIS_FieldType.Float)
			{
				if (this.numericMode == 0)
				{
					string text = AppHelpers.GetShapeFieldString(sourceShape, keyValuePair.Key);
					this.formMain.SetShapeAttribute(targetShape, keyValuePair.Key, text, false, null, false);
					continue;
				}
				if (this.numericMode == 1)
				{
					if (lay.DefaultShapeType == TGIS_ShapeType.Polygon)
					{
						string text = AppHelpers.GetShapeFieldString(sourceShape, keyValuePair.Key);
						double scaledByArea = AppHelpers.ParseDoubleOrZero(text);
						// Gives each piece the source value times its share of the source's
						// geometric area, for example 50 over a piece holding a quarter of the
						// area becomes 12.5.
						scaledByArea = scaledByArea * targetShape.Area() / sourceShape.Area();
						this.formMain.SetShapeAttribute(targetShape, keyValuePair.Key, scaledByArea, false, null, false);
						continue;
					}
					// Layers that are neither polygon nor arc get "0" for numeric fields in mode
					// 1.
					if (lay.DefaultShapeType != TGIS_ShapeType.Arc)
					{
						this.formMain.SetShapeAttribute(targetShape, keyValuePair.Key, "0", false, null, false);
						continue;
					}
					string text2 = AppHelpers.GetShapeFieldString(sourceShape, keyValuePair.Key);
					double scaledByLength = AppHelpers.ParseDoubleOrZero(text2);
					scaledByLength = scaledByLength * targetShape.Length() / sourceShape.Length();
					this.formMain.SetShapeAttribute(targetShape, keyValuePair.Key, scaledByLength, false, null, false);
					continue;
				}
				else
				{
					this.formMain.SetShapeAttribute(targetShape, keyValuePair.Key, "0", false, null, false);
				}
			}
			else
			{
				if (this.textMode == 0)
				{
					string text = AppHelpers.GetShapeFieldString(sourceShape, keyValuePair.Key);
					this.formMain.SetShapeAttribute(targetShape, keyValuePair.Key, text, false, null, false);
					continue;
				}
				this.formMain.SetShapeAttribute(targetShape, keyValuePair.Key, "", false, null, false);
			}
		}
	}

	/// <summary>
	/// Counts up from 1 after the prefix and returns the first free name; for SWMM with kind 3 a
	/// name is taken if it is a used subcatchment id or already on the map.
	/// </summary>
	public static string GetUniqueName(TBaseProject project, string name, int kind)
	{
		string prefix = ArcSplitTask.GetNamePrefix(name);
		int suffix = 1;
		if (AppContext.MainForm.IsSwmmEngine() && kind == 3)
		{
			while (project.IsSubcatchIdUsed(prefix + suffix.ToString()) || project.IsIdOnMap(prefix + suffix.ToString()))
			{
				suffix++;
			}
		}
		else
		{
			while (project.IsIdTaken(prefix + suffix.ToString()))
			{
				suffix++;
			}
		}
		return prefix + suffix.ToString();
	}

	/// <summary>
	/// Drops a trailing underscore-and-digits group and appends one underscore: "S1_4" and "S1"
	/// both become "S1_", while "_5", whose underscore is at index 0, becomes "_5_". A null name
	/// throws.
	/// </summary>
	private static string GetNamePrefix(string name)
	{
		int underscore = name.LastIndexOf('_');
		if (underscore > 0)
		{
			bool allDigits = true;
			// A name ending in an underscore with nothing after it counts as all digits, so "A_"
			// becomes "A_" again.
			for (int i = underscore + 1; i < name.Length; i++)
			{
				if (!char.IsNumber(name[i]))
				{
					allDigits = false;
				}
			}
			if (allDigits)
			{
				name = name.Substring(0, underscore);
			}
		}
		return name + "_";
	}
}
