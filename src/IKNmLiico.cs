/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmLiico implements by
 * forwarding each call to a WCF session channel; data crosses as object (VARIANT) values that the
 * implementation casts or wraps into object arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmLiicoBD
{
    /// <summary>
    /// Interface para el servicio COM
    /// </summary>
    [ComVisible(true)]
    [Guid("BCA90698-E886-484F-B974-A5EA7AAF6891")]
    public interface IKNmLiico
    {
        /// <summary>
        /// Must run before any other member, because the implementation builds its channel here.
        /// </summary>
        void Set_Appserver(string server, string port);
        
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
