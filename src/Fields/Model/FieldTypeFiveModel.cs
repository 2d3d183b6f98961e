/*
 * A field model carrying a list of FieldTypeFiveValue entries, empty by default.
 */
namespace DataAccess.Fields.Model;

public class FieldTypeFiveModel : FieldModel
{
    public List<FieldTypeFiveValue> Values { get; set; } = [];
}
