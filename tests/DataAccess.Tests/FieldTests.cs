/*
 * Exercises FieldFunctions on a freshly made database for every field type: create, read, update
 * and delete per type, then listing, name checks, report links, value sums, and the guarded and
 * bulk deletes. Small helpers build the inputs. Number makes a type-one leaf, Row makes a formula
 * row pointing at a field id, Value makes a monthly 2024 entry, and Report makes a monthly report
 * with one format per field. Results are checked through the library's own read methods and also
 * through raw rows via Rows and FormulaRows, so leftover rows in side tables show up.
 */
using DataAccess.Fields;
using DataAccess.Fields.Classes;
using DataAccess.Fields.Classes.Services;
using DataAccess.Fields.Model;
using DataAccess.Reports.Classes;
using DataAccess.Reports.Model;
using Xunit;

namespace DataAccess.Tests;

public class FieldTests : DatabaseTest
{
    /// <summary>
    /// The object under test. _reports is used only by the Report helper, to set up reports that
    /// fields get linked to.
    /// </summary>
    private readonly FieldFunctions _fields;
    private readonly ReportFunctions _reports;

    public FieldTests()
    {
        _fields = new FieldFunctions(Db);
        // ReportFunctions takes a ReportTimespanFunctions on the same Db, so report and field
        // writes land in the same test database.
        _reports = new ReportFunctions(Db, new ReportTimespanFunctions(Db));
    }

    /// <summary>
    /// Makes a type-one field with an empty description, third argument "Gesamt" and PreviousValue
    /// off. Most tests use it as a plain leaf to hang formulas and groups on.
    /// </summary>
    private Task<FieldTypeOneModel> Number(string name, decimal value) => _fields.CreateFieldTypeOne(name, "", "Gesamt", false, value);

    /// <summary>
    /// Tests pass field id -1 for operator-only rows such as "(" or ")". Such rows read back with
    /// field id 0 and, through FormulaRows' LEFT JOIN, a null child name.
    /// </summary>
    private static TypeZeroChild Row(string op, int fieldId) => new() { Operator = op, Field = new FieldModel { Id = fieldId } };

    /// <summary>
    /// One monthly value on the first of the given month in 2024. For example, Value(2, 5f) is 1
    /// February 2024 holding 5.
    /// </summary>
    private static FieldTypeFiveValue Value(int month, float value) => new() { Scale = "monthly", Date = new DateTime(2024, month, 1), Value = value };

    /// <summary>
    /// Reduces fields to an id array so that Assert.Equal compares both content and order.
    /// </summary>
    private static int[] Ids(IEnumerable<Field> fields) => fields.Select(f => f.Id).ToArray();

    /// <summary>
    /// Uses the array position as each format's index, so only the first field is bold and all
    /// share colour #111111. With no ids, as in Report("Leer"), the report has no fields.
    /// </summary>
    private async Task<int> Report(string name, params int[] fieldIds)
    {
        var id = await _reports.CreateReportAsync(new ReportModel { Name = name, Monthly = true });
        for (var i = 0; i < fieldIds.Length; i++)
            await _reports.CreateReportFieldConfig(i, id, fieldIds[i], "#111111", i == 0, false, false, "#FFFFFF");
        return id;
    }

