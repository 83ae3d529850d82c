/*
 * Draws the TGC slope for a horizontal view. A flat line at height h × (100 − StartValue) / 100
 * runs from world x 0 to the start delay. A diagonal then climbs to the top edge over a pixel
 * width that matches (100 − StartValue) / Speed in world units. With zero speed, one flat line
 * spans the full width.
 */
using DataViewControlLayering;
using DataViewControlLayering.Zoom;
using DataViewControlsDrawingLayers;
using System.Collections.Generic;
using System.Windows;
using VisualControlElements;
using WPFShared;

namespace SignalViewControlLibrary
{
	public class SignalTgcSlopeHorizontalLayer : SignalTgcSlopeLayer
	{
		#region Recomputation methods

		protected override void Recompute(bool isFull)
		{
			if (_View == null)
			{
				return;
			}
			_Lines = new List<LineDO>();

			if (!_isVisible) return;


			int w = (int)_View.BitmapSize.Width;
			int h = (int)_View.BitmapSize.Height;

			// For example, StartValue 40 gives gain 60, and on a 200-pixel-high bitmap the flat
			// line sits at y 120.
			float gain = 100 - _startValue;
			var zero = ConvertPositionWorld2Pixel(new Point(0, 0));
			var delayStart = ConvertPositionWorld2Pixel(new Point(_startDelay, 0));
			// The division is in float, so zero speed yields infinity instead of throwing, and
			// that result is not used on the zero-speed path.
			var delayStop = ConvertPositionWorld2Pixel(new Point(gain / _speed, 0));

			double signalVPoint = (h * (gain) / 100);

			if (_speed == 0)
			{
				_Lines.Add(CreateLine(new Point(0, signalVPoint), new Point(w, signalVPoint)));
				return;
			}
			else
			{
				_Lines.Add(CreateLine(new Point(zero.X, signalVPoint), new Point(delayStart.X, signalVPoint)));
				// Subtracting zero.X turns delayStop into a pixel width, which is added to the
				// delay start so the ramp begins where the flat part ends.
				_Lines.Add(CreateLine(new Point(delayStart.X, signalVPoint), new Point(delayStart.X + delayStop.X - zero.X, 0)));
			}

		}

		#endregion Recomputation methods
	}
}
