/*
 * Routes acquisition data from brick receivers into a collector that pairs master and slave
 * buffers and publishes combined results. Each of the three brick classes overrides the receiver
 * handlers of MiraNeoBrickBase and forwards every data kind to either the master or the slave
 * setters of MiraNeoDataCollector. A setter stores its arrays under one shared lock, raises
 * MasterDataReceivedEvent or SlaveDataReceivedEvent, then calls a per-kind On method that checks
 * whether a complete set is present. With WaitForSlave false, master data alone is published. With
 * it true, master and slave arrays are summed element by element and the later timestamp is kept,
 * and ready events are raised after the lock is released.
 */
using System;
using System.Linq;

namespace CommunicationShared
{
    /// <summary>
    /// Forwards A-scan, linear, matrix and Golay B-scan data to the collector's master setters and
    /// drops both LausTfm kinds.
    /// </summary>
    public class MiraNeoBrick8x4Master : MiraNeoBrickBase
    {
        public MiraNeoBrick8x4Master(MiraNeoDataCollector dataCollector) : base(dataCollector)
        {
        }

        /// <summary>
        /// Constant for each brick type: 1 here, 2 for MiraNeoBrick16x4Master and 4 for
        /// MiraNeoBrick16x4Slave.
        /// </summary>
        protected override int MainState { get => 1; }

        protected override void Receiver_AscanAnalysisDataReadyEvent(short[] data, int dataSize, TimeSpan time)
        {
            _dataCollector.SetAscanAnalysisDataMaster(data, dataSize, time);
        }

        protected override void Receiver_LinearDataReadyEvent(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            _dataCollector.SetLinearDataMaster(speedData, rawData, dataSize, time);
        }

        protected override void Receiver_MatrixDataReadyEvent(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            _dataCollector.SetMatrixDataMaster(speedData, rawData, dataSize, time);
        }

        protected override void Receiver_BscanGolayDataReadyEvent(short[] speedData, short[] dataA, short[] dataB, int dataSize, TimeSpan time)
        {
            _dataCollector.SetBscanGolayDataMaster(speedData, dataA, dataB, dataSize, time);
        }

        /// <summary>
        /// Because nothing is forwarded, LausTfm frames from this brick never fill the collector's
        /// master LausTfm slots.
        /// </summary>
        protected override void Receiver_LausTfmBasicDataReadyEvent(short[] data)
        {
            // do nothing
        }

        protected override void Receiver_LausTfmGolayDataReadyEvent(short[] dataA, short[] dataB)
        {
            // do nothing
        }
    }

    /// <summary>
    /// Same routing as MiraNeoBrick8x4Master, except that LausTfm basic and Golay data also reach
    /// the master setters.
    /// </summary>
    public class MiraNeoBrick16x4Master : MiraNeoBrickBase
    {
        public MiraNeoBrick16x4Master(MiraNeoDataCollector dataCollector) : base(dataCollector)
        {
        }

        protected override int MainState { get => 2; }

        protected override void Receiver_AscanAnalysisDataReadyEvent(short[] data, int dataSize, TimeSpan time)
        {
            _dataCollector.SetAscanAnalysisDataMaster(data, dataSize, time);
        }

        protected override void Receiver_LinearDataReadyEvent(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            _dataCollector.SetLinearDataMaster(speedData, rawData, dataSize, time);
        }

        protected override void Receiver_MatrixDataReadyEvent(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            _dataCollector.SetMatrixDataMaster(speedData, rawData, dataSize, time);
        }

        protected override void Receiver_BscanGolayDataReadyEvent(short[] speedData, short[] dataA, short[] dataB, int dataSize, TimeSpan time)
        {
            _dataCollector.SetBscanGolayDataMaster(speedData, dataA, dataB, dataSize, time);
        }

        protected override void Receiver_LausTfmBasicDataReadyEvent(short[] data)
        {
            _dataCollector.SetLausTfmBasicDataMaster(data);
        }

