// Stand-in for one probe of the pair (the master or the slave device). It listens on the ports of
// CommunicationShared.Constants.Ports at one (loopback) address, answers the text commands that
// PortCommander/PortClient send ("SET name value" / "GET name", zero-terminated; replies "OK",
// "OK value" or "ERROR"), reports battery and identity, and on a button press sends the data
// blocks of the measuring state it was set to, with the sizes the data receivers of
// CommunicationShared expect, computed by EchoSynthesizer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using CommunicationShared;
using CommunicationShared.Constants;

namespace DeviceEmulator
{
    public class ProbeEmulator : IDisposable
    {
        private const uint BLOCK_MARKER = 0xFAFAFAFAu;

        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly object _lock = new object();
        private readonly DateTime _started = DateTime.Now;
        private NetworkStream _dataStream;
        private NetworkStream _buttonStream;
        private volatile bool _running = true;

        /// <summary>Every command received on the command, battery and identity ports, as sent.</summary>
        public List<string> ReceivedCommands { get; } = new List<string>();

        /// <summary>Raised after a command was answered.</summary>
        public event Action<string> CommandReceived;

        /// <summary>Raised after the last data block of a measurement was written.</summary>
        public event Action<int> MeasurementSent;

        public IPAddress Address { get; }
        public string SerialNumber { get; }
        public string MacAddress { get; }
        public EchoSynthesizer Echo { get; } = new EchoSynthesizer();

        /// <summary>1: 8x4 master, 2: 16x4 master, 4: 16x4 slave (SET MAIN STATE).</summary>
        public int MainState { get; private set; } = 1;
        public int MeasuringState { get; private set; }
        public int VectorLength { get; private set; } = 4096;
        public int Gain { get; private set; }

        public ProbeEmulator(IPAddress address, string serialNumber, string macAddress)
        {
            Address = address;
            SerialNumber = serialNumber;
            MacAddress = macAddress;
        }

        public void Start()
        {
            Listen(Ports.COMMAND_PORT, client => ServeCommands(client, AnswerCommand));
            Listen(Ports.BATTERY_PORT, client => ServeCommands(client, AnswerBattery));
            Listen(Ports.IDENTITY_PORT, client => ServeCommands(client, AnswerIdentity));
            Listen(Ports.DATA_PORT, client => { lock (_lock) _dataStream = client.GetStream(); });
            Listen(Ports.BUTTON_PORT, client => { lock (_lock) _buttonStream = client.GetStream(); });
        }

        /// <summary>A short press of the device's button (or of its test button), sent on the button port.</summary>
        public void PressButton(bool test = false)
        {
            NetworkStream stream = null;
            // The program may still be connecting its button port.
            for (int i = 0; i < 200 && stream == null; i++)
            {
                lock (_lock) stream = _buttonStream;
                if (stream == null) Thread.Sleep(10);
            }
            var bytes = Encoding.ASCII.GetBytes(test ? MainButtonCommands.SET_BUTTON_TEST_PRESS : MainButtonCommands.SET_BUTTON_SHORT_PRESS);
            stream?.Write(bytes, 0, bytes.Length);
        }

        private void Listen(ushort port, Action<TcpClient> onClient)
        {
            var listener = new TcpListener(Address, port);
            listener.Start();
            _listeners.Add(listener);
            new Thread(() =>
            {
                while (_running)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    client.NoDelay = true;
                    lock (_lock) _clients.Add(client);
                    onClient(client);
                }
            }) { IsBackground = true, Name = "Accept " + Address + ":" + port }.Start();
        }

