using System;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    /// <summary>
    ///  Attribute helper for obtaining attribute data from enums.
    /// </summary>
    public static class ParameterAttributeHelper
    {
        /// <summary>
        /// Gets the size defined by <see cref="ParameterSizeAttribute"/> attribute in enum.
        /// </summary>
        /// <typeparam name="T">Struct</typeparam>
        /// <param name="enumValue">The enum value.</param>
        /// <returns>Value of Size attribute of enum.</returns>
        /// <exception cref="ExceptionalVerify">If Size attribute is not defined in enum.</exception>
        public static int GetSize<T>(T enumValue) where T : struct
        {
            // The struct constraint alone admits any value type, so whether T is an enum is
            // checked here at run time.
            ExceptionalVerify.True(enumValue is Enum, "ParameterAttributeHelper: wrong generic type");

            ParameterSizeAttribute attr = (enumValue as Enum).GetAttribute<ParameterSizeAttribute>();
            // An enum field without ParameterSizeAttribute is rejected here instead of yielding a
            // default size.
            ExceptionalVerify.NullArgument(attr, "ParameterAttributeHelper: GetSize: ParameterSizeAttribute");

            return attr.Size;
        }

        /// <summary>
        /// Gets the access modifier defined by <see cref="ParameterAccessAttribute"/> attribute in enum.
        /// </summary>
        /// <typeparam name="T">Struct<see cref="ParameterAccess">access modifier</see>.</typeparam>
        /// <param name="enumValue">The enum value.</param>
        /// <returns>Value of AccessModifier attribute of enum.</returns>
        /// <exception cref="ExceptionalVerify">If AccessModifier attribute is not defined in enum.</exception>
        public static ParameterAccess GetAccessModifier<T>(T enumValue) where T : struct
        {
            // Same run-time enum check as in GetSize.
            ExceptionalVerify.True(enumValue is Enum, "ParameterAttributeHelper: wrong generic type");

            ParameterAccessAttribute attr = (enumValue as Enum).GetAttribute<ParameterAccessAttribute>();
            // A field lacking ParameterAccessAttribute is rejected; no default access is assumed.
            ExceptionalVerify.NullArgument(attr, "ParameterAttributeHelper: GetAccessModifier: ParameterAccessAttribute");

            return attr.AccessModifier;
        }
    }
}
