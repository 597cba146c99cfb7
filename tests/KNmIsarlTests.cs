using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmIsarlBD;
using Xunit;

/// <summary>The stand-in application server, hosted in the test process on a free loopback port.</summary>
public class StandInServer : IDisposable
{
    public readonly int Port;
    ServiceHost host;

    public StandInServer()
    {
        // Port 0 lets the system pick a free port, and the listener is stopped so the host can
        // bind that same number.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Start seeds the static database only when it does not exist yet, so a Restart keeps
        // every earlier write.
        host = AppServerService.Start(Port);
    }

    public void Restart()
    {
        // Closing the host drops every session and its logged-in user, so old client channels must
        // reconnect and log in again.
        host.Close();
        host = AppServerService.Start(Port);
    }

    public void Dispose()
    {
        host.Close();
    }
}

public class KNmIsarlTests : IClassFixture<StandInServer>
{
    readonly StandInServer server;
    /// <summary>
    /// xUnit creates a new class instance for each test, so this ref argument starts as null every
    /// time.
    /// </summary>
    object ownerData = null;

    public KNmIsarlTests(StandInServer server)
    {
        this.server = server;
    }

    KNmIsarl Connect()
    {
        KNmIsarl client = new KNmIsarl();
        client.Set_Appserver("127.0.0.1", server.Port.ToString());
        return client;
    }

