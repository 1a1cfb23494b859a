using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

namespace SoldeVex.Core.DataAccess
{
    /// <summary>
    /// A named value bound to the statement that ExecuteToDictionary runs.
    /// </summary>
    public class DBParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Holds the process-wide database access object.
    /// </summary>
    public class DbUtil
    {
        private static DbUtil instance;
        private readonly Database _database = new Database();

        public static DbUtil Instance
        {
            get { return instance ?? (instance = new DbUtil()); }
        }

        public Database database
        {
            get { return _database; }
        }
    }

    /// <summary>
    /// Keeps one SqlConnection to Config.applicationSt open for its life, so temporary tables
    /// created by one call stay readable by the next calls.
    /// </summary>
    public class Database
    {
        private SqlConnection connection;

        /// <summary>
        /// Runs sql and returns the rows of its first result set, each as a dictionary keyed by
        /// column name. A failure is not thrown: its message comes back in msg.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> ExecuteToDictionary(DBParameter[] parameters, out DBParameter[] outParameters, string sql, out string msg)
        {
            var rows = new List<Dictionary<string, object>>();
            outParameters = new DBParameter[0];
            msg = string.Empty;
            try
            {
                if (connection == null || connection.State != ConnectionState.Open)
                {
                    if (connection != null) connection.Dispose();
                    connection = new SqlConnection(Config.applicationSt);
                    connection.Open();
                }
                using (var cmd = new SqlCommand(sql, connection))
                {
                    foreach (var p in parameters)
                        cmd.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            for (int i = 0; i < reader.FieldCount; i++)
                                row[reader.GetName(i)] = reader.GetValue(i);
                            rows.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return rows;
        }
    }
}
