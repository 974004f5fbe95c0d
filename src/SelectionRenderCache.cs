/*
 * Caches per-shape ShapeLinks objects for a vector layer and draws them, keeping the selected
 * shapes apart from the rest. RefreshSelection builds a spatial snapshot of the mesh's cell layer
 * the first time it is needed and rebuilds the selected subset on every call. Cached links are
 * reused unless their part count no longer matches the downspout index. RenderUnselected stamps
 * the time that IsSelectionChanged compares against, and ReleaseSnapshot makes the next refresh
 * rebuild the snapshot.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

internal class SelectionRenderCache
{
    private ShapeQuadTree layerSnapshot;

    private DateTime lastRenderTime;

    /// <summary>
    /// Holds the same ShapeLinks objects as allLinks, keyed by uid, for the shapes that were
    /// selected at the last refresh.
    /// </summary>
    private Dictionary<long, ShapeLinks> selectedLinks;

    private Dictionary<long, ShapeLinks> allLinks;

    private MeshBuilder meshBuilder;

    private bool isGeographic;

    private TGIS_CSCoordinateSystem coordinateSystem;

    internal TGIS_CSCoordinateSystem GetCoordinateSystem()
    {
        return this.coordinateSystem;
    }

    private void SetCoordinateSystem(TGIS_CSCoordinateSystem value)
    {
        this.coordinateSystem = value;
    }

    internal ShapeQuadTree GetLayerSnapshot()
    {
        return this.layerSnapshot;
    }

    internal bool IsGeographicLayer()
    {
        return this.isGeographic;
    }

    internal SelectionRenderCache(MeshBuilder meshBuilder)
    {
        this.meshBuilder = meshBuilder;
        selectedLinks = new Dictionary<long, ShapeLinks>();
        allLinks = new Dictionary<long, ShapeLinks>();
    }

    /// <summary>
    /// Removes the entry for uid. When key is non-empty, it also removes the first entry whose
    /// shape key equals key, but only if that entry's uid is positive.
    /// </summary>
    internal void UpdateCacheKey(long uid, string key)
	{
		this.allLinks.Remove(uid);

        bool hasKey = !string.IsNullOrEmpty(key);
        if (hasKey)
        {
            uid = -1L;
            foreach (ShapeLinks links in this.allLinks.Values)
            {
                bool matches = links.GetShapeKey() == key;
                if (matches)
                {
                    uid = links.GetUid();
                    break;
                }
            }
            bool found = uid > 0L;
            if (found)
            {
                this.allLinks.Remove(uid);
            }
        }
    }

    internal void RemoveStaleEntries()
	{
		List<long> list = new List<long>();
		foreach (ShapeLinks links in this.allLinks.Values)
		{
			// Entries whose part count is exactly 2 are collected first and removed after the
			// loop, because a Dictionary can't be changed while its values are being enumerated.
			bool isStale = links.GetPartCount() == 2;
			if (isStale)
			{
				list.Add(links.GetUid());
			}
		}
		foreach (long key in list)
		{
			this.allLinks.Remove(key);
        }
	}

    internal void RefreshSelection(TGIS_LayerVector layer, List<long> uids)
	{
		this.selectedLinks.Clear();

        // If the mesh has no cell layer, the method returns with selectedLinks left empty, and the
        // next call tries to build the snapshot again.
        if (this.layerSnapshot == null)
        {
            TGIS_LayerVector cellLayer;
            bool noCellLayer = !this.meshBuilder.TryGetCellLayer(out cellLayer);
            if (noCellLayer)
            {
                return;
            }
            this.layerSnapshot = new ShapeQuadTree(cellLayer, 0.0);
        }
        RainGridBuilder builder = RainGridBuilder.GetInstance();
		builder.IndexDownspouts(this.meshBuilder, layer);
		// These are set before the loop because each new ShapeLinks is constructed with a
		// reference to this cache.
		this.isGeographic = (((TGIS_Layer)layer).CS is TGIS_CSGeographicCoordinateSystem);
		this.SetCoordinateSystem(((TGIS_Layer)layer).CS);
		for (int i = 0; i < uids.Count; i++)
		{
			TGIS_Shape tgisShape = layer.GetShape(uids[i]);
			tgisShape = tgisShape.MakeEditable();
			ShapeLinks links;
			bool notCached = !this.allLinks.TryGetValue(tgisShape.Uid, out links);
			if (notCached)
			{
				links = new ShapeLinks(tgisShape, this);
				this.allLinks.Add(tgisShape.Uid, links);
			}
			else
			{
				// A cached entry is rebuilt when its part count is negative or differs from the
				// downspout type the builder now reports for the shape.
				bool outdated = links.GetPartCount() != builder.GetDownspoutType(tgisShape) || links.GetPartCount() < 0;
				if (outdated)
				{
					links = new ShapeLinks(tgisShape, this);
					this.allLinks[tgisShape.Uid] = links;
				}
			}
			bool isSelected = tgisShape.IsSelected;
			if (isSelected)
			{
				this.selectedLinks.Add(tgisShape.Uid, links);
			}
		}
    }

    internal void RenderUnselected(TGIS_RendererAbstract renderer)
	{
		bool noRenderer = renderer == null;
		if (!noRenderer)
		{
			TGIS_ViewerWnd viewerWnd = AppContext.MainForm.Viewer;
			foreach (ShapeLinks links in allLinks.Values)
			{
                bool notSelected = !selectedLinks.ContainsKey(links.GetUid());
                if (notSelected)
                {
                    links.DrawLinks(renderer, viewerWnd, null, 0);
                }
            }
			// Only this method sets lastRenderTime, so until it has run once, IsSelectionChanged
			// reports a change.
			this.lastRenderTime = DateTime.Now;
		}
	}

    internal bool IsSelectionChanged(TGIS_LayerVector layer)
	{
		bool result;
		// If the last render was, say, 1.5 seconds ago, this returns true without checking the
		// selection. Otherwise it returns true only when the layer's selection has the same count
		// as selectedLinks but holds a uid that selectedLinks lacks. A null list or a different
		// count leaves the result false.
		if ((DateTime.Now - this.lastRenderTime).TotalSeconds > 1.0)
		{
			result = true;
		}
		else
		{
            result = false;
            bool sameCount = layer.SelectedList != null && layer.SelectedList.Count == this.selectedLinks.Count;
            if (sameCount)
            {
                for (int i = 0; i < layer.SelectedList.Count; i++)
                {
                    bool missing = !this.selectedLinks.ContainsKey(layer.SelectedList[i]);
                    if (missing)
                    {
                        result = true;
                        break;
                    }
                }
            }
		}
		return result;
	}

    internal void RenderSelected(TGIS_RendererAbstract renderer, TGIS_ShapePolygon polygon, int mode)
	{
		bool canRender = renderer != null && this.selectedLinks.Count != 0;
		if (canRender)
		{
			TGIS_ViewerWnd viewerWnd = AppContext.MainForm.Viewer;
			DateTime now = DateTime.Now;
			using (Dictionary<long, ShapeLinks>.ValueCollection.Enumerator enumerator = this.selectedLinks.Values.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.DrawLinks(renderer, viewerWnd, polygon, mode);
					// Elapsed time is checked after each draw, so at least one selected shape is
					// always drawn, and the remaining shapes are skipped once a pass runs longer
					// than one second.
					bool timedOut = (DateTime.Now - now).TotalSeconds > 1.0;
					if (timedOut)
					{
						break;
					}
				}
			}
		}
	}

    internal void ReleaseSnapshot()
	{
		// Setting the field to null makes the next RefreshSelection rebuild the snapshot from the
		// cell layer.
		layerSnapshot?.Dispose();
		layerSnapshot = null;
	}
}
