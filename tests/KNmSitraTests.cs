/*
 * Each test starts a KNmSitraWCFService host on a free loopback port, points its own KNmSitra at
 * it with Set_Appserver, and calls it through IKNmSitra and Midas.IAppServer. The tests check
 * return values, out and by-ref values, and the messages of the COMException that faults and
 * errors arrive as. The service refuses most calls until ProgramLogin has succeeded, so nearly
 * every test logs in first. Stored packets live in a static dictionary that outlives host restarts
 * and other tests, which is why each test stores under a fresh provider name. RestartHost ends the
 * service's sessions on the same address, and the retry tests use it to see how KNmSitra recovers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmSitraBD;
using KNmSitraBD.ServiceReference;
using KNmSitraWCF;
using Xunit;

/// <summary>
/// Drives KNmSitra as the COM client does, through IKNmSitra and Midas.IAppServer, against the
/// stand-in server hosted in-process on a loopback port of its own for each test.
/// </summary>
public class KNmSitraTests : IDisposable
{
    const string Service = "KNmSitraWCF";
    readonly string address;
    ServiceHost host;
    /// <summary>
    /// xUnit builds a new instance for each test, so no two tests share a KNmSitra, its channel or
    /// its session.
    /// </summary>
    readonly KNmSitra sitra = new KNmSitra();
    IKNmSitra Client => sitra;
    Midas.IAppServer AppServer => sitra;
    /// <summary>
    /// ownerData is passed by ref through several calls in a test, so one call's OwnerData result
    /// is what the next call sends.
    /// </summary>
    object dataOut, ownerData = "";
    string error;
    int count;

    public KNmSitraTests()
    {
        // Port 0 lets the system pick a free port. The listener is stopped again so that the
        // service host can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = KNmSitraWCFService.Start(address, Service);
        Client.Set_Appserver(address, Service);
    }

    public void Dispose()
    {
        // Abort drops the host without waiting for open sessions. sitra itself is not disposed
        // here.
        host.Abort();
    }

    void Login()
    {
        // The user "ana" is what the EjecutarSQL and restart tests expect to see echoed back.
        Assert.Equal(0, Client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
    }

    /// <summary>Stores a packet under a provider name of this test's own and gives the name.</summary>
    string ApplyUpdates(string packet)
    {
        // Format "N" gives 32 hex digits with no hyphens, which keeps the name unique across the
        // shared static dictionary.
        string provider = "P" + Guid.NewGuid().ToString("N");
        // The service returns null here, and the test expects DBNull.Value to reach the caller.
        // The packet is sent as UTF-8 bytes so that reads can decode it back.
        Assert.Equal(DBNull.Value, AppServer.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(packet), 0, out count, ref ownerData));
        Assert.Equal(0, count);
        return provider;
    }

    void RestartHost(Type service = null)
    {
        // Reopening on the same address ends all sessions but keeps stored packets. LastLogin
        // keeps pointing at the old session until someone logs in again.
        host.Close();
        host = KNmSitraWCFService.Start(address, Service, service);
    }

    [Fact]
    public void ProgramLoginGivesTheUserBackOrTheRefusal()
    {
        Assert.Equal(1, Client.ProgramLogin(new object[] { "" }, out dataOut, out error));
        Assert.Equal("Usuario no valido", error);
        Assert.Equal(0, Client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana" }, dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void ProgramLoginOnADroppedConnectionReturnsZeroWithTheMessage()
    {
        Login();
        host.Abort();
        // After the connection is dropped, the test expects 0 and a non-empty error rather than a
        // COMException.
        Assert.Equal(0, Client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void ApplyUpdatesStoresThePacketAndGivesANullResultBackAsDBNull()
    {
        Login();
        string provider = ApplyUpdates("fila 1");
        // AS_RowRequest gives back the stored Delta, so the bytes come back unchanged.
        Assert.Equal("fila 1", Encoding.UTF8.GetString((byte[])AppServer.AS_RowRequest(provider, 1, 0, ref ownerData)));
    }

    [Fact]
    public void GetRecordsShapesTheArgumentsAndGivesParamsBackEmpty()
    {
        Login();
        string provider = ApplyUpdates("fila 1");
        object parameters = DBNull.Value;
        // The service faults on a null CommandText, so success here shows it arrived as something
        // else. A "|1|" result means it arrived as "" and DBNull became one empty element: "" +
        // "|" + 1 + "|" + "".
        object records = AppServer.AS_GetRecords(provider, -1, out count, 0, null, ref parameters, ref ownerData);
        Assert.Equal("fila 1", Encoding.UTF8.GetString((byte[])records));
        Assert.Equal(1, count);
        Assert.Equal("|1|", ownerData);
        // The test expects Params to come back as "" after every call.
        Assert.Equal("", parameters);
        parameters = 7;
        // A single value 7 is expected to arrive as a one-element array, giving "WHERE id =
        // :id|1|7".
        AppServer.AS_GetRecords(provider, -1, out count, 0, "WHERE id = :id", ref parameters, ref ownerData);
        Assert.Equal("WHERE id = :id|1|7", ownerData);
        Assert.Equal("", parameters);
        parameters = new object[] { 7, "b" };
        // An array is expected to go through as it is: two elements joined give "|2|7,b".
        AppServer.AS_GetRecords(provider, -1, out count, 0, "", ref parameters, ref ownerData);
        Assert.Equal("|2|7,b", ownerData);
    }

    [Fact]
    public void ProviderNamesListTheStoredProvidersAndGetParamsAnswers()
    {
        Login();
        string first = ApplyUpdates("a"), second = ApplyUpdates("b");
        string names = (string)AppServer.AS_GetProviderNames();
        Assert.Contains(first, names);
        Assert.Contains(second, names);
        ownerData = "x";
        // The service answers ProviderName + ":" + OwnerData, so "x" gives first + ":x".
        Assert.Equal(first + ":x", AppServer.AS_GetParams(first, ref ownerData));
    }

    [Fact]
    public void RowAndDataRequestsReachTheProvider()
    {
        Login();
        string provider = ApplyUpdates("fila 1");
        Assert.Equal("fila 1", Encoding.UTF8.GetString((byte[])AppServer.AS_RowRequest(provider, 1, 0, ref ownerData)));
        // DBNull is expected to arrive as one empty element, hence a length of 1 and nothing after
        // the last colon.
        Assert.Equal(provider + ":1:", AppServer.AS_DataRequest(provider, DBNull.Value));
        Assert.Equal(provider + ":2:a,b", AppServer.AS_DataRequest(provider, new object[] { "a", "b" }));
    }

    [Fact]
    public void ExecuteGivesTheServersParamsBack()
    {
        Login();
        object parameters = "5";
        AppServer.AS_Execute("Empleados", "Recalcular", ref parameters, ref ownerData);
        // The service's new Params value comes back through the ref argument.
        Assert.Equal("Empleados:Recalcular(5)", parameters);
    }

    [Fact]
    public void GenericSendsDBNullAsOneEmptyString()
    {
        Login();
        // DBNull goes out as { "" }. Generic echoes the array and returns its length, 1.
        Assert.Equal(1, Client.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
        Assert.Equal(2, Client.Generic(new object[] { "a", 2 }, out dataOut));
        Assert.Equal(new object[] { "a", 2 }, dataOut);
    }

    [Fact]
    public void BuscarFechaServidorGivesTheServersClock()
    {
        Login();
        // The host runs in-process, so the server clock is this process's clock; the one-minute
        // window covers the round trip.
        Assert.InRange(Client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidasReachesTheSession()
    {
        Login();
        Client.ActualizarSalidas("NOM");
        // LastLogin is the per-session service object that ProgramLogin stored, so its Salidas
        // shows what this session received.
        Assert.Equal(new[] { "NOM" }, KNmSitraWCFService.LastLogin.Salidas);
    }

    [Fact]
    public void BuscarPathProgramaArregloGivesThePaths()
    {
        Login();
        Client.BuscarPathProgramaArreglo(new object[] { "Nomina" }, "C:/Kactus", "A", "ana", out dataOut);
        // The service joins pStParams, pStTipUsua, pStCodUsua and each program with "/".
        Assert.Equal(new object[] { "C:/Kactus/A/ana/Nomina" }, dataOut);
    }

    [Fact]
    public void GenerarRMTAnswers()
    {
        Login();
        // The service returns the length of the array it received.
        Assert.Equal(2, Client.GenerarRMT(new object[] { "2026", "12" }));
    }

    [Fact]
    public void AsignaEmpresaReachesTheSession()
    {
        Login();
        Client.AsignaEmpresa(new object[] { "01" });
        Assert.Equal("01", KNmSitraWCFService.LastLogin.Empresa);
    }

    [Fact]
    public void EjecutarSQLRunsTheStatementOrGivesTheError()
    {
        Login();
        Assert.Equal(0, Client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana", "SELECT 1" }, dataOut);
        Assert.Equal(1, Client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
        Assert.Equal("Sentencia SQL vacia", error);
    }

    [Fact]
    public void AfterTheServerRestartsRetryingCallsLogInAgainAndOthersFail()
    {
        Login();
        string provider = ApplyUpdates("fila 1");
        var firstSession = KNmSitraWCFService.LastLogin;
        RestartHost();
        // Mono reports the restart as a timeout: KNmSitra logs in again but does not resend the statement.
        Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
            Assert.Throws<COMException>(() => Client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
        Assert.NotSame(firstSession, KNmSitraWCFService.LastLogin);
        // The same statement now succeeds on the new session, and it still runs as "ana".
        Assert.Equal(0, Client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana", "SELECT 1" }, dataOut);
        RestartHost();
        object parameters = "";
        // AS_GetRecords is expected to succeed straight after a restart. The packet stored before
        // both restarts is still there because the dictionary is static.
        Assert.Equal("fila 1", Encoding.UTF8.GetString((byte[])AppServer.AS_GetRecords(provider, -1, out count, 0, "", ref parameters, ref ownerData)));
        RestartHost();
        // Generic, unlike AS_GetRecords, is expected to fail after a restart with the same
        // message.
        Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
            Assert.Throws<COMException>(() => Client.Generic(new object[] { "a" }, out dataOut)).Message);
    }

    /// <summary>The stand-in, answering updates and SQL only after the client has stopped waiting.</summary>
    public class SlowService : KNmSitraWCFService, IKNmSitraWCF
    {
        /// <summary>
        /// Static, so it counts calls across every session this host creates. Each call is counted
        /// only after its sleep, so only calls that actually ran are counted.
        /// </summary>
        public static int Calls;

        /// <summary>
        /// Re-listing IKNmSitraWCF in the class declaration remaps the interface to these new
        /// methods. Without that, the service would call the base class's methods and skip the
        /// delay.
        /// </summary>
        public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // One second is well beyond the 300 ms that ShortenTimeout allows the client.
            Thread.Sleep(1000);
            Interlocked.Increment(ref Calls);
            return base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        }

        public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Thread.Sleep(1000);
            Interlocked.Increment(ref Calls);
            return base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
        }
    }

    /// <summary>Makes KNmSitra's current channel wait 300 ms for an answer.</summary>
    void ShortenTimeout()
    {
        // This reads KNmSitra's non-public field "com" by reflection, so renaming that field
        // breaks this test. OperationTimeout applies only to the channel object the field holds.
        var channel = (IContextChannel)typeof(KNmSitra).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sitra);
        channel.OperationTimeout = TimeSpan.FromMilliseconds(300);
    }

    [Fact]
    public void UpdatesAndSQLThatTimeOutAreNotSentAgain()
    {
        RestartHost(typeof(SlowService));
        // Set_Appserver is called again after the restart, before logging in to the slow host.
        Client.Set_Appserver(address, Service);
        Login();
        ShortenTimeout();
        Assert.Equal("System.TimeoutExceptionEl tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
            Assert.Throws<COMException>(() => AppServer.AS_ApplyUpdates("Empleados", new byte[] { 1 }, 0, out count, ref ownerData)).Message);
        // The timeout is set again on whatever channel the field holds now, before the second slow
        // call.
        ShortenTimeout();
        // Both messages are compared exactly: the one for updates has no separator after the
        // exception type, while the one for SQL has two spaces.
        Assert.Equal("System.TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
            Assert.Throws<COMException>(() => Client.EjecutarSQL(new object[] { "UPDATE Empleados SET activo = 0" }, out dataOut, out error)).Message);
        // 1500 ms lets both one-second server calls finish. A count of 2 shows that each was sent
        // exactly once and neither was retried.
        Thread.Sleep(1500);
        Assert.Equal(2, SlowService.Calls);
    }

    [Fact]
    public void FaultsAndErrorsReachTheCallerAsCOMException()
    {
        // Without a login, the service's fault text arrives as the COMException message unchanged.
        Assert.Equal("La sesion no ha ingresado: llame primero a ProgramLogin",
            Assert.Throws<COMException>(() => Client.BuscarFechaServidor()).Message);
        // Passing a string where an array is expected is expected to fail as an
        // InvalidCastException, with its type name and two spaces before the message.
        Assert.StartsWith("System.InvalidCastException  ",
            Assert.Throws<COMException>(() => Client.GenerarRMT("no es arreglo")).Message);
        Login();
        Assert.Equal("Proveedor desconocido: Ninguno",
            Assert.Throws<COMException>(() => AppServer.AS_RowRequest("Ninguno", 1, 0, ref ownerData)).Message);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        Login();
        sitra.Dispose();
        // After Dispose, calls are expected to fail with a message that starts with
        // ObjectDisposedException.
        Assert.StartsWith("System.ObjectDisposedException",
            Assert.Throws<COMException>(() => Client.GenerarRMT(new object[] { "a" })).Message);
    }
}
