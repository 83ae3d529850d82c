/*
 * Draws one filled square per map data position, black normally and red when the item's IsOvf flag
 * is set. Setting Positions stores the list and calls Update(false). Recompute converts each
 * integer world position to a pixel centre and builds a fresh rectangle collection.
 * UpdateViewModel hands that collection to the RectangleSetVM that InitViewModel attached to the
 * host view model as DataPositionsVM.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using DataViewControlsDrawingLayers;
using VisualControlElements;
using System;
using WPFShared;

namespace MapGridControlLibrary
{
    public class MapDataPositionsLayer : DrawObjectLayer
    {
        /// <summary>
        /// Created once in the constructor and published to the host view model in InitViewModel,
        /// so the same instance receives every new rectangle list.
        /// </summary>
        protected RectangleSetVM _ViewModel;
        /// <summary>
        /// Replaced by a new collection on each Recompute rather than cleared, so a collection
        /// already given to the view model is not changed afterwards.
        /// </summary>
        protected ObservableCollection<RectangleDO> _Rectangles;
        protected List<MapDataPositionItem> _positions;

        protected Brush _RectangleColorNormal = Brushes.Black;
        protected Brush _RectangleColorOverflow = Brushes.Red;

        public MapDataPositionsLayer() : base()
        {
            _ViewModel = new RectangleSetVM();
        }

        public override void InitViewModel(ViewModelBase vm)
        {
            // The host view model must implement IMapPositionsViewModel; any other view model
            // makes this method throw.
            IMapPositionsViewModel viewModel = vm as IMapPositionsViewModel;
            if (viewModel != null)
            {
                viewModel.DataPositionsVM = _ViewModel;
            }
            else
            {
                throw new Exception("ViewModel does not contain a subviewmodel for the grid layer");
            }
        }

        /// <summary>
        /// pos is the square's centre and size its side in pixels; subtracting half the size gives
        /// the top-left corner, e.g. centre (100, 50) with size 10 gives Pos (95, 45) and a 10 by
        /// 10 square.
        /// </summary>
        protected RectangleDO CreateRectangle(Point pos, double size, bool isOvf)
        {
            var color = isOvf ? _RectangleColorOverflow : _RectangleColorNormal;
            RectangleDO line = new RectangleDO();
                // A zero-thickness border plus an identical fill brush draws a solid square in a
                // single colour.
                line.Thickness = 0;
                line.Color = color;
                line.FillColor = color;
                line.Pos = new Point(pos.X - size/ 2, pos.Y - size/2);
                line.Width = size;
                line.Height = size;
            return line;
        }

        public List<MapDataPositionItem> Positions
        {
            set
            {
                // With a null list, Recompute and UpdateViewModel do nothing, so the last pushed
                // rectangles stay in the view model.
                _positions = value;
                this.Update(false);
            }
        }

        protected override void Recompute(bool isFull)
        {
            if (_View == null)
            {
                return;
            }
            if (_positions == null)
            {
                return;
            }
            // halfCell is the pixel length of half a world unit on each axis, so their sum is one
            // cell, e.g. 8 px per unit gives halfCell (4, 4) and size 8; unequal scales of 8 and
            // 12 give 10, the mean of the two cell sizes.
            var halfCell = ConvertDistanceWorld2Pixel(new Point(0.5, 0.5));
            var size = halfCell.X + halfCell.Y;
            _Rectangles = new ObservableCollection<RectangleDO>();
            for (var i = 0; i < _positions.Count; i++)
            {
                var pos = _positions[i];
                // The integer cell coordinates are used as the square's centre, not its corner.
                var rectStart = new Point(pos.X, pos.Y);
                Point p1 = ConvertPositionWorld2Pixel(rectStart);
                _Rectangles.Add(CreateRectangle(p1, size, pos.IsOvf));
            }
        }

        protected override void UpdateViewModel(bool isFull)
        {
            if (_positions != null)
            {
                _ViewModel.SetRectanglesList(_Rectangles);
            }
        }
    }


    /// <summary>
    /// Plain data item: X and Y are cell coordinates in world units, and IsOvf selects the overflow
    /// brush.
    /// </summary>
    public class MapDataPositionItem
    {
        public int X;
        public int Y;
        public bool IsOvf;
    }
}
