/*
 * Adds vector_length and image_quality to the 1.3 layout and copies both in each clone. So a 1.4
 * source keeps its own values, such as a vector_length above 4096 that makes IsEBoosting return
 * true after conversion.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class BaseShotConfiguration_1p4 : BaseShotConfiguration_1p3
    {
        #region Public Properties

        public int vector_length { get; set; }

        public int image_quality { get; set; }

        #endregion

        #region Overriden Methods

        protected override BaseShotConfiguration CloneShot()
        {
            BaseShotConfiguration result = base.CloneShot();

            result.vector_length = vector_length;
            result.image_quality = image_quality;

            return result;
        }

        protected override BaseMapConfiguration CloneMap()
        {
            BaseMapConfiguration result = base.CloneMap();

            result.vector_length = vector_length;
            result.image_quality = image_quality;

            return result;
        }

        /// <summary>
        /// Only linear_averaging (set to 1), energy_boosting and the two software_tgc fields (set
        /// to 0) remain defaulted.
        /// </summary>
        public override BaseShotConfiguration ToCurrentShotVersion()
        {
            BaseShotConfiguration result = CloneShot();

            result.version = "1.4";
            result.linear_averaging = 1;
            result.energy_boosting = 0;
            result.software_tgc = 0;
            result.software_tgc_delay = 0;

            return result;
        }

        #endregion
    }
}
