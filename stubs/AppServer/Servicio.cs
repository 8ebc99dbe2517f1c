// Stand-in for the application server's service: one instance per session, over one SQLite
// database held in memory and shared by all sessions, where each table is a provider. Not the
// real server: its sign-in lets in any non-empty user and password.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KAcRptGPBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servicio : IKAcRptGPWCF
    {
        private readonly SqliteConnection db;
        private string usuario;
        private object empresa;

        public Servicio(SqliteConnection db)
        {
            this.db = db;
        }

        #region Datos

        /// <summary>
        /// Runs sql with the values bound to ?1, ?2, … and returns at most max rows (all when -1),
        /// each an object[] with database NULLs as null.
        /// </summary>
        private object[] Consultar(string sql, object[] valores, int max = -1)
        {
            lock (db)
            {
                SqliteCommand cmd = new SqliteCommand(sql, db);
                for (int i = 0; valores != null && i < valores.Length; i++)
                {
                    cmd.Parameters.AddWithValue("?" + (i + 1), valores[i] ?? DBNull.Value);
                }
                List<object> filas = new List<object>();
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (filas.Count != max && reader.Read())
                    {
                        object[] fila = new object[reader.FieldCount];
                        reader.GetValues(fila);
                        filas.Add(fila.Select(v => v == DBNull.Value ? null : v).ToArray());
                    }
                }
                return filas.ToArray();
            }
        }

        private object[] PrimeraColumna(string sql, object valor)
        {
            return Consultar(sql, new[] { valor }).Select(f => ((object[])f)[0]).ToArray();
        }

        private object[] Columnas(string proveedor)
        {
            return PrimeraColumna("SELECT name FROM pragma_table_info(?1)", proveedor);
        }

        private void ValidarSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("No se ha iniciado sesión en el servidor de aplicaciones");
            }
        }

        #endregion

        #region IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            List<object> fallidas = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    string marcas = string.Join(", ", fila.Select((v, i) => "?" + (i + 1)));
                    Consultar("INSERT INTO " + ProviderName + " VALUES (" + marcas + ")", fila);
                }
                catch (SqliteException)
                {
                    fallidas.Add(fila);
                }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : fallidas.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            string sql = CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText;
            object[] filas = Consultar(sql, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return string.Join(",", PrimeraColumna("SELECT name FROM sqlite_master WHERE type = ?1 ORDER BY name", "table"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            string sql = "SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = ?1";
            return Consultar(sql, new[] { Row }, 1).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Consultar(CommandText, Params as object[] ?? new[] { Params });
        }

        #endregion

        #region IKAcRptGPWCF

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string clave = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (usuarioIN == "" || clave == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario y contraseña son obligatorios";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Consultar("INSERT INTO salidas (programa, usuario, fecha) VALUES (?1, ?2, ?3)", new object[] { pStCodProg, usuario, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            string sufijo = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + sufijo)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Count(d => !string.IsNullOrEmpty(Convert.ToString(d)));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        #endregion
    }
}
