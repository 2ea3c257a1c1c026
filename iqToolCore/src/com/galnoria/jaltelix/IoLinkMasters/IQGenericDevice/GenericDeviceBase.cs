using System.Collections.Generic;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;

namespace com.galnoria.jaltelix.IoLinkMasters.IQGenericDevice
{
    /// <summary>
    /// Base of generic (simulated) IO-Link devices; holds the handler types of IGenericDeviceIOL
    /// </summary>
    public abstract class GenericDeviceBase
    {
        /// <summary>
        /// Device state changed from oldState to newState
        /// </summary>
        public delegate void IQDevStateChangedHandler(IOLDeviceState oldState, IOLDeviceState newState);

        /// <summary>
        /// The master sent an on-request data request to the device
        /// </summary>
        public delegate void ODRequestHandler(IQODReqType requestType, ushort index, byte subindex, IList<byte> data);
    }
}
