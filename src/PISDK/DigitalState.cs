/*
 * Embedded COM interface with one read-only Name; DefaultMember and DispId 0 make Name the value
 * that late binding or default-property access returns.
 */
namespace PISDK
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [Guid("E56BEEA7-60FB-11D1-BD64-0060B0290178")]
    [ComImport()]
    [DefaultMember("Name")]
    [TypeIdentifier()]
    public interface DigitalState {
        
        [DispId(0)]
        string Name {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
