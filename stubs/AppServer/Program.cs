// Stand-in for the application server, which can't be had here (the real one is a whole business
// back end). It hosts KNmIsarlBD.ServiceReference.IAppServerWcf over net.tcp on loopback and answers
// from an in-memory SQLite database made at start from seed.sql.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery.Discovery;
using KNmIsarlBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerWcf
    {
        static SqliteConnection db;
        // The session's state: who logged in, the company it works for and its running process.
        string user, company;
        int done, total;

        public static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]));
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port)
        {
            lock (typeof(AppServerService))
                if (db == null)
                {
                    db = new SqliteConnection("Data Source=:memory:");
                    db.Open();
                    Run(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql")));
                }
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/");
            KnownTypesBehavior.Apply(endpoint.Contract);
            host.Open();
            return host;
        }

        /// <summary>Runs sql with values bound to its parameters in order; returns the rows it reads.</summary>
        static List<object[]> Run(string sql, params object[] values)
        {
            lock (db)
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (object value in values)
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    List<object[]> rows = new List<object[]>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    return rows;
                }
        }

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("Sesión no iniciada: llame primero a ProgramLogin");
        }

        /// <summary>The provider's table name, quoted, once it is known to be a table.</summary>
        string Table(string provider)
        {
            CheckLogin();
            if (Run("SELECT name FROM sqlite_master WHERE type = 'table' AND name = ?", provider).Count == 0)
                throw new FaultException("Proveedor desconocido: " + provider);
            return "\"" + provider + "\"";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            List<object[]> found = Run("SELECT user, name FROM users WHERE user = ? AND password = ?", pDataIN[0], pDataIN[1]);
            pDataOUT = found.FirstOrDefault();
            pStError = found.Count == 0 ? "Usuario o clave no válidos" : "";
            if (found.Count == 0)
                return 1;
            user = (string)pDataOUT[0];
            return 0;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(r => r[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Run("PRAGMA table_info(" + Table(ProviderName) + ")").Select(r => r[1]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string column = (string)((object[])AS_GetParams(ProviderName, ref OwnerData))[0];
            return Run("SELECT * FROM " + Table(ProviderName) + " WHERE \"" + column + "\" = ?", Row).FirstOrDefault();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> rows = string.IsNullOrEmpty(CommandText) ? Run("SELECT * FROM " + Table(ProviderName)) : RunLoggedIn(CommandText, Params);
            object[] result = rows.Take(Count >= 0 ? Count : rows.Count).ToArray<object>();
            RecsOut = result.Length;
            return result;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string table = Table(ProviderName);
            List<object> failed = new List<object>();
            foreach (object[] row in (object[])Delta)
                try
                {
                    Run("INSERT INTO " + table + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row);
                }
                catch (SqliteException)
                {
                    failed.Add(row);
                }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RunLoggedIn(CommandText, Params as object[] ?? new[] { Params });
        }

        List<object[]> RunLoggedIn(string sql, object[] values)
        {
            CheckLogin();
            return Run(sql, values);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Run("INSERT INTO exits (user, program, time) VALUES (?, ?, ?)", user, pStCodProg, DateTime.Now.ToString("s"));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => Run("SELECT path FROM programs WHERE code = ?", code).Select(r => r[0]).FirstOrDefault()).ToArray();
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            lock (db)
            {
                Run("INSERT INTO rmt (company, vals) VALUES (?, ?)", company, string.Join("|", pDataIN));
                return Convert.ToInt32(Run("SELECT last_insert_rowid()")[0][0]);
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = RunLoggedIn((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        public int procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            CheckLogin();
            total = Convert.ToInt32(pDataIn[0]);
            done = 0;
            pDataOut = new object[] { done, total };
            pStError = "";
            return 0;
        }

        public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            CheckLogin();
            pDataOut = null;
            pStError = done < total ? "" : "Ningún proceso en curso";
            if (done >= total)
                return 1;
            done++;
            pDataOut = new object[] { done, total };
            return 0;
        }
    }
}
