/*
 * Fills the slave's share of the speed, linear, Golay, TFM and matrix layouts from each shot's
 * _sortedData, and raises the inherited ready events after the last shot. The Bscan methods send
 * the first 15 shots to ProcessSpeed and shift the rest by 15. Triangle layouts split at shot 8:
 * shots 0..7 write the last 8 vectors of their row, and later shots write whole shorter rows from
 * slot 92. LausPlain shots are copied as single 32-vector blocks, and the Golay variant holds shot
 * 0 until the next shot arrives. The LausSw overrides do nothing.
 */
using System;

namespace CommunicationShared
{
    public class MiraNeoDataReceiver16x4Slave : MiraNeoDataReceiverBase
    {
        /// <summary>
        /// Same 120-slot triangle as the master receiver. This class writes the slots of each row
        /// that the master's formulas leave free.
        /// </summary>
        override protected int _linearVectorCount
        {
            get { return 120; }
        }

        /// <summary>
        /// Same 2016-slot matrix layout. The last table row below ends at slot 2015, the final
        /// slot.
        /// </summary>
        override protected int _matrixVectorCount
        {
            get { return 2016; }
        }

        // All attributes listed here are specific to Neo
        protected int _speedShotCount = 15;
        /// <summary>
        /// Also drives the destIndex formulas: 2*15 - 1 = 29 and 15/2 = 7 with integer division.
        /// </summary>
        protected int _linearShotCount = 15;
        /// <summary>
        /// 63 rows in _MatrixArrayOffsets, post-offset indices 0..62. Every one of them has a
        /// branch in ProcessBscanMatrix.
        /// </summary>
        protected int _matrixShotCount = 63;
        /// <summary>
        /// Start slots of up to four 8-vector groups per matrix shot, interleaved with the master's
        /// table. Row 0 {7, 23, 39, 55} places the slave's groups so that row 0's 63 slots
        /// alternate master 0..6, slave 7..14, master 15..22 and so on up to 62. A -1 lies outside
        /// the columns used for that row.
        /// </summary>
        protected int[][] _MatrixArrayOffsets = new int[][]  {  new int[] {  7,  23,  39,  55},
                                                                new int[] { 69,  85, 101, 117},
                                                                new int[] {130, 146, 162, 178},
                                                                new int[] {190, 206, 222, 238},
                                                                new int[] {249, 265, 281, 297},
                                                                new int[] {307, 323, 339, 355},
                                                                new int[] {364, 380, 396, 412},
                                                                new int[] {420, 436, 452, 468},
                                                                new int[] {476, 491, 507, 523},
                                                                new int[] {531, 545, 561, 577},
                                                                new int[] {585, 598, 614, 630},
                                                                new int[] {638, 650, 666, 682},
                                                                new int[] {690, 701, 717, 733},
                                                                new int[] {741, 751, 767, 783},
                                                                new int[] {791, 800, 816, 832},
                                                                new int[] { -1, 848, 864, 880},
                                                                new int[] { -1, 895, 911, 927},
                                                                new int[] { -1, 941, 957, 973},
                                                                new int[] { -1, 986,1002,1018},
                                                                new int[] { -1,1030,1046,1062},
                                                                new int[] { -1,1073,1089,1105},
                                                                new int[] { -1,1115,1131,1147},
                                                                new int[] { -1,1156,1172,1188},
                                                                new int[] { -1,1196,1212,1228},
                                                                new int[] { -1,1236,1251,1267},
                                                                new int[] { -1,1275,1289,1305},
                                                                new int[] { -1,1313,1326,1342},
                                                                new int[] { -1,1350,1362,1378},
                                                                new int[] { -1,1386,1397,1413},
                                                                new int[] { -1,1421,1431,1447},
                                                                new int[] { -1,1455,1464,1480},
                                                                new int[] { -1,  -1,1496,1512},
                                                                new int[] { -1,  -1,1527,1543},
                                                                new int[] { -1,  -1,1557,1573},
                                                                new int[] { -1,  -1,1586,1602},
                                                                new int[] { -1,  -1,1614,1630},
                                                                new int[] { -1,  -1,1641,1657},
                                                                new int[] { -1,  -1,1667,1683},
                                                                new int[] { -1,  -1,1692,1708},
                                                                new int[] { -1,  -1,1716,1732},
                                                                new int[] { -1,  -1,1740,1755},
                                                                new int[] { -1,  -1,1763,1777},
                                                                new int[] { -1,  -1,1785,1798},
                                                                new int[] { -1,  -1,1806,1818},
                                                                new int[] { -1,  -1,1826,1837},
                                                                new int[] { -1,  -1,1845,1855},
                                                                new int[] { -1,  -1,1863,1872},
                                                                new int[] { -1,  -1,  -1,1888},
                                                                new int[] { -1,  -1,  -1,1903},
                                                                new int[] { -1,  -1,  -1,1917},
                                                                new int[] { -1,  -1,  -1,1930},
                                                                new int[] { -1,  -1,  -1,1942},
                                                                new int[] { -1,  -1,  -1,1953},
                                                                new int[] { -1,  -1,  -1,1963},
                                                                new int[] { -1,  -1,  -1,1972},
						                        new int[] { -1,  -1,  -1,1980},
                                                                new int[] { -1,  -1,  -1,1988},
                                                                new int[] { -1,  -1,  -1,1995},
                                                                new int[] { -1,  -1,  -1,2001},
                                                                new int[] { -1,  -1,  -1,2006},
                                                                new int[] { -1,  -1,  -1,2010},
                                                                new int[] { -1,  -1,  -1,2013},
                                                                new int[] { -1,  -1,  -1,2015}   };

