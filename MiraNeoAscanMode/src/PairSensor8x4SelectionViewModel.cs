/*
 * Builds the popup for a sensor pair on the 8x4 grid. It shows four rows, and each row is built
 * from the same Pair8x4SensorItem with its own index, 0 to 3. A row's ActionEvent is passed on as
 * this popup's OnAction, so an action in any row reaches whoever listens to the popup.
 */
using MiraNeoParameters;
using MiraNeoPopupControls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WPFShared;


namespace MiraNeoAscanMode
{
    public class PairSensor8x4SelectionViewModel : PopupViewModelBase
    {
        #region property
        public ObservableCollection<PairRow8x4ViewModel> Sensors { get; set; }
        #endregion

        #region ctr
        public PairSensor8x4SelectionViewModel(Pair8x4SensorItem pairSensor)
        {
            List<PairRow8x4ViewModel> items = new List<PairRow8x4ViewModel>();
            for (int i = 0; i < 4; i++)
            {
                PairRow8x4ViewModel item = new PairRow8x4ViewModel(pairSensor, i);
                item.ActionEvent += Item_ActionEvent;
                items.Add(item);
            }
            Sensors = new ObservableCollection<PairRow8x4ViewModel>(items);
            // Raised once the collection exists, so a view bound during construction reads the
            // four rows.
            OnPropertyChanged(nameof(Sensors));
        }
        #endregion

        #region method
        protected void Item_ActionEvent()
        {
            OnAction();
        }
        #endregion
    }
}