        protected override void Receiver_LausTfmGolayDataReadyEvent(short[] dataA, short[] dataB)
        {
            _dataCollector.SetLausTfmGolayDataMaster(dataA, dataB);
        }
    }

    /// <summary>
    /// Mirrors MiraNeoBrick16x4Master but calls the slave setters. Its A-scan, linear, matrix and
    /// Golay data are only combined when the collector's WaitForSlave is true, while LausTfm data
    /// always needs a slave part.
    /// </summary>
    public class MiraNeoBrick16x4Slave : MiraNeoBrickBase
    {
        public MiraNeoBrick16x4Slave(MiraNeoDataCollector dataCollector) : base(dataCollector)
        {
        }

        protected override int MainState { get => 4; }

        protected override void Receiver_AscanAnalysisDataReadyEvent(short[] data, int dataSize, TimeSpan time)
        {
            _dataCollector.SetAscanAnalysisDataSlave(data, dataSize, time);
        }

        protected override void Receiver_LinearDataReadyEvent(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            _dataCollector.SetLinearDataSlave(speedData, rawData, dataSize, time);
        }

        protected override void Receiver_MatrixDataReadyEvent(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            _dataCollector.SetMatrixDataSlave(speedData, rawData, dataSize, time);
        }

        protected override void Receiver_BscanGolayDataReadyEvent(short[] speedData, short[] dataA, short[] dataB, int dataSize, TimeSpan time)
        {
            _dataCollector.SetBscanGolayDataSlave(speedData, dataA, dataB, dataSize, time);
        }

        protected override void Receiver_LausTfmBasicDataReadyEvent(short[] data)
        {
            _dataCollector.SetLausTfmBasicDataSlave(data);
        }

        protected override void Receiver_LausTfmGolayDataReadyEvent(short[] dataA, short[] dataB)
        {
            _dataCollector.SetLausTfmGolayDataSlave(dataA, dataB);
        }
    }

    public class MiraNeoDataCollector : IDisposable
    {
        /// <summary>
        /// When true, each A-scan, linear, matrix and Golay On method waits for both sides and
        /// merges them. When false, only master slots are read and slave arrays stay stored. The
        /// field is read under _locker but written without it.
        /// </summary>
        public bool WaitForSlave = false;

        /// <summary>
        /// Used only in OnBscanGolayData and disposed in Dispose. The default is a
        /// DummyEnergyBoostingProcessing instance.
        /// </summary>
        public IEnergyBoostingProcessing EBoostingProcessing { get; set; } = new DummyEnergyBoostingProcessing();
        
        public event Action FirstSectorBlockReceivedEvent;
        public event Action MasterDataReceivedEvent;
        public event Action SlaveDataReceivedEvent;

        /// <summary>
        /// Set by StartCollecting. Cleared by Clear, SetSensorCheckData, SetMetrologyData and by
        /// each linear, matrix, Golay and LausTfm publication. The A-scan path leaves it unchanged.
        /// </summary>
        protected bool _collecting = false;

        /// <summary>
        /// Guards every buffer field. Each method copies what it needs inside the lock and raises
        /// events after leaving it, so subscriber code never runs while the lock is held.
        /// </summary>
        protected object _locker = new object();

        protected short[] _ascanAnalysisDataMaster = null;
        protected int _ascanDataSizeMaster = 0;
        protected TimeSpan _ascanTimeMaster;

        protected short[] _ascanAnalysisDataSlave = null;
        protected int _ascanDataSizeSlave = 0;
        protected TimeSpan _ascanTimeSlave;

        protected TimeSpan _timeMaster;
        protected TimeSpan _timeSlave;

        protected int _dataSizeMaster = 0;
        protected int _dataSizeSlave = 0;

