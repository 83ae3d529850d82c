/*
 * Formats messages for the diagnostics console. Each message is prefixed with a UTC time down to
 * ten-thousandths of a second, coloured by a category index, and appended to the console view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;

namespace MiraNeoDiagnostics
{
    internal class ConsoleController
    {
        public ConsoleController()
        {
        }

        private ConsoleViewModel _viewModel = new ConsoleViewModel();

        /// <summary>
        /// A brush's position in this list is its category number; for example, 1 is light green
        /// and 2 is light gray.
        /// </summary>
        private List<Brush> _categories = new List<Brush>() {
            Brushes.White,
            Brushes.LightGreen,
            Brushes.LightGray,
            Brushes.LightPink,
            Brushes.LightCyan,
            Brushes.LightSkyBlue
        };

        public WPFShared.ViewModelBase GetViewModel()
        {
            return _viewModel;
        }

        public void AddToConsole(string message, int category = 0)
        {
            try
            {
                Brush brush = _categories.FirstOrDefault();
                // An out-of-range category, such as 7 or -1, keeps the first brush, which is
                // white.
                if (_categories.Count > category && category >= 0)
                {
                    brush = _categories[category];
                }
                _viewModel.AddEntryToConsoleOutput(
                    new OutputEntity($"{DateTime.UtcNow:HH:mm:ss:ffff}: {message}", brush)
                );
            }
            catch (Exception e)
            {
                // Errors are traced as warnings rather than thrown, so callers are never
                // interrupted.
                Trace.TraceWarning("ConsoleController: " + e.Message);
            }
        }
    }
}
