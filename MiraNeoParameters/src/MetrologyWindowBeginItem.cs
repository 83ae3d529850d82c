/*
 * Window time item with a default of 25, inside the inherited 0 to 1024 range, named by the
 * localized window-begin label.
 */
using System;


using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class MetrologyWindowBeginItem : MetrologyWindowItem
    {
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 25;
            }
        }

        public override string Name
        {
            get
            {
                return GuiResource.WindowBegin;
            }
        }
    }
}
