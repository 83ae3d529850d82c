/*
 * Holds the child view models shown by a main view and turns boolean mode flags into WPF
 * Visibility values for binding. Most child view models are passed to Set along with their own
 * property name. The three slider view models work differently. Each is stored in a field and
 * exposed through a pair of Single and Complex properties, and which of the pair returns it
 * depends on _isSingle. IsSingle, IsAscanApplicable and IsOffline are write-only. Each raises
 * change notification for the properties derived from it so that bindings read them again.
 */
using System.Windows;
using WPFShared;

namespace MainViewControlLibrary
{
    public class MainViewViewModel : ViewModelBase
    {
        protected ViewModelBase _AscanControlVM = null;
        protected ViewModelBase _ViewControlFullVM = null;
        protected ViewModelBase _SliderXVM = null;
        protected ViewModelBase _SliderYVM = null;
        protected ViewModelBase _SliderZVM = null;
        protected ViewModelBase thresholdOpacityVM = null;
        protected ViewModelBase digitalGainVM = null;
        protected ViewModelBase volumeViewTypeVM = null;
        protected ViewModelBase projectionScalingVM = null;
        protected ViewModelBase renderTypeVM = null;
        protected bool _isOffline = false;
        /// <summary>
        /// This is a public field, so writing it directly raises no notification for
        /// AScanVisibility. Only the IsAscanApplicable setter does that.
        /// </summary>
        public bool isAscanApplicable = true;

        public ViewModelBase AscanControlVM
        {
            get { return _AscanControlVM; }
            set
            {
                Set(ref _AscanControlVM, value, nameof(AscanControlVM));
            }
        }

        public ViewModelBase ViewControlFullVM
        {
            get { return _ViewControlFullVM; }
            set
            {
                Set(ref _ViewControlFullVM, value, nameof(ViewControlFullVM));
            }
        }
        /// <summary>
        /// The setter raises no notification for SliderXVM itself. RefreshSliderX notifies only
        /// SliderXSingleVM and SliderXComplexVM, so bindings should use those two properties.
        /// </summary>
        public ViewModelBase SliderXVM
        {
            get { return _SliderXVM; }
            set
            {
                _SliderXVM = value;
                RefreshSliderX();
            }
        }
        public ViewModelBase SliderYVM
        {
            get { return _SliderYVM; }
            set
            {
                _SliderYVM = value;
                RefreshSliderY();
            }
        }
        public ViewModelBase SliderZVM
        {
            get { return _SliderZVM; }
            set
            {
                _SliderZVM = value;
                RefreshSliderZ();
            }
        }
        public ViewModelBase ThresholdOpacityVM
        {
            get { return thresholdOpacityVM; }
            set
            {
                Set(ref thresholdOpacityVM, value, nameof(ThresholdOpacityVM));
            }
        }
        public ViewModelBase DigitalGainVM
        {
            get { return digitalGainVM; }
            set
            {
                Set(ref digitalGainVM, value, nameof(DigitalGainVM));
            }
        }
        public ViewModelBase VolumeViewTypeVM
        {
            get { return volumeViewTypeVM; }
            set
            {
                Set(ref volumeViewTypeVM, value, nameof(VolumeViewTypeVM));
            }
        }
        public ViewModelBase ProjectionScalingVM
        {
            get { return projectionScalingVM; }
            set
            {
                Set(ref projectionScalingVM, value, nameof(ProjectionScalingVM));
            }
        }
        public ViewModelBase RenderTypeVM
        {
            get { return renderTypeVM; }
            set
            {
                Set(ref renderTypeVM, value, nameof(RenderTypeVM));
            }
        }

        /// <summary>
        /// This defaults to true, so until IsSingle is set the Single slider properties return the
        /// models and the Complex ones return null.
        /// </summary>
        protected bool _isSingle = true;

        /// <summary>
        /// Changing the mode switches which property of each slider pair is non-null, so both the
        /// label visibilities and all six slider properties are notified.
        /// </summary>
        public bool IsSingle
        {
            set
            {
                _isSingle = value;
                RefreshSliderLabels();
                RefreshSliders();
            }
        }
        public Visibility VisibilitySliderSingle
        {
            get { return _isSingle ? Visibility.Visible : Visibility.Collapsed; }
        }
        /// <summary>
        /// The two visibilities are not symmetric. The complex area becomes Hidden in single mode
        /// and keeps its layout space. The single area becomes Collapsed in complex mode and takes
        /// no space.
        /// </summary>
        public Visibility VisibilitySliderComplex
        {
            get { return _isSingle ? Visibility.Hidden : Visibility.Visible; }
        }

        /// <summary>
        /// Notification is raised on every set, even when the value has not changed.
        /// </summary>
        public bool IsAscanApplicable
        {
            set
            {
                isAscanApplicable = value;
                OnPropertyChanged(nameof(AScanVisibility));
            }
        }
        public Visibility AScanVisibility
        {
            get { return isAscanApplicable ? Visibility.Visible : Visibility.Collapsed; }
        }

        protected void RefreshSliderLabels()
        {
            OnPropertyChanged(nameof(VisibilitySliderSingle));
            OnPropertyChanged(nameof(VisibilitySliderComplex));
        }

        /// <summary>
        /// For example, with _isSingle true and a model assigned to SliderXVM, SliderXSingleVM
        /// returns that model and SliderXComplexVM returns null. This means only one bound host
        /// receives the model at a time.
        /// </summary>
        public ViewModelBase SliderXSingleVM { get { return _isSingle ? _SliderXVM : null; } }
        public ViewModelBase SliderYSingleVM { get { return _isSingle ? _SliderYVM : null; } }
        public ViewModelBase SliderZSingleVM { get { return _isSingle ? _SliderZVM : null; } }

        public ViewModelBase SliderXComplexVM { get { return _isSingle ? null : _SliderXVM; } }
        public ViewModelBase SliderYComplexVM { get { return _isSingle ? null : _SliderYVM; } }
        public ViewModelBase SliderZComplexVM { get { return _isSingle ? null : _SliderZVM; } }

        protected void RefreshSliderX()
        {
            OnPropertyChanged(nameof(SliderXSingleVM));
            OnPropertyChanged(nameof(SliderXComplexVM));
        }
        protected void RefreshSliderY()
        {
            OnPropertyChanged(nameof(SliderYSingleVM));
            OnPropertyChanged(nameof(SliderYComplexVM));
        }
        protected void RefreshSliderZ()
        {
            OnPropertyChanged(nameof(SliderZSingleVM));
            OnPropertyChanged(nameof(SliderZComplexVM));
        }

        /// <summary>
        /// Notifies all six paired slider properties. IsSingle calls this after a mode change
        /// because every pair flips at once.
        /// </summary>
        protected void RefreshSliders()
        {
            RefreshSliderX();
            RefreshSliderY();
            RefreshSliderZ();
        }

        public bool IsOffline
        {
            set
            {
                _isOffline = value;
                OnPropertyChanged(nameof(VisibilityOffline));
            }
        }
        /// <summary>
        /// When not offline this returns Hidden rather than Collapsed, so the element keeps its
        /// layout space.
        /// </summary>
        public Visibility VisibilityOffline
        {
            get { return _isOffline ? Visibility.Visible : Visibility.Hidden; }
        }
    }
}
