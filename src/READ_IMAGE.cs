/*
 * Loads an image file named by a text argument and returns a matrix of grey levels, one entry per
 * pixel, with as many rows as the image is high. The argument is preprocessed and evaluated in the
 * worksheet context, and its quotes are stripped. A bare file name is resolved before the
 * existence check. Only 24- and 32-bit RGB bitmaps are accepted; their bytes are copied from a
 * locked bitmap, and the three colour bytes of each pixel are averaged. Errors are raised as
 * exceptions carrying a short message.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace MathcadFileAccess.Functions
{
    public class READ_IMAGE : IFunction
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
            { "ENG", "Creates an array containing a grayscale representation of the image file." },
            { "RUS", "Создаёт массив, содержащий серое представление изображения из файла." },
            { "UKR", "Создаёт массив, содержащий серое представление изображения из файла." },
            { "BEL", "Создаёт массив, содержащий серое представление изображения из файла." },
        };
        public READ_IMAGE(int childCount)
        {
            this.info = new Term(
                "READ_IMAGE",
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
                var path = Decision.Preprocessing(args[0], ref context);
                // Anything other than a text TDouble, such as a plain number, leads to "File name
                // expected."
                if (Expression.Calculate(path, context).obj is TDouble)
                {
                    var expression = Expression.Calculate(path, context).obj as TDouble;
                    if (expression.isText)
                    {
                        // Every quote character is stripped, so a text value "photo.bmp" yields
                        // photo.bmp before path resolution.
                        var path1 = expression.Text.Replace("\"", "");
                        // A bare filename is resolved against the folder of the current
                        // worksheet file before the existence check.
                        if (String.IsNullOrEmpty(Path.GetDirectoryName(path1)) && !String.IsNullOrEmpty(context.FileName))
                            path1 = Path.Combine(Path.GetDirectoryName(context.FileName), path1);
                        if (File.Exists(path1))
                        {
                            // The using declaration disposes the bitmap and releases the file when
                            // the method leaves this block, whether it returns normally or throws.
                            using var bitmap = (Bitmap)Image.FromFile(path1);

                            // Indexed, 16-bit and alpha formats are refused here because the loop
                            // reads three colour bytes at PixelSize steps.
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
                            // Rows are addressed through Stride, which can exceed Width *
                            // PixelSize because each row is padded; a 24 bpp image 5 pixels wide
                            // has 15 data bytes in a 16-byte row.
                            int bytes = bmData.Stride * bitmap.Height;
                            byte[] pixels = new byte[bytes];

                            // Copying to a managed array lets the lock be released before the
                            // per-pixel loop.
                            Marshal.Copy(scan0, pixels, 0, bytes);
                            bitmap.UnlockBits(bmData);

                            // Bytes per pixel are 3 for 24 bpp and 4 for 32 bpp, whose fourth byte
                            // is never read.
                            int PixelSize = Image.GetPixelFormatSize(bmData.PixelFormat) / 8;

                            int Ymax = bitmap.Height;
                            int Xmax = bitmap.Width;
                            var output = new TMatrix(new TNumber[Ymax, Xmax]);


                            for (int Y = 0; Y < Ymax; Y++)
                            {
                                int CurrentLine = bmData.Stride * Y;

                                for (int X = 0; X < Xmax; X++)
                                {
                                    int Xcoordinates = CurrentLine + X * PixelSize;

                                    // In these formats the bytes in memory are blue, green, red.
                                    double B = pixels[Xcoordinates++];
                                    double G = pixels[Xcoordinates++];
                                    double R = pixels[Xcoordinates++];

                                    // This is the plain mean of the three channels, rounded: R =
                                    // 10, G = 20, B = 31 gives 61 / 3 = 20.33, stored as 20, and
                                    // results stay within 0 to 255.
                                    output[Y, X] = (byte)Math.Round((R + G + B) / 3);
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
