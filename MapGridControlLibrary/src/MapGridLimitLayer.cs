/*
 * Draws up to two thick red limit lines from the world origin, one along the X axis and one along
 * the Y axis, with their world ends set through LimitX and LimitY. Each setter stores its value
 * and requests an update. Recompute converts the end points to pixels with the base layer's
 * world-to-pixel conversion, and UpdateViewModel passes the lines to the LinesSetVM bound to the
 * parent's LimitViewModel.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using DataViewControlsDrawingLayers;
using VisualControlElements;
using WPFShared;

namespace MapGridControlLibrary
{
    public class MapGridLimitLayer : DrawObjectLayer
    {
        public LinesSetVM _ViewModel;
        protected ObservableCollection<LineDO> _Lines;

        protected int _limitX;
        protected int _limitY;
        protected Brush _LimitColor = Brushes.Red;
        protected float _LimitThickness = 3;

        public MapGridLimitLayer()
		{
            _ViewModel = new LinesSetVM();
		}

        public override void InitViewModel(WPFShared.ViewModelBase vm)
        {
            ILimitViewModel idvsl = vm as ILimitViewModel;
            if (idvsl != null)
                idvsl.LimitViewModel = _ViewModel;
            else
                throw (new Exception("ViewModel does not contain a subviewmodel for the grid layer"));
        }

        protected LineDO CreateLine(Point from, Point to)
        {
            LineDO newline = new LineDO();
            newline.Thickness = _LimitThickness;
            newline.Color = _LimitColor;
            newline.From = from;
            newline.To = to;
            return newline;
        }

        public int LimitX 
        { 
            set 
            {
                _limitX = value;
                Update(false);
            } 
        }
        public int LimitY
        {
            set
            {
                _limitY = value;
                Update(false);
            }
        }

        protected override void Recompute(bool isFull)
        {
            // The list is reset before the view check, so when there is no view an empty set of
            // lines is published.
            _Lines = new ObservableCollection<LineDO>();

            if (_View == null) return;
            Point posMin = base.ConvertPositionWorld2Pixel(new Point(0, 0));
            // A limit of zero draws no line. Otherwise the line runs to limit + 1, so LimitX 9
            // spans world x from 0 to 10.
            if (_limitX != 0)
            {
                Point posMaxX = base.ConvertPositionWorld2Pixel(new Point(_limitX+1, 0));
                _Lines.Add(CreateLine(posMin, posMaxX));
            } 

            if (_limitY != 0)
            {
                Point posMaxY = base.ConvertPositionWorld2Pixel(new Point(0, _limitY+1));
                _Lines.Add(CreateLine(posMin, posMaxY));
            }
        }

        protected override void UpdateViewModel(bool isFull)
        {
            _ViewModel.SetLinesList(_Lines);
        }
    }
}
