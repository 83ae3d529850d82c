using System;
using System.Collections.Generic;
using System.Linq;

namespace Rules
{
    /******************
    
    This class is used for automatically placing 'Ticks' on a
    gauge. The automatic tick placement uses methods from Paul Heckberts 'Nice Numbers'
    algorithm, described in 'Graphics Gems' (ed. Andrew Glassner) 1990.

    The class can be used to create even scalings/tickmarkings on an axis.
    If the maximum and minimum parameters you provide does not work with even spacing of the 
    ticks you want, a new more optimal tick interval can be computed using the CalculateTickSpacing method.

    The class is given a length in pixels that the control will be drawn in,
    and a 'world' min and max which make up the minima and maxima of the 'real' axis. The 'byProduct' of the tick 
    generation algorithm are the number of ticks to be drawn, and the spacing in between them.
    Access to tick spacing in pixels, and 'world' is avaible, aswell as the labels that match each tick.

    ******************/

    public class ScaleTickGenerator
    {
        /// <summary>
        /// Generates evenly spaced, rounded tick values for a range and maps them to pixel
        /// positions.
        /// </summary>
        List<double> _tickPositions_world = new List<double>();
        List<string> _tickLabels = new List<string>();
        List<int> _tickPositions_px = new List<int>();
        /// <summary>
        /// Preferred gap between ticks; 500 pixels at the default of 50 gives about 10 ticks.
        /// </summary>
        protected int _spaceBetweenTicks_px = 50;
        public List<double> TickPositions
        {
            get
            {
                // Returns a copy under the lock, so callers can enumerate it while another
                // recompute runs.
                List<double> list = new List<double>();
                lock (_locker)
                {
                    list.AddRange(_tickPositions_world);
                }
                return list;
            }
        }
        /// <summary>
        /// Unlike TickPositions, this returns the live list without locking.
        /// </summary>
        public List<string> TickLabels { get { return _tickLabels; } }
        public int SpaceBetweenTicks
        {
            get
            {
                return _spaceBetweenTicks_px;
            }
            set
            {
                _spaceBetweenTicks_px = value;
            }
        }

        object _locker = new object();

        public void CalculateTickSpacing(int pixelRange, double minimum, double maximum, bool usingNiceMinMax = false)
        {
            lock (_locker)
            {
                Calculate(pixelRange, minimum, maximum,usingNiceMinMax);
            }
        }

        void Calculate(int pixelRange, double minimum, double maximum, bool usingNiceMinMax)
        {
            double niceMinimum = minimum;
            double niceMaximum = maximum;
            int numberOfTicks = 0;

            // results
            double tickInterval = CalculateNiceMinMax(pixelRange, ref niceMinimum, ref niceMaximum, out numberOfTicks); //how often do you want a new tick?

            // check arguments
            if (usingNiceMinMax == true)
            {
                GenerateTickLabels(minimum, maximum, tickInterval);
            }
            else
            {
                //using real min max

                // extend nice min/max
                if (tickInterval > 0.0)
                {
                    if (minimum < maximum)
                    {
                        // Nice min and max round outward, so they are stepped back inward by whole
                        // intervals until every tick lies inside the real range; for a range of 30
                        // to 250 with step 50 this gives ticks 50 to 250.
                        while (niceMinimum < minimum)
                            niceMinimum += tickInterval;
                        while (niceMaximum > maximum)
                            niceMaximum -= tickInterval;
                    }
                    else
                    {
                        // For a decreasing range the same trimming runs in the opposite direction.
                        while (niceMinimum > minimum)
                            niceMinimum -= tickInterval;
                        while (niceMaximum < maximum)
                            niceMaximum += tickInterval;
                    }
                }

                GenerateTickLabels(niceMinimum, niceMaximum, tickInterval);
            }

            // set up some return values in case of exit
            if (tickInterval == 0.0)
            {
                _tickPositions_world.Clear();
                _tickLabels.Clear();
                _tickPositions_world.Add(niceMinimum);
                _tickLabels.Add(string.Format("{0:0.#}", Math.Round(niceMinimum, 6)));
                return;
            }
        }

