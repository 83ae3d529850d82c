namespace VolumeDataSimpleRenderer3D
{
    /// <summary>
    /// MIP means maximum intensity projection.
    /// </summary>
    public enum VolumeRaycastMode { MIP, TextureMapping }
    public enum VolumeViewEnum { Raycast, Isosurface, Sliced }
    /// <summary>
    /// The axis the view looks along; the volume views name it by the plane they show.
    /// </summary>
    public enum ViewSideEnum { X, Y, Z, YZview = X, XZview = Y, XYview = Z }
}
