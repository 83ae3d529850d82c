/*
 * Derives sizes, origins and sample counts in millimetres and points for the Shot and Map views
 * from a shared ParameterSet. Each property reads the ParameterSet again on every call, so results
 * track parameter changes without any caching. Shot values come straight from sector zoom and pan,
 * while Map values widen the shot window by the number of map steps covered, which depends on the
 * compound mode and the cursor position. The _GL properties replace a zero size with 0.1 or cap
 * point counts, and the _str properties format with one decimal in invariant culture.
 */
using System;
using System.Globalization;

namespace MiraNeoParameters
{
	public class DataGeometryCalculator
	{
		protected ParameterSet _config;

		public DataGeometryCalculator(ParameterSet config)
		{
			_config = config;
		}

		public int DataHeight_pt { get { return 416; } }
		public int DataWidth_pt { get { return 928; } }
		/// <summary>
		/// Points per millimetre along depth; for example, a 208 mm window height gives 416 / 208 =
		/// 2. The division is done in float, so a zero height gives infinity, not an exception.
		/// </summary>
		public float mm2pt { get { return DataHeight_pt / _config.SectorZoom.WindowHeight_mm; } }

		// Data size and origin, for Shot : these parameters are used for the Shot view

		public float ShotSizeX_mm { get { return _config.SectorZoom.WindowWidth_mm; } }
		public string ShotSizeX_mm_str { get { return _config.SectorZoom.WindowWidth_mm_str; } }
		public float ShotOriginXLeft_mm { get { return _config.SectorPan.WindowLeft_mm; } }
		public float ShotOriginXRight_mm { get { return _config.SectorPan.WindowLeft_mm + _config.SectorZoom.WindowWidth_mm; } }

		/// <summary>
		/// The 100 mm slice depth applies only in matrix mode with a non-zero slice step; otherwise
		/// the B-scan has no Y extent.
		/// </summary>
		public int BscanSizeY_mm { get { return (_config.ArrayMode.Mode != ArrayModeEnum.MATRIX || _config.MatrixStep.Step == MatrixSliceStepEnum.ZERO) ? 0 : 100; } }
		/// <summary>
		/// Swaps a zero size for 0.1 so the extent passed on is never zero.
		/// </summary>
		public float BscanSizeY_mm_GL { get { float sy = BscanSizeY_mm; return (sy == 0) ? 0.1f : sy; } }
		public string BscanSizeY_mm_str { get { return BscanSizeY_mm.ToString("F1", CultureInfo.InvariantCulture); } }
		/// <summary>
		/// Integer division centres the extent on zero: a size of 100 gives -50, and a size of 0
		/// gives 0.
		/// </summary>
		public float BscanOriginY_mm { get { return -BscanSizeY_mm / 2; } }

		public int CrackSizeY_mm { get { return 100; } }
		public float CrackSizeY_mm_GL { get { return CrackSizeY_mm; } }
		public string CrackSizeY_mm_str { get { return CrackSizeY_mm.ToString("F1", CultureInfo.InvariantCulture); } }
		public float CrackOriginY_mm { get { return -CrackSizeY_mm / 2; } }

		public float ShotSizeZ_mm { get { return _config.SectorZoom.WindowHeight_mm; } }
		public string ShotSizeZ_mm_str { get { return _config.SectorZoom.WindowHeight_mm_str; } }
		public int ShotDimX_pt { get { return DataWidth_pt; } }
		/// <summary>
		/// Outside matrix mode there is a single slice; in matrix mode there is one point per
		/// slice.
		/// </summary>
		public int BscanDimY_pt { get { return (_config.ArrayMode.Mode != ArrayModeEnum.MATRIX) ? 1 : _config.MatrixStep.SliceCount; } }
		public int CrackDimY_pt { get { return _config.MatrixStep.SliceCount; } }
		public int ShotDimZ_pt { get { return DataHeight_pt; } }
		public float ShotProjectionRatio { get { return ShotSizeX_mm / ShotSizeZ_mm; } }

		// Data size and origin, for Map : these parameters are used for the Map view

		public int MapCountX
		{
			// Counts the X steps covered. WIDE uses the span ComputeAreaX returns for the cursor's
			// Y position, ALL uses Right - Left, and any other mode leaves 0, so the map is one
			// shot wide.
			get
			{
				int n = 0;

				if( _config.MapCompound.Compound == MapCompoundEnum.WIDE )
				{
					int xs, xe;
					_config.MapShots.ComputeAreaX(_config.MapCursorPosition.PositionY, out xs, out xe);
					n = xe - xs;
				}

				if( _config.MapCompound.Compound == MapCompoundEnum.ALL )
				{
					int xs = _config.MapShots.Left;
					n = _config.MapShots.Right - xs;
				}

				return n;
			}
		}

		/// <summary>
		/// Mirrors MapCountX on the Y axis. DEEP uses ComputeAreaY at the cursor's X position, ALL
		/// uses Bottom - Top, and other modes give 0.
		/// </summary>
		public int MapCountY
		{
			get
			{
				int n = 0;

				if( _config.MapCompound.Compound == MapCompoundEnum.DEEP )
				{
					int ys, ye;
					_config.MapShots.ComputeAreaY(_config.MapCursorPosition.PositionX, out ys, out ye);
					n = ye - ys;
				}

				if( _config.MapCompound.Compound == MapCompoundEnum.ALL)
				{
					int ys = _config.MapShots.Top;
					n = _config.MapShots.Bottom - ys;
				}

				return n;
			}
		}

