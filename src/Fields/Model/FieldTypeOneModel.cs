/*
 * A field model pairing Id_tbl_fields with a decimal Value.
 */
namespace DataAccess.Fields.Model;

public class FieldTypeOneModel : FieldModel
{
    public int Id_tbl_fields { get; set; }
    public decimal Value { get; set; }
}
