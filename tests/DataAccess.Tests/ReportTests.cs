/*
 * Drives ReportFunctions, ReportTimespanFunctions, ReportPageFunctions and PeriodFunctions against
 * the test database, mixing their calls with raw SQL that seeds rows and reads results back. The
 * constructor builds all three shared instances over the same Db, and ReportFunctions receives the
 * timespan instance. The tests cover report create, update and read, timespan ordering with global
 * entries, timespans taken from dashboard cells, and deletion that is blocked by page assignments.
 * They also cover report page CRUD with icons and report order, and period selection by date
 * range.
 */
using DataAccess.Fields.Classes;
using DataAccess.Periods.Classes;
using DataAccess.ReportPage.Classes;
using DataAccess.Reports.Classes;
using DataAccess.Reports.Model;
using Xunit;

namespace DataAccess.Tests;

public class ReportTests : DatabaseTest
{
    private readonly ReportFunctions _reports;
    private readonly ReportTimespanFunctions _timespans;
    private readonly ReportPageFunctions _pages;

    public ReportTests()
    {
        _timespans = new ReportTimespanFunctions(Db);
        _reports = new ReportFunctions(Db, _timespans);
        _pages = new ReportPageFunctions(Db);
    }

    /// <summary>
    /// Creates a monthly report that has only a name and returns its new id.
    /// </summary>
    private Task<int> Report(string name) => _reports.CreateReportAsync(new ReportModel { Name = name, Monthly = true });

    /// <summary>
    /// Creates a variable timespan of the given months (default 3) with no dates; the Q1 call shows
    /// that passing true with dates yields a fixed timespan.
    /// </summary>
    private Task<int> Timespan(string name, int reportId, int months = 3) =>
        _timespans.CreateReportTimespan(name, reportId, false, months, null, null);

    [Fact]
    public async Task CreateUpdateAndRead_ReportsWithTheirDefaultTimespan()
    {
        var branch = Insert("INSERT INTO betriebszweige(BZ_ID, Betriebszweig) VALUES (10, 'Ackerbau')");
        var byModel = await _reports.CreateReportAsync(new ReportModel { Name = "Zahlen", Daily = true, Id_betriebszweige = branch, AllowsCustomTimespans = true });
        // The branch argument is null here; the positional UpdateReportAsync below sets it to
        // branch, and the test later asserts that change.
        var byValues = await _reports.CreateReportAsync("Bilanz", null, false, false, true, false, true, false, 0, null, null, TimespanTypes.variable);
        var fixedSpan = await _timespans.CreateReportTimespan("Q1", byModel, true, 0, new DateTime(2024, 1, 1), new DateTime(2024, 3, 31));
        // A fixed default timespan makes GetReportById report TimespanType fixed, together with
        // that timespan's start and end dates.
        await _reports.UpdateReportsDefaultTimespanAsync(byModel, fixedSpan);

        var report = await _reports.GetReportById(byModel);
        Assert.Equal(("Zahlen", branch, true, true), (report.Name, report.Id_betriebszweige, report.Daily, report.AllowsCustomTimespans));
        Assert.Equal((fixedSpan, TimespanTypes.@fixed), (report.IdOfDefaultTimespan, report.TimespanType));
        Assert.Equal((new DateTime(2024, 1, 1), new DateTime(2024, 3, 31)), (report.FixedStartdate, report.FixedEnddate));
        // An unknown id raises ArgumentException instead of returning null.
        await Assert.ThrowsAsync<ArgumentException>(() => _reports.GetReportById(999));

        report.Name = "Zahlen neu";
        report.Weekly = true;
        await _reports.UpdateReportAsync(report);
        await _reports.UpdateReportAsync(byValues, "Bilanz", branch, true, false, false, false, false, false, 0, null, null, TimespanTypes.variable);

        var reports = await _reports.GetReports();
        // Bilanz is expected before the earlier-created Zahlen neu, so the list is not in creation
        // order. The expected order here matches the alphabetical order of the names.
        Assert.Equal([byValues, byModel], reports.Select(r => r.Id));
        Assert.Equal((branch, true, false), (reports[0].Id_betriebszweige, reports[0].Daily, reports[0].Yearly));
        Assert.Equal(("Zahlen neu", true, fixedSpan), (reports[1].Name, reports[1].Weekly, reports[1].IdOfDefaultTimespan));
        Assert.Equal(["Bilanz"], (await _reports.GetByNameRegex("^Bil")).Select(r => r.Name));
        // The check matches exact names, so after the rename "Zahlen" no longer exists.
        Assert.Equal((true, false), (await _reports.CheckIfReportNameExists("Bilanz"), await _reports.CheckIfReportNameExists("Zahlen")));
    }

