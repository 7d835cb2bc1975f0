using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ImageGear.Windows.Forms;
using ImageGear.ART;
using ImageGear.ART.Forms;
using ImageGear.Core;

namespace GalraNo.ImagingControl.ElteVex
{
    internal class AirbrushMarkEditController : ImGearARTFormsRectangleController
        {
            /// <summary>
            /// A new button info and icon bitmap are built on every read of this property.
            /// </summary>
            public override ImGearARTFormsToolbarButtonInfo ToolbarInfo => CreateButtonInfo();

            private ImGearARTFormsToolbarButtonInfo CreateButtonInfo()
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();

                string[] resources = executingAssembly.GetManifestResourceNames();

                // GetManifestResourceStream returns null if this name does not match an embedded
                // resource, and the Bitmap constructor then throws.
                string resourceName = @"GalraNo.ImagingControl.ElteVex.CustomMarks.Airbrush.AirbrushIcon.bmp";

                Stream resourceStream = executingAssembly.GetManifestResourceStream(resourceName);

                ImGearARTFormsToolbarButtonInfo buttonInfo = new ImGearARTFormsToolbarButtonInfo();
                buttonInfo.Image = new Bitmap(resourceStream);
                buttonInfo.Tooltip = "Airbrush";
                // This must equal AirbrushMark.UserType so the button creates marks of this type.
                buttonInfo.UserType = "AirbrushMark";

                return buttonInfo;
            }

            // Called when the mark is resized. ResizeController.Resize is inherited and handles resizing of the mark. We just need to decide what drawing transforms we need to apply.
            public override void Resize(ImGearARTMark mark, ImGearPoint point, ImGearARTFormsMarkControllerData markControllerData)
            {
                // The final argument is passed unchanged to the helper, which works out the new
                // bounds from the dragged point.
                ImGearRectangle newBoundary = ImageGearHelper.DetermineResizeBoundary(mark, point, markControllerData, 5);

                AirbrushMark airbrushMark = (AirbrushMark)mark;

                airbrushMark.UpdateBoundary(newBoundary);
            }

            /// <summary>
            /// Any point collection is accepted, including a single click, so zero-size marks are
            /// possible.
            /// </summary>
            public override bool CanCreateMark(IEnumerable<ImGearPoint> points, ImGearARTFormsCreateMarkData createData)
            {
                // If we are here, that means we have a point collection already so we are safe to return true
                return true;
            }

            public override Form GetPropertiesWindow(ImGearARTMark mark, ImGearPageView view)
            {
                AirbrushMarkPropertyWindow window = new AirbrushMarkPropertyWindow(mark, view);
                return window;
            }
        }
}
