using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel to the service named valueB on the application server at base address valueA.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(valueA.TrimEnd('/') + "/" + valueB));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            factory.Open();
            Channel = factory.CreateChannel();
        }
    }
}
