/*
 * Declares managed counterparts of a native imaging library exported from igCORE18d.dll:
 * enumerations of its integer codes, private P/Invoke entry points, public wrappers, callback
 * delegate types and sequential-layout classes that mirror native structures. Each public method
 * forwards its arguments to the matching extern and hands the returned status to
 * IGException.IGErrorCheck, so results come back only through ref parameters and reference-type
 * arguments the native side fills. Enumeration values and structure field order form the binary
 * contract with the library, so renumbering a member or reordering a field changes what native
 * code sees. Several structures also convert to and from System.Drawing types (Rectangle, Point,
 * Color, Font). A colour-space converter handle must be created, then applied, then destroyed, in
 * that order.
 */
using System;
using System.Drawing;
using System.Text;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using GalraNo.ImagingControl;

namespace GalraNo.Engine.ImageProcessor
{
    public partial class IGCore
    {
        #region typedef enum

        /// <summary>
        /// Implicit values 0 and 1, passed straight to IG_IP_contrast_invert as nMethodMode, so the
        /// member order is the number the native call receives.
        /// </summary>
        public enum enumContrast : int
        {
            IG_CONTRAST_PALETTE,
            IG_CONTRAST_PIXEL
        }

        /// <summary>
        /// Implicit values run 0 to 5 in declaration order; inserting a member shifts every later
        /// value.
        /// </summary>
        public enum enumControlNRAOpt : int
        {
            IG_CONTROL_NR_ROI_DIB,
            IG_CONTROL_NR_ROI_REFERENCE_POINT,
            IG_CONTROL_NR_ROI_CONDITION,
            IG_CONTROL_NR_ROI_REFERENCE_POINT_LEFT,
            IG_CONTROL_NR_ROI_REFERENCE_POINT_TOP,
            IG_CONTROL_NR_ROI_VALIDATE
        }

        /// <summary>
        /// Numbering starts at 1 with no zero member, so default(enumBatchCBType) is 0 and matches
        /// no name.
        /// </summary>
        public enum enumBatchCBType : int
        {
            IG_BATCHCB_BEFORE_OPEN = 1,
            IG_BATCHCB_BEFORE_SAVE = 2,
        }

        /// <summary>
        /// USE_SRC_NAME is zero, the value when no flag is set; the others are single bits combined
        /// with |, for example MP_TO_MP | RECURSIVE gives 3.
        /// </summary>
        public enum enumBatchProc : int
        {
            IG_BATCH_USE_SRC_NAME = 0x0000,
            IG_BATCH_MP_TO_MP = 0x0001,
            IG_BATCH_RECURSIVE = 0x0002,
        }

        public enum enumColorComp : int
        {
            IG_COLOR_COMP_R = 0x1,
            IG_COLOR_COMP_G = 0x2,
            IG_COLOR_COMP_B = 0x4,
            IG_COLOR_COMP_RGB = 0x7,
            IG_COLOR_COMP_I = 0x10,
            IG_COLOR_COMP_C = 0x20,
            IG_COLOR_COMP_M = 0x40,
            IG_COLOR_COMP_Y = 0x80,
            IG_COLOR_COMP_K = 0x100,
            IG_COLOR_COMP_CMYK = 0x1e0,
        }

        /// <summary>
        /// Sequential codes 1 to 3, not bit flags, so each value names one attribute rather than a
        /// combination.
        /// </summary>
        public enum enumColorProfileAttr : int
        {
            IG_GUI_DATA_COLOR_COMPONENT = 0x0001,
            IG_GUI_DATA_COLORPROFILE_STYLE = 0x0002,
            IG_GUI_DATA_COLORPROFILE_IMGHWND = 0x0003,
        }

        /// <summary>
        /// The low byte holds STACK, SEPARATE and OVERLAID as bits 0x1, 0x2 and 0x4, while TRACK
        /// and XY sit above it. MASK is -256, the 32-bit pattern 0xFFFFFF00, so style &amp; MASK
        /// keeps only bits from 0x100 up: (STACK | TRACK) is 0x101, and 0x101 &amp; MASK gives
        /// 0x100.
        /// </summary>
        public enum enumColorProfileStyle : int
        {
            IG_GUI_COLORPROFILE_STYLE_STACK = 0x0001,
            IG_GUI_COLORPROFILE_STYLE_SEPARATE = 0x0002,
            IG_GUI_COLORPROFILE_STYLE_OVERLAID = 0x0004,
            IG_GUI_COLORPROFILE_STYLE_TRACK = 0x100,
            IG_GUI_COLORPROFILE_STYLE_XY = 0x200,
            IG_GUI_COLORPROFILE_STYLE_MASK = -256,
        }

