using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using WPFShared;

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Common part of the sliders: owns the view model, keeps the runner area in step with the size
    /// of the control and redraws what Recompute returns. The runner area lies along the longer side
    /// of the control (x for the horizontal sliders, y for the vertical ones), indented by half a
    /// runner at both ends; _RunnerAreaMiddle is the middle of the shorter side.
    /// </summary>
    public abstract class SliderBaseController
    {
        #region MV
        protected SliderViewModel _viewModel;

        protected Size _ControlSize;
        protected Size _RunnerSize;

        protected double _RunnerAreaBegin;
        protected double _RunnerAreaEnd;
        protected double _RunnerAreaSize;
        protected double _RunnerAreaMiddle;

        protected Brush _ControlColor = Brushes.DodgerBlue;
        protected FontWeight _FontWeight = FontWeights.Bold;
        protected double _FontSize = 12;
        #endregion MV

        #region Init
        protected SliderBaseController()
        {
            _viewModel = new SliderViewModel();
            _viewModel.CommandSetSizeOnLoaded = new RelayCommand<Size>(DoSizeChanged);
            _viewModel.CommandSizeChanged = new RelayCommand<SizeChangedEventArgs>(DoSizeChanged);

            _RunnerSize = MaxTextSize("999");
        }

        public SliderViewModel ViewModel { get { return _viewModel; } }
        #endregion Init

        protected abstract SliderContainer Recompute();

        /// <summary>
        /// Replaces what the view shows by a fresh Recompute.
        /// </summary>
        protected void Refresh()
        {
            SliderContainer container = Recompute();

            _viewModel.LineSet.Clear();
            _viewModel.RunnerSet.Clear();
            _viewModel.LabelSet.Clear();

            container.Lines.ForEach(_viewModel.LineSet.Add);
            container.Runners.ForEach(_viewModel.RunnerSet.Add);
            container.Labels.ForEach(_viewModel.LabelSet.Add);
        }

        #region Size
        protected void DoSizeChanged(SizeChangedEventArgs args)
        {
            DoSizeChanged(args.NewSize);
        }

        protected void DoSizeChanged(Size size)
        {
            _ControlSize = size;

            bool vertical = size.Height > size.Width;
            double length = vertical ? size.Height : size.Width;
            double indent = (vertical ? _RunnerSize.Height : _RunnerSize.Width) / 2;

            _RunnerAreaBegin = indent;
            _RunnerAreaEnd = Math.Max(indent, length - indent);
            _RunnerAreaSize = _RunnerAreaEnd - _RunnerAreaBegin;
            _RunnerAreaMiddle = (vertical ? size.Width : size.Height) / 2;

            Refresh();
        }
        #endregion Size

        #region Create pictograms
        /// <summary>
        /// Horizontal track through the middle of the control.
        /// </summary>
        protected LineObject CreateMainLine()
        {
            return new LineObject()
            {
                From = new Point(_RunnerAreaBegin, _RunnerAreaMiddle),
                To = new Point(_RunnerAreaEnd, _RunnerAreaMiddle),
                LineColor = _ControlColor,
                Thickness = 2
            };
        }

        protected LineObject CreateGateLine(double positionBegin, double positionEnd)
        {
            return new LineObject()
            {
                From = new Point(positionBegin, _RunnerAreaMiddle),
                To = new Point(positionEnd, _RunnerAreaMiddle),
                LineColor = _ControlColor,
                Thickness = 6
            };
        }

        /// <summary>
        /// Runner centred on the position of the track.
        /// </summary>
        protected RunnerObject CreateRunner(double position)
        {
            return new RunnerObject()
            {
                Pos = new Point(position - _RunnerSize.Width / 2, _RunnerAreaMiddle - _RunnerSize.Height / 2),
                Width = _RunnerSize.Width,
                Height = _RunnerSize.Height,
                FillColor = Brushes.White,
                RadiusX = 6.5,
                RadiusY = 6.5
            };
        }

        protected LabelObject CreateLabel(string text, double position)
        {
            return new LabelObject()
            {
                Pos = new Point(position - _RunnerSize.Width / 2, _RunnerAreaMiddle - _RunnerSize.Height / 2),
                FontColor = Brushes.Black,
                FontWeight = _FontWeight,
                FontSize = _FontSize,
                Text = text,
                Width = _RunnerSize.Width
            };
        }

        protected Rect CreateRunnerHitArea(double position)
        {
            return new Rect(position - _RunnerSize.Width / 2, _RunnerAreaMiddle - _RunnerSize.Height / 2,
                            _RunnerSize.Width, _RunnerSize.Height);
        }

        /// <summary>
        /// The band between the two runners.
        /// </summary>
        protected Rect CreateGateHitArea(double positionBegin, double positionEnd)
        {
            return new Rect(new Point(positionBegin, _RunnerAreaMiddle - _RunnerSize.Height / 2),
                            new Point(positionEnd, _RunnerAreaMiddle + _RunnerSize.Height / 2));
        }
        #endregion Create pictograms

        #region Helpers
        protected static double KeepInRange(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// Size of the text in the slider's font.
        /// </summary>
        protected Size MaxTextSize(string text)
        {
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, _FontWeight, FontStretches.Normal),
                _FontSize, Brushes.Black, 1.0);
            return new Size(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
        }
        #endregion Helpers
    }
}