        /// <summary>
        /// The speed and raw B-scan slots are shared by the linear and matrix setters, and the
        /// speed slots are also shared by the Golay setters. Whichever On method runs next consumes
        /// whatever is stored there.
        /// </summary>
        protected short[] _speedDataMaster = null;
        protected short[] _speedDataSlave = null;

        protected short[] _bscanDataMaster = null;
        protected short[] _bscanDataSlave = null;

        protected short[] _bscanADataMaster = null;
        protected short[] _bscanBDataMaster = null;

        protected short[] _bscanADataSlave = null;
        protected short[] _bscanBDataSlave = null;

        /// <summary>
        /// Switch data stored by SetLausSwBasicData or SetLausSwGolayData waits here. The next Laus
        /// publication attaches it and then nulls it.
        /// </summary>
        protected short[] _lausSw1Data = null;
        protected short[] _lausSw2Data = null;

        protected short[] _lausTfmBasicDataMaster = null;
        protected short[] _lausTfmBasicDataSlave = null;

        protected short[] _lausADataMaster = null;
        protected short[] _lausBDataMaster = null;

        protected short[] _lausADataSlave = null;
        protected short[] _lausBDataSlave = null;

        /// <summary>
        /// Resets the A-scan, speed, raw B-scan and size fields and _collecting. The Golay A/B
        /// arrays, the Laus arrays and the timestamps keep their current values.
        /// </summary>
        public void Clear()
        {
            lock (_locker)
            {
                _ascanAnalysisDataMaster = null;
                _ascanDataSizeMaster = 0;

                _ascanAnalysisDataSlave = null;
                _ascanDataSizeSlave = 0;

                _speedDataMaster = null;
                _speedDataSlave = null;

                _bscanDataMaster = null;
                _bscanDataSlave = null;

                _dataSizeMaster = 0;
                _dataSizeSlave = 0;

                _collecting = false;
            }
        }

        /// <summary>
        /// Sums element by element and truncates to the shorter input. Example: [30000, 5] and
        /// [10000, 7, 9] give length 2; 30000+10000=40000 is cast to short and, in the default
        /// unchecked context, wraps to -25536, so the result is [-25536, 12]. Callers check both
        /// arrays for null before calling.
        /// </summary>
        protected short[] Merge(short[] data1, short[] data2)
        {
            int size = Math.Min(data1.Length, data2.Length);

            short[] dataResult = new short[size];

            for (int i = 0; i < size; i++)
                dataResult[i] = (short)(data1[i] + data2[i]);

            return dataResult;
        }
        /// <summary>
        /// Keeps the later of the two timestamps. On a tie it returns time2, which equals time1.
        /// </summary>
        protected TimeSpan Merge(TimeSpan time1, TimeSpan time2)
        {
            if (time1 > time2)
            {
                return time1;
            }
            else
            {
                return time2;
            }
        }

        /// <summary>
        /// Flips the flag inside the lock but raises FirstSectorBlockReceivedEvent outside it. The
        /// event fires only on the transition from not collecting to collecting, so repeated calls
        /// raise nothing until something clears _collecting.
        /// </summary>
        public void StartCollecting()
        {
            bool collecting = false;

            lock (_locker)
            {
                if (!_collecting)
                {
                    _collecting = true;
                    collecting = true;
                }
            }

            if (collecting)
            {
                FirstSectorBlockReceivedEvent?.Invoke();
            }
        }

        public event Action<short[]> SensorCheckDataReadyEvent;
        /// <summary>
        /// Clears _collecting without taking the lock. A null array only clears the flag. Non-null
        /// data is forwarded at once without any master/slave pairing.
        /// </summary>
        public void SetSensorCheckData(short[] data)
        {
            _collecting = false;
            if (data != null)
            {
                SensorCheckDataReadyEvent?.Invoke(data);
            }
        }

        public event Action<short[], int, TimeSpan> AscanAnalysisDataReadyEvent;

