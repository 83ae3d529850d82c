/*
 * Draws the TGC slope for a vertical view, mirroring the horizontal layer. A vertical line at x =
 * w × StartValue / 100 runs from world y 0 to the start delay. A diagonal then reaches the right
 * edge over a pixel height that matches (100 − StartValue) / Speed. With zero speed, one vertical
 * line spans the full height.
 */
using System.Collections.Generic;
using System.Windows;
using VisualControlElements;
using WPFShared;

namespace SignalViewControlLibrary
{
	public class SignalTgcSlopeVerticalLayer : SignalTgcSlopeLayer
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

			var zero = ConvertPositionWorld2Pixel(new Point(0, 0));
			var delayStart = ConvertPositionWorld2Pixel(new Point(0, _startDelay));
			// The int numerator is divided by the float speed, so zero speed gives infinity
			// instead of an exception; that value is unused on the zero-speed path.
			var delayStop = ConvertPositionWorld2Pixel(new Point(0, (100 - _startValue) / _speed));

			// The arithmetic is all integer before the conversion to double: w 301 with StartValue
			// 50 gives 15050 / 100 = 150.
			double signalHPoint = (w * (_startValue) / 100);

			if (_speed == 0)
			{
				_Lines.Add(CreateLine(new Point(signalHPoint, 0), new Point(signalHPoint, h)));
				return;
			}
			else
			{
				_Lines.Add(CreateLine(new Point(signalHPoint, zero.Y), new Point(signalHPoint, delayStart.Y)));
				_Lines.Add(CreateLine(new Point(signalHPoint, delayStart.Y), new Point(w, delayStart.Y + delayStop.Y - zero.Y)));
			}

		}

		#endregion Recomputation methods
	}
}
