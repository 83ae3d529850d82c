/*
 * Holds a rendered color byte buffer together with its pixel width and height.
 */
namespace VisualizationComponentInterfaces {
	public class ColorData {
		public int Width { get; set; }
		public int Height { get; set; }
		public byte[] ColorDataArray { get; set; }
	}
}
