/*
 * Declares read-write and read-only properties of a COM object plus LesenRel and SetIndex, all
 * reached late-bound through IDispatch by DispId. Because calls go through Invoke and not a
 * vtable, member order doesn't matter, but each DispId must stay exactly as it is; the numbers
 * have gaps and are not sequential, so they cannot be renumbered.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace fibusdk
{
    /// <summary>
    /// Interface Buchung
    /// </summary>
    [ComImport]
    [Guid("276EF2E0-E21B-11CE-AB56-00608CDFDCF8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Buchung
    {
        [DispId(1)]
        int BelegNr
        {
            [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(3)]
        decimal Betrag
        {
            [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(4)]
        decimal BetragFW
        {
            [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Only a getter is declared, so assigning LastUserChanged doesn't compile, unlike the
        /// read-write one on Beleg.
        /// </summary>
        [DispId(40)]
        String LastUserChanged
        {
            [DispId(40), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(7)]
        String Code
        {
            [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// DateTime crosses COM as an OLE Automation DATE.
        /// </summary>
        [DispId(8)]
        DateTime Datum
        {
            [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// IstHaben and IstErsteBOP are bools, carried as VARIANT_BOOL over IDispatch.
        /// </summary>
        [DispId(13)]
        bool IstHaben
        {
            [DispId(13), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(13), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(31)]
        bool IstErsteBOP
        {
            [DispId(31), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(31), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(14)]
        String KontoNr
        {
            [DispId(14), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(14), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// OpNr is a string here, matching OpSet.OpNr and the argument of OpSet.Lesen.
        /// </summary>
        [DispId(16)]
        String OpNr
        {
            [DispId(16), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(16), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// PkNr is an int, the same type OpSet.PkNr and PkSet.Lesen use, so values pass between
        /// them unchanged.
        /// </summary>
        [DispId(17)]
        int PkNr
        {
            [DispId(17), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(17), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// LesenRel and SetIndex use DispIds 26 and 27 here but 28 and 32 on OpSet; numbers are per
        /// interface and must not be copied across.
        /// </summary>
        [DispId(26)]
        short LesenRel(Int16 Wie);

        [DispId(20)]
        String Text
        {
            [DispId(20), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(20), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(22)]
        Int16 Ursprung
        {
            [DispId(22), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(22), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        [DispId(27)]
        short SetIndex(short Code);

        [DispId(32)]
        String DocId
        {
            [DispId(32), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(32), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }
}
