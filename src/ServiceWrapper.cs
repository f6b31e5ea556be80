using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF session channel of contract T to the application server at valueA (host name
    /// or address) and valueB (port): net.tcp://valueA:valueB/{T's name without its leading I}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name.Substring(1)));
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
