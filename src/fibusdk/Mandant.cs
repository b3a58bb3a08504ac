/*
 * IDispatch COM interface through which Login and Logout are called, INI values are read and
 * written, and new objects are created, each Neu method returning a bare IDispatch object.
 * Beleg.Lesen and Beleg.Ersetzen take an IDispatch argument named Mandant.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace fibusdk
{
    /// <summary>
    /// Interface Mandant
    /// </summary>
    [ComImport]
    [Guid("4E879FE0-A269-11CE-AB56-00608CDFDCF8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Mandant
    {
        [DispId(3)]
        String Name
        {
            [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(5)]
        DateTime DatumAnfang
        {
            [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(43)]
        String PfadVorjahr
        {
            [DispId(43), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Pfad and Passwort are declared object and marshalled as VARIANT, so the call accepts any
        /// Automation-compatible value for them.
        /// </summary>
        [DispId(8)]
        short Login(Int16 Typ, [MarshalAsAttribute(UnmanagedType.Struct)] object Pfad, [MarshalAsAttribute(UnmanagedType.Struct)] object Passwort);

        [DispId(11)]
        short Logout();

        /// <summary>
        /// The Neu methods return object, so the caller must cast each result to the wanted
        /// interface.
        /// </summary>
        [DispId(9)]
        [return: MarshalAsAttribute(UnmanagedType.IDispatch)]
        object NeuBeleg();

        [DispId(12)]
        [return: MarshalAsAttribute(UnmanagedType.IDispatch)]
        object NeuKonto();

        /// <summary>
        /// Sektion and Key are Int16 numbers, not names; the text crosses as a BSTR both when read
        /// and when written.
        /// </summary>
        [DispId(14)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string IniLesen(Int16 Sektion, Int16 Key);

        [DispId(15)]
        bool IniSchreiben(Int16 Sektion, Int16 Key, [MarshalAs(UnmanagedType.BStr)] string Text);
        [DispId(18)]
        [return: MarshalAsAttribute(UnmanagedType.IDispatch)]
        object NeuOP();

        [DispId(26)]
        [return: MarshalAsAttribute(UnmanagedType.IDispatch)]
        object NeuBuchung();

        [DispId(27)]
        [return: MarshalAsAttribute(UnmanagedType.IDispatch)]
        object NeuPK();
    }



}