    [Fact]
    public async Task TypeZero_CreateReadUpdateDelete_KeepsRowsInOrderWithOperatorOnlyRows()
    {
        var a = await Number("A", 1);
        var b = await Number("B", 2);

        // The fifth argument is the cumulate flag, read back as TypeZeroConfig.Cumulate. The rows
        // are +A, an operator-only "(" and *B, so the operator row sits between two field rows.
        var formula = await _fields.CreateFieldTypeZero("F", "d", "Gesamt", true, true, [Row("+", a.Id), Row("(", -1), Row("*", b.Id)]);

        var read = (FieldTypeZeroModel)await _fields.GetFieldWithDetails(formula.Id);
        Assert.True(read.TypeZeroConfig.Cumulate);
        Assert.Equal(["+", "(", "*"], read.Childs.Select(c => c.Operator));
        Assert.Equal([a.Id, 0, b.Id], read.Childs.Select(c => c.Field.Id));
        // Childs[2] is the *B row, and its field comes back with type-one details, here B's value
        // 2.
        Assert.Equal(2m, ((FieldTypeOneModel)read.Childs[2].Field).Value);

        // The update replaces the whole row list rather than merging into it, so only the -B row
        // remains.
        var updated = await _fields.UpdateFieldTypeZero(formula.Id, "F2", "d2", "Gesamt", false, false, [Row("-", b.Id)]);
        Assert.Equal(("F2", false), (updated.Name, updated.TypeZeroConfig.Cumulate));
        Assert.Equal([b.Id], updated.Childs.Select(c => c.Field.Id));

        // Deleting the formula must also remove its tbl_fields_fields rows and its config row,
        // while A and B, which it named, stay.
        Assert.True(await _fields.DeleteFieldTypeZero(formula.Id));
        Assert.Empty(Rows<int>("SELECT ID FROM tbl_fields_fields"));
        Assert.Empty(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeZeroConfig"));
        Assert.Equal([a.Id, b.Id], Ids(await _fields.GetFields()));
    }

    [Fact]
    public async Task UpdateFieldTypeZero_ARefusalKeepsTheStoredRows_AnEmptyListLeavesNone()
    {
        var a = await Number("A", 1);
        var f1 = await _fields.CreateFieldTypeZero("F1", "", "", false, false, [Row("+", a.Id)]);
        var f2 = await _fields.CreateFieldTypeZero("F2", "", "", false, false, [Row("+", f1.Id)]);

        // F2 already contains F1, so adding F2 to F1 would make each field part of the other. The
        // update must throw and leave F1's single stored row +A untouched.
        var error = await Assert.ThrowsAsync<Exception>(() => _fields.UpdateFieldTypeZero(f1.Id, "F1", "", "", false, false, [Row("+", a.Id), Row("*", f2.Id)]));
        Assert.Contains("Bestandteil eines anderen Feldes", error.Message);
        Assert.Equal([("+", "A")], FormulaRows(f1.Id));

        // An empty list is an accepted update and leaves F1 with no formula rows at all.
        await _fields.UpdateFieldTypeZero(f1.Id, "F1", "", "", false, false, []);
        Assert.Empty(FormulaRows(f1.Id));
    }

    [Fact]
    public async Task TypeOne_BothCreatesUpdateDelete()
    {
        // Both overloads are covered: one takes the values as arguments, the other takes a model
        // filled with only name, description and value.
        var byValues = await _fields.CreateFieldTypeOne("N1", "d", "Gesamt", false, 12.5m);
        var byModel = await _fields.CreateFieldTypeOne(new FieldTypeOneModel { Name = "N2", Description = "m", Value = 3.25m });

        Assert.Equal(12.5m, ((FieldTypeOneModel)await _fields.GetFieldWithDetails(byValues.Id)).Value);
        Assert.Equal(("N2", "m", 3.25m), (byModel.Name, byModel.Description, (await _fields.GetFieldTypeOneById(byModel.Id)).Value));

        // The fourth argument sets PreviousValue, which comes back true on the returned model.
        var updated = await _fields.UpdateFieldTypeOne(byValues.Id, "N1b", "d", "Gesamt", true, 7m);
        Assert.Equal(("N1b", 7m, true), (updated.Name, updated.Value, updated.PreviousValue));

        // Afterwards only the model-made field is listed and exactly one tbl_fieldsTypeOne row is
        // left, so the delete clears both the field row and its type row.
        await _fields.DeleteFieldTypeOne(byValues.Id);
        Assert.Equal([byModel.Id], Ids(await _fields.GetFields()));
        Assert.Single(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeOne"));
    }

    [Fact]
    public async Task TypeTwo_BothCreatesUpdateDelete()
    {
        var c = SeedCategories();
        // The last argument is the subcategory's row id from SeedCategories, not its K1 code.
        var byValues = await _fields.CreateFieldTypeTwo("W", "", "Gesamt", false, c.Wheat);
        var byModel = await _fields.CreateFieldTypeTwo(new FieldTypeTwoModel { Name = "G", Id_unterkategorien = c.Barley });

        Assert.Equal(c.Wheat, ((FieldTypeTwoModel)await _fields.GetFieldWithDetails(byValues.Id)).Id_unterkategorien);
        Assert.Equal(c.Barley, (await _fields.GetFieldTypeTwoById(byModel.Id)).Id_unterkategorien);
        // Moves W from Weizen to Gerste; the returned model already carries the new id.
        Assert.Equal(c.Barley, (await _fields.UpdateFieldTypeTwo(byValues.Id, "W", "", "Gesamt", false, c.Barley)).Id_unterkategorien);

        await _fields.DeleteFieldTypeTwo(byValues.Id);
        Assert.Equal([byModel.Id], Ids(await _fields.GetFields()));
        Assert.Single(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeTwo"));
    }

    [Fact]
    public async Task TypeThree_BothCreatesUpdateDelete()
    {
        var c = SeedCategories();
        // A second link row with the same branch and main category gives a distinct link id. The
        // record's Branch and MainCategory properties fill @Branch and @MainCategory.
        var other = Insert("INSERT INTO betriebszweige_hauptkategorien(id_betriebszweige, id_hauptkategorien) VALUES (@Branch, @MainCategory)", c);
        var byValues = await _fields.CreateFieldTypeThree("L", "", "Gesamt", false, c.Link);
        var byModel = await _fields.CreateFieldTypeThree(new FieldTypeThreeModel { Name = "L2", Id_betriebszweige_hauptkategorien = other });

        Assert.Equal(c.Link, ((FieldTypeThreeModel)await _fields.GetFieldWithDetails(byValues.Id)).Id_betriebszweige_hauptkategorien);
        Assert.Equal(other, (await _fields.GetFieldTypeThreeById(byModel.Id)).Id_betriebszweige_hauptkategorien);
        Assert.Equal(other, (await _fields.UpdateFieldTypeThree(byValues.Id, "L", "", "Gesamt", false, other)).Id_betriebszweige_hauptkategorien);

        await _fields.DeleteFieldTypeThree(byValues.Id);
        Assert.Equal([byModel.Id], Ids(await _fields.GetFields()));
        Assert.Single(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeThree"));
    }

    [Fact]
    public async Task TypeFour_BothCreatesUpdateDelete()
    {
        var c = SeedCategories();
        // A second branch, BZ_ID 20, gives the update a different branch to point at.
        var forest = Insert("INSERT INTO betriebszweige(BZ_ID, Betriebszweig) VALUES (20, 'Forst')");
        var byValues = await _fields.CreateFieldTypeFour("B", "", "Gesamt", false, c.Branch);
        var byModel = await _fields.CreateFieldTypeFour(new FieldTypeFourModel { Name = "B2", Id_betriebszweige = forest });

        Assert.Equal(c.Branch, ((FieldTypeFourModel)await _fields.GetFieldWithDetails(byValues.Id)).Id_betriebszweige);
        Assert.Equal(forest, (await _fields.GetFieldTypeFourById(byModel.Id)).Id_betriebszweige);
        Assert.Equal(forest, (await _fields.UpdateFieldTypeFour(byValues.Id, "B", "", "Gesamt", false, forest)).Id_betriebszweige);

        await _fields.DeleteFieldTypeFour(byValues.Id);
        Assert.Equal([byModel.Id], Ids(await _fields.GetFields()));
        Assert.Single(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeFour"));
    }

    [Fact]
    public async Task TypeFive_CreateWithValues_UpdateMerges_ModelCreatesBasicDataOnly()
    {
        // Values are sorted by date before comparing, so the stored read order does not matter.
        var series = await _fields.CreateFieldTypeFive("S", "", "Gesamt", false, [Value(1, 1.5f), Value(2, 2f)]);
        Assert.Equal([1.5f, 2f], series.Values.OrderBy(v => v.Date).Select(v => v.Value));

        // The update merges into the stored series. February's 2 becomes 5, March's 3 is added,
        // and January's 1.5, absent from the update, is kept.
        var updated = await _fields.UpdateFieldTypeFive(series.Id, "S", "", "Gesamt", false, [Value(2, 5f), Value(3, 3f)]);
        Assert.Equal([1.5f, 5f, 3f], updated.Values.OrderBy(v => v.Date).Select(v => v.Value));

        // The model overload writes only the basic field data. The value in the model is not
        // stored, so the series reads back empty.
        var basic = await _fields.CreateFieldTypeFive(new FieldTypeFiveModel { Name = "S2", Values = [Value(1, 9f)] });
        Assert.Equal("S2", basic.Name);
        Assert.Empty(((FieldTypeFiveModel)await _fields.GetFieldWithDetails(basic.Id)).Values);

        await _fields.DeleteFieldTypeFive(series.Id);
        Assert.Empty(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeFive"));
        Assert.Equal([basic.Id], Ids(await _fields.GetFields()));
    }

    [Fact]
    public async Task TypeSix_BothCreatesUpdateDelete()
    {
        // Type six stores the account number string as given; DE02 and DE03 need no konten row to
        // be created or set.
        var byValues = await _fields.CreateFieldTypeSix("K", "", "Gesamt", false, "DE01");
        var byModel = await _fields.CreateFieldTypeSix(new FieldTypeSixModel { Name = "K2", Id_konten = "DE02" });

        Assert.Equal("DE01", ((FieldTypeSixModel)await _fields.GetFieldWithDetails(byValues.Id)).Id_konten);
        Assert.Equal("DE02", (await _fields.GetFieldTypeSixById(byModel.Id)).Id_konten);
        Assert.Equal("DE03", (await _fields.UpdateFieldTypeSix(byValues.Id, "K", "", "Gesamt", false, "DE03")).Id_konten);

        await _fields.DeleteFieldTypeSix(byValues.Id);
        Assert.Equal([byModel.Id], Ids(await _fields.GetFields()));
        Assert.Single(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeSix"));
    }

    [Fact]
    public async Task TypesSevenAndNine_StoreBasicDataOnly()
    {
        // Types seven and nine carry no extra data. Both overloads are covered, and each call
        // makes a field with that type id.
        var seven = await _fields.CreateFieldTypeSeven("Ohne Kategorie", "d", "Gesamt", false);
        var sevenByModel = await _fields.CreateFieldTypeSeven(new FieldModel { Name = "S7" });
        var nine = await _fields.CreateFieldTypeNine("Zeitraum", "d", "Gesamt", false);
        var nineByModel = await _fields.CreateFieldTypeNine(new FieldModel { Name = "S9" });

        // GetFields returns the four fields in the order they were created, which shows as 7, 7,
        // 9, 9.
        Assert.Equal([7, 7, 9, 9], (await _fields.GetFields()).Select(f => f.Id_tbl_fieldTypes));
        Assert.Equal("S9", ((FieldModel)await _fields.GetFieldWithDetails(nineByModel.Id)).Name);
        // The fourth argument is PreviousValue, here turned on by the update.
        Assert.True((await _fields.UpdateFieldTypeSeven(seven.Id, "O", "", "", true)).PreviousValue);
        Assert.Equal("Z", (await _fields.UpdateFieldTypeNine(nine.Id, "Z", "", "", false)).Name);

        await _fields.DeleteFieldTypeSeven(seven.Id);
        await _fields.DeleteFieldTypeNine(nine.Id);
        // Deleting one field of each type leaves the two made from models.
        Assert.Equal([sevenByModel.Id, nineByModel.Id], Ids(await _fields.GetFields()));
    }

    [Fact]
    public async Task TypeEight_CreateReadUpdateDelete_ModelCreatesConfigOnly()
    {
        var a = await Number("A", 1);
        var b = await Number("B", 2);

        // The last argument is DisplaySum. Member order is not compared here, only the set of ids.
        var group = await _fields.CreateFieldTypeEight("G", "", "Gesamt", false, [a, b], true);
        var read = (FieldTypeEightModel)await _fields.GetFieldWithDetails(group.Id);
        Assert.True(read.DisplaySum);
        Assert.Equal([a.Id, b.Id], Ids(read.Childs).Order());

        // The model overload writes only the group's config row, so the Childs given in the model
        // are dropped.
        var basic = await _fields.CreateFieldTypeEight(new FieldTypeEightModel { Name = "G2", DisplaySum = true, Childs = [a] });
        Assert.Equal(("G2", true), (basic.Name, basic.DisplaySum));
        Assert.Empty(basic.Childs);

        // Updating replaces the member list with [b] and turns DisplaySum off.
        var updated = await _fields.UpdateFieldTypeEight(group.Id, "G", "", "Gesamt", false, [b], false);
        Assert.Equal([b.Id], Ids(updated.Childs));
        Assert.False(updated.DisplaySum);

        // Removes the group's member rows and config row but not its members. G2, made from a
        // model, keeps its config row.
        await _fields.DeleteFieldTypeEight(group.Id);
        Assert.Equal([a.Id, b.Id, basic.Id], Ids(await _fields.GetFields()));
        Assert.Empty(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeEight"));
        Assert.Equal([basic.Id], Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeEightConfig"));
    }

    [Fact]
    public async Task ListsAndSearches_FilterByWordsTypesAndRegex()
    {
        var c = SeedCategories();
        var wheat = await _fields.CreateFieldTypeTwo("Weizen Erlös", "", "", false, c.Wheat);
        await _fields.CreateFieldTypeThree("Ackerbau Erlöse", "", "", false, c.Link);
        var branch = await _fields.CreateFieldTypeFour("Ackerbau", "", "", false, c.Branch);
        await Number("Zins", 1);

        Assert.Equal(4, (await _fields.GetFields()).Count);
        // Lists the four fields in creation order, giving type ids 2, 3, 4 and 1.
        Assert.Equal([2, 3, 4, 1], (await _fields.GetSimpleFields()).Select(f => f.Id_tbl_fieldTypes));
        // Words split by spaces match either word; only the allowed types come back, by name.
        Assert.Equal([branch.Id, wheat.Id], Ids(await _fields.GetFieldsByFilter(" Weizen Ackerbau ", [2, 4])));
        // The argument is a pattern, so ^Z matches only names beginning with Z.
        Assert.Equal(["Zins"], (await _fields.GetByNameRegex("^Z")).Select(f => f.Name));
        // Each GetAllFieldTypeN returns only fields of its own type, along with that type's
        // reference id.
        Assert.Equal([wheat.Id], Ids(await _fields.GetAllFieldTypeTwo()));
        Assert.Equal(c.Link, (await _fields.GetAllFieldTypeThree()).Single().Id_betriebszweige_hauptkategorien);
        Assert.Equal(c.Branch, (await _fields.GetAllFieldTypeFour()).Single().Id_betriebszweige);
    }

    [Fact]
    public async Task NameChecks_FindTakenNamesOnly()
    {
        await Number("Zins", 1);
        // Built on the same Db; it must agree with FieldFunctions on which names are taken.
        var validation = new FieldValidationService(Db);

        Assert.Equal((true, false), (await _fields.CheckIfFieldNameExist("Zins"), await _fields.CheckIfFieldNameExist("Miete")));
        Assert.Equal((true, false), (await _fields.CheckIfFieldNameIsUsed("Zins"), await _fields.CheckIfFieldNameIsUsed("Miete")));
        Assert.Equal((true, false), (await validation.CheckIfFieldNameExist("Zins"), await validation.CheckIfFieldNameExist("Miete")));
        Assert.Equal("Zins", (await _fields.GetFieldByName("Zins")).Name);
        // A missing name throws ArgumentException rather than returning null, and so does the
        // unknown id 999 in GetFieldWithDetails.
        await Assert.ThrowsAsync<ArgumentException>(() => _fields.GetFieldByName("Miete"));
        await Assert.ThrowsAsync<ArgumentException>(() => _fields.GetFieldWithDetails(999));
    }

    [Fact]
    public async Task ReportLinks_FormatsIndexAndRelatedFieldsPassOverOperatorOnlyRows()
    {
        var a = await Number("A", 1);
        var b = await Number("B", 2);
        // F is +A, an operator-only ")", then -B. G holds F, and report R lists G and then A, so A
        // is reached both directly and through F.
        var formula = await _fields.CreateFieldTypeZero("F", "", "", false, false, [Row("+", a.Id), Row(")", -1), Row("-", b.Id)]);
        var group = await _fields.CreateFieldTypeEight("G", "", "", false, [formula], false);
        // An empty report exists alongside R, so each lookup below must pick out R's fields alone.
        await Report("Leer");
        var report = await Report("R", group.Id, a.Id);

        // Formats are sorted by index before comparing, so only their content is checked, not the
        // read order.
        var reportFields = (await _fields.GetFieldsByReportId(report)).OrderBy(f => f.Config!.Index).ToList();
        Assert.Equal([group.Id, a.Id], Ids(reportFields));
        Assert.Equal((true, "#111111"), (reportFields[0].Config!.Bold, reportFields[0].Config!.Color));
        Assert.False(reportFields[1].Config!.Bold);
        // Called through the IFieldFunctions interface; A was given format index 1 by the Report
        // helper.
        Assert.Equal(1, await ((IFieldFunctions)_fields).GetReportFieldIndex(a.Id, report));

        // Parents come before their fields here, after them in GetRelatedFieldsRecursive.
        Assert.Equal([group.Id, formula.Id, a.Id, b.Id, a.Id], Ids(await _fields.GetAllRelatedFieldsByReportId(report)));
        // For [F, B], the walk gives F, then its fields A and B, then the listed B again.
        // Duplicates are kept, and the operator-only row adds nothing.
        Assert.Equal([formula.Id, a.Id, b.Id, b.Id], Ids(await _fields.GetAllRelatedFieldByIdList([formula.Id, b.Id])));
        var related = new List<FieldModel>();
        // Fills the list passed in, putting fields before their parent: A and B, then F, then G.
        await _fields.GetRelatedFieldsRecursive(group.Id, related);
        Assert.Equal([a.Id, b.Id, formula.Id, group.Id], Ids(related));
    }

    [Fact]
    public async Task Sums_ByDatesByPeriodAndUpToADate()
    {
        var c = SeedCategories();
        // Account DE01 starts with a balance of 500, which only the type-six sum uses.
        Insert("INSERT INTO konten(konto, startsaldo) VALUES ('DE01', 500)");
        Booking("2024-01-10", 100, "K1", period: 1);
        Booking("2024-01-20", 50, "K2", period: 1);
        Booking("2024-02-10", 30, "K1", period: 2);
        Booking("2023-12-31", 1000, "K1");
        Booking("2024-01-15", 7, null);
        Booking("2024-01-16", 5, "X9", account: "DE02");
        var wheat = await _fields.CreateFieldTypeTwo("W", "", "", false, c.Wheat);
        var link = await _fields.CreateFieldTypeThree("L", "", "", false, c.Link);
        var branch = await _fields.CreateFieldTypeFour("B", "", "", false, c.Branch);
        var series = await _fields.CreateFieldTypeFive("S", "", "", false, [Value(1, 1.5f), Value(2, 2f)]);
        var account = await _fields.CreateFieldTypeSix("K", "", "", false, "DE01");
        var uncategorised = await _fields.CreateFieldTypeSeven("O", "", "", false);
        DateOnly from = new(2024, 1, 1), to = new(2024, 1, 31);

        // Type two sums bookings on the K1 code within the dates: 100 in January. The 1000 on 31
        // December 2023 falls outside, and period 2 holds only February's 30.
        Assert.Equal(100m, await _fields.GetFieldTypeTwoValuesById(wheat.Id, from, to));
        Assert.Equal(30m, await _fields.GetFieldTypeTwoValuesById(wheat.Id, 2));
        // The link and the branch both cover K1 and K2: 100 + 50 = 150 for January and for period
        // 1, and 30 for period 2.
        Assert.Equal(150m, await _fields.GetFieldTypeThreeValuesById(link.Id, from, to));
        Assert.Equal(30m, await _fields.GetFieldTypeThreeValuesById(link.Id, 2));
        Assert.Equal(150m, await _fields.GetFieldTypeFourValuesById(branch.Id, from, to));
        Assert.Equal(150m, await _fields.GetFieldTypeFourValuesById(branch.Id, 1));
        // Only January's entry lies in from..to. The sum up to 29 February adds 1.5 + 2 = 3.5.
        Assert.Equal([1.5f], (await _fields.GetFieldTypeFiveValues(series.Id, from, to)).Select(v => v.Value));
        Assert.Equal(3.5m, await _fields.GetFieldTypeFiveValueSum(series.Id, from, new DateOnly(2024, 2, 29)));
        // Start balance plus every DE01 booking up to the date: 500 + 1000 + 100 + 50 + 7 = 1657.
        // February's 30 is later, and the DE02 booking is on another account.
        Assert.Equal(500m + 1000 + 100 + 50 + 7, await _fields.GetFieldTypeSixValueSum(account.Id, to));
        // With a date before every booking, only the start balance of 500 is left.
        Assert.Equal(500m, await _fields.GetFieldTypeSixValueSum(account.Id, new DateOnly(2023, 1, 1)));
        // Only the booking with no subcategory counts. The X9 booking, whose code names no
        // subcategory, is left out, so the result is 7 and not 12.
        Assert.Equal(7m, await _fields.GetFieldTypeSevenValueSumById(uncategorised.Id, from, to));
    }

    [Fact]
    public async Task Deletes_AreRefusedWhileFieldIsInReportFormulaOrGroup()
    {
        var inReport = await Number("R", 1);
        var inFormula = await Number("F", 2);
        var inGroup = await Number("G", 3);
        await Report("Bericht", inReport.Id);
        await _fields.CreateFieldTypeZero("Formel", "", "", false, false, [Row("+", inFormula.Id)]);
        await _fields.CreateFieldTypeEight("Gruppe", "", "", false, [inGroup], false);

        // Each use gets its own message. The group message ends with the group names, each
        // followed by a comma and a space.
        Assert.Contains("mindestens einem Bericht", (await Assert.ThrowsAsync<Exception>(() => _fields.DeleteFieldTypeOne(inReport.Id))).Message);
        Assert.Contains("mindestens einer anderen Formel", (await Assert.ThrowsAsync<Exception>(() => _fields.DeleteFieldTypeOne(inFormula.Id))).Message);
        Assert.EndsWith("folgenden Feldern zugeordnet ist: Gruppe, ", (await Assert.ThrowsAsync<Exception>(() => _fields.DeleteFieldTypeOne(inGroup.Id))).Message);
        // All five fields survive the three refusals: R, F, G, the formula and the group.
        Assert.Equal(5, (await _fields.GetFields()).Count);
    }

    [Fact]
    public async Task DeleteFieldTypeEight_BothFormsRemoveTheGroupAlsoAsMember()
    {
        var a = await Number("A", 1);
        var inner = await _fields.CreateFieldTypeEight("Innen", "", "", false, [a], false);
        var second = await _fields.CreateFieldTypeEight("Zweite", "", "", false, [a], false);
        // Außen holds both inner groups and A, so deleting either inner group must also drop that
        // group's member row in Außen.
        var outer = await _fields.CreateFieldTypeEight("Außen", "", "", false, [inner, a, second], false);

        // Both delete forms are expected to succeed even though each group is a member of Außen,
        // unlike a type-one field in a group.
        await _fields.DeleteFieldTypeEightIgnoreRelation(inner.Id);
        await _fields.DeleteFieldTypeEight(second.Id);

        Assert.Equal([a.Id], Ids((await _fields.GetFieldTypeEightById(outer.Id)).Childs));
        Assert.Equal([a.Id, outer.Id], Ids(await _fields.GetFields()));
        // Only Außen's membership of A remains; the member rows of Innen and Zweite went with
        // those groups.
        Assert.Equal([a.Id], Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeEight"));
    }

    [Fact]
    public async Task DeleteFieldListWithRelatedFields_DeletesAFormulaAndGroupWithAllTheyName()
    {
        var a = await Number("A", 1);
        var b = await Number("B", 2);
        var formula = await _fields.CreateFieldTypeZero("F", "", "", false, false, [Row("+", a.Id), Row(")", -1), Row("-", b.Id)]);
        var group = await _fields.CreateFieldTypeEight("G", "", "", false, [formula, b], false);
        var kept = await Number("Bleibt", 3);
        var related = new List<FieldModel>();
        // The list for G holds G, F, B and everything under them, A included.
        await _fields.GetRelatedFieldsRecursive(group.Id, related);

        // Deletes the whole gathered list in one call, which returns true. Bleibt, named by
        // nothing, stays.
        Assert.True(await _fields.DeleteFieldListWithRelatedFields(related));

        Assert.Equal([kept.Id], Ids(await _fields.GetFields()));
        Assert.Empty(Rows<int>("SELECT ID FROM tbl_fields_fields"));
        // No formula rows, group member rows, group configs or formula configs may remain.
        Assert.Empty(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeEight UNION ALL SELECT id_tbl_fields FROM tbl_fieldsTypeEightConfig UNION ALL SELECT id_tbl_fields FROM tbl_fieldsTypeZeroConfig"));
        Assert.Equal([kept.Id], Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeOne"));
    }

    [Fact]
    public async Task DeleteListOfFields_DeletesOnlyTheListedFieldsWithTheirRows()
    {
        var a = await Number("A", 1);
        var b = await Number("B", 2);
        var formula = await _fields.CreateFieldTypeZero("F", "", "", false, false, [Row("+", a.Id), Row("-", b.Id)]);

        // Deletes exactly the listed fields: F with its formula rows, and A. B stays although F
        // named it, and the empty FieldModel does not make the call fail.
        await _fields.DeleteListOfFields([formula, a, new FieldModel()]);

        Assert.Equal([b.Id], Ids(await _fields.GetFields()));
        Assert.Empty(Rows<int>("SELECT ID FROM tbl_fields_fields"));
        Assert.Equal([b.Id], Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeOne"));
    }

    [Fact]
    public async Task DeleteAllFields_EmptiesEveryFieldTable()
    {
        var c = SeedCategories();
        var a = await Number("A", 1);
        var wheat = await _fields.CreateFieldTypeTwo("W", "", "", false, c.Wheat);
        // F mixes a type-one field, an operator-only row and a type-two field. G groups F and A,
        // so every side table holds rows before the delete.
        var formula = await _fields.CreateFieldTypeZero("F", "", "", false, true, [Row("+", a.Id), Row("(", -1), Row("+", wheat.Id)]);
        await _fields.CreateFieldTypeEight("G", "", "", false, [formula, a], true);
        await _fields.CreateFieldTypeFive("S", "", "", false, [Value(1, 1f)]);
        await _fields.CreateFieldTypeSix("K", "", "", false, "DE01");

        await _fields.DeleteAllFields();

        Assert.Empty(await _fields.GetFields());
        // All side tables go into one UNION ALL query, so a single leftover row in any of them
        // fails the check.
        Assert.Empty(Rows<int>(string.Join(" UNION ALL ", new[] { "tbl_fieldsTypeZeroConfig", "tbl_fieldsTypeOne", "tbl_fieldsTypeTwo",
            "tbl_fieldsTypeFive", "tbl_fieldsTypeSix", "tbl_fieldsTypeEight", "tbl_fieldsTypeEightConfig" }.Select(t => $"SELECT id_tbl_fields FROM {t}"))));
        Assert.Empty(Rows<int>("SELECT ID FROM tbl_fields_fields"));
    }
}
