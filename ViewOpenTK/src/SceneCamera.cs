using System;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using MathLib;
using ViewerBaseClasses;

namespace ViewOpenTK
{
	///<summary>
	///Used as default and in the first version of DrawingFrameControl, without a specialised camera for each view.
	///</summary>	
	public class SceneCamera
	{
		protected const float DEFAULT_SCENE_SIZE = 100f;
		public CameraPositionHelper Position { get; set; }
        public CameraView View { get; set; }

        public Point3 SceneCenter { get; set; }
		public double SceneDiameter { get; set; }

		/// <summary>
		///  AABB for navigating
		/// </summary>
		private BoundingBox _SceneBoundingBox;

		public BoundingBox SceneBoundingBox
		{
			get { return _SceneBoundingBox; }
			set {
				_SceneBoundingBox = value;
			}
		}



		/// <summary>
		/// Usually the view of the front or top drawing object. Used by Reset and fitting to selected object.
		/// </summary>
		public Vector3 ViewDirectionDefault
		{
			get {return _ViewDirectionDefault.Normalized;}
			// A null or zero-length vector falls back to the diagonal (1,1,1) rather than
			// producing a NaN direction.
			set {_ViewDirectionDefault = (value!= null && value.Magnitude>double.Epsilon) ? value.Normalized : new Vector3(1,1,1);}
		}

		private Vector3 _ViewDirectionDefault = new Vector3(0, -1, 1);

		/// <summary>
		/// Vorkonfigurierung der Laya für ein beliebiges Projekt.
		/// </summary>
		public SceneCamera()
		{
            View = new CameraView ()
            {
                ViewportWidth = 300,
                ViewportHeight = 300,
            };
			Position = new CameraPositionHelper()
			{
				LookAt = new Point3(0, 0, 0),
				Eye = new Point3(0, -100, 1000),
				Up = new Vector3(0, 0, 1),
			};
			ViewDirectionDefault = new Vector3(0, -1, 1);
			// Navigation needs a non-empty box, so a default extent of DEFAULT_SCENE_SIZE is set
			// until the real scene is known.
			SceneBoundingBox = new BoundingBox(DEFAULT_SCENE_SIZE); //begin with a scene size, navigation does not work with empty box
		}

        
		/// <summary>
		///  Reset the view at least once after setting up (or changing) the SceneCenter and SceneDiameter
		/// </summary>
		public void Reset ()
		{
			const double OVERVIEW_ADD = 0.5;
			//is directed diagonal to the SceneCenter into positive Y and Z
			Vector3 Size = SceneBoundingBox.Max-SceneBoundingBox.Min;
			// The largest extent sets the observer distance so the whole box fits whatever its
			// orientation; an empty box gives max 0, which puts Eye on LookAt.
			double max = Math.Max(Math.Abs(Size.X), Math.Max(Math.Abs(Size.Y),Math.Abs(Size.Z)));
			// Distance is 2 * 1.5 * max, so a box with a largest side of 100 puts the eye 300
			// units from the centre.
			double distObserver = 2* (max+OVERVIEW_ADD*max);	       
    		Position.LookAt = (SceneBoundingBox.Min + 0.5*Size).ToPoint();
			Position.Eye = Position.LookAt + distObserver * ViewDirectionDefault; 
			Position.Up  = new Vector3 (0, 0, 1 );
			// SetCameraView reads Position.LookAtEyeDistance, so Eye and LookAt must be set before
			// it runs.
			SetCameraView(ViewDirectionDefault);  //Kamera etwas neu auf die Szene ausrichten.
			
			// Saved after the eye is placed, so the stored distance matches the reset view.
			SaveCurrentLookAtEyeDistance ();
				
		    View.Zoom=1f;
		}


		///<summary>
	///Apply view and projection matrices. Have to be called in rendering once for each frame
	///</summary>	
	public void ApplyMatrices()
	{
			GL.Viewport(0, 0, View.ViewportWidth, View.ViewportHeight);
			// The identity load resets whichever matrix mode was active before; both matrices are
			// then replaced below.
			GL.LoadIdentity();						// Reset View
			GL.MatrixMode(MatrixMode.Projection);
			// The projection includes the scene scaling, so it must be loaded for unprojection to
			// give world coordinates.
			OpenTK.Matrix4 m = ConvertMatrix4(View.ProjectionMatrix);
			GL.LoadMatrix(ref m);
			
			GL.MatrixMode (MatrixMode.Modelview); //Default
			OpenTK.Matrix4 n = ConvertMatrix4(Position.ViewMatrix);
			GL.LoadMatrix(ref n);
	}

