/*
 * NextValue and PrevValue step through an enum's members in the order Enum.GetValues returns them,
 * which is sorted by underlying value, and wrap at both ends. EnumParameterItem holds its value
 * lazily: until something sets it, _value is default(T), and the first step starts from
 * VALUE_DEFAULT. Every accepted change goes through SetNewValue, which raises
 * ParameterChangedEvent once per real change. The two thin subclasses only declare whether the
 * value is shown as text or as an image.
 */
using System;

namespace MiraNeoParameters
{
    public static class EnumHelper
    {
        /// <summary>
        /// Returns the member after src, or the first member when src is the last; a value that is
        /// not a defined member gives -1 from IndexOf and so also yields the first member.
        /// </summary>
        public static T NextValue<T>(this T src) where T : struct
        {
            Type t = typeof(T);
            if (!t.IsEnum)
            {
                throw new ArgumentException($"Argumnent {t.FullName} is not an Enum");
            }

            T[] array = (T[])Enum.GetValues(t);
            int curr = Array.IndexOf(array, src);
            if (curr + 1 < array.Length)
            {
                return array[curr + 1];
            }
            return array[0];
        }

        /// <summary>
        /// Mirror of NextValue: returns the previous member, or the last one when src is first or
        /// undefined, because an IndexOf of -1 also makes curr - 1 negative.
        /// </summary>
        public static T PrevValue<T>(this T src) where T : struct
        {
            Type t = typeof(T);
            if (!t.IsEnum)
            {
                throw new ArgumentException($"Argumnent {t.FullName} is not an Enum");
            }

            T[] array = (T[])Enum.GetValues(t);
            int curr = Array.IndexOf(array, src);
            if (curr - 1 >= 0)
            {
                return array[curr - 1];
            }
            return array[array.Length - 1];
        }
    }

    public abstract class EnumParameterItem<T> : ParameterItem
        where T : struct
    {
        protected abstract T VALUE_DEFAULT { get; }

        /// <summary>
        /// Stays false until a value is assigned, so default(T) in _value is not taken as a chosen
        /// value.
        /// </summary>
        protected bool _valueInitialized = false;
        protected T _value;

        public override string Unit { get { return ""; } }

        #region Interface

        public override void TryToDecrement()
        {
            // Seeds from VALUE_DEFAULT first so the step is relative to the default, not to
            // default(T).
            if (!_valueInitialized)
            {
                _value = VALUE_DEFAULT;
                _valueInitialized = true;
            }

            SetNewValue(_value.PrevValue());
        }

        public override void TryToIncrement()
        {
            if (!_valueInitialized)
            {
                _value = VALUE_DEFAULT;
                _valueInitialized = true;
            }
            SetNewValue(_value.NextValue());
        }

        public override void TryToSetNewValue(string strValue)
        {
            // do not varry
        }

        public virtual void SetNewValue(T newValue)
        {
            // The equality shortcut applies only after initialization, so the very first call
            // always stores the value and raises ParameterChangedEvent.
            if (_valueInitialized
                && _value.Equals(newValue))
            {
                return;
            }

            _value = newValue;
            _valueInitialized = true;
            OnParameterChanged();
        }

        public override void SetDefaultValue()
        {
            SetNewValue(VALUE_DEFAULT);
        }

        /// <summary>
        /// Compares the raw field, which is still default(T) if nothing has been set.
        /// </summary>
        public bool IsEqualTo(T v)
        {
            return _value.Equals(v);
        }

        public virtual bool IsValid(T caseValue)
        {
            return true;
        }

        #endregion
    }

    public abstract class EnumStringParameterItem<T> : EnumParameterItem<T>
        where T : struct
    {
        public abstract string ToString(T v);

        public override bool IsStringRepresentation { get { return true; } }
        public override bool IsImageRepresentation { get { return false; } }
    }

    public abstract class EnumImageParameterItem<T> : EnumParameterItem<T>
        where T : struct
    {
        public abstract string ToImage(T v);

        public override bool IsStringRepresentation { get { return false; } }
        public override bool IsImageRepresentation { get { return true; } }

        /// <summary>
        /// The base ignores isInverted and returns the same image as ToImage(v).
        /// </summary>
        public virtual string ToImage(T v, bool isInverted) { return ToImage(v); }
    }
}
