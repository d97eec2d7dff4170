/*
 * Declares the COM-visible contract of the proxy. Set_Appserver must be called before the other
 * members, because each of them goes through the channel it creates. The input to ProgramLogin is
 * kept so the login can be replayed after a reconnect.
 */
using System;
using System.Runtime.InteropServices;

namespace KSlAreasBD
{
    [ComVisible(true)]
    [Guid("69D7B570-C1E9-46DC-BCAC-3DB67CB50AA9")]
    public interface IKSlAreas
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out System.String p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
}