    [Fact]
    public async Task CreateReport_WithoutAPooledConnection_ReturnsTheNewId()
    {
        // A separate instance over a connection without pooling must still return the id of the
        // inserted row.
        var id = await new ReportFunctions(Access(ConnectionString + ";Pooling=false"), _timespans).CreateReportAsync(new ReportModel { Name = "Ohne Pool" });

        Assert.Equal(["Ohne Pool"], Rows<string>("SELECT name FROM tbl_reports WHERE ID = @id", new { id }));
    }

    [Fact]
    public async Task Timespans_SavedOrderFirstThenOwnThenGlobal()
    {
        var report = await Report("R");
        var other = await Report("Andere");
        var global = await Timespan("Global", 0);
        // Detaching the timespan to a NULL report makes it global, so every report's query with
        // globals includes it.
        Insert("UPDATE tbl_reportTimespans SET id_tbl_reports = NULL WHERE ID = @global", new { global });
        var own1 = await Timespan("Eigen 1", report);
        var own2 = await Timespan("Eigen 2", report);
        var own3 = await Timespan("Eigen 3", report, 12);
        await Timespan("Fremd", other);
        // own3 becomes the default, which is why its isDefault is 1 in the ordered result below.
        await _reports.UpdateReportsDefaultTimespanAsync(report, own3);

        var created = await _timespans.CreateReportTimespan("Neu", other, false, 1, null, null);
        Assert.Equal(["Neu"], Rows<string>("SELECT name FROM tbl_reportTimespans WHERE ID = @created", new { created }));
        Assert.Equal((true, false), (await _timespans.CheckIfReportTimespanNameExists("Eigen 2"), await _timespans.CheckIfReportTimespanNameExists("Eigen 9")));

        // Saved order rows put own3 at position 0 and own2 at 1. own1 has no row and follows them,
        // and the global timespan comes last.
        await _reports.SaveNewTimespanOrderRow(report, own3, 0);
        await _reports.SaveNewTimespanOrderRow(report, own2, 1);
        var ordered = await _reports.GetTimespansByReportIdWithGlobals(report);
        Assert.Equal([own3, own2, own1, global], ordered.Select(t => t.Id));
        Assert.Equal([1, 0, 0, 0], ordered.Select(t => t.isDefault));
        Assert.Equal(12, ordered[0].VariableTimespan);

        // Returns the number of order rows removed, here the two saved above.
        Assert.Equal(2, await _reports.ClearCurrentTimespanOrderOfReport(report));
        var unordered = await _reports.GetTimespansByReportIdWithGlobals(report);
        // Without saved order the sequence of the report's own timespans is not fixed, so only
        // their set is compared; the global one still comes fourth.
        Assert.Equal([own1, own2, own3], unordered.Take(3).Select(t => t.Id).Order());
        Assert.Equal(global, unordered[3].Id);
        // Report 0 has no own timespans, which leaves only the global one.
        Assert.Equal([global], (await _reports.GetTimespansByReportIdWithGlobals(0)).Select(t => t.Id));
        // The variant without globals in its name still returns the NULL-report timespan, here
        // listed before the report's own ones.
        Assert.Equal([global, own1, own2, own3], (await _reports.GetTimespansByReportId(report)).Select(t => t.Id));
    }

