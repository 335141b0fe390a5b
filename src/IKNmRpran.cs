using System;
using System.Runtime.InteropServices;

namespace KNmRpranBD
{
    /// <summary> 
    /// Interface de la Clase: KNmRpran.cs
    /// </summary>

    [ComVisible(true)]
    [Guid("802063BD-870A-4339-BB50-B236D179EED0")]
    public interface IKNmRpran
    {
        /// <summary>
        /// Must be called before any other member, because it creates the service channel that
        /// every other call uses.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// A return of 1 means the login failed. A connection failure also returns 1, with the error
        /// text in p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// Retried once after reconnecting and logging in again, so the statement may run twice.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