        /**
         * Constructor for this class.
         *
         * @params[in]  deviceState  : reference to a shared object in your winform containing the current state of the device.
         */
        public MiraNeoDataReceiver16x4Slave(MiraNeoDeviceState deviceState) : base(deviceState)
        {
        }


        /**
         * Returns the file prefix to use for reception data saving
         *
         * @params[in]  dataType  : the data type
         */
        override protected string GetFilePrefixForSaving(DataTypeEnum dataType)
        {
            // The enum value's name plus "_slave", kept apart from the master's "_master" files.
            return dataType.ToString() + "_slave";
        }


        /**
         * Ascan processing function
         */
        override protected void ProcessAscan(int index, int dataSize)
        {
            // Same 524288-byte buffer as the master's. Here the four 65536-byte blocks land at the
            // odd positions 65536, 196608, 327680 and 458752, and the last one ends exactly at the
            // end of the array.
            short[] singleAscan = new short[8192 * 32];
            int vectorSize = 8192;
            int blockSize = 8 * vectorSize;
            for(int sourceId = 0; sourceId < 4; ++sourceId)
            {
                System.Buffer.BlockCopy(_sortedData, sourceId * blockSize, singleAscan, (sourceId * 2 + 1) * blockSize, blockSize);
            }

            this.OnAscanAnalysisDataReady(singleAscan, 0);
        }


