/*
 * Specialises the rendering engine for 2D: it keeps the context the subclass creates as a 2D
 * context, and on each loop pass takes the newest message of each known type, applies it to the
 * context and returns the handled messages so the base loop renders once.
 */
using System.Collections.Generic;
using VisualizationComponentInterfaces;

namespace RenderingEngine
{
	public abstract class RenderingEngine2DBase<T>
		 : RenderingEngineBase<T>
	{
		IRenderingContext2D<T> _context;

		protected abstract IRenderingContext2D<T> Create2DContext();

		protected override IRenderingContext<T> CreateContext()
		{
			_context = Create2DContext();
			return _context;
		}
		/// <summary>
		/// 2D engine specific message checking:
		///  looks for messages like SetData, Flip etc.,
		///  and postprocesses them within 2D context
		/// </summary>
		/// <returns>list of recently performed messages</returns>
		protected override List<Message> CheckMessages()
		{
			var m = messageQueue;
			List<Message> messages = new List<Message>();

			// Each read consumes every queued message of that type, so older gain, size or table
			// messages from the same pass are dropped.
			if (m.GetLastMessageOfType(out SGMessage ms))
			{
				_context.SetGain(ms.SG);
				messages.Add(ms);
			}
			if (m.GetLastMessageOfType(out WindowSizeMessage ms0))
			{
				((IRenderingContext<T>)_context).SetBitmapSize(ms0.Width, ms0.Height);

				messages.Add(ms0);
			}
			if (m.GetLastMessageOfType(out ColumnwiseDataMessage ms1))
			{
				_context.IsColumnwise = ms1.IsColumnwise;
				messages.Add(ms1);
			}
			// Data size is set before the zooms and the new data later in this same pass.
			if (m.GetLastMessageOfType(out DataSizeMessage ms2))
			{
				_context.SetDataSize(ms2.Length, ms2.Range);
				messages.Add(ms2);
			}
			if (m.GetLastMessageOfType(out ColorTableMessage ms3))
			{
				_context.SetColorTable(ms3.Table);
				messages.Add(ms3);
			}
			// The queue matches exact runtime types, so only ZoomVerticalMessage instances match
			// here, not the RegionSamplesMessage base.
			if (m.GetLastMessageOfType(out ZoomVerticalMessage ms4))
			{
				_context.OffsetY = ms4.Start;
				_context.LengthY = ms4.Length;
				_context.Refresh();
				messages.Add(ms4);
			}
			if (m.GetLastMessageOfType(out ZoomHorizonalMessage ms5))
			{
				_context.OffsetX = ms5.Start;
				_context.LengthX = ms5.Length;
				_context.Refresh();
				messages.Add(ms5);
			}

			// Applied after the single-axis zooms, so when both arrive in one pass the rectangle's
			// offsets and lengths win.
			if (m.GetLastMessageOfType(out ZoomSizeMessage ms6))
			{
				_context.OffsetX = ms6.Left;
				_context.LengthX = ms6.Width;
				_context.OffsetY = ms6.Top;
				_context.LengthY = ms6.Height;
				_context.Refresh();
				messages.Add(ms6);
			}
			if (m.GetLastMessageOfType(out FlipXMessage ms7))
			{
				_context.FlipX = ms7.DoFlip;
				_context.Refresh();
				messages.Add(ms7);
			}
			if (m.GetLastMessageOfType(out FlipYMessage ms8))
			{
				_context.FlipY = ms8.DoFlip;
				_context.Refresh();
				messages.Add(ms8);
			}
			// New data goes last, after every size, view and flip setting of this pass is in
			// place.
			if (m.GetLastMessageOfType(out NewDataMessage ms9))
			{
				_context.SetData(ms9.Data);
				messages.Add(ms9);
			}

			// An empty list tells the base loop that nothing needs rendering.
			return messages;
		}
	}
}
