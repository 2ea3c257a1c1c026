/*
 * Lists the three IO-Link cycle time base steps as values 0 to 2, each with a Description text
 * giving its time.
 */
using com.galnoria.jaltelix.Utils;
using System.ComponentModel;

namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Text conversion for this enum goes through EnumDescriptionTypeConverter.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum IOLCycTimeBase
    {
        /// <summary>
        /// 0 – 0,1 ms
        /// </summary>
        [Description("0,1 ms")]
        ms01 = 0,

        /// <summary>
        /// 1 – 0,4 ms
        /// </summary>
        [Description("0,4 ms")]
        ms04 = 1,

        /// <summary>
        /// 2 – 1,6 ms
        /// </summary>
        [Description("1,6 ms")]
        ms16 = 2
    }
}
