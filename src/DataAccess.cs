using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;

namespace FENTATRO.FrameworkV2.DataLayer
{
    /// <summary>
    /// Database Access Class.
    /// </summary>
    public abstract class DataAccess :IDisposable
    {
        /// <summary>
        /// Default Connection String.
        /// </summary>
        protected string _connectionString;       

        #region Create Connection/Command
        
        /// <summary>
        /// Create a IDbConnection instance for different ProviderType
        /// </summary>        
        public abstract IDbConnection CreateConnection();

        /// <summary>
        /// Create a IDataAdapter for different ProviderType
        /// </summary>        
        /// <param name="sql">SqlStatement</param>
        /// <param name="commandType">CommandType</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public abstract IDataAdapter CreateAdapter(string sql, CommandType commandType, params IDataParameter[] parameters);
        
        /// <summary>
        /// Create a IDataAdapter for different ProviderType
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="commandType">CommandType</param>
        /// <param name="connection">Connection</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public abstract IDataAdapter CreateAdapter(string sql, CommandType commandType, IDbConnection connection, params IDataParameter[] parameters);

        /// <summary>
        /// Create a IDbCommand instance for different ProviderType
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <returns></returns>
        public abstract IDbCommand CreateCommand(string sql);

        /// <summary>
        /// Create a IDbCommand instance for different ProviderType
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public abstract IDbCommand CreateCommand(string sql, params IDataParameter[] parameters);

        /// <summary>
        /// Create a IDbCommand instance for different ProviderType
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <param name="connection">Connection</param>
        /// <param name="parameters">Statemnet parameters</param>
        /// <returns></returns>
        public abstract IDbCommand CreateCommand(string sql, IDbConnection connection, params IDataParameter[] parameters);

        /// <summary>
        /// Create a instance of IDataParameter for different ProviderType
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="type">Parameter type</param>
        /// <param name="value">Parameter value</param>
        /// <returns></returns>
        public abstract IDataParameter CreateDataParameter(string name, System.Data.DbType type, object value);

        #endregion

     

        #region Execute Method
        /// <summary>
        /// Execute Non Query SQL for Insert/Delete/Update
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <returns></returns>
        public virtual int ExecuteNonQuery(string sql, params IDataParameter[] parameters)
        {
            // Plain text overload; the whole call runs in its own connection and its own
            // transaction.
            return this.ExecuteNonQuery(sql, CommandType.Text, parameters);
        }

