/*
 * Pair selector with pair columns 0 to 7 and rows 0 to 3. The last pair, column 7 row 3, maps to
 * sensors 62 and 63.
 */
using System;


namespace MiraNeoParameters
{
    [Serializable]
    public class Pair16x4SensorItem : PairSensorItem
    {
        protected override int COLUMN_MAX
        {
            get
            {
                return 7;
            }
        }

        protected override int ROW_MAX
        {
            get
            {
                return 3;
            }
        }

        public Pair16x4SensorItem()
            : base()
        {
            // Do nothing.
        }
    }
}
