using System.Runtime.InteropServices;

namespace GalraNo.ImagingControl
{
    /// <summary>
    /// Win32 structures the imaging code fills through .NET calls.
    /// </summary>
    public static class WinAPI
    {
        /// <summary>
        /// The Win32 LOGFONT layout that Font.ToLogFont fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class LOGFONT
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
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName;
        }
    }
}
