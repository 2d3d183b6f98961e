/*
 * Reads automated import definitions with their fields, stores dated daily values for import
 * fields, and reads, looks up and inserts rows of the transaktionen table, all through one
 * injected SqlDataAccess. GetAutomatedImports loads the import rows and then, one import at a
 * time, fills each import's Fields through GetFieldsByImport. Import values are keyed by field id
 * and a date string that MySQL parses with a caller-supplied str_to_date format, and
 * InsertImportValue and UpdateImportValue share that key. TransactionImported looks for an
 * existing row by seven identifying columns, and InsertTransactions writes every column but ID.
 * The transaction methods forward to the same SqlDataAccess the queries use.
 */
using DataAccess.AutomatedImports.Model;
using MySql.Data.MySqlClient;
using System.Globalization;


namespace DataAccess.AutomatedImports.Classes;
public class AutomatedImportFunctions : IAutomatedImportFunctions
{
    /// <summary>
    /// The only state in this class, and every method uses it, including the transaction calls.
    /// </summary>
    private readonly SqlDataAccess _db;

    public AutomatedImportFunctions(SqlDataAccess db)
    {
        _db = db;
    }

    /// <summary>
    /// Passes straight to _db, since this class keeps no transaction state of its own.
    /// </summary>
    public void BeginTransaction()
    {
        _db.BeginTransaction();
    }

    public void Commit()
    {
        _db.Commit();
    }

    public void Rollback()
    {
        _db.Rollback();
    }

    public async Task<List<AutomatedImportFieldModel>> GetFieldsByImport(int importId)
    {
        // Returns every field row whose id_tbl_automatedImports equals importId, so an unknown id
        // yields no fields.
        string sql = "select * from tbl_automatedImports_fields where id_tbl_automatedImports = @importId;";

        return await _db.LoadData<AutomatedImportFieldModel, object>(sql, new { importId });
    }

    public async Task<List<AutomatedImportModel>> GetAutomatedImports()
    {
        string sql = "select * from tbl_automatedImports;";
        // The empty anonymous object supplies no parameters.
        var imports = await _db.LoadData<AutomatedImportModel, object>(sql, new { });

        // get fields for each
        foreach (var imp in imports)
        {
            // Runs one query per import, each awaited in turn, so n imports cost n+1 queries in
            // total and an empty import list costs only the first one.
            var fields = await GetFieldsByImport(imp.Id);
            imp.Fields = fields;
        }

        return imports;
    }

    /// <summary>
    /// The scale is always 'daily'. MySQL parses the date using dateFormat, which takes MySQL
    /// specifiers such as the '%d.%m.%Y' in TransactionImported, not .NET format strings.
    /// </summary>
    public async Task<bool> InsertImportValue(int fieldId, string date, string dateFormat, decimal value)
    {
        string sql =
            @"insert into tbl_fieldsTypeFive (id_tbl_fields, scale, date, value) values(@fieldId, 'daily', str_to_date(@date, @format), @value);";

        // Stays 0 if the insert throws, which makes the result false.
        int rowsInserted = 0;

        try
        {
            // The member format = dateFormat is what binds @format in the SQL.
            rowsInserted = await _db.SaveData<object>(sql, new { fieldId, date, format = dateFormat, value });
        }
        catch (MySqlException)
        {
            // Assume duplicate key error code: 1062
            rowsInserted = 0;
        }


        // Returns true when at least one row was written. It returns false both when none was
        // written and when a MySqlException was caught, whatever its error code.
        return rowsInserted > 0;
    }

