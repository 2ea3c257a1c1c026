/*
 * Covers three parts of IQVersion: parsing a given number of elements from bytes, showing NA or a
 * warning text while every element is zero, and comparisons that go element by element and refuse
 * versions of different sizes.
 */
using System;
using com.galnoria.jaltelix.DataTypes;
using Xunit;

namespace iqToolCore.Tests.DataTypes
{
    public class IQVersionTests
    {
        [Fact]
        public void Parse_ReadsTheGivenNumberOfElements()
        {
            // Only the first two of the four bytes are taken; with no size given, all four are
            // used.
            var version = new IQVersion(new byte[] { 1, 2, 3, 4 }, 2);

            Assert.Equal(2u, version.VersionDataSize);
            Assert.Equal("1.2", version.ToString());
            Assert.Equal("1.2.3.4", new IQVersion(new byte[] { 1, 2, 3, 4 }).ToString());
        }

        /// <summary>
        /// An empty array and a size of five are both refused with ArgumentException.
        /// </summary>
        [Theory]
        [InlineData(new byte[0], 4u)]
        [InlineData(new byte[] { 1, 2, 3, 4, 5 }, 5u)]
        public void Parse_RejectsEmptyOrOversizedVersions(byte[] bytes, uint size)
        {
            Assert.Throws<ArgumentException>(() => new IQVersion(bytes, size));
        }

        [Fact]
        public void ToString_ShowsNAOrWarningWhileAllZero()
        {
            var version = new IQVersion(0, 0);
            Assert.Equal("NA", version.ToString());

            version.SetWarningString("unknown");
            Assert.Equal("unknown", version.ToString());
            // A single nonzero element is enough for the numbers to be shown instead of the NA or
            // warning text.
            Assert.Equal("0.0.0.1", new IQVersion(0, 0, 0, 1).ToString());
        }

        [Fact]
        public void Compare_IsLexicographicOverTheSignificantElements()
        {
            Assert.True(new IQVersion(1, 1, 3, 1).IsEqualOrGreater(1, 1, 3, 1));
            Assert.False(new IQVersion(1, 1, 3, 0).IsEqualOrGreater(1, 1, 3, 1));
            Assert.True(new IQVersion(2, 0, 0, 0).IsEqualOrGreater(1, 9, 9, 9));
            // Against a two-element version only the first two arguments count, so the 99 has no
            // effect.
            Assert.True(new IQVersion(1, 2).IsEqualOrGreater(1, 2, 99));
            Assert.True(new IQVersion(1, 2, 3, 4).IsLessOrEqual(new IQVersion(1, 2, 3, 5)));
            Assert.False(new IQVersion(1, 2, 3, 4).IsLessOrEqual(new IQVersion(1, 2, 3, 3)));
            // 1.2 is greater than 1.1, so IsLessOrEqual is false.
            Assert.False(new IQVersion(1, 2).IsLessOrEqual(1, 1));
        }

        [Fact]
        public void Compare_ThrowsWhenSizesDiffer()
        {
            var shortVersion = new IQVersion(1, 2);
            var longVersion = new IQVersion(1, 2, 0, 0);

            Assert.Throws<ArgumentException>(() => shortVersion.IsEqual(longVersion));
            Assert.Throws<ArgumentException>(() => shortVersion.IsEqualOrGreater(longVersion));
            Assert.Throws<ArgumentException>(() => shortVersion.IsLessOrEqual(longVersion));
        }
    }
}
