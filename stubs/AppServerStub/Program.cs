// Starts the stand-in application server: AppServerStub.exe PORT, stopped with Enter.
using System;
using System.ServiceModel;

namespace AppServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = AppServerService.Open(args[0]);
            Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/ - press Enter to stop");
            Console.ReadLine();
            host.Close();
        }
    }
}
