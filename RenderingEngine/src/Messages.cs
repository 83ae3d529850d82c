using System;
using System.Drawing;
using ColorTables;
using VisualizationComponentInterfaces;

namespace RenderingEngine
{
	/// <summary>
	/// Generic payload types carrying one float, or one float point.
	/// </summary>
	public class FloatParameterMessage : Message
	{
		public float Value;
		public FloatParameterMessage() : base() {}
	}
	public class FloatPointMessage : Message
	{
		public float X;
		public float Y;
		public FloatPointMessage() : base() {}
	}
	public sealed class AbortMessage : Message
	{
		public AbortMessage() : base() { }
	}
	/// <summary>
	/// Its callback runs on the rendering thread after the message check of a loop pass.
	/// </summary>
	public class ConfigurationFinishedMessage : Message
	{
		public Action Callback;
	    public ConfigurationFinishedMessage() : base() { }
	}
	public class WindowSizeMessage : Message
	{
		public int Width;
		public int Height;
	    public WindowSizeMessage() : base() { }
	}

	public class SGMessage : Message
	{
		public float SG;
	    public SGMessage() : base() { }
	}

	/// <summary>
	/// set dataset size
	/// </summary>
	public class DataSizeMessage : Message
	{
		public int Length;
		/// <summary>
		/// Passed as the second argument of SetDataSize in both the 1D and 2D engines.
		/// </summary>
		public int Range; //optional, only for 3D
	    public DataSizeMessage() : base() { }
	}

	/// <summary>
	/// set linked data set:
	/// first call SetDataSize() with original data dimensions.
	/// then take a 2D array of 2-byte data words and link it,
	/// with original data offset.
	/// </summary>
	public class NewDataMessage : Message
	{
		public int Id;
		public ushort[] Data;
		/// <summary>
		/// Not read by any engine here; only Data reaches the 2D context.
		/// </summary>
		public object LinkToInitialData; // data to process
		public int Offset; // offset with respect to large (initial) dataset
		public NewDataMessage() : base() { }
	}

	/// <summary>
	/// for 2D only:
	/// set irregular variable 1-D grid coords,
	/// if grid not needed, set both vectors to null
	/// </summary>
	public class GridMessage : Message
	{
		/// <summary>
		/// Not read by the 2D engine here, so sending this alone changes nothing there.
		/// </summary>
		public int[] DistX;
		public int[] DistY;
		public GridMessage() : base() { }
	}

	public class ColorTableMessage : Message
	{
		public ColorTable Table;
	    public ColorTableMessage() : base() { }
	}

	public class PauseMessage : Message
	{
	    public PauseMessage() : base() { }
	}

	public class ResumeMessage : Message
	{
	    public ResumeMessage() : base() { }
	}
	public class GateMessage : Message
	{
		public int Start;
		public int End;
	    public GateMessage() : base() { }
	}
	/// <summary>
	/// set region of interest samples
	/// </summary>
	public class RegionSamplesMessage : Message
	{
		public int Start;
		public int Length;
	    public RegionSamplesMessage() : base() { }
	}
	/// <summary>
	/// Empty subclasses exist only to get a separate queue key, since messages are grouped by exact
	/// runtime type, not by base type.
	/// </summary>
	public class ZoomHorizonalMessage : RegionSamplesMessage { }
	public class ZoomVerticalMessage : RegionSamplesMessage { }

	/// <summary>
	/// set viewport for data set
	/// </summary>
	public class ViewPortMessage : RegionSamplesMessage
	{
		public int Id;
	    public ViewPortMessage() : base() { }
	}

	/// <summary>
	/// set rectangle zoom
	/// </summary>
	public class ZoomSizeMessage : Message
	{
		public int Left;
		public int Width;
		public int Top;
		public int Height;
	    public ZoomSizeMessage() : base() { }
	}

	// for 1D chart

	public class ChartColorMessage : Message
	{
		public Int32 Id;
		public Color ChartColor;
	    public ChartColorMessage() : base() { }
	}

	public class ChartVisibleMessage : Message
	{
		public Int32 Id;
		public Boolean ChartVisible;
	    public ChartVisibleMessage() : base() { }
	}

	public class ChartCountMessage : Message
	{
		public int Count;
	    public ChartCountMessage() : base() { }
	}

	public class ChartFillingMessage : Message
	{
		public Boolean IsFilled;
		public int FillOpacity;
	    public ChartFillingMessage() : base() { }
	}

	/// <summary>
	/// set sample X (float) range in world
	/// </summary>
	public class ZoomWorldMessage : Message
	{
		public float BottomLeftX;
		public float BottomLeftY;
		public float TopRightX;
		public float TopRightY;
	    public ZoomWorldMessage() : base() { }
	}

	public class ZoomWorldHorizontalMessage : Message
	{
		public float LeftX;
		public float RightX;
	    public ZoomWorldHorizontalMessage() : base() { }
	}

	public class ZoomWorldVerticalMessage : Message
	{
		public float BottomY;
		public float TopY;
	    public ZoomWorldVerticalMessage() : base() { }
	}

	/// <summary>
	/// mirror image by horizontal
	/// </summary>
	public class FlipXMessage : Message
	{
		public bool DoFlip;
	    public FlipXMessage() : base() { }
	}
	/// <summary>
	/// mirror image by vertical
	/// </summary>
	public class FlipYMessage : Message
	{
		public bool DoFlip;
	    public FlipYMessage() : base() { }
	}
	public class ColumnwiseDataMessage : Message
	{
		// set true to rewrite row[col] as a column on the bitmap 
		public bool IsColumnwise;
	    public ColumnwiseDataMessage() : base() { }
	}
	/// <summary>
	/// just for sending a string
	/// </summary>
	public class InfoMessage : Message
	{
		public string Info;
	    public InfoMessage() : base() { }
	}

	/// <summary>
	/// mouse action modifiers
	/// </summary>
	public abstract class MouseMessage : Message
	{
		public int X;
		public int Y;
	    protected MouseMessage() : base() { }
	}

	public class StartRotationMouseMessage : MouseMessage
	{ }

	public class StartPanningMouseMessage : MouseMessage
	{ }

	public class StartZoomingMouseMessage : MouseMessage
	{ }

	public class ContinueActionMouseMessage : MouseMessage
	{ }

	/// <summary>
	/// Carries no coordinates; it derives from Message, not MouseMessage.
	/// </summary>
	public class FinishActionMouseMessage : Message
	{
	    public FinishActionMouseMessage() : base() { }
	}

	/// <summary>
	/// zoom by wheel
	/// </summary>
	public class WheelTurnMouseMessage : Message
	{
		public int Delta;
	    public WheelTurnMouseMessage() : base() { }
	}
}
