/*
 * Keeps all AmplitudeResultItem behaviour and only appends " 1" to the inherited display name.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticAmplitudeForwardResultItem : AmplitudeResultItem
    {
        public override string Name
        {
            get
            {
                return base.Name + " 1";
            }
        }
    }
}