    /// <summary>
    ///  Skalierung der Scene ist im Projectionsteil der Matrix enthalten -> brauche das für die Unproject
    /// </summary>
    private static OpenTK.Matrix4 ConvertMatrix4(MathLib.Matrix4 m)
    {
        return new OpenTK.Matrix4(
			(float)m.M11, (float)m.M12, (float)m.M13, (float)m.M14,
            (float)m.M21, (float)m.M22, (float)m.M23, (float)m.M24,
            (float)m.M31, (float)m.M32, (float)m.M33, (float)m.M34,
            (float)m.M41, (float)m.M42, (float)m.M43, (float)m.M44
				);

    }

    /// <summary>
    /// Project Point3 to display pixels (0,0..Width,Height)
    /// </summary>
    public Point2 WorldToDisplay(Point3 p)
    {
			// Row-vector convention: the point multiplies the view matrix first, then the
			// projection.
			Matrix4 m = Position.ViewMatrix * View.ProjectionMatrix;
			double x = m.M11 * p.X + m.M21 * p.Y + m.M31 * p.Z + m.M41;
            double y = m.M12 * p.X + m.M22 * p.Y + m.M32 * p.Z + m.M42;
            double z = m.M13 * p.X + m.M23 * p.Y + m.M33 * p.Z + m.M43;
            double h = m.M14 * p.X + m.M24 * p.Y + m.M34 * p.Z + m.M44;
            // Perspective divide; a point on the eye plane gives h of 0 and an infinite result.
            x /= h;
            y /= h;
            // Maps normalised device coordinates -1..1 to 0..width; for example x = 0 with width
            // 300 gives 150. Y grows upwards from the bottom edge.
            double x0 = (1 + x) * View.ViewportWidth / 2.0;
            double y0 = (1 + y) * View.ViewportHeight / 2.0;
            return new Point2(x0, y0);
        }

	#region OnCameraMove
	
	/// <summary>
	///  Is used for example for placing tooltips in view coordinates.
	/// </summary>
	public double LookAtEyeDistanceSaved {get;set;}

		public event Action OnCameraMoved;

		private void RiseOnCameraMoved()
		{
			if (OnCameraMoved!=null)
				OnCameraMoved();
		}

		#endregion

		/// <summary>
		/// Wide usable method to point on the BBox from outside. Position the Eye away from LookAt looking in direction.
		/// </summary>
		/// <param name = "direction">  camUp will be calculated </param>
		public void SetCameraView (Vector3 direction, Vector3 camUp=null)
		{	
			if (camUp==null)
			{
				camUp = new Vector3 (0,0,1);
			}
			// If direction is parallel to camUp the cross product is zero and the up vector cannot
			// be normalised.
			Vector3 right = Vector3.Cross (camUp, direction);
			Vector3 newCamUp = Vector3.Cross(direction, right);
			// Keeps the current eye distance, so switching from top to iso view keeps the zoom
			// level.
			double distObserver = Position.LookAtEyeDistance;  //interessant wenn von Top nach Iso gewechselt wird
			Position.Eye = Position.LookAt + direction * distObserver;  // dazwischen liegt Richtung, Position
			//at may stay where it is
			Position.Up=newCamUp.Normalized;
			RiseOnCameraMoved();
		}

		public void SaveCurrentLookAtEyeDistance()
		{
			LookAtEyeDistanceSaved = Position.LookAtEyeDistance;
		}

		/// <summary>
		/// View and/or up may be normalized or not 
		/// </summary>
		public void SetViewAndUp (Vector3 view,Vector3 up)
		{
			// The eye keeps its distance from LookAt.
			Position.Eye = Position.LookAt + view.Normalized * Position.LookAtEyeDistance;
			Position.Up  = up.Normalized * Position.Up.Magnitude;  
			RiseOnCameraMoved();
		}

				
		/// <summary>
		/// Realizes move of camera to or away from object by providing relative position
		/// The value of relativePos gives the proportion of the distance between eye and lookAt (The proportion is used below for calculation of procentual movement and NOT for the calculation of the new eye position itself!)
		/// The proportion will be dependent from the current distance between eye and lookAt but not (!) depend from the distance from the z-plane through the lookAt point!!! 
		/// </summary>
		public void ZoomRelative  (float relativePos)
		{
			// The step is 1/50 of the eye distance, so each unit of relativePos moves 2 % of the
			// current distance; at a distance of 500, relativePos 1 moves 10 units.
			double tan5 = (Position.LookAtEyeDistance)/50.0;  // to 50 fold is proportional to the distance, the frustum is not changing if zoom is not changed, only the lad
			Vector3 dirView = -Position.ViewDirection.Normalized; //Observer to object
			Position.Eye = Position.Eye + dirView*relativePos*tan5; 
			RiseOnCameraMoved();
		}
		