        /// <summary>
        /// Writes the slave's share of speed shot index 0..14. Index 0 also restarts the size count
        /// and _time0, so shots must begin at 0.
        /// </summary>
        protected void ProcessSpeed(int index, int dataSize)
        {
            if(index == 0)
            {
                OnFirstSectorBlockReceived();
                _speedDataSize = 0;                 // On restarting a new measurement init the size of the data the reader is waiting for
                _time0 = System.DateTime.Now;       // Measure the analysis + data time
            }
            _speedDataSize += dataSize;     // Will be used in processing the measurement data

            // Data arrangement
            int destIndex;
            int nbVectors;
            // Shots 0..7 each hold 8 vectors at the tail of their row. The row starts at index*(31
            // - index)/2 and has 15 - index slots, so index 0 gives slots 7..14, index 1 gives
            // 21..28 and index 7 gives 84..91.
            if(index < 8)
            {
                nbVectors = 8;
                // The same tail position written as index*(29 - index)/2 + 7. Index 1 gives 28/2 +
                // 7 = 21.
                destIndex = (index * (2 * _linearShotCount - 1 - index)) / 2 + _linearShotCount / 2;
            }
            else
            {
                // Shots 8..14 each fill a whole row. The parameter can be reused here because
                // nothing after this needs the original index.
                index -= 8;
                nbVectors = 8 - 1 - index;
                // Row 8 starts at slot 92 (8*23/2). With s = index - 8, the rows of 7 - s vectors
                // start at 92, 99, 105, 110, 114, 117 and 119, and the last ends at slot 119 of
                // 120.
                destIndex = 92 + (index * (15 - index)) / 2;
            }

            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < nbVectors; ++vectorIndex)
            {
                // Source vectors are always read from the start of _sortedData. Offsets and counts
                // are bytes.
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, _speedData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }
        }


        /**
         * Linear Scan processing function
         */
        override protected void ProcessBscanLinear(int index, int dataSize)
        {
            if(index < _speedShotCount)
            {
                ProcessSpeed(index, dataSize);
                return;             // This is speed ultrasonic data
            }
            index -= _speedShotCount;       // Patch the index to account for speed data

            _linearDataSize += dataSize;    // Will be used in processing the measurement data

            // Data arrangement
            int destIndex;
            int nbVectors;
            // Same split as ProcessSpeed. subIndex is used instead of rewriting index, because
            // index is still needed for the completion check below.
            if(index < 8)
            {
                nbVectors = 8;
                destIndex = (index * (2 * _linearShotCount - 1 - index)) / 2 + _linearShotCount / 2;
            }
            else
            {
                int subIndex = index - 8;
                nbVectors = 8 - 1 - subIndex;
                destIndex = 92 + (subIndex * (15 - subIndex)) / 2;
            }

            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < nbVectors; ++vectorIndex)
            {
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, _linearData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            // Fires on post-offset shot 14 (raw 29), after which the speed and linear buffers are
            // re-created.
            if(index == _linearShotCount - 1)
            {
                OnLinearDataReady(_speedData, _linearData, _speedDataSize + _linearDataSize);
                CreateSpeedDataArray();
                CreateLinearDataArray();
            }
        }


        override protected void ProcessBscanGolay(int index, int dataSize)
        {
            if(index < _speedShotCount)
            {
                ProcessSpeed(index, dataSize);
                return;             // This is speed ultrasonic data
            }
            index -= _speedShotCount;       // Patch the index to account for speed data

            _golayDataSize += dataSize;     // Will be used in processing the measurement data

            // a picks pass A or B and b the shot within it. b alone drives the 8-vector or
            // whole-row split, so both passes fill the same slots in their own buffer.
            int a = index / _linearShotCount;
            int b = index % _linearShotCount;
            short[] golayData = (a == 0 ? _golayAData : _golayBData);

            // Data arrangement
            int destIndex;
            int nbVectors;
            if(b < 8)
            {
                nbVectors = 8;
                destIndex = (b * (2 * _linearShotCount - 1 - b)) / 2 + _linearShotCount / 2;
            }
            else
            {
                int subIndex = b - 8;
                nbVectors = 8 - 1 - subIndex;
                destIndex = 92 + (subIndex * (15 - subIndex)) / 2;
            }

            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < nbVectors; ++vectorIndex)
            {
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, golayData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            // Completes on b = 14 of pass B, which is post-offset index 29 or raw index 44.
            if((a == 1) && (b == _linearShotCount - 1))
            {
                OnBscanGolayDataReady(_speedData, _golayAData, _golayBData, _speedDataSize + _golayDataSize);
                 CreateSpeedDataArray();
                CreateGolayDataArrays();
            }
        }


