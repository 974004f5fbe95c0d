/*
 * Embedded COM interface extending _PIData: Snapshot is the dispatch default member, and
 * InterpolatedValues2 returns values sampled between two times. The _VtblGap1_28 method occupies
 * 28 vtable slots, so the members after it land at their offsets in the COM layout; removing or
 * moving it would send early-bound calls to the wrong slot.
 */
namespace PISDK
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [ComImport()]
    [DefaultMember("Snapshot")]
    [Guid("6F8B6B6B-6232-458B-8783-7F73B98CDDC8")]
    [TypeIdentifier()]
    public interface IPIData2 : _PIData {
        
        [DispId(0)]
        PIValue Snapshot {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        void _VtblGap1_28();
        
        /// <summary>
        /// Start, end and interval are marshalled as VARIANTs; filterExp, ShowFiltered and
        /// asynchStatus have defaults, so callers may pass only the first three.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(102)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PIValues InterpolatedValues2([In()] [MarshalAs(UnmanagedType.Struct)] object StartTime, [In()] [MarshalAs(UnmanagedType.Struct)] object EndTime, [In()] [MarshalAs(UnmanagedType.Struct)] object SampleInterval, [In()] [MarshalAs(UnmanagedType.BStr)] string filterExp = "", [In()] FilteredViewConstants ShowFiltered = FilteredViewConstants.fvShowFilteredState, [In()] [MarshalAs(UnmanagedType.Interface)] PISDKCommon.PIAsynchStatus asynchStatus = null);
    }
}
