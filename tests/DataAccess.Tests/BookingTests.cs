/*
 * Exercises bank rules, bank accounts, automated imports and transactions against a test database:
 * rows are written directly with the Insert helper, the service under test is called, and results
 * are checked through the returned models or by reading columns back with Rows. The rule tests
 * seed categories, insert rules with their field-value conditions and bookings, run enforcement,
 * then compare each booking's Unterkateg and Regel. The import tests cover reading imports with
 * their column mappings, storing one value per field and day, and inserting transactions inside a
 * transaction that is either rolled back or committed.
 */
using DataAccess.AutomatedImports.Classes;
using DataAccess.AutomatedImports.Model;
using DataAccess.BankAccounts.Classes;
using DataAccess.Rules.Services;
using Xunit;

namespace DataAccess.Tests;

/// <summary>Bank rules, bank accounts and automated imports, on bookings (transaktionen) the tests write.</summary>
public class BookingTests : DatabaseTest
{
    /// <summary>
    /// Inserts a booking dated 2024-01-01 with amount 1 and returns its id; a null manual leaves
    /// Manuell unset, which the reset case relies on.
    /// </summary>
    private static int Booking(string name, string purpose, string? category, bool? manual) =>
        Insert("INSERT INTO transaktionen(Name, `Zweck 1`, Unterkateg, Manuell, Buchdatum, Betrag) VALUES (@name, @purpose, @category, @manual, '2024-01-01', 1)",
            new { name, purpose, category, manual });

    /// <summary>
    /// Inserts a rule whose Kategorie holds a subcategory row id, then adds one regeln_felder row
    /// per (Field, Value) pair, so a rule with two pairs has two conditions.
    /// </summary>
    private static int Rule(string description, bool manual, int subCategory, params (string Field, string Value)[] fields)
    {
        var rule = Insert("INSERT INTO regeln(Beschreibung, Manuell, Kategorie) VALUES (@description, @manual, @subCategory)", new { description, manual, subCategory });
        foreach (var (field, value) in fields)
            Insert("INSERT INTO regeln_felder(ID_regeln, Feld, Wert) VALUES (@rule, @field, @value)", new { rule, field, value });
        return rule;
    }

    /// <summary>
    /// Reads back the category code and rule id stored on a booking; both are null while no rule
    /// has been applied.
    /// </summary>
    private static (string? Category, int? Rule) Assigned(int booking) =>
        Rows<(string?, int?)>("SELECT Unterkateg, Regel FROM transaktionen WHERE ID = @booking", new { booking }).Single();

    [Fact]
    public async Task EnforceRules_MostSpecificRuleWins_ManualRowsKeepTheirCategoryUnlessTheRuleIsManual()
    {
        // SeedCategories supplies the Wheat and Barley subcategory ids and the Link id used as
        // @Link for the extra Holz row.
        var c = SeedCategories();
        var wood = Insert("INSERT INTO unterkategorien(unterkategorie, kategorie_ID, id_betriebszweige_hauptkategorien) VALUES ('Holz', 'K4', @Link)", c);
        var broad = Rule("Mühle", false, c.Wheat, ("Name", "Mühle"));
        var specific = Rule("Mühle Bio", false, c.Barley, ("Name", "Mühle"), ("Zweck 1", "Bio"));
        var manual = Rule("Säge", true, wood, ("Name", "Säge"));
        var plain = Booking("Mühle Meier", "Lieferung", null, false);
        var organic = Booking("Mühle Meier", "Bio Lieferung", null, false);
        var keptManual = Booking("Mühle", "Lieferung", "K9", true);
        var overridden = Booking("Säge", "", "K9", true);
        // This booking starts with K7 and Manuell unset, matches no rule, and is expected to end
        // with both columns null.
        var reset = Booking("Bäcker", "", "K7", null);

        var service = new RuleService(Db);
        var rules = await service.GetAllRules();
        // Rules are read back with their subcategory name and condition count, in insertion order
        // here: one condition for Mühle, two for Mühle Bio, one for Säge.
        Assert.Equal([("Mühle", false, "Weizen", 1), ("Mühle Bio", false, "Gerste", 2), ("Säge", true, "Holz", 1)],
            rules.Select(r => (r.Description, r.IsManual, r.Category.SubCategoryName, r.Fields.Count)));
        // CategoryId is the subcategory's code from unterkategorien, K2 for Gerste.
        Assert.Equal("K2", rules[1].Category.CategoryId);
        Assert.Equal([("Name", "Mühle"), ("Zweck 1", "Bio")], (await service.GetRuleFieldsByRuleId(specific)).Select(f => (f.Field, f.Value)));

        await service.EnforceRules();

        // "Mühle Meier" matches only the one-condition rule because its Zweck 1 lacks "Bio", so it
        // gets Weizen's code K1.
        Assert.Equal(("K1", broad), Assigned(plain));
        // This booking satisfies both Mühle rules, and the rule with two conditions wins, giving
        // K2.
        Assert.Equal(("K2", specific), Assigned(organic));
        // A manual booking keeps its own category when the matching rule is not manual.
        Assert.Equal(("K9", null), Assigned(keptManual));
        // A manual rule does overwrite a manual booking, replacing K9 with Holz's code K4.
        Assert.Equal(("K4", manual), Assigned(overridden));
        Assert.Equal((null, null), Assigned(reset));
    }

