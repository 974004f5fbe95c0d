/*
 * Draws contour lines or polygons from a raster elevation layer into a vector layer. Script
 * properties go either into fields on this object or into a shared ContourSettings object, which
 * holds the interval mode and its values. ValidateInputs resolves the DEM and contour layers and
 * checks that the contour layer supports the chosen shape type. ExecuteCore clears the contour
 * layer, builds a TGIS_ContourGenerator whose fixed levels depend on BasedOn, generates the
 * contours and then smooths them when asked. The static CalculateIntervals overloads turn a height
 * range into a list of levels and work without an instance.
 */
using System;
using System.Collections.Generic;

using TatukGIS.NDK;

using FieldDefinition = FieldCatalog.FieldDefinition;

namespace PCSWMM.Scripts
{
    /// <inheritdoc cref="IPyRasterToContour" />
    public class PyRasterToContour : PyBaseTool
    {
        #region Properties

        /// <summary>
        /// The four accepted OutputShape values; they choose the generator mode in setMode and the
        /// shape type checked in ContourLayer and ValidateInputs.
        /// </summary>
        internal const string Txt_Lines = "Lines";
        internal const string Txt_ClosedLines = "ClosedLines";
        internal const string Txt_Polygons = "Polygons";
        internal const string Txt_OverlappingPolygons = "OverlappingPolygons";

        /// <summary>
        /// The accepted BasedOn values; getContourGenerator uses them to decide how the fixed
        /// levels are filled.
        /// </summary>
        internal const string Txt_IntervalSize = "IntervalSize";
        internal const string Txt_NumberOfIntervals = "NumberOfIntervals";
        internal const string Txt_Values = "Values";

        private string demLayerName;
        /// <inheritdoc cref="IPyRasterToContour.RasterLayer" />
        public string RasterLayer
        {
            get
            {
                return demLayerName;
            }

            set
            {
                // Setting the same name again does nothing; otherwise demLayerName changes only if
                // SetDEMLayer invokes the callback.
                if (demLayerName == value)
                    return;
                Py2DLayerSettings.SetDEMLayer(value,
                    (name) => demLayerName = name);
            }
        }

        private string outputShape;
        /// <inheritdoc cref="IPyRasterToContour.OutputShape" />
        public string OutputShape
        {
            get
            {
                return outputShape;
            }

            set
            {
                // An invalid value is reported through HandleError before the assignment.
                validateOutputShape(value);
                outputShape = value;
            }
        }

        private string contourLayerName { get; set; }

        /// <inheritdoc cref="IPyRasterToContour.ContourLayer" />
        public string ContourLayer
        {
            get
            {
                return contourLayerName;
            }

            set
            {
                TGIS_ShapeType shapeType;
                // The shape type comes from OutputShape, so OutputShape should be set before
                // ContourLayer. Lines and ClosedLines map to arcs, and any other value, null
                // included, maps to polygons.
                if (OutputShape == Txt_Lines || OutputShape == Txt_ClosedLines)
                    shapeType = TGIS_ShapeType.Arc;
                else
                    shapeType = TGIS_ShapeType.Polygon;
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1798"), value, shapeType, setContoursLayer);
                // The lookup uses contourLayerName as it stands after SetOneLayer, so it sees the
                // name only if the callback has stored it.
                TGIS_LayerVector lyrContours = mainForm.GisViewer.Get(contourLayerName) as TGIS_LayerVector;
                if (lyrContours != null)
                {
                    // A layer with no fields, or with only one deleted field, gets the third
                    // read-only mesh field, and ElevationAttribute is set to that field's name so
                    // generated contours have an elevation column.
                    if (lyrContours.Fields.Count == 0 || (lyrContours.Fields.Count == 1 && lyrContours.FieldInfo(0).Deleted))
                    {
                        FieldDefinition elevationField = MeshBuilder.ReadOnlyFields()[2];
                        VectorLayerExtensions.AddDefinedField(lyrContours, elevationField);
                        ElevationAttribute = elevationField.Name;
                    }
                }
            }
        }

        /// <inheritdoc cref="IPyRasterToContour.ElevationAttribute" />
        public string ElevationAttribute { get; set; }

