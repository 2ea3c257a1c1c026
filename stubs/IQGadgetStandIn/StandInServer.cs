using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IQGadgetStandIn
{
    /// <summary>
    /// Gadget kind; the value is the gadget ID the gadget reports in parameter 8.
    /// </summary>
    public enum GadgetKind
    {
        iqInterface = 1,
        iqLink = 2
    }

    /// <summary>
    /// Which gadget to stand in for and where to listen (port 0 picks a free port on 127.0.0.1).
    /// </summary>
    public sealed class StandInOptions
    {
        public int Port { get; set; }
        public GadgetKind Gadget { get; set; } = GadgetKind.iqLink;
        public Version Firmware { get; set; } = new Version(1, 2, 0, 0);
        public Version Bootloader { get; set; } = new Version(3, 0, 0, 0);
        public ulong Serial { get; set; } = 258;
        public Version Hardware { get; set; } = new Version(3, 0);
    }

    /// <summary>
    /// Serves the gadget link protocol over TCP on 127.0.0.1, one client at a time. Frames are
    /// 0xA5 | LEN lo | LEN hi | CHANNEL | COMMAND | DATA (LEN - 2 bytes) | CHK, where CHK is the
    /// XOR of LEN lo up to the last DATA byte. A frame with a wrong checksum is dropped unanswered.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        #region Fields

        private const byte StartOfFrame = 0xA5;

        private readonly StandInOptions _options;
        private readonly object _writeLock = new object();
        private TcpListener _listener;
        private TcpClient _client;
        private Thread _thread;

        #endregion

        #region Constructor and properties

        public StandInServer(StandInOptions options)
        {
            _options = options;
            State = new GadgetState(options);
            State.SendUnsolicited = Send;
        }

        /// <summary>
        /// The gadget's state; it outlives client connections.
        /// </summary>
        public GadgetState State { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Starts listening and returns the bound port.
        /// </summary>
        public int Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _options.Port);
            _listener.Start();
            _thread = new Thread(AcceptLoop) { IsBackground = true, Name = "IQGadgetStandIn" };
            _thread.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            _listener?.Stop();
            lock (_writeLock)
            {
                _client?.Close();
            }
            _thread?.Join(2000);
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Sends one frame to the connected client (replies, and unsolicited frames such as monitor
        /// frames); without a client the frame is lost.
        /// </summary>
        public void Send(byte channel, byte command, byte[] data)
        {
            byte[] frame = new byte[data.Length + 6];
            frame[0] = StartOfFrame;
            frame[1] = (byte)(data.Length + 2);
            frame[2] = (byte)((data.Length + 2) >> 8);
            frame[3] = channel;
            frame[4] = command;
            data.CopyTo(frame, 5);
            frame[frame.Length - 1] = Checksum(frame, 1, frame.Length - 2);
            lock (_writeLock)
            {
                try
                {
                    _client?.GetStream().Write(frame, 0, frame.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // The client has gone; the read loop notices and waits for the next one.
                }
            }
        }

        /// <summary>
        /// Serves one client after the other until Stop closes the listener.
        /// </summary>
        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = _listener.AcceptTcpClient())
                    {
                        client.NoDelay = true;
                        lock (_writeLock)
                        {
                            _client = client;
                        }
                        State.ClientConnected();
                        try
                        {
                            Serve(client.GetStream());
                        }
                        catch (IOException)
                        {
                            // The client closed the connection.
                        }
                        lock (_writeLock)
                        {
                            _client = null;
                        }
                        State.LinkClosed();
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Stopped.
            }
        }

        private void Serve(NetworkStream stream)
        {
            List<byte> buffer = new List<byte>();
            byte[] chunk = new byte[4096];
            int count;
            while ((count = stream.Read(chunk, 0, chunk.Length)) > 0)
            {
                buffer.AddRange(new ArraySegment<byte>(chunk, 0, count));
                byte channel, command;
                byte[] data;
                while (TakeFrame(buffer, out channel, out command, out data))
                {
                    Send(channel, command, State.Handle(channel, command, data));
                }
            }
        }

        /// <summary>
        /// Removes the first complete frame from the buffer. Bytes before a start byte are skipped;
        /// on a bad length or checksum the start byte is dropped and the search goes on after it.
        /// </summary>
        private static bool TakeFrame(List<byte> buffer, out byte channel, out byte command, out byte[] data)
        {
            channel = command = 0;
            data = null;
            while (true)
            {
                int start = buffer.IndexOf(StartOfFrame);
                buffer.RemoveRange(0, start < 0 ? buffer.Count : start);
                if (buffer.Count < 3)
                {
                    return false;
                }
                int length = buffer[1] | (buffer[2] << 8);
                if (length >= 2 && buffer.Count < length + 4)
                {
                    return false;
                }
                if (length < 2 || Checksum(buffer.ToArray(), 1, length + 2) != buffer[length + 3])
                {
                    buffer.RemoveAt(0);
                    continue;
                }
                channel = buffer[3];
                command = buffer[4];
                data = buffer.GetRange(5, length - 2).ToArray();
                buffer.RemoveRange(0, length + 4);
                return true;
            }
        }

        private static byte Checksum(byte[] bytes, int offset, int count)
        {
            byte chk = 0;
            for (int i = offset; i < offset + count; i++)
            {
                chk ^= bytes[i];
            }
            return chk;
        }

        #endregion
    }
}
