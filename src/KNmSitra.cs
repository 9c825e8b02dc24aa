/*
 * Exposes to COM clients a class that forwards each call to a session-based WCF service channel
 * and turns its failures into COMException. Set_Appserver builds the channel from two values and
 * keeps them, and ProgramLogin keeps its input; together these let InicializaServer rebuild the
 * channel and log in again after a connection drop. Array-shaped COM variants are cast or wrapped
 * into object[] before sending, and in several methods a DBNull input becomes a one-element array
 * holding an empty string. Some methods reconnect and retry once after a drop, while the rest only
 * report it as an error.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KactusDiscovery;

namespace KNmSitraBD
{
    /// <summary>
    /// Registered for COM under a fixed class GUID and ProgId, with an AutoDual class interface so
    /// clients can also bind early to the public members; clients that use the old GUID or ProgId
    /// cannot find the class if these change.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D34149A9-7957-45D6-BDFF-2247D339C95A")]
    [ProgId("KNmSitraBD.KNmSitra")]
    public class KNmSitra : IKNmSitra, Midas.IAppServer, IDisposable
    {
        #region Variables
        /// <summary>
        /// Stays null until Set_Appserver runs, so a call made earlier fails with a
        /// NullReferenceException, which the catch-all handlers turn into a COMException; each
        /// reconnect replaces it.
        /// </summary>
        ServiceReference.IKNmSitraWCF com;
        /// <summary>
        /// Session-expired notice appended to the exception type name when a drop or timeout is
        /// reported, in place of the exception's own message.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last login input, kept so InicializaServer can send the same login again after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Hold the outputs of the last replayed login; g_Txterror becomes the exception message
        /// when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two values last passed to Set_Appserver, reused to build a new channel on reconnect.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Creates no channel; Set_Appserver must run before any service call.
        /// </summary>
        public KNmSitra()
        {

        }

        /// <summary>
        /// Rebuilds the channel and logs in again using whatever Set_Appserver and ProgramLogin
        /// last stored, which is null if they never ran.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // Only a login result of 1 raises; a drop or timeout during this login makes
            // ProgramLogin return 0, so nothing is thrown here and the calling handler carries on.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Replaces the channel that every later call in the class uses; InicializaServer also
            // comes through here, so a reconnect builds a fresh channel the same way.
            com = new ServiceWrapper<ServiceReference.IKNmSitraWCF>(valueA, valueB).Channel;
        }
        #endregion

        #region Midas.IAppServerImplementation

        /// <summary>
        /// Dropped calls get one reconnect and one retry. An exception on the retry is not wrapped
        /// and reaches the COM caller as it is. A timed-out call reconnects but is not sent again,
        /// because the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is returned as DBNull.Value so the COM caller gets a null variant.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException t)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // first; otherwise a fault sent back by the service would be treated as a drop and
                // cause a reconnect and resend.
                throw new COMException(t.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (TimeoutException t)
            {
                InicializaServer();
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception t)
            {
                throw new COMException(t.GetType().FullName + t.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments into the shape the contract requires before calling; a null
        /// CommandText is sent as an empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params becomes an empty string, which the next step wraps, so the service
            // receives { "" }.
            if (Params is DBNull)
                Params = "";
            object[] pNewParams;
            // An array is sent as it is; any other value is wrapped in a one-element array, so
            // Params = 5 is sent as { 5 }.
            if (Params is object[])
                pNewParams = (object[])Params;
            else
            {
                pNewParams = new object[1];
                pNewParams[0] = Params;
            }
            object resultado;

            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pNewParams, ref OwnerData);
                // On each successful path the ref Params handed back to the caller is an empty
                // string, not the array the service returned in pNewParams.
                Params = "";
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Retries once with the same normalized arguments; an exception from this call is
                // not caught and reaches the COM caller unwrapped.
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pNewParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here is followed by a resend
                // after the reconnect.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pNewParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as { "" } and any other value is cast to object[]; that cast runs before
        /// the try, so a non-array value's InvalidCastException reaches the caller unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pNewData;
            if (!(Data is DBNull))
                pNewData = (object[])Data;
            else
            {
                pNewData = new object[1];
                pNewData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pNewData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and resend after a drop; a timeout below is only reported, with no
                // reconnect.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pNewData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Handled like AS_DataRequest: a drop gets one reconnect and resend, a timeout is reported
        /// with the session notice.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// OwnerData is passed straight through by ref, with no DBNull or array normalization.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is sent as it arrives, with no DBNull or array handling, unlike Data in
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Has no reconnect: a drop is reported with the exception's own message rather than the
        /// session notice, and the channel is left as it is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IKNmSitra

        /// <summary>
        /// Reports failure both through the return value and p_txtError; which return values mean
        /// what is set by the service, except that InicializaServer treats 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, even if the login then fails, so a later reconnect
                // replays this input.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the catch-all turns
                // into a COMException.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;

                int retorno = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A drop or timeout is not thrown: p_data_out gets the boxed integer 0, p_txtError
                // the exception message, and the method returns 0.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Unlike the other catch-all handlers, this one leaves the exception type name out
                // of the message.
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as { "" }; any other value is cast before the try, so a non-array fails
        /// unwrapped. A drop here is not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pNewDataIN;
            if (pDataIN is DBNull)
            {
                pNewDataIN = new object[1];
                pNewDataIN[0] = "";
            }
            else
                pNewDataIN = (object[])pDataIN;

            try
            {
                object[] pNewPDataOUT;
                int retorno = com.Generic(pNewDataIN, out pNewPDataOUT);
                pDataOUT = pNewPDataOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Both a drop and a timeout end with the session notice; there is no reconnect.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This and the methods after it, except EjecutarSQL, never reconnect and separate the type
        /// name from the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }

        }

        /// <summary>
        /// Forwards the string unchanged; every failure becomes a COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// The cast sits inside the try, so a non-array input becomes a COMException rather than an
        /// unwrapped cast error; the service's output array is returned as pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pNewArrProg = (object[])pArrPrograma;
                object[] pNewDataOUT;
                com.BuscarPathProgramaArreglo(pNewArrProg, pStParams, pStTipUsua, pStCodUsua, out pNewDataOUT);
                pDataOUT = pNewDataOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; the cast inside the try turns a
        /// non-array input into a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pNewDataIN = (object[])pDataIN;
                return com.GenerarRMT(pNewDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Casts inside the try like GenerarRMT; nothing comes back from the service.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pNewDataIN = (object[])pDataIN;
                com.AsignaEmpresa(pNewDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Only this method in IKNmSitra reconnects and retries once after a drop. After a timeout
        /// it reconnects but does not send the statement again, because the server may already have
        /// run it. The input is cast again inside the handler because the try-block variables are
        /// out of scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pNewDataIN = (object[])pDataIN;
                object[] pNewDataOUT;
                int retorno = com.EjecutarSQL(pNewDataIN, out pNewDataOUT, out pStError);
                pDataOUT = pNewDataOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pNewDataIN = (object[])pDataIN;
                object[] pNewDataOUT;
                int retorno = com.EjecutarSQL(pNewDataIN, out pNewDataOUT, out pStError);
                pDataOUT = pNewDataOUT;
                return retorno;
            }
            catch (TimeoutException exception)
            {
                InicializaServer();
                throw new COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        #endregion

        #region IDisposable Members

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A faulted WCF channel throws on Close, so it is aborted instead; any other state gets a
        /// graceful Close.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The cast is needed because the field is typed as the service contract, which
                // declares neither State, Close nor Abort.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }

        }

        #endregion
    }
}
