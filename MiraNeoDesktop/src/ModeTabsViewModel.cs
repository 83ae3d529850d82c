/*
 * Binds the main window's mode tabs to the shared parameters. Mode and ConfigurationType are read
 * live from their items, and each item's change event raises the matching property change so the
 * tabs re-read it. CommandSelectMode writes the chosen mode back to the parameter and does not set
 * Mode itself. The tab's selection therefore follows the parameter's ParameterChangedEvent.
 * IsExperimentalVisible asks the feature container each time it is read and raises no change of
 * its own.
 */
using System.Windows.Input;
using LicensingEngine;
using MiraNeoParameters;
using WPFShared;

namespace MiraNeoDesktop
{
    /// <summary>
    /// The mode tabs of the main window: shows the current main view mode and switches it; the
    /// experimental tab is offered with the developer feature only.
    /// </summary>
    public class ModeTabsViewModel : ViewModelBase
    {
        private readonly MainViewModeItem _mainViewMode;
        private readonly ConnectionConfigurationItem _connectionConfiguration;
        private readonly FeaturesContainer _featuresContainer;

        public ModeTabsViewModel(MainViewModeItem mainViewMode, ConnectionConfigurationItem connectionConfiguration, FeaturesContainer featuresContainer)
        {
            _mainViewMode = mainViewMode;
            _connectionConfiguration = connectionConfiguration;
            _featuresContainer = featuresContainer;

            _mainViewMode.ParameterChangedEvent += () => OnPropertyChanged(nameof(Mode));
            _connectionConfiguration.ConfigurationTypeChangedEvent += () => OnPropertyChanged(nameof(ConfigurationType));
            // The mode arrives as the command parameter of the chosen tab.
            CommandSelectMode = new RelayCommand<MainViewModeEnum>(mode => _mainViewMode.SetNewValue(mode));
        }

        public MainViewModeEnum Mode => _mainViewMode.Mode;

        public ConfigurationTypeEnum ConfigurationType => _connectionConfiguration.ConfigurationType;

        public bool IsExperimentalVisible => _featuresContainer.HasFeature(FeatureType.Developer);

        public ICommand CommandSelectMode { get; }
    }
}
