/*
 * Converts float sample arrays into ushort arrays by applying a per-value mapping supplied at
 * construction, such as a Normalize method from the normalizer classes. The 2D variants read the
 * input as row-major, with width values per row, and differ only in the order in which they write
 * the output.
 */
using System;

namespace VisualizationComponentInterfaces {
	public class Float2UshortNormalization {
		private Func<float, ushort> NormalizeValue;

		public Float2UshortNormalization(Func<float, ushort> normalisationFunc) {
			NormalizeValue = normalisationFunc;
		}

		public ushort[] Translate1D(float[] arr) {
			var len = arr.Length;
			var res = new ushort[len];
			for (var i = 0; i < len; ++i) {
				res[i] = NormalizeValue(arr[i]);
			}
			return res;
		}

		/// <summary>
		/// Keeps the input order, so the result matches Translate1D over the first width*height
		/// values; arr must hold at least that many.
		/// </summary>
		public ushort[] Translate2D_Rows(float[] arr, int height, int width) {
			var res = new ushort[width * height];
			var count = 0;
			for (var y = 0; y < height; ++y) {
				for (var x = 0; x < width; ++x) {
					res[count++] = NormalizeValue(arr[width * y + x]);
				}
			}
			return res;
		}

		/// <summary>
		/// Writes column by column, which transposes the layout: for width 3 and height 2 the
		/// output is arr[0], arr[3], arr[1], arr[4], arr[2], arr[5].
		/// </summary>
		public ushort[] Translate2D_Columns(float[] arr, int height, int width) {
			var res = new ushort[width * height];
			var count = 0;
			for (var x = 0; x < width; ++x) {
				for (var y = 0; y < height; ++y) {
					res[count++] = NormalizeValue(arr[width * y + x]);
				}
			}
			return res;
		}
	}
}
