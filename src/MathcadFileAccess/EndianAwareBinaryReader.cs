/*
 * Reads the numeric types in a byte order fixed per instance, so files of either order read
 * correctly on any machine. Each override reads exactly its width through one helper, which
 * reverses the bytes when the file's order differs from the machine's, and then hands them to
 * BitConverter. Reads that are not overridden keep BinaryReader's behaviour.
 */
using System;
using System.IO;

namespace MathcadFileAccess
{
    /// <summary>
    /// A BinaryReader that reads numbers little-endian or big-endian, as chosen when it is made.
    /// </summary>
    public class EndianAwareBinaryReader : BinaryReader
    {
        private readonly bool littleEndian;

        public EndianAwareBinaryReader(Stream input, bool littleEndian) : base(input)
        {
            this.littleEndian = littleEndian;
        }

        public override double ReadDouble()
        {
            return BitConverter.ToDouble(ReadInOrder(8), 0);
        }

        public override float ReadSingle()
        {
            return BitConverter.ToSingle(ReadInOrder(4), 0);
        }

        public override short ReadInt16()
        {
            return BitConverter.ToInt16(ReadInOrder(2), 0);
        }

        public override int ReadInt32()
        {
            return BitConverter.ToInt32(ReadInOrder(4), 0);
        }

        public override ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(ReadInOrder(2), 0);
        }

        public override uint ReadUInt32()
        {
            return BitConverter.ToUInt32(ReadInOrder(4), 0);
        }

        /// <summary>
        /// Reads count bytes and puts them in this machine's order.
        /// </summary>
        private byte[] ReadInOrder(int count)
        {
            byte[] bytes = ReadBytes(count);
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing, so a
            // short read is turned into EndOfStreamException here.
            if (bytes.Length < count) throw new EndOfStreamException();
            // Example: a big-endian file holding ff fe, read on a little-endian machine, becomes
            // fe ff, and ToInt16 gives -2.
            if (littleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return bytes;
        }
    }
}
