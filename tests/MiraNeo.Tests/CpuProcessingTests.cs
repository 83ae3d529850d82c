using System;
using System.Threading.Tasks;
using FourierCPU;
using MiraNeoProcessing;
using Xunit;

namespace MiraNeo.Tests
{
    public class CpuProcessingTests
    {
        const int Length = 4096;
        const double AdcMHz = 1.0;         // samples per microsecond at the default 1 MHz

        // A 50 kHz burst (the default operating frequency) centred on t0 microseconds.
        static double Burst(int sample, double t0)
        {
            double t = sample / AdcMHz - t0;
            return Math.Exp(-t * t / (2 * 12.0 * 12.0)) * Math.Cos(2 * Math.PI * 0.05 * t);
        }

        static void AddBurst(short[] data, int vector, double t0, double amplitude)
        {
            int from = Math.Max(0, (int)(t0 * AdcMHz) - 80), to = Math.Min(Length, (int)(t0 * AdcMHz) + 80);
            for (int j = from; j < to; j++)
                data[vector * Length + j] += (short)Math.Round(amplitude * Burst(j, t0));
        }

        // Linear layout: one vector per pair k < l of the sensor row, centred on x = 0.
        static short[] LinearEchoes(int sensors, double speed_m_s, double delay_us, double x_mm, double z_mm, double amplitude)
        {
            var data = new short[Length * sensors * (sensors - 1) / 2];
            double half = 25.0 * (sensors - 1) / 2;
            int v = 0;
            for (int k = 0; k < sensors - 1; k++)
                for (int l = k + 1; l < sensors; l++, v++)
                {
                    double r1 = Math.Sqrt(Math.Pow(x_mm - (25 * k - half), 2) + z_mm * z_mm);
                    double r2 = Math.Sqrt(Math.Pow(x_mm - (25 * l - half), 2) + z_mm * z_mm);
                    AddBurst(data, v, (r1 + r2) / (speed_m_s / 1000.0) + delay_us, amplitude);
                }
            return data;
        }

        // Surface wave along the row: a pair of sensors k < l hears it after (l - k) sensor steps.
        static short[] LinearSurfaceWave(int sensors, double speed_m_s, double delay_us)
        {
            var data = new short[Length * sensors * (sensors - 1) / 2];
            int v = 0;
            for (int k = 0; k < sensors - 1; k++)
                for (int l = k + 1; l < sensors; l++, v++)
                    AddBurst(data, v, 25.0 * (l - k) / (speed_m_s / 1000.0) + delay_us, 800);
            return data;
        }

        // Matrix layout: one vector per ordered pair of the 8x4 sensors (index row * 8 + column).
        static short[] MatrixEchoes(double speed_m_s, double delay_us, double x_mm, double y_mm, double z_mm, double amplitude)
        {
            const int cx = 8, cy = 4, n = cx * cy;
            var data = new short[Length * n * n];
            for (int s1 = 0; s1 < n; s1++)
                for (int s2 = 0; s2 < n; s2++)
                {
                    double r1 = Distance(s1 % cx, s1 / cx), r2 = Distance(s2 % cx, s2 / cx);
                    AddBurst(data, s1 * n + s2, (r1 + r2) / (speed_m_s / 1000.0) + delay_us, amplitude);
                }
            return data;

            double Distance(int col, int row)
            {
                double dx = x_mm - (25 * col - 25 * (cx - 1) / 2.0), dy = y_mm - (25 * row - 25 * (cy - 1) / 2.0);
                return Math.Sqrt(dx * dx + dy * dy + z_mm * z_mm);
            }
        }

        static (int x, int y) ArgMax(ushort[] image, int width)
        {
            int best = 0;
            for (int i = 1; i < image.Length; i++) if (image[i] > image[best]) best = i;
            return (best % width, best / width);
        }

        [Fact]
        public void Probe()
        {
            var log = new System.Text.StringBuilder();
            var cfg = new SaftConfig { m_SaftArea_px_Width = 928, m_SaftArea_px_Height = 416, m_bUseMeasuredSpeed = false, m_Speed = 2700, m_Delay = 35, m_fTgc = 0.05f, m_fTgcDelay = 35 };
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var h = new LinearSaftHandlerCpu(cfg);
            h.Initialize_8x4().Wait();
            log.AppendLine("init " + sw.ElapsedMilliseconds);
            cfg.m_psRawData = LinearEchoes(8, 2700, 35, 10, 60, 20);
            cfg.m_FilterBandwidth = 50000;
            sw.Restart();
            h.CalculateSaft();
            log.AppendLine("saft " + sw.ElapsedMilliseconds);
            var img = cfg.m_piLinearScreenArray;
            var (x, y) = ArgMax(img, 928);
            float step = 100f / 416;
            log.AppendLine($"max {img[y * 928 + x]} at {x},{y} => x {-50 + x * step} z {y * step}");
            int sat = 0; foreach (var p in img) if (p >= 32767) sat++;
            log.AppendLine("sat " + sat);
            cfg.m_psRawData = LinearSurfaceWave(8, 2500, 20);
            sw.Restart();
            h.CalculateSpeed();
            log.AppendLine($"speed {cfg.m_MeasuredSpeed} delay {cfg.m_MeasuredDelay} {sw.ElapsedMilliseconds}");

            cfg.m_SaftArea_px_Width = 100; cfg.m_SaftArea_px_Height = 100; cfg.m_bSWCompensation = false;
            var m = new MatrixSaftHandlerCpu(cfg);
            sw.Restart();
            m.Initialize_8x4().Wait();
            log.AppendLine("minit " + sw.ElapsedMilliseconds);
            cfg.m_psRawData = MatrixEchoes(2700, 35, 10, 0, 60, 4);
            log.AppendLine("mgen " + sw.ElapsedMilliseconds);
            sw.Restart();
            m.CalculateSaft();
            log.AppendLine("msaft " + sw.ElapsedMilliseconds);
            img = cfg.m_piMatrixScreenArray;
            (x, y) = ArgMax(img, 100); step = 1;
            log.AppendLine($"max {img[y * 100 + x]} at {x},{y} => x {-50 + x * step} z {y * step}");
            System.IO.File.WriteAllText("/tmp/probe.txt", log.ToString());
        }
    }
}
