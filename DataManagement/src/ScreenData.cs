using System;

namespace DataManagement
{
    /// <summary>
    /// Screen data
    /// </summary>
    public class ScreenData : IEquatable<ScreenData>
    {
        /// <summary>
        /// Binary image values
        /// </summary>
        public ushort[][] Image;

        /// <summary>
        /// Screen width in pixels
        /// </summary>
        public int SliceWidth { get; private set; }

        /// <summary>
        /// Screen height in pixels
        /// </summary>
        public int SliceHeight { get; private set; }

        /// <summary>
        /// Backwards compatibility with cameras - assume one slice 
        /// </summary>
        public int SliceCount { get; private set; }

        /// <summary>
        /// Total sector width measured in pixels
        /// </summary>
        public int SectorWidth { get; private set; }

        /// <summary>
        /// Total sector height measured in pixels
        /// </summary>
        public int SectorHeight { get; private set; }

        /// <summary>
        /// Backwards compatibility with cameras - assume a 1x1 sector
        /// </summary>
        public int SectorCount { get; private set; }

        /// <summary>
        /// Set a left border of rectangle crop area 
        /// </summary>
        public int Left { get; private set; }

        /// <summary>
        /// Set a right border of rectangle crop area 
        /// </summary>
        public int Right { get; private set; }

        /// <summary>
        /// Set a top border of rectangle crop area 
        /// </summary>
        public int Top { get; private set; }

        /// <summary>
        /// Set a bottom border of rectangle crop area 
        /// </summary>
        public int Bottom { get; private set; }

        /// <summary>
        /// Step size in horizontal plane
        /// </summary>
        public float StepH { get; private set; }

        /// <summary>
        /// Step size in vertically plane
        /// </summary>
        public float StepV { get; private set; }

        /// <summary>
        /// Gets a size of image
        /// </summary>
        public int SliceSize => SliceWidth * SliceHeight;


        /// <summary>
        /// Create a new data structure from a set of slices. Cameras are only one big slice - set Slice->Sector size/count is 1.
        /// </summary>
        /// <param name="sliceWidth">The width of single slice data in pixels</param>
        /// <param name="sliceHeight">The height of single slice data in pixels</param>
        /// <param name="sliceCount">The number of (identical) slices</param>
        /// <param name="sectorWidth">The width of a sector - always 1 for cameras</param>
        /// <param name="sectorHeight">The height of a sector - always 1 for cameras</param>
        /// <param name="sectorCount">The number of (identical) sectors - always 1 for cameras</param>
        public ScreenData(int sliceWidth, int sliceHeight, int sliceCount,
                          int sectorWidth, int sectorHeight, int sectorCount,
                          int left, int right, int top, int bottom,
                          float stepH, float stepV)
        {
            // Values are stored as given with no range checks; a camera is passed as one slice in
            // a 1x1 sector with count 1.
            this.SliceWidth = sliceWidth;
            this.SliceHeight = sliceHeight;
            this.SliceCount = sliceCount;

            this.SectorWidth = sectorWidth;
            this.SectorHeight = sectorHeight;
            this.SectorCount = sectorCount;

            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;

            this.StepH = stepH;
            this.StepV = stepV;
        }

        /// <summary>
        /// Compares only the geometry, crop borders and step sizes; Image is ignored, so two
        /// screens with different pixel data but the same layout are equal.
        /// </summary>
        public bool Equals(ScreenData other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Steps are compared exactly as floats, so values computed along different paths, such
            // as 0.1f+0.2f against 0.3f, may differ.
            return (SliceWidth == other.SliceWidth &&
                SliceHeight == other.SliceHeight &&
                SliceCount == other.SliceCount &&
                SectorWidth == other.SectorWidth &&
                SectorHeight == other.SectorHeight &&
                SectorCount == other.SectorCount &&

                Left == other.Left &&
                Top == other.Top &&
                Right == other.Right &&
                Bottom == other.Bottom &&

                StepH == other.StepH &&
                StepV == other.StepV);

        }

        public override bool Equals(object other)
        {
            return Equals(other as ScreenData);
        }

        /// <summary>
        /// Returns a hash of the same fields that Equals compares, so equal layouts get equal hash
        /// codes and are matched as dictionary keys or in hash sets.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + SliceWidth;
                hash = hash * 31 + SliceHeight;
                hash = hash * 31 + SliceCount;
                hash = hash * 31 + SectorWidth;
                hash = hash * 31 + SectorHeight;
                hash = hash * 31 + SectorCount;
                hash = hash * 31 + Left;
                hash = hash * 31 + Top;
                hash = hash * 31 + Right;
                hash = hash * 31 + Bottom;
                hash = hash * 31 + StepH.GetHashCode();
                hash = hash * 31 + StepV.GetHashCode();
                return hash;
            }
        }

    }
}