    [Fact]
    public async Task GetDashboardTimespansByReportId_ReadsTheReportsDashboardCells()
    {
        var report = await Report("R");
        // All cells sit in row 1. The third cell belongs to report + 1 and must not appear in the
        // result.
        const string cell = "INSERT INTO tbl_dashboardCells(id_tbl_dashboardRows, `index`, id_tbl_reports, title, scaling, timespanType, defaultTimespan, fixedStartdate, fixedEnddate, type, customRow) " +
                            "VALUES (1, @index, @report, 't', 'monthly', @type, @months, @start, NULL, 'table', 0)";
        Insert(cell, new { index = 0, report, type = "variable", months = 6, start = (DateTime?)null });
        Insert(cell, new { index = 1, report, type = "fixed", months = 0, start = (DateTime?)new DateTime(2024, 1, 1) });
        Insert(cell, new { index = 0, report = report + 1, type = "variable", months = 1, start = (DateTime?)null });

        var spans = await _reports.GetDashboardTimespansByReportId(report);

        // A "variable" cell maps to FixedTimespan false with defaultTimespan as VariableTimespan,
        // and a "fixed" cell maps to true. The results follow the cells' index.
        Assert.Equal([(false, 6), (true, 0)], spans.Select(s => (s.FixedTimespan, s.VariableTimespan)));
        Assert.Equal(new DateTime(2024, 1, 1), spans[1].FixedStartdate);
    }

    [Fact]
    public async Task DeleteReport_IsRefusedWhileOnAPage_ThenRemovesTimespansAndFieldLinks()
    {
        var report = await Report("R");
        var kept = await Report("Bleibt");
        var field = await new FieldFunctions(Db).CreateFieldTypeOne("A", "", "", false, 1);
        // Links the field to the report so the test can check that the link row is removed along
        // with the report.
        await _reports.CreateReportFieldConfig(0, report, field.Id, "#000000", false, false, false, "#FFFFFF");
        await _reports.UpdateReportsDefaultTimespanAsync(report, await Timespan("T", report));
        await Timespan("T2", kept);
        var page1 = await _pages.CreateReportPage("Seite 1", 1, [report]);
        await _pages.CreateReportPage("Seite 2", 1, [kept, report]);

        // Deletion is refused while any page references the report, and the message lists every
        // such page name, separated by commas.
        var error = await Assert.ThrowsAsync<Exception>(() => _reports.DeleteReport(report));
        Assert.Equal("Der Bericht ist noch folgenden Berichtsseiten zugeordnet: Seite 1, Seite 2", error.Message);

        await _pages.DeleteReportPage(page1);
        // Refers to the second page as page1 + 1, which relies on consecutive page ids. The update
        // drops the report from its list so the delete can go ahead.
        await _pages.UpdateReportPage(page1 + 1, "Seite 2", 1, [kept]);
        await _reports.DeleteReport(report);

        Assert.Equal([kept], (await _reports.GetReports()).Select(r => r.Id));
        // Only the kept report's timespan survives; the deleted report's timespan and field link
        // are gone.
        Assert.Equal(["T2"], Rows<string>("SELECT name FROM tbl_reportTimespans"));
        Assert.Empty(Rows<int>("SELECT ID FROM tbl_reports_fields"));
    }

    [Fact]
    public async Task DeleteAllReports_DeletesEveryReportUnlessOneIsOnAPage()
    {
        var first = await Report("A");
        var second = await Report("B");
        await Timespan("T", second);
        await _pages.CreateReportPage("Seite", 1, [second]);

        // A report that sits on a page makes the whole call fail with the per-report message
        // wrapped. The unassigned first report is already deleted at that point.
        var error = await Assert.ThrowsAsync<Exception>(() => _reports.DeleteAllReports());
        Assert.StartsWith("Fehler beim Löschen der Berichte: Der Bericht ist noch folgenden Berichtsseiten zugeordnet: Seite", error.Message);
        Assert.Equal([second], (await _reports.GetReports()).Select(r => r.Id));

        await _pages.DeleteReportPage((await _pages.GetReportPages()).Single().Id);
        await _reports.DeleteAllReports();
        Assert.Empty(await _reports.GetReports());
        Assert.Empty(Rows<int>("SELECT ID FROM tbl_reportTimespans"));
        // Guards that the two helper calls produced distinct report ids.
        Assert.NotEqual(first, second);
    }