        public enum enumColorSpace : int
        {
            IG_CONVERT_TO_RGB = 0x1,
            IG_FULL_SUPPORT = 0x2,
        }

        /// <summary>
        /// Eight points numbered clockwise from N = 1 to NW = 8, with no zero member.
        /// </summary>
        public enum enumCompass : int
        {
            IG_COMPASS_N = 0x1,
            IG_COMPASS_NE = 0x2,
            IG_COMPASS_E = 0x3,
            IG_COMPASS_SE = 0x4,
            IG_COMPASS_S = 0x5,
            IG_COMPASS_SW = 0x6,
            IG_COMPASS_W = 0x7,
            IG_COMPASS_NW = 0x8,
        }

        public enum enumBlend : int
        {
            IG_BLEND_OVER,
            IG_BLEND_IN,
            IG_BLEND_HELD_OUT,
            IG_BLEND_LINEAR
        }

        /// <summary>
        /// Only ADD is set explicitly; the rest count up from it, so SUB is 2, DIVIDE 4, XOR 7 and
        /// OVER 10. Inserting a member renumbers all that follow.
        /// </summary>
        public enum enumArithmetic : int
        {
            IG_ARITH_ADD = 0x1,
            IG_ARITH_SUB,
            IG_ARITH_MULTI,
            IG_ARITH_DIVIDE,
            IG_ARITH_AND,
            IG_ARITH_OR,
            IG_ARITH_XOR,
            IG_ARITH_ADD_SIGN_CENTERED,
            IG_ARITH_NOT,
            IG_ARITH_OVER,
        }

        public enum enumBlendOn : int
        {
            IG_BLEND_ON_INTENSITY,
            IG_BLEND_ON_IMAGE,
            IG_BLEND_ON_HUE
        }

        /// <summary>
        /// The values are the codes 1 and 2, not the numbers that appear in the member names.
        /// </summary>
        public enum enumBlur : int
        {
            IG_BLUR_3 = 0x1,
            IG_BLUR_5 = 0x2,
        }

        /// <summary>
        /// Implicit values run from RGB = 0 through UNKNOWN = 19 to NOCHANGE = 20.
        /// </summary>
        public enum enumColorSpaces : int
        {
            IG_COLOR_SPACE_RGB,
            IG_COLOR_SPACE_I,
            IG_COLOR_SPACE_IHS,
            IG_COLOR_SPACE_HSL,
            IG_COLOR_SPACE_Lab,
            IG_COLOR_SPACE_YIQ,
            IG_COLOR_SPACE_CMY,
            IG_COLOR_SPACE_CMYK,
            IG_COLOR_SPACE_YCrCb,
            IG_COLOR_SPACE_YUV,
            IG_COLOR_SPACE_MONO,
            IG_COLOR_SPACE_ALPHA,
            IG_COLOR_SPACE_MA,
            IG_COLOR_SPACE_AM,
            IG_COLOR_SPACE_RGBA,
            IG_COLOR_SPACE_ARGB,
            IG_COLOR_SPACE_YCC,
            IG_COLOR_SPACE_YCCA,
            IG_COLOR_SPACE_AYCC,
            IG_COLOR_SPACE_UNKNOWN,
            IG_COLOR_SPACE_NOCHANGE,
        }

        /// <summary>
        /// The products evaluate to Letter 8500 x 11000, Legal 8500 x 14000 and Executive 7250 x
        /// 10500, with Envelope given directly as 4125 x 9500. Letter and Legal share the X value
        /// 8500, so ToString on that value cannot tell which name was meant.
        /// </summary>
        public enum enumAsciiPageSize : int
        {
            // Letter
            IG_ASCIIXSIZELETTER = 850 * 10,
            IG_ASCIIYSIZELETTER = 11 * 1000,

            // Legal
            IG_ASCIIXSIZELEGAL = 850 * 10,
            IG_ASCIIYSIZELEGAL = 1400 * 10,

            // Executive
            IG_ASCIIXSIZEEXECUTIVE = 725 * 10,
            IG_ASCIIYSIZEEXECUTIVE = 1050 * 10,

            // Envelope
            IG_ASCIIXSIZEENVELOPE = 4125,
            IG_ASCIIYSIZEENVELOPE = 9500
        }

        /// <summary>
        /// Implicit values 0 and 1.
        /// </summary>
        public enum AlfaChnl : int
        {
            IG_ALPHA_CREATE_1,
            IG_ALPHA_CREATE_8
        }

