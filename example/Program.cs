/*
 * Drives KNmRpran through one session from the command line: it points the client at the host and
 * port in args[0] and args[1], and logs in with args[2] and args[3]. It then writes a row, reads
 * rows back, asks for the server date and runs a query, printing each answer. A rejected login
 * ends the program with exit code 1.
 */
using System;
using KNmRpranBD;

namespace Example
{
    /// <summary>
    /// Hace la parte del cliente COM: Example host puerto usuario clave.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            using (var servidor = new KNmRpran())
            {
                servidor.Set_Appserver(args[0], args[1]);

                object datos;
                string error;
                // A non-zero result means the login failed, and error carries the text the server
                // sent back.
                if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0)
                {
                    Console.WriteLine("Login rechazado: " + error);
                    return 1;
                }
                Console.WriteLine("Login: " + string.Join(", ", (object[])datos));

                int errores, registros;
                // The same dueno object is passed by ref to both provider calls.
                object dueno = "";
                servidor.AS_ApplyUpdates("dspEmpleados", "empleado " + args[2], 0, out errores, ref dueno);
                Console.WriteLine("AS_ApplyUpdates errores: " + errores);

                object parametros = args[2];
                // A count of -1 asks for every row; parametros carries the user name as the query
                // parameter.
                var filas = servidor.AS_GetRecords("dspEmpleados", -1, out registros, 0, null, ref parametros, ref dueno);
                Console.WriteLine("AS_GetRecords (" + registros + "): " + filas);

                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());

                object salida;
                servidor.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error);
                Console.WriteLine("EjecutarSQL: " + string.Join(", ", (object[])salida));
            }
            return 0;
        }
    }
}
