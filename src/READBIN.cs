/*
 * Reads a binary file as a matrix of numbers for a six-argument worksheet function taking file,
 * type, endian, cols, skip and maxrows. ExpressionEvaluation evaluates every argument, strips
 * quotes from the file name and resolves a bare name against the worksheet folder, maps the type
 * text to an element width, skips a byte offset and then fills the matrix row by row from an
 * EndianAwareBinaryReader. The element count, the column count and the optional row cap fix the
 * matrix shape before any element is read.
 */
using System;
using System.IO;
using SMath.Manager;
using SMath.Math.Numeric;

namespace MathcadFileAccess.Functions
{
	public class READBIN : IFunction
	{
		private Term info;
		public static int[] Arguments = { 6 };
		
		/// <summary>
		/// Element kinds that the type text maps to; ftnone is only the value before matching and
		/// has no size case.
		/// </summary>
		private enum FileType : int
		{
			ftnone,
			ftbyte,
			ftdouble,
			ftfloat,
			ftint16,
			ftint32,
			ftuint16,
			ftuint32
		}
		
		public SMath.Manager.Term Info {
			get { return info; }
		}
		
		private KeyValueList<string, string> description = new KeyValueList<string, string> {
			{ "ENG", "( file, type, endian, cols, skip, maxrows ) returns an array containing the binary data in file." },
			{ "RUS", "( file, type, endian, cols, skip, maxrows ) возвращает массив, содержащий бинарные данные из файла." },
			{ "UKR", "( file, type, endian, cols, skip, maxrows ) возвращает массив, содержащий бинарные данные из файла." },
			{ "BEL", "( file, type, endian, cols, skip, maxrows ) возвращает массив, содержащий бинарные данные из файла." }
		};
		
		public READBIN(int childCount)
		{
			info = new Term("READBIN", TermType.Function, childCount);
		}
		
		public SMath.Manager.TermInfo GetTermInfo(string lang)
		{
			// English is the fallback, replaced by an exact match for lang.
			string descriptionInCurrentLanguage = description.Find(x => x.Key.Equals("ENG")).Value;
			
			foreach (var item in description) {
				if (item.Key.Equals(lang)) {
					descriptionInCurrentLanguage = item.Value;
				}
			}
			
			// File name and type are required scalars; endian, cols, skip and maxrows are optional
			// reals.
			ArgumentInfo[] a = {
				new ArgumentInfo(ArgumentSections.Required | ArgumentSections.Scalar),
				new ArgumentInfo(ArgumentSections.Required | ArgumentSections.Scalar),
				new ArgumentInfo(ArgumentSections.Option | ArgumentSections.Real),
				new ArgumentInfo(ArgumentSections.Option | ArgumentSections.Real),
				new ArgumentInfo(ArgumentSections.Option | ArgumentSections.Real),
				new ArgumentInfo(ArgumentSections.Option | ArgumentSections.Real)
			};
			
			return new SMath.Manager.TermInfo(info.Text, info.Type, descriptionInCurrentLanguage, FunctionSections.math, true, a);
		}
		
