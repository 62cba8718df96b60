using System;
using System.IO;

namespace MathcadFileAccess
{
    /// <summary>
    /// A BinaryWriter that writes numbers little-endian or big-endian, as chosen when it is made.
    /// </summary>
    public class EndianAwareBinaryWriter : BinaryWriter
    {
        private readonly bool littleEndian;

        public EndianAwareBinaryWriter(Stream output, bool littleEndian) : base(output)
        {
            this.littleEndian = littleEndian;
        }

        public override void Write(double value)
        {
            WriteInOrder(BitConverter.GetBytes(value));
        }

        public override void Write(float value)
        {
            WriteInOrder(BitConverter.GetBytes(value));
        }

        public override void Write(short value)
        {
            WriteInOrder(BitConverter.GetBytes(value));
        }

        public override void Write(int value)
        {
            WriteInOrder(BitConverter.GetBytes(value));
        }

        public override void Write(ushort value)
        {
            WriteInOrder(BitConverter.GetBytes(value));
        }

        public override void Write(uint value)
        {
            WriteInOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Writes bytes that are in this machine's order in the chosen one.
        /// </summary>
        private void WriteInOrder(byte[] bytes)
        {
            if (littleEndian != BitConverter.IsLittleEndian) Array.Reverse(bytes);
            base.Write(bytes);
        }
    }
}
