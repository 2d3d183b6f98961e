/*
 * A field model holding a list of child FieldModel entries and a DisplaySum flag.
 */
namespace DataAccess.Fields.Model;

public class FieldTypeEightModel : FieldModel
{
    public bool DisplaySum { get; set; }
    public List<FieldModel> Childs { get; set; } = [];
}
