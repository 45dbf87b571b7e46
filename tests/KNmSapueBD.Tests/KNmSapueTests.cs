/*
 * Drives KNmSapue end to end against the AppServer program. KNmSapueTests share one server process
 * through the class fixture, and so one in-memory database, which is why each test makes tables of
 * its own name; tests needing a quiet or restartable server start their own AppServerProcess. Most
 * tests log in through AppServerProcess.Login and check the database with Sql. Failures are
 * expected as COMException: a server fault keeps only its message, while other exceptions are
 * expected with their type name first.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmSapueBD.Tests
{
    public class KNmSapueTests : IClassFixture<AppServerProcess>
    {
        readonly AppServerProcess app;

        public KNmSapueTests(AppServerProcess app)
        {
            this.app = app;
        }

        /// <summary>
        /// Fails the test unless EjecutarSQL returns 0. A query gives one object[] per row, with
        /// SQLite integers as long; another statement gives a one-element array holding the rows
        /// affected.
        /// </summary>
        static object[] Sql(KNmSapue server, params object[] statement)
        {
            Assert.Equal(0, server.EjecutarSQL(statement, out object rows, out _));
            return (object[])rows;
        }

        [Fact]
        public void ConnectsAndLogsIn()
        {
            using var server = new KNmSapue();
            server.Set_Appserver("127.0.0.1", app.Port);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out object data, out _));
            Assert.Equal(new object[] { "ana" }, data);
        }

        [Fact]
        public void LoginFailures()
        {
            using var server = new KNmSapue();
            server.Set_Appserver("127.0.0.1", app.Port);
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out _, out string error));
            Assert.Equal("The user is empty", error);

            using var lost = new KNmSapue();
            // The test expects no server on port 1: login then still returns 0 with data 0, and
            // only the non-empty error shows the failure.
            lost.Set_Appserver("127.0.0.1", "1");
            Assert.Equal(0, lost.ProgramLogin(new object[] { "ana" }, out object data, out error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ServerFaultReachesCallerAsComException()
        {
            using var server = new KNmSapue();
            server.Set_Appserver("127.0.0.1", app.Port);
            // This session never logged in, so the server refuses the call, and the fault's text
            // is expected as the whole COMException message.
            var e = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.Equal("The session is not logged in", e.Message);
        }

        [Fact]
        public void EjecutarSQL()
        {
            using var server = app.Login();
            Sql(server, "CREATE TABLE sql_t (a, b)");
            // The insert reports one row affected; read back at the next line, the integer 1 comes
            // as 1L.
            Assert.Equal(new object[] { 1 }, Sql(server, "INSERT INTO sql_t VALUES (?, ?)", 1, "uno"));
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, Sql(server, "SELECT * FROM sql_t"));

            // A SQL error is not thrown: EjecutarSQL returns 1 and puts the SQLite message in its
            // error output.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT * FROM missing_t" }, out _, out string error));
            Assert.Contains("no such table", error);
        }

        // The channel stops waiting for an answer after 100 ms.
        static KNmSapue TimesOut(KNmSapue server)
        {
            // Reads KNmSapue's private field com by reflection; if that field is renamed, GetField
            // gives null and this line throws NullReferenceException.
            var channel = typeof(KNmSapue).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromMilliseconds(100);
            return server;
        }

        [Fact]
        public void TimedOutChangesAreNotSentAgain()
        {
            // Each insert into slow_t keeps the server busy for a while, so a call that makes one
            // times out after the server has done it. It runs on a server of its own and is read on
            // a session opened first: under Mono a connection opened after a call timed out may
            // not open for a minute.
            using var own = new AppServerProcess();
            using var reader = own.Login();
            // big holds 1 to 250, so the trigger's three-way cross join counts 250 × 250 × 250 =
            // 15,625,000 rows on every insert into slow_t.
            Sql(reader, "CREATE TABLE big AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 250) SELECT x FROM c");
            Sql(reader, "CREATE TABLE slow_t (a)");
            Sql(reader, "CREATE TRIGGER slow AFTER INSERT ON slow_t BEGIN SELECT count(*) FROM big a, big b, big c; END");
            using KNmSapue updates = TimesOut(own.Login()), sql = TimesOut(own.Login());

            object owner = null;
            // The call times out on the client, yet the count read next must be exactly 1: the
            // server did the insert once and it was not sent again.
            var e = Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("slow_t", new object[] { new object[] { 1 } }, 0, out _, ref owner));
            Assert.StartsWith("System.TimeoutException", e.Message);
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(reader, "SELECT count(*) FROM slow_t"));

            // EjecutarSQL is a call that logs in again and retries after a lost server, yet after
            // this timeout the count must rise only to 2.
            e = Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT INTO slow_t VALUES (2)" }, out _, out _));
            Assert.StartsWith("System.TimeoutException  ", e.Message);
            Assert.Equal(new object[] { new object[] { 2L } }, Sql(reader, "SELECT count(*) FROM slow_t"));
        }

        [Fact]
        public void AS_GetRecords()
        {
            using var server = app.Login();
            Sql(server, "CREATE TABLE rec_t (a)");
            Sql(server, "INSERT INTO rec_t VALUES (1), (2), (3)");
            object parameters = new object[] { 1 }, owner = null;
            // a > 1 keeps 2 and 3 of the rows 1, 2, 3, and Count 1 cuts that to {{2L}} with count
            // 1; the ref parameters are expected back as an empty string.
            var rows = server.AS_GetRecords("rec_t", 1, out int count, 0, "SELECT a FROM rec_t WHERE a > ?", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 2L } }, rows);
            Assert.Equal(1, count);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            using var server = app.Login();
            Sql(server, "CREATE TABLE upd_t (a, b)");
            object owner = null;
            // No insert fails, so the server returns no error list, which the caller is expected
            // to see as DBNull.Value.
            var result = server.AS_ApplyUpdates("upd_t", new object[] { new object[] { 1, "x" } }, 0, out int errors, ref owner);
            Assert.Equal(DBNull.Value, result);
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { new object[] { 1L, "x" } }, Sql(server, "SELECT * FROM upd_t"));
        }

        [Fact]
        public void AS_Execute()
        {
            using var server = app.Login();
            Sql(server, "CREATE TABLE exe_t (a)");
            // A single value, not an array: the server takes a non-array as the one placeholder
            // value, so 7 fills the ?.
            object parameters = 7, owner = null;
            server.AS_Execute("exe_t", "INSERT INTO exe_t VALUES (?)", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 7L } }, Sql(server, "SELECT * FROM exe_t"));
        }

        [Fact]
        public void AS_DataRequest()
        {
            using var server = app.Login();
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("any", DBNull.Value));
        }

        [Fact]
        public void AS_GetProviderNamesAndParams()
        {
            using var server = app.Login();
            Sql(server, "CREATE TABLE prov_t (codigo, nombre)");
            // Contains rather than Equal, since the other tests' tables are in the same database.
            Assert.Contains("prov_t", (object[])server.AS_GetProviderNames());
            object owner = null;
            Assert.Equal(new object[] { "codigo", "nombre" }, server.AS_GetParams("prov_t", ref owner));
        }

        [Fact]
        public void AS_RowRequest()
        {
            using var server = app.Login();
            Sql(server, "CREATE TABLE row_t (a)");
            Sql(server, "INSERT INTO row_t VALUES ('first'), ('second')");
            object owner = null;
            // Row 2 is a rowid; in this new table the second inserted row has rowid 2.
            Assert.Equal(new object[] { "second" }, server.AS_RowRequest("row_t", 2, 0, ref owner));
        }

        [Fact]
        public void Generic()
        {
            using var server = app.Login();
            // The server returns the length of what it received and echoes it back, so
            // DBNull.Value must have arrived as a one-element array holding an empty string.
            Assert.Equal(1, server.Generic(DBNull.Value, out object data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            using var server = app.Login();
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresaThenActualizarSalidasAndGenerarRMT()
        {
            // A user name no other test uses, so the query on the shared salidas table finds only
            // this test's row.
            using var server = app.Login("salidas_user");
            // The company is kept in the session and written, with the user, by the next two
            // calls.
            server.AsignaEmpresa(new object[] { "E1" });
            server.ActualizarSalidas("P7");
            Assert.Equal(new object[] { new object[] { "E1", "P7" } },
                Sql(server, "SELECT empresa, programa FROM salidas WHERE usuario = ?", "salidas_user"));

            // GenerarRMT joins the values with |, giving a|2, and returns the new row's rowid,
            // which the query below looks up.
            int id = server.GenerarRMT(new object[] { "a", 2 });
            Assert.Equal(new object[] { new object[] { "a|2", "salidas_user", "E1" } },
                Sql(server, "SELECT * FROM rmt WHERE rowid = ?", id));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            using var server = app.Login();
            Sql(server, "CREATE TABLE programas (codigo, path)");
            Sql(server, "INSERT INTO programas VALUES ('P1', '/bin/p1')");
            server.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "", "", out object paths);
            // P2 has no row in programas, so its slot is null and the output stays aligned with
            // the input codes.
            Assert.Equal(new object[] { "/bin/p1", null }, paths);

            // A single string where an array of codes is expected fails with InvalidCastException,
            // reported with its type name first.
            var e = Assert.Throws<COMException>(() => server.BuscarPathProgramaArreglo("P1", "", "", "", out _));
            Assert.StartsWith("System.InvalidCastException  ", e.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var server = app.Login();
            server.Dispose();
            var e = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.StartsWith("System.ObjectDisposedException  ", e.Message);
        }
    }

    /// <summary>
    /// Outside the fixture class, so it has a server process of its own to stop and restart without
    /// touching the shared one.
    /// </summary>
    public class ReconnectTests
    {
        [Fact]
        public void AfterServerRestart()
        {
            using var app = new AppServerProcess();
            using var server = app.Login();
            // Dispose kills the server and Start runs a new one on the same port; the old session
            // and its login are gone, and the new database is empty.
            app.Dispose();
            app.Start();

            // Non-retrying calls fail, a faulted channel is aborted on Dispose, and a retrying call
            // logs in again on a new channel.
            var e = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.EndsWith("  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
            object parameters = null, owner = null;
            var x = Assert.Throws<COMException>(() => server.AS_Execute("t", "SELECT 1", ref parameters, ref owner));
            Assert.False(x.Message.StartsWith("System."));
            server.Dispose();
            // SELECT 1 needs no table, as the restarted database holds none.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out object rows, out _));
            Assert.Equal(new object[] { new object[] { 1L } }, rows);
        }
    }
}
