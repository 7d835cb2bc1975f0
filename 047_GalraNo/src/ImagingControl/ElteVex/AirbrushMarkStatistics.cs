/*
 * Statistics for AirbrushMark, created lazily by its Statistics property; it adds nothing to the
 * base class.
 */
using ImageGear.ART;
using ImageGear.Core;

namespace GalraNo.ImagingControl.ElteVex
{
    public class AirbrushMarkStatistics : ImGearARTMarkStatistics
        {
            /// <summary>
            /// Internal, so only code in this assembly can construct it.
            /// </summary>
            internal AirbrushMarkStatistics(AirbrushMark mark) : base(mark)
            {
            }
        }
}
