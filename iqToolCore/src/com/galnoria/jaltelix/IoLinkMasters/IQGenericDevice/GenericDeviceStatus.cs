namespace com.galnoria.jaltelix.IoLinkMasters.IQGenericDevice
{
    /// <summary>
    /// Status of a generic device, as IGenericDeviceIOL.GetStatus returns it
    /// </summary>
    public class GenericDeviceStatus
    {
    }
}
