// Console start of the licence server stand-in (LicenceServer.cs): LicenceServer.exe [url],
// by default http://127.0.0.1:8085/, the LicenseServerBaseURL app setting of the programs.
using System;

namespace LicenceServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new LicenceServer(args.Length > 0 ? args[0] : LicenceServer.DefaultUrl))
            {
                server.Start();
                Console.WriteLine($"Licence server stand-in on {server.Url}, refusing every request. Enter ends it.");
                Console.ReadLine();
            }
        }
    }
}
