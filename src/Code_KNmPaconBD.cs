/*
 * Exposes a sessionful WCF service to COM clients as a Midas IAppServer plus a set of extra
 * operations, forwarding each call to the channel held in com. Set_Appserver must run first to
 * create that channel, and ProgramLogin must succeed once so InicializaServer has endpoint values
 * and login data to replay after a broken connection. COM arguments arrive as loose objects, so
 * DBNull and single values are turned into the object[] shapes that IKNmPaconWCF expects. Failures
 * come back as COMException; some operations reconnect after a communication error and resend
 * once, others reconnect without resending, and others only report. Dispose closes the channel, or
 * aborts it when it has faulted.
 */
using Midas;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmPaconBD.ServiceReference;
using System.Runtime.InteropServices;

namespace KNmPaconBD
{
    /// <summary>
    /// COM contract for the operations beyond IAppServer. The class also exposes them through its
    /// AutoDual class interface, so changing a signature here changes what COM clients bind to.
    /// </summary>
    [ComVisible(true)]
    [Guid("E6120D98-7D01-4260-8239-F22D4A8E0DB4")]
    public interface IKNmPacon
    {
        /// <summary>
        /// Stores both values and builds a new channel from them. Call this before any other
        /// member; until then com is null.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Forwards the login data, which must be an object[], and keeps it for reconnects. On a
        /// connection failure this returns 0 instead of throwing.
        /// </summary>
        int ProgramLogin(
            object p_data_in
            , out object p_data_out
            , out string p_txtError
            );

        /// <summary>
        /// Pass-through call that accepts DBNull as input.
        /// </summary>
        int Generic(object pDataIN,
                    out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma,
                                       string pStParams,
                                       string pStTipUsua,
                                       string pStCodUsua,
                                       out object pDataOUT);

        /// <summary>
        /// The input must be an object[]; any other value ends as a COMException naming
        /// InvalidCastException.
        /// </summary>
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(
                object pDataIN
                , out object pDataOUT
                , out string pStError
            );
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0DDBA317-D257-42F2-B1F4-6BE0C8C71437")]
    [ProgId("KNmPaconBD.KNmPacon")]
    public class KNmPacon : IKNmPacon, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Current WCF channel. It is null before Set_Appserver and is replaced on every reconnect,
        /// so nothing should cache it.
        /// </summary>
        IKNmPaconWCF com;
        /// <summary>
        /// Last login input, replayed by InicializaServer. ProgramLogin overwrites it on every
        /// call, even when the call fails.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Holds the replayed login's output. InicializaServer treats an int here as a failed
        /// reconnect, because ProgramLogin stores the number 0 when the channel fails.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint values passed unchanged to ServiceWrapper when a channel is built or rebuilt.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Appended to the exception's full type name for communication and timeout failures. Some
        /// methods join them directly and others put two spaces in between.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel; Set_Appserver must follow before any remote call.
        /// </summary>
        public KNmPacon() { }


        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and replays the last login data, so
        /// it only works after Set_Appserver and ProgramLogin have both run once. A login result of
        /// 1, or a login that failed on the channel (0 with the number 0 as its data), becomes a
        /// COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // The out arguments write straight into the fields, so after a reconnect g_data_out
            // and g_Txterror hold the replayed login's results, not the caller's.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Each call aborts the previous channel, and with it its session, before it replaces it.
            if (com != null) ((IClientChannel)com).Abort();
            // The values are stored before the channel is built, so a failure here still leaves
            // them in place for a later InicializaServer.
            com = new ServiceWrapper<IKNmPaconWCF>(valueA, valueB).Channel;

        }

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object applyUpdates;
            try
            {
                applyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned to COM as DBNull.Value. The other IAppServer methods
                // pass null through as it is.
                return applyUpdates == null ? System.DBNull.Value : applyUpdates;
            }
            catch (FaultException fex)
            {
                // FaultException derives from CommunicationException, so this handler must come
                // before the CommunicationException one. Otherwise an error reported by the server
                // would trigger a reconnect.
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // On a communication failure the channel is rebuilt and the login replayed, but the
                // update is not sent again: the server may already have applied it. A failure of
                // the reconnect is not caught here and reaches the COM caller unwrapped.
                InicializaServer();
                // For example, the message is the text
                // "System.ServiceModel.CommunicationException" followed directly by the inactivity
                // text, with no space between them.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other failure, including a NullReferenceException when Set_Appserver was
                // never called, becomes a COMException of type name plus message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. Params passed as DBNull becomes "" and is
        /// then wrapped, giving the one-element array [""]. A single value such as 5 becomes [5],
        /// and an object[] is passed unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract takes a string, so a missing CommandText is sent as the empty string.
            if (CommandText == null)  CommandText = "";

            if (Params is System.DBNull) Params = "";

            object[] objArray;
            if (Params is object[])
                objArray = (object[])Params;
            else
            {
                objArray = new object[1];
                objArray[0] = Params;
            }

            object obj;
            try
            {
                // The server may replace objArray through ref, but that array is not copied back.
                // Params is always returned to the caller as "".
                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Single retry on the rebuilt channel. An exception thrown from inside this catch
                // block is not caught by the sibling handlers, so it reaches the COM caller
                // unwrapped.
                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                // Same resend as after a communication failure. A timeout here is treated as a
                // broken session, not as a slow server.
                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception eg)
            {
                throw new COMException(eg.GetType().FullName + eg.Message);
            }
        }





