/*
 * Wraps the WPF data object of a drop so that Outlook attachments can be read as names and
 * streams. GetData answers the two Outlook formats itself and passes any other format to the
 * wrapped object. Contents are fetched by attachment index through the COM side of the same
 * object. Each medium is copied into a MemoryStream and then released.
 */
namespace Welbevik.Archivar.UI.Auxiliary
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.ComTypes;
  using System.Text;
  using System.Windows;

  /// <summary>
  /// Reads the attachments that Outlook drops: "FileGroupDescriptor" gives their names (FILEGROUPDESCRIPTORA),
  /// "FileContents" their contents, one medium per index.
  /// </summary>
  public class OutlookDataObject
  {
    private const int DescriptorSize = 332;
    private const int NameOffset = 72;
    private readonly System.Windows.IDataObject _data;

    public OutlookDataObject(System.Windows.IDataObject data)
    {
      _data = data;
    }

    public object GetData(string format)
    {
      if (format == "FileGroupDescriptor")
        return GetFileNames();
      // The descriptor is read again for the count, so there is one stream per name, in the same
      // order as the names.
      if (format == "FileContents")
        return Enumerable.Range(0, GetFileNames().Length).Select(GetContents).ToArray();
      return _data.GetData(format);
    }

    private string[] GetFileNames()
    {
      var bytes = ((MemoryStream)_data.GetData("FileGroupDescriptor")).ToArray();
      // The first four bytes hold the number of descriptors that follow.
      var count = BitConverter.ToInt32(bytes, 0);
      return Enumerable.Range(0, count).Select(i =>
      {
        // Descriptors follow the count in 332-byte steps, with the name 72 bytes into each; for
        // index 1 the name starts at 4 + 332 + 72 = 408.
        var start = 4 + i * DescriptorSize + NameOffset;
        // The name ends at its first zero byte within 260 bytes; if there is none, all 260 bytes
        // are taken.
        var end = Array.IndexOf(bytes, (byte)0, start, 260);
        return Encoding.Default.GetString(bytes, start, (end < 0 ? start + 260 : end) - start);
      }).ToArray();
    }

    private Stream GetContents(int index)
    {
      var format = new FORMATETC
      {
        cfFormat = (short)DataFormats.GetDataFormat("FileContents").Id,
        dwAspect = DVASPECT.DVASPECT_CONTENT,
        lindex = index,
        tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_HGLOBAL
      };
      ((System.Runtime.InteropServices.ComTypes.IDataObject)_data).GetData(ref format, out STGMEDIUM medium);
      var result = new MemoryStream();
      try
      {
        if (medium.tymed == TYMED.TYMED_ISTREAM)
        {
          var stream = (IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
          stream.Stat(out STATSTG stat, 1);
          var buffer = new byte[stat.cbSize];
          stream.Read(buffer, buffer.Length, IntPtr.Zero);
          result.Write(buffer, 0, buffer.Length);
        }
        else
        {
          // Any medium other than a stream is read as global memory: its size is taken, then the
          // locked block is copied.
          var size = (int)GlobalSize(medium.unionmember);
          var buffer = new byte[size];
          Marshal.Copy(GlobalLock(medium.unionmember), buffer, 0, size);
          GlobalUnlock(medium.unionmember);
          result.Write(buffer, 0, size);
        }
      }
      finally
      {
        // The medium is released even when copying fails; the data lives on in the MemoryStream.
        ReleaseStgMedium(ref medium);
      }
      // Rewinding lets the caller read from the start.
      result.Position = 0;
      return result;
    }

    [DllImport("kernel32.dll")] private static extern IntPtr GlobalLock(IntPtr hMem);
    [DllImport("kernel32.dll")] private static extern bool GlobalUnlock(IntPtr hMem);
    [DllImport("kernel32.dll")] private static extern UIntPtr GlobalSize(IntPtr hMem);
    [DllImport("ole32.dll")] private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);
  }
}
