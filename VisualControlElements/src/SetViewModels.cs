using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using WPFShared;

namespace VisualControlElements
{
    /// <summary>
    /// The lines a layer shows; each set replaces the whole list.
    /// </summary>
    public class LinesSetVM : ViewModelBase
    {
        private ObservableCollection<LineDO> _Lines = new ObservableCollection<LineDO>();
        public ObservableCollection<LineDO> Lines { get { return _Lines; } set { Set(ref _Lines, value); } }

        /// <summary>
        /// A null list shows no lines.
        /// </summary>
        public void SetLinesList(IEnumerable<LineDO> lines)
        {
            Lines = lines == null ? new ObservableCollection<LineDO>() : new ObservableCollection<LineDO>(lines);
        }
    }

    /// <summary>
    /// The labels a layer shows; each set replaces the whole list.
    /// </summary>
    public class LabelsSetVM : ViewModelBase
    {
        private ObservableCollection<LabelDO> _Labels = new ObservableCollection<LabelDO>();
        public ObservableCollection<LabelDO> Labels { get { return _Labels; } set { Set(ref _Labels, value); } }

        /// <summary>
        /// A null list shows no labels.
        /// </summary>
        public void SetLabelsList(IEnumerable<LabelDO> labels)
        {
            Labels = labels == null ? new ObservableCollection<LabelDO>() : new ObservableCollection<LabelDO>(labels);
        }
    }

    /// <summary>
    /// The polygons a layer shows; each set replaces the whole list.
    /// </summary>
    public class PolygonesSetVM : ViewModelBase
    {
        private ObservableCollection<PolygoneDO> _Polygones = new ObservableCollection<PolygoneDO>();
        public ObservableCollection<PolygoneDO> Polygones { get { return _Polygones; } set { Set(ref _Polygones, value); } }

        public void SetPolygonesList(IEnumerable<PolygoneDO> polygones)
        {
            Polygones = polygones == null ? new ObservableCollection<PolygoneDO>() : new ObservableCollection<PolygoneDO>(polygones);
        }
    }

    /// <summary>
    /// The filled rectangles a layer shows; each set replaces the whole list.
    /// </summary>
    public class RectangleSetVM : ViewModelBase
    {
        private ObservableCollection<RectangleDO> _Rectangles = new ObservableCollection<RectangleDO>();
        public ObservableCollection<RectangleDO> Rectangles { get { return _Rectangles; } set { Set(ref _Rectangles, value); } }

        public void SetRectanglesList(IEnumerable<RectangleDO> rectangles)
        {
            Rectangles = rectangles == null ? new ObservableCollection<RectangleDO>() : new ObservableCollection<RectangleDO>(rectangles);
        }
    }

    /// <summary>
    /// Lines with their labels, as the rules and scales show them.
    /// </summary>
    public class LinesAndLabelsVM : ViewModelBase
    {
        public LinesSetVM LinesSet { get; } = new LinesSetVM();
        public LabelsSetVM LabelsSet { get; } = new LabelsSetVM();

        private Visibility _Visibility = Visibility.Visible;
        public Visibility Visibility { get { return _Visibility; } set { Set(ref _Visibility, value); } }
    }

    /// <summary>
    /// Gates: their lines, labels and markers.
    /// </summary>
    public class GatesSetVM : LinesAndLabelsVM
    {
        public PolygonesSetVM PolygonsSet { get; } = new PolygonesSetVM();
    }

    /// <summary>
    /// Frames with their labels.
    /// </summary>
    public class FrameSetVM : ViewModelBase
    {
        private ObservableCollection<FrameDO> _Frames = new ObservableCollection<FrameDO>();
        public ObservableCollection<FrameDO> Frames { get { return _Frames; } set { Set(ref _Frames, value); } }

        public LabelsSetVM LabelsList { get; } = new LabelsSetVM();
    }
}

namespace VisualControlElements.Cursors
{
    /// <summary>
    /// A cross cursor: its two lines and their labels.
    /// </summary>
    public class CrossCursorVM : LinesAndLabelsVM
    {
    }
}
