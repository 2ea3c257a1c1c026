namespace IQToolCore.IQGadget
{
    /// <summary>
    /// Class for mode settings.
    /// </summary>
    public class IQModeSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IQModeSettings"/> class with default parameters.
        /// </summary>
        /// <param name="statusTimer">Status timer in ms.</param>
        /// <param name="requestTimeout">Request timeout in ms.</param>
        public IQModeSettings(int statusTimer, int requestTimeout)
        {
            // The parameters come status timer first and timeout second, the reverse of the
            // assignment order here.
            RequestTimeoutMS = requestTimeout;
            StatusTimerMS = statusTimer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IQModeSettings"/> class with default parameters.
        /// </summary>
        public IQModeSettings()
        {
            // Parameterless defaults are a 1000 ms request timeout and a 50 ms status timer.
            RequestTimeoutMS = 1000;
            StatusTimerMS = 50;
        }

        /// <summary>
        /// Request time out in milliseconds.
        /// </summary>
        /// <value>The request time out in milliseconds.</value>
        public int RequestTimeoutMS { get; set; }

        /// <summary>
        /// Request status timer in ms.
        /// </summary>
        /// <value>The status timer in ms.</value>
        public int StatusTimerMS { get; set; }

        /// <summary>
        /// Creates new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            // A shallow copy is enough because both members are ints, so the copy shares no state
            // with the original.
            return MemberwiseClone();
        }
    }

}
