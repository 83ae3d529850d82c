/*
 * Popups that let the user pick one value of an enum-backed parameter from a list of image items.
 * The popup builds one item per enum value. Each item reads its selected, enabled and image state
 * from the shared parameter, and when checked it raises ActionEvent and then writes its value
 * back. A parameter change makes every item re-query its state. The Combo variants also expose the
 * selected item for combo box binding. The concrete subclasses only fix the enum type and the
 * parameter class.
 */
using MiraNeoParameters;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using WPFShared;

namespace MiraNeoPopupControls
{
    public class ParameterImageSelectionViewModel<T> : PopupViewModelBase where T : struct
    {
        protected EnumImageParameterItem<T> _parameter;
        public double WidthControl { get => 200; }
        /// <summary>
        /// Height is 100 plus 50 per enum value, e.g. 4 values give 300.
        /// </summary>
        public double HeightControl { get => 100 + Enum.GetNames(typeof(T)).Length * 50; }
        public string LabelTitle { get => _parameter.Title; }
        public ObservableCollection<ParameterImageValueViewModel<T>> ListValues { get; set; }

        public ParameterImageSelectionViewModel(EnumImageParameterItem<T> parameter)
        {
            _parameter = parameter;

            // Enum.GetValues returns values sorted by their underlying numbers, so the list
            // follows that order.
            var arr = (T[])Enum.GetValues(typeof(T));
            ListValues = new ObservableCollection<ParameterImageValueViewModel<T>>();
            for(int i = 0; i < arr.Length; ++i)
            {
                var val = new ParameterImageValueViewModel<T>(parameter, arr[i]);
                // Any item action is passed on to the popup's OnAction.
                val.ActionEvent += Item_ActionEvent;
                ListValues.Add(val);
            }
        }

        private void Item_ActionEvent()
        {
            OnAction();
        }
    }

    public class ParameterImageValueViewModel<T> : ViewModelBase where T : struct
    {
        /// <summary>
        /// Raised from the IsSelected setter before the parameter receives the new value.
        /// </summary>
        public event Action ActionEvent;


        public ParameterImageValueViewModel(EnumImageParameterItem<T> parameter, T caseValue)
        {
            _parameter = parameter;
            // Subscribing lets each item refresh when the parameter changes, whether the change
            // comes from another item or from elsewhere.
            _parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;
            _caseValue = caseValue;
        }

        private void Parameter_ParameterChangedEvent()
        {
            OnPropertyChanged("IsSelected");
            OnPropertyChanged("IsEnabled");
        }


        protected EnumImageParameterItem<T> _parameter;
        protected T _caseValue;


        public string ImageValue { get => _parameter.ToImage(_caseValue); }
        /// <summary>
        /// Only volume-view and projection-scaling parameters ask ToImage for the alternative image
        /// with true; every other parameter shows ImageValue.
        /// </summary>
        public string ImageValueNew
        { 
            get
            {
                if (_parameter is VolumeViewItem || _parameter is ProjectionScalingItem)
                    return _parameter.ToImage(_caseValue, true);
                else
                    return ImageValue;
            }
        }

        public virtual bool IsSelected 
        { 
            get => _parameter.IsEqualTo(_caseValue);
            // Setting false does nothing, so clearing the old item in a radio-style binding leaves
            // the parameter alone; only the newly checked item writes its value.
            set 
            {
                if(value)
                {
                    ActionEvent?.Invoke();
                    _parameter.SetNewValue(_caseValue);
                }
            }
        }
        /// <summary>
        /// Values the parameter reports as not valid are shown disabled, and this is re-queried on
        /// each parameter change.
        /// </summary>
        public bool IsEnabled { get => _parameter.IsValid(_caseValue); }
    }

    public class AscanViewSeletionViewModel : ParameterImageSelectionViewModel<AscanViewEnum>
    {
        public AscanViewSeletionViewModel(AscanViewItem parameter) : base(parameter)
        {
        }
    }

