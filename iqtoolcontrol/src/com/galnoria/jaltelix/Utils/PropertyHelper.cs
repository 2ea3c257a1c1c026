using System;
using System.Windows;
using com.galnoria.jaltelix.Init.Logger;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Runs user interface actions so that a failure is shown to the user instead of ending the program.
    /// </summary>
    public static class PropertyHelper
    {
        /// <summary>
        /// Runs the action; if it throws, the failure is logged and its message is shown in a message box.
        /// </summary>
        /// <param name="owner">Window owning the message box, or null.</param>
        /// <param name="errorTitle">Title of the message box.</param>
        /// <param name="action">Action to run.</param>
        public static void UIAction(Window owner, string errorTitle, Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                ActiveLogger.Error(ModuleName.UI_System, errorTitle, exception);
                MessageBox.Show(owner, exception.Message, errorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
