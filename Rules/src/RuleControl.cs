/*
 * Abstract WPF control that draws a ruler from a RuleControlViewModel through a scale painter.
 * Background and border properties go straight to the painter, while MinValue and MaxValue go to
 * the model. The model's PropertyChanged invalidates the control, so OnRender draws again with
 * fresh tick positions and labels. The constructor runs InitializeComponent, then InitModel, then
 * InitScalePainter, and only then subscribes to the model, so subclasses must set _model and
 * _ScalePainter in those two hooks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace Rules
{
      /// <summary>
      /// Interaction logic for RuleControl.xaml
      /// </summary>
      public abstract partial class RuleControl : UserControl
      {
            #region 'Background' property.

            /// <summary>
            /// WPF calls the changed callback only when the value changes, so this White default is
            /// never pushed to the painter; the painter keeps its own brush until Background is
            /// set.
            /// </summary>
            public static readonly DependencyProperty BackgroundProperty =
                DependencyProperty.Register("Background", typeof(Brush), typeof(RuleControl),
                new PropertyMetadata(Brushes.White, OnBackgroundChangedCallback));

            private static void OnBackgroundChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
            {

                  if (sender is RuleControl)
                  {
                        RuleControl ruleControl = (RuleControl)sender;
                        ruleControl.OnBackgroundChanged();
                  }
            }

            protected void OnBackgroundChanged()
            {
                  // No InvalidateVisual follows, so the new brush shows on the next render.
                  _ScalePainter.BackgroundBrush = this.Background;
            }

            public Brush Background
            {
                  get { return (Brush)GetValue(BackgroundProperty); }
                  set { SetValue(BackgroundProperty, value); }
            }
            #endregion

            #region 'BorderColor' property.

            /// <summary>
            /// As with Background, the Black default only reaches the painter once the property
            /// changes.
            /// </summary>
            public static readonly DependencyProperty BorderColorProperty =
                DependencyProperty.Register("BorderColor", typeof(Brush), typeof(RuleControl),
                new PropertyMetadata(Brushes.Black, OnBorderColorChangedCallback));

            private static void OnBorderColorChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
            {

                  if (sender is RuleControl)
                  {
                        RuleControl ruleControl = (RuleControl)sender;
                        ruleControl.OnBorderColorChanged();
                  }
            }

            protected void OnBorderColorChanged()
            {

                  _ScalePainter.BorderBrush = BorderColor;
            }

            public Brush BorderColor
            {
                  get { return (Brush)GetValue(BorderColorProperty); }
                  set { SetValue(BorderColorProperty, value); }
            }
            #endregion

            #region 'BorderThickness' property.

            public static readonly DependencyProperty BorderThicknessProperty =
                DependencyProperty.Register("BorderThickness", typeof(int), typeof(RuleControl),
                new PropertyMetadata(1, OnBorderThicknessChangedCallback));

            private static void OnBorderThicknessChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
            {

                  if (sender is RuleControl)
                  {
                        RuleControl ruleControl = (RuleControl)sender;
                        ruleControl.OnBorderThicknessChanged();
                  }
            }

            protected void OnBorderThicknessChanged()
            {

                  this._ScalePainter.BorderThickness = BorderThickness;
            }

            public int BorderThickness
            {
                  get { return (int)GetValue(BorderThicknessProperty); }
                  set { SetValue(BorderThicknessProperty, value); }
            }
            #endregion

            #region 'MaxValue' property.

            public static readonly DependencyProperty MaxValueProperty =
                DependencyProperty.Register("MaxValue", typeof(float), typeof(RuleControl),
                new PropertyMetadata((float)10, OnMaxValueChangedCallBack));

            public float MaxValue
            {
                  get { return (float)GetValue(MaxValueProperty); }
                  set { SetValue(MaxValueProperty, value); }
            }

            private static void OnMaxValueChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
            {
                  if (sender is RuleControl)
                  {
                        RuleControl ruleControl = (RuleControl)sender;

                        ruleControl.OnMaxValueChanged();
                  }
            }

            protected void OnMaxValueChanged()
            {
                  // This goes through the model setter, which raises PropertyChanged and so leads
                  // to InvalidateVisual through _model_PropertyChanged.
                  this._model.MaxValue = this.MaxValue;
            }
            #endregion

            #region 'MinValue' property.

            public static readonly DependencyProperty MinValueProperty =
                DependencyProperty.Register("MinValue", typeof(float), typeof(RuleControl),
                new PropertyMetadata((float)10, OnMinValueChangedCallBack));

            public float MinValue
            {
                  get { return (float)GetValue(MinValueProperty); }
                  set { SetValue(MinValueProperty, value); }
            }

            private static void OnMinValueChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
            {
                  if (sender is RuleControl)
                  {
                        RuleControl ruleControl = (RuleControl)sender;

                        ruleControl.OnMinValueChanged();
                  }
            }

            /// <summary>
            /// Unlike OnMaxValueChanged, this is virtual, so a subclass may override how a new
            /// minimum reaches the model.
            /// </summary>
            protected virtual void OnMinValueChanged()
            {
                  this._model.MinValue = this.MinValue;
            }
            #endregion

            /// <summary>
            /// Set by InitModel; every value callback and OnRender assume it is non-null.
            /// </summary>
            protected RuleControlViewModel _model;

            protected CodeBehindRule.RuleControlScalePainter _ScalePainter;

            public RuleControl()
                  : base()
            {
                  InitializeComponent();
                  InitModel();
                  InitScalePainter();
                  // Subscribing needs _model, so this must follow InitModel.
                  _model.PropertyChanged += new PropertyChangedEventHandler(_model_PropertyChanged);
            }

            /// <summary>
            /// In the shown model only MinValue and MaxValue raise PropertyChanged, so a range
            /// change redraws the ruler.
            /// </summary>
            void _model_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                  this.InvalidateVisual();
            }


            protected abstract void InitModel();

            protected abstract void InitScalePainter();

            protected override void OnRender(DrawingContext drawingContext)
            {
                  base.OnRender(drawingContext);

                  // The painter receives the whole control area with its origin at 0,0.
                  Rect rect = new Rect(0, 0, ActualWidth, ActualHeight);
                  // Arguments are evaluated left to right, so TicksPosition recalculates the
                  // spacing before Labels copies the generator's labels, which keeps the two in
                  // step.
                  _ScalePainter.Draw(drawingContext, rect, _model.TicksPosition,_model.Labels);

            }

            protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
            {
                  base.OnRenderSizeChanged(sizeInfo);

                  // Casting truncates fractional sizes, e.g. 99.6 becomes 99. These setters only
                  // store the values, so the InvalidateVisual below is what shows the new size.
                  _model.Width = (int)ActualWidth;
                  _model.Height = (int)ActualHeight;


                  this.InvalidateVisual();
            }
      }

     
}
