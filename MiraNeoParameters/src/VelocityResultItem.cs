/*
 * Holds an optional integer velocity, shown with the GuiResource.m_per_s unit, or as "---" until a
 * value is set.
 */
using GuiTranslation.Languages;
using System.Collections.Generic;

namespace MiraNeoParameters
{
    public class VelocityResultItem : ParameterNamedItem
    {
        protected int? _velocity;

        public bool HasValue => _velocity.HasValue;

        /// <summary>
        /// Reads 0 when no value is set, so use HasValue to tell that apart from a measured zero.
        /// </summary>
        public int Velocity => _velocity.GetValueOrDefault();

        public VelocityResultItem()
        {
            _velocity = null;
        }

        public override string Name => GuiResource.Velocity;
        public override string Unit => GuiResource.m_per_s;

        public override string ToString()
        {
            if (!_velocity.HasValue)
                return "---";

            return _velocity.Value.ToString();
        }

        /// <summary>
        /// Stores null or a value and calls OnParameterChanged on every call, whether or not the
        /// value changed.
        /// </summary>
        public void SetNewValue(int? velocity)
        {
            _velocity = velocity;
            OnParameterChanged();
        }
    }
}
