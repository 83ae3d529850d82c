/*
 * A matrix slice step choice, defaulting to FIVE, that is converted to millimetres and to an odd
 * slice count. Its labels are fixed numeric strings.
 */
using GuiTranslation.Languages;
using System;

namespace MiraNeoParameters
{
    public class MatrixSliceStepItem : EnumStringParameterItem<MatrixSliceStepEnum>
    {
        protected override MatrixSliceStepEnum VALUE_DEFAULT => MatrixSliceStepEnum.FIVE;

        public MatrixSliceStepEnum Step => _value;

        public float Step_mm
        {
            get
            {
                switch (_value)
                {
                    case MatrixSliceStepEnum.ZERO: return 0.0f;
                    case MatrixSliceStepEnum.TWO_AND_HALF: return 2.5f;
                    case MatrixSliceStepEnum.FIVE: return 5.0f;
                    default: return 0.0f;
                }
            }
        }

        /// <summary>
        /// Takes the ceiling of 100 divided by Step_mm and bumps an even result to the next odd
        /// number. For example, FIVE gives 20 and then 21, and TWO_AND_HALF gives 40 and then 41.
        /// </summary>
        public int SliceCount
        {
            get
            {
                // ZERO returns early, so the division below never runs with a zero step.
                if(_value == MatrixSliceStepEnum.ZERO) 
                    return 1;

                int nCount = (int)Math.Ceiling( 100 / Step_mm );
                if (nCount % 2 == 0) 
                    nCount++;

                return nCount;
            }
        }


        public override string Name => GuiResource.MatrixSliceStep;
        public override string Unit => GuiResource.mm;

        /// <summary>
        /// The labels use a literal dot, so they do not follow the current culture's decimal
        /// separator.
        /// </summary>
        public override string ToString(MatrixSliceStepEnum v)
        {
            switch (v)
            {
                case MatrixSliceStepEnum.ZERO: return "0.0";
                case MatrixSliceStepEnum.TWO_AND_HALF: return "2.5";
                case MatrixSliceStepEnum.FIVE: return "5.0";
                default: return "";
            }
        }

        public override string ToString()
        {
            return ToString(_value);
        }
    }
}
