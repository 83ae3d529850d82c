namespace MiraNeoInterfaces
{
    /// <summary>
    /// The report of the current data folder: its items, the PDF made of them.
    /// </summary>
    public interface IReportingController
    {
        bool IsReportEmpty { get; }
        bool IsReportGenerated { get; }

        void SaveConfig();
        void ClearReport();
        void GenerateReport();
        void ShowPDF();
    }
}
