// Stand-in for ServiceWrapper<T> of the maker's shared library, which can't be had here. It
// creates a WCF channel of contract T to net.tcp://{valueA}/{valueB}, valueA being the server's
// host:port and valueB the service's name.
namespace KactusDiscovery
{
    using System.ServiceModel;

    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            // The contract requires a session, which net.tcp gives.
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