        /// <summary>
        /// Backed by uint; plain codes 0 to 3.
        /// </summary>
        public enum enumBackgroundModes : uint
        {
            IG_DSPL_BACKGROUND_NONE = 0,
            IG_DSPL_BACKGROUND_UNDER_IMAGE = 1,
            IG_DSPL_BACKGROUND_BEYOND_IMAGE = 2,
            IG_DSPL_BACKGROUND_EVERYWHERE = 3,
        }

        public enum enumAspectModes : uint
        {
            IG_DSPL_ASPECT_FIXED = 0,
            IG_DSPL_ASPECT_NOT_FIXED = 1,
        }

        /// <summary>
        /// X choices use bits 0x10 and 0x20 and Y choices use bits 0x1 and 0x2, so one of each
        /// combines with |, for example X_CENTER | Y_BOTTOM gives 0x12. LEFT and TOP are both zero,
        /// so they cannot be detected by a bit test and are what remains when no bit in their group
        /// is set.
        /// </summary>
        public enum enumAlignModes : uint
        {
            IG_DSPL_ALIGN_X_LEFT = 0x00000000,
            IG_DSPL_ALIGN_X_CENTER = 0x00000010,
            IG_DSPL_ALIGN_X_RIGHT = 0x00000020,
            IG_DSPL_ALIGN_Y_TOP = 0x00000000,
            IG_DSPL_ALIGN_Y_CENTER = 0x00000001,
            IG_DSPL_ALIGN_Y_BOTTOM = 0x00000002,
        }

        /// <summary>
        /// Backed by uint and numbered implicitly from NONE = 0 (JPEG 6, LZW 8, DEFLATE 14, JBIG2
        /// 19, LURAJP2 22). IG_fltr_pageinfo_get writes this type through a ref parameter, so the
        /// numbering must match the native codes.
        /// </summary>
        public enum enumCompressions : uint
        {
            IG_COMPRESSION_NONE,
            IG_COMPRESSION_PACKED_BITS,
            IG_COMPRESSION_HUFFMAN,
            IG_COMPRESSION_CCITT_G3,
            IG_COMPRESSION_CCITT_G4,
            IG_COMPRESSION_CCITT_G32D,
            IG_COMPRESSION_JPEG,
            IG_COMPRESSION_RLE,
            IG_COMPRESSION_LZW,
            IG_COMPRESSION_ABIC_BW,
            IG_COMPRESSION_ABIC_GRAY,
            IG_COMPRESSION_JBIG,
            IG_COMPRESSION_FPX_SINCOLOR,
            IG_COMPRESSION_FPX_NOCHANGE,
            IG_COMPRESSION_DEFLATE,
            IG_COMPRESSION_IBM_MMR,
            IG_COMPRESSION_ABIC,
            IG_COMPRESSION_PROGRESSIVE,
            IG_COMPRESSION_EQPC,
            IG_COMPRESSION_JBIG2,
            IG_COMPRESSION_LURAWAVE,
            IG_COMPRESSION_LURADOC,
            IG_COMPRESSION_LURAJP2
        }

        #endregion typedef enum

        #region external methods

        /// <summary>
        /// Each extern uses EntryPoint to bind a private name ending in _A to the native export of
        /// the plain name, leaving the plain name free for the public checking wrapper. Every
        /// extern returns the native status as an int.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_dspl_antialias_get")]
        private extern static int IG_dspl_antialias_get_A(IntPtr imageGearHandle, uint dwGrpID, ref enumIGDsplAliasModes lpnAliasFlags, ref uint lpnThreshold);

        [DllImport("igCORE18d.dll", EntryPoint = "IG_image_create")]
        private extern static int IG_image_create_A(IntPtr hDIB, ref IntPtr lpimageGearHandle);

        /// <summary>
        /// The file name is marshaled as an ANSI string in the system code page; the page count is
        /// written through the ref parameter.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_page_count_get")]
        private extern static int IG_page_count_get_A([MarshalAs(UnmanagedType.LPStr)]String lpszFileName, ref uint lpPageCount);

        /// <summary>
        /// Only a pointer to the array's first byte reaches native code, so nImageSize is the sole
        /// length it sees and must not exceed lpImage.Length.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_page_count_get_mem")]
        private extern static int IG_page_count_get_mem_A(byte[] lpImage, uint nImageSize, ref uint lpPageCount);

        [DllImport("igCORE18d.dll", EntryPoint = "IG_save_JPEG_quality_set")]
        private extern static int IG_save_JPEG_quality_set_A(uint nQuality);

        [DllImport("igCORE18d.dll", EntryPoint = "IG_save_JPEG_quality_get")]
        private extern static int IG_save_JPEG_quality_get_A(ref uint nQuality);

