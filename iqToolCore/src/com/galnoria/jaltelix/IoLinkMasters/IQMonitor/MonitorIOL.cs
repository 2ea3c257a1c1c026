/*
 * Relays IO-Link monitor traffic from a gadget connection to this class's own subscribers. The
 * constructor switches the gadget into monitor mode and hooks its message event. Start sends the
 * start-tracing command and then begins receiving. Stop ends receiving, then sends stop-tracing,
 * retrying once if that send fails.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.galnoria.jaltelix.Communication;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMonitor
{
    public class MonitorIOL
    {
        public enum MonitorCommands
        {
            StartTracing = 0x40,
            StopTracing = 0x41,
            ChangeBaudrate = 0x42
        };

        protected GadgetCommunication _gadgetCommunication;

        public event MessageReceivedHandler NewMessageReceived;

        public MonitorIOL(GadgetCommunication gadgetCommunication)
        {
            _gadgetCommunication = gadgetCommunication;
            _gadgetCommunication.ChangeOperateMode(IQGadgetOperatingMode.IOLMonitor);
            _gadgetCommunication.NewMessageReceived += GadgetCommunication_NewMessageReceived;
        }

        void GadgetCommunication_NewMessageReceived(IList<byte> message)
        {
            // Without subscribers the event is null, so incoming messages are dropped.
            if (NewMessageReceived != null)
                NewMessageReceived.Invoke(message);
        }

        public void Start(DataTypes.RawMessageBaudrate expectedBaudrate)
        {
            // The payload is a single byte: the baudrate enum value cast to byte.
            _gadgetCommunication.SendRecvCommand(IQCommChannel.IQMonitor, (byte) MonitorCommands.StartTracing, new List<byte>{(byte) expectedBaudrate});
            _gadgetCommunication.StartReceiving();
        }

        public void Stop()
        {
            _gadgetCommunication.StopReceiving();
            try
            {
                _gadgetCommunication.SendRecvCommand(IQCommChannel.IQMonitor, (byte)MonitorCommands.StopTracing, new List<byte>());
            }
            catch (Exception)
            {
                // Before the retry, the buffer is cleared, then cleared again after 100 ms, so
                // bytes still arriving are discarded.
                try
                {
                    _gadgetCommunication.ClearBuffer();
                    Thread.Sleep(100);
                    _gadgetCommunication.ClearBuffer();
                    _gadgetCommunication.SendRecvCommand(IQCommChannel.IQMonitor, (byte)MonitorCommands.StopTracing, new List<byte>());
                }
                catch (Exception e)
                {
                    // A second failure is only logged, so Stop never throws.
                    ActiveLogger.UILogger.Error(ModuleName.GadgetCommunication, "Failed stop monitor", e);
                }
            }
        }
    }
}
