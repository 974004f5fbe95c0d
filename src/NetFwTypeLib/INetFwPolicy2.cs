namespace NetFwTypeLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// This interface object describes the currently active profile and firewall rules. This represents
    ///             Windows Firewall settings that are applicable to the local computer.</summary>
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [ComImport()]
    [TypeIdentifier()]
    public interface INetFwPolicy2 {
        
        /// <summary>
        /// Hidden member absent from documentation
        /// </summary>
        [SpecialName]
        void ReservedSlot11();
        
        /// <summary>
        /// Gets the collection of firewall rules affecting the system.</summary>
        [DispId(7)]
        INetFwRules Rules {
            // The placeholder above stands before Rules so that this getter lands in its own slot.
            // DispId 7 matters only to late-bound callers.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
