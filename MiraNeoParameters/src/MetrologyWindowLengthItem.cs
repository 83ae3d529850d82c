/*
 * Window time item with a default of 85, inside the inherited 0 to 1024 range, named by the
 * localized window-length label.
 */
using System;


using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class MetrologyWindowLengthItem : MetrologyWindowItem
    {
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 85;
            }
        }

        public override string Name
        {
            get
            {
                return GuiResource.WindowLength;
            }
        }
    }
}
