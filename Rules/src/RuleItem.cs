/*
 * Computes the ticks and labels of one ruler edge without a control, from a value range, a pixel
 * size, a ScaleTickGenerator, a label formatter and an optional coordinate converter. The
 * converter maps the range before the tick spacing is calculated, and the formatter turns the
 * generator's tick values into label text. Callers run RecomputeModel, then read pixel positions
 * and labels, then ask the painter for lines and labels, which each subclass trims near the ends.
 * Subclasses fix the orientation and choose the painter in their constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using VisualControlElements;
using System.Collections.ObjectModel;
using VisualizationComponentInterfaces;

namespace Rules
{
      public abstract class RuleItemBase
      {
            /// <summary>
            /// Set only by subclass constructors. Color needs it set, while Unit skips the call
            /// when it is null.
            /// </summary>
            protected SimpleRuleScalePainter _scalePainter;
            protected ScaleTickGenerator _generator;
            protected VisualizationComponentInterfaces.ICoordinateFormatter1D _CoordinateFormatter;
            /// <summary>
            /// When null, range values are used as they are.
            /// </summary>
            protected System.Func<double, double> _CoordinateConverter;
            /// <summary>
            /// Decides whether height or width is the axis length; both sizes stay in pixels either
            /// way.
            /// </summary>
            protected bool _isVertical;
            protected double _MinValue, _MaxValue;
            private double _Width_pix, _Height_pix;


            private ScaleTickGenerator ScaleTickGenerator { set { _generator = value; } }

            public VisualizationComponentInterfaces.ICoordinateFormatter1D CoordinateFormatter
            {
                  set { _CoordinateFormatter = value; }
            }
         
            public System.Func<double,double> CoordinateConverter
            {
                  set { _CoordinateConverter = value; }
            }

            public RuleItemBase()
            {
                  _generator = new ScaleTickGenerator();
                  // Labels use TrivialFormatter1D until CoordinateFormatter is set.
                  CoordinateFormatter = new TrivialFormatter1D();
            }


            public Color Color
            {
                  // A new brush is built on each set, so each rule keeps its own.
                  set { _scalePainter.RuleBrush = new SolidColorBrush(value); }
            }

            public double MinValue
            {
                  set { _MinValue = value; }
            }

            public double MaxValue
            {
                  set { _MaxValue = value; }
            }
                       
            public virtual double Width
            {
                  set { _Width_pix = value; }
                  get { return _Width_pix; }
            }
            public virtual double Height
            {
                  set { _Height_pix = value; }
                  get { return _Height_pix; }
            }

            public string Unit
            {
                  set { if (_scalePainter != null) _scalePainter.Unit = value; }
            }

            private double VisualMinValue
            {
                  get
                  {
                        // The converter runs on each read; e.g. a converter that doubles values
                        // turns a range of 1 to 5 into 2 to 10 for the generator.
                        return _CoordinateConverter != null ? _CoordinateConverter(_MinValue) : _MinValue;
                  }
            }

            private double VisualMaxValue
            {
                  get
                  {
                        return _CoordinateConverter != null ? _CoordinateConverter(_MaxValue) : _MaxValue;
                  }
            }

            public virtual int ScaleAreaLength
            {
                  get
                  {
                        // Example: vertical with width 40 and height 600.7 gives a length of 600
                        // after truncation and a ScaleAreaHeight of 40.
                        return (int)(_isVertical ? _Height_pix : _Width_pix);
                  }
            }

            public int ScaleAreaHeight
            {
                  get
                  {
                        return (int)(_isVertical ? _Width_pix : _Height_pix);
                  }
            }

            public void RecomputeModel()
            {
                  // Must run before GetTickPositionsPix and GetLabels, which read the spacing
                  // computed here.
                  _generator.CalculateTickSpacing(ScaleAreaLength, VisualMinValue, VisualMaxValue, false);
            }

            public int[] GetTickPositionsPix()
            {
                  return _generator.GetTickSpacingInPixels(ScaleAreaLength, VisualMinValue, VisualMaxValue).ToArray();
            }

            public List<double> GetTickPositions()
            {
                  return  _generator.TickPositions;
            }

            public string[] GetLabels()
            {
                  // Labels are formatted from the generator's tick values, which are in converted
                  // coordinates when a converter is set; each value is narrowed to float first.
                  return this._generator.TickPositions.ConvertAll<string>(v => _CoordinateFormatter.GetLabel((float)v)).ToArray();
            }

            public ObservableCollection<LineDO> GetTickPositionsDrawable(int[] ticksPosition_px, string[] labels_str)
            {
                  // The across-axis size becomes the painter's width and the axis length its
                  // length, with offset 0 through the four-argument overload.
                  return _scalePainter.ComputeScaleTicks(ticksPosition_px, labels_str, this.ScaleAreaHeight, this.ScaleAreaLength);
            }

            /// <summary>
            /// offsetBegin and offsetEnd are pixel margins at the two ends of the axis; labels
            /// inside them are dropped.
            /// </summary>
            public abstract ObservableCollection<LabelDO> GetLabelsDrawable(int[] ticksPosition_px, string[] labels_str, int offsetBegin, int offsetEnd);
      }


      public class RuleItemLeft : RuleItemBase
      {
            public RuleItemLeft()
                  : base()
            {
                  _isVertical = true;
                  // The right-side painter puts ticks from width - TickLength to width, so this
                  // rule is drawn on the right edge.
                  _scalePainter = new SimpleRuleScalePainterRight();
            }

            public override ObservableCollection<LabelDO> GetLabelsDrawable(int[] ticksPosition_px, string[] labels_str, int offsetBegin, int offsetEnd)
            {
                  ObservableCollection<LabelDO> labels = _scalePainter.ComputeScaleLabels(ticksPosition_px, labels_str, this.ScaleAreaHeight, this.ScaleAreaLength);
                  // Walking backwards lets RemoveAt drop an item without shifting the ones still
                  // to be checked.
                  for (int i = labels.Count - 1; i >= 0; i--)
                  {
                        // Keeps labels whose top Y lies from offsetBegin to length minus
                        // offsetEnd, inclusive; e.g. with offsets 30 and length 400, Y 20 and Y
                        // 380 are dropped but Y 370 is kept.
                        if (labels[i].Pos.Y < offsetBegin || this.ScaleAreaLength - offsetEnd < labels[i].Pos.Y)
                        {
                              labels.RemoveAt(i);
                              continue;
                        }
                  }
                  return labels;
            }
      }

      public class RuleItemRight : RuleItemBase
      {
            public RuleItemRight()
                  : base()
            {
                  _isVertical = true;
                  // The left-side painter puts ticks from 0 to TickLength, so this rule sits on
                  // the left edge.
                  _scalePainter = new SimpleRuleScalePainterLeft();
            }

            public override ObservableCollection<LabelDO> GetLabelsDrawable(int[] ticksPosition_px, string[] labels_str, int offsetBegin, int offsetEnd)
            {
                  ObservableCollection<LabelDO> labels = _scalePainter.ComputeScaleLabels(ticksPosition_px, labels_str, this.ScaleAreaHeight, this.ScaleAreaLength);
                  for (int i = labels.Count - 1; i >= 0; i--)
                  {
                        if (labels[i].Pos.Y < offsetBegin || this.ScaleAreaLength - offsetEnd < labels[i].Pos.Y)
                        {
                              labels.RemoveAt(i);
                              continue;
                        }
                  }
                  return labels;
            }
      }


      public class RuleItemTop : RuleItemBase
      {
            public RuleItemTop()
                  : base()
            {
                  _isVertical = false;
                  _scalePainter = new SimpleRuleScalePainterBottom();
            }

            public override ObservableCollection<LabelDO> GetLabelsDrawable(int[] ticksPosition_px, string[] labels_str, int offsetBegin, int offsetEnd)
            {
                  ObservableCollection<LabelDO> labels = _scalePainter.ComputeScaleLabels(ticksPosition_px, labels_str, this.ScaleAreaHeight, this.ScaleAreaLength);
                  for (int i = labels.Count - 1; i >= 0; i--)
                  {
                        // Horizontal rules filter on the label's X instead of Y, with the same
                        // inclusive bounds.
                        if (labels[i].Pos.X < offsetBegin || this.ScaleAreaLength - offsetEnd < labels[i].Pos.X)
                        {
                              labels.RemoveAt(i);
                              continue;
                        }
                  }
                  return labels;
            }
      }


      public class RuleItemBottom : RuleItemBase
      {
            public RuleItemBottom()
                  : base()
            {
                  _isVertical = false;
                  _scalePainter = new SimpleRuleScalePainterTop();
            }

            public override ObservableCollection<LabelDO> GetLabelsDrawable(int[] ticksPosition_px, string[] labels_str, int offsetBegin, int offsetEnd)
            {
                  ObservableCollection<LabelDO> labels = _scalePainter.ComputeScaleLabels(ticksPosition_px, labels_str, this.ScaleAreaHeight, this.ScaleAreaLength);
                  for (int i = labels.Count - 1; i >= 0; i--)
                  {
                        if (labels[i].Pos.X < offsetBegin || this.ScaleAreaLength - offsetEnd < labels[i].Pos.X)
                        {
                              labels.RemoveAt(i);
                              continue;
                        }
                  }
                  return labels;
            }
      }
}
