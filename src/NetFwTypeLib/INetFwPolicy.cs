namespace NetFwTypeLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// This interface object is the policy describing firewall exceptions.
    ///             </summary>
    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    [ComImport()]
    [TypeIdentifier()]
    public interface INetFwPolicy {
        
        /// <summary>
        /// Gets the active firewall profile currently in use for the local computer.</summary>
        [DispId(1)]
        INetFwProfile CurrentProfile {
            // The interface defaults to dual, so this getter occupies the first slot after the
            // IDispatch methods.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
