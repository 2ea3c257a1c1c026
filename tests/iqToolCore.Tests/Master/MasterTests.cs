using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataStorage;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration;
using iqToolCore.Tests.Gadget;
using IQGadgetStandIn;
using Xunit;

namespace iqToolCore.Tests.Master
{
    /// <summary>
    /// The IO-Link master jobs through GadgetManager against the stand-in's port and device.
    /// </summary>
    [Collection("Gadget")]
    public class MasterTests
    {
        private const int WaitMS = 3000;

        /// <summary>
        /// Runs once per gadget kind; the last assert treats iqLink as R1.
        /// </summary>
        [Theory]
        [InlineData(GadgetKind.iqInterface)]
        [InlineData(GadgetKind.iqLink)]
        public void PortConfigurationReadsBackWhatIsWritten(GadgetKind kind)
        {
            using StandIn standIn = new StandIn(kind);
            standIn.Connect();
            IMasterPortConfiguration configuration = GadgetManager.ReadPortConfiguration();
            Assert.Equal(PortOperatingModeIOL.Operate, configuration.OperatingMode);

            // Written through an edited copy, as callers do.
            IMasterPortConfiguration copy = (IMasterPortConfiguration)configuration.Clone();
            // Every value set below is compared after a fresh read, so the test shows the write
            // reached the gadget and not only this object.
            copy.OperatingMode = PortOperatingModeIOL.Preoperate;
            copy.RevisionIoLink = RevisionIdIOL.V10;
            copy.InspectionLevel = InspectionLevelIOL.TypeCompatibility;
            copy.VendorIDCompability = 0x0815;
            copy.DeviceIDCompability = 0xA1B2;
            copy.SerialNummerCompability = "SN0001234";
            copy.IsNPNScanMode = true;
            copy.CycleTimeOperateMS = 300;
            GadgetManager.WritePortConfiguration(copy);
            IMasterPortConfiguration read = GadgetManager.ReadPortConfiguration();

            Assert.Equal(4, standIn.Server.State.PortMode);
            Assert.Equal((PortOperatingModeIOL.Preoperate, RevisionIdIOL.V10, InspectionLevelIOL.TypeCompatibility),
                (read.OperatingMode, read.RevisionIoLink, read.InspectionLevel));
            Assert.Equal(((ushort)0x0815, 0xA1B2u, "SN0001234"), (read.VendorIDCompability, read.DeviceIDCompability, read.SerialNummerCompability));
            // Only R1 (iqLink) configures NPN scan mode and the operate cycle time.
            bool isR1 = kind == GadgetKind.iqLink;
            // On iqInterface these read back as false and 0 even though true and 300 were written.
            Assert.Equal((isR1, isR1 ? 300 : 0), (read.IsNPNScanMode, (int)read.CycleTimeOperateMS));
        }

        [Theory]
        [InlineData(GadgetKind.iqInterface)]
        [InlineData(GadgetKind.iqLink)]
        public void PortConfigurationWriteBeforeReadThrows(GadgetKind kind)
        {
            using StandIn standIn = new StandIn(kind);
            standIn.Connect();
            // This configuration comes from the connection closed just below; writing it after
            // reconnecting must throw.
            IMasterPortConfiguration earlier = GadgetManager.ReadPortConfiguration();
            GadgetManager.Disconnect();
            standIn.Connect();

            Assert.Throws<InvalidOperationException>(() => GadgetManager.WritePortConfiguration(earlier));
        }

        [Fact]
        public void DataStorageFollowsUpdateStateAndClear()
        {
            using StandIn standIn = new StandIn();
            standIn.Connect();
            // Each check reads the configuration anew, so every state comes from the gadget.
            Func<DataStorageIoLinkStates> readState = () => GadgetManager.ReadPortConfiguration().DataStorage.DSState;

            GadgetManager.ReadPortConfiguration().DataStorage.UpdateState(DataStorageIoLinkStates.Backup);
            Assert.Equal(DataStorageIoLinkStates.Backup, readState());
            Assert.True(SpinWait.SpinUntil(() => standIn.Server.State.DataStorageCount > 0, WaitMS));
            GadgetManager.ReadPortConfiguration().DataStorage.UpdateState(DataStorageIoLinkStates.Restore);
            Assert.Equal(DataStorageIoLinkStates.Restore, readState());
            GadgetManager.ReadPortConfiguration().DataStorage.UpdateState(DataStorageIoLinkStates.Disabled);
            Assert.Equal(DataStorageIoLinkStates.Disabled, readState());

            GadgetManager.ReadPortConfiguration().DataStorage.Clear();
            Assert.Equal(0, standIn.Server.State.DataStorageCount);
            Assert.Equal(DataStorageIoLinkStates.Disabled, readState());
        }

