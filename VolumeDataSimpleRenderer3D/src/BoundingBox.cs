using System;
using System.Linq;
using System.Collections.Generic;

#if WINDOWS
using System.Drawing;
#endif

#if IOS || ANDROID
using Xamarin.Forms;
#endif

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
    public class BoundingBox : IEquatable<BoundingBox>
    {
        public Vector3 Min { get; protected set; }
        public Vector3 Max { get; protected set; }

        public Vector3 Center {
            get {
                return Min + (Max - Min) * 0.5f;
            }
        }

        public Vector3 Size {
            get {
                return Max - Min;
            }
        }

        public BoundingBox (Vector3 minBound, Vector3 maxBound)
        {
            Min = minBound;
            Max = maxBound;
        }

        public BoundingBox (IList<Vector3> vertices)
        {
            float[] minBound = { float.MaxValue, float.MaxValue, float.MaxValue };
            float[] maxBound = { float.MinValue, float.MinValue, float.MinValue };

            foreach (var v in vertices) {
                for (int i = 0; i < 3; i++) {
                    if (v [i] < minBound [i]) {
                        minBound [i] = v [i];
                    }
                    if (v [i] > maxBound [i]) {
                        maxBound [i] = v [i];
                    }
                }
            }
            Min = new Vector3 (minBound [0], minBound [1], minBound [2]);
            Max = new Vector3 (maxBound [0], maxBound [1], maxBound [2]);
        }

        public BoundingBox (IList<BoundingBox> boxes)
        {
            float[] minBound = { float.MaxValue, float.MaxValue, float.MaxValue };
            float[] maxBound = { float.MinValue, float.MinValue, float.MinValue };

            foreach (var v in boxes) {
                for (int i = 0; i < 3; i++) {
                    if (v.Min [i] < minBound [i]) {
                        minBound [i] = v.Min [i];
                    }
                    if (v.Max [i] > maxBound [i]) {
                        maxBound [i] = v.Max [i];
                    }
                }
            }
            Min = new Vector3 (minBound [0], minBound [1], minBound [2]);
            Max = new Vector3 (maxBound [0], maxBound [1], maxBound [2]);
        }

        public override string ToString()
        {
            return string.Format ("{{Min:{0} Max:{1}}}", Min, Max);
        }

        #region IEquatable implementation
        public bool Equals(BoundingBox other)
        {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals (this, other)) {
                return true;
            }
            return Min.Equals(other.Min) && Max.Equals(other.Max);
        }
        #endregion
        public override bool Equals(object obj)
        {
            if (obj == null) {
                return false;
            }
            if (ReferenceEquals (this, obj)) {
                return true;
            }
            if (obj.GetType () != GetType ()) {
                return false;
            }
            return Equals ((BoundingBox)obj);
        }

        public override int GetHashCode()
        {
            unchecked {
                return (Min.GetHashCode() * 397) ^ Max.GetHashCode();
            }
        }
    }
}