		/// <summary>
		/// Example: a 50 mm window with 4 steps of 10 mm gives 90 mm.
		/// </summary>
		public float MapSizeX_mm { get { return _config.SectorZoom.WindowWidth_mm + MapCountX * _config.MapStepX.Step; } }
		public string MapSizeX_mm_str { get { return MapSizeX_mm.ToString("F1", CultureInfo.InvariantCulture); } }

		public float MapOriginXLeft_mm
		{
			get
			{
				// SINGLE and DEEP show only the cursor column, so the left edge follows the cursor.
				if( _config.MapCompound.Compound == MapCompoundEnum.SINGLE || _config.MapCompound.Compound == MapCompoundEnum.DEEP )
				{
					return MapCursorPositionX_mm + _config.SectorPan.WindowLeft_mm;
				}

				int n = 0;

				if( _config.MapCompound.Compound == MapCompoundEnum.WIDE )
				{
					int xe;
					_config.MapShots.ComputeAreaX(_config.MapCursorPosition.PositionY, out n, out xe);
				}

				if( _config.MapCompound.Compound == MapCompoundEnum.ALL )
				{
					n = _config.MapShots.Left;
				}

				// Positions are 1-based, as in MapCursorPositionX_mm. For example, origin 0, n =
				// 3, step 10 and pan left 5 give 0 + 2*10 + 5 = 25. If n stays 0, the edge lands
				// one step before the origin.
				return _config.MapOriginX.Origin + (n - 1) * _config.MapStepX.Step + _config.SectorPan.WindowLeft_mm;
			}
		}

		public float MapOriginXRight_mm { get { return MapOriginXLeft_mm + MapSizeX_mm; } }

		public float MapSizeY_mm
		{
			get
			{
				// In matrix mode with a non-zero slice step, the 100 mm slice depth is added to
				// the distance covered by the Y steps.
				return (_config.ArrayMode.Mode != ArrayModeEnum.MATRIX || _config.MatrixStep.Step == MatrixSliceStepEnum.ZERO) ? MapCountY * _config.MapStepY.Step :
					(100 + MapCountY * _config.MapStepY.Step);
			}
		}
		public float MapSizeY_mm_GL { get { float sy = MapSizeY_mm; return (sy == 0) ? 0.1f : sy; } }
		public string MapSizeY_mm_str { get { return MapSizeY_mm.ToString("F1", CultureInfo.InvariantCulture); } }
		/// <summary>
		/// Puts the back edge at -50 so the 100 mm slice depth is centred on zero, matching
		/// BscanOriginY_mm.
		/// </summary>
		public float MapOriginYBack_mm { get { return (_config.ArrayMode.Mode != ArrayModeEnum.MATRIX || _config.MatrixStep.Step == MatrixSliceStepEnum.ZERO) ? 0 : -50; } }
		public float MapOriginYFront_mm { get { return MapOriginYBack_mm + MapSizeY_mm; } }

		public float MapSizeZ_mm { get { return _config.SectorZoom.WindowHeight_mm; } }
		public string MapSizeZ_mm_str { get { return _config.SectorZoom.WindowHeight_mm_str; } }
		public float MapStepX_pt { get { return _config.MapStepX.Step * mm2pt; } }
		public float MapStepY_pt
		{
			get
			{
				// Points per Y step, rounded to a whole number; for example, a 10 mm map step over
				// a 2.5 mm slice step gives 4. Outside matrix slicing each step is one point.
				return (_config.ArrayMode.Mode != ArrayModeEnum.MATRIX || _config.MatrixStep.Step == MatrixSliceStepEnum.ZERO) ? 1 :
					(int)Math.Round(_config.MapStepY.Step / _config.MatrixStep.Step_mm);
			}
		}
		/// <summary>
		/// Fractional step points are floored after multiplying; for example, 3 steps at 2.5 pt add
		/// 7, giving 935.
		/// </summary>
		public int MapDimX_pt { get { return DataWidth_pt + (int)Math.Floor(MapCountX * MapStepX_pt); } }
		/// <summary>
		/// Caps the X sample count at 2048.
		/// </summary>
		public int MapDimX_pt_GL { get { return Math.Min(MapDimX_pt, 2048); } }
		public int MapDimY_pt
		{
			get
			{
				// Matrix mode starts from the slice count and other modes from a single row; then
				// each Y step adds its points.
				return (_config.ArrayMode.Mode == ArrayModeEnum.MATRIX) ? _config.MatrixStep.SliceCount + (int)Math.Floor(MapCountY * MapStepY_pt) :
					1 + (int)Math.Floor(MapCountY * MapStepY_pt);
			}
		}
		public int MapDimZ_pt { get { return DataHeight_pt; } }
		public int MapDimZ_pt_GL { get { return MapDimZ_pt; } }
		public float MapProjectionRatio { get { return MapSizeX_mm / MapSizeZ_mm; } }

		/// <summary>
		/// Position 1 sits at the origin, and each further position adds one step; for example,
		/// origin 20, position 4 and step 5 give 35.
		/// </summary>
		public int MapCursorPositionX_mm { get { return _config.MapOriginX.Origin + (_config.MapCursorPosition.PositionX - 1) * _config.MapStepX.Step; } }
		public int MapCursorPositionY_mm { get { return _config.MapOriginY.Origin + (_config.MapCursorPosition.PositionY - 1) * _config.MapStepY.Step; } }
		public float MapCenterPosition_mm { get { return MapCursorPositionX_mm; } }
	}
}
