/*
 * Reads every row of the konten table through the shared SqlDataAccess and returns the rows as
 * BankAccount objects.
 */
using DataAccess.BankAccounts.Model;

namespace DataAccess.BankAccounts.Classes;

public class BankAccountFunctions : IBankAccountFunctions
{
    private readonly SqlDataAccess _db;

    public BankAccountFunctions(SqlDataAccess db)
    {
        _db = db;
    }

    /// <summary>
    /// Sends no parameters. Any failure is printed to the console and rethrown unchanged, so
    /// callers still get the original exception.
    /// </summary>
    public async Task<List<BankAccount>> GetBankAccounts()
    {
        try
        {
            string sql = @"SELECT * FROM konten;";

            var bankAccounts =
                await _db.LoadData<BankAccount, dynamic>(sql, new { });

            return bankAccounts;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }
}
