/*
 * Wraps a text box and exposes an unsigned Value dependency property, which defaults to 0, for
 * bindings. Typed input is screened before it reaches the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IQToolControl.Controls
{
    /// <summary>
    /// Interaction logic for PositiveIntegerTextBox.xaml
    /// </summary>
    public partial class PositiveIntegerTextBox : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(uint), typeof(PositiveIntegerTextBox));

        public uint Value
        {
            get { return (uint)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public PositiveIntegerTextBox()
        {
            InitializeComponent();
            _textBox.PreviewTextInput += previewTextInput;
            // Bindings inside the layout root resolve against this control, and so against its
            // Value.
            LayoutRoot.DataContext = this;
        }

        private void previewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each text composition must parse as a uint: "7" passes, while "-" or "a" is dropped
            // by marking the event handled.
            if (!uint.TryParse(e.Text, out _))
            {
                e.Handled = true;
            }
        }
    }
}
