/*
 * Base class holding an integer Id, an integer Id_tbl_fieldTypes and a Name that defaults to
 * empty.
 */
namespace DataAccess.Fields.Model;

public class Field
{
    public int Id { get; set; }
    public int Id_tbl_fieldTypes { get; set; }
    public string Name { get; set; } = "";
}
