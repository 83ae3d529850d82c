/*
 * Builds synthetic raw shots and checks each GPU shader handler against its CPU counterpart on the
 * same input. The cases are the matrix SAFT image with and without crack detection, the linear
 * image with speed and delay estimation, the energy-boosting cross-correlation, and the sector
 * pipeline placing a reflector. ShotParameters implements both the shader and the CPU parameter
 * interfaces, so one object can feed both sides. Each handler is driven in the order Initialize,
 * LoadData, Do, ReadData, and the shader handlers are disposed in finally blocks.
 */
using System;
using System.Linq;
using System.Threading;
using LicensingEngine;
using MiraNeoEnergyBoostongProcessing;
using MiraNeoLinearShaderLibrary;
using MiraNeoMatrixCpuLibrary;
using MiraNeoParameters;
using MiraNeoSectorProcessing;
using ProcessingInterfaces;
using MiraNeoMatrixShaderLibrary;
using Xunit;
using LinearCpuConstants = MiraNeoLinearCpuLibrary.MiraNeoLinearCpuConstants;
using LinearCpuHandler = MiraNeoLinearCpuLibrary.LinearCpuProcessingHandler;
using SpeedCpuHandler = MiraNeoLinearCpuLibrary.SpeedCpuProcessingHandler;

namespace MiraNeo.Tests
{
    /// <summary>
    /// Shader processing (run under xvfb-run): each GL handler against its CPU twin on the same
    /// synthetic raw shot of an 8x4 probe.
    /// </summary>
    public class ShaderProcessingTests
    {
        /// <summary>
        /// Samples per sensor-pair vector in RawShot, which also overrides VECTOR_LENGTH in the
        /// constants.
        /// </summary>
        const int VectorLength = 1024;
        const int AdcFrequency = 10000000;
        const int UsFrequency = 2500000;
        /// <summary>
        /// Sound speed in m/s, used with distances in mm converted to m.
        /// </summary>
        const float Speed = 5900;

        /// <summary>
        /// One shot's settings, read by the shader and the CPU handler alike.
        /// </summary>
        class ShotParameters : IMatrixTriangleContainer, IMatrixCpuTriangleContainer,
            ILinearContainer, MiraNeoLinearCpuLibrary.ILinearCpuContainer,
            ISpeedContainer, MiraNeoLinearCpuLibrary.ISpeedCpuContainer
        {
            public int ImageWidth { get; set; } = 24;
            public int ImageHeight { get; set; } = 24;
            public int ImageCount { get; set; } = 2;
            public int MatrixQuality { get; set; } = 1;
            /// <summary>
            /// InputOverflow can only be set, so the handlers' overflow flag is copied into this
            /// public field for the assertions.
            /// </summary>
            public bool Overflow;
            public bool InputOverflow { set { Overflow = value; } }
            /// <summary>
            /// Written by the speed handlers, and compared between CPU and shader.
            /// </summary>
            public int MeasuredSpeed { get; set; }
            public int MeasuredDelay { get; set; }

            /// <summary>
            /// Settable because the crack-detection pass turns compensation off.
            /// </summary>
            public bool WaveUseSWCompensation { get; set; } = true;
            public int WaveADCFrequency_Hz => AdcFrequency;
            public int WaveSpeed => 8333;
            public int WaveDelay => 2;

            public int GaussFilterAdcFrequency_Hz => AdcFrequency;
            public int GaussFilterUsFrequency_Hz => UsFrequency;
            public int GaussFilterBandwidth_Hz => 1500000;

            public int TGCAdcFrequency_Hz => AdcFrequency;
            public float TGC => 0.2f;
            public int TGCDelay => 5;

            public float SaftHeight_mm => 30;
            public float SaftLeft_mm => -30;
            public float SaftDelay => 1;
            public float SaftSpeed => Speed;
            public float SaftADCFrequency_Hz => AdcFrequency;
            public bool SaftCrackDetection { get; set; }
            public int SaftSignalLength => VectorLength;
            public int SmoothingKernelSize => 3;
        }

