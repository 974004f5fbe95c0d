/*
 * Selects shapes on a named map vector layer using a query expression, and produces the equivalent
 * Python call text for a script. Run looks up the layer, optionally clears its selection, and
 * selects the matching shape ids. It then refreshes or switches the current layer and records the
 * count in ShpSelected. Failures are reported through SetError instead of being thrown.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

using PCSWMM;

namespace PCSWMM.Scripts
{
    class ScriptSelect : ScriptBase
    {
        private string lyrName;
        private string query;
        bool clearSelection;

        /// <summary>
        /// Number of shapes selected by the last Run; 0 when the query matched nothing.
        /// </summary>
        internal int ShpSelected { get; private set; }

        internal ScriptSelect(string lyrName, string query, bool clearSelection)
        {
            this.lyrName = lyrName;
            this.query = query;
            this.clearSelection = clearSelection;
        }

        internal override string GetMethodBody()
        {
            // The bool is formatted as True or False, which are valid Python literals.
            return "pcpy" + string.Format(".Map.select('{0}', '{1}', {2})", escapePy(lyrName), escapePy(query), clearSelection);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again: a'b becomes a\'b. A null value stays null.
        /// </summary>
        private static string escapePy(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        internal override void Run()
        {
            FormMain main = AppContext.MainForm;

            try
            {
                //check layer
                TGIS_LayerVector lyr = (TGIS_LayerVector)main.ViewerWnd.Get(lyrName);
                // A missing layer is reported with a localized message and nothing is selected.
                if (lyr == null)
                {
                    SetError(string.Format(Localizer2.GetLocalizedString("1924"), lyrName));
                    return;
                }

                //deselect all
                if (clearSelection)
                {
                    lyr.DeselectAll();
                }

                //query
                List<long> list = VectorLayerExtensions.GetShapeIdsByExpression(lyr, query);
                // With no matches the selection is left as it is (already cleared if requested),
                // and Run reports no error.
                if (list.Count == 0)
                {
                    this.ShpSelected = 0;
                    return;
                }

                VectorLayerExtensions.SetShapesSelected(lyr, list, true);

                // The attribute view is refreshed if the layer is already current; otherwise the
                // layer is made current.
                if (main.GetCurrentLayer() == lyr)
                {
                    main.RefreshAttributesAsync();
                }
                else
                {
                    main.SetCurrentLayer(lyr);
                }

                this.ShpSelected = list.Count;
                return;
            }
            catch (Exception error)
            {
                // Errors are also caught here, including an InvalidCastException when the named
                // layer is not a vector layer.
                SetError(error.Message);
            }
        }
    }
}
