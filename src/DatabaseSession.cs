using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace FENTATRO.FrameworkV2.DataLayer
{
    /// <summary>
    /// Represents a connection/transaction of database.
    /// </summary>
    public class DatabaseSession : IDisposable
    {
        /// <summary>
        /// Keyed by managed thread id, so one thread can hold one session; every use locks it.
        /// </summary>
        private static Dictionary<int, DatabaseSession> _sessionCache = new Dictionary<int, DatabaseSession>();

        private int _sessionKey;

        private IDbConnection _connection = null;
        private IDbTransaction _transaction = null;

        /// <summary>
        /// Constructor of Session.
        /// </summary>
        public DatabaseSession()
        {
            // The connection opens in the constructor; if Open throws, the session is never
            // registered.
            _connection = DataAccess.DefaultInstance.CreateConnection();
            _connection.Open();
            _sessionKey = Thread.CurrentThread.ManagedThreadId;
            // A second session on the same thread before the first is disposed makes Add throw
            // ArgumentException, after the new connection is released.
            Register();
        }

        /// <summary>
        /// Constructor of Session.
        /// </summary>
        /// <param name="dbName"></param>
        public DatabaseSession(string dbName)
        {
            // Disposing DataAccess releases nothing, so the connection outlives this block and
            // belongs to the session.
            using (DataAccess dataAccess = DataAccess.Create(dbName))
            {
                _connection = dataAccess.CreateConnection();
                _connection.Open();
                _sessionKey = Thread.CurrentThread.ManagedThreadId;
                Register();
            }
        }

        private void Register()
        {
            lock (_sessionCache)
            {
                try
                {
                    _sessionCache.Add(_sessionKey, this);
                }
                catch
                {
                    _connection.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Connection object of database.
        /// </summary>
        public IDbConnection DbConnection
        {
            get
            {
                return _connection;
            }
        }

        /// <summary>
        /// Transaction object of database.
        /// </summary>
        public IDbTransaction DbTransaction
        {
            get
            {
                // The transaction begins lazily on first read, so a session that never reads this
                // property does no transactional work.
                if (_transaction == null)
                    _transaction = _connection.BeginTransaction();
                return _transaction;
            }
        }

        /// <summary>
        /// Commit transaction, and close connection.
        /// Transaction will never close.
        /// It commit itself while the caller object invovle the 'Using' scope.
        /// </summary>
        public void Dispose()
        {
            // Dispose commits rather than rolls back, so a caller that hit an error must roll back
            // itself before leaving the using block.
            if (_transaction != null) //commit
            {
                try
                {
                    // When Commit throws, the finally block still closes the connection and
                    // unregisters the session before the exception goes on.
                    _transaction.Commit();
                    _transaction.Dispose();
                }
                catch
                {
                    throw;
                }
                finally
                {
                    _connection.Close();
                    _connection.Dispose();
                    lock (_sessionCache) _sessionCache.Remove(_sessionKey);
                }
            }
            else
            {
                // With no transaction begun, each statement has already committed on its own.
                _connection.Close();
                _connection.Dispose();
                lock (_sessionCache) _sessionCache.Remove(_sessionKey);
            }
        }

        /// <summary>
        /// Get Current session object within current thread.
        /// </summary>
        /// <returns></returns>
        public static DatabaseSession GetCurrentSession()
        {
            // Looks up only the calling thread, so work moved to another thread does not see this
            // session.
            lock (_sessionCache)
            if (_sessionCache.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                return _sessionCache[Thread.CurrentThread.ManagedThreadId];
            else
                return null;
        }
    }
}
