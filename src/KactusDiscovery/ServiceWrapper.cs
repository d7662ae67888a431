using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at net.tcp://address:port/.
    /// The contracts require a session, which NetTcpBinding provides.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string address, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + address + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
