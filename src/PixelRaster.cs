/*
 * Wraps a TatukGIS pixel layer as a grid of float cells that are read and written through a pixel
 * lock. Reload caches the lock bounds as Width, Height and the edge indices, then releases the
 * lock, so cell access needs AcquireLock before it and ReleaseLock after it. ClassifyAgainstVector
 * builds a PhaseKind per cell from vector shapes in parallel while reporting progress to the main
 * form. ApplyWithThreshold runs a raster operation on a copy masked by such a map, then restores
 * the cells the mask removed. ValidateMatch checks that two rasters share size, coordinate system
 * and extent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class PixelRaster
{
	/// <summary>
	/// lockMode goes to LockPixels unchanged, and Reload runs here, so the size fields are set
	/// before the constructor returns.
	/// </summary>
	internal PixelRaster(TGIS_LayerPixel layer, bool writeable, int lockMode = 0)
	{
		if (layer == null)
		{
			throw new NullReferenceException("Cannot construct TRaster from null layer");
		}
		this.Layer = layer;
		this.Writeable = writeable;
		this.pixelLockMode = lockMode;
		this.Reload();
	}

	/// <summary>
	/// Opens the file as a layer named after the file without its extension; a layer that is not a
	/// pixel layer raises the exception. Writeable keeps its default of false, so locks taken here
	/// are not writable.
	/// </summary>
	internal PixelRaster(string fileName)
	{
		TGIS_LayerPixel tgis_LayerPixel = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(fileName), fileName) as TGIS_LayerPixel;
		if (tgis_LayerPixel == null)
		{
			throw new NullReferenceException("Cannot construct TRaster from non-pixel layer");
		}
		this.Layer = tgis_LayerPixel;
		this.pixelLockMode = 0;
		this.Reload();
	}

	internal void Reload()
	{
		this.Layer.Recalculate();
		this.AcquireLock();
		// Bounds are inclusive cell indices, hence the +1: Left 0 and Right 99 give a Width of
		// 100. The loops elsewhere also run to Right and Bottom inclusive.
		this.Width = this.pixelLock.Bounds.Width + 1;
		this.Height = this.pixelLock.Bounds.Height + 1;
		this.Left = this.pixelLock.Bounds.Left;
		this.Right = this.pixelLock.Bounds.Right;
		this.Top = this.pixelLock.Bounds.Top;
		this.Bottom = this.pixelLock.Bounds.Bottom;
		// A lock already held before Reload is reused by AcquireLock and then released here, so
		// calling Reload ends any open lock.
		this.ReleaseLock();
	}

	internal void AcquireLock()
	{
		// Does nothing when a lock is already held, so nested calls share one lock and a single
		// ReleaseLock ends it.
		if (this.pixelLock == null)
		{
			// The lock covers the whole layer extent in the layer's own coordinate system.
			this.pixelLock = this.Layer.LockPixels(this.Extent, this.CS, this.pixelLockMode, this.Writeable);
		}
	}

	internal void ReleaseLock()
	{
		// Does nothing when no lock is held, so it may be called more than once.
		if (this.pixelLock == null)
		{
			return;
		}
		this.Layer.UnlockPixels(ref this.pixelLock);
		this.pixelLock = null;
	}

	public override bool Equals(object prop)
	{
		return base.Equals(prop);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public override string ToString()
	{
		return string.Format("{0} ({1}x{2}) [{3} - {4}]", new object[]
		{
			this.Name,
			this.Width,
			this.Height,
			this.Layer.MinHeight,
			this.Layer.MaxHeight
		});
	}

	internal void SaveLayer(bool writeStyle)
	{
		// Save errors are passed on to the caller, and the style file is then not written.
		try
		{
			((TGIS_Layer)this.Layer).SaveAll();
		}
		catch
		{
			throw;
		}
		if (writeStyle)
		{
			// The style sets altitude zones from an elevation ramp over the layer's current
			// minimum and maximum height, with 108 passed as given. It is written next to the data
			// as the layer path plus ".ini".
			LayerWizard.FillAltitudeZones(this.Layer.Params, ColorRamp2.CreateElevationRamp(), 108, this.Layer.MinHeight, this.Layer.MaxHeight);
			string text = ((TGIS_Layer)this.Layer).Path + ".ini";
			ProjectFile.WriteLayerPropertiesFile(this.Layer, text);
		}
	}

	/// <summary>
	/// Checks width, height, coordinate system, then extent, and stops at the first mismatch. The
	/// message fills localized template 10166 with both names and the lower-cased localized text
	/// for the failing property. Returns true only when everything matches, with message left null.
	/// </summary>
	internal bool ValidateMatch(PixelRaster other, out string message)
	{
		message = null;
		string text = Localizer2.GetLocalizedString("10166");
		if (this.Width != other.Width)
		{
			message = string.Format(text, this.Name, other.Name, Localizer2.GetLocalizedString("1159").ToLower());
		}
		else if (this.Height != other.Height)
		{
			message = string.Format(text, this.Name, other.Name, Localizer2.GetLocalizedString("3103").ToLower());
		}
		else if (this.CS != other.CS)
		{
			message = string.Format(text, this.Name, other.Name, Localizer2.GetLocalizedString("488").ToLower());
		}
		else
		{
			// Each extent coordinate may differ by up to 0.001 and still count as a match.
			if (PixelRaster.IsDifferent(this.Extent.XMin, other.Extent.XMin) || PixelRaster.IsDifferent(this.Extent.YMin, other.Extent.YMin) || PixelRaster.IsDifferent(this.Extent.XMax, other.Extent.XMax) || PixelRaster.IsDifferent(this.Extent.YMax, other.Extent.YMax))
			{
				message = string.Format(text, this.Name, other.Name, Localizer2.GetLocalizedString("84").ToLower());
				return false;
			}
			return true;
		}
		return false;
	}

	internal PhaseKind[,] ClassifyAgainstVector(TGIS_LayerVector vectorLayer, bool selectedOnly, double bufferDistance)
	{
		// With no vector layer every cell is Option0 and no progress bar is shown.
		if (vectorLayer == null)
		{
			PhaseKind[,] array = new PhaseKind[this.Width, this.Height];
			for (int i = this.Left; i <= this.Right; i++)
			{
				for (int j = this.Top; j <= this.Bottom; j++)
				{
					array[i, j] = PhaseKind.Option0;
				}
			}
			return array;
		}
		FormMain mainForm = AppContext.MainForm;
		// The bar maximum is Right, and each report passes the running count of finished columns.
		mainForm.SetProgressBar(Localizer2.GetLocalizedString("10076") + "...", this.Right);
		PhaseKind[,] result = this.ClassifyCells(vectorLayer, selectedOnly, bufferDistance, delegate(int progress)
		{
			mainForm.SetRange(progress, 1);
		});
		mainForm.CloseBar();
		return result;
	}

	/// <summary>
	/// First collects the shapes, then classifies each cell centre on a background task that runs
	/// Parallel.For over the columns, while this thread polls a shared counter for progress. Each
	/// column writes only its own slots in phases, so the array is filled without locking.
	/// </summary>
	private PhaseKind[,] ClassifyCells(TGIS_LayerVector vectorLayer, bool selectedOnly, double bufferDistance, Action<int> progressCallback)
	{
		int doneColumns = 0;
		PhaseKind[,] phases = new PhaseKind[this.Width, this.Height];
		// Cell size is the extent span divided by the cell count: an extent 1000 wide with 100
		// columns gives cellWidth 10.
		double cellWidth = Math.Abs(this.Extent.XMax - this.Extent.XMin) / (double)this.Width;
		double cellHeight = Math.Abs(this.Extent.YMax - this.Extent.YMin) / (double)this.Height;
		ParallelOptions parallelOptions = new ParallelOptions
		{
			MaxDegreeOfParallelism = Environment.ProcessorCount
		};
		List<TGIS_ShapePolygon> polygons = new List<TGIS_ShapePolygon>();
		List<TGIS_ShapeArc> arcs = new List<TGIS_ShapeArc>();
		double halfCellWidth = cellWidth / 2.0;
		double halfCellHeight = cellHeight / 2.0;
		using (TGIS_Topology tgis_Topology = new TGIS_Topology())
		{
			foreach (object obj in vectorLayer.Loop())
			{
				TGIS_Shape tgis_Shape = ((TGIS_Shape)obj).MakeEditable();
				if (!selectedOnly || tgis_Shape.IsSelected)
				{
					// Arcs are kept as lines only when bufferDistance is zero. Polygons are
					// buffered by any non-zero distance, including a negative one. Other shapes
					// become buffered polygons only for a positive distance and are dropped
					// otherwise, as are arcs when the distance is negative.
					if (bufferDistance == 0.0)
					{
						TGIS_ShapeArc tgis_ShapeArc = tgis_Shape as TGIS_ShapeArc;
						if (tgis_ShapeArc != null)
						{
							arcs.Add(tgis_ShapeArc);
							continue;
						}
					}
					TGIS_ShapePolygon tgis_ShapePolygon = tgis_Shape as TGIS_ShapePolygon;
					if (tgis_ShapePolygon != null)
					{
						if (bufferDistance != 0.0)
						{
							tgis_Shape = (tgis_ShapePolygon = (TGIS_ShapePolygon)tgis_Topology.MakeBuffer(tgis_ShapePolygon, bufferDistance));
						}
						polygons.Add(tgis_ShapePolygon);
					}
					else if (bufferDistance > 0.0)
					{
						tgis_Shape = (tgis_ShapePolygon = (TGIS_ShapePolygon)tgis_Topology.MakeBuffer(tgis_Shape, bufferDistance));
						polygons.Add(tgis_ShapePolygon);
					}
				}
			}
		}
		// Task.Run keeps Parallel.For off the calling thread so that thread can poll for progress
		// below.
		Task taskWork = Task.Run<ParallelLoopResult>(() => Parallel.For(this.Left, this.Right + 1, parallelOptions, delegate(int column)
		{
			// Example: XMin 0, Left 0, cellWidth 10 gives column 3 a centre x of 35. Rows start
			// half a cell below YMax and step down by cellHeight as j grows.
			double centerX = this.Extent.XMin + (double)(column - this.Left) * cellWidth + cellWidth / 2.0;
			double centerY = this.Extent.YMax - (double)this.Top * cellHeight - cellHeight / 2.0;
			for (int j = this.Top; j <= this.Bottom; j++)
			{
				TGIS_Point point = new TGIS_Point(centerX, centerY);
				phases[column, j] = this.ClassifyPoint(polygons, arcs, point, halfCellWidth, halfCellHeight);
				centerY -= cellHeight;
			}
			// Interlocked keeps the counter exact across worker threads while the polling loop
			// reads it.
			Interlocked.Increment(ref doneColumns);
		}));
		int reportedColumns = 0;
		// Polls every 200 ms to report finished columns until the task ends; a fault is then
		// passed on to the caller.
		do
		{
			// Reports only when the count has grown since the last report.
			if (doneColumns > reportedColumns && progressCallback != null)
			{
				progressCallback(reportedColumns = doneColumns);
			}
			Thread.Sleep(200);
		}
		while (!taskWork.IsCompleted);
		taskWork.Wait();
		return phases;
	}

	private PhaseKind ClassifyPoint(List<TGIS_ShapePolygon> polygons, List<TGIS_ShapeArc> arcs, TGIS_Point point, double halfCellWidth, double halfCellHeight)
	{
		// Polygons take priority. When any polygon exists, arcs are never tested, so a cell is
		// Option1 inside a polygon and Option0 otherwise. A cell can be Option2 only when there
		// are no polygons.
		if (polygons.Count > 0)
		{
			if (this.ContainedByPolygon(polygons, point))
			{
				return PhaseKind.Option1;
			}
		}
		else if (arcs.Count > 0 && this.TouchesArc(arcs, point, halfCellWidth, halfCellHeight))
		{
			return PhaseKind.Option2;
		}
		return PhaseKind.Option0;
	}

	private bool ContainedByPolygon(List<TGIS_ShapePolygon> polygons, TGIS_Point point)
	{
		foreach (TGIS_ShapePolygon tgis_ShapePolygon in polygons)
		{
			if (TGIS_Utils.GisIsPointInsidePolygon(point, tgis_ShapePolygon))
			{
				return true;
			}
		}
		return false;
	}

	private bool TouchesArc(List<TGIS_ShapeArc> arcs, TGIS_Point point, double halfCellWidth, double halfCellHeight)
	{
		// Tests the whole cell box, the centre plus or minus half a cell, so an arc that crosses
		// the cell away from its centre still counts.
		TGIS_Extent tgis_Extent = new TGIS_Extent(point.X - halfCellWidth, point.Y - halfCellHeight, point.X + halfCellWidth, point.Y + halfCellHeight);
		foreach (TGIS_ShapeArc tgis_ShapeArc in arcs)
		{
			if (FloatGrid.ArcIntersectsExtent(tgis_Extent, tgis_ShapeArc))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Builds a new writable layer with this raster's name, coordinate system, extent and size.
	/// Cells classed at or above the threshold copy this raster's value, and all others get the
	/// copy's no-data value. Reading this[i, j] needs this raster locked, which ApplyWithThreshold
	/// does first.
	/// </summary>
	private PixelRaster CreateMaskedCopy(ref PixelRaster.ThresholdContext context)
	{
		TGIS_LayerPixel tgis_LayerPixel = new TGIS_LayerPixel
		{
			Name = this.Name
		};
		tgis_LayerPixel.Build(true, this.CS, this.Extent, this.Width, this.Height);
		PixelRaster copy = new PixelRaster(tgis_LayerPixel, true, 0);
		copy.AcquireLock();
		for (int i = 0; i < copy.Width; i++)
		{
			for (int j = 0; j < copy.Height; j++)
			{
				copy[i, j] = ((context.classes[i, j] >= context.threshold) ? this[i, j] : copy.NoData);
			}
		}
		copy.ReleaseLock();
		return copy;
	}

	/// <summary>
	/// Copies the input value back wherever the filtered target is no-data but this raster has
	/// data, so cells the mask removed keep their original values.
	/// </summary>
	private void RestoreUnfiltered(PixelRaster target, ref PixelRaster.ThresholdContext context)
	{
		target.AcquireLock();
		for (int i = 0; i < target.Width; i++)
		{
			for (int j = 0; j < target.Height; j++)
			{
				if (target[i, j] == target.NoData && this[i, j] != this.NoData)
				{
					target[i, j] = this[i, j];
				}
			}
		}
		target.ReleaseLock();
		target.Layer.Recalculate();
	}

	/// <summary>
	/// Filters this raster directly, or through a masked copy when a threshold applies.
	/// CreateTempRaster must come before Apply because it sets the operation's source and output
	/// layers.
	/// </summary>
	internal PixelRaster ApplyWithThreshold(PixelFilterOperation filter, PhaseKind threshold, PhaseKind[,] classes)
	{
		PixelRaster.ThresholdContext context;
		context.raster = this;
		context.classes = classes;
		context.threshold = threshold;
		// A threshold of Option0 or lower skips the masking and filters this layer directly.
		bool flag = context.threshold > PhaseKind.Option0;
		// The lock is held through the copy and restore steps, which both read this raster's
		// cells.
		this.AcquireLock();
		TGIS_LayerPixel sourceLayer = flag ? this.CreateMaskedCopy(ref context).Layer : this.Layer;
		PixelRaster result = filter.CreateTempRaster(sourceLayer);
		filter.Apply();
		// The result raster was created before Apply built its output layer, so its cached size is
		// refreshed here.
		result.Reload();
		if (flag)
		{
			this.RestoreUnfiltered(result, ref context);
		}
		this.ReleaseLock();
		return result;
	}

	internal bool IsLocked
	{
		get
		{
			return this.pixelLock != null;
		}
	}

	internal string Name
	{
		get
		{
			return ((TGIS_Layer)this.Layer).Name;
		}
	}

	internal string FilePath
	{
		get
		{
			return ((TGIS_Layer)this.Layer).Path;
		}
	}

	internal float NoData
	{
		get
		{
			return this.Layer.NoDataValue;
		}
	}

	internal TGIS_Extent Extent
	{
		get
		{
			return ((TGIS_Layer)this.Layer).Extent;
		}
	}

	internal TGIS_CSCoordinateSystem CS
	{
		get
		{
			return ((TGIS_Layer)this.Layer).CS;
		}
	}

	internal bool Writeable
	{
		get
		{
			return this.writeable;
		}
		private set
		{
			this.writeable = value;
		}
	}

	internal int Width
	{
		get
		{
			return this.width;
		}
		private set
		{
			this.width = value;
		}
	}

	internal int Height
	{
		get
		{
			return this.height;
		}
		private set
		{
			this.height = value;
		}
	}

	internal int Left
	{
		get
		{
			return this.left;
		}
		private set
		{
			this.left = value;
		}
	}

	internal int Right
	{
		get
		{
			return this.right;
		}
		private set
		{
			this.right = value;
		}
	}

	internal int Top
	{
		get
		{
			return this.top;
		}
		private set
		{
			this.top = value;
		}
	}

	internal int Bottom
	{
		get
		{
			return this.bottom;
		}
		private set
		{
			this.bottom = value;
		}
	}

	/// <summary>
	/// Indexed column first, then row, but stored as [row][column]. Reads use Grid, then Band, then
	/// the bitmap at BitmapPos; the setter writes only Grid or Band. A lock must be held, or
	/// pixelLock is null.
	/// </summary>
	internal float this[int column, int row]
	{
		get
		{
			float[][] array = this.pixelLock.Grid ?? this.pixelLock.Band;
			if (array == null)
			{
				return this.pixelLock.Bitmap[this.pixelLock.BitmapPos(column, row)];
			}
			return array[row][column];
		}
		set
		{
			(this.pixelLock.Grid ?? this.pixelLock.Band)[row][column] = value;
		}
	}

	/// <summary>
	/// The tolerance is absolute: 100.0005 matches 100.0, but 100.002 does not.
	/// </summary>
	internal static bool IsDifferent(double first, double second)
	{
		return Math.Abs(first - second) > 0.001;
	}

	/// <summary>
	/// Set only between AcquireLock and ReleaseLock.
	/// </summary>
	private TGIS_LayerPixelLock pixelLock;

	private bool writeable;

	private int width;

	private int height;

	private int left;

	private int right;

	private int top;

	private int bottom;

	internal readonly int pixelLockMode;

	internal readonly TGIS_LayerPixel Layer;

	/// <summary>
	/// Bundles the class map and threshold passed by reference to the masking helpers.
	/// </summary>
	private struct ThresholdContext
	{
		public PixelRaster raster;

		public PhaseKind[,] classes;

		public PhaseKind threshold;
	}
}
