/*
 * Builds a table of Dim RGBA entries, four bytes each, by blending colors in a straight line,
 * either evenly spaced or placed at percentage keys. GetColor maps a value clamped to 0–1 onto the
 * nearest lower table entry. GetValue goes the other way: it scans the whole table for the entry
 * whose packed ARGB integer is closest to the given one and returns that entry's position as a
 * fraction. The static helpers forward to the same lookups for a given spectrum.
 */
using OpenTK;
using OpenTK.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VolumeDataSimpleRenderer3D
{
	/// \ingroup Algorithms
	/// <summary>
	/// This class defines how normalized (0 to 1) values look like when rendered
	/// using a euclidean color spectrum.
	/// </summary>
	public class ColorSpectrum
	{
		private const int TRFUNC_WIDTH = 512;

		public int Dim { get; set; }
		public byte[] Pixels { get; set; }

		public ColorSpectrum(Color4[] colors, int width = TRFUNC_WIDTH)
		{
			Dim = width;

			int colorsize = colors.Length - 1;

			Pixels = new byte[Dim * 4];
			for (int i = 0; i < Dim; i++)
			{
				// Needs at least two colors, because colors[k + 1] is read. k is the segment and m
				// the fraction inside it: with 3 colors (colorsize 2), Dim 512 and i 300, 600 /
				// 512 gives k = 1 and m ≈ 0.17, so the entry is 83% colors[1] and 17% colors[2].
				int k = (colorsize) * i / Dim;
				float m = ((float)colorsize) * i / Dim - k;

				Pixels[4 * i] = (byte)((colors[k].R * (1 - m) + colors[k + 1].R * m) * 255);
				Pixels[4 * i + 1] = (byte)((colors[k].G * (1 - m) + colors[k + 1].G * m) * 255);
				Pixels[4 * i + 2] = (byte)((colors[k].B * (1 - m) + colors[k + 1].B * m) * 255);
				Pixels[4 * i + 3] = 255;
			}
		}

		const float PercentageMultiplier = 100f;

		/// <summary>
		/// Keys are percentages from 0 to 100, read in the dictionary's enumeration order, and the
		/// blending assumes they rise; each entry holds the color at its position in that order.
		/// </summary>
		public ColorSpectrum(Dictionary<float, Color4> table, int width = TRFUNC_WIDTH)
		{
			Dim = width;
			var keys = table.Keys.ToList();
			var values = table.Values.ToList();
			int tableIndex = 0;

			Pixels = new byte[Dim * 4];
			for (int line = 0; line < Dim; line++)
			{
				// Position in the table where the current key starts, e.g. key 25 with Dim 512
				// gives 128.
				var to = (int)((keys[tableIndex]) / PercentageMultiplier * Dim);

				int from;
				if (tableIndex + 1 < keys.Count)
				{
					from = (int)((keys[tableIndex + 1]) / PercentageMultiplier * Dim);
					var fade = ((float)(line - to)) / (float)(from - to);
					Pixels[4 * line] = (byte)((values[tableIndex].R * (1 - fade) + values[tableIndex + 1].R * fade) * 255);
					Pixels[4 * line + 1] = (byte)((values[tableIndex].G * (1 - fade) + values[tableIndex + 1].G * fade) * 255);
					Pixels[4 * line + 2] = (byte)((values[tableIndex].B * (1 - fade) + values[tableIndex + 1].B * fade) * 255);
				}
				else
				{
					// After the last key the table holds that key's color flat up to the end.
					from = Dim;
					Pixels[4 * line] = (byte)(values[tableIndex].R * 255);
					Pixels[4 * line + 1] = (byte)(values[tableIndex].G * 255);
					Pixels[4 * line + 2] = (byte)(values[tableIndex].B * 255);
				}
				Pixels[4 * line + 3] = 255;
				// tableIndex moves to the next segment once the line reaches the next key's
				// position.
				if (line >= from) tableIndex++;
			}
		}

		/// <summary>
		/// Queries the color as per the given value
		/// </summary>
		/// <param name="value">Value between 0 and 1 in the spectrum VALUE -> COLOR </param>
		/// <returns>The color corresponding to the given value</returns>
		public Color4 GetColor(float value)
		{
			value = MathHelper.Clamp(value, 0f, 1f);
			// Scales by Dim - 1 so that value 1 lands on the last entry; 0.5 with Dim 512 gives
			// index 255.
			var valueAsIndex = (int)(value * (Dim - 1));

			return new Color4(Pixels[4 * valueAsIndex],
				Pixels[4 * valueAsIndex + 1],
				Pixels[4 * valueAsIndex + 2],
				Pixels[4 * valueAsIndex + 3]);
		}

		/// <summary>
		/// Queries the value as per the given color
		/// </summary>
		/// <param name="colorInt">Color in int</param>
		/// <returns>The value corresponding to the given color</returns>
		public float GetValue(int colorInt)
		{
			int wantedIndex = 0;
			int wantedDiff = int.MaxValue;
			// Linear scan over every entry. The first exact match stops the scan; otherwise the
			// smallest difference wins, and on a tie the earlier entry is kept.
			for (int i = 0; i < Dim; ++i)
			{
				var color = new Color4(Pixels[4 * i],
				Pixels[4 * i + 1],
				Pixels[4 * i + 2],
				Pixels[4 * i + 3]);

				// The distance is the difference of the packed ARGB integers, not a per-channel
				// distance, so the higher bytes of the packing weigh far more than the lower ones.
				var diff = Math.Abs(color.ToArgb() - colorInt);
				if (diff == 0)
				{
					wantedIndex = i;
					break;
				}
				else if (diff < wantedDiff)
				{
					wantedDiff = diff;
					wantedIndex = i;
				}
			}
			// Divides by Dim, so index 255 with Dim 512 gives about 0.498.
			return (float)wantedIndex / (float)Dim;
		}

		public static Color4 GetColorFromSpectrum(float value, ColorSpectrum spectrum)
		{
			value = MathHelper.Clamp(value, 0f, 1f);
			var valueAsIndex = (int)(value * (spectrum.Dim - 1));

			return new Color4(spectrum.Pixels[4 * valueAsIndex],
				spectrum.Pixels[4 * valueAsIndex + 1],
				spectrum.Pixels[4 * valueAsIndex + 2],
				spectrum.Pixels[4 * valueAsIndex + 3]);
		}

		public static float GetValueFromSpectrum(Color4 color, ColorSpectrum spectrum)
		{
			return spectrum.GetValue(color.ToArgb());
		}
	}
}
