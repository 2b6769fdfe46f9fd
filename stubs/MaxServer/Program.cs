// Starts the stand-in server (ServiceStub.cs): MaxServer.exe PORT [DATA.xml]
using System;
using System.IO;
using System.Threading;

namespace MaxServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xml");
            var stub = new ServiceStub(data, port);
            stub.Start();
            Console.WriteLine("MaxServer stand-in on {0}", stub.BaseUrl);
            Console.WriteLine("  AccountServiceUri {0}\n  AccessServiceUri  {1}\n  CheckAccessUri    {2}\n  UpdateServiceUri  {3}", stub.AccountUrl, stub.AccessUrl, stub.ProbeUrl, stub.PublishUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
