// Stand-in for the application server behind IKNmRpranWCF, which is not rebuilt here: every answer
// is computed from the call's arguments, the session's state and a small in-memory provider store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmRpranBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Servicio de una sesión: recuerda el usuario del login y la empresa asignada.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKNmRpranWCF
    {
        /// <summary>
        /// Proveedores compartidos por todas las sesiones, con las filas que les llegaron.
        /// </summary>
        static readonly Dictionary<string, List<string>> proveedores = new Dictionary<string, List<string>>
        {
            { "dspEmpleados", new List<string>() },
            { "dspProgramas", new List<string>() }
        };

        /// <summary>
        /// Una línea por cada llamada sin respuesta (void), para quien la quiera leer.
        /// </summary>
        public static readonly List<string> Bitacora = new List<string>();

        string usuario;
        string empresa;

        /// <summary>
        /// Abre el servicio en net.tcp://{host}:{puerto}/IKNmRpranWCF.
        /// </summary>
        public static ServiceHost Abrir(string host, string puerto)
        {
            var servidor = new ServiceHost(typeof(ServidorAplicacion));
            servidor.AddServiceEndpoint(typeof(IKNmRpranWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + host + ":" + puerto + "/IKNmRpranWCF");
            servidor.Open();
            return servidor;
        }

        static void Main(string[] args)
        {
            using (Abrir(args[0], args[1]))
            {
                Console.WriteLine("Escuchando en net.tcp://" + args[0] + ":" + args[1] + "/IKNmRpranWCF");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        void ValidarSesion()
        {
            if (usuario == null)
                throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
        }

        List<string> Proveedor(string ProviderName)
        {
            ValidarSesion();
            List<string> filas;
            if (ProviderName == null || !proveedores.TryGetValue(ProviderName, out filas))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return filas;
        }

        void Anotar(string linea)
        {
            lock (Bitacora)
                Bitacora.Add(linea);
            Console.WriteLine(linea);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var filas = Proveedor(ProviderName);
            var fila = Convert.ToString(Delta);
            if (fila == "")
            {
                ErrorCount = 1;
                return "Delta vacío para " + ProviderName;
            }
            lock (filas)
                filas.Add(fila);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var filas = Proveedor(ProviderName);
            var filtro = Params != null && Params.Length > 0 ? Convert.ToString(Params[0]) : "";
            string[] encontradas;
            lock (filas)
                encontradas = filas.Where(f => f.Contains(filtro)).ToArray();
            RecsOut = encontradas.Length;
            return string.Join(";", encontradas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Proveedor(ProviderName);
            return ProviderName + ":" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return string.Join(";", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            var filas = Proveedor(ProviderName);
            lock (filas)
                return filas.Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Proveedor(ProviderName);
            return Row + ":" + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Proveedor(ProviderName);
            Anotar("AS_Execute " + ProviderName + " " + CommandText + " " + Params);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var nombre = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (nombre == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario no válido: el usuario está vacío";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { usuario, pDataIN.Length };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Anotar("ActualizarSalidas " + usuario + " " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)("/" + pStTipUsua + "/" + pStCodUsua + "/" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0]);
            Anotar("AsignaEmpresa " + usuario + " " + empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = new object[] { usuario, empresa ?? "", string.Join(" ", pDataIN) };
            pStError = "";
            return pDataIN.Length;
        }
    }
}
