/*
 * Keeps all DiagnosticErrorItem behaviour and only appends " 1" to the localized error name.
 */
using System;

using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DiagnosticErrorForwardItem : DiagnosticErrorItem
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
