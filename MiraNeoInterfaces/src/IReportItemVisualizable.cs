using System;
using System.ComponentModel;
using System.Drawing;

namespace MiraNeoInterfaces
{
    /// <summary>
    /// One report item as shown in the reporting panel; disposing it releases its image.
    /// </summary>
    public interface IReportItemVisualizable : INotifyPropertyChanged, IDisposable
    {
        string FileName { get; }
        string Title { get; }
        string Text { get; }
        Bitmap Image { get; }
    }
}
