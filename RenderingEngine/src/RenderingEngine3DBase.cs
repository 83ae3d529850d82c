/*
 * Specialises the engine for 3D views: each pass takes the newest window-size and mouse messages
 * and passes them to the 3D context as rotation, panning, zooming, dragging and wheel steps, then
 * appends whatever the subclass handles in CheckOtherMessages.
 */
using System.Collections.Generic;
using VisualizationComponentInterfaces;

namespace RenderingEngine
{
	public abstract class RenderingEngine3DBase<T>
		: RenderingEngineBase<T>
	{
		IRenderingContext3D<T> _context3D;

		protected abstract IRenderingContext3D<T> Create3DContext();
		protected override IRenderingContext<T> CreateContext()
		{
			_context3D = Create3DContext();
			return _context3D;
		}

		protected abstract List<Message> CheckOtherMessages();

		/// <summary>
		/// 3D engine specific message checking:
		///  looks for messages like MouseWheel, StartRotation etc.,
		/// </summary>
		/// <returns>list of recently performed messages</returns>
		protected override List<Message> CheckMessages()
		{
			var m = messageQueue;
			List<Message> messages = new List<Message>();

			if (m.GetLastMessageOfType(out WindowSizeMessage ms0))
			{
				((IRenderingContext<T>)_context3D).SetBitmapSize(ms0.Width, ms0.Height);
				messages.Add(ms0);
			}
			// Several mouse messages in one pass are applied in this fixed order, so a finish that
			// arrives with a start ends the action just started.
			if (m.GetLastMessageOfType(out StartRotationMouseMessage ms1))
			{
				_context3D.StartRotation(ms1.X, ms1.Y);
				messages.Add(ms1);
			}
			if (m.GetLastMessageOfType(out StartPanningMouseMessage ms2))
			{
				_context3D.StartPanning(ms2.X, ms2.Y);
				messages.Add(ms2);
			}
			if (m.GetLastMessageOfType(out StartZoomingMouseMessage ms3))
			{
				_context3D.StartZooming(ms3.X, ms3.Y);
				messages.Add(ms3);
			}
			// Only the newest drag position is used and the positions queued before it are
			// discarded.
			if (m.GetLastMessageOfType(out ContinueActionMouseMessage ms4))
			{
				_context3D.ContinueMouseAction(ms4.X, ms4.Y);
				messages.Add(ms4);
			}
			if (m.GetLastMessageOfType(out FinishActionMouseMessage ms5))
			{
				_context3D.FinishMouseAction();
				messages.Add(ms5);
			}
			if (m.GetLastMessageOfType(out WheelTurnMouseMessage ms6))
			{
				_context3D.MouseWheelTurn(ms6.Delta);
				messages.Add(ms6);
			}

			// CheckOtherMessages must return a list and not null, since AddRange throws on null.
			messages.AddRange(CheckOtherMessages());

			return messages;
		}
	}
}
