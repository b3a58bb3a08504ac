using System.Runtime.InteropServices;

namespace fibusdk
{
    /// <summary>
    /// Interface of the Mandant coclass (CLSID 5C918D20-4120-101C-93C6-0000E8A00140) as MandantObj
    /// creates it.
    /// </summary>
    [ComImport]
    [Guid("4E879FE0-A269-11CE-AB56-00608CDFDCF8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface OMandant : Mandant
    {
    }
}
