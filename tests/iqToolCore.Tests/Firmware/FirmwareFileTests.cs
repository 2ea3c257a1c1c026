/*
 * Parses the firmware images found under Firmware in the test output folder, checking identity,
 * versions, block numbers and nested monitor images. A second test checks FlashBlock's CRC and how
 * a block is split into buffers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader;
using Xunit;

namespace iqToolCore.Tests.Firmware
{
    public class FirmwareFileTests
    {
        public static byte[] Shipped(string name)
        {
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Firmware", name));
        }

        [Fact]
        public void ShippedImagesParse()
        {
            FirmwareFile link = new FirmwareFile(Shipped("iqLink_1.3.0.0.bin"));
            // The iqLink image carries application blocks 16 to 19, bootloader blocks 0 and 1, and
            // a nested monitor image that has no monitor image of its own.
            Assert.Equal(Iq2GadgetIdentity.iqLinkR1, link.Identity);
            Assert.Equal("1.3.0.0", link.ApplicationVersion.ToString());
            Assert.Equal("3.0.0.0", link.BootloaderVersion.ToString());
            Assert.Equal(new byte[] { 16, 17, 18, 19 }, link.ApplicationBlocks.Select(block => block.BlockNumber));
            Assert.Equal(new byte[] { 0, 1 }, link.BootloaderBlocks.Select(block => block.BlockNumber));
            Assert.Equal("1.1.0.0", link.MonitorFirmwareFile.ApplicationVersion.ToString());
            Assert.Null(link.MonitorFirmwareFile.MonitorFirmwareFile);

            FirmwareFile iqInterface = new FirmwareFile(Shipped("iqInterface_1.3.0.0.bin"));
            Assert.Equal(Iq2GadgetIdentity.iqInterfaceR0, iqInterface.Identity);
            // The iqInterface image has no monitor image.
            Assert.Null(iqInterface.MonitorFirmwareFile);

            // An image cut to its first 100 bytes is refused with FormatException.
            Assert.Throws<FormatException>(() => new FirmwareFile(Shipped("iqLink_1.3.0.0.bin").Take(100).ToArray()));
        }

        [Fact]
        public void FlashBlockCrcIsCrc16Xmodem()
        {
            // 0x0100 reaches bit 15 after seven shifts; the eighth shifts it out and adds the polynomial.
            Assert.Equal(0x1021, FlashBlock.calcCRC16(0, 0x01));
            // The CRC-16/XMODEM check value of "123456789".
            Assert.Equal(0x31C3, new FlashBlock(Encoding.ASCII.GetBytes("123456789").ToList(), 16).CRC);

            // A full block of FlashBlock.BlockSize bytes is split into four buffers of 256 bytes
            // each.
            FlashBlock block = new FlashBlock(Enumerable.Repeat((byte)0xFF, FlashBlock.BlockSize).ToList(), 16);
            Assert.Equal(4, block.Buffers.Count);
            Assert.All(block.Buffers, buffer => Assert.Equal(256, buffer.Data.Count));
        }
    }
}
