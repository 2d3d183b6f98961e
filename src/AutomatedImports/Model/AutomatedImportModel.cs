/*
 * Plain settings object for one automated import: a name, a path, its field list and a date field,
 * with defaults of "%d.%m.%Y" for DateFormat, "de" for NumberFormat and false for Override.
 */
namespace DataAccess.AutomatedImports.Model;

public class AutomatedImportModel
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Path { get; set; } = "";
    public List<AutomatedImportFieldModel> Fields { get; set; } = new();
    public string DateField { get; set; } = "";
    public string DateFormat { get; set; } = "%d.%m.%Y";
    public string NumberFormat { get; set; } = "de";
    public bool Override { get; set; } = false;
}