        /// <summary>
        /// Overwrites any master A-scan not yet consumed. MasterDataReceivedEvent is raised before
        /// OnAscanAnalysisData tries to publish.
        /// </summary>
        public void SetAscanAnalysisDataMaster(short[] data, int dataSize, TimeSpan time)
        {
            lock (_locker)
            {
                _ascanAnalysisDataMaster = data;
                _ascanDataSizeMaster = dataSize;
                _ascanTimeMaster = time;
            }

            MasterDataReceivedEvent?.Invoke();

            OnAscanAnalysisData();
        }
        /// <summary>
        /// Overwrites any slave A-scan not yet consumed. This data is used only if WaitForSlave is
        /// true when OnAscanAnalysisData runs.
        /// </summary>
        public void SetAscanAnalysisDataSlave(short[] data, int dataSize, TimeSpan time)
        {
            lock (_locker)
            {
                _ascanAnalysisDataSlave = data;
                _ascanDataSizeSlave = dataSize;
                _ascanTimeSlave = time;
            }

            SlaveDataReceivedEvent?.Invoke();

            OnAscanAnalysisData();
        }

        /// <summary>
        /// Trace with WaitForSlave true: master arrives first and the slave slot is null, so
        /// nothing is published. When the slave arrives, both are merged, both slots are cleared
        /// and the event fires once. Without waiting, each master arrival publishes by itself.
        /// </summary>
        protected void OnAscanAnalysisData()
        {
            short[] analysisDataResult = null;
            int dataSize = 0;
            TimeSpan time = TimeSpan.Zero;

            lock (_locker)
            {
                if (WaitForSlave)
                {
                    if (_ascanAnalysisDataMaster != null && _ascanAnalysisDataSlave != null)
                    {
                        analysisDataResult = Merge(_ascanAnalysisDataMaster, _ascanAnalysisDataSlave);
                        // This is the sum of the reported sizes, not the merged array length.
                        // Example: sizes 512 and 512 give 1024, while the array keeps the shorter
                        // input's length.
                        dataSize = _ascanDataSizeMaster + _ascanDataSizeSlave;
                        time = Merge(_ascanTimeMaster, _ascanTimeSlave);

                        _ascanAnalysisDataMaster = null;
                        _ascanDataSizeMaster = 0;

                        _ascanAnalysisDataSlave = null;
                        _ascanDataSizeSlave = 0;
                    }
                }
                else
                {
                    // The slave A-scan slot is neither read nor cleared on this branch.
                    if (_ascanAnalysisDataMaster != null)
                    {
                        analysisDataResult = _ascanAnalysisDataMaster;
                        dataSize = _ascanDataSizeMaster;
                        time = _ascanTimeMaster;

                        _ascanAnalysisDataMaster = null;
                        _ascanDataSizeMaster = 0;
                    }
                }
            }

            // A null result means no complete set was found, so no event is raised.
            if (analysisDataResult != null)
            {
                AscanAnalysisDataReadyEvent?.Invoke(analysisDataResult, dataSize, time);
            }
        }

        public event Action<short[], short[], int, TimeSpan> LinearDataReadyEvent;
        public event Action<short[], short[], int, TimeSpan> MatrixDataReadyEvent;
        /// <summary>
        /// Writes the same slots as SetMatrixDataMaster, replacing any unconsumed master speed/raw
        /// pair of either kind.
        /// </summary>
        public void SetLinearDataMaster(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            lock (_locker)
            {
                _speedDataMaster = speedData;
                _bscanDataMaster = rawData;
                _dataSizeMaster = dataSize;
                _timeMaster = time;
            }

            MasterDataReceivedEvent?.Invoke();

            OnLinearData();
        }
        /// <summary>
        /// Writes the slave speed/raw slots that OnLinearData and OnMatrixData both read.
        /// </summary>
        public void SetLinearDataSlave(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            lock (_locker)
            {
                _speedDataSlave = speedData;
                _bscanDataSlave = rawData;
                _dataSizeSlave = dataSize;
                _timeSlave = time;
            }

            SlaveDataReceivedEvent?.Invoke();

            OnLinearData();
        }

