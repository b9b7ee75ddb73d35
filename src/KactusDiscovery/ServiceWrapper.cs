using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at net.tcp://valueA:valueB/, where
    /// valueA is the server's host name and valueB its TCP port. net.tcp carries the session that
    /// the contract requires, so each new wrapper is a new channel and a new session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The proxy also implements IClientChannel, which KNmPovar.Dispose relies on.
        /// </summary>
        public T Channel { get; private set; }
    }
}
