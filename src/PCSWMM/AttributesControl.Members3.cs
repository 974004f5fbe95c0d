using Gigasoft.ProEssentials;

namespace PCSWMM
{
    public partial class AttributesControl
    {
        /// <summary>The conveyance chart under a conduit profile graph; made with the first graph shown.</summary>
        internal ConveyanceSlot class678_0 = new ConveyanceSlot();

        internal class ConveyanceSlot
        {
            private ConveyanceGraphView view;

            /// <summary>True when the chart shows the relative (min-station aligned) view.</summary>
            internal bool method_1() => view != null && view.IsRelativeViewChecked();

            internal void method_2(Pesgo chart, ConduitProfile profile)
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
