namespace NetFwTypeLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// This interface describes the Windows Firewall manager object.</summary>
    [Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    [ComImport()]
    [TypeIdentifier()]
    public interface INetFwMgr {
        
        /// <summary>
        /// Gets the local firewall policy.</summary>
        [DispId(1)]
        INetFwPolicy LocalPolicy {
            // The returned pointer comes back wrapped in a runtime callable wrapper that holds a
            // COM reference to the policy object.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
