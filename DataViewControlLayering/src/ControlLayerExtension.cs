/*
 * Wraps another layer and forwards view-model initialization to that wrapped component, if one was
 * set.
 */
namespace DataViewControlLayering
{
	public abstract class ControlLayerExtension : ViewControlLayer
	{
		protected ViewControlLayer component;

		public void SetComponent(ViewControlLayer component)
		{
			this.component = component;
		}

		public override void InitViewModel(WPFShared.ViewModelBase vm)
		{
			component?.InitViewModel(vm);
		}
	}
}
