/*
 * Sorts the master's share of each received block into the inherited speed, linear, Golay, matrix
 * and LausSw buffers, and raises the matching ready event when the last shot of a measurement has
 * arrived. Each Process method gets a shot index. The Bscan methods send the first 15 shots to
 * ProcessSpeed and shift the rest down by 15 before placing them. Data leaves _sortedData in runs
 * of 8192 bytes and goes into packed triangular layouts whose remaining slots are written by the
 * slave receiver's offsets. Shot 0 resets the speed size and timer, so every measurement must
 * start at index 0.
 */
using System;

namespace CommunicationShared
{
    public class MiraNeoDataReceiver16x4Master : MiraNeoDataReceiverBase
    {
        /// <summary>
        /// 120 = 15 + 14 + ... + 1. The speed, linear, Golay and TFM layouts hold rows r = 0..14 of
        /// 15 - r vectors each, and row r starts at slot r*(31 - r)/2.
        /// </summary>
        override protected int _linearVectorCount
        {
            get { return 120; }
        }

        /// <summary>
        /// 2016 = 63 + 62 + ... + 1. Row 0 of the matrix layout is slots 0..62 and row 1 starts at
        /// 63, which the master's and slave's offset tables share between them.
        /// </summary>
        override protected int _matrixVectorCount
        {
            get { return 2016; }
        }

        // All attributes listed here are specific to Neo
        protected int _speedShotCount = 15;
        /// <summary>
        /// Shots per linear pass, per Golay half and per LausTfm pass. Post-offset shot 14
        /// completes a layout. The speed prefix above also has 15 shots, so a linear measurement
        /// spans raw indices 0..29.
        /// </summary>
        protected int _linearShotCount = 15;
        /// <summary>
        /// 63 matrix shots follow the 15 speed shots, so a matrix measurement spans raw indices
        /// 0..77. Only post-offset indices 0..54 have rows in _MatrixArrayOffsets.
        /// </summary>
        protected int _matrixShotCount = 63;
        /// <summary>
        /// Each row gives the start slots, in vectors, of the up to four groups that one matrix
        /// shot (post-offset index = row) writes into _matrixData; columns are the groups. A -1
        /// marks a group the shot does not have, and the index ranges in ProcessBscanMatrix never
        /// read those entries. For example, row 0 {0, 15, 31, 47} receives 7, 8, 8 and 8 vectors.
        /// </summary>
        protected int[][] _MatrixArrayOffsets = new int[][]  {  new int[] {  0,  15,  31,  47},
                                                                new int[] { 63,  77,  93, 109},
                                                                new int[] {125, 138, 154, 170},
                                                                new int[] {186, 198, 214, 230},
                                                                new int[] {246, 257, 273, 289},
                                                                new int[] {305, 315, 331, 347},
                                                                new int[] {363, 372, 388, 404},
                                                                new int[] { -1, 428, 444, 460},
                                                                new int[] { -1, 483, 499, 515},
                                                                new int[] { -1, 537, 553, 569},
                                                                new int[] { -1, 590, 606, 622},
                                                                new int[] { -1, 642, 658, 674},
                                                                new int[] { -1, 693, 709, 725},
                                                                new int[] { -1, 743, 759, 775},
                                                                new int[] { -1, 792, 808, 824},
                                                                new int[] { -1, 840, 856, 872},
                                                                new int[] { -1, 888, 903, 919},
                                                                new int[] { -1, 935, 949, 965},
                                                                new int[] { -1, 981, 994,1010},
                                                                new int[] { -1,1026,1038,1054},
                                                                new int[] { -1,1070,1081,1097},
                                                                new int[] { -1,1113,1123,1139},
                                                                new int[] { -1,1155,1164,1180},
                                                                new int[] { -1,  -1,1204,1220},
                                                                new int[] { -1,  -1,1243,1259},
                                                                new int[] { -1,  -1,1281,1297},
                                                                new int[] { -1,  -1,1318,1334},
                                                                new int[] { -1,  -1,1354,1370},
                                                                new int[] { -1,  -1,1389,1405},
                                                                new int[] { -1,  -1,1423,1439},
                                                                new int[] { -1,  -1,1456,1472},
                                                                new int[] { -1,  -1,1488,1504},
                                                                new int[] { -1,  -1,1520,1535},
                                                                new int[] { -1,  -1,1551,1565},
                                                                new int[] { -1,  -1,1581,1594},
                                                                new int[] { -1,  -1,1610,1622},
                                                                new int[] { -1,  -1,1638,1649},
                                                                new int[] { -1,  -1,1665,1675},
                                                                new int[] { -1,  -1,1691,1700},
                                                                new int[] { -1,  -1,  -1,1724},
                                                                new int[] { -1,  -1,  -1,1747},
                                                                new int[] { -1,  -1,  -1,1769},
                                                                new int[] { -1,  -1,  -1,1790},
                                                                new int[] { -1,  -1,  -1,1810},
                                                                new int[] { -1,  -1,  -1,1829},
                                                                new int[] { -1,  -1,  -1,1847},
                                                                new int[] { -1,  -1,  -1,1864},
                                                                new int[] { -1,  -1,  -1,1880},
                                                                new int[] { -1,  -1,  -1,1896},
                                                                new int[] { -1,  -1,  -1,1911},
                                                                new int[] { -1,  -1,  -1,1925},
                                                                new int[] { -1,  -1,  -1,1938},
                                                                new int[] { -1,  -1,  -1,1950},
                                                                new int[] { -1,  -1,  -1,1961},
                                                                new int[] { -1,  -1,  -1,1971}   };


