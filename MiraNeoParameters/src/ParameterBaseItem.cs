/*
 * Three-level base for parameters: ParameterBaseItem supplies the change event, ParameterNamedItem
 * adds a display name and unit, and ParameterItem adds enablement plus the stepping, text-entry
 * and reset operations that concrete items implement. An item is enabled only while it is both
 * online and changeable, and either flag's setter notifies listeners through EnabledChangedEvent.
 */
using System;

namespace MiraNeoParameters
{
    public abstract class ParameterBaseItem
    {
        public event Action ParameterChangedEvent;

        /// <summary>
        /// Derived classes call this after storing the new value, so handlers read the updated
        /// state.
        /// </summary>
        protected void OnParameterChanged()
        {
            if (ParameterChangedEvent != null) { ParameterChangedEvent(); }
        }
    }

    public abstract class ParameterNamedItem : ParameterBaseItem
    {
        public abstract string Name { get; }
        public abstract string Unit { get; }
    }

    public abstract class ParameterItem : ParameterNamedItem
    {
        public event Action EnabledChangedEvent;

        protected bool _isChangable = true;

        protected bool _isOffline;

        public bool IsEnabled
        {
            get
            {
                return !_isOffline && _isChangable;
            }
        }

        /// <summary>
        /// Write-only; raises EnabledChangedEvent on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsOffline
        {
            set
            {
                _isOffline = value;
                if (EnabledChangedEvent != null) EnabledChangedEvent();
            }
        }

        public bool IsChangable
        {
            set
            {
                _isChangable = value;
                if (EnabledChangedEvent != null) EnabledChangedEvent();
            }
        }

        /// <summary>
        /// Example: Name "Gain" with Unit "dB" gives "Gain, dB"; an empty or null Unit gives just
        /// the name.
        /// </summary>
        public string Title
        {
            get
            {
                return string.IsNullOrEmpty(Unit) ? Name : Name + ", " + Unit;
            }
        }

        /// <summary>
        /// Returns null unless a derived class overrides it.
        /// </summary>
        public virtual string ToImage() { return null; }

        public bool IsExpert { get; set; }

        public abstract bool IsImageRepresentation { get; }
        public abstract bool IsStringRepresentation { get; }

        public abstract void TryToDecrement();
        public abstract void TryToIncrement();
        public abstract void TryToSetNewValue(string strValue);
        public abstract void SetDefaultValue();
    }
}
