using System.Collections.Generic;
using System.Linq;
using VisualizationComponentInterfaces;

namespace RenderingEngine
{
	/// <summary>
	/// The 1D engine reads only size, data size and horizontal zoom messages.
	/// </summary>
	public abstract class RenderingEngine1DBase<T> : RenderingEngineBase<T>, IRenderingEngine1D<T>
	{
		protected bool _isVertical;

		/// <summary>
		/// Context for 1D engine type should be declaration for
		/// an instance of context and call it to Render()
		/// </summary>
		private IRenderingContext1D<T> _chartContext;
		protected abstract IRenderingContext1D<T> AssignChartContext();

		protected override IRenderingContext<T> CreateContext()
		{
			_chartContext = AssignChartContext();
			_chartContext.IsVertical = _isVertical;
			return _chartContext;
		}

		public bool IsVertical
		{
			set
			{
				// Before the worker creates the context the value is stored and applied by
				// CreateContext.
				if (_chartContext == null)
				{	// to avoid an exception
					_isVertical = value;
				}
				else
				{
					_chartContext.IsVertical = value;
				}
			}
		}

		/// <summary>
		/// 1D rendering engine message checking:
		///  looks for messages like SetDataSize etc.,
		///  preprocesses them and supplies the settings to 
		///  Chart context
		/// </summary>
		/// <returns>up-to-date messages in the queue</returns>
		protected override List<Message> CheckMessages()
		{
			var m = messageQueue;
			List<Message> messages = new List<Message>();

			if (m.GetLastMessageOfType(out WindowSizeMessage ms1))
			{
				((IRenderingContext<T>)_chartContext).SetBitmapSize(ms1.Width, ms1.Height);
				messages.Add(ms1);
			}

			if (m.GetAllMessageOfType(out List<DataSizeMessage> mss2))
			{
				if (mss2.Count > 1)
				{
					// The sorted result is discarded; the list is already newest first, so First()
					// is the latest.
					mss2.OrderByDescending(ms => ms.TimeStamp);
				}
				// Taking the newest message is what discards the older ones.
				DataSizeMessage ms2 = mss2.First();
				_chartContext.SetDataSize(ms2.Length, ms2.Range);
				messages.Add(ms2);
			}
			
			if (m.GetAllMessageOfType(out List<ZoomHorizonalMessage> mss3))
			{
				if (mss3.Count > 1)
				{
					mss3.OrderByDescending(ms => ms.TimeStamp);
				}
				ZoomHorizonalMessage ms3 = mss3.First();
				_chartContext.SetPan(ms3.Start, ms3.Length);
				messages.Add(ms3);
			}
			return messages;
		}


	}
}
