/*
 * Bindable state for one ruler view. Background, border, legend text, angle, position and flow
 * direction call OnPropertyChanged with their name when set. Font settings, legend colour,
 * visibility and the two commands are plain auto-properties that announce nothing. The scale's
 * lines and labels live in a LinesAndLabelsVM that is created once in the constructor and exposed
 * read-only.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using WPFShared;
using VisualControlElements;


namespace Rules
{
    public class SimpleRuleVM : ViewModelBase
    {
        /// <summary>
        /// Starts light gray with thickness 1 and an empty legend; _BorderColor starts null until
        /// it is assigned.
        /// </summary>
        private Brush _Background = Brushes.LightGray;
        private LinesAndLabelsVM _ScaleViewModel;
        private Brush _BorderColor;
        private int _BorderThickness = 1;
        private string _Legend = "";
        private FlowDirection _LegendFlowDirection;
        private Point _Pos;
        private double _LegendAngle;

        public SimpleRuleVM()
        {
            // Created once; callers reach its line and label sets through ScaleViewModel rather
            // than replacing it.
            _ScaleViewModel = new LinesAndLabelsVM();
            FontWeight = FontWeights.Normal;
            FontSize = 12;
            FontFamily = new FontFamily("Tahoma");
            LegendColor = Brushes.Black;
            LegendVisibility = Visibility.Visible;
        }

        public Brush Background
        {
            get { return _Background; }
            set
            {
                _Background = value;
                OnPropertyChanged("Background");
            }
        }

        public Brush BorderColor
        {
            get { return _BorderColor; }
            set
            {
                _BorderColor = value;
                OnPropertyChanged("BorderColor");
            }
        }

        public int BorderThickness
        {
            get { return _BorderThickness; }
            set
            {
                _BorderThickness = value;
                OnPropertyChanged("BorderThickness");
            }
        }

        public LinesAndLabelsVM ScaleViewModel
        {
            get { return _ScaleViewModel; }
        }
        
        public FlowDirection LegendFlowDirection
        {
            get { return _LegendFlowDirection; }
            set
            {
                _LegendFlowDirection = value;
                OnPropertyChanged("LegendFlowDirection");
            }
        }

        private System.Windows.Controls.Orientation Orientation { get; set; }

        public string Legend 
        {  
            get { return _Legend; } 
            set 
            { 
                _Legend = value;
                OnPropertyChanged("Legend");
            }
        }

        public Point Pos
        {
            get { return _Pos; }
            set
            { 
                _Pos = value;
                OnPropertyChanged("Pos");
            }
        }
        
        public double LegendAngle
        {
            get { return _LegendAngle; }
            set 
            { 
                _LegendAngle = value;
                OnPropertyChanged("LegendAngle");
            }
        }

        /// <summary>
        /// Changes to these after binding are not announced, but the controller reads them each
        /// time it measures the legend.
        /// </summary>
        public FontWeight FontWeight { get; set; }

        public FontFamily FontFamily { get; set; }

        public double FontSize { get; set; }

        /// <summary>
        /// A new Typeface is built on every read from FontFamily and FontWeight, with normal style
        /// and stretch.
        /// </summary>
        public Typeface Typeface { get { return new Typeface(FontFamily, FontStyles.Normal, FontWeight, FontStretches.Normal); } }

        public Brush LegendColor { get; set; }

        public Visibility LegendVisibility { get; set; }

        /// <summary>
        /// Both commands are assigned by SimpleRuleController to its size-changed and loaded
        /// handlers.
        /// </summary>
        public ICommand SizeChangedCommand { get; set; }

        public ICommand LoadedCommand { get; set; }

    }
}
