/*
 * Declares generic rendering contexts whose Render returns a caller-chosen type T instead of a
 * byte buffer. The 2D context mirrors the IRenderer2D settings one for one. The 1D context takes
 * orientation and a pan window instead of data and gain. The 3D context turns mouse input into
 * start, continue and finish steps.
 */
using ColorTables;

namespace VisualizationComponentInterfaces {
	public interface IRenderingContext1D<T> : IRenderingContext<T> {
		void SetDataSize(int width, int height);
		bool IsVertical {
			set;
		}
		/// <summary>
		/// Selects the visible data window as a start offset and a length.
		/// </summary>
		void SetPan(int offset, int length);
	}

	public interface IRenderingContext2D<T> : IRenderingContext<T> {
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

	public interface IRenderingContext3D<T> : IRenderingContext<T> {
        /// <summary>
        /// A Start call opens a drag, ContinueMouseAction updates it with each new position, and
        /// FinishMouseAction ends it.
        /// </summary>
        void StartRotation(int x, int y);
        void StartPanning(int x, int y);
        void StartZooming(int x, int y);
        void ContinueMouseAction(int x, int y);
        void FinishMouseAction();
        void MouseWheelTurn(int delta);
    }

	public interface IRenderingContext<T> {
		void SetBitmapSize(int width, int height);
		T Render();
	}
}
