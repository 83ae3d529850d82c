/*
 * Wraps a stored report item for display. It holds the full path of the item's image and loads the
 * bitmap only when first asked for it. Title and Text write straight through to the wrapped item
 * and raise change notifications for bindings. Edits change the item in memory and reach the
 * config file only when the controller saves it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using MiraNeoInterfaces;
using PdfSharp.Drawing;

namespace ReportingEngine
{
    public class ReportItemVisualizable : IReportItemVisualizable
    {
        /// <summary>
        /// This is the same object held in the controller's item list, so edits here show up in
        /// that list.
        /// </summary>
        public ReportItem ReportItemBase { get; }
        private Bitmap _image;

        public ReportItemVisualizable(ReportItem reportItemBase, string fullFileName)
        {
            ReportItemBase = reportItemBase;
            FileName = fullFileName;
        }

        public string FileName { get; }

        public string Title
        {
            get => ReportItemBase.Title;
            set
            {
                ReportItemBase.Title = value;
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get { return ReportItemBase.Text; }
            set
            {
                ReportItemBase.Text = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A bitmap created from a file keeps that file open until it is disposed.
        /// </summary>
        public Bitmap Image => _image ?? (_image = new Bitmap(FileName));

        /// <summary>
        /// This releases the bitmap's hold on the image file, so callers dispose the wrapper before
        /// the file is deleted.
        /// </summary>
        public void Dispose()
        {           
            _image?.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]  string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
