using System;
using System.Data;
using System.Data.OleDb;

namespace FENTATRO.FrameworkV2.DataLayer.OleDb
{
    /// <summary>
    /// Database access object for OleDb.
    /// </summary>
    public class OleDbDataAccess : DataAccess
    {
        /// <summary>
        /// Constructor for initializing the connection string.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        public OleDbDataAccess(string connectionString)
        {
            // Every connection is made from this string; nothing checks it here.
            _connectionString = connectionString;
        }

        /// <summary>
        /// Create OleDbConnection instance for OleDb
        /// </summary>
        /// <returns>OleDbConnection</returns>
        public override IDbConnection CreateConnection()
        {
            // The connection is created closed; the caller opens and disposes it.
            return new OleDbConnection(_connectionString);
        }

        /// <summary>
        /// Create a OleDbCommand instance for OleDb
        /// </summary>
        /// <param name="sql">Fully sql statment</param>
        /// <returns></returns>
        public override IDbCommand CreateCommand(string sql)
        {
            // The command gets no connection; the caller must set one before it runs.
            IDbCommand cmd = new OleDbCommand();
            cmd.CommandText = sql;
            return cmd;
        }

        /// <summary>
        /// Create a IDbCommand instance for OleDb
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDbCommand CreateCommand(string sql, params IDataParameter[] parameters)
        {
            // The connection is created closed and owned by whoever runs the command; the Execute
            // methods of DataAccess close and dispose it.
            OleDbConnection conn = new OleDbConnection(_connectionString);
            IDbCommand cmd = new OleDbCommand(sql, conn);
            cmd.CommandText = sql;

            // A null or empty params array leaves the command without parameters.
            if (parameters != null && parameters.Length > 0)
            {
                // OLE DB binds parameters by position, so the array order must match the
                // placeholders in sql.
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return cmd;
        }

        /// <summary>
        /// Create a IDbCommand instance for OleDb
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="connection">Sql Connection</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDbCommand CreateCommand(string sql, IDbConnection connection, params IDataParameter[] parameters)
        {
            IDbCommand cmd = new OleDbCommand();
            // Must be an OleDbConnection; the OleDbCommand setter throws on any other type.
            cmd.Connection = connection;
            cmd.CommandText = sql;

            if (parameters != null && parameters.Length > 0)
            {
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return cmd;
        }

        /// <summary>
        /// Create a OleDbDataAdapter for OleDb
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="commandType">CommandType</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDataAdapter CreateAdapter(string sql, CommandType commandType, params IDataParameter[] parameters)
        {
            // The connection stays closed; Fill opens it and closes it again.
            OleDbConnection conn = new OleDbConnection(_connectionString);
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            cmd.CommandType = commandType;

            if (parameters != null && parameters.Length > 0)
            {
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return new OleDbDataAdapter(cmd);
        }

        /// <summary>
        /// Create a OleDbDataAdapter for OleDb
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="commandType">CommandType</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDataAdapter CreateAdapter(string sql, CommandType commandType, IDbConnection connection, params IDataParameter[] parameters)
        {
            // The cast throws InvalidCastException when connection is not an OleDbConnection.
            OleDbCommand cmd = new OleDbCommand(sql, (OleDbConnection)connection);
            cmd.CommandType = commandType;

            if (parameters != null && parameters.Length > 0)
            {
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return new OleDbDataAdapter(cmd);
        }

        /// <summary>
        /// Create a parameter object for OleDb.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="type">Parameter type(DbType)</param>
        /// <param name="value">Parameter value.</param>
        /// <returns>OleDbParameter</returns>
        public override IDataParameter CreateDataParameter(string name, System.Data.DbType type, object value)
        {
            // Passing the value first lets the provider infer a type; DbType then overrides it.
            OleDbParameter parameter = new OleDbParameter(name, value);
            parameter.DbType = type;
            // A null value is sent as DBNull.Value, since a null Value means no value is supplied.
            if (value == null) parameter.Value = DBNull.Value;
            return parameter;
        }
    }
}
