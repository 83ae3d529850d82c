using WPFShared;

namespace SignalViewControlLibrary
{
	public class VolumeSignalsViewViewModel : ViewModelBase
	{
		protected double _HeightMargin;
		public double HeightMargin
		{
			get { return _HeightMargin; }
			set { Set(ref _HeightMargin, value); }
		}

		protected ViewModelBase _AscanControlVM;
		public ViewModelBase AscanControlVM
		{
			get { return _AscanControlVM; }
			set
			{
				// WidthAscan follows the view model, so the bound panel width is told too.
				if (Set(ref _AscanControlVM, value))
					OnPropertyChanged(nameof(WidthAscan));
			}
		}

		/// <summary>
		/// The signal panel is 150 wide when a signal view model is set, and 0 otherwise.
		/// </summary>
		public double WidthAscan { get { return _AscanControlVM == null ? 0 : 150; }	}
	}
}
