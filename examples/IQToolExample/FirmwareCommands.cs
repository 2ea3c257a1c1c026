/*
 * Rewrites a gadget's flash and its stored product information over the connection set up in Main.
 * Flash reads the image file and connects in IO-Link master mode. It checks the gadget against the
 * image and may write meta information first. It then sends the application and an optional
 * monitor image through the bootloader. Newer bootloaders finish with a CRC write and a reset,
 * whose success shows as the gadget leaving master mode. MetaInfo writes the current product
 * information back with only the serial number replaced, and both use Reconnect so later reads
 * come from a new session.
 */
using System;
using System.IO;
using System.Threading;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader;
using com.galnoria.jaltelix.ProductionLib.MetaInfo;
using com.galnoria.jaltelix.Utils;

namespace IQToolExample
{
    public static partial class Program
    {
        /// <summary>
        /// Flashes an image the way the Firmware Update program does: meta information (iqLink, or
        /// firmware 2.1 and newer), the application, the monitor image, then, from bootloader 3.0
        /// on, the application CRC and the reset, after which the gadget installs the image.
        /// </summary>
        private static void Flash(string imagePath)
        {
            // The whole image is loaded into memory, and the versions and optional monitor image
            // printed next come from it before the gadget is contacted.
            FirmwareFile firmwareFile = new FirmwareFile(File.ReadAllBytes(imagePath));
            Console.WriteLine($"image: {firmwareFile.Identity} {firmwareFile.ApplicationVersion}, bootloader {firmwareFile.BootloaderVersion}, " +
                              "monitor image " + (firmwareFile.MonitorFirmwareFile?.ApplicationVersion.ToString() ?? "none"));
            GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, _configuration);
            IQGadgetIdentity identity = GadgetManager.ActiveGadget.Identity;
            // True whenever the gadget's bootloader version differs from the image's in either
            // direction, e.g. gadget 2.0 against image 3.0; only the application pass gets it,
            // while the monitor pass always uses false.
            bool forceBootloaderUpdate = !identity.BootloaderVersion.IsEqual(firmwareFile.BootloaderVersion);
            // An iqInterfaceR0 gadget is rejected before anything is written when either its
            // hardware or its firmware is below the minimum; other gadget types skip this check.
            if (identity.Gadget == Iq2GadgetIdentity.iqInterfaceR0 &&
                (!identity.ProductInfo.HardwareVersion.IsEqualOrGreater(3, 0, 0, 0) || !identity.ProductInfo.FirmwareVersion.IsEqualOrGreater(1, 1, 3, 1)))
            {
                throw new Exception("firmware update needs hardware 3.0 and firmware 1.1.3.1 or newer");
            }
            if (identity.Gadget == Iq2GadgetIdentity.iqLinkR1 || identity.ProductInfo.FirmwareVersion.IsEqualOrGreater(2, 1, 0, 0))
            {
                new MetaInfoProvider(GadgetManager.ActiveGadget).WriteMetaInfo(IQCommChannel.IQInterface, identity.ID, identity.Gadget,
                    identity.ProductInfo, identity.BootloaderVersion);
                // The bootloader version passed to both update calls below is read from the active
                // gadget after this reconnect.
                Reconnect(1000);
            }

            // One progress object serves both passes; its Init resets the task name and counters,
            // so a pass that calls Init starts again from zero.
            ConsoleProgress progress = new ConsoleProgress();
            GadgetManager.ActiveGadget.Bootloader.updateFirmware(IQCommChannel.IQInterface, firmwareFile, forceBootloaderUpdate, progress,
                GadgetManager.ActiveGadget.Identity.BootloaderVersion);
            // Images without an embedded monitor image flash only the application over the
            // IQInterface channel.
            if (firmwareFile.MonitorFirmwareFile != null)
            {
                GadgetManager.ActiveGadget.Bootloader.updateFirmware(IQCommChannel.IQMonitor, firmwareFile.MonitorFirmwareFile, false, progress,
                    GadgetManager.ActiveGadget.Identity.BootloaderVersion);
            }
            // The mode checked next is read from this new connection.
            Reconnect(4000);

            if (GadgetManager.ActiveGadget.OperatingMode == IQGadgetOperatingMode.IOLMaster &&
                GadgetManager.ActiveGadget.Identity.BootloaderVersion.IsEqualOrGreater(3, 0, 0, 0))
            {
                GadgetManager.ActiveGadget.Bootloader.WriteApplCrc(IQCommChannel.IQInterface, firmwareFile);
                GadgetManager.ActiveGadget.Bootloader.resetIQI(IQCommChannel.IQInterface);
                Reconnect(4000);
                // After the reset the gadget should report another mode, so still being in master
                // mode after the 4-second wait counts as failure and reaches Main as an error.
                if (GadgetManager.ActiveGadget.OperatingMode == IQGadgetOperatingMode.IOLMaster)
                {
                    throw new Exception("firmware update was not successful");
                }
            }
            Console.WriteLine($"flashed; the gadget reports mode {GadgetManager.ActiveGadget.OperatingMode} while it installs the image");
        }

        /// <summary>
        /// Writes the gadget's product information with another serial number into its meta-info
        /// page, then reconnects and shows what the gadget reports
        /// </summary>
        private static void MetaInfo(string serialNumber)
        {
            GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, _configuration);
            IQGadgetIdentity identity = GadgetManager.ActiveGadget.Identity;
            IQProductInfo productInfo = identity.ProductInfo;
            productInfo.SerialNumber = serialNumber;
            new MetaInfoProvider(GadgetManager.ActiveGadget).WriteMetaInfo(IQCommChannel.IQInterface, identity.ID, identity.Gadget,
                productInfo, identity.BootloaderVersion);
            Reconnect(1000);
            Console.WriteLine($"serial:     {GadgetManager.ActiveGadget.Identity.ProductInfo.SerialNumber}");
        }

        /// <summary>
        /// Callers pass the pause in milliseconds: 1000 after meta-info writes and 4000 after
        /// flashing and resets. Every connection uses master mode and the shared _configuration.
        /// </summary>
        private static void Reconnect(int waitMS)
        {
            GadgetManager.Disconnect();
            Thread.Sleep(waitMS);
            GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, _configuration);
        }

        /// <summary>
        /// Prints the progress of a flash pass
        /// </summary>
        private sealed class ConsoleProgress : IOperationProgress
        {
            /// <summary>
            /// Task name, expected step count and steps done for the current pass; Init sets all
            /// three.
            /// </summary>
            private string _taskName;
            private ulong _steps, _done;

            public bool IsCanceled { get; set; }

            public void Init(string taskName)
            {
                Init(taskName, 0);
            }

            public void Init(string taskName, ulong actionsQuantity)
            {
                _taskName = taskName;
                _steps = actionsQuantity;
                _done = 0;
            }

            public void Report(int percentProcessed, string message = "")
            {
                Console.WriteLine($"{_taskName}: {percentProcessed} % {message}");
            }

            public void Next(string message = "")
            {
                _done++;
                // Percent is steps done times 100 divided by the expected count in integer
                // arithmetic, e.g. 3 of 4 gives 300 / 4 = 75. With a count of 0, as from the
                // one-argument Init, the divisor becomes 1 and the figure is steps times 100.
                Report((int)(_done * 100 / Math.Max(_steps, 1)), message);
            }
        }
    }
}
