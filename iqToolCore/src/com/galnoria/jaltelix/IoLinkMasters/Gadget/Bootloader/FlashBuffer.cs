using System.Collections.Generic;

namespace com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader
{
    /// <summary>
    /// One part of a flash block, sent to the gadget in a single frame
    /// </summary>
    public class FlashBuffer
    {
        #region Constructor

        /// <summary>
        /// Buffer holding the given bytes
        /// </summary>
        public FlashBuffer(List<byte> data)
        {
            Data = data;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Bytes of the buffer
        /// </summary>
        public List<byte> Data { get; set; }

        #endregion
    }
}
