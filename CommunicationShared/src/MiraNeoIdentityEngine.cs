/*
 * Talks to a device on its identity port. Each public call opens a PortCommander connection, runs
 * named read or write commands, and closes the connection in a finally block. GetDeviceSignature
 * reads the serial number, MAC address and version and treats an empty serial or MAC as failure.
 * Show sends the blink command. Exceptions in Connect and in the Perform helpers are caught and
 * come back as false or an empty string.
 */
using PortClientShared;
using System;
using System.Diagnostics;
using System.Net;

namespace CommunicationShared
{
    public class MiraNeoIdentityEngine
    {
        /// <summary>
        /// Set only between Connect and Disconnect and null otherwise. The Perform methods check
        /// for null before using it.
        /// </summary>
        protected PortCommander _portCommand = null;

        /**
         * Connects to the device through the network and retrieves its serial number, mac address and version.
         * 
         * @param[in]   ipAddress   : IP address of the SlaveGate
         * @return      true if all worked fine, false otherwise
         */
        public bool GetDeviceSignature(string ipAddress, out string serialNumber, out string macAddress, out string version)
        {
            // The out values start empty, so every early return leaves them defined.
            serialNumber = "";
            macAddress = "";
            version = "";
            try
            {
                if(!Connect(ipAddress))
                {
                    return false;
                }

                serialNumber = GetSerialNumber();
                macAddress = GetMacAddress();
                version = GetVersion();
            }
            finally
            {
                // Runs on every exit, including the return after a failed Connect; _portCommand is
                // then null and Disconnect does nothing.
                Disconnect();
            }

            // PerformGetCommand reports a failed read, including a caught exception, as an empty
            // string. An empty version alone still counts as success.
            if(String.IsNullOrEmpty(serialNumber) || String.IsNullOrEmpty(macAddress))
            {
                Trace.TraceInformation("MiraNeoIdentityEngine: device description is invalid: sn '" + serialNumber + "', mac '" + macAddress + "', version '" + version + "'");
                serialNumber = "";
                macAddress = "";
                version = "";
                return false;
            }

            return true;
        }


        /**
         * Connects to the server through the identity port by using the ipAddress given. A "Blink" command is sent to the server to display the identity: its IP and makes the device blink.
         *
         * @param[in]   ipAddress   : IP address of the SlaveGate
         * @return      true if all works, false otherwise
         */
        public bool Show(string ipAddress)
        {
            try
            {
                if(!Connect(ipAddress))
                {
                    return false;
                }

                if(!SetIdentity())
                {
                    return false;
                }
            }
            finally
            {
                Disconnect();
            }

            return true;
        }


        protected bool SetIdentity()
        {
            return PerformSetCommand(Constants.IdentityCommands.SET_BLINK);
        }



        protected string GetSerialNumber()
        {
            // 15000 is passed as the response timeout, the same value as PerformGetCommand's
            // default.
            return PerformGetCommand(Constants.IdentityCommands.GET_SERIAL, 15000);
        }


        protected string GetMacAddress()
        {
            return  PerformGetCommand(Constants.IdentityCommands.GET_MAC, 15000);
        }


        protected string GetVersion()
        {
            return  PerformGetCommand(Constants.IdentityCommands.GET_VERSION, 15000);
        }


        protected bool Connect(string ipAddress)
        {
            bool res = false;
            try
            {
                // IPAddress.Parse throws on a null or malformed string. The catch turns that, and
                // any failure in Init, into false with _portCommand left null.
                _portCommand = new PortCommander();
                _portCommand.Init(IPAddress.Parse(ipAddress), Constants.Ports.IDENTITY_PORT);
                res = true;
            }
            catch (Exception ex)
            {
                _portCommand = null;
                res = false;
                Trace.TraceInformation(String.Format("MiraNeoIdentityEngine: unable to connect to {0}:{1}. Exception: {2}", ipAddress, Constants.Ports.IDENTITY_PORT, ex.Message));
            }

            return res;
        }


        protected void Disconnect()
        {
            if (_portCommand != null)
            {
                _portCommand.Close();
                // Close, then Dispose, then null, so a second Disconnect does nothing.
                _portCommand.Dispose();
                _portCommand = null;
            }
        }


        protected bool PerformSetCommand(string mnemonic)
        {
            try
            {
                if(_portCommand == null)
                {
                    Trace.TraceWarning("PerformSetCommand: _portCommand == null");
                    return false;
                }

                // Write command with no value, given 5000 as its timeout argument.
                Command cmd = Command.WriteCommand(mnemonic, null);
                _portCommand.PerformCommand(cmd, true, 5000);

                // Only an executed command counts. A command that is not executed, or any
                // exception, gives false.
                if(cmd.IsExecuted == true)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }


        protected string PerformGetCommand(string mnemonic, int responseTimeOut = 15000)
        {
            try
            {
                if(_portCommand == null)
                {
                    Trace.TraceWarning("PerformSetCommand: _portCommand == null");
                    return String.Empty;
                }

                Command cmd = Command.ReadCommand(mnemonic);
                _portCommand.PerformCommand(cmd, true, responseTimeOut);

                // The device's value is returned only when the command is executed; otherwise the
                // caller gets String.Empty.
                if(cmd.IsExecuted == true)
                {
                    return cmd.Value;
                }
            }
            catch (Exception)
            {
            }

            return String.Empty;
        }
    }
}
