#region Using Statements

using System;
using MathLib;

#endregion //using statements

namespace ViewerBaseClasses
{
    ///<summary>
    ///Description of a Camera.
    ///</summary>
    public class CameraDescription
    {
        /// <summary>
        /// Only this is needed for the moment
        /// </summary>
        public CameraPosition CameraPosition { get; set; }
    }


    /// <summary>
    /// Euclidean definition of a camera. 
    /// </summary>
    public class CameraPosition
    {
        public Point3 Eye { get; set; }
        public Point3 LookAt { get; set; }
        public Vector3 Up { get; set; }
    }


    public class CameraPositionHelper
    {
        /// <summary>
        /// If true, need to recompute the view matrix
        /// </summary>
        private bool _NeedToRecomputeViewMatrix = true;

        /// <summary>
        /// View Matrix which is recomputed if needed and returned by property
        /// </summary>
        private Matrix4 _ViewMatrix;

        ///<summary>
        /// Description of the camera position.
        ///</summary>
        private CameraPosition _CameraPosition = new CameraPosition();

        /// <summary>
        /// Eye
        /// </summary>
        public Point3 Eye
        {
            get { return _CameraPosition.Eye; }

            set
            {
                _CameraPosition.Eye = value;
                _NeedToRecomputeViewMatrix = true;
            }
        }

        /// <summary>
        /// The other end
        /// </summary>
        public Point3 LookAt
        {
            get { return _CameraPosition.LookAt; }

            set
            {
                _CameraPosition.LookAt = value;
                _NeedToRecomputeViewMatrix = true;
            }
        }

        /// <summary>
        /// Need this to compute an initial view matrix
        /// </summary>
        public Vector3 Up
        {
            get { return _CameraPosition.Up; }

            set
            {
                _CameraPosition.Up = value;
                _NeedToRecomputeViewMatrix = true;
            }
        }

        /// <summary>
        /// World to Camera coordinates.
        /// </summary>
        public Matrix4 ViewMatrix
        {
            get
            {
                // The view matrix is rebuilt lazily on first read after Eye, LookAt or Up changes.
                // Check IsDefined first, because the three values start unset.
                if (_NeedToRecomputeViewMatrix)
                {
                    CreateViewMatrix();
                }

                return _ViewMatrix;
            }
        }

        /// <summary>
        /// Creat the view matrix for the Camera Class
        /// </summary>
        private void CreateViewMatrix()
        {
            // Built from the current Eye, LookAt and Up; the flag is cleared only after the build.
            _ViewMatrix = Matrix4.LookAt(Eye, LookAt, Up);
            _NeedToRecomputeViewMatrix = false;
        }

        /// <summary>
        /// Returns the distance from the LookAt to the Eye point. 
        /// </summary>
        public double LookAtEyeDistance
        {
            get { return Point3.Distance(LookAt, Eye); }
        }

        /// <summary>
        /// Returns the normalized vector from the Eye to the LookAt.
        /// </summary>
        public Vector3 ViewDirection { get { return (LookAt.ToVector() - Eye.ToVector()).Normalized; } }


        /// <summary>
        /// Returns whether the position has been defined.
        /// Position is the Eye, LookAt and Up as a whole.
        /// </summary>
        public bool IsDefined()
        {
            // All three values must be set before ViewMatrix, GetPosition or ViewDirection are
            // used.
            return Eye != null && LookAt != null && Up != null;
        }


        /// <summary>
        /// Return the object holding the position
        /// </summary>
        public CameraPosition GetPosition()
        {
            // Returns new Point3 and Vector3 objects, so later edits to the result do not reach
            // this helper's fields. Every one of the three values must be non-null here.
            return new CameraPosition()
            {
                Eye = new Point3(Eye),

                LookAt = new Point3(LookAt),

                Up = new Vector3(Up)
            };
        }


        /// <summary>
        /// Set the position.
        /// </summary>
        /// <param name="cp"></param>
        public void SetPosition(CameraPosition cp)
        {
            // Goes through the property setters, so the view matrix is marked for rebuild. The
            // given CameraPosition is read and not kept, but the Point3 and Vector3 references it
            // holds are stored as they are.
            Eye = cp.Eye;
            LookAt = cp.LookAt;
            Up = cp.Up;
        }
    }


    public class CameraView
    {
        #region private fields

        /// <summary>
        /// If true, need to recompute projection
        /// </summary>
        private bool _NeedToRecomputeProjectionMatrix = true;

        /// <summary>
        /// Distance of the near clipping plane
        /// </summary>
        private float _ZNear = 5;

        /// <summary>
        /// Distance of the far clipping plane
        /// </summary>
        private float _ZFar = 500000;

        /// <summary>
        /// Zoom level within __ZNear and __Zfar
        /// distances determines the lens in a very 
        /// real way
        /// </summary>
        private float _Zoom = 1f;