        /// <summary>
        /// Execute Non Query SQL for Insert/Delete/Update
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <returns></returns>
        public virtual int ExecuteNonQuery(string sql, CommandType commandType, params IDataParameter[] parameters)
        {
            // Stays 0 only if an exception is thrown, in which case nothing is returned.
            int retval = 0;
            
            // This overload of CreateCommand gives the command a new connection of its own, which
            // this method opens here and disposes below.
            IDbCommand cmd = this.CreateCommand(sql, parameters);
            cmd.CommandType = commandType;

            try
            {                
                cmd.Connection.Open();
                // Every statement is wrapped in a transaction, so a multi-statement batch in sql
                // either fully commits or fully rolls back.
                cmd.Transaction = cmd.Connection.BeginTransaction();
                try
                {
                    retval = cmd.ExecuteNonQuery();
                    cmd.Transaction.Commit();
                }
                catch
                {
                    // Rollback runs before the rethrow so the connection is not closed with a
                    // pending transaction.
                    cmd.Transaction.Rollback();
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Closing and disposing the connection the command created is this method's job;
                // no caller holds a reference to it.
                cmd.Connection.Close();
                cmd.Connection.Dispose();
                cmd.Dispose();
            }
            return retval;
        }

        /// <summary>
        /// Execute Non Query SQL for Insert/Delete/Update
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <returns></returns>
        public virtual int ExecuteNonQuery(string sql, IDbConnection connection, IDbTransaction transaction, params IDataParameter[] parameters)
        {
            // Stays 0 only if the command throws.
            int retval = 0;

            // The caller owns connection and transaction; they must already be open and begun, and
            // neither is closed here.
            IDbCommand cmd = this.CreateCommand(sql, connection, parameters);
            // The transaction must belong to connection, or the provider rejects the command.
            cmd.Transaction = transaction;

            try
            {
                retval = cmd.ExecuteNonQuery();
            }
            catch
            {
                // On failure the caller's transaction is rolled back here, so the caller must not
                // commit or roll it back again after catching.
                transaction.Rollback();
                throw;
            }

            // On success nothing is committed; committing stays with the owner of the transaction.
            return retval;
        }

        /// <summary>
        /// Execute SQL query and return the first column of the first row.
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <returns></returns>
        public virtual object ExecuteScalar(string sql, params IDataParameter[] parameters)
        {
            return this.ExecuteScalar(sql, CommandType.Text, parameters);
        }

        /// <summary>
        /// Execute SQL query and return the first column of the first row.
        /// </summary>
        /// <param name="sql">SqlStatement</param>
        /// <returns></returns>
        public virtual object ExecuteScalar(string sql, CommandType commandType, params IDataParameter[] parameters)
        {
            // Replaced by the command's result; ExecuteScalar returns null when the query yields
            // no rows.
            object retval = 0;
            IDbCommand cmd = this.CreateCommand(sql, parameters);
            cmd.CommandType = commandType;
            try
            {
              
                // Unlike ExecuteNonQuery, no transaction is begun, so a statement with side
                // effects here is not rolled back on failure.
                cmd.Connection.Open();
                try
                {         
                    retval = cmd.ExecuteScalar();                 
                }
                catch
                {
                   
                    throw;
                }
            }
            catch
            {
               
                throw;
            }
            finally
            {
                // The connection is created inside CreateCommand, so the method disposes it after
                // reading the single value.
                cmd.Connection.Close();
                cmd.Connection.Dispose();
                cmd.Dispose();
            }
            return retval;
        }

        /// <summary>
        /// Execute SQL query to read data.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual IDataReader ExecuteReader(string sql, params IDataParameter[] parameters)
        {
            // Goes through the CloseConnection overload, so disposing the returned reader also
            // closes its connection.
            return this.ExecuteReader(sql, CommandType.Text, parameters);
        }

        /// <summary>
        /// Execute SQL query to read data.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual IDataReader ExecuteReader(string sql,IDbConnection connection, params IDataParameter[] parameters)
        {
          
            // The caller's connection is opened here and stays open after return; the caller must
            // close it once the reader is finished.
            IDataReader ret;
            IDbCommand cmd = this.CreateCommand(sql, connection, parameters);
            try
            {
                // Open throws if connection is already open, so pass a closed connection.
                cmd.Connection.Open();
                try
                {
                    // No CommandBehavior is given, so closing the reader leaves the connection
                    // open.
                    ret = cmd.ExecuteReader();
                }
                catch
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Execute SQL query to read data.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual IDataReader ExecuteReader(string sql, CommandType commandType, params IDataParameter[] parameters)
        {
            // The caller must dispose the returned reader, because that is the only thing that
            // closes the connection created for it.
            IDataReader ret;
            IDbCommand cmd = this.CreateCommand(sql, parameters);
            cmd.CommandType = commandType;
            try
            {
                cmd.Connection.Open();
                try
                {
                    // CloseConnection ties the life of the private connection to the reader, since
                    // this method never sees the connection again.
                    ret = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch  
                {
                    // No reader holds the connection then, so it is released here.
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                    throw;
                }
            }
            catch 
            {
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Execute SQL query to read data.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual DataSet ExecuteDataSet(string sql, params IDataParameter[] parameters)
        {
            return this.ExecuteDataSet(sql, CommandType.Text, parameters);
        }

        /// <summary>
        /// Execute SQL query to read data.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual DataSet ExecuteDataSet(string sql, CommandType commandType, params IDataParameter[] parameters)
        {
            DataSet ds = new DataSet();
            // The adapter's command carries a connection that is never opened here; Fill opens and
            // closes a closed connection by itself.
            IDataAdapter adapter = this.CreateAdapter(sql, commandType, parameters);
            try
            {
                // Each result set of the statement becomes one table, named Table, Table1 and so
                // on.
                adapter.Fill(ds);
            }
            catch 
            {
                throw;
            }
            return ds;
        }

        /// <summary>
        /// Execute batch item.
        /// </summary>
        /// <param name="batchItems">An list of ExecuteBatchItem.</param>
        /// <param name="transaction">Execute batch items within a transaction or not.</param>
        public virtual void ExecuteBatch(List<ExecuteBatchItem> batchItems,bool transaction)
        {
            // One connection is shared by every item, so items run in list order and a later item
            // can see the uncommitted work of an earlier one.
            IDbConnection conn = this.CreateConnection();
            try
            {
                conn.Open();
                IDbTransaction tran = null;
                // With transaction false, tran stays null and every item commits on its own.
                if (transaction) tran =  conn.BeginTransaction();

                try
                {
                    // An empty list opens and closes a connection and, when transaction is true,
                    // commits an empty transaction.
                    foreach (ExecuteBatchItem item in batchItems)
                    {
                        IDbCommand cmd = null;
                        switch (item.ExecuteType)
                        {
                            case ExecuteTypes.ExecuteNonQuery:
                                // OnExecuting fires before the command is built, so a handler can
                                // still change the state the statement depends on.
                                item.CallOnExecuting();
                                cmd = this.CreateCommand(item.Sql, conn, item.Parameters);
                                cmd.CommandType = item.CommandType;
                                // Every case gives its command tran, since a provider refuses a
                                // command without it on a connection with a pending transaction.
                                cmd.Transaction = tran;
                                item.SetResult = cmd.ExecuteNonQuery();
                                item.CallOnExecuted();
                                break;
                            case ExecuteTypes.ExecuteScalar:
                                item.CallOnExecuting();
                                cmd = this.CreateCommand(item.Sql, conn, item.Parameters);
                                cmd.CommandType = item.CommandType;                                
                                cmd.Transaction = tran;
                                item.SetResult = cmd.ExecuteScalar();
                                item.CallOnExecuted();
                                break;
                            case ExecuteTypes.ExecuteReader:
                                item.CallOnExecuting();
                                cmd = this.CreateCommand(item.Sql, conn, item.Parameters);
                                cmd.CommandType = item.CommandType;                                
                                cmd.Transaction = tran;
                                // The rows are read into a data set here, so the reader handed back
                                // outlives the connection and leaves it free for the next items.
                                DataSet rows = new DataSet();
                                using (IDataReader reader = cmd.ExecuteReader()) while (!reader.IsClosed) rows.Tables.Add().Load(reader);
                                item.SetResult = rows.CreateDataReader();
                                item.CallOnExecuted();
                                break;
                            case ExecuteTypes.ExecuteDataSet:
                                item.CallOnExecuting();
                                DataSet ds = new DataSet();
                                // Fill uses the already open connection and leaves it open.
                                IDataAdapter adapter = this.CreateAdapter(item.Sql, item.CommandType, conn, item.Parameters);
                                ((IDbDataAdapter)adapter).SelectCommand.Transaction = tran;
                                adapter.Fill(ds);
                                item.SetResult = ds;
                                item.CallOnExecuted();
                                break;                           
                        }

                        // The command is disposed right after execution; Result still holds what
                        // it returned.
                        if (cmd != null) cmd.Dispose();
                        
                    }

                    // Commit comes only after every item has run; an exception from any item or
                    // handler skips it and goes to the catch.
                    if (transaction) tran.Commit();
                    conn.Close();
                }
                catch
                {
                    // Rolls back the work of all items that ran before the failure.
                    if(transaction) tran.Rollback();
                    throw;
                }
            }
            finally
            {
                // Runs even after the Close above; closing an already closed connection does
                // nothing.
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Execute batch item.
        /// </summary>
        /// <param name="batchItems">An list of ExecuteBatchItem.</param>
        /// <param name="connection">Connection object for database.</param>
        /// <param name="tran">Transaction object for database.</param>
        public virtual void ExecuteBatch(List<ExecuteBatchItem> batchItems, IDbConnection connection,IDbTransaction tran)
        {            
            // The caller owns connection and tran; the connection must be open, and on success
            // nothing is committed or closed here.
            try
            {
                foreach (ExecuteBatchItem item in batchItems)
                {
                    IDbCommand cmd = null;
                    switch (item.ExecuteType)
                    {
                        case ExecuteTypes.ExecuteNonQuery:
                            item.CallOnExecuting();
                            cmd = this.CreateCommand(item.Sql, connection, item.Parameters);
                            cmd.CommandType = item.CommandType;
                            // As in the other overload, every item is given tran.
                            cmd.Transaction = tran;
                            item.SetResult = cmd.ExecuteNonQuery();
                            item.CallOnExecuted();
                            break;
                        case ExecuteTypes.ExecuteScalar:
                            item.CallOnExecuting();
                            cmd = this.CreateCommand(item.Sql, connection, item.Parameters);
                            cmd.CommandType = item.CommandType;
                            cmd.Transaction = tran;
                            item.SetResult = cmd.ExecuteScalar();
                            item.CallOnExecuted();
                            break;
                        case ExecuteTypes.ExecuteReader:
                            item.CallOnExecuting();
                            cmd = this.CreateCommand(item.Sql, connection, item.Parameters);
                            cmd.CommandType = item.CommandType;
                            cmd.Transaction = tran;
                            DataSet rows = new DataSet();
                            using (IDataReader reader = cmd.ExecuteReader()) while (!reader.IsClosed) rows.Tables.Add().Load(reader);
                            item.SetResult = rows.CreateDataReader();
                            item.CallOnExecuted();
                            break;
                        case ExecuteTypes.ExecuteDataSet:
                            item.CallOnExecuting();
                            DataSet ds = new DataSet();
                            IDataAdapter adapter = this.CreateAdapter(item.Sql, item.CommandType, connection, item.Parameters);
                            ((IDbDataAdapter)adapter).SelectCommand.Transaction = tran;
                            adapter.Fill(ds);
                            item.SetResult = ds;
                            item.CallOnExecuted();
                            break;
                    }

                    if (cmd != null) cmd.Dispose();

                }                
            }
            catch
            {
                // A failure in any item rolls back the caller's transaction, which must then not
                // be committed.
                if(tran != null) tran.Rollback();
                throw;
            }
        }

        #endregion

        #region Helper Method

        /// <summary>
        /// Create an instance for the database configured in connectionStrings
        /// </summary>
        /// <returns></returns>
        public static DataAccess Create()
        {
            // An empty name means the DefaultDatabase app setting, or the first connection string
            // when that setting is absent.
            return Create(string.Empty);
        }

        /// <summary>
        /// Create an instance for the database configured in connectionStrings
        /// </summary>
        /// <returns></returns>
        public static DataAccess Create(string dbName)
        {

            ConnectionStringSettingsCollection settings = ConfigurationManager.ConnectionStrings;

            // On the .NET Framework the machine-level configuration also supplies connection
            // strings, so Count can be nonzero even when the application file has none.
            if (settings == null || settings.Count <= 0)
            {
                throw new ConfigurationErrorsException("Configuration Section <connectionStrings> has NOT Configured!");
            }
            ConnectionStringSettings connStrSettings = null;
            if (string.IsNullOrEmpty(dbName))
            {
                // The setting, when present, must name an entry in connectionStrings.
                string defaultConnectionName = ConfigurationManager.AppSettings["DefaultDatabase"];
                if (defaultConnectionName != null)
                    connStrSettings = ConfigurationManager.ConnectionStrings[defaultConnectionName];
                else
                {
                    // The first entry of the program's own file; machine-level entries come before it.
                    string configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
                    foreach (ConnectionStringSettings entry in settings)
                    {
                        if (entry.ElementInformation.Source != configFile) continue;
                        connStrSettings = entry;
                        break;
                    }
                }
            }
            else
                connStrSettings = ConfigurationManager.ConnectionStrings[dbName];
            if (connStrSettings == null)
            {
                throw new ConfigurationErrorsException("Connection String '" + dbName + "' has NOT Configured in <connectionStrings>!");
            }

            string providerName = connStrSettings.ProviderName;

            // The match is exact and case-sensitive on the providerName attribute.
            switch (providerName)
            { 
                    //Sql Server
                case "System.Data.SqlClient":
                    return new SqlClient.SqlClientDataAccess(connStrSettings.ConnectionString);
                    //Oracle
                case "System.Data.OracleClient":
                    // Naming the Oracle provider always fails here.
                    throw new NotImplementedException();
                   //Odbc
                case "System.Data.Odbc":
                    return new Odbc.OdbcDataAccess(connStrSettings.ConnectionString);
                   //OleDb
                default:
                    // Any other provider name, including an empty one, is handled as OLE DB.
                    return new OleDb.OleDbDataAccess(connStrSettings.ConnectionString);

            }
         
        }

       
        /// <summary>
        /// Check if the specified column is contained in IDataReader.
        /// </summary>
        /// <param name="reader">IDataReader.</param>
        /// <param name="columnName">column name.</param>
        /// <returns>Column if is contained</returns>
        public static bool IsReaderContains(IDataReader reader, string columnName)
        {
            // Returns true only when the column exists and the current row holds a non-null value
            // in it, so the reader must be on a row.
            int count = reader.FieldCount;
            for (int i = 0; i < count; i++)
            {
                // The name compare is ordinal and case-sensitive, while the indexer lookup that
                // follows may ignore case.
                if (reader.GetName(i) == columnName)
                    return reader[columnName] != DBNull.Value;                    
            }
            return false;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The instance keeps no connection, so there is nothing to release; this only lets callers
        /// use it in a using block.
        /// </summary>
        public void Dispose()
        {
            //nothing
        }

        #endregion

        /// <summary>
        /// Created when the type first initialises, so a missing or bad connectionStrings section
        /// fails on first use of DataAccess as a TypeInitializationException.
        /// </summary>
        public static DataAccess DefaultInstance = DataAccess.Create();
    }
}
