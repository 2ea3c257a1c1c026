/*
 * Keeps one value as a byte list and converts it to and from the formats in IOLDataType:
 * colon-separated hex or decimal bytes, a 0x-prefixed hex run, text, binary groups, bool, and
 * integers stored most significant byte first on little-endian hosts. Writes go through SetData,
 * either directly or after SetDataFromString parses text, and SetData pads to FixedByteLength.
 * Reads go through GetData, gated by IsTypeToGet, or through GetDataString for text. These methods
 * catch conversion failures and report them through IsError. StringData and ToString pick the
 * format from Type, and Changed fires only when OnChanged is called.
 */
using com.galnoria.jaltelix.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace com.galnoria.jaltelix.DataTypes
{
    public class IOLData
    {
        /* Delegates */
        public event Action Changed;

        /* Fields */
        public List<IOLData> DataList = new List<IOLData> { };
        /// <summary>
        /// GetData returns this very list for the hex types, so a caller that edits it changes the
        /// stored value. A successful set replaces the whole list.
        /// </summary>
        private List<byte> data = new List<byte> { };
        /// <summary>
        /// Reflects only the most recent set or get, since each of them clears it first. GetData
        /// for a type that IsTypeToGet rejects returns before clearing it and leaves the previous
        /// state.
        /// </summary>
        private bool isError = false;
        /// <summary>
        /// Zero allows any length. Only SetData enforces it, and SetDataFromString with an empty
        /// string skips SetData, so data can still end up empty.
        /// </summary>
        private int fixedByteLength = 0;
        /// <summary>
        /// Changing it reinterprets the stored bytes without converting them. The bytes 12 34 read
        /// as "12:34" for hexar and as "4660" for uint16.
        /// </summary>
        private IOLDataType type = IOLDataType.hexar;
        public bool IsEnabled = true;
        public bool IsReadonly = false;

        /* Properties */
        public IOLDataType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string StringData
        {
            get { return GetDataString(type); }
            set { SetDataFromString(type, value); }
        }

        /// <summary>
        /// The setter accepts only a List&lt;byte&gt;. An array or another IList fails the cast in
        /// SetData, sets isError and keeps the old data.
        /// </summary>
        public IList<byte> HexArrData
        {
            get { return (List<byte>)GetData(IOLDataType.hexar); }
            set { SetData(IOLDataType.hexar, value); }
        }

        /// <summary>
        /// Reading needs exactly two stored bytes. With any other count GetData returns null, and
        /// unboxing that null throws NullReferenceException.
        /// </summary>
        public UInt16 UInt16Data
        {
            get { return (UInt16)GetData(IOLDataType.uint16); }
            set { SetData(IOLDataType.uint16, value); }
        }

        /// <summary>
        /// Reading needs exactly one stored byte. With any other count the null from GetData makes
        /// the unbox throw.
        /// </summary>
        public byte ByteData
        {
            get { return (byte)GetData(IOLDataType.uint8); }
            set { SetData(IOLDataType.uint8, value); }
        }

        public int FixedByteLength
        {
            get { return fixedByteLength; }
            set { fixedByteLength = value; }
        }

        public bool IsError
        {
            get { return isError; }
        }

        /* Functions */
        public IOLData()
        {
        }

        public override string ToString()
        {
            return StringData;
        }

        /// <summary>
        /// None of the setters in this class call this, so code that changes the value must call it
        /// to notify listeners.
        /// </summary>
        public void OnChanged()
        {
            Changed?.Invoke();
        }

        /// <summary>
        /// Converts value, boxed as the type that matches the given type, into bytes. Changed is not
        /// raised here.
        /// </summary>
        public void SetData(IOLDataType type, object value)
        {
            isError = false;
            var result = new List<byte>();

            try
            {
                // The boxed value must be exactly the matching type. An int passed for uint8 fails
                // the unbox, and the catch sets isError and leaves data unchanged.
                switch (type)
                {
                    case IOLDataType.hexar:
                    case IOLDataType.arr:
                    case IOLDataType.hex:
                        // The caller's list is stored without a copy, so the padding below inserts
                        // into that same list.
                        result = (List<byte>)value;
                        break;
                    case IOLDataType.str:
                        string text = (string)value;
                        foreach (char l in text)
                        {
                            // Each char keeps only its low byte in the default unchecked context,
                            // so characters above U+00FF lose their high byte.
                            result.Add((byte)l);
                        }
                        break;
                    case IOLDataType.bin:
                        result = ((BitArray)value).ToByteArray();
                        break;
                    case IOLDataType.Bool:
                        // GetData reads any non-zero byte as true, so only 0x00 round-trips to
                        // false.
                        result.Add((bool)value ? (byte)0xFF : (byte)0x00);
                        break;
                    case IOLDataType.uint8:
                        result.Add((byte)value);
                        break;
                    case IOLDataType.int8:
                        // Two's complement reinterpretation: -1 gives 0xFF and -128 gives 0x80.
                        result.Add((byte)(sbyte)value);
                        break;
                    case IOLDataType.uint16:
                        // Reversing BitConverter's bytes gives most significant byte first on
                        // little-endian hosts: 0x1234 becomes 12 34. GetData reverses back.
                        result.AddRange(BitConverter.GetBytes((UInt16)value).Reverse());
                        break;
                    case IOLDataType.int16:
                        result.AddRange(BitConverter.GetBytes((Int16)value).Reverse());
                        break;
                    case IOLDataType.uint32:
                        result.AddRange(BitConverter.GetBytes((UInt32)value).Reverse());
                        break;
                    case IOLDataType.int32:
                        result.AddRange(BitConverter.GetBytes((Int32)value).Reverse());
                        break;
                    case IOLDataType.uint64:
                        result.AddRange(BitConverter.GetBytes((UInt64)value).Reverse());
                        break;
                    case IOLDataType.int64:
                        result.AddRange(BitConverter.GetBytes((Int64)value).Reverse());
                        break;
                }

                // A FixedByteLength of 0 means any length is allowed. Shorter results get leading
                // zeros, text gets trailing ones since it ends at the first 0x00. Example: length 4
                // with 0x1234 gives 00 00 12 34. Longer results are not trimmed and fail below.
                if (fixedByteLength != 0)
                {
                    if (result.Count < fixedByteLength)
                    {
                        int missing = fixedByteLength - result.Count;
                        for (int i = 0; i < missing; i++)
                        {
                            result.Insert(type == IOLDataType.str ? result.Count : 0, 0x00);
                        }
                    }
                }

                // A result longer than the fixed length fails here. For example, three bytes with
                // FixedByteLength 2 set isError and keep the previous data.
                if (result == null || (fixedByteLength != 0 && result.Count != fixedByteLength))
                {
                    isError = true;
                }
                else
                {
                    data = result;
                }
            }
            catch
            {
                isError = true;
            }
        }

        public void SetDataFromString(IOLDataType type, string dataString)
        {
            isError = false;

            // An empty string clears the value for every type and returns before SetData, so no
            // padding happens and isError stays false.
            if (dataString == "")
            {
                data = new List<byte>();
                return;
            }

            object value = null;
            try
            {
                // A malformed or out-of-range string throws in Parse and is caught below. For
                // uint16, "4660" gives 12 34, while "70000" overflows.
                switch (type)
                {
                    case IOLDataType.hexar:
                    case IOLDataType.arr:
                    case IOLDataType.hex:
                        value = StringToByteList(dataString, type);
                        break;
                    case IOLDataType.bin:
                        value = StringToBitArray(dataString);
                        break;
                    case IOLDataType.str:
                        value = dataString;
                        break;
                    case IOLDataType.Bool:
                        value = bool.Parse(dataString);
                        break;
                    case IOLDataType.int8:
                        value = sbyte.Parse(dataString);
                        break;
                    case IOLDataType.uint8:
                        value = byte.Parse(dataString);
                        break;
                    case IOLDataType.int16:
                        value = Int16.Parse(dataString);
                        break;
                    case IOLDataType.uint16:
                        value = UInt16.Parse(dataString);
                        break;
                    case IOLDataType.int32:
                        value = Int32.Parse(dataString);
                        break;
                    case IOLDataType.uint32:
                        value = UInt32.Parse(dataString);
                        break;
                    case IOLDataType.int64:
                        value = Int64.Parse(dataString);
                        break;
                    case IOLDataType.uint64:
                        value = UInt64.Parse(dataString);
                        break;
                }
            }
            catch (Exception)
            {
                isError = true;
            }
            // SetData still runs after a parse failure. It resets isError, and the null value then
            // fails its cast or null check, so the error is set again.
            SetData(type, value);
        }

        public object GetData(IOLDataType type)
        {
            // Fixed-width types need an exact byte count, so reading uint16 from three bytes
            // returns null here instead of truncating.
            if (!IsTypeToGet(type))
            {
                return null;
            }

            isError = false;
            try
            {
                switch (type)
                {
                    case IOLDataType.hexar:
                    case IOLDataType.arr:
                    case IOLDataType.hex:
                        return data;
                    case IOLDataType.bin:
                        // BitArray(byte[]) puts the lowest bit of the first byte at index 0.
                        return new BitArray(data.ToArray());
                    case IOLDataType.Bool:
                        return data[0] == 0 ? false : true;
                    case IOLDataType.uint8:
                        return data[0];
                    case IOLDataType.int8:
                        return (sbyte)data[0];
                    case IOLDataType.uint16:
                        // The reversal works on a copy, so data stays in its stored order. For 12
                        // 34 the copy is 34 12, which BitConverter reads as 0x1234 on a
                        // little-endian host.
                        List<byte> uint16Bytes = new List<byte>(data);
                        uint16Bytes.Reverse();
                        return BitConverter.ToUInt16(uint16Bytes.ToArray(), 0);
                    case IOLDataType.int16:
                        List<byte> int16Bytes = new List<byte>(data);
                        int16Bytes.Reverse();
                        return BitConverter.ToInt16(int16Bytes.ToArray(), 0);
                    case IOLDataType.uint32:
                        List<byte> uint32Bytes = new List<byte>(data);
                        uint32Bytes.Reverse();
                        return BitConverter.ToUInt32(uint32Bytes.ToArray(), 0);
                    case IOLDataType.int32:
                        List<byte> int32Bytes = new List<byte>(data);
                        int32Bytes.Reverse();
                        return BitConverter.ToInt32(int32Bytes.ToArray(), 0);
                    case IOLDataType.uint64:
                        List<byte> uint64Bytes = new List<byte>(data);
                        uint64Bytes.Reverse();
                        return BitConverter.ToUInt64(uint64Bytes.ToArray(), 0);
                    case IOLDataType.int64:
                        List<byte> int64Bytes = new List<byte>(data);
                        int64Bytes.Reverse();
                        return BitConverter.ToInt64(int64Bytes.ToArray(), 0);
                    case IOLDataType.str:
                        string value = "";
                        // Empty data makes the index -1, which throws and is caught as an error
                        // with a null result. A trailing zero is removed and re-added afterwards
                        // so data ends unchanged. The loop stops at the first zero: 41 42 00 43 00
                        // gives "AB".
                        bool endChar = data[data.Count - 1] == 0;
                        if (endChar)
                        {
                            data.RemoveAt(data.Count - 1);
                        }

                        foreach (byte b in data)
                        {
                            if (b == 0) break;
                            value += ((char)b).ToString();
                        }
                        if (endChar)
                        {
                            data.Add(0x00);
                        }
                        return value;
                }
            }
            catch (Exception)
            {
                isError = true;
            }
            return null;
        }

        public string GetDataString(IOLDataType type)
        {
            isError = false;
            // Empty data gives "" for every type, before the type is checked at all.
            if (data.Count == 0)
            {
                return "";
            }

            try
            {
                switch (type)
                {
                    case IOLDataType.hexar:
                    case IOLDataType.arr:
                    case IOLDataType.hex:
                        return ByteListToString(data, type);
                    case IOLDataType.bin:
                        return BitArrayToString(new BitArray(data.ToArray()));
                }
                // If GetData returns null because the byte count doesn't fit the type, ToString
                // throws. The catch then sets isError and returns null.
                return GetData(type).ToString();
            }
            catch (Exception)
            {
                isError = true;
                return null;
            }
        }

        /// <summary>
        /// Variable-length formats always pass. Fixed-width types need exactly 1, 2, 4 or 8 bytes,
        /// since reads neither pad nor truncate.
        /// </summary>
        public bool IsTypeToGet(IOLDataType type)
        {
            switch (type)
            {
                case IOLDataType.hexar:
                case IOLDataType.arr:
                case IOLDataType.hex:
                case IOLDataType.str:
                case IOLDataType.bin:
                    return true;
                case IOLDataType.int8:
                case IOLDataType.uint8:
                case IOLDataType.Bool:
                    if (data.Count == 1)
                    {
                        return true;
                    }
                    break;
                case IOLDataType.int16:
                case IOLDataType.uint16:
                    if (data.Count == 2)
                    {
                        return true;
                    }
                    break;
                case IOLDataType.int32:
                case IOLDataType.uint32:
                    if (data.Count == 4)
                    {
                        return true;
                    }
                    break;
                case IOLDataType.int64:
                case IOLDataType.uint64:
                    if (data.Count == 8)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        private List<IOLDataType> GetTypeList()
        {
            // Results follow the enum's declaration order. With two stored bytes the list is
            // hexar, arr, hex, str, bin, int16, uint16.
            var result = new List<IOLDataType>();
            foreach (IOLDataType t in Enum.GetValues(typeof(IOLDataType)))
            {
                if (IsTypeToGet(t))
                {
                    result.Add(t);
                }
            }
            return result;
        }

        public static List<byte> StringToByteList(string sbytes, IOLDataType type)
        {
            var result = new List<byte>();
            if (sbytes != "")
            {
                // The hex type is cut into two-character pieces, while hexar and arr split on ':'.
                // Pieces equal to "0x" or "0X" are skipped. Parse exceptions reach the caller, and
                // SetDataFromString catches them.
                foreach (string sb in type == IOLDataType.hex ? sbytes.SplitToChunks(2) : sbytes.Split(':'))
                {
                    if (sb == "0x" || sb == "0X")
                        continue;
                    // The arr type is decimal and the others are hex: "18:52" as arr and "12:34"
                    // as hexar both give 12 34. The arr piece "256" overflows a byte and throws.
                    result.Add(type == IOLDataType.arr ? byte.Parse(sb) : byte.Parse(sb, System.Globalization.NumberStyles.HexNumber));
                }
            }
            return result;
        }

        public static string ByteListToString(IList<byte> bytes, IOLDataType type)
        {
            string result = "";
            foreach (byte b in bytes)
            {
                result += type == IOLDataType.arr ? b.ToString() : string.Format("{0:x2}", b);
                result += type == IOLDataType.hex ? "" : ":";
            }

            // Drops the trailing ':' separator. The hex type never adds separators, so it has
            // nothing to drop.
            if (result != "" && type != IOLDataType.hex)
            {
                result = result.Remove(result.Length - 1);
            }
            // Upper-casing happens before the prefix is added, so it stays "0x". The bytes AB 01
            // give "0xAB01" for hex, "AB:01" for hexar and "171:1" for arr. An empty list gives
            // "0x" for hex.
            result = result.ToUpper();
            return type == IOLDataType.hex ? "0x" + result : result;
        }

        public static BitArray StringToBitArray(string sbits)
        {
            var result = new List<byte>();
            if (sbits != "")
            {
                foreach (string sb in sbits.Split(':'))
                {
                    // Each group is parsed as base 2, so "00010010:00110100" gives 12 34. A group
                    // worth more than 255 overflows and throws.
                    result.Add(Convert.ToByte(sb, 2));
                }
            }
            return new BitArray(result.ToArray());
        }

        public static string BitArrayToString(BitArray bits)
        {
            var hexToBin = new Dictionary<char, string> {
                { '0', "0000" }, { '1', "0001" }, { '2', "0010" }, { '3', "0011" },
                { '4', "0100" }, { '5', "0101" }, { '6', "0110" }, { '7', "0111" },
                { '8', "1000" }, { '9', "1001" }, { 'a', "1010" }, { 'b', "1011" },
                { 'c', "1100" }, { 'd', "1101" }, { 'e', "1110" }, { 'f', "1111" },
            };

            string result = "";
            // Each byte is written as two hex digits, and each digit is mapped to four bits, most
            // significant first: 0x12 becomes "00010010". That matches the format StringToBitArray
            // parses.
            foreach (byte b in bits.ToByteArray())
            {
                string hexValue = string.Format("{0:x2}", b);
                result += hexToBin[hexValue.ToCharArray()[0]] + hexToBin[hexValue.ToCharArray()[1]] + ":";
            }

            if (result != "")
            {
                result = result.Remove(result.Length - 1);
            }
            return result;
        }
    }

    /// <summary>
    /// The declaration order sets the order of GetTypeList's results. hexar, arr and bin use ':'
    /// between bytes, hex is one run prefixed by 0x, and str is text.
    /// </summary>
    public enum IOLDataType
    {
        hexar,
        arr,
        hex,
        str,
        bin,
        int8,
        uint8,
        int16,
        uint16,
        int32,
        uint32,
        int64,
        uint64,
        Bool,
    }
}
