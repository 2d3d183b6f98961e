/*
 * Plain data holder for one transaction row. Most text and reference columns are nullable, while
 * Buchdatum, Valuta, Zeit, Lfdnr, Betrag and BLZ are non-nullable value types. Properties are read
 * and written directly and hold no logic.
 */
namespace DataAccess.AutomatedImports.Model;

public class TransactionModel
{
    public int Id { get; set; }
    /// <summary>
    /// Nullable int, so a row with no value here stays null instead of being read as 0.
    /// </summary>
    public int? ChildOf { get; set; }
    public string? Unterkateg { get; set; }
    public int? Regel { get; set; }
    public bool? Manuell { get; set; }
    public string? Alias { get; set; }
    /// <summary>
    /// Non-nullable DateTime: if it is never set, it keeps DateTime.MinValue rather than null, and
    /// the same holds for Valuta.
    /// </summary>
    public DateTime Buchdatum { get; set; }
    public int? Id_tbl_periods { get; set; }
    public DateTime Valuta { get; set; }
    public float Zeit { get; set; }
    public float Lfdnr { get; set; }
    /// <summary>
    /// Betrag uses decimal, so amounts keep exact base-10 digits, while Zeit and Lfdnr are float.
    /// </summary>
    public decimal Betrag { get; set; }
    public string? Währungske { get; set; }
    public string? Referenz { get; set; }
    public string? Buchungste { get; set; }
    public string? BLZ_BIC_AG { get; set; }
    public string? Kto_IBAN_A { get; set; }
    public string? TextSchlüs { get; set; }
    public string? Bankrefere { get; set; }
    public string? Name { get; set; }
    public string? Zusatz_nu { get; set; }
    public string? Zweck_1 { get; set; }
    public string? Zweck_2 { get; set; }
    public string? Info { get; set; }
    public string? Zweck_3 { get; set; }
    public string? Zweck_4 { get; set; }
    public string? Zweck_5 { get; set; }
    public string? Zweck_6 { get; set; }
    public string? Zweck_7 { get; set; }
    public string? Zweck_8 { get; set; }
    public string? Zweck_9 { get; set; }
    public string? Zweck_10 { get; set; }
    public string? Zweck_11 { get; set; }
    public string? Zweck_12 { get; set; }
    public string? Zweck_13 { get; set; }
    public string? Zweck_14 { get; set; }
    public string? Kategorie { get; set; }
    public string? Auszug_Bla { get; set; }
    /// <summary>
    /// BLZ is a double, unlike the nullable string BLZ_BIC_AG, so an unset value reads as 0.
    /// </summary>
    public double BLZ { get; set; }
    public string? Kontonumme { get; set; }
    public string? Weitere_Re { get; set; }
    public string? Abw_Name { get; set; }
    public string? Name_2_nu { get; set; }
    public string? Abw_Name_1 { get; set; }
    public string? Iban_2_nu { get; set; }
    public string? F41 { get; set; }
}