        /// <summary>
        /// Reads zero-terminated requests and writes each answer in one piece, as PortCommander
        /// takes the first chunk it receives as the reply.
        /// </summary>
        private void ServeCommands(TcpClient client, Func<Command, string> answer)
        {
            new Thread(() =>
            {
                var stream = client.GetStream();
                var pending = new List<byte>();
                var buffer = new byte[4096];
                try
                {
                    while (_running)
                    {
                        int n = stream.Read(buffer, 0, buffer.Length);
                        if (n <= 0) return;
                        pending.AddRange(buffer.Take(n));
                        int end;
                        while ((end = pending.IndexOf(0)) >= 0)
                        {
                            string request = Encoding.ASCII.GetString(pending.Take(end).ToArray());
                            pending.RemoveRange(0, end + 1);
                            var command = Command.Parse(request);
                            string reply = command == null ? "ERROR" : answer(command);
                            lock (ReceivedCommands) ReceivedCommands.Add(request);
                            var bytes = Encoding.ASCII.GetBytes(reply);
                            stream.Write(bytes, 0, bytes.Length);
                            CommandReceived?.Invoke(request);
                            if (command != null && command.IsSet && command.Name == MainButtonCommands.BUTTON)
                                StartMeasurement();
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true, Name = "Commands " + Address }.Start();
        }

        private string AnswerCommand(Command c)
        {
            if (c.IsSet)
            {
                int value;
                int.TryParse(c.Value, out value);
                if (c.Name == CommandCommands.SET_MAIN_STATE) MainState = value;
                else if (c.Name == CommandCommands.SET_MEASURING_STATE) MeasuringState = value;
                else if (c.Name == CommandCommands.SET_VECTOR_LENGTH)
                {
                    if (value <= 0 || value > DataHelper.MAX_VECTOR_LENGTH) return "ERROR";
                    VectorLength = value;
                }
                else if (c.Name == CommandCommands.SET_GAIN) Gain = value;
                return "OK";
            }

            string name = c.Name;
            if (name == CommandCommands.GET_AV_ERROR || name == CommandCommands.GET_HV_ERROR || name == CommandCommands.GET_CALIBR_ERROR)
                return "OK NO";
            if (name == CommandCommands.GET_AV_TIMES || name == CommandCommands.GET_HV_TIMES)
                return "OK 12 14";
            if (name == CommandCommands.GET_INA_STATE)
                return "OK YES YES YES";
            if (name == CommandCommands.GET_INA_VALUES)
                return "OK 5020 180 5010 175";
            // The temperatures are not read from sensors: they rise by one per minute of the
            // emulator's uptime, so after 2.5 minutes the FPGA answers "OK 352" and the board
            // answers "OK 302".
            if (name == CommandCommands.GET_FPGA_TEMPERATURE)
                return "OK " + (int)(350 + Uptime_min);
            if (name == CommandCommands.GET_BOARD_TEMPERATURE)
                return "OK " + (int)(300 + Uptime_min);
            if (name == CommandCommands.GET_CALIBR_COUNT)
                return "OK 32";
            if (name == CommandCommands.GET_CALIBR_VALUES)
                return "OK 1900 2100 1900 2100 1900 2100";
            return "ERROR";
        }

        private double Uptime_min => (DateTime.Now - _started).TotalMinutes;

        /// <summary>
        /// Two packs (left and right) that discharge by one percent a minute from 95 %.
        /// </summary>
        private string AnswerBattery(Command c)
        {
            if (c.IsSet) return "ERROR";
            const int design = 3400;
            // The level is derived from uptime, not measured: after 30 minutes it is 95 - 30 = 65
            // on both packs, and the remaining capacity is 3400 * 65 / 100 = 2210. The level stops
            // at 5 from minute 90 on.
            int level = Math.Max(5, 95 - (int)Uptime_min);
            int current = -450;
            string name = c.Name;
            if (name == BatteryCommands.GET_STATUS) return "OK " + 0x1100 + " 0 0";
            if (name == BatteryCommands.GET_SAFETY) return "OK 0 0";
            if (name == BatteryCommands.GET_LEVEL) return "OK " + level + " " + level;
            if (name == BatteryCommands.GET_AVERAGE_CURRENT) return "OK " + current + " " + current;
            if (name == BatteryCommands.GET_REMAINING_CAPACITY) return "OK " + design * level / 100 + " " + design * level / 100;
            if (name == BatteryCommands.GET_REMAINING_CHARGING_TIME) return "OK 0 0";
            if (name == BatteryCommands.GET_CHARGE_CAPACITY) return "OK " + (design - 100) + " " + (design - 100);
            if (name == BatteryCommands.GET_DESIGN_CAPACITY) return "OK " + design + " " + design;
            if (name == BatteryCommands.GET_TEMPERATURE) return "OK 2982 2985";
            return "ERROR";
        }

        /// <summary>
        /// The device's long version string in the device's form, "Prod|batch|App V. ( ... )|Mod V.
        /// ( 3. 1. 7.78 )|": the program reads the firmware version from its fourth '|' field.
        /// </summary>
        public static readonly string LongVersion = "Prod|emulator|App V. ( 1. 0. 0.1 )|Mod V. ( " + SupportedDeviceVersion.Version.Replace(".", ". ") + ".1 )|";

        private string AnswerIdentity(Command c)
        {
            if (c.IsSet) return c.Name == IdentityCommands.SET_BLINK ? "OK" : "ERROR";
            if (c.Name == IdentityCommands.GET_SERIAL) return "OK " + SerialNumber;
            if (c.Name == IdentityCommands.GET_MAC) return "OK " + MacAddress;
            if (c.Name == IdentityCommands.GET_VERSION) return "OK " + LongVersion;
            return "ERROR";
        }

        private void StartMeasurement()
        {
            int state = MeasuringState;
            new Thread(() =>
            {
                try
                {
                    NetworkStream stream = null;
                    for (int i = 0; i < 200 && stream == null; i++)
                    {
                        lock (_lock) stream = _dataStream;
                        if (stream == null) Thread.Sleep(10);
                    }
                    foreach (var block in MeasurementBlocks.For(MainState, state, VectorLength))
                    {
                        if (stream == null || !_running) return;
                        var bytes = Encode(block);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    MeasurementSent?.Invoke(state);
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true, Name = "Data " + Address }.Start();
        }

        /// <summary>
        /// 16-byte header (marker, type, index, vector length, vector count) and the vectors as
        /// little-endian shorts; A-scan and self-check blocks hold 32 raw interleaved channels.
        /// </summary>
        private byte[] Encode(MeasurementBlocks.Block block)
        {
            int length = VectorLength;
            int sampleRate = length == DataHelper.DOUBLE_VECTOR_LENGTH ? 500000 : 1000000;
            var samples = new short[block.Vectors.Count * length];
            if (block.IsRaw)
            {
                for (int i = 0; i < block.Vectors.Count; i++)
                {
                    var v = block.Vectors[i];
                    // The samples are synthesized, not measured: a vector marked as noise gets
                    // values from -8 to 8, seeded with its index in the block, and every other
                    // vector comes from the echo model for its transmitter and receiver pair.
                    short[] vector = v.IsNoise ? Noise(length, i) : Echo.Vector(v.Tx, v.Rx, length, sampleRate);
                    int channel = MeasurementBlocks.RawChannel(i);
                    int offset = channel < 16 ? channel : 16 * length - 16 + channel;
                    for (int j = 0; j < length; j++)
                        samples[offset + j * 16] = vector[j];
                }
            }
            else
            {
                for (int i = 0; i < block.Vectors.Count; i++)
                {
                    var v = block.Vectors[i];
                    short[] vector = v.IsNoise ? Noise(length, i) : Echo.Vector(v.Tx, v.Rx, length, sampleRate);
                    if (v.Gains != null) Array.Copy(v.Gains, vector, v.Gains.Length);
                    Array.Copy(vector, 0, samples, i * length, length);
                }
            }

            var bytes = new byte[16 + samples.Length * 2];
            BitConverter.GetBytes(BLOCK_MARKER).CopyTo(bytes, 0);
            bytes[4] = (byte)block.Type;
            bytes[6] = (byte)block.Index;
            BitConverter.GetBytes((short)length).CopyTo(bytes, 8);
            BitConverter.GetBytes((short)block.Vectors.Count).CopyTo(bytes, 10);
            Buffer.BlockCopy(samples, 0, bytes, 16, samples.Length * 2);
            return bytes;
        }

        /// <summary>Small pseudo-random noise, the same for the same vector each time.</summary>
        private static short[] Noise(int length, int seed)
        {
            var random = new Random(seed);
            var result = new short[length];
            for (int j = 0; j < length; j++) result[j] = (short)random.Next(-8, 9);
            return result;
        }

        public void Dispose()
        {
            _running = false;
            foreach (var listener in _listeners) listener.Stop();
            lock (_lock)
            {
                foreach (var client in _clients) client.Close();
                _clients.Clear();
                _dataStream = null;
                _buttonStream = null;
            }
        }

        /// <summary>
        /// A request as the device reads it: "SET name [value]" or "GET name [argument]", the
        /// name being the longest known command text it starts with.
        /// </summary>
        public class Command
        {
            private static readonly string[] Names = typeof(CommandCommands).GetFields()
                .Concat(typeof(BatteryCommands).GetFields())
                .Concat(typeof(IdentityCommands).GetFields())
                .Where(f => f.FieldType == typeof(string))
                .Select(f => (string)f.GetValue(null))
                .Concat(new[] { MainButtonCommands.BUTTON })
                .OrderByDescending(s => s.Length)
                .ToArray();

            public bool IsSet { get; private set; }
            public string Name { get; private set; }
            public string Value { get; private set; }

            public static Command Parse(string request)
            {
                bool isSet = request.StartsWith("SET ");
                if (!isSet && !request.StartsWith("GET ")) return null;
                string rest = request.Substring(4);
                string name = Names.FirstOrDefault(n => rest == n || rest.StartsWith(n + " "));
                if (name == null) return null;
                return new Command
                {
                    IsSet = isSet,
                    Name = name,
                    Value = rest.Length > name.Length ? rest.Substring(name.Length + 1) : null
                };
            }
        }
    }
}
