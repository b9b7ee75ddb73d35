using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmPovarBD;
using Xunit;

namespace KNmPovarBD.Tests
{
    /// <summary>
    /// Drives KNmPovar as the client application does, against the stand-in server opened in this
    /// process on a free loopback port.
    /// </summary>
    public class KNmPovarTests : IDisposable
    {
        /// <summary>
        /// Kept for the whole instance so that RestartServer can reopen the host on the same
        /// address the client was given.
        /// </summary>
        private readonly int port;
        /// <summary>
        /// Not readonly, because RestartServer replaces it with a new host.
        /// </summary>
        private ServiceHost host;
        private readonly KNmPovar povar;

        public KNmPovarTests()
        {
            // Binding to port 0 lets the OS choose a free loopback port. The listener is then
            // stopped so the host can take that port; another process could grab it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The host must be listening before Connect, because ProgramLogin goes to the server.
            host = KNmPovarWCF.KNmPovarWCF.Open(port);
            povar = Connect("secreta");
        }

        public void Dispose()
        {
            // Abort closes at once instead of waiting for open sessions, such as the extra clients
            // in LostConnection_NotRetried, which are never disposed.
            host.Abort();
        }

        private KNmPovar Connect(string clave)
        {
            var cliente = new KNmPovar();
            cliente.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            // The login result is not checked here. The facts that depend on it assert on later
            // calls instead.
            cliente.ProgramLogin(new object[] { "ana", clave }, out dataOut, out error);
            return cliente;
        }

        private void RestartServer()
        {
            // The reopened host starts with fresh per-session state, so the client's old session,
            // along with its usuario and empresa, is gone.
            host.Close();
            host = KNmPovarWCF.KNmPovarWCF.Open(port);
        }

