using Gigasoft.ProEssentials;

namespace PCSWMM
{
    public partial class AttributesControl
    {
        /// <summary>The conveyance chart under a conduit profile graph; made with the first graph shown.</summary>
        internal ConveyanceSlot conveyanceSlot = new ConveyanceSlot();

        internal class ConveyanceSlot
        {
            private ConveyanceGraphView view;

            /// <summary>True when the chart shows the relative (min-station aligned) view.</summary>
            internal bool IsRelativeView() => view != null && view.IsRelativeViewChecked();

            internal void ShowConveyance(Pesgo chart, ConduitProfile profile)
            {
                if (view == null)
                {
                    view = new ConveyanceGraphView(chart);
                }
                view.Bind(chart, profile);
            }
        }
    }
}
