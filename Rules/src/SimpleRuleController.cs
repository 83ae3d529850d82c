/*
 * Connects a ruler item to its view model. The constructor creates a SimpleRuleVM, points its
 * size-changed and loaded commands at handlers here, and asks the subclass for the RuleItemBase of
 * its side. Size and range setters write through to the item and then call RecomputeModel. That
 * method recomputes the item, pushes fresh tick lines and labels into the view model's line and
 * label sets, repositions the legend and raises OnScaleValuesChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows;
using VisualControlElements;
using WPFShared;
using System.Windows.Controls;

namespace Rules
{
    public abstract class SimpleRuleController
    {
        protected RuleItemBase _RuleItem;
        protected SimpleRuleVM _RuleViewModel;

        public SimpleRuleController()
        {
            _RuleViewModel = new SimpleRuleVM();
            _RuleViewModel.SizeChangedCommand = new RelayCommand<SizeChangedEventArgs>(new Action<SizeChangedEventArgs>(SizeChangedHandler), null);
            _RuleViewModel.LoadedCommand = new RelayCommand<RoutedEventArgs>(new Action<RoutedEventArgs>(LoadedCommandHandler), null);
            // Virtual call from the constructor: the subclass override runs before the subclass
            // constructor body, and the shown overrides only construct a new item.
            _RuleItem = AssignRuleType();
        }

        protected abstract RuleItemBase AssignRuleType();

        public Brush Background { set { _RuleViewModel.Background = value; } }

        public Brush BorderColor { set { _RuleViewModel.BorderColor = value; } }

        public int BorderThickness { set { _RuleViewModel.BorderThickness = value; }}

        /// <summary>
        /// Also records the side's legend angle; the legend position is recomputed only at the next
        /// RecomputeModel.
        /// </summary>
        public string Text { set { _RuleViewModel.Legend = value; _RuleViewModel.LegendAngle = TextAngle; }}

        public SimpleRuleVM ViewModel { get { return _RuleViewModel; } }

        public virtual double Width
        {
            get
            { return _RuleItem.Width; }

            set
            {
                _RuleItem.Width = value;
                RecomputeModel();
            }
        }

        public virtual double Height
        {
            get
            { return _RuleItem.Height; }
            
            set
            {
                _RuleItem.Height = value;
                RecomputeModel();
            }
        }

        /// <summary>
        /// Each setter recomputes, so setting both values runs two full refreshes of the view
        /// model.
        /// </summary>
        public double MinValue { set { _RuleItem.MinValue = value; RecomputeModel();} }
        public double MaxValue { set { _RuleItem.MaxValue = value; RecomputeModel();} }

        /// <summary>
        /// Forwarded without recomputing here, so the view model's lines change only at the next
        /// size or range change.
        /// </summary>
        public Func<double, double> CoordinateConverter { set { _RuleItem.CoordinateConverter = value; } }

        protected abstract double TextAngle { get; }

        protected abstract Point GetLegendPosition(double stringLength, double stringHeight);

        /// <summary>
        /// Rebuilds the drawable ticks and labels from the item's current pixel positions and
        /// replaces the view model's sets. It then measures the legend with the view model's
        /// typeface, size and colour to place it. An empty legend leaves Pos as it was.
        /// </summary>
        protected void UpdateScaleModel()
        {
            if (_RuleViewModel == null)
                return;

            LinesAndLabelsVM linesAndLabelsVM = _RuleViewModel.ScaleViewModel;
            int[] tickPositionsPix = _RuleItem.GetTickPositionsPix();
            string[] labels = _RuleItem.GetLabels();

            ObservableCollection<LineDO> lines = _RuleItem.GetTickPositionsDrawable(tickPositionsPix, labels);
            ObservableCollection<LabelDO> labelList = _RuleItem.GetLabelsDrawable(tickPositionsPix, labels, 0, 0);

            linesAndLabelsVM.LabelsSet.SetLabelsList(labelList);
            linesAndLabelsVM.LinesSet.SetLinesList(lines);

            if (!String.IsNullOrEmpty(_RuleViewModel.Legend))
            {
                FormattedText ft = new FormattedText(
                _RuleViewModel.Legend,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                _RuleViewModel.Typeface,
                _RuleViewModel.FontSize,
                _RuleViewModel.LegendColor);

                _RuleViewModel.Pos = GetLegendPosition(ft.Width, ft.Height);
            }
        }

        /// <summary>
        /// Forwarded to the item without a refresh of the view model's labels.
        /// </summary>
        public string Unit
        {
            set
            {
                _RuleItem.Unit = value;
            }
        }

        public event Action<List<double>> OnScaleValuesChanged;

        /// <summary>
        /// The item is recomputed first so that UpdateScaleModel and the event read the new tick
        /// positions.
        /// </summary>
        private void RecomputeModel()
        {
            _RuleItem.RecomputeModel();
            UpdateScaleModel();
            OnScaleValuesChanged?.Invoke(_RuleItem.GetTickPositions());
        }

        /// <summary>
        /// Writes both sizes before a single recompute, so a resize refreshes the view model once.
        /// </summary>
        protected void SizeChangedHandler(SizeChangedEventArgs args)
        {
            _RuleItem.Width = args.NewSize.Width;
            _RuleItem.Height = args.NewSize.Height;
            RecomputeModel();
        }

        protected void LoadedCommandHandler(RoutedEventArgs args)
        {
            // Casts the event source to Control, so another source type throws
            // InvalidCastException.
            Control c = (Control)args.Source;
            _RuleItem.Width = c.ActualWidth;
            _RuleItem.Height = c.ActualHeight;
            RecomputeModel();
        }
    }
}