        /// <summary>
        /// resultChannelDepths is marshaled as a pointer to its first element, so its length
        /// travels only as resultChannelCount. options is passed as a pointer to the class. The new
        /// converter handle comes back through hCSConverter.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_colorspace_conversion_create_from_image")]
        private extern static int IG_colorspace_conversion_create_from_image_A(IntPtr imageGearHandle, enumIGColorSpaceIDs resultSpace, int[] resultChannelDepths, int resultChannelCount, [MarshalAs(UnmanagedType.LPStruct)]AT_COLORSPACE_CONVERSION_OPTIONS options, ref IntPtr hCSConverter);


        [DllImport("igCORE18d.dll", EntryPoint = "IG_colorspace_conversion_apply_to_image")]
        private extern static int IG_colorspace_conversion_apply_to_image_A(IntPtr hCSConverter, IntPtr imageGearHandle);

        [DllImport("igCORE18d.dll", EntryPoint = "IG_colorspace_conversion_destroy")]
        private extern static int IG_colorspace_conversion_destroy_A(IntPtr hCSConverter);

        /// <summary>
        /// Native code receives only function pointers for the three delegates, so the caller must
        /// keep the delegate objects referenced for as long as the library may call them, or the
        /// garbage collector can reclaim them.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_fltr_metad_callback_set")]
        private extern static int IG_fltr_metad_callback_set_A(IntPtr lpPrivate, LPAFT_IG_METAD_ITEM_SET_CB lplpfnSetCB, LPAFT_IG_METAD_ITEM_ADD_CB lplpfnAddCB, LPAFT_IG_METAD_ITEM_GET_CB lplpfnGetCB);

        /// <summary>
        /// lpFileType and lpCompression are written back through ref; lpDIB is passed as a pointer
        /// to the AT_DIB class.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_fltr_pageinfo_get")]
        private extern static int IG_fltr_pageinfo_get_A([MarshalAs(UnmanagedType.LPStr)]string lpszFileName, uint nPageNumber, ref enumIGFormats lpFileType, ref enumCompressions lpCompression, [MarshalAs(UnmanagedType.LPStruct)]AT_DIB lpDIB);

        [DllImport("igCORE18d.dll", EntryPoint = "IG_fltr_load_file")]
        private extern static int IG_fltr_load_file_A([MarshalAs(UnmanagedType.LPStr)]string lpszFileName, uint nPageNumber, ref IntPtr lpimageGearHandle);

        /// <summary>
        /// lpRect is an AT_RECT, marshaled as a pointer to four unsigned edge coordinates.
        /// </summary>
        [DllImport("igCORE18d.dll", EntryPoint = "IG_IP_contrast_invert")]
        private extern static int IG_IP_contrast_invert_A(IntPtr imageGearHandle, [MarshalAs(UnmanagedType.LPStruct)]AT_RECT lpRect, enumContrast nMethodMode);

        #endregion external methodss

        #region Methods
        /// <summary>
        /// Each wrapper below follows the same pattern: call the extern and pass its status to
        /// IGException.IGErrorCheck, so callers never see the raw code. Error handling depends on
        /// that check.
        /// </summary>
        public static void IG_dspl_antialias_get(IntPtr imageGearHandle, uint dwGrpID, ref enumIGDsplAliasModes lpnAliasFlags, ref uint lpnThreshold)
        {
            IGException.IGErrorCheck(IG_dspl_antialias_get_A(imageGearHandle, dwGrpID, ref lpnAliasFlags, ref lpnThreshold));
        }

        /// <summary>
        /// Wraps an existing DIB handle and returns the new image handle through lpimageGearHandle.
        /// </summary>
        public static void IG_image_create(IntPtr hDIB, ref IntPtr lpimageGearHandle)
        {
            IGException.IGErrorCheck(IG_image_create_A(hDIB, ref lpimageGearHandle));
        }

        public static void IG_page_count_get(string lpszFileName, ref uint lpPageCount)
        {
            IGException.IGErrorCheck(IG_page_count_get_A(lpszFileName, ref lpPageCount));
        }

        public static void IG_page_count_get_mem(byte[] lpImage, uint nImageSize, ref uint lpPageCount)
        {
            IGException.IGErrorCheck(IG_page_count_get_mem_A(lpImage, nImageSize, ref lpPageCount));
        }

        public static void IG_save_JPEG_quality_set(uint nQuality)
        {
            IGException.IGErrorCheck(IG_save_JPEG_quality_set_A(nQuality));
        }

        public static void IG_save_JPEG_quality_get(ref uint nQuality)
        {
            IGException.IGErrorCheck(IG_save_JPEG_quality_get_A(ref nQuality));
        }

