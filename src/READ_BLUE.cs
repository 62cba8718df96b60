/*
 * Returns the blue channel of an image file as a height-by-width matrix of byte values from 0 to
 * 255. The quoted name is stripped and resolved, and the bitmap is loaded and checked for a 24 or
 * 32 bit RGB format. All pixel bytes are copied out in one block while the bitmap is locked, and
 * each row is then walked using the stride.
 */
using System;
using System.IO;
using SMath.Manager;
using SMath.Math.Numeric;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace MathcadFileAccess.Functions
{
	public class READ_BLUE : IFunction
	{
		private Term info;
		public static int[] Arguments = { 1 };
		
		public SMath.Manager.Term Info {
			get { return info; }
		}
		
		private KeyValueList<string, string> description = new KeyValueList<string, string> {
			{ "ENG", "Returns a matrix representing the RGB blue component of the image in file." },
			{ "RUS", "Создаёт массив, соответствующий синему RGB компоненту изображения из файла." },
			{ "UKR", "Создаёт массив, соответствующий синему RGB компоненту изображения из файла." },
			{ "BEL", "Создаёт массив, соответствующий синему RGB компоненту изображения из файла." }
		};
		
		public READ_BLUE(int childCount)
		{
			info = new Term("READ_BLUE", TermType.Function, childCount);
		}
		
		public SMath.Manager.TermInfo GetTermInfo(string lang)
		{
			string descriptionInCurrentLanguage = description.Find(x => x.Key.Equals("ENG")).Value;
			
			foreach (var item in description) {
				if (item.Key.Equals(lang)) {
					descriptionInCurrentLanguage = item.Value;
				}
			}
			
			return new SMath.Manager.TermInfo(info.Text,
			                                  info.Type,
			                                  descriptionInCurrentLanguage,
			                                  FunctionSections.math,
			                                  true, new ArgumentInfo[] {
			                                  	new ArgumentInfo(ArgumentSections.Required | ArgumentSections.Scalar)
			                                  });
		}
		
		public bool ExpressionEvaluation(Term root, Term[][] args, ref SMath.Math.Store context, ref Term[] result)
		{
			try {
				
				Term[] fileNameTerm = SMath.Math.Decision.Preprocessing(args[0], ref context);
				// as yields null for a value that is not a TDouble, so that case reports "File
				// name expected." instead of an invalid-cast error.
				var filename = SMath.Math.Numeric.Expression.Calculate(fileNameTerm, context).obj as TDouble;
				
				if (filename == null || !filename.isText) {
					throw new Exception("File name expected.");
				} else {
					var path = filename.Text.Replace("\"", "");
					
					// A bare file name is resolved against the folder of a saved worksheet,
					// not the process working directory, before the existence check.
					if (string.IsNullOrEmpty(Path.GetDirectoryName(path)) && !string.IsNullOrEmpty(context.FileName)) {
						path = Path.Combine(Path.GetDirectoryName(context.FileName), path);
					}
					
					if (File.Exists(path)) {
						
						// Disposing the bitmap at method exit also releases the file, which
						// Image.FromFile keeps open while the image is alive.
						using var img = (Bitmap)Image.FromFile(path);
						
						// Both formats store each pixel in memory as blue, green, red, plus one
						// extra byte for 32 bpp, so the first byte of a pixel is blue.
						if (img.PixelFormat != PixelFormat.Format24bppRgb && img.PixelFormat != PixelFormat.Format32bppRgb) {
							throw new Exception("Wrong image format. Must be 24bpp or 32 bpp.");
						}
						
						// Locking in the image's own format avoids any conversion and keeps the
						// byte layout checked above.
						BitmapData imgData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, img.PixelFormat);
						
						IntPtr ptr = imgData.Scan0;
						// Stride includes the padding of each row to a multiple of 4 bytes, so the
						// copy covers whole padded rows.
						int bytes = imgData.Stride * img.Height;
						byte[] rgbValues = new byte[bytes];
						
						Marshal.Copy(ptr, rgbValues, 0, bytes);
						img.UnlockBits(imgData);
						
						// Bytes per pixel are 3 for 24 bpp and 4 for 32 bpp; imgData can still be
						// read after UnlockBits because only its fields are used.
						int xStep = Image.GetPixelFormatSize(imgData.PixelFormat) / 8;
						
						int height = img.Height;
						int width = img.Width;
						
						var matrix = new TMatrix(new TNumber[height, width]);
						
						for (int i = 0; i < height; i++) {
							int offset = imgData.Stride * i;
							for (int j = 0; j < width; j++) {
								// e.g. a 24 bpp image 5 pixels wide has stride 16, so pixel row 2,
								// column 3 starts at 2 * 16 + 3 * 3 = 41.
								int offsetB = offset + (j * xStep);
								matrix[i, j] = rgbValues[offsetB];
							}
						}
						
						result = matrix.ToTerms();
						
					} else {
						throw new Exception($"File not found: {path}");
					}
				}
				
			} catch {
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
