/*
 * Exposes a native library's mark, block, edit, file, rotation and GUI operations to managed code.
 * Every public static method forwards its arguments to the single native export
 * IG_comm_function_call, putting first a name string of the form "ART.<method>" by which the
 * native dispatcher picks the operation. The int status that comes back is handed to
 * IGException.IGErrorCheck and is never returned to the caller. Nested sequential-layout classes
 * mirror the native records for mark attributes and per-mark data, the delegates describe
 * callbacks the native side invokes, and the enums hold the numeric codes exchanged. The class
 * keeps no state; each call carries the imageGearHandle it acts on.
 */
namespace GalraNo.Engine.ImageProcessor
{
    using System;
    using System.Runtime.InteropServices;

    public class IGArt
    {
        /// <summary>
        /// Equals uint.MaxValue, the all-ones 32-bit value. Mark indexes and IDs in this class are
        /// all uint, so this constant is the top value of their range.
        /// </summary>
        public const uint ART_INVALID_ID = 0xffffffff;
        /// <summary>
        /// With ART_CUSTOM_MARK_TYPE_LAST this bounds an inclusive range from 0x3e8 to 0x7cf, that
        /// is 1000 to 1999 in decimal, which holds 1000 values. Every named member of enumART_MARK
        /// is 0x203 or lower, so none of them lies inside this range.
        /// </summary>
        public const uint ART_CUSTOM_MARK_TYPE_FIRST = 0x3e8;
        public const uint ART_CUSTOM_MARK_TYPE_LAST = 0x7cf;
        /// <summary>
        /// Block names are eight characters long; the shorter DIB, group and index names are padded
        /// with NUL characters up to that length. The block methods below take names as byte
        /// arrays, not strings, so a caller has to turn these constants into bytes before passing
        /// them.
        /// </summary>
        public const string ART_BLOCK_ANODAT = "OiAnoDat";
        public const string ART_BLOCK_ANTEXT = "OiAnText";
        public const string ART_BLOCK_FILNAM = "OiFilNam";
        public const string ART_BLOCK_DIB = "OiDIB\0\0\0";
        /// <summary>
        /// Differs from ART_BLOCK_DIB only in letter case, so any byte-wise comparison treats the
        /// two as different names.
        /// </summary>
        public const string ART_BLOCK_DIB_OLD = "OiDib\0\0\0";
        public const string ART_BLOCK_GROUP = "OiGroup\0";
        public const string ART_BLOCK_INDEX = "OiIndex\0";
        /// <summary>
        /// The group methods below take group names as ANSI strings, so this value can be passed to
        /// them directly.
        /// </summary>
        public const string DefaultGroup = "[Untitled]";
        public const string GuiLibName = "igartgui18d.dll";
        public const string LibName = "igart18d.DLL";

        /// <summary>
        /// The overload is chosen by the delegate type passed, and each overload supplies its own
        /// callback ID literal; here it is 0, the value of ART_CALLBACK_CREATE_NOTIFY. The
        /// marshaller keeps the delegate alive only for the duration of this call, so the caller
        /// must hold a reference to it, for example in a field, for as long as native code may call
        /// it; otherwise the garbage collector can reclaim it. lpPrivate is passed through as an
        /// opaque pointer, and every delegate type also has an lpPrivate parameter.
        /// </summary>
        public static void ART_callback_register(IntPtr imageGearHandle, LPFNIG_ART_CREATENOTIFYFUNC lpfnCallback, IntPtr lpPrivate)
        {
            IGException.IGErrorCheck(ART_callback_register_A("ART.ART_callback_register", imageGearHandle, 0, lpfnCallback, lpPrivate));
        }

        /// <summary>
        /// Passes ID 2, the value of ART_CALLBACK_DELETE_NOTIFY. The same lifetime rule applies:
        /// keep the delegate referenced while it stays registered.
        /// </summary>
        public static void ART_callback_register(IntPtr imageGearHandle, LPFNIG_ART_DELETENOTIFYFUNC lpfnCallback, IntPtr lpPrivate)
        {
            IGException.IGErrorCheck(ART_callback_register_A("ART.ART_callback_register", imageGearHandle, 2, lpfnCallback, lpPrivate));
        }

        /// <summary>
        /// Passes ID 7, the value of ART_CALLBACK_DRAW_NOTIFY.
        /// </summary>
        public static void ART_callback_register(IntPtr imageGearHandle, LPFNIG_ART_DRAWNOTIFYFUNC lpfnCallback, IntPtr lpPrivate)
        {
            IGException.IGErrorCheck(ART_callback_register_A("ART.ART_callback_register", imageGearHandle, 7, lpfnCallback, lpPrivate));
        }

        /// <summary>
        /// Passes ID 6, the value of ART_CALLBACK_MODIFY_NOTIFY. A wrong literal here would
        /// register the delegate under another callback kind whose parameter list differs.
        /// </summary>
        public static void ART_callback_register(IntPtr imageGearHandle, LPFNIG_ART_MODIFYNOTIFYFUNC lpfnCallback, IntPtr lpPrivate)
        {
            IGException.IGErrorCheck(ART_callback_register_A("ART.ART_callback_register", imageGearHandle, 6, lpfnCallback, lpPrivate));
        }

        /// <summary>
        /// Passes ID 8, the value of ART_CALLBACK_OVERRIDE_DRAW_NOTIFY.
        /// </summary>
        public static void ART_callback_register(IntPtr imageGearHandle, LPFNIG_ART_OVERRIDEDRAWNOTIFYFUNC lpfnCallback, IntPtr lpPrivate)
        {
            IGException.IGErrorCheck(ART_callback_register_A("ART.ART_callback_register", imageGearHandle, 8, lpfnCallback, lpPrivate));
        }

        /// <summary>
        /// Passes ID 12, the value of ART_CALLBACK_POSTCREATE_NOTIFY.
        /// </summary>
        public static void ART_callback_register(IntPtr imageGearHandle, LPFNIG_ART_POSTCREATENOTIFYFUNC lpfnCallback, IntPtr lpPrivate)
        {
            IGException.IGErrorCheck(ART_callback_register_A("ART.ART_callback_register", imageGearHandle, 12, lpfnCallback, lpPrivate));
        }

        /// <summary>
        /// Passes ID 4, the value of ART_CALLBACK_PRECREATE_NOTIFY.
        /// </summary>
        public static void ART_callback_register(IntPtr imageGearHandle, LPFNIG_ART_PRECREATENOTIFYFUNC lpfnCallback, IntPtr lpPrivate)
        {
            IGException.IGErrorCheck(ART_callback_register_A("ART.ART_callback_register", imageGearHandle, 4, lpfnCallback, lpPrivate));
        }

        /// <summary>
        /// Passes ID 1, the value of ART_CALLBACK_PREMODIFY_NOTIFY.
        /// </summary>
        public static void ART_callback_register(IntPtr imageGearHandle, LPFNIG_ART_PREMODIFYNOTIFYFUNC lpfnCallback, IntPtr lpPrivate)
        {
            IGException.IGErrorCheck(ART_callback_register_A("ART.ART_callback_register", imageGearHandle, 1, lpfnCallback, lpPrivate));
        }

        /// <summary>
        /// Passes ID 3, the value of ART_CALLBACK_SELECT_NOTIFY.
        /// </summary>
        public static void ART_callback_register(IntPtr imageGearHandle, LPFNIG_ART_SELECTNOTIFYFUNC lpfnCallback, IntPtr lpPrivate)
        {
            IGException.IGErrorCheck(ART_callback_register_A("ART.ART_callback_register", imageGearHandle, 3, lpfnCallback, lpPrivate));
        }

        /// <summary>
        /// lpValue is handed over as a raw address that native code writes the option value into.
        /// The wrapper neither allocates nor frees it, so the caller supplies memory of whatever
        /// size the chosen option needs.
        /// </summary>
        public static void ART_control_option_get(IntPtr imageGearHandle, enumART_CONTROL nOption, IntPtr lpValue)
        {
            IGException.IGErrorCheck(ART_control_option_get_A("ART.ART_control_option_get", imageGearHandle, nOption, lpValue));
        }

