/*
 * A WPF user control holds a block of hardware test labels and buttons and turns that block on or
 * off as a unit. EnableTestSection and DisableTestSection set IsEnabled on the same eleven
 * controls to true or false, so they can be called in any order and the last call decides the
 * state. TestAction wraps a delegate so that any exception it throws ends in a modal error box
 * showing its message rather than propagating.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using System.Windows.Controls;
using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.Communication;
using System.Windows;

namespace IQToolControl.Controls
{
    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    public partial class IQInterfaceGadgetInfoControl : UserControl
    {
        public IQInterfaceGadgetInfoControl()
        {
            // This must run first, since it creates the named controls from the XAML; calling
            // EnableTestSection or DisableTestSection before it would hit null fields.
            InitializeComponent();
        }

        private void GenerateButton_Click(object sender, RoutedEventArgs e)
        {

        }

        //---------------------------------------------------------------

        private void TestAction(Action action)
        {
            // Runs a hardware test step and shows any exception message in an error box instead of
            // letting it reach the UI thread.
            try
            {
                // The delegate runs on the calling thread, so a long step holds up the UI until it
                // returns.
                action();
            }
            catch (Exception exception)
            {
                // Only the Message is shown, so the stack trace and inner exceptions are dropped.
                // The exception is not rethrown, and the caller carries on after the box is closed
                // as if the step had finished.
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void DisableTXCQButton_Click(object sender, RoutedEventArgs e)
        {

        }

        //---------------------------------------------------------------

        private void TestLEDButton_Click(object sender, RoutedEventArgs e)
        {

        }
        private void TestRS232Button_Click(object sender, RoutedEventArgs e)
        {

        }
        private void TestTriggerOut1In1Button_Click(object sender, RoutedEventArgs e)
        {

        }
        private void TestTriggerOut2In1Button_Click(object sender, RoutedEventArgs e)
        {

        }
        private void TestZMDHighButton_Click(object sender, RoutedEventArgs e)
        {

        }
        private void TestZMDLowButton_Click(object sender, RoutedEventArgs e)
        {

        }
        private void TestSupplyButton_Click(object sender, RoutedEventArgs e)
        {

        }
        private void TestSSPButton_Click(object sender, RoutedEventArgs e)
        {

        }
        private void TestIOLMonDir_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Enables every test label and button; DisableTestSection must list the same controls so
        /// the two stay in step.
        /// </summary>
        public void EnableTestSection()
        {
            // The two labels are switched with the buttons, so the section's text greys out along
            // with them.
            TestActionLabel.IsEnabled = true;
            TestResultLabel.IsEnabled = true;
            TestLEDButton.IsEnabled = true;
            TestRS232Button.IsEnabled = true;
            TestIn1Out1Button.IsEnabled = true;
            TestIn1Out2Button.IsEnabled = true;
            TestOutputSupply.IsEnabled = true;
            TestZMDGndButton.IsEnabled = true;
            TestZMD24Button.IsEnabled = true;
            TestSSPButton.IsEnabled = true;
            TestDirectionButton.IsEnabled = true;
        }

        /// <summary>
        /// Disables exactly the controls EnableTestSection enables.
        /// </summary>
        public void DisableTestSection()
        {
            // Only IsEnabled changes, and visibility and content stay as they were, so a later
            // EnableTestSection brings the section back unchanged.
            TestActionLabel.IsEnabled = false;
            TestResultLabel.IsEnabled = false;
            TestLEDButton.IsEnabled = false;
            TestRS232Button.IsEnabled = false;
            TestIn1Out1Button.IsEnabled = false;
            TestIn1Out2Button.IsEnabled = false;
            TestOutputSupply.IsEnabled = false;
            TestZMDGndButton.IsEnabled = false;
            TestZMD24Button.IsEnabled = false;
            TestSSPButton.IsEnabled = false;
            TestDirectionButton.IsEnabled = false;
        }

        private void MTPModeOnButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MTPModeOffButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SendMTPExitCode()
        {

        }
    }
}
