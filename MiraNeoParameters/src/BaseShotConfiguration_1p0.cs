/*
 * Oldest shot layout and the root of the chain that 1.1 through 1.4 extend. Each newer class
 * overrides CloneShot and CloneMap by calling the base clone and then copying the fields it added,
 * so a single clone call fills every field the source layout knows. ToCurrentShotVersion then
 * stamps the source version and sets the remaining fields to fixed defaults. The map classes reach
 * the same CloneMap through inheritance.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class BaseShotConfiguration_1p0 : VersionConfiguration
    {
        #region Public Properties

        public int analog_gain { get; set; }

        public int operating_frequency { get; set; }

        public float period_count { get; set; }

        /// <summary>
        /// Called tgc and tgc_delay in this layout; both clones copy them into hardware_tgc and
        /// hardware_tgc_delay.
        /// </summary>
        public float tgc { get; set; }

        public int tgc_delay { get; set; }

        public int array_mode { get; set; }

        public int filter_bandwidth { get; set; }

        public bool do_sw_compensation { get; set; }

        public bool use_computed_velocity { get; set; }

        public int material_velocity { get; set; }

        public int image_smoothing { get; set; }

        public int matrix_step { get; set; }

        public int color_gain { get; set; }

        public int zoom_factor { get; set; }

        public int pan_index { get; set; }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Builds a new BaseShotConfiguration from 1.0 fields only. Fields unknown to 1.0 stay at
        /// their type defaults, and version keeps its initializer until the caller overwrites it.
        /// </summary>
        protected virtual BaseShotConfiguration CloneShot()
        {
            return new BaseShotConfiguration()
            {
                analog_gain = analog_gain,
                operating_frequency = operating_frequency,
                period_count = period_count,
                hardware_tgc = tgc,
                hardware_tgc_delay = tgc_delay,
                array_mode = array_mode,
                filter_bandwidth = filter_bandwidth,
                do_sw_compensation = do_sw_compensation,
                use_computed_velocity = use_computed_velocity,
                material_velocity = material_velocity,
                image_smoothing = image_smoothing,
                matrix_step = matrix_step,
                color_gain = color_gain,
                zoom_factor = zoom_factor,
                pan_index = pan_index
            };
        }

        /// <summary>
        /// Same copy as CloneShot but into a BaseMapConfiguration, so shot and map conversions
        /// start from identical shared values. An override must extend both methods to keep them in
        /// step.
        /// </summary>
        protected virtual BaseMapConfiguration CloneMap()
        {
            return new BaseMapConfiguration()
            {
                analog_gain = analog_gain,
                operating_frequency = operating_frequency,
                period_count = period_count,
                hardware_tgc = tgc,
                hardware_tgc_delay = tgc_delay,
                array_mode = array_mode,
                filter_bandwidth = filter_bandwidth,
                do_sw_compensation = do_sw_compensation,
                use_computed_velocity = use_computed_velocity,
                material_velocity = material_velocity,
                image_smoothing = image_smoothing,
                matrix_step = matrix_step,
                color_gain = color_gain,
                zoom_factor = zoom_factor,
                pan_index = pan_index
            };
        }

        /// <summary>
        /// Virtual, so a newer object reached through a 1.0 reference still converts by its own
        /// rules. Example: a 1.0 source yields version "1.0", configuration_type 0, dpy_delay 35,
        /// vector_length 4096 and image_quality 2.
        /// </summary>
        public virtual BaseShotConfiguration ToCurrentShotVersion()
        {
            BaseShotConfiguration result = CloneShot();

            result.version = "1.0";
            result.configuration_type = 0;
            result.dpy_delay = 35;
            result.vector_length = 4096;
            result.image_quality = 2;
            result.linear_averaging = 1;
            result.energy_boosting = 0;
            result.software_tgc = 0;
            result.software_tgc_delay = 0;

            return result;
        }

        #endregion
    }
}
