using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using VisualizationComponentInterfaces;

namespace RenderingEngine
{
	public interface IRenderingEngine1D<T>
		: IRenderingEngine<T>
	{
		event Action OnContextCreated;
		void LaunchRenderingThread(string name);
		/// <summary>
		/// chart orientation
		/// </summary>
		bool IsVertical { set; }
	}

	/// <summary>
	/// A 1D engine that renders to colour bytes, as the 1D data layers take it.
	/// </summary>
	public interface IRenderingEngine1DColorData
		: IRenderingEngine1D<ColorData>
	{
	}

	public interface IRenderingEngine<T> : IDisposable
	{
		void PushMessage(Message m, bool DoProcessImmediately);
		void Render();
		event Action<T, List<Message>> NewRenderedDataEvent;
	}

	/// <summary>
	/// controls drawing on bitmap, and runs in own thread
	/// </summary>
	public abstract class RenderingEngineBase<T> : IRenderingEngine<T>
	{
		/// <summary>
		/// Starts signalled; Reset makes the worker block before its next message check.
		/// </summary>
		private readonly ManualResetEvent suspender = new ManualResetEvent(true);

		protected Thread RenderingThread;

		/// <summary>
		/// Auto-reset, so several wake calls made while the worker is busy cause only one more
		/// pass.
		/// </summary>
		protected AutoResetEvent _LoopWaitHandler = new AutoResetEvent(false);
		/// <summary>
		/// Starts signalled and is reset when the thread is launched, so waiting before launch
		/// returns at once.
		/// </summary>
		protected ManualResetEvent _MessageQueueFinishedWaitHandler = new ManualResetEvent(true);

		private IRenderingContext<T> _Icontext;

		protected IMessageQueue messageQueue;

		protected bool isRunning = true;

		/// <summary>
		/// The method must be declared in concrete classes, defining
		/// what kind of rendering context (Renderer3DContext, for example) to create, and create the instance.
		/// </summary>
		protected abstract IRenderingContext<T> CreateContext();

		/// <summary>
		/// defines which messages types to check and act when necessary;
		/// If Paint has to be called, a list of messages should be returned to Engine for deciding
		/// which of them to remove and which not.
		/// </summary>
		protected abstract List<Message> CheckMessages();

		public event Action OnContextCreated;
		public event Action<T, List<Message>> NewRenderedDataEvent;

		protected void RaiseNewColorDataEvent(T result, List<Message> messages)
		{
			// Listeners run on a thread-pool thread, and a null frame is dropped.
			if (result != null)
				NewRenderedDataEvent?.BeginInvoke(result, messages, null, null);
		}

		/// <summary>
		/// starts the rendering thread
		/// </summary>
		public void LaunchRenderingThread(string name = "")
		{
			RenderingThread = new Thread(RenderingEngineThread);
			RenderingThread.Name = name; 
			_MessageQueueFinishedWaitHandler.Reset();
			RenderingThread.Start();
		}

		/// <summary>
		/// runs in own thread
		/// </summary>
		protected virtual void RenderingEngineThread()
		{
			try
			{
				// The queue is built on the worker thread, so messages pushed before this point
				// are dropped by the null check in PushMessage.
				InitMessageQueue();

				_Icontext = CreateContext();

				OnContextCreated?.Invoke();
			}
			catch (Exception e)
			{
				Trace.TraceError("RenderingEngineThreadStart(): " + e.ToString());
			}

			// Runs even when setup failed; passes then render nothing because the context is null.
			MessageQueue(); // method runs & waits for commans in own loop
		}

	   
		protected virtual void InitMessageQueue()
		{
			messageQueue = new TypedFILOMessageQueue();
		}

		public void WaitForQueueFinish()
		{
			_MessageQueueFinishedWaitHandler.WaitOne();
		}

		/// <summary>
		/// core method:
		///  check messages in the queue:
		///  if messages have to be rendered,
		///  take the settings and data from messages
		///  to the rendering context and call context to Render():
		///  context.Render() result goes to NewPixelDataEvent that will supply corresponding window(s)
		/// </summary>
		public virtual void MessageQueue()
		{
			try
			{
				_MessageQueueFinishedWaitHandler.Reset();
				while (isRunning)
				{
					// Without ToContinue the loop sleeps until ProcessRequest; an override
					// returning true makes it spin.
					if (ToContinue == false)
						_LoopWaitHandler.WaitOne();

					suspender.WaitOne();

					// Abort is checked first, so when it is queued the other messages of that pass
					// are cleared and never applied.
					if (messageQueue.GetLastMessageOfType<AbortMessage>(out AbortMessage m))
					{
						DisposeComponents();
					}
					else
					{
						List<Message> messages = CheckMessages();
						// Only a pass that applied at least one message renders a new frame.
						if (messages != null && messages.Count > 0)
						{
							if (_Icontext != null)
							{
								RaiseNewColorDataEvent(_Icontext.Render(), messages);
							}
						}
						// Runs after the render, so the callback sees the settings of this pass
						// applied.
						CheckConfigurationFinishedMessage();
					}
				}
			}
			catch (Exception e)
			{
				Trace.TraceWarning(e.ToString());
			}
			finally
			{
				_MessageQueueFinishedWaitHandler.Set();
			}
		}

		protected void CheckConfigurationFinishedMessage()
		{
			if (messageQueue.GetLastMessageOfType(out ConfigurationFinishedMessage m))
			{
				m.Callback?.Invoke();
			}
		}

		protected virtual void DisposeComponents()
		{
			if (_Icontext != null)
			{
				_Icontext = null;
			}
			messageQueue.ClearQueue();

			// Ends the loop after this pass.
			isRunning = false;
		}


		/// <summary>
		/// Pass immediate as false to batch several messages and wake the worker once.
		/// </summary>
		public void PushMessage(Message message, bool immediate)
		{
		   
			messageQueue?.PushMessage(message);

			if (immediate)
			   ProcessRequest();

		}

		// called to evaluate if should call ProcessRequest() 
		protected virtual bool ToContinue { get { return false; } }


		/// <summary>
		/// for external caller
		/// </summary>
		public void Render()
		{
			// just repaint data you have now
			ProcessRequest();
		}

		/// <summary>
		/// for a debug
		/// </summary>
		public void SuspendProcess()
		{
			suspender.Reset();
		}

		/// <summary>
		/// for a debug
		/// </summary>
		public void ResumeProcess()
		{
			suspender.Set();
		}

		public void ProcessRequest()
		{
			_LoopWaitHandler.Set();
		}

		public virtual void Dispose()
		{
			Stop();
		}

		public void Stop()
		{
			// Pushed on the queue when it exists; the loop also ends on the cleared flag.
			isRunning = false;
			messageQueue?.PushMessage(new AbortMessage()); // abort
			ProcessRequest();
			suspender.Set();
			// Blocks until the worker leaves its loop; the handles are disposed only after that.
			WaitForQueueFinish();
			_LoopWaitHandler?.Dispose();
			suspender.Dispose();
			_MessageQueueFinishedWaitHandler?.Dispose();
		}
	}
}
