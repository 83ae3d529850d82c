/*
 * Abstract base that drives a device through port objects taken from a PortsInitializer. Settings
 * go out as write commands and readings come back from read commands on the command port, battery
 * readings use a separate battery port, button text arrives on the button port, and measurement
 * blocks arrive through a separate receiver object that feeds the data collector. Command-port
 * exchanges and connection shutdown share one lock, and any exception from a command call raises
 * ConnectionLostEvent instead of propagating. SetPortsInitializer and SetDataReceiver must come
 * before SetMeasuringState starts receiving, and FinishConnection stops everything. Subclasses
 * supply MainState and the handlers for the data kinds that need their own processing.
 */
using CommunicationShared.Constants;
using PortClientShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommunicationShared
{
  public abstract class MiraNeoBrickBase
  {
    /// <summary>
    /// Raised whenever a command call on the command or battery port throws; the exception itself
    /// is discarded.
    /// </summary>
    public event Action ConnectionLostEvent;

    public PortCommander PortCommand { get; private set; }
    public PortClient PortData { get; private set; }
    public PortClient PortButton { get; private set; }
    public PortCommander PortBattery { get; private set; }
    /// <summary>
    /// Receives, directly from this class, every data kind whose handler is not abstract, plus the
    /// StartCollecting signal.
    /// </summary>
    protected MiraNeoDataCollector _dataCollector;

    /// <summary>
    /// Value that SetMainState sends to the device; each subclass decides it.
    /// </summary>
    protected abstract int MainState { get; }

    /// <summary>
    /// Carries each block from the button port, decoded to text with the system default encoding.
    /// </summary>
    public event Action<string> NewButtonMessageEvent;

    /// <summary>
    /// These three relay the matching events of both the command port and the battery port, so a
    /// subscriber receives the port's string argument without learning which port raised it.
    /// </summary>
    public event Action<string> CommandExecutionStarted;
    public event Action<string> CommandExecutionDone;
    public event Action<string> CommandExecutionTimedOut;

    protected MiraNeoBrickBase(MiraNeoDataCollector dataCollector)
    {
      _dataCollector = dataCollector;
    }

    /// <summary>
    /// Taken around every command-port exchange and around closing the initializer, so
    /// FinishConnection waits for a command that is still running on the command port.
    /// </summary>
    private readonly object _commandLocker = new object();
    private readonly Encoding _encoding = Encoding.Default;

    /// <summary>
    /// Only sends MainState; while PortCommand is still null the send is skipped and the false
    /// result is ignored.
    /// </summary>
    public virtual void Initialize()
    {
      SetMainState();
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Builds a write command and runs it on the command port under the lock, returning true only
    /// when the command reports it was executed. With PortCommand null the call is skipped and the
    /// result rests on cmd.IsExecuted alone; any exception raises ConnectionLostEvent and yields
    /// false.
    /// </summary>
    protected bool PerformSetCommand(string mnemonic, string value = null)
    {
      var cmd = Command.WriteCommand(mnemonic, value);

      lock (_commandLocker)
      {
        try
        {
          PortCommand?.PerformCommand(cmd, true, 5000);
          if (cmd.IsExecuted)
          {
            return true;
          }
        }
        catch (Exception)
        {
          ConnectionLostEvent?.Invoke();
        }
      }

      return false;
    }

    /// <summary>
    /// Unlike the set path, the value is folded into the mnemonic after one space, so
    /// GET_CALIBR_VALUES with value "7" is sent as that mnemonic followed by " 7". The reply text
    /// is returned when executed; every failure, including an exception, returns an empty string,
    /// which ParseInfoToString rejects.
    /// </summary>
    protected string PerformGetCommand(string mnemonic, string value = null)
    {
      var cmd = Command.ReadCommand(mnemonic + (value == null ? "" : ' ' + value));

      lock (_commandLocker)
      {
        try
        {
          PortCommand?.PerformCommand(cmd, true, 5000);
          if (cmd.IsExecuted)
          {
            return cmd.Value;
          }
        }
        catch (Exception)
        {
          ConnectionLostEvent?.Invoke();
        }

      }

      return string.Empty;
    }

    /// <summary>
    /// Same pattern as PerformGetCommand but on the battery port and without taking _commandLocker,
    /// so battery queries do not wait for command-port exchanges; failure returns "".
    /// </summary>
    protected string PerformGetBattery(string mnemonic)
    {
      var cmd = Command.ReadCommand(mnemonic);
      try
      {
        PortBattery?.PerformCommand(cmd, true, 5000);
        if (cmd.IsExecuted)
        {
          return cmd.Value;
        }
      }
      catch (Exception)
      {
        ConnectionLostEvent?.Invoke();
      }


      return "";
    }


    /// <summary>
    /// Initializer whose ports are in use; StartDataReceiving takes its PortData and
    /// FinishConnection closes it.
    /// </summary>
    public PortsInitializer _PortsInitializer { get; set; }

    /// <summary>
    /// Copies the command, battery and button ports and hooks the relay handlers onto the command
    /// and battery ports; the button port is only hooked later by StartButtonReceiving. Calling
    /// this again without FinishConnection adds a second set of handlers, so each event would then
    /// be relayed twice.
    /// </summary>
    public void SetPortsInitializer(PortsInitializer portsInitializer)
    {
      _PortsInitializer = portsInitializer;

      PortCommand = _PortsInitializer.PortCommand;
      PortBattery = _PortsInitializer.PortBattery;
      PortButton = _PortsInitializer.PortButton;

      if (PortCommand != null)
      {
        PortCommand.CommandExecutionStarted += OnCommandExecutionStarted;
        PortCommand.CommandExecutionDone += OnCommandExecutionDone;
        PortCommand.CommandExecutionTimedOut += OnCommandExecutionTimedOut;
      }
      if (PortBattery != null)
      {
        PortBattery.CommandExecutionStarted += OnCommandExecutionStarted;
        PortBattery.CommandExecutionDone += OnCommandExecutionDone;
        PortBattery.CommandExecutionTimedOut += OnCommandExecutionTimedOut;
      }
    }

    private void OnCommandExecutionTimedOut(string obj)
    {
      CommandExecutionTimedOut?.Invoke(obj);
    }

    private void OnCommandExecutionDone(string obj)
    {
      CommandExecutionDone?.Invoke(obj);
    }

    private void OnCommandExecutionStarted(string obj)
    {
      CommandExecutionStarted?.Invoke(obj);
    }

    /// <summary>
    /// Stops data and button receiving first, then unhooks the relays, then finishes the
    /// initializer inside the command lock. Unhooking uses the current port properties, so they
    /// must still be the ports that SetPortsInitializer hooked.
    /// </summary>
    public void FinishConnection()
    {
      FinishDataReceiving();
      FinishButtonReceiving();

      if (PortCommand != null)
      {
        PortCommand.CommandExecutionStarted -= OnCommandExecutionStarted;
        PortCommand.CommandExecutionDone -= OnCommandExecutionDone;
        PortCommand.CommandExecutionTimedOut -= OnCommandExecutionTimedOut;
      }
      if (PortBattery != null)
      {
        PortBattery.CommandExecutionStarted -= OnCommandExecutionStarted;
        PortBattery.CommandExecutionDone -= OnCommandExecutionDone;
        PortBattery.CommandExecutionTimedOut -= OnCommandExecutionTimedOut;
      }

      lock (_commandLocker)
      {
        _PortsInitializer?.FinishConnection();
      }
    }


    /// <summary>
    /// MainState goes out as decimal text, for example 3 becomes "3".
    /// </summary>
    protected void SetMainState()
    {
      var cmd = CommandCommands.SET_MAIN_STATE;
      var val = MainState.ToString();

      PerformSetCommand(cmd, val);
    }

    /// <summary>
    /// On the first call, or the first call after FinishConnection, it starts the data receiver and
    /// button listening before sending the state. _receiver and _PortsInitializer must already be
    /// set, or StartDataReceiving throws a NullReferenceException.
    /// </summary>
    public void SetMeasuringState(int state)
    {
      if (!_dataReceiverRunning)
      {
        StartDataReceiving();
        StartButtonReceiving();
      }

      PerformSetCommand(CommandCommands.SET_MEASURING_STATE, state.ToString());
    }

    public void SetLaser(bool switchOn)
    {
      PerformSetCommand(CommandCommands.SET_LASER, switchOn ? "ON" : "OFF");
    }

    /// <summary>
    /// The bit mask goes out as decimal text, for example bits 0 and 2 give "5".
    /// </summary>
    public void SetLedMask(int mask)
    {
      PerformSetCommand(CommandCommands.SET_LED_MASK, mask.ToString());
    }

    public void SetOperatingFreqency(int frequency)
    {
      PerformSetCommand(CommandCommands.SET_ZONDER_FREQUENCY, frequency.ToString());
    }

    public void SetPeriods(float periods)
    {
      // Always formats with one decimal in the invariant culture, e.g. 2.45 becomes "2.5".
      PerformSetCommand(CommandCommands.SET_ZONDER_PERIODS, periods.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Both amplification setters send a bare command with no value; the setting is chosen by which
    /// command is sent.
    /// </summary>
    public void SetAmplificationOff()
    {
      PerformSetCommand(CommandCommands.SET_AMP0);
    }

    public void SetAmplificationOn()
    {
      PerformSetCommand(CommandCommands.SET_AMP20);
    }

    public void SetGain(int gain)
    {
      PerformSetCommand(CommandCommands.SET_GAIN, gain.ToString());
    }

    public void SetTGCx500(int tgcx500)
    {
      PerformSetCommand(CommandCommands.SET_TGC, tgcx500.ToString());
    }

    public void SetTgcDelay(int delay)
    {
      PerformSetCommand(CommandCommands.SET_TGC_DELAY, delay.ToString());
    }

    public void SetAscanAveraging(int averaging)
    {
      PerformSetCommand(CommandCommands.SET_ASCAN_AVERAGING, averaging.ToString());
    }

    public void SetSingle8x4Transmitter(int sensor)
    {
      PerformSetCommand(CommandCommands.SET_TRANSMITTER_8x4_SINGLE, sensor.ToString());
    }

    public void SetQuadro8x4Transmitter(int sensor)
    {
      PerformSetCommand(CommandCommands.SET_TRANSMITTER_8x4_QUADRO, sensor.ToString());
    }

    public void SetSingle16x4Transmitter(int sensor)
    {
      PerformSetCommand(CommandCommands.SET_TRANSMITTER_16x4_SINGLE, sensor.ToString());
    }

    public void SetQuadro16x4Transmitter(int sensor)
    {
      PerformSetCommand(CommandCommands.SET_TRANSMITTER_16x4_QUADRO, sensor.ToString());
    }

    public void SetVectorLength(int length)
    {
      PerformSetCommand(CommandCommands.SET_VECTOR_LENGTH, length.ToString());
    }

    public void SetLinearAveraging(int averaging)
    {
      PerformSetCommand(CommandCommands.SET_LINEAR_AVERAGING, averaging.ToString());
    }

    public void SetGolayLength(int length)
    {
      PerformSetCommand(CommandCommands.SET_GOLAY_LENGTH, length.ToString());
    }

    /// <summary>
    /// Both times travel in one value separated by a space, so 10 and 20 send "10 20".
    /// </summary>
    public void SetPairGateTimes(int time1, int time2)
    {
      PerformSetCommand(CommandCommands.SET_PAIR_GATE_TIMES, time1.ToString() + " " + time2.ToString());
    }


    /// <summary>
    /// Set by StartDataReceiving and cleared by FinishDataReceiving; SetMeasuringState reads it so
    /// that receiving is started only once.
    /// </summary>
    protected bool _dataReceiverRunning;
    /// <summary>
    /// Supplied by SetDataReceiver and set to null by FinishDataReceiving, so it must be supplied
    /// again before receiving can start again.
    /// </summary>
    protected MiraNeoDataReceiverBase _receiver;

    /// <summary>
    /// The receiver gets its port and all handlers before StartReceiving, so the handlers are
    /// attached before any block can arrive.
    /// </summary>
    protected void StartDataReceiving()
    {
      _dataReceiverRunning = true;
      _receiver.PortData = _PortsInitializer.PortData;
      SubscribeDataReceiver(_receiver);
      _receiver.StartReceiving();
    }

    public void SetDataReceiver(MiraNeoDataReceiverBase miraNeoDataReceiver)
    {
      _receiver = miraNeoDataReceiver;
    }

    /// <summary>
    /// Stops the receiver before unhooking its handlers and dropping it; when no receiver was set,
    /// only the flag is cleared.
    /// </summary>
    protected void FinishDataReceiving()
    {
      _dataReceiverRunning = false;
      if (_receiver != null)
      {
        _receiver.StopReceiving();
        UnsubscribeDataReceiver(_receiver);
        _receiver = null;
      }
    }

    /// <summary>
    /// Hooks thirteen receiver events; UnsubscribeDataReceiver removes the same thirteen, so the
    /// two lists must be kept in step.
    /// </summary>
    private void SubscribeDataReceiver(MiraNeoDataReceiverBase miraNeoDataReceiver)
    {
      if (miraNeoDataReceiver != null)
      {
        miraNeoDataReceiver.FirstSectorBlockReceivedEvent += Receiver_FirstSectorBlockReceivedEvent;
        miraNeoDataReceiver.SensorCheckDataReadyEvent += Receiver_SensorCheckDataReadyEvent;
        miraNeoDataReceiver.AscanAnalysisDataReadyEvent += Receiver_AscanAnalysisDataReadyEvent;
        miraNeoDataReceiver.LinearDataReadyEvent += Receiver_LinearDataReadyEvent;
        miraNeoDataReceiver.MatrixDataReadyEvent += Receiver_MatrixDataReadyEvent;
        miraNeoDataReceiver.BscanGolayDataReadyEvent += Receiver_BscanGolayDataReadyEvent;
        miraNeoDataReceiver.MetrologyDataReadyEvent += Receiver_MetrologyDataReadyEvent;
        miraNeoDataReceiver.LausSwBaiscDataReadyEvent += Receiver_LausSwBaiscDataReadyEvent;
        miraNeoDataReceiver.LausSwGolayDataReadyEvent += Receiver_LausSwGolayDataReadyEvent;
        miraNeoDataReceiver.LausTfmBasicDataReadyEvent += Receiver_LausTfmBasicDataReadyEvent;
        miraNeoDataReceiver.LausTfmGolayDataReadyEvent += Receiver_LausTfmGolayDataReadyEvent;
        miraNeoDataReceiver.LausPlainBasicDataReadyEvent += Receiver_LausPlainBasicDataReadyEvent;
        miraNeoDataReceiver.LausPlainGolayDataReadyEvent += Receiver_LausPlainGolayDataReadyEvent;

      }
    }
    private void UnsubscribeDataReceiver(MiraNeoDataReceiverBase miraNeoDataReceiver)
    {
      if (miraNeoDataReceiver != null)
      {
        miraNeoDataReceiver.FirstSectorBlockReceivedEvent -= Receiver_FirstSectorBlockReceivedEvent;
        miraNeoDataReceiver.SensorCheckDataReadyEvent -= Receiver_SensorCheckDataReadyEvent;
        miraNeoDataReceiver.AscanAnalysisDataReadyEvent -= Receiver_AscanAnalysisDataReadyEvent;
        miraNeoDataReceiver.LinearDataReadyEvent -= Receiver_LinearDataReadyEvent;
        miraNeoDataReceiver.MatrixDataReadyEvent -= Receiver_MatrixDataReadyEvent;
        miraNeoDataReceiver.BscanGolayDataReadyEvent -= Receiver_BscanGolayDataReadyEvent;
        miraNeoDataReceiver.MetrologyDataReadyEvent -= Receiver_MetrologyDataReadyEvent;
        miraNeoDataReceiver.LausSwBaiscDataReadyEvent -= Receiver_LausSwBaiscDataReadyEvent;
        miraNeoDataReceiver.LausSwGolayDataReadyEvent -= Receiver_LausSwGolayDataReadyEvent;
        miraNeoDataReceiver.LausTfmBasicDataReadyEvent -= Receiver_LausTfmBasicDataReadyEvent;
        miraNeoDataReceiver.LausTfmGolayDataReadyEvent -= Receiver_LausTfmGolayDataReadyEvent;
        miraNeoDataReceiver.LausPlainBasicDataReadyEvent -= Receiver_LausPlainBasicDataReadyEvent;
        miraNeoDataReceiver.LausPlainGolayDataReadyEvent -= Receiver_LausPlainGolayDataReadyEvent;
      }
    }

    /// <summary>
    /// The first sector block tells the collector to begin a collection.
    /// </summary>
    protected void Receiver_FirstSectorBlockReceivedEvent()
    {
      _dataCollector.StartCollecting();
    }
    protected virtual void Receiver_SensorCheckDataReadyEvent(short[] data)
    {
      _dataCollector.SetSensorCheckData(data);
    }
    /// <summary>
    /// Abstract handlers leave A-scan, linear, B-scan Golay, matrix and the LausTfm data to the
    /// subclass; the other kinds go straight to the collector.
    /// </summary>
    protected abstract void Receiver_AscanAnalysisDataReadyEvent(short[] data, int dataSize, TimeSpan time);
    protected abstract void Receiver_LinearDataReadyEvent(short[] speedData, short[] rawData, int dataSize, TimeSpan time);
    protected abstract void Receiver_BscanGolayDataReadyEvent(short[] speedData, short[] dataA, short[] dataB, int dataSize, TimeSpan time);
    protected abstract void Receiver_MatrixDataReadyEvent(short[] speedData, short[] rawData, int dataSize, TimeSpan time);
    protected void Receiver_MetrologyDataReadyEvent(short[] data, short[] gain)
    {
      _dataCollector.SetMetrologyData(data, gain);
    }
    protected void Receiver_LausSwBaiscDataReadyEvent(short[] data)
    {
      _dataCollector.SetLausSwBasicData(data);
    }
    protected void Receiver_LausSwGolayDataReadyEvent(short[] dataA, short[] dataB)
    {
      _dataCollector.SetLausSwGolayData(dataA, dataB);
    }

    protected abstract void Receiver_LausTfmBasicDataReadyEvent(short[] data);
    protected abstract void Receiver_LausTfmGolayDataReadyEvent(short[] dataA, short[] dataB);

    protected void Receiver_LausPlainBasicDataReadyEvent(short[] data)
    {
      _dataCollector.SetLausPlainBasicData(data);
    }
    protected void Receiver_LausPlainGolayDataReadyEvent(short[] dataA, short[] dataB)
    {
      _dataCollector.SetLausPlainGolayData(dataA, dataB);
    }


    /// <summary>
    /// Button data is heard only after this call, and it is called only from SetMeasuringState;
    /// when PortButton is null, no button messages arrive.
    /// </summary>
    protected void StartButtonReceiving()
    {
      if (PortButton != null)
      {
        PortButton.TcpDataReceived += PortButton_TcpDataReceived;
      }
    }

    protected void FinishButtonReceiving()
    {
      if (PortButton != null)
      {
        PortButton.TcpDataReceived -= PortButton_TcpDataReceived;
      }
    }


    /// <summary>
    /// Each received block raises exactly one NewButtonMessageEvent, with no splitting or joining
    /// of messages.
    /// </summary>
    private void PortButton_TcpDataReceived(byte[] message)
    {
      var messageStr = _encoding.GetString(message);
      NewButtonMessageEvent?.Invoke(messageStr);
    }

    /// <summary>
    /// Sends the whole text as a command mnemonic with no value on the command port, not the button
    /// port; the result is ignored.
    /// </summary>
    public void SendButtonMessage(string message)
    {
      PerformSetCommand(message);
    }



    /// <summary>
    /// Runs nine battery queries in turn. The status reply needs at least three integers and each
    /// other reply at least two, filled as left and right. Any failed or unparsable reply returns
    /// null and discards the values already read; for example, a level reply "80 75" sets LevelLeft
    /// to 80 and LevelRight to 75.
    /// </summary>
    public BatteryInfo GetBatteryInfo()
    {
      var batteryInfo = new BatteryInfo();

      var strInfo = PerformGetBattery(BatteryCommands.GET_STATUS);
      List<int> intInfo;
      if (!ParseInfoToInt(strInfo, 3, out intInfo))
      {
        return null;
      }
      batteryInfo.Status = intInfo[0];
      batteryInfo.ConditionLeft = intInfo[1];
      batteryInfo.ConditionRight = intInfo[2];

      strInfo = PerformGetBattery(BatteryCommands.GET_SAFETY);
      if (!ParseInfoToInt(strInfo, 2, out intInfo))
      {
        return null;
      }
      batteryInfo.SafetyLeft = intInfo[0];
      batteryInfo.SafetyRight = intInfo[1];

      strInfo = PerformGetBattery(BatteryCommands.GET_LEVEL);
      if (!ParseInfoToInt(strInfo, 2, out intInfo))
      {
        return null;
      }
      batteryInfo.LevelLeft = intInfo[0];
      batteryInfo.LevelRight = intInfo[1];

      strInfo = PerformGetBattery(BatteryCommands.GET_AVERAGE_CURRENT);
      if (!ParseInfoToInt(strInfo, 2, out intInfo))
      {
        return null;
      }
      batteryInfo.CurrentLeft = intInfo[0];
      batteryInfo.CurrentRight = intInfo[1];

      strInfo = PerformGetBattery(BatteryCommands.GET_REMAINING_CAPACITY);
      if (!ParseInfoToInt(strInfo, 2, out intInfo))
      {
        return null;
      }
      batteryInfo.RemainingCapacityLeft = intInfo[0];
      batteryInfo.RemainingCapacityRight = intInfo[1];

      strInfo = PerformGetBattery(BatteryCommands.GET_REMAINING_CHARGING_TIME);
      if (!ParseInfoToInt(strInfo, 2, out intInfo))
      {
        return null;
      }
      batteryInfo.ChargingTimeLeft = intInfo[0];
      batteryInfo.ChargingTimeRight = intInfo[1];

      strInfo = PerformGetBattery(BatteryCommands.GET_CHARGE_CAPACITY);
      if (!ParseInfoToInt(strInfo, 2, out intInfo))
      {
        return null;
      }
      batteryInfo.ChargeCapacityLeft = intInfo[0];
      batteryInfo.ChargeCapacityRight = intInfo[1];

      strInfo = PerformGetBattery(BatteryCommands.GET_DESIGN_CAPACITY);
      if (!ParseInfoToInt(strInfo, 2, out intInfo))
      {
        return null;
      }
      batteryInfo.DesignCapacityLeft = intInfo[0];
      batteryInfo.DesignCapacityRight = intInfo[1];

      strInfo = PerformGetBattery(BatteryCommands.GET_TEMPERATURE);
      if (!ParseInfoToInt(strInfo, 2, out intInfo))
      {
        return null;
      }
      batteryInfo.TemperatureLeft = intInfo[0];
      batteryInfo.TemperatureRight = intInfo[1];


      return batteryInfo;
    }

    /// <summary>
    /// Runs ten queries and then 32 calibration queries, 42 in all, on the command port. Any
    /// missing, short or unrecognised reply returns null for the whole result.
    /// </summary>
    public DiagnosticInfo GetDiagnosticInfo()
    {
      var info = new DiagnosticInfo();

      var strResult = PerformGetCommand(CommandCommands.GET_AV_ERROR);
      List<string> strParams;
      if (!ParseInfoToString(strResult, 1, out strParams)) { return null; }
      var boolParam = ConvertToBool(strParams[0]);
      if (!boolParam.HasValue) { return null; }
      // The query reports an error flag, so "NO" gives AVState true and "YES" gives false; the
      // same inversion applies to HVState and CalibrationState.
      info.AVState = !boolParam.Value;


      strResult = PerformGetCommand(CommandCommands.GET_HV_ERROR);
      if (!ParseInfoToString(strResult, 1, out strParams)) { return null; }
      boolParam = ConvertToBool(strParams[0]);
      if (!boolParam.HasValue) { return null; }
      info.HVState = !boolParam.Value;


      strResult = PerformGetCommand(CommandCommands.GET_AV_TIMES);
      if (!ParseInfoToString(strResult, 2, out strParams)) { return null; }
      info.AVPlusStartTime_ms = strParams[0];
      info.AVMinusStartTime_ms = strParams[1];

      strResult = PerformGetCommand(CommandCommands.GET_HV_TIMES);
      if (!ParseInfoToString(strResult, 2, out strParams)) { return null; }
      info.HVPlusStartTime_ms = strParams[0];
      info.HVMinusStartTime_ms = strParams[1];

      strResult = PerformGetCommand(CommandCommands.GET_INA_STATE);
      if (!ParseInfoToString(strResult, 3, out strParams)) { return null; }
      // All three tokens must be exactly YES or NO; any other token returns null.
      var boolResults = strParams.Select(ConvertToBool).ToList();
      if (boolResults.Any(x => !x.HasValue)) { return null; }
      info.INACommonState = boolResults[0].Value;
      info.INA1State = boolResults[1].Value;
      info.INA2State = boolResults[2].Value;


      strResult = PerformGetCommand(CommandCommands.GET_INA_VALUES);
      if (!ParseInfoToString(strResult, 4, out strParams)) { return null; }
      info.INA1Voltage_mV = strParams[0];
      info.INA1Current_mA = strParams[1];
      info.INA2Voltage_mV = strParams[2];
      info.INA2Current_mA = strParams[3];


      strResult = PerformGetCommand(CommandCommands.GET_FPGA_TEMPERATURE);
      if (!ParseInfoToString(strResult, 1, out strParams)) { return null; }
      info.FPGATemperature_cg = strParams[0];


      strResult = PerformGetCommand(CommandCommands.GET_BOARD_TEMPERATURE);
      if (!ParseInfoToString(strResult, 1, out strParams)) { return null; }
      info.BoardTemperature_cg = strParams[0];


      strResult = PerformGetCommand(CommandCommands.GET_CALIBR_ERROR);
      if (!ParseInfoToString(strResult, 1, out strParams)) { return null; }
      var intResult = ConvertToBool(strParams[0]);
      if (!intResult.HasValue) { return null; }
      info.CalibrationState = !intResult.Value;

      strResult = PerformGetCommand(CommandCommands.GET_CALIBR_COUNT);
      if (!ParseInfoToString(strResult, 1, out strParams)) { return null; }
      info.CalibrationCount = strParams[0];

      // Indices 0 to 31 are each queried; for example, i = 7 fills index 7 of the _31, _13 and _m5
      // min and max arrays from the six tokens in that order.
      for (var i = 0; i < 32; i++)
      {
        strResult = PerformGetCommand(CommandCommands.GET_CALIBR_VALUES, i.ToString());
        if (!ParseInfoToString(strResult, 6, out strParams)) { return null; }
        info.CalibrationMin_31[i] = strParams[0];
        info.CalibrationMax_31[i] = strParams[1];

        info.CalibrationMin_13[i] = strParams[2];
        info.CalibrationMax_13[i] = strParams[3];

        info.CalibrationMin_m5[i] = strParams[4];
        info.CalibrationMax_m5[i] = strParams[5];
      }

      return info;
    }

    /// <summary>
    /// The first n tokens must each parse as an int, and extra tokens are ignored. For example, "1
    /// 2 3" with n = 2 gives [1, 2], while "1  2" fails because the double space leaves an empty
    /// second token.
    /// </summary>
    protected bool ParseInfoToInt(string str, int n, out List<int> v)
    {
      v = null;
      List<string> vs;
      if (!ParseInfoToString(str, n, out vs))
      {
        return false;
      }
      v = new List<int>(n);
      for (var i = 0; i < n; i++)
      {
        var vsParam = vs[i];
        if (string.IsNullOrEmpty(vsParam))
        {
          return false;
        }
        int intParam;
        if (int.TryParse(vsParam, out intParam))
        {
          v.Add(intParam);
        }
        else
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Splits on single spaces and checks only that there are at least n tokens. Tokens are neither
    /// trimmed nor checked for emptiness, and the list returned may be longer than n; null or empty
    /// input returns false with v null.
    /// </summary>
    protected bool ParseInfoToString(string str, int n, out List<string> v)
    {
      v = null;
      if (string.IsNullOrEmpty(str))
      {
        return false;
      }
      var vs = str.Split(' ').ToList();
      if (vs.Count < n)
      {
        return false;
      }
      v = vs;
      return true;
    }

    /// <summary>
    /// The match is exact and case-sensitive: "yes", null or any other text gives null.
    /// </summary>
    protected bool? ConvertToBool(string str)
    {
      switch (str)
      {
        case "YES":
          return true;
        case "NO":
          return false;
        default:
          return null;
      }
    }

    /// <summary>
    /// Sends a bare command with no value; a failure is not returned, but an exception still raises
    /// ConnectionLostEvent.
    /// </summary>
    public void SendHeartbeat()
    {
      PerformSetCommand(CommandCommands.HEARTBEAT);
    }

  }
}
