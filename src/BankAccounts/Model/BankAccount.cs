/*
 * Plain data holder pairing a Konto string, empty by default, with a decimal StartSaldo.
 */
namespace DataAccess.BankAccounts.Model;

public class BankAccount
{
    public string Konto { get; set; } = string.Empty;
    public decimal StartSaldo { get; set; }
}
