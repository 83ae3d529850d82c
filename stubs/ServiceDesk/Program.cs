// Console start of the service desk stand-in (ServiceDesk.cs): ServiceDesk.exe [url],
// by default http://127.0.0.1:8090/rest/api/2/, the URL of FeedbackReporter's jsd.json.
using System;

namespace ServiceDesk
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new ServiceDeskServer(args.Length > 0 ? args[0] : ServiceDeskServer.DefaultUrl))
            {
                server.Start();
                Console.WriteLine($"Service desk stand-in on {server.Url}, keeping issues and attachments in memory. Enter ends it.");
                Console.ReadLine();
            }
        }
    }
}
