/*
 * Holds a map configuration in the 1.1 layout, with integer origin and step, and converts it to
 * the current BaseMapConfiguration.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class BaseMapConfiguration_1p1 : BaseShotConfiguration_1p1
    {
        #region Public Properties

        public int origin_x { get; set; }

        public int origin_y { get; set; }

        public int step_x { get; set; }

        public int step_y { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The CloneMap inherited through the 1.1 shot class copies only 1.0-era fields. So
        /// configuration_type and every later field get fixed defaults here, while origin and step
        /// copy across unchanged.
        /// </summary>
        public BaseMapConfiguration ToCurrentMapVersion()
        {
            BaseMapConfiguration result = CloneMap();

            result.version = "1.1";

            result.origin_x = origin_x;
            result.origin_y = origin_y;
            result.step_x = step_x;
            result.step_y = step_y;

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
