using System;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    /// <summary>
    /// Attribute for parameter size in the IO-Link protocol.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ParameterSizeAttribute : Attribute
    {
        /// <summary>
        /// Variable size of the parameter.
        /// </summary>
        public const int Variable = 0;

        /// <summary>
        /// Parameter size is not defined.
        /// </summary>
        public const int NotDefined = -1;

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public int Size { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterSizeAttribute"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        public ParameterSizeAttribute(int size)
        {
            // Stored unchecked. Besides a concrete size, callers may pass Variable (0) or
            // NotDefined (-1).
            Size = size;
        }
    }
}
