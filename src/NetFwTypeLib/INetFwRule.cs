namespace NetFwTypeLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// This interface object represents a specific network traffic rule.</summary>
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [ComImport()]
    [TypeIdentifier()]
    public interface INetFwRule {
        
        /// <summary>
        /// Gets and sets the name of the firewall rule as a user readable string.</summary>
        [DispId(1)]
        string Name {
            // Each get and set is its own vtable slot in declaration order, so accessors and
            // placeholders must not be reordered or removed.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Hidden member absent from documentation
        /// </summary>
        [SpecialName]
        void ReservedSlot2();
        
        /// <summary>
        /// Gets and sets the list of fully qualified application names that are bound to this rule.</summary>
        [DispId(3)]
        string ApplicationName {
            // The placeholders around this property keep it, Enabled and Action at their slots.
            // DispIds 3, 14 and 18 serve only late binding.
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
        
        /// <summary>
        /// Hidden member absent from documentation
        /// </summary>
        [SpecialName]
        void ReservedSlot20();
        
        /// <summary>
        /// Gets and sets whether the rule is presently enabled to effect traffic.</summary>
        [DispId(14)]
        bool Enabled {
            // This uses default VARIANT_BOOL marshalling, so true crosses as -1 rather than 1.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Hidden member absent from documentation
        /// </summary>
        [SpecialName]
        void ReservedSlot6();
        
        /// <summary>
        /// Gets and sets whether the matching traffic should allow or block packets.</summary>
        [DispId(18)]
        NET_FW_ACTION_ Action {
            // NET_FW_ACTION_ crosses as a plain integer: block is 0 and allow is 1. The MAX value
            // 2 is not an action.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(18)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(18)]
            [param: In()]
            set;
        }
    }
}
