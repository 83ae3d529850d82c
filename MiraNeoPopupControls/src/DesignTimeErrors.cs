/*
 * Provides two fixed sample error entries, one for a left wedge and one for a right wedge. They
 * are exposed through a property with the same name and item type as
 * BatteryInfoViewModel.ItemsErrors.
 */
using System.Collections.ObjectModel;

namespace MiraNeoPopupControls
{
    public class DesignTimeErrors
    {
        public ObservableCollection<ErrorItemViewModel> ItemsErrors { get; set; }

        public DesignTimeErrors()
        {
            // ItemsGuide is not set in either sample, so both entries carry a null guide list.
            ItemsErrors = new ObservableCollection<ErrorItemViewModel>()
            {
                new ErrorItemViewModel()
                {
                     TextError = "Sample error 1",
                     TextSN = "SN 1",
                     IsLeft = true,
                },
                new ErrorItemViewModel()
                {
                     TextError = "Sample error 2",
                     TextSN = "SN 2",
                     IsLeft = false,
                },
            };
        }
    }
}
