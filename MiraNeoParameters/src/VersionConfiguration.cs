/*
 * Supplies the version string, which is "1.5" on a new instance until a converter overwrites it.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class VersionConfiguration
    {
        #region Default Public Properties

        public string version { get; set; } = "1.5";

        #endregion
    }
}
