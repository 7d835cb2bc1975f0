// Stand-in for the interactive annotation editing of the ImageGear imaging toolkit
// (ImageGear.ART.Forms, ImageGear.Windows.Forms; paid, not served by NuGet). The server only
// registers its mark controllers; no page is viewed or edited, so the controllers' base members are
// plain defaults. Written from its callers (GalraNo.Engine.ImageProcessor and its ImagingControl
// marks): only the members they call.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ImageGear.Core;
using ImageGear.Windows.Forms;

namespace ImageGear.ART.Forms
{
    /// <summary>Edits one mark type in a page view; registered per mark UserType.</summary>
    public class ImGearARTFormsMarkController
    {
        private static readonly Dictionary<string, ImGearARTFormsMarkController> controllers = new Dictionary<string, ImGearARTFormsMarkController>();

        /// <summary>The controller registered for the user type, or null.</summary>
        public static ImGearARTFormsMarkController GetCustomController(string userType)
        {
            lock (controllers)
            {
                ImGearARTFormsMarkController controller;
                return controllers.TryGetValue(userType, out controller) ? controller : null;
            }
        }

        public static void RegisterCustomController(string userType, ImGearARTFormsMarkController controller)
        {
            lock (controllers) controllers[userType] = controller;
        }

        /// <summary>The toolbar button that creates the mark type; none by default.</summary>
        public virtual ImGearARTFormsToolbarButtonInfo ToolbarInfo
        {
            get { return null; }
        }

        /// <summary>Called while a mark is dragged to a new size; leaves the mark as it is by default.</summary>
        public virtual void Resize(ImGearARTMark mark, ImGearPoint point, ImGearARTFormsMarkControllerData markControllerData)
        {
        }

        /// <summary>Whether the points drawn make a mark; any point does by default.</summary>
        public virtual bool CanCreateMark(IEnumerable<ImGearPoint> points, ImGearARTFormsCreateMarkData createData)
        {
            return points.Any();
        }

        /// <summary>The mark's properties dialog; none by default.</summary>
        public virtual Form GetPropertiesWindow(ImGearARTMark mark, ImGearPageView view)
        {
            return null;
        }
    }

    /// <summary>Controller for marks edited as a rectangle.</summary>
    public class ImGearARTFormsRectangleController : ImGearARTFormsMarkController
    {
    }

    public class ImGearARTFormsToolbarButtonInfo
    {
        public Image Image { get; set; }
        public string Tooltip { get; set; }
        public string UserType { get; set; }
    }

    /// <summary>State of a mark being edited, handed to the controller.</summary>
    public class ImGearARTFormsMarkControllerData
    {
    }

    /// <summary>State of a mark being created, handed to the controller.</summary>
    public class ImGearARTFormsCreateMarkData
    {
    }
}

namespace ImageGear.Windows.Forms
{
    /// <summary>The control a page is viewed in.</summary>
    public class ImGearPageView : Control
    {
    }
}
