using System;
using System.Threading;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;
using IQGadgetStandIn;
using Xunit;

namespace iqToolCore.Tests.Gadget
{
    /// <summary>
    /// Tests that talk to a gadget share the static GadgetManager, so they run one at a time.
    /// </summary>
    [CollectionDefinition("Gadget", DisableParallelization = true)]
    public class GadgetCollection
    {
    }

    /// <summary>
    /// A device stand-in on a free loopback port; disconnects the manager when disposed.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// The master polls and times out its requests (1 s) on thread pool timers. A test thread
        /// blocked in a wait can leave the pool (minimum = processor count) without a free thread
        /// for them for more than half a second, so the minimum is raised.
        /// </summary>
        static StandIn()
        {
            ThreadPool.GetMinThreads(out int workers, out int ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), ports);
        }

        public StandIn(GadgetKind kind = GadgetKind.iqLink)
        {
            Server = new StandInServer(new StandInOptions { Gadget = kind });
            Configuration = new GadgetConnectionConfiguration
            {
                LastCommunication = CommunicationTypes.EthernetPort,
                IPAddress = "127.0.0.1",
                TcpPort = Server.Start()
            };
        }

        public StandInServer Server { get; }

        public GadgetConnectionConfiguration Configuration { get; }

        public IQGadget Connect(IQGadgetOperatingMode mode = IQGadgetOperatingMode.IOLMaster)
        {
            GadgetManager.Connect(mode, Configuration);
            return GadgetManager.ActiveGadget;
        }

        public void Dispose()
        {
            GadgetManager.Disconnect();
            Server.Dispose();
        }
    }
}
