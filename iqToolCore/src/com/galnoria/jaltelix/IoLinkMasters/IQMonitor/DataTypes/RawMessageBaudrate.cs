/*
 * Selects AUTO, which is 0 and therefore the enum's default, or COM1 to COM3.
 */
namespace com.galnoria.jaltelix.IoLinkMasters.IQMonitor.DataTypes
{
    public enum RawMessageBaudrate
    {
        AUTO = 0,
        COM1 = 1,
        COM2 = 2,
        COM3 = 3,
    }
}
