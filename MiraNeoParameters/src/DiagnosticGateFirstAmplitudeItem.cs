/*
 * Amplitude item with a default of 70 percent, inside the inherited 0 to 100 range. Its name
 * appends " (high)" to the localized amplitude label.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticGateFirstAmplitudeItem : DiagnosticAmplitudeItem
    {
        protected override int VALUE_DEFAULT 
        {
            get
            {
                return 70;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name + " (high)";
            }
        }
    }
}
