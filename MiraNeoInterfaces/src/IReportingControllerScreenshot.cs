using System.Collections.ObjectModel;

namespace MiraNeoInterfaces
{
    /// <summary>
    /// The report as the modes and the reporting panel use it: screenshots and images added to it,
    /// its items for the view.
    /// </summary>
    public interface IReportingControllerScreenshot : IReportingController
    {
        ObservableCollection<IReportItemVisualizable> ReportItemsObservable { get; }

        void AddCurrentViewToReport();
        void AddExternalImageToReport();
        void RemoveItem(IReportItemVisualizable itemVisualizable);
        void SetSubPath(string subFolderName);
    }
}
