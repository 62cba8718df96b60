/*
 * Checks WRITEBIN and READBIN on a file named relative to the worksheet, which the tests then find
 * in the worksheet's folder. WRITEBIN takes the file, type name, endian flag and matrix, and
 * returns the number of bytes written. READBIN takes the file, type, endian flag, columns, leading
 * bytes to skip and a row limit, where 0 puts no limit on the rows, as the calls show.
 */
using System;
using System.IO;
using Xunit;

namespace MathcadFileAccess.Tests
{
    public class BinaryFileTests : WorksheetTest
    {
        [Fact]
        public void Big_endian_round_trip_beside_the_worksheet()
        {
            // Four int16 values give 8 bytes. With endian 1 the output is big-endian, so -2 is ff
            // fe and -300 is fe d4, and 3.7 is stored as 3.
            Assert.Equal("8", Host.Call(Sheet, "WRITEBIN", "\"data.bin\"", "\"int16\"", "1", "mat(-2,3.7,-300,4,2,2)"));
            Assert.Equal(new byte[] { 0xff, 0xfe, 0, 3, 0xfe, 0xd4, 0, 4 }, File.ReadAllBytes(Path.Combine(folder, "data.bin")));
            // The read-back shows the fraction of 3.7 was dropped.
            Assert.Equal("mat(-2,3,-300,4,2,2)", Host.Call(Sheet, "READBIN", "\"data.bin\"", "\"int16\"", "1", "2", "0", "0"));

            // Two doubles give 16 bytes; these values are exact in binary, so they read back
            // unchanged as 2 rows of 1 column.
            Assert.Equal("16", Host.Call(Sheet, "WRITEBIN", "\"data.bin\"", "\"double\"", "1", "mat(-2.5,0.125,2,1)"));
            Assert.Equal("mat(-2.5,0.125,2,1)", Host.Call(Sheet, "READBIN", "\"data.bin\"", "\"double\"", "1", "1", "0", "0"));
        }

        [Fact]
        public void Endian_zero_is_little_endian()
        {
            Assert.Equal("8", Host.Call(Sheet, "WRITEBIN", "\"data.bin\"", "\"int32\"", "0", "mat(1,-2,1,2)"));
            // Endian 0 stores the low byte first: 1 is 01 00 00 00 and -2 is fe ff ff ff.
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0xfe, 0xff, 0xff, 0xff }, File.ReadAllBytes(Path.Combine(folder, "data.bin")));
            Assert.Equal("mat(1,-2,1,2)", Host.Call(Sheet, "READBIN", "\"data.bin\"", "\"int32\"", "0", "2", "0", "0"));
        }

        [Fact]
        public void Skip_drops_leading_bytes_and_maxrows_limits_the_rows()
        {
            Host.Call(Sheet, "WRITEBIN", "\"data.bin\"", "\"byte\"", "0", "mat(1,2,3,4,5,6,7,1,7)");
            // Skipping 1 byte leaves 2 to 7; 2 columns limited to 2 rows keep 2, 3, 4 and 5, and
            // drop 6 and 7.
            Assert.Equal("mat(2,3,4,5,2,2)", Host.Call(Sheet, "READBIN", "\"data.bin\"", "\"byte\"", "0", "2", "1", "2"));
        }

        [Fact]
        public void Unknown_type_and_less_than_a_row_are_errors()
        {
            Assert.Contains("Unknown file type: \"int64\"", Assert.ThrowsAny<Exception>(
                () => Host.Call(Sheet, "WRITEBIN", "\"data.bin\"", "\"int64\"", "0", "mat(1,1,1)")).Message);
            Host.Call(Sheet, "WRITEBIN", "\"data.bin\"", "\"uint16\"", "0", "mat(1,2,1,2)");
            // "Double" is refused while "double" worked above, so type names match only in their
            // exact case.
            Assert.Contains("Unknown file type: \"Double\"", Assert.ThrowsAny<Exception>(
                () => Host.Call(Sheet, "READBIN", "\"data.bin\"", "\"Double\"", "0", "2", "0", "0")).Message);
            // The file holds two uint16 values, fewer than one row of 3 columns, which gives a
            // dimension error.
            Assert.Equal("These array dimensions do not match.", Assert.ThrowsAny<Exception>(
                () => Host.Call(Sheet, "READBIN", "\"data.bin\"", "\"uint16\"", "0", "3", "0", "0")).Message);
        }
    }
}
