/*
 * Declares the COM-visible interface, under a fixed GUID, that KNmSitra implements beside the
 * provider calls: choosing the server, logging in, running generic and SQL requests and other
 * service operations, with COM variants passed as object.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmSitraBD
{
    [ComVisible(true)]
    [Guid("4B3CB071-1EC7-43EA-89C3-E4BBF480A07B")]
    public interface IKNmSitra
    {
        void Set_Appserver(String valueA, String valueB);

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
