using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF session channel of contract T to the application server (host name or address)
    /// at port: net.tcp://server:port/{T's name without its leading I}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", server, port, typeof(T).Name.Substring(1)));
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
