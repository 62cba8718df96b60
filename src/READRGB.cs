/*
 * Loads an image file named by a text argument and returns its colour channels as one matrix of
 * byte values laid side by side. The argument is preprocessed and evaluated in the worksheet
 * context, its quotes are stripped, and a bare file name is resolved. Only 24- or 32-bit RGB
 * bitmaps are accepted. The pixel bytes are copied out of a locked bitmap, then split into red,
 * green and blue column blocks. All work happens in the symbolic evaluation path, and failures
 * surface as exceptions with a short message.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace MathcadFileAccess.Functions
{
    public class READRGB : IFunction
    {
        private Term info;
        public Term Info
        {
            get
            {
                return this.info;
            }
        }
        private KeyValueList<string, string> description = new KeyValueList<string, string>()
        {
            { "ENG", "Creates an array containing a red-green-blue packed matrix representation of the image file." },
            { "RUS", "Создаёт массив, составленный из трёх цветовых слоёв изображения из файла." },
            { "UKR", "Создаёт массив, составленный из трёх цветовых слоёв изображения из файла." },
            { "BEL", "Создаёт массив, составленный из трёх цветовых слоёв изображения из файла." },
        };
        public READRGB(int childCount)
        {
            this.info = new Term(
                "READRGB",
                TermType.Function,
                childCount);
        }

        public TermInfo GetTermInfo(string lang) {
            var desc = description.Find(x => x.Key.Equals("ENG")).Value;
            foreach (var item in description)
                if (item.Key.Equals(lang))
                    desc = item.Value;
            return new TermInfo(this.info.Text, this.info.Type, desc, 0, true, new ArgumentInfo[]{
            new ArgumentInfo(ArgumentSections.String)});
        }

        public static int[] Arguments = { 1 };
        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            try
            {
                // The argument must evaluate to a TDouble carrying text; a number or any other
                // result type ends in the "File name expected." exception.
                var path = Decision.Preprocessing(args[0], ref context);
                if (Expression.Calculate(path, context).obj is TDouble)
                {
                    var expression = Expression.Calculate(path, context).obj as TDouble;
                    if (expression.isText)
                    {
                        // All quote characters are removed, so a text value "img.bmp" becomes
                        // img.bmp.
                        var path1 = expression.Text.Replace("\"", "");
                        // A bare filename is resolved against the folder of the current
                        // worksheet file before the existence check.
                        if (String.IsNullOrEmpty(Path.GetDirectoryName(path1)) && !String.IsNullOrEmpty(context.FileName))
                            path1 = Path.Combine(Path.GetDirectoryName(context.FileName), path1);
                        if (File.Exists(path1))
                        {
                            using var bitmap = (Bitmap)Image.FromFile(path1);

                            // Other formats, such as 8-bit indexed or 32-bit with alpha, are
                            // rejected before any pixel access, since the loop reads three colour
                            // bytes per pixel.
                            if (bitmap.PixelFormat != PixelFormat.Format24bppRgb &&
                                bitmap.PixelFormat != PixelFormat.Format32bppRgb)
                            {
                                throw new Exception("Wrong image format. Must be 24bpp or 32 bpp.");
                            }

                            BitmapData bmData = bitmap.LockBits(
                                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                ImageLockMode.ReadOnly,
                                bitmap.PixelFormat);

                            IntPtr scan0 = bmData.Scan0;
                            // Stride is the padded byte length of one row, so the buffer covers
                            // every row including padding; at 24 bpp a width of 5 gives 15 data
                            // bytes but a stride of 16.
                            int bytes = bmData.Stride * bitmap.Height;
                            byte[] pixels = new byte[bytes];

                            // The bytes are copied into a managed array so the bits can be
                            // unlocked before the loop; bmData's Stride and PixelFormat are still
                            // read afterwards.
                            Marshal.Copy(scan0, pixels, 0, bytes);
                            bitmap.UnlockBits(bmData);

                            // This is 3 for 24 bpp and 4 for 32 bpp, and the fourth byte of a
                            // 32-bit pixel is skipped.
                            int PixelSize = Image.GetPixelFormatSize(bmData.PixelFormat) / 8;

                            int Ymax = bitmap.Height;
                            int Xmax = bitmap.Width;
                            // The matrix has Ymax rows and three blocks of Xmax columns: red, then
                            // green, then blue.
                            var output = new TMatrix(new TNumber[Ymax, 3 * Xmax]);


                            for (int Y = 0; Y < Ymax; Y++)
                            {
                                int CurrentLine = bmData.Stride * Y;

                                for (int X = 0; X < Xmax; X++)
                                {
                                    int Xcoordinates = CurrentLine + X * PixelSize;

                                    // Memory order is blue, green, red, so with width 4 the pixel
                                    // at X = 1 writes blue to column 9, green to column 5 and red
                                    // to column 1.
                                    output[Y, 2 * Xmax + X] = (double)pixels[Xcoordinates++];
                                    output[Y, Xmax + X] = (double)pixels[Xcoordinates++];
                                    output[Y, X] = (double)pixels[Xcoordinates];
                                }
                            }



                            result = output.ToTerms();
                        }
                        else
                            throw new Exception("File not found: " + path1);
                    }
                    else
                        throw new Exception("File name expected.");
                }
                else
                    throw new Exception("File name expected.");
            }
            catch
            {
                throw;
            }

            return true;
        }

        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            return true;
        }
    }
}
