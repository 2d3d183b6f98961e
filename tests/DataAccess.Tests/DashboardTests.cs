/*
 * Tests DashboardFunctions through a full create, read, update and delete of a dashboard made of
 * rows, cells and the fields each cell shows. Cell builds a fixed-timespan monthly chart cell with
 * one field entry per id, coloured "#" plus the id, so colours can be matched back to fields.
 */
using DataAccess.Dashboards;
using DataAccess.Dashboards.Model;
using DataAccess.Fields.Classes;
using Xunit;

namespace DataAccess.Tests;

public class DashboardTests : DatabaseTest
{
    private readonly DashboardFunctions _dashboards;

    public DashboardTests() => _dashboards = new DashboardFunctions(Db);

    /// <summary>
    /// Every cell points at report 1, with a fixed timespan over 2024.
    /// </summary>
    private static DashboardRowCell Cell(string title, params int[] fieldIds) => new()
    {
        id_tbl_reports = 1, Title = title, Scaling = "monthly", TimespanType = "fixed", Type = "chart",
        FixedStartdate = new DateTime(2024, 1, 1), FixedEnddate = new DateTime(2024, 12, 31),
        Fields = fieldIds.Select(id => new DashboardCellField { Id_Tbl_Fields = id, Color = "#" + id }).ToList()
    };

    [Fact]
    public async Task Dashboards_CreateReadUpdateDelete_KeepListOrder()
    {
        // The icon row's class comes back as IconClass on the read dashboard.
        var icon = Insert("INSERT INTO tbl_icons(class) VALUES ('fa-chart')");
        var fields = new FieldFunctions(Db);
        var a = (await fields.CreateFieldTypeOne("A", "", "", false, 1)).Id;
        var b = (await fields.CreateFieldTypeOne("B", "", "", false, 2)).Id;
        var dashboard = new Dashboard
        {
            Name = "Start", Icon = icon,
            Rows = [new DashboardRow { Cells = [Cell("eins", a, b), Cell("zwei")] }, new DashboardRow { Cells = [Cell("drei", b)] }]
        };

        var id = await _dashboards.CreateDashboard(dashboard);
        // A second dashboard without rows checks that listing returns both, in creation order.
        await _dashboards.CreateDashboard(new Dashboard { Name = "Zweites", Icon = icon });

        var read = await _dashboards.GetDashboardById(id);
        Assert.Equal(("Start", "fa-chart"), (read.Name, read.IconClass));
        Assert.Equal([["eins", "zwei"], ["drei"]], read.Rows.Select(r => r.Cells.Select(c => c.Title).ToArray()));
        // Cell indexes follow their list position within the row.
        Assert.Equal([0, 1], read.Rows[0].Cells.Select(c => c.Index));
        // Field names are read back from the fields themselves, next to the colours given to the
        // cell.
        Assert.Equal([("A", "#" + a), ("B", "#" + b)], read.Rows[0].Cells[0].Fields.Select(f => (f.Name, f.Color)));
        Assert.Equal(new DateTime(2024, 12, 31), read.Rows[1].Cells[0].FixedEnddate);
        Assert.Equal(["Start", "Zweites"], (await _dashboards.GetDashboards()).Select(d => d.Name));

        read.Name = "Neu";
        read.Rows = [new DashboardRow { Cells = [Cell("vier", a)] }];
        // The update replaces all rows, so only the single new cell field row remains.
        await _dashboards.UpdateDashboardData(read);
        var updated = await _dashboards.GetDashboardById(id);
        Assert.Equal(("Neu", "vier"), (updated.Name, updated.Rows.Single().Cells.Single().Title));
        Assert.Single(Rows<int>("SELECT ID FROM tbl_dashbaordCells_fields"));

        await _dashboards.DeleteDashboardById(id);
        Assert.Equal(["Zweites"], (await _dashboards.GetDashboards()).Select(d => d.Name));
        // Deleting a dashboard also removes its rows and cells, and reading it afterwards throws.
        Assert.Empty(Rows<int>("SELECT ID FROM tbl_dashboardRows UNION ALL SELECT ID FROM tbl_dashboardCells"));
        await Assert.ThrowsAsync<Exception>(() => _dashboards.GetDashboardById(id));
    }
}
