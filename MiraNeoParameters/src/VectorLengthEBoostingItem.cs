/*
 * Depth selection tied to a vector length enum, default LENGTH_2048, displayed as 1.25, 2.5, 3.5
 * or the UpTo8m resource text in the m unit. VectorLength is the enum's underlying integer, and
 * the integer SetNewValue casts back to the enum without checking membership. The ADC rate
 * properties report 1 MHz, halved to 0.5 MHz only for LENGTH_8192.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class VectorLengthEBoostingItem : EnumStringParameterItem<VectorLengthEBoostingEnum>, IVectorLengthItem
    {
        protected override VectorLengthEBoostingEnum VALUE_DEFAULT { get { return VectorLengthEBoostingEnum.LENGTH_2048; } }

        public override string Name { get { return GuiTranslation.Languages.GuiResource.Depth; } }
        public override string Unit { get { return GuiTranslation.Languages.GuiResource.m; } }

        public int VectorLength { get { return (int)_value; } }

        #region interfaces
        public override string ToString()
        {
            return ToString(_value);
        }

        public void SetNewValue(int newValue)
        {
            // A number that matches no member is stored as is and then displays as an empty
            // string.
            SetNewValue((VectorLengthEBoostingEnum)newValue);
        }

        public int ADCFrequency_Hz_Default { get { return 1000000; } }

        public int ADCFrequency_Hz
        {
            get
            {
                // Only the longest vector halves the rate: 1000000 Hz becomes 500000 Hz, matching
                // the "0.5" string below.
                return (_value == VectorLengthEBoostingEnum.LENGTH_8192) ?
                    ADCFrequency_Hz_Default / 2 : ADCFrequency_Hz_Default;
            }
        }

        public string ADCFrequency_MHz_str
        {
            get
            {
                return (_value == VectorLengthEBoostingEnum.LENGTH_8192) ?
                   "0.5" : "1";
            }
        }
        #endregion

        public override string ToString(VectorLengthEBoostingEnum v)
        {
            switch (v)
            {
                case VectorLengthEBoostingEnum.LENGTH_1024:
                    return "1.25";
                case VectorLengthEBoostingEnum.LENGTH_2048:
                    return "2.5";
                case VectorLengthEBoostingEnum.LENGTH_4096:
                    return "3.5";
                case VectorLengthEBoostingEnum.LENGTH_8192:
                    return GuiResource.UpTo8m;
            }
            return "";
        }
    }
}
