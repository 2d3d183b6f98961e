/*
 * Tests CloneFunctions on a source report built by Source: a formula referring to two number
 * fields, a group holding the formula, one number field and a series, and two timespans, one of
 * them the default. CloneReport is expected to copy every field reachable from the report exactly
 * once, rewire formula rows and group members to the copies, and copy formats and timespans.
 * CloneOptions.Replacements rename names and descriptions that contain a key, while other copied
 * names get the "_kopie_" suffix. A refused clone must leave no open transaction for the next
 * write.
 */
using DataAccess.Clone.Classes;
using DataAccess.Clone.Model;
using DataAccess.Fields.Classes;
using DataAccess.Fields.Model;
using DataAccess.NamingConvention.Classes;
using DataAccess.Reports.Classes;
using DataAccess.Reports.Model;
using Xunit;

namespace DataAccess.Tests;

public class CloneTests : DatabaseTest
{
    private readonly FieldFunctions _fields;
    private readonly ReportFunctions _reports;
    private readonly ReportTimespanFunctions _timespans;
    private readonly CloneFunctions _clone;

    public CloneTests()
    {
        _fields = new FieldFunctions(Db);
        _timespans = new ReportTimespanFunctions(Db);
        _reports = new ReportFunctions(Db, _timespans);
        _clone = new CloneFunctions(Db, _fields, _reports, _timespans, new NamingConventionService());
    }

    /// <summary>
    /// Builds a formula row; rows that name no field, such as brackets, get the placeholder Id -1.
    /// </summary>
    private static TypeZeroChild Row(string op, FieldModel? field = null) => new() { Operator = op, Field = field ?? new FieldModel { Id = -1 } };

    /// <summary>Formula F = A ( B ) A, group G = [F, B, S], report "Bericht" = [F, G, A] with timespans Q1 and Jahr (default).</summary>
    private async Task<(int Report, FieldTypeZeroModel Formula)> Source()
    {
        var a = await _fields.CreateFieldTypeOne("A", "", "", false, 1.5m);
        var b = await _fields.CreateFieldTypeOne("B", "", "", false, 2m);
        var series = await _fields.CreateFieldTypeFive("S", "", "", false, [new FieldTypeFiveValue { Scale = "monthly", Date = new DateTime(2024, 1, 1), Value = 4f }]);
        var formula = await _fields.CreateFieldTypeZero("F", "Summe F", "Gesamt", true, true, [Row("+", a), Row("("), Row("+", b), Row(")"), Row("*", a)]);
        var group = await _fields.CreateFieldTypeEight("G", "", "", false, [formula, b, series], true);
        // The report gets only fields and timespans here; its default timespan is set once Jahr
        // exists.
        var report = await _reports.CreateReportAsync(new ReportModel { Name = "Bericht", Monthly = true, AllowsCustomTimespans = true });
        await _reports.CreateReportFieldConfig(0, report, formula.Id, "#000001", false, false, false, "#FFFFFF");
        await _reports.CreateReportFieldConfig(1, report, group.Id, "#000002", false, true, false, "#FFFFFF");
        await _reports.CreateReportFieldConfig(2, report, a.Id, "#000003", true, false, true, "#EEEEEE");
        await _timespans.CreateReportTimespan("Bericht Q1", report, true, 0, new DateTime(2024, 1, 1), new DateTime(2024, 3, 31));
        await _reports.UpdateReportsDefaultTimespanAsync(report, await _timespans.CreateReportTimespan("Bericht Jahr", report, false, 12, null, null));
        return (report, formula);
    }

