using System;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    /// <summary>
    /// Attribute for parameter access from IO-Link master.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ParameterAccessAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the access modifier.
        /// </summary>
        /// <value>The access modifier.</value>
        public ParameterAccess AccessModifier { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterAccessAttribute"/> class.
        /// </summary>
        /// <param name="accessModifier">The access modifier.</param>
        public ParameterAccessAttribute(ParameterAccess accessModifier)
        {
            // At most one per enum field (AllowMultiple = false);
            // ParameterAttributeHelper.GetAccessModifier reads it back.
            AccessModifier = accessModifier;
        }
    }
}
