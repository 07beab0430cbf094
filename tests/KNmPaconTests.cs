using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using AppServer;
using KNmPaconBD;
using Xunit;

/// <summary>
/// KNmPacon used as its COM caller uses it, against the stand-in application server opened in
/// this process on a free loopback port, a new one for each test.
/// </summary>
public class KNmPaconTests : IDisposable
{
    readonly int port;
    ServiceHost host;
    object dataOut;
    string error;

    public KNmPaconTests()
    {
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

    [Fact]
    public void ProgramLogin_ConnectsAndLogsIn()
    {
        LoggedIn();
        Assert.Equal("juan", ((object[])dataOut)[0]);
    }
}
