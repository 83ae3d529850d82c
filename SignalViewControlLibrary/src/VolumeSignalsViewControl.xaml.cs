/*
 * Code-behind of a WPF user control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using VisualisationControlBase;
using System.Windows.Controls;
using DataViewControlsDrawingLayers;
using DataViewControlsRenderingLayers;

namespace SignalViewControlLibrary
{
	/// <summary>
	/// Interaction logic for VolumeSignalsViewControl.xaml
	/// </summary>
	public partial class VolumeSignalsViewControl : UserControl
	{
		public VolumeSignalsViewControl()
		{
			InitializeComponent();
		}
	}
}
