/*
 * A field model linking Id_tbl_fields to Id_konten, held as a string rather than an integer.
 */
namespace DataAccess.Fields.Model;

public class FieldTypeSixModel : FieldModel
{
    public int Id_tbl_fields { get; set; }
    public string Id_konten { get; set; } = "";
}
