/*
 * Filter display options, passed as ShowFiltered to IPIData2.InterpolatedValues2, where
 * fvShowFilteredState is the default.
 */
namespace PISDK
{
    using System.Runtime.InteropServices;
    
    
    [TypeIdentifier("0ee075ce-8c31-11d1-bd73-0060b0290178", "PISDK.FilteredViewConstants")]
    public enum FilteredViewConstants {
        fvShowFilteredState = 0,
        fvRemoveFiltered = 1,
        fvUseExpressionTimes = 2,
    }
}
