/*
 * Interface language, English or Russian, English by default; each choice is labelled through the
 * translation resources.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public class LanguageItem : EnumStringParameterItem<LanguageEnum>
    {
        protected override LanguageEnum VALUE_DEFAULT { get { return LanguageEnum.ENGLISH; } }

        public LanguageEnum Language { get { return _value; } }

        public override string Name { get { return GuiResource.Language; } }

        /// <summary>
        /// Labels the current value through the same switch.
        /// </summary>
        public override string ToString() { return ToString(_value); }

        public override string ToString(LanguageEnum v)
        {
            switch (v)
            {
                case LanguageEnum.ENGLISH: return GuiResource.English;
                case LanguageEnum.RUSSIAN: return GuiResource.Russian;
                // Any other value gets an empty label.
                default: return "";
            }
        }
    }
}
