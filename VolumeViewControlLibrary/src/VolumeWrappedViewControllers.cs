namespace VolumeViewControlLibrary
{
    using System;

    using WPFShared;

    /// <summary>
    /// The B-, C- and D-scan views as the volume screen drives them (IVolumeViewController); the
    /// view model shown in the screen's panels is the view's own.
    /// </summary>
    public class VolumeBscanWrappedViewController : VolumeBscanViewController, IVolumeViewController
    {
        public ViewModelBase WrappedViewModel => ViewModel;

        public event Action<double> HeightMarginChangedEvent;
    }

    public class VolumeCscanWrappedViewController : VolumeCscanViewController, IVolumeViewController
    {
        public ViewModelBase WrappedViewModel => ViewModel;

        public event Action<double> HeightMarginChangedEvent;
    }

    public class VolumeDscanWrappedViewController : VolumeDscanViewController, IVolumeViewController
    {
        public ViewModelBase WrappedViewModel => ViewModel;

        public event Action<double> HeightMarginChangedEvent;
    }
}
