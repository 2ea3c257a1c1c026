using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader;

namespace com.galnoria.jaltelix.ProductionLib.MetaInfo
{
    /// <summary>
    /// class that can encode and decode some text or byte array using “RC4” (Rivest Cipher 4) algorithm
    /// </summary>
    public class IQRC4Encoder
    {
        /// <summary>
        /// random generator for all key array elements initial values
        /// </summary>
        public static readonly Random RandomKeyGenerator = new Random();

        /// <summary>
        /// size of one key array element in bits
        /// </summary>
        public const int KeyBitLength = 8;

        /// <summary>
        /// size of key array
        /// </summary>
        public const int KeyLength = 256;

        private byte X;
        private byte Y;
        private byte[] key = new byte[KeyLength];
        private byte[] state = new byte[KeyLength];

        public IQRC4Encoder()
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] positions = new byte[2];
                rng.GetBytes(key);
                rng.GetBytes(positions);
                // Modulo 255 keeps both start positions in 0..254. A drawn 0xFF becomes 0, so 255
                // never occurs.
                X = (byte)(positions[0] % (KeyLength - 1));
                Y = (byte)(positions[1] % (KeyLength - 1));
            }

            this.Init(X, Y);
        }

        /// <summary>
        /// key must hold at least KeyLength bytes, because Init reads key[0..255].
        /// </summary>
        public IQRC4Encoder(byte[] key, byte x, byte y)
        {
            this.key = key;
            this.Init(x, y);
        }

        /// <summary>
        /// This parses the text written by SaveKeyDataToString: a header line, hex key lines, an
        /// "X, Y" header, then the X and Y line. The state section is ignored because Init rebuilds
        /// it from the key.
        /// </summary>
        public IQRC4Encoder(string fromString)
        {
            char[] separator = ", ".ToCharArray();
            int keyIndex = 0;
            int lineIndex = 1;
            string[] hexStrings;

            string[] split = fromString.Split('\n');

            // Key lines end at the first line not starting with "0x", which is the "X, Y" header,
            // or once 256 bytes are read.
            for (; lineIndex < split.Length; lineIndex++)
            {
                if (!split[lineIndex].StartsWith("0x")) break;
                if (keyIndex >= KeyLength) break;
                // Splitting on both ',' and ' ' leaves empty entries, which the "0x" check skips.
                hexStrings = split[lineIndex].Split(separator);
                foreach (string hex in hexStrings)
                {
                    if (hex.StartsWith("0x"))
                    {
                        key[keyIndex] = byte.Parse(hex.Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);
                        keyIndex++;
                    }
                }
            }

            // This skips the "X, Y" header, so X and Y must be on the very next line.
            lineIndex++;
            hexStrings = split[lineIndex].Split(separator);
            X = byte.Parse(hexStrings[0].Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);
            // Y sits at index 2 because "0x1a, 0x2b" splits into "0x1a", "" and "0x2b".
            Y = byte.Parse(hexStrings[2].Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);

            this.Init(X, Y);
        }

        public String SaveKeyDataToString()
        {
            string result = "";
            result += "key\n";
            result += writeArrayToString(key);
            result += "X, Y\n";
            result += string.Format("0x{0:x2}, 0x{1:x2}\n", X, Y);
            result += "state\n";
            result += writeArrayToString(state);
            return result;
        }
  

        /// <summary>
        /// This writes 16 bytes per line, each followed by ", " except the array's last byte. 256
        /// bytes give 16 lines, and a short final line is still flushed.
        /// </summary>
        private String writeArrayToString(byte[] array)
        {
            string res = "";
            int hex_count = 0;
            string line = "";

            for (int i = 0; i < array.Length; i++)
            {
                byte item = array[i];
                if (i != array.Length - 1)
                    line += string.Format("0x{0:x2}, ", item);
                else
                    line += string.Format("0x{0:x2}", item);
                hex_count++;
                if (hex_count == 16)
                {
                    hex_count = 0;
                    res += line + "\n";
                    line = "";
                }
            }
            if (hex_count != 0)
            {
                hex_count = 0;
                res += line + "\n";
                line = "";
            }

            return res;
        }



        /// <summary>
        /// encoding key
        /// key array length should be 256
        /// </summary>
        public byte[] Key {
            set {
                if (value.Length != KeyLength)
                    throw new ArgumentOutOfRangeException("Key length should be " + KeyLength.ToString());
                key = value;
            }
            get { return key; }
        }

        public byte getX { get { return X; } }
        public byte getY { get { return Y; } }

        private static void SwapBytes(byte[] array, int position1, int position2)
        {
            byte temp = array[position1];
            array[position1] = array[position2];
            array[position2] = temp;
        }

        /// <summary>
        /// Initializes a new RC4 engine.
        /// </summary>
        /// <param name="x">variable associated with X index of encoding table</param>
        /// <param name="y">variable associated with Y index of encoding table</param>
        public void Init(byte x, byte y)
        {
            int index1;
            int index2;
            int i;

            // prepare key-based vectors
            for (i = 0; i < KeyLength; i++)
            {
                state[i] = (byte)(i & 0xff);
            }

            X = x;
            Y = y;

            index1 = 0;
            index2 = 0;

            // X and Y are kept as the stream start positions instead of being reset to zero.
            for (i = 0; i < KeyLength; i++)
            {
                // Masking wraps the index into 0..255; for example, 200 + 100 + 10 = 310 becomes
                // 54.
                index2 = (key[index1] + state[i] + index2) & 0xff;
                SwapBytes(state, i, index2);

                index1 = (index1 + 1) & 0xff;
            }
        }

        /// <summary>
        /// Encrypts or decrypts the buffer in place.
        /// </summary>
        /// <param name="buffer">bytes to encrypt or decrypt</param>
        public void rc4(List<byte> buffer)
        {
            int xorIndex;
            int index;
            byte x = X;
            byte y = Y;

            // The same call encrypts and decrypts. It mutates state and advances X and Y, so later
            // calls continue the stream. Reversing a buffer needs a fresh encoder built from the
            // same key, X and Y.
            for (index = 0; index < buffer.Count; index++)
            {
                x = (byte)((x + 1) & 0xff);
                y = (byte)((state[x] + y) & 0xff);
                SwapBytes(state, x, y);

                xorIndex = (state[x] + state[y]) & 0xff;

                buffer[index] ^= state[xorIndex];
            }
            X = x;
            Y = y;
        }
    }



    /// <summary>
    /// Provider of MetaInfo data
    /// </summary>
    public class MetaInfoProvider
    {
        private const ModuleName _currentModule = ModuleName.IQ_TOOLS;

        public const int MetaInfoSize = 1024;
        public const byte MetaInfoBlockNum = 13;

        private IQGadget _iqGadget;

        public MetaInfoProvider(IQGadget iqGadget)
        {
            _iqGadget = iqGadget;
        }

        /// <summary>
        /// Write the Meta Information into the device memory
        /// </summary>
        /// <param name="channel">the channel used to reach the device</param>
        /// <param name="gadgetID">the device type</param>
        /// <param name="identity">the device identity</param>
        /// <param name="productInfo">the Meta Information to be stored</param>
        /// <param name="bootloaderVersion">the bootloader version of the device</param>
        public void WriteMetaInfo(IQCommChannel channel, IQGadgetID gadgetID, Iq2GadgetIdentity identity, IQProductInfo productInfo, IQVersion bootloaderVersion)
        {
            // A zero serial number is rejected before any key is loaded or anything is flashed.
            if (productInfo.SerialNumberInt == 0)
            {
                throw new ArgumentOutOfRangeException("Device doesn't have a valid serial number");
            }

            // The key table follows the connected gadget's own identity, not the gadgetID
            // argument. Any ID other than IQinterface or IQLink throws.
            string keyString = KeyFileManager.GetKeyFileData(_iqGadget.Identity.ID);
            FlashBlock metaBlock = PrepareMetaInfoBlock(keyString, productInfo);
            _iqGadget.Bootloader.UpdateFirmwarePage(channel, gadgetID, identity, metaBlock, productInfo.HardwareVersion, productInfo.FirmwareVersion, bootloaderVersion);
        }

        /// <summary>
        /// Prepare the Flash block that stores encrytpted meta information data
        /// </summary>
        /// <param name="keystring">encode/decode key</param>
        /// <param name="info">Meta Information to be encrypted and stored in the Flash </param>
        /// <returns></returns>
        private FlashBlock PrepareMetaInfoBlock(string keystring, IQProductInfo info)
        {
            IQRC4Encoder encoder = new IQRC4Encoder(keystring);
            List<byte> productInfoBytes = info.ToBytes();

            List<byte> block_bytes = new List<byte>();
            // The block layout is the 256 key bytes, then X, then Y, then the product info
            // encrypted from that X and Y on, then zero padding up to 1024 bytes.
            block_bytes.AddRange(encoder.Key);
            block_bytes.Add(encoder.getX);
            block_bytes.Add(encoder.getY);
            encoder.rc4(productInfoBytes);
            block_bytes.AddRange(productInfoBytes);
            // Padding is 766 - n zero bytes for n info bytes; for example, 40 info bytes get 726
            // zeros. More than 766 info bytes makes the size negative and the allocation throws.
            block_bytes.AddRange(new byte[(MetaInfoSize - IQRC4Encoder.KeyLength - 2) - productInfoBytes.Count]);

            if (block_bytes.Count != MetaInfoSize)
            {
                throw new InvalidProgramException(string.Format("Meta block size is invalid: {0}, expected: {1}", block_bytes.Count, MetaInfoSize));
            }
            FlashBlock currentBlock = new FlashBlock(block_bytes, MetaInfoBlockNum);

            // The copy keeps its full length. The shortened buffer exists only so the CRC covers
            // every block byte except the final two.
            byte[] last_buffer_data = currentBlock.Buffers.Last().Data.ToArray();
            currentBlock.Buffers.Last().Data = currentBlock.Buffers.Last().Data.GetRange(0, currentBlock.Buffers.Last().Data.Count() - 2);
            ushort no_crc_buf_crc = 0;
            foreach (FlashBuffer buf in currentBlock.Buffers)
            {
                foreach (byte byte_value in buf.Data)
                {
                    // Don't read the last bytes from last buffer since there is no CRC
                    no_crc_buf_crc = FlashBlock.calcCRC16(no_crc_buf_crc, byte_value);
                }
            }
            // The CRC is stored low byte first in the last two bytes; for example, 0x1A2B is
            // stored as 0x2B, 0x1A.
            last_buffer_data[last_buffer_data.Count() - 2] = (byte)(no_crc_buf_crc & 0xff);
            last_buffer_data[last_buffer_data.Count() - 1] = (byte)((no_crc_buf_crc >> 8) & 0xff);
            // This puts back the full-length last buffer with the CRC in place.
            currentBlock.Buffers.Last().Data = last_buffer_data.ToList();

            // This runs last, so the block CRC covers the data with the embedded CRC already
            // written.
            currentBlock.calcBlockCRC();

            return currentBlock;
        }

        
    }
}
