namespace DataAccess.Tables.Classes;

/// <summary>
/// Field types whose children are walked on export: FORM is the formula (type 0), TABLE the group
/// (type 8).
/// </summary>
public enum FieldTypesEnum
{
    FORM = 0,
    TABLE = 8
}
