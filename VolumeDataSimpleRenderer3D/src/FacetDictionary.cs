using System.Collections.Generic;

namespace VolumeDataSimpleRenderer3D
{
    /// <summary>
    /// The labels written on the facets of the navigator cube, keyed by the facet's outward axis:
    /// "+X", "-X", "+Y", "-Y", "+Z", "-Z". A facet without an entry shows its key.
    /// </summary>
    public class FacetDictionary : Dictionary<string, string>
    {
    }
}
