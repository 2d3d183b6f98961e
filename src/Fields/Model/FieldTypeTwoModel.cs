/*
 * A field model linking Id_tbl_fields to an integer Id_unterkategorien.
 */
namespace DataAccess.Fields.Model;

public class FieldTypeTwoModel : FieldModel
{
    public int Id_tbl_fields { get; set; }
    public int Id_unterkategorien { get; set; }
}