    /// <summary>
    /// Matches only on the field id and the parsed date, not on scale, and returns the affected row
    /// count, so 0 means no stored row had that field and date.
    /// </summary>
    public async Task<int> UpdateImportValue(int fieldId, string date, string dateFormat, decimal value)
    {
        string sql =
            @"update tbl_fieldsTypeFive set value  = @value where date = str_to_date(@date, @format) and id_tbl_fields = @fieldId";

        return await _db.SaveData(sql, new { value, date, format = dateFormat, fieldId });
    }
    public async Task<List<TransactionModel>> GetAllTransactions()
    {
        // Columns whose names hold spaces, slashes, dots or parentheses are back-quoted and
        // aliased to identifier names such as BLZ_BIC_AG, the same names as the TransactionModel
        // properties read in InsertTransactions.
        string sql =
                        @"select
                    ID,
                    childOf,
                    Unterkateg,
                    Regel,
                    Manuell,
                    Alias,
                    Buchdatum, 
                    id_tbl_periods,
                    Valuta,
                    Zeit,
                    lfdnr,
                    Betrag, 
                    Währungske, 
                    Referenz,
                    Buchungste, 
                    `BLZ/BIC AG` as BLZ_BIC_AG, 
                    `Kto/IBAN A` as Kto_IBAN_A, 
                    Textschlüs,
                    Bankrefere,
                    Name,
                    `Zusatz (nu` as Zusatz_nu,
                    `Zweck 1` as Zweck_1, 
                    `Zweck 2`as Zweck_2, 
                    Info, 
                    `Zweck 3` as Zweck_3,
                    `Zweck 4`as Zweck_4, 
                    `Zweck 5`as Zweck_5, 
                    `Zweck 6`as Zweck_6, 
                    `Zweck 7`as Zweck_7,
                    `Zweck 8`as Zweck_8,
                    `Zweck 9`as Zweck_9,
                    `Zweck 10`as Zweck_10, 
                    `Zweck 11`as Zweck_11, 
                    `Zweck 12`as Zweck_12, 
                    `Zweck 13`as Zweck_13, 
                    `Zweck 14`as Zweck_14,
                    Kategorie, 
                    `Auszug/Bla`as Auszug_Bla, 
                    BLZ,
                    Kontonumme,
                    `Weitere Re`as Weitere_Re, 
                    `Abw. Name`as Abw_Name, 
                    `Name 2 (nu`as Name_2_nu,
                    `Abw. Name 1`as Abw_Name_1, 
                    `IBAN 2 (nu`as Iban_2_nu,
                    F41
                    from transaktionen;";

        // There is no filter, so every row of transaktionen is loaded.
        return await _db.LoadData<TransactionModel, object>(sql, new { });


    }

    public async Task<bool> TransactionImported(TransactionModel transactionModel)
    {
        // A transaction counts as imported when a row matches on all seven of these columns. Other
        // columns, such as Betrag, are not compared.
        string sql = @"select ID from transaktionen where Name = @name and Buchdatum = str_to_date(@date, '%d.%m.%Y') and `BLZ/BIC AG` = @blz and `Kto/IBAN A` = @kto and Buchungste = @buchungste and lfdnr = @lfdnr and Kontonumme = @kontonumme";

        // Buchdatum is formatted as dd.MM.yyyy with the invariant culture, so the text always fits
        // the '%d.%m.%Y' pattern in the SQL whatever the thread culture. Only day, month and year
        // take part in the match.
        var result = await _db.LoadData<int, object>(sql, new
        {
            name = transactionModel.Name,
            date = transactionModel.Buchdatum.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
            blz = transactionModel.BLZ_BIC_AG,
            kto = transactionModel.Kto_IBAN_A,
            buchungste = transactionModel.Buchungste,
            lfdnr = transactionModel.Lfdnr,
            kontonumme = transactionModel.Kontonumme
        });

        // Returns true for any number of matches, one or several.
        return result.Count > 0;

    }

