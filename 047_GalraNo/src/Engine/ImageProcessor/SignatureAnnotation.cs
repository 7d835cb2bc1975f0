namespace GalraNo.Engine.ImageProcessor
{
    using System;
    using System.Drawing;
    using System.IO;
    using GalraNo.Contract.ElectronicContentLib;
    using GalraNo.Contract.ImageProcessor;
    using ImageGear.ART;
    using ImageGear.Core;

    /// <summary>
    /// The signature annotation service the signature helper program serves at
    /// http://localhost:&lt;SAPort&gt;/SignatureAnnotation (SignatureAnnotationHelper calls it): the
    /// signature text is placed in the lower left corner of the page image, sized for the user's
    /// annotation font.
    /// </summary>
    public class SignatureAnnotation : ISignatureAnnotation
    {
        private const int Margin = 10;

        /// <summary>The provider signature preference "left;top;width;height;page;text" that ApplyEHRAnnotation burns in.</summary>
        public string GetEmrSignaturePreferenceString(string filePath, AnnotationPreferences annotationPreferences, string text)
        {
            Rectangle place = Place(filePath, annotationPreferences, text);
            return string.Join(";", place.Left, place.Top, place.Width, place.Height, 0, text.Replace(";", ","));
        }

        /// <summary>An annotation page holding the signature as a red text stamp, as ApplyICSAnnotation loads it.</summary>
        public byte[] GetIcsImageSignatureAnnotationsBlob(string filePath, AnnotationPreferences annotationPreferences, string text)
        {
            Rectangle place = Place(filePath, annotationPreferences, text);
            var page = new ImGearARTPage();
            page.AddMark(new ImGearARTTextStamp(new ImGearRectangle(place.Left, place.Top, place.Width, place.Height), text, new ImGearRGBQuad(255, 0, 0)),
                ImGearARTCoordinatesType.ImGearARTCoordinatesTypeFlippedImageRelative, "Signature");
            using (var stream = new MemoryStream())
            {
                ImGearART.SavePage(page, stream);
                return stream.ToArray();
            }
        }

        /// <summary>The text's box at the page's lower left, in image pixels; at least 65 high, as stamps are drawn.</summary>
        private static Rectangle Place(string filePath, AnnotationPreferences preferences, string text)
        {
            string fontName = preferences == null || string.IsNullOrEmpty(preferences.AnnotationFont) ? FontFamily.GenericSansSerif.Name : preferences.AnnotationFont;
            int fontSize = preferences == null || preferences.AnnotationFontSize <= 0 ? 10 : preferences.AnnotationFontSize;
            using (Image image = Image.FromFile(filePath))
            using (var font = new Font(fontName, fontSize))
            using (var scratch = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(scratch))
            {
                int room = Math.Max(1, image.Width - 2 * Margin);
                Size size = Size.Ceiling(g.MeasureString(text, font, room));
                int height = Math.Max(size.Height, 65);
                return new Rectangle(Margin, Math.Max(0, image.Height - height - Margin), Math.Min(size.Width, room), height);
            }
        }
    }
}
