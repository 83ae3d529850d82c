namespace ViewOpenTK.Utils
{
    using FramePoint;
    using MathLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Grid of frames indexed Mesh[i][j]; i runs across scans (index direction) and j along a scan,
    /// with every row assumed to hold DimJ frames.
    /// </summary>
    public class Texture3D
    {
        #region Fields (6) 

        private int[] _HelpArrayI;
        private int[] _HelpArrayJ;
        private int[] _MidScan;
        private int[] _MidIndex;
        private int[] _ScanGrids;
        private int[] _IndexGrids;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Normals and directions are derived once here; replacing Mesh later would leave them
        /// stale.
        /// </summary>
        public Texture3D(List<List<Frame>> frames)
        {
            Mesh = frames;
            ComputeNormals();
            ComputeDirections();
        }

        #endregion Constructors 

        #region Properties (10) 

        public List<List<Frame>> Mesh { get; private set; }

        public int DimI
        {
            get { 
                return Mesh.Count;
            }
        }

        public int DimJ
        {
            get
            {
                // Reads the first row only, so an empty Mesh throws here and rows of other lengths
                // are not detected.
                return Mesh[0].Count;
            }
        }

        public int TrianglesCount
        {
            get { 
                // Two triangles per grid cell, e.g. a 3x4 grid has 2*2*3 = 12 triangles.
                return 2 * (DimI - 1) * (DimJ - 1); 
            }
        }

        public int SegNumI
        {
            get { 
                return IndexGrids.Length;
            }
        }

        public int SegNumJ
        {
            get
            {
                return ScanGrids.Length;
            }
        }

        /// <summary>
        /// Setting the grid lines rebuilds the point-to-segment lookup and the segment midpoints,
        /// so assign a new array rather than editing the returned one.
        /// </summary>
        public int[] ScanGrids
        {
            get
            {
                return _ScanGrids;
            }
            set
            {
                _ScanGrids = value;
                
                // Maps each scan point j to its segment number; the segment counter rises after
                // the point equal to the next grid line, so a grid point belongs to the segment
                // before it.
                _HelpArrayJ = new int[DimJ];
                int j = 0, nSeg = 0, gridNum = 1;
                for (; j < _HelpArrayJ.Length; j++)
                {
                    _HelpArrayJ[j] = nSeg;
                    if (gridNum < _ScanGrids.Length)
                    {
                        if (j == _ScanGrids[gridNum])
                        {
                            nSeg++;
                            gridNum++;
                        }
                    }
                }

                // pre-compute indexes of middle points
                _MidScan = new int[_ScanGrids.Length];
                // Each midpoint is written to both slot i and slot i-1; the later write wins, so
                // slot k holds the middle of segment k, and the last slot repeats the middle of
                // the last segment. E.g. grids {0,10,20} give {5,15,15}.
                int i = 1, k = 0;
                while (i < _ScanGrids.Length) {
                    int d = _ScanGrids[i] - _ScanGrids[i - 1];
                    _MidScan[i] = _MidScan[k] = _ScanGrids[i-1] + d / 2;
                    i++;
                    k++;
                }
            }
        }

        /// <summary>
        /// Same as ScanGrids but in the index direction; DimI must already be valid when this is
        /// set.
        /// </summary>
        public int[] IndexGrids
        {
            get { 
                return _IndexGrids; 
            }
            set
            {
                _IndexGrids = value; 

                // A point equal to an inner grid line gets the lower segment number; the counter
                // rises only after it.
                _HelpArrayI = new int[DimI];
                int i = 0, nSeg = 0, gridNum = 1;
                for (; i < _HelpArrayI.Length; i++)
                {
                    _HelpArrayI[i] = nSeg;
                    if (gridNum < _IndexGrids.Length)
                    {
                        if (i == _IndexGrids[gridNum])
                        {
                            nSeg++;
                            gridNum++;
                        }
                    }
                }

                // pre-compute indexes of middle points
                _MidIndex = new int[_IndexGrids.Length];
                // With grids {0,4,10} the midpoints become {2,7,7}: segment k's middle ends up in
                // slot k.
                int j = 1, k = 0;
                while (j < _IndexGrids.Length) {
                    int d = _IndexGrids[j] - _IndexGrids[j - 1];
                    _MidIndex[j] = _MidIndex[k] = _IndexGrids[j - 1] + d / 2;
                    j++;
                    k++;
                }
            }
        }

        /// <summary>
        /// Normals of each data point - same dimension as mesh.
        /// </summary>
        public List<List<Vector3>> Normals { get; private set; }
        
        /// <summary>
        /// Directions of each data point - same dimension as mesh.
        /// </summary>
        public List<List<Vector3>> Directions { get; private set; }

        #endregion Properties 

        #region Methods (19) 

        // Public Methods (13) 

        /// <summary>
        /// Tract by (i,j), where:
        /// i = index in scanning direction
        /// j = index in scan direction.
        /// </summary>
        /// <param name="i">index in scanning direction</param>
        /// <param name="j">index in scan direction</param>
        /// <returns>trace index</returns>
        public int GetIndex(int i, int j)
        {
            // Out-of-range indices are clamped, not rejected, so the result is always a valid flat
            // index.
            CheckI(ref i);
            CheckJ(ref j);
            // Row-major flat index, e.g. i=2, j=3 with DimJ=10 gives 23.
            return j + i * DimJ;
        }

        /// <summary>
        /// Gets the corners of segment according to segment index - usually plane in OuterReconstruction mode.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="scan">The scan.</param>
        /// <returns></returns>
        public List<Point3> GetSegmentCorners(int index, int scan)
        {
            // Segment numbers past the end are clamped to the last segment; a negative index is
            // not checked.
            int i = Math.Min(SegNumI - 1, index + 1);
            int j = Math.Min(SegNumJ - 1, scan + 1);

            int backIdx = i - 1, backJ = j - 1;
            // Corners go round the segment: (lowI,lowJ), (lowI,highJ), (highI,highJ),
            // (highI,lowJ).
            return new List<Point3>() { Mesh[IndexGrids[backIdx]][ScanGrids[backJ]].ToPoint3(),
                Mesh[IndexGrids[backIdx]][ScanGrids[j]].ToPoint3(), Mesh[IndexGrids[i]][ScanGrids[j]].ToPoint3(),
                Mesh[IndexGrids[i]][ScanGrids[backJ]].ToPoint3() };
        }

        /// <summary>
        /// Gets the segment code from segment index in scan and segment index in index direction.
        /// Code is used as ID object when picking happens to distinguish segment.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <param name="j">The j.</param>
        /// <returns></returns>
        public uint GetSegmentCode(int i, int j)
        {
            CheckI(ref i);
            CheckJ(ref j);
            return (uint)((GetSegmentNumberI(i) << 16) | GetSegmentNumberJ(j));
        }

        /// <summary>
        /// Gets the number of segment in scan direction from code.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public static int GetSegmentNumberFromCodeJ(uint code)
        {
            return (int)(0xFFFF & code);
        }

        /// <summary>
        /// Gets the number of segment in index direction from code.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public static int GetSegmentNumberFromCodeI(uint code)
        {
            return (int)(code >> 16) & 0xFFFF;
        }

        /// <summary>
        /// Gets the center of segment.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public Point3 GetCenterOfSegment(uint code)
        {
            int i = GetSegmentNumberFromCodeI(code);
            int j = GetSegmentNumberFromCodeJ(code);
            // Centre is the mesh point at the midpoint grid indices, not an average of the
            // corners.
            return Mesh[_MidIndex[i]][_MidScan[j]].ToPoint3();
        }

        /// <summary>
        /// Gets the normal in center of segment.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public Vector3 GetNormalInCenterOfSegment(uint code)
        {
            int i = GetSegmentNumberFromCodeI(code);
            int j = GetSegmentNumberFromCodeJ(code);
            // Multiplying by 1.0 returns a new vector rather than the stored one.
            return 1.0 * Normals[_MidIndex[i]][_MidScan[j]];
        }

        /// <summary>
        /// Gets the normal in center of segment.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <param name="j">The j.</param>
        /// <returns></returns>
        public Vector3 GetNormalInCenterOfSegment(int i, int j)
        {
            CheckI(ref i);
            CheckJ(ref j);
            // Here i and j are segment numbers; they are clamped against the point dimensions, not
            // against the segment counts.
            return GetNormalInCenterOfSegment((uint)(i << 16 | j));
        }

        /// <summary>
        /// Gets the direction in center of segment.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <param name="j">The j.</param>
        /// <returns></returns>
        public Vector3 GetDirectionInCenterOfSegment(int i, int j)
        {
            // Unlike the normal overload, i and j are not clamped here.
            return GetDirectionInCenterOfSegment((uint)(i << 16 | j));
        }

        /// <summary>
        /// Gets the direction in center of segment.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public Vector3 GetDirectionInCenterOfSegment(uint code)
        {
            int i = GetSegmentNumberFromCodeI(code);
            int j = GetSegmentNumberFromCodeJ(code);
            return Directions[_MidIndex[i]][_MidScan[j]];
        }

        /// <summary>
        /// Gets the code of segment according to index scan and index index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="scan">The scan.</param>
        /// <returns>
        /// Returns code that is really index
        /// </returns>
        public uint ToCode(int index, int scan)
        {
            if (!IsValidCode(index, scan))
            {
                // An invalid pair is only logged; the code is still built and returned.
                Trace.TraceError("Texture: wrong i({0}) and/or j({1}). (max i({2}) j({3}))",
                    index, scan, DimI, DimJ);
            }
            return (uint)((index << 16) | scan);
        }
        
        public bool IsValidCode(uint code)
        {
            int i = GetSegmentNumberFromCodeI(code);
            int j = GetSegmentNumberFromCodeJ(code);
            return IsValidCode(i, j);
        }

        /// <summary>
        /// Checks the code if it is possible.
        /// </summary>
        /// <param name="i">The code index</param>
        /// <param name="j">The code scan</param>
        /// <returns></returns>
        public bool IsValidCode(int i, int j)
        {
            // Compares against point dimensions; negative values are not checked.
            return i < DimI && j < DimJ;
        }

        // Private helper methods (6) 

        /// <summary>
        /// Computes normals in every frame of mesh.
        /// </summary>
        /// <returns></returns>
        private void ComputeNormals()
        {
            // empty created normal if previously used
            if (Normals != null && Normals.Count > 0)
            {
                // The old lists are cleared before replacement, so any caller still holding them
                // sees them empty.
                foreach (var lst in Normals)
                {
                    lst.Clear();
                }
            }

            // compute new normals
            Normals = Mesh.Select(x => x.Select(y => y.GetNormal()).ToList()).ToList();
        }

        /// <summary>
        /// Computes directions in every frame of mesh.
        /// </summary>
        /// <returns></returns>
        private void ComputeDirections()
        {
            // empty created directions if previously used
            if (Directions != null && Directions.Count > 0)
            {
                foreach (var lst in Directions)
                {
                    lst.Clear();
                }
            }

            // compute new directions
            Directions = Mesh.Select(x => x.Select(y => y.GetDirection()).ToList()).ToList();
        }

        /// <summary>
        /// Gets the segment number from index i.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <returns></returns>
        private int GetSegmentNumberI(int i)
        {
            // Clamps to the point range before the lookup, so _HelpArrayI must already be built,
            // which setting IndexGrids does.
            CheckI(ref i);

            return _HelpArrayI[i];
        }

        /// <summary>
        /// Gets the segment number from index j.
        /// </summary>
        /// <param name="j">The j.</param>
        /// <returns></returns>
        private int GetSegmentNumberJ(int j)
        {
            CheckJ(ref j);
            return _HelpArrayJ[j];
        }

        /// <summary>
        /// Logs and clamps to [0, DimI-1]; callers never get an exception for a bad index.
        /// </summary>
        private void CheckI(ref int i)
        {
            if (i >= DimI || i < 0)
            {
                Trace.TraceError("Texture3D: i({0}) is out of range: min/max_i(0/{1}).", i, DimI);
                if (i >= DimI) i = DimI - 1;
                if (i < 0) i = 0;
            }
        }

        private void CheckJ(ref int j)
        {
            if (j >= DimJ || j < 0)
            {
                Trace.TraceError("Texture3D: j({0}) is out of range: min/max_j(0/{1}).", j, DimJ);
                if (j >= DimJ) j = DimJ - 1;
                if (j < 0) j = 0;
            }
        }

        #endregion Methods 
    }
}
