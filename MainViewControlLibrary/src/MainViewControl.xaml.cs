namespace MainViewControlLibrary
{
    /// <summary>
    /// Interaction logic for MainViewControl.xaml
    /// </summary>
    public partial class MainViewControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; all state lives in the view model bound to this
        /// control.
        /// </summary>
        public MainViewControl()
        {
            this.InitializeComponent();
        }
    }
}
