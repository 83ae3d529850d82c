/*
 * Specialises the generic string-selection view model for energy-boosting values; all behaviour
 * comes from the base class.
 */
using MiraNeoParameters;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class EnergyBoostingSelectionViewModel : ParameterStringSelectionViewModel<EnergyBoostingEnum>
    {
        public EnergyBoostingSelectionViewModel(EnergyBoostingItem parameter) : base(parameter)
        {
        }
    }
}
