/*
 * Builds the row view models of a settings list. The base class wraps an optional ParameterItem
 * and exposes its title, text or image value, enabled state and opacity. It offers decrement,
 * increment and popup commands, and a row height driven by three visibility flags. Parameter
 * change events are relayed as property notifications. Popups are shown through an
 * AdornerLayerController that must first be supplied with SetAdornerLayer. The subclasses pass no
 * parameter, or a specific item, and override the labels or DoPopup for special rows such as
 * version, folder and subnet entries.
 */
using ControlAdornerLayer;
using MiraNeoParameters;
using MiraNeoPopupControls;
using System;
using System.Windows;
using System.Windows.Input;
using WPFShared;

namespace MiraNeoGuiBasic
{
    public class ParameterItemViewModel : ViewModelBase
    {
        /// <summary>
        /// May be null. Every member below checks for null or overrides the parts that read it.
        /// </summary>
        protected ParameterItem _parameter;
        protected PopupViewModelBase _popupVM;
        protected AdornerLayerController _adorner;
        protected bool _isHidden;

        protected bool _visibleByLogic = true;
        protected bool _visibleByRights = true;

        /// <summary>
        /// With a null parameter nothing is subscribed, and the Less and More commands do nothing.
        /// </summary>
        public ParameterItemViewModel(ParameterItem parameter, PopupViewModelBase popupVM = null)
        {
            _parameter = parameter;

            if (_parameter != null)
            {
                _parameter.EnabledChangedEvent += Parameter_EnabledChangedEvent;
                _parameter.ParameterChangedEvent += Parameter_ParameterChangedEvent;
            }

            _popupVM = popupVM;

            if (_popupVM != null)
            {
                // The popup's ActionEvent closes the adorner, so SetAdornerLayer must be called
                // before that popup can act.
                _popupVM.ActionEvent += PopupVM_ActionEvent;
            }

            CommandLess = new RelayCommand(DoLess);
            CommandMore = new RelayCommand(DoMore);
            CommandPopup = new RelayCommand(DoPopup);
        }

        /// <summary>
        /// Needed by DoPopup and PopupVM_ActionEvent. Until it is set, popups only write a trace
        /// line.
        /// </summary>
        public void SetAdornerLayer(AdornerLayerController adorner)
        {
            _adorner = adorner;
        }

        //--------------------------------------
        #region Events
        private void Parameter_EnabledChangedEvent()
        {
            // Opacity depends on IsEnabled, so both are re-notified together.
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged(nameof(OpacityImage));
        }

        private void Parameter_ParameterChangedEvent()
        {
            // Both the text and the image representation come from the same value, so both are
            // refreshed.
            OnPropertyChanged(nameof(LabelValue));
            OnPropertyChanged(nameof(ImageValue));
        }

        private void PopupVM_ActionEvent()
        {
            _adorner.Close();
        }
        #endregion




        //--------------------------------------
        public bool IsEnabled => _parameter == null || (_parameter != null && _parameter.IsEnabled);

        public virtual string LabelTitle => _parameter?.Title;

        public virtual FontWeight FontWeightTitle
        {
            get
            {
                // Expert parameters get a bold title. Rows with no parameter stay normal.
                if (_parameter != null && _parameter.IsExpert)
                {
                    return FontWeights.Bold;
                }

                return FontWeights.Normal;
            }
        }


        public virtual string LabelValue => _parameter?.ToString();

        public string ImageValue => _parameter?.ToImage();

        /// <summary>
        /// The image is drawn at 0.3 opacity when there is no parameter or it is disabled, and at
        /// full opacity otherwise.
        /// </summary>
        public double OpacityImage
        {
            get
            {
                if (_parameter == null || _parameter.IsEnabled == false)
                {
                    return 0.3;
                }

                return 1f;
            }
        }

        /// <summary>
        /// Without a parameter, neither the image nor the string representation is visible.
        /// </summary>
        public bool VisibilityImage => _parameter != null && _parameter.IsImageRepresentation;

        public bool VisibilityString => _parameter != null && _parameter.IsStringRepresentation;

        public ICommand CommandLess { get; protected set; }
        public ICommand CommandMore { get; protected set; }
        public ICommand CommandPopup { get; protected set; }

        //---------------------------------------------
        protected void DoLess()
        {
            _parameter?.TryToDecrement();
        }

        protected void DoMore()
        {
            _parameter?.TryToIncrement();
        }

        /// <summary>
        /// Does nothing without a popup view model. Without an adorner it only writes a trace line.
        /// </summary>
        protected virtual void DoPopup()
        {
            if (_popupVM != null)
            {
                if (_adorner != null)
                {
                    // Clears any outside-click callback left by an earlier popup, such as the one
                    // DataFolderItemVeiwModel installs, so it does not fire for this popup.
                    _adorner.MouseOutsideCallback = null;
                    _adorner.ShowMessagePopup(_popupVM);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine($"_adorner == null");
                }
            }
        }

        /// <summary>
        /// Re-notifies only the title and the value. The other properties are not raised here.
        /// </summary>
        public override void RefreshDataBindings()
        {
            OnPropertyChanged(nameof(LabelTitle));
            OnPropertyChanged(nameof(LabelValue));
        }

        /// <summary>
        /// These three flags are write-only. Each setter changes the computed row height, so
        /// ValueHeight is re-notified.
        /// </summary>
        public bool VisibleByLogic
        {
            set
            {
                _visibleByLogic = value;
                OnPropertyChanged(nameof(ValueHeight));
            }
        }

        public bool VisibleByRights
        {
            set
            {
                _visibleByRights = value;
                OnPropertyChanged(nameof(ValueHeight));
            }
        }

