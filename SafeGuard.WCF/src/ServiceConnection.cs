using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace SafeGuard.WCF.Utilities
{
    /// <summary>
    /// The one place where the binding and the address of a service are made, for the host and
    /// for its clients: plain HTTP (BasicHttpBinding, no security) at http://host:port/service_name.
    /// </summary>
    public static class ServiceConnection
    {
        /// <summary>
        /// Largest message, in bytes: room for 1 MB file chunks (base64 in the message) and bookmarks.
        /// </summary>
        public const int MAX_MESSAGE_SIZE = 16 * 1024 * 1024;

        /// <summary>
        /// The binding of every service and client.
        /// </summary>
        public static Binding CreateBinding()
        {
            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
            binding.MaxReceivedMessageSize = MAX_MESSAGE_SIZE;
            binding.MaxBufferSize = MAX_MESSAGE_SIZE;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            binding.SendTimeout = TimeSpan.FromMinutes(5);
            binding.ReceiveTimeout = TimeSpan.FromMinutes(5);
            return binding;
        }

        /// <summary>
        /// The service's address, http://host:port/service_name.
        /// </summary>
        public static Uri CreateAddress(string host, int port, string service_name)
        {
            return new Uri("http://" + host + ":" + port.ToString() + "/" + service_name);
        }

        /// <summary>
        /// A host (not opened yet) for the singleton service object, answering the contract on
        /// every network interface at the port.
        /// </summary>
        public static ServiceHost CreateHost(object singleton, Type contract, int port, string service_name)
        {
            ServiceHost host = new ServiceHost(singleton);
            host.AddServiceEndpoint(contract, CreateBinding(), CreateAddress("0.0.0.0", port, service_name));
            return host;
        }

        /// <summary>
        /// A channel factory for clients of the contract T at host:port.
        /// </summary>
        public static ChannelFactory<T> CreateFactory<T>(string host, int port, string service_name)
        {
            return new ChannelFactory<T>(CreateBinding(), new EndpointAddress(CreateAddress(host, port, service_name)));
        }
    }
}
