/*
 * Declares the COM-visible interface, under a fixed GUID, for the non-AS_ operations that KNmRcesa
 * implements and forwards to its WCF channel. Set_Appserver builds that channel, and
 * ProgramLogin's input is kept for automatic re-login on reconnect.
 */
using System;

namespace KNmRcesaBD
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("74348EA6-1F24-481B-A64A-E7FD8E9867BE")]
    public interface IKNmRcesa
    {
        void Set_Appserver(string serverAddress, string serviceName);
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
