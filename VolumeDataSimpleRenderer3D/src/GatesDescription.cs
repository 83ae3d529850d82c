/*
 * Keeps six gate planes, a begin and an end on each axis, stored as offsets from the bounding
 * box's minimum corner. The Volume properties read and write these offsets, and the World
 * properties add or subtract the box minimum. When an axis's UseGate flag is off, its getters
 * report the full extent from 0 to the box size but leave the stored offsets alone, so turning the
 * flag back on brings them back. BoundStart and BoundEnd pack the current offsets as vectors.
 */
using OpenTK;

namespace VolumeDataSimpleRenderer3D
{
	/// \ingroup Algorithms
	/// <summary>
	/// This class encapsulates the boundaries for the gates (along each axis). It helps
	/// the rendering of the current boundaries when recovering data from the data base
	/// </summary>
	public class GatesDescription
	{
		BoundingBox _boundingBox;

		public bool UseGateX { get; set; } = true;
		public bool UseGateY { get; set; } = true;
		public bool UseGateZ { get; set; } = true;

		protected float _gatePositionXBegin;
		protected float _gatePositionXEnd;
		protected float _gatePositionYBegin;
		protected float _gatePositionYEnd;
		protected float _gatePositionZBegin;
		protected float _gatePositionZEnd;

		/// <summary>
		/// The getter gives 0 while the gate is off; the setter stores the value either way.
		/// </summary>
		public float GatePositionXBeginVolume { get { if (!UseGateX) return 0; return _gatePositionXBegin; } set { _gatePositionXBegin = value; } }
		public float GatePositionXEndVolume { get { if (!UseGateX) return _boundingBox.Size.X; return _gatePositionXEnd; } set { _gatePositionXEnd = value; } }
		public float GatePositionYBeginVolume { get { if (!UseGateY) return 0; return _gatePositionYBegin; } set { _gatePositionYBegin = value; } }
		public float GatePositionYEndVolume { get { if (!UseGateY) return _boundingBox.Size.Y; return _gatePositionYEnd; } set { _gatePositionYEnd = value; } }
		public float GatePositionZBeginVolume { get { if (!UseGateZ) return 0; return _gatePositionZBegin; } set { _gatePositionZBegin = value; } }
		public float GatePositionZEndVolume { get { if (!UseGateZ) return _boundingBox.Size.Z; return _gatePositionZEnd; } set { _gatePositionZEnd = value; } }

		/// <summary>
		/// World setters store offsets, e.g. with Min.X 10, setting 15 stores 5; the getter adds
		/// Min.X back.
		/// </summary>
		public float GatePositionXBeginWorld { get { return _boundingBox.Min.X + GatePositionXBeginVolume; } set { _gatePositionXBegin = value - _boundingBox.Min.X; } }
		public float GatePositionXEndWorld { get { return _boundingBox.Min.X + GatePositionXEndVolume; } set { _gatePositionXEnd = value - _boundingBox.Min.X; } }
		public float GatePositionYBeginWorld { get { return _boundingBox.Min.Y + GatePositionYBeginVolume; } set { _gatePositionYBegin = value - _boundingBox.Min.Y; } }
		public float GatePositionYEndWorld { get { return _boundingBox.Min.Y + GatePositionYEndVolume; } set { _gatePositionYEnd = value - _boundingBox.Min.Y; } }
		public float GatePositionZBeginWorld { get { return _boundingBox.Min.Z + GatePositionZBeginVolume; } set { _gatePositionZBegin = value - _boundingBox.Min.Z; } }
		public float GatePositionZEndWorld { get { return _boundingBox.Min.Z + GatePositionZEndVolume; } set { _gatePositionZEnd = value - _boundingBox.Min.Z; } }

		public Vector3 BoundStart
		{
			get
			{
				return new Vector3(GatePositionXBeginVolume, GatePositionYBeginVolume, GatePositionZBeginVolume);
			}
		}

		public Vector3 BoundEnd
		{
			get
			{
				return new Vector3(GatePositionXEndVolume, GatePositionYEndVolume, GatePositionZEndVolume);
			}
		}

		/// <summary>
		/// Gates start open over the whole box: begins at 0 and ends at the box size.
		/// </summary>
		public GatesDescription(BoundingBox bb)
		{
			_boundingBox = bb;

			_gatePositionXBegin = 0;
			_gatePositionYBegin = 0;
			_gatePositionZBegin = 0;

			_gatePositionXEnd = bb.Size.X;
			_gatePositionYEnd = bb.Size.Y;
			_gatePositionZEnd = bb.Size.Z;
		}
	}
}
