/*
 * Draws the two inner rulers, a vertical one on the left edge and a horizontal one on the top edge
 * of the map bitmap. UpdateBitmapSize gives both rulers the full bitmap size. Recompute feeds them
 * the current viewport range and collects their ticks and labels into one shared pair of
 * collections. UpdateViewModel publishes those collections through the LinesAndLabelsVM bound to
 * the parent's InsideRulesViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using DataViewControlsDrawingLayers;
using VisualControlElements;
using Rules;
using WPFShared;
using DataViewControlLayering;

namespace MapGridControlLibrary
{
    public class MapGridRulesLayer : DrawObjectLayer
    {
        protected LinesAndLabelsVM _ViewModel;
        protected MapGridVertRuleItem _ruleLeft;
        protected MapGridHorizRuleItem _ruleTop;
        protected ObservableCollection<LineDO> _Ticks;
        protected ObservableCollection<LabelDO> _Labels;

        public MapGridRulesLayer()
        {
            _ViewModel = new LinesAndLabelsVM();
            _ruleLeft = new MapGridVertRuleItem();
            _ruleTop = new MapGridHorizRuleItem();
        }

        public override void InitViewModel(WPFShared.ViewModelBase vm)
        {
            IInsideRulesViewModel idvs = vm as IInsideRulesViewModel;
            if (idvs != null)
                idvs.InsideRulesViewModel = _ViewModel;
            else
                throw (new Exception("ViewModel does not contain a subviewmodel for the rule layer"));
        }

        /// <summary>
        /// The rulers take their length from these sizes, so the sizes are set before the update is
        /// requested.
        /// </summary>
        protected override void UpdateBitmapSize()
        {
            double width = _View.BitmapSize.Width;
            double height = _View.BitmapSize.Height;
            _ruleLeft.Width = width;
            _ruleLeft.Height = height;
            _ruleTop.Width = width;
            _ruleTop.Height = height;

            base.Update(false);
        }

        public Color RulesColor { set { _ruleLeft.Color = value; _ruleTop.Color = value; } }

        protected override void Recompute(bool isFull)
        {
            if (_View == null) return;
            Viewport viewport = _View.CurrentViewport;

            _ruleTop.MinValue = viewport.Left;
            _ruleTop.MaxValue = viewport.Right;
            _ruleLeft.MinValue = viewport.Top;
            _ruleLeft.MaxValue = viewport.Bottom;

            ObservableCollection<LineDO> ticks = new ObservableCollection<LineDO>();
            ObservableCollection<LabelDO> labels = new ObservableCollection<LabelDO>();
            // Both rulers drop labels that fall in their first 30 pixels, which keeps the top-left
            // corner where the rulers meet free of labels. An end offset of 0 means no labels are
            // dropped at the far ends.
            _ruleLeft.RecomputeModel(ticks, labels, 30, 0);
            _ruleTop.RecomputeModel(ticks, labels, 30, 0);

            // Fresh collections are built on each call, so lists handed out earlier are not
            // modified.
            _Ticks = ticks;
            _Labels = labels;
        }
        protected override void UpdateViewModel(bool isFull)
        {
            _ViewModel.LinesSet.SetLinesList(_Ticks);
            _ViewModel.LabelsSet.SetLabelsList(_Labels);
        }
    }
}
