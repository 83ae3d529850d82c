/*
 * Window time item with a default of 110, inside the inherited 0 to 1024 range. Its name is the
 * localized time label plus " (#end#)".
 */
using System;


using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class MetrologyTimeEndItem : MetrologyWindowItem
    {
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 110;
            }
        }

        public override string Name
        {
            get
            {
                return GuiResource.Time + " (#end#)";
            }
        }
    }
}
