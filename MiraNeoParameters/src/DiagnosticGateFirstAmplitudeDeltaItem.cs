/*
 * Amplitude item with a default of 3 percent, inside the inherited 0 to 100 range. Its name adds "
 * (+/-)" to the localized amplitude label.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticGateFirstAmplitudeDeltaItem : DiagnosticAmplitudeItem
    {
        protected override int VALUE_DEFAULT
        {
            get
            {
                return 3;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name + " (+/-)";
            }
        }
    }
}
