/*
 * Contract for reading the list of bank accounts.
 */
using DataAccess.BankAccounts.Model;

namespace DataAccess.BankAccounts;

public interface IBankAccountFunctions
{
    Task<List<BankAccount>> GetBankAccounts();
}
