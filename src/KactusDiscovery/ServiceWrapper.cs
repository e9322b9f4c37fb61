using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates a channel of the contract T to the service servicio on the server servidor (host:port),
    /// over net.tcp without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string servidor, string servicio)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