        /// <summary>
        /// Needs a speed array and a raw array from each required side. A successful publication
        /// also clears _collecting, so a later StartCollecting raises FirstSectorBlockReceivedEvent
        /// again.
        /// </summary>
        protected void OnLinearData()
        {
            short[] speedResult = null;
            short[] linearResult = null;
            int dataSize = 0;
            TimeSpan time = TimeSpan.Zero;

            lock (_locker)
            {
                if (WaitForSlave)
                {
                    if (_speedDataMaster != null && _bscanDataMaster != null && _speedDataSlave != null && _bscanDataSlave != null)
                    {
                        speedResult = Merge(_speedDataMaster, _speedDataSlave);
                        linearResult = Merge(_bscanDataMaster, _bscanDataSlave);
                        // The size is a sum of the reported sizes, as in the A-scan path. The
                        // timestamp is the later of the two.
                        dataSize = _dataSizeMaster + _dataSizeSlave;
                        time = Merge(_timeMaster, _timeSlave);

                        _speedDataMaster = null;
                        _bscanDataMaster = null;
                        _dataSizeMaster = 0;

                        _speedDataSlave = null;
                        _bscanDataSlave = null;
                        _dataSizeSlave = 0;

                        _collecting = false;
                    }
                }
                else
                {
                    // Without waiting, slave speed/raw data stays stored until it is overwritten
                    // or Clear runs. A later switch to WaitForSlave could pair it with new master
                    // data.
                    if (_speedDataMaster != null && _bscanDataMaster != null)
                    {
                        speedResult = _speedDataMaster;
                        linearResult = _bscanDataMaster;
                        dataSize = _dataSizeMaster;
                        time = _timeMaster;

                        _speedDataMaster = null;
                        _bscanDataMaster = null;

                        _dataSizeMaster = 0;

                        _collecting = false;
                    }
                }
            }

            // Both results are set together inside the lock, so checking both here only filters
            // out the no-data case.
            if (speedResult != null && linearResult != null)
            {
                LinearDataReadyEvent?.Invoke(speedResult, linearResult, dataSize, time);
            }
        }

        /// <summary>
        /// Because the slots are shared with the linear setter, the caller decides the published
        /// event. Example: with WaitForSlave true, a linear master followed by a matrix slave
        /// completes the set inside OnMatrixData and raises MatrixDataReadyEvent.
        /// </summary>
        public void SetMatrixDataMaster(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            lock (_locker)
            {
                _speedDataMaster = speedData;
                _bscanDataMaster = rawData;
                _dataSizeMaster = dataSize;
                _timeMaster = time;
            }

            MasterDataReceivedEvent?.Invoke();

            OnMatrixData();
        }
        /// <summary>
        /// Writes the slave slots shared with SetLinearDataSlave.
        /// </summary>
        public void SetMatrixDataSlave(short[] speedData, short[] rawData, int dataSize, TimeSpan time)
        {
            lock (_locker)
            {
                _speedDataSlave = speedData;
                _bscanDataSlave = rawData;
                _dataSizeSlave = dataSize;
                _timeSlave = time;
            }

            SlaveDataReceivedEvent?.Invoke();

            OnMatrixData();
        }