		public bool ExpressionEvaluation(Term root, Term[][] args, ref SMath.Math.Store context, ref Term[] result)
		{
			Term[] fileNameTerm = SMath.Math.Decision.Preprocessing(args[0], ref context);
			Term[] fileTypeTerm = SMath.Math.Decision.Preprocessing(args[1], ref context);
			Term[] endianTerm = SMath.Math.Decision.Preprocessing(args[2], ref context);
			Term[] colsTerm = SMath.Math.Decision.Preprocessing(args[3], ref context);
			Term[] skipTerm = SMath.Math.Decision.Preprocessing(args[4], ref context);
			Term[] maxrowsTerm = SMath.Math.Decision.Preprocessing(args[5], ref context);
			
			var filename = (TDouble)SMath.Math.Numeric.Expression.Calculate(fileNameTerm, context).obj;
			var filetype = (TDouble)SMath.Math.Numeric.Expression.Calculate(fileTypeTerm, context).obj;
			// The cast truncates toward zero, so an endian of 1.7 becomes 1; only a value of 0 is
			// singled out when the reader is built.
			var endian = (byte)SMath.Math.Numeric.Expression.Calculate(endianTerm, context).obj.ToDouble();
			
            // cols, skip and maxrows are truncated to whole numbers the same way.
            var cols = (long)SMath.Math.Numeric.Expression.Calculate(colsTerm, context).obj.ToDouble();
            var skip = (long)SMath.Math.Numeric.Expression.Calculate(skipTerm, context).obj.ToDouble();
            var maxrows = (long)SMath.Math.Numeric.Expression.Calculate(maxrowsTerm, context).obj.ToDouble();
			
			
			try {
				
				if (filename.isText) {
					filename.Text = filename.Text.Replace("\"", "");
				} else {
					throw new ArgumentOutOfRangeException("First argument must be a string");
				}
				
				// A bare file name is resolved against the worksheet folder before the existence
				// check.
				if (string.IsNullOrEmpty(Path.GetDirectoryName(filename.Text)) && !string.IsNullOrEmpty(context.FileName)) {
					filename.Text = Path.Combine(Path.GetDirectoryName(context.FileName), filename.Text);
				}
				
				if (!File.Exists(filename.Text)) {
					throw new FileNotFoundException($"File not found: {filename.Text}");
				}
				
				if (filetype.isText) {
					filetype.Text = filetype.Text.Replace("\"", "");
				} else {
					throw new ArgumentOutOfRangeException("File type must be a string");
				}
				
				FileType filetypeParsed = FileType.ftnone;
				
				// Matches are exact and case-sensitive, so "Double" falls through to the
				// unknown-type exception.
				if (filetype.Text.Equals("byte")) {
					filetypeParsed = FileType.ftbyte;
				} else if (filetype.Text.Equals("double")) {
					filetypeParsed = FileType.ftdouble;
				} else if (filetype.Text.Equals("float")) {
					filetypeParsed = FileType.ftfloat;
				} else if (filetype.Text.Equals("int16")) {
					filetypeParsed = FileType.ftint16;
				} else if (filetype.Text.Equals("int32")) {
					filetypeParsed = FileType.ftint32;
				} else if (filetype.Text.Equals("uint16")) {
					filetypeParsed = FileType.ftuint16;
				} else if (filetype.Text.Equals("uint32")) {
					filetypeParsed = FileType.ftuint32;
				} else {
					throw new ArgumentOutOfRangeException($"Unknown file type: \"{filetype}\"");
				}
				
				// The file opens read-only, and the using declaration disposes the reader when the
				// method exits, including when it throws; endian == 0 is passed as the reader's
				// flag.
				using var reader = new EndianAwareBinaryReader(File.Open(filename.Text, FileMode.Open, FileAccess.Read), endian == 0);
				
				reader.BaseStream.Seek(skip, SeekOrigin.Begin);
				
				// size starts as the bytes left after the skipped offset, and the switch turns it
				// into whole elements; e.g. a 100-byte file with skip 4 and type "double" gives
				// (100 - 4) / 8 = 12, and trailing partial bytes are dropped.
				long size = reader.BaseStream.Length - skip;
				
				switch (filetypeParsed) {
					case FileType.ftbyte:
						size /= 1;
						break;
					case FileType.ftdouble:
						size /= 8;
						break;
					case FileType.ftfloat:
						size /= 4;
						break;
					case FileType.ftint16:
						size /= 2;
						break;
					case FileType.ftint32:
						size /= 4;
						break;
					case FileType.ftuint16:
						size /= 2;
						break;
					case FileType.ftuint32:
						size /= 4;
						break;
				}
				
				// Rows are whole groups of cols elements: 12 elements with cols 5 give 2 rows, and
				// the last 2 elements are never read; cols 0 makes this long division throw
				// DivideByZeroException.
				long numSamples = size/cols;
				
				// Zero rows, for example fewer elements than cols, is reported as a dimension
				// mismatch.
				if (numSamples == 0) {
					throw new Exception("These array dimensions do not match.");
				}
				
				// maxrows 0 means no cap; any positive value limits the rows read, e.g. 2 rows
				// with maxrows 1 keeps only the first.
				if (numSamples > maxrows && maxrows != 0) {
					numSamples = maxrows;
				}
				
				var matrix = new TMatrix(new TNumber[numSamples, cols]);
				
				// Elements are consumed in file order, so element k lands at row k / cols, column
				// k % cols.
				for (long i = 0; i < numSamples; i++) {
					for (long j = 0; j < cols; j++) {
						
						switch (filetypeParsed) {
							case FileType.ftbyte:
								matrix.unit.SetValue((TNumber)(double)reader.ReadByte(), new long[] { i, j});
								break;
							case FileType.ftdouble:
								matrix.unit.SetValue((TNumber)reader.ReadDouble(), new long[] { i, j});
								break;
							case FileType.ftfloat:
								matrix.unit.SetValue((TNumber)(double)reader.ReadSingle(), new long[] { i, j});
								break;
							case FileType.ftint16:
								matrix.unit.SetValue((TNumber)(double)reader.ReadInt16(), new long[] { i, j});
								break;
							case FileType.ftint32:
								matrix.unit.SetValue((TNumber)(double)reader.ReadInt32(), new long[] { i, j});
								break;
							case FileType.ftuint16:
								matrix.unit.SetValue((TNumber)(double)reader.ReadUInt16(), new long[] { i, j});
								break;
							case FileType.ftuint32:
								matrix.unit.SetValue((TNumber)(double)reader.ReadUInt32(), new long[] { i, j});
								break;
						}
						
					}
				}
				
				// result is assigned only after the whole matrix is filled, so a failed read
				// leaves it as it was.
				result = matrix.ToTerms();
				
			} catch {
				throw;
			}
			
			return true;
		}
		
		/// <summary>
		/// NumericEvaluation leaves result untouched and reports success.
		/// </summary>
		public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
		{
			return true;
		}
	}
}
