using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using AppServer;
using KNmPaconBD;
using Midas;
using Xunit;

/// <summary>
/// KNmPacon used as its COM caller uses it, against the stand-in application server opened in
/// this process on a free loopback port, a new one for each test.
/// </summary>
public class KNmPaconTests : IDisposable
{
    /// <summary>
    /// The text that COMException messages end with once the server can no longer be reached.
    /// </summary>
    const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    readonly int port;
    ServiceHost host;
    object owner, dataOut;
    string error;
    int count;

    public KNmPaconTests()
    {
        // Port 0 lets the system pick a free loopback port, and the listener is stopped so the
        // host can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = PaconService.Open(port);
    }

    public void Dispose()
    {
        host.Abort();
    }

    KNmPacon Connected()
    {
        var pacon = new KNmPacon();
        pacon.Set_Appserver("localhost", port.ToString());
        return pacon;
    }

    KNmPacon LoggedIn()
    {
        var pacon = Connected();
        Assert.Equal(0, pacon.ProgramLogin(new object[] { "juan", "clave" }, out dataOut, out error));
        return pacon;
    }

    /// <summary>The server goes away; with reopen a new one listens on the same port.</summary>
    void CloseHost(bool reopen)
    {
        // A reopened host keeps the port, so an existing KNmPacon reaches it, but its new session
        // starts without a login.
        host.Abort();
        if (reopen)
            host = PaconService.Open(port);
    }

    static byte[] Packet(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }

    [Fact]
    public void ProgramLogin_ConnectsAndLogsIn()
    {
        LoggedIn();
        Assert.Equal("juan", ((object[])dataOut)[0]);
    }

    [Fact]
    public void AS_ApplyUpdates_ThenAS_GetRecords_ReadsThePacketsBack()
    {
        IAppServer app = LoggedIn();
        Assert.Equal(DBNull.Value, app.AS_ApplyUpdates("leer", Packet("uno;"), 0, out count, ref owner));
        Assert.Equal(0, count);
        app.AS_ApplyUpdates("leer", Packet("dos;"), 0, out count, ref owner);
        object prms = DBNull.Value;
        // -1 reads all packets, so the reply is their bytes in order, "uno;" then "dos;", and
        // count is 2.
        Assert.Equal(Packet("uno;dos;"), app.AS_GetRecords("leer", -1, out count, 0, null, ref prms, ref owner));
        Assert.Equal(2, count);
    }

