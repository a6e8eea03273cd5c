/*
 * Declares the COM-visible contract, under a fixed Guid, for connecting and for the service's
 * custom operations. Array arguments cross COM as object and are cast to object[] by the
 * implementation.
 */
using System;
using System.Runtime.InteropServices;

namespace ComBridge
{
    [ComVisible(true)]
    [Guid("CED14FAA-A360-4968-A71D-46A92C23FC74")]
    public interface IAppServerComWrapper
    {
        #region "Subs"
        /// <summary>
        /// Must be called before any other member, since it creates the channel they all use.
        /// </summary>
        void Set_Appserver(string host, string port);
        #endregion
        
        #region "Funciones"
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion
    }   
}
