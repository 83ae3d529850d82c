/*
 * Checks two CPU signal-processing steps on small hand-built inputs. Matrix normalization must
 * bring a varying vector's spread to one and leave a constant vector untouched. Linear TGC must
 * leave samples up to its delay alone and amplify later ones by the expected factor.
 */
using BasicFunctions;
using MiraNeoMatrixCpuLibrary;
using Xunit;
using LinearConstants = MiraNeoLinearCpuLibrary.MiraNeoLinearCpuConstants;
using LinearTgc = MiraNeoLinearCpuLibrary.Maths.TgcMath;
using LinearTgcParameters = MiraNeoLinearCpuLibrary.Maths.ITgcMathCpuParameters;
using MatrixNormalization = MiraNeoMatrixCpuLibrary.Maths.NormalizationMath;

namespace MiraNeo.Tests
{
    public class CpuMathTests
    {
        class TgcParameters : LinearTgcParameters
        {
            public int TGCAdcFrequency_Hz { get; set; }
            public float TGC { get; set; }
            public int TGCDelay { get; set; }
        }

        [Fact]
        public void MatrixNormalizationScalesTheWindowSpreadToOneAndLeavesFlatVectors()
        {
            // The buffer holds VECTOR_COUNT vectors of 1024 samples. Only the first two are
            // filled, and the rest stay zero.
            var constants = new MiraNeoMatrixCpuFullConstants { SENSOR_COUNT_X = 2, SENSOR_COUNT_Y = 1, VECTOR_LENGTH = 1024 };
            var data = new float[constants.VECTOR_COUNT * 1024];
            for (int j = 0; j < 1024; j++)
            {
                data[j] = (j % 7) * 3.5f;   // vector 0 varies
                data[1024 + j] = 4f;        // vector 1 is flat
            }

            new MatrixNormalization(constants).Process(data);

            Assert.Equal(1f, BasicMathFunctions.GetSTD_BE(data, 499, 1024), 4);
            // Vector 1 has no spread, so it must come out still holding its value 4.
            Assert.Equal(4f, data[1024 + 600]);
        }

        [Fact]
        public void LinearTgcRaisesTwentyDecibelsAfterTwentyMicroseconds()
        {
            var constants = new LinearConstants { SENSOR_COUNT = 2, VECTOR_LENGTH = 64 };
            var re = new float[64];
            var im = new float[64];
            for (int j = 0; j < 64; j++) { re[j] = 1; im[j] = -1; }

            // At 2 MHz, sample 20 is at 10 µs, the end of the delay, so it stays 1. Sample 60 is
            // at 30 µs, 20 µs past the delay. At 1 per µs that gives 20 dB, a factor of 10 in
            // amplitude, on both the real and imaginary parts.
            new LinearTgc(constants).Process(re, im, new TgcParameters { TGCAdcFrequency_Hz = 2000000, TGC = 1, TGCDelay = 10 });

            Assert.Equal(1f, re[20]);
            Assert.Equal(10f, re[60], 3);
            Assert.Equal(-10f, im[60], 3);
        }
    }
}
