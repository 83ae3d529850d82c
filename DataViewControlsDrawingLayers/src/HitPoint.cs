/*
 * Names the parts of a shape that a pointer can hit.
 */
namespace DataViewControlsDrawingLayers
{
	public enum HitPoint
	{
		TopCenter,
		BottomCenter,
		LeftCenter,
		RightCenter,
		Inside,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		Over
	}
}
