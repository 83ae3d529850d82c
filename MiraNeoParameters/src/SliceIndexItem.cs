/*
 * Integer index items over a millimetre range, where the index moves between adjustable bounds.
 * The text form is the millimetre position, spread evenly between _Range_min and _Range_max over
 * _range_count points. VolumeIndexItem holds the shared logic, and the slice and gate begin/end
 * subclasses only build their label from an axis letter and a localized suffix. Callers set the
 * point count and the millimetre range, and move the index bounds with ChangeMinimum and
 * ChangeMaximum.
 */
using GuiTranslation.Languages;
using System;
using System.Globalization;

namespace MiraNeoParameters
{
    public abstract class VolumeIndexItem : IntegerParameterItem
    {
        protected int _VALUE_MIN_;
        protected int _VALUE_MAX_;
        protected int _range_count;
        protected float _Range_min;
        protected float _Range_max;

        protected override int VALUE_DEFAULT => 0;
        protected override int VALUE_MIN => _VALUE_MIN_;
        protected override int VALUE_MAX => _VALUE_MAX_;

        protected override int VALUE_STEP => 1;

        public int RangeCount => _range_count;

        /// <summary>
        /// Gives the millimetres per index step; for example, a range of 0 to 100 over 41 points
        /// gives 2.5, and fewer than two points give 0.
        /// </summary>
        protected float _step
        {
            get
            {
                if (_range_count >= 2)
                    return (_Range_max - _Range_min) / (_range_count - 1);

                return 0.0f;
            }
        }

        public int Index => _value;

        public override string Unit => GuiResource.mm;

        /// <summary>
        /// Adds 0.5 and truncates to round to whole millimetres; for example, index 3 with step 2.5
        /// from 0 gives 7.5 + 0.5 = 8, shown as "8".
        /// </summary>
        public override string ToString()
        {
            return ((int)(_Range_min + _step * _value + 0.5)).ToString("D", CultureInfo.InvariantCulture);
        }

        public void SetRange_count(int range_count)
        {
            _range_count = range_count;
            OnParameterChanged();
        }

        public void SetRange_mm(float range_min, float range_max)
        {
            _Range_min = range_min;
            _Range_max = range_max;
            OnParameterChanged();
        }

        /// <summary>
        /// A negative minimum becomes 0. If the current index falls below the new minimum it is
        /// raised to it, and only that case calls OnParameterChanged.
        /// </summary>
        public void ChangeMinimum(int minimum)
        {
            if (minimum < 0)
                minimum = 0;

            if (VALUE_MIN == minimum)
                return;

            _VALUE_MIN_ = minimum;

            if (_value < VALUE_MIN)
            {
                _value = VALUE_MIN;
                OnParameterChanged();
            }
        }

        /// <summary>
        /// Unlike ChangeMinimum, this does not clamp negative input; the index is lowered only if
        /// it now exceeds the maximum.
        /// </summary>
        public void ChangeMaximum(int maximum)
        {
            if (VALUE_MAX == maximum)
                return;

            _VALUE_MAX_ = maximum;

            if (_value > VALUE_MAX)
            {
                _value = VALUE_MAX;
                OnParameterChanged();
            }
        }

        public override void TryToSetNewValue(string strValue)
        {
            if(! float.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value))
                return;

            // Maps a millimetre value back to the nearest index, with Math.Round sending midpoints
            // to even; for example, 7.5 with step 2.5 from 0 gives 3. A finite step needs at least
            // two range points.
            int intValue = (int)Math.Round((value - _Range_min) / _step);
            SetNewValue(intValue);
        }
    }

    public abstract class SliceIndexItem : VolumeIndexItem
    {
        public override string Name => "";
    }

    public abstract class GateBeginIndexItem : VolumeIndexItem
    {
        public override string Name => " " + GuiResource.from;
    }

    public abstract class GateEndIndexItem : VolumeIndexItem
    {
        public override string Name => " " + GuiResource.to;
    }

    public class SliceIndexYItem : SliceIndexItem
    {
        public override string Name => "Y";
    }

    public class SliceIndexXItem : SliceIndexItem
    {
        public override string Name => "X";
    }

    public class SliceIndexZItem : SliceIndexItem
    {
        public override string Name => "Z";
    }

    public class GateBeginIndexYItem : GateBeginIndexItem
    {
        public override string Name => "Y" + base.Name;
    }

    public class GateEndIndexYItem : GateEndIndexItem
    {
        public override string Name => "Y" + base.Name;
    }

    public class GateBeginIndexXItem : GateBeginIndexItem
    {
        public override string Name => "X" + base.Name;
    }

    public class GateEndIndexXItem : GateEndIndexItem
    {
        public override string Name => "X" + base.Name;
    }

    public class GateBeginIndexZItem : GateBeginIndexItem
    {
        public override string Name => "Z" + base.Name;
    }

    public class GateEndIndexZItem : GateEndIndexItem
    {
        public override string Name => "Z" + base.Name;
    }
}
