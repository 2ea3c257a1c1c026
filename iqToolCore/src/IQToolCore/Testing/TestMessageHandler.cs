namespace iqToolCore.Testing
{
    /// <summary>
    /// Test message handler delegate
    /// </summary>
    /// <param name="message">Message</param>
    public delegate void TestMessageHandler (string message);
}
