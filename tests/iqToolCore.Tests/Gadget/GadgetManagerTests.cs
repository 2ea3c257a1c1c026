/*
 * Tests the static GadgetManager's connection life cycle against a StandIn server. Connect reads
 * the gadget's identity and raises Connected, a second Connect while connected throws, and
 * Disconnect clears the active gadget and raises Disconnected. Each gadget kind gets its own
 * master class, an unreachable address leaves the manager disconnected, and a lost link
 * disconnects it without any call from the test.
 */
using System;
using System.Threading;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.Revisions.R0;
using IQGadgetStandIn;
using Xunit;

namespace iqToolCore.Tests.Gadget
{
    [Collection("Gadget")]
    public class GadgetManagerTests
    {
        [Fact]
        public void ConnectReadsIdentityAndDisconnectRaisesEvents()
        {
            using StandIn standIn = new StandIn();
            int connected = 0, disconnected = 0;
            // The counters hang on static events, so the finally block unsubscribes them;
            // otherwise later tests would still add to them.
            Action onConnected = () => connected++, onDisconnected = () => disconnected++;
            GadgetManager.Connected += onConnected;
            GadgetManager.Disconnected += onDisconnected;
            try
            {
                IQGadget gadget = standIn.Connect();

                Assert.True(GadgetManager.IsGadgetConnected);
                Assert.Equal(1, connected);
                Assert.Equal(IQGadgetID.IQLink, gadget.Identity.ID);
                Assert.Equal("258", gadget.Identity.ProductInfo.SerialNumber);
                Assert.Equal("1.2.0.0", gadget.Identity.ProductInfo.FirmwareVersion.ToString());
                Assert.Equal("3.0.0.0", gadget.Identity.BootloaderVersion.ToString());
                Assert.Equal(IQGadgetOperatingMode.IOLMaster, gadget.OperatingMode);
                // The server state records Mode 1 for this IOLMaster connection.
                Assert.Equal(1, standIn.Server.State.Mode);
                // Connecting again while a gadget is active throws.
                Assert.Throws<Exception>(() => standIn.Connect());

                GadgetManager.Disconnect();
                Assert.False(GadgetManager.IsGadgetConnected);
                Assert.False(gadget.IsConnected);
                Assert.Null(GadgetManager.ActiveGadget);
                Assert.Equal(1, disconnected);
            }
            finally
            {
                GadgetManager.Connected -= onConnected;
                GadgetManager.Disconnected -= onDisconnected;
            }
        }

        /// <summary>
        /// The StandIn server reports the GadgetKind value as the gadget ID, and the client then
        /// picks MasterR0 for iqInterface and MasterR1 for iqLink.
        /// </summary>
        [Theory]
        [InlineData(GadgetKind.iqInterface, IQGadgetID.IQinterface, Iq2GadgetIdentity.iqInterfaceR0, typeof(MasterR0))]
        [InlineData(GadgetKind.iqLink, IQGadgetID.IQLink, Iq2GadgetIdentity.iqLinkR1, typeof(MasterR1))]
        public void EachGadgetKindRunsItsOwnMaster(GadgetKind kind, IQGadgetID id, Iq2GadgetIdentity identity, Type master)
        {
            using StandIn standIn = new StandIn(kind);
            IQGadget gadget = standIn.Connect();

            Assert.Equal(id, gadget.Identity.ID);
            Assert.Equal(identity, gadget.Identity.Gadget);
            Assert.IsType(master, gadget.MasterIOL);
        }

        [Fact]
        public void UnreachableGadgetThrowsAndStaysDisconnected()
        {
            StandIn standIn = new StandIn();
            // The configuration is kept and the server disposed, so the port it names no longer
            // has a listener.
            GadgetConnectionConfiguration configuration = standIn.Configuration;
            standIn.Dispose();

            Assert.ThrowsAny<Exception>(() => GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, configuration));
            Assert.False(GadgetManager.IsGadgetConnected);
            Assert.Null(GadgetManager.ActiveGadget);
        }

        [Fact]
        public void LostLinkDisconnectsTheManager()
        {
            using StandIn standIn = new StandIn();
            standIn.Connect();

            // Stopping the server closes the client socket. The manager has to notice this and
            // disconnect by itself within 3 s, since the test makes no Disconnect call.
            standIn.Server.Stop();

            Assert.True(SpinWait.SpinUntil(() => !GadgetManager.IsGadgetConnected, 3000));
        }
    }
}
