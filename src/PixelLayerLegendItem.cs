/// <summary>
/// Legend entry for a raster layer, drawn as a color gradient built from the layer's altitude-map
/// zones instead of vector sections. LoadZones parses each zone into a lower bound, an upper bound
/// and a color, and sorts the zones when they are out of order. DrawLegend then paints either a
/// small swatch beside the name or, when the base legend asks for a large gradient, a bordered bar
/// under the name with tick marks and range labels. The base legend must be set before DrawLegend
/// is called.
/// </summary>
internal class PixelLayerLegendItem : LayerLegendItem
{
    private TatukGIS.NDK.TGIS_LayerPixel pixelLayer;
    private ColorPoint[] zones;
    /// <summary>
    /// The base constructor gets null, so no vector loading happens and the pixel fields are filled
    /// here instead.
    /// </summary>
    internal PixelLayerLegendItem(TatukGIS.NDK.TGIS_LayerPixel layer, StageKind kind) : base(null, kind)
    {
        if (layer != null)
        {
            SetName(layer.Name);
            SetCaption(layer.Caption);
            isVisible = layer.Active;
            isEmpty = false;
            pixelLayer = layer;
            LoadZones();
        }
        else
        {
            isVisible = false;
            isEmpty = true;
        }

        pixelLayer = layer;
    }
    
    /// <summary>
    /// Visibility is the layer's own flag, since there are no sections to consult.
    /// </summary>
    internal override bool IsActive()
    {
        return isVisible;
    }

    internal override void LoadLayer(TatukGIS.NDK.TGIS_Layer layer)
    {
        TatukGIS.NDK.TGIS_LayerPixel tgis_LayerPixel = layer as TatukGIS.NDK.TGIS_LayerPixel;
        if (tgis_LayerPixel != null)
        {
            pixelLayer = tgis_LayerPixel;
            isEmpty = false;
            isVisible = layer.Active;
            LoadZones();
        }
        else
        {
            pixelLayer = null;
            isVisible = false;
            isEmpty = true;
        }
    }
    
    internal bool LoadZones()
    {
        try
        {
            int count = pixelLayer.Params.Pixel.AltitudeMapZones.Count;
            // Fewer than two zones returns false and leaves any earlier zone array in place.
            if (count < 2)
            {
                return false;
            }

            zones = new ColorPoint[count];
            bool flag = false;
            double previousMin = -3.3999999521443642E+38;
            TatukGIS.NDK.TGIS_Tokenizer tokenizer = new TatukGIS.NDK.TGIS_Tokenizer();
            for (int i = 0; i < count; i++)
            {
                tokenizer.ExecuteEx(pixelLayer.Params.Pixel.AltitudeMapZones[i], ',');
                // These defaults apply when an entry has fewer than three comma-separated parts.
                zones[i].X = -3.3999999521443642E+38;
                zones[i].Y = 3.3999999521443642E+38;
                zones[i].Tint = System.Drawing.Color.Black;
                if (tokenizer.Result.Count > 0)
                {
                    zones[i].X = TatukGIS.RTL.__Global.DotStrToFloat(tokenizer.Result[0]);
                }

                if (tokenizer.Result.Count > 1)
                {
                    zones[i].Y = TatukGIS.RTL.__Global.DotStrToFloat(tokenizer.Result[1]);
                }

                if (tokenizer.Result.Count > 2)
                {
                    zones[i].Tint = ConversionExtensions.ToDrawingColor(TatukGIS.NDK.__Global.ParamColor(tokenizer.Result[2], TatukGIS.NDK.TGIS_Color.Black));
                }

                // Sorting happens only if some lower bound is below the one before it. For
                // example, lower bounds 0, 10, 5 trigger it, while 0, 10, 20 keep file order.
                if (i > 0 && !flag && previousMin > zones[i].X)
                {
                    flag = true;
                }

                previousMin = zones[i].X;
            }

            if (flag)
            {
                System.Array.Sort(zones, CompareZones);
            }

            return true;
        }
        catch
        {
        }

        // Any exception while reading or parsing the zones lands here, and the method returns
        // false.
        return false;
    }

    private int CompareZones(ColorPoint left, ColorPoint right)
    {
        if (TatukGIS.RTL.__Global.SameValue(left.X, right.X, 1E-15) && TatukGIS.RTL.__Global.SameValue(left.Y, right.Y, 1E-15))
        {
            return 0;
        }

        // A zone whose upper bound does not exceed the other's lower bound sorts first, so 0..10
        // comes before 10..20. Overlapping zones are ordered by lower bound.
        if (left.Y <= right.X)
        {
            return -1;
        }

        if (left.Y > right.X)
        {
            if (left.X < right.X)
            {
                return -1;
            }

            return 1;
        }

        return 0;
    }

