// Stand-in for the maker's MIROLIX.Flux framework, which no registry serves: only the members
// that this site calls. The database access hands on to Npgsql and the JSON to Newtonsoft.Json.
using System;
using System.Configuration;
using System.Data;
using Newtonsoft.Json;
using Npgsql;

namespace MIROLIX.Flux
{
    public enum EventType
    {
        Error,
        Warning,
        Information,
        Data
    }

    public static class Core
    {
        public static string SerializeObjectToJSON(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}

namespace MIROLIX.Flux.Windows
{
    /// <summary>
    /// Runs SQL against the connection string of the given name; the values passed are bound to
    /// the parameters @p0, @p1, ... in order. Between BeginTransaction and Commit or Rollback every
    /// command runs on one connection inside one transaction.
    /// </summary>
    public class WindowsDatabaseAccess
    {
        private readonly string connectionString;
        private NpgsqlConnection transactionConnection;
        private NpgsqlTransaction transaction;

        public WindowsDatabaseAccess(string connectionStringName)
        {
            connectionString = ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
        }

        public DataTable ExecuteDataTable(string sql, params object[] values)
        {
            return Run(sql, values, command =>
            {
                DataTable table = new DataTable();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            });
        }

        public int ExecuteNonQuery(string sql, params object[] values)
        {
            return Run(sql, values, command => command.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql, params object[] values)
        {
            return Run(sql, values, command => command.ExecuteScalar());
        }

        public void BeginTransaction()
        {
            transactionConnection = new NpgsqlConnection(connectionString);
            transactionConnection.Open();
            transaction = transactionConnection.BeginTransaction();
        }

        public void Commit()
        {
            transaction.Commit();
            EndTransaction();
        }

        public void Rollback()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                EndTransaction();
            }
        }

        private void EndTransaction()
        {
            transactionConnection.Dispose();
            transactionConnection = null;
            transaction = null;
        }

        private T Run<T>(string sql, object[] values, Func<NpgsqlCommand, T> execute)
        {
            NpgsqlConnection connection = transactionConnection ?? new NpgsqlConnection(connectionString);
            try
            {
                if (transactionConnection == null)
                    connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection, transaction))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                    return execute(command);
                }
            }
            finally
            {
                if (transactionConnection == null)
                    connection.Dispose();
            }
        }
    }
}
