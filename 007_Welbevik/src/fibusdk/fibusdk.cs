using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace fibusdk
{
    /// <summary>
    /// Late-bound dispatch interfaces; the DispId values must match the ledger's type library or
    /// calls reach the wrong member.
    /// </summary>
    [ComImport]
    [Guid("276ef2e0-e21b-11ce-ab56-00608cdfdcf8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Buchung
    {
        [DispId(32)]
        string DocId { [DispId(32), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(32), MethodImpl(MethodImplOptions.InternalCall)] set; }
    }

    [ComImport]
    [Guid("4e879fe1-a269-11ce-ab56-00608cdfdcf8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Beleg
    {
        [DispId(27)]
        string LastUserChanged { [DispId(27), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(27), MethodImpl(MethodImplOptions.InternalCall)] set; }

        /// <summary>
        /// PreserveSig returns the raw result instead of throwing, so callers must check the
        /// numbers themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Buchung(short Index);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(15)]
        short Ersetzen([MarshalAs(UnmanagedType.IDispatch)] object Mandant);

        /// <summary>
        /// Lesen returns 0 on success, which is the only value BelegeHandler treats as a successful
        /// read.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(13)]
        short Lesen(int BelegNr, [MarshalAs(UnmanagedType.IDispatch)] object Mandant);
    }

    [ComImport]
    [Guid("4e879fe0-a269-11ce-ab56-00608cdfdcf8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Mandant
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(11)]
        short Logout();

        /// <summary>
        /// Path and password are passed as VARIANTs, which is why they are typed object and
        /// marshalled as Struct.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(8)]
        short Login(short Typ, [MarshalAs(UnmanagedType.Struct)] object Pfad, [MarshalAs(UnmanagedType.Struct)] object Passwort);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object NeuBeleg();
    }
}
