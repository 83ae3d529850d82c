/*
 * A text box that shows scroll bars only when its content needs them and jumps to the end whenever
 * its text changes, so the newest output stays in view.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MiraNeoDiagnostics.Console
{
    public class ScrollingTextBox : TextBox
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Moving the caret to the end keeps it from sitting mid-text as lines are appended.
            CaretIndex = Text.Length;
            ScrollToEnd();
        }
    }
}
