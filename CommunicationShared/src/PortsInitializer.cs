/*
 * Opens the command, data, button and battery connections to one device address in parallel. The
 * four opens either all succeed and are exposed through the properties, or the method reports
 * failure and closes whichever ones did open. Each connect helper creates its client and calls
 * InitPortClient, which logs a failure and rethrows it so that the task faults. FinishConnection
 * is the teardown that matches a successful StartConnection.
 */
using PortClientShared;
using System;
using System.Net;
using System.Diagnostics;
using System.Threading.Tasks;
using CommunicationShared.Constants;

namespace CommunicationShared
{
    public class PortsInitializer
    {
        #region public properties

        public PortCommander PortCommand
        {
            get;
            private set;
        }

        public PortClient PortData
        {
            get;
            private set;
        }

        public PortClient PortButton
        {
            get;
            private set;
        }

        public PortCommander PortBattery
        {
            get;
            private set;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Returns true only when all four clients connected. The properties are cleared first, so
        /// after a failed attempt all four are null. Clients from an earlier connection are not
        /// closed here, which FinishConnection does.
        /// </summary>
        public virtual bool StartConnection(string deviceAddress)
        {
            PortBattery = null;
            PortButton = null;
            PortCommand = null;
            PortData = null;
            // The four connects run at once on the thread pool, so the total wait is roughly that
            // of the slowest port.
            var task1 = Task.Run(() => ConnectCommandPort(deviceAddress, Ports.COMMAND_PORT));
            var task2 = Task.Run(() => ConnectDataPort(deviceAddress, Ports.DATA_PORT));
            var task3 = Task.Run(() => ConnectButtonPort(deviceAddress, Ports.BUTTON_PORT));
            var taskBatteryPort = Task.Run(() => ConnectBatteryPort(deviceAddress, Ports.BATTERY_PORT));
            var result = Task.WhenAll(task1, task2, task3, taskBatteryPort);
            try
            {
                // Blocks until every task has finished, including the ones that fail. The
                // AggregateException is swallowed because the outcome is read from result.Status
                // below.
                result.Wait();
            }
            catch (AggregateException)
            {
            }
            // Any port that did connect before another failed is not assigned to a property here,
            // so it is closed and disposed in the else branch instead.
            if (result.Status != TaskStatus.Faulted)
            {
                PortBattery = taskBatteryPort.Result;
                PortButton = task3.Result;
                PortCommand = task1.Result;
                PortData = task2.Result;
                Trace.TraceInformation("Successfully connected to " + deviceAddress);
                return true;
            }
            else
            {
                CloseIfConnected(task1);
                CloseIfConnected(task2);
                CloseIfConnected(task3);
                CloseIfConnected(taskBatteryPort);
                return false;
            }
        }

        /// <summary>
        /// IPAddress.Parse accepts only a literal IP address, so a host name fails here with a
        /// FormatException. It is logged and rethrown, and that fails the whole attempt.
        /// </summary>
        private void InitPortClient(PortClient portClient, string deviceAddress, ushort port)
        {
            try
            {
                portClient.Init(IPAddress.Parse(deviceAddress), port);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(String.Format("Connection to {0}:{1} failed, exception: {2}", deviceAddress, port,
                    e.Message));
                throw;
            }
        }

        /// <summary>
        /// Only a task that completed holds a client to release. A faulted task has no Result to
        /// touch.
        /// </summary>
        private static void CloseIfConnected<T>(Task<T> task) where T : PortClient
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
            {
                task.Result.Close();
                task.Result.Dispose();
            }
        }

        private PortCommander ConnectBatteryPort(string deviceAddress, ushort port)
        {
            var task3 = new PortCommander();
            InitPortClient(task3, deviceAddress, port);
            return task3;
        }

        private PortClient ConnectButtonPort(string deviceAddress, ushort port)
        {
            var task3 = new PortClient();
            InitPortClient(task3, deviceAddress, port);
            return task3;
        }

        private PortClient ConnectDataPort(string deviceAddress, ushort port)
        {
            // Only the data client gets the larger 8192 buffer. The other clients keep the
            // default.
            var task2 = new PortClient()
            {
                BufferSize = 8192
            };
            InitPortClient(task2, deviceAddress, port);
            return task2;
        }

        private PortCommander ConnectCommandPort(string deviceAddress, ushort port)
        {
            var task1 = new PortCommander();
            InitPortClient(task1, deviceAddress, port);
            return task1;
        }

        /// <summary>
        /// Closes, disposes and clears each client that is present, so calling it twice, or after a
        /// failed start, does nothing more.
        /// </summary>
        public void FinishConnection()
        {
            if (PortCommand != null)
            {
                PortCommand.Close();
                PortCommand.Dispose();
                PortCommand = null;
            }
            if (PortData != null)
            {
                PortData.Close();
                PortData.Dispose();
                PortData = null;
            }
            if (PortButton != null)
            {
                PortButton.Close();
                PortButton.Dispose();
                PortButton = null;
            }
            if (PortBattery != null)
            {
                PortBattery.Close();
                PortBattery.Dispose();
                PortBattery = null;
            }
        }
        #endregion
    }
}
