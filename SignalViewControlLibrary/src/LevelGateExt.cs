namespace SignalViewControlLibrary
{
using System.Windows;

using DataViewControlLayering;
using DataViewControlsDrawingLayers;
using VisualControlElements;

/// <summary>
/// GateLevel. Things to be displayed in additon to basic class
/// </summary>
public class LevelGateExt: LevelGate
{
	/// <summary>
	/// Draws an extra tick outside each edge.
	/// </summary>
	public bool DoubleSide;
	/// <summary>
	/// World position of a triangle marker; null means none.
	/// </summary>
	public Point? Marker;

	public LevelGateExt() : base()
	{
	}
}

}
