/*
 * Plain serializable window state and size with no logic; all three values start at 0.
 */
using System;

namespace MiraNeoParameters
{
    [Serializable]
    public class WindowSettings
    {
        #region Public Properties

        public int window_state { get; set; }

        public int window_width { get; set; }

        public int window_height { get; set; }

        #endregion
    }
}
