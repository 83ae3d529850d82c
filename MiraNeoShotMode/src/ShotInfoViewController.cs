/*
 * Chooses which info panel a container view model shows, following the current volume view
 * selection. A subclass builds the panel view models and supplies the volume view item.
 * CreateViewModels builds the panels and the container, then picks the first panel. After
 * RegisterEvents, each parameter change on the volume view runs the selection again, and language
 * changes refresh the panels' bindings.
 */
using MiraNeoGuiBasic;
using MiraNeoParameters;
using WPFShared;


namespace MiraNeoShotMode
{
    public abstract class ShotInfoViewController
    {
        protected ParameterSetExt _config;
        protected Info2DSingleViewModel _infoBViewModel;
        protected Info2DSingleViewModel _infoCViewModel;
        protected Info2DSingleViewModel _infoDViewModel;
        protected ShotInfo3DViewModel _infoVViewModel;
        protected InfoComplexViewModel _infoBCDViewModel;
        protected ContainerViewModel _infoViewModel;


        /// <summary>
        /// The subclass fills any of the five panel fields; a field left null is skipped by the
        /// null-conditional calls, and selecting its view shows null content.
        /// </summary>
        abstract protected void CreateInfoViewModels();
        abstract protected VolumeViewItem VolumeView { get; }

        public ShotInfoViewController(ParameterSetExt config)
        {
            _config = config;
        }

        public void Dispose()
        {}

        public void UpdateGuiLanguage()
        {
            _infoBViewModel?.RefreshDataBindings();
            _infoCViewModel?.RefreshDataBindings();
            _infoDViewModel?.RefreshDataBindings();
            _infoVViewModel?.RefreshDataBindings();
            _infoBCDViewModel?.RefreshDataBindings();
            
        }

        public ViewModelBase ViewModel => _infoViewModel;

        /// <summary>
        /// Panels must exist before the switch reads them, and the container must exist before
        /// UpdateInfoControl sets its content.
        /// </summary>
        public void CreateViewModels()
        {
            CreateInfoViewModels();
            _infoViewModel = new ContainerViewModel();
            UpdateInfoControl();
        }

        /// <summary>
        /// For example, when VolumeView.VolumeView is C the container shows _infoCViewModel; any
        /// enum value not listed clears the content to null.
        /// </summary>
        protected void UpdateInfoControl()
        {
            switch (VolumeView.VolumeView)
            {
                case VolumeViewEnum.B:
                    _infoViewModel.ContentVM = _infoBViewModel;
                    break;
                case VolumeViewEnum.C:
                    _infoViewModel.ContentVM = _infoCViewModel;
                    break;
                case VolumeViewEnum.D:
                    _infoViewModel.ContentVM = _infoDViewModel;
                    break;
                case VolumeViewEnum.V:
                    _infoViewModel.ContentVM = _infoVViewModel;
                    break;
                case VolumeViewEnum.BCDV:
                    _infoViewModel.ContentVM = _infoBCDViewModel;
                    break;

                default:
                    _infoViewModel.ContentVM = null;
                    break;

            }
        }

        /// <summary>
        /// The handler writes to _infoViewModel, so call this after CreateViewModels. Calling it
        /// twice subscribes the handler twice.
        /// </summary>
        public void RegisterEvents()
        {
            VolumeView.ParameterChangedEvent += VolumeView_ParameterChangedEvent;
            _infoBViewModel?.RegisterEvents();
            _infoCViewModel?.RegisterEvents();
            _infoDViewModel?.RegisterEvents();
            _infoVViewModel?.RegisterEvents();
            _infoBCDViewModel?.RegisterEvents();
        }

        public void UnregisterEvents()
        {
            VolumeView.ParameterChangedEvent -= VolumeView_ParameterChangedEvent;
            _infoBViewModel?.UnregisterEvents();
            _infoCViewModel?.UnregisterEvents();
            _infoDViewModel?.UnregisterEvents();
            _infoVViewModel?.UnregisterEvents();
            _infoBCDViewModel?.UnregisterEvents();
        }

        private void VolumeView_ParameterChangedEvent()
        {
            UpdateInfoControl();
        }
    }
}
