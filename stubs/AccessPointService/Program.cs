// Console start of the access point stand-in (AccessPointService.cs):
// AccessPointService.exe [host [port]], by default 127.0.0.1:5001, the AccessPointRPCServerIp
// setting and RPC_PORT of AccessPointRPCClient. The station addresses come from the Stations setting
// of AccessPointService.exe.config.
using System;
using System.Configuration;

namespace AccessPointService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["AccessPointRPCServerIp"] ?? "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 5001;
            string[] stations = (ConfigurationManager.AppSettings["Stations"] ?? "127.0.0.2,127.0.0.3").Split(',');

            using (var server = new AccessPointServer(host, port, stations))
            {
                server.Start();
                Console.WriteLine($"Access point stand-in on {host}:{port}, stations {string.Join(", ", stations)}. Enter ends it.");
                Console.ReadLine();
            }
        }
    }
}
