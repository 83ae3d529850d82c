/*
 * Names the stroke styles a line can be drawn with.
 */
namespace DataViewControlsDrawingLayers
{
	public enum LinePattern
	{
		Solid,
		Dashed,
		Dotted,
		DottedBold,
		DoubleLine
	}
}
