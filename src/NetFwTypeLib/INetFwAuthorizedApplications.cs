namespace NetFwTypeLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Collections;
    
    
    /// <summary>
    /// This interface represents a collection of applications that are authorized to receive traffic as
    ///             an exception to the firewall profile.
    ///             </summary>
    [Guid("644EFD52-CCF9-486C-97A2-39F352570B30")]
    [ComImport()]
    [TypeIdentifier()]
    public interface INetFwAuthorizedApplications : IEnumerable {
        
        /// <summary>
        /// Hidden member absent from documentation
        /// </summary>
        [SpecialName]
        void ReservedSlot1();
        
        /// <summary>
        /// Adds an application to the list of authorized applications.</summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void Add([In()] [MarshalAs(UnmanagedType.Interface)] INetFwAuthorizedApplication app);
        
        /// <summary>
        /// This method removes an application from the list of authorized applications.</summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void Remove([In()] [MarshalAs(UnmanagedType.BStr)] string imageFileName);
        
        /// <summary>
        /// Hidden member absent from documentation
        /// </summary>
        [SpecialName]
        void ReservedSlot2();
        
        /// <summary>
        /// This members returns the enumerator for collection of authorized applications.</summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cus" +
            "tomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "")]
        System.Collections.IEnumerator GetEnumerator();
    }
}
