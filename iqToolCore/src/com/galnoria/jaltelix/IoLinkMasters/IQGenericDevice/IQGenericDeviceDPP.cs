namespace com.galnoria.jaltelix.IoLinkMasters.IQGenericDevice
{
    /// <summary>
    /// Direct parameter page of a generic device (parameter IQParGenDevDirPage)
    /// </summary>
    public class IQGenericDeviceDPP
    {
    }
}
