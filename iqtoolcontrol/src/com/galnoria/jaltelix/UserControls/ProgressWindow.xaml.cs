/*
 * Modal progress dialog that also serves as the IOperationProgress passed to actions. The static
 * DoProgressAction methods create a runner, store it in one static field and execute it. Instance
 * Init, Report, Next and Error calls then forward to that shared runner, so each new call replaces
 * the runner used by every window. The cancel click handler aborts the runner and marks this
 * window as canceled.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Logger = com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.UserControls.Progress;
using com.galnoria.jaltelix.Utils;
using ProgressAsBackgroundWorker = com.galnoria.jaltelix.UserControls.Progress.ProgressAsBackgroundWorker;


namespace com.galnoria.jaltelix.UserControls
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class ProgressWindow : Window, IOperationProgress
    {
        private const Logger.ModuleName _currentModule = Logger.ModuleName.Controls;
        /// <summary>
        /// Because this field is static, instance calls forward to the runner created last. If no
        /// DoProgressAction method has run, it is still null.
        /// </summary>
        private static IOperationProgressAction _operationProgressAction;

        public ProgressWindow()
        {
            InitializeComponent();
            Uri iconUri = new Uri("pack://application:,,,/iqtoolcontrol;Component/Resources/iq.ico", UriKind.RelativeOrAbsolute);
            Icon = BitmapFrame.Create(iconUri);
        }

        private void onCancelClick(object sender, RoutedEventArgs e)
        {
            // Abort runs first so the background worker sees CancellationPending. Setting
            // IsCanceled afterwards lets actions that poll this window stop.
            _operationProgressAction.Abort();
            IsCanceled = true;
        }

        public int PercentProcessed { get; protected set; }

        public void Init(string taskName)
        {
            // The Init overloads must be called after a DoProgressAction method has set the
            // runner.
            _operationProgressAction.Init(taskName);
        }

        public void Init(string taskName, ulong actionsQuantity)
        {
            _operationProgressAction.Init(taskName, actionsQuantity);
        }

        /// <summary>
        /// Blocks until the action finishes: the action runs on the calling thread while the dialog
        /// runs on its own thread.
        /// </summary>
        public static void DoProgressActionUiThread(Window window, OperationProgressActionBase.ProgressAction action)
        {
            _operationProgressAction = new ProgressAsSeparateUiThread();
            _operationProgressAction.Execute(window, action);
        }

        /// <summary>
        /// Blocks in a modal dialog while the action runs on a worker thread; the action's
        /// exception is rethrown here.
        /// </summary>
        public static void DoProgressActionBackgroundWorker(Window window, OperationProgressActionBase.ProgressAction action)
        {
            _operationProgressAction = new ProgressAsBackgroundWorker();
            _operationProgressAction.Execute(window, action);
        }

        /// <summary>
        /// Returns immediately; progress goes to the supplied object instead of a window.
        /// </summary>
        public static void DoProgressActionBackgroundWorker(OperationProgressActionBase.ProgressAction action, IOperationProgress progress)
        {
            _operationProgressAction = new ProgressAsBackgroundWorker();
            _operationProgressAction.Execute(action, progress);
        }

        public void Report(int percentProcessed, string message = "")
        {
            _operationProgressAction.Report(percentProcessed, message);
        }

        public void Next(string message = "")
        {
            _operationProgressAction.Next(message);
        }

        public bool IsCanceled { get; set; }


        public void Error(string errorMessage)
        {
            // Marshals to the application dispatcher, shows an error box owned by this window, and
            // then aborts the shared runner.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show(this, "Task was finished with error: " + errorMessage + " ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                _operationProgressAction.Abort();
            }));
        }
    }
}
