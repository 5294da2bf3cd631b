/*
 * Exposes application-server and login calls to COM clients by forwarding each call to a WCF
 * service channel and turning failures into COMException. Set_Appserver must run first: it stores
 * the server and port and opens the channel held in com. ProgramLogin records its input so that
 * InicializaServer can rebuild the channel and log in again. AS_ApplyUpdates, AS_GetRecords and
 * EjecutarSQL reconnect and retry once after a communication error or timeout. AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest do so only after a communication error, and
 * the other methods report the failure. Dispose closes or aborts the channel.
 */
using KactusDiscovery;
using KFdLogisBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KFdLogisBD
{
    /// <summary>
    /// AutoDual exposes the public methods through a dual interface, so early-bound and late-bound
    /// COM clients reach the same members, and the ProgId is the name COM clients create the object
    /// by.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1EBDA36E-EEFC-4464-A752-4EC7E5A502E8")]
    [ProgId("KFdLogisBD.KFdLogis")]

    public class KFdLogis : IKFdLogis, IAppServer, IDisposable
    {
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is replaced by DBNull.Value, which COM receives as a null variant
                // rather than an empty one.
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                {
                    return DBNull.Value;
                }
                return res;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the next one; a service-side fault keeps its own message and causes no
                // reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and the login replayed before one retry with the same
                // arguments; an exception from the retry is not handled by the later catch clauses
                // of this try and reaches the caller as raised.
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                {
                    return DBNull.Value;
                }
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                {
                    return DBNull.Value;
                }
                return res;
            }
            catch (Exception ex)
            {
                // The exception type name is followed directly by its message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract needs a string and an object array, so COM nulls are normalised first:
            // a null command and a DBNull parameter both become empty text.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            // A non-array value is wrapped in a one-element array: DBNull, already turned into
            // empty text, becomes { "" }, 5 becomes { 5 }, and an object[] passes through
            // unchanged.
            object[] data_in = Params is object[] && !(Params is DBNull) ? (object[]) Params : new object[] { Params };
            try
            {
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data_in, ref OwnerData);
                // Parameters the service returns through data_in are not copied back; the caller's
                // Params is reset to empty text on every successful path.
                Params = "";
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data_in, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data_in, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull is sent as { "" }; any other value must be an object[], and because this cast
            // runs before the try, an incompatible value raises InvalidCastException without
            // COMException wrapping.
            object[] data_in = !(Data is DBNull) ? (object[])Data : new object[] { "" };
            try
            {
                return com.AS_DataRequest(ProviderName, data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data_in);
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried here; it is reported as the type name followed by the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// A communication error reconnects and retries once; a timeout ends with the inactivity
        /// message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Error handling matches AS_GetProviderNames, and OwnerData travels both ways through the
        /// service call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Row and RequestType are passed through untouched; error handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// No reconnect here: communication errors, timeouts and faults all end as COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                 com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast and the call, so InicializaServer can replay
                // this login after a reconnect even if this attempt fails.
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int res = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return res;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection problems are not raised: the caller gets 0, a boxed zero as output
                // and the exception text. InicializaServer throws only when the result is 1, so a
                // 0 from here lets its retry go ahead.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datainCom;
            // DBNull is sent as { "" }; this conversion runs outside the try, so a non-array input
            // fails with InvalidCastException.
            if (pDataIN is DBNull)
            {
                datainCom = new object[1] { "" };
            }
            else
            {
                datainCom = (object[])pDataIN;
            }

            try
            {
                object[] pDataOut;
                int result = com.Generic(datainCom, out pDataOut);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException exn)
            {
                throw new COMException(exn.Message);
            }
            catch (CommunicationException exn)
            {
                // Generic does not reconnect; a dropped connection is reported with the inactivity
                // message.
                throw new COMException(exn.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException exn)
            {
                throw new COMException(exn.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Every failure becomes a COMException; communication errors and timeouts show the type
        /// name, two spaces and the inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exn)
            {
                throw new COMException(exn.Message);
            }
            catch (CommunicationException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + exn.Message);
            }
        }
        /// <summary>
        /// The program code is forwarded unchanged, and errors follow the same mapping as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exn)
            {
                throw new COMException(exn.Message);
            }
            catch (CommunicationException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + exn.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array value surfaces as a COMException
                // carrying InvalidCastException's type name.
                object[] objProg = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(objProg, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException exn)
            {
                throw new COMException(exn.Message);
            }
            catch (CommunicationException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + exn.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As in BuscarPathProgramaArreglo, a failed cast is reported through the general
                // clause.
                object[] data = (object[])pDataIN;
                return com.GenerarRMT(data);
            }
            catch (FaultException exn)
            {
                throw new COMException(exn.Message);
            }
            catch (CommunicationException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + exn.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The array is passed as is, and errors follow the same mapping as GenerarRMT.
                object[] data = (object[])pDataIN;
                com.AsignaEmpresa(data);
            }
            catch (FaultException exn)
            {
                throw new COMException(exn.Message);
            }
            catch (CommunicationException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exn)
            {
                throw new COMException(exn.GetType().FullName + "  " + exn.Message);
            }
        }
        /// <summary>
        /// Like AS_ApplyUpdates, a communication error or timeout reconnects, logs in again and
        /// repeats the call once with the same input.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {

                object[] object_in = (object[])pDataIN;
                object[] pDataOut;


                int result = com.EjecutarSQL(object_in, out pDataOut, out pStError);

                pDataOUT = pDataOut;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because object_in from the try block is out of scope in the
                // catch.
                object[] object_in = (object[])pDataIN;
                object[] pDataOut;


                int result = com.EjecutarSQL(object_in, out pDataOut, out pStError);

                pDataOUT = pDataOut;

                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] object_in = (object[])pDataIN;
                object[] pDataOut;


                int result = com.EjecutarSQL(object_in, out pDataOut, out pStError);

                pDataOUT = pDataOut;

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Channel to the WCF service, null until Set_Appserver runs and replaced on each
        /// reconnect.
        /// </summary>
        private IKFdLogisWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the outputs of the replayed login, and g_Txterror
        /// becomes the exception message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Appended to reports of communication errors and timeouts that are not retried.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Until Set_Appserver runs, com is null; the NullReferenceException from any forwarded
        /// call is caught by the general clause and raised as COMException.
        /// </summary>
        public KFdLogis()
        { }

        /// <summary>
        /// Rebuilds the channel from the saved server and port, then replays the saved login; a
        /// result of 1 is raised as COMException with the login's error text, which stops the retry
        /// in the calling method.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Saves the address for later reconnects before creating a fresh channel.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            com = new ServiceWrapper<IKFdLogisWCF>(servidor, puerto).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel cannot be closed gracefully, so it is aborted; otherwise
                // Close lets it shut down normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// COM-facing members of KFdLogis besides the IAppServer calls; Set_Appserver must be called
    /// before any of the others.
    /// </summary>
    [ComVisible(true)]
    [Guid("66E23956-271F-4003-95E3-3278A76916D5")]
    public interface IKFdLogis
    {
        void Set_Appserver(string servidor, string puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
}
