/*
 * Lets scripts read a link's end nodes and reconnect it. For the active project, a change is made
 * on the map shape through ShapeMeasures.ReconnectLink, which can reject it with an error message;
 * for other projects only the model's node field changes.
 */
using System;

namespace PCSWMM.Scripts
{
    public class PyLink:PyVisualObject
    {
        internal TLink TheLink;
        #region Properties

        public string InletNode
        {
            get { return TheLink.Node1; }
            // Assigning the current name does nothing. For the active project, a failed
            // reconnection throws its error text before the shape field is set. AppendShapeSlope
            // is called for pipes, then the viewer and status refresh.
            set {
                if (value!=TheLink.Node1)
                {
                    PyValidate.CheckName(value);
                    if (IsCurrentProject)
                    {
                        var _shp = TheLink.GetLinkShape();
                        if (!ShapeMeasures.ReconnectLink(_shp, TheLink.ObjType, TheLink.ID, ((int)TLink.TConstants.InletNode), value, out string _err)) throw new Exception(_err);
                        PyValidate.SetField(_shp, "InletNode", value);
                        var _main1 = AppContext.MainForm;
                        if (TheLink.IsPipe) _main1.AppendShapeSlope(_shp, null);
                        _main1.RefreshViewer();
                        _main1.RefreshStatusSafe(true);
                    }
                    else
                        TheLink.Node1 = value; 
                }
            }
        }


        public string OutletNode
        {
            get { return TheLink.Node2; }
            // Mirrors InletNode for the outlet end, passing the OutletNode constant to
            // ReconnectLink.
            set {
                if (value != TheLink.Node2)
                {
                    PyValidate.CheckName(value);
                    if (IsCurrentProject)
                    {
                        var _shp = TheLink.GetLinkShape();
                        if (!ShapeMeasures.ReconnectLink(_shp, TheLink.ObjType, TheLink.ID, ((int)TLink.TConstants.OutletNode), value, out string _err)) throw new Exception(_err);
                        PyValidate.SetField(_shp, "OutletNode", value);
                        var _main1 = AppContext.MainForm;
                        if (TheLink.IsPipe) _main1.AppendShapeSlope(_shp, null);
                        _main1.RefreshViewer();
                        _main1.RefreshStatusSafe(true);
                    }
                    else
                        TheLink.Node2 = value;
                }
            }
        }

        #endregion
        internal PyLink(TLink aLink, TBaseProject baseProject):base(aLink, baseProject)
        {
            TheLink = aLink;
        }

        /// <summary>
        /// Returns the link ID, or null when no link is wrapped.
        /// </summary>
        public override string ToString()
        {
            return TheLink?.ID;
        }
    }
}