        [Fact]
        public void DataStorageActiveWithoutUploadOrDownloadIsWrittenDisabled()
        {
            using StandIn standIn = new StandIn();
            standIn.Connect();
            // Activation enabled (0) while upload and download stay disabled.
            standIn.Server.State.Handle(0, 0x02, new byte[] { 60, 0 });

            Assert.Equal(DataStorageIoLinkStates.Disabled, GadgetManager.ReadPortConfiguration().DataStorage.DSState);
            Assert.Equal(new byte[] { 0, 1 }, standIn.Server.State.Handle(0, 0x01, new byte[] { 60 }));
        }

        [Fact]
        public void SetPortModeRaisesStateChangeFromOldToNewState()
        {
            using StandIn standIn = new StandIn();
            IMasterIOL master = standIn.Connect().MasterIOL;
            // Waiting for Operate first makes the first recorded change start from Operate.
            Assert.True(SpinWait.SpinUntil(() => master.PortState == PortOperatingModeIOL.Operate, WaitMS));
            ConcurrentQueue<(PortOperatingModeIOL, PortOperatingModeIOL)> changes = new ConcurrentQueue<(PortOperatingModeIOL, PortOperatingModeIOL)>();
            // The handler may run on another thread, hence the concurrent queue.
            master.IOLStateChanged += (oldState, newState) => changes.Enqueue((oldState, newState));

            master.SetPortMode(PortOperatingModeIOL.Preoperate);

            Assert.True(SpinWait.SpinUntil(() => changes.Count > 0, WaitMS));
            Assert.Equal((PortOperatingModeIOL.Operate, PortOperatingModeIOL.Preoperate), changes.First());
            Assert.Equal(PortOperatingModeIOL.Preoperate, master.PortState);
        }

        [Fact]
        public void StatusPollingGoesOnAfterARefusedPoll()
        {
            using StandIn standIn = new StandIn();
            IMasterIOL master = standIn.Connect().MasterIOL;
            Assert.True(SpinWait.SpinUntil(() => master.PortState == PortOperatingModeIOL.Operate, WaitMS));

            // In monitor mode (4) the gadget refuses the status request; then back to master mode (1).
            standIn.Server.State.Handle(0, 0x02, new byte[] { 1, 4 });
            // The pause gives status polling time to meet the refusal before master mode is
            // restored.
            Thread.Sleep(300);
            standIn.Server.State.Handle(0, 0x02, new byte[] { 1, 1 });
            master.SetPortMode(PortOperatingModeIOL.Preoperate);

            // Reaching Preoperate shows the polling went on after the refused request.
            Assert.True(SpinWait.SpinUntil(() => master.PortState == PortOperatingModeIOL.Preoperate, WaitMS));
        }

        [Fact]
        public void IsduReadAndWriteAnswerThroughTheirResponses()
        {
            using StandIn standIn = new StandIn();
            IMasterIOL master = standIn.Connect().MasterIOL;
            IList<byte> read = null;
            using ManualResetEventSlim written = new ManualResetEventSlim(), answered = new ManualResetEventSlim();
            master.ODReadRsp += data => { read = data; answered.Set(); };
            master.ODWriteRsp += written.Set;

            // Index 0x12 answers with the product name, the same string the monitor test finds
            // among its ISDUs.
            master.ODReadReq(0x12, 0);
            Assert.True(answered.Wait(WaitMS));
            Assert.Equal("Counter Sensor CS-2", Encoding.ASCII.GetString(read.ToArray()));

            master.ODWriteReq(0x18, 0, Encoding.ASCII.GetBytes("Tank 7"));
            Assert.True(written.Wait(WaitMS));
            // Reset so the next Wait sees only the answer to the second read, not the earlier Set.
            answered.Reset();
            master.ODReadReq(0x18, 0);
            Assert.True(answered.Wait(WaitMS));
            Assert.Equal("Tank 7", Encoding.ASCII.GetString(read.ToArray()));
        }

        [Fact]
        public void RejectedIsduReadAndWriteReportTheIsduError()
        {
            using StandIn standIn = new StandIn();
            IMasterIOL master = standIn.Connect().MasterIOL;
            ConcurrentQueue<(string, ushort, string)> errors = new ConcurrentQueue<(string, ushort, string)>();
            master.ODReadErrRsp += (code, message) => errors.Enqueue(("read", code, message));
            master.ODWriteErrRsp += (code, message) => errors.Enqueue(("write", code, message));

            master.ODReadReq(0x99, 0);
            // The write is issued only once the read's error has arrived and no request is active,
            // so each error belongs to its own request.
            Assert.True(SpinWait.SpinUntil(() => errors.Count == 1 && !master.IsODReqActive, WaitMS));
            master.ODWriteReq(0x10, 0, new byte[] { 0x41 });
            Assert.True(SpinWait.SpinUntil(() => errors.Count == 2, WaitMS));

            // The errors must come in request order, read then write, each with its code and text.
            Assert.Equal(new[]
            {
                ("read", (ushort)0x8011, "IO-Link ISDU error 0x8011 (index not available)"),
                ("write", (ushort)0x8023, "IO-Link ISDU error 0x8023 (access denied)")
            }, errors);
        }

