/*
 * Depth selection like the energy-boosting variant but without LENGTH_8192, so the depth text is
 * 1.25, 2.5 or 3.5 and the ADC rate is always 1 MHz. VectorLength is the enum's underlying
 * integer, and the integer SetNewValue casts back without checking membership.
 */
namespace MiraNeoParameters
{
    public class VectorLengthGenericItem : EnumStringParameterItem<VectorLengthGenericEnum>, IVectorLengthItem
    {
        protected override VectorLengthGenericEnum VALUE_DEFAULT { get { return VectorLengthGenericEnum.LENGTH_2048; } }

        public override string Name { get { return GuiTranslation.Languages.GuiResource.Depth; } }
        public override string Unit {  get { return GuiTranslation.Languages.GuiResource.m; } }

        public int VectorLength { get { return (int)_value; } }

        #region interfaces
        public override string ToString()
        {
            return ToString(_value);
        }

        public void SetNewValue(int newValue)
        {
            SetNewValue((VectorLengthGenericEnum)newValue);
        }

        public int ADCFrequency_Hz_Default { get { return 1000000; } }

        /// <summary>
        /// Fixed for every length here, unlike the variant that halves the rate for its longest
        /// vector.
        /// </summary>
        public int ADCFrequency_Hz { get { return ADCFrequency_Hz_Default; } }
        public string ADCFrequency_MHz_str { get { return "1"; } } 
        #endregion

        public override string ToString(VectorLengthGenericEnum v)
        {
            switch (v)
            {
                case VectorLengthGenericEnum.LENGTH_1024:
                    return "1.25";
                case VectorLengthGenericEnum.LENGTH_2048:
                    return "2.5";
                case VectorLengthGenericEnum.LENGTH_4096:
                    return "3.5";
            }
            // Unmatched values, including a number cast through SetNewValue(int), display as an
            // empty string.
            return "";
        }
    }
}
