/*
 * Converts a bound double height into that height minus 50 for one-way bindings. NaN passes
 * through unchanged, and converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace com.galnoria.jaltelix.UserControls.Converters
{
    public class BindingHeightConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast accepts only a boxed double, so any other value type throws here.
            double height=(double)value;
            if (!double.IsNaN(height))
                height -= 50;
            return height;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Not implemented.");
        }
    }
}
