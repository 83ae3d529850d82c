/*
 * Turns coordinate values into axis labels, using the current UI culture with at most two
 * decimals. The splitter classes adapt one axis of a 2D formatter to the 1D interface by
 * forwarding to GetLabelY or GetLabelX.
 */
using System.Globalization;

namespace VisualizationComponentInterfaces {

	public class TrivialFormatter1D : ICoordinateFormatter1D {
		public string GetLabel(float v) {
			return FormatValue(v);
		}

		/// <summary>
		/// Subclasses can override this format string. The default drops trailing zeros, so 3.14159
		/// prints as "3.14" and 2 prints as "2".
		/// </summary>
		protected virtual string Format => "{0:0.##}";

		protected virtual string FormatValue(float v) {
			return string.Format(CultureInfo.CurrentUICulture
				, Format
				, v
			);
		}
	}

	public class TrivialConverter2D : ICoordinateFormatter2D {
		public string GetLabelX(float x) {
			return FormatValue(x);
		}

		public string GetLabelY(float y) {
			return FormatValue(y);
		}

		private string FormatValue(float v) {
			return string.Format(CultureInfo.CurrentUICulture, "{0:0.##}", v);
		}
	}

	public class CoordinateFormatterSplitterY : ICoordinateFormatter1D {

		/// <summary>
		/// Must be assigned before GetLabel is called, otherwise the call throws a
		/// NullReferenceException.
		/// </summary>
		public ICoordinateFormatter2D CoordConverter { get; set; }

		public string GetLabel(float position) {
			return CoordConverter.GetLabelY(position);
		}
	}

	public class CoordinateConverterSplitterX : ICoordinateFormatter1D {

		/// <summary>
		/// As in the Y splitter, this must be set before GetLabel is used.
		/// </summary>
		public ICoordinateFormatter2D CoordConverter { get; set; }

		public string GetLabel(float position) {
			return CoordConverter.GetLabelX(position);
		}
	}
}
