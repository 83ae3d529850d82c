/*
 * Holds the shared state of the TGC slope layers: start value, start delay, speed, colour,
 * thickness and visibility. Setters for visibility, start value, delay and speed call Update, and
 * a bitmap resize calls Update too, so the subclass Recompute rebuilds _Lines. UpdateViewModel
 * then passes _Lines to the LinesSetVM that InitViewModel placed in the host's TGC slope slot.
 * Colour and thickness are read inside CreateLine, so changing them takes effect only on the next
 * recompute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DataViewControlsDrawingLayers;
using VisualControlElements;
using WPFShared;

namespace SignalViewControlLibrary
{
	public abstract class SignalTgcSlopeLayer : DrawObjectLayer
	{
		protected LinesSetVM _ViewModel;

		#region private members

		protected int _startValue;
		protected float _startDelay;
		protected float _speed;
		protected List<LineDO> _Lines;
		#endregion private members

		/// <summary>
		/// White is used until TgcColor is set.
		/// </summary>
		protected Brush _TgcColor = Brushes.White;
		public float TgcThickness { get; set; } = 1f;

		protected bool _isVisible = true;

		#region Constructors

		public SignalTgcSlopeLayer()
		{
			_ViewModel = new LinesSetVM();
		}
		#endregion Constructors

		/// <summary>
		/// Throws when the host view model does not implement ITgcSlopeViewModel.
		/// </summary>
		public override void InitViewModel(ViewModelBase vm)
		{
			ITgcSlopeViewModel tgcSlopeViewModel = vm as ITgcSlopeViewModel;
			if (tgcSlopeViewModel != null)
				tgcSlopeViewModel.TgcSlopeViewModel = _ViewModel;
			else
				throw new Exception("ViewModel does not contain a subviewmodel for the tgc layer");
		}

		#region public properties

		protected override void UpdateBitmapSize()
		{
			Update();
		}

		public Color TgcColor
		{
			set
			{
				// A new brush is built, and no Update is triggered, so lines already drawn keep
				// the old colour.
				_TgcColor = new SolidColorBrush(value);
			}
		}

		public bool IsVisible
		{
			set
			{
				// When hidden, the subclass Recompute leaves _Lines as an empty list, so the view
				// model is cleared instead of keeping old lines.
				_isVisible = value;
				Update();
			}
		}

		public int StartValue
		{
			set
			{
				_startValue = value;
				Update();
			}
		}

		public float StartDelay
		{
			set
			{
				_startDelay = value;
				Update();
			}
		}

		public float Speed
		{
			set
			{
				_speed = value;
				Update();
			}
		}

		/// <summary>
		/// Every line takes the thickness and brush current at the time of the call.
		/// </summary>
		protected LineDO CreateLine(Point from, Point to)
		{
			LineDO l = new LineDO
			{
				Thickness = (double)this.TgcThickness,
				Color = this._TgcColor,
				From = from,
				To = to
			};
			return l;
		}
		#endregion public properties

		protected override void UpdateViewModel(bool isFull)
		{
			_ViewModel.SetLinesList(_Lines);
		}
	}
}
