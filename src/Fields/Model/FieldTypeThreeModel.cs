/*
 * A field model linking Id_tbl_fields to an integer Id_betriebszweige_hauptkategorien.
 */
namespace DataAccess.Fields.Model;

public class FieldTypeThreeModel : FieldModel
{
    public int Id_tbl_fields { get; set; }
    public int Id_betriebszweige_hauptkategorien { get; set; }
}
