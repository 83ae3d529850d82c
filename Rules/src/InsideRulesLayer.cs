/*
 * Draws four rulers along the inner edges of a view as tick lines and text labels that follow the
 * view's current viewport. UpdateBitmapSize copies the view's bitmap size into every rule.
 * Recompute feeds each rule the viewport bounds and gathers lines and labels from the visible
 * rules into _Ticks and _Labels, and UpdateViewModel hands those lists to the LinesAndLabelsVM.
 * InitViewModel attaches that LinesAndLabelsVM to the host view model, which must implement
 * IInsideRulesViewModel. Each visibility setter calls Update(false) so the change shows.
 */
using VisualControlElements;
using DataViewControlsDrawingLayers;
using System.Windows.Media;
using DataViewControlLayering;
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace Rules
{
      public class InsideRulesLayer : DrawObjectLayer
      {
            /// <summary>
            /// Created once in the constructor; InitViewModel gives this same instance to the host,
            /// and UpdateViewModel refills it.
            /// </summary>
            protected LinesAndLabelsVM _ViewModel;

            /// <summary>
            /// Field names and classes are crossed. _ruleLeft is a RuleItemRight, whose
            /// SimpleRuleScalePainterLeft draws ticks from x 0 to TickLength, so it sits on the
            /// left edge. _ruleRight is a RuleItemLeft and is drawn at the right edge.
            /// </summary>
            protected RuleItemRight _ruleLeft;
            protected RuleItemLeft _ruleRight;
            protected RuleItemBottom _ruleTop;
            protected RuleItemTop _ruleBottom;

            /// <summary>
            /// Only Recompute sets these, and they stay null until it has run past its _View check.
            /// </summary>
            protected List<LineDO> _Ticks;
            protected List<LabelDO> _Labels;

            /// <summary>
            /// All four rulers start visible; the flags also decide the 30-pixel end margins in
            /// Recompute.
            /// </summary>
            protected bool _LeftRuleVisible = true, _RightRuleVisible = true, _TopRuleVisible = true, _BottomRuleVisible = true;


            public InsideRulesLayer()
                  : base()
            {
                  _ViewModel = new LinesAndLabelsVM();
                  _ruleLeft = new RuleItemRight();
                  _ruleRight = new RuleItemLeft();
                  _ruleTop = new RuleItemBottom();
                  _ruleBottom = new RuleItemTop();
            }

            public override void InitViewModel(WPFShared.ViewModelBase vm)
            {
                  // The as cast yields null for a null or non-matching view model, so both cases
                  // end in the exception below.
                  IInsideRulesViewModel rulesViewModel = vm as IInsideRulesViewModel;
                  if (rulesViewModel != null)
                  {
                        rulesViewModel.InsideRulesViewModel = _ViewModel;
                        return;
                  }
                  throw new System.Exception("ViewModel does not contain a subviewmodel for the rule layer");
            }

            protected override void UpdateBitmapSize()
            {
                  double width = _View.BitmapSize.Width; double height = _View.BitmapSize.Height;
                  // Every rule gets the full bitmap width and height and picks height as its
                  // length when vertical, width when horizontal; e.g. 800 x 600 gives the side
                  // rules 600 and the top and bottom rules 800.
                  _ruleLeft.Width = width; _ruleLeft.Height = height;
                  _ruleRight.Width = width; _ruleRight.Height = height;
                  _ruleTop.Width = width; _ruleTop.Height = height;
                  _ruleBottom.Width = width; _ruleBottom.Height = height;

                  // Redraws with the new sizes.
                  Update(false);
            }


            /// <summary>
            /// The top and bottom rules share the horizontal range; the left and right rules share
            /// the vertical one.
            /// </summary>
            protected double HorizMinValue
            {
                  set
                  {
                        _ruleTop.MinValue = value; _ruleBottom.MinValue = value;
                  }
            }

            protected double HorizMaxValue
            {
                  set
                  {
                        _ruleTop.MaxValue = value; _ruleBottom.MaxValue = value;
                  }
            }

            protected double VertMinValue
            {
                  set
                  {
                        _ruleLeft.MinValue = value; _ruleRight.MinValue = value;
                  }
            }

            protected double VertMaxValue
            {
                  set
                  {
                        _ruleLeft.MaxValue = value; _ruleRight.MaxValue = value;
                  }
            }

            /// <summary>
            /// Each rule wraps the colour in its own new SolidColorBrush.
            /// </summary>
            public Color RulesColor
            {
                  set {
                        _ruleLeft.Color = value;
                        _ruleRight.Color = value;
                        _ruleTop.Color = value;
                        _ruleBottom.Color = value;
                  }
            }

            public bool LeftRuleVisible
            {
                  set
                  {
                        _LeftRuleVisible = value;
                        Update(false);
                  }
            }

            public bool RightRuleVisible
            {
                  set
                  {
                        _RightRuleVisible = value;
                        Update(false);
                  }
            }

            public bool TopRuleVisible
            {
                  set
                  {
                        _TopRuleVisible = value;
                        Update(false);
                  }
            }

            public bool BottomRuleVisible
            {
                  set
                  {
                        _BottomRuleVisible = value;
                        Update(false);
                  }
            }

            
            protected override void Recompute(bool isFull)
            {
                  // Without a view there is no viewport, so the previous _Ticks and _Labels are
                  // left as they were.
                  if (_View == null) return;

                  Viewport vp = _View.CurrentViewport;

                  // Horizontal rules span the viewport from Left to Right, vertical ones from Top
                  // to Bottom.
                  HorizMinValue = vp.Left; HorizMaxValue = vp.Right;
                  VertMinValue = vp.Top; VertMaxValue = vp.Bottom;

                  List<LineDO> lines = new List<LineDO>();
                  List<LabelDO> labels = new List<LabelDO>();
                  if (_LeftRuleVisible)
                  {
                        // Where a crossing rule is visible, labels within 30 pixels of that end
                        // are dropped so they do not overlap it. E.g. with length 400 and top and
                        // bottom both visible, only labels whose Y lies from 30 to 370 are kept.
                        int beginOffset = _TopRuleVisible ? 30 : 0;
                        int endOffset = _BottomRuleVisible ? 30 : 0;
                        // RecomputeModel must come before reading positions and labels, since both
                        // come from the spacing it calculates.
                        _ruleLeft.RecomputeModel();
                        int[] ticksPositions = _ruleLeft.GetTickPositionsPix();
                        string[] ticksLabels = _ruleLeft.GetLabels();
                        // The offsets trim only the labels; every tick is kept.
                        ObservableCollection<LineDO> ticks = _ruleLeft.GetTickPositionsDrawable(ticksPositions, ticksLabels);
                        ObservableCollection<LabelDO> texts = _ruleLeft.GetLabelsDrawable(ticksPositions, ticksLabels, beginOffset, endOffset);

                        foreach (LineDO line in ticks)
                              lines.Add(line);
                        foreach (LabelDO lab in texts)
                              labels.Add(lab);
                  }
                  if (_RightRuleVisible)
                  {
                        int beginOffset = _TopRuleVisible ? 30 : 0;
                        int endOffset = _BottomRuleVisible ? 30 : 0;
                        _ruleRight.RecomputeModel();
                        int[] ticksPositions = _ruleRight.GetTickPositionsPix();
                        string[] ticksLabels = _ruleRight.GetLabels();
                        ObservableCollection<LineDO> ticks = _ruleRight.GetTickPositionsDrawable(ticksPositions, ticksLabels);
                        ObservableCollection<LabelDO> texts = _ruleRight.GetLabelsDrawable(ticksPositions, ticksLabels, beginOffset, endOffset);
                        foreach (LineDO line in ticks)
                              lines.Add(line);
                        foreach (LabelDO lab in texts)
                              labels.Add(lab);
                  }

                  if (_TopRuleVisible)
                  {
                        // Horizontal rules take their end margins from whether the left and right
                        // rules are visible.
                        int beginOffset = _LeftRuleVisible ? 30 : 0;
                        int endOffset = _RightRuleVisible ? 30 : 0;
                        _ruleTop.RecomputeModel();
                        int[] ticksPositions = _ruleTop.GetTickPositionsPix();
                        string[] ticksLabels = _ruleTop.GetLabels();
                        ObservableCollection<LineDO> ticks = _ruleTop.GetTickPositionsDrawable(ticksPositions, ticksLabels);
                        ObservableCollection<LabelDO> texts = _ruleTop.GetLabelsDrawable(ticksPositions, ticksLabels, beginOffset, endOffset);
                        lines.AddRange(ticks);
                        labels.AddRange(texts);
                  }
                  if (_BottomRuleVisible)
                  {
                        int beginOffset = _LeftRuleVisible ? 30 : 0;
                        int endOffset = _RightRuleVisible ? 30 : 0;
                        _ruleBottom.RecomputeModel();
                        int[] ticksPositions = _ruleBottom.GetTickPositionsPix();
                        string[] ticksLabels = _ruleBottom.GetLabels();
                        ObservableCollection<LineDO> ticks = _ruleBottom.GetTickPositionsDrawable(ticksPositions, ticksLabels);
                        ObservableCollection<LabelDO> texts = _ruleBottom.GetLabelsDrawable(ticksPositions, ticksLabels, beginOffset, endOffset);
                        lines.AddRange(ticks);
                        labels.AddRange(texts);
                  }
                  // Fresh lists built on each pass replace the previous ones wholesale.
                  _Ticks = lines;
                  _Labels = labels;
            }

            protected override void UpdateViewModel(bool isFull)
            {
                  // Passes the lists built by Recompute; they are still null if Recompute has
                  // never got past its _View check.
                  _ViewModel.LinesSet.SetLinesList(_Ticks);
                  _ViewModel.LabelsSet.SetLabelsList(_Labels);
            }

            public override void Dispose()
            {
                  base.Dispose();
            }
      }
}
