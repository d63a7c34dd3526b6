/*
 * Tests KNmRcesa end to end against AppServerService hosted in this process on port 8531. Each
 * test's constructor redirects the console into serverLog and starts a fresh host, so what the
 * server prints can be checked, and Dispose aborts the host and resets the delay. Parallel runs
 * are off because every test binds the same port and shares the static Delay and the console.
 * Helpers log in, drop sessions by restarting the host, and force client timeouts.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using KNmRcesaBD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives a real KNmRcesa through Set_Appserver, as the Windows client does, against the stand-in
/// server hosted in this process on a loopback port. Each test gets its own server.
/// </summary>
public class KNmRcesaTests : IDisposable
{
    private const int Port = 8531;
    /// <summary>
    /// Must name the same port as Port, since the host is started on Port while components connect
    /// through this text.
    /// </summary>
    private const string Address = "localhost:8531";
    private const string Name = "AppServer";
    private readonly StringWriter serverLog = new StringWriter();
    private ServiceHost host;

    public KNmRcesaTests()
    {
        // Redirecting before the host starts makes every line the server prints land in serverLog;
        // the redirect is process-wide.
        Console.SetOut(serverLog);
        host = AppServerService.Start(Port, Name);
    }

    public void Dispose()
    {
        // Abort drops open sessions at once, so the next test can bind the port again; Delay is
        // static and would otherwise slow the next test.
        host.Abort();
        AppServerService.Delay = 0;
    }

    /// <summary>
    /// Fails the test unless ProgramLogin answers 0; the server checks only that the user is
    /// non-empty.
    /// </summary>
    private KNmRcesa LoggedIn(string user = "ana")
    {
        var component = new KNmRcesa();
        component.Set_Appserver(Address, Name);
        object dataOut;
        string error;
        Assert.Equal(0, component.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error));
        return component;
    }

    /// <summary>
    /// Drops every session as a stopped server does, then serves again on the same address.
    /// </summary>
    private void RestartServer()
    {
        // The new host's sessions start without a login, so a component must log in again before
        // it is served.
        host.Abort();
        host = AppServerService.Start(Port, Name);
    }

    /// <summary>
    /// Makes the server answer each call after the component's channel has stopped waiting.
    /// </summary>
    private static void AnswerTooLate(KNmRcesa component)
    {
        // Reads the component's private field com, so this depends on that field's name and on its
        // value being an IContextChannel.
        var channel = (IContextChannel)typeof(KNmRcesa).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);
        channel.OperationTimeout = TimeSpan.FromMilliseconds(500);
        // With a 500 ms client timeout and a 1500 ms server delay, each call times out a full
        // second before the server would answer.
        AppServerService.Delay = 1500;
    }

    private static string Text(object packet)
    {
        return Encoding.UTF8.GetString((byte[])packet);
    }

    [Fact]
    public void ProgramLoginReturnsTheServersAnswer()
    {
        var component = new KNmRcesa();
        component.Set_Appserver(Address, Name);
        object dataOut;
        string error;

        // The server copies pDataIN into pDataOUT, so dataOut echoes the login input.
        Assert.Equal(0, component.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana", "clave" }, (object[])dataOut);

        // An empty user makes the server answer 1, and its text comes back through error.
        Assert.Equal(1, component.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
        Assert.Equal("login refused: no user", error);
    }

    [Fact]
    public void AS_GetRecordsSendsDBNullParamsAsOneEmptyStringAndClearsParams()
    {
        var component = LoggedIn();
        int recsOut;
        object param = DBNull.Value, ownerData = "od";

        // The expected line shows a null CommandText arriving as '' and DBNull params as { '' };
        // afterwards param holds an empty string.
        object records = component.AS_GetRecords("Clientes", 5, out recsOut, 0, null, ref param, ref ownerData);

        Assert.EndsWith("AS_GetRecords 'Clientes' 5 0 '' { '' } 'od'", Text(records));
        Assert.Equal("", param);
    }

    [Fact]
    public void AS_ApplyUpdatesReturnsDBNullForANullResult()
    {
        var component = LoggedIn();
        int errorCount;
        object ownerData = "od";

        // A non-empty delta gives ErrorCount 0 and a null result on the server, which the
        // component hands back as DBNull.Value.
        Assert.Same(DBNull.Value, component.AS_ApplyUpdates("Clientes", new byte[] { 1 }, 0, out errorCount, ref ownerData));
        Assert.Equal(0, errorCount);

        // An empty delta counts as one error, and the server's answer comes back as the error
        // packet; <> is the empty byte array as the server prints it.
        object errors = component.AS_ApplyUpdates("Clientes", new byte[0], 0, out errorCount, ref ownerData);
        Assert.Equal(1, errorCount);
        Assert.EndsWith("AS_ApplyUpdates 'Clientes' <> 0 'od'", Text(errors));

        AnswerTooLate(component);
        var e = Assert.Throws<COMException>(() => component.AS_ApplyUpdates("Clientes", new byte[] { 2 }, 0, out errorCount, ref ownerData));
        // The timeout reaches the caller as a COMException whose message ends with this text.
        Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
    }

    [Fact]
    public void AS_DataRequestSendsDBNullAsOneEmptyString()
    {
        var component = LoggedIn();

        Assert.EndsWith("AS_DataRequest 'Clientes' { '' }", (string)component.AS_DataRequest("Clientes", DBNull.Value));
    }

    [Fact]
    public void ProviderCallsReachTheServer()
    {
        var component = LoggedIn();
        object ownerData = "od", param = "p";

        // With no input, the server line ends in the space that follows the operation name.
        Assert.EndsWith("user ana: AS_GetProviderNames ", (string)component.AS_GetProviderNames());
        Assert.EndsWith("AS_GetParams 'Clientes' 'od'", Text(component.AS_GetParams("Clientes", ref ownerData)));
        Assert.EndsWith("AS_RowRequest 'Clientes' 7 2 'od'", Text(component.AS_RowRequest("Clientes", 7, 2, ref ownerData)));
        component.AS_Execute("Clientes", "delete", ref param, ref ownerData);
        // AS_Execute returns nothing, so the call is checked in the server's printed log.
        Assert.Contains("AS_Execute 'Clientes' 'delete' 'p' 'od'", serverLog.ToString());
    }

    [Fact]
    public void ProgramCallsReachTheServer()
    {
        var component = LoggedIn();
        object dataOut;
        string error;

        Assert.Equal(2, component.Generic(new object[] { "a", 1 }, out dataOut));
        Assert.EndsWith("Generic { 'a', 1 }", (string)((object[])dataOut)[0]);
        // A two-minute window allows for call time around DateTime.Now on both sides.
        Assert.InRange(component.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        component.ActualizarSalidas("P01");
        Assert.Contains("ActualizarSalidas 'P01'", serverLog.ToString());
        component.BuscarPathProgramaArreglo(new object[] { "P01" }, "x=1", "A", "ana", out dataOut);
        Assert.Equal(new object[] { "A/ana/P01?x=1" }, (object[])dataOut);
        Assert.Equal(3, component.GenerarRMT(new object[] { "a", "b", "c" }));
        component.AsignaEmpresa(new object[] { "E1" });
        Assert.Contains("AsignaEmpresa { 'E1' }", serverLog.ToString());
        Assert.Equal(0, component.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.EndsWith("EjecutarSQL { 'select 1' }", (string)((object[])dataOut)[0]);
    }

    [Fact]
    public void AServerFaultReachesTheCallerAsItsTextAlone()
    {
        var component = LoggedIn();
        object ownerData = "od";

        // An empty ProviderName makes the server fault; the component is expected to raise a
        // COMException carrying exactly the fault's text.
        var e = Assert.Throws<COMException>(() => component.AS_GetParams("", ref ownerData));
        Assert.Equal("AS_GetParams refused: no ProviderName", e.Message);
    }

    [Fact]
    public void AS_GetRecordsReconnectsAndLogsInAgainAfterTheServerCameBack()
    {
        var component = LoggedIn("luis");
        int recsOut;
        object param = "p", ownerData = "od";
        string before = Text(component.AS_GetRecords("Clientes", 1, out recsOut, 0, "", ref param, ref ownerData));
        RestartServer();

        // This call meets the dropped session; the test expects the component to reconnect, log in
        // again as luis and resend.
        string after = Text(component.AS_GetRecords("Clientes", 1, out recsOut, 0, "", ref param, ref ownerData));

        Assert.StartsWith("session ", after);
        // The text before " user" is "session N", so this compares session numbers: the counter is
        // static, so the new host gives a higher one.
        Assert.NotEqual(before.Substring(0, before.IndexOf(" user")), after.Substring(0, after.IndexOf(" user")));
        Assert.Contains(" user luis: ", after);
    }

    [Fact]
    public void EjecutarSQLReconnectsAndLogsInAgainAfterTheServerCameBack()
    {
        var component = LoggedIn("luis");
        RestartServer();
        object dataOut;
        string error;

        // Mono reports the dropped session as a timeout, after which the statement is not sent
        // again; either way the component has connected and logged in again for the next call.
        try { component.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error); } catch (COMException) { }
        // By now the component has a new logged-in session, so the statement is served.
        Assert.Equal(0, component.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Contains(" user luis: EjecutarSQL { 'select 1' }", (string)((object[])dataOut)[0]);

        AnswerTooLate(component);
        // With the server up, a late answer surfaces as the COMException with the timeout text.
        var e = Assert.Throws<COMException>(() => component.EjecutarSQL(new object[] { "update t set n = n + 1" }, out dataOut, out error));
        Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
    }

    [Fact]
    public void GenericDoesNotRetryAfterTheServerCameBack()
    {
        var component = LoggedIn();
        RestartServer();
        object dataOut;

        // Generic is expected to fail with the timeout text instead of reconnecting.
        var e = Assert.Throws<COMException>(() => component.Generic(new object[] { "a" }, out dataOut));
        Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
    }

    [Fact]
    public void ProgramLoginReturnsTheErrorTextWhileTheServerIsAway()
    {
        var component = LoggedIn();
        // The host is not restarted, so the login below cannot reach any server.
        host.Abort();
        object dataOut;
        string error;

        // ProgramLogin still returns 0 here, with dataOut the integer 0 and the reason in error,
        // so a zero result alone does not show success.
        Assert.Equal(0, component.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        Assert.Equal(0, dataOut);
        Assert.False(string.IsNullOrEmpty(error));
    }

    [Fact]
    public void DisposeReleasesTheChannel()
    {
        var component = LoggedIn();
        component.Dispose();

        // After Dispose even BuscarFechaServidor, which needs no login, is expected to throw.
        Assert.Throws<COMException>(() => component.BuscarFechaServidor());
    }
}
