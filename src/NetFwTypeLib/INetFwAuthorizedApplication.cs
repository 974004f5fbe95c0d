namespace NetFwTypeLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// This interface represents an application that is added to the authorized applications list
    ///             of the firewall profile. </summary>
    [Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")]
    [ComImport()]
    [TypeIdentifier()]
    public interface INetFwAuthorizedApplication {
        
        /// <summary>
        /// Gets and sets the name of the application.</summary>
        [DispId(1)]
        string Name {
            // Each get and set takes its own vtable slot in declaration order, so get must stay
            // before set. The string crosses as a BSTR.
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
        /// Gets and sets the fully qualified name of the application.</summary>
        [DispId(2)]
        string ProcessImageFileName {
            // DispIds serve only late-bound calls. Early-bound calls go by slot position, which
            // the placeholders below keep for Enabled.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Hidden member absent from documentation
        /// </summary>
        [SpecialName]
        void ReservedSlot6();
        
        [SpecialName]
        void ReservedSlot7();
        
        [SpecialName]
        void ReservedSlot8();
        
        [SpecialName]
        void ReservedSlot9();
        
        [SpecialName]
        void ReservedSlot10();
        
        [SpecialName]
        void ReservedSlot11();
        
        /// <summary>
        /// Gets and sets whether the application is enabled as an authorized application in Windows Firewall.</summary>
        [DispId(6)]
        bool Enabled {
            // There is no MarshalAs here because a bool in a COM interface defaults to
            // VARIANT_BOOL, so true crosses as -1.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [param: In()]
            set;
        }
    }
}
