using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster;

namespace com.galnoria.jaltelix.IoLinkMasters.IQCommunicators
{
    /// <summary>
    /// A gadget parameter: its number, the channel it is read through, its size and access
    /// </summary>
    public class IQBaseParameter
    {
        #region Constructors

        public IQBaseParameter(byte number, IQCommChannel channel, int size, ParameterAccess access)
        {
            Number = number;
            Channel = channel;
            Size = size;
            Access = access;
        }
        #endregion

        #region Properties

        public byte Number { get; private set; }

        public IQCommChannel Channel { get; private set; }

        /// <summary>
        /// Size in bytes, -1 where it varies
        /// </summary>
        public int Size { get; private set; }

        public ParameterAccess Access { get; private set; }

        #endregion
    }
}
