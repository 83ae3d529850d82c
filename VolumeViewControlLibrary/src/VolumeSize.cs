/*
 * Holds a volume's sample count, start coordinate and extent for each axis. Equality covers all
 * nine fields, so two instances that describe the same volume compare and hash alike.
 */
namespace VolumeViewControlLibrary
{
    public class VolumeSize
    {
        public int DimX;
        public int DimY;
        public int DimZ;

        public float OriginX;
        public float OriginY;
        public float OriginZ;

        public float SizeX;
        public float SizeY;
        public float SizeZ;

        public override bool Equals(object obj)
        {
            // The as cast turns any argument that is not a VolumeSize into null, and the typed
            // overload answers null with false.
            return this.Equals(obj as VolumeSize);
        }

        public bool Equals(VolumeSize obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The floats are compared exactly, so sizes that differ only by rounding are unequal.
            return (this.DimX == obj.DimX) &&
                   (this.DimY == obj.DimY) &&
                   (this.DimZ == obj.DimZ) &&
                   (this.OriginX == obj.OriginX) &&
                   (this.OriginY == obj.OriginY) &&
                   (this.OriginZ == obj.OriginZ) &&
                   (this.SizeX == obj.SizeX) &&
                   (this.SizeY == obj.SizeY) &&
                   (this.SizeZ == obj.SizeZ);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each field is folded in by multiplying by 31 and adding. The unchecked block
                // lets an overflowing product wrap instead of throwing in a checked build.
                int hash = 17;
                hash = hash * 31 + this.DimX;
                hash = hash * 31 + this.DimY;
                hash = hash * 31 + this.DimZ;
                hash = hash * 31 + this.OriginX.GetHashCode();
                hash = hash * 31 + this.OriginY.GetHashCode();
                hash = hash * 31 + this.OriginZ.GetHashCode();
                hash = hash * 31 + this.SizeX.GetHashCode();
                hash = hash * 31 + this.SizeY.GetHashCode();
                hash = hash * 31 + this.SizeZ.GetHashCode();
                return hash;
            }
        }
    }
}
