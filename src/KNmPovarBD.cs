/*
 * Exposes a remote WCF service to COM clients: the COM-visible KNmPovar class forwards each
 * Midas.IAppServer call and each IKNmPovar call to a session channel built by Set_Appserver from a
 * server and port. Arguments arriving as COM variants are reshaped into object arrays before the
 * call, and outputs are handed back as plain objects. Service faults and other errors become
 * COMException, so the COM caller gets a failure with text. For several calls a broken connection
 * makes InicializaServer rebuild the channel, replay the last ProgramLogin input and repeat the
 * call once. That path relies on Set_Appserver and then ProgramLogin having run first.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPovarBD
{    
    /// <summary>
    /// AutoDual gives COM clients a class interface usable by both early and late binding, next to
    /// IKNmPovar and Midas.IAppServer, and the ProgId is the name clients create the object by. The
    /// fields below are shared by every call on one instance and nothing here locks them.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("24BD6D1A-2374-4B26-B4B9-CA26D6C8E5FD")]
    [ProgId("KNmPovarBD.KNmPovar")]
    [ComVisible(true)]
    public class KNmPovar : IKNmPovar, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy to the remote service. It is null until Set_Appserver runs, and every reconnect
        /// swaps it for a fresh one, so it should only be read through this field.
        /// </summary>
        private ServiceReference.IKNmPovarWCF com;
        /// <summary>
        /// g_data_in keeps the last input given to ProgramLogin so InicializaServer can log in
        /// again on a new channel; g_data_out and g_Txterror receive the outputs of that replayed
        /// login.
        /// </summary>
        private object g_data_in,g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, kept so a reconnect targets the same
        /// endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Appended to the error text for timeouts and broken connections; it tells the user the
        /// inactivity time was exceeded and asks them to log in again.
        /// </summary>
        readonly string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Nothing is opened here: until Set_Appserver runs, com is null, and a call fails with a
        /// NullReferenceException that the general catch turns into a COMException.
        /// </summary>
        public KNmPovar()
        {            
        }

        /// <summary>
        /// Reconnects after a broken channel by rebuilding it and sending the stored login input
        /// again, since the contract requires a session and a new channel starts a new one.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor,g_puerto);

            // ProgramLogin catches its own communication and timeout errors and returns 0 for
            // them, so a relogin that cannot reach the server does not throw here and the caller's
            // retry still goes ahead on the new channel.
            int resultado = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            // Only a result of 1 counts as a failed relogin, and its error text becomes the
            // COMException message; any other value, 0 included, lets the retry proceed.
            if (resultado == 1) {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The first call a COM client must make: it records the endpoint for later reconnects and
        /// opens the channel all other members use.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;

            // The previous channel, often faulted, is aborted and replaced. Every later call,
            // including retries, goes through this new channel.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The wrapper is given the server and port as strings; its Channel is the proxy that
            // this class casts to IClientChannel for Abort and Close.
            com = new ServiceWrapper<ServiceReference.IKNmPovarWCF>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closing a faulted channel throws, so a faulted channel is aborted and a healthy one
        /// closed gracefully. The com field stays set after either.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                    ((IClientChannel)this.com).Abort();
                else
                    ((IClientChannel)this.com).Close();
            }
        }

        #region Metodos Midas.IAppServer

        /// <summary>
        /// Applies a client delta on the server. A broken connection reconnects and sends the delta
        /// once more; a timeout does not.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var resul = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a
                // Variant null instead of an empty reference.
                return (resul == null) ? DBNull.Value : resul;
            }
            catch (FaultException exc)
            {
                 // FaultException derives from CommunicationException, so this catch must come
                 // first: a fault reported by the server is passed on as text and never triggers a
                 // reconnect.
                 throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // InicializaServer throws a COMException if the relogin returns 1; otherwise the
                // call is repeated once. An exception from the repeated call is thrown from inside
                // this catch block, so the catches after it do not wrap it.
                InicializaServer();
                var resul = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (resul == null) ? DBNull.Value : resul;
            }
            catch (TimeoutException exc)
            {
                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                // Anything else, such as a cast error or a null channel, reaches COM as a
                // COMException whose text starts with the exception's type name.
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Fetches records from a provider. Params is shaped before sending: DBNull becomes {""}, a
        /// single value such as 7 becomes {7}, null becomes {null}, and an object array is sent as
        /// it is; a null CommandText becomes an empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            //Encierra los parametros del usuario estandar en un array de objetos
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] parametros;

            if (Params is Object[] && !(Params is DBNull))
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                var resul = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // After a call the caller's Params is set to an empty string; whatever the server
                // wrote back into parametros is not handed to the caller.
                Params = "";
                return resul;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var resul = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resul;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and runs the read again,
                // once.
                InicializaServer();
                var resul = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resul;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Sends Data to a provider; a DBNull Data is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            //Encierra los parametros del usuario estandar en un array de objetos
            object[] parametros;

            // The cast sits before the try, so a Data that is neither DBNull nor an object array
            // throws InvalidCastException outside the handlers below; a null passes through as a
            // null array.
            if (!(Data is DBNull))
                parametros = (object[])Data;
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Repeated once on the new channel; a timeout, by contrast, is only reported.
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Lists the provider names, retrying once after a broken connection and reporting a
        /// timeout with the inactivity message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Asks a provider for its parameters; OwnerData travels to the server and back by
        /// reference.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Row request for a provider; RequestType and Row go to the server unchanged, and
        /// OwnerData is passed by reference.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Runs a command on a provider. Unlike the other IAppServer calls, a broken connection is
        /// not retried and is reported at once with the exception's own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }
        #endregion
        
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failed login replaces the data
                // that InicializaServer will replay.
                g_data_in = p_data_in;
                // The COM caller must pass an object array; anything else throws
                // InvalidCastException, which the last catch turns into a COMException.
                object[] p_arrDataIn = (object[])p_data_in;
                object[] p_arrPDataOut;

                int resul = com.ProgramLogin(p_arrDataIn, out p_arrPDataOut,out p_txtError);

                p_data_out = p_arrPDataOut;

                return resul;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // Connection failures and timeouts are reported in-band, not thrown: the result is
                // 0, p_data_out is 0 and p_txtError holds the exception text.
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch(TimeoutException exc){
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.Message);
            }
        }

        /// <summary>
        /// Sends a generic request and returns the server's result and output array. A DBNull input
        /// is sent as {""}; any other input must be an object array.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            //Encierra los parametros del usuario estandar en un array de objetos
            object[] parametros;

            if (pDataIN is DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            } 
            else
                parametros = (object[])pDataIN;

            try
            {
                object[] p_arrPDataOut;
                int resul = com.Generic(parametros, out p_arrPDataOut);
                pDataOUT = p_arrPDataOut;
                return resul;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // No reconnect here: a broken connection is reported with the inactivity message,
                // which asks the user to log in again.
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. From here on the error text puts two spaces between
        /// the type name and the message, for example the timeout type name followed by two spaces
        /// and the inactivity text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Sends a program code to the server. Every failure becomes a COMException and none is
        /// retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array; the server's output array comes back through
        /// pDataOUT as a plain object.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] p_arrPDataIn = (object[])pArrPrograma;
                object[] p_arrPDataOut;

                com.BuscarPathProgramaArreglo(p_arrPDataIn, pStParams, pStTipUsua,pStCodUsua,out p_arrPDataOut);

                pDataOUT = p_arrPDataOut;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the server's integer result for the given object array, with no reconnect on
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p_arrPDataIn = (object[])pDataIN;

                int resul = com.GenerarRMT(p_arrPDataIn);

                return resul;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Passes an object array to the server and returns nothing; failures are reported, not
        /// retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p_arrPDataIn = (object[])pDataIN;

                com.AsignaEmpresa(p_arrPDataIn);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Sends a request and returns the server's result code, output array and error text. A
        /// broken connection reconnects and repeats the call once; a timeout does not.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_arrPDataIn = (object[])pDataIN;
                object[] p_arrPDataOut;

                int resul = com.EjecutarSQL(p_arrPDataIn, out p_arrPDataOut, out pStError);

                pDataOUT = p_arrPDataOut;

                return resul;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // The input is cast again after reconnecting because the variables of the try
                // block are out of scope in this catch.
                InicializaServer();

                object[] p_arrPDataIn = (object[])pDataIN;
                object[] p_arrPDataOut;

                int resul = com.EjecutarSQL(p_arrPDataIn, out p_arrPDataOut, out pStError);

                pDataOUT = p_arrPDataOut;

                return resul;
            }
            catch (TimeoutException exc)
            {
                // The server may still have run the statement, so it is not run again.
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        
        /// <summary>
        /// Sends a processing request and returns the server's result code, output array and error
        /// text.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] p_arrPDataIn = (object[])pDataIn;
                object[] p_arrPDataOut;

                int resul = com.Procesar(p_arrPDataIn, out p_arrPDataOut, out pStError);

                pDataOut = p_arrPDataOut;

                return resul;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // As in ProgramLogin, connection failures and timeouts do not throw: the result is
                // 0, pDataOut is 0 and pStError holds the text. No reconnect is attempted.
                pDataOut = 0;
                pStError = exc.Message;
                return 0;
            }
            catch (TimeoutException exc)
            {
                pDataOut = 0;
                pStError = exc.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }


        /// <summary>
        /// Both a broken connection and a timeout reconnect and repeat the call once, as in
        /// AS_GetRecords.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] p_arrPDataIn = (object[])pDataIn;
                object[] p_arrPDataOut;

                int resul = com.Progreso(p_arrPDataIn, out p_arrPDataOut, out pStError);

                pDataOut = p_arrPDataOut;

                return resul;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object[] p_arrPDataIn = (object[])pDataIn;
                object[] p_arrPDataOut;

                int resul = com.Progreso(p_arrPDataIn, out p_arrPDataOut, out pStError);

                pDataOut = p_arrPDataOut;

                return resul;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] p_arrPDataIn = (object[])pDataIn;
                object[] p_arrPDataOut;

                int resul = com.Progreso(p_arrPDataIn, out p_arrPDataOut, out pStError);

                pDataOut = p_arrPDataOut;

                return resul;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }
    }


    /// <summary>
    /// COM-visible interface for the calls beyond Midas.IAppServer. Its Guid fixes the identity COM
    /// clients bind to, and its member order sets the layout they call through, so changing members
    /// or their order changes what clients see.
    /// </summary>
    [Guid("02F23CD0-2D91-4470-953C-AE0B7C117CC7")]
    [ComVisible(true)]
    public interface IKNmPovar
    {    
        /// <summary>
        /// Must be called first: it opens the channel every other member uses.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);

        /// <summary>
        /// Call after Set_Appserver; the input given here is what every later reconnect replays.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int Procesar(object pDataIn, out object pDataOut, out string pStError);

        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
