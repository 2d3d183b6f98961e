/*
 * Covers ReportFieldClearFunctions, which deletes reports and fields but refuses while any report
 * is placed on a report page, and the naming-convention suffixes. ReportWithFormulaAndGroup builds
 * a report whose only row is a group holding a formula and a number field, and StoredRows sums the
 * row counts of the report and field tables so a test can see that a refused delete changed
 * nothing and a full delete left nothing.
 */
using DataAccess.Fields.Classes;
using DataAccess.Fields.Model;
using DataAccess.NamingConvention.Classes;
using DataAccess.ReportFieldClear;
using DataAccess.ReportPage.Classes;
using DataAccess.Reports.Classes;
using DataAccess.Reports.Model;
using Xunit;

namespace DataAccess.Tests;

public class ClearAndNamingTests : DatabaseTest
{
    private readonly FieldFunctions _fields;
    private readonly ReportFunctions _reports;
    private readonly ReportPageFunctions _pages;
    private readonly ReportFieldClearFunctions _clear;

    public ClearAndNamingTests()
    {
        _fields = new FieldFunctions(Db);
        _reports = new ReportFunctions(Db, new ReportTimespanFunctions(Db));
        _pages = new ReportPageFunctions(Db);
        _clear = new ReportFieldClearFunctions(Db, _fields, _reports, _pages);
    }

    private async Task<int> ReportWithFormulaAndGroup()
    {
        var a = await _fields.CreateFieldTypeOne("A", "", "", false, 1);
        var formula = await _fields.CreateFieldTypeZero("F", "", "", false, false,
            [new TypeZeroChild { Operator = "+", Field = a }, new TypeZeroChild { Operator = "(", Field = new FieldModel { Id = -1 } }]);
        // The group holds the formula and A, so fields are linked both through formula rows and
        // through group membership.
        var group = await _fields.CreateFieldTypeEight("G", "", "", false, [formula, a], false);
        var report = await _reports.CreateReportAsync(new ReportModel { Name = "R" });
        await _reports.CreateReportFieldConfig(0, report, group.Id, "#000000", false, false, false, "#FFFFFF");
        return report;
    }

    /// <summary>
    /// Adds the counts of five tables into one number: 0 means reports, fields, formula rows,
    /// groups and report rows are all gone.
    /// </summary>
    private static int StoredRows() => Rows<int>("SELECT (SELECT COUNT(*) FROM tbl_reports) + (SELECT COUNT(*) FROM tbl_fields) + " +
        "(SELECT COUNT(*) FROM tbl_fields_fields) + (SELECT COUNT(*) FROM tbl_fieldsTypeEight) + (SELECT COUNT(*) FROM tbl_reports_fields)").Single();

    [Fact]
    public async Task DeleteAllReportAndFields_IsRefusedWhileAReportIsOnAPage_ThenDeletesEverything()
    {
        var report = await ReportWithFormulaAndGroup();
        var page = await _pages.CreateReportPage("Seite", 1, [report]);
        var before = StoredRows();

        // The delete is refused with this exact message while the page links the report, and
        // StoredRows proves nothing was deleted.
        var error = await Assert.ThrowsAsync<Exception>(() => _clear.DeleteAllReportAndFields());
        Assert.Equal("Fehler beim Löschen: Entfernen Sie zuerst die Verknüpfung zwischen den Berichten und den Berichtsseiten.", error.Message);
        Assert.Equal(before, StoredRows());

        await _pages.DeleteReportPage(page);
        await _clear.DeleteAllReportAndFields();
        Assert.Equal(0, StoredRows());
    }

    [Fact]
    public async Task DeleteAllReports_ThenDeleteAllFields_WithTheirRows()
    {
        var report = await ReportWithFormulaAndGroup();
        await _reports.CreateReportAsync(new ReportModel { Name = "R2" });
        var page = await _pages.CreateReportPage("Seite", 1, [report]);
        // Deleting only the reports is refused by the same page link.
        await Assert.ThrowsAsync<Exception>(() => _clear.DeleteAllReports());
        await _pages.DeleteReportPage(page);

        await _clear.DeleteAllReports();
        Assert.Empty(await _reports.GetReports());
        // Deleting reports leaves the three fields A, F and G.
        Assert.Equal(3, (await _fields.GetFields()).Count);

        await _clear.DeleteAllFields();
        Assert.Equal(0, StoredRows());
    }

    [Fact]
    public void NamingConvention_SuffixesAndTheirRegex()
    {
        var naming = new NamingConventionService();

        // Suffix 0 is for copies and 1 for imports; the regex string joins them with "|", and each
        // added suffix is followed by 14 digits.
        Assert.Equal(new Dictionary<int, string> { [0] = "_kopie_", [1] = "_import_" }, naming.GetDefaultNamingConvention());
        Assert.Equal("_kopie_|_import_", naming.GetDefaultNamingConventionAsRegexString());
        Assert.Matches("^Bericht_kopie_[0-9]{14}$", naming.AddDefaultCopiedSuffix("Bericht"));
        Assert.Matches("^Bericht_import_[0-9]{14}$", naming.AddDefaultImportSuffix("Bericht"));
    }
}