        /// <summary>
        /// Same completion and clearing rules as OnLinearData. The difference is that the result
        /// goes to MatrixDataReadyEvent.
        /// </summary>
        protected void OnMatrixData()
        {
            short[] speedResult = null;
            short[] matrixResult = null;
            int dataSize = 0;
            TimeSpan time = TimeSpan.Zero;

            lock (_locker)
            {
                if (WaitForSlave)
                {
                    if (_speedDataMaster != null && _bscanDataMaster != null && _speedDataSlave != null && _bscanDataSlave != null)
                    {
                        speedResult = Merge(_speedDataMaster, _speedDataSlave);
                        matrixResult = Merge(_bscanDataMaster, _bscanDataSlave);
                        dataSize = _dataSizeMaster + _dataSizeSlave;
                        time = Merge(_timeMaster, _timeSlave);

                        _speedDataMaster = null;
                        _bscanDataMaster = null;
                        _dataSizeMaster = 0;

                        _speedDataSlave = null;
                        _bscanDataSlave = null;
                        _dataSizeSlave = 0;

                        _collecting = false;
                    }
                }
                else
                {
                    if (_speedDataMaster != null && _bscanDataMaster != null)
                    {
                        speedResult = _speedDataMaster;
                        matrixResult = _bscanDataMaster;
                        dataSize = _dataSizeMaster;
                        time = _timeMaster;

                        _speedDataMaster = null;
                        _bscanDataMaster = null;

                        _dataSizeMaster = 0;

                        _collecting = false;
                    }
                }
            }

            if (speedResult != null && matrixResult != null)
            {
                MatrixDataReadyEvent?.Invoke(speedResult, matrixResult, dataSize, time);
            }
        }

        /// <summary>
        /// Stores speed plus separate A and B arrays. _bscanDataMaster is not touched, but the
        /// speed slot is the one linear and matrix data use.
        /// </summary>
        public void SetBscanGolayDataMaster(short[] speedData, short[] dataA, short[] dataB, int dataSize, TimeSpan time)
        {
            lock (_locker)
            {
                _speedDataMaster = speedData;
                _bscanADataMaster = dataA;
                _bscanBDataMaster = dataB;
                _dataSizeMaster = dataSize;
                _timeMaster = time;
            }

            MasterDataReceivedEvent?.Invoke();

            OnBscanGolayData();
        }

        /// <summary>
        /// Slave counterpart of SetBscanGolayDataMaster. It fills the slave speed, A and B slots.
        /// </summary>
        public void SetBscanGolayDataSlave(short[] speedData, short[] dataA, short[] dataB, int dataSize, TimeSpan time)
        {
            lock (_locker)
            {
                _speedDataSlave = speedData;
                _bscanADataSlave = dataA;
                _bscanBDataSlave = dataB;
                _dataSizeSlave = dataSize;
                _timeSlave = time;
            }

            SlaveDataReceivedEvent?.Invoke();

            OnBscanGolayData();
        }

        /// <summary>
        /// A set needs speed, A and B arrays on each required side. A and B are merged separately,
        /// then combined into one array by EBoostingProcessing after the lock is released.
        /// </summary>
        private void OnBscanGolayData()
        {
            short[] speedResult = null;
            short[] bscanAResult = null;
            short[] bscanBResult = null;
            int dataSize = 0;
            TimeSpan time = TimeSpan.Zero;

            lock (_locker)
            {
                if (WaitForSlave)
                {
                    if (_speedDataMaster != null && _bscanADataMaster != null && _bscanBDataMaster != null &&
                        _speedDataSlave != null && _bscanADataSlave != null && _bscanBDataSlave != null)
                    {
                        speedResult = Merge(_speedDataMaster, _speedDataSlave);
                        bscanAResult = Merge(_bscanADataMaster, _bscanADataSlave);
                        bscanBResult = Merge(_bscanBDataMaster, _bscanBDataSlave);
                        dataSize = _dataSizeMaster + _dataSizeSlave;
                        time = Merge(_timeMaster, _timeSlave);

                        _speedDataMaster = null;
                        _speedDataSlave = null;
                        _bscanADataMaster = null;
                        _bscanADataSlave = null;
                        _bscanBDataMaster = null;
                        _bscanBDataSlave = null;
                        _dataSizeMaster = 0;
                        _dataSizeSlave = 0;

                        _collecting = false;
                    }
                }
                else
                {
                    if (_speedDataMaster != null && _bscanADataMaster != null && _bscanBDataMaster != null)
                    {
                        speedResult = _speedDataMaster;
                        bscanAResult = _bscanADataMaster;
                        bscanBResult = _bscanBDataMaster;
                        dataSize = _dataSizeMaster;
                        time = _timeMaster;

                        _speedDataMaster = null;
                        _bscanADataMaster = null;
                        _bscanBDataMaster = null;

                        _dataSizeMaster = 0;

                        _collecting = false;
                    }
                }
            }

            if (speedResult != null && bscanAResult != null && bscanBResult != null)
            {
                // The vector length is reset before every Process call, so a replaced
                // EBoostingProcessing instance receives it before its first use.
                EBoostingProcessing.SetVectorLength(DataHelper.SORTED_VECTOR_LENGTH);
                short[] bscanResult2 = EBoostingProcessing.Process(bscanAResult, bscanBResult);

                // The processed A/B result is raised on LinearDataReadyEvent, so linear
                // subscribers receive Golay output with the same argument layout.
                LinearDataReadyEvent?.Invoke(speedResult, bscanResult2, dataSize, time);
            }
        }


