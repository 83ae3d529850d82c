/*
 * Maps whole world coordinates in a visible range to pixel offsets. Each integer from
 * ceil(minimum) to floor(maximum) becomes round((value - minimum) * pixelRange / (maximum -
 * minimum)). The ruler variant also labels every value divisible by 5, negatives included, while
 * the grid variant returns only positions.
 */
using System;
using System.Collections.Generic;

namespace MapGridControlLibrary
{
    public class MapGridScaleTickGenerator
    {
        // generates scale ruler tick positions and point labels for desired position and pixel precision
        public void GenerateRuleTicksAndLables(int pixelRange, double minimum, double maximum, out List<int> tickPositionsPixel, out List<int> labelPositionPixel, out List<string> tickLabels)
        {
            tickPositionsPixel = new List<int>();
            labelPositionPixel = new List<int>();
            tickLabels = new List<string>();

            // An inverted or near-zero range yields empty lists, which also avoids dividing by
            // zero. For example, 100 pixels over -0.5 to 9.5 gives ticks for 0 through 9 at 5, 15,
            // ..., 95, and labels 0 and 5 at 5 and 55.
            if (maximum < minimum || maximum - minimum < 1e-20)
                return;

            int iminimum = (int)Math.Ceiling(minimum);
            int imaximum = (int)Math.Floor(maximum);
            double delx = pixelRange / (maximum - minimum);

            int range = imaximum - iminimum;
            
            for (int i = 0; i <= range; ++i)
            {
                int pos = iminimum + i;
                int spos = (int)Math.Round((pos - minimum) * delx);

                tickPositionsPixel.Add(spos);
                if (pos % 5 == 0)
                {
                    labelPositionPixel.Add(spos);
                    tickLabels.Add(pos.ToString());
                }
            }
        }

        // generates positions of ticks for chart grid
        public void GenerateGridTicks(int pixelRange, double minimum, double maximum, out List<int> tickPositionsPixel)
        {
            tickPositionsPixel = new List<int>();

            if (maximum < minimum || maximum - minimum < 1e-20)
                return;

            int iminimum = (int)Math.Ceiling(minimum);
            int imaximum = (int)Math.Floor(maximum);
            double delx = pixelRange / (maximum - minimum);

            // If no integer lies in the range, such as 2.2 to 2.8, range is -1 and the list stays
            // empty.
            int range = imaximum - iminimum;

            for (int i = 0; i <= range; ++i)
            {
                int pos = (int)Math.Round((iminimum + i - minimum) * delx);
                tickPositionsPixel.Add(pos);
            }
        }
    }
}
