/*
 * Declares the COM-visible contract that KNmBepro implements. Most members take loosely typed
 * object arguments, which the implementation casts or wraps into object arrays before forwarding
 * them to the remote service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmBeproBD
{
    [ComVisible(true), Guid("353F6DF2-FF5A-4E98-81F7-CF7E54C8F96A")]
    public interface IKNmBepro
    {
        /// <summary>
        /// Must be called before any other member, because it builds the channel that all the other
        /// members call through.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();        
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
