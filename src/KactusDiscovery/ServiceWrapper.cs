using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre un canal de sesión del contrato T hacia el servidor de aplicaciones en
    /// net.tcp://{valueA}:{valueB}/{nombre del contrato}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// valueA es el host del servidor de aplicaciones y valueB su puerto.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            var direccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }

        /// <summary>
        /// Canal abierto hacia el servidor.
        /// </summary>
        public T Channel { get; private set; }
    }
}
