using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel to the service serviceName on the application server at baseAddress.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string baseAddress, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(baseAddress.TrimEnd('/') + "/" + serviceName));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            factory.Open();
            Channel = factory.CreateChannel();
        }
    }
}
