/*
 * Runs the KBiGruim bridge against an in-process KBiGruimService over net.tcp and checks what each
 * bridge call returns or throws. ServerFixture opens one host on a free loopback port that every
 * test of KBiGruimTests shares. Because the service keeps its providers in a static field, rows
 * survive across tests, so each test writes to its own provider name. Bridge only points the
 * bridge at the server; Connect also logs in, because every shown service call except ProgramLogin
 * faults without a login. ReplyLost swaps in a proxy that loses a reply, to test calls the server
 * ran but the bridge saw fail.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Text;
using KBiGruimServer;
using Xunit;

namespace KBiGruimBD.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Chosen when the fixture is built, before the host opens; the test class reads it to
        /// build its bridges.
        /// </summary>
        public readonly int Port = FreePort();
        readonly ServiceHost host;

        public ServerFixture()
        {
            host = KBiGruimService.Open(Port, "KBiGruim");
        }

        /// <summary>
        /// Binding to port 0 makes the system assign a free port. The listener reads which port it
        /// got and releases it, so the caller can open its host there.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Abort closes the host at once, without waiting for open sessions to end.
            host.Abort();
        }
    }

    // Passes the bridge's calls on to its channel, but loses the reply of the first one, as when a
    // call times out after the server has run it.
    sealed class ReplyLost : RealProxy, IRemotingTypeInfo
    {
        /// <summary>
        /// The bridge's own channel; every call is still run on it.
        /// </summary>
        readonly object channel;
        /// <summary>
        /// False until the first call has gone through. That first call's reply is the one
        /// replaced.
        /// </summary>
        bool lost;

        ReplyLost(object channel) : base(typeof(ServiceReference.IKBiGruimWCF))
        {
            this.channel = channel;
        }

        public string TypeName { get; set; }

        /// <summary>
        /// Answering yes for every type lets the transparent proxy pass any cast the bridge makes
        /// on its channel field.
        /// </summary>
        public bool CanCastTo(Type type, object o)
        {
            return true;
        }

        /// <summary>
        /// The call runs on the real channel first, so the server applies it either way.
        /// MethodBase.Invoke writes out and ref values back into args, and the normal reply hands
        /// those on as out arguments. Only the first call gets a TimeoutException instead of its
        /// result.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            object result = call.MethodBase.Invoke(channel, args);
            if (lost)
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            lost = true;
            return new ReturnMessage(new TimeoutException(), call);
        }

        /// <summary>
        /// Reads and replaces the bridge's private field com by reflection, so every later bridge
        /// call goes through the proxy. The string must match KBiGruim's field name.
        /// </summary>
        public static void Into(KBiGruim bridge)
        {
            FieldInfo com = typeof(KBiGruim).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            com.SetValue(bridge, new ReplyLost(com.GetValue(bridge)).GetTransparentProxy());
        }
    }

    public class KBiGruimTests : IClassFixture<ServerFixture>
    {
        readonly int port;

        public KBiGruimTests(ServerFixture server)
        {
            port = server.Port;
        }

        static KBiGruim Bridge(int port)
        {
            var bridge = new KBiGruim();
            bridge.Set_Appserver("localhost:" + port, "KBiGruim");
            return bridge;
        }

        /// <summary>
        /// Asserts that the login succeeds, so a test needing a session fails here rather than on a
        /// later call.
        /// </summary>
        static KBiGruim Connect(int port)
        {
            var bridge = Bridge(port);
            object data;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "usuario" }, out data, out error));
            return bridge;
        }

        static byte[] Packet(string rows)
        {
            return Encoding.UTF8.GetBytes(rows);
        }

        static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        /// <summary>
        /// The test expects that, with no server set, the failure reaches the caller as a
        /// COMException whose message begins with the full name of the .NET exception type.
        /// </summary>
        [Fact]
        public void CallBeforeSetAppserverIsCOMException()
        {
            var bridge = new KBiGruim();
            var ex = Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
            Assert.StartsWith(typeof(System.NullReferenceException).FullName, ex.Message);
        }

        [Fact]
        public void ProgramLoginAnswersLoginAndDateOrError()
        {
            var bridge = Bridge(port);
            object data;
            string error;
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "" }, out data, out error));
            Assert.Equal("Falta el login", error);
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "usuario" }, out data, out error));
            Assert.Equal("usuario", ((object[])data)[0]);
            Assert.IsType<DateTime>(((object[])data)[1]);
        }

        /// <summary>
        /// The service's fault reason text is expected to become the whole COMException message.
        /// </summary>
        [Fact]
        public void CallBeforeLoginCarriesTheFaultReason()
        {
            var bridge = Bridge(port);
            var ex = Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
            Assert.Equal("No se ha realizado el login", ex.Message);
        }

        [Fact]
        public void AppliedRowsComeBackFromGetRecords()
        {
            var bridge = Connect(port);
            object owner = null;
            int errors;
            // The service returns null here, yet the bridge is expected to give back DBNull.Value.
            // The params passed in as DBNull are expected to come back as an empty string.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("records", Packet("uno\ndos"), 0, out errors, ref owner));
            object param = DBNull.Value;
            int recs;
            Assert.Equal("uno", Text(bridge.AS_GetRecords("records", 1, out recs, 0, null, ref param, ref owner)));
            Assert.Equal(1, recs);
            Assert.Equal("", param);

            // This update reaches the server but its reply is lost. The bridge must report it and
            // not send it again, because a second send would succeed through the proxy and store
            // tres twice.
            ReplyLost.Into(bridge);
            Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("records", Packet("tres"), 0, out errors, ref owner));
            Assert.Equal("uno\ndos\ntres", Text(bridge.AS_GetRecords("records", -1, out recs, 0, null, ref param, ref owner)));
        }

        [Fact]
        public void ProviderCallsWorkOnTheAppliedRows()
        {
            var bridge = Connect(port);
            object owner = null;
            int errors;
            // With alfa, beta, beta stored: index 1 is the first beta, index 3 is past the end,
            // and lf matches only alfa.
            bridge.AS_ApplyUpdates("rows", Packet("alfa\nbeta\nbeta"), 0, out errors, ref owner);
            Assert.Contains("rows", ((string)bridge.AS_GetProviderNames()).Split(','));
            Assert.Equal(3, bridge.AS_GetParams("rows", ref owner));
            Assert.Equal("beta", bridge.AS_RowRequest("rows", 1, 0, ref owner));
            Assert.Throws<COMException>(() => bridge.AS_RowRequest("rows", 3, 0, ref owner));
            Assert.Equal("alfa", Text(bridge.AS_DataRequest("rows", new object[] { "lf" })));
            // DBNull as Data is expected to match every row.
            Assert.Equal("alfa\nbeta\nbeta", Text(bridge.AS_DataRequest("rows", DBNull.Value)));
            object param = null;
            // Removing beta drops two rows; the count comes back through owner, leaving one row.
            bridge.AS_Execute("rows", "beta", ref param, ref owner);
            Assert.Equal(2, owner);
            Assert.Equal(1, bridge.AS_GetParams("rows", ref owner));
        }

        [Fact]
        public void EjecutarSQLFillsTheContextThatGenericReads()
        {
            var bridge = Connect(port);
            object data;
            string error;
            // The context belongs to this session, so other tests' keys don't show up here.
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "A=1", "B=2" }, out data, out error));
            Assert.Equal(new object[] { "A=1", "B=2" }, data);
            // An element without = answers 1, with an error naming it.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "C" }, out data, out error));
            Assert.Contains("C", error);
            // Generic answers 1 only when every asked key is in the context, and 0 when any is
            // missing.
            Assert.Equal(1, bridge.Generic(new object[] { "B" }, out data));
            Assert.Equal(new object[] { "B=2" }, data);
            Assert.Equal(0, bridge.Generic(new object[] { "Z" }, out data));

            // A lost reply on EjecutarSQL is reported as a COMException as well.
            ReplyLost.Into(bridge);
            Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "A=1" }, out data, out error));
        }

        [Fact]
        public void ContextCallsAreReadBackThroughGeneric()
        {
            var bridge = Connect(port);
            bridge.AsignaEmpresa(new object[] { "01" });
            bridge.ActualizarSalidas("PROG");
            // An empty array answers 1 and sets nothing, so RMT ends up holding only a,b.
            Assert.Equal(1, bridge.GenerarRMT(new object[0]));
            Assert.Equal(0, bridge.GenerarRMT(new object[] { "a", "b" }));
            object data;
            Assert.Equal(1, bridge.Generic(new object[] { "EMPRESA", "SALIDA", "RMT" }, out data));
            Assert.Equal(new object[] { "EMPRESA=01", "SALIDA=PROG", "RMT=a,b" }, data);
        }

        [Fact]
        public void ServerAnswersProgramPathAndDate()
        {
            var bridge = Connect(port);
            object data;
            bridge.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "", "", "", out data);
            string folder = Path.GetDirectoryName(typeof(KBiGruimService).Assembly.Location);
            Assert.Equal(Path.Combine(folder, "NOMINA.exe"), ((object[])data)[0]);
            // The server date only has to fall within a minute of the test's clock.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void LostConnectionIsRebuiltOrReported()
        {
            // Uses its own host on its own port, because aborting and reopening it would break the
            // shared fixture's sessions.
            int ownPort = ServerFixture.FreePort();
            var host = KBiGruimService.Open(ownPort, "KBiGruim");
            var bridge = Connect(ownPort);
            object owner = null;
            int errors;
            bridge.AS_ApplyUpdates("restart", Packet("fila"), 0, out errors, ref owner);

            // The restarted host's new sessions have no login, yet the next call succeeds. So the
            // bridge is expected to rebuild its channel and log in again. The row survives because
            // providers is static in the service.
            host.Abort();
            host = KBiGruimService.Open(ownPort, "KBiGruim");
            object param = DBNull.Value;
            int recs;
            Assert.Equal("fila", Text(bridge.AS_GetRecords("restart", -1, out recs, 0, "", ref param, ref owner)));

            // After a second restart, the test expects the first bridge to report the inactivity
            // message instead of reconnecting, and the second bridge's login to answer 1.
            var other = Connect(ownPort);
            host.Abort();
            host = KBiGruimService.Open(ownPort, "KBiGruim");
            var ex = Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            object data;
            string error;
            Assert.Equal(1, other.ProgramLogin(new object[] { "usuario" }, out data, out error));
            host.Abort();
        }

        [Fact]
        public void CallAfterDisposeIsCOMException()
        {
            var bridge = Connect(port);
            bridge.Dispose();
            // After Dispose, any call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }
    }
}