        public bool IsHidden
        {
            set
            {
                _isHidden = value;
                OnPropertyChanged(nameof(ValueHeight));
            }
        }

        /// <summary>
        /// Row collapses to height 0 unless both logic and rights allow it and it is not hidden.
        /// </summary>
        public double ValueHeight => (_visibleByLogic && _visibleByRights && !_isHidden) ? 50 : 0;
    }

    /// <summary>
    /// Только для чтения
    /// </summary>
    public class ReadonlyItemViewModel : ParameterItemViewModel
    {
        public ReadonlyItemViewModel(ParameterItem parameter, PopupViewModelBase popupVM = null)
            : base(parameter, popupVM)
        {
        }
    }

    /// <summary>
    /// App version item
    /// </summary>
    public class AppVersionItemViewModel : ReadonlyItemViewModel
    {
        public event Action SwitchExpertEvent;

        /// <summary>
        /// The number of popup presses needed to raise SwitchExpertEvent.
        /// </summary>
        protected const int EXPERT_COUNT = 7;

        public string LabelVersionValue { get; set; }

        protected int _expertCounter;

        /// <summary>
        /// With no parameter, IsEnabled is true, OpacityImage is 0.3, and neither value
        /// representation is visible.
        /// </summary>
        public AppVersionItemViewModel() : base(null, null)
        {
        }

        public override string LabelTitle => GuiTranslation.Languages.GuiResource.Version;

        public override string LabelValue => LabelVersionValue;

        /// <summary>
        /// Every press increments the counter, and presses one to six just return. The seventh
        /// resets the counter to 0 and raises the event, and the fourteenth raises it again.
        /// Nothing else resets the counter, so the presses do not need to be close together in
        /// time.
        /// </summary>
        protected override void DoPopup()
        {
            _expertCounter++;

            if (_expertCounter != EXPERT_COUNT)
            {
                return;
            }

            _expertCounter = 0;

            //Activate expert mode
            SwitchExpertEvent?.Invoke();
        }
    }

    /// <summary>
    /// Free space item
    /// </summary>
    public class FreeSpaceItemViewModel : ReadonlyItemViewModel
    {
        public FreeSpaceItemViewModel() : base(null, null)
        {
        }

        public override string LabelTitle => GuiTranslation.Languages.GuiResource.FreeSpace;

        public override string LabelValue => "---";
    }

    public class DiagnosticItemViewModel : ReadonlyItemViewModel
    {
        /// <summary>
        /// Replaces the popup command with the caller's command, so the base DoPopup is never used
        /// for this row.
        /// </summary>
        public DiagnosticItemViewModel(ICommand commandClick) : base(null, null)
        {
            CommandPopup = commandClick;
        }

        public override string LabelTitle => GuiTranslation.Languages.GuiResource.AppDiagnostic;

        public override string LabelValue => "";

        public override FontWeight FontWeightTitle => FontWeights.Bold;
    }

    /// <summary>
    /// Data Folder item
    /// </summary>
    public class DataFolderItemVeiwModel : ReadonlyItemViewModel
    {
        public DataFolderItemVeiwModel(DataFolderItem parameter) : base(parameter, null)
        {
        }

        /// <summary>
        /// Opens a folder picker that starts at the item's current path. On OK, it passes the
        /// chosen folder to TryToSetNewValue and shows a restart warning through the adorner, which
        /// must already be set.
        /// </summary>
        protected override void DoPopup()
        {
            Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            dialog.IsFolderPicker = true;

            // The cast relies on the constructor accepting only a DataFolderItem.
            dialog.InitialDirectory = ((DataFolderItem)_parameter).Path;

            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                string folderName = dialog.FileName;

                _parameter.TryToSetNewValue(folderName);

                WarningMessageViewModel vm = new WarningMessageViewModel()
                {
                    TextMessage = GuiTranslation.Languages.GuiResource.MessageRestartSoftware
                };

                // A click outside the popup first clears this callback and then closes the
                // warning, so the callback does not linger into later popups.
                _adorner.MouseOutsideCallback = () =>
                {
                    _adorner.MouseOutsideCallback = null;

                    _adorner.Close();
                };


                _adorner.ShowMessagePopup(vm);
            }
        }
    }

    public class SubnetItemViewModel : ReadonlyItemViewModel
    {
        protected Action _BeforePopupMethod;
        /// <summary>
        /// Takes an action to run before the popup opens.
        /// </summary>
        public SubnetItemViewModel(AccessPointSubnetItem parameter, PopupViewModelBase popupVM, Action BeforePopupMethod)
            : base(parameter, popupVM)
        {
            _BeforePopupMethod = BeforePopupMethod;
        }

        /// <summary>
        /// Without a before-popup action, the popup is not shown at all. Otherwise the action runs
        /// first, and then the base popup logic runs.
        /// </summary>
        protected override void DoPopup()
        {
            if (_BeforePopupMethod == null)
            {
                return;
            }

            _BeforePopupMethod();

            base.DoPopup();
        }
    }

    /// <summary>
    /// Device Firmware version item
    /// </summary>
    public class DeviceVersionItemViewModel : ReadonlyItemViewModel
    {
        /// <summary>
        /// Has no parameter. The caller fills LabelVersionValue, which is shown as the value.
        /// </summary>
        public DeviceVersionItemViewModel() : base(null, null)
        {
        }

        public string LabelVersionValue { get; set; }

        public override string LabelTitle => GuiTranslation.Languages.GuiResource.SupportedFirmware;

        public override string LabelValue => LabelVersionValue;
    }
}
