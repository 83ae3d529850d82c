/*
 * Keeps all AscanTimeResultItem behaviour and only appends " 2" to the inherited display name.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticTimeBackwardResultItem : AscanTimeResultItem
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
