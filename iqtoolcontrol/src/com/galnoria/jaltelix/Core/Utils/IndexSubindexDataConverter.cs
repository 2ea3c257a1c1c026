using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.Core.Utils
{
    /// <summary>
    /// Multi convert IOLData for Index, Subindex and Data to array of UInt16 and Byte
    /// </summary>
    public class IndexSubindexDataMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Runs IMultiValueConverter Convert method
        /// </summary>
        /// <param name="values"> Array of objects, in this case IOLData to convert</param>
        /// <param name="targetType">The array type of the target property, as a System.Type object. Commonly used myltibinding collection</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Returns IList</returns>
        public object Convert (object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects at least three bound values, in the order index, subindex, data; fewer
            // values throw IndexOutOfRangeException. A value that is not IOLData, such as
            // DependencyProperty.UnsetValue while a binding is pending, becomes null and fails the
            // checks below.
            IOLData index = values[0] as IOLData;
            IOLData subindex = values[1] as IOLData;
            IOLData data = values[2] as IOLData;

            ExceptionalVerify.NullArgument (index, "IndexSubindexMultiConverter index object");
            ExceptionalVerify.NullArgument (subindex, "IndexSubindexMultiConverter subindex object");
            ExceptionalVerify.NullArgument (data, "IndexSubindexMultiConverter data object");

            // Index must be readable as UInt16 and subindex as Byte. Data has no type check and is
            // passed on as its hex array.
            ExceptionalVerify.True (index.IsTypeToGet (IOLDataType.uint16), "IndexSubindexMultiConverter wrong index type");
            ExceptionalVerify.True (subindex.IsTypeToGet (IOLDataType.uint8), "IndexSubindexMultiConverter wrong subindex type");

            // Consumers read the items by position, so the order index, subindex, data must stay
            // as it is.
            return new List<object>
            {
                index.UInt16Data,
                subindex.ByteData,
                data.HexArrData
            };
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack (object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings work with this converter; a two-way update ends here and
            // throws.
            throw new System.NotImplementedException ();
        }
    }


    /// <summary>
    /// Multi convert IOLData for Index and Subindex to array of UInt16 and Byte
    /// </summary>
    public class IndexSubindexMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Runs IMultiValueConverter Convert method
        /// </summary>
        /// <param name="values"> Array of objects, in this case IOLData to convert</param>
        /// <param name="targetType">The array type of the target property, as a System.Type object. Commonly used myltibinding collection</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Returns IList</returns>
        public object Convert (object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects at least two IOLData values, index then subindex. Any further values are
            // ignored, and a non-IOLData value becomes null and fails the check below.
            IOLData index = values[0] as IOLData;
            IOLData subindex = values[1] as IOLData;

            ExceptionalVerify.NullArgument (index, "IndexSubindexMultiConverter index object");
            ExceptionalVerify.NullArgument (subindex, "IndexSubindexMultiConverter subindex object");

            ExceptionalVerify.True (index.IsTypeToGet (IOLDataType.uint16), "IndexSubindexMultiConverter wrong index type");
            ExceptionalVerify.True (subindex.IsTypeToGet (IOLDataType.uint8), "IndexSubindexMultiConverter wrong subindex type");

            // Consumers read the items by position, so index must stay first and subindex second.
            return new List<object>
            {
                index.UInt16Data,
                subindex.ByteData
            };
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack (object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings work with this converter; any convert-back call throws.
            throw new System.NotImplementedException ();
        }
    }
}
