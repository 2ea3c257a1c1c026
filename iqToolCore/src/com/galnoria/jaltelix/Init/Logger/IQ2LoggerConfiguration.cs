namespace com.galnoria.jaltelix.Init.Logger
{
    /// <summary>
    /// Settings applied by <see cref="ActiveLogger.Configure"/>.
    /// </summary>
    public class IQ2LoggerConfiguration
    {
        /// <summary>
        /// Gets or sets whether the log is written to a file.
        /// </summary>
        public bool IsFileLog { get; set; }
    }
}