        /// <summary>
        /// First step of the converter sequence. The handle returned here goes to
        /// IG_colorspace_conversion_apply_to_image for each image and is finally released by
        /// IG_colorspace_conversion_destroy.
        /// </summary>
        public static void IG_colorspace_conversion_create_from_image(IntPtr imageGearHandle, enumIGColorSpaceIDs resultSpace, int[] resultChannelDepths, int resultChannelCount, [MarshalAs(UnmanagedType.LPStruct)]AT_COLORSPACE_CONVERSION_OPTIONS options, ref IntPtr hCSConverter)
        {
            IGException.IGErrorCheck(
                IG_colorspace_conversion_create_from_image_A(
                    imageGearHandle,
                    resultSpace,
                    resultChannelDepths,
                    resultChannelCount,
                    options, ref hCSConverter));
        }

        public static void IG_colorspace_conversion_apply_to_image(IntPtr hCSConverter, IntPtr imageGearHandle)
        {
            IGException.IGErrorCheck(IG_colorspace_conversion_apply_to_image_A(hCSConverter, imageGearHandle));
        }

        /// <summary>
        /// Call only after the last apply; the handle must not be used once this returns.
        /// </summary>
        public static void IG_colorspace_conversion_destroy(IntPtr hCSConverter)
        {
            IGException.IGErrorCheck(IG_colorspace_conversion_destroy_A(hCSConverter));
        }

        /// <summary>
        /// The same delegate-lifetime rule as the extern applies.
        /// </summary>
        public static void IG_fltr_metad_callback_set(IntPtr lpPrivate, LPAFT_IG_METAD_ITEM_SET_CB lplpfnSetCB, LPAFT_IG_METAD_ITEM_ADD_CB lplpfnAddCB, LPAFT_IG_METAD_ITEM_GET_CB lplpfnGetCB)
        {
            IGException.IGErrorCheck(IG_fltr_metad_callback_set_A(lpPrivate, lplpfnSetCB, lplpfnAddCB, lplpfnGetCB));
        }

        public static void IG_fltr_pageinfo_get(string lpszFileName, uint nPageNumber, ref enumIGFormats lpFileType, ref enumCompressions lpCompression, AT_DIB lpDIB)
        {
            IGException.IGErrorCheck(IG_fltr_pageinfo_get_A(lpszFileName, nPageNumber, ref lpFileType, ref lpCompression, lpDIB));
        }

        /// <summary>
        /// nPageNumber selects the page to load, and the resulting image handle is written into
        /// lpimageGearHandle.
        /// </summary>
        public static void IG_fltr_load_file(string lpszFileName, uint nPageNumber, ref IntPtr lpimageGearHandle)
        {
            IGException.IGErrorCheck(IG_fltr_load_file_A(lpszFileName, nPageNumber, ref lpimageGearHandle));
        }

        /// <summary>
        /// The rectangle is given as edges (left, top, right, bottom), not as origin and size.
        /// </summary>
        public static void IG_IP_contrast_invert(IntPtr imageGearHandle, AT_RECT lpRect, enumContrast nMethodMode)
        {
            IGException.IGErrorCheck(IG_IP_contrast_invert_A(imageGearHandle, lpRect, nMethodMode));
        }
        #endregion Methods

        #region Callbacks

        /// <summary>
        /// Delegate signatures for native callbacks. String parameters marked LPStr cross as ANSI
        /// strings, and IntPtr values such as ItemValue point into native memory whose size is
        /// given by ValueLength.
        /// </summary>
        public delegate void LPFNIG_GUISELECT(IntPtr PrivateData, [MarshalAs(UnmanagedType.LPStruct)]AT_RECT lprcRectToCopy);
        public delegate uint LPFNIG_IMAGESPOOLED(IntPtr PrivateData, uint Image, uint Page);
        /// <summary>
        /// ItemName is passed by ref as an ANSI string, so a new value assigned in the callback is
        /// marshaled back to native code.
        /// </summary>
        public delegate Boolean LPAFT_IG_METAD_ITEM_ADD_CB(IntPtr lpPrivate, [MarshalAs(UnmanagedType.LPStr)] ref String ItemName, ref uint ItemID, ref enumIGMETADItemType ItemType, ref IntPtr ItemValue, ref enumIGSysDataType ValueType, ref uint ValueLength, ref bool ReadOnlyValue);
        public delegate void LPAFT_IG_METAD_ITEM_GET_CB(IntPtr lpPrivate, enumIGFormats FormatID, [MarshalAs(UnmanagedType.LPStr)] String ItemName, uint ItemID, enumIGMETADItemType ItemType, IntPtr ItemValue, enumIGSysDataType ValueType, uint ValueLength, bool ReadOnlyValue);
        public delegate bool LPAFT_IG_METAD_ITEM_SET_CB(IntPtr lpPrivate, [MarshalAs(UnmanagedType.LPStr)] String ItemName, uint ItemID, enumIGMETADItemType ItemType, IntPtr ItemValue, enumIGSysDataType ValueType, uint ValueLength, bool ReadOnlyValue, ref IntPtr NewItemValue, ref enumIGSysDataType NewValueType, ref uint NewValueLength);