        // All attributes listed here are specific to Lure
        protected int _lausSwBasicShotCount = 7;



        /**
         * Constructor for this class.
         *
         * @params[in]  deviceState  : reference to a shared object in your winform containing the current state of the device.
         */
        public MiraNeoDataReceiver16x4Master(MiraNeoDeviceState deviceState) : base(deviceState)
        {
        }


        /**
         * Returns the file prefix to use for reception data saving
         *
         * @params[in]  dataType  : the data type
         */
        override protected string GetFilePrefixForSaving(DataTypeEnum dataType)
        {
            // The enum value's name plus "_master". This differs from the slave receiver's
            // "_slave" suffix, so the files saved by the two receivers never share a prefix.
            return dataType.ToString() + "_master";
        }


        /**
         * Ascan processing function
         */
        override protected void ProcessAscan(int index, int dataSize)
        {
            // BlockCopy counts bytes, so this 262144-short buffer is 524288 bytes, or eight blocks
            // of 65536 bytes. A new array starts zeroed.
            short[] singleAscan = new short[8192 * 32];
            int vectorSize = 8192;
            // One source block is 8 vectors of 8192 bytes = 65536 bytes.
            int blockSize = 8 * vectorSize;
            // The master fills the even blocks (byte offsets 0, 131072, 262144, 393216). The slave
            // receiver fills the odd ones, so this receiver's A-scan leaves the odd blocks at
            // zero.
            for(int sourceId = 0; sourceId < 4; ++sourceId)
            {
                System.Buffer.BlockCopy(_sortedData, sourceId * blockSize, singleAscan, sourceId * 2 * blockSize, blockSize);
            }

            // index and dataSize play no part here. A fresh array is built on every call, so the
            // handler keeps a buffer that later calls do not overwrite.
            this.OnAscanAnalysisDataReady(singleAscan, 0);
        }


        /// <summary>
        /// Places speed shot 0..14 into _speedData in the 120-slot triangle. It is reached only
        /// from the ProcessBscan methods, for raw indices below _speedShotCount.
        /// </summary>
        protected void ProcessSpeed(int index, int dataSize)
        {
            // Index 0 opens a measurement: it signals the first block, clears the speed size and
            // stamps _time0. If a measurement started at a later index, its sizes would add to the
            // previous count.
            if(index == 0)
            {
                OnFirstSectorBlockReceived();
                _speedDataSize = 0;                 // On restarting a new measurement init the size of the data the reader is waiting for
                _time0 = System.DateTime.Now;       // Measure the analysis + data time
            }
            // Added for every speed shot, including those that bring no master vectors, so the
            // total handed to the ready events covers all 15.
            _speedDataSize += dataSize;     // Will be used in processing the measurement data

            // Only the first shots carry data for the master
            if(index >= 7)
                return;

            // Data arrangement
            int destIndex = (index * (31 - index)) / 2;
            // Row index starts at index*(31 - index)/2, and the master writes its first 7 - index
            // vectors: index 0 gives slots 0..6, index 1 gives 15..20, index 6 gives slot 75 only.
            int vectorSize = 8192;
            // The loop count is 7 - index, which is not positive from index 7 on. That matches the
            // early return above.
            for(int vectorIndex = 0; vectorIndex < (8 - index - 1); ++vectorIndex)
            {
                // Source vectors are always read from the start of _sortedData in order. All
                // offsets and the length are byte counts.
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, _speedData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }
        }


