/*
 * Draws six rectangles, a begin and an end plane on each axis, at the world positions read from a
 * GatesDescription, each spanning the bounding box on the other two axes. The positions are read
 * only when shapes are updated, so after gate values change the caller runs RefreshX, RefreshY or
 * RefreshZ. The style setters push colors and border width to all six rectangles. Render sorts the
 * rectangles by the distance of their centers from SceneCamera and draws the farthest first.
 */
using OpenTK;
using OpenTK.Graphics;
using System;
using System.Collections.Generic;

namespace VolumeDataSimpleRenderer3D
{
	/// \ingroup Algorithms
	/// <summary>
	/// This class is in charge of rendering the gates whe maniupulating the gate boundaries 
	/// </summary>
	public class GatesShape
	{
		BoundingBox _boundingBox;

		public Camera SceneCamera { get; set; }

		protected GatesDescription _gatePosition;
		protected Color4 _fillColor;
		protected Color4 _borderColor;
		protected float _borderWidth;

		/// <summary>
		/// Write-only; each setter also restyles the rectangles that already exist.
		/// </summary>
		public Color4 FillColor { set { _fillColor = value; foreach (var gate in _gates) gate.FillColor = _fillColor; } }
		public Color4 BorderColor { set { _borderColor = value; foreach (var gate in _gates) gate.BorderColor = _borderColor; } }
		public float BorderWidth { set { _borderWidth = value; foreach (var gate in _gates) gate.BorderWidth = _borderWidth; } }

		private readonly List<RectangleShape> _gates = new List<RectangleShape>();
		private RectangleShape _gateStartX;
		private RectangleShape _gateEndX;
		private RectangleShape _gateStartY;
		private RectangleShape _gateEndY;
		private RectangleShape _gateStartZ;
		private RectangleShape _gateEndZ;

		public GatesShape(BoundingBox bb, GatesDescription gatePosition)
		{
			// Keeps its own copy of the box corners; the gate positions still come live from the
			// shared GatesDescription when shapes are updated.
			_boundingBox = new BoundingBox(bb.Min, bb.Max);
			_gatePosition = gatePosition;

			// A default camera until the caller sets SceneCamera; the draw order comes from its
			// position.
			SceneCamera = new Camera();
			// Nearly transparent white fill, so gates overlapping the volume stay see-through.
			_fillColor = new Color4(255, 255, 255, 10);
			_borderColor = Color4.LightGoldenrodYellow;
			_borderWidth = 1.5f;

			// The shapes must exist before the updates, because the updates write corners into
			// them.
			CreateGateShapes();
			UpdateGateShapeX();
			UpdateGateShapeY();
			UpdateGateShapeZ();
		}

		public void RefreshX()
		{
			UpdateGateShapeX();
		}

		public void RefreshY()
		{
			UpdateGateShapeY();
		}

		public void RefreshZ()
		{
			UpdateGateShapeZ();
		}

		public void Render()
		{
			RenderGateShapes();
		}

		public void Dispose()
		{
		}

		protected void UpdateGateShapeX()
		{
			var min = _boundingBox.Min;
			var max = _boundingBox.Max;

			// Corners go around the quad in order: (minY, minZ), (minY, maxZ), (maxY, maxZ),
			// (maxY, minZ), all on the gate's X plane.
			_gateStartX.Point1 = new Vector3(_gatePosition.GatePositionXBeginWorld, min.Y, min.Z);
			_gateStartX.Point2 = new Vector3(_gatePosition.GatePositionXBeginWorld, min.Y, max.Z);
			_gateStartX.Point3 = new Vector3(_gatePosition.GatePositionXBeginWorld, max.Y, max.Z);
			_gateStartX.Point4 = new Vector3(_gatePosition.GatePositionXBeginWorld, max.Y, min.Z);

			_gateEndX.Point1 = new Vector3(_gatePosition.GatePositionXEndWorld, min.Y, min.Z);
			_gateEndX.Point2 = new Vector3(_gatePosition.GatePositionXEndWorld, min.Y, max.Z);
			_gateEndX.Point3 = new Vector3(_gatePosition.GatePositionXEndWorld, max.Y, max.Z);
			_gateEndX.Point4 = new Vector3(_gatePosition.GatePositionXEndWorld, max.Y, min.Z);
		}

