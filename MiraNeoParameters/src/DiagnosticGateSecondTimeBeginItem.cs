/*
 * Time item with a default of 1000, inside the inherited 0 to 4096 range. Its name is the
 * localized time label plus "3".
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticGateSecondTimeBeginItem : DiagnosticTimeItem
    {
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 1000;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name + "3";
            }
        }
    }
}
