/*
 * Draws a hydraulic grade line overlay on top of a snapshot of the map. CaptureMapBitmap renders
 * the viewer into a bitmap with the web-tile basemap hidden, and records the viewer and its
 * extent. Each OnPaint recaptures that snapshot if the extent has moved, then rebuilds Polygons
 * from the main form's conduit chains in screen coordinates. It fills each ring with FillColor and
 * finally lets the video draw its region frame. The snapshot, viewer and extent fields are shared
 * between the capture and paint paths.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

class Control11 : Control
{
    #region local variables

    /// <summary>
    /// Screen-space rings, one per conduit chain that yields at least three points. The list is
    /// cleared and rebuilt on every paint, so anything added from outside is replaced on the next
    /// repaint.
    /// </summary>
    internal List<Point[]> Polygons;
    /// <summary>
    /// Every polygon uses this one brush colour. If it is never set it stays Color.Empty, whose
    /// zero alpha leaves the fills invisible.
    /// </summary>
    internal Color FillColor;

    private PCSWMM.Animate.Video video;
    /// <summary>
    /// Backdrop snapshot owned by this control. It is disposed before each recapture.
    /// </summary>
    private Bitmap mapBitmap;
    private TGIS_ViewerWnd viewer;
    /// <summary>
    /// OnPaint compares this extent with the viewer's current extent to decide whether the snapshot
    /// is stale.
    /// </summary>
    private TGIS_Extent capturedExtent;

    #endregion

    #region local properties

    internal PCSWMM.Animate.Video GetVideo()
    {
        return this.video;
    }
    internal void SetVideo(PCSWMM.Animate.Video value)
    {
        this.video = value;
    }

    #endregion
    #region local functions

    internal Control11()
    {
        // UserPaint together with AllPaintingInWmPaint and OptimizedDoubleBuffer makes the control
        // paint itself in one pass into an off-screen buffer. UpdateStyles applies the new flags.
        base.SetStyle(ControlStyles.UserPaint, true);
        base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        base.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        base.UpdateStyles();
        this.Polygons = new List<Point[]>();
    }
    /// <summary>
    /// Draws bottom to top: map snapshot, filled rings, then the video region frame, so later
    /// layers cover earlier ones.
    /// </summary>
    protected override void OnPaint(PaintEventArgs pevent)
    {
        Graphics graphics = pevent.Graphics;
        graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

        if (this.mapBitmap != null)
        {
            // A different extent means the map was panned or zoomed since capture, so the backdrop
            // is re-rendered to line up with the freshly projected rings. Nothing is drawn
            // underneath until CaptureMapBitmap has run once.
            if (!TGIS_Utils.GisIsSameExtent(viewer.VisibleExtent, capturedExtent))
            {
                CaptureMapBitmap(viewer);
            }
            graphics.DrawImage(mapBitmap, 0, 0);

        }
        // Rebuilt on every paint because MapToScreen depends on the current view.
        BuildHglPolygons();
        if (this.Polygons.Count > 0)
        {
            int j;
            SolidBrush brush = new SolidBrush(this.FillColor);
            for (j = 0; j < this.Polygons.Count; j++)
            {
                // A ring needs at least three vertices to enclose an area.
                if (this.Polygons[j] != null && this.Polygons[j].Length >= 3)
                {
                    graphics.FillPolygon(brush, this.Polygons[j]);
                }
            }
            brush.Dispose();
        }
        if (this.GetVideo() != null)
        {
            this.GetVideo().DrawRegionFrame(graphics);
        }
    }
    /// <summary>
    /// For each conduit chain, walks its reaches and their cross sections and computes a water
    /// level for each section. Points on the left side go forward and points on the right side go
    /// backward, then both sides are joined into one closed ring. An exception is written to the
    /// console, and the rings built before it are kept.
    /// </summary>
    private void BuildHglPolygons()
    {
        int i, j, k;
        HydraulicProfile profile;
        FormMain formMain = AppContext.MainForm;

        var dataArc = new List<TGIS_Point>();
        var dataArcReverse = new List<TGIS_Point>();
        try
        {
            double upstreamHead = 0.0;
            double downstreamHead = 0.0;

            Polygons.Clear();

            TGIS_Layer profileLayer = VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, formMain.GetTransectManager().FloodLayerName);
            // When the flood layer's coordinate system needs reprojection, each point is converted
            // into the viewer's system before MapToScreen. If the layer is missing, no conversion
            // is done.
            bool isItCS = profileLayer == null ? false : VectorLayerExtensions.IsReprojectionNeeded(profileLayer);

            for (k = 0; k < formMain.GetTransectManager().conduitChains.Count; k++)
            {
                profile = formMain.GetTransectManager().conduitChains[k];

                // The lists are reused across chains, so each chain starts empty.
                dataArc.Clear();
                dataArcReverse.Clear();


                for (i = 0; i < profile.Reaches.Count; i++)
                {
                    //check for zero length
                    if (profile.Reaches[i].profiles.Count > 0)
                    {
                        formMain.GetTransectManager().elevationByName.TryGetValue(profile.Reaches[i].upstreamShapeName, out upstreamHead);
                        formMain.GetTransectManager().elevationByName.TryGetValue(profile.Reaches[i].downstreamShapeName, out downstreamHead);
                        if (i == 0)
                        {
                            dataArc.Add(profile.Reaches[i].startPoint);
                        }
                        for (j = 0; j < profile.Reaches[i].profiles.Count; j++)
                        {
                            ChannelSection section = profile.Reaches[i].profiles[j];
                            if (section.Elevations == null || section.Elevations.Count == 0) continue;

                            //if negative, not to be plotted
                            if (section.Slope < 0) continue;

                            // Example: upstreamHead 10, downstreamHead 6, Slope 25 and offset 100
                            // give depth 4*25/100 = 1, so hgl is 9. With MinElevation 8,
                            // pressureDepth is 1 and the bank branch is taken.
                            double depth = (upstreamHead - downstreamHead) * section.Slope / profile.Reaches[i].offset;

                            double hgl = upstreamHead - depth;

                            double pressureDepth = hgl - section.MinElevation;


                            // A level at or below the section minimum adds its single active point
                            // to both sides, which pinches the ring at a dry section.
                            if (pressureDepth <= 0)
                            {
                                TGIS_Point activePoint = section.GetActivePoint();

                                dataArc.Add(activePoint);

                                // Inserting at index 0 reverses the order. For sections A, B and C
                                // this list ends as RC, RB, RA, so the ring returns along the
                                // right bank.
                                dataArcReverse.Insert(0, activePoint);
                            }
                            else
                            {
                                var bankPoint = section.GetLeftBankPoint(hgl);

                                dataArc.Add(bankPoint);

                                bankPoint = section.GetRightBankPoint(hgl);

                                dataArcReverse.Insert(0, bankPoint);
                            }
                        }
                        if (i == profile.Reaches.Count - 1)
                        {
                            //if we are at the last pipe then it is safe to include the end point of the arc
                            dataArc.Add(profile.Reaches[i].endPoint);
                        }
                    }
                }

                // The forward list is followed by the reversed list: start, LA, LB, LC, end, RC,
                // RB, RA.
                var renderData = new Point[dataArc.Count + dataArcReverse.Count];
                if (renderData.Length > 2)
                {
                    for (j = 0; j < dataArc.Count; j++)
                    {
                        if (isItCS)
                        {
                            renderData[j] = formMain.tgis_ViewerWnd_0.MapToScreen(profileLayer.CS.ToCS(formMain.tgis_ViewerWnd_0.CS, dataArc[j]));
                        }
                        else
                        {
                            renderData[j] = formMain.tgis_ViewerWnd_0.MapToScreen(dataArc[j]);
                        }

                    }
                    // j carries on from where the forward loop stopped, so the reversed points
                    // fill the rest of the array.
                    for (i = 0; i < dataArcReverse.Count; i++)
                    {
                        if (isItCS)
                        {
                            renderData[j] = formMain.tgis_ViewerWnd_0.MapToScreen(profileLayer.CS.ToCS(formMain.tgis_ViewerWnd_0.CS, dataArcReverse[i]));
                        }
                        else
                        {
                            renderData[j] = formMain.tgis_ViewerWnd_0.MapToScreen(dataArcReverse[i]);
                        }
                        j++;
                    }
                    Polygons.Add(renderData);
                }
            }

        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    /// <summary>
    /// Replaces the backdrop with a fresh render of targetViewer at its current size and remembers
    /// that viewer and extent for the staleness check in OnPaint.
    /// </summary>
    internal void CaptureMapBitmap(TGIS_ViewerWnd targetViewer)
    {
        if (mapBitmap != null)
        {
            mapBitmap.Dispose();
            mapBitmap = null;
        }

        ThumbnailRenderer renderer = new ThumbnailRenderer(targetViewer, 96);
        bool basemapVisible;
        // The web-tile basemap is detached before PrintBmp so it is left out of the snapshot. It
        // is put back once capture is done.
        TGIS_LayerWebTiles basemapLayer = renderer.DetachBasemap(out basemapVisible);

        TGIS_Bitmap bitmap = new TGIS_Bitmap(targetViewer.Width, targetViewer.Height);
        bitmap.Transparent = true;
        targetViewer.PrintBmp(ref bitmap);


        Bitmap nativeBitmap = bitmap.NativeBitmap as Bitmap;

        // If the native bitmap is not a System.Drawing.Bitmap, a blank bitmap of the viewer's size
        // is used instead, so OnPaint still has a backdrop.
        if (nativeBitmap != null)
        {
            mapBitmap = nativeBitmap;
        }
        else
        {
            mapBitmap = new Bitmap(targetViewer.Width, targetViewer.Height);
        }

        viewer = targetViewer;
        capturedExtent = targetViewer.VisibleExtent;
        renderer.RestoreBasemap(basemapLayer, basemapVisible);


    }
    #endregion
}
