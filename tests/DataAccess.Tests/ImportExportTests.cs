/*
 * Checks exporting reports and fields to .hre data and importing them back, each test on a fresh
 * database. CreateSource builds one report whose fields carry every kind of reference the importer
 * must re-map: formula rows, group members, category ids, report formats and timespans. Exports
 * are read as JSON through JsonDocument, or packed into an in-memory ZIP with Zip and passed to
 * ImportHreFile. Imported copies are found through the suffix added to their names, and their
 * links are compared by name through FormulaRows and Members.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using DataAccess.Fields.Classes;
using DataAccess.Fields.Model;
using DataAccess.ImportExport.Classes;
using DataAccess.ImportExport.Model;
using DataAccess.NamingConvention.Classes;
using DataAccess.Reports.Classes;
using DataAccess.Reports.Model;
using Xunit;

namespace DataAccess.Tests;

public class ImportExportTests : DatabaseTest
{
    private readonly FieldFunctions _fields;
    private readonly ReportFunctions _reports;
    private readonly ReportTimespanFunctions _timespans;
    /// <summary>
    /// The importer gets the same field, report and timespan objects the tests use, all sharing Db.
    /// </summary>
    private readonly ImportExportFunctions _importExport;

    public ImportExportTests()
    {
        _fields = new FieldFunctions(Db);
        _timespans = new ReportTimespanFunctions(Db);
        _reports = new ReportFunctions(Db, _timespans);
        _importExport = new ImportExportFunctions(Db, _fields, _reports, _timespans, new NamingConventionService());
    }

    /// <summary>
    /// Ids from CreateSource, for the assertions to compare the export and the import against.
    /// </summary>
    private record Source(int Report, int Number, int Wheat, int Link, int Formula, int Group);

    /// <summary>Report "Bericht" = [F, G, W] with F = A ( W ) A, G = [F, L, A], two timespans and a default.</summary>
    private async Task<Source> CreateSource()
    {
        var c = SeedCategories();
        var a = await _fields.CreateFieldTypeOne("A", "Zahl", "", false, 1.5m);
        var wheat = await _fields.CreateFieldTypeTwo("W", "", "", false, c.Wheat);
        var link = await _fields.CreateFieldTypeThree("L", "", "", false, c.Link);
        // F's rows are +A, an operator-only "(" marked by field id -1, -W and *A. A appears twice,
        // so both of its rows must map to one imported field.
        var formula = await _fields.CreateFieldTypeZero("F", "", "Gesamt", false, true, [
            new TypeZeroChild { Operator = "+", Field = a }, new TypeZeroChild { Operator = "(", Field = new FieldModel { Id = -1 } },
            new TypeZeroChild { Operator = "-", Field = wheat }, new TypeZeroChild { Operator = "*", Field = a }]);
        var group = await _fields.CreateFieldTypeEight("G", "", "", false, [formula, link, a], true);
        var report = await _reports.CreateReportAsync(new ReportModel { Name = "Bericht", Yearly = true });
        // Each format has its own colour, so the import can be checked per index; only index 0 is
        // bold.
        await _reports.CreateReportFieldConfig(0, report, formula.Id, "#000001", true, false, false, "#FFFFFF");
        await _reports.CreateReportFieldConfig(1, report, group.Id, "#000002", false, false, false, "#FFFFFF");
        await _reports.CreateReportFieldConfig(2, report, wheat.Id, "#000003", false, false, true, "#FFFFFF");
        // Q1 is a fixed span over the first quarter of 2024. Jahr is a variable span of 12,
        // created and then made the report's default.
        await _timespans.CreateReportTimespan("Q1", report, true, 0, new DateTime(2024, 1, 1), new DateTime(2024, 3, 31));
        await _reports.UpdateReportsDefaultTimespanAsync(report, await _timespans.CreateReportTimespan("Jahr", report, false, 12, null, null));
        return new Source(report, a.Id, wheat.Id, link.Id, formula.Id, group.Id);
    }

    /// <summary>
    /// Writes each name and JSON pair as a ZIP entry. leaveOpen keeps the stream usable after
    /// disposing the archive, which is the step that finishes the ZIP. The position is reset so the
    /// importer reads from the start.
    /// </summary>
    private static MemoryStream Zip(params (string Name, string Json)[] entries)
    {
        var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var (name, json) in entries)
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.UTF8))
                    writer.Write(json);
        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// One entry named after the export's own file name, as the importer expects to receive it.
    /// </summary>
    private static MemoryStream Zip(DownloadExportDataModel export) => Zip((export.FileName, export.JsonData));

    /// <summary>A group's members by name, in their order.</summary>
    private static List<string> Members(int fieldId) => Rows<string>(
        "SELECT f.name FROM tbl_fieldsTypeEight e JOIN tbl_fields f ON e.id_tbl_fields = f.ID WHERE e.typeEightField = @fieldId ORDER BY e.`index`", new { fieldId });

    /// <summary>
    /// Single fails the test if the name is missing or appears twice.
    /// </summary>
    private int FieldId(string name) => Rows<int>("SELECT ID FROM tbl_fields WHERE name = @name", new { name }).Single();

    [Fact]
    public async Task GetExportReportData_HoldsReportsTimespansFormatsAndEveryFieldWithDetails()
    {
        var source = await CreateSource();

        // The second argument lists reports to remove after exporting; null removes none, as the
        // count of 5 fields at the end confirms.
        var export = await _importExport.GetExportReportData([source.Report], null);

        Assert.Matches("^report_export_[0-9]{8}\\.hre$", export.FileName);
        var data = JsonDocument.Parse(export.JsonData).RootElement.GetProperty("Data");
        var report = data.GetProperty("Reports")[0];
        Assert.Equal("Bericht", report.GetProperty("ReportModel").GetProperty("Name").GetString());
        Assert.Equal(["Q1", "Jahr"], report.GetProperty("ReportTimespans").EnumerateArray().Select(t => t.GetProperty("Name").GetString()));
        Assert.Equal([0, 1, 2], report.GetProperty("ReportFields").EnumerateArray().Select(f => f.GetProperty("Config").GetProperty("Index").GetInt32()).Order());
        var fields = data.GetProperty("UnstructuredFields").EnumerateArray().ToList();
        // The five source fields plus one entry with id 0, the id that operator-only formula rows
        // read back with.
        Assert.Equal([0, source.Number, source.Wheat, source.Link, source.Formula, source.Group], fields.Select(f => f.GetProperty("Id").GetInt32()).Order());
        Assert.Equal(4, fields.Single(f => f.GetProperty("Id").GetInt32() == source.Formula).GetProperty("Childs").GetArrayLength());
        Assert.Equal(1.5m, fields.Single(f => f.GetProperty("Id").GetInt32() == source.Number).GetProperty("Value").GetDecimal());
        Assert.Equal(5, (await _fields.GetFields()).Count);
    }

    [Fact]
    public async Task ImportHreFile_Reports_CreatesFieldsAnewAndTheReportPointingAtThem()
    {
        var source = await CreateSource();
        var export = await _importExport.GetExportReportData([source.Report], null);

        // The import creates a new report and fresh copies of all five fields rather than reusing
        // them, so the field count goes from 5 to 10.
        await _importExport.ImportHreFile(Zip(export), ExportType.Report);

        var imported = (await _reports.GetReports()).Single(r => r.Id != source.Report);
        Assert.Matches("^Bericht_import_[0-9]{14}$", imported.Name);
        Assert.True(imported.Yearly);
        Assert.Equal(10, (await _fields.GetFields()).Count);
        // The underscores are escaped because LIKE would otherwise treat each one as a
        // single-character wildcard.
        string Imported(string name) => Rows<string>("SELECT name FROM tbl_fields WHERE name LIKE @pattern", new { pattern = name + "\\_import\\_%" }).Single();
        var (a, w, l, f, g) = (Imported("A"), Imported("W"), Imported("L"), Imported("F"), Imported("G"));
        // Both A rows in the imported F point at the one imported A, and the operator-only row
        // still names no field.
        Assert.Equal([("+", a), ("(", null), ("-", w), ("*", a)], FormulaRows(FieldId(f)));
        Assert.True((await _fields.GetFieldTypeZeroById(FieldId(f))).TypeZeroConfig.Cumulate);
        Assert.Equal([f, l, a], Members(FieldId(g)));
        Assert.True((await _fields.GetFieldTypeEightById(FieldId(g))).DisplaySum);
        Assert.Equal(("Zahl", 1.5m), ((await _fields.GetFieldTypeOneById(FieldId(a))).Description, (await _fields.GetFieldTypeOneById(FieldId(a))).Value));
        // The imported W references the same subcategory row as the source W.
        Assert.Equal(Rows<int>("SELECT id_unterkategorien FROM tbl_fieldsTypeTwo WHERE id_tbl_fields = @Wheat", source), Rows<int>("SELECT id_unterkategorien FROM tbl_fieldsTypeTwo WHERE id_tbl_fields = @id", new { id = FieldId(w) }));

        var formats = (await _fields.GetFieldsByReportId(imported.Id)).OrderBy(x => x.Config!.Index).ToList();
        // Formats keep their index, colour and bold flag but point at the imported fields.
        Assert.Equal([(f, "#000001", true), (g, "#000002", false), (w, "#000003", false)], formats.Select(x => (x.Name, x.Config!.Color, x.Config.Bold)));
        var timespans = await _reports.GetTimespansByReportId(imported.Id);
        Assert.Equal([(true, 0), (false, 12)], timespans.Select(t => (t.FixedTimespan, t.VariableTimespan)));
        Assert.Matches("^Q1_import_[0-9]{14}$", timespans[0].Name);
        Assert.Equal(new DateTime(2024, 3, 31), timespans[0].FixedEnddate);
        // The default is re-pointed at the imported Jahr timespan and keeps its 12.
        Assert.Equal((timespans[1].Id, 12), (imported.IdOfDefaultTimespan, imported.DefaultTimespan));
    }

    [Fact]
    public async Task ImportHreFile_Fields_CreatesFieldsOnly_WithTheCopySuffixWhenAsked()
    {
        var source = await CreateSource();
        // Exporting G alone brings along the fields it reaches, with an empty report list.
        var export = await _importExport.GetExportFieldData([source.Group], null);
        Assert.Matches("^field_export_[0-9]{8}\\.hre$", export.FileName);
        Assert.Empty(JsonDocument.Parse(export.JsonData).RootElement.GetProperty("Data").GetProperty("Reports").EnumerateArray());

        // With copyFields, names get "_kopie_" and no report is created.
        await _importExport.ImportHreFile(Zip(export), ExportType.Field, copyFields: true);

        Assert.Single(await _reports.GetReports());
        var copies = (await _fields.GetFields()).Where(x => x.Name.Contains("_kopie_")).ToList();
        // Five copies: G, its members F, L and A, and W, which F names.
        Assert.Equal(5, copies.Count);
        var group = copies.Single(x => x.Id_tbl_fieldTypes == 8);
        Assert.Equal(["F", "L", "A"], Members(group.Id).Select(n => n.Split("_kopie_")[0]));
        // The copied formula's fourth row, *A, points at the copied A and not at the source.
        Assert.Equal(copies.Single(x => x.Name.StartsWith("A_")).Name, FormulaRows(copies.Single(x => x.Id_tbl_fieldTypes == 0).Id)[3].Item2);
    }

    [Fact]
    public async Task ImportHreFile_RefusesWrongFilesAndKeepsNothing()
    {
        var source = await CreateSource();
        var fieldExport = await _importExport.GetExportFieldData([source.Formula], null);

        // An entry named bericht.json is refused for its file type.
        var wrongType = await Assert.ThrowsAsync<Exception>(() => _importExport.ImportHreFile(Zip(("bericht.json", fieldExport.JsonData)), ExportType.Report));
        Assert.Equal("Fehler bei der Verarbeitung der ZIP-Datei: Der Dateityp wird nicht unterstützt.", wrongType.Message);
        // A field export read as a report file is refused because it holds no reports.
        var fieldsAsReports = await Assert.ThrowsAsync<Exception>(() => _importExport.ImportHreFile(Zip(fieldExport), ExportType.Report));
        Assert.Equal("Fehler bei der Verarbeitung der ZIP-Datei: Es konnten keine Berichte gefunden werden.", fieldsAsReports.Message);

        // A hand-made file holding only G, whose members are absent from it, is refused as a field
        // import.
        var orphan = JsonSerializer.Serialize(new ExportConfiguration("2.0", new ExportData(null, [await _fields.GetFieldTypeEightById(source.Group)])));
        var orphanError = await Assert.ThrowsAsync<Exception>(() => _importExport.ImportHreFile(Zip(("feld.hre", orphan)), ExportType.Field));
        Assert.EndsWith("Felder der Datei verweisen auf Felder, die nicht in der Datei stehen.", orphanError.Message);

        // None of the refused imports leaves fields or reports behind.
        Assert.Equal(5, (await _fields.GetFields()).Count);
        Assert.Single(await _reports.GetReports());
    }

    [Fact]
    public async Task Exports_RemoveTheListedReportsAndFieldsAfterwards()
    {
        var source = await CreateSource();
        var kept = await _fields.CreateFieldTypeOne("Bleibt", "", "", false, 1);
        var spare = await _fields.CreateFieldTypeNine("Weg", "", "", false);

        // Removing the exported report also deletes the five fields it used. Bleibt and Weg, which
        // no report uses, survive.
        var reportExport = await _importExport.GetExportReportData([source.Report], [source.Report]);
        Assert.Contains("\"Bericht\"", reportExport.JsonData);
        Assert.Empty(await _reports.GetReports());
        Assert.Equal([kept.Id, spare.Id], (await _fields.GetFields()).Select(x => x.Id));

        // The second list is what gets removed, here Weg, not the exported Bleibt.
        var fieldExport = await _importExport.GetExportFieldData([kept.Id], [spare.Id]);
        Assert.Contains("\"Bleibt\"", fieldExport.JsonData);
        Assert.Equal([kept.Id], (await _fields.GetFields()).Select(x => x.Id));
    }

    [Fact]
    public async Task CleanNamingOfReportAndFields_RestoresFreeBaseNames_ListsTheOthers()
    {
        // A suffix is dropped only where the base name is free. A and R get their names back,
        // while B is taken, so that copy stays and is listed as failed.
        await _fields.CreateFieldTypeOne("A_kopie_01012024120000", "", "", false, 1);
        await _fields.CreateFieldTypeOne("B", "", "", false, 2);
        await _fields.CreateFieldTypeOne("B_import_01012024120000", "", "", false, 3);
        await _reports.CreateReportAsync(new ReportModel { Name = "R_import_01012024120000", Daily = true });

        var result = await _importExport.CleanNamingOfReportAndFields();

        Assert.Equal((1, 1), (result.NumberOfRenamedFields, result.NumberOfRenamedReports));
        Assert.Equal(["B_import_01012024120000"], result.FaildedFields.Select(x => x.Name));
        Assert.Empty(result.FaildedReports);
        Assert.Equal(["A", "B", "B_import_01012024120000"], (await _fields.GetFields()).Select(x => x.Name));
        Assert.Equal(("R", true), ((await _reports.GetReports()).Single().Name, (await _reports.GetReports()).Single().Daily));
    }
}
