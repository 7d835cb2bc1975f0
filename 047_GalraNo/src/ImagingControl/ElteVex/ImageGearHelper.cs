using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using ImageGear.ART;
using ImageGear.ART.Forms;
using ImageGear.Core;

namespace GalraNo.ImagingControl.ElteVex
{
    /// <summary>
    /// Shared drawing, sizing and storage helpers for the custom marks and their annotation pages.
    /// </summary>
    internal static class ImageGearHelper
    {
        public enum enumAnnotationSaveFormat
        {
            XML
        }

        /// <summary>
        /// The four corners of the mark's bounds, clockwise from the top left.
        /// </summary>
        public static List<ImGearPoint> RectangularMarkBorderPoints(ImGearARTMark mark)
        {
            ImGearRectangle b = mark.Bounds;
            return new List<ImGearPoint>
            {
                new ImGearPoint(b.Left, b.Top),
                new ImGearPoint(b.Left + b.Width, b.Top),
                new ImGearPoint(b.Left + b.Width, b.Top + b.Height),
                new ImGearPoint(b.Left, b.Top + b.Height)
            };
        }

        /// <summary>
        /// The page's rotation on the drawing surface, in whole quarter turns: 0, 90, 180 or 270.
        /// </summary>
        public static int DetermineRotationForMarkDrawing(ImGearARTMark mark, ImGearARTDrawingState state)
        {
            using (Matrix transform = state.Graphics.Transform)
            {
                double angle = Math.Atan2(transform.Elements[1], transform.Elements[0]) * 180 / Math.PI;
                return ((int)Math.Round(angle / 90) * 90 + 360) % 360;
            }
        }

        /// <summary>
        /// Draws a dashed border round a selected mark; unselected marks get none.
        /// </summary>
        public static void DrawMarkSelectionBorder(ImGearARTMark mark, ImGearARTDrawingState state)
        {
            if (!mark.Selected)
                return;
            ImGearRectangle b = state.ConvertMarkToDeviceRectangle(mark.Bounds);
            using (Pen pen = new Pen(Color.Black) { DashStyle = DashStyle.Dash })
                state.Graphics.DrawRectangle(pen, b.Left, b.Top, b.Width, b.Height);
        }

        /// <summary>
        /// New bounds with the top-left corner kept and the bottom-right corner at the dragged
        /// point, no side shorter than minimumSize.
        /// </summary>
        public static ImGearRectangle DetermineResizeBoundary(ImGearARTMark mark, ImGearPoint point, ImGearARTFormsMarkControllerData markControllerData, int minimumSize)
        {
            ImGearRectangle b = mark.Bounds;
            return new ImGearRectangle(b.Left, b.Top, Math.Max(point.X - b.Left, minimumSize), Math.Max(point.Y - b.Top, minimumSize));
        }

        public static ImGearARTPage LoadAnnotationData(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
                return ImGearART.LoadPage(stream, 0);
        }

        public static byte[] SaveAnnotationData(ImGearARTPage page, enumAnnotationSaveFormat format)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                ImGearART.SavePage(page, stream);
                return stream.ToArray();
            }
        }
    }
}
