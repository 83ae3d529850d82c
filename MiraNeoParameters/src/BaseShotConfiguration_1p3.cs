/*
 * Adds dpy_delay to the 1.2 layout and copies it in both clones, so conversion keeps the stored
 * value instead of forcing it to 35.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class BaseShotConfiguration_1p3 : BaseShotConfiguration_1p2
    {
        #region Public Properties

        public int dpy_delay { get; set; }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Extends the 1.2 clone, which already covers configuration_type and all 1.0 fields.
        /// </summary>
        protected override BaseShotConfiguration CloneShot()
        {
            BaseShotConfiguration result = base.CloneShot();

            result.dpy_delay = dpy_delay;


            return result;
        }

        protected override BaseMapConfiguration CloneMap()
        {
            BaseMapConfiguration result = base.CloneMap();

            result.dpy_delay = dpy_delay;

            return result;
        }

        /// <summary>
        /// The defaults now begin at vector_length, because dpy_delay arrives through CloneShot.
        /// </summary>
        public override BaseShotConfiguration ToCurrentShotVersion()
        {
            BaseShotConfiguration result = CloneShot();

            result.version = "1.3";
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
