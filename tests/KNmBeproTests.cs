using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmBeproBD;
using KNmBeproBD.ServiceReference;
using Xunit;

/// <summary>
/// The stand-in service, except that the server drops the connection before it answers
/// AS_ApplyUpdates or EjecutarSQL, as when the reply is lost.
/// </summary>
public class ReplyLost : AppServer.KNmBeproWCF, IKNmBeproWCF
{
    /// <summary>
    /// Counts the EjecutarSQL calls that reached the server; it is static because WCF, not the
    /// test, creates the service instances.
    /// </summary>
    public static int Executed;

    /// <summary>
    /// Because ReplyLost lists IKNmBeproWCF again, these explicit members replace the inherited
    /// ones for calls through the contract; each runs the inherited method first, then aborts the
    /// channel so the reply never reaches the client.
    /// </summary>
    object IKNmBeproWCF.AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
        object result = AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        OperationContext.Current.Channel.Abort();
        return result;
    }

    int IKNmBeproWCF.EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        Executed++;
        int result = EjecutarSQL(pDataIN, out pDataOUT, out pStError);
        OperationContext.Current.Channel.Abort();
        return result;
    }
}

/// <summary>
/// Each test drives KNmBepro as a COM client does, against the stand-in application server hosted
/// here on a free loopback port.
/// </summary>
public class KNmBeproTests : IDisposable
{
    /// <summary>
    /// Kept for the whole test so Restart and the ReplyLost host can reopen on the same port the
    /// client already points at.
    /// </summary>
    readonly int port = FreePort();
    ServiceHost host;
    readonly KNmBepro appServer = new KNmBepro();

    public KNmBeproTests()
    {
        host = AppServer.Program.Host(port);
        appServer.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        // Abort tears the host down without waiting for the session the client still holds open.
        host.Abort();
    }

