/*
 * Holds the arrays for one mesh: vertices, normals, their flattened float copies, and per-triangle
 * and per-vertex ids, all sized from the counts given to the constructor. Indices and Colors are
 * not allocated here and stay null until assigned.
 */
namespace ViewOpenTK.Utils
{
    using MathLib;

    public class VertexArrayObject
    {
        public VertexArrayObject()
        {
            
        }

        /// <summary>
        /// Uses the vertex count as the triangle count too, so TrianglesIDs gets one entry per
        /// vertex.
        /// </summary>
        public VertexArrayObject(int verticesCount)
            : this(verticesCount, verticesCount)
        {

        }

        /// <summary>
        /// Flat arrays hold three floats per vertex, and NormalLinesData holds six, two endpoints
        /// per normal line: 4 vertices give 12 floats each in VerticesData and NormalsData and 24
        /// in NormalLinesData.
        /// </summary>
        public VertexArrayObject(int verticesCount, int trianglesCount)
        {
            VerticesCount = verticesCount;
            Vertices = new Point3[verticesCount];
            VerticesData = new float[verticesCount * 3];

            TrianglesIDs = new uint[trianglesCount];

            VerticesIDs = new uint[verticesCount];

            Normals = new Vector3[verticesCount];
            NormalsData = new float[verticesCount * 3];
            NormalLinesData = new float[verticesCount * 2 * 3];
        }

        public int VerticesCount {
            get
            {
                // Reads 0 after the parameterless constructor, which leaves every array null.
                return Vertices == null ? 0 : Vertices.Length;
            }
            set
            {
                // Only Vertices is reallocated when the count changes; the other arrays keep their
                // old lengths.
                if (Vertices == null || Vertices.Length != value)
                    Vertices = new Point3[value];
            }
        }

        public int[] Indices { get; set; }

        public uint[] TrianglesIDs { get; set; }

        public uint[] VerticesIDs { get; set; }

        /// <summary>
        /// Gets or sets the points.
        /// </summary>
        /// <value>
        /// The points.
        /// </value>
        public Point3[] Vertices { get; set; }

        public float[] VerticesData { get; set; }

        public Vector3[] Normals { get; set; }

        public float[] NormalsData { get; set; }

        public float[] NormalLinesData { get; set; }

        public uint[] Colors { get; set; }
    }
}
