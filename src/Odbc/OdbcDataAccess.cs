using System;
using System.Data;
using System.Data.Odbc;

namespace FENTATRO.FrameworkV2.DataLayer.Odbc
{
    /// <summary>
    /// Database access object for Odbc.
    /// </summary>
    public class OdbcDataAccess : DataAccess
    {
        /// <summary>
        /// Constructor for initializing the connection string.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        public OdbcDataAccess(string connectionString)
        {
            // Every connection is made from this string; nothing checks it here.
            this._connectionString = connectionString;
        }
        
        /// <summary>
        /// Create OdbcConnection instance for Odbc
        /// </summary>
        /// <returns>OdbcConnection</returns>
        public override IDbConnection CreateConnection()
        {
            // The connection is created closed; the caller opens and disposes it.
            return new OdbcConnection(this._connectionString);
        }

        /// <summary>
        /// Create a OdbcCommand instance for Odbc
        /// </summary>
        /// <param name="sql">Fully sql statment</param>
        /// <returns></returns>
        public override IDbCommand CreateCommand(string sql)
        {
            // The command gets no connection; the caller must set one before it runs.
            IDbCommand cmd = new OdbcCommand();
            cmd.CommandText = sql;
            return cmd;
        }

        /// <summary>
        /// Create a IDbCommand instance for Odbc
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDbCommand CreateCommand(string sql, params IDataParameter[] parameters)
        {
            // The connection is created closed and owned by whoever runs the command; the Execute
            // methods of DataAccess close and dispose it.
            OdbcConnection conn = new OdbcConnection(_connectionString);
            IDbCommand cmd = new OdbcCommand(sql, conn);
            cmd.CommandText = sql;

            // A null or empty params array leaves the command without parameters.
            if (parameters != null && parameters.Length > 0)
            {
                // ODBC binds parameters by position, so the array order must match the
                // placeholders in sql.
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return cmd;
        }

        /// <summary>
        /// Create a IDbCommand instance for Odbc
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="connection">Sql Connection</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDbCommand CreateCommand(string sql, IDbConnection connection, params IDataParameter[] parameters)
        {
            IDbCommand cmd = new OdbcCommand();
            // Must be an OdbcConnection; the OdbcCommand setter throws on any other type.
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
        /// Create a OdbcDataAdapter for Odbc
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="commandType">CommandType</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDataAdapter CreateAdapter(string sql, CommandType commandType, params IDataParameter[] parameters)
        {
            // The connection stays closed; Fill opens it and closes it again.
            OdbcConnection conn = new OdbcConnection(_connectionString);
            OdbcCommand cmd = new OdbcCommand(sql, conn);
            cmd.CommandType = commandType;

            if (parameters != null && parameters.Length > 0)
            {
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return new OdbcDataAdapter(cmd);
        }

        /// <summary>
        /// Create a OdbcDataAdapter for Odbc
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="commandType">CommandType</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDataAdapter CreateAdapter(string sql, CommandType commandType, IDbConnection connection, params IDataParameter[] parameters)
        {
            // The cast throws InvalidCastException when connection is not an OdbcConnection.
            OdbcCommand cmd = new OdbcCommand(sql, (OdbcConnection)connection);
            cmd.CommandType = commandType;

            if (parameters != null && parameters.Length > 0)
            {
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return new OdbcDataAdapter(cmd);
        }

        /// <summary>
        /// Create a parameter object for Odbc.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="type">Parameter type(DbType)</param>
        /// <param name="value">Parameter value.</param>
        /// <returns>OdbcParameter</returns>
        public override IDataParameter CreateDataParameter(string name, System.Data.DbType type, object value)
        {
            // Passing the value first lets the provider infer a type; DbType then overrides it.
            OdbcParameter parameter = new OdbcParameter(name,value);
            parameter.DbType = type;
            // A null value is sent as DBNull.Value, since a null Value means no value is supplied.
            if (value == null) parameter.Value = DBNull.Value;
            return parameter;
        }
    }
}
