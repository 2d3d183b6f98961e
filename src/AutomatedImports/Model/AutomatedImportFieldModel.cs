/*
 * Plain data holder: an int Id, two int references and an ImportField string that is empty by
 * default.
 */
namespace DataAccess.AutomatedImports.Model;

public class AutomatedImportFieldModel
{
    public int Id { get; set; }
    public int Id_tbl_automatedImports { get; set; }
    public int Id_tbl_fieldsTypeFive { get; set; }
    public string ImportField { get; set; } = "";
}
