/*
 * Wraps a VSliderDigitalGainController built from a ColorGainItem and exposes only its view model,
 * so a view can bind to the vertical gain slider without reaching the controller.
 */
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    public class DigitalGainSliderController
    {
        #region MVC
        protected VSliderDigitalGainController _controllerDigitalGain;
        #endregion MVC

        #region Init
        public DigitalGainSliderController(ColorGainItem colorItem)
        {
            _controllerDigitalGain = new VSliderDigitalGainController(colorItem);
        }

        public WPFShared.ViewModelBase ViewModelDigitalGain { get { return _controllerDigitalGain.ViewModel; } }
        #endregion Init
    }
}
