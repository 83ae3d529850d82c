/*
 * Rebuilds framed packets from a TCP byte stream, reorders each packet's 16-bit samples into a
 * shared scratch array, and gathers multi-packet acquisitions into per-mode arrays that
 * subscribers receive through events. PortData_TcpDataReceived queues each chunk and drains every
 * complete packet through GetCompletedData. OnNewDataBlock then checks the 16-byte header, picks a
 * reordering routine by data type, and dispatches to a Process method. The base class owns
 * framing, sorting and sensor-check assembly, while a subclass supplies vector counts and per-mode
 * assembly; the 8x4 master fills triangular pair layouts from numbered shots. The two static
 * calculators map a sensor number to master and slave indices.
 */
using PortClientShared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommunicationShared 
{
    public static class SensorCalculator8x4
    {
        /// <summary>
        /// Numbers 0 to 31 map to themselves, and anything else gives -1.
        /// </summary>
        public static void GetSingleSensor(int sensor, out int sensorMaster)
        {
            if (0 <= sensor && sensor < 32)
                sensorMaster = sensor;
            else
                sensorMaster = -1;
        }

        /// <summary>
        /// Numbers 0 to 7 map to themselves, and anything else gives -1.
        /// </summary>
        public static void GetQuadroSensor(int sensor, out int sensorMaster)
        {
            if (0 <= sensor && sensor < 8)
                sensorMaster = sensor;
            else
                sensorMaster = -1;
        }
    }

    public static class SensorCalculator16x4
    {
        /// <summary>
        /// Splits the number into rows of 16: offsets 0–7 of a row go to the master and offsets
        /// 8–15 to the slave, and each side numbers its own rows of 8. Example: 21 is row 1, offset
        /// 5, so master 13; 29 is row 1, offset 13, so slave 13. The side not chosen is -1.
        /// </summary>
        public static void GetSingleSensor(int sensor, out int sensorMaster, out int sensorSlave)
        {
            int iLine = sensor / 16;
            int iSensorOff = sensor % 16;
            if (iSensorOff < 8)
            {
                sensorMaster = iLine * 8 + iSensorOff;
                sensorSlave = -1;
            }
            else
            {
                sensorMaster = -1;
                sensorSlave = iLine * 8 + (iSensorOff - 8);
            }
        }

        /// <summary>
        /// Numbers 0–7 go to the master unchanged and 8–15 go to the slave as 0–7. The other output
        /// is -1, and both are -1 for numbers outside 0–15.
        /// </summary>
        public static void GetQuadroSensor(int sensor, out int sensorMaster, out int sensorSlave)
        {
            if (0 <= sensor && sensor < 8)
                sensorMaster = sensor;
            else
                sensorMaster = -1;
            if (8 <= sensor && sensor < 16)
                sensorSlave = sensor - 8;
            else
                sensorSlave = -1;
        }
    }

    /// <summary>
    /// Subclasses supply the two vector counts and the per-mode Process methods, and the
    /// constructor sizes every array from them.
    /// </summary>
    public abstract class MiraNeoDataReceiverBase
    {
        /// <summary>
        /// Values match the type byte at offset 4 of a packet header. OnNewDataBlock uses them to
        /// choose both the reordering routine and the Process handler.
        /// </summary>
        public enum DataTypeEnum : int
        {
            None = 0,
            SensorCheck = 9,
            AscanLinear = 41,
            AscanMatrix = 42,
            AscanMetrology = 45,
            BscanLinear = 51,
            BscanLinearGolay = 52,
            BscanMatrix = 55,
            LausSwBasic = 61,
            LausSwGolay = 62,
            LausTfmBasic = 63,
            LausTfmGolay = 64,
            LausPlainBasic = 65,
            LausPlainGolay = 66,
        };

        /// <summary>
        /// Must be assigned before StartReceiving subscribes to its TcpDataReceived event.
        /// </summary>
        public PortClient PortData = null;

        protected MiraNeoDeviceState _deviceState = null;

        /// <summary>
        /// Supplies the filler samples written by SetDataAsSortedWithNoise.
        /// </summary>
        protected System.Random _randomGenerator = new System.Random();

        protected int _noiseCheckCount = 9;

        protected int _pairCheckCount = 32;

        /// <summary>
        /// Set when speed shot 0 arrives; the A-scan and B-scan ready events report the time
        /// elapsed since then.
        /// </summary>
        protected DateTime _time0;

        /// <summary>
        /// Scratch buffer rewritten by every packet. Process methods copy out of it before the next
        /// packet arrives.
        /// </summary>
        protected short[] _sortedData = null;

        protected short[] _sensorCheckData = null;

        protected short[] _ascanMetrologyData = null;

        /// <summary>
        /// Receives 32 gain values from the final metrology packet.
        /// </summary>
        protected short[] _ascanMetrologyGain = null;

        protected short[] _speedData = null;

        /// <summary>
        /// Sum of packet sizes in bytes, header included, for the current speed set.
        /// </summary>
        protected int _speedDataSize = 0;

        protected short[] _linearData = null;

        protected int _linearDataSize = 0;

        protected short[] _golayAData = null;

        protected short[] _golayBData = null;

        protected int _golayDataSize = 0;

        protected short[] _matrixData = null;

        protected int _matrixDataSize = 0;

        protected short[] _lausSwBasicData = null;

        protected short[] _lausSwGolayADataArray = null;

        protected short[] _lausSwGolayBDataArray = null;

        protected short[] _lausSingleDataArray = null;

        /// <summary>
        /// Byte FIFO created in StartReceiving. Chunks are appended to it, and whole packets are
        /// removed from its front.
        /// </summary>
        protected CircularQueue<byte> Queue;

        /// <summary>
        /// Number of vectors in one complete linear set; it sizes the speed, linear and Golay
        /// arrays.
        /// </summary>
        protected abstract int _linearVectorCount { get; }

        protected abstract int _matrixVectorCount { get; }

        /// <summary>
        /// 9 + 32 = 41 sensor-check packets, indices 0 to 40.
        /// </summary>
        protected int _sensorCheckCount { get { return _noiseCheckCount + _pairCheckCount; } }

        /// <summary>
        /// One framed packet: the 16-byte header and its payload of vectorCount × vectorLength
        /// 16-bit samples.
        /// </summary>
        protected class RawDataPacket
        {
            public byte[] Header;

            public byte[] Data;

            public RawDataPacket(byte[] header, byte[] data)
            {
                Header = header;
                Data = data;
            }
        }

        /// <summary>
        /// Raised when packet index 0 of an acquisition arrives.
        /// </summary>
        public event Action FirstSectorBlockReceivedEvent;

        public event Action<short[]> SensorCheckDataReadyEvent;

        public event Action<short[], int, TimeSpan> AscanAnalysisDataReadyEvent;

        public event Action<short[], short[], int, TimeSpan> LinearDataReadyEvent;

        public event Action<short[], short[], int, TimeSpan> MatrixDataReadyEvent;

        public event Action<short[], short[], short[], int, TimeSpan> BscanGolayDataReadyEvent;

        public event Action<short[], short[]> MetrologyDataReadyEvent;

        public event Action<short[]> LausSwBaiscDataReadyEvent;

        public event Action<short[], short[]> LausSwGolayDataReadyEvent;

        public event Action<short[]> LausTfmBasicDataReadyEvent;

        public event Action<short[], short[]> LausTfmGolayDataReadyEvent;

        public event Action<short[]> LausPlainBasicDataReadyEvent;

        public event Action<short[], short[]> LausPlainGolayDataReadyEvent;

        public event DelegateSaveRawData SaveRawDataEvent;

        public event DelegateSaveSortedData SaveSortedDataEvent;

        /// <summary>
        /// Raised with every raw TCP chunk, before framing.
        /// </summary>
        public event Action<byte[]> NewDataFromNetwork;

        /// <summary>
        /// Raised for each framed packet, before its header is range-checked.
        /// </summary>
        public event DelegateNewDataBlock NewDataBlockReceived;

        protected void OnFirstSectorBlockReceived() => FirstSectorBlockReceivedEvent?.Invoke();

        protected void OnSensorCheckDataReady(short[] data) => SensorCheckDataReadyEvent?.Invoke(data);

        protected void OnAscanAnalysisDataReady(short[] data, int dataSize) => AscanAnalysisDataReadyEvent?.Invoke(data, dataSize, DateTime.Now - _time0);

        protected void OnLinearDataReady(short[] speedData, short[] linearData, int dataSize) => LinearDataReadyEvent?.Invoke(speedData, linearData, dataSize, DateTime.Now - _time0);

        protected void OnMatrixDataReady(short[] speedData, short[] matrixData, int dataSize) => MatrixDataReadyEvent?.Invoke(speedData, matrixData, dataSize, DateTime.Now - _time0);

        protected void OnBscanGolayDataReady(short[] speedData, short[] golayAData, short[] golayBData, int dataSize) => BscanGolayDataReadyEvent?.Invoke(speedData, golayAData, golayBData, dataSize, DateTime.Now - _time0);

        protected void OnMetrologyDataReady(short[] data, short[] gain) => MetrologyDataReadyEvent?.Invoke(data, gain);

        protected void OnLausSwBaiscDataReady(short[] data) => LausSwBaiscDataReadyEvent?.Invoke(data);

        protected void OnLausSwGolayDataReady(short[] dataA, short[] dataB) => LausSwGolayDataReadyEvent?.Invoke(dataA, dataB);

        protected void OnLausTfmBasicDataReady(short[] data) => LausTfmBasicDataReadyEvent?.Invoke(data);

        protected void OnLausTfmGolayDataReady(short[] dataA, short[] dataB) => LausTfmGolayDataReadyEvent?.Invoke(dataA, dataB);

        protected void OnLausPlainBasicDataReady(short[] data) => LausPlainBasicDataReadyEvent?.Invoke(data);

        protected void OnLausPlainGolayDataReady(short[] dataA, short[] dataB) => LausPlainGolayDataReadyEvent?.Invoke(dataA, dataB);

        /// <summary>
        /// The file prefix is the enum name, for example "BscanLinear", unless a subclass overrides
        /// GetFilePrefixForSaving.
        /// </summary>
        protected virtual void OnSaveRawData(DataTypeEnum dataType, int dataIndex, byte[] header, byte[] data) => SaveRawDataEvent?.Invoke(GetFilePrefixForSaving(dataType), dataIndex, header, data);

        protected virtual string GetFilePrefixForSaving(DataTypeEnum dataType) => dataType.ToString();

        /// <summary>
        /// Hands over _sortedData itself, so a handler must finish with it before the next packet
        /// overwrites it.
        /// </summary>
        protected virtual void OnSaveSortedData(DataTypeEnum dataType, int dataIndex) => SaveSortedDataEvent?.Invoke((int)dataType, dataIndex, _sortedData);

        /// <summary>
        /// Room for 32 vectors of DataHelper.MAX_VECTOR_LENGTH samples each.
        /// </summary>
        protected void CreateSortedDataArray() => _sortedData = new short[32 * DataHelper.MAX_VECTOR_LENGTH];

        /// <summary>
        /// Room for 41 slots of 32 vectors: 9 × 32 = 288 noise vectors plus 32 × 32 = 1024 pair
        /// vectors, 1312 in all, each DataHelper.SORTED_VECTOR_LENGTH samples long.
        /// </summary>
        protected void CreateSensorCheckDataArray()
        {
            int count = 0;
            count += _noiseCheckCount * 32;
            count += 32 * 32;
            _sensorCheckData = new short[count * DataHelper.SORTED_VECTOR_LENGTH];
        }

        protected void CreateAscanMetrologyDataArray()
        {
            // One row per metrology index, up to DataHelper.MAX_VECTOR_COUNT rows.
            _ascanMetrologyData = new short[DataHelper.MAX_VECTOR_COUNT * DataHelper.SORTED_VECTOR_LENGTH];
            _ascanMetrologyGain = new short[DataHelper.MAX_VECTOR_COUNT];
        }

        protected void CreateSpeedDataArray()
        {
            // A new array is allocated rather than cleared, so an array already delivered stays
            // with its subscriber; the size counter restarts at 0.
            _speedData = new short[_linearVectorCount * DataHelper.SORTED_VECTOR_LENGTH];
            _speedDataSize = 0;
        }

        protected void CreateLinearDataArray()
        {
            _linearData = new short[_linearVectorCount * DataHelper.SORTED_VECTOR_LENGTH];
            _linearDataSize = 0;
        }

        protected void CreateGolayDataArrays()
        {
            _golayAData = new short[_linearVectorCount * DataHelper.SORTED_VECTOR_LENGTH];
            _golayBData = new short[_linearVectorCount * DataHelper.SORTED_VECTOR_LENGTH];
            _golayDataSize = 0;
        }

        protected void CreateMatrixDataArray()
        {
            _matrixData = new short[_matrixVectorCount * DataHelper.SORTED_VECTOR_LENGTH];
            _matrixDataSize = 0;
        }

        protected void CreateLausSwBasicDataArray() => _lausSwBasicData = new short[28 * DataHelper.SORTED_VECTOR_LENGTH];

        protected void CreateLausSwGolayDataArrays()
        {
            _lausSwGolayADataArray = new short[28 * DataHelper.SORTED_VECTOR_LENGTH];
            _lausSwGolayBDataArray = new short[28 * DataHelper.SORTED_VECTOR_LENGTH];
        }

        protected void CreateLausSingleDataArray() => _lausSingleDataArray = new short[32 * DataHelper.MAX_VECTOR_LENGTH];

        /// <summary>
        /// Runs from the base constructor, before a subclass constructor body. So the overridden
        /// vector counts must not depend on fields that a subclass constructor sets.
        /// </summary>
        protected void CreateAllDataArrays()
        {
            CreateSortedDataArray();
            CreateSensorCheckDataArray();
            CreateAscanMetrologyDataArray();
            CreateSpeedDataArray();
            CreateLinearDataArray();
            CreateGolayDataArrays();
            CreateMatrixDataArray();
            CreateLausSwBasicDataArray();
            CreateLausSwGolayDataArrays();
            CreateLausSingleDataArray();
        }

        public MiraNeoDataReceiverBase(MiraNeoDeviceState deviceState)
        {
            _deviceState = deviceState;
            CreateAllDataArrays();
        }

        /// <summary>
        /// Requires an earlier StartReceiving, since StopReceiving uses PortData and the queue
        /// created there.
        /// </summary>
        public void Dispose() => StopReceiving();

        public virtual void StartReceiving()
        {
            // A fresh queue on each start drops any partial packet left from an earlier session.
            Queue = new CircularQueue<byte>(4400000, 1);
            PortData.TcpDataReceived += PortData_TcpDataReceived;
        }

        public virtual void StopReceiving()
        {
            // Unsubscribing first stops new chunks from being queued before the queue is emptied.
            PortData.TcpDataReceived -= PortData_TcpDataReceived;
            Queue.Clean();
        }

        /// <summary>
        /// A chunk may hold part of a packet, one packet or several. The loop therefore extracts
        /// until GetCompletedData finds no complete packet, and the rest waits for later chunks.
        /// </summary>
        protected void PortData_TcpDataReceived(byte[] data)
        {
            NewDataFromNetwork?.Invoke(data);
            Queue.Enqueue(data, 0, data.Length);
            while (true)
            {
                var packet = GetCompletedData();
                if (packet == null)
                    break;
                OnNewDataBlock(packet.Header, packet.Data);
            }
        }

        /// <summary>
        /// Looks at the first 16 queued bytes for the sync value 0xFAFAFAFA and steps past anything
        /// else 4 bytes at a time. It then takes the payload length from the header. It returns
        /// null when fewer than 16 bytes are queued or the payload is not yet complete.
        /// </summary>
        protected RawDataPacket GetCompletedData()
        {
            while (true)
            {
                if (!Queue.Read(0, 16, out byte[] header))
                    break;
                if (BitConverter.ToUInt32(header, 0) == 0xFAFAFAFAu)
                {
                    // Length is counted in 16-bit samples, so payload bytes = count × length × 2.
                    // For example, 32 vectors of 1000 samples give 64000 bytes.
                    int vectorLength = BitConverter.ToInt16(header, 8);
                    int dataLength = BitConverter.ToInt16(header, 10) * vectorLength * 2;
                    // A negative length or byte total marks a false sync match, so only the 4 sync
                    // bytes are dropped and the scan goes on.
                    if (vectorLength < 0 || dataLength < 0)
                    {
                        Queue.Dequeue(4);
                        continue;
                    }
                    // A header with zero length or count forms a complete packet on its own.
                    if (dataLength == 0)
                    {
                        Queue.Dequeue(16);
                        return new RawDataPacket(header, new byte[0]);
                    }
                    var data = Queue.Dequeue(16, dataLength);
                    // A null payload is taken as not yet fully arrived, which ends the scan until
                    // more data comes.
                    if (data == null)
                        return null;
                    return new RawDataPacket(header, data);
                }
                // Not a header start: advance 4 bytes and test again.
                Queue.Dequeue(4);
            }
            return null;
        }

        protected void OnNewDataBlock(byte[] header, byte[] buffer)
        {
            NewDataBlockReceived?.Invoke(header, buffer);

            ParseHeader(header, out var dataType, out var dataIndex, out var vectorLength, out var vectorCount);
            // Packets whose sizes are out of range, or whose payload is shorter than the header
            // claims, are dropped before saving or sorting.
            if (vectorLength < 0 || vectorLength > DataHelper.MAX_VECTOR_LENGTH ||
                vectorCount < 0 || vectorCount > DataHelper.MAX_VECTOR_COUNT ||
                buffer.Length < vectorCount * vectorLength * 2)
                return;
            OnSaveRawData(dataType, dataIndex, header, buffer);
            // Each type group is reordered into _sortedData differently. B-scans are padded with a
            // cloned tail, metrology and these LAUS types are copied vector by vector, and the
            // rest go through DataHelper.SortRawData with the slot length each needs.
            if (dataType == DataTypeEnum.BscanLinear || dataType == DataTypeEnum.BscanLinearGolay || dataType == DataTypeEnum.BscanMatrix)
                SetDataAsSortedWithTailClone(buffer, vectorCount, vectorLength);
            if (dataType == DataTypeEnum.AscanMetrology || dataType == DataTypeEnum.LausSwBasic ||
                dataType == DataTypeEnum.LausSwGolay || dataType == DataTypeEnum.LausTfmBasic ||
                dataType == DataTypeEnum.LausTfmGolay)
                SetDataAsSorted(buffer, vectorCount, vectorLength);

            if (dataType == DataTypeEnum.AscanLinear || dataType == DataTypeEnum.AscanMatrix ||
                dataType == DataTypeEnum.SensorCheck)
                SetDataAsNotSorted(buffer, vectorLength, DataHelper.SORTED_VECTOR_LENGTH);
            if (dataType == DataTypeEnum.LausPlainBasic || dataType == DataTypeEnum.LausPlainGolay)
                SetDataAsNotSorted(buffer, vectorLength, DataHelper.MAX_VECTOR_LENGTH);
            OnSaveSortedData(dataType, dataIndex);

            // The size reported to the Process methods counts the 16-byte header as well as the
            // payload.
            int packetSize = buffer.Length + 16;

            switch (dataType)
            {
                // None and unknown types are saved but not processed further.
                case DataTypeEnum.None: break;
                case DataTypeEnum.SensorCheck: ProcessSensorCheck(dataIndex); break;
                case DataTypeEnum.AscanLinear: ProcessAscan(dataIndex, packetSize); break;
                case DataTypeEnum.AscanMatrix: ProcessAscan(dataIndex, packetSize); break;
                case DataTypeEnum.BscanLinear: ProcessBscanLinear(dataIndex, packetSize); break;
                case DataTypeEnum.BscanLinearGolay: ProcessBscanGolay(dataIndex, packetSize); break;
                case DataTypeEnum.BscanMatrix: ProcessBscanMatrix(dataIndex, packetSize); break;
                case DataTypeEnum.AscanMetrology: ProcessMetrology(dataIndex); break;
                case DataTypeEnum.LausSwBasic: ProcessLausSwBasic(dataIndex); break;
                case DataTypeEnum.LausSwGolay: ProcessLausSwGolay(dataIndex); break;
                case DataTypeEnum.LausTfmBasic: ProcessLausTfmBasic(dataIndex); break;
                case DataTypeEnum.LausTfmGolay: ProcessLausTfmGolay(dataIndex); break;
                case DataTypeEnum.LausPlainBasic: ProcessLausPlainBasic(dataIndex); break;
                case DataTypeEnum.LausPlainGolay: ProcessLausPlainGolay(dataIndex); break;
                default: break;
            }
        }

        /// <summary>
        /// Each index fills its own slot of 32 vectors in _sensorCheckData, and the last index, 40,
        /// completes the set.
        /// </summary>
        protected void ProcessSensorCheck(int index)
        {
            if (index < 0 || index >= _sensorCheckCount)
                return;
            if (index == 0)
                OnFirstSectorBlockReceived();
            if (index < _noiseCheckCount)
            {
                // BlockCopy counts bytes, hence the factor 2 for 16-bit samples; index 5, for
                // example, lands at byte offset 5 × length.
                int length = 32 * DataHelper.SORTED_VECTOR_LENGTH * 2;
                Buffer.BlockCopy(_sortedData, 0, _sensorCheckData, index * length, length);
            }
            else
            {
                int length = 32 * DataHelper.SORTED_VECTOR_LENGTH * 2;
                Buffer.BlockCopy(_sortedData, 0, _sensorCheckData, index * length, length);
            }
            // A new array is allocated after delivery, so the next check cannot overwrite the one
            // the subscriber received.
            if (index == _sensorCheckCount - 1)
            {
                OnSensorCheckDataReady(_sensorCheckData);
                CreateSensorCheckDataArray();
            }
        }

        protected abstract void ProcessAscan(int index, int dataSize);

        protected abstract void ProcessBscanLinear(int index, int dataSize);

        protected abstract void ProcessBscanGolay(int index, int dataSize);

        protected abstract void ProcessBscanMatrix(int index, int dataSize);

        protected abstract void ProcessMetrology(int index);

        protected abstract void ProcessLausSwBasic(int index);

        protected abstract void ProcessLausSwGolay(int index);

        protected abstract void ProcessLausTfmBasic(int index);

        protected abstract void ProcessLausTfmGolay(int index);

        protected abstract void ProcessLausPlainBasic(int index);

        protected abstract void ProcessLausPlainGolay(int index);

        /// <summary>
        /// Byte 4 is the data type, byte 6 the packet index, and the 16-bit values at bytes 8 and
        /// 10 the vector length and count. The sensor-check index is read unsigned (0–255). Other
        /// types read it signed, so negative indices are possible, and ProcessSpeed and
        /// ProcessMetrology ignore them.
        /// </summary>
        private void ParseHeader(byte[] header, out DataTypeEnum dataType, out int dataIndex, out int vectorLength, out int vectorCount)
        {
            dataType = DataTypeEnum.None;
            dataIndex = int.MinValue;
            vectorLength = 0;
            vectorCount = 0;
            if (BitConverter.ToUInt32(header, 0) == 0xFAFAFAFAu)
            {
                var intType = header[4];
                dataType = (DataTypeEnum)intType;
                if (dataType == DataTypeEnum.SensorCheck)
                    dataIndex = header[6];
                else
                    dataIndex = (sbyte)header[6];
                vectorLength = BitConverter.ToInt16(header, 8);
                vectorCount = BitConverter.ToInt16(header, 10);
            }
        }

        /// <summary>
        /// Copies each vector into its own slot of DataHelper.MAX_VECTOR_LENGTH samples, and the
        /// clear leaves the rest of each slot zero. copy_shorts_count holds the vector size in
        /// bytes, as BlockCopy counts bytes.
        /// </summary>
        protected void SetDataAsSorted(byte[] buffer, int vectorCount, int vectorLength)
        {
            Array.Clear(_sortedData, 0, _sortedData.Length);
            int copy_shorts_count = vectorLength * 2;
            int vectorLengthDst = DataHelper.MAX_VECTOR_LENGTH * 2;
            int j = 0;
            int k = 0;
            for (int i = 0; i < vectorCount; i++)
            {
                Buffer.BlockCopy(buffer, j, _sortedData, k, copy_shorts_count);
                j += copy_shorts_count;
                k += vectorLengthDst;
            }
        }

        /// <summary>
        /// Works like SetDataAsSorted, but after each shorter vector it writes 128 random samples
        /// drawn between the minimum and maximum of its last 128 samples. Example: for a
        /// 1024-sample vector, samples 896–1023 set the range and positions 1024–1151 are filled.
        /// Random.Next excludes the upper bound and returns the minimum when both bounds are equal.
        /// </summary>
        protected void SetDataAsSortedWithNoise(byte[] buffer, int vectorCount, int vectorLength)
        {
            if (vectorLength == DataHelper.MAX_VECTOR_LENGTH)
                SetDataAsSorted(buffer, vectorCount, vectorLength);
            else
            {
                int noiseLength = 128;
                Array.Clear(_sortedData, 0, _sortedData.Length);
                int copy_shorts_count = vectorLength * 2;
                int vectorLengthDst = DataHelper.MAX_VECTOR_LENGTH * 2;
                int j = 0;
                int k = 0;
                int t = 0;
                for (int i = 0; i < vectorCount; i++)
                {
                    Buffer.BlockCopy(buffer, j, _sortedData, k, copy_shorts_count);

                    // t counts samples, not bytes, because Skip indexes the short array.
                    var queryNoise = _sortedData.Skip(t + vectorLength - noiseLength).Take(noiseLength);
                    var noiseMin = queryNoise.Min();
                    var noiseMax = queryNoise.Max();
                    for (int m = 0; m < noiseLength; m++)
                        _sortedData[t + vectorLength + m] = (short)_randomGenerator.Next(noiseMin, noiseMax);

                    j += copy_shorts_count;
                    k += vectorLengthDst;
                    t += DataHelper.MAX_VECTOR_LENGTH;
                }
            }
        }

        /// <summary>
        /// Copies each vector into a slot of DataHelper.SORTED_VECTOR_LENGTH samples, then repeats
        /// its last bytes directly after it.
        /// </summary>
        protected void SetDataAsSortedWithTailClone(byte[] buffer, int vectorCount, int vectorLength)
        {
            // A full-length vector needs no tail and is copied at the DataHelper.MAX_VECTOR_LENGTH
            // stride instead.
            if (vectorLength == DataHelper.MAX_VECTOR_LENGTH)
                SetDataAsSorted(buffer, vectorCount, vectorLength);
            else
            {
                int tailLength = 256;
                Array.Clear(_sortedData, 0, _sortedData.Length);
                int copy_shorts_count = vectorLength * 2;
                int vectorLengthDst = DataHelper.SORTED_VECTOR_LENGTH * 2;
                int j = 0;
                int k = 0;
                // t is the byte offset just past the current vector within its slot.
                int t = vectorLength * 2;
                // The tail is the smallest of 256 bytes (128 samples), the vector's own size and
                // the free space in the slot. Example with a 512-sample slot: a 200-sample vector
                // is 400 bytes, leaving 624 free, so 256 bytes are cloned and samples 72–199
                // reappear at 200–327. A vector that fills or exceeds the slot gives zero or less,
                // and nothing is cloned.
                int tailCopyLength = Math.Min(tailLength, Math.Min(copy_shorts_count, vectorLengthDst - copy_shorts_count));
                for (int i = 0; i < vectorCount; i++)
                {
                    Buffer.BlockCopy(buffer, j, _sortedData, k, copy_shorts_count);
                    if (tailCopyLength > 0)
                        Buffer.BlockCopy(_sortedData, t - tailCopyLength, _sortedData, t, tailCopyLength);
                    j += copy_shorts_count;
                    k += vectorLengthDst;
                    t += vectorLengthDst;
                }
            }
        }

        /// <summary>
        /// Clears the scratch buffer first, so a rejected packet leaves zeros rather than the
        /// previous packet's samples. The buffer must hold 32 vectors of vectorLengthSrc samples,
        /// each no longer than the destination slot.
        /// </summary>
        protected void SetDataAsNotSorted(byte[] buffer, int vectorLengthSrc, int vectorLengthDst)
        {
            Array.Clear(_sortedData, 0, _sortedData.Length);
            if (vectorLengthSrc < 0 || vectorLengthSrc > vectorLengthDst || buffer.Length < 32 * vectorLengthSrc * 2)
                return;
            // Pins the byte array so DataHelper.SortRawData can read it through a short pointer.
            unsafe
            {
                fixed (byte* psrc = buffer)
                {
                    short* psrcshort = (short*)psrc;
                    DataHelper.SortRawData(psrcshort, vectorLengthSrc, ref _sortedData, vectorLengthDst);
                }
            }
        }
    }

    /// <summary>
    /// For B-scans, packets 0–6 fill a speed set and later packets fill a linear, Golay or matrix
    /// set. Shot k writes n − k − 1 vectors, so n elements yield n(n − 1)/2 vectors.
    /// </summary>
    public class MiraNeoDataReceiver8x4Master : MiraNeoDataReceiverBase
    {
        /// <summary>
        /// Leading shots, indices 0 to 6, are routed to ProcessSpeed.
        /// </summary>
        protected int _speedShotCount = 7;

        protected int _linearShotCount = 7;

        protected int _matrixShotCount = 31;

        /// <summary>
        /// Metrology indices 0–31 carry data rows; index 32 or higher carries the gains and ends
        /// the set.
        /// </summary>
        protected int _metrologyLastInd = 32;

        /// <summary>
        /// 8 × 7 / 2 = 28 vectors, from 7 shots of 7, 6, …, 1 vectors.
        /// </summary>
        protected override int _linearVectorCount => 28;

        /// <summary>
        /// 32 × 31 / 2 = 496 vectors, from 31 shots of 31 down to 1.
        /// </summary>
        protected override int _matrixVectorCount => 496;

        public MiraNeoDataReceiver8x4Master(MiraNeoDeviceState deviceState) : base(deviceState) { }

        /// <summary>
        /// Copies the 32 sorted vectors into a new array for each packet, so each event owns its
        /// data; the reported size is 0.
        /// </summary>
        protected override void ProcessAscan(int index, int dataSize)
        {
            short[] ascanData = new short[32 * DataHelper.SORTED_VECTOR_LENGTH];
            int lineSize = DataHelper.SORTED_VECTOR_LENGTH * 2;
            Buffer.BlockCopy(_sortedData, 0, ascanData, 0, 32 * lineSize);
            OnAscanAnalysisDataReady(ascanData, 0);
        }

        /// <summary>
        /// Shot k writes 7 − k vectors starting at k(15 − k)/2, the number written by all earlier
        /// shots. Example: k = 2 starts at 2 × 13 / 2 = 13 (7 + 6) and writes vectors 13–17; k = 6
        /// writes vector 27, the last of 28.
        /// </summary>
        protected void ProcessSpeed(int index, int dataSize)
        {
            if (index < 0)
                return;
            // Index 0 starts a new set: it restarts the byte counter and the elapsed-time base,
            // and packet sizes are added only for later shots.
            if (index == 0)
            {
                OnFirstSectorBlockReceived();
                _speedDataSize = 0;
                _time0 = DateTime.Now;
            }
            else
                _speedDataSize += dataSize;

            int speedIndex = index * (2 * 8 - 2 - index + 1) / 2;
            int lineSize = DataHelper.SORTED_VECTOR_LENGTH * 2;
            for (int i = 0; i < 8 - index - 1; i++)
            {
                Buffer.BlockCopy(_sortedData, i * lineSize, _speedData, speedIndex * lineSize, lineSize);
                speedIndex++;
            }
        }

        /// <summary>
        /// Indices 0–6 are speed shots, and 7–13 become linear shots 0–6 with the same triangular
        /// placement as ProcessSpeed. Index 13 delivers both sets with their combined byte count
        /// and then reallocates them.
        /// </summary>
        protected override void ProcessBscanLinear(int index, int dataSize)
        {
            if (index < _speedShotCount)
            {
                ProcessSpeed(index, dataSize);
                return;
            }

            index -= _speedShotCount;
            _linearDataSize += dataSize;
            int linearIndex = index * (2 * 8 - 2 - index + 1) / 2;
            int lineSize = DataHelper.SORTED_VECTOR_LENGTH * 2;
            for (int i = 0; i < 8 - index - 1; i++)
            {
                Buffer.BlockCopy(_sortedData, i * lineSize, _linearData, linearIndex * lineSize, lineSize);
                linearIndex++;
            }
            if (index == _linearShotCount - 1)
            {
                OnLinearDataReady(_speedData, _linearData, _speedDataSize + _linearDataSize);
                CreateSpeedDataArray();
                CreateLinearDataArray();
            }
        }

        /// <summary>
        /// After the 7 speed shots, indices 7–13 fill Golay set A and 14–20 fill set B, each as
        /// shots 0–6 in the triangular layout. Example: index 16 becomes 9, which is set B, shot 2,
        /// writing vectors 13–17. The last shot of B delivers speed, A and B together.
        /// </summary>
        protected override void ProcessBscanGolay(int index, int dataSize)
        {
            if (index < _speedShotCount)
            {
                ProcessSpeed(index, dataSize);
                return;
            }

            index -= _speedShotCount;
            _golayDataSize += dataSize;
            var dstArrayIndex = index / _linearShotCount;
            var dstArray = dstArrayIndex == 0 ? _golayAData : _golayBData;
            var shotIndex = index % _linearShotCount;
            int golayViewIndex = shotIndex * (2 * 8 - 2 - shotIndex + 1) / 2;
            int lineSize = DataHelper.SORTED_VECTOR_LENGTH * 2;
            for (int i = 0; i < 8 - shotIndex - 1; i++)
            {
                Buffer.BlockCopy(_sortedData, i * lineSize, dstArray, golayViewIndex * lineSize, lineSize);
                golayViewIndex++;
            }
            if (dstArrayIndex == 1 && shotIndex == _linearShotCount - 1)
            {
                OnBscanGolayDataReady(_speedData, _golayAData, _golayBData, _speedDataSize + _golayDataSize);
                CreateSpeedDataArray();
                CreateGolayDataArrays();
            }
        }

        /// <summary>
        /// Indices 7–37 become matrix shots k = 0–30. Shot k writes 31 − k vectors starting at k(63
        /// − k)/2, so k = 1 starts at 31 and k = 30 writes the last vector, 495.
        /// </summary>
        protected override void ProcessBscanMatrix(int index, int dataSize)
        {
            if (index < _speedShotCount)
            {
                ProcessSpeed(index, dataSize);
                return;
            }

            index -= _speedShotCount;
            _matrixDataSize += dataSize;
            int matrixIndex = index * (32 * 2 - 2 - index + 1) / 2;
            int lineSize = DataHelper.SORTED_VECTOR_LENGTH * 2;
            for (int i = 0; i < 32 - index - 1; i++)
            {
                Buffer.BlockCopy(_sortedData, i * lineSize, _matrixData, matrixIndex * lineSize, lineSize);
                matrixIndex++;
            }
            if (index == _matrixShotCount - 1)
            {
                OnMatrixDataReady(_speedData, _matrixData, _speedDataSize + _matrixDataSize);
                CreateSpeedDataArray();
                CreateMatrixDataArray();
            }
        }

        /// <summary>
        /// Indices 0–31 each copy the first sorted vector into their own row. The following index
        /// copies 2 × 32 bytes, that is 32 gain samples, then delivers and reallocates the set.
        /// </summary>
        protected override void ProcessMetrology(int index)
        {
            if (index < 0)
                return;
            if (index == 0)
                OnFirstSectorBlockReceived();
            if (index < _metrologyLastInd)
            {
                int lineSize = DataHelper.SORTED_VECTOR_LENGTH * 2;
                Buffer.BlockCopy(_sortedData, 0, _ascanMetrologyData, index * lineSize, lineSize);
            }
            else
            {
                Buffer.BlockCopy(_sortedData, 0, _ascanMetrologyGain, 0, 2 * 32);
                OnMetrologyDataReady(_ascanMetrologyData, _ascanMetrologyGain);
                CreateAscanMetrologyDataArray();
            }
        }

        /// <summary>
        /// LAUS packets are still checked, sorted and saved by OnNewDataBlock, but this receiver
        /// builds nothing from them.
        /// </summary>
        protected override void ProcessLausSwBasic(int index) { }

        protected override void ProcessLausSwGolay(int index) { }

        protected override void ProcessLausTfmBasic(int index) { }

        protected override void ProcessLausTfmGolay(int index) { }

        protected override void ProcessLausPlainBasic(int index) { }

        protected override void ProcessLausPlainGolay(int index) { }
    }
}
