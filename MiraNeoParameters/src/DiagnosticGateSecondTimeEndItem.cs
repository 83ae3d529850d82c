/*
 * Time item with a default of 1500, inside the inherited 0 to 4096 range. Its name is the
 * localized time label plus "4".
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticGateSecondTimeEndItem : DiagnosticTimeItem
    {
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 1500;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name + "4";
            }
        }
    }
}
