/*
 * Draws a left ruler with two ticks and labels, one at the minimum value and one at the middle of
 * the range. Recompute builds fresh tick and label collections from _minValue, _maxValue and the
 * rule's scale length. UpdateViewModel then passes them to the LinesAndLabelsVM that InitViewModel
 * placed in the host's TGC rule slot. A bitmap resize sets the rule's size and calls Update so the
 * ticks are rebuilt.
 */
using System;
using System.Linq;
using System.Windows.Media;
using DataViewControlsDrawingLayers;
using VisualControlElements;
using WPFShared;
using System.Collections.ObjectModel;
using Rules;
using DataViewControlLayering;
using DataViewControlLayering.Zoom;

namespace SignalViewControlLibrary
{
	public class SignalRuleDbLayer : DrawObjectLayer
	{
		protected LinesAndLabelsVM _ViewModel;

		protected RuleItemLeft _rule;

		protected int _minValue;
		protected int _maxValue;

		#region private members

		protected ObservableCollection<LineDO> _Ticks;
		protected ObservableCollection<LabelDO> _Labels;

		#endregion private members

		#region Constructors

		public SignalRuleDbLayer()
		{
			_ViewModel = new LinesAndLabelsVM();

			_rule = new RuleItemLeft();
			// Unless MinValue and MaxValue are set, the range is 0 - 100 = -100, so labels read
			// "100" and "50" and the second tick lands at a negative offset.
			_minValue = 100;
			_maxValue = 0;
		}
		#endregion Constructors

		/// <summary>
		/// Throws when the host view model does not implement ITgcRuleViewModel, so the layer
		/// cannot run without that slot.
		/// </summary>
		public override void InitViewModel(ViewModelBase vm)
		{
			ITgcRuleViewModel tgcRuleViewModel = vm as ITgcRuleViewModel;
			if (tgcRuleViewModel != null)
				tgcRuleViewModel.TgcRuleViewModel = _ViewModel;
			else
				throw new Exception("ViewModel does not contain a subviewmodel for the rule layer");
		}

		#region public properties

		protected override void UpdateBitmapSize()
		{
			double NewWidth = _View.BitmapSize.Width;
			double NewHeight = _View.BitmapSize.Height;
			_rule.Width = NewWidth;
			_rule.Height = NewHeight;

			base.Update();
		}

		public Color RulesColor
		{
			set
			{
				_rule.Color = value;
			}
		}

		public int MinValue
		{
			set
			{
				_minValue = value;
			}
		}

		public int MaxValue
		{
			set
			{
				// Neither setter calls Update, so a new range shows only after the next recompute.
				_maxValue = value;
			}
		}

		#endregion public properties

		#region Recomputation methods

		protected override void Recompute(bool isFull)
		{
			var newTicks = new ObservableCollection<LineDO>();
			var newLabels = new ObservableCollection<LabelDO>();

			int rangeForCalc = _maxValue - _minValue;
			// Halving is integer division: with min 0 and max 80, labels are "0" and "40".
			var labelValues = new int[] { _minValue, _minValue + (int)(rangeForCalc / 2) }.Select(x => x.ToString()).ToArray();

			float scale = (float)_rule.ScaleAreaLength / (float)rangeForCalc;
			// The second tick sits at half the range scaled to pixels: range 80 with
			// ScaleAreaLength 200 gives scale 2.5 and a tick at Round(40 × 2.5) = 100.
			int[] _ticksVisualValues = new int[] { 0, (int)Math.Round(rangeForCalc / 2f * scale) };

			var ticks = _rule.GetTickPositionsDrawable(_ticksVisualValues, labelValues);
			var labels = _rule.GetLabelsDrawable(_ticksVisualValues, labelValues, 0, 0);

			foreach (var t in ticks)
				newTicks.Add(t);

			foreach (var l in labels)
				newLabels.Add(l);

			// The collections are replaced rather than edited, so UpdateViewModel always passes a
			// complete new set.
			_Ticks = newTicks;
			_Labels = newLabels;
		}

		protected override void UpdateViewModel(bool isFull)
		{
			_ViewModel.LinesSet.SetLinesList(_Ticks);
			_ViewModel.LabelsSet.SetLabelsList(_Labels);
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		#endregion Recomputation methods
	}
}
