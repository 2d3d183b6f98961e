/*
 * Contract for the automated import data layer: transaction control, import definitions with their
 * fields, daily import values by field and date, and reading, lookup and insertion of bank
 * transactions.
 */
using DataAccess.AutomatedImports.Model;

namespace DataAccess.AutomatedImports;

public interface IAutomatedImportFunctions
{
    public void BeginTransaction();
    public void Commit();
    public void Rollback();
    public Task<List<AutomatedImportFieldModel>> GetFieldsByImport(int importId);
    public Task<List<AutomatedImportModel>> GetAutomatedImports();
    public Task<bool> InsertImportValue(int fieldId, string date, string dateFormat, decimal value);
    public Task<int> UpdateImportValue(int fieldId, string date, string dateFormat, decimal value);
    public Task<List<TransactionModel>> GetAllTransactions();
    public Task InsertTransactions(TransactionModel transactionModel);
    public Task<bool> TransactionImported(TransactionModel transactionModel);
}
