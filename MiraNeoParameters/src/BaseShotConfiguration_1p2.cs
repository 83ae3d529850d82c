/*
 * Adds configuration_type to the 1.1 layout and copies it in both clone methods, so conversions
 * keep the stored value instead of forcing it to 0.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class BaseShotConfiguration_1p2 : BaseShotConfiguration_1p1
    {
        #region Public Properties

        public int configuration_type { get; set; }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// The base copy runs first, then the field this layout adds; CloneMap below repeats the
        /// same step for map objects.
        /// </summary>
        protected override BaseShotConfiguration CloneShot()
        {
            BaseShotConfiguration result = base.CloneShot();

            result.configuration_type = configuration_type;

            return result;
        }

        protected override BaseMapConfiguration CloneMap()
        {
            BaseMapConfiguration result = base.CloneMap();

            result.configuration_type = configuration_type;

            return result;
        }

        /// <summary>
        /// configuration_type is no longer assigned here because CloneShot already copied it.
        /// </summary>
        public override BaseShotConfiguration ToCurrentShotVersion()
        {
            BaseShotConfiguration result = CloneShot();

            result.version = "1.2";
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
