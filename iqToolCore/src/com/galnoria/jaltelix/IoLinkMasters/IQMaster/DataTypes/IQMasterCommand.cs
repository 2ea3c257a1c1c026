/*
 * Command codes for master requests, numbered consecutively from 0x21 to 0x28.
 */
namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataTypes
{
    public enum IQMasterCommand
    {
        SetOperMode = 0x21,
        GetStatus = 0x22,
        SetPDOut = 0x23,
        ODWriteRequest = 0x24,
        ODWriteResponse = 0x25,
        ODReadRequest = 0x26,
        ODReadResponse = 0x27,
        GetEvent = 0x28
    }
}