        #endregion callbacks

        #region Structures

        /// <summary>
        /// Sequential layout of four doubles: origin x, y followed by width and height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_DRECTANGLE
        {
            public AT_DRECTANGLE()
            {
            }

            public AT_DRECTANGLE(double newX, double newY, double newWidth, double newHeight)
            {
                this.x = newX;
                this.y = newY;
                this.width = newWidth;
                this.height = newHeight;
            }

            public double x;
            public double y;
            public double width;
            public double height;
        }

        /// <summary>
        /// Origin plus size as ints, unlike AT_RECT, which stores edges. The Rectangle constructor
        /// copies X, Y, Width and Height unchanged.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_RECTANGLE
        {
            public AT_RECTANGLE() { }

            public AT_RECTANGLE(System.Drawing.Rectangle rectangle)
            {
                this.x = rectangle.X;
                this.y = rectangle.Y;
                this.width = rectangle.Width;
                this.height = rectangle.Height;
            }

            public AT_RECTANGLE(int x, int y, int width, int height)
            {
                this.x = x; this.y = y;
                this.width = width; this.height = height;
            }

            public int x;
            public int y;
            public int width;
            public int height;
        }

        /// <summary>
        /// The fields follow the Windows BITMAPINFOHEADER in order and type. Nothing here sets
        /// biSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_DIB
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class AT_RECT
        {
            // Initializes a new instance of the RECT structure.
            public AT_RECT() { }

            // Intializes a new instance of the RECT class with the specified RECT.
            public AT_RECT(System.Drawing.Rectangle rectangle)
            {
                // Each edge is cast from int to uint, so a negative coordinate wraps, for example
                // a Left of -1 becomes 4294967295.
                this.left = (uint)rectangle.Left;
                this.top = (uint)rectangle.Top;
                this.right = (uint)rectangle.Right;
                this.bottom = (uint)rectangle.Bottom;
            }

            // Intializes a new instance of the RECT class with the specified RECT.
            public AT_RECT(uint left, uint top, uint right, uint bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            // Returns the corresponding Rectangle object
            public System.Drawing.Rectangle GetRectangle()
            {
                // Width and height are right - left and bottom - top. With left 10, top 20, right
                // 110 and bottom 70 the result is Rectangle(10, 20, 100, 50). Rectangle.Right is X
                // + Width, so a Rectangle taken through the Rectangle constructor comes back
                // unchanged.
                return new System.Drawing.Rectangle((int)this.left, (int)this.top,
                (int)(this.right - this.left), (int)(this.bottom - this.top));
            }

            // x - coordinate of the upper-left corner of the rectangle.
            public uint left;
            // y - coordinate of the upper-left corner of the rectangle.
            public uint top;
            // x - coordinate of the lower-right corner of the rectangle.
            public uint right;
            // y - coordinate of the lower-right corner of the rectangle.
            public uint bottom;
        };

        /// <summary>
        /// Five horizontal values followed by five vertical values in the same order; the native
        /// layout depends on this grouping.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AtScrollInfo
        {
            public int h_min;
            public int h_max;
            public int h_cur_pos;
            public int h_page;
            public int h_line;
            public int v_min;
            public int v_max;
            public int v_cur_pos;
            public int v_page;
            public int v_line;
        };

        /// <summary>
        /// Integer point that copies X and Y from System.Drawing.Point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_POINT
        {
            public AT_POINT() { }

            public AT_POINT(System.Drawing.Point point)
            {
                this.x = point.X;
                this.y = point.Y;
            }

            public AT_POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }

            public int x;
            public int y;
        }

