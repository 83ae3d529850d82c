/*
 * Backs a data panel that shows an active and a passive list of data items, sort-direction icons,
 * and the enabled state of the item commands. The constructor wires the active list's events to
 * this class, which re-raises the chosen measurement id and re-signals the rename, share and
 * remove flags. SetDataLists replaces both lists and the sort state in one step, while
 * UpdateDataList passes single changes to the active list only. The connection type and the
 * feature flags in the shared ParameterSet decide the visibility and opacity of some controls.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using LicensingEngine;
using MiraNeoParameters;
using WPFShared;

namespace MiraNeoGuiBasic
{
    public class PanelDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by SetDataLists; both icon getters read it, and at most one of them shows a
        /// direction at a time.
        /// </summary>
        protected DataSortTypeEnum _sortType;
        protected ParameterSet _config;
        protected bool _IsEnabledSave;
        protected bool _IsEnabledNew;

        public string ImageSortName
        {
            get
            {
                // Descending shows the down arrow and ascending shows the up arrow; any date sort,
                // or any other value, shows the neutral name icon.
                switch (_sortType)
                {
                    case DataSortTypeEnum.NAME_DESCENDING:
                        return "/MiraNeoGuiBasic;component/DataPanel/Images/Data_SortNameDown.png";
                    case DataSortTypeEnum.NAME_ASCENDING:
                        return "/MiraNeoGuiBasic;component/DataPanel/Images/Data_SortNameUp.png";
                    default:
                        return "/MiraNeoGuiBasic;component/DataPanel/Images/Data_SortNameNone.png";
                }
            }
        }

        public string ImageSortDate
        {
            get
            {
                // Mirror of ImageSortName: for example, DATE_ASCENDING yields the up arrow here
                // and the neutral icon there.
                switch (_sortType)
                {
                    case DataSortTypeEnum.DATE_DESCENDING:
                        return "/MiraNeoGuiBasic;component/DataPanel/Images/Data_SortDateDown.png";
                    case DataSortTypeEnum.DATE_ASCENDING:
                        return "/MiraNeoGuiBasic;component/DataPanel/Images/Data_SortDateUp.png";
                    default:
                        return "/MiraNeoGuiBasic;component/DataPanel/Images/Data_SortDateNone.png";
                }
            }
        }

        public ICommand CommandSortName { get; set; }
        public ICommand CommandSortDate { get; set; }

        public Visibility Visibility8x4
        {
            get
            {
                // Re-evaluated when the connection configuration raises its type-changed event,
                // through UpdateConfigurationVisibility.
                if (_config.ConnectionConfiguration.IsType8x4)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility Visibility16x4
        {
            get
            {
                if (_config.ConnectionConfiguration.IsType16x4)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Subscribed in the constructor to ConfigurationTypeChangedEvent; both visibilities are
        /// signalled because a type change can flip either one.
        /// </summary>
        protected void UpdateConfigurationVisibility()
        {
            OnPropertyChanged(nameof(Visibility8x4));
            OnPropertyChanged(nameof(Visibility16x4));
        }

        public double OpacityDeveloper
        {
            get
            {
                // Controls bound to this are dimmed to 0.3 opacity without the developer feature
                // and are fully opaque with it; OpacityEBoosting follows the same rule.
                if (!_config.FeaturesContainer.HasFeature(FeatureType.Developer))
                {
                    return 0.3;
                }
                else
                {
                    return 1;
                }
            }
        }

        public double OpacityEBoosting
        {
            get
            {
                if (!_config.FeaturesContainer.HasFeature(FeatureType.EBoosting))
                {
                    return 0.3;
                }
                else
                {
                    return 1;
                }
            }
        }

        public DataListViewModel ActiveListVM { get; set; }
        public DataListViewModel PassiveListVM { get; set; }

        public Visibility VisibilityPassive
        {
            get
            {
                // Returns Hidden rather than Collapsed, so the passive area keeps its layout space
                // when empty; only SetDataLists signals this property.
                if (PassiveListVM.ListData.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public ICommand CommandSave { get; set; }
        public ICommand CommandRename { get; set; }
        public ICommand CommandShare { get; set; }
        public ICommand CommandDelete { get; set; }
        public ICommand CommandNew { get; set; }
        public ICommand CommandDefault { get; set; }

        public bool IsEnabledSave
        {
            get => _IsEnabledSave;
            set => Set(ref _IsEnabledSave, value);
        }

        public bool IsEnabledRename
        {
            // A SelectedDataIndex of -1 means no selection; these three flags are re-signalled by
            // ActiveListVM_SelectedIndexChangedEvent.
            get => ActiveListVM.SelectedDataIndex != -1;
        }

        public bool IsEnabledShare
        {
            get => ActiveListVM.SelectedDataIndex != -1;
        }

        public bool IsEnabledRemove
        {
            get => ActiveListVM.SelectedDataIndex != -1;
        }

        public bool IsEnabledNew
        {
            get => _IsEnabledNew;
            set => Set(ref _IsEnabledNew, value);
        }

        public bool IsEnabledDefault
        {
            get => true;
        }

        /// <summary>
        /// Creates both lists before any binding can read them; only the active list is subscribed
        /// to, and the passive list's events are not handled here.
        /// </summary>
        public PanelDataViewModel(ParameterSet config)
        {
            _config = config;
            _config.ConnectionConfiguration.ConfigurationTypeChangedEvent += UpdateConfigurationVisibility;
            ActiveListVM = new DataListViewModel();
            PassiveListVM = new DataListViewModel();
            ActiveListVM.SelectMeasurementEvent += ActiveListVM_SelectMeasurementEvent;
            ActiveListVM.SelectedIndexChangedEvent += ActiveListVM_SelectedIndexChangedEvent;
        }

        /// <summary>
        /// Detaches the two active-list handlers before the base cleanup, so the list no longer
        /// calls back into this instance.
        /// </summary>
        public override void Dispose()
        {
            ActiveListVM.SelectMeasurementEvent -= ActiveListVM_SelectMeasurementEvent;
            ActiveListVM.SelectedIndexChangedEvent -= ActiveListVM_SelectedIndexChangedEvent;
            base.Dispose();
        }

        /// <summary>
        /// Raised with the measurement id that the active list reports; the call is null-checked,
        /// so having no subscriber is fine.
        /// </summary>
        public event System.Action<int> SelectMeasurementEvent;

        private void ActiveListVM_SelectMeasurementEvent(int id)
        {
            SelectMeasurementEvent?.Invoke(id);
        }

        private void ActiveListVM_SelectedIndexChangedEvent()
        {
            OnPropertyChanged(nameof(IsEnabledRename));
            OnPropertyChanged(nameof(IsEnabledShare));
            OnPropertyChanged(nameof(IsEnabledRemove));
        }

        public void SetDataLists(DataSortTypeEnum sortType, IEnumerable<DataItemViewModel> listActive, IEnumerable<DataItemViewModel> listPassive)
        {
            // The sort type is stored before the icon notifications so that the getters read the
            // new value.
            _sortType = sortType;
            OnPropertyChanged(nameof(ImageSortName));
            OnPropertyChanged(nameof(ImageSortDate));
            // Each list gets a fresh ObservableCollection copied from the sequence, so later
            // changes to the caller's collection do not reach the view.
            ActiveListVM.ListData = new System.Collections.ObjectModel.ObservableCollection<DataItemViewModel>(listActive);
            PassiveListVM.ListData = new System.Collections.ObjectModel.ObservableCollection<DataItemViewModel>(listPassive);
            // Signalled after the passive list is replaced, because its value depends on the new
            // count.
            OnPropertyChanged(nameof(VisibilityPassive));
        }

        public void UpdateDataList(IDataOperationResult obj)
        {
            // Single-item changes go only to the active list; the passive list changes only
            // through SetDataLists.
            ActiveListVM.UpdateDataList(obj);
        }
    }
}
