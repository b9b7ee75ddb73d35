using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at net.tcp://servidor:puerto/,
    /// where servidor is the server's host name and puerto its TCP port. net.tcp carries the
    /// session that the contract requires, so each new wrapper is a new channel and a new session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string servidor, string puerto)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/"));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The proxy also implements IClientChannel, which KNmPovar.Dispose relies on.
        /// </summary>
        public T Channel { get; private set; }
    }
}