		protected void UpdateGateShapeY()
		{
			var min = _boundingBox.Min;
			var max = _boundingBox.Max;

			_gateStartY.Point1 = new Vector3(min.X, _gatePosition.GatePositionYBeginWorld, min.Z);
			_gateStartY.Point2 = new Vector3(min.X, _gatePosition.GatePositionYBeginWorld, max.Z);
			_gateStartY.Point3 = new Vector3(max.X, _gatePosition.GatePositionYBeginWorld, max.Z);
			_gateStartY.Point4 = new Vector3(max.X, _gatePosition.GatePositionYBeginWorld, min.Z);

			_gateEndY.Point1 = new Vector3(min.X, _gatePosition.GatePositionYEndWorld, min.Z);
			_gateEndY.Point2 = new Vector3(min.X, _gatePosition.GatePositionYEndWorld, max.Z);
			_gateEndY.Point3 = new Vector3(max.X, _gatePosition.GatePositionYEndWorld, max.Z);
			_gateEndY.Point4 = new Vector3(max.X, _gatePosition.GatePositionYEndWorld, min.Z);
		}

		protected void UpdateGateShapeZ()
		{
			var min = _boundingBox.Min;
			var max = _boundingBox.Max;

			_gateStartZ.Point1 = new Vector3(min.X, min.Y, _gatePosition.GatePositionZBeginWorld);
			_gateStartZ.Point2 = new Vector3(min.X, max.Y, _gatePosition.GatePositionZBeginWorld);
			_gateStartZ.Point3 = new Vector3(max.X, max.Y, _gatePosition.GatePositionZBeginWorld);
			_gateStartZ.Point4 = new Vector3(max.X, min.Y, _gatePosition.GatePositionZBeginWorld);

			_gateEndZ.Point1 = new Vector3(min.X, min.Y, _gatePosition.GatePositionZEndWorld);
			_gateEndZ.Point2 = new Vector3(min.X, max.Y, _gatePosition.GatePositionZEndWorld);
			_gateEndZ.Point3 = new Vector3(max.X, max.Y, _gatePosition.GatePositionZEndWorld);
			_gateEndZ.Point4 = new Vector3(max.X, min.Y, _gatePosition.GatePositionZEndWorld);
		}

		protected void CreateGateShapes()
		{
			_gateStartX = new RectangleShape()
			{
				FillColor = _fillColor,
				BorderColor = _borderColor,
				BorderWidth = _borderWidth
			};
			_gateEndX = new RectangleShape()
			{
				FillColor = _fillColor,
				BorderColor = _borderColor,
				BorderWidth = _borderWidth
			};
			_gateStartY = new RectangleShape()
			{
				FillColor = _fillColor,
				BorderColor = _borderColor,
				BorderWidth = _borderWidth
			};
			_gateEndY = new RectangleShape()
			{
				FillColor = _fillColor,
				BorderColor = _borderColor,
				BorderWidth = _borderWidth
			};
			_gateStartZ = new RectangleShape()
			{
				FillColor = _fillColor,
				BorderColor = _borderColor,
				BorderWidth = _borderWidth
			};
			_gateEndZ = new RectangleShape()
			{
				FillColor = _fillColor,
				BorderColor = _borderColor,
				BorderWidth = _borderWidth
			};

			// Cleared so that a repeated call does not leave old rectangles in the list next to
			// the new ones.
			_gates.Clear();
			_gates.Add(_gateStartX);
			_gates.Add(_gateEndX);
			_gates.Add(_gateStartY);
			_gates.Add(_gateEndY);
			_gates.Add(_gateStartZ);
			_gates.Add(_gateEndZ);
		}

		/// <summary>
		/// Sorts _gates in place on every render; the style setters do not depend on the list
		/// order.
		/// </summary>
		protected void RenderGateShapes()
		{
			// Sort them from farthest to closest so that translucency works properly
			_gates.Sort(
				(x, y) =>
				{
					var v1 = x.Center - SceneCamera.Position;
					var v2 = y.Center - SceneCamera.Position;
					// Returns -1 when x is farther from the camera, which puts farther rectangles
					// first.
					if (v2.Length < v1.Length)
						return -1;
					else if (v2.Length > v1.Length)
						return 1;
					return 0;
				}
			);
			foreach (var gate in _gates)
				gate.Render();
		}
	}
}
