using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.UserControls.Progress;
using System.Windows;
using System.Windows.Controls;

namespace com.galnoria.jaltelix.FirmwareUpdate
{
    /// <summary>
    /// Firmware update progress action implementation
    /// </summary>
    public class FirmwareUpdateProgressAction : OperationProgressActionBase
    {
        /// <summary>
        /// Attached progress bar
        /// </summary>
        ProgressBar _progressBar = null;

        /// <summary>
        /// Progress data changed event
        /// </summary>
        /// <param name="percentage"></param>
        public delegate void ProcessDataChangedHandler(int percentage);

        /// <summary>
        /// Progress data changed event
        /// </summary>
        public event ProcessDataChangedHandler ProcessDataChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="progressBar">Attached ProgressBar object</param>
        public FirmwareUpdateProgressAction(ProgressBar progressBar)
        {
            _progressBar= progressBar;
        }

        /// <summary>
        /// Report progress changes
        /// </summary>
        /// <param name="percentProcessed">Percentage of progress</param>
        public override void Report(int percentProcessed, string message = "")
        {
            // Report may come from the worker thread; Invoke marshals to the UI thread and waits
            // until the bar and listeners are updated.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The percent maps directly onto the bar, whose XAML range is 0 to 100.
                _progressBar.Value = percentProcessed;
                // The event is raised on the UI thread, so handlers may set bound properties
                // directly.
                ProcessDataChanged?.Invoke(percentProcessed);
            });
        }        
    }
}
