using System;
using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader
{
    /// <summary>
    /// Flashes firmware images and single flash pages into a connected gadget. Commands are those
    /// documented in <see cref="GadgetCommunication"/> (0x30 to 0x34), sent on IQInterface for the
    /// application and on IQMonitor for the monitor image.
    /// </summary>
    public class IQBootloader
    {
        #region Constants

        private const byte StartDownloadCommand = 0x30;
        private const byte LoadBufferCommand = 0x31;
        private const byte WritePageCommand = 0x32;
        private const byte ApplicationCrcCommand = 0x33;
        private const byte ResetCommand = 0x34;
        private const ModuleName _currentModule = ModuleName.GadgetCommunication;

        #endregion

        #region Fields

        private readonly GadgetCommunication _gadgetCommunication;
        private readonly IQGadgetIdentity _identity;

        #endregion

        #region Constructor

        /// <summary>
        /// Bootloader of the gadget behind the given link
        /// </summary>
        public IQBootloader(GadgetCommunication gadgetCommunication, IQGadgetIdentity identity)
        {
            _gadgetCommunication = gadgetCommunication;
            _identity = identity;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Downloads an image: the application blocks, preceded by the bootloader blocks when
        /// forceBootloaderUpdate is set. The monitor image, and any image on a bootloader before
        /// 3.0, is checked against its CRC at the end and installed by the gadget at once; from
        /// bootloader 3.0 on the application waits for WriteApplCrc and resetIQI.
        /// </summary>
        /// <param name="channel">IQInterface for the application, IQMonitor for the monitor image</param>
        /// <param name="file">Image</param>
        /// <param name="forceBootloaderUpdate">Also replace the gadget's bootloader by the image's</param>
        /// <param name="progress">Receives one step per flash block</param>
        /// <param name="bootloaderVersion">Version of the gadget's bootloader</param>
        /// <exception cref="InvalidOperationException">The gadget refuses the image or a page</exception>
        public void updateFirmware(IQCommChannel channel, FirmwareFile file, bool forceBootloaderUpdate, IOperationProgress progress, IQVersion bootloaderVersion)
        {
            if (forceBootloaderUpdate && file.BootloaderBlocks.Count == 0)
            {
                throw new InvalidOperationException("The firmware image carries no bootloader");
            }
            List<FlashBlock> blocks = forceBootloaderUpdate
                ? file.BootloaderBlocks.Concat(file.ApplicationBlocks).ToList()
                : file.ApplicationBlocks;
            ActiveLogger.Debug(_currentModule, $"Firmware {file.ApplicationVersion} to {channel}: {blocks.Count} blocks");

            List<byte> start = new List<byte> { (byte)file.Identity, (byte)(forceBootloaderUpdate ? 1 : 0) };
            start.AddRange(file.ApplicationVersion.ToList());
            start.AddRange(file.BootloaderVersion.ToList());
            _gadgetCommunication.SendRecvCommand(channel, StartDownloadCommand, start);

            progress.Init("Firmware update " + channel, (ulong)blocks.Count);
            foreach (FlashBlock block in blocks)
            {
                UpdateFirmwarePage(channel, _identity.ID, file.Identity, block, _identity.ProductInfo.HardwareVersion,
                    _identity.ProductInfo.FirmwareVersion, bootloaderVersion);
                progress.Next();
            }

            if (channel == IQCommChannel.IQMonitor || !bootloaderVersion.IsEqualOrGreater(3, 0, 0, 0))
            {
                WriteApplCrc(channel, file);
            }
        }

        /// <summary>
        /// Writes one flash page: its buffers, then the page with its CRC, which the gadget checks
        /// before it programs the page. The versions are not part of the page frames.
        /// </summary>
        /// <param name="channel">IQInterface or IQMonitor</param>
        /// <param name="gadgetID">Product ID the page is for</param>
        /// <param name="identity">Gadget kind the page is for</param>
        /// <param name="block">Page</param>
        /// <param name="hwVersion">Hardware version of the gadget</param>
        /// <param name="fwVersion">Firmware version of the gadget</param>
        /// <param name="bootloaderVersion">Bootloader version of the gadget</param>
        /// <exception cref="InvalidOperationException">The gadget refuses the page (error 5: wrong CRC)</exception>
        public void UpdateFirmwarePage(IQCommChannel channel, IQGadgetID gadgetID, Iq2GadgetIdentity identity, FlashBlock block,
            IQVersion hwVersion, IQVersion fwVersion, IQVersion bootloaderVersion)
        {
            for (int i = 0; i < block.Buffers.Count; i++)
            {
                List<byte> payload = new List<byte> { block.BlockNumber, (byte)i };
                payload.AddRange(block.Buffers[i].Data);
                _gadgetCommunication.SendRecvCommand(channel, LoadBufferCommand, payload);
            }
            _gadgetCommunication.SendRecvCommand(channel, WritePageCommand,
                new List<byte> { (byte)gadgetID, (byte)identity, block.BlockNumber, (byte)block.CRC, (byte)(block.CRC >> 8) });
        }

        /// <summary>
        /// Has the gadget check the downloaded application against the image's CRC
        /// </summary>
        /// <exception cref="InvalidOperationException">The download does not match (error 5)</exception>
        public void WriteApplCrc(IQCommChannel channel, FirmwareFile file)
        {
            _gadgetCommunication.SendRecvCommand(channel, ApplicationCrcCommand,
                new List<byte> { (byte)file.ApplicationCRC, (byte)(file.ApplicationCRC >> 8) });
        }

        /// <summary>
        /// Resets the gadget. A checked application is installed then: until it runs, the gadget
        /// reports IQParIQIOperMode 3.
        /// </summary>
        public void resetIQI(IQCommChannel channel)
        {
            _gadgetCommunication.SendRecvCommand(channel, ResetCommand, new List<byte>());
        }

        #endregion
    }
}
