/*
 * Runs every device command through one message queue that Start drains on a single thread.
 * Callers, timers and data events push messages, and each push wakes the loop. StartCommunication
 * connects either one unit (8x4) or a master and slave pair (16x4), builds a brick and data
 * receiver for each, and starts a 2-second heartbeat per unit. Data from both units flows through
 * one shared data collector, whose ready events are re-raised publicly and mark units as no longer
 * busy. While a unit is measuring, heartbeats and battery queries are parked in flags and pushed
 * again once its data arrives. A-scan mode re-triggers measurements at the pulse repetition rate,
 * and Dispose tears down the connection on a worker task before stopping the loop.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using log4net;
using CommunicationShared.Constants;

namespace CommunicationShared
{
    /// <summary>
    /// Holds at most one master brick and one slave brick. The virtual Create methods set them and
    /// the Dispose methods clear them, so every command handler has to cope with either brick being
    /// null.
    /// </summary>
    public class MiraNeoCommunicationEngine
    {
        #region Data
        /// <summary>
        /// Null whenever no session is active; command handlers call through it with ?., so a
        /// command sent while disconnected is dropped silently.
        /// </summary>
        public MiraNeoBrickBase _brickMaster;
        /// <summary>
        /// Set only for a 16x4 pair. In 8x4 mode it stays null and every slave-side call in this
        /// class does nothing.
        /// </summary>
        public MiraNeoBrickBase _brickSlave;

        /// <summary>
        /// Created together with the matching brick and handed to it through SetDataReceiver. These
        /// are not nulled on disposal; unsubscribing a stale receiver again is harmless, because
        /// removing a handler that is not attached has no effect.
        /// </summary>
        protected MiraNeoDataReceiverBase _dataReceiverMaster;
        protected MiraNeoDataReceiverBase _dataReceiverSlave;
        #endregion
        #region Events
        /// <summary>
        /// Raised on the loop thread for every dequeued message, before the message is dispatched,
        /// including types that have no handler.
        /// </summary>
        public event Action<Message> CommunicationStatusEvent;
        /// <summary>
        /// Raises the status event for one message; callers reach it only through the loop in
        /// Start.
        /// </summary>
        protected virtual void OnCommunicationStatusEvent(Message obj)
        {
            CommunicationStatusEvent?.Invoke(obj);
        }


        /// <summary>
        /// Carries whether the connection attempt succeeded. It is raised once for each of the 8x4
        /// and 16x4 flags that a start message sets, including on failure.
        /// </summary>
        public event Action<bool> NetworkConnectedEvent;

        /// <summary>
        /// Raised at the end of FinishCommunication. That can run on a pool thread when a brick
        /// reports a lost connection, or from Dispose.
        /// </summary>
        public event Action NetworkDisconnectedEvent;

        /// <summary>
        /// This and the following data events re-raise the collector's ready events with the same
        /// arguments, on whatever thread the collector raises them.
        /// </summary>
        public event Action<short[], int, TimeSpan> AscanAnalysisFullDataReceivedEvent;
        public event Action<short[], short[], int, TimeSpan> LinearDataReceivedEvent;
        public event Action<short[], short[], int, TimeSpan> MatrixDataReceivedEvent;
        /// <summary>
        /// Sensor check, metrology and LAUS results also clear both units' busy flags after being
        /// raised; see the collector handlers below.
        /// </summary>
        public event Action<short[]> SensorCheckDataReadyEvent;
        public event Action<short[], short[]> MetrologyDataReadyEvent;
        public event Action<short[], short[], short[], short[]> LausDataReadyEvent;
        /// <summary>
        /// Raised when the collector reports the first sector block, that is, when a result has
        /// started to arrive.
        /// </summary>
        public event Action CollectingDataEvent;
        /// <summary>
        /// The battery events fire on the loop thread, and only when the brick returns non-null
        /// info.
        /// </summary>
        public event Action<BatteryInfo> MasterBatteryInfoEvent;
        public event Action<BatteryInfo> SlaveBatteryInfoEvent;
        /// <summary>
        /// Raised for either unit; the handler does not tell the receiver which unit answered.
        /// </summary>
        public event Action<DiagnosticInfo> DiagnosticInfoEvent;

        /// <summary>
        /// Both button events come from a brick's NewButtonMessageEvent. A short press also starts
        /// a measurement on both units.
        /// </summary>
        public event Action ButtonTestPressEvent;
        public event Action ButtonShortPressEvent;

        /// <summary>
        /// The save events are forwarded unchanged from the matching unit's data receiver while
        /// that receiver is subscribed.
        /// </summary>
        public event DelegateSaveRawData SaveMasterRawDataEvent;

        public event DelegateSaveRawData SaveSlaveRawDataEvent;

        public event DelegateSaveSortedData SaveMasterSortedDataEvent;

        public event DelegateSaveSortedData SaveSlaveSortedDataEvent;

        /// <summary>
        /// Subscribed to the master receiver's SaveRawDataEvent in SubscribeDataReceiverMaster and
        /// removed in DisposeBrickMaster.
        /// </summary>
        protected void OnSaveMasterRawData(string dataType, int dataIndex, byte[] header, byte[] data)
        {
            SaveMasterRawDataEvent?.Invoke(dataType, dataIndex, header, data);
        }

        protected void OnSaveSlaveRawData(string dataType, int dataIndex, byte[] header, byte[] data)
        {
            SaveSlaveRawDataEvent?.Invoke(dataType, dataIndex, header, data);
        }

        /// <summary>
        /// Same forwarding pattern for sorted data; the slave variants mirror these for the slave
        /// receiver.
        /// </summary>
        protected void OnSaveMasterSortedData(int dataType, int dataIndex, short[] data)
        {
            SaveMasterSortedDataEvent?.Invoke(dataType, dataIndex, data);
        }

        protected void OnSaveSlaveSortedData(int dataType, int dataIndex, short[] data)
        {
            SaveSlaveSortedDataEvent?.Invoke(dataType, dataIndex, data);
        }

        #endregion
        #region Internal
        /// <summary>
        /// The loop in Start sleeps on this event. Because it auto-resets, each WaitOne consumes
        /// one signal.
        /// </summary>
        private AutoResetEvent _waitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Shared between producers on any thread (callers, timers, collector events) and the
        /// single consumer loop in Start.
        /// </summary>
        protected MessageQueue _messageQueue = new MessageQueue();

        /// <summary>
        /// Set to false only in Dispose's continuation; the loop checks it only after waking.
        /// </summary>
        protected bool _isRunning = true;

        /// <summary>
        /// One state object is passed to every data receiver. It holds AscanAveraging and its
        /// pending NextAscanAveraging, which ActivateAscanMeasurement swaps in.
        /// </summary>
        protected MiraNeoDeviceState _deviceState = new MiraNeoDeviceState();

        /// <summary>
        /// Creates the collector before the timer, since StartCommunication and SetVectorLength
        /// rely on it. It neither connects nor starts the loop; Start must be called separately and
        /// blocks.
        /// </summary>
        public MiraNeoCommunicationEngine()
        {
            CreateDataCollector();
            CreateAutorepeatAscanTimer();
        }

        /// <summary>
        /// Signals the loop. If the loop is already draining, the signal stays set, so the next
        /// WaitOne returns at once and the queue is checked again; no pushed message waits for a
        /// later push.
        /// </summary>
        protected void WakeUp()
        {
            lock (_waitHandle)
            {
                _waitHandle.Set();
            }
        }

        /// <summary>
        /// Enqueues before waking, so the woken loop always finds the message. Callable from any
        /// thread.
        /// </summary>
        public void PushMessage(Message message)
        {
            _messageQueue.PushMessage(message);
            WakeUp();
        }

        /// <summary>
        /// Blocks the calling thread until Dispose clears _isRunning. Every message handler below
        /// runs here, one at a time, unless it is called directly from a timer or task.
        /// </summary>
        public void Start()
        {
            while (_isRunning)
            {
                _waitHandle.WaitOne();
                // A push arriving between WaitOne and this Reset loses its signal, but its message
                // is already queued and the inner loop below picks it up.
                _waitHandle.Reset();

                // Drains everything queued before sleeping again, so a burst of pushes is handled
                // in one wake-up.
                while (true)
                {
                    // A null result means the queue is empty; the order messages come out in is
                    // whatever MessageQueue provides.
                    Message message = _messageQueue.GetNextMessage();
                    if (message == null)
                    {
                        // no more messages in queue
                        break;
                    }

                    OnCommunicationStatusEvent(message);


                    // Each message type is cast to its concrete message class. Nothing here
                    // catches exceptions, so a failing cast or handler leaves Start.
                    switch (message.MessageType)
                    {
                        case MessageType.StartCommunication:
                            StartCommunication((StartPairCommunicationMessage)message);
                            break;
                        case MessageType.FinishCommunication:
                            FinishCommunication((FinishCommunicationMessage)message);
                            break;
                        case MessageType.HeartbeatMaster:
                            HeartbeatMaster((HeartbeatMasterMessage)message);
                            break;
                        case MessageType.HeartbeatSlave:
                            HeartbeatSlave((HeartbeatSlaveMessage)message);
                            break;
                        // IdentRequest and SetMainState, like any type not listed, are only
                        // reported through the status event.
                        case MessageType.IdentRequest:
                            break;
                        case MessageType.SetMainState:
                            break;
                        case MessageType.SetMeasuringState:
                            SetMeasuringState((SetMeasuringStateMessage)message);
                            break;
                        case MessageType.SetContinious:
                            SetContinious((SetContiniousMessage)message);
                            break;
                        case MessageType.SetLaser:
                            SetLaser((SetLaserMessage)message);
                            break;
                        case MessageType.SetLedMask:
                            SetLedMask((SetLedMaskMessage)message);
                            break;
                        case MessageType.GetDiagnosticInfo:
                            GetDiagnosticInfo((GetDiagnosticInfoMessage)message);
                            break;
                        case MessageType.SetVectorLength:
                            SetVectorLength((SetVectorLengthMessage)message);
                            break;
                        case MessageType.SetOperatingFreqency:
                            SetOperatingFreqency((SetOperatingFreqencyMessage)message);
                            break;
                        case MessageType.SetPeriods:
                            SetPeriods((SetPeriodsMessage)message);
                            break;
                        case MessageType.SetAmplification:
                            SetAmplification((SetAmplificationMessage)message);
                            break;
                        case MessageType.SetGain:
                            SetGain((SetGainMessage)message);
                            break;
                        case MessageType.SetTGC:
                            SetTgc((SetTGCMessage)message);
                            break;
                        case MessageType.SetTGCDelay:
                            SetTgcDelay((SetTGCDelayMessage)message);
                            break;
                        case MessageType.SetPulseRepetitionRate:
                            SetPulseRepetitionRate((SetPulseRepetitionRateMessage)message);
                            break;
                        case MessageType.SetAscanAveraging:
                            SetAscanAveraging((SetAscanAveragingMessage)message);
                            break;
                        case MessageType.SetSingle8x4Transmitter:
                            SetSingle8x4Transmitter((SetSingle8x4TransmitterMessage)message);
                            break;
                        case MessageType.SetQuadro8x4Transmitter:
                            SetQuadro8x4Transmitter((SetQuadro8x4TransmitterMessage)message);
                            break;
                        case MessageType.SetSingle16x4Transmitter:
                            SetSingle16x4Transmitter((SetSingle16x4TransmitterMessage)message);
                            break;
                        case MessageType.SetQuadro16x4Transmitter:
                            SetQuadro16x4Transmitter((SetQuadro16x4TransmitterMessage)message);
                            break;
                        case MessageType.SetPairGateTimes:
                            SetPairGateTimes((SetPairGateTimesMessage)message);
                            break;
                        case MessageType.SetLinearAveraging:
                            SetLinearAveraging((SetLinearAveragingMessage)message);
                            break;
                        case MessageType.SetEnergyBoosting:
                            SetEnergyBoosting((SetEnergyBoostingMessage)message);
                            break;
                        case MessageType.GetBatteryInfo:
                            GetBatteryInfo((GetBatteryInfoMessage)message);
                            break;
                        case MessageType.GetBatteryInfoMaster:
                            GetBatteryInfoMaster((GetBatteryInfoMasterMessage)message);
                            break;
                        case MessageType.GetBatteryInfoSlave:
                            GetBatteryInfoSlave((GetBatteryInfoSlaveMessage)message);
                            break;
                        case MessageType.SetButton:
                            SetButton((SetButtonMessage)message);
                            break;
                    }
                }
            }
        }

        #region StartCommunication
        /// <summary>
        /// Order matters: stale collector data and old bricks are cleared first. Connections are
        /// then opened per pair layout, bricks are built only for connected units, and each new
        /// brick is initialized, wired to handlers, and given its heartbeat.
        /// </summary>
        protected void StartCommunication(StartPairCommunicationMessage msg)
        {
            // Drops any partly collected result from a previous session so it cannot combine with
            // new data.
            _dataCollector.Clear();

            // Disposing first also stops the old heartbeat timers and nulls both bricks, so the
            // checks below only see bricks created in this call.
            DisposeBrickMaster();
            DisposeBrickSlave();

            // Both initializers are built even for 8x4; the slave one is only used on the 16x4
            // path.
            PortsInitializer masterPortsInitializer = new PortsInitializer();
            PortsInitializer slavePortsInitializer = new PortsInitializer();
            // The master connection is attempted whatever layout flags are set.
            bool bMasterConnectionSucceeded = masterPortsInitializer.StartConnection(msg.MasterDeviceAddress);
            // 8x4 uses the master unit alone. WaitForSlave false lets the collector finish a
            // result from master data only.
            if (msg.Is8x4)
            {
                if (bMasterConnectionSucceeded)
                {
                    _dataCollector.WaitForSlave = false;
                    CreateBrick8x4Master();
                }

                NetworkConnectedEvent?.Invoke(bMasterConnectionSucceeded);
            }


            // WaitForSlave is set before the slave connect, so it stays true even if the pair
            // fails to connect.
            if (msg.Is16x4)
            {
                _dataCollector.WaitForSlave = true;
                bool bSlaveConnectionSucceeded = slavePortsInitializer.StartConnection(msg.SlaveDeviceAddress);

                // Both units must connect, or neither brick is created. A half-connected 16x4 pair
                // is never driven, and the unit that did connect is let go.
                if (bMasterConnectionSucceeded && bSlaveConnectionSucceeded)
                {
                    CreateBrick16x4Master();
                    CreateBrick16x4Slave();
                }
                else
                {
                    masterPortsInitializer.FinishConnection();
                    slavePortsInitializer.FinishConnection();
                }

                // Reports success only when both units connected; for example, master ok and slave
                // failed reports false.
                NetworkConnectedEvent?.Invoke(bMasterConnectionSucceeded && bSlaveConnectionSucceeded);
            }

            // Throws after any 8x4 or 16x4 work above has run. A brick created above then stays
            // uninitialized, and the exception leaves Start.
            if (msg.Is8x8)
                throw new NotSupportedException("8x8 is not implemented yet");

            // The ports initializer must be set before Initialize. Handlers are attached after
            // initialization, and the heartbeat starts last, once the brick is ready to send.
            if (_brickMaster != null)
            {
                _brickMaster.SetPortsInitializer(masterPortsInitializer);
                _brickMaster.Initialize();

                _brickMaster.ConnectionLostEvent += Brick_ConnectionLostEvent;
                _brickMaster.NewButtonMessageEvent += Brick_NewButtonMessageEvent;

                _brickMaster.CommandExecutionStarted += _brickMaster_CommandExecutionStarted;
                _brickMaster.CommandExecutionDone += _brickMaster_CommandExecutionDone;
                _brickMaster.CommandExecutionTimedOut += _brickMaster_CommandExecutionTimedOut;

                // Subscribes the receiver created alongside this brick, so its data and save
                // events reach the engine's public events.
                SubscribeDataReceiverMaster(_dataReceiverMaster);
                StartHeartbeatMaster();
            }

            if (_brickSlave != null)
            {
                _brickSlave.SetPortsInitializer(slavePortsInitializer);
                _brickSlave.Initialize();

                _brickSlave.ConnectionLostEvent += Brick_ConnectionLostEvent;
                _brickSlave.NewButtonMessageEvent += Brick_NewButtonMessageEvent;

                _brickSlave.CommandExecutionStarted += _brickSlave_CommandExecutionStarted;
                _brickSlave.CommandExecutionDone += _brickSlave_CommandExecutionDone;
                _brickSlave.CommandExecutionTimedOut += _brickSlave_CommandExecutionTimedOut;

                SubscribeDataReceiverSlave(_dataReceiverSlave);
                StartHeartbeatSlave();
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply its own brick and receiver types. The brick gets the
        /// shared collector, the receiver gets the shared device state, and the receiver is then
        /// attached to the brick.
        /// </summary>
        protected virtual void CreateBrick8x4Master()
        {
            _brickMaster = new MiraNeoBrick8x4Master(_dataCollector);
            _dataReceiverMaster = new MiraNeoDataReceiver8x4Master(_deviceState);
            _brickMaster.SetDataReceiver(_dataReceiverMaster);
        }

        protected virtual void CreateBrick16x4Master()
        {
            _brickMaster = new MiraNeoBrick16x4Master(_dataCollector);
            _dataReceiverMaster = new MiraNeoDataReceiver16x4Master(_deviceState);
            _brickMaster.SetDataReceiver(_dataReceiverMaster);
        }

        protected virtual void CreateBrick16x4Slave()
        {
            _brickSlave = new MiraNeoBrick16x4Slave(_dataCollector);
            _dataReceiverSlave = new MiraNeoDataReceiver16x4Slave(_deviceState);
            _brickSlave.SetDataReceiver(_dataReceiverSlave);
        }

        /// <summary>
        /// This and the following relays forward a brick's command text to the matching public
        /// Master or Slave execution event.
        /// </summary>
        protected void _brickSlave_CommandExecutionTimedOut(string obj)
        {
            CommandExecutionTimedOutSlave?.Invoke(obj);
        }

        protected void _brickSlave_CommandExecutionDone(string obj)
        {
            CommandExecutionDoneSlave?.Invoke(obj);
        }

        protected void _brickSlave_CommandExecutionStarted(string obj)
        {
            CommandExecutionStartedSlave?.Invoke(obj);
        }

        protected void _brickMaster_CommandExecutionTimedOut(string obj)
        {
            CommandExecutionTimedOutMaster?.Invoke(obj);
        }

        protected void _brickMaster_CommandExecutionDone(string obj)
        {
            CommandExecutionDoneMaster?.Invoke(obj);
        }

        protected void _brickMaster_CommandExecutionStarted(string obj)
        {
            CommandExecutionStartedMaster?.Invoke(obj);
        }

        /// <summary>
        /// Tolerates null. It is paired with UnsubscribeDataReceiverMaster, which
        /// DisposeBrickMaster runs before a new receiver is created.
        /// </summary>
        protected void SubscribeDataReceiverMaster(MiraNeoDataReceiverBase receiverMaster)
        {
            if (receiverMaster != null)
            {
                receiverMaster.NewDataFromNetwork += ReceiverMaster_NewDataFromNetwork;
                receiverMaster.NewDataBlockReceived += ReceiverMaster_NewDataBlockReceived;
                receiverMaster.SaveRawDataEvent += OnSaveMasterRawData;
                receiverMaster.SaveSortedDataEvent += OnSaveMasterSortedData;
            }
        }

        /// <summary>
        /// Removes exactly the four handlers added in SubscribeDataReceiverMaster.
        /// </summary>
        private void UnsubscribeDataReceiverMaster(MiraNeoDataReceiverBase receiverMaster)
        {
            if (receiverMaster != null)
            {
                receiverMaster.NewDataFromNetwork -= ReceiverMaster_NewDataFromNetwork;
                receiverMaster.NewDataBlockReceived -= ReceiverMaster_NewDataBlockReceived;
                receiverMaster.SaveRawDataEvent -= OnSaveMasterRawData;
                receiverMaster.SaveSortedDataEvent -= OnSaveMasterSortedData;
            }
        }

        protected void SubscribeDataReceiverSlave(MiraNeoDataReceiverBase receiverSlave)
        {
            if (receiverSlave != null)
            {
                receiverSlave.NewDataFromNetwork += ReceiverSlave_NewDataFromNetwork;
                receiverSlave.NewDataBlockReceived += ReceiverSlave_NewDataBlockReceived;
                receiverSlave.SaveRawDataEvent += OnSaveSlaveRawData;
                receiverSlave.SaveSortedDataEvent += OnSaveSlaveSortedData;
            }
        }

        private void UnsubscribeDataReceiverSlave(MiraNeoDataReceiverBase receiverSlave)
        {
            if (receiverSlave != null)
            {
                receiverSlave.NewDataFromNetwork -= ReceiverSlave_NewDataFromNetwork;
                receiverSlave.NewDataBlockReceived -= ReceiverSlave_NewDataBlockReceived;
                receiverSlave.SaveRawDataEvent -= OnSaveSlaveRawData;
                receiverSlave.SaveSortedDataEvent -= OnSaveSlaveSortedData;
            }
        }

        #region new data from network events
        /// <summary>
        /// Raw bytes and header/buffer blocks from each unit's receiver, passed through without
        /// change.
        /// </summary>
        public event Action<byte[]> NewDataFromNetworkMaster;
        public event DelegateNewDataBlock NewDataBlockReceivedMaster;

        public event Action<byte[]> NewDataFromNetworkSlave;
        public event DelegateNewDataBlock NewDataBlockReceivedSlave;

        private void ReceiverMaster_NewDataBlockReceived(byte[] header, byte[] buffer)
        {
            NewDataBlockReceivedMaster?.Invoke(header, buffer);
        }

        private void ReceiverMaster_NewDataFromNetwork(byte[] obj)
        {
            NewDataFromNetworkMaster?.Invoke(obj);
        }

        private void ReceiverSlave_NewDataBlockReceived(byte[] header, byte[] buffer)
        {
            NewDataBlockReceivedSlave?.Invoke(header, buffer);
        }

        private void ReceiverSlave_NewDataFromNetwork(byte[] obj)
        {
            NewDataFromNetworkSlave?.Invoke(obj);
        }
        #endregion

        #region Execute command events
        public event Action<string> CommandExecutionStartedMaster;
        public event Action<string> CommandExecutionDoneMaster;
        public event Action<string> CommandExecutionTimedOutMaster;

        public event Action<string> CommandExecutionStartedSlave;
        public event Action<string> CommandExecutionDoneSlave;
        public event Action<string> CommandExecutionTimedOutSlave;
        #endregion
        #endregion

        #region FinishCommunication

        /// <summary>
        /// Runs FinishCommunication on a pool thread rather than inside the brick's own event call.
        /// It can therefore run at the same time as the queue loop.
        /// </summary>
        protected void Brick_ConnectionLostEvent()
        {
            Task.Run(() =>
            {
                FinishCommunication(null);
            });
        }

        /// <summary>
        /// The message argument is unused, so null is accepted. All busy and deferred flags are
        /// cleared first, so no parked heartbeat or battery request is pushed again for bricks that
        /// are about to go.
        /// </summary>
        protected void FinishCommunication(FinishCommunicationMessage msg)
        {
            #region TIP: If we use FinishConnection messages, remove Brick_ConnectionLostEvent events before calling FinishConnection

            lock (_busyObject)
            {
                _isMasterBusyByMeasurement = false;
                _isSlaveBusyByMeasurement = false;
                _needMasterRequestBatteryInfo = false;
                _needSlaveRequestBatteryInfo = false;
                _needMasterSendHeartbeat = false;
                _needSlaveSendHeartbeat = false;
            }
            #endregion

            // Disposal stops the heartbeat timers too, and the disconnect event is raised only
            // after both units are torn down.
            DisposeBrickMaster();
            DisposeBrickSlave();

            NetworkDisconnectedEvent?.Invoke();
        }

        /// <summary>
        /// Unsubscribes the receiver first so no data is forwarded during teardown. The heartbeat
        /// is stopped even when no brick exists, so repeated calls do nothing further.
        /// </summary>
        protected void DisposeBrickMaster()
        {
            UnsubscribeDataReceiverMaster(_dataReceiverMaster);
            if (_brickMaster != null)
            {

                _brickMaster.ConnectionLostEvent -= Brick_ConnectionLostEvent;
                _brickMaster.NewButtonMessageEvent -= Brick_NewButtonMessageEvent;
                _brickMaster.CommandExecutionStarted -= _brickMaster_CommandExecutionStarted;
                _brickMaster.CommandExecutionDone -= _brickMaster_CommandExecutionDone;
                _brickMaster.CommandExecutionTimedOut -= _brickMaster_CommandExecutionTimedOut;
                // All brick handlers are already detached here, so closing the connection does not
                // call back into Brick_ConnectionLostEvent.
                _brickMaster.FinishConnection();
                _brickMaster.Dispose();
                _brickMaster = null;
            }
            StopHeartbeatMaster();
        }

        /// <summary>
        /// Same teardown sequence as DisposeBrickMaster, applied to the slave brick, receiver and
        /// heartbeat.
        /// </summary>
        protected void DisposeBrickSlave()
        {
            UnsubscribeDataReceiverSlave(_dataReceiverSlave);
            if (_brickSlave != null)
            {

                _brickSlave.ConnectionLostEvent -= Brick_ConnectionLostEvent;
                _brickSlave.NewButtonMessageEvent -= Brick_NewButtonMessageEvent;
                _brickSlave.CommandExecutionStarted -= _brickSlave_CommandExecutionStarted;
                _brickSlave.CommandExecutionDone -= _brickSlave_CommandExecutionDone;
                _brickSlave.CommandExecutionTimedOut -= _brickSlave_CommandExecutionTimedOut;
                _brickSlave.FinishConnection();
                _brickSlave.Dispose();
                _brickSlave = null;
            }
            StopHeartbeatSlave();
        }
        #endregion

        #region Settings

        /// <summary>
        /// If set true Ascan processing gates works as linear gates.
        /// </summary>
        public bool IsProcessedLinear { get; set; }

        /// <summary>
        /// If set to true, measurements will be continuous
        /// </summary>
        protected bool IsShotContinious { get; set; }

        #region SetMeasuringState
        /// <summary>
        /// Maps the requested state number to a code for each unit. Most states send the same code
        /// to both; states 9 to 12 send a pair, for example state 9 sends 9 to master and 10 to
        /// slave, and state 13 sends 0 to the slave. Any unlisted state sends 0 to both, like state
        /// 0.
        /// </summary>
        protected void SetMeasuringState(SetMeasuringStateMessage msg)
        {
            // turn off autorepeat regardless of what we're going to do
            _bAscanMeasurement = false;
            // Autorepeat is stopped before the devices change state, so the timer cannot press the
            // button in the middle of the switch.
            _bShotContiniousMeasurement = false;
            _autorepeatAscanTimer.Stop();

            int state = msg.State;
            int mStateMaster = 0;
            int mStateSlave = 0;

            switch (state)
            {
                case 0:
                    mStateMaster = 0;
                    mStateSlave = 0;
                    break;
                case 1:
                    mStateMaster = 42;
                    mStateSlave = 42;
                    break;
                case 2:
                    mStateMaster = 41;
                    mStateSlave = 41;
                    break;
                case 5:
                    mStateMaster = 51;
                    mStateSlave = 51;
                    break;
                case 7:
                    mStateMaster = 55;
                    mStateSlave = 55;
                    break;
                case 6:
                    mStateMaster = 52;
                    mStateSlave = 52;
                    break;
                case 13:
                    mStateMaster = 45;
                    mStateSlave = 0;
                    break;
                case 9:
                    mStateMaster = 9;
                    mStateSlave = 10;
                    break;
                case 10:
                    mStateMaster = 10;
                    mStateSlave = 9;
                    break;
                case 11:
                    mStateMaster = 11;
                    mStateSlave = 12;
                    break;
                case 12:
                    mStateMaster = 12;
                    mStateSlave = 11;
                    break;
                case 21:
                    mStateMaster = 63;
                    mStateSlave = 63;
                    break;
                case 22:
                    mStateMaster = 64;
                    mStateSlave = 64;
                    break;
                case 23:
                    mStateMaster = 65;
                    mStateSlave = 65;
                    break;
                case 24:
                    mStateMaster = 66;
                    mStateSlave = 66;
                    break;
            }

            _brickMaster?.SetMeasuringState(mStateMaster);
            _brickSlave?.SetMeasuringState(mStateSlave);

            // A state change ends any pending measurement. The deferred heartbeat and battery
            // flags are left as they are and are only flushed when data next arrives.
            _isMasterBusyByMeasurement = false;
            _isSlaveBusyByMeasurement = false;

            // state = ASCAN
            if (state == 1 || state == 2)
            {
                _bAscanMeasurement = true;
                _bShotContiniousMeasurement = false;
                ActivateAscanMeasurement();
                StartAutorepeatInterval();
                return;
            }

            // Every other state leaves autorepeat off and follows the continuous setting.
            _bAscanMeasurement = false;
            // For example, with IsShotContinious true, state 5 makes each linear or matrix result
            // trigger the next shot.
            _bShotContiniousMeasurement = IsShotContinious;
        }
        #endregion

        #region SetContinious

        /// <summary>
        /// Stores the setting. During A-scan mode it only takes effect at the next state change
        /// that is not an A-scan.
        /// </summary>
        protected void SetContinious(SetContiniousMessage msg)
        {
            IsShotContinious = msg.SwitchOn;
            // Outside A-scan the change holds at once, so switching it off stops repeating shots.
            if (!_bAscanMeasurement)
                _bShotContiniousMeasurement = IsShotContinious;
        }
        #endregion
        #region SetLaser
        /// <summary>
        /// Sent to each connected unit; a missing unit is skipped.
        /// </summary>
        protected void SetLaser(SetLaserMessage msg)
        {
            _brickMaster?.SetLaser(msg.SwitchOn);

            _brickSlave?.SetLaser(msg.SwitchOn);

        }
        #endregion

        /// <summary>
        /// The same mask goes to both units.
        /// </summary>
        private void SetLedMask(SetLedMaskMessage msg)
        {
            _brickMaster?.SetLedMask(msg.Mask);

            _brickSlave?.SetLedMask(msg.Mask);
        }

        #region Measurement settings

        #region SetVectorLength
        /// <summary>
        /// Both units get the same length. The collector's energy boosting processor is told the
        /// ADC rate: 8192 gives 500000, and any other length gives 1000000.
        /// </summary>
        protected void SetVectorLength(SetVectorLengthMessage msg)
        {
            _brickMaster?.SetVectorLength(msg.Length);
            _brickSlave?.SetVectorLength(msg.Length);
            _dataCollector.EBoostingProcessing.SetADCFrequency(msg.Length == 8192 ? 500000 : 1000000);
        }
        #endregion

        #region SetOperatingFreqency
        /// <summary>
        /// Both units receive the same frequency value unchanged.
        /// </summary>
        protected void SetOperatingFreqency(SetOperatingFreqencyMessage msg)
        {
            _brickMaster?.SetOperatingFreqency(msg.Frequency);
            _brickSlave?.SetOperatingFreqency(msg.Frequency);
        }
        #endregion

        #region SetPeriods
        /// <summary>
        /// Both units receive the same period count.
        /// </summary>
        protected void SetPeriods(SetPeriodsMessage msg)
        {
            _brickMaster?.SetPeriods(msg.Periods);

            _brickSlave?.SetPeriods(msg.Periods);
        }
        #endregion

        #region SetAmplification
        /// <summary>
        /// True switches both units' extra amplification on and returns early; false switches it
        /// off on both.
        /// </summary>
        protected void SetAmplification(SetAmplificationMessage msg)
        {
            if (msg.ToAdd20dB)
            {
                _brickMaster?.SetAmplificationOn();

                _brickSlave?.SetAmplificationOn();

                return;
            }

            _brickMaster?.SetAmplificationOff();

            _brickSlave?.SetAmplificationOff();

        }
        #endregion

        #region SetGain
        /// <summary>
        /// Both units receive the same gain value.
        /// </summary>
        protected void SetGain(SetGainMessage msg)
        {
            _brickMaster?.SetGain(msg.Gain);

            _brickSlave?.SetGain(msg.Gain);
        }
        #endregion

        #region SetTGC
        /// <summary>
        /// Scales by 500 and rounds with Math.Round's default midpoint-to-even rule, for example
        /// 0.25 becomes 125, before sending the integer to both units.
        /// </summary>
        protected void SetTgc(SetTGCMessage msg)
        {
            int tgc = (int)Math.Round(msg.TGC * 500f);

            _brickMaster?.SetTGCx500(tgc);
            _brickSlave?.SetTGCx500(tgc);

        }
        #endregion

        #region SetTGCDelay
        /// <summary>
        /// Both units receive the same delay value.
        /// </summary>
        protected void SetTgcDelay(SetTGCDelayMessage msg)
        {
            _brickMaster?.SetTgcDelay(msg.TGCDelay);

            _brickSlave?.SetTgcDelay(msg.TGCDelay);
        }
        #endregion

        #region SetPulseRepetitionRate
        /// <summary>
        /// Converts a rate into the A-scan repeat interval in milliseconds, for example rate 4
        /// gives 250 and rate 3 gives 333. It is used only to pace autorepeat and is not sent to
        /// the devices.
        /// </summary>
        private void SetPulseRepetitionRate(SetPulseRepetitionRateMessage msg)
        {
            _autorepeatInterval = (int)Math.Round(1000.0f / msg.Rate);
        }
        #endregion

        #region SetAscanAveraging
        /// <summary>
        /// Also stored as the pending averaging in the device state. ActivateAscanMeasurement
        /// copies it into AscanAveraging just before the next triggered A-scan.
        /// </summary>
        protected void SetAscanAveraging(SetAscanAveragingMessage msg)
        {
            _brickMaster?.SetAscanAveraging(msg.Averaging);

            _brickSlave?.SetAscanAveraging(msg.Averaging);

            _deviceState.NextAscanAveraging = msg.Averaging;
        }
        #endregion

        #region SetSingle8x4Transmitter
        /// <summary>
        /// The sensor is converted to a transmitter number by SensorCalculator8x4 and sent to the
        /// master only, since 8x4 has no slave.
        /// </summary>
        protected void SetSingle8x4Transmitter(SetSingle8x4TransmitterMessage msg)
        {
            SensorCalculator8x4.GetSingleSensor(msg.Sensor, out int SensorNumber);
            _brickMaster?.SetSingle8x4Transmitter(SensorNumber);
        }
        #endregion

        #region SetQuadro8x4Transmitter
        protected void SetQuadro8x4Transmitter(SetQuadro8x4TransmitterMessage msg)
        {
            SensorCalculator8x4.GetQuadroSensor(msg.Sensor, out int SensorNumber);
            _brickMaster?.SetQuadro8x4Transmitter(SensorNumber);
        }
        #endregion

        #region SetSingle16x4Transmitter
        /// <summary>
        /// SensorCalculator16x4 splits one sensor into a master number and a slave number, and each
        /// unit gets its own.
        /// </summary>
        protected void SetSingle16x4Transmitter(SetSingle16x4TransmitterMessage msg)
        {
            SensorCalculator16x4.GetSingleSensor(msg.Sensor, out int masterSensorNumber, out int slaveSensorNumber);

            _brickMaster?.SetSingle16x4Transmitter(masterSensorNumber);
            _brickSlave?.SetSingle16x4Transmitter(slaveSensorNumber);
        }
        #endregion

        #region SetQuadro16x4Transmitter
        /// <summary>
        /// Same split as the single-sensor case, using the quadro calculation.
        /// </summary>
        protected void SetQuadro16x4Transmitter(SetQuadro16x4TransmitterMessage msg)
        {
            SensorCalculator16x4.GetQuadroSensor(msg.Sensor, out int masterSensorNumber, out int slaveSensorNumber);

            _brickMaster?.SetQuadro16x4Transmitter(masterSensorNumber);
            _brickSlave?.SetQuadro16x4Transmitter(slaveSensorNumber);

        }
        #endregion

        #region SetPairGateTimes
        /// <summary>
        /// Both gate times go to the master only.
        /// </summary>
        protected void SetPairGateTimes(SetPairGateTimesMessage msg)
        {
            _brickMaster?.SetPairGateTimes(msg.Time1, msg.Time2);
        }
        #endregion

        #region SetLinearAveraging
        /// <summary>
        /// Both units receive the same linear averaging value.
        /// </summary>
        protected void SetLinearAveraging(SetLinearAveragingMessage msg)
        {
            _brickMaster?.SetLinearAveraging(msg.Averaging);

            _brickSlave?.SetLinearAveraging(msg.Averaging);
        }
        #endregion

        #region SetLength
        /// <summary>
        /// The message length is sent to both units as the Golay length.
        /// </summary>
        protected void SetEnergyBoosting(SetEnergyBoostingMessage msg)
        {
            _brickMaster?.SetGolayLength(msg.Length);

            _brickSlave?.SetGolayLength(msg.Length);
        }
        #endregion

        #region Energy Boosting

        private IEnergyBoostingProcessing _EBoostingProcessing;

        /// <summary>
        /// Stores the processor and passes it to the collector. Setting null clears this field only
        /// and leaves the collector's previous processor in place.
        /// </summary>
        public IEnergyBoostingProcessing EBoostingProcessing
        {
            get => _EBoostingProcessing;
            set
            {
                _EBoostingProcessing = value;
                if (value != null)
                    _dataCollector.EBoostingProcessing = value;
            }
        }
        #endregion

        #endregion
        #endregion

        #region Data Collector
        /// <summary>
        /// Collects data from Master and (if needed) Slave until all needed parts are collected. Then raises DataReceived... events
        /// </summary>
        protected MiraNeoDataCollector _dataCollector;

        /// <summary>
        /// Called once from the constructor. The collector lives across sessions and is only
        /// cleared by StartCommunication and disposed by Dispose.
        /// </summary>
        protected void CreateDataCollector()
        {
            _dataCollector = new MiraNeoDataCollector();
            SubscribeDataCollectorToEvents();
        }

        /// <summary>
        /// Connects every collector event this engine handles; UnsubscribeDataCollectorFromEvents
        /// removes the same set.
        /// </summary>
        private void SubscribeDataCollectorToEvents()
        {
            if (_dataCollector != null)
            {
                _dataCollector.FirstSectorBlockReceivedEvent += DataCollector_FirstSectorBlockReceivedEvent;

                _dataCollector.MasterDataReceivedEvent += DataCollector_MasterDataReceivedEvent;
                _dataCollector.SlaveDataReceivedEvent += DataCollector_SlaveDataReceivedEvent;

                _dataCollector.SensorCheckDataReadyEvent += DataCollector_SensorCheckDataReadyEvent;
                _dataCollector.AscanAnalysisDataReadyEvent += DataCollector_AscanAnalysisDataReadyEvent;
                _dataCollector.LinearDataReadyEvent += DataCollector_LinearDataReadyEvent;
                _dataCollector.MatrixDataReadyEvent += DataCollector_MatrixDataReadyEvent;
                _dataCollector.MetrologyDataReadyEvent += DataCollector_MetrologyDataReadyEvent;
                _dataCollector.ButtonRequestEvent += DataCollector_ButtonRequestEvent;
                _dataCollector.LausDataReadyEvent += DataCollector_LausDataReadyEvent;
            }
        }

        private void UnsubscribeDataCollectorFromEvents()
        {
            if (_dataCollector != null)
            {
                _dataCollector.FirstSectorBlockReceivedEvent -= DataCollector_FirstSectorBlockReceivedEvent;

                _dataCollector.MasterDataReceivedEvent -= DataCollector_MasterDataReceivedEvent;
                _dataCollector.SlaveDataReceivedEvent -= DataCollector_SlaveDataReceivedEvent;

                _dataCollector.SensorCheckDataReadyEvent -= DataCollector_SensorCheckDataReadyEvent;
                _dataCollector.AscanAnalysisDataReadyEvent -= DataCollector_AscanAnalysisDataReadyEvent;
                _dataCollector.LinearDataReadyEvent -= DataCollector_LinearDataReadyEvent;
                _dataCollector.MatrixDataReadyEvent -= DataCollector_MatrixDataReadyEvent;
                _dataCollector.MetrologyDataReadyEvent -= DataCollector_MetrologyDataReadyEvent;
                _dataCollector.ButtonRequestEvent -= DataCollector_ButtonRequestEvent;
                _dataCollector.LausDataReadyEvent -= DataCollector_LausDataReadyEvent;
            }
        }

        /// <summary>
        /// Fires when the collector reports the first sector block of a result.
        /// </summary>
        private void DataCollector_FirstSectorBlockReceivedEvent()
        {
            CollectingDataEvent?.Invoke();
        }

        /// <summary>
        /// After re-raising, both units are marked free, even a missing slave. This also flushes
        /// any heartbeat or battery request that was parked during the measurement.
        /// </summary>
        private void DataCollector_SensorCheckDataReadyEvent(short[] data)
        {
            SensorCheckDataReadyEvent?.Invoke(data);
            DataCollector_MasterDataReceivedEvent();
            DataCollector_SlaveDataReceivedEvent();
        }

        /// <summary>
        /// In A-scan mode each result schedules the next trigger. Busy flags for A-scan, linear and
        /// matrix data are cleared through the collector's separate master and slave data events.
        /// </summary>
        private void DataCollector_AscanAnalysisDataReadyEvent(short[] data, int dataSizeBytes, TimeSpan time)
        {
            Log.Debug(string.Format("Ascan received, length {0} samples", data.Length));
            AscanAnalysisFullDataReceivedEvent?.Invoke(data, dataSizeBytes, time);

            if (_bAscanMeasurement)
                CheckAutorepeatInterval();

        }

        /// <summary>
        /// In continuous mode each linear result immediately queues the next shot on both units.
        /// </summary>
        private void DataCollector_LinearDataReadyEvent(short[] speedData, short[] rawData, int dataSizeBytes, TimeSpan time)
        {
            LinearDataReceivedEvent?.Invoke(speedData, rawData, dataSizeBytes, time);


            if (_bShotContiniousMeasurement)
                SendButtonPressCommand(true, true);
        }

        /// <summary>
        /// Matrix results follow the same continuous-repeat rule as linear results.
        /// </summary>
        private void DataCollector_MatrixDataReadyEvent(short[] speedData, short[] rawData, int dataSizeBytes, TimeSpan time)
        {
            MatrixDataReceivedEvent?.Invoke(speedData, rawData, dataSizeBytes, time);

            if (_bShotContiniousMeasurement)
                SendButtonPressCommand(true, true);
        }

        /// <summary>
        /// Metrology and LAUS results mark both units free after being raised, as sensor check
        /// results do.
        /// </summary>
        private void DataCollector_MetrologyDataReadyEvent(short[] data, short[] gain)
        {
            MetrologyDataReadyEvent?.Invoke(data, gain);

            DataCollector_MasterDataReceivedEvent();
            DataCollector_SlaveDataReceivedEvent();
        }

        /// <summary>
        /// The collector can ask for another button press; it is queued for both units.
        /// </summary>
        private void DataCollector_ButtonRequestEvent()
        {
            SendButtonPressCommand();
        }

        private void DataCollector_LausDataReadyEvent(short[] data1, short[] data2, short[] data3, short[] data4)
        {
            LausDataReadyEvent?.Invoke(data1, data2, data3, data4);

            DataCollector_MasterDataReceivedEvent();
            DataCollector_SlaveDataReceivedEvent();
        }
        #endregion

        #region Button processing

        /// <summary>
        /// Compares the whole message case-sensitively with the two button constants. A short press
        /// raises its event and starts a measurement on both units; a test press only raises its
        /// event.
        /// </summary>
        protected void Brick_NewButtonMessageEvent(string message)
        {
            if (String.Compare(message, CommunicationShared.Constants.MainButtonCommands.SET_BUTTON_SHORT_PRESS) == 0)
            {
                ButtonShortPressEvent?.Invoke();
                SendButtonPressCommand(true, true);
            }
            if (String.Compare(message, CommunicationShared.Constants.MainButtonCommands.SET_BUTTON_TEST_PRESS) == 0)
                ButtonTestPressEvent?.Invoke();
        }

        /// <summary>
        /// Goes through the queue rather than calling SetButton directly, so the actual send always
        /// runs on the loop thread whatever thread triggered it. The parameter order is slave then
        /// master.
        /// </summary>
        protected void SendButtonPressCommand(bool bSlave = true, bool bMaster = true)
        {
            PushMessage(new SetButtonMessage(bMaster, bSlave));
        }

        /// <summary>
        /// The slave is pressed first and marked busy, then the loop thread sleeps 30 ms before the
        /// master is pressed. Each unit is marked busy only if its brick exists and its flag is
        /// set.
        /// </summary>
        protected void SetButton(SetButtonMessage msg)
        {
            if (msg.DoSlave && _brickSlave != null)
            {
                _brickSlave.SendButtonMessage(MainButtonCommands.SET_BUTTON_SHORT_PRESS);
                lock (_busyObject)
                {
                    _isSlaveBusyByMeasurement = true;
                }
                Log.Debug("_brickSlave.SendButtonMessage");

                System.Threading.Thread.Sleep(30);
            }

            if (msg.DoMaster && _brickMaster != null)
            {
                _brickMaster.SendButtonMessage(MainButtonCommands.SET_BUTTON_SHORT_PRESS);
                lock (_busyObject)
                {
                    _isMasterBusyByMeasurement = true;
                }

                Log.Debug("_brickMaster.SendButtonMessage");
            }
        }
        #endregion

        #region Autorepeat ascanning

        /// <summary>
        /// A one-shot timer (AutoReset false) plus a stopwatch measuring time since the last A-scan
        /// trigger.
        /// </summary>
        protected void CreateAutorepeatAscanTimer()
        {
            _watch = new Stopwatch();
            _autorepeatAscanTimer = new System.Timers.Timer();
            _autorepeatAscanTimer.AutoReset = false;
            _autorepeatAscanTimer.Elapsed += AutorepeatAscanTimer_Elapsed;
        }

        /// <summary>
        /// Runs on a timer thread when the remaining wait has passed and triggers the next A-scan.
        /// </summary>
        private void AutorepeatAscanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _autorepeatAscanTimer.Stop();
            ActivateAscanMeasurement();
        }

        /// <summary>
        /// Restarts timing from the current trigger; does nothing once DisposeTimer has nulled the
        /// stopwatch.
        /// </summary>
        protected void StartAutorepeatInterval()
        {
            if (_watch != null)
            {
                _watch.Reset();
                _watch.Start();
            }
        }

        /// <summary>
        /// Called when A-scan data arrives. It triggers again at once if the interval has already
        /// passed, otherwise it arms the timer for the rest. With the interval still 0, it triggers
        /// immediately every time.
        /// </summary>
        protected void CheckAutorepeatInterval()
        {
            if (_watch != null)
            {
                _watch.Stop();
                if (_watch.ElapsedMilliseconds >= _autorepeatInterval)
                    ActivateAscanMeasurement();
                else
                {
                    // For example, an interval of 250 with 180 ms elapsed arms the timer for 70
                    // ms.
                    _autorepeatAscanTimer.Interval = _autorepeatInterval - _watch.ElapsedMilliseconds;
                    _autorepeatAscanTimer.Start();
                }
            }
        }

        /// <summary>
        /// After this, timing calls do nothing because the stopwatch is null.
        /// </summary>
        protected void DisposeTimer()
        {
            if (_autorepeatAscanTimer != null)
            {
                _autorepeatAscanTimer.Elapsed -= AutorepeatAscanTimer_Elapsed;
                _autorepeatAscanTimer.Stop();
                _autorepeatAscanTimer.Dispose();
                _autorepeatAscanTimer = null;
            }
            _watch = null;
        }

        /// <summary>
        /// Applies the pending averaging, restarts timing, then queues a press for both units.
        /// Called from the loop, timer and collector threads.
        /// </summary>
        protected void ActivateAscanMeasurement()
        {
            _deviceState.AscanAveraging = _deviceState.NextAscanAveraging;
            StartAutorepeatInterval();
            SendButtonPressCommand(true, true);
        }
        #endregion

        #region Busy logic
        /// <summary>
        /// The busy flag is cleared under the lock, then parked heartbeat and battery requests are
        /// pushed back onto the queue so their sends happen on the loop thread.
        /// </summary>
        private void DataCollector_MasterDataReceivedEvent()
        {
            lock (_busyObject)
            {
                _isMasterBusyByMeasurement = false;
            }
            CheckMasterHeartbeatRequest();
            CheckMasterBatteryRequest();
        }

        private void DataCollector_SlaveDataReceivedEvent()
        {
            lock (_busyObject)
            {
                _isSlaveBusyByMeasurement = false;
            }
            CheckSlaveHeartbeatRequest();
            CheckSlaveBatteryRequest();
        }
        #endregion

        #region Heartbeat
        /// <summary>
        /// Pushes a heartbeat message every 2000 ms instead of sending directly, so the busy check
        /// happens on the loop thread.
        /// </summary>
        protected void StartHeartbeatMaster()
        {
            _masterHeartbeatTimer = new System.Timers.Timer(2000);
            _masterHeartbeatTimer.AutoReset = true;
            _masterHeartbeatTimer.Elapsed += MasterHeartbeatTimer_Elapsed;
            _masterHeartbeatTimer.Start();
        }

        /// <summary>
        /// A heartbeat message already queued when the timer stops is harmless, because
        /// HeartbeatMaster calls through ?. on the brick.
        /// </summary>
        protected void StopHeartbeatMaster()
        {
            if (_masterHeartbeatTimer != null)
            {
                _masterHeartbeatTimer.Stop();
                _masterHeartbeatTimer.Elapsed -= MasterHeartbeatTimer_Elapsed;
                _masterHeartbeatTimer.Dispose();
                _masterHeartbeatTimer = null;
            }
        }

        /// <summary>
        /// Runs on a timer thread; only enqueues.
        /// </summary>
        private void MasterHeartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PushMessage(new HeartbeatMasterMessage());
        }

        /// <summary>
        /// Same 2000 ms auto-repeating heartbeat as the master, for the slave unit.
        /// </summary>
        protected void StartHeartbeatSlave()
        {
            _slaveHeartbeatTimer = new System.Timers.Timer(2000);
            _slaveHeartbeatTimer.AutoReset = true;
            _slaveHeartbeatTimer.Elapsed += SlaveHeartbeatTimer_Elapsed;
            _slaveHeartbeatTimer.Start();
        }

        protected void StopHeartbeatSlave()
        {
            if (_slaveHeartbeatTimer != null)
            {
                _slaveHeartbeatTimer.Stop();
                _slaveHeartbeatTimer.Elapsed -= SlaveHeartbeatTimer_Elapsed;
                _slaveHeartbeatTimer.Dispose();
                _slaveHeartbeatTimer = null;
            }
        }

        private void SlaveHeartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PushMessage(new HeartbeatSlaveMessage());
        }

        /// <summary>
        /// While the master is measuring, the heartbeat is parked in a flag instead of sent. The
        /// lock covers only the flag check, and the send happens after release.
        /// </summary>
        protected void HeartbeatMaster(HeartbeatMasterMessage msg)
        {
            bool bIsBusy = false;
            lock (_busyObject)
            {
                if (_isMasterBusyByMeasurement)
                {
                    bIsBusy = true;
                    _needMasterSendHeartbeat = true;
                }
            }

            if (!bIsBusy)
                _brickMaster?.SendHeartbeat();
        }

        /// <summary>
        /// Slave counterpart of HeartbeatMaster, using the slave busy flag.
        /// </summary>
        protected void HeartbeatSlave(HeartbeatSlaveMessage msg)
        {
            bool bIsBusy = false;
            lock (_busyObject)
            {
                if (_isSlaveBusyByMeasurement)
                {
                    bIsBusy = true;
                    _needSlaveSendHeartbeat = true;
                }
            }

            if (!bIsBusy)
                _brickSlave?.SendHeartbeat();
        }

        /// <summary>
        /// Consumes the parked flag under the lock and pushes outside it, so at most one heartbeat
        /// is re-queued per parked request.
        /// </summary>
        protected void CheckMasterHeartbeatRequest()
        {
            bool bNeedSendHeartbeat = false;
            lock (_busyObject)
            {
                if (_needMasterSendHeartbeat)
                {
                    _needMasterSendHeartbeat = false;
                    bNeedSendHeartbeat = true;
                }
            }
            if (bNeedSendHeartbeat)
                PushMessage(new HeartbeatMasterMessage());
        }

        /// <summary>
        /// Slave counterpart of CheckMasterHeartbeatRequest.
        /// </summary>
        protected void CheckSlaveHeartbeatRequest()
        {
            bool bNeedSendHeartbeat = false;
            lock (_busyObject)
            {
                if (_needSlaveSendHeartbeat)
                {
                    _needSlaveSendHeartbeat = false;
                    bNeedSendHeartbeat = true;
                }
            }
            if (bNeedSendHeartbeat)
                PushMessage(new HeartbeatSlaveMessage());
        }

        #endregion

        #region Battery checking

        /// <summary>
        /// Queries both units, each with its own busy check, so one unit can answer now while the
        /// other is deferred.
        /// </summary>
        protected void GetBatteryInfo(GetBatteryInfoMessage msg)
        {
            GetBatteryInfoMaster(null);
            GetBatteryInfoSlave(null);
        }

        /// <summary>
        /// Same park-or-send pattern as the heartbeat. Null info raises no event, and the "request
        /// battery" log line is written even when no master brick exists.
        /// </summary>
        protected void GetBatteryInfoMaster(GetBatteryInfoMasterMessage msg)
        {
            bool bIsBusy = false;
            lock (_busyObject)
            {
                if (_isMasterBusyByMeasurement)
                {
                    bIsBusy = true;
                    _needMasterRequestBatteryInfo = true;
                    Log.Debug("_isMasterBusyByMeasurement == true, postpone request battery");
                }
            }

            if (!bIsBusy)
            {
                if (_brickMaster != null)
                {
                    BatteryInfo info = _brickMaster.GetBatteryInfo();

                    if (info != null)
                        MasterBatteryInfoEvent?.Invoke(info);
                }
                Log.Debug("_isMasterBusyByMeasurement == false, request battery");
            }
        }

        /// <summary>
        /// Slave counterpart of GetBatteryInfoMaster.
        /// </summary>
        protected void GetBatteryInfoSlave(GetBatteryInfoSlaveMessage msg)
        {
            bool bIsBusy = false;
            lock (_busyObject)
            {
                if (_isSlaveBusyByMeasurement)
                {
                    bIsBusy = true;
                    _needSlaveRequestBatteryInfo = true;
                    Log.Debug("_isSlaveBusyByMeasurement == true, postpone request battery");
                }
            }

            if (!bIsBusy)
            {
                if (_brickSlave != null)
                {
                    BatteryInfo info = _brickSlave.GetBatteryInfo();

                    if (info != null)
                        SlaveBatteryInfoEvent?.Invoke(info);
                }
                Log.Debug("_isSlaveBusyByMeasurement == false, request battery");
            }
        }

        /// <summary>
        /// Consumes the parked battery flag and re-queues one request for the master.
        /// </summary>
        protected void CheckMasterBatteryRequest()
        {
            bool bNeedSendRequest = false;
            lock (_busyObject)
            {
                if (_needMasterRequestBatteryInfo)
                {
                    _needMasterRequestBatteryInfo = false;
                    bNeedSendRequest = true;
                }
            }
            if (bNeedSendRequest)
                PushMessage(new GetBatteryInfoMasterMessage());
        }

        /// <summary>
        /// Slave counterpart of CheckMasterBatteryRequest.
        /// </summary>
        protected void CheckSlaveBatteryRequest()
        {
            bool bNeedSendRequest = false;
            lock (_busyObject)
            {
                if (_needSlaveRequestBatteryInfo)
                {
                    _needSlaveRequestBatteryInfo = false;
                    bNeedSendRequest = true;
                }
            }
            if (bNeedSendRequest)
                PushMessage(new GetBatteryInfoSlaveMessage());
        }
        #endregion

        #region Diagnostic
        /// <summary>
        /// IsMaster picks the unit to ask. A missing unit or null info raises no event, and busy
        /// flags are not consulted here.
        /// </summary>
        private void GetDiagnosticInfo(GetDiagnosticInfoMessage msg)
        {
            if (msg.IsMaster)
            {
                DiagnosticInfo info = _brickMaster?.GetDiagnosticInfo();
                if (info != null)
                    DiagnosticInfoEvent?.Invoke(info);
            }
            else
            {
                DiagnosticInfo info = _brickSlave?.GetDiagnosticInfo();
                if (info != null)
                    DiagnosticInfoEvent?.Invoke(info);
            }
        }
        #endregion

        #region Busy state flags
        /// <summary>
        /// Object for locking busy logic
        /// </summary>
        protected object _busyObject= new object();

        // if true, measuring process is started and commands from main device must be ignored
        // as result of start measurement, set sendHeartbeat flag (and optionally flag to update battery status)
        // when measurement data is received, re-enable commands and check if delayed operations need to be sent
        protected bool _isMasterBusyByMeasurement = false;
        /// <summary>
        /// Set by SetButton and cleared by collector data, state changes or FinishCommunication;
        /// always read and written under _busyObject.
        /// </summary>
        protected bool _isSlaveBusyByMeasurement = false;

        /// <summary>
        /// Null when no session is active; created in StartHeartbeat and nulled in StopHeartbeat.
        /// </summary>
        protected System.Timers.Timer _masterHeartbeatTimer;
        protected System.Timers.Timer _slaveHeartbeatTimer;

        /// <summary>
        /// If true, we should send Heartbeat after current measurement will be done
        /// </summary>
        protected bool _needMasterSendHeartbeat = false;

        /// <summary>
        /// If true, we should send Heartbeat after current measurement will be done
        /// </summary>
        protected bool _needSlaveSendHeartbeat = false;

        /// <summary>
        /// If true, we should request battery info after current measurement will be done
        /// </summary>
        protected bool _needMasterRequestBatteryInfo = false;

        /// <summary>
        /// If true, we should request battery info after current measurement will be done
        /// </summary>
        protected bool _needSlaveRequestBatteryInfo = false;

        // Ascan repeatingsettings
        protected int _autorepeatInterval;
        /// <summary>
        /// The interval is in milliseconds and stays 0 until a pulse repetition rate arrives.
        /// </summary>
        protected System.Timers.Timer _autorepeatAscanTimer;
        protected Stopwatch _watch;
        /// <summary>
        /// True only after SetMeasuringState with state 1 or 2 and until the next state change; it
        /// gates rescheduling in the A-scan data handler.
        /// </summary>
        protected bool _bAscanMeasurement = false;

        /// <summary>
        /// Gates the automatic next shot after linear and matrix results.
        /// </summary>
        protected bool _bShotContiniousMeasurement = false;
        #endregion

        #region Dispose
        /// <summary>
        /// The timer is torn down synchronously. Collector disposal and connection teardown run on
        /// a pool task. ContinueWith then runs whether or not that task failed, clearing _isRunning
        /// and waking the loop so Start returns after draining what is queued.
        /// </summary>
        public void Dispose()
        {
            DisposeTimer();
            Task.Run(() =>
            {
                DisposeDataCollector();
                FinishCommunication(null);
            })
            .ContinueWith(t =>
            {
                _isRunning = false;
                WakeUp();
            });
        }

        /// <summary>
        /// Handlers are removed before the collector is disposed, so it can no longer call into
        /// this engine.
        /// </summary>
        private void DisposeDataCollector()
        {
            UnsubscribeDataCollectorFromEvents();
            _dataCollector?.Dispose();
        }
        #endregion

        /// <summary>
        /// One static logger for the class, named after this type.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(typeof(MiraNeoCommunicationEngine));
        #endregion
    }
}
