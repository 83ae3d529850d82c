/*
 * Runs the CPU SAFT reconstruction end to end on synthetic probe data, then checks a few of its
 * building blocks. Echoes from one point reflector at x = 10 mm, z = 150 mm are written as
 * Gaussian-windowed bursts into the raw vector layouts. Parameters builds a configuration, and
 * Process feeds the data through CpuSectorProcessing via the ShotData container and waits for the
 * computed event. Brightest turns the strongest pixel's index back into millimetres for comparison
 * with the reflector. The remaining tests cover float-to-ushort clamping, the CPU Fourier round
 * trip and the A-scan envelope.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FourierCPU;
using LicensingEngine;
using MiraNeoParameters;
using MiraNeoProcessing;
using MiraNeoSectorProcessing;
using ProcessingInterfaces;
using Xunit;

namespace MiraNeo.Tests
{
    public class CpuProcessingTests
    {
        /// <summary>
        /// Every synthetic vector has this many samples, so vector v starts at index v * Length.
        /// </summary>
        const int Length = 4096;    // samples a vector, at the default 1 MHz: one a microsecond
        const double X = 10, Z = 150; // the reflector, mm

        /// <summary>
        /// SectorProcessing takes the CPU handlers only with bShader off, which a derived class sets;
        /// the image is made smaller than the program's 928x416 to keep the matrix run short.
        /// </summary>
        class CpuSectorProcessing : SectorProcessing
        {
            /// <summary>
            /// Width and height replace the SAFT area in pixels. Brightest divides the window by
            /// the same height, so each test passes identical sizes to both.
            /// </summary>
            public CpuSectorProcessing(ParameterSet config, int width, int height) : base(config)
            {
                bShader = false;
                _saftConfig.m_SaftArea_px_Width = width;
                _saftConfig.m_SaftArea_px_Height = height;
            }
        }

        /// <summary>
        /// Stands in for the device data container. The processing copies speed and raw samples out
        /// through the Get methods and hands back the image and the computed overflow, velocity and
        /// delay.
        /// </summary>
        class ShotData : ISectorDataContainer
        {
            public short[] Speed, Raw;
            public ushort[] Image;
            public bool Overflow;
            public int Velocity, Delay;

            public void GetSpeedData(short[] array) => Array.Copy(Speed, array, Speed.Length);
            public void GetRawData(short[] array) => Array.Copy(Raw, array, Raw.Length);
            /// <summary>
            /// The image is cloned, so the test keeps its own copy after the processing is
            /// disposed.
            /// </summary>
            public void SetRecData(ushort[] array) => Image = (ushort[])array.Clone();
            public void SetComputedValues(bool ovf, int velocity, int delay) { Overflow = ovf; Velocity = velocity; Delay = delay; }
        }

        static ParameterSet Parameters(ConfigurationTypeEnum type)
        {
            var config = new ParameterSet { FeaturesContainer = new FeaturesContainer(FeatureType.None) };
            config.CreateParameters();
            // Enumerated items hold no value until one is set, as ParameterConfig does for a shot.
            config.VectorLength.SetDefaultValue();
            config.ImageQuality.SetDefaultValue();
            config.ImageSmoothing.SetDefaultValue();
            config.MatrixStep.SetDefaultValue();
            // The configuration type chooses the sensor array, 8x4 or 16x4 in these tests.
            config.ConnectionConfiguration.SetNewConfigurationType(type);
            config.SectorZoom.SetNewValue(1);   // 208 mm deep, 464 mm wide, from -232 mm
            return config;
        }

        static ShotData Process(ParameterSet config, ArrayModeEnum mode, int width, int height, ShotData shot)
        {
            // The using blocks dispose the processing and the wait handle even when an assertion
            // fails.
            using (var processing = new CpuSectorProcessing(config, width, height) { DataContainer = shot })
            using (var done = new ManualResetEventSlim())
            {
                // Initialization is waited on synchronously so that processing starts only once it
                // is complete.
                processing.InitializeSaft().Wait();
                // Both completion events are hooked so that one wait serves linear and matrix
                // runs. They are attached before DoProcessingCurrent so a quick result is not
                // missed.
                processing.LinearSaftComputedEvent += done.Set;
                processing.MatrixSaftComputedEvent += done.Set;
                processing.DoProcessingCurrent(mode, config.ConnectionConfiguration.ConfigurationType, false);
                // The timeout makes a stalled run fail the test instead of hanging it.
                Assert.True(done.Wait(180000));
            }
            return shot;
        }

        // A 50 kHz burst (the default operating frequency) centred on t0 microseconds.
        static double Burst(int sample, double t0)
        {
            // t counts samples, which are µs at 1 MHz. The Gaussian has a standard deviation of 12
            // samples, and the cosine repeats every 1/0.05 = 20 samples. At t = 0 the value is 1;
            // at t = 5 the cosine is cos(π/2) = 0.
            double t = sample - t0;
            return Math.Exp(-t * t / (2 * 12.0 * 12.0)) * Math.Cos(2 * Math.PI * 0.05 * t);
        }

        static void AddBurst(short[] data, int vector, double t0, double amplitude)
        {
            // Only about ±80 samples around the truncated t0 are written, over six standard
            // deviations, clamped to the vector. Bursts are added, so overlapping ones in a vector
            // sum.
            for (int j = Math.Max(0, (int)t0 - 80); j < Math.Min(Length, (int)t0 + 80); j++)
                data[vector * Length + j] += (short)Math.Round(amplitude * Burst(j, t0));
        }

        // Linear layout: one vector per pair k < l of the sensor row, the row centred on x = 0.
        static short[] LinearEchoes(int sensors, double speed_m_s, double delay_us, double amplitude)
        {
            // n sensors give n(n-1)/2 unordered pairs. For example, 8 sensors give 28 vectors, the
            // Raw size used in the speed-pass test.
            var data = new short[Length * sensors * (sensors - 1) / 2];
            // Sensors are 25 mm apart, and half centres the row. With 8 sensors it is 87.5 mm, so
            // sensor 0 sits at -87.5 mm and sensor 7 at 87.5 mm.
            double half = 25.0 * (sensors - 1) / 2;
            int v = 0;
            for (int k = 0; k < sensors - 1; k++)
                for (int l = k + 1; l < sensors; l++, v++)
                {
                    double r1 = Math.Sqrt(Math.Pow(X - (25 * k - half), 2) + Z * Z);
                    double r2 = Math.Sqrt(Math.Pow(X - (25 * l - half), 2) + Z * Z);
                    // The arrival time is the two-way path in mm divided by the speed in mm/µs,
                    // plus the delay. At 2600 m/s (2.6 mm/µs), a 300 mm path arrives at about 115
                    // µs, then 35 µs is added.
                    AddBurst(data, v, (r1 + r2) / (speed_m_s / 1000.0) + delay_us, amplitude);
                }
            return data;
        }

        // Surface wave along the row: the pair k < l hears it after (l - k) sensor steps.
        static short[] LinearSurfaceWave(int sensors, double speed_m_s, double delay_us)
        {
            var data = new short[Length * sensors * (sensors - 1) / 2];
            int v = 0;
            for (int k = 0; k < sensors - 1; k++)
                for (int l = k + 1; l < sensors; l++, v++)
                    AddBurst(data, v, 25.0 * (l - k) / (speed_m_s / 1000.0) + delay_us, 800);
            return data;
        }

        // Matrix layout: one vector per ordered pair of the 8x4 sensors (sensor = row * 8 + column).
        static short[] MatrixEchoes(double speed_m_s, double delay_us, double amplitude)
        {
            const int cx = 8, cy = 4, n = cx * cy;
            // 32 sensors give 32 * 32 = 1024 ordered vectors, including each sensor paired with
            // itself.
            var data = new short[Length * n * n];
            for (int s1 = 0; s1 < n; s1++)
                for (int s2 = 0; s2 < n; s2++)
                    AddBurst(data, s1 * n + s2, (Distance(s1) + Distance(s2)) / (speed_m_s / 1000.0) + delay_us, amplitude);
            return data;

            double Distance(int s)
            {
                // Columns are centred like the linear row, -87.5 to 87.5 mm, and the four rows sit
                // at -37.5 to 37.5 mm. The reflector lies at y = 0, so dy is just the row offset.
                double dx = X - (25 * (s % cx) - 87.5), dy = 25 * (s / cx) - 37.5;
                return Math.Sqrt(dx * dx + dy * dy + Z * Z);
            }
        }

        // Position in mm of the brightest pixel: x from the window's left edge, z from the surface.
        static (double x, double z) Brightest(ushort[] image, int width, int height, ParameterSet config)
        {
            int best = 0;
            // Ties keep the first index, because only a strictly larger value replaces best.
            for (int i = 1; i < image.Length; i++) if (image[i] > image[best]) best = i;
            // The peak must be well above zero and below the 32767 cap, so a blank or saturated
            // image fails here rather than yielding a position.
            Assert.InRange(image[best], 1000, 32766);
            // One pixel step in mm is the window height over the number of rows, and it is used
            // for both axes. With the 208 mm window, 416 rows give 0.5 mm and 208 rows give 1 mm.
            double step = (int)config.SectorZoom.WindowHeight_mm / (double)height;
            // The index splits into column best % width and row best / width. x is offset by the
            // window's left edge of -232 mm. For example, column 484 of 928 gives -232 + 242 = 10
            // mm.
            return ((int)config.SectorPan.WindowLeft_mm + step * (best % width), step * (best / width));
        }

        [Fact]
        public void LinearCpuSaft8x4PutsTheBrightestPixelOnTheReflector()
        {
            var config = Parameters(ConfigurationTypeEnum.TYPE_8x4);
            // Operator velocity (2600 m/s) and delay (35 µs), the defaults.
            var shot = Process(config, ArrayModeEnum.LINEAR, 928, 416,
                new ShotData { Raw = LinearEchoes(8, 2600, 35, 20) });

            var (x, z) = Brightest(shot.Image, 928, 416, config);
            Assert.InRange(x, X - 4, X + 4);
            Assert.InRange(z, Z - 6, Z + 6);
            Assert.False(shot.Overflow);
            // With UseComputedVelocity left off, the values reported back must be the operator
            // defaults.
            Assert.Equal((2600, 35), (shot.Velocity, shot.Delay));
        }

        [Fact]
        public void LinearCpuSpeedPassMeasuresTheSurfaceWaveVelocityAndDelay()
        {
            var config = Parameters(ConfigurationTypeEnum.TYPE_8x4);
            config.UseComputedVelocity.SetNewValue(true);
            // Raw is all zeros, 28 vectors for the 8-sensor pairs, because only the speed pass is
            // checked. The small image keeps the run short.
            var shot = Process(config, ArrayModeEnum.LINEAR, 232, 104,
                new ShotData { Speed = LinearSurfaceWave(8, 2500, 20), Raw = new short[Length * 28] });

            Assert.Equal(2500, shot.Velocity);
            Assert.InRange(shot.Delay, 20, 21);   // the peak search counts samples from 1
        }

        [Fact]
        public void LinearCpuSaft16x4WithMeasuredVelocityPutsTheBrightestPixelOnTheReflector()
        {
            var config = Parameters(ConfigurationTypeEnum.TYPE_16x4);
            config.UseComputedVelocity.SetNewValue(true);
            var shot = Process(config, ArrayModeEnum.LINEAR, 464, 208,
                new ShotData { Speed = LinearSurfaceWave(16, 2500, 20), Raw = LinearEchoes(16, 2500, 20, 20) });

            // The velocity measured from the surface wave must also focus the echoes generated at
            // that same 2500 m/s.
            Assert.Equal(2500, shot.Velocity);
            var (x, z) = Brightest(shot.Image, 464, 208, config);
            Assert.InRange(x, X - 4, X + 4);
            Assert.InRange(z, Z - 6, Z + 6);
        }

        [Fact]
        public void MatrixCpuSaft8x4PutsTheBrightestPixelOnTheReflectorWithoutOverflow()
        {
            var config = Parameters(ConfigurationTypeEnum.TYPE_8x4);
            config.MatrixStep.SetNewValue(MatrixSliceStepEnum.ZERO);   // one slice, through the array's middle
            var shot = Process(config, ArrayModeEnum.MATRIX, 116, 52,
                new ShotData { Raw = MatrixEchoes(2600, 35, 4) });

            var (x, z) = Brightest(shot.Image, 116, 52, config);
            Assert.InRange(x, X - 4, X + 4);
            Assert.InRange(z, Z - 6, Z + 6);
            // Long runs of zeros are no ADC overflow: that needs six samples at -2048 or 2047.
            Assert.False(shot.Overflow);
        }

        /// <summary>
        /// A subclass lets the test call ConvertFloatToUshort directly. The overrides throw because
        /// this test never uses them.
        /// </summary>
        class Conversions : SaftHandler
        {
            public Conversions() : base(new SaftConfig()) { }
            public ushort[] ToUshort(float[] input) => ConvertFloatToUshort(input);
            public override Task Initialize_8x4() => throw new NotSupportedException();
            public override Task Initialize_16x4() => throw new NotSupportedException();
            public override void CalculateSaft() => throw new NotSupportedException();
            public override void CalculateSaft_Time(out float[] times) => throw new NotSupportedException();
        }

        [Fact]
        public void SaftHandlerClampsImageValuesToZeroAnd32767AndTruncatesFractions()
        {
            // -5 becomes 0 and 3.9 truncates to 3, while 32767, 32768 and 40000.7 all cap at
            // 32767.
            Assert.Equal(new ushort[] { 0, 3, 32767, 32767, 32767 },
                new Conversions().ToUshort(new[] { -5f, 3.9f, 32767f, 32768f, 40000.7f }));
        }

        [Fact]
        public void FourierCpuForwardThenBackwardGivesTheSignalTimesItsLength()
        {
            // Three rows of 64 samples, with a fixed seed so every run uses the same signal.
            const int len = 64, count = 3;
            var random = new Random(7);
            var single = new float[len * count];
            var dbl = new double[len * count];
            for (int i = 0; i < single.Length; i++) dbl[i] = single[i] = (float)random.NextDouble() - 0.5f;

            using (var fourier = new FourierSingleCPU(len, count))
            {
                // The spectrum interleaves real and imaginary floats, len bins per row. Index
                // 2*(len+5) is bin 5 of row 1, and 2*(2*len-5) is bin 59 of the same row.
                float[] spectrum = fourier.ExecuteFF(single);
                // Full spectrum of a real row: bin len - k is the conjugate of bin k.
                Assert.Equal(spectrum[2 * (len + 5)], spectrum[2 * (2 * len - 5)], 4);
                Assert.Equal(spectrum[2 * (len + 5) + 1], -spectrum[2 * (2 * len - 5) + 1], 4);

                // The checks divide both backward results by len, since they come back scaled by
                // the length. The complex-to-complex output interleaves parts, and its imaginary
                // parts must vanish for a real signal.
                float[] back = fourier.ExecuteFB(spectrum);
                float[] backComplex = fourier.ExecuteFB_C2C(spectrum);
                for (int i = 0; i < single.Length; i++)
                {
                    Assert.Equal(single[i], back[i] / len, 4);
                    Assert.Equal(single[i], backComplex[2 * i] / len, 4);
                    Assert.Equal(0f, backComplex[2 * i + 1] / len, 4);
                }
            }

            using (var fourier = new FourierDoubleCPU(len, count))
            {
                double[] back = fourier.ExecuteFB(fourier.ExecuteFF(dbl));
                // Double precision is held to 10 decimals instead of 4.
                for (int i = 0; i < dbl.Length; i++) Assert.Equal(dbl[i], back[i] / len, 10);
            }
        }

        [Fact]
        public void AscanEnvelopeFollowsTheBurstEnvelopeThroughItsZeroCrossings()
        {
            // A burst of amplitude 1000 is centred at sample 2000 of the single vector.
            var signal = new short[AscanEnvelope.SIGNAL_LENGTH];
            AddBurst(signal, 0, 2000, 1000);
            Assert.Equal(0, signal[2005]);   // a quarter period after the peak

            AscanEnvelope.Do(signal);

            Assert.InRange(signal[2000], 990, 1010);
            // The envelope is exp(-t²/288), since 2·12² = 288. Five samples from the peak that is
            // about 917 and ten samples about 707, each allowed ±10.
            Assert.InRange(signal[2005], 1000 * Math.Exp(-25 / 288.0) - 10, 1000 * Math.Exp(-25 / 288.0) + 10);
            Assert.InRange(signal[2010], 1000 * Math.Exp(-100 / 288.0) - 10, 1000 * Math.Exp(-100 / 288.0) + 10);
        }
    }
}
