/*
 * Builds one selectable entry for each sector height range of a zoom parameter and forwards an
 * entry's action to this popup's ActionEvent. Unlike the pan and subnet popups, the size is fixed
 * and scrolling is always shown.
 */
using MiraNeoParameters;
using System.Collections.ObjectModel;

namespace MiraNeoPopupControls
{
    public class SectorZoomSelectionViewModel : PopupViewModelBase
    {

        protected SectorZoomItem _parameter;

        public ObservableCollection<SectorZoomValueViewModel> ListValues { get; set; }

        public double WidthControl { get { return 200; } }
        /// <summary>
        /// A constant height, unlike the pan and subnet popups; the always-visible scrollbar covers
        /// lists that do not fit.
        /// </summary>
        public double HeightControl { get { return 270; } }

        public string LabelTitle { get { return _parameter.Title; } }


        public System.Windows.Controls.ScrollBarVisibility VisibilityScroll { get { return System.Windows.Controls.ScrollBarVisibility.Visible; } }

        public SectorZoomSelectionViewModel(SectorZoomItem parameter)
        {
            _parameter = parameter;
            ListValues = new ObservableCollection<SectorZoomValueViewModel>();

            // An entry's position in SECTOR_HEIGHT_RANGES_MM serves as its zoom index; the list is
            // built once and never rebuilt.
            for (int height = 0; height < _parameter.SECTOR_HEIGHT_RANGES_MM.Length; height++)
            {
                var item = new SectorZoomValueViewModel(parameter, height);
                item.ActionEvent += Item_ActionEvent;

                ListValues.Add(item);
            }
        }

        private void Item_ActionEvent()
        {
            OnAction();
        }
    }

}