        public event Action<short[], short[]> MetrologyDataReadyEvent;
        /// <summary>
        /// Clears _collecting without the lock. Data is forwarded immediately when non-null, and
        /// gain is passed through as given, including null.
        /// </summary>
        public void SetMetrologyData(short[] data, short[] gain)
        {
            _collecting = false;

            if (data != null)
            {
                MetrologyDataReadyEvent?.Invoke(data, gain);
            }
        }

        /// <summary>
        /// The arguments are sw1, sw2, then the data or A array, then the B array, which is null
        /// for basic data.
        /// </summary>
        public event Action<short[], short[], short[], short[]> LausDataReadyEvent;
        public event Action ButtonRequestEvent;

        /// <summary>
        /// Stores only the first switch slot. Any value left in the second slot from an earlier
        /// Golay call stays and is attached to the next Laus publication.
        /// </summary>
        public void SetLausSwBasicData(short[] data)
        {
            lock (_locker)
            {
                _lausSw1Data = data;
            }

            ButtonRequestEvent?.Invoke();
        }

        /// <summary>
        /// Replaces both switch slots. Publishing nothing here, it raises ButtonRequestEvent and
        /// leaves the data for the next Laus publication.
        /// </summary>
        public void SetLausSwGolayData(short[] dataA, short[] dataB)
        {
            lock (_locker)
            {
                _lausSw1Data = dataA;
                _lausSw2Data = dataB;
            }

            ButtonRequestEvent?.Invoke();
        }

        /// <summary>
        /// Fills the master basic TFM slot. Only MiraNeoBrick16x4Master calls this, because the 8x4
        /// brick drops TFM data.
        /// </summary>
        public void SetLausTfmBasicDataMaster(short[] data)
        {
            lock (_locker)
            {
                _lausTfmBasicDataMaster = data;
            }

            MasterDataReceivedEvent?.Invoke();

            OnLausTfmBasicData();
        }

        public void SetLausTfmBasicDataSlave(short[] data)
        {
            lock (_locker)
            {
                _lausTfmBasicDataSlave = data;
            }

            SlaveDataReceivedEvent?.Invoke();

            OnLausTfmBasicData();
        }

        /// <summary>
        /// Fills both master Golay TFM slots before the pairing check in OnLausTfmGolayData.
        /// </summary>
        public void SetLausTfmGolayDataMaster(short[] dataA, short[] dataB)
        {
            lock (_locker)
            {
                _lausADataMaster = dataA;
                _lausBDataMaster = dataB;
            }

            MasterDataReceivedEvent?.Invoke();

            OnLausTfmGolayData();
        }

