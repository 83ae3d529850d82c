using ColorTables;
using VisualizationComponentInterfaces;

namespace RenderingEngine
{
	/// <summary>
	/// Forwards 2D settings to the renderer; the property setters only store values and Refresh is
	/// what applies them.
	/// </summary>
	public abstract class Renderer2DContextBase<T> : IRenderingContext2D<T>
	{
		protected IRenderer2D _renderer2D
		{
			get;
			private set;
		}
		/// <summary>
		/// Must be declared in concrete implementation of base class
		/// </summary>
		protected abstract IRenderer2D AssignRenderer();

		/// <summary>
		/// Must be declared in concrete implementation of base class
		/// </summary>
		public abstract T Render();

		public Renderer2DContextBase()
			: base()
		{
			// Assigned from the constructor, so the override must not depend on fields of the
			// derived class.
			_renderer2D = AssignRenderer();
		}

		/// <summary>
		/// Set new dimensions for resulting bitmap, so Render() will apply them
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void SetBitmapSize(int width, int height)
		{
			((IRenderer)_renderer2D).SetBitmapSize(width, height);
		}

		/// <summary>
		/// set settings for data and each data member
		/// </summary>
		/// <param name="length"></param>
		/// <param name="value"></param>
		public virtual void SetDataSize(int length, int value)
		{
			// The second argument is the DataSizeMessage Range in the 2D engine.
			_renderer2D.SetDataSize(length, value);
		}

		/// <summary>
		/// Write-only pass-throughs; the engine calls Refresh after setting offset, length or flip.
		/// </summary>
		public int OffsetX { set { _renderer2D.OffsetX = value; } }
		public int OffsetY { set { _renderer2D.OffsetY = value; } }
		public int LengthX { set { _renderer2D.LengthX = value; } }
		public int LengthY { set { _renderer2D.LengthY = value; } }
		public bool IsTransposed { set { _renderer2D.IsTransposed = value; } }
		public bool IsColumnwise { set { _renderer2D.IsColumnwise = value; } }
		public bool FlipX { set { _renderer2D.FlipX = value; } }
		public bool FlipY { set { _renderer2D.FlipY = value; } }

		public void SetData(ushort[] data)
		{
			_renderer2D.SetData(data);
		}

		public void SetColorTable(ColorTable table)
		{
			_renderer2D.SetColorTable(table);
		}

		public void SetGain(float sg)
		{
			_renderer2D.SetGain(sg);
		}

		public void Refresh()
		{
			_renderer2D.Refresh();
		}

	}
}
