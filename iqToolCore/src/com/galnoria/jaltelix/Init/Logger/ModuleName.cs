namespace com.galnoria.jaltelix.Init.Logger
{
    /// <summary>
    /// Part of the program that writes a log entry.
    /// </summary>
    public enum ModuleName
    {
        Common,
        Initialization,
        ViewModel,
        Controls,
        UI_System,
        IQ_TOOLS,
        DataInterpretation,
        IoLink,
        IODD,
        GadgetCommunication,
        IQCommunication,
        IQMaster,
        IQIOLink,
        IQIOLinkDataStorage
    }
}
