using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    /// <summary>
    /// Debug measurements may be switched on only when the licence holds the DebugMeasurement
    /// feature; without it the item stays off and locked.
    /// </summary>
    public class DebugMeasurementItem : SwitcherItem
    {
        protected readonly bool _isAvailable;

        protected override bool VALUE_DEFAULT { get => false; }

        public override string Name { get { return GuiResource.DebugMeasurement; } }

        public DebugMeasurementItem(bool isAvailable)
        {
            _isAvailable = isAvailable;
            _isChangable = isAvailable;
        }

        public override void TryToDecrement()
        {
            if (_isAvailable) base.TryToDecrement();
        }

        public override void TryToIncrement()
        {
            if (_isAvailable) base.TryToIncrement();
        }

        public override void SetNewValue(bool newValue)
        {
            base.SetNewValue(_isAvailable && newValue);
        }
    }
}
