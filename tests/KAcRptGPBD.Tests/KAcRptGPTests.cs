using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KAcRptGPBD;
using Xunit;

namespace KAcRptGPBD.Tests
{
    /// <summary>
    /// Every job of KAcRptGP, called as a COM client calls it, against the application server's
    /// stand-in started in this process.
    /// </summary>
    public class KAcRptGPTests
    {
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Both servers start once for the whole class, each on a free port with its own in-memory
        /// database. Tests on Puerto therefore see each other's tables, so each test makes a table
        /// with its own name. Sessions on PuertoInactivo close after one idle second.
        /// </summary>
        private static readonly int Puerto = Servidor.Iniciar(0, 600);
        private static readonly int PuertoInactivo = Servidor.Iniciar(0, 1);

        /// <summary>
        /// This only sets the address, with no login, so calls that need a session get the server's
        /// fault.
        /// </summary>
        private static KAcRptGP Unir(int puerto)
        {
            KAcRptGP servidor = new KAcRptGP();
            servidor.Set_Appserver("localhost", puerto.ToString());
            return servidor;
        }

        private static KAcRptGP Conectar(int puerto, string usuario = "ana")
        {
            KAcRptGP servidor = Unir(puerto);
            object datos;
            string error;
            // The result is not checked. With usuario "" the login is refused, yet the instance
            // keeps those login data.
            servidor.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
            return servidor;
        }

        private static object[] Sql(KAcRptGP servidor, params object[] sql)
        {
            object datos;
            string error;
            Assert.Equal(0, servidor.EjecutarSQL(sql, out datos, out error));
            return (object[])datos;
        }

