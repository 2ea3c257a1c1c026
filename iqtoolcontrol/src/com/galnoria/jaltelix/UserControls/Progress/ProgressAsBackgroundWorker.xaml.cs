/*
 * Runs a ProgressAction on a BackgroundWorker thread. The window overload shows a modal
 * ProgressWindow, blocks in ShowDialog until the worker's completion closes it, then rethrows any
 * exception the action raised. The other overload returns at once and forwards progress to a given
 * IOperationProgress. Report goes through ReportProgress, and the ProgressChanged handlers apply
 * each value only while no cancellation is pending.
 */
using System;
using System.ComponentModel;
using System.Windows;
using com.galnoria.jaltelix.Utils;

// ReSharper disable ConditionIsAlwaysTrueOrFalse

namespace com.galnoria.jaltelix.UserControls.Progress
{
    public class ProgressAsBackgroundWorker : OperationProgressActionBase
    {
        /// <summary>
        /// Execute configures and starts this worker; Report and Abort act on it.
        /// </summary>
        private readonly BackgroundWorker _backgroundWorker = new BackgroundWorker();

        public override void Execute(Window window, ProgressAction action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action) + " is empty");

            BeforeExecute();

            // Nothing in this class clears _progressWindow, so an instance supports a single
            // window run.
            if (_progressWindow != null)
                throw new Exception("It is prohibitet to start window, if previous has not finished yet");

            _progressWindow = new ProgressWindow();
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;

            // Captured by the DoWork lambda, so an exception from the worker thread reaches this
            // method once ShowDialog returns.
            Exception exception = null;
            _backgroundWorker.DoWork += (sender, e) =>
            {
                try
                {
                    // The window itself is the action's IOperationProgress. When the run is
                    // started through ProgressWindow's static helpers, the action's Report and
                    // Next calls come back to this runner.
                    action.Invoke(_progressWindow);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            };
            _backgroundWorker.ProgressChanged += (sender, e) =>
            {
                if (_backgroundWorker.CancellationPending == false)
                    UpdateEstimation(e.ProgressPercentage);
            };
            _backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                // Closing the window ends ShowDialog below, which is what lets Execute continue.
                _progressWindow.Close();
            };

            _backgroundWorker.RunWorkerAsync();
            // Blocks until RunWorkerCompleted closes the dialog; the worker is started first so it
            // can run while the dialog pumps messages.
            _progressWindow.ShowDialog();

            AfterExecute();

            if (exception != null)
                throw exception;
        }

        /// <summary>
        /// Returns right after starting the worker; the timing log and error handling happen later
        /// in RunWorkerCompleted.
        /// </summary>
        public override void Execute(ProgressAction action, IOperationProgress progress)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action) + " is empty");

            BeforeExecute();

            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;

            Exception exception = null;
            _backgroundWorker.DoWork += (sender, e) =>
            {
                try
                {
                    action.Invoke(progress);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            };
            _backgroundWorker.ProgressChanged += (sender, e) =>
            {
                if (_backgroundWorker.CancellationPending == false)
                    progress.Report(e.ProgressPercentage);
            };
            _backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                AfterExecute();
                // This throw happens after Execute has returned, so it surfaces in the
                // RunWorkerCompleted handler's thread rather than to Execute's caller.
                if (exception != null)
                    throw new Exception(exception.Message, exception);
            };

            _backgroundWorker.RunWorkerAsync();
        }

        public override void Abort()
        {
            // CancelAsync only sets CancellationPending and does not stop the action; from then on
            // the ProgressChanged handlers drop updates.
            _backgroundWorker.CancelAsync();
        }

        public override void Report(int percentProcessed, string message = "")
        {
            // ReportProgress throws unless WorkerReportsProgress is true, so Execute must already
            // have run.
            _backgroundWorker.ReportProgress(percentProcessed);
        }
    }
}
