// The library's example: one SqlDataAccess from the configuration, handed to each class. It creates
// two number fields, a formula over them and a report holding the three with a timespan, and prints
// the report and its fields as read back from MariaDB.
using DataAccess;
using DataAccess.Fields.Classes;
using DataAccess.Fields.Model;
using DataAccess.Reports.Classes;
using DataAccess.Reports.Model;
using Microsoft.Extensions.Configuration;

// The configuration holds a single key, ConnectionStrings:default, filled from the
// ConnectionStrings__default environment variable when it is set and from the fixed local
// connection string otherwise.
var config = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["ConnectionStrings:default"] = Environment.GetEnvironmentVariable("ConnectionStrings__default")
            ?? "Server=127.0.0.1;Port=3306;Database=dataaccess;User ID=dataaccess;Password=dataaccess;SslMode=Disabled"
    })
    .Build();
// One SqlDataAccess is created and passed to every function class below, so they all work against
// the same database.
var db = new SqlDataAccess(config);

var fields = new FieldFunctions(db);
var timespans = new ReportTimespanFunctions(db);
// ReportFunctions is given the same ReportTimespanFunctions instance that the script later uses to
// create the default timespan.
var reports = new ReportFunctions(db, timespans);

// A type-one field stores a fixed number, 1200 here and 800 for Kosten, and the returned model's
// Id is used for the report rows.
var revenue = await fields.CreateFieldTypeOne("Umsatz", "Erlöse des Jahres", "Gesamt", false, 1200m);
var costs = await fields.CreateFieldTypeOne("Kosten", "Kosten des Jahres", "Gesamt", false, 800m);
// Each formula child pairs an operator with a field, so the stored formula reads "+ Umsatz -
// Kosten", and the loop below prints it in that form.
var profit = await fields.CreateFieldTypeZero("Gewinn", "Umsatz minus Kosten", "Gesamt", false, false,
    [new TypeZeroChild { Operator = "+", Field = revenue }, new TypeZeroChild { Operator = "-", Field = costs }]);

var reportId = await reports.CreateReportAsync(new ReportModel { Name = "Jahresübersicht", Monthly = true, Yearly = true });
// The array order becomes the row order in the report, because the loop index is passed as each
// row's index.
var fieldIds = new[] { revenue.Id, costs.Id, profit.Id };
for (var i = 0; i < fieldIds.Length; i++)
{
    // The arguments after the colour are bold, cursive and underlined, as CloneTests reads them
    // back, so i == 2 makes only the Gewinn row bold.
    await reports.CreateReportFieldConfig(i, reportId, fieldIds[i], "#686868", i == 2, false, false, "#FFFFFF");
}
await reports.UpdateReportsDefaultTimespanAsync(reportId, await timespans.CreateReportTimespan("Letzte 12 Monate", reportId, false, 12, null, null));

var report = await reports.GetReportById(reportId);
Console.WriteLine($"Bericht {report.Id}: {report.Name} (Standardzeitraum: {report.DefaultTimespan} Monate)");
// Fields read through a report carry their Config, and sorting by its Index prints them in the
// order of fieldIds.
foreach (var field in (await fields.GetFieldsByReportId(reportId)).OrderBy(f => f.Config!.Index))
{
    // GetFieldWithDetails returns the type-specific model, and the switch turns it into text: a
    // number with two decimals, or a formula as its operator and field-name pairs.
    var details = await fields.GetFieldWithDetails(field);
    var value = details switch
    {
        FieldTypeOneModel number => number.Value.ToString("0.00"),
        FieldTypeZeroModel formula => string.Join(" ", formula.Childs.Select(c => $"{c.Operator} {c.Field.Name}")),
        _ => ""
    };
    // Id_tbl_fieldTypes is 1 for the number fields and 0 for the formula, the same codes
    // CloneTests asserts.
    Console.WriteLine($"  {field.Config!.Index}: {field.Name} (Typ {field.Id_tbl_fieldTypes}) = {value}");
}
