/*
 * Code-behind for the signal view user control. The constructor loads the XAML, and the
 * data-context handler reads the sender and the new value without using them.
 */
using System.Windows;
using System.Windows.Controls;
using WPFShared;

namespace SignalViewControlLibrary
{
	/// <summary>
	/// Interaction logic for SignalViewControl.xaml
	/// </summary>
	public partial class SignalViewControl : UserControl
	{
		#region Constructors
		public SignalViewControl()
		{
			InitializeComponent();
		}

		#endregion Constructors

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement element = (FrameworkElement)sender;
			object data = e.NewValue;
		}
	}
}
