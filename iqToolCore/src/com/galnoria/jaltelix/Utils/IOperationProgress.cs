namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Progress reporting of a long operation, and its cancellation.
    /// </summary>
    public interface IOperationProgress
    {
        /// <summary>
        /// Gets or sets whether the operation was cancelled; the operation polls it and stops early.
        /// </summary>
        bool IsCanceled { get; set; }

        /// <summary>
        /// Starts a task without a known number of steps.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        void Init(string taskName);

        /// <summary>
        /// Starts a task made of the given number of equal steps.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        /// <param name="actionsQuantity">Number of steps, more than zero.</param>
        void Init(string taskName, ulong actionsQuantity);

        /// <summary>
        /// Reports the progress in percent.
        /// </summary>
        /// <param name="percentProcessed">Percent done, 0 to 100.</param>
        /// <param name="message">Text shown with the progress.</param>
        void Report(int percentProcessed, string message = "");

        /// <summary>
        /// Reports that one more step is done.
        /// </summary>
        /// <param name="message">Text shown with the progress.</param>
        void Next(string message = "");
    }
}
