using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmSitraBD;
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
    readonly KNmSitra sitra = new KNmSitra();
    IKNmSitra Client => sitra;
    Midas.IAppServer AppServer => sitra;
    object dataOut, ownerData = "";
    string error;
    int count;

    public KNmSitraTests()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = KNmSitraWCFService.Start(address, Service);
        Client.Set_Appserver(address, Service);
    }

    public void Dispose()
    {
        host.Abort();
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
}