        /// <summary>
        /// Viewport width in pixel
        /// </summary>
        private int _ViewportWidth;

        /// <summary>
        /// Viewport height in pixel
        /// </summary>
        private int _ViewportHeight;

        /// <summary>
        /// Projection matrix which is recomputed if needed and returned by property
        /// </summary>
        private Matrix4 _ProjectionMatrix;

        #endregion


        #region public properties

        /// <summary>
        /// Distance of the near clipping plane. 
        /// </summary>
        public float ZNear
        {
            get { return _ZNear; }

            set
            {
                // Assigning the current value returns early, so the cached matrix stays valid and
                // no validation runs.
                if (value == _ZNear)
                {
                    return;
                }

                // ZNear must stay in the range (0, ZFar]. When both planes move outward, set ZFar
                // first. Otherwise a new ZNear beyond the current ZFar throws.
                if (value <= 0 || value > ZFar)
                {
                    string msg =
                        string.Format("FieldOfView: zNear is negative or zero; zNear is larger than zFar");
                    System.Diagnostics.Trace.TraceError(msg);
                    throw new System.ArgumentOutOfRangeException(msg);
                }

                _ZNear = value;
                _NeedToRecomputeProjectionMatrix = true;
            }
        }

        /// <summary>
        /// Distance of the far clipping plane
        /// </summary>
        public float ZFar
        {
            get { return _ZFar; }

            set
            {
                if (value == _ZFar)
                {
                    return;
                }

                // There is no check against ZNear here. A ZFar smaller than the current ZNear is
                // accepted, so the near < far order is kept only by the ZNear setter.
                if (value <= 0)
                {
                    string msg =
                        string.Format("FieldOfView: zFar is negative or zero");
                    System.Diagnostics.Trace.TraceError(msg);
                    throw new System.ArgumentOutOfRangeException(msg);
                }

                _ZFar = value;
                _NeedToRecomputeProjectionMatrix = true;
            }
        }

        /// <summary>
        /// Zoom level within __ZNear and __Zfar
        /// distances determines the lens in a very 
        /// real way
        /// </summary>
        public float Zoom
        {
            get { return _Zoom; }
            set
            {
                if (value == _Zoom)
                {
                    return;
                }

                // Rejects zero, negatives and values below the smallest positive float. A NaN
                // compares false here and is not rejected.
                if (value < float.Epsilon)
                {
                    string msg =
                        string.Format(
                            "FieldOfView: zoom is negative or smaller then epsilonr");
                    System.Diagnostics.Trace.TraceError(msg);
                    throw new System.ArgumentOutOfRangeException(msg);
                }

                _Zoom = value;
                _NeedToRecomputeProjectionMatrix = true;
            }
        }

        /// <summary>
        /// FOV in radians.  
        /// </summary>
        public float Fovy { get { return (float)Math.PI / 180f * Math.Min(179f, 21f * Zoom); } }

        /// <summary>
        /// viewport width over height 
        /// </summary>
        public float Ascpect { get { return (float)ViewportWidth / ViewportHeight; } }

        /// <summary>
        /// Viewport width in pixel
        /// Triggers recomputation of projection on change
        /// </summary>
        public int ViewportWidth
        {
            get { return _ViewportWidth; }
            set
            {
                // There is no equality check or validation. Every assignment, even of the same
                // value, marks the projection for rebuild, and zero or negative sizes are
                // accepted.
                _ViewportWidth = value;
                _NeedToRecomputeProjectionMatrix = true;
            }
        }

        /// <summary>
        /// Viewport height in pixel
        /// Triggers recomputation on change
        /// </summary>
        public int ViewportHeight
        {
            get { return _ViewportHeight; }
            set
            {
                _ViewportHeight = value;
                _NeedToRecomputeProjectionMatrix = true;
            }
        }

        /// <summary>
        /// Projections matrix as computed from the parameters.
        /// </summary>
        public Matrix4 ProjectionMatrix
        {
            get
            {
                // The matrix is built lazily on first read after any change. Before that read,
                // _ProjectionMatrix holds the previous result or its default.
                if (_NeedToRecomputeProjectionMatrix)
                {
                    CreateProjectionMatrix();
                }

                return _ProjectionMatrix;
            }
        }

        #endregion //public properties

        #region methods

        /// <summary>
        /// Creat the projection matrix.
        /// </summary>
        private void CreateProjectionMatrix()
        {
            // Rebuilt only when a setting has changed since the last build. ZNear and ZFar are
            // passed straight through, so their checks are the only guard on the clipping range.
            _ProjectionMatrix = Matrix4.CreatePerspectiveFieldOfView(Fovy,
                Ascpect, ZNear, ZFar);
            _NeedToRecomputeProjectionMatrix = false;
        }

        #endregion
    }
}
