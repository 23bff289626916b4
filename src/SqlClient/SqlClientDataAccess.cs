using System;
using System.Data;
using System.Data.SqlClient;

namespace FENTATRO.FrameworkV2.DataLayer.SqlClient
{
    /// <summary>
    /// Database access object for SQL Server.
    /// </summary>
    public class SqlClientDataAccess : DataAccess
    {
        /// <summary>
        /// Constructor for initializing the connection string.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        public SqlClientDataAccess(string connectionString)
        {
            // Every connection is made from this string; nothing checks it here, so a bad string
            // fails only at Open.
            this._connectionString = connectionString;
        }

        /// <summary>
        /// Create SqlConnection instance for SQL Server
        /// </summary>
        /// <returns>SqlClient.SqlConnection</returns>
        public override IDbConnection CreateConnection()
        {
            return new SqlConnection(this._connectionString);
        }

        /// <summary>
        /// Create a SqlCommand instance for SQL Server
        /// </summary>
        /// <param name="sql">Fully sql statment</param>
        /// <returns></returns>
        public override IDbCommand CreateCommand(string sql)
        {
            // The command gets no connection; the caller must set one before it runs.
            IDbCommand cmd = new SqlCommand();
            cmd.CommandText = sql;            
            return cmd;
        }

        /// <summary>
        /// Create a IDbCommand instance for different ProviderType
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDbCommand CreateCommand(string sql, params IDataParameter[] parameters)
        {            
            // The connection is created closed and owned by whoever runs the command; the Execute
            // methods of DataAccess close and dispose it.
            SqlConnection conn = new SqlConnection(_connectionString);
            IDbCommand cmd = new SqlCommand(sql,conn);
            cmd.CommandText = sql;

            // A null or empty params array leaves the command without parameters.
            if (parameters != null && parameters.Length > 0)
            {
                // A parameter object can sit in only one command's collection at a time, so it
                // cannot go into two live commands.
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return cmd;
        }

        /// <summary>
        /// Create a IDbCommand instance for different ProviderType
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="connection">Sql Connection</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDbCommand CreateCommand(string sql, IDbConnection connection, params IDataParameter[] parameters)
        {
            IDbCommand cmd = new SqlCommand();
            // Must be a SqlConnection; the SqlCommand setter throws on any other type.
            cmd.Connection = connection;
            cmd.CommandText = sql;

            // CommandType is not set here; callers that need a stored procedure set it after this
            // call.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return cmd;
        }

        /// <summary>
        /// Create a SqlDataAdapter for SQL Server
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="commandType">CommandType</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDataAdapter CreateAdapter(string sql, CommandType commandType, params IDataParameter[] parameters)
        {
            // The connection stays closed; Fill opens it and closes it again.
            SqlConnection conn = new SqlConnection(_connectionString);
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.CommandType = commandType;
               
            if (parameters != null && parameters.Length > 0)
            {
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return new SqlDataAdapter(cmd);
        }

        /// <summary>
        /// Create a SqlDataAdapter for SQL Server
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="commandType">CommandType</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public override IDataAdapter CreateAdapter(string sql, CommandType commandType,IDbConnection connection, params IDataParameter[] parameters)
        {
            // The cast throws InvalidCastException when connection is not a SqlConnection.
            SqlCommand cmd = new SqlCommand(sql, (SqlConnection)connection);
            cmd.CommandType = commandType;

            if (parameters != null && parameters.Length > 0)
            {
                foreach (IDataParameter param in parameters)
                    cmd.Parameters.Add(param);
            }

            return new SqlDataAdapter(cmd);
        }
       
        /// <summary>
        /// Create a parameter object for SQL Server.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="type">Parameter type(DbType)</param>
        /// <param name="value">Parameter value.</param>
        /// <returns>SqlParameter</returns>
        public override IDataParameter CreateDataParameter(string name, System.Data.DbType type, object value)
        {
            // Passing the value first lets SqlParameter infer a type; DbType then overrides it.
            SqlParameter parameter = new SqlParameter(name, value);
            parameter.DbType = type;
            // A null value is sent as DBNull.Value, since a null Value makes the parameter be
            // treated as not supplied.
            if (value == null) parameter.Value = DBNull.Value;
            return parameter;
        }
        
    }
}
