/*
 * Turns an IQInterfaceParamValues member into an IO-Link-channel parameter. The member's byte
 * value, size and access mode come from its attributes through the extension methods, and the
 * member itself is kept for later lookup.
 */
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IQCommunicators;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    public class IQIOLParameter : IQBaseParameter
    {
        #region Constructors

        public IQIOLParameter(IQInterfaceParamValues number)
            : base(number.GetValue<byte>(), 
                   IQCommChannel.IOLink, 
                   number.GetSize(), 
                   number.GetAccessModifier())
        {
            GadgetParameter = number;
        }
        #endregion

        #region Properties

        public IQInterfaceParamValues GadgetParameter { get; private set; }

        #endregion
    }

}
