using MiraNeoInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace ReportingEngine
{
    /// <summary>
    /// Extends the controller with a bindable list of item wrappers that mirrors the stored item
    /// list in the same order. Items come from a screenshot source or from an image file picked in
    /// a dialog. The stored report lives in a subfolder of the path given to Init. That subfolder
    /// is "tmp" unless SetSubPath names another, and changing either value reloads the report and
    /// refills the list. Removal uses the position in the bindable list as the index into the
    /// stored list, so both lists must stay in step.
    /// </summary>
    public class ReportingControllerViewHelper : ReportingController, IReportingControllerScreenshot
    {
        /// <summary>
        /// Holds the last segment of the path given to Init. It is used as the prefix of default
        /// item titles.
        /// </summary>
        private string ReportTitle;
        # region members

        private const string TEMP_NAME = "tmp";
        private IScreenshotHelper _screenshotSaver;

        private string _subFolderName = TEMP_NAME;
        private string _basePath = string.Empty;

        public ObservableCollection<IReportItemVisualizable> ReportItemsObservable { get; }

        private readonly object _syncLocker = new object();
        #endregion

        #region Constructor

        public ReportingControllerViewHelper()
        {
            ReportItemsObservable = new ObservableCollection<IReportItemVisualizable>();
            // This registers the lock with WPF, so bound views can read the collection from
            // threads other than the one that created it.
            BindingOperations.EnableCollectionSynchronization(ReportItemsObservable, _syncLocker);
        }
        #endregion

        public void SetScreenshotSaver(IScreenshotHelper screenshotSaver)
        {
            _screenshotSaver = screenshotSaver;
        }

        public void SetSubPath(string subFolderName)
        {
            // A null subfolder falls back to "tmp". Nothing is loaded until Init has supplied a
            // base path.
            _subFolderName = subFolderName ?? TEMP_NAME;
            InitReportingController(_basePath, _subFolderName);
        }

        #region Interface implementations

        public void AddCurrentViewToReport()
        {
            if (_screenshotSaver == null)
            {
                Trace.TraceWarning("ScreenshotSaver == null");
                return;
            }

            var collectItem = AddReportItem();
            // AddItem returns null when no base path is set. In that case the list is left
            // unchanged.
            if (collectItem != null)
            {
                ReportItemsObservable.Add(collectItem);
            }

            IReportItemVisualizable AddReportItem()
            {
                using (var memStream = new MemoryStream())
                {
                    // AddItem rewinds the stream before copying it, so the stream position after
                    // the screenshot write does not matter.
                    _screenshotSaver.SaveScreenshotAsPNG(memStream);
                    return AddItem(memStream, GetDefaultTitle(),
                        GuiTranslation.Languages.GuiResource.ReportDescriptionDefault);
                }
            }
        }

        private string GetDefaultTitle()
        {
            var reportTitle = ReportTitle ?? GuiTranslation.Languages.GuiResource.ReportTitleDefault;
            // For example, with base path ending in "Study1" and two items, the title is
            // "Study1-3".
            return ReportItemsObservable != null
                ? string.Format("{0}-{1}", reportTitle, ReportItemsObservable.Count + 1)
                : reportTitle ?? "";
        }

        public void AddExternalImageToReport()
        {
            string imageFileName = null;

            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.EnsureFileExists = true;
                dialog.EnsurePathExists = true;
                dialog.EnsureValidNames = true;
                dialog.Filters.Add(new CommonFileDialogFilter(GuiTranslation.Languages.GuiResource.Images,
                    "*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tiff"));

                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    imageFileName = dialog.FileName;
                }
            }

            // File.Exists is false for null, which covers a cancelled dialog.
            if (File.Exists(imageFileName))
            {
                IReportItemVisualizable reportItem;
                try
                {
                    // The file is loaded as a bitmap and saved again as PNG, so every accepted
                    // format ends up as a .png item.
                    using (var bitmap = new System.Drawing.Bitmap(imageFileName))
                    {
                        reportItem = AddItem(bitmap, GetDefaultTitle(),
                            GuiTranslation.Languages.GuiResource.ReportDescriptionDefault);
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("Exception on adding external file to report. " + e.Message);
                    reportItem = null;
                }

                if (reportItem != null)
                {
                    ReportItemsObservable.Add(reportItem);
                }
            }
        }

        public override void Init(string basePath)
        {
            _basePath = basePath;
            InitReportingController(_basePath, _subFolderName);
        }

        private void InitReportingController(string basePath, string subFolderName)
        {
            if (string.IsNullOrEmpty(basePath) || string.IsNullOrEmpty(subFolderName))
            {
                return;
            }

            this.ReportTitle = Path.GetFileName(basePath);
            // For example, base path P with subfolder "tmp" keeps its files in P/tmp/reporting.
            base.Init(Path.Combine(basePath, subFolderName));

            this.ReportItemsObservable.Clear();
            var reportItems = GetReportItems();

            foreach (var item in reportItems)
            {
                ReportItemsObservable.Add(item);
            }
        }

        public void RemoveItem(IReportItemVisualizable itemVisualizable)
        {
            if (itemVisualizable == null)
            {
                throw new ArgumentNullException(nameof(itemVisualizable));
            }

            // Both lists share the same order, so this position is also the index in the stored
            // list.
            var index = ReportItemsObservable.IndexOf(itemVisualizable);

            // The bitmap is released before the base class deletes its image file.
            itemVisualizable.Dispose();

            if (index >= 0)
            {
                // This calls the base class version directly, so the override taking an int is not
                // entered again.
                base.RemoveItem(index);
            }

            ReportItemsObservable.Remove(itemVisualizable);
        }

        public override void RemoveItem(int index)
        {
            if (index < 0 || index >= ReportItemsObservable.Count)
            {
                return;
            }

            IReportItemVisualizable item = ReportItemsObservable[index];
            // Routes through the wrapper overload so the bitmap is disposed before its file is
            // deleted.
            RemoveItem(item);
        }

        public override void ClearReport()
        {
            foreach (var t in ReportItemsObservable)
            {
                // Bitmaps are released first so the base class can delete every image file.
                t.Dispose();
            }
            ReportItemsObservable.Clear();
           
            base.ClearReport();
        }

        #endregion
    }
}
