/*
 * Keeps a map-image box on the plot canvas whose size is held to the shape of the conduits' map
 * extent. The extent and aspect ratio are worked out lazily from the canvas conduits and cached
 * until ResetBounds clears them. Resizing and normalized-bound changes are clamped to a
 * width-to-height ratio between 0.5 and 2, then the image is rendered again. Draw renders the
 * image on first use and paints it before the base selection-box drawing.
 */
using System;
using System.Drawing;
using TatukGIS.NDK;

internal class MapImageLayer : SelectionBox, IMapView
{
	private MapImageRenderer renderer;

	private TGIS_Extent extent;

	private double aspectRatio;

	private double scale;

	private string mapScaleText;

	private Image image;

	public string MapScaleText
	{
		get
		{
			return this.mapScaleText;
		}
		set
		{
			this.mapScaleText = value;
		}
	}

	/// <summary>
	/// Created on first use and then reused for every later render.
	/// </summary>
	private MapImageRenderer GetRenderer()
	{
		if (this.renderer == null)
		{
			this.renderer = new MapImageRenderer(this);
		}
		return this.renderer;
	}

	public TGIS_Extent GetExtent()
	{
		return this.extent;
	}

	private void SetExtent(TGIS_Extent value)
	{
		this.extent = value;
	}

	/// <summary>
	/// Computes the ratio first, so it is never stale while the cached extent is empty.
	/// </summary>
	internal double GetAspectRatio2()
	{
		this.UpdateAspectRatio();
		return this.aspectRatio;
	}

	public double GetScale()
	{
		return this.scale;
	}

	public void SetScale(double value)
	{
		this.scale = value;
	}

	public MapImageLayer(ProfileRenderer profileRenderer)
		: base(profileRenderer)
	{
		this.SetDragging(true);
	}

	internal override void SetNormalizedBounds(RectangleF bounds)
	{
		// Normalized bounds are scaled to plot pixels so the ratio clamp works on real sizes, then
		// divided back.
		RectangleF plotBounds = this.GetCanvas().GetPlotBounds();
		float width = bounds.Width * plotBounds.Width;
		float height = bounds.Height * plotBounds.Height;
		if (this.LimitAspectRatio(ref width, ref height))
		{
			bounds = new RectangleF(bounds.X, bounds.Y, width / plotBounds.Width, height / plotBounds.Height);
		}
		base.SetNormalizedBounds(bounds);
		this.RefreshImage();
	}

	internal override void ResetBounds()
	{
		base.ResetBounds();
		if (this.image != null)
		{
			this.image.Dispose();
			this.image = null;
		}
		this.SetVisible(true);
		// An empty extent and a zero ratio make the next UpdateAspectRatio recompute both.
		this.SetExtent(new TGIS_Extent());
		this.aspectRatio = 0;
	}

	public override void EndDrag(Point point)
	{
		base.EndDrag(point);
		this.UpdateNormalized();
		this.GetCanvas()?.SaveKeymapBounds(this.GetNormalizedBounds());
		// Re-renders only when GetActiveHandle is nonzero; other drags just save the new bounds.
		if (this.GetActiveHandle() != 0)
		{
			this.RefreshImage();
		}
	}

	internal override bool SetBounds(RectangleF bounds)
	{
		float width = bounds.Width;
		float height = bounds.Height;
		if (this.LimitAspectRatio(ref width, ref height))
		{
			bounds = new RectangleF(bounds.X, bounds.Y, width, height);
		}
		bool flag = base.SetBounds(bounds);
		if (flag)
		{
			this.RefreshImage();
		}
		return flag;
	}

	/// <summary>
	/// Clamps width/height to the range 0.5 to 2 and returns true if it changed one. For example,
	/// 300x100 (ratio 3) becomes 300x150, and 40x100 (ratio 0.4) becomes 50x100. A 0x0 size gives
	/// NaN, which fails both tests and is left as is.
	/// </summary>
	private bool LimitAspectRatio(ref float width, ref float height)
	{
		float maxRatio = 2f;
		float ratio = width / height;
		if (ratio < 0.5f)
		{
			width = height / maxRatio;
			return true;
		}
		if (ratio > maxRatio)
		{
			height = width / maxRatio;
			return true;
		}
		return false;
	}

	protected override void UpdateNormalized()
	{
		base.UpdateNormalized();
		this.GetCanvas().SaveKeymapBounds(this.GetNormalizedBounds());
	}

	internal override bool Draw(Graphics graphics)
	{
		bool flag = false;
		RectangleF renderRect = this.GetRenderRect(graphics);
		try
		{
			if (!renderRect.IsEmpty && !CoordinateHelper.IsEmptyExtent(this.GetExtent()))
			{
				if (this.image == null)
				{
					this.RefreshImage();
				}
				if (this.image != null)
				{
					graphics.DrawImage(this.image, renderRect);
					flag = true;
					// If base.Draw throws, the catch returns true because flag is already set.
					return base.Draw(graphics);
				}
				return false;
			}
			return false;
		}
		catch (Exception exception)
		{
			this.SetErrorMessage(exception.Message);
		}
		return flag;
	}

