using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ImageGear.ART;
using ImageGear.Core;

namespace GalraNo.ImagingControl.ElteVex
{
    /// <summary>
    /// Custom ART mark that carries a painted bitmap and its page bounds, and stores both as string
    /// user data so the mark can be saved and reloaded.
    /// </summary>
    internal class AirbrushMark : ImGearARTCustomMark
    {
        private ImGearARTMarkStatistics m_Statistics;
        public Bitmap Bitmap { get; private set; }

        private byte[] BitmapData { get; set; }
        /// <summary>
        /// The stream is kept open for the bitmap's lifetime, because GDI+ needs the stream a
        /// Bitmap was created from to stay readable while the image is in use.
        /// </summary>
        private MemoryStream BitmapStream { get; set; }

        /// <summary>
        /// The statistics object is created on first access and then reused.
        /// </summary>
        public override ImGearARTMarkStatistics Statistics => this.m_Statistics ??
                                                              (this.m_Statistics = new AirbrushMarkStatistics(this));

        // A unique string which identifies this mark type. 
        // Usually will have the form "CompanyName.MarkName" to ensure uniqueness. 
        // This is to make it easier when saving and loading mark data.
        public override string UserType => "AirbrushMark";

        private ImGearRectangle InternalBounds { get; set; }

        public override ImGearRectangle Bounds => this.InternalBounds;

        public override ImGearARTSelectionType SelectionType => ImGearARTSelectionType.Border;

        public override System.Collections.ObjectModel.ReadOnlyCollection<ImGearPoint> SelectionPoints
        {
            get
            {
                List<ImGearPoint> list = ImageGearHelper.RectangularMarkBorderPoints(this);

                return new System.Collections.ObjectModel.ReadOnlyCollection<ImGearPoint>(list);
            }
        }

        public AirbrushMark(IDictionary<string, string> userDataAttributes) : base(userDataAttributes)
        {
            // The user data attributes passed to the mark constructor will contain all the mark-specific data.
            // Here you should add code to load your data from the dictionary.
            this.LoadUserData();
        }

        /// <summary>
        /// The byte array is copied so that changes the caller makes to its own buffer later cannot
        /// affect the stream behind Bitmap.
        /// </summary>
        public AirbrushMark(ImGearRectangle bounds, byte[] bitmapData) : base(null)
        {
            this.InternalBounds = bounds;
            this.BitmapData = new byte[bitmapData.Length];
            System.Buffer.BlockCopy(bitmapData, 0, this.BitmapData, 0, bitmapData.Length);
            this.BitmapStream = new MemoryStream(this.BitmapData);
            this.Bitmap = new Bitmap(this.BitmapStream);
        }
        /// <summary>
        /// The bitmap is kept by reference, not copied, so the caller must not dispose it while the
        /// mark is still in use.
        /// </summary>
        public AirbrushMark(ImGearRectangle bounds, Bitmap bitmap) : base(null)
        {
            this.InternalBounds = bounds;
            this.Bitmap = bitmap;
        }

        /// <summary>
        /// Move the mark to a different position on the page.
        /// offsetX and offsetY are cumulative. 
        /// </summary>
        /// <param name="offsetX">X-axis offset to move the mark</param>
        /// <param name="offsetY">Y-axis offset to move the mark</param>
        public override void Move(int offsetX, int offsetY)
        {
            // NOTE: 
            // We are not using Bounds.Offset here because of a bug with ImGearRect.
            // ImGearRect.Offset will not update the int data members after offsetting.
            this.InternalBounds = new ImGearRectangle(
                InternalBounds.Left + offsetX,
                InternalBounds.Top + offsetY,
                InternalBounds.Width,
                InternalBounds.Height);
        }
        /// <summary>
        /// The image is saved under NG_PNG as base64 text, and the bounds are saved as four integer
        /// strings; LoadUserData reads back exactly these keys.
        /// </summary>
        protected override void SavePropertiesToUserData()
        {
            System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(Bitmap));
            byte[] targetBytes = (byte[])converter.ConvertTo(this.Bitmap, typeof(byte[]));
            string encodedString = System.Convert.ToBase64String(targetBytes);
            this.UserDataAttributes["NG_PNG"] = encodedString;
            this.UserDataAttributes["BOUNDS_LEFT"] = this.InternalBounds.Left.ToString();
            this.UserDataAttributes["BOUNDS_TOP"] = this.InternalBounds.Top.ToString();
            this.UserDataAttributes["BOUNDS_WIDTH"] = this.InternalBounds.Width.ToString();
            this.UserDataAttributes["BOUNDS_HEIGHT"] = this.InternalBounds.Height.ToString();

        }

        /// <summary>
        /// Helper to load mark-specific user data from the UserDataAttribute dictionary.
        /// </summary>
        private void LoadUserData()
        {
            // A mark built with no user data is left with a null Bitmap and empty bounds.
            if (this.UserDataAttributes == null)
            {
                return;
            }

            if (this.UserDataAttributes.Count < 1)
            {
                return;
            }

            // All five keys are required; a missing key throws KeyNotFoundException and a
            // non-numeric bound throws FormatException.
            var encodedString = this.UserDataAttributes["NG_PNG"];
            this.BitmapData = System.Convert.FromBase64String(encodedString);
            this.BitmapStream = new MemoryStream(this.BitmapData);
            this.Bitmap = new Bitmap(this.BitmapStream);

            // Bounds are parsed with the current culture, the same culture ToString used when they
            // were saved.
            int left = int.Parse(this.UserDataAttributes["BOUNDS_LEFT"]),
                 top = int.Parse(this.UserDataAttributes["BOUNDS_TOP"]),
                width = int.Parse(this.UserDataAttributes["BOUNDS_WIDTH"]),
               height = int.Parse(this.UserDataAttributes["BOUNDS_HEIGHT"]);

            this.InternalBounds = new ImGearRectangle(left, top, width, height);
        }

        /// <summary>
        /// The bounds are replaced without scaling the bitmap, so the drawn image stretches to fit
        /// the new rectangle.
        /// </summary>
        public void UpdateBoundary(ImGearRectangle bounds)
        {
            this.InternalBounds = bounds;
        }
    }
}
