/*
 * Models one ruler along an edge of the map bitmap and turns the visible world range into tick
 * lines and number labels. The subclass picks the orientation and the matching painter, and Width,
 * Height, MinValue and MaxValue must be set before RecomputeModel. RecomputeModel gets pixel
 * positions from the tick generator and has the painter build lines and labels. It filters the
 * labels against the caller's offsets and appends everything to collections the caller owns, so
 * several rulers can fill the same pair.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VisualControlElements;

namespace MapGridControlLibrary
{
    public abstract class MapGridRuleItemBase
    {
        protected bool _isVertical; // item verticality
        protected double _Width_pix; // width of the item in pixels
        protected double _Height_pix; // height of the item in pixels
        protected double _MinValue; // first camera coordinate on rule
        protected double _MaxValue; // last camera coordinate on rule
        protected MapGridScaleTickGenerator _generator = new MapGridScaleTickGenerator();
        protected MapGridScalePainter _scalePainter;

        public virtual double Width { get { return this._Width_pix; } set { this._Width_pix = value; } }
        public virtual double Height { get { return this._Height_pix; } set { this._Height_pix = value; } }
        /// <summary>
        /// Length runs along the ruler, which is the height for a vertical ruler and the width for
        /// a horizontal one; ScaleAreaHeight is the other dimension. Both are truncated to whole
        /// pixels.
        /// </summary>
        protected int ScaleAreaLength { get { return (int)(_isVertical ? _Height_pix : _Width_pix); } }
        protected int ScaleAreaHeight { get { return (int)(_isVertical ? _Width_pix : _Height_pix); } }

        /// <summary>
        /// This relies on the subclass constructor having created the painter; the new brush
        /// applies only to lines and labels made afterwards.
        /// </summary>
        public System.Windows.Media.Color Color { set { _scalePainter.RuleBrush = new System.Windows.Media.SolidColorBrush(value); } }
        public double MinValue { set { _MinValue = value; } }
        public double MaxValue { set { _MaxValue = value; } }

        // transformation from camera to screen positions
        public void RecomputeModel(ObservableCollection<LineDO> ticks, ObservableCollection<LabelDO> labels, int offsetBegin, int offsetEnd)
        {
            List<int> ticksPosition_px;
            List<int> labelsPosition_px;
            List<string> labelsTexts;
            // generate new tickrulers
            _generator.GenerateRuleTicksAndLables(ScaleAreaLength, _MinValue, _MaxValue, out ticksPosition_px, out labelsPosition_px, out labelsTexts);

            // get line points
            ObservableCollection<LineDO> ticksDrawable = GetTicksDrawable(ticksPosition_px.ToArray(), labelsTexts.ToArray());
            // get label points
            ObservableCollection<LabelDO> labelsDrawable = GetLabelsDrawable(labelsPosition_px.ToArray(), labelsTexts.ToArray(), offsetBegin, offsetEnd);

            foreach(LineDO line in ticksDrawable)
                ticks.Add(line);
            foreach(LabelDO lab in labelsDrawable)
                labels.Add(lab);
        }
        protected ObservableCollection<LineDO> GetTicksDrawable(int[] ticksPosition_px, string[] labels_str)
        {
            return _scalePainter.ComputeScaleTicks(ticksPosition_px, ScaleAreaLength);
        }
        // get rule labels
        protected ObservableCollection<LabelDO> GetLabelsDrawable(int[] ticksPosition_px, string[] labels_str, int offsetBegin, int offsetEnd)
        {
            ObservableCollection<LabelDO> arr = _scalePainter.ComputeScaleLabels(ticksPosition_px, labels_str, ScaleAreaHeight, ScaleAreaLength);
            FilterLabels(arr, offsetBegin, offsetEnd);
            return arr;
        }
        // remove labels lying outside the allowed range
        protected abstract void FilterLabels(ObservableCollection<LabelDO> labels, int offsetBegin, int offsetEnd);
    }

    public class MapGridVertRuleItem : MapGridRuleItemBase
    {
        public MapGridVertRuleItem()
        {
            _isVertical = true;
            _scalePainter = new MapGridVerticalScalePainter();
        }

        protected override void FilterLabels(ObservableCollection<LabelDO> labels, int offsetBegin, int offsetEnd)
        {
            // Walks backwards so that RemoveAt does not shift entries not yet checked. Pos is the
            // position the painter gave the label (tick minus half the label height), not the tick
            // itself. With offsetBegin 30 on a 400-pixel ruler, a label at y 12 is dropped and one
            // at y 390 stays.
            for (int i = labels.Count - 1; i >= 0; --i)
                if (labels[i].Pos.Y < offsetBegin || ScaleAreaLength - offsetEnd < labels[i].Pos.Y)
                    labels.RemoveAt(i);
        }
    }
    public class MapGridHorizRuleItem : MapGridRuleItemBase
    {
        public MapGridHorizRuleItem()
        {
            _isVertical = false;
            _scalePainter = new MapGridHorizontalScalePainter();
        }

        protected override void FilterLabels(ObservableCollection<LabelDO> labels, int offsetBegin, int offsetEnd)
        {
            // Same rule along x: a label survives only if its Pos.X lies between offsetBegin and
            // ScaleAreaLength - offsetEnd.
            for (int i = labels.Count - 1; i >= 0; --i)
                if (labels[i].Pos.X < offsetBegin || ScaleAreaLength - offsetEnd < labels[i].Pos.X)
                    labels.RemoveAt(i);
        }
    }
}
