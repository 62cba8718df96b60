/*
 * Writes the real parts of a matrix's entries to a binary file, each converted to one of seven
 * numeric types named by a string argument, and returns the file's size in bytes.
 * ExpressionEvaluation evaluates the four arguments (file name, type, endian flag, matrix) and
 * maps the type name onto FileType. It then opens the file with a writer whose byte order follows
 * the endian flag and writes the entries row by row. The FlipEndian overloads reverse byte order
 * by splitting a value into halves, flipping each half and swapping them.
 */
using System;
using System.IO;
using System.Collections.Generic;

using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace MathcadFileAccess.Functions
{
    public class WRITEBIN : IFunction
    {
        private Term info;
        public Term Info { get { return info; } }
        private KeyValueList<string, string> description = new KeyValueList<string, string>()
        {
            {"ENG", "( file, type, endian, M ) writes an array of scalars to the binary data file named file."},
            {"RUS", "( file, type, endian, M ) записывает массив скаляров в бинарный файл."},
            {"UKR", "( file, type, endian, M ) записывает массив скаляров в бинарный файл."},
            {"BEL", "( file, type, endian, M ) записывает массив скаляров в бинарный файл."}
        };

        public WRITEBIN(int childCount)
        {
            info = new Term("WRITEBIN", TermType.Function, childCount);
        }
        /// <summary>
        /// Same language lookup as READ_GREEN: English is the fallback, and a matching key replaces
        /// it.
        /// </summary>
        public SMath.Manager.TermInfo GetTermInfo(string lang)
        {
            string descr = description.Find(x => x.Key.Equals("ENG")).Value;
            foreach (KeyValuePair<string, string> pair in description)
            {
                if (pair.Key.Equals(lang))
                    descr = pair.Value;
            }
            // One entry per argument, in the order file, type, endian, matrix.
            ArgumentInfo[] arginfo = { new ArgumentInfo(ArgumentSections.String),
                                    new ArgumentInfo(ArgumentSections.String),
                                    new ArgumentInfo(ArgumentSections.AlwaysParenthesesAndComma),
                                    new ArgumentInfo(ArgumentSections.Matrix)
                                    };
            return new SMath.Manager.TermInfo(
                    info.Text,
                    info.Type,
                    descr,
                    0, true,
                    arginfo);
        }


        /// <summary>
        /// ftnone is only the start value before parsing; parsing either picks another member or
        /// throws.
        /// </summary>
        private enum FileType { ftnone, ftbyte, ftdouble, ftfloat, ftint16, ftint32, ftuint16, ftuint32 };

        public static int[] Arguments = { 4 };

        /// <summary>
        /// Swaps the two bytes, so 0x1234 becomes 0x3412. The casts to short go negative when the
        /// low byte is 0x80 or more, but the final cast to ushort keeps only the low 16 bits, so
        /// the result is still the swapped value.
        /// </summary>
        public ushort FlipEndian(ushort value)
        {
            var byte0 = (short)((value & 0x00FF) << 8);
            var byte1 = (short)((value >> 8) & 0x00FF);
            return (ushort)(byte0 | byte1);
        }

        /// <summary>
        /// Flips each 16-bit half and swaps them. For 0x11223344, the low half 0x3344 becomes
        /// 0x4433 and moves up, and the high half 0x1122 becomes 0x2211 and moves down, giving
        /// 0x44332211.
        /// </summary>
        public uint FlipEndian(uint value)
        {
            var byte01 = ((FlipEndian((ushort)value) & 0xFFFF) << 0x10);
            var byte23 = ((FlipEndian((ushort)(value >> 0x10)) & 0xFFFF));
            return (uint)(byte01 | byte23);
        }

        /// <summary>
        /// Same scheme one level up, built on the 32-bit overload, so all eight bytes end up in
        /// reverse order.
        /// </summary>
        public ulong FlipEndian(ulong value)
        {
            var byte0123 = ((FlipEndian((uint)value) & 0xFFFFFFFFL) << 0x20);
            var byte4567 = ((FlipEndian((uint)(value >> 0x20)) & 0xFFFFFFFFL));
            return (ulong)(byte0123 | byte4567);
        }

        public bool ExpressionEvaluation(Term root, Term[][] args, ref SMath.Math.Store context, ref Term[] result)
        {

            Term[] file = Decision.Preprocessing(args[0], ref context);
            Term[] type = Decision.Preprocessing(args[1], ref context);
            Term[] endian = Decision.Preprocessing(args[2], ref context);
            Term[] arr = Decision.Preprocessing(args[3], ref context);
            // The file name and type must evaluate to TDouble values and the matrix to a TMatrix
            // for these casts to succeed; whether the first two are text is checked only
            // afterwards.
            TDouble filename = (TDouble)Expression.Calculate(file, context).obj;
            TDouble filetype = (TDouble)Expression.Calculate(type, context).obj;
            // The endian flag is truncated to a byte, so 0.5 counts as 0 and 1 or 2 count as
            // nonzero.
            byte bigendian = (byte)Expression.Calculate(endian, context).obj.ToDouble();
            TMatrix matrixvalue = (TMatrix)Expression.Calculate(arr, context).obj;

            if (!filename.isText)
                throw new ArgumentOutOfRangeException("First argument must be a string");
            // Quotes that text values carry are removed before the name is used as a path.
            filename.Text = filename.Text.Replace("\"", "");

            if (!filetype.isText)
                throw new ArgumentOutOfRangeException("File type must be a string");
            filetype.Text = filetype.Text.Replace("\"", "");

            FileType filetypeParsed = FileType.ftnone;

            // Names are matched exactly and case-sensitively, so "Int16" or "uint8" reach the
            // final throw.
            if (filetype.Text.Equals("byte"))
            {
                filetypeParsed = FileType.ftbyte;
            }
            else if (filetype.Text.Equals("double"))
            {
                filetypeParsed = FileType.ftdouble;
            }
            else if (filetype.Text.Equals("float"))
            {
                filetypeParsed = FileType.ftfloat;
            }
            else if (filetype.Text.Equals("int16"))
            {
                filetypeParsed = FileType.ftint16;
            }
            else if (filetype.Text.Equals("int32"))
            {
                filetypeParsed = FileType.ftint32;
            }
            else if (filetype.Text.Equals("uint16"))
            {
                filetypeParsed = FileType.ftuint16;
            }
            else if (filetype.Text.Equals("uint32"))
            {
                filetypeParsed = FileType.ftuint32;
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Unknown file type: \"{0}\"", filetype));
            }

            EndianAwareBinaryWriter writer;

            // A name with no directory part is placed next to the worksheet file, so the result
            // does not depend on the process's current directory once the worksheet is saved.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(filename.Text)) && !string.IsNullOrEmpty(context.FileName))
            {
                string currentDirectory = Path.GetDirectoryName(context.FileName);
                string physical_path = Path.Combine(currentDirectory, filename.Text);
                // FileMode.Create truncates an existing file, so earlier contents are lost. The
                // flag passed to the writer is true only when the endian argument truncates to 0.
                writer = new EndianAwareBinaryWriter(File.Open(physical_path, FileMode.Create, FileAccess.Write), (bigendian == 0));
            }
            else
            {
                writer = new EndianAwareBinaryWriter(File.Open(filename.Text, FileMode.Create, FileAccess.Write), (bigendian == 0));
            }

            long rows = matrixvalue.unit.GetLength(0);
            long cols = matrixvalue.unit.GetLength(1);

            // Entries go out row by row, each row left to right, with no header or shape
            // information, so a reader must already know the dimensions and type.
            for (long row = 0; row < rows; row++)
            {
                for (long col = 0; col < cols; col++)
                {
                    switch (filetypeParsed)
                    {
                        case FileType.ftbyte:
                            // Only the real part is written, and integer casts drop the fraction
                            // toward zero, so 3.9 writes 3 and -2.7 writes -2.
                            writer.Write((byte)matrixvalue.unit[row, col].Re().obj.ToDouble());
                            break;
                        case FileType.ftdouble:
                            writer.Write(matrixvalue.unit[row, col].Re().obj.ToDouble());
                            break;
                        case FileType.ftfloat:
                            writer.Write((float)matrixvalue.unit[row, col].Re().obj.ToDouble());
                            break;
                        case FileType.ftint16:
                            writer.Write((Int16)matrixvalue.unit[row, col].Re().obj.ToDouble());
                            break;
                        case FileType.ftint32:
                            writer.Write((Int32)matrixvalue.unit[row, col].Re().obj.ToDouble());
                            break;
                        case FileType.ftuint16:
                            writer.Write((UInt16)matrixvalue.unit[row, col].Re().obj.ToDouble());
                            break;
                        case FileType.ftuint32:
                            writer.Write((UInt32)matrixvalue.unit[row, col].Re().obj.ToDouble());
                            break;
                        default:
                            break;
                    }
                }
            }

            // The length is read while the writer is still open; a 2 by 3 matrix written as int16
            // gives 12.
            result = new TNumber(writer.BaseStream.Length, 1).obj.ToTerms();

            writer.Close();

            return true;
        }

        /// <summary>
        /// Returns true without assigning result; the work happens in ExpressionEvaluation.
        /// </summary>
        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            return true;
        }

    }
}
