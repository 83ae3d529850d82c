// Stand-in for the probe hardware: computes the samples of one transmitter/receiver pair from a
// simple synthetic echo (a back wall and one point reflector) instead of a real measurement.
using System;

namespace DeviceEmulator
{
    public class EchoSynthesizer
    {
        /// <summary>Distance between neighbouring sensors of one row, in mm.</summary>
        public double Pitch_mm { get; set; } = 30;

        /// <summary>Sound velocity of the test object, in m/s (= mm/ms).</summary>
        public double Velocity_m_per_s { get; set; } = 2500;

        public double BackWallDepth_mm { get; set; } = 300;

        public double ReflectorX_mm { get; set; } = 120;

        public double ReflectorDepth_mm { get; set; } = 150;

        /// <summary>Centre frequency of the transmitted pulse, in Hz.</summary>
        public double PulseFrequency_Hz { get; set; } = 50000;

        /// <summary>
        /// One vector of `length` samples for a pulse sent at sensor `tx` and received at sensor
        /// `rx` of one row, sampled at `sampleRate_Hz`. Amplitudes stay within the 12-bit range.
        /// </summary>
        public short[] Vector(int tx, int rx, int length, int sampleRate_Hz)
        {
            double xTx = tx * Pitch_mm;
            double xRx = rx * Pitch_mm;
            double half = (xRx - xTx) / 2;

            // Mirror path over the back wall, and the path over the reflector (mm).
            double pathWall = 2 * Math.Sqrt(BackWallDepth_mm * BackWallDepth_mm + half * half);
            double pathReflector = Distance(xTx, ReflectorX_mm, ReflectorDepth_mm) + Distance(xRx, ReflectorX_mm, ReflectorDepth_mm);

            var result = new short[length];
            Add(result, pathWall, 1200, sampleRate_Hz);
            Add(result, pathReflector, 1800, sampleRate_Hz);
            return result;
        }

        private static double Distance(double x, double xr, double zr)
        {
            return Math.Sqrt((x - xr) * (x - xr) + zr * zr);
        }

        /// <summary>
        /// Adds a Gaussian-windowed sine burst arriving after `path_mm`, weakened with the path
        /// length.
        /// </summary>
        private void Add(short[] vector, double path_mm, double amplitude, int sampleRate_Hz)
        {
            double t0 = path_mm / 1000.0 / Velocity_m_per_s;           // s
            double tau = 1.5 / PulseFrequency_Hz;                       // s
            double a = amplitude * 300.0 / Math.Max(path_mm, 300.0);
            int from = Math.Max(0, (int)((t0 - 3 * tau) * sampleRate_Hz));
            int to = Math.Min(vector.Length, (int)((t0 + 3 * tau) * sampleRate_Hz) + 1);
            for (int i = from; i < to; i++)
            {
                double t = (double)i / sampleRate_Hz - t0;
                double v = vector[i] + a * Math.Exp(-(t / tau) * (t / tau)) * Math.Sin(2 * Math.PI * PulseFrequency_Hz * t);
                vector[i] = (short)Math.Max(-2047, Math.Min(2047, Math.Round(v)));
            }
        }
    }
}
