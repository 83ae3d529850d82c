/*
 * Converts a 16-bit volume into a 4-byte-per-voxel array: the constructor sizes Pixels for
 * DimX*DimY*DimZ voxels, SetData fills it slice by slice in parallel, and ClearData zeroes it.
 * Voxel (x,y,z) sits at index z*DimX*DimY + y*DimX + x, and its bytes start at four times that
 * index.
 */
using System;
using System.Diagnostics;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
    public class ColorImage
    {
        public Int32 DimX { get; protected set; }

        public Int32 DimY { get; protected set; }

        public Int32 DimZ { get; protected set; }

        public byte[] Pixels { get; protected set; }

        public ColorImage (int dimX, int dimY, int dimZ)
        {
            // Dimensions below 1 become 1, so a 2D or 1D image is stored as a single-slice volume.
            if (dimZ < 1)
                dimZ = 1;
            if (dimY < 1)
                dimY = 1;
            if (dimX < 1)
                dimX = 1;

            DimX = dimX;
            DimY = dimY;
            DimZ = dimZ;
            Pixels = new byte[dimX * dimY * dimZ * 4];
        }

        public void SetData (UInt16[] data, int scale)
        {
            Trace.TraceInformation(string.Format("Inside ColorImage.SetData. Settings {0} x {1} x {2} = {3} Input {4} ", DimX, DimY, DimZ, Pixels.Length / 4, data != null ? data.Length : 0));

            // Needs at least one input value per voxel; extra values are ignored, and a null or
            // short array leaves Pixels unchanged.
            if ((data == null) || (Pixels.Length / 4 > data.Length)) {
                Trace.TraceInformation("Inside ColorImage.SetData. Mismatch in Settings. Returning");
                return;
            }

            // Each z slice writes a disjoint range of Pixels, so the slices can run concurrently.
            System.Threading.Tasks.Parallel.For (0, DimZ, z =>
            {
                for (int y = 0; y < DimY; ++y) {
                    for (int x = 0; x < DimX; ++x) {
                        int ind = z * DimX * DimY + y * DimX + x;
                        int val = data[ind] * scale;
                        // With the clamp to 65535 and a non-negative scale only the low 16 bits
                        // can be set, e.g. 300 * 2 = 600 = 0x0258.
                        if (val > UInt16.MaxValue) {
                            val = UInt16.MaxValue;
                        }

                        byte v1 = (byte)(val >> 24);
                        byte v2 = (byte)(val >> 16);
                        byte v3 = (byte)(val >> 8);
                        byte v4 = (byte)val;

                        // Byte order is [0, high, low, 0]: 600 gives 0, 2, 88, 0.
                        Pixels[4 * ind] = v2;
                        Pixels[4 * ind + 1] = v3;
                        Pixels[4 * ind + 2] = v4;
                        Pixels[4 * ind + 3] = v1;
                    }
                }
            });
        }

        public void ClearData ()
        {
            Array.Clear (Pixels, 0, Pixels.Length);
        }
    }
}