        /// <summary>
        /// Wraps the pointer form for boolean options: it allocates a buffer, lets native code
        /// write into it, reads the result back and frees the buffer.
        /// </summary>
        public static void ART_control_option_get(IntPtr imageGearHandle, enumART_CONTROL nOption, ref bool lpValue)
        {
            // The buffer is the size of a uint, 4 bytes, taken from COM task memory so it lives
            // outside the managed heap and cannot move while native code writes to it.
            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(uint)));
            IGException.IGErrorCheck(ART_control_option_get_A("ART.ART_control_option_get", imageGearHandle, nOption, ptr));
            // Only a stored value of exactly 1 gives true. A stored 0, 2 or 0xFFFFFFFF, which
            // reads back as -1, all give false.
            lpValue = 1 == Marshal.ReadInt32(ptr);
            Marshal.FreeCoTaskMem(ptr);
        }

        /// <summary>
        /// The pointer argument goes to native code as is; what it has to hold depends on the
        /// option.
        /// </summary>
        public static void ART_control_option_set(IntPtr imageGearHandle, enumART_CONTROL nOption, IntPtr lpValue)
        {
            IGException.IGErrorCheck(ART_control_option_set_A("ART.ART_control_option_set", imageGearHandle, nOption, lpValue));
        }

        /// <summary>
        /// Unlike the boolean getter, this setter allocates nothing and puts the value itself in
        /// the pointer argument, so for a boolean option get hands native code an address while set
        /// hands it the value.
        /// </summary>
        public static void ART_control_option_set(IntPtr imageGearHandle, enumART_CONTROL nOption, bool lpValue)
        {
            // true becomes the pointer-sized integer 1 and false becomes 0.
            IGException.IGErrorCheck(ART_control_option_set_A("ART.ART_control_option_set", imageGearHandle, nOption, lpValue ? ((IntPtr) 1) : ((IntPtr) 0)));
        }

        /// <summary>
        /// Every private declaration below binds to the same native export with the Cdecl
        /// convention, where the caller removes the arguments from the stack, so one export can
        /// take argument lists of different lengths. The leading lpszExtension string, marshaled as
        /// a NUL-terminated ANSI string, names the operation; the remaining arguments must match
        /// what that operation expects, because nothing on the managed side checks their count or
        /// types at run time.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_control_option_get_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, enumART_CONTROL nOption, IntPtr lpValue);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_control_option_set_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, enumART_CONTROL nOption, IntPtr lpValue);
        /// <summary>
        /// Nine overloads differ only in the delegate type; the marshaller converts each delegate
        /// into an unmanaged function pointer. nCallbackID is the only argument that tells native
        /// code which kind of callback that pointer is.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_callback_register_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nCallbackID, LPFNIG_ART_CREATENOTIFYFUNC lpfnCallback, IntPtr lpPrivate);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_callback_register_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nCallbackID, LPFNIG_ART_PRECREATENOTIFYFUNC lpfnCallback, IntPtr lpPrivate);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_callback_register_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nCallbackID, LPFNIG_ART_POSTCREATENOTIFYFUNC lpfnCallback, IntPtr lpPrivate);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_callback_register_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nCallbackID, LPFNIG_ART_DELETENOTIFYFUNC lpfnCallback, IntPtr lpPrivate);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_callback_register_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nCallbackID, LPFNIG_ART_MODIFYNOTIFYFUNC lpfnCallback, IntPtr lpPrivate);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_callback_register_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nCallbackID, LPFNIG_ART_PREMODIFYNOTIFYFUNC lpfnCallback, IntPtr lpPrivate);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_callback_register_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nCallbackID, LPFNIG_ART_SELECTNOTIFYFUNC lpfnCallback, IntPtr lpPrivate);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_callback_register_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nCallbackID, LPFNIG_ART_DRAWNOTIFYFUNC lpfnCallback, IntPtr lpPrivate);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_callback_register_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nCallbackID, LPFNIG_ART_OVERRIDEDRAWNOTIFYFUNC lpfnCallback, IntPtr lpPrivate);
        /// <summary>
        /// A uint[] is blittable, so the marshaller pins it and passes the address of its first
        /// element, and a null array becomes a null pointer. dwMarkCount travels separately and is
        /// never checked against the array length.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_edit_copy_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint[] lpMarkIndex, uint dwMarkCount);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_edit_cut_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint[] lpMarkIndex, uint dwMarkCount);
        /// <summary>
        /// A ref uint passes the address of the caller's variable: native code sees its value on
        /// entry, and whatever it stores there is what the caller reads afterwards. The same holds
        /// for every ref uint parameter below.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_edit_paste_count_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpMarkCount);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_edit_paste_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, IntPtr hWnd, uint dwGrpID);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_edit_undo_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_edit_undo_count_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpMarkCount);
        /// <summary>
        /// A bool parameter without MarshalAs is marshaled as a 4-byte Win32 BOOL, 0 or 1. fRecord
        /// here and the fReplace, fEnable, fAccess, fSelect, fVisible and fDraw flags below all
        /// arrive in that form.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_edit_undo_record_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, bool fRecord);
        /// <summary>
        /// FileName is converted to the ANSI code page. Characters it cannot represent are replaced
        /// during conversion, so such a path may reach native code changed.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_file_export_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, [MarshalAs(UnmanagedType.LPStr)] string FileName, uint dwPageNumber, bool fReplace);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_file_import_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, IntPtr hWnd, uint nGrpID, [MarshalAs(UnmanagedType.LPStr)] string FileName, uint dwPageNumber);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_file_import_ex_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, IntPtr hWnd, uint nGrpID, [MarshalAs(UnmanagedType.LPStr)] string FileName, uint dwPageNumber, bool bAppend);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_group_access_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, [MarshalAs(UnmanagedType.LPStr)] string szGroupName, bool fEnable);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_group_delete_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, [MarshalAs(UnmanagedType.LPStr)] string szGroupName);
        /// <summary>
        /// hCursor and nMode are passed by reference, so both carry a value in and may come back
        /// changed; lpPoint is marshaled in only, since it carries no Out attribute.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_GUI_cursor_query_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint dwGrpID, IntPtr hWnd, enumART_USER_MODE nUserMode, [MarshalAs(UnmanagedType.LPStruct)] IGCore.AT_POINT lpPoint, ref IntPtr hCursor, ref enumART_CURSOR nMode);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_GUI_interaction_process_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint dwGrpID, IntPtr hWnd, uint nMessage, enumART_USER_MODE nUserMode, [MarshalAs(UnmanagedType.LPStruct)] IGCore.AT_POINT lpPoint);
        /// <summary>
        /// lpMarkIndex is pinned and passed by address, so values native code writes into it show
        /// up in the caller's array. The three trailing ref parameters are separate outputs, and
        /// dwMarkCount is passed as a plain count alongside the array.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_GUI_mark_hit_test_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, IntPtr hWnd, uint dwGrpID, [MarshalAs(UnmanagedType.LPStruct)] IGCore.AT_RECT lpRect, uint[] lpMarkIndex, uint dwMarkCount, ref uint lpMarkCount, ref uint lpResizeBox, ref uint lpBoxIndex);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_GUI_mark_paint_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint dwGrpID, uint hMarkIndex, IntPtr hWnd, bool fDraw);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_GUI_text_overflow_check_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint dwGrpID, IntPtr hWnd, uint hMarkIndex, [MarshalAs(UnmanagedType.LPStruct)] IGCore.AT_RECT lprcPreferableBounds, ref uint lpdwOverflowedTextLength);
        /// <summary>
        /// ArtMarkAttributes holds bool fields and a fixed int array, so it is not blittable and
        /// the marshaller works on a native copy. The Out attribute makes it copy that native
        /// record back into the managed object after the call; the same parameter without Out, as
        /// in tool_set, mark_create and mark_modify, is only sent in.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_GUI_tool_get_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, [Out, MarshalAs(UnmanagedType.LPStruct)] ArtMarkAttributes lpMarkAttr);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_GUI_tool_set_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, [MarshalAs(UnmanagedType.LPStruct)] ArtMarkAttributes lpMarkAttr);
        /// <summary>
        /// The IntPtr and byte[] overloads send the same arguments; the byte[] one is pinned and
        /// passed by address, the IntPtr one points to memory the caller manages.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_global_block_create_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, byte[] lpBlockName, IntPtr lpBlockData, uint dwBlockSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_global_block_create_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, byte[] lpBlockName, byte[] lpBlockData, uint dwBlockSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_global_block_delete_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, byte[] lpBlockName);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_global_block_first_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, byte[] lpBlockName);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_global_block_next_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, byte[] lpBlockName);
        /// <summary>
        /// lpBlockSize is passed by address, so it carries a size in and may carry a different size
        /// back.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_global_block_query_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, byte[] lpBlockName, IntPtr lpBlockData, ref uint lpBlockSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_global_block_query_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, byte[] lpBlockName, byte[] lpBlockData, ref uint lpBlockSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_image_burn_in_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, IntPtr hWnd, uint nGrpID, enumART_BURN_IN nOptions, [MarshalAs(UnmanagedType.LPStr)] string GroupName, uint[] lpMarkIndex, uint nMarkCount);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_access_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, bool fAccess);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_block_create_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName, IntPtr lpBlockData, uint dwBlockSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_block_create_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName, byte[] lpBlockData, uint dwBlockSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_block_create_ex_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, IntPtr hWnd, uint dwGrpID, uint hMarkIndex, byte[] lpBlockName, IntPtr lpBlockData, uint dwBlockSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_block_delete_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_block_first_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_block_next_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_block_query_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName, IntPtr lpBlockData, ref uint lpBlockSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_block_query_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName, byte[] lpBlockData, ref uint lpBlockSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_count_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpMarkCount);
        /// <summary>
        /// The attribute record is marshaled in only, while the new mark's index comes back through
        /// the lpMarkIndex reference.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_create_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, [MarshalAs(UnmanagedType.LPStruct)] ArtMarkAttributes lpMarkAttr, ref uint lpMarkIndex);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_delete_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex);
        /// <summary>
        /// The index travels both ways through the reference, and the attribute record is copied
        /// back because of the Out attribute.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_first_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct)] ArtMarkAttributes lpMarkAttr);
        /// <summary>
        /// A ref bool is passed as the address of a 4-byte BOOL; on return any nonzero value
        /// becomes true. This differs from the boolean ART_control_option_get, which yields true
        /// only for exactly 1.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_is_access_granted_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, ref bool lpEnabled);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_is_selected_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint lpMarkIndex, ref bool lpSelected);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_modify_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, [MarshalAs(UnmanagedType.LPStruct)] ArtMarkAttributes lpMarkAttr);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_next_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct)] ArtMarkAttributes lpMarkAttr);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_query_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct)] ArtMarkAttributes lpMarkAttr);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_select_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint lpMarkIndex, bool fSelect);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_select_count_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpSelected);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_selected_first_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpMarkIndex);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_selected_next_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpMarkIndex);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_mark_visible_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint hMarkIndex, bool fVisible);
        /// <summary>
        /// lpMem is a raw address and dwSize a plain count; the marshaller copies nothing here.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_memory_export_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, IntPtr lpMem, uint dwSize);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_memory_export_size_calc_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpdwSize);
        /// <summary>
        /// Unlike the export call, import passes lpMem with no size argument at all.
        /// </summary>
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_memory_import_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, IntPtr hWnd, uint dwGrpID, IntPtr lpMem);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_rotation_angle_get_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, ref uint lpnAngle);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_rotation_angle_set_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, uint nAngle);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_edit_undo_clear_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_edit_undo_enable_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, bool bEnable);
        [DllImport("igCORE18d.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="IG_comm_function_call")]
        private static extern int ART_enable_rotation_set_A([MarshalAs(UnmanagedType.LPStr)] string lpszExtension, IntPtr imageGearHandle, bool bEnable);

        /// <summary>
        /// The array and count reach native code unchanged. A dwMarkCount larger than
        /// lpMarkIndex.Length is passed on as is, and a null array arrives as a null pointer.
        /// </summary>
        public static void ART_edit_copy(IntPtr imageGearHandle, uint[] lpMarkIndex, uint dwMarkCount)
        {
            IGException.IGErrorCheck(ART_edit_copy_A("ART.ART_edit_copy", imageGearHandle, lpMarkIndex, dwMarkCount));
        }

        public static void ART_edit_cut(IntPtr imageGearHandle, uint[] lpMarkIndex, uint dwMarkCount)
        {
            IGException.IGErrorCheck(ART_edit_cut_A("ART.ART_edit_cut", imageGearHandle, lpMarkIndex, dwMarkCount));
        }

        /// <summary>
        /// hWnd and dwGrpID are passed through unchanged. ART_edit_paste_count reports a count
        /// through its reference argument and can be called before this.
        /// </summary>
        public static void ART_edit_paste(IntPtr imageGearHandle, IntPtr hWnd, uint dwGrpID)
        {
            IGException.IGErrorCheck(ART_edit_paste_A("ART.ART_edit_paste", imageGearHandle, hWnd, dwGrpID));
        }

        /// <summary>
        /// lpMarkCount is both input and output, so the caller's value on entry is visible to
        /// native code.
        /// </summary>
        public static void ART_edit_paste_count(IntPtr imageGearHandle, ref uint lpMarkCount)
        {
            IGException.IGErrorCheck(ART_edit_paste_count_A("ART.ART_edit_paste_count", imageGearHandle, ref lpMarkCount));
        }

        /// <summary>
        /// ART_edit_undo and ART_edit_undo_clear send only the handle; the undo count, enable and
        /// record calls add one value each.
        /// </summary>
        public static void ART_edit_undo(IntPtr imageGearHandle)
        {
            IGException.IGErrorCheck(ART_edit_undo_A("ART.ART_edit_undo", imageGearHandle));
        }

        public static void ART_edit_undo_clear(IntPtr imageGearHandle)
        {
            IGException.IGErrorCheck(ART_edit_undo_clear_A("ART.ART_edit_undo_clear", imageGearHandle));
        }

        /// <summary>
        /// The count comes back through lpMarkCount, whose value on entry is also passed.
        /// </summary>
        public static void ART_edit_undo_count(IntPtr imageGearHandle, ref uint lpMarkCount)
        {
            IGException.IGErrorCheck(ART_edit_undo_count_A("ART.ART_edit_undo_count", imageGearHandle, ref lpMarkCount));
        }

        public static void ART_edit_undo_enable(IntPtr imageGearHandle, bool bEnable)
        {
            IGException.IGErrorCheck(ART_edit_undo_enable_A("ART.ART_edit_undo_enable", imageGearHandle, bEnable));
        }

        public static void ART_edit_undo_record(IntPtr imageGearHandle, bool fRecord)
        {
            IGException.IGErrorCheck(ART_edit_undo_record_A("ART.ART_edit_undo_record", imageGearHandle, fRecord));
        }

        /// <summary>
        /// bEnable is marshaled as a 4-byte BOOL; the rotation angle itself is read and written by
        /// ART_rotation_angle_get and ART_rotation_angle_set.
        /// </summary>
        public static void ART_enable_rotation_set(IntPtr imageGearHandle, bool bEnable)
        {
            IGException.IGErrorCheck(ART_enable_rotation_set_A("ART.ART_enable_rotation_set", imageGearHandle, bEnable));
        }

        /// <summary>
        /// FileName goes through ANSI conversion; dwPageNumber and fReplace are passed unchanged.
        /// </summary>
        public static void ART_file_export(IntPtr imageGearHandle, string FileName, uint dwPageNumber, bool fReplace)
        {
            IGException.IGErrorCheck(ART_file_export_A("ART.ART_file_export", imageGearHandle, FileName, dwPageNumber, fReplace));
        }

        /// <summary>
        /// The argument order here is handle, window, group, file name, page; the export call has
        /// no window or group.
        /// </summary>
        public static void ART_file_import(IntPtr imageGearHandle, IntPtr hWnd, uint nGrpID, string FileName, uint dwPageNumber)
        {
            IGException.IGErrorCheck(ART_file_import_A("ART.ART_file_import", imageGearHandle, hWnd, nGrpID, FileName, dwPageNumber));
        }

        /// <summary>
        /// bAppend is the only difference from ART_file_import. The function name string passed
        /// to the dispatcher is the one of the extended import.
        /// </summary>
        public static void ART_file_import_ex(IntPtr imageGearHandle, IntPtr hWnd, uint nGrpID, string FileName, uint dwPageNumber, bool bAppend)
        {
            IGException.IGErrorCheck(ART_file_import_ex_A("ART.ART_file_import_ex", imageGearHandle, hWnd, nGrpID, FileName, dwPageNumber, bAppend));
        }

        /// <summary>
        /// szGroupName is sent as an ANSI string, so group names obey the same code-page rule as
        /// file names.
        /// </summary>
        public static void ART_group_access(IntPtr imageGearHandle, string szGroupName, bool fEnable)
        {
            IGException.IGErrorCheck(ART_group_access_A("ART.ART_group_access", imageGearHandle, szGroupName, fEnable));
        }

        public static void ART_group_delete(IntPtr imageGearHandle, string szGroupName)
        {
            IGException.IGErrorCheck(ART_group_delete_A("ART.ART_group_delete", imageGearHandle, szGroupName));
        }

        /// <summary>
        /// Both hCursor and nMode must hold a value on entry because they are passed by reference;
        /// after the call the caller reads the values native code left there.
        /// </summary>
        public static void ART_GUI_cursor_query(IntPtr imageGearHandle, uint dwGrpID, IntPtr hWnd, enumART_USER_MODE nUserMode, IGCore.AT_POINT lpPoint, ref IntPtr hCursor, ref enumART_CURSOR nMode)
        {
            IGException.IGErrorCheck(ART_GUI_cursor_query_A("ART.ART_GUI_cursor_query", imageGearHandle, dwGrpID, hWnd, nUserMode, lpPoint, ref hCursor, ref nMode));
        }

        /// <summary>
        /// nMessage is passed as a plain uint and nUserMode as the int value of enumART_USER_MODE,
        /// 0 to 2.
        /// </summary>
        public static void ART_GUI_interaction_process(IntPtr imageGearHandle, uint dwGrpID, IntPtr hWnd, uint nMessage, enumART_USER_MODE nUserMode, IGCore.AT_POINT lpPoint)
        {
            IGException.IGErrorCheck(ART_GUI_interaction_process_A("ART.ART_GUI_interaction_process", imageGearHandle, dwGrpID, hWnd, nMessage, nUserMode, lpPoint));
        }

        /// <summary>
        /// The caller allocates lpMarkIndex; since the array is pinned, indexes written by native
        /// code land in it directly, and lpMarkCount, lpResizeBox and lpBoxIndex come back through
        /// their references.
        /// </summary>
        public static void ART_GUI_mark_hit_test(IntPtr imageGearHandle, IntPtr hWnd, uint dwGrpID, IGCore.AT_RECT lpRect, uint[] lpMarkIndex, uint dwMarkCount, ref uint lpMarkCount, ref uint lpResizeBox, ref uint lpBoxIndex)
        {
            IGException.IGErrorCheck(ART_GUI_mark_hit_test_A("ART.ART_GUI_mark_hit_test", imageGearHandle, hWnd, dwGrpID, lpRect, lpMarkIndex, dwMarkCount, ref lpMarkCount, ref lpResizeBox, ref lpBoxIndex));
        }

        public static void ART_GUI_mark_paint(IntPtr imageGearHandle, uint dwGrpID, uint hMarkIndex, IntPtr hWnd, bool fDraw)
        {
            IGException.IGErrorCheck(ART_GUI_mark_paint_A("ART.ART_GUI_mark_paint", imageGearHandle, dwGrpID, hMarkIndex, hWnd, fDraw));
        }

        /// <summary>
        /// lpdwOverflowedTextLength is passed by reference; the bounds rectangle is marshaled in
        /// only.
        /// </summary>
        public static void ART_GUI_text_overflow_check(IntPtr imageGearHandle, uint dwGrpID, IntPtr hWnd, uint hMarkIndex, IGCore.AT_RECT lprcPreferableBounds, ref uint lpdwOverflowedTextLength)
        {
            IGException.IGErrorCheck(ART_GUI_text_overflow_check_A("ART.ART_GUI_text_overflow_check", imageGearHandle, dwGrpID, hWnd, hMarkIndex, lprcPreferableBounds, ref lpdwOverflowedTextLength));
        }

        /// <summary>
        /// The caller allocates lpMarkAttr, and the result is copied into that same object because
        /// the extern declaration marks it Out; the wrapper itself returns nothing.
        /// </summary>
        public static void ART_GUI_tool_get(IntPtr imageGearHandle, ArtMarkAttributes lpMarkAttr)
        {
            IGException.IGErrorCheck(ART_GUI_tool_get_A("ART.ART_GUI_tool_get", imageGearHandle, lpMarkAttr));
        }

        /// <summary>
        /// Unlike ART_GUI_tool_get, this sends the record in only, so native changes to it are not
        /// copied back.
        /// </summary>
        public static void ART_GUI_tool_set(IntPtr imageGearHandle, ArtMarkAttributes lpMarkAttr)
        {
            IGException.IGErrorCheck(ART_GUI_tool_set_A("ART.ART_GUI_tool_set", imageGearHandle, lpMarkAttr));
        }

        /// <summary>
        /// Derives dwBlockSize from the array length, so a 16-byte array is sent with size 16.
        /// GetLength on a null array throws NullReferenceException before any native call, so this
        /// overload needs real data; the IntPtr overload takes a size chosen by the caller.
        /// </summary>
        public static void ART_global_block_create(IntPtr imageGearHandle, byte[] lpBlockName, byte[] lpBlockData)
        {
            IGException.IGErrorCheck(ART_global_block_create_A("ART.ART_global_block_create", imageGearHandle, lpBlockName, lpBlockData, (uint)lpBlockData.GetLength(0)));
        }

        /// <summary>
        /// The wrapper sends lpBlockData and dwBlockSize as given, so the memory behind the pointer
        /// has to hold at least dwBlockSize bytes.
        /// </summary>
        public static void ART_global_block_create(IntPtr imageGearHandle, byte[] lpBlockName, IntPtr lpBlockData, uint dwBlockSize)
        {
            IGException.IGErrorCheck(ART_global_block_create_A("ART.ART_global_block_create", imageGearHandle, lpBlockName, lpBlockData, dwBlockSize));
        }

        /// <summary>
        /// lpBlockName is pinned and passed by address; the name bytes are matched as the caller
        /// built them.
        /// </summary>
        public static void ART_global_block_delete(IntPtr imageGearHandle, byte[] lpBlockName)
        {
            IGException.IGErrorCheck(ART_global_block_delete_A("ART.ART_global_block_delete", imageGearHandle, lpBlockName));
        }

        /// <summary>
        /// A byte[] is pinned and passed by address, so anything native code writes into the name
        /// buffer during first or next appears in the caller's array afterwards. The caller picks
        /// the array length; the block name constants in this class are eight characters.
        /// </summary>
        public static void ART_global_block_first(IntPtr imageGearHandle, byte[] lpBlockName)
        {
            IGException.IGErrorCheck(ART_global_block_first_A("ART.ART_global_block_first", imageGearHandle, lpBlockName));
        }

        public static void ART_global_block_next(IntPtr imageGearHandle, byte[] lpBlockName)
        {
            IGException.IGErrorCheck(ART_global_block_next_A("ART.ART_global_block_next", imageGearHandle, lpBlockName));
        }

        /// <summary>
        /// Passes a local size of 0 by reference and drops whatever native code writes back into
        /// it, and the length of lpBlockData is never passed. A caller needing the size uses the
        /// IntPtr overload, whose size argument is visible afterwards.
        /// </summary>
        public static void ART_global_block_query(IntPtr imageGearHandle, byte[] lpBlockName, byte[] lpBlockData)
        {
            uint lpBlockSize = 0;
            IGException.IGErrorCheck(ART_global_block_query_A("ART.ART_global_block_query", imageGearHandle, lpBlockName, lpBlockData, ref lpBlockSize));
        }

        /// <summary>
        /// lpBlockSize carries the caller's size in and any size native code stores back out.
        /// </summary>
        public static void ART_global_block_query(IntPtr imageGearHandle, byte[] lpBlockName, IntPtr lpBlockData, ref uint lpBlockSize)
        {
            IGException.IGErrorCheck(ART_global_block_query_A("ART.ART_global_block_query", imageGearHandle, lpBlockName, lpBlockData, ref lpBlockSize));
        }

        /// <summary>
        /// Members of enumART_BURN_IN are single bits and combine with |, for example
        /// ART_BURN_IN_SELECTED | ART_BURN_IN_NO_PROMOTE is 0x50. GroupName, lpMarkIndex and
        /// nMarkCount are passed whatever the options are; the wrapper does not choose among them.
        /// </summary>
        public static void ART_image_burn_in(IntPtr imageGearHandle, IntPtr hWnd, uint nGrpID, enumART_BURN_IN nOptions, string GroupName, uint[] lpMarkIndex, uint nMarkCount)
        {
            IGException.IGErrorCheck(ART_image_burn_in_A("ART.ART_image_burn_in", imageGearHandle, hWnd, nGrpID, nOptions, GroupName, lpMarkIndex, nMarkCount));
        }

        /// <summary>
        /// fAccess is marshaled as a 4-byte BOOL; ART_mark_is_access_granted reads a value back
        /// through a reference.
        /// </summary>
        public static void ART_mark_access(IntPtr imageGearHandle, uint hMarkIndex, bool fAccess)
        {
            IGException.IGErrorCheck(ART_mark_access_A("ART.ART_mark_access", imageGearHandle, hMarkIndex, fAccess));
        }

        /// <summary>
        /// Same size derivation as the global form: the count is the array length, and null data
        /// throws before the native call.
        /// </summary>
        public static void ART_mark_block_create(IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName, byte[] lpBlockData)
        {
            IGException.IGErrorCheck(ART_mark_block_create_A("ART.ART_mark_block_create", imageGearHandle, hMarkIndex, lpBlockName, lpBlockData, (uint)lpBlockData.GetLength(0)));
        }

        public static void ART_mark_block_create(IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName, IntPtr lpBlockData, uint dwBlockSize)
        {
            IGException.IGErrorCheck(ART_mark_block_create_A("ART.ART_mark_block_create", imageGearHandle, hMarkIndex, lpBlockName, lpBlockData, dwBlockSize));
        }

        /// <summary>
        /// Only a pointer form exists here, so the caller owns the memory and its dwBlockSize
        /// bytes; hWnd and dwGrpID are extra arguments the plain create does not send.
        /// </summary>
        public static void ART_mark_block_create_ex(IntPtr imageGearHandle, IntPtr hWnd, uint dwGrpID, uint hMarkIndex, byte[] lpBlockName, IntPtr lpBlockData, uint dwBlockSize)
        {
            IGException.IGErrorCheck(ART_mark_block_create_ex_A("ART.ART_mark_block_create_ex", imageGearHandle, hWnd, dwGrpID, hMarkIndex, lpBlockName, lpBlockData, dwBlockSize));
        }

        /// <summary>
        /// The mark index and pinned name bytes together pick the block.
        /// </summary>
        public static void ART_mark_block_delete(IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName)
        {
            IGException.IGErrorCheck(ART_mark_block_delete_A("ART.ART_mark_block_delete", imageGearHandle, hMarkIndex, lpBlockName));
        }

        /// <summary>
        /// Works like the global first and next calls, except that the mark index is sent before
        /// the name buffer.
        /// </summary>
        public static void ART_mark_block_first(IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName)
        {
            IGException.IGErrorCheck(ART_mark_block_first_A("ART.ART_mark_block_first", imageGearHandle, hMarkIndex, lpBlockName));
        }

        public static void ART_mark_block_next(IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName)
        {
            IGException.IGErrorCheck(ART_mark_block_next_A("ART.ART_mark_block_next", imageGearHandle, hMarkIndex, lpBlockName));
        }

        /// <summary>
        /// lpBlockSize is passed by address, so it comes back holding whatever value native code
        /// stored.
        /// </summary>
        public static void ART_mark_block_query(IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName, IntPtr lpBlockData, ref uint lpBlockSize)
        {
            IGException.IGErrorCheck(ART_mark_block_query_A("ART.ART_mark_block_query", imageGearHandle, hMarkIndex, lpBlockName, lpBlockData, ref lpBlockSize));
        }

        /// <summary>
        /// As in the global byte[] query, the size starts at 0 and its returned value is discarded.
        /// </summary>
        public static void ART_mark_block_query(IntPtr imageGearHandle, uint hMarkIndex, byte[] lpBlockName, byte[] lpBlockData)
        {
            uint lpBlockSize = 0;
            IGException.IGErrorCheck(ART_mark_block_query_A("ART.ART_mark_block_query", imageGearHandle, hMarkIndex, lpBlockName, lpBlockData, ref lpBlockSize));
        }

        /// <summary>
        /// The count comes back through lpMarkCount.
        /// </summary>
        public static void ART_mark_count(IntPtr imageGearHandle, ref uint lpMarkCount)
        {
            IGException.IGErrorCheck(ART_mark_count_A("ART.ART_mark_count", imageGearHandle, ref lpMarkCount));
        }

        /// <summary>
        /// The attribute record is sent in only, and the new mark's index comes back through
        /// lpMarkIndex.
        /// </summary>
        public static void ART_mark_create(IntPtr imageGearHandle, ArtMarkAttributes lpMarkAttr, ref uint lpMarkIndex)
        {
            IGException.IGErrorCheck(ART_mark_create_A("ART.ART_mark_create", imageGearHandle, lpMarkAttr, ref lpMarkIndex));
        }

        public static void ART_mark_delete(IntPtr imageGearHandle, uint hMarkIndex)
        {
            IGException.IGErrorCheck(ART_mark_delete_A("ART.ART_mark_delete", imageGearHandle, hMarkIndex));
        }

        /// <summary>
        /// ART_mark_first and ART_mark_next both take lpMarkIndex by reference and fill lpMarkAttr
        /// through Out marshaling, so a loop can pass the same variable and the same attribute
        /// object to each call in turn.
        /// </summary>
        public static void ART_mark_first(IntPtr imageGearHandle, ref uint lpMarkIndex, ArtMarkAttributes lpMarkAttr)
        {
            IGException.IGErrorCheck(ART_mark_first_A("ART.ART_mark_first", imageGearHandle, ref lpMarkIndex, lpMarkAttr));
        }

        /// <summary>
        /// The result arrives as a 4-byte BOOL, where any nonzero value becomes true.
        /// </summary>
        public static void ART_mark_is_access_granted(IntPtr imageGearHandle, uint hMarkIndex, ref bool lpEnabled)
        {
            IGException.IGErrorCheck(ART_mark_is_access_granted_A("ART.ART_mark_is_access_granted", imageGearHandle, hMarkIndex, ref lpEnabled));
        }

        /// <summary>
        /// Here lpMarkIndex is passed by value; only lpSelected comes back.
        /// </summary>
        public static void ART_mark_is_selected(IntPtr imageGearHandle, uint lpMarkIndex, ref bool lpSelected)
        {
            IGException.IGErrorCheck(ART_mark_is_selected_A("ART.ART_mark_is_selected", imageGearHandle, lpMarkIndex, ref lpSelected));
        }

        /// <summary>
        /// The record is marshaled in only; any copy native code keeps is separate from the managed
        /// object.
        /// </summary>
        public static void ART_mark_modify(IntPtr imageGearHandle, uint hMarkIndex, ArtMarkAttributes lpMarkAttr)
        {
            IGException.IGErrorCheck(ART_mark_modify_A("ART.ART_mark_modify", imageGearHandle, hMarkIndex, lpMarkAttr));
        }

        /// <summary>
        /// lpMarkIndex goes in and comes back through the same reference, together with the
        /// attributes.
        /// </summary>
        public static void ART_mark_next(IntPtr imageGearHandle, ref uint lpMarkIndex, ArtMarkAttributes lpMarkAttr)
        {
            IGException.IGErrorCheck(ART_mark_next_A("ART.ART_mark_next", imageGearHandle, ref lpMarkIndex, lpMarkAttr));
        }

        public static void ART_mark_query(IntPtr imageGearHandle, uint hMarkIndex, ArtMarkAttributes lpMarkAttr)
        {
            IGException.IGErrorCheck(ART_mark_query_A("ART.ART_mark_query", imageGearHandle, hMarkIndex, lpMarkAttr));
        }

        /// <summary>
        /// lpMarkIndex is passed by value, and fSelect as a 4-byte BOOL.
        /// </summary>
        public static void ART_mark_select(IntPtr imageGearHandle, uint lpMarkIndex, bool fSelect)
        {
            IGException.IGErrorCheck(ART_mark_select_A("ART.ART_mark_select", imageGearHandle, lpMarkIndex, fSelect));
        }

        /// <summary>
        /// The count comes back through lpSelected.
        /// </summary>
        public static void ART_mark_select_count(IntPtr imageGearHandle, ref uint lpSelected)
        {
            IGException.IGErrorCheck(ART_mark_select_count_A("ART.ART_mark_select_count", imageGearHandle, ref lpSelected));
        }

        /// <summary>
        /// Like ART_mark_first and ART_mark_next, the selected first and next calls carry the index
        /// through a reference, but return no attributes.
        /// </summary>
        public static void ART_mark_selected_first(IntPtr imageGearHandle, ref uint lpMarkIndex)
        {
            IGException.IGErrorCheck(ART_mark_selected_first_A("ART.ART_mark_selected_first", imageGearHandle, ref lpMarkIndex));
        }

        public static void ART_mark_selected_next(IntPtr imageGearHandle, ref uint lpMarkIndex)
        {
            IGException.IGErrorCheck(ART_mark_selected_next_A("ART.ART_mark_selected_next", imageGearHandle, ref lpMarkIndex));
        }

        /// <summary>
        /// fVisible is marshaled as a 4-byte BOOL. The bVisible field of ArtMarkAttributes also
        /// holds a visibility flag, and its constructor sets that field to true.
        /// </summary>
        public static void ART_mark_visible(IntPtr imageGearHandle, uint hMarkIndex, bool fVisible)
        {
            IGException.IGErrorCheck(ART_mark_visible_A("ART.ART_mark_visible", imageGearHandle, hMarkIndex, fVisible));
        }

        /// <summary>
        /// The wrapper does not allocate: lpMem must point to caller-owned memory of dwSize bytes.
        /// ART_memory_export_size_calc reports a size through its reference argument, which can be
        /// used to size that buffer.
        /// </summary>
        public static void ART_memory_export(IntPtr imageGearHandle, IntPtr lpMem, uint dwSize)
        {
            IGException.IGErrorCheck(ART_memory_export_A("ART.ART_memory_export", imageGearHandle, lpMem, dwSize));
        }

        /// <summary>
        /// lpdwSize is passed by reference, so the caller's variable holds whatever native code
        /// stores after the call.
        /// </summary>
        public static void ART_memory_export_size_calc(IntPtr imageGearHandle, ref uint lpdwSize)
        {
            IGException.IGErrorCheck(ART_memory_export_size_calc_A("ART.ART_memory_export_size_calc", imageGearHandle, ref lpdwSize));
        }

        /// <summary>
        /// Only a pointer is passed, so nothing on the managed side tells native code how long the
        /// data at lpMem is.
        /// </summary>
        public static void ART_memory_import(IntPtr imageGearHandle, IntPtr hWnd, uint dwGrpID, IntPtr lpMem)
        {
            IGException.IGErrorCheck(ART_memory_import_A("ART.ART_memory_import", imageGearHandle, hWnd, dwGrpID, lpMem));
        }

        /// <summary>
        /// The angle is a plain uint passed by reference; the setter passes it by value.
        /// </summary>
        public static void ART_rotation_angle_get(IntPtr imageGearHandle, ref uint lpnAngle)
        {
            IGException.IGErrorCheck(ART_rotation_angle_get_A("ART.ART_rotation_angle_get", imageGearHandle, ref lpnAngle));
        }

        public static void ART_rotation_angle_set(IntPtr imageGearHandle, uint nAngle)
        {
            IGException.IGErrorCheck(ART_rotation_angle_set_A("ART.ART_rotation_angle_set", imageGearHandle, nAngle));
        }

        /// <summary>
        /// Sequential layout keeps the fields in declaration order, so reordering, removing or
        /// inserting a field changes the native record layout. The parameterless constructor leaves
        /// lReserved and apPoints null, and the two enum fields at 0, that is Line and FirstPoint.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ART_BLOCK_ARROW
        {
            public IGArt.enumARROW_HEAD_STYLE lArrowType;
            public int lArrowAngle;
            public int lArrowLength;
            public IGArt.enumARROW_HEAD_LOCATION lArrowEnd;
            /// <summary>
            /// ByValArray with SizeConst 4 places exactly four ints inline in the record, whatever
            /// the array length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public int[] lReserved;
            public IGArt.ART_POINTS apPoints;
            public IGCore.AT_POINT Point1;
            public IGCore.AT_POINT Point2;

            public ART_BLOCK_ARROW()
            {
            }

            /// <summary>
            /// Sets only the four head fields; lReserved, apPoints, Point1 and Point2 keep their
            /// default values.
            /// </summary>
            public ART_BLOCK_ARROW(IGArt.enumARROW_HEAD_STYLE headType, int headAngle, int headLength, IGArt.enumARROW_HEAD_LOCATION headLocation)
            {
                this.lArrowType = headType;
                this.lArrowAngle = headAngle;
                this.lArrowLength = headLength;
                this.lArrowEnd = headLocation;
            }
        }

        /// <summary>
        /// Same layout rules as ART_BLOCK_ARROW: declaration order is the native order, and
        /// lReserved is four inline ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ART_BLOCK_CALIPER
        {
            public int lAspectNumeratorX;
            public int lAspectDenominatorX;
            public int lAspectNumeratorY;
            public int lAspectDenominatorY;
            public int lEndLineLength1;
            public int lEndLineLength2;
            public int lPrecision;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public int[] lReserved;
            public IGCore.AT_POINT Point1;
            public IGCore.AT_POINT Point2;

            public ART_BLOCK_CALIPER()
            {
            }

            /// <summary>
            /// Copies the seven arguments into the fields in parameter order, so the X pair comes
            /// first, then the Y pair, the two end line lengths and precision; lReserved and both
            /// points keep their default values.
            /// </summary>
            public ART_BLOCK_CALIPER(int xNumerator, int xDenominator, int yNumerator, int yDenominator, int firstLineLength, int secondLineLength, int precision)
            {
                this.lAspectNumeratorX = xNumerator;
                this.lAspectDenominatorX = xDenominator;
                this.lAspectNumeratorY = yNumerator;
                this.lAspectDenominatorY = yDenominator;
                this.lEndLineLength1 = firstLineLength;
                this.lEndLineLength2 = secondLineLength;
                this.lPrecision = precision;
            }
        }

        /// <summary>
        /// Layout differs from ART_BLOCK_CALIPER after the aspect fields: one lArcRadius instead of
        /// two end line lengths, and a third point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ART_BLOCK_PROTRACTOR
        {
            public int lAspectNumeratorX;
            public int lAspectDenominatorX;
            public int lAspectNumeratorY;
            public int lAspectDenominatorY;
            public int lArcRadius;
            public int lPrecision;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public int[] lReserved;
            public IGCore.AT_POINT Point1;
            public IGCore.AT_POINT Point2;
            public IGCore.AT_POINT Point3;

            public ART_BLOCK_PROTRACTOR()
            {
            }

            /// <summary>
            /// Sets six fields from the arguments; lReserved and the three points keep their
            /// default values.
            /// </summary>
            public ART_BLOCK_PROTRACTOR(int xNumerator, int xDenominator, int yNumerator, int yDenominator, int arc, int precision)
            {
                this.lAspectNumeratorX = xNumerator;
                this.lAspectDenominatorX = xDenominator;
                this.lAspectNumeratorY = yNumerator;
                this.lAspectDenominatorY = yDenominator;
                this.lArcRadius = arc;
                this.lPrecision = precision;
            }
        }

        /// <summary>
        /// Has only the three-argument constructor, so every instance gets its lMethod and both
        /// arrays from the caller.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ART_ENCRYPTION
        {
            public int lMethod;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public int[] lReserved;
            /// <summary>
            /// SizeConst 0x20 places exactly 32 bytes inline, whatever the length of the array the
            /// caller passes in.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x20)]
            public byte[] szPassword;

            public ART_ENCRYPTION(int New_lMethod, int[] New_lReserved, byte[] New_szPassword)
            {
                this.lMethod = New_lMethod;
                this.lReserved = New_lReserved;
                this.szPassword = New_szPassword;
            }
        }

        /// <summary>
        /// Field order is the native layout, so it must not change. The bool fields are marshaled
        /// as 4-byte BOOLs, and lReserved3 holds 11 inline ints; together these make the class
        /// non-blittable, which is why the Out attribute matters on the extern parameters that
        /// return it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ArtMarkAttributes
        {
            public IGArt.enumART_MARK dwType;
            public IGCore.AT_RECT rcBounds;
            public IGCore.AT_RGBQUAD rgbColor1;
            public IGCore.AT_RGBQUAD rgbColor2;
            public bool bHighlighting;
            public bool bTransparent;
            public uint dwLineSize;
            public IGArt.enumPenStyles dwPenStyle;
            /// <summary>
            /// Declared as int, so it takes 32 bits in the record on every platform, unlike an
            /// IntPtr.
            /// </summary>
            public int hWndRTF;
            public IGCore.AT_LOG_FONT lfFont;
            public int dwReserved2;
            public uint dwTime;
            public bool bVisible;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=11)]
            public int[] lReserved3;

            /// <summary>
            /// Only bVisible is set; every other field stays zero or null. dwType is therefore 0,
            /// ART_SELECT_TOOL, and dwPenStyle is 0, which is PS_SOLID among the pen style values,
            /// on a fresh instance.
            /// </summary>
            public ArtMarkAttributes()
            {
                this.bVisible = true;
            }
        }

        /// <summary>
        /// Two ints in sequence; ART_BLOCK_ARROW holds one of these as its apPoints field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ART_POINTS
        {
            public int lMaxPoints;
            public int lPoints;
        }

        /// <summary>
        /// Field order is the native layout; lReserved is eight inline ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ART_ROTATE_STRUCT
        {
            public IGArt.enumMarkRotation lRotation;
            public int lScale;
            public int lHRes;
            public int lVRes;
            public int lOrigHRes;
            public int lOrigVRes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
            public int[] lReserved;

            /// <summary>
            /// Leaves lRotation at 0, which is not a named member of enumMarkRotation, and
            /// lReserved null.
            /// </summary>
            public ART_ROTATE_STRUCT()
            {
            }

            /// <summary>
            /// Copies each resolution into both its original and current field and starts lScale at
            /// 1000. For (Rotate90, 300, 200): lOrigHRes and lHRes are 300, lOrigVRes and lVRes are
            /// 200, lScale is 1000 and lReserved is eight zeros.
            /// </summary>
            public ART_ROTATE_STRUCT(IGArt.enumMarkRotation Rotation, int HRes, int VRes)
            {
                this.lReserved = new int[8];
                this.lOrigHRes = HRes;
                this.lOrigVRes = VRes;
                this.lHRes = HRes;
                this.lVRes = VRes;
                this.lScale = 1000;
                this.lRotation = Rotation;
            }
        }

        /// <summary>
        /// Four 32-bit fields in order; a fresh instance has orientation Rotate0 and alignment 0,
        /// which is both ART_TEXT_LEFT and ART_TEXT_TOP.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ART_TEXTPRIVDATA
        {
            public IGArt.enumTEXT_ORIENTATION lOrientation;
            public IGArt.enumART_TEXT_ALIGN lAlign;
            public uint dwReserved;
            public int lAnoTextLength;

            public ART_TEXTPRIVDATA()
            {
            }

            /// <summary>
            /// Sets only orientation and alignment; dwReserved and lAnoTextLength stay 0.
            /// </summary>
            public ART_TEXTPRIVDATA(IGArt.enumTEXT_ORIENTATION orientation, IGArt.enumART_TEXT_ALIGN align)
            {
                this.lOrientation = orientation;
                this.lAlign = align;
            }
        }

        /// <summary>
        /// These delegates carry no UnmanagedFunctionPointer attribute, so the marshaller gives
        /// them the platform default calling convention, not the Cdecl named on the imports. A bool
        /// return is marshaled as a 4-byte BOOL. The attribute parameter is marked both In and Out,
        /// so changes the callback makes to that object are copied back to native memory when it
        /// returns.
        /// </summary>
        public delegate bool LPFNIG_ART_CREATENOTIFYFUNC(IntPtr imageGearHandle, IntPtr lpPrivate, uint hMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGArt.ArtMarkAttributes lpMarkAttr);

        /// <summary>
        /// Takes no attribute record, only the handle, the private pointer and the mark index.
        /// </summary>
        public delegate bool LPFNIG_ART_DELETENOTIFYFUNC(IntPtr imageGearHandle, IntPtr lpPrivate, uint hMarkIndex);

        /// <summary>
        /// Same parameters as the override-draw delegate, but returns void while the override-draw
        /// delegate returns bool. Both rectangles and the attribute record are In and Out, so edits
        /// made in the callback are marshaled back.
        /// </summary>
        public delegate void LPFNIG_ART_DRAWNOTIFYFUNC(IntPtr imageGearHandle, uint dwGrpID, IntPtr lpPrivate, IntPtr hDC, IGArt.enumDrawWhen nWhen, uint hMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGArt.ArtMarkAttributes lpMarkAttr, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGCore.AT_RECT lprcClip, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGCore.AT_RECT lprcBounds, IGCore.enumRotateValue nOrientation);

        /// <summary>
        /// Parameters match the premodify delegate, but this one returns void while premodify
        /// returns bool; nReason is an enumModifyReasons value.
        /// </summary>
        public delegate void LPFNIG_ART_MODIFYNOTIFYFUNC(IntPtr imageGearHandle, IntPtr lpPrivate, uint hMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGArt.ArtMarkAttributes lpMarkAttr, IGArt.enumModifyReasons nReason);

        public delegate bool LPFNIG_ART_OVERRIDEDRAWNOTIFYFUNC(IntPtr imageGearHandle, uint dwGrpID, IntPtr lpPrivate, IntPtr hDC, IGArt.enumDrawWhen nWhen, uint hMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGArt.ArtMarkAttributes lpMarkAttr, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGCore.AT_RECT lprcClip, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGCore.AT_RECT lprcBounds, IGCore.enumRotateValue nOrientation);

        public delegate bool LPFNIG_ART_POSTCREATENOTIFYFUNC(IntPtr imageGearHandle, IntPtr lpPrivate, uint hMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGArt.ArtMarkAttributes lpMarkAttr);

        public delegate bool LPFNIG_ART_PRECREATENOTIFYFUNC(IntPtr imageGearHandle, IntPtr lpPrivate, uint hMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGArt.ArtMarkAttributes lpMarkAttr);

        public delegate bool LPFNIG_ART_PREMODIFYNOTIFYFUNC(IntPtr imageGearHandle, IntPtr lpPrivate, uint hMarkIndex, [Out, MarshalAs(UnmanagedType.LPStruct), In] IGArt.ArtMarkAttributes lpMarkAttr, IGArt.enumModifyReasons nReason);

        /// <summary>
        /// fSelect arrives as a 4-byte BOOL converted to bool.
        /// </summary>
        public delegate bool LPFNIG_ART_SELECTNOTIFYFUNC(IntPtr imageGearHandle, IntPtr lpPrivate, uint hMarkIndex, bool fSelect);

        /// <summary>
        /// FirstPoint is 0 and FinalPoint 1, so a default value means FirstPoint.
        /// </summary>
        public enum enumARROW_HEAD_LOCATION
        {
            FirstPoint,
            FinalPoint
        }

        /// <summary>
        /// Line is 0, so it is the default value, and the four styles run 0 to 3.
        /// </summary>
        public enum enumARROW_HEAD_STYLE
        {
            Line,
            TriangleFilled,
            TriangleHollow,
            Fancy
        }

        /// <summary>
        /// Each member is a single bit, 0x01 to 0x80, so members combine with |, for example
        /// ART_BURN_IN_ALL | ART_BURN_IN_VISIBLE is 9. The type has no Flags attribute, so ToString
        /// on a combined value prints the number instead of member names.
        /// </summary>
        public enum enumART_BURN_IN : uint
        {
            ART_BURN_IN_ALL = 1,
            ART_BURN_IN_AUTO_PROMOTE = 0x20,
            ART_BURN_IN_GROUP = 2,
            ART_BURN_IN_LIST = 4,
            ART_BURN_IN_NO_PROMOTE = 0x40,
            ART_BURN_IN_SELECTED = 0x10,
            ART_BURN_IN_THRESHOLD_METHOD = 0x80,
            ART_BURN_IN_VISIBLE = 8
        }

        /// <summary>
        /// The same values appear in enumART_MARK under ART_MARK_ names, so a button value can be
        /// cast to a mark type unchanged. Values fall into two runs: 0 to 10, and 0x1f4 to 0x203
        /// consecutively, where the decimal 500 and 510 are 0x1f4 and 0x1fe.
        /// </summary>
        public enum enumART_BUTTON : uint
        {
            ART_BUTTON_ARROW = 0x1fa,
            ART_BUTTON_ATTACH_A_NOTE = 10,
            ART_BUTTON_AUDIO = 0x1f7,
            ART_BUTTON_BUTTON = 0x200,
            ART_BUTTON_ENCRYPTION = 0x1fd,
            ART_BUTTON_FILLED_ELLIPSE = 0x1f8,
            ART_BUTTON_FILLED_POLYGON = 500,
            ART_BUTTON_FILLED_RECTANGLE = 6,
            ART_BUTTON_FREEHAND_LINE = 4,
            ART_BUTTON_HIGHLIGHTER = 0x202,
            ART_BUTTON_HOLLOW_ELLIPSE = 0x1f9,
            ART_BUTTON_HOLLOW_POLYGON = 0x1f5,
            ART_BUTTON_HOLLOW_RECTANGLE = 5,
            ART_BUTTON_HOT_SPOT = 0x1fb,
            ART_BUTTON_IMAGE_EMBEDDED = 1,
            ART_BUTTON_IMAGE_REFERENCE = 2,
            ART_BUTTON_PIN_UP_TEXT = 0x201,
            ART_BUTTON_POLYLINE = 0x1f6,
            ART_BUTTON_PROTRACTOR = 0x1ff,
            ART_BUTTON_REDACTION = 0x1fc,
            ART_BUTTON_RTF_EDIT = 0x203,
            ART_BUTTON_RULER = 510,
            ART_BUTTON_SELECT_TOOL = 0,
            ART_BUTTON_STRAIGHT_LINE = 3,
            ART_BUTTON_TEXT_FROM_FILE = 8,
            ART_BUTTON_TEXT_STAMP = 9,
            ART_BUTTON_TYPED_TEXT = 7
        }

        /// <summary>
        /// Single-bit values 1, 2 and 4 that can be combined; 0 is not a named member.
        /// </summary>
        public enum enumART_BUTTON_STAT
        {
            ART_BUTTON_CHECKED = 1,
            ART_BUTTON_ENABLED = 2,
            ART_BUTTON_VISIBLE = 4
        }

        /// <summary>
        /// The registration overloads pass these numbers as literals rather than naming this enum,
        /// so a change to a value here does not reach them. ART_CALLBACK_MOUSE_NOTIFY and
        /// ART_CALLBACK_TEXT_OVERFLOW_NOTIFY have no matching delegate type in this class.
        /// </summary>
        public enum enumART_CALLBACK_IDS
        {
            ART_CALLBACK_CREATE_NOTIFY = 0,
            ART_CALLBACK_PREMODIFY_NOTIFY = 1,
            ART_CALLBACK_DELETE_NOTIFY = 2,
            ART_CALLBACK_SELECT_NOTIFY = 3,
            ART_CALLBACK_PRECREATE_NOTIFY = 4,
            ART_CALLBACK_MOUSE_NOTIFY = 5,
            ART_CALLBACK_MODIFY_NOTIFY = 6,
            ART_CALLBACK_DRAW_NOTIFY = 7,
            ART_CALLBACK_OVERRIDE_DRAW_NOTIFY = 8,
            ART_CALLBACK_POSTCREATE_NOTIFY = 12,
            ART_CALLBACK_TEXT_OVERFLOW_NOTIFY = 13
        }

        /// <summary>
        /// Values run 0 to 0x1b with each used once, 28 members in all; the decimal 20 between 0x13
        /// and 0x15 is 0x14. These are passed as nOption to the control option calls.
        /// </summary>
        public enum enumART_CONTROL : uint
        {
            ART_CONTROL_BURN_IN_THRESHOLD_VALUE = 0x17,
            ART_CONTROL_CLIP_TEXT = 7,
            ART_CONTROL_CREATE_SCROLL = 0x19,
            ART_CONTROL_DISABLE_CLIPPING = 4,
            ART_CONTROL_DISABLE_PAINTING = 5,
            ART_CONTROL_DISABLE_PPM_FOR_FONTS = 13,
            ART_CONTROL_DO_NOT_MODIFY_CURSOR = 0x10,
            ART_CONTROL_ENABLE_SELECTION_UNDO = 0x1b,
            ART_CONTROL_FULL_TEXTMARKS_SELECT = 14,
            ART_CONTROL_HIDE_HOT_SPOTS = 8,
            ART_CONTROL_HIDE_SELECTION = 6,
            ART_CONTROL_LARGEFONTS_ENABLE = 12,
            ART_CONTROL_LOAD_ORIENTATION = 10,
            ART_CONTROL_PRINT_ENABLE = 0,
            ART_CONTROL_RECORD_DEBUG_INFO = 0x12,
            ART_CONTROL_RECT_SELECTION = 2,
            ART_CONTROL_RESIZE_ENABLE = 11,
            ART_CONTROL_SAVE_ENABLE = 1,
            ART_CONTROL_SAVE_ORIENTATION = 9,
            ART_CONTROL_SELECT_NO_CLIP = 0x15,
            ART_CONTROL_SELECT_SCROLL = 0x16,
            ART_CONTROL_SHADOW_FONTS = 0x11,
            ART_CONTROL_SHOW_LOCKS = 3,
            ART_CONTROL_SHOW_TEXT_WARNING = 0x18,
            ART_CONTROL_TRACK_FULL_COLOR = 0x1a,
            ART_CONTROL_USE_ONE_AS_FALSE = 15,
            ART_CONTROL_WANG_LOAD_COMPATIBILITY = 0x13,
            ART_CONTROL_WANG_SAVE_COMPATIBILITY = 20
        }

        /// <summary>
        /// Fifteen names over fourteen values: ART_CURSOR_SELECT and ART_CURSOR_NOT_OVER_MARK are
        /// both 9, so ToString on 9 may print either name. Values 0 to 9 match the members of
        /// enumART_SIZE with the same suffix, and 9 there is ART_SIZE_NONE.
        /// </summary>
        public enum enumART_CURSOR : uint
        {
            ART_CURSOR_ANY = 8,
            ART_CURSOR_CREATE_MARK = 12,
            ART_CURSOR_EW = 3,
            ART_CURSOR_MOVE = 10,
            ART_CURSOR_NESW = 0,
            ART_CURSOR_NOT_OVER_MARK = 9,
            ART_CURSOR_NS = 1,
            ART_CURSOR_NWSE = 2,
            ART_CURSOR_OVER_MARK = 11,
            ART_CURSOR_SELECT = 9,
            ART_CURSOR_SENW = 5,
            ART_CURSOR_SN = 6,
            ART_CURSOR_SWNE = 7,
            ART_CURSOR_WAIT = 13,
            ART_CURSOR_WE = 4
        }

        /// <summary>
        /// Each INIT member shares its value with a QUERY member, 1, 0x10 and 0x100, so the two
        /// sets cannot be told apart at run time and ToString may print either name.
        /// </summary>
        public enum enumART_GUI
        {
            ART_GUI_INIT_ATTRIBUTES = 1,
            ART_GUI_INIT_GLOBAL_BLOCK = 0x100,
            ART_GUI_INIT_NAMED_BLOCK = 0x10,
            ART_GUI_QUERY_ATTRIBUTES = 1,
            ART_GUI_QUERY_GLOBAL_BLOCK = 0x100,
            ART_GUI_QUERY_NAMED_BLOCK = 0x10
        }

        public enum enumART_GUI_CB
        {
            ART_GUI_CB_TOOLBAR = 0,
            ART_GUI_CB_TEXT_REPLACE = 1
        }

        /// <summary>
        /// Four consecutive values from 0.
        /// </summary>
        public enum enumART_GUI_TOOLBAR
        {
            ART_GUI_TOOLBAR_BUTTON_SELECTED = 0,
            ART_GUI_TOOLBAR_NONE_SELECTED = 1,
            ART_GUI_TOOLBAR_HIDDEN = 2,
            ART_GUI_TOOLBAR_DESTROYED = 3
        }

        /// <summary>
        /// Holds every value of enumART_BUTTON under the same suffix, plus ART_MARK_FORM at 12; 11
        /// has no name. ArtMarkAttributes.dwType uses this type, and its default 0 is
        /// ART_SELECT_TOOL.
        /// </summary>
        public enum enumART_MARK : uint
        {
            ART_MARK_ARROW = 0x1fa,
            ART_MARK_ATTACH_A_NOTE = 10,
            ART_MARK_AUDIO = 0x1f7,
            ART_MARK_BUTTON = 0x200,
            ART_MARK_ENCRYPTION = 0x1fd,
            ART_MARK_FILLED_ELLIPSE = 0x1f8,
            ART_MARK_FILLED_POLYGON = 500,
            ART_MARK_FILLED_RECTANGLE = 6,
            ART_MARK_FORM = 12,
            ART_MARK_FREEHAND_LINE = 4,
            ART_MARK_HIGHLIGHTER = 0x202,
            ART_MARK_HOLLOW_ELLIPSE = 0x1f9,
            ART_MARK_HOLLOW_POLYGON = 0x1f5,
            ART_MARK_HOLLOW_RECTANGLE = 5,
            ART_MARK_HOT_SPOT = 0x1fb,
            ART_MARK_IMAGE_EMBEDDED = 1,
            ART_MARK_IMAGE_REFERENCE = 2,
            ART_MARK_PIN_UP_TEXT = 0x201,
            ART_MARK_POLYLINE = 0x1f6,
            ART_MARK_PROTRACTOR = 0x1ff,
            ART_MARK_REDACTION = 0x1fc,
            ART_MARK_RTF_EDIT = 0x203,
            ART_MARK_RULER = 510,
            ART_SELECT_TOOL = 0,
            ART_MARK_STRAIGHT_LINE = 3,
            ART_MARK_TEXT_FROM_FILE = 8,
            ART_MARK_TEXT_STAMP = 9,
            ART_MARK_TYPED_TEXT = 7
        }

        /// <summary>
        /// Values 0 to 9 with each used once; they line up with the first ten values of
        /// enumART_CURSOR.
        /// </summary>
        public enum enumART_SIZE : uint
        {
            ART_SIZE_ANY = 8,
            ART_SIZE_EW = 3,
            ART_SIZE_NESW = 0,
            ART_SIZE_NONE = 9,
            ART_SIZE_NS = 1,
            ART_SIZE_NWSE = 2,
            ART_SIZE_SENW = 5,
            ART_SIZE_SN = 6,
            ART_SIZE_SWNE = 7,
            ART_SIZE_WE = 4
        }

        /// <summary>
        /// A Flags enum where ART_TEXT_LEFT and ART_TEXT_TOP are both 0, so HasFlag on either is
        /// true for every value. Combinations add up, for example ART_TEXT_RIGHT | ART_TEXT_BOTTOM
        /// is 3 and ART_TEXT_CENTER | ART_TEXT_VCENTER is 12.
        /// </summary>
        [Flags]
        public enum enumART_TEXT_ALIGN
        {
            ART_TEXT_BOTTOM = 1,
            ART_TEXT_CENTER = 4,
            ART_TEXT_LEFT = 0,
            ART_TEXT_RIGHT = 2,
            ART_TEXT_TOP = 0,
            ART_TEXT_VCENTER = 8
        }

        /// <summary>
        /// Values 0, 1 and 2 in declaration order; marshaled as a 32-bit int to the GUI calls.
        /// </summary>
        public enum enumART_USER_MODE
        {
            ART_USER_MODE_EDIT,
            ART_USER_MODE_RUN,
            ART_USER_MODE_VIEW_ONLY
        }

        /// <summary>
        /// PREPAINT is 0 and POSTPAINT 1; the draw delegates receive one of these as nWhen.
        /// </summary>
        public enum enumDrawWhen : uint
        {
            ART_DISPLAY_POSTPAINT = 1,
            ART_DISPLAY_PREPAINT = 0
        }

        /// <summary>
        /// Values run 1 to 8; 0 has no name, yet it is what a default value and the parameterless
        /// ART_ROTATE_STRUCT constructor hold.
        /// </summary>
        public enum enumMarkRotation
        {
            Mirror = 5,
            MirrorPlusRotate180 = 7,
            MirrorPlusRotate270 = 8,
            MirrorPlusRotate90 = 6,
            Original = 1,
            Rotate180 = 3,
            Rotate270 = 4,
            Rotate90 = 2
        }

        /// <summary>
        /// Values 0 to 7 with each used once. Six names share a suffix with an ART_BLOCK_ constant,
        /// ANODAT, ANTEXT, DIB, FILNAM, GROUP and INDEX; ATTRIBUTES and NAMED_BLOCK do not.
        /// </summary>
        public enum enumModifyReasons : uint
        {
            ART_MODIFY_ANODAT = 1,
            ART_MODIFY_ANTEXT = 6,
            ART_MODIFY_ATTRIBUTES = 0,
            ART_MODIFY_DIB = 3,
            ART_MODIFY_FILNAM = 2,
            ART_MODIFY_GROUP = 4,
            ART_MODIFY_INDEX = 5,
            ART_MODIFY_NAMED_BLOCK = 7
        }

        /// <summary>
        /// The values are the Win32 GDI pen style constants. Four names are 0, PS_SOLID,
        /// PS_COSMETIC, PS_ENDCAP_ROUND and PS_JOIN_ROUND; the style, end cap, join and type parts
        /// occupy separate bits, so PS_GEOMETRIC | PS_DASH | PS_ENDCAP_FLAT gives 0x10201.
        /// </summary>
        public enum enumPenStyles
        {
            PS_ALTERNATE = 8,
            PS_COSMETIC = 0,
            PS_DASH = 1,
            PS_DASHDOT = 3,
            PS_DASHDOTDOT = 4,
            PS_DOT = 2,
            PS_ENDCAP_FLAT = 0x200,
            PS_ENDCAP_ROUND = 0,
            PS_ENDCAP_SQUARE = 0x100,
            PS_GEOMETRIC = 0x10000,
            PS_INSIDEFRAME = 6,
            PS_JOIN_BEVEL = 0x1000,
            PS_JOIN_MITER = 0x2000,
            PS_JOIN_ROUND = 0,
            PS_NULL = 5,
            PS_SOLID = 0,
            PS_USERSTYLE = 7
        }

        /// <summary>
        /// Each value is ten times the angle in its name: Rotate90 is 0x384, that is 900, Rotate180
        /// is 1800 and Rotate270 is 2700.
        /// </summary>
        public enum enumTEXT_ORIENTATION
        {
            Rotate0 = 0,
            Rotate180 = 0x708,
            Rotate270 = 0xa8c,
            Rotate90 = 0x384
        }
    }
}
