/*
 * Plain serializable bag of application settings with no logic, one property per setting.
 * Properties in the first region have no initializer, so a new instance starts them at 0 or false.
 * The second region's initializers give non-zero defaults, which a deserializer that constructs
 * the object first keeps for any entry missing from its input.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class AppParametersConfiguration
    {
        #region Public Properties

        public int language { get; set; }

        public int measure_units { get; set; }

        public int cursor_type { get; set; }

        public bool farm_visibility { get; set; }

        public int ascan_representatin { get; set; }

        public int ascan_algorthm { get; set; }

        public int metrology_algorithm { get; set; }

        public int map_size_x { get; set; }

        public int map_size_y { get; set; }

        public int map_direction { get; set; }

        public int map_compound { get; set; }

        public bool laser { get; set; }

        public bool sound_daq { get; set; }

        public bool save_screenshot { get; set; }

        public int access_point_type { get; set; }

        public bool is_access_point_turn_on { get; set; }

        public int configuration_type { get; set; }

        #endregion

        #region Default Public Properties

        /// <summary>
        /// These defaults apply only at construction, and any later assignment, including one from
        /// loaded data, replaces them.
        /// </summary>
        public int main_state { get; set; } = 1; 

        public int ascan_view { get; set; } = 1;

        public bool tgc_visibility { get; set; } = true;

        public int axis_position { get; set; } = 1;

        public int ascan_range { get; set; } = 1024;

        public float ascan_repetition  { get; set; } = 15;

        public string data_path { get; set; } = @"C:\MIRANEO";

        public string access_point_subnet { get; set; } = "192.168.1.";

        public string access_point_ssid { get; set; } = "DIRECT-00000000";

        public string access_point_password { get; set; } = "00000000";

        public string device_master { get; set; } = "";

        public string device_slave { get; set; } = "";

        #endregion
    }
}
