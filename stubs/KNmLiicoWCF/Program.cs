// Stand-in for the application server, which cannot be had here: it hosts the IKNmLiicoWCF contract
// so that KNmLiico's calls run end to end. Usage: KNmLiicoWCF.exe [port] (8085 when none is given).
using System;
using System.ServiceModel;
using System.Threading;
using KNmLiicoBD.ServiceReference;

namespace KNmLiicoWCF
{
    public static class Program
    {
        /// <summary>Opens the stand-in at net.tcp://localhost:port/KNmLiicoWCF and returns its host.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IKNmLiicoWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmLiicoWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            Open(port);
            Console.WriteLine("KNmLiicoWCF stand-in listening on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
