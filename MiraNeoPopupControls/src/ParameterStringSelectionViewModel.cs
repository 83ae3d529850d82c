/*
 * Text-list counterparts of the image selection popups. The popup creates one item per value of
 * the enum T. Each item shows the parameter's text for its value, reports whether that value is
 * current and valid, and writes it into the parameter when checked. A parameter change makes every
 * item re-raise IsSelected and IsEnabled, and any item action is passed to the popup's OnAction.
 * The subclasses only bind a specific enum and parameter type.
 */
using MiraNeoParameters;
using System;
using System.Collections.ObjectModel;
using WPFShared;
using System.Windows.Controls;

namespace MiraNeoPopupControls
{
    public class ParameterStringSelectionViewModel<T> : PopupViewModelBase where T : struct
    {
        protected EnumStringParameterItem<T> _parameter;
        public double WidthControl { get => 200; }
        /// <summary>
        /// Height is 100 plus 40 per value, e.g. 3 values give 220.
        /// </summary>
        public double HeightControl { get => 100 + Enum.GetNames(typeof(T)).Length * 40; }
        public string LabelTitle { get => _parameter.Title; }
        /// <summary>
        /// The scroll bar is always hidden, so values that do not fit into HeightControl cannot be
        /// scrolled into view.
        /// </summary>
        public ScrollBarVisibility VisibilityScroll { get => ScrollBarVisibility.Hidden; }
        public ObservableCollection<ParameterStringValueViewModel<T>> ListValues { get; set; }

        public ParameterStringSelectionViewModel(EnumStringParameterItem<T> parameter)
        {
            _parameter = parameter;
            // The cast holds because Enum.GetValues on an enum type returns an array of that enum
            // type, sorted by underlying value.
            var arr = (T[])Enum.GetValues(typeof(T));
            ListValues = new ObservableCollection<ParameterStringValueViewModel<T>>();
            for (int i = 0; i < arr.Length; ++i)
            {
                var val = new ParameterStringValueViewModel<T>(parameter, arr[i]);
                val.ActionEvent += Item_ActionEvent;
                ListValues.Add(val);
            }
        }

        private void Item_ActionEvent()
        {
            OnAction();
        }
    }
    public class ParameterStringValueViewModel<T> : ViewModelBase where T : struct
    {
        /// <summary>
        /// Raised before the value is written, so the popup's OnAction runs first.
        /// </summary>
        public event Action ActionEvent;
        public ParameterStringValueViewModel(EnumStringParameterItem<T> parameter, T caseValue)
        {
            _parameter = parameter;
            _parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;
            _caseValue = caseValue;
        }

        /// <summary>
        /// Any parameter change, including one made by a sibling item, refreshes this item's
        /// selected and enabled state.
        /// </summary>
        private void Parameter_ParameterChangedEvent()
        {
            OnPropertyChanged("IsSelected");
            OnPropertyChanged("IsEnabled");
        }

        protected EnumStringParameterItem<T> _parameter;
        protected T _caseValue;


        /// <summary>
        /// The text comes from the parameter's ToString overload for this value, not from the enum
        /// member name.
        /// </summary>
        public string LabelValue { get => _parameter.ToString(_caseValue); }
        public bool IsSelected 
        { 
            get => _parameter.IsEqualTo(_caseValue);
            // Unchecking is ignored; only checking an item writes its value.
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
        /// Values the parameter rejects through IsValid are shown disabled.
        /// </summary>
        public bool IsEnabled { get => _parameter.IsValid(_caseValue); }
    }

    public class LanguageSelectionViewModel : ParameterStringSelectionViewModel<LanguageEnum>
    {
        public LanguageSelectionViewModel(LanguageItem parameter) : base(parameter) 
        {
        }
    }

    public class MeasureUnitSelectionViewModel : ParameterStringSelectionViewModel<MeasureUnitEnum>
    {
        public MeasureUnitSelectionViewModel(MeasureUnitItem parameter) : base(parameter)
        {
        }

    }

    public class AxisPositionSelectionViewModel : ParameterStringSelectionViewModel<AxisPositionEnum>
    {
        public AxisPositionSelectionViewModel(AxisPositionItem parameter) : base(parameter)
        {
        }
    }

    public class VectorLengthGenericSelectionViewModel : ParameterStringSelectionViewModel<VectorLengthGenericEnum>
    {
        public VectorLengthGenericSelectionViewModel(VectorLengthGenericItem parameter) : base(parameter)
        {
        }
    }

    public class VectorLengthEBoostingSelectionViewModel : ParameterStringSelectionViewModel<VectorLengthEBoostingEnum>
    {
        public VectorLengthEBoostingSelectionViewModel(VectorLengthEBoostingItem parameter) : base(parameter)
        {
        }
    }

    public class ArrayModeSelectionViewModel : ParameterStringSelectionViewModel<ArrayModeEnum>
    {
        public ArrayModeSelectionViewModel(ArrayModeItem parameter) : base(parameter)
        {
        }
    }

    public class ImageQualitySelectionViewModel : ParameterStringSelectionViewModel<ImageQualityEnum>
    {
        public ImageQualitySelectionViewModel(ImageQualityItem parameter) : base(parameter) 
        { 
        }
    }

    public class ImageSmothingSelectionViewModel : ParameterStringSelectionViewModel<ImageSmoothingEnum>
    {
        public ImageSmothingSelectionViewModel(ImageSmothingItem parameter) : base(parameter)
        {
        }
    }

    public class MatrixSliceStepSelectionViewModel : ParameterStringSelectionViewModel<MatrixSliceStepEnum>
    {
        public MatrixSliceStepSelectionViewModel(MatrixSliceStepItem parameter) : base(parameter)
        {
        }
    }

    public class RenderingTypeSelectionViewModel : ParameterStringSelectionViewModel<RenderingTypeEnum>
    {
        public RenderingTypeSelectionViewModel(RenderingTypeItem parameter) : base(parameter)
        {
        }
    }
}
