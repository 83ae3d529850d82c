/*
 * Holds the bindable state of the reporting panel: command slots that another object fills in, the
 * report item list and the selected item. The item list is resolved lazily on its first read. It
 * asks GetReportItems subscribers for a collection, falls back to an empty one, and then caches
 * the result.
 */
namespace ReportingGUI
{
    using MiraNeoInterfaces;
    using ReportingEngine;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using WPFShared;

    public class PanelReportingViewModel : ViewModelBase
    {
        public ICommand CommandShowPDF { get; set; }
        public ICommand CommandGenerateReport { get; set; }
        public ICommand CommandClearReport { get; set; }
        public ICommand CommandAddToReport { get; set; }
        public ICommand CommandDeleteFromReport { get; set; }

        public event Func<ObservableCollection<IReportItemVisualizable>> GetReportItems;
        
        private ObservableCollection<IReportItemVisualizable> _reportItems;
        public ObservableCollection<IReportItemVisualizable> ReportItems
        {
            // If no handler is attached yet, or the handler returns null, an empty list is cached
            // and the event is never asked again. With several handlers, only the last handler's
            // return value is used.
            get => _reportItems ?? (_reportItems = GetReportItems?.Invoke() ?? new ObservableCollection<IReportItemVisualizable>());
            set => Set(ref _reportItems, value);
        }

        public ICommand SelectedItemCommand { get; set; }

        private ReportItemVisualizable _selectedItem;
        public ReportItemVisualizable SelectedItem
        {
            get => _selectedItem;
            set => Set(ref _selectedItem, value);
        }
    }
}
