/*
 * Ties the window's buttons to the view model and runs the update through a progress dialog. The
 * connect button toggles the gadget connection and then checks whether an update is possible. The
 * settings dialog edits a cloned connection configuration. The update button runs ExecuteUpdate on
 * a background worker, with a progress action that feeds both the progress bar and the taskbar.
 * Afterwards the connection is cycled back to connected. Closing is refused while the view model
 * reports an update in progress.
 */
using System.Windows;
using System;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.UserControls.Progress;
using System.Threading;
using com.galnoria.jaltelix.Utils;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.UserControls;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;

namespace com.galnoria.jaltelix.FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateMainWindow.xaml
    /// </summary>
    public partial class FirmwareUpdateMainWindow : Window
   {
      /// <summary>
      /// Main view model
      /// </summary>
      private FirmwareUpdateMainWindowViewModel _mainWindowViewModel;

      /// <summary>
      /// Progress view model
      /// </summary>
      private FirmwareUpdateProgressAction _firmwareUpdateProgressAction;

      /// <summary>
      /// Constructor
      /// </summary>
      public FirmwareUpdateMainWindow()
      {
         this.InitializeComponent();
         Icon = BitmapFrame.Create(IQToolResourceManager.GetUri("IconUrl"));
         // The UI logger is replaced before the view model is built, so logging done while the
         // constructor runs goes to this logger.
         ActiveLogger.UILogger = new IQ2UILoggerDisable();

         // The view model's constructor reads every embedded firmware image, so the version
         // lookups that follow depend on this having run first.
         _mainWindowViewModel = new FirmwareUpdateMainWindowViewModel(this);
         this.DataContext = _mainWindowViewModel;

         // The progress action writes percentages into UpdateProgressBar on the UI thread and
         // raises ProcessDataChanged, which feeds the taskbar value below.
         _firmwareUpdateProgressAction = new FirmwareUpdateProgressAction(UpdateProgressBar);
         _firmwareUpdateProgressAction.ProcessDataChanged += ProgressAction_ProcessDataChanged;
      }

      private void ProgressAction_ProcessDataChanged(int percentage)
      {
         // Reported percentages run from 0 to 100, while the taskbar needs a fraction, so for
         // example 45 becomes 0.45.
         _mainWindowViewModel.ProgressValueTaskBar = ((double)percentage) / 100;
      }

      /// <summary>
      /// Connect button callback
      /// </summary>
      /// <param name="sender">sender object</param>
      /// <param name="e">Event arguments</param>
      private void connectButton_Click(object sender, RoutedEventArgs e)
      {
         // ConnectToGadget toggles the connection: it connects when no gadget is connected and
         // disconnects otherwise, so the button is then set to whatever state results.
         _mainWindowViewModel.ConnectToGadget();
         ConnectButton.IsChecked = _mainWindowViewModel.IsConnected;
         if (_mainWindowViewModel.IsConnected)
         {
            string errorMessage;
            if (!_mainWindowViewModel.CheckUpdateCompability(out errorMessage))
            {
               // The compatibility message is turned into a throwing action so it is reported
               // through the same PropertyHelper.UIAction path as other failures, under the given
               // caption.
               Action action = () => { throw new Exception(errorMessage); };

               PropertyHelper.UIAction(this, "Firmware update is not possible", action);
            }
         }
         if (TaskbarItemInfo != null)
         {
            // The taskbar progress is cleared after every connect or disconnect.
            TaskbarItemInfo.SetCurrentValue(System.Windows.Shell.TaskbarItemInfo.ProgressValueProperty, 0.0);
         }
      }

      private void settingButton_Click(object sender, RoutedEventArgs e)
      {
         IQToolControl.Windows.SettingsWindow settingsWindow = new IQToolControl.Windows.SettingsWindow(_mainWindowViewModel.GadgetConnectionConfig);
         settingsWindow.Owner = this;
         if (settingsWindow.ShowDialog() == true)
         {
            // A clone is stored, so later edits to the dialog's object do not reach the view
            // model's configuration.
            Action action = () => { _mainWindowViewModel.GadgetConnectionConfig = (GadgetConnectionConfiguration)settingsWindow.GadgetConnectionConfiguration.Clone(); };
            PropertyHelper.UIAction(this, "Cannot save parameters", action);
         }
         // The toggle is synced with the real connection state and shows unchecked when there is
         // no active gadget.
         ConnectButton.IsChecked = GadgetManager.ActiveGadget != null ? GadgetManager.ActiveGadget.IsConnected : false;

      }

      /// <summary>
      /// Execute firmware update
      /// </summary>
      /// <param name="sender">Sender object</param>
      /// <param name="e">Event parameters</param>
      private void UpdateButton_Click(object sender, RoutedEventArgs e)
      {
         MessageBoxResult confirmationResult = MessageBox.Show(this, "Are you sure that you want to update firmware?", "Firmware update confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
         if (confirmationResult != MessageBoxResult.OK)
         {
            return;
         }

         // This lambda runs on a background worker, so every access to a control or a message box
         // below is marshalled through the Dispatcher.
         ProgressWindow.DoProgressActionBackgroundWorker((progress) =>
         {

            _mainWindowViewModel.ExecuteUpdate(progress);
            Application.Current.Dispatcher.Invoke(() =>
            {
               // ExecuteUpdate normally ends with the gadget reconnected, so this toggle
               // disconnects it and resets the view. The reconnect happens further down.
               connectButton_Click(sender, e);
               UpdateProgressBar.Value = 0.0;
               this._mainWindowViewModel.ProgressValue = 0;
               this._mainWindowViewModel.ProgressValueTaskBar = 0;
               this._mainWindowViewModel.RaiseUiUpdate();
            });

            Application.Current.Dispatcher.Invoke(() =>
            {
               MessageBox.Show(this, "Update completed");
            });
            // try to reconnect after firmware update
            if (this._mainWindowViewModel.GadgetConnectionConfig.LastCommunication == CommunicationTypes.EthernetPort)
            {
               // Only Ethernet connections wait 2 s before the reconnect attempt, on the worker
               // thread, so the window stays responsive.
               Thread.Sleep(2000);

            }
            // Reconnection only happens when the gadget is still disconnected, because calling
            // connectButton_Click on a live connection would switch it off.
            Application.Current.Dispatcher.Invoke(() =>
            {
               if (!(this._mainWindowViewModel.IsConnected))
               {
                  connectButton_Click(sender, e);
               }
            });

         }, _firmwareUpdateProgressAction);
         // This runs when DoProgressActionBackgroundWorker returns and zeroes the taskbar progress
         // once more.
         _mainWindowViewModel.ProgressValueTaskBar = 0;
      }

      /// <summary>
      /// Cancel Update button callback
      /// </summary>
      /// <param name="sender">Sender object</param>
      /// <param name="e">Event parameters</param>
      private void CancelButton_Click(object sender, RoutedEventArgs e)
      {
         // Close passes through Window_Closing, which cancels the close while an update is
         // running.
         Close();
      }

      /// <summary>
      /// Window closing callback
      /// </summary>
      /// <param name="sender">Sender object</param>
      /// <param name="e">Event parameters</param>
      private void Window_Closing(object sender, CancelEventArgs e)
      {
         // ExecuteUpdate clears this flag for its whole run and sets it again in its finally
         // block, so closing is blocked only during the update.
         if (!_mainWindowViewModel.IsUpdateNotInProgress)
         {
            e.Cancel = true;
         }
      }
   }
}