	protected override float GetAspectRatio()
	{
		if (this.image != null && this.image.Height > 0)
		{
			return ((float)this.image.Width) * 1f / (float)this.image.Height;
		}
		return base.GetAspectRatio();
	}

	internal override RectangleF ConvertBounds(RectangleF bounds)
	{
		// For example, plot 1000x500 with normalized bounds 0.5x0.5 gives 500x250 (ratio 2); with
		// an aspect ratio of 1 the width becomes 0.25. Differences within 0.01 are left alone.
		if (this.GetAspectRatio2() > 0 && !bounds.IsEmpty)
		{
			RectangleF plotBounds = this.GetCanvas().GetPlotBounds();
			if (plotBounds.Width > 0f && plotBounds.Height > 0f)
			{
				float width = plotBounds.Width * bounds.Width;
				float height = plotBounds.Height * bounds.Height;
				float ratio = width / height;
				if (Math.Abs(ratio - this.aspectRatio) > 0.01)
				{
					if (ratio > this.aspectRatio)
					{
						bounds.Width = (float)((this.aspectRatio * (double)height) / plotBounds.Width);
					}
					else
					{
						bounds.Height = (float)(width / this.aspectRatio / (double)plotBounds.Height);
					}
				}
			}
		}
		return bounds;
	}

	private void UpdateAspectRatio()
	{
		// Only recomputes while the extent is empty, so the cached extent fixes the ratio.
		if (CoordinateHelper.IsEmptyExtent(this.GetExtent()))
		{
			this.SetExtent(this.CalculateExtent());
			float width = (float)(this.GetExtent().XMax - this.GetExtent().XMin);
			float height = (float)(this.GetExtent().YMax - this.GetExtent().YMin);
			// The stored ratio is the clamped one, not the raw extent ratio.
			this.LimitAspectRatio(ref width, ref height);
			this.aspectRatio = width / height;
		}
	}

	internal Size FitSize(SizeF size)
	{
		this.UpdateAspectRatio();
		// Keeps the limiting side and shrinks the other; aspect ratio 2 and size 100x100 give
		// 100x50. Ceiling rounds any fraction up.
		if ((double)(size.Width / size.Height) <= this.aspectRatio)
		{
			size.Height = size.Width / (float)this.aspectRatio;
		}
		else
		{
			size.Width = size.Height * (float)this.aspectRatio;
		}
		return Size.Ceiling(size);
	}

	private void RefreshImage()
	{
		this.UpdateAspectRatio();
		if (this.image != null)
		{
			this.image.Dispose();
		}
		// Scale text and scale are cleared before each render.
		this.MapScaleText = null;
		this.SetScale(0);
		for (int i = 0; i < this.GetCanvas().Conduits.Count; i++)
		{
			// Every conduit that yields a shape is marked selected before rendering.
			if (this.GetCanvas().Conduits[i].TryGetShape(out TGIS_Shape shape))
			{
				shape.IsSelected = true;
			}
		}
		this.image = this.GetRenderer().RenderImage(this.DPI);
	}

	private TGIS_Extent CalculateExtent()
	{
		TGIS_Extent tGISExtent = new TGIS_Extent();
		for (int i = 0; i < this.GetCanvas().Conduits.Count; i++)
		{
			ConduitLink conduit = this.GetCanvas().Conduits[i];
			if (i != 0)
			{
				// Each later conduit's extent is merged with the running union.
				tGISExtent = TGIS_Utils.GisMaxExtent(tGISExtent, conduit.GetExtent());
			}
			else
			{
				tGISExtent = conduit.GetExtent();
			}
		}
		FormMain formMain = AppContext.MainForm;

		if (!CoordinateHelper.IsEmptyExtent(tGISExtent))
		{
			// The margin is added twice here only when the conduits gave a non-empty extent.
			tGISExtent = formMain.AddExtentMargin(tGISExtent);
			tGISExtent = formMain.AddExtentMargin(tGISExtent);
		}
		TGIS_LayerVector tGISLayerVector = formMain.GetLayerByIndex(0);
		if ((tGISLayerVector as TGIS_LayerVector)?.CS != null)
		{
			// The extent is reprojected into the viewer's coordinate system only when the first
			// layer has one that differs.
			if (!((tGISLayerVector as TGIS_LayerVector).CS.IsSame(formMain.MapViewer.CS)))
			{
				tGISExtent = (tGISLayerVector as TGIS_LayerVector).CS.ExtentToCS(formMain.MapViewer.CS, tGISExtent);
			}
		}
		// This margin is added in every case, even to an empty extent.
		tGISExtent = formMain.AddExtentMargin(tGISExtent);
		return tGISExtent;
	}
}
