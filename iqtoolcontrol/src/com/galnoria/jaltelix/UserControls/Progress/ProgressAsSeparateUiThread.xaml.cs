/*
 * Runs a ProgressAction on the calling thread while a ProgressWindow lives on its own STA thread
 * with its own dispatcher. Execute starts that thread, spins until the window exists, runs the
 * action, then in a finally block queues the window's close and logs the elapsed time. Report and
 * Abort marshal onto the window's dispatcher, so the action can call them from the calling thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using com.galnoria.jaltelix.Utils;

// ReSharper disable ConditionIsAlwaysTrueOrFalse

namespace com.galnoria.jaltelix.UserControls.Progress
{
    public class ProgressAsSeparateUiThread : OperationProgressActionBase
    {
        public override void Execute(Window window, ProgressAction action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action) + " is empty");

            BeforeExecute();

            var progressThread = new Thread(() =>
            {
                if (_progressWindow != null)
                    throw new Exception("It is prohibitet to start window, if previous has not finished yet");

                _progressWindow = new ProgressWindow();

                // On close this shuts down the window thread's dispatcher and clears the field, so
                // a later Execute on this instance passes the null check.
                _progressWindow.Closed += (sender, e) =>
                {
                    _progressWindow.Dispatcher.InvokeShutdown();
                    Dispatcher.CurrentDispatcher.InvokeShutdown();
                    _progressWindow = null;
                };

                // ShowDialog runs its own message loop, so Dispatcher.Run after it is reached only
                // once the window has closed.
                _progressWindow.ShowDialog();
                Dispatcher.Run();
            });

            // WPF windows require an STA thread.
            progressThread.SetApartmentState(ApartmentState.STA);
            progressThread.Start();

            // Busy-waits until the progress thread assigns the window, because the action, Report
            // and Close all dereference it. Sleep(0) yields the rest of the time slice.
            while (_progressWindow == null)
                Thread.Sleep(0);
            
            try
            {
                action.Invoke(_progressWindow);
            }
            finally
            {
                // Close runs before AfterExecute whether the action succeeds or throws, so the
                // window is closed in both cases.
                Close();
                AfterExecute();
            }
        }

        public override void Report(int percentProcessed, string message = "")
        {
            // Zero and negative percentages are ignored, so the bar and estimate only change for
            // positive values.
            if (percentProcessed <= 0)
                return;
            // Invoke blocks the calling thread until UpdateEstimation has run on the window
            // thread.
            _progressWindow.Dispatcher.Invoke(new Action(() => { UpdateEstimation(percentProcessed); }));
        }

        public override void Abort()
        {
            // This only sets the flag; the action stops only if it polls IsCanceled on the
            // progress object it was given, which is this window.
            _progressWindow?.Dispatcher.Invoke(new Action(() => { _progressWindow.IsCanceled = true; }));
        }

        private void Close(string errorMessage = "")
        {
            // BeginInvoke queues the close without waiting; inside the callback, CurrentDispatcher
            // is the window thread's dispatcher.
            _progressWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (errorMessage.IsNullOrEmpty() == false)
                    MessageBox.Show(_progressWindow, "Task was finished with error: " + errorMessage + " ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                Dispatcher.CurrentDispatcher.InvokeShutdown();
                _progressWindow.Close();
            }));
        }
    }
}
