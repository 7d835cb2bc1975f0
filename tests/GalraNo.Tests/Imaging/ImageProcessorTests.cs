/*
 * Stores a signature-stamp preference for an image id, then passes a 320×240 all-blue PNG through
 * ImageProcessor.ApplyEHRAnnotation as page 1 with TIFF output. It checks that the written file is
 * a TIFF of the same size, stays blue away from the stamp, and has red pixels inside the stamp
 * area and none below it. The output file is deleted in a finally block, so it is removed even
 * when an assert fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GalraNo.Contract.ImageProcessor;
using GalraNo.Engine.ImageProcessor;
using GalraNo.Tests.Data;
using Xunit;

namespace GalraNo.Tests.Imaging
{
    /// <summary>The page image the mobile app fetches for an EHR image, made by ImageProcessor.</summary>
    [Collection("Database")]
    public class ImageProcessorTests
    {
        [Fact]
        public void ImagePageComesBackAsTiffWithTheProviderSignatureBurntIn()
        {
            ImageProcessor.InitFormats();
            using (var db = new TestDatabase())
            {
                var imageId = Guid.NewGuid();
                // Stamp at (10, 20), 200 wide; its height of 40 is raised to 65.
                db.Execute("INSERT INTO imaging_preferences (item_id, preference_type, preference, create_timestamp) VALUES (@id, 1000, @preference, @at)",
                    "@id", imageId.ToString(), "@preference", "10;20;200;40;0;Dr Ann Lee", "@at", DateTime.Now);
                var source = new MemoryStream();
                using (var bitmap = new Bitmap(320, 240))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                        g.Clear(Color.Blue);
                    bitmap.Save(source, ImageFormat.Png);
                }
                // Rewinds the stream after Save so that the processor reads the PNG from its first
                // byte.
                source.Position = 0;

                ConversionOutput output = new ImageProcessor().ApplyEHRAnnotation(new EHRDocumentPageConversionInfo
                {
                    EntityID = imageId, InputFileStream = source, PageNumber = 1,
                    InputFileFormat = FileFormat.Png, OutputFileFormat = FileFormat.Tiff
                });

                try
                {
                    Assert.Equal(1, output.TotalPages);
                    using (var page = new Bitmap(output.OutputFilePath))
                    {
                        Assert.Equal(ImageFormat.Tiff.Guid, page.RawFormat.Guid);
                        Assert.Equal(new Size(320, 240), page.Size);
                        // (300, 200) lies outside the stamp area, which spans x 10–210 and y
                        // 20–85, so it keeps the source blue.
                        Assert.Equal(Color.Blue.ToArgb(), page.GetPixel(300, 200).ToArgb());
                        // The area uses the raised height of 65. More than 50 red pixels show that
                        // the stamp was drawn into it.
                        Assert.True(RedPixels(page, new Rectangle(10, 20, 200, 65)) > 50);
                        // Starts at y 85, where the raised stamp ends, and runs to the bottom edge
                        // (85 + 155 = 240). No red may appear there.
                        Assert.Equal(0, RedPixels(page, new Rectangle(0, 85, 320, 155)));
                    }
                }
                finally
                {
                    File.Delete(output.OutputFilePath);
                }
            }
        }

        /// <summary>
        /// Counts the pixels in the area whose red channel is above 128 and whose blue channel is
        /// below 128. Pure blue (0, 0, 255) never counts.
        /// </summary>
        private static int RedPixels(Bitmap page, Rectangle area)
        {
            int count = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                {
                    Color c = page.GetPixel(x, y);
                    if (c.R > 128 && c.B < 128) count++;
                }
            return count;
        }
    }
}
