/*
 * Builds a reporting panel view model and wires its commands and item lookup to an optional
 * reporting controller. Each command handler reaches the controller through a null check.
 * GetPanelReportingViewModel must run before the handlers, which read the model stored in a field.
 * Clear and generate are enabled only when a controller exists and its report is not empty;
 * show-PDF is enabled only once a report is generated. Selecting an item opens an edit popup
 * through ShowMessagePopup. Dispose detaches the item lookup and disposes the model.
 */
using MiraNeoInterfaces;
using ReportingEngine;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using WPFShared;

namespace ReportingGUI
{
    public class PanelReportingViewModelFactory : IDisposable
    {
        public IReportingControllerScreenshot ReportingController { get; set; }
        /// <summary>
        /// Only the latest model is kept. Calling GetPanelReportingViewModel again replaces it, so
        /// commands of an earlier model act on the newest one.
        /// </summary>
        protected PanelReportingViewModel _panelReportingViewModel;

        /// <summary>
        /// These are supplied by the host to show and dismiss the edit popup. If they are left
        /// unset, the popup is neither shown nor closed.
        /// </summary>
        public Action<ViewModelBase> ShowMessagePopup;
        public Action CloseMessageBox;

        public PanelReportingViewModel GetPanelReportingViewModel()
        {
            _panelReportingViewModel = new PanelReportingViewModel();

            _panelReportingViewModel.CommandDeleteFromReport = new RelayCommand<ReportingEngine.ReportItemVisualizable>(OnDeleteReportItem);
            _panelReportingViewModel.CommandAddToReport = new RelayCommand(OnAddExternalImageToReport);
            _panelReportingViewModel.CommandClearReport = new RelayCommand(OnClearReport, AllowClearReport);
            _panelReportingViewModel.CommandGenerateReport = new RelayCommand(OnGenerateReport, AllowGenerateReport);
            _panelReportingViewModel.CommandShowPDF = new RelayCommand(OnShowPDFReport, AllowShowPDFReport);

            _panelReportingViewModel.SelectedItemCommand = new RelayCommand(OnSelectReportItem);
            // The controller's list is requested only on the model's first read of ReportItems. If
            // ReportingController is still null then, the model keeps an empty list even after a
            // controller is set.
            _panelReportingViewModel.GetReportItems += _panelReportingViewModel_GetReportItems;

            return _panelReportingViewModel;
        }

        private ObservableCollection<IReportItemVisualizable> _panelReportingViewModel_GetReportItems()
        {
            return ReportingController?.ReportItemsObservable;
        }

        private void OnSelectReportItem()
        {
            var item = _panelReportingViewModel.SelectedItem as ReportItemVisualizable;

            if (item == null)
                return;

            // The selection is cleared before the popup opens, so the model holds no selected item
            // while the edit is pending.
            _panelReportingViewModel.SelectedItem = null;

            Trace.TraceInformation("Selected " + item?.FileName);

            var reportItemViewModel = new ReportItemViewModel(item);

            // Edits live only in the popup model until confirmed. Yes copies title and text onto
            // the item and saves the controller config.
            reportItemViewModel.CommandYes = new RelayCommand(() => 
            {
                if (item == null)
                    return;

                item.Title = reportItemViewModel.Title;
                item.Text = reportItemViewModel.Text;
                ReportingController?.SaveConfig();
                Close();
            });

            // No closes the popup without copying, so the edits are discarded.
            reportItemViewModel.CommandNo = new RelayCommand(() =>
            {
                Close();
            });

            ShowMessagePopup?.Invoke(reportItemViewModel);
        }

        private void Close()
        {
            CloseMessageBox?.Invoke();
        }

        #region Button Delete

        private void OnDeleteReportItem(ReportItemVisualizable item)
        {
            ReportingController?.RemoveItem(item);
        }

        #endregion
        #region Button Add

        private void OnAddExternalImageToReport()
        {
            ReportingController?.AddExternalImageToReport();
        }

        #endregion
        #region Button Clear

        private void OnClearReport()
        {
            ReportingController?.ClearReport();
        }

        private bool AllowClearReport()
        {
            return ReportingController != null && !ReportingController.IsReportEmpty;
        }

        #endregion
        #region Buttom Generate

        private void OnGenerateReport()
        {
            ReportingController?.GenerateReport();
        }

        private bool AllowGenerateReport()
        {
            return ReportingController != null && !ReportingController.IsReportEmpty;
        }

        #endregion
        #region Button Show

        private void OnShowPDFReport()
        {
            ReportingController?.ShowPDF();
        }

        private bool AllowShowPDFReport()
        {
            return ReportingController != null && ReportingController.IsReportGenerated;
        }

        #endregion

        public void Dispose()
        {
            if (_panelReportingViewModel != null)
            {
                // Removing the handler drops the model's reference back to this factory before the
                // model is disposed.
                _panelReportingViewModel.GetReportItems -= _panelReportingViewModel_GetReportItems;
                _panelReportingViewModel.Dispose();
            }
        }
    }
}