    /// <summary>
    /// The default "secreto" is the seeded admin password that the login test checks.
    /// </summary>
    KNmIsarl LoggedIn(string password = "secreto")
    {
        KNmIsarl client = Connect();
        object output;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "admin", password }, out output, out error));
        return client;
    }

    /// <summary>
    /// The first element is the SQL text, and the rest are bound in order to its ? placeholders.
    /// </summary>
    static object[] Rows(KNmIsarl client, params object[] sqlAndValues)
    {
        object rows;
        string error;
        Assert.Equal(0, client.EjecutarSQL(sqlAndValues, out rows, out error));
        return (object[])rows;
    }

    [Fact]
    public void ProgramLogin_GivesTheSessionOrTheServersError()
    {
        KNmIsarl client = Connect();
        object output;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "secreto" }, out output, out error));
        Assert.Equal(new object[] { "admin", "Administrador" }, output);

        Assert.Equal(1, client.ProgramLogin(new object[] { "admin", "mala" }, out output, out error));
        Assert.Equal("Usuario o clave no válidos", error);

        // A broken channel is reported through the result, not thrown.
        server.Restart();
        // The return code is still 0 here. Only the output 0 and a non-empty error show the
        // failure, so callers must read the error and not just the result.
        Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "secreto" }, out output, out error));
        Assert.Equal(0, output);
        Assert.NotEmpty(error);
    }

    [Fact]
    public void AS_GetRecords_ReadsRowsAndWrapsParams()
    {
        KNmIsarl client = LoggedIn();
        int count;
        object parameters = DBNull.Value;
        // Count 1 keeps only the first row. SQLite integers arrive as long, hence 1L.
        object rows = client.AS_GetRecords("employees", 1, out count, 0, null, ref parameters, ref ownerData);
        Assert.Equal(1, count);
        Assert.Equal(new object[] { new object[] { 1L, "Ana Ruiz", 2500.5 } }, rows);
        Assert.Equal("", parameters);

        parameters = DBNull.Value;
        // DBNull parameters reach the server as one empty string, so SELECT ? yields "".
        Assert.Equal(new object[] { new object[] { "" } }, client.AS_GetRecords("", -1, out count, 0, "SELECT ?", ref parameters, ref ownerData));
        parameters = 2;
        // A single value such as 2 is sent as a one-element parameter list.
        Assert.Equal(new object[] { new object[] { "Luis Gómez" } }, client.AS_GetRecords("", -1, out count, 0, "SELECT name FROM employees WHERE id = ?", ref parameters, ref ownerData));
        Assert.Equal("", parameters);
    }

    [Fact]
    public void AS_ApplyUpdates_GivesDBNullWhenAllRowsApply()
    {
        KNmIsarl client = LoggedIn();
        object delta = new object[] { new object[] { "NM100", "nomina/NM100.exe" } };
        int errors;
        // When every row applies, the result is DBNull rather than null.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("programs", delta, -1, out errors, ref ownerData));
        Assert.Equal(0, errors);
        Assert.Equal(new object[] { new object[] { "nomina/NM100.exe" } }, Rows(client, "SELECT path FROM programs WHERE code = ?", "NM100"));

        // Inserting the same row again is expected to fail. That row comes back as the result,
        // with one error.
        Assert.Equal(delta, client.AS_ApplyUpdates("programs", delta, -1, out errors, ref ownerData));
        Assert.Equal(1, errors);
    }

    [Fact]
    public void AS_Execute_RunsTheCommandWithItsParams()
    {
        KNmIsarl client = LoggedIn();
        object parameters = new object[] { "NM200", "nomina/NM200.exe" };
        client.AS_Execute("programs", "INSERT INTO programs VALUES (?, ?)", ref parameters, ref ownerData);
        Assert.Equal(new object[] { new object[] { "nomina/NM200.exe" } }, Rows(client, "SELECT path FROM programs WHERE code = ?", "NM200"));
    }

    [Fact]
    public void ProviderCalls_AnswerFromTheProvider()
    {
        KNmIsarl client = LoggedIn();
        Assert.Contains("employees", (object[])client.AS_GetProviderNames());
        Assert.Equal(new object[] { "id", "name", "salary" }, client.AS_GetParams("employees", ref ownerData));
        // The row is looked up by the first provider column, id, so 2 selects the second employee.
        Assert.Equal(new object[] { 2L, "Luis Gómez", 1800.0 }, client.AS_RowRequest("employees", 2, 0, ref ownerData));

        Assert.Equal(new object[] { "" }, client.AS_DataRequest("employees", DBNull.Value));
        Assert.Equal(new object[] { 7, "x" }, client.AS_DataRequest("employees", new object[] { 7, "x" }));
        // A plain string is neither DBNull nor an array, and the conversion failure surfaces as a
        // COMException naming InvalidCastException.
        COMException ex = Assert.Throws<COMException>(() => client.AS_DataRequest("employees", "x"));
        Assert.Contains("InvalidCastException", ex.Message);
    }

    [Fact]
    public void Generic_SendsDBNullAsOneEmptyString()
    {
        KNmIsarl client = LoggedIn();
        object output;
        Assert.Equal(1, client.Generic(DBNull.Value, out output));
        Assert.Equal(new object[] { "" }, output);
        Assert.Equal(2, client.Generic(new object[] { "a", 3 }, out output));
        Assert.Equal(new object[] { "a", 3 }, output);
    }

    [Fact]
    public void BuscarFechaServidor_GivesTheServersClock()
    {
        // The one-minute window allows for the round trip, since the server runs on this machine's
        // clock.
        Assert.InRange(LoggedIn().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_RecordsTheUsersExit()
    {
        KNmIsarl client = LoggedIn();
        client.ActualizarSalidas("NM002");
        Assert.Equal(new object[] { new object[] { "admin" } }, Rows(client, "SELECT user FROM exits WHERE program = ?", "NM002"));
    }

    [Fact]
    public void BuscarPathProgramaArreglo_GivesEachProgramsPath()
    {
        KNmIsarl client = LoggedIn();
        object paths;
        client.BuscarPathProgramaArreglo(new object[] { "NM002", "NM001" }, "", "A", "admin", out paths);
        Assert.Equal(new object[] { "nomina/NM002.exe", "nomina/NM001.exe" }, paths);

        // Passing a single string where an array is expected is reported with the exception type
        // first in the message.
        COMException ex = Assert.Throws<COMException>(() => client.BuscarPathProgramaArreglo("NM001", "", "A", "admin", out paths));
        Assert.StartsWith("System.InvalidCastException", ex.Message);
    }

    [Fact]
    public void GenerarRMT_StoresWithTheAssignedCompany()
    {
        KNmIsarl client = LoggedIn();
        client.AsignaEmpresa(new object[] { "EMP01" });
        int id = client.GenerarRMT(new object[] { "horas", 8 });
        // The id is the inserted rmt row's rowid. The values are joined with "|", so { "horas", 8
        // } is stored as "horas|8" under the company set by AsignaEmpresa.
        Assert.Equal(new object[] { new object[] { "EMP01", "horas|8" } }, Rows(client, "SELECT company, vals FROM rmt WHERE id = ?", id));
    }

    [Fact]
    public void EjecutarSQL_GivesTheDatabasesMessageForBadSql()
    {
        // Its rows are read through Rows() in the other tests.
        KNmIsarl client = LoggedIn();
        object rows;
        string error;
        // The misspelled keyword makes SQLite reject the statement. The message comes back through
        // the error text with result 1, not as an exception.
        Assert.Equal(1, client.EjecutarSQL(new object[] { "SELEC 1" }, out rows, out error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void Progreso_AdvancesTheProcessThatProcesarStarted()
    {
        KNmIsarl client = LoggedIn();
        object output;
        string error;
        // procesar sets total 2 and done 0. The first progreso raises done to 1, giving { 1, 2 }.
        Assert.Equal(0, client.procesar(new object[] { 2 }, out output, out error));
        Assert.Equal(0, client.progreso(new object[0], out output, out error));
        Assert.Equal(new object[] { 1, 2 }, output);
    }

    [Fact]
    public void AfterARestart_CallsThatRetryLogInAgain()
    {
        KNmIsarl client = LoggedIn();
        // The private channel field is read before the restart so its state can be checked once
        // the client has replaced it.
        FieldInfo channel = typeof(KNmIsarl).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
        IClientChannel replaced = (IClientChannel)channel.GetValue(client);
        server.Restart();
        int count;
        object parameters = DBNull.Value;
        // An empty command text reads the whole table, which holds two rows. The call succeeds
        // only if the client reconnects and logs in again.
        Assert.Equal(2, ((object[])client.AS_GetRecords("employees", -1, out count, 0, "", ref parameters, ref ownerData)).Length);
        // The reconnect releases the channel that it replaces.
        Assert.Equal(CommunicationState.Closed, replaced.State);

        server.Restart();
        // EjecutarSQL is expected to recover in the same way.
        Assert.Equal(new object[] { new object[] { 1L } }, Rows(client, "SELECT 1"));

        server.Restart();
        // AS_Execute is expected not to recover and to throw instead.
        Assert.Throws<COMException>(() => client.AS_Execute("programs", "SELECT 1", ref parameters, ref ownerData));

        // A re-login that the server refuses is reported with its text.
        client = LoggedIn();
        // Changing the password makes the client's stored credentials stale, so its re-login after
        // the restart is refused.
        Rows(client, "UPDATE users SET password = 'nueva'");
        server.Restart();
        try
        {
            COMException ex = Assert.Throws<COMException>(() => client.AS_GetRecords("employees", -1, out count, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Usuario o clave no válidos", ex.Message);
        }
        finally
        {
            // The password is restored because the shared database keeps it and the other tests
            // log in with "secreto".
            Rows(LoggedIn("nueva"), "UPDATE users SET password = 'secreto'");
        }
    }

    [Fact]
    public void ServerFault_ReachesTheCallerAsCOMException()
    {
        // No login was made, so the server's session check fails, and its fault text becomes the
        // COMException message.
        COMException ex = Assert.Throws<COMException>(() => Connect().BuscarFechaServidor());
        Assert.Contains("Sesión no iniciada", ex.Message);
    }

    [Fact]
    public void Dispose_ClosesTheChannel()
    {
        KNmIsarl client = LoggedIn();
        client.Dispose();
        // After Dispose, a call reports the disposed channel as a COMException.
        COMException ex = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        Assert.Contains("ObjectDisposedException", ex.Message);
    }
}