    public class AscanRepresentationSelectionViewModel : ParameterImageSelectionViewModel<AscanRepresentationEnum>
    {
        public AscanRepresentationSelectionViewModel(AscanRepresentationItem parameter) : base(parameter)
        {
        }
    }

    public class AscanAlgorithmSelectionViewModel : ParameterImageSelectionViewModel<AscanAlgorithmEnum>
    {
        public AscanAlgorithmSelectionViewModel(AscanAlgorithmItem parameter) : base(parameter)
        {
        }
    }

    public class GateInteractionSelectionViewModel : ParameterImageSelectionViewModel<GateInteractionEnum>
    {
        public GateInteractionSelectionViewModel(GateInteractionItem parameter) : base(parameter)
        {
        }
    }

    public class MetrologyGateInteractionSelectionViewModel : ParameterImageSelectionViewModel<MetrologyGateInteractionEnum>
    {
        public MetrologyGateInteractionSelectionViewModel(MetrologyGateInteractionItem parameter) : base(parameter)
        {
        }
    }

    public class ProjectionScalingSelectionViewModel : ParameterImageSelectionViewModel<ProjectionScalingEnum>
    {
        public ProjectionScalingSelectionViewModel(ProjectionScalingItem parameter) : base(parameter)
        {
        }
    }

    /// <summary>
    /// Adds SelectedItem for a combo box, re-notified on every parameter change so the box follows
    /// values set elsewhere.
    /// </summary>
    public class ProjectionScalingComboSelectionViewModel : ProjectionScalingSelectionViewModel
    {
        public ProjectionScalingComboSelectionViewModel(ProjectionScalingItem parameter) : base(parameter)
        {
            parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;
        }

        private void Parameter_ParameterChangedEvent()
        {
            OnPropertyChanged("SelectedItem");
        }

        public ParameterImageValueViewModel<ProjectionScalingEnum> SelectedItem
        {
            // Returns the first item whose value equals the parameter's current value, or null if
            // none matches.
            get => ListValues.Where(it => it.IsSelected).FirstOrDefault();
            set
            {
                // A null from the combo box or re-picking the current item is ignored; otherwise
                // checking the item writes its value to the parameter.
                if (value != null && SelectedItem != value)
                {
                    value.IsSelected = true;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }
    }

    public class CursorTypeSelectionViewModel : ParameterImageSelectionViewModel<CursorTypeEnum>
    {
        public CursorTypeSelectionViewModel(CursorTypeItem parameter) : base(parameter)
        {   
        }

    }

    public class VolumeViewSelectionViewModel : ParameterImageSelectionViewModel<VolumeViewEnum>
    {
        public VolumeViewSelectionViewModel(VolumeViewItem parameter) : base(parameter)
        {
        }
    }

    /// <summary>
    /// Same combo pattern as the projection scaling variant, applied to volume views.
    /// </summary>
    public class VolumeViewComboSelectionViewModel : VolumeViewSelectionViewModel
    {
        public VolumeViewComboSelectionViewModel(VolumeViewItem parameter) : base(parameter)
        {
            parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;
        }

        private void Parameter_ParameterChangedEvent()
        {
            OnPropertyChanged("SelectedItem");
        }

        public ParameterImageValueViewModel<VolumeViewEnum> SelectedItem
        {
            get => ListValues.Where(it => it.IsSelected).FirstOrDefault();
            set
            {
                if (value != null && SelectedItem != value)
                {
                    value.IsSelected = true;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }
    }

    public class MapCompoundSelectionViewModel : ParameterImageSelectionViewModel<MapCompoundEnum>
    {
        public MapCompoundSelectionViewModel(MapCompoundItem parameter) : base(parameter)
        {
        }
    }

    public class MapScanDirectionSelectionViewModel : ParameterImageSelectionViewModel<ScanDirectionEnum>
    {
        public MapScanDirectionSelectionViewModel(MapScanDirectionItem parameter) : base(parameter)
        {
        }
    }
}
