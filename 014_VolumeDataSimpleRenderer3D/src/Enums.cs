namespace VolumeDataSimpleRenderer3D
{
    /// <summary>
    /// MIP means maximum intensity projection.
    /// </summary>
    public enum VolumeRaycastMode { MIP, TextureMapping }
    public enum VolumeViewEnum { Raycast, Isosurface, Sliced }
    public enum ViewSideEnum { X, Y, Z }
}
