using System;
using System.Reflection;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Extension methods for enum values.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Converts the enum value to its number in the given type, e.g. a member with value 1 to (byte)1.
        /// </summary>
        /// <typeparam name="T">Numeric type of the result.</typeparam>
        /// <param name="value">Enum value.</param>
        /// <returns>The number of the value.</returns>
        /// <exception cref="OverflowException">If the number does not fit in <typeparamref name="T"/>.</exception>
        public static T GetValue<T>(this Enum value)
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Gets the attribute put on the enum member.
        /// </summary>
        /// <typeparam name="TAttr">Attribute type.</typeparam>
        /// <param name="value">Enum value.</param>
        /// <returns>The attribute, or null when the member has none or the value is no single member.</returns>
        public static TAttr GetAttribute<TAttr>(this Enum value) where TAttr : Attribute
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field == null ? null : field.GetCustomAttribute<TAttr>();
        }
    }
}