        [Fact]
        public void ProgramLogin_LetsInRefusesEmptyUserAndReportsNoConnection()
        {
            KAcRptGP servidor = Unir(Puerto);
            object datos;
            string error;
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario y contraseña son obligatorios", error);
            Assert.Empty((object[])datos);
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "luis", "clave" }, out datos, out error));
            Assert.Equal("luis", ((object[])datos)[0]);

            // A free port is taken and released at once, so nothing listens there.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string puertoCerrado = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            servidor.Set_Appserver("localhost", puertoCerrado);
            // An unreachable server gives 0, not 1, with an error text that names the port.
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "luis", "clave" }, out datos, out error));
            Assert.Contains(puertoCerrado, error);
        }

        [Fact]
        public void EjecutarSQL_RunsWithValuesAndReportsErrors()
        {
            KAcRptGP servidor = Conectar(Puerto);
            Sql(servidor, "CREATE TABLE sql_t (a, b)");
            Sql(servidor, "INSERT INTO sql_t VALUES (?1, ?2)", 7, "siete");
            // SQLite hands integers back as Int64, hence 7L.
            Assert.Equal(new object[] { new object[] { 7L, "siete" } }, Sql(servidor, "SELECT * FROM sql_t"));

            object datos;
            string error;
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
            Assert.Empty((object[])datos);
        }

        [Fact]
        public void AS_GetRecords_LimitsRowsAndNormalizesParams()
        {
            KAcRptGP servidor = Conectar(Puerto);
            Sql(servidor, "CREATE TABLE registros (id, nombre)");
            Sql(servidor, "INSERT INTO registros VALUES (1, 'a'), (2, 'b'), (3, 'c')");
            int recs;
            // A DBNull Params comes back as an empty string, and a null CommandText reads the
            // whole table.
            object parametros = DBNull.Value, owner = null;
            object filas = servidor.AS_GetRecords("registros", 2, out recs, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, filas);
            Assert.Equal(2, recs);
            Assert.Equal("", parametros);

            // A single value, not an array, binds to ?1.
            parametros = 3;
            filas = servidor.AS_GetRecords("registros", -1, out recs, 0, "SELECT nombre FROM registros WHERE id = ?1", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "c" } }, filas);
            Assert.Equal(1, recs);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsRowsAndAnswersDBNull()
        {
            KAcRptGP servidor = Conectar(Puerto);
            Sql(servidor, "CREATE TABLE altas (id, nombre)");
            int errores;
            object owner = null;
            object delta = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } };
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("altas", delta, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, Sql(servidor, "SELECT * FROM altas"));
        }

        [Fact]
        public void AS_Execute_RunsCommandWithParams()
        {
            KAcRptGP servidor = Conectar(Puerto);
            Sql(servidor, "CREATE TABLE ejecutadas (id, nombre)");
            object parametros = new object[] { 5, "cinco" }, owner = null;
            servidor.AS_Execute("ejecutadas", "INSERT INTO ejecutadas VALUES (?1, ?2)", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 5L, "cinco" } }, Sql(servidor, "SELECT * FROM ejecutadas"));
        }

        [Fact]
        public void AS_GetProviderNames_ListsTables()
        {
            KAcRptGP servidor = Conectar(Puerto);
            Sql(servidor, "CREATE TABLE nombres_t (a)");
            string[] nombres = ((string)servidor.AS_GetProviderNames()).Split(',');
            Assert.Contains("salidas", nombres);
            Assert.Contains("nombres_t", nombres);
        }

        [Fact]
        public void AS_GetParams_GivesColumnNames()
        {
            KAcRptGP servidor = Conectar(Puerto);
            Sql(servidor, "CREATE TABLE parametros (codigo, valor)");
            object owner = null;
            Assert.Equal(new object[] { "codigo", "valor" }, servidor.AS_GetParams("parametros", ref owner));
        }

        [Fact]
        public void AS_RowRequest_FindsRowByFirstColumn()
        {
            KAcRptGP servidor = Conectar(Puerto);
            Sql(servidor, "CREATE TABLE filas (codigo, valor)");
            Sql(servidor, "INSERT INTO filas VALUES (1, 'uno'), (2, 'dos')");
            object owner = null;
            Assert.Equal(new object[] { 2L, "dos" }, servidor.AS_RowRequest("filas", 2, 0, ref owner));
            Assert.Null(servidor.AS_RowRequest("filas", 9, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest_SendsDataAndDBNullAsEmptyString()
        {
            KAcRptGP servidor = Conectar(Puerto);
            Assert.Equal(new object[] { 1, "a" }, servidor.AS_DataRequest("p", new object[] { 1, "a" }));
            // DBNull travels as "" and comes back inside a one-item array.
            Assert.Equal(new object[] { "" }, servidor.AS_DataRequest("p", DBNull.Value));
        }

        [Fact]
        public void Generic_CarriesCompanyAndSendsDBNullAsEmptyString()
        {
            KAcRptGP servidor = Conectar(Puerto, "eva");
            servidor.AsignaEmpresa(new object[] { "E01" });
            object datos;
            Assert.Equal(2, servidor.Generic(new object[] { "x", 4 }, out datos));
            Assert.Equal(new object[] { "eva", "E01", "x", 4 }, datos);
            // DBNull becomes the single item "", so the count is 1.
            Assert.Equal(1, servidor.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "eva", "E01", "" }, datos);
        }

        [Fact]
        public void ActualizarSalidas_RecordsProgramAndUser()
        {
            KAcRptGP servidor = Conectar(Puerto, "teo");
            servidor.ActualizarSalidas("PRG11");
            // The query filters by program because every test on Puerto writes to the one salidas
            // table. The fecha column changes on every call, so it is left out.
            Assert.Equal(new object[] { new object[] { "PRG11", "teo" } }, Sql(servidor, "SELECT programa, usuario FROM salidas WHERE programa = ?1", "PRG11"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesOnePathPerProgram()
        {
            KAcRptGP servidor = Conectar(Puerto);
            object rutas;
            servidor.BuscarPathProgramaArreglo(new object[] { "nom", "rep" }, "-v", "ADM", "U7", out rutas);
            Assert.Equal(new object[] { "ADM/U7/nom -v", "ADM/U7/rep -v" }, rutas);
        }

        [Fact]
        public void GenerarRMT_CountsNonEmptyItems()
        {
            // Both "" and null count as empty, giving 2 of 4.
            Assert.Equal(2, Conectar(Puerto).GenerarRMT(new object[] { "a", "", null, "b" }));
        }

        [Fact]
        public void BuscarFechaServidor_GivesServerNow()
        {
            KAcRptGP servidor = Unir(Puerto);
            // This call needs no login. The minute on either side absorbs the time the call takes.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ServiceFault_ReachesCallerWithItsOwnText()
        {
            KAcRptGP servidor = Unir(Puerto);
            object datos;
            COMException ex = Assert.Throws<COMException>(() => servidor.Generic(new object[] { 1 }, out datos));
            // A fault from the service arrives with its text alone, without the exception type
            // that other failures put first.
            Assert.Equal("No se ha iniciado sesión en el servidor de aplicaciones", ex.Message);
        }

        [Fact]
        public void LostSession_RetryingCallsLogInAgainOthersThrowAndDisposeAborts()
        {
            KAcRptGP registros = Conectar(PuertoInactivo), sql = Conectar(PuertoInactivo), generic = Conectar(PuertoInactivo);
            KAcRptGP execute = Conectar(PuertoInactivo), rechazado = Conectar(PuertoInactivo, "");
            // The wait is longer than the one-second idle limit, so the server has dropped all
            // five sessions.
            Thread.Sleep(2500);

            int recs;
            object parametros = "uno", owner = null, datos;
            // AS_GetRecords and EjecutarSQL log in again with the stored data and run the call
            // once more.
            Assert.Equal(new object[] { new object[] { "uno" } }, registros.AS_GetRecords("salidas", -1, out recs, 0, "SELECT ?1", ref parametros, ref owner));
            Assert.Equal(new object[] { new object[] { 2L } }, Sql(sql, "SELECT 1 + 1"));

            COMException ex = Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out datos));
            // Calls that are not retried fail with a text that starts with the exception type's
            // name and ends with Inactividad.
            Assert.StartsWith("System.ServiceModel.", ex.Message);
            Assert.EndsWith(Inactividad, ex.Message);
            // Dispose on the lost channel does not throw.
            generic.Dispose();

            parametros = null;
            ex = Assert.Throws<COMException>(() => execute.AS_Execute("salidas", "SELECT 1", ref parametros, ref owner));
            // AS_Execute fails too, but its text names no exception type and does not carry
            // Inactividad.
            Assert.DoesNotContain(Inactividad, ex.Message);
            Assert.False(ex.Message.StartsWith("System."));

            // The stored login data is refused again, and the refusal's text reaches the caller.
            ex = Assert.Throws<COMException>(() => rechazado.AS_GetRecords("salidas", -1, out recs, 0, "", ref parametros, ref owner));
            Assert.Equal("Usuario y contraseña son obligatorios", ex.Message);
        }

        [Fact]
        public void TimedOutUpdates_AreNotSentAgain()
        {
            KAcRptGP updates = Conectar(Puerto), sql = Conectar(Puerto);
            // Each insert into lenta keeps the server busy for seconds, longer than the calls wait.
            Sql(sql, "CREATE TABLE lentas (id)");
            Sql(sql, "CREATE VIEW lenta AS SELECT id FROM lentas");
            Sql(sql, "CREATE TRIGGER lenta_alta INSTEAD OF INSERT ON lenta BEGIN INSERT INTO lentas SELECT NEW.id FROM (WITH RECURSIVE c(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM c WHERE n < 10000000) SELECT max(n) FROM c); END");
            // OperationTimeout is set through the private field com by reflection, so renaming
            // that field breaks this test.
            foreach (KAcRptGP servidor in new[] { updates, sql })
            {
                ((IContextChannel)typeof(KAcRptGP).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(servidor)).OperationTimeout = TimeSpan.FromSeconds(1);
            }

            int errores;
            object owner = null, datos;
            string error;
            COMException ex = Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("lenta", new object[] { new object[] { 1 } }, 0, out errores, ref owner));
            // This is the exact text: the type name and Inactividad with nothing between them.
            Assert.Equal("System.TimeoutException" + Inactividad, ex.Message);
            ex = Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT INTO lenta VALUES (2)" }, out datos, out error));
            Assert.Equal("System.TimeoutException" + Inactividad, ex.Message);
            // The lock in Consultar makes this read wait for both inserts still running on the
            // server, so each id shows up once. A call sent again would add a duplicate.
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, Sql(Conectar(Puerto), "SELECT id FROM lentas ORDER BY id"));
        }

        [Fact]
        public void Dispose_ClosesLiveChannel()
        {
            KAcRptGP vivo = Conectar(Puerto);
            vivo.Dispose();
            // After Dispose a call fails, with the text starting with the name of
            // ObjectDisposedException.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => vivo.BuscarFechaServidor()).Message);
        }
    }
}