        /**
         * Linear Scan processing function
         */
        override protected void ProcessBscanLinear(int index, int dataSize)
        {
            // The raw index counts speed shots first: raw 15 is linear shot 0 and raw 29 is the
            // last linear shot.
            if(index < _speedShotCount)
            {
                ProcessSpeed(index, dataSize);
                return;             // This is speed ultrasonic data
            }
            index -= _speedShotCount;       // Patch the index to account for speed data

            _linearDataSize += dataSize;    // Will be used in processing the measurement data

            // Data arrangement
            int destIndex = (index * (31 - index)) / 2;
            // Same layout as ProcessSpeed: linear shot i fills 7 - i slots from i*(31 - i)/2.
            // Shots 7..14 copy nothing here but still add to _linearDataSize, and shot 14 still
            // completes the set.
            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < (8 - index - 1); ++vectorIndex)
            { 
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, _linearData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            // Fires on post-offset shot 14 only, passing the speed and linear buffers with the
            // combined size of both parts.
            if(index == _linearShotCount - 1)
            {
                // The filled buffers are passed first, and only then do CreateSpeedDataArray and
                // CreateLinearDataArray run. The event therefore sees the fields as filled by this
                // measurement.
                OnLinearDataReady(_speedData, _linearData, _speedDataSize + _linearDataSize);
                CreateSpeedDataArray();
                CreateLinearDataArray();
            }
        }