    public async Task InsertTransactions(TransactionModel transactionModel)
    {
        // ID is not in the column list, so no value for it is supplied here.
        string sql =
                        @"insert into transaktionen (childOf, Unterkateg, Regel, Manuell, Alias, Buchdatum, id_tbl_periods, Valuta, Zeit, lfdnr, Betrag, Währungske, Referenz, Buchungste, `BLZ/BIC AG`, `Kto/IBAN A`, Textschlüs, Bankrefere, Name, `Zusatz (nu`, `Zweck 1`, `Zweck 2`, Info, `Zweck 3`, `Zweck 4`, `Zweck 5`, `Zweck 6`, `Zweck 7`, `Zweck 8`, `Zweck 9`, `Zweck 10`, `Zweck 11`, `Zweck 12`, `Zweck 13`, `Zweck 14`, Kategorie, `Auszug/Bla`, BLZ, Kontonumme, `Weitere Re`, `Abw. Name`, `Name 2 (nu`, `Abw. Name 1`, `IBAN 2 (nu`, F41)
values(@childOf, @unterkateg, @regel, @manuell, @alias, @buchdatum, @id_tbl_periods, @valuta, @zeit, @lfdnr, @betrag, @waerungske, @referenz, @buchungste, @blzBig, @kto, @textschluess, @bankrefere, @name, @zusatz_nu, @zweck1, @zweck2, @info, @zweck3, @zweck4, @zweck5, @zweck6, @zweck7, @zweck8, @zweck9, @zweck10, @zweck11, @zweck12, @zweck13, @zweck14, @kategorie, @auszug, @blz, @kontonumme, @weitereRe, @abwName, @name2, @abwName1, @iban, @f41);";

        // Each anonymous member name must equal a placeholder in the values list. Here @blz
        // carries BLZ while @blzBig carries BLZ_BIC_AG, and the returned row count is discarded.
        await _db.SaveData(sql, new
        {
            childOf = transactionModel.ChildOf,
            unterkateg = transactionModel.Unterkateg,
            regel = transactionModel.Regel,
            manuell = transactionModel.Manuell,
            alias = transactionModel.Alias,
            buchdatum = transactionModel.Buchdatum,
            id_tbl_periods = transactionModel.Id_tbl_periods,
            valuta = transactionModel.Valuta,
            zeit = transactionModel.Zeit,
            lfdnr = transactionModel.Lfdnr,
            betrag = transactionModel.Betrag,
            waerungske = transactionModel.Währungske,
            referenz = transactionModel.Referenz,
            buchungste = transactionModel.Buchungste,
            blzBig = transactionModel.BLZ_BIC_AG,
            kto = transactionModel.Kto_IBAN_A,
            textschluess = transactionModel.TextSchlüs,
            bankrefere = transactionModel.Bankrefere,
            name = transactionModel.Name,
            zusatz_nu = transactionModel.Zusatz_nu,
            zweck1 = transactionModel.Zweck_1,
            zweck2 = transactionModel.Zweck_2,
            info = transactionModel.Info,
            zweck3 = transactionModel.Zweck_3,
            zweck4 = transactionModel.Zweck_4,
            zweck5 = transactionModel.Zweck_5,
            zweck6 = transactionModel.Zweck_6,
            zweck7 = transactionModel.Zweck_7,
            zweck8 = transactionModel.Zweck_8,
            zweck9 = transactionModel.Zweck_9,
            zweck10 = transactionModel.Zweck_10,
            zweck11 = transactionModel.Zweck_11,
            zweck12 = transactionModel.Zweck_12,
            zweck13 = transactionModel.Zweck_13,
            zweck14 = transactionModel.Zweck_14,
            kategorie = transactionModel.Kategorie,
            auszug = transactionModel.Auszug_Bla,
            blz = transactionModel.BLZ,
            kontonumme = transactionModel.Kontonumme,
            weitereRe = transactionModel.Weitere_Re,
            abwName = transactionModel.Abw_Name,
            name2 = transactionModel.Name_2_nu,
            abwName1 = transactionModel.Abw_Name_1,
            iban = transactionModel.Iban_2_nu,
            f41 = transactionModel.F41
        });
    }
}
