/*
 * Adapts a renderer to a colour-data rendering context: the subclass supplies the renderer, size
 * changes pass straight through, and Render packs the renderer's bytes and dimensions into a
 * ColorData.
 */
using System.Drawing.Imaging;
using VisualizationComponentInterfaces;

namespace RenderingEngine
{
	public abstract class RenderingContextBase : IRenderingContext<ColorData>
	{
		IRenderer _renderer;

		/// <summary>
		/// Must be declared in concrete implementation of base class
		/// </summary>
		protected abstract IRenderer AssignRenderer();

		public RenderingContextBase()
			: base()
		{
			// AssignRenderer runs from the base constructor, before any derived constructor body,
			// so it must not rely on derived fields.
			_renderer = AssignRenderer();
		}

		public void SetBitmapSize(int width, int height)
		{
			_renderer.SetBitmapSize(width, height);
		}

		public ColorData Render()
		{
			byte[] data = _renderer.RenderColors(out int width, out int height);

			// A null byte array yields null, which the engine's event raiser skips.
			return data == null ? null : new ColorData { Width = width, Height = height, ColorDataArray = data };
		}

		public void Dispose()
		{
			_renderer = null;
		}
	}
}
