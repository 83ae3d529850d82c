namespace ShaderCommonLibrary
{
    /// <summary>
    /// Work group of a one-dimensional task: Size threads a group, Count groups, so that
    /// Size * Count covers Length.
    /// </summary>
    public class ProcessingWorkGroup1D
    {
        public int Length { get; private set; }

        public int Size { get; set; }

        public int Count { get; set; }

        public ProcessingWorkGroup1D(int length)
        {
            Length = length;
            Size = 1;
            Count = length;
        }
    }

    /// <summary>
    /// Work group of a two-dimensional task of LengthX * LengthY cells.
    /// </summary>
    public class ProcessingWorkGroup2D
    {
        public int LengthX { get; private set; }

        public int LengthY { get; private set; }

        public int SizeX { get; set; }

        public int SizeY { get; set; }

        public int CountX { get; set; }

        public int CountY { get; set; }

        public ProcessingWorkGroup2D(int lengthX, int lengthY)
        {
            LengthX = lengthX;
            LengthY = lengthY;
            SizeX = 1;
            SizeY = 1;
            CountX = lengthX;
            CountY = lengthY;
        }
    }
}
