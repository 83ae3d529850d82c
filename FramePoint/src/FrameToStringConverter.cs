using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace FramePoint
{
    public static class FrameToStringConverter
    {
        public static Frame ToFrame(string text)
        {
            // Null or empty text gives a zero pose, while text without exactly six numbers gives
            // null.
            if (string.IsNullOrEmpty(text))
                return new Frame();

            // gets all decimal numbers
            MatchCollection matches = Regex.Matches(text, @"[-+]?[0-9]*\.?[0-9]+", RegexOptions.IgnoreCase);
            if (matches.Count == 6)
            {
                return new Frame(Parse(matches[0].Value), Parse(matches[1].Value),
                    Parse(matches[2].Value), Parse(matches[3].Value),
                    Parse(matches[4].Value), Parse(matches[5].Value));
            }

            return null;
        }

        // Handle decimal separator
        private static double Parse(string s)
        {
            // Each number is rewritten to use only the current culture's separator before parsing,
            // so both 1.5 and 1,5 read as one and a half.
            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.CompareTo(".") == 0)
            {
                s = s.Replace(",", ".");
            }
            else
            {
                s = s.Replace(".", ",");
            }
            return Double.Parse(s);
        }

        // NOTE: if a decimal separator is for example a comma but the parsing is trying to parse the numbers with dot as decimal separator an exception will be thrown
        // Thus the string that is passed as a result of this function will be in the format for example: {X 0.0, Y 1.0, Z 2.0, A 0, B 0, C 0}
        public static string ToString(Frame frame)
        {
            // Invariant culture with three decimals, so the output always uses dots and ToFrame
            // reads it back on any culture.
            return String.Format(CultureInfo.InvariantCulture, "{{X {0:0.000}, Y {1:0.000}, Z {2:0.000}, A {3:0.000}, B {4:0.000}, C {5:0.000}}}", frame.X,
                frame.Y, frame.Z, frame.A, frame.B, frame.C);
        }
    }
}