    [Fact]
    public async Task ReportPages_CreateReadUpdateDelete()
    {
        var a = await Report("A");
        var b = await Report("B");
        Assert.False(await _pages.CheckAnyReportToReportPageRelation());

        // The test expects the icon ids 1 to 5 to match i1 to i5, so IconId 3, 4 and 5 resolve to
        // i3, i4 and i5.
        Insert("INSERT INTO tbl_icons(class) VALUES ('i1'), ('i2'), ('i3'), ('i4'), ('i5')");
        var page = await _pages.CreateReportPage("Übersicht", 3, [b, a]);
        var empty = await _pages.CreateReportPage("Leer", 4, []);
        Assert.True(await _pages.CheckAnyReportToReportPageRelation());
        var pages = await _pages.GetReportPages();
        Assert.Equal([(page, 3, "i3"), (empty, 4, "i4")], pages.Select(p => (p.Id, p.IconId, p.Icon)));
        Assert.Equal([b, a], pages[0].Reports.Select(r => r.Id));
        Assert.Empty(pages[1].Reports);
        // Page reports are stored with their list position: b gets 0 and a gets 1, which reads [1,
        // 0] when sorted by report id.
        Assert.Equal([1, 0], Rows<int>("SELECT `index` FROM tbl_reportPages_reports ORDER BY id_tbl_reports"));
        // Swapping the stored indexes reverses the order that is read back, so pages return their
        // reports sorted by index.
        Insert("UPDATE tbl_reportPages_reports SET `index` = 1 - `index`");
        Assert.Equal([a, b], (await _pages.GetReportPages())[0].Reports.Select(r => r.Id));

        // The update replaces the name, the icon and the whole report list.
        await _pages.UpdateReportPage(page, "Neu", 5, [a]);
        var updated = (await _pages.GetReportPages())[0];
        Assert.Equal("Neu", updated.Name);
        Assert.Equal([a], updated.Reports.Select(r => r.Id));
        Assert.Equal(5, updated.IconId);

        await _pages.DeleteReportPage(page);
        Assert.Equal([empty], (await _pages.GetReportPages()).Select(p => p.Id));
        Assert.False(await _pages.CheckAnyReportToReportPageRelation());
        // Deleting a page id that has no row throws with a not-found message.
        var error = await Assert.ThrowsAsync<Exception>(() => _pages.DeleteReportPage(999));
        Assert.Contains("kein Eintrag gefunden", error.Message);
    }

    [Fact]
    public async Task GetPeriods_ReturnsPeriodsOfTheReportsBranchThatStartOrEndInTheRange()
    {
        var branch = Insert("INSERT INTO betriebszweige(BZ_ID, Betriebszweig) VALUES (10, 'Ackerbau')");
        var report = await _reports.CreateReportAsync(new ReportModel { Name = "R", Id_betriebszweige = branch });
        const string period = "INSERT INTO tbl_periods(id_betriebszweige, startdate, enddate, notes) VALUES (@branch, @start, @end, @notes)";
        // The range is 2024. The first period ends inside it, the second starts inside it, the
        // third lies after it, and the fourth belongs to another branch.
        Insert(period, new { branch, start = "2023-07-01", end = "2024-06-30", notes = "endet" });
        Insert(period, new { branch, start = "2024-07-01", end = "2025-06-30", notes = "beginnt" });
        Insert(period, new { branch, start = "2025-07-01", end = "2026-06-30", notes = "danach" });
        Insert(period, new { branch = branch + 1, start = "2024-07-01", end = "2025-06-30", notes = "fremd" });

        // GetPeriods takes a report id rather than a branch id, so the branch is resolved through
        // the report.
        var periods = await new PeriodFunctions(Db).GetPeriods(report, new DateOnly(2024, 1, 1), new DateOnly(2024, 12, 31));

        Assert.Equal(["endet", "beginnt"], periods.Select(p => p.Notes));
        // Startdate comes back as a DateTime at midnight, even though the query range was given as
        // DateOnly.
        Assert.Equal((branch, new DateTime(2024, 7, 1)), (periods[1].Id_Betriebszweige, periods[1].Startdate));
    }
}
