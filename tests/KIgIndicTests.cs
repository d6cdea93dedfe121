using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KIgIndicBD.Tests
{
    /// <summary>
    /// Each test uses KIgIndic as the COM client does, against the stand-in application server hosted on a
    /// free localhost port. Every client makes a call before the server is aborted: Mono's listener fails
    /// when it is stopped while it still accepts a connection.
    /// </summary>
    public class KIgIndicTests : IDisposable
    {
        const string Service = "KIgIndicWCF";
        const string NotLoggedIn = "La sesion no ha iniciado: llame ProgramLogin primero";
        const string Refused = "Usuario vacio: ingreso rechazado";
        /// <summary>
        /// Matched against the message of calls that do not retry after a restart.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly string address;
        ServiceHost host;

        public KIgIndicTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            address = "net.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            host = Program.Host(address, Service);
        }

        public void Dispose()
        {
            // Abort drops open sessions immediately instead of waiting for them to close.
            host.Abort();
        }

        /// <summary>A client connected to the stand-in and, unless user is null, logged in as user.</summary>
        KIgIndic Connect(string user)
        {
            KIgIndic client = new KIgIndic();
            client.Set_Appserver(address, Service);
            object data;
            string error;
            // The login result is ignored: Connect("") yields a client whose login was refused
            // with code 1, and Connect(null) one that never logged in.
            if (user != null) { client.ProgramLogin(new object[] { user, "clave" }, out data, out error); }
            return client;
        }

        /// <summary>The application server goes away and comes back: the clients' sessions are gone.</summary>
        void RestartServer()
        {
            // A new host has new per-session instances whose user is null, so existing client
            // channels lose their logged-in session.
            host.Abort();
            host = Program.Host(address, Service);
        }

        /// <summary>What the stand-in writes to the console while call runs.</summary>
        static string ServerLog(Action call)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try { call(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        [Fact]
        public void SetAppserverJoinsAddressAndServiceAndDisposeClosesTheChannel()
        {
            KIgIndic client = new KIgIndic();
            // The address is given first without and then with its trailing slash, and the test
            // expects a login to succeed in both cases.
            client.Set_Appserver(address.TrimEnd('/'), Service);
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out data, out error));
            // Reads the private field "com" to keep the channel that the second Set_Appserver
            // replaces, then checks that the old channel was closed rather than left open.
            IClientChannel previous = (IClientChannel)typeof(KIgIndic).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            client.Set_Appserver(address, Service);
            Assert.Equal(CommunicationState.Closed, previous.State);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out data, out error));
            client.Dispose();
            // After Dispose the call is expected to fail with a COMException whose message begins
            // with the inner exception's type name.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => client.Generic(new object[0], out data)).Message);
        }

        [Fact]
        public void ProgramLoginReturnsTheServersCodeDataAndText()
        {
            KIgIndic client = Connect(null);
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(new object[] { "ana", 2 }, data);
            Assert.Equal("", error);
            // An empty name is refused with code 1 and the refusal text in error.
            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out data, out error));
            Assert.Equal(Refused, error);
        }

        [Fact]
        public void ProgramLoginReturnsZeroWithTheTextWhenTheServerIsGone()
        {
            // The server is aborted, and the test expects the lost server to show as return code 0
            // with data 0 and a non-empty error, not as an exception.
            KIgIndic client = Connect("");
            host.Abort();
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out data, out error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void GenericSendsItsInputAndDBNullAsAnEmptyString()
        {
            KIgIndic client = Connect("ana");
            object data;
            Assert.Equal(2, client.Generic(new object[] { "a", 1 }, out data));
            Assert.Equal(new object[] { "ana", "a", 1 }, data);
            Assert.Equal(1, client.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "ana", "" }, data);
        }

        [Fact]
        public void BuscarFechaServidorAnswersTheServersClock()
        {
            // Server and test share a machine clock; the one-minute margin leaves room for the
            // time the call takes.
            Assert.InRange(Connect("ana").BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasSendsTheProgram()
        {
            KIgIndic client = Connect("ana");
            Assert.Contains("ana ActualizarSalidas: NOM001", ServerLog(() => client.ActualizarSalidas("NOM001")));
        }

        [Fact]
        public void BuscarPathProgramaArregloAnswersThePaths()
        {
            object paths;
            Connect("ana").BuscarPathProgramaArreglo(new object[] { "NOM001" }, "p=1", "A", "ana", out paths);
            // The path is built as "A" + "/" + "ana" + "/" + "NOM001" + "?p=1" + "&usuario=" +
            // "ana".
            Assert.Equal(new object[] { "A/ana/NOM001?p=1&usuario=ana" }, paths);
        }

        [Fact]
        public void GenerarRMTReturnsTheServersAnswer()
        {
            Assert.Equal(3, Connect("ana").GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresaSendsTheCompany()
        {
            KIgIndic client = Connect("ana");
            Assert.Contains("ana AsignaEmpresa: EMP01", ServerLog(() => client.AsignaEmpresa(new object[] { "EMP01" })));
        }

        [Fact]
        public void EjecutarSQLReturnsTheServersAnswer()
        {
            object data;
            string error;
            // The return value 2 is the number of elements sent; data echoes them after the
            // session user.
            Assert.Equal(2, Connect("ana").EjecutarSQL(new object[] { "SELECT 1 FROM dual WHERE a = :1", 5 }, out data, out error));
            Assert.Equal(new object[] { "ana", "SELECT 1 FROM dual WHERE a = :1", 5 }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetProviderNamesAndAS_GetParamsAnswerTheProviders()
        {
            KIgIndic client = Connect("ana");
            Assert.Equal("dspEmpleados;dspNomina", client.AS_GetProviderNames());
            object owner = "o";
            Assert.Equal(new object[] { "ana", "dspNomina", "o" }, client.AS_GetParams("dspNomina", ref owner));
        }

        [Fact]
        public void AS_GetRecordsSendsItsInputAndResetsParams()
        {
            int count;
            object parameters = new object[] { 7, "x" }, owner = null;
            // The echo order is user, provider, command text, Count, Options, then each element of
            // Params; count is Params.Length, 2, and the test expects Params to come back as "".
            Assert.Equal(new object[] { "ana", "p", "SELECT *", 10, 0, 7, "x" }, Connect("ana").AS_GetRecords("p", 10, out count, 0, "SELECT *", ref parameters, ref owner));
            Assert.Equal(2, count);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_GetRecordsSendsNullTextAsEmptyAndWrapsDBNullAndOtherParams()
        {
            KIgIndic client = Connect("ana");
            int count;
            object parameters = DBNull.Value, owner = null;
            // Null command text is expected to arrive as "", and DBNull params as the one-element
            // array { "" }; a scalar 5 is expected to be sent as { 5 }.
            Assert.Equal(new object[] { "ana", "p", "", -1, 0, "" }, client.AS_GetRecords("p", -1, out count, 0, null, ref parameters, ref owner));
            parameters = 5;
            Assert.Equal(new object[] { "ana", "p", "", -1, 0, 5 }, client.AS_GetRecords("p", -1, out count, 0, null, ref parameters, ref owner));
        }

        [Fact]
        public void AS_DataRequestAndAS_RowRequestSendTheirData()
        {
            KIgIndic client = Connect("ana");
            Assert.Equal(new object[] { "ana", "p", "a" }, client.AS_DataRequest("p", new object[] { "a" }));
            // DBNull data is expected to be sent as { "" }, as in Generic.
            Assert.Equal(new object[] { "ana", "p", "" }, client.AS_DataRequest("p", DBNull.Value));
            object owner = null;
            Assert.Equal(new object[] { "ana", "p", "fila", 2 }, client.AS_RowRequest("p", "fila", 2, ref owner));
        }

        [Fact]
        public void AS_ApplyUpdatesReturnsTheResultAndNullAsDBNull()
        {
            KIgIndic client = Connect("ana");
            int errors;
            object owner = null;
            Assert.Equal(new object[] { "d" }, client.AS_ApplyUpdates("p", new object[] { "d" }, -1, out errors, ref owner));
            Assert.Equal("p", owner);
            Assert.Same(DBNull.Value, client.AS_ApplyUpdates("p", null, -1, out errors, ref owner));
        }

        [Fact]
        public void AS_ExecuteSendsTheCommand()
        {
            KIgIndic client = Connect("ana");
            object parameters = new object[] { 1 }, owner = null;
            // Only the first two logged values are checked.
            Assert.Contains("ana AS_Execute: p, DELETE x", ServerLog(() => client.AS_Execute("p", "DELETE x", ref parameters, ref owner)));
        }

        [Fact]
        public void AServerFaultBecomesACOMExceptionWithItsText()
        {
            KIgIndic client = Connect(null);
            object data;
            // A fault from a session that never logged in is expected as a COMException whose
            // message is exactly the server's text, with no exception type name before it.
            Assert.Equal(NotLoggedIn, Assert.Throws<COMException>(() => client.Generic(new object[] { "x" }, out data)).Message);
            Assert.Equal(NotLoggedIn, Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void CastsOutsideTheTryAreNotWrapped()
        {
            KIgIndic client = Connect("ana");
            object data;
            // For these two calls the cast error is expected to escape as InvalidCastException
            // itself, while BuscarPathProgramaArreglo is expected to wrap it in a COMException
            // that starts with the type name and two spaces.
            Assert.Throws<InvalidCastException>(() => client.Generic("x", out data));
            Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("p", "x"));
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => client.BuscarPathProgramaArreglo("x", "", "", "", out data)).Message);
        }

        [Fact]
        public void CallsThatRetryReconnectAndReplayTheLogin()
        {
            KIgIndic client = Connect("ana");
            RestartServer();
            int count;
            object parameters = new object[0], owner = null;
            // The restarted server has no user in the session, yet "ana" is echoed, showing that
            // the client logged in again and repeated the call; the second restart checks the same
            // for EjecutarSQL.
            Assert.Equal(new object[] { "ana", "p", "c", 1, 0 }, client.AS_GetRecords("p", 1, out count, 0, "c", ref parameters, ref owner));
            RestartServer();
            object data;
            string error;
            Assert.Equal(1, client.EjecutarSQL(new object[] { "s" }, out data, out error));
            Assert.Equal(new object[] { "ana", "s" }, data);
        }

        [Fact]
        public void CallsThatDoNotRetryReportTheInactivityText()
        {
            // Two clients, so each checked call is the first on its own channel after the restart.
            KIgIndic generic = Connect("ana"), fecha = Connect("ana");
            RestartServer();
            object data;
            // The two messages differ in form: Generic's type name runs straight into the text,
            // while BuscarFechaServidor's has two spaces between them.
            Assert.Matches("^System\\.[A-Za-z.]+Exception" + Inactivity + "$", Assert.Throws<COMException>(() => generic.Generic(new object[0], out data)).Message);
            Assert.Matches("^System\\.[A-Za-z.]+Exception  " + Inactivity + "$", Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void AReloginAnsweredWithOneIsRaisedWithTheServersText()
        {
            // This client's login was refused; after the restart the repeated login gets code 1
            // again, and the call is expected to raise the server's refusal text alone.
            KIgIndic client = Connect("");
            RestartServer();
            object data;
            string error;
            Assert.Equal(Refused, Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "s" }, out data, out error)).Message);
        }
    }
}
