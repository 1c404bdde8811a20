using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace VellevanX.Core.Helpers
{
    /// <summary>
    /// Runs stored procedures over SqlClient on the web.config connection strings it is given by name:
    /// the first for queries, the second (the same when only one is named) for the calls that change data.
    /// A caller may pass its own open connection and transaction instead.
    /// </summary>
    public class DBHelper
    {
        private readonly string queryConnectionString;
        private readonly string updateConnectionString;

        public DBHelper(string connectionName) : this(connectionName, connectionName)
        {
        }

        public DBHelper(string queryConnectionName, string updateConnectionName)
        {
            queryConnectionString = ConfigurationManager.ConnectionStrings[queryConnectionName].ConnectionString;
            updateConnectionString = ConfigurationManager.ConnectionStrings[updateConnectionName].ConnectionString;
        }

        /// <summary>A parameter; with nullable, a null value is sent as SQL NULL rather than left out.</summary>
        public static SqlParameter NewParameter<T>(string name, T value, bool nullable = false)
        {
            object parameterValue = value;
            if (nullable && parameterValue == null)
                parameterValue = DBNull.Value;
            return new SqlParameter(name, parameterValue);
        }

        /// <summary>The first row of the procedure's result, or null when it has none.</summary>
        public DataRow GetQueryDataRow(string procedure, List<SqlParameter> parameters, int timeout = 30,
            SqlConnection connection = null, SqlTransaction transaction = null)
        {
            DataTable table = GetQueryDataTable(procedure, parameters, timeout, connection, transaction);
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        public DataTable GetQueryDataTable(string procedure, List<SqlParameter> parameters, int timeout = 30,
            SqlConnection connection = null, SqlTransaction transaction = null)
        {
            return Run(queryConnectionString, procedure, parameters, timeout, connection, transaction, command =>
            {
                DataTable table = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    adapter.Fill(table);
                return table;
            });
        }

        /// <summary>The number of rows the procedure changed.</summary>
        public int GetQueryRowCount(string procedure, List<SqlParameter> parameters, int timeout = 30,
            SqlConnection connection = null, SqlTransaction transaction = null)
        {
            return Run(updateConnectionString, procedure, parameters, timeout, connection, transaction, command => command.ExecuteNonQuery());
        }

        /// <summary>The procedure's return value (0 for success).</summary>
        public int GetQueryResultCode(string procedure, List<SqlParameter> parameters, int timeout = 30,
            SqlConnection connection = null, SqlTransaction transaction = null)
        {
            return Run(updateConnectionString, procedure, parameters, timeout, connection, transaction, command =>
            {
                SqlParameter returnValue = command.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;
                command.ExecuteNonQuery();
                return (int)returnValue.Value;
            });
        }

        /// <summary>The first column of the first row, or default(T) when there is none or it is NULL.</summary>
        public T GetQueryScalar<T>(string procedure, List<SqlParameter> parameters, int timeout = 30,
            SqlConnection connection = null, SqlTransaction transaction = null)
        {
            return Run(queryConnectionString, procedure, parameters, timeout, connection, transaction, command =>
            {
                object value = command.ExecuteScalar();
                return value == null || value is DBNull ? default(T) : (T)Convert.ChangeType(value, typeof(T));
            });
        }

        /// <summary>A reader over the procedure's result; disposing it closes its connection.</summary>
        public SqlDataReader GetQueryReader(string procedure, List<SqlParameter> parameters, int timeout = 30)
        {
            SqlConnection connection = new SqlConnection(queryConnectionString);
            connection.Open();
            try
            {
                SqlCommand command = NewCommand(procedure, parameters, timeout, connection, null);
                SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                command.Parameters.Clear();
                return reader;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        private static SqlCommand NewCommand(string procedure, List<SqlParameter> parameters, int timeout,
            SqlConnection connection, SqlTransaction transaction)
        {
            SqlCommand command = new SqlCommand(procedure, connection, transaction);
            command.CommandType = CommandType.StoredProcedure;
            command.CommandTimeout = timeout;
            command.Parameters.AddRange(parameters.ToArray());
            return command;
        }

        private static T Run<T>(string connectionString, string procedure, List<SqlParameter> parameters, int timeout,
            SqlConnection connection, SqlTransaction transaction, Func<SqlCommand, T> execute)
        {
            SqlConnection ownConnection = null;
            if (connection == null)
            {
                connection = ownConnection = new SqlConnection(connectionString);
                connection.Open();
            }
            try
            {
                using (SqlCommand command = NewCommand(procedure, parameters, timeout, connection, transaction))
                {
                    try
                    {
                        return execute(command);
                    }
                    finally
                    {
                        // The caller's parameters may go into another command.
                        command.Parameters.Clear();
                    }
                }
            }
            finally
            {
                ownConnection?.Dispose();
            }
        }
    }
}