        /// <summary>
        /// The byte order is blue, green, red, reserved, as in the Windows RGBQUAD, so the field
        /// order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_RGBQUAD
        {
            public AT_RGBQUAD() { }

            public AT_RGBQUAD(System.Drawing.Color color)
            {
                this.SetColorInfo(color);
            }

            /// <summary>
            /// Alpha is dropped and the reserved byte is forced to 0.
            /// </summary>
            public void SetColorInfo(System.Drawing.Color color)
            {
                rgbRed = color.R;
                rgbGreen = color.G;
                rgbBlue = color.B;
                rgbReserved = (byte)0;
            }
            /// <summary>
            /// Three-argument FromArgb yields an opaque colour, so a colour stored with alpha 128
            /// comes back with alpha 255.
            /// </summary>
            public System.Drawing.Color GetColorInfo()
            {
                return System.Drawing.Color.FromArgb(rgbRed, rgbGreen, rgbBlue);
            }

            public byte rgbBlue;
            public byte rgbGreen;
            public byte rgbRed;
            public byte rgbReserved;
        }

        /// <summary>
        /// Three bytes in blue, green, red order with no reserved byte. The default constructor
        /// gives black.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_RGB
        {
            public byte B;
            public byte G;
            public byte R;

            public AT_RGB() { this.B = this.G = this.R = 0; }

            public AT_RGB(System.Drawing.Color color)
            {
                SetColorInfo(color);
            }
            public void SetColorInfo(System.Drawing.Color color)
            {
                R = color.R;
                G = color.G;
                B = color.B;
            }
            public System.Drawing.Color GetColorInfo()
            {
                return System.Drawing.Color.FromArgb(R, G, B);
            }

        }
        /// <summary>
        /// Fields follow the Windows LOGFONT layout, with the face name as a fixed 32-byte ANSI
        /// buffer produced by ByValArray with SizeConst 32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_LOG_FONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] lfFaceName;


            #region Ctors

            public AT_LOG_FONT() { }

            public AT_LOG_FONT(System.Drawing.Font font, float xDpi, float yDpi)
            {
                this.SetFontInfo(font, xDpi, yDpi);
            }
            #endregion Ctors

            #region Methods

            /// <summary>
            /// Converts the font at the requested resolution, then rescales width and height by the
            /// screen DPI. This gives a LOGFONT sized relative to the display rather than to xDpi
            /// and yDpi.
            /// </summary>
            public void SetFontInfo(System.Drawing.Font newFont, float xDpi, float yDpi)
            {
                // Create an empty bitmap and initialize it to the given resolution
                Bitmap tmpBitmap = new Bitmap(10, 10);
                // Setting the resolution on the scratch bitmap makes the Graphics created from it
                // report xDpi and yDpi, which ToLogFont uses to compute lfHeight and lfWidth.
                tmpBitmap.SetResolution(xDpi, yDpi);
                WinAPI.LOGFONT lf = new WinAPI.LOGFONT();

                Graphics graphics = Graphics.FromImage(tmpBitmap);
                newFont.ToLogFont(lf, graphics);
                //do again for bug 
                newFont.ToLogFont(lf, graphics);
                graphics.Dispose();
                tmpBitmap.Dispose();

                //Verify
                graphics = Graphics.FromHwnd(IntPtr.Zero);
                // The factor is screen DPI over requested DPI, and the int cast truncates toward
                // zero: an lfHeight of -50 at yDpi 300 with a screen DpiY of 96 gives (int)(-50 *
                // 0.32) = -16. A yDpi of 0 divides by zero in float arithmetic and yields an
                // infinite or NaN factor.
                lf.lfHeight = (int)(lf.lfHeight * (graphics.DpiY / yDpi));
                lf.lfWidth = (int)(lf.lfWidth * (graphics.DpiX / xDpi));

                // Copy the lf values returned into our local LOGFONT structure
                lfHeight = lf.lfHeight;
                lfWidth = lf.lfWidth;
                lfEscapement = lf.lfEscapement;
                lfOrientation = lf.lfOrientation;
                lfWeight = lf.lfWeight;
                lfItalic = lf.lfItalic;
                lfUnderline = lf.lfUnderline;
                lfStrikeOut = lf.lfStrikeOut;
                lfCharSet = lf.lfCharSet;
                lfOutPrecision = lf.lfOutPrecision;
                lfClipPrecision = lf.lfClipPrecision;
                lfQuality = lf.lfQuality;
                lfPitchAndFamily = lf.lfPitchAndFamily;

                // ASCIIEncoding replaces characters outside 0 to 127 with '?'. A face name longer
                // than 32 characters does not fit the destination, and GetBytes throws
                // ArgumentException.
                ASCIIEncoding ascii = new ASCIIEncoding();
                this.lfFaceName = new byte[32];
                for (int i = 0; i < 32; i++)
                    this.lfFaceName[i] = 0;
                ascii.GetBytes(lf.lfFaceName, 0, lf.lfFaceName.Length, this.lfFaceName, 0);
            }

