/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KAcRptGP implements by
 * forwarding each call to a WCF service. Arrays cross the COM boundary as untyped object
 * parameters, and the implementation casts them to object[] before sending them on.
 */
using System;
using System.Runtime.InteropServices;


namespace KAcRptGPBD
{
    [ComVisible(true)]
    [Guid("485EC458-B68C-4D0E-9535-6A1FFB909FF1")]
    public interface IKAcRptGP
    {
        # region void Set_Appserver
        /// <summary>
        /// Must be called before any other member, since it creates the service channel that every
        /// other call uses.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        #endregion

        # region int ProgramLogin
        /// <summary>
        /// The input given here is kept and replayed whenever the channel has to be rebuilt.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        #endregion

        # region int Generic
        int Generic(object pDataIN, out object pDataOUT);
        #endregion

        # region DateTime BuscarFechaServidor
        System.DateTime BuscarFechaServidor();
        #endregion

        # region void ActualizarSalidas
        void ActualizarSalidas(string pStCodProg);

        #endregion

        # region void BuscarPathProgramaArreglo
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        #endregion

        # region int GenerarRMT
        int GenerarRMT(object pDataIN);
        #endregion

        # region void AsignaEmpresa
        void AsignaEmpresa(object pDataIN);
        #endregion

        # region int EjecutarSQL
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion
    }
}
