/*
 * Hosts a text box that takes keyboard focus and puts the caret after its last character whenever
 * it becomes visible, so typing goes straight into it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MiraNeoPopupControls
{
    public partial class KeyboardReplacementControl : UserControl
    {
        public KeyboardReplacementControl()
        {
            InitializeComponent();
        }

        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Force focus when control is rendered
            if (sender is TextBox box && (bool)e.NewValue)
            {
                // Focus is queued on the dispatcher at Input priority, so it runs after the
                // visibility change has been handled rather than inside the change notification.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() =>
                {
                    box.Focus();
                    Keyboard.Focus(box);
                    // Text.Length puts the caret after the last character, e.g. index 3 for "abc".
                    box.CaretIndex = box.Text.Length;
                }));
            }
        }
    }
}
