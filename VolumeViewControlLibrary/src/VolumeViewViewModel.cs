/*
 * Holds the state a volume view binds to: six child view models (single, help, volume, Bscan,
 * Cscan and Dscan), a width and height for four of those views, and two sizing commands. Every
 * property setter passes its backing field and the new value to the base class's Set helper.
 * Whatever change handling that helper provides therefore applies the same way to each property.
 */
using System.Windows;
using WPFShared;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace VolumeViewControlLibrary
{
    public class VolumeViewViewModel : ViewModelBase
    {
        /// <summary>
        /// These fields are protected, so derived view models can assign them directly, but doing
        /// so skips Set and anything it does.
        /// </summary>
        protected ViewModelBase _SingleViewVM;
        protected ViewModelBase _HelpViewVM;
        protected ViewModelBase _VolumeViewVM;
        protected ViewModelBase _BscanViewVM;
        protected ViewModelBase _CscanViewVM;
        protected ViewModelBase _DscanViewVM;

        /// <summary>
        /// No values are assigned to the commands here, so they stay null until whoever builds this
        /// view model sets them.
        /// </summary>
        public ICommand SetSizeOnLoadedCommand { get; set; }
        public ICommand SizeChangedCommand { get; set; }

        /// <summary>
        /// Each slot is typed as ViewModelBase, so any derived view model can fill it.
        /// </summary>
        public ViewModelBase SingleViewVM
        {
            get { return _SingleViewVM; }
            set
            {
                Set(ref _SingleViewVM, value);
            }
        }
        public ViewModelBase HelpViewVM
        {
            get { return _HelpViewVM; }
            set
            {
                Set(ref _HelpViewVM, value);
            }
        }
        public ViewModelBase VolumeViewVM
        {
            get { return _VolumeViewVM; }
            set
            {
                Set(ref _VolumeViewVM, value);
            }
        }
        public ViewModelBase BscanViewVM
        {
            get { return _BscanViewVM; }
            set
            {
                Set(ref _BscanViewVM, value);
            }
        }
        public ViewModelBase CscanViewVM
        {
            get { return _CscanViewVM; }
            set
            {
                Set(ref _CscanViewVM, value);
            }
        }
        public ViewModelBase DscanViewVM
        {
            get { return _DscanViewVM; }
            set
            {
                Set(ref _DscanViewVM, value);
            }
        }


        #region Size of  views

        /// <summary>
        /// The help view starts at 300 by 300, larger than the 200 by 200 start of the Bscan, Cscan
        /// and Dscan views.
        /// </summary>
        protected double _WidthHelp = 300;
        public double WidthHelp
        {
            get { return _WidthHelp; }
            set
            {
                Set(ref _WidthHelp, value);
            }
        }

        protected double _HeightHelp = 300;
        public double HeightHelp
        {
            get { return _HeightHelp; }
            set
            {
                Set(ref _HeightHelp, value);
            }
        }

        /// <summary>
        /// Only the help, Bscan, Cscan and Dscan views get size properties; the single and volume
        /// views have none here.
        /// </summary>
        protected double _WidthBscan = 200;
        public double WidthBscan
        {
            get { return _WidthBscan; }
            set
            {
                Set(ref _WidthBscan, value);
            }
        }

        protected double _HeightBscan = 200;
        public double HeightBscan
        {
            get { return _HeightBscan; }
            set
            {
                Set(ref _HeightBscan, value);
            }
        }

        protected double _WidthCscan = 200;
        public double WidthCscan
        {
            get { return _WidthCscan; }
            set
            {
                Set(ref _WidthCscan, value);
            }
        }

        protected double _HeightCscan = 200;
        public double HeightCscan
        {
            get { return _HeightCscan; }
            set
            {
                Set(ref _HeightCscan, value);
            }
        }

        /// <summary>
        /// Each width and height pair can be set on its own, so a view can become non-square, such
        /// as 200 wide by 350 high.
        /// </summary>
        protected double _WidthDscan = 200;
        public double WidthDscan
        {
            get { return _WidthDscan; }
            set
            {
                Set(ref _WidthDscan, value);
            }
        }

        protected double _HeightDscan = 200;
        public double HeightDscan
        {
            get { return _HeightDscan; }
            set
            {
                Set(ref _HeightDscan, value);
            }
        }

        #endregion
    }
}
