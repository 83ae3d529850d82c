using System;
using DataManagement;

namespace MiraNeoInterfaces
{
    /// <summary>
    /// A measuring mode of the desktop program (setup, shot, map, A-scan, ...), created and switched
    /// by the main controller.
    /// </summary>
    public interface IMiraDesktopController : IViewModelsController, IDisposableWithInform
    {
        event Action<Action> InvokeActionInMainThread;
        Action<bool, string> ActivateBusy { get; set; }
        IReportingControllerScreenshot ReportingController { get; set; }

        void Initialize(ParameterConfig config);
        void SetDataPath(string dataPath);
        void SetAsActive();
        void SetAsPassive();
    }
}
