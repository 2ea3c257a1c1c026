using System.Collections.Generic;

namespace com.galnoria.jaltelix.Communication
{
    /// <summary>
    /// Receives one message that arrived from the gadget.
    /// </summary>
    /// <param name="message">Bytes of the message.</param>
    public delegate void MessageReceivedHandler(IList<byte> message);
}
