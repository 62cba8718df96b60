/*
 * Checks the image readers on a 2 by 3 bitmap written beside the worksheet with System.Drawing.
 * READRGB puts the red, green and blue planes side by side in one 2 by 9 matrix. The single-plane
 * readers and the grey reader give 2 by 3 matrices. An image with alpha and a missing file raise
 * errors in all four.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace MathcadFileAccess.Tests
{
    public class ImageTests : WorksheetTest
    {
        /// <summary>
        /// Pixels are indexed [row, column], so the width comes from dimension 1 and the height
        /// from dimension 0.
        /// </summary>
        private void Save(string name, PixelFormat format, ImageFormat fileFormat, Color[,] pixels)
        {
            using (var bitmap = new Bitmap(pixels.GetLength(1), pixels.GetLength(0), format))
            {
                for (int y = 0; y < pixels.GetLength(0); y++)
                    for (int x = 0; x < pixels.GetLength(1); x++)
                        bitmap.SetPixel(x, y, pixels[y, x]);
                bitmap.Save(Path.Combine(folder, name), fileFormat);
            }
        }

        [Fact]
        public void The_readers_give_the_planes_of_a_24bpp_image_named_beside_the_worksheet()
        {
            Save("image.bmp", PixelFormat.Format24bppRgb, ImageFormat.Bmp, new[,] {
                { Color.FromArgb(200, 10, 20), Color.FromArgb(30, 60, 240), Color.FromArgb(90, 0, 1) },
                { Color.FromArgb(5, 250, 9), Color.FromArgb(101, 102, 200), Color.FromArgb(255, 255, 254) } });

            // Each row holds that image row's red values, then its green, then its blue; the first
            // row is 200,30,90 | 10,60,0 | 20,240,1.
            Assert.Equal("mat(200,30,90,10,60,0,20,240,1,5,101,255,250,102,255,9,200,254,2,9)", Host.Call(Sheet, "READRGB", "\"image.bmp\""));
            Assert.Equal("mat(10,60,0,250,102,255,2,3)", Host.Call(Sheet, "READ_GREEN", "\"image.bmp\""));
            Assert.Equal("mat(20,240,1,9,200,254,2,3)", Host.Call(Sheet, "READ_BLUE", "\"image.bmp\""));
            // Grey is the mean of the three channels rounded to nearest: (200+10+20)/3 = 76.67
            // gives 77, and (90+0+1)/3 = 30.33 gives 30.
            Assert.Equal("mat(77,110,30,88,134,255,2,3)", Host.Call(Sheet, "READ_IMAGE", "\"image.bmp\""));
        }

        [Fact]
        public void An_image_with_alpha_or_a_missing_file_is_an_error()
        {
            Save("alpha.png", PixelFormat.Format32bppArgb, ImageFormat.Png, new[,] { { Color.FromArgb(128, 1, 2, 3) } });
            foreach (string name in new[] { "READRGB", "READ_GREEN", "READ_BLUE", "READ_IMAGE" })
            {
                // The alpha image is refused with this message by each of the four readers.
                Assert.Equal("Wrong image format. Must be 24bpp or 32 bpp.",
                    Assert.ThrowsAny<Exception>(() => Host.Call(Sheet, name, "\"alpha.png\"")).Message);
                // The missing-file message carries the full path in the worksheet's folder.
                Assert.Equal("File not found: " + Path.Combine(folder, "missing.bmp"),
                    Assert.ThrowsAny<Exception>(() => Host.Call(Sheet, name, "\"missing.bmp\"")).Message);
            }
        }
    }
}
