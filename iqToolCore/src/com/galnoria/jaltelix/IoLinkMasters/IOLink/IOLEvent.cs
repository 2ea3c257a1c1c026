using System.Collections.Generic;

namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// IO-Link event as the master reports it: the qualifier byte followed by the event code,
    /// most significant byte first. A code of 0 means that no event was pending.
    /// </summary>
    public class IOLEvent
    {
        #region Properties

        /// <summary>
        /// Event code, for example IOLEventCodes.Comlost
        /// </summary>
        public int Code { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the event from the master's reply
        /// </summary>
        /// <param name="data">Qualifier, code high byte, code low byte</param>
        public void parse(IList<byte> data)
        {
            Code = (data[1] << 8) | data[2];
        }

        #endregion
    }
}
