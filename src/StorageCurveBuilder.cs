/*
 * Builds one storage curve (a depth-to-area table) from the raster samples that fall inside a
 * polygon shape, and can write the result back to a matching storage node and into the project's
 * curve list. The caller constructs it with the shape and a LayerIdAssigner, calls LoadCells or
 * LoadPolygonCells to fill the sample list, then CreateCurve, then SaveCurve. CreateCurve runs its
 * steps in a fixed order: elevation range, curve ID resolution (which may update the storage
 * node's fields), curve points, then the comment. The min, max, upper and invert elevation fields
 * are shared state across those steps. BuildCurvePoints can overwrite minElevation, which the
 * comment step then reads.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using TatukGIS.NDK;

[DebuggerDisplay("Name = {Name}")]
internal class StorageCurveBuilder
{
	/// <summary>
	/// The first cell that holds the smallest sample value. ComputeElevationRange sets it, so it
	/// stays null until CreateCurve has run on a non-empty sample list.
	/// </summary>
	internal SamplePoint LowestPoint { get; private set; }

	internal string ShapeKey { get; private set; }

	public StorageCurveBuilder(TGIS_Shape sourceShape, LayerIdAssigner assigner)
	{
		this.shape = sourceShape;
		this.idAssigner = assigner;
		// A null shape leaves the key null. The load methods and CopyGeometryTo then do nothing
		// for this builder.
		this.ShapeKey = (sourceShape != null) ? ShapeExtensions.GetName(sourceShape) : null;
	}

	internal void CopyGeometryTo(TGIS_Shape target)
	{
		if (this.shape != null && target != null)
		{
			target.CopyGeometry(this.shape);
		}
	}

	/// <summary>
	/// Updates the shape's Name field and ShapeKey together, because ResolveByName looks the
	/// storage node up by ShapeKey.
	/// </summary>
	internal void SetName(string name)
	{
		this.shape.SetField("Name", name);
		this.ShapeKey = name;
	}

	internal void LoadPolygonCells(Action onLoaded)
	{
		if (this.shape == null)
		{
			return;
		}
		// Collects the same polygon samples as LoadCells, through a different collector, and then
		// runs the optional callback once the list is set.
		this.cells = InverseDistanceSampler.CollectPointsInside(this.shape.AsPolygon(), this.idAssigner.layerSettings, true);
		if (onLoaded != null)
		{
			onLoaded();
		}
	}

	internal void LoadCells()
	{
		if (this.shape == null)
		{
			return;
		}
		this.cells = InverseDistanceSampler.CollectPointsParallel(this.shape.AsPolygon(), this.idAssigner.layerSettings, true);
	}

	/// <summary>
	/// Does nothing until one of the load methods has produced at least one cell, so SaveCurve
	/// later sees a null curve and skips.
	/// </summary>
	internal void CreateCurve()
	{
		if (this.cells == null || this.cells.Count == 0)
		{
			return;
		}
		this.ComputeElevationRange();
		// The invert defaults to the lowest sample. Without snapping, the snap branch in
		// BuildCurvePoints therefore never adds a gap.
		this.invertElevation = this.minElevation;
		this.curve = new TCurve(19);
		this.curve.CurveType = FormCurve.CurveKindNames[5];
		this.curve.ID = this.ResolveCurveId();
		this.BuildCurvePoints();
		this.SetCurveComment();
	}

	/// <summary>
	/// With idDigits zero, the shape name itself becomes the curve ID. Otherwise an existing ID is
	/// looked up, or a new one is assigned only when autoRenumber is on. A null result is handled
	/// later by SaveCurve.
	/// </summary>
	private string ResolveCurveId()
	{
		if (this.idAssigner.idDigits == 0)
		{
			this.ResolveByName();
			return this.ShapeKey;
		}
		string text = this.idAssigner.FindExistingId(this.shape);
		if (text == null)
		{
			if (this.idAssigner.autoRenumber)
			{
				text = this.idAssigner.AssignNewId(this);
			}
		}
		else
		{
			TNode node = AppContext.MainForm.GetProject().FindNodeById(text);
			this.UpdateStorageNode(node);
		}
		return text;
	}

	private void ResolveByName()
	{
		if (string.IsNullOrEmpty(this.ShapeKey))
		{
			this.idAssigner.LogMessage(string.Format(Localizer2.GetLocalizedString("1952"), this.shape.Uid));
			return;
		}
		TNode node = AppContext.MainForm.GetProject().FindNodeById(this.ShapeKey);
		this.UpdateStorageNode(node);
	}

	/// <summary>
	/// Accepts only nodes whose ObjType is 7. A missing node may trigger a new ID, but that
	/// returned ID is discarded here.
	/// </summary>
	private void UpdateStorageNode(TNode node)
	{
		if (node == null)
		{
			if (this.idAssigner.autoRenumber)
			{
				this.idAssigner.AssignNewId(this);
			}
			return;
		}
		if (node.ObjType != 7)
		{
			this.idAssigner.LogMessage(string.Format("Look for Storage, but {0} is found (Name={1}).", AppConstants.DisplayLabels()[node.ObjType - 3], node.ID));
			return;
		}
		TGIS_Shape nodeShape = node.GetShape();
		this.ReadInvertElevation(nodeShape);
		// When snapping and the node's invert lies below the lowest sample, the node fields are
		// written with the invert as the minimum. The original minimum is restored afterwards so
		// curve building still starts at the DEM low point.
		double num = this.minElevation;
		if (this.idAssigner.snapToGrid && this.invertElevation < this.minElevation)
		{
			this.minElevation = this.invertElevation;
		}
		this.WriteStorageFields(nodeShape, node.ID);
		this.minElevation = num;
	}

	private void ReadInvertElevation(TGIS_Shape nodeShape)
	{
		if (this.idAssigner.snapToGrid)
		{
			this.invertElevation = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(nodeShape, "InvertElev"));
		}
	}

	/// <summary>
	/// Example: cell values 10, 12 and 15 give min 10 and max 15. With no distance range available,
	/// upper becomes 15. With SearchDistance 2, all three are then multiplied to 20, 30 and 30.
	/// </summary>
	private void ComputeElevationRange()
	{
		if (this.cells == null || this.cells.Count == 0)
		{
			return;
		}
		int index = 0;
		this.minElevation = (this.maxElevation = (double)this.cells[0].value);
		for (int i = 1; i < this.cells.Count; i++)
		{
			if ((double)this.cells[i].value < this.minElevation)
			{
				this.minElevation = (double)this.cells[i].value;
				index = i;
			}
			if ((double)this.cells[i].value > this.maxElevation)
			{
				this.maxElevation = (double)this.cells[i].value;
			}
		}
		this.LowestPoint = this.cells[index];
		double num2;
		// When a range exists, upper always comes from it. Max takes the upper value only when the
		// assigner holds a single shape, and otherwise takes the second returned value.
		if (this.idAssigner.TryGetDistanceRange(this.shape, out this.upperElevation, out num2))
		{
			if (this.idAssigner.shapeCount == 1)
			{
				this.maxElevation = this.upperElevation;
			}
			else
			{
				this.maxElevation = num2;
			}
		}
		else
		{
			this.upperElevation = this.maxElevation;
		}
		this.maxElevation *= this.idAssigner.SearchDistance;
		this.minElevation *= this.idAssigner.SearchDistance;
		this.upperElevation *= this.idAssigner.SearchDistance;
	}

	/// <summary>
	/// Prefers the field-based comment. If any needed field is blank, it falls back to the minimum
	/// DEM elevation plus a unit label, picked by the project's unit system when the SWMM engine is
	/// active.
	/// </summary>
	private void SetCurveComment()
	{
		string text = this.BuildFieldComment();
		if (string.IsNullOrEmpty(text))
		{
			string text2 = this.idAssigner.CoordinateSystemCode;
			FormMain formMain = AppContext.MainForm;
			if (formMain.IsSwmmEngine() && formMain.GetProject() != null)
			{
				if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
				{
					text2 = AppConstants.ApplyLabel;
				}
				else
				{
					text2 = AppConstants.CancelLabel;
				}
			}
			text = string.Format("From Storage Creator, minimum DEM elevation = {0} {1}", Math.Round(this.minElevation, 3), text2);
		}
		this.curve.Comment = text;
	}

	/// <summary>
	/// Walks StorageGenerator's field list: index 1 is min, 2 is max plus lengthFactor, 3 is their
	/// difference, and the rest are read from the shape. Example: min 100, max 102 and lengthFactor
	/// 0.5 give 100, 102.5 and 2.5.
	/// </summary>
	private string BuildFieldComment()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		double num = this.maxElevation + this.idAssigner.lengthFactor;
		for (int i = 0; i < StorageGenerator.GetFieldDefinitions().Length; i++)
		{
			FieldCatalog.FieldDefinition field = StorageGenerator.GetFieldDefinitions()[i];
			string text;
			if (i == 1)
			{
				text = Math.Round(this.minElevation, 3).ToString();
			}
			else if (i == 2)
			{
				text = Math.Round(num, 3).ToString();
			}
			else if (i == 3)
			{
				text = Math.Round(num - this.minElevation, 3).ToString();
			}
			else
			{
				text = AppHelpers.GetShapeFieldString(this.shape, field.FieldName);
			}
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			// Index 4 is read and checked for a blank value before this break, so a blank fifth
			// field still makes the whole result null. Only indexes 0 to 3 are written into the
			// text.
			if (i > 3)
			{
				break;
			}
			text = string.Format("{0} = {1}", field.Caption, text);
			if (stringBuilder.Length == 0)
			{
				text = "From Storage Creator, " + text;
			}
			else
			{
				text = "; " + text;
			}
			stringBuilder.Append(text);
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// X is depth above the minimum and Y is area, stepping by scaleX up to max plus lengthFactor.
	/// Example: min 100, max 102, lengthFactor 0.5, step 1 and upper 102 give depths 0, 1 and 2,
	/// and then 2.5 from the final AddCurvePoint.
	/// </summary>
	private void BuildCurvePoints()
	{
		double num = this.idAssigner.scaleX;
		double num2 = this.maxElevation + this.idAssigner.lengthFactor;
		double num3 = this.minElevation;
		double num4 = 0.0;
		// When the invert sits below the DEM low point, the curve starts with two points at area
		// scaleY covering that gap. After the gap, depths are measured from the invert.
		if (this.idAssigner.snapToGrid && Math.Round(this.minElevation - this.invertElevation, 3) > 0.0)
		{
			this.curve.Xdata.Add(0.0);
			this.curve.Ydata.Add(this.idAssigner.scaleY);
			num4 = Math.Round(this.minElevation - this.invertElevation, 3);
			if (num4 > 0.0)
			{
				this.curve.Xdata.Add(num4);
				this.curve.Ydata.Add(this.idAssigner.scaleY);
			}
			num4 += num;
			num3 += num;
			// This change is permanent, so AddCurvePoint and SetCurveComment use the invert as the
			// minimum from here on.
			this.minElevation = this.invertElevation;
		}
		while (num3 < num2)
		{
			// Once stepping passes the upper elevation, one closing point is placed exactly at
			// upper and the loop stops.
			if (num3 > this.upperElevation)
			{
				this.AddCurvePoint(this.upperElevation);
				break;
			}
			double num5 = this.AreaAtElevation(num3);
			this.curve.Ydata.Add(Math.Round(num5, 3));
			this.curve.Xdata.Add(Math.Round(num4, 3));
			num4 += num;
			num3 += num;
		}
		if (num2 > this.minElevation)
		{
			this.AddCurvePoint(num2);
		}
	}

	/// <summary>
	/// Adds a point only when its depth exceeds the last X already stored, which keeps depths
	/// strictly increasing. At least one point must already exist.
	/// </summary>
	private void AddCurvePoint(double elevation)
	{
		double num = Math.Round(elevation - this.minElevation, 3);
		if (num > this.curve.Xdata[this.curve.Xdata.Count - 1])
		{
			double num2 = this.AreaAtElevation(elevation);
			this.curve.Ydata.Add(Math.Round(num2, 3));
			this.curve.Xdata.Add(num);
		}
	}

	/// <summary>
	/// Converts the elevation back to sample units and counts the cells at or below it. Example: 3
	/// cells, MaxDistance 4 and SearchDistance 2 give 4 × 3 × 2 × 2 = 48.
	/// </summary>
	private double AreaAtElevation(double elevation)
	{
		int num = 0;
		elevation /= this.idAssigner.SearchDistance;
		for (int i = 0; i < this.cells.Count; i++)
		{
			if ((double)this.cells[i].value <= elevation)
			{
				num++;
			}
		}
		return this.idAssigner.MaxDistance * (double)num * this.idAssigner.SearchDistance * this.idAssigner.SearchDistance;
	}

	/// <summary>
	/// Sets the storage curve kind, the curve ID and the invert on the node. Then it sets either
	/// Depth, clamped at zero, or RimElev, depending on ShowNotes. Only that last write passes the
	/// cached layer fields.
	/// </summary>
	internal void WriteStorageFields(TGIS_Shape nodeShape, string curveId)
	{
		if (nodeShape == null)
		{
			return;
		}
		List<TField> list = LayerFieldConfig.GetCachedFields(nodeShape.Layer);
		FormMain formMain = AppContext.MainForm;
		FieldCatalog.FieldDefinition field = FieldCatalog.GetStandardFields()[14];
		formMain.SetShapeAttribute(nodeShape, field.GetAttributeName(), FieldCatalog.StorageCurveTypes[1], false, null, false);
		field = FieldCatalog.GetStandardFields()[18];
		formMain.SetShapeAttribute(nodeShape, field.GetAttributeName(), curveId, false, null, false);
		formMain.SetShapeAttribute(nodeShape, "InvertElev", this.minElevation, false, null, false);
		if (formMain.ShowNotes)
		{
			formMain.SetShapeAttribute(nodeShape, "Depth", Math.Max(0.0, this.maxElevation - this.minElevation), true, list, false);
			return;
		}
		formMain.SetShapeAttribute(nodeShape, "RimElev", this.maxElevation, true, list, false);
	}

	/// <summary>
	/// skipAll and replaceAll are passed by reference so that a "to all" answer carries over to
	/// later builders in the same batch.
	/// </summary>
	internal void SaveCurve(ref bool skipAll, ref bool replaceAll)
	{
		if (this.curve == null)
		{
			return;
		}
		TProject tproject = AppContext.MainForm.GetProject();
		if (string.IsNullOrEmpty(this.curve.ID))
		{
			if (!this.idAssigner.autoRenumber)
			{
				return;
			}
			this.curve.ID = tproject.GenerateCurveId(19);
		}
		// An ID that exists but is not in list 19 belongs to another object. It is only logged,
		// never replaced.
		if (tproject.CurveExists(this.curve.ID))
		{
			if (!tproject.Lists[19].ContainsKey(this.curve.ID))
			{
				this.idAssigner.LogMessage(this.curve.ID + AppConstants.ColonSeparator() + FormCurve.DuplicateNameMessage());
				return;
			}
			if (skipAll)
			{
				return;
			}
			// "No" skips this curve only. "No to all" skips it and every later one. "Yes to all"
			// replaces this one and stops further prompts.
			if (!replaceAll)
			{
				string text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("3040")) + " '" + this.curve.ID + "'";
				PCSWMM.Utility.DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5217"), text), MessageButtons.YesNoYesToAllNoToAll, System.Windows.Forms.MessageBoxIcon.Question);
				if (dlgResult == PCSWMM.Utility.DlgResult.No)
				{
					return;
				}
				if (dlgResult == PCSWMM.Utility.DlgResult.No2All)
				{
					skipAll = true;
					return;
				}
				if (dlgResult == PCSWMM.Utility.DlgResult.Yes2All)
				{
					replaceAll = true;
				}
			}
			// The old entry is removed before adding, because the list does not accept a key that
			// is already present.
			tproject.Lists[19].Remove(this.curve.ID);
		}
		tproject.Lists[19].Add(this.curve.ID, this.curve);
		tproject.MarkModified(false);
	}

	private TGIS_Shape shape;

	private LayerIdAssigner idAssigner;

	private double minElevation;

	private double maxElevation;

	/// <summary>
	/// The ceiling that ends curve stepping. It comes from the assigner's distance range, or equals
	/// the sample maximum when no range exists.
	/// </summary>
	private double upperElevation;

	private double invertElevation;

	private List<SamplePoint> cells;

	private TCurve curve;
}
