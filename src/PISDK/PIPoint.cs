/*
 * Embedded COM interface for a point: Name, with DispId 0, is its default member, and Data, with
 * DispId 10, returns the point's PIData object.
 */
namespace PISDK
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [Guid("72AE6733-602E-11D1-BD64-0060B0290178")]
    [ComImport()]
    [DefaultMember("Name")]
    [TypeIdentifier()]
    public interface PIPoint {
        
        [DispId(0)]
        string Name {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Occupies 8 vtable slots so that Data sits at its COM offset; removing or moving it would
        /// misroute early-bound calls.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void _VtblGap1_8();
        
        [DispId(10)]
        PIData Data {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(10)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
