/*
 * Holds a 3D ushort volume whose stored size can be smaller than the size asked for.
 * ComputeDimension shrinks the larger axes so the cell count drops to about 100000, and records
 * how many source cells map onto one stored cell per axis. SetData then folds source voxels into
 * stored cells by rounding index / scale. It multiplies each value by an integer factor, caps it
 * at ushort.MaxValue and keeps the largest value per cell. GetValue reads stored cells and gives 0
 * outside them.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace VolumeDataSimpleRenderer3D
{
    public class CubesImage
	{
		protected int _dimX;
		protected int _dimY;
		protected int _dimZ;
		protected float _scaleX;
		protected float _scaleY;
		protected float _scaleZ;

		public int DimX { get; protected set; }
		public int DimY { get; protected set; }
		public int DimZ { get; protected set; }

		public ushort[] _data;

		/// <summary>
		/// Each dimension is raised to at least 1 before the stored size is worked out.
		/// </summary>
		public CubesImage(int dimX, int dimY, int dimZ)
		{
			if (dimZ < 1)
				dimZ = 1;
			if (dimY < 1)
				dimY = 1;
			if (dimX < 1)
				dimX = 1;

			_dimX = dimX;
			_dimY = dimY;
			_dimZ = dimZ;

			ComputeDimension();

			// Sized by the stored dimensions, not the requested ones.
			_data = new ushort[DimX * DimY * DimZ];
		}

		public void SetData( ushort[] data, int scale )
		{
			// Returns with only a trace message, leaving the previous contents, when data is null
			// or shorter than the stored array.
			if (data == null || _data.Length > data.Length)
			{
				Trace.TraceInformation(String.Format("Inside CubeImage.SetData.Expected {0} x {1} x {2} = {3} Input {4} Scale={5}", DimX, DimY, DimZ, _data.Length, data == null ? 0 : data.Length, scale));
				return;
			}
			// Cleared first because each cell keeps the largest value written to it.
			Array.Clear(_data, 0, _data.Length);

			// Each task fills one stored z slice from the source slices that map to it, so no two
			// tasks write the same cell.
			Parallel.For(0, DimZ,
				(tz) =>
				{
					for (int z = 0; z < _dimZ; z++)
					{
						// Nearest stored slice for source slice z: with _scaleZ 2, z = 5 gives
						// floor(2.5 + 0.5) = 3, clamped to DimZ - 1. Each task scans every source
						// slice and keeps only those that land on its own tz.
						int rz = (int)Math.Min(Math.Floor((z / _scaleZ) + 0.5f), DimZ - 1);
						if (rz != tz)
							continue;
						for (int y = 0; y < _dimY; y++)
						{
							int ry = (int)Math.Min(Math.Floor((y / _scaleY) + 0.5f), DimY - 1);
							for (int x = 0; x < _dimX; x++)
							{
								int rx = (int)Math.Min(Math.Floor((x / _scaleX) + 0.5f), DimX - 1);
								int i = z * _dimY * _dimX + y * _dimX + x;
								if (i < data.Length)
								{
									// The product is capped, e.g. 40000 * 2 = 80000 becomes 65535.
									int v = data[i] * scale;
									if (v > ushort.MaxValue)
										v = ushort.MaxValue;
									int ri = rz * DimY * DimX + ry * DimX + rx;
									// Several source voxels fall into one stored cell and the
									// largest value is kept.
									if (_data[ri] < v)
										_data[ri] = (ushort)v;
								}
							}
						}
					}
				}
			);
		}

		public void ClearData()
		{
			Array.Clear(_data, 0, _data.Length);
		}

		public ushort GetValue( int x, int y, int z )
		{
			if (0 <= x  && x < DimX &&
				0 <= y && y < DimY &&
				0 <= z && z < DimZ)
				return _data[z * DimY * DimX + y * DimX + x];
			else
				return 0;
			}

		/// <summary>
		/// Picks the stored dimensions and the scale per axis from the requested ones, which must
		/// already be set.
		/// </summary>
		protected void ComputeDimension()
		{
			int dim = _dimX * _dimY * _dimZ;
			// Volumes under 100000 cells are stored as they are, with scale 1.
			if (dim < 100000)
			{
				DimX = _dimX;
				_scaleX = 1.0f;

				DimY = _dimY;
				_scaleY = 1.0f;

				DimZ = _dimZ;
				_scaleZ = 1.0f;
			}
			else
			{
				// Axes of 46 or less keep their size. When one axis is larger it is divided by the
				// full ratio, two larger axes by its square root, and otherwise all three by its
				// cube root. For example 20×20×1000 = 400000 gives ratio 4, DimZ 250 and _scaleZ
				// 4.
				double scale = (double)dim / 100000;
				if (_dimX <= 46 && _dimY <= 46 && _dimZ > 46)
				{
					DimX = _dimX;
					_scaleX = 1.0f;

					DimY = _dimY;
					_scaleY = 1.0f;

					DimZ = (int)Math.Floor(_dimZ / scale);
					_scaleZ = (float)_dimZ / (float)DimZ;
				}
				else if (_dimX <= 46 && _dimZ <= 46 && _dimY > 46)
				{
					DimX = _dimX;
					_scaleX = 1.0f;

					DimZ = _dimZ;
					_scaleZ = 1.0f;

					DimY = (int)Math.Floor(_dimY / scale);
					_scaleY = (float)_dimY / (float)DimY;
				}
				else if (_dimY <= 46 && _dimZ <= 46 && _dimX > 46)
				{
					DimY = _dimY;
					_scaleY = 1.0f;

					DimZ = _dimZ;
					_scaleZ = 1.0f;

					DimX = (int)Math.Floor(_dimX / scale);
					_scaleX = (float)_dimX / (float)DimX;
				}
				else if (_dimX <= 46 && _dimY > 46 && _dimZ > 46)
				{
					DimX = _dimX;
					_scaleX = 1.0f;

					scale = Math.Sqrt(scale);

					DimY = (int)Math.Floor(_dimY / scale);
					_scaleY = (float)_dimY / (float)DimY;

					DimZ = (int)Math.Floor(_dimZ / scale);
					_scaleZ = (float)_dimZ / (float)DimZ;
				}
				else if (_dimY <= 46 && _dimX > 46 && _dimZ > 46)
				{
					DimY = _dimY;
					_scaleY = 1.0f;

					scale = Math.Sqrt(scale);

					DimX = (int)Math.Floor(_dimX / scale);
					_scaleX = (float)_dimX / (float)DimX;

					DimZ = (int)Math.Floor(_dimZ / scale);
					_scaleZ = (float)_dimZ / (float)DimZ;
				}
				else if (_dimZ <= 46 && _dimX > 46 && _dimY > 46)
				{
					DimZ = _dimZ;
					_scaleZ = 1.0f;

					scale = Math.Sqrt(scale);

					DimX = (int)Math.Floor(_dimX / scale);
					_scaleX = (float)_dimX / (float)DimX;

					DimY = (int)Math.Floor(_dimY / scale);
					_scaleY = (float)_dimY / (float)DimY;
				}
				else
				{
					// For example 200×200×200 gives ratio 80 and cube root ≈ 4.31, so each axis
					// becomes 46 with scale 200 / 46 ≈ 4.35.
					scale = Math.Pow(scale, 1.0 / 3.0);

					DimX = (int)Math.Floor(_dimX / scale);
					_scaleX = (float)_dimX / (float)DimX;

					DimY = (int)Math.Floor(_dimY / scale);
					_scaleY = (float)_dimY / (float)DimY;

					DimZ = (int)Math.Floor(_dimZ / scale);
					_scaleZ = (float)_dimZ / (float)DimZ;
				}
			}
		}
	}
}