    [Fact]
    public async Task EnforceRule_SetsTheCategoryOnRowsThatContainEveryFieldValue()
    {
        var c = SeedCategories();
        var ruleId = Rule("Mühle Bio", false, c.Barley, ("Name", "Mühle"), ("Zweck 1", "Bio"));
        // Conditions match by containment: "Mühle Meier" contains "Mühle" and "Bio Lieferung"
        // contains "Bio", so this booking gets the rule.
        var organic = Booking("Mühle Meier", "Bio Lieferung", null, false);
        var plain = Booking("Mühle Meier", "Lieferung", null, false);
        var manual = Booking("Mühle", "Bio", "K9", true);
        var service = new RuleService(Db);

        // EnforceRule applies one rule only, the single rule fetched by GetAllRules.
        await service.EnforceRule((await service.GetAllRules()).Single());

        Assert.Equal(("K2", ruleId), Assigned(organic));
        // Without "Bio" in Zweck 1 the booking fails one condition and stays unassigned.
        Assert.Equal((null, null), Assigned(plain));
        Assert.Equal(("K9", null), Assigned(manual));
    }

    [Fact]
    public async Task GetBankAccounts_ReadsAccountsWithOpeningBalance()
    {
        // A large and a negative opening balance check that StartSaldo comes back as an exact
        // decimal.
        Insert("INSERT INTO konten(konto, startsaldo) VALUES ('DE01', 1234567.89), ('DE02', -20)");

        var accounts = await new BankAccountFunctions(Db).GetBankAccounts();

        Assert.Equal([("DE01", 1234567.89m), ("DE02", -20m)], accounts.Select(a => (a.Konto, a.StartSaldo)));
    }

    [Fact]
    public async Task AutomatedImports_ReadImportsWithFields_StoreDailyValuesOnce()
    {
        // Override is stored as 1 or 0 and is expected back as true or false.
        var weather = Insert("INSERT INTO tbl_automatedImports(name, path, dateField, dateFormat, numberFormat, override) VALUES ('Wetter', '/in/wetter.csv', 'Datum', '%d.%m.%Y', 'de', 1)");
        var milk = Insert("INSERT INTO tbl_automatedImports(name, path, dateField, dateFormat, numberFormat, override) VALUES ('Milch', '/in/milch.csv', 'Tag', '%Y-%m-%d', 'en', 0)");
        // Each mapping ties a CSV column name to a type-five field id; ids 7, 8 and 9 are plain
        // numbers the test chooses.
        const string field = "INSERT INTO tbl_automatedImports_fields(id_tbl_automatedImports, id_tbl_fieldsTypeFive, importField) VALUES (@import, @five, @column)";
        Insert(field, new { import = weather, five = 7, column = "Regen" });
        Insert(field, new { import = weather, five = 8, column = "Sonne" });
        Insert(field, new { import = milk, five = 9, column = "Liter" });
        var imports = new AutomatedImportFunctions(Db);

        var all = await imports.GetAutomatedImports();
        Assert.Equal([("Wetter", "%d.%m.%Y", true, 2), ("Milch", "%Y-%m-%d", false, 1)], all.Select(i => (i.Name, i.DateFormat, i.Override, i.Fields.Count)));
        Assert.Equal(["Regen", "Sonne"], (await imports.GetFieldsByImport(weather)).Select(f => f.ImportField));

        // The date string is parsed with the given format; the first value for field 7 on 5
        // January is stored and returns true.
        Assert.True(await imports.InsertImportValue(7, "05.01.2024", "%d.%m.%Y", 12.5m));
        // A second value for the same field and day returns false.
        Assert.False(await imports.InsertImportValue(7, "05.01.2024", "%d.%m.%Y", 13m));
        // The next day in another format is a new day, so it is stored.
        Assert.True(await imports.InsertImportValue(7, "2024-01-06", "%Y-%m-%d", 1m));
        // UpdateImportValue reports one affected row, and the check below shows 14 replaced the
        // earlier value.
        Assert.Equal(1, await imports.UpdateImportValue(7, "05.01.2024", "%d.%m.%Y", 14m));
        // Only two rows exist, both with scale "daily", so the refused insert added nothing.
        Assert.Equal([("daily", new DateTime(2024, 1, 5), 14m), ("daily", new DateTime(2024, 1, 6), 1m)],
            Rows<(string, DateTime, decimal)>("SELECT scale, date, value FROM tbl_fieldsTypeFive ORDER BY date"));
    }