        /// <inheritdoc cref="IPyRasterToContour.IntervalSize" />
        public double IntervalSize
        {
            // The interval properties forward to contourSettings, so calling SetIntervals replaces
            // all four of their values at once.
            get { return contourSettings.IntervalSize; }
            set { contourSettings.IntervalSize = value; }
        }

        /// <inheritdoc cref="IPyRasterToContour.NumberOfIntervals" />
        public int NumberOfIntervals
        {
            get { return contourSettings.NumberOfIntervals; }
            set { contourSettings.NumberOfIntervals = value; }
        }

        /// <inheritdoc cref="IPyRasterToContour.Values" />
        public double[] Values
        {
            get { return contourSettings.Intervals; }
            set { contourSettings.Intervals = value; }
        }

        /// <inheritdoc cref="IPyRasterToContour.BasedOn" />
        public string BasedOn
        {
            get { return contourSettings.IntervalMode; }
            set { contourSettings.IntervalMode = value; }
        }

        /// <inheritdoc cref="IPyRasterToContour.SmoothingFactor" />
        public int SmoothingFactor { get; set; }
        #endregion

        private TGIS_LayerPixel lyrDEM;
        private TGIS_LayerVector lyrContour;
        private ContourSettings contourSettings = new ContourSettings();


        internal PyRasterToContour()
        {
            Title = Localizer2.GetLocalizedString("10128");
        }

        private void setContoursLayer(string name)
        {
            contourLayerName = name;
        }

        protected override bool ValidateInputs()
        {
            if (!ValidateDEM(RasterLayer, out lyrDEM))
                return false;

            string error;
            // Checks run in order: DEM, contour layer name, elevation attribute, interval settings
            // and then shape support; the first failure stops validation.
            if (string.IsNullOrEmpty(ContourLayer))
            {
                error = AppHelpers.FormatCaption(Localizer2.GetLocalizedString("10130"));
                HandleError(error);
                return false;
            }

            if (string.IsNullOrEmpty(ElevationAttribute))
            {
                error = AppHelpers.FormatCaption(Localizer2.GetLocalizedString("9139"));
                HandleError(error);
                return false;
            }

            if (!contourSettings.TryValidate(HandleError))
                return false;

            List<TGIS_Layer> internalLayers = new List<TGIS_Layer>();
            internalLayers.Add(lyrDEM);
            lyrContour = (TGIS_LayerVector)mainForm.GisViewer.Get(ContourLayer);

            // OutputShape is checked again because it may never have been set. An unknown value
            // reaches the default branch and fails validation without a further message.
            validateOutputShape(OutputShape);
            switch (OutputShape)
            {
                case Txt_Lines:
                case Txt_ClosedLines:
                    if (!VectorLayerExtensions.SupportsShapeType(lyrContour, TGIS_ShapeType.Arc))
                    {
                        HandleError(string.Format(Localizer2.GetLocalizedString("8860"), "Contour"));
                        return false;
                    }
                    break;
                case Txt_Polygons:
                case Txt_OverlappingPolygons:
                    if (!VectorLayerExtensions.SupportsShapeType(lyrContour, TGIS_ShapeType.Polygon))
                    {
                        HandleError(Localizer2.GetLocalizedString("1798"));
                        return false;
                    }
                    break;
                default: return false;
            }
            monitor.ActivateLayerList(lyrContour, internalLayers);
            return true;
        }

        private void validateOutputShape(string outputShape)
        {
            if (outputShape != Txt_Lines && outputShape != Txt_ClosedLines
                && outputShape != Txt_Polygons && outputShape != Txt_OverlappingPolygons)
            {
                HandleError("Invalid OutputShape: " + outputShape
                    + string.Format(" (should be '{0}', '{1}', '{2}' or '{3}')",
                        Txt_Lines, Txt_ClosedLines, Txt_Polygons, Txt_OverlappingPolygons));
            }
        }

