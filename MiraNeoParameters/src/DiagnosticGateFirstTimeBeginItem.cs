/*
 * Time item with a default of 100, inside the inherited 0 to 4096 range. Its name is the localized
 * time label with "1" appended directly.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticGateFirstTimeBeginItem : DiagnosticTimeItem
    {
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 100;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name + "1";
            }
        }
    }
}
