/*
 * WPF binding converters for the approval views. One combines two booleans for a text box, two map
 * an approval state to an image path or a German tooltip, and one turns a file path into the icon
 * Windows associates with that file. The icon converter gets a native handle from shell32 through
 * ExtractAssociatedIcon, copies it into a managed Icon and builds a BitmapSource from it, caching
 * the first PDF icon in a static field. The Convert methods return their input, an empty string or
 * false for a value that does not fit, instead of throwing.
 */
using Welbevik.Archivar.DataExtern.Webservice;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Data;

namespace Archivar.Sage50.Commands.UI.Auxiliary
{
    public class OnelineTextboxMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Returns true only for exactly two values that both parse as false, e.g.
                // "False","False" gives true and "True","False" gives false. Any other count, a
                // null entry or a non-boolean string ends in false.
                if (values != null && values.Count() == 2)
                {
                    var value1 = bool.Parse(values[0].ToString());
                    var value2 = bool.Parse(values[1].ToString());

                    return (!value1 && !value2);
                }
            }
            catch { }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ApprovalToFilePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ApprovalStateEnum state;

            if (value != null && value is ApprovalStateEnum)
            {
                state = (ApprovalStateEnum)value;
            }
            else
            {
                return "";
            }

            // NoApprovalFound and any other unlisted state fall to the question-mark image.
            switch (state)
            {
                case ApprovalStateEnum.Rejected:
                    return @"../Images/Delete.png";
                case ApprovalStateEnum.Approved:
                    return @"../Images/Check.png";
                case ApprovalStateEnum.Waiting:
                    return @"../Images/hourglass.png";
                default:
                    return @"../Images/Question.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    public class ApprovalToTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ApprovalStateEnum state;

            if (value != null && value is ApprovalStateEnum)
            {
                state = (ApprovalStateEnum)value;
            }
            else
            {
                return "";
            }

            // Waiting has no case of its own and falls to the default "Genehmigung ausstehend"
            // text.
            switch (state)
            {
                case ApprovalStateEnum.Rejected:
                    return "Abgelehnt";
                case ApprovalStateEnum.Approved:
                    return "Genehmigt";
                case ApprovalStateEnum.NoApprovalFound:
                    return "Keine Genehmigung gefunden";
                default:
                    return "Genehmigung ausstehend";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    public class FilePathToDefaultIconConverter : IValueConverter
    {
        /// <summary>
        /// Shared by all instances and filled by the first successful conversion of a path ending
        /// in ".pdf"; after that, PDF paths skip the shell call.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapSource pdfIcon = null;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or nonexistent path is passed through unchanged.
            if (value == null || !File.Exists(value.ToString()))
            {
                return value;
            }

            // The extension check is case-sensitive, so ".PDF" files go through the shell each
            // time.
            if (pdfIcon != null && Path.GetExtension(value.ToString()) == ".pdf")
            {
                return pdfIcon;
            }

            try
            {
                // If no icon is found this is null; reading its Handle then throws into the catch
                // below, which returns the path.
                System.Drawing.Icon stIcon = ExtractAssociatedIcon(value.ToString());

                System.Windows.Media.Imaging.BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(stIcon.Handle, System.Windows.Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                if (Path.GetExtension(value.ToString()) == ".pdf")
                {
                    pdfIcon = bitmapSource;
                }

                stIcon.Dispose();

                return bitmapSource;
            }
            catch (Exception) { }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// Throws ArgumentException for null and FileNotFoundException for a missing file. Returns
        /// null for a non-file URI or when the shell finds no icon. A relative path is not a valid
        /// absolute Uri, so it is resolved against the current directory before retrying.
        /// </summary>
        public static System.Drawing.Icon ExtractAssociatedIcon(string filePath)
        {
            int index = 0;

            // Check the input...
            if (filePath == null)
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "'{0}' is not valid for '{1}'", "null", "filePath"), "filePath");

            Uri uri;
            try
            {
                uri = new Uri(filePath);
            }
            catch (UriFormatException)
            {
                filePath = Path.GetFullPath(filePath);
                uri = new Uri(filePath);
            }

            if (uri.IsFile)
            {
                if (!File.Exists(filePath))
                    throw new FileNotFoundException(filePath);

                StringBuilder iconPath = new StringBuilder(260);
                iconPath.Append(filePath);

                // Get the associated large icon
                IntPtr hIcon = SafeNativeMethods.ExtractAssociatedIcon(new HandleRef(null, IntPtr.Zero), iconPath, ref index);

                // If a handle was returned, copy it into a managed Icon that owns its handle,
                // free the shell's handle and return the copy to caller...
                if (hIcon != IntPtr.Zero)
                {
                    var icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
                    SafeNativeMethods.DestroyIcon(hIcon);
                    return icon;
                }
            }

            return null;
        }

        /// <summary>
        /// P/Invoke declarations for ExtractAssociatedIcon from shell32 and DestroyIcon from
        /// user32, which get and free the native icon handle.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        internal static class SafeNativeMethods
        {
            [DllImport("shell32.dll", CharSet = CharSet.Auto)]
            internal static extern IntPtr ExtractAssociatedIcon(HandleRef hInst, StringBuilder iconPath, ref int index);

            [DllImport("user32.dll")]
            internal static extern bool DestroyIcon(IntPtr hIcon);
        }
    }
}
