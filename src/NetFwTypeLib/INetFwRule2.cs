namespace NetFwTypeLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// This interface object represents a specific network traffic rule. 
    ///             NOTE: This interface is supported in Windows Vista and later.</summary>
    [Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C")]
    [ComImport()]
    [TypeIdentifier()]
    public interface INetFwRule2 : INetFwRule {
        
        /// <summary>
        /// Hidden member absent from documentation
        /// </summary>
        [SpecialName]
        void ReservedSlot4();
        
        /// <summary>
        /// Gets and sets the list of fully qualified application names that are bound to this rule.</summary>
        [DispId(3)]
        string ApplicationName {
            // This is redeclared rather than inherited because a derived COM interface's slots
            // come only from its own declarations. ReservedSlot4 positions this getter in
            // INetFwRule2's table.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
