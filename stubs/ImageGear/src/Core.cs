// Stand-in for the core types of the ImageGear imaging toolkit (ImageGear.Core; paid, not served
// by NuGet): a page is a System.Drawing bitmap. Written from its callers (GalraNo.Engine.ImageProcessor,
// GalraNoPdfConverter): only the members they call.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ImageGear.Core
{
    /// <summary>One raster page; the bitmap is the page's own copy, not tied to the source stream.</summary>
    public class ImGearPage : IDisposable
    {
        internal Bitmap Bitmap { get; private set; }

        internal ImGearPage(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public void Dispose()
        {
            if (Bitmap != null) Bitmap.Dispose();
            Bitmap = null;
        }

        /// <summary>Gives the copy the source's resolution, where the source has one.</summary>
        internal static Bitmap WithResolutionOf(Bitmap copy, Image source)
        {
            if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
                copy.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            return copy;
        }
    }

    /// <summary>The pages of one loaded file, in file order.</summary>
    public class ImGearDocument
    {
        internal List<ImGearPage> Pages { get; } = new List<ImGearPage>();
    }

    public struct ImGearPoint
    {
        public ImGearPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public struct ImGearRectangle
    {
        public ImGearRectangle(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>Left and top edges are inside, right and bottom edges outside.</summary>
        public bool Contains(ImGearPoint point)
        {
            return point.X >= Left && point.X < Left + Width && point.Y >= Top && point.Y < Top + Height;
        }

        internal Rectangle ToRectangle()
        {
            return new Rectangle(Left, Top, Width, Height);
        }
    }

    public struct ImGearRGBQuad
    {
        public ImGearRGBQuad(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
    }

    /// <summary>
    /// The toolkit's licence calls. The stand-in is free code with no licence of its own, so it
    /// neither keeps nor checks what it is given; no key is made or accepted here.
    /// </summary>
    public static class ImGearLicense
    {
        public static void SetSolutionName(string solutionName)
        {
        }

        public static void SetSolutionKey(long key1, long key2, long key3, long key4)
        {
        }

        public static void SetOEMLicenseKey(string oemLicenseKey)
        {
        }
    }

    public enum ImGearErrorCodes
    {
        IMG_ERR_LICENSE_ALREADY_SET = -1
    }

    public class ImGearException : Exception
    {
        public ImGearException(ImGearErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ImGearErrorCodes ErrorCode { get; }
    }

    /// <summary>A colour profile named by a preflight option; pages are always written as sRGB.</summary>
    public class ImGearColorProfile
    {
    }

    public static class ImGearColorProfileManager
    {
        public static ImGearColorProfile RgbProfile { get; } = new ImGearColorProfile();
    }
}
