/*
 * Runs xUnit tests that drive AppServerComWrapper against AppServerService, hosted on a free
 * loopback port. They check login results, how values are shaped on the way to and from provider
 * and application calls, and that server faults become COMException carrying the server's text.
 * They also check what happens when a session is lost: the wrapper reconnects, logs in again and
 * retries, but a call that timed out is not sent again. Each test opens its own host, and closing
 * and reopening it on the same port is how a lost session is made. LateAppServer and WaitBriefly
 * force timeouts by making the server slower than a shortened client wait.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using AppServer;
using ComBridge.ServiceReference;
using Xunit;

namespace ComBridge.Tests
{
    /// <summary>
    /// Drives AppServerComWrapper as the COM client does, against the stand-in server on loopback.
    /// </summary>
    public class AppServerComWrapperTests
    {
        /// <summary>
        /// Binding port 0 lets the system pick a free port, which is released at once for the
        /// service host to take; another process could claim it in between.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Points a new wrapper at localhost and asserts the login result. The password is fixed,
        /// and expectedLogin 1 lets a test start from a refused login.
        /// </summary>
        private static AppServerComWrapper Connect(int port, string user, int expectedLogin = 0)
        {
            AppServerComWrapper wrapper = new AppServerComWrapper();
            wrapper.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(expectedLogin, wrapper.ProgramLogin(new object[] { user, "secret" }, out dataOut, out error));
            return wrapper;
        }

        [Fact]
        public void ProgramLogin_AcceptsRefusesAndReportsALostSession()
        {
            int port = FreePort();
            ServiceHost host = AppServerService.Open(port);
            AppServerComWrapper wrapper = new AppServerComWrapper();
            wrapper.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;

            Assert.Equal(0, wrapper.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.IsType<DateTime>(((object[])dataOut)[1]);

            // An empty user makes the stub return 1 with its text, and the test expects both to
            // pass through unchanged.
            Assert.Equal(1, wrapper.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
            Assert.Equal("Login refused: the user is empty", error);

            host.Close();
            // With the host gone, login is expected to return 0, put the integer 0 in dataOut and
            // fill error. A lost connection is reported this way, not as COMException and not as
            // refusal code 1.
            Assert.Equal(0, wrapper.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ProviderCalls_ReachTheServerAndShapeTheirValues()
        {
            int port = FreePort();
            ServiceHost host = AppServerService.Open(port);
            AppServerComWrapper wrapper = Connect(port, "ana");
            int errorCount;
            object ownerData = "";

            // The stub returns null here, and the test expects the wrapper to hand back
            // DBNull.Value. The two deltas are appended, so the provider then holds "one;two;".
            Assert.Equal(DBNull.Value, wrapper.AS_ApplyUpdates("clients", Encoding.UTF8.GetBytes("one;"), 0, out errorCount, ref ownerData));
            Assert.Equal(DBNull.Value, wrapper.AS_ApplyUpdates("clients", Encoding.UTF8.GetBytes("two;"), 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            int recsOut;
            object parameters = DBNull.Value;
            // The stub returns the whole concatenated packet, and RecsOut is its byte length:
            // "one;two;" gives 8. The stub never assigns Params, so the empty string the test
            // expects comes from the wrapper's side.
            object records = wrapper.AS_GetRecords("clients", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal("one;two;", Encoding.UTF8.GetString((byte[])records));
            Assert.Equal(8, recsOut);
            Assert.Equal("", parameters);

            Assert.Contains("clients", ((string)wrapper.AS_GetProviderNames()).Split(','));
            // DBNull gives an empty join, whereas an array arrives as its items and is joined with
            // commas.
            Assert.Equal("", wrapper.AS_DataRequest("clients", DBNull.Value));
            Assert.Equal("a,b", wrapper.AS_DataRequest("clients", new object[] { "a", "b" }));

            // The stub answers with the packet length (8 again) and puts the provider name into
            // OwnerData.
            Assert.Equal(8, wrapper.AS_GetParams("clients", ref ownerData));
            Assert.Equal("clients", ownerData);
            Assert.Equal("row", wrapper.AS_RowRequest("clients", "row", 1, ref ownerData));
            parameters = "";
            // The stub writes "command,provider" back through the ref parameter.
            wrapper.AS_Execute("clients", "refresh", ref parameters, ref ownerData);
            Assert.Equal("refresh,clients", parameters);
            host.Close();
        }

        [Fact]
        public void ApplicationCalls_ReachTheServerAndBringBackItsAnswer()
        {
            int port = FreePort();
            ServiceHost host = AppServerService.Open(port);
            AppServerComWrapper wrapper = Connect(port, "ana");
            object dataOut;
            string error;

            // AsignaEmpresa stores the company in the same per-session instance that EjecutarSQL
            // reads. The echoed user, company and SQL therefore show that both calls shared one
            // session.
            wrapper.AsignaEmpresa(new object[] { "acme" });
            Assert.Equal(0, wrapper.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "acme", "select 1" }, (object[])dataOut);
            Assert.Equal(1, wrapper.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("The SQL is empty", error);

            // DBNull reaches the server as a one-element array holding "", so the count is 1 and
            // the reversed array is that same single item.
            Assert.Equal(1, wrapper.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            // The stub returns the input count and the array reversed: {1, "b"} gives 2 and {"b",
            // 1}.
            Assert.Equal(2, wrapper.Generic(new object[] { 1, "b" }, out dataOut));
            Assert.Equal(new object[] { "b", 1 }, (object[])dataOut);

            wrapper.BuscarPathProgramaArreglo(new object[] { "nomina", "caja" }, "-a", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "nomina.exe -a", "caja.exe -a" }, (object[])dataOut);
            Assert.Equal(3, wrapper.GenerarRMT(new object[] { 1, 2, 3 }));
            wrapper.ActualizarSalidas("P01");
            // Salidas is static, so it is shared by every host and test. That is why it is read
            // under its lock and only checked with Contains.
            lock (AppServerService.Salidas) Assert.Contains("ana:P01", AppServerService.Salidas);
            // A one-minute window around the local clock is allowed, since the stub returns its
            // own DateTime.Now.
            Assert.InRange(wrapper.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            host.Close();
        }

        [Fact]
        public void ServerFaults_ReachTheCallerAsComExceptionWithTheServerText()
        {
            int port = FreePort();
            ServiceHost host = AppServerService.Open(port);
            AppServerComWrapper wrapper = Connect(port, "ana");
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = "";

            // The stub's FaultException text for an unknown provider is expected inside the
            // COMException message.
            COMException unknown = Assert.Throws<COMException>(() => wrapper.AS_GetRecords("nobody", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Contains("Unknown provider nobody", unknown.Message);
            COMException empty = Assert.Throws<COMException>(() => wrapper.AS_Execute("clients", "", ref parameters, ref ownerData));
            Assert.Contains("The command for clients is empty", empty.Message);
            host.Close();
        }

        [Fact]
        public void LostSession_ReconnectsLogsInAgainAndRetries()
        {
            int port = FreePort();
            ServiceHost host = AppServerService.Open(port);
            AppServerComWrapper wrapper = Connect(port, "luis");
            int errorCount;
            object ownerData = "";
            // The write goes into the static Providers dictionary, so it outlives the host restart
            // on the next lines even though the session does not.
            wrapper.AS_ApplyUpdates("orders", Encoding.UTF8.GetBytes("x"), 0, out errorCount, ref ownerData);
            host.Close();
            host = AppServerService.Open(port);

            int recsOut;
            object parameters = DBNull.Value;
            // The read succeeds after the restart, which means the wrapper reconnected, logged in
            // and retried. The data is there because Providers is static.
            Assert.Equal("x", Encoding.UTF8.GetString((byte[])wrapper.AS_GetRecords("orders", -1, out recsOut, 0, null, ref parameters, ref ownerData)));
            host.Close();
            host = AppServerService.Open(port);
            object dataOut;
            string error;
            // Under Mono a lost connection shows as TimeoutException: the statement is not sent again.
            Assert.Throws<COMException>(() => wrapper.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
            // After that one failure the next call works, and the session user is "luis". This
            // shows the wrapper logged in again with the credentials from Connect.
            Assert.Equal(0, wrapper.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
            Assert.Equal("luis", ((object[])dataOut)[0]);
            host.Close();
        }

        /// <summary>
        /// Does the write, then answers later than the test's client waits.
        /// </summary>
        private class LateAppServer : AppServerService, IAppServerService
        {
            /// <summary>
            /// Counts EjecutarSQL calls that reach the server. It is static because the host builds
            /// a new instance per session, and the test reads it afterwards.
            /// </summary>
            public static int Statements;

            /// <summary>
            /// Re-implementing the interface makes the host dispatch here instead of to the
            /// inherited method. The base write runs first, and only then does the 1500 ms sleep
            /// outlast the 500 ms client wait, so the data is stored even though the caller times
            /// out.
            /// </summary>
            object IAppServerService.AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                object result = AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                Thread.Sleep(1500);
                return result;
            }

            int IAppServerService.EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
            {
                Interlocked.Increment(ref Statements);
                int result = EjecutarSQL(pDataIN, out pDataOUT, out pStError);
                Thread.Sleep(1500);
                return result;
            }
        }

        /// <summary>
        /// Reads the wrapper's private field named com by reflection and shortens its
        /// OperationTimeout to 500 ms, below LateAppServer's 1500 ms sleep. Renaming that field
        /// breaks these tests.
        /// </summary>
        private static void WaitBriefly(AppServerComWrapper wrapper)
        {
            object com = typeof(AppServerComWrapper).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wrapper);
            ((IContextChannel)com).OperationTimeout = TimeSpan.FromMilliseconds(500);
        }

        [Fact]
        public void TimedOutWrite_ReconnectsButIsNotSentAgain()
        {
            int port = FreePort();
            ServiceHost host = AppServerService.Open(port, typeof(LateAppServer));
            AppServerComWrapper wrapper = Connect(port, "eva");
            int errorCount;
            object ownerData = "";

            WaitBriefly(wrapper);
            // The write times out, yet "y" is read back afterwards. So the write reached the
            // server, and the wrapper still answers calls after the timeout.
            Assert.Throws<COMException>(() => wrapper.AS_ApplyUpdates("late", Encoding.UTF8.GetBytes("y"), 0, out errorCount, ref ownerData));
            int recsOut;
            object parameters = DBNull.Value;
            Assert.Equal("y", Encoding.UTF8.GetString((byte[])wrapper.AS_GetRecords("late", -1, out recsOut, 0, null, ref parameters, ref ownerData)));

            object dataOut;
            string error;
            // Called again because the field may hold a new channel after the reconnect, which
            // would have the default timeout.
            WaitBriefly(wrapper);
            Assert.Throws<COMException>(() => wrapper.EjecutarSQL(new object[] { "insert 1" }, out dataOut, out error));
            // Only one statement reached the server, so the timed-out EjecutarSQL was not sent a
            // second time.
            Assert.Equal(1, LateAppServer.Statements);
            host.Close();
        }

        [Fact]
        public void LostSession_AfterARefusedLogin_EndsInComExceptionWithTheRefusal()
        {
            int port = FreePort();
            ServiceHost host = AppServerService.Open(port);
            // An empty user is refused with 1.
            AppServerComWrapper wrapper = Connect(port, "", 1);
            // This succeeds even though the login was refused, because the stub does not check the
            // session's login before answering.
            wrapper.AS_GetProviderNames();
            host.Close();
            host = AppServerService.Open(port);

            object dataOut;
            string error;
            // After the restart the wrapper logs in again with the same empty user. It is refused,
            // and the refusal text becomes the whole COMException message.
            COMException refused = Assert.Throws<COMException>(() => wrapper.EjecutarSQL(new object[] { "select 3" }, out dataOut, out error));
            Assert.Equal("Login refused: the user is empty", refused.Message);
            host.Close();
        }

        [Fact]
        public void Dispose_ClosesTheChannelAndAbortsOneWhoseHostIsGone()
        {
            int port = FreePort();
            ServiceHost host = AppServerService.Open(port);
            AppServerComWrapper wrapper = Connect(port, "ana");
            wrapper.Dispose();
            // Once disposed, the wrapper is expected to turn further calls into COMException.
            Assert.Throws<COMException>(() => wrapper.BuscarFechaServidor());

            AppServerComWrapper orphan = Connect(port, "ana");
            host.Close();
            // The host closes before Dispose, so the call fails. Dispose on that broken channel is
            // then expected to finish without throwing.
            Assert.Throws<COMException>(() => orphan.BuscarFechaServidor());
            orphan.Dispose();
        }
    }
}
