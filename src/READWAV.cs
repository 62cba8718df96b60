/*
 * Reads a PCM WAV file into a matrix with one row per sample frame and one column per channel. The
 * file name is stripped of quotes and resolved like in the other file functions. The first bytes
 * are then copied into unmanaged memory and marshalled into WavHeader, and the same reader
 * continues straight after those bytes with the samples. The header's bits per sample decides how
 * each value is read and whether it is treated as signed.
 */
using System;
using SMath.Manager;
using SMath.Math.Numeric;
using System.IO;
using System.Runtime.InteropServices;

namespace MathcadFileAccess.Functions
{
	public class READWAV : IFunction
	{
		private Term info;
		public static int[] Arguments = { 1 };
		
		public SMath.Manager.Term Info {
			get { return info; }
		}
		
		private KeyValueList<string, string> description = new KeyValueList<string, string> {
			{ "ENG", "Creates a matrix containing signal amplitudes in file." },
			{ "RUS", "Возвращает массив с отсчётами сигнала из файла." },
			{ "UKR", "Возвращает массив с отсчётами сигнала из файла." },
			{ "BEL", "Возвращает массив с отсчётами сигнала из файла." }
		};
		
		public READWAV(int childCount)
		{
			info = new Term("READWAV", TermType.Function, childCount);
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
			Term[] filenameTerm = SMath.Math.Decision.Preprocessing(args[0], ref context);
			var filename = (TDouble)SMath.Math.Numeric.Expression.Calculate(filenameTerm, context).obj;
			
			if (!filename.isText) {
				throw new ArgumentOutOfRangeException("First argument must be a string");
			}
			
			filename.Text = filename.Text.Replace("\"", "");
			
			// A bare file name is resolved against the worksheet folder before the existence check.
			if (string.IsNullOrEmpty(Path.GetDirectoryName(filename.Text)) && !string.IsNullOrEmpty(context.FileName)) {
				filename.Text = Path.Combine(Path.GetDirectoryName(context.FileName), filename.Text);
			}
			
			if (!File.Exists(filename.Text)) {
				throw new FileNotFoundException($"File not found: {filename.Text}");
			}
			
			WavHeader header = new WavHeader();
			
			// Sequential layout with naturally aligned fields makes this 44 bytes, so samples are
			// taken to start right after a 44-byte header whose last fields describe the data
			// chunk.
			int sizeOfHeader = Marshal.SizeOf(header);
			
			using var reader = new BinaryReader(File.Open(filename.Text, FileMode.Open, FileAccess.Read));
			
			byte[] buffer = new byte[sizeOfHeader];
			reader.Read(buffer, 0, sizeOfHeader);
			
			// PtrToStructure reads from a pointer, so the bytes go through an unmanaged block; it
			// fills the existing header instance, and the block is freed right after.
			IntPtr headerPointer = Marshal.AllocHGlobal(sizeOfHeader);
			Marshal.Copy(buffer, 0, headerPointer, sizeOfHeader);
			Marshal.PtrToStructure(headerPointer, header);
			Marshal.FreeHGlobal(headerPointer);
			
			// Format code 1 in a WAV header means uncompressed PCM.
			if (header.AudioFormat != 1) {
				throw new FileLoadException("The WAV file is not PCM format.");
			}
			
			// Frames are data bytes divided by bytes per frame; e.g. 16-bit stereo has BlockAlign
			// 4, so Subchunk2Size 4000 gives 1000 rows, while a BlockAlign of 0 makes this
			// division throw.
			uint numSamples = header.Subchunk2Size/header.BlockAlign;
			
			var matrix = new TMatrix(new TNumber[numSamples, header.NumChannels]);
			
			for (long i = 0; i < numSamples; i++) {
				for (long j = 0; j < header.NumChannels; j++) {
					
					if (header.BitsPerSample == 8) {
						// 8-bit samples are stored as unsigned bytes 0 to 255; 16, 24 and 32-bit
						// samples are signed.
						matrix.unit.SetValue((TNumber)(double)reader.ReadByte(), new long[] { i, j});
					}
					
					if (header.BitsPerSample == 16) {
						matrix.unit.SetValue((TNumber)(double)reader.ReadInt16(), new long[] { i, j});
					}
					
					if (header.BitsPerSample == 24) {
						// The low two bytes are read unsigned and the third as signed, then
						// shifted up 16 bits so the sign carries; bytes 00 00 FF give 0 | (-1 <<
						// 16) = -65536.
						matrix.unit.SetValue((TNumber)(double)(reader.ReadUInt16() | reader.ReadSByte() << 16), new long[] { i, j});
					}
					
					if (header.BitsPerSample == 32) {
						matrix.unit.SetValue((TNumber)(double)reader.ReadInt32(), new long[] { i, j});
					}
					
				}
			}
			
			result = matrix.ToTerms();
			
			return true;
		}
		
		public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
		{
			return true;
		}
		
		/// <summary>
		/// Fields follow the order of the standard RIFF/WAVE header; the four-character ids are
		/// read as raw uints and are not checked.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal class WavHeader
		{
			public uint ChunkId;
			public uint ChunkSize;
			public uint Format;
			public uint Subchunk1Id;
			public uint Subchunk1Size;
			public ushort AudioFormat;
			public ushort NumChannels;
			public uint SampleRate;
			public uint ByteRate;
			public ushort BlockAlign;
			public ushort BitsPerSample;
			public uint Subchunk2Id;
			public uint Subchunk2Size;
		}
	}
}