        [Fact]
        public void ProcessDataInFollowsTheDeviceAndOutReachesIt()
        {
            using StandIn standIn = new StandIn();
            IMasterIOL master = standIn.Connect().MasterIOL;
            ConcurrentQueue<(int, int)> pdIn = new ConcurrentQueue<(int, int)>();
            master.PDInChanged += () => pdIn.Enqueue((master.PDIn[0] << 8 | master.PDIn[1], standIn.Server.State.PdInCounter));
            Assert.True(SpinWait.SpinUntil(() => pdIn.Count >= 3, WaitMS));
            Assert.All(pdIn.ToArray(), p => Assert.Equal(p.Item2, p.Item1));
            Assert.True(master.IsPDInValid);

            using ManualResetEventSlim taken = new ManualResetEventSlim(), validated = new ManualResetEventSlim();
            master.PDOutChanged += taken.Set;
            master.PDOutValidChanged += validated.Set;
            // PD out is set before its validity, and each step waits for its own changed event.
            master.PDOut = new List<byte> { 0x12, 0x34 };
            Assert.True(taken.Wait(WaitMS));
            master.PDOutValidity = true;
            Assert.True(validated.Wait(WaitMS));

            Assert.Equal(new byte[] { 0x12, 0x34 }, standIn.Server.State.PdOut);
            Assert.Equal(new byte[] { 0x12, 0x34 }, master.PDOut);
            Assert.True(standIn.Server.State.PdOutValid);
            Assert.True(master.PDOutValidity);
        }

        [Fact]
        public void PortLeavingOperateRaisesCommLostAndReturningANewDeviceEvent()
        {
            using StandIn standIn = new StandIn();
            IMasterIOL master = standIn.Connect().MasterIOL;
            using ManualResetEventSlim commLost = new ManualResetEventSlim();
            ConcurrentQueue<int> events = new ConcurrentQueue<int>();
            master.DeviceIolCommLost += commLost.Set;
            master.IOLinkEvent += iolEvent => events.Enqueue(iolEvent.Code);

            // Leaving Operate for Inactive raises DeviceIolCommLost; returning to Operate must
            // produce exactly one IO-Link event, with code 0xFF21.
            master.SetPortMode(PortOperatingModeIOL.Inactive);
            Assert.True(commLost.Wait(WaitMS));
            master.SetPortMode(PortOperatingModeIOL.Operate);

            Assert.True(SpinWait.SpinUntil(() => events.Count > 0, WaitMS));
            Assert.Equal(new[] { 0xFF21 }, events);
        }

        [Theory]
        [InlineData(GadgetKind.iqInterface)]
        [InlineData(GadgetKind.iqLink)]
        public void SwitchDevicePowerReachesTheDeviceOnBothRevisions(GadgetKind kind)
        {
            using StandIn standIn = new StandIn(kind);
            IMasterIOL master = standIn.Connect().MasterIOL;
            Assert.True(master.IsDevicePowered);

            // The power flags are checked right after the call, with no wait, on both sides; only
            // the port's move to CheckFault is waited for.
            master.SwitchDevicePower(false);
            Assert.Equal((false, false), (master.IsDevicePowered, standIn.Server.State.DevicePowered));
            Assert.True(SpinWait.SpinUntil(() => master.PortState == PortOperatingModeIOL.CheckFault, WaitMS));

            master.SwitchDevicePower(true);
            Assert.Equal((true, true), (master.IsDevicePowered, standIn.Server.State.DevicePowered));
        }

        [Fact]
        public void VersionsAndTheConnectedDeviceComeFromTheMaster()
        {
            using StandIn standIn = new StandIn();
            MasterBaseIOL master = (MasterBaseIOL)standIn.Connect().MasterIOL;
            var device = master.ActiveDevice;

            Assert.Equal(("1.2.0.0", "1.1"), (master.FirmwareVersion.ToString(), master.StackVersion.ToString()));
            Assert.Equal(((ushort)0x0815, 0xA1B2u, (ushort)0x0001, "SN0001234", RevisionIdIOL.V11),
                (device.VendorID, device.DeviceID, device.FunctionID, device.SerialNumber, device.RevisionID));
            Assert.Equal((2.3, "2 Byte", "2 Byte", BaudrateIOL.COM2), (device.MinCycleTimeMS, device.PDInLength.ToString(), device.PDOutLength.ToString(), device.Baudrate));
            Assert.Equal((true, true, false), (device.IsISDUSupported, device.IsSIOSupported, device.IsInterleaveMode));
        }
    }
}
