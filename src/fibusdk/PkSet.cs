/*
 * IDispatch COM interface with a read-write Bezeichnung string and Lesen by PkNr.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace fibusdk
{
    /// <summary>
    /// Interface PkSet
    /// </summary>
    [ComImport]
    [Guid("2B20CF81-136C-11CF-A516-0000E8A00140")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface PkSet
    {
        [DispId(9)]
        String Bezeichnung
        {
            [DispId(9), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(9), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Takes an int PkNr, the type Buchung.PkNr and OpSet.PkNr have, so their values pass
        /// unchanged.
        /// </summary>
        [DispId(27)]
        Int16 Lesen(int PkNr);
    }
}
