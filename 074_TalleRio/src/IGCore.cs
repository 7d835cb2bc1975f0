using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;

namespace TalleRio
{
    public partial class IGCore
    {
        /// <summary>
        /// Specifies common return codes.
        /// </summary>
        public enum enumIGErrors
        {
            /// <summary>
            /// Called function failed due to an image with no alpha channel.
            /// </summary>
            IGE_ALPHA_NOT_PRESENT = -2600,
            /// <summary>
            /// Called function completed successfully.
            /// </summary>
            IGE_SUCCESS = 0,
            /// <summary>
            /// Called function failed.
            /// </summary>
            IGE_FAILURE = -1,
            /// <summary>
            /// Called function failed due to function not completed yet.
            /// </summary>
            IGE_NOT_DONE_YET = -100,
            /// <summary>
            /// Called function failed because the function is not implemented yet.
            /// </summary>
            IGE_NOT_IMPLEMENTED = -200,
            /// <summary>
            /// Called function failed because it needs the Pro Gold toolkit.
            /// </summary>
            IGE_PRO_GOLD_FEATURE = -300,
            /// <summary>
            /// Called function failed because it's not lite feature.
            /// </summary>
            IGE_NOT_LITE_FEATURE = -301,
            /// <summary>
            /// Called function failed because it is an operating system functionality that is not supported.
            /// </summary>
            IGE_NOT_SUPPORTED_BY_PLATFORM = -350,
            /// <summary>
            /// Called function failed due to an error occurring while trying to compress the bitmap.
            /// </summary>
            IGE_ERROR_COMPRESSION = -400,
            /// <summary>
            /// Called function failed because a required extension module was not loaded.
            /// </summary>
            IGE_EXTENSION_NOT_LOADED = -500,
            /// <summary>
            /// Called function failed due to an image filter extension module needed to complete the operation was not loaded.
            /// </summary>
            IGE_FILTER_NOT_LOADED = -510,
            /// <summary>
            /// Called function failed because an image filter extension module requested an invalid operation.
            /// </summary>
            IGE_INVALID_FILTER_OPERATION = -511,
            /// <summary>
            /// Called function failed due to an invalid filter control name.
            /// </summary>
            IGE_FILTER_CTRL_INVALID_NAME = -512,
            /// <summary>
            /// Called function failed because a name passed to GetProcAddress() is invalid.
            /// </summary>
            IGE_INVALID_FUNCTION_NAME = -550,
            /// <summary>
            /// Called function failed because a function pointer specified is invalid.
            /// </summary>
            IGE_INVALID_FUNCTION_POINTER = -551,
            /// <summary>
            /// Called function that calls to a component extension module which is invalid.
            /// </summary>
            IGE_INVALID_COMPONENT_MODULE = -552,
            /// <summary>
            /// Called function that returned a failure when trying to attach to the specified component.
            /// </summary>
            IGE_COMPONENT_ATTACH_FAILURE = -553,
            /// <summary>
            /// Called function failed because an invalid option was specified.
            /// </summary>
            IGE_INVALID_CONTROL_OPTION = -600,
            /// <summary>
            /// Module specified is not a valid image format extension.
            /// </summary>
            IGE_INVALID_EXTENSION_MODULE = -700,
            /// <summary>
            /// Called function returned a failure when attempting to initialize an extension module.
            /// </summary>
            IGE_EXTENSION_INITIALIZATION_FAILED = -800,
            /// <summary>
            /// Called function that requires an functionality that is not currently supported.
            /// </summary>
            IGE_FUNCTIONALITY_NOT_SUPPORTED = -900,
            /// <summary>
            /// Called function failed because ran out of memory.
            /// </summary>
            IGE_OUT_OF_MEMORY = -1000,
            /// <summary>
            /// The evaluation timeout period has expired.
            /// </summary>
            IGE_EVAL_DLL_TIMEOUT_HAS_EXPIRED = -1003,
            /// <summary>
            /// The standard version of the toolkit is in use and the called function requires a higher-level kernel (IGE_INVALID_COMPONENT_MODULE and IGE_EXTENSION_NOT_LOADED report similar errors).
            /// </summary>
            IGE_INVALID_STANDARD_KERNEL = -1004,
            /// <summary>
            /// The called function failed because an internal error occurred in the kernel.
            /// </summary>
            IGE_INTERNAL_ERROR = -1005,
            /// <summary>
            /// An invalid RECT was used in a function.
            /// </summary>
            IGE_INVALID_RECTANGLE = -1007,
            /// <summary>
            /// There is no image in the clipboard.
            /// </summary>
            IGE_NO_CLIPBOARD_IMAGE_AVAILABLE = -1008,
            /// <summary>
            /// Unable to open the clipboard.
            /// </summary>
            IGE_CLIPBOARD_OPEN_FAILED = -1009,
            /// <summary>
            /// Unable to copy information to the clipboard.
            /// </summary>
            IGE_SETCLIPBOARDDATA_FAILED = -1010,
            /// <summary>
            /// Unable to get the dimensions of the DDB.
            /// </summary>
            IGE_COULD_NOT_GET_DDB_DIMENSIONS = -1011,
            /// <summary>
            /// Unable to convert the DDB to a DIB.
            /// </summary>
            IGE_COULD_NOT_GET_DDB_BITS = -1012,
            /// <summary>
            /// Unable to create a new DDB.
            /// </summary>
            IGE_CREATE_BITMAP_FAILED = -1013,
            /// <summary>
            /// Unable to display the DDB.
            /// </summary>
            IGE_COULD_DISPLAY_DDB = -1014,
            /// <summary>
            /// The pattern bitmap chosen was not valid due to it not having diemensions of 8x8, 16x16, 24x24, or 32x32.
            /// </summary>
            IGE_INVALID_PATTERN_BITMAP = -1015,
            /// <summary>
            /// Decompress password is invalid.
            /// </summary>
            IGE_PASSWORD_INVALID = -1016,
            /// <summary>
            /// The thumbnail is not present in the file.
            /// </summary>
            IGE_THUMBNAIL_NOT_PRESENT = -2000,
            /// <summary>
            /// Thumbnail header is correct, but was not able to read the thumbnail image.
            /// </summary>
            IGE_THUMBNAIL_READ_ERROR = -2001,
            /// <summary>
            /// Thumbnails are not supported for the file format specified.
            /// </summary>
            IGE_THUMBNAIL_NOT_SUPPORTED = -2002,
            /// <summary>
            /// The requested page does not exist.
            /// </summary>
            IGE_PAGE_NOT_PRESENT = -2005,
            /// <summary>
            /// The page number specified is invalid.
            /// </summary>
            IGE_PAGE_INVALID = -2006,
            /// <summary>
            /// Unable to read page due to either the file being corrupted or some other unforeseen cause - especially a problem with reading the block layout for the TIFF format.
            /// </summary>
            IGE_PAGE_COULD_NOT_BE_READ = -2007,
            /// <summary>
            /// Format could not be determined.
            /// </summary>
            IGE_CANT_DETECT_FORMAT = -2010,
            /// <summary>
            /// The file could not be opened.  Information passed to the Windows CreateFile() function can be useful in debugging.  You should ensure that the drive is valid and that a critical error box is not popped up by the operating system (especially for drive A:).
            /// </summary>
            IGE_FILE_CANT_BE_OPENED = -2030,
            /// <summary>
            /// Unable to create a file; the most likely cause is a problem with the disk or the path specified.
            /// </summary>
            IGE_FILE_CANT_BE_CREATED = -2031,
            /// <summary>
            /// The file could not be closed.
            /// </summary>
            IGE_FILE_CANT_BE_CLOSED = -2032,
            /// <summary>
            /// File is not a Windows bitmap file.
            /// </summary>
            IGE_FILE_TO_SMALL_TO_BE_BMFH = -2033,
            /// <summary>
            /// Inconsistent file format.
            /// </summary>
            IGE_FILE_IS_NOT_BMP = -2034,
            /// <summary>
            /// The size of the bitmap's BITMAPINFOHEADER structure is too small.
            /// </summary>
            IGE_FILE_TO_SMALL_TO_BE_BMIH = -2035,
            /// <summary>
            /// File format does not support a compressed bitmap.
            /// </summary>
            IGE_BMP_IS_COMPRESSED = -2040,
            /// <summary>
            /// Unable to write the file size in the file header.
            /// </summary>
            IGE_FILE_SIZE_WRITE_ERROR = -2041,
            /// <summary>
            /// Could not read the palette in the bitmap file.
            /// </summary>
            IGE_CANT_READ_PALETTE = -2050,
            /// <summary>
            /// Could not read pixels from the bitmap file.
            /// </summary>
            IGE_CANT_READ_PIXELS = -2051,
            /// <summary>
            /// General error reading header.
            /// </summary>
            IGE_CANT_READ_HEADER = -2052,
            /// <summary>
            /// Invalid file type.
            /// </summary>
            IGE_INVALID_FILE_TYPE = -2060,
            /// <summary>
            /// Invalid header.
            /// </summary>
            IGE_INVALID_HEADER = -2061,
            /// <summary>
            /// Error writing palette.
            /// </summary>
            IGE_CANT_WRITE_PALETTE = -2070,
            /// <summary>
            /// Error writing pixels.
            /// </summary>
            IGE_CANT_WRITE_PIXELS = -2071,
            /// <summary>
            /// Error writing header.
            /// </summary>
            IGE_CANT_WRITE_HEADER = -2072,
            /// <summary>
            /// File does not have a valid extension.
            /// </summary>
            IGE_FORMAT_NOT_DETECTABLE = -2073,
            /// <summary>
            /// Invalid compression type.
            /// </summary>
            IGE_INVALID_COMPRESSION = -2080,
            /// <summary>
            /// Could not perform operation.
            /// </summary>
            IGE_INSTANCE_FAILURE = -2090,
            /// <summary>
            /// Could not free instance resources.
            /// </summary>
            IGE_INSTANCE_CLEANUP_ERROR = -2091,
            /// <summary>
            /// Could not setup proper info (usually the bitcount or dimension is incorrect for PCX and TGA).
            /// </summary>
            IGE_CANT_SETUP_DIB_HEADER = -2095,
            /// <summary>
            /// Error while reading from the input file.
            /// </summary>
            IGE_CANT_READ_FILE = -2100,
            /// <summary>
            /// File contains invalid image data.
            /// </summary>
            IGE_INVALID_IMAGE_FORMAT = -2110,
            /// <summary>
            /// File format is read-only and has no write capability.
            /// </summary>
            IGE_FILE_FORMAT_IS_READONLY = -2111,
            /// <summary>
            /// Requested bit count is not supported for given format.
            /// </summary>
            IGE_INVALID_BITCOUNT_FOR_FORMAT = -2112,
            /// <summary>
            /// Operation was interrupted by the user.
            /// </summary>
            IGE_INTERRUPTED_BY_USER = -2113,
            /// <summary>
            /// There is neither a bitmap nor a region in the image.
            /// </summary>
            IGE_NO_BITMAP_REGION = -2390,
            /// <summary>
            /// Could not determine what type of file it is.
            /// </summary>
            IGE_BAD_FILE_FORMAT = -2391,
            /// <summary>
            /// The EPS has no preview header.
            /// </summary>
            IGE_EPS_NO_PREVIEW = -2392,
            /// <summary>
            /// Unable to write the file; likely a problem with the disk or path.
            /// </summary>
            IGE_CANT_WRITE_FILE = -2393,
            /// <summary>
            /// There is no bitmap in the image.
            /// </summary>
            IGE_NO_BITMAP_FOUND = -2394,
            /// <summary>
            /// Palette file type is not supported.
            /// </summary>
            IGE_PALETTE_FILE_TYPE_INVALID = -2395,
            /// <summary>
            /// Error while writing the palette.
            /// </summary>
            IGE_PALETTE_FILE_WRITE_ERROR = -2396,
            /// <summary>
            /// Error in reading the palette.
            /// </summary>
            IGE_PALETTE_FILE_READ_ERROR = -2397,
            /// <summary>
            /// Could not detect the palette file.
            /// </summary>
            IGE_PALETTE_FILE_NOT_DETECTED = -2398,
            /// <summary>
            /// The Halo PAL is invalid.
            /// </summary>
            IGE_PALETTE_FILE_INVALID_HALO_PAL = -2399,
            /// <summary>
            /// EOF was reached while decompressing the image data.
            /// </summary>
            IGE_G4_PREMATURE_EOF_AT_SCAN_LINE = -2400,
            /// <summary>
            /// Missing an EOL while decompressing the image data.
            /// </summary>
            IGE_G4_PREMATURE_EOL_AT_SCAN_LINE = -2401,
            /// <summary>
            /// An invalid code was encountered while decompressing the image data.
            /// </summary>
            IGE_G4_BAD_2D_CODE_AT_SCAN_LINE = -2402,
            /// <summary>
            /// Invalid G4 decoding state.
            /// </summary>
            IGE_G4_BAD_DECODING_STATE_AT_SCAN_LINE = -2403,
            /// <summary>
            /// EOF was reached while decompressing the image data.
            /// </summary>
            IGE_G3_PREMATURE_EOF_AT_SCAN_LINE = -2410,
            /// <summary>
            /// An invalid code was encountered while decompressing the image data.
            /// </summary>
            IGE_G3_BAD_1D_CODE_AT_SCAN_LINE = -2411,
            /// <summary>
            /// Missing an EOL while decompressing the image data.
            /// </summary>
            IGE_G3_PREMATURE_EOL_AT_SCAN_LINE = -2412,
            /// <summary>
            /// The file's bit-depth is not supported.
            /// </summary>
            IGE_BITDEPTH_NOTSUPPORTED = -2413,
            /// <summary>
            /// Unable to create the DICOM directory.  This may be caused by a read-only file system.
            /// </summary>
            IGE_DIRECTORY_CREATE_ERROR = -2414,
            /// <summary>
            /// Unable to create the log file.  This may be caused by a read-only file system.
            /// </summary>
            IGE_LOG_FILE_CREATE_ERROR = -2415,
            /// <summary>
            /// JFIF OEM name conversion failed.
            /// </summary>
            IGE_NAME_CONV_NOT_SUPPORTED = -2416,
            /// <summary>
            /// IMNET only supports 512 pixels wide (unless the file is identified as Halftone, and then it is 640 wide).
            /// </summary>
            IGE_IMNET_INVALID_WIDTH = -2418,
            /// <summary>
            /// The codes from here to -2427 cover progressive and baseline JPEG decoding. They keep
            /// the same numbers as their neighbours' layout, so inserting a new code must not reuse
            /// a value in -2420..-2427.
            /// </summary>
            IGE_PJPEG_INVALID_SCAN_CONFIGURATION = -2420,
            IGE_PJPEG_INVALID_SCAN_COUNT = -2421,
            IGE_JPG_UNRECOGNIZED = -2422,
            IGE_JPG_INVALID_QTABLE_ID = -2423,
            IGE_JPG_INVALID_QTABLE_PRECISION = -2424,
            IGE_JPG_INVALID_HUFFMAN_ID = -2425,
            IGE_JPG_INVALID_HUFFMAN_TABLE = -2426,
            IGE_PJPEG_NOT_SUPPORTED = -2427,
            /// <summary>
            /// The requested operation is not allowed.
            /// </summary>
            IGE_OPERATION_IS_NOT_ALLOWED = -2432,
            /// <summary>
            /// Requested kernel procedure is invalid for a run-based image (converted from a run-based image).
            /// </summary>
            IGE_PROC_INVAL_FOR_RUNS_DIB = -2433,
            /// <summary>
            /// Kernel could not open a temporary file.
            /// </summary>
            IGE_CAN_NOT_OPEN_TEMP_FILE = -2434,
            /// <summary>
            /// In Win16, kernel could not allocate a memory selector.
            /// </summary>
            IGE_ALLOC_SELECTOR_FAILED = -2435,
            /// <summary>
            /// The value -2436 sits between the temp-file and PNG codes. Keep it unique, because
            /// members with equal values become aliases of one another.
            /// </summary>
            IGE_LOAD_FUNCTION_GET_FAILED = -2436,
            /// <summary>
            /// This is a negative value like the other failure codes, even though its name does not
            /// say failure.
            /// </summary>
            IGE_STANDARD_FEATURE = -2437,
            /// <summary>
            /// General error writing a chunk.
            /// </summary>
            IGE_PNG_CHUNK_WRITE_FAILED = -2438,
            /// <summary>
            /// General error writing to the PNG file.
            /// </summary>
            IGE_PNG_WRITE_FAILED = -2439,
            /// <summary>
            /// General error when reading a chunk.
            /// </summary>
            IGE_PNG_CHUNK_READ_FAILED = -2440,
            /// <summary>
            /// General error while reading the PNG file.
            /// </summary>
            IGE_PNG_READ_FAILED = -2441,
            /// <summary>
            /// No IDAT chunk found.
            /// </summary>
            IGE_PNG_NO_IDAT_CHUNK = -2442,
            /// <summary>
            /// File uses an unsupported compression.
            /// </summary>
            IGE_NOT_SUPPORTED_COMP = -2443,
            /// <summary>
            /// PNG header chunk IHDR is present but program doesn't understand it.
            /// </summary>
            IGE_UNDEFNIED_COLOR_SPACE_ID = -2444,
            /// <summary>
            /// This value is -2445, between the PNG codes and the filter codes.
            /// </summary>
            IGE_DIB_RES_UNITS_NOT_SUPPORTED = -2445,
            /// <summary>
            /// Unable to read the file header using the extension.
            /// </summary>
            IGE_FILTER_CANT_GET_INFOFUNC = -2446,
            /// <summary>
            /// Unable to detect the image file header using the extension.
            /// </summary>
            IGE_FILTER_UNKNOWN_FORMAT = -2447,
            /// <summary>
            /// X is not initialized.  This error can occur if XInitThreads() is not called when using threads.
            /// </summary>
            IGE_X_NULL_DISPLAY = -2448,
            /// <summary>
            /// This error only occurs for MS Windows files that are damaged.
            /// </summary>
            IGE_INVALID_TAG = -2450,
            /// <summary>
            /// Invalid Image File Directory.
            /// </summary>
            IGE_INVALID_IFD = -2451,
            /// <summary>
            /// General error in processing an Image File Directory.
            /// </summary>
            IGE_IFD_PROC_FAILURE = -2452,
            /// <summary>
            /// Unable to skip ahead in the Image file.
            /// </summary>
            IGE_SEEK_FAILURE = -2453,
            /// <summary>
            /// Invalid byte order - valid values are II and MM.
            /// </summary>
            IGE_INVALID_BYTE_ORDER = -2454,
            /// <summary>
            /// Unable to read tagged information.
            /// </summary>
            IGE_CANT_READ_TAG_DATA = -2455,
            /// <summary>
            /// Unsupported bits-per-pixel.
            /// </summary>
            IGE_INVALID_BITS_PER_SAMPLE = -2456,
            /// <summary>
            /// Invalid color map image.
            /// </summary>
            IGE_INVALID_COLOR_MAP = -2457,
            /// <summary>
            /// Unsupported photometric interpretation - valid values are 0 and 1.
            /// </summary>
            IGE_INVALID_PHOTOMETRIC = -2458,
            /// <summary>
            /// The info is not available.
            /// </summary>
            IGE_INVALID_REQ_INFO = -2459,
            /// <summary>
            /// The values from -2460 to -2477 run in steps of one. Adding a code between them means
            /// choosing an unused number, since a reused one silently aliases an existing name.
            /// </summary>
            IGE_COMP_NOT_SUPPORTED = -2460,
            IGE_RASTER_FEED_ERROR = -2461,
            IGE_IMAGE_DATA_READ_ERROR = -2462,
            IGE_HEADER_WRITE_FAILED = -2463,
            IGE_DIB_GET_FAILURE = -2464,
            /// <summary>
            /// Unable to reallocate the memory.
            /// </summary>
            IGE_CANT_REALLOC_MEM = -2465,
            /// <summary>
            /// This and the next two values (-2466..-2468) cover writes; the matching reads sit
            /// near -2462.
            /// </summary>
            IGE_IFD_WRITE_ERROR = -2466,
            IGE_TAG_WRITE_ERROR = -2467,
            IGE_IMAGE_DATA_WRITE_ERROR = -2468,
            /// <summary>
            /// Can not convert the unsupported format of PlanarConfig to the interleaved format.
            /// </summary>
            IGE_PLANAR_CONFIG_ERROR = -2469,
            /// <summary>
            /// -2470 through -2472 follow straight on from IGE_PLANAR_CONFIG_ERROR.
            /// </summary>
            IGE_RASTER_TO_LONG = -2470,
            IGE_LZW_ERROR = -2471,
            IGE_INVALID_IMG_DEM = -2472,
            /// <summary>
            /// Bad data type was returned from kernel when trying to read a scanline.
            /// </summary>
            IGE_BAD_DATA_TYPE = -2473,
            /// <summary>
            /// -2474 through -2477 continue the same one-step run before IGE_REPAGE_FAILED at
            /// -2478.
            /// </summary>
            IGE_PAGE_COUNT_FAILURE = -2474,
            IGE_CORRUPTED_FILE = -2475,
            IGE_INVALID_STRIP_BYTE_CNT = -2476,
            IGE_INVALID_COMP_BIT_DEPTH = -2477,
            /// <summary>
            /// Unable to append the IFD.
            /// </summary>
            IGE_REPAGE_FAILED = -2478,
            /// <summary>
            /// Private Tag Type is not SAMPLE_BYTE, SAMPLE_ASCII or SAMPLE_SHORT.
            /// </summary>
            IGE_PRIV_TAG_TYPE_INVALID = -2479,
            /// <summary>
            /// LZW extension is not loaded.
            /// </summary>
            IGE_LZW_EXTENSION_NOT_LOADED = -2480,
            /// <summary>
            /// Tile bitmap is not defined.
            /// </summary>
            IGE_TILE_NOT_PRESENT = -2481,
            /// <summary>
            /// This value (-2482) sits between the tile and embedded-image codes.
            /// </summary>
            IGE_RASTER_WRITE_FAILURE = -2482,
            /// <summary>
            /// Error reading an imbedded image.
            /// </summary>
            IGE_IMBEDDED_IMAGE_FAILURE = -2483,
            /// <summary>
            /// ABIC extension not loaded.
            /// </summary>
            IGE_ABIC_EXTENSION_NOT_LOADED = -2484,
            /// <summary>
            /// JBIG extension not loaded.
            /// </summary>
            IGE_JBIG_EXTENSION_NOT_LOADED = -2485,
            /// <summary>
            /// JBIG image control not found.
            /// </summary>
            IGE_JBG_IMG_CNTRL_NOT_FOUND = -2486,
            /// <summary>
            /// Invalid format specified, only Windows or PC Paintbrush formats can be compressed/decompressed.
            /// </summary>
            IGE_CLP_INVALID_FORMAT_ID = -2500,
            /// <summary>
            /// The values step by ten from here (-2510, -2520, then -2530 below).
            /// </summary>
            IGE_ICA_COMP_NOT_SUPPORTED = -2510,
            IGE_ICA_IBM_MMR_COMP_ERROR = -2520,
            /// <summary>
            /// Error reading a class F image.
            /// </summary>
            IGE_TIF_INVALID_CLASS_F_IMAGE = -2530,
            /// <summary>
            /// From -2540 to -2600 the codes step by ten. The sequence ends at -2600, which
            /// collides with IGE_ALPHA_NOT_PRESENT.
            /// </summary>
            IGE_JBIG_STREAM_OPEN_FAILURE = -2540,
            /// <summary>
            /// This and the next two are fixed at -2550, -2560 and -2570.
            /// </summary>
            IGE_CANNT_OPEN_FTP_FILE = -2550,
            IGE_CANNT_OPEN_HTTP_FILE = -2560,
            IGE_CANNT_OPEN_GOPHER_FILE = -2570,
            /// <summary>
            /// Unable to open a temporary file for saving an Internet file.
            /// </summary>
            IGE_CANNT_OPEN_TEMPORARY_FILE = -2580,
            /// <summary>
            /// This is -2590. The following member lands on -2600, which is already in use.
            /// </summary>
            IGE_CANNT_OPEN_INTERNET_CONNECTION = -2590,
            /// <summary>
            /// This value equals IGE_ALPHA_NOT_PRESENT (-2600), so the two names are
            /// interchangeable at run time. Enum.ToString and Enum.GetName may return either name,
            /// and a switch cannot hold case labels for both.
            /// </summary>
            IGE_CANNT_OPEN_INTERNET_SESSION = -2600,
            /// <summary>
            /// More bytes might have been written than the number of bytes in the output buffer.
            /// </summary>
            IGE_END_OF_IMAGE = -2610,
            /// <summary>
            /// Unable to delete page from file manager.
            /// </summary>
            IGE_OCX_CANT_DELETE_PAGE = -2700,
            /// <summary>
            /// Unable to load memory file.
            /// </summary>
            IGE_OCX_CANT_LOADMEM = -2701,
            /// <summary>
            /// Unable to retrieve information about the file type.
            /// </summary>
            IGE_OCX_CANT_GET_FILETYPE = -2702,
            /// <summary>
            /// Unable to retrieve information about the compression type.
            /// </summary>
            IGE_OCX_CANT_GET_COMPRESS_TYPE = -2703,
            /// <summary>
            /// Unable to retrieve information about the index.
            /// </summary>
            IGE_OCX_CANT_SET_IMAGE_INDEX = -2704,
            /// <summary>
            /// Unable to separate color.
            /// </summary>
            IGE_OCX_COLOR_SEPARATE_FAILED = -2705,
            /// <summary>
            /// Unable to retrieve information about the documentation node.
            /// </summary>
            IGE_OCX_DOC_NODE_IS_INVALID = -2706,
            /// <summary>
            /// Unable to retrieve page information.
            /// </summary>
            IGE_OCX_CAN_GET_PAGE_COUNT = -2707,
            /// <summary>
            /// Unable to load document.
            /// </summary>
            IGE_OCX_CANT_LOAD_DOC = -2708,
            /// <summary>
            /// Unable to combine color.
            /// </summary>
            IGE_OCX_COLOR_COMBINE_FAILED = -2709,
            /// <summary>
            /// A common printing error occured.
            /// </summary>
            IGE_OCX_COMMON_PRINT_ERROR = -2710,
            /// <summary>
            /// The image is already locked.
            /// </summary>
            IGE_IMAGE_IS_LOCKED = -2900,
            /// <summary>
            /// Can not lock an image.
            /// </summary>
            IGE_CANT_LOCK_IMAGE = -2901,
            /// <summary>
            /// Can not unlock an image.
            /// </summary>
            IGE_CANT_UNLOCK_IMAGE = -2902,
            /// <summary>
            /// Can not lock the data in a bitmap.
            /// </summary>
            IGE_CANT_LOCK_DATA = -2903,
            /// <summary>
            /// Can not unlock the data in a bitmap.
            /// </summary>
            IGE_CANT_UNLOCK_DATA = -2904,
            /// <summary>
            /// File manager doesn't allow you to load a file that has fewer bits than the current image.
            /// </summary>
            IGE_WRONG_DIB_BIT_COUNT = -3000,
            /// <summary>
            /// Failed to lock a resource.
            /// </summary>
            IGE_LOCK_FAILED = -3010,
            /// <summary>
            /// Failed to allocate memory.
            /// </summary>
            IGE_ALLOC_FAILED = -3020,
            /// <summary>
            /// Failed to free memory.
            /// </summary>
            IGE_FREE_FAILED = -3030,
            /// <summary>
            /// This value is -3040, between the free-failure and handle codes.
            /// </summary>
            IGE_BAD_KERN_TYPE = -3040,
            /// <summary>
            /// Used up all of the handles reserved for this application.
            /// </summary>
            IGE_AI_HANDLES_USED_UP = -3050,
            /// <summary>
            /// Invalid offscreen bitmap handle.
            /// </summary>
            IGE_AI_HANDLE_INVALID = -3060,
            /// <summary>
            /// Both DIBs must have the same bitcount and dimensions.
            /// </summary>
            IGE_DIBS_ARE_INCOMPATIBLE = -3070,
            /// <summary>
            /// Both DIBs need to have the same dimensions.
            /// </summary>
            IGE_DIB_DIMENSIONS_NOT_EQUAL = -3090,
            /// <summary>
            /// Both DIBs need to have the same bit count.
            /// </summary>
            IGE_DIB_BIT_COUNTS_NOT_EQUAL = -3100,
            /// <summary>
            /// This is -3101, one below IGE_DIB_BIT_COUNTS_NOT_EQUAL, rather than the step of ten
            /// used around it.
            /// </summary>
            IGE_DIB_HAS_NO_PALETTE = -3101,
            /// <summary>
            /// The values from -3110 to -3210 step by ten, and the documented members at
            /// -3120..-3140 are interleaved with them.
            /// </summary>
            IGE_ROI_WRONG_TYPE = -3110,
            /// <summary>
            /// The source and destination ROI shape should be convex.
            /// </summary>
            IGE_REQUIRES_CONVEX_ROI = -3120,
            /// <summary>
            /// The ramp direction is not supported.
            /// </summary>
            IGE_INVALID_RAMP_DIRECTION = -3130,
            /// <summary>
            /// LUT Arithmetic function is not supported.
            /// </summary>
            IGE_INVALID_LUT_ARITH_FUNC = -3140,
            /// <summary>
            /// -3150 through -3210 follow on in steps of ten.
            /// </summary>
            IGE_INVALID_KERN_MOTION_EXTENT = -3150,
            IGE_INVALID_NOISE_TYPE = -3160,
            IGE_INVALID_KERN_NORMALIZER = -3170,
            IGE_INVALID_SIGMA = -3180,
            IGE_INVALID_SKEW_POINTS = -3190,
            IGE_TILE_IS_LARGER_THAN_IMAGE = -3200,
            IGE_COLOR_SPACE_INVALID = -3210,
            /// <summary>
            /// Invalid DIB pointer; the DIB is probably locked by another function.
            /// </summary>
            IGE_DIB_POINTER_IS_NULL = -3220,
            /// <summary>
            /// Requested kernel procedure is invalid for a DIB of the current format.
            /// </summary>
            IGE_PROC_INVAL_FOR_BIT_COUNT = -3300,
            /// <summary>
            /// Invalid procedure for 8bit grayscale image.
            /// </summary>
            IGE_PROC_INVAL_FOR_PALETTE_IMG = -3310,
            /// <summary>
            /// Invalid parameter input for the function.
            /// </summary>
            IGE_PARAMETER_OUT_OF_LIMITS = -3320,
            /// <summary>
            /// Invalid pointer input for the function.
            /// </summary>
            IGE_INVALID_POINTER = -3330,
            /// <summary>
            /// This and the next value are -3340 and -3350. IGE_PASSWORD_INVALID at -1016 is a
            /// separate value.
            /// </summary>
            IGE_INVALID_ENCRYPT_MODE = -3340,
            IGE_PASSWORD_LENGTH_INVALID = -3350,
            /// <summary>
            /// Palette insensitive processing can only be conducted with 8-bit grayscale bitmaps.
            /// </summary>
            IGE_PROC_REQUIRE_8BIT_GRAYSCALE = -3360,
            /// <summary>
            /// From here to -3400 the step is ten. After that, -3420..-3423 step by one.
            /// </summary>
            IGE_INVALID_RESOLUTION_UNIT = -3370,
            IGE_POINTER_IS_NULL = -3380,
            IGE_INVALID_BIT_MASK = -3390,
            /// <summary>
            /// This is -3400. The next value, -3410, is the last ten-step before the one-step run.
            /// </summary>
            IGE_DIB_DIMENSIONS_ARE_INVALID = -3400,
            IGE_PROC_INVAL_FOR_8BIT_INDEXED = -3410,
            IGE_RASTER_LINE_INVALID = -3420,
            /// <summary>
            /// -3421 through -3423 follow IGE_RASTER_LINE_INVALID in steps of one.
            /// </summary>
            IGE_INVALID_CLIPING_RECT = -3421,
            IGE_INVALID_ALPHA_CHANNEL = -3422,
            IGE_INVALID_RESOLUTION_VALUE = -3423,
            /// <summary>
            /// File manager was unable to open the file.  Possible causes include: the file does not exist, the path is invalid, or there might be a problem with the disk.
            /// </summary>
            IGE_FILE_CANT_OPEN = -3440,
            /// <summary>
            /// This and the next value are -3441 and -3442, straight after IGE_FILE_CANT_OPEN.
            /// IGE_FILE_INVALID_FILENAME is -3443 and IGE_FILE_INVALID_PATH jumps to -3450.
            /// </summary>
            IGE_FILE_CANT_SAVE = -3441,
            IGE_FILE_CANT_DELETE = -3442,
            IGE_FILE_INVALID_FILENAME = -3443,
            IGE_FILE_INVALID_PATH = -3450,
            /// <summary>
            /// This is -3500. It is distinct from IGE_TW_WRONG_CB_TYPE (-4300) and
            /// IGE_MS61_WRONG_CB_TYPE (-4715), which carry similar names.
            /// </summary>
            IGE_BATCH_WRONG_CB_TYPE = -3500,
            /// <summary>
            /// -3600 through -3604 step by one; one value per file kind.
            /// </summary>
            IGE_FILE_IS_SYSTEM_FILE = -3600,
            IGE_FILE_IS_EXE = -3601,
            IGE_FILE_IS_ZIP = -3602,
            IGE_FILE_IS_DOC = -3603,
            IGE_FILE_IS_HLP = -3604,
            /// <summary>
            /// -3700 through -3702 step by one; IGE_FUNCTION_DOESNT_EXIST ends the run.
            /// </summary>
            IGE_CANT_ATTACH_COMP = -3700,
            IGE_COMPONENT_NOT_ATTACHED = -3701,
            /// <summary>
            /// Illegal function was called.
            /// </summary>
            IGE_FUNCTION_DOESNT_EXIST = -3702,
            /// <summary>
            /// Despite its name this value is negative (-4000). A "code &lt; 0" or "code !=
            /// IGE_SUCCESS" test counts it as a failure; only IGE_SUCCESS is zero.
            /// </summary>
            IGE_TW_SM_SUCCESS = -4000,
            /// <summary>
            /// -4001 through -4010 follow IGE_TW_SM_SUCCESS in steps of one. The TWAIN codes then
            /// continue at -4011.
            /// </summary>
            IGE_TW_SM_BUMMER = -4001,
            IGE_TW_SM_LOWMEMORY = -4002,
            IGE_TW_SM_NODS = -4003,
            IGE_TW_SM_MAXCONNECTIONS = -4004,
            IGE_TW_SM_OPERATIONERROR = -4005,
            IGE_TW_SM_BADCAP = -4006,
            IGE_TW_SM_BADPROTOCOL = -4007,
            IGE_TW_SM_BADVALUE = -4008,
            IGE_TW_SM_SEQERROR = -4009,
            IGE_TW_SM_BADDEST = -4010,
            /// <summary>
            /// Unable to open either TWAIN 32 or TWAIN 16 DSM.
            /// </summary>
            IGE_TW_CANT_OPENDSM = -4011,
            /// <summary>
            /// Unable to open a source using either twUserSelect() or twSelect().
            /// </summary>
            IGE_TW_CANT_OPENDS = -4012,
            /// <summary>
            /// The source cannot be enabled.
            /// </summary>
            IGE_TW_CANT_ENABLEDS = -4013,
            /// <summary>
            /// Unable to find or open either TWAIN 32 or TWAIN 16 DSM.
            /// </summary>
            IGE_TW_CANT_FINDDSM = -4014,
            /// <summary>
            /// Unable to load either TWAIN 32 or TWAIN 16 DSM.
            /// </summary>
            IGE_TW_CANT_LOADDSM = -4015,
            /// <summary>
            /// Failed to scan images.
            /// </summary>
            IGE_TW_CANT_SCAN_PAGES = -4016,
            /// <summary>
            /// Unable to setup image transfer.
            /// </summary>
            IGE_TW_CANT_TRANSFERIMAGE = -4017,
            /// <summary>
            /// There is a problem with the DSM.
            /// </summary>
            IGE_TW_CANT_GETDSMADDR = -4018,
            /// <summary>
            /// Unable to process scanning message.
            /// </summary>
            IGE_TW_CANT_PROCESSMSG = -4019,
            /// <summary>
            /// Invalid DIB handle.
            /// </summary>
            IGE_TW_INVALID_DIBHANDLE = -4020,
            /// <summary>
            /// Unable to set ICAP Pixel Flavor during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_PIX_FLAVOR = -4021,
            /// <summary>
            /// Unable to set ICAP Pixel Type during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_PIXELTYPE = -4022,
            /// <summary>
            /// Unable to set ICAP Bit Depth during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_BITDEPTH = -4023,
            /// <summary>
            /// Unable to set ICAP Units during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_UNITS = -4024,
            /// <summary>
            /// Unable to set ICAP X Resolution during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_XRESOLUTION = -4025,
            /// <summary>
            /// Unable ICAP Y Resolution during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_YRESOLUTION = -4026,
            /// <summary>
            /// Unable to set Image Layout during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_IMAGELAYOUT = -4027,
            /// <summary>
            /// Unable to set ICAP Bright during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_BRIGHTNESS = -4028,
            /// <summary>
            /// Unable to set ICAP Contrast during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_CONTRAST = -4029,
            /// <summary>
            /// Failed to set one of the scanning parameters - only applicable when using the IGE_TW_SELECT_CAP connection type.
            /// </summary>
            IGE_TW_CANT_SET_SCAN_PARAMETETRS = -4030,
            /// <summary>
            /// Failed to open the default scanner.
            /// </summary>
            IGE_TW_CANT_OPEN_DEF_SRC = -4031,
            /// <summary>
            /// User cancels selecting sources.
            /// </summary>
            IGE_TW_USER_CANCEL_SEL_SRC = -4032,
            /// <summary>
            /// User cancels transfer images.
            /// </summary>
            IGE_TW_IMAGE_TRANSFER_IS_CANCELED = -4033,
            /// <summary>
            /// Can not get image layout.
            /// </summary>
            IGE_TW_CAN_NOT_GET_IMAGE_INFO = -4034,
            /// <summary>
            /// Either DSM_32.DLL or DSM_16.DLL was not found in the TWAIN directory.
            /// </summary>
            IGE_TW_WHERE_IS_NO_TWAIN_DLL = -4035,
            /// <summary>
            /// Unable to Enable ADF.
            /// </summary>
            IGE_TW_CAN_NOT_ENABLE_ADF = -4041,
            /// <summary>
            /// Unable to Disable ADF
            /// </summary>
            IGE_TW_CAN_NOT_DISABLE_ADF = -4042,
            /// <summary>
            /// Scanning cancelled by the user.
            /// </summary>
            IGE_TW_SCANNING_IS_CANCELED = -4043,
            /// <summary>
            /// Failed to retrieve version information of the TWAIN driver.
            /// </summary>
            IGE_TW_ERROR_GET_FILE_VERSION = -4044,
            /// <summary>
            /// Bits per pixel passed to a transfer function is not correct.
            /// </summary>
            IGE_TW_BAD_VALUE_FOR_BITS_PER_PIX = -4045,
            /// <summary>
            /// Unable to close either TWAIN 32 or TWAIN 16 DSM.
            /// </summary>
            IGE_TW_CANT_CLOSE_DSM = -4046,
            /// <summary>
            /// Unable to open the DS.
            /// </summary>
            IGE_TW_CANT_OPEN_DS = -4047,
            /// <summary>
            /// The DS cannot be closed.
            /// </summary>
            IGE_TW_CANT_CLOSE_DS = -4048,
            /// <summary>
            /// The DS cannot be enabled.
            /// </summary>
            IGE_TW_CANT_ENABLE_DS = -4049,
            /// <summary>
            /// The DS cannot be disabled.
            /// </summary>
            IGE_TW_CANT_DISABLE_DS = -4050,
            /// <summary>
            /// The Condition Type value passed to twGetConditionCode36() is not valid.
            /// </summary>
            IGE_TW_WRONG_CONT_TYPE = -4051,
            /// <summary>
            /// Unable to set ICAP Duplex.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_DUPLEX = -4052,
            /// <summary>
            /// Failed to query a source for a supported transfer mode.
            /// </summary>
            IGE_TW_TRANSFER_MODE_REQUEST_FAILED = -4100,
            /// <summary>
            /// The selected source does not support a transfer mode specified.
            /// </summary>
            IGE_TW_DS_DOES_NOT_SUPPORT_TRANSFER_MODE = -4101,
            /// <summary>
            /// Failed to query a source for a file format.
            /// </summary>
            IGE_TW_FILE_FORMATS_REQUEST_FAILED = -4102,
            /// <summary>
            /// The selected source does not support a file format specified.
            /// </summary>
            IGE_TW_DS_DOESN_SUPPORT_FILE_FORMAT = -4103,
            /// <summary>
            /// Failed to set one or more of the image transfer parameters.
            /// </summary>
            IGE_TW_CAN_NOT_SET_TRANSFER_PARAMETERS = -4104,
            /// <summary>
            /// Failed to set a transfer mode.
            /// </summary>
            IGE_TW_CANT_SET_TRANSFER_MODE = -4105,
            /// <summary>
            /// Disk file transfer failed.
            /// </summary>
            IGE_TW_DISK_FILE_TRANSFER_FAILED = -4106,
            /// <summary>
            /// Failed to get one or more image transfer parameters.
            /// </summary>
            IGE_TW_CAN_NOT_GET_TRANSFER_PARAMETERS = -4107,
            /// <summary>
            /// Invalid image parameters.
            /// </summary>
            IGE_TW_INVALID_IMAGE_PARAMETERS = -4108,
            /// <summary>
            /// Compression is not supported by the selected data source.
            /// </summary>
            IGE_TW_COMPRESSION_IS_NOT_SUPPORTED = -4109,
            /// <summary>
            /// The selected source does not support the request transfer mode.
            /// </summary>
            IGE_TW_INVALID_TRANSFER_MODE = -4110,
            /// <summary>
            /// Image transfer failed.
            /// </summary>
            IGE_TW_IMAGE_TRANSFER_FAILED = -4120,
            /// <summary>
            /// Failed to allocate container.
            /// </summary>
            IGE_TW_CANT_ALLOC_CONTAINER = -4130,
            /// <summary>
            /// Unable to set ICAP Compression during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_COMPRESSION = -4131,
            /// <summary>
            /// Unable to set Auto bright during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_AUTOBRIGHT = -4132,
            /// <summary>
            /// Unable to set ICAP Gamma during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_GAMMA = -4133,
            /// <summary>
            /// Value is not between 0 and 359.
            /// </summary>
            IGE_TW_WRONG_ICAP_ROTATION_VALUE = -4134,
            /// <summary>
            /// Unable to set ICAP Rotation during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_ROTATION = -4135,
            /// <summary>
            /// Value is not between -100 and 100.
            /// </summary>
            IGE_TW_WRONG_ICAP_HIGHLIGHT_VALUE = -4136,
            /// <summary>
            /// Unable to set ICAP Highlight during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_HIGHLIGHT = -4137,
            /// <summary>
            /// Value is not between -100 and 100.
            /// </summary>
            IGE_TW_WRONG_ICAP_SHADOW_VALUE = -4138,
            /// <summary>
            /// Unable to set ICAP Shadow during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_SHADOW = -4139,
            /// <summary>
            /// Value is not between -1 and 1.
            /// </summary>
            IGE_TW_WRONG_CAP_FO_VALUE = -4140,
            /// <summary>
            /// Unable to set ICAP FO during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_FO = -4141,
            /// <summary>
            /// Value is not between -1 and 1.
            /// </summary>
            IGE_TW_WRONG_CAP_KFACTOR_VALUE = -4142,
            /// <summary>
            /// Unable to set ICAP KFactor during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_KFACTOR = -4143,
            /// <summary>
            /// Value is not 0 or 1.
            /// </summary>
            IGE_TW_WRONG_CAP_PMI_VALUE = -4144,
            /// <summary>
            /// Unable to set ICAP PMI during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_PMI = -4145,
            /// <summary>
            /// Value is not between 1 and 400.
            /// </summary>
            IGE_TW_WRONG_ICAP_XSCALING_VALUE = -4146,
            /// <summary>
            /// Unable to set ICAP Xscaling during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_XSCALING = -4147,
            /// <summary>
            /// Value is not between 1 and 400.
            /// </summary>
            IGE_TW_WRONG_ICAP_YSCALING_VALUE = -4148,
            /// <summary>
            /// Unable to set ICAP Yscaling during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_YSCALING = -4149,
            /// <summary>
            /// Unable to set ICAP Tiles during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_TILES = -4150,
            /// <summary>
            /// Unable to set ICAP Orientation during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_ORIENTATION = -4151,
            /// <summary>
            /// Unable to set ICAP JPEGPixelType during acquisition.
            /// </summary>
            IGE_TW_CANT_SET_ICAP_JPEGPIXELTYPE = -4152,
            /// <summary>
            /// Unable to find the source.
            /// </summary>
            IGE_TW_CANT_FIND_DS_SPECIFIED = -4200,
            /// <summary>
            /// -4201 through -4203 follow IGE_TW_CANT_FIND_DS_SPECIFIED in steps of one.
            /// </summary>
            IGE_TW_DS_ENUMARATE_FAILED = -4201,
            IGE_TW_DS_INFO_IS_NOT_AVAIL = -4202,
            IGE_TW_CANT_GET_DEFAULT_DS = -4203,
            /// <summary>
            /// Failed to lock container. Cannot Get/Set data within that container.
            /// </summary>
            IGE_CANT_LOCK_CONTAINER = -4210,
            /// <summary>
            /// Unable to write data within container of unsupported type.
            /// </summary>
            IGE_TW_UNSUPPORTED_CONT_TYPE = -4211,
            /// <summary>
            /// Unable to query the Capability.
            /// </summary>
            IGE_TW_CAP_QUERY_FAILED = -4212,
            /// <summary>
            /// Unknow Cap Id was requested.
            /// </summary>
            IGE_TW_CAP_ID_NOT_FOUND = -4213,
            /// <summary>
            /// -4214 through -4219 step by one. The run then jumps to -4230 for
            /// IGE_TW_CANT_QUERY_CAP.
            /// </summary>
            IGE_TW_CANT_GET_CAP_STORAGE = -4214,
            IGE_TW_WRONG_CAP_INTERNAL_TYPE = -4215,
            IGE_TW_NO_MORE_CAP_VALUES = -4216,
            IGE_TW_NO_NEXT_CAP_VALUE_INFO = -4217,
            IGE_TW_NO_DFLT_CAP_VALUE_INFO = -4218,
            IGE_TW_NO_CURR_CAP_VALUE_INFO = -4219,
            IGE_TW_CANT_QUERY_CAP = -4230,
            /// <summary>
            /// Failed to set feeder mode.
            /// </summary>
            IGE_TW_CANT_SET_FEEDER = -4231,
            /// <summary>
            /// Call to an a function that requested a specific type of capability returned another type of capability instead.
            /// </summary>
            IGE_TW_WRONG_CAP_TYPE = -4240,
            /// <summary>
            /// Wrong index passed to GetCap - (TWON_ARRAY, TWON_ENUMERATION, TWON_RANGE)
            /// </summary>
            IGE_TW_WROND_INDEX = -4241,
            /// <summary>
            /// Unable to read external container property - (ACAP_PIXELTYPE, ACAP_AUDIOINFO)
            /// </summary>
            IGE_TW_CANT_GET_CURRENT_VALUE = -4242,
            /// <summary>
            /// -4243 through -4246 step by one. IGE_PALETTE_TYPE_NOT_SUPPORTED carries no TW in its
            /// name but sits inside this run.
            /// </summary>
            IGE_TW_PIX_TYPE_MISMATCH = -4243,
            IGE_TW_CANT_GET_PALETTE = -4244,
            IGE_PALETTE_TYPE_NOT_SUPPORTED = -4245,
            IGE_TW_PALETTE_SIZE_MISMATCH = -4246,
            /// <summary>
            /// The selected individual capability is not supported by the PC's version of Windows.
            /// </summary>
            IGE_TW_PIXEL_TYPE_UNSUPPORTED = -4247,
            /// <summary>
            /// -4300 through -4302 form their own run, apart from the -42xx capability codes.
            /// </summary>
            IGE_TW_WRONG_CB_TYPE = -4300,
            IGE_TW_CAN_NOT_GET_IMAGE_LAYOUT = -4301,
            IGE_TW_TRANSFER_CB_CANCELED = -4302,
            /// <summary>
            /// The IGE_MS61_ errors use -4611..-4613, -4646 and -4700..-4718.
            /// IGE_IMAGE_BUFFER_FILE_FAILURE (-4710) is inside that run though it has no MS61 in
            /// its name.
            /// </summary>
            IGE_MS61_CANT_OPEN = -4611,
            IGE_MS61_CANT_OPEN_DRIVER = -4612,
            IGE_MS61_CANT_ENABLE_DRIVER = -4613,
            IGE_MS61_CANT_CLOSE = -4646,
            /// <summary>
            /// This shares -4700 with IGW_FILTER_DECODING_FAILURE, so a returned -4700 cannot say
            /// by itself whether it is this error or that partial-decode warning. Whoever reads it
            /// has to know which call produced it.
            /// </summary>
            IGE_MS61_DLL_ACCESS = -4700,
            IGE_MS61_CANT_SELECT_DRIVER = -4701,
            IGE_MS61_CANT_GET_IMAGE_INFO = -4702,
            IGE_MS61_CANT_GET_IMAGE_LAYOUT = -4703,
            IGE_MS61_TRANSFER_CB_CANCELED = -4704,
            IGE_MS61_IMAGE_TRANSFER_IS_CANCELED = -4705,
            IGE_MS61_CANT_GET_SETTINGS = -4706,
            IGE_MS61_KERNEL_FUNCTION_ERROR = -4707,
            IGE_MS61_SCANNER_UNACCESSIBLE = -4708,
            IGE_MS61_SCANNING_FAILED = -4709,
            IGE_IMAGE_BUFFER_FILE_FAILURE = -4710,
            IGE_MS61_NOT_SUPPORTED_COMPRESSION = -4711,
            IGE_MS61_SCAN_RASTER_TOO_LONG = -4712,
            IGE_MS61_KERNEL_FUNCTION_EXCEPTION = -4713,
            IGE_MS61_CANT_TRANSFERIMAGE = -4714,
            IGE_MS61_WRONG_CB_TYPE = -4715,
            IGE_MS61_CANT_SELECT_DRIVER_IN_MANUAL_MODE = -4716,
            IGE_MS61_CANT_GET_DRIVER_NAME = -4717,
            IGE_MS61_UNSUPPORTED_CAPABILITY = -4718,
            /// <summary>
            /// This shares -4800 with IGW_MP_INVALID_PAGE_NUMBER. As with -4700, Enum.GetName gives
            /// only one of the two names, and a switch over this enum can label -4800 only once.
            /// </summary>
            IGE_CANT_OPEN_PARAMETER_MUTEX = -4800,
            IGE_CANT_OPEN_FORMAT_STORAGE_MUTEX = -4801,
            /// <summary>
            /// From -4805 on, most values step by five or ten. Each is unique except that -4800
            /// above is shared with a warning.
            /// </summary>
            IGE_FAIL_TO_ALLOC_PAMETER_GROUP = -4805,
            IGE_THREAD_ALREADY_ASSOCIATED = -4810,
            IGE_INVALID_OBJECT = -4811,
            IGE_GROUP_IS_NOT_EXIST = -4815,
            IGE_FAIL_TO_ALLOC_MUTEX = -4820,
            IGE_INVALID_FORMAT_METHOD_ID = -4825,
            IGE_INVALID_FORMAT_HEADER = -4830,
            IGE_INVALID_FORMAT_BIT_COUNT = -4835,
            IGE_FORMAT_OPERATION_IS_NOT_SUPPORTED = -4840,
            /// <summary>
            /// The values from -4850 to -4910 step by ten, skipping -4900.
            /// IGW_AVI_PARTIAL_BAD_FRAMES uses -4900, so that slot is not free.
            /// </summary>
            IGE_INVALID_DISPLAY_PARAMETER = -4850,
            IGE_INVALID_DEVICE_CONTEXT = -4860,
            IGE_INVALID_IMAGE_HANDLE = -4870,
            IGE_INVALID_PARAMETER = -4880,
            IGE_INVALID_PRM_OPERATION = -4890,
            IGE_FAIL_TO_DRAW_IMAGE = -4910,
            /// <summary>
            /// The IGE_XRX_ codes run from -5000 to -5048 with gaps at -5007, -5009, -5022. The CV
            /// group follows from -5100.
            /// </summary>
            IGE_XRX_CANNOT_INIT_XRX_SESSION = -5000,
            IGE_XRX_BAD_POINTER = -5001,
            IGE_XRX_BAD_HANDLE = -5002,
            IGE_XRX_NOT_INITIALIZED = -5003,
            IGE_XRX_BAD_PARAM_ID = -5004,
            IGE_XRX_BAD_PARAM_VALUE = -5005,
            IGE_XRX_BAD_TIME = -5006,
            IGE_XRX_BAD_MODE = -5008,
            IGE_XRX_LANG_OVERFLOW = -5010,
            IGE_XRX_BAD_LANGID = -5011,
            IGE_XRX_NO_LANG = -5012,
            IGE_XRX_BAD_PARAMETER = -5013,
            IGE_XRX_NO_VERIFICATION = -5014,
            IGE_XRX_NO_MEMORY = -5015,
            IGE_XRX_BAD_HEAP = -5016,
            IGE_XRX_UNKNOWN = -5017,
            IGE_XRX_BAD_POLYGON = -5018,
            IGE_XRX_ACCESS_DENIED = -5019,
            IGE_XRX_BAD_ORIENTATION = -5020,
            IGE_XRX_REGION_OCCLUDED = -5021,
            IGE_XRX_FATAL = -5023,
            IGE_XRX_BAD_IMAGE_FORMAT = -5024,
            IGE_XRX_BAD_FILE = -5025,
            IGE_XRX_NOT_IDLE = -5026,
            IGE_XRX_NOT_WAIT = -5027,
            IGE_XRX_TOO_MANY_RESMODE = -5028,
            IGE_XRX_BAD_PAGE_NUMBER = -5029,
            IGE_XRX_BAD_imageGearHandle = -5030,
            IGE_XRX_BAD_COMBINATION = -5031,
            IGE_XRX_BAD_INTERNAL_DDB = -5032,
            IGE_XRX_NO_IMAGE = -5033,
            IGE_XRX_BAD_REGION = -5034,
            IGE_XRX_LEX_OVERFLOW = -5035,
            IGE_XRX_PP_FAILED = -5036,
            IGE_XRX_NO_LICENSE_API = -5037,
            IGE_XRX_NO_LICENSE_SERVER = -5038,
            IGE_XRX_NO_OUTPUT_INFO = -5039,
            IGE_XRX_NO_INPUT_INFO = -5040,
            IGE_XRX_IMAGE_BUFFER_OVERFLOW = -5041,
            IGE_XRX_TIMEOUT = -5042,
            IGE_XRX_BAD_VERSION = -5043,
            IGE_XRX_PROCESSING_CANCEL = -5044,
            IGE_XRX_WRITE_FAILED = -5045,
            IGE_XRX_BAD_RESOLUTION = -5046,
            IGE_XRX_BAD_BITCOUNT = -5047,
            IGE_XRX_NOT_SUPPORTED_FORMAT = -5048,
            /// <summary>
            /// -5100 through -5119 with gaps at -5109, -5114, -5115 and -5117.
            /// </summary>
            IGE_XRX_CV_UNKNOWN = -5100,
            IGE_XRX_CV_EOD = -5101,
            IGE_XRX_CV_NIL = -5102,
            IGE_XRX_CV_BADINPUT = -5103,
            IGE_XRX_CV_DC = -5104,
            IGE_XRX_CV_FA = -5105,
            IGE_XRX_CV_MEM = -5106,
            IGE_XRX_CV_FILE = -5107,
            IGE_XRX_CV_SET = -5108,
            IGE_XRX_CV_VERSION = -5110,
            IGE_XRX_CV_FILEDELETE = -5111,
            IGE_XRX_CV_FILECANCEL = -5112,
            IGE_XRX_CV_PREOPENFAIL = -5113,
            IGE_XRX_CV_DISKSPACE = -5116,
            IGE_XRX_CV_XDOCFLAVOR = -5118,
            IGE_XRX_CV_NODATA = -5119,
            /// <summary>
            /// The barcode-related codes run from -5200 to -5220 in steps of one.
            /// </summary>
            IGE_BAR_CANT_LOAD = -5200,
            IGE_BAR_CANT_UNLOAD = -5201,
            IGE_BAR_CANT_OPEN = -5202,
            IGE_BAR_CANT_CLOSE = -5203,
            IGE_BAR_CANT_GET_API_FUNCTION = -5204,
            IGE_BAR_API_FUNCTION_EXCEPTION = -5205,
            IGE_WORKIMAGE_NOT_CREATED = -5206,
            IGE_NOT_CONVERTED_RUNS_TO_DIB = -5207,
            IGE_IMAGE_DIB_PNTR_NOT_GOT = -5208,
            IGE_LOADDIB_FAILURE = -5209,
            IGE_REGION_SPECIFIED_FAILURE = -5210,
            IGE_BARCODES_NOT_READ = -5211,
            IGE_BAR_TEXT_NOT_READ = -5212,
            IGE_BAR_REGION_NOT_REMOVED = -5213,
            IGE_BAR_NOT_LICENSED = -5214,
            IGE_BAR_SYMBOLOGY_UNLICENSED = -5215,
            IGE_BAR_SYMBOLOGY_SELECT_FAILURE = -5216,
            /// <summary>
            /// Error occurred while setting the system parameters.
            /// </summary>
            IGE_BAR_SETUP_FAILURE = -5217,
            /// <summary>
            /// Error occured within the Barcode API.  Refer to the documentation for the individual API being called for possible reasons for failure.
            /// </summary>
            IGE_BAR_BASE_API_FAILURE = -5218,
            IGE_BAR_SEARCH_ORDER_FAILURE = -5219,
            IGE_BAR_EFFORT_OUT_OF_RANGE = -5220,
            /// <summary>
            /// -5300, -5301 and -5350 cover the PDF and text codes. The -54xx codes that follow
            /// step by one.
            /// </summary>
            IGE_PDFREAD_PSERROR = -5300,
            IGE_PDFREAD_GENERAL = -5301,
            IGE_PS2TEXT_ERROR = -5350,
            IGE_MP_INVALID_HANDLE = -5400,
            IGE_MP_IMVALID_PAGE_NUMBER = -5401,
            IGE_MP_CANT_OPEN_MUTEX = -5402,
            IGE_MP_ASSOCIATE_FAILURE = -5403,
            IGE_MP_IMAGE_NOT_ASSOCIATED = -5404,
            /// <summary>
            /// From -6000 the codes step by ten to -6040. Then -7000..-7020 also step by ten, and
            /// -8000 stands alone.
            /// </summary>
            IGE_REGISTER_CLASS_FAILED = -6000,
            IGE_CREATE_WINDOW_FAILED = -6010,
            IGE_WINDOW_NOT_ASSOCATED = -6020,
            IGE_INVALID_WINDOW = -6030,
            IGE_UNREGISTER_CLASS_FAILED = -6040,
            IGE_VBX_INVALID_FUNCTION_NUM = -7000,
            IGE_ROTATE_ENUMERATED_VALUES_NOT_USED = -7010,
            IGE_GUIWINDOW_TYPE_INVALID = -7020,
            IGE_UNREGISTERED_HAB = -8000,
            /// <summary>
            /// Region data is invalid - token EOR is invalid.
            /// </summary>
            INVALID_REGION_DATA = -9000,
            /// <summary>
            /// Region data is invalid - token EOR is invalid.
            /// </summary>
            IGE_INVALID_REGION_DATA = -9000,
            /// <summary>
            /// This name and the next have the same value, -9001, like the INVALID_REGION_DATA and
            /// IGE_INVALID_REGION_DATA pair at -9000. Code may compare against either name, but
            /// only one of each pair can appear as a case label.
            /// </summary>
            INVALID_PARAMETER_FOR_PROCESSING_WITH_REGION = -9001,
            /// <summary>
            /// Enum.Parse, IsDefined and casts treat this name and
            /// INVALID_PARAMETER_FOR_PROCESSING_WITH_REGION as one value. Keep their numbers
            /// identical, or stored or compared codes will start to disagree.
            /// </summary>
            IGE_INVALID_PARAMETER_FOR_PROCESSING_WITH_REGION = -9001,
            /// <summary>
            /// Decompress layer function failed because the bitmap handle was currently not holding LURA/MASTER image.
            /// </summary>
            IGE_LURADOC_INVALID_DECOMPRESS_LAYERS = -9100,
            /// <summary>
            /// CompressLayersEx function failed because the bitmap handle was currently not holding LURA/MASTER image.
            /// </summary>
            IGE_LURADOC_INVALID_COMPRESS_LAYERS = -9101,
            /// <summary>
            /// Unable to load Wang documentation because the file uses internal structures that are Wang specific.
            /// </summary>
            IGE_ART_WANG_INCOMPATIBLE_FILE = -9500,
            /// <summary>
            /// This is -9999, the most negative value in the enum, and the next line has the same
            /// value. A range test such as "code &gt;= IGE_LAST_ERROR_NUMBER" takes in every
            /// member, and Enum.GetName(-9999) returns one of the two names.
            /// </summary>
            IGE_LAST_ERROR_NUMBER = -9999,
            /// <summary>
            /// The IGW_ values below share the negative range with the IGE_ codes and sit within
            /// -4950..-4600. Sign alone does not separate a warning from an error, so callers must
            /// match the exact value.
            /// </summary>
            IGW_LAST_WARNING_NUMBER = -9999,
            /// <summary>
            /// Called function failed due to the current driver does not support the requested capability.
            /// </summary>
            IGW_MS61_UNSUPPORTED_CAPABILITY = -4600,
            /// <summary>
            /// IGW_MS61_ warnings occupy -4600..-4603. IGE_MS61_ errors start at -4611 and -4646
            /// and then run from -4700 to -4718, so the two groups never share a value except
            /// through -4700 elsewhere.
            /// </summary>
            IGW_MS61_KERNEL_FUNCTION_MESSAGE = -4601,
            /// <summary>
            /// Failed to retrieve error code from driver(IGW_MS32_DATA_BEYOND_DRVM, IGW_MS32_PROCESS_ACTIVE_SCAN).
            /// </summary>
            IGW_MS61_CANNOT_GET_ERROR_FROM_DRIVER = -4602,
            /// <summary>
            /// The values are not in numeric order here. The warnings come after -9999, so do not
            /// infer a range from a member's position in the source. Compare numbers instead.
            /// </summary>
            IGW_MS61_SCAN_FAILURE = -4603,
            /// <summary>
            /// Failed to correctly decode image data. The resulting image is only partially decoded.
            /// </summary>
            IGW_FILTER_DECODING_FAILURE = -4700,
            /// <summary>
            /// This is a general warning value. Callers that map warnings to messages should fall
            /// back to it only by exact value; nearby numbers belong to IGE_MS61_ errors.
            /// </summary>
            IGW_GENERAL_WARNING = -4750,
            /// <summary>
            /// Invalid page number specified.
            /// </summary>
            IGW_MP_INVALID_PAGE_NUMBER = -4800,
            /// <summary>
            /// Every value here is negative, and IGE_SUCCESS is the only zero in the enum. A
            /// default(enumIGErrors) or an uninitialized field therefore reads as success.
            /// </summary>
            IGW_AVI_PARTIAL_BAD_FRAMES = -4900,
            /// <summary>
            /// This is the last member, but it is not the most negative; -9999 is. Code that needs
            /// the lower bound must use IGE_LAST_ERROR_NUMBER, not the final entry.
            /// </summary>
            IGW_PS_UNKNOWN_PAGES_NUMBER = -4950,
        }
    }
}
