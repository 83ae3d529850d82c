/*
 * Adds no fields to 1.0; the conversion differs only in its version stamp, and every post-1.0
 * field still gets the same fixed defaults.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class BaseShotConfiguration_1p1 : BaseShotConfiguration_1p0
    {
        public override BaseShotConfiguration ToCurrentShotVersion()
        {
            BaseShotConfiguration result = CloneShot();

            result.version = "1.1";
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
    }
}