        public void SetLausTfmGolayDataSlave(short[] dataA, short[] dataB)
        {
            lock (_locker)
            {
                _lausADataSlave = dataA;
                _lausBDataSlave = dataB;
            }

            SlaveDataReceivedEvent?.Invoke();

            OnLausTfmGolayData();
        }

        /// <summary>
        /// Takes and clears the stored switch data, then publishes immediately with no master/slave
        /// pairing. The event fires even when data is null, and _collecting is left unchanged.
        /// </summary>
        public void SetLausPlainBasicData(short[] data)
        {
            short[] sw1Data = null;
            short[] sw2Data = null;

            lock (_locker)
            {
                sw1Data = _lausSw1Data;
                sw2Data = _lausSw2Data;

                _lausSw1Data = null;
                _lausSw2Data = null;
            }

            LausDataReadyEvent?.Invoke(sw1Data, sw2Data, data, null);
        }

        /// <summary>
        /// Golay counterpart of SetLausPlainBasicData. It publishes both arrays right away,
        /// together with whatever switch data was stored.
        /// </summary>
        public void SetLausPlainGolayData(short[] dataA, short[] dataB)
        {
            short[] sw1Data = null;
            short[] sw2Data = null;

            lock (_locker)
            {
                sw1Data = _lausSw1Data;
                sw2Data = _lausSw2Data;

                _lausSw1Data = null;
                _lausSw2Data = null;
            }

            LausDataReadyEvent?.Invoke(sw1Data, sw2Data, dataA, dataB);
        }

        /// <summary>
        /// Unlike the other On methods, this ignores WaitForSlave and always needs both master and
        /// slave arrays before merging. The switch slots may still be null and are passed through
        /// as they are.
        /// </summary>
        private void OnLausTfmBasicData()
        {
            short[] sw1Data = null;
            short[] sw2Data = null;
            short[] data = null;

            lock (_locker)
            {
                if (_lausTfmBasicDataMaster != null && _lausTfmBasicDataSlave != null)
                {
                    sw1Data = _lausSw1Data;
                    sw2Data = _lausSw2Data;
                    data = Merge(_lausTfmBasicDataMaster, _lausTfmBasicDataSlave);

                    _lausSw1Data = null;
                    _lausSw2Data = null;
                    _lausTfmBasicDataMaster = null;
                    _lausTfmBasicDataSlave = null;

                    _collecting = false;
                }
            }

            if (data != null)
            {
                LausDataReadyEvent?.Invoke(sw1Data, sw2Data, data, null);
            }
        }

        /// <summary>
        /// Requires all four A/B arrays from master and slave regardless of WaitForSlave. A and B
        /// are merged independently with the truncating Merge.
        /// </summary>
        private void OnLausTfmGolayData()
        {
            short[] sw1Data = null;
            short[] sw2Data = null;
            short[] lausDataA = null;
            short[] lausDataB = null;

            lock (_locker)
            {
                if (_lausADataMaster != null && _lausBDataMaster != null && _lausADataSlave != null && _lausBDataSlave != null)
                {
                    sw1Data = _lausSw1Data;
                    sw2Data = _lausSw2Data;
                    lausDataA = Merge(_lausADataMaster, _lausADataSlave);
                    lausDataB = Merge(_lausBDataMaster, _lausBDataSlave);

                    _lausSw1Data = null;
                    _lausSw2Data = null;
                    _lausADataMaster = null;
                    _lausADataSlave = null;
                    _lausBDataMaster = null;
                    _lausBDataSlave = null;

                    _collecting = false;
                }
            }

            if (lausDataA != null && lausDataB != null)
            {
                LausDataReadyEvent?.Invoke(sw1Data, sw2Data, lausDataA, lausDataB);
            }
        }

        /// <summary>
        /// Disposes only the processing object. The buffer fields are plain arrays, and subscribers
        /// stay attached.
        /// </summary>
        public void Dispose()
        {
            EBoostingProcessing?.Dispose();
        }
    }
}
