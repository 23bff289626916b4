using System;
using System.Data;

namespace FENTATRO.FrameworkV2.DataLayer
{
    /// <summary>
    /// The item of integration executing.
    /// </summary>
    public class ExecuteBatchItem
    {
        private string _sql = null;
        /// <summary>
        /// Stays null until ExecuteBatch runs this item, and stays null for an item whose
        /// ExecuteType no case handles.
        /// </summary>
        private object _result = null;
        private IDataParameter[] _parameters = null;
        private ExecuteTypes _executeType;
        /// <summary>
        /// Text unless the four-argument constructor sets it.
        /// </summary>
        private CommandType _commandType = CommandType.Text;

        /// <summary>
        /// OnExecuting
        /// </summary>
        public event EventHandler OnExecuting;
        /// <summary>
        /// OnExecuted
        /// </summary>
        public event EventHandler OnExecuted;

        /// <summary>
        /// Query result Data.
        /// </summary>
        public object Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Write-only and internal, so only the batch runner inside the library can set a result.
        /// </summary>
        internal object SetResult
        {
            set { _result = value; }
        }

        /// <summary>
        /// Sql.
        /// </summary>
        public string Sql
        {
            get { return _sql; }
        }

        /// <summary>
        /// Parameters
        /// </summary>
        public IDataParameter[] Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Execute type.
        /// </summary>
        public ExecuteTypes ExecuteType
        {
            get { return _executeType; }
        }

        /// <summary>
        /// The CommandType.
        /// </summary>
        public CommandType CommandType
        {
            get { return _commandType; }
        }

        /// <summary>
        /// Constructure of ExecuteBatchItem.
        /// </summary>
        /// <param name="sql">Sql statement</param>
        /// <param name="executeType">ExecuteTypes</param>
        public ExecuteBatchItem(string sql, ExecuteTypes executeType)
        {
            _sql = sql;
            // Null parameters are allowed; the command factories skip a null array.
            _parameters = null;
            _executeType = executeType;
        }

        /// <summary>
        /// Constructure of ExecuteBatchItem.
        /// </summary>
        /// <param name="sql">Sql statement.</param>
        /// <param name="parameters">Sql parameters</param>
        /// <param name="executeType">ExecuteTypes</param>
        public ExecuteBatchItem(string sql, IDataParameter[] parameters, ExecuteTypes executeType)
        {
            _sql = sql;
            _parameters = parameters;
            _executeType = executeType;
        }

        /// <summary>
        /// Constructure of ExecuteBatchItem.
        /// </summary>
        /// <param name="sql">Sql statement.</param>
        /// <param name="parameters">Sql parameters</param>
        /// <param name="executeType">ExecuteTypes</param>
        /// <param name="commandType">CommandType</param>
        public ExecuteBatchItem(string sql, IDataParameter[] parameters, ExecuteTypes executeType
            , CommandType commandType)
        {
            _sql = sql;
            _parameters = parameters;
            _executeType = executeType;
            _commandType = commandType;
        }

        internal void CallOnExecuting()
        {
            // Sender is the item and the event args are null, so handlers must not read e.
            if (OnExecuting != null) OnExecuting(this,null);
        }

        internal void CallOnExecuted()
        {
            // Raised only after the result is stored, so a handler can read Result here.
            if (OnExecuted != null) OnExecuted(this,null);
        }
    }
}
