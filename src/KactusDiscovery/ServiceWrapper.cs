using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre un canal de sesión del contrato T hacia el servidor de aplicaciones en
    /// net.tcp://{servidor}:{puerto}/{nombre del contrato}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Host y puerto del servidor de aplicaciones.
        /// </summary>
        public ServiceWrapper(string servidor, string puerto)
        {
            var direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }

        /// <summary>
        /// Canal abierto hacia el servidor.
        /// </summary>
        public T Channel { get; private set; }
    }
}