    [Fact]
    public async Task CloneReport_ClonesEveryFieldOnce_WithRowsMembersFormatsAndTimespans()
    {
        var (source, formula) = await Source();

        // The replacement turns the report name into "Kopie" and renames the timespans, which also
        // contain "Bericht".
        var copy = await _clone.CloneReport(source, new CloneOptions { Replacements = new() { ["Bericht"] = "Kopie" } });

        Assert.Equal(("Kopie", true, true), (copy.Name, copy.Monthly, copy.AllowsCustomTimespans));
        // The source has five fields, and 10 afterwards means each reachable field (F, G, A, B, S)
        // was copied once, although A is reached twice.
        Assert.Equal(10, (await _fields.GetFields()).Count);
        var fields = (await _fields.GetFieldsByReportId(copy.Id)).OrderBy(f => f.Config!.Index).ToList();
        Assert.Equal([0, 8, 1], fields.Select(f => f.Id_tbl_fieldTypes));
        Assert.Equal([("#000001", false, false), ("#000002", false, true), ("#000003", true, false)], fields.Select(f => (f.Config!.Color, f.Config.Bold, f.Config.Cursive)));
        Assert.True(fields[2].Config!.Underlined);
        // A contains no replacement key, so its copy gets the copy suffix with 14 digits.
        Assert.Matches("^A_kopie_[0-9]{14}$", fields[2].Name);

        var clonedFormula = await _fields.GetFieldTypeZeroById(fields[0].Id);
        Assert.Equal(("Summe F", "Gesamt", true, true), (clonedFormula.Description, clonedFormula.CustomRow, clonedFormula.PreviousValue, clonedFormula.TypeZeroConfig.Cumulate));
        Assert.Equal(["+", "(", "+", ")", "*"], clonedFormula.Childs.Select(c => c.Operator));
        // Both A rows point at the one copy of A in the report, bracket rows read back field id 0,
        // and the B row points at the copied B.
        Assert.Equal([fields[2].Id, 0, clonedFormula.Childs[2].Field.Id, 0, fields[2].Id], clonedFormula.Childs.Select(c => c.Field.Id));
        Assert.Equal(1.5m, ((FieldTypeOneModel)clonedFormula.Childs[0].Field).Value);
        Assert.NotEqual(formula.Childs[2].Field.Id, clonedFormula.Childs[2].Field.Id);

        var group = await _fields.GetFieldTypeEightById(fields[1].Id);
        Assert.True(group.DisplaySum);
        // The group's members are the copied formula, B and series, types 0, 1 and 5.
        Assert.Equal([0, 1, 5], group.Childs.Select(c => c.Id_tbl_fieldTypes).Order());
        Assert.Contains(clonedFormula.Id, group.Childs.Select(c => c.Id));
        Assert.Contains(clonedFormula.Childs[2].Field.Id, group.Childs.Select(c => c.Id));
        var series = await _fields.GetFieldTypeFiveById(group.Childs.Single(c => c.Id_tbl_fieldTypes == 5).Id);
        Assert.Equal([4f], series.Values.Select(v => v.Value));
        // The copied group has exactly one settings row in tbl_fieldsTypeEightConfig.
        Assert.Single(Rows<int>("SELECT id_tbl_fields FROM tbl_fieldsTypeEightConfig WHERE id_tbl_fields = @Id", group));

        var timespans = await _reports.GetTimespansByReportId(copy.Id);
        Assert.Equal([("Kopie Q1", true), ("Kopie Jahr", false)], timespans.Select(t => (t.Name, t.FixedTimespan)));
        Assert.Equal(new DateTime(2024, 3, 31), timespans[0].FixedEnddate);
        // The copy's default points at its own copied Jahr timespan, with the same 12.
        Assert.Equal((timespans[1].Id, 12), (copy.IdOfDefaultTimespan, copy.DefaultTimespan));
        Assert.Equal(["Bericht Q1", "Bericht Jahr"], (await _reports.GetTimespansByReportId(source)).Select(t => t.Name));
    }

    [Fact]
    public async Task CloneField_ClonesTheFieldAndEveryFieldItNames()
    {
        var (_, formula) = await Source();

        // "F" is replaced in both the name and the description, so "Summe F" becomes "Summe Neu".
        var copy = await _clone.CloneField(formula.Id, new CloneOptions { Replacements = new() { ["F"] = "Neu" } });

        Assert.Equal(("Neu", "Summe Neu", 0), (copy.Name, copy.Description, copy.Id_tbl_fieldTypes));
        var rows = FormulaRows(copy.Id);
        Assert.Equal(["+", "(", "+", ")", "*"], rows.Select(r => r.Item1));
        Assert.Matches("^A_kopie_[0-9]{14}$", rows[0].Item2);
        // Rows 0 and 4 name the same copy of A, and the bracket rows have no field name.
        Assert.Equal((rows[0].Item2, null, null), (rows[4].Item2, rows[1].Item2, rows[3].Item2));
        Assert.Matches("^B_kopie_[0-9]{14}$", rows[2].Item2);
        // Only F, A and B are copied, since the formula names neither the group nor the series: 5
        // + 3 = 8.
        Assert.Equal(8, (await _fields.GetFields()).Count);
        Assert.Equal(FormulaRows(formula.Id).Select(r => r.Item1), rows.Select(r => r.Item1));
    }

    [Fact]
    public async Task CloneReport_ARefusedCloneLeavesNoOpenTransactionForTheNextWrite()
    {
        var a = await _fields.CreateFieldTypeOne("A", "", "", false, 1m);
        // A report name of 250 characters makes CloneReport throw, as the next line asserts.
        var report = await _reports.CreateReportAsync(new ReportModel { Name = new string('B', 250) });
        await _reports.CreateReportFieldConfig(0, report, a.Id, "#000001", false, false, false, "#FFFFFF");

        await Assert.ThrowsAnyAsync<Exception>(() => _clone.CloneReport(report, new CloneOptions()));
        // This clone must succeed after the refused one, and afterwards there are 2 fields and 1
        // report, so the failed clone left no rows behind.
        await _clone.CloneField(a.Id, new CloneOptions());

        Assert.Equal(2, Rows<int>("SELECT ID FROM tbl_fields").Count);
        Assert.Single(Rows<int>("SELECT ID FROM tbl_reports"));
    }

    [Fact]
    public void SearchAndReplace_AppliesReplacementsInOrder_SkipsEmptyKeys()
    {
        var options = new CloneOptions { Replacements = new() { ["A"] = "B", ["B"] = "C", [""] = "x" } };

        // Replacements run in insertion order: "A-B" becomes "B-B", then "C-C"; the empty key is
        // skipped.
        Assert.Equal("C-C", options.SearchAndReplace("A-B"));
        Assert.Equal("A", new CloneOptions().SearchAndReplace("A"));
    }
}
