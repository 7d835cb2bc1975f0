/*
 * Draws, hit-tests and resizes the custom NIC marks. NicMarkController draws the mark's bitmap
 * into its bounds converted to device space, then adds the shared dashed selection border. Its hit
 * test accepts any point inside the bounds. NicMarkEditController turns a drag into new bounds
 * through ImageGearHelper.DetermineResizeBoundary, with no side under 5, and passes them to the
 * mark's UpdateBoundary.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ImageGear.ART;
using ImageGear.ART.Forms;
using ImageGear.Core;

namespace GalraNo.ImagingControl.ElteVex
{
    internal class NicMarkStatistics : ImGearARTMarkStatistics
    {
        internal NicMarkStatistics(NicMark mark) : base(mark)
        {
        }
    }

    /// <summary>
    /// Draws a NIC mark's image in its bounds: stretched when the ratio is variable, otherwise
    /// fitted with its aspect kept and centred; turned by the mark's angle about the centre, with
    /// white left out when white is transparent and at half opacity when highlighting.
    /// </summary>
    internal class NicMarkController : ImGearARTCustomDrawingController
    {
        public override void Draw(ImGearARTCustomMark mark, ImGearARTDrawingState state)
        {
            NicMark nicMark = (NicMark)mark;
            if (nicMark.Bitmap != null)
            {
                ImGearRectangle devBounds = state.ConvertMarkToDeviceRectangle(nicMark.Bounds);
                RectangleF target = new RectangleF(devBounds.Left, devBounds.Top, devBounds.Width, devBounds.Height);
                if (!nicMark.VariableRatio)
                {
                    // The smaller ratio makes the whole bitmap fit. For example, 200x100 bounds
                    // and a 400x100 bitmap give scale 0.5, a 200x50 image and a 25-pixel offset
                    // from the top.
                    float scale = System.Math.Min(target.Width / nicMark.Bitmap.Width, target.Height / nicMark.Bitmap.Height);
                    SizeF size = new SizeF(nicMark.Bitmap.Width * scale, nicMark.Bitmap.Height * scale);
                    target = new RectangleF(target.Left + (target.Width - size.Width) / 2, target.Top + (target.Height - size.Height) / 2, size.Width, size.Height);
                }

                using (ImageAttributes attributes = new ImageAttributes())
                {
                    // A key range of white to white drops only pure white pixels.
                    if (nicMark.IsWhiteTransparent)
                        attributes.SetColorKey(Color.White, Color.White);
                    // Matrix33 scales alpha, so 0.5 draws the image at half opacity.
                    if (nicMark.Highlighting)
                        attributes.SetColorMatrix(new ColorMatrix { Matrix33 = 0.5f });

                    // Saving the state keeps the page unit and transforms from reaching the
                    // selection border drawn afterwards.
                    GraphicsState saved = state.Graphics.Save();
                    state.Graphics.PageUnit = GraphicsUnit.Pixel;
                    // Moving to the centre, rotating, then stepping back half the size turns the
                    // image about its own centre.
                    state.Graphics.TranslateTransform(target.Left + target.Width / 2, target.Top + target.Height / 2);
                    state.Graphics.RotateTransform((float)nicMark.Angle);
                    state.Graphics.TranslateTransform(-target.Width / 2, -target.Height / 2);
                    // The int casts drop fractional pixels from the fitted size.
                    state.Graphics.DrawImage(nicMark.Bitmap, new Rectangle(0, 0, (int)target.Width, (int)target.Height),
                        0, 0, nicMark.Bitmap.Width, nicMark.Bitmap.Height, GraphicsUnit.Pixel, attributes);
                    state.Graphics.Restore(saved);
                }
            }

            ImageGearHelper.DrawMarkSelectionBorder(mark, state);
        }

        public override ImGearARTMarkHitTest HitTest(ImGearARTCustomMark mark, ImGearARTDrawingState state, ImGearPoint devicePoint)
        {
            // Bounds are in mark coordinates, so the device point is converted before testing.
            ImGearPoint markPoint = state.ConvertDeviceToMarkPoint(devicePoint);
            return mark.Bounds.Contains(markPoint) ? ImGearARTMarkHitTest.BorderFillInterior : ImGearARTMarkHitTest.None;
        }
    }

    internal class NicMarkEditController : ImGearARTFormsRectangleController
    {
        public override void Resize(ImGearARTMark mark, ImGearPoint point, ImGearARTFormsMarkControllerData markControllerData)
        {
            ((NicMark)mark).UpdateBoundary(ImageGearHelper.DetermineResizeBoundary(mark, point, markControllerData, 5));
        }
    }
}
