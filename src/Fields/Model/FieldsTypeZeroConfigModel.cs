/*
 * A per-field setting pairing Id_tbl_fields with a Cumulate flag, outside the FieldModel
 * hierarchy.
 */
namespace DataAccess.Fields.Model;

public class FieldsTypeZeroConfigModel
{
    public int Id_tbl_fields { get; set; }
    public bool Cumulate { get; set; }
}
