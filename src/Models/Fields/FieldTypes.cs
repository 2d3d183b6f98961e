namespace DataAccess.Models.Fields;

/// <summary>
/// Field types whose children are walked on export: Table is the formula (type 0), SubTable the
/// group (type 8).
/// </summary>
public enum FieldTypes
{
    Table = 0,
    SubTable = 8
}
