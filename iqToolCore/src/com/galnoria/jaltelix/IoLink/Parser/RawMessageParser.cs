/*
 * Decodes one captured frame: byte 0 is a status byte, bytes 1 to 6 are a big-endian tick count,
 * and the rest is the payload. An empty payload marks an event whose type is the status high
 * nibble. Otherwise bit 7 gives the direction and bit 6 the error flag.
 */
using com.galnoria.jaltelix.IoLink.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.galnoria.jaltelix.IoLink.Parser
{
    public class RawMessageParser
    {
        private RawMessageDirectionTypes dirType;
        public RawMessageParser(RawMessageDirectionTypes dirType)
        {
            this.dirType = dirType;
        }

        public RawMessage Parse(List<byte> data)
        {
            // Frames shorter than 7 bytes make GetRange throw.
            RawMessage result = new RawMessage();

            // Flips bit 7 of the caller's list in place, so the direction bit read below comes out
            // reversed.
            if (dirType == RawMessageDirectionTypes.Inversed) data[0] = (byte)(data[0] ^ 0x80);

            // Data part
            // skipping error and flow count byte and time bytes (1 + 6) bytes.
            result.DataBytes = data.GetRange(RawMessageHeaderSize, data.Count - RawMessageHeaderSize);

            // States bytes
            byte statesByte = data[0];
            // Low nibble; Parser expects each frame's counter to be the previous one plus 1,
            // modulo 16.
            result.FlowCounter = (byte)(statesByte & 0x0f);

            // Event
            if (result.DataBytes.Count == 0)
            {
                result.Event = (TriggerEventType)((statesByte >> 4) & 0x0f);
                result.Direction = RawMessageDirection.Event;
            }
            else
            {
                result.Error = ((statesByte >> 6) & 1) == 1;
                result.Direction = (RawMessageDirection)((statesByte >> 7) & 1);
            }

            result.TimestampMicroSec = GetTimeMicrosec(data.GetRange(RawMessageTimestampOffset, (int)RawMessageTimeSize));

            if (result.Direction == RawMessageDirection.Master) filterWakeUpAsByteFE(result.DataBytes);
            return result;
        }

        private void filterWakeUpAsByteFE(List<byte> data)
        {
            foreach (byte[] wrongMessage in wrongRecognisedMasterMessages)
            {
                // Only exact matches are trimmed: {FE, A2, 00} becomes {A2, 00}, which no later
                // pattern matches, and {FE} becomes empty.
                if (data.SequenceEqual(wrongMessage))
                {
                    data.RemoveAt(0);
                }
            }
        }

        private static ulong GetTimeMicrosec(List<byte> bytes)
        {
            if (bytes.Count < RawMessageTimeSize)
            {
                throw new ArgumentOutOfRangeException(
                    $"Invalid argument. Array data must be more or equal {RawMessageTimeSize}, but {bytes.Count}");
            }
            // The six bytes are reversed into the low end of an 8-byte buffer with the top two
            // bytes zero, so BitConverter reads them as big-endian on little-endian hosts. Ticks
            // 0x480 (1152) times RawMessageTimeStep give 1000; the cast drops any fraction.
            byte[] ticksBytes = new byte[8];
            for (uint j = 0;j< RawMessageTimeSize; ++j)
            {
                ticksBytes[j] = bytes[(int)(RawMessageTimeSize - j - 1)];
            }

            return (ulong)(BitConverter.ToUInt64(ticksBytes, 0) * RawMessageTimeStep);
        }

        private const int RawMessageHeaderSize = 7;
        private const int RawMessageTimestampOffset = 1;
        private const uint RawMessageTimeSize = 6;
        private const double RawMessageTimeStep = 0.8680555555555556;
        private readonly byte[][] wrongRecognisedMasterMessages = {
            // device that support 500kbit/s as maximum can be wakeup
            // by 80 or by AA with 500kbit/s master wakeup does not work ():
            new byte[] { 0xFE , 0xA2, 0x00},
            new byte[] { 0xFD , 0xA2, 0x00},
            new byte[] { 0xFE },
            new byte[] { 0xFD },
            new byte[] { 0x80 },
            new byte[] { 0xE0 }
        };
        
    }
}
