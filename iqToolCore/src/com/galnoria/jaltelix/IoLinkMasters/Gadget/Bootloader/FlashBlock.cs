using System;
using System.Collections.Generic;

namespace com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader
{
    /// <summary>
    /// One flash page of the gadget (BlockSize bytes), split into buffers of BufferSize bytes
    /// for the transfer, with its CRC-16.
    /// </summary>
    public class FlashBlock
    {
        #region Constants

        /// <summary>
        /// Size of a flash page
        /// </summary>
        public const int BlockSize = 1024;

        /// <summary>
        /// Size of a buffer; the last buffer of a block may be shorter
        /// </summary>
        public const int BufferSize = 256;

        #endregion

        #region Constructor

        /// <summary>
        /// Splits the data into buffers and calculates the block CRC
        /// </summary>
        /// <param name="data">Bytes of the page</param>
        /// <param name="blockNumber">Page number in the gadget's flash</param>
        public FlashBlock(List<byte> data, byte blockNumber)
        {
            BlockNumber = blockNumber;
            Buffers = new List<FlashBuffer>();
            for (int offset = 0; offset < data.Count; offset += BufferSize)
            {
                Buffers.Add(new FlashBuffer(data.GetRange(offset, Math.Min(BufferSize, data.Count - offset))));
            }
            calcBlockCRC();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Page number in the gadget's flash
        /// </summary>
        public byte BlockNumber { get; private set; }

        /// <summary>
        /// Buffers of the block, in order
        /// </summary>
        public List<FlashBuffer> Buffers { get; private set; }

        /// <summary>
        /// CRC-16 of the buffers' bytes, as calcBlockCRC last calculated it
        /// </summary>
        public ushort CRC { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds one byte to a CRC-16 (CCITT polynomial 0x1021, most significant bit first,
        /// no final XOR). Folded from 0 over a byte sequence, it gives CRC-16/XMODEM, e.g.
        /// 0x31C3 for "123456789".
        /// </summary>
        /// <param name="crc">CRC of the bytes before</param>
        /// <param name="value">Next byte</param>
        /// <returns>CRC including the byte</returns>
        public static ushort calcCRC16(ushort crc, byte value)
        {
            crc ^= (ushort)(value << 8);
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>
        /// Calculates CRC over the bytes the buffers hold now
        /// </summary>
        public void calcBlockCRC()
        {
            ushort crc = 0;
            foreach (FlashBuffer buffer in Buffers)
            {
                foreach (byte value in buffer.Data)
                {
                    crc = calcCRC16(crc, value);
                }
            }
            CRC = crc;
        }

        #endregion
    }
}
