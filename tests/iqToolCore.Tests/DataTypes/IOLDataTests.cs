/*
 * Exercises how IOLData converts between typed values, their text forms and the byte list in
 * HexArrData. Integers are stored big-endian at their type's width, and each text form converts
 * both ways. Strings read only up to the first zero byte, and a FixedByteLength pads short values
 * or rejects long ones. Bad input sets IsError and leaves the stored bytes as they were. Bytes
 * builds the expected arrays from hex text, and FromText sets an object from text in one step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.DataTypes;
using Xunit;

namespace iqToolCore.Tests.DataTypes
{
    public class IOLDataTests
    {
        /// <summary>
        /// Each space-separated token is parsed in base 16, so "FF FE" gives { 0xFF, 0xFE }.
        /// </summary>
        private static byte[] Bytes(string hex)
        {
            return hex.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        private static IOLData FromText(IOLDataType type, string text)
        {
            var data = new IOLData();
            data.SetDataFromString(type, text);
            return data;
        }

        /// <summary>
        /// Each row round-trips: text in, bytes checked most significant first, the same text out.
        /// For example uint16 "4660" is 0x1234 and so the bytes 12 34, and int16 "-2" is the two's
        /// complement 0xFFFE.
        /// </summary>
        [Theory]
        [InlineData(IOLDataType.int8, "-1", "FF")]
        [InlineData(IOLDataType.uint8, "255", "FF")]
        [InlineData(IOLDataType.int16, "-2", "FF FE")]
        [InlineData(IOLDataType.uint16, "4660", "12 34")]
        [InlineData(IOLDataType.int32, "-2", "FF FF FF FE")]
        [InlineData(IOLDataType.uint32, "305419896", "12 34 56 78")]
        [InlineData(IOLDataType.int64, "1", "00 00 00 00 00 00 00 01")]
        [InlineData(IOLDataType.uint64, "18446744073709551614", "FF FF FF FF FF FF FF FE")]
        public void Integers_AreStoredBigEndianAndReadBack(IOLDataType type, string text, string bytes)
        {
            IOLData data = FromText(type, text);

            Assert.False(data.IsError);
            Assert.Equal(Bytes(bytes), data.HexArrData);
            Assert.Equal(text, data.GetDataString(type));
        }

        [Fact]
        public void TypedValue_IsReadOnlyAsTypeOfItsSize()
        {
            var data = new IOLData();
            data.SetData(IOLDataType.uint16, (UInt16)0x1234);

            Assert.Equal((UInt16)0x1234, data.GetData(IOLDataType.uint16));
            // Reading a two-byte value as a four-byte type gives null and flags an error instead
            // of widening the value.
            Assert.Null(data.GetDataString(IOLDataType.uint32));
            Assert.True(data.IsError);
        }

        /// <summary>
        /// The same bytes 0x12 0x34 appear in four forms: colon-separated hex, colon-separated
        /// decimal (0x12 = 18, 0x34 = 52), a 0x-prefixed hex number and colon-separated eight-bit
        /// binary. In the last two rows, str maps characters to their ASCII bytes and Bool true to
        /// a single 0xFF.
        /// </summary>
        [Theory]
        [InlineData(IOLDataType.hexar, "12:34", "12 34")]
        [InlineData(IOLDataType.arr, "18:52", "12 34")]
        [InlineData(IOLDataType.hex, "0x1234", "12 34")]
        [InlineData(IOLDataType.bin, "00010010:00110100", "12 34")]
        [InlineData(IOLDataType.str, "AB", "41 42")]
        [InlineData(IOLDataType.Bool, "True", "FF")]
        public void TextForms_ConvertBothWays(IOLDataType type, string text, string bytes)
        {
            IOLData data = FromText(type, text);

            Assert.False(data.IsError);
            Assert.Equal(Bytes(bytes), data.HexArrData);
            Assert.Equal(text, data.GetDataString(type));
            Assert.NotNull(data.GetData(type));
        }

        [Fact]
        public void Str_ReadStopsAtFirstZeroAndKeepsTerminator()
        {
            var data = new IOLData();
            // The terminator stays in HexArrData; only the returned text stops at it.
            data.HexArrData = new List<byte> { 0x41, 0x42, 0x00 };
            Assert.Equal("AB", data.GetDataString(IOLDataType.str));
            Assert.Equal(Bytes("41 42 00"), data.HexArrData);

            // Bytes after the first zero are ignored, so the trailing "B" never shows up.
            data.HexArrData = new List<byte> { 0x41, 0x00, 0x42 };
            Assert.Equal("A", data.GetDataString(IOLDataType.str));
        }

        [Fact]
        public void FixedByteLength_PadsShortValuesAndRejectsLongOnes()
        {
            // With FixedByteLength 4 the two-byte value gets leading zeros, 00 00 12 34, and a
            // uint32 read of those gives back 4660.
            var data = new IOLData { FixedByteLength = 4 };
            data.SetData(IOLDataType.uint16, (UInt16)0x1234);
            Assert.False(data.IsError);
            Assert.Equal(Bytes("00 00 12 34"), data.HexArrData);
            Assert.Equal("4660", data.GetDataString(IOLDataType.uint32));

            // Two bytes don't fit in one, so the write fails and the four bytes from before stay
            // unchanged.
            data.FixedByteLength = 1;
            data.SetData(IOLDataType.uint16, (UInt16)0x5678);
            Assert.True(data.IsError);
            Assert.Equal(Bytes("00 00 12 34"), data.HexArrData);

            data.FixedByteLength = 4;
            // Strings are padded at the end instead, and the read stops at the first padding zero.
            data.SetData(IOLDataType.str, "AB");
            Assert.Equal(Bytes("41 42 00 00"), data.HexArrData);
            Assert.Equal("AB", data.GetDataString(IOLDataType.str));
        }

        /// <summary>
        /// 256 is out of range for a decimal array element and -1 for uint8. Either one sets
        /// IsError while the 1A 2B loaded first stays in place.
        /// </summary>
        [Theory]
        [InlineData(IOLDataType.arr, "256")]
        [InlineData(IOLDataType.uint8, "-1")]
        public void BadText_SetsErrorAndKeepsData(IOLDataType type, string text)
        {
            IOLData data = FromText(IOLDataType.hexar, "1A:2B");

            data.SetDataFromString(type, text);

            Assert.True(data.IsError);
            Assert.Equal(Bytes("1A 2B"), data.HexArrData);
        }
    }
}
