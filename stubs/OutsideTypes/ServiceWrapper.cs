// Stand-in for ServiceWrapper<T> of the maker's shared library, which can't be had here. It
// creates a WCF channel of contract T to net.tcp://{serverAddress}/{serviceName}, the server's
// host:port and the service's name.
namespace KactusDiscovery
{
    using System.ServiceModel;

    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string serverAddress, string serviceName)
        {
            // The contract requires a session, which net.tcp gives.
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + serverAddress + "/" + serviceName));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
