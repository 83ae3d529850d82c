/*
 * Builds the popup model for picking sensor pairs on a 16x4 grid: four rows on the M side starting
 * at column 0 and four on the S side starting at column 8. Subclasses pass a factory that builds
 * each row from an active and a passive sensor item. Every row's action is forwarded as the
 * popup's action through OnAction.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MiraNeoParameters;
using MiraNeoPopupControls;

namespace MiraNeoAscanMode
{
    public abstract class BaseComplexSensor16x4SelectionViewModel : PopupViewModelBase
    {
        public ObservableCollection<BaseComplexRow16x4ViewModel> SensorsM { get; set; }
        public ObservableCollection<BaseComplexRow16x4ViewModel> SensorsS { get; set; }

        /// <summary>
        /// ItemConstructor gets the row index 0 to 3 and the column offset, 0 for M and 8 for S;
        /// both collections are replaced whole and then announced, so bindings must re-read them.
        /// </summary>
        protected void InitSensors(Func<int, int, BaseComplexRow16x4ViewModel> ItemConstructor)
        {
            var sensorMs = new List<BaseComplexRow16x4ViewModel>();
            var sensorSs = new List<BaseComplexRow16x4ViewModel>();
            for (int i = 0; i < 4; ++i)
            {
                var itemM = ItemConstructor(i, 0);
                itemM.ActionEvent += Item_ActionEvent;
                sensorMs.Add(itemM);

                var itemS = ItemConstructor(i, 8);
                itemS.ActionEvent += Item_ActionEvent;
                sensorSs.Add(itemS);
            }
            SensorsM = new ObservableCollection<BaseComplexRow16x4ViewModel>(sensorMs);
            SensorsS = new ObservableCollection<BaseComplexRow16x4ViewModel>(sensorSs);
            OnPropertyChanged("SensorsM");
            OnPropertyChanged("SensorsS");
        }

        /// <summary>
        /// Relays any row's action to OnAction without telling which row raised it.
        /// </summary>
        protected void Item_ActionEvent()
        {
            OnAction();
        }
    }

    public class SingleActiveSinglePassiveSensor16x4SelectionViewModel : BaseComplexSensor16x4SelectionViewModel
    {
        public SingleActiveSinglePassiveSensor16x4SelectionViewModel(Single16x4SensorItem activeSensor, 
            Single16x4SensorItem passiveSensor)
        {
            InitSensors((i, j) => { return new SingleActiveSinglePassiveRow16x4ViewModel(activeSensor, passiveSensor, i, j); });
        }
    }

    public class SingleActiveQuadroPassiveSensor16x4SelectionViewModel : BaseComplexSensor16x4SelectionViewModel
    {
        public SingleActiveQuadroPassiveSensor16x4SelectionViewModel(Single16x4SensorItem activeSensor, 
            Quadro16x4SensorItem passiveSensor)
        {
            InitSensors((i, j) => { return new SingleActiveQuadroPassiveRow16x4ViewModel(activeSensor, passiveSensor, i, j); });
        }
    }
}