        /**
         * Matrix Scan processing function
         */
        override protected void ProcessBscanMatrix(int index, int dataSize)
        {
            if(index < _speedShotCount)
            {
                ProcessSpeed(index, dataSize);
                return;             // This is speed ultrasonic data
            }
            index -= _speedShotCount;       // Patch the index to account for speed data

            _matrixDataSize += dataSize;       // Will be used in processing the measurement data
            int vectorSize = 8192;

            // Shots 0..7 copy four full 8-vector groups from source vectors 0, 8, 16 and 24, 32
            // vectors in all.
            if((0 <= index) && (index <= 7))
            {
                // Source UP2
                System.Buffer.BlockCopy(_sortedData, 0, _matrixData, _MatrixArrayOffsets[index][0] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, 8 * vectorSize, _matrixData, _MatrixArrayOffsets[index][1] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, 16 * vectorSize, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, 24 * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            if((8 <= index) && (index <= 14))
            {
                // Shots 8..14: nextSource = index - 7, so the column-0 group shrinks from 7
                // vectors to 1. Index 8 moves 7 vectors to slot 476, then source 7..14 to 491,
                // 15..22 to 507 and 23..30 to 523.
                int nextSource = index - 8 + 1;
                System.Buffer.BlockCopy(_sortedData,               0, _matrixData, _MatrixArrayOffsets[index][0] * vectorSize, (8 - nextSource) * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (8  - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][1] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (16 - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (24 - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 15..23 have no column-0 group and copy three full groups to columns 1..3.
            if((15 <= index) && (index <= 23))
            {
                // Source UP2
                System.Buffer.BlockCopy(_sortedData,  0 * vectorSize, _matrixData, _MatrixArrayOffsets[index][1] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData,  8 * vectorSize, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, 16 * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 24..30 shrink column 1 from 7 vectors to 1, with full groups in columns 2 and
            // 3.
            if((24 <= index) && (index <= 30))
            {
                int nextSource = index - 24 + 1;
                System.Buffer.BlockCopy(_sortedData,               0, _matrixData, _MatrixArrayOffsets[index][1] * vectorSize, (8 - nextSource) * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (8  - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (16 - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 31..39 copy two full groups, to columns 2 and 3.
            if((31 <= index) && (index <= 39))
            {
                // Source UP2
                System.Buffer.BlockCopy(_sortedData,  0 * vectorSize, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData,  8 * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 40..46 shrink column 2 and keep column 3 full.
            if((40 <= index) && (index <= 46))
            {
                int nextSource = index - 40 + 1;
                System.Buffer.BlockCopy(_sortedData,               0, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, (8 - nextSource) * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (8 - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 47..55 copy one full group to column 3.
            if((47 <= index) && (index <= 55))
            {
                // Source UP2
                System.Buffer.BlockCopy(_sortedData,  0 * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 56..62 shrink column 3 down to 1 vector. Index 62 copies a single vector to
            // slot 2015, the last slot of the layout.
            if((56 <= index) && (index <= 62))
            {
                int nextSource = index - 56 + 1;
                System.Buffer.BlockCopy(_sortedData, 0, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, (8 - nextSource) * vectorSize);
            }

            // Post-offset index 62 (raw 77) ends the measurement and hands over speed and matrix
            // together.
            if(index == _matrixShotCount - 1)
            {
                OnMatrixDataReady(_speedData, _matrixData, _speedDataSize + _matrixDataSize);
                CreateSpeedDataArray();
                CreateMatrixDataArray();
            }
        }


        /**
         * Metrology 16x4 Slave processing function
         */
        override protected void ProcessMetrology(int index)
        {
        }


        /// <summary>
        /// Takes no action on the block. The master's LausSw methods already write all 28 slots of
        /// that layout.
        /// </summary>
        override protected void ProcessLausSwBasic(int index)
        {

        }


        /// <summary>
        /// Likewise empty for the two Golay LausSw passes.
        /// </summary>
        override protected void ProcessLausSwGolay(int index)
        {

        }


        /// <summary>
        /// The slave's share of the TFM layout, using the same split as ProcessBscanLinear but with
        /// no speed shots. It fires on index 14.
        /// </summary>
        override protected void ProcessLausTfmBasic(int index)
        {
            // Data arrangement
            int destIndex;
            int nbVectors;
            if(index < 8)
            {
                nbVectors = 8;
                destIndex = (index * (2 * _linearShotCount - 1 - index)) / 2 + _linearShotCount / 2;
            }
            else
            {
                int subIndex = index - 8;
                nbVectors = 8 - 1 - subIndex;
                destIndex = 92 + (subIndex * (15 - subIndex)) / 2;
            }

            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < nbVectors; ++vectorIndex)
            {
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, _linearData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            if(index == _linearShotCount - 1)
            {
                OnLausTfmBasicDataReady(_linearData);
                CreateLinearDataArray();
            }
        }


        /// <summary>
        /// Golay TFM: pass A is indices 0..14 and pass B is 15..29, in the same slots of each
        /// buffer. It completes at index 29.
        /// </summary>
        override protected void ProcessLausTfmGolay(int index)
        {
            int a = index / _linearShotCount;
            int b = index % _linearShotCount;
            short[] golayData = (a == 0 ? _golayAData : _golayBData);

            // Data arrangement
            int destIndex;
            int nbVectors;
            if(b < 8)
            {
                nbVectors = 8;
                destIndex = (b * (2 * _linearShotCount - 1 - b)) / 2 + _linearShotCount / 2;
            }
            else
            {
                int subIndex = b - 8;
                nbVectors = 8 - 1 - subIndex;
                destIndex = 92 + (subIndex * (15 - subIndex)) / 2;
            }

            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < nbVectors; ++vectorIndex)
            {
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, golayData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            if((a == 1) && (b == _linearShotCount - 1))
            {
                OnLausTfmGolayDataReady(_golayAData, _golayBData);
                CreateGolayDataArrays();
            }
        }

        /// <summary>
        /// Every call is treated as a complete measurement: it copies 32 vectors and raises the
        /// event at once, with no shot counting.
        /// </summary>
        override protected void ProcessLausPlainBasic(int index)
        {
            // Data for only one shot. Be careful the SlaveGate will be reset as soon as the block is received
            short[] singleData = new short[8192 * 16];  //! Attention une seule shot pour cette mesure
            int vectorSize = 8192;
            // 32 vectors of 8192 bytes = 262144 bytes, exactly the 131072 shorts allocated above.
            for(int vectorIndex = 0; vectorIndex < 32; ++vectorIndex)
            {
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, singleData, vectorIndex * vectorSize, vectorSize);
            }

            // A new array is built on each call, so the handler keeps data that the next block
            // cannot overwrite.
            OnLausPlainBasicDataReady(singleData);
        }


        /// <summary>
        /// Uses two shots: shot 0 is parked in _lausSingleDataArray, and any later index pairs it
        /// with a fresh copy of the current block. The event is then raised and the held buffer
        /// re-created.
        /// </summary>
        override protected void ProcessLausPlainGolay(int index)
        {
            int vectorSize = 8192;
            // Shot 0 must arrive before the other shot. Otherwise the event pairs the new block
            // with whatever _lausSingleDataArray holds at that time.
            if(index == 0)
            {
                for(int vectorIndex = 0; vectorIndex < 32; ++vectorIndex)
                {
                    System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, _lausSingleDataArray, vectorIndex * vectorSize, vectorSize);
                }
            }
            else
            {
                short[] singleData = new short[8192 * 16];  //! Attention une seule shot pour cette mesure
                for(int vectorIndex = 0; vectorIndex < 32; ++vectorIndex)
                {
                    System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, singleData, vectorIndex * vectorSize, vectorSize);
                }

                OnLausPlainGolayDataReady(_lausSingleDataArray, singleData);
                CreateLausSingleDataArray();
            }
        }
    }
}