        /// <summary>
        /// Raw samples of every sensor pair (i &lt; j, in triangle order): offset and noise, a
        /// strong surface wave arriving later the farther apart the pair is, and the echo of a
        /// point reflector at (5, 0, 12) mm, close enough to fall within the compensated samples.
        /// </summary>
        static float[] RawShot(float[][] sensors)
        {
            // A fixed seed makes the noise the same on every run.
            var random = new Random(7);
            int count = sensors.Length;
            // One vector per sensor pair: 32 sensors give 496 × 1024 floats, and 8 give 28 × 1024.
            var data = new float[count * (count - 1) / 2 * VectorLength];
            int pair = 0;
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++, pair++)
                {
                    // Path length in mm from sensor i to the reflector and back to sensor j.
                    float distance = Distance(sensors[i], 5, 0, 12) + Distance(sensors[j], 5, 0, 12);
                    // Mm to m, divided by speed, plus 1 µs, times 10 MHz. For example, a 59 mm
                    // path takes 10 µs, plus 1 gives 11 µs, which is sample 110.
                    float echo = (distance / 1000 / Speed + 1e-6f) * AdcFrequency;
                    // Surface wave starts at sample 20 and comes 1.2 samples later per mm of
                    // sensor spacing, so pairs 25 mm apart get it at 50.
                    float surface = 20 + Distance(sensors[i], sensors[j][0], sensors[j][1], 0) * 1.2f;
                    for (int t = 0; t < VectorLength; t++)
                    {
                        // Offset 12, noise from -40 to 40 (the upper bound of Next is exclusive),
                        // echo amplitude 600, surface amplitude 1500.
                        double value = 12 + random.Next(-40, 41)
                            + 600 * Pulse(t - echo) + 1500 * Pulse(t - surface);
                        data[pair * VectorLength + t] = (float)Math.Round(value);
                    }
                }
            }

