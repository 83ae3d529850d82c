/*
 * Enum parameter for the energy boosting level, default off, shown as localized text; GolayLength
 * exposes the selected level as a number.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class EnergyBoostingItem : EnumStringParameterItem<EnergyBoostingEnum>
    {
        protected override EnergyBoostingEnum VALUE_DEFAULT { get { return EnergyBoostingEnum.OFF; } }

        public EnergyBoostingEnum EBoosting { get { return _value; } }
        /// <summary>
        /// Returns the enum's underlying integer, so the reported length depends entirely on the
        /// numbers assigned to the EnergyBoostingEnum members.
        /// </summary>
        public int GolayLength { get { return (int)_value; } }

        public override string Name { get { return GuiResource.EBoosting; } }

        public override string ToString(EnergyBoostingEnum v)
        {
            switch (v)
            {
                case EnergyBoostingEnum.OFF:
                    return GuiResource.Off;
                case EnergyBoostingEnum.WEAK:
                    return GuiResource.Weak;
                case EnergyBoostingEnum.MEDIUM:
                    return GuiResource.Medium;
                case EnergyBoostingEnum.STRONG:
                    return GuiResource.Strong;
            }
            // Unmatched values display as an empty string.
            return "";
        }

        #region interfaces
        public override string ToString()
        {
            return ToString(_value);
        }
        #endregion
    }
}