    static int FreePort()
    {
        // Port 0 lets the system pick an unused port; the listener is stopped at once so the host
        // can bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    int Login()
    {
        object dataOut;
        string error;
        Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        Assert.Equal("", error);
        object[] data = (object[])dataOut;
        Assert.Equal("ana", data[0]);
        return Convert.ToInt32(data[1]);
    }

    [Fact]
    public void ProgramLoginReturnsTheServersAnswer()
    {
        Login();
        object dataOut;
        string error;
        Assert.Equal(1, appServer.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
        Assert.Equal("Falta la contraseña", error);
        Assert.Empty((object[])dataOut);
    }

    void Restart()
    {
        host.Close();
        host = AppServer.Program.Host(port);
    }

    [Fact]
    public void BuscarFechaServidorReturnsTheServersClock()
    {
        // Server and test read the same machine's clock, so a minute either way is ample.
        Assert.InRange(appServer.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void GenericSendsTheArrayAndDBNullAsAnEmptyString()
    {
        object dataOut;
        Assert.Equal(2, appServer.Generic(new object[] { "a", 7 }, out dataOut));
        Assert.Equal(new object[] { "a", 7 }, dataOut);
        // DBNull is expected to reach the server as a one-element array holding an empty string,
        // which it echoes with count 1.
        Assert.Equal(1, appServer.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
    }

    [Fact]
    public void EjecutarSQLRunsInTheSessionsCompany()
    {
        object dataOut;
        string error;
        Assert.Equal(0, appServer.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 1", "" }, dataOut);
        // The service is per session, so the company is kept for the next call: before this line
        // empresa is still null and the first answer ends in an empty string.
        appServer.AsignaEmpresa(new object[] { "E01" });
        Assert.Equal(0, appServer.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 2", "E01" }, dataOut);
    }

    [Fact]
    public void ProgramCallsReachTheServer()
    {
        object dataOut;
        appServer.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "", "A", "ana", out dataOut);
        object[] paths = (object[])dataOut;
        Assert.Equal(2, paths.Length);
        Assert.EndsWith("NM01.exe", (string)paths[0]);
        Assert.EndsWith("NM02.exe", (string)paths[1]);
        Assert.Equal(3, appServer.GenerarRMT(new object[] { 1, 2, 3 }));
        appServer.ActualizarSalidas("NM03");
        Assert.Contains("NM03", AppServer.KNmBeproWCF.Salidas);
    }

    [Fact]
    public void AppServerCallsReachTheProvider()
    {
        object owner = null, param = "p1";
        int errors, recs;
        Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("clientes", "fila1", -1, out errors, ref owner));
        appServer.AS_ApplyUpdates("clientes", "fila2", -1, out errors, ref owner);
        // Count 1 takes only the first of the two stored updates; the -1 below returns all three
        // records.
        Assert.Equal("fila1", appServer.AS_GetRecords("clientes", 1, out recs, 0, null, ref param, ref owner));
        Assert.Equal(1, recs);
        // The Params passed by reference is expected back as an empty string, not as the p1 that
        // was sent.
        Assert.Equal("", param);
        // Contains rather than Equal, since providers are static and other tests add their own.
        Assert.Contains("clientes", ((string)appServer.AS_GetProviderNames()).Split(','));
        Assert.Equal(2, appServer.AS_GetParams("clientes", ref owner));
        Assert.Equal("fila", appServer.AS_RowRequest("clientes", "fila", 0, ref owner));
        Assert.Equal("a,b", appServer.AS_DataRequest("clientes", new object[] { "a", "b" }));
        Assert.Equal("", appServer.AS_DataRequest("clientes", DBNull.Value));
        appServer.AS_Execute("clientes", "fila3", ref param, ref owner);
        Assert.Equal("fila1\nfila2\nfila3", appServer.AS_GetRecords("clientes", -1, out recs, 0, "", ref param, ref owner));
    }

    [Fact]
    public void ServerFaultBecomesCOMExceptionWithItsMessage()
    {
        object owner = null;
        // No provider named ninguno is ever created, so Provider raises a FaultException whose
        // text must reach the COMException message.
        var e = Assert.Throws<COMException>(() => appServer.AS_GetParams("ninguno", ref owner));
        Assert.Contains("El proveedor ninguno no existe", e.Message);
    }

    [Fact]
    public void CallBeforeSetAppserverRaisesCOMException()
    {
        // No Set_Appserver was called on this instance.
        Assert.Throws<COMException>(() => new KNmBepro().BuscarFechaServidor());
    }

    [Fact]
    public void LostConnectionLogsInAgain()
    {
        int first = Login();
        object dataOut, owner = null, param = DBNull.Value;
        string error;
        int errors, recs;
        appServer.AS_ApplyUpdates("reconexion", "fila", -1, out errors, ref owner);
        // The restart drops the client's session, so the next two calls fail, and the x sent by
        // AS_Execute is never stored, as the later read returning only fila shows.
        Restart();
        Assert.Throws<COMException>(() => appServer.AS_Execute("reconexion", "x", ref param, ref owner));
        Assert.Throws<COMException>(() => appServer.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        host.Close();
        // From here the server aborts the channel after AS_ApplyUpdates and after EjecutarSQL.
        host = AppServer.Program.Host(port, typeof(ReplyLost));
        Assert.Equal("fila", appServer.AS_GetRecords("reconexion", -1, out recs, 0, "", ref param, ref owner));
        // Only ProgramLogin raises the counter, so first + 3 is this login plus two logins the
        // client made on its own while reconnecting.
        Assert.Equal(first + 3, Login());
        // A write whose reply is lost logs in again but is not sent twice.
        Assert.Throws<COMException>(() => appServer.AS_ApplyUpdates("reconexion", "fila2", -1, out errors, ref owner));
        Assert.Throws<COMException>(() => appServer.EjecutarSQL(new object[] { "insert" }, out dataOut, out error));
        // fila2 appears once and Executed stays at 1, so the server ran each of the two writes
        // exactly once.
        Assert.Equal("fila\nfila2", appServer.AS_GetRecords("reconexion", -1, out recs, 0, "", ref param, ref owner));
        Assert.Equal(1, ReplyLost.Executed);

        host.Abort();
        // Nothing listens on this port: the login is expected to report the failure in error, with
        // result 0 and dataOut 0, rather than throw.
        appServer.Set_Appserver("localhost", FreePort().ToString());
        Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        Assert.NotEqual("", error);
        Assert.Equal(0, dataOut);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        appServer.BuscarFechaServidor();
        appServer.Dispose();
        // After Dispose, the same object no longer reaches the server.
        Assert.Throws<COMException>(() => appServer.BuscarFechaServidor());
    }
}
