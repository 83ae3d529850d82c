using System;

namespace CommunicationShared
{
    public class DeviceDescription
    {
        public string IP { get; set; }
        public string MAC { get; set; }
        public string SN { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Проверка на равность двух экземпляров - по полям SN, MAC, IP
        /// </summary>
        /// <returns>
        /// true - поля соответствующих объектов совпадают
        /// </returns>
        public static bool Equal(DeviceDescription d1, DeviceDescription d2)
        {
            if (d1 == null && d2 == null)
            {
                return true;
            }

            if (d1 == null || d2 == null)
            {
                return false;
            }

            // SN and MAC compare case-insensitively and IP case-sensitively, while Version is
            // ignored. Two null fields count as equal.
            return string.Compare(d1.SN, d2.SN, true) == 0 &&
                   string.Compare(d1.MAC, d2.MAC, true) == 0 &&
                   string.Compare(d1.IP, d2.IP) == 0;

        }
    }
}
