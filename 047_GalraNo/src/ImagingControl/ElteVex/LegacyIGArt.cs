namespace GalraNo.ImagingControl.ElteVex
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interop definitions for the old annotation format: mark types, rotation codes, pen styles
    /// and the fixed header structures.
    /// </summary>
    internal class LegacyIGArt
    {
        public LegacyIGArt()
        {
        }

        public enum enumART_MARK : uint
        {
            ART_SELECT_TOOL         = 0,
            ART_MARK_IMAGE_EMBEDDED = 1,
            ART_MARK_IMAGE_REFERENCE= 2,
            ART_MARK_STRAIGHT_LINE  = 3,
            ART_MARK_FREEHAND_LINE  = 4,
            ART_MARK_HOLLOW_RECTANGLE = 5,
            ART_MARK_FILLED_RECTANGLE = 6,
            ART_MARK_TYPED_TEXT     = 7,
            ART_MARK_TEXT_FROM_FILE = 8,
            ART_MARK_TEXT_STAMP     = 9,
            ART_MARK_ATTACH_A_NOTE  = 10,
            ART_MARK_FORM           = 12,
            //For reseller mark types we will define a base number above
            //the largest mark type that imFax uses normally.
            //For our reseller marks we will start at 500
            ART_MARK_FILLED_POLYGON   = 500,
            ART_MARK_HOLLOW_POLYGON   = 501,
            ART_MARK_POLYLINE         = 502,
            ART_MARK_AUDIO            = 503,
            ART_MARK_FILLED_ELLIPSE   = 504,
            ART_MARK_HOLLOW_ELLIPSE   = 505,
            ART_MARK_ARROW            = 506,
            ART_MARK_HOT_SPOT         = 507,
            ART_MARK_REDACTION        = 508,
            ART_MARK_ENCRYPTION       = 509,
            ART_MARK_RULER            = 510,
            ART_MARK_PROTRACTOR       = 511,
            ART_MARK_BUTTON           = 512,
            ART_MARK_PIN_UP_TEXT      = 513,
            ART_MARK_HIGHLIGHTER      = 514,
            ART_MARK_RTF_EDIT         = 515,
        }

        public enum enumMarkRotation : int
        {
            Original = 1,
            Rotate90 = 2,
            Rotate180 = 3, 
            Rotate270 = 4,
            Mirror = 5,
            MirrorPlusRotate90 = 6,
            MirrorPlusRotate180 = 7,
            MirrorPlusRotate270 = 8
        }

        /// <summary>
        /// The first nine members take 0 through 8 in order, while the end-cap, join and geometric
        /// members are bit flags meant to be OR-ed with a style.
        /// </summary>
        public enum enumPenStyles : Int32
        {
            PS_SOLID,
            PS_DASH,			/* - - - - - */
            PS_DOT,				/* ........ */
            PS_DASHDOT,			/* _._._._._ */
            PS_DASHDOTDOT,		/* _.._.._.. */
            PS_NULL,
            PS_INSIDEFRAME,
            PS_USERSTYLE,
            PS_ALTERNATE,
            /// <summary>
            /// ROUND endcap, ROUND join and COSMETIC all equal 0 and so share the same value as
            /// PS_SOLID.
            /// </summary>
            PS_ENDCAP_ROUND = 0x00000000,
            PS_ENDCAP_SQUARE = 0x00000100,
            PS_ENDCAP_FLAT = 0x00000200,
            PS_JOIN_ROUND = 0x00000000,
            PS_JOIN_BEVEL = 0x00001000,
            PS_JOIN_MITER = 0x00002000,
            PS_COSMETIC = 0x00000000,
            PS_GEOMETRIC = 0x00010000,
        };

        /// <summary>
        /// Field order must match the stored attribute record exactly; adding, removing or
        /// reordering fields changes its marshaled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ART_MARK_ATTRIBUTES
        {
            // Mark type
            public enumART_MARK dwType;

            // Bounds of mark
            public LegacyIGCore.AT_RECT rcBounds;

            // colors and values used for particular mark
            public LegacyIGCore.AT_RGBQUAD rgbColor1;
            public LegacyIGCore.AT_RGBQUAD rgbColor2;

            // Highlighting switch
            public bool bHighlighting;

            // Transparent color value
            public bool bTransparent;

            // Default line size for lines, rectangles and ellipses
            public uint dwLineSize;

            // Pen style
            public enumPenStyles dwPenStyle;

            // Window to send messages to when a message has been dropped
            // This is for RTF marks only. If you do not need to send messages
            // then you can leave this as zero
            public int hWndRTF;

            // Font used for marks that use fonts
            public LegacyIGCore.AT_LOGFONT lfFont;

            // generic 32-bit word that can be used for whatever purpose you wish
            public int dwReserved2;

            // Edit Time Being Used for this mark
            public uint dwTime;

            // TRUE if this mark is visible on the screen
            // FALSE otherwise.
            public bool bVisible;

            // Reserved for future expansion. Set to zero
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public int[] lReserved3;

            /// <summary>
            /// Visibility defaults to true; when the class is filled from a buffer, the stored
            /// value replaces it.
            /// </summary>
            public ART_MARK_ATTRIBUTES()
            {
                bVisible = true;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public class ART_ROTATE_STRUCT
        {
            /// <summary>
            /// A rotation code of 0 is not a named value; Original is 1.
            /// </summary>
            public enumMarkRotation lRotation;
            
            public Int32 lScale;
            public Int32 lHRes;
            public Int32 lVRes;
            public Int32 lOrigHRes;
            public Int32 lOrigVRes;
            
            // Reserved for future expansion
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public int[] lReserved; // 8...Must be zeroes

            public ART_ROTATE_STRUCT()
            {
            }

            /// <summary>
            /// Starts with no rotation change: the current resolution equals the original one and
            /// scale is 1000.
            /// </summary>
            public ART_ROTATE_STRUCT(enumMarkRotation Rotation, Int32 HRes, Int32 VRes)
            {
                // The reserved array must hold exactly 8 entries for marshaling, and they are left
                // as zeros.
                lReserved = new int[8];

                lOrigHRes = HRes;
                lOrigVRes = VRes;

                lHRes = HRes;
                lVRes = VRes;

                lScale = 1000;
                lRotation = Rotation;
            }
        }

        /// <summary>
        /// Header of a point list: two Int32 fields, 8 bytes in total, followed by the point pairs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ART_POINTS
        {
            public Int32 lMaxPoints;
            public Int32 lPoints;

            public ART_POINTS()
            {
            }
        }
    }
}
