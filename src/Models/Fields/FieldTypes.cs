namespace DataAccess.Models.Fields;

/// <summary>
/// Field types whose children are walked on export: the formula (type 0) and the group (type 8).
/// </summary>
public enum FieldTypes
{
    Formula = 0,
    Group = 8
}