    internal void DrawLegend(System.Drawing.Graphics graphics, System.Drawing.RectangleF bounds, ref float top)
    {
        System.Drawing.Font font = GetBaseLegend().GetScaledFont(graphics.DpiX, 1f);
        System.Drawing.SizeF sizeF = GetBaseLegend().GetSymbolSize(font.Height);
        float num = GetBaseLegend().GetSymbolSpacing(graphics.DpiX);
        float num2 = bounds.Left + num;
        float x = num2 + sizeF.Width + num;
        // The large gradient uses this indent: half a symbol width plus one spacing when
        // IndentSubitems is on, otherwise the symbol's left edge.
        float x2 = (!GetBaseLegend().IndentSubitems) ? num2 : (num2 + sizeF.Width / 2f + num);
        float num3;
        if (GetBaseLegend().LargeGradient)
        {
            num3 = num2;
        }
        else
        {
            System.Drawing.RectangleF rect = default(System.Drawing.RectangleF);
            rect.Location = new System.Drawing.PointF(num2, top);
            rect.Size = new System.Drawing.SizeF(sizeF.Width, sizeF.Height);
            num3 = x;
            if (zones != null)
            {
                System.Drawing.SizeF imageSize = new System.Drawing.SizeF(sizeF.Width, sizeF.Height);
                System.Drawing.Bitmap gradientImage = CreateGradientImage(imageSize);
                System.Drawing.RectangleF sourceRect = new System.Drawing.RectangleF(0f, 0f, gradientImage.Width, gradientImage.Height);
                graphics.DrawImage(gradientImage, rect, sourceRect, System.Drawing.GraphicsUnit.Pixel);
                gradientImage.Dispose();
            }
        }

        float num4 = 0f;
        // The name is drawn only when more than 9 units of width remain right of num3 after one
        // spacing; num4 then holds the bottom of the wrapped text.
        if (bounds.Right - num - num3 > 9f)
        {
            string text = GetDisplayName();
            num4 = top;
            GetBaseLegend().DrawWrappedText(graphics, bounds, text, num, num3, ref num4, sizeF.Height, font);
        }

        // The row advances by the symbol height plus spacing, or to the bottom of the text if that
        // is lower.
        top += sizeF.Height + num;
        if (top < num4)
        {
            top = num4;
        }

        if (GetBaseLegend().LargeGradient && zones != null)
        {
            num3 = x2;
            System.Drawing.RectangleF rectangleF = GetBaseLegend().GetGradientBounds(num3, top, bounds, font);
            System.Drawing.SizeF imageSize = new System.Drawing.SizeF(rectangleF.Width, rectangleF.Height);
            System.Drawing.Bitmap gradientImage = CreateGradientImage(imageSize);
            graphics.DrawImage(gradientImage, rectangleF, new System.Drawing.RectangleF(0f, 0f, gradientImage.Width, gradientImage.Height), System.Drawing.GraphicsUnit.Pixel);
            gradientImage.Dispose();
            System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Gray);
            System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle((int)(rectangleF.X + 0.5), (int)rectangleF.Y, (int)(rectangleF.Width + 0.5), (int)(rectangleF.Height + 0.5));
            graphics.DrawRectangle(pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
            top += rectangleF.Height;
            float num5 = GetBaseLegend().GetSymbolSpacing(graphics.DpiX);
            GetBaseLegend().DrawTickMarks(graphics, pen, rectangleF, top, num5);
            pen.Dispose();
            // Labels show the first zone's lower bound and the last zone's upper bound, rounded to
            // three decimals, so 12.34567 shows as 12.346.
            string minText = System.Math.Round(zones[0].X, 3).ToString();
            string maxText = System.Math.Round(zones[zones.Length - 1].Y, 3).ToString();
            top += num5;
            GetBaseLegend().DrawRangeLabels(graphics, font, bounds, minText, maxText, num3, top, num5, rectangleF.Width);
            top += rectangleF.Height + num5;
        }
    }

    private System.Drawing.Bitmap CreateGradientImage(System.Drawing.SizeF size)
    {
        // The bitmap width is a whole multiple of the zone count, with each stripe at least 2
        // pixels, and is never narrower than the requested width. For example, a 40 by 16 request
        // with 4 zones gives 10-pixel stripes, a width of 40 and a height of 16, keeping the
        // aspect ratio.
        int num = System.Math.Max(2, (int)System.Math.Round(size.Width / (float)zones.Length)) * zones.Length;
        if ((float)num < size.Width)
        {
            num = (int)size.Width;
        }

        int height = (int)System.Math.Round((float)num * size.Height / size.Width);
        System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(num, height);
        System.Drawing.SolidBrush solidBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
        float num2 = (float)num * 1f / (float)zones.Length;
        // Each stripe is one pixel wider than its step, so neighbouring stripes overlap instead of
        // leaving gaps when the step is fractional.
        System.Drawing.RectangleF rectangleF = new System.Drawing.RectangleF(0f, 0f, num2 + 1f, height);
        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
        {
            for (int i = 0; i < zones.Length; i++)
            {
                solidBrush.Color = zones[i].Tint;
                graphics.FillRectangle(solidBrush, rectangleF);
                rectangleF.X += num2;
            }
        }

        solidBrush.Dispose();
        return bitmap;
    }
}
