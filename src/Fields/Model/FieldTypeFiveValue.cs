/*
 * One float value tied to a field Id, together with a scale string and a date.
 */
namespace DataAccess.Fields.Model;

public class FieldTypeFiveValue
{
    public int Id_tbl_fields { get; set; }
    public string Scale { get; set; } = "";
    public DateTime Date { get; set; }
    public float Value { get; set; }
}
