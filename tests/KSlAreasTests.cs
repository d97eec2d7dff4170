/*
 * Runs each KSlAreas call against an in-process KSlAreasService host on a free loopback port and
 * checks what the client hands back, including how server faults and local exceptions arrive as
 * COMException text. xUnit builds a fresh instance per test, so each test gets its own host, port
 * and client, and Dispose tears both down. Most tests log in first, since the service refuses
 * calls on a session without a user. Dropped sessions are staged two ways: RestartHost replaces
 * the host, and DropDuring aborts the channel from inside a running operation. Provider names
 * carry the port because the service's provider table is static and outlives each host.
 */
using AppServer;
using KSlAreasBD;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using Xunit;


public class KSlAreasTests : IDisposable
{
    /// <summary>
    /// Text expected in the COMException message when a call fails because its session was dropped
    /// and the client does not redo it.
    /// </summary>
    private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    private readonly string port;
    private ServiceHost host;
    private readonly KSlAreas server = new KSlAreas();
    /// <summary>
    /// OwnerData shared by the provider calls; after AS_GetRecords the service leaves "(number of
    /// params):(params joined by commas)" in it, e.g. "1:5".
    /// </summary>
    private object owner;

    public KSlAreasTests()
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped so the host
        // can bind that same number.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        host = KSlAreasService.Host(port);
        server.Set_Appserver("localhost", port);
    }

    /// <summary>
    /// xUnit calls this after each test; the client is disposed before the host closes.
    /// </summary>
    public void Dispose()
    {
        server.Dispose();
        host.Close();
    }

    private void Login()
    {
        object data;
        string error;
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
    }

    /// <summary>
    /// A new host on the same port keeps no old session, so the client's next call meets a dropped
    /// session, while records in the static provider table survive.
    /// </summary>
    private void RestartHost()
    {
        host.Close();
        host = KSlAreasService.Host(port);
    }

    /// <summary>
    /// The service answers null, which the client is expected to return as DBNull.Value, with no
    /// errors.
    /// </summary>
    private string Write(string provider, string records)
    {
        int errors;
        Assert.Equal(DBNull.Value, server.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(records), 0, out errors, ref owner));
        Assert.Equal(0, errors);
        return provider;
    }

    /// <summary>
    /// Aborts the session once while the server runs the given operation, so the connection drops
    /// after the server has done the work.
    /// </summary>
    private class DropDuring : StringWriter
    {
        private readonly string operation;
        private bool dropped;

        public DropDuring(string operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// The service's Call prints "operation(args)" through Console.WriteLine on the service
        /// thread, so OperationContext.Current is the server side of that call; aborting it lets
        /// the operation finish while its reply cannot reach the client.
        /// </summary>
        public override void WriteLine(string value)
        {
            base.WriteLine(value);
            // Only the first matching line aborts, so other printed lines such as "ana left
            // NOM001" and any later call of the same operation pass.
            if (dropped || !value.StartsWith(operation + "(")) return;
            dropped = true;
            OperationContext.Current.Channel.Abort();
        }
    }

    private string GetRecords(string provider, int count, ref object param, out int recsOut)
    {
        return Encoding.UTF8.GetString((byte[])server.AS_GetRecords(provider, count, out recsOut, 0, null, ref param, ref owner));
    }

    [Fact]
    public void LoginAnswersTheServersVerdict()
    {
        object data;
        string error;
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
        Assert.Equal(new object[] { "ana" }, data);

        Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out data, out error));
        Assert.Equal("A user and a password are required", error);
        // Passing a string instead of an object array makes the client throw a COMException.
        Assert.Throws<COMException>(() => server.ProgramLogin("ana", out data, out error));
    }

    [Fact]
    public void WrittenRecordsAreReadBack()
    {
        Login();
        string provider = Write("Read" + port, "1;Bogota\n2;Cali\n3;Medellin");
        object param = 5;
        int recsOut;
        // Count 2 takes the first two of three records; the scalar 5 arrives as a one-element
        // array, so OwnerData reads "1:5", and param comes back as "".
        Assert.Equal("1;Bogota\n2;Cali", GetRecords(provider, 2, ref param, out recsOut));
        Assert.Equal(2, recsOut);
        Assert.Equal("1:5", owner);
        Assert.Equal("", param);

        // Count -1 makes the service take every record; DBNull.Value still arrives as one
        // parameter with empty text, hence "1:".
        param = DBNull.Value;
        Assert.Equal("1;Bogota\n2;Cali\n3;Medellin", GetRecords(provider, -1, ref param, out recsOut));
        Assert.Equal("1:", owner);

        Assert.Contains(provider, ((string)server.AS_GetProviderNames()).Split(','));
        // The service answers AS_GetParams with the provider's record count.
        Assert.Equal(3, server.AS_GetParams(provider, ref owner));
        // Keeps the records that start with the row text "2;".
        Assert.Equal("2;Cali", Encoding.UTF8.GetString((byte[])server.AS_RowRequest(provider, "2;", 0, ref owner)));
        Assert.Equal("a,1", server.AS_DataRequest(provider, new object[] { "a", 1 }));
        Assert.Equal("", server.AS_DataRequest(provider, DBNull.Value));
    }

    [Fact]
    public void ExecuteDeleteEmptiesTheProvider()
    {
        Login();
        string provider = Write("Delete" + port, "1;Bogota");
        object param = null;
        server.AS_Execute(provider, "DELETE", ref param, ref owner);
        Assert.Equal(0, server.AS_GetParams(provider, ref owner));
    }

    [Fact]
    public void GenericSeesTheCompanyOfTheSession()
    {
        Login();
        server.AsignaEmpresa(new object[] { "EMP01" });
        object data;
        Assert.Equal(2, server.Generic(new object[] { "x", "y" }, out data));
        Assert.Equal(new object[] { "EMP01", "x", "y" }, data);
        // DBNull.Value arrives as one empty-string element, so the count is 1 and the company
        // comes first.
        Assert.Equal(1, server.Generic(DBNull.Value, out data));
        Assert.Equal(new object[] { "EMP01", "" }, data);
    }

    [Fact]
    public void ServerDateIsTheServersClock()
    {
        Login();
        // A minute either side allows for the call's time; host and test share one clock.
        Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void LeavingAProgramReachesTheServer()
    {
        Login();
        // The in-process service prints "user left program" to this console, so Console.Out is
        // swapped and restored even if the call throws.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            server.ActualizarSalidas("NOM001");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("ana left NOM001", output.ToString());
    }

    [Fact]
    public void ProgramPathsAreFound()
    {
        Login();
        object data;
        server.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "A", "ana", out data);
        // Each path is "/" + user code + "/" + program code.
        Assert.Equal(new object[] { "/ana/NOM001", "/ana/NOM002" }, data);
    }

    [Fact]
    public void RmtIsGenerated()
    {
        Login();
        Assert.Equal(3, server.GenerarRMT(new object[] { "2026", "12", "RMT" }));
    }

    [Fact]
    public void SqlRunsOrReportsItsError()
    {
        Login();
        object data;
        string error;
        Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT * FROM areas" }, out data, out error));
        Assert.Equal(new object[] { "SELECT", "*", "FROM", "areas" }, data);
        Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out data, out error));
        Assert.Equal("Empty statement", error);
    }

    [Fact]
    public void ErrorsReachComAsComExceptions()
    {
        // Without a login the service faults, and the fault's message becomes the COMException
        // message exactly.
        COMException fault = Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "x" }));
        Assert.Equal("GenerarRMT: the session has not logged in", fault.Message);

        // A client never given a server fails locally; the exception's type name leads the
        // message.
        COMException other = Assert.Throws<COMException>(() => new KSlAreas().GenerarRMT(new object[] { "x" }));
        Assert.StartsWith("System.NullReferenceException", other.Message);
    }

    // Under Mono the first call on a dropped session fails with a TimeoutException.
    [Fact]
    public void DroppedSessionIsRebuiltWhereTheCodeRetries()
    {
        Login();
        string provider = Write("Drop" + port, "1;Bogota");
        // After the restart the records still come back, so the client rebuilds the session and
        // repeats this read.
        RestartHost();
        object param = 5;
        int recsOut;
        Assert.Equal("1;Bogota", GetRecords(provider, -1, ref param, out recsOut));
    }

    [Fact]
    public void WritesAreNotSentAgainAfterTheServerDidThem()
    {
        Login();
        TextWriter console = Console.Out;
        try
        {
            DropDuring output = new DropDuring("AS_ApplyUpdates");
            Console.SetOut(output);
            int errors;
            // The write is done but its reply is lost; the client reports the inactivity message
            // instead of sending it again, and AS_GetParams then counts one record, not two.
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.AS_ApplyUpdates("Once" + port, Encoding.UTF8.GetBytes("1;Bogota"), 0, out errors, ref owner)).Message);
            Assert.Equal(1, server.AS_GetParams("Once" + port, ref owner));

            output = new DropDuring("EjecutarSQL");
            Console.SetOut(output);
            object data;
            string error;
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "DELETE FROM areas" }, out data, out error)).Message);
            // The next statement succeeds and the output holds exactly two "EjecutarSQL(" lines,
            // the DELETE and this SELECT, so the DELETE was not repeated.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(2, output.ToString().Split(new[] { "EjecutarSQL(" }, StringSplitOptions.None).Length - 1);
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void DroppedSessionElsewhereAsksToLogInAgain()
    {
        Login();
        RestartHost();
        object data;
        // Unlike AS_GetRecords, Generic after a restart is not redone and gives the inactivity
        // message.
        Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out data)).Message);

        // Set_Appserver and a fresh login rebuild the session before the next staged drop.
        server.Set_Appserver("localhost", port);
        Login();
        RestartHost();
        Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);

        server.Set_Appserver("localhost", port);
        Login();
        RestartHost();
        string error;
        // ProgramLogin on a dropped session still answers 0 but leaves a non-empty error text.
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        // After Dispose a call fails with ObjectDisposedException, whose type name leads the
        // COMException message.
        Login();
        server.Dispose();
        COMException closed = Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "x" }));
        Assert.StartsWith("System.ObjectDisposedException", closed.Message);
    }
}