        /// <summary>
        /// Unlike validateOutputShape, this throws an exception instead of calling HandleError.
        /// </summary>
        internal static void ValidateBasedOn(string basedOn)
        {
            if (basedOn != Txt_IntervalSize && basedOn != Txt_NumberOfIntervals && basedOn != Txt_Values)
            {
                throw new Exception("Invalid BasedOn: " + basedOn
                    + string.Format(" (should be '{0}', '{1}' or '{2}')",
                        Txt_IntervalSize, Txt_NumberOfIntervals, Txt_Values));
            }
        }

        protected override void ExecuteCore()
        {
            // Existing shapes are deleted first, so a repeated run replaces the contours instead
            // of adding to them.
            deleteExistingCountours();
            using (TGIS_ContourGenerator cg = getContourGenerator())
            {
                // A single fixed level is widened to two levels, the original and one unit above
                // it; for example [10] becomes [10, 11].
                if (cg.FixedLevelCount == 1)
                {
                    double interval = cg.FixedLevels[0];
                    cg.FixedLevels = new double[] { interval, interval + 1d };
                }
                cg.Generate(lyrDEM, lyrContour, ElevationAttribute);
            }
            doSmooth();
            mainForm.RefreshMap();
            mainForm.layerCtrl.LayerTree.SelectLayer(lyrContour);
            mainForm.CloseBar();
        }

        private void deleteExistingCountours()
        {
            List<long> uids = AppHelpers.GetAllShapeIds(lyrContour);
            mainForm.DeleteShapes(lyrContour, uids);
        }

        private void doSmooth()
        {
            // Only Polygons output is never smoothed. Lines, ClosedLines and OverlappingPolygons
            // are smoothed when SmoothingFactor is positive.
            if (OutputShape == Txt_Polygons)
                return;

            int smoothingFactor = SmoothingFactor;
            if (smoothingFactor <= 0)
                return;

            List<long> uIDs = AppHelpers.GetAllShapeIds(lyrContour);
            for (int i = 0; i < uIDs.Count; i++)
            {
                ShapeExtensions.SmoothShape(
                    lyrContour.GetShape(uIDs[i]).MakeEditable(),
                    smoothingFactor);
            }
        }

        private TGIS_ContourGenerator getContourGenerator()
        {
            // Captured by the busy handler and created on the first event with a positive EndPos,
            // using that value as the total.
            ProgressCounter progress = null;

            TGIS_ContourGenerator contourGenerator = new TGIS_ContourGenerator();
            // If BasedOn matches none of the three values, FixedLevels is left at the generator's
            // default.
            if (BasedOn == Txt_IntervalSize)
            {
                contourGenerator.FixedLevels = CalculateIntervals(lyrDEM, IntervalSize);
            }
            else if (BasedOn == Txt_NumberOfIntervals)
            {
                contourGenerator.FixedLevels = CalculateIntervals(lyrDEM, NumberOfIntervals);
            }
            else if (BasedOn == Txt_Values)
            {
                contourGenerator.FixedLevels = Values;
            }
            // The generator's own smoothing is turned off; doSmooth smooths the shapes after
            // generation instead.
            contourGenerator.Smoothen = false;
            contourGenerator.BusyEvent += new TGIS_BusyEvent((sender, e)
                => {
                    int num = (int)e.EndPos;
                    if (num > 0)
                    {
                        if (progress == null)
                        {
                            progress = new ProgressCounter(this.Title + "...", num, true);
                        }
                        else if (progress.Progress != num)
                        {
                            progress.Progress = num;
                        }
                        progress.Increment(1);
                    }
                });
            setMode(contourGenerator);
            return contourGenerator;
        }

        internal static double[] CalculateIntervals(TGIS_LayerPixel lyrDEM, double intervals)
        {
            // A MaxHeight below MinHeight leads to a recalculation of the layer's heights before
            // they are used.
            if (lyrDEM.MaxHeight < lyrDEM.MinHeight)
                lyrDEM.Recalculate();

            return CalculateIntervals(lyrDEM.MinHeight, lyrDEM.MaxHeight, intervals);
        }

