/*
 * Runs the KNmLiico client against an in-process KNmLiicoWCF host over net.tcp, checking both what
 * each call returns and what the server logged for it. Each test instance picks a free loopback
 * port, sends standard output into a synchronized StringWriter that gathers the server's one line
 * per call, and opens a fresh host, which Dispose closes. Client gives a client that has not
 * logged in; Connect also logs in as ana, and Store plants a small packet under a provider name
 * for GetRecords to read back. The service keeps provider packets in a static dictionary but the
 * login per session, so packets survive a host restart while logins do not.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmLiicoBD;
using Xunit;

public class KNmLiicoTests : IDisposable
{
    /// <summary>
    /// Chosen once per test instance and reused by Restart, so an existing client can reach the new
    /// host at the same address.
    /// </summary>
    readonly int port;
    /// <summary>
    /// Not readonly because Restart replaces it with a newly opened host.
    /// </summary>
    ServiceHost host;
    /// <summary>
    /// Receives every Console write in the process, including the service's call lines, which Log
    /// exposes to assertions.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    public KNmLiicoTests()
    {
        // Binding to port 0 lets the OS choose a free port; the listener is stopped straight after
        // so that the host can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Synchronized because service sessions can write from different threads at once.
        Console.SetOut(TextWriter.Synchronized(log));
        host = KNmLiicoWCF.Program.Open(port);
    }

    /// <summary>
    /// xUnit disposes each test class instance after its test, so every test gets its own host.
    /// </summary>
    public void Dispose() { host.Close(); }

    KNmLiico Client()
    {
        var client = new KNmLiico();
        client.Set_Appserver("localhost", port.ToString());
        return client;
    }

    /// <summary>
    /// The login result is ignored, so a refused password still yields a client; the reconnect test
    /// relies on such a client.
    /// </summary>
    KNmLiico Connect(string password = "secret")
    {
        var client = Client();
        object dataOut;
        string error;
        client.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        return client;
    }

    string Log { get { return log.ToString(); } }

    /// <summary>
    /// The service stores the delta as the provider's packet and returns null, which the client is
    /// expected to turn into DBNull.Value with zero errors. The last byte is the name's length, so
    /// "Orders" stores {1, 2, 3, 6}.
    /// </summary>
    static byte[] Store(KNmLiico client, string provider)
    {
        var packet = new byte[] { 1, 2, 3, (byte)provider.Length };
        int errors;
        object owner = null;
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates(provider, packet, -1, out errors, ref owner));
        Assert.Equal(0, errors);
        return packet;
    }

    /// <summary>
    /// Sends Count -1, Options 0 and a null CommandText; Params is passed by ref so that tests can
    /// see what the client leaves in it.
    /// </summary>
    static object GetRecords(KNmLiico client, string provider, ref object Params)
    {
        int recsOut;
        object owner = null;
        return client.AS_GetRecords(provider, -1, out recsOut, 0, null, ref Params, ref owner);
    }

    [Fact]
    public void LoginGivesZeroAndTheUser()
    {
        var client = Client();
        object dataOut;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana" }, (object[])dataOut);
    }

    [Fact]
    public void RefusedLoginGivesOneAndTheServersText()
    {
        var client = Client();
        object dataOut;
        string error;
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
        Assert.Equal("User and password are required", error);
    }

    [Fact]
    public void ServerDate()
    {
        Assert.InRange(Connect().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void AppliedUpdatesComeBackAsTheSameRecords()
    {
        var client = Connect();
        var packet = Store(client, "Orders");
        object Params = new object[] { "a" };
        Assert.Equal(packet, (byte[])GetRecords(client, "Orders", ref Params));
    }

    [Fact]
    public void MidasReadCalls()
    {
        var client = Connect();
        Store(client, "Items");
        object owner = null;
        // Contains rather than Equal, because the static provider dictionary also holds names
        // stored by other tests in the same process.
        Assert.Contains("Items", ((string)client.AS_GetProviderNames()).Split(','));
        Assert.Equal("Params of Items", client.AS_GetParams("Items", ref owner));
        // The service echoes the row back, and AS_DataRequest answers with the element count of
        // Data, here 2.
        Assert.Equal("row 7", client.AS_RowRequest("Items", "row 7", 1, ref owner));
        Assert.Equal(2, client.AS_DataRequest("Items", new object[] { "x", 5 }));
    }

    [Fact]
    public void Execute()
    {
        var client = Connect();
        Store(client, "Jobs");
        object Params = "", owner = null;
        client.AS_Execute("Jobs", "close month", ref Params, ref owner);
        // The service writes CommandText into Params, so this checks that the client copies the
        // ref argument back.
        Assert.Equal("close month", Params);
    }

    [Fact]
    public void Generic()
    {
        object dataOut;
        Assert.Equal(2, Connect().Generic(new object[] { "op", 4 }, out dataOut));
        Assert.Equal(new object[] { "op", 4 }, (object[])dataOut);
    }

    [Fact]
    public void CallsThatReturnNothingReachTheServer()
    {
        var client = Connect();
        client.ActualizarSalidas("P01");
        client.AsignaEmpresa(new object[] { "E9" });
        // These calls return nothing, so the server's log is the only evidence that they arrived.
        Assert.Contains("ActualizarSalidas(\"P01\")", Log);
        Assert.Contains("AsignaEmpresa({\"E9\"})", Log);
    }

    [Fact]
    public void BuscarPathProgramaArreglo()
    {
        object dataOut;
        Connect().BuscarPathProgramaArreglo(new object[] { "A", "B" }, "root", "U", "ana", out dataOut);
        // The service joins pStParams, a slash and each program, giving "root/A" and "root/B".
        Assert.Equal(new object[] { "root/A", "root/B" }, (object[])dataOut);
    }

    [Fact]
    public void GenerarRMT()
    {
        Assert.Equal(3, Connect().GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void EjecutarSQL()
    {
        var client = Connect();
        object dataOut;
        string error;
        Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
        // An empty statement is refused with 1 and the server's text.
        Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
        Assert.Equal("Empty SQL statement", error);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        var client = Connect();
        client.Dispose();
        // After Dispose, calls are expected to fail as a COMException.
        Assert.Throws<COMException>(() => client.BuscarFechaServidor());
    }

    [Fact]
    public void ServiceFaultsReachTheClientWithTheirText()
    {
        object Params = "";
        // A FaultException's text is expected to reach the caller inside the COMException message;
        // "Nowhere" was never stored, and the plain Client never logged in.
        Assert.Contains("Unknown provider: Nowhere", Assert.Throws<COMException>(() => GetRecords(Connect(), "Nowhere", ref Params)).Message);
        var client = Client();
        Assert.Contains("Login required", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void GetRecordsWrapsParamsAndReturnsThemEmpty()
    {
        var client = Connect();
        Store(client, "Wrap");
        object Params = DBNull.Value;
        // DBNull is expected to go out as {""} and 5 as {5}, with CommandText null logged as "",
        // and Params to come back as "" in both cases.
        GetRecords(client, "Wrap", ref Params);
        Assert.Equal("", Params);
        Params = 5;
        GetRecords(client, "Wrap", ref Params);
        Assert.Equal("", Params);
        Assert.Contains("AS_GetRecords(\"Wrap\", -1, 0, \"\", {\"\"}, null)", Log);
        Assert.Contains("AS_GetRecords(\"Wrap\", -1, 0, \"\", {5}, null)", Log);
    }

    [Fact]
    public void DBNullIsSentAsEmptyStringAndNonArraysAreRefused()
    {
        var client = Connect();
        Store(client, "Null");
        object dataOut;
        // DBNull is sent as the one-element array {""}, so Generic returns a count of 1.
        Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, (object[])dataOut);
        Assert.Equal(1, client.AS_DataRequest("Null", DBNull.Value));
        Assert.Contains("AS_DataRequest(\"Null\", {\"\"})", Log);
        // A non-array argument is expected to fail as a COMException that names
        // InvalidCastException.
        Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => client.Generic("x", out dataOut)).Message);
        Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => client.AS_DataRequest("Null", "x")).Message);
    }

    /// <summary>
    /// Closing the host ends every session, so the new host has no logged-in user while the static
    /// provider packets remain.
    /// </summary>
    void Restart()
    {
        host.Close();
        host = KNmLiicoWCF.Program.Open(port);
    }

    [Fact]
    public void ReconnectLogsInAgainForTheCallsThatRetry()
    {
        var client = Connect();
        var packet = Store(client, "Again");
        object Params = "", owner = null, dataOut;
        string error;
        Restart();
        // GetRecords is expected to log in again with the stored credentials and retry, returning
        // the packet stored before the restart.
        Assert.Equal(packet, (byte[])GetRecords(client, "Again", ref Params));
        Restart();
        // Mono reports the lost session as a timeout: the channel is rebuilt, the statement not resent.
        Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
        // The rebuilt channel has logged in again, so the same statement now succeeds.
        Assert.Equal(0, client.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
        Restart();
        // Generic and AS_Execute are expected to fail after a restart rather than be retried.
        Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out dataOut));
        Restart();
        Assert.Throws<COMException>(() => client.AS_Execute("Again", "x", ref Params, ref owner));

        // The renewed login repeats the refused password, so the server's login error is expected
        // to become the exception message.
        var refused = Connect("");
        Restart();
        Assert.Equal("User and password are required",
            Assert.Throws<COMException>(() => refused.EjecutarSQL(new object[] { "select 3" }, out dataOut, out error)).Message);
    }

    // Gives the client's channel a short timeout and holds the server's log for a second, so the
    // next call times out on the client while the server still runs it.
    static void StallNextCall(KNmLiico client)
    {
        // Reads KNmLiico's private field "com", the channel, by reflection so that its
        // OperationTimeout can be cut to 300 ms.
        var channel = (IContextChannel)typeof(KNmLiico).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        channel.OperationTimeout = TimeSpan.FromMilliseconds(300);
        var held = new ManualResetEvent(false);
        // The wait makes sure the lock is taken before the call is made, so the service's Call
        // blocks on its log line while the client times out.
        new Thread(() => { lock (Console.Out) { held.Set(); Thread.Sleep(1000); } }).Start();
        held.WaitOne();
    }

    [Fact]
    public void TimedOutWritesAreNotSentAgain()
    {
        var client = Connect();
        object dataOut, owner = null;
        string error;
        int errors;
        StallNextCall(client);
        Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "insert 1" }, out dataOut, out error));
        StallNextCall(client);
        Assert.Throws<COMException>(() => client.AS_ApplyUpdates("Twice", new byte[] { 9 }, -1, out errors, ref owner));
        // Lets the held lock be released so that the stalled server calls can write their lines
        // before they are counted.
        Thread.Sleep(500);
        // Exactly one line per write shows that the client did not send it again after the
        // timeout.
        Assert.Single(Log.Split('\n'), line => line.StartsWith("EjecutarSQL"));
        Assert.Single(Log.Split('\n'), line => line.StartsWith("AS_ApplyUpdates"));
    }
}
