/*
 * Backs a list of measurement rows. Clicking a row raises SelectMeasurementEvent with that row's
 * ID. The highlighted SelectedDataIndex is changed only by UpdateDataList, from SELECT and
 * UNSELECT results, so selection makes a round trip through whoever handles the event. Click
 * commands are attached only when ListData is assigned. Items must therefore already be in the
 * collection at that moment to be clickable.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoGuiBasic
{
    public class DataListViewModel : ViewModelBase
    {
        #region Events
        public event Action<int> SelectMeasurementEvent;

        public event Action SelectedIndexChangedEvent;
        #endregion

        protected ObservableCollection<DataItemViewModel> _ListData;
        private int _selectedDataIndex = -1;

        public DataListViewModel()
        {
            _ListData = new ObservableCollection<DataItemViewModel>();
        }

        public ICommand CommandSelectionChanged { get; set; }

        public ObservableCollection<DataItemViewModel> ListData
        {
            get
            {
                return _ListData;
            }
            set
            {
                Set(ref _ListData, value);
                // Attaches commands after the new collection is stored. Items added to the
                // collection later get no command.
                AssignCommands();
            }
        }

        /// <summary>
        /// Remembers the last clicked item so that repeat clicks on it are ignored.
        /// </summary>
        private DataItemViewModel prevSelection;
        protected void AssignCommands()
        {
            // Reset so that the first click in a newly assigned list always raises the event.
            prevSelection = null;

            foreach (var item in _ListData)
            {
                item.CommandMouseUp = new RelayCommand<DataItemViewModel>(Item_MouseUpEvent);
            }
        }

        public int SelectedDataIndex
        {
            get
            {
                return _selectedDataIndex;
            }
            private set
            {
                Set(ref _selectedDataIndex, value);

                // Raised after every assignment, whether or not Set found a change.
                SelectedIndexChangedEvent?.Invoke();
            }
        }

        private void Item_MouseUpEvent(DataItemViewModel item)
        {
            if (item != null)
            {
                // A second click on the same item raises nothing. prevSelection is cleared only
                // when ListData is reassigned, not by UNSELECT.
                if (prevSelection == null || prevSelection != item)
                {
                    SelectMeasurementEvent?.Invoke(item.ID);
                    prevSelection = item;
                }
            }
        }

        public void UpdateDataList(IDataOperationResult obj)
        {
            switch (obj.DataOperationType)
            {
                case MiraNeoParameters.DataOperationTypeEnum.SELECT:
                    // If no row has this ID, Find returns null. IndexOf(null) then gives -1, so
                    // the selection is cleared.
                    DataItemViewModel viewModelDataItem = Find(obj.DataItem.ID);
                    int index = _ListData.IndexOf(viewModelDataItem);

                    SelectedDataIndex = index;
                    break;

                case MiraNeoParameters.DataOperationTypeEnum.UNSELECT:
                    SelectedDataIndex = -1;
                    break;
            }
        }

        protected DataItemViewModel Find(int ID)
        {
            // Returns the first row with a matching ID, or null.
            return _ListData.FirstOrDefault(divm => divm.ID == ID);
        }
    }

    /// <summary>
    /// A read-only wrapper whose labels are computed from Model on every read and never raise
    /// change notifications.
    /// </summary>
    public class DataItemViewModel : ViewModelBase
    {
        public IDataItemModel Model { get; }

        public ICommand CommandMouseUp { get; set; }

        public DataItemViewModel(IDataItemModel model)
        {
            Model = model;
        }

        //---------
        public int ID => Model.ID;

        public string LabelName => Model.DataName;

        /// <summary>
        /// Formatted day.month.year, with 24-hour time and no seconds.
        /// </summary>
        public string LabelDateTime => Model.DateTime.ToString("dd.MM.yyyy HH:mm"); 
    }

}
