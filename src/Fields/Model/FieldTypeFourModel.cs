/*
 * A field model linking Id_tbl_fields to an integer Id_betriebszweige.
 */
namespace DataAccess.Fields.Model;

public class FieldTypeFourModel : FieldModel
{
    public int Id_tbl_fields { get; set; }
    public int Id_betriebszweige { get; set; }
}