    [Fact]
    public async Task Transactions_InsertReadBackAndRecogniseImportedOnes_InsideATransaction()
    {
        var imports = new AutomatedImportFunctions(Db);
        // Every column is filled so that the read-back below checks the mapping of each one,
        // including the names with umlauts.
        var booking = new TransactionModel
        {
            Buchdatum = new DateTime(2024, 3, 5), Valuta = new DateTime(2024, 3, 6), Betrag = -42.17m, Lfdnr = 3, Zeit = 1,
            Name = "Mühle Meier", BLZ_BIC_AG = "GENODEF1", Kto_IBAN_A = "DE02", Buchungste = "Lastschrift", Kontonumme = "DE01",
            Währungske = "EUR", TextSchlüs = "05", Zweck_1 = "Rechnung 1", Zweck_14 = "Ende", Abw_Name_1 = "Meier", Iban_2_nu = "DE03",
            Auszug_Bla = "1/2", BLZ = 12345678, Manuell = true, Unterkateg = "K1", Regel = 4, ChildOf = 2, Id_tbl_periods = 6, F41 = "x"
        };

        imports.BeginTransaction();
        await imports.InsertTransactions(booking);
        // After Rollback, the booking inserted inside the transaction is gone.
        imports.Rollback();
        Assert.Empty(await imports.GetAllTransactions());

        imports.BeginTransaction();
        await imports.InsertTransactions(booking);
        // TransactionImported already finds the row inside the open transaction, before Commit.
        Assert.True(await imports.TransactionImported(booking));
        imports.Commit();

        var stored = (await imports.GetAllTransactions()).Single();
        // Lfdnr is compared as 3f and BLZ below as 12345678d, the numeric types the model reads
        // them back as.
        Assert.Equal((new DateTime(2024, 3, 5), new DateTime(2024, 3, 6), -42.17m, 3f, "Mühle Meier"), (stored.Buchdatum, stored.Valuta, stored.Betrag, stored.Lfdnr, stored.Name));
        Assert.Equal(("GENODEF1", "DE02", "Lastschrift", "EUR", "05"), (stored.BLZ_BIC_AG, stored.Kto_IBAN_A, stored.Buchungste, stored.Währungske, stored.TextSchlüs));
        Assert.Equal(("Rechnung 1", "Ende", "Meier", "DE03", "1/2", 12345678d), (stored.Zweck_1, stored.Zweck_14, stored.Abw_Name_1, stored.Iban_2_nu, stored.Auszug_Bla, stored.BLZ));
        Assert.Equal((true, "K1", 4, 2, 6, "x"), (stored.Manuell, stored.Unterkateg, stored.Regel, stored.ChildOf, stored.Id_tbl_periods, stored.F41));

        booking.Lfdnr = 4;
        // Changing Lfdnr from 3 to 4 makes the same booking count as not imported, so Lfdnr is
        // part of the match.
        Assert.False(await imports.TransactionImported(booking));
    }
}
