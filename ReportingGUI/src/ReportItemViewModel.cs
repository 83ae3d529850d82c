/*
 * Editable copy of one report item for the confirmation popup. File name, title and text are
 * copied from the item at construction, and only title and text can change, with change
 * notifications. The image is read live from the wrapped item.
 */
namespace ReportingGUI
{
    using MiraNeoInterfaces;
    using System.Windows.Input;
    using System.Drawing;
    using WPFShared;

    public class ReportItemViewModel : ViewModelBase
    {
        public ICommand CommandYes { get; set; }
        public ICommand CommandNo { get; set; }

        public IReportItemVisualizable ReportItem { get; }

        public ReportItemViewModel(IReportItemVisualizable reportItem)
        {
            // reportItem must not be null, because its properties are read immediately.
            ReportItem = reportItem;

            FileName = ReportItem.FileName;
            Title = ReportItem.Title;
            Text = ReportItem.Text;
        }

        public string FileName { get; }

        private string _title;
        public string Title
        {
            get => _title;
            set => Set(ref _title,value);
        }

        private string _text;
        public string Text
        {
            get => _text;
            set => Set(ref _text, value);
        }

        public Bitmap Image { get => ReportItem.Image; }
    }
}
