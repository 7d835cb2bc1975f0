/*
 * Declares the native imaging calls the art helpers use and turns each failing status into an
 * exception. The private DllImport entry points end in _A, and the public wrappers with the native
 * names pass the arguments through and hand the returned status to IGException.IGErrorCheck.
 * IGCoreHelper reads an image's resolution through the one internal entry point, and IGException
 * turns a non-zero status into a typed error.
 */
namespace GalraNo.Engine.ImageProcessor
{
    using System;
    using System.Runtime.InteropServices;
    using GalraNo.ImagingControl;

    /// <summary>
    /// The rest of the native core interop the art helpers call. Only the enum members callers
    /// name are listed; the native values of the others are not in the sources.
    /// </summary>
    public partial class IGCore
    {
        /// <summary>
        /// These enums have no members, so a value of them is only a cast number.
        /// </summary>
        public enum enumIGDsplAliasModes : int { }
        public enum enumIGColorSpaceIDs : int { }
        public enum enumIGFormats : int { }
        public enum enumIGMETADItemType : int { }
        public enum enumIGSysDataType : int { }
        public enum enumRotateValue : int { }

        public enum enumIGDIBExportFormats : int
        {
            IG_DIB_EXPORT_FORMAT_IG_LEGACY
        }

        /// <summary>
        /// ref lets the native code write the export size into the caller's int.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_image_DIB_export_size_calc")]
        private extern static int IG_image_DIB_export_size_calc_A(IntPtr imageGearHandle, ref int lpSize, [MarshalAs(UnmanagedType.LPStruct)]AT_DIB_EXPORT_OPTIONS options);

        [DllImport("igCORE18d.dll", EntryPoint = "IG_image_DIB_export")]
        private extern static int IG_image_DIB_export_A(IntPtr imageGearHandle, IntPtr lpBuffer, int nSize, [MarshalAs(UnmanagedType.LPStruct)]AT_DIB_EXPORT_OPTIONS options);

        /// <summary>
        /// [In, Out] copies the points array to the native call and copies the changed points back.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_dspl_image_to_device")]
        private extern static int IG_dspl_image_to_device_A(IntPtr imageGearHandle, uint dwGrpID, IntPtr hWnd, IntPtr hDC, [In, Out] AT_POINT[] lpPoints, int nCount);

        [DllImport("igCORE18d.dll", EntryPoint = "IG_image_dimensions_get")]
        private extern static int IG_image_dimensions_get_A(IntPtr imageGearHandle, ref uint lpWidth, ref uint lpHeight, ref uint lpBitsPerPixel);

        /// <summary>
        /// This entry point is internal, unlike the others, so IGCoreHelper can call it directly.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_image_resolution_get")]
        internal extern static int IG_image_resolution_get_A(IntPtr imageGearHandle, ref int lpXNumerator, ref int lpXDenominator, ref int lpYNumerator, ref int lpYDenominator, ref int lpUnits);

        /// <summary>
        /// Each wrapper throws on failure instead of returning the status.
        /// </summary>
        public static void IG_image_DIB_export_size_calc(IntPtr imageGearHandle, ref int lpSize, AT_DIB_EXPORT_OPTIONS options)
        {
            IGException.IGErrorCheck(IG_image_DIB_export_size_calc_A(imageGearHandle, ref lpSize, options));
        }

        public static void IG_image_DIB_export(IntPtr imageGearHandle, IntPtr lpBuffer, int nSize, AT_DIB_EXPORT_OPTIONS options)
        {
            IGException.IGErrorCheck(IG_image_DIB_export_A(imageGearHandle, lpBuffer, nSize, options));
        }

        public static void IG_dspl_image_to_device(IntPtr imageGearHandle, uint dwGrpID, IntPtr hWnd, IntPtr hDC, AT_POINT[] lpPoints, int nCount)
        {
            IGException.IGErrorCheck(IG_dspl_image_to_device_A(imageGearHandle, dwGrpID, hWnd, hDC, lpPoints, nCount));
        }

        public static void IG_image_dimensions_get(IntPtr imageGearHandle, ref uint lpWidth, ref uint lpHeight, ref uint lpBitsPerPixel)
        {
            IGException.IGErrorCheck(IG_image_dimensions_get_A(imageGearHandle, ref lpWidth, ref lpHeight, ref lpBitsPerPixel));
        }
    }

    public static class IGCoreHelper
    {
        /// <summary>The image's stored resolution, each axis as numerator over denominator.</summary>
        public static void GetDpi(IntPtr imageGearHandle, ref float xDpi, ref float yDpi)
        {
            // These are defaults for the call; IGErrorCheck throws on a failed status, so the
            // values are used only after a successful read.
            int xNum = 0, xDen = 1, yNum = 0, yDen = 1, units = 0;
            IGException.IGErrorCheck(IGCore.IG_image_resolution_get_A(imageGearHandle, ref xNum, ref xDen, ref yNum, ref yDen, ref units));
            // A zero denominator yields 0 instead of Infinity or NaN; 7200 over 24 gives 300, and
            // so does 300 over 1.
            xDpi = xDen == 0 ? 0 : (float)xNum / xDen;
            yDpi = yDen == 0 ? 0 : (float)yNum / yDen;
        }
    }

    /// <summary>A failure status returned by a native imaging call.</summary>
    public class IGException : ImagingException
    {
        /// <summary>
        /// The message holds the status's enum name, or its number when the enum has no name for
        /// that value.
        /// </summary>
        public IGException(IGCore.enumIGErrors error) : base("Imaging call failed: " + error, "error", error)
        {
        }

        /// <summary>Throws unless the status is IGE_SUCCESS (0).</summary>
        public static void IGErrorCheck(int status)
        {
            // Any non-zero status throws, with the int cast to the enum as it stands.
            if (status != (int)IGCore.enumIGErrors.IGE_SUCCESS)
                throw new IGException((IGCore.enumIGErrors)status);
        }
    }
}
