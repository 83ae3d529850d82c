/*
 * Plain get/set records for shot, map and measurement configurations, kept in several versioned
 * forms. Each older form (_1p0 to _1p4) converts to the current one through ToCurrentVersion. That
 * call converts the nested base config with the config's own converter, copies the computed values
 * and sets overflow to false, because the older forms carry no such field. The
 * VersionConfiguration wrappers expose only a version config, so they can be read separately from
 * a full record.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiraNeoParameters
{
	/// <summary>
	/// Adds integer origin and step values per axis to the shot base fields, giving the grid that
	/// map and measurement records share.
	/// </summary>
	public class BaseMapConfiguration : BaseShotConfiguration
	{
		public int origin_x { get; set; }
		public int origin_y { get; set; }
		public int step_x { get; set; }
		public int step_y { get; set; }
	}

	public class ShotVersionConfiguration
	{
		public VersionConfiguration config { get; set; }
	}

	/// <summary>
	/// Shot forms 1p0 through 1p4 differ only in the type of their config, and each converter is
	/// identical apart from that type.
	/// </summary>
	public class ShotConfiguration_1p0
	{
		public BaseShotConfiguration_1p0 config { get; set; }
		public int computed_velocity { get; set; }
		public int computed_delay { get; set; }

		/// <summary>
		/// Velocity and delay pass through unchanged; only the config is converted.
		/// </summary>
		public ShotConfiguration ToCurrentVersion() => new ShotConfiguration
		{
			config = config.ToCurrentShotVersion(),
			overflow = false,
			computed_velocity = computed_velocity,
			computed_delay = computed_delay,
		};
	}

	public class ShotConfiguration_1p1
	{
		public BaseShotConfiguration_1p1 config { get; set; }
		public int computed_velocity { get; set; }
		public int computed_delay { get; set; }

		public ShotConfiguration ToCurrentVersion() => new ShotConfiguration
		{
			config = config.ToCurrentShotVersion(),
			overflow = false,
			computed_velocity = computed_velocity,
			computed_delay = computed_delay,
		};
	}

	public class ShotConfiguration_1p2
	{
		public BaseShotConfiguration_1p2 config { get; set; }
		public int computed_velocity { get; set; }
		public int computed_delay { get; set; }

		public ShotConfiguration ToCurrentVersion() => new ShotConfiguration
		{
			config = config.ToCurrentShotVersion(),
			overflow = false,
			computed_velocity = computed_velocity,
			computed_delay = computed_delay,
		};
	}

	public class ShotConfiguration_1p3
	{
		public BaseShotConfiguration_1p3 config { get; set; }
		public int computed_velocity { get; set; }
		public int computed_delay { get; set; }

		public ShotConfiguration ToCurrentVersion() => new ShotConfiguration
		{
			config = config.ToCurrentShotVersion(),
			overflow = false,
			computed_velocity = computed_velocity,
			computed_delay = computed_delay,
		};
	}

	public class ShotConfiguration_1p4
	{
		public BaseShotConfiguration_1p4 config { get; set; }
		public int computed_velocity { get; set; }
		public int computed_delay { get; set; }

		public ShotConfiguration ToCurrentVersion() => new ShotConfiguration
		{
			config = config.ToCurrentShotVersion(),
			overflow = false,
			computed_velocity = computed_velocity,
			computed_delay = computed_delay,
		};
	}

	public class ShotConfiguration
	{
		public BaseShotConfiguration config { get; set; }
		/// <summary>
		/// Exists only in the current form; every upgrade path sets it to false.
		/// </summary>
		public bool overflow { get; set; }
		public int computed_velocity { get; set; }
		public int computed_delay { get; set; }
	}

	public class MapItemConfiguration_1p0
	{
		public int x { get; set; }
		public int y { get; set; }
		public int computed_velocity { get; set; }
		public int computed_delay { get; set; }

		/// <summary>
		/// Keeps the grid coordinates and computed values, and adds overflow as false.
		/// </summary>
		public MapItemConfiguration ToCurrentVersion() => new MapItemConfiguration
		{
			x = x,
			y = y,
			overflow = false,
			computed_velocity = computed_velocity,
			computed_delay = computed_delay,
		};
	}

	public class MapItemConfiguration
	{
		public int x { get; set; }
		public int y { get; set; }
		public bool overflow { get; set; }
		public int computed_velocity { get; set; }
		public int computed_delay { get; set; }
	}

	public class MapVersionConfiguration
	{
		public VersionConfiguration config { get; set; }
	}

	/// <summary>
	/// Map forms 1p0 through 1p4 differ only in their config type; all of them store items as
	/// MapItemConfiguration_1p0.
	/// </summary>
	public class MapConfiguration_1p0
	{
		public BaseMapConfiguration_1p0 config { get; set; }
		public Dictionary<string, MapItemConfiguration_1p0> items { get; set; }

		/// <summary>
		/// A null items dictionary stays null through ?.; otherwise each entry keeps its key and is
		/// upgraded on its own.
		/// </summary>
		public MapConfiguration ToCurrentVersion() => new MapConfiguration
		{
			config = config.ToCurrentMapVersion(),
			items = items?.ToDictionary(x => x.Key, x => x.Value.ToCurrentVersion()),
		};
	}

	public class MapConfiguration_1p1
	{
		public BaseMapConfiguration_1p1 config { get; set; }
		public Dictionary<string, MapItemConfiguration_1p0> items { get; set; }

		public MapConfiguration ToCurrentVersion() => new MapConfiguration
		{
			config = config.ToCurrentMapVersion(),
			items = items?.ToDictionary(x => x.Key, x => x.Value.ToCurrentVersion()),
		};
	}

	public class MapConfiguration_1p2
	{
		public BaseMapConfiguration_1p2 config { get; set; }
		public Dictionary<string, MapItemConfiguration_1p0> items { get; set; }

		public MapConfiguration ToCurrentVersion() => new MapConfiguration
		{
			config = config.ToCurrentMapVersion(),
			items = items?.ToDictionary(x => x.Key, x => x.Value.ToCurrentVersion()),
		};
	}

	public class MapConfiguration_1p3
	{
		public BaseMapConfiguration_1p3 config { get; set; }
		public Dictionary<string, MapItemConfiguration_1p0> items { get; set; }

		public MapConfiguration ToCurrentVersion() => new MapConfiguration
		{
			config = config.ToCurrentMapVersion(),
			items = items?.ToDictionary(x => x.Key, x => x.Value.ToCurrentVersion()),
		};
	}

	public class MapConfiguration_1p4
	{
		public BaseMapConfiguration_1p4 config { get; set; }
		public Dictionary<string, MapItemConfiguration_1p0> items { get; set; }

		public MapConfiguration ToCurrentVersion() => new MapConfiguration
		{
			config = config.ToCurrentMapVersion(),
			items = items?.ToDictionary(x => x.Key, x => x.Value.ToCurrentVersion()),
		};
	}

	public class MapConfiguration
	{
		public BaseMapConfiguration config { get; set; }
		/// <summary>
		/// Items are keyed by string, and each entry holds its x and y grid coordinates together
		/// with its computed values.
		/// </summary>
		public Dictionary<string, MapItemConfiguration> items { get; set; }
	}

	/// <summary>
	/// Extends the map grid with acquisition settings: amplification and averaging, separate
	/// transmitter and receiver selections for the 8x4 and 16x4 layouts, two float gates, a sensor
	/// pair, a metrology window and integer diagnostic gate bounds and amplitudes.
	/// </summary>
	public class MeasurementConfiguration : BaseMapConfiguration
	{
		public bool amplification { get; set; }
		public int ascan_averaging { get; set; }

		public int single_8x4_transmitter_column { get; set; }
		public int single_8x4_transmitter_row { get; set; }
		public int single_8x4_receiver_column { get; set; }
		public int single_8x4_receiver_row { get; set; }
		public int quadro_8x4_transmitter { get; set; }

		public int single_16x4_transmitter_column { get; set; }
		public int single_16x4_transmitter_row { get; set; }
		public int single_16x4_receiver_column { get; set; }
		public int single_16x4_receiver_row { get; set; }
		public int quadro_16x4_transmitter { get; set; }

		public float gate_first_from { get; set; }
		public float gate_first_to { get; set; }
		public float gate_first_level { get; set; }

		public float gate_second_from { get; set; }
		public float gate_second_to { get; set; }
		public float gate_second_level { get; set; }

		public int pair_8x4_sensor_column { get; set; }
		public int pair_8x4_sensor_row { get; set; }

		public int metrology_window_begin { get; set; }
		public int metrology_window_length { get; set; }

		public int diagnostic_gate_1_begin { get; set; }
		public int diagnostic_gate_1_end { get; set; }
		public int diagnostic_gate_2_begin { get; set; }
		public int diagnostic_gate_2_end { get; set; }
		public int diagnostic_gate_0_amplitude { get; set; }
		public int diagnostic_gate_1_amplitude { get; set; }
		public int diagnostic_gate_2_amplitude { get; set; }
		public int diagnostic_gate_1_amplitude_delta { get; set; }
	}
}
