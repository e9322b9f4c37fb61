using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates a channel of the contract T to the service valueB on the server valueA (host:port),
    /// over net.tcp without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
