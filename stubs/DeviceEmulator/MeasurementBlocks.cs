// Part of the probe stand-in: which data blocks a probe sends for a measurement, with the block
// counts and vector counts that the data receivers of CommunicationShared read
// (MiraNeoDataReceiver8x4Master, MiraNeoDataReceiver16x4Master/Slave).
using System.Collections.Generic;
using System.Linq;
using CommunicationShared.Constants;

namespace DeviceEmulator
{
    public static class MeasurementBlocks
    {
        public class Vector
        {
            public int Tx;
            public int Rx;
            public bool IsNoise;
            public short[] Gains;
        }

        public class Block
        {
            public int Type;
            public int Index;
            public bool IsRaw;
            public List<Vector> Vectors = new List<Vector>();
        }

        private const int MASTER_8x4 = 1;
        private const int MASTER_16x4 = 2;
        private const int SLAVE_16x4 = 4;

        /// <summary>
        /// Sorted channel i of a raw block is stored at the raw position given by the table of
        /// DataHelper.SortRawData.
        /// </summary>
        private static readonly int[] RawTable = { 14, 15, 13, 11, 9, 7, 5, 3, 12, 4, 2, 0, 6, 8, 10, 1,
                                                   18, 20, 24, 30, 28, 26, 22, 31, 16, 17, 19, 21, 23, 25, 27, 29 };

        public static int RawChannel(int sortedIndex) => RawTable[sortedIndex];

        public static IEnumerable<Block> For(int mainState, int measuringState, int vectorLength)
        {
            int columns = mainState == MASTER_8x4 ? 8 : 16;
            switch (measuringState)
            {
                case DeviceMeasurementStates.ASCAN_LINEAR:
                case DeviceMeasurementStates.ASCAN_MATRIX:
                    return new[] { Raw(measuringState, 0, i => new Vector { Tx = 0, Rx = i % columns }) };

                case DeviceMeasurementStates.SELFCHECK_ACTIVE:
                case DeviceMeasurementStates.SELFCHECK_PASSIVE:
                    // 9 noise blocks, then one block per sensor pair.
                    return Enumerable.Range(0, 9 + 32).Select(k => Raw(DeviceMeasurementStates.SELFCHECK_ACTIVE, k,
                        i => new Vector { Tx = k - 9, Rx = i, IsNoise = k < 9 }));

                case DeviceMeasurementStates.ASCAN_METROLOGY:
                    if (mainState != MASTER_8x4) return new Block[0];
                    // One vector per sensor, then one block whose first 32 samples are the gains.
                    return Enumerable.Range(0, 33).Select(k => Sorted(measuringState, k, 1,
                        v => new Vector { Tx = k % 32, Rx = (k + 1) % 32, Gains = k == 32 ? Enumerable.Repeat((short)24, 32).ToArray() : null }));

                case DeviceMeasurementStates.BSCAN_LINEAR:
                    return Speed(mainState, columns).Concat(Linear(mainState, columns, DeviceMeasurementStates.BSCAN_LINEAR, SpeedShots(mainState)));

                case DeviceMeasurementStates.LAUS_TFM_BASIC:
                    // One shot per transmitter, laid out as the linear B-scan shots.
                    return Linear(mainState, columns, DeviceMeasurementStates.LAUS_TFM_BASIC, 0);

                case DeviceMeasurementStates.BSCAN_GOLAY:
                    int speed = SpeedShots(mainState);
                    int linear = mainState == MASTER_8x4 ? 7 : 15;
                    return Speed(mainState, columns, DeviceMeasurementStates.BSCAN_GOLAY)
                        .Concat(Linear(mainState, columns, DeviceMeasurementStates.BSCAN_GOLAY, speed))
                        .Concat(Linear(mainState, columns, DeviceMeasurementStates.BSCAN_GOLAY, speed + linear));

                case DeviceMeasurementStates.BSCAN_MATRIX:
                    return Speed(mainState, columns, DeviceMeasurementStates.BSCAN_MATRIX).Concat(Matrix(mainState, columns));

                default:
                    return new Block[0];
            }
        }

        private static int SpeedShots(int mainState) => mainState == MASTER_8x4 ? 7 : 15;

        /// <summary>Vectors of linear shot k: 8x4 and the 16x4 master take 7 - k, the 16x4 slave 8 then 7 - (k - 8).</summary>
        private static int LinearCount(int mainState, int k)
        {
            if (mainState == SLAVE_16x4)
                return k < 8 ? 8 : 7 - (k - 8);
            return System.Math.Max(0, 7 - k);
        }

        private static IEnumerable<Block> Speed(int mainState, int columns, int type = DeviceMeasurementStates.BSCAN_LINEAR)
        {
            return Enumerable.Range(0, SpeedShots(mainState)).Select(k =>
                Sorted(type, k, LinearCount(mainState, k), v => new Vector { Tx = k % columns, Rx = (k + 1 + v) % columns }));
        }

        private static IEnumerable<Block> Linear(int mainState, int columns, int type, int firstIndex)
        {
            return Enumerable.Range(0, SpeedShots(mainState)).Select(k =>
                Sorted(type, firstIndex + k, LinearCount(mainState, k), v => new Vector { Tx = k % columns, Rx = (k + 1 + v) % columns }));
        }

        /// <summary>
        /// Vectors of matrix shot k. 8x4: 31 - k. The 16x4 units go through ranges of full shots
        /// (32, 24, 16, 8 vectors) and of shots that shrink by one vector each, the master
        /// starting with a shrinking range and the slave with a full one.
        /// </summary>
        private static int MatrixCount(int mainState, int k)
        {
            if (mainState == MASTER_8x4)
                return 31 - k;
            int[] starts = mainState == MASTER_16x4
                ? new[] { 0, 7, 16, 23, 32, 39, 48, 55, 63 }
                : new[] { 0, 8, 15, 24, 31, 40, 47, 56, 63 };
            bool shrinkingFirst = mainState == MASTER_16x4;
            for (int r = 0; r < 8; r++)
            {
                if (k < starts[r + 1])
                {
                    int full = 32 - 8 * ((shrinkingFirst ? r + 1 : r) / 2);
                    bool shrinking = (r % 2 == 0) == shrinkingFirst;
                    return shrinking ? full - (k - starts[r] + 1) : full;
                }
            }
            return 0;
        }

        private static IEnumerable<Block> Matrix(int mainState, int columns)
        {
            int shots = mainState == MASTER_8x4 ? 31 : 63;
            int first = SpeedShots(mainState);
            int sensors = mainState == MASTER_8x4 ? 32 : 64;
            return Enumerable.Range(0, shots).Select(k =>
                Sorted(DeviceMeasurementStates.BSCAN_MATRIX, first + k, MatrixCount(mainState, k),
                    v => new Vector { Tx = k % columns, Rx = (k + 1 + v) % sensors % columns }));
        }

        private static Block Sorted(int type, int index, int count, System.Func<int, Vector> vector)
        {
            var block = new Block { Type = type, Index = index };
            for (int v = 0; v < count; v++) block.Vectors.Add(vector(v));
            return block;
        }

        private static Block Raw(int type, int index, System.Func<int, Vector> vector)
        {
            var block = Sorted(type, index, 32, vector);
            block.IsRaw = true;
            return block;
        }
    }
}
