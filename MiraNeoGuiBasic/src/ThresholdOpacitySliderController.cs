/*
 * Builds a VSliderThresholdOpacityController over the given threshold and opacity items, and
 * exposes only that controller's view model for binding.
 */
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class ThresholdOpacitySliderController
    {
        protected VSliderThresholdOpacityController _controllerThreshold;

        public ThresholdOpacitySliderController(MipThresholdItem threshold, TextureOpacityItem opacity)
        {
            _controllerThreshold = new VSliderThresholdOpacityController(threshold, opacity);
        }

        public WPFShared.ViewModelBase ViewModelThresholdOpacity
        {
            get { return _controllerThreshold.ViewModel; }
        }
    }
}
