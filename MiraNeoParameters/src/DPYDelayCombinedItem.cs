/*
 * Shows a DPYDelayItem and a DelayResultItem as one string parameter, but lets the user step only
 * the first. The constructor subscribes to both children's change events, so a change in either
 * raises this item's own change notification. The combined item holds no value of its own.
 */
using System;


using GuiTranslation.Languages;

namespace MiraNeoParameters
{
    [Serializable]
    public class DPYDelayCombinedItem : ParameterItem
    {
        protected DPYDelayItem _delay;
        protected DelayResultItem _computedDelay;

        /// <summary>
        /// Starts true. When false, ToString repeats the set delay in place of the computed one.
        /// </summary>
        public bool Compute { get; set; }

        public DPYDelayCombinedItem(DPYDelayItem delay, DelayResultItem computedDelay)
            : base()
        {
            Compute = true;
            _delay = delay;
            _computedDelay = computedDelay;
            _delay.ParameterChangedEvent += OnParameterChanged;
            _computedDelay.ParameterChangedEvent += OnParameterChanged;
        }

        public override string Name
        {
            get
            {
                return GuiResource.DPYDelay;
            }
        }
        public override string Unit
        {
            get
            {
                return GuiResource.mus;
            }
        }
        public override bool IsImageRepresentation
        {
            get
            {
                return false;
            }
        }

        public override bool IsStringRepresentation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Example: if the delay prints 35 and the computed delay prints 40, this gives "35 / 40",
        /// or "35 / 35" with Compute false.
        /// </summary>
        public override string ToString()
        {
            return _delay.ToString() + " / " + (Compute == true ? _computedDelay.ToString() : _delay.ToString());
        }

        /// <summary>
        /// Stepping acts only on the set delay; the computed value never changes through this item.
        /// </summary>
        public override void TryToDecrement()
        {
            _delay.TryToDecrement();
        }

        public override void TryToIncrement()
        {
            _delay.TryToIncrement();
        }

        public override void TryToSetNewValue(string strValue)
        {
            // Method intentionally left empty.
        }

        /// <summary>
        /// Does nothing, so a reset to defaults leaves both child items as they are.
        /// </summary>
        public override void SetDefaultValue()
        {
        }
    }
}
