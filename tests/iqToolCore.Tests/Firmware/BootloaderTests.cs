/*
 * Drives firmware download, page writes, the application CRC commit and meta info writes through a
 * gadget's bootloader against a StandIn server. After each step the tests reconnect to see what
 * the gadget reports. The server's GadgetState outlives client connections, so a reconnect shows
 * what earlier commands changed. Progress records the last percent reported, and Reconnect drops
 * the static GadgetManager's connection before opening a new one.
 */
using System;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader;
using com.galnoria.jaltelix.ProductionLib.MetaInfo;
using com.galnoria.jaltelix.Utils;
using iqToolCore.Tests.Gadget;
using Xunit;

namespace iqToolCore.Tests.Firmware
{
    [Collection("Gadget")]
    public class BootloaderTests
    {
        /// <summary>
        /// Next counts finished steps against the total set by Init and reports done * 100 / steps,
        /// so after 4 of 4 steps Percent is 100.
        /// </summary>
        private sealed class Progress : IOperationProgress
        {
            public int Percent;
            private ulong _steps, _done;
            public bool IsCanceled { get; set; }
            public void Init(string taskName) => Init(taskName, 1);
            public void Init(string taskName, ulong actionsQuantity) { _steps = actionsQuantity; _done = 0; }
            public void Report(int percentProcessed, string message = "") => Percent = percentProcessed;
            public void Next(string message = "") => Report((int)(++_done * 100 / _steps));
        }

        private static IQGadget Reconnect(StandIn standIn)
        {
            // GadgetManager throws on a second Connect while a gadget is active (see
            // GadgetManagerTests), so the old connection is dropped first.
            GadgetManager.Disconnect();
            return standIn.Connect();
        }

        [Fact]
        public void UpdateSequenceInstallsTheImage()
        {
            using StandIn standIn = new StandIn();
            FirmwareFile file = new FirmwareFile(FirmwareFileTests.Shipped("iqLink_1.3.0.0.bin"));
            IQGadget gadget = standIn.Connect();
            Progress progress = new Progress();

            // Sends the application image over the interface channel; a last report of 100 percent
            // means every step ran.
            gadget.Bootloader.updateFirmware(IQCommChannel.IQInterface, file, false, progress, gadget.Identity.BootloaderVersion);
            Assert.Equal(100, progress.Percent);
            // The monitor image nested in the file goes over the monitor channel, and the server
            // state then holds its version 1.1.0.0.
            gadget.Bootloader.updateFirmware(IQCommChannel.IQMonitor, file.MonitorFirmwareFile, false, progress, gadget.Identity.BootloaderVersion);
            Assert.Equal(new Version(1, 1, 0, 0), standIn.Server.State.MonitorFirmware);
            gadget = Reconnect(standIn);
            Assert.Equal(IQGadgetOperatingMode.IOLMaster, gadget.OperatingMode);
            // After the downloads alone, the gadget still reports 1.2.0.0.
            Assert.Equal("1.2.0.0", gadget.Identity.ProductInfo.FirmwareVersion.ToString());

            // After WriteApplCrc and resetIQI, the next connection reports OperatingMode NotSet
            // and the server state holds Mode 3.
            gadget.Bootloader.WriteApplCrc(IQCommChannel.IQInterface, file);
            gadget.Bootloader.resetIQI(IQCommChannel.IQInterface);
            gadget = Reconnect(standIn);
            Assert.Equal(IQGadgetOperatingMode.NotSet, gadget.OperatingMode);
            Assert.Equal(3, standIn.Server.State.Mode);

            // A second reconnect reaches IOLMaster again, now reporting the new version 1.3.0.0.
            gadget = Reconnect(standIn);
            Assert.Equal(IQGadgetOperatingMode.IOLMaster, gadget.OperatingMode);
            Assert.Equal("1.3.0.0", gadget.Identity.ProductInfo.FirmwareVersion.ToString());
        }

        [Fact]
        public void CorruptedPageOrDownloadIsRefused()
        {
            using StandIn standIn = new StandIn();
            IQGadget gadget = standIn.Connect();
            FirmwareFile file = new FirmwareFile(FirmwareFileTests.Shipped("iqLink_1.3.0.0.bin"));
            gadget.Bootloader.updateFirmware(IQCommChannel.IQInterface, file, false, new Progress(), gadget.Identity.BootloaderVersion);
            FlashBlock block = file.ApplicationBlocks[1];
            // One data bit is flipped without recomputing the block CRC, so the page write below
            // is refused with error 5.
            block.Buffers[2].Data[7] ^= 0x01;

            InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => gadget.Bootloader.UpdateFirmwarePage(
                IQCommChannel.IQInterface, gadget.Identity.ID, gadget.Identity.Gadget, block, null, null, gadget.Identity.BootloaderVersion));
            Assert.EndsWith("error 5", refused.Message);

            // Once the block CRC is recomputed, the page write is accepted, yet the WriteApplCrc
            // that follows is still refused with error 5.
            block.calcBlockCRC();
            gadget.Bootloader.UpdateFirmwarePage(IQCommChannel.IQInterface, gadget.Identity.ID, gadget.Identity.Gadget, block, null, null,
                gadget.Identity.BootloaderVersion);
            refused = Assert.Throws<InvalidOperationException>(() => gadget.Bootloader.WriteApplCrc(IQCommChannel.IQInterface, file));
            Assert.EndsWith("error 5", refused.Message);
        }

        [Fact]
        public void MetaInfoChangesTheReportedProductInfo()
        {
            using StandIn standIn = new StandIn();
            IQGadget gadget = standIn.Connect();
            IQProductInfo productInfo = gadget.Identity.ProductInfo;
            // The serial number and trigger flag are changed on the product info read from the
            // gadget and written as meta info. After a reconnect the gadget reports both changes,
            // while the hardware version stays 3.0.
            productInfo.SerialNumber = "4711";
            productInfo.HasTrigger = true;

            new MetaInfoProvider(gadget).WriteMetaInfo(IQCommChannel.IQInterface, gadget.Identity.ID, gadget.Identity.Gadget, productInfo,
                gadget.Identity.BootloaderVersion);
            gadget = Reconnect(standIn);

            Assert.Equal("4711", gadget.Identity.ProductInfo.SerialNumber);
            Assert.True(gadget.Identity.ProductInfo.HasTrigger);
            Assert.Equal("3.0", gadget.Identity.ProductInfo.HardwareVersion.ToString());
        }

        [Fact]
        public void ZeroSerialNumberIsRefusedBeforeWriting()
        {
            using StandIn standIn = new StandIn();
            IQGadget gadget = standIn.Connect();
            IQProductInfo productInfo = gadget.Identity.ProductInfo;
            // A zero serial makes WriteMetaInfo throw ArgumentOutOfRangeException. The reconnect
            // still shows serial 258, so nothing reached the gadget.
            productInfo.SerialNumber = "0";

            Assert.Throws<ArgumentOutOfRangeException>(() => new MetaInfoProvider(gadget).WriteMetaInfo(IQCommChannel.IQInterface,
                gadget.Identity.ID, gadget.Identity.Gadget, productInfo, gadget.Identity.BootloaderVersion));

            Assert.Equal("258", Reconnect(standIn).Identity.ProductInfo.SerialNumber);
        }
    }
}
