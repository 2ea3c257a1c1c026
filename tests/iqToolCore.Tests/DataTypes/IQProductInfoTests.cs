/*
 * Parses a product info record from bytes and checks its hardware version, serial number, variant
 * and feature flags. It then writes the record back and parses the written bytes again to see that
 * they come out the same.
 */
using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.DataTypes;
using Xunit;

namespace iqToolCore.Tests.DataTypes
{
    public class IQProductInfoTests
    {
        [Fact]
        public void Bytes_RoundTrip()
        {
            var input = new List<byte> { 0x03, 0x00 };
            input.AddRange(new byte[] { 0, 0, 0, 0, 0, 0, 0x01, 0x02 });
            input.AddRange(new byte[8]);
            input.AddRange(new byte[] { 0x11, 0x02, 0x30, 0x31, 0x01 });

            var info = new IQProductInfo(new List<byte>(input));

            Assert.Equal("3.0", info.HardwareVersion.ToString());
            // The serial bytes 0x01 0x02 are read as one big-endian number, 0x0102 = 258.
            Assert.Equal("258", info.SerialNumber);
            Assert.Equal("01", info.SoftwareVariant);
            Assert.True(info.HasRS232 && info.IsIOLMaster && info.IsEMCTester && info.HasTrigger);
            Assert.False(info.HasUSB || info.HasEthernet || info.IsGenericDevice || info.IsIOLMonitor);
            // ToBytes gives the input followed by one extra zero byte, and a second parse of that
            // output writes the same bytes again.
            Assert.Equal(input.Concat(new byte[] { 0x00 }), info.ToBytes());

            var again = new IQProductInfo(info.ToBytes());
            Assert.Equal(info.ToBytes(), again.ToBytes());
            Assert.Equal("3.0", again.HardwareVersion.ToString());
        }
    }
}