        double CalculateNiceMinMax(int pixelRange, ref double min, ref double max, out int numberOfTicks)
        {
            numberOfTicks = 0;

            ////normalize the minima and maxima
            if (min == max)
            {
                if (Math.Abs(min) < 0.00000000000000000001 && Math.Abs(max) < 0.00000000000000000001)
                {
                    min = -0.01;
                    max = 0.01;
                }
                else
                {
                    // For a negative value this swaps the direction, e.g. -10 becomes -9.5 to
                    // -10.5, so the range turns decreasing.
                    min = min * 0.95;
                    max = max * 1.05;
                }
            }
            else if (Math.Abs(max - min) < 0.00000000000000000001)
            {
                min = min * 0.95;
                max = max * 1.05;
            }

            //calculate the range of the data, and do a simple check
            double range = max - min;
            bool decreasing = false;
            // The range may run backwards; the sign is remembered so rounding can go outward in
            // the right direction.
            if (range < 0.0)
            {
                decreasing = true;
                range *= -1.0;
            }


            //we want to fit as many ticks on the pixelRange as possible, but they must not be 'too close' together
            //by numberOfTicks * spaceBetweenTicks_px = pixelRange, we get how many ticks will be used, where spaceBetweenTicks_px is our 'preferred spacing'
            numberOfTicks = FloatToInt((float)pixelRange / (float)_spaceBetweenTicks_px); 
            // Less than one preferred gap of pixels gives no ticks; the zero step makes the caller
            // fall back to a single tick.
            if (numberOfTicks == 0) 
                return 0.0;

            //this is approximately how frequently we will need to display a tick.
            //if the data range is 30 - 250, and we are using 10 ticks, we will need every 22  units to have a tick.

            double rangePerTick = (range / numberOfTicks);

            //we don't want to use a tick spacing of '22', we want something more 'normal'. This where we round the 
            //number up to find a better match.
            //first we find the exponent of the number,  base 10/ decimal lg(x) gives use 1.34 or whatever we get by putting the value into a calculator with a lg() button
            //we know then to get 10 ^1 = 10, so the exponent is 1. 
            int exponent = (int)Math.Floor(Math.Log10(rangePerTick));

            //we then work out the floating point of the number by dividing it by 10^exponent. A value like 45 will become '4.5', 231 will become '2.31'.
            double fraction = rangePerTick * Math.Pow(10, -exponent);

            //we now have a number between 1 and 10. We will use Paul Heckberts method, which maintains that the tickmark spacings should start
            //at one of three values: 1, 2 or 5; simples.

            //we first 'massage' the fractional part down to one of those numbers. We are rounding up to the nearest number here.

            double fractionalPart = NiceNumber(fraction, true);

            //and we convert our number back again to something more 'human readable'.
            fractionalPart *= Math.Pow(10, exponent);

            //now we just tidy up the min and max values.

            if (decreasing == true)
            {
                // Rounding stays outward for decreasing ranges: min rounds up and max rounds down.
                min = Math.Ceiling(min / fractionalPart) * fractionalPart;
                max = Math.Floor(max / fractionalPart) * fractionalPart;
            }
            else
            {
                min = Math.Floor(min / fractionalPart) * fractionalPart;
                max = Math.Ceiling(max / fractionalPart) * fractionalPart;
            }


            double niceRange = (max - min);
            numberOfTicks = (int)Math.Floor(niceRange / fractionalPart) + 1;
            return fractionalPart;
        }

        int FloatToInt(double x)
        {
            // Adds 1/256 toward the sign before truncating, so values a hair under a whole number
            // such as 2.9999 still count as 3.
            float ROUNDING_FACTOR = 1.0F / 256.0F;
            double f = x >= 0 ? ROUNDING_FACTOR : -ROUNDING_FACTOR;
            return (int)(x + f);
        }

        double NiceNumber(double n, bool roundUp)
        {
            if (roundUp)
            {
                if (n <= 1.0)
                {
                    return 1.0;
                }
                if (n <= 2.0)
                {
                    return 2.0;
                }
                else if (n <= 5.0)
                {
                    return 5.0;
                }
                else
                {
                    return 10.0;
                }
            }
            else
            {
                // Without rounding up, the nearest of 1, 2, 5 and 10 is chosen instead; only the
                // rounding-up branch is used here.
                if (n < 1.5)
                {
                    return 1.0;
                }
                else if (n <= 3.0)
                {
                    return 2.0;
                }
                else if (n <= 7.0)
                {
                    return 5.0;
                }
                else
                {
                    return 10.0;
                }
            }

        }

        private void GenerateTickLabels(double min, double max, double tickInterval)
        {
            _tickPositions_world.Clear();
            _tickLabels.Clear();

            // figure out directionality
            double direction = max > min ? 1.0 : -1.0;
            double delta = (max - min) * direction;
            int numberOfTicks = FloatToInt(delta / tickInterval);
            string fmt = "{0:0.#}";
            // Tick count is capped at 201 so a tiny step cannot flood the lists.
            for (int i = 0; i <= numberOfTicks && i<200; i++)
            {
                double pos = min + i * direction * tickInterval;
                _tickPositions_world.Add(pos);
                // Labels are rounded to 6 places, then shown with at most one decimal digit.
                _tickLabels.Add(String.Format(fmt, Math.Round(pos, 6)));
            }
        }

        public List<int> GetTickSpacingInPixels(int pixelRange, double minimum, double maximum)
        {
            double range = maximum - minimum;
            // A zero range would make this ratio infinite.
            double ratio = (double)pixelRange / range;
            int nticks = _tickPositions_world.Count;
            _tickPositions_px.Clear();
            for (int i = 0; i < nticks; i++)
            {
            	// Pixel offsets are measured from the real minimum, so trimmed ticks land at their
            	// true place on the axis.
            	int x = FloatToInt((_tickPositions_world[i] - minimum) * ratio);
                _tickPositions_px.Add(x);
            }
            return _tickPositions_px;
        }
    }
}