        internal static double[] CalculateIntervals(double minHeight, double maxHeight, double intervals)
        {
            // Returns null for an interval of zero or less, or for an empty or inverted height
            // range.
            if (intervals <= 0
                || maxHeight <= minHeight)
                return null;

            List<double> values = new List<double>();
            double value;
            // Counting starts from the interval multiple found by truncating min/interval, and
            // levels are added up to and including maxHeight. For example, min 12.3, max 20 and
            // interval 2.5 give a start of 10 and levels 12.5, 15, 17.5 and 20.
            int i = (int)(minHeight / intervals);
            value = intervals * i;
            while (value < maxHeight)
            {
                value = value + intervals;
                if (value > maxHeight)
                    break;

                // A level is added only if it is strictly above the last one, so a step too small
                // to change the value cannot add duplicates.
                if (values.Count == 0 || value > values[values.Count - 1])
                    values.Add(value);
            }
            return values.ToArray();
        }

        internal static double[] CalculateIntervals(TGIS_LayerPixel lyrDEM, int numSteps)
        {
            if (lyrDEM.MaxHeight < lyrDEM.MinHeight)
                lyrDEM.Recalculate();

            return CalculateIntervals(lyrDEM.MinHeight, lyrDEM.MaxHeight, numSteps);
        }

        internal static double[] CalculateIntervals(double minHeight, double maxHeight, int numSteps)
        {
            // Returns null for 10001 or more steps, or for an empty or inverted range. A step
            // count of zero or less passes this check, and calculateInterval treats it as 1.
            if (numSteps >= 10001 || maxHeight <= minHeight)
                return null;

            double height = maxHeight - minHeight;
            double interval;
            List<double> values = new List<double>();
            double value;
            double roundedValue;
            int decimals;
            interval = calculateInterval(height, numSteps, out decimals);
            // The first level is minHeight rounded to the computed decimals, and it is kept only
            // if it lies above minHeight. Each later level adds the interval to the unrounded
            // running value and is then rounded.
            value = Math.Round(minHeight, decimals);
            if (value > minHeight)
                values.Add(value);

            value = value + interval;
            while (value < maxHeight)
            {
                roundedValue = Math.Round(value, decimals);
                if (values.Count == 0 || roundedValue > values[values.Count - 1])
                {
                    values.Add(roundedValue);
                }
                value = value + interval;
                // The loop stops once numSteps levels exist, even if maxHeight has not been
                // reached.
                if (values.Count == numSteps)
                    break;
            }
            return values.ToArray();
        }

        /// <summary>
        /// Returns height/numSteps passed through RoundToSignificantDigits with 1. Decimals counts
        /// the multiplications by ten that bring |height| to at least 1, for example 2 for 0.05. If
        /// the per-step size needs more, decimals becomes their rounded-up average: 0.05 over 10
        /// steps gives 0.005, which needs 3, so decimals is (2+3+1)/2 = 3. Callers ensure height is
        /// positive, which keeps the loops finite.
        /// </summary>
        private static double calculateInterval(double height, int numSteps, out int decimals)
        {
            decimals = 0;
            double v = Math.Abs(height);
            while (v < 1)
            {
                v *= 10;
                decimals += 1;
            }
            if (numSteps <= 0)
                numSteps = 1;
            double num = AppHelpers.RoundToSignificantDigits(height / numSteps, 1);
            int num4 = 0;
            v = height / (double)numSteps;
            while (v < 1)
            {
                v *= 10;
                num4++;
            }
            if (num4 > decimals)
                decimals = (decimals + num4 + 1) / 2;
            return num;
        }

        private void setMode(TGIS_ContourGenerator contourGenerator)
        {
            // An unrecognised OutputShape leaves the generator's default mode unchanged.
            switch (OutputShape)
            {
                case Txt_Lines:
                    contourGenerator.Mode = TGIS_ContourGeneratorMode.Lines;
                    break;
                case Txt_ClosedLines:
                    contourGenerator.Mode = TGIS_ContourGeneratorMode.LinesClosed;
                    break;
                case Txt_Polygons:
                    contourGenerator.Mode = TGIS_ContourGeneratorMode.Polygons;
                    break;
                case Txt_OverlappingPolygons:
                    contourGenerator.Mode = TGIS_ContourGeneratorMode.SinglePolygons;
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Internal method for testing.
        /// </summary>
        internal void SetIntervals(ContourSettings intervalControl)
        {
            contourSettings = intervalControl;
        }
    }
}
