using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KFdLogisBD.Tests
{
    public class KFdLogisTests : IClassFixture<ServidorKactus>
    {
        private readonly ServidorKactus servidor;
        /// <summary>
        /// Passed to the calls that take OwnerData by reference; xUnit builds a new instance for
        /// each test, so it starts as null every time.
        /// </summary>
        private object ownerData;

        public KFdLogisTests(ServidorKactus servidor)
        {
            this.servidor = servidor;
        }

        private KFdLogis Ingresar()
        {
            KFdLogis kactus = new KFdLogis();
            kactus.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
            return kactus;
        }

        /// <summary>
        /// Asserts that the statement succeeded and returns its rows; each row is an object[].
        /// </summary>
        private static object[] Sql(KFdLogis kactus, string sql)
        {
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { sql }, out object filas, out _));
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            using (KFdLogis kactus = new KFdLogis())
            {
                kactus.Set_Appserver("localhost", servidor.Puerto);
                // An empty key gives 1 and a message; the same client then logs in on the same
                // session.
                Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out _, out string error));
                Assert.NotEmpty(error);
                Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out object dataOut, out _));
                Assert.Equal("ana", ((object[])dataOut)[0]);
            }
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElErrorDeLaBase()
        {
            using (KFdLogis kactus = Ingresar())
            {
                Sql(kactus, "CREATE TABLE CIUDADES(CODIGO, NOMBRE)");
                Sql(kactus, "INSERT INTO CIUDADES VALUES (1, 'Cali')");
                // SQLite gives integers back as long, so the expected value is 1L.
                Assert.Equal(new object[] { 1L, "Cali" }, (object[])Sql(kactus, "SELECT * FROM CIUDADES")[0]);
                Assert.Equal(1, kactus.EjecutarSQL(new object[] { "SELECT * FROM NINGUNA" }, out _, out string error));
                Assert.Contains("no such table", error);
            }
        }

        [Fact]
        public void AS_GetRecords_CortaEnCount()
        {
            using (KFdLogis kactus = Ingresar())
            {
                Sql(kactus, "CREATE TABLE CARGOS(CODIGO)");
                Sql(kactus, "INSERT INTO CARGOS VALUES (1), (2), (3)");
                object parametros = DBNull.Value;
                object[] filas = (object[])kactus.AS_GetRecords("CARGOS", 2, out int recsOut, 0, null, ref parametros, ref ownerData);
                Assert.Equal(2, recsOut);
                Assert.Equal(new object[] { 2L }, (object[])filas[1]);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaLasFilas()
        {
            using (KFdLogis kactus = Ingresar())
            {
                Sql(kactus, "CREATE TABLE AREAS(CODIGO, NOMBRE)");
                object delta = new object[] { new object[] { 1, "Nomina" }, new object[] { 2, "Ventas" } };
                Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("AREAS", delta, 0, out int errores, ref ownerData));
                Assert.Equal(0, errores);
                Assert.Equal(2, Sql(kactus, "SELECT * FROM AREAS").Length);
            }
        }

        [Fact]
        public void AS_Execute_EjecutaElComando()
        {
            using (KFdLogis kactus = Ingresar())
            {
                object parametros = null;
                kactus.AS_Execute("", "CREATE TABLE BANCOS(CODIGO)", ref parametros, ref ownerData);
                Assert.Empty(Sql(kactus, "SELECT * FROM BANCOS"));
            }
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLasTablas()
        {
            using (KFdLogis kactus = Ingresar())
            {
                Assert.Contains("SALIDAS", (object[])kactus.AS_GetProviderNames());
            }
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            using (KFdLogis kactus = Ingresar())
            {
                Assert.Equal(new object[] { "USUARIO", "EMPRESA", "DATOS" }, (object[])kactus.AS_GetParams("RMT", ref ownerData));
            }
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            using (KFdLogis kactus = Ingresar())
            {
                Sql(kactus, "CREATE TABLE SEDES(CODIGO, NOMBRE)");
                Sql(kactus, "INSERT INTO SEDES VALUES ('S1', 'Norte'), ('S2', 'Sur')");
                Assert.Equal(new object[] { "S2", "Sur" }, (object[])kactus.AS_RowRequest("SEDES", "S2", 0, ref ownerData));
            }
        }

        [Fact]
        public void AS_DataRequest_DevuelveElPrimerValor()
        {
            using (KFdLogis kactus = Ingresar())
            {
                Assert.Equal(7L, kactus.AS_DataRequest("", new object[] { "SELECT 3 + 4" }));
            }
        }

        [Fact]
        public void Generic_DevuelveLoRecibido()
        {
            using (KFdLogis kactus = Ingresar())
            {
                Assert.Equal(2, kactus.Generic(new object[] { "a", 1 }, out object dataOut));
                Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);
                Assert.Equal(1, kactus.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, (object[])dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHora()
        {
            using (KFdLogis kactus = Ingresar())
            {
                // The server runs on the same machine, so it shares the test's clock; one minute
                // on each side is the margin.
                Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void AsignaEmpresa_MarcaSalidasYRMT()
        {
            using (KFdLogis kactus = Ingresar())
            {
                kactus.AsignaEmpresa(new object[] { "E01" });
                kactus.ActualizarSalidas("NOMINA");
                int rmt = kactus.GenerarRMT(new object[] { "a", "b" });
                Assert.Equal(new object[] { "NOMINA", "ana" }, (object[])Sql(kactus, "SELECT PROGRAMA, USUARIO FROM SALIDAS WHERE EMPRESA = 'E01'")[0]);
                Assert.Equal(new object[] { "ana", "a,b" }, (object[])Sql(kactus, "SELECT USUARIO, DATOS FROM RMT WHERE EMPRESA = 'E01'")[0]);
                Assert.Equal(new object[] { (long)rmt }, (object[])Sql(kactus, "SELECT COUNT(*) FROM RMT")[0]);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLasRutas()
        {
            using (KFdLogis kactus = Ingresar())
            {
                Sql(kactus, "CREATE TABLE IF NOT EXISTS PROGRAMAS(CODIGO, RUTA)");
                Sql(kactus, "INSERT INTO PROGRAMAS VALUES ('NOMINA', 'nomina/NmLiquid.exe')");
                // A code with no row, here "OTRO", gives an empty string in its place.
                kactus.BuscarPathProgramaArreglo(new object[] { "NOMINA", "OTRO" }, "", "", "ana", out object rutas);
                Assert.Equal(new object[] { "nomina/NmLiquid.exe", "" }, (object[])rutas);
            }
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            using (KFdLogis kactus = new KFdLogis())
            {
                kactus.Set_Appserver("localhost", servidor.Puerto);
                Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
            }
            using (KFdLogis kactus = Ingresar())
            {
                object parametros = DBNull.Value;
                // Reading a missing table fails in SQLite, and that error text is expected inside
                // the COMException.
                COMException ex = Assert.Throws<COMException>(() => kactus.AS_GetRecords("NINGUNA", -1, out _, 0, "", ref parametros, ref ownerData));
                Assert.Contains("no such table", ex.Message);
            }
        }

        [Fact]
        public void ConexionPerdida_ConectaEIngresaDeNuevo()
        {
            // otro stays logged in but idle across the restart, which ends every session; kactus
            // is expected to reconnect and log in again by itself (SELECT 1 gives one row), while
            // otro gets the timeout message instead.
            KFdLogis otro = Ingresar();
            using (KFdLogis kactus = Ingresar())
            {
                servidor.Detener();
                servidor.Iniciar();
                object parametros = DBNull.Value;
                kactus.AS_GetRecords("", -1, out int recsOut, 0, "SELECT 1", ref parametros, ref ownerData);
                Assert.Equal(1, recsOut);
                COMException ex = Assert.Throws<COMException>(() => otro.BuscarFechaServidor());
                Assert.Contains("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            }
        }

        [Fact]
        public void Dispose_CierraLaConexion()
        {
            KFdLogis kactus = Ingresar();
            kactus.Dispose();
            // After Dispose, any further call is expected to throw COMException.
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
