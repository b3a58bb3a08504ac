/*
 * IDispatch COM interface with Lesen taking a KontoNr string as BSTR and a read-write FwID.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace fibusdk
{
    /// <summary>
    /// Interface Konto
    /// </summary>

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("5F82E0E0-A4E2-11CE-AB56-00608CDFDCF8")]
    public interface Konto
    {
        [DispId(30)]
        short Lesen([MarshalAs(UnmanagedType.BStr)] string KontoNr);

        /// <summary>
        /// Only the property carries DispId 14; its accessors have none, unlike the other
        /// interfaces.
        /// </summary>
        [DispId(14)]
        string FwID { [MethodImpl(MethodImplOptions.InternalCall)]get; [MethodImpl(MethodImplOptions.InternalCall)]set; }

    }
}
