/*
 * Integration tests that run KNmRpran against the in-process ServidorAplicacion over net.tcp on
 * loopback. xUnit builds a new class instance for each test, so each test gets its own server on a
 * fresh port and its own client, and Dispose closes both. Almost every test logs in first, because
 * the server faults any session call made before ProgramLogin. Reiniciar reopens the host on the
 * same port, which drops the server session; tests use it to check how the client reconnects, logs
 * in again and retries, or reports a COMException. Provider rows and Bitacora are static on the
 * server and outlive each test, so each test writes its own row text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmRpranBD;
using Xunit;

namespace KNmRpranBD.Tests
{
    /// <summary>
    /// Cada prueba abre el servidor sustituto en un puerto libre y entra con KNmRpran como un cliente COM.
    /// </summary>
    public class KNmRpranTests : IDisposable
    {
        /// <summary>
        /// The port is fixed once per test instance, so Reiniciar can reopen the host where the
        /// client already points.
        /// </summary>
        readonly string puerto = LibrePuerto();
        ServiceHost servidor;
        readonly KNmRpran cliente = new KNmRpran();

        public KNmRpranTests()
        {
            // The host must be listening before Set_Appserver, because Set_Appserver connects at
            // once; see the SocketException expected for a port with no listener.
            servidor = ServidorAplicacion.Abrir("127.0.0.1", puerto);
            cliente.Set_Appserver("127.0.0.1", puerto);
        }

        public void Dispose()
        {
            // Errors from the client's Dispose are ignored so that the host is still closed,
            // including when a test has already disposed the client.
            try { cliente.Dispose(); } catch (Exception) { }
            servidor.Close();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port; stopping the listener releases it for
        /// the host to take.
        /// </summary>
        static string LibrePuerto()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            var numero = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return numero.ToString();
        }

        /// <summary>
        /// Two elements are sent, so the server's login answer is { user, 2 }.
        /// </summary>
        int Entrar(string usuario, out object datos, out string error)
        {
            return cliente.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
        }

        /// <summary>
        /// Logs in as "ana", the user that several tests expect to see in server output.
        /// </summary>
        void Entrar()
        {
            object datos;
            string error;
            Assert.Equal(0, Entrar("ana", out datos, out error));
        }

        /// <summary>
        /// The new host holds no sessions, so the old session's login is lost, while the static
        /// provider rows remain.
        /// </summary>
        void Reiniciar()
        {
            servidor.Close();
            servidor = ServidorAplicacion.Abrir("127.0.0.1", puerto);
        }

        [Fact]
        public void Set_Appserver_AbreElCanalHaciaElHostYElPuerto()
        {
            // El servidor de Mono no acepta otra conexión mientras la anterior no haya enviado nada.
            Entrar();
            var otro = new KNmRpran();
            // No one listens on a fresh free port, so the connect made by Set_Appserver must fail.
            Assert.Throws<SocketException>(() => otro.Set_Appserver("127.0.0.1", LibrePuerto()));
            otro.Set_Appserver("127.0.0.1", puerto);
            object datos;
            string error;
            // A one-element login is enough, because the server only needs a non-empty first
            // element.
            Assert.Equal(0, otro.ProgramLogin(new object[] { "luis" }, out datos, out error));
            otro.Dispose();
        }

        [Fact]
        public void ProgramLogin_DevuelveCeroYLosDatosDelServidor()
        {
            object datos;
            string error;
            Assert.Equal(0, Entrar("ana", out datos, out error));
            // The server returns the user name and the length of pDataIN: "ana" and 2.
            Assert.Equal(new object[] { "ana", 2 }, (object[])datos);
        }

        [Fact]
        public void ProgramLogin_RechazadoDevuelveUnoYElTextoDelServidor()
        {
            object datos;
            string error;
            // An empty user is rejected with code 1 and the text "Usuario no válido: el usuario
            // está vacío".
            Assert.Equal(1, Entrar("", out datos, out error));
            Assert.Contains("usuario", error);
        }

        [Fact]
        public void ProgramLogin_ConConexionPerdidaDevuelveUnoYElError()
        {
            Entrar();
            Reiniciar();
            object datos;
            string error;
            // After the restart the login goes over a dead channel; the client is expected to
            // report this as return code 1, datos 0 and a non-empty error, not as an exception.
            Assert.Equal(1, Entrar("ana", out datos, out error));
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void LecturaDeProveedores_DevuelveLoQueTieneElServidor()
        {
            Entrar();
            int errores, registros;
            object dueno = "", parametros = "lectura";
            // The row is written first so that GetParams counts at least one row and GetRecords
            // has a match for the filter "lectura".
            cliente.AS_ApplyUpdates("dspEmpleados", "lectura 1", 0, out errores, ref dueno);
            Assert.Contains("dspEmpleados", (string)cliente.AS_GetProviderNames());
            Assert.True((int)cliente.AS_GetParams("dspEmpleados", ref dueno) >= 1);
            // Only "lectura 1" contains "lectura" among the rows the tests write, so exactly one
            // row comes back.
            Assert.Equal("lectura 1", cliente.AS_GetRecords("dspEmpleados", -1, out registros, 0, null, ref parametros, ref dueno));
            Assert.Equal(1, registros);
            // The ref parameter is expected back as an empty string.
            Assert.Equal("", parametros);
            // The server joins Data with commas: "dspEmpleados:" + "a,b".
            Assert.Equal("dspEmpleados:a,b", cliente.AS_DataRequest("dspEmpleados", new object[] { "a", "b" }));
            // Row and RequestType joined by a colon give "fila:3".
            Assert.Equal("fila:3", cliente.AS_RowRequest("dspEmpleados", "fila", 3, ref dueno));
        }

        [Fact]
        public void AS_GetRecords_EnviaDBNullComoVacioYUnArregloTalCual()
        {
            Entrar();
            int errores, registros;
            // DBNull should travel as an empty filter, which every row contains; an object[]
            // should travel unchanged, so its first element "arreglo" becomes the filter.
            object dueno = "", todos = DBNull.Value, arreglo = new object[] { "arreglo" };
            cliente.AS_ApplyUpdates("dspProgramas", "arreglo 1", 0, out errores, ref dueno);
            cliente.AS_GetRecords("dspProgramas", -1, out registros, 0, null, ref todos, ref dueno);
            Assert.True(registros >= 1);
            Assert.Equal("", todos);
            Assert.Equal("arreglo 1", cliente.AS_GetRecords("dspProgramas", -1, out registros, 0, null, ref arreglo, ref dueno));
        }

        [Fact]
        public void DBNull_SeEnviaComoUnArregloConUnVacio()
        {
            Entrar();
            object salida;
            // DBNull is expected to arrive as { "" }: the joined Data is then empty, and Generic
            // echoes one empty element with count 1.
            Assert.Equal("dspEmpleados:", cliente.AS_DataRequest("dspEmpleados", DBNull.Value));
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void EscrituraDeProveedores_AplicaYEjecuta()
        {
            Entrar();
            int errores;
            object dueno = "", parametros = "escritura";
            // The server returns null on success; the client is expected to hand this back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("dspEmpleados", "escritura 1", 0, out errores, ref dueno));
            Assert.Equal(0, errores);
            Assert.Contains("escritura 1", (string)cliente.AS_GetRecords("dspEmpleados", -1, out errores, 0, null, ref parametros, ref dueno));
            cliente.AS_Execute("dspEmpleados", "BORRAR", ref parametros, ref dueno);
            // Bitacora.Contains needs an exact line; it ends right after "BORRAR ", so the Params
            // that reach the server must print as empty, as parametros does after AS_GetRecords.
            Assert.Contains("AS_Execute dspEmpleados BORRAR ", ServidorAplicacion.Bitacora);
        }

        [Fact]
        public void AS_ApplyUpdates_DevuelveElErrorDelServidor()
        {
            Entrar();
            int errores;
            object dueno = "";
            // An empty delta makes the server return "Delta vacío para dspEmpleados" with
            // ErrorCount 1.
            Assert.Contains("vacío", (string)cliente.AS_ApplyUpdates("dspEmpleados", "", 0, out errores, ref dueno));
            Assert.Equal(1, errores);
        }

        [Fact]
        public void Generic_DevuelveLaRespuestaDelServidor()
        {
            Entrar();
            object salida;
            Assert.Equal(2, cliente.Generic(new object[] { "a", 7 }, out salida));
            // The server returns the input length and the elements in reverse order.
            Assert.Equal(new object[] { 7, "a" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Entrar();
            // Client and server share one clock, so a window of one minute either side is enough.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Entrar();
            cliente.ActualizarSalidas("PRG42");
            // The server logs "ActualizarSalidas", then the logged-in user, then the program code.
            Assert.Contains("ActualizarSalidas ana PRG42", ServidorAplicacion.Bitacora);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            Entrar();
            object salida;
            cliente.BuscarPathProgramaArreglo(new object[] { "nomina", "costos" }, "-x", "A", "ana", out salida);
            // Each path is "/" + user type + "/" + user code + "/" + program + ".exe " +
            // parameters.
            Assert.Equal(new object[] { "/A/ana/nomina.exe -x", "/A/ana/costos.exe -x" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaRespuestaDelServidor()
        {
            Entrar();
            // The server answers with the number of elements sent: 3.
            Assert.Equal(3, cliente.GenerarRMT(new object[] { "2026", "12", "rmt" }));
        }

        [Fact]
        public void AsignaEmpresa_QuedaEnLaSesion()
        {
            Entrar();
            object salida;
            string error;
            cliente.AsignaEmpresa(new object[] { "EMP7" });
            cliente.EjecutarSQL(new object[] { "SELECT" }, out salida, out error);
            // The company is kept in the server session, and EjecutarSQL returns it at index 1.
            Assert.Equal("EMP7", ((object[])salida)[1]);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLaRespuestaDelServidor()
        {
            Entrar();
            object salida;
            string error;
            Assert.Equal(2, cliente.EjecutarSQL(new object[] { "SELECT", "1" }, out salida, out error));
            // The output is { user, company or "" when none is assigned, inputs joined by spaces
            // }.
            Assert.Equal(new object[] { "ana", "", "SELECT 1" }, (object[])salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void SesionPerdida_ReconectaEntraDeNuevoYReintenta()
        {
            Entrar();
            int registros;
            object dueno = "", parametros = "reintento", salida;
            string error;
            cliente.AS_ApplyUpdates("dspProgramas", "reintento 1", 0, out registros, ref dueno);
            Reiniciar();
            // After the restart the client is expected to reconnect, log in again with the stored
            // user, and retry; the row written before the restart is still there because provider
            // rows are static.
            Assert.Equal("reintento 1", cliente.AS_GetRecords("dspProgramas", -1, out registros, 0, null, ref parametros, ref dueno));
            Reiniciar();
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT" }, out salida, out error));
            // "ana" at index 0 shows that the retried call ran in a session logged in as the same
            // user.
            Assert.Equal("ana", ((object[])salida)[0]);
            Reiniciar();
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("dspProgramas", "reintento 2", 0, out registros, ref dueno));
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            Entrar();
            object dueno = "";
            // The FaultException text from the server is expected inside the COMException message.
            Assert.Contains("Proveedor desconocido: dspNada", Assert.Throws<COMException>(() => cliente.AS_GetParams("dspNada", ref dueno)).Message);
        }

        [Fact]
        public void SesionPerdidaSinReintento_LlegaComoCOMExceptionConElAviso()
        {
            Entrar();
            Reiniciar();
            // Unlike the calls above, BuscarFechaServidor is expected to fail after a restart,
            // with a timeout message, and not to be retried.
            var error = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Contains("TimeoutException", error.Message);
            Assert.Contains("El tiempo de inactividad ha sido superado", error.Message);
        }

        [Fact]
        public void Dispose_CierraElCanalYNoHaceNadaAntesDeSet_Appserver()
        {
            // Disposing a client that was never connected must not throw.
            new KNmRpran().Dispose();
            Entrar();
            cliente.Dispose();
            // Once disposed, the client turns calls into COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
