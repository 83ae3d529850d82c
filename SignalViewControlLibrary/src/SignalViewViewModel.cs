/*
 * Gives each drawing layer a slot for its own sub-view-model. A layer's InitViewModel casts this
 * object to the matching interface and stores its view model in that slot. SignalTgcSlopeLayer and
 * SignalRuleDbLayer, for example, throw when their interface is missing. The base controller
 * creates the instance in InitViewModel and sets the load and size commands on it. The slots are
 * plain auto-properties, so this class raises no change notification when one is set.
 */
using DataViewControlLayering;
using DataViewControlsDrawingLayers;
using Rules;
using WPFShared;

namespace SignalViewControlLibrary
{
	/// <summary>
	/// ViewModel class of the signal view controls.
	/// </summary>
	public class SignalViewViewModel : VisualisationControlBase.VisualisationControlBaseVM,
		IImageViewControl,
		DataViewControlsDrawingLayers.IGridViewModel,
		ITgcSlopeViewModel,
		IInsideRulesViewModel,
		ITgcRuleViewModel,
		IGated1ViewControl,
		IGated2ViewControl,
		IZoomAreaViewModel,
		DataViewControlsDrawingLayers.ICrossCursorViewModel,
		IMouseCatchingViewModel
	{
		#region IViewModel interface methods

		#region IImageViewControl

		public ViewModelBase ImageViewModel { get; set; }

		#endregion IImageViewControl

		#region DataViewControlsDrawingLayers.IGridViewModel

		public ViewModelBase GridViewModel { get; set; }

		#endregion DataViewControlsDrawingLayers.IGridViewModel

		#region ITgcSlopeViewModel

		/// <summary>
		/// SignalTgcSlopeLayer fills this with its LinesSetVM. There is one slot, so a view hosts
		/// one TGC slope layer view model.
		/// </summary>
		public ViewModelBase TgcSlopeViewModel { get; set; }

		#endregion ITgcSlopeViewModel

		#region IInsideRulesViewModel

		public ViewModelBase InsideRulesViewModel { get; set; }

		#endregion IInsideRulesViewModel

		#region ITgcRuleViewModel

		/// <summary>
		/// SignalRuleDbLayer fills this with its LinesAndLabelsVM.
		/// </summary>
		public ViewModelBase TgcRuleViewModel { get; set; }
		#endregion ITgcRuleViewModel

		#region IGated1ViewControl

		public ViewModelBase Gates1ViewModel { get; set; }

		#endregion IGated1ViewControl

		#region IGated2ViewControl

		public ViewModelBase Gates2ViewModel { get; set; }

		#endregion IGated2ViewControl

		#region IZoomAreaViewModel

		public ViewModelBase ZoomAreaViewModel { get; set; }

		#endregion IZoomAreaViewModel

		#region ICrossCursorViewModel

		public ViewModelBase CrossCursorViewModel { get; set; }

		#endregion ICrossCursorViewModel

		#region IMouseCatchingViewModel

		public ViewModelBase MouseCatchingViewModel { get; set; }

		#endregion IMouseCatchingViewModel

		#endregion IViewModel interface methods
	}
}
