/*
 * Draws the background grid of a signal view as vertical and horizontal lines at tick positions
 * chosen by one tick generator per axis for the current viewport and bitmap size. A tick at world
 * value 0 is drawn as a solid axis line, and every other tick as a thinner dashed grid line.
 * Recompute collects them into one list that UpdateViewModel hands to the LinesSetVM given to the
 * parent in InitViewModel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DataViewControlsDrawingLayers;
using DataViewControlsRenderingLayers1d;
using Rules;
using VisualControlElements;
using WPFShared;

namespace SignalViewControlLibrary
{
    public class SignalGridLayer : DrawObjectLayer
    {
        protected LinesSetVM _ViewModel;
        
        /// <summary>
        /// One generator per axis, since each keeps its own spacing setting and its own computed
        /// tick positions.
        /// </summary>
        protected ScaleTickGenerator _generatorAlongX;
        protected ScaleTickGenerator _generatorAlongY;

        protected ObservableCollection<VisualControlElements.LineDO> _Lines;

        public float GridThickness { get; set; } = 0.7f;

        /// <summary>
        /// Read when lines are built, so a new color shows only on lines created afterwards.
        /// </summary>
        protected Brush _GridColor = Brushes.LightGray;

        /// <summary>
        /// Static, so every grid layer instance shares this one 2-on, 2-off pattern object.
        /// </summary>
        protected static DoubleCollection _GridPattern  = new DoubleCollection { 2, 2 };

        public SignalGridLayer()
        {
            _ViewModel = new LinesSetVM();

            _generatorAlongX = new ScaleTickGenerator();
            _generatorAlongY = new ScaleTickGenerator();
        }

        public override void InitViewModel(ViewModelBase vm)
        {
            IGridViewModel igrid = vm as IGridViewModel;
            if (igrid != null)
            {
                igrid.GridViewModel = _ViewModel;
            }
            else
                throw new System.Exception("ViewModel does not contain a subviewmodel for the grid layer");
        }

        /// <summary>
        /// Calls Update(false) on each bitmap size change, because tick pixel positions depend on
        /// width and height.
        /// </summary>
        protected override void UpdateBitmapSize()
        {
            Update(false);
        }

        public Color GridColor
        {
            set { _GridColor = new SolidColorBrush(value); }
        }

        public int HorizotalSpaceMinimum
        {
            // Forwarded to the X generator only; unlike the gate setters, no Update is called
            // here.
            set
            {
                _generatorAlongX.SpaceBetweenTicks = value;
            }
        }

        public int VerticalSpaceMinimum
        {
            set
            {
                _generatorAlongY.SpaceBetweenTicks = value;
            }
        }


        /// <summary>
        /// Axis lines are solid at a fixed thickness of 1, set apart from grid lines by the missing
        /// pattern and the heavier stroke (GridThickness defaults to 0.7).
        /// </summary>
        protected VisualControlElements.LineDO CreateAxis(Point from, Point to)
        {
            VisualControlElements.LineDO line = new VisualControlElements.LineDO();
            (line as IThicknessObjectDO).Thickness = 1;
            (line as IColorizeObjectDO).Color = _GridColor;
            line.From = from;
            line.To = to;

            return line;
        }

        protected VisualControlElements.LineDO CreateLine(Point from, Point to)
        {
            VisualControlElements.LineDO line = new VisualControlElements.LineDO();
            (line as IThicknessObjectDO).Thickness = GridThickness;
            (line as IColorizeObjectDO).Color = _GridColor;
            line.LinePattern = _GridPattern;
            line.From = from;
            line.To = to;

            return line;
        }


        protected override void Recompute(bool isFull)
        {
            // With no view yet nothing is computed, and _Lines keeps its previous value, which is
            // null before the first run.
            if (_View == null)
                return;

            int width = (int) _View.BitmapSize.Width;
            int height = (int) _View.BitmapSize.Height;

            double left = _View.CurrentViewport.Left;
            double right = _View.CurrentViewport.Right;
            double top = _View.CurrentViewport.Top;
            double bottom = _View.CurrentViewport.Bottom;

            _Lines = new ObservableCollection<VisualControlElements.LineDO>();

            // X axis
            
            _generatorAlongX.CalculateTickSpacing(width, left, right);

            List<double> ticksPosition = _generatorAlongX.TickPositions;
            // TickPositions holds world values and this array holds pixel offsets; they are
            // indexed together, so entry l of each describes the same tick.
            int[] ticksSpacing = _generatorAlongX.GetTickSpacingInPixels(width, left, right).ToArray();
            for (int l = 0; l < ticksSpacing.Length; l++)
            {
                int tick = ticksSpacing[l];
                // The last tick is clamped to width - 1 so it stays on the bitmap: on an
                // 800-pixel-wide view a last tick at 800 is drawn at 799.
                if (l == ticksSpacing.Length - 1 && tick >= width - 1)
                    tick = width - 1;

                // Exact comparison: only a tick whose world value is exactly 0 gets the solid axis
                // style.
                if ((ticksPosition[l]) == 0)
                {
                    _Lines.Add(
                        CreateAxis(
                            new Point(tick, 0), 
                            new Point(tick, height)));
                }
                else
                {
                    _Lines.Add(
                        CreateLine(
                            new Point(tick, 0), 
                            new Point(tick, height)));
                }
            }

            // Y axis

            _generatorAlongY.CalculateTickSpacing(height, top, bottom);

            // Same steps for the horizontal lines, using the height and the viewport's top and
            // bottom.
            ticksPosition = _generatorAlongY.TickPositions;
            ticksSpacing = _generatorAlongY.GetTickSpacingInPixels(height, top, bottom).ToArray();
            for (int i = 0; i < ticksSpacing.Length; i++)
            {
                double tick = ticksSpacing[i];

                // Same clamp as for X, here to height - 1.
                if (i == ticksSpacing.Length - 1 && tick >= height - 1)
                    tick = height - 1;

                if ((ticksPosition[i]) == 0)
                {
                    _Lines.Add(
                        CreateAxis(
                            new Point(0, tick), 
                            new Point(width, tick)));
                }
                else
                {
                    _Lines.Add(
                        CreateLine(
                            new Point(0, tick), 
                            new Point(width, tick)));
                }
            }
        }

        protected override void UpdateViewModel(bool isFull)
        {
            // Passes whatever list the last Recompute built, or null if none has run.
            _ViewModel.SetLinesList(_Lines);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

}
