using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server: valueA is its host and valueB its port. The
    /// endpoint's path is the contract type's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://{valueA}:{valueB}/{typeof(T).Name}"));
            Channel = factory.CreateChannel();
        }
    }
}
