/*
 * Checks and starts a Windows service by name through ServiceController, logging problems with
 * log4net. IsServiceRunning turns any exception into a warning and a false result, while
 * StartService logs and rethrows. ServiceStartTimeout, in milliseconds, bounds how long a start
 * waits.
 */
using System;
using log4net;
using System.ServiceProcess;


namespace DataManagement
{
    public class WindowsServiceHelper
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(WindowsServiceHelper));
        public string ServiceName { get; set; }
        /// <summary>
        /// Default 5000 ms gives a five-second wait; it is read anew on each StartService call.
        /// </summary>
        public int ServiceStartTimeout { get; set; } = 5000;

        public WindowsServiceHelper(string serviceName)
        {
            ServiceName = serviceName;
        }

        public bool IsServiceRunning()
        {
            using (ServiceController sc = new ServiceController(ServiceName))
            {
                try
                {
                    // Any status other than Running, such as StartPending, counts as not running.
                    return sc.Status == ServiceControllerStatus.Running;
                }
                catch (Exception ex)
                {
                    Log.Warn($"Check IsServiceRunning on '{ServiceName}' caused an exception. " + 
                        $"Probably the service does not exist. Exception: {ex.Message}");
                    return false;
                }
            }
        }

        public void StartService()
        {
            // A null or empty name is rejected before any controller is created.
            if (String.IsNullOrEmpty(ServiceName)) throw new ArgumentNullException(nameof(ServiceName));
            using (ServiceController sc = new ServiceController(ServiceName))
            {
                try
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(ServiceStartTimeout);
                    sc.Start();
                    // If the service isn't Running within the timeout, WaitForStatus throws; the
                    // catch below logs it and rethrows it.
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                catch (Exception e)
                {
                    Log.Error($"Exception on start service '{ServiceName}':" + e.Message);
                    throw;
                }
            }
        }
    }
}
