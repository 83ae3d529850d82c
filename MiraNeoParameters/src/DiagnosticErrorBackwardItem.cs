/*
 * Keeps all DiagnosticErrorItem behaviour and only appends " 2" to the localized error name.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticErrorBackwardItem : DiagnosticErrorItem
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