    [Fact]
    public void AS_GetProviderNames_NamesTheProvidersWithPackets()
    {
        IAppServer app = LoggedIn();
        app.AS_ApplyUpdates("nombres", Packet("x"), 0, out count, ref owner);
        // Uses Contains rather than equality, as other tests may leave providers with packets in
        // the static dictionary.
        Assert.Contains("nombres", ((string)app.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void AS_GetParams_CountsThePackets()
    {
        IAppServer app = LoggedIn();
        app.AS_ApplyUpdates("params", Packet("x"), 0, out count, ref owner);
        Assert.Equal(1, app.AS_GetParams("params", ref owner));
    }

    [Fact]
    public void AS_DataRequest_SendsTheData()
    {
        Assert.Equal("a,1", ((IAppServer)LoggedIn()).AS_DataRequest("p", new object[] { "a", 1 }));
    }

    [Fact]
    public void AS_RowRequest_SendsTheRow()
    {
        Assert.Equal("fila", ((IAppServer)LoggedIn()).AS_RowRequest("p", "fila", 0, ref owner));
    }

    [Fact]
    public void AS_Execute_SendsTheCommand()
    {
        object prms = null;
        ((IAppServer)LoggedIn()).AS_Execute("p", "UPDATE t", ref prms, ref owner);
        Assert.Equal("UPDATE t", owner);
    }

    [Fact]
    public void Generic_SendsAndReceivesTheData()
    {
        Assert.Equal(2, LoggedIn().Generic(new object[] { "a", 2 }, out dataOut));
        Assert.Equal(new object[] { "a", 2 }, dataOut);
    }

    [Fact]
    public void BuscarFechaServidor_GivesTheServerTime()
    {
        Assert.InRange(Connected().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_ReachesTheServer()
    {
        LoggedIn().ActualizarSalidas("NM777");
        Assert.Contains("ActualizarSalidas NM777", PaconService.Salidas);
    }

    [Fact]
    public void BuscarPathProgramaArreglo_GivesAPathAProgram()
    {
        LoggedIn().BuscarPathProgramaArreglo(new object[] { "NM1", "NM2" }, "", "A", "juan", out dataOut);
        Assert.Equal(new object[] { "NM1.exe", "NM2.exe" }, dataOut);
    }

    [Fact]
    public void GenerarRMT_SendsTheData()
    {
        Assert.Equal(3, LoggedIn().GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void AsignaEmpresa_ReachesTheServer()
    {
        LoggedIn().AsignaEmpresa(new object[] { "E77", 1 });
        Assert.Contains("AsignaEmpresa E77,1", PaconService.Salidas);
    }

    [Fact]
    public void EjecutarSQL_RunsTheStatement()
    {
        Assert.Equal(0, LoggedIn().EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "SELECT 1" }, dataOut);
    }

    /// <summary>A read is sent again; an update or a statement is not, as it may have run.</summary>
    [Fact]
    public void Reconnect_ReplaysTheLoginAndRetriesOnlyReads()
    {
        var pacon = LoggedIn();
        object prms = DBNull.Value;
        CloseHost(true);
        // The new session has no login and would fault, so this succeeds only if KNmPacon
        // reconnects, sends ProgramLogin again and retries the read.
        pacon.AS_GetRecords("otra", -1, out count, 0, "", ref prms, ref owner);
        CloseHost(true);
        // An update is not retried, so the caller gets the inactivity message instead.
        var ex = Assert.Throws<COMException>(() => pacon.AS_ApplyUpdates("otra", Packet("x"), 0, out count, ref owner));
        Assert.EndsWith(Inactividad, ex.Message);
        // 0 packets for "otra" shows that the failed update was not stored, and the call itself
        // shows that the connection was restored.
        Assert.Equal(0, pacon.AS_GetParams("otra", ref owner));
        CloseHost(true);
        ex = Assert.Throws<COMException>(() => pacon.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.EndsWith(Inactividad, ex.Message);
        Assert.Equal(0, pacon.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
    }

    [Fact]
    public void Dispose_ClosesTheChannel()
    {
        new KNmPacon().Dispose();
        var pacon = LoggedIn();
        pacon.Dispose();
        var ex = Assert.Throws<COMException>(() => pacon.GenerarRMT(new object[0]));
        // After Dispose, calls fail with a COMException whose message names
        // ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", ex.Message);
    }

    [Fact]
    public void ServerFault_ReachesTheCallerWithItsMessage()
    {
        var ex = Assert.Throws<COMException>(() => Connected().Generic(new object[0], out dataOut));
        // The FaultException text from the missing login arrives as the exact COMException
        // message.
        Assert.Equal("Debe ingresar primero con ProgramLogin", ex.Message);
    }

    [Fact]
    public void AS_GetRecords_WrapsParamsAndClearsThem()
    {
        IAppServer app = LoggedIn();
        // DBNull and 5 both reach the server as a Params array, joined into owner as "" and "5".
        // Each time, prms comes back as an empty string.
        object prms = DBNull.Value;
        app.AS_GetRecords("p", -1, out count, 0, "", ref prms, ref owner);
        Assert.Equal("", owner);
        Assert.Equal("", prms);
        prms = 5;
        app.AS_GetRecords("p", -1, out count, 0, "", ref prms, ref owner);
        Assert.Equal("5", owner);
        Assert.Equal("", prms);
    }

    [Fact]
    public void ArrayArguments_DBNullAndNonArrays()
    {
        var pacon = LoggedIn();
        Assert.Equal(1, pacon.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
        Assert.Equal("", pacon.AS_DataRequest("p", DBNull.Value));
        // A non-array argument throws InvalidCastException as it is, while
        // BuscarPathProgramaArreglo hands it back wrapped in a COMException.
        Assert.Throws<InvalidCastException>(() => pacon.AS_DataRequest("p", "a"));
        var ex = Assert.Throws<COMException>(() => pacon.BuscarPathProgramaArreglo("a", "", "", "", out dataOut));
        Assert.Contains("InvalidCastException", ex.Message);
    }

    [Fact]
    public void ServerGone_LoginReportsAndCallsGiveTheInactivityMessage()
    {
        KNmPacon login = LoggedIn(), generic = LoggedIn(), fecha = LoggedIn();
        CloseHost(false);
        // With the server gone, ProgramLogin still returns 0. The failure shows in error and in
        // dataOut, which is set to 0.
        Assert.Equal(0, login.ProgramLogin(new object[] { "juan", "clave" }, out dataOut, out error));
        Assert.Equal(0, dataOut);
        Assert.NotEmpty(error);
        var ex = Assert.Throws<COMException>(() => generic.Generic(new object[0], out dataOut));
        // The message is the exception's type name followed directly by the inactivity text.
        Assert.Matches(@"^System\.[\w.]+Exception" + Regex.Escape(Inactividad) + "$", ex.Message);
        ex = Assert.Throws<COMException>(() => fecha.BuscarFechaServidor());
        // For BuscarFechaServidor, two spaces separate the type name from the text.
        Assert.Matches(@"^System\.[\w.]+Exception  " + Regex.Escape(Inactividad) + "$", ex.Message);
    }
}