            public AT_LOG_FONT(System.Drawing.Font font, IntPtr hWnd)
            {
                this.SetFontInfo(font, hWnd);
            }

            /// <summary>
            /// Uses the window's Graphics for the conversion and applies no rescaling, so the size
            /// reflects that window's device resolution.
            /// </summary>
            public void SetFontInfo(System.Drawing.Font newFont, IntPtr hWnd)
            {
                WinAPI.LOGFONT lf = new WinAPI.LOGFONT();
                // Real.NET to Windows LOGFONT conversion

                Graphics graphics = Graphics.FromHwnd(hWnd);
                // The Graphics is disposed right after conversion; only the copied LOGFONT values
                // are kept.
                newFont.ToLogFont(lf, graphics);
                graphics.Dispose();

                // Copy the lf values returned into our local LOGFONT structure
                lfHeight = lf.lfHeight;
                lfWidth = lf.lfWidth;
                lfEscapement = lf.lfEscapement;
                lfOrientation = lf.lfOrientation;
                lfWeight = lf.lfWeight;
                lfItalic = lf.lfItalic;
                lfUnderline = lf.lfUnderline;
                lfStrikeOut = lf.lfStrikeOut;
                lfCharSet = lf.lfCharSet;
                lfOutPrecision = lf.lfOutPrecision;
                lfClipPrecision = lf.lfClipPrecision;
                lfQuality = lf.lfQuality;
                lfPitchAndFamily = lf.lfPitchAndFamily;

                ASCIIEncoding ascii = new ASCIIEncoding();
                this.lfFaceName = new byte[32];
                for (int i = 0; i < 32; i++)
                    this.lfFaceName[i] = 0;
                ascii.GetBytes(lf.lfFaceName, 0, lf.lfFaceName.Length, this.lfFaceName, 0);
            }

            /// <summary>
            /// Rebuilds a LOGFONT from the stored fields and asks System.Drawing to create a Font
            /// from it, the reverse of SetFontInfo.
            /// </summary>
            public System.Drawing.Font GetFontInfo()
            {
                // Copy the saved lf data back into a temp LOGFONT structure
                WinAPI.LOGFONT lf = new WinAPI.LOGFONT();
                ASCIIEncoding ascii;

                lf.lfHeight = (int)lfHeight;
                lf.lfWidth = (int)lfWidth;
                lf.lfEscapement = (int)lfEscapement;
                lf.lfOrientation = (int)lfOrientation;
                lf.lfWeight = lfWeight;
                lf.lfItalic = lfItalic;
                lf.lfUnderline = lfUnderline;
                lf.lfStrikeOut = lfStrikeOut;
                lf.lfCharSet = lfCharSet;
                lf.lfOutPrecision = lfOutPrecision;
                lf.lfClipPrecision = lfClipPrecision;
                lf.lfQuality = lfQuality;
                lf.lfPitchAndFamily = lfPitchAndFamily;

                ascii = new ASCIIEncoding();
                // All 32 bytes are decoded, so the string keeps any trailing zero characters left
                // from the zero-filled buffer.
                lf.lfFaceName = ascii.GetString(this.lfFaceName);

                // Create a new Font based on the updated LOGFONT structure
                return System.Drawing.Font.FromLogFont(lf);
            }

            #endregion Methods
        }

        /// <summary>
        /// A bool field in a sequential class is marshaled by default as a 4-byte Win32 BOOL.
        /// Background is an opaque native pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_ALPHA_BLEND_OPTIONS
        {
            public bool Apply;
            public IntPtr Background;
        }

        /// <summary>
        /// StartChannel and ChannelCount give a channel range; Range is a 4-byte BOOL when
        /// marshaled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_EXTRA_TRANSFER_OPTIONS
        {
            public bool Range;
            public int StartChannel;
            public int ChannelCount;
        }

        /// <summary>
        /// The options object passed as a pointer to IG_colorspace_conversion_create_from_image.
        /// ColorConverter is an opaque native handle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_COLORSPACE_CONVERSION_OPTIONS
        {
            public bool IsRaw;
            public AT_ALPHA_BLEND_OPTIONS AlphaBlending;
            public AT_EXTRA_TRANSFER_OPTIONS ExtraChannels;
            public IntPtr ColorConverter;
            public bool DisableProfiles;
        }

        /// <summary>
        /// Uses AT_RECTANGLE (origin plus size) for the image area, not the edge-based AT_RECT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_DIB_EXPORT_OPTIONS
        {
            public enumIGDIBExportFormats Format;
            public uint UseAlpha;
            public AT_RECTANGLE imgRect;
        }


        #endregion Structures
    }
}
