/*
 * Pair selector with pair columns 0 to 3 and rows 0 to 3. The last pair, column 3 row 3, maps to
 * sensors 30 and 31.
 */
using System;


namespace MiraNeoParameters
{
    [Serializable]
    public class Pair8x4SensorItem : PairSensorItem
    {
        protected override int COLUMN_MAX
        {
            get
            {
                return 3;
            }
        }

        protected override int ROW_MAX
        {
            get
            {
                return 3;
            }
        }

        public Pair8x4SensorItem()
            : base()
        {
            // Do nothing.
        }
    }
}
