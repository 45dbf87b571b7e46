/*
 * Exposes a server session to COM clients by forwarding its calls to a WCF channel and turning
 * most failures into COMException objects. Set_Appserver builds the channel and ProgramLogin logs
 * in, and both keep their inputs in fields. InicializaServer uses those fields to build a new
 * channel, which opens a new session under the session-required contract, and to log that session
 * in again. Several data methods call InicializaServer after a CommunicationException and send
 * their request once more, while the rest only report the error. Loosely typed COM arguments are
 * reshaped into the object[] forms the service contract takes.
 */
using System;
using System.Runtime.InteropServices;
using KNmSapueBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmSapueBD
{
    //INTERFAZ UTILIZADA POR COM
    [ComVisible(true)]
    [Guid("0D3156B9-A5F4-436E-9EB6-6C9E2D0C4870")]
    public interface IKNmSapue
    {
        /// <summary>
        /// Must be called first. It builds the channel to the server at host and port.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the server's result code. InicializaServer treats 1 as a failed login.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);

        int Generic(Object pDataIN, out Object pDataOUT);

        //Para obtener la fecha del servidor
        DateTime BuscarFechaServidor();

        //PARA ACTUALIZAR LAS SALIDAS DE LOS USUARIOS
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// The program array comes back through pDataOUT as the array filled in by the server.
        /// </summary>
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        //EJECUTA UNA INSTRUCCION SQL
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);

    }

    /// <summary>
    /// COM entry point that also serves the Midas.IAppServer calls. It holds one channel at a time
    /// in com, and that channel is replaced only by Set_Appserver.
    /// </summary>
    [ProgId("KNmSapueBD.KNmSapue")]
    [ComVisible(true)]
    [Guid("75C64E06-08DE-4722-A7C6-F86BB0B96221")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmSapue : IKNmSapue, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the full type name of a TimeoutException or CommunicationException, so the
        /// COM caller sees the exception type followed by this text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before then throws
        /// NullReferenceException, and most methods report it as a COMException whose text starts
        /// with that type name.
        /// </summary>
        IKNmSapueWCF com = null;

        public KNmSapue()
        { }
        /// <summary>
        /// Login input saved by ProgramLogin so that InicializaServer can replay the same login on
        /// a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login, which the calling method does not read.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port are saved by Set_Appserver so that a reconnect reaches the same server.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Rebuilds the channel and logs in again with the last login data. Only a result of 1
        /// stops the caller from retrying. A login that itself hits a communication failure returns
        /// 0, so the caller goes on to retry.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) 
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Saves the address before building the channel, so that InicializaServer can call this
        /// method again with the same values.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // The channel being replaced, often faulted, is released first.
            Dispose();
            com = new ServiceWrapper<IKNmSapueWCF>(host, port).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object objRetorno;
            try
            {
                objRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop passes to the
                // caller as a null variant.
                return objRetorno == null ? DBNull.Value : objRetorno;
            }
            catch (FaultException e)
            {
                // A fault is an error sent back by the server, so it is reported with the server's
                // text and not retried. This catch must come before the CommunicationException
                // catch, because FaultException derives from that type.
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                // The channel is assumed lost, so a new channel and session are set up and the
                // same delta is sent once more.
                InicializaServer();
                objRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return objRetorno == null ? DBNull.Value : objRetorno;
            }
            catch (TimeoutException timeProblem)
            {
                // The server may have applied the delta before the timeout, so it is not sent again.
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Params is normalized before the call. DBNull becomes "" and then [""]. An object[] is
        /// passed as it is. Any other value, such as 5 or null, is wrapped as [5] or [null].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull) Params = "";

            object[] Parametros;
            if (Params is Object[] && !(Params is DBNull))
            	Parametros = (object[])Params;
            else
            {
                Parametros = new object[1];
                Parametros[0] = Params;
            }

            try
            {
                object retorno;
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                // The caller's Params is reset to "" after the call instead of receiving the array
                // the server may have changed.
                Params = "";
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                object retorno;
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (TimeoutException timeProblem)
            {
                // Unlike AS_ApplyUpdates, a timeout here also leads to a reconnect and a second
                // request.
                InicializaServer();
                object retorno;
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Data must be DBNull or an object[]. Any other value fails the cast before the try block,
        /// so that failure does not become a COMException. DBNull is sent as [""], and null passes
        /// through as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parametros;
            if (!(Data is DBNull))
                Parametros = (object[])Data;
            else
            {
                Parametros = new object[1];
                Parametros[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Gets the provider list. After a communication failure it reconnects and asks once more.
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
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }

            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards the parameter request. After a communication failure it reconnects and tries
        /// once more, but a timeout is only reported.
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
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same error handling as AS_GetParams: a communication failure leads to one reconnect and
        /// a second request.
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
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// No reconnect happens here. Every failure, including a lost channel, goes back to the
        /// caller as a COMException.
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
            catch (CommunicationException ce)
            {
                // Only the exception's own message is passed on, without its type name.
                throw new COMException(ce.Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #region ProgramLogin
        /// <summary>
        /// Records the input first, even if the cast then fails, so that later reconnects replay
        /// this login. A p_data_in that is not an object[] ends in the general catch as a
        /// COMException.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] arrIN = (object[])p_data_in;
                object[] arrOUT;
                int retorno = com.ProgramLogin(arrIN, out arrOUT, out p_txtError);
                p_data_out = arrOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                // Communication and timeout failures do not throw here. They return 0 with
                // p_data_out set to the boxed integer 0 and the exception text in p_txtError.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException timeProblem)
            {
                p_data_out = 0;
                p_txtError = timeProblem.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }
        #endregion

        #region Funciones ADICIONADAS PARA COINCIDIR CON LA VERSION NETIER

        /// <summary>
        /// DBNull input is sent as [""]. Any other value is cast to object[] outside the try block.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] arrayIN;
            if (pDataIN is DBNull)
            {
                arrayIN = new object[1];
                arrayIN[0] = "";
            }
            else
                arrayIN = (object[])pDataIN;

            try
            {
                object[] arrayOUT;
                int retorno = com.Generic(arrayIN, out arrayOUT);
                pDataOUT = arrayOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                // A lost channel is reported and not reconnected, so the caller must call
                // Set_Appserver and ProgramLogin again.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion


        #region fsrm funciones que se han integrado a la version com-ejnetier

        /// <summary>
        /// PARA OBTENER LA FECHA DEL SERVIDOR
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            // This method and those below it have no retry, and their messages put two spaces
            // between the type name and the text.
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// PARA ACTUALIZAR LAS SALIDAS DE LOS USUARIOS
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Returns nothing to the caller. Failures are reported only as COMException
                // objects.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// SIRVE PARA BUSCAR EL PATH DEL PROGRAMA
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // This cast is inside the try block, so a non-array argument is reported as a
                // COMException naming InvalidCastException.
                object[] arrayIN = (object[])pArrPrograma;
                object[] arrayOUT;
                com.BuscarPathProgramaArreglo(arrayIN, pStParams, pStTipUsua, pStCodUsua, out arrayOUT);
                pDataOUT = arrayOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the server's integer result unchanged.
                object[] arrayIN = (object[])pDataIN;
                
                return com.GenerarRMT(arrayIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Like GenerarRMT, the argument must be an object[] and the cast is done inside
                // the try block.
                object[] arrayIN = (object[])pDataIN;

                com.AsignaEmpresa(arrayIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        /// <summary>
        ///  EJECUTA UNA INSTRUCCION SQL
        /// </summary>
        /// <returns>retorna el resultado de la instruccion</returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Returns the server's result code. Its error text reaches the caller through
            // pStError.
            try
            {
                object[] arrayIN = (object[])pDataIN;
                object[] arrayOUT;
                int retorno = com.EjecutarSQL(arrayIN, out arrayOUT, out pStError);
                pDataOUT = arrayOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException cex)
            {
                // The input is cast again because the locals of the try block are not in scope
                // here. The statement is then sent once more on the new channel.
                InicializaServer();
                object[] arrayIN = (object[])pDataIN;
                object[] arrayOUT;
                int retorno = com.EjecutarSQL(arrayIN, out arrayOUT, out pStError);
                pDataOUT = arrayOUT;
                return retorno;
            }
            catch (TimeoutException timeProblem)
            {
                // The server may have run the statement before the timeout, so it is not sent again.
                throw new COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Frees the current channel and leaves com pointing at it. Set_Appserver replaces com
        /// right after calling this method.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel has to be aborted, because closing it would throw. A channel
                // in any other state is closed normally.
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

    }
}
