using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using com.galnoria.jaltelix.Communication;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;
using com.galnoria.jaltelix.IoLinkMasters.IQCommunicators;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.Gadget
{
    /// <summary>
    /// Link to one gadget over TCP (EthernetPort) or a serial port (SerialPort). Both carry the
    /// same frames, in both directions:
    /// <code>
    /// 0xA5 | LEN lo | LEN hi | CHANNEL | COMMAND | DATA (LEN - 2 bytes) | CHK
    /// </code>
    /// LEN is little-endian and counts CHANNEL, COMMAND and DATA. CHK is the XOR of every byte
    /// from LEN lo to the last DATA byte. CHANNEL is an <see cref="IQCommChannel"/> value.
    /// <list type="bullet">
    /// <item>A request's DATA is its payload. The gadget answers each request with one frame of
    /// the same CHANNEL and COMMAND whose DATA is a status byte followed by the reply; status 0
    /// is success, any other value an error (1 unknown command, 2 unknown parameter, 3 bad
    /// length or value, 4 not allowed in the current mode, 5 CRC error, 6 busy).</item>
    /// <item>Parameters: command 0x01 [number] reads a parameter's bytes, 0x02 [number, bytes]
    /// writes them. Numbers are the positions of <see cref="IQInterfaceParamValues"/>.</item>
    /// <item>Bootloader, on IQInterface for the application and IQMonitor for the monitor image
    /// (flash pages of 1024 bytes, CRCs are CRC-16/XMODEM, low byte first): 0x30 [identity,
    /// flags, application version (4), bootloader version (4)] starts a download (flags bit 0:
    /// bootloader pages come too); 0x31 [page, buffer, up to 256 bytes] loads a buffer of a page;
    /// 0x32 [gadget ID, identity, page, CRC] programs the loaded page if its CRC matches (page 13,
    /// the meta-info page, needs no download); 0x33 [CRC] checks the downloaded application
    /// (pages 16 and up); 0x34 [] resets the gadget, which then installs a checked application
    /// and reports IQParIQIOperMode 3 until it runs it.</item>
    /// <item>A frame on the IQMonitor channel with command 0x80 is unsolicited: its DATA is one
    /// raw monitor frame, without a status byte.</item>
    /// </list>
    /// Requests are serialised, so the class may be called from several threads at once.
    /// </summary>
    public class GadgetCommunication : IDisposable
    {
        #region Constants

        private const byte StartOfFrame = 0xA5;
        private const byte GetParameterCommand = 0x01;
        private const byte SetParameterCommand = 0x02;
        private const byte MonitorFrameCommand = 0x80;
        private const int ResponseTimeoutMS = 1000;

        #endregion

        #region Fields

        private readonly object _requestLock = new object();
        private readonly BlockingCollection<List<byte>> _responses = new BlockingCollection<List<byte>>();
        private readonly Stream _stream;
        private readonly IDisposable _link;
        private readonly Thread _readerThread;
        private volatile bool _isReceiving;

        #endregion

        #region Constructor

        /// <summary>
        /// Opens the link the configuration selects
        /// </summary>
        /// <param name="configuration">Connection configuration</param>
        public GadgetCommunication(IGadgetConnectionConfiguration configuration)
        {
            if (configuration.LastCommunication == CommunicationTypes.EthernetPort)
            {
                TcpClient client = new TcpClient();
                if (!client.ConnectAsync(configuration.IPAddress, configuration.TcpPort).Wait(ResponseTimeoutMS * 3))
                {
                    client.Dispose();
                    throw new IOException($"No gadget answers at {configuration.IPAddress}:{configuration.TcpPort}");
                }
                client.NoDelay = true;
                _link = client;
                _stream = client.GetStream();
            }
            else
            {
                SerialPort port = new SerialPort(configuration.SerialPortName, 115200);
                port.Open();
                _link = port;
                _stream = port.BaseStream;
            }

            IsConnected = true;
            _readerThread = new Thread(ReadFrames) { IsBackground = true, Name = "GadgetCommunication" };
            _readerThread.Start();
        }

        #endregion

        #region Events and properties

        /// <summary>
        /// Raised for every raw monitor frame while receiving is on
        /// </summary>
        public event MessageReceivedHandler NewMessageReceived;

        /// <summary>
        /// Raised once when the link is lost or closed
        /// </summary>
        public event Action LinkClosed;

        /// <summary>
        /// Mode the gadget is in
        /// </summary>
        public IQGadgetOperatingMode CurrentMode { get; set; }

        /// <summary>
        /// True until the link is lost or closed
        /// </summary>
        public bool IsConnected { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Switches the gadget into another operating mode
        /// </summary>
        public void ChangeOperateMode(IQGadgetOperatingMode mode)
        {
            WriteIQParameter(IQInterfaceParamValues.IQParIQIOperMode, mode.GetValue<byte>(), false);
            CurrentMode = mode;
        }

        /// <summary>
        /// Starts passing unsolicited monitor frames to NewMessageReceived
        /// </summary>
        public void StartReceiving()
        {
            _isReceiving = true;
        }

        /// <summary>
        /// Stops passing unsolicited monitor frames; those arriving later are dropped
        /// </summary>
        public void StopReceiving()
        {
            _isReceiving = false;
        }

        /// <summary>
        /// Drops replies that arrived after their request had timed out
        /// </summary>
        public void ClearBuffer()
        {
            while (_responses.TryTake(out _))
            {
            }
        }

        /// <summary>
        /// Sends a command and waits for its reply
        /// </summary>
        /// <param name="channel">Channel</param>
        /// <param name="command">Command</param>
        /// <param name="payload">Payload</param>
        /// <returns>Reply without its status byte</returns>
        /// <exception cref="IOException">The link is closed or the gadget does not answer</exception>
        /// <exception cref="InvalidOperationException">The gadget answers with an error status</exception>
        public IList<byte> SendRecvCommand(IQCommChannel channel, byte command, List<byte> payload)
        {
            lock (_requestLock)
            {
                if (!IsConnected)
                    throw new IOException("Gadget is not connected");
                ClearBuffer();

                List<byte> frame = new List<byte> { (byte)(payload.Count + 2), (byte)((payload.Count + 2) >> 8), (byte)channel, command };
                frame.AddRange(payload);
                frame.Add(frame.Aggregate((byte)0, (chk, b) => (byte)(chk ^ b)));
                frame.Insert(0, StartOfFrame);
                try
                {
                    _stream.Write(frame.ToArray(), 0, frame.Count);
                }
                catch (Exception exception)
                {
                    CloseLink();
                    throw new IOException("Gadget link is lost", exception);
                }

                while (true)
                {
                    if (!_responses.TryTake(out List<byte> response, ResponseTimeoutMS))
                        throw new IOException($"Gadget does not answer command 0x{command:X2} on {channel}");
                    if (response.Count == 0)
                        throw new IOException("Gadget link is lost");
                    if (response[0] != (byte)channel || response[1] != command || response.Count < 3)
                        continue;
                    if (response[2] != 0)
                        throw new InvalidOperationException(
                            $"Gadget refuses command 0x{command:X2} on {channel}: error {response[2]}");
                    return response.GetRange(3, response.Count - 3);
                }
            }
        }

        /// <summary>
        /// Reads a parameter's bytes as the gadget sends them
        /// </summary>
        public IList<byte> ReadIQParameter(IQBaseParameter parameter)
        {
            return SendRecvCommand(parameter.Channel, GetParameterCommand, new List<byte> { parameter.Number });
        }

        /// <summary>
        /// Writes a parameter's bytes as given
        /// </summary>
        public void WriteIQParameter(IQBaseParameter parameter, IList<byte> data)
        {
            List<byte> payload = new List<byte> { parameter.Number };
            payload.AddRange(data);
            SendRecvCommand(parameter.Channel, SetParameterCommand, payload);
        }

        /// <summary>
        /// Reads a parameter's bytes, least significant byte first
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <param name="isBigEndian">True where the gadget sends the value most significant byte first</param>
        public IList<byte> ReadIQParameterObject(IQInterfaceParamValues parameter, bool isBigEndian)
        {
            IList<byte> data = ReadIQParameter(new IQIOLParameter(parameter));
            return isBigEndian ? data.Reverse().ToList() : data;
        }

        /// <summary>
        /// Reads a byte, ushort or bool parameter
        /// </summary>
        public T ReadIQParameter<T>(IQInterfaceParamValues parameter, bool isBigEndian)
        {
            IList<byte> data = ReadIQParameterObject(parameter, isBigEndian);
            object value;
            if (typeof(T) == typeof(bool))
                value = data.FirstOrDefault() != 0;
            else if (typeof(T) == typeof(ushort))
                value = data.Take(2).AsUInt16();
            else
                value = data.FirstOrDefault();
            return (T)value;
        }

        /// <summary>
        /// Reads a three byte number
        /// </summary>
        public uint ReadIQParameterUint24(IQInterfaceParamValues parameter, bool isBigEndian)
        {
            return ReadIQParameterObject(parameter, isBigEndian).Take(3).AsUInt32();
        }

        /// <summary>
        /// Reads a text parameter sent as a length byte followed by its characters
        /// </summary>
        public string ReadIQParameterString(IQInterfaceParamValues parameter, bool isBigEndian)
        {
            IList<byte> data = ReadIQParameterObject(parameter, isBigEndian);
            return data.Count == 0
                ? string.Empty
                : data.Skip(1).Take(data[0]).AsStringUTF16PerByte();
        }

        /// <summary>
        /// Writes a byte, ushort, bool or byte list parameter
        /// </summary>
        public void WriteIQParameter<T>(IQInterfaceParamValues parameter, T value, bool isBigEndian)
        {
            List<byte> data;
            if (value is List<byte> list)
                data = new List<byte>(list);
            else if (value is ushort word)
                data = BitConverter.GetBytes(word).ToList();
            else if (value is bool flag)
                data = new List<byte> { (byte)(flag ? 1 : 0) };
            else
                data = new List<byte> { Convert.ToByte(value) };
            if (isBigEndian)
                data.Reverse();
            WriteIQParameter(new IQIOLParameter(parameter), data);
        }

        /// <summary>
        /// Closes the link
        /// </summary>
        public void Dispose()
        {
            CloseLink();
        }

        private void ReadFrames()
        {
            try
            {
                while (true)
                {
                    if (ReadByte() != StartOfFrame)
                        continue;
                    byte lengthLow = ReadByte();
                    byte lengthHigh = ReadByte();
                    List<byte> body = new List<byte>();
                    for (int i = 0; i < (lengthLow | (lengthHigh << 8)); i++)
                        body.Add(ReadByte());
                    byte checksum = (byte)(lengthLow ^ lengthHigh ^ body.Aggregate((byte)0, (chk, b) => (byte)(chk ^ b)));
                    if (ReadByte() != checksum || body.Count < 2)
                    {
                        ActiveLogger.Warning(ModuleName.GadgetCommunication, "Frame with a wrong checksum dropped");
                        continue;
                    }

                    if (body[0] == (byte)IQCommChannel.IQMonitor && body[1] == MonitorFrameCommand)
                    {
                        if (_isReceiving)
                            NewMessageReceived?.Invoke(body.GetRange(2, body.Count - 2));
                    }
                    else
                    {
                        _responses.Add(body);
                    }
                }
            }
            catch (Exception exception)
            {
                if (IsConnected)
                    ActiveLogger.Debug(ModuleName.GadgetCommunication, "Gadget link closed: " + exception.Message);
            }
            CloseLink();
        }

        private byte ReadByte()
        {
            int value = _stream.ReadByte();
            if (value < 0)
                throw new EndOfStreamException("Gadget closed the link");
            return (byte)value;
        }

        private void CloseLink()
        {
            lock (_responses)
            {
                if (!IsConnected)
                    return;
                IsConnected = false;
            }
            _link.Dispose();
            // An empty reply wakes a request that is waiting, which then reports the lost link.
            _responses.Add(new List<byte>());
            LinkClosed?.Invoke();
        }

        #endregion
    }
}
