/*
 * Keeps all AmplitudeResultItem behaviour and only appends " 2" to the inherited display name.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticAmplitudeBackwardResultItem : AmplitudeResultItem
    {
        public override string Name
        {
            get
            {
                return base.Name + " 2";
            }
        }
    }
}
