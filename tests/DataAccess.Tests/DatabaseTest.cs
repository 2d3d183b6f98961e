using Dapper;
using DataAccess;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataAccess.Tests;

/// <summary>
/// Base of every test: a fresh database made from src/schema.sql on the MariaDB that
/// scripts/mariadb.sh prepares (or the one named by ConnectionStrings__default), and one
/// SqlDataAccess on it, as a caller of the library builds it.
/// </summary>
public abstract class DatabaseTest
{
    private const string LocalDefault =
        "Server=127.0.0.1;Port=3306;Database=dataaccess;User ID=dataaccess;Password=dataaccess;SslMode=Disabled";

    protected static readonly string ConnectionString =
        Environment.GetEnvironmentVariable("ConnectionStrings__default") ?? LocalDefault;

    protected readonly SqlDataAccess Db;

    protected DatabaseTest()
    {
        var builder = new MySqlConnectionStringBuilder(ConnectionString);
        var database = builder.Database;
        builder.Database = "";
        var schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
        using (var conn = new MySqlConnection(builder.ConnectionString))
        {
            conn.Execute($"DROP DATABASE IF EXISTS `{database}`; CREATE DATABASE `{database}` CHARACTER SET utf8mb4; USE `{database}`; {schema}");
        }

        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:default"] = ConnectionString })
            .Build();
        Db = new SqlDataAccess(config);
    }

    /// <summary>Writes rows the library has no job for (categories, bookings …); returns the new id.</summary>
    protected static int Insert(string sql, object? parameters = null)
    {
        using var conn = new MySqlConnection(ConnectionString);
        conn.Execute(sql, parameters);
        return conn.ExecuteScalar<int>("SELECT LAST_INSERT_ID();");
    }

    /// <summary>Reads stored rows back as they are in the database.</summary>
    protected static List<T> Rows<T>(string sql, object? parameters = null)
    {
        using var conn = new MySqlConnection(ConnectionString);
        return conn.Query<T>(sql, parameters).ToList();
    }
}
