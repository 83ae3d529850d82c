/*
 * Time item with a default of 300, inside the inherited 0 to 4096 range. Its name is the localized
 * time label plus "2".
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticGateFirstTimeEndItem : DiagnosticTimeItem
    {
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 300;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name + "2";
            }
        }
    }
}