        /// <summary>
        /// DBNull Data becomes [""]. Any other value must already be an object[], and because that
        /// cast runs before the try, a wrong type escapes as a plain InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objArray;
            if (!(Data is DBNull))
                objArray = (object[])Data;
            else
            {
                objArray = new object[1];
                objArray[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objArray);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only AS_GetRecords also retries after a timeout (AS_ApplyUpdates and EjecutarSQL
                // reconnect without sending again). Here a timeout goes straight back to the caller
                // as the inactivity message.
                InicializaServer();
                // Single resend after reconnecting; a second failure is not wrapped.
                return com.AS_DataRequest(ProviderName, objArray);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A communication failure reconnects and asks once more; a timeout only reports the
        /// inactivity message.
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
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData goes out and comes back by ref. The resend after a reconnect uses whatever
        /// value OwnerData holds after the failed attempt.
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
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region IAppServer_Server Members

        /// <summary>
        /// Same reconnect-and-resend-once pattern as AS_GetParams.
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
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer methods, this one never reconnects.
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
            catch (CommunicationException cex)
            {
                // Only the exception's own message is passed on, without the type name or the
                // inactivity text.
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region KNmPaconBD Members

        public int ProgramLogin(
                object p_data_in
                , out object p_data_out
                , out string p_txtError
            )
        {
            try
            {
                // Stored before the cast, so InicializaServer later replays exactly what the
                // caller passed last.
                g_data_in = p_data_in;

                // Input that is not an object[] falls to the general handler and becomes a
                // COMException carrying only the message.
                var _data_in = (object[])p_data_in;
                object[] _data_out;

                var rValue = com.ProgramLogin(_data_in, out _data_out, out p_txtError);

                p_data_out = _data_out;

                return rValue;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                // A communication or timeout failure does not throw. It returns 0, sets the int 0
                // as data and passes the error text, which callers and InicializaServer must
                // check.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as [""]. No failure here triggers a reconnect; every failure is
        /// reported as a COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _pDataIN;
            if (pDataIN is DBNull)
            {
                _pDataIN = new object[1];
                _pDataIN[0] = "";
            }
            else
                _pDataIN = (object[])pDataIN;

            try
            {

                object[] _pDataOUT;

                var rvalue = com.Generic(_pDataIN, out _pDataOUT);

                pDataOUT = _pDataOUT;

                return rvalue;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                // A broken channel stays broken until some other method reconnects or
                // Set_Appserver runs again.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Plain pass-through. Its messages separate the type name from the text with two spaces,
        /// for example "System.TimeoutException" followed by the inactivity text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {

                return com.BuscarFechaServidor();

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same report-only handling as BuscarFechaServidor; nothing is retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(
            object pArrPrograma
            , string pStParams
            , string pStTipUsua
            , string pStCodUsua
            , out object pDataOUT
        )
        {
            try
            {
                // The cast sits inside the try, so a non-array input ends as a COMException of
                // "System.InvalidCastException", two spaces, then the message.
                object[] _pArrPrograma = (object[])pArrPrograma;
                object[] _pDataOUT;

                com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);

                pDataOUT = _pDataOUT;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards an object[] and returns the server's integer unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;

                return com.GenerarRMT(_pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards an object[], with no result; failures are only reported.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;

                com.AsignaEmpresa(_pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(
                object pDataIN
                , out object pDataOUT
                , out string pStError
            )
        {
            try
            {
                // Non-array input is reported through the general handler, like GenerarRMT.
                var dataIN = (object[])pDataIN;
                object[] dataOUT;

                var rValue = com.EjecutarSQL(dataIN, out dataOUT, out pStError);

                pDataOUT = dataOUT;

                return rValue;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cex)
            {
                // EjecutarSQL reconnects but does not send the statement again: the server may
                // already have executed it, so the caller is told and decides.
                InicializaServer();
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion


        /// <summary>
        /// Nothing subscribes this method to a channel event.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead. The field is
        /// not cleared, and com still points at the closed channel after this.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