		/// <summary>
		/// Realizes move of camera to or away from object by providing relative position
		/// The value of relativePos gives the proportion of the distance between eye and lookAt (The proportion is used below for calculation of procentual movement and NOT for the calculation of the new eye position itself!)
		/// The proportion will be dependent from the current distance between eye and lookAt but not (!) depend from the distance from the z-plane through the lookAt point!!! 
		/// </summary>
		public void ZoomAbsolute (double absolutePos)
		{
			// Values of 0 or less are shifted by one, so -1 maps to distance 0, which puts the eye
			// on LookAt.
			double zoomDist = (absolutePos<=0)? 1+absolutePos : absolutePos;  // -1 integer is closest position
			Vector3 dirView = -Position.ViewDirection.Normalized; //Observer to object
			Position.Eye = Position.LookAt + dirView*zoomDist;
			RiseOnCameraMoved();
		}
		
		
		/// <summary>
		/// Drehung um Winkel in Grad um Bildschirmkoordinaten-achse
		/// </summary>
		public void Rotate (float newXAngle, float newYAngle, float newZAngle)
		{
			// Rebuilds an orthonormal right/forward pair from Up and the view direction before the
			// angles are applied.
			Vector3 rightView = Vector3.Cross(Position.Up,-Position.ViewDirection).Normalized;
			Vector3 newCamDir = Vector3.Cross(rightView, Position.Up).Normalized;
			
			newXAngle = (float)MathConstant.DegreesToRadians(newXAngle);  //amounts of rotation
			newYAngle = (float)MathConstant.DegreesToRadians(newYAngle); 
			newZAngle = (float)MathConstant.DegreesToRadians(newZAngle);
			
			// Rotations are applied in the order Z (roll), X (pitch), Y (yaw); the yaw turns the
			// view direction that the pitch left.
			if (Math.Abs(newZAngle)>0)
			{
				Vector3 newCamUp = rightView*(float)Math.Sin(newZAngle) + Position.Up*(float)Math.Cos(newZAngle);
				Position.Up=newCamUp.Normalized;
			}
			if (Math.Abs(newXAngle)>0)
			{
				// newCamDir is unit length, so dl equals the eye distance; the rotation keeps that
				// distance.
				double dl = (Position.LookAtEyeDistance*newCamDir).Magnitude;//fixed distance
				Vector3 daz = (float)Math.Cos(newXAngle)*newCamDir +(float)Math.Sin(newXAngle)*Position.Up; //Angle between Zdir and newZDir
				Position.Eye = Position.LookAt + dl*daz;
				Vector3 d2az = Vector3.Cross(daz,rightView).Normalized;
				Position.Up=d2az;
				newCamDir = daz;
			}
			if (Math.Abs(newYAngle)>0)
			{
				double dl = (Position.LookAtEyeDistance*newCamDir).Magnitude;
				Vector3 daz = (float)Math.Cos(newYAngle)*newCamDir + (float)Math.Sin(newYAngle)*rightView; //Angle between Zdir and newZDir
				Position.Eye = Position.LookAt + dl*daz;
			}
			RiseOnCameraMoved();
		}
		
		/// <summary>
		/// Move the Point3 of the view plane HORIZONTAL and VERTICAL, used by mouse
		/// New eye and lookAt Position. Multiply the widget pos normalized by width and l 
		/// </summary>
		/// <param name="relativePosX">X proportion of position in view, going from -1 to 1.</param>
		/// <param name="relativePosY">Y proportion of position in view, going from -1 to 1.</param>
		public void Pane (float relativePosX, float relativePosY, int width, int height)
		{
			Vector3 right = Vector3.Cross(Position.Up,-Position.ViewDirection).Normalized * (double)relativePosX;
			Vector3 up    = Position.Up.Normalized * (double)relativePosY;
			// Uses the smaller viewport side, so one unit of movement equals the eye distance
			// divided by that side.
			double pixelWidth =	 (width <= height ? Position.LookAtEyeDistance/width : Position.LookAtEyeDistance/height);
			Vector3 movement  = right*pixelWidth + up*pixelWidth;
			// Eye and LookAt move together, so the view direction and distance stay unchanged.
			Position.Eye      = Position.Eye + movement;
			Position.LookAt   = Position.LookAt + movement;
			RiseOnCameraMoved();
		}
		
		public override string ToString ()
		{
			return string.Format ("(Eye {0}, At {1}, Up {2}, ViewDir {3}, ViewDirDef {4}, Dist {5}, Box {6})", Position.Eye, Position.LookAt, Position.Up, Position.ViewDirection, ViewDirectionDefault, Position.LookAtEyeDistance, SceneBoundingBox);
		}

	}
	
}
