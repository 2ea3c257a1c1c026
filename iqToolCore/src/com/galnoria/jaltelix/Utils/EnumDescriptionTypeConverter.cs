using System;
using System.ComponentModel;
using System.Globalization;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Shows an enum member as the text of its <see cref="DescriptionAttribute"/>, or by its name when it has none.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumDescriptionTypeConverter"/> class.
        /// </summary>
        /// <param name="type">Enum type to convert.</param>
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Converts an enum value to its description text; other conversions are left to <see cref="EnumConverter"/>.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum)
            {
                DescriptionAttribute description = ((Enum)value).GetAttribute<DescriptionAttribute>();
                if (description != null)
                    return description.Description;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
