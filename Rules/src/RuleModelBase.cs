/*
 * Holds a ruler's value range and pixel size and turns them into tick pixel positions and labels.
 * Every setter for range, size, generator, formatter or converter stores its value and calls
 * RecomputeModel. RecomputeModel asks the ScaleTickGenerator for ticks over the converted range,
 * maps them to pixels, formats labels, passes both to the subclass's UpdateScaleModel and raises
 * OnScaleValuesChanged with the tick values. The constructor sets the formatter through its
 * setter, so a first recompute runs while width and height are still zero and before any subclass
 * constructor body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VisualizationComponentInterfaces;

namespace Rules
{
    public abstract class RuleModelBase
    {
        /// <summary>
        /// Chooses the dimension used as the scale length; ScaleAreaHeight takes the other one.
        /// </summary>
        protected bool _isVertical = false;
        protected double _MinValue = 0;
        protected double _MaxValue = 0;
        private double _Width_pix = 0;
        private double _Height_pix = 0;
        protected ScaleTickGenerator _generator;
        protected SimpleRuleScalePainter _scalePainter;
        protected ICoordinateFormatter1D _CoordinateFormatter;
        /// <summary>
        /// A null converter means the range is handed to the generator unchanged.
        /// </summary>
        protected Func<double, double> _CoordinateConverter = null;

        private object locker = new object();

        public RuleModelBase()
        {
            _generator = new ScaleTickGenerator();
            CoordinateFormatter = new TrivialFormatter1D();
        }

        #region set min & max

        /// <summary>
        /// Each write recomputes at once, so setting min and then max runs two passes, the first
        /// with the new min and the old max.
        /// </summary>
        public double MinValue
        {
            set
            {
                _MinValue = value;
                RecomputeModel();
            }
        }
        public double MaxValue
        {
            set
            {
                _MaxValue = value;
                RecomputeModel();
            }
        }

        #endregion

        public virtual double Width
        {
            get
            {
                return _Width_pix;
            }

            set
            {
                _Width_pix = value;
                RecomputeModel();
            }
        }

        public virtual double Height
        {
            get
            {
                return _Height_pix;
            }

            set
            {
                _Height_pix = value;
                RecomputeModel();
            }
        }

        public string Unit
        {
            set
            {
                if (_scalePainter != null)
                {
                    _scalePainter.Unit = value;
                }
            }
        }

        private ScaleTickGenerator ScaleTickGenerator
        {
            set
            {
                _generator = value;
                RecomputeModel();
            }
        }

        /// <summary>
        /// The generator sees converted values, e.g. with x =&gt; x * 2 a MinValue of 5 becomes 10.
        /// </summary>
        private double VisualMinValue 
        { 
            get
            {
                if (_CoordinateConverter != null)
                    return _CoordinateConverter(_MinValue);
                else
                    return _MinValue;
            }
        }

        private double VisualMaxValue 
        { 
            get
            {
                if (_CoordinateConverter != null)
                    return _CoordinateConverter(_MaxValue);
                else
                    return _MaxValue;
            }
        }

        protected virtual void RecomputeModel()
        {
            // Passing false keeps ticks inside the real range. For example, min 3, max 97 and 400
            // pixels give 8 ticks and an interval of 20. The nice bounds 0 and 100 are stepped in
            // to 20 and 80, giving ticks 20, 40, 60 and 80. A length of 49 pixels or less yields a
            // single tick.
            _generator.CalculateTickSpacing(ScaleAreaLength, VisualMinValue, VisualMaxValue, false);
            int[] tickPositionsPix = GetTickPositionsPix();
            string[] labels = GetLabels();
            UpdateScaleModel(tickPositionsPix, labels);
            OnScaleValuesChanged?.Invoke(_generator.TickPositions);
        }
        protected abstract void UpdateScaleModel(int[] ticks, string[] labels);

        protected string[] GetLabels()
        {
            // Labels come in the same order as the generator's tick values and are formatted from
            // a float copy of each value.
            return _generator.TickPositions.ConvertAll(v => _CoordinateFormatter.GetLabel((float)v)).ToArray();
        }

        protected int[] GetTickPositionsPix()
        {
            // Each pixel position is (value - min) * length / (max - min), rounded; in the example
            // above tick 20 maps to 17 * 400 / 94, which is 72.
            return _generator.GetTickSpacingInPixels(ScaleAreaLength, VisualMinValue, VisualMaxValue).ToArray();
        }

        public ICoordinateFormatter1D CoordinateFormatter
        {
            set
            {
                _CoordinateFormatter = value;
                RecomputeModel();
            }
        }

        public Func<double, double> CoordinateConverter 
        { 
            set 
            { 
                _CoordinateConverter = value;
                RecomputeModel();
            }
        }

        protected virtual int ScaleAreaLength
        {
            get
            {
                // Fractional sizes are truncated, so a 199.6-pixel width counts as 199.
                return (int)(_isVertical ? _Height_pix : _Width_pix);
            }
        }
        protected int ScaleAreaHeight
        {
            get
            {
                return (int)(_isVertical ? _Width_pix : _Height_pix);
            }
        }

        public event Action<List<double>> OnScaleValuesChanged;

        /// <summary>
        /// Writing Width and then Height recomputes twice per resize.
        /// </summary>
        protected void SizeChangedHandler(SizeChangedEventArgs args)
        {
            Width = args.NewSize.Width;
            Height = args.NewSize.Height;
        }

        protected void LoadedCommandHandler(RoutedEventArgs args)
        {
            // Casts the event source to Control; any other source type throws
            // InvalidCastException.
            Control c = (Control)args.Source;
            Width = c.ActualWidth;
            Height = c.ActualHeight;
        }
    }
}
