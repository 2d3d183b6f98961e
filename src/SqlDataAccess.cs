/*
 * Runs Dapper queries against MySQL using the "default" connection string. Outside a transaction,
 * each call opens and disposes its own connection. After BeginTransaction or
 * BeginOrUseTransaction, every call goes through the one long-lived connection and its transaction
 * instead. Commit or Rollback then closes that connection and clears the transaction, so callers
 * must begin a transaction before any sequence of calls they want undone together.
 */
using Dapper;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System.Threading.Tasks;

namespace DataAccess
{
    public class SqlDataAccess
    {
        private const string ConnectionStringName = "default";
        private readonly IConfiguration _config;
        /// <summary>
        /// Non-null exactly while a transaction is open; each data method checks it to choose
        /// between the shared connection and a fresh one.
        /// </summary>
        private MySqlTransaction _transaction;
        /// <summary>
        /// Created once, opened only by BeginTransaction, and used only for transactional work.
        /// </summary>
        private readonly MySqlConnection _conn;

        public SqlDataAccess(IConfiguration config)
        {
            _config = config;
            _conn = new MySqlConnection(_config.GetConnectionString(ConnectionStringName));
        }

        /// <summary>
        /// Opens the shared connection and starts a transaction on it. BeginOrUseTransaction starts
        /// one only when none is open, so nested callers can share it.
        /// </summary>
        public void BeginTransaction()
        {
            _conn.Open();
            _transaction = _conn.BeginTransaction();
        }

        public void BeginOrUseTransaction()
        {
            if (_transaction == null)
            {
                BeginTransaction();
            }
        }

        /// <summary>
        /// With no open transaction, Rollback and Commit only close the shared connection.
        /// Afterwards, calls use per-call connections again.
        /// </summary>
        public void Rollback()
        {
            _transaction?.Rollback();
            _conn.Close();
            _transaction = null;
        }

        public void Commit()
        {
            _transaction?.Commit();
            _conn.Close();
            _transaction = null;
        }

        /// <summary>
        /// Executes a write and returns the affected-row count; outside a transaction, Dapper opens
        /// the new connection itself.
        /// </summary>
        public async Task<int> SaveData<T>(string sql, T parameters)
        {
            if (_transaction != null)
            {
                return await _transaction.Connection.ExecuteAsync(sql, parameters);
            }
            else
            {
                await using (MySqlConnection conn = new MySqlConnection(_config.GetConnectionString(ConnectionStringName)))
                {
                    return await conn.ExecuteAsync(sql, parameters);
                }
            }
        }

        /// <summary>
        /// LAST_INSERT_ID is per session, so it must run on the connection that did the insert;
        /// inside a transaction, that is the shared connection.
        /// </summary>
        public async Task<int> SaveDataAndGetId<T>(string sql, T parameters)
        {
            if (_transaction != null)
            {
                await _transaction.Connection.ExecuteAsync(sql, parameters);
                return await _transaction.Connection.QuerySingleAsync<int>("SELECT LAST_INSERT_ID();");
            }
            else
            {
                await using (MySqlConnection conn = new MySqlConnection(_config.GetConnectionString(ConnectionStringName)))
                {
                    // Opened here so that Dapper keeps it open and both statements share one session.
                    await conn.OpenAsync();
                    await conn.ExecuteAsync(sql, parameters);
                    return await conn.QuerySingleAsync<int>("SELECT LAST_INSERT_ID();");
                }
            }
        }

        /// <summary>
        /// Materializes the results with ToList before the connection is disposed.
        /// </summary>
        public async Task<List<T>> LoadData<T, U>(string sql, U parameters)
        {
            if (_transaction != null)
            {
                var data = await _transaction.Connection.QueryAsync<T>(sql, parameters);
                return data.ToList();
            }
            else
            {
                await using (MySqlConnection conn = new MySqlConnection(_config.GetConnectionString(ConnectionStringName)))
                {
                    var data = await conn.QueryAsync<T>(sql, parameters);
                    await conn.CloseAsync();
                    return data.ToList();
                }
            }
        }

        /// <summary>
        /// Multi-mapping variant: each row is split into T and TS at the column named by splitOn
        /// and combined by map, as GetAllRules does for rules and subcategories.
        /// </summary>
        public async Task<List<T>> LoadData<T, TS, TP>(string sql, TP parameters, Func<T, TS, T> map, string splitOn)
        {
            if (_transaction != null)
            {
                var data = await _transaction.Connection.QueryAsync(sql, map, parameters, splitOn: splitOn);
                return data.ToList();
            }
            else
            {
                await using (MySqlConnection conn = new MySqlConnection(_config.GetConnectionString(ConnectionStringName)))
                {
                    var data = await conn.QueryAsync<T, TS, T>(sql, map, parameters, splitOn: splitOn);
                    await conn.CloseAsync();
                    return data.ToList();
                }
            }
        }
    }
}
