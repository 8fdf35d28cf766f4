using Welrazo.Helpers;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welrazo.Database
{
    /// <summary>
    /// Class contains common methods to execute all SQL queries.
    /// </summary>
    /// <remarks>Opens and disposes a database connection for every method call</remarks>
    public abstract class SQLiteRepositoryBase
    {
        private const string LastInsertedRowIdSql = "SELECT last_insert_rowid()";


        /// <summary>
        /// Static and shared by every repository, so all async calls across the app run one at a
        /// time against the database.
        /// </summary>
        private static SemaphoreSlim _semaphoreSlim;

        /// <summary>
        /// Per-instance lock: it serializes synchronous writes only within one repository object,
        /// not across repositories and not with the async methods.
        /// </summary>
        private object _locker;

        static SQLiteRepositoryBase()
        {
            // Count of 1 with max 1 makes the semaphore a mutex; a Release without a matching Wait
            // would throw SemaphoreFullException.
            _semaphoreSlim = new SemaphoreSlim(1, 1);
        }

        protected SQLiteRepositoryBase()
        {
            _locker = new object();
        }

        /// <summary>
        /// Every caller owns the returned connection and must dispose it.
        /// </summary>
        protected SQLiteConnection PrepareConnection()
        {
            return DependencyResolver.GetDatabaseManager().GetDatabaseConnection();
        }

        /// <summary>
        /// Prepares for query to database, executes SQL query and returns result as a list of needed type.
        /// </summary>
        /// <param name="sql">SQL query.</param>
        /// <param name="args">SQL method arguments.</param>
        /// <typeparam name="T">Converting type.</typeparam>
        /// <returns>List of objects of needed type.</returns>
        protected List<T> ExecuteSqlQuery<T>(string sql, params object[] args) where T : new()
        {
            // Disposing the connection after the query closes it, so every call pays for an open.
            using (var connection = PrepareConnection())
            {
                return connection.Query<T>(sql, args);
            }
        }


        /// <summary>
        /// Opens a fresh connection per call; T must be convertible from the first column of the
        /// first row.
        /// </summary>
        protected T ExecuteSqlScalar<T>(string sql, params object[] args)
        {
            using (var connection = PrepareConnection())
            {
                return connection.CreateCommand(sql, args).ExecuteScalar<T>();
            }
        }

        /// <summary>
        /// Prepares for query to database and executes SQL query.
        /// </summary>
        /// <param name="sql">SQL query.</param>
        /// <param name="args">SQL query arguments.</param>
        protected void ExecuteVoidSqlQuery(string sql, params object[] args)
        {
            lock (_locker)
            {
                using (var connection = PrepareConnection())
                {
                    connection.CreateCommand(sql, args).ExecuteNonQuery();
                }
            }
        }

        protected void ExecuteVoidSqlQueryWithLastInsertedRowId(out int lastInsertedRowId, string sql, params object[] args)
        {
            lock (_locker)
            {
                using (var connection = PrepareConnection())
                {
                    connection.CreateCommand(sql, args).ExecuteNonQuery();
                    // last_insert_rowid() is per connection, so it must run on the same connection
                    // as the insert and before it is disposed; on a fresh connection it would
                    // return 0.
                    var lastInsertedRowIdCommand = connection.CreateCommand(LastInsertedRowIdSql);
                    // Read as int, so a rowid above int.MaxValue does not fit; if the statement
                    // inserted nothing, this returns the connection's previous rowid, or 0 on a
                    // new connection.
                    lastInsertedRowId = lastInsertedRowIdCommand.ExecuteScalar<int>();
                }
            }
        }

        /// <summary>
        /// The caller owns the connection and must dispose it; this lets several statements share
        /// one connection, for example inside a transaction.
        /// </summary>
        protected void ExecuteVoidSqlQueryWithoutFinalization(SQLiteConnection connection, string sql, params object[] args)
        {
            lock (_locker)
            {
                connection.CreateCommand(sql, args).ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Async method that prepares for query to database and executes SQL query.
        /// Use this sparingly when there is a chance that downstream queries could cause a database lock
        /// </summary>
        /// <param name="sql">SQL query.</param>
        /// <param name="args">SQL query arguments.</param>
        /// <exception cref="InvalidOperationException">Thrown when database error occurs.</exception>
        /// <returns>Task returning list of objects of needed type.</returns>
        protected async Task<List<T>> ExecuteSqlQueryAsync<T>(string sql, params object[] args) where T : new()
        {
            // Waiting happens outside try, so Release in finally runs only after the wait
            // succeeded.
            await _semaphoreSlim.WaitAsync();
            try
            {
                using (var connection = PrepareConnection())
                {
                    return connection.Query<T>(sql, args);
                }
            }
            catch (Exception exception)
            {
                // Wraps any failure with the SQL text and arguments for diagnosis; a null args
                // array would make string.Join throw here and replace the original error.
                throw new InvalidOperationException("Error while executing SQL query:\n" + sql + 
                    "\nArguments: " + string.Join("; ", args) + ".", exception);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }


        /// <summary>
        /// Async method that prepares for query to database and executes SQL query.
        /// Use this sparingly when there is a chance that downstream queries could cause a database lock
        /// </summary>
        /// <param name="sql">SQL query.</param>
        /// <param name="args">SQL query arguments.</param>
        /// <exception cref="InvalidOperationException">Thrown when database error occurs.</exception>
        /// <returns>Task returning nothing.</returns>
        protected async Task ExecuteVoidSqlQueryAsync(string sql, params object[] args)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                using (var connection = PrepareConnection())
                {
                    // Same semaphore as the other async methods: a statement already running
                    // blocks this one until it finishes, instead of hitting a database lock.
                    connection.CreateCommand(sql, args).ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("Error while executing SQL query:\n" + sql +
                    "\nArguments: " + string.Join("; ", args) +
                    ".", exception);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Async method that prepares for query to database and executes SQL query.
        /// Use this sparingly when there is a chance that downstream queries could cause a database lock
        /// </summary>
        /// <param name="sql">SQL query.</param>
        /// <param name="args">SQL query arguments.</param>
        /// <exception cref="InvalidOperationException">Thrown when database error occurs.</exception>
        /// <returns>Task returning nothing.</returns>
        protected async Task ExecuteVoidSqlQueryyWithLastInsertedRowIdAsync(Action<int> assignLastInsertedRowId, string sql, params object[] args)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                using (var connection = PrepareConnection())
                {
                    connection.CreateCommand(sql, args).ExecuteNonQuery();
                    var lastInsertedRowIdCommand = connection.CreateCommand(LastInsertedRowIdSql);
                    // The callback runs while the semaphore is held; if it calls another async
                    // method of this class, it waits forever.
                    assignLastInsertedRowId.Invoke(lastInsertedRowIdCommand.ExecuteScalar<int>());
                }
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("Error while executing SQL query:\n" + sql + 
                    "\nArguments: " + string.Join("; ", args) + 
                    ".", exception);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// The connection is not disposed here, so it stays usable for later statements by the
        /// caller.
        /// </summary>
        protected async Task ExecuteVoidSqlQueryWithoutFinalizationAsync(SQLiteConnection connection, string sql, params object[] args)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                connection.CreateCommand(sql, args).ExecuteNonQuery();
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("Error while executing SQL query:\n" + sql + "\nArguments: " + string.Join("; ", args) + ".", exception);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
    }
}
