/*
 * Loads a 24- or 32-bit-per-pixel image from a file named by a string argument and returns its
 * green channel as a matrix with one row per pixel row. The file name is evaluated from the
 * worksheet, stripped of quotes and, when bare, resolved next to the worksheet. The bitmap's bytes
 * are copied out in one block and then read with a fixed offset per pixel.
 */
using System;
using System.IO;
using System.Collections.Generic;

using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MathcadFileAccess.Functions
{
    public class READ_GREEN : IFunction
    {
        private Term info;
        public Term Info { get { return info; } }
        private KeyValueList<string, string> description = new KeyValueList<string, string>()
        {
            {"ENG", "Returns a matrix representing the RGB green component of the image in file."},
            {"RUS", "Создаёт массив, соответствующий зелёному RGB компоненту изображения из файла."},
            {"UKR", "Создаёт массив, соответствующий зелёному RGB компоненту изображения из файла."},
            {"BEL", "Создаёт массив, соответствующий зелёному RGB компоненту изображения из файла."}
        };

        /// <summary>
        /// childCount is passed straight into the function term as its argument count.
        /// </summary>
        public READ_GREEN(int childCount)
        {
            info = new Term("READ_GREEN", TermType.Function, childCount);
        }
        /// <summary>
        /// Starts from the English text, so any unlisted language falls back to it; a listed key
        /// equal to lang replaces it.
        /// </summary>
        public SMath.Manager.TermInfo GetTermInfo(string lang)
        {
            string descr = description.Find(x => x.Key.Equals("ENG")).Value;
            foreach (KeyValuePair<string, string> pair in description)
            {
                if (pair.Key.Equals(lang))
                    descr = pair.Value;
            }
            return new SMath.Manager.TermInfo(
                    info.Text,
                    info.Type,
                    descr,
                    0, true,
                    new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.String) });
        }

        public static int[] Arguments = { 1 };

        public bool ExpressionEvaluation(Term root, Term[][] args, ref SMath.Math.Store context, ref Term[] result)
        {
            try
            {
                Term[] file = Decision.Preprocessing(args[0], ref context);

                if (!(Expression.Calculate(file, context).obj is TDouble))
                    throw new Exception("File name expected.");

                TDouble filename = (TDouble)Expression.Calculate(file, context).obj;

                if (!filename.isText)
                    throw new Exception("File name expected.");

                // Text values keep their quotes, so a name typed as "img.png" arrives with quote
                // characters that would otherwise become part of the path.
                string physical_path = filename.Text.Replace("\"", "");

                // A bare name such as img.png has no directory part and is joined to the
                // worksheet's folder. A name like sub/img.png is left as given, as is any name
                // when the worksheet has no file name yet.
                if (string.IsNullOrEmpty(Path.GetDirectoryName(physical_path)) && !string.IsNullOrEmpty(context.FileName))
                {
                    string currentDirectory = Path.GetDirectoryName(context.FileName);
                    physical_path = Path.Combine(currentDirectory, physical_path);
                }

                // A missing file throws with the resolved path, which shows where the name was
                // looked for.
                if (File.Exists(physical_path))
                {
                    using Bitmap image = (Bitmap)Bitmap.FromFile(physical_path);

                    // Only these two formats are read because both store a pixel as blue, green,
                    // red and, for 32 bpp, one more byte; the green offset below depends on that
                    // order.
                    if (image.PixelFormat != PixelFormat.Format24bppRgb && image.PixelFormat != PixelFormat.Format32bppRgb)
                    {
                        throw new Exception("Wrong image format. Must be 24bpp or 32 bpp.");
                    }
                    // Lock the bitmap's bits.
                    Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
                    BitmapData bmpData = image.LockBits(rect, ImageLockMode.ReadOnly, image.PixelFormat);
                    // Get the address of the first line.
                    IntPtr ptr = bmpData.Scan0;
                    // Declare an array to hold the bytes of the bitmap.
                    int bytes = (bmpData.Stride * image.Height);
                    byte[] rgbValues = new byte[bytes];
                    // Copy the RGB values into the array.
                    Marshal.Copy(ptr, rgbValues, 0, bytes);
                    // Pixels are copied into the managed array first, so the bitmap can be
                    // unlocked before the loop reads them.
                    image.UnlockBits(bmpData);

                    // 3 bytes for 24 bpp, 4 for 32 bpp.
                    int bytesPerPixel = Image.GetPixelFormatSize(bmpData.PixelFormat) / 8;

                    int rows = image.Height;
                    int columns = image.Width;

                    TMatrix matrix = new TMatrix(new TNumber[rows, columns]);
                    for (int row = 0; row < rows; ++row)
                    {
                        // Rows are located by Stride, not by width times pixel size, because GDI+
                        // pads each row to a multiple of four bytes. A 24 bpp image 3 pixels wide
                        // has 9 data bytes per row but a stride of 12.
                        int currentLine = bmpData.Stride * row;
                        for (int column = 0; column < columns; ++column)
                        {
                            // The +1 skips the blue byte; for row 1, column 2 of that image, pos
                            // is 12 + 2*3 + 1 = 19.
                            int pos = currentLine + column * bytesPerPixel + 1;
                            // Each entry is one raw byte, so values run from 0 to 255.
                            matrix[row, column] = rgbValues[pos];
                        }
                    }
                    result = matrix.ToTerms();
                }
                else
                {
                    throw new Exception(string.Concat("File not found: ", physical_path));
                }
            }
            catch
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// Returns true without assigning result; the work happens in ExpressionEvaluation.
        /// </summary>
        public bool NumericEvaluation(SMath.Manager.Term value, TNumber[] args, ref TNumber result)
        {
            return true;
        }
    }
}
