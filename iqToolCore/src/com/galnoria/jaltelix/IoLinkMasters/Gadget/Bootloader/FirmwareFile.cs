using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.galnoria.jaltelix.DataTypes;

namespace com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader
{
    /// <summary>
    /// A firmware image for one gadget kind. Numbers are little-endian, versions are four bytes
    /// (major, minor, revision, build):
    /// <code>
    /// offset     size  field
    /// 0          4     "IQFW"
    /// 4          1     identity: Iq2GadgetIdentity value (0 iqInterfaceR0, 1 iqLinkR1)
    /// 5          4     application version
    /// 9          4     bootloader version the image comes with
    /// 13         4     B: bootloader length (0: no bootloader)
    /// 17         4     A: application length
    /// 21         4     M: monitor image length (0: no monitor image)
    /// 25         B     bootloader, flashed from block 0 (at most 13 blocks: block 13 is the meta-info page)
    /// 25+B       A     application, flashed from block 16
    /// 25+B+A     M     monitor image for the IQMonitor channel: an image of this same format
    /// </code>
    /// Bootloader and application are cut into flash blocks of FlashBlock.BlockSize bytes; the last
    /// block of each is filled up with 0xFF.
    /// </summary>
    public class FirmwareFile
    {
        #region Constants

        private const string Magic = "IQFW";
        private const int HeaderSize = 25;
        private const int VersionSize = 4;
        private const int FirstBootloaderBlock = 0;
        private const int BootloaderBlockCount = 13;
        private const int FirstApplicationBlock = 16;

        #endregion

        #region Constructor

        /// <summary>
        /// Parses an image
        /// </summary>
        /// <param name="image">Image bytes</param>
        /// <exception cref="FormatException">The bytes are no image of this format</exception>
        public FirmwareFile(byte[] image)
        {
            if (image.Length < HeaderSize || Encoding.ASCII.GetString(image, 0, Magic.Length) != Magic)
            {
                throw new FormatException("Not a firmware image");
            }
            Identity = (Iq2GadgetIdentity)image[4];
            if (!Enum.IsDefined(typeof(Iq2GadgetIdentity), Identity))
            {
                throw new FormatException("Unknown gadget identity " + image[4] + " in the firmware image");
            }
            ApplicationVersion = new IQVersion(image.Skip(5).Take(VersionSize).ToList(), VersionSize);
            BootloaderVersion = new IQVersion(image.Skip(9).Take(VersionSize).ToList(), VersionSize);
            int bootloaderLength = BitConverter.ToInt32(image, 13);
            int applicationLength = BitConverter.ToInt32(image, 17);
            int monitorLength = BitConverter.ToInt32(image, 21);
            if (bootloaderLength < 0 || applicationLength <= 0 || monitorLength < 0 ||
                (long)HeaderSize + bootloaderLength + applicationLength + monitorLength != image.Length)
            {
                throw new FormatException("Firmware image lengths do not match its size");
            }

            BootloaderBlocks = ToBlocks(image, HeaderSize, bootloaderLength, FirstBootloaderBlock, BootloaderBlockCount);
            ApplicationBlocks = ToBlocks(image, HeaderSize + bootloaderLength, applicationLength, FirstApplicationBlock, 256 - FirstApplicationBlock);
            ApplicationCRC = ApplicationBlocks.SelectMany(block => block.Buffers).SelectMany(buffer => buffer.Data)
                .Aggregate((ushort)0, FlashBlock.calcCRC16);
            if (monitorLength > 0)
            {
                MonitorFirmwareFile = new FirmwareFile(image.Skip(HeaderSize + bootloaderLength + applicationLength).ToArray());
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gadget kind the image is for
        /// </summary>
        public Iq2GadgetIdentity Identity { get; private set; }

        /// <summary>
        /// Version of the application
        /// </summary>
        public IQVersion ApplicationVersion { get; private set; }

        /// <summary>
        /// Version of the bootloader the image comes with
        /// </summary>
        public IQVersion BootloaderVersion { get; private set; }

        /// <summary>
        /// Image for the monitor channel; null when the image carries none
        /// </summary>
        public FirmwareFile MonitorFirmwareFile { get; private set; }

        /// <summary>
        /// Flash blocks of the bootloader; empty when the image carries none
        /// </summary>
        public List<FlashBlock> BootloaderBlocks { get; private set; }

        /// <summary>
        /// Flash blocks of the application
        /// </summary>
        public List<FlashBlock> ApplicationBlocks { get; private set; }

        /// <summary>
        /// CRC-16 over the bytes of all application blocks, in block order
        /// </summary>
        public ushort ApplicationCRC { get; private set; }

        #endregion

        #region Methods

        private static List<FlashBlock> ToBlocks(byte[] image, int offset, int length, int firstBlock, int maxBlocks)
        {
            int count = (length + FlashBlock.BlockSize - 1) / FlashBlock.BlockSize;
            if (count > maxBlocks)
            {
                throw new FormatException($"Firmware image part of {length} bytes does not fit into {maxBlocks} flash blocks");
            }
            List<FlashBlock> blocks = new List<FlashBlock>();
            for (int i = 0; i < count; i++)
            {
                List<byte> data = image.Skip(offset + i * FlashBlock.BlockSize).Take(Math.Min(FlashBlock.BlockSize, length - i * FlashBlock.BlockSize)).ToList();
                data.AddRange(Enumerable.Repeat((byte)0xFF, FlashBlock.BlockSize - data.Count));
                blocks.Add(new FlashBlock(data, (byte)(firstBlock + i)));
            }
            return blocks;
        }

        #endregion
    }
}
