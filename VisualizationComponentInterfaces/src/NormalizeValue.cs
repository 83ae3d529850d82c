/*
 * Maps float samples onto the ushort range from 0 to maxNormValue. The level classes first clamp
 * input to plus or minus level. The min/max classes then scale linearly between Min and Max.
 * Casting to ushort truncates the fraction.
 */
using System;

namespace VisualizationComponentInterfaces {
	public class NormalizeValueLevel {
		private float _level;
		private ushort _maxUshortValue;
		public NormalizeValueLevel(float level, ushort maxNormValue) {
			this._level = level;
			this._maxUshortValue = maxNormValue;
		}

		/// <summary>
		/// Shifts the clamped range from -level to level onto 0 to 2*level, then scales it. With
		/// level 10 and max 65535, an input of 5 becomes 15 and then 15*65535/20, which gives
		/// 49151.
		/// </summary>
		public ushort FromSignToUnsign(float val) {
			if (val < -_level) val = -_level;
			if (val > _level) val = _level;
			val += _level; //sign->unsign
			val = val * _maxUshortValue / (2 * _level);
			return (ushort)val;
		}


		/// <summary>
		/// Takes the magnitude, so -5 and 5 map alike: with level 10 and max 65535, either gives
		/// 5*65535/10, which gives 32767.
		/// </summary>
		public ushort FromUnsignToUnsign(float value) {
			float val = Math.Abs(value);
			if (val > _level) val = _level;
			val = val * _maxUshortValue / _level;
			return (ushort)val;
		}
	}

	public class NormalizeValueMinMaxLevel {
		private float _level;
		private ushort _maxUshortValue;

		private float _Min;
		public float Min { set { _Min = value; } }

		private float _Max;
		public float Max { set { _Max = value; } }

		/// <summary>
		/// The Min and Max defaults equal minus and plus level, so until they are set Normalize
		/// gives the same result as FromSignToUnsign.
		/// </summary>
		public NormalizeValueMinMaxLevel(float level, ushort maxNormValue) {
			this._level = level;
			this._maxUshortValue = maxNormValue;
			_Min = -level;
			_Max = level;
		}

		public ushort Normalize(float val) {
			if (val < -_level) val = -_level;
			if (val > _level) val = _level;
			return (ushort)((val - _Min) * _maxUshortValue / (_Max - _Min));
		}
	}

	public class NormalizeValueMinMax {
		private ushort _maxUshortValue;

		private float _Min;

		private float _Max;

		public NormalizeValueMinMax(ushort maxNormValue, float Min, float Max) {
			this._maxUshortValue = maxNormValue;
			this._Min = Min;
			this._Max = Max;
		}

		/// <summary>
		/// Does not clamp, unlike the level classes. With Min 0, Max 100 and max 255, an input of
		/// 50 gives 127.
		/// </summary>
		public ushort Normalize(float val) {
			return (ushort)((val - _Min) * _maxUshortValue / (_Max - _Min));
		}
	}
}
