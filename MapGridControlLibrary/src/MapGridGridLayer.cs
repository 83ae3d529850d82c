/*
 * Builds the background grid: one vertical and one horizontal line for each whole world coordinate
 * inside the current viewport, each drawn across the whole bitmap. Recompute asks
 * MapGridScaleTickGenerator for pixel positions on each axis and turns them into LineDO objects
 * held in _Lines. UpdateViewModel then hands that list to the LinesSetVM that InitViewModel
 * attached to the parent view model. Color and thickness are read when a line is created, so
 * changes show only in lines built by a later Recompute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WPFShared;
using DataViewControlsDrawingLayers;
using VisualControlElements;
using System.Collections.ObjectModel;

namespace MapGridControlLibrary
{
    public class MapGridGridLayer : DrawObjectLayer
    {
        public float GridThickness { get; set; } = 0.7f;

        protected LinesSetVM _ViewModel;
        protected MapGridScaleTickGenerator _generator;
        protected ObservableCollection<LineDO> _Lines;
        protected Brush _GridColor = Brushes.DarkGray;

        public MapGridGridLayer()
        {
            _ViewModel = new LinesSetVM();
            _generator = new MapGridScaleTickGenerator();
        }

        public override void InitViewModel(ViewModelBase vm)
        {
            // The parent view model must implement IGridViewModel; any other type makes setup
            // throw rather than leave the grid without a view model.
            IGridViewModel idvs = vm as IGridViewModel;
            if (idvs != null)
                idvs.GridViewModel = _ViewModel;
            else
                throw (new Exception("ViewModel does not contain a subviewmodel for the grid layer"));
        }

        protected override void UpdateBitmapSize()
        {
            // A size change only needs a redraw, because Recompute reads the bitmap size afresh on
            // each call.
            base.Update(false);
        }

        public Color GridColor { set { _GridColor = new SolidColorBrush(value); } }
        protected LineDO CreateLine(Point from, Point to)
        {
            LineDO newline = new LineDO();
            newline.Thickness = GridThickness;
            newline.Color = _GridColor;
            newline.From = from;
            newline.To = to;
            return newline;
        }

        protected override void Recompute(bool isFull)
        {
            if (_View == null) return;

            int intX = (int)_View.BitmapSize.Width;
            int intY = (int)_View.BitmapSize.Height;

            double left = _View.CurrentViewport.Left;
            double right = _View.CurrentViewport.Right;
            double top = _View.CurrentViewport.Top;
            double bottom = _View.CurrentViewport.Bottom;

            _Lines = new ObservableCollection<LineDO>();
            List<int> positions;
            _generator.GenerateGridTicks(intX, left, right, out positions);
            for (int i = 0; i < positions.Count; ++i)
            {
                double position = positions[i];
                // The last line is pulled back to the final pixel so it stays on the bitmap. For
                // example, width 200 with a viewport from 0 to 4 gives positions 0, 50, 100, 150,
                // 200, and 200 becomes 199.
                if (i == positions.Count - 1 && position >= intX - 1)
                {
                    position = intX - 1;
                }
                _Lines.Add(CreateLine(new Point(position, 0), new Point(position, intY)));
            }
            _generator.GenerateGridTicks(intY, top, bottom, out positions);
            // generate new y screen positions
            for (int i = 0; i < positions.Count; ++i)
            {
                // if this is the last position, force it to be the end
                double position = positions[i];
                if (i == positions.Count - 1 && position >= intY - 1)
                {
                    position = intY - 1;
                }
                _Lines.Add(CreateLine(new Point(0, position), new Point(intX, position)));
            }
        }
        protected override void UpdateViewModel(bool isFull)
        {
            _ViewModel.SetLinesList(_Lines);
        }
    }
}
