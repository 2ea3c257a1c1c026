/*
 * Extension methods that forward to ParameterAttributeHelper, letting a parameter's size and
 * access mode be read off the enum member itself. IQIOLParameter's constructor uses both.
 */
using com.galnoria.jaltelix.IoLinkMasters.IQCommunicators;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    public static class IQInterfaceParamValuesExtensions
    {
        #region Methods

        public static int GetSize(this IQInterfaceParamValues paramValue)
        {
            return ParameterAttributeHelper.GetSize(paramValue);
        }

        public static ParameterAccess GetAccessModifier(this IQInterfaceParamValues paramValue)
        {
            return ParameterAttributeHelper.GetAccessModifier(paramValue);
        }

        #endregion
    }
}