        [Fact]
        public void ProgramLogin_ReturnsServerAnswer()
        {
            object dataOut;
            string error;
            Assert.Equal(0, povar.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);

            // The stub rejects the empty password with 1 and this text. It leaves the earlier
            // login of this session in place.
            Assert.Equal(1, povar.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAsArray()
        {
            Midas.IAppServer appServer = povar;
            Func<object, string> leer = parametros =>
            {
                int recsOut;
                object ownerData = null;
                // Example: {"2026","Bogota"} is joined as "2026,Bogota" with RecsOut 2. A scalar 7
                // arrives as a one-element array, giving "7" and RecsOut 1. DBNull also arrives as
                // one element, and that element prints as empty.
                var registros = (byte[])appServer.AS_GetRecords("dspClientes", -1, out recsOut, 0, "select * from clientes", ref parametros, ref ownerData);
                // The fact expects the ref value to come back as "", not as the stub's one-element
                // array holding RecsOut.
                Assert.Equal("", parametros);
                return recsOut + " " + Encoding.UTF8.GetString(registros);
            };

            Assert.Equal("2 dspClientes|select * from clientes|2026,Bogota", leer(new object[] { "2026", "Bogota" }));
            Assert.Equal("1 dspClientes|select * from clientes|7", leer(7));
            Assert.Equal("1 dspClientes|select * from clientes|", leer(DBNull.Value));
        }

        [Fact]
        public void AS_ApplyUpdates_NullAnswerBecomesDBNull()
        {
            int errorCount;
            object ownerData = "x";
            // The stub returns null, but the caller is expected to see DBNull.Value. The
            // three-byte delta gives "dspClientes:3" in ownerData.
            Assert.Equal(DBNull.Value, povar.AS_ApplyUpdates("dspClientes", new byte[] { 1, 2, 3 }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("dspClientes:3", ownerData);

            // Mono reports the first call after the server went away as a timeout, which is not
            // retried: the server may already have applied the delta.
            RestartServer();
            var exc = Assert.Throws<COMException>(() => povar.AS_ApplyUpdates("dspClientes", new byte[] { 1 }, -1, out errorCount, ref ownerData));
            Assert.Contains("El tiempo de inactividad ha sido superado", exc.Message);
        }

        [Fact]
        public void AS_GetParams_And_AS_GetProviderNames()
        {
            object ownerData = "o";
            // AS_GetParams returns the provider name and leaves ownerData as it was. It also
            // records the provider, so the provider list in this fresh session holds only
            // "dspClientes".
            Assert.Equal("dspClientes", povar.AS_GetParams("dspClientes", ref ownerData));
            Assert.Equal("o", ownerData);
            Assert.Equal("dspClientes", povar.AS_GetProviderNames());
        }

        [Fact]
        public void AS_DataRequest_And_AS_RowRequest()
        {
            // The array is joined as "a,1". DBNull is expected to reach the stub as something that
            // joins to an empty string.
            Assert.Equal("a,1", povar.AS_DataRequest("dspClientes", new object[] { "a", 1 }));
            Assert.Equal("", povar.AS_DataRequest("dspClientes", DBNull.Value));

            object ownerData = null;
            // The stub joins provider, request type and row, in that order.
            Assert.Equal("dspClientes,2,fila", povar.AS_RowRequest("dspClientes", "fila", 2, ref ownerData));
        }

        [Fact]
        public void AS_Execute_ReturnsParamsAndOwnerDataFromServer()
        {
            object parametros = "p";
            object ownerData = "o";
            // The stub puts CommandText in front of both ref values, so "cmd:" + "p" gives
            // "cmd:p".
            povar.AS_Execute("dspClientes", "cmd:", ref parametros, ref ownerData);
            Assert.Equal("cmd:p", parametros);
            Assert.Equal("cmd:o", ownerData);
        }

        [Fact]
        public void Generic_SendsDBNullAsEmptyString()
        {
            object dataOut;
            // Eco returns the element count and puts the session's user first. So {"ana",""} shows
            // that DBNull is sent as a one-element array holding an empty string.
            Assert.Equal(1, povar.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            // The server runs in this process, so its DateTime.Now is within a minute of the
            // test's clock.
            Assert.InRange(povar.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramPathsAndExits()
        {
            // Sets empresa for this session. BuscarPathProgramaArreglo then builds one path per
            // program as empresa/programa/params/tipo/codigo.
            povar.AsignaEmpresa(new object[] { "EMP01" });
            object dataOut;
            povar.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "p", "A", "U1", out dataOut);
            Assert.Equal(new object[] { "EMP01/NM001/p/A/U1", "EMP01/NM002/p/A/U1" }, (object[])dataOut);

            // The stub's FaultException is expected to reach the caller as a COMException that
            // carries the fault text.
            var exc = Assert.Throws<COMException>(() => povar.ActualizarSalidas(""));
            Assert.Contains("El codigo de programa es obligatorio", exc.Message);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerAnswer()
        {
            // The stub answers with the element count.
            Assert.Equal(2, povar.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsServerAnswer()
        {
            object dataOut;
            string error;
            // Eco returns 1 for one element and puts "ana" in front of the statement.
            Assert.Equal(1, povar.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "select 1" }, (object[])dataOut);
            Assert.Equal("", error);

            // As with AS_ApplyUpdates, a statement that timed out is not run again.
            RestartServer();
            var exc = Assert.Throws<COMException>(() => povar.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", exc.Message);
        }

        [Fact]
        public void Procesar_ThenProgreso()
        {
            object dataOut;
            string error;
            Assert.Equal(1, povar.Procesar(new object[] { "NM001" }, out dataOut, out error));
            // Both calls share one session. dataOut holds only the answer to the second call.
            Assert.Equal(1, povar.Progreso(new object[] { "NM001" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "NM001" }, (object[])dataOut);
        }

        [Fact]
        public void LostSession_RetryReplaysLogin()
        {
            object dataOut;
            string error;
            // The restart drops the session. The fact still expects the normal answer, which means
            // the client logs in again with the stored "ana"/"secreta" and repeats the call.
            RestartServer();
            Assert.Equal(1, povar.Progreso(new object[] { "NM001" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "NM001" }, (object[])dataOut);

            // The login with an empty password fails, but the fact expects it to replace the
            // stored credentials. After the next restart, the replayed login therefore fails and
            // its error text becomes the COMException message.
            povar.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error);
            RestartServer();
            var exc = Assert.Throws<COMException>(() => povar.Progreso(new object[] { "NM001" }, out dataOut, out error));
            Assert.Equal("Usuario y clave son obligatorios", exc.Message);
        }

        [Fact]
        public void LostConnection_NotRetried()
        {
            KNmPovar login = Connect("secreta"), proceso = Connect("secreta");
            // Nothing is reopened, so all three clients lose their server.
            host.Close();

            var exc = Assert.Throws<COMException>(() => povar.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", exc.Message);
            povar.Dispose();

            object dataOut;
            string error;
            Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            // Login and Procesar are expected to return 0 with a non-empty error text, not to
            // throw.
            Assert.NotEmpty(error);
            Assert.Equal(0, proceso.Procesar(new object[] { "NM001" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void InputNotArray_Throws()
        {
            object dataOut;
            string error;
            // A string where an array is expected gives COMException for EjecutarSQL but
            // InvalidCastException for AS_DataRequest.
            Assert.Throws<COMException>(() => povar.EjecutarSQL("select 1", out dataOut, out error));
            Assert.Throws<InvalidCastException>(() => povar.AS_DataRequest("dspClientes", "a"));
        }
    }
}
