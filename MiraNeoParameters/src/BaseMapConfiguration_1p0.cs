/*
 * Holds a map configuration in the 1.0 layout, where origin and step are floats, and converts it
 * to the current BaseMapConfiguration.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class BaseMapConfiguration_1p0 : BaseShotConfiguration_1p0
    {
        #region Public Properties

        public float origin_x { get; set; }

        public float origin_y { get; set; }

        public float step_x { get; set; }

        public float step_y { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Shared fields come from the inherited CloneMap. The result is stamped "1.0", and every
        /// field this layout lacks gets a fixed default.
        /// </summary>
        public BaseMapConfiguration ToCurrentMapVersion()
        {
            BaseMapConfiguration result = CloneMap();

            result.version = "1.0";

            // Math.Round with no mode rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4
            // before the int cast.
            result.origin_x = (int)Math.Round(origin_x);
            result.origin_y = (int)Math.Round(origin_y);
            result.step_x = (int)Math.Round(step_x);
            result.step_y = (int)Math.Round(step_y);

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
