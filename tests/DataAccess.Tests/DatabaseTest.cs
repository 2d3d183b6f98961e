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

        Db = Access(ConnectionString);
    }

    /// <summary>One SqlDataAccess on the given connection string, built as a caller of the library builds it.</summary>
    protected static SqlDataAccess Access(string connectionString) => new(new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:default"] = connectionString })
        .Build());

    /// <summary>Writes rows the library has no job for (categories, bookings …); returns the new id.</summary>
    protected static int Insert(string sql, object? parameters = null)
    {
        using var conn = new MySqlConnection(ConnectionString);
        conn.Execute(sql, parameters);
        return conn.ExecuteScalar<int>("SELECT LAST_INSERT_ID();");
    }

    /// <summary>Branch "Ackerbau" with main category "Erlöse" and its subcategories "Weizen" (K1) and "Gerste" (K2).</summary>
    protected record Categories(int Branch, int MainCategory, int Link, int Wheat, int Barley);

    protected static Categories SeedCategories(string branchName = "Ackerbau", int bzId = 10)
    {
        var branch = Insert("INSERT INTO betriebszweige(BZ_ID, Betriebszweig) VALUES (@bzId, @branchName)", new { bzId, branchName });
        var main = Insert("INSERT INTO hauptkategorien(HK_ID, hauptkategorie) VALUES ('H1', 'Erlöse')");
        var link = Insert("INSERT INTO betriebszweige_hauptkategorien(id_betriebszweige, id_hauptkategorien) VALUES (@branch, @main)", new { branch, main });
        const string sub = "INSERT INTO unterkategorien(unterkategorie, kategorie_ID, id_betriebszweige_hauptkategorien) VALUES (@name, @category, @link)";
        var wheat = Insert(sub, new { name = "Weizen", category = "K1", link });
        var barley = Insert(sub, new { name = "Gerste", category = "K2", link });
        return new Categories(branch, main, link, wheat, barley);
    }

    /// <summary>A booking (transaktionen row) on account "DE01", optionally in a subcategory and a period.</summary>
    protected static int Booking(string date, decimal amount, string? category, int? period = null, string account = "DE01", bool? manual = false) =>
        Insert("INSERT INTO transaktionen(Buchdatum, Betrag, Unterkateg, id_tbl_periods, Kontonumme, Manuell) VALUES (@date, @amount, @category, @period, @account, @manual)",
            new { date, amount, category, period, account, manual });

    /// <summary>A formula's rows as operator and child name, in their order.</summary>
    protected static List<(string, string?)> FormulaRows(int fieldId) => Rows<(string, string?)>(
        "SELECT ff.operator, f.name FROM tbl_fields_fields ff LEFT JOIN tbl_fields f ON ff.child = f.ID WHERE ff.father = @fieldId ORDER BY ff.`index`", new { fieldId });

    /// <summary>Reads stored rows back as they are in the database.</summary>
    protected static List<T> Rows<T>(string sql, object? parameters = null)
    {
        using var conn = new MySqlConnection(ConnectionString);
        return conn.Query<T>(sql, parameters).ToList();
    }
}
