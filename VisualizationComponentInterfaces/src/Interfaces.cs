/*
 * Declares the contracts for axis label formatting and for renderers that return a color byte
 * buffer. IRenderer covers bitmap sizing and rendering. The 1D and 2D variants add data input and
 * gain. The 2D variant also adds color tables, orientation flags and an X/Y offset and length view
 * window. The 3D variant adds mouse-driven rotate, pan and zoom input.
 */
using System;
using ColorTables;

namespace VisualizationComponentInterfaces {

	public interface ICoordinateFormatter1D {
		string GetLabel(float position);
	}

	public interface ICoordinateFormatter2D {
		string GetLabelX(float x);
		string GetLabelY(float y);
	}

	public interface IRenderer : IDisposable {
		void SetBitmapSize(int width, int height);
		/// <summary>
		/// Returns the color bytes and reports their dimensions through the out parameters, the
		/// same triple that ColorData holds.
		/// </summary>
		byte[] RenderColors(out int width, out int height); 
	}

	public interface IRenderer1D : IRenderer {
		void SetDataSize(int width, int height);
		void SetData(ushort[] data, int id);
		void SetGain(float sg);
	}

	public interface IRenderer2D : IRenderer {
		void SetDataSize(int width, int height);
		void SetData(ushort[] data);
		bool IsColumnwise { set; }
		void SetColorTable(ColorTable colorTable);
		void SetGain(float sg);
		bool IsTransposed { set; }
		bool FlipX { set; }
		bool FlipY { set; }
		int OffsetX { set; }
		int LengthX { set; }
		int OffsetY { set; }
		int LengthY { set; }
		void Refresh();

	}

	public interface IRenderer3D : IRenderer {

        /// <summary>
        /// Each drag starts with one of the three ButtonDown calls, receives MouseButtonMove calls
        /// while the button is held, and ends with MouseButtonUp.
        /// </summary>
        void MouseButtonDownRotating(int x, int y);
        void MouseButtonDownPanning(int x, int y);
        void MouseButtonDownZooming(int x, int y);
        void MouseButtonMove(int x, int y);
        void MouseButtonUp();
        void MouseWheelTurn(int delta);
    }
}
