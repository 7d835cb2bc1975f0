/*
 * Holds classes with sequential layout that mirror native rectangle, color-quad and logical-font
 * records, so they can be marshaled as fields of the mark attribute record, and converts them to
 * and from System.Drawing Rectangle, Color and Font. The rectangle keeps edges instead of a size.
 * The color keeps blue-green-red order with a zeroed reserved byte. The font goes through a WinAPI
 * LOGFONT that GDI+ fills using a Graphics made for a window handle.
 */
namespace GalraNo.ImagingControl.ElteVex 
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;

    internal class LegacyIGCore
    {
        public LegacyIGCore()
        {
        }

        /// <summary>
        /// Sequential layout makes the declared field order the memory order (left, top, right,
        /// bottom), so reordering or retyping these fields changes what is marshaled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_RECT
        {
            public uint left;
            public uint top;
            public uint right;
            public uint bottom;

            public AT_RECT()
            {
            }

            /// <summary>
            /// Right and Bottom are edge coordinates, so rectangle (10, 20, 30, 40) is stored as
            /// left 10, top 20, right 40, bottom 60.
            /// </summary>
            public AT_RECT(Rectangle rectangle)
            {
                left = (uint)rectangle.Left;
                top = (uint)rectangle.Top;
                right = (uint)rectangle.Right;
                bottom = (uint)rectangle.Bottom;
            }

            public AT_RECT(uint Left, uint Top, uint Right, uint Bottom)
            {
                left = Left;
                top = Top;
                right = Right;
                bottom = Bottom;
            }

            /// <summary>
            /// Turns edges back into origin plus size: left 10 and right 40 give width 30. The
            /// subtraction happens in uint before the cast to int.
            /// </summary>
            public Rectangle GetRectangle()
            {
                return new Rectangle((int)left, (int)top,
                    (int)(right - left), (int)(bottom - top));
            }
        }

        /// <summary>
        /// Bytes are in blue, green, red, reserved order, the RGBQUAD layout, not RGB order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_RGBQUAD
        {
            public byte rgbBlue;
            public byte rgbGreen;
            public byte rgbRed;
            public byte rgbReserved;

            public AT_RGBQUAD()
            {
            }

            public AT_RGBQUAD(Color color)
            {
                SetColorInfo(color);
            }

            /// <summary>
            /// The alpha of the incoming color is dropped and the reserved byte is always set to
            /// zero.
            /// </summary>
            public void SetColorInfo(Color color)
            {
                rgbRed = color.R;
                rgbGreen = color.G;
                rgbBlue = color.B;
                rgbReserved = 0;
            }

            /// <summary>
            /// The three-argument FromArgb yields a fully opaque color (alpha 255), whatever alpha
            /// the source had.
            /// </summary>
            public Color GetColorInfo()
            {
                return Color.FromArgb(rgbRed, rgbGreen, rgbBlue);
            }
        }

        /// <summary>
        /// Mirrors the LOGFONT field order, with the face name as an inline fixed array of 32
        /// single-byte characters instead of a string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AT_LOGFONT
        {
            public Int32 lfHeight;
            public Int32 lfWidth;
            public Int32 lfEscapement;
            public Int32 lfOrientation;
            public Int32 lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] lfFaceName;     

            public AT_LOGFONT()
            {

            }

            public AT_LOGFONT(Font font, IntPtr hWnd)
            {
                SetFontInfo(font, hWnd);
            }

            /// <summary>
            /// GDI+ fills a WinAPI LOGFONT, and the Graphics for hWnd supplies the device context
            /// that ToLogFont uses for its conversion. Each field is then copied across. The
            /// Graphics is disposed as soon as the conversion is done.
            /// </summary>
            public void SetFontInfo(Font NewFont, IntPtr hWnd)
            {
                GalraNo.ImagingControl.WinAPI.LOGFONT font = new GalraNo.ImagingControl.WinAPI.LOGFONT();            

                Graphics g = Graphics.FromHwnd(hWnd);

                NewFont.ToLogFont(font, g);
                g.Dispose();

                lfHeight = font.lfHeight;
                lfWidth = font.lfWidth;
                lfEscapement = font.lfEscapement;
                lfOrientation = font.lfOrientation;
                lfWeight = font.lfWeight;
                lfItalic = font.lfItalic;
                lfUnderline = font.lfUnderline;
                lfStrikeOut = font.lfStrikeOut;
                lfCharSet = font.lfCharSet;
                lfOutPrecision = font.lfOutPrecision;
                lfClipPrecision = font.lfClipPrecision;
                lfQuality = font.lfQuality;
                lfPitchAndFamily = font.lfPitchAndFamily;

                System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();

                // The buffer is zero-filled first, so bytes after a name shorter than 32
                // characters act as the null terminator.
                lfFaceName = new byte[32];

                for(int i=0; i<32; i++)
                {
                    lfFaceName[i] = 0;
                }

                // ASCII encoding replaces non-ASCII characters with '?'. A name longer than 32
                // characters does not fit, and GetBytes throws.
                ascii.GetBytes(font.lfFaceName, 0, font.lfFaceName.Length, lfFaceName, 0);
            }

            public Font GetFontInfo()
            {
                GalraNo.ImagingControl.WinAPI.LOGFONT font = new GalraNo.ImagingControl.WinAPI.LOGFONT();

                font.lfHeight = lfHeight;
                font.lfWidth = lfWidth;
                font.lfEscapement = lfEscapement;
                font.lfOrientation = lfOrientation;
                font.lfWeight = lfWeight;
                font.lfItalic = lfItalic;
                font.lfUnderline = lfUnderline;
                font.lfStrikeOut = lfStrikeOut;
                font.lfCharSet = lfCharSet;
                font.lfOutPrecision = lfOutPrecision;
                font.lfClipPrecision = lfClipPrecision;
                font.lfQuality = lfQuality;
                font.lfPitchAndFamily = lfPitchAndFamily;

                System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                
                // All 32 bytes are decoded, so the trailing zero bytes become '\0' characters at
                // the end of the string.
                font.lfFaceName = ascii.GetString(lfFaceName);

                return Font.FromLogFont(font);
            }
        }
    }
}
