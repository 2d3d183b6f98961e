/*
 * Extends Field with a description, display options and optional formatting, and defines equality
 * by Id alone.
 */
namespace DataAccess.Fields.Model;

public class FieldModel : Field
{
    public string Description { get; set; } = "";
    public bool PreviousValue { get; set; } = false;
    public string CustomRow { get; set; } = "";
    public FieldFormatConfig? Config { get; set; }

    protected bool Equals(FieldModel other)
    {
        return Id == other.Id;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // The runtime types must match exactly, so a FieldModel never equals a subclass instance
        // that has the same Id.
        if (obj.GetType() != GetType()) return false;
        return Equals((FieldModel)obj);
    }

    public override int GetHashCode()
    {
        // Uses only Id, matching Equals, so equal instances always share a hash code.
        return Id;
    }
}
