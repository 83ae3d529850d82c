/*
 * Data context of the diagnostics window, holding the view models for the acquisition time,
 * console and performance panels.
 */
using MiraNeoDiagnostics.AcquisitionTime;
using WPFShared;

namespace MiraNeoDiagnostics
{
    internal class DiagWindowViewModel : ViewModelBase
    {
        public AcquisitionTimeViewModel AcquisitionTimeVM { get; set; }

        public ViewModelBase ConsoleVM { get; set; }

        public ViewModelBase PerformanceEstimationVM { get; set; }
    }
}
