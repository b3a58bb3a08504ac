/*
 * IDispatch COM interface over OpNr, PkNr, a date, ZahlungslaufNr and several decimal amounts,
 * with Lesen by OpNr string and LesenRel and SetIndex taking Int16 codes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace fibusdk
{
    /// <summary>
    /// Interface OpSet 
    /// </summary>
    [ComImport]
    [Guid("30A059E1-142E-11CF-A516-0000E8A00140")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface OpSet
    {
        /// <summary>
        /// BetragFakturaFW (DispId 5) is declared before BetragFaktura (DispId 4); only the DispId,
        /// not the position, selects the member.
        /// </summary>
        [DispId(5)]
        decimal BetragFakturaFW
        {
            [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(11)]
        DateTime Datum
        {
            [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(4)]
        decimal BetragFaktura
        {
            [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
            set;

        }

        [DispId(16)]
        String OpNr
        {
            [DispId(16), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(16), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(17)]
        int PkNr
        {
            [DispId(17), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(17), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// OpNr crosses as a BSTR, the same string type as Buchung.OpNr.
        /// </summary>
        [DispId(27)]
        Int16 Lesen([MarshalAs(UnmanagedType.BStr)] string OpNr);

        [DispId(28)]
        Int16 LesenRel(Int16 Wie);

        [DispId(32)]
        Int16 SetIndex(Int16 Code);

        /// <summary>
        /// Being Int16, ZahlungslaufNr is limited to −32768 through 32767.
        /// </summary>
        [DispId(39)]
        Int16 ZahlungslaufNr
        {
            [DispId(39), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(39), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// LzBetrag uses DispId 40, which on Buchung belongs to LastUserChanged, another sign that
        /// DispIds are per interface.
        /// </summary>
        [DispId(40)]
        decimal LzBetrag
        {
            [DispId(40), MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(40), MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }
}
