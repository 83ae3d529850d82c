/*
 * Maps a nullable battery percentage to the pack URI of a status image for WPF binding. A null
 * level gives the "none" image. Any other level is scaled down to one of ten images numbered 0 to
 * 9.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Microsoft.CSharp;
using MiraNeoParameters;

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Статус батареии конвертированный в имя файла с картинкой (динамического контрола)
    /// </summary>
    public class BatteryStatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value stays null here. A boxed value that is not an int makes this cast
            // throw.
            int? val = (int?)value;

            return GetBatteryImage(val);
        }

        protected string GetBatteryImage(int? level)
        {
            if (level == null)
            {
                return "/MiraNeoGuiBasic;component/Battery/Images/Status_Battery_None.png";
            }
            else
            {
                // Divides by ten and rounds to the nearest whole number, with midpoints going to
                // even. For example, 37 gives 3.7 and becomes 4, 45 becomes 4, and 55 becomes 6. A
                // level of 100 gives 10, which the upper clamp lowers to 9.
                int index = (int)Math.Round(level.Value / 10f);

                // Negative levels are clamped to the lowest image.
                if (index < 0)
                {
                    index = 0;
                }

                if (index > 9)
                {
                    index = 9;
                }

                return $"/MiraNeoGuiBasic;component/Battery/Images/Status_Battery_{index}.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
