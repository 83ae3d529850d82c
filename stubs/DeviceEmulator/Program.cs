// Stand-in for the probe pair (master and slave device) that MiraNeoDesktop drives: a console
// program that plays both probes on loopback addresses until Enter is pressed. The addresses,
// serial numbers and MAC addresses come from DeviceEmulator.exe.config (or from the command line:
// DeviceEmulator.exe [masterAddress slaveAddress]); only loopback addresses are accepted.
using System;
using System.Configuration;
using System.Net;

namespace DeviceEmulator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string masterAddress = args.Length > 0 ? args[0] : Setting("MasterAddress", "127.0.0.2");
            string slaveAddress = args.Length > 1 ? args[1] : Setting("SlaveAddress", "127.0.0.3");

            IPAddress master, slave;
            if (!IPAddress.TryParse(masterAddress, out master) || !IPAddress.IsLoopback(master) ||
                !IPAddress.TryParse(slaveAddress, out slave) || !IPAddress.IsLoopback(slave))
            {
                Console.Error.WriteLine("Both addresses must be loopback addresses (127.x.x.x).");
                return 1;
            }

            using (var pair = new ProbePair(master, Setting("MasterSerial", "00000001"), Setting("MasterMac", "02:00:00:00:00:02"),
                                            slave, Setting("SlaveSerial", "00000002"), Setting("SlaveMac", "02:00:00:00:00:03")))
            {
                pair.Start();
                pair.Master.CommandReceived += c => Console.WriteLine("master < " + c);
                pair.Slave.CommandReceived += c => Console.WriteLine("slave  < " + c);
                Console.WriteLine("Master probe on {0} (SN {1}), slave probe on {2} (SN {3}). Enter stops.",
                    master, pair.Master.SerialNumber, slave, pair.Slave.SerialNumber);
                Console.ReadLine();
            }
            return 0;
        }

        private static string Setting(string key, string fallback)
        {
            return ConfigurationManager.AppSettings[key] ?? fallback;
        }
    }

    /// <summary>
    /// The master and the slave probe, started and stopped together; the tests start it in-process.
    /// </summary>
    public class ProbePair : IDisposable
    {
        public ProbeEmulator Master { get; }
        public ProbeEmulator Slave { get; }

        public ProbePair(IPAddress master, string masterSerial, string masterMac, IPAddress slave, string slaveSerial, string slaveMac)
        {
            Master = new ProbeEmulator(master, masterSerial, masterMac);
            Slave = new ProbeEmulator(slave, slaveSerial, slaveMac);
        }

        public void Start()
        {
            Master.Start();
            Slave.Start();
        }

        public void Dispose()
        {
            Master.Dispose();
            Slave.Dispose();
        }
    }
}