            return data;
        }

        static double Pulse(double t)
        {
            // Gaussian envelope times a sine at 2.5/10 = 0.25 cycles per sample, which is a
            // 4-sample period.
            return Math.Exp(-t * t / 40) * Math.Sin(2 * Math.PI * UsFrequency / AdcFrequency * t);
        }

        static float Distance(float[] sensor, float x, float y, float z)
        {
            // Sensors lie in the z = 0 plane, so z enters alone.
            return (float)Math.Sqrt((sensor[0] - x) * (sensor[0] - x) + (sensor[1] - y) * (sensor[1] - y) + z * z);
        }

        /// <summary>
        /// Largest difference relative to the largest value of the CPU image. Leaving out the
        /// surface wave elimination on one side alone moves it by several percent.
        /// </summary>
        static float RelativeDifference(float[] cpu, float[] shader)
        {
            Assert.Equal(cpu.Length, shader.Length);
            float max = cpu.Max(Math.Abs);
            Assert.True(max > 0);
            // For example, a CPU peak of 1000 and a worst gap of 5 give 0.005.
            return cpu.Zip(shader, (a, b) => Math.Abs(a - b)).Max() / max;
        }

        static float[][] MatrixSensors()
        {
            // 8 columns by 4 rows at a 25 mm pitch, centred on the origin: x runs from -87.5 to
            // 87.5 and y from -37.5 to 37.5.
            return Enumerable.Range(0, 32).Select(s => new[] { 25 * (s % 8) - 87.5f, 25 * (s / 8) - 37.5f }).ToArray();
        }

        static float[][] LinearSensors()
        {
            // The same eight x positions as one matrix row, on y = 0.
            return Enumerable.Range(0, 8).Select(s => new[] { 25 * s - 87.5f, 0f }).ToArray();
        }

        [Fact]
        public void MatrixShaderImageEqualsCpuImage()
        {
            var shaderConstants = MiraNeoMatrixTriangleConstants.CreateConstants8x4();
            // Both constant sets must match RawShot's vector length or the pairs would be read at
            // the wrong offsets.
            shaderConstants.VECTOR_LENGTH = VectorLength;
            var cpuConstants = MiraNeoMatrixCpuTriangleConstants.CreateConstants8x4();
            cpuConstants.VECTOR_LENGTH = VectorLength;
            // Quality 4 takes the sparse SAFT and the 4-step interpolation; two slices check
            // their centring.
            var parameters = new ShotParameters { MatrixQuality = 4 };
            float[] raw = RawShot(MatrixSensors());

            // The shader handler is disposed in finally even when an assertion throws.
            var shader = new MatrixTriangleProcessingHandler(shaderConstants, parameters);
            try
            {
                shader.Initialize();
                shader.LoadData(raw);
                var cpu = new MatrixCpuTriangleProcessingHandler(cpuConstants, parameters);
                cpu.Initialize();
                cpu.LoadData(raw);

                // Then crack detection: only the pairs across the array's middle, and no surface
                // wave compensation, as MatrixContainer gives it.
                foreach (bool crack in new[] { false, true })
                {
                    // Both handlers read the same parameters object, so setting it before each Do
                    // keeps them in step.
                    parameters.SaftCrackDetection = crack;
                    parameters.WaveUseSWCompensation = !crack;
                    shader.Do();
                    cpu.Do();

                    // Within 1% of the CPU image's peak.
                    Assert.True(RelativeDifference(cpu.ReadData(), shader.ReadData()) < 0.01f, $"crack {crack}");
                }
            }
            finally
            {
                shader.Dispose();
            }
        }

        [Fact]
        public void LinearShaderImageAndSpeedEqualCpuResults()
        {
            var shaderConstants = MiraNeoLinearConstants.CreateConstants8x4();
            shaderConstants.VECTOR_LENGTH = VectorLength;
            var cpuConstants = LinearCpuConstants.CreateConstants8x4();
            cpuConstants.VECTOR_LENGTH = VectorLength;
            // Separate objects so each side's overflow flag, speed and delay are seen
            // independently.
            var shaderParameters = new ShotParameters();
            var cpuParameters = new ShotParameters();
            float[] raw = RawShot(LinearSensors());
            // A saturated run in one vector marks the pixels it reaches.
            for (int t = 190; t < 200; t++)
            {
                // Vector 3 is the pair of sensors 0 and 4 in RawShot's order, and ten samples are
                // forced to 2047 there.
                raw[3 * VectorLength + t] = 2047;
            }

            var shader = new LinearProcessingHandler(shaderConstants, shaderParameters);
            var shaderSpeed = new SpeedProcessingHandler(shaderConstants, shaderParameters);
            try
            {
                shader.Initialize();
                shader.LoadData(raw);
                shader.Do();
                shaderSpeed.Initialize();
                shaderSpeed.LoadData(raw);
                shaderSpeed.Do();
                var cpu = new LinearCpuHandler(cpuConstants, cpuParameters);
                cpu.Initialize();
                cpu.LoadData(raw);
                cpu.Do();
                var cpuSpeed = new SpeedCpuHandler(cpuConstants, cpuParameters);
                cpuSpeed.Initialize();
                cpuSpeed.LoadData(raw);
                cpuSpeed.Do();

                float[] image = shader.ReadData();
                Assert.True(RelativeDifference(cpu.ReadData(), image) < 0.01f);
                // Both handlers must report the saturated input through InputOverflow.
                Assert.True(shaderParameters.Overflow && cpuParameters.Overflow);
                Assert.Equal(cpuParameters.MeasuredSpeed, shaderParameters.MeasuredSpeed);
                Assert.Equal(cpuParameters.MeasuredDelay, shaderParameters.MeasuredDelay);
            }
            finally
            {
                shader.Dispose();
                shaderSpeed.Dispose();
            }
        }

        [Fact]
        public void EnergyBoostingCorrelatesEachBlockWithTheReferenceBlocks()
        {
            // 28 blocks (8x4) of 256 samples; block b holds one pulse at 100 + 2b, so against the
            // reference (mean of blocks 0, 7, 13, 18, 22, 25, 27) it peaks at the lags of those
            // blocks, shifted by 60 samples (60 us at 1 MHz) less one.
            int[] reference = { 0, 7, 13, 18, 22, 25, 27 };
            // One pulse of 1000 per block; everything else is zero.
            var data = new short[28 * 256];
            for (int block = 0; block < 28; block++)
            {
                // Block b's pulse sits at 100 + 2b, so block 27's is at sample 154.
                data[block * 256 + 100 + 2 * block] = 1000;
            }

            var processing = new EnergyBoostingProcessing();
            try
            {
                processing.Initialize();
                processing.SetVectorLength(256);
                // At 1 MHz, 60 µs is 60 samples.
                processing.SetADCFrequency(1000000);
                short[] result = processing.Process(data, data);

                Assert.Equal(data.Length, result.Length);
                for (int block = 0; block < 28; block++)
                {
                    // Block 7 against reference block 0 peaks at 59 + 14 = 73, and against itself
                    // at 59. The extremes, 5 and 113, stay inside 256.
                    var peaks = reference.Select(r => 59 + 2 * (block - r)).ToArray();
                    for (int sample = 0; sample < 256; sample++)
                    {
                        short value = result[block * 256 + sample];
                        if (peaks.Contains(sample))
                        {
                            // Peaks must land in a narrow band, and every other sample must stay
                            // within ±5 of zero.
                            Assert.InRange(value, 2040, 2046);
                        }
                        else
                        {
                            Assert.InRange(value, -5, 5);
                        }
                    }
                }
            }
            finally
            {
                processing.Dispose();
            }
        }

        /// <summary>
        /// SectorProcessing as the program builds it (bShader on), on a smaller image.
        /// </summary>
        class ShaderSectorProcessing : SectorProcessing
        {
            public ShaderSectorProcessing(ParameterSet config, int width, int height) : base(config)
            {
                // Replaces the SAFT area size after the base constructor, which keeps the run
                // small.
                _saftConfig.m_SaftArea_px_Width = width;
                _saftConfig.m_SaftArea_px_Height = height;
            }
        }

        class ShotData : ISectorDataContainer
        {
            public short[] Raw;
            public ushort[] Image;

            public void GetSpeedData(short[] array) { }
            /// <summary>
            /// Copies the stored shot into the buffer the processing supplies; Raw must not be
            /// longer than it.
            /// </summary>
            public void GetRawData(short[] array) => Array.Copy(Raw, array, Raw.Length);
            /// <summary>
            /// Keeps a copy of the reconstructed image for the assertions.
            /// </summary>
            public void SetRecData(ushort[] array) => Image = (ushort[])array.Clone();
            public void SetComputedValues(bool ovf, int velocity, int delay) { }
        }

        /// <summary>
        /// Raw shot as the probe sends it at the default settings (1 MHz, 50 kHz bursts, 2600 m/s,
        /// 35 us): the pairs s1 &lt; s2 of the matrix's 32 or the linear array's 8 sensors, row by
        /// row, as the receiver delivers them. The reflector is at x 10 mm, 150 mm deep.
        /// </summary>
        static short[] SectorShot(bool matrix)
        {
            float[][] sensors = matrix ? MatrixSensors() : LinearSensors();
            int count = sensors.Length;
            // Pairs with s1 < s2, ordered by s1 then s2: 28 for 8 sensors, 496 for 32.
            var pairs = Enumerable.Range(0, count).SelectMany(s1 => Enumerable.Range(0, count)
                .Where(s2 => s1 < s2).Select(s2 => (s1, s2))).ToArray();
            // 4096 samples per pair.
            var data = new short[pairs.Length * 4096];
            int amplitude = matrix ? 4 : 20;
            for (int v = 0; v < pairs.Length; v++)
            {
                // At 2600 m/s a sound path covers 2.6 mm per µs, and at 1 MHz one sample is one
                // µs, so mm / 2.6 gives samples, plus the 35 µs delay. For example, 150 + 150 mm
                // gives 115.4 + 35 = 150.4.
                double echo = (Distance(sensors[pairs[v].s1], 10, 0, 150) + Distance(sensors[pairs[v].s2], 10, 0, 150)) / 2.6 + 35;
                // Only ±80 samples around the echo are written; the rest stays zero.
                for (int t = (int)echo - 80; t < echo + 80; t++)
                {
                    double d = t - echo;
                    // Gaussian envelope with cosine at 0.05 cycles per sample, which is a
                    // 20-sample period.
                    data[v * 4096 + t] = (short)Math.Round(amplitude * Math.Exp(-d * d / 288) * Math.Cos(2 * Math.PI * 0.05 * d));
                }
            }

            return data;
        }

        [Theory]
        [InlineData(ArrayModeEnum.LINEAR)]
        [InlineData(ArrayModeEnum.MATRIX)]
        public void SectorShaderSaft8x4PutsTheBrightestPixelOnTheReflector(ArrayModeEnum mode)
        {
            var config = new ParameterSet { FeaturesContainer = new FeaturesContainer(FeatureType.None) };
            config.CreateParameters();
            config.VectorLength.SetDefaultValue();
            config.ImageQuality.SetDefaultValue();
            config.ImageSmoothing.SetDefaultValue();
            config.MatrixStep.SetNewValue(MatrixSliceStepEnum.ZERO);
            config.ConnectionConfiguration.SetNewConfigurationType(ConfigurationTypeEnum.TYPE_8x4);
            // 464 / 116 and 208 / 52 both give 4 mm per pixel.
            config.SectorZoom.SetNewValue(1);   // 208 mm deep, 464 mm wide, from -232 mm
            var shot = new ShotData { Raw = SectorShot(mode == ArrayModeEnum.MATRIX) };

            using (var processing = new ShaderSectorProcessing(config, 116, 52) { DataContainer = shot })
            using (var done = new ManualResetEventSlim())
            {
                // SAFT set-up finishes before the events are hooked and processing starts.
                processing.InitializeSaft().Wait();
                // Both events set the signal, so whichever one the mode raises ends the wait.
                processing.LinearSaftComputedEvent += done.Set;
                processing.MatrixSaftComputedEvent += done.Set;
                processing.DoProcessingCurrent(mode, ConfigurationTypeEnum.TYPE_8x4, false);
                // Up to 180 s for processing to finish.
                Assert.True(done.Wait(180000));
            }

            // Row-major index of the brightest pixel, 116 columns per row.
            int best = Array.IndexOf(shot.Image, shot.Image.Max());
            // The peak must be at least 1000 and below 32767.
            Assert.InRange(shot.Image[best], 1000, 32766);
            // Column × 4 mm from -232 mm; x 10 mm is column 60.5, so the range 6 to 14 mm accepts
            // columns 60 and 61.
            Assert.InRange(-232 + 4.0 * (best % 116), 6, 14);
            // Row × 4 mm; 150 mm is row 37.5, so the range 144 to 156 mm accepts rows 36 to 39.
            Assert.InRange(4.0 * (best / 116), 144, 156);
        }
    }
}
