/*
 * Holds flat float arrays for the mesh model: three floats per point, six per entry for the normal
 * and direction segments, and one array per entry sized for the given number of shots.
 */
namespace ViewOpenTK.Model3D
{
    public class MeshVertexArrayObject
    {
        public MeshVertexArrayObject(int capacity, int shoots)
        {
            CenterVerticesData = new float[capacity * 3];
            ShootsVerticesData = new float[capacity][];
            for (int i = 0; i < capacity; ++i)
            {
                ShootsVerticesData[i] = new float[shoots*3];
            }
            NormalLinesData = new float[capacity * 6];
            DirectionLinesData = new float[capacity * 6];
        }

        public float[] CenterVerticesData { get; protected set; }
        
        public float[][] ShootsVerticesData { get; protected set; }
        
        public float[] NormalLinesData { get; protected set; }

        public float[] DirectionLinesData { get; protected set; }
    }
}
