using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.Utils;

namespace iqToolCore.Tests.IoLink
{
    /// <summary>
    /// Builds raw monitor frames as the gadget records them: a state byte with the running flow
    /// counter (bit 7 set for the device half), a 48-bit big-endian tick count (1000 + 200 per
    /// frame), then the octets of one M-sequence half with its 6-bit checksum filled in.
    /// </summary>
    internal sealed class RawTrace
    {
        public readonly List<List<byte>> Frames = new List<List<byte>>();

        /// <summary>Master half: MC, CKT (checksum in bits 5..0), PD out, OD.</summary>
        public RawTrace M(params byte[] octets) => Add(0x00, octets, 1);

        /// <summary>Device half: OD, PD in, CKS (checksum in bits 5..0).</summary>
        public RawTrace D(params byte[] octets) => Add(0x80, octets, octets.Length - 1);

        public RawTrace Trigger(TriggerEventType type) => Add((byte)((int)type << 4), new byte[0], -1);

        private RawTrace Add(byte state, byte[] octets, int cksAt)
        {
            List<byte> data = octets.ToList();
            if (cksAt >= 0)
            {
                data[cksAt] &= 0xC0;
                int c = 0x52;
                foreach (byte b in data) c ^= b;
                int Bit(int i) => (c >> i) & 1;
                data[cksAt] |= (byte)((Bit(7) ^ Bit(5) ^ Bit(3) ^ Bit(1)) << 5 | (Bit(6) ^ Bit(4) ^ Bit(2) ^ Bit(0)) << 4 |
                                      (Bit(7) ^ Bit(6)) << 3 | (Bit(5) ^ Bit(4)) << 2 | (Bit(3) ^ Bit(2)) << 1 | (Bit(1) ^ Bit(0)));
            }
            ulong ticks = 1000 + 200 * (ulong)Frames.Count;
            var frame = new List<byte> { (byte)(state | (Frames.Count & 0x0F)) };
            for (int shift = 40; shift >= 0; shift -= 8) frame.Add((byte)(ticks >> shift));
            frame.AddRange(data);
            Frames.Add(frame);
            return this;
        }
    }

    internal sealed class NoProgress : IOperationProgress
    {
        public void Init(string task) { }
        public void Init(string task, ulong quantity) { }
        public void Report(int percentProcessed, string message = "") { }
        public void Next(string msg = "") { }
        public bool IsCanceled { get; set; }
    }
}
