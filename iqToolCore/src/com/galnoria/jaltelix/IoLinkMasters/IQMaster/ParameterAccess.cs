/*
 * Names access levels 0 to 3, with a second set of names aliasing them: Primary equals ReadOnly.
 */
namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    public enum ParameterAccess
    {
        Undefined = 0,
        ReadOnly = 1,
        WriteOnly = 2,
        ReadWrite = 3,
        None = Undefined,
        Primary = ReadOnly,
        Secondary = WriteOnly,
        Exchange = ReadWrite
    }
}