        /// <summary>
        /// After the 15 speed shots come two passes of 15 shots, A then B, each placed in the
        /// linear triangle of its own buffer.
        /// </summary>
        override protected void ProcessBscanGolay(int index, int dataSize)
        {
            if(index < _speedShotCount)
            {
                ProcessSpeed(index, dataSize);
                return;             // This is speed ultrasonic data
            }
            index -= _speedShotCount;       // Patch the index to account for speed data

            _golayDataSize += dataSize;     // Will be used in processing the measurement data

            // a picks the pass and b the shot within it. Post-offset index 17 gives a = 1 and b =
            // 2, so 5 vectors go to B slots 29..33.
            int a = index / _linearShotCount;
            int b = index % _linearShotCount;
            short[] golayData = (a == 0 ? _golayAData : _golayBData);

            // Data arrangement
            int destIndex = (b * (31 - b)) / 2;
            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < (8 - b - 1); ++vectorIndex)
            { 
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, golayData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            // Completion is b = 14 of pass B, that is post-offset index 29 or raw index 44.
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
            // Each branch below covers one run of shot indices. It copies consecutive stretches of
            // _sortedData to that row's table offsets, and in the shrinking runs the first group
            // loses one vector per shot.
            int vectorSize = 8192;

            if((0 <= index) && (index <= 6))
            {
                // nextSource = index + 1, so the first group gets 7 - index vectors and the later
                // groups start 8 - nextSource vectors into _sortedData. Index 0 moves source
                // vectors 0..6 to slot 0, 7..14 to 15, 15..22 to 31 and 23..30 to 47.
                int nextSource = index + 1;
                // Source UP1
                System.Buffer.BlockCopy(_sortedData, 0, _matrixData, _MatrixArrayOffsets[index][0] * vectorSize, (8 - nextSource) * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (8 - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][1] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (16 - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (24 - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 7..15 have no column-0 group and copy three full groups from source vectors 0,
            // 8 and 16.
            if((7 <= index) && (index <= 15))
            {
                // Source UP1
                System.Buffer.BlockCopy(_sortedData, 0 * vectorSize, _matrixData, _MatrixArrayOffsets[index][1] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData,  8 * vectorSize, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, 16 * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 16..22 repeat the shrinking pattern one column later. Index 16 copies 7
            // vectors to column 1, then 8 from source vector 7 and 8 from source vector 15.
            if((16 <= index) && (index <= 22))
            {
                int nextSource = index - 16 + 1;
                // Source UP1
                System.Buffer.BlockCopy(_sortedData,               0, _matrixData, _MatrixArrayOffsets[index][1] * vectorSize, (8 - nextSource) * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (8  - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (16 - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 23..31 copy two full groups, to columns 2 and 3.
            if((23 <= index) && (index <= 31))
            {
                // Source UP1
                System.Buffer.BlockCopy(_sortedData,  0 * vectorSize, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, 8 * vectorSize);
                System.Buffer.BlockCopy(_sortedData,  8 * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 32..38 shrink column 2 from 7 vectors to 1, while column 3 stays at 8.
            if((32 <= index) && (index <= 38))
            {
                int nextSource = index - 32 + 1;
                // Source UP1
                System.Buffer.BlockCopy(_sortedData,               0, _matrixData, _MatrixArrayOffsets[index][2] * vectorSize, (8 - nextSource) * vectorSize);
                System.Buffer.BlockCopy(_sortedData, (8 - nextSource) * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 39..47 copy one full group to column 3.
            if((39 <= index) && (index <= 47))
            {
                // Source UP1
                System.Buffer.BlockCopy(_sortedData,  0 * vectorSize, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, 8 * vectorSize);
            }
            // Shots 48..54 copy 7 down to 1 vectors into column 3, and index 54 puts a single
            // vector at slot 1971. Indices 55..62 match no branch, so they only add their size.
            if((48 <= index) && (index <= 54))
            {
                int nextSource = index - 48 + 1;
                // Source DL1
                System.Buffer.BlockCopy(_sortedData, 0, _matrixData, _MatrixArrayOffsets[index][3] * vectorSize, (8 - nextSource) * vectorSize);
            }

            // Fires on post-offset index 62 (raw 77), once the 15 speed and 63 matrix shots are
            // counted.
            if(index == _matrixShotCount - 1)
            {
                OnMatrixDataReady(_speedData, _matrixData, _speedDataSize + _matrixDataSize);
                CreateSpeedDataArray();
                CreateMatrixDataArray();
            }
        }


        /**
         * Metrology 16x4 Master processing function
         */
        override protected void ProcessMetrology(int index)
        {
        }


        /// <summary>
        /// Seven LausSw shots with no speed prefix fill a 28-vector triangle with rows of 7, 6, ...
        /// 1. Index 0 marks the start of the measurement.
        /// </summary>
        override protected void ProcessLausSwBasic(int index)
        {
            if(index == 0)
            {
                OnFirstSectorBlockReceived();   // Signal the start of the measurement
            }

            // Rows start at index*(15 - index)/2: 0, 7, 13, 18, 22, 25, 27. The master writes all
            // 7 - index vectors of each row, so it fills the layout by itself.
            int destIndex = (index * (15 - index)) / 2;
            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < (8 - index - 1); ++vectorIndex)
            { 
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, _lausSwBasicData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            // Shot 6 completes the triangle. The buffer goes to the event before
            // CreateLausSwBasicDataArray runs.
            if(index == _lausSwBasicShotCount - 1)
            {
                OnLausSwBaiscDataReady(_lausSwBasicData);
                CreateLausSwBasicDataArray();
            }

        }


        /// <summary>
        /// Two passes of 7 shots, A then B, in the LausSw triangle. Unlike the basic variant,
        /// nothing here signals the first block.
        /// </summary>
        override protected void ProcessLausSwGolay(int index)
        {
            // Index 9 gives lausIndex 1 and shotIndex 2, so 5 vectors go to B slots 13..17.
            int lausIndex = index / _lausSwBasicShotCount;
            int shotIndex = index % _lausSwBasicShotCount;
            short[] golayData = lausIndex == 0 ? _lausSwGolayADataArray : _lausSwGolayBDataArray;

            // Data arrangement
            int destIndex = (shotIndex * (15 - shotIndex)) / 2;
            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < (8 - shotIndex - 1); ++vectorIndex)
            {
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, golayData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            // Ready at index 13, the last shot of pass B.
            if((lausIndex == 1) && (shotIndex == _lausSwBasicShotCount - 1))
            {
                OnLausSwGolayDataReady(_lausSwGolayADataArray, _lausSwGolayBDataArray);
                CreateLausSwGolayDataArrays();
            }
        }


        /// <summary>
        /// Same triangle as ProcessBscanLinear, without speed shots and writing to the same
        /// _linearData field. Shots 7..14 add no master vectors, and shot 14 completes the layout.
        /// </summary>
        override protected void ProcessLausTfmBasic(int index)
        {
            // Data arrangement
            int destIndex = (index * (31 - index)) / 2;
            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < (8 - index - 1); ++vectorIndex)
            { 
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, _linearData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            // Only _linearData is handed over and re-created, since no speed buffer takes part in
            // this mode.
            if(index == _linearShotCount - 1)
            {
                OnLausTfmBasicDataReady(_linearData);
                CreateLinearDataArray();
            }
        }


        /// <summary>
        /// Pass A is indices 0..14 and pass B is 15..29. It shares _golayAData and _golayBData with
        /// ProcessBscanGolay and completes at index 29.
        /// </summary>
        override protected void ProcessLausTfmGolay(int index)
        {
            int lausIndex = index / _linearShotCount;
            int shotIndex = index % _linearShotCount;
            short[] golayData = (lausIndex == 0 ? _golayAData : _golayBData);

            // Data arrangement
            int destIndex = (shotIndex * (31 - shotIndex)) / 2;
            int vectorSize = 8192;
            for(int vectorIndex = 0; vectorIndex < (8 - shotIndex - 1); ++vectorIndex)
            {
                System.Buffer.BlockCopy(_sortedData, vectorIndex * vectorSize, golayData, destIndex * vectorSize, vectorSize);
                destIndex++;
            }

            if((lausIndex == 1) && (shotIndex == _linearShotCount - 1))
            {
                OnLausTfmGolayDataReady(_golayAData, _golayBData);
                CreateGolayDataArrays();
            }
        }


        override protected void ProcessLausPlainBasic(int index)
        {
            // Not used because for LAUS Plains there is only one Block/Shot
        }


        override protected void ProcessLausPlainGolay(int index)
        {
            // Not used because for LAUS Plains there is only one Block/Shot
        }    
    }
}
