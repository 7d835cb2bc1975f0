using System.Windows.Forms;
using ImageGear.ART;
using ImageGear.Windows.Forms;

namespace GalraNo.ImagingControl.ElteVex
{
    /// <summary>
    /// Shows an airbrush mark's properties for editing in a property grid.
    /// </summary>
    internal class AirbrushMarkPropertyWindow : Form
    {
        public AirbrushMarkPropertyWindow(ImGearARTMark mark, ImGearPageView view)
        {
            Text = "Airbrush";
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = mark });
        }
    }
}
