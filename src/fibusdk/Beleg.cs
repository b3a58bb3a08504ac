/*
 * IDispatch-only COM interface, so each call goes through Invoke with the listed DispId, which
 * must match the server's; Buchung returns a bare IDispatch object, and Lesen and Ersetzen take an
 * IDispatch argument named Mandant.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace fibusdk
{
    /// <summary>
    /// Interface Beleg
    /// </summary>
    [ComImport]
    [Guid("4E879FE1-A269-11CE-AB56-00608CDFDCF8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Beleg
    {
        [DispId(3)]
        short AnzBuchungen();

        [DispId(27)]
        String LastUserChanged
        {
            [DispId(27), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(27), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Index is a short, so it cannot exceed 32767.
        /// </summary>
        [DispId(12)]
        [return: MarshalAsAttribute(UnmanagedType.IDispatch)]
        object Buchung(short Index);

        [DispId(13)]
        short Lesen(int BelegNr, [MarshalAs(UnmanagedType.IDispatch)] object Mandant);

        [DispId(15)]
        short Ersetzen([MarshalAs(UnmanagedType.IDispatch)] object Mandant);
    }
}
