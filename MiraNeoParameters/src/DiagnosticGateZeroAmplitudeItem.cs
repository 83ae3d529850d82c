/*
 * Amplitude item with a default of 10 percent, inside the inherited 0 to 100 range. Its name
 * appends " (low 1)" to the localized amplitude label.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticGateZeroAmplitudeItem : DiagnosticAmplitudeItem
    {
        protected override int VALUE_DEFAULT 
        {
            get
            {
                return 10;
            }
        }

        public override string Name
        {
            get
            {
                return base.Name + " (low 1)";
            }
        }
    }
}
