/*
 * Maps 16-bit ISDU error codes to readable descriptions through one static dictionary, which the
 * static constructor fills once before the class is first used.
 */
using System.Collections.Generic;

namespace com.galnoria.jaltelix.IoLinkMasters.IQComm
{
    /// <summary>
    /// Class holding ISDU error codes and their description.
    /// </summary>
    public static class IOLinkErrorCodes
    {
        /// <summary>
        /// Error code mapping to description.
        /// </summary>
        public static Dictionary<ushort, string> description;

        /// <summary>
        /// Initializes the <see cref="IOLinkErrorCodes"/> class by filling error code dictionary with known errors.
        /// </summary>
        static IOLinkErrorCodes()
        {
            // Dictionary.Add throws on a duplicate key, so each code must appear only once below
            // or the type initializer fails and every later access throws
            // TypeInitializationException.
            description = new Dictionary<ushort, string>();

            // A code with no entry here, such as 0x8101, is absent: indexing the dictionary with
            // it throws KeyNotFoundException, while TryGetValue returns false.
            description.Add(0x1000, "io-link communication error");
            description.Add(0x1100, "io-link ISDU error / timeout");
            description.Add(0x5600, "master – ISDU checksum error");
            description.Add(0x5700, "master – ISDU illegal service primitive");
            description.Add(0x7e00, "index and/or subindex discrepancy in start and get ISDU services response");
            description.Add(0x7f00, "on-request data write access in process");
            description.Add(0x7f01, "on-request data read access in process");
            // The 0x80xx codes share high byte 0x80; the low byte picks the detail, with 0x8000 as
            // the case that gives no detail.
            description.Add(0x8000, "device application error – no details");
            description.Add(0x8011, "index not available");
            description.Add(0x8012, "subindex not available");
            description.Add(0x8020, "service temporarily not available");
            description.Add(0x8021, "service temporarily not available - local control");
            description.Add(0x8022, "service temporarily not available – Device control");
            description.Add(0x8023, "access denied");
            description.Add(0x8030, "parameter value out of range");
            description.Add(0x8031, "parameter value above limit");
            description.Add(0x8032, "parameter value below limit");
            description.Add(0x8033, "parameter length overrun");
            description.Add(0x8034, "parameter length underrun");
            description.Add(0x8035, "function not available");
            description.Add(0x8036, "function temporarily unavailable");
            description.Add(0x8040, "invalid parameter set");
            description.Add(0x8041, "inconsistent parameter set");
            description.Add(0x8082, "application not ready");
            // 0x8100 is the only entry with high byte 0x81, so other vendor codes in that range
            // have no entry.
            description.Add(0x8100, "vendor specific no details");
        }
    }
}
