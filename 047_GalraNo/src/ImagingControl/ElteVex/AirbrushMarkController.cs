using System.Drawing;
using ImageGear.ART;
using ImageGear.Core;

namespace GalraNo.ImagingControl.ElteVex
{
    internal class AirbrushMarkController : ImGearARTCustomDrawingController
        {
            /// <summary>
            /// The mark is drawn on a rotated copy of its bitmap, so the stored bitmap keeps its
            /// original orientation.
            /// </summary>
            public override void Draw(ImGearARTCustomMark mark, ImGearARTDrawingState state)
            {

                AirbrushMark airbrushMark = (AirbrushMark)mark;
                // Convert the bounds from mark coordinate-space to device coordinate-space. 
                ImGearRectangle devBounds = state.ConvertMarkToDeviceRectangle(airbrushMark.Bounds);

                // Convert the ImGearRectangle type to the .Net Rectangle type.
                Rectangle drawingBounds = new Rectangle(devBounds.Left, devBounds.Top, devBounds.Width, devBounds.Height);

                // Determine the rotation of the page and display accordingly.
                int rotationAngle = ImageGearHelper.DetermineRotationForMarkDrawing(mark, state);

                // The clone is disposed once it has been drawn; RotateFlip changes the image in
                // place and must never touch the stored bitmap.
                using (Bitmap markedImage = (Bitmap)airbrushMark.Bitmap.Clone())
                {
                    // Any angle other than 90, 180 or 270 draws the image unrotated.
                    switch (rotationAngle)
                    {
                        case 90:
                            markedImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        case 180:
                            markedImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;
                        case 270:
                            markedImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            break;
                    }
                    // drawingBounds is in device pixels, so the page unit is set to match before
                    // the image is drawn.
                    state.Graphics.PageUnit = GraphicsUnit.Pixel;
                    state.Graphics.DrawImage(markedImage, drawingBounds);
                }

                // The border is drawn after the image so the image cannot cover it.
                ImageGearHelper.DrawMarkSelectionBorder(mark, state);
            }

            /// <summary>
            /// A hit anywhere inside the bounds counts, even on transparent pixels of the bitmap.
            /// </summary>
            public override ImGearARTMarkHitTest HitTest(ImGearARTCustomMark mark, ImGearARTDrawingState state, ImGearPoint devicePoint)
            {
                AirbrushMark airbrushMark = (AirbrushMark)mark;
                // Use DrawingState class to convert the device point to the mark point
                ImGearPoint markPoint = state.ConvertDeviceToMarkPoint(devicePoint);
                // Use helper function which will determine if the point is in the mark boundary and then return the appropriate value
                if (airbrushMark.Bounds.Contains(markPoint))
                {
                    return ImGearARTMarkHitTest.BorderFillInterior;
                }
                else
                {
                    return ImGearARTMarkHitTest.None;
                }
            }
        }
}
