/*
 * Keeps a report as a list of items in a config file under BasePath/reporting, with each item's
 * image saved as a PNG beside it. Init loads that file, or starts an empty report when the file is
 * absent. Every change to the list saves the config right away and deletes any generated
 * report.pdf, so a PDF on disk always matches the saved items. GenerateReport rebuilds the PDF
 * from the current list and opens it. IsReportEmpty and IsReportGenerated are refreshed after each
 * change that can affect them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MiraNeoInterfaces;
using System.Diagnostics;

namespace ReportingEngine
{
    public class ReportingController : IReportingController, IDisposable
    {
        private const string FOLDER_NAME = "reporting";
        private const string REPORT_FILE = "report.pdf";
        private const string CONFIG_FILE = "config.json";

        private Reporting _currentReport;

        public ReportingController()
        {

        }

        public string BasePath
        {
            get;
            set;
        }

        public bool IsReportEmpty
        {
            get;
            private set;
        }

        public bool IsReportGenerated
        {
            get;
            private set;
        }

        /// <summary>
        /// All three derived paths build on BasePath, so they need Init (or a set BasePath) before
        /// use.
        /// </summary>
        private string ReportingFolderPath
        {
            get
            {
                return Path.Combine(BasePath, FOLDER_NAME);
            }
        }

        private string ConfigPath
        {
            get
            {
                return Path.Combine(this.ReportingFolderPath, CONFIG_FILE);
            }
        }

        private string ReportFilePath
        {
            get
            {
                return Path.Combine(this.ReportingFolderPath, REPORT_FILE);
            }
        }

        #region Public Functions

        /// <summary>
        /// Clears the previous report's items in memory only; their files are left on disk.
        /// </summary>
        public virtual void Init(string basePath)
        {
            ResetItems(_currentReport);

            this.BasePath = basePath;
            _currentReport = this.LoadConfig();

            RefreshIsReportEmpty();
            RefreshIsReportGenerated();
        }

        private void RefreshIsReportEmpty()
        {
            // True when there is no report, no list, or an empty list.
            IsReportEmpty = (_currentReport == null || (_currentReport.Items == null || _currentReport.Items.Count == 0));
        }

        private void RefreshIsReportGenerated()
        {
            // Reflects only whether report.pdf exists on disk.
            IsReportGenerated = File.Exists(ReportFilePath);
        }

        /// <summary>
        /// Generate image file name
        /// </summary>
        public static string GenerateImageFileName()
        {
            // The time stamp has one-second resolution, so a unique suffix keeps names of images
            // added within the same second apart.
            var timeStamp = DateTime.Now.ToString("yyyyMMddTHHmmss");
            // The format gives a 15-character stamp from local time, then an underscore and 32 hex
            // digits.
            return timeStamp + "_" + Guid.NewGuid().ToString("N");
        }

        private void SaveConfig(Reporting reporting)
        {
            // FileMode.Create truncates any existing config, so the file holds only the latest
            // state.
            using (var fs = new FileStream(ConfigPath, FileMode.Create, FileAccess.Write))
            {
                using (var streamWriter = new StreamWriter(fs))
                {
                    streamWriter.Write(Serialize(reporting, true));
                }
            }
        }

        private Reporting LoadConfig()
        {
            if(File.Exists(ConfigPath))
            {
                using (var fs = new FileStream(ConfigPath, FileMode.Open, FileAccess.Read))
                {
                    using (var streamReader = new StreamReader(fs))
                    {
                        // Unreadable content goes through Deserialize, which falls back to an
                        // empty report when reading throws.
                        return Deserialize(streamReader.ReadToEnd());
                    }
                }
            }
            else
            {
                return ReportConstructorHelper.GetDefaultReport();
            }
        }

        #region Add/Remove items
        
        /// <summary>
        /// Returns null without storing anything when BasePath is empty.
        /// </summary>
        public IReportItemVisualizable AddItem(Stream imgStream, string title, string text = null)
        {
            if (string.IsNullOrEmpty(BasePath))
            {
                return null;
            }

            if (!Directory.Exists(ReportingFolderPath))
            {
                Directory.CreateDirectory(ReportingFolderPath);
            }

            var fileName = GenerateImageFileName() + ".png";
            
            try
            {
                using (var file = File.Create(Path.Combine(ReportingFolderPath, fileName)))
                {
                    // The stream is rewound first, so callers need not reset it after writing the
                    // image into it.
                    imgStream.Position = 0;
                    imgStream.CopyTo(file);
                }
            }
            catch(Exception e)
            {
                // Write failures are only traced. The item is then recorded with this file name.
                Trace.TraceWarning("Unable to save screenshot, exception " + e.Message);
            }

            var item = AddItemInternal(title, text, fileName);

            return GetReportItemVisualizable(item);
        }

        public IReportItemVisualizable AddItem(System.Drawing.Bitmap image, string title, string text = null)
        {
            if (!Directory.Exists(ReportingFolderPath))
            {
                Directory.CreateDirectory(ReportingFolderPath);
            }

            var fileName = GenerateImageFileName() + ".png";

            try
            {
                // The bitmap is always written as PNG, whatever its source format, to match the
                // .png name.
                image.Save(Path.Combine(ReportingFolderPath, fileName), System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Unable to save screenshot, exception " + e.Message);
            }

            var item = AddItemInternal(title, text, fileName);

            return GetReportItemVisualizable(item);
        }

        public virtual void ClearReport()
        {
            // Each item's image is deleted before the list is cleared, then the empty list is
            // saved.
            var items = _currentReport.Items;

            foreach (var item in items)
            {
                DeleteReportItemImage(item);
            }
            items.Clear();

            SaveConfig(_currentReport);
            DeleteReport();
            RefreshIsReportEmpty();
        }

        /// <summary>
        /// Public save for edits made through the item wrappers. It also deletes the generated PDF,
        /// since that no longer matches.
        /// </summary>
        public void SaveConfig()
        {
            SaveConfig(_currentReport);
            DeleteReport();
        }

        /// <summary>
        /// create new item and add to our config file
        /// </summary>
        private ReportItem AddItemInternal(string title, string text, string fileName)
        {
            // A report is created here when Init never ran or found nothing.
            if (_currentReport == null)
            {
                _currentReport = ReportConstructorHelper.GetDefaultReport();
            }

            var reportItem = new ReportItem
            {
                FileName = fileName,
                Title = title,
                Text = text
            };

            this.AddItemToCurrentReport(reportItem);
            SaveConfig(_currentReport);
            DeleteReport();

            return reportItem;
        }

        /// <summary>
        /// add new reporting item to the reporting
        /// </summary>
        /// <param name="reportItem"></param>
        private void AddItemToCurrentReport(ReportItem reportItem)
        {
            // Returns quietly if the report or its list is null.
            _currentReport?.Items?.Add(reportItem);
            RefreshIsReportEmpty();
        }

        /// <summary>
        /// remove a reporting item from the reporting
        /// </summary>
        /// <param name="index"></param>
        public virtual void RemoveItem(int index)
        {
            if(_currentReport == null)
            {
                return;
            }

            var items = _currentReport.Items;

            // Out-of-range indexes are ignored.
            if(index < 0 || index >= items.Count)
            {
                return;
            }

            var item = items[index];
            DeleteReportItemImage(item);
            items.Remove(item);
            SaveConfig(_currentReport);
            RefreshIsReportEmpty();
            DeleteReport();
        }
        #endregion

        protected void ResetItems(Reporting reporting)
        {
            // Only the in-memory list is cleared. No files are touched.
            var items = reporting?.Items;

            if (items == null)
            {
                return;
            }

            items.Clear();
        }

        private void DeleteReportItemImage(ReportItem item)
        {
            try
            {
                File.Delete(Path.Combine(this.ReportingFolderPath, item.FileName));
            }
            catch(Exception e)
            {
                Trace.TraceWarning("Unable to delete image file " + item.FileName + ", exception " + e.Message);
            }
        }

        public List<IReportItemVisualizable> GetReportItems()
        {
            var reporting = _currentReport;

            if (reporting == null)
            {
                return null;
            }

            // Each call builds new wrappers, each with its own lazily loaded bitmap.
            return(reporting.Items.Select(GetReportItemVisualizable).ToList());
        }

        private string GetFullImageFileName(string fileName)
        {
            return Path.Combine(ReportingFolderPath, fileName);
        }

        private IReportItemVisualizable GetReportItemVisualizable(ReportItem reportItem)
        {
            return new ReportItemVisualizable(reportItem, GetFullImageFileName(reportItem.FileName));
        }

        public void GenerateReport()
        {
            try
            {
                var pdfExport = new PDFExport();

                var reportingPath = ReportFilePath;

                // A save failure is rethrown by the export and caught below, so the viewer is not
                // opened when writing fails.
                pdfExport.ExportReportToPDF(_currentReport, ReportingFolderPath, reportingPath);
                RefreshIsReportGenerated();

                pdfExport.OpenPDFFile(reportingPath);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Exception on generating report: " + e.Message);
            }
        }

        public void ShowPDF()
        {
            var pdfExport = new PDFExport();
            pdfExport.OpenPDFFile(Path.Combine(ReportFilePath));
        }

        /// <summary>
        /// delete a report
        /// </summary>
        protected void DeleteReport()
        {
            var reportFilePath = ReportFilePath;

            // File.Delete does not throw when the file is absent, so this also runs when no PDF
            // was generated.
            if (string.IsNullOrEmpty(reportFilePath))
            {
                return;
            }
                        
            try
            {
                File.Delete(reportFilePath);
                RefreshIsReportGenerated();
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Unable to delete report " + reportFilePath + ", exception " + e.Message);
            }
        }
        #endregion

        #region serialization

        public static Reporting Deserialize(string json)
        {
            try
            {
                // Any exception falls back to an empty report instead of reaching Init.
                return JsonSerializer.Deserialize<Reporting>(json);
            }
            catch(Exception e)
            {
                Trace.TraceWarning("Unable to deserialize reporting (" + e.Message + "), return default instance.");
                return ReportConstructorHelper.GetDefaultReport();
            }
        }

        public static string Serialize(Reporting data, bool pretty = false)
        {
            return JsonSerializer.Serialize(data, pretty);
        }

        #endregion

        #region IDisposable
        
        public void Dispose()
        {
        }
        #endregion
    }
}
