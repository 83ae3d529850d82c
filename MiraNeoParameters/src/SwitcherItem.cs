/*
 * Boolean on/off parameter shown as localized On or Off. Both stepping directions simply flip the
 * value and always raise ParameterChangedEvent, bypassing SetNewValue and the enum stepping
 * helpers, which throw for bool because it is not an enum type.
 */
using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    public abstract class SwitcherItem : EnumStringParameterItem<bool>
    {
        public bool State { get { return _value; } }

        #region interfaces
        public override string ToString()
        {
            return ToString(_value);
        }

        public override void TryToDecrement()
        {
            _value = !_value;
            OnParameterChanged();
        }

        public override void TryToIncrement()
        {
            _value = !_value;
            OnParameterChanged();
        }
        #endregion
        public override string ToString(bool v)
        {
            return (v) ? GuiResource.On : GuiResource.Off;
        }
    }
}
