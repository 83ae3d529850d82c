/*
 * Current, flat form of a shot configuration, into which the versioned BaseShotConfiguration_1pN
 * classes convert through ToCurrentShotVersion. Its version string comes from
 * VersionConfiguration. Besides plain data it offers two checks derived from field values.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class BaseShotConfiguration : VersionConfiguration
    {
        #region Public Properties

        public int configuration_type { get; set; }

        public int analog_gain { get; set; }

        public int operating_frequency { get; set; }

        public float period_count { get; set; }

        public float hardware_tgc { get; set; }

        public int hardware_tgc_delay { get; set; }

        public int array_mode { get; set; }

        public int vector_length { get; set; }

        public int linear_averaging { get; set; }

        public int energy_boosting { get; set; }

        public float software_tgc { get; set; }

        public int software_tgc_delay { get; set; }

        public int filter_bandwidth { get; set; }

        public bool do_sw_compensation { get; set; }

        public bool use_computed_velocity { get; set; }

        public int material_velocity { get; set; }

        public int dpy_delay { get; set; }

        public int image_quality { get; set; }

        public int image_smoothing { get; set; }

        public int matrix_step { get; set; }

        public int color_gain { get; set; }

        public int zoom_factor { get; set; }

        public int pan_index { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true when any one of three conditions holds: energy_boosting is non-zero,
        /// vector_length is above 4096, or zoom_factor is at or beyond the length of
        /// ApplicationConstants.SECTOR_HEIGHT_RANGES_MM. Example: vector_length 8192 gives true
        /// even with the rest at 0, while 4096 alone gives false.
        /// </summary>
        public bool IsEBoosting()
        {
            if (energy_boosting != 0) return true;
            if (vector_length > 4096) return true;
            if (zoom_factor >= ApplicationConstants.SECTOR_HEIGHT_RANGES_MM.Length) return true;
            return false;
        }

        /// <summary>
        /// True only when linear_averaging exceeds 1. Every conversion shown sets it to 1, so
        /// converted configurations report false.
        /// </summary>
        public bool IsDeveloper()
        {
            if (linear_averaging > 1) return true;
            return false;
        }

        #endregion
    }
}
