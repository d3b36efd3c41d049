/*
 * Forwards COM calls to a remote WCF service through one channel held in com, and reports service
 * faults to COM callers as COMExceptions. Set_Appserver builds that channel from a host and port
 * and must run first. ProgramLogin saves its input, and Set_Appserver saves the endpoint, so that
 * InicializaServer can rebuild the channel and log in again after a communication failure or a
 * timeout. Depending on the method, that reconnect is followed by one retry of the call, by a
 * raised COMException, or does not happen. Object arguments are cast or wrapped into object arrays
 * to match the service contract.
 */
using KactusDiscovery;
using System;
using System.ServiceModel;
using KNmBeproBD.ServiceReference;
using System.Runtime.InteropServices;

namespace KNmBeproBD
{
    [ComVisible(true), Guid("EE437797-60DD-40C9-AD43-23C6EE5DE02F")]
    [ProgId("KNmBeproBD.KNmBepro")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmBepro : IKNmBepro, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended directly after the exception's type name in the errors raised for communication
        /// failures and timeouts. Some methods put two spaces between the type name and this text,
        /// and others put nothing.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KNmBepro()
        {
        }
        /// <summary>
        /// The channel that every forwarding method calls. It is null until Set_Appserver runs and
        /// is replaced each time that method runs, including when InicializaServer runs it.
        /// </summary>
        private IKNmBeproWCF com = null;

        /// <summary>
        /// Rebuilds the channel to the last endpoint and replays the last login input. The service
        /// contract requires sessions, so a new channel needs a new login before it can be used.
        /// When this returns normally, callers can use com at once for a retry.
        /// </summary>
        private void InicializaServer()
        {
            // Uses the host and port saved by the last Set_Appserver call and the input saved by
            // the last ProgramLogin call.
            Set_Appserver(g_host, g_port);
            // ProgramLogin returns 0 with the boxed integer 0 as its data when it meets a
            // communication failure or a timeout, so that raises here as a result of 1 does.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                // g_Txterror holds the server's login error text, or the exception message when
                // ProgramLogin caught a failure. This COMException replaces the error that the
                // calling method was handling.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The last login input, kept so InicializaServer can log in again with the same data.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output of the replayed login. It is only checked for the boxed 0 that marks a failed
        /// attempt.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// The endpoint of the last Set_Appserver call, which InicializaServer reuses when it
        /// reconnects.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Any earlier channel in com is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The new channel is built before the old one is aborted. If building it throws, com
            // keeps its previous channel.
            ServiceWrapper<IKNmBeproWCF> _client = new ServiceWrapper<IKNmBeproWCF>(host,port);
            // The type test also rejects null, so on the first call nothing is aborted and the
            // channel is simply assigned.
            if (com is IClientChannel) ((IClientChannel)com).Abort();
            com = _client.Channel;
        }

        #region Midas.IAppServer Members

        /// <summary>
        /// A communication failure or a timeout reconnects and logs in again, then raises a
        /// COMException. The Delta is not sent again, because the server may have applied it
        /// before the failure.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    // A null result from the service reaches the COM caller as DBNull.Value
                    // instead of null.
                    return DBNull.Value;
                }
                else
                {
                    return resultado;
                }

            }
            catch (FaultException fe)
            {
                // Service faults pass on only their message, without the exception type name.
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ex)
            {
                // If the login replay fails, InicializaServer's COMException, carrying the login
                // error text, is raised instead of the one on the next line.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException eT)
            {
                InicializaServer();
                throw new COMException(eT.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object resultado;
            if (CommandText == null) CommandText = "";
            // A DBNull Params is turned into an empty string, which the next step wraps into a
            // one-element array. So DBNull becomes "" and then new object[] { "" }.
            if (Params is System.DBNull) Params = "";


            Object[] insParam;
            // An array is passed through unchanged. Any other single value, for example 5, becomes
            // new object[] { 5 }, because the contract takes object[].
            if (Params is object[] && !(Params is System.DBNull))
                insParam = (Object[])Params;
            else
            {
                insParam = new Object[1];
                insParam[0] = Params;
            }
            try
            {
                // insParam is passed by ref, but the array the service sends back is not copied to
                // the caller.
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref insParam, ref OwnerData);
                // Whatever the service did with the parameters, the caller's Params ends up as an
                // empty string.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and retries the read once. If the retry fails, that exception leaves
                // this catch block as the raw WCF exception and is not converted to a
                // COMException.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref insParam, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException eT)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref insParam, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] insP;
            // Any value other than DBNull is cast to object[]. A non-array value fails this cast
            // before the try block, so its InvalidCastException reaches the caller unwrapped.
            if (!(Data is System.DBNull))
                insP = (object[])Data;
            else
            {
                // DBNull is sent as new object[] { "" }.
                insP = new Object[1];
                insP[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, insP);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and retries once. Timeouts, unlike communication failures, are raised
                // without a reconnect.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, insP);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
            catch (CommunicationException ex)
            {
                // Same pattern as AS_DataRequest: after a communication failure it reconnects and
                // retries once, and if the retry fails, its exception is not converted.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
            catch (CommunicationException ex)
            {
                // Reconnects and retries once. OwnerData is passed again as the retry's ref
                // argument.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
            catch (CommunicationException ex)
            {
                // Reconnects and retries once with the same Row and RequestType.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
            catch (CommunicationException cEx)
            {
                // Communication failures do not trigger a reconnect or a retry here. Only the
                // exception message is passed on, without the type name or the timeout text.
                throw new COMException(cEx.Message);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        #endregion


        #region KNmBeproBD.IKNmBepro Members

        /// <summary>
        /// Returns the service's result unchanged. A communication failure or a timeout does not
        /// throw: it yields 0, p_data_out set to the boxed integer 0, and the exception message in
        /// p_txtError. InicializaServer checks for exactly that shape.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast, so InicializaServer can replay this exact input even if
                // the call below fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, and the last catch raises it
                // as a COMException with only the message.
                Object[] auxLogin = (Object[])p_data_in; //ARRAY OBJECT DE ENTRADA
                object[] outLogin;
                int resultado = com.ProgramLogin(auxLogin, out outLogin, out p_txtError);
                // The out parameters are assigned only on the success path and in the two catches
                // that return, which the compiler requires before a normal return.
                p_data_out = outLogin;
                return resultado;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cE)
            {
                p_data_out = 0;
                p_txtError = cE.Message;
                return 0;
            }
            catch (TimeoutException eT)
            {
                p_data_out = 0;
                p_txtError = eT.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] auxGeneric;
            // DBNull is sent as new object[] { "" }. Any other value is cast to object[] before
            // the try block, so a non-array value fails there without being wrapped.
            if (pDataIN is System.DBNull)
            {
                auxGeneric = new Object[1];
                auxGeneric[0] = "";
            }
            else
                auxGeneric = (Object[])pDataIN; //ARRAY OBJECT DE ENTRADA
            try
            {
                object[] outGeneric;
                int resultado = com.Generic(auxGeneric, out outGeneric);
                pDataOUT = outGeneric;
                return resultado;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cE)
            {
                // No reconnect is attempted here. The next call on a faulted channel fails again
                // until Set_Appserver or another method's reconnect replaces com.
                throw new COMException(cE.GetType().FullName + Message);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime value. Failures never trigger a reconnect, and the error
        /// text puts two spaces between the type name and the message.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        }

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
            catch (CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a non-array input is raised as a
                // COMException by the last catch.
                Object[] auxPrograma = (Object[])pArrPrograma; //ARRAY OBJECT DE ENTRADA
                object[] outPrograma;
                com.BuscarPathProgramaArreglo(auxPrograma, pStParams, pStTipUsua, pStCodUsua, out outPrograma);
                // Assigned only when the call succeeds. Every failure path throws, so the caller
                // never sees a partly set value.
                pDataOUT = outPrograma;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array input fails this cast inside the try block and is reported as a
                // COMException.
                Object[] auxGeneric = (Object[])pDataIN; //ARRAY OBJECT DE ENTRADA
                return com.GenerarRMT(auxGeneric);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast-then-forward pattern as GenerarRMT, with no result.
                Object[] auxGeneric = (Object[])pDataIN; //ARRAY OBJECT DE ENTRADA
                com.AsignaEmpresa(auxGeneric);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                throw new COMException(cEx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException eT)
            {
                throw new COMException(eT.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A communication failure or a timeout reconnects and logs in again, then raises a
        /// COMException. The SQL is not run again, because the first attempt may have reached the
        /// server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            Object[] auxGeneric;
            Object[] outGeneric;
            int resultado;
            try
            {
                // A non-array input fails this cast inside the try block and is raised as a
                // COMException by the last catch.
                auxGeneric = (Object[])pDataIN; //ARRAY OBJECT DE ENTRADA
                resultado = com.EjecutarSQL(auxGeneric, out outGeneric, out pStError);
                pDataOUT = outGeneric;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException cEx)
            {
                // The reconnect here prepares com for the caller's next call. This call still ends
                // in the COMException below unless the reconnect raises its own.
                InicializaServer();
                throw new COMException(cEx.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException eT)
            {
                InicializaServer();
                throw new COMException(eT.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region CAMBIOS ROL
        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the channel normally unless it is faulted. A faulted channel is aborted, because
        /// Close on a faulted WCF channel throws. com itself is not cleared.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                var channel = com as IClientChannel;
                if (channel != null)
                {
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
        }
        #endregion
    }
}
